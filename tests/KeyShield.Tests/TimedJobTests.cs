/*
 * The jobs that run by themselves while KeyShield runs: auto-lock after idle time, key alarm
 * countdowns, and ending blocked processes.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace KeyShield.Tests;

public class TimedJobTests : UiTest
{
    [Fact]
    public void AutoLock_LocksAfterIdleTime_AndLogsTheSessionAsAutomatic()
    {
        var program = Start();
        // With auto-lock on at its default time, 299 idle seconds leave the program unlocked and
        // 301 lock it, so the default limit lies between them.
        MenuItem(program, Strings.Menu_AutoLock_Enable).PerformClick();
        program.LastInputUtc = DateTime.UtcNow.AddSeconds(-299);
        program.OnTick();
        Assert.Null(program.Overlay);

        program.LastInputUtc = DateTime.UtcNow.AddSeconds(-301);
        program.OnTick();
        Assert.NotNull(program.Overlay);
        TypePassword(program.Overlay, "pw");
        // The row from an idle lock is marked automatic.
        Assert.True(Assert.Single(LockLogger.Load()).IsAuto);
        // The tick right after unlocking must not lock again, even though the idle time set above
        // is stale.
        program.OnTick();
        Assert.Null(program.Overlay);
    }

    [Fact]
    public void AutoLock_KeepsTheSetTimeAcrossRestart_AndNeverLocksWhenOffOrWithInput()
    {
        var program = Start();
        MenuItem(program, Strings.Menu_AutoLock_Enable).PerformClick();
        // The custom dialog's boxes are told apart by their maxima, 1440 for minutes and 59 for
        // seconds. 0 min 7 s sets a 7-second limit.
        WithDialogs(() => MenuItem(program, Strings.Menu_AutoLock_Custom).PerformClick(), dialog =>
        {
            var boxes = All<NumericUpDown>(dialog).ToList();
            boxes.Single(b => b.Maximum == 1440).Value = 0;
            boxes.Single(b => b.Maximum == 59).Value = 7;
            ButtonOf(dialog, Strings.Common_OK).PerformClick();
        });
        Exit(program);

        // After the restart auto-lock is still on with 7 s. A key press through the hook counts as
        // input, so the 8 s of idle before it no longer lock.
        var restarted = Start();
        restarted.LastInputUtc = DateTime.UtcNow.AddSeconds(-8);
        Key(restarted, Keys.A);
        restarted.OnTick();
        Assert.Null(restarted.Overlay);

        // The enable item toggles. This click turns auto-lock off, so an hour of idle does
        // nothing.
        MenuItem(restarted, Strings.Menu_AutoLock_Enable).PerformClick();
        restarted.LastInputUtc = DateTime.UtcNow.AddHours(-1);
        restarted.OnTick();
        Assert.Null(restarted.Overlay);

        // Turned on again, 8 s of idle passes the 7 s kept from before the restart and locks.
        MenuItem(restarted, Strings.Menu_AutoLock_Enable).PerformClick();
        restarted.LastInputUtc = DateTime.UtcNow.AddSeconds(-8);
        restarted.OnTick();
        Assert.NotNull(restarted.Overlay);
        TypePassword(restarted.Overlay, "pw");
    }

    /// <summary>Sets an alarm for key through the menu's dialogs, as a user does.</summary>
    private static void SetAlarm(Form1 program, Keys key, int seconds, bool enabled = true)
        => WithDialogs(() => MenuItem(program, Strings.Menu_KeyAlarm).PerformClick(),
            alarms => All<Button>(alarms).First(b => Equals(b.Tag, key)).PerformClick(),
            input =>
            {
                // The seconds box is the only one with a maximum of 59999.
                All<NumericUpDown>(input).Single(b => b.Maximum == 59999).Value = seconds;
                All<CheckBox>(input).Single(c => c.Text == Strings.KeyAlarm_Enabled).Checked = enabled;
                All<RadioButton>(input).Single(r => r.Text == Strings.KeyAlarm_Mute).Checked = true;
                ButtonOf(input, Strings.Common_OK).PerformClick();
                // OK on the input dialog returns to the alarm list, which is still modal. Its OK
                // is queued with BeginInvoke so it runs after this step returns and the input
                // dialog's modal loop has ended.
                var alarms = Application.OpenForms.OfType<KeyAlarmForm>().Single();
                alarms.BeginInvoke(new Action(ButtonOf(alarms, Strings.Common_OK).PerformClick));
            });

    [Fact]
    public void KeyAlarm_SetInTheDialogs_CountsDownOnItsKey_AndFiresWhenDue()
    {
        var program = Start();
        // The alarm is saved and must survive a restart.
        SetAlarm(program, Keys.F5, 10);
        Exit(program);

        var restarted = Start();
        // Pressing F5 starts the 10 s countdown. After 0.7 s of pumping, its deadline is 8 to 10 s
        // ahead and the progress popup shows a label starting with the key name.
        Key(restarted, Keys.F5);
        UiTest.Pump(700);
        Assert.InRange((restarted.AlarmDeadlines[Keys.F5] - DateTime.Now).TotalSeconds, 8, 10);
        Assert.True(restarted.ProgressForm.Visible);
        Assert.Contains(All<Label>(restarted.ProgressForm), l => l.Text.StartsWith("F5  -  00:"));

        // A deadline already past fires on the next tick. It is removed, a dark red popup names
        // the key, and the progress popup hides during the next pump.
        restarted.AlarmDeadlines[Keys.F5] = DateTime.Now.AddSeconds(-1);
        restarted.OnTick();
        Assert.Empty(restarted.AlarmDeadlines);
        Assert.Contains(Application.OpenForms.OfType<CustomPopupForm>(), p => p.BackColor == Color.DarkRed
            && All<Label>(p).Single().Text == string.Format(Strings.Msg_KeyAlarmFired, "F5"));
        UiTest.Pump(700);
        Assert.False(restarted.ProgressForm.Visible);
    }

    [Fact]
    public void KeyAlarm_ProgressPopupClosedWhileCounting_ShowsItselfNoMore()
    {
        var program = Start();
        SetAlarm(program, Keys.F5, 10);
        Key(program, Keys.F5);
        UiTest.Pump(700);
        // A tick that still came after the close would show the disposed form and throw here.
        program.ProgressForm.Close();
        UiTest.Pump(1200);
    }

    [Fact]
    public void KeyAlarm_StartsNothing_WhenDisabled_MasterOff_OrLocked()
    {
        var program = Start();
        // F6's alarm is saved disabled, so its key starts nothing.
        SetAlarm(program, Keys.F6, 10, enabled: false);
        SetAlarm(program, Keys.F7, 10);
        Key(program, Keys.F6);
        UiTest.Pump(50);
        Assert.Empty(program.AlarmDeadlines);

        // While locked, even an enabled key starts no countdown.
        program.Lock(false);
        Key(program, Keys.F7);
        UiTest.Pump(50);
        Assert.Empty(program.AlarmDeadlines);
        TypePassword(program.Overlay, "pw");

        WithDialogs(() => MenuItem(program, Strings.Menu_KeyAlarm).PerformClick(), alarms =>
        {
            // The ON button turns the master switch off. Saving the list must leave keys inert and
            // the popup position at BottomRight.
            ButtonOf(alarms, "ON").PerformClick();
            ButtonOf(alarms, Strings.Common_OK).PerformClick();
        });
        Key(program, Keys.F7);
        UiTest.Pump(50);
        Assert.Empty(program.AlarmDeadlines);
        Assert.Equal("BottomRight", Field<string>(program, "_popupPos"));
    }

    [Fact]
    public void ProcessBlocking_EndsListedProcesses_AndLeavesOthersRunning()
    {
        // A copy of sleep under a name of its own, so that no other sleep on the machine is listed.
        var blocked = Path.Combine(Path.GetTempPath(), "ksblocktest");
        File.Copy("/bin/sleep", blocked, true);
        using var listed = Process.Start(blocked, "60");
        // The same program under its usual name, which is not listed and must keep running.
        using var unlisted = Process.Start("sleep", "60");
        try
        {
            var program = Start();
            WithDialogs(() => MenuItem(program, Strings.Menu_ProcessManager).PerformClick(), dialog =>
            {
                // The first list box holds running process names. The copy is picked by name,
                // added to the block list and saved.
                var running = All<ListBox>(dialog).First();
                running.SelectedItem = "ksblocktest";
                ButtonOf(dialog, Strings.ProcessMgr_AddBtn).PerformClick();
                ButtonOf(dialog, Strings.ProcessMgr_SaveBtn).PerformClick();
            });
            // Gives the blocking check 2.5 s to find and end the listed copy.
            UiTest.Pump(2500);
            Assert.True(listed.WaitForExit(500));
            Assert.False(unlisted.HasExited);
        }
        finally
        {
            // The unlisted sleep is ended here so it does not outlive the test.
            if (!unlisted.HasExited) unlisted.Kill();
        }
    }
}
