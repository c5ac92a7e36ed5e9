/*
 * Starts the program under test for one test and drives it from the test thread. The constructor
 * picks loopback ports and resets Module1's public static fields before rerunning its static
 * initializer, so every App starts from the same settings. It then builds Form1 on a background
 * STA thread and waits until the form is shown. Ui, Call and Click run work on that thread through
 * Control.Invoke, Tcp talks to the command interface over one kept connection, and WaitFor polls a
 * condition. Dispose closes the window, joins its thread, stops the device and fails the test if
 * any exception was recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DeviceStub;
using Service_TEC_1089;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Service_TEC_1089.Tests
{
    /// <summary>
    /// The program as Program.Main starts it (settings in Module1, then Form1 in a message loop on its own STA
    /// thread) against the device stand-in on a free loopback port, with the TCP command interface on.
    /// Dialogs of its own thread are closed as they open, and their captions are kept in Dialogs.
    /// </summary>
    public sealed class App : IDisposable
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public readonly Device Device;
        /// <summary>
        /// Filled on the window's thread under a lock: dialog captions, plus exception texts that
        /// start with "Exception: ".
        /// </summary>
        public readonly List<string> Dialogs = new List<string>();
        public Form1 Form;
        readonly Thread ui;
        /// <summary>
        /// Opened by the first Tcp call, reused by later calls and closed in Dispose.
        /// </summary>
        TcpClient client;

        /// <summary>
        /// With devicePort 0 a free port is chosen and the device is started here. With a nonzero
        /// port the device object is built on that port but not started.
        /// </summary>
        public App(bool ethernet = true, int devicePort = 0)
        {
            int port = devicePort != 0 ? devicePort : FreePort();
            Device = new Device(port, Path.Combine(Dir, "device.txt"));
            if (devicePort == 0)
            {
                Device.Start();
            }
            // A process-wide setting, so the next App overwrites it.
            Environment.SetEnvironmentVariable("FTD2XX_STUB_PORT", port.ToString());
            // Each public static field is set to its type's default first (for example 0 for int,
            // false for bool, null for references and pointers), so the static initializer sees
            // what a fresh process would and values left by an earlier test do not carry over.
            foreach (FieldInfo field in typeof(Module1).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                field.SetValue(null, field.FieldType.IsPointer ? null : field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            typeof(Module1).TypeInitializer.Invoke(null, null);
            // These assignments come after the initializer runs, so it cannot overwrite them.
            Module1.UseEthernet = ethernet;
            Module1.DevicePort = port;
            Module1.TcpInterfaceEnabled = true;
            Module1.TcpInterfacePort = FreePort();
            Module1.FastUsbWaits = true;
            var ready = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Application.ThreadException += (s, e) => { lock (Dialogs) Dialogs.Add("Exception: " + e.Exception); };
                Form = new Form1();
                // Every 50 ms, each open Form other than the main window whose handle belongs to
                // this thread is recorded and closed. The timer keeps ticking inside a modal
                // dialog's own loop on this thread, so such dialogs cannot block a test. ToList
                // copies the list first because Close changes OpenForms during the loop.
                var closer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
                closer.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form && !f.InvokeRequired).ToList())
                    {
                        lock (Dialogs) Dialogs.Add(dialog.Text);
                        dialog.Close();
                    }
                };
                // Shown fires after Form1's constructor and Load have run, so the constructor
                // returns only once the window is up.
                Form.Shown += (s, e) => ready.Set();
                Application.Run(Form);
                closer.Dispose();
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ready.WaitOne(30000), "window did not open");
        }


        /// <summary>A float's IEEE-754 bits, as the device stores it.</summary>
        public static uint Bits(float value)
        {
            // Example: 1.0f gives 0x3F800000. Comparing raw words avoids float rounding in
            // asserts.
            return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port. The listener is stopped before
            // returning, so the port is only known to be free at that moment.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs f on the window's thread.</summary>
        public T Ui<T>(Func<Form1, T> f)
        {
            // Invoke blocks until f returns on the window's thread and hands back its result as
            // object, so it is cast back to T.
            return (T)Form.Invoke(f, Form);
        }

        public void Ui(Action<Form1> f)
        {
            Form.Invoke(f, Form);
        }

        /// <summary>Calls a private member of Form1 on the window's thread.</summary>
        public object Call(string method, params object[] args)
        {
            // The lookup is by name alone, so an overloaded method name makes GetMethod throw an
            // AmbiguousMatchException.
            return Ui(f => typeof(Form1).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, args));
        }

        /// <summary>Clicks a button as a user does: its tab page is brought to the front first.</summary>
        public void Click(Func<Form1, Button> button)
        {
            Ui(f =>
            {
                // Walks up the parent chain to the nearest TabPage. PerformClick raises Click only
                // when the button can be selected, which needs it visible. A button outside any
                // tab page is clicked as it is.
                Control page = button(f);
                while (page != null && !(page is TabPage))
                {
                    page = page.Parent;
                }
                if (page != null)
                {
                    f.tabControl1.SelectedTab = (TabPage)page;
                }
                button(f).PerformClick();
            });
        }

        public static void WaitFor(Func<bool> condition, string what, int ms = 15000)
        {
            // The condition is checked before the deadline, so a condition that is already true
            // passes even with ms 0. Polling happens every 20 ms.
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        public void WaitConnected()
        {
            // All three conditions are read together on the window's thread.
            WaitFor(() => Ui(f => Module1.ServedDeviceConnected && f.label_status.Text == "Connected" && !Module1.ResetPending), "connected");
        }

        /// <summary>Sends one message to the TCP command interface and returns its answer without '>' and newline.</summary>
        public string Tcp(string message)
        {
            if (client == null)
            {
                client = new TcpClient("127.0.0.1", Module1.TcpInterfacePort) { ReceiveTimeout = 30000 };
            }
            // Framed as '>' + message + CR. The answer is read byte by byte up to LF, then CR and
            // the first character are dropped, so ">OK\r\n" becomes "OK".
            byte[] bytes = Encoding.ASCII.GetBytes(">" + message + "\r");
            client.GetStream().Write(bytes, 0, bytes.Length);
            var answer = new StringBuilder();
            int b;
            while ((b = client.GetStream().ReadByte()) >= 0 && b != '\n')
            {
                answer.Append((char)b);
            }
            return answer.ToString().TrimEnd('\r').Substring(1);
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Close();
            }
            // Closing the main form ends Application.Run, which lets Join succeed. The device is
            // stopped before the asserts, so a hung thread still leaves it stopped.
            Ui(f => f.Close());
            bool ended = ui.Join(10000);
            Device.Stop();
            Assert.True(ended, "window thread did not end");
            Assert.DoesNotContain(Dialogs, d => d.StartsWith("Exception"));
        }
    }
}
