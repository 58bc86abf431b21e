/*
 * Holds the settings of one timed key alarm: the key, its delay in seconds, an on/off flag, the
 * sound (a beep pattern or spoken text) and which of its three popups appear.
 */
using System.Windows.Forms;

/// <summary>The sound an alarm plays when it ends, in the order SecondInputForm shows it.</summary>
public enum AlarmSoundType { Mute, Beep, Voice }

public class KeyAlarmEntry
{
    public Keys Key { get; set; }
    public int Seconds { get; set; }
    public bool Enabled { get; set; } = true; // 有効フラグ（既定: 有効）

    public AlarmSoundType SoundType { get; set; } = AlarmSoundType.Beep;

    // ビープ
    public int BeepFreq { get; set; } = 660;
    public int BeepCount { get; set; } = 1;
    public int BeepDelay { get; set; } = 100;

    // 音声
    public string VoiceText { get; set; } = "";

    // 各アラームの個別表示設定
    public bool ShowStartPopup { get; set; } = true;
    public bool ShowFinishPopup { get; set; } = true;
    public bool ShowProgressPopup { get; set; } = true;
}
