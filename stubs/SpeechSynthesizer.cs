/*
 * Stand-in for System.Speech's SpeechSynthesizer, which Mono lacks: only the members KeyShield
 * calls. SpeakAsync hands the text to Debian's espeak-ng on its standard input and returns at
 * once; Dispose stops what is still being spoken.
 */
using System.Diagnostics;

namespace System.Speech.Synthesis;

public sealed class SpeechSynthesizer : IDisposable
{
    private Process _speaking;

    public void SpeakAsync(string textToSpeak)
    {
        _speaking = Process.Start(new ProcessStartInfo("espeak-ng", "--stdin")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            CreateNoWindow = true,
        });
        _speaking.StandardInput.Write(textToSpeak);
        _speaking.StandardInput.Close();
    }

    public void Dispose()
    {
        try { if (_speaking != null && !_speaking.HasExited) _speaking.Kill(); }
        catch (InvalidOperationException) { }
    }
}
