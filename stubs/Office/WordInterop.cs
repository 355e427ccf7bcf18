// Stand-in for the Office interop assemblies (Microsoft.Office.Interop.Word and
// Microsoft.Office.Core): only the types and members the program compiles against, with Office's
// real enum values. On Windows the real interop assemblies take its place.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Word's own Document interface has a great many members; this one has only Paragraphs, so
    /// code typed against the interface can reach nothing else through it.
    /// </summary>
    public interface Document
    {
        Paragraphs Paragraphs { get; }
    }

    public interface Paragraphs
    {
        int Count { get; }
        Paragraph this[int index] { get; }
    }

    public interface Paragraph
    {
        Range Range { get; }
        ParagraphFormat Format { get; }
    }

    public interface ParagraphFormat
    {
        WdParagraphAlignment Alignment { get; set; }
    }

    public interface Range
    {
        int Start { get; set; }
        int End { get; set; }
        string Text { get; set; }
        Font Font { get; }
        Range Duplicate { get; }
        Find Find { get; }
        WdColorIndex HighlightColorIndex { get; set; }
    }

    public interface Font
    {
        WdUnderline Underline { get; set; }
        int Bold { get; set; }
        int Italic { get; set; }
        float Size { get; set; }
        string Name { get; set; }
        WdColor Color { get; set; }
    }

    public interface Find
    {
        bool Forward { get; set; }
        WdFindWrap Wrap { get; set; }
        bool MatchCase { get; set; }
        void ClearFormatting();
        bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null,
            object MatchWildcards = null, object MatchSoundsLike = null, object MatchAllWordForms = null,
            object Forward = null, object Wrap = null, object Format = null, object ReplaceWith = null,
            object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null);
    }

    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphJustify = 3 }
    public enum WdColor { wdColorAutomatic = -16777216, wdColorRed = 255 }
    public enum WdColorIndex { wdNoHighlight = 0, wdYellow = 7 }
    public enum WdFindWrap { wdFindStop = 0 }
    /// <summary>
    /// Word also defines wdLineSpaceAtLeast as 3 and wdLineSpaceExactly as 4, which this enum
    /// leaves out.
    /// </summary>
    public enum WdLineSpacing { wdLineSpaceSingle = 0, wdLineSpace1pt5 = 1, wdLineSpaceDouble = 2, wdLineSpaceMultiple = 5 }
    public enum WdListType { wdListNoNumbering = 0, wdListBullet = 2, wdListOutlineNumbering = 4, wdListMixedNumbering = 5, wdListPictureBullet = 6 }
    public enum WdListNumberStyle { wdListNumberStyleArabic = 0, wdListNumberStyleUpperRoman = 1, wdListNumberStyleLowerRoman = 2, wdListNumberStyleUpperLetter = 3, wdListNumberStyleLowerLetter = 4 }
    public enum WdLineStyle { wdLineStyleNone = 0 }
    public enum WdFieldType { wdFieldPage = 33 }
    public enum WdPreferredWidthType { wdPreferredWidthPercent = 2 }
    public enum WdInlineShapeType { wdInlineShapePicture = 3, wdInlineShapeLinkedPicture = 4 }
    public enum WdWrapType { wdWrapSquare = 0, wdWrapTight = 1, wdWrapThrough = 2, wdWrapFront = 3, wdWrapTopBottom = 4, wdWrapBehind = 5, wdWrapInline = 7 }
}

namespace Microsoft.Office.Core
{
    public enum MsoShapeType { msoAutoShape = 1, msoLine = 9, msoLinkedPicture = 11, msoPicture = 13, msoTextEffect = 15, msoTextBox = 17 }
}
