/*
 * Converts Hindi between the Kruti Dev keyboard encoding and Unicode Devanagari, and counts typing
 * mistakes in raw Kruti Dev text. ToUnicode first moves the ि code 'f' and the reph code 'Z' into
 * Unicode order, then runs the ordered Map replacements over the text. FromUnicode splits Unicode
 * text into consonant clusters with their signs and maps each one through a reverse dictionary
 * that Rev builds lazily from the same Map. NormalizeToUnicode and the detection helpers decide
 * which direction applies. The error counters scan raw text against FormRules and RepeatKeys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    // =====================================================================
    //  Kruti Dev <-> Unicode Hindi converter (pure C#, no Office involved)
    // =====================================================================
    internal static class KrutiUnicode
    {
        private const char Halant = '\u094D';
        private const char Nukta = '\u093C';
        private const char IMatra = '\u093F';

        /// <summary>
        /// True only when characters in the Devanagari block strictly outnumber ASCII letters;
        /// digits, punctuation and Latin-1 symbols count for neither side. Example: "नमस्ते ok" has
        /// 6 Devanagari characters against 2 letters, so the result is true. Kruti Dev text is
        /// mostly ASCII, so it usually gives false.
        /// </summary>
        public static bool IsUnicodeHindi(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            int dev = 0, lat = 0;
            foreach (char c in text)
            {
                if (c >= '\u0900' && c <= '\u097F') dev++;
                else if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) lat++;
            }
            return dev > lat;
        }

        /// <summary>
        /// Works word by word, splitting on whitespace. A word with any Devanagari character counts
        /// only as Devanagari, even if it also has letters. Returns true as soon as both kinds have
        /// been seen.
        /// </summary>
        public static bool IsMixed(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            bool dev = false, lat = false;
            foreach (string w in text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (HasDevanagari(w)) dev = true; else if (HasLetters(w)) lat = true;
                if (dev && lat) return true;
            }
            return false;
        }
        private static bool HasDevanagari(string w) { foreach (char c in w) if (c >= '\u0900' && c <= '\u097F') return true; return false; }
        /// <summary>
        /// Also accepts the Latin-1 range U+00C0–U+00FF, which covers some of the non-ASCII codes
        /// in Map.
        /// </summary>
        private static bool HasLetters(string w)
        {
            foreach (char c in w)
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '\u00C0' && c <= '\u00FF')) return true;
            return false;
        }

        // jo shabd pehle se Devanagari hai vo waisa hi rahe, baaki Kruti Dev se Unicode mein
        public static string NormalizeToUnicode(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var sb = new StringBuilder(text.Length + 32);
            int i = 0;
            while (i < text.Length)
            {
                // Whitespace is copied one character at a time, so the original spacing and line
                // breaks survive.
                if (char.IsWhiteSpace(text[i])) { sb.Append(text[i]); i++; continue; }
                int s = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
                string w = text.Substring(s, i - s);
                // Any word with a Devanagari character passes through unchanged; only the other
                // words go through ToUnicode.
                sb.Append(HasDevanagari(w) ? w : ToUnicode(w));
            }
            return sb.ToString();
        }
        // ---- Kruti Dev -> Unicode ----
        public static string ToUnicode(string src)
        {
            if (string.IsNullOrEmpty(src)) return src;
            // Leading and trailing whitespace are split off and re-attached at the end, so
            // whitespace-only input comes back unchanged.
            string lead = Regex.Match(src, @"^\s*").Value;
            string tail = Regex.Match(src, @"\s*$").Value;
            int len = src.Length - lead.Length - tail.Length;
            if (len <= 0) return src;
            string t = src.Substring(lead.Length, len);
            // The two-space padding on each side keeps UnitLength and the Substring calls in range
            // when 'f' is the last code, and keeps the reph insertion point above zero. Trim
            // removes the padding again.
            t = "  " + t + "  ";
            // 'f' (ि ki matra) ko agle akshar ke baad lao
            int idx = t.LastIndexOf('f');
            // Scans backward from the last 'f' and moves each one past the unit that follows it.
            // Example: "fd" becomes "df", then "dि", and Map turns that into "कि". The search
            // resumes before the old position so a moved 'f' is not picked up again.
            while (idx != -1)
            {
                int len1 = UnitLength(t, idx + 1);
                t = t.Substring(0, idx) + t.Substring(idx + 1, len1) + "f" + t.Substring(idx + 1 + len1);
                idx = idx - 2 < 0 ? -1 : t.LastIndexOf('f', idx - 2);
            }
            // Turning the moved 'f' into ि here means the later Map pass never reads it as a code.
            t = t.Replace("f", "ि").Trim();
            // reph (Z) ko pehle wale akshar ke shuru mein 'j~' banakar lao - matra/ि ke peechhe
            t = "  " + t.Replace("bZ", "Ã") + "  ";
            idx = t.IndexOf('Z');
            // Each 'Z' is removed and "j~" is inserted at the start of the syllable before it,
            // stepping back over matra codes and ि. Example: in "  deZ  " the Z at index 4 is
            // removed, 'e' is not a matra, and "j~" goes in at index 3, giving "dj~e", which
            // becomes "कर्म".
            while (idx != -1)
            {
                t = t.Remove(idx, 1);
                int pos = idx - 1;
                while (pos > 0 && (IsMatra(t[pos]) || t[pos] == 'ि')) pos--;
                if (pos > 0 && t[pos] == 'k' && HalfForms.Contains(t[pos - 1])) pos--;
                t = t.Insert(pos, "j~");
                idx = t.IndexOf('Z');
            }
            t = t.Trim();
            // Each Map pair is applied as a whole-text Replace, in table order, so a longer code
            // must come before its prefixes. For example "[+k" comes before "[+", then "[k", then
            // "[".
            for (int i = 0; i < Map.Length; i++) t = t.Replace(Map[i][0], Map[i][1]);
            return lead + t + tail;
        }

        // reverse (Unicode -> Kruti Dev) ke liye map ulta karo - pehle banao, jab pehli baar chahiye ho
        private static Dictionary<string, string> _rev;
        private static int _revMax;
        /// <summary>
        /// Built on first use. Keys are decomposed Unicode strings and values are Kruti Dev codes.
        /// The first Map entry for a key wins, so क maps to "d" and not to the later "Dk".
        /// FromUnicode must read this property before it uses _revMax.
        /// </summary>
        private static Dictionary<string, string> Rev
        {
            get
            {
                if (_rev != null) return _rev;
                var r = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (string[] p in Map)
                {
                    string key = Decomp(p[1]);
                    string val = p[0];
                    // Keys that are empty or already present are skipped; this is what lets
                    // earlier entries win.
                    if (key.Length == 0 || r.ContainsKey(key)) continue;
                    bool hasLat = false;
                    foreach (char c in key) if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) hasLat = true;
                    // latin key, reph aur akele halant/ra-form wale pair ulte map mein nahi jaate
                    if (hasLat || key.StartsWith("र्") || key == "्य" || key == "्र"
                        || key == "्" || key == "ीं" || key == "ईं" || key == ":"
                        || key == "् " || key == "µ")
                        continue;
                    r[key] = val;
                }
                // ye pair ulte map se sahi nahi bante, isliye alag se
                r["ई"] = "bZ";
                r["घ"] = "?k";
                r[":"] = "%";
                r["ऽ"] = "•";
                _revMax = 1;
                // _revMax is the longest key length; it caps the greedy lookups in FromUnicode and
                // ClusterK.
                foreach (string k in r.Keys) if (k.Length > _revMax) _revMax = k.Length;
                return _rev = r;
            }
        }
        /// <summary>Composed nukta akshar ko base + nukta mein todo, ZWNJ/ZWJ hatao.</summary>
        private static string Decomp(string s)
        {
            // Null becomes an empty string. Applying Decomp to both the Map keys and the input
            // means precomposed nukta letters and base-plus-nukta sequences look up the same
            // entries.
            if (string.IsNullOrEmpty(s)) return s ?? "";
            var sb = new StringBuilder(s.Length + 4);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\u200C': break;
                    case '\u200D': break;
                    case '\u0929': sb.Append('न').Append('\u093C'); break; // ऩ
                    case '\u0931': sb.Append('र').Append('\u093C'); break; // ऱ
                    case '\u0934': sb.Append('ळ').Append('\u093C'); break; // ऴ
                    case '\u0958': sb.Append('क').Append('\u093C'); break; // क़
                    case '\u0959': sb.Append('ख').Append('\u093C'); break; // ख़
                    case '\u095A': sb.Append('ग').Append('\u093C'); break; // ग़
                    case '\u095B': sb.Append('ज').Append('\u093C'); break; // ज़
                    case '\u095C': sb.Append('ड').Append('\u093C'); break; // ड़
                    case '\u095D': sb.Append('ढ').Append('\u093C'); break; // ढ़
                    case '\u095E': sb.Append('फ').Append('\u093C'); break; // फ़
                    case '\u095F': sb.Append('य').Append('\u093C'); break; // य़
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// The consonant range U+0915–U+0939.
        /// </summary>
        private static bool IsCons(char c) => c >= '\u0915' && c <= '\u0939';   // क .. ह
        /// <summary>
        /// Dependent vowel signs U+093E–U+094C plus the vocalic signs, candrabindu, anusvara and
        /// visarga. The halant U+094D is outside this set, so it is handled as part of the cluster
        /// instead.
        /// </summary>
        private static bool IsSign(char c) =>
            (c >= '\u093E' && c <= '\u094C') || c == '\u0962' || c == '\u0963' ||
            c == '\u0901' || c == '\u0902' || c == '\u0903' || c == '\u0945' || c == '\u0949';

        /// <summary>Unicode -> Kruti Dev, har cluster ke liye longest match pehle.</summary>
        public static string FromUnicode(string src)
        {
            if (string.IsNullOrEmpty(src)) return src;
            string src2 = Decomp(src);
            var rev = Rev;
            var sb = new StringBuilder(src2.Length + 16);
            int i = 0, n = src2.Length;
            while (i < n)
            {
                char c = src2[i];
                bool repW = false;
                // र् + consonant = reph, jo Kruti Dev mein cluster ke baad 'Z' banta hai
                if (c == '\u0930' && i + 2 < n && src2[i + 1] == '\u094D' && IsCons(src2[i + 2]))
                {
                    if (!(i > 0 && src2[i - 1] == '\u094D'))
                    {
                        repW = true;
                        i += 2;
                        c = src2[i];
                    }
                }
                // Collects a cluster: a consonant with an optional nukta, then any halant +
                // consonant pairs (each with an optional nukta), then an optional trailing halant.
                if (IsCons(c))
                {
                    int cs = i;
                    i++;
                    if (i < n && src2[i] == '\u093C') i++;
                    while (i + 1 < n && src2[i] == '\u094D' && IsCons(src2[i + 1]))
                    {
                        i += 2;
                        if (i < n && src2[i] == '\u093C') i++;
                    }
                    if (i < n && src2[i] == '\u094D') i++;
                    string clus = src2.Substring(cs, i - cs);
                    var matras = new StringBuilder();
                    var extra = new StringBuilder();
                    bool hasI = false;
                    // Signs are sorted three ways: ि is held back for the 'f' placement, anusvara
                    // and candrabindu go after the reph, and all other signs stay with the cluster
                    // for ClusterK.
                    while (i < n && IsSign(src2[i]))
                    {
                        char sgn = src2[i];
                        if (sgn == '\u093F') hasI = true;
                        else if (sgn == '\u0902' || sgn == '\u0901') extra.Append(sgn);
                        else matras.Append(sgn);
                        i++;
                    }
                    string m = ClusterK(clus + matras, rev);
                    // 'f' goes right after the last '~' when something follows it, and otherwise
                    // at the front. Example: for "कि", m is "d", so the result is "fd". For
                    // "क्ति", ClusterK matches "क्त" as "Dr", which has no '~', so the result is
                    // "fDr".
                    if (hasI)
                    {
                        // ि ka code 'f' aakhri '~' ke baad, warna cluster ke shuru mein
                        int jj = m.LastIndexOf('~');
                        m = jj >= 0 && jj + 1 < m.Length ? m.Insert(jj + 1, "f") : "f" + m;
                    }
                    sb.Append(m);
                    // The reph 'Z' comes after the cluster and its matras but before any anusvara
                    // or candrabindu codes. Example: "कर्म" gives "d", then "e", then "Z", so
                    // "deZ".
                    if (repW) sb.Append('Z');
                    if (extra.Length > 0) sb.Append(ClusterK(extra.ToString(), rev));
                    continue;
                }
                if (repW) { sb.Append("j~"); continue; }
                bool done = false;
                // Characters outside clusters, such as vowels, digits and punctuation, use the
                // longest key found in rev; characters with no key are copied as they are.
                for (int L = Math.Min(_revMax, n - i); L >= 1; L--)
                {
                    string kk = src2.Substring(i, L), vv;
                    if (rev.TryGetValue(kk, out vv)) { sb.Append(vv); i += L; done = true; break; }
                }
                if (!done) { sb.Append(c); i++; }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Greedily maps one cluster with its matras, where jeb is the index just past a consonant
        /// and its nukta.
        /// </summary>
        private static string ClusterK(string t, Dictionary<string, string> rev)
        {
            var o = new StringBuilder();
            int i = 0, n = t.Length;
            while (i < n)
            {
                // consonant (+ nukta) ke baad ki jagah
                int jeb = i;
                if (IsCons(t[i]))
                {
                    jeb = i + 1;
                    if (jeb < n && t[jeb] == '\u093C') jeb++;
                }
                // consonant + ्र (jiske baad aur consonant nahi) = 'z'
                bool rakar = IsCons(t[i]) && jeb + 1 < n && t[jeb] == '\u094D' && t[jeb + 1] == '\u0930'
                    && (jeb + 2 >= n || t[jeb + 2] != '\u094D' || jeb + 3 >= n || !IsCons(t[jeb + 3]));
                bool halantAfter = IsCons(t[i]) && jeb < n && t[jeb] == '\u094D';
                string matched = null;
                int mlen = 0;
                for (int L = Math.Min(_revMax, n - i); L >= 1; L--)
                {
                    string sub = t.Substring(i, L), vv;
                    if (rev.TryGetValue(sub, out vv))
                        if (!halantAfter || (i + L > jeb && (i + L != jeb + 1 || (!rakar && jeb + 1 < n)))) { matched = vv; mlen = L; break; }
                }
                if (matched != null)
                {
                    o.Append(matched);
                    i += mlen;
                }
                else if (IsCons(t[i]))
                {
                    string baseC;
                    if (!rev.TryGetValue(t.Substring(i, jeb - i), out baseC))
                        baseC = t.Substring(i, jeb - i);
                    if (rakar)
                    {
                        o.Append(baseC).Append('z');
                        i = jeb + 2;
                    }
                    else if (jeb < n && t[jeb] == '\u094D')
                    {
                        o.Append(baseC).Append('~');
                        i = jeb + 1;
                    }
                    else
                    {
                        o.Append(baseC);
                        i = jeb;
                    }
                }
                else
                {
                    o.Append(t[i]);
                    i++;
                }
            }
            return o.ToString();
        }

        /// <summary>
        /// Returns the length of the code unit that ToUnicode moves 'f' past. That unit is any
        /// half-form codes not followed by 'k', then either a half form plus 'k' or a single
        /// character, then an optional nukta '+'. The result is at least 1. Example: at "Dr", 'D'
        /// is followed by 'r', so the length is 2.
        /// </summary>
        private static int UnitLength(string t, int i)
        {
            int j = 0;
            while (i + j < t.Length && (HalfForms.Contains(t[i + j]) && !(i + j + 1 < t.Length && t[i + j + 1] == 'k'))) j++;
            if (i + j < t.Length && (HalfForms.Contains(t[i + j]) && i + j + 1 < t.Length && t[i + j + 1] == 'k')) j += 2;
            else if (i + j < t.Length) j += 1;
            if (i + j < t.Length && t[i + j] == '+') j++;
            return j < 1 ? 1 : j;
        }
        private static bool IsMatra(char c)
        {
            string s = c.ToString();
            // Compares against each Matras entry as a whole string, so a single character can only
            // match the one-character entries.
            foreach (var m in Matras) if (m == s) return true;
            return false;
        }

        // =================================================================
        // Kruti Dev mein type kiye gaye raw text mein galat key-forms ginna
        // =================================================================

        public static int CountFormErrors(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return 0;
            int e = 0;
            // Adds up the non-overlapping occurrences of each wrong form in FormRules; overlapping
            // rules can count the same keystrokes more than once.
            foreach (var p in FormRules) e += CountOf(raw, p[0]);
            return e;
        }
        public static bool HasFormError(string rawWord)
        {
            if (string.IsNullOrEmpty(rawWord)) return false;
            foreach (var p in FormRules) if (rawWord.IndexOf(p[0], StringComparison.Ordinal) >= 0) return true;
            return false;
        }
        public static List<string> FormErrorDetails(string raw)
        {
            var d = new List<string>();
            if (string.IsNullOrEmpty(raw)) return d;
            // Builds one line for each rule that occurs: the wrong form, the correct form and its
            // count.
            foreach (var p in FormRules) { int c = CountOf(raw, p[0]); if (c > 0) d.Add(p[0] + " ki jagah " + p[1] + "  (" + c + ")"); }
            return d;
        }

        // matra/sign key ek ke baad ek dohraayi gayi ho to har faltu dabaav ek galti
        public static int CountRepeatErrors(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return 0;
            int errs = 0, run = 1;
            // The loop runs to i == raw.Length so the final run is counted too. A run of n
            // identical repeat keys adds n - 1 errors; "dkkk" gives 2.
            for (int i = 1; i <= raw.Length; i++)
            {
                if (i < raw.Length && raw[i] == raw[i - 1] && IsRepeatKey(raw[i])) { run++; continue; }
                if (run > 1 && IsRepeatKey(raw[i - 1])) errs += run - 1;
                run = 1;
            }
            return errs;
        }
        private static bool IsRepeatKey(char c)
        {
            foreach (var k in RepeatKeys) if (k == c.ToString()) return true;
            return false;
        }
        private static int CountOf(string hay, string needle)
        {
            if (string.IsNullOrEmpty(needle)) return 0;
            int c = 0, i = 0;
            // The search resumes after each match, so overlaps are not counted; "kk" appears once
            // in "kkk".
            while ((i = hay.IndexOf(needle, i, StringComparison.Ordinal)) != -1) { c++; i += needle.Length; }
            return c;
        }

        // (Kruti Dev, Unicode) pairs - order zaroori hai, lambe pehle
        private static readonly string[][] Map = new string[][] {
new[]{"ñ","॰"},new[]{"Q+Z","QZ+"},new[]{"sas","sa"},new[]{"aa","a"},new[]{")Z","र्द्ध"},new[]{"ZZ","Z"},
new[]{"‘","\""},new[]{"’","\""},new[]{"“","'"},new[]{"”","'"},
new[]{"å","०"},new[]{"ƒ","१"},new[]{"„","२"},new[]{"…","३"},new[]{"†","४"},new[]{"‡","५"},new[]{"ˆ","६"},new[]{"‰","७"},new[]{"Š","८"},new[]{"‹","९"},
new[]{"¶+","फ़्"},new[]{"d+","क़"},new[]{"[+k","ख़"},new[]{"[+","ख़्"},new[]{"x+","ग़"},new[]{"T+","ज़्"},new[]{"t+","ज़"},new[]{"M+","ड़"},new[]{"<+","ढ़"},new[]{"Q+","फ़"},new[]{";+","य़"},new[]{"j+","ऱ"},
new[]{"u+","ऩ"},new[]{"Ùk","त्त"},new[]{"Ù","त्त्"},new[]{"Dr","क्त"},new[]{"–","दृ"},new[]{"—","कृ"},new[]{"é","न्न"},new[]{"™","न्न्"},new[]{"=kk","=k"},new[]{"f=k","f="},new[]{"à","ह्न"},new[]{"á","ह्य"},new[]{"â","हृ"},new[]{"ã","ह्म"},new[]{"ºz","ह्र"},new[]{"º","ह्"},
new[]{"í","द्द"},new[]{"{k","क्ष"},new[]{"{","क्ष्"},new[]{"=","त्र"},new[]{"«","त्र्"},
new[]{"Nî","छ्य"},new[]{"Vî","ट्य"},new[]{"Bî","ठ्य"},new[]{"Mî","ड्य"},new[]{"<î","ढ्य"},new[]{"|","द्य"},
new[]{"K","ज्ञ"},new[]{"}","द्व"},new[]{"J","श्र"},new[]{"Vª","ट्र"},new[]{"Mª","ड्र"},new[]{"<ªª","ढ्र"},new[]{"Nª","छ्र"},new[]{"Ø","क्र"},new[]{"Ý","फ्र"},
new[]{"nzZ","र्द्र"},new[]{"æ","द्र"},new[]{"ç","प्र"},new[]{"Á","प्र"},new[]{"xz","ग्र"},new[]{"#","रु"},new[]{":","रू"},
new[]{"v‚","ऑ"},new[]{"vks","ओ"},new[]{"vkS","औ"},new[]{"vk","आ"},new[]{"v","अ"},
new[]{"b±","ईं"},new[]{"Ã","ई"},new[]{"bZ","ई"},new[]{"b","इ"},new[]{"m","उ"},new[]{"Å","ऊ"},
new[]{",s","ऐ"},new[]{",","ए"},new[]{"_","ऋ"},
new[]{"ô","क्क"},new[]{"d","क"},new[]{"Dk","क"},new[]{"D","क्"},new[]{"[k","ख"},new[]{"[","ख्"},new[]{"x","ग"},new[]{"Xk","ग"},new[]{"X","ग्"},new[]{"Ä","घ"},new[]{"?k","घ"},new[]{"?","घ्"},new[]{"³","ङ"},
new[]{"pkS","चै"},new[]{"p","च"},new[]{"Pk","च"},new[]{"P","च्"},new[]{"N","छ"},new[]{"t","ज"},new[]{"Tk","ज"},new[]{"T","ज्"},new[]{">","झ"},new[]{"÷","झ्"},new[]{"¥","ञ"},
new[]{"ê","ट्ट"},new[]{"ë","ट्ठ"},new[]{"V","ट"},new[]{"B","ठ"},new[]{"ì","ड्ड"},new[]{"ï","ड्ढ"},new[]{"M+","ड़"},new[]{"<+","ढ़"},new[]{"M","ड"},new[]{"<","ढ"},new[]{".k","ण"},new[]{".","ण्"},
new[]{"r","त"},new[]{"Rk","त"},new[]{"R","त्"},new[]{"Fk","थ"},new[]{"F","थ्"},new[]{")","द्ध"},new[]{"n","द"},new[]{"/k","ध"},new[]{"èk","ध"},new[]{"/","ध्"},new[]{"Ë","ध्"},new[]{"è","ध्"},
new[]{"u","न"},new[]{"Uk","न"},new[]{"U","न्"},
new[]{"i","प"},new[]{"Ik","प"},new[]{"I","प्"},new[]{"Q","फ"},new[]{"¶","फ्"},new[]{"c","ब"},new[]{"Ck","ब"},new[]{"C","ब्"},new[]{"Hk","भ"},new[]{"H","भ्"},
new[]{"e","म"},new[]{"Ek","म"},new[]{"E","म्"},
new[]{";","य"},new[]{"¸","य्"},new[]{"j","र"},new[]{"y","ल"},new[]{"Yk","ल"},new[]{"Y","ल्"},new[]{"G","ळ"},new[]{"o","व"},new[]{"Ok","व"},new[]{"O","व्"},
new[]{"'k","श"},new[]{"'","श्"},new[]{"\"k","ष"},new[]{"\"","ष्"},new[]{"l","स"},new[]{"Lk","स"},new[]{"L","स्"},new[]{"g","ह"},
new[]{"È","ीं"},new[]{"z","्र"},new[]{"Ì","द्द"},new[]{"Í","ट्ट"},new[]{"Î","ट्ठ"},new[]{"Ï","ड्ड"},new[]{"Ñ","कृ"},new[]{"Ò","भ"},new[]{"Ó","्य"},new[]{"Ô","ड्ढ"},new[]{"Ö","झ्"},
new[]{"Ø","क्र"},new[]{"Ù","त्त्"},new[]{"Ük","श"},new[]{"Ü","श्"},
new[]{"‚","ॉ"},new[]{"ks","ो"},new[]{"kS","ौ"},new[]{"k","ा"},new[]{"h","ी"},new[]{"q","ु"},new[]{"w","ू"},new[]{"`","ृ"},new[]{"s","े"},new[]{"S","ै"},new[]{"a","ं"},new[]{"¡","ँ"},new[]{"%","ः"},new[]{"W","ॅ"},new[]{"•","ऽ"},new[]{"·","ऽ"},new[]{"∙","ऽ"},new[]{"·","ऽ"},
new[]{"~j","्र"},new[]{"~","्"},
new[]{"\\","?"},new[]{"+","़"},new[]{" ः",":"},new[]{"^","‘"},new[]{"*","’"},new[]{"Þ","“"},new[]{"ß","”"},new[]{"(",";"},new[]{"¼","("},new[]{"½",")"},new[]{"¿","{"},new[]{"À","}"},new[]{"¾","="},new[]{"A","।"},new[]{"-","."},new[]{"&","-"},
new[]{"&","µ"},new[]{"Œ","॰"},new[]{"]",","},new[]{"~ ","् "},new[]{"@","/"}};

        /// <summary>
        /// The codes that the reph placement in ToUnicode steps back over, including
        /// multi-character entries that IsMatra never matches.
        /// </summary>
        private static readonly string[] Matras = {"‚","ks","kS","k","h","q","w","`","s","S","a","¡","%","W","·","~ ","~"};
        // Kruti Dev ke aadhe (half) akshar wale codes
        private static readonly HashSet<char> HalfForms = new HashSet<char>("\"'./?CDEFHILOPRTUXY[{~«¶¸ºËÖÙÜè÷™");

        // (galat Kruti Dev form, sahi Kruti Dev form)
        private static readonly string[][] FormRules = new[]{
            new[]{"Dk","d"},
            new[]{"Xk","x"},
            new[]{"Pk","p"},
            new[]{"Tk","t"},
            new[]{"Rk","r"},
            new[]{"Uk","u"},
            new[]{"Ik","i"},
            new[]{"Ck","c"},
            new[]{"Ek","e"},
            new[]{"Yk","y"},
            new[]{"Ok","o"},
            new[]{"Lk","l"},
            new[]{"Ük","'k"},
            new[]{"Á","ç"},
            new[]{"Ò","Hk"},
            new[]{"Ì","í"},
            new[]{"Í","ê"},
            new[]{"Î","ë"},
            new[]{"Ï","ì"},
            new[]{"Ô","ï"},
            new[]{"Ö","÷"},
        };

        /// <summary>
        /// The keys CountRepeatErrors checks, each compared as a one-character string.
        /// </summary>
        private static readonly string[] RepeatKeys = {"k","h","q","w","`","s","S","a","¡","%","W","f","+","~","Z","‚"};
    }
}
