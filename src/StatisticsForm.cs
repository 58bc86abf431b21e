/*
 * Shows lock-session history in one dark, fixed-size window as summary cards, a column chart and a
 * table. The constructor builds the controls and loads every entry from LockLogger into _allLogs.
 * After that, every change (tab switch, chart toggle, refresh, clear) runs RefreshView, which
 * filters the cached list by the selected tab and hands the same subset to the cards, the chart
 * and the grid. The tab index decides both the time window and the chart's bucket layout, and
 * _showCountChart decides whether buckets hold counts or summed minutes. Export and clear call
 * LockLogger directly, and only the constructor and the refresh button reload the cache.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace KeyShield;

public class StatisticsForm : Form
{
    private TabControl _tabControl;
    private DataGridView _grid;
    private System.Windows.Forms.DataVisualization.Charting.Chart _chart;
    private Label _cardLockCount;
    private Label _cardTotalTime;
    private Label _cardAvgTime;
    private Label _cardFailCount;
    private Button _btnExport;
    private Button _btnClear;
    private Button _btnRefresh;
    private Button _btnClose;
    private Button _btnChartCount;
    private Button _btnChartTime;
    private System.ComponentModel.IContainer? components = null;
    private bool _showCountChart = true;
    /// <summary>
    /// Cache of every loaded entry. It starts as an empty list rather than null, so a refresh
    /// before the first load sees no rows. Filtering never changes it; only a reload replaces it
    /// and only clear empties it.
    /// </summary>
    private System.Collections.Generic.List<LockLogEntry> _allLogs = new();

    public StatisticsForm()
    {
        // InitializeComponent must run first because it creates the components container and sets
        // a default size and title. InitUI then overwrites both, so swapping the two calls would
        // leave the placeholder title and the 800x450 client size.
        InitializeComponent();
        InitUI();
        // The tab is selected while the cache is still empty, so any refresh raised here draws
        // nothing; the explicit RefreshView after loading is what fills the view.
        _tabControl.SelectedIndex = 0;
        _allLogs = LockLogger.Load();
        RefreshView();
    }

    private void InitUI()
    {
        Text = Strings.Stats_Title;
        Size = new Size(860, 680);
        BackColor = Color.FromArgb(28, 28, 28);
        ForeColor = Color.White;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;

        // Tab Control
        _tabControl = new TabControl { Location = new Point(12, 12), Size = new Size(820, 30), Appearance = TabAppearance.FlatButtons };
        // Tab order matters because FilterByTab and UpdateChart both switch on the index: 0 is all
        // time, 1 today, 2 this week, 3 this month and 4 this year.
        string[] tabNames = { Strings.Stats_Tab_All, Strings.Stats_Tab_Daily, Strings.Stats_Tab_Weekly, Strings.Stats_Tab_Monthly, Strings.Stats_Tab_Yearly };
        foreach (var name in tabNames) _tabControl.TabPages.Add(new TabPage(name));
        // Switching tabs only re-filters the cached list and does not reread the log.
        _tabControl.SelectedIndexChanged += (_, __) => RefreshView();

        // 卡片
        var cards = new Panel { Location = new Point(12, 50), Size = new Size(820, 70), BackColor = Color.Transparent };
        // Each card is 195 px wide and placed 205 px after the previous one, leaving 10 px gaps
        // across the 820 px strip. Only each card's value label is kept so it can be updated
        // later.
        _cardLockCount = MakeCard(cards, 0, Strings.Stats_Card_LockCount);
        _cardTotalTime = MakeCard(cards, 205, Strings.Stats_Card_TotalTime);
        _cardAvgTime = MakeCard(cards, 410, Strings.Stats_Card_AvgTime);
        _cardFailCount = MakeCard(cards, 615, Strings.Stats_Card_FailCount);

        // 图表切换按钮
        _btnChartCount = new Button
        {
            Text = Strings.Stats_Chart_Count,
            Location = new Point(12, 128),
            Size = new Size(100, 24),
            BackColor = Color.FromArgb(0, 120, 215),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
        };
        // Each toggle sets the mode, recolours both buttons and then redraws. The initial blue and
        // grey colours here match _showCountChart starting as true.
        _btnChartCount.FlatAppearance.BorderSize = 0;
        _btnChartCount.Click += (_, __) =>
        {
            _showCountChart = true;
            UpdateChartToggleStyle();
            RefreshView();
        };

        _btnChartTime = new Button
        {
            Text = Strings.Stats_Chart_Time,
            Location = new Point(118, 128),
            Size = new Size(100, 24),
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
        };
        _btnChartTime.FlatAppearance.BorderSize = 0;
        _btnChartTime.Click += (_, __) =>
        {
            _showCountChart = false;
            UpdateChartToggleStyle();
            RefreshView();
        };

        // 图表
        _chart = new System.Windows.Forms.DataVisualization.Charting.Chart
        {
            Location = new Point(12, 158),
            Size = new Size(820, 152),
            BackColor = Color.FromArgb(35, 35, 35),
        };
        // The zero minimum and the label format set here are reapplied on every chart
        // update, so the axis always starts at zero even after a previous scale.
        var chartArea = new System.Windows.Forms.DataVisualization.Charting.ChartArea("main")
        {
            BackColor = Color.FromArgb(35, 35, 35),
            AxisX = { LabelStyle = { ForeColor = Color.White }, LineColor = Color.Gray, MajorGrid = { LineColor = Color.FromArgb(60, 60, 60) } },
            AxisY = { LabelStyle = { ForeColor = Color.White, Format = "0.###" }, LineColor = Color.Gray, MajorGrid = { LineColor = Color.FromArgb(60, 60, 60) }, Minimum = 0 },
        };
        _chart.ChartAreas.Add(chartArea);
        // With string X values the series shows the bucket labels rather than numeric X positions.
        var series = new System.Windows.Forms.DataVisualization.Charting.Series("locks") { ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column, Color = Color.FromArgb(0, 120, 215), XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.String };
        _chart.Series.Add(series);

        // 列表
        _grid = new DataGridView
        {
            Location = new Point(12, 320),
            Size = new Size(820, 270),
            BackgroundColor = Color.FromArgb(35, 35, 35),
            ForeColor = Color.White,
            GridColor = Color.FromArgb(60, 60, 60),
            BorderStyle = BorderStyle.None,
            RowHeadersVisible = false,
            ReadOnly = true,
            AllowUserToAddRows = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        _grid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(45, 45, 45);
        _grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
        _grid.DefaultCellStyle.BackColor = Color.FromArgb(35, 35, 35);
        _grid.DefaultCellStyle.ForeColor = Color.White;
        _grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(0, 90, 160);
        // Header visual styles must be off, or the system theme overrides the custom header
        // colours set above.
        _grid.EnableHeadersVisualStyles = false;
        // Column order must match the argument order of Rows.Add in UpdateGrid, because rows are
        // filled by position.
        _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "date", HeaderText = Strings.Stats_Col_Date });
        _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "lockTime", HeaderText = Strings.Stats_Col_LockTime });
        _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "unlockTime", HeaderText = Strings.Stats_Col_UnlockTime });
        _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "duration", HeaderText = Strings.Stats_Col_Duration });
        _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "tryCount", HeaderText = Strings.Stats_Col_TryCount });
        _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "failCount", HeaderText = Strings.Stats_Col_FailCount });
        _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "type", HeaderText = Strings.Stats_Col_Type });

        // 按钮
        _btnExport = MakeButton(Strings.Stats_Btn_Export, Color.FromArgb(60, 60, 60), new Point(12, 600));
        _btnClear = MakeButton(Strings.Stats_Btn_Clear, Color.FromArgb(160, 40, 40), new Point(140, 600));
        _btnClose = MakeButton(Strings.Stats_Btn_Close, Color.FromArgb(0, 120, 215), new Point(724, 600));
        _btnRefresh = new Button
        {
            Text = "🔄",
            Location = new Point(678, 600),
            Size = new Size(40, 32),
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
            Font = new Font("Segoe UI Emoji", 12),
        };
        _btnRefresh.FlatAppearance.BorderSize = 0;
        // Only this button and the constructor reread the log, so sessions recorded after the
        // window opened appear only after a refresh.
        _btnRefresh.Click += (_, __) =>
        {
            _allLogs = LockLogger.Load();
            RefreshView();
        };

        _btnExport.Click += BtnExport_Click;
        _btnClear.Click += BtnClear_Click;
        _btnClose.Click += (_, __) => Close();

        Controls.AddRange(new Control[] { _tabControl, cards, _btnChartCount, _btnChartTime, _chart, _grid, _btnExport, _btnClear, _btnRefresh, _btnClose });
    }

    /// <summary>
    /// Builds one card panel at horizontal offset x inside parent. It returns the large value
    /// label, which starts as "-" until UpdateCards overwrites it; the title label is not kept.
    /// </summary>
    private Label MakeCard(Panel parent, int x, string title)
    {
        var card = new Panel
        {
            Location = new Point(x, 0),
            Size = new Size(195, 65),
            BackColor = Color.FromArgb(40, 40, 40),
        };
        var titleLabel = new Label
        {
            Text = title,
            ForeColor = Color.FromArgb(160, 160, 160),
            Font = new Font("Segoe UI", 8),
            Location = new Point(10, 8),
            AutoSize = true
        };
        var valueLabel = new Label
        {
            Text = "-",
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 16, FontStyle.Bold),
            Location = new Point(10, 28),
            AutoSize = true
        };
        card.Controls.Add(titleLabel);
        card.Controls.Add(valueLabel);
        parent.Controls.Add(card);
        return valueLabel;
    }

    private Button MakeButton(string text, Color backColor, Point location)
    {
        var btn = new Button
        {
            Text = text,
            Location = location,
            Size = new Size(110, 32),
            BackColor = backColor,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand
        };
        btn.FlatAppearance.BorderSize = 0;
        return btn;
    }

    /// <summary>
    /// All three views receive the same filtered list, so cards, chart and grid always describe the
    /// same set of sessions.
    /// </summary>
    private void RefreshView()
    {
        var filtered = FilterByTab(_allLogs);
        UpdateCards(filtered);
        UpdateChart(filtered);
        UpdateGrid(filtered);
    }

    private System.Collections.Generic.List<LockLogEntry> FilterByTab(System.Collections.Generic.List<LockLogEntry> logs)
    {
        // DateTime.Now is read once, so every comparison in one filter uses the same instant.
        var now = DateTime.Now;
        // The week starts on Sunday because DayOfWeek counts Sunday as 0; on a Wednesday the
        // cutoff is three days back at midnight. The month and year filters also compare the year,
        // so the same month of an earlier year is excluded.
        return _tabControl.SelectedIndex switch
        {
            0 => logs, // 总计
            1 => logs.Where(l => l.LockTime.Date == now.Date).ToList(), // 日报
            2 => logs.Where(l => l.LockTime >= now.Date.AddDays(-(int)now.DayOfWeek)).ToList(), // 周报
            3 => logs.Where(l => l.LockTime.Year == now.Year && l.LockTime.Month == now.Month).ToList(), // 月报
            4 => logs.Where(l => l.LockTime.Year == now.Year).ToList(), // 年报
            _ => logs
        };
    }

    private void UpdateCards(System.Collections.Generic.List<LockLogEntry> logs)
    {
        // The average is guarded against division by zero. With no entries both time cards show
        // "00:00" and both counts show 0.
        int totalCount = logs.Count;
        double totalSec = logs.Sum(l => l.Duration.TotalSeconds);
        double avgSec = totalCount > 0 ? totalSec / totalCount : 0;
        int totalFails = logs.Sum(l => l.FailCount);

        _cardLockCount.Text = totalCount.ToString();
        _cardTotalTime.Text = FormatDuration(TimeSpan.FromSeconds(totalSec));
        _cardAvgTime.Text = FormatDuration(TimeSpan.FromSeconds(avgSec));
        _cardFailCount.Text = totalFails.ToString();
    }

    /// <summary>
    /// Blue marks the active chart mode and grey the inactive one.
    /// </summary>
    private void UpdateChartToggleStyle()
    {
        _btnChartCount.BackColor = _showCountChart ? Color.FromArgb(0, 120, 215) : Color.FromArgb(60, 60, 60);
        _btnChartTime.BackColor = !_showCountChart ? Color.FromArgb(0, 120, 215) : Color.FromArgb(60, 60, 60);
    }

    private void UpdateChart(System.Collections.Generic.List<LockLogEntry> logs)
    {
        // Points are cleared and the axis is reset before the empty check, so with no entries the
        // chart shows no columns. IsXValueIndexed places points at consecutive indexes, which
        // spaces the labels evenly.
        _chart.Series["locks"].Points.Clear();
        _chart.Series["locks"].IsXValueIndexed = true;
        _chart.ChartAreas["main"].AxisY.Minimum = 0;
        // Up to three decimals, for the fractional steps the scale below picks for small values:
        // one-second sessions in minutes step by 0.005.
        _chart.ChartAreas["main"].AxisY.LabelStyle.Format = "0.###";

        // Stats_Day_Names must hold seven comma-separated names starting with Sunday to match
        // DayOfWeek indexes, and Stats_Month_Names twelve names starting with January. Fewer
        // entries make the indexing below go out of range.
        string[] dayNames = Strings.Stats_Day_Names.Split(',');
        string[] monthNames = Strings.Stats_Month_Names.Split(',');

        if (!logs.Any()) return;

        System.Collections.Generic.IEnumerable<(string Label, double Value)> data;

        switch (_tabControl.SelectedIndex)
        {
            // Only months that have entries get a column, with no zero-filled gaps. The "yyyy-MM"
            // keys are zero-padded, so string order equals chronological order.
            case 0: // 总计 - 按月聚合
                data = _showCountChart
                    ? logs
                        .GroupBy(l => l.LockTime.ToString("yyyy-MM"))
                        .OrderBy(g => g.Key)
                        .Select(g => (g.Key, (double)g.Count()))
                    : logs
                        .GroupBy(l => l.LockTime.ToString("yyyy-MM"))
                        .OrderBy(g => g.Key)
                        .Select(g => (g.Key, g.Sum(x => x.Duration.TotalMinutes)));
                break;
            // All 24 hours always appear, and hours without sessions get 0, so the x-axis stays
            // fixed. Stats_Hour_Format receives the hour as an int from 0 to 23.
            case 1: // 日报 - 按24小时聚合
                if (_showCountChart)
                {
                    var hourCounts = logs.GroupBy(l => l.LockTime.Hour).ToDictionary(g => g.Key, g => (double)g.Count());
                    data = Enumerable.Range(0, 24).Select(h => (string.Format(Strings.Stats_Hour_Format, h), hourCounts.ContainsKey(h) ? hourCounts[h] : 0d));
                }
                else
                {
                    var hourTimes = logs.GroupBy(l => l.LockTime.Hour).ToDictionary(g => g.Key, g => g.Sum(x => x.Duration.TotalMinutes));
                    data = Enumerable.Range(0, 24).Select(h => (string.Format(Strings.Stats_Hour_Format, h), hourTimes.ContainsKey(h) ? hourTimes[h] : 0d));
                }
                break;
            // Buckets are indexed 0 to 6 by DayOfWeek, so Sunday comes first, matching the
            // Sunday-based week filter.
            case 2: // 周报 - 按周几聚合
                if (_showCountChart)
                {
                    var dayCounts = logs.GroupBy(l => (int)l.LockTime.DayOfWeek).ToDictionary(g => g.Key, g => (double)g.Count());
                    data = Enumerable.Range(0, 7).Select(i => (dayNames[i], dayCounts.ContainsKey(i) ? dayCounts[i] : 0d));
                }
                else
                {
                    var dayTimes = logs.GroupBy(l => (int)l.LockTime.DayOfWeek).ToDictionary(g => g.Key, g => g.Sum(x => x.Duration.TotalMinutes));
                    data = Enumerable.Range(0, 7).Select(i => (dayNames[i], dayTimes.ContainsKey(i) ? dayTimes[i] : 0d));
                }
                break;
            // The bucket count follows the current month's length, for example 31 buckets in a
            // 31-day month. Day numbers start at 1, matching LockTime.Day.
            case 3: // 月报 - 按日期聚合
                {
                    var now = DateTime.Now;
                    int days = DateTime.DaysInMonth(now.Year, now.Month);
                    if (_showCountChart)
                    {
                        var dayCounts = logs.GroupBy(l => l.LockTime.Day).ToDictionary(g => g.Key, g => (double)g.Count());
                        data = Enumerable.Range(1, days).Select(d => (string.Format(Strings.Stats_Day_Format, d), dayCounts.ContainsKey(d) ? dayCounts[d] : 0d));
                    }
                    else
                    {
                        var dayTimes = logs.GroupBy(l => l.LockTime.Day).ToDictionary(g => g.Key, g => g.Sum(x => x.Duration.TotalMinutes));
                        data = Enumerable.Range(1, days).Select(d => (string.Format(Strings.Stats_Day_Format, d), dayTimes.ContainsKey(d) ? dayTimes[d] : 0d));
                    }
                    break;
                }
            // Month numbers 1 to 12 map to monthNames[m - 1].
            case 4: // 年报 - 按月聚合
                if (_showCountChart)
                {
                    var monthCounts = logs.GroupBy(l => l.LockTime.Month).ToDictionary(g => g.Key, g => (double)g.Count());
                    data = Enumerable.Range(1, 12).Select(m => (monthNames[m - 1], monthCounts.ContainsKey(m) ? monthCounts[m] : 0d));
                }
                else
                {
                    var monthTimes = logs.GroupBy(l => l.LockTime.Month).ToDictionary(g => g.Key, g => g.Sum(x => x.Duration.TotalMinutes));
                    data = Enumerable.Range(1, 12).Select(m => (monthNames[m - 1], monthTimes.ContainsKey(m) ? monthTimes[m] : 0d));
                }
                break;
            default:
                data = Enumerable.Empty<(string Label, double Value)>();
                break;
        }

        // Each tuple becomes a DataPoint: AxisLabel supplies the x label and the single Y value
        // holds the count or the minutes.
        foreach (var (label, value) in data)
        {
            var point = new System.Windows.Forms.DataVisualization.Charting.DataPoint();
            point.AxisLabel = label;
            point.YValues = new[] { value };
            _chart.Series["locks"].Points.Add(point);
        }

        _chart.Series["locks"].ToolTip = _showCountChart ? Strings.Stats_Tooltip_Count : Strings.Stats_Tooltip_Time;

        _chart.ChartAreas["main"].AxisY.Minimum = 0;
        if (_chart.Series["locks"].Points.Count > 0)
        {
            // The largest value is rounded up to a 1, 2, 5 or 10 multiple of a power of ten. For
            // maxVal 37: rough is 7.4, magnitude 1 and normalized 7.4, which is above 7, so the
            // interval is 10 and Maximum is ceil(3.7)*10+10 = 50, leaving one spare step. For
            // maxVal 12: rough is 2.4, so the interval is 2 and Maximum is 6*2+2 = 14.
            double maxVal = _chart.Series["locks"].Points.Max(p => p.YValues[0]);
            if (maxVal > 0)
            {
                // 动态计算Y轴刻度：保证至少5条线，且间隔为合理整数
                double targetLines = 5;
                double rough = maxVal / targetLines;
                double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
                double normalized = rough / magnitude;
                double niceInterval;
                if (normalized <= 1.5) niceInterval = 1 * magnitude;
                else if (normalized <= 3) niceInterval = 2 * magnitude;
                else if (normalized <= 7) niceInterval = 5 * magnitude;
                else niceInterval = 10 * magnitude;

                _chart.ChartAreas["main"].AxisY.Interval = niceInterval;
                _chart.ChartAreas["main"].AxisY.Maximum = Math.Ceiling(maxVal / niceInterval) * niceInterval + niceInterval;
            }
            else
            {
                // This branch runs when every bucket is zero, for example minutes mode where all
                // durations round to nothing. A fixed 0 to 5 scale with step 1 is used because
                // Log10 of zero has no usable magnitude.
                _chart.ChartAreas["main"].AxisY.Maximum = 5;
                _chart.ChartAreas["main"].AxisY.Interval = 1;
            }
        }
        // The axis title follows the mode, so a count scale is never labelled as minutes.
        _chart.ChartAreas["main"].AxisY.Title = _showCountChart ? Strings.Stats_Chart_Unit_Count : Strings.Stats_Chart_Unit_Min;
        _chart.ChartAreas["main"].AxisY.TitleForeColor = Color.FromArgb(160, 160, 160);
    }

    /// <summary>
    /// Rows are rebuilt from scratch on each refresh, newest lock first. The date column comes from
    /// LockTime only, and the unlock column shows time of day alone.
    /// </summary>
    private void UpdateGrid(System.Collections.Generic.List<LockLogEntry> logs)
    {
        _grid.Rows.Clear();
        foreach (var l in logs.OrderByDescending(l => l.LockTime))
        {
            _grid.Rows.Add(
                l.LockTime.ToString("yyyy-MM-dd"),
                l.LockTime.ToString("HH:mm:ss"),
                l.UnlockTime.ToString("HH:mm:ss"),
                FormatDuration(l.Duration),
                l.TryCount,
                l.FailCount,
                l.IsAuto ? Strings.Stats_Type_Auto : Strings.Stats_Type_Manual
            );
        }
    }

    /// <summary>
    /// Hours come from TotalHours, so they do not wrap at 24: 26.5 hours prints "26:30:00" and 3725
    /// s prints "01:02:05". Under an hour only minutes and seconds are shown, so 125 s prints
    /// "02:05"; fractions of a second are dropped.
    /// </summary>
    private static string FormatDuration(TimeSpan ts)
    {
        if (ts.TotalHours >= 1)
            return $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
        return $"{ts.Minutes:D2}:{ts.Seconds:D2}";
    }

    /// <summary>
    /// Only the chosen path is passed to LockLogger, so the file content does not depend on the
    /// current tab or chart mode. The suggested name carries today's date as yyyyMMdd, and
    /// cancelling the dialog does nothing.
    /// </summary>
    private void BtnExport_Click(object? sender, EventArgs e)
    {
        using var d = new SaveFileDialog();
        d.Filter = "CSV|*.csv";
        d.FileName = $"KeyShield_Log_{DateTime.Now:yyyyMMdd}.csv";
        if (d.ShowDialog() == DialogResult.OK)
        {
            LockLogger.Export(d.FileName);
            ShowInfo(Strings.Stats_Msg_ExportDone);
        }
    }

    /// <summary>
    /// Returns true only when OK is clicked or Enter accepts the dialog. Cancel, Escape or closing
    /// the window all give Cancel and return false. The buttons' DialogResult values close the
    /// modal dialog, which is centred on this form because it is passed as the owner.
    /// </summary>
    private bool ShowConfirm(string message)
    {
        using var dlg = new Form
        {
            Text = Strings.Stats_Title,
            Size = new Size(340, 150),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            BackColor = Color.FromArgb(28, 28, 28),
            ForeColor = Color.White,
            MaximizeBox = false,
            MinimizeBox = false,
        };
        var label = new Label
        {
            Text = message,
            ForeColor = Color.White,
            Location = new Point(20, 20),
            Size = new Size(300, 40),
            TextAlign = ContentAlignment.MiddleLeft,
        };
        var okBtn = new Button
        {
            Text = Strings.Common_OK,
            Location = new Point(130, 72),
            Size = new Size(80, 28),
            BackColor = Color.FromArgb(0, 120, 215),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.OK,
        };
        okBtn.FlatAppearance.BorderSize = 0;
        var cancelBtn = new Button
        {
            Text = Strings.Common_Cancel,
            Location = new Point(222, 72),
            Size = new Size(80, 28),
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.Cancel,
        };
        cancelBtn.FlatAppearance.BorderSize = 0;
        dlg.Controls.AddRange(new Control[] { label, okBtn, cancelBtn });
        dlg.AcceptButton = okBtn;
        dlg.CancelButton = cancelBtn;
        return dlg.ShowDialog(this) == DialogResult.OK;
    }

    /// <summary>
    /// Nothing happens unless the user confirms. The log is then cleared through LockLogger and the
    /// cache is emptied, so the redraw shows an empty view without reloading.
    /// </summary>
    private void BtnClear_Click(object? sender, EventArgs e)
    {
        if (!ShowConfirm(Strings.Stats_Msg_ClearConfirm)) return;
        LockLogger.Clear();
        _allLogs.Clear();
        RefreshView();
        ShowInfo(Strings.Stats_Msg_ClearDone);
    }

    private void ShowInfo(string msg)
    {
        MessageBox.Show(msg, Strings.Stats_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Frees the container created in InitializeComponent; base.Dispose disposes the controls added
    /// to the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the container that Dispose frees. The size and title set here are placeholders that
    /// InitUI replaces.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(800, 450);
        Text = "StatisticsForm";
    }
}
