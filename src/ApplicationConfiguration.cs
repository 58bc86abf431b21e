/*
 * Sets the process-wide Windows Forms rendering and DPI defaults, which must be applied before the
 * first form or control is created.
 */
using System.Windows.Forms;

namespace KeyShield;

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        // GDI+(Graphics) 대신 GDI(TextRenderer) 기반 텍스트 렌더링 사용.
        Application.SetCompatibleTextRenderingDefault(false);
        // 시스템 DPI 기준 스케일링(HighDpiMode.SystemAware).
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}
