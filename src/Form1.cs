/*
 * The tray program itself, with no visible main window. It reads the per-user settings, puts the
 * menu behind a tray icon, installs low-level keyboard and mouse hooks and joins every part: the
 * password lock with its overlay and log row, auto-lock after idle time, key alarm countdowns
 * with their progress popup, blocked process ending, password change, statistics and about. The
 * hook procedures only stamp the last input time, decide what a lock swallows and hand key downs
 * to the UI thread through BeginInvoke; a one-second timer drives auto-lock, the password input
 * timeout and due alarms, and a two-second timer ends blocked processes.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace KeyShield;

/// <summary>
/// Hidden main form. It owns the settings, tray menu, timers and hooks until it closes, and its
/// window handle is where the hook callbacks queue work with BeginInvoke.
/// </summary>
public class Form1 : Form
{
    // ── Win32 ───────────────────────────────────────────────────────────────
    private const int WH_KEYBOARD_LL = 13;
    /// <summary>
    /// The low-level hook ids are 13 for the keyboard and 14 for the mouse.
    /// </summary>
    private const int WH_MOUSE_LL = 14;
    /// <summary>
    /// Keys pressed while Alt is held arrive as WM_SYSKEYDOWN, so the keyboard hook treats both
    /// messages as a key down.
    /// </summary>
    internal const int WM_KEYDOWN = 0x0100;
    internal const int WM_SYSKEYDOWN = 0x0104;
    internal const int WM_MOUSEMOVE = 0x0200;
    /// <summary>
    /// The bit in KBDLLHOOKSTRUCT.flags that is set while Alt is held, so Alt combinations are
    /// detected without tracking the Alt key.
    /// </summary>
    internal const int LLKHF_ALTDOWN = 0x20;

    /// <summary>
    /// Shared by both hooks. Returning nonzero without calling CallNextHookEx swallows the event.
    /// </summary>
    internal delegate IntPtr LowLevelProc(int nCode, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Field order mirrors the Win32 structure that Marshal.PtrToStructure reads from the hook's
    /// lParam, so it must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KBDLLHOOKSTRUCT { public uint vkCode, scanCode, flags, time; public IntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MSLLHOOKSTRUCT { public Point pt; public uint mouseData, flags, time; public IntPtr dwExtraInfo; }

    /// <summary>
    /// SetLastError lets InstallHooks read the failure code through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    // ── 설정 ─────────────────────────────────────────────────────────────────
    private const string SettingsKey = @"Software\KeyShield";
    /// <summary>
    /// ResetPassword stores this lower-cased but shows it in its message as written here.
    /// </summary>
    private const string DefaultPassword = "PW";
    /// <summary>
    /// Together with MaxPasswordLength, these are inclusive bounds checked by
    /// ValidatePasswordChange: 4 to 20 characters.
    /// </summary>
    private const int MinPasswordLength = 4;
    private const int MaxPasswordLength = 20;
    /// <summary>
    /// Seconds without typing on the overlay, after which OnTick clears a partly typed password.
    /// </summary>
    private const int PasswordInputTimeoutSeconds = 30;
    /// <summary>
    /// Created once and shared by LoadSettings and SaveSettings to turn the alarm list into the
    /// KeyAlarms registry string and back.
    /// </summary>
    private static readonly XmlSerializer AlarmSerializer = new(typeof(List<KeyAlarmEntry>));

    /// <summary>
    /// Held lower-cased in memory; only the registry copy is encrypted.
    /// </summary>
    private string _password;
    private bool _autoLockEnabled;
    /// <summary>
    /// Idle seconds before OnTick locks; 300 when nothing is stored.
    /// </summary>
    private int _autoLockSeconds;
    private bool _keyAlarmEnabled;
    /// <summary>
    /// Position name handed to ProgressForm; "BottomRight" when nothing is stored.
    /// </summary>
    private string _popupPos;
    private List<KeyAlarmEntry> _alarms;
    /// <summary>
    /// Compared without regard to case against Process.ProcessName, which carries no ".exe"
    /// extension.
    /// </summary>
    private List<string> _blockedProcesses;

    // ── 구성 요소 ───────────────────────────────────────────────────────────
    internal readonly ContextMenuStrip TrayMenu;
    private readonly NotifyIcon _tray;
    /// <summary>
    /// Ticks on the UI thread, so OnTick works on the same state as the menu handlers without
    /// locking.
    /// </summary>
    private readonly Timer _tickTimer;
    private readonly Timer _processTimer;
    /// <summary>
    /// Given a callback rather than a snapshot, so each time it asks it gets the alarms running at
    /// that moment.
    /// </summary>
    internal readonly KeyAlarmProgressForm ProgressForm;
    /// <summary>
    /// One synthesizer for every voice alarm; overlapping SpeakAsync calls are queued.
    /// </summary>
    private readonly SpeechSynthesizer _speech = new();
    /// <summary>Kept in fields so the delegates handed to the hooks are never collected.</summary>
    private readonly LowLevelProc _keyboardProc;
    private readonly LowLevelProc _mouseProc;
    /// <summary>
    /// IntPtr.Zero means the hook is not installed, which RemoveHooks and InstallHooks check.
    /// </summary>
    internal IntPtr KeyboardHook;
    internal IntPtr MouseHook;

    // ── 상태 ─────────────────────────────────────────────────────────────────
    internal LockOverlayForm Overlay;
    /// <summary>Set on the UI thread before Overlay, so the mouse hook never reads the overlay.</summary>
    private Rectangle _overlayBounds;
    /// <summary>
    /// _lockTime and _lockIsAuto are written into the log row when Unlock runs.
    /// </summary>
    private DateTime _lockTime;
    private bool _lockIsAuto;
    /// <summary>Stamped by every hook event; auto-lock counts idle time from it.</summary>
    internal DateTime LastInputUtc = DateTime.UtcNow;
    /// <summary>
    /// Set by either Ctrl key going down and cleared by either going up, so Ctrl+Esc can be
    /// recognised from inside the hook.
    /// </summary>
    private bool _ctrlDown;
    /// <summary>
    /// Maps each key to the local time its countdown ends. Pressing the key again overwrites the
    /// entry and restarts the countdown.
    /// </summary>
    internal readonly Dictionary<Keys, DateTime> AlarmDeadlines = [];

    public Form1()
    {
        ShowInTaskbar = false;
        WindowState = FormWindowState.Minimized;
        // Must run before the menu and ProgressForm are built, because the auto-lock check mark
        // and the popup position come from the settings.
        LoadSettings();

        var autoLockEnable = new ToolStripMenuItem(Strings.Menu_AutoLock_Enable) { Checked = _autoLockEnabled, CheckOnClick = true };
        autoLockEnable.CheckedChanged += (_, _) =>
        {
            _autoLockEnabled = autoLockEnable.Checked;
            // Restarts the idle count at the moment of the change.
            LastInputUtc = DateTime.UtcNow;
            SaveSettings();
        };
        var autoLock = new ToolStripMenuItem(Strings.Menu_AutoLock, null,
            autoLockEnable, new ToolStripMenuItem(Strings.Menu_AutoLock_Custom, null, (_, _) => EditAutoLockTime()));
        autoLock.DropDown.BackColor = Color.FromArgb(28, 28, 28);
        autoLock.DropDown.ForeColor = Color.White;

        TrayMenu = new ContextMenuStrip { BackColor = Color.FromArgb(28, 28, 28), ForeColor = Color.White };
        TrayMenu.Items.AddRange(new ToolStripItem[]
        {
            new ToolStripMenuItem(Strings.Menu_Lock, null, (_, _) => Lock(false)),
            autoLock,
            new ToolStripMenuItem(Strings.Menu_KeyAlarm, null, (_, _) => EditKeyAlarms()),
            new ToolStripMenuItem(Strings.Menu_ProcessManager, null, (_, _) => EditBlockedProcesses()),
            new ToolStripMenuItem(Strings.Menu_ChangePassword, null, (_, _) => ChangePassword()),
            new ToolStripMenuItem(Strings.Menu_Statistics, null, (_, _) => new StatisticsForm().Show()),
            new ToolStripMenuItem(Strings.Menu_About, null, (_, _) => new AboutForm().Show()),
            new ToolStripSeparator(),
            new ToolStripMenuItem(Strings.Menu_Exit, null, (_, _) => Close()),
        });

        // Right click opens the menu by itself; a double click opens it at the cursor.
        _tray = new NotifyIcon { Icon = SystemIcons.Shield, Text = Strings.App_Title, ContextMenuStrip = TrayMenu, Visible = true };
        _tray.DoubleClick += (_, _) => TrayMenu.Show(Cursor.Position);

        // The lambda reads _keyAlarmEnabled on every call, so toggling alarms in the dialog takes
        // effect without rebuilding the popup.
        ProgressForm = new KeyAlarmProgressForm(RunningProgressAlarms, () => _keyAlarmEnabled, _popupPos);

        _tickTimer = new Timer { Interval = 1000 };
        _tickTimer.Tick += (_, _) => OnTick();
        _tickTimer.Start();
        _processTimer = new Timer { Interval = 2000 };
        _processTimer.Tick += (_, _) => KillBlockedProcesses();
        _processTimer.Start();

        // The hook procedures BeginInvoke onto this window, so it needs a handle from the start.
        CreateHandle();
        // The delegates are stored before InstallHooks hands them to Windows.
        _keyboardProc = KeyboardHookProc;
        _mouseProc = MouseHookProc;
        InstallHooks();
    }

    /// <summary>Hides the main window once Application.Run has shown it; the program lives in the tray.</summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Showing and then hiding means the window is never seen and the program appears only as
        // the tray icon.
        Hide();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // The hooks go first, so no further hook event queues work onto a closing window.
        RemoveHooks();
        _tickTimer.Stop();
        _processTimer.Stop();
        _tray.Visible = false;
        _tray.Dispose();
        ProgressForm.Dispose();
        _speech.Dispose();
        base.OnFormClosed(e);
    }

    // ── 설정 읽기/쓰기 (HKCU\Software\KeyShield) ───────────────────────────
    private void LoadSettings()
    {
        // CreateSubKey opens the key and creates it on first run, so every GetValue default
        // applies to a new user.
        using var key = Registry.CurrentUser.CreateSubKey(SettingsKey);
        _autoLockEnabled = (int)key.GetValue("AutoLockEnabled", 0) != 0;
        _autoLockSeconds = (int)key.GetValue("AutoLockSeconds", 300);
        _keyAlarmEnabled = (int)key.GetValue("KeyAlarmEnabled", 1) != 0;
        _popupPos = (string)key.GetValue("KeyAlarmPopupPos", "BottomRight");
        var alarms = key.GetValue("KeyAlarms") as string;
        // An absent value gives an empty list.
        _alarms = alarms == null ? [] : (List<KeyAlarmEntry>)AlarmSerializer.Deserialize(new StringReader(alarms));
        // Copies the MultiString array into a list; an absent value gives an empty list.
        _blockedProcesses = [.. key.GetValue("BlockedProcesses") as string[] ?? []];

        // Read last: a reset saves every setting, so the others must be loaded by then.
        var stored = key.GetValue("Password") as string;
        // With no stored password, the program falls back to the default and tells the user.
        if (stored == null)
        {
            ResetPassword(Strings.Msg_PasswordResetDefault);
            return;
        }
        // A value that cannot be decrypted also resets to the default, so _password is never left
        // unset.
        try { _password = CryptoUtils.DecryptString(stored); }
        catch (Exception) { ResetPassword(Strings.Msg_PasswordDecryptFailedReset); }
    }

    private void ResetPassword(string message)
    {
        _password = DefaultPassword.ToLowerInvariant();
        SaveSettings();
        // The message receives the default as written, not lower-cased.
        ShowPopup(string.Format(message, DefaultPassword));
    }

    private void SaveSettings()
    {
        // Every save writes every setting, so changing one field also persists all the others as
        // they are in memory.
        using var key = Registry.CurrentUser.CreateSubKey(SettingsKey);
        var alarms = new StringWriter();
        AlarmSerializer.Serialize(alarms, _alarms);
        key.SetValue("Password", CryptoUtils.EncryptString(_password));
        key.SetValue("AutoLockEnabled", _autoLockEnabled ? 1 : 0);
        key.SetValue("AutoLockSeconds", _autoLockSeconds);
        key.SetValue("KeyAlarmEnabled", _keyAlarmEnabled ? 1 : 0);
        key.SetValue("KeyAlarmPopupPos", _popupPos);
        key.SetValue("KeyAlarms", alarms.ToString());
        key.SetValue("BlockedProcesses", _blockedProcesses.ToArray(), RegistryValueKind.MultiString);
    }

    /// <summary>
    /// Each call opens a new modeless popup and returns without waiting for it.
    /// </summary>
    private static void ShowPopup(string message, Color? backColor = null)
        => new CustomPopupForm(message, backColor: backColor).Show();

    // ── 훅 ───────────────────────────────────────────────────────────────────
    private void InstallHooks()
    {
        // Thread id 0 makes each low-level hook receive input for all threads, not only this one.
        IntPtr module = Marshal.GetHINSTANCE(typeof(Form1).Module);
        KeyboardHook = SetWindowsHookEx(WH_KEYBOARD_LL, _keyboardProc, module, 0);
        // The mouse hook is tried only if the keyboard hook succeeded. If either fails, MouseHook
        // is zero and one error message shows the last Win32 code.
        if (KeyboardHook != IntPtr.Zero)
            MouseHook = SetWindowsHookEx(WH_MOUSE_LL, _mouseProc, module, 0);
        if (KeyboardHook == IntPtr.Zero || MouseHook == IntPtr.Zero)
        {
            int error = Marshal.GetLastWin32Error();
            MessageBox.Show(string.Format(Strings.Msg_HookInstallFailedWithCode, Strings.Msg_HookInstallFailed, error),
                Strings.Msg_HookInstallFailedTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void RemoveHooks()
    {
        if (KeyboardHook != IntPtr.Zero) UnhookWindowsHookEx(KeyboardHook);
        if (MouseHook != IntPtr.Zero) UnhookWindowsHookEx(MouseHook);
        // Zeroing both handles makes a second call do nothing.
        KeyboardHook = MouseHook = IntPtr.Zero;
    }

    /// <summary>
    /// Runs on the hook's thread. While locked it swallows the system combinations; every other
    /// key goes on to the focused window, the overlay, and its down reaches OnKeyDown.
    /// </summary>
    internal IntPtr KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // A negative nCode means the event must be passed on untouched.
        if (nCode >= 0)
        {
            LastInputUtc = DateTime.UtcNow;
            var info = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
            var key = (Keys)info.vkCode;
            bool down = (int)wParam == WM_KEYDOWN || (int)wParam == WM_SYSKEYDOWN;
            // Any non-down message carries down as false, so a Ctrl key up clears the flag.
            if (key is Keys.LControlKey or Keys.RControlKey) _ctrlDown = down;
            // Queues OnKeyDown on the UI thread and returns at once, so the hook never waits on UI
            // work. Each down, including auto-repeat, queues one call.
            if (down) BeginInvoke(new Action(() => OnKeyDown(key)));
            // Only system combinations are swallowed, and only while locked. For example, Alt+Tab
            // gives vkCode Tab with the Alt flag set and returns 1; plain letters still reach the
            // overlay.
            if (Overlay != null && IsSystemCombination(key, (info.flags & LLKHF_ALTDOWN) != 0, _ctrlDown))
                return (IntPtr)1;
        }
        return CallNextHookEx(KeyboardHook, nCode, wParam, lParam);
    }

    /// <summary>Windows keys, Alt+Tab, Alt+Esc, Ctrl+Esc and Alt+F4.</summary>
    private static bool IsSystemCombination(Keys key, bool alt, bool ctrl)
        => key is Keys.LWin or Keys.RWin
           || alt && key is Keys.Tab or Keys.Escape or Keys.F4
           || ctrl && key == Keys.Escape;

    /// <summary>Runs on the hook's thread. While locked, clicks and the wheel outside the overlay are swallowed.</summary>
    internal IntPtr MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // As with the keyboard hook, a negative nCode skips straight to CallNextHookEx.
        if (nCode >= 0)
        {
            LastInputUtc = DateTime.UtcNow;
            // Mouse moves always pass so the cursor can reach the overlay. Clicks and wheel events
            // inside the stored bounds also pass.
            if (Overlay != null && (int)wParam != WM_MOUSEMOVE
                && !_overlayBounds.Contains(Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam).pt))
                return (IntPtr)1;
        }
        return CallNextHookEx(MouseHook, nCode, wParam, lParam);
    }

    private void OnKeyDown(Keys key)
    {
        // While locked, a key only refocuses the password box and never starts an alarm.
        if (Overlay != null)
        {
            Overlay.FocusPasswordBox();
            return;
        }
        // If two entries share a key, the first one in the list is used.
        var alarm = _alarms.FirstOrDefault(a => a.Key == key);
        if (!_keyAlarmEnabled || alarm == null || !alarm.Enabled) return;
        // For example, a 60 second alarm pressed at 10:00:00 is due at 10:01:00, and the first
        // tick at or after then fires it. Pressing the key again resets the deadline.
        AlarmDeadlines[key] = DateTime.Now.AddSeconds(alarm.Seconds);
        if (alarm.ShowStartPopup)
            ShowPopup(string.Format(Strings.Msg_KeyAlarmStarted, KeyHelper.GetDisplayName(key), alarm.Seconds));
    }

    // ── 잠금 ─────────────────────────────────────────────────────────────────
    internal void Lock(bool isAuto)
    {
        // A second lock while already locked is ignored.
        if (Overlay != null) return;
        SystemPolicyManager.Apply();
        _lockTime = DateTime.Now;
        _lockIsAuto = isAuto;
        var overlay = new LockOverlayForm(_password, Unlock);
        // Shown before Bounds is read, so the stored rectangle is the one the overlay actually
        // occupies.
        overlay.Show();
        _overlayBounds = overlay.Bounds;
        Overlay = overlay;
        // Disables every tray menu item, so nothing can be reached from the tray while locked.
        SetMenuEnabled(false);
        ShowPopup(Strings.Msg_Locked);
    }

    private void Unlock()
    {
        // Overlay is cleared before the form closes, so the hooks stop swallowing input first.
        var overlay = Overlay;
        Overlay = null;
        overlay.ForceClose();
        SystemPolicyManager.Restore();
        LockLogger.Save(new LockLogEntry
        {
            LockTime = _lockTime,
            UnlockTime = DateTime.Now,
            IsAuto = _lockIsAuto,
            TryCount = overlay.TryCount,
            FailCount = overlay.FailCount,
        });
        // Idle time counts again from the unlock.
        LastInputUtc = DateTime.UtcNow;
        SetMenuEnabled(true);
        ShowPopup(Strings.Msg_Unlocked);
    }

    private void SetMenuEnabled(bool enabled)
    {
        foreach (ToolStripItem item in TrayMenu.Items) item.Enabled = enabled;
    }

    /// <summary>Every second: the overlay's input timeout, auto-lock, then due alarms.</summary>
    internal void OnTick()
    {
        // UTC here matches the UTC stamps set by the hooks; alarm deadlines use local time in
        // FireDueAlarms.
        var now = DateTime.UtcNow;
        if (Overlay != null && Overlay.HasPasswordInput
            && now - Overlay.LastInputTimeUtc > TimeSpan.FromSeconds(PasswordInputTimeoutSeconds))
        {
            Overlay.ClearPasswordInput();
            ShowPopup(Strings.Msg_InputClearedTimeout);
        }
        // For example, with 300 seconds and the last input at 10:00:00 UTC, the tick at 10:05:00
        // locks with isAuto true.
        if (_autoLockEnabled && Overlay == null && now - LastInputUtc >= TimeSpan.FromSeconds(_autoLockSeconds))
            Lock(true);
        FireDueAlarms();
    }

    private void EditAutoLockTime()
    {
        // Opens on the current seconds; Cancel leaves everything unchanged.
        using var dlg = new AutoLockCustomForm(_autoLockSeconds);
        if (dlg.ShowDialog() != DialogResult.OK) return;
        _autoLockSeconds = dlg.Seconds;
        SaveSettings();
        ShowPopup(dlg.ResultMessage);
    }

    // ── 키 입력 알림 ────────────────────────────────────────────────────────
    private Dictionary<Keys, DateTime> RunningProgressAlarms()
        => AlarmDeadlines.Where(d => _alarms.Any(a => a.Key == d.Key && a.ShowProgressPopup))
                         .ToDictionary(d => d.Key, d => d.Value);

    private void FireDueAlarms()
    {
        var now = DateTime.Now;
        // ToList takes a snapshot because removing entries while enumerating the dictionary would
        // throw.
        foreach (var key in AlarmDeadlines.Where(d => d.Value <= now).Select(d => d.Key).ToList())
        {
            AlarmDeadlines.Remove(key);
            var alarm = _alarms.FirstOrDefault(a => a.Key == key);
            // If the key's alarm is no longer in the list, its expired deadline is simply dropped.
            if (alarm == null) continue;
            // Any other sound type, or Voice with blank text, plays nothing, but the finish popup
            // can still show.
            if (alarm.SoundType == AlarmSoundType.Beep)
                SecondInputForm.PlayBeep(alarm.BeepFreq, alarm.BeepCount, alarm.BeepDelay);
            else if (alarm.SoundType == AlarmSoundType.Voice && !string.IsNullOrWhiteSpace(alarm.VoiceText))
                _speech.SpeakAsync(alarm.VoiceText);
            if (alarm.ShowFinishPopup)
                ShowPopup(string.Format(Strings.Msg_KeyAlarmFired, KeyHelper.GetDisplayName(key)), Color.DarkRed);
        }
    }

    private void EditKeyAlarms()
    {
        // Each callback stores its value and saves at once when called; the dialog's OK result
        // only decides whether the saved popup appears.
        using var dlg = new KeyAlarmForm(_alarms, _keyAlarmEnabled, _popupPos,
            alarms => { _alarms = [.. alarms]; SaveSettings(); },
            enabled => { _keyAlarmEnabled = enabled; SaveSettings(); },
            pos => { _popupPos = pos; ProgressForm.SetPopupPosition(pos); SaveSettings(); });
        if (dlg.ShowDialog() == DialogResult.OK) ShowPopup(Strings.Msg_KeyAlarmSaved);
    }

    // ── 프로세스 차단 ───────────────────────────────────────────────────────
    private void EditBlockedProcesses()
    {
        using var dlg = new ProcessManagerForm(_blockedProcesses);
        if (dlg.ShowDialog() != DialogResult.OK) return;
        // The whole list is replaced by the dialog's result.
        _blockedProcesses = dlg.ResultProcesses;
        SaveSettings();
        ShowPopup(Strings.Msg_ProcessManagerSaved);
    }

    /// <summary>Ends every process whose name is listed, ignoring case; one that refuses waits for the next check.</summary>
    private void KillBlockedProcesses()
    {
        // Skips the process scan entirely when nothing is blocked.
        if (_blockedProcesses.Count == 0) return;
        foreach (var process in Process.GetProcesses())
        {
            // Errors from reading a name or ending a process are swallowed, and each Process
            // object from GetProcesses is disposed either way.
            try { if (_blockedProcesses.Contains(process.ProcessName, StringComparer.OrdinalIgnoreCase)) process.Kill(); }
            catch { }
            finally { process.Dispose(); }
        }
    }

    // ── 비밀번호 변경 ───────────────────────────────────────────────────────
    private void ChangePassword()
    {
        // Built in code. ShowDialog returns once a button sets DialogResult.
        using var dlg = new Form
        {
            Text = Strings.Dlg_ChangePassword_Title,
            Size = new Size(340, 290),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterScreen,
            BackColor = Color.FromArgb(28, 28, 28),
            ForeColor = Color.White,
            MaximizeBox = false,
            MinimizeBox = false,
        };
        // Puts the label at y and its password box 20 pixels below it.
        TextBox AddField(string label, int y)
        {
            var box = new TextBox
            {
                PasswordChar = '●',
                Location = new Point(20, y + 20),
                Size = new Size(280, 24),
                BackColor = Color.FromArgb(50, 50, 50),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
            };
            dlg.Controls.Add(new Label { Text = label, ForeColor = Color.White, Location = new Point(20, y), AutoSize = true });
            dlg.Controls.Add(box);
            return box;
        }
        var current = AddField(Strings.Lbl_CurrentPassword, 14);
        var next = AddField(Strings.Lbl_NewPassword, 64);
        var confirm = AddField(Strings.Lbl_ConfirmPassword, 114);
        var error = new Label { ForeColor = Color.Tomato, Location = new Point(20, 164), Size = new Size(280, 20) };
        var okBtn = new Button
        {
            Text = Strings.Common_OK,
            Location = new Point(130, 200),
            Size = new Size(80, 28),
            BackColor = Color.FromArgb(0, 120, 215),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
        };
        okBtn.FlatAppearance.BorderSize = 0;
        // The dialog stays open with the reason shown until the entries pass.
        okBtn.Click += (_, _) =>
        {
            // A null result becomes an empty string, which means every check passed.
            error.Text = ValidatePasswordChange(current.Text, next.Text, confirm.Text) ?? "";
            if (error.Text.Length == 0) dlg.DialogResult = DialogResult.OK;
        };
        var cancelBtn = new Button
        {
            Text = Strings.Common_Cancel,
            Location = new Point(222, 200),
            Size = new Size(80, 28),
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            DialogResult = DialogResult.Cancel,
        };
        cancelBtn.FlatAppearance.BorderSize = 0;
        dlg.Controls.AddRange(new Control[] { error, okBtn, cancelBtn });
        dlg.AcceptButton = okBtn;
        dlg.CancelButton = cancelBtn;
        if (dlg.ShowDialog() != DialogResult.OK) return;

        // LockOverlayForm lower-cases what is typed, so the password is kept lower-cased.
        _password = next.Text.ToLowerInvariant();
        SaveSettings();
        ShowPopup(Strings.Msg_PasswordChanged);
    }

    /// <summary>Returns the first rule the entries break, or null when the change may be saved.</summary>
    internal string ValidatePasswordChange(string current, string next, string confirm)
    {
        // The current password is lower-cased before comparing, so any capitalisation of the
        // stored password is accepted.
        if (current.ToLowerInvariant() != _password) return Strings.Err_CurrentPasswordWrong;
        // The checks run in order and only the first broken rule is reported, so a short password
        // that also mismatches the confirmation gets the too-short message.
        if (next.Length < MinPasswordLength) return string.Format(Strings.Err_NewPasswordTooShort, MinPasswordLength);
        if (next.Length > MaxPasswordLength) return Strings.Msg_PasswordTooLong;
        // Only ASCII letters and digits are allowed, so "ab-12" is rejected.
        if (!next.All(c => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9'))
            return Strings.Pw_Warn_AlphaNumericOnly;
        // The comparison here is exact, so "Abcd" against "abcd" is rejected even though the saved
        // result would be lower-cased either way.
        if (next != confirm) return Strings.Err_PasswordMismatch;
        return null;
    }
}
