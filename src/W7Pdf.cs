/*
 * Exports a printable result as a PDF without an extra library. Export asks for a save path, then
 * Render calls the same PrintPageEventHandler used for printing, once per page, drawing each page
 * onto a white bitmap. Rgb turns each bitmap into a zlib-wrapped stream of RGB rows, and Write
 * places those streams as full-page images in a PDF 1.4 file with a cross-reference table. Errors
 * from rendering or writing go to DialogRescue.Log and a message box instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// बिना किसी extra DLL के PDF: वही प्रिंट वाला code हर पन्ने को bitmap पर बनाता है,
    /// और हर पन्ना एक image बनकर PDF में जाता है।
    /// </summary>
    internal static class W7Pdf
    {
        public static bool On = true;

        private const int PageW = 827, PageH = 1169;   // A4, 1/100 इंच
        /// <summary>
        /// Handlers draw in hundredths of an inch, and doubling gives 1654 x 2338 pixel bitmaps.
        /// Write declares the same size as the image Width and Height, so both must stay in step.
        /// </summary>
        private const int Mul = 2;                   // दोगुना resolution

        public static void Export(IWin32Window owner, string title, PrintPageEventHandler painter)
        {
            // Safe replaces characters that are invalid in file names. The timestamp only goes
            // down to the minute, so two exports in the same minute propose the same name.
            string name = "ObdeLor-Result-" + Safe(title) + "-" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".pdf";

            string path;
            using (var sfd = new SaveFileDialog())
            {
                sfd.Title = "Result को PDF में सेव करें";
                sfd.Filter = "PDF file (*.pdf)|*.pdf";
                sfd.FileName = name;
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sfd.OverwritePrompt = true;
                sfd.AddExtension = true;
                // If the dialog is cancelled, the method returns without rendering anything.
                if (sfd.ShowDialog(owner) != DialogResult.OK) return;
                path = sfd.FileName;
            }

            try
            {
                List<byte[]> pages = Render(painter);
                Write(path, pages, "ObdeLor Result — " + title);

                if (MessageBox.Show(owner,
                        "PDF तैयार है:\n" + path + "\n\nअभी खोलकर देखें?",
                        "PDF सेव हो गया", MessageBoxButtons.YesNo, MessageBoxIcon.Information)
                    == DialogResult.Yes)
                {
                    // If opening the file fails, the error is caught and the saved path is shown
                    // instead.
                    try { Process.Start(path); }
                    catch
                    {
                        MessageBox.Show(owner,
                            "इस कंप्यूटर पर PDF खोलने वाला software नहीं मिला।\n" +
                            "फ़ाइल यहाँ सेव है:\n" + path,
                            "PDF", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // असली error log में जाए।
                try { DialogRescue.Log("w7 pdf fail: " + ex); } catch { }

                MessageBox.Show(owner,
                    "PDF नहीं बन पाई।\n\n" + ex.Message +
                    "\n\n(अगर फाइल पहले से खुली हो तो उसे बंद करके दोबारा कोशिश करें।)",
                    "Export failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>प्रिंट इवेंट हैंडलर जितने पन्ने निकाले उतने ही हों।</summary>
        internal static List<byte[]> Render(PrintPageEventHandler painter)
        {
            var pages = new List<byte[]>();
            // The margins are 50 left and right, 55 top and 60 bottom, which gives a 727 x 1054
            // area for the handler's MarginBounds.
            var printArea = new Rectangle(50, 55, PageW - 100, PageH - 115);
            var pageBounds = new Rectangle(0, 0, PageW, PageH);

            // The guard stops at 300 pages, so a handler that never clears HasMorePages cannot
            // loop forever.
            for (int guard = 0; guard < 300; guard++)
            {
                using (var bmp = new Bitmap(PageW * Mul, PageH * Mul, PixelFormat.Format24bppRgb))
                {
                    bmp.SetResolution(100, 100);

                    bool more;
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        // With Pixel units and a scale of Mul, each handler unit covers two bitmap
                        // pixels.
                        g.PageUnit = GraphicsUnit.Pixel;
                        g.ScaleTransform(Mul, Mul);
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                        // Sender and PageSettings are null, so the handler must draw only from
                        // Graphics, MarginBounds and PageBounds.
                        var e = new PrintPageEventArgs(g, printArea, pageBounds, null);
                        painter(null, e);
                        more = e.HasMorePages && !e.Cancel;
                    }

                    // Each page is added before the loop checks whether to continue. The result
                    // therefore always has at least one page, including the one drawn when Cancel
                    // was set.
                    pages.Add(Rgb(bmp));
                    if (!more) break;
                }
            }
            return pages;
        }

        /// <summary>
        /// Builds a zlib stream by hand: a two-byte header, raw deflate data from DeflateStream,
        /// and an Adler-32 trailer. PDF FlateDecode expects the zlib format, but DeflateStream
        /// writes only raw deflate.
        /// </summary>
        private static byte[] Rgb(Bitmap bmp)
        {
            int w = bmp.Width, h = bmp.Height;
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                // The stride can exceed w*3 because of row padding. For example, with w = 1654 the
                // pixel data is 4962 bytes and the stride is 4964; only the pixel bytes are kept.
                int stride = bd.Stride;
                var row = new byte[stride];
                var rgb = new byte[w * 3];

                using (var ms = new MemoryStream())
                {
                    ms.WriteByte(0x78);
                    ms.WriteByte(0x9C);
                    uint a = 1, b = 0;
                    // leaveOpen keeps ms usable after ds is disposed. Disposing ds flushes the
                    // final deflate block, which has to happen before the trailer is appended.
                    using (var ds = new DeflateStream(ms, CompressionMode.Compress, true))
                    {
                        for (int y = 0; y < h; y++)
                        {
                            System.Runtime.InteropServices.Marshal.Copy(
                                new IntPtr(bd.Scan0.ToInt64() + (long)y * stride), row, 0, stride);

                            int s = 0, d = 0;
                            for (int x = 0; x < w; x++)
                            {
                                // 24bpp GDI+ rows store pixels as blue, green, red, so the bytes
                                // are reversed into RGB order.
                                rgb[d] = row[s + 2];
                                rgb[d + 1] = row[s + 1];
                                rgb[d + 2] = row[s + 0];
                                s += 3;
                                d += 3;
                            }
                            // The Adler-32 sums run over the uncompressed bytes, reduced modulo
                            // 65521 after every byte.
                            for (int i = 0; i < rgb.Length; i++)
                            {
                                a = (a + rgb[i]) % 65521;
                                b = (b + a) % 65521;
                            }
                            ds.Write(rgb, 0, rgb.Length);
                        }
                    }
                    // The checksum is written big-endian, as zlib requires.
                    uint adler = (b << 16) | a;
                    ms.WriteByte((byte)(adler >> 24));
                    ms.WriteByte((byte)(adler >> 16));
                    ms.WriteByte((byte)(adler >> 8));
                    ms.WriteByte((byte)adler);
                    return ms.ToArray();
                }
            }
            finally { bmp.UnlockBits(bd); }
        }

        /// <summary>
        /// Object numbers are fixed: 1 is the catalog, 2 is the page tree, and 3 is the info
        /// dictionary. Each page then uses three objects: the page, its content and its image. For
        /// i = 1 these are 7, 8 and 9.
        /// </summary>
        internal static void Write(string path, List<byte[]> pages, string title)
        {
            var ic = CultureInfo.InvariantCulture;
            int iw = PageW * Mul, ih = PageH * Mul;

            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                var offs = new List<long>();
                Action<string> w = s =>
                {
                    var bytes = Encoding.ASCII.GetBytes(s);
                    fs.Write(bytes, 0, bytes.Length);
                };
                // Offsets are recorded in the order objects are written. The xref table lists them
                // in that order, so objects must be written in ascending number.
                Action mark = () => offs.Add(fs.Position);

                w("%PDF-1.4\n");
                // The comment line of high bytes marks the file as containing binary data.
                fs.Write(new byte[] { 0x25, 0xE2, 0xE3, 0xCF, 0xD3, 0x0A }, 0, 6);

                int n = pages.Count;

                mark();
                w("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");

                mark();
                var kids = new StringBuilder();
                for (int i = 0; i < n; i++) kids.Append((4 + i * 3) + " 0 R ");
                w("2 0 obj\n<< /Type /Pages /Count " + n + " /Kids [" + kids + "] >>\nendobj\n");

                mark();
                w("3 0 obj\n<< /Title (" + PdfStr(title) + ") /Producer (ObdeLor) " +
                  "/CreationDate (D:" + DateTime.Now.ToString("yyyyMMddHHmmss") + ") >>\nendobj\n");

                for (int i = 0; i < n; i++)
                {
                    int pageNo = 4 + i * 3, contNo = pageNo + 1, imgNo = pageNo + 2;

                    mark();
                    // 595.28 x 841.89 points is A4, matching the bitmap's aspect ratio.
                    w(pageNo + " 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] " +
                      "/Resources << /XObject << /Im0 " + imgNo + " 0 R >> >> /Contents " + contNo + " 0 R >>\nendobj\n");

                    // The cm operator scales the image's unit square to the whole page, and /Im0
                    // is then painted across it.
                    string content = "q 595.28 0 0 841.89 0 0 cm /Im0 Do Q\n";
                    mark();
                    // Length equals the string's character count only because the content is pure
                    // ASCII.
                    w(contNo + " 0 obj\n<< /Length " + content.Length + " >>\nstream\n" + content + "endstream\nendobj\n");

                    mark();
                    w(imgNo + " 0 obj\n<< /Type /XObject /Subtype /Image /Width " + iw + " /Height " + ih +
                      " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode /Length " +
                      pages[i].Length.ToString(ic) + " >>\nstream\n");
                    fs.Write(pages[i], 0, pages[i].Length);
                    // The newline after the binary data keeps endstream on its own line. /Length
                    // counts only pages[i].Length bytes.
                    w("\nendstream\nendobj\n");
                }

                long xrefAt = fs.Position;
                // The count includes object 0, the free-list head written next.
                int total = offs.Count + 1;
                w("xref\n0 " + total + "\n");
                w("0000000000 65535 f \n");
                foreach (long o in offs)
                    w(o.ToString("0000000000", ic) + " 00000 n \n");

                // startxref gives the byte offset where the xref keyword begins.
                w("trailer\n<< /Size " + total + " /Root 1 0 R /Info 3 0 R >>\nstartxref\n" +
                  xrefAt.ToString(ic) + "\n%%EOF\n");
            }
        }

        private static string PdfStr(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s ?? "")
            {
                // Any character outside printable ASCII, including Devanagari, becomes a space.
                if (c > '~' || c < ' ') { sb.Append(' '); continue; }
                // Parentheses and backslash are escaped so they cannot end the PDF literal string
                // early.
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\');
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static string Safe(string s)
        {
            // A null or empty title becomes "Test".
            if (string.IsNullOrEmpty(s)) return "Test";
            var bad = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder();
            foreach (char c in s) sb.Append(Array.IndexOf(bad, c) >= 0 ? '-' : c);
            string r = sb.ToString().Trim();
            // Cutting to 40 characters can leave a trailing space, so the result is trimmed again.
            return r.Length > 40 ? r.Substring(0, 40).Trim() : r;
        }
    }
}
