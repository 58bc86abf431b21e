/*
 * Edits a working list of per-key timer alarms plus a master switch and a popup position, and
 * reports each change back through optional callbacks as it happens. The constructor copies the
 * inputs, then InitUI builds the controls and an on-screen keyboard that maps every key to a
 * button. Clicking a key opens SecondInputForm prefilled from that key's entry, and its result
 * adds, updates or removes the entry. After every edit, UpdateKeyColors and RefreshAlarmList
 * redraw from the same list before the change callback fires. ResultAlarms is only filled when OK
 * is clicked, while the callbacks have already seen every edit.
 */
namespace KeyShield;

/// <summary>キーアラーム登録ダイアログ。キーボード表示からキーを選んで登録する</summary>
public class KeyAlarmForm : Form
{
    /// <summary>OK で確定した値</summary>
    public List<KeyAlarmEntry> ResultAlarms { get; private set; } = [];
    /// <summary>
    /// Reads the live field, so a toggle made before the dialog is closed without OK still shows
    /// here; unlike ResultAlarms, it has no commit step.
    /// </summary>
    public bool ResultMasterEnabled           => _masterEnabled;
    /// <summary>
    /// Like ResultMasterEnabled, this reflects the last combo selection whether or not OK was
    /// clicked.
    /// </summary>
    public string ResultProgressPopupPos      => _progressPopupPos;

    private string _progressPopupPos;
    /// <summary>
    /// A new list, but it holds the same entry objects the caller passed in, so updating an
    /// existing alarm in KeyBtn_Click changes the caller's objects as well.
    /// </summary>
    private readonly List<KeyAlarmEntry> _alarms;
    
    private bool _masterEnabled;
    /// <summary>
    /// Receives the live _alarms list itself, not a copy, on every add, update or delete.
    /// </summary>
    private readonly Action<List<KeyAlarmEntry>>? _onChanged;
    private readonly Action<bool>?               _onMasterChanged;
    private readonly Action<string>?             _onPopupPosChanged;

    /// <summary>
    /// One button per key on the on-screen keyboard; UpdateKeyColors walks this map, and AddKey
    /// replaces an earlier entry if the same key is added twice.
    /// </summary>
    private readonly Dictionary<Keys, Button> _keyButtons = [];
    private Panel _keyboardPanel = null!;
    private FlowLayoutPanel _alarmList = null!;
    private Button _btnClose = null!;

    /// <summary>
    /// The fields must be set before InitUI, because it reads _masterEnabled and _progressPopupPos
    /// for the initial button and combo state. RefreshAlarmList must come after InitUI, which
    /// creates _alarmList.
    /// </summary>
    public KeyAlarmForm(IEnumerable<KeyAlarmEntry> current, bool masterEnabled, string progressPopupPos = "BottomRight",
        Action<List<KeyAlarmEntry>>? onChanged = null,
        Action<bool>? onMasterChanged = null,
        Action<string>? onPopupPosChanged = null)
    {
        _alarms            = [.. current];
        _masterEnabled     = masterEnabled;
        _progressPopupPos  = progressPopupPos;
        _onChanged         = onChanged;
        _onMasterChanged   = onMasterChanged;
        _onPopupPosChanged = onPopupPosChanged;
        InitUI();
        RefreshAlarmList();
    }

    private void InitUI()
    {
        Text            = Strings.KeyAlarm_Title;
        Size            = new Size(780, 620);
        BackColor       = Color.FromArgb(28, 28, 28);
        ForeColor       = Color.White;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox     = false;
        StartPosition   = FormStartPosition.CenterScreen;

        // ─── ガイドラベル ──────────────────────────────
        var lblGuide = new Label
        {
            Text      = Strings.KeyAlarm_Guide,
            ForeColor = Color.FromArgb(180, 180, 180),
            Font      = new Font("Segoe UI", 9f),
            Location  = new Point(12, 12),
            // One row above the master switch; a longer guide is cut off there rather than
            // covering the switch and the keyboard's top rows.
            Size      = new Size(738, 18)
        };

        // ─── マスター制御 ──────────────────────────────
        var pnlMaster = new Panel
        {
            Location  = new Point(12, 30),
            Size      = new Size(600, 30),
            BackColor = Color.Transparent
        };
        var lblMasterSwitch = new Label
        {
            Text      = Strings.KeyAlarm_MasterSwitch,
            ForeColor = Color.White,
            Font      = new Font("Segoe UI", 9f),
            Location  = new Point(0, 6),
            AutoSize  = true
        };
        // Green means on and grey means off; the click handler below repeats the same color pair
        // and must be kept in step with it.
        var btnMaster = new Button
        {
            Text      = _masterEnabled ? "ON" : "OFF",
            Location  = new Point(160, 0),
            Size      = new Size(50, 28),
            BackColor = _masterEnabled ? Color.FromArgb(0, 150, 80) : Color.FromArgb(80, 80, 80),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor    = Cursors.Hand
        };
        btnMaster.FlatAppearance.BorderSize = 0;
        // ポップアップ位置ラベルと ComboBox
        var lblPopupPos = new Label
        {
            Text      = Strings.KeyAlarm_ProgressPopupPos,
            ForeColor = Color.White,
            Font      = new Font("Segoe UI", 9f),
            Location  = new Point(240, 6),
            AutoSize  = true
        };
        var cmbPopupPos = new ComboBox
        {
            Location      = new Point(390, 2), Size = new Size(120, 24),
            DropDownStyle = ComboBoxStyle.DropDownList,
            BackColor     = Color.FromArgb(50, 50, 50), ForeColor = Color.White,
            FlatStyle     = FlatStyle.Flat
        };
        // Each item pairs a localized label with the fixed value string that is stored and passed
        // to _onPopupPosChanged.
        var posItems = new[]
        {
            new { Text = Strings.KeyAlarm_PopupPos_TopLeft,     Value = "TopLeft"     },
            new { Text = Strings.KeyAlarm_PopupPos_TopRight,    Value = "TopRight"    },
            new { Text = Strings.KeyAlarm_PopupPos_BottomLeft,  Value = "BottomLeft"  },
            new { Text = Strings.KeyAlarm_PopupPos_BottomRight, Value = "BottomRight" },
            new { Text = Strings.KeyAlarm_PopupPos_Center,      Value = "Center"      }
        };
        cmbPopupPos.DisplayMember = "Text";
        cmbPopupPos.ValueMember   = "Value";
        // DataSource has to be bound before SelectedValue can match an item's Value. The combo is
        // not on the form yet, so it gets the form's BindingContext to bind now rather than when
        // it is shown, which would select the first item and fire the handler below.
        cmbPopupPos.BindingContext = BindingContext;
        cmbPopupPos.DataSource    = posItems;
        // The SelectedIndexChanged handler is attached only after this line, so neither the
        // initial binding nor this preselection fires _onPopupPosChanged.
        cmbPopupPos.SelectedValue = _progressPopupPos;
        cmbPopupPos.SelectedIndexChanged += (_, _) =>
        {
            // Falls back to "BottomRight", the constructor's default, if no value is selected.
            _progressPopupPos = cmbPopupPos.SelectedValue?.ToString() ?? "BottomRight";
            _onPopupPosChanged?.Invoke(_progressPopupPos);
        };

        pnlMaster.Controls.AddRange(
        [
            lblMasterSwitch,
            btnMaster,
            lblPopupPos, cmbPopupPos
        ]);

        btnMaster.Click += (_, _) =>
        {
            // Flips the flag first, so the button text, color and callback all show the new state.
            _masterEnabled    = !_masterEnabled;
            btnMaster.Text    = _masterEnabled ? "ON" : "OFF";
            btnMaster.BackColor = _masterEnabled
                ? Color.FromArgb(0, 150, 80) : Color.FromArgb(80, 80, 80);
            _onMasterChanged?.Invoke(_masterEnabled);
        };

        // ─── キーボードパネル ──────────────────────────
        _keyboardPanel = new Panel
        {
            Location  = new Point(12, 70),
            Size      = new Size(738, 230),
            BackColor = Color.FromArgb(35, 35, 35)
        };
        // Must run after _keyboardPanel is created, since the keys are added to it.
        BuildKeyboard();

        // ─── 登録済み一覧 ──────────────────────────────
        var lblList = new Label
        {
            Text      = Strings.KeyAlarm_RegisteredList,
            ForeColor = Color.FromArgb(180, 180, 180),
            Font      = new Font("Segoe UI", 9f),
            Location  = new Point(12, 318),
            AutoSize  = true
        };
        // Top-down with no wrapping, so the alarm rows stack in one column and scroll vertically
        // when they overflow.
        _alarmList = new FlowLayoutPanel
        {
            Location = new Point(12, 340),
            Size     = new Size(738, 190),
            BackColor = Color.FromArgb(35, 35, 35),
            FlowDirection = FlowDirection.TopDown,
            WrapContents  = false,
            AutoScroll    = true,
            Padding       = new Padding(8)
        };

        // ─── OK ボタン ─────────────────────────────────
        _btnClose = new Button
        {
            Text      = Strings.Common_OK,
            Location  = new Point(638, 540),
            Size      = new Size(110, 32),
            BackColor = Color.FromArgb(0, 120, 215),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor    = Cursors.Hand,
            DialogResult = DialogResult.OK
        };
        _btnClose.FlatAppearance.BorderSize = 0;
        
        // The button's DialogResult makes ShowDialog return OK. Here the working list is copied
        // into ResultAlarms, which otherwise stays the empty list it started as.
        _btnClose.Click += (_, _) =>
        {
            ResultAlarms = [.. _alarms];
            Close();
        };

        Controls.AddRange([lblGuide, pnlMaster, _keyboardPanel, lblList, _alarmList, _btnClose]);
    }

    // ─── キーボードを組む ───
    private void BuildKeyboard()
    {
        // Clearing the panel and the map lets the keyboard be rebuilt without duplicate buttons or
        // stale entries.
        _keyboardPanel.Controls.Clear();
        _keyButtons.Clear();

        int KW = 36, KH = 32, Gap = 3, PAD = 8;
        // 8 + 14 × 39 + 60 = 614, the x where the right-hand navigation cluster (PrtSc, Ins, Del
        // and the arrows) starts.
        int navX = PAD + 14 * (KW + Gap) + 60;

        // Row tops are 8, 51, 86, 121, 156 and 191. The extra 8 px after the function row
        // separates it from the main block, and the last row ends at 223, inside the 230 px panel.
        int r0 = PAD, r1 = r0 + KH + Gap + 8, r2 = r1 + KH + Gap, r3 = r2 + KH + Gap, r4 = r3 + KH + Gap, r5 = r4 + KH + Gap;
        // 8 + 13 × 39 + 75 = 590, the right edge of the main block; the last key of each main row
        // is stretched to end exactly here.
        int mainRowW = PAD + 13 * (KW + Gap) + (KW * 2 + Gap);

        void AK(Keys key, string label, int w, int h, int x, int y)
            => AddKey(key, label, w, h, x, y);

        // Row0
        int x = PAD;
        AK(Keys.Escape, "Esc", KW, KH, x, r0); x += KW + Gap + 8;
        foreach (var (k, l) in new[] { (Keys.F1,"F1"),(Keys.F2,"F2"),(Keys.F3,"F3"),(Keys.F4,"F4"),(Keys.F5,"F5"),(Keys.F6,"F6"),(Keys.F7,"F7"),(Keys.F8,"F8"),(Keys.F9,"F9"),(Keys.F10,"F10"),(Keys.F11,"F11"),(Keys.F12,"F12") })
        { AK(k, l, KW, KH, x, r0); x += KW + Gap; }
        // The function row ends at x = 523, then jumps to the navigation column at 614.
        x = navX;
        AK(Keys.PrintScreen, "PrtSc", KW, KH, x, r0); x += KW + Gap;
        AK(Keys.Scroll,      "Scrl",  KW, KH, x, r0); x += KW + Gap;
        AK(Keys.Pause,       "Pause", KW, KH, x, r0);

        // Row1
        x = PAD;
        foreach (var (k, l) in new[] { (Keys.Oemtilde,"~"),(Keys.D1,"1"),(Keys.D2,"2"),(Keys.D3,"3"),(Keys.D4,"4"),(Keys.D5,"5"),(Keys.D6,"6"),(Keys.D7,"7"),(Keys.D8,"8"),(Keys.D9,"9"),(Keys.D0,"0"),(Keys.OemMinus,"-"),(Keys.Oemplus,"=") })
        { AK(k, l, KW, KH, x, r1); x += KW + Gap; }
        // After 13 keys, x = 515, so Backspace is 590 − 515 = 75 wide, the width of two keys plus
        // a gap.
        int bsW = mainRowW - x;
        AK(Keys.Back, "⌫", bsW, KH, x, r1);
        x = navX;
        AK(Keys.Insert, "Ins", KW, KH, x, r1); x += KW + Gap;
        AK(Keys.Home,   "Home", KW, KH, x, r1); x += KW + Gap;
        AK(Keys.PageUp, "PgU", KW, KH, x, r1);

        // Row2
        x = PAD;
        int tabW = 54;
        AK(Keys.Tab, "Tab", tabW, KH, x, r2); x += tabW + Gap;
        foreach (var (k, l) in new[] { (Keys.Q,"Q"),(Keys.W,"W"),(Keys.E,"E"),(Keys.R,"R"),(Keys.T,"T"),(Keys.Y,"Y"),(Keys.U,"U"),(Keys.I,"I"),(Keys.O,"O"),(Keys.P,"P"),(Keys.OemOpenBrackets,"["),(Keys.OemCloseBrackets,"]") })
        { AK(k, l, KW, KH, x, r2); x += KW + Gap; }
        // Tab ends at 65 and twelve keys bring x to 533, so the backslash key is 57 wide.
        int pipeW = mainRowW - x;
        AK(Keys.OemPipe, @"\", pipeW, KH, x, r2);
        x = navX;
        AK(Keys.Delete, "Del", KW, KH, x, r2); x += KW + Gap;
        AK(Keys.End,    "End", KW, KH, x, r2); x += KW + Gap;
        AK(Keys.PageDown,"PgD",KW, KH, x, r2);

        // Row3
        x = PAD;
        int capsW = 62;
        AK(Keys.CapsLock, "Caps", capsW, KH, x, r3); x += capsW + Gap;
        foreach (var (k, l) in new[] { (Keys.A,"A"),(Keys.S,"S"),(Keys.D,"D"),(Keys.F,"F"),(Keys.G,"G"),(Keys.H,"H"),(Keys.J,"J"),(Keys.K,"K"),(Keys.L,"L"),(Keys.OemSemicolon,";"),(Keys.OemQuotes,"'") })
        { AK(k, l, KW, KH, x, r3); x += KW + Gap; }
        // Caps ends at 65 and eleven keys bring x to 494, so Enter is 96 wide.
        int enterW = mainRowW - x;
        AK(Keys.Enter, "Enter", enterW, KH, x, r3);

        // Row4
        x = PAD;
        int shiftW = 80;
        AK(Keys.LShiftKey, "Shift", shiftW, KH, x, r4); x += shiftW + Gap;
        foreach (var (k, l) in new[] { (Keys.Z,"Z"),(Keys.X,"X"),(Keys.C,"C"),(Keys.V,"V"),(Keys.B,"B"),(Keys.N,"N"),(Keys.M,"M"),(Keys.Oemcomma,","),(Keys.OemPeriod,"."),(Keys.OemQuestion,"/") })
        { AK(k, l, KW, KH, x, r4); x += KW + Gap; }
        // Shift ends at 83 and ten keys bring x to 473, so right Shift is 117 wide.
        int rShiftW = mainRowW - x;
        AK(Keys.RShiftKey, "Shift", rShiftW, KH, x, r4);
        // 614 + 39 = 653, the middle column of the arrow cluster, directly above Down.
        int upX = navX + KW + Gap;
        AK(Keys.Up, "▲", KW, KH, upX, r4);

        // Row5
        x = PAD;
        int ctrlW = 54, winW = 44, altW = 44;
        AK(Keys.LControlKey, "Ctrl", ctrlW, KH, x, r5); x += ctrlW + Gap;
        AK(Keys.LWin,        "Win",  winW,  KH, x, r5); x += winW  + Gap;
        AK(Keys.LMenu,       "Alt",  altW,  KH, x, r5); x += altW  + Gap;
        // With x = 159 after Ctrl, Win and Alt, this is 590 − 44 − 3 − 54 − 3 − 159 = 327. It
        // leaves room for right Alt and a right Ctrl as wide as the left one, and that width goes
        // to the space bar.
        int spaceW = mainRowW - altW - Gap - ctrlW - Gap - x;
        AK(Keys.Space, "Space", spaceW, KH, x, r5); x += spaceW + Gap;
        AK(Keys.RMenu, "Alt", altW, KH, x, r5); x += altW + Gap;
        // Right Alt ends at x = 536, so right Ctrl is 590 − 536 = 54, matching left Ctrl.
        int rCtrlW = mainRowW - x;
        AK(Keys.RControlKey, "Ctrl", rCtrlW, KH, x, r5);
        // The arrows sit at 614, 653 and 692, ending at 728, inside the 738 px panel.
        AK(Keys.Left,  "◀", KW, KH, navX,             r5);
        AK(Keys.Down,  "▼", KW, KH, navX + KW + Gap,  r5);
        AK(Keys.Right, "▶", KW, KH, navX + (KW+Gap)*2, r5);

        // Every key is created in the neutral color, so existing alarms are shown only once this
        // pass runs.
        UpdateKeyColors();
    }

    /// <summary>
    /// Places one key button. The Keys value goes into Tag so that KeyBtn_Click can recover which
    /// key was pressed.
    /// </summary>
    private void AddKey(Keys key, string label, int width, int height, int x, int y)
    {
        var btn = new Button
        {
            Text      = label,
            Location  = new Point(x, y),
            Size      = new Size(width, height),
            BackColor = Color.FromArgb(55, 55, 55),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Font      = new Font("Segoe UI", 7.5f),
            Cursor    = Cursors.Hand,
            Tag       = key
        };
        btn.FlatAppearance.BorderSize  = 1;
        btn.FlatAppearance.BorderColor = Color.FromArgb(80, 80, 80);
        btn.Click += KeyBtn_Click;
        _keyButtons[key] = btn;
        _keyboardPanel.Controls.Add(btn);
    }

    // キー押下 → SecondInputForm で秒数を設定
    private void KeyBtn_Click(object? sender, EventArgs e)
    {
        // Ignores any sender that is not a button tagged with a Keys value.
        if (sender is not Button { Tag: Keys key }) return;

        // Only the first entry for the key is edited, while the removal path below deletes every
        // entry with that key.
        var existing = _alarms.FirstOrDefault(a => a.Key == key);

        // A key with no alarm opens with 0 seconds, a Beep sound at 660 with count 1 and delay
        // 100, no voice text, all three popups on, and enabled.
        using var dlg = new SecondInputForm(
            key,
            existing?.Seconds         ?? 0,
            existing?.SoundType       ?? AlarmSoundType.Beep,
            existing?.BeepFreq        ?? 660,
            existing?.BeepCount       ?? 1,
            existing?.BeepDelay       ?? 100,
            existing?.VoiceText       ?? "",
            existing?.ShowStartPopup  ?? true,
            existing?.ShowProgressPopup ?? true,
            existing?.ShowFinishPopup ?? true,
            existing?.Enabled         ?? true,
            KeyHelper.GetDisplayName(key));

        // A cancelled dialog changes nothing, and no callback fires.
        if (dlg.ShowDialog(this) != DialogResult.OK) return;

        // Zero or negative seconds removes the key's alarm. For a key that had none, nothing is
        // removed, but the redraw and the callback below still run.
        if (dlg.Seconds <= 0)
        {
            _alarms.RemoveAll(a => a.Key == key);
        }
        else if (existing != null)
        {
            // Updates the shared entry object in place, so the caller's instance changes too.
            existing.Seconds           = dlg.Seconds;
            existing.SoundType         = dlg.SoundType;
            existing.BeepFreq          = dlg.BeepFreq;
            existing.BeepCount         = dlg.BeepCount;
            existing.BeepDelay         = dlg.BeepDelay;
            existing.VoiceText         = dlg.VoiceText;
            existing.ShowStartPopup    = dlg.ShowStartPopup;
            existing.ShowProgressPopup = dlg.ShowProgressPopup;
            existing.ShowFinishPopup   = dlg.ShowFinishPopup;
            existing.Enabled           = dlg.Enabled;
        }
        else
        {
            // A new key gets a fresh entry appended at the end, which is where it appears in the
            // list.
            _alarms.Add(new KeyAlarmEntry
            {
                Key               = key,
                Seconds           = dlg.Seconds,
                SoundType         = dlg.SoundType,
                BeepFreq          = dlg.BeepFreq,
                BeepCount         = dlg.BeepCount,
                BeepDelay         = dlg.BeepDelay,
                VoiceText         = dlg.VoiceText,
                ShowStartPopup    = dlg.ShowStartPopup,
                ShowProgressPopup = dlg.ShowProgressPopup,
                ShowFinishPopup   = dlg.ShowFinishPopup,
                Enabled           = dlg.Enabled
            });
        }

        // The key colors and the list are redrawn from _alarms before the callback, so the screen
        // already matches the state the callback receives.
        UpdateKeyColors();
        RefreshAlarmList();
        _onChanged?.Invoke(_alarms);
    }

    private void UpdateKeyColors()
    {
        // Grey 55 means no alarm, blue means enabled, and grey 80 means disabled. An alarm whose
        // key has no button on this keyboard is still listed but colors nothing.
        foreach (var (key, btn) in _keyButtons)
        {
            var alarm = _alarms.FirstOrDefault(a => a.Key == key);
            btn.BackColor = alarm == null
                ? Color.FromArgb(55, 55, 55)
                : alarm.Enabled
                    ? Color.FromArgb(0, 120, 215)
                    : Color.FromArgb(80, 80, 80);
        }
    }

    private void RefreshAlarmList()
    {
        _alarmList.Controls.Clear();
        // An empty list shows a single placeholder label instead of rows.
        if (!_alarms.Any())
        {
            _alarmList.Controls.Add(new Label
            {
                Text      = Strings.KeyAlarm_Empty,
                ForeColor = Color.FromArgb(120, 120, 120),
                AutoSize  = true,
                Margin    = new Padding(4)
            });
            return;
        }

        // Iterates over a copy of the list. Each row's delete handler captures its own alarm
        // object.
        foreach (var alarm in _alarms.ToList())
        {
            var row = new Panel
            {
                Size      = new Size(600, 32),
                BackColor = Color.Transparent,
                Margin    = new Padding(0, 2, 0, 2)
            };
            // A disabled alarm shows its key in grey with a strikethrough, and its duration in
            // grey.
            var lblKey = new Label
            {
                Text      = KeyHelper.GetDisplayName(alarm.Key),
                ForeColor = alarm.Enabled ? Color.FromArgb(100, 180, 255) : Color.FromArgb(80, 80, 80),
                Font      = alarm.Enabled
                    ? new Font("Segoe UI", 10f, FontStyle.Bold)
                    : new Font("Segoe UI", 10f, FontStyle.Bold | FontStyle.Strikeout),
                Location  = new Point(0, 7),
                Size      = new Size(120, 20)
            };
            var lblSec = new Label
            {
                Text      = "→  " + FormatSeconds(alarm.Seconds),
                ForeColor = alarm.Enabled ? Color.White : Color.FromArgb(80, 80, 80),
                Font      = new Font("Segoe UI", 9f),
                Location  = new Point(120, 7),
                Size      = new Size(200, 20)
            };

            // 削除ボタン
            var btnDel = new Button
            {
                Text      = "✕",
                Location  = new Point(330, 2),
                Size      = new Size(28, 28),
                BackColor = Color.FromArgb(160, 40, 40),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor    = Cursors.Hand,
                Tag       = alarm
            };
            btnDel.FlatAppearance.BorderSize = 0;
            btnDel.Click += (_, _) =>
            {
                // Removes by reference the exact entry this row was built for. The list is then
                // rebuilt, which also takes away the row holding this button.
                _alarms.Remove(alarm);
                UpdateKeyColors();
                RefreshAlarmList();
                _onChanged?.Invoke(_alarms);
            };

            row.Controls.AddRange([lblKey, lblSec, btnDel]);
            _alarmList.Controls.Add(row);
        }
    }

     /// <summary>
     /// Picks the largest unit present. For example, 3725 gives "1h 2m 5s", 125 gives "2m 5s" and
     /// 45 gives "45s", while exactly 3600 gives "1h 0m 0s".
     /// </summary>
     private static string FormatSeconds(int sec)
        => sec >= 3600 ? $"{sec / 3600}h {sec % 3600 / 60}m {sec % 60}s"
         : sec >= 60   ? $"{sec / 60}m {sec % 60}s"
                       : $"{sec}s";
}
