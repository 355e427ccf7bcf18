// Stand-in for Microsoft Word (README): a document held in memory. The text uses "\r" as the
// paragraph mark and always ends with one; every character carries its own format, and a
// paragraph's format is kept on its closing "\r".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIns
{
    public class WordDocument : Document
    {
        /// <summary>Word's wdUndefined: what a format reads when the range holds a mix.</summary>
        internal const int Undefined = 9999999;

        private readonly WordApplication _app;
        private string _text = "\r";
        private readonly List<Fmt> _fmt = new List<Fmt> { Fmt.Plain };

        internal WordDocument(WordApplication app)
        {
            _app = app;
            PageSetup = new WordPageSetup();
            Saved = true;
        }

        public WordApplication Application { get { return _app; } }
        public bool Saved { get; set; }
        public bool TrackRevisions { get; set; }
        public bool AutoHyphenation { get; set; }
        public WordPageSetup PageSetup { get; private set; }
        public WordSections Sections { get { return new WordSections(this); } }
        public WordRange Content { get { return new WordRange(this, 0, Length); } }
        public Paragraphs Paragraphs { get { return new WordParagraphs(this, 0, Length); } }

        /// <summary>Range(Start, End), 0-based [Start, End); with no arguments the whole document.</summary>
        public WordRange Range(object Start = null, object End = null)
        {
            int s = Start == null ? 0 : Convert.ToInt32(Start);
            int e = End == null ? Length : Convert.ToInt32(End);
            return new WordRange(this, s, e);
        }

        public void Activate() { }
        public void UndoClear() { }

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            _app.Documents.Remove(this);
        }

        /// <summary>wdStatisticWords (0): the words of the text.</summary>
        public int ComputeStatistics(int Statistic, object IncludeFootnotesAndEndnotes = null)
        {
            if (Statistic != 0) throw new NotSupportedException("ComputeStatistics(" + Statistic + ")");
            return _text.Split(new[] { ' ', '\r', '\t', '\v', '\f', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>Writes the text as a plain HTML page, one &lt;p&gt; a paragraph (the live review).</summary>
        public void SaveAs(object FileName, object FileFormat = null)
        {
            StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body>\n");
            foreach (string p in _text.Substring(0, _text.Length - 1).Split('\r'))
                sb.Append("<p>").Append(WebUtility.HtmlEncode(p)).Append("</p>\n");
            File.WriteAllText(Convert.ToString(FileName), sb.Append("</body></html>\n").ToString());
            Saved = true;
        }

        // ---------------- text and formats ----------------

        internal int Length { get { return _text.Length; } }

        internal int Clamp(int pos) { return Math.Max(0, Math.Min(pos, Length)); }

        internal string Slice(int s, int e) { return _text.Substring(s, e - s); }

        /// <summary>
        /// Puts t in place of [s, e) and returns t's length. New characters take the format of the
        /// first replaced one (or of the one before); a new "\r" takes the paragraph's format.
        /// The document keeps its closing "\r".
        /// </summary>
        internal int Replace(int s, int e, string t)
        {
            t = t ?? "";
            Fmt ch = _fmt[s < e || s == 0 ? Math.Min(s, Length - 1) : s - 1];
            int m = _text.IndexOf('\r', Math.Min(s, Length - 1));
            Fmt para = _fmt[m >= 0 ? m : Length - 1];
            _text = _text.Substring(0, s) + t + _text.Substring(e);
            _fmt.RemoveRange(s, e - s);
            Fmt[] add = new Fmt[t.Length];
            for (int i = 0; i < t.Length; i++) add[i] = t[i] == '\r' ? para : ch;
            _fmt.InsertRange(s, add);
            if (!_text.EndsWith("\r")) { _text += "\r"; _fmt.Add(para); }
            Saved = false;
            return t.Length;
        }

        /// <summary>The character format shared by [s, e), or null when it is mixed.</summary>
        internal object CharCommon(int s, int e, string key)
        {
            if (e <= s) return _fmt[Math.Min(s, Length - 1)][key];
            object v = _fmt[s][key];
            for (int i = s + 1; i < e; i++) if (!Equals(_fmt[i][key], v)) return null;
            return v;
        }

        /// <summary>Puts t over the characters from s on, each keeping its format.</summary>
        internal void Overwrite(int s, string t)
        {
            _text = _text.Substring(0, s) + t + _text.Substring(s + t.Length);
            Saved = false;
        }

        /// <summary>Puts the paragraphs [s, e) touches in the order of their text; each keeps its formats.</summary>
        internal void SortParas(int s, int e, bool desc)
        {
            List<int[]> spans = Spans(s, e);
            if (spans.Count < 2) return;
            int a = spans[0][0], b = spans[spans.Count - 1][1];
            List<int[]> order = spans.OrderBy(p => Slice(p[0], p[1] - 1), StringComparer.InvariantCultureIgnoreCase).ToList();
            if (desc) order.Reverse();
            StringBuilder t = new StringBuilder();
            List<Fmt> f = new List<Fmt>();
            foreach (int[] p in order) { t.Append(Slice(p[0], p[1])); f.AddRange(_fmt.GetRange(p[0], p[1] - p[0])); }
            _text = _text.Substring(0, a) + t + _text.Substring(b);
            _fmt.RemoveRange(a, b - a);
            _fmt.InsertRange(a, f);
            Saved = false;
        }

        internal void CharApply(int s, int e, string key, object v)
        {
            for (int i = s; i < e; i++) _fmt[i] = _fmt[i].With(key, v);
            Saved = false;
        }

        /// <summary>[start, end) of each paragraph that [s, e) touches, the "\r" included.</summary>
        internal List<int[]> Spans(int s, int e)
        {
            List<int[]> list = new List<int[]>();
            int ps = 0;
            for (int i = 0; i < Length; i++)
            {
                if (_text[i] != '\r') continue;
                if (i >= s && ps < Math.Max(e, s + 1)) list.Add(new[] { ps, i + 1 });
                ps = i + 1;
            }
            return list;
        }

        /// <summary>The paragraph format shared by the paragraphs of [s, e), or null when mixed.</summary>
        internal object ParaCommon(int s, int e, string key)
        {
            object v = null;
            bool first = true;
            foreach (int[] p in Spans(s, e))
            {
                object pv = _fmt[p[1] - 1][key];
                if (first) { v = pv; first = false; }
                else if (!Equals(pv, v)) return null;
            }
            return v;
        }

        internal void ParaApply(int s, int e, string key, object v)
        {
            foreach (int[] p in Spans(s, e)) _fmt[p[1] - 1] = _fmt[p[1] - 1].With(key, v);
            Saved = false;
        }
    }

    /// <summary>One character's format; shared between characters and copied when changed.</summary>
    internal sealed class Fmt
    {
        // Word 2016's Normal style
        private static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
        {
            { "Bold", 0 }, { "Italic", 0 }, { "StrikeThrough", 0 }, { "Underline", 0 }, { "Size", 11f },
            { "Name", "Calibri" }, { "Color", (int)WdColor.wdColorAutomatic }, { "Highlight", 0 },
            { "Alignment", 0 }, { "SpaceBefore", 0f }, { "SpaceAfter", 8f },
            { "LineSpacingRule", (int)WdLineSpacing.wdLineSpaceMultiple }, { "LineSpacing", 12.95f },
            { "FirstLineIndent", 0f }, { "LeftIndent", 0f }, { "RightIndent", 0f },
            { "DoubleStrikeThrough", 0 }, { "Subscript", 0 }, { "Superscript", 0 }, { "AllCaps", 0 },
            { "SmallCaps", 0 }, { "Emboss", 0 }, { "Engrave", 0 }, { "Hidden", 0 },
            { "Spacing", 0f }, { "Position", 0 }, { "Scaling", 100 }, { "Kerning", 0f },
            { "KeepWithNext", 0 }, { "KeepTogether", 0 }, { "PageBreakBefore", 0 }, { "WidowControl", -1 },
        };

        public static readonly Fmt Plain = new Fmt(new Dictionary<string, object>());

        private readonly Dictionary<string, object> _v;

        private Fmt(Dictionary<string, object> v) { _v = v; }

        public object this[string key]
        {
            get { object v; return _v.TryGetValue(key, out v) ? v : Defaults[key]; }
        }

        public Fmt With(string key, object value)
        {
            if (Equals(this[key], value)) return this;
            Dictionary<string, object> d = new Dictionary<string, object>(_v);
            d[key] = value;
            return new Fmt(d);
        }
    }

    public class WordParagraphs : Paragraphs
    {
        private readonly WordDocument _doc;
        private readonly List<int[]> _spans;

        internal WordParagraphs(WordDocument doc, int s, int e) { _doc = doc; _spans = doc.Spans(s, e); }

        public int Count { get { return _spans.Count; } }

        /// <summary>1-based.</summary>
        public WordParagraph Item(int Index)
        {
            int[] p = _spans[Index - 1];
            return new WordParagraph(_doc, p[0], p[1]);
        }

        Paragraph Paragraphs.this[int index] { get { return Item(index); } }
    }

    /// <summary>Letter size with 1 inch margins, in points.</summary>
    public class WordPageSetup
    {
        private int _orientation;

        public float PageWidth { get; set; } = 612f;
        public float PageHeight { get; set; } = 792f;
        public float TopMargin { get; set; } = 72f;
        public float BottomMargin { get; set; } = 72f;
        public float LeftMargin { get; set; } = 72f;
        public float RightMargin { get; set; } = 72f;
        public int MirrorMargins { get; set; }
        public float Gutter { get; set; }
        public int GutterPos { get; set; }            // wdGutterPosLeft 0, Top 1, Right 2
        public int VerticalAlignment { get; set; }    // wdAlignVerticalTop 0, Center 1, Justify 2, Bottom 3
        public WordLineNumbering LineNumbering { get; } = new WordLineNumbering();

        /// <summary>wdOrientPortrait 0, wdOrientLandscape 1; turning the page swaps its sides.</summary>
        public int Orientation
        {
            get { return _orientation; }
            set
            {
                if (value != 0 && value != 1) throw new ArgumentOutOfRangeException("Orientation");
                if (value != _orientation) { float w = PageWidth; PageWidth = PageHeight; PageHeight = w; }
                _orientation = value;
            }
        }
    }

    public class WordLineNumbering
    {
        public int Active { get; set; }
        public int RestartMode { get; set; }          // wdRestartPage 0, wdRestartSection 1, wdRestartContinuous 2
    }

    /// <summary>The document is one section.</summary>
    public class WordSections
    {
        private readonly WordDocument _doc;
        internal WordSections(WordDocument doc) { _doc = doc; }
        public int Count { get { return 1; } }
        public WordSection Item(int Index)
        {
            if (Index != 1) throw new ArgumentOutOfRangeException("Index");
            return new WordSection(_doc);
        }
    }

    public class WordSection
    {
        private readonly WordDocument _doc;
        internal WordSection(WordDocument doc) { _doc = doc; }
        public WordPageSetup PageSetup { get { return _doc.PageSetup; } }
    }
}
