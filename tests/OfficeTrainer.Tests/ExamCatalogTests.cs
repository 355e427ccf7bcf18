/*
 * Builds two exams from JSON and drives the static ExamCatalog through them in one ordered
 * sequence, since Apply and Select change shared state that each later assertion reads. The
 * selected exam decides which exercise ids count and which scoring bands and pass marks apply, and
 * the test also checks the fallbacks for an unknown code and for an exam without ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class ExamCatalogTests
    {
        /// <summary>
        /// Exam aa has no excel block, so its excel pass of 12 is expected from rules.efficiency.
        /// Exam bb sets no word rules, so its word pass and scheme come from defaults outside this
        /// JSON.
        /// </summary>
        internal static List<ExamInfo> TwoExams()
        {
            return JsonConvert.DeserializeObject<List<ExamInfo>>(@"[
              {""code"":""aa"",""name"":""Exam A"",""is_default"":true,""ids"":[101,301],
               ""rules"":{""efficiency"":{""scheme"":""1-5:2, 6-10:3"",""pass"":12}}},
              {""code"":""bb"",""name"":""Exam B"",""ids"":[201],
               ""excel"":{""scheme"":""1-4:5"",""pass"":10,""max"":20},
               ""ppt"":{""enabled"":true,""scheme"":""1-10:2"",""max"":20,""pass"":8}}]");
        }

        [Fact]
        public void The_chosen_exam_decides_its_exercises_and_schemes()
        {
            Assert.True(ExamCatalog.Apply(TwoExams()));
            ExamCatalog.Select("aa");
            Assert.Equal("aa", ExamCatalog.Current.code);
            Assert.True(ExamCatalog.Has(new ExerciseInfo { id = 101 }));
            Assert.False(ExamCatalog.Has(new ExerciseInfo { id = 201 }));
            Assert.True(ExamCatalog.Has(new ExerciseInfo { id = -1 }));   // built-ins are in every exam
            // The second band of "1-5:2, 6-10:3" is expected as {6, 1000, 3}: the last band's
            // upper end is read as 1000, not 10.
            Assert.Equal(new[] { 6.0, 1000, 3 }, ExamCatalog.Current.SchemeFor("word")[1]);
            Assert.Equal(12, ExamCatalog.Current.PassFor("excel"));

            ExamCatalog.Select("bb");
            Assert.True(ExamCatalog.HasChoice);
            ExamInfo b = ExamCatalog.Current;
            Assert.True(ExamCatalog.Has(new ExerciseInfo { id = 201 }));
            Assert.Equal(new[] { 1.0, 1000, 5 }, b.SchemeFor("excel")[0]);
            Assert.Equal(10, b.PassFor("excel"));
            Assert.Equal(9, b.PassFor("word"));                     // no own rules: the exam's pass
            Assert.Equal("1-7:1, 8-13:2, 14-15:3", b.EffFor("word").scheme);
            Assert.Equal(2, b.PptScheme()[0][2]);

            ExamCatalog.Select("nope");                              // unknown code: the default exam
            Assert.Equal("aa", ExamCatalog.Current.code);
            Assert.False(ExamCatalog.Apply(TwoExams()));             // same list again: no change

            // A list whose only exam has no ids replaces the catalogue, so exercise 201, which is
            // outside aa, counts again.
            ExamCatalog.Apply(JsonConvert.DeserializeObject<List<ExamInfo>>(@"[{""code"":""cc"",""name"":""Exam C""}]"));
            Assert.True(ExamCatalog.Has(new ExerciseInfo { id = 201 }));   // no ids: every exercise
        }
    }
}
