using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Header me chuni hui exam: rangeen logo tile, naam aur "▾ बदलें"; click par picker khulta hai.
    internal class ExamButton : Control
    {
        ExamInfo _exam;
        bool _hover;
        static readonly Font FName = new Font("Segoe UI", 10.5f, FontStyle.Bold);
        static readonly Font FSmall = new Font("Segoe UI", 8.5f);
        static readonly Font FLogo = new Font("Segoe UI", 9f, FontStyle.Bold);
        const int Tile = 34, Pad = 6, MaxName = 150;
        const string Change = "▾ बदलें";

        public ExamButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            TabStop = false;
            Height = Tile + 2 * Pad;
            Fit();
        }

        public ExamInfo Exam
        {
            get { return _exam; }
            set { _exam = value; Fit(); Invalidate(); }
        }

        string NameText { get { return _exam != null ? (_exam.name ?? "") : "Exam चुनें"; } }

        // Naam ke hisaab se chaudai (naam MaxName px tak, phir "…").
        void Fit()
        {
            int name = Math.Min(MaxName, TextRenderer.MeasureText(NameText, FName, Size.Empty, TextFormatFlags.NoPrefix).Width);
            int change = TextRenderer.MeasureText(Change, FSmall, Size.Empty, TextFormatFlags.NoPrefix).Width;
            Width = Pad + Tile + 10 + Math.Max(name, change) + 14;
        }

        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath p = UI.Round(new Rectangle(0, 0, Width - 1, Height - 1), 12))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(_hover ? 56 : 30, 255, 255, 255)))
                g.FillPath(b, p);
            Rectangle tile = new Rectangle(Pad, Pad, Tile, Tile);
            Color acc = _exam != null ? _exam.Accent : UI.Brand;
            using (GraphicsPath tp = UI.Round(tile, 9))
            using (SolidBrush b = new SolidBrush(acc))
                g.FillPath(b, tp);
            string logo = _exam != null ? _exam.Logo : "?";
            TextRenderer.DrawText(g, logo, UI.FitFont(logo, FLogo, Tile - 4, 5.5f), tile, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            int x = tile.Right + 10, w = Width - x - 8;
            TextRenderer.DrawText(g, NameText, FName, new Rectangle(x, Pad - 1, w, 20), Color.White,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            TextRenderer.DrawText(g, Change, FSmall, new Rectangle(x, Pad + 19, w, 16), Color.FromArgb(220, 227, 255),
                TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        }
    }
}
