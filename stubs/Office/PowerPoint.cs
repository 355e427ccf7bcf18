// Stand-in for Microsoft PowerPoint (the application behind ProgId "PowerPoint.Application"):
// presentations, slides and their layouts held in memory, with the object-model members the
// program reaches by late binding. No process and no window: HWND is 0. On Windows real
// PowerPoint takes its place.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OfficeStandIns
{
    [ComVisible(true), ProgId("PowerPoint.Application")]
    public sealed class PowerPointApplication
    {
        /// <summary>The most recently created application, so a test (or a person trying a job)
        /// reaches the presentations the program made.</summary>
        public static PowerPointApplication Last { get; private set; }

        public PowerPointApplication()
        {
            Presentations = new PptPresentations(this);
            Last = this;
        }

        public PptPresentations Presentations { get; }
        /// <summary>
        /// This value is fixed here, while real PowerPoint reports the version that is installed.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public int HWND { get { return 0; } }

        public void Quit()
        {
            // Only the presentation list is emptied; this object and Last stay usable. Real
            // PowerPoint exits, and later calls on its object fail.
            Presentations.List.Clear();
        }
    }

    public sealed class PptPresentations
    {
        internal readonly List<PptPresentation> List = new List<PptPresentation>();
        readonly PowerPointApplication _app;

        internal PptPresentations(PowerPointApplication app) { _app = app; }

        public int Count { get { return List.Count; } }
        public PptPresentation Item(int index) { return List[index - 1]; }

        /// <summary>
        /// WithWindow is ignored: every presentation here reports one window, whereas PowerPoint
        /// opens a presentation added with msoFalse without any window.
        /// </summary>
        public PptPresentation Add(int WithWindow = -1)
        {
            var p = new PptPresentation(_app);
            List.Add(p);
            return p;
        }
    }

    public sealed class PptPresentation
    {
        internal PptPresentation(PowerPointApplication app)
        {
            Application = app;
            Slides = new PptSlides(this);
            PageSetup = new PptPageSetup();
            Windows = new PptWindows();
        }

        public PowerPointApplication Application { get; }
        public PptSlides Slides { get; }
        public PptPageSetup PageSetup { get; }
        public PptWindows Windows { get; }
        public int Saved { get; set; }

        public void Close()
        {
            Application.Presentations.List.Remove(this);
        }
    }

    public sealed class PptPageSetup
    {
        public float SlideWidth { get; set; } = 960f;
        public float SlideHeight { get; set; } = 540f;
    }

    public sealed class PptWindows
    {
        readonly PptWindow _one = new PptWindow();
        public int Count { get { return 1; } }
        public PptWindow Item(int index)
        {
            if (index != 1) throw new ArgumentOutOfRangeException("index");
            return _one;
        }
    }

    public sealed class PptWindow
    {
        public int ViewType { get; set; } = 9; // ppViewNormal
    }

    public sealed class PptSlides
    {
        internal readonly List<PptSlide> List = new List<PptSlide>();
        readonly PptPresentation _pres;
        int _nextId = 256;

        internal PptSlides(PptPresentation pres) { _pres = pres; }

        public int Count { get { return List.Count; } }
        public PptSlide Item(int index) { return List[index - 1]; }

        public PptSlide FindBySlideID(int SlideID)
        {
            foreach (PptSlide s in List) if (s.SlideID == SlideID) return s;
            throw new ArgumentException("no slide with id " + SlideID);
        }

        /// <summary>Inserts a slide at Index (1 .. Count+1) with the placeholders of its layout.</summary>
        public PptSlide Add(int Index, int Layout)
        {
            if (Index < 1 || Index > List.Count + 1) throw new ArgumentOutOfRangeException("Index");
            var s = new PptSlide(_pres, _nextId, Layout);
            float w = _pres.PageSetup.SlideWidth, h = _pres.PageSetup.SlideHeight;
            PptShapes sh = s.Shapes;
            switch (Layout)
            {
                case 1: // ppLayoutTitle: centre title + subtitle
                    sh.AddPlaceholder(3, w * 0.125f, h * 0.16f, w * 0.75f, h * 0.34f);
                    sh.AddPlaceholder(4, w * 0.125f, h * 0.53f, w * 0.75f, h * 0.24f);
                    break;
                case 2:  // ppLayoutText
                case 33: // ppLayoutSectionHeader
                    sh.AddPlaceholder(1, w * 0.07f, h * 0.05f, w * 0.86f, h * 0.18f);
                    sh.AddPlaceholder(2, w * 0.07f, h * 0.27f, w * 0.86f, h * 0.63f);
                    break;
                case 11: // ppLayoutTitleOnly
                    sh.AddPlaceholder(1, w * 0.07f, h * 0.05f, w * 0.86f, h * 0.18f);
                    break;
                case 12: // ppLayoutBlank
                    break;
                case 29: // ppLayoutTwoObjects: title + two object placeholders
                    sh.AddPlaceholder(1, w * 0.07f, h * 0.05f, w * 0.86f, h * 0.18f);
                    sh.AddPlaceholder(7, w * 0.07f, h * 0.27f, w * 0.42f, h * 0.63f);
                    sh.AddPlaceholder(7, w * 0.51f, h * 0.27f, w * 0.42f, h * 0.63f);
                    break;
                default:
                    // Any other ppSlideLayout value throws here, though PowerPoint accepts all of
                    // them.
                    throw new ArgumentException("layout " + Layout + " is not in this stand-in");
            }
            _nextId++;
            List.Insert(Index - 1, s);
            return s;
        }
    }

    public sealed class PptSlide
    {
        internal PptSlide(PptPresentation pres, int id, int layout)
        {
            Parent = pres;
            SlideID = id;
            Layout = layout;
            Shapes = new PptShapes(this);
        }

        public PptPresentation Parent { get; }
        public int SlideID { get; }
        public int Layout { get; }
        public PptShapes Shapes { get; }
        public int SlideIndex { get { return Parent.Slides.List.IndexOf(this) + 1; } }

        /// <summary>
        /// This does nothing here; PowerPoint selects the slide in the active window.
        /// </summary>
        public void Select() { }
    }
}
