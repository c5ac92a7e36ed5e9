/*
 * Runs the device communication of this form from the timer_com tick. CommunicationManagement
 * stops the timer and refreshes the link through the Ethernet or FTDI path. It then works off
 * request flags kept in Module1: bootloader steps, reset, service and control events, autotune,
 * logging. At the end it re-arms the timer. Queries and writes pass from ME_ through Service_ or
 * Control_ (protocol type 37 or 35) to _Query/_Set, which choose the address and the transport.
 * Any failure goes to CommError, which clears the connection flags once and closes the transport
 * unless a reset is pending. Hex-text and string-copy helpers, firmware file access for the
 * bootloader and the autotune panel refresh share the same Module1 state.
 */
using System;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows.Forms.DataVisualization.Charting;

namespace Service_TEC_1089
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Closes Module1.LogFile only when one is open and then clears the field, so calling this
        /// again, or before any log was opened, does nothing.
        /// </summary>
        unsafe void Stop_Log_file()
        {
            if (Module1.LogFile != null)
            {
                Module1.fclose(Module1.LogFile);
                Module1.LogFile = null;
            }
        }
        /// <summary>
        /// Copies a zero-terminated UTF-16 string into a one-byte-per-char buffer by keeping only
        /// the low byte of each char, e.g. 'A' (0x0041) becomes 0x41. No length is checked, so Dest
        /// must hold the source length plus one terminator byte. An empty source writes just the
        /// terminator.
        /// </summary>
        unsafe void strcpy_wc(sbyte* Dest, char* Src)
        {
            ushort schar = *(ushort*)Src;
            if(schar != '\0')
            {
                do {
                    *Dest = (sbyte)schar;
                    Dest++;
                    Src++;
                    schar = *(ushort*)Src;
                } while (schar != '\0');
            }
            *Dest = 0;
        }
        /// <summary>
        /// Widens a zero-terminated byte string into UTF-16 chars, one char per byte, so ASCII text
        /// keeps its values. Dest must have room for the source length plus one char for the
        /// terminator.
        /// </summary>
        unsafe void strcpy_cw(char* Dest, sbyte* Src)
        {
            sbyte schar = *Src;
            if (schar != '\0')
            {
                do
                {
                    *(ushort*)Dest = (ushort)schar;
                    Dest++;
                    Src++;
                    schar = *Src;
                } while (schar != '\0');
            }
            *(Int16*)Dest = 0;
        }
        /// <summary>
        /// Counts the bytes before the first zero, as strlen does. The terminator is not counted,
        /// and an empty string gives 0.
        /// </summary>
        unsafe uint GetCharStrLength(sbyte* input)
        {
            uint ciLength = 0;
            if (*input != '\0')
            {
                do
                {
                    ciLength++;
                    input++;
                } while (*input != '\0');
            }
            return ciLength;
        }

        /// <summary>
        /// Writes the time of day as whole milliseconds since midnight, in decimal ASCII, e.g.
        /// 12:00:00.5 gives "43200500". The cast to long drops the fractional part. The largest
        /// value, 86399999, has 8 digits, so str needs room for 9 bytes.
        /// </summary>
        unsafe void GetMilisecondsOfDay(sbyte* str)
        {
            // fixed pins the temporary string so strcpy_wc can read its characters through a
            // pointer.
            fixed (char* text = ((long)DateTime.Now.TimeOfDay.TotalMilliseconds).ToString())
            {
                strcpy_wc(str, text);
            }
        }
        /// <summary>
        /// Appends each message on its own line, but only while the debug checkbox is ticked;
        /// otherwise the message is dropped.
        /// </summary>
        void DebugMsg(String s)
		{
            if(checkBox_EnableDebugOutput.Checked)
            {
                textBox_debug.AppendText(s + System.Environment.NewLine );
            }
		}
        /// <summary>
        /// Maps one ASCII hex digit of either case to 0–15, e.g. 'c' (99) gives 99 − (97 − 10) =
        /// 12. Any other byte returns 0 and raises no error, so malformed text decodes as zero
        /// digits.
        /// </summary>
        byte HEXtoNr(byte uc)
		{
			switch(uc)
			{
				case (byte)'0':
				case (byte)'1':
				case (byte)'2':
				case (byte)'3':
				case (byte)'4':
				case (byte)'5':
				case (byte)'6':
				case (byte)'7':
				case (byte)'8':
				case (byte)'9':
					return(byte)(uc-((byte)'0'));
				case (byte)'a':
				case (byte)'b':
				case (byte)'c':
				case (byte)'d':
				case (byte)'e':
				case (byte)'f':
					return(byte)(uc-((byte)'a'-10));
				case (byte)'A':
				case (byte)'B':
				case (byte)'C':
				case (byte)'D':
				case (byte)'E':
				case (byte)'F':
					return(byte)(uc-((byte)'A'-10));
			}
			return(byte)0;
		}
				
		/// <summary>
		/// Combines a high and a low hex digit into one byte, e.g. '3','F' gives 3*16 + 15 = 63.
		/// </summary>
		byte HEXtoChar(byte uchigh, byte uclow)
		{
			int val = HEXtoNr(uchigh)*16;
			return (byte)(val+HEXtoNr(uclow));
		}
        unsafe byte HexToDigit(byte* uc)
        {
            return HEXtoNr(*uc);
        }

        /// <summary>
        /// Decodes the two hex characters at uc, the first being the high nibble, e.g. "A5" gives
        /// 10*16 + 5 = 165.
        /// </summary>
        unsafe byte HexToUc(byte* uc)
        {
            int lsb, msb;

            lsb = HEXtoNr(*(uc + 1));
            msb = HEXtoNr(*uc) * 16;
            msb += lsb;
            return (byte)msb;
        }
        /// <summary>
        /// Decodes four hex characters, most significant first, by repeatedly multiplying by 16 and
        /// adding the next digit. e.g. "1A2B": (1*16+10)=26, 26*16+2=418, 418*16+11=6699 = 0x1A2B.
        /// </summary>
        unsafe UInt32 HexToUi(byte* uc)
        {
			int val1,val2,val3;
			val1=HEXtoNr(*(uc+1));
			val2=HEXtoNr(*(uc+0))*16;
			val3=(val2+val1)*16;
            val2=  (HEXtoNr(*(uc + 2)) + val3)*16;
            val2 = HEXtoNr(*(uc + 3)) + val2;
            return (UInt32)val2;
        }
        /// <summary>
        /// Decodes eight hex characters, most significant first, into a 32-bit value using the same
        /// multiply-by-16-and-add chain as HexToUi. e.g. "0000FFFF" gives 65535. The arithmetic is
        /// unsigned, so "FFFFFFFF" yields 4294967295.
        /// </summary>
        unsafe UInt32 HexToUl(byte* @in)
        {
            UInt32 value;
            UInt32 valh;
            UInt32 val1;
            UInt32 val2;
            UInt32 val4;
            UInt32 val5;
            UInt32 val6;

            val1 = HEXtoNr(*(@in + 1));
            val2 = (HEXtoNr(*(@in + 0)) * 16u) + val1;
            val4 = (HEXtoNr(*(@in + 2)) + (val2 * 16));
            val5 = (HEXtoNr(*(@in + 3)) + (val4 * 16)) ;
            val6=  (HEXtoNr(*(@in + 4)) + (val5 * 16)) ;
            valh = (HEXtoNr(*(@in + 5)) + (val6 * 16)) ;
            value = (HEXtoNr(*(@in + 6)) + (valh * 16)) ;
            value = HEXtoNr(*(@in + 7)) + (value * 16);
            return value;
        }

        /// <summary>
        /// Decodes Length hex pairs into Length signed bytes, so InputArray must hold 2*Length
        /// characters. The outer Length check matters: with Length 0 the do-while would still run
        /// once, and --uiCount would wrap to the largest uint and keep looping.
        /// </summary>
        unsafe void HexToUcArray(sbyte* array, byte* InputArray, UInt32 Length)
        {
            if (0 < Length)
            {
                UInt32 uiCount = Length;
                do
                {
                    *(array++) = (sbyte)HexToUc(InputArray);
                    InputArray += 2;
                } while (--uiCount > 0);
            }
        }

        /// <summary>
        /// The reverse of HexToUcArray: it hands each input byte to AddUcHex and moves the output
        /// two positions per byte, so array needs 2*Length bytes. The zero-length guard keeps the
        /// do-while counter from wrapping, as in HexToUcArray.
        /// </summary>
        unsafe void AddScArrayHex(byte* array, sbyte* InputArray, UInt32 Length)
        {
            if (0 < Length)
            {
                UInt32 uiCount = Length;
                do
                {
                    AddUcHex(array, (byte)(*InputArray));
                    array += 2;
                    InputArray++;
                } while (--uiCount > 0);
            }
        }
        /// <summary>
        /// Compares the first uiLength bytes of both buffers and returns at the first difference. A
        /// length of 0 returns true without reading either buffer.
        /// </summary>
        unsafe bool IsArrayEqual(
            uint uiLength,
            byte* uc1,
            byte* uc2)
        {
            uint i;

            for (i = 0; i < uiLength; i++)
            {
                if (uc1[i] != uc2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /********************************************************/

        unsafe bool BL_Query(byte adress, UInt32 Length, byte* ucTx_Data)
        {
            // While not connected (Module1.Connected false), the query is skipped and reported as true
            // rather than sent.
            if (Module1.Connected)
            {
                return ME_Query(adress, Length, ucTx_Data);
            }
            return true;
        }

        /// <summary>
        /// Chooses the channel for a query: when the DisableSericeCom checkbox is ticked it goes
        /// through the control channel with address 0, otherwise through the service channel with
        /// the caller's address.
        /// </summary>
        unsafe bool ME_Query(byte adress, UInt32 Length, byte* ucTx_Data)
        {
            if (false == Module1.Connected)
            {
                return true;
            }
            if (checkBox_DisableSericeCom.Checked == true)
            {
                return Control_Query(0, Length, ucTx_Data);
            }
            return Service_Query(adress, Length, ucTx_Data);
        }

        /// <summary>
        /// Same routing as ME_Query, but for writes. Writes report through a byte, 1 when not
        /// connected, while queries report through a bool.
        /// </summary>
        unsafe byte ME_Set(byte adress, UInt32 Length, byte* ucTx_Data)
        {
            if (false == Module1.Connected)
            {
                return 1;
            }
            if (checkBox_DisableSericeCom.Checked == true)
            {
                return Control_Set(0, Length, ucTx_Data);
            }
            return Service_Set(adress, Length, ucTx_Data);
        }

        /// <summary>
        /// Service queries use protocol type 37. Each layer repeats the connection check, so any of
        /// them can be called directly.
        /// </summary>
        unsafe bool Service_Query(byte adress, UInt32 Length, byte* ucTx_Data)
        {
            if (false == Module1.Connected)
            {
                return true;
            }
            return _Query(37, adress, Length, ucTx_Data);
        }

        unsafe byte Service_Set(byte adress, UInt32 Length, byte* ucTx_Buffer)
        {
            if (false == Module1.Connected)
            {
                return 1;
            }
            return _Set(37, adress, Length, ucTx_Buffer);
        }

        /// <summary>
        /// Control queries use protocol type 35, the value Control_Set also uses.
        /// </summary>
        unsafe bool Control_Query(byte adress, UInt32 Length, byte* ucTx_Data)
        {
            if (false == Module1.Connected)
            {
                return true;
            }
            return _Query(35, adress, Length, ucTx_Data);
        }

        unsafe byte Control_Set(byte adress, uint ucLength, byte* ucTx_Buffer)
        {
            if (Module1.Connected != true)
			{
				return 1;
			}
            return _Set(35, adress, ucLength, ucTx_Buffer); 
        }
        unsafe bool _Query(sbyte type, byte adress, UInt32 Length, byte* ucTx_Data)
        {
            if (false == Module1.Connected)
            {
                return true;
            }
            // The caller's address is always overwritten with the configured Module1.DeviceAddress, so the
            // adress argument has no effect on queries.
            adress = (byte)Module1.DeviceAddress;
            // Module1.UseEthernet picks the transport; the same type, address, length and buffer
            // go to either one.
            if (true == Module1.UseEthernet)
            {
                return ETH_Query(type, adress, Length, ucTx_Data);
            }
            return FTDI_Query(type, adress, Length, ucTx_Data);
        }

        unsafe byte _Set(sbyte type, byte adress, UInt32 ucLength, byte* ucTx_Buffer)
        {
            if (false == Module1.Connected)
            {
                return 1;
            }
            // Address 255 is passed through unchanged. Every other address is replaced by
            // Module1.DeviceAddress.
            if (adress != 255)
            {
                adress = (byte)Module1.DeviceAddress;
            }
            if (true == Module1.UseEthernet)
            {
                return ETH_Set(type, adress, ucLength, ucTx_Buffer);
            }
            return FTDI_Set(type, adress, ucLength, ucTx_Buffer);
        }

        /// <summary>
        /// Returns a wait of 100 to 199 ms for a non-negative rand() value, e.g. 1234 gives 34 +
        /// 100 = 134.
        /// </summary>
        Int32 FTDI_GetRandomTimeToWaitForUSB()
        {
            // When Module1.FastUsbWaits is set, all USB waits shrink to 1 ms.
            if (true == Module1.FastUsbWaits)
            {
                return 1;
            }
            return Module1.rand() % 100 + 100;
        }
        /// <summary>
        /// Fixed 2000 ms reconnect delay, or 1 ms in fast mode. CommError and
        /// BootloaderErrorSetState use it as the timer interval.
        /// </summary>
        Int32 FTDI_GetTimeToWaitForUSB()
        {
            if (true == Module1.FastUsbWaits)
			{
			    return 1;
			}
			return 2000;
        }
        /// <summary>
        /// The port is reset before it is closed, because the handle is no longer usable after
        /// FT_Close. Clearing Module1.FtdiHandle makes repeat calls do nothing.
        /// </summary>
        unsafe void FTDI_CommError()
        {
            if (Module1.FtdiHandle != null)
            {
                Module1.FT_ResetPort(Module1.FtdiHandle);
                Module1.FT_Close(Module1.FtdiHandle);
                Module1.FtdiHandle = null;
            }
        }
        /// <summary>
        /// Closes ETHCom and then the network stream. The stream is read into a local once and is
        /// closed only when it is not null.
        /// </summary>
        void ETH_CommError()
        {
            ETHCom.Close();
            NetworkStream stream = netStream;
            if (stream != null)
            {
                stream.Close();
            }
        }

        void CommunicationManagement()
        {
            // The timer is stopped while one polling pass runs so that passes cannot overlap. Its
            // final state is restored from Module1.PollingEnabled at the end.
            timer_com.Enabled = false;
            if (true == Module1.UseEthernet)
            {
                ETH_ComManagement();
            }
            else
            {
                FTDI_ComManagement();
            }
            // The configuration buttons are only usable while Module1.ServedDeviceConnected is set, and are refreshed
            // on every pass.
            if (true == Module1.ServedDeviceConnected)
            {
                button_ReadConfig.Enabled = true;
                button_WriteConfig.Enabled = true;
                button_Send_mepar_String.Enabled = true;
            }
            else
            {
                button_ReadConfig.Enabled = false;
                button_WriteConfig.Enabled = false;
                button_Send_mepar_String.Enabled = false;
            }
            // PAR_Config(8) runs on every pass, connected or not, before any bootloader or service
            // work.
            PAR_Config(8);
            if ((true == Module1.ServedDeviceConnected)||(true == Module1.BootloaderConnected))
            {
                // Bootloader steps run while either the served device or the bootloader is
                // connected, so an update can go on after the device has switched into its
                // bootloader.
                BootloaderRun();
                // A pending reset sets Module1.ResetPending first so that the communication failure expected
                // during the reset does not raise the error dialog in CommError.
                if ((true == Module1.ResetRequest))
                {
                    Module1.ResetRequest = false;
                    Module1.ResetPending = true;
                    // The medium class (100 ms read, 3000 ms answer) is set before the reset
                    // command is sent.
                    CommSetTimeout(STimeout.SeSoTimeoutMedium);
                    ResetTheDevice();
                }
                if (true == Module1.ServedDeviceConnected)
                {
                    // With service communication disabled, the service, autotune, LUT, flash and
                    // fast-graph steps are skipped, but control events and monitor logging still
                    // run.
                    if (checkBox_DisableSericeCom.Checked!=true)
                    {
                        PAR_Config(4);
                        ServiceEvents();
                        ServiceSpecialFunctions();
                        AutoTune_Run();
                        LUT_Run();
                        GetFlashStatus();
                        FastGraph_Run();
                    }
                    ControlEvents();
                    Debug_WriteMonitorDataToFile();
                }
            }
            // These three run on every pass, even with no device connected.
            DSO_Run();
            SetStateInfo();
            SeSoTCP_Run();
            // If Module1.PollingEnabled is false, the timer stays off after this pass and no
            // further passes run.
            timer_com.Enabled = Module1.PollingEnabled;
        }


        /// <summary>
        /// Marks the link as connected in the UI, then runs PAR_Config(9) before PAR_Config(0). It
        /// also refreshes the unique id and enables the export and mepar-file buttons.
        /// </summary>
        void initialise_service()
        {
            panel_connect.BackColor = System.Drawing.Color.Lime;
            label_status.Text = "Connected";
            ExpObjectRCurrent_Run();
            ExpTempLoadDefault_FillDropdown();
            PAR_Config(9);
            PAR_Config(0);
            UpdateUniqueId();
            button_ExportConfig.Enabled=true;
            button_create_meparFile.Enabled = true;
            // Clearing Module1.ResetPending ends the reset window, so later communication failures are
            // reported again.
            Module1.ResetPending = false;
        }


        void CommError()
        {
            // Only the first failure while connected acts. Clearing Module1.Connected makes repeat calls
            // do nothing until the connection is made again.
            if (Module1.Connected)
            {
                Module1.ServedDeviceConnected = false;
                Module1.WrongDeviceConnected = false;
                Module1.BootloaderConnected = false;
                Module1.Connected = false;
                // All four connection flags are cleared before the UI reset, so the next pass of
                // CommunicationManagement sees the device as gone.
                ResetGraphicalElementsUponComError();
                // During an intentional reset (Module1.ResetPending set), the link is left open and no error
                // is shown.
                if (!Module1.ResetPending)
                {
                    label_status.Text = "Communication error with Device";
                    panel_connect.BackColor = System.Drawing.Color.Red;
                    if (true == Module1.UseEthernet)
                    {
                        ETH_CommError();
                    }
                    else
                    {
                        FTDI_CommError();
                    }
                    // Reconnection is retried by the timer after 2000 ms, or after 1 ms when
                    // Module1.FastUsbWaits is set.
                    timer_com.Enabled = true;
                    timer_com.Interval = FTDI_GetTimeToWaitForUSB();
                }
            }
        }

        /// <summary>
        /// Sets the pair Module1.ReadTimeout / Module1.AnswerTimeout for each timeout class. The long class allows up
        /// to 10000 / 32000.
        /// </summary>
        void CommSetTimeout(STimeout Timeout)
        {
            // Go by the values and not the names: the medium class has the shortest read timeout
            // (100 ms), below the short class (300 ms).
            switch(Timeout)
            {
                case (STimeout.SeSoTimeoutShort):
                    Module1.ReadTimeout = 300;
                    Module1.AnswerTimeout = 3000;
                    break;
                case (STimeout.SeSoTimeoutMedium):
                    Module1.ReadTimeout = 100;
                    Module1.AnswerTimeout = 3000;
                    break;
                case (STimeout.SeSoTimeoutLong):
                    Module1.ReadTimeout = 10000;
                    Module1.AnswerTimeout = 32000;
                    break;
                case (STimeout.SeSoTimeoutReset):
                    Module1.ReadTimeout = 1000;
                    Module1.AnswerTimeout = 3000;
                    break;
                // An unknown value shows an error dialog and leaves both timeouts as they were.
                default:
                    System.Windows.Forms.MessageBox.Show("CommSetTimeout: unexpected case!", "RGB Service Software", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }
        /// <summary>
        /// Each request flag is cleared before its work runs, so a failed read or write is not
        /// retried by itself. Failure is detected through Module1.ServedDeviceConnected, which
        /// CommError clears.
        /// </summary>
        void ServiceEvents()
        {
            if (Module1.ReadConfigRequest)
            {
                Module1.ReadConfigRequest = false;
                PAR_Config(0);
                if (false == Module1.ServedDeviceConnected)
                {
                    MessageBox.Show("Read Configuration Error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The write step (PAR_Config(2)) is followed by PAR_Config(1). The result is checked
            // through Module1.ServedDeviceConnected afterwards.
            if (Module1.WriteConfigRequest)
            {
                Module1.WriteConfigRequest = false;
                PAR_Config(2);
                PAR_Config(1);

                if (false == Module1.ServedDeviceConnected)
                {
                    MessageBox.Show("Write Configuration Error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Only the background of the object-temperature bar label is reset; other controls keep
        /// their last state.
        /// </summary>
        void ResetGraphicalElementsUponComError()
        {
            label_Bar_ObjectTemp1.BackColor = SystemColors.Control;
        }

        /// <summary>
        /// Each pending trigger writes 1 to LUT entry 6051, with 1 or 2 as the second argument.
        /// Both triggers can fire in the same call, trigger 1 first.
        /// </summary>
        void ChekAdsSelfTestTriggerButtons()
        {
            if (Module1.AdsSelfTestTrigger1Request)
            {
                Module1.AdsSelfTestTrigger1Request = false;
                LUT_WriteInt(6051, 1, 1);
            }

            if (Module1.AdsSelfTestTrigger2Request)
            {
                Module1.AdsSelfTestTrigger2Request = false;
                LUT_WriteInt(6051, 2, 1);
            }
        }

        /// <summary>
        /// Handles the requests in a fixed priority: read, float write, int write, reset, limit
        /// read, mepar string. When a handler returns true the pass ends, and later flags stay set
        /// for the next pass. Module1.lu is zeroed at the start of every pass.
        /// </summary>
        void ControlEvents()
        {
            Module1.lu = 0;
            if (Module1.ParReadRequest)
            {
                Module1.ParReadRequest = false;
                if (Control_ReadParameter())
                {
                    return;
                }
            }
            if (Module1.SetFloat32ParamRequest)
            {
                Module1.SetFloat32ParamRequest = false;
                if (Control_SetAsFloatParameter())
                {
                    return;
                }
            }
            if (Module1.SetInt32ParamRequest)
            {
                Module1.SetInt32ParamRequest = false;
                if (Control_SetAsintParameter())
                {
                    return;
                }
            }
            if (Module1.ResetDeviceRequest)
            {
                Module1.ResetDeviceRequest = false;
                if (Control_SendReset())
                {
                    return;
                }
            }
            if (Module1.MeParComReadLimitRequest)
            {
                Module1.MeParComReadLimitRequest = false;
                if (Control_ReadLimit())
                {
                    return;
                }
            }
            if (Module1.SendMeparStringRequest)
            {
                Module1.SendMeparStringRequest = false;
                Send_mepar_FileString();
            }
        }

        /// <summary>
        /// Only the exact spellings "true", "True" and "TRUE" give true; "tRue", " true" or "1"
        /// give false. A null string throws, since CompareTo is called on it.
        /// </summary>
        bool ConvToBool(String value)
		{
            if( value.CompareTo("true") == 0 ) return true;
            if (value.CompareTo("True") == 0) return true;
            if (value.CompareTo("TRUE") == 0) return true;

            return false;
		}

        void ChartInit()
		{
			Chart_Temp_Set();
		}
		
		/// <summary>
		/// Clamps a temperature to the range −273 to 1000, e.g. 1200 gives 1000 and −300 gives
		/// −273. NaN fails both comparisons and is returned unchanged.
		/// </summary>
		float LimitTempRange(float @in)
		{
			const float MaxTemp = 1000;
			const float MinTemp = -273;
            if (@in > MaxTemp)
            {
                return MaxTemp;
            }
            if (@in < MinTemp)
            {
                return MinTemp;
            }
            return @in;
		}

        void LoadHexFile()
        {
            DialogResult result = openFileDialog_hex.ShowDialog();
            if (result == DialogResult.OK) // Test result.
            {
                textBox_BootloaderPath.Text = openFileDialog_hex.FileName;
                // Selecting the last character scrolls the box to the end of a long path. Length−1
                // is safe here because an OK result comes with a file name.
                textBox_BootloaderPath.Select(textBox_BootloaderPath.Text.Length-1, 1);
                openFileDialog_hex.InitialDirectory = "";
                button_UpdateDevice.Enabled = true;
            }
        }
        void BootloaderRun()
        {
            // Runs up to 10 bootloader steps per timer pass, and stops stepping as soon as
            // Module1.UpdateDeviceRequest is cleared.
            int i = 10;
            do
            {
                if (Module1.UpdateDeviceRequest == true)
                {
                    BootloaderExec();
                }
                // The counter drops whether or not a step ran, so the loop always makes exactly 10
                // iterations.
                i--;
            } while (i > 0);

            if (Module1.UpdateDeviceRequest == false)
            {
                label_BootloaderStatus.Text = "Idle";
            }
        }
        /// <summary>
        /// Sets the error state before the dialog, so the update has already stopped and the text
        /// is stored for the SeSo TCP side even when no dialog is shown.
        /// </summary>
        void BootloaderErrorGeneral(string text)
        {
            BootloaderErrorSetState();
            string errorText = "Firmware Update Error\n" + text;
            BootloaderSeSoTcpErrorText = errorText;
            // Show the Error Message
            if (Module1.BootloaderInteractive)
            {
                MessageBox.Show(errorText, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks the flag bits in a fixed order and reports only the first match, with the general
        /// bit 8 checked last so a specific reason wins. e.g. flags 24 has bits 16 and 8 and gives
        /// the CRC message. Returns false when none of bits 8 or 16 through 4096 are set, e.g.
        /// flags 4.
        /// </summary>
        bool BootloaderCheckAndOutputErrors(int flags)
        {
            string payload;
            // Upper-case hex with no padding, e.g. 300 becomes "0x12C".
            string flags_str = string.Format("0x{0:X}", flags);
            if ((flags & 16) != 0)
            {
                // CRC is wrong
                payload = "CRC error detected in the downloaded file.\nPlease 'Reset' and try again.";
            }
            else if ((flags & 32) != 0)
            {
                // Identifier string is not correct
                payload = "The Firmware Identification String does not match. The downloaded firmware is not intended for this device.\nPlease 'Reset'.";
            }
            else if ((flags & 64) != 0)
            {
                // Branch ID does not match
                payload = "This firmware is not made for this firmware branch.\nPlease 'Reset'.";
            }
            else if ((flags & 128) != 0)
            {
                // Firmware Version is too old
                payload = "The firmware is too old for this device.\nPlease 'Reset'.";
            }
            else if ((flags & 256) != 0)
            {
                // AES Decyrption failed
                payload = "AES decryption failure.\nThe code was encrypted with an different key.\nPlease 'Reset'.";
            }
            else if ((flags & 512) != 0)
            {
                // Intermediate Firmware Requirement
                payload = "This firmware is too new for the currently installed firmware version.\nPlease check the Software Release Notes. An intermediate firmware might be needed.\nPlease 'Reset'.";
            }
            else if ((flags & 1024) != 0)
            {
                // Firmware is unencrypted
                payload = "Unencrypted firmware file detected.\nIt is not possible to install this firmware anymore. Please contact the manufacturer.\nPlease 'Reset'.";
            }
            else if ((flags & 2048) != 0)
            {
                payload = "Feature Firmware Update Limit reached. The downloaded file contains a too old firmware.\nPlease 'Reset'.";
            }
            else if ((flags & 4096) != 0)
            {
                payload = "Feature Firmware Update Limit reached. The downloaded file contains a too new firmware.\nPlease 'Reset'.";            
            }
            else if ((flags & 8) != 0)
            {
                // General Error Flag
                payload = "Unspecified error";
            }
            else
            {
                return false;
            }

            // Show the Error Message
            string errorText = "Firmware Update Error:\n" + payload + "\nFlags: " + flags_str;
            BootloaderSeSoTcpErrorText = errorText;
            if (Module1.BootloaderInteractive)
            {
                MessageBox.Show(errorText, "Bootloader Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Unlike BootloaderErrorGeneral, the error state is set only after the dialog has been
            // closed.
            BootloaderErrorSetState();
            return true;
        }

        /// <summary>
        /// Clearing Module1.UpdateDeviceRequest stops BootloaderRun from calling BootloaderExec on
        /// later passes. The progress bar returns to an empty continuous bar, and the timer returns
        /// to the reconnect interval.
        /// </summary>
        void BootloaderErrorSetState()
        {
            timer_com.Interval = FTDI_GetTimeToWaitForUSB();
            Module1.UpdateDeviceRequest = false;
            progressBar_Bootloader.Value = 0;
            progressBar_Bootloader.Style = ProgressBarStyle.Continuous;
            BootloaderSeSoTcpStatus = BootloaderSeSoTcpStatuses.Error;
        }

        /// <summary>
        /// Opens the file named in the path text box read-only and keeps the reader in
        /// BootloaderBinaryReader for the other FirmwareSource_ methods, so this must succeed
        /// first. Any exception, such as a missing file, a bad path or no access, returns false.
        /// </summary>
        bool FirmwareSource_fopen()
        {
            try
            {
                BootloaderBinaryReader = new System.IO.BinaryReader(System.IO.File.Open(textBox_BootloaderPath.Text, FileMode.Open, FileAccess.Read));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The end is reached once the position is at or past the stream length, so an empty file
        /// counts as ended at once.
        /// </summary>
        bool FirmwareSource_IsEndOfFile()
        {
            if (BootloaderBinaryReader.BaseStream.Position < BootloaderBinaryReader.BaseStream.Length)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads one character through the BinaryReader and narrows it to a signed byte.
        /// </summary>
        sbyte FirmwareSource_fgetc()
        {
            return (sbyte)BootloaderBinaryReader.ReadChar();
        }
        /// <summary>
        /// Sets an absolute position counted from the start of the file.
        /// </summary>
        void FirmwareSource_fseek(uint position)
        {
            BootloaderBinaryReader.BaseStream.Position = position;
        }
        /// <summary>
        /// Closing the BinaryReader also closes the underlying file stream.
        /// </summary>
        void FirmwareSource_fclose()
        {
            BootloaderBinaryReader.Close();
        }

        /// <summary>
        /// Suggests "Monitor History" as the file name and exports the TMonitor table; the checkbox
        /// decides whether all values are written.
        /// </summary>
        void ExportCSV()
        {
            saveFileDialog_CSV.FileName = "Monitor History";
            DialogResult result = saveFileDialog_CSV.ShowDialog();
            if (result == DialogResult.OK) // Test result.
            {
                CSV_DataTableToCSVFile(dataSet1.Tables["TMonitor"], saveFileDialog_CSV.FileName, checkBox_ExportAllValuesToCSV.Checked);
            }
        }

        /// <summary>
        /// Empties the monitor table and then forces a garbage collection to release the row
        /// memory.
        /// </summary>
        void CSV_ClearData()
        {
            dataSet1.Tables["TMonitor"].Rows.Clear();
            GC.Collect();
        }
        /// <summary>
        /// The second hint check runs after the first and overwrites it, so when both conditions
        /// hold only the mode hint is shown.
        /// </summary>
        void AutoTune_Run()
        {
            label_ATune_Hint.Text = "";
            if (String.Compare(label_PAR_TEC_EN1.Text, "Static OFF") == 0)
            {
                label_ATune_Hint.Text = "Please set 'Output Enable' to 'Static ON'";
            }
            if (String.Compare(label_PAR_TEC1_MODE.Text, "Temperature Controller") != 0)
            {
                label_ATune_Hint.Text = "Please set 'Output Stage Control Input Selection' to 'Temperature Controller'";
            }           

            // Get Progress
            int progress = (Int32)AutoTune_ReadFloat(51021, 1);
            // The progress value is clamped to the bar's range, because setting ProgressBar.Value
            // outside Minimum..Maximum throws ArgumentOutOfRangeException. The int cast truncates,
            // e.g. 42.9 becomes 42.
            if (progress < progressBar_AutoTune.Minimum)
            {
                progress = progressBar_AutoTune.Minimum;
            }
            if (progress > progressBar_AutoTune.Maximum)
            {
                progress = progressBar_AutoTune.Maximum;
            }
            progressBar_AutoTune.Value= progress;
            
            float  d1, d2, d3, d4, d5, d6, d7, d8, d9, d10, d11, d12;
            // Each pass re-reads the tuning results and shows them with fixed decimals and units.
            d1 = AutoTune_ReadFloat(51010, 1);
            label_AutoTune_2a.Text = (d1).ToString("F3") + " °C";
            d2 = AutoTune_ReadFloat(51011, 1);
            label_AutoTune_2d.Text = (d2).ToString("F1") + " %";
            d3 = AutoTune_ReadFloat(51012, 1);
            label_AutoTune_Ku.Text = (d3).ToString("F1") + " %/°C";
            d4 = AutoTune_ReadFloat(51013, 1);
            label_AutoTune_Tu.Text = (d4).ToString("F1") + " s";
            d5 = AutoTune_ReadFloat(51014, 1);
            label_AutoTune_Kp.Text = (d5).ToString("F3") + " %/°C";
            d6 = AutoTune_ReadFloat(51015, 1);
            label_AutoTune_Ti.Text = (d6).ToString("F3") + " s";
            d7 = AutoTune_ReadFloat(51016, 1);
            label_AutoTune_Td.Text = (d7).ToString("F3") + " s";
            d8 = AutoTune_ReadFloat(51022, 1);
            label_AutoTune_SlowKp.Text = (d8).ToString("F3") + " %/°C";
            d9 = AutoTune_ReadFloat(51023, 1);
            label_AutoTune_SlowTi.Text = (d9).ToString("F1") + " s";
            d10 = AutoTune_ReadFloat(51017, 1);
            label_AutoTune_RampMaxSpeed.Text = (d10).ToString("F3") + " °C/s";
            d11 = AutoTune_ReadFloat(51018, 1);
            label_AutoTune_RampProxWidth.Text = (d11).ToString("F1") + " °C";
            d12 = AutoTune_ReadFloat(51024, 1);
            label_AutoTuning_DPartDampingValue.Text = (d12).ToString("F3") + "";

            // Get Status
            int status = AutoTune_ReadInt(51020, 1);

            // Update Status string
            switch (status)
            {
                // Status codes not listed here, e.g. 5, leave the label text as it was.
                case 0: label_AutoTune_Status.Text = "Idle. Press Start to Tune!";break;
                case 1: label_AutoTune_Status.Text = "Ramping to Target Temperature..."; break;
                case 2: label_AutoTune_Status.Text = "Preparing for Acquisition..."; break;
                case 3: label_AutoTune_Status.Text = "Acquiring Data..."; break;
                case 4: label_AutoTune_Status.Text = "Success. Tuning Complete!"; break;
                case 10: label_AutoTune_Status.Text = "Error. Check Error Number!"; break;
            }
            // Autotune is finished:
            if ((Module1.AutoTuneLastStatus == 1) || (Module1.AutoTuneLastStatus == 2) || (Module1.AutoTuneLastStatus == 3))
            {
                // A run counts as finished when the previous status was 1–3 and the current one is
                // 0, 4 or 10. Because Module1.AutoTuneLastStatus is updated after this check, the
                // configuration is re-read only once per finish.
                if ((status == 0) || (status == 4) || (status == 10))
                {
                    // Read the Configuration!
                    button_ReadConfig_Click(this, null);
                }
            }
            Module1.AutoTuneLastStatus = status;
			
			
            if (Module1.AutoTuneStartRequest)
            {
                Module1.AutoTuneStartRequest = false;
                // The thermal model speed index is written to 51002 before the start command, so
                // it is in place when tuning begins.
                AutoTune_WriteInt(51002, 1, comboBox_AutoTune_ThermalModelSpeed.SelectedIndex);
                AutoTune_WriteInt(51000, 1, 1);  // Start autotuning algorithm
            }
            if (Module1.AutoTuneStopRequest)
            {
                Module1.AutoTuneStopRequest = false;
                AutoTune_WriteInt(51001, 1, 1); // Stop autotuning algorithm and switch back to controller
            }
            if (Module1.AutoTuneCopyRequest)
            {
                Module1.AutoTuneCopyRequest = false;
                // With the slow PI values selected, Kp and Ti come from 51022/51023 and Td is set
                // to 0; otherwise all three come from 51014–51016. The values are read from the
                // device again, not taken from the labels.
                if (checkBox_AutoTuning_UseSlowPI_Values.Checked)
                {
                    textBox_PAR_TEMP1_REGUL_KP.Text = Convert.ToString(AutoTune_ReadFloat(51022, 1));
                    textBox_PAR_TEMP1_REGUL_TI.Text = Convert.ToString(AutoTune_ReadFloat(51023, 1));
                    textBox_PAR_TEMP1_REGUL_TD.Text = Convert.ToString(0);
                }
                else
                {
                    textBox_PAR_TEMP1_REGUL_KP.Text = Convert.ToString(AutoTune_ReadFloat(51014, 1));
                    textBox_PAR_TEMP1_REGUL_TI.Text = Convert.ToString(AutoTune_ReadFloat(51015, 1));
                    textBox_PAR_TEMP1_REGUL_TD.Text = Convert.ToString(AutoTune_ReadFloat(51016, 1));
                }
                if (checkBox_AutoTune_UseRamp.Checked)
                {
                    textBox_PAR_TEMP1_NOM_RAMP_S2.Text = Convert.ToString(AutoTune_ReadFloat(51017, 1));
                    textBox_PAR_TEMP1_NOM_RAMP_T.Text = Convert.ToString(AutoTune_ReadFloat(51018, 1));
                }
                if (checkBox_AutoTuning_DPartDampingValue.Checked)
                {
                    textBox_PAR_TEMP1_REGUL_D_PT1.Text = Convert.ToString(AutoTune_ReadFloat(51024, 1));
                }
                // The copied text box values are sent by calling the write-configuration click
                // handler directly with null event arguments.
                button_WriteConfig_Click(this, null);
            }
        }
    }
}
