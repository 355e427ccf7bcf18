/*
 * Runs a timed office-skills test session, either server-registered or a locally assembled
 * practice test, from a login screen through every stage to the result. The constructor builds a
 * name screen whose Log In button becomes usable only after a name and the terms checkbox are
 * filled in. BeginTest then obtains a roll number, either from LiveApi.Register on a worker thread
 * or from the custom content, hides the window and calls RunAllStages. RunAllStages runs keyboard
 * check, Hindi, English, Word, Excel and (custom only) PowerPoint with breaks between them,
 * stopping as soon as LiveEsc.Aborted is set. It then records progress, saves the report and shows
 * the result. The fields _start, _marks, _report and _running carry state across these steps.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using static ObdeLor.OfficeTrainer.PdfReport;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Live Test.
    ///
    /// Flow: Login → press Start → Roll Number → stages →
    /// result, then the student is shown their result box.
    ///
    /// Without internet the test still runs; the student is told the result
    /// is kept and sent once the connection is back.
    /// </summary>
    internal sealed class LiveTestForm : Form
    {
        /// <summary>
        /// Shared palette: Ink for label text, Muted for progress text and the roll label, ErrRed
        /// for failure messages, and SoftPink behind the input boxes and the guidelines box.
        /// </summary>
        private static readonly Color Ink = Color.FromArgb(20, 26, 46);
        private static readonly Color Muted = Color.FromArgb(104, 112, 140);
        private static readonly Color Line = Color.FromArgb(226, 232, 240);
        private static readonly Color Brand = LiveUi.HeaderBlue;        // defined in LiveUi
        private static readonly Color ErrRed = Color.FromArgb(185, 28, 28);
        private static readonly Color SoftPink = Color.FromArgb(253, 246, 246); // #FDF6F6

        private readonly LiveApi.TestInfo _test;  // allowed time limits + test name
        /// <summary>
        /// Null until BeginTest succeeds, so RunAllStages, Break and ShowStage must only run after
        /// that point. Stage timers read their minutes from this object, while the name screen's
        /// header and guidelines read them from _test.
        /// </summary>
        private LiveApi.StartInfo _start;         // content assigned by the server

        private TextBox _nameBox;                 // Student Name
        private TextBox _userBox;                 // User Id (fixed, read-only)
        private Label _rollLbl;
        private Label _msgLbl;
        private Button _startBtn;
        private CheckBox _agree;
        /// <summary>
        /// Filled part by part in RunAllStages; a part that is not run leaves its fields at their
        /// defaults.
        /// </summary>
        private readonly LiveApi.Marks _marks = new LiveApi.Marks();
        /// <summary>
        /// Collects per-part typing and efficiency results plus max/pass marks; the matching Has*
        /// flag is set only for parts that actually ran.
        /// </summary>
        private readonly LiveData _report = new LiveData();
        private string _student = "";
        public const string DefaultUserId = "TM00001";
        /// <summary>
        /// Set in BeginTest before the roll request and cleared only when that request fails. While
        /// true, Log In stays disabled and Esc no longer closes this window.
        /// </summary>
        private bool _running;
        private readonly LiveApi.StartInfo _custom; // set when the student runs "My Test"
        /// <summary>
        /// Switches the guidelines text, total minutes, roll source, grading rules, break placement
        /// and the progress source tag between the two modes.
        /// </summary>
        private bool IsCustom => _custom != null;

        /// <summary>
        /// Passing null as custom gives Live Test behaviour, since every custom check tests _custom
        /// for null.
        /// </summary>
        public LiveTestForm(LiveApi.TestInfo test, LiveApi.StartInfo custom) : this(test, custom, true) { }
        public LiveTestForm(LiveApi.TestInfo test) : this(test, null, false) { }

        private LiveTestForm(LiveApi.TestInfo test, LiveApi.StartInfo custom, bool a)
        {
            _test = test;
            _custom = custom;
            // Set on a shared static; BeginTest reads it back for the message shown after an
            // aborted run.
            LiveUi.ModeName = custom != null ? "Test" : "Live Test";
            Text = (custom != null ? "My Test — " : "Live Test — ") + test.Title;

            // Starts at the primary screen's working area but stays resizable, down to 760 x 560.
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.Sizable;
            Bounds = wa;                                  // full screen, but not fixed
            MinimumSize = new Size(760, 560);
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.White;
            Font = LiveUi.F(10f, FontStyle.Regular);
            // A missing or unreadable icon file is ignored and the form keeps its default icon.
            try { Icon = new Icon("app.ico"); } catch { }

            BuildNameScreen();
        }

        // ---------------- Name screen (ओपन Login) ----------------

        private void BuildNameScreen()
        {
            // Header height comes from the three fonts' line heights plus 52 px: 16 top, 8 and 6
            // between lines, and 22 at the bottom. Line heights of 20, 32 and 18 give a 122 px
            // header.
            Font fTag = LiveUi.F(10f, FontStyle.Bold);
            Font fTitle = LiveUi.F(16f, FontStyle.Bold);
            Font fSub = LiveUi.F(9.6f, FontStyle.Regular);
            int hTag = LiveUi.LineH(fTag), hTitle = LiveUi.LineH(fTitle), hSub = LiveUi.LineH(fSub);
            Panel top = new Panel { Dock = DockStyle.Top, Height = hTag + hTitle + hSub + 52, BackColor = Brand };
            // Drawn in Paint rather than with labels, so each repaint uses the current panel width
            // and the ellipsis follows resizing.
            top.Paint += delegate(object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                int y = 16, w = top.Width - 56;
                TextRenderer.DrawText(g, IsCustom ? "● CREATE YOUR OWN TEST" : "● LIVE TEST", fTag,
                    new Rectangle(28, y, w, hTag + 2), LiveUi.HeaderSubText, TextFormatFlags.NoPrefix);
                y += hTag + 8;
                TextRenderer.DrawText(g, _test.Title, fTitle,
                    new Rectangle(28, y, w, hTitle + 2), Color.White,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                y += hTitle + 6;
                // An empty exam name leaves only the minutes text, without the separator.
                string sub = _test.Exam;
                if (!string.IsNullOrEmpty(sub)) sub += "    ·    ";
                sub += TotalMinutes() + " मिनट का पूरा test";
                TextRenderer.DrawText(g, sub, fSub, new Rectangle(29, y, w, hSub + 2),
                    LiveUi.HeaderSubText, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            };

            // ---- Per-candidate Login: FIXED layout (Width/2 center, no scroll) ----
            Panel login = new Panel { Dock = DockStyle.Top, BackColor = Color.White };
            Font fLogin = LiveUi.F(22f, FontStyle.Regular);   // "Login" heading — reference
            Font fLbl = LiveUi.F(11f, FontStyle.Regular);     // "User Id :" / "Name :" — reference
            Font fBox = LiveUi.F(12f, FontStyle.Regular);     // input boxes — reference
            Font fBtn = LiveUi.F(11f, FontStyle.Regular);     // action buttons — reference

            // UseMnemonic false, here and on the other labels, keeps an ampersand in the text
            // shown literally.
            Label loginLbl = new Label { Text = "Login", Font = fLogin, ForeColor = LiveUi.TitleBlue,
                AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.White,
                UseMnemonic = false };
            Label userLbl = new Label { Text = "User Id :", Font = fLbl, ForeColor = Ink, AutoSize = false,
                TextAlign = ContentAlignment.MiddleRight, BackColor = Color.White, UseMnemonic = false };
            // Shows the fixed DefaultUserId; read-only, skipped by Tab and with clipboard
            // shortcuts turned off.
            _userBox = new TextBox { Text = DefaultUserId, Font = fBox, ReadOnly = true, TabStop = false,
                    BorderStyle = BorderStyle.FixedSingle, BackColor = SoftPink, ShortcutsEnabled = false };
            Label nameLbl = new Label { Text = "Name :", Font = fLbl, ForeColor = Ink, AutoSize = false,
                TextAlign = ContentAlignment.MiddleRight, BackColor = Color.White, UseMnemonic = false };
            _nameBox = new TextBox { Font = fBox, MaxLength = 80, BorderStyle = BorderStyle.FixedSingle,
                    BackColor = SoftPink };
            _agree = new CheckBox { Text = "I Agree below Terms and Conditions", Font = fLbl,
                    ForeColor = Color.FromArgb(200, 30, 30), AutoSize = true, Checked = false,
                    BackColor = Color.White, UseMnemonic = false };
            // Disabled until UpdateLoginEnabled sees a valid name and the ticked checkbox.
            _startBtn = LoginButton("Log In", fBtn);
            _startBtn.Enabled = false;
            _startBtn.Click += delegate { BeginTest(); };
            Button periBtn = LoginButton("Peripheral Check", fBtn);
            // The check dialog is modal. Any failure opening it is swallowed so the login screen
            // stays usable, and focus goes back to the name box afterwards.
            periBtn.Click += delegate
            {
                try
                {
                    using (PeripheralCheckDialog pd = new PeripheralCheckDialog())
                    {
                        pd.ShowDialog(this);
                    }
                }
                catch { }
                try
                {
                    _nameBox.Focus();
                }
                catch { }
            };
            Font fMsg = LiveUi.F(9.8f, FontStyle.Regular);   // reference — message / roll no.
            // Shows progress in Muted and errors in ErrRed; BeginTest switches its colour for each
            // case.
            _msgLbl = new Label { AutoSize = false, Font = fMsg, ForeColor = ErrRed,
                BackColor = Color.White, TextAlign = ContentAlignment.MiddleCenter, UseMnemonic = false };
            // Filled with the roll number once registration succeeds.
            _rollLbl = new Label { AutoSize = false, Font = new Font("Consolas", 11f, FontStyle.Bold),
                ForeColor = Muted, BackColor = Color.White, TextAlign = ContentAlignment.MiddleCenter,
                UseMnemonic = false };
            // Both inputs re-run the same enable rule, so ticking and typing work in either order.
            _nameBox.TextChanged += delegate { UpdateLoginEnabled(); };
            _agree.CheckedChanged += delegate { UpdateLoginEnabled(); };

            login.Controls.AddRange(new Control[] { loginLbl, userLbl, _userBox, nameLbl, _nameBox, _agree,
                _startBtn, periBtn, _msgLbl, _rollLbl });

            // Registration layout: placed at design size, centred horizontally
            // (the block never stretches with the window).
            Action placeLogin = delegate
            {
                try
                {
                    int cx = login.Width / 2;
                    int lblW = 150, gap = 12, boxW = Math.Min(340, Math.Max(220, login.Width / 3));
                    int left = cx - (lblW + gap + boxW) / 2;
                    // Each row is tall enough for the text box or the label line, plus 4. The box
                    // is then centred vertically inside its row.
                    int rowH = Math.Max(_nameBox.PreferredHeight, LiveUi.LineH(fLbl)) + 4;
                    int y = 14;
                    int headingH = LiveUi.LineH(fLogin) + 4;
                    loginLbl.Bounds = new Rectangle(cx - 200, y, 400, headingH);
                    y += headingH + 10;
                    userLbl.Bounds = new Rectangle(left, y, lblW, rowH);
                    _userBox.Bounds = new Rectangle(left + lblW + gap, y + (rowH - _userBox.PreferredHeight) / 2,
                        boxW, _userBox.PreferredHeight);
                    y += rowH + 10;
                    nameLbl.Bounds = new Rectangle(left, y, lblW, rowH);
                    _nameBox.Bounds = new Rectangle(left + lblW + gap, y + (rowH - _nameBox.PreferredHeight) / 2,
                        boxW, _nameBox.PreferredHeight);
                    y += rowH + 12;
                    Size agreeSz = _agree.PreferredSize;
                    // The checkbox is AutoSize, so its preferred size alone decides where it is
                    // centred.
                    _agree.Location = new Point(cx - agreeSz.Width / 2, y);
                    y += agreeSz.Height + 12;
                    // Buttons are at least 40 px tall and 170/190 px wide, or text width plus 30
                    // if that is larger. The pair is centred with a 12 px gap: two 170/190 buttons
                    // start at cx - 186.
                    int btnH = Math.Max(40, LiveUi.LineH(fBtn) + 14);
                    int logW = Math.Max(170, _startBtn.PreferredSize.Width + 30);
                    int perW = Math.Max(190, periBtn.PreferredSize.Width + 30);
                    int bx = cx - (logW + 12 + perW) / 2;
                    _startBtn.Bounds = new Rectangle(bx, y, logW, btnH);
                    periBtn.Bounds = new Rectangle(bx + logW + 12, y, perW, btnH);
                    y += btnH + 8;
                    int mH = LiveUi.LineH(fMsg) + 4;
                    // Message and roll labels are 720 px wide, centred on cx.
                    _msgLbl.Bounds = new Rectangle(cx - 360, y, 720, mH);
                    y += mH;
                    int rH = TextRenderer.MeasureText("Ag", _rollLbl.Font).Height + 6;
                    _rollLbl.Bounds = new Rectangle(cx - 360, y, 720, rH);
                    y += rH + 6;
                    // Fits the Top-docked panel exactly to its content. The height change raises
                    // Resize and runs this layout again; that second pass ends at the same y, so
                    // the guard stops it repeating.
                    if (login.Height != y) login.Height = y;   // exact content show, no scroll
                }
                catch { }
            };
            // Both handlers are attached before the initial Height is set. The 380 px value is
            // only a starting size that the first layout pass replaces, and any layout error
            // before the handle exists is swallowed.
            login.Resize += delegate { placeLogin(); };
            login.HandleCreated += delegate { placeLogin(); };
            login.Height = 380;
            // Fills the space left under the header and login panels; its padding frames the
            // guidelines box.
            Panel agree = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(28, 6, 28, 18) };

            // Guidelines in a pink bordered box (fills the area under the login;
            // scrolls when the list is long).
            Panel guide = new Panel { Dock = DockStyle.Fill, BackColor = SoftPink, AutoScroll = true };
            // The border is drawn 1 px inside the client area so all four edges stay visible.
            guide.Paint += delegate(object s, PaintEventArgs e)
            {
                using (Pen border = new Pen(Color.FromArgb(200, 200, 200)))
                {
                    e.Graphics.DrawRectangle(border, 0, 0, guide.ClientSize.Width - 1, guide.ClientSize.Height - 1);
                }
            };
            Font fGHead = LiveUi.F(12f, FontStyle.Bold | FontStyle.Underline);   // reference
            Font fG = LiveUi.F(11.5f, FontStyle.Regular);                        // reference
            Label gHead = new Label { Text = "Guidelines:", Font = fGHead, ForeColor = Color.Black,
                AutoSize = true, BackColor = Color.Transparent, UseMnemonic = false };
            guide.Controls.Add(gHead);
            var bullets = new System.Collections.Generic.List<Label>();
            var texts = new System.Collections.Generic.List<Label>();
            // One bullet label and one text label per guideline, kept in two lists that share an
            // index.
            foreach (string item in Guidelines())
            {
                Label dot = new Label { Text = "•", Font = fG, ForeColor = Color.Black,
                    AutoSize = true, BackColor = Color.Transparent };
                Label txt = new Label { Text = item, Font = fG, ForeColor = Color.Black,
                    AutoSize = false, BackColor = Color.Transparent, UseMnemonic = false };
                bullets.Add(dot);
                texts.Add(txt);
                guide.Controls.Add(dot);
                guide.Controls.Add(txt);
            }
            // Children of an AutoScroll panel are placed by hand. AutoScrollPosition.Y is zero or
            // negative once scrolled, so adding it keeps the content in step with the scrollbar.
            // Each text's height is measured at width tw, at least 300, and the label bounds give
            // the scroll extent.
            Action placeGuide = delegate
            {
                try
                {
                    int tw = Math.Max(300, guide.ClientSize.Width - 70);
                    int y = 10 + guide.AutoScrollPosition.Y;   // scroll position
                    gHead.Location = new Point(14, y);
                    y += gHead.PreferredHeight + 10;
                    for (int i = 0; i < texts.Count; i++)
                    {
                        int th = LiveUi.TextH(texts[i].Text, fG, tw);
                        bullets[i].Location = new Point(28, y);
                        texts[i].Bounds = new Rectangle(50, y, tw, th);
                        y += th + 8;
                    }
                }
                catch { }
            };
            guide.Resize += delegate { placeGuide(); };
            guide.HandleCreated += delegate { placeGuide(); };
            agree.Controls.Add(guide);

            // Docking is laid out from the last-added control, so top takes the very top, login
            // sits under it and agree fills the rest.
            Controls.Add(agree);
            Controls.Add(login);
            Controls.Add(top);
            // Enter triggers Log In only while the button is enabled; BeginTest also rechecks the
            // name length itself.
            AcceptButton = _startBtn;

            // Focus is set on Shown because a control on a form that is not yet visible cannot
            // take focus.
            Shown += delegate { try { _nameBox.Focus(); } catch { } };
        }

        /// <summary>
        /// Flat button whose colour switches on EnabledChanged, so the disabled state is visibly
        /// paler.
        /// </summary>
        private static Button LoginButton(string text, Font f)
        {
            Button b = new Button
            {
                Text = text, Font = f, FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(91, 155, 213), ForeColor = Color.White,
                Cursor = Cursors.Hand, UseMnemonic = false
            };
            b.FlatAppearance.BorderSize = 0;
            b.EnabledChanged += delegate
            {
                b.BackColor = b.Enabled ? Color.FromArgb(91, 155, 213) : Color.FromArgb(176, 202, 228);
            };
            return b;
        }

        /// <summary>
        /// Log In needs at least two characters after trimming and the terms box ticked; " A "
        /// trims to "A" and stays disabled. While a run is in progress the button is forced off
        /// whatever the inputs are.
        /// </summary>
        private void UpdateLoginEnabled()
        {
            try
            {
                if (_running) { _startBtn.Enabled = false; return; }
                _startBtn.Enabled = _nameBox.Text.Trim().Length >= 2 && _agree.Checked;
            }
            catch { }
        }

        /// <summary>
        /// Builds the guideline texts. The part order lists the keyboard check only when MinCheck
        /// &gt; 0 and every typing/office part for a Live Test. A custom test lists only the parts
        /// it carries, and PowerPoint appears only there. Minutes come from _test.
        /// </summary>
        private System.Collections.Generic.List<string> Guidelines()
        {
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            if (_test.MinCheck > 0) parts.Add("Practice / Keyboard Check (" + _test.MinCheck + " min)");
            if (!IsCustom || _custom.Hi != null) parts.Add("Hindi Typing (" + _test.MinHi + " min)");
            if (!IsCustom || _custom.En != null) parts.Add("English Typing (" + _test.MinEn + " min)");
            if (!IsCustom || _custom.Word != null) parts.Add("MS Word Efficiency (" + _test.MinWord + " min)");
            if (!IsCustom || _custom.Excel != null) parts.Add("MS Excel Efficiency (" + _test.MinExcel + " min)");
            if (IsCustom && _custom.Ppt != null) parts.Add("MS PowerPoint (" + _test.MinPpt + " min)");

            if (IsCustom)
            {
                // The part count decides only the break sentence: a single part, or a zero break
                // time, gives "no break".
                int count = CustomParts();
                string q = _custom.Ppt != null ? "Word / Excel / PowerPoint" : "Word / Excel";
                return new System.Collections.Generic.List<string>
                {
                    "This is your own practice test — the same process as the Live Test, with the exercises you selected.",
                    "You have to type the content of speed test in given space only.",
                    "No formatting or any type of line spacing is required in the speed test.",
                    "Notified Font is already selected by software, so font change is not allowed in speed test.",
                    "The test runs in this order: " + string.Join("  →  ", parts.ToArray()) + ".",
                    CustomMarksLine(),
                    count > 1 && _test.MinBreak > 0
                        ? "There is a break of " + _test.MinBreak + " min between two parts. During the break you can see the review of the previous part; it cannot be changed."
                        : "There is no break between the parts.",
                    "Every part starts automatically and ends automatically when its time is over. The typing timer starts as soon as the screen opens.",
                    "In the typing test the Ctrl key and function keys (F1 - F12) do not work. In " + q + ", right click and function keys are disabled; among Ctrl shortcuts only Ctrl + Z (Undo) works.",
                    "To leave the test in between press Esc (in " + q + " press Esc twice quickly).",
                    "Your result is not sent to the server. The full Analysis Report of every attempt stays on this computer — open it any time from \"Create Your Own Test\"."
                };
            }

            return new System.Collections.Generic.List<string>
            {
                "The clock has been set to the server time.",
                "You have to type the content of speed test in given space only.",
                "No formatting or any type of line spacing is required in the speed test.",
                "Notified Font is already selected by software, so font change is not allowed in speed test.",
                "The test runs in this order: " + string.Join("  →  ", parts.ToArray())
                    + ". Hindi Typing, English Typing, Word and Excel carry 25 marks each (total 100).",
                "There is a break of " + _test.MinBreak + " min between two parts. During the break you can see the review of the previous part; it cannot be changed.",
                "Every part starts automatically and ends automatically when its time is over. The typing timer starts as soon as the screen opens.",
                "In the typing test the Ctrl key and function keys (F1 - F12) do not work. In Word / Excel, right click and function keys are disabled; among Ctrl shortcuts only Ctrl + Z (Undo) works.",
                "To leave the test in between press Esc (in Word / Excel press Esc twice quickly). A test left in between is not submitted.",
                "Your Roll Number is shown after Log In. Note it down — your result is given on this Roll Number."
            };
        }


        // ---------------- Custom test (Create Your Own Test) ----------------

        // "Marks: Hindi Typing 25 (pass 15), English Typing 25 (pass 15), ..."
        private string CustomMarksLine()
        {
            // Builds the marks sentence from ExamRun's max and pass for each selected kind. If all
            // kinds match within 0.001, one summary is used: four kinds at 25, pass 15, give
            // "Every part carries 25 marks, pass 15 (total 100)". Otherwise each part is listed.
            // "0.##" prints 25.0 as "25" and 12.5 as "12.5".
            var kinds = CustomKinds();
            double total = 0;
            var parts = new System.Collections.Generic.List<string>();
            bool uniform = true;
            double first = -1, firstPass = -1;

            foreach (string k in kinds)
            {
                double max = ExamRun.Max(k), pass = ExamRun.Pass(k);
                total += max;
                parts.Add(EnName(k) + " " + max.ToString("0.##") + " (pass " + pass.ToString("0.##") + ")");
                // first < 0 marks that no kind has been seen yet; every later kind is compared
                // with the first one.
                if (first < 0) { first = max; firstPass = pass; }
                else if (Math.Abs(max - first) > 0.001 || Math.Abs(pass - firstPass) > 0.001) uniform = false;
            }

            string rule = ExamRun.ExamName;
            // The rule note is appended only when ExamRun has a non-empty exam name.
            string ruleNote = rule.Length > 0 ? " — as per " + rule + " rules" : "";
            if (uniform && kinds.Count > 0)
                return "Every part carries " + first.ToString("0.##") + " marks, pass "
                    + firstPass.ToString("0.##") + " (total " + total.ToString("0.##") + ")" + ruleNote + ".";

            return "Marks: " + string.Join(",  ", parts.ToArray())
                + "  ·  total " + total.ToString("0.##") + ruleNote + ".";
        }

        /// <summary>
        /// Returns the kind keys in run order, which are the keys ExamRun.Max/Pass and EnName take;
        /// a Live Test gets an empty list.
        /// </summary>
        private System.Collections.Generic.List<string> CustomKinds()
        {
            var list = new System.Collections.Generic.List<string>();
            if (!IsCustom) return list;
            if (_custom.Hi != null) list.Add("typing_hi");
            if (_custom.En != null) list.Add("typing_en");
            if (_custom.Word != null) list.Add("word");
            if (_custom.Excel != null) list.Add("excel");
            if (_custom.Ppt != null) list.Add("ppt");
            return list;
        }

        /// <summary>
        /// Unknown keys are returned unchanged.
        /// </summary>
        private static string EnName(string kind)
        {
            switch (kind)
            {
                case "typing_hi": return "Hindi Typing";
                case "typing_en": return "English Typing";
                case "word": return "MS Word";
                case "excel": return "MS Excel";
                case "ppt": return "MS PowerPoint";
                default: return kind;
            }
        }

        // Esc closes the window on this first screen.
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Once _running is set the form is hidden for the stages and Esc falls through to the
            // base handling.
            if (keyData == Keys.Escape && !_running)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private static string Pad(int m)
        {
            return (m + " मिनट").PadRight(12);
        }

        // total session time, for the header of the name screen
        private int TotalMinutes()
        {
            if (IsCustom)
            {
                int count = CustomParts();
                return _test.MinCheck
                    + (_custom.Hi != null ? _test.MinHi : 0)
                    + (_custom.En != null ? _test.MinEn : 0)
                    + (_custom.Word != null ? _test.MinWord : 0)
                    + (_custom.Excel != null ? _test.MinExcel : 0)
                    + (_custom.Ppt != null ? _test.MinPpt : 0)
                    + _test.MinBreak * Math.Max(0, count - 1);
            }
            return _test.MinCheck + _test.MinEn + _test.MinHi + _test.MinWord + _test.MinExcel + _test.MinBreak * 3;
        }

        /// <summary>
        /// A Live Test always counts its four parts.
        /// </summary>
        private int CustomParts()
        {
            if (!IsCustom) return 4;
            return (_custom.Hi != null ? 1 : 0) + (_custom.En != null ? 1 : 0)
                + (_custom.Word != null ? 1 : 0) + (_custom.Excel != null ? 1 : 0)
                + (_custom.Ppt != null ? 1 : 0);
        }

        // ---------------- Start → Roll Number → stages ----------------

        private void BeginTest()
        {
            // The name is trimmed again here because Enter can reach this method without going
            // through the button rule.
            _student = _nameBox.Text.Trim();
            if (_student.Length < 2) return;

            // The button is disabled and _running set before any waiting, so the message pumping
            // below cannot start a second registration. DoEvents paints the status text first.
            _startBtn.Enabled = false;
            _running = true;
            _msgLbl.Text = "Roll number लिया जा रहा है…";
            _msgLbl.ForeColor = Muted;
            Application.DoEvents();

            LiveApi.StartInfo result = null;
            if (IsCustom)
            {
                // A custom test uses its own content object as the start info. It is marked Ok
                // and, when it has no roll, gets "MY-" followed by two-digit day, hour and minute.
                result = _custom;                // the PC's own content
                result.Ok = true;
                if (string.IsNullOrEmpty(result.Roll)) result.Roll = "MY-" + DateTime.Now.ToString("ddHHmm");
            }
            else
            {
                // Registration runs on a background thread while the UI thread pumps messages
                // every 40 ms, keeping the window responsive. result is read only after the worker
                // has finished, and IsBackground stops the thread from keeping the process alive.
                System.Threading.Thread worker = new System.Threading.Thread(delegate ()
                {
                    result = LiveApi.Register(_test.Id, _student);
                });
                worker.IsBackground = true;
                worker.Start();
                while (worker.IsAlive)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(40);
                }
            }
            // On failure the server's message, or a connection notice when nothing came back, is
            // shown. _running is cleared so the student can retry.
            if (result == null || !result.Ok)
            {
                _msgLbl.Text = result != null ? result.Message : "Server से connect नहीं हो पाया।";
                _msgLbl.ForeColor = ErrRed;
                _running = false;
                UpdateLoginEnabled();
                return;
            }
            _start = result;
            _rollLbl.Text = "Roll No:  " + result.Roll;

            // Only a Live Test shows a dialog here: an offline notice that still gives the roll,
            // or the roll number to note down.
            if (!IsCustom)
            {
                if (result.Offline)
                {
                    MessageBox.Show(this,
                        "Internet नहीं मिला।\n\nआपका test चलता रहेगा और result सुरक्षित रहेगा —\ninternet आते ही वह अपने आप server पर चला जाएगा।\n\nRoll No: " + result.Roll,
                        "Offline", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this,
                        "आपका Roll Number:\n\n        " + result.Roll + "\n\nइसे लिख लें। Result इसी number से मिलेगा.",
                        "Roll Number", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            // The login window hides for the whole run. Review leftovers are cleared before and
            // after, and the Esc watcher starts just before the stages.
            Hide();
            LiveReview.CleanupAll();
            LiveEsc.Start();
            // The finally block stops the Esc watcher, input lock and Ctrl guard even if a stage
            // throws, so none of them outlives the run.
            try
            {
                RunAllStages();
            }
            finally
            {
                try { LiveEsc.Stop(); } catch { }
                try { InputLock.Stop(); } catch { }
                try { CtrlGuard.Stop(); } catch { }
                try { LiveReview.CleanupAll(); } catch { }
            }
            // An aborted run gets only this notice and never reaches the report or result steps in
            // RunAllStages.
            if (LiveEsc.Aborted)
            {
                MessageBox.Show(
                    LiveUi.ModeName + " बंद कर दिया गया।\n\n" + (IsCustom ? "इस attempt का result नहीं बना।\n" : "यह attempt submit नहीं हुआ।\n") + "Roll No: " + _start.Roll,
                    LiveUi.ModeName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            Close();
        }

        /// <summary>
        /// Runs the parts in a fixed order, skipping any whose content is null. LiveEsc.Aborted is
        /// checked after every part and break and returns at once. The report, progress and result
        /// screen are reached only when nothing was aborted.
        /// </summary>
        private void RunAllStages()
        {
            // अभ्यास — keyboard check caps at minCheck minutes
            if (_start.MinCheck > 0)
            {
                // The keyboard-check stage gets MinCheck minutes as seconds, so 5 minutes gives
                // 300.
                ShowStage(LiveStageForm.Mode.KeyboardCheck, _start.MinCheck * 60, "", null);
            }
            if (LiveEsc.Aborted) return;

            LiveReview review = null;           // review of the part that just ended
            TypingGrader.Rules custom = null;   // grading against a custom set's words
            // Only a custom test takes grading rules, max/pass marks and exam name from ExamRun; a
            // Live Test leaves these report fields at their defaults.
            if (IsCustom)
            {
                custom = ExamRun.Typing();
                _report.MaxHi = ExamRun.Max("typing_hi"); _report.PassHi = ExamRun.Pass("typing_hi");
                _report.MaxEn = ExamRun.Max("typing_en"); _report.PassEn = ExamRun.Pass("typing_en");
                _report.MaxWord = ExamRun.Max("word"); _report.PassWord = ExamRun.Pass("word");
                _report.MaxExcel = ExamRun.Max("excel"); _report.PassExcel = ExamRun.Pass("excel");
                _report.MaxPpt = ExamRun.Max("ppt"); _report.PassPpt = ExamRun.Pass("ppt");
                _report.ExamName = ExamRun.ExamName;
                _report.ExamCode = ProgressStore.ExamCode();
            }

            // ---- Hindi ---------------------------------------------------
            if (_start.Hi != null)
            {
                // The Ctrl guard is active only during typing and is stopped in finally even if
                // grading throws.
                try { CtrlGuard.StartTyping();
                LivePhase.Result hr = LivePhase.RunTyping(_start.Hi, _start.MinHi, hindi: true, custom);
                _marks.Hi = hr.Marks;
                _marks.WpmHi = hr.Wpm;
                _marks.AccHi = hr.Accuracy;
                review = hr.Review;
                _report.HasHindi = true;
                _report.Hindi = hr.Typing;
                _report.HindiTitle = hr.Title;
                } finally { CtrlGuard.Stop(); }
            }
            if (LiveEsc.Aborted) return;

            // break 1
            if (!IsCustom) Break("English Typing", review);
            else if (_start.Hi != null) BreakTo(1, review);
            // Cleared so a review is never shown again at a later break.
            review = null;
            if (LiveEsc.Aborted) return;

            // ---- English ---------------------------------------------------
            if (_start.En != null)
            {
                try { CtrlGuard.StartTyping();
                LivePhase.Result er = LivePhase.RunTyping(_start.En, _start.MinEn, hindi: false, custom);
                _marks.En = er.Marks;
                _marks.WpmEn = er.Wpm;
                _marks.AccEn = er.Accuracy;
                review = er.Review;
                _report.HasEnglish = true;
                _report.English = er.Typing;
                _report.EnglishTitle = er.Title;
                } finally { CtrlGuard.Stop(); }
            }
            if (LiveEsc.Aborted) return;

            // break 2
            if (!IsCustom) Break("MS Word Efficiency", review);
            else if (_start.En != null) BreakTo(2, review);
            review = null;
            if (LiveEsc.Aborted) return;

            // ---- Word ------------------------------------------------------
            if (_start.Word != null)
            {
                // Input lock covers the Word stage and is released in finally.
                try { InputLock.Start(true, true);
                LivePhase.Result wr;
                if (IsCustom)
                {
                    // A custom Word stage sets the marking scheme, picks the engine through
                    // KrutiWord.Enabled, limits the question set and passes the pass mark. The
                    // finally block resets the exam and sets KrutiWord.Enabled back to true.
                    ExamRun.UseScheme("word");   // the PC's own content -> the PC's own marks
                    KrutiWord.Enabled = ExamRun.WantKruti();  // dual-engine decision at start
                    wr = LivePhase.RunWord(ExamRun.Limited(_start.Word, "word"), _start.MinWord, _report.PassWord);
                }
                else
                {
                    wr = LivePhase.RunWord(_start.Word, _start.MinWord);
                }
                _marks.Word = wr.Marks;
                review = wr.Review;   // review shows before Excel (not submitted)
                _report.HasWord = true;
                _report.Word = wr.Eff;
                } finally { InputLock.Stop(); if (IsCustom) { ResultForm.ResetExam(); KrutiWord.Enabled = true; } }
            }
            if (LiveEsc.Aborted) return;

            // break 3
            if (!IsCustom) Break("MS Excel Efficiency", review);
            else if (_start.Word != null) BreakTo(3, review);
            review = null;
            if (LiveEsc.Aborted) return;

            // ---- Excel -----------------------------------------------------
            if (_start.Excel != null)
            {
                // Excel sets no review, so a break that follows it shows none.
                try { InputLock.Start(true, true);
                LivePhase.Result xr;
                if (IsCustom)
                {
                    // Uses the same custom path as Word: the Excel scheme and a limited question
                    // list.
                    ExamRun.UseScheme("excel");
                    xr = LivePhase.RunExcel(ExamRun.Limited(_start.Excel, "excel"), _start.MinExcel, _report.PassExcel);
                }
                else
                {
                    xr = LivePhase.RunExcel(_start.Excel, _start.MinExcel);
                }
                _marks.Excel = xr.Marks;
                _report.HasExcel = true;
                _report.Excel = xr.Eff;
                } finally { InputLock.Stop(); if (IsCustom) ResultForm.ResetExam(); }
            }
            if (LiveEsc.Aborted) return;

            // ---- PowerPoint (custom tests only) ---------------------------
            if (IsCustom && _start.Ppt != null)
            {
                // break 4 (only if Excel preceded)
                if (_start.Excel != null) BreakTo(4, null);
                if (LiveEsc.Aborted) return;

                try { InputLock.Start(true, true);
                ExamRun.UseScheme("ppt");
                LivePhase.Result pr = LivePhase.RunPpt(ExamRun.Limited(_start.Ppt, "ppt"), _start.MinPpt, _report.PassPpt);
                _marks.Ppt = pr.Marks;
                _report.HasPpt = true;
                _report.Ppt = pr.Eff;
                } finally { InputLock.Stop(); ResultForm.ResetExam(); }
            }
            if (LiveEsc.Aborted) return;

            // The Esc watcher stops before the result screen so Esc there no longer aborts; the
            // finally in BeginTest stops it again harmlessly.
            LiveEsc.Stop();
            _report.TestTitle = _test.Title ?? "";
            _report.Student = _student ?? "";
            _report.Roll = _start.Roll ?? "";
            _report.At = DateTime.Now;
            _report.Marks = _marks; 
            // This exercise is finished — count it in the student's own progress.
            try
            {
                string src = IsCustom ? "mytest" : "live";
                if (_report.Hindi != null) ProgressStore.RecordTyping(_report.Hindi, 0, _test.Title, src);
                if (_report.English != null) ProgressStore.RecordTyping(_report.English, 0, _test.Title, src);
                if (_report.Word != null && _start.Word != null)
                    ProgressStore.RecordOffice("word", 0, _test.Title, src,
                        IsCustom ? ExamRun.Limit(_start.Word.questions, "word") : _start.Word.questions,
                        _report.Word.Results, _report.Word.Details,
                        _report.Word.MarksFor ?? ResultForm.MarksFor);
                if (_report.Excel != null && _start.Excel != null)
                    ProgressStore.RecordOffice("excel", 0, _test.Title, src,
                        IsCustom ? ExamRun.Limit(_start.Excel.questions, "excel") : _start.Excel.questions,
                        _report.Excel.Results, _report.Excel.Details,
                        _report.Excel.MarksFor ?? ResultForm.MarksFor);
                if (_report.Ppt != null && _start.Ppt != null)
                    ProgressStore.RecordOffice("ppt", 0, _test.Title, src,
                        ExamRun.Limit(_start.Ppt.questions, "ppt"), _report.Ppt.Results, _report.Ppt.Details,
                        _report.Ppt.MarksFor);
            }
            catch { }
            _report.Custom = IsCustom;
            // The save result is passed to the result form so it can say whether the report was
            // kept on this PC.
            bool saved = LiveReportStore.Save(_test.Id, _start.AttemptId, _report);


            // The result dialog is modal and disposed when closed; BeginTest closes this form
            // afterwards.
            using (LiveResultForm res = new LiveResultForm(_test.Title, _test.Id, _start.AttemptId,
                _start.Roll, _student, _marks, _report))
            {
                res.ReportKeptOnPc = saved;
                res.ShowDialog();
            }
        }

        // Break before the first part present after part `from`
        // (1 Hindi, 2 English, 3 Word, 4 Excel, then PowerPoint).
        private void BreakTo(int from, LiveReview review)
        {
            string nextName = null;
            if (from < 1 && _start.Hi != null) nextName = "हिंदी Typing";
            else if (from < 2 && _start.En != null) nextName = "English Typing";
            else if (from < 3 && _start.Word != null) nextName = "MS Word Efficiency";
            else if (from < 4 && _start.Excel != null) nextName = "MS Excel Efficiency";
            else if (from < 5 && IsCustom && _start.Ppt != null) nextName = "MS PowerPoint";
            if (nextName != null) Break(nextName, review);
        }

        private void Break(string nextName, LiveReview review = null)
        {
            // A break time of zero or less skips the break entirely; otherwise minutes are turned
            // into seconds.
            if (_start.MinBreak <= 0) return;
            ShowStage(LiveStageForm.Mode.Break, _start.MinBreak * 60, nextName, review);
        }

        /// <summary>
        /// Shows one stage modally. Any exception is logged through DialogRescue and swallowed, so
        /// a failed stage lets the run move on to the next part.
        /// </summary>
        private void ShowStage(LiveStageForm.Mode mode, int seconds, string nextName, LiveReview review = null)
        {
            try
            {
                using (LiveStageForm sf = new LiveStageForm(mode, seconds, nextName, _start.Roll, _student, review))
                {
                    sf.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                try { DialogRescue.Log("live stage fail: " + ex.Message); } catch { }
            }
        }
    }
}
