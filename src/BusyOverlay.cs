using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // "कृपया प्रतीक्षा करें" — lambe kaam (Office shuru/band, download) se pehle turant dikhne wali
    // chhoti window, owner ke beech me. Dispose do baar bhi safe; kabhi throw nahi.
    internal sealed class BusyOverlay : IDisposable
    {
        Form _win;
        Form _owner;

        public static BusyOverlay Show(Form owner, string message)
        {
            BusyOverlay b = new BusyOverlay();
            try
            {
                b._owner = owner;
                Form f = new Form
                {
                    FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, TopMost = true,
                    StartPosition = FormStartPosition.Manual, BackColor = UI.Brand, Size = new Size(420, 96)
                };
                Label l = new Label
                {
                    Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White,
                    BackColor = UI.Brand, Text = "⏳  " + (message ?? "कृपया प्रतीक्षा करें…"),
                    Font = new Font("Nirmala UI", 12f, FontStyle.Bold)
                };
                f.Controls.Add(l);
                // owner chhota strip ya minimise ho to screen ke beech
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                if (owner != null && !owner.IsDisposed && owner.WindowState != FormWindowState.Minimized && owner.Width >= f.Width && owner.Height >= f.Height)
                    area = owner.Bounds;
                f.Location = new Point(area.Left + (area.Width - f.Width) / 2, area.Top + (area.Height - f.Height) / 2);
                b._win = f;
                if (owner != null && !owner.IsDisposed && owner.IsHandleCreated) f.Show(owner); else f.Show();
                f.Refresh();
            }
            catch { }
            return b;
        }

        public void Dispose()
        {
            Form f = _win;
            _win = null;
            if (f == null) return;
            try { f.Close(); f.Dispose(); } catch { }
            try { if (_owner != null && !_owner.IsDisposed) _owner.Activate(); } catch { }
        }
    }
}
