// Stand-in for Microsoft Excel (README): Range, its Font, Interior and Borders. A read across
// several cells gives the common value, or null when the cells differ, as Excel does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace OfficeStandIns
{
    /// <summary>
    /// Models a cell block as a rectangle on a sheet, and every read or write walks that
    /// rectangle's stored cells. Font, Interior, Borders and Comment objects wrap the same range
    /// and write straight into the sheet's cell and edge stores.
    /// </summary>
    [DefaultMember("Item")]
    public class ExcelRange
    {
        // Blocks bigger than this (whole rows or columns) are worked on where the sheet has cells.
        const long Big = 65536;

        internal readonly ExcelWorksheet Sheet;
        internal readonly XRect Rect;
        readonly int _kind;                 // 0 cells, 1 rows, 2 columns: what Count and Item(i) walk

        internal ExcelRange(ExcelWorksheet ws, XRect rect, int kind) { Sheet = ws; Rect = rect; _kind = kind; }

        public string Address { get { return Rect.Address; } }
        public long Count { get { return _kind == 1 ? Rect.Rows : _kind == 2 ? Rect.Cols : Rect.Area; } }

        /// <summary>Item(i): the i-th cell, row by row (or the i-th row / column of Rows / Columns);
        /// Item(r, c): the cell at row r, column c counted from the range's top-left cell.</summary>
        public ExcelRange Item(object row, object column = null)
        {
            if (!XCell.Missing(column)) return At(Rect.R1 + Convert.ToInt32(row) - 1, Rect.C1 + ColOf(column) - 1);
            if (_kind == 2)
            {
                int c = Rect.C1 + ColOf(row) - 1;
                return Make(new XRect(Rect.R1, c, Rect.R2, c), 2);
            }
            long i = Convert.ToInt64(row) - 1;
            if (i < 0) throw new ArgumentOutOfRangeException("row");
            if (_kind == 1)
            {
                int r = Rect.R1 + (int)i;
                return Make(new XRect(r, Rect.C1, r, Rect.C2), 1);
            }
            return At(Rect.R1 + (int)(i / Rect.Cols), Rect.C1 + (int)(i % Rect.Cols));
        }

        static int ColOf(object o) { string s = o as string; return s != null ? XRect.ColIndex(s) : Convert.ToInt32(o); }

        ExcelRange At(int r, int c) { return Make(new XRect(r, c, r, c), 0); }

        ExcelRange Make(XRect x, int kind)
        {
            if (x.R1 < 1 || x.C1 < 1 || x.R2 > ExcelWorksheet.MaxRow || x.C2 > ExcelWorksheet.MaxCol)
                throw new ArgumentOutOfRangeException("range outside the sheet");
            return new ExcelRange(Sheet, x, kind);
        }

        public ExcelRange Cells { get { return Make(Rect, 0); } }
        public ExcelRange Rows { get { return Make(Rect, 1); } }
        public ExcelRange Columns { get { return Make(Rect, 2); } }
        public ExcelRange EntireRow { get { return Make(new XRect(Rect.R1, 1, Rect.R2, ExcelWorksheet.MaxCol), 1); } }
        public ExcelRange EntireColumn { get { return Make(new XRect(1, Rect.C1, ExcelWorksheet.MaxRow, Rect.C2), 2); } }
        public ExcelFont Font { get { return new ExcelFont(this); } }
        public ExcelInterior Interior { get { return new ExcelInterior(this); } }
        public ExcelBorders Borders { get { return new ExcelBorders(this); } }

        /// <summary>
        /// Select only activates the sheet and leaves the selection as it was, unlike Excel, which
        /// also makes this range the selected cells.
        /// </summary>
        public void Select() { Sheet.Activate(); }

        /// <summary>With no criteria: the filter arrows on, or off again, as Data > Filter.</summary>
        public object AutoFilter() { Sheet.AutoFilterMode = !Sheet.AutoFilterMode; return true; }

        /// <summary>The top-left cell's comment (a note), or null.</summary>
        public ExcelComment Comment
        {
            get { var c = Sheet.Cell(Rect.R1, Rect.C1, false); return c == null || c.Note == null ? null : new ExcelComment(c); }
        }

        public ExcelComment AddComment(object text = null)
        {
            var c = Sheet.Cell(Rect.R1, Rect.C1, true);
            if (c.Note != null) throw new InvalidOperationException("the cell has a comment");
            c.Note = XCell.Missing(text) ? "" : Convert.ToString(text);
            return new ExcelComment(c);
        }

        // ------------------------------------------------------------------ content

        public object Value2
        {
            get { return Common(c => ExcelCalc.Raw(ExcelCalc.Value(Sheet, c))); }
            set { Each(c => Put(c, value)); }
        }

        /// <summary>"=..." for a formula, else the constant as text. A formula set on several cells
        /// moves its relative references with each cell, as Excel does.</summary>
        public object Formula
        {
            // As with Value2, a read over several cells gives one common formula or null here,
            // unlike Excel, which returns an array of the cells' formulas.
            get { return Common(c => c.Formula ?? ExcelCalc.Constant(c.Value)); }
            set { Each(c => Put(c, Shift(value, c.Row - Rect.R1, c.Col - Rect.C1))); }
        }

        // A reference's parts without $ move by dr rows and dc columns; text in quotes stays.
        static object Shift(object v, int dr, int dc)
        {
            string s = v as string;
            if (s == null || !s.StartsWith("=")) return v;
            var parts = s.Split('"');
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = Regex.Replace(parts[i], @"(?<![A-Za-z0-9_$])(\$?)([A-Za-z]{1,3})(\$?)([0-9]+)(?![A-Za-z0-9_(])", m =>
                    m.Groups[1].Value + XRect.ColName(XRect.ColIndex(m.Groups[2].Value) + (m.Groups[1].Value == "" ? dc : 0))
                    + m.Groups[3].Value + (int.Parse(m.Groups[4].Value) + (m.Groups[3].Value == "" ? dr : 0)));
            return string.Join("\"", parts);
        }

        /// <summary>What the cell shows: the value through its number format.</summary>
        public object Text { get { return Common(c => ExcelCalc.Show(ExcelCalc.Value(Sheet, c), c.NumberFormat)); } }

        public object NumberFormat
        {
            get { return Common(c => c.NumberFormat); }
            set { string f = Convert.ToString(value, CultureInfo.InvariantCulture); Each(c => c.NumberFormat = f); }
        }

        public object NumberFormatLocal { get { return NumberFormat; } set { NumberFormat = value; } }

        /// <summary>The cells' Style object; setting a style also sets its number format.</summary>
        public object Style
        {
            get { object n = Common(c => c.Style); return n == null ? null : Sheet.Book.StyleList.Item(n); }
            set
            {
                var st = value as ExcelStyle ?? Sheet.Book.StyleList.Item(Convert.ToString(value));
                Each(c => { c.Style = st.Name; c.NumberFormat = st.NumberFormat; });
            }
        }

        // Typing into a cell: "=..." is a formula, "'..." text, numbers and TRUE/FALSE are values.
        static void Put(XCell c, object v)
        {
            c.Formula = null;
            c.Value = null;
            if (XCell.Missing(v)) return;
            string s = v as string;
            if (s == null)
            {
                if (v is bool) c.Value = v;
                else if (v is DateTime) c.Value = ((DateTime)v).ToOADate();
                else c.Value = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                return;
            }
            double d;
            if (s == "") return;
            if (s[0] == '\'') c.Value = s.Substring(1);
            else if (s[0] == '=' && s.Length > 1) c.Formula = Upper(s);
            else if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || s.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                c.Value = s.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
            else if (ExcelCalc.TryNum(s, out d)) c.Value = d;
            else if (s.EndsWith("%") && ExcelCalc.TryNum(s.TrimEnd('%'), out d))
            {
                c.Value = d / 100;
                if (c.NumberFormat == "General") c.NumberFormat = s.Contains(".") ? "0.00%" : "0%";
            }
            else c.Value = s;
        }

        // Excel keeps names and references in capitals, text in quotes as typed.
        static string Upper(string f)
        {
            var parts = f.Split('"');
            for (int i = 0; i < parts.Length; i += 2) parts[i] = parts[i].ToUpperInvariant();
            return string.Join("\"", parts);
        }

        // ------------------------------------------------------------------ alignment

        public object HorizontalAlignment { get { return Common(c => c.HAlign); } set { int a = Convert.ToInt32(value); Each(c => c.HAlign = a); } }
        public object VerticalAlignment { get { return Common(c => c.VAlign); } set { int a = Convert.ToInt32(value); Each(c => c.VAlign = a); } }
        public object WrapText { get { return Common(c => c.Wrap); } set { bool b = XCell.Bool(value); Each(c => c.Wrap = b); } }
        public object ShrinkToFit { get { return Common(c => c.Shrink); } set { bool b = XCell.Bool(value); Each(c => c.Shrink = b); } }
        public object IndentLevel { get { return Common(c => c.Indent); } set { int a = Convert.ToInt32(value); Each(c => c.Indent = a); } }
        public object Orientation { get { return Common(c => c.Orientation); } set { int a = Convert.ToInt32(value); Each(c => c.Orientation = a); } }
        public object Locked { get { return Common(c => c.Locked); } set { bool b = XCell.Bool(value); Each(c => c.Locked = b); } }

        // ------------------------------------------------------------------ merge

        /// <summary>True when every cell is in a merged area, false when none is, else null.</summary>
        public object MergeCells
        {
            get
            {
                long covered = 0;
                foreach (var m in Sheet.Merges) { var x = m.Cross(Rect); if (x.HasValue) covered += x.Value.Area; }
                return covered == 0 ? (object)false : covered == Rect.Area ? (object)true : null;
            }
            set { if (XCell.Bool(value)) Merge(); else UnMerge(); }
        }

        public ExcelRange MergeArea
        {
            get
            {
                foreach (var m in Sheet.Merges) if (Rect.Within(m)) return Make(m, 0);
                return Cells;
            }
        }

        /// <summary>Merges the range (each row on its own when across); only the top-left value stays.</summary>
        public void Merge(object across = null)
        {
            if (!XCell.Missing(across) && XCell.Bool(across))
                for (int r = Rect.R1; r <= Rect.R2; r++) MergeBlock(new XRect(r, Rect.C1, r, Rect.C2));
            else MergeBlock(Rect);
        }

        void MergeBlock(XRect m)
        {
            Sheet.Merges.RemoveAll(x => x.Meets(m));
            if (m.Area < 2) return;
            Sheet.Merges.Add(m);
            foreach (var c in Sheet.Store.Values)
                if (m.Has(c.Row, c.Col) && (c.Row != m.R1 || c.Col != m.C1)) { c.Value = null; c.Formula = null; }
            Sheet.Book.Saved = false;
        }

        public void UnMerge() { Sheet.Merges.RemoveAll(x => x.Meets(Rect)); }

        // ------------------------------------------------------------------ rows and columns

        public object ColumnWidth
        {
            get { return Same(Enumerable.Range(Rect.C1, Rect.Cols).Select(c => (object)Sheet.ColWidth(c))); }
            set
            {
                double w = Convert.ToDouble(value);
                if (w < 0 || w > 255) throw new ArgumentOutOfRangeException("ColumnWidth");
                for (int c = Rect.C1; c <= Rect.C2; c++) Sheet.ColW[c] = w;
            }
        }

        public object RowHeight
        {
            get { return Same(RowList().Select(r => (object)Sheet.RowHeight(r))); }
            set
            {
                double h = Convert.ToDouble(value);
                if (h < 0 || h > 409) throw new ArgumentOutOfRangeException("RowHeight");
                foreach (int r in RowList()) Sheet.RowH[r] = h;
            }
        }

        /// <summary>Only whole rows or columns can be hidden.</summary>
        public object Hidden
        {
            get
            {
                if (Axis() == 2) return Same(Enumerable.Range(Rect.C1, Rect.Cols).Select(c => (object)Sheet.HiddenCols.Contains(c)));
                return Same(RowList().Select(r => (object)Sheet.HiddenRows.Contains(r)));
            }
            set
            {
                bool b = XCell.Bool(value);
                var set = Axis() == 2 ? Sheet.HiddenCols : Sheet.HiddenRows;
                IEnumerable<int> which = Axis() == 2 ? Enumerable.Range(Rect.C1, Rect.Cols) : RowList();
                foreach (int i in which) { if (b) set.Add(i); else set.Remove(i); }
            }
        }

        /// <summary>Fits the columns to their widest shown text, or the rows to their tallest font.</summary>
        public void AutoFit()
        {
            bool cols = Axis() == 2;
            var need = new Dictionary<int, double>();
            foreach (var c in Sheet.Store.Values)
            {
                if (!Rect.Has(c.Row, c.Col)) continue;
                string t = ExcelCalc.Show(ExcelCalc.Value(Sheet, c), c.NumberFormat);
                if (t == "") continue;
                double size = c.FontSize ?? Sheet.Book.StyleList.List[0].Font.Size;
                double width = ExcelCalc.TextWidth(t, size, c.Bold);
                double v = width + 0.71;
                if (!cols)
                {
                    int lines = t.Split('\n').Length;
                    if (c.Wrap) lines = Math.Max(lines, (int)Math.Ceiling(width / Math.Max(1, Sheet.ColWidth(c.Col))));
                    v = ExcelCalc.LineHeight(size) * lines;
                }
                int k = cols ? c.Col : c.Row;
                double had;
                if (!need.TryGetValue(k, out had) || v > had) need[k] = v;
            }
            foreach (var kv in need)
            {
                if (cols) Sheet.ColW[kv.Key] = Math.Min(255, Math.Round(kv.Value, 2));
                else Sheet.RowH[kv.Key] = Math.Min(409, kv.Value);
            }
        }

        int Axis()
        {
            if (_kind == 1 || (Rect.WholeRows && !Rect.WholeCols)) return 1;
            if (_kind == 2 || Rect.WholeCols) return 2;
            throw new InvalidOperationException("only whole rows or columns");
        }

        IEnumerable<int> RowList()
        {
            if (Rect.Rows <= Big) return Enumerable.Range(Rect.R1, Rect.Rows);
            XRect? u = Sheet.Used();
            XRect? w = u.HasValue ? Rect.Cross(u.Value) : null;
            return w.HasValue ? Enumerable.Range(w.Value.R1, w.Value.Rows) : Enumerable.Empty<int>();
        }

        // ------------------------------------------------------------------ cells of the range

        /// <summary>The block to work on: the range itself, or for a big one the part where the sheet
        /// has cells (cut is then true).</summary>
        internal XRect? Work(out bool cut)
        {
            cut = Rect.Area > Big;
            if (!cut) return Rect;
            XRect? u = Sheet.Used();
            return u.HasValue ? Rect.Cross(u.Value) : null;
        }

        IEnumerable<XCell> Read()
        {
            bool cut;
            XRect? w = Work(out cut);
            if (cut && !(w.HasValue && w.Value.Equals(Rect))) yield return XCell.Blank;
            if (!w.HasValue) yield break;
            for (int r = w.Value.R1; r <= w.Value.R2; r++)
                for (int c = w.Value.C1; c <= w.Value.C2; c++)
                    yield return Sheet.Cell(r, c, false) ?? XCell.Blank;
        }

        internal object Common(Func<XCell, object> f) { return Same(Read().Select(f)); }

        internal void Each(Action<XCell> a)
        {
            bool cut;
            XRect? w = Work(out cut);
            if (!w.HasValue) return;
            for (int r = w.Value.R1; r <= w.Value.R2; r++)
                for (int c = w.Value.C1; c <= w.Value.C2; c++)
                    a(Sheet.Cell(r, c, true));
            Sheet.Book.Saved = false;
        }

        internal static object Same(IEnumerable<object> values)
        {
            object first = null;
            bool any = false;
            foreach (object v in values)
            {
                if (!any) { first = v; any = true; }
                else if (!Equals(first, v)) return null;
            }
            return first;
        }
    }

    public class ExcelFont
    {
        readonly ExcelRange _r;
        internal ExcelFont(ExcelRange r) { _r = r; }

        ExcelStyleFont Normal { get { return _r.Sheet.Book.StyleList.List[0].Font; } }

        public object Bold { get { return _r.Common(c => c.Bold); } set { bool b = XCell.Bool(value); _r.Each(c => c.Bold = b); } }
        public object Italic { get { return _r.Common(c => c.Italic); } set { bool b = XCell.Bool(value); _r.Each(c => c.Italic = b); } }
        public object Strikethrough { get { return _r.Common(c => c.Strike); } set { bool b = XCell.Bool(value); _r.Each(c => c.Strike = b); } }
        public object Superscript { get { return _r.Common(c => c.Sup); } set { bool b = XCell.Bool(value); _r.Each(c => { c.Sup = b; if (b) c.Sub = false; }); } }
        public object Subscript { get { return _r.Common(c => c.Sub); } set { bool b = XCell.Bool(value); _r.Each(c => { c.Sub = b; if (b) c.Sup = false; }); } }

        /// <summary>-4142 none, 2 single, -4119 double, 4 / 5 accounting; true means single.</summary>
        public object Underline
        {
            get { return _r.Common(c => c.Underline); }
            set { int u = value is bool ? ((bool)value ? 2 : -4142) : Convert.ToInt32(value); _r.Each(c => c.Underline = u); }
        }

        public object Size
        {
            get { return _r.Common(c => c.FontSize ?? Normal.Size); }
            set { double s = Convert.ToDouble(value); if (s < 1 || s > 409) throw new ArgumentOutOfRangeException("Size"); _r.Each(c => c.FontSize = s); }
        }

        public object Name
        {
            get { return _r.Common(c => c.FontName ?? Normal.Name); }
            set { string n = Convert.ToString(value); _r.Each(c => c.FontName = n); }
        }

        /// <summary>Black (0) while automatic; ColorIndex stays -4105 until a colour is set.</summary>
        public object Color
        {
            get { return _r.Common(c => c.FontColor ?? 0d); }
            set { double d = Convert.ToDouble(value); _r.Each(c => c.FontColor = d); }
        }

        public object ColorIndex { get { return _r.Common(c => c.FontColor.HasValue ? XlPalette.Nearest(c.FontColor.Value) : -4105); } }
    }

    public class ExcelInterior
    {
        readonly ExcelRange _r;
        internal ExcelInterior(ExcelRange r) { _r = r; }

        /// <summary>White (16777215) while there is no fill; setting it makes the fill solid.</summary>
        public object Color
        {
            get { return _r.Common(c => c.Fill ?? 16777215d); }
            set { double d = Convert.ToDouble(value); _r.Each(c => { c.Fill = d; if (c.Pattern == -4142) c.Pattern = 1; }); }
        }

        public object ColorIndex { get { return _r.Common(c => c.Pattern == -4142 ? -4142 : XlPalette.Nearest(c.Fill ?? 16777215d)); } }

        /// <summary>-4142 none, 1 solid, or a hatch; setting -4142 removes the fill.</summary>
        public object Pattern
        {
            get { return _r.Common(c => c.Pattern); }
            set { int p = Convert.ToInt32(value); _r.Each(c => { c.Pattern = p; if (p == -4142) c.Fill = null; }); }
        }
    }

    [DefaultMember("Item")]
    public class ExcelBorders
    {
        readonly ExcelRange _r;
        internal ExcelBorders(ExcelRange r) { _r = r; }

        /// <summary>7 left, 8 top, 9 bottom, 10 right, 11 inside vertical, 12 inside horizontal.</summary>
        public ExcelBorder Item(object index)
        {
            int id = Convert.ToInt32(index);
            // Only the four outer edges and the two inside edges are accepted. Excel also takes 5
            // and 6 for the diagonal borders, which throw here.
            if (id < 7 || id > 12) throw new ArgumentOutOfRangeException("index");
            return new ExcelBorder(_r, id);
        }

        // Setting these on the collection sets every edge, the inside ones too.
        public object LineStyle { set { for (int i = 7; i <= 12; i++) Item(i).LineStyle = value; } }
        /// <summary>
        /// LineStyle and Weight on the collection can only be set here. Excel can also read them,
        /// giving the common value of all the edges.
        /// </summary>
        public object Weight { set { for (int i = 7; i <= 12; i++) Item(i).Weight = value; } }
    }

    /// <summary>One edge of a range. Neighbouring cells share an edge, so a cell's right border is the
    /// next cell's left border.</summary>
    public class ExcelBorder
    {
        readonly ExcelRange _r;
        readonly int _id;
        internal ExcelBorder(ExcelRange r, int id) { _r = r; _id = id; }

        // Horizontal edges sit above row b; vertical edges sit left of column b.
        static long H(int b, int c) { return ExcelWorksheet.Key(b, c) * 2; }
        static long V(int r, int b) { return ExcelWorksheet.Key(r, b) * 2 + 1; }

        IEnumerable<long> Keys()
        {
            bool cut;
            XRect? wr = _r.Work(out cut);
            if (!wr.HasValue) yield break;
            XRect w = wr.Value;
            for (int r = w.R1; r <= w.R2; r++)
                for (int c = w.C1; c <= w.C2; c++)
                {
                    if (_id == 7 && c == w.C1) yield return V(r, c);
                    if (_id == 10 && c == w.C2) yield return V(r, c + 1);
                    if (_id == 8 && r == w.R1) yield return H(r, c);
                    if (_id == 9 && r == w.R2) yield return H(r + 1, c);
                    if (_id == 11 && c > w.C1) yield return V(r, c);
                    if (_id == 12 && r > w.R1) yield return H(r, c);
                }
        }

        object Same(Func<XEdge, object> f)
        {
            var edges = _r.Sheet.Edges;
            var list = Keys().Select(k => { XEdge e; return f(edges.TryGetValue(k, out e) ? e : XEdge.None); }).ToList();
            return list.Count == 0 ? f(XEdge.None) : ExcelRange.Same(list);
        }

        void Each(Action<XEdge> a)
        {
            var edges = _r.Sheet.Edges;
            foreach (long k in Keys().ToList())
            {
                XEdge e;
                if (!edges.TryGetValue(k, out e)) edges[k] = e = new XEdge();
                a(e);
            }
            _r.Sheet.Book.Saved = false;
        }

        /// <summary>-4142 none, 1 continuous, -4119 double, -4115 dash, ...</summary>
        public object LineStyle { get { return Same(e => e.Style); } set { int s = Convert.ToInt32(value); Each(e => e.Style = s); } }

        /// <summary>1 hairline, 2 thin, -4138 medium, 4 thick; a weight on no line draws a continuous one.</summary>
        public object Weight
        {
            get { return Same(e => e.Weight); }
            set { int w = Convert.ToInt32(value); Each(e => { e.Weight = w; if (e.Style == -4142) e.Style = 1; }); }
        }

        public object Color
        {
            get { return Same(e => e.Color ?? 0d); }
            set { double d = Convert.ToDouble(value); Each(e => { e.Color = d; if (e.Style == -4142) e.Style = 1; }); }
        }

        public object ColorIndex { get { return Same(e => e.Color.HasValue ? XlPalette.Nearest(e.Color.Value) : -4105); } }
    }

    public class ExcelComment
    {
        readonly XCell _c;
        internal ExcelComment(XCell c) { _c = c; }

        /// <summary>
        /// Text takes no arguments and only reads the note, unlike Excel's Comment.Text, which can
        /// also replace or insert text.
        /// </summary>
        public string Text() { return _c.Note; }
        public void Delete() { _c.Note = null; }
    }
}
