/*
 * Self-tests a PowerPoint exercise by building its slides in a new presentation and grading every
 * question once before anything is changed. It then lets the solver apply each question in turn
 * and regrades the whole deck after each one. Comparing each reading with the one before sets each
 * question's free, broken and auto-passed flags. Errors are stored in the result's Error rather
 * than thrown, and any presentation that was created is closed in finally.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // PPT Self-Test: slides are BUILT here, every question is graded BEFORE
    // anything is done, then applied and graded again, and after EVERY question
    // the whole deck is re-graded to catch spoiled questions.
    internal static class SelfTestPptRunner
    {
        // Returns the same StExercise shape as the Word/Excel runners so that the
        // shared report renderer works unchanged.
        public static StExercise Run(object app, ExerciseInfo ex,
                                     Action<string> say, Func<bool> cancelled)
        {
            var res = new StExercise { Id = ex.id, Title = ex.title };
            object pres = null;
            try
            {
                // An empty slide or question list returns early with only Error set; finally still
                // runs, but pres is still null, so nothing is closed.
                if (ex.paragraphs == null || ex.paragraphs.Count == 0 ||
                    ex.questions == null || ex.questions.Count == 0)
                { res.Error = "exercise me slides / questions nahi"; return res; }

                // Questions are built before PowerPoint is touched, so a malformed question set
                // fails without creating a presentation.
                var qs = PptDynamicGrader.Build(ex.questions);
                var presentations = OfficeLate.Get(app, "Presentations");
                pres = OfficeLate.Call(presentations, "Add", new object[] { -1 });   // -1 = WithWindow
                if (pres == null) throw new Exception("PowerPoint me naya presentation nahi bana");

                PptDeck.Build(app, pres, ex.paragraphs);
                // Slide ids are read once after the build and reused for every solve and grade
                // call below.
                var ids = PptDeck.SlideIds(pres);
                int n = qs.Count;
                // Report entries take their number and text from each question's first spec, so
                // res.Qs[i] lines up index for index with qs[i].
                foreach (var q in qs) res.Qs.Add(new StQuestion { No = q.Specs[0].q_no, Text = q.Specs[0].text ?? "" });

                // ---------- Q no 0 ---------- grade BEFORE anything is done
                say("bina kuch kiye jaanch…");
                var before = Grade(qs, pres, ids);
                for (int i = 0; i < n; i++) res.Qs[i].FreeAtStart = before[i];

                // ---------- Q1..QN one at a time ----------
                for (int i = 0; i < n; i++)
                {
                    // Cancellation is checked only between questions; after a break the final
                    // tally still runs on the last reading taken.
                    if (cancelled()) { res.Error = "beech me roka gaya"; break; }
                    say("Q" + res.Qs[i].No + " kar raha hoon…");
                    bool[] after;
                    string skip;
                    // Apply's returned note becomes Skip, and a thrown exception is turned into a
                    // note of the same kind, so StQuestion.Status can label the question.
                    try { skip = PptSolver.Apply(app, pres, ids, qs[i].Specs); }
                    catch (Exception e) { skip = e.GetType().Name + ": " + e.Message; }   // record, never just move on
                    res.Qs[i].Skip = skip;
                    Application.DoEvents();

                    // The whole deck is regraded, not just question i, because the spoil and
                    // auto-pass checks below need every question's new state.
                    after = Grade(qs, pres, ids);
                    res.Qs[i].PassedOwnTurn = after[i];
                    if (!after[i])
                    {
                        var fails = new List<CheckOutcome>();
                        // Outcomes is read after Grade, so it holds the failed checks from this
                        // latest grading of question i.
                        if (qs[i].Outcomes != null) foreach (var o in qs[i].Outcomes) if (!o.Ok) fails.Add(o);
                        res.Qs[i].FailOuts = fails;
                    }

                    // spoil / auto-pass accounting vs the "before" reading
                    for (int j = 0; j < n; j++)
                    {
                        if (j == i) continue;
                        // Example: Q3 passed on its own turn (i=2), then doing Q5 (i=4) makes it
                        // fail, so Q3.BrokenBy gets "Q5". Only questions that had a reason to be
                        // passing are counted: earlier ones, free ones or auto-passed ones.
                        if (before[j] && !after[j] && (j < i || res.Qs[j].FreeAtStart || res.Qs[j].AutoBy > 0))
                            res.Qs[j].BrokenBy.Add("Q" + res.Qs[i].No);
                        // Only later, not-yet-done questions are credited, and only the first
                        // question that turns one true is kept in AutoBy.
                        if (j > i && !before[j] && after[j] && !res.Qs[j].FreeAtStart && res.Qs[j].AutoBy == 0)
                            res.Qs[j].AutoBy = res.Qs[i].No;
                    }
                    // The new reading becomes the baseline, so the next comparison sees only the
                    // effect of the next question.
                    before = after;
                }

                // ---------- final tally ----------
                for (int i = 0; i < n; i++)
                {
                    var sq = res.Qs[i];
                    sq.FinalPass = before[i];
                    // Marks come from the 1-based position in the list, not from q_no.
                    sq.Marks = ResultForm.MarksFor(i + 1);
                    sq.Got = before[i] ? sq.Marks : 0;
                    res.Max += sq.Marks; res.Got += sq.Got;
                }
            }
            catch (Exception e) { res.Error = e.GetType().Name + ": " + e.Message; }
            finally
            {
                // Marking the deck saved before Close avoids a save prompt, and errors here are
                // swallowed so they cannot replace the result.
                try { if (pres != null) { OfficeLate.Set(pres, "Saved", -1); OfficeLate.Call(pres, "Close"); } }
                catch { }
            }
            return res;
        }

        private static bool[] Grade(List<PptDynamicGrader.PptQuestion> qs, object pres, List<int> ids)
        {
            var r = new bool[qs.Count];
            for (int i = 0; i < qs.Count; i++)
            {
                // A grading exception counts as a fail for that question only.
                try { r[i] = qs[i].GradeAll(pres, ids); }
                catch { r[i] = false; }
            }
            return r;
        }
    }
}
