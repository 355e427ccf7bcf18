using System;
using System.Globalization;
using System.IO;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Grading helpers: OfficeLate ke through raw get/set/call, typed reads,
    /// Word/Excel colour resolve aur colour-name match, aur debug log.
    /// </summary>
    internal static partial class GradeKit
    {
        // ---------------------------------------------------------------
        // raw binder access
        // ---------------------------------------------------------------

        public static object G(object o, string prop) { return OfficeLate.Get(o, prop); }
        public static object P(object o, params string[] path) { return OfficeLate.GetPath(o, path); }
        public static object I(object coll, object index)
        {
            if (coll == null) return null;
            // "Item" is called as a method first, and OfficeLate.Item is tried only when that
            // returns null.
            object r = OfficeLate.Call(coll, "Item", index);
            return r != null ? r : OfficeLate.Item(coll, index);
        }
        public static object C(object o, string m, params object[] a) { return OfficeLate.Call(o, m, a); }
        public static bool S(object o, string prop, object v) { return OfficeLate.Set(o, prop, v); }

        // ---------------------------------------------------------------
        // typed reads: har raw value numeric parse kar ke
        // numeric-vs-numeric compare.
        // ---------------------------------------------------------------

        public static bool IsNull(object v) { return v == null || v is DBNull; }

        /// <summary>
        /// Strings parse with the invariant culture, so "2.5" reads as 2.5 everywhere and "2,5"
        /// gives null. Other types go through Convert, and any failure returns null instead of
        /// throwing.
        /// </summary>
        public static double? Num(object v)
        {
            if (IsNull(v)) return null;
            double d;
            try
            {
                if (v is string)
                    return double.TryParse((string)v, NumberStyles.Float,
                        CultureInfo.InvariantCulture, out d) ? d : (double?)null;
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            catch { return null; }
        }
        /// <summary>
        /// The default is NaN, so Near on a missing value is false.
        /// </summary>
        public static double N(object v, double def = double.NaN) { var n = Num(v); return n.HasValue ? n.Value : def; }
        public static int Int(object v, int def = int.MinValue)
        {
            var n = Num(v);
            if (!n.HasValue) return def;
            // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            try { return (int)Math.Round(n.Value); } catch { return def; }
        }

        /// <summary>
        /// Office ka -1/0/1 chalan: numeric -1 ya 1 = TRUE. C# bool bhi
        /// seedha chalta hai.
        /// </summary>
        public static bool Tri(object v)
        {
            if (IsNull(v)) return false;
            if (v is bool) return (bool)v;
            int i = Int(v, 0);
            // Only -1 and 1 count as true; 0, -2 or any other number gives false.
            return i == -1 || i == 1;
        }
        public static bool IsFalse(object v)
        {
            if (IsNull(v)) return false;
            if (v is bool) return !(bool)v;
            // This is not the inverse of Tri: null and unparseable values are false in both. The
            // default of 1 keeps an unparseable value from reading as 0.
            return Int(v, 1) == 0;
        }
        public static string Str(object v)
        {
            return IsNull(v) ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A NaN on either side makes the result false.
        /// </summary>
        public static bool Near(double a, double b, double tol) { return !double.IsNaN(a) && Math.Abs(a - b) <= tol; }

        /// <summary>
        /// locale-proof double parse (InvariantCulture) — "24.8521229226712"
        /// jaisi value comma-decimal locale me bhi sahi parse hoti hai.
        /// Parse fail par def.
        /// </summary>
        public static double ParseD(string s, double def = double.NaN)
        {
            double v;
            return double.TryParse((s ?? "").Trim(), NumberStyles.Float,
                       CultureInfo.InvariantCulture, out v) ? v : def;
        }

        public static string Key(string s)
        {
            // "Dark Red" and "dark-red" both become "dark_red", while "darkred" stays different.
            return (s ?? "").Trim().ToLowerInvariant().Replace(' ', '_').Replace('-', '_');
        }

        public static string Squash(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in (s ?? "").ToLowerInvariant())
                if (char.IsLetterOrDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        /// <summary>"16.0" / "16.0.10417.20027" -> 16</summary>
        public static int Version(object app)
        {
            string ver = Str(G(app, "Version"));
            int dot = ver.IndexOf('.');
            int v;
            // "16.0.10417.20027" gives 16, and an empty or non-numeric version gives 0.
            return int.TryParse(dot > 0 ? ver.Substring(0, dot) : ver, out v) ? v : 0;
        }

        // ---------------------------------------------------------------
        // colour name -> comparable value
        // ---------------------------------------------------------------

        /// <summary>
        /// A resolved colour from Word OR Excel: a concrete RGB and/or an
        /// Office theme INDEX + tint. Office reports theme colours as a theme,
        /// so an RGB-only comparison would call a theme colour wrong.
        /// </summary>
        public sealed class Clr
        {
            public long Bgr = -1;      // R | G<<8 | B<<16, -1 = no RGB known
            public int Theme = -1;
            public double Tint;
            /// <summary>
            /// Readers set this false when no tint could be read, and ColorIs then accepts any tint
            /// of the matching theme.
            /// </summary>
            public bool TintKnown = true;
            public bool None;
            public long Raw = long.MinValue;   // the raw colour value exactly as Office returned it

            /// <summary>
            /// Each channel is -1 while Bgr is -1. Red sits in the low byte, so 0x0000FF gives R
            /// 255, Gc 0, B 0.
            /// </summary>
            public int R { get { return Bgr >= 0 ? (int)(Bgr & 255) : -1; } }
            public int Gc { get { return Bgr >= 0 ? (int)((Bgr >> 8) & 255) : -1; } }
            public int B { get { return Bgr >= 0 ? (int)((Bgr >> 16) & 255) : -1; } }

            public override string ToString()
            {
                // Raw is masked to 32 bits so a negative value prints as eight hex digits, e.g.
                // -16777216 as FF000000.
                return (None ? "NONE " : "") +
                       (Bgr >= 0 ? string.Format("#{0:X2}{1:X2}{2:X2}", R, Gc, B) : "#??????") +
                       (Theme >= 0 ? " theme=" + ThemeName(Theme) +
                                     (TintKnown ? " tint=" + Tint.ToString("0.00", CultureInfo.InvariantCulture) : " tint=?") : "") +
                       (Raw != long.MinValue ? string.Format(" raw=0x{0:X8}", Raw & 0xFFFFFFFFL) : "");
            }
        }

        /// <summary>
        /// These are reference RGB triples, and ColorIs accepts each channel within 8 of them.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<string, int[]> STD =
            new System.Collections.Generic.Dictionary<string, int[]>
        {
            { "dark_red",    new int[] { 192,   0,   0 } },
            { "red",         new int[] { 255,   0,   0 } },
            { "orange",      new int[] { 255, 192,   0 } },
            { "yellow",      new int[] { 255, 255,   0 } },
            { "light_green", new int[] { 146, 208,  80 } },
            { "green",       new int[] { 0,   176,  80 } },
            { "light_blue",  new int[] { 0,   176, 240 } },
            { "blue",        new int[] { 0,   112, 192 } },
            { "dark_blue",   new int[] { 0,    32,  96 } },
            { "purple",      new int[] { 112,  48, 160 } }
        };

        // 0 text1, 1 background1, 2 text2, 3 background2, 4..9 accent1..6
        private static readonly string[] THEME_NAMES =
        {
            "text1", "background1", "text2", "background2",
            "accent1", "accent2", "accent3", "accent4", "accent5", "accent6"
        };

        public static string ThemeName(int i)
        {
            // Indexes outside 0..9 print as "theme" plus the number, e.g. "theme12".
            return (i >= 0 && i < THEME_NAMES.Length) ? THEME_NAMES[i] : "theme" + i;
        }

        /// <summary>
        /// "text1" / "accent2" / "text2_darker25" / "accent5_lighter40" -> index + tint.
        /// The tint suffix is what a picker's "Accent 5, Lighter 40%" produces.
        /// </summary>
        public static bool ParseTheme(string want, out int idx, out double tint)
        {
            idx = -1; tint = 0.0;
            // Both "bg1" and "background1" end up as "background1": the first replace shortens,
            // and the second expands every "bg" back.
            string k = Key(want).Replace("background", "bg").Replace("bg", "background");
            string baseName = k, suffix = "";
            int us = k.IndexOf('_');
            // Splits at the first underscore, so "accent5_lighter40" gives base "accent5" and
            // suffix "lighter40".
            if (us > 0) { baseName = k.Substring(0, us); suffix = k.Substring(us + 1); }
            idx = Array.IndexOf(THEME_NAMES, baseName);
            if (idx < 0) return false;
            if (suffix == "") return true;
            double pct;
            // "lighter40" gives tint 0.40 and "darker25" gives -0.25.
            if (suffix.StartsWith("lighter") && double.TryParse(suffix.Substring(7), out pct)) { tint = pct / 100.0; return true; }
            if (suffix.StartsWith("darker") && double.TryParse(suffix.Substring(6), out pct)) { tint = -pct / 100.0; return true; }
            // An unrecognised suffix resets idx, so callers never see a half-parsed theme.
            idx = -1;
            return false;
        }

        public static bool IsColourName(string want)
        {
            string k = Key(want);
            if (STD.ContainsKey(k) || k == "white" || k == "black" || k == "pink" ||
                k == "gray" || k == "grey") return true;
            // A hash plus any six characters counts here; ColorIs returns false later if they are
            // not hex digits.
            if (k.StartsWith("#") && k.Length == 7) return true;
            int idx; double tint;
            return ParseTheme(k, out idx, out tint);
        }

        /// <summary>
        /// Does a resolved colour satisfy the grader's colour name?
        /// "none" means no colour; for lines (isFill false) a None colour also
        /// counts as black, the default line colour.
        /// </summary>
        public static bool ColorIs(Clr c, string want, bool isFill)
        {
            if (c == null) return false;
            string k = Key(want);
            // Empty or "any" accepts any RGB or theme colour that is not None.
            if (k == "" || k == "any")
                return !c.None && (c.Bgr >= 0 || c.Theme >= 0);
            if (k == "none" || k == "no_fill" || k == "automatic" || k == "auto")
                return c.None;
            if (k.StartsWith("#") && k.Length == 7)
            {
                int hr, hg, hb;
                if (!int.TryParse(k.Substring(1, 2), NumberStyles.HexNumber, null, out hr) ||
                    !int.TryParse(k.Substring(3, 2), NumberStyles.HexNumber, null, out hg) ||
                    !int.TryParse(k.Substring(5, 2), NumberStyles.HexNumber, null, out hb))
                    return false;
                // This needs a concrete RGB within 8 per channel, so "#FF0000" accepts R 247..255.
                // A theme-only colour with no RGB fails.
                return !c.None && RgbNear(c, hr, hg, hb, 8);
            }
            int[] stdc;
            if (STD.TryGetValue(k, out stdc))
            {
                // A theme colour passes a standard name only when its reader also filled Bgr.
                if (c.None) return false;
                if (RgbNear(c, stdc[0], stdc[1], stdc[2], 8)) return true;
                // "red": #EE0000 ke paas wala shade bhi accept
                return k == "red" && RgbNear(c, 238, 0, 0, 8);
            }
            // All three channels must be 248 or more, so 240,240,240 is not white.
            if (k == "white") return !c.None && c.Bgr >= 0 && c.R >= 248 && c.Gc >= 248 && c.B >= 248;
            if (k == "black")
            {
                if (c.None && !isFill) return true;   // lines are black by default
                return !c.None && c.Bgr >= 0 && c.R <= 12 && c.Gc <= 12 && c.B <= 12;
            }
            // Needs R of 220 or more, B of 150 or more, G of 100 or more, and R above B; e.g.
            // 255,192,203 passes.
            if (k == "pink") return !c.None && c.Bgr >= 0 && c.R >= 220 && c.B >= 150 && c.Gc >= 100 && c.R > c.B;
            if (k == "gray" || k == "grey")
            {
                if (c.None || c.Bgr < 0) return false;   // gray sirf concrete RGB par
                int mx = Math.Max(c.R, Math.Max(c.Gc, c.B));
                int mn = Math.Min(c.R, Math.Min(c.Gc, c.B));
                // Channels must be within 28 of each other and R within 80..225, so 128,128,128
                // passes and 240,240,240 does not.
                return (mx - mn) <= 28 && c.R >= 80 && c.R <= 225;
            }

            // theme reference: "accent2" or "accent2_lighter60"
            int tidx; double wantTint;
            if (ParseTheme(k, out tidx, out wantTint))
            {
                // Theme names never match on RGB; the theme index must be the same.
                if (c.None || c.Theme != tidx) return false;
                if (!c.TintKnown) return true;
                // Allows 0.035 either way, so "accent5_lighter40" accepts 0.365 to 0.435.
                return Math.Abs(c.Tint - wantTint) <= 0.035;
            }
            return false;
        }

        private static bool RgbNear(Clr c, int r, int g, int b, int tol)
        {
            if (c.Bgr < 0) return false;
            return Math.Abs(c.R - r) <= tol && Math.Abs(c.Gc - g) <= tol && Math.Abs(c.B - b) <= tol;
        }

        // ---------------------------------------------------------------
        // theme index mapping (the two apps number their themes differently)
        // ---------------------------------------------------------------

        /// <summary>
        /// Word theme number -> THEME_NAMES index:
        /// 0/13 text1, 1/12 background1, 2/15 text2, 3/14 background2,
        /// 4..9 accent1..6.
        /// </summary>
        public static int WordTheme(int t)
        {
            switch (t)
            {
                case 0: case 13: return 0;   // text1
                case 1: case 12: return 1;   // background1
                case 2: case 15: return 2;   // text2
                case 3: case 14: return 3;   // background2
                // Word numbers 10 and 11, negatives, and anything above 15 give -1.
                default: return (t >= 4 && t <= 9) ? t : -1;   // accent1..6 line up (4..9)
            }
        }

        /// <summary>
        /// Excel XlThemeColor: 1 dk1, 2 lt1, 3 dk2, 4 lt2, 5..10 accent1..6.
        /// Maps to the same 0..9 list Word uses.
        /// </summary>
        public static int ExcelTheme(int t)
        {
            switch (t)
            {
                case 1: return 1;
                case 2: return 0;
                case 3: return 3;
                case 4: return 2;
                // 5..10 shift down by one onto indexes 4..9, and anything outside 1..10 gives -1.
                default: return (t >= 5 && t <= 10) ? t - 1 : -1;
            }
        }

        // ---------------------------------------------------------------
        // colour readers
        // ---------------------------------------------------------------

        public static Clr WordColorFormat(object cf)
        {
            var c = new Clr();
            if (cf == null) { c.None = true; return c; }
            // A missing ObjectThemeColor reads as -1, which WordTheme maps to no theme.
            int th = Int(G(cf, "ObjectThemeColor"), -1);
            c.Theme = WordTheme(th);
            // Brightness is preferred. TintAndShade is read only when Brightness gives nothing,
            // and with neither the tint is marked unknown.
            double? tint = Num(G(cf, "Brightness"));
            if (!tint.HasValue) tint = Num(G(cf, "TintAndShade"));
            if (tint.HasValue) c.Tint = tint.Value; else c.TintKnown = false;
            double? rgb = Num(G(cf, "RGB"));
            // Values outside 0..0xFFFFFF, such as negative markers, leave Bgr at -1.
            if (rgb.HasValue && rgb.Value >= 0 && rgb.Value <= 0xFFFFFF) c.Bgr = (long)rgb.Value;
            return c;
        }

        /// <summary>
        /// Decode a numeric Word colour value: the automatic/none marker,
        /// a plain RGB (0..0xFFFFFF), or a theme-tagged value (mode byte 0xD?)
        /// whose tint is left unknown.
        /// </summary>
        public static Clr WordColorValue(object v)
        {
            var c = new Clr();
            var n = Num(v);
            // A null or unparseable value is treated as no colour.
            if (!n.HasValue) { c.None = true; return c; }
            long raw = (long)n.Value;
            // Both literals are the same 32-bit pattern 0xFF000000, once read as signed and once
            // as unsigned.
            if (raw == -16777216L || raw == 4278190080L)
            {
                c.None = true;
                return c;
            }
            if (raw >= 0 && raw <= 0xFFFFFF)
            {
                c.Bgr = raw;
                return c;
            }
            long u = raw & 0xFFFFFFFFL;
            int mode = (int)((u >> 24) & 0xFF);
            // A high nibble of 0xD tags a theme; the tint bytes are not decoded here.
            if ((mode & 0xF0) == 0xD0)
            {
                c.Theme = WordTheme(mode & 0xF);
                c.TintKnown = false;
            }
            return c;
        }

        /// <summary>
        /// A theme-tagged colour value, bytes [mode][0][brightness][shade]:
        ///   mode 0xD?   low nibble = Word theme number
        ///   shade != 255       -> tint = 1 - shade / 255
        ///   else bright != 255 -> tint = -(1 - bright / 255)
        /// </summary>
        public static bool DecodeWordTheme(double raw, out int theme, out double tint)
        {
            theme = -1; tint = 0.0;
            if (double.IsNaN(raw)) return false;
            // Masking to 32 bits makes a negative int from COM and its unsigned long form decode
            // the same.
            long u = (long)raw & 0xFFFFFFFFL;
            int mode = (int)((u >> 24) & 0xFF);
            if ((mode & 0xF0) != 0xD0) return false;    // RGB values never look like this
            if (((u >> 16) & 0xFF) != 0) return false;  // a theme value has this byte = 0
            // For example, bytes D4 00 FF BF give accent1 with shade 191/255 = 0.749 and tint
            // 0.251, while D4 00 BF FF gives tint -0.251.
            double bright = ((u >> 8) & 0xFF) / 255.0;
            double shade = (u & 0xFF) / 255.0;
            theme = WordTheme(mode & 0xF);
            if (theme < 0) return false;
            // When both bytes differ from 255, only shade is used.
            if (shade != 1.0) tint = 1.0 - shade;
            else if (bright != 1.0) tint = -(1.0 - bright);
            return true;
        }

        /// <summary>
        /// Font colour: a theme-tagged Font.Color wins; otherwise the
        /// TextColor format, then a plain RGB from Font.Color, then a theme
        /// decoded from the raw value.
        /// </summary>
        public static Clr WordFontColor(object font)
        {
            object tcf = G(font, "TextColor");
            // Without TextColor the start is an empty Clr: no theme, no RGB, and a tint known as
            // 0.
            var c = tcf != null ? WordColorFormat(tcf) : new Clr();
            double d = N(G(font, "Color"), double.NaN);
            // Raw only feeds ToString for the log.
            if (!double.IsNaN(d)) c.Raw = (long)d;

            int theme; double t;
            // A theme-tagged Font.Color overrides whatever TextColor reported, including None.
            if (DecodeWordTheme(d, out theme, out t))
            {
                c.Theme = theme; c.None = false;
                // Low 16 bits all 0xFF means neither brightness nor shade was set. The tint is
                // then unknown, so any tint of that theme matches.
                if ((((long)d) & 0xFFFFL) != 0xFFFFL) { c.Tint = t; c.TintKnown = true; }
                else                                  { c.Tint = 0.0; c.TintKnown = false; }
                return c;
            }
            // The automatic marker sets None only when TextColor gave no theme.
            if (!double.IsNaN(d) && ((long)d) == -16777216L && c.Theme < 0) { c.None = true; }
            // A non-negative Font.Color fills Bgr only when TextColor gave none.
            if (c.Bgr < 0 && !double.IsNaN(d) && d >= 0) c.Bgr = (long)d;

            // As a last try, WordColorValue may still find a theme tag or the automatic marker in
            // the raw value.
            if (c.Theme < 0 && c.Bgr < 0 && !c.None)
            {
                Clr who = WordColorValue(G(font, "Color"));
                if (who.Theme >= 0) { c.Theme = who.Theme; c.TintKnown = false; }
                if (who.None) c.None = true;
            }
            return c;
        }

        public static Clr ExcelColor(object o, bool isInterior)
        {
            var c = new Clr();
            if (o == null) { c.None = true; return c; }
            if (isInterior)
            {
                // A missing ColorIndex reads as 0 and a missing Pattern as Solid, so an unreadable
                // property never marks the fill as none.
                int ci = Int(G(o, "ColorIndex"), 0);
                int pat = Int(G(o, "Pattern"), (int)XlPattern.Solid);
                if (ci == (int)XlColorIndex.None || pat == (int)XlPattern.None) { c.None = true; return c; }
            }
            else
            {
                // Automatic sets None, but Color is still read below, so a Clr can carry both None
                // and an RGB; ColorIs checks None first.
                if (Int(G(o, "ColorIndex"), 0) == (int)XlColorIndex.Automatic) c.None = true;
            }

            double? col = Num(G(o, "Color"));
            // A negative Color leaves Bgr at -1.
            if (col.HasValue && col.Value >= 0) c.Bgr = (long)col.Value;

            // A missing ThemeColor reads as -1 and maps to no theme.
            int th = Int(G(o, "ThemeColor"), -1);
            c.Theme = ExcelTheme(th);
            double? tint = Num(G(o, "TintAndShade"));
            if (tint.HasValue) c.Tint = tint.Value; else c.TintKnown = false;
            return c;
        }

        // ---------------------------------------------------------------
        // diagnostics log (AppData)
        // ---------------------------------------------------------------

        private static string Dir
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ObdeLor");
            }
        }

        private static bool? _on;
        public static bool LogOn
        {
            get
            {
                // The flag file is checked once, so creating or deleting debug-on.txt takes effect
                // only in a new process.
                if (_on.HasValue) return _on.Value;
                try { _on = File.Exists(Path.Combine(Dir, "debug-on.txt")); }
                catch { _on = false; }
                return _on.Value;
            }
        }

        /// <summary>
        /// ALWAYS-ON, rotating (file ~300 KB se badi ho to delete). debug-on.txt
        /// se gated nahi, aur kabhi throw nahi karta.
        /// </summary>
        public static void LogAlways(string msg)
        {
            try
            {
                Directory.CreateDirectory(Dir);
                string path = Path.Combine(Dir, "grade-debug.txt");
                FileInfo fi = new FileInfo(path);
                // Files over 300000 bytes are deleted before the append, so the log starts over
                // and older lines are lost.
                if (fi.Exists && fi.Length > 300000) fi.Delete();
                // Uses the full date here, because this file can span days.
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + msg + Environment.NewLine);
            }
            catch { /* never block grading on a log write */ }
        }

        public static void Log(string msg)
        {
            // Writes the same file as LogAlways, but only when debug-on.txt existed at the first
            // check.
            if (!LogOn) return;
            try
            {
                Directory.CreateDirectory(Dir);
                string path = Path.Combine(Dir, "grade-debug.txt");
                File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss") + "  " + msg + Environment.NewLine);
            }
            catch { }
        }
    }
}
