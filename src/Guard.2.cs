using System;
using Microsoft.Win32;

namespace ObdeLor.OfficeTrainer
{
    // Clock rollback detection:
    //  - high-water mark (UTC ticks) stored in BOTH registry (HKCU\Software\ObdeLor)
    //    and %APPDATA% file — deleting either one still leaves the other
    //  - "expired key" list in registry → expired key cannot unlock, even offline,
    //    until a new activation clears it
    internal static class Guard
    {
        const string RegPath = @"Software\ObdeLor";
        static string Dir { get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        static string StampFile { get { return System.IO.Path.Combine(Dir, "state.dat"); } }
        static readonly TimeSpan Tolerance = TimeSpan.FromHours(6);

        /// <summary>
        /// Returns 0 when neither store holds a readable value; ClockRolledBack treats 0 as "no
        /// history yet".
        /// </summary>
        static long ReadStamp()
        {
            long best = 0;
            try
            {
                using (var k = Registry.CurrentUser.OpenSubKey(RegPath))
                    if (k != null)
                    {
                        long r;
                        if (long.TryParse(Convert.ToString(k.GetValue("st") ?? ""), out r) && r > best) best = r;
                    }
            }
            catch { }
            try
            {
                long f;
                if (System.IO.File.Exists(StampFile) &&
                    long.TryParse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(System.IO.File.ReadAllText(StampFile).Trim())), out f) && f > best)
                    best = f;
            }
            catch { }
            return best;
        }

        /// <summary>
        /// Each store is written independently, so a failure in one still updates the other.
        /// </summary>
        static void WriteStamp(long ticks)
        {
            try { using (var k = Registry.CurrentUser.CreateSubKey(RegPath)) if (k != null) k.SetValue("st", ticks.ToString()); } catch { }
            try
            {
                System.IO.Directory.CreateDirectory(Dir);
                System.IO.File.WriteAllText(StampFile, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ticks.ToString())));
            }
            catch { }
        }

        // UTC ticks जो पुराने high-water से 6+ घंटे पीछे हो = clock पीछे किया गया
        public static bool ClockRolledBack()
        {
            long wm = ReadStamp();
            if (wm <= 0) return false;
            // The 6-hour tolerance allows time-zone or DST changes and small corrections; the
            // comparison is in UTC ticks, so local zone changes alone do not trigger it.
            return DateTime.UtcNow.Ticks < wm - Tolerance.Ticks;
        }

        public static void Stamp()
        {
            long now = DateTime.UtcNow.Ticks;
            // Only moves the mark forward, so a rolled-back clock can never lower it.
            if (now > ReadStamp()) WriteStamp(now);
        }

        // clock-rollback flag हटाने के बाद stamp normalize करें, नहीं तो "tampered" लूप में फँस जाएगा
        public static void ResyncClock() { WriteStamp(DateTime.UtcNow.Ticks); }

        /// <summary>
        /// Stores only the first 8 hash bytes (16 hex chars) of "k|"+key, so the registry value
        /// name does not contain the key itself.
        /// </summary>
        static string KeyHash(string key)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes("k|" + key)), 0, 8).Replace("-", "");
        }

        public static void MarkExpired(string key)
        {
            try { using (var k = Registry.CurrentUser.CreateSubKey(RegPath)) if (k != null) k.SetValue("x_" + KeyHash(key), "1"); } catch { }
        }

        public static bool IsExpired(string key)
        {
            try { using (var k = Registry.CurrentUser.OpenSubKey(RegPath)) return k != null && k.GetValue("x_" + KeyHash(key)) != null; }
            catch { }
            return false;
        }

        public static void ClearExpired(string key)
        {
            try { using (var k = Registry.CurrentUser.CreateSubKey(RegPath)) if (k != null) k.DeleteValue("x_" + KeyHash(key), false); } catch { }
        }
    }
}
