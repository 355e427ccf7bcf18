// Stand-in for Microsoft Excel (README): simple formulas (SUM, AVERAGE, MAX, MIN, COUNT,
// + - * / ^ & %, cell and range references), the shown text of a value through its number format,
// and the colour palette behind ColorIndex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace OfficeStandIns
{
    /// <summary>An error value such as #DIV/0!; Value2 gives its code, Text its name.</summary>
    internal sealed class XlErr
    {
        public static readonly XlErr Div0 = new XlErr("#DIV/0!", 7), Value = new XlErr("#VALUE!", 15),
            Name = new XlErr("#NAME?", 29), Num = new XlErr("#NUM!", 36);
        public readonly string Text;
        public readonly int Code;
        XlErr(string text, int n) { Text = text; Code = unchecked((int)0x800A07D0) + n; }
    }

    internal static class ExcelCalc
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static bool TryNum(string s, out double d)
        {
            return double.TryParse(s.Trim(), NumberStyles.Float, Inv, out d);
        }

        /// <summary>A cell's value: its constant, or its formula worked out now.</summary>
        internal static object Value(ExcelWorksheet ws, XCell c)
        {
            if (c.Formula == null) return c.Value;
            if (!ws.Busy.Add(c)) return 0d;               // a circular reference reads 0
            // A formula the parser cannot read, such as one with a missing ")", yields #NAME? here
            // only when it is read; Excel refuses such a formula when it is entered.
            try { return new Calc(ws, c.Formula.Substring(1)).Run(); }
            catch (FormatException) { return XlErr.Name; }
            finally { ws.Busy.Remove(c); }
        }

        internal static object Raw(object v) { var e = v as XlErr; return e != null ? (object)e.Code : v; }

        internal static string Constant(object v)
        {
            if (v == null) return "";
            if (v is bool) return (bool)v ? "TRUE" : "FALSE";
            if (v is double) return ((double)v).ToString(Inv);
            return Convert.ToString(v, Inv);
        }

        // ------------------------------------------------------------------ formulas

        sealed class Ref { public XRect Rect; }

        sealed class Calc
        {
            static readonly Regex Func = new Regex(@"\G([A-Za-z][A-Za-z0-9.]*)\s*\(");
            static readonly Regex Cells = new Regex(@"\G(\$?[A-Za-z]{1,3}\$?[0-9]+(:\$?[A-Za-z]{1,3}\$?[0-9]+)?|\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3}|\$?[0-9]+:\$?[0-9]+)(?![A-Za-z0-9(])");
            static readonly Regex Number = new Regex(@"\G([0-9]+\.?[0-9]*|\.[0-9]+)([Ee][+-]?[0-9]+)?");
            readonly ExcelWorksheet _ws;
            readonly string _s;
            int _p;

            public Calc(ExcelWorksheet ws, string s) { _ws = ws; _s = s; }

            public object Run()
            {
                object v = Scalar(Join());
                Skip();
                if (_p < _s.Length) throw new FormatException("unexpected " + _s.Substring(_p));
                return v;
            }

            void Skip() { while (_p < _s.Length && char.IsWhiteSpace(_s[_p])) _p++; }
            bool Eat(char ch) { Skip(); if (_p < _s.Length && _s[_p] == ch) { _p++; return true; } return false; }

            object Join()
            {
                object a = Add();
                while (Eat('&'))
                {
                    object x = Scalar(a), y = Scalar(Add());
                    a = x is XlErr ? x : y is XlErr ? y : Str(x) + Str(y);
                }
                return a;
            }

            object Add()
            {
                object a = Mul();
                for (;;)
                {
                    if (Eat('+')) a = Arith(a, Mul(), '+');
                    else if (Eat('-')) a = Arith(a, Mul(), '-');
                    else return a;
                }
            }

            object Mul()
            {
                object a = Pow();
                for (;;)
                {
                    if (Eat('*')) a = Arith(a, Pow(), '*');
                    else if (Eat('/')) a = Arith(a, Pow(), '/');
                    else return a;
                }
            }

            object Pow()
            {
                object a = Unary();
                while (Eat('^')) a = Arith(a, Unary(), '^');
                return a;
            }

            // As in Excel, a sign binds tighter than ^, so -2^2 is 4.
            object Unary()
            {
                if (Eat('-')) return Arith(0d, Unary(), '-');
                if (Eat('+')) return Unary();
                object v = Primary();
                while (Eat('%')) v = Arith(v, 100d, '/');
                return v;
            }

            object Primary()
            {
                Skip();
                if (_p >= _s.Length) throw new FormatException("formula ends early");
                char ch = _s[_p];
                if (ch == '(')
                {
                    _p++;
                    object v = Join();
                    if (!Eat(')')) throw new FormatException("missing )");
                    return v;
                }
                if (ch == '"')
                {
                    var sb = new StringBuilder();
                    for (_p++; ; _p++)
                    {
                        if (_p >= _s.Length) throw new FormatException("missing \"");
                        if (_s[_p] == '"') { if (_p + 1 < _s.Length && _s[_p + 1] == '"') { sb.Append('"'); _p++; } else { _p++; break; } }
                        else sb.Append(_s[_p]);
                    }
                    return sb.ToString();
                }
                Match m = Number.Match(_s, _p);
                if (m.Success && m.Length > 0 && !Cells.Match(_s, _p).Success)
                {
                    _p += m.Length;
                    return double.Parse(m.Value, Inv);
                }
                m = Func.Match(_s, _p);
                if (m.Success)
                {
                    _p += m.Length;
                    var args = new List<object>();
                    if (!Eat(')'))
                    {
                        do args.Add(Join()); while (Eat(','));
                        if (!Eat(')')) throw new FormatException("missing )");
                    }
                    return Call(m.Groups[1].Value.ToUpperInvariant(), args);
                }
                m = Cells.Match(_s, _p);
                if (m.Success)
                {
                    _p += m.Length;
                    return new Ref { Rect = XRect.Parse(m.Value) };
                }
                foreach (string b in new[] { "TRUE", "FALSE" })
                    if (string.Compare(_s, _p, b, 0, b.Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _p += b.Length;
                        return b == "TRUE";
                    }
                // Defined names from the workbook's Names and references to other sheets such as
                // Sheet2!A1 are not resolved, so they end here as #NAME?; Excel uses what they
                // refer to.
                throw new FormatException("unknown name at " + _s.Substring(_p));
            }

            // A reference used as a single value: its one cell's value.
            object Scalar(object v)
            {
                var r = v as Ref;
                if (r == null) return v;
                // A range of more than one cell gives #VALUE! here, whereas Excel may pick one
                // cell by implicit intersection or spill the range as an array.
                if (r.Rect.Area != 1) return XlErr.Value;
                XCell c = _ws.Cell(r.Rect.R1, r.Rect.C1, false);
                return c == null ? null : Value(_ws, c);
            }

            object Arith(object a, object b, char op)
            {
                object x = Num(Scalar(a)), y = Num(Scalar(b));
                if (x is XlErr) return x;
                if (y is XlErr) return y;
                double p = (double)x, q = (double)y, r;
                switch (op)
                {
                    case '+': r = p + q; break;
                    case '-': r = p - q; break;
                    case '*': r = p * q; break;
                    case '/': if (q == 0) return XlErr.Div0; r = p / q; break;
                    // Math.Pow(0, 0) is 1, so 0^0 gives 1 here, while Excel gives #NUM!.
                    default: r = Math.Pow(p, q); break;
                }
                return double.IsNaN(r) || double.IsInfinity(r) ? XlErr.Num : (object)r;
            }

            static object Num(object v)
            {
                if (v == null) return 0d;
                if (v is double || v is XlErr) return v;
                if (v is bool) return (bool)v ? 1d : 0d;
                double d;
                // Only plain invariant-culture numbers convert here, so text such as "50%", which
                // Excel turns into 0.5 in arithmetic, gives #VALUE!.
                return TryNum((string)v, out d) ? (object)d : XlErr.Value;
            }

            static string Str(object v) { return v is double ? Show(v, "General") : Constant(v); }

            object Call(string name, List<object> args)
            {
                var nums = new List<double>();
                bool count = name == "COUNT";
                foreach (object a in args)
                {
                    var r = a as Ref;
                    if (r != null)
                    {
                        // Only numbers in a referenced range count; text, logicals and blanks are skipped.
                        foreach (XCell c in new List<XCell>(_ws.Store.Values))
                        {
                            if (!r.Rect.Has(c.Row, c.Col)) continue;
                            object v = Value(_ws, c);
                            if (v is XlErr && !count) return v;
                            if (v is double) nums.Add((double)v);
                        }
                        continue;
                    }
                    object n = Num(a);
                    if (n is double) nums.Add((double)n);
                    else if (!count) return n;
                }
                double sum = 0, max = double.MinValue, min = double.MaxValue;
                foreach (double d in nums) { sum += d; max = Math.Max(max, d); min = Math.Min(min, d); }
                switch (name)
                {
                    case "SUM": return sum;
                    case "COUNT": return (double)nums.Count;
                    case "AVERAGE": return nums.Count == 0 ? (object)XlErr.Div0 : sum / nums.Count;
                    case "MAX": return nums.Count == 0 ? 0d : max;
                    case "MIN": return nums.Count == 0 ? 0d : min;
                    // Only the five functions above are known, and any other, such as IF or ROUND,
                    // gives #NAME? after its arguments are read; Excel computes it.
                    default: return XlErr.Name;
                }
            }
        }

        // ------------------------------------------------------------------ shown text

        /// <summary>The text a cell shows for its value under a number format such as "0.00",
        /// "#,##0", "0%", "₹#,##0.00", "dd-mm-yyyy", "h:mm AM/PM", "0.00E+00" or "# ?/?".</summary>
        internal static string Show(object v, string nf)
        {
            if (v == null) return "";
            var e = v as XlErr;
            if (e != null) return e.Text;
            if (v is bool) return (bool)v ? "TRUE" : "FALSE";
            List<string> secs = Sections(nf ?? "General");
            string s = v as string;
            if (s != null)
            {
                string ts = secs.Count >= 4 ? secs[3] : secs.Count == 1 && secs[0].Contains("@") ? secs[0] : null;
                return ts == null ? s : Render(ts, 0, s);
            }
            double d = Convert.ToDouble(v, Inv);
            string sec = secs[0];
            bool minus = false;
            if (d < 0 && secs.Count > 1) { sec = secs[1]; d = -d; }
            else if (d == 0 && secs.Count > 2) sec = secs[2];
            else if (d < 0) { minus = true; d = -d; }
            string body = IsGeneral(sec) ? General(d) : Render(sec, d, null);
            return minus ? "-" + body : body;
        }

        static bool IsGeneral(string sec) { return sec == "" || sec.Equals("General", StringComparison.OrdinalIgnoreCase) || sec == "@"; }

        static List<string> Sections(string nf)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            bool quote = false;
            foreach (char ch in nf)
            {
                if (ch == '"') quote = !quote;
                if (ch == ';' && !quote) { list.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(ch);
            }
            list.Add(sb.ToString());
            return list;
        }

        /// <summary>Up to 11 characters, as a standard-width column shows a General number.</summary>
        static string General(double d)
        {
            if (d == 0) return "0";
            double a = Math.Abs(d);
            if (a >= 1e11 || a < 1e-9) return d.ToString("0.#####E+00", Inv);
            int intDigits = a < 1 ? 1 : (int)Math.Floor(Math.Log10(a)) + 1;
            int dec = Math.Max(0, 10 - intDigits);
            return Math.Round(d, dec, MidpointRounding.AwayFromZero).ToString(dec == 0 ? "0" : "0." + new string('#', dec), Inv);
        }

        // Splits a section into code characters (kept) and literal text (shown as is).
        static string Render(string sec, double d, string text)
        {
            var code = new StringBuilder();      // code characters, with \u0001 where literal text goes
            var lits = new List<string>();
            for (int i = 0; i < sec.Length; i++)
            {
                char ch = sec[i];
                if (ch == '"')
                {
                    int j = sec.IndexOf('"', i + 1);
                    if (j < 0) j = sec.Length;
                    lits.Add(sec.Substring(i + 1, j - i - 1)); code.Append('\u0001');
                    i = j;
                }
                else if (ch == '\\' && i + 1 < sec.Length) { lits.Add(sec[++i].ToString()); code.Append('\u0001'); }
                else if (ch == '_' && i + 1 < sec.Length) { lits.Add(" "); code.Append('\u0001'); i++; }
                else if (ch == '*' && i + 1 < sec.Length) i++;                  // fill character: dropped
                else if (ch == '[')
                {
                    int j = sec.IndexOf(']', i);
                    if (j < 0) j = sec.Length - 1;
                    string b = sec.Substring(i + 1, j - i - 1);
                    if (b.StartsWith("$"))                                      // [$₹-4009]: the symbol
                    {
                        int dash = b.IndexOf('-');
                        lits.Add(dash < 0 ? b.Substring(1) : b.Substring(1, dash - 1)); code.Append('\u0001');
                    }
                    // A condition such as [>100] does not change which section is used, and an
                    // elapsed-time code such as [h] is dropped; Excel picks sections by their
                    // conditions and shows total hours for [h].
                    i = j;                                                      // colours, conditions
                }
                else if (ch == '@') { lits.Add(text ?? ""); code.Append('\u0001'); }
                else code.Append(ch);
            }
            string c = code.ToString();
            string body;
            if (text != null) body = c;
            else if (Regex.IsMatch(c, "[dDmMyYhHsS]") && !Regex.IsMatch(c, "[0#?][Ee][+-]")) body = Dates(c, d);
            else body = Numbers(c, d);
            var sb = new StringBuilder();
            int n = 0;
            foreach (char ch in body) sb.Append(ch == '\u0001' ? lits[n++] : ch.ToString());
            return sb.ToString();
        }

        static bool Holder(char ch) { return ch == '0' || ch == '#' || ch == '?'; }

        static string Numbers(string c, double d)
        {
            foreach (char ch in c) if (ch == '%') d *= 100;
            int first = -1, last = -1;
            for (int i = 0; i < c.Length; i++)
                if (Holder(c[i])) { if (first < 0) first = i; last = i; }
            if (first < 0) return c;
            // Scientific and fraction patterns run on past the last digit holder (E+00, ?/8).
            string pat = c.Substring(first, last - first + 1);
            string tail = c.Substring(last + 1);
            Match den = Regex.Match(tail, @"^/[0-9]+");
            if (den.Success) { pat += den.Value; tail = tail.Substring(den.Length); }
            // Literal text inside the digits is shown after them, so the literals keep their order.
            string moved = new string('\u0001', pat.Length - pat.Replace("\u0001", "").Length);
            return c.Substring(0, first) + Pattern(pat.Replace("\u0001", ""), d) + moved + tail;
        }

        static string Pattern(string pat, double d)
        {
            int e = pat.IndexOfAny(new[] { 'E', 'e' });
            if (e > 0) return Scientific(pat.Substring(0, e), pat.Substring(e + 1), d);
            int slash = pat.IndexOf('/');
            if (slash > 0) return Fraction(pat.Substring(0, slash), pat.Substring(slash + 1), d);
            return Fixed(pat, d);
        }

        static string Fixed(string pat, double d)
        {
            int dot = pat.IndexOf('.');
            string ip = dot < 0 ? pat : pat.Substring(0, dot), fp = dot < 0 ? "" : pat.Substring(dot + 1);
            bool group = ip.Contains(",");
            ip = Regex.Replace(ip, "[^0#?]", "");
            fp = Regex.Replace(fp, "[^0#?]", "");
            string s = Math.Round(d, Math.Min(fp.Length, 15), MidpointRounding.AwayFromZero).ToString("F" + fp.Length, Inv);
            int sd = s.IndexOf('.');
            string i = sd < 0 ? s : s.Substring(0, sd), f = sd < 0 ? "" : s.Substring(sd + 1);
            if (i == "0" && ip.IndexOf('0') < 0) i = "";
            int zeros = ip.Split('0').Length - 1;
            if (i.Length < zeros) i = i.PadLeft(zeros, '0');
            if (group)
                for (int k = i.Length - 3; k > 0; k -= 3) i = i.Insert(k, ",");
            int q = ip.Length - ip.Replace("?", "").Length;
            if (i.Length < zeros + q) i = i.PadLeft(zeros + q);
            // Trailing zeros on # places go; on ? places they become spaces.
            char[] fc = f.ToCharArray();
            int keep = fc.Length;
            for (int k = fc.Length - 1; k >= 0 && fc[k] == '0' && fp[k] != '0'; k--)
            {
                if (fp[k] == '#') keep = k;
                else fc[k] = ' ';
            }
            return i + (fp.Length > 0 ? "." + new string(fc, 0, keep) : "");
        }

        static string Scientific(string mant, string exp, double d)
        {
            int dot = mant.IndexOf('.');
            int ints = Math.Max(1, Regex.Replace(dot < 0 ? mant : mant.Substring(0, dot), "[^0#?]", "").Length);
            int x = d == 0 ? 0 : (int)Math.Floor(Math.Log10(d)) - (ints - 1);
            double m = d / Math.Pow(10, x);
            int decs = dot < 0 ? 0 : Regex.Replace(mant.Substring(dot + 1), "[^0#?]", "").Length;
            if (Math.Round(m, decs) >= Math.Pow(10, ints)) { m /= 10; x++; }
            string digits = Regex.Replace(exp, "[^0#?]", "");
            string sign = x < 0 ? "-" : exp.StartsWith("+") ? "+" : "";
            return Fixed(mant, m) + "E" + sign + Math.Abs(x).ToString(new string('0', Math.Max(1, digits.Length)), Inv);
        }

        static string Fraction(string left, string denPat, double d)
        {
            left = left.TrimEnd();
            int sp = left.LastIndexOf(' ');
            bool hasWhole = sp > 0;
            double whole = hasWhole ? Math.Floor(d) : 0, frac = d - whole;
            int den, num;
            if (int.TryParse(denPat, out den)) num = (int)Math.Round(frac * den);
            else
            {
                int max = (int)Math.Pow(10, Math.Max(1, denPat.Length)) - 1;
                den = 1; num = (int)Math.Round(frac);
                double best = Math.Abs(frac - num);
                for (int k = 2; k <= max && best > 1e-12; k++)
                {
                    int n = (int)Math.Round(frac * k);
                    if (Math.Abs(frac - (double)n / k) < best - 1e-12) { best = Math.Abs(frac - (double)n / k); den = k; num = n; }
                }
            }
            if (hasWhole && num == den) { whole++; num = 0; }
            if (num == 0) return (hasWhole ? whole : 0).ToString("0", Inv);
            return (hasWhole && whole != 0 ? whole.ToString("0", Inv) + " " : "") + num + "/" + den;
        }

        static readonly Regex DatePart = new Regex("(?i)am/pm|a/p|y+|m+|d+|h+|s+|.", RegexOptions.Singleline);

        static string Dates(string c, double d)
        {
            if (d < 0 || d > 2958465) return "#######";
            // FromOADate has no day for Excel's 1900 leap-year serial 60, so serials from 1 to 60
            // show one day earlier than Excel shows them.
            DateTime t = DateTime.FromOADate(d);
            bool ampm = Regex.IsMatch(c, "(?i)am/pm|a/p");
            var parts = new List<string>();
            foreach (Match m in DatePart.Matches(c)) parts.Add(m.Value);
            var sb = new StringBuilder();
            for (int i = 0; i < parts.Count; i++)
            {
                string p = parts[i], k = p.ToLowerInvariant();
                int n = p.Length;
                switch (k[0])
                {
                    case 'y': sb.Append(n <= 2 ? t.ToString("yy", Inv) : t.Year.ToString("0000", Inv)); break;
                    case 'd': sb.Append(n == 1 ? t.Day.ToString(Inv) : n == 2 ? t.Day.ToString("00", Inv) : t.ToString(n == 3 ? "ddd" : "dddd", Inv)); break;
                    case 'h':
                        int h = ampm ? (t.Hour % 12 == 0 ? 12 : t.Hour % 12) : t.Hour;
                        sb.Append(n == 1 ? h.ToString(Inv) : h.ToString("00", Inv));
                        break;
                    case 's': sb.Append(n == 1 ? t.Second.ToString(Inv) : t.Second.ToString("00", Inv)); break;
                    case 'm':
                        if (MinuteAt(parts, i))
                            sb.Append(n == 1 ? t.Minute.ToString(Inv) : t.Minute.ToString("00", Inv));
                        else if (n <= 2) sb.Append(n == 1 ? t.Month.ToString(Inv) : t.Month.ToString("00", Inv));
                        else sb.Append(n == 3 ? t.ToString("MMM", Inv) : n == 4 ? t.ToString("MMMM", Inv) : t.ToString("MMMM", Inv).Substring(0, 1));
                        break;
                    case 'a':
                        if (k == "am/pm") { sb.Append(t.Hour < 12 ? "AM" : "PM"); break; }
                        if (k == "a/p") { sb.Append(t.Hour < 12 ? "A" : "P"); break; }
                        sb.Append(p);
                        break;
                    default: sb.Append(p); break;
                }
            }
            return sb.ToString();
        }

        // An m right after an hour or right before a second is minutes, else the month.
        static bool MinuteAt(List<string> parts, int i)
        {
            if (parts[i].Length > 2) return false;
            for (int j = i - 1; j >= 0; j--)
            {
                char k = char.ToLowerInvariant(parts[j][0]);
                if (k == 'h') return true;
                if ("ydms".IndexOf(k) >= 0) break;
            }
            for (int j = i + 1; j < parts.Count; j++)
            {
                char k = char.ToLowerInvariant(parts[j][0]);
                if (k == 's') return true;
                if ("ydmh".IndexOf(k) >= 0) break;
            }
            return false;
        }

        // ------------------------------------------------------------------ sizes for AutoFit

        /// <summary>Width of a text in column-width units (the width of a "0" in 11 pt Calibri).</summary>
        internal static double TextWidth(string t, double size, bool bold)
        {
            double w = 0;
            foreach (string line in t.Split('\n'))
            {
                double u = 0;
                foreach (char ch in line)
                    u += "iljtfrI.,:;!'|` ".IndexOf(ch) >= 0 ? 0.5 : "mwMW@%".IndexOf(ch) >= 0 ? 1.5 : char.IsUpper(ch) ? 1.2 : 1.0;
                w = Math.Max(w, u);
            }
            return w * size / 11 * (bold ? 1.08 : 1);
        }

        /// <summary>Row height in points for one line of a font size (15 for 11 pt).</summary>
        internal static double LineHeight(double size) { return Math.Ceiling(size * 15 / 11 / 0.75) * 0.75; }
    }

    /// <summary>Excel's 56-colour palette, for the ColorIndex of a colour that was set.</summary>
    internal static class XlPalette
    {
        static readonly int[] Rgb =
        {
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
            0x800000, 0x008000, 0x000080, 0x808000, 0x800080, 0x008080, 0xC0C0C0, 0x808080,
            0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF,
            0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000, 0x008080, 0x0000FF,
            0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99,
            0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696,
            0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333
        };

        /// <summary>The 1-based index of the nearest palette colour to a BGR value (R | G&lt;&lt;8 | B&lt;&lt;16).</summary>
        internal static int Nearest(double bgr)
        {
            long v = (long)bgr;
            int r = (int)(v & 255), g = (int)((v >> 8) & 255), b = (int)((v >> 16) & 255);
            int best = 1;
            long bestD = long.MaxValue;
            for (int i = 0; i < Rgb.Length; i++)
            {
                int pr = Rgb[i] >> 16, pg = (Rgb[i] >> 8) & 255, pb = Rgb[i] & 255;
                long dist = (long)(pr - r) * (pr - r) + (long)(pg - g) * (pg - g) + (long)(pb - b) * (pb - b);
                if (dist < bestD) { bestD = dist; best = i + 1; }
            }
            return best;
        }
    }
}
