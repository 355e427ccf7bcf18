using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Bundled .ttf fonts (exe folder aur fonts\ subfolder) gdi32
    /// AddFontResourceEx (FR_PRIVATE) se sirf is process ke liye load hoti
    /// hain — koi system-wide install nahi. Unload par RemoveFontResourceEx
    /// se cleanup.
    /// </summary>
    internal static class FontInstaller
    {
        /// <summary>
        /// With this flag the fonts are visible to this process only and go away when it exits.
        /// RemoveFontResourceEx must get the same path and flag to undo the add.
        /// </summary>
        private const int FR_PRIVATE = 0x10;

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int AddFontResourceEx(string lpszFilename, int fl, IntPtr pdv);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool RemoveFontResourceEx(string lpszFilename, int fl, IntPtr pdv);

        /// <summary>
        /// Holds only paths that AddFontResourceEx accepted, so Unload removes exactly what was
        /// added.
        /// </summary>
        private static readonly List<string> _loadedFiles = new List<string>();
        /// <summary>Font files se parhe gaye asal family names (metadata).</summary>
        public static readonly List<string> LoadedFamilies = new List<string>();

        /// <summary>exe folder aur fonts\ subfolder me sab .ttf load karo.</summary>
        public static void LoadBundled()
        {
            try
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                DialogRescue.Log("font: exe folder = " + dir);
                // The exe folder is scanned before fonts\, and a family found in both keeps a
                // single LoadedFamilies entry.
                foreach (string folder in new[] { dir, Path.Combine(dir, "fonts") })
                {
                    if (!Directory.Exists(folder)) continue;
                    foreach (string f in Directory.GetFiles(folder, "*.ttf"))
                    {
                        // Each file has its own try, so one unreadable file does not stop the
                        // scan.
                        try
                        {
                            // The name is recorded even when the system already has the family, so
                            // ResolveFamily's passes over LoadedFamilies still see it.
                            string fam = ReadFamilyName(f);
                            if (!string.IsNullOrEmpty(fam) && !LoadedFamilies.Contains(fam))
                                LoadedFamilies.Add(fam);

                            // Agar yeh family pehle se system me installed hai,
                            // private load karne ki zaroorat nahi — installed
                            // version hi use hoga.
                            if (!string.IsNullOrEmpty(fam) && SystemHasFamily(fam))
                            {
                                DialogRescue.Log("font: " + Path.GetFileName(f) + " -> system me pehle se hai (\"" + fam + "\") — private load skip");
                                continue;
                            }

                            // Returns the number of fonts added, and 0 means the file was not
                            // loaded.
                            int n = AddFontResourceEx(f, FR_PRIVATE, IntPtr.Zero);
                            DialogRescue.Log("font: " + Path.GetFileName(f) + " -> " +
                                             (n > 0 ? "private load OK" : "FAILED"));
                            if (n > 0) _loadedFiles.Add(f);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex) { DialogRescue.Log("font load ERROR: " + ex.Message); }

            // Counts only files loaded privately; files skipped because the system has the family
            // are not counted.
            if (_loadedFiles.Count == 0)
                DialogRescue.Log("font: koi .ttf nahi mili — exe folder me DevLys010.ttf rakhein");
            else
                DialogRescue.Log("font: " + _loadedFiles.Count + " file(s) load, families = " +
                                 string.Join(" | ", LoadedFamilies.ToArray()));
        }

        /// <summary>
        /// Font file ka asal family naam PrivateFontCollection se padho;
        /// na mile to null.
        /// </summary>
        private static string ReadFamilyName(string file)
        {
            try
            {
                using (var coll = new System.Drawing.Text.PrivateFontCollection())
                {
                    coll.AddFontFile(file);
                    // Only the first family of a multi-family file is returned.
                    if (coll.Families.Length != 0)
                        return coll.Families[0].Name;
                }
            }
            catch { }
            return null;
        }

        private static bool SystemHasFamily(string family)
        {
            try
            {
                // This is an exact name match that ignores case; the fuzzy matching lives in
                // ResolveFamilyCore.
                using (var col = new System.Drawing.Text.InstalledFontCollection())
                    foreach (System.Drawing.FontFamily f in col.Families)
                        if (string.Equals(f.Name, family, StringComparison.OrdinalIgnoreCase)) return true;
            }
            catch { }
            return false;
        }

        public static void Unload()
        {
            // Both lists are cleared, so LoadBundled can run again after Unload.
            foreach (string f in _loadedFiles)
            {
                try { RemoveFontResourceEx(f, FR_PRIVATE, IntPtr.Zero); } catch { }
            }
            _loadedFiles.Clear();
            LoadedFamilies.Clear();
        }

        /// <summary>
        /// Asal installed family naam do (fuzzy: spaces/underscores hata kar,
        /// case-insensitive, contains match). Pehle system me installed fonts,
        /// phir humne apni bundled file se khud load ki families.
        /// </summary>
        public static string ResolveFamily(string wanted)
        {
            string r = ResolveFamilyCore(wanted);
            DialogRescue.Log("font resolve: \"" + wanted + "\" -> " + (r ?? "NOT FOUND"));
            return r;
        }

        private static string ResolveFamilyCore(string wanted)
        {
            if (string.IsNullOrEmpty(wanted)) return null;
            // Squash makes "Dev Lys_010" equal "devlys010". A name with no letters or digits
            // squashes to "", which every name contains, so the contains passes return the first
            // family they reach.
            string want = Squash(wanted);
            try
            {
                // Passes run strictest first and the first hit wins: exact squashed match on
                // installed, then on loaded, then contains both ways on loaded, then installed
                // names containing the wanted one, then the Font constructor.
                using (var col = new System.Drawing.Text.InstalledFontCollection())
                    foreach (System.Drawing.FontFamily f in col.Families)
                        if (Squash(f.Name) == want) return f.Name;
            }
            catch { }
            foreach (string f in LoadedFamilies)
                if (Squash(f) == want) return f;
            // fuzzy: contains (file se "Dev_Lys010" -> family naam isse badi)
            foreach (string f in LoadedFamilies)
                if (Squash(f).Contains(want) || want.Contains(Squash(f))) return f;
            try
            {
                using (var col = new System.Drawing.Text.InstalledFontCollection())
                    foreach (System.Drawing.FontFamily f in col.Families)
                        if (Squash(f.Name).Contains(want)) return f.Name;
            }
            catch { }
            // Aakhri chance: GDI FontFamily constructor user ke diye naam ko
            // khud resolve kar leta hai (family list me exact na milne par bhi).
            try
            {
                // For an unknown name Font substitutes another family, and the name check rejects
                // that substitute.
                using (var f = new System.Drawing.Font(wanted, 12f))
                    if (string.Equals(f.FontFamily.Name, wanted, StringComparison.OrdinalIgnoreCase))
                        return wanted;
            }
            catch { }
            return null;
        }

        private static string Squash(string s)
        {
            if (s == null) return "";
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s) if (char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
            return sb.ToString();
        }

        public static bool Available(string family)
        {
            // Every call goes through ResolveFamily and writes a log line.
            return ResolveFamily(family) != null;
        }
    }
}
