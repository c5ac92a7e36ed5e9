/*
 * Feeds chart1, chart2 and a CSV sample log from the monitor labels' Tag values or from parameters
 * read from the device. GraphFunctions_Run appends one point to each of four chart1 series per
 * call, while FastGraph_Run replaces chart2's series with the device's buffered samples once a
 * load has been requested. The scale methods either set the axes from the text boxes or hand them
 * back to autoscale. DSO_CsvStart opens the file that DSO_Run then writes one line to per call,
 * and TCPIF_DSO lets a TCP client start and stop that same log.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Service_TEC_1089
{
    public partial class Form1
    {
        // The device's fast sample buffer: parameters 1510 (object temperature), 1511 (output current) and 1512
        // (control variable), one instance per sample.
        const int FastChartSamples = 100;
        /// <summary>
        /// The x origin of chart1: its x values are seconds since the form was constructed, so time
        /// keeps advancing across disconnections.
        /// </summary>
        readonly DateTime ChartStart = DateTime.Now;
        /// <summary>
        /// Set by DSO_CsvStart, so the CSV time column counts from the moment the file was opened.
        /// </summary>
        DateTime DSO_Start;

        /// <summary>The number a monitor label holds (its Tag), 0 when it holds none.</summary>
        static float LabelValue(Label label)
        {
            float value;
            // A Tag that is not a string yields null here, and TryParse fails on it, as on
            // unparsable text, leaving value at 0.
            float.TryParse(label.Tag as string, out value);
            return value;
        }

        /// <summary>Applies the temperature axis range typed; both fields empty scale to the data.</summary>
        void Chart_Temp_Set()
        {
            Axis axis = chart1.ChartAreas[0].AxisY;
            float min, max;
            // Only two empty fields mean autoscale; a single empty field fails TryParse below and
            // shows the error.
            if (textBox_Chart_TempMin.Text == "" && textBox_Chart_TempMax.Text == "")
            {
                // NaN limits make the chart derive the range from the data again.
                axis.Minimum = axis.Maximum = double.NaN;
            }
            else if (float.TryParse(textBox_Chart_TempMin.Text, out min) && float.TryParse(textBox_Chart_TempMax.Text, out max) && LimitTempRange(min) < LimitTempRange(max))
            {
                // The comparison uses the limited values, the same ones applied here.
                axis.Minimum = LimitTempRange(min);
                axis.Maximum = LimitTempRange(max);
            }
            else
            {
                MessageBox.Show("Please enter a minimum below the maximum.", "Chart", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void Chart_Add(int series, double x, float y)
        {
            DataPointCollection points = chart1.Series[series].Points;
            points.AddXY(x, y);
            // Once a series passes 3600 points, each new point drops the oldest one, so the count
            // stays at 3600.
            if (points.Count > 3600)
            {
                points.RemoveAt(0);
            }
        }

        void GraphFunctions_Run()
        {
            if (!Module1.ServedDeviceConnected)
            {
                // Nothing is added while disconnected; the next point continues at the current
                // elapsed time, leaving a gap in x.
                return;
            }
            double x = (DateTime.Now - ChartStart).TotalSeconds;
            // Series 0 and 6 lie in the temperature area, 2 in current and 4 in control variable;
            // the odd series are not fed here.
            Chart_Add(0, x, LimitTempRange(LabelValue(label_PAR_OBJ1_TEMPERATURE)));
            Chart_Add(6, x, LimitTempRange(LabelValue(label_PAR_TARGET_TEMP)));
            Chart_Add(2, x, LabelValue(label_PAR_TEC1_Act_I));
            Chart_Add(4, x, LabelValue(label_PAR_CTRL_VAR1));
        }

        /// <summary>Loads the device's fast sample buffer into chart2 (series 0, 2, 4), one time step apart.</summary>
        void FastGraph_Run()
        {
            if (!Module1.FastChartLoadDataRequest)
            {
                return;
            }
            // The flag is cleared before reading, so a failed read is not repeated until a new
            // request.
            Module1.FastChartLoadDataRequest = false;
            double step = DSO_GetTimeStep();
            for (int s = 0; s < 3; s++)
            {
                chart2.Series[2 * s].Points.Clear();
            }
            for (int k = 1; k <= FastChartSamples; k++)
            {
                for (int s = 0; s < 3; s++)
                {
                    uint value;
                    // Parameter 1510 + s at instance k; series index 2 * s maps s 0, 1, 2 to areas
                    // temperature, current and control variable.
                    if (!PAR_Read(1510 + s, k, out value))
                    {
                        // A failed read stops here, leaving the series filled up to the last
                        // sample read.
                        return;
                    }
                    // The first sample sits at x 0; with a step of 0.01, sample k = 100 lands at
                    // 0.99. Only temperature goes through the range limit.
                    chart2.Series[2 * s].Points.AddXY((k - 1) * step, s == 0 ? FastChart_LimitTempRange(BitsFloat(value)) : BitsFloat(value));
                }
            }
        }

        /// <summary>Sets an axis from its autoscale box or its min/max fields (through limit); fields that are not numbers leave it.</summary>
        void FastChart_Scale(int area, CheckBox autoScale, TextBox max, TextBox min, Func<float, float> limit)
        {
            Axis axis = chart2.ChartAreas[area].AxisY;
            float low, high;
            if (autoScale.Checked)
            {
                // With autoscale on, the text boxes are ignored.
                axis.Minimum = axis.Maximum = double.NaN;
            }
            else if (float.TryParse(min.Text, out low) && float.TryParse(max.Text, out high) && limit(low) < limit(high))
            {
                axis.Minimum = limit(low);
                axis.Maximum = limit(high);
            }
        }

        void FastChart_TemperatureScale()
        {
            FastChart_Scale(0, checkBox_FastChart_ObjT_AutoScale, textBox_FastChart_ObjT_Max, textBox_FastChart_ObjT_Min, FastChart_LimitTempRange);
        }

        void FastChart_CurrentScale()
        {
            // Current and control variable are applied unchanged.
            FastChart_Scale(1, checkBox_FastChart_Current_AutoScale, textBox_FastChart_Current_Max, textBox_FastChart_Current_Min, v => v);
        }

        void FastChart_CtrlVScale()
        {
            FastChart_Scale(2, checkBox_FastChart_CtrlV_AutoScale, textBox_FastChart_CtrlV_Max, textBox_FastChart_CtrlV_Min, v => v);
        }

        /// <summary>Starts logging the monitor samples to a CSV file; the error text, or null.</summary>
        string DSO_CsvStart(string path)
        {
            // Any open log is stopped first, so starting again switches to the new file.
            DSO_CsvStopLogging();
            try
            {
                DSO_StreamWriter = new StreamWriter(path);
            }
            catch (Exception ex)
            {
                // The buttons stay as they were when the file cannot be created.
                return ex.Message;
            }
            // Semicolon-separated, with the same four columns DSO_Run writes.
            DSO_StreamWriter.WriteLine("Time [s];Object Temperature [°C];Actual Output Current [A];Control Variable [%]");
            DSO_Start = DateTime.Now;
            button_DSO_StartLogging.Enabled = false;
            button_DSO_StopLogging.Enabled = true;
            return null;
        }

        void DSO_CsvStartLogging()
        {
            if (saveFileDialog_DSO.ShowDialog() == DialogResult.OK)
            {
                string error = DSO_CsvStart(saveFileDialog_DSO.FileName);
                if (error != null)
                {
                    MessageBox.Show(error, "DSO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        void DSO_Run()
        {
            if (DSO_StreamWriter != null && Module1.ServedDeviceConnected)
            {
                // The Tag values are written as they are; a null Tag becomes an empty field.
                DSO_StreamWriter.WriteLine(string.Join(";", (DateTime.Now - DSO_Start).TotalSeconds.ToString("F3"),
                    label_PAR_OBJ1_TEMPERATURE.Tag, label_PAR_TEC1_Act_I.Tag, label_PAR_CTRL_VAR1.Tag));
            }
        }

        void TCPIF_DSO(string[] Fields)
        {
            try
            {
                // Fields[1] is the sub command and Fields[2] the path; missing fields throw and
                // are answered by the catch below.
                if (Fields[1] == "Start Logging")
                {
                    // The reply tells only whether the file opened, not the reason.
                    SeSoTCP_AddTxMessage(DSO_CsvStart(Fields[2]) == null ? "OK" : "Error opening file");
                }
                else if (Fields[1] == "Stop Logging")
                {
                    DSO_CsvStopLogging();
                    SeSoTCP_AddTxMessage("OK");
                }
                else
                {
                    SeSoTCP_AddTxMessage("Unknown sub command: " + Fields[1]);
                }
            }
            catch (Exception ex)
            {
                SeSoTCP_AddTxMessage("ERROR Exception: " + ex.Message);
            }
        }
    }
}
