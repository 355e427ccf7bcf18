/*
 * Draws a wrapping list of words, each with an optional background colour, inside a single
 * scrollable panel. SetWords copies the lists and marks the layout dirty; Relayout measures every
 * word once to build its rectangle and the scroll height, and runs again after a resize or font
 * change. OnPaint draws only words whose rectangles lie near the visible area, shifted by the
 * scroll offset. The mouse wheel scrolls in fixed steps of three lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer {
    // Left typing word box ke liye ek hi drawing panel — thousands of words ko
    // sirf VISIBLE ones ke saath FAST draw karta hai.
    internal sealed class WordListView : Panel {
        private const TextFormatFlags Flags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
        /// <summary>
        /// _words and _backs are parallel by index; _rects holds one layout rectangle per word once
        /// Relayout succeeds.
        /// </summary>
        private string[] _words = new string[0];
        private Color[] _backs = new Color[0];
        private Rectangle[] _rects = new Rectangle[0];
        private bool _dirty = true;
        private int _lineHeight = 0;
        private int _spaceW = 0;

        public WordListView() {
            // User painting with double buffering lets all words draw in one pass without flicker;
            // ResizeRedraw repaints the whole panel when its size changes.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                   | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.FromArgb(250, 251, 253);
            ForeColor = Color.Black;
            AutoScroll = true;
            TabStop = false;
            Padding = new Padding(8, 6, 8, 6);
        }

        /// <summary>
        /// Null lists become empty arrays; copying means later changes to the caller's lists do not
        /// affect drawing.
        /// </summary>
        public void SetWords(List<string> words, List<Color> backs) {
            _words = words != null ? words.ToArray() : new string[0];
            _backs = backs != null ? backs.ToArray() : new Color[0];
            _dirty = true;
            Relayout();
            Invalidate();
        }

        /// <summary>
        /// Hides the base property so a font change through this type also redoes the layout.
        /// </summary>
        public new Font Font {
            get { return base.Font; }
            set { base.Font = value; _dirty = true; Relayout(); Invalidate(); }
        }

        // width badalte hi shabdon ka layout dobara (wrap)
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            _dirty = true;
            Relayout();
        }

        /// <summary>
        /// Nothing happens unless the layout is dirty and there are words; an early return leaves
        /// _dirty set, so OnPaint retries later.
        /// </summary>
        private void Relayout() {
            if (!_dirty || _words.Length == 0) return;
            // A very narrow panel usually has not been sized yet; laying out now would wrap almost
            // every word.
            if (ClientSize.Width < 60) return;     // abhi taya nahi — baad me dobara
            try {
                Size inf = new Size(int.MaxValue, int.MaxValue);
                // The sample mixes tall, descending and Devanagari glyphs so one line height fits
                // all words, plus 5 pixels of spacing.
                _lineHeight = TextRenderer.MeasureText("Aygह", base.Font, inf, Flags).Height + 5;
                // Space width is the difference between "a a" and "aa", at least 3 pixels.
                _spaceW = Math.Max(3, TextRenderer.MeasureText("a a", base.Font, inf, Flags).Width - TextRenderer.MeasureText("aa", base.Font, inf, Flags).Width);
                int maxW = ClientSize.Width - Padding.Horizontal - 20;   // scrollbar ke liye gunjaish
                int x = Padding.Left, y = Padding.Top;
                Rectangle[] rr = new Rectangle[_words.Length];
                for (int i = 0; i < _words.Length; i++) {
                    Size ms = TextRenderer.MeasureText(_words[i] ?? "", base.Font, inf, Flags);
                    int w = ms.Width;
                    // A word wraps only when it is not already first on its line, so a word wider
                    // than maxW still gets its own line; for a 300 px panel, maxW is 300 - 16 - 20
                    // = 264.
                    if (x > Padding.Left && x + w > maxW) { x = Padding.Left; y += _lineHeight; }
                    rr[i] = new Rectangle(x, y, w, _lineHeight);
                    x += w + _spaceW;
                }
                _rects = rr; _dirty = false;
                // Zero width means no horizontal scrolling; the height covers the last line plus
                // the bottom padding.
                AutoScrollMinSize = new Size(0, y + _lineHeight + Padding.Bottom);
            } catch { }  // ग्राफिक्स प्रपत्ति विफल
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if (_words.Length == 0) return;
            Relayout();
            // Rectangles are stale or missing when the last Relayout could not run, so drawing is
            // skipped instead of indexing past the array.
            if (_rects.Length != _words.Length) return;
            Graphics g = e.Graphics;
            // AutoScrollPosition.Y is zero or negative; scrolled down 200 px, off is -200 and the
            // visible band is 200-lh to 200+height+lh in layout coordinates.
            int off = AutoScrollPosition.Y;
            int topB = -off - _lineHeight, botB = -off + ClientSize.Height + _lineHeight;
            for (int i = 0; i < _words.Length; i++) {
                Rectangle r = _rects[i];
                if (r.Bottom < topB || r.Top > botB) continue;   // screen ke bahar — slow nahi karo
                Rectangle dr = new Rectangle(r.X, r.Y + off, r.Width, r.Height);
                // Color.Empty means no highlight; words beyond the end of _backs get none either.
                Color bg = i < _backs.Length ? _backs[i] : Color.Empty;
                if (bg != Color.Empty) {
                    using (SolidBrush sb = new SolidBrush(bg)) g.FillRectangle(sb, dr.X - 2, dr.Y, dr.Width + 4, dr.Height);
                }
                TextRenderer.DrawText(g, _words[i] ?? "", base.Font, dr.Location, ForeColor, Flags);
            }
        }

        // wheel — consistent step
        protected override void OnMouseWheel(MouseEventArgs e) {
            try {
                // Example: line height 24 at scroll 100 with a wheel-up delta gives 100 - 72 = 28;
                // the result is clamped at 0 at the top.
                int step = _lineHeight > 0 ? _lineHeight * 3 : 60;
                int newv = -AutoScrollPosition.Y - Math.Sign(e.Delta) * step;
                AutoScrollPosition = new Point(0, Math.Max(0, newv));
            } catch { base.OnMouseWheel(e); }
        }
    }
}
