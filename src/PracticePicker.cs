/*
 * Shows a modal dialog that lists practice sets, one row each with a title, up to two lines of
 * info and a start button, and returns the set whose button is clicked. Pick builds the form,
 * shows it modally and reads Chosen once the dialog has closed. The constructor lays out the
 * controls top to bottom, measuring text heights to size labels, rows and buttons. Each row paints
 * its own accent bar and text to the left of its button. Escape, the close button or closing the
 * window all leave Chosen null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// अभ्यास सेट चुनने का डायलॉग: हर सेट की पंक्ति में शीर्षक, जानकारी और "शुरू करें" बटन।
    /// </summary>
    internal sealed class PracticePicker : Form
    {
        private static readonly Font FH = new Font("Segoe UI", 12.5f, FontStyle.Bold);
        private static readonly Font FB = new Font("Segoe UI", 9.8f);
        private static readonly Font FBB = new Font("Segoe UI", 10f, FontStyle.Bold);
        private static readonly Font FS = new Font("Segoe UI", 8.8f);

        /// <summary>चुना हुआ सेट, या null अगर बंद किया गया।</summary>
        public SmartPractice.Set Chosen;

        /// <summary>
        /// Returns null without showing anything when sets is null or empty. Otherwise it blocks
        /// until the dialog closes, and the using block disposes the form only after Chosen has
        /// been read.
        /// </summary>
        public static SmartPractice.Set Pick(IWin32Window owner, string heading, string note,
                                             Color accent, List<SmartPractice.Set> sets, Func<SmartPractice.Set, string> info)
        {
            if (sets == null || sets.Count == 0) return null;
            using (PracticePicker f = new PracticePicker(heading, note, accent, sets, info))
            {
                f.ShowDialog(owner);
                return f.Chosen;
            }
        }

        private PracticePicker(string heading, string note, Color accent, List<SmartPractice.Set> sets, Func<SmartPractice.Set, string> info)
        {
            Text = "Smart Practice";
            StartPosition = FormStartPosition.CenterParent; FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false; BackColor = Color.White; Font = FB;
            KeyPreview = true;
            KeyDown += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) Close(); };
            try { Icon = new Icon("app.ico"); } catch { }
            int w = 640;
            // Row height fits one bold title line, two small info lines and 26 pixels of gaps. The
            // paint handler uses the same measurements, so its text fits inside the row.
            int rowH = TextRenderer.MeasureText("Ay", FBB).Height + TextRenderer.MeasureText("Ay", FS).Height * 2 + 26; // शीर्षक + दो कतार की जानकारी
            const int visG = 6; // 6 सेट एक साथ दिखें, बाकी स्क्रोल करके
            int hs = TextRenderer.MeasureText("Ay", FS).Height, hb = TextRenderer.MeasureText("Ay", FBB).Height;

            Label h = new Label { Text = heading, Font = FH, ForeColor = accent, AutoSize = false, UseMnemonic = false, Location = new Point(20, 16), Size = new Size(w - 40, TextRenderer.MeasureText("Ay", FH).Height + 4) };
            Controls.Add(h);
            Label ns = new Label { Text = note ?? "", Font = FS, ForeColor = UI.Muted, AutoSize = false, UseMnemonic = false, Location = new Point(20, h.Bottom + 2), Size = new Size(w - 40, TextRenderer.MeasureText(note ?? "", FS, new Size(w - 40, 1000), TextFormatFlags.WordBreak).Height + 4) };
            Controls.Add(ns);
            FlowLayoutPanel flow = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, BackColor = UI.Bg, Location = new Point(14, ns.Bottom + 10), Padding = new Padding(6) };
            // The panel is tall enough for at most six rows, each with its 8-pixel bottom margin,
            // plus 14 pixels for the panel padding. For example, ten sets get the height of six
            // rows and the other four scroll.
            int need = Math.Min(visG, sets.Count) * (rowH + 8) + 14;
            flow.Size = new Size(w - 28, need);
            Controls.Add(flow);

            for (int i = 0; i < sets.Count; i++)
            {
                SmartPractice.Set set = sets[i];
                // Width is the panel width minus its 12 pixels of padding, less the scrollbar
                // width when more than six sets make the panel scroll, so the rows never force
                // horizontal scrolling.
                Panel row = new Panel { Size = new Size(w - 28 - 12 - (sets.Count > visG ? SystemInformation.VerticalScrollBarWidth : 0), rowH), BackColor = Color.White, Margin = new Padding(0, 0, 0, 8) };
                Button go = new Button { Text = "शुरू करें", Font = FBB, FlatStyle = FlatStyle.Flat, BackColor = accent, ForeColor = Color.White, Cursor = Cursors.Hand, UseMnemonic = false, TabIndex = i };
                go.FlatAppearance.BorderSize = 0;
                go.Size = new Size(TextRenderer.MeasureText(go.Text, FBB).Width + 30, hb + 14);
                go.Location = new Point(row.Width - go.Width - 12, (rowH - go.Height) / 2);
                // set is declared inside the loop, so each handler captures its own set rather
                // than the last one.
                go.Click += delegate
                {
                    Chosen = set;
                    DialogResult = DialogResult.OK;
                    Close();
                };
                row.Controls.Add(go);
                // Title and info text are computed once here rather than on every repaint. A null
                // Ex, title or info delegate gives empty text.
                string title = set.Ex != null ? (set.Ex.title ?? "") : "";
                string line = info != null ? info(set) : "";
                row.Paint += delegate(object s, PaintEventArgs e)
                {
                    // Text stops 26 pixels short of the button, so a long title ends in an
                    // ellipsis instead of running under it.
                    int textW = go.Left - 26;
                    using (SolidBrush b = new SolidBrush(accent)) e.Graphics.FillRectangle(b, 0, 8, 4, rowH - 16);
                    TextRenderer.DrawText(e.Graphics, title, FBB, new Rectangle(14, 9, textW, hb + 2), UI.Ink, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                    // Info wraps over at most two lines, and anything beyond that is cut with an
                    // ellipsis.
                    TextRenderer.DrawText(e.Graphics, line, FS, new Rectangle(14, 9 + hb + 3, textW, hs * 2 + 4), UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
                };
                flow.Controls.Add(row);
            }

            Button cl = new Button { Text = "बंद करें", Font = FB, FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = UI.Ink, UseMnemonic = false };
            cl.FlatAppearance.BorderColor = UI.Line;
            cl.Size = new Size(TextRenderer.MeasureText(cl.Text, FB).Width + 30, hb + 14);
            cl.Location = new Point(w - cl.Width - 20, flow.Bottom + 12);
            cl.Click += delegate { Close(); };
            Controls.Add(cl);
            CancelButton = cl;
            // Client height ends 16 pixels below the close button, so the window grows with the
            // wrapped note and the number of visible rows.
            ClientSize = new Size(w, cl.Bottom + 16);
        }
    }
}
