using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// The full-screen stage the exam shows on its own: a short Keyboard Check before the first
    /// part, and the Break between parts. The stage counts its own time down and closes itself
    /// when it runs out; the candidate gets a live clock and, on the check, a scratch box to
    /// try the keys in. Esc is routed through LiveEsc like every other screen.
    /// </summary>
    internal sealed class LiveStageForm : Form
    {
        public enum Mode { KeyboardCheck, Break }
        private readonly Mode _mode;

        private static readonly Color Ink = Color.FromArgb(20, 26, 46);
        private static readonly Color Muted = Color.FromArgb(104, 112, 140);
        private static readonly Color Brand = LiveUi.HeaderBlue;   // the app's title blue
        private static readonly Color SoftPink = Color.FromArgb(253, 246, 246);

        private readonly string _nextName;
        private readonly string _roll;
        private readonly string _student;
        private int _left;
        private System.Windows.Forms.Timer _timer;
        private Panel _top, _body, _foot;
        private Label _clock, _footLbl;

        // The keyboard-check content.
        private Label _big;
        private TextBox _scratch;
        private bool _hindi;
        // Layout controls of the keyboard screen (the design's "Practice Test" screen).
        private Label _kTitle, _kTime, _kLangLbl;
        private Button _skipBtn;
        private ComboBox _langCombo;
        private TextBox _passBox;

        // The passage the check shows: an English one and its Hindi twin.
        private const string PracticeEn =
            "Typing is an important skill for every office job. A good typist reads a few words ahead, "
          + "keeps the eyes on the screen and presses each key with the correct finger. Regular practice "
          + "of fifteen to twenty minutes a day slowly builds both speed and accuracy. Before the real "
          + "test begins, check that every key of your keyboard is working properly.";
        private const string PracticeHi =
            "टाइपिंग हर कार्यालय के काम के लिए एक जरूरी कौशल है। अच्छा टाइपिस्ट कुछ शब्द आगे पढ़ता है, "
          + "नजर स्क्रीन पर रखता है और हर कुंजी सही उंगली से दबाता है। रोज पंद्रह से बीस मिनट का अभ्यास "
          + "धीरे धीरे गति और शुद्धता दोनों बढ़ाता है। असली टेस्ट शुरू होने से पहले जाँच लें कि आपके कीबोर्ड "
          + "की हर कुंजी ठीक से काम कर रही है।";

        // Margin on the left and right of the body.
        private const int Side = 40;

        // Header fonts: a bold title and a smaller subtitle.
        private Font _fTitle, _fSub;     // header
        private int _hTitle, _hSub;      // measured heights, so the header never clips them
        private readonly LiveReview _review;   // a part's result, for the break to show
        private System.Windows.Forms.Control _reviewView;   // the part's passage/typing (or doc), built once

        public LiveStageForm(Mode mode, int seconds, string nextName,
                             string roll, string student, LiveReview review = null)
        {
            // A review with nothing to show is dropped here, so BuildBreak only has to test for
            // null.
            _review = (review != null && review.HasContent) ? review : null;
            _mode = mode;
            // At least one second, so a zero or negative time still shows the stage briefly and
            // the FormClosing check below has a positive count to test.
            _left = Math.Max(1, seconds);
            _nextName = nextName ?? "";
            _student = student ?? "";
            _roll = roll ?? "";
            Text = mode == Mode.KeyboardCheck ? "Keyboard Check" : "Break";
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            TopMost = true;
            ShowInTaskbar = false;
            KeyPreview = true;
            Build();
            // Focus belongs to the scratch box, so typed characters go somewhere visible.
            Shown += delegate { DoLayout(); try { if (_scratch != null) _scratch.Focus(); } catch { } };
            // The candidate cannot simply shut the stage — only running out of time or skipping
            // (both set OK) and Esc (Abort) close it; any other close is refused.
            FormClosing += delegate(object s, FormClosingEventArgs e)
            {
                // Once the count has reached zero any close is allowed, whatever DialogResult
                // holds; before that only OK (timeout or skip) and Abort (Esc) get through.
                if (_left > 0 && DialogResult != DialogResult.OK && DialogResult != DialogResult.Abort)
                    e.Cancel = true;
            };
        }

        private void Build()
        {
            _fTitle = LiveUi.F(17f, FontStyle.Bold);
            _fSub = LiveUi.F(10f, FontStyle.Regular);
            _hTitle = LiveUi.LineH(_fTitle);
            _hSub = LiveUi.LineH(_fSub);
            _clock = new Label
            {
                Text = "00:00", Font = new Font("Segoe UI", 26f, FontStyle.Bold),
                ForeColor = Color.White, AutoSize = true, BackColor = Color.Transparent
            };
            _top = new Panel { Dock = DockStyle.Top, BackColor = Brand };
            // Owner-drawn: title, a subtitle with student and roll number under it, and the
            // live clock on the right.
            _top.Height = Math.Max(18 + _hTitle + 4 + _hSub + 18, _clock.PreferredHeight + 28);
            // The header is owner-drawn rather than built from labels, so the title and subtitle
            // are painted again whenever the clock moves.
            _top.Paint += Top_Paint;
            _top.Resize += delegate { PlaceClock(); };
            _top.Controls.Add(_clock);

            Font f = LiveUi.F(9.5f, FontStyle.Regular);
            _footLbl = new Label
            {
                Dock = DockStyle.Fill, Text = LiveUi.ModeName + " बीच में छोड़ना हो तो  Esc  दबाएँ", Font = f,
                ForeColor = Muted, BackColor = Color.FromArgb(248, 249, 252),
                TextAlign = ContentAlignment.MiddleCenter
            };
            _foot = new Panel { Dock = DockStyle.Bottom, Height = LiveUi.LineH(f) + 20 };
            _foot.Controls.Add(_footLbl);

            _body = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, AutoScroll = true };
            // The body's controls are placed by hand, again on every resize.
            _body.Resize += delegate { DoLayout(); };
            if (_mode == Mode.KeyboardCheck) BuildKeyboardCheck();
            else BuildBreak();

            // Fill is added first and the Top and Bottom docks last; WinForms docks the
            // later-added controls first, so header and footer take their edges and the body fills
            // what is left.
            Controls.Add(_body);
            Controls.Add(_foot);
            Controls.Add(_top);

            _timer = new System.Windows.Forms.Timer { Interval = 1000 };
            _timer.Tick += delegate
            {
                // The count can go below zero only if a tick arrives after Stop; UpdateClock
                // clamps it so the clock never shows a negative time.
                _left--;
                UpdateClock();
                if (_left <= 0)
                {
                    try { _timer.Stop(); } catch { }
                    // OK must be set before Close, or the FormClosing handler would treat the
                    // close as refused while time remained.
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
            _timer.Start();
            UpdateClock();
        }

        /// <summary>
        /// The pre-test screen: "Practice Test / अभ्यास परीक्षण" as one centred blue title, a
        /// "Remaining Time: 00:MM:SS" line under it, a "Skip Practice Test" button and a language
        /// selector at the top right, and a sample passage above a pink typing area.
        ///
        /// Title and time line are the screen's own content; the header bar carries only
        /// "Keyboard Check", like the Break does.
        /// </summary>
        private void BuildKeyboardCheck()
        {
            // The clock label still gets its text every tick; it is only hidden, so the countdown
            // lives in the "Remaining Time" line.
            _clock.Visible = false;  // the timer line shows the countdown instead

            _kTitle = new Label
            {
                AutoSize = false, Text = "Practice Test / अभ्यास परीक्षण",
                Font = LiveUi.F(17f, FontStyle.Regular), ForeColor = LiveUi.TitleBlue,
                BackColor = Color.White, TextAlign = ContentAlignment.MiddleCenter, UseMnemonic = false
            };
            _kTime = new Label
            {
                AutoSize = false, Text = "Remaining Time: 00:00:00",
                Font = LiveUi.F(11f, FontStyle.Bold), ForeColor = Ink, BackColor = Color.White,
                TextAlign = ContentAlignment.MiddleCenter, UseMnemonic = false
            };

            _skipBtn = new Button
            {
                Text = "Skip Practice Test", FlatStyle = FlatStyle.Flat,
                Font = LiveUi.F(10f, FontStyle.Regular), BackColor = Color.White,
                ForeColor = LiveUi.TitleBlue, Cursor = Cursors.Hand, TabStop = false, UseMnemonic = false
            };
            _skipBtn.FlatAppearance.BorderColor = LiveUi.TitleBlue;
            // 2px blue border
            _skipBtn.FlatAppearance.BorderSize = 2;
            _skipBtn.Click += delegate
            {
                try { _timer.Stop(); } catch { }
                // Skipping closes with OK, the same result as time running out, so the caller
                // cannot tell the two apart.
                DialogResult = DialogResult.OK;
                Close();
            };

            // Language selector: a "Select Language" caption above a dropdown under the skip
            // button. The screen starts on English.
            _kLangLbl = new Label
            {
                AutoSize = true, Text = "Select Language",
                Font = LiveUi.F(9f, FontStyle.Regular), ForeColor = Ink,
                BackColor = Color.White, UseMnemonic = false
            };
            _langCombo = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = LiveUi.F(9.5f, FontStyle.Regular), FlatStyle = FlatStyle.Flat, TabStop = false
            };
            _langCombo.Items.Add("English");
            _langCombo.Items.Add("हिंदी (DevLys)");
            _langCombo.SelectedIndexChanged +=
                delegate { SetLang(_langCombo.SelectedIndex == 1); };

            // The sample passage — read-only, with shortcuts off and an empty context menu so it
            // cannot be copied.
            _passBox = new TextBox
            {
                Multiline = true, ReadOnly = true, WordWrap = true,
                ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.FixedSingle,
                BackColor = SoftPink, ForeColor = Color.Black,
                ShortcutsEnabled = false, TabStop = false, ContextMenu = new ContextMenu()
            };
            // Focus never stays on the passage; it moves on to the typing area.
            _passBox.GotFocus += delegate { try { _scratch.Focus(); } catch { } };

            _scratch = new TextBox
            {
                Multiline = true, ScrollBars = ScrollBars.Vertical,
                BorderStyle = BorderStyle.FixedSingle, BackColor = SoftPink,
                ShortcutsEnabled = false, ContextMenu = new ContextMenu()
            };

            _body.Controls.Add(_kTitle);
            _body.Controls.Add(_kTime);
            _body.Controls.Add(_skipBtn);
            _body.Controls.Add(_kLangLbl);
            _body.Controls.Add(_langCombo);
            _body.Controls.Add(_passBox);
            _body.Controls.Add(_scratch);
            // Setting the index fires SelectedIndexChanged, whose SetLang writes to the passage
            // and typing boxes; it must come after those boxes exist, or the first text and font
            // would not be set.
            _langCombo.SelectedIndex = 0;   // English — after the boxes exist
        }

        /// <summary>The break stage. With a review of the part that just finished, a line naming
        /// the next part sits on top and the review under it (LiveReview.BuildView). Without one,
        /// or if the review view cannot be built, the break shows a plain centred message.</summary>
        private void BuildBreak()
        {
            // The label is added before BuildView so that, if the view fails, it can be taken out
            // again and the plain break used instead.
            if (_review != null)
            {
                // The label only holds the text; DoLayout places it and the review under it.
                LiveReview rv = _review;
                _big = new Label
                {
                    AutoSize = false,
                    Text = "Break  ·  अगला हिस्सा:  " + _nextName
                         + "  (समय पूरा होते ही अपने आप शुरू होगा)\r\n"
                         + "नीचे आपके पिछले हिस्से — " + rv.Heading + " — का review है। इसे सिर्फ देख सकते हैं, इसमें कुछ बदला नहीं जा सकता।",
                    Font = LiveUi.F(11f, FontStyle.Regular), ForeColor = Ink,
                    TextAlign = ContentAlignment.TopLeft, BackColor = Color.White, UseMnemonic = false
                };
                _body.Controls.Add(_big);
                _reviewView = rv.BuildView();
                // With a view, DoLayout's middle branch lays the label and view out; returning
                // here skips the plain-break label.
                if (_reviewView != null) { _body.Controls.Add(_reviewView); return; }
                // The review view could not be built: plain break.
                _body.Controls.Remove(_big);
                try { _big.Dispose(); } catch { }
            }

            _big = new Label
            {
                AutoSize = false,
                Text = "थोड़ा रुकिए\r\n\r\nअगला हिस्सा:  " + _nextName
                     + "\r\n\r\nसमय पूरा होते ही वह अपने आप शुरू हो जाएगा।\r\nतब तक कुछ करने की ज़रूरत नहीं।",
                Font = LiveUi.F(15f, FontStyle.Regular), ForeColor = Ink,
                TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.White, UseMnemonic = false
            };
            _body.Controls.Add(_big);
        }

        /// <summary>Lay the body out for its current size, with text heights measured from the
        /// fonts in use.</summary>
        private void DoLayout()
        {
            try
            {
                if (_body == null || _body.IsDisposed) return;
                // The usable width is the body less both side margins, but never under 200 so
                // narrow windows still get a readable layout.
                int w = Math.Max(200, _body.ClientSize.Width - Side * 2);
                int h = _body.ClientSize.Height;
                if (_mode == Mode.KeyboardCheck && _kTitle != null)
                {
                    int bw = Math.Max(170, _skipBtn.PreferredSize.Width + 20);
                    int bh = Math.Max(34, LiveUi.LineH(_skipBtn.Font) + 10);
                    _skipBtn.Bounds = new Rectangle(Side + w - bw, 14, bw, bh);
                    // "Select Language" caption above the dropdown, both right-aligned under
                    // the skip button.
                    _kLangLbl.Location = new Point(_skipBtn.Left, _skipBtn.Bottom + 6);
                    _langCombo.Bounds = new Rectangle(_skipBtn.Left, _kLangLbl.Bottom + 2,
                                                      bw, _langCombo.Height);

                    // The title is centred and kept clear of the right-hand button by leaving a
                    // button's width plus 12 on both sides; on a 1000px body with a 170px button
                    // the title gets 636px.
                    int tw = Math.Max(200, w - 2 * (bw + 12));   // clear of the button on both sides
                    int titleH = LiveUi.LineH(_kTitle.Font) + 4;
                    _kTitle.Bounds = new Rectangle(Side + (w - tw) / 2, 14, tw, titleH);
                    int timeH = LiveUi.LineH(_kTime.Font) + 2;
                    _kTime.Bounds = new Rectangle(Side + (w - tw) / 2, _kTitle.Bottom + 2, tw, timeH);

                    // The sample passage gets about 42% of the height left under the header
                    // block; the typing area fills the rest. Both scroll.
                    int passTop = Math.Max(_kTime.Bottom, _langCombo.Bottom) + 12;
                    // On a body 700 high with passTop 120, avail is 558 and the passage gets 234,
                    // the typing area the remaining height less the 16 gap and 22 bottom margin.
                    int avail = Math.Max(160, h - passTop - 22);
                    int passH = Math.Max(80, (int)(avail * 0.42));
                    _passBox.Bounds = new Rectangle(Side, passTop, w, passH);

                    int scratchTop = passTop + passH + 16;
                    _scratch.Bounds = new Rectangle(Side, scratchTop, w, Math.Max(80, h - scratchTop - 22));
                }
                else if (_reviewView != null && _big != null)
                {
                    // Break stage with a review: the next-part line, sized to its text, on top;
                    // the review fills the height under it.
                    int bigH = LiveUi.TextH(_big.Text, _big.Font, w) + 6;
                    _big.Bounds = new Rectangle(Side, 14, w, bigH);
                    int viewTop = _big.Bottom + 8;
                    _reviewView.Bounds = new Rectangle(Side, viewTop, w,
                                                       Math.Max(120, h - viewTop - 14));
                }
                else if (_big != null)
                {
                    // The 20px top offset and the Side-sized deduction from height keep the
                    // centred message off the edges; at least 100px tall.
                    _big.Bounds = new Rectangle(Side, 20, w, Math.Max(100, h - Side));
                }
            }
            catch { }
        }

        /// <summary>Owner-drawn blue header: the stage's title in bold white and, under it, the
        /// student's name and roll number.</summary>
        private void Top_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Title text stops short of the clock, with room for the 32px left inset and a further
            // gap, so long names are ellipsised rather than painted under the clock.
            int avail = Math.Max(100, _top.Width - _clock.Width - 32 - 80);
            int titleY = Math.Max(10, (_top.Height - (_hTitle + 4 + _hSub)) / 2);
            TextRenderer.DrawText(g, _mode == Mode.KeyboardCheck ? "Keyboard Check" : "Break", _fTitle,
                new Rectangle(32, titleY, avail, _hTitle), Color.White,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            int subY = titleY + _hTitle + 4;
            TextRenderer.DrawText(g, _student + "    ·    Roll No: " + _roll, _fSub,
                new Rectangle(34, subY, avail, _hSub), LiveUi.HeaderSubText,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }

        private void PlaceClock()
        {
            try
            {
                if (_top == null) return;
                _clock.Location = new Point(_top.Width - _clock.Width - 34, (_top.Height - _clock.Height) / 2);
                // Repainting the header after the clock moves keeps the drawn title's clipping in
                // step with the clock's new width.
                _top.Invalidate();   // the title/subtitle repaint left of wherever the clock sits
            }
            catch { }
        }

        /// <summary>
        /// Switch the practice screen between English and Hindi: the sample passage changes text
        /// and font, and the typing area changes font (DevLys 010 for Hindi) and is cleared.
        /// </summary>
        private void SetLang(bool hindi)
        {
            _hindi = hindi;
            try
            {
                _passBox.Font = hindi ? LiveUi.F(15f, FontStyle.Regular) : new Font("Times New Roman", 15f);
                _passBox.Text = hindi ? PracticeHi : PracticeEn;
                // If the DevLys 010 family cannot be resolved the name itself is used; GDI+ then
                // substitutes a default font rather than throwing.
                _scratch.Font = hindi ? new Font(FontInstaller.ResolveFamily("DevLys 010") ?? "DevLys 010", 17f)
                                      : new Font("Times New Roman", 15f);
                // Changing language clears the typing area, since text typed for one layout reads
                // as noise in the other font.
                _scratch.Text = "";
                _scratch.Focus();
            }
            catch { }
        }

        private void UpdateClock()
        {
            try
            {
                // The clock shows minutes and seconds only: 125 seconds gives "02:05"; the
                // practice line pads a fixed "00" hour in front.
                int m = Math.Max(0, _left) / 60, s = Math.Max(0, _left) % 60;
                _clock.Text = m.ToString("00") + ":" + s.ToString("00");
                if (_kTime != null)
                    _kTime.Text = "Remaining Time: 00:" + m.ToString("00") + ":" + s.ToString("00");
                // The last 30 seconds are shown in yellow.
                _clock.ForeColor = _left <= 30 ? Color.FromArgb(255, 230, 120) : Color.White;
                PlaceClock();
            }
            catch { }
        }

        // ---- Esc ----------------------------------------------------------------------------

        /// <summary>Esc is passed on to LiveEsc.RequestFromUi rather than handled here.</summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Esc is consumed here so it never reaches a focused control; whatever LiveEsc decides
            // to do comes back through AbortNow.
            if (keyData == Keys.Escape) { LiveEsc.RequestFromUi(); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>Stop the clock and close the stage with DialogResult Abort.</summary>
        public void AbortNow()
        {
            try { if (_timer != null) _timer.Stop(); } catch { }
            // Abort is one of the two results FormClosing lets through while time remains.
            DialogResult = DialogResult.Abort;
            try { Close(); } catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is stopped before disposal so no tick runs against a disposed form.
                try { if (_timer != null) { _timer.Stop(); _timer.Dispose(); _timer = null; } }
                catch { }
            }
            base.Dispose(disposing);
        }
    }
}
