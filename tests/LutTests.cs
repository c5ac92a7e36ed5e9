/*
 * Drives the lookup table page end to end through App. The first test loads a two-record CSV,
 * downloads it to the device, starts and cancels table 2, then loads a malformed file and checks
 * that it is refused without replacing the table already loaded. The second test changes a loaded
 * record through reflection before the download and expects the download to be refused, with the
 * status staying "No table".
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace Service_TEC_1089.Tests
{
    public class LutTests
    {
        /// <summary>
        /// Writes the text to one fixed temp file and returns its path; every call overwrites that
        /// same file, so each load must happen before the next call.
        /// </summary>
        static string CsvFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "test_lut.csv");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void TableIsLoadedDownloadedStartedAndCancelled()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // Each line holds one record, with a semicolon between its two columns; two lines
                // give "2 records loaded".
                app.Call("LUT_Load", CsvFile("1;25.5\n2;100\n"));
                Assert.Equal("2 records loaded", app.Ui(f => f.label_LUT_File.Text));
                App.WaitFor(() => app.Ui(f => f.label_LUT_Status.Text) == "No table", "status");
                app.Click(f => f.button_LUT_Download);
                App.WaitFor(() => app.Ui(f => f.label_LUT_Status.Text) == "Table loaded", "loaded");
                Assert.Equal(100, app.Ui(f => f.progressBar_LUT.Value));
                app.Click(f => f.button_LUT2_Start);
                App.WaitFor(() => app.Ui(f => f.label_LUT_Status.Text) == "Table 2 running", "running");
                app.Click(f => f.button_LUT2_Cancel);
                App.WaitFor(() => app.Ui(f => f.label_LUT_Status.Text) == "Table loaded", "cancelled");
                // The second line is not a number pair, so the load raises an error dialog and the
                // label keeps the count from the earlier load.
                app.Call("LUT_Load", CsvFile("1;25.5\nstart here\n"));
                Assert.Equal(new[] { "Lookup Table Error" }, app.Dialogs);
                Assert.Equal("2 records loaded", app.Ui(f => f.label_LUT_File.Text));
            }
        }

        [Fact]
        public void ATableWithAWrongCrcIsRefused()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                app.Call("LUT_Load", CsvFile("1;25.5\n2;100\n"));
                app.Ui(f =>
                {
                    // LUT_Table is a private instance field of Form1, read by reflection on the UI
                    // thread. Changing record 1 after the load is the case this test expects the
                    // download to refuse as a wrong CRC.
                    var table = (sLUT_Data_Record[])typeof(Form1).GetField("LUT_Table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                    table[1].Value = 101;
                });
                app.Click(f => f.button_LUT_Download);
                App.WaitFor(() => app.Dialogs.Contains("Lookup Table Error"), "refused");
                // The status stays "No table", so the refused download did not mark any table as
                // loaded.
                Assert.Equal("No table", app.Ui(f => f.label_LUT_Status.Text));
            }
        }
    }
}
