using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using OfficeStandIns;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    // The Word graders over the stand-in, with the document laid out as TestForm lays it out.
    public class WordGradingTests
    {
        static WordDocument Open(string[] paragraphs)
        {
            object app = OfficeStarter.Create(OfficeStarter.App.Word);
            object doc = OfficeStarter.AddDocument(app);
            OfficeStarter.SetText(doc, string.Join("\r", paragraphs) + "\r");
            Assert.Equal(0, OfficeStarter.LastPid);
            Assert.Same(app, WordApplication.Last);
            return WordApplication.Last.Documents.Item(1);   // the student's side
        }

        static WordRange Body(WordDocument d, int para)
        {
            Range r = d.Paragraphs[para].Range;
            return d.Range(r.Start, r.End - 1);
        }

        static WordRange Hit(WordDocument d, string phrase, int nth = 1)
        {
            int i = -1;
            for (int k = 0; k < nth; k++) i = d.Content.Text.IndexOf(phrase, i + 1, StringComparison.OrdinalIgnoreCase);
            return d.Range(i, i + phrase.Length);
        }

        static bool[] Grade(List<Question> qs, object doc) { return qs.Select(q => q.Grade((Document)doc)).ToArray(); }

        [Fact]
        public void Word_exercise_1_passes_only_after_each_edit()
        {
            List<Question> qs = QuestionBank.WordExercise1();
            WordDocument d = Open(QuestionBank.Paragraphs);
            Assert.Equal(5, d.Paragraphs.Count);
            Assert.All(Grade(qs, d), Assert.False);

            d.Range(Body(d, 1).Start, Body(d, 1).End - 5).Font.Underline = WdUnderline.wdUnderlineSingle;  // a short drag
            Hit(d, "computer skills").Font.Bold = -1;                                                     // one of two
            bool[] half = Grade(qs, d);
            Assert.False(half[0]); Assert.False(half[1]);

            Body(d, 1).Font.Underline = WdUnderline.wdUnderlineSingle;
            Hit(d, "computer skills", 2).Font.Bold = 1;
            d.Paragraphs[3].Format.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
            Body(d, 4).Font.Size = 18;
            Body(d, 5).Font.Italic = -1;
            Hit(d, "typing speed").Font.Color = WdColor.wdColorRed;
            Hit(d, "typing speed", 2).Font.Color = WdColor.wdColorRed;
            d.Paragraphs[2].Format.Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
            Hit(d, "practice").Text = "exercise";
            Hit(d, "practice").Text = "exercise";
            Body(d, 4).Font.Name = "Arial";
            Hit(d, "success").HighlightColorIndex = WdColorIndex.wdYellow;

            Assert.All(Grade(qs, d), Assert.True);
            Assert.Equal(5, d.Paragraphs.Count);
        }
    }
}
