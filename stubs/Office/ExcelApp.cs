// Stand-in for Microsoft Excel (README): a plain application that keeps its workbooks in memory
// and exposes the object-model members the program reaches by late binding. No process is
// started and there is no window (Hwnd 0). On Windows real Excel takes its place.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace OfficeStandIns
{
    [ComVisible(true), ProgId("Excel.Application")]
    public class ExcelApplication
    {
        /// <summary>The most recently created application, so a test or a person trying a job can
        /// reach what the program opened.</summary>
        public static ExcelApplication Last { get; private set; }

        internal int BookNo;

        public ExcelApplication()
        {
            Workbooks = new ExcelWorkbooks(this);
            Last = this;
        }

        public ExcelWorkbooks Workbooks { get; }
        /// <summary>
        /// Fixed at "16.0" in this stub; real Excel reports the version that is installed.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public int Hwnd { get { return 0; } }
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public int WindowState { get; set; } = -4143;
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; } = 800;
        public double Height { get; set; } = 600;

        public ExcelWorksheet ActiveSheet { get { return Workbooks.Active?.ActiveSheet; } }
        public ExcelWindow ActiveWindow { get { return Workbooks.Active?.Window; } }

        /// <summary>There is no window to bring forward.</summary>
        public void Activate() { }

        /// <summary>
        /// Here every workbook is simply dropped, unsaved and without prompts, and nothing else
        /// happens; real Excel shuts the application down and asks about unsaved changes while
        /// DisplayAlerts is true.
        /// </summary>
        public void Quit()
        {
            foreach (var wb in Workbooks.List.ToArray()) wb.Close();
        }
    }

    [DefaultMember("Item")]
    public class ExcelWorkbooks
    {
        internal readonly List<ExcelWorkbook> List = new List<ExcelWorkbook>();
        internal ExcelWorkbook Active;
        readonly ExcelApplication _app;

        internal ExcelWorkbooks(ExcelApplication app) { _app = app; }

        /// <summary>
        /// Only a 1-based number works here, because a name fails in Convert.ToInt32; Excel also
        /// finds an open workbook by its name.
        /// </summary>
        public ExcelWorkbook Item(object index) { return List[Convert.ToInt32(index) - 1]; }

        /// <summary>
        /// The template argument is ignored, so every new workbook is a blank one; Excel can base
        /// the new workbook on a template file or a sheet type given there.
        /// </summary>
        public ExcelWorkbook Add(object template = null)
        {
            var wb = new ExcelWorkbook(_app, "Book" + (++_app.BookNo));
            List.Add(wb);
            Active = wb;
            return wb;
        }
    }

    public class ExcelWorkbook
    {
        internal readonly ExcelStyles StyleList = new ExcelStyles();
        internal ExcelWorksheet Active;

        internal ExcelWorkbook(ExcelApplication app, string name)
        {
            Application = app;
            Name = name;
            Worksheets = new ExcelSheets(this);
            Active = Worksheets.Add();      // a new workbook has one sheet, as from Excel 2013
            Window = new ExcelWindow();
            Saved = true;
        }

        public ExcelApplication Application { get; }
        public ExcelApplication Parent { get { return Application; } }
        public string Name { get; }
        public ExcelSheets Worksheets { get; }
        public ExcelWorksheet ActiveSheet { get { return Active; } }
        public ExcelStyles Styles { get { return StyleList; } }
        public bool Saved { get; set; }
        internal ExcelWindow Window { get; }
        public ExcelNames Names { get; } = new ExcelNames();

        /// <summary>Review > Protect Workbook; only the structure is kept here.</summary>
        public bool ProtectStructure { get; private set; }
        public void Protect(object password = null, object structure = null) { ProtectStructure = !XCell.Missing(structure) && XCell.Bool(structure); }

        internal void Activate() { Application.Workbooks.Active = this; }

        /// <summary>
        /// saveChanges is ignored and nothing is written; in Excel, true saves the workbook before
        /// it closes.
        /// </summary>
        public void Close(object saveChanges = null)
        {
            var books = Application.Workbooks;
            books.List.Remove(this);
            if (books.Active == this) books.Active = books.List.Count > 0 ? books.List[books.List.Count - 1] : null;
        }
    }

    [DefaultMember("Item")]
    public class ExcelSheets
    {
        internal readonly List<ExcelWorksheet> List = new List<ExcelWorksheet>();
        readonly ExcelWorkbook _wb;
        int _made;

        internal ExcelSheets(ExcelWorkbook wb) { _wb = wb; }

        public int Count { get { return List.Count; } }

        /// <summary>A 1-based index or a sheet name (any case).</summary>
        public ExcelWorksheet Item(object index)
        {
            string name = index as string;
            if (name == null) return List[Convert.ToInt32(index) - 1];
            foreach (var ws in List)
                if (string.Equals(ws.Name, name, StringComparison.OrdinalIgnoreCase)) return ws;
            throw new ArgumentException("no sheet " + name);
        }

        /// <summary>A new sheet goes before the active one, as in Excel, and becomes active.</summary>
        public ExcelWorksheet Add()
        {
            var ws = new ExcelWorksheet(_wb, "Sheet" + (++_made));
            int at = _wb.Active == null ? List.Count : List.IndexOf(_wb.Active);
            List.Insert(at, ws);
            _wb.Active = ws;
            return ws;
        }
    }

    /// <summary>Formulas > Define Name: the workbook's names and what they refer to.</summary>
    [DefaultMember("Item")]
    public class ExcelNames
    {
        readonly List<ExcelName> _list = new List<ExcelName>();

        public int Count { get { return _list.Count; } }
        public ExcelName Item(object index) { return _list[Convert.ToInt32(index) - 1]; }

        /// <summary>A name that looks like a cell or holds a space is refused; one given again is redefined.</summary>
        public ExcelName Add(object name, object refersTo)
        {
            string nm = Convert.ToString(name);
            if (!Regex.IsMatch(nm, @"^[A-Za-z_\\][\w.]*$") || Regex.IsMatch(nm, @"^[A-Za-z]{1,3}\d+$")) throw new ArgumentException("bad name " + nm);
            _list.RemoveAll(x => string.Equals(x.Name, nm, StringComparison.OrdinalIgnoreCase));
            var n = new ExcelName { Name = nm, RefersTo = "=" + Convert.ToString(refersTo).TrimStart('=') };
            _list.Add(n);
            return n;
        }
    }

    public class ExcelName
    {
        public string Name { get; internal set; }
        public string RefersTo { get; internal set; }
    }

    public class ExcelWindow
    {
        public int View { get; set; } = 1;
        public bool DisplayGridlines { get; set; } = true;
        public bool DisplayHeadings { get; set; } = true;
        public double Zoom { get; set; } = 100;
        public bool FreezePanes { get; set; }
        public int SplitRow { get; set; }
        public int SplitColumn { get; set; }
    }

    [DefaultMember("Item")]
    public class ExcelStyles
    {
        internal readonly List<ExcelStyle> List = new List<ExcelStyle>
        {
            new ExcelStyle("Normal", "General"),
            new ExcelStyle("Comma", "_ * #,##0.00_ ;_ * -#,##0.00_ ;_ * \"-\"??_ ;_ @_ "),
            new ExcelStyle("Comma [0]", "_ * #,##0_ ;_ * -#,##0_ ;_ * \"-\"_ ;_ @_ "),
            new ExcelStyle("Currency", "_ \"₹\"* #,##0.00_ ;_ \"₹\"* -#,##0.00_ ;_ \"₹\"* \"-\"??_ ;_ @_ "),
            new ExcelStyle("Currency [0]", "_ \"₹\"* #,##0_ ;_ \"₹\"* -#,##0_ ;_ \"₹\"* \"-\"_ ;_ @_ "),
            new ExcelStyle("Percent", "0%")
        };

        public ExcelStyle Item(object index)
        {
            string name = index as string;
            if (name == null) return List[Convert.ToInt32(index) - 1];
            foreach (var s in List)
                if (string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) return s;
            throw new ArgumentException("no style " + name);
        }
    }

    public class ExcelStyle
    {
        internal ExcelStyle(string name, string nf) { Name = name; NumberFormat = nf; }
        public string Name { get; }
        public string NumberFormat { get; set; }
        /// <summary>The Normal style's font is what every cell shows until its own is set.</summary>
        public ExcelStyleFont Font { get; } = new ExcelStyleFont();
    }

    public class ExcelStyleFont
    {
        public string Name { get; set; } = "Calibri";
        public double Size { get; set; } = 11;
    }

    public class ExcelPageSetup
    {
        public int Orientation { get; set; } = 1;
        public int PaperSize { get; set; } = 9;
        public double LeftMargin { get; set; } = 50.4;
        public double RightMargin { get; set; } = 50.4;
        public double TopMargin { get; set; } = 54;
        public double BottomMargin { get; set; } = 54;
        public bool CenterHorizontally { get; set; }
        public bool CenterVertically { get; set; }
        /// <summary>A percentage, or false when the sheet is fitted to FitToPagesWide/Tall.</summary>
        public object Zoom { get; set; } = 100;
        public object FitToPagesWide { get; set; } = 1;
        public object FitToPagesTall { get; set; } = 1;
        public string PrintArea { get; set; } = "";
        public string PrintTitleRows { get; set; } = "";
        public bool PrintGridlines { get; set; }
        public string LeftHeader { get; set; } = "";
        public string CenterHeader { get; set; } = "";
        public string RightHeader { get; set; } = "";
        public string LeftFooter { get; set; } = "";
        public string CenterFooter { get; set; } = "";
        public string RightFooter { get; set; } = "";
    }

    public class ExcelTab
    {
        double? _color;
        /// <summary>False until a colour is set, as in Excel.</summary>
        public object Color
        {
            get { return _color.HasValue ? (object)_color.Value : false; }
            set { _color = value is bool ? (double?)null : Convert.ToDouble(value); }
        }
        public int ColorIndex { get { return _color.HasValue ? XlPalette.Nearest(_color.Value) : -4142; } }
    }
}
