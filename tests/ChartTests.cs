/*
 * Checks both charts against the device. The live chart gets points from monitoring, hides series
 * by check box and takes typed temperature limits. The fast chart loads a 100-sample buffer and
 * scales its control-variable axis by hand or automatically. DSO logging over the command
 * interface writes one CSV line per pass.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Service_TEC_1089.Tests
{
    public class ChartTests
    {
        [Fact]
        public void ChartFollowsTheDeviceAndTakesATemperatureRange()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                App.WaitFor(() => app.Ui(f => f.chart1.Series[4].Points.Count) > 0, "points");
                // The first points of series 0, 6, 2 and 4 are 25, 25, 0.5 and 10, joined in that
                // order.
                Assert.Equal("25|25|0.5|10", app.Ui(f => string.Join("|", new[] { 0, 6, 2, 4 }.Select(s => f.chart1.Series[s].Points[0].YValues[0]))));
                app.Ui(f => f.checkBox_Chart_ObjTemp1.Checked = false);
                // One check box controls both series 0 and 6.
                Assert.False(app.Ui(f => f.chart1.Series[0].Enabled || f.chart1.Series[6].Enabled));
                app.Ui(f => { f.textBox_Chart_TempMin.Text = "10"; f.textBox_Chart_TempMax.Text = "2000"; });
                app.Click(f => f.button_Chart_Temp_Set);
                // The entered maximum 2000 ends up as 1000.
                Assert.Equal("10|1000", app.Ui(f => f.chart1.ChartAreas[0].AxisY.Minimum + "|" + f.chart1.ChartAreas[0].AxisY.Maximum));
                app.Ui(f => f.textBox_Chart_TempMin.Text = "abc");
                app.Click(f => f.button_Chart_Temp_Set);
                // Non-numeric input shows a single dialog captioned "Chart" and leaves the
                // previous minimum of 10 in place.
                Assert.Equal(new[] { "Chart" }, app.Dialogs);
                Assert.Equal(10, app.Ui(f => f.chart1.ChartAreas[0].AxisY.Minimum));
            }
        }

        [Fact]
        public void FastChartLoadsTheSampleBufferAndScalesItsAxes()
        {
            using (var app = new App())
            {
                app.WaitConnected();
                // The 30 written here must appear as the third sample of series 0, at X = 0.2.
                app.Device[1510, 3] = App.Bits(30f);
                app.Click(f => f.button_FastChartLoadData);
                App.WaitFor(() => app.Ui(f => f.chart2.Series[4].Points.Count) == 100, "samples");
                Assert.Equal("0.2|30|0.5", app.Ui(f => f.chart2.Series[0].Points[2].XValue.ToString("F1") + "|" + f.chart2.Series[0].Points[2].YValues[0] + "|" + f.chart2.Series[2].Points[2].YValues[0]));
                app.Ui(f => f.checkBox_FastChart_Current1.Checked = false);
                Assert.False(app.Ui(f => f.chart2.Series[2].Enabled));
                // With autoscale off, the typed limits are applied to chart area 2 right away.
                // Turning it back on sets the maximum to NaN, which lets the chart choose the
                // limit itself.
                app.Ui(f => { f.checkBox_FastChart_CtrlV_AutoScale.Checked = false; f.textBox_FastChart_CtrlV_Min.Text = "-5"; f.textBox_FastChart_CtrlV_Max.Text = "5"; });
                Assert.Equal(-5, app.Ui(f => f.chart2.ChartAreas[2].AxisY.Minimum));
                app.Ui(f => f.checkBox_FastChart_CtrlV_AutoScale.Checked = true);
                Assert.True(app.Ui(f => double.IsNaN(f.chart2.ChartAreas[2].AxisY.Maximum)));
            }
        }

        [Fact]
        public void DsoLogsEachPassUntilStopped()
        {
            string path = Path.Combine(Path.GetTempPath(), "test_dso.csv");
            using (var app = new App())
            {
                app.WaitConnected();
                Assert.Equal("OK", app.Tcp("DSO|Start Logging|" + path));
                // The start button stays disabled while logging runs.
                Assert.False(app.Ui(f => f.button_DSO_StartLogging.Enabled));
                Assert.Equal("OK", app.Tcp("DSO|Stop Logging"));
                Assert.Equal("Unknown sub command: Foo", app.Tcp("DSO|Foo"));
            }
            // The file is read after the App is disposed. The header is followed by lines that end
            // with the temperature, current and control values.
            string[] lines = File.ReadAllLines(path);
            Assert.Equal("Time [s];Object Temperature [°C];Actual Output Current [A];Control Variable [%]", lines[0]);
            Assert.EndsWith(";25;0.5;10", lines[1]);
        }
    }
}
