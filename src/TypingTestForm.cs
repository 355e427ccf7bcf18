using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;

namespace ObdeLor.OfficeTrainer
{
    // Full typing test (follows ObdeLor "new test" pattern):
    // top titlebar + buttons, big countdown, test name, END TYPING TEST button,
    // typing box at bottom, current passage at top.
    internal sealed class TypingTestForm : Form
    {
        /// <summary>
        /// Returns the MCI error code; 0 means success, which LoadSound relies on.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mciSendString")]
        private static extern long mciSendString(string command, StringBuilder returnString, int returnLength, IntPtr hwndCallback);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessageInt(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        // English test face: Calibri by default, Courier New when Calibri is not
        // installed. The Calibri / Courier New header buttons let the student
        // switch, and the pick is remembered.
        internal const string EnglishFontCalibri = "Calibri";
        internal const string EnglishFontCourier = "Courier New";

        private static string _englishFont;      // resolved lazily
        internal static string EnglishFont
        {
            // Read from disk once, then cached. SaveEnglishFont updates the cache directly.
            get { if (_englishFont == null) _englishFont = LoadEnglishFont(); return _englishFont; }
        }

        private static string EnglishFontFile
        {
            get
            {
                // The folder is created on every access, so a read or write never fails for lack
                // of it.
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "typing-font.txt");
            }
        }

        private static bool CalibriOk()
        {
            try { return FontInstaller.Available(EnglishFontCalibri); } catch { return false; }
        }

        private static string LoadEnglishFont()
        {
            // Remember the student's last pick, and check that Calibri is really
            // installed instead of assuming it.
            string f = EnglishFontCalibri;
            try
            {
                if (File.Exists(EnglishFontFile))
                {
                    string saved = File.ReadAllText(EnglishFontFile).Trim();
                    // Only a saved "Courier New" changes the choice; any other content, or none,
                    // means Calibri.
                    if (saved.Equals(EnglishFontCourier, StringComparison.OrdinalIgnoreCase)) f = EnglishFontCourier;
                }
            }
            catch { }
            // A saved or default Calibri falls back to Courier New when it is not installed,
            // without changing the saved file.
            if (f == EnglishFontCalibri && !CalibriOk()) f = EnglishFontCourier;
            return f;
        }

        private static void SaveEnglishFont(string name)
        {
            _englishFont = name;
            // A failed write is ignored; the pick still holds for this run through _englishFont.
            try { File.WriteAllText(EnglishFontFile, name); } catch { }
        }

        // Legacy Hindi face: DevLys 010 first, then the Kruti Dev fonts; if none
        // is installed GDI substitutes (the font only changes how the glyphs
        // look, never which characters come out).
        private const string HindiFontWanted = "DevLys 010";
        private static string ResolveHindiFont()
        {
            // The first family that FontInstaller resolves to a non-empty name is used.
            string[] order = { HindiFontWanted, "Kruti Dev 010", "Kruti Dev" };
            foreach (string w in order)
            {
                string got = FontInstaller.ResolveFamily(w);
                if (!string.IsNullOrEmpty(got)) return got;
            }
            return HindiFontWanted;   // not installed — GDI substitutes, text still right
        }
        /// <summary>
        /// Resolved once per process; fonts installed while the app runs are not picked up.
        /// </summary>
        private static readonly string HindiFont = ResolveHindiFont();

        private static readonly Color HeaderBlue = Color.FromArgb(61, 96, 143);
        private static readonly Color TypeGreen = Color.FromArgb(205, 238, 154);
        private static readonly Color BoxBorder = Color.FromArgb(70, 70, 70);
        private static readonly Color PageBg = Color.FromArgb(240, 240, 240);

        private readonly string _passage;
        private readonly bool _hindi;
        /// <summary>
        /// With null, backspace is allowed and graded time is the real elapsed time.
        /// </summary>
        public TypingGrader.Rules Rules;    // the operators-only checks, or null
        private readonly string _title;
        private readonly int _minutes;

        // ---- LIVE MODE ---------------------------------------------------
        // An exercise now runs INSIDE the mock test, so this form must not
        // grade, show a result or persist anything itself — it just hands the
        // numbers back to TypingSuiteForm, which files them under the
        // exercise's own section and moves on to the next one. When LiveMode
        // is off (the old one-test-at-a-time path) nothing below changes.
        public bool LiveMode { get; set; }
        public double LiveMarks { get; set; }
        public double LiveWpm { get; set; }
        public double LiveAcc { get; set; }

        // What was actually on screen when the student finished — the mock
        // report form renders the passage + typed text from these, using the
        // same font and size the test itself used (a Calibri English passage
        // printed in the old 15pt Arial looks visibly different).
        public string LiveTyped { get; private set; }
        public string LivePassage { get; private set; }
        public string LivePassageFont { get; private set; }
        public float LivePassageSize { get; private set; }
        public string LiveTypedFont { get; private set; }
        public float LiveTypedSize { get; private set; }
        public TypingGrader.Report LiveReport { get; private set; }

        private TextBox _passageBox;
        private TextBox _typeBox;
        private Label _timeLabel;
        private Label _placeholder;
        private Panel _typeWrap;
        private Panel _head;
        private Panel _passWrap;
        private Button _soundBtn;
        private Button _settingsBtn;
        private Button _fontCalibriBtn;
        private Button _fontCourierBtn;   // only on the English test
        private Timer _timer;
        private float _fontSize;
        private int _secondsLeft;
        private readonly bool _passageIsUnicode;
        private int _lockLen;
        private int _keystrokes;
        private int _backspaces;
        private bool _submitted;
        private bool _closing;
        private DateTime _startedAt;
        private bool _timerStarted;
        private bool _soundOn;
        private bool _useGreenBox;
        private bool _wideLayout; const int SidePaddingNormal = 16; const int SidePaddingWide = 130;
        private readonly bool _unicodeInput;
        private static bool _unicodeFontMissing;

        private readonly System.Text.StringBuilder _raw = new System.Text.StringBuilder();
        /// <summary>
        /// Stays int.MinValue unless the caller sets it before Submit, and that value is what
        /// ScoreStore receives.
        /// </summary>
        public int ExerciseId = int.MinValue;   // set by Program.StartTyping — for the saved score
        public TypingTestForm(int minutes, string title, string passage, bool hindi) : this(minutes, title, passage, hindi, false) { }
        public TypingTestForm(int minutes, string title, string passage, bool hindi, bool unicodeInput)
        {
            _minutes = minutes;
            _title = title;
            // Unicode input mode: student yeh bhi type kar saktein Unicode me (not just Kruti).
            // Passage pehle Unicode me convert karo taki grader ek hi encoding compare kare — ab dono sides same.
            _unicodeInput = hindi && unicodeInput;
            // A null passage becomes empty, and surrounding whitespace is trimmed before any
            // script check.
            string p1 = (passage ?? "").Trim();
            // A legacy or mixed passage is converted so the passage and the student's Unicode
            // typing use the same encoding at grading. Mixed text goes through NormalizeToUnicode
            // and pure legacy text through ToUnicode.
            if (_unicodeInput && !KrutiUnicode.IsUnicodeHindi(p1))
            {
                p1 = KrutiUnicode.IsMixed(p1) ? KrutiUnicode.NormalizeToUnicode(p1) : KrutiUnicode.ToUnicode(p1);
                try { DialogRescue.Log("unicode typing: passage DevLys se Unicode bana diya"); } catch { }
            }
            // Mixed (Kruti + Unicode) passage: pehle normalize karo — warna DevLys font me
            // Unicode letters ek-dusre pe chadh jaate hain.
            if (hindi && KrutiUnicode.IsMixed(p1))
            {
                p1 = KrutiUnicode.NormalizeToUnicode(p1);
                try { DialogRescue.Log("passage mila-jula tha -> poora Unicode bana diya"); } catch { }
            }
            _passage = p1;
            _hindi = hindi;
            // This flag decides the passage font and which missing-font warning is shown.
            _passageIsUnicode = hindi && KrutiUnicode.IsUnicodeHindi(_passage);
            if (hindi) // log karo ki passage me kaunsa script hai
            {
                try
                {
                    int dev = 0, lat = 0, upr = 0, num = 0;
                    foreach (char c in _passage)
                    {
                        // These counts feed the log only. 0x0900–0x097F is the Devanagari block.
                        if (c >= 0x0900 && c <= 0x097F) dev++;
                        else if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) lat++;
                        else if (c >= 0xA0 && c <= 0xFF) upr++;   // high Latin-1 = Kruti Dev codes
                        else if (c >= '0' && c <= '9') num++;
                    }
                    // first 90 chars ka actual text bhi — taaki pata chale kaunsa script tha
                    string head = _passage.Length > 90 ? _passage.Substring(0, 90) : _passage;
                    DialogRescue.Log("PASSAGE: len=" + _passage.Length + " devanagari=" + dev + " ascii=" + lat + " high-latin=" + upr + " digits=" + num);
                    DialogRescue.Log("PASSAGE head: " + head);
                    DialogRescue.Log("PASSAGE font: " + (_passageIsUnicode ? "UNICODE -> " + UnicodeHindiFont() : "LEGACY -> " + HindiFont));
                }
                catch { }
            }
            // For example, a 10-minute test starts at 600 seconds.
            _secondsLeft = minutes * 60;
            _fontSize = hindi ? 18f : 15f;   // Hindi passage zyada bada (18)

            Text = "ObdeLor — " + title;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            MinimumSize = new Size(1000, 640);
            this.BackColor = PageBg;
            try { this.Icon = new Icon("app.ico"); } catch { }
            BuildUi();
            Shown += delegate
            {
                // _unicodeFontMissing is already current here, because BuildUi called
                // UnicodeHindiFont while building the fonts.
                if (_hindi && _passageIsUnicode && _unicodeFontMissing)
                {
                    MessageBox.Show(this,
                        "हिंदी दिखाने वाला font (Mangal) इस कंप्यूटर में नहीं मिला।\n\n" +
                        "इस वजह से passage के अक्षर टूटे हुए दिख सकते हैं।\n\n" +
                        "हल: Control Panel → Fonts में \"Mangal\" font install करें,\n" +
                        "या Windows Update चलाकर Indic language support लगाएँ।\n\n" +
                        "मदद चाहिए तो: support@helpdesk.example",
                        "हिंदी font नहीं मिला", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                if (_hindi && !_passageIsUnicode && !FontInstaller.Available(HindiFont))
                {
                    MessageBox.Show(this,
                        "हिंदी passage दिखाने वाला font (DevLys 010) नहीं मिला।\n\n" +
                        "यह font software के साथ ही आना चाहिए। कृपया software को\n" +
                        "दोबारा install करें — इससे font अपने आप आ जाएगा।\n\n" +
                        "फिर भी न चले तो अपने कंप्यूटर में DevLys 010 या Kruti Dev 010\n" +
                        "font install कर लें, या हमें लिखें: support@helpdesk.example\n\n" +
                        "तब तक passage सही नहीं दिखेगा — English test चला सकते हैं।",
                        "Font missing", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // Fonts and layout are applied again once the maximised window is shown and its
                // handles exist. The scroll calls and the height ratio depend on both.
                ApplyPassageFont();
                LayoutBody();
                ApplyTypingBoxColor();
                ApplySidePadding();
                _typeBox.Focus();
                // Started on show and stopped in FormClosing, so the guard never outlives the
                // window.
                CtrlGuard.StartTyping();   // band Ctrl/Alt key OS-level par bhi drop karna shuru
                // The countdown starts when the window appears, not on the first key; the call
                // from KeyPress then does nothing.
                StartTimerNow();
            };
            Resize += delegate { LayoutBody(); KeepCaretAtEnd(); };
            FormClosing += delegate
            {
                // Set first, so timer ticks and sound notifications arriving during close stop
                // acting.
                _closing = true;
                try { CtrlGuard.Stop(); } catch { }
                try { if (_timer != null) { _timer.Stop(); _timer.Dispose(); _timer = null; } } catch { }
                // Close background music even if the student ends/exits while it is open.
                try { mciSendString("close typingSound", null, 0, IntPtr.Zero); } catch { }
            };
        }

        private Font ContentFont()
        {
            // Unicode Hindi mode me typing box ka font bhi Unicode — warna karak (_ ljls) dikhta hai
            if (_hindi && _unicodeInput) return new Font(UnicodeHindiFont(), _fontSize * 0.85f);
            return _hindi ? new Font(HindiFont, _fontSize) : new Font(EnglishFont, _fontSize);
        }

        private void ApplyPassageFont()
        {
            try
            {
                if (_passageBox == null || _passageBox.IsDisposed) return;

                // font badalne par passage ka scroll position bana rahe
                int firstVisibleLine = GetFirstVisibleLine();

                _passageBox.SuspendLayout();
                _passageBox.Font = PassageFont();
                _passageBox.Text = _passage;
                _passageBox.ResumeLayout();

                ScrollToLine(firstVisibleLine);
            }
            catch { }
        }

        private int GetFirstVisibleLine()
        {
            try
            {
                // Before the handle exists this returns 0, and ScrollToLine then does nothing.
                if (_passageBox == null || !_passageBox.IsHandleCreated) return 0;
                return SendMessageInt(_passageBox.Handle, EM_GETFIRSTVISIBLELINE, IntPtr.Zero, IntPtr.Zero);
            }
            catch { return 0; }
        }

        private void ScrollToLine(int line)
        {
            try
            {
                if (line <= 0 || _passageBox == null || !_passageBox.IsHandleCreated) return;
                // EM_LINESCROLL scrolls by a relative count. Because the box is back at the top
                // after the text reset, scrolling by the old first line returns to it.
                SendMessageInt(_passageBox.Handle, EM_LINESCROLL, IntPtr.Zero, new IntPtr(line));
            }
            catch { }
        }

        private Font PassageFont()
        {
            if (!_hindi) return new Font(EnglishFont, _fontSize);
            if (!_passageIsUnicode) return new Font(HindiFont, _fontSize);
            // Unicode passage — DevLys font nahi dikhta Unicode bytes pe (kharab).
            return new Font(UnicodeHindiFont(), _fontSize * 0.85f);
        }

        // Returns the first best-matching Unicode Hindi font available on this PC/Desktop.
        private static string UnicodeHindiFont()
        {
            // The first installed name in this order wins.
            string[] candidates = { "Mangal", "Nirmala UI", "Aparajita", "Kokila", "Utsaah", "Sanskrit Text" };
            try
            {
                using (var col = new System.Drawing.Text.InstalledFontCollection())
                {
                    foreach (var name in candidates)
                    {
                        foreach (var f in col.Families)
                        {
                            if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                            {
                                // The flag is set on every call, so it always reflects the most
                                // recent lookup.
                                _unicodeFontMissing = false;
                                return name;
                            }
                        }
                    }
                }
            }
            catch { }
            _unicodeFontMissing = true;
            try { DialogRescue.Log("UNICODE HINDI FONT NAHI MILA — Mangal install karna hoga"); } catch { }
            // When no candidate is installed, "Mangal" is still returned and GDI substitutes; the
            // flag triggers the warning on show.
            return "Mangal";
        }

        private const int EM_GETFIRSTVISIBLELINE = 0x00CE; // 206
        private const int EM_LINESCROLL = 0x00B6; // 182

        private void BuildUi()
        {
            // ---- top titlebar ----
            _head = new Panel { Dock = DockStyle.Top, Height = 112, BackColor = HeaderBlue };
            Label title = new Label
            {
                Text = _hindi ? "हिंदी टाइपिंग" : "English Typing",
                ForeColor = Color.White,
                Font = new Font("Georgia", 16f, FontStyle.Bold),
                AutoSize = true,
                BackColor = Color.Transparent,
                Location = new Point(22, 16)
            };
            Button aPlus = HeaderButton("A+");
            aPlus.Click += delegate { ChangeFont(1.5f); };
            Button aMinus = HeaderButton("A-");
            aMinus.Click += delegate { ChangeFont(-1.5f); };
            _soundBtn = HeaderButton("🔇");
            _soundBtn.Click += delegate
            {
                _soundOn = !_soundOn;
                _soundBtn.Text = _soundOn ? "🔊" : "🔇";
                if (_soundOn) StartSoundLoop(); else StopSoundLoop();
                // Make sure typing never gets stuck after clicking a header button.
                try { if (_typeBox != null) _typeBox.Focus(); } catch { }
            };
            _settingsBtn = HeaderButton("⚙");
            _settingsBtn.Click += delegate { ShowSettingsMenu(_settingsBtn); };

            // Font toggle — visible on the ENGLISH test only (Hindi tests keep the
            // Kruti/Mangal pair). See EnglishFontCourier.
            if (!_hindi)
            {
                _fontCalibriBtn = HeaderButton(EnglishFontCalibri);
                _fontCourierBtn = HeaderButton(EnglishFontCourier);
                // Render each in its own face so the student sees what they pick.
                try { _fontCalibriBtn.Font = new Font(CalibriOk() ? EnglishFontCalibri : "Segoe UI", 11f, FontStyle.Bold); } catch { }
                try { _fontCourierBtn.Font = new Font(EnglishFontCourier, 10.5f, FontStyle.Bold); } catch { }
                // Width must follow the font — "Courier New" is much wider than the
                // short "A+" text the header buttons are sized for.
                foreach (Button b in new[] { _fontCalibriBtn, _fontCourierBtn })
                {
                    Size ts = TextRenderer.MeasureText(b.Text, b.Font);
                    // Width is text plus 26 px, for example 94 → 120. Height never drops below the
                    // button's existing height.
                    b.Size = new Size(ts.Width + 26, Math.Max(b.Height, ts.Height + 16));
                }
                _fontCalibriBtn.Click += delegate { SetEnglishFont(EnglishFontCalibri); };
                _fontCourierBtn.Click += delegate { SetEnglishFont(EnglishFontCourier); };
                MarkFontButtons();
            }

            Label testName = new Label
            {
                Text = _title,
                ForeColor = Color.FromArgb(255, 235, 130),
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                AutoSize = true,
                BackColor = Color.Transparent
            };
            _timeLabel = new Label
            {
                Text = "Time Left " + TimeText(),
                ForeColor = Color.White,
                Font = new Font("Times New Roman", 24f, FontStyle.Bold),
                AutoSize = true,
                BackColor = Color.Transparent
            };
            // Each of these size or handle changes repositions the header, so the countdown text
            // growing never overlaps the row.
            _head.Resize += delegate { LayoutHeader(title, aPlus, aMinus, testName); };
            _head.HandleCreated += delegate { LayoutHeader(title, aPlus, aMinus, testName); };
            _timeLabel.SizeChanged += delegate { LayoutHeader(title, aPlus, aMinus, testName); };
            title.SizeChanged += delegate { LayoutHeader(title, aPlus, aMinus, testName); };
            _head.Controls.AddRange(new Control[] { title, aPlus, aMinus, _soundBtn, _settingsBtn, testName, _timeLabel });
            if (_fontCalibriBtn != null) _head.Controls.AddRange(new Control[] { _fontCalibriBtn, _fontCourierBtn });

            // ---- bottom: END TYPING TEST ----
            Panel btnBar = new Panel { Dock = DockStyle.Bottom, Height = 92, BackColor = PageBg };
            Button endBtn = new Button
            {
                Text = "END TYPING TEST",
                Size = new Size(330, 56),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(224, 224, 224),
                ForeColor = Color.Black,
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            endBtn.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
            endBtn.FlatAppearance.BorderSize = 1;
            endBtn.Click += delegate { Submit(false); };
            // Mock test midway: student button se submit nahi karega
            Shown += delegate { if (LiveMode) endBtn.Visible = false; };
            btnBar.Resize += delegate { endBtn.Location = new Point((btnBar.Width - endBtn.Width) / 2, SidePaddingNormal); };
            btnBar.Controls.Add(endBtn);

            // ---- typing box (bottom) ----
            _typeWrap = new Panel { Dock = DockStyle.Bottom, Height = 240, BackColor = PageBg, Padding = new Padding(SidePaddingNormal, 4, SidePaddingNormal, 4) };
            Panel typeInner = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(10, 8, 10, 8) };
            typeInner.Paint += delegate(object s, PaintEventArgs e)
            {
                using (Pen p = new Pen(BoxBorder, 2f))
                    e.Graphics.DrawRectangle(p, 1, 1, typeInner.Width - 3, typeInner.Height - 3);
            };
            typeInner.Resize += delegate { typeInner.Invalidate(); };
            _typeBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                WordWrap = true,
                ScrollBars = ScrollBars.Vertical,
                BorderStyle = BorderStyle.None,
                Font = ContentFont(),
                BackColor = Color.White,
                ShortcutsEnabled = false,
                AcceptsTab = false,
                // No right-click context menu — disables editing prompts / Ctrl+Z style undo
                ContextMenu = new ContextMenu()
            };
            _typeBox.KeyDown += TypeBox_KeyDown;
            _typeBox.KeyPress += TypeBox_KeyPress;
            // Deferred until after the TextBox has handled the click, which would otherwise leave
            // the caret where the mouse put it.
            _typeBox.MouseDown += delegate { BeginInvoke(new Action(KeepCaretAtEnd)); };
            _typeBox.MouseUp += delegate { BeginInvoke(new Action(KeepCaretAtEnd)); };
            _typeBox.SizeChanged += delegate { KeepCaretAtEnd(); };
            _placeholder = new Label
            {
                Text = _hindi ? "यहाँ टाइप करें..." : "Start typing here...",
                AutoSize = true,
                BackColor = Color.White,
                ForeColor = Color.FromArgb(140, 140, 140),
                Font = ContentFont(),
                Location = new Point(2, 1)
            };
            _placeholder.Click += delegate { _typeBox.Focus(); };
            typeInner.Controls.Add(_placeholder);
            typeInner.Controls.Add(_typeBox);
            // Drawn over the TextBox; it is visible only while _raw is empty.
            _placeholder.BringToFront();
            _typeWrap.Controls.Add(typeInner);

            // ---- current passage (top) ----
            _passWrap = new Panel { Dock = DockStyle.Fill, BackColor = PageBg, Padding = new Padding(SidePaddingNormal, 12, SidePaddingNormal, 4) };
            Panel passInner = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(12, 10, 10, 10) };
            passInner.Paint += delegate(object s, PaintEventArgs e)
            {
                using (Pen p = new Pen(BoxBorder, 2f))
                    e.Graphics.DrawRectangle(p, 1, 1, passInner.Width - 3, passInner.Height - 3);
            };
            passInner.Resize += delegate { passInner.Invalidate(); };
     _passageBox = new TextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                BorderStyle = BorderStyle.None,
                BackColor = Color.White,
                ForeColor = Color.Black,
                Multiline = true,
                WordWrap = true,
                ScrollBars = ScrollBars.Vertical,
                TabStop = false,
                ShortcutsEnabled = false
            };
            _passageBox.Font = PassageFont();
            _passageBox.Text = _passage;
            // The passage box can never hold focus; it passes focus straight to the typing box.
            _passageBox.GotFocus += delegate 
            { 
                if (_typeBox != null) _typeBox.Focus(); 
            };
            passInner.Controls.Add(_passageBox);
            _passWrap.Controls.Add(passInner);

            Controls.Add(_passWrap);
            Controls.Add(_typeWrap);
            Controls.Add(btnBar);
            Controls.Add(_head);

            // One tick takes exactly one second off _secondsLeft.
            _timer = new Timer { Interval = 1000 };
            _timer.Tick += delegate
            {
                // A tick can still arrive while the form is closing or disposed; the timer is
                // stopped and the tick ignored.
                if (_closing || IsDisposed || Disposing)
                {
                    try { _timer.Stop(); } catch { }
                    return;
                }
                try
                {
                    _secondsLeft--;
                    _timeLabel.Text = "Time Left " + TimeText();
                    // The countdown turns pale red for the last 30 seconds and stays that colour.
                    if (_secondsLeft <= 30) _timeLabel.ForeColor = Color.FromArgb(255, 190, 190);
                    // Reaching zero submits without the confirmation prompt.
                    if (_secondsLeft <= 0) Submit(true);
                }
                catch { }
            };
        }

        // Header: title on top, button row under it, test name in the middle,
        // countdown on the right.
        private void LayoutHeader(Label title, Button aPlus, Button aMinus, Label testName)
        {
            title.Location = new Point(22, 14);
            int rowTop = title.Bottom + 8;
            aPlus.Location = new Point(22, rowTop);
            aMinus.Location = new Point(aPlus.Right + 8, rowTop);
            _soundBtn.Location = new Point(aMinus.Right + 8, rowTop);
            _settingsBtn.Location = new Point(_soundBtn.Right + 8, rowTop);
            int rowRight = _settingsBtn.Right;
            if (_fontCalibriBtn != null)
            {
                _fontCalibriBtn.Location = new Point(_settingsBtn.Right + 18, rowTop);
                _fontCourierBtn.Location = new Point(_fontCalibriBtn.Right + 8, rowTop);
                rowRight = _fontCourierBtn.Right;
            }
            // The header grows to fit the button row but never shrinks here.
            int needed = aPlus.Bottom + 14;
            if (_head.Height < needed) _head.Height = needed;
            // The countdown sits 24 px from the right edge, but never left of x = 400.
            _timeLabel.Location = new Point(Math.Max(_head.Width - _timeLabel.Width - 24, 400),
                                            Math.Max(8, (_head.Height - _timeLabel.Height) / 2));
            // The test name is centred, yet always at least 40 px right of the button row.
            testName.Location = new Point(Math.Max(rowRight + 40, (_head.Width - testName.Width) / 2),
                                          Math.Max(8, (_head.Height - testName.Height) / 2));
            // With the font buttons the name may run into the countdown — move it up beside the title.
            if (_fontCalibriBtn != null && testName.Right > _timeLabel.Left - 12)
                testName.Location = new Point(Math.Max(title.Right + 40, (_head.Width - testName.Width) / 2), title.Top + 2);
        }

        // Settings popup (typing box color + layout width).
        private void ShowSettingsMenu(Control anchor)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem colorSub = new ToolStripMenuItem("Typing Box Color");
            ToolStripMenuItem normal = new ToolStripMenuItem("Normal (White)") { Checked = !_useGreenBox };
            ToolStripMenuItem green = new ToolStripMenuItem("Light Green") { Checked = _useGreenBox };
            normal.Click += delegate { _useGreenBox = false; ApplyTypingBoxColor(); };
            green.Click += delegate { _useGreenBox = true; ApplyTypingBoxColor(); };
            colorSub.DropDownItems.Add(normal);
            colorSub.DropDownItems.Add(green);
            menu.Items.Add(colorSub);

            ToolStripMenuItem layoutItem = new ToolStripMenuItem("Layout Change") { Checked = _wideLayout };
            layoutItem.Click += delegate
            {
                _wideLayout = !_wideLayout;
                layoutItem.Checked = _wideLayout;
                ApplySidePadding();
            };
            menu.Items.Add(layoutItem);
            menu.Show(anchor, new Point(0, anchor.Height + 2));
        }

        // Dono boxes (passage upar + typing neeche) ke left/right side padding apply karta hai
        // — normal 16px, Layout Change ON 130px (thodi chhoti box).
        private void ApplySidePadding()
        {
            try
            {
                // 16 px per side normally and 130 px in the narrow layout.
                int side = _wideLayout ? SidePaddingWide : SidePaddingNormal;
                if (_passWrap != null) _passWrap.Padding = new Padding(side, 12, side, 4);
                if (_typeWrap != null) _typeWrap.Padding = new Padding(side, 4, side, 4);
                LayoutBody();          // height ka 28% ratio fir se lagao
            }
            catch { }
        }

        // Typing box (inner bordered panel + the editable TextBox) ka
        // background toggle karta hai normal white ⇄ hare (manually badla hua).
        private void ApplyTypingBoxColor()
        {
            try
            {
                Color c = _useGreenBox ? TypeGreen : Color.White;
                _typeBox.BackColor = c;
                _placeholder.BackColor = c;
                // typeInner is the only child of _typeWrap, so index 0 is the bordered panel.
                if (_typeWrap.Controls.Count > 0 && _typeWrap.Controls[0] is Panel inner)
                    inner.BackColor = c;
            }
            catch { }
        }

        private string TimeText()
        {
            int s = Math.Max(0, _secondsLeft);
            // 3725 seconds shows as 01:02:05. Negative values show as 00:00:00.
            return string.Format("{0:00}:{1:00}:{2:00}", s / 3600, (s % 3600) / 60, s % 60);
        }

        private static Button HeaderButton(string text)
        {
            Font f = new Font("Segoe UI", 10.5f, FontStyle.Bold);
            Size textSize = TextRenderer.MeasureText(text, f);
            return new Button
            {
                Text = text,
                AutoSize = false,
                Size = new Size(Math.Max(46, textSize.Width + 26), textSize.Height + 16),
                MinimumSize = new Size(46, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                ForeColor = Color.Black,
                Font = f,
                TextAlign = ContentAlignment.MiddleCenter,
                Padding = new Padding(0),
                Cursor = Cursors.Hand,
                TabStop = false,
                UseCompatibleTextRendering = false,
                FlatAppearance = { BorderColor = Color.FromArgb(150, 150, 150), BorderSize = 1 }
            };
        }

        private void LayoutBody()
        {
            try
            {
                // Skipped when the client area is under 300 px tall, for example while minimised.
                if (_typeWrap == null || ClientSize.Height < 300) return;
                // The typing box takes 28% of the height with a floor of 150 px; a 900 px client
                // gives 252.
                _typeWrap.Height = Math.Max(150, (int)(ClientSize.Height * 0.28));
            }
            catch { }
        }

        // Choose the English-test face (Calibri ⇄ Courier New). Persisted, and
        // the passage + typing box redraw immediately.
        private void SetEnglishFont(string name)
        {
            if (_hindi) return;
            // A Calibri pick on a PC without Calibri stores Courier New instead.
            if (name == EnglishFontCalibri && !CalibriOk())
            {
                MessageBox.Show(this, "इस कंप्यूटर में Calibri font नहीं मिला, इसलिए Courier New ही रहेगा।",
                                "Font", MessageBoxButtons.OK, MessageBoxIcon.Information);
                name = EnglishFontCourier;
            }
            SaveEnglishFont(name);
            MarkFontButtons();
            // A zero step re-applies the fonts at the current size.
            ChangeFont(0f);
        }

        // Highlight whichever font is in use, so the student can tell at a glance.
        private void MarkFontButtons()
        {
            if (_fontCalibriBtn == null) return;
            bool calibri = EnglishFont == EnglishFontCalibri;
            Color on = Color.FromArgb(255, 235, 130), off = Color.White;
            _fontCalibriBtn.BackColor = calibri ? on : off;
            _fontCourierBtn.BackColor = calibri ? off : on;
            _fontCalibriBtn.FlatAppearance.BorderColor = calibri ? Color.FromArgb(200, 150, 0) : Color.FromArgb(150, 150, 150);
            _fontCourierBtn.FlatAppearance.BorderColor = calibri ? Color.FromArgb(150, 150, 150) : Color.FromArgb(200, 150, 0);
        }

        private void ChangeFont(float delta)
        {
            // Size stays within 10–34 pt in steps of 1.5. Hindi starts at 18, so eleven A+ presses
            // reach 34.5 and are held at 34.
            _fontSize = Math.Max(10f, Math.Min(34f, _fontSize + delta));
            try
            {
                ApplyPassageFont();
                _typeBox.Font = ContentFont();
                _placeholder.Font = ContentFont();
                _typeBox.Focus();
                KeepCaretAtEnd();
            }
            catch { }
        }

        // Font badalne ya resize ke baad bhi typing cursor hamesha text ke end par
        // aur visible rahe.
        private void KeepCaretAtEnd()
        {
            try
            {
                if (_typeBox == null || _typeBox.IsDisposed) return;
                // The selection is cleared and the caret moved to the end, so nothing typed can
                // land mid-text.
                _typeBox.SelectionLength = 0;
                _typeBox.SelectionStart = _typeBox.TextLength;
                try { _typeBox.ScrollToCaret(); } catch { }

                // Native scroll to bottom (SB_BOTTOM = 7)
                try
                {
                    // WM_VSCROLL with SB_BOTTOM keeps the last line in view where ScrollToCaret
                    // alone may not.
                    if (_typeBox.IsHandleCreated)
                        ScrollNative.SendMessage(_typeBox.Handle, ScrollNative.WM_VSCROLL, new IntPtr(ScrollNative.SB_BOTTOM), IntPtr.Zero);
                }
                catch { }
            }
            catch { }
        }

        // ---- sound (typing click) -------------------------------------
        private bool _soundLoaded;
        private const int MM_MCINOTIFY = 0x03B9;
        private const int MCI_NOTIFY_SUCCESSFUL = 1;

        // The wav is played with "notify"; each successful end sends MM_MCINOTIFY
        // and WndProc starts it again from the beginning, so it loops while the
        // sound is switched on.
        private bool LoadSound()
        {
            // The device is opened once under the alias typingSound and reused for every play.
            if (_soundLoaded) return true;
            try
            {
                string base1 = System.IO.Path.Combine(Application.StartupPath, "sound.wav");
                string base2 = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound.wav");
                string base3 = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "sound.wav");
                string[] tries = { base1, base2, base3, "sound.wav" };
                string found = null;
                foreach (string t in tries) { if (System.IO.File.Exists(t)) { found = t; break; } }
                if (found == null) return false;

                // Any earlier alias is closed first, so the open below cannot fail on a duplicate
                // alias.
                mciSendString("close typingSound", null, 0, IntPtr.Zero);
                long r = mciSendString($"open \"{found}\" type waveaudio alias typingSound", null, 0, IntPtr.Zero);
                // If the waveaudio device refuses the file, the mpegvideo device is tried next.
                if (r != 0) r = mciSendString($"open \"{found}\" type mpegvideo alias typingSound", null, 0, IntPtr.Zero);
                _soundLoaded = (r == 0);
                return _soundLoaded;
            }
            catch { return false; }
        }

        private void StartSoundLoop()
        {
            try
            {
                if (!LoadSound()) return;
                mciSendString("seek typingSound to start", null, 0, IntPtr.Zero);
                // The form handle receives the MM_MCINOTIFY message that WndProc uses to loop.
                mciSendString("play typingSound notify", null, 0, this.Handle);
            }
            catch { }
        }

        private void StopSoundLoop()
        {
            try
            {
                mciSendString("stop typingSound", null, 0, IntPtr.Zero);
                mciSendString("seek typingSound to start", null, 0, IntPtr.Zero);
            }
            catch { }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == MM_MCINOTIFY)
            {
                // Only a play that ends normally restarts. Stop and close end the loop because
                // their notifications are not successful ones.
                if (_soundOn && !_closing && m.WParam.ToInt32() == MCI_NOTIFY_SUCCESSFUL)
                {
                    try
                    {
                        mciSendString("seek typingSound to start", null, 0, IntPtr.Zero);
                        mciSendString("play typingSound notify", null, 0, this.Handle);
                    }
                    catch { }
                }
            }
            base.WndProc(ref m);
        }

        private void RefreshTypedText()
        {
            try
            {
                string target = _raw.ToString();
                string current = _typeBox.Text;

                if (target != current)
                {
                    // When the new text only extends the old, just the tail is appended, so the
                    // box is not fully replaced on each key. A full replace happens only after a
                    // backspace.
                    if (target.Length > current.Length && target.StartsWith(current, StringComparison.Ordinal))
                    {
                        _typeBox.AppendText(target.Substring(current.Length));
                    }
                    else
                    {
                        _typeBox.Text = target;
                    }
                }

                KeepCaretAtEnd();          // cursor always at the end after append

                _placeholder.Visible = _raw.Length == 0;
                UpdatePassageHighlight(false);
            }
            catch { }
        }

        private void UpdatePassageHighlight(bool force = false)
        {
        }

        // ---- input rules: correct typing only, no editing --------------
        private void TypeBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Caret movement, Delete and the clipboard and undo shortcuts are all swallowed, so
            // the only edit left is backspace within the current word.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up
                || e.KeyCode == Keys.Down || e.KeyCode == Keys.Home || e.KeyCode == Keys.End
                || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.Delete
                || (e.Control && (e.KeyCode == Keys.V || e.KeyCode == Keys.Z || e.KeyCode == Keys.A
                                  || e.KeyCode == Keys.X || e.KeyCode == Keys.C || e.KeyCode == Keys.Y)))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                KeepCaretAtEnd();          // mouse click / anything moved cursor — pull it back
                return;
            }
            if (e.KeyCode == Keys.Back)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // When the rules forbid backspace, the key is swallowed and not counted at all.
                if (Rules != null && !Rules.Backspace) return;
                // The press is counted even when nothing is erased because the current word is
                // already empty.
                _backspaces++;
                // Erasing stops at _lockLen. With "ab " typed and the lock at 3, extra presses
                // leave "ab " as it is.
                if (_raw.Length > _lockLen)
                {
                    _raw.Length = _raw.Length - 1;
                    RefreshTypedText();
                }
            }
        }

        // Starts the countdown once — when the form is shown; later calls from
        // the key handler do nothing.
        private void StartTimerNow()
        {
            if (_timerStarted || _submitted || _closing) return;
            _timerStarted = true;
            // Elapsed time in Submit is measured from this moment.
            _startedAt = DateTime.Now;
            try { _timer.Start(); } catch { }
        }

        private void TypeBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key is swallowed here, so the TextBox never edits itself. Text reaches it only
            // through _raw and RefreshTypedText, which keeps the box a mirror of _raw.
            e.Handled = true;     // our only way to insert is one correct char
            if (e.KeyChar == '\r' || e.KeyChar == '\n') return;
            StartTimerNow();
            if (e.KeyChar == ' ')
            {
                string cur = _raw.ToString();
                // A space is refused at the very start and straight after another space, so words
                // are always separated by exactly one space.
                if (cur.Length == 0 || cur.EndsWith(" ")) return;   // no leading/double space
                _raw.Append(' ');
                _keystrokes++;
                // The lock moves to just past the new space. Backspace can then only erase inside
                // the word being typed, never a finished word.
                _lockLen = _raw.Length;   // word complete — can't erase past the space
                RefreshTypedText();
                return;
            }
            // Control characters, such as those produced by Ctrl combinations, are dropped without
            // counting as keystrokes.
            if (char.IsControl(e.KeyChar)) return;
            // Any printable character is accepted, right or wrong. Mistakes are only found later
            // by TypingGrader.Grade.
            _raw.Append(e.KeyChar);       // anything goes — wrong letters count as mistakes at grading
            _keystrokes++;
            RefreshTypedText();
        }

        // byTimer=false : student manually stops the test (asks for confirmation).
        // byTimer=true  : the timer reached zero.
        private void Submit(bool byTimer)
        {
            // Guards against double submission and against submitting during or after close.
            if (_submitted || _closing || IsDisposed) return;
            // In LiveMode the test is driven by the mock timer, no confirmation,
            // no own window — the suite moves straight on to the next exercise.
            if (!byTimer && !LiveMode)
            {
                DialogResult rs = MessageBox.Show(this,
                    "क्या आप test समाप्त करना चाहते हैं?\nइसके बाद दोबारा type नहीं कर पाएँगे।", "End Typing Test",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (rs != DialogResult.Yes) return;
                // The timer may have submitted while the box was open.
                if (_submitted || _closing || IsDisposed) return;
            }
            // The flag is set before grading, so a later timer tick or a second click returns at
            // the guard above instead of grading twice.
            _submitted = true;
            try { if (_timer != null) _timer.Stop(); } catch { }

            // Time taken: from the moment the countdown started (see StartTimerNow),
            // at least one second so accuracy-only tasks never divide by zero.
            double seconds = _timerStarted ? Math.Max(1, Math.Min(_minutes * 60, (DateTime.Now - _startedAt).TotalSeconds)) : 1d;
            // With a firm-time rule the full allotted time is used however early the test ends,
            // for example 600 for a 10-minute test.
            if (Rules != null && Rules.TimeAllotted) seconds = Math.Max(1, _minutes * 60);   // firm time task
            TypingGrader.Report report = TypingGrader.Grade(_passage, _raw.ToString(), _hindi, seconds,
                                                            _keystrokes, _backspaces, Rules);

            // -- MOCK MODE: hand the numbers back, let the suite continue -----
            if (LiveMode)
            {
                LiveMarks = report.Marks;
                LiveWpm = report.NetWpm;
                LiveAcc = report.Accuracy;
                LiveReport = report;
                try
                {
                    // Capture exactly what was on screen + the real fonts/sizes
                    // used, for the print — captured BEFORE anything is disposed.
                    LiveTyped = _raw.ToString();
                    LivePassage = _passage;
                    // Only the name and size are kept; the temporary Font is disposed at the end
                    // of the using block.
                    using (Font pf = PassageFont()) { LivePassageFont = pf.Name; LivePassageSize = pf.Size; }
                    using (Font cf = ContentFont()) { LiveTypedFont = cf.Name; LiveTypedSize = cf.Size; }
                }
                catch { }
                // In live mode nothing is recorded in ScoreStore and no result window opens; the
                // caller reads the Live properties after the form closes.
                try { if (!IsDisposed) Close(); } catch { }
                return;
            }

            LiveReport = report;                 // kept for the form's own reporting
            try
            {
                ScoreStore.Record(ExerciseId, report.Marks, report.MaxMarks);   // score has to survive the window
                // The result dialog is modal, so the form closes only after the student dismisses
                // it.
                using (TypingResultForm result = new TypingResultForm(_title, report))
                    result.ShowDialog(this);
            }
            catch { }
            try { if (!IsDisposed) Close(); } catch { }
        }

        /// <summary>
        /// A separate declaration with an IntPtr result, used only for the scroll-to-bottom
        /// message.
        /// </summary>
        private static class ScrollNative
        {
            public const int WM_VSCROLL = 0x0115;
            public const int SB_BOTTOM = 7;

            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        }
    }
}
