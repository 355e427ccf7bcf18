/*
 * Runs the Live Test flows end to end, with a Driver created before each dialog so that its timer
 * handles every window from inside their modal loops. On each tick the Driver picks an action by
 * form type, records what it saw in Seen, and cuts each countdown short by writing private fields
 * through reflection. Keys reach the typing box as posted window messages. Afterwards the tests
 * check what LiveReportStore saved, what the StandIn portal reports for the attempt, and whether
 * the roll is still queued in live_pending.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using OfficeStandIns;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    // Live Test and Create Your Own Test, run through LiveTestForm and its stages as the launcher
    // runs them. A WinForms timer plays the student: it logs in, types, makes the Word edit and
    // closes the message boxes and the result box; each stage ends through its own timer, its
    // countdown set to a second.
    public class LiveTestTests
    {
        /// <summary>
        /// Plays the student for one run: constructing it starts the timer and Dispose stops it, so
        /// every window shown in between is handled.
        /// </summary>
        sealed class Driver : IDisposable
        {
            readonly System.Windows.Forms.Timer _t = new System.Windows.Forms.Timer { Interval = 150 };
            readonly HashSet<Form> _done = new HashSet<Form>();
            /// <summary>
            /// Records when each form was first seen visible, for the 90-second limit.
            /// </summary>
            readonly Dictionary<Form, DateTime> _first = new Dictionary<Form, DateTime>();
            public readonly List<string> Seen = new List<string>();
            public Func<Form, bool> Step;          // the test's own windows (list, custom form)
            public bool EscInTyping;               // press Esc in the first typing stage
            public Action<WordDocument> WordEdit;
            public Action<PptPresentation> PptEdit;
            public string Result;                  // what the result box said, once it settled
            /// <summary>
            /// Counts the characters the typing stage recorded in _raw, read as the stage closes.
            /// </summary>
            public int Typed;

            public Driver()
            {
                // An exception is added to Seen instead of escaping the message loop, so a failure
                // message can show it.
                _t.Tick += delegate { try { Tick(); } catch (Exception e) { Seen.Add("driver: " + e); } };
                _t.Start();
            }

            void Tick()
            {
                // ToList takes a copy because this loop closes forms, which changes
                // Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible) continue;
                    // a window that outstays every timer of the run fails the test, never blocks it
                    if (!_first.ContainsKey(f)) _first[f] = DateTime.Now;
                    // A form first seen 91 seconds earlier is closed and logged as stuck, so the
                    // ShowDialog it holds returns.
                    if (DateTime.Now - _first[f] > TimeSpan.FromSeconds(90)) { Seen.Add("stuck: " + f.Text); f.Close(); continue; }
                    if (_done.Contains(f)) continue;
                    // Step gets each form before the built-in cases; returning true marks the form
                    // handled.
                    if (Step != null && Step(f)) { _done.Add(f); continue; }
                    // Message boxes are matched by type name and closed at once; only their titles
                    // are kept.
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        Seen.Add("box: " + f.Text);
                        _done.Add(f);
                        f.Close();
                    }
                    else if (f is LiveTestForm)
                    {
                        // Login fills the first editable text box and ticks the form's single
                        // check box before pressing Log In.
                        All(f).OfType<TextBox>().First(b => !b.ReadOnly).Text = "Asha Verma";
                        All(f).OfType<CheckBox>().Single().Checked = true;
                        Click(f, "Log In");
                        _done.Add(f);
                    }
                    else if (f is LiveStageForm)
                    {
                        Seen.Add("stage: " + f.Text);
                        // Without a skip button, setting _left to 1 leaves one second on the
                        // stage's countdown.
                        if (All(f).Any(c => c.Text == "Skip Practice Test")) Click(f, "Skip Practice Test");
                        else Set(f, "_left", 1);
                        _done.Add(f);
                    }
                    else if (f is TypingTestForm && (bool)Get(f, "_timerStarted"))
                    {
                        Seen.Add("typing: " + f.Text);
                        _done.Add(f);
                        TextBox box = (TextBox)Get(f, "_typeBox");
                        // 0x1B is the Escape key; the flag is cleared so only the first typing
                        // stage gets it.
                        if (EscInTyping) { EscInTyping = false; Key(box, WM_KEYDOWN, 0x1B); continue; }
                        string passage = (string)Get(f, "_passage");
                        // Posts the first eight words and a trailing space, one character at a
                        // time; if _passage begins "The quick brown fox jumps over the lazy dog",
                        // that is "The quick brown fox jumps over the lazy ", 40 characters.
                        foreach (char ch in string.Join(" ", passage.Split(' ').Take(8)) + " ") Key(box, WM_CHAR, ch);
                        // _raw is read as the stage closes, after the last posted keys have been
                        // processed.
                        f.FormClosing += delegate { Typed = ((System.Text.StringBuilder)Get(f, "_raw")).Length; };
                        Set(f, "_secondsLeft", 1);
                    }
                    else if (f is TestForm && (DateTime)Get(f, "_deadline") > DateTime.MinValue)
                    {
                        Seen.Add("word: " + f.Text);
                        if (All(f).Any(c => c.Visible && c.Text == "SUBMIT TEST")) Seen.Add("submit shown");   // parts end by their timer
                        WordEdit(WordApplication.Last.Documents.Item(1));
                        Set(f, "_deadline", DateTime.Now);
                        _done.Add(f);
                    }
                    else if (f is PptTestForm && (DateTime)Get(f, "_deadline") > DateTime.MinValue)
                    {
                        Seen.Add("ppt: " + f.Text);
                        // Office collections are 1-based, so Item(Count) is the last presentation
                        // opened.
                        PptPresentations open = PowerPointApplication.Last.Presentations;
                        PptEdit(open.Item(open.Count));
                        Set(f, "_deadline", DateTime.Now);
                        _done.Add(f);
                    }
                    else if (f is LiveResultForm && !All(f).Any(c => c.Text.Contains("भेजा जा रहा है")))
                    {
                        // The settled result is every label's text, one per line.
                        Result = string.Join("\n", All(f).OfType<Label>().Select(l => l.Text));
                        _done.Add(f);
                        f.Close();
                    }
                }
            }

            public void Dispose() { _t.Stop(); _t.Dispose(); }
        }

        static IEnumerable<Control> All(Control c)
        {
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control g in All(k)) yield return g;
            }
        }

        const int WM_KEYDOWN = 0x100, WM_CHAR = 0x102;

        // a key as the system hands it to the window: posted to its message queue (user32 on
        // Windows, the X11 driver's own queue under Mono)
        static void Key(Control c, int msg, int code)
        {
            // PostMessage throws EntryPointNotFoundException or DllNotFoundException where user32
            // is absent, and either one falls through to the reflection path.
            try { NativeMethods.PostMessage(c.Handle, msg, (IntPtr)code, IntPtr.Zero); return; }
            catch (EntryPointNotFoundException) { }
            catch (DllNotFoundException) { }
            // The fallback finds XplatUI's four-parameter PostMessage and converts msg to that
            // method's enum message type with Enum.ToObject.
            MethodInfo post = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI")
                .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
            post.Invoke(null, new object[] { c.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, msg), (IntPtr)code, IntPtr.Zero });
        }

        // clicked from the message loop, not inside the tick: Log In runs the whole test
        static void Click(Form f, string text)
        {
            Button b = All(f).OfType<Button>().First(x => x.Text == text);
            f.BeginInvoke(new Action(b.PerformClick));
        }

        static FieldInfo Field(object o, string name)
        {
            // GetField with NonPublic finds private fields only on the type that declares them, so
            // the loop climbs the base types; a missing name throws MissingFieldException and
            // fails the test.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi != null) return fi;
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }
        static object Get(object o, string name) { return Field(o, name).GetValue(o); }
        static void Set(object o, string name, object v) { Field(o, name).SetValue(o, v); }

        static ExerciseInfo Ex(int id, string type, string title, string[] paras, params QuestionSpec[] qs)
        {
            // Builds a free exercise with its paragraphs and questions, which the tests pass
            // straight to CustomTestForm or StartInfo.
            return new ExerciseInfo { id = id, type = type, title = title, is_free = true, paragraphs = paras.ToList(), questions = qs.ToList() };
        }

        static string Pending
        {
            get
            {
                string f = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor", "live_pending.json");
                // A missing file reads as empty, so DoesNotContain holds when nothing is queued.
                return File.Exists(f) ? File.ReadAllText(f) : "";
            }
        }

        [Fact]
        public void A_custom_test_of_English_typing_Word_and_PowerPoint_runs_and_keeps_its_report_with_the_exams_marks()
        {
            // The exam's rules give English typing a maximum of 20, Word under scheme "1-2:5" a
            // maximum of 10, and PowerPoint under "1-1:10" a maximum of 10, which makes the 40 the
            // report must show.
            ExamCatalog.Apply(JsonConvert.DeserializeObject<List<ExamInfo>>(@"[{""code"":""cc"",""name"":""Exam C"",""is_default"":true,
                ""rules"":{""typing"":{""en"":{""max"":20,""pass"":8,""minutes"":2}},""efficiency"":{""scheme"":""1-2:5"",""max"":10,""pass"":5,""minutes"":3}},
                ""ppt"":{""enabled"":true,""scheme"":""1-1:10"",""max"":10,""pass"":4,""minutes"":2}}]"));
            ExamCatalog.Select("cc");
            var pool = new List<ExerciseInfo>
            {
                Ex(31, "typing_en", "My English", new[] { "The quick brown fox jumps over the lazy dog again and again." }),
                Ex(41, "word", "My Word", new[] { "Computer Education", "A computer processes data." },
                    new QuestionSpec { q_no = 1, text = "Heading Bold", check_type = "bold_para", para_no = 1 },
                    new QuestionSpec { q_no = 2, text = "Para 2 highlight", check_type = "highlight_para", para_no = 2, value1 = "yellow" }),
                Ex(51, "excel", "My Excel", new[] { "A\tB" }, new QuestionSpec { q_no = 1, check_type = "cell_bold", phrase = "A1" }),
                Ex(61, "ppt", "My PowerPoint", new[] { "Annual Report | Year 2024" },
                    new QuestionSpec { q_no = 1, text = "Title Bold", check_type = "ppt_bold", para_no = 1, phrase = "@title" })
            };
            // Counts the reports saved before the run, for the +1 check below.
            int before = LiveReportStore.AllCustomForExam().Count;
            LiveApi.TestInfo test; LiveApi.StartInfo start;
            using (var d = new Driver())
            {
                d.Step = f =>
                {
                    var cf = f as CustomTestForm;
                    if (cf == null) return false;
                    // Part check boxes by index: 0 is Hindi, 1 English, 2 Word and 4 PowerPoint,
                    // while 3 stays unchecked.
                    CheckBox[] parts = All(cf).OfType<CheckBox>().ToArray();
                    Assert.False(parts[0].Enabled);                              // no Hindi exercise in the pool
                    parts[1].Checked = true; parts[2].Checked = true; parts[4].Checked = true;   // English + Word + PowerPoint
                    // The form must show the same marks line that ExamRun builds for the three
                    // chosen parts.
                    Assert.Contains(ExamRun.MarksLine(new[] { "typing_en", "word", "ppt" }), string.Join("\n", All(cf).Select(c => c.Text)));
                    Click(cf, "Test शुरू करें");
                    return true;
                };
                // Only paragraph 1 is made bold, so Q1 earns 5 under "1-2:5" and Q2 earns nothing,
                // giving Word 5; PowerPoint takes -1 as true, so its single question earns 10.
                d.WordEdit = doc => doc.Paragraphs[1].Range.Font.Bold = 1;       // Q1 right, Q2 left
                d.PptEdit = deck => deck.Slides.Item(1).Shapes.Placeholders.Item(1).TextFrame.TextRange.Font.Bold = -1;
                using (var cf = new CustomTestForm(pool))
                {
                    // ShowDialog returns OK once Step has clicked the start button.
                    Assert.Equal(DialogResult.OK, cf.ShowDialog());
                    test = cf.ChosenTest; start = cf.ChosenStart;
                }
                Assert.True(start.Hi == null && start.Excel == null && start.En.id == 31 && start.Word.id == 41 && start.Ppt.id == 61);
                // The minutes come from the exam rules: English 2, Word 3, PowerPoint 2.
                Assert.Equal(new[] { 2, 3, 2 }, new[] { test.MinEn, start.MinWord, start.MinPpt });
                using (var tf = new LiveTestForm(test, start)) tf.ShowDialog();
                // More than 20 recorded characters shows the posted keys reached the box; Seen is
                // printed if they did not.
                Assert.True(d.Typed > 20, string.Join("\n", d.Seen));
                Assert.Contains("word: ", string.Join("\n", d.Seen));
                Assert.Contains("ppt: ", string.Join("\n", d.Seen));
                Assert.DoesNotContain("submit shown", d.Seen);
                Assert.Contains("इस PC पर सुरक्षित", d.Result);
                Assert.Contains("40", d.Result);
            }
            var saved = LiveReportStore.AllCustomForExam();
            Assert.Equal(before + 1, saved.Count);
            LiveReportStore.Entry e = saved[0];
            Assert.True(e.HasEn && e.HasWord && e.HasPpt && !e.HasHi && !e.HasExcel);
            Assert.Equal(40, e.MaxTotal);                                        // the exam's 20 + 10 + 10, not 25 each
            Assert.Equal(5, e.Marks.Word);
            Assert.Equal(10, e.Marks.Ppt);
            Assert.True(e.Marks.En > 0);
        }

        static void ClickIn(Form f, string rowText, string button)
        {
            // Finds the button whose row, the button's parent, has a label containing rowText.
            Button b = All(f).OfType<Button>().First(x => x.Text == button && x.Parent.Controls.OfType<Label>().Any(l => l.Text.Contains(rowText)));
            f.BeginInvoke(new Action(b.PerformClick));
        }

        [Fact]
        public void A_live_test_chosen_from_the_list_sends_its_result_and_gets_the_portals_rank()
        {
            StandIn.Up();
            // Fetched from the StandIn portal, which serves Mock 2 with id 8.
            List<LiveApi.TestInfo> tests = LiveApi.List();
            LiveApi.TestInfo chosen;
            string result, listed = null;
            using (var d = new Driver())
            {
                d.Step = f =>
                {
                    if (!(f is LiveTestListForm)) return false;
                    // Starting Mock 2 from the list should end its ShowDialog with Chosen set.
                    ClickIn(f, "Mock 2", "शुरू करें");
                    return true;
                };
                using (var lf = new LiveTestListForm(tests))
                {
                    lf.ShowDialog();
                    chosen = lf.Chosen;
                }
                Assert.Equal(8, chosen.Id);
                using (var tf = new LiveTestForm(chosen)) tf.ShowDialog();
                Assert.Contains("box: Roll Number", d.Seen);
                // The portal's test runs three Break stages, each one ended by the Driver.
                Assert.Equal(3, d.Seen.Count(x => x == "stage: Break"));
                result = d.Result;
            }
            LiveReportStore.Entry mine = LiveReportStore.All()[0];
            // The first local report's attempt must be on the portal with the same roll, and its
            // rank must appear in the result text.
            LiveApi.AttemptInfo a = LiveApi.Attempts(8).Single(x => x.Id == mine.AttemptId);
            Assert.Equal(mine.Roll, a.Roll);
            Assert.Contains("Rank: " + a.Rank + " ", result);
            // The result was sent, so its roll is not queued.
            Assert.DoesNotContain(mine.Roll, Pending);

            // the list shows this attempt with the portal's rank
            using (var d = new Driver())
            {
                d.Step = f =>
                {
                    if (!(f is LiveTestListForm)) return false;
                    Label rank = All(f).OfType<Label>().First(l => l.Text.StartsWith("Rank")
                        && l.Parent.Controls.OfType<Label>().Any(x => x.Text.Contains(mine.Roll)));
                    // "Rank —" is shown until the rank arrives; returning false leaves the form
                    // for a later tick.
                    if (rank.Text == "Rank —") return false;
                    listed = rank.Text;
                    f.Close();
                    return true;
                };
                using (var lf = new LiveTestListForm(tests)) lf.ShowDialog();
            }
            Assert.Equal("Rank " + a.Rank, listed);
        }

        [Fact]
        public void With_the_portal_down_the_result_is_queued_and_sent_once_it_is_back()
        {
            StandIn.Up();
            // The list needs the portal, so the test is fetched before the portal goes down.
            LiveApi.TestInfo t = LiveApi.List().Single(x => x.Id == 8);          // keeps the content
            StandIn.Down();
            string result;
            try
            {
                using (var d = new Driver())
                {
                    using (var tf = new LiveTestForm(t)) tf.ShowDialog();
                    Assert.Contains("box: Offline", d.Seen);
                    result = d.Result;
                }
                // FlushLater runs with the portal still down; the half-second sleep gives it time
                // to try, and the roll must stay queued.
                LivePending.FlushLater();                                         // still down: kept
                Thread.Sleep(500);
            }
            finally { StandIn.Up(); }
            Assert.Contains("internet आते ही", result);
            string roll = LiveReportStore.All()[0].Roll;
            // A roll made offline starts with OFF-.
            Assert.StartsWith("OFF-", roll);
            Assert.Contains(roll, Pending);

            LivePending.FlushLater();
            // Polls for up to 100 × 100 ms, or 10 s, for the queued roll to leave the file.
            for (int i = 0; i < 100 && Pending.Contains(roll); i++) Thread.Sleep(100);
            Assert.DoesNotContain(roll, Pending);
            // The flushed attempt now has a portal rank above zero.
            Assert.Contains(LiveApi.Attempts(8), x => x.Roll == roll && x.Rank > 0);
        }

        [Fact]
        public void Esc_in_a_stage_ends_the_run_with_no_result()
        {
            // One-minute parts let the test tell an Esc apart from a stage that ran out its time.
            var test = new LiveApi.TestInfo { Title = "Esc Test", MinEn = 1, MinWord = 1, MinBreak = 1 };
            var start = new LiveApi.StartInfo
            {
                En = Ex(32, "typing_en", "Esc English", new[] { "Practice makes a typist fast and accurate." }),
                Word = Ex(42, "word", "Esc Word", new[] { "Heading" }, new QuestionSpec { q_no = 1, check_type = "bold_para", para_no = 1 }),
                MinEn = 1, MinWord = 1, MinBreak = 1
            };
            int before = LiveReportStore.AllCustom().Count;
            using (var d = new Driver { EscInTyping = true })
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                using (var tf = new LiveTestForm(test, start)) tf.ShowDialog();
                Assert.True(LiveEsc.Aborted);
                Assert.True(sw.Elapsed.TotalSeconds < 30, "the typing stage ran on");   // its own timer: 60 s
                Assert.Contains("box: Test", d.Seen);                             // "Test बंद कर दिया गया"
                // Esc came in the first typing stage, so no later stage or Word part was shown.
                Assert.DoesNotContain(d.Seen, x => x.StartsWith("stage:") || x.StartsWith("word:"));
                Assert.Null(d.Result);
            }
            // An aborted run saves no custom report.
            Assert.Equal(before, LiveReportStore.AllCustom().Count);
        }
    }
}
