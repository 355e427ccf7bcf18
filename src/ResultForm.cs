/*
 * Keeps the exam's marking rules as static settings and shows a scrollable result screen built
 * from them. UseExam, UseExamExtra and ResetExam set the band scheme, pass mark, partial credit,
 * negative marking and guide flag, and MarksFor and Earned turn a question number and its check
 * outcomes into marks. The constructor copies the per-question marks and the current settings into
 * a PdfReport.Data, totals the score, and stacks a header card above one card per question. Cards
 * resize to the scroller width, and Export PDF writes that same copy on a background thread while
 * the window keeps processing messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Word / Excel / PowerPoint ka result screen (efficiency PDF ka screen wala roop), aur upar
    /// static marking: exam ki anka yojana (scheme), pass anka, aanshik aur negative anka.
    /// </summary>
    internal sealed class ResultForm : Form
    {
        // ─────────────── marking (static) ───────────────

        // "1-7:1, 8-13:2, 14-15:3" = 25 anka; antim khand khula (ExamInfo.ParseScheme jaisa).
        private static readonly double[][] DefaultScheme =
        {
            new double[] { 1, 7, 1 }, new double[] { 8, 13, 2 }, new double[] { 14, 1000, 3 }
        };
        // PDF worker thread par bhi padha jata hai — array poora badla jata hai, kabhi andar se nahi.
        private static double[][] _scheme = DefaultScheme;

        /// <summary>Chalu khand {pehla, antim, har prashn ke anka}; kabhi null nahi.</summary>
        public static double[][] Scheme { get { return _scheme; } }
        /// <summary>
        /// When set, a wrong answer earns the fraction of its checks that passed instead of zero.
        /// </summary>
        public static bool Partial;
        /// <summary>
        /// Subtracted from every wrong answer, including one that got partial credit.
        /// </summary>
        public static double Negative;
        /// <summary>
        /// When false, failed question cards leave out the guide text.
        /// </summary>
        public static bool ShowGuide = true;
        /// <summary>
        /// Compared against the total after it is clamped at zero; ResetExam restores 9.
        /// </summary>
        internal static double Pass = 9;

        /// <summary>Prashn q (1 se) ke anka. Antim khand khula hai.</summary>
        public static double MarksFor(int q)
        {
            // Reads the field once, so a scheme swapped by UseExam mid-loop cannot mix two schemes
            // in one lookup.
            double[][] s = _scheme;
            for (int i = 0; i < s.Length; i++)
                if (q >= s[i][0] && (q <= s[i][1] || i == s.Length - 1)) return s[i][2];
            return 0;
        }

        /// <summary>Sahi = poore anka; galat par Partial ho to paas hue checks ka hissa; fir Negative kategi.</summary>
        public static double Earned(int q, bool ok, List<CheckOutcome> outs)
        {
            // Uses the live static settings; the constructor calls the overload with its own
            // captured values instead.
            return Earned(MarksFor(q), ok, outs, Partial, Negative);
        }

        internal static double Earned(double marks, bool ok, List<CheckOutcome> outs, bool partial, double negative)
        {
            // A correct answer gets full marks and no negative.
            if (ok) return marks;
            double got = 0;
            if (partial)
            {
                int right, total;
                QuestionAnalysis.Count(outs, out right, out total);
                // Example: marks 2, 3 of 4 checks right gives 1.5, and Negative 0.5 then returns
                // 1.0. With no counted checks the partial credit stays 0.
                if (total > 0) got = marks * right / total;
            }
            // One question can go below zero; only the overall total is clamped, in the
            // constructor.
            return got - negative;
        }

        /// <summary>
        /// index0 is zero-based. Missing details or an out-of-range index give null rather than an
        /// exception.
        /// </summary>
        public static List<CheckOutcome> OutsOf(ResultDetails det, int index0)
        {
            if (det == null || det.Outcomes == null || index0 < 0 || index0 >= det.Outcomes.Count) return null;
            return det.Outcomes[index0];
        }

        public static string SchemeText { get { return SchemeTextOf(_scheme); } }

        /// <summary>"Q1-7 = 1 अंक · Q8-13 = 2 अंक · Q14+ = 3 अंक"; null = default yojana.</summary>
        public static string SchemeTextOf(double[][] s)
        {
            // A null or empty scheme is shown as the default one.
            if (s == null || s.Length == 0) s = DefaultScheme;
            List<string> parts = new List<string>();
            for (int i = 0; i < s.Length; i++)
            {
                // Band bounds are stored as doubles and truncated for display.
                int from = (int)s[i][0], to = (int)s[i][1];
                // The last band is open-ended ("14+"). Any other single-question band such as
                // {5,5,2} shows "5", and wider bands show "8-13".
                string q = i == s.Length - 1 ? from + "+" : from == to ? from.ToString() : from + "-" + to;
                // "0.##" drops trailing zeros, so 2 prints as "2" and 1.5 as "1.5".
                parts.Add("Q" + q + " = " + s[i][2].ToString("0.##") + " अंक");
            }
            return string.Join(" · ", parts.ToArray());
        }

        /// <summary>Khand ka naam, jaise "प्रश्न 1–7"; antim "प्रश्न 14 से आगे". scheme null = chalu yojana.</summary>
        public static string SchemeLabel(int band, double[][] scheme = null)
        {
            double[][] s = scheme ?? _scheme;
            // A band index outside the scheme gives an empty label.
            if (band < 0 || band >= s.Length) return "";
            int from = (int)s[band][0], to = (int)s[band][1];
            if (band == s.Length - 1) return "प्रश्न " + from + " से आगे";
            return from == to ? "प्रश्न " + from : "प्रश्न " + from + "–" + to;
        }

        public static void UseExam(double[][] scheme, double pass)
        {
            // The whole array reference is replaced, matching the rule that a published scheme is
            // never changed in place.
            _scheme = scheme == null || scheme.Length == 0 ? DefaultScheme : scheme;
            Pass = pass;
        }

        /// <summary>
        /// Kept apart from UseExam, so these values persist until changed again or cleared by
        /// ResetExam.
        /// </summary>
        public static void UseExamExtra(bool partial, double negative, bool showGuide)
        {
            Partial = partial;
            Negative = negative;
            ShowGuide = showGuide;
        }

        /// <summary>
        /// Restores all five settings to the same defaults the fields start with.
        /// </summary>
        public static void ResetExam()
        {
            _scheme = DefaultScheme;
            Pass = 9;
            Partial = false;
            Negative = 0;
            ShowGuide = true;
        }

        // ─────────────── result screen ───────────────

        private static readonly Color Bad = Color.FromArgb(210, 38, 38);
        /// <summary>
        /// Shared static fonts, used by every form and by Card painting.
        /// </summary>
        private static readonly Font FHead = new Font("Segoe UI", 10.5F, FontStyle.Bold);
        private static readonly Font FText = new Font("Segoe UI", 10F);
        private static readonly Font FTitle = new Font("Segoe UI", 15F, FontStyle.Bold);
        private static readonly Font FBig = new Font("Segoe UI", 24F, FontStyle.Bold);
        /// <summary>
        /// NoPrefix keeps '&amp;' literal, and WordBreak with TextBoxControl wraps to the given
        /// width. Card uses the same flags to measure and to draw, so the heights match.
        /// </summary>
        private const TextFormatFlags Wrap = TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl;

        /// <summary>
        /// Captured once per form and read later by the PDF worker thread.
        /// </summary>
        private readonly PdfReport.Data _report;
        private Button _export;

        public ResultForm(string title, bool byTimer, List<string> texts, List<bool> results, ResultDetails details)
        {
            // Null lists become empty, so the loops and counts below still work.
            results = results ?? new List<bool>();
            texts = texts ?? new List<string>();
            // Anka isi pal ke scheme se; PDF bhi yahi snapshot leti hai.
            double[] marks = new double[results.Count];
            // Marks are fixed here, and the lambda captures this array, so a later UseExam does
            // not change this screen or its PDF. With 3 results, questions 1 to 3 are looked up,
            // and any other q gives 0.
            for (int i = 0; i < marks.Length; i++) marks[i] = MarksFor(i + 1);
            _report = new PdfReport.Data
            {
                Title = title ?? "", ByTimer = byTimer, Texts = texts, Results = results, Details = details,
                MarksFor = q => q >= 1 && q <= marks.Length ? marks[q - 1] : 0, PassMarks = Pass,
                Scheme = _scheme, Partial = Partial, Negative = Negative
            };

            Text = "Result — " + _report.Title;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            MinimumSize = new Size(900, 600);
            BackColor = UI.Bg;
            Font = FText;
            // If the icon file is missing or invalid, the form keeps its default icon.
            try { Icon = new Icon("app.ico"); } catch { }

            Panel scroller = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = UI.Bg, Padding = new Padding(18, 14, 18, 14) };
            // A single top-down column that grows with its cards, while the scroller supplies the
            // scrollbars.
            FlowLayoutPanel stack = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, BackColor = UI.Bg };
            bool excel = details != null && details.IsExcel;
            double got = 0, max = 0;
            int right = 0;
            List<Card> cards = new List<Card>();
            for (int i = 0; i < results.Count; i++)
            {
                List<CheckOutcome> outs = OutsOf(details, i);
                // Scored with the captured marks and the same Partial and Negative values stored
                // in the report, so screen and PDF agree.
                double e = Earned(marks[i], results[i], outs, Partial, Negative);
                // max adds full marks whatever the outcome, and right counts only fully correct
                // answers.
                got += e; max += marks[i];
                if (results[i]) right++;
                // A question with no text gets "", which Card gives zero height.
                cards.Add(QuestionCard(i, results[i], e, marks[i], i < texts.Count ? texts[i] : "", outs, details, excel));
            }
            // Kul anka 0 se neeche nahi (TestForm jaisa); pass isi par.
            if (got < 0) got = 0;
            // Added first so the summary sits above the question cards.
            stack.Controls.Add(Header(got, max, right, results.Count, details));
            foreach (Card c in cards) stack.Controls.Add(c);
            scroller.Controls.Add(stack);
            EventHandler fit = delegate
            {
                // Example: a client width of 1000 gives 1000 − 36 − 24 = 940. Below that, the
                // width never drops under 600 and the scroller scrolls sideways.
                int w = Math.Max(600, scroller.ClientSize.Width - scroller.Padding.Horizontal - 24);
                // The cast holds because only Header and QuestionCard cards are ever added to
                // stack. Each card re-measures its wrapped text for the new width.
                foreach (Control c in stack.Controls) { c.Width = w; ((Card)c).Fit(); }
            };
            scroller.Resize += fit;
            // Also runs when the handle is created, so cards get their first size before any
            // resize happens.
            scroller.HandleCreated += fit;

            Panel foot = new Panel { Dock = DockStyle.Bottom, Height = 64, BackColor = Color.White };
            _export = FootButton("Export PDF", Color.White, UI.Brand);
            _export.FlatAppearance.BorderColor = UI.Brand;
            _export.TabStop = false;
            _export.Click += delegate { ExportPdf(); };
            Button close = FootButton("Close", UI.Brand, Color.White);
            close.FlatAppearance.BorderSize = 0;
            close.Click += delegate { Close(); };
            foot.Resize += delegate
            {
                // Centres both buttons with a 12 px gap. Example: foot width 900 gives (900 − 160
                // − 12 − 160) / 2 = 284.
                int x = (foot.Width - _export.Width - 12 - close.Width) / 2;
                _export.Location = new Point(x, 12);
                close.Location = new Point(x + _export.Width + 12, 12);
            };
            foot.Controls.Add(_export);
            foot.Controls.Add(close);
            // Both Enter and Esc close the form.
            AcceptButton = close;
            CancelButton = close;   // Esc band karta hai

            Controls.Add(scroller);
            Controls.Add(foot);
            // Word / Excel abhi bhi peeche khula hai — result unke aage aaye.
            Shown += delegate
            {
                // Briefly setting TopMost brings the window in front of other windows. Any failure
                // is ignored.
                try { TopMost = true; Activate(); TopMost = false; close.Focus(); } catch { }
            };
        }

        private static Button FootButton(string text, Color back, Color fore)
        {
            return new Button
            {
                Text = text, Size = new Size(160, 40), FlatStyle = FlatStyle.Flat, BackColor = back, ForeColor = fore,
                Font = FHead, Cursor = Cursors.Hand
            };
        }

        private Card Header(double got, double max, int right, int total, ResultDetails det)
        {
            // Uses the clamped total, so with Pass 9 a score of exactly 9 passes.
            bool pass = got >= _report.PassMarks;
            string submitted = _report.ByTimer ? "समय खत्म — अपने आप Submit हुआ" : "आपने Submit किया";
            Card c = new Card(16, Color.Empty);
            c.Gradient = true;
            c.Pill = pass ? "PASS" : "FAIL";
            c.PillColor = pass ? UI.Green : Bad;
            c.Add(_report.Title, FTitle, Color.White);
            if (det != null) c.Add(det.OfficeName, FText, Color.FromArgb(228, 220, 255));
            c.Add(got.ToString("0.##") + " / " + max.ToString("0.##") + " अंक", FBig, Color.White);
            // The zero check prevents dividing by zero when there are no questions. Example: 18 /
            // 25 gives 72%.
            c.Add("सही प्रश्न: " + right + " / " + total + "   ·   " + (max <= 0 ? 0 : got * 100 / max).ToString("0.#") +
                  "%   ·   पास होने के लिए " + _report.PassMarks.ToString("0.##") + " अंक", FHead, Color.White);
            c.Add(submitted + (det != null ? "   ·   लगा समय: " + PdfReport.Used(det) : ""), FText, Color.FromArgb(228, 220, 255));
            return c;
        }

        private static Card QuestionCard(int i, bool ok, double earned, double marks, string text,
                                         List<CheckOutcome> outs, ResultDetails det, bool excel)
        {
            Card c = new Card(12, ok ? UI.Green : Bad);
            c.Add("Q" + (i + 1) + "   " + (ok ? "सही ✔   " : "गलत ✘   ") + earned.ToString("0.##") + " / " + marks.ToString("0.##") + " अंक",
                  FHead, ok ? UI.Green : Bad);
            c.Add(text ?? "", FText, UI.Ink);
            // A correct question shows only its title line and text.
            if (ok) return c;
            string wrong = "";
            // If building the summary throws, it stays empty and the generic message below is
            // shown.
            try { wrong = QuestionAnalysis.WrongSummary(outs, excel); } catch { }
            c.Add("क्या गलत हुआ:", FHead, Bad);
            c.Add(wrong != "" ? wrong : "✘ प्रश्न में बताया गया काम पूरा / सही नहीं हुआ।", FText, UI.Ink);
            // A guide is used only if one exists at this index and is not blank after trimming.
            string guide = det != null && det.Guides != null && i < det.Guides.Count ? (det.Guides[i] ?? "").Trim() : "";
            if (ShowGuide && guide != "")
            {
                c.Add("सही तरीका (कैसे करें):", FHead, UI.Brand);
                c.Add(guide, FText, UI.Ink);
            }
            return c;
        }

        private void ExportPdf()
        {
            string file;
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "Result को PDF में सेव करें";
                sfd.Filter = "PDF file (*.pdf)|*.pdf";
                sfd.DefaultExt = "pdf";
                sfd.AddExtension = true;
                sfd.OverwritePrompt = true;
                try { sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal); } catch { }
                string name = _report.Title;
                // Characters that are invalid in file names become '-', and an empty title becomes
                // "Test".
                foreach (char ch in Path.GetInvalidFileNameChars()) name = name.Replace(ch, '-');
                sfd.FileName = "ObdeLor-Result-" + (name == "" ? "Test" : name) + "-" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".pdf";
                // Cancelling the dialog exports nothing.
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                file = sfd.FileName;
            }
            // Adds the extension even if the user typed a name ending in something else.
            if (!file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) file += ".pdf";

            // PDF background thread par banti hai; tab tak screen repaint hoti rahe.
            Exception failure = null;
            // Disabled because the DoEvents loop below still handles clicks, and otherwise a
            // second export could start.
            _export.Enabled = false;
            Cursor = Cursors.WaitCursor;
            // The exception is captured on the worker and only read after the thread has ended.
            Thread worker = new Thread(() => { try { PdfReport.Save(file, _report); } catch (Exception x) { failure = x; } });
            worker.IsBackground = true;
            worker.Start();
            // Blocks in this method until the PDF is done, pumping messages every 50 ms so the
            // window keeps repainting.
            while (worker.IsAlive) { Application.DoEvents(); Thread.Sleep(50); }
            Cursor = Cursors.Default;
            _export.Enabled = true;
            if (failure != null)
            {
                DialogRescue.Log("result pdf fail: " + failure.Message);
                MessageBox.Show(this, "PDF नहीं बन पाई।\n\n" + failure.Message +
                    "\n\n(अगर फाइल पहले से खुली हो तो उसे बंद करके दोबारा कोशिश करें।)",
                    "Export failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (MessageBox.Show(this, "PDF तैयार है:\n" + file + "\n\nअभी खोलकर देखें?", "PDF सेव हो गया",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                // Opens the file with its associated program; failures are ignored.
                try { Process.Start(file); } catch { }
            }
        }

        /// <summary>Safed gol card (UI.Round): baayen rang ki patti, upar se neeche text ke hisse.</summary>
        private sealed class Card : Panel
        {
            private readonly int _radius;
            private readonly Color _accent;
            /// <summary>
            /// Parallel lists: entry i of each holds one text block's string, font and colour,
            /// added in display order by Add.
            /// </summary>
            private readonly List<string> _texts = new List<string>();
            private readonly List<Font> _fonts = new List<Font>();
            private readonly List<Color> _colors = new List<Color>();
            /// <summary>
            /// Fills with the brand gradient and skips the white fill, the border and the accent
            /// strip.
            /// </summary>
            public bool Gradient;
            /// <summary>
            /// When not null, draws a badge at the right and reserves 140 px of text width for it.
            /// </summary>
            public string Pill;
            public Color PillColor;

            public Card(int radius, Color accent)
            {
                _radius = radius;
                _accent = accent;
                BackColor = UI.Bg;
                Margin = new Padding(0, 0, 0, 12);
                DoubleBuffered = true;
                SetStyle(ControlStyles.ResizeRedraw, true);
            }

            public void Add(string text, Font font, Color color)
            {
                _texts.Add(text); _fonts.Add(font); _colors.Add(color);
            }

            /// <summary>
            /// 48 px covers the left and right text margins. The result is never below 100, even on
            /// a very narrow card.
            /// </summary>
            private int TextW { get { return Math.Max(100, Width - 48 - (Pill != null ? 140 : 0)); } }

            private int H(int i)
            {
                // Empty blocks take no space when measuring or painting.
                if (string.IsNullOrEmpty(_texts[i])) return 0;
                // The extra 6 px spaces consecutive blocks apart.
                return TextRenderer.MeasureText(_texts[i], _fonts[i], new Size(TextW, 0), Wrap).Height + 6;
            }

            public void Fit()
            {
                // 28 matches the 14 px top offset in OnPaint plus 14 px at the bottom.
                int h = 28;
                for (int i = 0; i < _texts.Count; i++) h += H(i);
                // Sets Height only on a change, to avoid needless layout passes.
                if (Height != h) Height = h;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Rectangle rc = new Rectangle(0, 0, Width - 1, Height - 1);
                // Very small sizes are not painted, so the rounded path always has room.
                if (rc.Width < 10 || rc.Height < 10) return;
                using (GraphicsPath path = UI.Round(rc, _radius))
                {
                    if (Gradient)
                        using (LinearGradientBrush b = new LinearGradientBrush(rc, UI.Brand, UI.Brand2, 12F)) g.FillPath(b, path);
                    else
                    {
                        g.FillPath(UI.BrWhite, path);
                        g.DrawPath(UI.PenLine, path);
                        // A 5 px strip that runs from radius to Height − radius, so it stays
                        // inside the rounded corners.
                        using (SolidBrush b = new SolidBrush(_accent)) g.FillRectangle(b, 0, _radius, 5, Height - 2 * _radius);
                    }
                }
                int y = 14;
                for (int i = 0; i < _texts.Count; i++)
                {
                    // Uses the same H as Fit, so the drawn blocks fill exactly the height Fit
                    // chose.
                    int h = H(i);
                    TextRenderer.DrawText(g, _texts[i], _fonts[i], new Rectangle(24, y, TextW, h), _colors[i], Wrap);
                    y += h;
                }
                if (Pill != null)
                {
                    // A 112×34 badge inside the reserved 140 px, leaving 28 px to the right edge.
                    Rectangle pr = new Rectangle(Width - 140, 20, 112, 34);
                    using (GraphicsPath path = UI.Round(pr, 8))
                    using (SolidBrush b = new SolidBrush(PillColor)) g.FillPath(b, path);
                    TextRenderer.DrawText(g, Pill, FHead, pr, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
            }
        }
    }
}
