/*
 * Builds a maximized results window for a graded typing test from one `TypingGrader.Report`. The
 * window has a gradient marks header, a wrapping grid of stat cards, a collapsible error-breakdown
 * table and two side-by-side word lists (the passage and the typed text) coloured by error
 * category. The constructor sets the window properties and then calls `BuildUi`, which stacks
 * every section in one top-down `FlowLayoutPanel` inside a scroll host and keeps each section as
 * wide as that host. Each card positions its labels in its own size and handle handlers and grows
 * to fit its text. `LayoutStats` then sizes the stat grid from the tallest card, and the footer's
 * Export button passes the same report to the PDF exporter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Result screen: gradient header with the marks, a grid of stat cards with accent-dot headings,
    /// a collapsible error breakdown, and a colour legend with every word-by-word comparison panel.
    /// </summary>
    internal sealed class TypingResultForm : Form
    {
        /// <summary>
        /// Shared palette: the page background, card borders, body text and muted text, plus accent
        /// colours for the header gradient, pass/fail states, error counts and speed figures.
        /// </summary>
        private static readonly Color Bg = Color.FromArgb(245, 246, 250);
        private static readonly Color CardLine = Color.FromArgb(228, 231, 240);
        private static readonly Color Ink = Color.FromArgb(26, 32, 54);
        private static readonly Color Muted = Color.FromArgb(120, 128, 150);
        private static readonly Color Purple = Color.FromArgb(102, 74, 222);
        private static readonly Color Purple2 = Color.FromArgb(140, 92, 236);
        private static readonly Color Red = Color.FromArgb(229, 57, 53);
        private static readonly Color Green = Color.FromArgb(24, 138, 66);
        private static readonly Color Blue = Color.FromArgb(33, 105, 220);

        // word-by-word highlight colours: full error / improper typing / capitalisation / spacing / omission
        private static readonly Color HlOmission = Color.FromArgb(255, 205, 210);
        /// <summary>
        /// `HlFull` marks both full errors and additions in the typed-text list. That matches
        /// `FullErrorCount`, which adds the two together.
        /// </summary>
        private static readonly Color HlFull = Color.FromArgb(248, 187, 208);
        private static readonly Color HlCaps = Color.FromArgb(225, 190, 231);
        private static readonly Color HlSpacing = Color.FromArgb(179, 229, 252);
        /// <summary>
        /// `HlNotTyped` tints the part of the passage left over when time ran out. Like omissions
        /// it appears only in the original-text list.
        /// </summary>
        private static readonly Color HlNotTyped = Color.FromArgb(232, 234, 240);
        private static readonly Color HlImproper = Color.FromArgb(255, 224, 178);

        /// <summary>
        /// Stat card size and gap. `LayoutStats` uses CardW + CardGap (248 px) as one grid column,
        /// and CardGap is also reused as the top offset and spacing for labels and footer buttons.
        /// </summary>
        private const int CardW = 236;
        private const int CardH = 150;
        private const int CardGap = 12;

        /// <summary>
        /// The report is read-only and is the only data source. Every label, count and highlight is
        /// built once from it during construction.
        /// </summary>
        private readonly TypingGrader.Report _r;
        private readonly string _testTitle;

        /// <summary>
        /// `_stack` is filled in `BuildUi` and walked by the column-fitting handler. `_statFlow` is
        /// kept separately so `LayoutStats` can size it after a width change.
        /// </summary>
        private FlowLayoutPanel _stack;      // everything lives in one scrolling column
        private FlowLayoutPanel _statFlow;

        /// <summary>
        /// Font for the word-by-word panels. If the passage (or what was typed) contains Devanagari,
        /// a Unicode Hindi font is used; other Hindi text uses the installed DevLys / Kruti Dev family.
        /// The raw side (`WordResult.ExpectedRaw` / `TypedRaw`) is preferred, falling back to the transliteration.
        /// </summary>
        private Font WordListFont(bool original)
        {
            // Non-Hindi reports always get an 11 pt UI font. The scan below runs only for Hindi.
            if (!_r.Hindi) return new Font("Segoe UI", 11F);
            bool devanagari = false;
            try
            {
                // Searches every word on the requested side for any character in the Unicode
                // Devanagari block (U+0900–U+097F). The first hit ends both loops, and a failure
                // while scanning leaves the flag false.
                foreach (TypingGrader.WordResult w in _r.Details)
                {
                    // Prefers the raw text and falls back to the other property when the raw value
                    // is null. Null or empty words are skipped.
                    string t = original ? (w.ExpectedRaw ?? w.Expected) : (w.TypedRaw ?? w.Typed);
                    if (string.IsNullOrEmpty(t)) continue;
                    foreach (char ch in t)
                        if (ch >= '\u0900' && ch <= '\u097F') { devanagari = true; break; }
                    if (devanagari) break;
                }
            }
            catch { }
            if (devanagari)
            {
                // the passage itself is Unicode Hindi
                foreach (string f in new string[] { "Mangal", "Nirmala UI", "Aparajita", "Kokila", "Utsaah" })
                {
                    string rf = FontInstaller.ResolveFamily(f);
                    if (!string.IsNullOrEmpty(rf)) return new Font(rf, 13F);
                }
                return new Font("Mangal", 13F);
            }
            // Kruti Dev / DevLys — prefer the actually-installed family
            string hinFamily = FontInstaller.ResolveFamily("DevLys 010");
            if (string.IsNullOrEmpty(hinFamily)) hinFamily = FontInstaller.ResolveFamily("Kruti Dev 010");
            return new Font(string.IsNullOrEmpty(hinFamily) ? "DevLys 010" : hinFamily, 15F);
        }

        /// <summary>Full Errors displayed = the "full errors" count + the Additions.</summary>
        private int FullErrorCount { get { return _r.FullErrors + _r.Additions; } }

        protected override CreateParams CreateParams
        {
            get
            {
                // 0x02000000 = WS_EX_COMPOSITED — paints bottom-up to reduce flicker.
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        /// <summary>
        /// Turns on the protected `DoubleBuffered` property through reflection for this control
        /// and, recursively, for all its current children. Text boxes are left alone, but their
        /// children are still visited. Reflection errors are swallowed so one control cannot stop
        /// the walk.
        /// </summary>
        private static void EnableDoubleBuffer(Control c)
        {
            try
            {
                if (!(c is TextBoxBase))
                {
                    PropertyInfo pi = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (pi != null) pi.SetValue(c, true, null);
                }
            }
            catch { }
            // Recursion only reaches controls that exist at call time, which is why `BuildUi`
            // calls this after every section has been added.
            foreach (Control child in c.Controls) EnableDoubleBuffer(child);
        }

        public TypingResultForm(string title, TypingGrader.Report r)
        {
            _r = r;
            _testTitle = title;
            Text = "Result — " + title;
            StartPosition = FormStartPosition.CenterScreen;
            // Starting maximized means the first Resize of the scroll host already gives the full
            // width, so `fitCol` sizes every section to the screen.
            WindowState = FormWindowState.Maximized;   // the header + every panel wrap to the new width
            MinimumSize = new Size(1000, 700);
            BackColor = Bg;
            Font = new Font("Segoe UI", 10F);
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // A missing or unreadable icon file is ignored and the default icon stays.
            try { Icon = new Icon("app.ico"); } catch { }
            // `BuildUi` runs last so the form's font and colours are already set when the child
            // controls are created.
            BuildUi();
        }

        /// <summary>Close button that ignores the Space key.</summary>
        private sealed class MouseOnlyCloseButton : Button
        {
            /// <summary>
            /// A Button fires Click when Space is released. Suppressing Space on both key down and
            /// key up means a Space press while Close has focus neither clicks it nor shows it
            /// pressed. Enter still works through `AcceptButton`.
            /// </summary>
            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Space) { e.SuppressKeyPress = true; return; }
                base.OnKeyDown(e);
            }
            protected override void OnKeyUp(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Space) { e.SuppressKeyPress = true; return; }
                base.OnKeyUp(e);
            }
        }

        /// <summary>
        /// A scrolling panel that does NOT scroll the view to the focused control.
        /// </summary>
        private sealed class TopScrollPanel : Panel
        {
            public TopScrollPanel()
            {
                AutoScroll = true;
                DoubleBuffered = true;
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }
            /// <summary>
            /// Returning the current display location makes WinForms leave the scroll position
            /// unchanged when a child gets focus, instead of scrolling that child into view.
            /// </summary>
            protected override Point ScrollToControl(Control activeControl)
            {
                return DisplayRectangle.Location;
            }
        }

        /// <summary>Double-buffered, resize-redrawn Panel — the building block used for every card on this screen.</summary>
        private sealed class SmoothPanel : Panel
        {
            public SmoothPanel()
            {
                DoubleBuffered = true;
                // `ResizeRedraw` repaints the whole panel on every size change, so the rounded
                // outlines drawn in Paint are redrawn at the new size.
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }
        }

        private void BuildUi()
        {
            // The footer docks to the bottom and is added after the scroll host. Docking is
            // processed from the last-added control backwards, so the footer claims its 64 px
            // before the Fill scroll host takes the rest.
            Panel foot = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 64,
                BackColor = Color.White
            };
            // `TabStop` is false, so keyboard focus never lands on Export. Focus stays on Close,
            // which `Shown` focuses.
            Button export = new Button
            {
                Text = "Export PDF",
                Size = new Size(160, 40),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                ForeColor = Purple,
                Font = new Font("Segoe UI", 10.5F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                TabStop = false
            };
            export.FlatAppearance.BorderColor = Purple;
            export.FlatAppearance.BorderSize = 1;
            export.Click += delegate { ExportPdf(); };
            MouseOnlyCloseButton close = new MouseOnlyCloseButton
            {
                Text = "Close",
                Size = new Size(CardH, 40),
                FlatStyle = FlatStyle.Flat,
                BackColor = Purple,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10.5F, FontStyle.Bold)
            };
            close.FlatAppearance.BorderSize = 0;
            close.Click += delegate { Close(); };
            Label footBrand = new Label
            {
                Text = "obdelor.in  ·  RSSB LDC / CPCT typing & efficiency practice   ·   engine v3",
                AutoSize = true,
                ForeColor = Muted,
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold)
            };
            // Centres the two buttons as a group: for a 1200 px footer, total width is 160 + 12 +
            // 150 = 322 and the group starts at x = 439. The top of 12 centres the 40 px buttons
            // in the 64 px bar, and the brand label sits at the left edge, vertically centred.
            foot.Resize += delegate
            {
                int totalW = export.Width + CardGap + close.Width;
                int startX = (foot.Width - totalW) / 2;
                export.Location = new Point(startX, CardGap);
                close.Location = new Point(startX + export.Width + CardGap, CardGap);
                footBrand.Location = new Point(16, (foot.Height - footBrand.Height) / 2);
            };
            foot.Controls.Add(export);
            foot.Controls.Add(close);
            foot.Controls.Add(footBrand);
            // Enter closes the window through `AcceptButton`. Space is blocked by the button
            // subclass.
            AcceptButton = close;

            // One scroll host for the whole window.
            TopScrollPanel scroller = new TopScrollPanel { Dock = DockStyle.Fill, BackColor = Bg, Padding = new Padding(18, 14, 18, 14) };
            // Top-down with no wrapping, so each section sits on its own row. `AutoSize` lets the
            // column grow with its content, and the scroll host scrolls when it is taller than the
            // window.
            _stack = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BackColor = Bg };
            _stack.Controls.Add(HeaderCard());
            _statFlow = StatGrid();
            // Any layout of the stat grid, including one caused by a card changing height,
            // recomputes the grid height from the tallest card.
            _statFlow.Layout += delegate { LayoutStats(_statFlow.Width); };
            _stack.Controls.Add(_statFlow);
            // With default rules the breakdown has 7 rows, giving a content height of 7 × 34 + 10
            // = 248 px. `Collapsible` adds its 46 px header and 18 px of padding, for 312 px when
            // open.
            _stack.Controls.Add(Collapsible("Error Breakdown", ErrorBreakdown(), BreakdownRows() * 34 + 10, true));
            _stack.Controls.Add(TextCompare());
            scroller.Controls.Add(_stack);
            // pin the column width so every panel spans the page; re-pin on resize / first show
            Action fitCol = delegate
            {
                int rw = Math.Max(660, scroller.ClientSize.Width - scroller.Padding.Horizontal - 24);
                foreach (Control ctrl in _stack.Controls)
                {
                    ctrl.Width = rw;
                    // The stat grid is re-measured immediately with the new width, because its
                    // height depends on how many 248 px columns fit.
                    if (ReferenceEquals(ctrl, _statFlow)) LayoutStats(rw);
                }
            };
            scroller.Resize += delegate { fitCol(); };
            // Running on handle creation as well as on resize makes the first layout happen even
            // if no resize follows.
            scroller.HandleCreated += delegate { fitCol(); };

            Controls.Add(scroller);
            Controls.Add(foot);

            // Apply double buffering recursively to every child control.
            EnableDoubleBuffer(this);

            // The scroll position is reset before and after focusing Close, so the focus change
            // cannot leave the view scrolled away from the header. Any exception here is ignored.
            Shown += delegate { try { scroller.AutoScrollPosition = new Point(0, 0); close.Focus(); scroller.AutoScrollPosition = new Point(0, 0); } catch { } };
        }

        /// <summary>Export the current result + word-by-word comparison to a PDF report.</summary>
        private void ExportPdf()
        {
            // The wait cursor is restored in `finally` whether the export succeeds or fails.
            // Failures are reported in a message box with the exception text rather than
            // propagated.
            try { Cursor = Cursors.WaitCursor; TypingResultPdf.Export(this, _testTitle, _r); }
            catch (Exception ex) { MessageBox.Show(this, "PDF export नहीं हो पाया।\n\n" + ex.Message, "Export failed", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { Cursor = Cursors.Default; }
        }

        /// <summary>
        /// Sets the stat grid's height to fit all cards at a given width; the FlowLayoutPanel
        /// itself places them. Example: at 1000 px, cols = 992 / 248 = 4, and 11 cards give rows =
        /// 3. With 150 px cards the height is 3 × 162 + 6 = 492.
        /// </summary>
        private void LayoutStats(int width)
        {
            // Can be called from the Layout handler before `_statFlow` is assigned or has cards,
            // so both cases return early.
            if (_statFlow == null) return;
            int n = _statFlow.Controls.Count;
            if (n == 0) return;
            int cardH = CardH;
            // The row height comes from the tallest card, because each card grows to fit its
            // wrapped description.
            foreach (Control c in _statFlow.Controls) if (c.Height > cardH) cardH = c.Height;
            // At least one column is used even when the width is smaller than one card.
            int cols = Math.Max(1, (width - 8) / (CardW + CardGap));
            int rows = (n + cols - 1) / cols;
            _statFlow.Height = rows * (cardH + CardGap) + 6;
        }

        // ============================================================
        //  HEADER — gradient with the marks
        // ============================================================
        private Control HeaderCard()
        {
            // The starting height of 178 is replaced by `layoutBand`, which fits the height to the
            // left-hand label stack with a minimum of 160.
            SmoothPanel p = new SmoothPanel { Height = 178, Margin = new Padding(0, 0, 0, 14), BackColor = Bg };
            p.Paint += delegate(object s, PaintEventArgs e)
            {
                // Skips painting while the panel is too narrow for a 16 px corner radius.
                if (p.Width < 10) return;
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Rectangle rc = new Rectangle(0, 0, p.Width - 1, p.Height - 1);
                using (GraphicsPath path = UI.Round(rc, 16))
                using (LinearGradientBrush lb = new LinearGradientBrush(rc, Purple, Purple2, 12F))
                    g.FillPath(lb, path);
            };

            Label brand = HeadLabel("ObdeLor.in", 15F, FontStyle.Bold, Color.White);
            Label brandSub = HeadLabel("Word · Excel · Typing  Practice Software", 8.5F, FontStyle.Regular, Color.FromArgb(224, 216, 255));

            Label cap = HeadLabel("Marks Obtained", 10.5F, FontStyle.Bold, Color.FromArgb(228, 220, 255));
            // Marks always show two decimals; the maximum drops trailing zeros. Example: 37.5 out
            // of 50 reads "37.50 / 50".
            Label big = HeadLabel(_r.Marks.ToString("0.00") + " / " + _r.MaxMarks.ToString("0.##"), 26F, FontStyle.Bold, Color.White);
            // Default rules show correct words and marks per word. Otherwise the report's own
            // formula text is shown.
            Label sub = HeadLabel(
                _r.DefaultRules
                    ? "Correct Words: " + _r.CorrectWords + " / " + _r.TotalWords + "   (" + _r.MarksPerWord.ToString("0.####") + " marks per word)"
                    : "अंक: " + _r.MarksFormula,
                10F, FontStyle.Regular, Color.FromArgb(228, 220, 255));
            // Under default rules the pass line shows either the net-speed threshold or the pass
            // mark, depending on `WpmMode`. Otherwise it shows the report's pass-rule text.
            Label pm = HeadLabel(
                _r.DefaultRules
                    ? (_r.WpmMode ? "Qualify Speed: " + _r.QualifyWpm + " WPM (Net)" : "Passing Marks: " + _r.PassMarks.ToString("0.##"))
                    : "Pass: " + _r.PassRule,
                10.5F, FontStyle.Bold, Color.White);

            Label pill = new Label
            {
                Text = _r.Pass ? "PASSED" : "FAILED",
                AutoSize = false,
                Size = new Size(112, 32),
                BackColor = _r.Pass ? Green : Red,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter
            };

            Label[] all = new Label[] { cap, big, sub, pm, brand, brandSub };
            // Stacks the left-hand labels top-down from each one's current bottom. It then fits
            // the panel height to the stack and right-aligns the pass line and the PASSED/FAILED
            // pill 28 px from the right edge.
            Action layoutBand = delegate
            {
                brand.Location = new Point(26, 14);
                brandSub.Location = new Point(27, brand.Bottom + 1);
                cap.Location = new Point(26, brandSub.Bottom + CardGap);
                big.Location = new Point(24, cap.Bottom + 4);
                sub.Location = new Point(26, big.Bottom + 6);
                int needH = sub.Bottom + 18;
                // Changing the height raises Resize and calls this again. On that pass the height
                // already matches, so the recursion stops.
                if (p.Height != needH) p.Height = Math.Max(160, needH);
                pm.Location = new Point(p.Width - pm.Width - 28, 22);
                pill.Location = new Point(p.Width - pill.Width - 28, pm.Bottom + 10);
            };
            // Auto-sized labels change size once their font is measured, so every size change
            // re-runs the layout.
            foreach (Label l in all) l.SizeChanged += delegate { layoutBand(); };
            p.Resize += delegate { layoutBand(); p.Invalidate(); };
            p.HandleCreated += delegate { layoutBand(); };

            p.Controls.AddRange(new Control[] { brand, brandSub, cap, big, sub, pm, pill });
            return p;
        }

        private static Label HeadLabel(string text, float size, FontStyle style, Color color)
        {
            return new Label { Text = text, AutoSize = true, BackColor = Color.Transparent, ForeColor = color, Font = new Font("Segoe UI", size, style) };
        }

        // ============================================================
        //  STAT GRID — one accent-dot card per metric
        // ============================================================
        private FlowLayoutPanel StatGrid()
        {
            // Starts one row high (162 px). `LayoutStats` replaces this height once the real width
            // is known.
            FlowLayoutPanel flow = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = true, AutoSize = false, Height = 162, BackColor = Bg, Margin = new Padding(0, 0, 0, 8) };

            // Full Errors first — covers wrong words, spelling, repetition, fragments and extras.
            flow.Controls.Add(Stat("Full Errors", FullErrorCount.ToString(), Red, "गलत शब्द, spelling, repetition, अधूरे शब्द, extra शब्द"));
            // Default rules show an integer error total. Otherwise the report's mistake text is
            // shown, with the count of forgiven mistakes appended when it is above zero.
            if (_r.DefaultRules)
                flow.Controls.Add(Stat("Total Errors", _r.TotalErrors.ToString(), Ink, "सभी गलतियों का जोड़ (छूटे शब्द इसमें शामिल नहीं)"));
            else
                flow.Controls.Add(Stat("Total Errors", _r.MistakesText + (_r.IgnoredMistakes > 0 ? "  (" + _r.IgnoredMistakes.ToString("0.##") + " माफ़)" : ""), Ink, "exam के नियम से — आधी गलती = ½ (नीचे हर तरह की गलती का हिसाब)"));
            flow.Controls.Add(Stat("Error Percentage", _r.ErrorPercent.ToString("0.#") + " %", Color.FromArgb(230, 120, 20), _r.DefaultRules ? "Total Errors ÷ Words Typed × 100" : _r.ErrorFormula));
            flow.Controls.Add(Stat("Backspace Pressed", _r.Backspaces.ToString(), Color.FromArgb(120, 90, 200), "कितनी बार backspace दबाया"));
            flow.Controls.Add(Stat("Words Typed", _r.TypedWords.ToString(), Ink, "Space से अलग हुए शब्द"));
            flow.Controls.Add(Stat("Correct Words Typed", _r.CorrectWords.ToString(), Green, "बिलकुल सही शब्द — इन्हीं के marks मिलते हैं"));
            // Under default rules the speeds are rounded to whole numbers with `Math.Round`, which
            // rounds halves to even (42.5 shows 42). Otherwise two decimals are kept.
            flow.Controls.Add(Stat("Gross WPM", (_r.DefaultRules ? Math.Round(_r.GrossWpm).ToString() : _r.GrossWpm.ToString("0.##")) + " WPM", Blue, _r.DefaultRules ? "Words Typed ÷ Time (min)" : _r.GrossFormula));
            flow.Controls.Add(Stat("Net WPM", (_r.DefaultRules ? Math.Round(_r.NetWpm).ToString() : _r.NetWpm.ToString("0.##")) + " WPM", Green, _r.DefaultRules ? "(Words Typed − Errors) ÷ Time" : _r.NetFormula));
            // Accuracy of 95 % or more is coloured green; anything lower is orange.
            flow.Controls.Add(Stat("Accuracy", _r.Accuracy.ToString("0.0") + " %", _r.Accuracy >= 95 ? Green : Color.FromArgb(230, 120, 20), "(Words Typed − Errors) ÷ Words Typed × 100"));
            flow.Controls.Add(Stat("Test Duration", _r.DurationText, Ink, "Test में लगा समय"));
            // The qualification card is always the last of the 11 cards in the grid.
            flow.Controls.Add(QualCard());
            return flow;
        }

        private Control Stat(string caption, string value, Color valueColor, string desc)
        {
            // The panel background matches the page, so the area outside the rounded white shape
            // painted below blends in.
            SmoothPanel c = new SmoothPanel { Width = CardW, Height = CardH, Margin = new Padding(0, 0, CardGap, CardGap), BackColor = Bg };
            c.Paint += delegate(object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, c.Width - 1, c.Height - 1), 12))
                {
                    using (SolidBrush b = new SolidBrush(Color.White)) g.FillPath(b, path);
                    using (Pen pen = new Pen(CardLine)) g.DrawPath(pen, path);
                }
                // A 9 px dot in the value colour sits left of the caption, which is why the
                // caption starts at x = 30.
                using (SolidBrush d = new SolidBrush(valueColor)) g.FillEllipse(d, 15, 17, 9, 9);
            };
            Label capLbl = new Label { Text = caption, AutoSize = true, BackColor = Color.Transparent, ForeColor = Color.FromArgb(70, 78, 98), Font = new Font("Segoe UI", 9F, FontStyle.Bold), Location = new Point(30, CardGap) };
            Label valLbl = new Label { Text = value, AutoSize = true, BackColor = Color.Transparent, ForeColor = valueColor, Font = new Font("Segoe UI", 17F, FontStyle.Bold) };
            Label descLbl = new Label { Text = desc, AutoSize = true, BackColor = Color.Transparent, ForeColor = Muted, Font = new Font("Segoe UI", 8F), MaximumSize = new Size(CardW - 30, 0) };
            // Stacks caption, value and description, and re-wraps the description at the card
            // width minus 30 (at least 80). The card height is set to the description bottom plus
            // 12. A height change alters the grid layout, which triggers `LayoutStats`.
            EventHandler repos = delegate
            {
                capLbl.Location = new Point(30, CardGap);
                valLbl.Location = new Point(15, capLbl.Bottom + 4);
                descLbl.MaximumSize = new Size(Math.Max(80, c.Width - 30), 0);
                descLbl.Location = new Point(16, valLbl.Bottom + 6);
                int needH = descLbl.Bottom + CardGap;
                if (c.Height != needH) { c.Height = needH; c.Invalidate(); }
            };
            capLbl.SizeChanged += repos; valLbl.SizeChanged += repos; descLbl.SizeChanged += repos;
            c.HandleCreated += repos;
            c.Resize += delegate { c.Invalidate(); };
            c.Controls.AddRange(new Control[] { capLbl, valLbl, descLbl });
            return c;
        }

        private Control QualCard()
        {
            // The pass flag is captured once, and both the fill colour and the texts follow it.
            bool pass = _r.Pass;
            SmoothPanel c = new SmoothPanel { Width = CardW, Height = CardH, Margin = new Padding(0, 0, CardGap, CardGap), BackColor = Bg };
            c.Paint += delegate(object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Unlike the stat cards, this card is filled solid green or red with no border.
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, c.Width - 1, c.Height - 1), 12))
                using (SolidBrush b = new SolidBrush(pass ? Green : Red))
                    g.FillPath(b, path);
            };
            Label capLbl = new Label { Text = "Qualification", AutoSize = true, BackColor = Color.Transparent, ForeColor = Color.FromArgb(255, 238, 238), Font = new Font("Segoe UI", 9F, FontStyle.Bold), Location = new Point(16, CardGap) };
            Label valLbl = new Label { Text = pass ? "Qualified" : "Not Qualified", AutoSize = true, BackColor = Color.Transparent, ForeColor = Color.White, Font = new Font("Segoe UI", 15F, FontStyle.Bold) };
            // The ≥ / < sign is picked from the pass flag, not by comparing the two numbers shown.
            // Example: "Net Speed 31.2 ≥ 30 WPM". Non-default rules join the report's rule lines
            // on one line.
            Label descLbl = new Label
            {
                Text = _r.DefaultRules
                    ? (_r.WpmMode ? "Net Speed " + _r.NetWpm.ToString("0.0") + (pass ? " ≥ " : " < ") + _r.QualifyWpm + " WPM" : "Marks " + _r.Marks.ToString("0.00") + (pass ? " ≥ " : " < ") + _r.PassMarks.ToString("0.##"))
                    : string.Join("   ·   ", _r.RuleLines.ToArray()),
                AutoSize = true, BackColor = Color.Transparent, ForeColor = Color.FromArgb(255, 228, 228), Font = new Font("Segoe UI", 8.4F)
            };
            // Same stacking as the stat cards, but the description has no width limit, so long
            // rule text widens the label rather than wrapping.
            EventHandler repos = delegate
            {
                capLbl.Location = new Point(16, CardGap);
                valLbl.Location = new Point(15, capLbl.Bottom + 4);
                descLbl.Location = new Point(16, valLbl.Bottom + 6);
                int needH = descLbl.Bottom + CardGap;
                if (c.Height != needH) { c.Height = needH; c.Invalidate(); }
            };
            capLbl.SizeChanged += repos; valLbl.SizeChanged += repos; descLbl.SizeChanged += repos;
            c.HandleCreated += repos;
            c.Resize += delegate { c.Invalidate(); };
            c.Controls.AddRange(new Control[] { capLbl, valLbl, descLbl });
            return c;
        }

        /// <summary>Rounded white panel with a clickable header toggle; the body (open or closed by default) holds `content`.</summary>
        private Control Collapsible(string title, Control content, int contentHeight, bool openByDefault)
        {
            // Collapsible card: a 46 px clickable header over a body holding `content`. The total
            // height switches between 46 and `openH` without measuring the content.
            SmoothPanel wrap = new SmoothPanel { Margin = new Padding(0, 0, 0, CardGap), BackColor = Bg };

            SmoothPanel headBtn = new SmoothPanel { Dock = DockStyle.Top, Height = 46, BackColor = Color.White, Cursor = Cursors.Hand };
            // The body is added before the header. Docking is processed from the last-added
            // control, so the Top header is placed first and the Fill body takes the remaining
            // space.
            Panel body = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Visible = openByDefault, Padding = new Padding(20, 4, 20, 14) };
            content.Dock = DockStyle.Fill;
            body.Controls.Add(content);

            bool open = openByDefault;
            // `contentHeight` is supplied by the caller and must cover the content. Body padding
            // adds 18 px.
            int openH = 46 + contentHeight + body.Padding.Vertical;
            wrap.Height = open ? openH : 46;

            wrap.Paint += delegate(object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, wrap.Width - 1, wrap.Height - 1), 12))
                {
                    using (SolidBrush b = new SolidBrush(Color.White)) g.FillPath(b, path);
                    using (Pen pen = new Pen(CardLine)) g.DrawPath(pen, path);
                }
            };
            // The header paints its blue dot, the title and the current open or closed label on
            // every paint. The click handler repaints it after each toggle.
            headBtn.Paint += delegate(object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (SolidBrush b = new SolidBrush(Blue)) g.FillEllipse(b, 20, 18, 10, 10);
                TextRenderer.DrawText(g, title, new Font("Segoe UI", 10.5F, FontStyle.Bold), new Point(38, 13), Ink);
                TextRenderer.DrawText(g, open ? "▲  छिपाएँ" : "▼  दिखाएँ", new Font("Segoe UI", 8.5F, FontStyle.Bold), new Rectangle(headBtn.Width - 110, 15, 96, 18), Muted, TextFormatFlags.Right);
            };
            // Toggling shows or hides the body and resizes the wrapper. The wrapper's height
            // change lets the parent column reflow the sections below it.
            headBtn.Click += delegate
            {
                open = !open;
                body.Visible = open;
                wrap.Height = open ? openH : 46;
                headBtn.Invalidate();
                wrap.Invalidate();
            };
            headBtn.Resize += delegate { headBtn.Invalidate(); };
            wrap.Resize += delegate { wrap.Invalidate(); };

            wrap.Controls.Add(body);
            wrap.Controls.Add(headBtn);
            return wrap;
        }

        /// <summary>
        /// Must equal the number of `Row` calls in `ErrorBreakdown`: 7 fixed rows plus one per kind
        /// count when the rules are not the defaults.
        /// </summary>
        private int BreakdownRows() { return 7 + (_r.DefaultRules ? 0 : _r.KindCounts.Count); }

        private Control ErrorBreakdown()
        {
            int rows = BreakdownRows();
            // The row count and one 32 px absolute row style per row come from `BreakdownRows`, so
            // the table and the collapsible height in `BuildUi` agree.
            TableLayoutPanel t = new TableLayoutPanel { ColumnCount = 3, RowCount = rows, BackColor = Color.White, Dock = DockStyle.Fill };
            // Adds the name chip, count and description as three cells. The table fills cells left
            // to right, row by row, so the order of calls gives the order of the rows.
            Action<string, int, Color, string, bool> Row = delegate(string name, int count, Color chip, string desc, bool isError)
            {
                t.Controls.Add(new Label { Text = "  " + name, Dock = DockStyle.Fill, BackColor = chip, ForeColor = Ink, Font = new Font("Segoe UI", 9F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Margin = new Padding(0, 0, 8, 4) });
                // Error rows show their count in red when above zero and in green at zero.
                // Informational rows (omissions, correct words, the unfinished part) use the plain
                // text colour.
                t.Controls.Add(new Label { Text = count.ToString(), Dock = DockStyle.Fill, ForeColor = isError ? (count > 0 ? Red : Green) : Ink, Font = new Font("Segoe UI", 11F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Margin = new Padding(0, 0, 8, 4) });
                t.Controls.Add(new Label { Text = desc, Dock = DockStyle.Fill, ForeColor = Muted, Font = new Font("Segoe UI", 8.6F), TextAlign = ContentAlignment.MiddleLeft, Margin = new Padding(0, 0, 0, 4), AutoEllipsis = true });
            };

            t.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190));
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 64));
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            for (int i = 0; i < rows; i++) t.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));

            Row("Omission", _r.Omissions, HlOmission, "बीच में छोड़े गए शब्द — सिर्फ दिखाने के लिए, गलती में नहीं गिने जाते", false);
            Row("Full Error", FullErrorCount, HlFull, "गलत शब्द / spelling / repetition / अधूरा शब्द / extra शब्द", true);
            Row("Capitalization", _r.CapitalErrors, HlCaps, "छोटा-बड़ा अक्षर गलत (India ≠ india)", true);
            Row("Spacing Error", _r.SpacingErrors, HlSpacing, "Space छूट गया या extra space लगा", true);
            Row("टंकण का तरीका", _r.ImproperTyping, HlImproper, "शब्द दिखने में सही, पर अक्षर ज़्यादा keys से बनाया — पूरा शब्द गलत (प = i सही, Ik गलत)", true);
            Row("सही शब्द", _r.CorrectWords, Color.FromArgb(220, 245, 228), "इन्हीं के marks मिलते हैं", false);
            Row("बचा हुआ हिस्सा", _r.NotTyped, HlNotTyped, "समय खत्म — यह गलती में नहीं गिना जाता", false);
            // कार्यालय ट्रेनर: same breakdown using the exam's per-kind error COUNTS
            if (!_r.DefaultRules)
                foreach (KeyValuePair<string, int> kv in _r.KindCounts)
                {
                    // A kind missing from `KindWeights` leaves the weight at 0. Its row is then
                    // labelled as not counted and drawn as a non-error row.
                    double w;
                    _r.KindWeights.TryGetValue(kv.Key, out w);
                    // Example: weight 0.5 reads "each one = 0.5 mistake", and weight 1 uses the
                    // fixed single-mistake text.
                    string rule = w == 0 ? "गलती नहीं मानी" : (w == 1 ? "हर एक = 1 गलती" : "हर एक = " + w.ToString("0.##") + " गलती");
                    // For transpositions the weight is stated per pair, and this text replaces the
                    // one chosen above whatever the weight.
                    if (kv.Key == "transposition") rule = "हर जोड़ा = " + w.ToString("0.##") + " गलती";
                    Row("• " + TypingGrader.KindName(kv.Key), kv.Value, Color.FromArgb(240, 240, 248), "exam के नियम से: " + rule, w > 0);
                }
            return t;
        }

        private Control TextCompare()
        {
            // Two equal columns with 7 px inner margins give a 14 px gap between the passage card
            // and the typed-text card. Both cards are docked to fill the 430 px row.
            TableLayoutPanel row = new TableLayoutPanel
            {
                ColumnCount = 2, RowCount = 1, Height = 430, Margin = new Padding(0, 0, 0, 14), BackColor = Bg,
                ColumnStyles = { new ColumnStyle(SizeType.Percent, 50F), new ColumnStyle(SizeType.Percent, 50F) },
                RowStyles = { new RowStyle(SizeType.Percent, 100F) }
            };
            Control a = TextCard("Original Text  —  दिया गया passage", true);
            Control b = TextCard("Your Typed Text  —  आपने जो लिखा", false);
            a.Dock = DockStyle.Fill; a.Margin = new Padding(0, 0, 7, 0);
            b.Dock = DockStyle.Fill; b.Margin = new Padding(7, 0, 0, 0);
            row.Controls.Add(a, 0, 0);
            row.Controls.Add(b, 1, 0);
            return row;
        }

        /// <summary>A rounded panel with a header, the word-by-word list and a colour legend below it.</summary>
        private Control TextCard(string title, bool original)
        {
            // The card fills its table cell, so the initial 290 px height is overridden.
            SmoothPanel wrap = new SmoothPanel { Height = 290, Margin = new Padding(0, 0, 0, 14), BackColor = Bg };
            wrap.Paint += delegate(object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, wrap.Width - 1, wrap.Height - 1), 12))
                {
                    using (SolidBrush b = new SolidBrush(Color.White)) g.FillPath(b, path);
                    using (Pen pen = new Pen(CardLine)) g.DrawPath(pen, path);
                }
            };
            wrap.Resize += delegate { wrap.Invalidate(); };

            Label header = new Label { Text = title, Dock = DockStyle.Top, Height = 40, BackColor = Color.Transparent, ForeColor = Ink, Font = new Font("Segoe UI", 10.5F, FontStyle.Bold), Padding = new Padding(20, 0, 0, 0), TextAlign = ContentAlignment.MiddleLeft };
            // The legend shows only the colours its own list can contain: omission and unfinished
            // tints on the passage side, and error tints on the typed side.
            FlowLayoutPanel legend = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(18, 6, 18, 6), BackColor = Color.Transparent, WrapContents = true, AutoScroll = false };
            if (original)
            {
                legend.Controls.Add(Chip("Omission — छूटे शब्द (गलती में नहीं)", HlOmission));
                legend.Controls.Add(Chip("बचा हुआ हिस्सा (गलती नहीं)", HlNotTyped));
            }
            else
            {
                legend.Controls.Add(Chip("Full Error", HlFull));
                legend.Controls.Add(Chip("Capitalization", HlCaps));
                legend.Controls.Add(Chip("Spacing", HlSpacing));
                legend.Controls.Add(Chip("टंकण का तरीका", HlImproper));
            }

            // word-by-word comparison panel
            WordListView view = new WordListView { BackColor = Color.FromArgb(250, 251, 253), ForeColor = Color.Black, Font = WordListFont(original), Dock = DockStyle.Fill };


            Panel inner = new Panel { Dock = DockStyle.Fill, Padding = new Padding(18, 2, 18, 6), BackColor = Color.Transparent };
            inner.Controls.Add(view);
            // Added fill first, then bottom, then top. With reverse-order docking, the header and
            // legend take their strips first and the word list fills the middle.
            wrap.Controls.Add(inner);
            wrap.Controls.Add(legend);
            wrap.Controls.Add(header);

            // Filled after the font is set on the view.
            FillHighlighted(view, original);
            return wrap;
        }

        private static Control Chip(string text, Color color)
        {
            return new Label { Text = "  " + text + "  ", AutoSize = true, BackColor = color, ForeColor = Color.FromArgb(40, 46, 66), Font = new Font("Segoe UI", 8F, FontStyle.Bold), Padding = new Padding(4, 5, 4, 5), Margin = new Padding(0, 0, 8, 4) };
        }

        /// <summary>Fill the word-by-word list with each word and the highlight colour of its error category
        /// (empty for words that get no highlight).</summary>
        private void FillHighlighted(WordListView view, bool original)
        {
            // The two lists are kept parallel: entry i of `highlight` is the colour for word i in
            // `lines`.
            List<string> lines = new List<string>();
            List<Color> highlight = new List<Color>();
            foreach (TypingGrader.WordResult w in _r.Details)
            {
                // Hindi passages show the raw side (`ExpectedRaw` / `TypedRaw`); others show the plain words.
                string raw = _r.Hindi ? (original ? w.ExpectedRaw : w.TypedRaw) : (original ? w.Expected : w.Typed);
                // Entries with no text on this side are skipped entirely, so the two lists can
                // differ in length and order from `Details`.
                if (raw == null) continue;
                Color hl = Color.Empty;
                // The passage side only tints omissions and the unfinished part. The typed side
                // tints only error categories, and any other category keeps `Color.Empty`.
                if (original)
                {
                    if (w.Category == TypingGrader.Cat.Omission) hl = HlOmission;
                    else if (w.Category == TypingGrader.Cat.NotTyped) hl = HlNotTyped;
                }
                else
                {
                    switch (w.Category)
                    {
                        // Additions share the full-error colour, matching their inclusion in
                        // `FullErrorCount`.
                        case TypingGrader.Cat.FullError: case TypingGrader.Cat.Addition: hl = HlFull; break;
                        case TypingGrader.Cat.Capitalization: hl = HlCaps; break;
                        case TypingGrader.Cat.Spacing: hl = HlSpacing; break;
                        case TypingGrader.Cat.ImproperTyping: hl = HlImproper; break;
                    }
                }
                lines.Add(raw); highlight.Add(hl);
            }
            // The view receives both lists together, after every word has been classified.
            view.SetWords(lines, highlight);
        }
    }
}
