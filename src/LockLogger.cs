/*
 * Keeps one CSV row per finished lock session in a per-user application-data folder, and reads the
 * rows back. It also has helpers to delete the log or copy it out. Every method catches and
 * discards exceptions, so callers never see I/O errors, and Save creates the folder and header on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace KeyShield
{
    // ── 잠금 로그 데이터 모델 ───────────────────────────────────────────────────
    public class LockLogEntry
    {
        public DateTime LockTime { get; set; }
        public DateTime UnlockTime { get; set; }
        public bool IsAuto { get; set; }
        public int TryCount { get; set; }
        public int FailCount { get; set; }
        /// <summary>
        /// Zero when the unlock time is not later than the lock time, e.g. for an entry whose
        /// UnlockTime was never set.
        /// </summary>
        public TimeSpan Duration => UnlockTime > LockTime ? UnlockTime - LockTime : TimeSpan.Zero;
    }

    /// <summary>
    /// 잠금 이벤트를 CSV 파일로 기록합니다.
    /// </summary>
    public static class LockLogger
    {
        private static readonly string LogDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "KeyShield");
        private static readonly string LogPath = Path.Combine(LogDir, "lock_log.csv");
        private const string Header = "LockTime,UnlockTime,IsAuto,TryCount,FailCount";

        public static void Save(LockLogEntry entry)
        {
            try
            {
                Directory.CreateDirectory(LogDir);
                // Checked before the writer is opened, because opening in append mode creates the
                // file and it would then look existing.
                bool writeHeader = !File.Exists(LogPath);
                using (var w = new StreamWriter(LogPath, append: true, Encoding.UTF8))
                {
                    if (writeHeader) w.WriteLine(Header);
                    // Times use the pattern yyyy-MM-dd HH:mm:ss in the invariant culture and IsAuto
                    // is written as 1 or 0; Load parses rows back with that same pattern and culture.
                    w.WriteLine($"{entry.LockTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}," +
                                $"{entry.UnlockTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}," +
                                $"{(entry.IsAuto ? "1" : "0")}," +
                                $"{entry.TryCount}," +
                                $"{entry.FailCount}");
                }
            }
            catch { }
        }

        public static List<LockLogEntry> Load()
        {
            var list = new List<LockLogEntry>();
            if (!File.Exists(LogPath)) return list;
            try
            {
                foreach (var line in File.ReadAllLines(LogPath, Encoding.UTF8))
                {
                    // Skips blank lines and the header row; the header is recognised only by its
                    // leading column name.
                    if (line.StartsWith("LockTime") || string.IsNullOrWhiteSpace(line)) continue;
                    var parts = line.Split(',');
                    // Rows with fewer than five fields or with times that do not parse are skipped,
                    // so the rows after them still load; extra fields are ignored.
                    if (parts.Length < 5) continue;
                    if (!DateTime.TryParseExact(parts[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var lockTime) ||
                        !DateTime.TryParseExact(parts[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var unlockTime)) continue;
                    list.Add(new LockLogEntry
                    {
                        LockTime = lockTime,
                        UnlockTime = unlockTime,
                        IsAuto = parts[2] == "1",
                        TryCount = int.TryParse(parts[3], out int t) ? t : 0,
                        FailCount = int.TryParse(parts[4], out int f) ? f : 0,
                    });
                }
            }
            catch { }
            return list;
        }

        public static void Clear()
        {
            // Deleting also removes the header; the next Save writes it again.
            try { if (File.Exists(LogPath)) File.Delete(LogPath); }
            catch { }
        }

        public static void Export(string destPath)
        {
            // Overwrites destPath if it exists; nothing is copied when no log has been written
            // yet.
            try { if (File.Exists(LogPath)) File.Copy(LogPath, destPath, true); }
            catch { }
        }
    }
}
