/*
 * Holds shared colours, brushes and pens for drawing, builds rounded-rectangle paths, and shrinks
 * a font until a text fits a width. FitFont lowers the size in half-point steps while TextRenderer
 * measures the text wider than the limit. Each smaller font comes from Get, which caches it by
 * family, style, size and unit, so repeated calls reuse one Font under a lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Launcher, picker aur progress screens ka shared palette. Brushes/pens shared hain —
    // callers inhe dispose nahi karte.
    internal static class UI
    {
        public static readonly Color Bg = Color.FromArgb(245, 246, 250);
        public static readonly Color Ink = Color.FromArgb(26, 32, 54);
        public static readonly Color Muted = Color.FromArgb(104, 112, 140);
        public static readonly Color Line = Color.FromArgb(226, 231, 240);
        public static readonly Color Brand = Color.FromArgb(67, 56, 202);     // PdfReport jaisa
        public static readonly Color Brand2 = Color.FromArgb(147, 51, 234);
        public static readonly Color Green = Color.FromArgb(22, 150, 70);
        public static readonly Color Orange = Color.FromArgb(245, 124, 0);

        public static readonly Brush BrWhite = new SolidBrush(Color.White);
        public static readonly Brush BrHover = new SolidBrush(Color.FromArgb(248, 249, 255));
        public static readonly Brush BrSerial = new SolidBrush(Color.FromArgb(238, 240, 248));
        public static readonly Pen PenLine = new Pen(Line, 1f);
        public static readonly Pen PenBrand2 = new Pen(Brand2, 1.5f);

        /// <summary>Rounded-rectangle path; caller dispose kare. Radius chhote rect me clamp hota hai.</summary>
        public static GraphicsPath Round(Rectangle r, int radius)
        {
            GraphicsPath p = new GraphicsPath();
            // The diameter is capped by the shorter side: radius 10 on a 30×12 rect gives d = 12,
            // so opposite corner arcs meet but never overlap.
            int d = Math.Min(radius * 2, Math.Min(r.Width, r.Height));
            // A zero or negative radius, or an empty rect, gives a plain rectangle.
            if (d <= 0) { p.AddRectangle(r); return p; }
            // Arcs run clockwise from the top-left corner, and CloseFigure joins them with
            // straight edges.
            p.AddArc(r.X, r.Y, d, d, 180f, 90f);
            p.AddArc(r.Right - d, r.Y, d, d, 270f, 90f);
            p.AddArc(r.Right - d, r.Bottom - d, d, d, 0f, 90f);
            p.AddArc(r.X, r.Bottom - d, d, d, 90f, 90f);
            p.CloseFigure();
            return p;
        }

        // Chhote kiye gaye fonts cache me rehte hain (callers dispose nahi karte).
        static readonly Dictionary<string, Font> _fit = new Dictionary<string, Font>();

        /// <summary>Text maxWidth me na aaye to font ko minSize tak chhota karta hai.</summary>
        public static Font FitFont(string text, Font font, int maxWidth, float minSize)
        {
            if (string.IsNullOrEmpty(text) || font == null) return font;
            float size = font.Size;
            TextFormatFlags fl = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
            // With size 12 and minSize 9, a text that fits at 10.5 tries 11.5, 11 and 10.5, then
            // stops. At minSize the loop ends even if the text is still too wide.
            while (size > minSize && TextRenderer.MeasureText(text, Get(font, size), Size.Empty, fl).Width > maxWidth)
                size = Math.Max(minSize, size - 0.5f);
            return Get(font, size);
        }

        static Font Get(Font font, float size)
        {
            // The unchanged size hands back the caller's own font, which is never cached.
            if (size == font.Size) return font;
            string k = font.FontFamily.Name + "|" + (int)font.Style + "|" + size + "|" + (int)font.Unit;
            lock (_fit)
            {
                Font f;
                if (!_fit.TryGetValue(k, out f)) { f = new Font(font.FontFamily, size, font.Style, font.Unit); _fit[k] = f; }
                return f;
            }
        }
    }
}
