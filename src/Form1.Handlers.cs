/*
 * Handles the text commands of a TCP service interface and the form's UI events for this device
 * tool. Each TCPIF_ method reads its sub-command and arguments from Fields[1] onward and answers
 * through SeSoTCP_AddTxMessage with OK, a value or an error text. Most of them turn exceptions,
 * such as a Fields array that is too short, into an error reply instead of letting them escape.
 * Reads are served from the Tag of form labels, and writes go through combo boxes and checkboxes.
 * Most button handlers only set a request flag on Module1 and return; login rebuilds the visible
 * tab pages; closing releases the timer resolution and Module1.FtdiHandle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml;
using System.Runtime.CompilerServices;

namespace Service_TEC_1089
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Selects Value in the combo box and sends exactly one reply: OK when the box now holds an
        /// item whose text equals Value, otherwise an error. Callers such as
        /// TCPIF_TempADCClibration read SelectedItem afterwards to decide whether to act, so this
        /// method sends the reply and the caller decides what follows.
        /// </summary>
        private void SeSoTCP_SetComboBox(ComboBox comboBoxValue, string Value)
        {
            // If Value is not one of the items, the assignment does not select it, and the null
            // and text checks below route this case to the error reply.
            comboBoxValue.SelectedItem = Value;
            if (comboBoxValue.SelectedItem != null)
            {
                // The text check also covers a selection left on some other item, so OK is only
                // sent when the displayed item is the requested one.
                if (Convert.ToString(comboBoxValue.SelectedItem) == Value)
                    SeSoTCP_AddTxMessage("OK");
                else
                    SeSoTCP_AddTxMessage("Error value not available");
            }
            else
                SeSoTCP_AddTxMessage("Error value not available");
        }

        /// <summary>
        /// Maps the parameter path in Fields[1] to one label and replies with that label's Tag
        /// text. Matching is exact and case-sensitive, so a path differing only in spacing or case
        /// gets "Error Parameter not supported". To expose a new value, add a branch with its path
        /// and label.
        /// </summary>
        private void TCPIF_GetParameter(string[] Fields)
        {
            try
            {
                // A Fields array with fewer than two entries throws here and ends up in the catch
                // as an error reply.
                string Field = Fields[1];
                if (Field == "Device Status")
                    SeSoTCP_ReadLabel(label_DriverStatus);
                else if (Field == "Monitor.CH1 Temperature Measurement.Object Temperature")
                    SeSoTCP_ReadLabel(label_PAR_OBJ1_TEMPERATURE);
                else if (Field == "Monitor.CH1 Temperature Measurement.Object Sensor Raw ADC Value")
                    SeSoTCP_ReadLabel(label_MoniTempObj1_ADC);
                else if (Field == "Monitor.CH1 Output Stage Monitoring.Acutal Output Current")
                    SeSoTCP_ReadLabel(label_PAR_TEC1_Act_I);
                else if (Field == "Monitor.CH1 Output Stage Monitoring.Acutal Output Voltage")
                    SeSoTCP_ReadLabel(label_PAR_TEC1_Act_U);
                else if (Field == "Monitor.Firmware and Hardware Versions.Firmware Version")
                    SeSoTCP_ReadLabel(label_uc_Version);
                else if (Field == "Monitor.Firmware and Hardware Versions.Firmware Build Number")
                    SeSoTCP_ReadLabel(label_uc_BuildNumber);
                else if (Field == "Monitor.Firmware and Hardware Versions.Hardware Version")
                    SeSoTCP_ReadLabel(labelM_PAR_VER_HW_VERSION);
                else if (Field == "Monitor.Firmware and Hardware Versions.Serial Number")
                    SeSoTCP_ReadLabel(labelM_PAR_VER_HW_SERNR);
                else if (Field == "Monitor.Power Supplies and Temperature.Driver Input Voltage")
                    SeSoTCP_ReadLabel(label_MPWR);
                else if (Field == "Monitor.Power Supplies and Temperature.5V / 10V Internal Supply")
                    SeSoTCP_ReadLabel(label_M10V);
                else if (Field == "Monitor.Power Supplies and Temperature.3.3V Internal Supply")
                    SeSoTCP_ReadLabel(label_M33V);
                else if (Field == "Monitor.Power Supplies and Temperature.Base Plate Temperature")
                    SeSoTCP_ReadLabel(label_MoniBasePlateTemp);
                else if (Field == "Monitor.Error Status.Error Number")
                    SeSoTCP_ReadLabel(label_CurrentErrorNumber);
                else if (Field == "Monitor.Error Status.Error Instance")
                    SeSoTCP_ReadLabel(label_PAR_ERROR_INSTANCE);
                else if (Field == "Monitor.Error Status.Error Parameter")
                    SeSoTCP_ReadLabel(label_PAR_ERROR_PARAMETER);
                else if (Field == "Expert.Temperature Measurement.CH1 Object.ADC Calibration Offset")
                    SeSoTCP_ReadLabel(label_PAR_TO1_ADCADJ_A0);
                else if (Field == "Expert.Temperature Measurement.CH1 Object.ADC Calibration Gain")
                    SeSoTCP_ReadLabel(label_PAR_TO1_ADCADJ_A1);
                else if (Field == "Expert.ADS Self Check.CH1 Results.AVDD")
                    SeSoTCP_ReadLabel(label_PAR_ADS_SELFT_AVDD1);
                else if (Field == "Expert.ADS Self Check.CH1 Results.VREF")
                    SeSoTCP_ReadLabel(label_PAR_ADS_SELFT_VREF1);
                else if (Field == "Expert.ADS Self Check.CH1 Results.IRs")
                    SeSoTCP_ReadLabel(label_PAR_ADS_SELFT_IRS1);
                else if (Field == "Debug.Output Stage.U1A")
                    SeSoTCP_ReadLabel(label_PAR_DEBUG_U1A);
                else if (Field == "Debug.Output Stage.I1A")
                    SeSoTCP_ReadLabel(label_PAR_DEBUG_I1A);
                else if (Field == "Debug.Output Stage.U1B")
                    SeSoTCP_ReadLabel(label_PAR_DEBUG_U1B);
                else if (Field == "Debug.Output Stage.Common Load Symmetry Correction A")
                    SeSoTCP_ReadLabel(label_PAR_SYM_CORR1);else if (Field == "Monitor.UniqueId")
                    SeSoTCP_ReadLabel(label_UniqueId);else if (Field == "Monitor.Ldd Output Stage Monitoring.Ldd Output Current")
                    SeSoTCP_ReadLabel(label_PAR_LDD_I);
                else if (Field == "Monitor.Ldd Output Stage Monitoring.Ldd Output Power")
                    SeSoTCP_ReadLabel(label_PAR_LDD_PWR);
                else
                    SeSoTCP_AddTxMessage("Error Parameter not supported");
            }
            catch (Exception ex)
            {
                // Also catches a failed cast inside SeSoTCP_ReadLabel when a label's Tag is not a
                // string.
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads a raw parameter by numeric instance and parameter id taken from Fields[1] and
        /// Fields[2], for example "1" and "1000".
        /// </summary>
        private void TCPIF_ReadMeComParameter(string[] Fields)
        {
            try
            {
                // Convert.ToUInt32 throws on negative, non-numeric or too large text, and the
                // catch turns that into an error reply before any read is attempted.
                int Instance = (int) Convert.ToUInt32(Fields[1]);
                int Parameter = (int) Convert.ToUInt32(Fields[2]);
                SeSoTCP_ReadMeComPar(Instance, Parameter);
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Replies with the label's Tag rather than its Text, so the value sent is whatever was
        /// last stored in Tag. A null Tag is passed on as null.
        /// </summary>
        private void SeSoTCP_ReadLabel(Label labelValue)
        {
            SeSoTCP_AddTxMessage((string) labelValue.Tag);
        }
        /// <summary>
        /// Only supports the sub-command that loads hardware-dependent default settings; Fields[2]
        /// must be one of the combo box items.
        /// </summary>
        private void TCPIF_TempADCClibration(string[] Fields)
        {
            try
            {
                if (Fields[1] == "Load Hardware depending Default Settings")
                {
                    // Sends the OK or error reply itself, so this method adds no reply of its own
                    // on either path.
                    SeSoTCP_SetComboBox(comboBox_ExpertTempLoadDefault, Fields[2]);
                    // Copies the defaults only when the requested item really got selected; on a
                    // mismatch the box keeps its old item and nothing is copied.
                    if (Convert.ToString(comboBox_ExpertTempLoadDefault.SelectedItem) == Fields[2])
                        ExpTempLoadDefault_CopySettings();
                }
                else
                    SeSoTCP_AddTxMessage("Error Field 1 Parameter not supported");
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the import checkbox from Fields[1]. "Yes" clears the checkbox and "No" sets it, and
        /// each of them replies OK. Any other text leaves the checkbox as it was.
        /// </summary>
        private void TCPIF_ExpertImportTMeas(string[] Fields)
        {
            try
            {
                if (Fields[1] == "Yes")
                {
                    checkBox_ImportExpertSettings.Checked = false;
                    SeSoTCP_AddTxMessage("OK");
                }
                else if (Fields[1] == "No")
                {
                    checkBox_ImportExpertSettings.Checked = true;
                    SeSoTCP_AddTxMessage("OK");
                }
                else
                    SeSoTCP_AddTxMessage("Error Field 1 Parameter not supported");
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Answers Yes when button_Reset is enabled and No otherwise. Fields is not read, and this
        /// method has no try block.
        /// </summary>
        private void TCPIF_IsFlashReady(string[] Fields)
        {
            if (button_Reset.Enabled)
                SeSoTCP_AddTxMessage("Yes");
            else
                SeSoTCP_AddTxMessage("No");
        }

        /// <summary>
        /// Reads or sets the RDP level through ComGetRdpLevel and ComSetRdpLevel and replies with a
        /// fixed text for each outcome.
        /// </summary>
        private void TCPIF_JtagRdp(string[] Fields)
        {
            try
            {
                string Command = Fields[1];
                if (Command == "Get RDP Level")
                {
                    int Level = ComGetRdpLevel();
                    // 0, 1 and 2 map to their level texts, byte.MaxValue (255) is reported as a
                    // communication error, and any other number as unknown.
                    if (Level == 0)
                        SeSoTCP_AddTxMessage("RDP Level 0");
                    else if (Level == 1)
                        SeSoTCP_AddTxMessage("RDP Level 1");
                    else if (Level == 2)
                        SeSoTCP_AddTxMessage("RDP Level 2");
                    else if (Level == byte.MaxValue)
                        SeSoTCP_AddTxMessage("TEC Com Error");
                    else
                        SeSoTCP_AddTxMessage("RDP Level unknown");
                }
                // This is a separate if, not an else-if. A command that matches neither text sends
                // no reply at all.
                if (Command == "Set RDP Level")
                {
                    byte DesiredLevel;
                    if (Fields[2] == "RDP Level 0")
                        DesiredLevel = 0;
                    else if (Fields[2] == "RDP Level 1")
                        DesiredLevel = 1;
                    else if (Fields[2] == "RDP Level 2")
                        DesiredLevel = 2;
                    else
                    {
                        // Returns before ComSetRdpLevel is called, so an unrecognised level never
                        // reaches the device.
                        SeSoTCP_AddTxMessage("Unknown RDP Level");
                        return;
                    }
                    // The reply reflects only the bool that ComSetRdpLevel returns.
                    if (ComSetRdpLevel(DesiredLevel))
                        SeSoTCP_AddTxMessage("OK");
                    else
                        SeSoTCP_AddTxMessage("Set RDP Level not successful!");
                }
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// "Start" starts a non-interactive device update with the file path given in Fields[2].
        /// "Get Status" polls its progress.
        /// </summary>
        private void TCPIF_Bootloader(string[] Fields)
        {
            try
            {
                string command = Fields[1];
                if (command == "Start")
                {
                    // The path is written into the textbox, so the update uses the same path field
                    // as the interactive button.
                    textBox_BootloaderPath.Text = Fields[2];
                    Module1.BootloaderInteractive = false;
                    // Sets flags only and replies OK at once. The OK means the request was queued,
                    // not that the update finished; clients poll "Get Status" for that.
                    Module1.UpdateDeviceRequest = true;
                    SeSoTCP_AddTxMessage("OK");
                }
                else if (command == "Get Status")
                {
                    // The status is sent as the enum member's name, so renaming a member of
                    // BootloaderSeSoTcpStatuses changes the text clients receive.
                    string status = Enum.GetName(typeof(BootloaderSeSoTcpStatuses), BootloaderSeSoTcpStatus);
                    // Newlines are replaced so the reply stays on one line and the pipe-separated
                    // fields stay intact.
                    string text = BootloaderSeSoTcpErrorText.Replace("\n", ". ");
                    // Scales the progress bar to 0..100. For example, Value 50 with Maximum 200
                    // gives 50 * 0.5 = 25, which is sent as "25" because F0 rounds to a whole
                    // number.
                    double percent = progressBar_Bootloader.Value * (100.0 / progressBar_Bootloader.Maximum);
                    SeSoTCP_AddTxMessage(status + "|" + string.Format("{0:F0}", percent) + "|" + text);
                }
                else
                    SeSoTCP_AddTxMessage("Unknown sub command: " + command);
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("SeSo Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Clamps a temperature to the range -273 to 1000; for example 1500 becomes 1000 and -300
        /// becomes -273. NaN fails both comparisons and is returned unchanged.
        /// </summary>
        private float FastChart_LimitTempRange(float @in)
        {
            if (@in > 1000.0)
                return 1000f;
            if (@in < -273.0)
                return -273f;
            return @in;
        }

        /// <summary>
        /// Derives the sample interval in seconds from the text of the control cycle label: "10Hz"
        /// gives 0.1 and "1Hz" gives 1.0.
        /// </summary>
        private double DSO_GetTimeStep()
        {
            if (label_PAR_TCTRL_CYCLE1.Text == "10Hz")
                return 0.1;
            if (label_PAR_TCTRL_CYCLE1.Text == "1Hz")
                return 1.0;
            // Any cycle text other than the three known ones yields 0.0.
            if (!(label_PAR_TCTRL_CYCLE1.Text == "80Hz/90Hz"))
                return 0.0;
            // For the shared 80Hz/90Hz text the device type decides: type 1092 gives 1/90 s (about
            // 0.0111), any other type gives 0.0125 s, which is 1/80. A device type label holding
            // non-numeric text makes Convert.ToInt32 throw here.
            if (Convert.ToInt32(label_Mon_PAR_DEVICE_TYPE.Text) == 1092)
                return 1.0 / 90.0;
            return 0.0125;
        }

        /// <summary>
        /// Closes the CSV writer if one is open and restores the start and stop buttons.
        /// </summary>
        private void DSO_CsvStopLogging()
        {
            // The null check and the reset to null make a second stop call do nothing apart from
            // the button update.
            if (DSO_StreamWriter != null)
            {
                DSO_StreamWriter.Close();
                DSO_StreamWriter = null;
            }

            button_DSO_StartLogging.Enabled = true;
            button_DSO_StopLogging.Enabled = false;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases native resources when the form closes, in a fixed order: first the timer
        /// resolution, then the device handle.
        /// </summary>
        private unsafe void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // timeEndPeriod runs only when TimerResolution differs from 7777U.
            if (Module1.TimerResolution != 7777U)
                Module1.timeEndPeriod(Module1.TimerResolution);
            // With no open handle there is nothing more to release.
            if (Module1.FtdiHandle == null)
                return;
            // The port is reset before it is closed, and the handle is set to null afterwards so
            // it is not used again.
            Module1.FT_ResetPort(Module1.FtdiHandle);
            Module1.FT_Close(Module1.FtdiHandle);
            Module1.FtdiHandle = null;
        }

        /// <summary>
        /// Each tick of the communication timer runs CommunicationManagement.
        /// </summary>
        private void timer_com_Tick(object sender, EventArgs e)
        {
            CommunicationManagement();
        }

        /// <summary>
        /// Like most button handlers below, this one only raises a Module1 request flag and does
        /// not talk to the device itself.
        /// </summary>
        private void button_ReadConfig_Click(object sender, EventArgs e)
        {
            Module1.ReadConfigRequest = true;
        }

        private void button_WriteConfig_Click(object sender, EventArgs e)
        {
            Module1.WriteConfigRequest = true;
        }

        /// <summary>
        /// Rebuilds the tab layout according to the text typed into the login box. Text that
        /// matches none of the three known strings leaves the tabs and HwConfigAccess unchanged.
        /// The box is cleared in every case.
        /// </summary>
        private void button_login_Click(object sender, EventArgs e)
        {
            // string.IsInterned returns the interned instance when one exists and null otherwise.
            // The literals compared below are interned, so typed text equal to one of them still
            // matches, and unknown text usually gives null and skips every branch.
            string s = string.IsInterned(textBox_login.Text);
            if (s == "client")
            {
                // The first login removes every listed page and hides the bar labels, so that user
                // sees none of these tabs.
                tabControl1.TabPages.Remove(tabPage_Monitor);
                tabControl1.TabPages.Remove(tabPage_Chart);
                tabControl1.TabPages.Remove(tabPage_FastChart);
                tabControl1.TabPages.Remove(tabPage_Settings);
                tabControl1.TabPages.Remove(tabPage_Temp_PID);
                tabControl1.TabPages.Remove(tabPage_TemperatureObject);
                tabControl1.TabPages.Remove(tabPage_TemperatureSink);
                tabControl1.TabPages.Remove(tabPage_AutoTuning);
                tabControl1.TabPages.Remove(tabPage_Maintenance);
                tabControl1.TabPages.Remove(tabPage_Advanced);
                tabControl1.TabPages.Remove(tabPage_LDD);
                tabControl1.TabPages.Remove(tabPage_ME);
                tabControl1.TabPages.Remove(tabPage_Control);
                tabControl1.TabPages.Remove(tabPage_Debug);
                label369.Visible = false;
                label_Bar_ObjectTemp1.Visible = false;
                label_Bar_ActCurrent1.Visible = false;
                label_Bar_ActVoltage1.Visible = false;
                Module1.HwConfigAccess = false;
            }
            else if (s == "<SERVICE_PASSWORD>")
            {
                // All pages are removed first and then added in a fixed order. This keeps the tab
                // order the same whatever was shown before and avoids adding a page twice.
                tabControl1.TabPages.Remove(tabPage_Monitor);
                tabControl1.TabPages.Remove(tabPage_Chart);
                tabControl1.TabPages.Remove(tabPage_FastChart);
                tabControl1.TabPages.Remove(tabPage_Settings);
                tabControl1.TabPages.Remove(tabPage_Temp_PID);
                tabControl1.TabPages.Remove(tabPage_TemperatureObject);
                tabControl1.TabPages.Remove(tabPage_TemperatureSink);
                tabControl1.TabPages.Remove(tabPage_AutoTuning);
                tabControl1.TabPages.Remove(tabPage_Maintenance);
                tabControl1.TabPages.Remove(tabPage_Advanced);
                tabControl1.TabPages.Remove(tabPage_LDD);
                tabControl1.TabPages.Remove(tabPage_ME);
                tabControl1.TabPages.Remove(tabPage_Control);
                tabControl1.TabPages.Remove(tabPage_Debug);
                // This login adds back eleven pages. ME, Control and Debug stay hidden, and
                // HwConfigAccess stays false.
                tabControl1.TabPages.Add(tabPage_Monitor);
                tabControl1.TabPages.Add(tabPage_Chart);
                tabControl1.TabPages.Add(tabPage_FastChart);
                tabControl1.TabPages.Add(tabPage_Settings);
                tabControl1.TabPages.Add(tabPage_Temp_PID);
                tabControl1.TabPages.Add(tabPage_TemperatureObject);
                tabControl1.TabPages.Add(tabPage_TemperatureSink);
                tabControl1.TabPages.Add(tabPage_AutoTuning);
                tabControl1.TabPages.Add(tabPage_Maintenance);
                tabControl1.TabPages.Add(tabPage_Advanced);
                tabControl1.TabPages.Add(tabPage_LDD);
                label369.Visible = true;
                label_Bar_ObjectTemp1.Visible = true;
                label_Bar_ActCurrent1.Visible = true;
                label_Bar_ActVoltage1.Visible = true;
                Module1.HwConfigAccess = false;
            }
            else if (s == "<HWCFG_PASSWORD>")
            {
                tabControl1.TabPages.Remove(tabPage_Monitor);
                tabControl1.TabPages.Remove(tabPage_Chart);
                tabControl1.TabPages.Remove(tabPage_FastChart);
                tabControl1.TabPages.Remove(tabPage_Settings);
                tabControl1.TabPages.Remove(tabPage_Temp_PID);
                tabControl1.TabPages.Remove(tabPage_TemperatureObject);
                tabControl1.TabPages.Remove(tabPage_TemperatureSink);
                tabControl1.TabPages.Remove(tabPage_AutoTuning);
                tabControl1.TabPages.Remove(tabPage_Maintenance);
                tabControl1.TabPages.Remove(tabPage_Advanced);
                tabControl1.TabPages.Remove(tabPage_LDD);
                tabControl1.TabPages.Remove(tabPage_ME);
                tabControl1.TabPages.Remove(tabPage_Control);
                tabControl1.TabPages.Remove(tabPage_Debug);
                tabControl1.TabPages.Add(tabPage_Monitor);
                tabControl1.TabPages.Add(tabPage_Chart);
                tabControl1.TabPages.Add(tabPage_FastChart);
                tabControl1.TabPages.Add(tabPage_Settings);
                tabControl1.TabPages.Add(tabPage_Temp_PID);
                tabControl1.TabPages.Add(tabPage_TemperatureObject);
                tabControl1.TabPages.Add(tabPage_TemperatureSink);
                tabControl1.TabPages.Add(tabPage_AutoTuning);
                tabControl1.TabPages.Add(tabPage_Maintenance);
                tabControl1.TabPages.Add(tabPage_Advanced);
                tabControl1.TabPages.Add(tabPage_LDD);
                // Only this third login adds ME, Control and Debug back.
                tabControl1.TabPages.Add(tabPage_ME);
                tabControl1.TabPages.Add(tabPage_Control);
                tabControl1.TabPages.Add(tabPage_Debug);
                label369.Visible = true;
                label_Bar_ObjectTemp1.Visible = true;
                label_Bar_ActCurrent1.Visible = true;
                label_Bar_ActVoltage1.Visible = true;
                // Only this third login sets HwConfigAccess to true.
                Module1.HwConfigAccess = true;
            }

            // Clearing the box runs on every path, so the typed text is not left on screen after a
            // failed attempt either.
            textBox_login.Text = "";
        }

        private void button_StartLogFile_Click(object sender, EventArgs e)
        {
            open_new_file();
        }

        private void button_StopLogFile_Click(object sender, EventArgs e)
        {
            Stop_Log_file();
        }

        private void button_ImportConfig_Click(object sender, EventArgs e)
        {
            ImportIniConfig();
        }

        private void button_ExportConfig_Click(object sender, EventArgs e)
        {
            ExportIniConfig();
        }

        private void button_Reset_Click(object sender, EventArgs e)
        {
            Module1.ResetRequest = true;
        }

        private void button_LoadHex_Click(object sender, EventArgs e)
        {
            LoadHexFile();
        }

        private void button_UpdateDevice_Click(object sender, EventArgs e)
        {
            Module1.UpdateDeviceRequest = true;
        }

        private void button_ParRead_Click(object sender, EventArgs e)
        {
            Module1.ParReadRequest = true;
        }

        private void button_SetAsFloat32Param_Click(object sender, EventArgs e)
        {
            Module1.SetFloat32ParamRequest = true;
        }

        private void button_SetAsint32Param_Click(object sender, EventArgs e)
        {
            Module1.SetInt32ParamRequest = true;
        }

        /// <summary>
        /// Pressing Enter in the login box logs in. Other keys are passed on untouched.
        /// </summary>
        private void textBox_login_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;
            // Handled is set before the call so the Enter key is not processed further by the
            // textbox.
            e.Handled = true;
            // Passing null for sender and args works because button_login_Click reads neither of
            // them.
            button_login_Click(null, null);
        }

        private void button_Chart_Temp_Set_Click(object sender, EventArgs e)
        {
            Chart_Temp_Set();
        }

        private void timer_ChartRun_Tick(object sender, EventArgs e)
        {
            GraphFunctions_Run();
        }

        /// <summary>
        /// The object temperature checkbox toggles series 0 and series 6 together, so both always
        /// share the same visibility.
        /// </summary>
        private void checkBox_Chart_ObjTemp1_CheckedChanged(object sender, EventArgs e)
        {
            chart1.Series[0].Enabled = checkBox_Chart_ObjTemp1.Checked;
            chart1.Series[6].Enabled = checkBox_Chart_ObjTemp1.Checked;
        }

        private void checkBox_Chart_Current1_CheckedChanged(object sender, EventArgs e)
        {
            chart1.Series[2].Enabled = checkBox_Chart_Current1.Checked;
        }

        private void checkBox_Chart_CtrVar1_CheckedChanged(object sender, EventArgs e)
        {
            chart1.Series[4].Enabled = checkBox_Chart_CtrVar1.Checked;
        }

        private void timer_SaveMoniData_Tick(object sender, EventArgs e)
        {
            CSV_SaveMonitorData_Run();
        }

        private void button_ResetDevice_Click(object sender, EventArgs e)
        {
            Module1.ResetDeviceRequest = true;
        }

        private void button_AutoTune_Tuning_Start_Click(object sender, EventArgs e)
        {
            Module1.AutoTuneStartRequest = true;
        }

        private void button_AutoTune_Tuning_Stop_Click(object sender, EventArgs e)
        {
            Module1.AutoTuneStopRequest = true;
        }

        private void button_AutoTune_Copy_Click(object sender, EventArgs e)
        {
            Module1.AutoTuneCopyRequest = true;
        }

        private void button_SetMonitorlogIntervall_Click(object sender, EventArgs e)
        {
            CSV_ChangeLogInterval();
        }

        private void button_ExportLoggedDataToCSV_Click(object sender, EventArgs e)
        {
            ExportCSV();
        }

        private void button_MeParCom_ReadLimit_Click(object sender, EventArgs e)
        {
            Module1.MeParComReadLimitRequest = true;
        }

        private void button_SetDeviceAddressForServiceCom_Click(object sender, EventArgs e)
        {
            ChangeServiceCommunication();
        }

        private void button_LUT1_Start_Click(object sender, EventArgs e)
        {
            Module1.Lut1StartRequest = true;
        }

        private void button_LUT1_Cancel_Click(object sender, EventArgs e)
        {
            Module1.Lut1CancelRequest = true;
        }

        private void button_LUT2_Start_Click(object sender, EventArgs e)
        {
            Module1.Lut2StartRequest = true;
        }

        private void button_LUT2_Cancel_Click(object sender, EventArgs e)
        {
            Module1.Lut2CancelRequest = true;
        }

        private void button_SetAddress_Set_Click(object sender, EventArgs e)
        {
            Module1.SetAddressRequest = true;
        }

        private void button_create_meparFile_Click(object sender, EventArgs e)
        {
            CreateFile_mepar();
        }

        private void button_Send_mepar_String_Click(object sender, EventArgs e)
        {
            Module1.SendMeparStringRequest = true;
        }

        private void button_ExpertTempLoadDefault_Click(object sender, EventArgs e)
        {
            ExpTempLoadDefault_CopySettings();
        }

        private void button_LUT_LoadCSVFile_Click_1(object sender, EventArgs e)
        {
            LUT_OpenCSVFile();
        }

        private void button_LUT_Download_Click_1(object sender, EventArgs e)
        {
            Module1.LutDownloadRequest = true;
        }

        private void button_ClearMonitorData_Click(object sender, EventArgs e)
        {
            CSV_ClearData();
        }

        private void button_FastChartLoadData_Click(object sender, EventArgs e)
        {
            Module1.FastChartLoadDataRequest = true;
        }

        /// <summary>
        /// The fast-chart checkboxes toggle series 0, 2 and 4 of chart2, the same indices the
        /// checkboxes above use on chart1.
        /// </summary>
        private void checkBox_FastChart_ObjTemp1_CheckedChanged(object sender, EventArgs e)
        {
            chart2.Series[0].Enabled = checkBox_FastChart_ObjTemp1.Checked;
        }

        private void checkBox_FastChart_Current1_CheckedChanged(object sender, EventArgs e)
        {
            chart2.Series[2].Enabled = checkBox_FastChart_Current1.Checked;
        }

        private void checkBox_FastChart_CtrlV1_CheckedChanged(object sender, EventArgs e)
        {
            chart2.Series[4].Enabled = checkBox_FastChart_CtrlV1.Checked;
        }

        /// <summary>
        /// The autoscale checkbox and both min/max textboxes all call the same scale method, so any
        /// change to one of them reapplies the whole temperature axis setting.
        /// </summary>
        private void checkBox_FastChart_ObjT_AutoScale_CheckedChanged(object sender, EventArgs e)
        {
            FastChart_TemperatureScale();
        }

        private void textBox_FastChart_ObjT_Max_TextChanged(object sender, EventArgs e)
        {
            FastChart_TemperatureScale();
        }

        private void textBox_FastChart_ObjT_Min_TextChanged(object sender, EventArgs e)
        {
            FastChart_TemperatureScale();
        }

        private void checkBox_FastChart_Current_AutoScale_CheckedChanged(object sender, EventArgs e)
        {
            FastChart_CurrentScale();
        }

        private void textBox_FastChart_Current_Max_TextChanged(object sender, EventArgs e)
        {
            FastChart_CurrentScale();
        }

        private void textBox_FastChart_Current_Min_TextChanged(object sender, EventArgs e)
        {
            FastChart_CurrentScale();
        }

        private void checkBox_FastChart_CtrlV_AutoScale_CheckedChanged(object sender, EventArgs e)
        {
            FastChart_CtrlVScale();
        }

        private void textBox_FastChart_CtrlV_Max_TextChanged(object sender, EventArgs e)
        {
            FastChart_CtrlVScale();
        }

        private void textBox_FastChart_CtrlV_Min_TextChanged(object sender, EventArgs e)
        {
            FastChart_CtrlVScale();
        }

        private void button_DSO_StartLogging_Click(object sender, EventArgs e)
        {
            DSO_CsvStartLogging();
        }

        private void button_DSO_StopLogging_Click(object sender, EventArgs e)
        {
            DSO_CsvStopLogging();
        }

        private void button_PAR_ADS_SELFT_TRIGGER1_Click(object sender, EventArgs e)
        {
            Module1.AdsSelfTestTrigger1Request = true;
        }

        private void button_PAR_ADS_SELFT_TRIGGER2_Click(object sender, EventArgs e)
        {
            Module1.AdsSelfTestTrigger2Request = true;
        }

        private void label632_Click(object sender, EventArgs e)
        {
        }

        private void label647_Click(object sender, EventArgs e)
        {
        }

        private void label633_Click(object sender, EventArgs e)
        {
        }

        private void label646_Click(object sender, EventArgs e)
        {
        }

        private void label649_Click(object sender, EventArgs e)
        {
        }

        private void label635_Click(object sender, EventArgs e)
        {
        }

        private void label648_Click(object sender, EventArgs e)
        {
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
        }

        private void label649_Click_1(object sender, EventArgs e)
        {
        }

        private void label651_Click(object sender, EventArgs e)
        {
        }

        private void groupBox9_Enter(object sender, EventArgs e)
        {
        }

        private void label645_Click(object sender, EventArgs e)
        {
        }

        private void textBox_PAR_LDD_DIG_VAL_PERCENT1_TextChanged(object sender, EventArgs e)
        {
        }

        private void label_PAR_LDD_DIG_VAL_PERCENT1_Click(object sender, EventArgs e)
        {
        }

        private void label649_Click_2(object sender, EventArgs e)
        {
        }

        private void tab_LDD_Click(object sender, EventArgs e)
        {
        }

        private void label658_Click(object sender, EventArgs e)
        {
        }

        private void textBox_PAR_LDD_CAL_OS_VOS2_TextChanged(object sender, EventArgs e)
        {
        }

        private void label_PAR_LDD_CAL_OS_VOS2_Click(object sender, EventArgs e)
        {
        }

        private void textBox_PAR_LDD_CAL_OS_DACV2_TextChanged(object sender, EventArgs e)
        {
        }

        private void label_PAR_LDD_CAL_OS_DACV2_Click(object sender, EventArgs e)
        {
        }

        private void label660_Click(object sender, EventArgs e)
        {
        }

        private void label664_Click(object sender, EventArgs e)
        {
        }

        private void label_PAR_LDD_CAL_OS_CODE2_Click(object sender, EventArgs e)
        {
        }

        private void textBox_PAR_LDD_CAL_OS_CODE2_TextChanged(object sender, EventArgs e)
        {
        }

        private void label654_Click(object sender, EventArgs e)
        {
        }

        private void label656_Click(object sender, EventArgs e)
        {
        }

        private void label678_Click(object sender, EventArgs e)
        {
        }

        private void label49_Click(object sender, EventArgs e)
        {
        }

        private void label47_Click(object sender, EventArgs e)
        {
        }

        private void groupBox47_Enter(object sender, EventArgs e)
        {
        }

        private void label63_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// With disposing true, delete_components runs first and base.Dispose(true) follows. With
        /// disposing false, only base.Dispose(false) runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    delete_components();
                }
                finally
                {
                    // Placing this in finally means the base form is disposed even when
                    // delete_components throws.
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }
    }
}
