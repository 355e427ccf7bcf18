using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Launcher ka upar wala band: brand gradient, background me paint hota hai taaki transparent
    // labels / chips / buttons ke peeche wahi dikhe.
    internal class HeaderPanel : Panel
    {
        public HeaderPanel()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0) return;
            using (LinearGradientBrush b = new LinearGradientBrush(ClientRectangle, UI.Brand, UI.Brand2, 0f))
                e.Graphics.FillRectangle(b, ClientRectangle);
        }
    }
}
