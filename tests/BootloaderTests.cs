/*
 * Writes small Intel HEX files and runs firmware updates with them through the command interface
 * and the update button. The tests check the status text through each stage of the update, the
 * device restart afterwards, and the errors for a broken checksum, a wrong identification string,
 * a missing file and an unknown sub command.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Service_TEC_1089.Tests
{
    public class BootloaderTests
    {
        /// <summary>An Intel HEX file: the identifier in the first record, then data records, then the end record.</summary>
        static string HexFile(string identifier, bool corrupt)
        {
            var file = new StringBuilder();
            for (int r = 0; r < 40; r++)
            {
                // Record 0 holds the identifier padded to 16 ASCII bytes. Each other record r
                // holds the bytes r through r+15.
                byte[] data = r == 0 ? Encoding.ASCII.GetBytes(identifier.PadRight(16)) : Enumerable.Range(r, 16).Select(b => (byte)b).ToArray();
                // Byte count 16, then address r*16 split high and low, then type 0. For r = 20 the
                // address is 0x0140, giving the bytes 01 40.
                byte[] record = new byte[] { 16, (byte)(r >> 4), (byte)(r << 4), 0 }.Concat(data).ToArray();
                // The checksum is the low byte of the negated byte sum, so all bytes of a record
                // add up to 0 mod 256.
                string line = ":" + string.Concat(record.Select(b => b.ToString("X2"))) + ((byte)-record.Sum(b => b)).ToString("X2");
                // Record 20's data contains 0x17, so replacing "17" in its hex text changes the
                // data while its checksum stays the same.
                file.AppendLine(corrupt && r == 20 ? line.Replace("17", "71") : line);
            }
            file.AppendLine(":00000001FF");
            // For example "TEC-1089 5.20" (13 characters), not corrupt, gives test13False.hex.
            string path = Path.Combine(Path.GetTempPath(), "test" + identifier.Length + corrupt + ".hex");
            File.WriteAllText(path, file.ToString());
            return path;
        }

        [Fact]
        public void UpdateOverTcpEndsIdleWithTheDeviceRestarted()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // Start answers OK at once. Progress is then polled: Downloading, then Idle|100|,
                // then a pending reset, then a new connection.
                Assert.Equal("OK", app.Tcp("Bootloader|Start|" + HexFile("TEC-1089 5.20", false)));
                App.WaitFor(() => app.Tcp("Bootloader|Get Status").StartsWith("Downloading|"), "downloading");
                App.WaitFor(() => app.Tcp("Bootloader|Get Status") == "Idle|100|", "done");
                App.WaitFor(() => app.Tcp("Is Connected") == "Reset is pending", "restart");
                app.WaitConnected();
                Assert.Empty(app.Dialogs);
            }
        }

        [Fact]
        public void CorruptedFileEndsWithTheCrcError()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // The path is typed in code, so the button is enabled directly.
                app.Ui(f => { f.textBox_BootloaderPath.Text = HexFile("TEC-1089 5.20", true); f.button_UpdateDevice.Enabled = true; });
                app.Click(f => f.button_UpdateDevice);
                App.WaitFor(() => app.Dialogs.Contains("Bootloader Error"), "error shown");
                // The failure shows a dialog and is also reported in the TCP status, while the
                // device stays connected.
                Assert.StartsWith("Error|0|Firmware Update Error:. CRC error", app.Tcp("Bootloader|Get Status"));
                Assert.Equal("OK", app.Tcp("Is Connected"));
            }
        }

        [Fact]
        public void TcpStatusTellsAWrongOrMissingFile()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                Assert.Equal("OK", app.Tcp("Bootloader|Start|" + HexFile("OTHER-1", false)));
                App.WaitFor(() => app.Tcp("Bootloader|Get Status").StartsWith("Error|0|Firmware Update Error:. The Firmware Identification String does not match"), "identifier");
                // A missing file is also answered OK first. The error shows up only in the later
                // status.
                Assert.Equal("OK", app.Tcp("Bootloader|Start|/no/such.hex"));
                App.WaitFor(() => app.Tcp("Bootloader|Get Status") == "Error|0|Firmware Update Error. The file '/no/such.hex' cannot be opened.", "missing file");
                Assert.Equal("Unknown sub command: Foo", app.Tcp("Bootloader|Foo"));
                Assert.Empty(app.Dialogs);
            }
        }
    }
}
