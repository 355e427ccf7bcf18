using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdeLor.OfficeTrainer.Tests
{
    public class TypingGraderTests
    {
        static TypingGrader.Cat[] Cats(TypingGrader.Report r) { return r.Details.Select(d => d.Category).ToArray(); }

        [Fact]
        public void Words_are_sorted_into_their_error_categories()
        {
            // quickbrown covers quick and brown in one Spacing entry, and the second jumps adds an
            // Addition entry, so nine passage words still give nine entries.
            var r = TypingGrader.Grade("The quick brown fox jumps over the lazy dog", "the quickbrown fax jumps jumps over", false, 60, 0, 0);
            Assert.Equal(new[] { TypingGrader.Cat.Capitalization, TypingGrader.Cat.Spacing, TypingGrader.Cat.FullError,
                TypingGrader.Cat.Correct, TypingGrader.Cat.Addition, TypingGrader.Cat.Correct,
                TypingGrader.Cat.NotTyped, TypingGrader.Cat.NotTyped, TypingGrader.Cat.NotTyped }, Cats(r));
            Assert.Equal("repeat_word", r.Details[4].Kind);
            Assert.Equal(1, r.CapitalErrors); Assert.Equal(1, r.SpacingErrors); Assert.Equal(1, r.FullErrors);
            // The untyped tail counts as NotTyped, not as omissions.
            Assert.Equal(3, r.NotTyped); Assert.Equal(0, r.Omissions);
        }

        [Fact]
        public void Speed_accuracy_and_marks_follow_the_stock_rules()
        {
            // 10 words typed in 2 minutes, one spelling mistake (weight 1): gross 5, net 4.5 WPM.
            string p = "one two three four five six seven eight nine ten";
            var r = TypingGrader.Grade(p, "one two three four five six seven eight nine tem", false, 120, 0, 0);
            // 10 words in 2 minutes give 5 gross WPM.
            Assert.Equal(5, r.GrossWpm, 3);
            // One mistake of weight 1 leaves 9 words over 2 minutes, so 4.5 net WPM.
            Assert.Equal(4.5, r.NetWpm, 3);
            Assert.Equal(90, r.Accuracy, 3);
            // Nine correct words at 0.05 each.
            Assert.Equal(9 * 0.05, r.Marks, 6);
            Assert.False(r.Pass);
            Assert.True(r.DefaultRules);
        }

        [Fact]
        public void An_exams_typing_rules_change_marks_and_pass()
        {
            var exam = new ExamInfo { code = "t", name = "T", rules = new ExamRules() };
            exam.rules.typing.result = "wpm";
            exam.rules.typing.en.qualify_wpm = 4;
            exam.rules.typing.calc.marks_mode = "slab";
            // Each slab pairs a WPM threshold with the marks it gives.
            exam.rules.typing.en.slabs = "4:10, 8:20";
            TypingGrader.Rules rules = exam.TypingRules();
            string p = "one two three four five six seven eight nine ten";
            var r = TypingGrader.Grade(p, p, false, 120, 0, 0, rules);
            Assert.Equal(10, r.Marks, 6);           // 5 WPM reaches the 4 slab, not the 8 slab
            Assert.True(r.Pass);                   // speed mode: net 5 >= 4
            var slow = TypingGrader.Grade(p, "one two three", false, 120, 0, 0, rules);
            Assert.False(slow.Pass);
            // 3 words in 2 minutes is 1.5 WPM, which reaches no slab, so 0 marks.
            Assert.Equal(0, slow.Marks, 6);
        }

        [Fact]
        public void Hindi_typed_in_kruti_is_graded_on_its_unicode_form()
        {
            string uni = "भारत देश महान";
            string kruti = KrutiUnicode.FromUnicode(uni);
            // true marks the typed text as Kruti, which is graded on its Unicode form.
            var r = TypingGrader.Grade(uni, kruti, true, 60, 0, 0);
            Assert.Equal(3, r.CorrectWords);
            // Three correct words at 0.0625 each.
            Assert.Equal(3 * 0.0625, r.Marks, 6);
        }
    }
}
