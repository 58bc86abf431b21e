/*
 * Modal dialog that edits one key-triggered alarm: its length, whether it is active, the sound it
 * plays and which popups appear. The constructor builds every control from the settings passed in.
 * It wires radio and checkbox handlers so that only the controls relevant to the current choice
 * are enabled, and it previews sounds on request. Results go into the public properties only when
 * OK passes validation or Delete is pressed. Both buttons close with DialogResult.OK, and Delete
 * can be told apart by a Seconds of zero, a value OK never accepts.
 */
using System.Speech.Synthesis;

namespace KeyShield;

public class SecondInputForm : Form
{
    /// <summary>
    /// Alarm length in seconds: positive after OK, zero after Delete.
    /// </summary>
    public int Seconds { get; private set; }

    public AlarmSoundType SoundType { get; private set; }
    public int BeepFreq { get; private set; }
    public int BeepCount { get; private set; }
    public int BeepDelay { get; private set; }
    public string VoiceText { get; private set; } = "";
    public bool ShowStartPopup { get; private set; } = true;
    public bool ShowProgressPopup { get; private set; } = true;
    public bool ShowFinishPopup { get; private set; } = true;
    /// <summary>
    /// Set from the checkbox when OK is pressed; it starts true and Delete does not change it.
    /// </summary>
    public bool Enabled { get; private set; } = true;

    private NumericUpDown _numMinutes = null!;
    private NumericUpDown _numSeconds = null!;
    private RadioButton _rbMute = null!;
    private RadioButton _rbBeep = null!;
    private RadioButton _rbVoice = null!;
    private NumericUpDown _numFreq = null!;
    private NumericUpDown _numCount = null!;
    private NumericUpDown _numDelay = null!;
    private Button _btnBeepPlay = null!;
    private TextBox _txtVoice = null!;
    private Button _btnVoicePlay = null!;
    private CheckBox _chkStartPopup = null!;
    private CheckBox _chkProgressPopup = null!;
    private CheckBox _chkFinishPopup = null!;

    /// <summary>
    /// Each default must fit the range of the box that shows it, or setting Value throws: the
    /// minutes of defaultSeconds within 0 to 1440, beepFreq 100 to 20000, beepCount 1 to 10 and
    /// beepDelay 0 to 2000.
    /// </summary>
    public SecondInputForm(Keys key, int defaultSeconds,
        AlarmSoundType soundType = AlarmSoundType.Beep, int beepFreq = 660, int beepCount = 1, int beepDelay = 100,
        string voiceText = "", bool showStartPopup = true, bool showProgressPopup = true, bool showFinishPopup = true,
        bool enabled = true, string displayName = "")
    {
        // The length is split across the two boxes; for example, 150 seconds gives 2 minutes and
        // 30 seconds.
        int defMin = defaultSeconds / 60;
        int defSec = defaultSeconds % 60;

        // The title, and the voice text when none is given, use the key's enum name unless a
        // display name is supplied.
        var keyName = string.IsNullOrWhiteSpace(displayName) ? key.ToString() : displayName;
        Text = $"{keyName} - " + Strings.KeyAlarm_InputTitle;

        Size = new Size(380, 490);
        BackColor = Color.FromArgb(28, 28, 28);
        ForeColor = Color.White;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;

        // — Timer —
        var lblMinutes = new Label { Text = Strings.Unit_Minutes, ForeColor = Color.White, Location = new Point(20, 16), AutoSize = true };
        _numMinutes = new NumericUpDown { Location = new Point(20, 36), Size = new Size(70, 26), Minimum = 0, Maximum = 1440, Value = defMin, BackColor = Color.FromArgb(50, 50, 50), ForeColor = Color.White };
        var lblSeconds = new Label { Text = Strings.Unit_Seconds, ForeColor = Color.White, Location = new Point(104, 16), AutoSize = true };
        // The seconds box allows up to 59999, so the input need not be normalised; OK simply adds
        // it to the minutes.
        _numSeconds = new NumericUpDown { Location = new Point(104, 36), Size = new Size(70, 26), Minimum = 0, Maximum = 59999, Value = defSec, BackColor = Color.FromArgb(50, 50, 50), ForeColor = Color.White };

        var chkEnabled = new CheckBox
        {
            Text = Strings.KeyAlarm_Enabled,
            ForeColor = Color.White,
            Location = new Point(20, 74),
            AutoSize = true,
            Checked = enabled
        };

        // Separator
        var sep1 = new Panel { Location = new Point(20, 100), Size = new Size(320, 1), BackColor = Color.FromArgb(60, 60, 60) };

        // — Sound Section —
        var lblSoundSection = new Label { Text = Strings.KeyAlarm_SoundLabel, ForeColor = Color.FromArgb(160, 160, 160), Location = new Point(20, 108), AutoSize = true };

        // The three radio buttons share the form as their parent, so checking one unchecks the
        // others; if soundType matches none of them, none starts checked.
        _rbMute = new RadioButton { Text = Strings.KeyAlarm_Mute, ForeColor = Color.White, Location = new Point(20, 128), AutoSize = true, Checked = soundType == AlarmSoundType.Mute, Enabled = enabled };

        _rbBeep = new RadioButton { Text = Strings.KeyAlarm_Beep, ForeColor = Color.White, Location = new Point(20, 154), AutoSize = true, Checked = soundType == AlarmSoundType.Beep, Enabled = enabled };

        // Beep frequency row
        var lblBeepFreq = new Label { Text = Strings.KeyAlarm_BeepFreq, ForeColor = Color.FromArgb(160, 160, 160), Location = new Point(40, 182), AutoSize = true };
        // The beep settings start enabled only when the alarm is enabled and beep is the chosen
        // sound; the voice controls below follow the same rule for voice.
        _numFreq = new NumericUpDown { Location = new Point(130, 178), Size = new Size(70, 24), Minimum = 100, Maximum = 20000, Value = beepFreq, BackColor = Color.FromArgb(50, 50, 50), ForeColor = Color.White, Enabled = enabled && soundType == AlarmSoundType.Beep };
        var lblHz = new Label { Text = "Hz", ForeColor = Color.FromArgb(160, 160, 160), Location = new Point(206, 182), AutoSize = true };

        // Beep count row
        var lblBeepCount = new Label { Text = Strings.KeyAlarm_BeepCount, ForeColor = Color.FromArgb(160, 160, 160), Location = new Point(40, 212), AutoSize = true };
        _numCount = new NumericUpDown { Location = new Point(130, 208), Size = new Size(70, 24), Minimum = 1, Maximum = 10, Value = beepCount, BackColor = Color.FromArgb(50, 50, 50), ForeColor = Color.White, Enabled = enabled && soundType == AlarmSoundType.Beep };
        var lblTimes = new Label { Text = Strings.KeyAlarm_BeepTimes, ForeColor = Color.FromArgb(160, 160, 160), Location = new Point(206, 212), AutoSize = true };

        // Beep delay row
        var lblBeepDelay = new Label { Text = Strings.KeyAlarm_BeepDelay, ForeColor = Color.FromArgb(160, 160, 160), Location = new Point(40, 242), AutoSize = true };
        _numDelay = new NumericUpDown { Location = new Point(130, 238), Size = new Size(70, 24), Minimum = 0, Maximum = 2000, Value = beepDelay, BackColor = Color.FromArgb(50, 50, 50), ForeColor = Color.White, Enabled = enabled && soundType == AlarmSoundType.Beep };
        var lblMs = new Label { Text = "ms", ForeColor = Color.FromArgb(160, 160, 160), Location = new Point(206, 242), AutoSize = true };

        // Beep play button
        _btnBeepPlay = new Button { Text = "▶", Location = new Point(268, 208), Size = new Size(32, 26), BackColor = Color.FromArgb(60, 60, 60), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Enabled = enabled && soundType == AlarmSoundType.Beep };
        _btnBeepPlay.FlatAppearance.BorderSize = 0;
        // The preview reads the current box values, not the saved properties, so the user hears
        // changes that are not yet saved.
        _btnBeepPlay.Click += (_, _) => PlayBeep();

        // Voice
        _rbVoice = new RadioButton { Text = Strings.KeyAlarm_Voice, ForeColor = Color.White, Location = new Point(20, 276), AutoSize = true, Checked = soundType == AlarmSoundType.Voice, Enabled = enabled };

        // Empty or blank voice text is replaced by the key name, so both the preview and the alarm
        // have something to speak.
        _txtVoice = new TextBox { Location = new Point(110, 274), Size = new Size(150, 24), BackColor = Color.FromArgb(50, 50, 50), ForeColor = Color.White, Text = string.IsNullOrWhiteSpace(voiceText) ? keyName : voiceText, Enabled = enabled && soundType == AlarmSoundType.Voice };
        _btnVoicePlay = new Button { Text = "▶", Location = new Point(268, 272), Size = new Size(32, 26), BackColor = Color.FromArgb(60, 60, 60), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Enabled = enabled && soundType == AlarmSoundType.Voice };
        _btnVoicePlay.FlatAppearance.BorderSize = 0;
        // SpeakAsync returns at once, so the dialog stays usable while it speaks; blank text is
        // skipped.
        _btnVoicePlay.Click += (_, _) => { if (!string.IsNullOrWhiteSpace(_txtVoice.Text)) _speech.SpeakAsync(_txtVoice.Text); };

        // Radio → enable/disable sub-controls
        _rbMute.CheckedChanged += (_, _) => UpdateSoundControls();
        // CheckedChanged fires on the radio being unchecked as well as on the one being checked;
        // UpdateSoundControls reads the final states, so both calls give the same result.
        _rbBeep.CheckedChanged += (_, _) => UpdateSoundControls();
        _rbVoice.CheckedChanged += (_, _) => UpdateSoundControls();
        // This handler refers to the popup checkboxes created further down; it runs only after the
        // constructor has finished, and by then they exist.
        chkEnabled.CheckedChanged += (_, _) =>
        {
            var enabled = chkEnabled.Checked;
            _rbMute.Enabled = enabled;
            _rbBeep.Enabled = enabled;
            _rbVoice.Enabled = enabled;
            _chkStartPopup.Enabled = enabled;
            _chkProgressPopup.Enabled = enabled;
            _chkFinishPopup.Enabled = enabled;
            // Disabling greys out every sound control whatever the radio choice; enabling again
            // calls UpdateSoundControls, so only the controls of the selected sound come back.
            if (!enabled)
            {
                _numFreq.Enabled = false;
                _numCount.Enabled = false;
                _numDelay.Enabled = false;
                _btnBeepPlay.Enabled = false;
                _txtVoice.Enabled = false;
                _btnVoicePlay.Enabled = false;
            }
            else UpdateSoundControls();
        };

        // Separator
        var sep2 = new Panel { Location = new Point(20, 310), Size = new Size(320, 1), BackColor = Color.FromArgb(60, 60, 60) };

        // — Popup toggles —
        _chkStartPopup = new CheckBox { Text = Strings.KeyAlarm_ShowStartPopup, ForeColor = Color.White, Location = new Point(20, 320), AutoSize = true, Checked = showStartPopup, Enabled = enabled };
        _chkProgressPopup = new CheckBox { Text = Strings.KeyAlarm_ShowProgressPopup, ForeColor = Color.White, Location = new Point(20, 344), AutoSize = true, Checked = showProgressPopup, Enabled = enabled };
        _chkFinishPopup = new CheckBox { Text = Strings.KeyAlarm_ShowFinishPopup, ForeColor = Color.White, Location = new Point(20, 368), AutoSize = true, Checked = showFinishPopup, Enabled = enabled };

        // — Buttons —
        var btnOk = new Button
        {
            Text = Strings.Common_OK,
            Location = new Point(20, 400),
            Size = new Size(100, 30),
            BackColor = Color.FromArgb(0, 120, 215),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat
        };
        btnOk.FlatAppearance.BorderSize = 0;
        btnOk.Click += (_, _) =>
        {
            // Minutes and seconds are added, so 2 minutes and 75 seconds gives 195; a total of
            // zero is rejected with a warning and the dialog stays open.
            int s = (int)_numMinutes.Value * 60 + (int)_numSeconds.Value;
            if (s <= 0)
            {
                MessageBox.Show(Strings.KeyAlarm_InvalidSeconds, Strings.KeyAlarm_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Seconds = s;
            // If neither mute nor voice is checked, the choice is beep.
            SoundType = _rbMute.Checked ? AlarmSoundType.Mute : _rbVoice.Checked ? AlarmSoundType.Voice : AlarmSoundType.Beep;
            // The beep and voice values are copied whatever sound is chosen, including values from
            // disabled controls.
            BeepFreq = (int)_numFreq.Value;
            BeepCount = (int)_numCount.Value;
            BeepDelay = (int)_numDelay.Value;
            VoiceText = _txtVoice.Text;
            ShowStartPopup = _chkStartPopup.Checked;
            ShowProgressPopup = _chkProgressPopup.Checked;
            ShowFinishPopup = _chkFinishPopup.Checked;
            Enabled = chkEnabled.Checked;
            // The dialog closes only here, so a rejected total leaves it open with the properties
            // unchanged.
            DialogResult = DialogResult.OK;
            Close();
        };

        var btnDelete = new Button
        {
            Text = Strings.KeyAlarm_DeleteAlarm,
            Location = new Point(230, 400),
            Size = new Size(120, 30),
            BackColor = Color.FromArgb(160, 40, 40),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat
        };
        btnDelete.FlatAppearance.BorderSize = 0;
        btnDelete.Click += (_, _) =>
        {
            // Delete skips validation and copies no other settings; the other properties keep
            // their initializer values rather than what the dialog shows.
            Seconds = 0;
            DialogResult = DialogResult.OK;
            Close();
        };

        Controls.AddRange([
            lblMinutes, _numMinutes, lblSeconds, _numSeconds,
            chkEnabled,
            sep1, lblSoundSection, _rbMute, _rbBeep,
            lblBeepFreq, _numFreq, lblHz,
            lblBeepCount, _numCount, lblTimes,
            lblBeepDelay, _numDelay, lblMs,
            _btnBeepPlay,
            _rbVoice, _txtVoice, _btnVoicePlay,
            sep2, _chkStartPopup, _chkProgressPopup, _chkFinishPopup,
            btnOk, btnDelete
        ]);

        // Pressing Enter runs the OK handler, including its validation.
        AcceptButton = btnOk;
    }

    /// <summary>
    /// Plays the configured beep pattern on a background task so the dialog stays responsive.
    /// </summary>
    private void PlayBeep()
    {
        // The values are read on the UI thread before Task.Run, so the background task never
        // touches the controls.
        PlayBeep((int)_numFreq.Value, (int)_numCount.Value, (int)_numDelay.Value);
    }

    /// <summary>
    /// Plays a beep pattern on a background task; the preview and a finished key alarm both use it.
    /// </summary>
    internal static void PlayBeep(int freq, int count, int delay)
    {
        // Each beep lasts 200 ms and the delay comes only between beeps, so a count of 3 with a
        // delay of 100 takes about 800 ms; Console.Beep blocks the task's thread for that time.
        Task.Run(() =>
        {
            for (int i = 0; i < count; i++)
            {
                Console.Beep(freq, 200);
                if (i < count - 1 && delay > 0)
                    Thread.Sleep(delay);
            }
        });
    }

    private void UpdateSoundControls()
    {
        // Mute leaves both flags false and disables every sound control; this method ignores the
        // enabled checkbox, whose handler calls it only when the alarm is enabled.
        bool isBeep = _rbBeep.Checked;
        bool isVoice = _rbVoice.Checked;
        _numFreq.Enabled = isBeep;
        _numCount.Enabled = isBeep;
        _numDelay.Enabled = isBeep;
        _btnBeepPlay.Enabled = isBeep;
        _txtVoice.Enabled = isVoice;
        _btnVoicePlay.Enabled = isVoice;
    }

    protected override void Dispose(bool disposing)
    {
        // The synthesizer is created with the form and released only on disposal, so every preview
        // reuses the same instance.
        if (disposing)
            _speech?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The field initializer runs before the constructor body, so the synthesizer exists before the
    /// voice preview handler is wired.
    /// </summary>
    private readonly SpeechSynthesizer _speech = new();
}
