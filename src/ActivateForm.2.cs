/*
 * A fixed-size dialog collects an activation key, normalizes it and sends it with this machine's
 * product ID to the server through Api.Activate. On success the returned license is written to the
 * signed local cache by Licensing.SaveLocal and kept in Result, and the dialog closes with
 * DialogResult.OK. A refusal from the server or a thrown exception shows a message and leaves the
 * dialog open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    internal sealed class ActivateForm : Form
    {
        readonly TextBox _key = new TextBox();
        /// <summary>
        /// Stays null unless activation succeeds, so a caller should read it only after an OK
        /// dialog result.
        /// </summary>
        public LicenseState Result;

        public ActivateForm()
        {
            Text = "Activate — ObdeLor Efficiency Software";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(430, 210);
            BackColor = Color.White;
            Font = new Font("Segoe UI", 10f);

            var lblPid = new Label { Text = "Product ID (यह PC):", AutoSize = true, Location = new Point(24, 22) };
            var txtPid = new TextBox
            {
                Text = Licensing.ProductId, ReadOnly = true, Location = new Point(24, 44), Width = 380,
                Font = new Font("Consolas", 11f, FontStyle.Bold), TextAlign = HorizontalAlignment.Center
            };
            var lblKey = new Label { Text = "Activation Key (16 अक्षर, payment के बाद मिली):", AutoSize = true, Location = new Point(24, 82) };
            _key.Location = new Point(24, 104);
            _key.Width = 380;
            _key.Font = new Font("Consolas", 12f, FontStyle.Bold);
            // Upper-casing here only changes what the user sees; DoActivate upper-cases the text
            // again with the invariant culture before sending it.
            _key.CharacterCasing = CharacterCasing.Upper;
            _key.TextAlign = HorizontalAlignment.Center;
            var btn = new Button
            {
                Text = "Activate Now", Location = new Point(24, 150), Size = new Size(380, 40),
                BackColor = Color.FromArgb(13, 27, 158), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 11f, FontStyle.Bold)
            };
            btn.Click += (s, e) => DoActivate();
            // Pressing Enter in the key box runs the same DoActivate path as clicking the button.
            AcceptButton = btn;

            Controls.AddRange(new Control[] { lblPid, txtPid, lblKey, _key, btn });
        }

        void DoActivate()
        {
            // Dashes and spaces are removed, so "ABCD-EFGH IJKL MNOP" becomes the 16-character
            // "ABCDEFGHIJKLMNOP". Only the length is checked here, and the server decides whether
            // the key is real.
            string k = _key.Text.Replace("-", "").Replace(" ", "").Trim().ToUpperInvariant();
            if (k.Length != 16) { MessageBox.Show(this, "Key 16 अक्षरों की होनी चाहिए। कृपया दोबारा जाँचें।", "Invalid key", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            Cursor = Cursors.WaitCursor;
            try
            {
                string msg;
                LicenseState lic;
                if (Api.Activate(k, Licensing.ProductId, out msg, out lic))
                {
                    // SaveLocal catches its own errors, so a failed disk write does not block
                    // activation. It also resyncs the clock stamp and clears any expired mark for
                    // this key.
                    Licensing.SaveLocal(lic);
                    Result = lic;
                    MessageBox.Show(this, "Plan activate हो गया! 🎉\nPlan: " + lic.plan + "\nValid till: " + lic.expires,
                        "Activated", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The OK result tells the modal caller that Result now holds the new license.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                    MessageBox.Show(this, msg ?? "Activation failed.", "Activation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                // Errors from Post or from reading the JSON reply land here, and Api.Why turns
                // them into a readable cause. Logging is wrapped so that a logging failure cannot
                // replace this message, and the product ID is shown so the user can quote it.
                string why = Api.Why(ex);
                try { DialogRescue.Log("activate fail: " + ex); } catch { }
                MessageBox.Show(this, "Activation नहीं हो पाई।\n\nकारण: " + why + "\n\nProduct ID: " + Licensing.ProductId, "Activation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor = Cursors.Default; }
        }
    }
}
