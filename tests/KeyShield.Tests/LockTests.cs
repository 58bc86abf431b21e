/*
 * The tray program's own jobs: start and exit, the password lock with its hooks and log row, the
 * password change and its rules, and the about window.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace KeyShield.Tests;

public class LockTests : UiTest
{
    /// <summary>
    /// Windows mouse message ids for a left button press and a wheel turn, fed to the mouse hook
    /// below.
    /// </summary>
    private const int WM_LBUTTONDOWN = 0x0201, WM_MOUSEWHEEL = 0x020A;

    [Fact]
    public void StartsInTheTray_AndExitRemovesHooksAndIcon()
    {
        // Start builds the program without running its message loop. The hooks must be installed
        // and the icon shown right away.
        var program = Start();
        var tray = Field<NotifyIcon>(program, "_tray");
        Assert.True(tray.Visible);
        Assert.Equal(Strings.App_Title, tray.Text);
        Assert.NotEqual(IntPtr.Zero, program.KeyboardHook);
        Assert.NotEqual(IntPtr.Zero, program.MouseHook);
        // The tray menu's order. The empty text is the separator before Exit, and UiTest.Exit
        // relies on Exit being the last item.
        Assert.Equal(
            new[] { Strings.Menu_Lock, Strings.Menu_AutoLock, Strings.Menu_KeyAlarm, Strings.Menu_ProcessManager,
                    Strings.Menu_ChangePassword, Strings.Menu_Statistics, Strings.Menu_About, "", Strings.Menu_Exit },
            program.TrayMenu.Items.Cast<ToolStripItem>().Select(i => i.Text));

        Exit(program);

        Assert.Equal(IntPtr.Zero, program.KeyboardHook);
        Assert.Equal(IntPtr.Zero, program.MouseHook);
        Assert.False(tray.Visible);
    }

    [Fact]
    public void MenuLock_RefusesWrongPassword_UnlocksWithRightOne_AndLogsOneRow()
    {
        var program = Start();
        // Locking from the menu shows the overlay, disables every tray item and sets
        // DisableTaskMgr to 1 in the current user's policy key.
        MenuItem(program, Strings.Menu_Lock).PerformClick();
        var overlay = program.Overlay;
        Assert.NotNull(overlay);
        Assert.True(overlay.Visible);
        Assert.All(program.TrayMenu.Items.Cast<ToolStripItem>(), i => Assert.False(i.Enabled));
        using (var policy = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\System"))
            Assert.Equal(1, policy.GetValue("DisableTaskMgr"));

        // A wrong password keeps the same overlay open and shows the wrong-password message on it.
        TypePassword(overlay, "wrong");
        Assert.Same(overlay, program.Overlay);
        Assert.Contains(All<Label>(overlay), l => l.Text == Strings.Msg_WrongPassword);

        // The default password is PW, and the comparison ignores case: other tests unlock with pw.
        TypePassword(overlay, "PW");
        // Unlocking disposes the overlay, re-enables the menu, removes the policy value and logs
        // one manual row with two tries, one of them failed.
        Assert.Null(program.Overlay);
        Assert.True(overlay.IsDisposed);
        Assert.All(program.TrayMenu.Items.Cast<ToolStripItem>(), i => Assert.True(i.Enabled));
        using (var policy = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\System"))
            Assert.Null(policy.GetValue("DisableTaskMgr"));
        var row = Assert.Single(LockLogger.Load());
        Assert.Equal((2, 1, false), (row.TryCount, row.FailCount, row.IsAuto));
    }

    [Fact]
    public void Unlock_RestoresTheTaskManagerPolicy_WhenTheWindowsKeyPolicyCannotBeWritten()
    {
        // Mono keeps each registry key as a folder; a file in the Explorer key's place makes its
        // write fail, as a denied key does on Windows.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer", false);
        var explorer = Path.Combine(Environment.GetEnvironmentVariable("HOME"),
            ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/policies/explorer");
        Directory.CreateDirectory(Path.GetDirectoryName(explorer));
        File.WriteAllText(explorer, "");
        try
        {
            var program = Start();
            // The unlock must still remove DisableTaskMgr even though writing the Explorer policy
            // fails, so a failure on one policy must not stop the other from being restored.
            program.Lock(false);
            TypePassword(program.Overlay, "pw");
        }
        finally { File.Delete(explorer); }
        using var policy = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\System");
        Assert.Null(policy.GetValue("DisableTaskMgr"));
    }

    [Fact]
    public void LockLog_ReadsBackTheRowsOfACultureWithAnotherTimeSeparator()
    {
        var program = Start();
        var culture = Thread.CurrentThread.CurrentCulture;
        // The lock and unlock are logged under fi-FI, and the culture is put back in finally
        // before Load runs. The row must therefore parse under a culture other than the one that
        // wrote it.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
        try
        {
            program.Lock(false);
            TypePassword(program.Overlay, "pw");
        }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
        Assert.Single(LockLogger.Load());
    }

    [Fact]
    public void Hooks_WhileLocked_SwallowSystemCombinationsAndClicksOutsideTheOverlay()
    {
        var program = Start();
        // Hook procs return 1 to swallow an event and zero to pass it on. While unlocked, the
        // Windows key passes.
        Assert.Equal(IntPtr.Zero, Key(program, Keys.LWin));
        program.Lock(false);
        var inside = program.Overlay.Bounds.Location + new Size(5, 5);

        Assert.Equal((IntPtr)1, Key(program, Keys.LWin));
        // Alt+Tab and Alt+F4 arrive as WM_SYSKEYDOWN with the Alt flag set.
        Assert.Equal((IntPtr)1, Key(program, Keys.Tab, Form1.WM_SYSKEYDOWN, Form1.LLKHF_ALTDOWN));
        Assert.Equal((IntPtr)1, Key(program, Keys.F4, Form1.WM_SYSKEYDOWN, Form1.LLKHF_ALTDOWN));
        // Escape alone passes, but after a Control press it is swallowed, so the hook tracks
        // Control across calls. 0x0101 is WM_KEYUP and releases Control, after which plain keys
        // pass again.
        Assert.Equal(IntPtr.Zero, Key(program, Keys.Escape));
        Key(program, Keys.LControlKey);
        Assert.Equal((IntPtr)1, Key(program, Keys.Escape));
        Key(program, Keys.LControlKey, 0x0101);
        Assert.Equal(IntPtr.Zero, Key(program, Keys.A));

        // The test relies on (1, 1) lying outside the overlay. Clicks and wheel turns there are
        // swallowed, moves pass, and a click 5 px inside the overlay's corner passes.
        Assert.Equal((IntPtr)1, Mouse(program, WM_LBUTTONDOWN, new Point(1, 1)));
        Assert.Equal((IntPtr)1, Mouse(program, WM_MOUSEWHEEL, new Point(1, 1)));
        Assert.Equal(IntPtr.Zero, Mouse(program, Form1.WM_MOUSEMOVE, new Point(1, 1)));
        Assert.Equal(IntPtr.Zero, Mouse(program, WM_LBUTTONDOWN, inside));

        // After unlocking, the same key and click pass again.
        TypePassword(program.Overlay, "pw");
        Assert.Equal(IntPtr.Zero, Key(program, Keys.LWin));
        Assert.Equal(IntPtr.Zero, Mouse(program, WM_LBUTTONDOWN, new Point(1, 1)));
    }

    [Fact]
    public void Lock_ClearsATypedPasswordLeftUntouchedFor30Seconds()
    {
        var program = Start();
        program.Lock(false);
        // The overlay's only text box is its password box.
        var box = All<TextBox>(program.Overlay).Single();
        box.Text = "pw";
        // A tick with recent input keeps the typed text.
        program.OnTick();
        Assert.Equal("pw", box.Text);

        // Moving the last input 31 s back passes the 30-second limit, so the next tick clears the
        // box and shows a timeout popup.
        typeof(LockOverlayForm).GetProperty(nameof(LockOverlayForm.LastInputTimeUtc))
            .SetValue(program.Overlay, DateTime.UtcNow.AddSeconds(-31));
        program.OnTick();
        Assert.Equal("", box.Text);
        Assert.Contains(Application.OpenForms.OfType<CustomPopupForm>(),
            p => All<Label>(p).Single().Text == Strings.Msg_InputClearedTimeout);
        // Unlocks before the test ends.
        TypePassword(program.Overlay, "pw");
    }

    [Fact]
    public void PasswordChange_RefusesEachBrokenRule()
    {
        var program = Start();
        // Each case breaks one rule. The current password must match, and PW and pw both do. The
        // new one needs 4 to 20 characters, letters and digits only, and both entries must agree.
        // Null means no rule is broken, and 20 characters are still allowed.
        Assert.Equal(Strings.Err_CurrentPasswordWrong, program.ValidatePasswordChange("nope", "abcd1", "abcd1"));
        Assert.Equal(string.Format(Strings.Err_NewPasswordTooShort, 4), program.ValidatePasswordChange("PW", "abc", "abc"));
        Assert.Equal(Strings.Msg_PasswordTooLong, program.ValidatePasswordChange("pw", new string('a', 21), new string('a', 21)));
        Assert.Equal(Strings.Pw_Warn_AlphaNumericOnly, program.ValidatePasswordChange("pw", "abc de", "abc de"));
        Assert.Equal(Strings.Err_PasswordMismatch, program.ValidatePasswordChange("pw", "abcd1", "abcd2"));
        Assert.Null(program.ValidatePasswordChange("pw", new string('a', 20), new string('a', 20)));
    }

    [Fact]
    public void ChangedPassword_IsKeptAcrossRestart_AndUsedByTheNextLock()
    {
        var program = Start();
        // The dialog's boxes are, in order, the current password, the new one and its
        // confirmation.
        WithDialogs(() => MenuItem(program, Strings.Menu_ChangePassword).PerformClick(), dialog =>
        {
            var boxes = All<TextBox>(dialog).ToList();
            boxes[0].Text = "PW";
            boxes[1].Text = "Secret12";
            boxes[2].Text = "Secret12";
            ButtonOf(dialog, Strings.Common_OK).PerformClick();
        });
        // Exiting and starting again makes the new program read the password back from the
        // registry.
        Exit(program);

        var restarted = Start();
        restarted.Lock(false);
        var overlay = restarted.Overlay;
        // The old default no longer unlocks, and the new password does, even typed in another
        // case.
        TypePassword(overlay, "PW");
        Assert.NotNull(restarted.Overlay);
        TypePassword(overlay, "SECRET12");
        Assert.Null(restarted.Overlay);
    }

    [Fact]
    public void UnreadableStoredPassword_FallsBackToTheDefault()
    {
        // A stored value that is not in the program's protected form cannot be read back. Startup
        // shows a popup saying the password was reset to PW, and PW then unlocks.
        using (var settings = Registry.CurrentUser.CreateSubKey(@"Software\KeyShield"))
            settings.SetValue("Password", "not a protected value");
        var program = Start();
        Assert.Contains(Application.OpenForms.OfType<CustomPopupForm>(),
            p => All<Label>(p).Single().Text == string.Format(Strings.Msg_PasswordDecryptFailedReset, "PW"));
        program.Lock(false);
        TypePassword(program.Overlay, "PW");
        Assert.Null(program.Overlay);
    }

    [Fact]
    public void MenuAbout_OpensTheAboutWindow()
    {
        var program = Start();
        // The About item opens a modeless window, which is then found among the open forms.
        MenuItem(program, Strings.Menu_About).PerformClick();
        var about = Application.OpenForms.OfType<AboutForm>().Single();
        Assert.Equal(Strings.About_Title, about.Text);
        Assert.Contains(All<Label>(about), l => l.Text == Strings.About_AppName);
        about.Close();
    }
}
