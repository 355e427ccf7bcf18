/*
 * Builds a progress window from every stored attempt: either an empty-state card, or a header, a
 * row of four score cards, a score chart and a list of weak topics. Each card is a panel whose
 * Paint handler draws everything from values captured when the card is built, and Resize handlers
 * re-layout or repaint it. Practice buttons in the header and the weak-topic rows both call
 * StartSmart. StartSmart builds a set through SmartPractice, asks the user to confirm, stores the
 * exercise and minutes in Pending and PendingMinutes, and closes with DialogResult.OK so the
 * caller can start it. ProgressStore supplies the summaries, weak topics and wrong-word counts,
 * all computed from the same attempt list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// "मेरी प्रगति" — score history graph + weak topics + smart practice build.
    /// </summary>
    internal sealed class ProgressForm : Form
    {
        /// <summary>
        /// One colour per kind, reused by the header buttons, score cards, chart series and
        /// weak-topic rows, so each kind looks the same everywhere.
        /// </summary>
        static readonly Color CHi    = Color.FromArgb(214, 112, 0);   // hindi typing
        static readonly Color CEn    = Color.FromArgb(102, 74, 222);  // english typing
        static readonly Color CWord  = Color.FromArgb(41, 87, 164);
        static readonly Color CExcel = Color.FromArgb(16, 124, 65);
        /// <summary>
        /// Marks a last score below 9, a falling trend arrow, the chart pass line and weak topics
        /// that are not improving.
        /// </summary>
        static readonly Color Bad    = Color.FromArgb(205, 45, 45);

        /// <summary>
        /// Static fonts shared by every instance and never disposed. Layout heights come from
        /// measuring "Ay" in these fonts, so changing a size here moves everything built from them.
        /// </summary>
        static readonly Font FTitle = new Font("Segoe UI", 16f, FontStyle.Bold);
        static readonly Font FH = new Font("Segoe UI", 11.5f, FontStyle.Bold);
        static readonly Font FB = new Font("Segoe UI", 9.6f);
        static readonly Font FBB = new Font("Segoe UI", 9.6f, FontStyle.Bold);
        static readonly Font FS = new Font("Segoe UI", 8.6f);
        static readonly Font FBig = new Font("Segoe UI", 21f, FontStyle.Bold);
        static readonly Font FBtn = new Font("Segoe UI", 9.8f, FontStyle.Bold);

        /// <summary>
        /// Exercise list from the caller. It is never null after the constructor and is read by
        /// SmartPractice.Build and Licensed.
        /// </summary>
        readonly List<ExerciseInfo> _pool;
        /// <summary>
        /// Snapshot of attempts loaded once in the constructor and not refreshed while the form is
        /// open. The header takes the final element as the latest attempt, and the chart walks back
        /// from the end, so later entries are treated as newer.
        /// </summary>
        readonly List<ProgressStore.Attempt> _all;

        /// <summary>Exercise chosen by "Smart Practice" — caller starts it.</summary>
        public ExerciseInfo Pending { get; private set; }
        /// <summary>
        /// Set only together with Pending, after the user confirms a set. If the form closes any
        /// other way, both keep their defaults.
        /// </summary>
        public int PendingMinutes { get; private set; }

        public ProgressForm(List<ExerciseInfo> pool)
        {
            // A null pool becomes an empty list, so Licensed returns false and Build receives an
            // empty pool instead of null.
            _pool = pool ?? new List<ExerciseInfo>();
            _all = ProgressStore.All();
            Text = "My Progress — ObdeLor";
            StartPosition = FormStartPosition.CenterParent;
            // Size is the restore size. The window opens maximized and cannot shrink below
            // 1000×660.
            Size = new Size(1240, 800); WindowState = FormWindowState.Maximized; MinimumSize = new Size(1000, 660);
            BackColor = UI.Bg; Font = new Font("Segoe UI", 9.6f);
            // KeyPreview lets the form see Escape before the focused child control does, so Escape
            // closes the window from anywhere in it.
            ShowInTaskbar = false; MinimizeBox = false; KeyPreview = true;
            KeyDown += delegate (object s, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) Close(); };
            // Loads the icon from a file relative to the working directory. Any failure is
            // swallowed and the default icon stays.
            try { Icon = new Icon("app.ico"); } catch { }
            DoubleBuffered = true;

            Panel body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(18, 14, 18, 16), BackColor = UI.Bg };

            // With no attempts at all, only the empty-state panel is shown, and the chart, weak
            // list and score row are never built.
            if (_all.Count == 0)
            {
                body.Controls.Add(Empty());
            }
            else
            {
                TableLayoutPanel mid = new TableLayoutPanel
                {
                    Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, BackColor = UI.Bg
                };
                // The chart gets 56 percent of the width and the weak-topic list gets 44 percent.
                mid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 56f));
                mid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 44f));
                mid.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                mid.Controls.Add(ChartCard(), 0, 0);
                mid.Controls.Add(WeakCard(), 1, 0);
                body.Controls.Add(mid);
                // WinForms docks the last-added control first, so the score row, with
                // DockStyle.Top, claims the top strip and mid fills what remains below it.
                body.Controls.Add(KpiRow());
            }

            // The same docking order applies here: the header, added last, takes the top edge and
            // the body fills the rest.
            Controls.Add(body); Controls.Add(Header());
        }

        // ---------- header ----------
        Control Header()
        {
            string sub;
            // Height is at least 78 px and grows with the fonts. For example, a title 30 px tall
            // plus a subtitle 17 px tall plus 34 gives 81.
            int h = Math.Max(78, TextRenderer.MeasureText("Ay", FTitle).Height + TextRenderer.MeasureText("Ay", FB).Height + 34);
            Panel bar = new Panel { Dock = DockStyle.Top, Height = h, BackColor = Color.White };
            NoFlicker(bar);

            if (_all.Count == 0) sub = "अभी तक कोई test नहीं दिया";
            else
            {
                ProgressStore.Attempt last = _all[_all.Count - 1];
                // The test count skips attempts whose src is "drill". The timestamp still comes
                // from the final attempt in the list, whatever its source.
                int tests = 0; foreach (ProgressStore.Attempt a in _all) if (a.src != "drill") tests++;
                // Uses the invariant culture so month and AM/PM text stay in English on any system
                // locale.
                sub = "कुल " + tests + " test  ·  आख़िरी test: " + last.When.ToString("dd MMM yyyy, hh:mm tt", System.Globalization.CultureInfo.InvariantCulture)
                    + "  ·  यह हिसाब सिर्फ इसी कंप्यूटर का है";
            }

            bar.Paint += delegate (object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                int x = 22, y = 14;
                TextRenderer.DrawText(g, "My Progress", FTitle, new Point(x, y), UI.Ink, TextFormatFlags.NoPrefix);
                y += TextRenderer.MeasureText("Ay", FTitle).Height + 2;
                // The subtitle box stops 760 px short of the bar's right edge, leaving room for
                // the practice buttons, but is never narrower than 100 px. Longer text ends in an
                // ellipsis.
                TextRenderer.DrawText(g, sub, FB,
                    new Rectangle(x + 2, y, Math.Max(100, bar.Width - 760), TextRenderer.MeasureText("Ay", FB).Height + 2),
                    UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                // Draws a one-pixel separator along the bottom edge of the header.
                using (Pen bp = new Pen(UI.Line)) g.DrawLine(bp, 0, bar.Height - 1, bar.Width, bar.Height - 1);
            };

            // Smart Practice buttons on the right, laid out by the bar's Resize.
            Button[] btns = new Button[]
            {
                PracticeButton("हिंदी Typing", CHi, "typing_hi"),
                PracticeButton("English Typing", CEn, "typing_en"),
                PracticeButton("Word", CWord, "word"),
                PracticeButton("Excel", CExcel, "excel")
            };
            Label cap = new Label
            {
                Text = "Smart Practice:", AutoSize = true, Font = FBB, ForeColor = UI.Ink,
                BackColor = Color.White, UseMnemonic = false
            };
            bar.Controls.Add(cap);
            foreach (Button b in btns) bar.Controls.Add(b);
            // Lays the buttons out from right to left, starting 22 px from the edge with 10 px
            // gaps, then places the caption 4 px left of the first button, all vertically centred.
            // For example, a 1200 px bar with four 140 px buttons puts them at x = 588, 738, 888
            // and 1038, and the caption ends at 574.
            bar.Resize += delegate (object s, EventArgs e)
            {
                int right = bar.Width - 22;
                for (int i = btns.Length - 1; i >= 0; i--) { right -= btns[i].Width; btns[i].Location = new Point(right, (bar.Height - btns[i].Height) / 2); right -= 10; }
                cap.Location = new Point(right - cap.Width - 4, (bar.Height - cap.Height) / 2);
                // Repaints so the subtitle's ellipsis width follows the new bar width.
                bar.Invalidate();
            };
            return bar;
        }

        Button PracticeButton(string text, Color c, string kind)
        {
            // Only the two typing kinds read wrong words. Every other kind reads office weak
            // topics.
            bool typing = (kind == "typing_hi" || kind == "typing_en");
            // The have flag only chooses the colour and tooltip. The click always runs StartSmart,
            // which shows its own message when there is nothing to practise.
            bool have = typing ? ProgressStore.WrongWords(_all, kind, 1).Count > 0
                               : ProgressStore.OfficeWeak(_all, kind).Count > 0;
            Button b = new Button
            {
                Text = "★  " + text, Font = FBtn, FlatStyle = FlatStyle.Flat, UseMnemonic = false,
                BackColor = have ? c : Color.FromArgb(214, 218, 230),
                ForeColor = Color.White, Cursor = Cursors.Hand, TabStop = false
            };
            b.FlatAppearance.BorderSize = 0;
            // Button size is the measured text width plus 34 and the text height plus 18, so it
            // fits the label and star at any font scale.
            b.Size = new Size(TextRenderer.MeasureText(b.Text, FBtn).Width + 34, TextRenderer.MeasureText("Ay", FBtn).Height + 18);
            ToolTip tt = new ToolTip();
            tt.SetToolTip(b, typing
                ? (have ? "आपके typing tests के गलत शब्दों से बना छोटा passage — हर शब्द पहले 3 बार, फिर मिलाकर" : "पहले " + text + " के कुछ test दें — फिर आपके गलत शब्दों से practice बनेगी")
                : (have ? "आपके कमज़ोर topics के प्रश्न अलग-अलग exercises से — एक नया practice set" : "पहले " + text + " के कुछ test दें — फिर आपके कमज़ोर topics से set बनेगा"));
            // Passes no focus key, so StartSmart builds from all weak material of this kind, not
            // from one topic.
            b.Click += delegate (object s, EventArgs e) { StartSmart(kind, null); };
            return b;
        }

        // ---------- KPI row ----------
        Control KpiRow()
        {
            // The height covers the big score, the name label, two small lines and 40 px of
            // spacing. The row adds 14 more for its bottom padding.
            int h = TextRenderer.MeasureText("Ay", FBig).Height + TextRenderer.MeasureText("Ay", FBB).Height + 2 * TextRenderer.MeasureText("Ay", FS).Height + 40;
            TableLayoutPanel row = new TableLayoutPanel
            {
                Dock = DockStyle.Top, Height = h + 14, ColumnCount = 4, RowCount = 1, BackColor = UI.Bg,
                Padding = new Padding(0, 0, 0, 14)
            };
            // Four equal columns, one per kind, in the same order as the header buttons and chart
            // legend.
            for (int i = 0; i < 4; i++) row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));
            row.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            row.Controls.Add(Kpi("हिंदी Typing", "typing_hi", CHi), 0, 0);
            row.Controls.Add(Kpi("English Typing", "typing_en", CEn), 1, 0);
            row.Controls.Add(Kpi("MS Word", "word", CWord), 2, 0);
            row.Controls.Add(Kpi("MS Excel", "excel", CExcel), 3, 0);
            return row;
        }

        Control Kpi(string name, string kind, Color c)
        {
            // The summary is computed once when the card is built, and every repaint reuses it.
            ProgressStore.KindSummary sm = ProgressStore.Summary(kind, _all);
            Panel p = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 12, 0), BackColor = UI.Bg };
            NoFlicker(p);
            p.Paint += delegate (object s, PaintEventArgs e)
            {
                // Skips drawing when the panel is too small to hold the card.
                if (p.Width < 40 || p.Height < 40) return;
                Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, p.Width - 1, p.Height - 1), 14))
                {
                    g.FillPath(UI.BrWhite, path); g.DrawPath(UI.PenLine, path);
                }
                // Draws a 5 px accent strip in the kind's colour on the left edge, inset 14 px at
                // top and bottom.
                using (SolidBrush sb = new SolidBrush(c)) g.FillRectangle(sb, 0, 14, 5, p.Height - 28);

                int pad = 12, x = 20, w = p.Width - 34;
                int hLabel = TextRenderer.MeasureText("Ay", FBB).Height;
                int hSmall = TextRenderer.MeasureText("Ay", FS).Height;
                int hBig = TextRenderer.MeasureText("0", FBig).Height;
                TextRenderer.DrawText(g, name, FBB, new Rectangle(x, pad, w, hLabel), c, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                pad += hLabel + 2;

                // With no attempts of this kind, the card shows only its name and a short
                // placeholder line.
                if (sm.Count == 0)
                {
                    TextRenderer.DrawText(g, "अभी कोई test नहीं", FB, new Rectangle(x, pad + 10, w, hLabel + 4), UI.Muted, TextFormatFlags.NoPrefix);
                    return;
                }
                string last = sm.Last.Score25.ToString("0.#");
                // The last score turns red below 9, the same pass mark the chart draws as its
                // dashed line.
                TextRenderer.DrawText(g, last, FBig, new Point(x - 2, pad), sm.Last.Score25 >= 9 ? UI.Ink : Bad, TextFormatFlags.NoPrefix);
                int bigW = TextRenderer.MeasureText(last, FBig).Width;
                // The "/ 25" suffix sits just right of the big number and near its bottom, using
                // the measured heights of both fonts.
                TextRenderer.DrawText(g, "/ 25  पिछला", FS, new Point(x + bigW - 6, pad + hBig - hSmall - 6), UI.Muted, TextFormatFlags.NoPrefix);

                // A negative PrevAvg5 means there is no earlier window to compare with, so no
                // arrow is drawn. For example, Avg5 14.2 against PrevAvg5 12.0 gives a green "▲
                // 2.2". A difference of exactly 0 also counts as up.
                if (sm.PrevAvg5 >= 0)
                {
                    double dif = sm.Avg5 - sm.PrevAvg5;
                    string arrow = (dif >= 0 ? "▲ " : "▼ ") + Math.Abs(dif).ToString("0.#");
                    Size aw = TextRenderer.MeasureText(arrow, FBB);
                    TextRenderer.DrawText(g, arrow, FBB, new Point(p.Width - aw.Width - 16, pad + 8), dif >= 0 ? UI.Green : Bad, TextFormatFlags.NoPrefix);
                }
                pad += hBig;
                // The count in brackets shows how many attempts the average covers: 3 attempts
                // shows 3, and 12 attempts shows 5.
                string line2 = "औसत (पिछले " + Math.Min(5, sm.Count) + "): " + sm.Avg5.ToString("0.#") + "   ·   सबसे अच्छा: " + sm.Best.ToString("0.#");
                // Typing cards show the last speed and accuracy. Word and Excel cards show right
                // answers out of total questions.
                string line3 = sm.Count + " test" + (kind == "typing_hi" || kind == "typing_en"
                    ? "   ·   पिछली speed: " + sm.Last.wpm.ToString("0") + " WPM, " + sm.Last.acc.ToString("0") + "%"
                    : "   ·   पिछली बार " + sm.Last.right + " / " + sm.Last.total + " प्रश्न सही");
                TextRenderer.DrawText(g, line2, FS, new Rectangle(x, pad, w, hSmall + 2), UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, line3, FS, new Rectangle(x, pad + hSmall + 2, w, hSmall + 2), UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            };
            // Repaints on resize, because every position in the card is computed from the panel
            // size.
            p.Resize += delegate (object s, EventArgs e) { p.Invalidate(); };
            return p;
        }

        // ---------- chart ----------
        Control ChartCard()
        {
            // Parallel arrays indexed by series 0 to 3. The on array is flipped by legend clicks
            // and lives in the closures, so toggles persist while the form stays open.
            string[] kinds = { "typing_hi", "typing_en", "word", "excel" };
            string[] names = { "हिंदी Typing", "English Typing", "Word", "Excel" };
            Color[] cols = { CHi, CEn, CWord, CExcel };
            bool[] on = { true, true, true, true };

            List<ProgressStore.Attempt> data = new List<ProgressStore.Attempt>();
            // Walks back from the newest attempt, collecting up to 40 non-drill attempts. Each one
            // is inserted at the front, so data stays ordered oldest to newest for the x axis.
            for (int i = _all.Count - 1; i >= 0 && data.Count < 40; i--) if (_all[i].src != "drill") data.Insert(0, _all[i]);

            Panel p = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 12, 0), BackColor = UI.Bg };
            NoFlicker(p);
            // Rebuilt on every paint and read by MouseMove for hit testing, so hover always uses
            // the positions from the latest paint.
            List<Pt> pts = new List<Pt>();
            // The point under the mouse, or null. Paint draws a tooltip for it, and MouseMove,
            // MouseLeave and MouseClick change it.
            Pt hover = null;
            // Each legend chip's rectangle and series index, recorded during paint. MouseMove uses
            // them to set the cursor and MouseClick uses them to toggle series.
            List<KeyValuePair<Rectangle, int>> legend = new List<KeyValuePair<Rectangle, int>>();

            p.Paint += delegate (object s, PaintEventArgs e)
            {
                // Below 120 px in either direction, nothing is drawn, not even the background.
                if (p.Width < 120 || p.Height < 120) return;
                Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath bgp = UI.Round(new Rectangle(0, 0, p.Width - 1, p.Height - 1), 14))
                {
                    g.FillPath(UI.BrWhite, bgp); g.DrawPath(UI.PenLine, bgp);
                }

                int hTitle = TextRenderer.MeasureText("Ay", FH).Height;
                int hSmall = TextRenderer.MeasureText("Ay", FS).Height;
                TextRenderer.DrawText(g, "पिछले " + data.Count + " test — अंक (25 में से)", FH, new Point(20, 14), UI.Ink, TextFormatFlags.NoPrefix);
                legend.Clear();
                int lx = 20, ly = 14 + hTitle + 8;
                for (int i = 0; i < 4; i++)
                {
                    string t = names[i];
                    Size ts = TextRenderer.MeasureText(t, FS);
                    // Chip width is the text width plus 30, leaving room for the coloured dot at x
                    // + 9 and the text at x + 22.
                    Rectangle box = new Rectangle(lx, ly, ts.Width + 30, hSmall + 8);
                    using (GraphicsPath lp = UI.Round(box, 9))
                    using (SolidBrush bsb = new SolidBrush(on[i] ? Color.FromArgb(244, 246, 252) : Color.White))
                    {
                        g.FillPath(bsb, lp);
                        using (Pen lpen = new Pen(on[i] ? cols[i] : UI.Line)) g.DrawPath(lpen, lp);
                    }
                    // Turned-off series show a grey dot and muted text but keep their chip, so
                    // they can be clicked back on.
                    using (SolidBrush cb = new SolidBrush(on[i] ? cols[i] : UI.Line)) g.FillEllipse(cb, box.X + 9, box.Y + box.Height / 2 - 4, 8, 8);
                    TextRenderer.DrawText(g, t, FS, new Point(box.X + 22, box.Y + 4), on[i] ? UI.Ink : UI.Muted, TextFormatFlags.NoPrefix);
                    legend.Add(new KeyValuePair<Rectangle, int>(box, i));
                    lx = box.Right + 8;
                }
                string hint = "◆ = Live Test   ● = Practice";
                // The marker hint is right-aligned but never starts left of the last legend chip.
                TextRenderer.DrawText(g, hint, FS, new Point(Math.Max(lx + 8, p.Width - TextRenderer.MeasureText(hint, FS).Width - 18), ly + 4), UI.Muted, TextFormatFlags.NoPrefix);

                // The plot leaves 52 px on the left for axis labels, 22 px on the right, starts
                // below the legend, and leaves 40 px at the bottom for date labels.
                Rectangle plot = new Rectangle(52, ly + hSmall + 26, p.Width - 52 - 22, p.Height - (ly + hSmall + 26) - 40);
                // If the plot area is too small, drawing stops. The legend is already drawn and
                // recorded, so toggling still works.
                if (plot.Width < 60 || plot.Height < 60) return;
                using (Pen grid = new Pen(Color.FromArgb(236, 239, 246)))
                {
                    // Gridlines are drawn every 5 marks from 0 to 25. For example, with a plot 250
                    // px tall, v = 10 sits 100 px above the bottom.
                    for (int v = 0; v <= 25; v += 5)
                    {
                        float y = plot.Bottom - (v / 25f) * plot.Height;
                        g.DrawLine(grid, plot.Left, y, plot.Right, y);
                        TextRenderer.DrawText(g, v.ToString(), FS, new Rectangle(8, (int)y - hSmall / 2, 36, hSmall), UI.Muted, TextFormatFlags.NoPrefix | TextFormatFlags.Right);
                    }
                }
                // pass line for score /25 = 36 %
                float passY = plot.Bottom - 0.36f * plot.Height;
                // A 0.36 fraction of 25 is 9, the value in the label drawn next to the line. The
                // pen uses alpha 150 so the dashed line stays lighter than the data.
                using (Pen pass = new Pen(Color.FromArgb(150, Bad), 1.4f) { DashStyle = DashStyle.Dash })
                    g.DrawLine(pass, plot.Left, passY, plot.Right, passY);
                TextRenderer.DrawText(g, "पास 9", FS, new Point(plot.Right - 44, (int)passY - hSmall - 1), Bad, TextFormatFlags.NoPrefix);

                int n = data.Count;
                // Maps an attempt's index to x. A single attempt is centred; otherwise attempts
                // are spread evenly from Left+8 to Right−8. For example, a width of 500 with n = 5
                // gives offsets 8, 129, 250, 371 and 492.
                Func<int, float> px = delegate (int i) { return n <= 1 ? plot.Left + plot.Width / 2f : plot.Left + 8 + i * (plot.Width - 16f) / (n - 1); };
                // The step keeps the number of date labels to six or fewer. For example, n = 40
                // gives step 7, so labels appear at indices 0, 7, 14, 21, 28 and 35.
                int step = Math.Max(1, (int)Math.Ceiling(n / 6.0));
                for (int i = 0; i < n; i += step)
                {
                    string lbl = data[i].When.ToString("dd MMM", System.Globalization.CultureInfo.InvariantCulture);
                    int lw = TextRenderer.MeasureText(lbl, FS).Width;
                    TextRenderer.DrawText(g, lbl, FS, new Point((int)px(i) - lw / 2, plot.Bottom + 8), UI.Muted, TextFormatFlags.NoPrefix);
                }

                pts.Clear();
                for (int ki = 0; ki < 4; ki++)
                {
                    if (!on[ki]) continue;
                    List<PointF> line = new List<PointF>();
                    for (int i = 0; i < n; i++)
                    {
                        // Every series uses the shared index-based x positions, so different kinds
                        // line up on one timeline ordered by attempt.
                        if (data[i].kind != kinds[ki]) continue;
                        PointF pt = new PointF(px(i), plot.Bottom - (float)data[i].Score25 / 25f * plot.Height);
                        line.Add(pt);
                        pts.Add(new Pt { P = pt, A = data[i], C = cols[ki] });
                    }
                    // A line needs at least two points. A kind with a single attempt shows only
                    // its marker.
                    if (line.Count >= 2)
                        using (Pen lp = new Pen(cols[ki], 2.2f)) g.DrawLines(lp, line.ToArray());
                }
                // Markers are drawn after all the lines so they sit on top of every series.
                foreach (Pt pt in pts)
                {
                    // Attempts whose src is "live" get a 12 px diamond. All others get a dot with
                    // a white ring, matching the hint text above the plot.
                    bool live = pt.A.src == "live";
                    using (SolidBrush cb = new SolidBrush(pt.C))
                    {
                        if (live)
                        {
                            PointF[] d = { new PointF(pt.P.X, pt.P.Y - 6), new PointF(pt.P.X + 6, pt.P.Y), new PointF(pt.P.X, pt.P.Y + 6), new PointF(pt.P.X - 6, pt.P.Y) };
                            g.FillPolygon(cb, d);
                        }
                        else
                        {
                            // practice marker: dot with a white edge
                            g.FillEllipse(Brushes.White, pt.P.X - 5f, pt.P.Y - 5f, 10, 10);
                            g.FillEllipse(cb, pt.P.X - 3.5f, pt.P.Y - 3.5f, 7, 7);
                        }
                    }
                }
                if (hover != null)
                {
                    ProgressStore.Attempt a = hover.A;
                    // Any kind other than the first three is labelled MS Excel.
                    string kindName = a.kind == "typing_hi" ? "हिंदी Typing" : a.kind == "typing_en" ? "English Typing" : a.kind == "word" ? "MS Word" : "MS Excel";
                    string srclbl = a.src == "live" ? "Live Test" : (a.src == "mytest" ? "My Test" : ((a.src == "smart" || a.src == "drill") ? "Smart Practice" : "Practice"));
                    string[] lines = { kindName + "  ·  " + a.marks.ToString("0.##") + " / " + a.max.ToString("0.##") + " अंक",
                                       a.title ?? "",
                                       a.When.ToString("dd MMM yyyy, hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) + "  ·  " + srclbl };
                    int boxW = 0; foreach (string l in lines) boxW = Math.Max(boxW, TextRenderer.MeasureText(l, FS).Width);
                    // The tooltip is at most 380 px wide. Longer lines are cut with an ellipsis.
                    boxW = Math.Min(boxW, 380);
                    int boxH = lines.Length * (hSmall + 2) + 14;
                    // The tooltip goes up and to the right of the point. It flips to the left if
                    // it would cross the right edge, and below the point if it would go above y =
                    // 8.
                    int xx = (int)hover.P.X + 12, yy = (int)hover.P.Y - boxH - 10;
                    if (xx + boxW + 20 > p.Width - 6) xx = (int)hover.P.X - boxW - 32;
                    if (yy < 8) yy = (int)hover.P.Y + 12;
                    using (GraphicsPath bo = UI.Round(new Rectangle(xx, yy, boxW + 20, boxH), 8))
                    {
                        g.FillPath(Brushes.White, bo);
                        using (Pen bp = new Pen(hover.C)) g.DrawPath(bp, bo);
                    }
                    int ty = yy + 7;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        TextRenderer.DrawText(g, lines[i], i == 0 ? FBB : FS, new Rectangle(xx + 10, ty, boxW + 4, hSmall + 4), i == 0 ? hover.C : UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                        ty += hSmall + 2;
                    }
                }
            };

            p.MouseMove += delegate (object s, MouseEventArgs e)
            {
                // Compares squared distances against 144, the square of 12, so no square root is
                // needed. The closest point inside that radius wins.
                Pt best = null; double bd = 144; // 12 px radius
                foreach (Pt pt in pts)
                {
                    double dx = pt.P.X - e.X, dy = pt.P.Y - e.Y, d = dx * dx + dy * dy;
                    if (d < bd) { bd = d; best = pt; }
                }
                bool overLegend = false;
                // Shows a hand cursor whenever the mouse is over any legend chip.
                foreach (KeyValuePair<Rectangle, int> lg in legend) if (lg.Key.Contains(e.Location)) overLegend = true;
                p.Cursor = overLegend ? Cursors.Hand : Cursors.Default;
                // Repaints only when the hovered point changes, so plain mouse movement over empty
                // space does not redraw the chart.
                if (!ReferenceEquals(best, hover)) { hover = best; p.Invalidate(); }
            };
            p.MouseLeave += delegate (object s, EventArgs e) { if (hover != null) { hover = null; p.Invalidate(); } };
            // A click on a chip toggles that series and clears hover, since the hovered point may
            // belong to the series just hidden. Only the first matching chip is used.
            p.MouseClick += delegate (object s, MouseEventArgs e)
            {
                foreach (KeyValuePair<Rectangle, int> lg in legend)
                    if (lg.Key.Contains(e.Location)) { on[lg.Value] = !on[lg.Value]; hover = null; p.Invalidate(); return; }
            };
            p.Resize += delegate (object s, EventArgs e) { p.Invalidate(); };
            return p;
        }

        // ---------- weak topics ----------
        Control WeakCard()
        {
            // Weak topics are computed once when the card is built. The Paint title and the list
            // both read this list.
            List<ProgressStore.Weak> weak = ProgressStore.WeakTopics(_all, 5);
            Panel card = new Panel { Dock = DockStyle.Fill, BackColor = UI.Bg, Padding = new Padding(18, 0, 18, 14) };
            NoFlicker(card);

            int hTitle = TextRenderer.MeasureText("Ay", FH).Height;
            int hSmall = TextRenderer.MeasureText("Ay", FS).Height;
            // Paint draws the rounded card, the title with the topic count, and the subtitle. The
            // list control sits below them because of the padding set afterwards.
            card.Paint += delegate (object s, PaintEventArgs e)
            {
                if (card.Width < 40 || card.Height < 40) return;
                Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath gpath = UI.Round(new Rectangle(0, 0, card.Width - 1, card.Height - 1), 14))
                {
                    g.FillPath(UI.BrWhite, gpath); g.DrawPath(UI.PenLine, gpath);
                }
                TextRenderer.DrawText(g, "आपके " + (weak.Count > 0 ? weak.Count + " " : "") + "कमज़ोर topic", FH, new Point(20, 14), UI.Ink, TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, "सभी tests मिलाकर — जहाँ सबसे ज़्यादा बार गलती हुई", FS, new Point(21, 14 + hTitle + 2), UI.Muted, TextFormatFlags.NoPrefix);
            };

            // This replaces the padding from the initializer. Its top value reserves exactly the
            // space the Paint handler uses for the title and subtitle, so the list never covers
            // them.
            card.Padding = new Padding(14, 14 + hTitle + hSmall + 14, 14, 12);
            FlowLayoutPanel list = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false,
                AutoScroll = true, BackColor = Color.White, Padding = new Padding(0)
            };
            list.HorizontalScroll.Maximum = 0;
            NoFlicker(list);

            // With no weak topics, a single fixed-size placeholder label fills the list instead.
            if (weak.Count == 0)
            {
                list.Controls.Add(new Label
                {
                    AutoSize = false, Width = 420, Height = 90, ForeColor = UI.Muted, Font = FB, UseMnemonic = false,
                    Text = "अभी कोई कमज़ोर topic नहीं मिला। 👍\r\nकुछ और tests देने पर यहाँ वे topic दिखेंगे जिनमें आपसे बार-बार गलती होती है।"
                });
            }
            // Rank numbers shown in the circles start at 1, in the order the weak-topic list
            // returns them.
            for (int i = 0; i < weak.Count; i++) list.Controls.Add(WeakRow(i + 1, weak[i]));

            // full-width rows
            list.Resize += delegate (object s, EventArgs e)
            {
                int w = list.ClientSize.Width - (list.VerticalScroll.Visible ? 0 : SystemInformation.VerticalScrollBarWidth) - 2;
                // Every child, rows or placeholder, takes the computed width but never less than
                // 200 px. Setting it fires each row's Resize, which places its button.
                foreach (object c in list.Controls) ((Control)c).Width = Math.Max(200, w);
            };
            card.Controls.Add(list);
            return card;
        }

        Control WeakRow(int n, ProgressStore.Weak w)
        {
            // Word and Excel get their own colours and typing_hi gets the Hindi colour. Any other
            // kind gets the English colour.
            Color col = w.Kind == "word" ? CWord : w.Kind == "excel" ? CExcel : (w.Kind == "typing_hi" ? CHi : CEn);
            int hLabel = TextRenderer.MeasureText("Ay", FBB).Height;
            int hSmall = TextRenderer.MeasureText("Ay", FS).Height;
            bool hasEx = !string.IsNullOrEmpty(w.Examples);
            // The row height adds up the same steps Paint uses: 12 top, name, 4, stat, 8, the 6 px
            // bar, 8 more, an optional examples line, two advice lines and 14 at the bottom.
            // Changing a step in Paint without changing it here clips or pads the row.
            int rowH = 12 + hLabel + 4 + hSmall + 8 + 6 + 8 + (hasEx ? hSmall + 4 : 0) + (2 * (hSmall + 1)) + 14;
            Panel row = new Panel { Height = rowH, Width = 420, Margin = new Padding(0, 0, 0, 6), BackColor = Color.White };
            NoFlicker(row);
            Button btn = null;
            // Only topics marked CanPractice get a button. Without one, the text spans to the
            // row's right edge.
            if (w.CanPractice)
            {
                btn = new Button
                {
                    Text = (w.Kind == "typing_hi" || w.Kind == "typing_en") ? "गलत शब्द अभ्यास" : "अभ्यास करें", Font = FBB, FlatStyle = FlatStyle.Flat, UseMnemonic = false,
                    BackColor = Color.White, ForeColor = col, Cursor = Cursors.Hand, TabStop = false
                };
                btn.FlatAppearance.BorderColor = col; btn.FlatAppearance.BorderSize = 1;
                btn.Size = new Size(TextRenderer.MeasureText(btn.Text, FBB).Width + 26, hLabel + 14);
                // Copies the key and kind into locals so the click handler captures plain strings
                // for this row.
                string key = w.Key; string kind = w.Kind;
                btn.Click += delegate (object s, EventArgs e) { StartSmart(kind, key); };
                row.Controls.Add(btn);
            }

            row.Paint += delegate (object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath bp = UI.Round(new Rectangle(0, 0, row.Width - 1, row.Height - 1), 10))
                {
                    using (SolidBrush csb = new SolidBrush(Color.FromArgb(250, 251, 254))) g.FillPath(csb, bp);
                    g.DrawPath(UI.PenLine, bp);
                }
                using (SolidBrush nb = new SolidBrush(col)) g.FillEllipse(nb, 12, 12, 26, 26);
                TextRenderer.DrawText(g, n.ToString(), FBB, new Rectangle(12, 12, 26, 26), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);

                // Text stops 10 px left of the button when there is one, otherwise 14 px from the
                // row edge. It is never narrower than 60 px.
                int left = 50, w0 = (btn != null ? btn.Left - 10 : row.Width - 14) - left;
                int wd = Math.Max(60, w0);
                int y = 12;
                TextRenderer.DrawText(g, w.Name, FBB, new Rectangle(left, y, wd, hLabel + 2), UI.Ink, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                y += hLabel + 4;
                TextRenderer.DrawText(g, w.Stat, FS, new Rectangle(left, y, wd, hSmall + 2), w.Improving ? UI.Green : Bad, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                y += hSmall + 8;
                // The progress bar ignores the button and spans the full row width minus the
                // margins.
                int barW = Math.Max(40, row.Width - left - 14);
                using (GraphicsPath hp2 = UI.Round(new Rectangle(left, y, barW, 6), 3))
                using (SolidBrush track = new SolidBrush(Color.FromArgb(236, 239, 246))) g.FillPath(track, hp2);
                // The fill is Rate capped at 1, and never less than 6 px, so a zero rate still
                // shows a stub. For example, a 300 px bar with Rate 0.42 fills 126 px.
                int fill = Math.Max(6, (int)(barW * Math.Min(1.0, w.Rate)));
                using (GraphicsPath fp = UI.Round(new Rectangle(left, y, fill, 6), 3))
                using (SolidBrush fb = new SolidBrush(w.Improving ? UI.Green : Bad)) g.FillPath(fb, fp);
                y += 14;

                if (hasEx)
                {
                    TextRenderer.DrawText(g, w.Examples, FS, new Rectangle(left, y, row.Width - left - 14, hSmall + 2), UI.Ink, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                    y += hSmall + 4;
                }
                string advice = string.IsNullOrEmpty(w.Tip) ? "" : ("सलाह: " + w.Tip);
                // Typing topics without a practice button get a pointer to the Typing tab. Trim
                // removes the leading spaces when there is no tip before it.
                if (!w.CanPractice)
                    if (w.Kind == "typing_hi" || w.Kind == "typing_en") advice = (advice + "  (Typing tab के passages से अभ्यास करें)").Trim();
                // WordBreak lets the advice wrap onto the two lines reserved in the row height.
                // Anything beyond them ends in an ellipsis.
                TextRenderer.DrawText(g, advice, FS, new Rectangle(left, y, row.Width - left - 14, (2 * (hSmall + 1)) + 2), UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
            };
            row.Resize += delegate (object s, EventArgs e)
            {
                // Keeps the button 12 px from the right edge and 10 px from the top. This first
                // runs when the list sets the row's width.
                if (btn != null) btn.Location = new Point(row.Width - btn.Width - 12, 10);
                row.Invalidate();
            };
            return row;
        }

        // ---------- smart practice ----------
        void StartSmart(string kind, string focusKey)
        {
            // Typing → a passage built from the words typed wrong in past tests.
            if (kind == "typing_hi" || kind == "typing_en") { StartTypingDrill(kind); return; }

            // Every non-typing kind other than "word" is named Excel in the messages below.
            string what = kind == "word" ? "Word" : "Excel";
            // When this kind has no weak topics, only a request focused on one topic, from a
            // weak-topic row, goes on to build a set.
            if (ProgressStore.OfficeWeak(_all, kind).Count == 0)
            {
                // allow only the explicit single-topic "practice this" with focusKey
                if (string.IsNullOrEmpty(focusKey))
                {
                    MessageBox.Show(this, "अभी " + what + " में कोई कमज़ोर topic नहीं मिला।\n\n" +
                        "पहले " + what + " के कुछ exercises करें — फिर जिन topics में गलती होगी, उन्हीं के प्रश्नों से Smart Practice set बनेगा।",
                        "Smart Practice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            SmartPractice.Set set = null;
            // Shows the wait cursor while the set is built. The finally block restores it even if
            // Build throws.
            Cursor = Cursors.WaitCursor;
            // An exception is logged and handled the same way as a null result. A failure in the
            // logging itself is also swallowed.
            try { set = SmartPractice.Build(kind, _pool, focusKey); }
            catch (Exception ex) { try { DialogRescue.Log("smart practice fail: " + ex); } catch { } set = null; }
            finally { Cursor = Cursors.Default; }
            if (set == null)
            {
                // The activation hint is added only when Licensed finds no paid exercise in the
                // pool.
                MessageBox.Show(this, "आपकी exercises में इन topics के प्रश्न अभी नहीं मिले।\n\n\"Update Exercises\" दबाकर नई exercises लें" + (Licensed() ? "" : ", या पूरी exercises के लिए software Activate करें") + "।",
                    "Smart Practice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The note about paragraph numbers appears only when questions come from more than one
            // exercise.
            string msg = "आपका Smart Practice set तैयार है:\n\n" +
                "•  " + set.Questions + " प्रश्न" + (set.Sources > 1 ? ", " + set.Sources + " अलग-अलग exercises से (एक ही document में)" : "") + "\n" +
                "•  Topics: " + string.Join(", ", set.TopicNames.ToArray()) + "\n" +
                "•  समय: " + set.Minutes + " मिनट\n\n" +
                (set.Sources > 1 ? "ध्यान दें: document लंबा है — प्रश्न में लिखे पैरा नंबर को ध्यान से देखें।\n\n" : "") +
                "अभी शुरू करें?";
            // Any answer but Yes leaves the form open and Pending unchanged.
            if (MessageBox.Show(this, msg, "Smart Practice — MS " + what, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Pending is set before the form closes, so the caller sees it as soon as it gets
            // DialogResult.OK.
            Pending = set.Ex; PendingMinutes = set.Minutes;
            DialogResult = DialogResult.OK; Close();
        }

        void StartTypingDrill(string kind)
        {
            string name = kind == "typing_hi" ? "हिंदी" : "English";
            SmartPractice.Set set = null;
            // BuildTyping receives only the kind, not the pool, and no wait cursor is shown here.
            // Exceptions are logged and handled like a null result.
            try { set = SmartPractice.BuildTyping(kind); }
            catch (Exception ex) { try { DialogRescue.Log("typing drill fail: " + ex); } catch { } set = null; }
            if (set == null)
            {
                MessageBox.Show(this, "अभी " + name + " typing में कोई गलत शब्द नहीं मिला।\n\n" +
                    "पहले " + name + " typing के कुछ test दें — जिन शब्दों में गलती होगी, उन्हीं से practice passage बनेगा।",
                    "गलत शब्द Practice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The confirmation lists at most 12 entries from TopicNames and adds an ellipsis when
            // there are more.
            List<string> show = set.TopicNames.GetRange(0, Math.Min(12, set.TopicNames.Count));
            string msg = "आपके " + set.Questions + " गलत शब्दों से " + name + " practice passage तैयार है:\n\n" +
                string.Join(",  ", show.ToArray()) + (set.TopicNames.Count > show.Count ? " …" : "") + "\n\n" +
                "•  हर शब्द पहले 3-3 बार, फिर सारे शब्द मिलाकर दो बार\n" +
                "•  समय: " + set.Minutes + " मिनट\n" +
                "•  जो शब्द इसमें सही टाइप होंगे, वे धीरे-धीरे इस सूची से हट जाएँगे\n\n" +
                "अभी शुरू करें?";
            if (MessageBox.Show(this, msg, "गलत शब्द Practice — " + name + " Typing", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Same hand-off as StartSmart: Pending and PendingMinutes first, then close with OK.
            Pending = set.Ex; PendingMinutes = set.Minutes;
            DialogResult = DialogResult.OK; Close();
        }

        bool Licensed()
        {
            // Returns true at the first exercise not marked free. An empty pool gives false.
            foreach (ExerciseInfo ex in _pool) if (!ex.is_free) return true;
            return false;
        }

        // ---------- empty ----------
        Control Empty()
        {
            Panel p = new Panel { Dock = DockStyle.Fill, BackColor = UI.Bg };
            p.Paint += delegate (object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
                // The card is at most 640 px wide and 200 tall, centred horizontally and 40 px
                // above the vertical middle, with its top kept at least 20 px down.
                int w = Math.Min(640, p.Width - 40), h = 200;
                Rectangle r = new Rectangle((p.Width - w) / 2, Math.Max(20, (p.Height - h) / 2 - 40), w, h);
                using (GraphicsPath path = UI.Round(r, 16))
                {
                    g.FillPath(UI.BrWhite, path); g.DrawPath(UI.PenLine, path);
                }
                TextRenderer.DrawText(g, "अभी आपका कोई test नहीं है", FH, new Rectangle(r.X, r.Y + 40, r.Width, 30), UI.Ink, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, "Word, Excel या Typing का कोई भी test दें — यहाँ आपके अंकों का graph,\r\nकमज़ोर topics और Smart Practice दिखने लगेंगे।",
                    FB, new Rectangle(r.X + 30, r.Y + 84, r.Width - 60, 70), UI.Muted, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
            };
            // Repaints on resize because the card's position depends on the panel size.
            p.Resize += delegate (object s, EventArgs e) { p.Invalidate(); };
            return p;
        }

        /// <summary>Flicker-proof: turns on the protected DoubleBuffered property via reflection.</summary>
        static void NoFlicker(Control c)
        {
            try
            {
                // DoubleBuffered is protected on Control, so it cannot be set from outside on
                // these panels. If the reflection call fails, the control stays single-buffered.
                typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, true, null);
            }
            catch { }
        }

        /// <summary>
        /// A chart marker with its screen position, source attempt and series colour. MouseMove
        /// compares instances by reference to decide whether the hover changed.
        /// </summary>
        sealed class Pt { public PointF P; public ProgressStore.Attempt A; public Color C; }
    }
}
