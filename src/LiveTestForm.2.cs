/*
 * Runs the Live Test (or a student's own "custom" test) from a single window. The window first
 * shows a login screen with a header, a name box, an agreement checkbox and a guidelines list.
 * Clicking Log In gets a roll number: the server allocates it on a background thread for a live
 * test, and a custom test builds one locally. The window then hides and runs each present part in
 * turn as a modal screen, with break screens between parts. The shared `_start`, `_marks` and
 * `_report` fields carry the data from one stage to the next and into the saved report and the
 * result window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Live Test entry screen: student enters Name → Roll number is allocated from server,
    // test-details form is shown (no extra confirmation box — clicking Start is the confirmation),
    // then the test runs in order: Hindi Typing → Break → English Typing → Break
    // → MS Word → Break → MS Excel.
    internal sealed class LiveTestForm : Form
    {
        /// <summary>
        /// True when the form was opened with a `StartInfo`. That is the own-test mode, which skips
        /// the server and decides which parts run from whichever papers are non-null.
        /// </summary>
        bool IsCustom { get { return _custom != null; } }

        /// <summary>
        /// Public entry for an own test. The trailing bool only makes the private constructor's
        /// signature different from this one.
        /// </summary>
        public LiveTestForm(LiveApi.TestInfo test, LiveApi.StartInfo custom) : this(test, custom, true) { }

        public LiveTestForm(LiveApi.TestInfo test) : this(test, null, false) { }

        readonly LiveApi.TestInfo _test;
        /// <summary>
        /// Owned by the caller. `BeginTest` later sets its `Ok` and `Roll` and reuses it as
        /// `_start`.
        /// </summary>
        readonly LiveApi.StartInfo _custom;       // set = your own test (no server, no roll)
        /// <summary>
        /// Null until a successful Log In. After that it holds the papers, minutes, roll and
        /// attempt id that every stage reads.
        /// </summary>
        LiveApi.StartInfo _start;
        /// <summary>
        /// Filled part by part during `RunAllStages`. Parts that never run keep the defaults of
        /// `Marks`.
        /// </summary>
        readonly LiveApi.Marks _marks = new LiveApi.Marks();
        /// <summary>
        /// Gains each part's typing or efficiency data as the run goes. It is completed and saved
        /// locally once all parts have run.
        /// </summary>
        readonly PdfReport.LiveData _report = new PdfReport.LiveData();
        string _student = "";

        TextBox _nameBox;
        TextBox _userBox;
        Label _rollLbl;
        Label _msgLbl;
        Button _startBtn;
        CheckBox _agree;
        public const string DefaultUserId = "TM00001";
        /// <summary>
        /// Set while the roll is being fetched and while the test runs. It keeps Log In disabled
        /// and stops Esc from closing this form.
        /// </summary>
        bool _running;

        LiveTestForm(LiveApi.TestInfo test, LiveApi.StartInfo custom, bool dummy)
        {
            _test = test;
            _custom = custom;
            // Static mode name shared with the other stages. The abort message at the end of
            // `BeginTest` also reads it.
            LiveUi.ModeName = custom != null ? "Test" : "Live Test";
            Text = (custom != null ? "My Test — " : "Live Test — ") + test.Title;
            var wa = Screen.PrimaryScreen.WorkingArea;
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.Sizable;
            // Fills the primary screen's working area, not a maximised state, so the taskbar stays
            // visible. The maximise and minimise boxes are turned off.
            Bounds = wa;
            MinimumSize = new Size(760, 560);
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.White;
            Font = LiveUi.F(10f);
            try
            {
                // Loaded from the process's current directory. If the file is missing or invalid
                // the form just keeps the default icon.
                Icon = new Icon("app.ico");
            }
            catch { }

            BuildNameScreen();
        }

        // ---------------- Step 1: enter name ----------------
        void BuildNameScreen()
        {
            // sizes from actual text so nothing ever gets cut off
            Font fTag = LiveUi.F(10f, FontStyle.Bold);
            // Header fonts are measured once, and the panel height below is derived from their
            // line heights.
            Font fTitle = LiveUi.F(16f, FontStyle.Bold);
            Font fSub = LiveUi.F(9.6f);
            int hTag = LiveUi.LineH(fTag), hTitle = LiveUi.LineH(fTitle), hSub = LiveUi.LineH(fSub);
            // The extra 52 px is 16 px top margin, 8 and 6 px gaps between the three lines, and 22
            // px below the last line.
            var top = new Panel { Dock = DockStyle.Top, Height = hTag + hTitle + hSub + 52, BackColor = Brand };
            top.Paint += delegate(object s, PaintEventArgs e)
            {
                var g = e.Graphics;
                // Text starts 28 px from the left, and `avail` keeps the same 28 px free on the
                // right, so long titles end in an ellipsis.
                int y = 16, avail = top.Width - 56;
                TextRenderer.DrawText(g, IsCustom ? "● CREATE YOUR OWN TEST" : "● LIVE TEST", fTag, new Rectangle(28, y, avail, hTag + 2), LiveUi.HeaderSubText, TextFormatFlags.NoPrefix);
                y += hTag + 8;
                TextRenderer.DrawText(g, _test.Title, fTitle, new Rectangle(28, y, avail, hTitle + 2), Color.White, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                y += hTitle + 6;
                // The exam label and its separator appear only when an exam is set. The minutes
                // come from `TotalMinutes`, which counts breaks too.
                string info = (string.IsNullOrEmpty(_test.Exam) ? "" : _test.Exam + "    ·    ") + TotalMinutes() + " मिनट का पूरा test";
                TextRenderer.DrawText(g, info, fSub, new Rectangle(29, y, avail, hSub + 2), LiveUi.HeaderSubText, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            };

            // ---- Login box — content-sized and centred; no bare card ----
            var login = new Panel { Dock = DockStyle.Top, BackColor = Color.White };
            Font fLogin = LiveUi.F(22f), fLbl = LiveUi.F(11f), fTb = LiveUi.F(12f), fBtn = LiveUi.F(11f);

            var loginLbl = new Label { Text = "Login", Font = fLogin, ForeColor = LiveUi.TitleBlue, AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.White, UseMnemonic = false };
            var userLbl = new Label { Text = "User Id :", Font = fLbl, ForeColor = Ink, AutoSize = false, TextAlign = ContentAlignment.MiddleRight, BackColor = Color.White, UseMnemonic = false };
            // Read-only with a fixed id, out of the tab order, and with shortcuts off, so it
            // cannot be edited or copied through keys or the context menu.
            _userBox = new TextBox { Text = DefaultUserId, Font = fTb, ReadOnly = true, TabStop = false, BorderStyle = BorderStyle.FixedSingle, BackColor = SoftPink, ShortcutsEnabled = false };
            var nameLbl = new Label { Text = "Name :", Font = fLbl, ForeColor = Ink, AutoSize = false, TextAlign = ContentAlignment.MiddleRight, BackColor = Color.White, UseMnemonic = false };
            // The 80-character limit bounds the student name later written into the report.
            _nameBox = new TextBox { Font = fTb, MaxLength = 80, BorderStyle = BorderStyle.FixedSingle, BackColor = SoftPink };
            _agree = new CheckBox { Text = "I Agree below Terms and Conditions", Font = fLbl, ForeColor = Color.FromArgb(200, 30, 30), AutoSize = true, Checked = false, BackColor = Color.White, UseMnemonic = false };
            _startBtn = LoginButton("Log In", fBtn);
            // Starts disabled. `UpdateLoginEnabled` turns it on once the name has at least two
            // non-space characters and the box is ticked.
            _startBtn.Enabled = false;
            _startBtn.Click += delegate { BeginTest(); };
            var periBtn = LoginButton("Peripheral Check", fBtn);
            periBtn.Click += delegate
            {
                try
                {
                    // Any error from the peripheral dialog is swallowed so the login screen
                    // survives it, and focus then goes back to the name box.
                    using (var d = new PeripheralCheckDialog())
                    {
                        d.ShowDialog(this);
                    }
                }
                catch { }
                try { _nameBox.Focus(); } catch { }
            };
            Font fMsg = LiveUi.F(9.8f);
            _msgLbl = new Label { AutoSize = false, Font = fMsg, ForeColor = ErrRed, BackColor = Color.White, TextAlign = ContentAlignment.MiddleCenter, UseMnemonic = false };
            // readable size so the Roll No is clearly legible; panel is sized to fit it (never cut off)
            _rollLbl = new Label { AutoSize = false, Font = new Font("Consolas", 11f, FontStyle.Bold), ForeColor = Muted, BackColor = Color.White, TextAlign = ContentAlignment.MiddleCenter, UseMnemonic = false };
            // Both the name and the checkbox feed the same enable rule, so typing or ticking in
            // either order works.
            _nameBox.TextChanged += delegate { UpdateLoginEnabled(); };
            _agree.CheckedChanged += delegate { UpdateLoginEnabled(); };
            login.Controls.AddRange(new Control[] { loginLbl, userLbl, _userBox, nameLbl, _nameBox, _agree, _startBtn, periBtn, _msgLbl, _rollLbl });

            // everything is centred; geometry from real measured sizes
            Action placeLogin = delegate
            {
                try
                {
                    // Worked example for a 900 px wide panel: cx 450, fieldW clamps 900/3 to 300,
                    // and rowX = 450 − (150+12+300)/2 = 219.
                    int cx = login.Width / 2;
                    int lblW = 150, gap = 12;
                    int fieldW = Math.Min(340, Math.Max(220, login.Width / 3));
                    int rowX = cx - (lblW + gap + fieldW) / 2;
                    // Each row is at least as tall as a label line, and each text box is
                    // vertically centred inside its row.
                    int inputH = Math.Max(_nameBox.PreferredHeight, LiveUi.LineH(fLbl)) + 4;
                    int y = 14;
                    int loginH = LiveUi.LineH(fLogin) + 4;
                    loginLbl.Bounds = new Rectangle(cx - 200, y, 400, loginH); y += loginH + 10;
                    userLbl.Bounds = new Rectangle(rowX, y, lblW, inputH);
                    _userBox.Bounds = new Rectangle(rowX + lblW + gap, y + (inputH - _userBox.PreferredHeight) / 2, fieldW, _userBox.PreferredHeight);
                    y += inputH + 10;
                    nameLbl.Bounds = new Rectangle(rowX, y, lblW, inputH);
                    _nameBox.Bounds = new Rectangle(rowX + lblW + gap, y + (inputH - _nameBox.PreferredHeight) / 2, fieldW, _nameBox.PreferredHeight);
                    y += inputH + 12;
                    var az = _agree.PreferredSize;
                    _agree.Location = new Point(cx - az.Width / 2, y); y += az.Height + 12;
                    int btnH = Math.Max(40, LiveUi.LineH(fBtn) + 14);
                    // Buttons grow with their measured text plus 30 px of padding, but never below
                    // 170 and 190 px. The pair is centred as one row.
                    int btnW = Math.Max(170, _startBtn.PreferredSize.Width + 30);
                    int btn2W = Math.Max(190, periBtn.PreferredSize.Width + 30);
                    int gap2 = 12;
                    int rowBtnX = cx - (btnW + gap2 + btn2W) / 2;
                    _startBtn.Bounds = new Rectangle(rowBtnX, y, btnW, btnH);
                    periBtn.Bounds = new Rectangle(rowBtnX + btnW + gap2, y, btn2W, btnH); y += btnH + 8;
                    int msgH = LiveUi.LineH(fMsg) + 4;
                    _msgLbl.Bounds = new Rectangle(cx - 360, y, 720, msgH); y += msgH;
                    // Measuring "Ag" covers both ascender and descender heights, so the bold
                    // Consolas roll number is not clipped.
                    int rollH = TextRenderer.MeasureText("Ag", _rollLbl.Font).Height + 6;
                    _rollLbl.Bounds = new Rectangle(cx - 360, y, 720, rollH); y += rollH + 6;
                    // Setting Height fires Resize, which runs this layout again. The guard stops
                    // the loop because the second pass computes the same y.
                    if (login.Height != y)
                    {
                        login.Height = y;
                    }
                }
                catch { }
            };
            login.Resize += delegate { placeLogin(); };
            login.HandleCreated += delegate { placeLogin(); };
            // Placeholder height until the handle exists. `HandleCreated` then lays out the
            // controls and replaces it with the measured height.
            login.Height = 380;   // instant estimate before the handle exists

            // ---- Guidelines box below the login ----
            var content = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(28, 6, 28, 18) };
            // `AutoScroll` lets a long guidelines list scroll inside the pink box when the window
            // is short.
            var guide = new Panel { Dock = DockStyle.Fill, BackColor = SoftPink, AutoScroll = true };
            guide.Paint += delegate(object s, PaintEventArgs e)
            {
                using (var pen = new Pen(Color.FromArgb(200, 200, 200)))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, guide.ClientSize.Width - 1, guide.ClientSize.Height - 1);
                }
            };
            Font fHead = LiveUi.F(12f, FontStyle.Bold | FontStyle.Underline);
            Font fG = LiveUi.F(11.5f);
            var gHead = new Label { Text = "Guidelines:", Font = fHead, ForeColor = Color.Black, AutoSize = true, BackColor = Color.Transparent, UseMnemonic = false };
            guide.Controls.Add(gHead);
            var bullets = new List<Label>();
            var texts = new List<Label>();
            foreach (string item in Guidelines())
            {
                var bullet = new Label { Text = "•", Font = fG, ForeColor = Color.Black, AutoSize = true, BackColor = Color.Transparent };
                // Text labels are not auto-sized. `placeGuide` gives each one a height measured
                // for the current wrap width.
                var text = new Label { Text = item, Font = fG, ForeColor = Color.Black, AutoSize = false, BackColor = Color.Transparent, UseMnemonic = false };
                bullets.Add(bullet);
                texts.Add(text);
                guide.Controls.Add(bullet);
                guide.Controls.Add(text);
            }
            Action placeGuide = delegate
            {
                try
                {
                    // Wrap width is the client width minus 70 px for the bullet margin, with a 300
                    // px minimum. A 600 px client gives 530, a 250 px client gives 300.
                    int textW = Math.Max(300, guide.ClientSize.Width - 70);
                    // `AutoScrollPosition.Y` is zero or negative, so adding it shifts every label
                    // up by the amount the box has been scrolled.
                    int y = 10 + guide.AutoScrollPosition.Y;
                    gHead.Location = new Point(14, y);
                    y += gHead.PreferredHeight + 10;
                    for (int i = 0; i < texts.Count; i++)
                    {
                        int h = LiveUi.TextH(texts[i].Text, fG, textW);
                        bullets[i].Location = new Point(28, y);
                        texts[i].Bounds = new Rectangle(50, y, textW, h);
                        // Each item is placed 8 px below the previous one, and its height depends
                        // on how many lines the text wraps to at `textW`.
                        y += h + 8;
                    }
                }
                catch { }
            };
            guide.Resize += delegate { placeGuide(); };
            guide.HandleCreated += delegate { placeGuide(); };
            content.Controls.Add(guide);
            // The Fill panel is added first, so it docks last and takes whatever space the two Top
            // panels leave.
            Controls.Add(content);
            // strict order: the top header ends exactly where the Login box begins
            // (adding to the back of Controls = laid out first = topmost; Login second)
            Controls.Add(login);
            Controls.Add(top);

            // Enter on the form presses Log In, but only while the button is enabled.
            AcceptButton = _startBtn;
            Shown += delegate
            {
                try { _nameBox.Focus(); } catch { } // seedha login par cursor
            };
        }

        // distinctly full-colour button that only ever shows greyed when it is really disabled
        static Button LoginButton(string text, Font f)
        {
            var b = new Button
            {
                Text = text,
                Font = f,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(91, 155, 213),
                ForeColor = Color.White,
                Cursor = Cursors.Hand,
                UseMnemonic = false,
            };
            b.FlatAppearance.BorderSize = 0;
            // A flat button ignores the usual disabled look, so the back colour is swapped by
            // hand: full blue when enabled, pale blue when disabled.
            b.EnabledChanged += delegate { b.BackColor = b.Enabled ? Color.FromArgb(91, 155, 213) : Color.FromArgb(176, 202, 228); };
            return b;
        }

        void UpdateLoginEnabled()
        {
            try
            {
                // Stays disabled during a fetch or run, even if the name or checkbox changes.
                if (_running) { _startBtn.Enabled = false; return; }
                _startBtn.Enabled = _nameBox.Text.Trim().Length >= 2 && _agree.Checked;
            }
            catch { }
        }

        // Guidelines: the normal speed test points plus points for the Live Test's own behaviour.
        List<string> Guidelines()
        {
            var parts = new List<string>();
            // The keyboard check appears only when it has minutes. The four paper parts are always
            // listed for a live test and listed only when their paper is present for an own test.
            if (_test.MinCheck > 0) parts.Add("Practice / Keyboard Check (" + _test.MinCheck + " min)");
            if (!IsCustom || _custom.Hi != null) parts.Add("Hindi Typing (" + _test.MinHi + " min)");
            if (!IsCustom || _custom.En != null) parts.Add("English Typing (" + _test.MinEn + " min)");
            if (!IsCustom || _custom.Word != null) parts.Add("MS Word Efficiency (" + _test.MinWord + " min)");
            if (!IsCustom || _custom.Excel != null) parts.Add("MS Excel Efficiency (" + _test.MinExcel + " min)");
            if (IsCustom)
            {
                // Number of selected papers. For example, three papers give a stated total of 75
                // marks.
                int exCount = CustomParts();
                var c = new List<string>();
                c.Add("This is your own practice test — the same process as the Live Test, with the exercises you selected.");
                c.Add("You have to type the content of speed test in given space only.");
                c.Add("No formatting or any type of line spacing is required in the speed test.");
                c.Add("Notified Font is already selected by software, so font change is not allowed in speed test.");
                c.Add("The test runs in this order: " + string.Join("  →  ", parts.ToArray()) + ". Every part carries 25 marks (total " + (exCount * 25) + ").");
                // The break sentence appears only when a break length is set and at least two
                // parts exist, because `BreakTo` places breaks only between present parts.
                c.Add(_test.MinBreak > 0 && exCount > 1 ? "There is a break of " + _test.MinBreak + " min between two parts. During the break you can see the review of the previous part; it cannot be changed." : "There is no break between the parts.");
                c.Add("Every part starts automatically and ends automatically when its time is over. The typing timer starts as soon as the screen opens.");
                c.Add("In the typing test the Ctrl key and function keys (F1 - F12) do not work. In Word / Excel, right click and function keys are disabled; among Ctrl shortcuts only Ctrl + Z (Undo) works.");
                c.Add("To leave the test in between press Esc (in Word / Excel press Esc twice quickly).");
                c.Add("Your result is not sent to the server. The full Analysis Report of every attempt stays on this computer — open it any time from \"Create Your Own Test\".");
                return c;
            }
            // The live-test text states four parts at 25 marks each and always names a break,
            // matching the fixed order in `RunAllStages`.
            return new List<string>
            {
                "The clock has been set to the server time.",
                "You have to type the content of speed test in given space only.",
                "No formatting or any type of line spacing is required in the speed test.",
                "Notified Font is already selected by software, so font change is not allowed in speed test.",
                "The test runs in this order: " + string.Join("  →  ", parts.ToArray()) + ". Hindi Typing, English Typing, Word and Excel carry 25 marks each (total 100).",
                "There is a break of " + _test.MinBreak + " min between two parts. During the break you can see the review of the previous part; it cannot be changed.",
                "Every part starts automatically and ends automatically when its time is over. The typing timer starts as soon as the screen opens.",
                "In the typing test the Ctrl key and function keys (F1 - F12) do not work. In Word / Excel, right click and function keys are disabled; among Ctrl shortcuts only Ctrl + Z (Undo) works.",
                "To leave the test in between press Esc (in Word / Excel press Esc twice quickly). A test left in between is not submitted.",
                "Your Roll Number is shown after Log In. Note it down — your result is given on this Roll Number.",
            };
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Esc closes the login window only while nothing is running. During the test, Esc is
            // handled by `LiveEsc` instead.
            if (keyData == Keys.Escape && !_running) { Close(); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        static string Pad(int m) { return (m + " मिनट").PadRight(12); }

        // total minutes of the whole run (breaks included) — shown in the header
        int TotalMinutes()
        {
            // For an own test, only present papers count, plus one break between each neighbouring
            // pair. Example: check 5, Hindi 10, Excel 15, break 2 gives 5+10+15+2×1 = 32.
            if (IsCustom)
            {
                int exCount = CustomParts();
                return _test.MinCheck + (_custom.Hi != null ? _test.MinHi : 0) + (_custom.En != null ? _test.MinEn : 0)
                    + (_custom.Word != null ? _test.MinWord : 0) + (_custom.Excel != null ? _test.MinExcel : 0)
                    + _test.MinBreak * Math.Max(0, exCount - 1);
            }
            // A live test always counts four parts and three breaks. Example: 5+10+10+15+15+2×3 =
            // 61 minutes.
            return _test.MinCheck + _test.MinEn + _test.MinHi + _test.MinWord + _test.MinExcel + _test.MinBreak * 3;
        }

        int CustomParts()
        {
            // A live test always has four parts. For an own test, this counts the non-null papers,
            // from 0 to 4.
            if (!IsCustom) return 4;
            return (_custom.Hi != null ? 1 : 0) + (_custom.En != null ? 1 : 0) + (_custom.Word != null ? 1 : 0) + (_custom.Excel != null ? 1 : 0);
        }

        // ---------------- Start flow ----------------
        void BeginTest()
        {
            // The trimmed name is stored and rechecked, so names of only spaces or one character
            // never start a run.
            _student = _nameBox.Text.Trim();
            if (_student.Length < 2) return;
            _startBtn.Enabled = false;
            _running = true;
            _msgLbl.Text = "Roll number लिया जा रहा है…";
            _msgLbl.ForeColor = Muted;
            // Pumps messages once so the "fetching roll number" text is painted before the
            // blocking work starts.
            Application.DoEvents();

            // Roll number is allocated BEFORE the test starts: no roll, no test.
            LiveApi.StartInfo si = null;
            if (IsCustom)
            {
                si = _custom;   // your own test: no server, no roll number
                si.Ok = true;
                // A generated roll is only set if none exists. It is "MY-" followed by two digits
                // each for day, hour and minute.
                if (string.IsNullOrEmpty(si.Roll)) si.Roll = "MY-" + DateTime.Now.ToString("ddHHmm");
            }
            else
            {
                // Registration runs on a background thread. The UI thread pumps messages every 40
                // ms until it ends, then reads `si`, which the worker assigned.
                var t = new Thread(delegate () { si = LiveApi.Register(_test.Id, _student); });
                t.IsBackground = true; t.Start();
                while (t.IsAlive) { Application.DoEvents(); Thread.Sleep(40); }
            }
            if (si == null || !si.Ok)
            {
                // With no reply at all, a connection message is shown plus the request helper's
                // last error hint. Otherwise the server's own message is shown.
                _msgLbl.Text = si != null ? si.Message : "Server से connect नहीं हो पाया।" + W7Request.LastErrorHint;
                _msgLbl.ForeColor = ErrRed;
                _running = false;
                // Clearing `_running` first lets the enable rule turn Log In back on for a retry.
                UpdateLoginEnabled();
                return;
            }
            _start = si;
            _rollLbl.Text = "Roll No:  " + si.Roll;
            if (!IsCustom)
            {
                // An offline start still gets a roll and runs. The message tells the student that
                // the result will be uploaded later.
                if (si.Offline)
                {
                    MessageBox.Show(this,
                        "Internet नहीं मिला।\n\n"
                        + "आपका test चलता रहेगा और result सुरक्षित रहेगा —\n"
                        + "internet आते ही वह अपने आप server पर चला जाएगा।\n\n"
                        + "Roll No: " + si.Roll,
                        "Offline", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this,
                        "आपका Roll Number:\n\n" + "        " + si.Roll + "\n\n" + "इसे लिख लें। Result इसी number से मिलेगा.",
                        "Roll Number", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            // The login window is hidden, not closed, because `RunAllStages` still uses its fields
            // and the result window has it as context.
            Hide();
            LiveReview.CleanupAll();   // start from a clean desktop even after a crash/abort
            LiveEsc.Start();           // Esc → exit the whole program from any stage
            try
            {
                // Every stage runs modally inside this call, so control returns here only after
                // the result window closes or the run is aborted.
                RunAllStages();
            }
            finally
            {
                // Each hook is stopped in its own try, so one failure cannot leave the next one
                // running.
                try { LiveEsc.Stop(); } catch { }
                try { InputLock.Stop(); } catch { }
                try { CtrlGuard.Stop(); } catch { }
                try { LiveReview.CleanupAll(); } catch { }   // leave the desktop clean even after Esc/abort
            }
            if (LiveEsc.Aborted)
            {
                MessageBox.Show(LiveUi.ModeName + " बंद कर दिया गया।\n\n"
                                + (IsCustom ? "इस attempt का result नहीं बना।\n" : "यह attempt submit नहीं हुआ।\n")
                                + "Roll No: " + _start.Roll,
                                LiveUi.ModeName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // The form closes whether the run finished or was aborted, so a new attempt means
            // opening the form again.
            Close();
        }

        // Hindi → English → Word → Excel; a part without its paper is skipped
        void RunAllStages()
        {
            // Uses the minutes from `_start` (server or custom info), not from `_test`. Each
            // minute value is converted to seconds for the stage timer.
            if (_start.MinCheck > 0)        // same keyboard check as the speed test, before Hindi
                ShowStage(LiveStageForm.Mode.KeyboardCheck, _start.MinCheck * 60, "", null);
            if (LiveEsc.Aborted) return;
            LiveReview review = null;
            bool kept;

            // his/her own test may contain any subset → breaks are shown only BETWEEN stages he actually has
            if (_start.Hi != null)
            {
                try
                {
                    // Ctrl and F-key blocking is active only for the typing part. The finally
                    // block removes it even if the typing phase throws.
                    CtrlGuard.StartTyping();   // Ctrl/F-keys off during typing only
                    var hi = LivePhase.RunTyping(_start.Hi, _start.MinHi, true);
                    // The review of the finished part is kept only so the following break screen
                    // can show it.
                    _marks.Hi = hi.Marks; _marks.WpmHi = hi.Wpm; _marks.AccHi = hi.Accuracy; review = hi.Review;
                    _report.HasHindi = true; _report.Hindi = hi.Typing; _report.HindiTitle = hi.Title;
                }
                finally { CtrlGuard.Stop(); }
            }
            if (LiveEsc.Aborted) return;
            // A live test always shows this break. An own test shows it only after a Hindi part,
            // and only if some later part exists.
            if (!IsCustom) Break("English Typing", review); else if (_start.Hi != null) BreakTo(1, review);
            // Cleared after the break so a later break never shows the review of an earlier part.
            review = null;
            if (LiveEsc.Aborted) return;

            if (_start.En != null)
            {
                try
                {
                    CtrlGuard.StartTyping();
                    var en = LivePhase.RunTyping(_start.En, _start.MinEn, false);
                    _marks.En = en.Marks; _marks.WpmEn = en.Wpm; _marks.AccEn = en.Accuracy; review = en.Review;
                    _report.HasEnglish = true; _report.English = en.Typing; _report.EnglishTitle = en.Title;
                }
                finally { CtrlGuard.Stop(); }
            }
            if (LiveEsc.Aborted) return;
            if (!IsCustom) Break("MS Word Efficiency", review); else if (_start.En != null) BreakTo(2, review);
            review = null;
            if (LiveEsc.Aborted) return;

            if (_start.Word != null)
            {
                try
                {
                    // Word and Excel run under an input lock instead of the Ctrl guard. The
                    // finally block always releases it.
                    InputLock.Start(true, true);
                    var wd = LivePhase.RunWord(_start.Word, _start.MinWord);
                    _marks.Word = wd.Marks; review = wd.Review;
                    _report.HasWord = true; _report.Word = wd.Eff;
                }
                finally { InputLock.Stop(); }
            }
            if (LiveEsc.Aborted) return;
            if (!IsCustom) Break("MS Excel Efficiency", review); else if (_start.Word != null) BreakTo(3, review);
            review = null;
            if (LiveEsc.Aborted) return;

            if (_start.Excel != null)
            {
                try
                {
                    InputLock.Start(true, true);   // same as Word
                    var xl = LivePhase.RunExcel(_start.Excel, _start.MinExcel);
                    _marks.Excel = xl.Marks;
                    _report.HasExcel = true; _report.Excel = xl.Eff;
                }
                finally { InputLock.Stop(); }
            }

            if (LiveEsc.Aborted) return;
            // Esc handling is turned off before the results are saved and shown, so Esc there
            // cannot abort a completed attempt.
            LiveEsc.Stop();

            // Save the full result report locally first → this attempt can always be re-opened
            _report.TestTitle = _test.Title ?? "";
            _report.Student = _student ?? "";
            _report.Roll = _start.Roll ?? "";
            _report.At = DateTime.Now;
            _report.Marks = _marks;
            try   // record each finished part in the LOCAL progress history too
            {
                // The progress history labels these entries as "mytest" or "live". Word and Excel
                // entries are recorded only when both the result and its paper exist.
                string pMode = IsCustom ? "mytest" : "live";
                if (_report.Hindi != null) ProgressStore.RecordTyping(_report.Hindi, 0, _test.Title, pMode);
                if (_report.English != null) ProgressStore.RecordTyping(_report.English, 0, _test.Title, pMode);
                if (_report.Word != null && _start.Word != null)
                    ProgressStore.RecordOffice(false, 0, _test.Title, pMode, _start.Word.questions, _report.Word.Results, _report.Word.Details, ResultForm.MarksFor, null);
                if (_report.Excel != null && _start.Excel != null)
                    ProgressStore.RecordOffice(true, 0, _test.Title, pMode, _start.Excel.questions, _report.Excel.Results, _report.Excel.Details, ResultForm.MarksFor, null);
            }
            catch { }
            _report.Custom = IsCustom;
            // The local save result is passed to the result window, so it can say whether the
            // report was kept on this computer.
            kept = LiveReportStore.Save(_test.Id, _start.AttemptId, _report);
            using (var r = new LiveResultForm(_test.Title, _test.Id, _start.AttemptId, _start.Roll, _student, _marks, _report))
            {
                r.ReportKeptOnPc = kept;
                r.ShowDialog();
            }
        }

        // break announcement after the part BEFORE stage index `from` (1=Hindi,2=English,3=Word,4=Excel)
        // — only when that next part is actually present in his test
        void BreakTo(int from, LiveReview review)
        {
            string nextName = null;
            // The `from < 1` branch never matches for the values 1–3 passed by `RunAllStages`. The
            // search effectively starts at the part after `from`. Example with only Hindi and
            // Word: `BreakTo(1)` skips the missing English and announces Word, and `BreakTo(3)`
            // finds no Excel, so no break is shown.
            if (from < 1 && _start.Hi != null) nextName = "हिंदी Typing";
            else if (from < 2 && _start.En != null) nextName = "English Typing";
            else if (from < 3 && _start.Word != null) nextName = "MS Word Efficiency";
            else if (from < 4 && _start.Excel != null) nextName = "MS Excel Efficiency";
            if (nextName != null) Break(nextName, review);
        }

        void Break(string nextName, LiveReview review = null)
        {
            // A zero or negative break length skips the break screen completely.
            if (_start.MinBreak <= 0) return;
            // The break screen is given the name of the next part and the previous part's review,
            // and it runs like any other stage.
            ShowStage(LiveStageForm.Mode.Break, _start.MinBreak * 60, nextName, review);
        }

        // a stage or break screen failing must NEVER end the whole test (a half-test can't be re-taken) —
        // record it and move on; the next step gets its own fresh attempt.
        void ShowStage(LiveStageForm.Mode mode, int seconds, string nextName, LiveReview review = null)
        {
            try
            {
                // The roll and student name are passed to every stage screen along with the mode
                // and duration.
                using (var f = new LiveStageForm(mode, seconds, nextName, _start.Roll, _student, review))
                {
                    f.ShowDialog();   // modal = foreground → keyboard captured reliably
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged. `RunAllStages` then carries on with its next step.
                try { DialogRescue.Log("live stage fail: " + ex.Message); } catch { }
            }
        }

        static readonly Color Ink = Color.FromArgb(20, 26, 46);
        /// <summary>
        /// Grey used while fetching the roll and for the roll number label. `ErrRed` marks a failed
        /// Log In.
        /// </summary>
        static readonly Color Muted = Color.FromArgb(104, 112, 140);
        static readonly Color Line = Color.FromArgb(226, 232, 240);
        static readonly Color Brand = LiveUi.HeaderBlue;
        static readonly Color ErrRed = Color.FromArgb(185, 28, 28);
        static readonly Color SoftPink = Color.FromArgb(253, 246, 246);
    }
}
