// Stand-in for Microsoft PowerPoint: a slide's shapes (layout placeholders, AutoShapes, text
// boxes) and their text frames, held in memory.
using System;
using System.Collections.Generic;

namespace OfficeStandIns
{
    public sealed class PptShapes
    {
        internal readonly List<PptShape> List = new List<PptShape>();
        readonly PptSlide _slide;
        int _nextId = 2;

        internal PptShapes(PptSlide slide) { _slide = slide; }

        public int Count { get { return List.Count; } }
        public PptShape Item(int index) { return List[index - 1]; }
        public PptPlaceholders Placeholders { get { return new PptPlaceholders(List.FindAll(s => s.Type == 14)); } }

        /// <summary>An AutoShape (msoAutoShape 1) of the given msoAutoShapeType; its text is white and centred.</summary>
        public PptShape AddShape(int Type, float Left, float Top, float Width, float Height)
        {
            // Every AutoShape is named "Shape n" here, whatever its type, while PowerPoint names
            // it after its shape type, such as "Rectangle n".
            return Add(new PptShape(_slide, _nextId, 1, Type, 0, "Shape", Left, Top, Width, Height,
                new PptCharFmt { Name = "Calibri", Size = 18f, Rgb = 0xFFFFFF, Theme = 14 }, new PptParaFmt { Alignment = 2 }));
        }

        /// <summary>A text box (msoTextBox 17).</summary>
        public PptShape AddTextbox(int Orientation, float Left, float Top, float Width, float Height)
        {
            // Orientation is ignored, so the text stays horizontal whatever msoTextOrientation
            // value is asked for.
            PptShape s = new PptShape(_slide, _nextId, 17, 1, 0, "TextBox", Left, Top, Width, Height,
                new PptCharFmt { Name = "Calibri", Size = 18f }, new PptParaFmt());
            s.TextFrame.AutoSize = 1; // ppAutoSizeShapeToFitText
            return Add(s);
        }

        /// <summary>A layout placeholder (msoPlaceholder 14) of the given ppPlaceholder type.</summary>
        internal PptShape AddPlaceholder(int phType, float left, float top, float width, float height)
        {
            bool title = phType == 1 || phType == 3;
            bool centred = phType == 3 || phType == 4;
            string name = title ? "Title" : phType == 4 ? "Subtitle" : "Content Placeholder";
            var cf = new PptCharFmt
            {
                Name = title ? "Calibri Light" : "Calibri",
                Size = phType == 3 ? 60f : phType == 1 ? 44f : phType == 4 ? 24f : 28f
            };
            return Add(new PptShape(_slide, _nextId, 14, 1, phType, name, left, top, width, height,
                cf, new PptParaFmt { Alignment = centred ? 2 : 1 }));
        }

        PptShape Add(PptShape s)
        {
            _nextId++;
            List.Add(s);
            return s;
        }
    }

    public sealed class PptPlaceholders
    {
        readonly List<PptShape> _list;
        internal PptPlaceholders(List<PptShape> list) { _list = list; }
        public int Count { get { return _list.Count; } }
        public PptShape Item(int index) { return _list[index - 1]; }
    }

    public sealed class PptShape
    {
        readonly int _phType;

        internal PptShape(PptSlide slide, int id, int type, int autoType, int phType, string name,
            float left, float top, float width, float height, PptCharFmt cf, PptParaFmt pf)
        {
            Parent = slide;
            Id = id;
            Type = type;
            AutoShapeType = autoType;
            _phType = phType;
            Name = name + " " + (id - 1);
            Left = left; Top = top; Width = width; Height = height;
            TextFrame = new PptTextFrame(this, new PptStory(cf, pf));
        }

        public PptSlide Parent { get; }
        public int Id { get; }
        /// <summary>msoShapeType: 1 AutoShape, 14 placeholder, 17 text box.</summary>
        public int Type { get; }
        public int AutoShapeType { get; }
        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int HasTextFrame { get { return -1; } }
        public PptTextFrame TextFrame { get; }

        public PptPlaceholderFormat PlaceholderFormat
        {
            get
            {
                if (_phType == 0) throw new InvalidOperationException("This shape is not a placeholder.");
                return new PptPlaceholderFormat(_phType);
            }
        }
    }

    public sealed class PptPlaceholderFormat
    {
        internal PptPlaceholderFormat(int type) { Type = type; }
        /// <summary>ppPlaceholder: 1 title, 2 body, 3 centre title, 4 subtitle, 7 object.</summary>
        public int Type { get; }
    }

    public sealed class PptTextFrame
    {
        internal readonly PptStory Story;

        internal PptTextFrame(PptShape shape, PptStory story)
        {
            Parent = shape;
            Story = story;
        }

        public PptShape Parent { get; }
        public int AutoSize { get; set; }
        public int HasText { get { return Story.Text.Length > 0 ? -1 : 0; } }
        /// <summary>The whole text; it keeps spanning all of it as the text changes.</summary>
        public PptTextRange TextRange { get { return new PptTextRange(Story, 0, 0, true); } }
    }
}
