namespace Service_TEC_1089
{
    public partial class Form1
    {
        void LUT_StatusCH1() { }
        void LUT_OpenCSVFile() { }
        void LUT_EventsCH1() { }
        void LUT_DownloadManager() { }
    }
}
