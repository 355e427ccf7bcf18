/*
 * Turns hidden double-bracket tags in student text into real formatting in Word documents and
 * Excel sheets. HasMarkers and Strip work on plain strings. ApplyWord edits a live Word document
 * by finding each tag, applying its effect and deleting the tag text. For Excel, SplitExcel first
 * separates FMT lines from data rows into XlFmt records. ExcelCells, ExcelSizes and ExcelSheet
 * then each apply their own share of those records: cell formatting, sizes, and SHEET-level
 * settings. WordKinds and XlKinds are shared static sets that record which kinds of formatting
 * were applied; they are cleared by ApplyWord and SplitExcel.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Students input mein hidden tags likhte hain: [[B]]bold[[/B]], [[LINK=..]]..[[/LINK]],
    /// [[P left=1in]], [[PAGE ..]], Excel ke liye [[FMT range|spec]].
    /// Ye engine un tags ko Word/Excel mein asli formatting mein badal deta hai
    /// aur tags hata deta hai.
    /// </summary>
    internal static class PreFormat
    {
        /// <summary>
        /// Matches a tag only at the start of the input. Group 1 holds an optional slash for
        /// closing tags and group 2 holds the letters-only name. Group 3 holds an optional argument
        /// after '=' or ':', which cannot contain ']'. For example, "[[P left=1in]]" gives name "P"
        /// and argument "left=1in".
        /// </summary>
        private static readonly Regex Tag = new Regex(
            @"^\[\[(/?)([A-Za-z]+)(?:\s*[=:]\s*([^\]]*))?\]\]", RegexOptions.CultureInvariant);
        /// <summary>
        /// Names of tags that wrap a span of text and need a matching closing tag. P, PARA, PAGE
        /// and FMT are handled separately. Comparison ignores case, so "[[b]]" counts too.
        /// </summary>
        private static readonly HashSet<string> INLINE = new HashSet<string>(
            new[] { "B","I","U","S","DS","SUP","SUB","CAPS","SCAPS","HL","COLOR","SIZE","FONT","SHADE","LINK","COMMENT" },
            StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Returns true as soon as any line holds a recognised tag (inline, P/PARA, PAGE or FMT).
        /// Unknown bracketed words are ignored, so "[[foo]]" alone gives false. Null input or null
        /// lines give false.
        /// </summary>
        public static bool HasMarkers(IEnumerable<string> lines)
        {
            if (lines == null) return false;
            foreach (string l in lines)
            {
                if (l == null) continue;
                // Each "[[" occurrence is tried in turn, because the anchored Tag regex only
                // matches at the start of the substring it is given.
                int at = l.IndexOf("[[", StringComparison.Ordinal);
                while (at >= 0)
                {
                    // Closing tags match too, since only group 2 (the name) is checked. A lone
                    // "[[/B]]" therefore counts as a marker.
                    Match m = Tag.Match(l.Substring(at));
                    if (m.Success)
                    {
                        if (INLINE.Contains(m.Groups[2].Value) || IsPara(m.Groups[2].Value) || IsPage(m.Groups[2].Value)
                            || m.Groups[2].Value.Equals("FMT", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                    // Steps past the current "[[" so that the search always moves forward.
                    at = l.IndexOf("[[", at + 2, StringComparison.Ordinal);
                }
            }
            return false;
        }



        /// <summary>
        /// P and PARA are treated as the same paragraph tag, ignoring case.
        /// </summary>
        private static bool IsPara(string n)
        {
            return n.Equals("P", StringComparison.OrdinalIgnoreCase) ||
                   n.Equals("PARA", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPage(string n)
        {
            return n.Equals("PAGE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Formatting tags hata kar base text wapas deta hai.</summary>
        public static string Strip(string s)
        {
            // Null, empty and tag-free strings are returned unchanged, without running the regex.
            if (string.IsNullOrEmpty(s) || s.IndexOf("[[", StringComparison.Ordinal) < 0) return s;
            // Removes opening and closing forms of the inline, P, PARA and PAGE tags, together
            // with any argument. FMT lines are not touched here, and neither are unknown tag
            // names.
            return Regex.Replace(s,
                @"\[\[/?(?:B|I|U|S|DS|SUP|SUB|CAPS|SCAPS|HL|COLOR|SIZE|FONT|SHADE|LINK|COMMENT|P|PARA|PAGE)(?:\s*[=:]\s*[^\]]*)?\]\]",
                "", RegexOptions.IgnoreCase);
        }

        /// <summary>WORD: source mein likhe formatting tags ko asli hue TEXT par lagao.</summary>
        public static int ApplyWord(object doc)
        {
            // The set is cleared first, so after the call it lists only the kinds from this
            // document. A null doc returns 0 with the set already empty.
            WordKinds.Clear();
            if (doc == null) return 0;
            int applied = 0;
            try
            {
                // A quick check of the whole text avoids running Find at all when the document has
                // no "[[".
                string all = GradeKit.Str(OfficeLate.GetPath(doc, "Content", "Text"));
                if (all.IndexOf("[[", StringComparison.Ordinal) < 0) return 0;
                // cursor moves forward only past tags that stay in the text. When a tag is
                // deleted, the text after it shifts back, so the next search starts from the same
                // place.
                int cursor = 0;
                // The 600-pass cap bounds the loop even if a tag keeps being found without any
                // progress.
                for (int loop = 0; loop < 600; loop++)
                {
                    // The end offset is read again on every pass, because each deletion shortens
                    // the document.
                    int docEnd = GradeKit.Int(OfficeLate.GetPath(doc, "Content", "End"), 0);
                    int openAt = FindText(doc, "[[", cursor, docEnd);
                    if (openAt < 0) break;
                    // Only up to 400 characters after "[[" are read. A tag whose argument runs
                    // longer than that fails to match and is skipped as plain text.
                    object head = GradeKit.C(doc, "Range", openAt, Math.Min(openAt + 400, docEnd));
                    string headText = GradeKit.Str(GradeKit.G(head, "Text"));
                    Match tm = Tag.Match(headText);
                    // A "[[" that does not start a valid tag is stepped over and left in the
                    // document.
                    if (!tm.Success) { cursor = openAt + 2; continue; }
                    string name = tm.Groups[2].Value.ToUpperInvariant();
                    string arg = tm.Groups[3].Success ? tm.Groups[3].Value.Trim() : "";
                    int afterOpen = openAt + tm.Length;
                    // A closing tag with a known name but no earlier opening tag is deleted. An
                    // unknown one is left in place and skipped.
                    if (tm.Groups[1].Value == "/")   // stray closing tag
                    {
                        if (INLINE.Contains(name) || IsPara(name) || IsPage(name))
                        {
                            Del(doc, openAt, afterOpen);
                            Log("pre: akela band marker hataya [[/" + name + "]]");
                        }
                        else cursor = afterOpen;
                        continue;
                    }
                    // Inline case. Example: with "[[B]]hi[[/B]]" at offset 0, afterOpen is 5,
                    // closeAt is 7 and closeEnd is 13. The span 7–13 is deleted, then 5–7 is made
                    // bold, then 0–5 is deleted, which leaves a bold "hi" at 0–2.
                    if (INLINE.Contains(name))
                    {
                        // The search runs only from after the opening tag to the end of the
                        // document, so tags of the same name are not paired across nesting.
                        int closeAt = FindText(doc, "[[/" + tm.Groups[2].Value + "]]", afterOpen, docEnd);
                        // Without a closing tag, only the opening tag is removed and no formatting
                        // is applied.
                        if (closeAt < 0)
                        {
                            Del(doc, openAt, afterOpen);
                            Log("pre: [[" + name + "]] band nahi hua — chhod diya");
                            continue;
                        }
                        int closeEnd = closeAt + ("[[/" + tm.Groups[2].Value + "]]").Length;
                        Del(doc, closeAt, closeEnd);                 // pehle close (offsets bache rahein)
                        // Empty content such as "[[B]][[/B]]" loses both tags but is not counted
                        // or recorded.
                        if (closeAt > afterOpen)
                        {
                            object r = GradeKit.C(doc, "Range", afterOpen, closeAt);
                            // A failure in one tag is logged and the loop goes on, but the tag
                            // text is still removed below.
                            try { Inline(doc, r, name, arg); applied++; WordKinds.Add(name); }
                            catch (Exception ex) { Log("pre: " + name + " fail: " + ex.Message); }
                        }
                        // The opening tag is deleted last. Its offsets lie before everything else
                        // that was changed, so they are still correct at this point.
                        Del(doc, openAt, afterOpen);
                    }
                    else if (IsPara(name))
                    {
                        // The paragraph holding the tag is taken before the tag is deleted, so
                        // that Para formats the paragraph the tag sat in.
                        object pr = GradeKit.I(GradeKit.G(GradeKit.C(doc, "Range", openAt, afterOpen), "Paragraphs"), 1);
                        Del(doc, openAt, afterOpen);
                        try { Para(pr, arg); applied++; }
                        catch (Exception ex) { Log("pre: P fail: " + ex.Message); }
                    }
                    else if (IsPage(name))
                    {
                        // PAGE tags also take their paragraph first, so that an empty paragraph
                        // left behind by the deletion can be recognised.
                        object pr = GradeKit.I(GradeKit.G(GradeKit.C(doc, "Range", openAt, afterOpen), "Paragraphs"), 1);
                        Del(doc, openAt, afterOpen);
                        // Word jo khaali paragraph mark chhodta hai use bhi mita do
                        if (GradeKit.Str(GradeKit.P(pr, "Range", "Text")) == "\r"
                            && GradeKit.Int(OfficeLate.GetPath(doc, "Paragraphs", "Count"), 1) > 1)
                        {
                            try { GradeKit.C(GradeKit.G(pr, "Range"), "Delete"); } catch { }
                        }
                        // Page settings apply to the whole document, not to the paragraph where
                        // the tag appeared.
                        try { Page(doc, arg); applied++; }
                        catch (Exception ex) { Log("pre: PAGE fail: " + ex.Message); }
                    }
                    else
                    {
                        // The unknown tag stays in the text, and searching resumes after it.
                        cursor = afterOpen;   // anjaan tag — chhod do
                    }
                }
            }
            catch (Exception ex) { Log("pre: word fail: " + ex); }
            if (applied > 0) Log("pre: word me " + applied + " formatting pehle se lagayi");
            return applied;
        }

        // ------------------------------------------------------------- Word helpers

        private static int FindText(object doc, string text, int from, int end)
        {
            // An empty or reversed window means there is nothing to search.
            if (from >= end) return -1;
            object r = GradeKit.C(doc, "Range", from, end);
            object f = GradeKit.G(r, "Find");
            // Any earlier formatting or option state on the Find object is reset. The search is
            // literal, ignores case and does not wrap past the window.
            GradeKit.C(f, "ClearFormatting");
            GradeKit.S(f, "Text", text);
            GradeKit.S(f, "Forward", true);
            GradeKit.S(f, "Wrap", 0);
            GradeKit.S(f, "MatchCase", false);
            GradeKit.S(f, "MatchWholeWord", false);
            GradeKit.S(f, "MatchWildcards", false);
            GradeKit.S(f, "Format", false);
            // When Execute succeeds, Word moves r onto the match, so r's Start is the match
            // offset.
            if (!GradeKit.Tri(GradeKit.C(f, "Execute"))) return -1;
            int st = GradeKit.Int(GradeKit.G(r, "Start"), -1);
            // A hit outside [from, end) is treated as not found.
            if (st < from || st >= end) return -1;   // Execute ne range bahar dhundh liya ho to bhi wapas na do
            return st;
        }

        /// <summary>
        /// A span with b &lt;= a is ignored. Otherwise its text is replaced with an empty string,
        /// which shifts everything after it back by b − a.
        /// </summary>
        private static void Del(object doc, int a, int b)
        {
            if (b <= a) return;
            GradeKit.S(GradeKit.C(doc, "Range", a, b), "Text", "");
        }

        /// <summary>
        /// Applies one inline tag to range r. The caller has already checked the name against
        /// INLINE, so each name has a case here. For COLOR, SHADE and SIZE, an argument that cannot
        /// be parsed leaves the range unchanged.
        /// </summary>
        private static void Inline(object doc, object r, string name, string arg)
        {
            object f = GradeKit.G(r, "Font");
            switch (name)
            {
                case "B": GradeKit.S(f, "Bold", -1); break;
                case "I": GradeKit.S(f, "Italic", -1); break;
                // "[[U]]" with no argument uses code 1, which is also what UlCode returns for any
                // unknown style name.
                case "U": GradeKit.S(f, "Underline", arg == "" ? 1 : UlCode(arg)); break;
                case "S": GradeKit.S(f, "StrikeThrough", -1); break;
                case "DS": GradeKit.S(f, "DoubleStrikeThrough", -1); break;
                case "SUP": GradeKit.S(f, "Superscript", -1); break;
                case "SUB": GradeKit.S(f, "Subscript", -1); break;
                case "CAPS": GradeKit.S(f, "AllCaps", -1); break;
                case "SCAPS": GradeKit.S(f, "SmallCaps", -1); break;
                // Highlight is set on the range, not the font. It defaults to yellow, which HlCode
                // resolves through its default branch.
                case "HL": GradeKit.S(r, "HighlightColorIndex", HlCode(arg == "" ? "yellow" : arg)); break;
                case "COLOR":
                    {
                        // A negative result from Bgr means the colour text was not understood, so
                        // nothing is set.
                        int bgr = GradePlus.Bgr(arg);
                        if (bgr >= 0) GradeKit.S(f, "Color", bgr);
                        break;
                    }
                case "SIZE":
                    {
                        double d = GradeKit.ParseD(arg, double.NaN);
                        // Both Size and SizeBi get the same value, so complex-script text follows
                        // the same size.
                        if (!double.IsNaN(d)) { GradeKit.S(f, "Size", (float)d); GradeKit.S(f, "SizeBi", (float)d); }
                        break;
                    }
                case "FONT":
                    if (arg != "") GradeKit.S(f, "Name", arg);
                    break;
                case "SHADE":
                    {
                        int bgr = GradePlus.Bgr(arg == "" ? "yellow" : arg);
                        if (bgr >= 0) GradeKit.S(GradeKit.G(r, "Shading"), "BackgroundPatternColor", bgr);
                        break;
                    }
                case "LINK":
                    {
                        string url = arg == "" ? "https://www.obdelor.example" : arg;
                        if (!url.Contains("://") && !url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) url = "http://" + url;
                        GradeKit.C(GradeKit.G(doc, "Hyperlinks"), "Add", r, url);
                        break;
                    }
                case "COMMENT":
                    // An empty argument still adds a comment, with the text "Comment".
                    GradeKit.C(GradeKit.G(doc, "Comments"), "Add", r, arg == "" ? "Comment" : arg);
                    break;
            }
        }

        /// <summary>
        /// Turns an underline style name, after GradeKit.Key normalisation, into the numeric code
        /// passed to Underline. Aliases such as "dash"/"dashed" and "wave"/"wavy" share a code.
        /// </summary>
        private static int UlCode(string v)
        {
            switch (GradeKit.Key(v)) { case "double": return 3; case "dotted": return 4;
                case "thick": return 6; case "dashed": case "dash": return 7;
                case "wavy": case "wave": return 11; case "words": return 2; default: return 1; }
        }

        /// <summary>
        /// Turns a highlight colour name into a HighlightColorIndex code. "yellow" and every
        /// unlisted name fall through to 7.
        /// </summary>
        private static int HlCode(string v)
        {
            switch (GradeKit.Key(v))
            {
                case "bright_green": case "green": return 4; case "turquoise": case "cyan": return 3;
                case "pink": return 5; case "blue": return 2; case "red": return 6; case "teal": return 10;
                case "violet": return 12; case "gray": case "gray25": case "gray_25": return 16;
                default: return 7;
            }
        }

        /// <summary>
        /// Applies each key/value item from the P tag's argument to one paragraph, in order, so a
        /// later item can override an earlier one.
        /// </summary>
        private static void Para(object para, string arg)
        {
            foreach (GradePlus.Item it in GradePlus.Spec(arg))
            {
                string b = it.Base, v = it.Val;
                // The kind is recorded before the switch, so items that fail or are not understood
                // are still listed. Aliases are folded together, so left/right/first/hanging all
                // become "P:indent".
                WordKinds.Add("P:" + (b == "left" || b == "right" || b == "first" || b == "hanging" ? "indent"
                    : b == "line" || b == "linespacing" ? "spacing"
                    : b == "shading" ? "shade"
                    : b == "bullet" || b == "bullets" || b == "number" || b == "numbering" ? "list" : b));
                switch (b)
                {
                    case "align":
                        { string a = GradeKit.Key(v);
                          // Any alignment other than center, right or justify, including an empty
                          // one, gives 0.
                          GradeKit.S(para, "Alignment", a == "center" ? 1 : a == "right" ? 2 : a == "justify" ? 3 : 0); break; }
                    case "indent": case "left":
                        GradeKit.S(para, "LeftIndent", (float)GradePlus.Len(v, 72)); break;
                    case "right":
                        GradeKit.S(para, "RightIndent", (float)GradePlus.Len(v, 72)); break;
                    case "first":
                        GradeKit.S(para, "FirstLineIndent", (float)GradePlus.Len(v, 72)); break;
                    case "hanging":
                        { float p = (float)GradePlus.Len(v, 72);
                          // Hanging indent sets LeftIndent to p and FirstLineIndent to −p, so the
                          // first line starts p to the left of the rest.
                          GradeKit.S(para, "LeftIndent", p); GradeKit.S(para, "FirstLineIndent", -p); break; }
                    case "line": case "spacing": case "linespacing":
                        { double m = GradeKit.ParseD(v, double.NaN);
                          // A multiple within 0.01 of 1 uses rule 0. Any other value uses rule 5
                          // with LineSpacing set to 12 × m, so "1.5" gives 18 and "2" gives 24.
                          // Text that cannot be parsed changes nothing.
                          if (!double.IsNaN(m)) { if (Math.Abs(m - 1) < 0.01) { GradeKit.S(para, "LineSpacingRule", 0); }
                              else { GradeKit.S(para, "LineSpacingRule", 5); GradeKit.S(para, "LineSpacing", (float)(12 * m)); } }
                          break; }
                    case "before":
                        // Before and after spacing fall back to 0 when the value cannot be parsed.
                        GradeKit.S(para, "SpaceBefore", (float)GradeKit.ParseD(v, 0)); break;
                    case "after":
                        GradeKit.S(para, "SpaceAfter", (float)GradeKit.ParseD(v, 0)); break;
                    case "shade": case "shading":
                        { int bgr = GradePlus.Bgr(v == "" ? "yellow" : v);
                          if (bgr >= 0) GradeKit.S(GradeKit.G(para, "Shading"), "BackgroundPatternColor", bgr); break; }
                    case "border":
                        { object bd = GradeKit.G(para, "Borders"); string a = GradeKit.Key(v);
                          // An empty value or "box" enables all borders. Otherwise one edge index
                          // is chosen, and "bottom" and any unknown side both fall to −3.
                          if (a == "" || a == "box") GradeKit.S(bd, "Enable", -1);
                          else { int idx = a == "top" ? -1 : a == "left" ? -2 : a == "right" ? -4 : -3;
                              GradeKit.S(GradeKit.I(bd, idx), "LineStyle", 1); }
                          break; }
                    case "bullet": case "bullets":
                        GradeKit.C(GradeKit.P(para, "Range", "ListFormat"), "ApplyBulletDefault"); break;
                    case "number": case "numbering":
                        GradeKit.C(GradeKit.P(para, "Range", "ListFormat"), "ApplyNumberDefault"); break;
                    case "style":
                        { string a = GradeKit.Key(v);
                          // Only the listed style names map to a built-in style index. Others give
                          // 0, and the style is left as it was.
                          int sty = a == "heading1" ? -2 : a == "heading2" ? -3 : a == "heading3" ? -4 :
                              a == "title" ? -63 : a == "subtitle" ? -75 : a == "quote" ? -181 : a == "intense_quote" ? -182 : 0;
                          if (sty != 0) GradeKit.S(para, "Style", sty); break; }
                    default:
                        Log("pre: P '" + b + "' samajh nahi aaya"); break;
                }
            }
        }

        /// <summary>
        /// Applies each PAGE item. Layout items (border, columns, gutter, orientation, margins)
        /// loop over every section. Header, footer and page number touch only the first header or
        /// footer of section 1.
        /// </summary>
        private static void Page(object doc, string arg)
        {
            object secs = GradeKit.G(doc, "Sections");
            // The section count is kept at a minimum of 1, so the loops run at least once even if
            // the count cannot be read.
            int n = Math.Max(1, GradeKit.Int(GradeKit.G(secs, "Count"), 1));
            foreach (GradePlus.Item it in GradePlus.Spec(arg))
            {
                string b = it.Base, v = it.Val;
                // The kind is recorded before the switch, with aliases folded together, so
                // page_color becomes "PAGE:color".
                WordKinds.Add("PAGE:" + (b == "page_color" ? "color" : b == "page_border" ? "border"
                    : b == "margin" ? "margins" : b == "page_number" ? "pagenumber" : b));
                switch (b)
                {
                    case "color": case "page_color":
                        {
                            int bgr = GradePlus.Bgr(v == "" ? "yellow" : v);
                            // An unrecognised colour leaves the background unchanged.
                            if (bgr < 0) break;
                            object fill = GradeKit.P(doc, "Background", "Fill");
                            GradeKit.S(GradeKit.G(fill, "ForeColor"), "RGB", bgr);
                            GradeKit.S(fill, "Visible", -1);
                            GradeKit.C(fill, "Solid");
                            // Turning on background display lets the colour show in the window. A
                            // failure here, for example when there is no active window, is
                            // ignored.
                            try { GradeKit.S(OfficeLate.GetPath(doc, "ActiveWindow", "View"), "DisplayBackgrounds", true); }
                            catch { }
                            break;
                        }
                    case "border": case "page_border":
                        for (int k = 1; k <= n; k++)
                        {
                            object bd = GradeKit.G(GradeKit.I(secs, k), "Borders");
                            GradeKit.S(bd, "Enable", -1);
                            // The shadow is added only when the value is "shadow". Any other value
                            // just enables the borders.
                            if (GradeKit.Key(v) == "shadow") GradeKit.S(bd, "Shadow", true);
                        }
                        break;
                    case "columns":
                        { int c = GradeKit.Int(v, 2);
                          for (int k = 1; k <= n; k++)
                              GradeKit.C(GradeKit.P(GradeKit.I(secs, k), "PageSetup", "TextColumns"), "SetCount", c);
                          break; }
                    case "gutter":
                        for (int k = 1; k <= n; k++)
                            GradeKit.S(GradeKit.P(GradeKit.I(secs, k), "PageSetup"), "Gutter", (float)GradePlus.Len(v, 72));
                        break;
                    case "orientation":
                        for (int k = 1; k <= n; k++)
                            GradeKit.S(GradeKit.P(GradeKit.I(secs, k), "PageSetup"), "Orientation", GradeKit.Key(v) == "landscape" ? 1 : 0);
                        break;
                    case "margin": case "margins":
                        { float mg = (float)GradePlus.Len(v, 72);
                          for (int k = 1; k <= n; k++)
                          {
                              object ps = GradeKit.P(GradeKit.I(secs, k), "PageSetup");
                              GradeKit.S(ps, "TopMargin", mg); GradeKit.S(ps, "BottomMargin", mg);
                              GradeKit.S(ps, "LeftMargin", mg); GradeKit.S(ps, "RightMargin", mg);
                          }
                          break; }
                    case "header":
                        // Header and footer text replace whatever the first header or footer of
                        // section 1 already held.
                        GradeKit.S(GradeKit.G(GradeKit.I(GradeKit.G(GradeKit.I(secs, 1), "Headers"), 1), "Range"), "Text", v);
                        break;
                    case "footer":
                        GradeKit.S(GradeKit.G(GradeKit.I(GradeKit.G(GradeKit.I(secs, 1), "Footers"), 1), "Range"), "Text", v);
                        break;
                    case "pagenumber": case "page_number":
                        GradeKit.C(GradeKit.G(GradeKit.I(GradeKit.G(GradeKit.I(secs, 1), "Footers"), 1), "PageNumbers"), "Add", 1, true);
                        break;
                    default:
                        Log("pre: PAGE '" + b + "' samajh nahi aaya"); break;
                }
            }
        }

        // --------------------------------------------------------------- EXCEL
        /// <summary>Pura Excel blob: [[FMT range|spec]] lines alag karo, baaki data rows wapas do.</summary>
        public static List<XlFmt> SplitExcel(IList<string> rows, out List<string> data)
        {
            // XlKinds is reset here, so that the FMT calls that follow record only the kinds from
            // this blob.
            XlKinds.Clear();
            List<XlFmt> fmts = new List<XlFmt>();
            data = new List<string>();
            if (rows == null) return fmts;
            foreach (string raw in rows)
            {
                // The trim applies only to the FMT check. Non-FMT rows are passed to data as they
                // came, so a null row stays null.
                string line = (raw ?? "").Trim();
                if (line.StartsWith("[[FMT", StringComparison.OrdinalIgnoreCase))
                {
                    // The text after "[[FMT" is taken as is, except that a leading ':' and spaces
                    // are trimmed, so "[[FMT: A1|bold]]" gives the range "A1". Without a
                    // '|', the first space separates the range from the spec, as in "[[FMT A1
                    // bold]]".
                    string arg = line.Substring(5);
                    // The last "]]" is used as the end, so an argument may itself contain "]]".
                    // Text after it is dropped.
                    int close = arg.LastIndexOf("]]", StringComparison.Ordinal);
                    if (close >= 0) arg = arg.Substring(0, close);
                    arg = arg.Trim().TrimStart(':').Trim();
                    string range, spec;
                    int bar = arg.IndexOf('|');
                    // Example: "[[FMT A1|bold]]" gives arg "A1|bold", range "A1" and spec "bold".
                    // Everything after the first '|' is left as the spec, including further bars.
                    if (bar >= 0) { range = arg.Substring(0, bar).Trim(); spec = arg.Substring(bar + 1); }
                    else
                    {   // [[FMT A1 bold]]
                        int sp = arg.IndexOf(' ');
                        // With no space at all, the whole argument becomes the range and the spec
                        // is empty.
                        range = sp > 0 ? arg.Substring(0, sp).Trim() : arg;
                        spec = sp > 0 ? arg.Substring(sp + 1) : "";
                    }
                    // A line with an empty range is dropped and does not appear in either list. A
                    // target of "SHEET" marks sheet-level settings.
                    if (range != "") fmts.Add(new XlFmt { Target = range.Trim(':').Trim(), Items = GradePlus.Spec(spec) });
                }
                else data.Add(raw);
            }
            return fmts;
        }

        /// <summary>
        /// Applies cell-level items for every target except SHEET, and returns how many items
        /// succeeded. Width and height are left to ExcelSizes.
        /// </summary>
        public static int ExcelCells(object ws, List<XlFmt> fmts)
        {
            int applied = 0;
            if (fmts == null) return 0;
            foreach (XlFmt f in fmts)
            {
                if (IsSheet(f.Target)) continue;      // SHEET: line ka alag raasta
                // A target that does not resolve to a range is logged and skipped.
                object r = GradeKit.C(ws, "Range", f.Target);
                if (r == null) { Log("pre: Excel range '" + f.Target + "' nahi mila"); continue; }
                foreach (GradePlus.Item it in f.Items)
                {
                    if (it.Base == "width" || it.Base == "height") continue;   // ExcelSizes mein
                    // Each item is tried on its own, so one failure does not stop the rest. Only
                    // successful items are counted and recorded in XlKinds.
                    try { XlCell(ws, r, it); applied++; XlKinds.Add(it.Base); }
                    catch (Exception ex) { Log("pre: Excel " + it + " fail: " + ex.Message); }
                }
            }
            if (applied > 0) Log("pre: Excel me " + applied + " formatting pehle se lagayi");
            return applied;
        }

        /// <summary>Column width & row height alag se lagao.</summary>
        public static void ExcelSizes(object ws, List<XlFmt> fmts)
        {
            // Unlike ExcelCells, a range that fails to resolve is not checked here. Any error
            // while setting size is silently ignored.
            if (fmts == null) return;
            foreach (XlFmt f in fmts)
            {
                if (IsSheet(f.Target)) continue;
                object r = GradeKit.C(ws, "Range", f.Target);
                foreach (GradePlus.Item it in f.Items)
                    try
                    {
                        // Width and height apply to whole columns or rows. Values that cannot be
                        // parsed fall back to 10 and 15.
                        if (it.Base == "width") GradeKit.S(GradeKit.G(r, "EntireColumn"), "ColumnWidth", GradeKit.ParseD(it.Val, 10));
                        if (it.Base == "height") GradeKit.S(GradeKit.G(r, "EntireRow"), "RowHeight", GradeKit.ParseD(it.Val, 15));
                    }
                    catch { }
            }
        }

        /// <summary>
        /// Applies SHEET-target items. View settings go to the application's active window, not to
        /// ws, while tab colour, filter, print area and protection go to ws.
        /// </summary>
        public static void ExcelSheet(object app, object ws, List<XlFmt> fmts)
        {
            if (fmts == null) return;
            // Protection is held until every other sheet setting has been applied, so that none of
            // them is blocked by a protected sheet.
            bool protectAfter = false;      // protect sab sheet settings ke baad
            foreach (XlFmt f in fmts)
            {
                if (!IsSheet(f.Target)) continue;
                foreach (GradePlus.Item it in f.Items)
                {
                    try
                    {
                        // Recorded before the switch, so failed or unknown items still appear as
                        // "sheet:" kinds.
                        XlKinds.Add("sheet:" + it.Base);
                        object win = GradeKit.G(app, "ActiveWindow");
                        string b = it.Base;
                        switch (b)
                        {
                            case "freeze":
                                {   // "A2" freeze row1 ke baad, "B1" freeze column A ke baad
                                    // Example: "B3" gives column 2 and row 3, so SplitColumn is 1
                                    // and SplitRow is 2, which freezes column A and rows 1–2. An
                                    // empty value uses "A2". Multi-letter columns build up base-26
                                    // style, so "AA" is 27.
                                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match((it.Val == "" ? "A2" : it.Val).ToUpperInvariant(), @"^([A-Z]{1,3})(\d+)$");
                                    if (!m.Success) break;
                                    int col = 0;
                                    string letter = m.Groups[1].Value;
                                    for (int ci = 0; ci < letter.Length; ci++) col = col * 26 + (letter[ci] - 'A' + 1);
                                    // Existing panes are unfrozen first, so the new split replaces
                                    // them instead of combining with them.
                                    GradeKit.S(win, "FreezePanes", false);
                                    GradeKit.S(win, "SplitColumn", col - 1);
                                    GradeKit.S(win, "SplitRow", int.Parse(m.Groups[2].Value) - 1);
                                    GradeKit.S(win, "FreezePanes", true);
                                    break;
                                }
                            case "zoom":
                                GradeKit.S(win, "Zoom", GradeKit.Int(it.Val, 100)); break;
                            case "gridlines":
                                // Gridlines stay on for any value except "off" or "false".
                                GradeKit.S(win, "DisplayGridlines", GradeKit.Key(it.Val) != "off" && GradeKit.Key(it.Val) != "false"); break;
                            case "tab_color": case "tabcolor":
                                { int bgr = GradePlus.Bgr(it.Val);
                                  if (bgr >= 0) GradeKit.S(GradeKit.G(ws, "Tab"), "Color", bgr); break; }
                            case "filter": case "autofilter":
                                // An empty value puts the filter on A1.
                                GradeKit.C(GradeKit.C(ws, "Range", it.Val == "" ? "A1" : it.Val), "AutoFilter"); break;
                            case "printarea": case "print_area":
                                GradeKit.S(GradeKit.G(ws, "PageSetup"), "PrintArea", it.Val); break;
                            case "protect":
                                protectAfter = true; break;
                            default:
                                Log("pre: SHEET '" + it.Base + "' samajh nahi aaya"); break;
                        }
                    }
                    catch (Exception ex) { Log("pre: SHEET " + it + " fail: " + ex.Message); }
                }
            }
            if (protectAfter)
                try { GradeKit.C(ws, "Protect"); } catch (Exception ex) { Log("pre: protect fail: " + ex.Message); }
        }

        /// <summary>SHEET: wali line sheet-level settings hoti hai (freeze/zoom/gridlines/tab_color/protect/filter).</summary>
        private static bool IsSheet(string t)
        {
            return string.Equals(t, "SHEET", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Applies one cell item to range r. Unknown item names are logged, and no exception is
        /// thrown for them.
        /// </summary>
        private static void XlCell(object ws, object r, GradePlus.Item it)
        {
            object f = GradeKit.G(r, "Font");
            string v = it.Val;
            switch (it.Base)
            {
                case "bold": GradeKit.S(f, "Bold", true); break;
                case "italic": GradeKit.S(f, "Italic", true); break;
                // "double" picks one code. Any other value, including an empty one, uses 2.
                case "underline": GradeKit.S(f, "Underline", GradeKit.Key(v) == "double" ? -4119 : 2); break;
                case "strike": case "strikethrough": GradeKit.S(f, "Strikethrough", true); break;
                case "color":
                    { int bgr = GradePlus.Bgr(v); if (bgr >= 0) GradeKit.S(f, "Color", bgr); break; }
                case "size": GradeKit.S(f, "Size", GradeKit.ParseD(v, 11)); break;
                case "font": if (v != "") GradeKit.S(f, "Name", v); break;
                case "fill":
                    { int bgr = GradePlus.Bgr(v == "" ? "yellow" : v);
                      if (bgr >= 0) GradeKit.S(GradeKit.G(r, "Interior"), "Color", bgr); break; }
                case "border":
                    {
                        string where = GradeKit.Key(v);
                        object b = GradeKit.G(r, "Borders");
                        // An empty value or "all" lines each of the six border indexes 7–12 one at
                        // a time, ignoring a failure on any single edge. "bottom" sets only index
                        // 9, "thick" draws a heavy outline, and anything else draws a normal
                        // outline.
                        if (where == "" || where == "all")
                        {
                            int[] edges = { 7, 8, 9, 10, 11, 12 };
                            for (int k = 0; k < edges.Length; k++)
                                try { GradeKit.S(GradeKit.I(b, edges[k]), "LineStyle", 1); GradeKit.S(GradeKit.I(b, edges[k]), "Weight", 2); }
                                catch { }
                        }
                        else if (where == "bottom") GradeKit.S(GradeKit.I(b, 9), "LineStyle", 1);
                        else if (where == "thick") GradeKit.C(r, "BorderAround", 1, -4138);
                        else GradeKit.C(r, "BorderAround", 1, 2);
                        break;
                    }
                case "merge": GradeKit.S(r, "MergeCells", true); break;
                // "center" merges the range and centres it across the merge, using the same code
                // that "align=center" uses.
                case "center": GradeKit.S(r, "MergeCells", true); GradeKit.S(r, "HorizontalAlignment", -4108); break;
                case "wrap": GradeKit.S(r, "WrapText", true); break;
                case "align":
                    { string a = GradeKit.Key(v);
                      // Unknown alignment names give 1.
                      GradeKit.S(r, "HorizontalAlignment", a == "center" ? -4108 : a == "right" ? -4152 : a == "left" ? -4131 : 1); break; }
                case "valign":
                    { string a = GradeKit.Key(v);
                      GradeKit.S(r, "VerticalAlignment", a == "top" ? -4160 : a == "bottom" ? -4107 : -4108); break; }
                case "numfmt": case "number_format":
                    { string k = GradeKit.Key(v);
                      // Known names map to preset patterns. Any other value is used directly as an
                      // Excel number-format string.
                      string fmt = k == "currency" ? "\"₹\"#,##0.00" : k == "percent" ? "0%" :
                          k == "comma" ? "#,##0.00" : k == "date" ? "dd-mm-yyyy" : v;
                      GradeKit.S(r, "NumberFormat", fmt); break; }
                case "indent":
                    GradeKit.S(r, "IndentLevel", GradeKit.Int(v, 1)); break;
                case "orientation":
                    GradeKit.S(r, "Orientation", GradeKit.Int(v, 90)); break;
                case "comment":
                    { object cell = GradeKit.I(GradeKit.G(r, "Cells"), 1);
                      try { GradeKit.C(cell, "ClearComments"); } catch { }
                      GradeKit.C(cell, "AddComment", v == "" ? "Note" : v); break; }
                case "link": case "hyperlink":
                    { string url = v == "" ? "https://www.obdelor.example" : v;
                      if (!url.Contains("://")) url = "http://" + url;
                      GradeKit.C(GradeKit.G(ws, "Hyperlinks"), "Add", GradeKit.I(GradeKit.G(r, "Cells"), 1), url); break; }
                case "cf":
                    {
                        // Example: "greater:100" gives kind "greater" and formula "=100".
                        // "less:50" uses operator 6. With no value after ':' the formula is "=0".
                        // Names other than less or equal fall back to the greater operator 5.
                        string[] parts = v.Split(':');
                        string kind = GradeKit.Key(parts[0]);
                        object fc = GradeKit.G(r, "FormatConditions");
                        if (kind == "databar" || kind == "data_bar") GradeKit.C(fc, "AddDatabar");
                        else if (kind == "colorscale" || kind == "color_scale") GradeKit.C(fc, "AddColorScale", 3);
                        else
                        {
                            int op = kind == "less" ? 6 : kind == "equal" ? 3 : 5;   // less / equal / default greater
                            object rule = GradeKit.C(fc, "Add", 1, op, "=" + (parts.Length > 1 ? parts[1] : "0"));
                            GradeKit.S(GradeKit.G(rule, "Interior"), "Color", GradePlus.Bgr("#FFC7CE"));
                        }
                        break;
                    }
                case "validation":
                    {
                        // Example: "list:A,B,C" gives the list "A,B,C". Anything else gives
                        // "Yes,No". Existing validation is deleted first so that the new rule can
                        // be added.
                        string list = v.StartsWith("list", StringComparison.OrdinalIgnoreCase) && v.IndexOf(':') > 0 ? v.Substring(v.IndexOf(':') + 1) : "Yes,No";
                        object val = GradeKit.G(r, "Validation");
                        try { GradeKit.C(val, "Delete"); } catch { }
                        GradeKit.C(val, "Add", 3, 1, 1, list);
                        break;
                    }
                case "hiderows":
                    GradeKit.S(GradeKit.G(r, "EntireRow"), "Hidden", true); break;
                case "hidecolumns": case "hidecols":
                    GradeKit.S(GradeKit.G(r, "EntireColumn"), "Hidden", true); break;
                default:
                    Log("pre: FMT '" + it.Base + "' samajh nahi aaya"); break;
            }
        }

        /// <summary>
        /// Logging failures are swallowed, so a broken log never interrupts formatting.
        /// </summary>
        private static void Log(string s) { try { DialogRescue.Log(s); } catch { } }

        /// <summary>Jo Word formatting [[TAG]] se lagayi gayi uske kinds yahan darj hain.</summary>
        public static readonly HashSet<string> WordKinds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Jo Excel formatting [[FMT]] se lagayi gayi uske kinds yahan darj hain.</summary>
        public static readonly HashSet<string> XlKinds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One parsed FMT line. Target is the range text or "SHEET", and Items are the spec entries
        /// parsed by GradePlus.Spec.
        /// </summary>
        public sealed class XlFmt
        {
            public string Target;
            public List<GradePlus.Item> Items;
        }
    }
}
