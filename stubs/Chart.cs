// Stand-in for System.Windows.Forms.DataVisualization.Charting, compiled off Windows because Mono's charting
// assembly throws NotImplementedException. Only the members the program calls. It draws each enabled series as a
// line in its chart area (the areas stacked top to bottom); an axis limit of NaN scales to the data. A change of points,
// series or axis limits redraws it.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { FastLine }

    public class Chart : Control
    {
        static readonly Color[] Palette = { Color.Red, Color.Orange, Color.Blue, Color.Cyan, Color.Green, Color.Lime, Color.Magenta };

        public Chart()
        {
            Series = new ElementCollection<Series>(s => s.Points.Changed = Invalidate);
            ChartAreas = new ElementCollection<ChartArea>(a => a.AxisY.Changed = Invalidate);
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        public ElementCollection<Series> Series { get; private set; }
        public ElementCollection<ChartArea> ChartAreas { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            for (int a = 0; a < ChartAreas.Count; a++)
            {
                var area = ChartAreas[a];
                var rect = new Rectangle(60, a * Height / ChartAreas.Count + 5, Width - 70, Height / ChartAreas.Count - 10);
                e.Graphics.DrawRectangle(Pens.Gray, rect);
                var series = Series.Where(s => s.Enabled && s.Points.Count > 1 && (s.ChartArea == area.Name || (s.ChartArea == null && a == 0))).ToList();
                if (series.Count == 0)
                {
                    continue;
                }
                var points = series.SelectMany(s => s.Points).ToList();
                double x0 = points.Min(p => p.XValue), x1 = points.Max(p => p.XValue);
                double y0 = double.IsNaN(area.AxisY.Minimum) ? points.Min(p => p.YValues[0]) : area.AxisY.Minimum;
                double y1 = double.IsNaN(area.AxisY.Maximum) ? points.Max(p => p.YValues[0]) : area.AxisY.Maximum;
                double dx = x1 > x0 ? x1 - x0 : 1, dy = y1 > y0 ? y1 - y0 : 1;
                e.Graphics.DrawString(y1.ToString("G4"), Font, Brushes.Black, 2, rect.Top);
                e.Graphics.DrawString(y0.ToString("G4"), Font, Brushes.Black, 2, rect.Bottom - Font.Height);
                foreach (var s in series)
                {
                    var line = s.Points.Select(p => new PointF(
                        (float)(rect.Left + (p.XValue - x0) / dx * rect.Width),
                        (float)(rect.Bottom - (Math.Min(Math.Max(p.YValues[0], y0), y1) - y0) / dy * rect.Height))).ToArray();
                    using (var pen = new Pen(s.Color.IsEmpty ? Palette[Series.IndexOf(s) % Palette.Length] : s.Color))
                    {
                        e.Graphics.DrawLines(pen, line);
                    }
                }
            }
        }
    }

    /// <summary>Series or chart areas; each added one is handed to the chart first, so its changes redraw it.</summary>
    public class ElementCollection<T> : Collection<T>
    {
        readonly Action<T> added;

        public ElementCollection(Action<T> added)
        {
            this.added = added;
        }

        protected override void InsertItem(int index, T item)
        {
            added(item);
            base.InsertItem(index, item);
        }
    }

    public class Series
    {
        bool enabled = true;

        public Series()
        {
            Points = new DataPointCollection();
        }

        public string ChartArea { get; set; }
        public SeriesChartType ChartType { get; set; }
        public Color Color { get; set; }
        public DataPointCollection Points { get; private set; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; Points.Changed?.Invoke(); }
        }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        internal Action Changed;

        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint { XValue = xValue, YValues = new[] { yValue } });
            return Count - 1;
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed?.Invoke();
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class ChartArea
    {
        public ChartArea()
        {
            AxisY = new Axis();
        }

        public string Name { get; set; }
        public Axis AxisY { get; private set; }
    }

    public class Axis
    {
        double minimum = double.NaN, maximum = double.NaN;
        internal Action Changed;

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; Changed?.Invoke(); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; Changed?.Invoke(); }
        }
    }
}
