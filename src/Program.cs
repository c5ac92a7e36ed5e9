using System;
using System.Configuration;
using System.Windows.Forms;

namespace Service_TEC_1089
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ReadSettings();
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }

        /// <summary>Reads App.config's appSettings into Module1.</summary>
        internal static void ReadSettings()
        {
            var s = ConfigurationManager.AppSettings;
            Module1.UseEthernet = bool.Parse(s["Ethernet"]);
            Module1.DeviceIp = s["DeviceIp"];
            Module1.DevicePort = int.Parse(s["DevicePort"]);
            Module1.TcpInterfaceEnabled = bool.Parse(s["TcpInterface"]);
            Module1.TcpInterfacePort = int.Parse(s["TcpInterfacePort"]);
            Module1.FastUsbWaits = bool.Parse(s["FastUsbWaits"]);
        }
    }
}
