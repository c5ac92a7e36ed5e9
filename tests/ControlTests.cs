/*
 * Exercises the control tab and the settings that change how the program talks to the device. The
 * tests set and read parameters as float or int, read limits and show the status when the device
 * refuses a value. They also cover a reset, disabling service polling while control reads go on,
 * sending the mepar string, and changing the device address. Some tests drive the same actions
 * through the command interface.
 */
using System;
using Xunit;

namespace Service_TEC_1089.Tests
{
    public class ControlTests
    {
        [Fact]
        public void ControlTabReadsSetsAndReadsLimitsAndShowsARefusal()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // Debug output is turned on so the sent frames appear in textBox_debug.
                app.Ui(f => { f.checkBox_EnableDebugOutput.Checked = true; f.textBox_ControlParId.Text = "3000"; f.textBox_ControlParValue.Text = "33.5"; });
                app.Click(f => f.button_SetAsFloat32Param);
                App.WaitFor(() => app.Device[3000, 1] == App.Bits(33.5f), "float set");
                app.Click(f => f.button_ParRead);
                App.WaitFor(() => app.Ui(f => f.label_ControlParFloat.Text) == "33.5", "read");
                Assert.Contains("TX: #01", app.Ui(f => f.textBox_debug.Text));
                app.Click(f => f.button_MeParCom_ReadLimit);
                App.WaitFor(() => app.Ui(f => f.label_ControlLimits.Text) == "-273 .. 1000", "limits");
                // 3 is accepted on 2010, but 9 is refused with device error 7 and the device keeps
                // 3. The status label is cleared first so the wait sees the new text, not a
                // leftover one.
                app.Ui(f => { f.textBox_ControlParId.Text = "2010"; f.textBox_ControlParValue.Text = "3"; });
                app.Click(f => f.button_SetAsint32Param);
                App.WaitFor(() => app.Device[2010, 1] == 3, "int set");
                app.Ui(f => { f.textBox_ControlParValue.Text = "9"; f.label_ControlStatus.Text = ""; });
                app.Click(f => f.button_SetAsint32Param);
                App.WaitFor(() => app.Ui(f => f.label_ControlStatus.Text) == "Device error 7", "refused");
                Assert.Equal(3u, app.Device[2010, 1]);
                // Reset makes the command interface report a pending reset until the connection is
                // made again.
                app.Click(f => f.button_ResetDevice);
                App.WaitFor(() => app.Tcp("Is Connected") == "Reset is pending", "reset");
                app.WaitConnected();
                Assert.Empty(app.Dialogs);
            }
        }

        [Fact]
        public void DisabledServiceCommunicationStopsTheServiceWork()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // With service communication off, the monitor label keeps 25 although the device
                // now holds 40. The 500 ms sleep gives polling time to run if it were still on.
                app.Ui(f => f.checkBox_DisableSericeCom.Checked = true);
                app.Device[1000, 1] = App.Bits(40f);
                System.Threading.Thread.Sleep(500);
                Assert.Equal("25", app.Ui(f => f.label_PAR_OBJ1_TEMPERATURE.Text));
                // Control reads still reach the device while service polling is off.
                app.Ui(f => f.textBox_ControlParId.Text = "1000");
                app.Click(f => f.button_ParRead);
                App.WaitFor(() => app.Ui(f => f.label_ControlParFloat.Text) == "40", "control read");
                app.Ui(f => f.checkBox_DisableSericeCom.Checked = false);
                App.WaitFor(() => app.Ui(f => f.label_PAR_OBJ1_TEMPERATURE.Text) == "40", "service resumed");
            }
        }

        [Fact]
        public void MeparStringCarriesTheSettings()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // The mepar string is built from the text boxes, so the typed Kp reaches 3010.
                app.Ui(f => f.textBox_PAR_TEMP1_REGUL_KP.Text = "17.5");
                app.Click(f => f.button_Send_mepar_String);
                App.WaitFor(() => app.Device[3010, 1] == App.Bits(17.5f), "mepar sent");
            }
        }

        [Fact]
        public void DeviceAddressIsSetAndUsed()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // The new address is written to 2051 and stored in Module1.DeviceAddress. The
                // program then keeps talking to the device at 5.
                app.Ui(f => f.textBox_SetAddress.Text = "5");
                app.Click(f => f.button_SetAddress_Set);
                App.WaitFor(() => app.Device[2051, 1] == 5 && Module1.DeviceAddress == 5, "new address");
                Assert.Equal("OK", app.Tcp("Is Connected"));
                // Service communication aimed at address 7 gets no answer, because the device now
                // sits at 5.
                app.Ui(f => f.textBox_ServiceComAddress.Text = "7");
                app.Click(f => f.button_SetDeviceAddressForServiceCom);
                App.WaitFor(() => app.Tcp("Is Connected") == "ERROR COM", "no device at 7");
            }
        }

        [Fact]
        public void AdsSelfCheckIsTriggeredAndItsResultsRead()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // The button triggers channel 2 (instance 2). The TCP path naming CH1 writes
                // instance 1.
                app.Click(f => f.button_PAR_ADS_SELFT_TRIGGER2);
                App.WaitFor(() => app.Device[6051, 2] == 1, "trigger 2");
                Assert.Equal("OK", app.Tcp("Set Parameter|Expert.ADS Self Check.CH1 Settings.Set Trigger|1"));
                App.WaitFor(() => app.Device[6051, 1] == 1, "trigger 1");
                Assert.Equal("2.5", app.Tcp("Get Parameter|Expert.ADS Self Check.CH1 Results.VREF"));
            }
        }
    }
}
