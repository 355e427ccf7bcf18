using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// System clock rollback detection.
    ///
    /// Problem: plan khatam hone ke baad user date-time peeche kar de aur
    /// offline kaam chalta rahe — internet nahi hai to server date-aware jawab nahi de sakta.
    ///
    /// Kaise kaam karta hai: har baar jab app sahi chalti hai, LATEST UTC
    /// timestamp save karte hain — registry + AppData file, dono jagah (ek se kuchh hua to doosra bacha).
    /// Agli baar jab "abhi" saved latest se 6+ ghante PEECHE mile, to saaf hai ki clock
    /// peeche khisakaya gaya.
    /// 6 ghante ki grace: DST jaisa chhota-moota badlav isse nahi pakda jaata.
    /// </summary>
    internal static class Guard
    {
        const string RegPath = @"Software\ObdeLor";

        static readonly TimeSpan Tolerance = TimeSpan.FromHours(6);

        static string Dir
        {
            get { return Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "ObdeLor"); }
        }

        static string StampFile
        {
            get { return Path.Combine(Dir, "state.dat"); }
        }

        /// <summary>
        /// Returns the larger of the registry and file stamps, so deleting or lowering one copy
        /// does not lower the stamp. Returns 0 when neither copy can be read.
        /// </summary>
        static long ReadStamp()
        {
            long best = 0;
            try {
                using (var k = Registry.CurrentUser.OpenSubKey(RegPath)) {
                    if (k != null) {
                        long v;
                        if (long.TryParse(Convert.ToString(k.GetValue("st") ?? ""), out v) && v > best) best = v;
                    }
                }
            } catch { }
            try {
                string f = StampFile;
                long v;
                if (File.Exists(f) && long.TryParse(Encoding.UTF8.GetString(
                        Convert.FromBase64String(File.ReadAllText(f).Trim())), out v) && v > best) best = v;
            } catch { }
            return best;
        }

        /// <summary>
        /// Each store is written in its own try, so if one fails the other is still written.
        /// </summary>
        static void WriteStamp(long ticks)
        {
            try {
                using (var k = Registry.CurrentUser.CreateSubKey(RegPath))
                    if (k != null) k.SetValue("st", ticks.ToString());
            } catch { }
            try {
                Directory.CreateDirectory(Dir);
                File.WriteAllText(StampFile, Convert.ToBase64String(Encoding.UTF8.GetBytes(ticks.ToString())));
            } catch { }
        }

        public static bool ClockRolledBack()
        {
            long stamp = ReadStamp();
            // A missing stamp, as on first run or with both copies gone, counts as not rolled
            // back.
            if (stamp <= 0) return false;
            // Flags a rollback only when now is more than 6 hours before the saved stamp. Example:
            // with a stamp of 10:00 UTC, a clock reading 04:30 passes and 03:59 is flagged.
            return DateTime.UtcNow.Ticks < stamp - Tolerance.Ticks;
        }

        public static void Stamp()
        {
            long now = DateTime.UtcNow.Ticks;
            // The stamp only moves forward here. A rolled-back clock never lowers it.
            if (now > ReadStamp()) WriteStamp(now);
        }

        // License server se confirm hua → abhi ka time hi naya stamp.
        public static void ResyncClock()
        {
            // This write is unconditional, so a server-confirmed save can pull down a stamp left
            // behind by a clock that was set ahead.
            WriteStamp(DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// The marker name holds the first 8 bytes of the hash as 16 hex chars, never the key
        /// itself.
        /// </summary>
        static string KeyHash(string key)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes("k|" + key)), 0, 8).Replace("-", "");
        }

        public static void MarkExpired(string key)
        {
            try {
                using (var k = Registry.CurrentUser.CreateSubKey(RegPath))
                    if (k != null) k.SetValue("x_" + KeyHash(key), "1");
            } catch { }
        }

        /// <summary>
        /// Once the marker is set, LocalValid rejects this key even after the clock is moved back.
        /// Only ClearExpired, called from SaveLocal, removes it.
        /// </summary>
        public static bool IsExpired(string key)
        {
            try {
                using (var k = Registry.CurrentUser.OpenSubKey(RegPath))
                    return k != null && k.GetValue("x_" + KeyHash(key)) != null;
            } catch { }
            return false;
        }

        public static void ClearExpired(string key)
        {
            try {
                using (var k = Registry.CurrentUser.CreateSubKey(RegPath))
                    if (k != null) k.DeleteValue("x_" + KeyHash(key), false);
            } catch { }
        }
    }
}
