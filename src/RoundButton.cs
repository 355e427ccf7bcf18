/*
 * A pill-shaped button drawn entirely in OnPaint, either filled or outlined. Each setter repaints,
 * and the mouse overrides keep hover and pressed flags that OnPaint turns into a darker fill or a
 * tinted outline. FitText widens the button to its text.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Gol kinaron wala button: Solid = Fill se bhara, warna sirf border (peeche ka rang dikhe).
    // Hover aur dabane par halka badlaav; disabled par grey.
    internal class RoundButton : Control
    {
        bool _solid;
        Color _fill = UI.Brand, _text = Color.White, _border = UI.Brand;
        /// <summary>
        /// Cleared on mouse leave, and _down on mouse up. They drive only the painting.
        /// </summary>
        bool _hover, _down;

        public RoundButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            // Allowed by SupportsTransparentBackColor, so an outline button shows its parent
            // through it.
            BackColor = Color.Transparent;
            Font = new Font("Segoe UI", 10f, FontStyle.Bold);
            Cursor = Cursors.Hand;
            TabStop = false;
            Size = new Size(120, 40);
        }

        public bool Solid { get { return _solid; } set { _solid = value; Invalidate(); } }
        public Color Fill { get { return _fill; } set { _fill = value; Invalidate(); } }
        public Color TextClr { get { return _text; } set { _text = value; Invalidate(); } }
        public Color BorderClr { get { return _border; } set { _border = value; Invalidate(); } }

        /// <summary>Chaudai = text + ~36 px (kam se kam min); height wahi rehti hai.</summary>
        public void FitText(int min)
        {
            // Example: text 80 px wide gives 116, which FitText(120) raises to 120.
            int w = TextRenderer.MeasureText(Text ?? "", Font, Size.Empty, TextFormatFlags.NoPrefix).Width + 36;
            Width = Math.Max(min, w);
        }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }
        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Clearing _down here means a press dragged off the button no longer shows as pressed.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { _hover = _down = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { if (e.Button == MouseButtons.Left) { _down = true; Invalidate(); } base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { _down = false; Invalidate(); base.OnMouseUp(e); }

        static Color Shade(Color c, double f)
        {
            // Scales R, G and B by f and keeps the alpha. With f = 0.82, a channel of 200 becomes
            // 164.
            return Color.FromArgb(c.A, (int)(c.R * f), (int)(c.G * f), (int)(c.B * f));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The 1 px inset keeps the 1.5 px pen from being clipped at the edges.
            Rectangle r = new Rectangle(1, 1, Width - 3, Height - 3);
            Color fill = _fill, text = _text, border = _border;
            // Disabled buttons use fixed greys, with the border matching the fill.
            if (!Enabled) { fill = Color.FromArgb(205, 208, 218); text = Color.FromArgb(120, 126, 146); border = fill; }
            // A radius of half the height gives fully round ends.
            using (GraphicsPath p = UI.Round(r, r.Height / 2))
            {
                // A disabled button is always filled, even in outline mode. An enabled one is
                // darkened to 0.82 when pressed or 0.92 when hovered.
                if (_solid || !Enabled)
                    using (SolidBrush b = new SolidBrush(Enabled && (_down || _hover) ? Shade(fill, _down ? 0.82 : 0.92) : fill)) g.FillPath(b, p);
                else if (_hover || _down)
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(_down ? 60 : 32, border))) g.FillPath(b, p);
                using (Pen pen = new Pen(border, 1.5f)) g.DrawPath(pen, p);
            }
            TextRenderer.DrawText(g, Text ?? "", Font, ClientRectangle, text,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        }
    }
}
