using System.Collections.Generic;
using System.Linq;
using OfficeStandIns;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class PptGradingTests
    {
        static QuestionSpec Q(int no, string type, int slide, string phrase, string want)
        {
            return new QuestionSpec { q_no = no, text = type, check_type = type, para_no = slide, phrase = phrase, value1 = want };
        }

        [Fact]
        public void A_built_deck_grades_its_questions_before_and_after_the_students_edits()
        {
            // as PptTestForm.StartPowerPointAndDeck does
            object app = OfficeStarter.Create(OfficeStarter.App.PowerPoint);
            object pres = OfficeStarter.AddPresentation(app);
            PptDeck.Build(app, pres, new List<string> { "Annual Report | Year 2024", "Our Goals | Grow sales | Hire staff" });
            // The slide ids of the deck as built are passed to every grading call.
            List<int> baseIds = PptDeck.SlideIds(pres);

            var questions = PptDynamicGrader.Build(new List<QuestionSpec>
            {
                Q(1, "ppt_title_text", 1, "", "Annual Report 2024"),
                Q(2, "ppt_bold", 2, "Grow sales", ""),
                Q(2, "ppt_font_color", 2, "Grow sales", "red"),
                Q(2, "ppt_font_name", 2, "Grow sales", "Arial"),
                Q(3, "ppt_align", 2, "@body", "center"),
                Q(4, "ppt_font_size", 1, "@title", "40"),     // set by PptDeck on the whole title
                Q(5, "ppt_bold", 2, "@body", ""),             // only one phrase of the body gets bold
            });
            bool[] Grade() { return questions.Select(q => q.GradeAll(pres, baseIds)).ToArray(); }

            // Before any edit, only question 4 holds.
            Assert.Equal(new[] { false, false, false, true, false }, Grade());

            // the student's edits, on the presentation the program created
            PptPresentations open = PowerPointApplication.Last.Presentations;
            // The program's deck is the last one opened, at index Count.
            PptPresentation deck = open.Item(open.Count);
            deck.Slides.Item(1).Shapes.Placeholders.Item(1).TextFrame.TextRange.Text = "Annual Report 2024";
            PptTextRange body = deck.Slides.Item(2).Shapes.Placeholders.Item(2).TextFrame.TextRange;
            PptTextRange grow = body.Characters(1, "Grow sales".Length);
            grow.Font.Bold = -1;
            // Office packs red in the low byte of RGB, so 0x0000FF is red.
            grow.Font.Color.RGB = 0x0000FF;
            grow.Font.Name = "Arial";
            // 2 is PowerPoint's value for centre alignment.
            body.ParagraphFormat.Alignment = 2;

            // Every edited question now passes; question 5 still fails.
            Assert.Equal(new[] { true, true, true, true, false }, Grade());
        }
    }
}
