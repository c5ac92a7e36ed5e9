namespace Service_TEC_1089
{
    public partial class Form1
    {
        void FastChart_TemperatureScale() { }
        void FastChart_CurrentScale() { }
        void FastChart_CtrlVScale() { }
        void Chart_Temp_Set() { }
        void TCPIF_DSO(string[] f) { }
        void LUT_StatusCH1() { }
        void LUT_OpenCSVFile() { }
        void LUT_EventsCH1() { }
        void LUT_DownloadManager() { }
        void GraphFunctions_Run() { }
        void FastGraph_Run() { }
        void DSO_Run() { }
        void DSO_CsvStartLogging() { }
        void BootloaderExec() { }
    }
}
