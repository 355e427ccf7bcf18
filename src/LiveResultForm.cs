/*
 * Builds the end-of-test result dialog: a painted header with test title, student and roll, one
 * row per part taken showing marks against its maximum with a pass tick or cross, a total row, two
 * status notes and two buttons. The constructor lays controls out from top to bottom, passing a
 * running y through AddRow and Note, which each return or update the next free position, and then
 * sizes the client area from the last button. PartsTaken turns the report's Has flags and the
 * marks into rows and picks each part's max and pass. For a non-custom test the Shown handler
 * calls Send, which submits on a background thread, queues the result in LivePending when no
 * positive rank comes back, and posts the status text to the UI thread with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Test के अंत का result box: हर हिस्से के अंक (typing के साथ WPM और accuracy) और कुल।
    /// Live Test का result यहीं से server पर जाता है और rank आती है; न जा पाए तो LivePending
    /// में रखा जाता है और internet आते ही अपने आप चला जाता है। अपना test server पर नहीं जाता।
    /// </summary>
    internal sealed class LiveResultForm : Form
    {
        private static readonly Color Ink = Color.FromArgb(20, 26, 46);
        private static readonly Color Muted = Color.FromArgb(104, 112, 140);
        private static readonly Color OkGreen = Color.FromArgb(22, 150, 70);
        private static readonly Color ErrRed = Color.FromArgb(185, 28, 28);
        /// <summary>
        /// Client width; every column, note and button position below is computed from it.
        /// </summary>
        private const int W = 620;
        /// <summary>
        /// In a Live Test, PartsTaken replaces the report's own max and pass with these values, so
        /// 9 / 25 shows ✔ and 8.99 / 25 shows ✘.
        /// </summary>
        private const double PartMax = 25, PartPass = 9;   // Live Test: हर हिस्सा 25, पास 9 (PdfReport जैसा)

        private readonly string _title, _roll, _student;
        private readonly int _testId, _attemptId;
        private readonly LiveApi.Marks _marks;
        private readonly PdfReport.LiveData _report;
        private readonly Label _sendLbl, _keptLbl;
        private bool _kept;

        /// <summary>LiveReportStore.Save का नतीजा: report इस PC पर रखी गई या नहीं।</summary>
        public bool ReportKeptOnPc
        {
            get { return _kept; }
            set
            {
                // The setter writes to _keptLbl, so it can only run after Note has created that
                // label; the constructor assigns it at the end for this reason.
                _kept = value;
                _keptLbl.Text = value
                    ? "✔ पूरी Analysis Report इस PC पर सुरक्षित है — बाद में " + (_report.Custom ? "\"Create Your Own Test\"" : "\"● Live Test\"") + " से फिर खोल सकते हैं।"
                    : "⚠ Report इस PC पर save नहीं हो पाई — अभी \"Analysis Report (PDF)\" से PDF save कर लें।";
                _keptLbl.ForeColor = value ? Muted : ErrRed;
            }
        }

        public LiveResultForm(string testTitle, int testId, int attemptId, string roll, string student,
                              LiveApi.Marks marks, PdfReport.LiveData report)
        {
            // Null strings become empty, and null marks or report become fresh defaults, so
            // painting, concatenation and field reads later on never meet null.
            _title = testTitle ?? ""; _testId = testId; _attemptId = attemptId;
            _roll = roll ?? ""; _student = student ?? "";
            _marks = marks ?? new LiveApi.Marks();
            _report = report ?? new PdfReport.LiveData();
            // Captured once and used by the paint handler, the PDF click and the Shown handler.
            bool custom = _report.Custom;

            // LiveTestForm छुपा है, इसलिए बिना owner: स्क्रीन के बीच, taskbar में, सामने
            Text = (custom ? "My Test — Result" : "Live Test — Result");
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = true;
            BackColor = Color.White;
            Font = LiveUi.F(10f, FontStyle.Regular);
            try { Icon = new Icon("app.ico"); } catch { }

            Font fTag = LiveUi.F(10f, FontStyle.Bold), fHead = LiveUi.F(15f, FontStyle.Bold), fSub = LiveUi.F(9.6f);
            int hTag = LiveUi.LineH(fTag), hHead = LiveUi.LineH(fHead), hSub = LiveUi.LineH(fSub);
            // Header height is the three text line heights plus 40 of padding, so it grows with
            // the chosen fonts.
            Panel top = new Panel { Bounds = new Rectangle(0, 0, W, hTag + hHead + hSub + 40), BackColor = LiveUi.HeaderBlue };
            // The header text is drawn on every paint; each rectangle starts below the one above
            // it, e.g. the title at 18 + hTag and the student line at 22 + hTag + hHead.
            top.Paint += delegate(object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                TextRenderer.DrawText(g, custom ? "● CREATE YOUR OWN TEST" : "● LIVE TEST", fTag,
                    new Rectangle(24, 12, W - 48, hTag + 2), LiveUi.HeaderSubText, TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, _title, fHead, new Rectangle(24, 18 + hTag, W - 48, hHead + 2), Color.White,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, _student + "    ·    Roll No: " + _roll, fSub,
                    new Rectangle(25, 22 + hTag + hHead, W - 48, hSub + 2), LiveUi.HeaderSubText,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            };
            Controls.Add(top);

            // हिस्सों की तालिका: नाम | अंक / max | WPM, accuracy | ✔ ✘
            Font fRow = LiveUi.F(10.5f), fBold = LiveUi.F(10.5f, FontStyle.Bold);
            // Each row is one text line plus 10 pixels; the first row starts 14 below the header.
            int rowH = LiveUi.LineH(fRow) + 10, y = top.Bottom + 14;
            double maxTotal = 0;
            // maxTotal adds only the parts that were taken; for example, three Live parts give a
            // total maximum of 75.
            foreach (Part p in PartsTaken())
            {
                maxTotal += p.Max;
                string detail = p.Typing ? p.Wpm.ToString("0.#") + " WPM  ·  accuracy " + p.Acc.ToString("0.#") + "%" : "";
                // A part passes when marks >= pass, so a mark exactly equal to the pass value
                // counts as passed.
                y = AddRow(p.Name, p.Marks.ToString("0.##") + " / " + p.Max.ToString("0.##"), detail,
                    p.Marks >= p.Pass ? "✔" : "✘", p.Marks >= p.Pass ? OkGreen : ErrRed, fRow, y, rowH);
            }
            Panel line = new Panel { Bounds = new Rectangle(24, y + 2, W - 48, 1), BackColor = Color.FromArgb(226, 232, 240) };
            Controls.Add(line);
            // The total row shows _marks.Total as given, not a sum of the rows; starting at y + 8
            // leaves room for the divider drawn at y + 2.
            y = AddRow("कुल", _marks.Total.ToString("0.##") + " / " + maxTotal.ToString("0.##"), "", "", Ink, fBold, y + 8, rowH);

            // For a Live Test this text is only a placeholder; Send replaces it with the outcome.
            _sendLbl = Note(custom ? "यह आपका अपना test है — इसका result server पर नहीं जाता।" : "Result server पर भेजा जा रहा है…",
                Muted, ref y, 2);
            // Starts empty; the ReportKeptOnPc setter fills it in.
            _keptLbl = Note("", Muted, ref y, 2);

            Button pdf = Btn("Analysis Report (PDF)", Color.FromArgb(91, 155, 213), Color.White);
            Button close = Btn("बंद करें", Color.White, Ink);
            close.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);
            close.FlatAppearance.BorderSize = 1;
            // Buttons are right-aligned: close sits 24 from the right edge and the PDF button 12
            // to its left.
            close.Location = new Point(W - 24 - close.Width, y + 6);
            pdf.Location = new Point(close.Left - 12 - pdf.Width, y + 6);
            // The PDF uses the report object; after a successful Send it also holds the rank that
            // Send set.
            pdf.Click += delegate { LiveReportStore.SavePdf(this, _report, custom, _roll, _report.At); };
            close.Click += delegate { Close(); };
            Controls.Add(pdf);
            Controls.Add(close);
            CancelButton = close;
            // The client height ends 18 below the buttons, so the window fits however many rows
            // were added.
            ClientSize = new Size(W, close.Bottom + 18);
            // Shows the warning until the caller sets true after saving the report on this PC.
            ReportKeptOnPc = false;

            // Sending only starts once the form is shown, so the window handle exists before the
            // worker thread calls BeginInvoke.
            Shown += delegate
            {
                try { Activate(); } catch { }
                if (!custom) Send();
            };
        }

        private sealed class Part
        {
            public string Name;
            public double Marks, Max, Pass, Wpm, Acc;
            public bool Typing;
        }

        // दिए गए हिस्से क्रम से: हिंदी, English, Word, Excel, PowerPoint
        private List<Part> PartsTaken()
        {
            PdfReport.LiveData d = _report;
            List<Part> l = new List<Part>();
            // Parts whose Has flag is false add no row and add nothing to the total maximum.
            Action<bool, string, double, double, double, bool, double, double> add = delegate(bool has, string name, double m, double max, double pass,
                bool typing, double wpm, double acc)
            {
                if (!has) return;
                // Live Test के हिस्से 25 / पास 9; अपने test में exam के अपने (0 max = 25)
                if (!d.Custom) { max = PartMax; pass = PartPass; }
                else if (max <= 0) max = PartMax;
                // In a custom test a max of zero or less becomes 25, while its pass value is used
                // unchanged.
                l.Add(new Part { Name = name, Marks = m, Max = max, Pass = pass, Typing = typing, Wpm = wpm, Acc = acc });
            };
            // The order of these calls sets the order of the rows.
            add(d.HasHindi, "हिंदी Typing", _marks.Hi, d.MaxHi, d.PassHi, true, _marks.WpmHi, _marks.AccHi);
            add(d.HasEnglish, "English Typing", _marks.En, d.MaxEn, d.PassEn, true, _marks.WpmEn, _marks.AccEn);
            // Office parts have no speed or accuracy, so typing is false and the detail column
            // stays empty.
            add(d.HasWord, "MS Word", _marks.Word, d.MaxWord, d.PassWord, false, 0, 0);
            add(d.HasExcel, "MS Excel", _marks.Excel, d.MaxExcel, d.PassExcel, false, 0, 0);
            add(d.HasPpt, "MS PowerPoint", _marks.Ppt, d.MaxPpt, d.PassPpt, false, 0, 0);
            return l;
        }

        // Result भेजो (background में); न जाए तो LivePending में — form पहले बंद हो जाए तब भी।
        private void Send()
        {
            // The submit and the fallback to LivePending run whether or not the form is still
            // open, so closing it early does not lose the result.
            new Thread(delegate ()
            {
                string err;
                int rank = LiveApi.Submit(_testId, _attemptId, _roll, _student, _marks, out err);
                // Only a positive rank counts as success. Anything else queues the attempt, using
                // the report's At time, for a later flush.
                if (rank > 0) _report.Rank = rank;
                else LivePending.Add(_testId, _attemptId, _roll, _student, _marks, _report.At);
                try
                {
                    // Once the form is disposed the UI update is skipped; a close between this
                    // check and BeginInvoke throws, and the catch absorbs that.
                    if (IsDisposed) return;
                    BeginInvoke(new Action(delegate
                    {
                        if (rank > 0)
                        {
                            _sendLbl.Text = "✔ Result server पर पहुँच गया।    Rank: " + rank + "  (अभी तक की)";
                            _sendLbl.ForeColor = OkGreen;
                        }
                        else
                        {
                            // The server error is added in brackets only when it is non-empty.
                            _sendLbl.Text = "Result अभी server तक नहीं पहुँचा" + (string.IsNullOrEmpty(err) ? "" : " (" + err + ")")
                                + "। वह इस PC पर रखा है — internet आते ही अपने आप server पर चला जाएगा।";
                            _sendLbl.ForeColor = ErrRed;
                        }
                    }));
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Four fixed columns: name at 24–194, marks right-aligned at 194–304, detail at 324–524,
        /// and the ✔/✘ mark right-aligned up to W − 24. Returns the top of the next row.
        /// </summary>
        private int AddRow(string name, string marks, string detail, string mark, Color markClr, Font f, int y, int h)
        {
            Controls.Add(new Label { Text = name, Font = f, ForeColor = Ink, AutoSize = false, UseMnemonic = false,
                TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(24, y, 170, h) });
            Controls.Add(new Label { Text = marks, Font = f, ForeColor = Ink, AutoSize = false, UseMnemonic = false,
                TextAlign = ContentAlignment.MiddleRight, Bounds = new Rectangle(194, y, 110, h) });
            Controls.Add(new Label { Text = detail, Font = LiveUi.F(9.2f), ForeColor = Muted, AutoSize = false, UseMnemonic = false,
                TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(324, y, 200, h) });
            Controls.Add(new Label { Text = mark, Font = f, ForeColor = markClr, AutoSize = false, UseMnemonic = false,
                TextAlign = ContentAlignment.MiddleRight, Bounds = new Rectangle(524, y, W - 24 - 524, h) });
            return y + h;
        }

        /// <summary>
        /// Places the label 10 below y with room for the given number of lines, then moves y to its
        /// bottom for the next control.
        /// </summary>
        private Label Note(string text, Color c, ref int y, int lines)
        {
            Label l = new Label { Text = text, ForeColor = c, AutoSize = false, UseMnemonic = false,
                Bounds = new Rectangle(24, y + 10, W - 48, LiveUi.LineH(Font) * lines + 4) };
            Controls.Add(l);
            y = l.Bottom;
            return l;
        }

        private Button Btn(string text, Color back, Color fore)
        {
            Font f = LiveUi.F(10f, FontStyle.Bold);
            Button b = new Button { Text = text, Font = f, FlatStyle = FlatStyle.Flat, BackColor = back, ForeColor = fore,
                Cursor = Cursors.Hand, UseMnemonic = false };
            b.FlatAppearance.BorderSize = 0;
            // Width comes from the measured text plus 30 and height from the line height plus 14,
            // so Hindi and English captions both fit.
            b.Size = new Size(TextRenderer.MeasureText(text, f).Width + 30, LiveUi.LineH(f) + 14);
            return b;
        }
    }
}
