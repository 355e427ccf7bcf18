/*
 * Reads simple key=value lines from a settings file in the user's roaming application-data folder.
 * The file is read once, on the first Server access, under a type-wide lock so that threads asking
 * at the same time wait for a single read.
 */
using System;
using System.IO;

namespace ObdeLor.OfficeTrainer
{
    // एक छोटी user-setting: settings.txt में "separate_window=1" या "separate_window=0",
    // और "server=<base url>" (portal का पता; न हो तो Api का अपना)
    internal static class AppSettings
    {
        static bool _separateWindow = true;
        static string _server;
        static bool _loaded;

        /// <summary>
        /// The folder is created on every access, so both reading and writing can assume it exists.
        /// </summary>
        static string FilePath
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "settings.txt");
            }
        }

        public static bool SeparateWindow
        {
            get { return true; }
            set { _separateWindow = value; _loaded = true; Save(); }
        }

        public static string Server
        {
            // The start-up threads ask at once: one reads the file while the others wait for it.
            get { lock (typeof(AppSettings)) Load(); return _server; }
        }

        static void Load()
        {
            // The flag is set before reading, so a missing or unreadable file is not tried again.
            if (_loaded) return;
            _loaded = true;
            try
            {
                if (!File.Exists(FilePath)) return;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string t = (line ?? "").Trim();
                    // Substring(16) skips "separate_window=" exactly, and any value other than "1"
                    // means false.
                    if (t.StartsWith("separate_window=", StringComparison.OrdinalIgnoreCase))
                        _separateWindow = t.Substring(16).Trim() == "1";
                    else if (t.StartsWith("server=", StringComparison.OrdinalIgnoreCase) && t.Length > 7)
                        _server = t.Substring(7).Trim().TrimEnd('/');
                }
            }
            catch { }
        }

        static void Save()
        {
            // A failed write is ignored, and the value set in memory stays in use for this run.
            try { File.WriteAllText(FilePath, "separate_window=" + (_separateWindow ? "1" : "0") + Environment.NewLine); }
            catch { }
        }
    }
}
