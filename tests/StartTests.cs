/*
 * Covers startup and login, loss and recovery of the device connection for both connection kinds,
 * the local TCP command interface, debug output, and the checking of reply frames. Most tests run
 * against the stub device through App. AnswerFirstFrame instead listens on a loopback port itself:
 * it reads the program's first frame up to a carriage return, checks its trailing CRC, and writes
 * back a crafted reply.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DeviceStub;
using Xunit;

namespace Service_TEC_1089.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowOpensWithAllPagesAndClientLoginRemovesThem()
        {
            using (var app = new App())
            {
                // All 14 pages exist at start. A wrong login leaves them and clears the box, while
                // "client" removes every page and hides the bar labels.
                Assert.Equal(14, app.Ui(f => f.tabControl1.TabPages.Count));
                app.Ui(f => { f.textBox_login.Text = "wrong"; f.button_login.PerformClick(); });
                Assert.Equal(14, app.Ui(f => f.tabControl1.TabPages.Count));
                Assert.Equal("", app.Ui(f => f.textBox_login.Text));
                app.Ui(f => { f.textBox_login.Text = "client"; f.button_login.PerformClick(); });
                Assert.Equal(0, app.Ui(f => f.tabControl1.TabPages.Count));
                Assert.False(app.Ui(f => f.label_Bar_ObjectTemp1.Visible || f.label_Bar_ActCurrent1.Visible || f.label_Bar_ActVoltage1.Visible));
                Assert.Equal("", app.Ui(f => f.textBox_login.Text));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ConnectsLosesAndRegainsTheDevice(bool ethernet)
        {
            // ethernet selects the connection kind passed to App. Both runs expect Lime when
            // connected, Red with the error text after the stub stops, and a reconnect after it
            // restarts.
            using (var app = new App(ethernet))
            {
                app.WaitConnected();
                Assert.Equal(System.Drawing.Color.Lime, app.Ui(f => f.panel_connect.BackColor));
                app.Device.Stop();
                App.WaitFor(() => app.Ui(f => f.label_status.Text) == "Communication error with Device", "error shown");
                Assert.Equal(System.Drawing.Color.Red, app.Ui(f => f.panel_connect.BackColor));
                app.Device.Start();
                app.WaitConnected();
            }
        }

        [Fact]
        public void TcpInterfaceAnswersConnectionStateAndUnknownCommands()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                foreach (IPAddress address in NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)))
                {
                    Assert.Throws<SocketException>(() => new TcpClient(address.ToString(), Module1.TcpInterfacePort));
                }
                new TcpClient("127.0.0.1", Module1.TcpInterfacePort).Close();
                Assert.Equal("OK", app.Tcp("Is Connected"));
                Assert.Equal("Command not supported", app.Tcp("Foo"));
                // Commands joined by "<" are answered in order, with the answers joined by "<" as
                // well.
                Assert.Equal("OK<Command not supported", app.Tcp("Is Connected<Foo"));
                app.Device.Stop();
                // Once the stub stops, Is Connected switches to "ERROR COM" after the program
                // notices the loss.
                App.WaitFor(() => app.Tcp("Is Connected") == "ERROR COM", "ERROR COM");
            }
        }

        [Fact]
        public void DebugOutputShowsTheFrames()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                app.Ui(f => f.checkBox_EnableDebugOutput.Checked = true);
                // Enabling debug output logs outgoing frames starting "%01" and replies starting
                // "!01"; the test polls because frames arrive over time.
                App.WaitFor(() => app.Ui(f => f.textBox_debug.Text.Contains("TX: %01") && f.textBox_debug.Text.Contains("RX: !01")), "frames");
            }
        }

        /// <summary>A device that answers the first frame through answer(request); the program must refuse a bad one.</summary>
        static void AnswerFirstFrame(Func<string, string> answer, int crcError, bool accepted)
        {
            // Port 0 lets the system pick a free port, which is handed to App so that the program
            // connects to this listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var app = new App(true, ((IPEndPoint)listener.LocalEndpoint).Port))
            using (TcpClient device = listener.AcceptTcpClient())
            {
                var request = new StringBuilder();
                int b;
                // Bytes are read until the carriage return, which is left out of the frame.
                while ((b = device.GetStream().ReadByte()) != '\r')
                {
                    request.Append((char)b);
                }
                string frame = request.ToString();
                // The last four characters must equal Device.Crc of everything before them,
                // written as four uppercase hex digits.
                Assert.Equal(Device.Crc(frame.Substring(0, frame.Length - 4)).ToString("X4"), frame.Substring(frame.Length - 4));
                string reply = answer(frame);
                // crcError is XORed into the reply's CRC: 0 keeps it valid, and 1 flips its lowest
                // bit so the check fails.
                byte[] bytes = Encoding.ASCII.GetBytes(reply + (Device.Crc(reply) ^ crcError).ToString("X4") + "\r");
                device.GetStream().Write(bytes, 0, bytes.Length);
                // The test waits until the status leaves "Not connected". An accepted reply then
                // shows its trailing text after "Connected: ".
                App.WaitFor(() => app.Ui(f => f.label_status.Text) != "Not connected", "an outcome");
                Assert.Equal(accepted ? "Connected: OTHER" : "Communication error with Device", app.Ui(f => f.label_status.Text));
                listener.Stop();
            }
        }

        [Fact]
        public void AnAnswerWithAWrongCrcOrSequenceIsRefused()
        {
            // Echoing request characters 1 to 6 after "!" is accepted. The same reply with a
            // flipped CRC is refused, as is one that keeps only characters 1 and 2 and puts FFFF
            // in place of the next four.
            AnswerFirstFrame(request => "!" + request.Substring(1, 6) + "OTHER", 0, true);
            AnswerFirstFrame(request => "!" + request.Substring(1, 6) + "OTHER", 1, false);
            AnswerFirstFrame(request => "!" + request.Substring(1, 2) + "FFFF" + "OTHER", 0, false);
        }
    }
}
