using System;

namespace Service_TEC_1089
{
    public partial class Form1
    {
        // 0: not started; 1: sending the file's records; 2: all sent, the device checks and restarts.
        int BootloaderStep;

        /// <summary>
        /// One step of the firmware update: open the file and start (BS), send one record of the hex file (BD), or
        /// end (BE), after which the device restarts. Each answer holds the device's status flags.
        /// </summary>
        void BootloaderExec()
        {
            if (BootloaderStep == 0)
            {
                if (!FirmwareSource_fopen())
                {
                    BootloaderErrorGeneral("The file '" + textBox_BootloaderPath.Text + "' cannot be opened.");
                    return;
                }
                BootloaderSeSoTcpErrorText = "";
                Bootloader_SetStatus(BootloaderSeSoTcpStatuses.Starting, 0);
                CommSetTimeout(STimeout.SeSoTimeoutLong);
                timer_com.Interval = 1;
                BootloaderStep = 1;
                Bootloader_Send("BS");
                return;
            }
            if (BootloaderStep == 1)
            {
                string record = "";
                while (!FirmwareSource_IsEndOfFile() && !record.EndsWith("\n"))
                {
                    record += (char)FirmwareSource_fgetc();
                }
                record = record.Trim().TrimStart(':');
                long length = Math.Max(BootloaderBinaryReader.BaseStream.Length, 1);
                Bootloader_SetStatus(BootloaderSeSoTcpStatuses.Downloading, (int)(100 * BootloaderBinaryReader.BaseStream.Position / length));
                if (FirmwareSource_IsEndOfFile())
                {
                    BootloaderStep = 2;
                }
                if (record.Length > 0)
                {
                    Bootloader_Send("BD" + record);
                }
                return;
            }
            Bootloader_SetStatus(BootloaderSeSoTcpStatuses.Verifying, 100);
            if (Bootloader_Send("BE"))
            {
                FirmwareSource_fclose();
                BootloaderStep = 0;
                Module1.UpdateDeviceRequest = false;
                Bootloader_SetStatus(BootloaderSeSoTcpStatuses.Idle, 100);
                timer_com.Interval = FTDI_GetTimeToWaitForUSB();
                Module1.ResetPending = true;
                CommError();
            }
        }

        void Bootloader_SetStatus(BootloaderSeSoTcpStatuses status, int percent)
        {
            BootloaderSeSoTcpStatus = status;
            progressBar_Bootloader.Value = percent;
            label_BootloaderStatus.Text = status + " " + percent + " %";
        }

        /// <summary>Sends one bootloader request; false, with the error reported and the file closed, when the device did not answer or flagged an error.</summary>
        unsafe bool Bootloader_Send(string payload)
        {
            byte* request = stackalloc byte[payload.Length];
            for (int i = 0; i < payload.Length; i++)
            {
                request[i] = (byte)payload[i];
            }
            bool failed = BL_Query((byte)Module1.DeviceAddress, (uint)payload.Length, request) || RxLength != 4;
            if (failed)
            {
                BootloaderErrorGeneral("The device did not answer.");
            }
            fixed (byte* answer = ucRx_Data)
            {
                if (failed || BootloaderCheckAndOutputErrors((int)HexToUi(answer)))
                {
                    FirmwareSource_fclose();
                    BootloaderStep = 0;
                    CommSetTimeout(STimeout.SeSoTimeoutShort);
                    return false;
                }
            }
            return true;
        }
    }
}
