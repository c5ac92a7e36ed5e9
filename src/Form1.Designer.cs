using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Service_TEC_1089
{
    public partial class Form1
    {
        private System.ComponentModel.IContainer components;
        internal TabControl tabControl1;
        internal TabPage tabPage_Monitor, tabPage_Chart, tabPage_FastChart, tabPage_Settings, tabPage_Temp_PID,
            tabPage_TemperatureObject, tabPage_TemperatureSink, tabPage_AutoTuning, tabPage_Maintenance, tabPage_Advanced,
            tabPage_LDD, tabPage_ME, tabPage_Control, tabPage_Debug;
        internal Panel panel_connect;
        internal Label label_status, label369, label_Bar_ObjectTemp1, label_Bar_ActCurrent1, label_Bar_ActVoltage1,
            label_PAR_OBJ1_TEMPERATURE, label_MoniTempObj1_ADC, label_PAR_TEC1_Act_I, label_PAR_TEC1_Act_U, label_MPWR,
            label_M10V, label_M33V, label_MoniBasePlateTemp, label_DriverStatus, label_CurrentErrorNumber,
            label_PAR_ERROR_INSTANCE, label_PAR_ERROR_PARAMETER, label_PAR_LDD_I, label_PAR_LDD_PWR,
            label_Mon_PAR_DEVICE_TYPE, labelM_PAR_VER_HW_VERSION, labelM_PAR_VER_HW_SERNR, label_uc_Version,
            label_uc_BuildNumber, label_UniqueId, label_PAR_DEBUG_U1A, label_PAR_DEBUG_I1A, label_PAR_DEBUG_U1B,
            label_PAR_SYM_CORR1, label_PAR_ADS_SELFT_AVDD1, label_PAR_ADS_SELFT_VREF1, label_PAR_ADS_SELFT_IRS1,
            label_PAR_TEC_EN1, label_PAR_TEC1_MODE, label_PAR_TCTRL_CYCLE1, label_PAR_TO1_ADCADJ_A0,
            label_PAR_TO1_ADCADJ_A1, label_ATune_Hint, label_AutoTune_Status, label_AutoTune_2a, label_AutoTune_2d,
            label_AutoTune_Ku, label_AutoTune_Tu, label_AutoTune_Kp, label_AutoTune_Ti, label_AutoTune_Td,
            label_AutoTune_SlowKp, label_AutoTune_SlowTi, label_AutoTune_RampMaxSpeed, label_AutoTune_RampProxWidth,
            label_AutoTuning_DPartDampingValue, label_BootloaderStatus, label_ErrorText,
            label_ControlParInt, label_ControlParFloat, label_ControlLimits, label_ControlStatus,
            label_PAR_TARGET_TEMP, label_PAR_CTRL_VAR1, label_LUT_File, label_LUT_Status;
        internal TextBox textBox_login, textBox_debug, textBox_BootloaderPath, textBox_PAR_TEMP1_REGUL_NOM,
            textBox_PAR_TEC1_Set_I, textBox_PAR_TEC1_Set_U, textBox_PAR_TEMP1_REGUL_KP, textBox_PAR_TEMP1_REGUL_TI,
            textBox_PAR_TEMP1_REGUL_TD, textBox_PAR_TEMP1_REGUL_D_PT1, textBox_PAR_TEMP1_NOM_RAMP_S2,
            textBox_PAR_TEMP1_NOM_RAMP_T, textBox_PAR_ME_TOBJ_RV1, textBox_PAR_TOBJ_RP1, textBox_PAR_TO1_ADCADJ_A0,
            textBox_PAR_TO1_ADCADJ_A1, textBox_PAR_SUPPLY_LIM_ERR_TIME1, textBox_PAR_VER_HW_VERSION,
            textBox_PAR_VER_HW_SERNR, textBox_PAR_DEVICE_TYPE, textBox_PAR_MIN_FW_VERSION, textBox_PAR_LDD_CAL_OS_VOS1,
            textBox_PAR_LDD_CAL_OS_VOS2, textBox_PAR_LDD_CAL_OS_VOS3, textBox_PAR_LDD_CAL_G_RES1,
            textBox_PAR_LDD_CAL_G_RES2, textBox_PAR_LDD_CAL_G_RES3, textBox_PAR_LDD_DIG_VAL_VOLT1,
            textBox_PAR_LDD_DIG_VAL_VOLT2, textBox_PAR_LDD_DIG_VAL_VOLT3, textBox_FastChart_ObjT_Max,
            textBox_FastChart_ObjT_Min, textBox_FastChart_Current_Max, textBox_FastChart_Current_Min,
            textBox_FastChart_CtrlV_Max, textBox_FastChart_CtrlV_Min,
            textBox_ControlParId, textBox_ControlParInstance, textBox_ControlParValue, textBox_ServiceComAddress, textBox_SetAddress,
            textBox_MonitorLogInterval, textBox_Chart_TempMin, textBox_Chart_TempMax;
        internal ComboBox comboBox_PAR_TEC1_MODE, comboBox_PAR_TEC_EN1, comboBox_PAR_TCTRL_CYCLE1,
            comboBox_PAR_TOBJ_MEAS_TYPE1, comboBox_TempMeasCh1PGAGain, comboBox_PAR_TOBJ_PGA_BYPASS1,
            comboBox_TempMeasCh1_ISource, comboBox_PAR_TOBJ_IOUT21, comboBox_PAR_IN_VOLT_RANGE, comboBox_PAR_HW_TEST_MODE,
            comboBox_PAR_LDD_DIG_EN1, comboBox_PAR_LDD_DIG_EN2, comboBox_PAR_LDD_DIG_EN3, comboBox_PAR_LDD_MODE,
            comboBox_ExpertTempLoadDefault, comboBox_AutoTune_ThermalModelSpeed;
        internal Button button_login, button_ReadConfig, button_WriteConfig, button_ImportConfig, button_ExportConfig,
            button_create_meparFile, button_Send_mepar_String, button_Reset, button_LoadHex, button_UpdateDevice,
            button_ParRead, button_SetAsFloat32Param, button_SetAsint32Param, button_ResetDevice,
            button_MeParCom_ReadLimit, button_SetDeviceAddressForServiceCom, button_SetAddress_Set,
            button_Chart_Temp_Set, button_FastChartLoadData, button_DSO_StartLogging, button_DSO_StopLogging,
            button_StartLogFile, button_StopLogFile, button_SetMonitorlogIntervall, button_ExportLoggedDataToCSV,
            button_ClearMonitorData, button_AutoTune_Tuning_Start, button_AutoTune_Tuning_Stop, button_AutoTune_Copy,
            button_ExpertTempLoadDefault, button_PAR_ADS_SELFT_TRIGGER1, button_PAR_ADS_SELFT_TRIGGER2,
            button_LUT_LoadCSVFile, button_LUT_Download, button_LUT1_Start, button_LUT1_Cancel, button_LUT2_Start,
            button_LUT2_Cancel;
        internal CheckBox checkBox_EnableDebugOutput, checkBox_DisableSericeCom, checkBox_ImportExpertSettings,
            checkBox_ExportAllValuesToCSV, checkBox_Chart_ObjTemp1, checkBox_Chart_Current1, checkBox_Chart_CtrVar1,
            checkBox_FastChart_ObjTemp1, checkBox_FastChart_Current1, checkBox_FastChart_CtrlV1,
            checkBox_FastChart_ObjT_AutoScale, checkBox_FastChart_Current_AutoScale, checkBox_FastChart_CtrlV_AutoScale,
            checkBox_AutoTune_UseRamp, checkBox_AutoTuning_UseSlowPI_Values, checkBox_AutoTuning_DPartDampingValue;
        internal ProgressBar progressBar_AutoTune, progressBar_Bootloader, progressBar_LUT;
        internal Chart chart1, chart2;
        internal DataSet dataSet1;
        internal Timer timer_com, timer_ChartRun, timer_SaveMoniData;
        internal OpenFileDialog openFileDialog_hex, openFileDialog_ini, openFileDialog_LUT;
        internal SaveFileDialog saveFileDialog_CSV, saveFileDialog_mepar, saveFileDialog_ini, saveFileDialog_DSO;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Text = "Service TEC";
            ClientSize = new Size(1000, 700);
            tabControl1 = new TabControl { Dock = DockStyle.Fill };
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] {
                panel_connect = new Panel { Size = new Size(220, 24), BackColor = Color.Red },
                label369 = new Label { Text = "Object Temp / Current / Voltage:", AutoSize = true },
                label_Bar_ObjectTemp1 = new Label { AutoSize = true }, label_Bar_ActCurrent1 = new Label { AutoSize = true },
                label_Bar_ActVoltage1 = new Label { AutoSize = true }, new Label { Text = "Login", AutoSize = true },
                textBox_login = new TextBox { UseSystemPasswordChar = true }, button_login = Btn("Login") });
            panel_connect.Controls.Add(label_status = new Label { Text = "Not connected", Dock = DockStyle.Fill });
            Controls.Add(tabControl1);
            Controls.Add(top);
            tabPage_Monitor = Page("Monitor");
            tabPage_Chart = Page("Chart");
            tabPage_FastChart = Page("Fast Chart");
            tabPage_Settings = Page("Operation");
            tabPage_Temp_PID = Page("Temperature Control");
            tabPage_TemperatureObject = Page("Object Temperature");
            tabPage_TemperatureSink = Page("Sink Temperature");
            tabPage_AutoTuning = Page("Auto Tuning");
            tabPage_Maintenance = Page("Maintenance");
            tabPage_Advanced = Page("Advanced");
            tabPage_LDD = Page("LDD");
            tabPage_ME = Page("ME");
            tabPage_Control = Page("Control");
            tabPage_Debug = Page("Debug");

            PAR_Table();
            Put(tabPage_Monitor, "Error Text", label_ErrorText = new Label { AutoSize = true });
            Put(tabPage_Monitor, "Unique Id", label_UniqueId = new Label { AutoSize = true });
            Put(tabPage_Monitor, null, button_StartLogFile = Btn("Start log file"), button_StopLogFile = Btn("Stop log file"));
            Put(tabPage_Monitor, "Monitor history interval [s]", textBox_MonitorLogInterval = new TextBox { Text = "1" }, button_SetMonitorlogIntervall = Btn("Set interval"));
            Put(tabPage_Monitor, null, button_ExportLoggedDataToCSV = Btn("Export to CSV"), checkBox_ExportAllValuesToCSV = Chk("Export all values"),
                button_ClearMonitorData = Btn("Clear"));
            Put(tabPage_Chart, null, checkBox_Chart_ObjTemp1 = Chk("Object Temperature"), checkBox_Chart_Current1 = Chk("Output Current"),
                checkBox_Chart_CtrVar1 = Chk("Control Variable"));
            Put(tabPage_Chart, "Temperature axis min / max", textBox_Chart_TempMin = new TextBox(), textBox_Chart_TempMax = new TextBox(), button_Chart_Temp_Set = Btn("Set"));
            Put(tabPage_Chart, null, chart1 = NewChart(7));
            Put(tabPage_FastChart, null, button_FastChartLoadData = Btn("Load data"), checkBox_FastChart_ObjTemp1 = Chk("Object Temperature"),
                checkBox_FastChart_Current1 = Chk("Output Current"), checkBox_FastChart_CtrlV1 = Chk("Control Variable"));
            Put(tabPage_FastChart, "Temperature max / min", textBox_FastChart_ObjT_Max = new TextBox(), textBox_FastChart_ObjT_Min = new TextBox(),
                checkBox_FastChart_ObjT_AutoScale = Chk("Autoscale"));
            Put(tabPage_FastChart, "Current max / min", textBox_FastChart_Current_Max = new TextBox(), textBox_FastChart_Current_Min = new TextBox(),
                checkBox_FastChart_Current_AutoScale = Chk("Autoscale"));
            Put(tabPage_FastChart, "Control variable max / min", textBox_FastChart_CtrlV_Max = new TextBox(), textBox_FastChart_CtrlV_Min = new TextBox(),
                checkBox_FastChart_CtrlV_AutoScale = Chk("Autoscale"));
            Put(tabPage_FastChart, "DSO", button_DSO_StartLogging = Btn("Start logging"), button_DSO_StopLogging = Btn("Stop logging"));
            Put(tabPage_FastChart, null, chart2 = NewChart(5));
            Put(tabPage_Settings, null, button_ReadConfig = Btn("Read Config"), button_WriteConfig = Btn("Write Config"),
                button_ImportConfig = Btn("Import Config"), button_ExportConfig = Btn("Export Config"),
                checkBox_ImportExpertSettings = Chk("Do not import expert temperature measurement settings"));
            Put(tabPage_Settings, null, button_create_meparFile = Btn("Create mepar file"), button_Send_mepar_String = Btn("Send mepar string"));
            Put(tabPage_TemperatureObject, "Hardware depending default settings", comboBox_ExpertTempLoadDefault = Combo(),
                button_ExpertTempLoadDefault = Btn("Load"));
            Put(tabPage_TemperatureObject, "ADS self check", button_PAR_ADS_SELFT_TRIGGER1 = Btn("Trigger 1"),
                button_PAR_ADS_SELFT_TRIGGER2 = Btn("Trigger 2"));
            Put(tabPage_AutoTuning, "Thermal model speed", comboBox_AutoTune_ThermalModelSpeed = Combo("Fast Modelization", "Slow Modelization"));
            Put(tabPage_AutoTuning, null, button_AutoTune_Tuning_Start = Btn("Start"), button_AutoTune_Tuning_Stop = Btn("Stop"),
                progressBar_AutoTune = new ProgressBar(), label_AutoTune_Status = new Label { AutoSize = true });
            Put(tabPage_AutoTuning, null, label_ATune_Hint = new Label { AutoSize = true, ForeColor = Color.Red });
            Put(tabPage_AutoTuning, "Amplitude / duty", label_AutoTune_2a = new Label { AutoSize = true }, label_AutoTune_2d = new Label { AutoSize = true });
            Put(tabPage_AutoTuning, "Ku / Tu", label_AutoTune_Ku = new Label { AutoSize = true }, label_AutoTune_Tu = new Label { AutoSize = true });
            Put(tabPage_AutoTuning, "Kp / Ti / Td", label_AutoTune_Kp = new Label { AutoSize = true }, label_AutoTune_Ti = new Label { AutoSize = true },
                label_AutoTune_Td = new Label { AutoSize = true });
            Put(tabPage_AutoTuning, "Slow PI: Kp / Ti", label_AutoTune_SlowKp = new Label { AutoSize = true }, label_AutoTune_SlowTi = new Label { AutoSize = true });
            Put(tabPage_AutoTuning, "Ramp max speed / proximity width", label_AutoTune_RampMaxSpeed = new Label { AutoSize = true },
                label_AutoTune_RampProxWidth = new Label { AutoSize = true });
            Put(tabPage_AutoTuning, "D part damping", label_AutoTuning_DPartDampingValue = new Label { AutoSize = true });
            Put(tabPage_AutoTuning, null, button_AutoTune_Copy = Btn("Copy"), checkBox_AutoTuning_UseSlowPI_Values = Chk("Use slow PI values"),
                checkBox_AutoTune_UseRamp = Chk("Use ramp"), checkBox_AutoTuning_DPartDampingValue = Chk("Use D part damping"));
            Put(tabPage_Maintenance, null, button_Reset = Btn("Reset"));
            Put(tabPage_Maintenance, "Firmware file", textBox_BootloaderPath = new TextBox { Width = 400 }, button_LoadHex = Btn("Load hex"),
                button_UpdateDevice = Btn("Update device"));
            Put(tabPage_Maintenance, null, progressBar_Bootloader = new ProgressBar(), label_BootloaderStatus = new Label { AutoSize = true });
            Put(tabPage_Maintenance, "Lookup table", button_LUT_LoadCSVFile = Btn("Load CSV file"), label_LUT_File = new Label { AutoSize = true },
                button_LUT_Download = Btn("Download"), progressBar_LUT = new ProgressBar(), label_LUT_Status = new Label { AutoSize = true });
            Put(tabPage_Maintenance, "Table 1", button_LUT1_Start = Btn("Start"), button_LUT1_Cancel = Btn("Cancel"));
            Put(tabPage_Maintenance, "Table 2", button_LUT2_Start = Btn("Start"), button_LUT2_Cancel = Btn("Cancel"));
            Put(tabPage_Maintenance, "New device address", textBox_SetAddress = new TextBox(), button_SetAddress_Set = Btn("Set address"));
            Put(tabPage_Control, "Parameter id / instance", textBox_ControlParId = new TextBox(), textBox_ControlParInstance = new TextBox { Text = "1" });
            Put(tabPage_Control, "Value", textBox_ControlParValue = new TextBox());
            Put(tabPage_Control, "Read as integer / float", label_ControlParInt = new Label { AutoSize = true }, label_ControlParFloat = new Label { AutoSize = true });
            Put(tabPage_Control, "Limits", label_ControlLimits = new Label { AutoSize = true });
            Put(tabPage_Control, "Status", label_ControlStatus = new Label { AutoSize = true });
            Put(tabPage_Control, null, button_ParRead = Btn("Read"), button_SetAsFloat32Param = Btn("Set as float"),
                button_SetAsint32Param = Btn("Set as integer"), button_MeParCom_ReadLimit = Btn("Read limits"),
                button_ResetDevice = Btn("Reset device"));
            Put(tabPage_Control, "Device address", textBox_ServiceComAddress = new TextBox(), button_SetDeviceAddressForServiceCom = Btn("Set device address for service com"),
                checkBox_DisableSericeCom = Chk("Disable service communication"));
            Put(tabPage_Debug, null, checkBox_EnableDebugOutput = Chk("Enable debug output"));
            Put(tabPage_Debug, null, textBox_debug = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Size = new Size(900, 500) });

            dataSet1 = new DataSet();
            dataSet1.Tables.Add("TMonitor");
            openFileDialog_hex = new OpenFileDialog();
            saveFileDialog_CSV = new SaveFileDialog();
            saveFileDialog_mepar = new SaveFileDialog();
            saveFileDialog_DSO = new SaveFileDialog { Filter = "CSV files|*.csv" };
            openFileDialog_LUT = new OpenFileDialog { Filter = "CSV files|*.csv|All files|*.*" };
            openFileDialog_ini = new OpenFileDialog { Filter = "INI files|*.ini|All files|*.*" };
            saveFileDialog_ini = new SaveFileDialog { Filter = "INI files|*.ini|All files|*.*" };
            timer_com = new Timer(components) { Interval = FTDI_GetTimeToWaitForUSB(), Enabled = true };
            timer_ChartRun = new Timer(components) { Interval = 1000, Enabled = true };
            timer_SaveMoniData = new Timer(components) { Interval = 1000, Enabled = true };

            FormClosing += Form1_FormClosing;
            timer_com.Tick += timer_com_Tick;
            timer_ChartRun.Tick += timer_ChartRun_Tick;
            timer_SaveMoniData.Tick += timer_SaveMoniData_Tick;
            button_login.Click += button_login_Click;
            textBox_login.KeyDown += textBox_login_KeyDown;
            button_ReadConfig.Click += button_ReadConfig_Click;
            button_WriteConfig.Click += button_WriteConfig_Click;
            button_StartLogFile.Click += button_StartLogFile_Click;
            button_StopLogFile.Click += button_StopLogFile_Click;
            button_ImportConfig.Click += button_ImportConfig_Click;
            button_ExportConfig.Click += button_ExportConfig_Click;
            button_Reset.Click += button_Reset_Click;
            button_LoadHex.Click += button_LoadHex_Click;
            button_UpdateDevice.Click += button_UpdateDevice_Click;
            button_ParRead.Click += button_ParRead_Click;
            button_SetAsFloat32Param.Click += button_SetAsFloat32Param_Click;
            button_SetAsint32Param.Click += button_SetAsint32Param_Click;
            button_Chart_Temp_Set.Click += button_Chart_Temp_Set_Click;
            checkBox_Chart_ObjTemp1.CheckedChanged += checkBox_Chart_ObjTemp1_CheckedChanged;
            checkBox_Chart_Current1.CheckedChanged += checkBox_Chart_Current1_CheckedChanged;
            checkBox_Chart_CtrVar1.CheckedChanged += checkBox_Chart_CtrVar1_CheckedChanged;
            button_ResetDevice.Click += button_ResetDevice_Click;
            button_AutoTune_Tuning_Start.Click += button_AutoTune_Tuning_Start_Click;
            button_AutoTune_Tuning_Stop.Click += button_AutoTune_Tuning_Stop_Click;
            button_AutoTune_Copy.Click += button_AutoTune_Copy_Click;
            button_SetMonitorlogIntervall.Click += button_SetMonitorlogIntervall_Click;
            button_ExportLoggedDataToCSV.Click += button_ExportLoggedDataToCSV_Click;
            button_MeParCom_ReadLimit.Click += button_MeParCom_ReadLimit_Click;
            button_SetDeviceAddressForServiceCom.Click += button_SetDeviceAddressForServiceCom_Click;
            button_LUT1_Start.Click += button_LUT1_Start_Click;
            button_LUT1_Cancel.Click += button_LUT1_Cancel_Click;
            button_LUT2_Start.Click += button_LUT2_Start_Click;
            button_LUT2_Cancel.Click += button_LUT2_Cancel_Click;
            button_SetAddress_Set.Click += button_SetAddress_Set_Click;
            button_create_meparFile.Click += button_create_meparFile_Click;
            button_Send_mepar_String.Click += button_Send_mepar_String_Click;
            button_ExpertTempLoadDefault.Click += button_ExpertTempLoadDefault_Click;
            button_LUT_LoadCSVFile.Click += button_LUT_LoadCSVFile_Click_1;
            button_LUT_Download.Click += button_LUT_Download_Click_1;
            button_ClearMonitorData.Click += button_ClearMonitorData_Click;
            button_FastChartLoadData.Click += button_FastChartLoadData_Click;
            checkBox_FastChart_ObjTemp1.CheckedChanged += checkBox_FastChart_ObjTemp1_CheckedChanged;
            checkBox_FastChart_Current1.CheckedChanged += checkBox_FastChart_Current1_CheckedChanged;
            checkBox_FastChart_CtrlV1.CheckedChanged += checkBox_FastChart_CtrlV1_CheckedChanged;
            checkBox_FastChart_ObjT_AutoScale.CheckedChanged += checkBox_FastChart_ObjT_AutoScale_CheckedChanged;
            textBox_FastChart_ObjT_Max.TextChanged += textBox_FastChart_ObjT_Max_TextChanged;
            textBox_FastChart_ObjT_Min.TextChanged += textBox_FastChart_ObjT_Min_TextChanged;
            checkBox_FastChart_Current_AutoScale.CheckedChanged += checkBox_FastChart_Current_AutoScale_CheckedChanged;
            textBox_FastChart_Current_Max.TextChanged += textBox_FastChart_Current_Max_TextChanged;
            textBox_FastChart_Current_Min.TextChanged += textBox_FastChart_Current_Min_TextChanged;
            checkBox_FastChart_CtrlV_AutoScale.CheckedChanged += checkBox_FastChart_CtrlV_AutoScale_CheckedChanged;
            textBox_FastChart_CtrlV_Max.TextChanged += textBox_FastChart_CtrlV_Max_TextChanged;
            textBox_FastChart_CtrlV_Min.TextChanged += textBox_FastChart_CtrlV_Min_TextChanged;
            button_DSO_StartLogging.Click += button_DSO_StartLogging_Click;
            button_DSO_StopLogging.Click += button_DSO_StopLogging_Click;
            button_PAR_ADS_SELFT_TRIGGER1.Click += button_PAR_ADS_SELFT_TRIGGER1_Click;
            button_PAR_ADS_SELFT_TRIGGER2.Click += button_PAR_ADS_SELFT_TRIGGER2_Click;
            button_ExportConfig.Enabled = button_create_meparFile.Enabled = button_UpdateDevice.Enabled = button_DSO_StopLogging.Enabled = false;
            checkBox_Chart_ObjTemp1.Checked = checkBox_Chart_Current1.Checked = checkBox_Chart_CtrVar1.Checked = true;
            checkBox_FastChart_ObjTemp1.Checked = checkBox_FastChart_Current1.Checked = checkBox_FastChart_CtrlV1.Checked = true;
            comboBox_AutoTune_ThermalModelSpeed.SelectedIndex = 0;
            checkBox_FastChart_ObjT_AutoScale.Checked = checkBox_FastChart_Current_AutoScale.Checked = checkBox_FastChart_CtrlV_AutoScale.Checked = true;
            ChartInit();
        }

        TabPage Page(string text)
        {
            var page = new TabPage(text);
            page.Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown });
            tabControl1.TabPages.Add(page);
            return page;
        }

        /// <summary>Puts one row on the page, below the last (the rows wrap into columns): the caption (if any), then the controls.</summary>
        void Put(TabPage page, string caption, params Control[] controls)
        {
            var row = new FlowLayoutPanel { AutoSize = true };
            if (caption != null)
            {
                row.Controls.Add(new Label { Text = caption, Width = 250 });
            }
            row.Controls.AddRange(controls);
            page.Controls[0].Controls.Add(row);
        }

        static Button Btn(string text)
        {
            return new Button { Text = text, AutoSize = true };
        }

        static CheckBox Chk(string text)
        {
            return new CheckBox { Text = text, AutoSize = true };
        }

        static ComboBox Combo(params string[] items)
        {
            var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(items);
            return combo;
        }

        static Chart NewChart(int series)
        {
            var chart = new Chart { Size = new Size(900, 450) };
            string[] areas = { "Temperature", "Current", "Control Variable" };
            foreach (string area in areas)
            {
                chart.ChartAreas.Add(new ChartArea { Name = area });
            }
            for (int i = 0; i < series; i++)
            {
                // Series 0/1 and 6 temperature, 2/3 current, 4/5 control variable.
                chart.Series.Add(new Series { ChartType = SeriesChartType.FastLine, ChartArea = areas[i % 6 / 2] });
            }
            return chart;
        }
    }
}
