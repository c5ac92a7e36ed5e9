namespace Service_TEC_1089
{
    public partial class Form1
    {
        float AutoTune_ReadFloat(int id, int inst) { return 0; }
        int AutoTune_ReadInt(int id, int inst) { return 0; }
        void AutoTune_WriteInt(int id, int inst, int v) { }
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
