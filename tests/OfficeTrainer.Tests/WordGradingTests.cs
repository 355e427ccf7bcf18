/*
 * Drives the Word graders through two question sets on fresh five-paragraph documents: first the
 * built-in Exercise 1, edited through typed interop properties, then a spec-built set edited
 * through OfficeLate Get, Set and Call. Open, Body and Hit pick out the document and the ranges
 * that edits go to, and Grade runs every question in list order so each assertion can compare the
 * whole result array. Each set is graded untouched first, where every question must fail, then
 * after partial edits and again after the full edits.
 */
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
            // Checks that OfficeStarter recorded no process id and that WordApplication.Last is
            // the very object returned, so the document read back below belongs to this call's
            // application.
            Assert.Equal(0, OfficeStarter.LastPid);
            Assert.Same(app, WordApplication.Last);
            return WordApplication.Last.Documents.Item(1);   // the student's side
        }

        static WordRange Body(WordDocument d, int para)
        {
            Range r = d.Paragraphs[para].Range;
            // Drops the last character of the paragraph range, its \r mark, so a paragraph
            // spanning 0..20 gives the range 0..19.
            return d.Range(r.Start, r.End - 1);
        }

        static WordRange Hit(WordDocument d, string phrase, int nth = 1)
        {
            int i = -1;
            // Each pass searches case-insensitively from one past the previous hit, so nth = 2
            // returns the second occurrence in the whole document text, not within one paragraph.
            for (int k = 0; k < nth; k++) i = d.Content.Text.IndexOf(phrase, i + 1, StringComparison.OrdinalIgnoreCase);
            return d.Range(i, i + phrase.Length);
        }

        // as TestForm.SubmitExam grades
        static bool[] Grade(List<Question> qs, object doc) { return qs.Select(q => DynamicGrader.GradeLate(q, doc)).ToArray(); }

        static QuestionSpec Spec(int q, string type, int para, string phrase, string value)
        {
            return new QuestionSpec { q_no = q, text = type, check_type = type, para_no = para, phrase = phrase, value1 = value };
        }

        [Fact]
        public void Word_graders_pass_only_after_the_matching_edits()
        {
            // the built-in Word Exercise 1 (typed interop), edits through the typed interfaces
            List<Question> qs = QuestionBank.WordExercise1();
            WordDocument d = Open(QuestionBank.Paragraphs);
            Assert.Equal(5, d.Paragraphs.Count);
            Assert.All(Grade(qs, d), Assert.False);

            // Underlines paragraph 1 except the last five characters of its text, which must not
            // satisfy the underline question.
            d.Range(Body(d, 1).Start, Body(d, 1).End - 5).Font.Underline = WdUnderline.wdUnderlineSingle;  // a short drag
            Hit(d, "computer skills").Font.Bold = -1;                                                     // one of two
            bool[] half = Grade(qs, d);
            Assert.False(half[0]); Assert.False(half[1]);

            Body(d, 1).Font.Underline = WdUnderline.wdUnderlineSingle;
            // The first occurrence was bolded with -1 and this one with 1; the full pass below
            // shows the grader reads both values as bold.
            Hit(d, "computer skills", 2).Font.Bold = 1;
            d.Paragraphs[3].Format.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
            Body(d, 4).Font.Size = 18;
            Body(d, 5).Font.Italic = -1;
            Hit(d, "typing speed").Font.Color = WdColor.wdColorRed;
            Hit(d, "typing speed", 2).Font.Color = WdColor.wdColorRed;
            d.Paragraphs[2].Format.Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
            // Hit always finds the first remaining match, so the same replacement run twice
            // changes the first two occurrences in turn.
            Hit(d, "practice").Text = "exercise";
            Hit(d, "practice").Text = "exercise";
            Body(d, 4).Font.Name = "Arial";
            Hit(d, "success").HighlightColorIndex = WdColorIndex.wdYellow;

            Assert.All(Grade(qs, d), Assert.True);
            // The text replacements must leave every paragraph mark in place.
            Assert.Equal(5, d.Paragraphs.Count);

            // a spec-built set (late bound), edits made the way VB late binding hands them on
            qs = DynamicGrader.Build(new List<QuestionSpec>
            {
                Spec(1, "bold_phrase", 2, "computer skills", ""),
                Spec(2, "underline_para", 1, "", ""),
                Spec(3, "align_para", 3, "", "center"),
                Spec(3, "color_phrase", 1, "typing speed", "red"),
                Spec(4, "font_size_para", 4, "", "18"),
            });
            d = Open(QuestionBank.Paragraphs);
            Assert.All(Grade(qs, d), Assert.False);

            OfficeLate.Set(OfficeLate.Get(Hit(d, "computer skills"), "Font"), "Bold", true);
            OfficeLate.Set(OfficeLate.Get(Hit(d, "computer skills", 2), "Font"), "Bold", true);
            OfficeLate.Set(OfficeLate.Get(Body(d, 1), "Font"), "Underline", 1);
            OfficeLate.Set(OfficeLate.Call(OfficeLate.Get(d, "Paragraphs"), "Item", 3), "Alignment", 1);
            OfficeLate.Set(OfficeLate.Get(Hit(d, "typing speed"), "Font"), "Color", 255);
            // Build merges the two specs with q_no 3 into one question, giving four results; 255
            // is wdColorRed, and only the first typing speed is red so far.
            Assert.Equal(new[] { true, true, false, false }, Grade(qs, d));   // Q3 wants both checks
            OfficeLate.Set(OfficeLate.Get(Hit(d, "typing speed", 2), "Font"), "Color", 255);
            // Size 18 set on the whole Content also covers paragraph 4, which is enough for
            // font_size_para.
            OfficeLate.Set(OfficeLate.Get(OfficeLate.Get(d, "Content"), "Font"), "Size", 18.0);
            Assert.Equal(new[] { true, true, true, true }, Grade(qs, d));

            qs = DynamicGrader.Build(new List<QuestionSpec> { Spec(1, "line_numbers_on", 0, "", "continuous"), Spec(2, "line_numbers_on", 0, "", "restart_page") });
            d.PageSetup.LineNumbering.Active = -1;
            d.PageSetup.LineNumbering.RestartMode = 2;   // wdRestartContinuous
            // Only the continuous spec matches RestartMode 2; restart_page asks for another mode,
            // so it stays false.
            Assert.Equal(new[] { true, false }, Grade(qs, d));
        }
    }
}
