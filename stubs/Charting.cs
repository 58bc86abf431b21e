/*
 * Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Mono build is a skeleton
 * with null axes: only the members StatisticsForm calls. The chart draws plainly, one column per
 * point of its first series, scaled to the first area's AxisY.Maximum, with its AxisLabel under it.
 */
using System.Collections.ObjectModel;

namespace System.Windows.Forms.DataVisualization.Charting;

public enum SeriesChartType { Column }

public enum ChartValueType { String }

public class LabelStyle
{
    public Color ForeColor { get; set; } = Color.Black;
    public string Format { get; set; } = "";
}

public class Grid
{
    public Color LineColor { get; set; } = Color.Gray;
}

public class Axis
{
    public LabelStyle LabelStyle { get; } = new();
    public Color LineColor { get; set; } = Color.Black;
    public Grid MajorGrid { get; } = new();
    public double Minimum { get; set; }
    public double Maximum { get; set; } = double.NaN;
    public double Interval { get; set; }
    public string Title { get; set; } = "";
    public Color TitleForeColor { get; set; } = Color.Black;
}

public class ChartArea(string name)
{
    public string Name { get; } = name;
    public Color BackColor { get; set; }
    public Axis AxisX { get; } = new();
    public Axis AxisY { get; } = new();
}

public class DataPoint
{
    public string AxisLabel { get; set; } = "";
    public double[] YValues { get; set; } = [0];
}

/// <summary>Points that repaint their chart when they change.</summary>
public class DataPointCollection : Collection<DataPoint>
{
    internal Chart Chart;
    protected override void InsertItem(int index, DataPoint item) { base.InsertItem(index, item); Chart?.Invalidate(); }
    protected override void ClearItems() { base.ClearItems(); Chart?.Invalidate(); }
}

public class Series(string name)
{
    public string Name { get; } = name;
    public SeriesChartType ChartType { get; set; }
    public Color Color { get; set; } = Color.SteelBlue;
    public ChartValueType XValueType { get; set; }
    public bool IsXValueIndexed { get; set; }
    public string ToolTip { get; set; } = "";
    public DataPointCollection Points { get; } = new();
}

public class ChartAreaCollection : Collection<ChartArea>
{
    public ChartArea this[string name] => this.First(a => a.Name == name);
}

public class SeriesCollection : Collection<Series>
{
    internal Chart Chart;
    public Series this[string name] => this.First(s => s.Name == name);
    protected override void InsertItem(int index, Series item) { base.InsertItem(index, item); item.Points.Chart = Chart; }
}

public class Chart : Control
{
    public ChartAreaCollection ChartAreas { get; } = new();
    public SeriesCollection Series { get; } = new();

    public Chart()
    {
        Series.Chart = this;
        DoubleBuffered = true;
    }

    /// <summary>
    /// Unlike the library's Chart, which draws axes, grid, titles and each series by its ChartType,
    /// this paint draws only the first series of the first area as bare columns with labels.
    /// Interval, label Format, Minimum and the other areas and series are ignored, and it draws
    /// nothing when there are no points.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (ChartAreas.Count == 0 || Series.Count == 0 || Series[0].Points.Count == 0) return;
        var axisY = ChartAreas[0].AxisY;
        var points = Series[0].Points;
        // When Maximum is NaN this stub scales to the largest point, while the library works out
        // rounded automatic axis bounds.
        double max = double.IsNaN(axisY.Maximum) ? points.Max(p => p.YValues[0]) : axisY.Maximum;
        const int labelHeight = 16;
        int plotHeight = Height - labelHeight - 4;
        float slot = (float)Width / points.Count;
        using var bar = new SolidBrush(Series[0].Color);
        using var text = new SolidBrush(ChartAreas[0].AxisX.LabelStyle.ForeColor);
        using var font = new Font(Font.FontFamily, 7f);
        var centered = new StringFormat { Alignment = StringAlignment.Center };
        for (int i = 0; i < points.Count; i++)
        {
            float h = max > 0 ? (float)(points[i].YValues[0] / max * plotHeight) : 0;
            e.Graphics.FillRectangle(bar, i * slot + slot * 0.15f, plotHeight - h, slot * 0.7f, h);
            e.Graphics.DrawString(points[i].AxisLabel, font, text, new RectangleF(i * slot, plotHeight + 2, slot, labelHeight), centered);
        }
    }
}
