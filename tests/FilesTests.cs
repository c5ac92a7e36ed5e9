/*
 * Checks the program's file output and input. It covers monitor log files, configuration export
 * and import over the command interface, and the in-memory monitor history with its interval, CSV
 * export and clearing. Old log files are deleted first and the produced files are read after the
 * program is disposed.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Service_TEC_1089.Tests
{
    public class FilesTests
    {
        [Fact]
        public void LogFileGetsAMonitorLinePerPass()
        {
            // Old logs in the working directory are removed, so the count of two below is exact.
            foreach (string old in Directory.GetFiles(".", "MonitorLog_*.txt"))
            {
                File.Delete(old);
            }
            using (var app = new App())
            {
                app.WaitConnected();
                // A second start while logging produces a second file. A second stop with nothing
                // open must pass without an exception dialog.
                app.Click(f => f.button_StartLogFile);
                Thread.Sleep(300);
                app.Click(f => f.button_StartLogFile);
                Thread.Sleep(300);
                app.Click(f => f.button_StopLogFile);
                app.Click(f => f.button_StopLogFile);
            }
            string[] files = Directory.GetFiles(".", "MonitorLog_*.txt").OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            // Sorting by name puts the later file second, and that file is the one read.
            string[] lines = File.ReadAllLines(files[1]);
            Assert.StartsWith("Time of day [ms]\tDevice Status", lines[0]);
            Assert.True(lines.Length > 2);
            // Column 0 is the time of day in ms and must fall within the last 10 s. Column 5 holds
            // the object temperature, 25.
            long ms = (long)DateTime.Now.TimeOfDay.TotalMilliseconds;
            Assert.InRange(long.Parse(lines[1].Split('\t')[0]), ms - 10000, ms);
            Assert.Equal("25", lines[1].Split('\t')[5]);
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ConfigurationIsExportedAndImported()
        {
            string path = Path.Combine(Path.GetTempPath(), "test.ini");
            using (var app = new App())
            {
                app.WaitConnected();
                // The export writes id_instance=value lines, with choice values written as text
                // such as "Static ON".
                Assert.Equal("OK", app.Tcp("Export Config|" + path));
                string text = File.ReadAllText(path);
                Assert.Contains("3000_1=25", text);
                Assert.Contains("2010_1=Static ON", text);
                File.WriteAllText(path, text.Replace("3000_1=25", "3000_1=55").Replace("6005_1=5600", "6005_1=1234").Replace("2010_1=Static ON", "2010_1=Static OFF"));
                // With the TMeas import off, 3000 and 2010 take the file's values but 6005 keeps
                // 5600. With it on, 1234 is imported too.
                Assert.Equal("OK", app.Tcp("Import Expert TMeas|No"));
                Assert.Equal("OK", app.Tcp("Import Config|" + path));
                Assert.Equal("55|Static OFF|5600", app.Ui(f => f.textBox_PAR_TEMP1_REGUL_NOM.Text + "|" + f.comboBox_PAR_TEC_EN1.SelectedItem + "|" + f.textBox_PAR_ME_TOBJ_RV1.Text));
                Assert.Equal("OK", app.Tcp("Import Expert TMeas|Yes"));
                Assert.Equal("OK", app.Tcp("Import Config|" + path));
                Assert.Equal("1234", app.Ui(f => f.textBox_PAR_ME_TOBJ_RV1.Text));
                // A missing file gets an error answer instead of OK.
                Assert.Equal("Error reading file", app.Tcp("Import Config|" + path + ".missing"));
            }
        }

        [Fact]
        public void MonitorHistoryIsKeptExportedAndCleared()
        {
            string path = Path.Combine(Path.GetTempPath(), "test.csv");
            using (var app = new App())
            {
                app.WaitConnected();
                // Invalid input shows the "Monitor History" dialog and keeps the 1000 ms interval.
                // The value 0.1 is taken as seconds and gives 100 ms.
                app.Ui(f => f.textBox_MonitorLogInterval.Text = "abc");
                app.Click(f => f.button_SetMonitorlogIntervall);
                Assert.Equal(new[] { "Monitor History" }, app.Dialogs);
                Assert.Equal(1000, app.Ui(f => f.timer_SaveMoniData.Interval));
                app.Ui(f => f.textBox_MonitorLogInterval.Text = "0.1");
                app.Click(f => f.button_SetMonitorlogIntervall);
                Assert.Equal(100, app.Ui(f => f.timer_SaveMoniData.Interval));
                DataTable table = app.Ui(f => f.dataSet1.Tables["TMonitor"]);
                // The table is filled on the window's thread, so its rows are counted there.
                App.WaitFor(() => app.Ui(f => table.Rows.Count) >= 2, "rows");
                // With false the CSV has four columns. With true, more columns are added, among
                // them the base plate temperature.
                app.Call("CSV_DataTableToCSVFile", table, path, false);
                string[] lines = File.ReadAllLines(path);
                Assert.Equal("Time;Object Temperature [°C];Actual Output Current [A];Actual Output Voltage [V]", lines[0]);
                Assert.EndsWith(";25;0.5;1.2", lines[1]);
                app.Call("CSV_DataTableToCSVFile", table, path, true);
                Assert.Contains("Base Plate Temperature [°C]", File.ReadAllLines(path)[0]);
                app.Click(f => f.button_ClearMonitorData);
                // A timer tick may add a row right after clearing, so one row is allowed.
                Assert.True(app.Ui(f => table.Rows.Count) <= 1);
            }
        }
    }
}
