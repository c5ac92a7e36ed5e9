/*
 * Supplies the device error texts shown to the user, a checksum for lookup-table records, export
 * of a parameter file, and the current-source and output-pin dropdown choices that depend on
 * hardware variant. Most of the file is a command interface served over a loopback TCP socket.
 * SeSoTCP_Run is a non-blocking state machine held in Module1.TcpInterfaceState: it listens,
 * accepts one client, collects a framed request, hands it to ProcessMessage, and sends the reply
 * on a later call. The reply is built up in SeSoTCP_TxMesssage, which the handlers append to
 * through SeSoTCP_AddTxMessage between the receive state and the send state.
 */
namespace Service_TEC_1089
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.IO;
	using System.IO.Ports;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Windows.Forms;
	using System.Windows.Forms.DataVisualization.Charting;

	public partial class Form1 : Form
	{
		/// <summary>
		/// Maps a device error number to a text for display, using '\n' to split it into lines.
		/// Several numbers share one text: 1 through 10 give the same processor message, and 20 and
		/// 21 give the same parameter message. Numbers with no case, such as 34, 35 or any negative
		/// value, fall to the default.
		/// </summary>
		private string GetErrorText(int ErrorNumber)
		{
			string text;
			
			switch (ErrorNumber)
			{
				case 0:
					text = "No Error";
					break;
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
				case 10:
					text = "Processor Error:\nMCU system malfunction";
					break;
				case 11:
					text = "LTR-1200 Emergency Stop";
					break;
				case 12:
					text = "LTR-1200 HMI Free Timeout";
					break;
				case 20:
				case 21:
					text = "Parameter Error:\nInternal parameter system malfunction";
					break;
				case 22:
					text = "Parameter Error:\nParameter set corrupt (Configuration flash empty or defect)\n\nLoad .ini file saved prior to FW update, or Default.ini";
					break;
				case 23:
					text = "Parameter Error:\nParameter set incompatible with current firmware version\n\nLoad .ini file saved prior to FW update, or Default.ini";
					break;
				case 24:
					text = "Parameter Error:\nFirmware does not recognize valid device";
					break;
				case 25:
					text = "Parameter Error:\nInternal parameter system malfunction (Access to a non-existing instance)";
					break;
				case 26:
					text = "Parameter Error:\nInternal limit system malfunction";
					break;
				case 27:
					text = "Parameter Error:\nParameter write or read wrong datatype function used";
					break;
				case 28:
					text = "Parameter Error:\nParameter write value out of range";
					break;
				case 29:
					text = "Parameter Error:\nParameter save to flash called from interrupt.";
					break;
				case 30:
					text = "Power Supply Error:\nInput voltage net < Hard Limit";
					break;
				case 31:
					text = "Power Supply Error:\nInput voltage net > Hard Limit";
					break;
				case 32:
					text = "Power Supply Error:\nInternal Medium Voltage power net < Hard Limit";
					break;
				case 33:
					text = "Power Supply Error:\nInternal Medium Voltage power net > Hard Limit";
					break;
				case 36:
					text = "Power Supply Error:\nInternal 3.3V power net < Hard Limit";
					break;
				case 37:
					text = "Power Supply Error:\nInternal 3.3V power net > Hard Limit";
					break;
				case 50:
					text = "Flash Error:\nOn-board flash failure\nWrite Timeout";
					break;
				case 51:
					text = "Flash Error:\nOn-board flash failure\nErase Timeout";
					break;
				case 52:
					text = "Flash Error:\nOn-board flash failure\nInvalid Address";
					break;
				case 53:
					text = "UART Error:\nSend buffer overflow error";
					break;
				case 60:
					text = "Temperature Error:\nDevice running too hot";
					break;
				case 61:
					text = "External Hardware Error:\nCommunication error with I/O hardware during factory test";
					break;
				case 100:
					text = "TEC Power Output Error:\nOvercurrent (positive) at OUT+\n[Channel CHx according to instance]\n\nCurrent > 'Current Error Threshold' [user set]";
					break;
				case 101:
					text = "TEC Power Output Error:\nOvercurrent (negative) at OUT+\n[Channel CHx according to instance]\n\n|Current| > 'Current Error Threshold' [user set]";
					break;
				case 102:
					text = "TEC Power Output Error:\nOvercurrent (positive) at OUT-\n[Channel CHx according to instance]\n\nCurrent > 'Current Error Threshold' [user set]";
					break;
				case 103:
					text = "TEC Power Output Error:\nOvercurrent (negative) at OUT-\n[Channel CHx according to instance]\n\n|Current| > 'Current Error Threshold' [user set]";
					break;
				case 104:
					text = "TEC Power Output Error:\nOvervoltage at OUT+\n[Channel CHx according to instance]\n\nVoltage > 'Voltage Error Threshold' [user set]";
					break;
				case 105:
					text = "TEC Power Output Error:\nOvervoltage at OUT-\n[Channel CHx according to instance]\n\nVoltage > 'Voltage Error Threshold' [user set]";
					break;
				case 106:
					text = "TEC Power Output Error:\nResidual current too high. The Current difference between OUT+ and OUT- is too big.\nLAbs(I+ - I-) > Imax *0.1\n\nCheck output cables for insulation defects";
					break;
				case 107:
					text = "TEC Power Output Error:\nOverall current monitoring\nFast switch off (reacts within 10 us)";
					break;
				case 108:
					text = "TEC Power Output Error:\nOutput Stage is in saturation for more than 1ms (by default)\n\nCheck input current is sufficient and Vout not set too close to Vin. Try to reduce the 'Current Limitation' or 'Voltage Limitation' in the Operation tab!";
					break;
				case 109:
					text = "TEC Power Output Error:\nCurrents through Drivers OUT+ and OUT- too unequal\n[Channel CHx according to instance]\n\nLeak current at output, faulty current detection";
					break;
				case 110:
					text = "TEC Power Output Error:\nAllowed total output power reached\n\nReduce Output Power";
					break;
				case 120:
					text = "Current Measurement Error:\nOffset during initialization of OUT+ current monitor too high\n[Channel CHx according to instance]";
					break;
				case 121:
					text = "Current Measurement Error:\nOffset during initialization of OUT+ current monitor too low\n[Channel CHx according to instance]";
					break;
				case 122:
					text = "Current Measurement Error:\nOffset during initialization of OUT- current monitor too high\n[Channel CHx according to instance]";
					break;
				case 123:
					text = "Current Measurement Error:\nOffset during initialization of OUT- current monitor too low\n[Channel CHx according to instance]";
					break;
				case 130:
					text = "Object Temperature Measurement Circuit Initialization failure:\nWrong detected ready signal";
					break;
				case 131:
					text = "Object Temperature Measurement Circuit failure:\nConfiguration read back failed";
					break;
				case 132:
					text = "Object Temperature Measurement Error:\nExternal ADC supply voltage out of range\n(-5% < AVDD < +5%)";
					break;
				case 133:
					text = "Object Temperature Measurement Error:\n23bit ADC raw value below safety margin\n(< 500000 [6%])";
					break;
				case 134:
					text = "Object Temperature Measurement Error:\n23bit ADC raw value above safety margin\n(> 8350000 [99.5%]).\nOr the measured resistance is > 1MOhm.";
					break;
				case 137:
					text = "Object Temperature Measurement Error:\nMeasured object temperature < 'Lower Error Threshold' [user set]";
					break;
				case 138:
					text = "Object Temperature Measurement Error:\nMeasured object temperature > 'Upper Error Threshold' [user set]";
					break;
				case 139:
					text = "Object Temperature Measurement Error:\nChange in measured object temperature too fast (outpacing thermal inertia)\n\n(Value > 'Max Temp Change' [user set])";
					break;
				case 140:
					text = "Sink Temperature Measurement Error:\n12bit ADC raw value below safety margin\n(< 40 [1%])";
					break;
				case 141:
					text = "Sink Temperature Measurement Error:\n12bit ADC raw value above safety margin\n(> 4050 [99%])";
					break;
				case 142:
					text = "Sink Temperature Measurement Error:\nMeasured sink temperature < 'Lower Error Threshold' [user set]";
					break;
				case 143:
					text = "Sink Temperature Measurement Error:\nMeasured sink temperature > 'Upper Error Threshold' [user set]";
					break;
				case 144:
					text = "Sink Temperature Measurement Error:\nChange in measured sink temperature too fast (outpacing thermal inertia)\n\n(Value > 'Max Temp Change' [user set])";
					break;
				case 150:
					text = "Object Temperature Measurement Circuit failure:\nReady signal is out of synchronization";
					break;
				case 151:
					text = "Object Temperature Measurement Circuit failure:\nSeveral times the same ADC value read";
					break;
				case 152:
					text = "Object Temperature Measurement Circuit failure:\nADS Self Check failed\nIRs out of range";
					break;
				case 153:
					text = "Object Temperature Measurement Circuit failure:\nADS Self Check failed\nVRef out of range";
					break;
				case 160:
					text = "InterBoard Connection Error:\n[1089-based Master only]\nNo slave device detected via IBC\n\nNo device, no cable?";
					break;
				case 161:
					text = "InterBoard Connection Error:\n[1089-based Master only]\nDetected slave is not a TEC-1089";
					break;
				case 162:
					text = "InterBoard Connection Error:\n[1089-based Master only]\nMaster and slave have different FW version";
					break;
				case 163:
					text = "InterBoard Connection Error:\n[1089-based Master only]\nMaster and slave have different FW build";
					break;
				case 164:
					text = "InterBoard Connection Error:\n[1089-based Master only]\nMore than 3 Communication errors per parameter set (time out, checksum, address, acknowledge,…)\n\nKeep IBC cable short";
					break;
				case 165:
					text = "InterBoard Connection Error:\n[1089-based Slave only] (and only visible when slave being monitored):\nSlave is in error mode due to error occurred in master device\n\nPlease diagnose master";
					break;
				case 170:
					text = "Auto Tune Progress Error:\nLess than 3% of progress advancement in 5/60 minutes";
					break;
				case 171:
					text = "Auto Tune Error:\nAuto tuning failures at three consecutive attempts due to more than 40% discrepancy in temperature";
					break;
				case 172:
					text = "Auto Tune Error:\nAuto tuning failures at three consecutive attempts due to more than 40% discrepancy in waveform period";
					break;
				case 173:
					text = "Auto Tune Error:\nThe Temperature Controller is in its limitation or is not running.\n\nMake sure the Temperature Controller is Running and the Temperature has equalized before you start the Auto Tuning.";
					break;
				case 175:
					text = "Fan Control Error:\nFan Speed Regulation runs in limitation\nActual Fan Speed < 60% of Nominal Fan Speed\nwhile 12s";
					break;
				case 176:
					text = "Fan Control Error:\nFan is blocked\nNo rotation while 10s";
					break;
				case 180:
					text = "Lookup Table Error:\nUnknown Instruction";
					break;
				case 181:
					text = "Lookup Table Error:\nMisuse of an Instruction";
					break;
				case 182:
					text = "Temperature Stability not reached in specified time.";
					break;
				case 183:
					text = "Communication Watchdog";
					break;
				case 184:
					text = "Display Format Argument String Syntax Error";
					break;
				case 185:
					text = "LDD Power over limit";
					break;
				case 186:
					text = "LDD Potentiometer SPI readback failed";
					break;
				case 187:
					text = "LDD DAC SPI readback failed";
					break;
				// Any number not listed returns "...", so the caller always gets a non-null
				// string.
				default:
					text = "...";
					break;
			}
			
			return text;
		}
		
		/// <summary>
		/// Runs the channel 1 lookup-table steps in a fixed order: the download manager first, then
		/// the status update, then the event handling.
		/// </summary>
		private void LUT_Run()
		{
			LUT_DownloadManager();
			LUT_StatusCH1();
			LUT_EventsCH1();
		}
		
		/// <summary>
		/// Walks a table of records from Rec and folds each record into one running CRC. It stops
		/// at the first record whose Instruction has 254 in its low byte, or after 8192 records,
		/// whichever comes first. The result goes into the Value of the record where the walk
		/// stopped. That record is the end marker when one is found, so the stored CRC never covers
		/// its own record.
		/// </summary>
		private unsafe void LUT_AddCRC_ToTable(sLUT_Data_Record* Rec)
		{
			int count = 0;
			sLUT_Data_Record *ptr = Rec;
			
			// The CRC starts with all bits set, and no final XOR is applied before it is stored.
			uint crc = uint.MaxValue;
			while ((ptr->Instruction & 0xFF) != 254)
			{
				crc = LUT_AddCRC(crc, ptr);
				count++;
				ptr++;
				// Caps the walk at 8192 records, so a table with no end marker still ends the
				// loop. In that case the CRC is written to Rec[8192].
				if (count >= 8192)
				{
					break;
				}
			}
			// The CRC is stored as its raw bit pattern, so values above int.MaxValue show up as
			// negative ints.
			Rec[count].Value = (int)crc;
		}
		

		/// <summary>
		/// Feeds the first eight bytes at data into the CRC as two 32-bit words, read in the
		/// machine's native byte order. Any bytes of a record beyond the first eight do not affect
		/// the result.
		/// </summary>
		private unsafe uint LUT_AddCRC(uint CRC, void* data)
		{
			CRC = CRC32Calc(CRC, *(uint*)data);
			CRC = CRC32Calc(CRC, *(uint*)((byte*)data + 4));
			return CRC;
		}

		/// <summary>
		/// Folds one whole 32-bit word into the CRC, most significant bit first and without bit
		/// reflection, using the CRC-32 generator polynomial 0x04C11DB7. For example, with CRC =
		/// 0xFFFFFFFF and Data = 0, the XOR leaves 0xFFFFFFFF. The top bit is set, so the first
		/// step gives 0xFFFFFFFE ^ 0x04C11DB7 = 0xFB3EE249, and 31 more steps follow.
		/// </summary>
		private uint CRC32Calc(uint CRC, uint Data)
		{
			// The whole data word is XORed in at once, and then exactly 32 single-bit steps
			// consume it.
			CRC ^= Data;
			uint num = 32u;
			do
			{
				// When the top bit is set before the shift, the bit that falls out is cancelled by
				// XORing in the polynomial.
				if ((CRC & 0x80000000u) != 0u)
				{
					CRC = (CRC << 1) ^ 0x4C11DB7;
				}
				else
				{
					// Multiplying by 2 acts as a left shift by one bit. In the default unchecked
					// context the top bit is simply dropped.
					CRC *= 2u;
				}
				num -= 1u;
			}
			while (num > 0u);
			return CRC;
		}

		/// <summary>
		/// Shows a modal box with the error (Hand) icon, which blocks the calling UI thread until
		/// the user presses OK.
		/// </summary>
		private void LUT_ErrorMsg(string msg)
		{
			MessageBox.Show(msg, "Lookup Table Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
		
		/// <summary>
		/// Writes the text held in meparData to a file the user picks. Nothing happens if the
		/// dialog is cancelled.
		/// </summary>
		private void CreateFile_mepar()
		{
			if (saveFileDialog_mepar.ShowDialog() == DialogResult.OK)
			{
				// Empties meparData so the file holds only what the two PAR_Config calls below
				// leave in it, with nothing from an earlier export.
				meparData = "";

				
				// Runs mode 2 and then mode 10 of PAR_Config, in that order, before the write. The
				// file gets whatever meparData contains after both calls.
				PAR_Config(2);
				PAR_Config(10);
				
				// A StreamWriter opened on a path replaces an existing file rather than appending
				// to it. Disposing the writer at the end of the using block flushes the text.
				using (StreamWriter streamWriter = new StreamWriter(saveFileDialog_mepar.FileName))
				{
					streamWriter.Write(meparData);
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the channel 1 object current-source list for the detected hardware variant. If
		/// neither HwVariant1, HwVariant2 nor HwVariant3 is set, the box is left enabled but empty.
		/// </summary>
		private void ExpObjectRCurrent_FillDropdown()
		{
			comboBox_TempMeasCh1_ISource.Enabled = true;
			comboBox_TempMeasCh1_ISource.Items.Clear();
			
			// HwVariant1 or HwVariant2 takes the else branch. HwVariant3 is checked only when both
			// of those are false.
			if (!Module1.HwVariant2 && !Module1.HwVariant1)
			{
				if (Module1.HwVariant3)
				{
					// The HwVariant3 list offers 10uA and no 750uA. The blank first entry holds
					// index 0, so "10uA" is at index 2 here, while the other list has "50uA" at
					// index 2.
					comboBox_TempMeasCh1_ISource.Items.Add((object)"");
					comboBox_TempMeasCh1_ISource.Items.Add((object)"OFF");
					comboBox_TempMeasCh1_ISource.Items.Add((object)"10uA");
					comboBox_TempMeasCh1_ISource.Items.Add((object)"50uA");
					comboBox_TempMeasCh1_ISource.Items.Add((object)"100uA");
					comboBox_TempMeasCh1_ISource.Items.Add((object)"250uA");
					comboBox_TempMeasCh1_ISource.Items.Add((object)"500uA");
					comboBox_TempMeasCh1_ISource.Items.Add((object)"1000uA");
					comboBox_TempMeasCh1_ISource.Items.Add((object)"1500uA");
				}
			}
			else
			{
				// The HwVariant1 and HwVariant2 list offers 750uA and no 10uA. It has nine
				// entries, the same count as the HwVariant3 list.
				comboBox_TempMeasCh1_ISource.Items.Add((object)"");
				comboBox_TempMeasCh1_ISource.Items.Add((object)"OFF");
				comboBox_TempMeasCh1_ISource.Items.Add((object)"50uA");
				comboBox_TempMeasCh1_ISource.Items.Add((object)"100uA");
				comboBox_TempMeasCh1_ISource.Items.Add((object)"250uA");
				comboBox_TempMeasCh1_ISource.Items.Add((object)"500uA");
				comboBox_TempMeasCh1_ISource.Items.Add((object)"750uA");
				comboBox_TempMeasCh1_ISource.Items.Add((object)"1000uA");
				comboBox_TempMeasCh1_ISource.Items.Add((object)"1500uA");
			}
		}
		
		/// <summary>
		/// Rebuilds the channel 1 list of pins for the second current-source output, with the same
		/// variant choice as the current-source list above. HwVariant3 gets eight entries,
		/// including REFP0 and REFN0. HwVariant1 and HwVariant2 get six, with the "(IA)" label on
		/// AIN2 instead of AIN3.
		/// </summary>
		private void ExpObjectIOUT2_FillDropdown()
		{
			comboBox_PAR_TOBJ_IOUT21.Enabled = true;
			comboBox_PAR_TOBJ_IOUT21.Items.Clear();
			// If no variant flag is set, the box ends up enabled and empty.
			if (!Module1.HwVariant2 && !Module1.HwVariant1)
			{
				if (Module1.HwVariant3)
				{
					comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"");
					comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"OFF");
					comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"AIN0 (UB)");
					comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"AIN1 (UA)");
					comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"AIN2");
					comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"AIN3 (IA)");
					comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"REFP0 (IB)");
					comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"REFN0");
				}
			}
			else
			{
				comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"");
				comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"OFF");
				comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"AIN0 (UB)");
				comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"AIN1 (UA)");
				comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"AIN2 (IA)");
				comboBox_PAR_TOBJ_IOUT21.Items.Add((object)"AIN3");
			}
		}
		
		#region TCPIF
		/// <summary>
		/// Does one non-blocking step of the TCP command server per call, so it has to be called
		/// again and again to make progress. It does nothing while Module1.TcpInterfaceEnabled is
		/// false, and the current state is kept in that flag. State 0 creates the listener, 1 waits
		/// for a client, 2 receives and parses a request, and 3 sends the reply and returns to 2.
		/// </summary>
		private void SeSoTCP_Run()
		{
			if (Module1.TcpInterfaceEnabled)
			{
				switch (Module1.TcpInterfaceState)
				{
					// Start listening for connections from this machine only
					case 0:
						// IPAddress.Loopback accepts connections made from this machine only.
						// Start throws if the port is already in use. In that case the state stays
						// 0, so the next call tries again.
						SeSoTCP_Listener = new TcpListener(IPAddress.Loopback, Module1.TcpInterfacePort);
						SeSoTCP_Listener.Start();
						Module1.TcpInterfaceState = 1;

						break;
					
					// Check for Client arrival
					case 1:
						if (SeSoTCP_Listener.Pending())
						{
							// Pending is checked first, so AcceptTcpClient returns at once and
							// does not block the UI thread. Only one client is served at a time,
							// because the listener is not polled again until that client
							// disconnects.
							SeSoTCP_Client = SeSoTCP_Listener.AcceptTcpClient();
							// Keep-alive lets a peer that vanishes without closing be noticed
							// later, through the poll in state 2.
							SeSoTCP_Client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
							SeSoTCP_Stream = SeSoTCP_Client.GetStream();
							SeSoTCP_RxMessage = "";
							Module1.TcpInterfaceState = 2;
						}
						break;
					
					// Client is here, let's check for message
					case 2:
						// The reply always begins with '>'. This reset runs on every state 2 pass,
						// so only replies added by the ProcessMessage call on that same pass reach
						// state 3.
						SeSoTCP_TxMesssage = ">";
						// Readable without data: the client has closed or lost the connection, wait for the next one
						if (SeSoTCP_Client.Client.Poll(0, SelectMode.SelectRead) && !SeSoTCP_Stream.DataAvailable)
						{
							SeSoTCP_Client.Close();
							Module1.TcpInterfaceState = 1;
						}
						else if (SeSoTCP_Stream.DataAvailable)
						{
							byte[] array = new byte[1024];
							// Reads at most 1024 bytes per pass. A longer request arrives over
							// several passes and is gathered in SeSoTCP_RxMessage.
							int count = SeSoTCP_Stream.Read(array, 0, array.Length);
							// Bytes are decoded as ASCII, so any byte above 127 becomes '?'.
							SeSoTCP_RxMessage += System.Text.Encoding.ASCII.GetString(array, 0, count);
							
							// Extract message
							int start, end, i;

							start = -1;
							end = -1;
							i = 0;
							// Finds the first '\r' and the last '>' before it. For example, "xx>Is
							// Connected\r" gives start = 2 and end = 15. If no '\r' has arrived
							// yet, nothing is processed, and more data is awaited on later passes.
							if (0 < SeSoTCP_RxMessage.Length)
							{
								do
								{
									if (SeSoTCP_RxMessage[i] == '>')
									{
										start = i;
									}

									if (SeSoTCP_RxMessage[i] == '\r')
									{
										end = i;
										break;
									}
									i = i + 1;
								}
								while (i < SeSoTCP_RxMessage.Length);
							}

							// A frame is handled only when a '>' comes before the first '\r'.
							if (start != -1 && end != -1 && start < end)
							{
								// Skips the '>' itself, so the text handed on is just what lies
								// between the markers. In the example above that is "Is
								// Connected".
								start++;
								ProcessMessage(SeSoTCP_RxMessage.Substring(start, end - start));
								// Clear RX-Buffer
								SeSoTCP_RxMessage = "";
								// The whole buffer is cleared at this point, including anything
								// received after the '\r' in the same read. The reply is then sent
								// on the next call, in state 3.
								Module1.TcpInterfaceState = 3;
							}
						}
						break;
					
					// Resolves the "!OK_IF_NO_COM_ERROR!" placeholders, which the config and
					// connection handlers leave for this moment so that they reflect the device
					// state at send time. The step then drops the last character, which is the '<'
					// after the final reply, and ends the line with Environment.NewLine. For
					// example, ">" + "OK<" + "OK<" is sent as ">OK<OK" followed by the newline.
					case 3:
						// Check for message status
						if (Module1.ServedDeviceConnected)
						{
							// The connected check takes priority: WrongDeviceConnected is looked
							// at only when ServedDeviceConnected is false, and every other case
							// gives "ERROR COM".
							SeSoTCP_TxMesssage = SeSoTCP_TxMesssage.Replace("!OK_IF_NO_COM_ERROR!", "OK");
						}
						else if (Module1.WrongDeviceConnected)
						{
							SeSoTCP_TxMesssage = SeSoTCP_TxMesssage.Replace("!OK_IF_NO_COM_ERROR!", "WORNG_VERSION_CONNECTED");
						}
						else
						{
							SeSoTCP_TxMesssage = SeSoTCP_TxMesssage.Replace("!OK_IF_NO_COM_ERROR!", "ERROR COM");
						}
						
						// Send
						SeSoTCP_TxMesssage = SeSoTCP_TxMesssage.Substring(0, SeSoTCP_TxMesssage.Length - 1);
						SeSoTCP_TxMesssage += Environment.NewLine;
						byte[] bytes = System.Text.Encoding.ASCII.GetBytes(SeSoTCP_TxMesssage);
						// The send result is written to sendError, and the next statement runs
						// without looking at it.
						SeSoTCP_Client.Client.Send(bytes, 0, bytes.Length, SocketFlags.None, out SocketError sendError);
						// Returns to state 2 so that the same client can send its next request.
						Module1.TcpInterfaceState = 2;
						break;
				}
			}
		}

		/// <summary>
		/// Appends one reply and closes it with '&lt;'. This keeps replies in the same order as the
		/// '&lt;'-separated commands they answer.
		/// </summary>
		private void SeSoTCP_AddTxMessage(string NewSub)
		{
			SeSoTCP_TxMesssage = SeSoTCP_TxMesssage + NewSub + "<";
		}

		/// <summary>
		/// Splits a request on '&lt;' into commands, and each command on '|' into fields, with
		/// field 0 as the command name. For example, "Set Parameter|ME.System Settings.Serial
		/// Number|123&lt;Is Connected" runs two handlers in that order. Names must match exactly,
		/// including case.
		/// </summary>
		private void ProcessMessage(string RxMessage)
		{
			string[] array;
			int num;
			// String.Split always returns at least one element, even for an empty request, so the
			// loop body runs at least once. An empty request therefore gets "Command not
			// supported".
			string[] array2 = RxMessage.Split(new char[1]
			{
				'<'
			});
			num = 0;
			if (0 < array2.Length)
			{
				do
				{
					array = array2[num].Split(new char[1]
					{
						'|'
					});
					if (array[0] == "Import Config")
					{
						TCPIF_ImportConfig(array);
					}
					else if (array[0] == "Export Config")
					{
						TCPIF_ExportConfig(array);
					}
					else if (array[0] == "Write Config")
					{
						TCPIF_WriteConfig(array);
					}
					else if (array[0] == "Read Config")
					{
						TCPIF_ReadConfig(array);
					}
					else if (array[0] == "Reset")
					{
						TCPIF_ResetTEC(array);
					}
					else if (array[0] == "Is Connected")
					{
						TCPIF_IsConnected(array);
					}
					else if (array[0] == "Set Parameter")
					{
						TCPIF_SetParameter(array);
					}
					else if (array[0] == "Get Parameter")
					{
						TCPIF_GetParameter(array);
					}
					else if (array[0] == "Temp ADC Calibration")
					{
						TCPIF_TempADCClibration(array);
					}
					else if (array[0] == "Import Expert TMeas")
					{
						TCPIF_ExpertImportTMeas(array);
					}
					else if (array[0] == "IsFlashReady")
					{
						TCPIF_IsFlashReady(array);
					}
					else if (array[0] == "DSO")
					{
						TCPIF_DSO(array);
					}
					else if (array[0] == "Read MeComParameter")
					{
						TCPIF_ReadMeComParameter(array);
					}
					else if (array[0] == "JTAG RDP")
					{
						TCPIF_JtagRdp(array);
					}
					else if (array[0] == "Bootloader")
					{
						TCPIF_Bootloader(array);
					}
					else
					{
						// A reply is still appended for an unknown command, so the client gets one
						// reply slot for each command it sent.
						SeSoTCP_AddTxMessage("Command not supported");
					}
					num = num + 1;
				}
				while (num < array2.Length);
			}
		}

		/// <summary>
		/// Only raises the write request flag and does not wait for it. The reply placeholder is
		/// settled from the connection state when state 3 sends it.
		/// </summary>
		private void TCPIF_WriteConfig(string[] Fields)
		{
			Module1.WriteConfigRequest = true;
			SeSoTCP_AddTxMessage("!OK_IF_NO_COM_ERROR!");
		}

		private void TCPIF_ReadConfig(string[] Fields)
		{
			Module1.ReadConfigRequest = true;
			SeSoTCP_AddTxMessage("!OK_IF_NO_COM_ERROR!");
		}

		/// <summary>
		/// Answers "OK" straight away instead of with the placeholder, so the reply does not depend
		/// on the device connection state.
		/// </summary>
		private void TCPIF_ResetTEC(string[] Fields)
		{
			Module1.ResetRequest = true;
			SeSoTCP_AddTxMessage("OK");
		}

		/// <summary>
		/// While Module1.ResetPending is set, the reply is "Reset is pending" whatever the
		/// connection state is.
		/// </summary>
		private void TCPIF_IsConnected(string[] Fields)
		{
			if (Module1.ResetPending)
			{
				SeSoTCP_AddTxMessage("Reset is pending");
			}
			else
			{
				SeSoTCP_AddTxMessage("!OK_IF_NO_COM_ERROR!");
			}
		}

		/// <summary>
		/// Expects Fields[1] to be the parameter name and Fields[2] the value. If either is
		/// missing, the index exception is caught below and sent back as the reply. Each known name
		/// sends its value to one form control through SeSoTCP_SetTextBox or SeSoTCP_SetComboBox.
		/// </summary>
		private void TCPIF_SetParameter(string[] Fields)
		{
			try
			{
				string name = Fields[1];
				// '>' marks the start of a frame in the receive buffer, so a value containing '>'
				// has to arrive written as "$3E", and this line turns it back.
				string value = Fields[2].Replace("$3E", ">");


					if (name == "Temperature Control.CH1 Nominal Temperature.Target Object Temp")
					{
						SeSoTCP_SetTextBox(textBox_PAR_TEMP1_REGUL_NOM, value);
					}
					else if (name == "Operation.CH1 Output Stage Enable.Output Enable")
					{
					SeSoTCP_SetComboBox(comboBox_PAR_TEC_EN1, value);
					}
					else if (name == "Operation.CH1 Output Stage.Set Current")
					{
					SeSoTCP_SetTextBox(textBox_PAR_TEC1_Set_I, value);
					}
					else if (name == "Operation.CH1 Output Stage.Set Voltage")
					{
						SeSoTCP_SetTextBox(textBox_PAR_TEC1_Set_U, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.PGA Gain")
					{
						SeSoTCP_SetComboBox(comboBox_TempMeasCh1PGAGain, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.PGA Bypass")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_TOBJ_PGA_BYPASS1, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.Current Source")
					{
						SeSoTCP_SetComboBox(comboBox_TempMeasCh1_ISource, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.Current Source 2 Out")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_TOBJ_IOUT21, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.Measurement Type")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_TOBJ_MEAS_TYPE1, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.ADC Rs")
					{
						SeSoTCP_SetTextBox(textBox_PAR_ME_TOBJ_RV1, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.ADC Rp")
					{
						SeSoTCP_SetTextBox(textBox_PAR_TOBJ_RP1, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.ADC Calibration Offset")
					{
						SeSoTCP_SetTextBox(textBox_PAR_TO1_ADCADJ_A0, value);
					}
					else if (name == "Expert.Temperature Measurement.CH1 Object.ADC Calibration Gain")
					{
						SeSoTCP_SetTextBox(textBox_PAR_TO1_ADCADJ_A1, value);
					}
					else if (name == "Expert.Misc.CH1 Output Stage Controller Limit.Error Delay")
					{
						SeSoTCP_SetTextBox(textBox_PAR_SUPPLY_LIM_ERR_TIME1, value);
					}
					else if (name == "Expert.ADS Self Check.CH1 Settings.Set Trigger")
					{
						// This name only raises a trigger flag, and the value field is ignored.
						// The index check on Fields[2] above still needs that field to be present.
						Module1.AdsSelfTestTrigger1Request = true;
						SeSoTCP_AddTxMessage("OK");
					}
					else if (name == "ME.System Settings.Hardware Version")
					{
					SeSoTCP_SetTextBox(textBox_PAR_VER_HW_VERSION, value);
					}
					else if (name == "ME.System Settings.Serial Number")
					{
						SeSoTCP_SetTextBox(textBox_PAR_VER_HW_SERNR, value);
					}
					else if (name == "ME.System Settings.Device Type")
					{
						SeSoTCP_SetTextBox(textBox_PAR_DEVICE_TYPE, value);
					}
					else if (name == "ME.System Settings.Input Voltage Range")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_IN_VOLT_RANGE, value);
					}
					else if (name == "ME.Hardware Tests")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_HW_TEST_MODE, value);
					}
					else if (name == "ME.Limitations.Min Firmware Version")
					{
						SeSoTCP_SetTextBox(textBox_PAR_MIN_FW_VERSION, value);
					}
					else if (name == "LDD OffsetVoltageGreen")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_CAL_OS_VOS2, value);
					}
					else if (name == "LDD OffsetVoltageRed")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_CAL_OS_VOS3, value);
					}
					else if (name == "LDD OffsetVoltageBlue")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_CAL_OS_VOS1, value);
					}
					else if (name == "LDD EnableGreen")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_LDD_DIG_EN2, value);
					}
					else if (name == "LDD EnableRed")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_LDD_DIG_EN3, value);
					}
					else if (name == "LDD EnableBlue")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_LDD_DIG_EN1, value);
					}
					else if (name == "LDD GainResistorGreen")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_CAL_G_RES2, value);
					}
					else if (name == "LDD GainResistorRed")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_CAL_G_RES3, value);
					}
					else if (name == "LDD GainResistorBlue")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_CAL_G_RES1, value);
					}
					else if (name == "LDD DigitalInputVoltageGreen")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_DIG_VAL_VOLT2, value);
					}
					else if (name == "LDD DigitalInputVoltageRed")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_DIG_VAL_VOLT3, value);
					}
					else if (name == "LDD DigitalInputVoltageBlue")
					{
						SeSoTCP_SetTextBox(textBox_PAR_LDD_DIG_VAL_VOLT1, value);
					}
					else if (name == "LDD ModulationMode")
					{
						SeSoTCP_SetComboBox(comboBox_PAR_LDD_MODE, value);
					}
					else
					{
						// An unknown name still adds one reply, so the reply count stays in step
						// with the commands sent.
						SeSoTCP_AddTxMessage("Error Parameter not supported");
					}
				
			}
			catch (Exception ex)
			{
					// Sends the exception message back to the client as the reply for this
					// command, so processing continues with the rest of the request.
					SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Puts the value into the text box and calls PAR_Config(8) to update and read back the
		/// parameters. The result is then judged only by the box's background colour.
		/// </summary>
		private void SeSoTCP_SetTextBox(TextBox textBoxVal, string Value)
		{
			//Set TextBox
			textBoxVal.Text = Value;
			//Update and Read Back
			PAR_Config(8);
			//Look for Failures

			Color softWhite = SystemColors.Window;
			// After the update, any background other than the standard window colour is reported
			// as out of range. Either way, exactly one reply is added.
			if (textBoxVal.BackColor != softWhite)
			{
				SeSoTCP_AddTxMessage("Error value out of Range");
			}
			else
			{
				SeSoTCP_AddTxMessage("OK");
			}
			
		}
	#endregion
	}
}
