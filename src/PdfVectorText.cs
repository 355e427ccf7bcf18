using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// PdfReport ki vector text layer: har text run ko glyph outlines (GraphicsPath.AddString) me
    /// badalta hai aur PDF path operators likhta hai. Jo run sahi shape nahi ho sakta (Devanagari
    /// jaisi complex script), uske liye Outline null deta hai aur PdfReport use image me rakhta hai.
    /// </summary>
    internal sealed class PdfVectorText : IDisposable
    {
        /// <summary>Ek run ke outlines, layout px me; origin = run ka top-left.</summary>
        public sealed class Shape
        {
            public float Advance;
            public PointF[] Points;
            public byte[] Types;
        }

        private static readonly object _lock = new object();
        private static bool? _available;

        /// <summary>Is machine par GraphicsPath.AddString outlines deta hai ya nahi (ek baar jaancha jata hai).</summary>
        public static bool Available
        {
            get
            {
                lock (_lock)
                {
                    if (_available == null)
                    {
                        bool ok = false;
                        try
                        {
                            using (GraphicsPath p = new GraphicsPath())
                            {
                                p.AddString("Ag", FontFamily.GenericSansSerif, 0, 20f, PointF.Empty, StringFormat.GenericTypographic);
                                ok = p.PointCount > 0;
                            }
                        }
                        catch { ok = false; }
                        _available = ok;
                    }
                    return _available.Value;
                }
            }
        }

        private Bitmap _mBmp;
        private Graphics _mG;
        private readonly StringFormat _fmt;

        public PdfVectorText()
        {
            _fmt = (StringFormat)StringFormat.GenericTypographic.Clone();
            _fmt.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
        }

        // Complex script (Devanagari, Bengali ... Sinhala) aur anjaan symbols (✔ ✘ जैसे) GDI+ ke
        // AddString se sahi nahi bante — font fallback aur shaping nahi hoti. Aise run image me rahen.
        private static bool Plain(string text)
        {
            foreach (char c in text)
                if (c >= 0x250 && !(c >= 0x2000 && c <= 0x206F)) return false;
            return true;
        }

        /// <summary>Text ke outlines; font GraphicsUnit.Pixel me. Jo run shape na ho sake uske liye null.</summary>
        public Shape Outline(string text, Font font)
        {
            if (text == null || font == null || !Plain(text)) return null;
            if (_mG == null)
            {
                _mBmp = new Bitmap(8, 8);
                _mG = Graphics.FromImage(_mBmp);
                _mG.PageUnit = GraphicsUnit.Pixel;
            }
            float size = font.Unit == GraphicsUnit.Pixel ? font.Size : font.SizeInPoints * _mG.DpiY / 72f;
            using (GraphicsPath p = new GraphicsPath())
            {
                p.AddString(text, font.FontFamily, (int)font.Style, size, PointF.Empty, _fmt);
                // Khaali path sirf tab theek hai jab text me kuch dikhne wala tha hi nahi.
                if (p.PointCount == 0 && text.Trim().Length > 0) return null;
                Shape s = new Shape
                {
                    Points = p.PointCount > 0 ? p.PathPoints : new PointF[0],
                    Types = p.PointCount > 0 ? p.PathTypes : new byte[0]
                };
                if (font.Unit == GraphicsUnit.Pixel) s.Advance = _mG.MeasureString(text, font, PointF.Empty, _fmt).Width;
                else using (Font f = new Font(font.FontFamily, size, font.Style, GraphicsUnit.Pixel))
                    s.Advance = _mG.MeasureString(text, f, PointF.Empty, _fmt).Width;
                return s;
            }
        }

        /// <summary>
        /// Shape ko page content me likhta hai: point = ((x + px*stretch)*sx, pageH − (y + py)*sy),
        /// fir "r g b rg", m/l/c/h aur f*.
        /// </summary>
        public static void Emit(StringBuilder sb, Shape s, int x, int y, float stretch,
                                double sx, double sy, double pageH, Color color)
        {
            if (s == null || s.Points == null || s.Points.Length == 0) return;
            sb.Append(N(color.R / 255.0)).Append(' ').Append(N(color.G / 255.0)).Append(' ')
              .Append(N(color.B / 255.0)).Append(" rg\n");
            PointF[] pts = s.Points;
            for (int i = 0; i < pts.Length; i++)
            {
                int t = s.Types[i] & 0x07;
                if (t == 3 && i + 2 < pts.Length)
                {
                    // Bezier: teen point ek saath (do control, ek end).
                    for (int k = 0; k < 3; k++) P(sb, pts[i + k], x, y, stretch, sx, sy, pageH);
                    sb.Append("c\n");
                    i += 2;
                }
                else
                {
                    P(sb, pts[i], x, y, stretch, sx, sy, pageH);
                    sb.Append(t == 0 ? "m\n" : "l\n");
                }
                if ((s.Types[i] & 0x80) != 0) sb.Append("h\n");
            }
            sb.Append("f*\n");
        }

        private static void P(StringBuilder sb, PointF p, int x, int y, float stretch, double sx, double sy, double pageH)
        {
            sb.Append(N((x + p.X * stretch) * sx)).Append(' ').Append(N(pageH - (y + p.Y) * sy)).Append(' ');
        }

        private static string N(double v)
        {
            return v.ToString("0.###", CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            try { if (_mG != null) _mG.Dispose(); } catch { }
            try { if (_mBmp != null) _mBmp.Dispose(); } catch { }
            try { _fmt.Dispose(); } catch { }
            _mG = null; _mBmp = null;
        }
    }
}
