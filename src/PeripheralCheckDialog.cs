/*
 * Builds a fixed-size test dialog whose controls are stacked top to bottom, each placed just below
 * the previous control's Bottom edge. The window height is then taken from the last button. Typing
 * goes into a text box whose font switches between Times New Roman and a DevLys face as the
 * language combo changes. Mouse-down events on the blue pad set two flags, and ShowMouse renders
 * those flags as ticks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Peripheral check — lets the user verify the keyboard and mouse work while the
    // full-screen practice window is up (the practice overlay covers the desktop, so
    // testing outside of it is impractical). The text box has its shortcuts disabled
    // and an empty context menu, so text cannot be pasted through the usual routes.
    // The mouse test works anywhere on the blue panel.
    internal sealed class PeripheralCheckDialog : Form
    {
        private readonly TextBox _box;
        private readonly Label _mouse;
        /// <summary>
        /// Once set by a press, the flags stay true for the life of the dialog, so each tick stays
        /// shown after its first click.
        /// </summary>
        private bool _left;
        private bool _right;

        public PeripheralCheckDialog()
        {
            Text = "Peripheral Check";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            BackColor = Color.White;

            var header = LiveUi.F(13f, FontStyle.Bold);
            var body = LiveUi.F(10.5f, FontStyle.Regular);

            var title = new Label {
                Text = "Peripheral Check", Font = header, ForeColor = LiveUi.TitleBlue,
                AutoSize = false, UseMnemonic = false,
                Bounds = new Rectangle(22, 16, 620, LiveUi.LineH(header) + 2)
            };
            string guide =
                "1.  नीचे वाले box में कुछ भी टाइप करके देखें — हर key ठीक से छप रही है या नहीं।\r\n" +
                "2.  हिंदी देखनी हो तो भाषा 'हिंदी (DevLys)' चुनें।\r\n" +
                "3.  नीचे के नीले हिस्से पर mouse से बायाँ और दायाँ click करके देखें।";
            var guideLbl = new Label {
                Text = guide, Font = body, ForeColor = Color.FromArgb(0x14, 0x1A, 0x2E),
                AutoSize = false, UseMnemonic = false,
                Bounds = new Rectangle(22, title.Bottom + 6, 620, LiveUi.TextH(guide, body, 620) + 4)
            };

            var lang = new ComboBox {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = LiveUi.F(10f, FontStyle.Regular)
            };
            lang.Items.Add("English");
            lang.Items.Add("हिंदी (DevLys)");
            // The bounds are set after the combo is created so that lang.Height reflects the
            // height the combo takes from its assigned font.
            lang.Bounds = new Rectangle(22, guideLbl.Bottom + 8, 200, lang.Height);
            _box = new TextBox {
                Multiline = true, ScrollBars = ScrollBars.Vertical,
                BorderStyle = BorderStyle.FixedSingle, BackColor = Color.FromArgb(0xFD, 0xF6, 0xF6),
                Font = new Font("Times New Roman", 15f),
                ShortcutsEnabled = false,            // kills ctrl+v/x/a/z
                ContextMenu = new ContextMenu(),     // no right-click paste
                Bounds = new Rectangle(22, lang.Bottom + 8, 620, 130)
            };
            // Each switch clears the box and returns focus to it, so text typed in one font never
            // mixes with the other.
            lang.SelectedIndexChanged += (s, e) => {
                try {
                    _box.Font = lang.SelectedIndex == 1
                        ? new Font(FontInstaller.ResolveFamily("DevLys 010") ?? "DevLys 010", 17f)
                        : new Font("Times New Roman", 15f);
                    _box.Text = "";
                    _box.Focus();
                } catch { }
            };
            // Set after the handler is attached, so the change from -1 to 0 runs it once and
            // applies the English font at construction.
            lang.SelectedIndex = 0;

            var mousePad = new Panel {
                Bounds = new Rectangle(22, _box.Bottom + 12, 620, 70),
                BackColor = Color.FromArgb(0xE1, 0xEE, 0xFA), Cursor = Cursors.Hand
            };
            _mouse = new Label {
                Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter,
                Font = body, ForeColor = Color.FromArgb(0x14, 0x1A, 0x2E),
                BackColor = Color.Transparent, UseMnemonic = false
            };
            mousePad.Controls.Add(_mouse);
            MouseEventHandler down = (s, e) => {
                if (e.Button == MouseButtons.Left) _left = true;
                if (e.Button == MouseButtons.Right) _right = true;
                ShowMouse();
            };
            // The label fills the panel, so clicks mostly land on it rather than the panel;
            // attaching the handler to both counts clicks on either.
            mousePad.MouseDown += down; _mouse.MouseDown += down;
            // The first call shows both dashes before any click.
            ShowMouse();

            var close = new Button {
                Text = "बंद करें", Font = LiveUi.F(10.5f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(91, 155, 213),
                ForeColor = Color.White, DialogResult = DialogResult.OK, UseMnemonic = false
            };
            close.FlatAppearance.BorderSize = 0;
            // The button is at least 38 pixels tall, or the font's line height plus 12 if that is
            // larger.
            int ch = Math.Max(38, LiveUi.LineH(close.Font) + 12);
            close.Bounds = new Rectangle(492, mousePad.Bottom + 16, 150, ch);

            Controls.AddRange(new Control[] { title, guideLbl, lang, _box, mousePad, close });
            // Escape presses the close button, which sets DialogResult.OK just as a mouse click
            // does.
            CancelButton = close;
            ClientSize = new Size(664, close.Bottom + 22);
            // Focus is requested again once the window is visible, since the call made during
            // construction may have no effect before the form is shown.
            Shown += (s, e) => { try { _box.Focus(); } catch { } };
        }

        private void ShowMouse()
        {
            // Both flags are needed for the final confirmation text to appear.
            _mouse.Text = "Mouse:   बायाँ click  " + (_left ? "✔" : "—")
                        + "      दायाँ click  " + (_right ? "✔" : "—")
                        + (_left && _right ? "      (mouse ठीक है)" : "");
        }
    }
}
