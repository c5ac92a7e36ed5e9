/*
 * Exercises the parameter pages and the TCP command interface against the DeviceStub device.
 * Values placed in app.Device appear in form fields after Read Config, and fields edited in the
 * form or through Set Parameter reach the device on Write Config. Set and Get Parameter return a
 * status string for each kind of input. Each test starts a fresh App and waits for the connection.
 * It then mixes UI access through app.Ui and app.Click with text commands through app.Tcp, reading
 * device entries indexed as [id, 1] to see what was actually written.
 */
using System;
using System.Drawing;
using DeviceStub;
using Xunit;

namespace Service_TEC_1089.Tests
{
    public class ParameterTests
    {
        [Fact]
        public void ReadConfigShowsTheDevicesValuesAndReportsAFailedRead()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // The stub is seeded before the read: 3000 shows up in the nominal temperature
                // textbox, and 2010 set to 0 is expected as "Static OFF" in both the label and the
                // combo box.
                app.Device[3000, 1] = App.Bits(42.5f);
                app.Device[2010, 1] = 0;
                app.Click(f => f.button_ReadConfig);
                // The button read completes later, so the test polls until both fields update
                // instead of asserting at once.
                App.WaitFor(() => app.Ui(f => f.textBox_PAR_TEMP1_REGUL_NOM.Text == "42.5" && f.label_PAR_TEC_EN1.Text == "Static OFF"), "read");
                Assert.Equal("Static OFF", app.Ui(f => f.comboBox_PAR_TEC_EN1.SelectedItem));
                app.Device[3000, 1] = App.Bits(43.5f);
                // The test asserts right after the TCP Read Config returns, so that command only
                // answers once the form holds the new value 43.5.
                Assert.Equal("OK", app.Tcp("Read Config"));
                Assert.Equal("43.5", app.Ui(f => f.textBox_PAR_TEMP1_REGUL_NOM.Text));
                // Removing key 6100 from the stub's store, under its lock, makes the next read
                // fail, so Read Config answers "ERROR COM" and an Error dialog appears.
                lock (app.Device.Store) app.Device.Store.Remove(Device.Key(6100, 1));
                Assert.Equal("ERROR COM", app.Tcp("Read Config"));
                App.WaitFor(() => app.Dialogs.Contains("Error"), "Read Configuration Error");
            }
        }

        [Fact]
        public void WriteConfigSendsCheckedFieldsOnly()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // Kp 12.5 and Static OFF are accepted, but "99" for Set_I is not. Entry 2020 keeps
                // App.Bits(1.0f), and the textbox background no longer matches the window color.
                app.Ui(f => { f.textBox_PAR_TEMP1_REGUL_KP.Text = "12.5"; f.textBox_PAR_TEC1_Set_I.Text = "99"; f.comboBox_PAR_TEC_EN1.SelectedItem = "Static OFF"; });
                app.Click(f => f.button_WriteConfig);
                App.WaitFor(() => app.Device[3010, 1] == App.Bits(12.5f), "Kp written");
                Assert.Equal(0u, app.Device[2010, 1]);
                Assert.Equal(App.Bits(1.0f), app.Device[2020, 1]);
                Assert.NotEqual(SystemColors.Window, app.Ui(f => f.textBox_PAR_TEC1_Set_I.BackColor));
                // Set Parameter addresses a field by a dotted path after the first pipe. The new
                // value is checked on the device after Write Config.
                Assert.Equal("OK", app.Tcp("Set Parameter|Temperature Control.CH1 Nominal Temperature.Target Object Temp|30.5"));
                Assert.Equal("OK", app.Tcp("Write Config"));
                Assert.Equal(App.Bits(30.5f), app.Device[3000, 1]);
            }
        }

        [Fact]
        public void SetParameterAnswersForEveryKindOfValue()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // The command splits on pipes into name, parameter path and value, and the value
                // is appended per case below.
                const string target = "Set Parameter|Temperature Control.CH1 Nominal Temperature.Target Object Temp|";
                // 2000 is outside the allowed range, and a non-numeric value answers the same
                // error. An empty value answers OK.
                Assert.Equal("Error value out of Range", app.Tcp(target + "2000"));
                Assert.Equal("Error value out of Range", app.Tcp(target + "warm"));
                Assert.Equal("OK", app.Tcp(target + ""));
                // The serial number takes whole numbers only, so 1.5 is out of range while 15 is
                // accepted.
                Assert.Equal("Error value out of Range", app.Tcp("Set Parameter|ME.System Settings.Serial Number|1.5"));
                Assert.Equal("OK", app.Tcp("Set Parameter|ME.System Settings.Serial Number|15"));
                // An enumerated parameter accepts only its listed texts: ON answers OK, and BRIGHT
                // answers "value not available".
                Assert.Equal("OK", app.Tcp("Set Parameter|LDD EnableRed|ON"));
                Assert.Equal("Error value not available", app.Tcp("Set Parameter|LDD EnableRed|BRIGHT"));
                Assert.Equal("Error Parameter not supported", app.Tcp("Set Parameter|Foo|1"));
            }
        }

        [Fact]
        public void HardwareConfigurationIsWrittenOnlyWithItsLogin()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // Without HwConfigAccess, Write Config still answers OK but entry 102 keeps 12345.
                // Only after Module1.HwConfigAccess is set on the UI thread does 777 get written.
                Assert.Equal("OK", app.Tcp("Set Parameter|ME.System Settings.Serial Number|777"));
                Assert.Equal("OK", app.Tcp("Write Config"));
                Assert.Equal(12345u, app.Device[102, 1]);
                app.Ui(f => Module1.HwConfigAccess = true);
                Assert.Equal("OK", app.Tcp("Write Config"));
                Assert.Equal(777u, app.Device[102, 1]);
            }
        }

        [Fact]
        public void MonitorAndIdentificationFollowTheDevice()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // The four identification labels are joined with pipes, so one assert checks all
                // stub values shown after connecting.
                Assert.Equal("510|42|150|12345", app.Ui(f => f.label_uc_Version.Text + "|" + f.label_uc_BuildNumber.Text + "|" + f.labelM_PAR_VER_HW_VERSION.Text + "|" + f.labelM_PAR_VER_HW_SERNR.Text));
                Assert.Equal("123456789ABCDEF001234567", app.Tcp("Get Parameter|Monitor.UniqueId"));
                app.Device[1000, 1] = App.Bits(30.5f);
                // Setting 105 to 60 is expected to give error number 60, device status "2", driver
                // text "Run" and an error text beginning "Temperature Error".
                app.Device[105, 1] = 60;
                App.WaitFor(() => app.Ui(f => f.label_PAR_OBJ1_TEMPERATURE.Text) == "30.5", "monitor");
                Assert.Equal("30.5", app.Tcp("Get Parameter|Monitor.CH1 Temperature Measurement.Object Temperature"));
                Assert.Equal("60", app.Tcp("Get Parameter|Monitor.Error Status.Error Number"));
                Assert.Equal("2", app.Tcp("Get Parameter|Device Status"));
                Assert.Equal("Run", app.Ui(f => f.label_DriverStatus.Text));
                Assert.StartsWith("Temperature Error", app.Ui(f => f.label_ErrorText.Text));
                Assert.Equal("Error Parameter not supported", app.Tcp("Get Parameter|Foo"));
            }
        }

        [Fact]
        public void ResetRestartsTheDeviceAndReconnects()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                Assert.Equal("OK", app.Tcp("Reset"));
                // After Reset, Is Connected first answers "Reset is pending" and later "OK" once
                // reconnected; no dialog may appear in between.
                App.WaitFor(() => app.Tcp("Is Connected") == "Reset is pending", "reset pending");
                App.WaitFor(() => app.Tcp("Is Connected") == "OK", "reconnected");
                Assert.Empty(app.Dialogs);
            }
        }

        [Fact]
        public void FlashReadyFollowsTheFlashStatus()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                App.WaitFor(() => app.Tcp("IsFlashReady") == "Yes", "ready");
                // Setting 109 to 1 turns the IsFlashReady answer from Yes to No.
                app.Device[109, 1] = 1;
                App.WaitFor(() => app.Tcp("IsFlashReady") == "No", "busy");
            }
        }

        [Fact]
        public void ExpertListsFollowTheHardwareAndDefaultsAreCopied()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // On the stub's default hardware, the current source list offers 750uA, and PT100
                // defaults fill the three expert fields.
                Assert.True(app.Ui(f => f.comboBox_TempMeasCh1_ISource.Items.Contains("750uA")));
                Assert.Equal("OK", app.Tcp("Temp ADC Calibration|Load Hardware depending Default Settings|PT100"));
                Assert.Equal("750uA|AIN0 (UB)|1000", app.Ui(f => f.comboBox_TempMeasCh1_ISource.SelectedItem + "|" + f.comboBox_PAR_TOBJ_IOUT21.SelectedItem + "|" + f.textBox_PAR_ME_TOBJ_RV1.Text));
                // The stub is stopped while 101 changes to 350 so that the program reconnects and
                // rebuilds the expert lists for the other hardware. After that, PT100 defaults are
                // not available, while NTC 100k sets 10uA and 56000.
                app.Device.Stop();
                app.Device[101, 1] = 350;
                app.Device.Start();
                App.WaitFor(() => app.Ui(f => f.comboBox_TempMeasCh1_ISource.Items.Contains("10uA")), "other hardware");
                Assert.Equal("Error value not available", app.Tcp("Temp ADC Calibration|Load Hardware depending Default Settings|PT100"));
                app.Ui(f => f.comboBox_ExpertTempLoadDefault.SelectedItem = "NTC 100k");
                app.Click(f => f.button_ExpertTempLoadDefault);
                Assert.Equal("10uA|56000", app.Ui(f => f.comboBox_TempMeasCh1_ISource.SelectedItem + "|" + f.textBox_PAR_ME_TOBJ_RV1.Text));
            }
        }

        [Fact]
        public void RdpLevelAndMeComParametersAreReadAndSet()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // RDP level is read and set through JTAG RDP subcommands. Read MeComParameter
                // takes two pipe-separated numbers and returns the value as text, and unknown id
                // 9999 answers "Error 5".
                Assert.Equal("RDP Level 0", app.Tcp("JTAG RDP|Get RDP Level"));
                Assert.Equal("OK", app.Tcp("JTAG RDP|Set RDP Level|RDP Level 1"));
                Assert.Equal("RDP Level 1", app.Tcp("JTAG RDP|Get RDP Level"));
                Assert.Equal("25", app.Tcp("Read MeComParameter|1|3000"));
                Assert.Equal("1089", app.Tcp("Read MeComParameter|1|100"));
                Assert.Equal("Error 5", app.Tcp("Read MeComParameter|1|9999"));
            }
        }
    }
}
