/*
 * Builds a maximized progress window from the attempts that ProgressStore keeps on this computer,
 * and lets the user start Smart Practice from it. The constructor loads every attempt, keeps only
 * the kinds this window shows, and then assembles a header, a row of per-kind KPI cards, and a
 * two-column area with a score chart and a weak-topic list. If no attempt remains, one empty-state
 * panel is shown instead. Each panel draws itself in its Paint handler from data captured at build
 * time; Resize handlers only reposition controls or invalidate. Practice buttons lead to
 * StartSmart or StartTypingDrill, which, once the user picks a set, fill Pending and
 * PendingMinutes, set DialogResult to OK and close, so the caller reads those two properties after
 * the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;


namespace ObdeLor.OfficeTrainer
{
    // Cross-exercise progress — per computer (ProgressStore). Smart Practice
    // mixes the same topic across MANY exercise files so you meet a weakness
    // in new text.

    internal sealed class ProgressForm : Form
    {
        /// <summary>
        /// Accent colors per kind, handed out by ColorOf. Bad is used for scores below pass,
        /// falling trends, the pass line and weak topics that are not improving.
        /// </summary>
        private static readonly Color CHi = Color.FromArgb(214, 112, 0);
        private static readonly Color CEn = Color.FromArgb(102, 74, 222);
        private static readonly Color CWord = Color.FromArgb(41, 87, 164);
        private static readonly Color CExcel = Color.FromArgb(16, 124, 65);
        private static readonly Color CPpt = Color.FromArgb(183, 71, 42);
        private static readonly Color Bad = Color.FromArgb(205, 45, 45);

        /// <summary>
        /// These fonts are static, so they are created once and shared by every instance. Most
        /// heights in the layout are measured from them with the sample text "Ay", so sizes follow
        /// the font metrics instead of fixed pixel values.
        /// </summary>
        private static readonly Font FTitle = new Font("Segoe UI", 16f, FontStyle.Bold);
        private static readonly Font FH = new Font("Segoe UI", 11.5f, FontStyle.Bold);
        private static readonly Font FB = new Font("Segoe UI", 9.6f);
        private static readonly Font FBB = new Font("Segoe UI", 9.6f, FontStyle.Bold);
        private static readonly Font FS = new Font("Segoe UI", 8.6f);
        private static readonly Font FBig = new Font("Segoe UI", 21f, FontStyle.Bold);
        private static readonly Font FBtn = new Font("Segoe UI", 9.8f, FontStyle.Bold);

        /// <summary>
        /// Set only when the user picks a practice set, right before the form closes with
        /// DialogResult.OK. If the window closes any other way, Pending stays null and
        /// PendingMinutes stays 0.
        /// </summary>
        public ExerciseInfo Pending { get; private set; }
        public int PendingMinutes { get; private set; }

        /// <summary>
        /// _pool holds the exercises passed to the SmartPractice builders and scanned by Licensed.
        /// _all holds the filtered attempts; the header and the chart treat its last entry as the
        /// newest attempt.
        /// </summary>
        private readonly List<ExerciseInfo> _pool;
        private readonly List<ProgressStore.Attempt> _all;
        private readonly List<string> _kinds;       // kinds this window shows, in display order
        private readonly string _examName;          // active exam, for the heading

        /// <summary>
        /// Without a kinds list, every stored kind except "ppt" is shown.
        /// </summary>
        public ProgressForm(List<ExerciseInfo> pool) : this(pool, null) { }
        public ProgressForm(List<ExerciseInfo> pool, List<string> kinds)
        {
            // A null pool becomes an empty list, so Licensed and the practice builders always
            // receive a list.
            _pool = pool ?? new List<ExerciseInfo>();
            _all = ProgressStore.All();
            // Only the kinds this window shows: the KPI cards and the chart
            // all derive from _all.
            _kinds = new List<string>();
            // The loop walks ProgressStore.AllKinds, so the display order comes from AllKinds, and
            // the kinds argument only filters it. A kind repeated in the argument is still added
            // once.
            foreach (string k in ProgressStore.AllKinds)
                if (kinds != null ? kinds.Contains(k) : k != "ppt") _kinds.Add(k);
            // If the filter leaves nothing, for example a kinds list that names no known kind,
            // these four kinds are used so the header, the KPI row and the chart have columns to
            // lay out.
            if (_kinds.Count == 0) _kinds.AddRange(new[] { "typing_hi", "typing_en", "word", "excel" });
            // Null entries and attempts of hidden kinds are removed here. From this point on,
            // every count, summary, weak-topic query and chart point sees only the shown kinds.
            _all.RemoveAll(a => a == null || !_kinds.Contains(a.kind));

            // Heading -> active exam (never block the window over a label).
            string en = "";
            // If reading the current exam throws, or the exam or its name is null, the name stays
            // empty, and the title and header subtitle simply leave it out.
            try { ExamInfo ex = ExamCatalog.Current; en = ex == null ? "" : ex.name ?? ""; } catch { }
            _examName = en;

            // With an exam name, the title becomes "My Progress — <name> — ObdeLor". Without one,
            // it becomes "My Progress — ObdeLor".
            Text = "My Progress — " + (en.Length > 0 ? en + " — " : "") + "ObdeLor";
            StartPosition = FormStartPosition.CenterParent;
            // Opens maximized; still a sizeable window the user can un-maximize.
            Size = new Size(1240, 800);
            WindowState = FormWindowState.Maximized;
            MinimumSize = new Size(1000, 660);
            BackColor = UI.Bg;
            Font = new Font("Segoe UI", 9.6f);
            ShowInTaskbar = false;
            MinimizeBox = false;
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            // The icon file is loaded by relative path. A missing or unreadable file leaves the
            // default icon.
            try { Icon = new Icon("app.ico"); } catch { }
            DoubleBuffered = true;

            Panel body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(18, 14, 18, 16), BackColor = UI.Bg };

            // When no attempt of a shown kind exists, the empty-state panel replaces the chart,
            // the weak-topic list and the KPI row together.
            if (_all.Count == 0)
            {
                body.Controls.Add(Empty());
            }
            else
            {
                TableLayoutPanel top = new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    ColumnCount = 2,
                    RowCount = 1,
                    BackColor = UI.Bg
                };
                // The chart gets 56% of the width and the weak-topic card gets 44%, in one
                // full-height row.
                top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 56f));
                top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 44f));
                top.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                top.Controls.Add(ChartCard(), 0, 0);
                top.Controls.Add(WeakCard(), 1, 0);

                // WinForms docks the control added last first. So the KpiRow, added after the Fill
                // table, claims the top strip, and the table fills what is left below it.
                body.Controls.Add(top);
                body.Controls.Add(KpiRow());
            }

            // The header is added after the body for the same reason: it is docked first to the
            // top edge, and the body fills the rest.
            Controls.Add(body);
            Controls.Add(Header());
        }

        /// <summary>
        /// Any kind not listed here, including null, gets the muted color.
        /// </summary>
        private static Color ColorOf(string kind)
        {
            switch (kind)
            {
                case "typing_hi": return CHi;
                case "typing_en": return CEn;
                case "word": return CWord;
                case "excel": return CExcel;
                case "ppt": return CPpt;
                default: return UI.Muted;
            }
        }

        /// <summary>
        /// longName only adds "MS " to the Office kinds; the typing names are the same either way.
        /// A null kind gives an empty string.
        /// </summary>
        private static string NameOf(string kind, bool longName)
        {
            switch (kind)
            {
                case "typing_hi": return "हिंदी Typing";
                case "typing_en": return "English Typing";
                case "word": return longName ? "MS Word" : "Word";
                case "excel": return longName ? "MS Excel" : "Excel";
                case "ppt": return longName ? "MS PowerPoint" : "PowerPoint";
                default: return kind ?? "";
            }
        }

        /// <summary>
        /// Marks the two typing kinds. They show WPM and accuracy, and their practice goes to
        /// StartTypingDrill.
        /// </summary>
        private static bool IsTyping(string kind) { return kind == "typing_hi" || kind == "typing_en"; }
        // ---------------------------------------------------------- header
        private Control Header()
        {
            // Header height is the title line plus the subtitle line plus 34 px of spacing, but
            // never less than 78 px.
            int h = Math.Max(78, TextRenderer.MeasureText("Ay", FTitle).Height
                                 + TextRenderer.MeasureText("Ay", FB).Height + 34);
            Panel hdr = new Panel { Dock = DockStyle.Top, Height = h, BackColor = Color.White };
            NoFlicker(hdr);

            // The subtitle is built once, when the form is built. The paint handler reuses it, so
            // it does not change while the window is open.
            string sub;
            if (_all.Count == 0)
            {
                sub = "अभी तक कोई test नहीं दिया";
            }
            else
            {
                // The latest-test date comes from the final entry of _all, whatever its src is.
                ProgressStore.Attempt last = _all[_all.Count - 1];
                int tests = 0;
                // Only attempts whose src is not "drill" count as tests. Drill runs stay in _all
                // but are not counted here.
                foreach (ProgressStore.Attempt a in _all) if (a.src != "drill") tests++;
                sub = "कुल " + tests + " test  ·  आख़िरी test: "
                      + last.When.ToString("dd MMM yyyy, hh:mm tt", CultureInfo.InvariantCulture)
                      + "  ·  यह हिसाब सिर्फ इसी कंप्यूटर का है";
            }
            // When an exam is active, its name is put in front of the subtitle, separated by a
            // middle dot.
            if (_examName.Length > 0) sub = _examName + "  ·  " + sub;

            hdr.Paint += (s, e) =>
            {
                Graphics g = e.Graphics;
                int titleH = TextRenderer.MeasureText("Ay", FTitle).Height;
                TextRenderer.DrawText(g, "My Progress", FTitle, new Point(22, 14),
                                      UI.Ink, TextFormatFlags.NoPrefix);
                // hdr.Controls[0] is the "Smart Practice:" caption, which the Resize handler
                // places to the left of the buttons. The subtitle ends 16 px before that caption
                // (at least 100 px wide) and gets an ellipsis if it is longer.
                TextRenderer.DrawText(g, sub, FB,
                                      new Rectangle(24, 14 + titleH + 2,
                                                    Math.Max(100, hdr.Controls[0].Left - 24 - 16),
                                                    TextRenderer.MeasureText("Ay", FB).Height + 2),
                                      UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                using (Pen p = new Pen(UI.Line))
                    g.DrawLine(p, 0, hdr.Height - 1, hdr.Width, hdr.Height - 1);
            };

            // One Smart Practice button per shown kind.
            var btns = new List<Button>();
            // Buttons are created in _kinds order, so they appear in the same order as the KPI
            // cards.
            foreach (string k in _kinds)
                btns.Add(PracticeButton(NameOf(k, false), ColorOf(k), k));
            Button[] btns2 = btns.ToArray();

            Label cap = new Label
            {
                Text = "Smart Practice:", AutoSize = true, Font = FBB,
                ForeColor = UI.Ink, BackColor = Color.White, UseMnemonic = false
            };
            hdr.Controls.Add(cap);
            foreach (Control c in btns2) hdr.Controls.Add(c);

            // Lays out the buttons from right to left, starting 22 px from the right edge with 10
            // px gaps, each centered vertically. The caption then goes 4 px left of the leftmost
            // button. Example: width 1200 and two 120 px buttons put them at x=1058 and x=928, and
            // the caption ends at 914.
            hdr.Resize += (s, e) =>
            {
                int right = hdr.Width - 22;
                for (int i = btns2.Length - 1; i >= 0; i--)
                {
                    right -= btns2[i].Width;
                    btns2[i].Location = new Point(right, (hdr.Height - btns2[i].Height) / 2);
                    right -= 10;
                }
                cap.Location = new Point(right - cap.Width - 4, (hdr.Height - cap.Height) / 2);
                // A repaint is needed because the subtitle width depends on where the caption now
                // sits.
                hdr.Invalidate();
            };
            return hdr;
        }

        /// <summary>
        /// For typing kinds, "has" means MistakeBank still holds open words. For other kinds, it
        /// means open questions or at least one wrong type in the attempts. Without any, the button
        /// is grey but still clickable, and StartSmart shows a message instead.
        /// </summary>
        private Button PracticeButton(string text, Color c, string kind)
        {
            bool typing = kind == "typing_hi" || kind == "typing_en";
            bool has = typing ? MistakeBank.OpenWordCount(kind) > 0
                              : (MistakeBank.OpenQuestionCount(kind) > 0 || ProgressStore.WrongTypes(_all, kind).Count > 0);
            Button b = new Button
            {
                Text = "★  " + text, Font = FBtn, FlatStyle = FlatStyle.Flat, UseMnemonic = false,
                BackColor = has ? c : Color.FromArgb(214, 218, 230), ForeColor = Color.White,
                Cursor = Cursors.Hand, TabStop = false
            };
            b.FlatAppearance.BorderSize = 0;
            // Width is the measured text plus 34 px; height is one text line plus 18 px.
            b.Size = new Size(TextRenderer.MeasureText(b.Text, FBtn).Width + 34,
                              TextRenderer.MeasureText("Ay", FBtn).Height + 18);
            // Each button gets its own ToolTip. The text depends on whether practice material
            // exists yet.
            ToolTip tip = new ToolTip();
            tip.SetToolTip(b, typing
                ? (has
                    ? "आपके सभी typing tests के गलत शब्दों के कई छोटे passage — हर passage में अलग शब्द, हर शब्द कई बार"
                    : "पहले " + text + " के कुछ test दें — फिर आपके गलत शब्दों से practice बनेगी")
                : (has
                    ? "सिर्फ़ आपकी गलत की हुई formatting के प्रश्न — पूरी exercise नहीं"
                    : "पहले " + text + " के कुछ test दें — फिर आपके कमज़ोर topics से set बनेगा"));
            // The header buttons pass no focus key, so practice covers every weakness of that
            // kind.
            b.Click += (s, e) => StartSmart(kind, null);
            return b;
        }

        // ---------------------------------------------------------- KPI row
        private Control KpiRow()
        {
            // Card height covers the big score, the name line, two small stat lines and 40 px of
            // padding. The row adds 14 px for its bottom padding.
            int cardH = TextRenderer.MeasureText("Ay", FBig).Height
                        + TextRenderer.MeasureText("Ay", FBB).Height + 2 * TextRenderer.MeasureText("Ay", FS).Height + 40;
            int n = _kinds.Count;
            TableLayoutPanel row = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = cardH + 14,
                ColumnCount = n,
                RowCount = 1,
                BackColor = UI.Bg,
                Padding = new Padding(0, 0, 0, 14)
            };
            // Columns split the width equally; for example, four kinds give 25% each.
            for (int i = 0; i < n; i++) row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / n));
            row.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            for (int i = 0; i < n; i++)
                row.Controls.Add(Kpi(NameOf(_kinds[i], true), _kinds[i], ColorOf(_kinds[i])), i, 0);
            return row;
        }

        /// <summary>
        /// Builds one KPI card. Its summary is computed once, here, and every repaint reads that
        /// same snapshot.
        /// </summary>
        private Control Kpi(string name, string kind, Color c)
        {
            ProgressStore.KindSummary sm = ProgressStore.Summary(kind, _all);
            Panel p = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 12, 0), BackColor = UI.Bg };
            NoFlicker(p);
            p.Paint += (s, e) =>
            {
                // Painting is skipped on very small sizes, where the rounded frame and text would
                // not fit.
                if (p.Width < 40 || p.Height < 40) return;

                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, p.Width - 1, p.Height - 1), 14))
                {
                    g.FillPath(UI.BrWhite, path);
                    g.DrawPath(UI.PenLine, path);
                }
                // A 5 px accent bar in the kind's color, inset 14 px from the top and bottom.
                using (SolidBrush acc = new SolidBrush(c))
                    g.FillRectangle(acc, 0, 14, 5, p.Height - 28);

                int pad = 12 + 8;
                int x = pad, y = 12;
                int innerW = p.Width - pad - 14;
                int nameH = TextRenderer.MeasureText("Ay", FBB).Height;
                int statH = TextRenderer.MeasureText("Ay", FS).Height;
                int bigH = TextRenderer.MeasureText("0", FBig).Height;

                TextRenderer.DrawText(g, name, FBB, new Rectangle(x, y, innerW, nameH), c,
                                      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                y += nameH + 2;

                // A kind with no attempts shows only its name and a placeholder line, with no
                // score or trend.
                if (sm.Count == 0)
                {
                    TextRenderer.DrawText(g, "अभी कोई test नहीं", FB,
                                          new Rectangle(x, y + 10, innerW, nameH + 4), UI.Muted,
                                          TextFormatFlags.NoPrefix);
                    return;
                }

                // The big number is the last score. It turns red when it is below the kind's pass
                // mark.
                string big = sm.LastScore.ToString("0.#");
                TextRenderer.DrawText(g, big, FBig, new Point(x - 2, y),
                                      sm.LastScore >= sm.Pass ? UI.Ink : Bad, TextFormatFlags.NoPrefix);
                int bigW = TextRenderer.MeasureText(big, FBig).Width;
                // The "/ max" label starts 6 px inside the measured width of the big number so it
                // sits tight against it, and it is bottom-aligned with the big digits.
                TextRenderer.DrawText(g, "/ " + sm.Max.ToString("0.#") + "  पिछला", FS,
                                      new Point(x + bigW - 6, y + bigH - statH - 6), UI.Muted, TextFormatFlags.NoPrefix);

                // Trend: recent average vs the average before it.
                if (sm.PrevAvg5 >= 0)
                {
                    // A trend appears only when PrevAvg5 is not negative. It compares the recent
                    // average with the one before it. Example: Avg5 7.2 and PrevAvg5 6.5 give a
                    // green "▲ 0.7"; a difference of zero also shows as a green ▲.
                    double d = sm.Avg5 - sm.PrevAvg5;
                    string delta = (d >= 0 ? "▲ " : "▼ ") + Math.Abs(d).ToString("0.#");
                    Size ds = TextRenderer.MeasureText(delta, FBB);
                    TextRenderer.DrawText(g, delta, FBB, new Point(p.Width - ds.Width - 16, y + 8),
                                          d >= 0 ? UI.Green : Bad, TextFormatFlags.NoPrefix);
                }
                y += bigH;

                // The label shows min(5, Count), so a kind with 3 tests reads "पिछले 3".
                string avg = "औसत (पिछले " + Math.Min(5, sm.Count) + "): " + sm.Avg5.ToString("0.#")
                           + "   ·   सबसे अच्छा: " + sm.Best.ToString("0.#");
                // Typing kinds show the last WPM and accuracy, rounded to whole numbers. Other
                // kinds show right / total questions from the last attempt.
                string sub = sm.Count + " test"
                           + (IsTyping(kind)
                              ? "   ·   पिछली speed: " + sm.Last.wpm.ToString("0") + " WPM, " + sm.Last.acc.ToString("0") + "%"
                              : "   ·   पिछली बार " + sm.Last.right + " / " + sm.Last.total + " प्रश्न सही");
                TextRenderer.DrawText(g, avg, FS, new Rectangle(x, y, innerW, statH + 2), UI.Muted,
                                      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, sub, FS, new Rectangle(x, y + statH + 2, innerW, statH + 2), UI.Muted,
                                      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            };
            // Every position in the card depends on its size, so a resize forces a full repaint.
            p.Resize += (s, e) => p.Invalidate();
            return p;
        }

        // ---------------------------------------------------------- chart
        private sealed class Pt
        {
            /// <summary>
            /// One plotted marker: its pixel position, its attempt and its kind color. Paint
            /// rebuilds these, and the mouse handlers hit-test them.
            /// </summary>
            public PointF P;
            public ProgressStore.Attempt A;
            public Color C;
        }

        // One-off drill/practice runs are the same kind of attempt row but
        // not a weakness measurement, so the chart excludes src == "drill".
        private Control ChartCard()
        {
            // These arrays share one index k per kind. The closures capture on[], so a legend
            // toggle lasts across repaints until the form closes.
            string[] kinds = _kinds.ToArray();
            int K = kinds.Length;
            string[] names = new string[K];
            Color[] cols = new Color[K];
            bool[] on = new bool[K];
            double[] maxes = new double[K];
            for (int k = 0; k < K; k++)
            {
                names[k] = NameOf(kinds[k], false);
                cols[k] = ColorOf(kinds[k]);
                on[k] = true;
                maxes[k] = ProgressStore.MaxOf(kinds[k]);
            }

            // When every shown kind has the same max, the axis is the real
            // score; mixed maxes fall back to %.
            bool same = true;
            // same stays true only if every max is within 0.001 of the first kind's max.
            bool samePass = true;
            double passFirst = K > 0 ? ProgressStore.PassOf(kinds[0]) : 9;
            for (int k = 1; k < K; k++)
            {
                if (Math.Abs(maxes[k] - maxes[0]) > 0.001) same = false;
                // samePass compares pass marks as fractions of each kind's max. Kinds with
                // different maxes can still share a line: a pass of 25 out of 50 and a pass of 50
                // out of 100 both give 0.5.
                if (Math.Abs(ProgressStore.PassOf(kinds[k]) / maxes[k]
                             - passFirst / maxes[0]) > 0.001) samePass = false;
            }
            // With a shared max, the axis uses real marks; otherwise it runs 0–100 as a
            // percentage. The pass ratio is scaled onto that axis (ratio 0.5 on a 100 axis gives
            // 50), and -1 means no shared pass line.
            double axisMax = same && K > 0 ? maxes[0] : 100;
            double passLine = samePass && K > 0 ? (passFirst / maxes[0]) * axisMax : -1;
            // The caption states the unit of the axis: marks out of the shared max, or a
            // percentage.
            string axisCap = same ? "अंक (" + axisMax.ToString("0.#") + " में से)" : "अंक (% में)";
            // The tick aims at about five gridlines. axisMax 100 gives raw 20 and a step of 20;
            // axisMax 50 gives a step of 10.
            double tick = NiceStep(axisMax / 5d);

            // Oldest -> newest, last 40 scored points on a FIXED index axis.
            List<ProgressStore.Attempt> data = new List<ProgressStore.Attempt>();
            // Walks from the newest attempt backwards and inserts each one at the front. data ends
            // up ordered oldest to newest and holds at most 40 non-drill attempts.
            for (int i = _all.Count - 1; i >= 0 && data.Count < 40; i--)
                if (_all[i].src != "drill") data.Insert(0, _all[i]);

            Panel card = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 12, 0), BackColor = UI.Bg };
            NoFlicker(card);

            // pts, hover and legend are shared by Paint and the mouse handlers. Paint rebuilds pts
            // and legend, so hit tests use the geometry of the last paint.
            List<Pt> pts = new List<Pt>();
            Pt hover = null;
            List<KeyValuePair<Rectangle, int>> legend = new List<KeyValuePair<Rectangle, int>>();

            card.Paint += (s, e) =>
            {
                // On a card smaller than 120 px either way, nothing is drawn.
                if (card.Width < 120 || card.Height < 120) return;

                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, card.Width - 1, card.Height - 1), 14))
                {
                    g.FillPath(UI.BrWhite, path);
                    g.DrawPath(UI.PenLine, path);
                }

                int midH = TextRenderer.MeasureText("Ay", FH).Height;
                int smH = TextRenderer.MeasureText("Ay", FS).Height;
                // The heading count is data.Count across all shown kinds, including kinds toggled
                // off.
                TextRenderer.DrawText(g, "पिछले " + data.Count + " test — " + axisCap, FH, new Point(20, 14),
                                      UI.Ink, TextFormatFlags.NoPrefix);

                // Legend: clickable toggles.
                legend.Clear();
                // Legend chips run left to right in one row under the heading, and each one's
                // rectangle is stored for the click and hover tests.
                int lx = 20, ly = 14 + midH + 8;
                for (int k = 0; k < K; k++)
                {
                    string nm = names[k];
                    int nmW = TextRenderer.MeasureText(nm, FS).Width;
                    Rectangle r = new Rectangle(lx, ly, nmW + 30, smH + 8);

                    using (GraphicsPath chipPath = UI.Round(r, 9))
                    {
                        using (SolidBrush bg = new SolidBrush(on[k] ? Color.FromArgb(244, 246, 252) : Color.White))
                        {
                            g.FillPath(bg, chipPath);
                            using (Pen pen = new Pen(on[k] ? cols[k] : UI.Line))
                                g.DrawPath(pen, chipPath);
                        }
                    }

                    using (SolidBrush bullet = new SolidBrush(on[k] ? cols[k] : UI.Line))
                        g.FillEllipse(bullet, r.X + 9, r.Y + r.Height / 2 - 4, 8, 8);
                    TextRenderer.DrawText(g, nm, FS, new Point(r.X + 22, r.Y + 4), on[k] ? UI.Ink : UI.Muted,
                                          TextFormatFlags.NoPrefix);
                    legend.Add(new KeyValuePair<Rectangle, int>(r, k));
                    lx = r.Right + 8;
                }

                // The marker key is right-aligned, but it never starts less than 8 px past the
                // last chip.
                const string mark = "◆ = Live Test   ● = Practice";
                TextRenderer.DrawText(g, mark, FS,
                                      new Point(Math.Max(lx + 8, card.Width - TextRenderer.MeasureText(mark, FS).Width - 18),
                                                ly + 4), UI.Muted, TextFormatFlags.NoPrefix);

                // The plot keeps a 52 px left margin for scale labels, 22 px on the right, and 40
                // px at the bottom for date labels.
                Rectangle plot = new Rectangle(52, ly + smH + 26, card.Width - 52 - 22,
                                               card.Height - (ly + smH + 26) - 40);
                // If the plot would be smaller than 60 px either way, painting stops here.
                if (plot.Width < 60 || plot.Height < 60) return;

                // Score gridlines + scale on the left.
                using (Pen grid = new Pen(Color.FromArgb(236, 239, 246)))
                    for (double v = 0; v <= axisMax + 0.001; v += tick)
                    {
                        // Values map linearly: 0 is at the bottom and axisMax at the top. The loop
                        // bound adds 0.001 so the top line still draws despite floating-point
                        // accumulation; axisMax 10 with tick 2 gives lines at 0, 2, 4, 6, 8 and
                        // 10.
                        float y = plot.Bottom - (float)(v / axisMax) * plot.Height;
                        g.DrawLine(grid, plot.Left, y, plot.Right, y);
                        TextRenderer.DrawText(g, v.ToString("0.#"), FS,
                                              new Rectangle(8, (int)y - smH / 2, 36, smH),
                                              UI.Muted, TextFormatFlags.NoPrefix | TextFormatFlags.Right);
                    }

                // One shared pass line when every kind agrees.
                if (passLine >= 0)
                {
                    // The shared pass line is a dashed, semi-transparent red line at the same
                    // linear position.
                    float py = plot.Bottom - (float)(passLine / axisMax) * plot.Height;
                    using (Pen pen = new Pen(Color.FromArgb(150, Bad), 1.4f) { DashStyle = DashStyle.Dash })
                        g.DrawLine(pen, plot.Left, py, plot.Right, py);
                    // On a percentage axis, the label ends with "%".
                    string pl = "पास " + passLine.ToString("0.#") + (same ? "" : "%");
                    TextRenderer.DrawText(g, pl, FS,
                                          new Point(plot.Right - TextRenderer.MeasureText(pl, FS).Width - 4, (int)py - smH - 1),
                                          Bad, TextFormatFlags.NoPrefix);
                }

                // Fixed, equally-spaced index axis (calm shape).
                int n = data.Count;
                // A single point sits in the horizontal middle. Otherwise points are spaced evenly
                // with an 8 px inset on each side: a left edge of 52, a width of 416 and n=5 give
                // x = 60, 160, 260, 360, 460.
                Func<int, float> X = delegate(int i)
                {
                    return n <= 1 ? plot.Left + plot.Width / 2f
                                  : plot.Left + 8 + i * (plot.Width - 16f) / (n - 1);
                };
                // Every ceil(n/6)-th point gets a date label, so there are at most six. With n=40
                // the step is 7, giving labels at indexes 0, 7, …, 35.
                int every = Math.Max(1, (int)Math.Ceiling(n / 6d));
                for (int i = 0; i < n; i += every)
                {
                    string lbl = data[i].When.ToString("dd MMM", CultureInfo.InvariantCulture);
                    int w = TextRenderer.MeasureText(lbl, FS).Width;
                    TextRenderer.DrawText(g, lbl, FS, new Point((int)X(i) - w / 2, plot.Bottom + 8),
                                          UI.Muted, TextFormatFlags.NoPrefix);
                }

                // Kinds that are toggled off add no points, so they are neither drawn nor
                // hoverable.
                pts.Clear();
                for (int k = 0; k < K; k++)
                {
                    if (!on[k]) continue;
                    List<PointF> seg = new List<PointF>();
                    for (int i = 0; i < n; i++)
                    {
                        if (data[i].kind != kinds[k]) continue;
                        // The height comes from the attempt's Pct as a fraction of the plot
                        // height, not from its marks and axisMax.
                        PointF p = new PointF(X(i), plot.Bottom - (float)data[i].Pct * plot.Height);
                        seg.Add(p);
                        pts.Add(new Pt { P = p, A = data[i], C = cols[k] });
                    }
                    // A kind with only one point gets a marker but no line. Each line joins that
                    // kind's points in order, even where other kinds' points lie between them.
                    if (seg.Count >= 2)
                        using (Pen pen = new Pen(cols[k], 2.2f))
                            g.DrawLines(pen, seg.ToArray());
                }

                // Live Tests are drawn as diamonds, everything else as ringed dots.
                foreach (Pt pt in pts)
                {
                    // Markers are drawn after all the lines so they sit on top. A src of "live"
                    // gets a diamond.
                    bool live = pt.A.src == "live";
                    using (SolidBrush fill = new SolidBrush(pt.C))
                    {
                        if (live)
                        {
                            PointF[] d4 = { new PointF(pt.P.X, pt.P.Y - 6),
                                            new PointF(pt.P.X + 6, pt.P.Y),
                                            new PointF(pt.P.X, pt.P.Y + 6),
                                            new PointF(pt.P.X - 6, pt.P.Y) };
                            g.FillPolygon(fill, d4);
                        }
                        else
                        {
                            // A white disk under the smaller colored dot gives the ringed look.
                            g.FillEllipse(Brushes.White, pt.P.X - 5, pt.P.Y - 5, 10, 10);
                            g.FillEllipse(fill, pt.P.X - 3.5f, pt.P.Y - 3.5f, 7, 7);
                        }
                    }
                }

                if (hover != null)
                {
                    ProgressStore.Attempt h = hover.A;
                    string kindName = NameOf(h.kind, true);
                    // "smart" and "drill" both read as Smart Practice. Any other src, including
                    // null, reads as Practice.
                    string src = h.src == "live" ? "Live Test" : (h.src == "mytest" ? "My Test" : ((h.src == "smart" || h.src == "drill") ? "Smart Practice" : "Practice"));
                    string[] lines = {
                        kindName + "  ·  " + h.marks.ToString("0.##") + " / " + h.max.ToString("0.##") + " अंक",
                        h.title ?? "",
                        h.When.ToString("dd MMM yyyy, hh:mm tt", CultureInfo.InvariantCulture) + "  ·  " + src };
                    // The bubble is as wide as its widest line, capped at 380 px; longer lines get
                    // an ellipsis.
                    int tw = 0;
                    foreach (string l in lines) tw = Math.Max(tw, TextRenderer.MeasureText(l, FS).Width);
                    tw = Math.Min(tw, 380);
                    int th = lines.Length * (smH + 2) + 14;
                    int tx = (int)hover.P.X + 12, ty = (int)hover.P.Y - th - 10;
                    // The bubble flips to the left of the point if it would cross the right edge,
                    // and below the point if it would cross the top.
                    if (tx + tw + 20 > card.Width - 6) tx = (int)hover.P.X - tw - 32;
                    if (ty < 8) ty = (int)hover.P.Y + 12;

                    using (GraphicsPath bubble = UI.Round(new Rectangle(tx, ty, tw + 20, th), 8))
                    {
                        g.FillPath(Brushes.White, bubble);
                        using (Pen pen = new Pen(hover.C)) g.DrawPath(pen, bubble);
                    }
                    int yy = ty + 7;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        TextRenderer.DrawText(g, lines[i], i == 0 ? FBB : FS,
                                              new Rectangle(tx + 10, yy, tw + 4, smH + 4),
                                              i == 0 ? hover.C : UI.Muted,
                                              TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                        yy += smH + 2;
                    }
                }
            };

            // Finds the nearest marker within 12 px (squared distance below 144). It repaints only
            // when the hovered marker changes.
            card.MouseMove += (s, e) =>
            {
                Pt near = null;
                double best = 12 * 12;
                foreach (Pt pt in pts)
                {
                    double dx = pt.P.X - e.X, dy = pt.P.Y - e.Y;
                    double d = dx * dx + dy * dy;
                    if (d < best) { best = d; near = pt; }
                }
                bool overLegend = false;
                foreach (KeyValuePair<Rectangle, int> l in legend)
                    if (l.Key.Contains(e.Location)) overLegend = true;
                card.Cursor = overLegend ? Cursors.Hand : Cursors.Default;
                // A plain reference comparison: the Pt objects come from the current pts list, so
                // identity is enough.
                if ((object)near != (object)hover) { hover = near; card.Invalidate(); }
            };
            card.MouseLeave += (s, e) => { if (hover != null) { hover = null; card.Invalidate(); } };
            // Clicking a chip toggles its kind. Hover is cleared because the next paint rebuilds
            // pts without the hidden kind.
            card.MouseClick += (s, e) =>
            {
                foreach (KeyValuePair<Rectangle, int> l in legend)
                    if (l.Key.Contains(e.Location))
                    {
                        on[l.Value] = !on[l.Value];
                        hover = null;
                        card.Invalidate();
                        return;
                    }
            };
            card.Resize += (s, e) => card.Invalidate();
            return card;
        }

        // A "nice" axis tick: 1/2/2.5/4/5/10 × power of ten.
        private static double NiceStep(double raw)
        {
            // Returns the smallest of 1, 2, 2.5, 4, 5 or 10 times a power of ten that is at least
            // raw. For example, 3.2 gives 4 and 14 gives 20. A raw value of zero or less returns
            // 5.
            if (raw <= 0) return 5;
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            foreach (double m in new[] { 1d, 2d, 2.5, 4d, 5d, 10d })
                if (m * mag >= raw - 1e-9) return m * mag;
            return 10 * mag;
        }

        // ---------------------------------------------------------- weak topics
        private Control WeakCard()
        {
            // Asks for at most 5 weak topics, taken from the filtered attempts of the shown kinds.
            List<ProgressStore.Weak> weak = ProgressStore.WeakTopics(_all, 5, _kinds);

            // This Padding is overwritten just below, once the title and subtitle heights are
            // known.
            Panel card = new Panel { Dock = DockStyle.Fill, BackColor = UI.Bg, Padding = new Padding(18, 0, 18, 14) };
            NoFlicker(card);

            int titleH = TextRenderer.MeasureText("Ay", FH).Height;
            int subH = TextRenderer.MeasureText("Ay", FS).Height;

            // The card paints its own frame, title and subtitle; the list control sits inside the
            // padding below them.
            card.Paint += (s, e) =>
            {
                if (card.Width < 40 || card.Height < 40) return;

                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, card.Width - 1, card.Height - 1), 14))
                {
                    g.FillPath(UI.BrWhite, path);
                    g.DrawPath(UI.PenLine, path);
                }
                TextRenderer.DrawText(g, "आपके " + (weak.Count > 0 ? weak.Count + " " : "") + "कमज़ोर topic",
                                      FH, new Point(20, 14), UI.Ink, TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, "सभी tests मिलाकर — जहाँ सबसे ज़्यादा बार गलती हुई", FS,
                                      new Point(21, 14 + titleH + 2), UI.Muted, TextFormatFlags.NoPrefix);
            };
            // Leaves room for the painted title and subtitle above the list.
            card.Padding = new Padding(14, 14 + titleH + subH + 14, 14, 12);

            FlowLayoutPanel list = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false,
                AutoScroll = true, BackColor = Color.White, Padding = new Padding(0)
            };
            // The list scrolls only vertically; rows are made as wide as the client area in the
            // Resize handler below.
            list.HorizontalScroll.Maximum = 0;
            NoFlicker(list);

            if (weak.Count == 0)
            {
                list.Controls.Add(new Label
                {
                    AutoSize = false, Width = 420, Height = 90, ForeColor = UI.Muted, Font = FB,
                    UseMnemonic = false,
                    Text = "अभी कोई कमज़ोर topic नहीं मिला। 👍\r\nकुछ और tests देने पर यहाँ वे topic दिखेंगे जिनमें आपसे बार-बार गलती होती है।"
                });
            }
            // Ranks start at 1 for the first topic WeakTopics returns.
            for (int i = 0; i < weak.Count; i++)
                list.Controls.Add(WeakRow(i + 1, weak[i]));

            // When the vertical bar is hidden, the bar's width is taken off, so rows get the same
            // width whether or not the bar later appears. Rows are never narrower than 200 px.
            list.Resize += (s, e) =>
            {
                int w = list.ClientSize.Width - (list.VerticalScroll.Visible ? 0 : SystemInformation.VerticalScrollBarWidth) - 2;
                foreach (Control c in list.Controls) c.Width = Math.Max(200, w);
            };

            card.Controls.Add(list);
            return card;
        }

        /// <summary>
        /// n is the 1-based rank shown in the badge. The row's height is fixed here from the text
        /// metrics.
        /// </summary>
        private Control WeakRow(int n, ProgressStore.Weak w)
        {
            Color kc = ColorOf(w.Kind);
            int nameH = TextRenderer.MeasureText("Ay", FBB).Height;
            int subH = TextRenderer.MeasureText("Ay", FS).Height;
            bool hasEx = !string.IsNullOrEmpty(w.Examples);
            // rowH adds up the name line, the stat line, the mastery bar, an optional example
            // line, two tip lines, and the fixed gaps between them.
            int rowH = 12 + nameH + 4 + subH + 8 + 6 + 8 + (hasEx ? (subH + 4) : 0) + 2 * (subH + 1) + 14;

            Panel row = new Panel { Height = rowH, Width = 420, Margin = new Padding(0, 0, 0, 6), BackColor = Color.White };
            NoFlicker(row);

            Button btn = null;
            // A practice button exists only for topics marked CanPractice. Key and kind are copied
            // to locals so the click handler keeps this row's values.
            if (w.CanPractice)
            {
                btn = new Button
                {
                    Text = "अभ्यास करें", Font = FBB, FlatStyle = FlatStyle.Flat, UseMnemonic = false,
                    BackColor = Color.White, ForeColor = kc, Cursor = Cursors.Hand, TabStop = false
                };
                btn.FlatAppearance.BorderColor = kc;
                btn.FlatAppearance.BorderSize = 1;
                btn.Size = new Size(TextRenderer.MeasureText(btn.Text, FBB).Width + 26, nameH + 14);
                // The topic key becomes focusKey, so practice is narrowed to this one weakness.
                string key = w.Key, kind = w.Kind;
                btn.Click += (s, e) => StartSmart(kind, key);
                row.Controls.Add(btn);
            }

            row.Paint += (s, e) =>
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, row.Width - 1, row.Height - 1), 10))
                {
                    using (SolidBrush bg = new SolidBrush(Color.FromArgb(250, 251, 254))) g.FillPath(bg, path);
                    g.DrawPath(UI.PenLine, path);
                }
                // Number badge.
                using (SolidBrush badge = new SolidBrush(kc)) g.FillEllipse(badge, 12, 12, 26, 26);
                // The rank number is centered inside a 26 px circle in the kind's color.
                TextRenderer.DrawText(g, n.ToString(), FBB, new Rectangle(12, 12, 26, 26), Color.White,
                                      TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);

                int tx = 50;
                // Text stops 10 px before the button, or 14 px before the row edge when there is
                // no button, and is never narrower than 60 px.
                int btnLeft = btn != null ? btn.Left - 10 : row.Width - 14;
                int textW = Math.Max(60, btnLeft - tx);

                int y = 12;
                TextRenderer.DrawText(g, w.Name, FBB, new Rectangle(tx, y, textW, nameH + 2), UI.Ink,
                                      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                y += nameH + 4;
                TextRenderer.DrawText(g, w.Stat, FS, new Rectangle(tx, y, textW, subH + 2),
                                      w.Improving ? UI.Green : Bad, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                y += subH + 8;

                // Mastery bar.
                int barW = Math.Max(40, row.Width - tx - 14);
                // The grey track spans the row width from the text column minus 14 px, and is at
                // least 40 px.
                using (GraphicsPath track = UI.Round(new Rectangle(tx, y, barW, 6), 3))
                using (SolidBrush tb = new SolidBrush(Color.FromArgb(236, 239, 246))) g.FillPath(tb, track);
                // Fill is Rate (capped at 1) times the bar width, and at least 6 px. barW 300 with
                // Rate 0.4 gives 120 px, green if improving and red otherwise.
                int fillW = Math.Max(6, (int)(barW * Math.Min(1d, w.Rate)));
                using (GraphicsPath fill = UI.Round(new Rectangle(tx, y, fillW, 6), 3))
                using (SolidBrush fb = new SolidBrush(w.Improving ? UI.Green : Bad)) g.FillPath(fb, fill);
                y += 14;

                if (hasEx)
                {
                    TextRenderer.DrawText(g, w.Examples, FS, new Rectangle(tx, y, row.Width - tx - 14, subH + 2),
                                          UI.Ink, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                    y += subH + 4;
                }
                // An empty Tip draws nothing. Otherwise it is prefixed and wrapped into at most
                // two lines, with an ellipsis.
                string tip = string.IsNullOrEmpty(w.Tip) ? "" : ("सलाह: " + w.Tip);
                TextRenderer.DrawText(g, tip, FS, new Rectangle(tx, y, row.Width - tx - 14, 2 * (subH + 1) + 2),
                                      UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);
            };

            // The button stays pinned 12 px from the right edge; a repaint follows because the
            // text width depends on where the button sits.
            row.Resize += (s, e) =>
            {
                if (btn != null) btn.Location = new Point(row.Width - btn.Width - 12, 10);
                row.Invalidate();
            };
            return row;
        }

        // ---------------------------------------------------------- smart practice
        private void StartSmart(string kind, string focusKey)
        {
            // Typing kinds go to StartTypingDrill. For other kinds, nothing is built unless
            // MistakeBank or the wrong types in the attempts still hold something to practice.
            if (IsTyping(kind))
            {
                StartTypingDrill(kind, focusKey);
                return;
            }
            string name = NameOf(kind, false);
            if (MistakeBank.OpenQuestionCount(kind) == 0 && ProgressStore.WrongTypes(_all, kind).Count == 0)
            {
                MessageBox.Show(this,
                    "अभी " + name + " में कोई गलत formatting बाकी नहीं है। 👍\n\n" + name
                    + " की जो भी formatting आप किसी test में गलत करेंगे, सिर्फ़ उसी का Smart Practice बनेगा — और सही होते ही वह हट जाएगी।",
                    "Smart Practice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            List<SmartPractice.Set> sets = null;
            Cursor = Cursors.WaitCursor;
            // Any failure while building is logged, and if logging itself fails that is ignored.
            // The failure is then treated as no sets, and the cursor is restored in finally.
            try { sets = SmartPractice.BuildMany(kind, _pool, focusKey, 5); }
            catch (Exception ex) { try { DialogRescue.Log("smart practice fail: " + ex); } catch { } sets = null; }
            finally { Cursor = Cursors.Default; }
            if (sets == null || sets.Count == 0)
            {
                MessageBox.Show(this,
                    "आपकी exercises में इन topics के प्रश्न अभी नहीं मिले।\n\n"
                    + "\"Update Exercises\" दबाकर नई exercises लें" + (Licensed() ? "" : ", या पूरी exercises के लिए software Activate करें") + "।",
                    "Smart Practice", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Each set is described by its question count, how many exercises it merges, its
            // minutes and its topic names. A null result means the user backed out, and the form
            // stays open.
            SmartPractice.Set pick = PracticePicker.Pick(this, "Smart Practice — MS " + name,
                "सिर्फ़ वही formatting जो आपने गलत की थी — पूरी exercise नहीं। पहले set में ठीक वही प्रश्न जो गलत हुए थे, बाकी set में दूसरी exercises के उसी formatting वाले प्रश्न। जो प्रश्न / formatting सही हो जाए, वह अगली बार नहीं आता।",
                ColorOf(kind), sets, st => st.Questions + " प्रश्न"
                + (st.Sources > 1 ? " · " + st.Sources + " exercises एक ही document में (पैरा नंबर ध्यान से देखें)" : "")
                + " · " + st.Minutes + " मिनट\nTopics: " + string.Join(", ", st.TopicNames.ToArray()));
            if (pick == null) return;
            // The picked exercise and its time limit are handed to the caller through the two
            // public properties before closing with OK.
            Pending = pick.Ex;
            PendingMinutes = pick.Minutes;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Builds typing practice sets for one kind. weakKey comes from a weak-topic row and is
        /// null from the header button.
        /// </summary>
        private void StartTypingDrill(string kind, string weakKey)
        {
            // lang is only used in the messages and picker titles.
            string lang = kind == "typing_hi" ? "हिंदी" : "English";
            // The weakness group is the tag after the last ':' of the key.
            string group = null;
            // The group is the text after the last ':' of the key, so a key "x:space" gives
            // "space". A key with no ':' gives a null group, just as a missing key does.
            if (!string.IsNullOrEmpty(weakKey))
            {
                int cut = weakKey.LastIndexOf(':');
                group = cut >= 0 ? weakKey.Substring(cut + 1) : null;
            }
            // Omitted words, added words and speed are practiced with whole passages. Every other
            // group, or no group, gets short word sets.
            bool passages = group == "omit" || group == "add" || group == "speed";
            List<SmartPractice.Set> sets = null;
            Cursor = Cursors.WaitCursor;
            try
            {
                sets = passages
                    ? SmartPractice.BuildPassageSets(kind, _pool, 3)
                    : SmartPractice.BuildTypingSets(kind, group, _pool);
            }
            catch (Exception ex) { try { DialogRescue.Log("typing drill fail: " + ex); } catch { } sets = null; }
            finally { Cursor = Cursors.Default; }
            if (sets == null || sets.Count == 0)
            {
                MessageBox.Show(this,
                    passages
                        ? "अभी " + lang + " typing के नए passage नहीं मिले।\n\n\"Update Exercises\" दबाकर नई exercises लें, फिर Typing tab से पूरा passage टाइप करें।"
                        : "अभी " + lang + " typing में कोई गलत शब्द बाकी नहीं है। 👍\n\nजो भी शब्द आप किसी test में गलत टाइप करेंगे, वह यहाँ जुड़ जाएगा — और 2 अलग अभ्यास में सही टाइप करने पर अपने आप हट जाएगा।",
                    "Smart Practice — " + lang + " Typing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Names the kind of mistake for the picker title. No group, or an unknown one, reads
            // as plain wrong words.
            string dropName = group == "space" ? "Space की गलती वाले"
                              : group == "cap" ? "Capital / small वाले"
                              : group == "improper" ? "गलत keys से बने"
                              : "गलत";
            // Each word set shows its word count, its minutes and at most 8 example words,
            // followed by an ellipsis when there are more.
            SmartPractice.Set pick = passages
                ? PracticePicker.Pick(this, "Smart Practice — " + lang + " Typing (पूरा passage)",
                    "शब्द छूटना, extra शब्द और speed पूरे passage से ही सुधरते हैं — ये वे passage हैं जो आपने हाल में नहीं किए।",
                    kind == "typing_hi" ? CHi : CEn, sets, st => "पूरा passage · " + st.Minutes + " मिनट")
                : PracticePicker.Pick(this, "Smart Practice — " + lang + " Typing (" + dropName + " शब्द)",
                    "आपके सभी tests के " + dropName + " शब्दों के " + sets.Count + " छोटे passage — हर passage में अलग शब्द। हर शब्द पहले 3-3 बार, फिर सारे शब्द मिलाकर दो बार। जो शब्द " + 2 + " अलग अभ्यास / test में सही टाइप होगा, वह सूची से हट जाएगा।",
                    kind == "typing_hi" ? CHi : CEn, sets, st => st.Questions + " गलत शब्द · " + st.Minutes
                        + " मिनट\nजैसे: " + string.Join(",  ", st.TopicNames.GetRange(0, Math.Min(8, st.TopicNames.Count)).ToArray())
                        + (st.TopicNames.Count > 8 ? " …" : ""));
            if (pick == null) return;
            Pending = pick.Ex;
            PendingMinutes = pick.Minutes;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// True as soon as any pool exercise is not free. An empty pool or an all-free pool returns
        /// false.
        /// </summary>
        private bool Licensed()
        {
            foreach (ExerciseInfo x in _pool) if (!x.is_free) return true;
            return false;
        }

        /// <summary>
        /// The empty-state panel names the parts the user can take a test in, using EmptyParts.
        /// </summary>
        private Control Empty()
        {
            Panel p = new Panel { Dock = DockStyle.Fill, BackColor = UI.Bg };
            p.Paint += (s, e) =>
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The message box is at most 640 px wide and 200 px tall, centered and lifted 40
                // px, but kept at least 20 px from the top.
                int w = Math.Min(640, p.Width - 40), h = 200;
                Rectangle b = new Rectangle((p.Width - w) / 2, Math.Max(20, (p.Height - h) / 2 - 40), w, h);
                using (GraphicsPath path = UI.Round(b, 16))
                {
                    g.FillPath(UI.BrWhite, path);
                    g.DrawPath(UI.PenLine, path);
                }
                TextRenderer.DrawText(g, "अभी आपका कोई test नहीं है", FH, new Rectangle(b.X, b.Y + 40, b.Width, 30),
                                      UI.Ink, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g,
                                      EmptyParts() + " का कोई भी test दें — यहाँ आपके अंकों का graph,\r\nकमज़ोर topics और Smart Practice दिखने लगेंगे।", FB,
                                      new Rectangle(b.X + 30, b.Y + 84, b.Width - 60, 70), UI.Muted,
                                      TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
            };
            p.Resize += (s, e) => p.Invalidate();
            return p;
        }
        /// <summary>
        /// The two typing kinds merge into a single "Typing" entry. typing_hi, typing_en, word and
        /// excel give "Typing, Word या Excel". With no parts at all, a generic phrase is returned.
        /// </summary>
        private string EmptyParts()
        {
            List<string> parts = new List<string>();
            bool hasTyping = false;
            foreach (string k in _kinds)
            {
                if (IsTyping(k)) { if (!hasTyping) { hasTyping = true; parts.Add("Typing"); } continue; }
                parts.Add(NameOf(k, false));
            }
            if (parts.Count > 1)
                return string.Join(", ", parts.GetRange(0, parts.Count - 1).ToArray()) + " या " + parts[parts.Count - 1];
            return parts.Count == 1 ? parts[0] : "किसी भी हिस्से";
        }

        /// <summary>
        /// Control.DoubleBuffered is protected, so it is set through reflection for panels this
        /// class does not subclass. Any failure is ignored, and the panel simply stays
        /// single-buffered.
        /// </summary>
        private static void NoFlicker(Control c)
        {
            try
            {
                typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(c, true, null);
            }
            catch { }
        }
    }
}
