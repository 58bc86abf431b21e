/*
 * The statistics window over the lock log, and the input rules of the auto-lock time and key
 * alarm dialogs.
 */
using System.IO;

namespace KeyShield.Tests;

public class FormTests : UiTest
{
    [Fact]
    public void Statistics_ShowsTheLoggedSessions_ExportsAndClearsTheLog()
    {
        // Two sessions today: an automatic one at 9:00 lasting 10 minutes with no failures, and a
        // manual one at 10:00 lasting 5 minutes with 2 failed tries out of 3.
        var morning = DateTime.Today.AddHours(9);
        LockLogger.Save(new LockLogEntry { LockTime = morning, UnlockTime = morning.AddMinutes(10), IsAuto = true, TryCount = 1 });
        LockLogger.Save(new LockLogEntry { LockTime = morning.AddHours(1), UnlockTime = morning.AddHours(1).AddMinutes(5), TryCount = 3, FailCount = 2 });

        using var stats = new StatisticsForm();
        stats.Show();
        // The cards sum the log. 10 + 5 minutes give 15:00 in total, 15:00 / 2 gives the 07:30
        // average, and the failures add up to 0 + 2.
        Assert.Equal(new[] { "2", "15:00", "07:30", "2" },
            new[] { "_cardLockCount", "_cardTotalTime", "_cardAvgTime", "_cardFailCount" }.Select(c => Field<Label>(stats, c).Text));
        var grid = All<DataGridView>(stats).Single();
        // The later, manual session comes first, so the grid lists rows newest first.
        Assert.Equal(
            new[] { Strings.Stats_Type_Manual, Strings.Stats_Type_Auto },
            grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["type"].Value));
        var chart = Field<System.Windows.Forms.DataVisualization.Charting.Chart>(stats, "_chart");
        // The default view has one column per day, and both sessions fall on today.
        Assert.Equal(new[] { 2d }, chart.Series["locks"].Points.Select(p => p.YValues[0]));
        var axisY = chart.ChartAreas["main"].AxisY;
        // Rebuilds the Y-axis tick labels from 0 to Maximum in steps of Interval with the axis
        // label format. A format too coarse for the interval, such as whole numbers over half
        // steps, would print neighbouring ticks alike and fail the Distinct check.
        var ticks = Enumerable.Range(0, (int)Math.Round(axisY.Maximum / axisY.Interval) + 1)
            .Select(i => (i * axisY.Interval).ToString(axisY.LabelStyle.Format)).ToList();
        Assert.Equal(ticks.Distinct(), ticks);

        // The time view has one column per hour of the day. Column 9 holds 10, matching the 10
        // minutes of the 9:00 session rather than its count of 1.
        ButtonOf(stats, Strings.Stats_Chart_Time).PerformClick();
        Field<TabControl>(stats, "_tabControl").SelectedIndex = 1;
        Assert.Equal(24, chart.Series["locks"].Points.Count);
        Assert.Equal(10d, chart.Series["locks"].Points[9].YValues[0]);

        // A fresh name in the temp folder, so no earlier export is read back.
        var exported = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        WithDialogs(() => ButtonOf(stats, Strings.Stats_Btn_Export).PerformClick(), save =>
        {
            // In the save dialog, the file name box is the combo box that already holds a .csv
            // name. The last step closes the message shown after saving.
            All<ComboBox>(save).Single(c => c.Text.EndsWith(".csv")).Text = exported;
            ((Button)save.AcceptButton).PerformClick();
        }, done => done.Close());
        // A header line and one line per logged session.
        Assert.Equal(3, File.ReadAllLines(exported).Length);

        // Clearing asks for confirmation first and then shows a message, which the last step
        // closes.
        WithDialogs(() => ButtonOf(stats, Strings.Stats_Btn_Clear).PerformClick(),
            confirm => ButtonOf(confirm, Strings.Common_OK).PerformClick(),
            done => done.Close());
        // The log, the grid and the cards all empty together.
        Assert.Empty(LockLogger.Load());
        Assert.Equal(0, grid.Rows.Count);
        Assert.Equal("0", Field<Label>(stats, "_cardLockCount").Text);
    }

    [Fact]
    public void AutoLockTime_IsClampedTo5To86400_AndTheMessageSaysSo()
    {
        // The constructor clamps the time at once, before the form is shown: 100000 becomes the
        // upper bound 86400.
        using var form = new AutoLockCustomForm(100000);
        Assert.Equal(86400, form.Seconds);
        form.Show();
        var minutes = Field<NumericUpDown>(form, "nudMinutes");
        var seconds = Field<NumericUpDown>(form, "nudSeconds");

        // 0 minutes and 2 seconds make 2 s, which is below the lower bound. OK raises it to 5 and
        // sets the adjusted message.
        minutes.Value = 0;
        seconds.Value = 2;
        ButtonOf(form, Strings.Common_OK).PerformClick();
        Assert.Equal(5, form.Seconds);
        Assert.Equal(Strings.Msg_AutoLockAdjusted, form.ResultMessage);

        // 1 minute and 30 seconds is in range and is kept as 90, with the set message giving the
        // time in minutes and seconds.
        minutes.Value = 1;
        seconds.Value = 30;
        ButtonOf(form, Strings.Common_OK).PerformClick();
        Assert.Equal(90, form.Seconds);
        Assert.Equal(string.Format(Strings.Msg_AutoLockSet, "1분 30초"), form.ResultMessage);
    }

    [Fact]
    public void KeyAlarmInput_RefusesAZeroTotal_AndDeleteGivesZeroSeconds()
    {
        // With no time set, OK shows a warning and leaves the form open without an OK result.
        using var form = new SecondInputForm(Keys.F5, 0);
        form.Show();
        WithDialogs(() => ButtonOf(form, Strings.Common_OK).PerformClick(), warning => warning.Close());
        Assert.True(form.Visible);
        Assert.NotEqual(DialogResult.OK, form.DialogResult);

        // For a key that already has 90 seconds, the delete button closes with OK and 0 seconds,
        // so a deletion reaches the caller as an OK with zero seconds.
        using var existing = new SecondInputForm(Keys.F5, 90);
        existing.Show();
        ButtonOf(existing, Strings.KeyAlarm_DeleteAlarm).PerformClick();
        Assert.Equal(DialogResult.OK, existing.DialogResult);
        Assert.Equal(0, existing.Seconds);
    }
}
