using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Graders, guides aur PreFormat ke shared helpers: format spec ("bold, fill=yellow"),
    /// lambai (1in / 2.5cm / 10mm / 12pt), rang ka naam -> RGB, Office ColorFormat padhna aur
    /// generic property check. GradeKit ke static naam yahan dobara nahi (PptDynamicGrader dono
    /// ko using static se leta hai).
    /// </summary>
    internal static class GradePlus
    {
        /// <summary>Format spec ka ek item: "no_bold" -> Key no_bold, Base bold, Not.</summary>
        public sealed class Item
        {
            public string Key = "", Base = "", Val = "";
            public bool Not;
            public override string ToString() { return Key + (Val != "" ? "=" + Val : ""); }
        }

        // "key=" ki shuruaat (comma / space ke baad naya item yahin se)
        private static readonly Regex KeyStart = new Regex(@"^\s*[A-Za-z_][A-Za-z0-9_]*\s*=", RegexOptions.CultureInvariant);
        private static readonly Regex LenRx = new Regex(@"^([+-]?(?:\d+\.?\d*|\.\d+))\s*(in|inch|inches|""|cm|mm|pt)?$",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// "bold, fill=yellow, no_italic" ya "header=Page 1, Ch 2; bold". Spec me ';' ho to sirf
        /// ';' hi item alag karta hai. Warna ',' alag karta hai — par kisi value ke beech bina
        /// space wala ',' value ka hissa hai ("validation=list:Yes,No", "numfmt=#,##0") jab tak
        /// uske baad "key=" na ho. Value ke baad space + "key=" bhi naya item hai ("left=1in
        /// align=center"). "no_" / "not " aage ho to item ulta (Not).
        /// </summary>
        public static List<Item> Spec(string spec)
        {
            var items = new List<Item>();
            string s = spec ?? "";
            var parts = new List<string>();
            if (s.IndexOf(';') >= 0) parts.AddRange(s.Split(';'));
            else
            {
                var cur = new StringBuilder();
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    bool hasVal = cur.ToString().IndexOf('=') >= 0;
                    string rest = s.Substring(i + 1);
                    if (c == ',' && !(hasVal && rest.Length > 0 && !char.IsWhiteSpace(rest[0]) && !KeyStart.IsMatch(rest)))
                    { parts.Add(cur.ToString()); cur.Length = 0; continue; }
                    if (char.IsWhiteSpace(c) && hasVal && KeyStart.IsMatch(rest))
                    { parts.Add(cur.ToString()); cur.Length = 0; continue; }
                    cur.Append(c);
                }
                parts.Add(cur.ToString());
            }
            foreach (string raw in parts)
            {
                string p = raw.Trim();
                if (p == "") continue;
                int eq = p.IndexOf('=');
                var it = new Item
                {
                    Key = GradeKit.Key(eq >= 0 ? p.Substring(0, eq) : p),
                    Val = eq >= 0 ? p.Substring(eq + 1).Trim() : ""
                };
                it.Not = it.Key.StartsWith("no_") || it.Key.StartsWith("not_");
                it.Base = it.Not ? it.Key.Substring(it.Key.IndexOf('_') + 1) : it.Key;
                if (it.Key != "") items.Add(it);
            }
            return items;
        }

        /// <summary>
        /// Lambai points me: "1in" / 1.5" / "2.54cm" / "25.4mm" / "72pt"; bina unit ka number
        /// inch (× perInch). Khaali ya galat par NaN.
        /// </summary>
        public static double Len(string s, double perInch)
        {
            Match m = LenRx.Match((s ?? "").Trim());
            double d;
            if (!m.Success || !double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return double.NaN;
            switch (m.Groups[2].Value.ToLowerInvariant())
            {
                case "cm": return d * perInch / 2.54;
                case "mm": return d * perInch / 25.4;
                case "pt": return d * perInch / 72.0;
                default: return d * perInch;   // "", in, inch, inches, "
            }
        }

        /// <summary>Value apni unit ke saath hai (jo Len samajhta hai)?</summary>
        public static bool HasUnit(string s)
        {
            Match m = LenRx.Match((s ?? "").Trim());
            return m.Success && m.Groups[2].Value != "";
        }

        /// <summary>
        /// Rang ka naam ya "#RRGGBB" -> R | G&lt;&lt;8 | B&lt;&lt;16; anjaan par -1. Wahi reference rang
        /// jo GradeKit.ColorIs maanta hai. Theme naam caller khud sambhalte hain.
        /// </summary>
        public static int Bgr(string colour)
        {
            string k = GradeKit.Key(colour);
            int[] c;
            if (GradeKit.STD.TryGetValue(k, out c)) return c[0] | c[1] << 8 | c[2] << 16;
            switch (k)
            {
                case "white": return 0xFFFFFF;
                case "black": return 0;
                case "pink": return 255 | 192 << 8 | 203 << 16;
                case "gray": case "grey": return 128 | 128 << 8 | 128 << 16;
            }
            int rgb;
            if (k.Length == 7 && k[0] == '#' && int.TryParse(k.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                return (rgb >> 16) & 255 | (rgb & 0xFF00) | (rgb & 255) << 16;
            return -1;
        }

        /// <summary>
        /// Office ColorFormat (MsoThemeColorIndex: 1/13 text1, 2/14 bg1, 3/15 text2, 4/16 bg2,
        /// 5..10 accent1..6) -> Clr. Tint Brightness se, warna TintAndShade se. Kabhi null nahi.
        /// </summary>
        public static GradeKit.Clr MsoColor(object colorFormat)
        {
            var c = new GradeKit.Clr();
            if (colorFormat == null) { c.None = true; return c; }
            int t = GradeKit.Int(GradeKit.G(colorFormat, "ObjectThemeColor"), 0);
            c.Theme = t >= 1 && t <= 10 ? t - 1 : t >= 13 && t <= 16 ? t - 13 : -1;
            double? tint = GradeKit.Num(GradeKit.G(colorFormat, "Brightness"));
            if (!tint.HasValue) tint = GradeKit.Num(GradeKit.G(colorFormat, "TintAndShade"));
            if (tint.HasValue) c.Tint = tint.Value; else c.TintKnown = false;
            double? rgb = GradeKit.Num(GradeKit.G(colorFormat, "RGB"));
            if (rgb.HasValue && rgb.Value >= 0 && rgb.Value <= 0xFFFFFF) c.Bgr = (long)rgb.Value;
            return c;
        }

        /// <summary>
        /// Generic property check. path = "[root.]Name.Name(i).Name" (root: roots ki key, warna
        /// defaultRoot); index "n" = paragraph / slide number n. Padhi hui value see me
        /// "prop[1]='..'" likhi jaati hai. want: true/false/yes/no/on/off, number (unit ho to
        /// points), rang ka naam (ppt: ColorFormat / RGB, Word: WdColor), warna text (case ke bina).
        /// </summary>
        public static bool Prop(Dictionary<string, object> roots, string defaultRoot, string path, string want, int n, bool ppt, Action<string> see)
        {
            try
            {
                string[] segs = (path ?? "").Trim().Split('.');
                if (segs[0].Trim() == "") { see("prop: path khali"); return false; }
                object o = null;
                int start = 0;
                foreach (var kv in roots)
                    if (string.Equals(kv.Key, segs[0].Trim(), StringComparison.OrdinalIgnoreCase)) { o = kv.Value; start = 1; }
                if (start == 0) roots.TryGetValue(defaultRoot, out o);
                for (int i = start; i < segs.Length && o != null; i++)
                {
                    Match m = Regex.Match(segs[i].Trim(), @"^(\w+)\s*(?:[(\[]\s*([^)\]]*?)\s*[)\]])?$");
                    if (!m.Success) { see("prop: '" + segs[i] + "' samajh nahi aaya"); return false; }
                    o = GradeKit.G(o, m.Groups[1].Value);
                    if (m.Groups[2].Success)
                    {
                        string a = m.Groups[2].Value;
                        int idx;
                        object key = a == "n" ? Math.Max(1, n) : int.TryParse(a, out idx) ? (object)idx : a.Trim('"', '\'');
                        o = GradeKit.I(o, key);
                    }
                }
                if (o is bool) o = (bool)o ? -1 : 0;
                see("prop[1]='" + GradeKit.Str(o) + "'");
                if (GradeKit.IsNull(o)) return false;

                string w = (want ?? "").Trim(), k = GradeKit.Key(w);
                if (k == "true" || k == "yes" || k == "on") return GradeKit.Tri(o);
                if (k == "false" || k == "no" || k == "off") return GradeKit.IsFalse(o);
                double got = GradeKit.N(o), num = GradeKit.ParseD(w);
                if (HasUnit(w)) return GradeKit.Near(got, Len(w, 72), 0.5);
                if (!double.IsNaN(num)) return GradeKit.Near(got, num, 0.01);
                if (GradeKit.IsColourName(w))
                {
                    GradeKit.Clr c = !double.IsNaN(got) ? (ppt ? new GradeKit.Clr { Bgr = (long)got } : GradeKit.WordColorValue(o))
                                   : ppt ? MsoColor(o) : GradeKit.WordColorFormat(o);
                    see("prop color=" + c);
                    return GradeKit.ColorIs(c, w, true);
                }
                return string.Equals(GradeKit.Str(o).Trim(), w, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex) { see("prop fail: " + ex.Message); return false; }
        }
    }
}
