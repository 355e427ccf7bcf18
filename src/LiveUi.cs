using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Small shared helpers for the live-test mode's own forms: the UI font, text measuring
    /// and the header colours.
    /// </summary>
    internal static class LiveUi
    {
        /// <summary>The mode's name as shown to the candidate, e.g. in the stage's footer.</summary>
        public static string ModeName = "Live Test";

        /// <summary>The UI font family, able to draw the app's Hindi: Nirmala UI if installed,
        /// else Mangal, else Segoe UI. Looked up once.</summary>
        public static string Family
        {
            get
            {
                // The lookup runs once and its result, even the Segoe UI fallback after a failure,
                // is cached for the rest of the run.
                if (_family != null) return _family;
                string pick = "Segoe UI";
                try
                {
                    var installed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // The installed-font collection is disposed after reading; names are compared
                    // ignoring case.
                    using (var col = new InstalledFontCollection())
                        foreach (FontFamily fam in col.Families) installed.Add(fam.Name);
                    if (installed.Contains("Nirmala UI")) pick = "Nirmala UI";
                    else if (installed.Contains("Mangal")) pick = "Mangal";
                }
                catch { }
                _family = pick;
                return pick;
            }
        }
        private static string _family;

        /// <summary>A UI font at <paramref name="size"/>, on <see cref="Family"/>.</summary>
        public static Font F(float size, FontStyle style = FontStyle.Regular)
        {
            // If the picked family cannot make a font at this size or style, Segoe UI is used with
            // the same size and style.
            try { return new Font(Family, size, style); }
            catch { return new Font("Segoe UI", size, style); }
        }

        /// <summary>A font's one-line height as TextRenderer draws it, measured on a sample of
        /// Hindi and Latin text so matras are included.</summary>
        public static int LineH(Font f)
        {
            try
            {
                // The sample mixes Devanagari with a vowel sign, chandrabindu and Latin letters
                // with ascenders and a descender, so the measured height covers marks above and
                // below the line.
                Size sz = TextRenderer.MeasureText("अयग्ँ ठुकि Ayg", f,
                    new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPrefix);
                return sz.Height;
            }
            catch { return (int)Math.Ceiling(f.GetHeight() * 1.6); }  // never expected to hit
        }

        /// <summary>How tall a block of <paramref name="text"/> in <paramref name="f"/> must be
        /// to show every wrapped line of it in <paramref name="width"/>; never less than one
        /// line, and six lines if measuring fails.</summary>
        public static int TextH(string text, Font f, int width)
        {
            try
            {
                // Measuring at the same wrap width the label draws at gives its full wrapped
                // height; widths under 50 are raised to 50 so a collapsed body cannot make every
                // character wrap onto its own line.
                Size sz = TextRenderer.MeasureText(text ?? "", f, new Size(Math.Max(50, width), int.MaxValue),
                    TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);
                return Math.Max(sz.Height, LineH(f));
            }
            catch { return LineH(f) * 6; }
        }

        // Colours for the live-test header bars and titles, kept here so one edit retunes them.
        /// <summary>#4F92CE — header bars.</summary>
        public static readonly Color HeaderBlue = Color.FromArgb(79, 146, 206);
        /// <summary>#E2EFFB — the header's own line under its title (student · roll no).</summary>
        public static readonly Color HeaderSubText = Color.FromArgb(226, 239, 251);
        /// <summary>#468CC8 — prominent titles and the skip button.</summary>
        public static readonly Color TitleBlue = Color.FromArgb(70, 140, 200);
    }
}
