/*
 * Exports a graded typing-test report as a PDF. When W7Pdf.On is set, the report goes through the
 * shared W7Pdf exporter. Otherwise it finds a PDF printer, asks the user for a target file, and
 * prints into that file with a PrintDocument. In both cases a ReportPainter supplies the page
 * callback. On its first page it lays the whole report out as a list of measured lines. Each later
 * call paints the lines that still fit, adds a footer, and moves a shared cursor forward, so one
 * painter serves exactly one print run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // ==============================================================
    // TypingResultPdf — saves the result of a TYPING test as a PDF.
    //
    // When W7Pdf is on, the shared W7Pdf exporter is used directly.
    // Otherwise the report is printed into a file through a PDF printer.
    //
    // The passage and what was typed are each one continuous wrapped
    // block. Every word's cell width is measured with the same font and
    // the same StringFormat used to draw it (trailing spaces measured),
    // so a line's width is the sum of its cells.
    // --------------------------------------------------------------
    internal static class TypingResultPdf
    {
        /// <summary>
        /// Returns silently if the user cancels the save dialog. It shows a warning if no PDF
        /// printer exists, and an error box if painting or printing throws, so callers never see an
        /// exception from the print path.
        /// </summary>
        public static void Export(IWin32Window owner, string title, TypingGrader.Report r)
        {
            if (W7Pdf.On)
            {
                // The painter and its fonts are disposed as soon as W7Pdf.Export returns, so its
                // page callback is only usable during that call.
                using (ReportPainter p = new ReportPainter(title, r))
                    W7Pdf.Export(owner, title, p.OnPrintPage);
                return;
            }

            // The printer is looked up before the save dialog, so the user is never asked for a
            // file name that cannot be produced.
            string pdfPrinter = FindPdfPrinter();
            if (pdfPrinter == null)
            {
                MessageBox.Show(owner,
                    "इस कंप्यूटर पर \"Microsoft Print to PDF\" printer नहीं मिला।\n\n" +
                    "Windows Settings → Bluetooth & devices → Printers & scanners →\n" +
                    "Add device → \"Microsoft Print to PDF\" जोड़ लें, फिर दोबारा कोशिश करें।",
                    "PDF printer नहीं मिला", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The cleaned title goes into the suggested file name only; the raw title is still
            // used for the document name and the report heading.
            string name = MakeFileSafe(title);
            // For example, a title "Hindi 1" at 14:05 on 3 March 2025 suggests
            // "ObdeLor-Result-Hindi 1-2025-03-03-1405.pdf".
            string suggested = "ObdeLor-Result-" + name + "-"
                             + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".pdf";

            string path;
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title            = "Result को PDF में सेव करें";
                sfd.Filter           = "PDF file (*.pdf)|*.pdf";
                sfd.FileName         = suggested;
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sfd.OverwritePrompt  = true;
                sfd.AddExtension     = true;
                // Cancelling leaves no file behind and skips the rest of the method.
                if (sfd.ShowDialog(owner) != DialogResult.OK) return;   // user cancelled
                path = sfd.FileName;
            }

            try
            {
                // A new painter is created for each export because its line list, line cursor and
                // page counter only move forward.
                using (ReportPainter painter = new ReportPainter(title, r))
                using (PrintDocument doc = new PrintDocument())
                {
                    doc.DocumentName                = "ObdeLor Result — " + title;
                    doc.PrinterSettings.PrinterName = pdfPrinter;
                    // With PrintToFile and PrintFileName both set, the output goes to the path
                    // chosen above rather than to a file prompt from the printer.
                    doc.PrinterSettings.PrintToFile = true;          // render straight into the file
                    doc.PrinterSettings.PrintFileName = path;

                    // PrintDocument margins are in hundredths of an inch, so this means half an
                    // inch on the sides, 0.55 inch at the top and 0.6 inch at the bottom;
                    // OnPrintPage reads them back through MarginBounds.
                    doc.DefaultPageSettings.Margins = new Margins(50, 50, 55, 60);
                    // With the origin at the page corner, OnPrintPage adds MarginBounds.Left and
                    // Top itself when it places each line.
                    doc.OriginAtMargins = false;

                    doc.PrintPage += painter.OnPrintPage;
                    // Print raises PrintPage repeatedly until the painter sets HasMorePages to
                    // false.
                    doc.Print();
                }

                // Opening the PDF is offered only after Print has returned without an exception.
                if (MessageBox.Show(owner,
                        "PDF तैयार है:\n" + path + "\n\nअभी खोलकर देखें?",
                        "PDF सेव हो गया", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    // A failure to open the file is ignored because the PDF has already been
                    // written.
                    try { Process.Start(path); } catch { /* shell could not open it — no harm done */ }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(owner, "PDF नहीं बन पाई।\n\n" + ex.Message +
                    "\n\n(अगर फाइल पहले से खुली हो तो उसे बंद करके दोबारा कोशिश करें।)",
                    "Export failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ---- a PDF printer on the machine, if there is one ----------
        private static string FindPdfPrinter()
        {
            // An exact, case-insensitive match on this name wins; only if none exists is the first
            // printer whose name contains "PDF" used.
            const string wanted = "Microsoft Print to PDF";
            try
            {
                foreach (string pn in PrinterSettings.InstalledPrinters)
                    if (string.Equals(pn, wanted, StringComparison.OrdinalIgnoreCase))
                        return pn;
                // PDFCreator / Bullzip / "Adobe PDF" all contain "PDF".
                foreach (string pn in PrinterSettings.InstalledPrinters)
                    if (pn != null && pn.IndexOf("PDF", StringComparison.OrdinalIgnoreCase) >= 0)
                        return pn;
            }
            catch { }
            // Reached when no name matches or when enumerating the installed printers throws.
            return null;
        }

        // ---- a title usable inside a file name ----------------------
        private static string MakeFileSafe(string s)
        {
            // A null or empty title becomes "Test", so the suggested name never has an empty
            // middle part.
            if (string.IsNullOrEmpty(s)) return "Test";

            // Each character that is invalid in a file name becomes '-'; for example "a/b" becomes
            // "a-b" on Windows.
            char[] bad = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder();
            foreach (char ch in s)
                sb.Append(Array.IndexOf(bad, ch) >= 0 ? '-' : ch);

            string safe = sb.ToString().Trim();
            // Titles longer than 40 characters keep their first 40, then are trimmed again in case
            // the cut ends on a space.
            return safe.Length <= 40 ? safe : safe.Substring(0, 40).Trim();
        }

        // ---- colour palette -----------------------------------------
        private static readonly Color Ink    = Color.FromArgb(26, 32, 54);
        /// <summary>
        /// Muted is used for labels and the footer; Line is the colour of the rules drawn under
        /// marked lines.
        /// </summary>
        private static readonly Color Muted  = Color.FromArgb(120, 128, 150);
        private static readonly Color Purple = Color.FromArgb(102, 74, 222);
        private static readonly Color Red    = Color.FromArgb(229, 57, 53);
        private static readonly Color Green  = Color.FromArgb(24, 138, 66);
        private static readonly Color Line   = Color.FromArgb(215, 219, 232);

        // ---- word highlights ----------------------------------------
        private static readonly Color HlOmission = Color.FromArgb(255, 205, 210);
        /// <summary>
        /// Omission and NotTyped mark words in the passage block; the other highlight colours mark
        /// words in the typed block.
        /// </summary>
        private static readonly Color HlFull     = Color.FromArgb(248, 187, 208);
        private static readonly Color HlCaps     = Color.FromArgb(225, 190, 231);
        private static readonly Color HlSpacing  = Color.FromArgb(179, 229, 252);
        private static readonly Color HlNotTyped = Color.FromArgb(232, 234, 240);
        private static readonly Color HlImproper = Color.FromArgb(255, 224, 178);

        // -----------------------------------------------------------
        // ReportPainter — lays the whole report out as lines, then
        // paints as many lines as fit on each page.
        // -----------------------------------------------------------
        private sealed class ReportPainter : IDisposable
        {
            /// <summary>
            /// All layout lives in _lines. _index and _page carry progress from one PrintPage call
            /// to the next.
            /// </summary>
            private readonly string      _title;
            private readonly TypingGrader.Report _r;
            /// <summary>
            /// Stays null until the first page arrives, which is what triggers Build.
            /// </summary>
            private          List<Ln>    _lines;
            private          int         _index;      // first unprinted line
            private          int         _page;
            /// <summary>
            /// Set to the printable width of the first page; every line is wrapped and positioned
            /// against it.
            /// </summary>
            private          float       _maxW;

            private readonly Font        _fBrand    = new Font("Segoe UI", 17f, FontStyle.Bold);
            private readonly Font        _fBrandSub = new Font("Segoe UI", 8.5f);
            private readonly Font        _fH1       = new Font("Segoe UI", 21f, FontStyle.Bold);
            private readonly Font        _fH2       = new Font("Segoe UI", 12f, FontStyle.Bold);
            private readonly Font        _fBody     = new Font("Segoe UI", 9.5f);
            private readonly Font        _fBodyB    = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            private readonly Font        _fSmall    = new Font("Segoe UI", 8f);
            /// <summary>
            /// Chosen in the constructor from r.Hindi, so both word blocks use the same font as the
            /// test.
            /// </summary>
            private readonly Font        _fWord;      // the passage font

            private readonly StringFormat _sf;
            /// <summary>
            /// Holds the first page's Graphics only while Build runs, so the measuring helpers can
            /// reach it without a parameter.
            /// </summary>
            private          Graphics     _g;

            public ReportPainter(string title, TypingGrader.Report r)
            {
                _title = title;
                _r     = r;

                // GenericTypographic removes the default padding, so measured widths match where
                // text lands when it is drawn with this same format.
                _sf = new StringFormat(StringFormat.GenericTypographic);
                // Keep trailing spaces measurable.
                _sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

                // For Hindi the resolved family name is used if there is one, otherwise the
                // literal name; if constructing that font throws, Nirmala UI at 11 points is used
                // instead.
                if (r.Hindi)
                {
                    // Resolve "DevLys 010" so the PDF uses the same family as the test.
                    string fam = null;
                    try { fam = FontInstaller.ResolveFamily("DevLys 010"); } catch { }
                    if (string.IsNullOrEmpty(fam)) fam = "DevLys 010";
                    try     { _fWord = new Font(fam, 13f); }
                    catch   { _fWord = new Font("Nirmala UI", 11f); }
                }
                else
                    _fWord = new Font("Segoe UI", 10f);
            }

            /// <summary>
            /// Called once per page by either export path; it paints lines from _index onward and
            /// leaves _index at the first line that did not fit.
            /// </summary>
            public void OnPrintPage(object sender, PrintPageEventArgs e)
            {
                Graphics g = e.Graphics;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                // Layout happens only once, with the first page's Graphics and width, so every
                // page shares one list of lines.
                if (_lines == null) Build(g, e.MarginBounds.Width);

                _page++;
                float left   = e.MarginBounds.Left;
                float top    = e.MarginBounds.Top;
                float bottom = e.MarginBounds.Bottom;

                while (_index < _lines.Count)
                {
                    Ln ln = _lines[_index];
                    // A line's space-before counts toward whether it fits, so a line that would
                    // overflow the bottom margin moves whole onto the next page.
                    float need = ln.SpaceBefore + ln.Height;
                    if (top + need > bottom) break;          // page full — continue on the next
                    top += ln.SpaceBefore;

                    foreach (Seg s in ln.Segs)
                    {
                        if (s.Back != Color.Empty)
                        {
                            using (SolidBrush b = new SolidBrush(s.Back))
                                g.FillRectangle(b, left + s.X - 1.5f, top - 1f, s.W + 3f, ln.Height);
                        }
                        using (SolidBrush b = new SolidBrush(s.Fore))
                            g.DrawString(s.Text, s.Font, b, left + s.X, top, _sf);
                    }
                    top += ln.Height;

                    // Rules are drawn 3 units below the line across the full margin width; they do
                    // not add to the line's height.
                    if (ln.Rule)
                        using (Pen p = new Pen(Line))
                            g.DrawLine(p, left, top + 3f, e.MarginBounds.Right, top + 3f);

                    _index++;
                }

                // footer on every page
                using (SolidBrush b = new SolidBrush(Muted))
                {
                    // The footer sits 16 units below the bottom margin, inside the reserved bottom
                    // margin, so it never collides with body lines.
                    g.DrawString("obdelor.in  ·  Typing & Efficiency Practice Software", _fSmall, b,
                                 left, bottom + 16f, _sf);
                    string pg = "Page " + _page;
                    // The page label is measured so its right edge lines up with the right margin.
                    float pgW = g.MeasureString(pg, _fSmall, int.MaxValue, _sf).Width;
                    g.DrawString(pg, _fSmall, b, e.MarginBounds.Right - pgW, bottom + 16f, _sf);
                }

                // More pages are requested exactly while unprinted lines remain.
                e.HasMorePages = _index < _lines.Count;
            }

            // ------ build the flowing list of lines ------------------
            private void Build(Graphics g, float widthPx)
            {
                // Lines are built top to bottom in reading order; the Text, Pair, Break, Legend
                // and WordFlow helpers each append to _lines.
                _g    = g;
                _maxW = widthPx;
                _lines = new List<Ln>();

                Text("ObdeLor.in", _fBrand, Purple, 0f);
                Text("Word · Excel · Typing Practice Software", _fBrandSub, Muted, 0f);

                Text(_title + "   ·   " + (_r.Hindi ? "हिंदी टाइपिंग" : "English Typing") +
                     "   ·   " + DateTime.Now.ToString("dd-MM-yyyy  hh:mm tt"), _fBody, Ink, 8f, true);

                // The headline shows the marks with two decimals and the maximum with up to two
                // decimals, coloured green or red by Pass.
                Text(_r.Marks.ToString("0.00") + " / " + _r.MaxMarks.ToString("0.##") + "   " +
                     (_r.Pass ? "PASSED" : "FAILED"), _fH1, _r.Pass ? Green : Red, 14f);

                // Default rules show word-based marks plus either a WPM qualifier or passing
                // marks; custom rules show the formula, the pass rule and each rule line instead.
                if (_r.DefaultRules)
                {
                    Text("Correct Words: " + _r.CorrectWords + " / " + _r.TotalWords +
                         "   (" + _r.MarksPerWord.ToString("0.####") + " marks per word)" +
                         "   ·   " + (_r.WpmMode
                                       ? "Qualify Speed: " + _r.QualifyWpm + " WPM (Net " + _r.NetWpm.ToString("0.0") + ")"
                                       : "Passing Marks: " + _r.PassMarks.ToString("0.##")),
                         _fBody, Ink, 2f, true);
                }
                else
                {
                    Text("अंक: " + _r.MarksFormula + "   ·   Pass: " + _r.PassRule, _fBody, Ink, 2f);
                    Text(string.Join("   ·   ", _r.RuleLines.ToArray()), _fBody, _r.Pass ? Green : Red, 2f, true);
                }

                Text("Performance", _fH2, Ink, 16f);
                // Additions are folded into Full Errors here and in the breakdown, matching the
                // typed-side highlight where both share HlFull.
                Pair("Full Errors",       (_r.FullErrors + _r.Additions).ToString(),
                     "Words Typed",       _r.TypedWords.ToString());
                // Under custom rules the error figure is the report's own text, with the forgiven
                // count appended only when it is above zero.
                Pair("Total Errors",      _r.DefaultRules ? _r.TotalErrors.ToString()
                                                          : _r.MistakesText + (_r.IgnoredMistakes > 0
                                                                ? " (" + _r.IgnoredMistakes.ToString("0.##") + " माफ़)" : ""),
                                                            "Correct Words Typed", _r.CorrectWords.ToString());
                Pair("Error Percentage",  _r.ErrorPercent.ToString("0.#") + " %",
                     "Accuracy",          _r.Accuracy.ToString("0.0") + " %");
                // Default rules show whole-number WPM; custom rules keep up to two decimals.
                Pair("Gross WPM",         (_r.DefaultRules ? Math.Round(_r.GrossWpm).ToString() : _r.GrossWpm.ToString("0.##")) + " WPM",
                     "Net WPM",           (_r.DefaultRules ? Math.Round(_r.NetWpm).ToString() : _r.NetWpm.ToString("0.##")) + " WPM");
                Pair("Backspace Pressed", _r.Backspaces.ToString(),
                     "Test Duration",     _r.DurationText);

                // Average word length of the passage, without and with spaces.
                double wNo, wWith;
                TypingGrader.AvgWordLength(_r.PassageText, out wNo, out wWith);
                // The average-length line is skipped when the passage yields no positive average.
                if (wNo > 0)
                    Text("Avg word length (Without Space):  " + wNo.ToString("0.00") +
                         "      ·      Avg word length (With Space):  " + wWith.ToString("0.00"),
                         _fBody, Ink, 3f);

                Text("Error Breakdown", _fH2, Ink, 18f);
                Break("Omission",         _r.Omissions,        "छूटे शब्द — गलती में नहीं गिने जाते");
                Break("Full Error",       _r.FullErrors + _r.Additions,
                      "गलत शब्द / spelling / repetition / अधूरा शब्द / extra शब्द");
                Break("Capitalization",   _r.CapitalErrors,    "छोटा-बड़ा अक्षर गलत");
                Break("Spacing Error",    _r.SpacingErrors,    "Space छूटा या extra space");
                Break("टंकण का तरीका",    _r.ImproperTyping,   "अक्षर ज़्यादा keys से बनाया");
                Break("सही शब्द",        _r.CorrectWords,     "इन्हीं के marks मिलते हैं");
                Break("बचा हुआ हिस्सा",   _r.NotTyped,         "समय खत्म — गलती में नहीं");
                // Custom rules add one row per error kind. A kind missing from KindWeights reads
                // as weight 0 through TryGetValue. Transposition weights are per pair, and a
                // weight of 0 is described as not counted.
                if (!_r.DefaultRules)
                    foreach (KeyValuePair<string, int> kv in _r.KindCounts)
                    {
                        double w; _r.KindWeights.TryGetValue(kv.Key, out w);
                        Break("• " + TypingGrader.KindName(kv.Key), kv.Value,
                              kv.Key == "transposition" ? "हर जोड़ा = " + w.ToString("0.##") + " गलती"
                              : (w == 0 ? "गलती नहीं मानी" : "हर एक = " + w.ToString("0.##") + " गलती"));
                    }

                Text("Original Text — दिया गया passage", _fH2, Ink, 20f);
                Legend(new KeyValuePair<string, Color>("Omission", HlOmission),
                       new KeyValuePair<string, Color>("बचा हुआ हिस्सा", HlNotTyped));
                // The passage block comes first and the typed block second; each is preceded by a
                // legend of only the colours that block can use.
                WordFlow(true);

                Text("Your Typed Text — आपने जो लिखा", _fH2, Ink, 20f);
                Legend(new KeyValuePair<string, Color>("Full Error", HlFull),
                       new KeyValuePair<string, Color>("Capitalization", HlCaps),
                       new KeyValuePair<string, Color>("Spacing", HlSpacing),
                       new KeyValuePair<string, Color>("टंकण का तरीका", HlImproper));
                WordFlow(false);

                // Cleared so the page's Graphics is not held after layout.
                _g = null;
            }

            // ---- measurement -------------------------------------
            private float MeasureW(string t, Font f)
            {
                // The width is unbounded, so the text is measured on one line and never wrapped.
                return _g.MeasureString(t, f, int.MaxValue, _sf).Width;
            }

            // Width of one space as it will really be drawn between two words.
            private float SpaceWidth(Font f)
            {
                // Measuring "A A" minus "AA" gives the space as drawn between glyphs; for example,
                // 20 minus 16 gives 4. If that comes out under 1, a bare space is measured, and if
                // that also fails, 0.35 of the point size is used (4.55 for a 13-point font).
                float w = MeasureW("A A", f) - MeasureW("AA", f);
                if (w < 1f) w = MeasureW(" ", f);
                if (w < 1f) w = f.SizeInPoints * 0.35f;
                return w;
            }

            // ---- segment builders --------------------------------
            private void Text(string t, Font f, Color c, float spaceBefore, bool rule = false)
            {
                Ln ln = new Ln();
                // Each plain text line is its font's height plus 2, with one segment at the left
                // edge.
                ln.Height      = f.GetHeight(_g) + 2f;
                ln.SpaceBefore = spaceBefore;
                ln.Rule        = rule;
                ln.Segs.Add(new Seg { Text = t, Font = f, Fore = c, Back = Color.Empty, X = 0f, W = MeasureW(t, f) });
                _lines.Add(ln);
            }

            /// <summary>
            /// Two label/value pairs share a row, with values placed 90 units before each half's
            /// end; for example, with a width of 650, v1 sits at 235, k2 at 335 and v2 at 560.
            /// </summary>
            private void Pair(string k1, string v1, string k2, string v2)
            {
                float half = _maxW / 2f;
                Ln ln = new Ln();
                ln.Height      = _fBody.GetHeight(_g) + 5f;
                ln.SpaceBefore = 3f;
                ln.Segs.Add(new Seg { Text = k1, Font = _fBody,  Fore = Muted, Back = Color.Empty, X = 0f,          W = MeasureW(k1, _fBody) });
                ln.Segs.Add(new Seg { Text = v1, Font = _fBodyB, Fore = Ink,   Back = Color.Empty, X = half - 90f,    W = MeasureW(v1, _fBodyB) });
                ln.Segs.Add(new Seg { Text = k2, Font = _fBody,  Fore = Muted, Back = Color.Empty, X = half + 10f,    W = MeasureW(k2, _fBody) });
                ln.Segs.Add(new Seg { Text = v2, Font = _fBodyB, Fore = Ink,   Back = Color.Empty, X = _maxW - 90f,   W = MeasureW(v2, _fBodyB) });
                _lines.Add(ln);
            }

            /// <summary>
            /// Fixed columns: name at 0, count at 170, description at 215 in the small font.
            /// </summary>
            private void Break(string name, int count, string desc)
            {
                Ln ln = new Ln();
                ln.Height      = _fBody.GetHeight(_g) + 5f;
                ln.SpaceBefore = 3f;
                ln.Segs.Add(new Seg { Text = name, Font = _fBodyB, Fore = Ink, Back = Color.Empty, X = 0f,   W = MeasureW(name, _fBodyB) });
                string s = Convert.ToString(count);
                ln.Segs.Add(new Seg { Text = s,    Font = _fBodyB, Fore = Ink, Back = Color.Empty, X = 170f, W = MeasureW(s, _fBodyB) });
                ln.Segs.Add(new Seg { Text = desc, Font = _fSmall, Fore = Muted, Back = Color.Empty, X = 215f, W = MeasureW(desc, _fSmall) });
                _lines.Add(ln);
            }

            /// <summary>
            /// Each chip's text starts 4 units after the running x, and x then advances by the text
            /// width plus 22, leaving room for the highlight padding and a gap.
            /// </summary>
            private void Legend(params KeyValuePair<string, Color>[] chips)
            {
                Ln ln = new Ln();
                ln.Height      = _fSmall.GetHeight(_g) + 6f;
                ln.SpaceBefore = 5f;
                float x = 0f;
                foreach (KeyValuePair<string, Color> ch in chips)
                {
                    float w = MeasureW(ch.Key, _fSmall);
                    ln.Segs.Add(new Seg { Text = ch.Key, Font = _fSmall, Fore = Ink, Back = ch.Value, X = x + 4f, W = w });
                    x += w + 22f;
                }
                _lines.Add(ln);
            }

            // The passage (or what was typed) as one continuous wrapped block.
            // A new line starts only when the next word will not fit.
            private void WordFlow(bool original)
            {
                // Every wrapped line uses the passage font height plus 6; only the block's first
                // line gets 6 units of space before it.
                float h  = _fWord.GetHeight(_g) + 6f;
                float sp = SpaceWidth(_fWord);

                Ln ln = new Ln();
                ln.Height      = h;
                ln.SpaceBefore = 6f;
                float x = 0f;

                foreach (TypingGrader.WordResult w in _r.Details)
                {
                    // Hindi reports show the Raw forms of each word; English reports show the
                    // plain Expected and Typed strings.
                    string word = _r.Hindi ? (original ? w.ExpectedRaw : w.TypedRaw)
                                           : (original ? w.Expected    : w.Typed);
                    // Words with no text on this side are skipped, so a word missing from the
                    // typed text leaves no gap in the typed block.
                    if (string.IsNullOrEmpty(word)) continue;

                    Color back = Color.Empty;
                    if (original)
                    {
                        // In the passage block only omitted and untyped words are highlighted;
                        // every other category stays unmarked.
                        if      (w.Category == TypingGrader.Cat.Omission)  back = HlOmission;
                        else if (w.Category == TypingGrader.Cat.NotTyped)  back = HlNotTyped;
                    }
                    else
                    {
                        switch (w.Category)
                        {
                            case TypingGrader.Cat.FullError:
                            case TypingGrader.Cat.Addition:      back = HlFull;      break;
                            case TypingGrader.Cat.Capitalization: back = HlCaps;     break;
                            case TypingGrader.Cat.Spacing:       back = HlSpacing;   break;
                            case TypingGrader.Cat.ImproperTyping: back = HlImproper; break;
                        }
                    }

                    float cw = MeasureW(word, _fWord);
                    // A line breaks only when it already holds a word, so a single word wider than
                    // the whole width still gets a line of its own. For example, with a width of
                    // 600, a word of 50 at x 560 starts a new line.
                    if (x > 0f && x + cw > _maxW)
                    {
                        _lines.Add(ln);
                        ln = new Ln();
                        ln.Height = h;
                        x = 0f;
                    }
                    ln.Segs.Add(new Seg { Text = word, Font = _fWord, Fore = Ink, Back = back, X = x, W = cw });
                    // The next word starts one measured space after this word's cell, so a line's
                    // width is the sum of its cells and spaces.
                    x += cw + sp;
                }

                // The last line is kept only if it has words, so an all-empty block adds no line.
                if (ln.Segs.Count > 0) _lines.Add(ln);
            }

            /// <summary>
            /// Every font and the string format are released, and an exception from one does not
            /// stop the others.
            /// </summary>
            public void Dispose()
            {
                foreach (object o in new object[] { _fBrand, _fBrandSub, _fH1, _fH2, _fBody, _fBodyB, _fSmall, _fWord })
                {
                    IDisposable d = o as IDisposable;
                    try { if (d != null) d.Dispose(); } catch { }
                }
                try { if (_sf != null) _sf.Dispose(); }   catch { }
            }

            /// <summary>
            /// X is relative to the left margin; W is the measured width, used to size the
            /// highlight rectangle.
            /// </summary>
            private sealed class Seg   { public string Text; public Font Font; public Color Fore; public Color Back; public float X; public float W; }
            /// <summary>
            /// Height covers the line itself; SpaceBefore is added above it and Rule draws a
            /// separator below.
            /// </summary>
            private sealed class Ln
            {
                public float             Height;
                public float             SpaceBefore;
                public bool              Rule;
                public readonly List<Seg> Segs = new List<Seg>();
            }
        }
    }
}
