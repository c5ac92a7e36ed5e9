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
        // Link state: na connected, mz served device, mw wrong device, my firmware update only, le reset window.
        public static bool na, mz, mw, my, le;
        // Settings: lq Ethernet, ld fast USB waits, lg TCP interface on, lf its port; DeviceIp/DevicePort the Ethernet device.
        public static bool lq, ld, lg;
        public static int lf;
        public static string DeviceIp = "127.0.0.1";
        public static int DevicePort = 50000;
        public static int mx = 1, ng = 300, lr = 3000, lu, kg, kd;
        public static bool ly = true, li, lj, lk, HwConfigAccess;
        public static void* lx;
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
