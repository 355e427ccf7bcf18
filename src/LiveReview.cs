using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// What a BREAK screen shows about the test part that just finished: for a typing part, the
    /// passage and what the candidate typed; for a document part, its questions beside the
    /// document. Everything is read-only and is only there to look at before the next part starts.
    /// </summary>
    internal sealed class LiveReview
    {
        /// <summary>The part's passage.</summary>
        public string Passage = "";
        /// <summary>What the candidate typed.</summary>
        public string Typed = "";
        /// <summary>Which part it was — shown as the heading.</summary>
        public string Heading = "";

        // Fonts as the part used them. Each field falls back to Times New Roman 15 for a part
        // that never recorded a font.
        public string PassageFont = "Times New Roman";
        public string TypedFont = "Times New Roman";
        public float PassageSize = 15f;
        public float TypedSize = 15f;

        /// <summary>The part's Hindi questions, for document parts.</summary>
        public List<string> Questions = new List<string>();

        /// <summary>Something to show: always for a typing part; for a document part, once its
        /// HTML dump exists.</summary>
        public bool HasContent
        {
            get
            {
                if (IsTyping) return true;
                // A path that is malformed or unreadable counts as nothing to show rather than
                // throwing out of a property getter.
                try { return !string.IsNullOrEmpty(HtmlFile) && File.Exists(HtmlFile); }
                catch { return false; }
            }
        }

        /// <summary>Set for a Document part: the segment's HTML dump. The break shows it as the
        /// same two-pane view a document passage gets — questions in Hindi on the left, the open
        /// document on the right with whatever the candidate typed.</summary>
        public string HtmlFile;

        /// <summary>This part was a typing test (passage + typed text), unlike a document part.</summary>
        public bool IsTyping;

        // One scratch folder for the whole attempt, so everything can be thrown away together.
        private static string Root
        {
            get { return Path.Combine(Path.GetTempPath(), "ObdeLor-review"); }
        }

        /// <summary>A fresh, empty folder under the shared review folder.</summary>
        public static string NewDir()
        {
            // A GUID name keeps folders from different parts apart, and all of them stay under
            // Root so CleanupAll removes them in one delete.
            string d = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Remove everything kept for the review, when the exam ends either way.</summary>
        public static void CleanupAll()
        {
            // Files still held open, for example by a browser pane, can make the delete fail; the
            // failure is swallowed so ending the exam is never blocked by cleanup.
            try { if (Directory.Exists(Root)) Directory.Delete(Root, true); } catch { }
        }

        /// <summary>
        /// Build the view for one part, to sit on the break screen below its heading line: a
        /// typing part shows the passage above what was typed; a document part shows its Hindi
        /// questions beside the open (read-only) document. Nothing here takes keystrokes. If
        /// building it throws, the failure is logged and null is returned, so the caller keeps
        /// the plain break.
        /// </summary>
        public Control BuildView()
        {
            try
            {
                return IsTyping ? TypingView() : DocView();
            }
            catch (Exception ex)
            {
                // Logging is itself guarded so a failing log cannot turn the null fallback into an
                // exception on the break screen.
                try { DialogRescue.Log("live review view fail: " + ex.Message); } catch { }
                return null;
            }
        }

        /// <summary>Heading line, then the passage over what was typed, each in the font the part
        /// actually used. The word count of what was typed sits on its heading.</summary>
        private Control TypingView()
        {
            Font fHead = LiveUi.F(10.5f, FontStyle.Bold);
            int headH = LiveUi.LineH(fHead) + 8;
            var panel = new TableLayoutPanel
            {
                ColumnCount = 1,
                RowCount = 4,
                BackColor = Color.White,
                ColumnStyles = { new ColumnStyle(SizeType.Percent, 100f) },
                RowStyles =
                {
                    new RowStyle(SizeType.Absolute, headH),        // "मूल passage"
                    new RowStyle(SizeType.Percent, 50f),           // passage text, uses its own font
                    new RowStyle(SizeType.Absolute, headH + 6),    // "आपने जो टाइप किया (N शब्द)"
                    new RowStyle(SizeType.Percent, 50f)            // typed text, its own font
                }
            };
            int words = CountWords(Typed);
            panel.Controls.Add(Head("मूल passage", fHead), 0, 0);
            panel.Controls.Add(ReadOnlyBox(Passage, SafeFont(PassageFont, PassageSize)), 0, 1);
            panel.Controls.Add(Head("आपने जो टाइप किया  (" + words + " शब्द)", fHead), 0, 2);
            // An empty typed text would leave a blank box that looks broken, so a note stands in
            // for it; the word count above still reads 0.
            panel.Controls.Add(ReadOnlyBox(Typed.Length == 0 ? "(कुछ भी टाइप नहीं किया)" : Typed,
                                           SafeFont(TypedFont, TypedSize)), 0, 3);
            return panel;
        }

        /// <summary>A document part's result: its Hindi questions on the left and the open
        /// document on the right — the very same (read-only) dump and layout a document passage
        /// gets, so the candidate sees the document as they left it for this part.</summary>
        private Control DocView()
        {
            var panel = new TableLayoutPanel
            {
                ColumnCount = 2, RowCount = 1, BackColor = Color.White,
            };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70f));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

            var sb = new System.Text.StringBuilder();
            // Each question gets a blank line after it, numbered from 1: the second question reads
            // "Q2.  ..." .
            for (int i = 0; i < Questions.Count; i++)
                sb.Append("Q").Append(i + 1).Append(".  ").Append(Questions[i]).Append("\r\n\r\n");
            Font fq = LiveUi.F(10f, FontStyle.Regular);
            panel.Controls.Add(ReadOnlyBox(sb.ToString(), fq), 0, 0);

            var wb = new WebBrowser
            {
                Dock = DockStyle.Fill,
                AllowWebBrowserDrop = false,
                IsWebBrowserContextMenuEnabled = false,
                WebBrowserShortcutsEnabled = false,
                ScriptErrorsSuppressed = true,
                TabStop = false
            };
            bool loaded = false;
            wb.DocumentCompleted += delegate { loaded = true; };
            // The first navigation, to the dump itself, must go through; once it has loaded, any
            // link clicked inside the document is cancelled so the pane cannot leave it.
            wb.Navigating += delegate(object s, WebBrowserNavigatingEventArgs e) { if (loaded) e.Cancel = true; };
            // Popups are refused outright, so nothing opens outside the full-screen stage.
            wb.NewWindow += delegate(object s, System.ComponentModel.CancelEventArgs e) { e.Cancel = true; };
            // A malformed or relative HtmlFile makes the Uri constructor throw; the browser then
            // stays blank while the questions pane still shows.
            try { wb.Navigate(new Uri(HtmlFile)); } catch { }
            var frame = new Panel { Dock = DockStyle.Fill, Padding = new Padding(1),
                                    BackColor = Color.FromArgb(205, 210, 222) };
            frame.Controls.Add(wb);
            panel.Controls.Add(frame, 1, 0);
            return panel;
        }

        private static Label Head(string text, Font f)
        {
            return new Label
            {
                Text = text, Font = f, Dock = DockStyle.Fill, UseMnemonic = false,
                ForeColor = Color.FromArgb(20, 26, 46),
                TextAlign = ContentAlignment.BottomLeft, BackColor = Color.White
            };
        }

        private static TextBox ReadOnlyBox(string text, Font f)
        {
            return new TextBox
            {
                Dock = DockStyle.Fill, Multiline = true, WordWrap = true, ReadOnly = true,
                ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White, ForeColor = Color.Black,
                ShortcutsEnabled = false, TabStop = false, ContextMenu = new ContextMenu(),
                Font = f, Text = text ?? "", SelectionStart = 0, SelectionLength = 0
            };
        }

        /// <summary>The font the part recorded, at 10pt or more; Times New Roman 15 if that font
        /// cannot be created.</summary>
        private static Font SafeFont(string family, float size)
        {
            // Sizes below 10 are raised to 10, so a recorded 8pt shows at 10pt; a zero or negative
            // size is raised the same way and cannot make the constructor throw.
            try { return new Font(string.IsNullOrEmpty(family) ? "Times New Roman" : family,
                                  Math.Max(10, size)); }
            catch { return new Font("Times New Roman", 15f); }
        }

        private static int CountWords(string s)
        {
            // Null, empty or whitespace-only text counts as zero words without splitting.
            if (string.IsNullOrWhiteSpace(s)) return 0;
            // Only spaces, tabs and line breaks separate words, and runs of them count once: "a
            // b\r\nc" gives 3. Hindi danda or other punctuation does not split words.
            return s.Split(new[] { ' ', '\t', '\r', '\n' },
                           StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }
}
