/*
 * Keeps two per-user policy values on while the lock is active and then puts back what was there
 * before. Apply saves the current DisableTaskMgr and NoWinKeys values into static fields, then
 * writes 1 to each. Restore writes the saved values back, or deletes a value that did not exist.
 * The _applied flag pairs the two calls: repeated Apply calls cannot overwrite the saved
 * originals, and Restore does nothing unless Apply wrote at least the first value.
 */
using Microsoft.Win32;

namespace KeyShield;

/// <summary>
/// 시스템 단축키 차단용 레지스트리 정책.
/// - DisableTaskMgr(1): Ctrl+Shift+Esc / Ctrl+Alt+Del → 작업 관리자.
///   Windows 보안 데스크톱(SAS)은 훅으로 가로막을 수 없으므로 정책으로 처리한다.
/// - NoWinKeys(1): Windows 키 조합(Win+E/R/D/L 등) 차단.
/// 원래 값을 기록해 두었다가 잠금 해제 시 복원한다.
/// </summary>
public static class SystemPolicyManager
{
    private const string PolicySystem = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
    private const string PolicyExplorer = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";

    /// <summary>
    /// Null means the value was absent or was not a DWORD, so Restore deletes the value instead of
    /// writing it back.
    /// </summary>
    private static int? _prevDisableTaskMgr;
    private static int? _prevNoWinKeys;
    private static bool _applied;

    public static void Apply()
    {
        if (_applied) return;
        try
        {
            // Each value is read before it is written; reversing the order would save the 1 just
            // written as the original.
            _prevDisableTaskMgr = ReadDword(Registry.CurrentUser, PolicySystem, "DisableTaskMgr");
            WriteDword(Registry.CurrentUser, PolicySystem, "DisableTaskMgr", 1);
            // Set once the first write is in, so Restore undoes it even if the second write
            // throws; only a first write that throws leaves _applied false.
            _applied = true;

            _prevNoWinKeys = ReadDword(Registry.CurrentUser, PolicyExplorer, "NoWinKeys");
            WriteDword(Registry.CurrentUser, PolicyExplorer, "NoWinKeys", 1);
        }
        catch (Exception)
        {
            // 정책 설정 실패는 치명적이지 않으므로 무시하고 진행한다.
        }
    }

    public static void Restore()
    {
        if (!_applied) return;
        try
        {
            RestoreValue(Registry.CurrentUser, PolicySystem, "DisableTaskMgr", _prevDisableTaskMgr);
            RestoreValue(Registry.CurrentUser, PolicyExplorer, "NoWinKeys", _prevNoWinKeys);
            _applied = false;
            _prevDisableTaskMgr = null;
            _prevNoWinKeys = null;
        }
        catch (Exception)
        {
            // Restore 실패(권한/키 보호 등)가 발생하면 Windows 키와 작업 관리자 경로가
            // 계속 잠겨 있게 되므로, 최소한 값 삭제를 재시도한다. 값이 없으면 조용히 돌아온다.
            ForceDeleteIfExists(Registry.CurrentUser, PolicySystem, "DisableTaskMgr");
            ForceDeleteIfExists(Registry.CurrentUser, PolicyExplorer, "NoWinKeys");
            _applied = false; // 다음 Apply에서 정상 재처리 가능하도록.
        }
    }

    /// <summary>이전 값이 있으면 해당 값으로, 없으면 값 자체를 삭제해 이전 상태로 복원.</summary>
    private static void RestoreValue(RegistryKey root, string subKey, string valueName, int? prevValue)
    {
        if (prevValue.HasValue) WriteDword(root, subKey, valueName, prevValue.Value);
        else ForceDeleteIfExists(root, subKey, valueName);
    }

    private static int? ReadDword(RegistryKey root, string subKey, string valueName)
    {
        try
        {
            using var key = root.OpenSubKey(subKey, false);
            if (key is null) return null;
            var v = key.GetValue(valueName);
            // Only an int counts, which GetValue returns for a DWORD; a string or any other kind
            // is treated as absent.
            return v is int i ? i : null;
        }
        catch { return null; }
    }

    private static void WriteDword(RegistryKey root, string subKey, string valueName, int value)
    {
        // CreateSubKey opens the key if it exists and otherwise creates the whole path, so a
        // missing Policies subkey is not an error.
        using var key = root.CreateSubKey(subKey, true);
        if (key is null) return;
        key.SetValue(valueName, value, RegistryValueKind.DWord);
    }

    /// <summary>값이 없어도 예외 없이 넘어가도록 삭제한다(DeleteValue는 값이 없으면
    /// 조용히 끝난다). 키를 열 수 없는 등의 예외도 무시한다.</summary>
    private static void ForceDeleteIfExists(RegistryKey root, string subKey, string valueName)
    {
        try
        {
            using var key = root.OpenSubKey(subKey, true);
            key?.DeleteValue(valueName, false);
        }
        catch { /* 권한/키 보호 등 — 무시 */ }
    }
}
