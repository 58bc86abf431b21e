/*
 * Turns a Keys value into the short label used in countdown lines, mapping OEM punctuation keys to
 * a single character and left/right modifier keys to one shared name.
 */
using System.Windows.Forms;

namespace KeyShield
{
    /// <summary>
    /// Keys 열거형 값을 표시용 문자열로 변환합니다.
    /// </summary>
    public static class KeyHelper
    {
        public static string GetDisplayName(Keys key)
        {
            switch (key)
            {
                // PageUp and PageDown share their values with Keys.Prior and Keys.Next, so they
                // are named explicitly rather than left to ToString.
                case Keys.PageUp: return "PageUp";
                case Keys.PageDown: return "PageDown";
                case Keys.OemMinus: return "-";
                case Keys.Oemplus: return "=";
                case Keys.Oemtilde: return "~";
                case Keys.OemPipe: return "\\";
                case Keys.OemOpenBrackets: return "[";
                case Keys.OemCloseBrackets: return "]";
                case Keys.OemSemicolon: return ";";
                case Keys.OemQuotes: return "'";
                case Keys.Oemcomma: return ",";
                case Keys.OemPeriod: return ".";
                case Keys.OemQuestion: return "/";
                case Keys.LShiftKey:
                case Keys.RShiftKey: return "Shift";
                case Keys.LControlKey:
                case Keys.RControlKey: return "Ctrl";
                case Keys.LMenu:
                case Keys.RMenu: return "Alt";
                // Any other key uses its enum name, e.g. Keys.F5 gives "F5".
                default: return key.ToString();
            }
        }
    }
}
