// Stand-in for Microsoft Word, which these machines lack (README): a plain class that
// CreateObject("Word.Application") creates under Mono. It keeps its documents in memory and has
// only the object-model members the program reaches; no window, no process (Hwnd 0).
// A test, or a person trying a job, reaches what the program created through WordApplication.Last.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OfficeStandIns
{
    [ComVisible(true), ProgId("Word.Application")]
    public class WordApplication
    {
        /// <summary>The application created last (the one the running exam uses).</summary>
        public static WordApplication Last { get; private set; }

        public WordApplication()
        {
            Documents = new WordDocuments(this);
            ActiveWindow = new WordWindow();
            Selection = new WordSelection();
            Last = this;
        }

        public WordDocuments Documents { get; private set; }
        public WordWindow ActiveWindow { get; private set; }
        public WordSelection Selection { get; private set; }
        public string Version { get { return "16.0"; } }
        public bool Visible { get; set; }
        public object DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; } = true;

        public void Activate() { }

        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            Documents.Clear();
        }
    }

    public class WordDocuments
    {
        private readonly WordApplication _app;
        private readonly List<WordDocument> _docs = new List<WordDocument>();

        internal WordDocuments(WordApplication app) { _app = app; }

        public int Count { get { return _docs.Count; } }

        /// <summary>1-based, as Word's collections are.</summary>
        public WordDocument Item(int Index) { return _docs[Index - 1]; }

        public WordDocument Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            WordDocument d = new WordDocument(_app);
            _docs.Add(d);
            return d;
        }

        internal void Remove(WordDocument d) { _docs.Remove(d); }
        internal void Clear() { _docs.Clear(); }
    }

    public class WordWindow
    {
        public WordWindow() { View = new WordView(); ActivePane = new WordPane(View); }
        public WordView View { get; private set; }
        public WordPane ActivePane { get; private set; }
        public int Hwnd { get { return 0; } }
    }

    public class WordPane
    {
        internal WordPane(WordView view) { View = view; }
        public WordView View { get; private set; }
    }

    public class WordView
    {
        public int Type { get; set; } = 3;     // wdPrintView
        public bool ShowAll { get; set; }
    }

    public class WordSelection
    {
        /// <summary>Moves the (invisible) cursor; nothing to do without a window.</summary>
        public int HomeKey(object Unit = null, object Extend = null) { return 0; }
    }
}
