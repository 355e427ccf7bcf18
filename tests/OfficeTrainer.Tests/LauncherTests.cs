/*
 * Drives LauncherForm through first starts against the StandIn portal, up or down, and checks the
 * rows, cards and dialogs a user would see. Open clears the cached files, reloads ExamCatalog and
 * pumps messages until the form is shown; the other helpers find controls by walking the control
 * tree. Answering runs a click while its timer hands each new modal dialog to a callback, so the
 * dialogs a click opens never block the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OfficeStandIns;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    // The launcher as a user meets it: shown on this thread with its start-up run, driven through
    // its own buttons, cards and search box, while a timer answers the dialogs they open.
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Per-user folder shared by all tests: Open and Dispose delete files in it.
        /// </summary>
        static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor");

        /// <summary>
        /// xUnit disposes a new instance after each test, so no test finds update.json left behind.
        /// </summary>
        public void Dispose() { File.Delete(Path.Combine(Dir, "update.json")); }   // no update check left done

        // A first start (no cached exercises, exam list or choice); the quiet update check is done.
        static LauncherForm Open(string exam)
        {
            // Without these three files, ExamCatalog.Load and the launcher see a first start.
            foreach (string f in new[] { "exercises.dat", "exams.json", "exam.txt" }) File.Delete(Path.Combine(Dir, f));
            ExamCatalog.Load();
            if (exam != null) ExamCatalog.Select(exam);
            AppUpdater.MarkChecked();
            LauncherForm l = new LauncherForm();
            // Shown fires only after the form's start-up work, so waiting for it means the
            // controls are built before the test reads them.
            bool shown = false;
            l.Shown += delegate { shown = true; };   // after its own StartupLoad
            l.Show();
            while (!shown) Application.DoEvents();
            return l;
        }

        /// <summary>
        /// Pre-order walk: each child, then all of its descendants.
        /// </summary>
        static IEnumerable<Control> All(Control c)
        {
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control m in All(k)) yield return m;
            }
        }

        static void Click(Control c)
        {
            // OnClick is protected; reflection raises Click as a user click would, and this also
            // works on controls such as cards.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
            Application.DoEvents();   // the posted re-render
        }

        static RoundButton Button(Form l, string text) { return All(l).OfType<RoundButton>().First(b => b.Text == text); }

        // The row buttons of the list, top to bottom.
        static string[] Rows(Form l)
        {
            // Only the two row captions pass the filter; for example, a free row and a paid row
            // give { "Start Test", "🔒 Unlock" }.
            return All(l).OfType<RoundButton>().Select(b => b.Text).Where(t => t == "Start Test" || t == "🔒 Unlock").ToArray();
        }

        // Runs a click while a timer hands each modal dialog it opens to answer (false: not ready
        // yet, e.g. an Office test still starting); gives back the dialogs' titles.
        static List<string> Answering(Func<Form, bool> answer, Action click)
        {
            List<string> seen = new List<string>();
            List<Form> done = new List<Form>();
            // A WinForms timer ticks on this thread, so it keeps firing inside the modal loop that
            // the click's dialog runs.
            Timer t = new Timer { Interval = 150 };
            t.Tick += delegate
            {
                List<Form> open = Application.OpenForms.Cast<Form>().ToList();
                if (open.Any(o => o.GetType() == typeof(Form))) return;   // a BusyOverlay: still working
                // The last unanswered modal form is the innermost one, so a dialog opened from
                // another dialog is answered first.
                Form d = open.LastOrDefault(o => o.Modal && !done.Contains(o));
                if (d == null) return;
                done.Add(d);
                // posted, so this tick ends (a busy timer does not tick again under Mono)
                d.BeginInvoke(new Action(delegate
                {
                    string title = d.Text;
                    // A refused dialog is removed from done, so a later tick offers it again; this
                    // is how a test waits for Office to start.
                    if (answer(d)) seen.Add(title); else done.Remove(d);
                }));
            };
            t.Start();
            // Stopping the timer in finally keeps it from answering later dialogs if the click
            // throws.
            try { click(); }
            finally { t.Stop(); t.Dispose(); }
            return seen;
        }

        static bool Close(Form d) { d.Close(); return true; }

        static void Submit(Form d) { All(d).OfType<System.Windows.Forms.Button>().First(b => b.Text == "SUBMIT TEST").PerformClick(); }

        [Fact]
        public void Offline_it_opens_on_the_two_built_in_exercises_and_Update_says_it_could_not_connect()
        {
            StandIn.Down();
            try
            {
                using (LauncherForm l = Open(null))
                {
                    TableLayoutPanel cards = All(l).OfType<TableLayoutPanel>().Single();
                    Assert.Equal(4, cards.ColumnCount);   // Word, Excel, then Create Your Own Test and My Progress
                    All(l).OfType<TextBox>().Single().Text = "Exercise 1";
                    Assert.Equal(new[] { "Start Test" }, Rows(l));
                    // Cell (1, 0) is the second card, which is Excel per the column note above.
                    Click(cards.GetControlFromPosition(1, 0));
                    Assert.Contains(All(l), c => c is Label && c.Text == "Excel Exercises");
                    Assert.Equal(new[] { "Start Test" }, Rows(l));

                    // Offline, the update opens one dialog and leaves only the built-in row.
                    Assert.Equal(new[] { "No internet" }, Answering(Close, () => Click(Button(l, "Update Exercises"))));
                    Assert.Equal(new[] { "Start Test" }, Rows(l));
                }
            }
            finally { StandIn.Up(); }
        }

        [Fact]
        public void Update_Exercises_lists_the_chosen_exams_portal_exercises_and_its_marks_reach_the_test()
        {
            StandIn.Up();
            using (LauncherForm l = Open("rssb_ldc"))
            {
                Assert.Equal(new[] { "Update Exercises" }, Answering(Close, () => Click(Button(l, "Update Exercises"))));
                Assert.Equal(new[] { "Start Test", "🔒 Unlock" }, Rows(l));   // Word 101 free, 102 paid; no built-in

                // the second exam lists Excel 201 and English typing 301 only
                Answering(d => { Click(All(d).OfType<FlowLayoutPanel>().Single().Controls[1]); return true; },
                    () => Click(All(l).OfType<ExamButton>().Single()));
                Assert.Contains(All(l), c => c is Label && c.Text == "Excel Exercises");
                Assert.Equal(new[] { "Start Test" }, Rows(l));

                // Until Excel's last instance differs from this one, the answer returns false and
                // the test form is offered again.
                ExcelApplication before = ExcelApplication.Last;
                string card = null;
                object a2 = null;
                Answering(d =>
                {
                    if (!(d is ExcelTestForm)) return Close(d);
                    if (ExcelApplication.Last == before) return false;
                    card = All(d).OfType<Label>().First(k => k.Text.StartsWith("Q1 ")).Text;
                    a2 = ExcelApplication.Last.Workbooks.Item(1).Worksheets.Item(1).Range("A2").Value2;
                    Submit(d);
                    return true;
                }, () => Click(Button(l, "Start Test")));
                Assert.Equal("Asha", a2);
                Assert.Equal("Q1   ·   2 अंक", card);   // the exam's "1-10:2", not the default 1
                Assert.Equal(8, ScoreStore.Get(201).lastMax);
            }
        }

        [Fact]
        public void A_free_Word_row_opens_its_test_and_a_paid_row_stays_locked()
        {
            StandIn.Up();
            using (LauncherForm l = Open("rssb_ldc"))
            {
                Answering(Close, () => Click(Button(l, "Update Exercises")));
                All(l).OfType<TextBox>().Single().Text = "Computer";   // Word 101, free
                WordApplication before = WordApplication.Last;
                string text = null;
                Answering(d =>
                {
                    if (!(d is TestForm)) return Close(d);
                    if (WordApplication.Last == before) return false;
                    text = WordApplication.Last.Documents.Item(1).Content.Text;
                    Submit(d);
                    return true;
                }, () => Click(Button(l, "Start Test")));
                // Word's Content.Text ends each paragraph with a carriage return.
                Assert.StartsWith("Computer Education\r", text);
                Assert.Equal(1, ScoreStore.Get(101).attempts);

                All(l).OfType<TextBox>().Single().Text = "Letter";     // Word 102, paid
                List<string> seen = Answering(d =>
                {
                    if (d.Text == "Locked") { d.DialogResult = DialogResult.OK; return true; }
                    // The made-up key opens Activation failed modally inside this callback; the
                    // timer answers that box first, then Close here adds the Activate title, which
                    // gives the order asserted below.
                    if (d is ActivateForm)
                    {
                        // Single with !ReadOnly picks the one editable box and fails if there are
                        // two.
                        All(d).OfType<TextBox>().Single(k => !k.ReadOnly).Text = "abcd-efgh-ijkl-mnop";
                        All(d).OfType<System.Windows.Forms.Button>().Single().PerformClick();
                    }
                    return Close(d);
                }, () => Click(Button(l, "🔒 Unlock")));
                Assert.Equal(new[] { "Locked", "Activation failed", "Activate — ObdeLor Efficiency Software" }, seen);
                Assert.Equal(new[] { "🔒 Unlock" }, Rows(l));
                // The rejected key leaves no locally valid licence behind.
                Assert.False(Licensing.LocalValid(Licensing.LoadLocal()));
            }
        }
    }
}
