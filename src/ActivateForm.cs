/*
 * Shows a modal dialog that displays this PC's product ID read-only and takes a 16-character
 * activation key. The button or Enter runs DoActivate, which cleans up the key and sends it with
 * the product ID through Api.Activate. On success it saves the licence locally, exposes it through
 * Result and closes with DialogResult.OK. Any failure keeps the dialog open for another try and
 * shows either the server's message or a reason built from the exception.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    internal sealed class ActivateForm : Form
    {
        /// <summary>
        /// Set only after a successful activation and null otherwise, so callers should check
        /// DialogResult before reading it.
        /// </summary>
        public LicenseState Result;
        readonly TextBox _key = new TextBox();

        public ActivateForm()
        {
            Text = "Activate — ObdeLor Efficiency Software";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(430, 210);
            BackColor = Color.White;
            Font = new Font("Segoe UI", 10f);

            var lbl1 = new Label { Text = "Product ID (यह PC):", AutoSize = true, Location = new Point(24, 22) };
            // Read-only so the user can copy the ID but cannot change the value the activation is
            // tied to.
            var pid = new TextBox { Text = Licensing.ProductId, ReadOnly = true, Location = new Point(24, 44),
                Width = 380, Font = new Font("Consolas", 11f, FontStyle.Bold), TextAlign = HorizontalAlignment.Center };

            var lbl2 = new Label { Text = "Activation Key (16 अक्षर, payment के बाद मिली):",
                AutoSize = true, Location = new Point(24, 82) };
            _key.Location = new Point(24, 104); _key.Width = 380;
            _key.Font = new Font("Consolas", 12f, FontStyle.Bold);
            // Upper-casing as the user types matches the ToUpperInvariant step in DoActivate, so
            // what is shown is what is sent.
            _key.CharacterCasing = CharacterCasing.Upper;
            _key.TextAlign = HorizontalAlignment.Center;

            var btn = new Button { Text = "Activate Now", Location = new Point(24, 150), Size = new Size(380, 40),
                BackColor = Color.FromArgb(13, 27, 158), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 11f, FontStyle.Bold) };
            btn.Click += (s, e) => DoActivate();
            // Enter in the key box fires the same Click handler as the button.
            AcceptButton = btn;

            Controls.AddRange(new Control[] { lbl1, pid, lbl2, _key, btn });
        }

        void DoActivate()
        {
            // Dashes and spaces are removed so a key pasted in groups counts only its characters,
            // e.g. 'abcd-efgh-ijkl-mnop' becomes 'ABCDEFGHIJKLMNOP', length 16.
            string key = _key.Text.Replace("-", "").Replace(" ", "").Trim().ToUpperInvariant();
            // Only the length is checked locally, which keeps a malformed key off the network; the
            // key's content is judged by the server.
            if (key.Length != 16)
            {
                MessageBox.Show(this, "Key 16 अक्षरों की होनी चाहिए। कृपया दोबारा जाँचें।", "Invalid key",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Cursor = Cursors.WaitCursor;
            try
            {
                string msg; LicenseState lic;
                if (Api.Activate(key, Licensing.ProductId, out msg, out lic))
                {
                    // The signed licence file is written before closing, so it exists even if the
                    // caller ignores Result.
                    Licensing.SaveLocal(lic);
                    Result = lic;
                    MessageBox.Show(this, "Plan activate हो गया! 🎉\nPlan: " + lic.plan + "\nValid till: " + lic.expires,
                        "Activated", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // A false return carries the server's msg; a null msg falls back to the
                    // generic text.
                    MessageBox.Show(this, msg ?? "Activation failed.", "Activation failed",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Network and JSON errors from the request end up here. Api.Why turns them into a
                // readable cause.
                string why = Api.Why(ex);            // network issue ho to asli wajah dikhe
                // Logging has its own try so a logging failure cannot stop the error dialog.
                try { DialogRescue.Log("activate fail: " + ex); } catch { }
                MessageBox.Show(this,
                    "Activation नहीं हो पाई।\n\nकारण: " + why + "\n\nProduct ID: " + Licensing.ProductId,
                    "Activation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor = Cursors.Default; }
        }
    }
}
