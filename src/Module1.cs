using System.Runtime.InteropServices;

namespace Service_TEC_1089
{
    public enum STimeout { SeSoTimeoutShort, SeSoTimeoutMedium, SeSoTimeoutLong, SeSoTimeoutReset }

    public enum BootloaderSeSoTcpStatuses { Idle, Starting, Downloading, Verifying, Error }

    /// <summary>One lookup-table record: the low byte of Instruction is the instruction (254 ends a table).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sLUT_Data_Record
    {
        public uint Instruction;
        public int Value;
    }

    /// <summary>The program's globals and native calls.</summary>
    static unsafe class Module1
    {
        // Link state: connected; to a device this program serves (configuration usable); to another device or
        // version; to a device that only takes a firmware update. ResetPending: the reset window, when the expected
        // link loss raises no error.
        public static bool Connected, ServedDeviceConnected, WrongDeviceConnected, BootloaderConnected, ResetPending;
        // Settings: DeviceIp/DevicePort the Ethernet device.
        public static bool UseEthernet, FastUsbWaits, TcpInterfaceEnabled;
        public static int TcpInterfacePort;
        public static string DeviceIp = "127.0.0.1";
        public static int DevicePort = 50000;
        // ReadTimeout and AnswerTimeout [ms] as CommSetTimeout sets them; TcpInterfaceState the command interface's step.
        public static int DeviceAddress = 1, ReadTimeout = 300, AnswerTimeout = 3000, lu, AutoTuneLastStatus, TcpInterfaceState;
        // PollingEnabled: the polling timer stays on. HwVariant1/2/3: the hardware variant, which chooses the current
        // source and IOUT2 lists.
        public static bool PollingEnabled = true, HwVariant1, HwVariant2, HwVariant3, HwConfigAccess;
        public static void* LogFile;
        public static void* FtdiHandle;
        public static uint TimerResolution = 7777;
        public static bool BootloaderInteractive = true;
        public static bool ReadConfigRequest, WriteConfigRequest, ResetRequest, UpdateDeviceRequest, ParReadRequest,
            SetFloat32ParamRequest, SetInt32ParamRequest, ResetDeviceRequest, AutoTuneStartRequest, AutoTuneStopRequest,
            AutoTuneCopyRequest, MeParComReadLimitRequest, SendMeparStringRequest, AdsSelfTestTrigger1Request,
            AdsSelfTestTrigger2Request, SetAddressRequest, Lut1StartRequest, Lut1CancelRequest, Lut2StartRequest,
            Lut2CancelRequest, LutDownloadRequest, FastChartLoadDataRequest;

        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rand();
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        public static extern void* fopen(sbyte* filename, sbyte* mode);
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        public static extern int fputs(sbyte* str, void* stream);
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        public static extern int fclose(void* stream);
        [DllImport("winmm")]
        public static extern uint timeEndPeriod(uint uPeriod);

        [DllImport("ftd2xx")]
        public static extern uint FT_Open(int deviceNumber, void** handle);
        [DllImport("ftd2xx")]
        public static extern uint FT_SetBaudRate(void* handle, uint baudRate);
        [DllImport("ftd2xx")]
        public static extern uint FT_SetTimeouts(void* handle, uint readTimeout, uint writeTimeout);
        [DllImport("ftd2xx")]
        public static extern uint FT_Write(void* handle, byte* buffer, uint length, uint* written);
        [DllImport("ftd2xx")]
        public static extern uint FT_Read(void* handle, byte* buffer, uint length, uint* read);
        [DllImport("ftd2xx")]
        public static extern uint FT_ResetPort(void* handle);
        [DllImport("ftd2xx")]
        public static extern uint FT_Close(void* handle);
    }
}
