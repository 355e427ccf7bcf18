using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Mock typing test. The student types the passage inside the bottom box.
    // Time runs down automatically and the test submits itself at zero.
    internal sealed class TypingTestForm : Form
    {
        // The DevLys 010 typeface. Prefer the registered font family name (what
        // .NET must use); fall back to the common English names.
        private const string HindiFontWanted = "DevLys 010";

        private static string ResolveHindiFont()
        {
            string[] candidates = { HindiFontWanted, "Kruti Dev 010", "Kruti Dev" };
            foreach (var c in candidates)
            {
                string fam = FontInstaller.ResolveFamily(c);
                // The first candidate that resolves to an installed family wins. If none resolves,
                // the wanted name is used and FontInstaller.Available later decides whether to
                // warn.
                if (!string.IsNullOrEmpty(fam)) return fam;
            }
            return HindiFontWanted;
        }

        private static readonly string HindiFont = ResolveHindiFont();
        private static readonly Color HeaderBlue = Color.FromArgb(61, 96, 143);
        private static readonly Color TypeGreen = Color.FromArgb(205, 238, 154);   // light green typing box
        private static readonly Color BoxBorder = Color.FromArgb(70, 70, 70);      // dark grey border
        private static readonly Color PageBg = Color.FromArgb(240, 240, 240);

        private readonly string _passage;
        private readonly bool _hindi;
        public TypingGrader.Rules Rules;
        private readonly string _title;
        private readonly int _minutes;

        // Live mode: the test doesn't show results or record anything. On end it
        // closes and the result is handed back here so the live session can be scored.
        public bool LiveMode { get; set; }
        public double LiveMarks { get; set; }
        public double LiveWpm { get; set; }
        public double LiveAcc { get; set; }
        public string LiveTyped { get; private set; }        // the student's actual typed text (for the teacher)
        public string LivePassage { get; private set; }      // passage as it was shown to this student
        public string LivePassageFont { get; private set; }  // font + size used on the passage box
        public float LivePassageSize { get; private set; }
        public string LiveTypedFont { get; private set; }    // font + size used on the typing box
        public float LiveTypedSize { get; private set; }
        public TypingGrader.Report LiveReport { get; private set; }

        public int ExerciseId = int.MinValue;

        private TextBox _passageBox;
        private TextBox _typeBox;
        private Label _timeLabel;
        private Label _placeholder;
        private Panel _typeWrap;      // bottom zone holding the box, kept BELOW the passage
        private Panel _head;          // top header bar, reflowed when the form is widened
        private Panel _passWrap;      // passage zone
        private Button _soundBtn;     // header speaker toggle
        private Button _settingsBtn;  // header settings (typing-box colour, layout)
        private bool _useGreenBox;   // false = plain white box (default), true = light-green box

        private System.Windows.Forms.Timer _timer;
        private float _fontSize;
        private int _secondsLeft;
        private int _lockLen;
        private int _keystrokes;
        private int _backspaces;
        private bool _submitted;
        private bool _closing;
        private DateTime _startedAt;
        private bool _timerStarted;
        private readonly bool _unicodeInput;
        private static bool _unicodeFontMissing;
        private readonly StringBuilder _raw = new StringBuilder();

        // Narrow the passage and typing boxes from both sides — like a print margin adjustment.
        // Normal = 16px each side; wide = 130px each side.
        private const int SidePaddingNormal = 16;
        private const int SidePaddingWide = 130;
        private bool _wideLayout;

        private void ShowSettingsMenu(Control anchor)
        {
            var menu = new ContextMenuStrip();
            var item = new ToolStripMenuItem("Typing Box Color");
            var white = new ToolStripMenuItem("Normal (White)") { Checked = !_useGreenBox };
            var green = new ToolStripMenuItem("Light Green") { Checked = _useGreenBox };
            white.Click += delegate { _useGreenBox = false; ApplyTypingBoxColor(); };
            green.Click += delegate { _useGreenBox = true; ApplyTypingBoxColor(); };
            item.DropDownItems.Add(white);
            item.DropDownItems.Add(green);
            menu.Items.Add(item);

            var layoutItem = new ToolStripMenuItem("Layout Change") { Checked = _wideLayout };
            // The menu item's check mark mirrors _wideLayout; padding is applied again straight
            // away.
            layoutItem.Click += delegate { _wideLayout = !_wideLayout; layoutItem.Checked = _wideLayout; ApplySidePadding(); };
            menu.Items.Add(layoutItem);
            menu.Show(anchor, new Point(0, anchor.Height + 2));
        }

        private void ApplySidePadding()
        {
            try
            {
                int side = _wideLayout ? SidePaddingWide : SidePaddingNormal;
                // Side padding is 130px each side in wide mode and 16px in normal mode. Top and
                // bottom stay fixed.
                if (_passWrap != null) _passWrap.Padding = new Padding(side, 12, side, 4);
                if (_typeWrap != null) _typeWrap.Padding = new Padding(side, 4, side, 4);
                LayoutBody();
            }
            catch { }
        }

        private void ApplyTypingBoxColor()
        {
            try
            {
                Color back = _useGreenBox ? TypeGreen : Color.White;
                _typeBox.BackColor = back;
                _placeholder.BackColor = back;
                if (_typeWrap.Controls.Count > 0)
                {
                    // The bordered inner panel is the first child of _typeWrap. Its fill colour
                    // has to match, or a strip of the old colour shows around the text.
                    var inner = _typeWrap.Controls[0] as Panel;
                    if (inner != null) inner.BackColor = back;
                }
            }
            catch { }
        }

        // Unicode Devanagari fonts in order of preference; the first installed one wins.
        private static string UnicodeHindiFont()
        {
            string[] pick = { "Mangal", "Nirmala UI", "Aparajita", "Kokila", "Utsaah", "Sanskrit Text" };
            try
            {
                using (var ifc = new System.Drawing.Text.InstalledFontCollection())
                    foreach (var want in pick)
                        foreach (var f in ifc.Families)
                            if (string.Equals(f.Name, want, StringComparison.OrdinalIgnoreCase))
                            { _unicodeFontMissing = false; return want; }   // exact installed name
            }
            catch { }
            // "Mangal" is returned even when it is missing. The flag lets Shown warn the student
            // instead.
            _unicodeFontMissing = true;
            try { DialogRescue.Log("UNICODE HINDI FONT NAHI MILA — Mangal install karna hoga"); } catch { }
            return "Mangal";
        }

        private Font ContentFont()
        {
            // Unicode Hindi is drawn at 85% of _fontSize so its size matches the legacy font's.
            // Example: 18pt becomes 15.3pt.
            if (_hindi && _unicodeInput) return new Font(UnicodeHindiFont(), _fontSize * 0.85f);
            if (!_hindi) return new Font("Times New Roman", _fontSize);
            return new Font(HindiFont, _fontSize);
        }

        // Re-assign the current passage with the correct font (A+/A-), keeping the
        // scroll position: a TextBox can hide its text though Text still holds it.
        private void ApplyPassageFont()
        {
            try
            {
                if (_passageBox == null || _passageBox.IsDisposed) return;
                // The first visible line is read before Text is reassigned, because setting Text
                // scrolls the box back to the top.
                int savedLine = GetFirstVisibleLine();
                _passageBox.SuspendLayout();
                _passageBox.Font = PassageFont();
                _passageBox.Text = _passage;
                _passageBox.ResumeLayout();
                ScrollToLine(savedLine);
            }
            catch { /* render-only */ }
        }

        private const int EM_GETFIRSTVISIBLELINE = 0x00CE; // returns visible line number (0 = at top)
        private const int EM_LINESCROLL = 0x00B6;          // scroll up/down by N lines

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessageInt(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private int GetFirstVisibleLine()
        {
            try
            {
                if (_passageBox == null || !_passageBox.IsHandleCreated) return 0;
                return SendMessageInt(_passageBox.Handle, EM_GETFIRSTVISIBLELINE, IntPtr.Zero, IntPtr.Zero);
            }
            catch { return 0; }
        }

        private void ScrollToLine(int line)
        {
            try
            {
                // Line 0 means already at top, so no scroll is sent. EM_LINESCROLL's lParam is a
                // relative line count from the top.
                if (line <= 0 || _passageBox == null || !_passageBox.IsHandleCreated) return;
                SendMessageInt(_passageBox.Handle, EM_LINESCROLL, IntPtr.Zero, new IntPtr(line));
            }
            catch { }
        }

        // Hindi passages are usually a legacy Kruti Dev/DevLys encoding and MUST use
        // that font. Passages saved as pure Unicode Devanagari need a Unicode font
        // or the text renders as junk, so those switch to a Unicode Devanagari font.
        private Font PassageFont()
        {
            if (!_hindi) return new Font("Times New Roman", _fontSize);
            if (!_passageIsUnicode) return new Font(HindiFont, _fontSize);     // DevLys/Kruti encoding
            // Unicode passage → Unicode Hindi font, slightly smaller to match the legacy sizing.
            return new Font(UnicodeHindiFont(), _fontSize * 0.85f);
        }

        private readonly bool _passageIsUnicode;

        public TypingTestForm(int minutes, string title, string passage, bool hindi)
            : this(minutes, title, passage, hindi, false) { }

        public TypingTestForm(int minutes, string title, string passage, bool hindi, bool unicodeInput)
        {
            _minutes = minutes;
            _title = title;
            // Unicode input applies only to Hindi; an English test ignores the flag.
            _unicodeInput = hindi && unicodeInput;
            // Convert the Kruti Dev passage to Unicode at Unicode-input schools
            string _pass = (passage ?? "").Trim();
            // A passage mixing Kruti words into Unicode has just the Kruti words
            // converted, so _passage holds real Unicode.
            if (_unicodeInput && !KrutiUnicode.IsUnicodeHindi(_pass))
            {
                _pass = KrutiUnicode.IsMixed(_pass) ? KrutiUnicode.NormalizeToUnicode(_pass)
                                                    : KrutiUnicode.ToUnicode(_pass);
                try { DialogRescue.Log("unicode typing: passage DevLys se Unicode bana diya"); } catch { }
            }
            // Also normalize a Hindi passage that arrives mixed (Unicode + Kruti).
            if (hindi && KrutiUnicode.IsMixed(_pass))
            {
                _pass = KrutiUnicode.NormalizeToUnicode(_pass);
                try { DialogRescue.Log("passage mila-jula tha -> poora Unicode bana diya"); } catch { }
            }
            _passage = _pass;
            _hindi = hindi;
            // This decision is taken once, from the final passage, and picks the passage font for
            // the life of the form.
            _passageIsUnicode = hindi && KrutiUnicode.IsUnicodeHindi(_passage);
            if (hindi)
            {
                // Diagnostic: log the passage's character constitution and which
                // code path (and thus which Hindi font) will render it.
                try
                {
                    int dev = 0, ascii = 0, hilat = 0, digit = 0;
                    foreach (char ch in _passage)
                    {
                        // The U+0900–U+097F range is the Devanagari block. Counts are exclusive,
                        // in the order of the checks.
                        if (ch >= 0x0900 && ch <= 0x097F) dev++;
                        else if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z')) ascii++;
                        else if (ch >= 0x00A0 && ch <= 0x00FF) hilat++;
                        else if (ch >= '0' && ch <= '9') digit++;
                    }
                    // At most 90 characters are logged.
                    string head = _passage.Length > 90 ? _passage.Substring(0, 90) : _passage;
                    DialogRescue.Log("PASSAGE: len=" + _passage.Length + " devanagari=" + dev +
                        " ascii=" + ascii + " high-latin=" + hilat + " digits=" + digit);
                    DialogRescue.Log("PASSAGE head: " + head);
                    DialogRescue.Log("PASSAGE font: " + (_passageIsUnicode ? "UNICODE -> " + UnicodeHindiFont() : "LEGACY -> " + HindiFont));
                }
                catch { }
            }
            // The form starts with the full allotted time in seconds; the header shows it before
            // the first tick.
            _secondsLeft = minutes * 60;
            // Hindi starts larger because DevLys glyphs render smaller at the same point size.
            _fontSize = hindi ? 18 : 15;

            Text = "ObdeLor — " + title;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            MinimumSize = new Size(1000, 640);
            BackColor = PageBg;
            try { Icon = new Icon("app.ico"); } catch { }

            BuildUi();

            Shown += delegate
            {
                // _unicodeFontMissing is set as a side effect of UnicodeHindiFont(). PassageFont
                // has called it by now for Unicode passages.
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
                    // A legacy passage is never shown in a non-legacy font; DevLys 010
                    // comes with the software — if missing, the install needs a re-run.
                    MessageBox.Show(this,
                        "हिंदी passage दिखाने वाला font (DevLys 010) नहीं मिला।\n\n" +
                        "यह font software के साथ ही आना चाहिए। कृपया software को\n" +
                        "दोबारा install करें — इससे font अपने आप आ जाएगा।\n\n" +
                        "फिर भी न चले तो अपने कंप्यूटर में DevLys 010 या Kruti Dev 010\n" +
                        "font install कर लें, या हमें लिखें: support@helpdesk.example\n\n" +
                        "तब तक passage सही नहीं दिखेगा — English test चला सकते हैं।",
                        "Font missing", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // The font is applied again once the form is shown, so the passage is restored at
                // its scroll position after the maximised layout.
                ApplyPassageFont();
                LayoutBody();
                ApplyTypingBoxColor();
                // Padding applies after the layout pass, so the current layout mode sizes the
                // boxes.
                ApplySidePadding();
                _typeBox.Focus();
                // keyboard guard for the duration of the test
                CtrlGuard.StartTyping();
                // The countdown starts as soon as the form is shown, without waiting for the first
                // key.
                StartTimerNow();
            };
            Resize += delegate { LayoutBody(); KeepCaretAtEnd(); };
            FormClosing += delegate
            {
                // _closing is set first, so any tick or MCI notify that arrives during teardown
                // returns without acting.
                _closing = true;   // cut off any late timer tick before teardown
                try { CtrlGuard.Stop(); } catch { }
                try { if (_timer != null) { _timer.Stop(); _timer.Dispose(); _timer = null; } } catch { }
                // close the sound so the audio device is free for the next typing test.
                try { mciSendString("close typingSound", null, 0, IntPtr.Zero); } catch { }
            };
        }

        // ---------------- UI ----------------

        private void BuildUi()
        {
            // header — blue bar with title, font buttons, sound, settings, test name and timer
            _head = new Panel { Dock = DockStyle.Top, Height = 112, BackColor = HeaderBlue };
            var title = new Label
            {
                Text = _hindi ? "हिंदी टाइपिंग" : "English Typing",
                ForeColor = Color.White,
                Font = new Font("Georgia", 16, FontStyle.Bold),
                AutoSize = true,
                BackColor = Color.Transparent,
                Location = new Point(22, 16)
            };
            var aPlus = HeaderButton("A+");
            aPlus.Click += delegate { ChangeFont(1.5f); };
            var aMinus = HeaderButton("A-");
            aMinus.Click += delegate { ChangeFont(-1.5f); };
            _soundBtn = HeaderButton("🔇");
            _soundBtn.Click += delegate
            {
                _soundOn = !_soundOn;
                _soundBtn.Text = _soundOn ? "🔊" : "🔇";
                if (_soundOn) StartSoundLoop(); else StopSoundLoop();
                try { if (_typeBox != null) _typeBox.Focus(); } catch { }
            };
            _settingsBtn = HeaderButton("⚙");
            _settingsBtn.Click += delegate { ShowSettingsMenu(_settingsBtn); };
            var testName = new Label
            {
                Text = _title,
                ForeColor = Color.FromArgb(255, 235, 130),
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                AutoSize = true,
                BackColor = Color.Transparent
            };
            _timeLabel = new Label
            {
                Text = "Time Left " + TimeText(),
                ForeColor = Color.White,
                Font = new Font("Times New Roman", 24, FontStyle.Bold),
                AutoSize = true,
                BackColor = Color.Transparent
            };

            // Self-layout for the top bar: icon buttons from the top-left (they set the
            // true band height), the timer riding the right, the test name centred.
            Action layoutHeader = delegate
            {
                title.Location = new Point(22, 14);
                aPlus.Location = new Point(22, title.Bottom + 8);
                aMinus.Location = new Point(aPlus.Right + 8, title.Bottom + 8);
                _soundBtn.Location = new Point(aMinus.Right + 8, title.Bottom + 8);
                _settingsBtn.Location = new Point(_soundBtn.Right + 8, title.Bottom + 8);
                // The header band only grows to fit the buttons, 14px below them. It never shrinks
                // below its starting 112px.
                int want = aPlus.Bottom + 14;
                if (_head.Height < want) _head.Height = want;   // grow if the buttons need more room
                _timeLabel.Location = new Point(
                    Math.Max(_head.Width - _timeLabel.Width - 24, 400),
                    Math.Max(8, (_head.Height - _timeLabel.Height) / 2));
                testName.Location = new Point(
                    Math.Max(_settingsBtn.Right + 40, (_head.Width - testName.Width) / 2),
                    Math.Max(8, (_head.Height - testName.Height) / 2));
            };

            // The top bar is reflowed on its OWN resize and whenever the timer or
            // title label changes size.
            _head.Resize += delegate { layoutHeader(); };
            _head.HandleCreated += delegate { layoutHeader(); };
            _timeLabel.SizeChanged += delegate { layoutHeader(); };
            title.SizeChanged += delegate { layoutHeader(); };
            _head.Controls.AddRange(new Control[] { title, aPlus, aMinus, _soundBtn, _settingsBtn, testName, _timeLabel });

            // footer with the centred "END TYPING TEST" button
            var btnBar = new Panel { Dock = DockStyle.Bottom, Height = 92, BackColor = PageBg };
            var endBtn = new Button
            {
                Text = "END TYPING TEST",
                Size = new Size(330, 56),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(224, 224, 224),
                ForeColor = Color.Black,
                Font = new Font("Segoe UI", 13, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            endBtn.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 120);
            endBtn.FlatAppearance.BorderSize = 1;
            endBtn.Click += delegate { Submit(false); };
            // This check waits for Shown, so LiveMode set after construction through its
            // property still reaches it.
            Shown += delegate { if (LiveMode) endBtn.Visible = false; };   // teacher ends the live test from the class panel
            btnBar.Resize += delegate { endBtn.Location = new Point((btnBar.Width - endBtn.Width) / 2, 16); };
            btnBar.Controls.Add(endBtn);

            // BOTTOM zone: typing box, above the footer
            _typeWrap = new Panel { Dock = DockStyle.Bottom, Height = 240, BackColor = PageBg,
                Padding = new Padding(SidePaddingNormal, 4, SidePaddingNormal, 4) };
            // bordered box
            var typeInner = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(10, 8, 10, 8) };
            typeInner.Paint += (s, e) =>
            {
                using (var pen = new Pen(BoxBorder, 2f))
                    e.Graphics.DrawRectangle(pen, 1, 1, typeInner.Width - 3, typeInner.Height - 3);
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
                ContextMenu = new ContextMenu()
            };
            _typeBox.KeyDown += TypeBox_KeyDown;
            _typeBox.KeyPress += TypeBox_KeyPress;
            // A mouse click never moves the caret away from the end of the typed text.
            _typeBox.MouseDown += delegate { BeginInvoke((Action)KeepCaretAtEnd); };
            _typeBox.MouseUp += delegate { BeginInvoke((Action)KeepCaretAtEnd); };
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
            // clicking the placeholder focuses the typing box
            _placeholder.Click += delegate { _typeBox.Focus(); };
            typeInner.Controls.Add(_placeholder);
            typeInner.Controls.Add(_typeBox);
            // The placeholder sits above the TextBox in z-order, or the docked box would cover it.
            _placeholder.BringToFront();

            _typeWrap.Controls.Add(typeInner);

            // passage zone — what the student reads and has to type (scrolls if long),
            // filling the space between header and typing box.
            _passWrap = new Panel { Dock = DockStyle.Fill, BackColor = PageBg,
                Padding = new Padding(SidePaddingNormal, 12, SidePaddingNormal, 4) };
            // bordered passage box
            var passInner = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(12, 10, 10, 10) };
            passInner.Paint += (s, e) =>
            {
                using (var pen = new Pen(BoxBorder, 2f))
                    e.Graphics.DrawRectangle(pen, 1, 1, passInner.Width - 3, passInner.Height - 3);
            };
            passInner.Resize += delegate { passInner.Invalidate(); };
            _passageBox = new TextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                BorderStyle = BorderStyle.None,
                BackColor = Color.White,
                ForeColor = Color.Black,   // black on white = max contrast
                Multiline = true,
                WordWrap = true,
                ScrollBars = ScrollBars.Vertical,
                TabStop = false,
                ShortcutsEnabled = false
            };
            _passageBox.Font = PassageFont();
            _passageBox.Text = _passage;
            // The passage box never keeps focus; focus goes straight to the typing box, so every
            // keystroke reaches the guarded handlers.
            _passageBox.GotFocus += delegate { if (_typeBox != null) _typeBox.Focus(); };
            passInner.Controls.Add(_passageBox);

            _passWrap.Controls.Add(passInner);
            // Docked controls are laid out in reverse order of adding. Adding the Fill passage
            // zone first lets the header, footer and typing zone take their edges before it fills
            // what remains.
            Controls.Add(_passWrap);
            Controls.Add(_typeWrap);
            Controls.Add(btnBar);
            Controls.Add(_head);

            _timer = new System.Windows.Forms.Timer { Interval = 1000 };
            _timer.Tick += delegate
            {
                // never tick a timer belonging to a form being torn down
                if (_closing || IsDisposed || Disposing)
                {
                    try { _timer.Stop(); } catch { }
                    return;
                }
                try
                {
                    _secondsLeft--;
                    _timeLabel.Text = "Time Left " + TimeText();
                    // In the last 30 seconds the time label turns pink as a warning.
                    if (_secondsLeft <= 30) _timeLabel.ForeColor = Color.FromArgb(255, 190, 190);
                    // At zero the test submits with byTimer set, so no confirmation is asked.
                    // Submit's guard ignores any later ticks.
                    if (_secondsLeft <= 0) Submit(true);   // time's up -> auto submit
                }
                catch { /* a stray tick must never crash the test */ }
            };
        }

        private string TimeText()
        {
            // Negative seconds show as 00:00:00. The format is hours:minutes:seconds, so 3725 s
            // shows as 01:02:05.
            int left = Math.Max(0, _secondsLeft);
            return string.Format("{0:00}:{1:00}:{2:00}", left / 3600, (left % 3600) / 60, left % 60);
        }

        // Header icon button: sized from the measured text plus padding, with a
        // minimum size, text centred, so "A+"/"A-" is always fully visible.
        private static Button HeaderButton(string text)
        {
            var font = new Font("Segoe UI", 10.5f, FontStyle.Bold);
            var sz = TextRenderer.MeasureText(text, font);
            return new Button
            {
                Text = text,
                AutoSize = false,
                Size = new Size(Math.Max(46, sz.Width + 26), sz.Height + 16),
                MinimumSize = new Size(46, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                ForeColor = Color.Black,
                Font = font,
                TextAlign = ContentAlignment.MiddleCenter,
                Padding = new Padding(0),
                Cursor = Cursors.Hand,
                TabStop = false,
                UseCompatibleTextRendering = false,
                FlatAppearance = { BorderColor = Color.FromArgb(150, 150, 150), BorderSize = 1 }
            };
        }

        // The typing box takes 28% of the window height (at least 150px).
        private void LayoutBody()
        {
            try
            {
                // Below 300px the client area is too small for the ratio, so the current height is
                // kept.
                if (_typeWrap == null || ClientSize.Height < 300) return;
                // Example: a 900px client area gives a 252px typing zone. At 500px, 28% is 140, so
                // the 150px floor applies.
                _typeWrap.Height = Math.Max(150, (int)(ClientSize.Height * 0.28));
            }
            catch { }
        }

        private void ChangeFont(float delta)
        {
            // Each step is 1.5pt, clamped to 10–34. The Hindi start of 18 reaches the 34 cap after
            // 11 A+ clicks, at 34.5 before clamping.
            _fontSize = Math.Max(10, Math.Min(34, _fontSize + delta));   // A-/A+ range (10–34pt)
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

        // ---- header speaker toggle ----
        // The bundled sound.wav is looped through the winmm MCI API; the 🔊 toggle
        // starts and stops it.
        private bool _soundOn = false;          // 🔇 start OFF — turn on with the speaker button
        private bool LoadSound()
        {
            if (_soundLoaded) return true;
            try
            {
                string[] roots = new string[] {
                    Path.Combine(Application.StartupPath, "sound.wav"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound.wav"),
                    Path.Combine(Directory.GetCurrentDirectory(), "sound.wav"),
                    "sound.wav"
                };
                string path = null;
                foreach (var r in roots) if (File.Exists(r)) { path = r; break; }
                if (path == null) return false;
                // close any earlier instance, then open as wave audio (or mpegvideo as fallback)
                mciSendString("close typingSound", null, 0, IntPtr.Zero);
                // The alias is closed before opening, so reopening never fails on an alias that is
                // still open. waveaudio is tried first; mpegvideo is the second device type tried.
                long rc = mciSendString(string.Format("open \"{0}\" type waveaudio alias typingSound", path), null, 0, IntPtr.Zero);
                if (rc != 0) rc = mciSendString(string.Format("open \"{0}\" type mpegvideo alias typingSound", path), null, 0, IntPtr.Zero);
                _soundLoaded = (rc == 0);
                return _soundLoaded;
            }
            catch { return false; }
        }

        // play the loop, and register for MM_MCINOTIFY so each pass re-seeks and repeats.
        private void StartSoundLoop()
        {
            try
            {
                if (!LoadSound()) return;
                mciSendString("seek typingSound to start", null, 0, IntPtr.Zero);
                // The form handle is passed as the callback window, so the end of playback posts
                // MM_MCINOTIFY to WndProc.
                mciSendString("play typingSound notify", null, 0, this.Handle);
            }
            catch { }
        }

        // pause + rewind the loop but keep it open so it can be started again.
        private void StopSoundLoop()
        {
            // The alias stays open after stop, so turning sound back on doesn't reload the file.
            try { mciSendString("stop typingSound", null, 0, IntPtr.Zero); mciSendString("seek typingSound to start", null, 0, IntPtr.Zero); }
            catch { }
        }

        private void CloseSound()
        {
            try { mciSendString("close typingSound", null, 0, IntPtr.Zero); _soundLoaded = false; }
            catch { }
        }

        // loop on notify: MM_MCINOTIFY success means a pass finished -> rewind and play again.
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Only a successful notify, with sound on and the form not closing, replays the sound.
            // A stop or abort doesn't restart it.
            if (m.Msg == MM_MCINOTIFY && _soundOn && !_closing)
            {
                if (m.WParam.ToInt32() == MCI_NOTIFY_SUCCESSFUL)
                {
                    try { mciSendString("seek typingSound to start", null, 0, IntPtr.Zero); mciSendString("play typingSound notify", null, 0, this.Handle); }
                    catch { }
                }
            }
            base.WndProc(ref m);
        }

        // ---- MCI (winmm) audio interop ----
        private const int MM_MCINOTIFY = 0x03B9;
        private const int MCI_NOTIFY_SUCCESSFUL = 1;
        [System.Runtime.InteropServices.DllImport("winmm.dll")]
        private static extern long mciSendString(string command,
            System.Text.StringBuilder returnString, int returnLength, IntPtr hwndCallback);
        private bool _soundLoaded = false;

        // Keep the caret pinned to the END while the student types. WordWrap
        // re-wraps every keystroke, which otherwise lets the box scroll up and
        // strand the caret at the top. Also pin the native scrollbar to the
        // bottom (WM_VSCROLL/SB_BOTTOM) so a visible scrollbar, if any, tracks.
        private void KeepCaretAtEnd()
        {
            try
            {
                if (_typeBox == null || _typeBox.IsDisposed) return;
                // caret at the very end (collapse any stray selection)
                _typeBox.SelectionLength = 0;
                // The selection is collapsed first, so setting the start can't leave a highlighted
                // span that the next key would replace.
                _typeBox.SelectionStart = _typeBox.TextLength;
                try { _typeBox.ScrollToCaret(); } catch { }
                try
                {
                    if (_typeBox.IsHandleCreated)
                        ScrollNative.SendMessage(_typeBox.Handle, ScrollNative.WM_VSCROLL, new IntPtr(ScrollNative.SB_BOTTOM), IntPtr.Zero);
                }
                catch { }
            }
            catch { /* scroll is cosmetic; never throw */ }
        }

        private static class ScrollNative
        {
            public const int WM_VSCROLL = 0x0115;
            public const int SB_BOTTOM = 7;
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(278, 244);
            this.Name = "TypingTestForm";
            this.Load += new System.EventHandler(this.TypingTestForm_Load);
            this.ResumeLayout(false);
        }

        private void TypingTestForm_Load(object sender, System.EventArgs e)
        {
        }


        private void RefreshTypedText()
        {
            try
            {
                string expected = _raw.ToString();
                string current = _typeBox.Text;
                if (current != expected)
                {
                    // append when only new text was added, otherwise replace the whole text
                    if (expected.Length > current.Length && expected.StartsWith(current, StringComparison.Ordinal))
                        _typeBox.AppendText(expected.Substring(current.Length));
                    else
                        _typeBox.Text = expected;
                }
                KeepCaretAtEnd();
                // The placeholder shows only while nothing has been typed, including after
                // Backspace empties the buffer.
                _placeholder.Visible = _raw.Length == 0;
                UpdatePassageHighlight(false);
            }
            catch { /* display sync only */ }
        }

        // No live highlighting of the passage while typing.
        private void UpdatePassageHighlight(bool force = false)
        {
        }

        // Only real typing is allowed in the box. Arrow/Home/End/PageUp/PageDown
        // navigation, Delete and Ctrl+A/V/Y/Z/X/C are suppressed. Backspace removes
        // the last typed character, but never past the last space typed.
        // The TextBox is just a display of the raw typed buffer.
        private void TypeBox_KeyDown(object sender, KeyEventArgs e)
        {
            // These key checks run in KeyDown because KeyPress never sees arrows, Delete or Ctrl
            // shortcuts.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up
                || e.KeyCode == Keys.Down || e.KeyCode == Keys.Home || e.KeyCode == Keys.End
                || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next || e.KeyCode == Keys.Delete
                || (e.Control && (e.KeyCode == Keys.V || e.KeyCode == Keys.Z || e.KeyCode == Keys.A
                                  || e.KeyCode == Keys.X || e.KeyCode == Keys.C || e.KeyCode == Keys.Y)))
            {
                // The blocked navigation and edit keys are swallowed, and the caret is pinned at
                // the end again, so typing can only ever add to the end.
                e.Handled = true; e.SuppressKeyPress = true; KeepCaretAtEnd(); return;
            }
            if (e.KeyCode == Keys.Back)
            {
                e.Handled = true; e.SuppressKeyPress = true;
                // When the rules disable Backspace, the key is swallowed and not counted.
                if (this.Rules != null && !this.Rules.Backspace) return;   // backspace disabled by the rules
                // Every Backspace press is counted, even when nothing can be deleted because of
                // the lock.
                _backspaces++;
                // _lockLen marks the end of the last accepted space. Example: with "ab cd" locked
                // at 3, Backspace removes "d" and "c", then stops.
                if (_raw.Length > _lockLen)        // only undo what was typed since the last space
                {
                    _raw.Length = _raw.Length - 1;
                    RefreshTypedText();
                }
            }
        }

        // Starts the countdown once; later calls do nothing.
        private void StartTimerNow()
        {
            // The countdown starts at most once, and never after submit or once closing has begun.
            if (_timerStarted || _submitted || _closing) return;
            _timerStarted = true;
            // _startedAt is set when the timer starts, so elapsed time in Submit begins with the
            // timer and not when the form was created.
            _startedAt = DateTime.Now;
            try { _timer.Start(); } catch { }
        }

        // Every typed character is added to the raw buffer, which the box then shows.
        private void TypeBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every keypress is marked handled so the TextBox never inserts text itself. The box
            // shows only what RefreshTypedText copies from _raw.
            e.Handled = true;
            // Enter is ignored, so the typed text stays on one logical line however the passage is
            // laid out.
            if (e.KeyChar == '\r' || e.KeyChar == '\n') return;
            // The first typed key also starts the countdown, in case Shown hasn't started it.
            StartTimerNow();
            if (e.KeyChar == ' ')
            {
                string cur = _raw.ToString();
                // a space is ignored at the very start and right after another space;
                // each accepted space locks the text typed so far against Backspace.
                if (cur.Length == 0 || cur.EndsWith(" ")) return;
                // Setting _lockLen to the buffer length, space included, means Backspace can never
                // remove this space or anything typed before it.
                _raw.Append(' '); _keystrokes++; _lockLen = _raw.Length; RefreshTypedText();
                return;
            }
            // Control characters, Backspace among them, are dropped here. Backspace is handled
            // only in KeyDown.
            if (char.IsControl(e.KeyChar)) return;
            // Each accepted character counts as one keystroke. Ignored spaces, Enter and control
            // keys don't count.
            _raw.Append(e.KeyChar); _keystrokes++; RefreshTypedText();
        }

        // ---------------- submit ----------------

        private void Submit(bool byTimer)
        {
            // The guard makes Submit run at most once. The timer can reach zero while the confirm
            // box is still open; that tick submits, and a later "Yes" then returns at the check
            // after the box.
            if (this._submitted || this._closing || this.IsDisposed) return;
            // Only a manual end outside live mode asks for confirmation. Timer expiry always
            // submits without asking.
            if (!byTimer && !LiveMode &&
                MessageBox.Show(this, "क्या आप test समाप्त करना चाहते हैं?\nइसके बाद दोबारा type नहीं कर पाएँगे।",
                    "End Typing Test", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            if (this._submitted || this._closing || this.IsDisposed) return;

            // The flag is set before grading and closing, so a timer tick or a second click during
            // this work returns at the guard above.
            this._submitted = true;
            try { if (this._timer != null) this._timer.Stop(); } catch { }
            // seconds is never below 1, so a rate computed from it never divides by zero. If the
            // timer never started, it stays 1.
            double seconds = 1;
            if (this._timerStarted)
                seconds = Math.Max(1, Math.Min(this._minutes * 60, (DateTime.Now - this._startedAt).TotalSeconds));
            // when the rules say so, the score is based on the full allotted time
            if (this.Rules != null && this.Rules.TimeAllotted)
                seconds = Math.Max(1, this._minutes * 60);

            // Grading runs before the live/local split, so both paths score the same buffer. It
            // uses _raw, not the TextBox text, because the box only displays that buffer.
            this.LiveReport = TypingGrader.Grade(this._passage, this._raw.ToString(), this._hindi, seconds, this._keystrokes, this._backspaces, this.Rules);

            // live mode: hand the score back to the caller and do NOT record a
            // local score or show the result screen.
            if (LiveMode)
            {
                // Only marks, net WPM and accuracy are copied out here; the full breakdown stays
                // in LiveReport.
                LiveMarks = LiveReport.Marks;
                LiveWpm = LiveReport.NetWpm;
                LiveAcc = LiveReport.Accuracy;
                try
                {
                    LiveTyped = this._raw.ToString();
                    LivePassage = this._passage;   // the passage that was actually shown
                    // The fonts are rebuilt from the current _fontSize, so the reported names and
                    // sizes match what was on screen at submit, A+/A- changes included. Each Font
                    // is disposed once its name and size are read.
                    using (Font pf = PassageFont()) { LivePassageFont = pf.Name; LivePassageSize = pf.Size; }
                    using (Font tf = ContentFont()) { LiveTypedFont = tf.Name; LiveTypedSize = tf.Size; }
                }
                catch { }
                try { if (!this.IsDisposed) this.Close(); } catch { }
                return;
            }

            try
            {
                ScoreStore.Record(ExerciseId, LiveReport.Marks, LiveReport.MaxMarks);
                using (var r = new TypingResultForm(this._title, LiveReport)) r.ShowDialog(this);
            }
            catch { }
            try { if (!this.IsDisposed) this.Close(); } catch { }
        }
    }
}
