/*
 * Builds the dialog that lists the Live Tests open now and the attempts already given on this PC.
 * Each open test becomes a row whose button sets Chosen and closes with DialogResult.OK. Each
 * stored attempt from LiveReportStore.All becomes a row with a rank label and a PDF export button.
 * Both lists are scrolling FlowLayoutPanels that show at most three rows. After the form is shown,
 * FetchRanks asks the portal for attempts of each distinct test id on a background thread, matches
 * them to the stored entries, and on the UI thread updates the labels and the _rank map that the
 * export button reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// "● Live Test" की सूची: portal के अभी खुले test (हर एक का "शुरू करें") और इस PC पर दिए
    /// गए पुराने attempts — portal की अभी की rank के साथ, हर एक की Report (PDF)।
    /// </summary>
    internal sealed class LiveTestListForm : Form
    {
        private static readonly Color Ink = Color.FromArgb(20, 26, 46);
        private static readonly Color Muted = Color.FromArgb(104, 112, 140);
        private static readonly Color RowBg = Color.FromArgb(248, 249, 252);
        /// <summary>
        /// Client width; list widths, row widths and the close button position are all derived from
        /// it.
        /// </summary>
        private const int W = 700;

        /// <summary>चुना गया test; बंद करने पर null।</summary>
        public LiveApi.TestInfo Chosen { get; private set; }

        private readonly Font _fTitle = LiveUi.F(10.5f, FontStyle.Bold);
        private readonly Font _fSmall = LiveUi.F(9f, FontStyle.Regular);
        private readonly Font _fBtn = LiveUi.F(10f, FontStyle.Bold);
        /// <summary>
        /// Loaded once in the constructor; its entry objects are the keys of both dictionaries
        /// below and the list that FetchRanks matches against.
        /// </summary>
        private readonly List<LiveReportStore.Entry> _past;
        private readonly Dictionary<LiveReportStore.Entry, Label> _rankLbl = new Dictionary<LiveReportStore.Entry, Label>();
        /// <summary>
        /// Holds only ranks fetched from the portal. Export passes 0 for entries missing here,
        /// while their label still shows the stored rank.
        /// </summary>
        private readonly Dictionary<LiveReportStore.Entry, int> _rank = new Dictionary<LiveReportStore.Entry, int>();

        public LiveTestListForm(List<LiveApi.TestInfo> tests)
        {
            Text = "Live Test";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            BackColor = Color.White;
            Font = LiveUi.F(10f, FontStyle.Regular);
            try { Icon = new Icon("app.ico"); } catch { }
            // A null list is handled like an empty one and shows the no-test note.
            tests = tests ?? new List<LiveApi.TestInfo>();
            _past = LiveReportStore.All();

            Font fTag = LiveUi.F(10f, FontStyle.Bold), fHead = LiveUi.F(15f, FontStyle.Bold);
            int hTag = LiveUi.LineH(fTag), hHead = LiveUi.LineH(fHead);
            Panel top = new Panel { Bounds = new Rectangle(0, 0, W, hTag + hHead + 36), BackColor = LiveUi.HeaderBlue };
            top.Paint += delegate(object s, PaintEventArgs e)
            {
                TextRenderer.DrawText(e.Graphics, "● LIVE TEST", fTag, new Rectangle(24, 12, W - 48, hTag + 2),
                    LiveUi.HeaderSubText, TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(e.Graphics, "Live Test चुनें", fHead, new Rectangle(24, 18 + hTag, W - 48, hHead + 2),
                    Color.White, TextFormatFlags.NoPrefix);
            };
            Controls.Add(top);
            int y = top.Bottom + 14;

            if (tests.Count == 0)
            {
                y = AddNote("अभी कोई Live Test खुला नहीं है — या server से जुड़ नहीं पाए।\r\ninternet जाँचें और थोड़ी देर बाद फिर देखें।", y, Ink);
            }
            else
            {
                FlowLayoutPanel list = AddList(y, tests.Count, 3);
                foreach (LiveApi.TestInfo t in tests)
                {
                    // Copied into a loop-local variable so each click handler captures its own
                    // test.
                    LiveApi.TestInfo test = t;
                    Label none;
                    // With no exam name the first line starts at "कुल N मिनट का test"; the second
                    // line comes from Parts.
                    string info = (string.IsNullOrEmpty(test.Exam) ? "" : test.Exam + "    ·    ") + "कुल " + Total(test) + " मिनट का test\r\n" + Parts(test);
                    list.Controls.Add(Row(list, test.Title, info, "शुरू करें", LiveUi.TitleBlue, delegate
                        {
                            // Chosen is set before DialogResult, so a caller that sees OK can read
                            // it; closing any other way leaves it null.
                            Chosen = test;
                            DialogResult = DialogResult.OK;
                            Close();
                        }, out none, false));
                }
                // The next section starts 14 below the list's bottom, which is capped at three
                // visible rows.
                y = list.Bottom + 14;
            }

            // इस PC के पुराने attempts
            Label ph = new Label { Text = "इस PC पर दिए गए Live Test", Font = _fTitle, ForeColor = LiveUi.TitleBlue, AutoSize = false,
                UseMnemonic = false, Bounds = new Rectangle(24, y, W - 48, LiveUi.LineH(_fTitle) + 2) };
            Controls.Add(ph);
            y = ph.Bottom + 4;
            if (_past.Count == 0)
            {
                y = AddNote("अभी तक कोई नहीं।", y, Muted);
            }
            else
            {
                FlowLayoutPanel hist = AddList(y, _past.Count, 3);
                foreach (LiveReportStore.Entry en in _past)
                {
                    LiveReportStore.Entry e = en;
                    Label rank;
                    hist.Controls.Add(Row(hist, e.TestTitle, "Roll " + e.Roll + "    ·    " + e.At.ToString("dd MMM yyyy, HH:mm")
                        + "    ·    " + e.Marks.Total.ToString("0.##") + " / " + e.MaxTotal.ToString("0.##"),
                        "Report (PDF)", Color.FromArgb(91, 155, 213), delegate
                        {
                            int r;
                            // Passes the portal rank if FetchRanks has delivered one; otherwise it
                            // passes 0.
                            LiveReportStore.ExportPdf(this, e, _rank.TryGetValue(e, out r) ? r : 0);
                        }, out rank, true));
                    // The label first shows the rank saved with the entry, or "Rank —" when that
                    // rank is zero or less.
                    rank.Text = RankText(e.Rank);
                    _rankLbl[e] = rank;
                }
                y = hist.Bottom + 14;
                // Hooked only when past entries exist, and on Shown so the handle exists before
                // the worker calls BeginInvoke.
                Shown += delegate { FetchRanks(); };
            }

            Button close = new Button { Text = "बंद करें", Font = Font, FlatStyle = FlatStyle.Flat, BackColor = Color.White,
                ForeColor = Ink, UseMnemonic = false };
            close.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);
            // The close button is at least 110 wide, or wider if its caption needs more.
            close.Size = new Size(Math.Max(110, close.PreferredSize.Width + 24), LiveUi.LineH(Font) + 14);
            close.Location = new Point(W - close.Width - 24, y);
            close.Click += delegate { Close(); };
            Controls.Add(close);
            CancelButton = close;
            // Client height follows the close button, so the dialog grows with the note or the
            // lists above it.
            ClientSize = new Size(W, close.Bottom + 16);
        }

        // "Keyboard Check 2 · हिंदी Typing 10 · ... · Break 5 मिनट"
        private static string Parts(LiveApi.TestInfo t)
        {
            // Lists only parts with positive minutes. For example, MinCheck 2, MinHi 10 and
            // MinBreak 5 give "Keyboard Check 2 · हिंदी Typing 10 · Break 5 मिनट". If every value
            // is zero, only the unit remains.
            List<string> p = new List<string>();
            if (t.MinCheck > 0) p.Add("Keyboard Check " + t.MinCheck);
            if (t.MinHi > 0) p.Add("हिंदी Typing " + t.MinHi);
            if (t.MinEn > 0) p.Add("English Typing " + t.MinEn);
            if (t.MinWord > 0) p.Add("Word " + t.MinWord);
            if (t.MinExcel > 0) p.Add("Excel " + t.MinExcel);
            if (t.MinBreak > 0) p.Add("Break " + t.MinBreak);
            return string.Join(" · ", p.ToArray()) + " मिनट";
        }

        // LiveTestForm.TotalMinutes जैसा: चार हिस्से, बीच में तीन break
        private static int Total(LiveApi.TestInfo t)
        {
            // The break is counted three times. For example, 2 + 10 + 10 + 15 + 15 + 5 × 3 = 67
            // minutes.
            return t.MinCheck + t.MinHi + t.MinEn + t.MinWord + t.MinExcel + t.MinBreak * 3;
        }

        private static string RankText(int rank)
        {
            // Zero or negative means no known rank.
            return rank > 0 ? "Rank " + rank : "Rank —";
        }

        // Portal से हर test के attempts की अभी की rank (background में; न मिले तो PC वाली ही रहती है)
        private void FetchRanks()
        {
            // The worker thread reads this reference and only touches the dictionaries and labels
            // through BeginInvoke.
            List<LiveReportStore.Entry> local = _past;
            new System.Threading.Thread(delegate ()
            {
                Dictionary<LiveReportStore.Entry, int> got = new Dictionary<LiveReportStore.Entry, int>();
                try
                {
                    // Distinct test ids, so each test's attempts are requested once even when
                    // several entries share it.
                    HashSet<int> ids = new HashSet<int>();
                    foreach (LiveReportStore.Entry e in local) ids.Add(e.TestId);
                    foreach (int id in ids)
                        foreach (LiveApi.AttemptInfo a in LiveApi.Attempts(id))
                        {
                            // Only matched attempts with a positive rank are kept; a later match
                            // for the same entry overwrites an earlier one.
                            LiveReportStore.Entry m = LiveReportStore.Match(local, id, a);
                            if (m != null && a.Rank > 0) got[m] = a.Rank;
                        }
                    // If nothing was found or the form is gone, there is no UI call; any
                    // exception, including a close during BeginInvoke, is logged and dropped.
                    if (got.Count == 0 || IsDisposed) return;
                    BeginInvoke(new Action(delegate
                    {
                        foreach (KeyValuePair<LiveReportStore.Entry, int> kv in got)
                        {
                            _rank[kv.Key] = kv.Value;
                            // The label text and the map the export button uses are updated
                            // together on the UI thread.
                            _rankLbl[kv.Key].Text = RankText(kv.Value);
                        }
                    }));
                }
                catch (Exception ex) { try { DialogRescue.Log("live list: rank fail " + ex.Message); } catch { } }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Height comes from the wrapped text height at the list width, so a two-line note fits;
        /// returns 14 below its bottom.
        /// </summary>
        private int AddNote(string text, int y, Color c)
        {
            Label l = new Label { Text = text, Font = Font, ForeColor = c, AutoSize = false, UseMnemonic = false,
                Bounds = new Rectangle(24, y, W - 48, LiveUi.TextH(text, Font, W - 48) + 4) };
            Controls.Add(l);
            return l.Bottom + 14;
        }

        /// <summary>
        /// One title line, two info lines and 22 of padding; both the row panels and the list
        /// height use this value.
        /// </summary>
        private int RowH { get { return LiveUi.LineH(_fTitle) + LiveUi.LineH(_fSmall) * 2 + 22; } }

        private FlowLayoutPanel AddList(int y, int count, int visible)
        {
            // The height shows min(count, visible) rows of RowH + 6 each plus 6; for example, five
            // tests show three rows and scroll.
            FlowLayoutPanel f = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true,
                Location = new Point(18, y), Size = new Size(W - 36, Math.Min(count, visible) * (RowH + 6) + 6), Padding = new Padding(4) };
            Controls.Add(f);
            return f;
        }

        // एक पंक्ति: शीर्षक, दो कतार की जानकारी, दाईं ओर बटन (और चाहें तो rank)
        private Panel Row(FlowLayoutPanel list, string title, string info, string btnText, Color btnColor, EventHandler click, out Label rank, bool withRank)
        {
            // The row width leaves room for the vertical scrollbar and padding, so rows never
            // force a horizontal scroll.
            int w = list.Width - 12 - SystemInformation.VerticalScrollBarWidth;
            Panel row = new Panel { Size = new Size(w, RowH), BackColor = RowBg, Margin = new Padding(0, 0, 0, 6) };
            Button go = new Button { Text = btnText, Font = _fBtn, FlatStyle = FlatStyle.Flat, BackColor = btnColor, ForeColor = Color.White,
                Cursor = Cursors.Hand, UseMnemonic = false };
            go.FlatAppearance.BorderSize = 0;
            go.Size = new Size(TextRenderer.MeasureText(btnText, _fBtn).Width + 28, LiveUi.LineH(_fBtn) + 12);
            // The button sits 10 from the row's right edge and is centred vertically.
            go.Location = new Point(w - go.Width - 10, (RowH - go.Height) / 2);
            go.Click += click;
            row.Controls.Add(go);
            int right = go.Left - 10;
            // The rank output is null for rows without a rank; the caller for open tests ignores
            // it.
            rank = null;
            if (withRank)
            {
                // A 90-wide rank label sits just left of the button; right then moves 96 to the
                // left, leaving a 6-pixel gap before the text.
                rank = new Label { Font = _fTitle, ForeColor = Ink, AutoSize = false, TextAlign = ContentAlignment.MiddleRight,
                    UseMnemonic = false, Bounds = new Rectangle(right - 90, 0, 90, RowH) };
                row.Controls.Add(rank);
                right -= 96;
            }
            int hT = LiveUi.LineH(_fTitle), hS = LiveUi.LineH(_fSmall);
            // Title and info stop at right, and AutoEllipsis cuts long text instead of letting it
            // run under the rank or the button.
            row.Controls.Add(new Label { Text = title ?? "", Font = _fTitle, ForeColor = Ink, AutoSize = false, AutoEllipsis = true,
                UseMnemonic = false, Bounds = new Rectangle(12, 8, right - 12, hT + 2) });
            row.Controls.Add(new Label { Text = info, Font = _fSmall, ForeColor = Muted, AutoSize = false, AutoEllipsis = true,
                UseMnemonic = false, Bounds = new Rectangle(12, 10 + hT, right - 12, hS * 2 + 2) });
            return row;
        }
    }
}
