/*
 * Drives the auto-tuning tab against the device's parameters. The test starts and stops tuning
 * with the buttons and plays the device's part by writing status and progress values. It also
 * checks that Copy writes the tuning results into the PID parameters, with the option check boxes
 * changing which values go where.
 */
using System;
using Xunit;

namespace Service_TEC_1089.Tests
{
    public class AutoTuneTests
    {
        [Fact]
        public void TuningStartsStopsFollowsTheDeviceAndRereadsTheConfiguration()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                App.WaitFor(() => app.Ui(f => f.label_AutoTune_Status.Text) == "Idle. Press Start to Tune!", "idle");
                Assert.Equal("", app.Ui(f => f.label_ATune_Hint.Text));
                app.Ui(f => f.comboBox_AutoTune_ThermalModelSpeed.SelectedIndex = 1);
                app.Click(f => f.button_AutoTune_Tuning_Start);
                // Start sets both 51000 and 51002 on instance 1.
                App.WaitFor(() => app.Device[51000, 1] == 1 && app.Device[51002, 1] == 1, "started");
                // Status 1 with progress 40 (as float bits) must show the ramping text and move
                // the bar to 40.
                app.Device[51020, 1] = 1;
                app.Device[51021, 1] = App.Bits(40f);
                App.WaitFor(() => app.Ui(f => f.label_AutoTune_Status.Text == "Ramping to Target Temperature..." && f.progressBar_AutoTune.Value == 40), "ramping");
                // Status 4 makes the program read the configuration again. That is the only way
                // the 50 written to 3000 can reach the text box.
                app.Device[3000, 1] = App.Bits(50f);
                app.Device[51020, 1] = 4;
                App.WaitFor(() => app.Ui(f => f.textBox_PAR_TEMP1_REGUL_NOM.Text) == "50", "configuration read again");
                Assert.Equal("8.000 %/°C", app.Ui(f => f.label_AutoTune_Kp.Text));
                app.Click(f => f.button_AutoTune_Tuning_Stop);
                App.WaitFor(() => app.Device[51001, 1] == 1, "stopped");
                // With 2010 at 0, the freshly read output setting is not "Static ON", so the hint
                // appears.
                app.Device[2010, 1] = 0;
                app.Click(f => f.button_ReadConfig);
                App.WaitFor(() => app.Ui(f => f.label_ATune_Hint.Text) == "Please set 'Output Enable' to 'Static ON'", "hint");
            }
        }

        [Fact]
        public void CopyTakesTheChosenResultsIntoTheConfiguration()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                app.Click(f => f.button_AutoTune_Copy);
                // With no option checked, Copy writes 8 to 3010, 5 to 3012 and 0.1 to 3003.
                App.WaitFor(() => app.Device[3010, 1] == App.Bits(8f) && app.Device[3012, 1] == App.Bits(5f), "PID written");
                Assert.Equal(App.Bits(0.1f), app.Device[3003, 1]);
                // With slow PI, ramp and damping checked, 3010 gets 4, 3011 gets 80, 3012 is
                // cleared to 0, 3013 gets 1.5, 3003 gets 0.2 and 3002 gets 2.
                app.Ui(f => { f.checkBox_AutoTuning_UseSlowPI_Values.Checked = true; f.checkBox_AutoTune_UseRamp.Checked = true; f.checkBox_AutoTuning_DPartDampingValue.Checked = true; });
                app.Click(f => f.button_AutoTune_Copy);
                App.WaitFor(() => app.Device[3010, 1] == App.Bits(4f) && app.Device[3013, 1] == App.Bits(1.5f), "slow PI written");
                Assert.Equal(App.Bits(80f), app.Device[3011, 1]);
                Assert.Equal(0u, app.Device[3012, 1]);
                Assert.Equal(App.Bits(0.2f), app.Device[3003, 1]);
                Assert.Equal(App.Bits(2f), app.Device[3002, 1]);
            }
        }
    }
}
