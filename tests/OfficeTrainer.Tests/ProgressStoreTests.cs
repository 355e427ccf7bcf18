/*
 * Records typing and Word results into the progress history. It then checks what the program
 * derives from that history: summaries per kind, weak topics, the mistake bank, smart-practice
 * sets, and the current exam's max and pass marks. The history and mistake bank persist between
 * tests, so tests count from a starting size or use exercise ids of their own. An exercise id of
 * int.MinValue marks a drill, which typing summaries and ScoreStore leave out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class ProgressStoreTests
    {
        static QuestionSpec Q(int no, string type, int para)
        {
            return new QuestionSpec { q_no = no, check_type = type, para_no = para, text = "Paragraph " + para + " पर " + type };
        }

        // Results and per-check outcomes as a test form hands them over.
        static ResultDetails Details(List<QuestionSpec> specs, params bool[] ok)
        {
            var d = new ResultDetails();
            // Each question group from ProgressStore.Groups gets one outcome list. ok is indexed
            // by the number of groups already added, so it takes one bool per group, not one per
            // spec.
            foreach (var g in ProgressStore.Groups(specs))
                d.Outcomes.Add(g.Select(s => new CheckOutcome { Spec = s, Ok = ok[d.Outcomes.Count] }).ToList());
            return d;
        }

        static void Word(int exId, string src, List<QuestionSpec> specs, Dictionary<int, int[]> origins, params bool[] ok)
        {
            // Every question is worth 2 marks here, so two questions give a max of 4.
            ProgressStore.RecordOffice(false, exId, "Word " + exId, src, specs, ok.ToList(), Details(specs, ok), q => 2.0, origins);
        }

        [Fact]
        public void Typing_and_Word_results_show_in_history_summary_and_weak_topics()
        {
            // History persists between tests, so counts are taken relative to its size now.
            int before = ProgressStore.All().Count;
            // One misspelt word out of four gives 3 right of 4.
            ProgressStore.RecordTyping(TypingGrader.Grade("alpha beta gamma delta", "alpha betta gamma delta", false, 60, 0, 0), 7001, "Typing 1", "practice");
            Word(8101, "practice", new List<QuestionSpec> { Q(1, "bold_para", 1), Q(2, "align_para", 1) }, null, true, false);
            ProgressStore.RecordTyping(null, 7001, "closed early", "practice");         // nothing to keep

            List<ProgressStore.Attempt> all = ProgressStore.All();
            // Only two attempts were added, because the null typing report is skipped.
            Assert.Equal(before + 2, all.Count);
            ProgressStore.Attempt t = all[all.Count - 2], w = all[all.Count - 1];
            Assert.Equal("typing_en", t.kind); Assert.Equal(3, t.right); Assert.Equal(4, t.total);
            // Two questions at 2 marks give a max of 4; one right question gives 2 marks and a Pct
            // of 0.5.
            Assert.Equal("word", w.kind); Assert.Equal(2, w.marks); Assert.Equal(4, w.max); Assert.Equal(1, w.right); Assert.Equal(0.5, w.Pct);

            ProgressStore.KindSummary sm = ProgressStore.Summary("word", all);
            Assert.Same(w, sm.Last);
            // LastScore is the last attempt's percentage scaled to the current exam's max for the
            // kind.
            Assert.Equal(0.5 * ProgressStore.MaxOf("word"), sm.LastScore, 6);
            // A word drill is not a test: the typing summary skips it.
            int typed = ProgressStore.Summary("typing_en", all).Count;
            ProgressStore.RecordTyping(TypingGrader.Grade("alpha", "alpha", false, 60, 0, 0), int.MinValue, "drill", "drill");
            Assert.Equal(typed, ProgressStore.Summary("typing_en", ProgressStore.All()).Count);

            // Only the attempts added here are passed in, so older history cannot add topics.
            List<ProgressStore.Weak> weak = ProgressStore.WeakTopics(all.GetRange(before, all.Count - before), 50);   // this test's own
            ProgressStore.Weak align = weak.Single(x => x.Key == "w:align");
            Assert.Equal("word", align.Kind); Assert.True(align.CanPractice); Assert.True(align.Rate < 1);
            Assert.DoesNotContain(weak, x => x.Key == "w:fontstyle");          // answered right
            // The misspelling above makes spelling a weak typing topic that can be practised.
            Assert.Contains(weak, x => x.Key == "typing_en:spell" && x.CanPractice);
            // The kinds list limits weak topics to Word.
            Assert.DoesNotContain(ProgressStore.WeakTopics(all, 50, new List<string> { "word" }), x => x.Kind == "typing_en");

            // My Progress builds its cards, chart and weak topics from the same history.
            using (var f = new ProgressForm(new List<ExerciseInfo>()))
            {
                // Show runs the form's building code against the same history; Pending is still
                // null afterwards.
                f.Show();
                Assert.Null(f.Pending);
            }
        }

        [Fact]
        public void Smart_practice_takes_only_open_questions_and_a_right_answer_closes_them()
        {
            var specs = new List<QuestionSpec> { Q(1, "shading_para", 1), Q(2, "border_para", 2), Q(3, "tab_stop_para", 1) };
            specs[1].text = "पैरा २ पर border लगाएँ";      // a Hindi text may write its number in Devanagari digits
            var pool = new List<ExerciseInfo> { new ExerciseInfo { id = 8201, type = "word", title = "Word 8201",
                paragraphs = new List<string> { "Pehla para.", "Doosra para." }, questions = specs } };
            // Questions 1 and 3 are right and question 2 is wrong, so only 8201:2 enters the bank,
            // keyed as exercise:question under its topic.
            Word(8201, "practice", specs, null, true, false, true);
            Assert.Contains("8201:2", MistakeBank.OpenQuestions("word", "w:paraborder"));
            Assert.DoesNotContain("8201:2", MistakeBank.OpenQuestions("word", "w:shading"));

            // Only the open question is taken into the set.
            List<SmartPractice.Set> sets = SmartPractice.BuildMany("word", pool, null, 5);
            SmartPractice.Set set = Assert.Single(sets);
            // Origins maps the set's question 1 back to exercise 8201, question 2, so a result can
            // close that bank entry.
            Assert.Equal(new[] { 8201, 2 }, set.Ex.Origins[1]);
            Assert.Equal(new[] { "border_para" }, set.Ex.questions.Select(s => s.check_type).ToArray());

            // The set is answered right: the question leaves the bank and nothing is left to build.
            ProgressStore.RecordOffice(false, set.Ex.id, set.Ex.title, "smart", set.Ex.questions, new List<bool> { true },
                Details(set.Ex.questions, true), q => 2.0, set.Ex.Origins);
            Assert.DoesNotContain("8201:2", MistakeBank.OpenQuestions("word", null));
            Assert.DoesNotContain("border_para", ProgressStore.WrongTypes(ProgressStore.All(), "word"));
            // No open question remains, so no set is built.
            Assert.Empty(SmartPractice.BuildMany("word", pool, null, 5));
        }

        [Fact]
        public void A_mistyped_word_stays_open_until_typed_right_in_two_attempts()
        {
            // True while zephyr is an open spelling mistake.
            System.Func<bool> open = () => MistakeBank.OpenWords("typing_en", "spell").Any(w => w.u == "zephyr");
            // zephir is a spelling slip, not a capital one, so the word is opened under spell
            // only.
            ProgressStore.RecordTyping(TypingGrader.Grade("zephyr quartz", "zephir quartz", false, 60, 0, 0), 7002, "T", "practice");
            Assert.True(open());
            Assert.DoesNotContain(MistakeBank.OpenWords("typing_en", "cap"), w => w.u == "zephyr");
            // Right and wrong in the same attempt is no right run.
            ProgressStore.RecordTyping(TypingGrader.Grade("zephyr zephyr", "zephyr zepher", false, 60, 0, 0), 7002, "T", "practice");
            // The first clean attempt leaves the word open.
            ProgressStore.RecordTyping(TypingGrader.Grade("zephyr quartz", "zephyr quartz", false, 60, 0, 0), 7002, "T", "practice");
            Assert.True(open());
            // A second clean attempt closes it, even though it is a drill.
            ProgressStore.RecordTyping(TypingGrader.Grade("zephyr zephyr", "zephyr zephyr", false, 60, 0, 0), int.MinValue, "drill", "drill");
            Assert.False(open());
        }

        [Fact]
        public void A_typing_drill_gives_each_open_word_five_times_as_a_free_practice_passage()
        {
            // quixotik opens quixotic; jovial was typed right and opens nothing.
            ProgressStore.RecordTyping(TypingGrader.Grade("quixotic jovial", "quixotik jovial", false, 60, 0, 0), 7003, "T", "practice");
            SmartPractice.Set set = SmartPractice.BuildTypingSets("typing_en", "spell", new List<ExerciseInfo>())
                .Single(s => s.TopicNames.Contains("quixotic"));
            // The passage repeats each open word five times.
            Assert.Equal(5, set.Ex.paragraphs[0].Split(' ').Count(w => w == "quixotic"));
            Assert.DoesNotContain("jovial", set.Ex.paragraphs[0]);
            // ScoreStore keeps no score for the int.MinValue id.
            Assert.Equal(int.MinValue, set.Ex.id);
            Assert.True(set.Ex.is_free && set.Ex.type == "typing_en" && set.Minutes >= 3);
        }

        [Fact]
        public void A_passage_drill_offers_the_English_passage_not_typed_last_from_the_launchers_pool()
        {
            StandIn.Up();
            ExamCatalog.Apply(Api.Exams(Licensing.ProductId));
            ExamCatalog.Select("rssb_ldc");
            List<ExerciseInfo> pool;
            using (var l = new LauncherForm())
            {
                const BindingFlags Own = BindingFlags.NonPublic | BindingFlags.Instance;
                // Reflection reaches the launcher's private exercise list and pool builder.
                typeof(LauncherForm).GetField("_exercises", Own).SetValue(l, Api.Sync(Licensing.ProductId));   // as Update Exercises
                pool = (List<ExerciseInfo>)typeof(LauncherForm).GetMethod("PracticePool", Own).Invoke(l, null);
            }
            ExerciseInfo typed = pool.Single(e => e.id == 301);
            // Typing passage 301 badly makes it the passage typed last.
            ProgressStore.RecordTyping(TypingGrader.Grade(typed.paragraphs[0], "The quick fox", false, 60, 0, 0), 301, typed.title, "practice");
            SmartPractice.Set set = Assert.Single(SmartPractice.BuildPassageSets("typing_en", pool, 3));
            // The single set offers 304, another passage from the same pool.
            Assert.Equal(304, set.Ex.id);
        }

        [Fact]
        public void Max_and_pass_follow_the_current_exam()
        {
            // Exam pp gives rules for typing_hi, word and ppt but none for excel; exam qq gives
            // none and is the default.
            ExamCatalog.Apply(JsonConvert.DeserializeObject<List<ExamInfo>>(@"[
              {""code"":""pp"",""name"":""Exam P"",""rules"":{""typing"":{""hi"":{""max"":50,""pass"":18}}},
               ""word"":{""max"":30,""pass"":12},""ppt"":{""enabled"":true,""max"":20,""pass"":8}},
              {""code"":""qq"",""name"":""Exam Q"",""is_default"":true}]"));
            ExamCatalog.Select("pp");
            Assert.Equal("pp", ProgressStore.ExamCode());
            // Excel falls back to 25 max and 9 pass because pp sets no rule for it.
            Assert.Equal(new[] { 50.0, 18, 30, 12, 25, 9, 20, 8 }, new[] { ProgressStore.MaxOf("typing_hi"), ProgressStore.PassOf("typing_hi"),
                ProgressStore.MaxOf("word"), ProgressStore.PassOf("word"), ProgressStore.MaxOf("excel"), ProgressStore.PassOf("excel"),
                ProgressStore.MaxOf("ppt"), ProgressStore.PassOf("ppt") });
            ExamCatalog.Select("qq");
            // qq carries no rules, so typing_hi and word both get the 25 and 9 fallback.
            Assert.Equal(new[] { 25.0, 9, 25, 9 }, new[] { ProgressStore.MaxOf("typing_hi"), ProgressStore.PassOf("typing_hi"),
                ProgressStore.MaxOf("word"), ProgressStore.PassOf("word") });
        }
    }
}
