// Stand-in for Microsoft PowerPoint: the text of a shape with its formatting per character and
// per paragraph, and the legacy TextRange / Font / ColorFormat / ParagraphFormat over it.
// Paragraphs end in '\r'; tri-states read -1/0, and -2 when the range is mixed.
using System;
using System.Collections.Generic;

namespace OfficeStandIns
{
    internal sealed class PptCharFmt
    {
        public bool Bold, Italic, Underline;
        public float Size = 18f;
        public string Name = "Calibri";
        public int Rgb;          // R | G<<8 | B<<16
        public int Theme = 13;   // msoThemeColorText1; 0 = not a theme colour

        public PptCharFmt Copy() { return (PptCharFmt)MemberwiseClone(); }

        public bool Same(PptCharFmt o)
        {
            return Bold == o.Bold && Italic == o.Italic && Underline == o.Underline && Size == o.Size &&
                Name == o.Name && Rgb == o.Rgb && Theme == o.Theme;
        }
    }

    internal sealed class PptParaFmt
    {
        public int Alignment = 1;           // ppAlignLeft
        public bool LineRuleWithin = true;  // SpaceWithin counts lines
        public float SpaceWithin = 1f;

        public PptParaFmt Copy() { return (PptParaFmt)MemberwiseClone(); }
    }

    /// <summary>A text frame's text: one character format and one paragraph format per character.</summary>
    internal sealed class PptStory
    {
        public string Text = "";
        public readonly List<PptCharFmt> Cf = new List<PptCharFmt>();
        public readonly List<PptParaFmt> Pf = new List<PptParaFmt>();
        public PptCharFmt DefCf;   // used while the frame is empty
        public PptParaFmt DefPf;

        public PptStory(PptCharFmt cf, PptParaFmt pf) { DefCf = cf; DefPf = pf; }

        /// <summary>Replaces [start, start+len) with t; new text takes the formatting of the text it replaces,
        /// else of the character before it.</summary>
        public void Replace(int start, int len, string t)
        {
            PptCharFmt cf = CharAt(start, len > 0);
            PptParaFmt pf = ParaAt(start, len > 0);
            Text = Text.Substring(0, start) + t + Text.Substring(start + len);
            Cf.RemoveRange(start, len);
            Pf.RemoveRange(start, len);
            for (int i = 0; i < t.Length; i++) { Cf.Insert(start + i, cf); Pf.Insert(start + i, pf); }
            if (Text.Length == 0) { DefCf = cf; DefPf = pf; }
            // a paragraph keeps one format: that of its first character
            foreach (int[] p in Paras())
                for (int i = p[0] + 1; i < p[1]; i++) Pf[i] = Pf[p[0]];
        }

        public PptCharFmt CharAt(int pos, bool inside)
        {
            if (Text.Length == 0) return DefCf;
            if (inside || pos == 0 || pos < Text.Length && Text[pos - 1] == '\r') return Cf[Math.Min(pos, Text.Length - 1)];
            return Cf[pos - 1];
        }

        public PptParaFmt ParaAt(int pos, bool inside)
        {
            if (Text.Length == 0) return DefPf;
            if (inside || pos == 0 || pos < Text.Length && Text[pos - 1] == '\r') return Pf[Math.Min(pos, Text.Length - 1)];
            return Pf[pos - 1];
        }

        /// <summary>Paragraph spans [a, b), each with its '\r'; the last one may be empty.</summary>
        public List<int[]> Paras()
        {
            var list = new List<int[]>();
            int a = 0;
            for (int i = 0; i < Text.Length; i++)
                if (Text[i] == '\r') { list.Add(new[] { a, i + 1 }); a = i + 1; }
            list.Add(new[] { a, Text.Length });
            return list;
        }

        /// <summary>The paragraphs that [s, e) touches (the one holding s when the range is empty).</summary>
        public List<int[]> ParasIn(int s, int e)
        {
            var list = new List<int[]>();
            foreach (int[] p in Paras())
            {
                if (s == e) { if (p[0] <= s) { list.Clear(); list.Add(p); } }
                else if (p[0] < e && s < p[1]) list.Add(p);
            }
            return list;
        }

        /// <summary>Runs in [s, e): spans of one character format, never crossing a paragraph end.</summary>
        public List<int[]> Runs(int s, int e)
        {
            var list = new List<int[]>();
            for (int i = s; i < e; i++)
            {
                if (i == s || Text[i - 1] == '\r' || !Cf[i].Same(Cf[i - 1])) list.Add(new[] { i, i + 1 });
                else list[list.Count - 1][1] = i + 1;
            }
            return list;
        }
    }

    public sealed class PptTextRange
    {
        internal readonly PptStory Story;
        readonly bool _whole;
        int _start, _len, _count = 1;

        internal PptTextRange(PptStory story, int start, int len, bool whole = false, int count = 1)
        {
            Story = story;
            _start = start;
            _len = len;
            _whole = whole;
            _count = count;
        }

        internal int S { get { return _whole ? 0 : Math.Min(_start, Story.Text.Length); } }
        internal int E { get { return _whole ? Story.Text.Length : Math.Min(_start + _len, Story.Text.Length); } }

        /// <summary>Setting the text replaces it, and the range then spans the new text.</summary>
        public string Text
        {
            get { return Story.Text.Substring(S, E - S); }
            set
            {
                string t = (value ?? "").Replace("\r\n", "\r").Replace('\n', '\r');
                int s = S;
                Story.Replace(s, E - s, t);
                _start = s;
                _len = t.Length;
            }
        }

        /// <summary>1-based position in the frame's text.</summary>
        public int Start { get { return S + 1; } }
        public int Length { get { return E - S; } }
        /// <summary>How many characters, runs or paragraphs the range was taken as.</summary>
        public int Count { get { return _count; } }
        public PptFont Font { get { return new PptFont(this); } }
        public PptParagraphFormat ParagraphFormat { get { return new PptParagraphFormat(this); } }

        /// <summary>Characters(start, length), 1-based within this range; with no start, the whole range.</summary>
        public PptTextRange Characters(int Start = -1, int Length = -1)
        {
            int s = S, e = E;
            if (Start <= 0) return new PptTextRange(Story, s, e - s, false, e - s);
            int a = Math.Min(s + Start - 1, e);
            int n = Math.Min(Length < 0 ? 1 : Length, e - a);
            return new PptTextRange(Story, a, n, false, n);
        }

        /// <summary>Runs() is this range counted in runs; Runs(i, n) is runs i .. i+n-1.</summary>
        public PptTextRange Runs(int Start = -1, int Length = -1)
        {
            return Pick(Story.Runs(S, E), Start, Length);
        }

        /// <summary>Paragraphs() is this range counted in paragraphs; Paragraphs(i, n) is paragraphs i .. i+n-1.</summary>
        public PptTextRange Paragraphs(int Start = -1, int Length = -1)
        {
            return Pick(Story.ParasIn(S, E), Start, Length);
        }

        PptTextRange Pick(List<int[]> spans, int start, int length)
        {
            if (start <= 0) return new PptTextRange(Story, S, E - S, false, spans.Count);
            if (start > spans.Count) throw new ArgumentOutOfRangeException("Start");
            int last = Math.Min(spans.Count, start + (length < 1 ? 1 : length) - 1);
            int a = spans[start - 1][0], b = spans[last - 1][1];
            return new PptTextRange(Story, a, b - a, false, last - start + 1);
        }

        /// <summary>The formats of the characters, paragraph marks left out unless there is nothing else.</summary>
        internal List<PptCharFmt> CharFmts()
        {
            var all = new List<PptCharFmt>();
            var text = new List<PptCharFmt>();
            for (int i = S; i < E; i++)
            {
                all.Add(Story.Cf[i]);
                if (Story.Text[i] != '\r') text.Add(Story.Cf[i]);
            }
            if (text.Count > 0) return text;
            if (all.Count > 0) return all;
            return new List<PptCharFmt> { Story.CharAt(S, false) };
        }

        internal void SetChars(Action<PptCharFmt> change)
        {
            if (Story.Text.Length == 0) { Story.DefCf = Story.DefCf.Copy(); change(Story.DefCf); return; }
            for (int i = S; i < E; i++)
            {
                PptCharFmt c = Story.Cf[i].Copy();
                change(c);
                Story.Cf[i] = c;
            }
        }

        internal List<PptParaFmt> ParaFmts()
        {
            var list = new List<PptParaFmt>();
            foreach (int[] p in Story.ParasIn(S, E)) list.Add(Story.ParaAt(p[0], p[0] < p[1]));
            return list;
        }

        internal void SetParas(Action<PptParaFmt> change)
        {
            if (Story.Text.Length == 0) { Story.DefPf = Story.DefPf.Copy(); change(Story.DefPf); return; }
            foreach (int[] p in Story.ParasIn(S, E))
            {
                if (p[0] == p[1]) continue;
                PptParaFmt f = Story.Pf[p[0]].Copy();
                change(f);
                for (int i = p[0]; i < p[1]; i++) Story.Pf[i] = f;
            }
        }

        /// <summary>The common value of the characters or paragraphs, or mixed.</summary>
        internal static T One<F, T>(List<F> fmts, Func<F, T> read, T mixed)
        {
            T v = read(fmts[0]);
            foreach (F f in fmts) if (!Equals(read(f), v)) return mixed;
            return v;
        }
    }

    public sealed class PptFont
    {
        readonly PptTextRange _r;
        internal PptFont(PptTextRange r) { _r = r; }

        int Tri(Func<PptCharFmt, bool> read) { return PptTextRange.One(_r.CharFmts(), c => read(c) ? -1 : 0, -2); }

        public int Bold { get { return Tri(c => c.Bold); } set { _r.SetChars(c => c.Bold = value != 0); } }
        public int Italic { get { return Tri(c => c.Italic); } set { _r.SetChars(c => c.Italic = value != 0); } }
        public int Underline { get { return Tri(c => c.Underline); } set { _r.SetChars(c => c.Underline = value != 0); } }
        public float Size { get { return PptTextRange.One(_r.CharFmts(), c => c.Size, -2f); } set { _r.SetChars(c => c.Size = value); } }
        public string Name { get { return PptTextRange.One(_r.CharFmts(), c => c.Name, ""); } set { _r.SetChars(c => c.Name = value); } }
        public PptColorFormat Color { get { return new PptColorFormat(_r); } }
    }

    /// <summary>A font colour: an RGB, or a theme colour (msoThemeColorIndex) with its RGB.</summary>
    public sealed class PptColorFormat
    {
        // RGB of the default Office theme's colours, by msoThemeColorIndex 1..16
        static readonly int[] ThemeRgb =
        {
            0x000000, 0xFFFFFF, 0x6A5444, 0xE6E6E7, 0xC47244, 0x317DED, 0xA5A5A5, 0x00C0FF,
            0xD59B5B, 0x47AD70, 0xC16305, 0x724F95, 0x000000, 0xFFFFFF, 0x6A5444, 0xE6E6E7
        };

        readonly PptTextRange _r;
        internal PptColorFormat(PptTextRange r) { _r = r; }

        public int RGB
        {
            get { return PptTextRange.One(_r.CharFmts(), c => c.Rgb, -2); }
            set { _r.SetChars(c => { c.Rgb = value; c.Theme = 0; }); }
        }

        public int ObjectThemeColor
        {
            get { return PptTextRange.One(_r.CharFmts(), c => c.Theme, -2); }
            set
            {
                if (value < 1 || value > ThemeRgb.Length) throw new ArgumentOutOfRangeException("value");
                _r.SetChars(c => { c.Theme = value; c.Rgb = ThemeRgb[value - 1]; });
            }
        }
    }

    public sealed class PptParagraphFormat
    {
        readonly PptTextRange _r;
        internal PptParagraphFormat(PptTextRange r) { _r = r; }

        /// <summary>ppParagraphAlignment: 1 left, 2 centre, 3 right, 4 justify, 5 distribute.</summary>
        public int Alignment
        {
            get { return PptTextRange.One(_r.ParaFmts(), p => p.Alignment, -2); }
            set
            {
                if (value < 1 || value > 5) throw new ArgumentOutOfRangeException("value");
                _r.SetParas(p => p.Alignment = value);
            }
        }

        public int LineRuleWithin
        {
            get { return PptTextRange.One(_r.ParaFmts(), p => p.LineRuleWithin ? -1 : 0, -2); }
            set { _r.SetParas(p => p.LineRuleWithin = value != 0); }
        }

        public float SpaceWithin
        {
            get { return PptTextRange.One(_r.ParaFmts(), p => p.SpaceWithin, -2f); }
            set { _r.SetParas(p => p.SpaceWithin = value); }
        }
    }
}
