using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Service_TEC_1089
{
    public partial class Form1
    {
        /// <summary>
        /// Monitor parameters are those of type 'F' or 'I'. The log header, log lines and history
        /// columns all use this filter, so values stay under their captions.
        /// </summary>
        bool PAR_IsMonitor(int i)
        {
            return ParTable[i].Type == 'F' || ParTable[i].Type == 'I';
        }

        /// <summary>Starts a new log file in the working folder: a header, then a monitor line per polling pass.</summary>
        unsafe void open_new_file()
        {
            // Any open log is closed first, so each file starts with its own header.
            Stop_Log_file();
            // The timestamp goes down to milliseconds, so each start normally gets a new file
            // name.
            string path = Path.GetFullPath("MonitorLog_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".txt");
            // This leaves room for one byte per path character plus the terminating zero.
            sbyte* name = stackalloc sbyte[path.Length + 1];
            sbyte* mode = stackalloc sbyte[2];
            fixed (char* text = path)
            {
                strcpy_wc(name, text);
            }
            // The mode is a zero-terminated "w", which opens the file for writing.
            mode[0] = (sbyte)'w';
            mode[1] = 0;
            Module1.LogFile = Module1.fopen(name, mode);
            // The header uses the same monitor filter and order as the value lines.
            Log_WriteLine("Time of day [ms]", i => ParTable[i].Caption);
        }

        unsafe void Debug_WriteMonitorDataToFile()
        {
            // GetMilisecondsOfDay fills this buffer, which is then read as a zero-terminated
            // string.
            sbyte* time = stackalloc sbyte[16];
            GetMilisecondsOfDay(time);
            Log_WriteLine(new string(time), i => (string)BulkParRecord_LabelValues[i].Tag);
        }

        /// <summary>Writes one tab-separated line to the log file, if one is open: first, then each monitor value's column.</summary>
        unsafe void Log_WriteLine(string first, Func<int, string> column)
        {
            // This does nothing while no log is open, so callers need not check first.
            if (Module1.LogFile == null)
            {
                return;
            }
            // The line is first, then a tab before each monitor value, then a newline. For
            // example, two monitors with values A and B give first + "\tA\tB\n".
            string line = first + string.Concat(Enumerable.Range(0, ParTable.Count).Where(PAR_IsMonitor).Select(i => "\t" + column(i))) + "\n";
            sbyte* text = stackalloc sbyte[line.Length + 1];
            fixed (char* source = line)
            {
                strcpy_wc(text, source);
            }
            Module1.fputs(text, Module1.LogFile);
        }

        /// <summary>Writes every configuration field ("id_instance=value" under [Configuration]); the error text, or null.</summary>
        string IniConfig_Export(string path)
        {
            try
            {
                using (var writer = new StreamWriter(path))
                {
                    writer.WriteLine("[Configuration]");
                    for (int i = 0; i < ParTable.Count; i++)
                    {
                        // Only lowercase parameter types are configuration fields. The monitor
                        // types 'F' and 'I' are upper case, so they are never exported.
                        if (char.IsLower(ParTable[i].Type))
                        {
                            // A parameter without its own text input is shown in the combo box at
                            // the same index, so that box supplies the value.
                            Control input = (Control)ParTable[i].Input ?? BulkParRecord_ComboValues[i];
                            // Each line has the form Id_Instance=value. For example, Id 3000 with
                            // Instance 1 and text "25" gives "3000_1=25".
                            writer.WriteLine("{0}_{1}={2}", ParTable[i].Id, ParTable[i].Instance, input.Text);
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Puts an exported file's values into the fields, ready to write; expert temperature measurement
        /// settings only while checkBox_ImportExpertSettings is clear. The error text, or null.</summary>
        string IniConfig_Import(string path)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            for (int i = 0; i < ParTable.Count; i++)
            {
                ParRecord r = ParTable[i];
                // The key includes the '=' so that Id 3000, Instance 1 looks for "3000_1=" and
                // never matches a "3000_10=" line. If a key appears more than once, the first one
                // wins.
                string line = lines.FirstOrDefault(l => l.StartsWith(r.Id + "_" + r.Instance + "="));
                // This skips keys missing from the file and non-configuration types. It also skips
                // temperature-object page fields while checkBox_ImportExpertSettings is checked,
                // so a checked box means expert settings are left untouched.
                if (line == null || !char.IsLower(r.Type) || (r.Page == tabPage_TemperatureObject && checkBox_ImportExpertSettings.Checked))
                {
                    continue;
                }
                // The value is everything after the first '=', so later '=' signs stay in it.
                string value = line.Substring(line.IndexOf('=') + 1);
                if (r.Input != null)
                {
                    r.Input.Text = value;
                }
                else
                {
                    BulkParRecord_ComboValues[i].SelectedItem = value;
                }
            }
            // This returns null even if no key matched. Only a failed file read counts as an
            // error.
            return null;
        }

        void ExportIniConfig()
        {
            if (saveFileDialog_ini.ShowDialog() == DialogResult.OK)
            {
                IniConfig_Report(IniConfig_Export(saveFileDialog_ini.FileName));
            }
        }

        void ImportIniConfig()
        {
            if (openFileDialog_ini.ShowDialog() == DialogResult.OK)
            {
                IniConfig_Report(IniConfig_Import(openFileDialog_ini.FileName));
            }
        }

        void IniConfig_Report(string error)
        {
            if (error != null)
            {
                MessageBox.Show(error, "Configuration File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void TCPIF_ExportConfig(string[] Fields)
        {
            // Clients get only a fixed reply: a missing path, "OK", or a generic write error. The
            // exception text is not sent.
            SeSoTCP_AddTxMessage(Fields.Length < 2 ? "Error path missing" : IniConfig_Export(Fields[1]) == null ? "OK" : "Error writing file");
        }

        void TCPIF_ImportConfig(string[] Fields)
        {
            SeSoTCP_AddTxMessage(Fields.Length < 2 ? "Error path missing" : IniConfig_Import(Fields[1]) == null ? "OK" : "Error reading file");
        }

        /// <summary>Adds a row of monitor values to the history while the device is connected.</summary>
        void CSV_SaveMonitorData_Run()
        {
            DataTable table = dataSet1.Tables["TMonitor"];
            // Columns are built once, on the first run, from the monitor parameters as they are
            // then.
            if (table.Columns.Count == 0)
            {
                table.Columns.Add("Time");
                foreach (int i in Enumerable.Range(0, ParTable.Count).Where(PAR_IsMonitor))
                {
                    table.Columns.Add(ParTable[i].Caption);
                }
            }
            // The timer keeps running while disconnected, but rows are added only while the device
            // is connected.
            if (Module1.ServedDeviceConnected)
            {
                table.Rows.Add(new object[] { DateTime.Now.ToString("HH:mm:ss") }.Concat(Enumerable.Range(0, ParTable.Count).Where(PAR_IsMonitor).Select(i => BulkParRecord_LabelValues[i].Tag)).ToArray());
            }
        }

        void CSV_ChangeLogInterval()
        {
            double seconds;
            // Valid input is 0.1 to 86400 s. Text that is not a number or is out of range keeps
            // the current interval.
            if (!double.TryParse(textBox_MonitorLogInterval.Text, out seconds) || seconds < 0.1 || seconds > 86400)
            {
                MessageBox.Show("The interval must be between 0.1 and 86400 s.", "Monitor History", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Milliseconds are truncated. For example, 0.1234 s gives 123 ms and 86400 s gives
            // 86,400,000 ms, which fits in an int.
            timer_SaveMoniData.Interval = (int)(seconds * 1000);
        }

        static readonly string[] CSV_MainColumns = { "Time", "Object Temperature [°C]", "Actual Output Current [A]", "Actual Output Voltage [V]" };

        /// <summary>Writes the table as ';'-separated lines, all columns or the main ones.</summary>
        void CSV_DataTableToCSVFile(DataTable table, string path, bool all)
        {
            // Main columns are matched by exact caption text, and the table's own column order is
            // kept.
            DataColumn[] columns = table.Columns.Cast<DataColumn>().Where(c => all || CSV_MainColumns.Contains(c.ColumnName)).ToArray();
            using (var writer = new StreamWriter(path))
            {
                writer.WriteLine(string.Join(";", columns.Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteLine(string.Join(";", columns.Select(c => row[c])));
                }
            }
        }
    }
}
