// Stand-in for Microsoft Word (README): ranges over a WordDocument and the font, paragraph
// format and find objects that read and change them. Ranges are 0-based [Start, End).
using System;
using System.Globalization;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIns
{
    public class WordRange : Range
    {
        internal readonly WordDocument Doc;
        private int _s, _e;
        private WordFind _find;

        internal WordRange(WordDocument doc, int s, int e)
        {
            Doc = doc;
            Span(s, e);
        }

        internal void Span(int s, int e)
        {
            _s = Doc.Clamp(s);
            _e = Math.Max(_s, Doc.Clamp(e));
        }

        public int Start
        {
            get { return Doc.Clamp(_s); }
            set { _s = Doc.Clamp(value); if (_e < _s) _e = _s; }
        }

        public int End
        {
            get { return Math.Max(Start, Doc.Clamp(_e)); }
            set { _e = Doc.Clamp(value); if (_s > _e) _s = _e; }
        }

        /// <summary>Setting the text replaces the range and spans the range over the new text.</summary>
        public string Text
        {
            get { return Doc.Slice(Start, End); }
            set { int s = Start; Span(s, s + Doc.Replace(s, End, value)); }
        }

        public Font Font { get { return new WordFont(this); } }
        public WordParaFormat ParagraphFormat { get { return new WordParaFormat(this); } }
        public Paragraphs Paragraphs { get { return new WordParagraphs(Doc, Start, End); } }
        public Range Duplicate { get { return new WordRange(Doc, Start, End); } }
        public Find Find { get { return _find ?? (_find = new WordFind(this)); } }

        /// <summary>0 = no highlight; WdColorIndex otherwise.</summary>
        public WdColorIndex HighlightColorIndex
        {
            get { object v = Doc.CharCommon(Start, End, "Highlight"); return (WdColorIndex)(v == null ? WordDocument.Undefined : (int)v); }
            set { Doc.CharApply(Start, End, "Highlight", (int)value); }
        }

        /// <summary>WdCharacterCase: 0 lower, 1 upper, 2 each word capitalised, 4 sentence case, 5 toggled.</summary>
        public int Case
        {
            // Word's Range.Case can also be read; here it is write-only. Values Word accepts
            // beyond 0, 1, 2, 4 and 5, such as wdNextCase, throw here instead.
            set
            {
                string t = Text;
                char[] c = t.ToCharArray();
                bool start = true;   // at a word start (2) or a sentence start (4)
                for (int i = 0; i < c.Length; i++)
                {
                    char ch = t[i];
                    switch (value)
                    {
                        case 0: c[i] = char.ToLowerInvariant(ch); break;
                        case 1: c[i] = char.ToUpperInvariant(ch); break;
                        case 5: c[i] = char.IsUpper(ch) ? char.ToLowerInvariant(ch) : char.ToUpperInvariant(ch); break;
                        case 2: case 4:
                            c[i] = start && char.IsLetter(ch) ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch);
                            if (char.IsLetter(ch)) start = false;
                            else if (value == 2 ? char.IsWhiteSpace(ch) : ".!?".IndexOf(ch) >= 0) start = true;
                            break;
                        default: throw new ArgumentOutOfRangeException("Case");
                    }
                }
                Doc.Overwrite(Start, new string(c));
            }
        }

        /// <summary>Sorts the paragraphs the range touches by their text (SortOrder 1 = descending).</summary>
        public void Sort(object ExcludeHeader = null, object FieldNumber = null, object SortFieldType = null, object SortOrder = null)
        {
            // ExcludeHeader, FieldNumber and SortFieldType are ignored, while Word uses them to
            // choose the sort key and its type. Here the key is always each paragraph's text
            // without its closing mark.
            Doc.SortParas(Start, End, SortOrder != null && Convert.ToInt32(SortOrder) == 1);
        }

        /// <summary>
        /// Unit and Count are ignored. A collapsed range deletes nothing and returns 0, whereas
        /// Word deletes Count units after it, one character by default.
        /// </summary>
        public int Delete(object Unit = null, object Count = null)
        {
            int n = End - Start;
            Text = "";
            return n;
        }
    }

    /// <summary>Reads give the value every character of the range shares, else wdUndefined ("" for Name).</summary>
    public class WordFont : Font
    {
        private readonly WordRange _r;

        internal WordFont(WordRange r) { _r = r; }

        private object Get(string key) { return _r.Doc.CharCommon(_r.Start, _r.End, key); }
        private int Int(string key) { object v = Get(key); return v == null ? WordDocument.Undefined : (int)v; }
        private void Put(string key, object v) { _r.Doc.CharApply(_r.Start, _r.End, key, v); }
        private float Flt(string key) { object v = Get(key); return v == null ? WordDocument.Undefined : (float)v; }
        /// <summary>
        /// Word reads wdToggle (9999998) as flipping the format. Here it is just a non-zero value,
        /// so it turns the format on like any other.
        /// </summary>
        private static int Tri(int v) { return v != 0 ? -1 : 0; }   // true, 1 and -1 all read back as -1

        /// <summary>Turning one of a pair on turns the other off (subscript and superscript, ...).</summary>
        private void Either(string key, string other, int v) { Put(key, Tri(v)); if (v != 0) Put(other, 0); }

        public int Bold { get { return Int("Bold"); } set { Put("Bold", Tri(value)); } }
        public int Italic { get { return Int("Italic"); } set { Put("Italic", Tri(value)); } }
        public int StrikeThrough { get { return Int("StrikeThrough"); } set { Either("StrikeThrough", "DoubleStrikeThrough", value); } }
        public int DoubleStrikeThrough { get { return Int("DoubleStrikeThrough"); } set { Either("DoubleStrikeThrough", "StrikeThrough", value); } }
        public int Subscript { get { return Int("Subscript"); } set { Either("Subscript", "Superscript", value); } }
        public int Superscript { get { return Int("Superscript"); } set { Either("Superscript", "Subscript", value); } }
        public int AllCaps { get { return Int("AllCaps"); } set { Either("AllCaps", "SmallCaps", value); } }
        public int SmallCaps { get { return Int("SmallCaps"); } set { Either("SmallCaps", "AllCaps", value); } }
        public int Emboss { get { return Int("Emboss"); } set { Either("Emboss", "Engrave", value); } }
        public int Engrave { get { return Int("Engrave"); } set { Either("Engrave", "Emboss", value); } }
        public int Hidden { get { return Int("Hidden"); } set { Put("Hidden", Tri(value)); } }
        public float Spacing { get { return Flt("Spacing"); } set { Put("Spacing", value); } }     // points, + expanded
        public int Position { get { return Int("Position"); } set { Put("Position", value); } }    // points, + raised
        public int Scaling { get { return Int("Scaling"); } set { Put("Scaling", value); } }       // percent
        public float Kerning { get { return Flt("Kerning"); } set { Put("Kerning", value); } }     // from this size on
        public WdUnderline Underline { get { return (WdUnderline)Int("Underline"); } set { Put("Underline", (int)value); } }
        public WdColor Color { get { return (WdColor)Int("Color"); } set { Put("Color", (int)value); } }
        public string Name { get { return (string)Get("Name") ?? ""; } set { Put("Name", value ?? ""); } }

        public float Size
        {
            get { object v = Get("Size"); return v == null ? WordDocument.Undefined : (float)v; }
            set { Put("Size", value); }
        }
    }

    /// <summary>Paragraph format of the paragraphs a range touches; wdUndefined when they differ.</summary>
    public class WordParaFormat : ParagraphFormat
    {
        private readonly WordRange _r;

        internal WordParaFormat(WordRange r) { _r = r; }

        private object Get(string key) { return _r.Doc.ParaCommon(_r.Start, _r.End, key); }
        private int Int(string key) { object v = Get(key); return v == null ? WordDocument.Undefined : (int)v; }
        private float Flt(string key) { object v = Get(key); return v == null ? WordDocument.Undefined : (float)v; }
        private void Put(string key, object v) { _r.Doc.ParaApply(_r.Start, _r.End, key, v); }

        public WdParagraphAlignment Alignment { get { return (WdParagraphAlignment)Int("Alignment"); } set { Put("Alignment", (int)value); } }
        public float SpaceBefore { get { return Flt("SpaceBefore"); } set { Put("SpaceBefore", value); } }
        public float SpaceAfter { get { return Flt("SpaceAfter"); } set { Put("SpaceAfter", value); } }
        public float FirstLineIndent { get { return Flt("FirstLineIndent"); } set { Put("FirstLineIndent", value); } }
        public float LeftIndent { get { return Flt("LeftIndent"); } set { Put("LeftIndent", value); } }
        public float RightIndent { get { return Flt("RightIndent"); } set { Put("RightIndent", value); } }
        public int KeepWithNext { get { return Int("KeepWithNext"); } set { Put("KeepWithNext", value != 0 ? -1 : 0); } }
        public int KeepTogether { get { return Int("KeepTogether"); } set { Put("KeepTogether", value != 0 ? -1 : 0); } }
        public int PageBreakBefore { get { return Int("PageBreakBefore"); } set { Put("PageBreakBefore", value != 0 ? -1 : 0); } }
        public int WidowControl { get { return Int("WidowControl"); } set { Put("WidowControl", value != 0 ? -1 : 0); } }

        /// <summary>In points; wdLineSpaceMultiple counts 12 points a line.</summary>
        public float LineSpacing { get { return Flt("LineSpacing"); } set { Put("LineSpacing", value); } }

        /// <summary>Single, 1.5 lines and double also set LineSpacing (12, 18, 24 points).</summary>
        public WdLineSpacing LineSpacingRule
        {
            get { return (WdLineSpacing)Int("LineSpacingRule"); }
            set
            {
                int rule = (int)value;
                if (rule < 0 || rule > 5) throw new ArgumentOutOfRangeException("LineSpacingRule");
                Put("LineSpacingRule", rule);
                if (rule <= 2) Put("LineSpacing", 12f + 6f * rule);
            }
        }
    }

    /// <summary>A paragraph: its Range carries the closing "\r"; it has the ParagraphFormat members itself.</summary>
    public class WordParagraph : WordParaFormat, Paragraph
    {
        private readonly WordDocument _doc;
        private readonly int _s, _e;

        internal WordParagraph(WordDocument doc, int s, int e) : base(new WordRange(doc, s, e))
        {
            _doc = doc; _s = s; _e = e;
        }

        public Range Range { get { return new WordRange(_doc, _s, _e); } }
        public ParagraphFormat Format { get { return new WordParaFormat(new WordRange(_doc, _s, _e)); } }
    }

    /// <summary>Plain text search inside its range; a hit moves the range onto it.</summary>
    public class WordFind : Find
    {
        private readonly WordRange _r;

        internal WordFind(WordRange r) { _r = r; Forward = true; }

        public string Text { get; set; }
        public bool Forward { get; set; }
        public WdFindWrap Wrap { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }

        /// <summary>No format criteria are kept, so there is nothing to clear.</summary>
        public void ClearFormatting() { }

        /// <summary>
        /// MatchWildcards, MatchSoundsLike, MatchAllWordForms, Wrap and Format are ignored here,
        /// while Word applies them; a pattern with wildcards is matched as literal text.
        /// </summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null,
            object MatchWildcards = null, object MatchSoundsLike = null, object MatchAllWordForms = null,
            object Forward = null, object Wrap = null, object Format = null, object ReplaceWith = null,
            object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            // Word performs the replacement when Replace is wdReplaceOne or wdReplaceAll; this
            // stub throws NotSupportedException instead.
            if (Replace != null && Convert.ToInt32(Replace) != 0) throw new NotSupportedException("Find.Execute Replace");
            if (FindText != null) Text = Convert.ToString(FindText);
            if (MatchCase != null) this.MatchCase = Convert.ToBoolean(MatchCase);
            if (MatchWholeWord != null) this.MatchWholeWord = Convert.ToBoolean(MatchWholeWord);
            if (Forward != null) this.Forward = Convert.ToBoolean(Forward);
            string what = Text ?? "";
            if (what.Length == 0) return false;

            // a collapsed range searches on to the end of the document
            int s = _r.Start, e = _r.End == s ? _r.Doc.Length : _r.End;
            string hay = _r.Doc.Slice(s, e);
            StringComparison how = this.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int hit = -1;
            for (int i = hay.IndexOf(what, how); i >= 0; i = i + 1 < hay.Length ? hay.IndexOf(what, i + 1, how) : -1)
            {
                if (this.MatchWholeWord && (WordChar(hay, i - 1) || WordChar(hay, i + what.Length))) continue;
                hit = i;
                if (this.Forward) break;
            }
            if (hit < 0) return false;
            _r.Span(s + hit, s + hit + what.Length);
            return true;
        }

        private static bool WordChar(string t, int i)
        {
            if (i < 0 || i >= t.Length) return false;
            UnicodeCategory u = CharUnicodeInfo.GetUnicodeCategory(t[i]);
            return char.IsLetterOrDigit(t[i]) || u == UnicodeCategory.NonSpacingMark || u == UnicodeCategory.SpacingCombiningMark;
        }
    }
}
