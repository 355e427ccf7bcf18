/*
 * TURNS GRADED CHECK RESULTS INTO STUDENT-FACING TEXT. FOR EACH FAILED CHECK, WrongSummary PAIRS A
 * 'WANTED' LINE THAT Want BUILDS FROM THE QuestionSpec WITH A 'GOT' LINE THAT Got BUILDS FROM THE
 * CHECK'S NOTE STRING. BOTH SIDES BRANCH ON THE excel FLAG INTO A WORD SWITCH AND AN EXCEL SWITCH
 * KEYED BY check_type. THE GOT SIDE PULLS key=value, key='quoted' AND COLOUR FRAGMENTS OUT OF THE
 * NOTE WITH SMALL REGEX HELPERS, THEN TURNS NUMERIC CODES INTO NAMES THROUGH INLINE CONDITIONALS
 * AND THE STATIC MAPS AT THE END. Count FEEDS A PASSED/TOTAL HEADER, AND Area WITH AreaTip MAPS A
 * check_type TO A RIBBON AREA AND ITS HINT, WITH TAB NAMES CHOSEN BY OFFICE VERSION. THE ONLY
 * SHARED STATE IS READ-ONLY STATIC TABLES, SO THE METHODS CAN BE CALLED IN ANY ORDER.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    // TEACHER'S-VIEW: COMPARES EVERY *FAILING* CHECK
    // WHAT THE QUESTION ASKED FOR (TRANSLATED INTO STUDENT LANGUAGE) vs WHAT THE
    // DOCUMENT ACTUALLY HAD (INTERPRETED FROM THE CHECKS ITSELF, NO RE-MEASURING)
    // ALSO BUILDS THE 'WHERE TO FIND THIS' HINT FOR THE OFFICE RIBBON
    internal static class QuestionAnalysis
    {
        // SPLITS A '|' SEPARATED NOTE INTO TRIMMED, NON-EMPTY SEGMENTS
        private static List<string> Segs(string note)
        {
            // A NULL NOTE IS TREATED AS EMPTY AND GIVES AN EMPTY LIST, NOT AN EXCEPTION. ONLY
            // GotExcel USES THE RESULT, AND IT TAKES THE LAST SEGMENT. EXAMPLE: "A1 | | C5 =C3+C4
            // " GIVES ["A1", "C5 =C3+C4"], BECAUSE THE BLANK MIDDLE PIECE IS DROPPED AFTER
            // TRIMMING.
            List<string> list = new List<string>();
            foreach (string p in (note ?? "").Split('|'))
            {
                string t = p.Trim();
                if (t != "") list.Add(t);
            }
            return list;
        }

        // 'KEY=value' BETWEEN SPACES OR | (MULTIPLE CHECKS COMBINED ON ONE LINE)
        private static string Val(string note, string key)
        {
            if (string.IsNullOrEmpty(note)) return null;
            // THE KEY MUST FOLLOW THE START OF THE NOTE, WHITESPACE, '|' OR '('. THIS STOPS "size"
            // FROM MATCHING INSIDE A LONGER WORD THAT ENDS IN "size". THE VALUE STOPS AT THE NEXT
            // WHITESPACE OR '|', SO A VALUE CONTAINING SPACES COMES BACK CUT SHORT. USE Quoted FOR
            // THOSE.
            MatchCollection mc = Regex.Matches(note, @"(?:^|[\s|(])" + Regex.Escape(key) + @"=([^\s|]*)");
            if (mc.Count == 0) return null;
            // THE LAST MATCH WINS, BECAUSE COMBINED NOTES CAN REPEAT A KEY. EXAMPLE: "Bold=True |
            // Bold=0" GIVES "0". SURROUNDING SINGLE QUOTES ARE STRIPPED, SO size='12' GIVES 12. A
            // KEY WRITTEN WITH NOTHING AFTER '=' GIVES "", WHICH ToggleGot TREATS DIFFERENTLY FROM
            // A MISSING KEY (NULL).
            return mc[mc.Count - 1].Groups[1].Value.Trim('\'');
        }

        /// <summary>
        /// READS key='...' AND RETURNS THE TEXT BETWEEN THE QUOTES, SPACES AND '|' INCLUDED. NO
        /// BOUNDARY IS REQUIRED BEFORE THE KEY, AND THE LAST OCCURRENCE WINS. NULL MEANS THE KEY
        /// WAS NOT PRESENT, WHILE "" MEANS IT WAS PRESENT BUT EMPTY. SEVERAL CALLERS GIVE THOSE TWO
        /// CASES DIFFERENT MESSAGES.
        /// </summary>
        private static string Quoted(string note, string key)
        {
            if (string.IsNullOrEmpty(note)) return null;
            MatchCollection mc = Regex.Matches(note, Regex.Escape(key) + @"='([^']*)'");
            if (mc.Count == 0) return null;
            return mc[mc.Count - 1].Groups[1].Value;
        }

        /// <summary>
        /// PARSES WITH THE INVARIANT CULTURE, SO "12.5" READS AS 12.5 WHATEVER THE MACHINE LOCALE.
        /// NULL OR UNPARSABLE TEXT RETURNS def. CALLERS PASS double.NaN WHEN THEY MUST TELL
        /// 'ABSENT' APART FROM A REAL 0, AND -1 OR 0 WHEN THAT VALUE CANNOT CLASH WITH A CODE THEY
        /// TEST FOR.
        /// </summary>
        private static double Num(string s, double def)
        {
            double d; return double.TryParse(s ?? "", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : def;
        }

        /// <summary>
        /// AT MOST TWO DECIMALS, WITH TRAILING ZEROS DROPPED. EXAMPLE: 12.0 GIVES "12" AND 12.345
        /// GIVES "12.35". THE OUTPUT ALWAYS USES A DOT, WHATEVER THE LOCALE.
        /// </summary>
        private static string Fmt(double d) { return d.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>
        /// CONVERTS POINTS TO INCHES AT 72 POINTS PER INCH AND ADDS A DOUBLE-QUOTE MARK. EXAMPLE:
        /// 108 GIVES "1.5\"" AND -36 GIVES "-0.5\"", SO CALLERS PASS Math.Abs WHEN THE SIGN IS
        /// ALREADY SHOWN IN WORDS.
        /// </summary>
        private static string InchPts(double pts) { return (pts / 72.0).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "\""; }

        // LAST key=#RRGGBB (OR THEME CODE) FOUND IN THE NOTE --> FRIENDLY COLOUR NAME
        // THEME CODES (accent1..6 / text1,text2,background1,background2) ARE KEPT SEPARATE FROM FIXED HEX
        private static string ClrAfter(string note, string key)
        {
            if (string.IsNullOrEmpty(note)) return null;
            // LastIndexOf PICKS THE FINAL key= IN A COMBINED NOTE, MATCHING Val AND Quoted. THE
            // ORDINAL COMPARISON IS CASE-SENSITIVE, SO "color=" DOES NOT MATCH INSIDE
            // "fontColor=".
            int p = note.LastIndexOf(key + "=", StringComparison.Ordinal);
            if (p < 0) return null;
            // THE TEXT AFTER key= RUNS TO THE NEXT '|' OR THE END OF THE NOTE, NOT JUST TO THE
            // NEXT SPACE. THIS KEEPS A VALUE LIKE "theme=accent1 tint=0.4" IN ONE PIECE FOR
            // ClrName.
            string rest = note.Substring(p + key.Length + 1);
            int bar = rest.IndexOf('|');
            if (bar >= 0) rest = rest.Substring(0, bar);
            return ClrName(rest);
        }

        // COLOUR INTERPRETER --> FIXED RGB + THEME CODES OFF WORD/EXCEL
        // BRIGHT 'Red' AND 'DARK RED' ARE DIFFERENT ANSWERS TO A STUDENT AND ARE NAMED APART
        private static readonly string[] STDNAMES = { "dark_red", "red", "orange", "yellow", "light_green", "green", "light_blue", "blue", "dark_blue", "purple" };
        /// <summary>
        /// STDRGB[i] IS THE RGB TRIPLE FOR STDNAMES[i], SO THE TWO ARRAYS MUST STAY THE SAME LENGTH
        /// AND ORDER. ClrName SCANS THEM IN ORDER AND RETURNS THE FIRST ENTRY WITHIN 8 ON ALL THREE
        /// CHANNELS. STDNAMES ENTRIES ARE ALSO KEYS INTO QuestionGuide.STD, WHICH SUPPLIES THE
        /// DISPLAYED NAME.
        /// </summary>
        private static readonly int[][] STDRGB = {
            new int[] { 192, 0, 0 }, new int[] { 255, 0, 0 }, new int[] { 255, 192, 0 }, new int[] { 255, 255, 0 },
            new int[] { 146, 208, 80 }, new int[] { 0, 176, 80 }, new int[] { 0, 176, 240 }, new int[] { 0, 112, 192 },
            new int[] { 0, 32, 96 }, new int[] { 112, 48, 160 }
        };
        /// <summary>
        /// THE ORDER OF THE CHECKS DECIDES THE RESULT. A LEADING NONE WINS FIRST, A theme= CODE
        /// WINS OVER ANY #RRGGBB IN THE SAME TEXT, AND A HEX VALUE IS TRIED AGAINST THE STANDARD
        /// TABLE BEFORE THE LOOSE RED, WHITE AND BLACK RANGES. TEXT WITH NONE OF THESE RETURNS
        /// NULL, AND CALLERS READ NULL AS 'NO USABLE COLOUR'.
        /// </summary>
        private static string ClrName(string txt)
        {
            if (txt == null) return null;
            txt = txt.Trim();
            // A VALUE STARTING WITH NONE MEANS NO COLOUR WAS SET: 'Automatic' (BLACK), NEVER AN ANSWER
            bool auto = txt.StartsWith("NONE");
            // ALL THREE PATTERNS ARE MATCHED UP FRONT. tint IS READ ONLY INSIDE THE THEME BRANCH.
            // IF tint= IS ABSENT, ITS GROUP VALUE IS "", SO Num FALLS BACK TO 0 AND NO SHADE TEXT
            // IS ADDED.
            Match m = Regex.Match(txt, @"#([0-9A-Fa-f]{6})");
            Match thm = Regex.Match(txt, @"theme=(\w+)");
            Match tint = Regex.Match(txt, @"tint=(-?[0-9.]+)");
            // THE RETURNED TEXT STARTS WITH "Automatic". SEVERAL GOT BRANCHES TEST THAT PREFIX TO
            // TELL 'NOTHING SET' APART FROM A REAL COLOUR, SO THE PREFIX MUST STAY.
            if (auto) return "Automatic (\u0915\u094b\u0908 \u0930\u0902\u0917 \u0928\u0939\u0940\u0902 / \u0915\u093e\u0932\u093e)";
            if (thm.Success)
            {
                string c = thm.Groups[1].Value;
                // "accentN" BECOMES "Accent N" BY TAKING EVERYTHING AFTER THE SIX LETTERS OF
                // "accent". text1, background1, text2 AND background2 GET FIXED LABELS, AND ANY
                // OTHER THEME CODE IS SHOWN AS IT WAS WRITTEN.
                string nm = c.StartsWith("accent") ? ("Accent " + c.Substring(6)) : (c == "text1" ? "Text 1 (\u0915\u093e\u0932\u093e)" : c == "background1" ? "Background 1 (\u0938\u092b\u093c\u0947\u0926)" : c == "text2" ? "Text 2" : c == "background2" ? "Background 2" : c);
                double t = Num(tint.Groups[1].Value, 0);
                // ONLY A TINT OF AT LEAST 0.05 AND UNDER 0.99 IN SIZE COUNTS AS A SHADE. EXAMPLE:
                // tint=0.4 GIVES ", Lighter 40%" AND tint=-0.25 GIVES ", Darker 25%". A TINT OF
                // 0.02, OR ONE AT 0.99 OR ABOVE, ADDS NOTHING.
                if (t >= 0.05 && t < 0.99) nm += ", Lighter " + Math.Round(t * 100).ToString() + "%";
                else if (t <= -0.05 && t > -0.99) nm += ", Darker " + Math.Round(-t * 100).ToString() + "%";
                return nm + " (Theme Color)";
            }
            if (m.Success)
            {
                // THE SIX HEX DIGITS ARE READ AS ONE INTEGER AND SPLIT BY SHIFTS. EXAMPLE:
                // "1A2B3C" GIVES r=0x1A=26, g=0x2B=43, b=0x3C=60.
                int rgb = Convert.ToInt32(m.Groups[1].Value, 16);
                int r = (rgb >> 16) & 0xff, g = (rgb >> 8) & 0xff, b = rgb & 0xff;
                for (int i = 0; i < STDRGB.Length; i++)
                {
                    // EACH CHANNEL MAY DIFFER BY UP TO 8 FROM THE TABLE ENTRY, SO A NEAR-MISS
                    // COLOUR STILL GETS THE STANDARD NAME. THE FIRST MATCHING ENTRY WINS.
                    if (Math.Abs(r - STDRGB[i][0]) <= 8 && Math.Abs(g - STDRGB[i][1]) <= 8 && Math.Abs(b - STDRGB[i][2]) <= 8)
                        return "'" + QuestionGuide.STD[STDNAMES[i]] + "' (Standard Color)";
                }
                // THIS LOOSER RED TEST RUNS ONLY AFTER THE TABLE FAILED. EXAMPLE: #E80505 IS
                // r=232, g=5, b=5. ITS RED CHANNEL IS 40 FROM 192 AND 23 FROM 255, SO NO TABLE
                // ENTRY MATCHES, BUT IT PASSES HERE AND IS STILL NAMED RED.
                if (r >= 230 && g <= 12 && b <= 12) return "'Red' (Standard Color)";
                if (r >= 248 && g >= 248 && b >= 248) return "\u0938\u092b\u093c\u0947\u0926 (White)";
                if (r <= 12 && g <= 12 && b <= 12) return "\u0915\u093e\u0932\u093e (Black)";
                return "#" + m.Groups[1].Value.ToUpperInvariant() + " (\u0915\u094b\u0908 \u0914\u0930 \u0930\u0902\u0917)";
            }
            return null;
        }

        // EXPECTED COLOUR KEY --> THE NAME SHOWN IN THE OFFICE COLOUR PICKER
        private static string WantClr(string v)
        {
            // MATCHING AGAINST QuestionGuide.STD AND THE FIXED WORDS BELOW USES THE GradeKit.Key
            // FORM OF THE EXPECTED VALUE. THE RAW v IS USED ONLY IN THE FINAL QUOTED FALLBACK.
            string k = GradeKit.Key(v);
            string std;
            if (QuestionGuide.STD.TryGetValue(k, out std)) return "'" + std + "' (Standard Color)";
            if (k == "white") return "\u0938\u092b\u093c\u0947\u0926 (White)";
            if (k == "black") return "\u0915\u093e\u0932\u093e (Black)";
            if (k == "gray" || k == "grey") return "\u0915\u094b\u0908 \u092d\u0940 Gray (\u0938\u094d\u0932\u0947\u091f\u0940)";
            if (k == "pink") return "\u0917\u0941\u0932\u093e\u092c\u0940 (Pink)";
            // THEME EXPECTATIONS ARE READ BY POSITION. k[6] IS THE CHARACTER AFTER "accent", AND
            // THE TEXT FROM INDEX 8 ONWARD HOLDS THE SHADE. EXAMPLE: "accent1_lighter40" GIVES
            // rest "lighter40", Digits GIVES "40", AND THE RESULT IS "Accent 1, Lighter 40% (Theme
            // Color)".
            if (k.StartsWith("accent") && k.Length >= 7)
            {
                string rest = k.Length > 8 ? k.Substring(8) : "";
                string shade = rest.StartsWith("lighter") ? (", Lighter " + Digits(rest) + "%") : rest.StartsWith("darker") ? (", Darker " + Digits(rest) + "%") : "";
                return "Accent " + k[6] + shade + " (Theme Color)";
            }
            // AN EMPTY KEY OR "any" GETS A FIXED 'ANY COLOUR' TEXT. ANY OTHER UNKNOWN VALUE IS
            // ECHOED IN QUOTES AS ORIGINALLY WRITTEN.
            return k == "" || k == "any" ? "\u0915\u094b\u0908 \u092d\u0940 \u0930\u0902\u0917" : "'" + v + "'";
        }

        /// <summary>
        /// KEEPS ONLY THE DIGIT CHARACTERS, IN ORDER. EXAMPLE: "darker25" GIVES "25". TEXT WITH NO
        /// DIGITS GIVES "", WHICH LEAVES A BARE "%" IN THE SHADE TEXT.
        /// </summary>
        private static string Digits(string s) { System.Text.StringBuilder sb = new System.Text.StringBuilder(); foreach (char ch in s) if (char.IsDigit(ch)) sb.Append(ch); return sb.ToString(); }

        // 'WHAT WAS ASKED / WHAT YOU DID' LINES FOR EVERY FAILED CHECK
        public static string WrongSummary(List<CheckOutcome> outs, bool excel)
        {
            // A NULL LIST GIVES AN EMPTY STRING. PASSED OUTCOMES ADD NOTHING, SO A FULLY CORRECT
            // QUESTION ALSO GIVES "".
            if (outs == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int cellRows = 0, extra = 0;
            foreach (CheckOutcome outcome in outs)
            {
                // NULL OUTCOMES, PASSED CHECKS AND OUTCOMES WITHOUT A SPEC ARE SKIPPED. THEY ALSO
                // DO NOT COUNT TOWARD THE CELL-ROW CAP BELOW.
                if (outcome == null || outcome.Ok || outcome.Spec == null) continue;
                string ct = (outcome.Spec.check_type ?? "").Trim();
                // ONLY EXCEL cell_value AND cell_display FAILURES COUNT TOWARD THE CAP. EVERY
                // OTHER FAILED CHECK IS ALWAYS LISTED IN FULL.
                if (excel && (ct == "cell_value" || ct == "cell_display"))
                {
                    // AFTER THREE CELL ROWS, FURTHER ONES ARE ONLY COUNTED. EXAMPLE: FIVE FAILED
                    // cell_value CHECKS PRINT THREE WANT/GOT PAIRS, LEAVE extra = 2, AND END WITH
                    // ONE SUMMARY LINE CARRYING THE NUMBER 2.
                    if (cellRows >= 3) { extra++; continue; }   // MANY GRID ROWS --> SHOW A FEW
                    cellRows++;
                }
                string want, got;
                // Want AND Got EACH HAVE THEIR OWN FALLBACK MESSAGE. ONE CHECK WHOSE SPEC OR NOTE
                // CANNOT BE PARSED STILL PRODUCES A LINE AND DOES NOT STOP THE REST OF THE
                // SUMMARY.
                try { want = Want(outcome.Spec, excel); } catch { want = "\u092a\u094d\u0930\u0936\u094d\u0928 \u092e\u0947\u0902 \u092c\u0924\u093e\u0908 \u0917\u0908 formatting"; }
                try { got = Got(outcome, excel); } catch { got = "\u092f\u0939 formatting document \u092e\u0947\u0902 \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940"; }
                // ENTRIES ARE JOINED WITH "\n" AND NOTHING TRAILS THE LAST ONE. EACH ENTRY TAKES
                // TWO LINES: A CROSS MARK WITH THE WANTED TEXT, THEN AN INDENTED LINE WITH WHAT
                // WAS FOUND.
                if (sb.Length > 0) sb.Append("\n");
                sb.Append("\u2718 \u0915\u0930\u0928\u093e \u0925\u093e: ").Append(want).Append("\n    \u0906\u092a\u0928\u0947 \u0915\u093f\u092f\u093e: ").Append(got);
            }
            // THE OVERFLOW LINE IS ADDED ONLY WHEN CELL ROWS WERE ACTUALLY HELD BACK. IT CARRIES
            // THE NUMBER OF HIDDEN ROWS, NOT THE TOTAL.
            if (extra > 0) sb.Append("\n    \u2026 \u0914\u0930 ").Append(extra).Append(" cells \u092e\u0947\u0902 \u092d\u0940 \u0909\u0924\u094d\u0924\u0930 \u0938\u0939\u0940 \u0928\u0939\u0940\u0902 \u0925\u093e\u0964");
            return sb.ToString();
        }

        // HOW MANY CHECKS PASSED OUT OF HOW MANY — FOR THE QUESTION HEADER
        public static void Count(List<CheckOutcome> outs, out int ok, out int total)
        {
            // BOTH OUT VALUES ARE SET BEFORE THE NULL CHECK, SO A NULL LIST GIVES 0 OF 0. NULL
            // ENTRIES ARE LEFT OUT OF THE TOTAL. EXAMPLE: [passed, failed, null] GIVES ok = 1 AND
            // total = 2.
            ok = 0; total = 0;
            if (outs == null) return;
            foreach (CheckOutcome outcome in outs)
            {
                if (outcome == null) continue;
                total++;
                if (outcome.Ok) ok++;
            }
        }

        // ===========================================================
        // 'WHAT THE QUESTION ASKED FOR' IN PLAIN STUDENT LANGUAGE
        // ===========================================================
        public static string Want(QuestionSpec s, bool excel)
        {
            // A PURE DISPATCH ON THE excel FLAG. NEITHER BRANCH CHECKS s FOR NULL, SO A NULL SPEC
            // THROWS. WrongSummary CATCHES THAT AND USES ITS FALLBACK TEXT.
            if (!excel) return WantWord(s);
            return WantExcel(s);
        }

        private static string WantWord(QuestionSpec s)
        {
            string ct = (s.check_type ?? "").Trim();
            string v1 = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v1);
            string phrase = (s.phrase ?? "").Trim();
            // A PARAGRAPH NUMBER OF ZERO OR BELOW IS SHOWN AS PARAGRAPH 1. THE WANTED TEXT THEN
            // ALWAYS NAMES A REAL PARAGRAPH, EVEN WHEN para_no WAS NEVER FILLED IN.
            int pn = s.para_no > 0 ? s.para_no : 1;
            // where NAMES THE PHRASE INSIDE THE PARAGRAPH WHEN ONE IS GIVEN, OR THE WHOLE
            // PARAGRAPH'S TEXT OTHERWISE. IT IS USED BY CHARACTER-LEVEL CHECKS. pref NAMES ONLY
            // THE PARAGRAPH AND IS USED BY PARAGRAPH-LEVEL CHECKS, WHERE A PHRASE IS IRRELEVANT.
            string where = phrase != "" ? ("\u092a\u0948\u0930\u093e " + pn + " \u092e\u0947\u0902 '" + phrase + "'") : ("\u092a\u0948\u0930\u093e " + pn + " \u0915\u093e \u092a\u0942\u0930\u093e text");
            string pref = "\u092a\u0948\u0930\u093e " + pn;

            switch (ct)
            {
                case "bold_para": case "bold_phrase": return where + " \u2192 Bold";
                case "italic_para": case "italic_phrase": return where + " \u2192 Italic";
                case "underline_para": case "underline_phrase": return where + " \u2192 Single Underline";
                case "strike_para": case "strike_phrase": return where + " \u2192 Strikethrough";
                case "double_strike_para": case "double_strike_phrase": return where + " \u2192 Double Strikethrough";
                case "subscript_phrase": return where + " \u2192 Subscript";
                case "superscript_phrase": return where + " \u2192 Superscript";
                case "all_caps_phrase": return where + " \u2192 All Caps";
                case "small_caps_phrase": return where + " \u2192 Small Caps";
                case "hidden_phrase": return where + " \u2192 Hidden";
                case "emboss_phrase": return where + " \u2192 Emboss";
                case "engrave_phrase": return where + " \u2192 Engrave";
                case "underline_style_phrase": case "underline_style_para":
                    // QuestionGuide.Name LOOKS UP k IN THE GIVEN TABLE AND PASSES v1 AS THE THIRD
                    // ARGUMENT. THE SAME PATTERN IS USED FOR HIGHLIGHT, CASE, STYLE, PAPER SIZE
                    // AND THE OTHER NAMED CHOICES BELOW.
                    return where + " \u2192 '" + QuestionGuide.Name(QuestionGuide.ULN, k, v1) + "' Underline";
                case "underline_color_phrase": return where + " \u0915\u0947 Underline \u0915\u093e \u0930\u0902\u0917 " + WantClr(v1);
                case "color_phrase": case "color_para": return where + " \u0915\u093e Font Color " + WantClr(v1);
                case "highlight_phrase": case "highlight_para":
                    return where + " \u092a\u0930 '" + QuestionGuide.Name(QuestionGuide.HL, k, v1) + "' Highlight";
                case "font_size_para": case "font_size_phrase": return where + " \u0915\u093e Font Size " + v1;
                case "font_name_para": case "font_name_phrase": return where + " \u0915\u093e Font '" + v1 + "'";
                case "shadow_phrase":
                    { string[] sd; return where + " \u092a\u0930 " + (QuestionGuide.SHADOW.TryGetValue(k, out sd) ? (sd[0] + " Shadow (" + sd[1] + ")") : "Shadow"); }
                case "outline_phrase": return where + " \u092a\u0930 " + WantClr(v1) + " Text Outline";
                case "glow_phrase":
                    {
                        string sz = "", cl = "";
                        // THE GLOW KEY HOLDS ':'-SEPARATED PARTS IN ANY ORDER. A PART STARTING
                        // WITH "accent" FILLS sz, AND A PART ENDING IN "pt" FILLS cl. EXAMPLE:
                        // "accent2:8pt" GIVES AN "Accent 2" COLOUR PHRASE PLUS "8 pt ", THEN
                        // "Glow". WHEN A KIND OF PART REPEATS, THE LATER ONE WINS.
                        string[] gp = k.Split(':');
                        for (int gi = 0; gi < gp.Length; gi++)
                        {
                            string x = gp[gi];
                            if (x.StartsWith("accent") && x.Length >= 7) sz = "Accent " + x.Substring(6, 1) + " \u0930\u0902\u0917 \u0915\u093e ";
                            else if (x.EndsWith("pt")) cl = x.Substring(0, x.Length - 2) + " pt ";
                        }
                        return where + " \u092a\u0930 " + sz + cl + "Glow";
                    }
                case "reflection_phrase":
                    return where + " \u092a\u0930 '" + QuestionGuide.Name(QuestionGuide.REFL, k, "\u0915\u094b\u0908 \u092d\u0940") + "' Reflection";
                case "gradient_phrase": return where + " \u0915\u0947 Font Color \u092e\u0947\u0902 Gradient";
                // SpacingWant SPLITS THE KEY AT ITS FIRST UNDERSCORE INTO A DIRECTION AND A POINT
                // AMOUNT. THE SAME HELPER SERVES CHARACTER POSITION, WITH "raised" AS THE POSITIVE
                // DIRECTION.
                case "char_spacing_phrase": return where + " \u0915\u0940 Character Spacing " + SpacingWant(k, "expanded", "Expanded", "Condensed");
                case "char_position_phrase": return where + " \u0915\u0940 Position " + SpacingWant(k, "raised", "Raised", "Lowered");
                case "text_scale_phrase": return where + " \u0915\u093e Scale " + v1.TrimEnd('%') + "%";
                case "kerning_phrase": return where + " \u092a\u0930 Kerning";
                case "case_para": case "case_phrase":
                    return where + " \u2192 '" + QuestionGuide.Name(QuestionGuide.CASEN, k, v1) + "'";
                case "clear_formatting_para": return pref + " \u0915\u0940 \u0938\u093e\u0930\u0940 formatting \u0939\u091f\u093e\u0928\u093e (Clear Formatting)";
                case "align_para": return pref + " \u0915\u093e Alignment '" + WordAlignName(k) + "'";
                case "line_spacing_para": case "para_spacing_multiple": return pref + " \u0915\u0940 Line Spacing " + v1;
                case "line_spacing_exact_para": return pref + " \u0915\u0940 Line Spacing 'Exactly " + v1 + " pt'";
                case "line_spacing_atleast_para": return pref + " \u0915\u0940 Line Spacing 'At least " + v1 + " pt'";
                case "space_after_para": return pref + " \u092e\u0947\u0902 Spacing After " + v1 + " pt";
                case "space_before_para": return pref + " \u092e\u0947\u0902 Spacing Before " + v1 + " pt";
                case "no_space_between_para": return pref + " \u092e\u0947\u0902 Spacing Before \u0914\u0930 After \u0926\u094b\u0928\u094b\u0902 0 pt";
                case "first_line_indent_para": return pref + " \u092a\u0930 " + QuestionGuide.Inch(v1) + " \u0915\u093e First Line Indent";
                case "hanging_indent_para": return pref + " \u092a\u0930 " + QuestionGuide.Inch(v1) + " \u0915\u093e Hanging Indent";
                case "left_indent_para": return pref + " \u0915\u093e Left Indent " + QuestionGuide.Inch(v1);
                case "right_indent_para": return pref + " \u0915\u093e Right Indent " + QuestionGuide.Inch(v1);
                case "bullet_para": return pref + " \u092a\u0930 " + (k == "" ? "\u0915\u094b\u0908 \u092d\u0940 Bullet" : ("'" + QuestionGuide.Name(QuestionGuide.BUL, k, v1) + "' Bullet"));
                case "number_list_para": return pref + " \u092a\u0930 " + (k == "" ? "Numbering" : ("'" + QuestionGuide.Name(QuestionGuide.NUM, k, v1) + "' Numbering"));
                case "multilevel_list_para": return pref + " \u092a\u0930 Multilevel List";
                case "border_para":
                    return pref + " \u092a\u0930 " + ParaBorderWant(k);
                case "para_border_style":
                    return pref + " \u0915\u0947 border \u0915\u0940 style '" + QuestionGuide.Name(QuestionGuide.LSN, k, v1) + "'";
                case "para_border_width": return pref + " \u0915\u0947 border \u0915\u0940 width " + QuestionGuide.Name(QuestionGuide.BW, k, v1 + " pt");
                case "para_border_color": return pref + " \u0915\u0947 border \u0915\u093e \u0930\u0902\u0917 " + WantClr(v1);
                case "shading_para": return pref + " \u092a\u0930 Shading " + WantClr(v1);
                case "heading_para": return pref + " \u092a\u0930 'Heading " + v1 + "' style";
                case "style_para": return pref + " \u092a\u0930 '" + QuestionGuide.Name(QuestionGuide.STYLEN, k, v1) + "' style";
                case "paras_sorted": return "\u092a\u0948\u0930\u093e\u0913\u0902 \u0915\u094b \u0915\u094d\u0930\u092e (A\u2192Z) \u092e\u0947\u0902 \u0932\u0917\u093e\u0928\u093e";
                case "tab_stop_para": return pref + " \u092a\u0930 Tab Stop";
                case "drop_cap_para": return pref + " \u092a\u0930 Drop Cap";
                case "keep_with_next_para": return pref + " \u092a\u0930 'Keep with next'";
                case "keep_lines_together_para": return pref + " \u092a\u0930 'Keep lines together'";
                case "page_break_before_para": return pref + " \u092a\u0930 'Page break before'";
                case "widow_control_para": return pref + " \u092a\u0930 'Widow/Orphan control'";
                case "replace_word": return "'" + phrase + "' \u0915\u094b '" + v1 + "' \u0938\u0947 \u092c\u0926\u0932\u0928\u093e";
                case "para_contains": return pref + " \u0915\u0947 \u0905\u0902\u0924 \u092e\u0947\u0902 '" + v1 + "' \u091f\u093e\u0907\u092a \u0915\u0930\u0928\u093e";
                case "line_break_added": return pref + " \u092e\u0947\u0902 '" + phrase + "' \u0915\u0947 \u092c\u093e\u0926 Line Break (Shift+Enter)";
                case "symbol_inserted": return "'" + v1 + "' \u0921\u093e\u0932\u0928\u093e";
                case "page_orientation":
                    return "\u092a\u0947\u091c \u0915\u093e Orientation '" + (k == "portrait" ? "Portrait" : "Landscape") + "'";
                case "page_margin": return "Margins '" + QuestionGuide.Name(QuestionGuide.MARGIN, k, v1) + "'";
                case "margin_top": return "Top margin " + v1 + "\"";
                case "margin_bottom": return "Bottom margin " + v1 + "\"";
                case "margin_left": return "Left margin " + v1 + "\"";
                case "margin_right": return "Right margin " + v1 + "\"";
                case "page_size": return "Paper Size '" + QuestionGuide.Name(QuestionGuide.SIZE, k, v1) + "'";
                // ONLY THE KEYS "2" AND "3" GET WORDS. ANY OTHER COUNT IS SHOWN AS v1 WITH ITS
                // FIRST LETTER RAISED BY QuestionGuide.Upper1.
                case "page_columns": return "Columns '" + (k == "2" ? "Two" : k == "3" ? "Three" : QuestionGuide.Upper1(v1)) + "'";
                case "column_line_between": return "columns \u0915\u0947 \u092c\u0940\u091a Line";
                case "page_vertical_align":
                    return "Vertical Alignment '" + (k == "center" ? "Center" : k == "justify" ? "Justified" : k == "bottom" ? "Bottom" : "Top") + "'";
                case "page_color": return "Page Color " + WantClr(v1);
                case "page_border_added":
                    return k == "art" ? "\u0915\u094b\u0908 \u092d\u0940 Art Page Border" : k == "shadow" ? "'Shadow' Page Border" : k == "box" ? "'Box' Page Border" : "Page Border";
                case "page_border_style": return "page border \u0915\u0940 style '" + QuestionGuide.Name(QuestionGuide.LSN, k, v1) + "'";
                case "page_border_color": return "page border \u0915\u093e \u0930\u0902\u0917 " + WantClr(v1);
                case "watermark_added":
                    if (v1 == "") return "Watermark";
                    string myText = v1, myLayout = "";
                    // A WATERMARK VALUE CAN CARRY A LAYOUT AFTER '|'. EXAMPLE: "DRAFT|Diagonal"
                    // GIVES TEXT "DRAFT" AND LAYOUT "diagonal", SO " (Diagonal)" IS ADDED. A VALUE
                    // WITHOUT '|' IS ALL TEXT AND GETS NO LAYOUT NOTE.
                    int barIdx = v1.IndexOf('|');
                    if (barIdx >= 0) { myText = v1.Substring(0, barIdx); myLayout = v1.Substring(barIdx + 1).ToLowerInvariant(); }
                    return "'" + myText + "' Watermark" + (myLayout == "diagonal" ? " (Diagonal)" : (myLayout == "horizontal" ? " (Horizontal)" : ""));
                case "header_contains": return "Header \u092e\u0947\u0902 '" + v1 + "'";
                case "footer_contains": return "Footer \u092e\u0947\u0902 '" + v1 + "'";
                case "header_different_first": return "'Different First Page'";
                case "header_odd_even": return "'Different Odd & Even Pages'";
                case "page_number_added":
                    if (k == "") return "Page Number";
                    // THE POSITION IS READ FROM THE KEY'S ENDS. A KEY STARTING "top" MEANS HEADER,
                    // AND ANY OTHER KEY MEANS FOOTER. AN ENDING OF "left" OR "right" PICKS THAT
                    // SIDE, AND ANYTHING ELSE MEANS CENTRE. EXAMPLE: "top_right" GIVES HEADER,
                    // RIGHT SIDE.
                    return "\u092a\u0947\u091c \u0915\u0947 " + (k.StartsWith("top") ? "\u090a\u092a\u0930 (Header)" : "\u0928\u0940\u091a\u0947 (Footer)") + " " + (k.EndsWith("left") ? "\u092c\u093e\u0908\u0902 \u0913\u0930" : k.EndsWith("right") ? "\u0926\u093e\u0908\u0902 \u0913\u0930" : "\u092c\u0940\u091a \u092e\u0947\u0902") + " Page Number";
                case "page_number_format": return "Page Number \u0915\u093e format '" + QuestionGuide.Name(QuestionGuide.PFMT, k, v1) + "'";
                case "page_number_start": return "Page Number " + v1 + " \u0938\u0947 \u0936\u0941\u0930\u0942";
                case "line_numbers_on": return "'" + (k == "restart_page" ? "Restart Each Page" : k == "restart_section" ? "Restart Each Section" : "Continuous") + "' Line Numbers";
                case "hyphenation_on": return "Automatic Hyphenation \u091a\u093e\u0932\u0942";
                case "section_break_added": return "'" + QuestionGuide.Name(QuestionGuide.SECT, k, v1) + "' Section Break";
                case "page_break_added": return "Page Break";
                case "column_break_added": return "Column Break";
                case "table_added":
                    // A TABLE SIZE IS WRITTEN ROWSxCOLUMNS. EXAMPLE: "3x4" HAS 'x' AT INDEX 1 AND
                    // GIVES "3 rows × 4 columns". tx MUST BE ABOVE 0, SO A KEY STARTING WITH 'x',
                    // OR ONE WITHOUT 'x', FALLS BACK TO A PLAIN "Table".
                    int tx = k.IndexOf('x');
                    return tx > 0 ? (k.Substring(0, tx) + " rows \u00d7 " + k.Substring(tx + 1) + " columns \u0915\u0940 Table") : "Table";
                case "table_style_applied": return "Table \u092a\u0930 " + (v1 == "" ? "\u0915\u094b\u0908 \u092d\u0940" : ("'" + v1.Split('|')[0] + "'")) + " Table Style";
                case "table_border_added": return "Table \u092a\u0930 '" + (k == "none" ? "No Border" : k == "outside" ? "Outside Borders" : k == "inside" ? "Inside Borders" : "All Borders") + "'";
                case "table_shading_added":
                    // FOR TABLE SHADING, THE phrase FIELD CARRIES A ROW NUMBER, NOT TEXT TO FIND.
                    // VALUES 1 TO 10 PICK A FIXED ORDINAL WORD FROM THE INLINE ARRAY, WHOSE INDEX
                    // 0 IS AN UNUSED "". A MISSING, ZERO OR LARGER NUMBER NAMES CELLS IN GENERAL.
                    int how; bool hasHow = int.TryParse(phrase, out how);
                    return "Table \u0915\u0940 " + (hasHow && how > 0 && how < 11 ? ((new string[] { "", "\u092a\u0939\u0932\u0940", "\u0926\u0942\u0938\u0930\u0940", "\u0924\u0940\u0938\u0930\u0940", "\u091a\u094c\u0925\u0940", "\u092a\u093e\u0901\u091a\u0935\u0940\u0902", "\u091b\u0920\u0940", "\u0938\u093e\u0924\u0935\u0940\u0902", "\u0906\u0920\u0935\u0940\u0902", "\u0928\u094c\u0935\u0940\u0902", "\u0926\u0938\u0935\u0940\u0902" })[how] + " row") : "cells") + " \u092a\u0930 Shading " + WantClr(v1);
                case "table_merged_cells": return k == "row1" ? "Table \u0915\u0940 \u092a\u0939\u0932\u0940 row \u0915\u0940 \u0938\u092d\u0940 cells Merge" : "Table \u092e\u0947\u0902 cells Merge";
                case "table_align": return "Table \u0915\u093e Alignment '" + (k == "center" ? "Center" : k == "right" ? "Right" : "Left") + "'";
                case "table_header_repeat": return "Table \u0915\u0940 \u092a\u0939\u0932\u0940 row 'Repeat Header Row'";
                case "table_cell_align": return "Table \u0915\u0940 \u0938\u092d\u0940 cells \u0915\u093e Alignment '" + CellAlignName(k) + "'";
                case "table_autofit": return "Table \u092a\u0930 '" + (k == "contents" ? "AutoFit Contents" : k == "fixed" ? "Fixed Column Width" : "AutoFit Window") + "'";
                case "picture_added": return "\u0915\u094b\u0908 \u092d\u0940 Picture";
                case "picture_wrap_set": return "Picture \u0915\u093e Wrap Text '" + v1 + "'";
                case "picture_border_added": return "Picture \u092a\u0930 Border";
                case "shape_added": return "'" + QuestionGuide.Name(QuestionGuide.SHAPE, k, v1 == "" ? "\u0915\u094b\u0908 \u092d\u0940" : v1) + "' shape";
                case "textbox_added": return "Text Box \u091c\u093f\u0938\u092e\u0947\u0902 '" + v1 + "' \u0932\u093f\u0916\u093e \u0939\u094b";
                case "wordart_added": return "WordArt \u091c\u093f\u0938\u092e\u0947\u0902 '" + v1 + "' \u0932\u093f\u0916\u093e \u0939\u094b";
                case "smartart_added": return "\u0915\u094b\u0908 \u092d\u0940 SmartArt";
                case "chart_added": return "\u0915\u094b\u0908 \u092d\u0940 Chart";
                case "equation_added": return "\u0915\u094b\u0908 \u092d\u0940 Equation";
                case "hyperlink_added": return "'" + phrase + "' \u092a\u0930 " + (v1 == "" ? "Hyperlink" : ("www." + v1.Replace("www.", "") + " \u0915\u093e Hyperlink"));
                case "footnote_added": return pref + " \u092a\u0930 Footnote '" + v1 + "'";
                case "endnote_added": return pref + " \u092a\u0930 Endnote '" + v1 + "'";
                case "comment_added": return "'" + phrase + "' \u092a\u0930 Comment '" + v1 + "'";
                case "toc_added": return "Table of Contents";
                case "bookmark_added": return "'" + phrase + "' \u092a\u0930 '" + v1 + "' \u0928\u093e\u092e \u0915\u093e Bookmark";
                case "track_changes_on": return "Track Changes \u091a\u093e\u0932\u0942";
                case "date_field_added": return "\u0905\u092a\u0928\u0947 \u0906\u092a \u092c\u0926\u0932\u0928\u0947 \u0935\u093e\u0932\u0940 \u0924\u093e\u0930\u0940\u0916 (Date & Time, Update automatically)";
                case "word_count_min": return "\u0915\u092e \u0938\u0947 \u0915\u092e " + v1 + " \u0936\u092c\u094d\u0926";
                case "para_count_min": return "\u0915\u092e \u0938\u0947 \u0915\u092e " + v1 + " \u092a\u0948\u0930\u093e";
                default: return "\u092a\u094d\u0930\u0936\u094d\u0928 \u092e\u0947\u0902 \u092c\u0924\u093e\u0908 \u0917\u0908 formatting";
            }
        }

        /// <summary>
        /// SPLITS THE KEY AT THE FIRST '_' AND NEEDS IT PAST INDEX 0. EXAMPLE: "expanded_2" GIVES
        /// "'Expanded' 2 pt". ANY DIRECTION OTHER THAN pos, INCLUDING AN EMPTY ONE, GETS negName.
        /// WITH NO AMOUNT, THE POINT SUFFIX IS LEFT OFF.
        /// </summary>
        private static string SpacingWant(string vk, string pos, string posName, string negName)
        {
            int u = vk.IndexOf('_');
            string dir = u > 0 ? vk.Substring(0, u) : vk;
            string num = u > 0 ? vk.Substring(u + 1) : "";
            return "'" + (dir == pos ? posName : negName) + "'" + (num != "" ? (" " + num + " pt") : "");
        }

        private static string WordAlignName(string vk)
        {
            // "distribute" AND "distributed" BOTH GIVE Distributed. ANY KEY NOT LISTED, INCLUDING
            // "", IS REPORTED AS Left.
            return vk == "center" ? "Center" : vk == "right" ? "Right" : vk == "justify" ? "Justify" : (vk == "distribute" || vk == "distributed") ? "Distributed" : "Left";
        }

        private static string ParaBorderWant(string vk)
        {
            // ONLY THE SEVEN LISTED KEYS GET A SPECIFIC BORDER NAME. EVERYTHING ELSE, AN EMPTY KEY
            // INCLUDED, GIVES A GENERIC "Border".
            switch (vk)
            {
                case "box": return "Box Border";
                case "shadow": return "Shadow \u0935\u093e\u0932\u093e Border";
                case "top": return "Top Border";
                case "bottom": return "Bottom Border";
                case "left": return "Left Border";
                case "right": return "Right Border";
                case "top_bottom": return "Top \u0914\u0930 Bottom Border";
            }
            return "Border";
        }

        /// <summary>
        /// "center" IS SPECIAL-CASED BECAUSE IT HAS NO UNDERSCORE. A VERTICAL_HORIZONTAL KEY SUCH
        /// AS "top_left" GIVES "Align Top Left". A KEY WITH NO UNDERSCORE IS RETURNED UNCHANGED.
        /// </summary>
        private static string CellAlignName(string vk)
        {
            if (vk == "center") return "Align Center";
            int u = vk.IndexOf('_');
            return u < 0 ? vk : ("Align " + QuestionGuide.Upper1(vk.Substring(0, u)) + " " + QuestionGuide.Upper1(vk.Substring(u + 1)));
        }

        // ---------------- EXCEL ----------------
        private static string WantExcel(QuestionSpec s)
        {
            string ct = (s.check_type ?? "").Trim();
            string v1 = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v1);
            // IN EXCEL SPECS, phrase HOLDS A CELL OR RANGE ADDRESS. IT IS UPPER-CASED SO "b4" AND
            // "B4" READ THE SAME.
            string r = (s.phrase ?? "").Trim().ToUpperInvariant();
            // rng SUBSTITUTES A GENERIC WORD WHEN NO RANGE WAS GIVEN. THE CELL-VALUE, FORMULA AND
            // ROW/COLUMN CASES USE r DIRECTLY, SO THEY SHOW AN EMPTY ADDRESS INSTEAD.
            string rng = r == "" ? "cells" : r;
            switch (ct)
            {
                // cell_value AND cell_display SHARE ONE WANTED TEXT: THE CELL AND THE EXPECTED
                // VALUE IN QUOTES.
                case "cell_value": case "cell_display": return r + " \u092e\u0947\u0902 '" + v1 + "'";
                case "cell_formula":
                    // THE FORMULA HINT DEPENDS ON v1. EMPTY OR "=" ADDS NOTHING. ONE CHARACTER,
                    // SUCH AS "+", IS SHOWN AS THAT CHARACTER IN QUOTES. LONGER TEXT IS SHOWN AS A
                    // FUNCTION NAME, SO "sum" GIVES "(SUM function ...)".
                    return r + " \u092e\u0947\u0902 formula" +
                        (v1 == "" || v1 == "=" ? "" : (v1.Length == 1 ? (" ('" + v1 + "' \u0915\u0947 \u0938\u093e\u0925)") : (" (" + v1.ToUpperInvariant() + " function \u0938\u0947)")));
                case "cell_formula_func": return r + " \u092e\u0947\u0902 " + v1.ToUpperInvariant() + " function \u0935\u093e\u0932\u093e formula";
                // THE EXACT FORMULA IS SHOWN WITH A LEADING '='. "A1+B1" GIVES "=A1+B1", AND
                // "=A1+B1" IS LEFT AS IT IS.
                case "cell_formula_exact": return r + " \u092e\u0947\u0902 formula " + (v1.StartsWith("=") ? v1 : ("=" + v1));
                case "cell_formula_absolute": return r + " \u092e\u0947\u0902 absolute reference ($) \u0935\u093e\u0932\u093e formula";
                case "cell_bold": return rng + " \u2192 Bold";
                case "cell_italic": return rng + " \u2192 Italic";
                case "cell_underline": return rng + " \u2192 Single Underline";
                case "cell_underline_double": return rng + " \u2192 Double Underline";
                case "cell_underline_style": return rng + " \u2192 '" + v1 + "' Underline";
                case "cell_strike": return rng + " \u2192 Strikethrough";
                case "cell_superscript": return rng + " \u2192 Superscript";
                case "cell_subscript": return rng + " \u2192 Subscript";
                case "cell_font_name": return rng + " \u0915\u093e Font '" + v1 + "'";
                case "font_size_cell": return rng + " \u0915\u093e Font Size " + v1;
                case "cell_font_color": return rng + " \u0915\u093e Font Color " + WantClr(v1);
                case "cell_fill": return rng + " \u0915\u093e Fill Color " + WantClr(v1);
                case "cell_fill_pattern":
                    return rng + " \u092a\u0930 '" + QuestionGuide.Name(QuestionGuide.PATN, k, v1) + "' Pattern";
                case "cell_style": return rng + " \u092a\u0930 '" + v1 + "' Cell Style";
                case "cell_border": case "cell_border_edge": case "cell_border_all":
                    // THE BORDER KEY DEPENDS ON THE CHECK TYPE. cell_border TURNS "thick" INTO
                    // thick_box, KEEPS "all", AND MAPS EVERY OTHER VALUE TO outside.
                    // cell_border_all IS ALWAYS all. cell_border_edge PASSES k STRAIGHT TO
                    // ExcelBorderName.
                    return rng + " \u092a\u0930 '" + ExcelBorderName(ct == "cell_border" ? (k == "thick" ? "thick_box" : (k == "all" ? "all" : "outside")) : (ct == "cell_border_all" ? "all" : k)) + "'";
                case "cell_border_style": return rng + " \u0915\u0947 border \u0915\u0940 style '" + v1 + "'";
                case "cell_border_color": return rng + " \u0915\u0947 border \u0915\u093e \u0930\u0902\u0917 " + WantClr(v1);
                case "cell_number_format": return rng + " \u092a\u0930 '" + ExcelNfWant(v1) + "' number format";
                case "cell_decimals": return rng + " \u092e\u0947\u0902 " + v1 + " decimal";
                case "cell_currency": return rng + " \u092a\u0930 Currency format";
                case "cell_percent": return rng + " \u092a\u0930 Percentage format";
                case "cell_date_format": return rng + " \u092a\u0930 '" + (k.StartsWith("long") ? "Long Date" : "Short Date") + "'";
                case "cell_align": return rng + " \u0915\u093e Horizontal Alignment '" + ExcelHName(k) + "'";
                case "cell_valign": return rng + " \u0915\u093e Vertical Alignment '" + (k == "top" ? "Top" : (k == "bottom" ? "Bottom" : "Middle")) + "'";
                case "cell_wrap": return rng + " \u092a\u0930 Wrap Text";
                case "cell_shrink": return rng + " \u092a\u0930 Shrink to Fit";
                case "cell_indent": return rng + " \u092a\u0930 Indent level " + (v1 == "" ? "1" : v1);
                case "cell_orientation": return rng + " \u0915\u093e Text Orientation '" + ExcelOrientWant(k, v1) + "'";
                case "merge_center": return rng + " \u2192 Merge & Center";
                case "cell_merge_across": case "merge_cells": return rng + " \u2192 Merge Cells";
                case "merge_across": return rng + " \u2192 Merge Across";
                case "unmerge": return rng + " \u2192 Unmerge";
                case "cell_comment_added": return rng + " \u092a\u0930 Comment/Note" + (v1 == "" ? "" : (" '" + v1 + "'"));
                case "cell_hyperlink_added": return rng + " \u092a\u0930 " + (v1 == "" ? "Hyperlink" : (v1 + " \u0915\u093e Hyperlink"));
                case "cell_locked": return rng + " Locked + Sheet Protected";
                case "cell_unlocked": return rng + " Unlocked (Locked \u0915\u093e \u2713 \u0939\u091f\u093e\u0928\u093e)";
                case "cell_autofit": return rng + " \u0915\u0947 column \u092a\u0930 AutoFit";
                case "conditional_format_added": case "cell_conditional_format": return rng + " \u092a\u0930 Conditional Formatting";
                case "cell_data_bar": return rng + " \u092a\u0930 Data Bars";
                case "cell_color_scale": return rng + " \u092a\u0930 Color Scale";
                case "cell_icon_set": return rng + " \u092a\u0930 Icon Set";
                case "cf_rule": return rng + " \u092a\u0930 Conditional Formatting (" + CfWant(v1) + ")";
                case "cell_validation": return rng + " \u092a\u0930 Data Validation";
                case "sort_by": return rng + " \u0915\u094b " + (k.StartsWith("desc") ? "Z\u2192A (\u092c\u0921\u093c\u093e \u0938\u0947 \u091b\u094b\u091f\u093e)" : "A\u2192Z (\u091b\u094b\u091f\u093e \u0938\u0947 \u092c\u0921\u093c\u093e)") + " Sort";
                case "freeze_panes":
                    // "top_row" AND "first_column" ARE NAMED PRESETS. ANY OTHER VALUE IS TAKEN AS
                    // THE TOP-LEFT UNFROZEN CELL AND IS UPPER-CASED FOR DISPLAY.
                    return k == "top_row" ? "Freeze Top Row" : (k == "first_column" ? "Freeze First Column" : ("Cell " + v1.ToUpperInvariant() + " \u0938\u0947 Freeze Panes"));
                case "sheet_name": return "Sheet \u0915\u093e \u0928\u093e\u092e '" + v1 + "'";
                case "sheet_tab_color": return "Sheet Tab \u0915\u093e \u0930\u0902\u0917 " + WantClr(v1);
                case "sheet_added": return "\u0928\u0908 Sheet";
                case "sheet_hidden": return "Sheet Hide";
                case "gridlines_off": return "Gridlines \u091b\u0941\u092a\u093e\u0928\u093e";
                case "headings_off": return "Headings \u091b\u0941\u092a\u093e\u0928\u093e";
                case "sheet_zoom": return "Zoom " + v1 + "%";
                case "sheet_orientation": return "Orientation '" + (k == "landscape" ? "Landscape" : "Portrait") + "'";
                case "sheet_paper_size": return "Paper Size '" + QuestionGuide.Name(QuestionGuide.SIZE, k, v1) + "'";
                // "normal", "wide" AND "narrow" ARE PRESET NAMES. ANY OTHER VALUE IS SHOWN AS ONE
                // INCH FIGURE FOR ALL FOUR MARGINS.
                case "sheet_margins": return k == "normal" || k == "wide" || k == "narrow" ? ("Margins '" + QuestionGuide.Upper1(k) + "'") : ("\u091a\u093e\u0930\u094b\u0902 Margins " + v1 + "\"");
                case "center_on_page": return "Center on page: " + (k == "vertical" ? "Vertically" : k == "both" ? "Horizontally + Vertically" : "Horizontally");
                case "fit_to_page": return k == "columns" ? "Width: 1 page" : k == "rows" ? "Height: 1 page" : "Width \u0914\u0930 Height: 1 page";
                case "print_area_set": return "Print Area " + (v1 == "" ? "" : v1);
                case "print_titles_set": return "Print Titles (Rows to repeat) " + v1;
                case "print_gridlines": return "Gridlines Print \u2713";
                case "sheet_header_footer":
                    { string[] hf = v1.Split(new char[] { ':' }, 3);
                        // THE VALUE IS SPLIT INTO AT MOST THREE PARTS ON ':', SO THE TEXT PART MAY
                        // ITSELF CONTAIN ':'. EXAMPLE: "header:center:Page 1" GIVES
                        // Upper1("header"), "center" AND 'Page 1'. FEWER THAN THREE PARTS FALLS
                        // BACK TO QUOTING THE WHOLE VALUE.
                        return hf.Length == 3 ? ((QuestionGuide.Upper1(hf[0]) + " \u0915\u0947 " + hf[1] + " \u092d\u093e\u0917 \u092e\u0947\u0902 '" + hf[2] + "'")) : "Header/Footer \u092e\u0947\u0902 '" + v1 + "'"; }
                case "autofilter_added": return "Filter \u091a\u093e\u0932\u0942";
                case "filter_applied": return "Filter \u0932\u0917\u093e\u0915\u0930 data \u091b\u093e\u0901\u091f\u0928\u093e";
                case "chart_added": return "\u0915\u094b\u0908 \u092d\u0940 Chart";
                case "chart_type": return QuestionGuide.Name(QuestionGuide.CHART, k, v1) + " chart";
                case "chart_title_set": return "Chart Title '" + v1 + "'";
                case "chart_legend": return "Legend '" + (k == "none" ? "None" : QuestionGuide.Upper1(k)) + "'";
                case "chart_data_labels": return "Chart \u092a\u0930 Data Labels";
                case "chart_axis_title": return "Axis Title (" + (k == "category" ? "Horizontal" : k == "value" ? "Vertical" : "\u0926\u094b\u0928\u094b\u0902") + ")";
                case "chart_moved_sheet": return "Chart \u0928\u0908 sheet \u092a\u0930";
                // ONLY THE NAME BEFORE THE FIRST '=' IS SHOWN. EXAMPLE: "Total=B2:B9" SHOWS
                // 'Total'.
                case "named_range_added": return "Named Range '" + v1.Split('=')[0] + "'";
                case "table_format_added": return "Format as Table" + (v1 == "" ? "" : (" ('Table Style " + v1 + "')"));
                case "table_total_row": return "Table \u092e\u0947\u0902 Total Row";
                case "pivot_added": return "PivotTable";
                case "subtotal_added": return "Subtotal";
                case "sort_applied": return "Sort";
                case "data_validation_added": return "Data Validation";
                case "sheet_protected": return "Protect Sheet";
                case "workbook_protected": return "Protect Workbook";
                case "row_height": return "Row " + r + " \u0915\u0940 Height " + v1;
                case "column_width": return "Column " + r + " \u0915\u0940 Width " + v1;
                case "row_hidden": return "Row " + r + " Hide";
                case "column_hidden": return "Column " + r + " Hide";
                case "row_autofit": return "Row " + r + " \u092a\u0930 AutoFit";
                case "column_autofit": return "Column " + r + " \u092a\u0930 AutoFit";
                default: return "\u092a\u094d\u0930\u0936\u094d\u0928 \u092e\u0947\u0902 \u092c\u0924\u093e\u0908 \u0917\u0908 formatting";
            }
        }

        private static string ExcelBorderName(string vk)
        {
            switch (vk)
            {
                case "all": return "All Borders";
                case "outside": return "Outside Borders";
                case "thick_box": return "Thick Box / Thick Outside Borders";
                case "bottom": return "Bottom Border";
                case "top": return "Top Border";
                case "left": return "Left Border";
                case "right": return "Right Border";
                case "none": return "No Border";
                case "bottom_double": return "Bottom Double Border";
                case "thick_bottom": return "Thick Bottom Border";
                case "top_bottom": return "Top and Bottom Border";
                case "top_thick_bottom": return "Top and Thick Bottom Border";
                case "top_double_bottom": return "Top and Double Bottom Border";
            }
            return vk;
        }

        /// <summary>
        /// THE RAW VALUE IS CHECKED BEFORE THE KEY, SO THE SYMBOL FORMS "%", "0.00" AND THE RUPEE
        /// SIGN MATCH AS TYPED. "comma" IS THEN TESTED ON THE KEY. EVERYTHING ELSE IS PASSED TO
        /// QuestionGuide.NFMT.
        /// </summary>
        private static string ExcelNfWant(string v)
        {
            string k = GradeKit.Key(v);
            if (v == "%") return "Percentage";
            if (v == "0.00") return "Number (2 decimal)";
            if (v == "\u20b9") return "Currency (\u20b9)";
            if (k == "comma") return "Comma Style";
            return QuestionGuide.Name(QuestionGuide.NFMT, k, v);
        }

        private static string ExcelHName(string vk)
        {
            switch (vk)
            {
                case "center": return "Center";
                case "right": return "Right";
                case "left": return "Left";
                case "center_selection": return "Center Across Selection";
                case "justify": return "Justify";
                case "fill": return "Fill";
                case "distributed": return "Distributed";
            }
            return "General";
        }

        private static string ExcelOrientWant(string vk, string v)
        {
            // KEYS ARE TESTED FIRST, THEN THE RAW VALUE FOR THE 45 AND -45 ANGLES. ANY OTHER VALUE
            // IS SHOWN AS A DEGREE FIGURE. EXAMPLE: "30" GIVES "30°".
            if (vk == "vertical") return "Vertical Text";
            if (vk == "90" || vk == "up") return "Rotate Text Up";
            if (vk == "_90" || vk == "down") return "Rotate Text Down";
            if (v == "45") return "Angle Counterclockwise";
            if (v == "-45") return "Angle Clockwise";
            return v + "\u00b0";
        }

        private static string CfWant(string v)
        {
            // A RULE IS WRITTEN TYPE:A:B, AND MISSING PARTS BECOME "". EXAMPLE: "between:10:20"
            // GIVES "Between 10" + A JOINING WORD + "20". Split ALWAYS RETURNS AT LEAST ONE
            // ELEMENT, SO bits[0] IS SAFE EVEN FOR AN EMPTY VALUE.
            string[] bits = (v ?? "").Split(':');
            string t = GradeKit.Key(bits[0]);
            string a = bits.Length > 1 ? bits[1] : "";
            string b = bits.Length > 2 ? bits[2] : "";
            switch (t)
            {
                case "greater": return "Greater Than " + a;
                case "less": return "Less Than " + a;
                case "between": return "Between " + a + " \u0914\u0930 " + b;
                case "equal": return "Equal To " + a;
                case "text": return "Text that Contains '" + a + "'";
                case "duplicate": return "Duplicate Values";
                case "unique": return "Unique Values";
                case "above_average": return "Above Average";
                case "below_average": return "Below Average";
                case "top": return "Top " + a;
                case "bottom": return "Bottom " + a;
                case "data_bar": return "Data Bars";
                case "color_scale_2": case "color_scale_3": case "color_scale": return "Color Scale";
                case "icon_set": return "Icon Set";
            }
            // AN UNKNOWN RULE TYPE IS SHOWN AS THE ORIGINAL VALUE STRING, NOT AS A GENERIC PHRASE.
            return v;
        }

        // ---------------- WHAT WAS OBSERVED ----------------
        public static string Got(CheckOutcome o, bool excel)
        {
            // A NULL OUTCOME OR SPEC GIVES "". A PASSED CHECK GIVES A FIXED SHORT TEXT. ONLY A
            // FAILED CHECK WITH A SPEC REACHES THE NOTE PARSING.
            if (o == null || o.Spec == null) return "";
            if (o.Ok) return "\u0938\u0939\u0940";
            string n = o.Note ?? "";
            // A NOTE CONTAINING "ERROR " SHORT-CIRCUITS TO A FIXED MESSAGE NAMING EXCEL OR WORD,
            // BEFORE ANY TYPE-SPECIFIC PARSING. NONE OF THE PARSERS BELOW EVER SEE SUCH NOTES.
            if (n.Contains("ERROR "))
                return "\u091c\u093e\u0901\u091a \u0915\u0947 \u0938\u092e\u092f " + (excel ? "Excel" : "Word") + " \u0928\u0947 \u091c\u0935\u093e\u092c \u0928\u0939\u0940\u0902 \u0926\u093f\u092f\u093e (\u0936\u093e\u092f\u0926 \u0915\u094b\u0908 dialog \u0916\u0941\u0932\u093e \u0925\u093e)";
            // THE WORD AND EXCEL PARSERS RETURN NULL WHEN THE NOTE HOLDS NOTHING THEY CAN EXPLAIN.
            string expl = excel ? GotExcel(o.Spec, n) : GotWord(o.Spec, n);
            // A NULL OR EMPTY EXPLANATION IS REPLACED WITH ONE FIXED FALLBACK, SO A FAILED CHECK
            // NEVER GETS A BLANK 'GOT' LINE.
            return string.IsNullOrEmpty(expl) ? "\u092f\u0939 formatting document \u092e\u0947\u0902 \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940" : expl;
        }

        private static string ToggleGot(string n, string prop)
        {
            // BOTH DOCUMENT TYPES SHARE THIS HELPER, SO TOGGLE HOLDS BOTH "StrikeThrough" (THE
            // WORD CALLER) AND "Strikethrough" (THE EXCEL CALLER). A PROPERTY MISSING FROM TOGGLE
            // IS SHOWN BY ITS RAW NAME.
            string val = Val(n, prop);
            string nm = TOGGLE.ContainsKey(prop) ? TOGGLE[prop] : prop;
            if (val == null) return nm + " \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
            // A MISSING KEY, A BLANK VALUE OR 9999999, AND "0" OR "False" EACH GET THEIR OWN
            // MESSAGE. BLANK AND 9999999 SHARE ONE MESSAGE THAT DIFFERS FROM THE NOT-APPLIED ONE.
            if (val == "9999999" || val == "") return nm + " \u0938\u093f\u0930\u094d\u092b \u0915\u0941\u091b \u0939\u093f\u0938\u094d\u0938\u0947 \u092a\u0930 \u0932\u0917\u093e, \u092a\u0942\u0930\u0947 \u092a\u0930 \u0928\u0939\u0940\u0902";
            if (val == "0" || val.Equals("False", StringComparison.OrdinalIgnoreCase)) return nm + " \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
            // ANY OTHER VALUE, SUCH AS "True" OR "-1", RETURNS NULL. Got THEN SHOWS ITS GENERIC
            // FALLBACK, BECAUSE THE TOGGLE ITSELF LOOKS SET AND THE NOTE SAYS NOTHING MORE.
            return null;
        }

        private static string GotWord(QuestionSpec s, string n)
        {
            string ct = (s.check_type ?? "").Trim();
            string v1 = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v1);
            string phrase = (s.phrase ?? "").Trim();
            // THESE FIELDS ARE NORMALIZED THE SAME WAY AS IN WantWord, SO THE WANTED AND FOUND
            // LINES NAME THE SAME PARAGRAPH AND PHRASE.
            int pn = s.para_no > 0 ? s.para_no : 1;

            // PHRASE-LEVEL CHECKS: SAY WHEN THE PHRASE WAS NOT FOUND AT ALL
            // OR WHEN THE FORMATTING WENT ON THE WHOLE PARAGRAPH INSTEAD
            if (phrase != "" && ct.EndsWith("_phrase"))
            {
                // "occurrences=0" COUNTS AS 'PHRASE NOT FOUND' ONLY IF NO "occurrence #" ENTRY
                // EXISTS. WHEN PER-OCCURRENCE DETAIL IS PRESENT, THE TYPE-SPECIFIC BRANCH EXPLAINS
                // THE FAILURE INSTEAD.
                if (n.Contains("occurrences=0") && !n.Contains("occurrence #"))
                    return "\u092a\u0948\u0930\u093e " + pn + " \u092e\u0947\u0902 '" + phrase + "' text \u0939\u0940 \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e — \u0936\u093e\u092f\u0926 text \u092c\u0926\u0932 \u0917\u092f\u093e / \u092e\u093f\u091f \u0917\u092f\u093e, \u092f\u093e \u092a\u0948\u0930\u093e \u0915\u093e \u0915\u094d\u0930\u092e \u092c\u0926\u0932 \u0917\u092f\u093e";
                // THE CHECK WRITES THIS FIXED MARKER TEXT INTO THE NOTE. IT IS MATCHED LITERALLY,
                // SO CHANGING THE WORDING ON EITHER SIDE BREAKS THIS MESSAGE.
                if (n.Contains("poore paragraph par laga hai"))
                    return "\u092f\u0939 formatting \u092a\u0942\u0930\u0947 \u092a\u0948\u0930\u093e " + pn + " \u092a\u0930 \u0932\u0917\u093e \u0926\u0940, \u091c\u092c\u0915\u093f \u0938\u093f\u0930\u094d\u092b '" + phrase + "' \u092a\u0930 \u0932\u0917\u093e\u0928\u0940 \u0925\u0940";
            }

            string val;
            switch (ct)
            {
                case "bold_para": case "bold_phrase": return ToggleGot(n, "Bold");
                case "italic_para": case "italic_phrase": return ToggleGot(n, "Italic");
                case "strike_para": case "strike_phrase": return ToggleGot(n, "StrikeThrough");
                case "double_strike_para": case "double_strike_phrase": return ToggleGot(n, "DoubleStrikeThrough");
                case "subscript_phrase": return ToggleGot(n, "Subscript");
                case "superscript_phrase": return ToggleGot(n, "Superscript");
                case "all_caps_phrase": return ToggleGot(n, "AllCaps");
                case "small_caps_phrase": return ToggleGot(n, "SmallCaps");
                case "emboss_phrase": return ToggleGot(n, "Emboss");
                case "engrave_phrase": return ToggleGot(n, "Engrave");
                case "hidden_phrase": return ToggleGot(n, "Hidden");
                case "underline_para": case "underline_phrase": case "underline_style_para": case "underline_style_phrase":
                    {
                        // A MISSING underline VALUE BECOMES -1, WHICH IS NOT A KEY IN WUL, SO THE
                        // CASE RETURNS NULL. 9999999 AND 0 ARE HANDLED BEFORE THE MAP, SO WUL'S
                        // OWN 0 ENTRY IS NEVER REACHED FROM HERE.
                        int u = (int)Num(Val(n, "underline"), -1);
                        if (u == 9999999) return "Underline \u0938\u093f\u0930\u094d\u092b \u0915\u0941\u091b \u0939\u093f\u0938\u094d\u0938\u0947 \u092a\u0930 \u0932\u0917\u093e";
                        string un;
                        if (u == 0) return "Underline \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                        // A KNOWN CODE IS NAMED. EXAMPLE: underline=3 GIVES 'Double'. AN UNKNOWN
                        // CODE SUCH AS 5 IS NOT IN WUL AND FALLS TO NULL.
                        if (WUL.TryGetValue(u, out un)) return "'" + un + "' Underline \u0932\u0917\u093e\u092f\u093e";
                        return null;
                    }
                case "underline_color_phrase":
                    { string uc = ClrAfter(n, "underlineColor"); if (uc != null) return "Underline \u0915\u093e \u0930\u0902\u0917 " + uc + " \u0930\u0939\u093e"; return "Underline \u0939\u0940 \u0928\u0939\u0940\u0902 \u0932\u0917\u093e, \u0907\u0938\u0932\u093f\u090f \u0909\u0938\u0915\u093e \u0930\u0902\u0917 \u092d\u0940 \u0928\u0939\u0940\u0902 \u092c\u0926\u0932\u093e"; }
                case "color_phrase": case "color_para":
                    { string c = ClrAfter(n, "color"); if (c == null) return null;
                        return c.StartsWith("Automatic") ? "Font Color \u0928\u0939\u0940\u0902 \u092c\u0926\u0932\u093e (Automatic / \u0915\u093e\u0932\u093e \u0939\u0940 \u0930\u0939\u093e)" : ("Font Color " + c + " \u0932\u0917\u093e\u092f\u093e"); }
                case "highlight_phrase": case "highlight_para":
                    { int h = (int)Num(Val(n, "highlight"), -1);
                        if (h == 9999999) return "Highlight \u0938\u093f\u0930\u094d\u092b \u0915\u0941\u091b \u0939\u093f\u0938\u094d\u0938\u0947 \u092a\u0930 \u0932\u0917\u093e";
                        if (h == 0) return "Highlight \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                        string hn; if (WHL.TryGetValue(h, out hn)) return "'" + hn + "' Highlight \u0932\u0917\u093e\u092f\u093e"; return null; }
                case "font_size_para": case "font_size_phrase":
                    {
                        val = Val(n, "size"); if (val == null) return null;
                        double sz = Num(val, double.NaN);
                        // NaN (NO PARSABLE SIZE) AND ANY SIZE ABOVE 1000, SUCH AS 9999999, GET THE
                        // SAME MIXED-SIZE MESSAGE. ONLY A PLAIN NUMBER IS REPORTED AS A SIZE.
                        if (double.IsNaN(sz) || sz > 1000) return "\u092a\u0942\u0930\u0947 text \u0915\u093e Font Size \u090f\u0915 \u091c\u0948\u0938\u093e \u0928\u0939\u0940\u0902 (\u0915\u0941\u091b \u0939\u093f\u0938\u094d\u0938\u093e \u091b\u0942\u091f \u0917\u092f\u093e)";
                        return "Font Size " + Fmt(sz) + " \u0930\u0939\u093e";
                    }
                case "font_name_para": case "font_name_phrase":
                    { Match m = Regex.Match(n, @"font=([^/|]*)/"); if (!m.Success) return null; string f = m.Groups[1].Value.Trim();
                        if (f == "") return "\u092a\u0942\u0930\u0947 text \u0915\u093e Font \u090f\u0915 \u091c\u0948\u0938\u093e \u0928\u0939\u0940\u0902 (\u0915\u0941\u091b \u0939\u093f\u0938\u094d\u0938\u093e \u091b\u0942\u091f \u0917\u092f\u093e)";
                        return "Font '" + f + "' \u0930\u0939\u093e"; }
                case "shadow_phrase":
                    { string kind = Val(n, "kind"), dir = Val(n, "dir");
                        // AN EMPTY OR MISSING kind MEANS NO SHADOW. OTHERWISE THE KIND AND ANY
                        // dir, WITH UNDERSCORES TURNED INTO SPACES, ARE REPORTED WITH A NOTE THAT
                        // THE KIND OR DIRECTION DIFFERS.
                        if (string.IsNullOrEmpty(kind)) return "Shadow \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                        return QuestionGuide.Upper1(kind) + " Shadow \u0932\u0917\u093e\u092f\u093e" + (string.IsNullOrEmpty(dir) ? "" : (" (\u0926\u093f\u0936\u093e: " + dir.Replace('_', ' ') + ")")) + " \u2014 \u0926\u093f\u0936\u093e/\u092a\u094d\u0930\u0915\u093e\u0930 \u0905\u0932\u0917 \u0939\u0948"; }
                case "outline_phrase":
                    { bool legacy = (Val(n, "legacy") ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                        bool line = (Val(n, "line") ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                        string oc = ClrAfter(n, "color");
                        // AN OUTLINE COUNTS AS PRESENT IF legacy OR line IS "True", OR IF THE NOTE
                        // HOLDS AN "xml(w=" FRAGMENT. ONLY WHEN ALL THREE ARE ABSENT IS THE
                        // NO-OUTLINE MESSAGE USED.
                        if (!legacy && !line && !n.Contains("xml(w="))
                            return "Text Outline \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908";
                        return oc == null ? "Outline \u0932\u0917\u093e\u0908 \u092a\u0930 \u0930\u0902\u0917 \u0905\u0932\u0917 \u0939\u0948" : ("Outline \u0915\u093e \u0930\u0902\u0917 " + oc + " \u0930\u0939\u093e"); }
                case "glow_phrase":
                    { double r = Num(Val(n, "radius"), 0);
                        // A RADIUS OF 0.05 OR LESS, OR ABOVE 1000, COUNTS AS NO GLOW. A MISSING
                        // RADIUS DEFAULTS TO 0, SO IT LANDS HERE TOO. EXAMPLE: radius=5 WITH
                        // color=#FF0000 GIVES "5 pt Glow" PLUS THE COLOUR NAME.
                        if (!(r > 0.05) || r > 1000) return "Glow \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                        string gc = ClrAfter(n, "color"); return Fmt(r) + " pt Glow \u0932\u0917\u093e\u092f\u093e" + (gc != null ? (", \u0930\u0902\u0917 " + gc) : ""); }
                case "reflection_phrase":
                    { int ri = (int)Num(Val(n, "type"), 0);
                        // TYPE CODES 1 TO 9 INDEX THE NAME ARRAY BELOW, WHOSE SLOT 0 IS AN UNUSED
                        // "". CODES 10 TO 50 ARE REPORTED AS SOME OTHER REFLECTION. ZERO, NEGATIVE
                        // AND ABOVE 50 MEAN NONE.
                        if (ri <= 0 || ri > 50) return "Reflection \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                        string[] rn = { "", "Tight Reflection, touching", "Half Reflection, touching", "Full Reflection, touching",
                            "Tight Reflection, 4 pt offset", "Half Reflection, 4 pt offset", "Full Reflection, 4 pt offset",
                            "Tight Reflection, 8 pt offset", "Half Reflection, 8 pt offset", "Full Reflection, 8 pt offset" };
                        return "'" + (ri < rn.Length ? rn[ri] : "\u0926\u0942\u0938\u0930\u093e") + "' Reflection \u0932\u0917\u093e\u092f\u093e"; }
                case "gradient_phrase": return "Gradient \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                case "char_spacing_phrase":
                    { double sp = Num(Val(n, "spacing"), double.NaN); if (double.IsNaN(sp) || sp > 1000) return null;
                        // A SIZE UNDER 0.05 PT COUNTS AS NORMAL SPACING. OTHERWISE THE SIGN
                        // CHOOSES THE WORD AND THE SIZE IS SHOWN. EXAMPLE: spacing=-1.5 GIVES
                        // "'Condensed 1.5 pt'".
                        if (Math.Abs(sp) < 0.05) return "Character Spacing 'Normal' \u0939\u0940 \u0930\u0939\u0940";
                        return "Character Spacing '" + (sp > 0 ? "Expanded" : "Condensed") + " " + Fmt(Math.Abs(sp)) + " pt' \u0930\u0939\u0940"; }
                case "char_position_phrase":
                    { double po = Num(Val(n, "position"), double.NaN); if (double.IsNaN(po) || po > 1000) return null;
                        if (Math.Abs(po) < 0.05) return "Position 'Normal' \u0939\u0940 \u0930\u0939\u0940";
                        return "Position '" + (po > 0 ? "Raised" : "Lowered") + " " + Fmt(Math.Abs(po)) + " pt' \u0930\u0939\u0940"; }
                case "text_scale_phrase":
                    { val = Val(n, "scale"); if (val != null) return "Scale " + val + "% \u0930\u0939\u093e"; return null; }
                case "kerning_phrase": return "Kerning \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908";
                case "case_para": case "case_phrase":
                    return "text \u0915\u093e case '" + QuestionGuide.Name(QuestionGuide.CASEN, k, v1) + "' \u091c\u0948\u0938\u093e \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e (\u0915\u0941\u091b \u0905\u0915\u094d\u0937\u0930 \u0905\u0932\u0917 \u0939\u0948\u0902)";
                case "clear_formatting_para": return "\u092a\u0948\u0930\u093e \u092a\u0930 \u0905\u092d\u0940 \u092d\u0940 Bold / Italic / Underline \u091c\u0948\u0938\u0940 formatting \u092c\u091a\u0940 \u0925\u0940";
                case "align_para":
                    { int a = (int)Num(Val(n, "alignment"), -1);
                        // CODES 3, 5, 7 AND 8 ARE ALL REPORTED AS Justify. ANY CODE NOT LISTED,
                        // AND A MISSING VALUE (-1), GIVE NULL.
                        string an = a == 0 ? "Left" : a == 1 ? "Center" : a == 2 ? "Right" : (a == 3 || a == 5 || a == 7 || a == 8) ? "Justify" : a == 4 ? "Distributed" : null;
                        return an == null ? null : ("Alignment '" + an + "' \u0930\u0939\u093e"); }
                case "line_spacing_para": case "para_spacing_multiple":
                    { int rule = (int)Num(Val(n, "lineRule"), -1); double ls = Num(Val(n, "lineSpacing"), double.NaN);
                        // PARAGRAPH LINE-SPACING CHECKS WRITE lineRule AND lineSpacing. THE EXACT
                        // AND AT-LEAST CHECKS BELOW WRITE rule AND ls. BOTH PAIRS FEED THE SAME
                        // LineSpacingGot.
                        return LineSpacingGot(rule, ls); }
                case "line_spacing_exact_para": case "line_spacing_atleast_para":
                    { int rule = (int)Num(Val(n, "rule"), -1); double ls = Num(Val(n, "ls"), double.NaN);
                        return LineSpacingGot(rule, ls); }
                case "space_after_para": case "space_before_para":
                    { string key = ct == "space_after_para" ? "SpaceAfter" : "SpaceBefore"; double sp = Num(Val(n, key), double.NaN);
                        // THE KEY NAME FOLLOWS ct, SO ONE BRANCH SERVES BOTH SPACE AFTER AND SPACE
                        // BEFORE. A MISSING VALUE GIVES NULL.
                        if (!double.IsNaN(sp)) return "Spacing " + (ct == "space_after_para" ? "After" : "Before") + " " + Fmt(sp) + " pt \u0930\u0939\u0940";
                        return null; }
                case "no_space_between_para": return "Spacing Before / After \u0926\u094b\u0928\u094b\u0902 0 \u0928\u0939\u0940\u0902 \u0925\u0947";
                case "first_line_indent_para": case "hanging_indent_para":
                    { double fli = Num(Val(n, "FirstLineIndent"), double.NaN); if (double.IsNaN(fli)) return null;
                        // ONE FIGURE CARRIES BOTH INDENT KINDS: POSITIVE MEANS FIRST LINE AND
                        // NEGATIVE MEANS HANGING. LESS THAN 1 PT EITHER WAY COUNTS AS NONE.
                        // EXAMPLE: FirstLineIndent=-36 GIVES "Hanging Indent 0.5\"".
                        if (Math.Abs(fli) < 1) return "\u0915\u094b\u0908 First Line / Hanging Indent \u0928\u0939\u0940\u0902 \u0925\u093e";
                        return (fli > 0 ? "First Line Indent " : "Hanging Indent ") + InchPts(Math.Abs(fli)) + " \u0925\u093e"; }
                case "left_indent_para": case "right_indent_para":
                    { string key2 = ct == "left_indent_para" ? "LeftIndent" : "RightIndent"; double ind = Num(Val(n, key2), double.NaN);
                        if (!double.IsNaN(ind)) return (ct == "left_indent_para" ? "Left" : "Right") + " Indent " + InchPts(ind) + " \u0925\u093e";
                        return null; }
                case "bullet_para":
                    { int lt = (int)Num(Val(n, "listType"), -1);
                        // listType 0 MEANS NO LIST.
                        if (lt == 0) return "Bullet \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                        // CODES 3 AND 4 ARE REPORTED AS NUMBERING WHERE A BULLET WAS WANTED.
                        if (lt == 3 || lt == 4) return "Bullet \u0915\u0940 \u091c\u0917\u0939 Numbering \u0932\u0917\u093e \u0926\u0940";
                        // THE 'DIFFERENT BULLET' MESSAGE IS GIVEN ONLY WHEN THE NOTE ACTUALLY
                        // SHOWS A BULLET CHARACTER AS "bullet=U+". WITHOUT ONE THE CASE RETURNS
                        // NULL.
                        if (!n.Contains("bullet=U+")) return null;
                        return "\u0926\u0942\u0938\u0930\u093e Bullet \u0932\u0917\u093e\u092f\u093e"; }
                case "number_list_para":
                    { int lt = (int)Num(Val(n, "listType"), -1);
                        // THE MIRROR OF THE BULLET CASE: 0 MEANS NO LIST.
                        if (lt == 0) return "Numbering \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908";
                        // CODES 2 AND 6 ARE REPORTED AS BULLETS WHERE NUMBERING WAS WANTED.
                        if (lt == 2 || lt == 6) return "Numbering \u0915\u0940 \u091c\u0917\u0939 Bullet \u0932\u0917\u093e \u0926\u093f\u092f\u093e";
                        // OTHERWISE THE QUOTED listString SHOWS WHICH NUMBERING WAS USED. WITHOUT
                        // IT THE CASE RETURNS NULL.
                        string fmt = Quoted(n, "listString"); if (fmt == null) return null;
                        return "'" + fmt + "' \u0935\u093e\u0932\u0940 \u0926\u0942\u0938\u0930\u0940 Numbering \u0932\u0917\u093e\u0908"; }
                case "multilevel_list_para": return "Multilevel List \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908";
                case "border_para":
                    { Match m = Regex.Match(n, @"borders T(\w+) L(\w+) B(\w+) R(\w+) shadow=(\w+)"); if (!m.Success) return null;
                        // THE REGEX READS THE SIDES IN T, L, B, R ORDER AND PASSES THEM TO
                        // SidesGot IN THAT SAME ORDER. EXAMPLE: "borders TTrue LFalse BTrue RFalse
                        // shadow=False" REPORTS ONLY TOP AND BOTTOM.
                        return SidesGot(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value, m.Groups[5].Value, "\u092a\u0948\u0930\u093e \u092a\u0930"); }
                case "para_border_style": case "page_border_style":
                    // "styledSides=0" IN THE NOTE MEANS NO BORDER WAS FOUND. ANY OTHER FAILURE OF
                    // THIS CHECK IS REPORTED AS A DIFFERENT LINE STYLE.
                    if (n.Contains("styledSides=0")) return "border \u0939\u0940 \u0928\u0939\u0940\u0902 \u0932\u0917\u093e";
                    return "border \u0915\u0940 line style \u0905\u0932\u0917 \u0930\u0939\u0940";
                case "para_border_width":
                    { Match m = Regex.Match(n, @"width=(\d+)"); if (!m.Success) return "border \u0928\u0939\u0940\u0902 \u0932\u0917\u093e \u092f\u093e width \u0905\u0932\u0917 \u0930\u0939\u0940";
                        // THE RAW WIDTH IS DIVIDED BY 8 TO GET POINTS. EXAMPLE: width=12 GIVES 1.5
                        // PT. A NOTE WITHOUT A WIDTH GETS A COMBINED 'NO BORDER OR DIFFERENT
                        // WIDTH' MESSAGE.
                        return "border \u0915\u0940 width " + Fmt(Num(m.Groups[1].Value, 0) / 8.0) + " pt \u0930\u0939\u0940"; }
                case "para_border_color": case "page_border_color":
                    { string c = ClrAfter(n, "color"); return c == null ? "border \u0928\u0939\u0940\u0902 \u0932\u0917\u093e \u092f\u093e \u0930\u0902\u0917 \u0905\u0932\u0917 \u0930\u0939\u093e" : ("border \u0915\u093e \u0930\u0902\u0917 " + c + " \u0930\u0939\u093e"); }
                case "shading_para":
                    {
                        // THE THREE SHADING SOURCES ARE CAPTURED IN A FIXED ORDER. THE FIRST TWO
                        // GROUPS ARE LAZY AND STOP AT THE NEXT LABEL. THE LAST STOPS AT '|'.
                        Match m2 = Regex.Match(n, @"paraShading=(.*?) textShading=(.*?) rangeShading=([^|]*)"); if (!m2.Success) return null;
                        // PARAGRAPH, THEN TEXT, THEN RANGE SHADING ARE TRIED IN THAT ORDER, AND
                        // THE FIRST REAL COLOUR IS REPORTED. A NULL OR "Automatic" RESULT IS
                        // SKIPPED. IF ALL THREE ARE SKIPPED, NO SHADING IS REPORTED.
                        for (int i2 = 1; i2 <= 3; i2++)
                        {
                            string c = ClrName(m2.Groups[i2].Value);
                            if (c != null && !c.StartsWith("Automatic")) return "Shading " + c + " \u0932\u0917\u093e\u0908";
                        }
                        return "Shading \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908"; }
                case "heading_para": case "style_para":
                    { string have = Quoted(n, "style"); if (have != null) return "Style '" + have + "' \u0930\u0939\u093e"; return null; }
                case "paras_sorted": return "\u092a\u0948\u0930\u093e \u0915\u094d\u0930\u092e (A\u2192Z) \u092e\u0947\u0902 \u0928\u0939\u0940\u0902 \u0925\u0947";
                case "tab_stop_para":
                    // "tabs=0" MEANS NO TAB STOP. ANY OTHER FAILURE MEANS A STOP EXISTS BUT ITS
                    // POSITION, ALIGNMENT OR LEADER DIFFERS.
                    return n.Contains("tabs=0") ? "\u0915\u094b\u0908 Tab Stop \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e" : "Tab Stop \u0932\u0917\u093e\u092f\u093e \u092a\u0930 position / alignment / leader \u0905\u0932\u0917 \u0939\u0948";
                case "drop_cap_para": return "Drop Cap \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                case "keep_with_next_para": return "'Keep with next' \u0915\u093e \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "keep_lines_together_para": return "'Keep lines together' \u0915\u093e \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "page_break_before_para": return "'Page break before' \u0915\u093e \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "widow_control_para": return "'Widow/Orphan control' \u0915\u093e \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "replace_word":
                    return "\u092a\u0948\u0930\u093e \u092e\u0947\u0902 '" + phrase + "' \u0905\u092d\u0940 \u092d\u0940 \u0939\u0948 \u092f\u093e '" + v1 + "' \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "para_contains":
                    return "\u092a\u0948\u0930\u093e " + pn + " \u092e\u0947\u0902 '" + v1 + "' \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e (spelling, space \u0914\u0930 full stop \u091c\u093e\u0901\u091a\u0947\u0902)";
                case "line_break_added": return "Line Break (Shift+Enter) \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e — \u0936\u093e\u092f\u0926 Enter \u0926\u092c\u093e\u0915\u0930 \u0928\u092f\u093e \u092a\u0948\u0930\u093e \u092c\u0928\u093e \u0926\u093f\u092f\u093e";
                case "symbol_inserted": return "document \u092e\u0947\u0902 '" + v1 + "' \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "word_count_min": case "para_count_min": return "text \u0915\u092e \u0939\u0948";
                case "page_orientation":
                    { int pof = (int)Num(Val(n, "orientation"), -1);
                        // ORIENTATION 1 IS LANDSCAPE AND 0 IS PORTRAIT. ANY OTHER VALUE, INCLUDING
                        // A MISSING ONE, GIVES NULL.
                        return pof == 1 ? "Orientation 'Landscape' \u0930\u0939\u093e" : (pof == 0 ? "Orientation 'Portrait' \u0939\u0940 \u0930\u0939\u093e" : null); }
                case "page_margin":
                    { Match m = Regex.Match(n, @"margins T([\d.]+) B([\d.]+) L([\d.]+) R([\d.]+)"); if (!m.Success) return null;
                        // THE FOUR MARGINS ARE READ AS POINTS IN TOP, BOTTOM, LEFT, RIGHT ORDER
                        // AND SHOWN IN INCHES. EXAMPLE: T72 GIVES 1".
                        return "Margins: Top " + InchPts(Num(m.Groups[1].Value, 0)) + ", Bottom " + InchPts(Num(m.Groups[2].Value, 0)) + ", Left " + InchPts(Num(m.Groups[3].Value, 0)) + ", Right " + InchPts(Num(m.Groups[4].Value, 0)) + " \u0925\u0947"; }
                case "margin_top": case "margin_bottom": case "margin_left": case "margin_right":
                    {
                        // THE FOUR SINGLE-MARGIN CHECKS ALL WRITE THE SAME margin KEY, SO ONE
                        // BRANCH SERVES THEM ALL.
                        double mv = Num(Val(n, "margin"), double.NaN);
                        return double.IsNaN(mv) ? null : ("margin " + InchPts(mv) + " \u0930\u0939\u093e");
                    }
                case "page_size":
                    { Match m = Regex.Match(n, @"page ([\d.]+) x ([\d.]+)"); if (!m.Success) return null;
                        return "Paper Size '" + PaperName(Num(m.Groups[1].Value, 0), Num(m.Groups[2].Value, 0)) + "' \u0930\u0939\u093e"; }
                case "page_columns":
                    {
                        string cols = Val(n, "columns");
                        // A COUNT OF "1" SAYS THE DOCUMENT STAYED IN ONE COLUMN. ANY OTHER COUNT
                        // IS SHOWN WITH A NOTE THAT IT, OR THE WIDTH, DIFFERS.
                        if (cols != null) return cols == "1" ? "document \u090f\u0915 \u0939\u0940 column \u092e\u0947\u0902 \u0930\u0939\u093e" : (cols + " columns \u092c\u0928\u0947 (\u092f\u093e \u091a\u094c\u0921\u093c\u093e\u0908 \u0905\u0932\u0917 \u0939\u0948)");
                        return null;
                    }
                case "column_line_between": return "columns \u0915\u0947 \u092c\u0940\u091a Line \u0928\u0939\u0940\u0902 \u0925\u0940";
                case "page_vertical_align":
                    { int va = (int)Num(Val(n, "valign"), -1);
                        // CODES 0 TO 3 MAP TO TOP, CENTER, JUSTIFIED AND BOTTOM. ANY OTHER VALUE
                        // GIVES NULL.
                        string vn = va == 1 ? "Center" : va == 2 ? "Justified" : va == 3 ? "Bottom" : va == 0 ? "Top" : null;
                        return vn == null ? null : ("Vertical Alignment '" + vn + "' \u0930\u0939\u093e"); }
                case "page_color":
                    {
                        Match m = Regex.Match(n, @"candidates=\[([^\]]*)\]");
                        // ONLY THE FIRST ';'-SEPARATED ENTRY INSIDE candidates=[...] IS CHECKED. A
                        // MISSING LIST, OR A FIRST ENTRY THAT ClrName CANNOT NAME, IS REPORTED AS
                        // NO PAGE COLOUR.
                        string first = m.Success ? m.Groups[1].Value.Split(';')[0].Trim() : "";
                        string pc = first == "" ? null : ClrName(first);
                        return pc == null ? "Page Color \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e" : ("Page Color " + pc + " \u0932\u0917\u093e\u092f\u093e");
                    }
                case "page_border_added":
                    { Match m = Regex.Match(n, @"pageBorder T(\w+) L(\w+) B(\w+) R(\w+) shadow=(\w+) art=(\d+)"); if (!m.Success) return null;
                        // ANY art VALUE OTHER THAN "0" IS REPORTED AS AN ART BORDER, WITHOUT
                        // LOOKING AT THE SIDE FLAGS. ONLY LINE BORDERS GO ON TO SidesGot.
                        if (m.Groups[6].Value != "0") return "Art Page Border \u0932\u0917\u093e\u092f\u093e";
                        return SidesGot(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value, m.Groups[5].Value, "\u092a\u0947\u091c \u092a\u0930"); }
                case "watermark_added":
                    {
                        string t = Quoted(n, "text");
                        if (t == null) return "Watermark \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                        // A WATERMARK WITH BLANK text IS REPORTED AS A PICTURE OR OTHER WATERMARK.
                        // A NAMED ONE IS SHOWN WITH A NOTE THAT ITS TEXT OR LAYOUT DIFFERS.
                        return t.Trim() == "" ? "Picture / \u0926\u0942\u0938\u0930\u093e Watermark \u092e\u093f\u0932\u093e" : ("'" + t.Trim() + "' Watermark \u092e\u093f\u0932\u093e \u2014 text \u092f\u093e layout (Diagonal/Horizontal) \u0905\u0932\u0917 \u0939\u0948");
                    }
                case "header_contains":
                case "footer_contains":
                    {
                        // THE KEY CONTAINS A SPACE ("Headers text"). Quoted ESCAPES IT THROUGH
                        // Regex.Escape, SO IT IS MATCHED LITERALLY.
                        string hv = Quoted(n, ct == "header_contains" ? "Headers text" : "Footers text");
                        string wh = ct == "header_contains" ? "Header" : "Footer";
                        if (hv == null) return null;
                        return hv.Trim() != "" ? (wh + " \u092e\u0947\u0902 '" + hv.Trim() + "' \u0932\u093f\u0916\u093e \u0925\u093e (spelling \u091c\u093e\u0901\u091a\u0947\u0902)") : (wh + " \u0916\u093e\u0932\u0940 \u0925\u093e");
                    }
                case "header_different_first": return "'Different First Page' \u0915\u093e \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "header_odd_even": return "'Different Odd & Even Pages' \u0915\u093e \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "page_number_added":
                    {
                        // THE FIRST PAGE FIELD FOUND IN THE NOTE IS USED. A STORY NAME STARTING
                        // WITH "Header" (ANY CASE) MEANS THE TOP OF THE PAGE, AND ANY OTHER NAME
                        // MEANS THE BOTTOM.
                        Match m = Regex.Match(n, @"PAGE field in (\w+) align=(-?\d+)");
                        if (!m.Success) return "Page Number \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                        int al = (int)Num(m.Groups[2].Value, -1);
                        // ALIGN VALUES 0, 1 AND 2 PICK LEFT, CENTRE AND RIGHT. ANY OTHER VALUE
                        // LEAVES THAT PART EMPTY, AND THE LINE STILL SAYS THE POSITION DIFFERS.
                        string pl = "Page Number " + (m.Groups[1].Value.StartsWith("Header", StringComparison.OrdinalIgnoreCase) ? "\u090a\u092a\u0930 (Header)" : "\u0928\u0940\u091a\u0947 (Footer)") + " \u092e\u0947\u0902 " + (al == 0 ? "\u092c\u093e\u0908\u0902 \u0913\u0930" : al == 1 ? "\u092c\u0940\u091a \u092e\u0947\u0902" : al == 2 ? "\u0926\u093e\u0908\u0902 \u0913\u0930" : "");
                        return pl + " \u0932\u0917\u093e — \u091c\u0917\u0939 \u0905\u0932\u0917 \u0939\u0948";
                    }
                case "page_number_format":
                    { int sty = (int)Num(Val(n, "numberStyle"), -1);
                        // STYLE CODES 0 TO 4 MAP TO THE FIVE NUMBERING SERIES. ANYTHING ELSE, A
                        // MISSING VALUE INCLUDED, IS REPORTED AS 'NO PAGE NUMBER OR OTHER FORMAT'.
                        string fn = sty == 0 ? "1, 2, 3" : sty == 1 ? "I, II, III" : sty == 2 ? "i, ii, iii" : sty == 3 ? "A, B, C" : sty == 4 ? "a, b, c" : null;
                        return fn != null ? ("Page Number \u0915\u093e format '" + fn + "' \u0930\u0939\u093e") : "Page Number \u0928\u0939\u0940\u0902 \u0932\u0917\u093e \u092f\u093e format \u0905\u0932\u0917 \u0939\u0948"; }
                case "page_number_start":
                    {
                        string st = Val(n, "start"), rest0 = Val(n, "restart");
                        // restart=False IS CHECKED FIRST. NUMBERING THAT SIMPLY CONTINUES IS
                        // REPORTED AS SUCH, EVEN IF A start VALUE IS ALSO PRESENT.
                        if (rest0 != null && rest0.Equals("False", StringComparison.OrdinalIgnoreCase)) return "'Start at' \u0928\u0939\u0940\u0902 \u091a\u0941\u0928\u093e (Continue from previous \u0939\u0940 \u0930\u0939\u093e)";
                        return st != null ? ("Page Number " + st + " \u0938\u0947 \u0936\u0941\u0930\u0942 \u0925\u093e") : null;
                    }
                case "line_numbers_on":
                    { string lm = Val(n, "restartMode"); if (lm == null) return "Line Numbers \u091a\u093e\u0932\u0942 \u0928\u0939\u0940\u0902 \u0925\u0947";
                        // A MISSING restartMode MEANS LINE NUMBERS WERE OFF. CODES 0, 1 AND 2 GIVE
                        // THE THREE RESTART MODES.
                        int ln = (int)Num(lm, -1);
                        // THE CODE ORDER HERE (1 = EACH SECTION, 2 = EACH PAGE) DIFFERS FROM THE
                        // KEY ORDER IN WantWord'S line_numbers_on CASE, SO THE TWO MUST BE EDITED
                        // SEPARATELY.
                        return "'" + (ln == 0 ? "Continuous" : ln == 1 ? "Restart Each Section" : ln == 2 ? "Restart Each Page" : "\u0926\u0942\u0938\u0930\u0940") + "' Line Numbers \u0932\u0917\u0947"; }
                case "hyphenation_on": return "Automatic Hyphenation \u091a\u093e\u0932\u0942 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "section_break_added":
                    { Match m = Regex.Match(n, @"section\d+ start=(\d+)"); if (!m.Success) return "Section Break \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                        int ss = (int)Num(m.Groups[1].Value, -1);
                        // ONLY THE FIRST sectionN start= MATCH IS READ. CODES 0, 2, 3 AND 4 ARE
                        // NAMED. CODE 1, OR ANY OTHER CODE, IS REPORTED AS SOME OTHER BREAK.
                        return "'" + (ss == 0 ? "Continuous" : ss == 2 ? "Next Page" : ss == 3 ? "Even Page" : ss == 4 ? "Odd Page" : "\u0926\u0942\u0938\u0930\u093e") + "' Section Break \u092e\u093f\u0932\u093e"; }
                case "page_break_added": return "Page Break \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "column_break_added": return "Column Break \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "table_added":
                    { var tms = Regex.Matches(n, @"table\d+ (\d+)x(\d+)"); if (tms.Count == 0) return "\u0915\u094b\u0908 Table \u0928\u0939\u0940\u0902 \u092c\u0928\u093e\u0908"; var tm = tms[tms.Count - 1];
                        // THE LAST tableN RxC ENTRY IS REPORTED. EXAMPLE: "table1 2x2 table2 3x4"
                        // GIVES 3 ROWS × 4 COLUMNS.
                        return tm.Groups[1].Value + " rows \u00d7 " + tm.Groups[2].Value + " columns \u0915\u0940 Table \u092c\u0928\u093e\u0908"; }
                case "table_style_applied":
                    { string tn = Quoted(n, "tableStyle"); if (tn == null) return "Table \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940";
                        // A BLANK STYLE NAME, OR ONE WHOSE GradeKit.Squash FORM IS "tablegrid", IS
                        // REPORTED AS NO TABLE STYLE. ANY OTHER NAME IS REPORTED AS THE STYLE THAT
                        // WAS APPLIED.
                        if (tn != "" && GradeKit.Squash(tn) != "tablegrid") return "'" + tn + "' Table Style \u0932\u0917\u093e\u092f\u093e";
                        return "\u0915\u094b\u0908 Table Style \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e"; }
                case "table_border_added":
                    { string ob = Val(n, "outside"), ib = Val(n, "inside"); if (ob == null) return "Table \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940";
                        // outside MUST BE PRESENT FOR A TABLE TO COUNT AS FOUND. A MISSING inside
                        // IS READ AS FALSE.
                        bool o = ob.Equals("True", StringComparison.OrdinalIgnoreCase), i2 = (ib ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                        // THE TWO FLAGS GIVE FOUR RESULTS. BOTH TRUE MEANS ALL BORDERS. outside
                        // FALSE MEANS INSIDE-ONLY OR NONE, DEPENDING ON inside. outside TRUE WITH
                        // inside FALSE MEANS OUTSIDE ONLY.
                        return o && i2 ? "Table \u092a\u0930 \u0938\u092d\u0940 Borders \u0925\u0947" : (!o ? (i2 ? "\u0938\u093f\u0930\u094d\u092b \u0905\u0902\u0926\u0930 \u0915\u0947 Borders \u0925\u0947" : "Table \u092a\u0930 \u0915\u094b\u0908 Border \u0928\u0939\u0940\u0902 \u0925\u093e") : "\u0938\u093f\u0930\u094d\u092b \u092c\u093e\u0939\u0930 \u0915\u0947 Borders \u0925\u0947"); }
                case "table_shading_added":
                    { if (!n.Contains("cell ") && !n.Contains("shadedCells")) return "Table \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940 \u092f\u093e Shading \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908";
                        // THE LAST color= IS NAMED. "Automatic" IS REPORTED AS NO SHADING ON THE
                        // ROW, AND A REAL COLOUR AS SHADING THAT MAY NOT COVER THE WHOLE ROW.
                        string sc = ClrAfter(n, "color"); if (sc != null) return sc.StartsWith("Automatic") ? "row \u0915\u0940 \u0938\u092d\u0940 cells \u092a\u0930 Shading \u0928\u0939\u0940\u0902 \u0932\u0917\u0940" : ("Shading " + sc + " \u0932\u0917\u093e\u0908 (\u092f\u093e \u092a\u0942\u0930\u0940 row \u092a\u0930 \u0928\u0939\u0940\u0902)");
                        return "row \u0915\u0940 \u0938\u092d\u0940 cells \u092a\u0930 Shading \u0928\u0939\u0940\u0902 \u0932\u0917\u0940"; }
                case "table_merged_cells": return "cells Merge \u0928\u0939\u0940\u0902 \u0939\u0941\u0908\u0902";
                case "table_align":
                    { int al = (int)Num(Val(n, "rowsAlign"), -1); if (al >= 0) return "Table \u0915\u093e Alignment '" + (al == 1 ? "Center" : al == 2 ? "Right" : "Left") + "' \u0930\u0939\u093e"; return "Table \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940"; }
                case "table_header_repeat": return "\u092a\u0939\u0932\u0940 row 'Repeat Header Row' \u0928\u0939\u0940\u0902 \u0925\u0940";
                case "table_cell_align":
                    { Match m = Regex.Match(n, @"cell\d+ v=(-?\d+) h=(-?\d+)"); if (!m.Success) return "Table \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940";
                        int v = (int)Num(m.Groups[1].Value, -1), h = (int)Num(m.Groups[2].Value, -1);
                        // VERTICAL CODES 0, 1 AND 3 AND HORIZONTAL CODES 0, 1 AND 2 ARE NAMED. ANY
                        // OTHER CODE SHOWS "?". ONLY THE FIRST cellN ENTRY IN THE NOTE IS READ.
                        string vn = v == 0 ? "Top" : v == 1 ? "Center" : v == 3 ? "Bottom" : "?", hn = h == 0 ? "Left" : h == 1 ? "Center" : h == 2 ? "Right" : "?";
                        return "\u0915\u0941\u091b cells \u0915\u093e Alignment '" + vn + " " + hn + "' \u0930\u0939\u093e (\u0938\u092d\u0940 cells select \u0915\u0930\u0915\u0947 \u0932\u0917\u093e\u0928\u093e \u0925\u093e)"; }
                case "table_autofit":
                    return "AutoFit '" + (k == "contents" ? "Contents" : k == "fixed" ? "Fixed" : "Window") + "' \u0928\u0939\u0940\u0902 \u0932\u0917\u093e";
                case "picture_added": return "\u0915\u094b\u0908 Picture \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940";
                case "picture_wrap_set": return "Picture \u0915\u093e Wrap Text \u0905\u0932\u0917 \u0925\u093e";
                case "picture_border_added": return "Picture \u092a\u0930 Border \u0928\u0939\u0940\u0902 \u0925\u093e";
                // THE NOTE TEXT "shape type=" SEPARATES 'A DIFFERENT SHAPE' FROM 'NO SHAPE'. THE
                // SHAPE TYPE ITSELF IS NOT READ.
                case "shape_added": return n.Contains("shape type=") ? "\u0926\u0942\u0938\u0930\u0940 shape \u092c\u0928\u093e\u0908" : "\u0915\u094b\u0908 shape \u0928\u0939\u0940\u0902 \u092c\u0928\u093e\u0908";
                case "textbox_added": case "wordart_added":
                    {
                        string word = ct == "textbox_added" ? "Text Box" : "WordArt";
                        // THE LAST text='...' IN THE NOTE IS THE ONE REPORTED. TEXT BOXES AND
                        // WORDART SHARE THIS BRANCH AND DIFFER ONLY IN THE WORD USED.
                        var tms = Regex.Matches(n, @"text='([^']*)'");
                        if (tms.Count == 0) return "\u0915\u094b\u0908 " + word + " \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                        string txt = tms[tms.Count - 1].Groups[1].Value.Trim();
                        return txt != "" ? (word + " \u092e\u0947\u0902 '" + txt + "' \u0932\u093f\u0916\u093e \u0925\u093e (spelling \u091c\u093e\u0901\u091a\u0947\u0902)") : (word + " \u0916\u093e\u0932\u0940 \u0925\u093e");
                    }
                case "smartart_added": return "\u0915\u094b\u0908 SmartArt \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "chart_added": return "\u0915\u094b\u0908 Chart \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "equation_added": return "\u0915\u094b\u0908 Equation \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "hyperlink_added": return "\u0938\u0939\u0940 Hyperlink \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e (address \u091c\u093e\u0901\u091a\u0947\u0902)";
                // THE FOOTNOTE, ENDNOTE AND COMMENT CASES EACH TEST FOR A ZERO-COUNT MARKER.
                // WITHOUT ONE, THE NOTE EXISTS AND ONLY ITS TEXT IS REPORTED AS DIFFERENT.
                case "footnote_added": return n.Contains("Footnotes=0") ? "\u0915\u094b\u0908 Footnote \u0928\u0939\u0940\u0902 \u0921\u093e\u0932\u093e" : "Footnote \u0915\u093e text \u0905\u0932\u0917 \u0939\u0948";
                case "endnote_added": return n.Contains("Endnotes=0") ? "\u0915\u094b\u0908 Endnote \u0928\u0939\u0940\u0902 \u0921\u093e\u0932\u093e" : "Endnote \u0915\u093e text \u0905\u0932\u0917 \u0939\u0948";
                case "comment_added": return n.Contains("Comments=0") ? "\u0915\u094b\u0908 Comment \u0928\u0939\u0940\u0902 \u0921\u093e\u0932\u093e" : "Comment \u0915\u093e text \u0905\u0932\u0917 \u0939\u0948";
                case "toc_added": return "Table of Contents \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940";
                case "bookmark_added": return "'" + v1 + "' \u0928\u093e\u092e \u0915\u093e Bookmark \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "track_changes_on": return "Track Changes \u091a\u093e\u0932\u0942 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "date_field_added": return "\u0905\u092a\u0928\u0947 \u0906\u092a \u092c\u0926\u0932\u0928\u0947 \u0935\u093e\u0932\u0940 \u0924\u093e\u0930\u0940\u0916 \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u0940 (\u0936\u093e\u092f\u0926 \u0924\u093e\u0930\u0940\u0916 \u0939\u093e\u0925 \u0938\u0947 \u091f\u093e\u0907\u092a \u0915\u0940 \u092f\u093e 'Update automatically' \u2713 \u0928\u0939\u0940\u0902 \u0915\u093f\u092f\u093e)";
                default: return null;
            }
        }

        private static string LineSpacingGot(int rule, double ls)
        {
            // RULES 0, 1 AND 2 ARE FIXED MULTIPLES AND IGNORE ls. RULES 3, 4 AND 5 NEED ls AND
            // RETURN NULL WHEN IT IS NaN. ANY OTHER RULE, A MISSING ONE (-1) INCLUDED, RETURNS
            // NULL.
            switch (rule)
            {
                case 0: return "Line Spacing 1.0 (Single) \u0930\u0939\u0940";
                case 1: return "Line Spacing 1.5 \u0930\u0939\u0940";
                case 2: return "Line Spacing 2.0 (Double) \u0930\u0939\u0940";
                // AT-LEAST AND EXACTLY REPORT ls AS POINTS. EXAMPLE: rule=4 WITH ls=14 GIVES
                // "'Exactly 14 pt'".
                case 3: return double.IsNaN(ls) ? null : ("Line Spacing 'At least " + Fmt(ls) + " pt' \u0930\u0939\u0940");
                case 4: return double.IsNaN(ls) ? null : ("Line Spacing 'Exactly " + Fmt(ls) + " pt' \u0930\u0939\u0940");
                // FOR RULE 5, ls IS DIVIDED BY 12 TO GET THE MULTIPLE. EXAMPLE: ls=18 GIVES "1.5
                // (Multiple)" AND ls=36 GIVES "3".
                case 5: return double.IsNaN(ls) ? null : ("Line Spacing " + Fmt(ls / 12.0) + " (Multiple) \u0930\u0939\u0940");
            }
            return null;
        }

        private static string SidesGot(string tt, string ll, string bb, string rr, string sh, string where)
        {
            // EACH FLAG COUNTS AS SET ONLY WHEN IT IS "True" (ANY CASE). ANY OTHER TEXT COUNTS AS
            // UNSET.
            Func<string, bool> B = x => x.Equals("True", StringComparison.OrdinalIgnoreCase);
            List<string> have = new List<string>();
            // SIDES ARE LISTED AS TOP, BOTTOM, LEFT, RIGHT, WHATEVER ORDER THE PARAMETERS COME IN.
            // CALLERS PASS THE REGEX GROUPS IN T, L, B, R ORDER TO MATCH THE PARAMETER LIST.
            if (B(tt)) have.Add("\u090a\u092a\u0930");
            if (B(bb)) have.Add("\u0928\u0940\u091a\u0947");
            if (B(ll)) have.Add("\u092c\u093e\u090f\u0901");
            if (B(rr)) have.Add("\u0926\u093e\u090f\u0901");
            // NO SIDE SET MEANS NO BORDER. ALL FOUR SET MEANS A BOX, OR A SHADOW BORDER WHEN sh IS
            // TRUE. sh IS IGNORED FOR PARTIAL BORDERS.
            if (have.Count == 0) return where + " \u0915\u094b\u0908 Border \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
            if (have.Count == 4) return where + (B(sh) ? " Shadow Border" : " Box Border") + " \u0932\u0917\u093e\u092f\u093e";
            // ONE TO THREE SIDES ARE JOINED WITH ", ". EXAMPLE: TOP AND LEFT SET GIVES TWO SIDE
            // WORDS AFTER where.
            return where + " \u0938\u093f\u0930\u094d\u092b " + string.Join(", ", have.ToArray()) + " Border \u0932\u0917\u093e\u092f\u093e";
        }

        private static string PaperName(double w, double h)
        {
            // THE SHORT AND LONG SIDES ARE COMPARED, SO PORTRAIT AND LANDSCAPE PAGES OF ONE SIZE
            // GET THE SAME NAME.
            double small = Math.Min(w, h), big = Math.Max(w, h);
            // EACH SIDE MAY DIFFER BY UP TO 3 POINTS FROM THE LISTED SIZE.
            Func<double, double, bool> near = (a, b) => Math.Abs(a - b) <= 3;
            // THE SIZES ARE TRIED IN A FIXED ORDER AND THE FIRST MATCH WINS. EXAMPLE: 842 × 595
            // GIVES SMALL 595 AND BIG 842, WHICH ARE NEAR 595.3 AND 841.9, SO THE RESULT IS "A4".
            if (near(small, 612) && near(big, 792)) return "Letter";
            if (near(small, 595.3) && near(big, 841.9)) return "A4";
            if (near(small, 612) && near(big, 1008)) return "Legal";
            if (near(small, 419.5) && near(big, 595.3)) return "A5";
            if (near(small, 522) && near(big, 756)) return "Executive";
            if (near(small, 841.9) && near(big, 1190.6)) return "A3";
            if (near(small, 498.9) && near(big, 708.7)) return "B5";
            // AN UNLISTED SIZE IS SHOWN IN INCHES, WIDTH FIRST, IN THE ORDER GIVEN. EXAMPLE: 600 ×
            // 800 GIVES "8.33\" × 11.11\"".
            return InchPts(w) + " \u00d7 " + InchPts(h);
        }

        private static string GotExcel(QuestionSpec s, string n)
        {
            string ct = (s.check_type ?? "").Trim();
            string v1 = (s.value1 ?? "").Trim(), k = GradeKit.Key(v1);
            string r = (s.phrase ?? "").Trim().ToUpperInvariant();
            // A NOTE HOLDING BOTH MARKER TEXTS MEANS THE RANGE ITSELF WAS NOT FOUND. THIS MESSAGE
            // WINS OVER EVERY CHECK TYPE, BECAUSE NO PROPERTY COULD HAVE BEEN READ.
            if (n.Contains("nahi mila") && n.Contains("range '")) return "range " + r + " \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
            switch (ct)
            {
                case "cell_value": case "cell_display":
                    {
                        // THE PATTERN MATCHES CELL=VALUE PAIRS, WITH OPTIONAL '$' MARKS, ONE OR
                        // TWO COLUMN LETTERS AND A VALUE RUNNING TO THE NEXT '|'. EXAMPLE:
                        // "$B$4=120" GIVES CELL B4 AND VALUE "120".
                        MatchCollection mc = Regex.Matches(n, @"\$?([A-Z]{1,2})\$?(\d+)=([^|]*)");
                        // cell_display READS ONLY THE QUOTED text KEY AND RETURNS BEFORE THE PAIRS
                        // ARE USED. A MISSING KEY GIVES NULL, AND AN EMPTY ONE GIVES AN EMPTY-CELL
                        // MESSAGE.
                        if (ct == "cell_display") { string cd = Quoted(n, "text"); return cd == null ? null : (cd != "" ? (r + " \u092e\u0947\u0902 '" + cd + "' \u0926\u093f\u0916 \u0930\u0939\u093e \u0925\u093e") : (r + " \u0916\u093e\u0932\u0940 \u0925\u093e")); }
                        // FOR cell_value, A NOTE WITH NO CELL=VALUE PAIR IS TREATED AS AN EMPTY
                        // CELL AT THE SPEC'S ADDRESS.
                        if (mc.Count == 0) return r + " \u0916\u093e\u0932\u0940 \u0925\u093e";
                        // THE LAST PAIR IS REPORTED, WITH ITS '$' MARKS DROPPED, ALONGSIDE THE
                        // EXPECTED v1.
                        Match m = mc[mc.Count - 1]; string cell = m.Groups[1].Value + m.Groups[2].Value;
                        string val = m.Groups[3].Value.Trim();
                        return val != "" ? (cell + " \u092e\u0947\u0902 '" + val + "' \u092e\u093f\u0932\u093e (\u0938\u0939\u0940: " + v1 + ")") : (cell + " \u0916\u093e\u0932\u0940 \u0925\u093e");
                    }
                case "cell_formula": case "cell_formula_func":
                    {
                        // FORMULA NOTES PUT THE CELL AND ITS CONTENT IN THE LAST '|' SEGMENT. AN
                        // EMPTY NOTE GIVES last = "".
                        List<string> sg = Segs(n);
                        string last = sg.Count > 0 ? sg[sg.Count - 1] : "";
                        // THE CELL ADDRESS MAY BE FOLLOWED BY WHITESPACE AND CONTENT. EXAMPLE: "C5
                        // =C3+C4" GIVES CELL C5 AND f "=C3+C4". IF THE SEGMENT DOES NOT START WITH
                        // AN ADDRESS, THE SPEC'S r BECOMES THE CELL AND THE WHOLE SEGMENT BECOMES
                        // f.
                        Match m = Regex.Match(last, @"^\$?([A-Z]{1,2})\$?(\d+)(?:\s+(.*))?$");
                        string cell = m.Success ? (m.Groups[1].Value + m.Groups[2].Value) : r;
                        string f = m.Success ? m.Groups[3].Value.Trim() : last.Trim();
                        if (f == "") return cell + " \u0916\u093e\u0932\u0940 \u0925\u093e";
                        // CONTENT NOT STARTING WITH '=' IS REPORTED AS A TYPED VALUE, NOT A
                        // FORMULA.
                        if (!f.StartsWith("=")) return cell + " \u092e\u0947\u0902 formula \u0928\u0939\u0940\u0902, \u0938\u0940\u0927\u093e \u092e\u093e\u0928 '" + f + "' \u091f\u093e\u0907\u092a \u0915\u093f\u092f\u093e \u0925\u093e";
                        // A REAL FORMULA IS QUOTED BACK TOGETHER WITH WHAT IT LACKED. FOR
                        // cell_formula_func THAT IS THE UPPER-CASED FUNCTION. FOR cell_formula IT
                        // IS v1 AS GIVEN.
                        return cell + " \u092e\u0947\u0902 formula '" + f + "' \u0925\u093e \u2014 " + (ct == "cell_formula_func" ? (v1.ToUpperInvariant() + " function \u0928\u0939\u0940\u0902 \u0925\u093e") : ("'" + v1 + "' \u0928\u0939\u0940\u0902 \u0925\u093e"));
                    }
                case "cell_formula_exact":
                    {
                        // THE FORMULA RUNS TO THE FIRST WHITESPACE AFTER formula=. A VALUE OF
                        // EXACTLY "=" IS READ AS NO FORMULA.
                        Match m = Regex.Match(n, @"formula=(\S*)");
                        if (!m.Success) return null;
                        return m.Groups[1].Value != "=" ? ("formula '" + m.Groups[1].Value + "' \u0925\u093e") : "formula \u0928\u0939\u0940\u0902 \u0925\u093e";
                    }
                case "cell_formula_absolute": return "formula \u092e\u0947\u0902 $ (absolute reference) \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "cell_bold": return ToggleGot(n, "Bold");
                case "cell_italic": return ToggleGot(n, "Italic");
                case "cell_strike": return ToggleGot(n, "Strikethrough");
                case "cell_superscript": return ToggleGot(n, "Superscript");
                case "cell_subscript": return ToggleGot(n, "Subscript");
                case "cell_underline_double": case "cell_underline": case "cell_underline_style":
                    {
                        // A MISSING VALUE DEFAULTS TO 0 AND IS HANDLED LIKE -4142: BOTH MEAN NO
                        // UNDERLINE.
                        int u = (int)Num(Val(n, "underline"), 0);
                        // CODES 2, -4119, 4 AND 5 ARE NAMED. ANY OTHER NON-NONE CODE FALLS THROUGH
                        // TO THE MIXED MESSAGE ON THE NEXT LINE.
                        string un = (u == -4142 || u == 0) ? null : (u == 2 ? "Single" : u == -4119 ? "Double" : u == 4 ? "Single Accounting" : u == 5 ? "Double Accounting" : null);
                        if (un != null) return "'" + un + "' Underline \u0932\u0917\u093e\u092f\u093e";
                        return (u != -4142 && u != 0) ? "Underline \u0938\u092d\u0940 cells \u092a\u0930 \u090f\u0915 \u091c\u0948\u0938\u093e \u0928\u0939\u0940\u0902" : "Underline \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                    }
                case "cell_font_name":
                    { string f = Quoted(n, "font"); return f == null ? null : (f != "" ? ("Font '" + f + "' \u0930\u0939\u093e") : "\u0938\u092d\u0940 cells \u0915\u093e Font \u090f\u0915 \u091c\u0948\u0938\u093e \u0928\u0939\u0940\u0902 (\u0915\u0941\u091b \u091b\u0942\u091f \u0917\u090f)"); }
                case "font_size_cell":
                    { double sz = Num(Val(n, "size"), double.NaN); return double.IsNaN(sz) ? "\u0938\u092d\u0940 cells \u0915\u093e Font Size \u090f\u0915 \u091c\u0948\u0938\u093e \u0928\u0939\u0940\u0902 (\u0915\u0941\u091b \u091b\u0942\u091f \u0917\u090f)" : "Font Size " + Fmt(sz) + " \u0930\u0939\u093e"; }
                case "cell_font_color":
                    { string c = ClrAfter(n, "fontColor"); if (c == null) return null;
                        // "Automatic", A "Text 1" THEME AND ClrName'S NEAR-BLACK HEX PREFIX ARE
                        // ALL REPORTED AS AN UNCHANGED FONT COLOUR. ONLY OTHER COLOURS ARE NAMED.
                        return (c.StartsWith("Automatic") || c.StartsWith("Text 1") || c.StartsWith("\u0915\u093e\u0932\u093e")) ? "Font Color \u0928\u0939\u0940\u0902 \u092c\u0926\u0932\u093e (\u0915\u093e\u0932\u093e \u0939\u0940 \u0930\u0939\u093e)" : ("Font Color " + c + " \u0930\u0939\u093e"); }
                case "cell_fill":
                    { string c = ClrAfter(n, "fill"); if (c == null) return null; return c.StartsWith("Automatic") ? "Fill Color \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e (\u092f\u093e \u0938\u092d\u0940 cells \u092a\u0930 \u0928\u0939\u0940\u0902)" : ("Fill Color " + c + " \u0932\u0917\u093e\u092f\u093e"); }
                case "sheet_tab_color":
                    { string c = ClrAfter(n, "tab"); return (c != null && !c.StartsWith("Automatic")) ? ("Tab \u0915\u093e \u0930\u0902\u0917 " + c + " \u0930\u0939\u093e") : "Sheet Tab \u0915\u093e \u0930\u0902\u0917 \u0928\u0939\u0940\u0902 \u092c\u0926\u0932\u093e"; }
                // PATTERN CODES 1, -4142 AND 0 (THE DEFAULT FOR A MISSING VALUE) COUNT AS NO
                // PATTERN. ANY OTHER CODE IS REPORTED AS A DIFFERENT PATTERN.
                case "cell_fill_pattern":
                    { int p = (int)Num(Val(n, "pattern"), 0); return (p != 1 && p != -4142 && p != 0) ? "\u0926\u0942\u0938\u0930\u093e Pattern \u0932\u0917\u093e\u092f\u093e" : "\u0915\u094b\u0908 Pattern \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e"; }
                case "cell_style": { string s2 = Quoted(n, "style"); return s2 == null ? null : ("Cell Style '" + s2 + "' \u0930\u0939\u093e"); }
                case "cell_border": case "cell_border_edge": case "cell_border_all":
                    {
                        // EDGES ARE READ IN L, T, B, R ORDER. THE MESSAGE BELOW LISTS THEM AS TOP,
                        // BOTTOM, LEFT, RIGHT BY PICKING GROUPS 2, 3, 1 AND 4.
                        Match m = Regex.Match(n, @"edges L=(\w+) T=(\w+) B=(\w+) R=(\w+)"); if (!m.Success) return "\u0938\u0939\u0940 Border \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                        // W TURNS ONE EDGE WORD INTO DISPLAY TEXT. "none", "thin", "thick",
                        // "double" AND "mixed" EACH GET THEIR OWN TEXT, AND ANY OTHER WORD GETS A
                        // SHARED 'DIFFERENT' TEXT.
                        Func<string, string> W = kk => kk == "none" ? "\u0928\u0939\u0940\u0902" : kk == "thin" ? "\u092a\u0924\u0932\u0940" : kk == "thick" ? "\u092e\u094b\u091f\u0940" : kk == "double" ? "\u0926\u094b\u0939\u0930\u0940" : kk == "mixed" ? "\u0915\u0941\u091b cells \u092e\u0947\u0902" : "\u0905\u0932\u0917";
                        return "Border \u092e\u093f\u0932\u093e — \u090a\u092a\u0930: " + W(m.Groups[2].Value) + ", \u0928\u0940\u091a\u0947: " + W(m.Groups[3].Value) + ", \u092c\u093e\u090f\u0901: " + W(m.Groups[1].Value) + ", \u0926\u093e\u090f\u0901: " + W(m.Groups[4].Value); }
                case "cell_border_style": return n.Contains("edge") ? "Border \u0915\u0940 style \u0905\u0932\u0917 \u0930\u0939\u0940" : "Border \u0928\u0939\u0940\u0902 \u0932\u0917\u093e";
                case "cell_border_color":
                    { string c = ClrAfter(n, "color"); return c == null ? "Border \u0928\u0939\u0940\u0902 \u0932\u0917\u093e" : ("Border \u0915\u093e \u0930\u0902\u0917 " + c + " \u0930\u0939\u093e"); }
                case "cell_percent": case "cell_number_format": case "cell_date_format": case "cell_currency":
                    {
                        // THE FORMAT STRING COMES FROM nf, BUT A NON-EMPTY nfl REPLACES IT. THE
                        // class KEY IS READ SEPARATELY AND NAMED THROUGH ClassName.
                        string nfv = Quoted(n, "nf"), nfl = Quoted(n, "nfl");
                        if (!string.IsNullOrEmpty(nfl)) nfv = nfl;
                        string cls = Val(n, "class");
                        if (nfv == null) return null;
                        // AN UNKNOWN CLASS GIVES NULL FROM ClassName. THE RAW FORMAT STRING IS
                        // THEN SHOWN IN ITS PLACE.
                        string clsName = cls == null ? null : ClassName(cls);
                        // WHEN A CLASS NAME IS SHOWN AND THE FORMAT IS NOT "General", THE RAW
                        // FORMAT IS ADDED IN PARENTHESES. EXAMPLE: class=percent WITH nf='0.00%'
                        // GIVES "'Percentage' ... (0.00%)".
                        return "Number format '" + (clsName != null ? clsName : nfv) + "' \u0930\u0939\u093e" + ((clsName != null && nfv != "General") ? (" (" + nfv + ")") : "");
                    }
                case "cell_decimals":
                    { string d = Val(n, "decimals"); return d != null ? (d + " decimal \u0930\u0939\u0947") : null; }
                case "cell_align":
                    { int a = (int)Num(Val(n, "hAlign"), 0);
                        // THE NAMED CODES ARE CHECKED IN TURN. A MISSING VALUE DEFAULTS TO 0,
                        // WHICH MATCHES NONE OF THEM, SO IT REACHES THE LAST BRANCH. CODE 1 IS
                        // REPORTED AS GENERAL WITH NOTHING CHANGED.
                        string an = a == -4131 ? "Left" : a == -4108 ? "Center" : a == -4152 ? "Right" : a == -4130 ? "Justify" : a == 7 ? "Center Across Selection" : a == 5 ? "Fill" : a == -4117 ? "Distributed" : a == 1 ? "General (\u0915\u0941\u091b \u0928\u0939\u0940\u0902 \u092c\u0926\u0932\u093e)" : "\u0938\u092d\u0940 cells \u092e\u0947\u0902 \u090f\u0915 \u091c\u0948\u0938\u093e \u0928\u0939\u0940\u0902";
                        return "Alignment '" + an + "' \u0930\u0939\u093e"; }
                case "cell_valign":
                    { int a = (int)Num(Val(n, "vAlign"), 0);
                        // SAME SHAPE AS HORIZONTAL ALIGNMENT. THE FIVE LISTED CODES ARE NAMED, AND
                        // EVERYTHING ELSE, THE DEFAULT 0 INCLUDED, REACHES THE LAST BRANCH.
                        string an = a == -4160 ? "Top" : a == -4108 ? "Middle" : a == -4107 ? "Bottom (default)" : a == -4130 ? "Justify" : a == -4117 ? "Distributed" : "\u0938\u092d\u0940 cells \u092e\u0947\u0902 \u090f\u0915 \u091c\u0948\u0938\u093e \u0928\u0939\u0940\u0902";
                        return "Vertical Alignment '" + an + "' \u0930\u0939\u093e"; }
                case "cell_wrap": return "Wrap Text \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e";
                case "cell_shrink": return "Shrink to Fit \u0915\u093e \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "cell_indent": { string ind = Val(n, "indent"); return ind != null ? ("Indent level " + ind + " \u0930\u0939\u093e") : null; }
                case "cell_orientation":
                    { int o = (int)Num(Val(n, "orientation"), int.MinValue);
                        // THE DEFAULT int.MinValue KEEPS A MISSING VALUE APART FROM 0, WHICH
                        // SHARES THE HORIZONTAL MESSAGE WITH -4128. UNLISTED ANGLES ARE SHOWN IN
                        // DEGREES. EXAMPLE: 30 GIVES "30°".
                        string on2 = (o == -4128 || o == 0) ? "\u0938\u0940\u0927\u093e (Horizontal) \u0939\u0940 \u0930\u0939\u093e" : o == -4166 ? "Vertical Text" : (o == 90 || o == -4171) ? "Rotate Text Up" : (o == -90 || o == -4170) ? "Rotate Text Down" : o == 45 ? "Angle Counterclockwise" : o == -45 ? "Angle Clockwise" : (o.ToString() + "\u00b0");
                        return "Text Orientation '" + on2 + "'"; }
                case "merge_center": case "merge_across": case "cell_merge_across": case "merge_cells":
                    {
                        // "mergeCells=false" MEANS NOTHING WAS MERGED AND IS CHECKED FIRST.
                        if (n.Contains("mergeCells=false")) return "cells Merge \u0928\u0939\u0940\u0902 \u0915\u0940\u0902";
                        // A mergeArea ENTRY MEANS ONLY PART OF THE RANGE WAS MERGED. ITS ADDRESS
                        // IS SHOWN WITHOUT '$', SO "$A$1:$B$1" SHOWS AS "A1:B1".
                        Match m = Regex.Match(n, @"mergeArea=(\S*)");
                        // WITH NEITHER MARKER, merge_center IS REPORTED AS MERGED BUT NOT CENTRED.
                        // THE OTHER MERGE TYPES ARE REPORTED AS NOT MERGED CORRECTLY.
                        if (m.Success) return "\u0938\u093f\u0930\u094d\u092b " + m.Groups[1].Value.Replace("$", "") + " Merge \u0939\u0941\u090f (\u092a\u0942\u0930\u093e range \u0928\u0939\u0940\u0902)";
                        return ct == "merge_center" ? "Merge \u0924\u094b \u0915\u093f\u092f\u093e \u092a\u0930 text Center \u0928\u0939\u0940\u0902 \u0939\u0941\u0906" : "cells \u0938\u0939\u0940 \u0938\u0947 Merge \u0928\u0939\u0940\u0902 \u0939\u0941\u0908\u0902";
                    }
                case "unmerge": return "cells \u0905\u092d\u0940 \u092d\u0940 Merge \u0925\u0940\u0902";
                case "cell_comment_added":
                    { if (n.Contains("comment=False threaded=False")) return "\u0915\u094b\u0908 Comment / Note \u0928\u0939\u0940\u0902 \u0921\u093e\u0932\u093e";
                        // THIS MARKER MEANS NEITHER A CLASSIC NOTE NOR A THREADED COMMENT EXISTS.
                        // OTHERWISE THE QUOTED text IS SHOWN AS THE COMMENT THAT WAS FOUND. IF
                        // THAT KEY IS MISSING, THE QUOTES SHOW NOTHING BETWEEN THEM.
                        string t2 = Quoted(n, "text"); return "Comment \u092e\u0947\u0902 '" + t2 + "' \u0932\u093f\u0916\u093e \u0925\u093e (text \u0905\u0932\u0917 \u0939\u0948)"; }
                case "cell_hyperlink_added": return "\u0938\u0939\u0940 Hyperlink \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e (address \u091c\u093e\u0901\u091a\u0947\u0902)";
                case "cell_locked": return "cell Locked \u0928\u0939\u0940\u0902 \u0925\u093e \u092f\u093e Sheet Protect \u0928\u0939\u0940\u0902 \u0915\u0940";
                case "cell_unlocked": return "cell \u0905\u092d\u0940 \u092d\u0940 Locked \u0925\u093e";
                case "cell_autofit": case "row_autofit": case "column_autofit":
                    {
                        // WHEN THE NOTE CARRIES BOTH FIGURES, THE CURRENT SIZE AND THE SIZE
                        // AUTOFIT WOULD GIVE ARE SHOWN. WITHOUT THEM, A PLAIN 'NOT AUTOFITTED'
                        // MESSAGE IS USED.
                        Match m = Regex.Match(n, @"before=([\d.]+) autofit=([\d.]+)");
                        return m.Success ? ("AutoFit \u0928\u0939\u0940\u0902 \u0915\u093f\u092f\u093e (\u091a\u094c\u0921\u093c\u093e\u0908/\u090a\u0901\u091a\u093e\u0908 " + Fmt(Num(m.Groups[1].Value, 0)) + " \u0925\u0940, AutoFit \u092a\u0930 " + Fmt(Num(m.Groups[2].Value, 0)) + " \u0939\u094b\u0928\u0940 \u091a\u093e\u0939\u093f\u090f)") : "AutoFit \u0928\u0939\u0940\u0902 \u0915\u093f\u092f\u093e";
                    }
                case "cell_color_scale": case "cell_data_bar": case "cell_icon_set": case "cf_rule":
                case "conditional_format_added": case "cell_conditional_format":
                    // NO "cf1" MEANS NO CONDITIONAL FORMAT AT ALL. "cf1" WITHOUT "appliesTo=" IS
                    // REPORTED AS A DIFFERENT RULE. WITH BOTH, THE RULE, VALUE OR RANGE IS
                    // REPORTED AS DIFFERENT.
                    return !n.Contains("cf1") ? "\u0915\u094b\u0908 Conditional Formatting \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908" :
                        (!n.Contains("appliesTo=") ? "\u0926\u0942\u0938\u0930\u093e Conditional Formatting rule \u0932\u0917\u093e\u092f\u093e" : "Conditional Formatting \u0932\u0917\u093e\u0908 \u092a\u0930 rule / \u092e\u093e\u0928 \u092f\u093e range \u0905\u0932\u0917 \u0939\u0948");
                case "data_validation_added": case "cell_validation":
                    // THE MARKER TEXT "validation nahi" SEPARATES 'NO VALIDATION' FROM 'A
                    // DIFFERENT CONDITION'.
                    return n.Contains("validation nahi") ? "Data Validation \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908" : "Data Validation \u0915\u0940 \u0936\u0930\u094d\u0924 \u0905\u0932\u0917 \u0939\u0948";
                // AFTER THE "order toota:" MARKER, THE TEXT UP TO '|' IS SHOWN AS THE ORDER
                // PROBLEM. WITHOUT THE MARKER, THE DATA IS REPORTED AS NOT SORTED.
                case "sort_applied": case "sort_by":
                    { Match m = Regex.Match(n, @"order toota: ([^|]*)"); return m.Success ? ("data \u0915\u094d\u0930\u092e \u092e\u0947\u0902 \u0928\u0939\u0940\u0902 \u0925\u093e (" + m.Groups[1].Value.Trim() + ")") : "Sort \u0928\u0939\u0940\u0902 \u0915\u093f\u092f\u093e"; }
                case "freeze_panes":
                    {
                        // A MISSING splitRow MEANS NO FREEZE. WHEN IT IS PRESENT, BOTH SPLIT
                        // COUNTS ARE SHOWN, AND splitCol MAY BE NULL AND SHOW AS AN EMPTY GAP.
                        string row = Val(n, "splitRow"), col = Val(n, "splitCol");
                        return row == null ? "Freeze Panes \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e" : ("Freeze \u0924\u094b \u0915\u093f\u092f\u093e \u092a\u0930 \u091c\u0917\u0939 \u0905\u0932\u0917 \u0939\u0948 (\u090a\u092a\u0930 " + row + " row \u0914\u0930 \u092c\u093e\u090f\u0901 " + col + " column \u0930\u0941\u0915\u0947)");
                    }
                case "sheet_name": { string nm = Quoted(n, "sheetName"); return nm == null ? null : ("Sheet \u0915\u093e \u0928\u093e\u092e '" + nm + "' \u0930\u0939\u093e"); }
                case "sheet_added": return "\u0928\u0908 Sheet \u0928\u0939\u0940\u0902 \u091c\u094b\u0921\u093c\u0940";
                case "sheet_hidden": return "\u0915\u094b\u0908 Sheet Hide \u0928\u0939\u0940\u0902 \u0915\u0940";
                case "gridlines_off": return "Gridlines \u0905\u092d\u0940 \u092d\u0940 \u0926\u093f\u0916 \u0930\u0939\u0940 \u0925\u0940\u0902";
                case "headings_off": return "Headings (A B C / 1 2 3) \u0905\u092d\u0940 \u092d\u0940 \u0926\u093f\u0916 \u0930\u0939\u0940 \u0925\u0940\u0902";
                case "sheet_zoom": { string z = Val(n, "zoom"); return z != null ? ("Zoom " + z + "% \u0930\u0939\u093e") : null; }
                // IN THE EXCEL NOTE, 2 IS LANDSCAPE AND 1 IS PORTRAIT, WHICH DIFFERS FROM THE WORD
                // CODES USED IN page_orientation. ANY OTHER VALUE GIVES NULL.
                case "sheet_orientation":
                    { int o = (int)Num(Val(n, "orientation"), -1); return o == 2 ? "Orientation 'Landscape' \u0930\u0939\u093e" : o == 1 ? "Orientation 'Portrait' \u0939\u0940 \u0930\u0939\u093e" : null; }
                // ONLY PAPER CODES 11, 9, 8, 5 AND 1 ARE NAMED. ANY OTHER CODE GIVES NULL, AND Got
                // THEN USES ITS GENERIC FALLBACK.
                case "sheet_paper_size":
                    { int p = (int)Num(Val(n, "paper"), -1); string pn = p == 11 ? "A5" : p == 9 ? "A4" : p == 8 ? "A3" : p == 5 ? "Legal" : p == 1 ? "Letter" : null; return pn != null ? ("Paper Size '" + pn + "' \u0930\u0939\u093e") : null; }
                case "sheet_margins":
                    { Match m = Regex.Match(n, @"margins L([\d.]+) R([\d.]+) T([\d.]+) B([\d.]+)"); if (!m.Success) return null;
                        // THE REGEX CAPTURES L, R, T, B. THE GROUPS ARE USED OUT OF ORDER (3, 4,
                        // 1, 2) SO THE MESSAGE READS TOP, BOTTOM, LEFT, RIGHT, THE SAME AS THE
                        // WORD MARGIN MESSAGE.
                        return "Margins: Top " + InchPts(Num(m.Groups[3].Value, 0)) + ", Bottom " + InchPts(Num(m.Groups[4].Value, 0)) + ", Left " + InchPts(Num(m.Groups[1].Value, 0)) + ", Right " + InchPts(Num(m.Groups[2].Value, 0)) + " \u0925\u0947"; }
                case "center_on_page":
                    { bool h = (Val(n, "centerH") ?? "").Equals("True", StringComparison.OrdinalIgnoreCase), v = (Val(n, "centerV") ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                        // EITHER FLAG SET LISTS THE TICKED DIRECTIONS. WITH NEITHER SET, A
                        // 'NOTHING TICKED' MESSAGE IS USED.
                        return (h || v) ? ("Center on page: " + (h ? "Horizontally \u2713 " : "") + (v ? "Vertically \u2713" : "")) : "Center on page \u092e\u0947\u0902 \u0915\u0941\u091b \u092d\u0940 \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e"; }
                case "fit_to_page":
                    { string wde = Val(n, "fitWide"), tll = Val(n, "fitTall");
                        // A MISSING fitWide MEANS SCALE TO FIT WAS NEVER CHANGED. WHEN IT IS
                        // PRESENT, "0" OR "False" FOR EITHER SIDE IS SHOWN AS Automatic, AND ANY
                        // OTHER VALUE AS A PAGE COUNT.
                        return wde == null ? "Scale to Fit \u0928\u0939\u0940\u0902 \u092c\u0926\u0932\u093e (Width/Height Automatic \u0939\u0940 \u0930\u0939\u0947)" : ("Width: " + ((wde == "0" || wde == "False") ? "Automatic" : wde + " page") + ", Height: " + ((tll == "0" || tll == "False") ? "Automatic" : tll + " page") + " \u0930\u0939\u0947"); }
                // THE PRINT AREA IS SHOWN WITHOUT '$'. A MISSING OR EMPTY VALUE MEANS NO PRINT
                // AREA WAS SET.
                case "print_area_set": { string pap = Quoted(n, "printArea"); return pap != null && pap != "" ? ("Print Area '" + pap.Replace("$", "") + "' \u0925\u093e") : "Print Area set \u0928\u0939\u0940\u0902 \u0915\u093f\u092f\u093e"; }
                case "print_titles_set": { string ptt = Quoted(n, "printTitles"); return ptt != null && ptt != "" ? ("Rows to repeat '" + ptt + "' \u0925\u093e") : "Print Titles set \u0928\u0939\u0940\u0902 \u0915\u093f\u090f"; }
                case "print_gridlines": return "Gridlines Print \u0915\u093e \u2713 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "sheet_header_footer":
                    { string nm = Quoted(n, "headerFooter"); if (nm == null) return null;
                        return nm.Trim() != "" ? ("\u0909\u0938 \u091c\u0917\u0939 '" + nm.Trim() + "' \u0932\u093f\u0916\u093e \u0925\u093e (\u091c\u0917\u0939 / spelling \u091c\u093e\u0901\u091a\u0947\u0902)") : "\u0909\u0938 \u091c\u0917\u0939 Header/Footer \u0916\u093e\u0932\u0940 \u0925\u093e"; }
                case "autofilter_added": return "Filter \u091a\u093e\u0932\u0942 \u0928\u0939\u0940\u0902 \u0925\u093e";
                case "filter_applied": return "Filter \u0938\u0947 data \u0928\u0939\u0940\u0902 \u091b\u093e\u0901\u091f\u093e";
                case "chart_added": return "\u0915\u094b\u0908 Chart \u0928\u0939\u0940\u0902 \u092c\u0928\u093e\u092f\u093e";
                case "chart_type":
                    { var tm = Regex.Matches(n, @"chartType=(-?\d+)"); if (tm.Count == 0) return "\u0915\u094b\u0908 Chart \u0928\u0939\u0940\u0902 \u092c\u0928\u093e\u092f\u093e"; int chartType = (int)Num(tm[tm.Count - 1].Groups[1].Value, 0);
                        // THE LAST chartType IN THE NOTE IS LOOKED UP IN XCHART. A CODE NOT IN THE
                        // MAP IS REPORTED AS A DIFFERENT CHART.
                        string cn; return "'" + (XCHART.TryGetValue(chartType, out cn) ? cn : "\u0926\u0942\u0938\u0930\u093e") + "' chart \u092c\u0928\u093e\u092f\u093e"; }
                case "chart_title_set": { string title = Quoted(n, "chartTitle"); return title != null ? ("Chart Title '" + title + "' \u0925\u093e (spelling \u091c\u093e\u0901\u091a\u0947\u0902)") : "Chart Title \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e"; }
                case "chart_legend":
                    { string lg = Val(n, "legend"); if (lg == null) return "Chart \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                        // A MISSING legend KEY MEANS NO CHART WAS FOUND. ANY VALUE OTHER THAN
                        // "True" MEANS THE LEGEND WAS TURNED OFF.
                        if (!lg.Equals("True", StringComparison.OrdinalIgnoreCase)) return "Legend \u0939\u091f\u093e \u0939\u0941\u0906 (None) \u0925\u093e";
                        // pos DEFAULTS TO 0, WHICH MATCHES NONE OF THE FOUR POSITION CODES BELOW
                        // AND IS REPORTED AS SOME OTHER PLACE.
                        int pos = (int)Num(Val(n, "pos"), 0);
                        return "Legend '" + (pos == -4107 ? "Bottom" : pos == -4160 ? "Top" : pos == -4131 ? "Left" : pos == -4152 ? "Right" : "\u0926\u0942\u0938\u0930\u0940 \u091c\u0917\u0939") + "' \u092a\u0930 \u0925\u093e"; }
                case "chart_data_labels": return "Chart \u092a\u0930 Data Labels \u0928\u0939\u0940\u0902 \u0925\u0947";
                case "chart_axis_title": return "Axis Title \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u092f\u093e (\u092f\u093e \u090f\u0915 \u0939\u0940 \u0932\u0917\u093e\u092f\u093e)";
                case "chart_moved_sheet": return "Chart \u0928\u0908 sheet \u092a\u0930 \u0928\u0939\u0940\u0902 \u0917\u092f\u093e";
                // THE TEXT "name " IN THE NOTE MEANS A NAME EXISTS BUT ITS NAME OR RANGE DIFFERS.
                // WITHOUT IT, NO NAMED RANGE WAS FOUND.
                case "named_range_added": return n.Contains("name ") ? "\u0928\u093e\u092e \u092f\u093e range \u0905\u0932\u0917 \u0939\u0948" : "\u0915\u094b\u0908 Named Range \u0928\u0939\u0940\u0902 \u092c\u0928\u093e\u0908";
                case "table_format_added": { string st = Quoted(n, "tableStyle"); return st != null ? ("'" + st + "' Table Style \u0932\u0917\u093e\u092f\u093e") : "Format as Table \u0928\u0939\u0940\u0902 \u0915\u093f\u092f\u093e"; }
                case "table_total_row": return "Total Row \u0928\u0939\u0940\u0902 \u0932\u0917\u093e\u0908";
                case "pivot_added": return "PivotTable \u0928\u0939\u0940\u0902 \u092c\u0928\u093e\u0908";
                case "subtotal_added": return "Subtotal \u0928\u0939\u0940\u0902 \u092e\u093f\u0932\u093e";
                case "sheet_protected": return "Sheet Protect \u0928\u0939\u0940\u0902 \u0915\u0940";
                case "workbook_protected": return "Workbook Protect \u0928\u0939\u0940\u0902 \u0915\u0940";
                case "row_height": { string hv = Val(n, "rowHeight"); return hv != null ? ("Row Height " + Fmt(Num(hv, 0)) + " \u0930\u0939\u0940") : null; }
                case "column_width": { string wv = Val(n, "colWidth"); return wv != null ? ("Column Width " + Fmt(Num(wv, 0)) + " \u0930\u0939\u0940") : null; }
                case "row_hidden": return "Row Hide \u0928\u0939\u0940\u0902 \u0915\u0940";
                case "column_hidden": return "Column Hide \u0928\u0939\u0940\u0902 \u0915\u093f\u092f\u093e";
            }
            // CHECK TYPES NOT LISTED IN THE SWITCH, AND CASES THAT BREAK OUT, RETURN NULL HERE.
            // Got THEN SHOWS ITS GENERIC FALLBACK.
            return null;
        }

        private static string ClassName(string cls)
        {
            // TURNS THE NOTE'S LOWER-CASE class WORD INTO THE CATEGORY NAME SHOWN IN THE NUMBER
            // FORMAT LIST. AN UNLISTED CLASS RETURNS NULL, SO THE CALLER SHOWS THE RAW FORMAT
            // STRING INSTEAD.
            switch (cls)
            {
                case "general": return "General (\u0915\u0941\u091b \u0928\u0939\u0940\u0902 \u092c\u0926\u0932\u093e)";
                case "number": return "Number";
                case "comma": return "Comma Style";
                case "currency": return "Currency";
                case "accounting": return "Accounting";
                case "percent": return "Percentage";
                case "short_date": return "Short Date";
                case "long_date": return "Long Date";
                case "time": return "Time";
                case "fraction": return "Fraction";
                case "scientific": return "Scientific";
                case "text": return "Text";
            }
            return null;
        }

        // ===========================================================
        // For each check: the ribbon area it lives in.
        // The areas differ between Word and Excel.
        // ===========================================================
        public static string Area(QuestionSpec s, bool excel)
        {
            // THE RETURNED AREA STRINGS ARE ALSO THE case LABELS IN AreaTip, SO A NEW OR RENAMED
            // AREA MUST BE CHANGED IN BOTH PLACES OR IT GETS AreaTip'S DEFAULT HINT.
            string ct = (s.check_type ?? "").Trim();
            if (excel)
            {
                // THE TESTS RUN TOP TO BOTTOM AND THE FIRST MATCH WINS, SO PREFIX TESTS CATCH
                // WHOLE FAMILIES. EXAMPLE: cell_formula_exact AND cell_formula_absolute BOTH LAND
                // HERE THROUGH StartsWith("cell_formula").
                if (ct == "cell_value" || ct == "cell_display" || ct.StartsWith("cell_formula")) return "Formula \u0914\u0930 Calculation";
                if (ct == "cell_number_format" || ct == "cell_decimals" || ct == "cell_currency" || ct == "cell_percent" || ct == "cell_date_format") return "Number Format (Home)";
                // EVERY cell_border* TYPE, THE STYLE AND COLOUR CHECKS INCLUDED, MAPS TO BORDERS
                // BEFORE ANY LATER TEST SEES IT.
                if (ct.StartsWith("cell_border")) return "Borders (Home)";
                // StartsWith("merge") COVERS merge_center, merge_across AND merge_cells.
                // cell_merge_across AND unmerge ARE LISTED BY NAME, BECAUSE THEY DO NOT START WITH
                // "merge".
                if (ct == "cell_align" || ct == "cell_valign" || ct == "cell_wrap" || ct == "cell_shrink" || ct == "cell_indent" || ct == "cell_orientation" || ct.StartsWith("merge") || ct == "unmerge" || ct == "cell_merge_across") return "Alignment (Home)";
                if (ct == "cell_bold" || ct == "cell_italic" || ct.StartsWith("cell_underline") || ct == "cell_strike" || ct == "cell_superscript" || ct == "cell_subscript" || ct == "cell_font_name" || ct == "font_size_cell" || ct == "cell_font_color" || ct == "cell_fill" || ct == "cell_fill_pattern" || ct == "cell_style") return "Font \u0914\u0930 Fill (Home)";
                if (ct.Contains("conditional") || ct == "cf_rule" || ct == "cell_data_bar" || ct == "cell_color_scale" || ct == "cell_icon_set") return "Conditional Formatting";
                if (ct.StartsWith("chart") || ct == "pivot_added" || ct == "table_format_added" || ct == "table_total_row" || ct == "cell_hyperlink_added") return "Insert (Chart, Link, Table)";
                // StartsWith("print_") COVERS print_area_set, print_titles_set AND print_gridlines
                // TOGETHER.
                if (ct.StartsWith("sheet_orientation") || ct == "sheet_paper_size" || ct == "sheet_margins" || ct == "center_on_page" || ct == "fit_to_page" || ct.StartsWith("print_") || ct == "sheet_header_footer") return "Page Layout";
                if (ct == "cell_comment_added" || ct.EndsWith("_protected") || ct == "cell_locked" || ct == "cell_unlocked") return "Review";
                if (ct == "freeze_panes" || ct == "gridlines_off" || ct == "headings_off" || ct == "sheet_zoom") return "View";
                if (ct == "autofilter_added" || ct == "filter_applied" || ct.StartsWith("sort") || ct.Contains("validation") || ct == "subtotal_added" || ct == "named_range_added") return "Data";
                // ANY EXCEL TYPE NOT MATCHED ABOVE (ROW AND COLUMN SIZE OR HIDING, SHEET NAME, TAB
                // COLOUR, ADDED OR HIDDEN SHEETS, AUTOFIT) LANDS IN THE CELLS-GROUP AREA.
                return "Rows, Columns \u0914\u0930 Sheet (Home \u2192 Cells)";
            }
            // WORD TABLE CHECKS ARE SETTLED FIRST: CREATING A TABLE MAPS TO Insert, AND EVERY
            // OTHER table_* CHECK MAPS TO THE TABLE TABS.
            if (ct.StartsWith("table_")) return ct == "table_added" ? "Insert" : "Table Tools";
            if (ct.EndsWith("_phrase") || ct == "bold_para" || ct == "italic_para" || ct == "underline_para" || ct == "strike_para" || ct == "double_strike_para" || ct == "underline_style_para" || ct == "color_para" || ct == "highlight_para" || ct == "font_size_para" || ct == "font_name_para" || ct == "case_para" || ct == "clear_formatting_para") return "Font (Home)";
            if (ct == "page_color" || ct.StartsWith("page_border") || ct == "watermark_added") return "Page Background (Design)";
            // page_color, page_border* AND watermark_added WERE ALREADY TAKEN BY THE BACKGROUND
            // TEST ABOVE, SO ONLY THE REMAINING page_* TYPES REACH HERE. page_break_added IS LEFT
            // OUT OF THE PREFIX TEST BUT LISTED BY NAME, SO IT STILL GETS PAGE LAYOUT. THE THREE
            // PAGE-NUMBER TYPES ARE SENT TO Insert INSTEAD.
            if ((ct.StartsWith("page_") && ct != "page_break_added") || ct.StartsWith("margin_") || ct == "column_line_between" || ct == "line_numbers_on" || ct == "hyphenation_on" || ct == "section_break_added" || ct == "page_break_added" || ct == "column_break_added") return (ct == "page_number_added" || ct == "page_number_format" || ct == "page_number_start") ? "Insert" : "Page Layout";
            // THIS RUNS AFTER THE FONT TEST, SO CHARACTER-LEVEL *_para TYPES SUCH AS bold_para
            // NEVER REACH IT. OF THE REST, ONLY drop_cap_para MAPS TO Insert.
            if (ct.EndsWith("_para") || ct == "paras_sorted") return ct == "drop_cap_para" ? "Insert" : "Paragraph (Home)";
            if (ct == "footnote_added" || ct == "endnote_added" || ct == "toc_added") return "References";
            if (ct == "comment_added" || ct == "track_changes_on") return "Review";
            if (ct == "replace_word" || ct == "line_break_added" || ct == "word_count_min" || ct == "para_count_min") return "Editing / Typing";
            // ANY WORD TYPE NOT MATCHED ABOVE DEFAULTS TO Insert.
            return "Insert";
        }

        // OFFICE 2016+ (VERSION 16) CALLS THE WORD PAGE LAYOUT TAB 'Layout';
        // OFFICE 2013+ (VERSION 15) KEEPS PAGE BACKGROUND ON 'Design'; AN UNKNOWN VERSION (<= 0) TAKES THE NEWER NAMES
        public static string AreaTip(string area, bool excel, int ver)
        {
            // EXAMPLE: ver 14 GIVES "Page Layout" FOR BOTH NAMES. ver 15 GIVES "Page Layout" AND
            // "Design". ver 16, OR ANY ver OF 0 OR BELOW, GIVES "Layout" AND "Design".
            string PL = ver >= 16 || ver <= 0 ? "Layout" : "Page Layout";
            string DS = ver >= 15 || ver <= 0 ? "Design" : "Page Layout";
            // THE case LABELS MUST MATCH Area'S RETURN STRINGS EXACTLY, INCLUDING THE NON-ASCII
            // WORD IN TWO OF THEM. PL IS USED ONLY IN THE WORD PAGE LAYOUT HINT, AND DS ONLY IN
            // THE PAGE BACKGROUND HINT.
            switch (area)
            {
                case "Font (Home)": return "\u092a\u0939\u0932\u0947 \u0938\u093f\u0930\u094d\u092b \u092c\u0924\u093e\u090f \u0917\u090f \u0936\u092c\u094d\u0926 \u0920\u0940\u0915 \u0938\u0947 select \u0915\u0930\u0947\u0902 (\u0906\u0917\u0947-\u092a\u0940\u091b\u0947 \u0915\u093e space \u0928\u0939\u0940\u0902), \u092b\u093f\u0930 Home tab \u0915\u0947 Font group \u0938\u0947 formatting \u0932\u0917\u093e\u090f\u0901\u0964 \u0930\u0902\u0917 \u0939\u092e\u0947\u0936\u093e 'Standard Colors' \u0935\u093e\u0932\u0940 \u0928\u0940\u091a\u0947 \u0915\u0940 line \u0938\u0947 \u091a\u0941\u0928\u0947\u0902\u0964";
                case "Paragraph (Home)": return "Paragraph \u0915\u0940 formatting \u0915\u0947 \u0932\u093f\u090f \u0909\u0938 \u092a\u0948\u0930\u093e \u092e\u0947\u0902 \u092c\u0938 click \u0915\u0930\u0928\u093e \u0915\u093e\u092b\u093c\u0940 \u0939\u0948\u0964 Spacing, Indent \u091c\u0948\u0938\u0940 \u092c\u093e\u0930\u0940\u0915 settings \u0915\u0947 \u0932\u093f\u090f Paragraph group \u0915\u0947 \u0915\u094b\u0928\u0947 \u0915\u093e \u091b\u094b\u091f\u093e \u0924\u0940\u0930 (Paragraph dialog) \u0916\u094b\u0932\u0947\u0902\u0964";
                case "Page Layout": return excel ? ("Page Layout tab \u0915\u0947 Page Setup group (Margins, Orientation, Size, Print Area) \u0914\u0930 Scale to Fit \u0915\u093e \u0905\u092d\u094d\u092f\u093e\u0938 \u0915\u0930\u0947\u0902\u0964") : (PL + " tab \u0915\u0947 Page Setup group (Margins, Orientation, Size, Columns, Breaks, Line Numbers, Hyphenation) \u0915\u094b \u090f\u0915-\u090f\u0915 \u0915\u0930\u0915\u0947 \u0916\u094b\u0932\u0915\u0930 \u0926\u0947\u0916\u0947\u0902\u0964");
                case "Page Background (Design)": return DS + " tab \u0915\u0947 Page Background group \u092e\u0947\u0902 Watermark, Page Color \u0914\u0930 Page Borders \u0939\u094b\u0924\u0947 \u0939\u0948\u0902 \u2014 Page Borders dialog \u092e\u0947\u0902 \u092a\u0939\u0932\u0947 style/\u0930\u0902\u0917 \u091a\u0941\u0928\u0947\u0902, \u092b\u093f\u0930 Box/Shadow\u0964";
                case "Insert": return "Insert tab \u092e\u0947\u0902 Table, Shapes, Text Box, WordArt, Symbol, Header/Footer, Page Number \u0938\u092c \u092e\u093f\u0932\u0924\u0947 \u0939\u0948\u0902\u0964 \u0928\u0908 \u091a\u0940\u091c\u093c \u0921\u093e\u0932\u0928\u0947 \u0938\u0947 \u092a\u0939\u0932\u0947 \u0938\u0939\u0940 \u091c\u0917\u0939 (\u091c\u0948\u0938\u0947 document \u0915\u0947 \u0905\u0902\u0924 \u092e\u0947\u0902) click \u0915\u0930\u0947\u0902\u0964";
                case "Table Tools": return "Table \u092e\u0947\u0902 click \u0915\u0930\u0924\u0947 \u0939\u0940 \u090a\u092a\u0930 Table \u0915\u0947 \u0926\u094b \u0928\u090f tab (Design \u0914\u0930 Layout) \u0906\u0924\u0947 \u0939\u0948\u0902 \u2014 Shading/Borders Design \u092e\u0947\u0902, Merge/Alignment/AutoFit/Repeat Header Layout \u092e\u0947\u0902\u0964";
                case "References": return "Footnote / Endnote \u0915\u0947 \u0932\u093f\u090f \u092a\u0939\u0932\u0947 \u092a\u0948\u0930\u093e \u0915\u0947 \u0906\u0916\u093f\u0930\u0940 \u0905\u0915\u094d\u0937\u0930 \u0915\u0947 \u092c\u093e\u0926 click \u0915\u0930\u0947\u0902, \u092b\u093f\u0930 References tab \u0938\u0947 \u0921\u093e\u0932\u0947\u0902\u0964";
                case "Review": return excel ? "Review tab \u0938\u0947 Comment/Note \u0921\u093e\u0932\u0947\u0902; Protect Sheet \u0939\u092e\u0947\u0936\u093e \u0938\u092c\u0938\u0947 \u0906\u0916\u093f\u0930 \u092e\u0947\u0902 \u0915\u0930\u0947\u0902\u0964" : "Review tab \u092e\u0947\u0902 Comment \u0914\u0930 Track Changes \u0939\u094b\u0924\u0947 \u0939\u0948\u0902\u0964";
                case "Editing / Typing": return "\u091f\u093e\u0907\u092a \u0915\u0930\u0924\u0947 \u0938\u092e\u092f spelling, space \u0914\u0930 full stop \u0915\u093e \u0927\u094d\u092f\u093e\u0928 \u0930\u0916\u0947\u0902; text \u092c\u0926\u0932\u0928\u093e \u092f\u093e \u092e\u093f\u091f\u093e\u0928\u093e \u0928\u0939\u0940\u0902 \u0939\u0948\u0964";
                case "Formula \u0914\u0930 Calculation": return "Formula \u0939\u092e\u0947\u0936\u093e '=' \u0938\u0947 \u0936\u0941\u0930\u0942 \u0915\u0930\u0947\u0902 (\u091c\u0948\u0938\u0947 =SUM(C4:E4)), \u0938\u0940\u0927\u093e \u0909\u0924\u094d\u0924\u0930 \u091f\u093e\u0907\u092a \u0928 \u0915\u0930\u0947\u0902\u0964 \u092a\u0939\u0932\u0947 cell \u092e\u0947\u0902 formula \u0932\u093f\u0916\u0915\u0930 Fill Handle (\u0915\u094b\u0928\u0947 \u0915\u093e \u091b\u094b\u091f\u093e \u25a0) \u0938\u0947 \u0928\u0940\u091a\u0947 \u0924\u0915 drag \u0915\u0930\u0947\u0902\u0964";
                case "Number Format (Home)": return "Home tab \u0915\u0947 Number group \u092e\u0947\u0902 Number Format box (General \u0935\u093e\u0932\u093e) \u0938\u0947 Currency, Percentage, Date \u091a\u0941\u0928\u0947\u0902; decimal \u0915\u0947 \u0932\u093f\u090f Increase/Decrease Decimal button\u0964";
                case "Borders (Home)": return "Borders (\u7530) \u0915\u0947 \u0924\u0940\u0930 \u092e\u0947\u0902 \u0939\u0930 border \u0915\u093e \u0928\u093e\u092e \u0932\u093f\u0916\u093e \u0939\u094b\u0924\u093e \u0939\u0948 \u2014 \u0938\u0935\u093e\u0932 \u092e\u0947\u0902 \u091c\u094b \u0928\u093e\u092e \u0939\u0948 \u0935\u0939\u0940 \u091a\u0941\u0928\u0947\u0902\u0964";
                case "Alignment (Home)": return "Alignment group \u092e\u0947\u0902 Left/Center/Right \u0914\u0930 Top/Middle/Bottom \u0905\u0932\u0917-\u0905\u0932\u0917 buttons \u0939\u0948\u0902; Merge & Center \u0915\u0947 \u0924\u0940\u0930 \u092e\u0947\u0902 Merge Cells / Merge Across \u092d\u0940 \u0939\u0948\u0902\u0964";
                case "Font \u0914\u0930 Fill (Home)": return "\u092a\u0939\u0932\u0947 \u092a\u0942\u0930\u093e range drag \u0915\u0930\u0915\u0947 select \u0915\u0930\u0947\u0902, \u092b\u093f\u0930 Font group \u0938\u0947 formatting \u0932\u0917\u093e\u090f\u0901\u0964 \u0930\u0902\u0917 'Standard Colors' \u0935\u093e\u0932\u0940 line \u0938\u0947 \u091a\u0941\u0928\u0947\u0902\u0964";
                case "Conditional Formatting": return "Home \u2192 Conditional Formatting \u2192 Highlight Cells Rules / Top-Bottom Rules \u092e\u0947\u0902 \u0938\u0935\u093e\u0932 \u0935\u093e\u0932\u0940 \u0936\u0930\u094d\u0924 \u091a\u0941\u0928\u0947\u0902 \u0914\u0930 \u092e\u093e\u0928 \u0920\u0940\u0915 \u0935\u0939\u0940 \u0921\u093e\u0932\u0947\u0902\u0964";
                case "Insert (Chart, Link, Table)": return "Chart \u092c\u0928\u093e\u0928\u0947 \u0938\u0947 \u092a\u0939\u0932\u0947 \u0938\u0939\u0940 data select \u0915\u0930\u0947\u0902; Chart Title / Legend / Data Labels chart select \u0915\u0930\u0928\u0947 \u092a\u0930 \u0906\u0928\u0947 \u0935\u093e\u0932\u0947 Chart tab \u0938\u0947 \u0932\u0917\u0924\u0947 \u0939\u0948\u0902\u0964";
                case "View": return "View tab \u092e\u0947\u0902 Freeze Panes, Gridlines, Headings \u0914\u0930 Zoom \u0939\u094b\u0924\u0947 \u0939\u0948\u0902\u0964";
                case "Data": return "Data tab \u092e\u0947\u0902 Filter, Sort \u0914\u0930 Data Validation \u0939\u094b\u0924\u0947 \u0939\u0948\u0902\u0964";
                // AN AREA WITH NO case HERE GETS A GENERIC HINT. FOR EXCEL THIS IS THE CELLS-GROUP
                // HINT, WHICH ALSO SERVES AS THE TEXT FOR Area'S OWN CATCH-ALL AREA.
                default: return excel ? "Home \u2192 Cells group \u0915\u0947 Format button \u092e\u0947\u0902 Row Height, Column Width, Hide \u0914\u0930 Tab Color \u0939\u094b\u0924\u0947 \u0939\u0948\u0902\u0964" : "\u092a\u094d\u0930\u0936\u094d\u0928 \u0927\u094d\u092f\u093e\u0928 \u0938\u0947 \u092a\u0922\u093c\u0947\u0902 \u0914\u0930 \u0935\u0939\u0940 option \u091a\u0941\u0928\u0947\u0902 \u091c\u093f\u0938\u0915\u093e \u0928\u093e\u092e \u092a\u094d\u0930\u0936\u094d\u0928 \u092e\u0947\u0902 \u0939\u0948\u0964";
            }
        }

        // -------------------------------------------------------
        // FRIENDLY NAMES FOR THE PROPERTY NAMES AND NUMERIC CODES OFFICE REPORTS
        // -------------------------------------------------------
        #region MAPS
        private static readonly Dictionary<string, string> TOGGLE = new Dictionary<string, string>() {
            { "Bold", "Bold" }, { "Italic", "Italic" }, { "StrikeThrough", "Strikethrough" }, { "DoubleStrikeThrough", "Double Strikethrough" },
            { "Subscript", "Subscript" }, { "Superscript", "Superscript" }, { "AllCaps", "All Caps" }, { "SmallCaps", "Small Caps" },
            { "Emboss", "Emboss" }, { "Engrave", "Engrave" }, { "Hidden", "Hidden" }, { "Strikethrough", "Strikethrough" }
        };
        /// <summary>
        /// MAPS THE WORD NOTE'S underline CODE TO A NAME. THE UNDERLINE CASE IN GotWord READS IT
        /// ONLY AFTER HANDLING 0 AND 9999999, AND AN UNLISTED CODE THERE GIVES NULL.
        /// </summary>
        private static readonly Dictionary<int, string> WUL = new Dictionary<int, string>() {
            { 0, "\u0915\u094b\u0908 Underline \u0928\u0939\u0940\u0902" },
            { 1, "Single" }, { 2, "Words only" }, { 3, "Double" }, { 4, "Dotted" }, { 6, "Thick" }, { 7, "Dash" }, { 9, "Dot-Dash" }, { 10, "Dot-Dot-Dash" }, { 11, "Wave" },
            { 20, "Dotted Heavy" }, { 23, "Dash Heavy" }, { 25, "Dot-Dash Heavy" }, { 26, "Dot-Dot-Dash Heavy" }, { 27, "Wave Heavy" },
            { 39, "Long Dash" }, { 43, "Double Wave" }, { 55, "Long Dash Heavy" }
        };
        /// <summary>
        /// MAPS THE WORD NOTE'S highlight CODE TO A NAME. LIKE WUL, ITS 0 ENTRY IS NEVER REACHED
        /// FROM GotWord, WHICH RETURNS EARLIER FOR 0. CODE 8 IS NOT LISTED AND GIVES NULL.
        /// </summary>
        private static readonly Dictionary<int, string> WHL = new Dictionary<int, string>() {
            { 0, "\u0915\u094b\u0908 Highlight \u0928\u0939\u0940\u0902" }, { 1, "Black" }, { 2, "Blue" }, { 3, "Turquoise" },
            { 4, "Bright Green" }, { 5, "Pink" }, { 6, "Red" }, { 7, "Yellow" }, { 9, "Dark Blue" }, { 10, "Teal" }, { 11, "Green" },
            { 12, "Violet" }, { 13, "Dark Red" }, { 14, "Dark Yellow" }, { 15, "Gray-50%" }, { 16, "Gray-25%" }
        };
        /// <summary>
        /// MAPS THE EXCEL NOTE'S chartType CODE, NEGATIVE CODES INCLUDED, TO A CHART NAME FOR THE
        /// chart_type CASE. A CODE MISSING HERE IS REPORTED AS A DIFFERENT CHART, SO ADDING A CHART
        /// KIND MEANS ADDING ITS CODE.
        /// </summary>
        private static readonly Dictionary<int, string> XCHART = new Dictionary<int, string>() {
            { 51, "Clustered Column" }, { 52, "Stacked Column" }, { 53, "100% Stacked Column" }, { 54, "3-D Clustered Column" }, { -4100, "3-D Column" },
            { 57, "Clustered Bar" }, { 58, "Stacked Bar" }, { 59, "100% Stacked Bar" }, { 60, "3-D Clustered Bar" },
            { 4, "Line" }, { 65, "Line with Markers" }, { 63, "Stacked Line" }, { -4101, "3-D Line" },
            { 5, "Pie" }, { 69, "Exploded Pie" }, { -4102, "3-D Pie" }, { -4120, "Doughnut" },
            { 1, "Area" }, { 76, "Stacked Area" }, { -4169, "Scatter" }, { -4151, "Radar" }
        };
        #endregion
    }
}
