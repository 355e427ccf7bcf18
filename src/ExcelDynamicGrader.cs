/*
 * Entry point of the grader: Build groups QuestionSpecs into questions by number, GradeAll runs
 * every spec of a question against one worksheet, and Check evaluates a single spec. Each check
 * gets a fresh Ctx, runs CheckCore inside CheckLogged, and logs its verdict together with the
 * collected note.
 */
using System;
using System.Collections.Generic;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Excel dynamic checker (v4.5): reads the worksheet state over COM and grades it against each QuestionSpec.
    /// </summary>
    internal static partial class ExcelDynamicGrader
    {
        /// <summary>
        /// Printed in the version banner that Ctx logs on first use.
        /// </summary>
        public const string GraderVersion = "EXACT-v4.5";

        // ================================================================= model
        public sealed class ExcelQuestion
        {
            public string Text;
            public List<QuestionSpec> Specs = new List<QuestionSpec>();
            public List<CheckOutcome> Outcomes;

            /// Every check must pass; one outcome is kept per spec.
            public bool GradeAll(object ws)
            {
                var outcomes = new List<CheckOutcome>();
                // A question with no specs fails rather than passing with nothing checked.
                bool allOk = Specs.Count > 0;
                // There is no early exit, so Outcomes holds one entry for each spec, in spec
                // order.
                foreach (var s in Specs)
                {
                    string note;
                    bool ok = ExcelDynamicGrader.CheckLogged(ws, s, out note);
                    outcomes.Add(new CheckOutcome { Spec = s, Ok = ok, Note = note });
                    if (!ok) allOk = false;
                }
                Outcomes = outcomes;
                return allOk;
            }
        }

        /// Specs that share a question number form one question.
        public static List<ExcelQuestion> Build(List<QuestionSpec> specs)
        {
            // Questions keep the order in which their number first appears, and the text comes
            // from that first spec.
            var list = new List<ExcelQuestion>();
            var map = new Dictionary<int, ExcelQuestion>();
            foreach (var s in specs)
            {
                ExcelQuestion q;
                if (!map.TryGetValue(s.q_no, out q))
                {
                    q = new ExcelQuestion { Text = "Q" + s.q_no + ". " + s.text };
                    map[s.q_no] = q;
                    list.Add(q);
                }
                q.Specs.Add(s);
            }
            return list;
        }

        public static bool Check(object ws, QuestionSpec s)
        {
            string note;
            return CheckLogged(ws, s, out note);
        }

        private static bool CheckLogged(object ws, QuestionSpec s, out string note)
        {
            // A fresh Ctx for each check keeps notes from mixing between specs.
            var x = new Ctx(ws);
            bool ok;
            // Any exception becomes a FAIL with its type and message in the note, so one failing
            // spec does not stop the rest of a question.
            try { ok = CheckCore(x, s); }
            catch (Exception ex) { ok = false; x.See("ERROR " + ex.GetType().Name + ": " + ex.Message); }

            string detail = "Q" + s.q_no + " [" + s.check_type + "] range='" + s.phrase
                            + "' want='" + s.value1 + "'  => " + (ok ? "PASS" : "FAIL") + x.Note;
            if (ok) GradeKit.Log(detail); else GradeKit.LogAlways("EXCEL " + detail);
            note = x.Note;
            return ok;
        }
    }
}
