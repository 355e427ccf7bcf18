/*
 * Shows an update offer built from an AppUpdater.Info: a painted header with the current and new
 * version, bulleted release notes, and a footer with size, progress and buttons. Clicking update
 * runs AppUpdater.Download on a background thread while the UI thread keeps pumping messages, and
 * progress is marshalled back with BeginInvoke. On success the downloaded result goes to
 * AppUpdater.RunInstaller, and the application exits. The later button calls AppUpdater.Skip with
 * the offered version and closes with Cancel. FormClosing blocks closing while a download runs,
 * and for mandatory updates unless DialogResult is OK, which this code sets only after the
 * installer starts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace ObdeLor.OfficeTrainer {
    // Update dialog — app ke hi theme (white + flat + blue accent) me.
    // Default MessageBox nahi, taaki update prompt bhi premium dikhe.
    internal sealed class UpdateForm : Form {
        /// <summary>
        /// Shared palette used by the header painting, labels, buttons and separator lines.
        /// </summary>
        private static readonly Color Ink    = Color.FromArgb(26, 32, 54);
        private static readonly Color Muted  = Color.FromArgb(104, 112, 140);
        private static readonly Color Line   = Color.FromArgb(226, 232, 240);
        private static readonly Color Blue   = Color.FromArgb(37, 99, 235);

        private readonly AppUpdater.Info _info;
        private ProgressBar _bar;
        private Label _status;
        private Button _btnUpdate, _btnLater;
        /// <summary>
        /// Volatile because the download thread reads it through the lambda passed to Download; it
        /// is reset to false at the start of every attempt.
        /// </summary>
        private volatile bool _cancel = false;
        /// <summary>
        /// True from the start of DoUpdate until the worker thread has finished; FormClosing
        /// refuses to close while it is set.
        /// </summary>
        private bool _busy = false;

        public UpdateForm(AppUpdater.Info info) {
            _info = info;
            Text = "Software Update";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false; MinimizeBox = false;
            ClientSize = new Size(460, 380);
            BackColor = Color.White;
            Font = new Font("Segoe UI", 10f);
            // A missing or unreadable icon file is ignored, and the form keeps its default icon.
            try { this.Icon = new Icon("app.ico"); } catch {}

            Build();
            // The order matters: the busy check wins even for non-mandatory updates, and a
            // mandatory dialog can only close once DoUpdate sets DialogResult to OK.
            FormClosing += (s, e) => {
                if (_busy) { e.Cancel = true; return; }                 // download ke beech band mat karo
                if (_info.Mandatory && DialogResult != DialogResult.OK) e.Cancel = true;   // zaroori: band nahi kar sakte
            };
        }

        private void Build() {
            // Header — title + versions
            var head = new Panel { Dock = DockStyle.Top, Height = 96, BackColor = Color.FromArgb(240, 245, 255) };
            // The header is drawn in Paint rather than built from labels, with a one-pixel
            // separator along its bottom edge.
            head.Paint += (s, e) => {
                var g = e.Graphics; g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (var pen = new Pen(Line)) g.DrawLine(pen, 0, head.Height - 1, head.Width, head.Height - 1);
                // icon badge
                var badge = new Rectangle(22, 24, 48, 48);
                using (var br = new SolidBrush(Blue)) g.FillEllipse(br, badge);
                TextRenderer.DrawText(g, "↑", new Font("Segoe UI", 20f, FontStyle.Bold), badge, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(g, "नया version उपलब्ध है", new Font("Segoe UI", 14f, FontStyle.Bold), new Point(84, 26), Ink, TextFormatFlags.NoPrefix);
                // Shows both versions side by side, so the user sees what will be replaced.
                TextRenderer.DrawText(g, "अभी " + AppUpdater.CurrentVersion + "   →   नया " + _info.Version, new Font("Segoe UI", 9.5f), new Point(86, 54), Muted, TextFormatFlags.NoPrefix);
            };

            var heading = new Label {
                Text = "क्या नया है", Dock = DockStyle.Top, Height = 34,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold), ForeColor = Ink,
                Padding = new Padding(24, 10, 0, 0), BackColor = Color.White
            };

            var notes = new TextBox {
                Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                BorderStyle = BorderStyle.None, BackColor = Color.White, ForeColor = Ink,
                Font = new Font("Segoe UI", 9.6f), Text = FormatNotes(_info.Notes)
            };
            var notesHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(24, 0, 20, 8), BackColor = Color.White };
            notesHost.Controls.Add(notes);

            // Footer — progress, status, buttons
            var foot = new Panel { Dock = DockStyle.Bottom, Height = 112, BackColor = Color.White };
            foot.Paint += (s, e) => { using (var pen = new Pen(Line)) e.Graphics.DrawLine(pen, 0, 0, foot.Width, 0); };

            // Bytes converted to MB, for example 1572864 / 1048576.0 = 1.5 gives "Download size:
            // 1.5 MB"; an unknown or zero size leaves the label empty.
            _status = new Label {
                Text = _info.Size > 0 ? "Download size: " + (_info.Size / 1048576.0).ToString("0.#") + " MB" : "",
                Location = new Point(24, 12), Size = new Size(410, 20), ForeColor = Muted,
                Font = new Font("Segoe UI", 9f), BackColor = Color.White
            };

            // Hidden until DoUpdate starts, so the idle footer shows only the size text.
            _bar = new ProgressBar { Location = new Point(24, 36), Size = new Size(410, 10), Style = ProgressBarStyle.Continuous, Visible = false };

            _btnUpdate = new Button {
                Text = "अभी Update करें", Size = new Size(170, 40),
                FlatStyle = FlatStyle.Flat, BackColor = Blue, ForeColor = Color.White,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold), Cursor = Cursors.Hand
            };
            _btnUpdate.Location = new Point(264, 58);
            _btnUpdate.FlatAppearance.BorderSize = 0;
            _btnUpdate.Click += (s, e) => DoUpdate();

            _btnLater = new Button {
                Text = "बाद में", Size = new Size(110, 40),
                FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = Muted,
                Font = new Font("Segoe UI", 9.6f), Cursor = Cursors.Hand
            };
            _btnLater.Location = new Point(146, 58);
            // Mandatory updates hide the later button and show the red warning label in the left
            // part of the footer instead.
            _btnLater.Visible = !_info.Mandatory;
            _btnLater.FlatAppearance.BorderColor = Line;
            // Skip is called before closing, so the skipped version is recorded even though the
            // dialog returns Cancel.
            _btnLater.Click += (s, e) => { AppUpdater.Skip(_info.Version); DialogResult = DialogResult.Cancel; Close(); };

            // mandatory ho to ek chhoti line dikhao ki yeh tali nahi jaa sakti
            var forced = new Label {
                Text = "यह ज़रूरी update है — इसे टाला नहीं जा सकता।",
                Location = new Point(24, 68), Size = new Size(240, 34), ForeColor = Color.FromArgb(200, 45, 45),
                Font = new Font("Segoe UI", 8.6f), Visible = _info.Mandatory, BackColor = Color.White
            };

            foot.Controls.AddRange(new Control[] { _status, _bar, _btnUpdate, _btnLater, forced });

            // WinForms docks the most recently added control first, so head takes the top, then
            // foot the bottom, then heading under head, and notesHost fills what is left.
            Controls.Add(notesHost);
            Controls.Add(heading);
            Controls.Add(foot);
            Controls.Add(head);
        }

        /// <summary>
        /// Normalises CRLF to LF, drops blank lines and prefixes each line with a bullet, e.g.
        /// "Fixed bug\r\n\r\n  New UI " becomes two bullet lines "  •  Fixed bug" and "  •  New
        /// UI"; null or whitespace notes give a fixed fallback line.
        /// </summary>
        private static string FormatNotes(string notes) {
            if (string.IsNullOrWhiteSpace(notes)) return "इस version में कुछ सुधार किए गए हैं।";
            var sb = new System.Text.StringBuilder();
            foreach (string raw in notes.Replace("\r\n", "\n").Split('\n')) {
                string l = raw.Trim();
                if (l == "") continue;
                sb.AppendLine("  •  " + l);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Buttons are disabled first, so a second click or a skip cannot start during the
        /// download; DoEvents repaints the new state before the thread begins.
        /// </summary>
        private void DoUpdate() {
            _busy = true; _cancel = false;
            _btnUpdate.Enabled = false; _btnLater.Enabled = false;
            _bar.Visible = true; _bar.Value = 0;
            _status.Text = "Download हो रहा है…";
            Application.DoEvents();

            string result = null;
            // result is written only by the worker thread and read only after the polling loop
            // sees the thread has ended.
            Thread t = new Thread(() => {
                result = AppUpdater.Download(_info, pct => {
                    try {
                        // Checked both before queuing and inside the queued action, because the
                        // form may be disposed in between; a BeginInvoke that throws is swallowed
                        // by the empty catch.
                        if (IsDisposed) return;
                        BeginInvoke(new Action(() => {
                            if (IsDisposed) return;
                            // The bar value is clamped to 0..100 (105 becomes 100, -3 becomes 0),
                            // while the status text shows the raw percentage.
                            _bar.Value = Math.Max(0, Math.Min(100, pct));
                            _status.Text = "Download हो रहा है…  " + pct + "%";
                        }));
                    } catch {}
                }, () => _cancel);
            });
            t.IsBackground = true; t.Start();
            // साथ में message loop चलाए रखो ताकि UI net-block न हो
            while (t.IsAlive) { Application.DoEvents(); Thread.Sleep(40); }
            _busy = false;

            // A null or empty result counts as a failed download; the controls are restored so the
            // user can retry or, if allowed, choose later.
            if (string.IsNullOrEmpty(result)) {
                _bar.Visible = false; _btnUpdate.Enabled = true; _btnLater.Enabled = true; _status.Text = "";
                MessageBox.Show(this,
                    "Update download नहीं हो पाया।\n\n" +
                    "• Internet connection जाँच लें\n" +
                    "• Antivirus रोक रहा हो तो कुछ देर बंद करके देखें\n\n" +
                    "आप website से भी नया version ले सकते हैं।",
                    "Download fail", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _status.Text = "Install शुरू हो रहा है…";
            Application.DoEvents();
            // RunInstaller receives the downloaded result and the version; on false the result is
            // shown to the user as the file location and the buttons are re-enabled.
            if (!AppUpdater.RunInstaller(result, _info.Version)) {
                MessageBox.Show(this, "Installer चल नहीं पाया। File यहाँ है:\n" + result, "Install fail", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _btnUpdate.Enabled = true; _btnLater.Enabled = true;
                return;
            }

            MessageBox.Show(this, "Update install हो रहा है।\n\nSoftware अभी बंद होगा और update के बाद\nअपने आप दोबारा खुल जाएगा।", "Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;          // forced-close guard pass-through करने के लिए
            Close();
            // Closing the form alone would leave the rest of the program running; Exit ends the
            // message loops, so it closes as the message above announces.
            Application.Exit();
        }
    }
}
