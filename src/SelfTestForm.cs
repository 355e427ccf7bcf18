/*
 * Builds a Windows Forms window that fetches an Excel, Word or PowerPoint exercise list through
 * SelfTestRunner and lets the user tick entries, then drives a single Office instance through each
 * ticked exercise in turn. Fetch fills _exs and the checked list in the same order and records in
 * _listIsWord/_listIsPpt which application that list belongs to. Run reads those flags and keeps
 * _running set for the whole pass. Between steps it pumps messages with Application.DoEvents so
 * Stop and the closing handler can raise _cancel. Its finally block writes an HTML report first,
 * then quits and releases the Office instance and kills a recorded process that has not exited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Self-Test window for finding Word/Excel/PowerPoint grading bugs.
    /// Password + exercise list are handled by SelfTestRunner; this class draws the window
    /// and runs the selected exercises one after another, calling Application.DoEvents()
    /// between steps so the window stays responsive and Stop works.
    /// </summary>
    internal sealed class SelfTestForm : Form
    {
        readonly TextBox _pass, _query, _log;
        readonly CheckedListBox _list;
        readonly Button _fetch, _all, _run, _stop;
        readonly Label _status;
        readonly Label _lblPass;
        readonly Label _lblQuery;
        readonly RadioButton _rbExcel, _rbWord, _rbPpt;
        readonly CheckBox _cbKruti;
        /// <summary>
        /// Both false means the current list was fetched for Excel; Run reads these, not the radio
        /// buttons, to choose the application.
        /// </summary>
        bool _listIsWord;
        bool _listIsPpt;
        readonly ProgressBar _bar;
        /// <summary>
        /// True from Run's start until its finally block, which spans the DoEvents calls; Fetch and
        /// Run return early while it is set, and closing the window is refused.
        /// </summary>
        bool _running;
        /// <summary>
        /// Set by Stop or by an attempt to close; read before each exercise and passed to the
        /// runners as a callback.
        /// </summary>
        bool _cancel;

        /// <summary>
        /// Line one of this file holds the password as Base64 of its UTF-8 bytes; line two holds
        /// the exercise query.
        /// </summary>
        static string CfgPath
        {
            get
            {
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ObdeLor", "selftest.cfg");
            }
        }

        /// <summary>
        /// Index i here matches item i of _list, which Run relies on when mapping ticked items back
        /// to exercises.
        /// </summary>
        List<ExerciseInfo> _exs = new List<ExerciseInfo>();

        public SelfTestForm()
        {
            // v5 — if the window has the OLD layout, this string proves which build loaded.
            Text = "ObdeLor — Self-Test (Word / Excel)   [window v5]";
            Font = UiFont(10F);
            // DPI scale derived from the actual DPI, capped to the working area of the screen.
            float s = 1f;
            // The scale is never below 1; at 144 DPI s is 1.5, giving a requested client size of
            // 1350×1020 before the working-area cap. If creating the Graphics fails, s stays 1.
            try { using (Graphics g = CreateGraphics()) s = Math.Max(1f, g.DpiX / 96f); } catch { }
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            // The cap keeps 40 pixels of width and 60 of height spare inside the primary screen's
            // working area.
            ClientSize = new Size(Math.Min((int)(900 * s), wa.Width - 40), Math.Min((int)(680 * s), wa.Height - 60));
            MinimumSize = new Size((int)(640 * s), (int)(480 * s));
            StartPosition = FormStartPosition.CenterScreen;
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            _lblPass = new Label { Text = "Self-Test password", AutoSize = true };
            _lblQuery = new Label { Text = "Exercise (नाम / 102-111)", AutoSize = true };
            _pass = new TextBox { UseSystemPasswordChar = true };
            _query = new TextBox { Text = "Previous Year" };

            _rbExcel = new RadioButton { Text = "Excel", AutoSize = true, Checked = true };
            _rbWord = new RadioButton { Text = "Word", AutoSize = true };
            _rbPpt = new RadioButton { Text = "PowerPoint", AutoSize = true };
            _cbKruti = new CheckBox { Text = "Hindi passage Krutidev में (RSSB जैसा)", AutoSize = true, Checked = true };
            // Excel starts out checked, so the Krutidev option starts disabled.
            _cbKruti.Enabled = false; // only meaningful for Word
            // Any change of radio button flips Word or PowerPoint, so one of these two handlers
            // always clears the list and _exs together, keeping their indexes aligned.
            _rbWord.CheckedChanged += delegate { _cbKruti.Enabled = _rbWord.Checked; _list.Items.Clear(); _exs.Clear(); };
            _rbPpt.CheckedChanged += delegate { _list.Items.Clear(); _exs.Clear(); };
            _fetch = new Button { Text = "Exercises लाओ" };
            _all = new Button { Text = "सब चुनो / हटाओ" };
            _list = new CheckedListBox { CheckOnClick = true, IntegralHeight = false };
            _run = new Button { Text = "▶ Test चलाओ" };
            _stop = new Button { Text = "■ रुको", Enabled = false };
            _bar = new ProgressBar();
            _status = new Label { AutoSize = true, Text = "" };
            _log = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, WordWrap = true
            };

            Controls.AddRange(new Control[]
            {
                _lblPass, _lblQuery, _pass, _rbExcel, _rbWord, _rbPpt, _cbKruti, _query, _fetch, _all, _list, _run, _stop, _bar, _status, _log
            });
            // Every control is placed by hand; both events rerun the full layout, so resizing or
            // DPI changes reposition everything.
            Layout += delegate { LayoutAll(); };
            Shown += delegate { LayoutAll(); };

            _fetch.Click += delegate { Fetch(); };
            _all.Click += delegate
            {
                // If anything is unchecked, every item gets checked; if all are already checked,
                // all get cleared. An empty list does nothing.
                bool on = _list.CheckedItems.Count < _list.Items.Count;
                for (int i = 0; i < _list.Items.Count; i++) _list.SetItemChecked(i, on);
            };
            _run.Click += delegate { Run(); };
            // Only raises the flag; the running question finishes first and the loop stops before
            // the next exercise.
            _stop.Click += delegate { _cancel = true; Say("रोक रहा हूँ — चलता हुआ question पूरा होते ही रुकेगा…"); };
            FormClosing += delegate (object sender, FormClosingEventArgs e)
            {
                // Closing during a run is cancelled and turns into a stop request; the user has to
                // close again once Run has ended.
                if (_running) { _cancel = true; e.Cancel = true; Say("पहले test रुकने दें…"); }
            };

            try
            {
                if (File.Exists(CfgPath))
                {
                    string[] lines = File.ReadAllLines(CfgPath, Encoding.UTF8);
                    // A malformed Base64 line throws into the empty catch, so the query line is
                    // not restored either; the query keeps its default when line two is blank.
                    if (lines.Length > 0) _pass.Text = Encoding.UTF8.GetString(Convert.FromBase64String(lines[0]));
                    if (lines.Length > 1 && lines[1].Trim() != "") _query.Text = lines[1];
                }
            }
            catch { }
            Say("Exercises लाओ → जिन्हें जाँचना है उन पर ✓ → Test चलाओ।");
            Say("Test के समय Word / Excel को न छुएँ। हर exercise में software हर question खुद करके जाँचता है।");
        }

        int TextWidth(string t) { return TextRenderer.MeasureText(t, Font).Width; }

        void LayoutAll()
        {
            // Returns early while _log is still unassigned.
            if (_log == null) return;
            int W = ClientSize.Width, H = ClientSize.Height;
            // Spacing follows the font; with a Font.Height of 18, gap is 13 and half is 8.
            int gap = Font.Height / 2 + 4, half = Font.Height / 3 + 2;
            int rowH = Math.Max(_pass.PreferredHeight, Font.Height + 8);
            int line = rowH + 4;
            // Both row labels share one column, sized to the wider label plus a gap.
            int labW = Math.Max(TextWidth(_lblPass.Text), TextWidth(_lblQuery.Text)) + gap;
            int y = gap;
            _lblPass.Location = new Point(gap, y + (rowH - _lblPass.PreferredHeight) / 2);
            _pass.SetBounds(gap + labW, y, Math.Max(80, W - gap * 2 - labW), rowH);
            y += line + half;
            _rbExcel.Location = new Point(gap + labW, y + (line - _rbExcel.PreferredSize.Height) / 2);
            _rbWord.Location = new Point(_rbExcel.Right + gap * 2, _rbExcel.Top);
            _rbPpt.Location = new Point(_rbWord.Right + gap * 2, _rbExcel.Top);
            _cbKruti.Location = new Point(_rbPpt.Right + gap * 3, y + (line - _cbKruti.PreferredSize.Height) / 2);
            y += line + half;
            int fetchW = TextWidth(_fetch.Text) + gap * 2, allW = TextWidth(_all.Text) + gap * 2;
            _lblQuery.Location = new Point(gap, y + (line - _lblQuery.PreferredHeight) / 2);
            // The query box takes whatever width remains beside the two buttons, but never less
            // than 80.
            int qW = Math.Max(80, W - gap * 2 - labW - fetchW - allW - half * 2);
            _query.SetBounds(gap + labW, y + (line - rowH) / 2, qW, rowH);
            _fetch.SetBounds(gap + labW + qW + half, y, fetchW, line);
            _all.SetBounds(gap + labW + qW + half + fetchW + half, y, allW, line);
            y += line + half;
            // The space left after the fixed rows and the run row is split: the list gets 55
            // percent, at least three rows, and the log takes the rest.
            int fixedH = H - y - gap - line - half * 2;
            int listH = Math.Max(rowH * 3, fixedH * 55 / 100);
            _list.SetBounds(gap, y, W - gap * 2, listH);
            y += listH + half;
            int runW = TextWidth(_run.Text) + gap * 2, stopW = TextWidth(_stop.Text) + gap * 2;
            _run.SetBounds(gap, y, runW, line);
            _stop.SetBounds(gap + runW + half, y, stopW, line);
            int statX = gap + runW + half + stopW + half * 2;
            // The progress bar is at most 12 font heights wide and at least 60 pixels.
            int barW = Math.Min(Font.Height * 12, Math.Max(60, W - statX - gap));
            _bar.SetBounds(statX, y + line / 4, barW, line / 2);
            _status.Location = new Point(statX + barW + half * 2, y + (line - _status.PreferredHeight) / 2);
            y += line + half;
            // The log fills the remaining height, at least two rows.
            _log.SetBounds(gap, y, W - gap * 2, Math.Max(rowH * 2, H - y - gap));
        }

        static Font UiFont(float size)
        {
            // Hindi text needs a script font; a missing one makes Windows substitute an ugly,
            // oversized fallback. Nirmala UI → Mangal → Segoe UI, first one that is installed.
            foreach (string fam in new[] { "Nirmala UI", "Mangal", "Segoe UI" })
            {
                try
                {
                    // Constructing a FontFamily throws for an uninstalled family, which skips to
                    // the next name; the name check below catches a substituted face, and that
                    // font is disposed.
                    using (new FontFamily(fam)) { }
                    Font f = new Font(fam, size);
                    if (string.Equals(f.Name, fam, StringComparison.OrdinalIgnoreCase)) return f;
                    f.Dispose();
                }
                catch { }
            }
            // Used only when none of the three families can be created under its own name.
            return new Font(FontFamily.GenericSansSerif, size);
        }

        void Say(string s)
        {
            // Each entry gets a time-of-day prefix and its own line.
            _log.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + s + Environment.NewLine);
        }

        void SaveCfg()
        {
            try
            {
                // Creates the ObdeLor folder if needed; any write failure is silently ignored.
                Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
                File.WriteAllLines(CfgPath, new[]
                {
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(_pass.Text)), _query.Text
                }, Encoding.UTF8);
            }
            catch { }
        }

        void Fetch()
        {
            if (_running) return;
            // A password made only of spaces counts as empty.
            if (_pass.Text.Trim() == "")
            {
                MessageBox.Show(this, "पहले Self-Test password डालें (selftest.php वाला)।", "Self-Test");
                return;
            }
            Cursor = Cursors.WaitCursor;
            string err;
            bool word = _rbWord.Checked;
            bool ppt = _rbPpt.Checked;
            // On failure the list is null and err carries the message, which is logged and shown.
            var list = SelfTestRunner.Fetch(_pass.Text.Trim(), ppt ? "ppt" : (word ? "word" : "excel"), _query.Text.Trim(), out err);
            Cursor = Cursors.Default;
            if (list == null)
            {
                Say("✗ " + err);
                MessageBox.Show(this, err, "Self-Test");
                return;
            }
            // Settings are saved only after a successful fetch.
            SaveCfg();
            _exs = list;
            _list.Items.Clear();
            foreach (ExerciseInfo e in list)
                _list.Items.Add(e.title + "   (" + (e.questions == null ? 0 : CountQ(e)) + " Q)", true);
            _listIsWord = word; _listIsPpt = ppt;
            Say(list.Count + (ppt ? " PowerPoint" : (word ? " Word" : " Excel")) + " exercise मिलीं।");
        }

        static int CountQ(ExerciseInfo e)
        {
            // Question specs sharing a number count once, so q_no values 1, 1, 2 give 2.
            var set = new System.Collections.Generic.HashSet<int>();
            foreach (QuestionSpec q in e.questions) set.Add(q.q_no);
            return set.Count;
        }

        // ---------------------------------------------------------------- run ---
        void Run()
        {
            if (_running) return;
            var pick = new List<ExerciseInfo>();
            for (int i = 0; i < _list.Items.Count; i++)
                if (_list.GetItemChecked(i)) pick.Add(_exs[i]);
            if (pick.Count == 0)
            {
                MessageBox.Show(this, "कम से कम एक exercise चुनें।", "Self-Test");
                return;
            }

            // Disables Run and Fetch and enables Stop for the duration; the finally block restores
            // all three.
            _running = true;
            _cancel = false;
            _run.Enabled = false;
            _fetch.Enabled = false;
            _stop.Enabled = true;
            _bar.Maximum = pick.Count;
            _bar.Value = 0;

            var results = new List<StExercise>();
            DateTime start = DateTime.Now;
            object app = null;
            int appPid = 0;
            // Declared outside the try so the finally block can report on and shut down whatever
            // was created.
            bool isWord = false, krutiWanted = true;
            bool pptWasRunning = false; // PowerPoint: did a normal instance already exist?
            bool isPpt = false;
            try
            {
                isWord = _listIsWord;
                isPpt = _listIsPpt;
                krutiWanted = _cbKruti.Checked;
                OfficeStarter.App whichApp = isPpt ? OfficeStarter.App.PowerPoint
                    : (isWord ? OfficeStarter.App.Word : OfficeStarter.App.Excel);
                string appName = isPpt ? "PowerPoint" : (isWord ? "Word" : "Excel");
                Say(appName + " खोल रहा हूँ…");

                // Reap hidden-window zombies left by earlier crashed/aborted self-tests on
                // this machine — they hold the file lock and make grading stall per question.
                OfficeStarter.KillHiddenZombies(whichApp);

                if (isPpt)
                {
                    // If enumerating processes fails, PowerPoint is assumed to be running already,
                    // so it is neither quit nor killed afterwards.
                    try { pptWasRunning = Process.GetProcessesByName("POWERPNT").Length > 0; }
                    catch { pptWasRunning = true; }
                }

                app = OfficeStarter.Create(whichApp);
                // PowerPoint: if a normal instance was already running, recording its PID
                // would make the finally-block kill the user's own presentations.
                appPid = (isPpt && pptWasRunning) ? 0 : OfficeStarter.LastPid;
                // Each object model gets the DisplayAlerts value and type used for it here; Excel
                // is set again just before Quit.
                if (isPpt)
                    OfficeLate.Set(app, "DisplayAlerts", (object)1); // ppAlertsAll
                else
                    OfficeLate.Set(app, "DisplayAlerts", isWord ? (object)0 : (object)false);
                // PowerPoint is not shown; Word and Excel get a visible window.
                if (!isPpt)
                {
                    if (isWord) OfficeStarter.ShowWord(app);
                    else OfficeStarter.ShowExcel(app);
                }
                Say(appName + " version " + GradeKit.Str(OfficeLate.Get(app, "Version"))
                    + " · grader " + (isPpt ? "PPT-v1.0" : (isWord ? "EXACT-v5.3" : "EXACT-v4.6"))
                    + (isWord ? (krutiWanted ? " · Hindi = Krutidev" : " · Hindi = Unicode") : ""));

                // _cancel is checked before each exercise; the runners also receive it as a
                // callback so they can stop between questions.
                for (int idx = 0; idx < pick.Count && !_cancel; idx++)
                {
                    ExerciseInfo ex = pick[idx];
                    _status.Text = (idx + 1) + "/" + pick.Count + "  " + ex.title;
                    Say("── " + ex.title);
                    // Repaints the status and processes a pending Stop click before the exercise
                    // starts.
                    Application.DoEvents();

                    // Runners report progress through this callback, which keeps the exercise
                    // counter in front of their message and pumps messages.
                    Action<string> set = (msg) =>
                    {
                        _status.Text = (idx + 1) + "/" + pick.Count + "  " + msg;
                        Application.DoEvents();
                    };
                    // The application flags were fixed at the start of the run, so one runner
                    // serves every exercise.
                    StExercise res = isPpt ? SelfTestPptRunner.Run(app, ex, set, () => _cancel)
                        : (isWord ? SelfTestRunner.RunWord(app, ex, krutiWanted, set, () => _cancel)
                                        : SelfTestRunner.RunExcel(app, ex, set, () => _cancel));
                    results.Add(res);

                    if (res.Error != null)
                    {
                        Say("   ✗ " + res.Error);
                    }
                    else
                    {
                        // FAIL, FREE, BROKE and AUTO are all counted as faults; OK and SKIP are
                        // reported on their own.
                        int bugs = res.Count("FAIL") + res.Count("FREE") + res.Count("BROKE") + res.Count("AUTO");
                        Say("   अंक " + res.Got + "/" + res.Max + " · OK " + res.Count("OK") + " · गड़बड़ " + bugs + " · SKIP " + res.Count("SKIP"));
                        foreach (StQuestion sq in res.Qs)
                        {
                            // Only non-OK questions are listed, each with its skip reason when one
                            // is set.
                            if (sq.Status == "OK") continue;
                            Say("     Q" + sq.No + " " + sq.Status + (sq.Skip != null ? " — " + sq.Skip : ""));
                        }
                    }
                    _bar.Value = idx + 1;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, but exercises already finished are still reported by
                // the finally block.
                Say("✗ " + ex.GetType().Name + ": " + ex.Message);
            }
            finally
            {
                // Report FIRST — a slow COM shutdown must not lose it.
                if (results.Count > 0)
                {
                    try
                    {
                        string dir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        // Falls back to the temp folder when there is no Desktop directory.
                        if (!Directory.Exists(dir)) dir = Path.GetTempPath();
                        // The name has minute resolution, so two runs of the same application
                        // within one minute write the same file.
                        string file = Path.Combine(dir, "SelfTest-" + (isPpt ? "PowerPoint" : (isWord ? "Word" : "Excel"))
                            + "-" + start.ToString("yyyyMMdd-HHmm") + ".html");
                        // Written as UTF-8 without a byte-order mark.
                        File.WriteAllText(file, SelfTestRunner.Report(results, app, start, isWord, isPpt), new UTF8Encoding(false));
                        Say("Report: " + file);
                        // Opens the report with its default handler; a failure here leaves the
                        // report saved.
                        try { Process.Start(file); } catch { }
                    }
                    catch (Exception re)
                    {
                        Say("Report नहीं बनी: " + re.Message);
                    }
                }
                try
                {
                    if (app != null)
                    {
                        if (isPpt)
                        {
                            // A PowerPoint that was already open is left running, since it may
                            // hold the user's own presentations.
                            if (!pptWasRunning) OfficeLate.Call(app, "Quit");
                        }
                        else if (isWord) OfficeLate.Call(app, "Quit", 0);
                        else { OfficeLate.Set(app, "DisplayAlerts", false); OfficeLate.Call(app, "Quit"); }
                    }
                }
                catch { /* arbitrary prompt (e.g. save-format dialog) may be blocking Quit */ }
                // Releasing the COM object and forcing collection drops remaining references so
                // the Office process can exit on its own.
                try { if (app != null) Marshal.FinalReleaseComObject(app); } catch { }
                app = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // appPid is 0 when an existing PowerPoint was reused or when startup failed before
                // a PID was recorded, so nothing is killed then.
                if (appPid > 0)
                {
                    // Process did not exit on Quit — give it 4 s, then kill it.
                    // By PID only: never a name-based kill.
                    try
                    {
                        Process p = Process.GetProcessById(appPid);
                        // Waits up to four seconds for the process to exit before forcing it to
                        // end.
                        if (!p.WaitForExit(4000)) p.Kill();
                    }
                    catch { }
                }
                _running = false;
                _run.Enabled = true;
                _fetch.Enabled = true;
                _stop.Enabled = false;
                // The status shows the stopped text whenever _cancel is set, including after a
                // close attempt.
                _status.Text = _cancel ? "रोका गया" : "पूरा हुआ";
            }
        }
    }
}
