using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Service_TEC_1089
{
    public partial class Form1
    {
        /// <summary>
        /// One parameter of the device. Type: 'f' float, 'i' integer, 'c' combo index (configuration, with an input
        /// control); 'F', 'I' float and integer monitor values (read each pass); 'V' identification (read at connect).
        /// Record i's read-back label and combo stand in BulkParRecord_LabelValues[i] and BulkParRecord_ComboValues[i].
        /// </summary>
        class ParRecord
        {
            public char Type;
            public int Id, Instance;
            public float Min, Max;
            public TextBox Input;
            public TabPage Page;
            public string Caption;
            public uint Value;
            public bool Valid;
        }

        readonly List<ParRecord> ParTable = new List<ParRecord>();

        void Par(TabPage page, string caption, char type, int id, int instance, float min, float max, Control input, Label label)
        {
            int i = ParTable.Count;
            BulkParRecord_LabelValues[i] = label;
            BulkParRecord_ComboValues[i] = input as ComboBox;
            ParTable.Add(new ParRecord { Type = type, Id = id, Instance = instance, Min = min, Max = max, Input = input as TextBox, Page = page, Caption = caption });
            label.AutoSize = true;
            if (input == null)
            {
                Put(page, caption, label);
            }
            else
            {
                Put(page, caption, input, label);
            }
        }

        void Mon(TabPage page, string caption, char type, int id, Label label)
        {
            Par(page, caption, type, id, 1, 0, 0, null, label);
        }

        void PAR_Table()
        {
            Mon(tabPage_Monitor, "Device Type", 'V', 100, label_Mon_PAR_DEVICE_TYPE = new Label());
            Mon(tabPage_Monitor, "Hardware Version", 'V', 101, labelM_PAR_VER_HW_VERSION = new Label());
            Mon(tabPage_Monitor, "Serial Number", 'V', 102, labelM_PAR_VER_HW_SERNR = new Label());
            Mon(tabPage_Monitor, "Firmware Version", 'V', 103, label_uc_Version = new Label());
            Mon(tabPage_Monitor, "Firmware Build Number", 'V', 110, label_uc_BuildNumber = new Label());
            Mon(tabPage_Monitor, "Device Status", 'I', 104, label_DriverStatus = new Label());
            Mon(tabPage_Monitor, "Error Number", 'I', 105, label_CurrentErrorNumber = new Label());
            Mon(tabPage_Monitor, "Error Instance", 'I', 106, label_PAR_ERROR_INSTANCE = new Label());
            Mon(tabPage_Monitor, "Error Parameter", 'I', 107, label_PAR_ERROR_PARAMETER = new Label());
            Mon(tabPage_Monitor, "Object Temperature [°C]", 'F', 1000, label_PAR_OBJ1_TEMPERATURE = new Label());
            Mon(tabPage_Monitor, "Object Sensor Raw ADC Value", 'I', 1041, label_MoniTempObj1_ADC = new Label());
            Mon(tabPage_Monitor, "Target Object Temperature [°C]", 'F', 1010, label_PAR_TARGET_TEMP = new Label());
            Mon(tabPage_Monitor, "Control Variable [%]", 'F', 1030, label_PAR_CTRL_VAR1 = new Label());
            Mon(tabPage_Monitor, "Actual Output Current [A]", 'F', 1020, label_PAR_TEC1_Act_I = new Label());
            Mon(tabPage_Monitor, "Actual Output Voltage [V]", 'F', 1021, label_PAR_TEC1_Act_U = new Label());
            Mon(tabPage_Monitor, "Driver Input Voltage [V]", 'F', 1060, label_MPWR = new Label());
            Mon(tabPage_Monitor, "5V / 10V Internal Supply [V]", 'F', 1061, label_M10V = new Label());
            Mon(tabPage_Monitor, "3.3V Internal Supply [V]", 'F', 1062, label_M33V = new Label());
            Mon(tabPage_Monitor, "Base Plate Temperature [°C]", 'F', 1063, label_MoniBasePlateTemp = new Label());
            Mon(tabPage_Monitor, "LDD Output Current [A]", 'F', 1200, label_PAR_LDD_I = new Label());
            Mon(tabPage_Monitor, "LDD Output Power [W]", 'F', 1201, label_PAR_LDD_PWR = new Label());
            Mon(tabPage_Advanced, "Debug U1A", 'F', 1300, label_PAR_DEBUG_U1A = new Label());
            Mon(tabPage_Advanced, "Debug I1A", 'F', 1301, label_PAR_DEBUG_I1A = new Label());
            Mon(tabPage_Advanced, "Debug U1B", 'F', 1302, label_PAR_DEBUG_U1B = new Label());
            Mon(tabPage_Advanced, "Common Load Symmetry Correction A", 'F', 1303, label_PAR_SYM_CORR1 = new Label());
            Mon(tabPage_TemperatureObject, "ADS Self Check AVDD [V]", 'F', 6052, label_PAR_ADS_SELFT_AVDD1 = new Label());
            Mon(tabPage_TemperatureObject, "ADS Self Check VREF [V]", 'F', 6053, label_PAR_ADS_SELFT_VREF1 = new Label());
            Mon(tabPage_TemperatureObject, "ADS Self Check IRs [Ohm]", 'F', 6054, label_PAR_ADS_SELFT_IRS1 = new Label());

            Par(tabPage_Settings, "Input Selection", 'c', 2000, 1, 0, 0, comboBox_PAR_TEC1_MODE = Combo("Static Current/Voltage", "Live Current/Voltage", "Temperature Controller"), label_PAR_TEC1_MODE = new Label());
            Par(tabPage_Settings, "Output Enable", 'c', 2010, 1, 0, 0, comboBox_PAR_TEC_EN1 = Combo("Static OFF", "Static ON", "Live OFF/ON", "HW Enable"), label_PAR_TEC_EN1 = new Label());
            Par(tabPage_Settings, "Set Current [A]", 'f', 2020, 1, -20, 20, textBox_PAR_TEC1_Set_I = new TextBox(), new Label());
            Par(tabPage_Settings, "Set Voltage [V]", 'f', 2021, 1, -30, 30, textBox_PAR_TEC1_Set_U = new TextBox(), new Label());
            Par(tabPage_Temp_PID, "Target Object Temp [°C]", 'f', 3000, 1, -273, 1000, textBox_PAR_TEMP1_REGUL_NOM = new TextBox(), new Label());
            Par(tabPage_Temp_PID, "Proximity Width [°C]", 'f', 3002, 1, 0, 1000, textBox_PAR_TEMP1_NOM_RAMP_T = new TextBox(), new Label());
            Par(tabPage_Temp_PID, "Coarse Temp Ramp [°C/s]", 'f', 3003, 1, 0, 1000, textBox_PAR_TEMP1_NOM_RAMP_S2 = new TextBox(), new Label());
            Par(tabPage_Temp_PID, "Kp [%/°C]", 'f', 3010, 1, 0, 100000, textBox_PAR_TEMP1_REGUL_KP = new TextBox(), new Label());
            Par(tabPage_Temp_PID, "Ti [s]", 'f', 3011, 1, 0, 100000, textBox_PAR_TEMP1_REGUL_TI = new TextBox(), new Label());
            Par(tabPage_Temp_PID, "Td [s]", 'f', 3012, 1, 0, 100000, textBox_PAR_TEMP1_REGUL_TD = new TextBox(), new Label());
            Par(tabPage_Temp_PID, "D Part Damping PT1 [s]", 'f', 3013, 1, 0, 100000, textBox_PAR_TEMP1_REGUL_D_PT1 = new TextBox(), new Label());
            Par(tabPage_Temp_PID, "Controller Cycle", 'c', 3080, 1, 0, 0, comboBox_PAR_TCTRL_CYCLE1 = Combo("10Hz", "1Hz", "80Hz/90Hz"), label_PAR_TCTRL_CYCLE1 = new Label());
            Par(tabPage_TemperatureObject, "Measurement Type", 'c', 6000, 1, 0, 0, comboBox_PAR_TOBJ_MEAS_TYPE1 = Combo("NTC", "PT100", "PT1000"), new Label());
            Par(tabPage_TemperatureObject, "PGA Gain", 'c', 6001, 1, 0, 0, comboBox_TempMeasCh1PGAGain = Combo("1", "2", "4", "8", "16", "32", "64", "128"), new Label());
            Par(tabPage_TemperatureObject, "PGA Bypass", 'c', 6002, 1, 0, 0, comboBox_PAR_TOBJ_PGA_BYPASS1 = Combo("No", "Yes"), new Label());
            Par(tabPage_TemperatureObject, "Current Source", 'c', 6003, 1, 0, 0, comboBox_TempMeasCh1_ISource = Combo(), new Label());
            Par(tabPage_TemperatureObject, "Current Source 2 Out", 'c', 6004, 1, 0, 0, comboBox_PAR_TOBJ_IOUT21 = Combo(), new Label());
            Par(tabPage_TemperatureObject, "ADC Rs [Ohm]", 'f', 6005, 1, 0, 10000000, textBox_PAR_ME_TOBJ_RV1 = new TextBox(), new Label());
            Par(tabPage_TemperatureObject, "ADC Rp [Ohm]", 'f', 6006, 1, 0, 10000000, textBox_PAR_TOBJ_RP1 = new TextBox(), new Label());
            Par(tabPage_TemperatureObject, "ADC Calibration Offset", 'f', 6007, 1, -100000, 100000, textBox_PAR_TO1_ADCADJ_A0 = new TextBox(), label_PAR_TO1_ADCADJ_A0 = new Label());
            Par(tabPage_TemperatureObject, "ADC Calibration Gain", 'f', 6008, 1, 0, 10, textBox_PAR_TO1_ADCADJ_A1 = new TextBox(), label_PAR_TO1_ADCADJ_A1 = new Label());
            Par(tabPage_Advanced, "Output Stage Limit Error Delay [s]", 'f', 6100, 1, 0, 1000, textBox_PAR_SUPPLY_LIM_ERR_TIME1 = new TextBox(), new Label());
            Par(tabPage_LDD, "LDD Modulation Mode", 'c', 7010, 1, 0, 0, comboBox_PAR_LDD_MODE = Combo("Digital", "Analog"), new Label());
            TextBox[] vos = { textBox_PAR_LDD_CAL_OS_VOS1 = new TextBox(), textBox_PAR_LDD_CAL_OS_VOS2 = new TextBox(), textBox_PAR_LDD_CAL_OS_VOS3 = new TextBox() };
            ComboBox[] en = { comboBox_PAR_LDD_DIG_EN1 = Combo("OFF", "ON"), comboBox_PAR_LDD_DIG_EN2 = Combo("OFF", "ON"), comboBox_PAR_LDD_DIG_EN3 = Combo("OFF", "ON") };
            TextBox[] res = { textBox_PAR_LDD_CAL_G_RES1 = new TextBox(), textBox_PAR_LDD_CAL_G_RES2 = new TextBox(), textBox_PAR_LDD_CAL_G_RES3 = new TextBox() };
            TextBox[] volt = { textBox_PAR_LDD_DIG_VAL_VOLT1 = new TextBox(), textBox_PAR_LDD_DIG_VAL_VOLT2 = new TextBox(), textBox_PAR_LDD_DIG_VAL_VOLT3 = new TextBox() };
            string[] colour = { "Blue", "Green", "Red" };
            for (int i = 0; i < 3; i++)
            {
                Par(tabPage_LDD, colour[i] + " Enable", 'c', 7001, i + 1, 0, 0, en[i], new Label());
                Par(tabPage_LDD, colour[i] + " Offset Voltage [V]", 'f', 7000, i + 1, -10, 10, vos[i], new Label());
                Par(tabPage_LDD, colour[i] + " Gain Resistor [Ohm]", 'f', 7002, i + 1, 0, 1000000, res[i], new Label());
                Par(tabPage_LDD, colour[i] + " Digital Input Voltage [V]", 'f', 7003, i + 1, 0, 10, volt[i], new Label());
            }
            Par(tabPage_ME, "Device Type", 'i', 100, 1, 0, 100000, textBox_PAR_DEVICE_TYPE = new TextBox(), new Label());
            Par(tabPage_ME, "Hardware Version", 'i', 101, 1, 0, 100000, textBox_PAR_VER_HW_VERSION = new TextBox(), new Label());
            Par(tabPage_ME, "Serial Number", 'i', 102, 1, 0, int.MaxValue, textBox_PAR_VER_HW_SERNR = new TextBox(), new Label());
            Par(tabPage_ME, "Input Voltage Range", 'c', 130, 1, 0, 0, comboBox_PAR_IN_VOLT_RANGE = Combo("12V", "24V", "48V"), new Label());
            Par(tabPage_ME, "Hardware Tests", 'c', 131, 1, 0, 0, comboBox_PAR_HW_TEST_MODE = Combo("OFF", "ON"), new Label());
            Par(tabPage_ME, "Min Firmware Version", 'i', 132, 1, 0, 100000, textBox_PAR_MIN_FW_VERSION = new TextBox(), new Label());
        }

        /// <summary>Writes command, id (4 hex) and instance (2 hex) into request; returns the length written.</summary>
        unsafe uint PAR_Request(byte* request, string command, int id, int instance)
        {
            for (int i = 0; i < command.Length; i++)
            {
                request[i] = (byte)command[i];
            }
            request += command.Length;
            AddUcHex(request, (byte)(id >> 8));
            AddUcHex(request + 2, (byte)id);
            AddUcHex(request + 4, (byte)instance);
            return (uint)command.Length + 6;
        }

        /// <summary>Reads a parameter's raw 32 bits from the device; false when the request failed.</summary>
        unsafe bool PAR_Read(int id, int instance, out uint value)
        {
            byte* request = stackalloc byte[9];
            value = 0;
            if (ME_Query((byte)Module1.DeviceAddress, PAR_Request(request, "?VR", id, instance), request) || RxLength != 8)
            {
                return false;
            }
            fixed (byte* answer = ucRx_Data)
            {
                value = HexToUl(answer);
            }
            return true;
        }

        /// <summary>Writes a parameter's raw 32 bits (address 255 reaches every device); false when the request failed or was refused.</summary>
        unsafe bool PAR_Write(int id, int instance, uint value, byte adress = 0)
        {
            byte* request = stackalloc byte[16];
            uint length = PAR_Request(request, "VS", id, instance);
            AddUlHex(request + length, value);
            return ME_Set(adress, length + 8, request) == 0;
        }

        float AutoTune_ReadFloat(int id, int instance)
        {
            uint value;
            PAR_Read(id, instance, out value);
            return BitsFloat(value);
        }

        int AutoTune_ReadInt(int id, int instance)
        {
            uint value;
            PAR_Read(id, instance, out value);
            return (int)value;
        }

        void AutoTune_WriteInt(int id, int instance, int value)
        {
            PAR_Write(id, instance, (uint)value);
        }

        void LUT_WriteInt(int id, int instance, int value)
        {
            PAR_Write(id, instance, (uint)value);
        }

        static unsafe uint FloatBits(float value)
        {
            return *(uint*)&value;
        }

        static unsafe float BitsFloat(uint value)
        {
            return *(float*)&value;
        }

        /// <summary>The value as the user reads it: a number, or the combo's item text.</summary>
        string PAR_Text(int i, uint value)
        {
            char type = char.ToLower(ParTable[i].Type);
            ComboBox combo = BulkParRecord_ComboValues[i];
            if (type == 'f')
            {
                return BitsFloat(value).ToString();
            }
            if (type == 'c' && value < combo.Items.Count)
            {
                return Convert.ToString(combo.Items[(int)value]);
            }
            return ((int)value).ToString();
        }

        /// <summary>Reads record i into its label (value string also in Tag) and, with toInput, into its input control.</summary>
        bool PAR_ReadRecord(int i, bool toInput)
        {
            ParRecord r = ParTable[i];
            uint value;
            if (!PAR_Read(r.Id, r.Instance, out value))
            {
                return false;
            }
            string text = PAR_Text(i, value);
            BulkParRecord_LabelValues[i].Text = text;
            BulkParRecord_LabelValues[i].Tag = text;
            if (toInput && r.Input != null)
            {
                r.Input.Text = text;
            }
            if (toInput && BulkParRecord_ComboValues[i] != null)
            {
                BulkParRecord_ComboValues[i].SelectedIndex = value < BulkParRecord_ComboValues[i].Items.Count ? (int)value : -1;
            }
            return true;
        }

        /// <summary>Takes record i's input value into r.Value; false when it is not a number or out of range.</summary>
        bool PAR_Check(int i)
        {
            ParRecord r = ParTable[i];
            if (r.Input == null)
            {
                r.Value = (uint)BulkParRecord_ComboValues[i].SelectedIndex;
                return BulkParRecord_ComboValues[i].SelectedIndex >= 0;
            }
            float value;
            if (!float.TryParse(r.Input.Text, out value) || value < r.Min || value > r.Max || (r.Type == 'i' && value != (int)value))
            {
                return false;
            }
            r.Value = r.Type == 'f' ? FloatBits(value) : (uint)(int)value;
            return true;
        }

        /// <summary>
        /// Runs the parameter table: 9 identification, 0 read the configuration into the controls (clears
        /// Module1.ServedDeviceConnected on failure), 2 take and check the input values, 1 send the checked ones (hardware
        /// configuration only with Module1.HwConfigAccess) and read them back, 4 monitor values, 8 colour the bad
        /// input fields, 10 append the values that 1 sends to meparData.
        /// </summary>
        void PAR_Config(int mode)
        {
            for (int i = 0; i < ParTable.Count; i++)
            {
                ParRecord r = ParTable[i];
                bool config = char.IsLower(r.Type);
                bool send = r.Valid && (r.Page != tabPage_ME || Module1.HwConfigAccess);
                switch (mode)
                {
                    case 9:
                        if (r.Type == 'V' && !PAR_ReadRecord(i, false))
                        {
                            return;
                        }
                        break;
                    case 4:
                        if ((r.Type == 'F' || r.Type == 'I') && !PAR_ReadRecord(i, false))
                        {
                            return;
                        }
                        break;
                    case 0:
                        if (config && !PAR_ReadRecord(i, true))
                        {
                            Module1.ServedDeviceConnected = false;
                            return;
                        }
                        break;
                    case 2:
                        r.Valid = config && PAR_Check(i);
                        break;
                    case 1:
                        if (send)
                        {
                            PAR_Write(r.Id, r.Instance, r.Value);
                            if (!Module1.Connected || !PAR_ReadRecord(i, true))
                            {
                                return;
                            }
                        }
                        break;
                    case 8:
                        if (r.Input != null)
                        {
                            r.Input.BackColor = r.Input.Text == "" || PAR_Check(i) ? SystemColors.Window : Color.Red;
                        }
                        break;
                    case 10:
                        if (send)
                        {
                            meparData += string.Format("{0} {1} {2}\r\n", r.Id, r.Instance, (int)r.Value);
                        }
                        break;
                }
            }
        }
    
        static readonly string[] DeviceStates = { "Init", "Ready", "Run", "Error", "Bootloader", "Reset" };

        /// <summary>Shows the device status as text, the error number's text and the bar values.</summary>
        void SetStateInfo()
        {
            if (!Module1.ServedDeviceConnected)
            {
                return;
            }
            int state, error;
            int.TryParse(label_DriverStatus.Tag as string, out state);
            int.TryParse(label_CurrentErrorNumber.Tag as string, out error);
            label_DriverStatus.Text = state >= 0 && state < DeviceStates.Length ? DeviceStates[state] : state.ToString();
            label_ErrorText.Text = GetErrorText(error);
            label_Bar_ObjectTemp1.Text = label_PAR_OBJ1_TEMPERATURE.Text + " °C";
            label_Bar_ObjectTemp1.BackColor = error == 0 ? Color.Lime : Color.Red;
            label_Bar_ActCurrent1.Text = label_PAR_TEC1_Act_I.Text + " A";
            label_Bar_ActVoltage1.Text = label_PAR_TEC1_Act_U.Text + " V";
        }

        /// <summary>The device's unique id: parameters 111 to 113 as 24 hex digits.</summary>
        void UpdateUniqueId()
        {
            string id = "";
            for (int i = 111; i <= 113; i++)
            {
                uint value;
                if (!PAR_Read(i, 1, out value))
                {
                    return;
                }
                id += value.ToString("X8");
            }
            label_UniqueId.Text = id;
            label_UniqueId.Tag = id;
        }

        /// <summary>The reset is offered while the flash holds every parameter (flash status 0).</summary>
        void GetFlashStatus()
        {
            uint status;
            if (PAR_Read(109, 1, out status))
            {
                button_Reset.Enabled = status == 0;
            }
        }

        /// <summary>Sets the hardware variant (Module1.HwVariant1/2/3) from the hardware version and fills both expert dropdowns.</summary>
        void ExpObjectRCurrent_Run()
        {
            uint version;
            if (!PAR_Read(101, 1, out version))
            {
                return;
            }
            Module1.HwVariant1 = version < 200;
            Module1.HwVariant2 = version >= 200 && version < 300;
            Module1.HwVariant3 = version >= 300;
            ExpObjectRCurrent_FillDropdown();
            ExpObjectIOUT2_FillDropdown();
        }

        // Default sets: name, measurement type, PGA gain, PGA bypass, current source, current source 2 out, Rs, Rp.
        static readonly string[][] ExpTempDefaults =
        {
            new[] { "NTC 10k", "NTC", "1", "Yes", "100uA", "OFF", "5600", "100000" },
            new[] { "NTC 100k", "NTC", "1", "Yes", "10uA", "OFF", "56000", "1000000" },
            new[] { "PT100", "PT100", "32", "No", "750uA", "AIN0 (UB)", "1000", "1000000" },
            new[] { "PT1000", "PT1000", "4", "No", "250uA", "AIN0 (UB)", "1000", "1000000" },
        };

        /// <summary>Offers the default sets whose current source this hardware has.</summary>
        void ExpTempLoadDefault_FillDropdown()
        {
            comboBox_ExpertTempLoadDefault.Items.Clear();
            foreach (string[] set in ExpTempDefaults)
            {
                if (comboBox_TempMeasCh1_ISource.Items.Contains(set[4]))
                {
                    comboBox_ExpertTempLoadDefault.Items.Add(set[0]);
                }
            }
        }

        /// <summary>Copies the chosen default set into the expert temperature measurement fields, ready to write.</summary>
        void ExpTempLoadDefault_CopySettings()
        {
            foreach (string[] set in ExpTempDefaults)
            {
                if (set[0] == Convert.ToString(comboBox_ExpertTempLoadDefault.SelectedItem))
                {
                    comboBox_PAR_TOBJ_MEAS_TYPE1.SelectedItem = set[1];
                    comboBox_TempMeasCh1PGAGain.SelectedItem = set[2];
                    comboBox_PAR_TOBJ_PGA_BYPASS1.SelectedItem = set[3];
                    comboBox_TempMeasCh1_ISource.SelectedItem = set[4];
                    comboBox_PAR_TOBJ_IOUT21.SelectedItem = set[5];
                    textBox_PAR_ME_TOBJ_RV1.Text = set[6];
                    textBox_PAR_TOBJ_RP1.Text = set[7];
                }
            }
        }

        /// <summary>Restarts the device; the link loss that follows falls in the reset window (Module1.ResetPending).</summary>
        unsafe void ResetTheDevice()
        {
            byte* request = stackalloc byte[2];
            request[0] = (byte)'R';
            request[1] = (byte)'S';
            ME_Set((byte)Module1.DeviceAddress, 2, request);
            CommError();
        }

        /// <summary>The read protection level (parameter 140), or 255 when the device did not answer.</summary>
        int ComGetRdpLevel()
        {
            uint level;
            return PAR_Read(140, 1, out level) ? (int)level : 255;
        }

        bool ComSetRdpLevel(byte level)
        {
            return PAR_Write(140, 1, level) && ComGetRdpLevel() == level;
        }

        /// <summary>Answers a parameter's value over TCP, as a float where the table knows it as one.</summary>
        void SeSoTCP_ReadMeComPar(int Instance, int Parameter)
        {
            uint value;
            if (!PAR_Read(Parameter, Instance, out value))
            {
                SeSoTCP_AddTxMessage(ComErrorCode != 0 ? "Error " + ComErrorCode : "ERROR COM");
                return;
            }
            ParRecord r = ParTable.Find(x => x.Id == Parameter);
            SeSoTCP_AddTxMessage(r != null && char.ToLower(r.Type) == 'f' ? BitsFloat(value).ToString() : ((int)value).ToString());
        }
    }
}
