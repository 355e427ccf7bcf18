// Stand-in for Microsoft Excel (README): the worksheet, its cell store and A1 addresses.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace OfficeStandIns
{
    public class ExcelWorksheet
    {
        internal const int MaxRow = 1048576, MaxCol = 16384;
        internal const double StdWidth = 8.43, StdHeight = 15;

        internal readonly ExcelWorkbook Book;
        internal readonly Dictionary<long, XCell> Store = new Dictionary<long, XCell>();
        internal readonly Dictionary<long, XEdge> Edges = new Dictionary<long, XEdge>();
        internal readonly Dictionary<int, double> ColW = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> RowH = new Dictionary<int, double>();
        internal readonly HashSet<int> HiddenCols = new HashSet<int>(), HiddenRows = new HashSet<int>();
        internal readonly List<XRect> Merges = new List<XRect>();
        internal readonly HashSet<XCell> Busy = new HashSet<XCell>();   // formulas being worked out

        internal ExcelWorksheet(ExcelWorkbook wb, string name) { Book = wb; Name = name; }

        public string Name { get; set; }
        public ExcelApplication Application { get { return Book.Application; } }
        public ExcelWorkbook Parent { get { return Book; } }
        public int Visible { get; set; } = -1;
        public ExcelPageSetup PageSetup { get; } = new ExcelPageSetup();
        public ExcelTab Tab { get; } = new ExcelTab();

        /// <summary>Review > Protect Sheet: its locked cells are then locked.</summary>
        public bool ProtectContents { get; private set; }
        /// <summary>
        /// The password argument is ignored here, so the sheet keeps no password; in Excel, a sheet
        /// protected with a password needs that password again to unprotect it.
        /// </summary>
        public void Protect(object password = null) { ProtectContents = true; }

        /// <summary>Data > Filter: the filter arrows are on (Range.AutoFilter switches them).</summary>
        public bool AutoFilterMode { get; internal set; }

        /// <summary>Range("A1"), Range("A1:C3"), Range("$A$1"), Range("A:A"), or two corners.</summary>
        public ExcelRange Range(object cell1, object cell2 = null)
        {
            XRect a = RectOf(cell1);
            if (!XCell.Missing(cell2)) a = a.Union(RectOf(cell2));
            return new ExcelRange(this, a, 0);
        }

        public ExcelRange Cells { get { return new ExcelRange(this, XRect.All, 0); } }
        public ExcelRange Rows { get { return new ExcelRange(this, XRect.All, 1); } }
        public ExcelRange Columns { get { return new ExcelRange(this, XRect.All, 2); } }

        /// <summary>From the first to the last cell that holds anything; A1 on an empty sheet.</summary>
        public ExcelRange UsedRange { get { return new ExcelRange(this, Used() ?? new XRect(1, 1, 1, 1), 0); } }

        public void Activate() { Book.Active = this; Book.Activate(); }

        public void Delete()
        {
            var list = Book.Worksheets.List;
            // Every sheet counts here, hidden or not, and nothing asks first. Excel refuses only
            // when the last visible sheet would go, and it prompts before deleting while
            // DisplayAlerts is on.
            if (list.Count <= 1) throw new InvalidOperationException("a workbook keeps at least one sheet");
            int i = list.IndexOf(this);
            list.Remove(this);
            if (Book.Active == this) Book.Active = list[Math.Min(i, list.Count - 1)];
        }

        XRect RectOf(object cell)
        {
            var r = cell as ExcelRange;
            if (r != null) return r.Rect;
            // Only A1-style blocks parse here. A defined name or a comma-separated list throws
            // ArgumentException, whereas Excel resolves names and returns a union for a list.
            return XRect.Parse(Convert.ToString(cell));
        }

        internal static long Key(int r, int c) { return (long)r * 32768 + c; }

        internal XCell Cell(int r, int c, bool make)
        {
            XCell x;
            if (Store.TryGetValue(Key(r, c), out x)) return x;
            if (!make) return null;
            x = new XCell { Row = r, Col = c };
            Store[Key(r, c)] = x;
            return x;
        }

        internal XRect? Used()
        {
            if (Store.Count == 0) return null;
            int r1 = MaxRow, c1 = MaxCol, r2 = 1, c2 = 1;
            foreach (var x in Store.Values)
            {
                r1 = Math.Min(r1, x.Row); r2 = Math.Max(r2, x.Row);
                c1 = Math.Min(c1, x.Col); c2 = Math.Max(c2, x.Col);
            }
            return new XRect(r1, c1, r2, c2);
        }

        internal double ColWidth(int c) { double w; return ColW.TryGetValue(c, out w) ? w : StdWidth; }
        internal double RowHeight(int r) { double h; return RowH.TryGetValue(r, out h) ? h : StdHeight; }
    }

    /// <summary>One cell's content and format. Font name and size left null follow the Normal style.</summary>
    internal sealed class XCell
    {
        internal static readonly XCell Blank = new XCell();

        public int Row, Col;
        public object Value;            // double, string, bool or XlErr; null when empty
        public string Formula;          // "=..." or null
        public string NumberFormat = "General", Style = "Normal";
        public int HAlign = 1, VAlign = -4107, Indent, Orientation = -4128, Underline = -4142, Pattern = -4142;
        public bool Wrap, Shrink, Locked = true, Bold, Italic, Strike, Sup, Sub;
        public string FontName, Note;
        public double? FontSize, FontColor, Fill;

        public bool Empty { get { return Value == null && Formula == null; } }

        internal static bool Missing(object o) { return o == null || o is System.Reflection.Missing || o is DBNull; }

        /// <summary>true / false, -1 / 0 / 1, or "True".</summary>
        internal static bool Bool(object v)
        {
            if (v is bool) return (bool)v;
            string s = v as string;
            return s != null ? bool.Parse(s) : Convert.ToDouble(v) != 0;
        }
    }

    internal sealed class XEdge
    {
        internal static readonly XEdge None = new XEdge();
        public int Style = -4142, Weight = 2;
        public double? Color;
    }

    /// <summary>A block of cells, 1-based and inclusive.</summary>
    internal struct XRect
    {
        public readonly int R1, C1, R2, C2;
        public static readonly XRect All = new XRect(1, 1, ExcelWorksheet.MaxRow, ExcelWorksheet.MaxCol);

        public XRect(int r1, int c1, int r2, int c2)
        {
            R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2);
            C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2);
        }

        public int Rows { get { return R2 - R1 + 1; } }
        public int Cols { get { return C2 - C1 + 1; } }
        public long Area { get { return (long)Rows * Cols; } }
        public bool WholeRows { get { return C1 == 1 && C2 == ExcelWorksheet.MaxCol; } }
        public bool WholeCols { get { return R1 == 1 && R2 == ExcelWorksheet.MaxRow; } }
        public bool Has(int r, int c) { return r >= R1 && r <= R2 && c >= C1 && c <= C2; }
        public bool Within(XRect o) { return R1 >= o.R1 && R2 <= o.R2 && C1 >= o.C1 && C2 <= o.C2; }
        public bool Meets(XRect o) { return R1 <= o.R2 && o.R1 <= R2 && C1 <= o.C2 && o.C1 <= C2; }

        public XRect Union(XRect o)
        {
            return new XRect(Math.Min(R1, o.R1), Math.Min(C1, o.C1), Math.Max(R2, o.R2), Math.Max(C2, o.C2));
        }

        public XRect? Cross(XRect o)
        {
            if (!Meets(o)) return null;
            return new XRect(Math.Max(R1, o.R1), Math.Max(C1, o.C1), Math.Min(R2, o.R2), Math.Min(C2, o.C2));
        }

        public bool Equals(XRect o) { return R1 == o.R1 && C1 == o.C1 && R2 == o.R2 && C2 == o.C2; }

        public string Address
        {
            get
            {
                if (WholeCols && !WholeRows) return "$" + ColName(C1) + ":$" + ColName(C2);
                if (WholeRows && !WholeCols) return "$" + R1 + ":$" + R2;
                // A block covering the whole sheet comes out here as $A$1:$XFD$1048576, while
                // Excel gives $1:$1048576 for it.
                string a = "$" + ColName(C1) + "$" + R1;
                return Area == 1 ? a : a + ":$" + ColName(C2) + "$" + R2;
            }
        }

        static readonly Regex Part = new Regex(@"^\$?([A-Z]{1,3})?\$?([0-9]{1,7})?$", RegexOptions.IgnoreCase);

        /// <summary>"A1", "$A$1", "A1:C3", "A:C", "2:4".</summary>
        public static XRect Parse(string a)
        {
            string[] p = (a ?? "").Trim().Split(':');
            if (p.Length > 2 || p[0] == "") throw new ArgumentException("bad address " + a);
            Match m1 = Part.Match(p[0]), m2 = Part.Match(p[p.Length - 1]);
            if (!m1.Success || !m2.Success) throw new ArgumentException("bad address " + a);
            bool col1 = m1.Groups[1].Success, row1 = m1.Groups[2].Success;
            bool col2 = m2.Groups[1].Success, row2 = m2.Groups[2].Success;
            if (col1 != col2 || row1 != row2 || (!col1 && !row1) || (p.Length == 1 && !(col1 && row1)))
                throw new ArgumentException("bad address " + a);
            int c1 = col1 ? ColIndex(m1.Groups[1].Value) : 1, c2 = col1 ? ColIndex(m2.Groups[1].Value) : ExcelWorksheet.MaxCol;
            int r1 = row1 ? int.Parse(m1.Groups[2].Value) : 1, r2 = row1 ? int.Parse(m2.Groups[2].Value) : ExcelWorksheet.MaxRow;
            if (r1 < 1 || r2 < 1 || r1 > ExcelWorksheet.MaxRow || r2 > ExcelWorksheet.MaxRow || c1 > ExcelWorksheet.MaxCol || c2 > ExcelWorksheet.MaxCol)
                throw new ArgumentException("bad address " + a);
            return new XRect(r1, c1, r2, c2);
        }

        public static int ColIndex(string letters)
        {
            int c = 0;
            foreach (char ch in letters.ToUpperInvariant()) c = c * 26 + (ch - 'A' + 1);
            return c;
        }

        public static string ColName(int c)
        {
            string s = "";
            for (; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s;
        }
    }
}
