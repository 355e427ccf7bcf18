/*
 * Rewrites a Word document's Hindi passage from Unicode into Kruti Dev through late-bound Office
 * calls. Each paragraph range is read, its Devanagari words are converted with
 * KrutiUnicode.FromUnicode, and the new text is written back. Latin words are left as they are and
 * their document offsets are recorded. The whole document is then given the installed Kruti Dev
 * font, and the recorded Latin ranges are set back to Calibri. FontName looks up the font once and
 * caches the result, even when no font is found.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObdeLor.OfficeTrainer
{
    // Word document ke Unicode Hindi paragraphs ko Kruti Dev encoding + font mein badalta hai;
    // angrezi shabd Calibri mein rehte hain.
    internal static class KrutiWord
    {
        /// <summary>
        /// When false, Apply only logs and returns false without touching the document.
        /// </summary>
        public static bool Enabled = true;
        private static string _font;
        private static bool _looked;

        // system par installed Kruti Dev font ka naam (ek hi baar dhoondho)
        public static string FontName
        {
            get
            {
                if (_looked) return _font;
                // _looked is set before the search, so a failed or empty lookup is cached as null
                // and not repeated.
                _looked = true;
                try
                {
                    var fams = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var fc = new System.Drawing.Text.InstalledFontCollection())
                        foreach (var f in fc.Families) fams.Add(f.Name);
                    // Candidate names are checked in order and matched case-insensitively; the
                    // first installed one wins.
                    foreach (var c in new[] { "DevLys 010", "Devlys 010", "Kruti Dev 010", "KrutiDev 010", "Kruti Dev 010 Regular" })
                        if (fams.Contains(c)) { _font = c; break; }
                }
                catch (Exception ex)
                {
                    try { DialogRescue.Log("kruti font check fail: " + ex.Message); } catch { }
                }
                try { DialogRescue.Log("kruti font = " + (_font ?? "(nahi mila — Unicode hi rahega)")); } catch { }
                return _font;
            }
        }

        /// <summary>
        /// Returns true only after at least one paragraph was rewritten and the fonts were applied.
        /// After an exception it returns whether any paragraph had already changed. The paragraphs
        /// argument is used only for the majority-Devanagari check; the conversion reads the
        /// document's own paragraphs.
        /// </summary>
        public static bool Apply(object doc, IList<string> paragraphs)
        {
            if (!Enabled)
            {
                try { DialogRescue.Log("kruti: exam ka Word font = Unicode (admin)"); } catch { }
                return false;
            }
            if (doc == null || paragraphs == null || paragraphs.Count == 0) return false;
            if (!KrutiUnicode.IsUnicodeHindi(string.Join(" ", paragraphs))) return false;
            string font = FontName;
            if (font == null) return false;

            var latinRanges = new List<int[]>();
            bool any = false;
            int done = 0, skip = 0;
            int pc = 0;
            try
            {
                object paras = OfficeLate.Get(doc, "Paragraphs");
                pc = ToInt(OfficeLate.Get(paras, "Count"));

                // Word collections are 1-based.
                for (int i = 1; i <= pc; i++)
                {
                    object r = OfficeLate.Get(GradeKit.I(paras, i), "Range");
                    if (r == null) { skip++; continue; }
                    // A duplicate range is used, so moving its End leaves the paragraph's own
                    // range untouched.
                    object dup = OfficeLate.Get(r, "Duplicate") ?? r;
                    string txt = Convert.ToString(OfficeLate.Get(dup, "Text")) ?? "";
                    // paragraph ke aakhir ka \r/\x07 range se bahar rakho
                    int tail = 0;
                    while (tail < txt.Length && (txt[txt.Length - 1 - tail] == '\r' || txt[txt.Length - 1 - tail] == '\x07')) tail++;
                    if (tail > 0)
                    {
                        int e0 = ToInt(OfficeLate.Get(dup, "End"));
                        OfficeLate.Set(dup, "End", e0 - tail);
                        txt = txt.Substring(0, txt.Length - tail);
                    }
                    // A paragraph without Devanagari is not changed; its whole span is recorded so
                    // it goes back to Calibri.
                    if (!HasDeva(txt)) { latinRanges.Add(new[] { ToInt(OfficeLate.Get(dup, "Start")), ToInt(OfficeLate.Get(dup, "End")) }); continue; }
                    List<int[]> latinHere;
                    string kd = ToKruti(txt, out latinHere);
                    // Start is read after earlier paragraphs were rewritten, so the offsets
                    // already include their changes in length. Adding the ToKruti offsets gives
                    // document positions.
                    int p0 = ToInt(OfficeLate.Get(dup, "Start"));
                    // If the write fails, the paragraph's old span is recorded as Latin.
                    if (!OfficeLate.Set(dup, "Text", kd)) { skip++; latinRanges.Add(new[] { p0, p0 + txt.Length }); continue; }
                    any = true; done++;
                    foreach (int[] l in latinHere) latinRanges.Add(new[] { p0 + l[0], p0 + l[1] });
                }
                if (!any)
                {
                    try { DialogRescue.Log("kruti: kuch nahi badla (paragraphs=" + pc + ", padh nahi paaye=" + skip + ")"); } catch { }
                    return false;
                }

                // poore document par Kruti Dev font, phir angrezi shabd wapas Calibri mein
                OfficeLate.Set(OfficeLate.Get(OfficeLate.Get(doc, "Content"), "Font"), "Name", font);
                foreach (int[] l in latinRanges)
                {
                    object rng = OfficeLate.Call(doc, "Range", new object[] { l[0], l[1] });
                    if (rng != null) OfficeLate.Set(OfficeLate.Get(rng, "Font"), "Name", "Calibri");
                }
                // Clears Word's undo stack.
                try { OfficeLate.Call(doc, "UndoClear", new object[0]); } catch { }
                try { DialogRescue.Log("word passage -> " + font + " (" + done + " / " + pc + " paragraph badle, " + skip + " chhoote, " + latinRanges.Count + " angrezi shabd)"); } catch { }
                return true;
            }
            catch (Exception ex)
            {
                try { DialogRescue.Log("kruti apply fail: " + ex); } catch { }
                return any;
            }
        }

        // shabd-shabd Kruti Dev mein; angrezi shabd waise hi, unki jagah 'latin' mein
        internal static string ToKruti(string t, out List<int[]> latin)
        {
            // Offsets are taken from the output builder, so they match the converted text.
            // Example: "राम ok" becomes "jke ok" with the Latin span [4, 6].
            latin = new List<int[]>();
            var sb = new StringBuilder(t.Length + 16);
            int i = 0;
            while (i < t.Length)
            {
                if (char.IsWhiteSpace(t[i])) { sb.Append(t[i]); i++; continue; }
                int s = i;
                while (i < t.Length && !char.IsWhiteSpace(t[i])) i++;
                string w = t.Substring(s, i - s);
                if (IsLatinWord(w))
                {
                    latin.Add(new[] { sb.Length, sb.Length + w.Length });
                    sb.Append(w);
                }
                else sb.Append(KrutiUnicode.FromUnicode(w));
            }
            return sb.ToString();
        }

        private static bool IsLatinWord(string w)
        {
            foreach (char c in w)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) return true;
                // A word containing any ASCII letter or any of these symbols is treated as Latin
                // and left unconverted, even if it also holds Devanagari.
                if ("%#@&*+=<>[]{}|~^_`$\\".IndexOf(c) >= 0) return true;
            }
            return false;
        }

        internal static bool HasDeva(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char c in s) if (c >= '\u0900' && c <= '\u097F') return true;
            return false;
        }

        private static int ToInt(object o)
        {
            // Null or unconvertible values become 0.
            try { return o == null ? 0 : Convert.ToInt32(o); }
            catch { return 0; }
        }
    }
}
