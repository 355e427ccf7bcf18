/*
 * Builds A4 PDF result reports, either for one efficiency test or for a combined live test. Each
 * page is laid out at 150 DPI, rasterised at twice that into a 24-bit bitmap, and written as a
 * Flate-compressed RGB image with its own content stream. Save and SaveLive each run a Renderer
 * twice: a dry pass with a total of zero only counts pages, and a second pass repeats the same
 * layout with the known total so every footer can show page N of M. Inside the Renderer, a
 * vertical cursor advances through headings, tables, boxes and question cards, and Ensure starts a
 * new page whenever the next block would pass the bottom limit. When PdfVectorText is available,
 * text lines are queued as runs and turned into outline paths when the page ends. WritePdf then
 * assembles the catalog, page tree, metadata and three objects per page, followed by the
 * cross-reference table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Result reports as A4 PDF pages: one report per efficiency test, or one combined report
    /// per live test (typing parts and Word / Excel parts). Pages are drawn into bitmaps and
    /// embedded as images; where vector text is available, the text is added as outlines.
    /// </summary>
    internal static class PdfReport
    {
        /// <summary>
        /// Shown in the header band and in the footer of every page, and written as the PDF
        /// Producer entry.
        /// </summary>
        public const string AppName = "ObdeLor Efficiency Software";
        /// <summary>
        /// Printed right-aligned in the header band and after the app name in the footer.
        /// </summary>
        public const string Website = "obdelor.in";

        // Pages are laid out at 150 DPI and rasterised at twice that.
        private const int Scale = 2;
        /// <summary>
        /// A4 is 210 × 297 mm, which at 150 DPI gives 1240 × 1754 px. The bitmaps are PW·Scale ×
        /// PH·Scale (2480 × 3508), and WritePdf declares that same size for every image, so the two
        /// must stay in step.
        /// </summary>
        private const int PW = 1240, PH = 1754;   // A4 portrait, px @150 DPI
        /// <summary>
        /// Left and right margin; the usable width is PW − 2·M = 1096 px.
        /// </summary>
        private const int M = 72;                 // page / table margin, px
        /// <summary>
        /// Height of the header area: an 86 px gradient band plus a subtitle strip, with a rule
        /// drawn at 118.
        /// </summary>
        private const int HeaderH = 120;
        /// <summary>
        /// The footer rule sits at PH − FooterH = 1694, and the content limit Bottom (1678) stays
        /// 16 px above it.
        /// </summary>
        private const int FooterH = 60;
        private const TextFormatFlags Wrap =
            TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl |
            TextFormatFlags.WordBreak;
        private const TextFormatFlags One =
            TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix |
            TextFormatFlags.SingleLine;

        /// <summary>
        /// Palette: Ink for body text, Muted for labels and footers, Line for rules, Ok and Bad for
        /// pass and fail, Brand and Brand2 for the header gradient and accents, and the Soft tints
        /// for box backgrounds.
        /// </summary>
        private static readonly Color Ink = Color.FromArgb(26, 32, 54);
        private static readonly Color Muted = Color.FromArgb(100, 108, 136);
        private static readonly Color Line = Color.FromArgb(222, 228, 238);
        private static readonly Color Ok = Color.FromArgb(22, 150, 70);
        private static readonly Color Bad = Color.FromArgb(210, 38, 38);
        private static readonly Color Brand = Color.FromArgb(67, 56, 202);
        private static readonly Color Brand2 = Color.FromArgb(147, 51, 234);
        private static readonly Color SoftBlue = Color.FromArgb(239, 246, 255);
        private static readonly Color SoftRed = Color.FromArgb(254, 244, 244);
        private static readonly Color SoftGreen = Color.FromArgb(242, 252, 245);

        /// <summary>
        /// Input for one efficiency-test report, or for one Word, Excel or PowerPoint part of a
        /// live report. The count of Results sets the number of questions, and Texts,
        /// Details.Outcomes and Details.Guides are read by the same zero-based index.
        /// </summary>
        public sealed class Data
        {
            public string Title;
            /// <summary>
            /// Set when the test ended on the timer. It changes the submit line and adds a timing
            /// tip when not every answer is right.
            /// </summary>
            public bool ByTimer;
            public List<string> Texts;                 // question text
            public List<bool> Results;                 // pass/fail per question
            public ResultDetails Details;              // extracted workbook facts (may be empty)
            public Func<int, double> MarksFor;         // scheme mark for question N
            /// <summary>
            /// Compared with the summed earned marks after a negative total has been clamped to
            /// zero.
            /// </summary>
            public double PassMarks = 9;
            public double[][] Scheme;                  // is hisse ki anka yojana (null = chalu ResultForm.Scheme)
            /// <summary>
            /// Partial and Negative are passed to ResultForm.Earned only when Scheme is set; with a
            /// null Scheme the static ResultForm scoring is used instead.
            /// </summary>
            public bool Partial;
            public double Negative;
        }

        /// <summary>
        /// Everything a live or custom test report needs: which parts ran, each part's marks from
        /// LiveApi.Marks, the typing reports, and the Word, Excel and PowerPoint data. It also
        /// holds the per-exam max and pass marks, which Own applies only when Custom is set.
        /// </summary>
        public sealed class LiveData
        {
            /// <summary>
            /// Printed on the cover only when it is greater than zero.
            /// </summary>
            public int Rank;
            public bool HasHindi;
            public bool HasEnglish;
            public bool HasWord;
            public bool HasExcel;
            /// <summary>
            /// Switches titles and header wording to the custom-test form and makes the exam's own
            /// max and pass marks take effect.
            /// </summary>
            public bool Custom;
            public TypingGrader.Report Hindi;
            public TypingGrader.Report English;
            public Data Word;
            public Data Excel;
            public string TestTitle = "";
            public string Student = "";
            public string Roll = "";
            /// <summary>
            /// Defaults to the moment the object is built. It appears in the header of every page
            /// and on the cover.
            /// </summary>
            public DateTime At = DateTime.Now;
            public LiveApi.Marks Marks = new LiveApi.Marks();
            public string HindiTitle = "";
            public string EnglishTitle = "";
            public bool HasPpt;                        // sirf apna (custom) test
            public Data Ppt;
            /// <summary>
            /// ExamName appears on the cover only for custom tests and only when it is not empty.
            /// </summary>
            public string ExamCode, ExamName;
            // Apne test me exam ke apne max / pass anka (0 max = 25).
            public double MaxHi, MaxEn, MaxWord, MaxExcel, MaxPpt;
            public double PassHi, PassEn, PassWord, PassExcel, PassPpt;

            /// <summary>
            /// Sums the maximum of each part in the test, counting a max of 0 as 25. With HasHindi
            /// and MaxHi 0 plus HasWord and MaxWord 30, the result is 25 + 30 = 55; parts not in
            /// the test add nothing.
            /// </summary>
            public double MaxTotal()
            {
                Func<bool, double, double> m = (has, max) => has ? (max > 0 ? max : 25) : 0;
                return m(HasHindi, MaxHi) + m(HasEnglish, MaxEn) + m(HasWord, MaxWord) + m(HasExcel, MaxExcel) + m(HasPpt, MaxPpt);
            }
        }

        public static void Save(string path, Data d)
        {
            // Two passes: the first only counts pages for the "पेज N / M" footers.
            int total;
            // With a total of 0, FinishPage skips footers, vector content and image encoding, so
            // the dry pass only draws and counts pages. Both renderers lay out identical pages
            // from the same data, so this count matches the real pass.
            using (Renderer dry = new Renderer(d, 0))
            {
                dry.Render();
                total = dry.PageCount;
            }
            // Encoded and Contents hold one entry per page at the same index; a null Contents
            // entry marks a page drawn as an image only.
            using (Renderer r = new Renderer(d, total))
            {
                r.Render();
                WritePdf(path, r.Encoded, d.Title, r.Contents);
            }
        }

        /// <summary>
        /// Same two-pass scheme as Save, driving RenderLive. The PDF title names the report kind
        /// and the test title, and AsciiOnly later turns any non-ASCII characters in it into
        /// spaces.
        /// </summary>
        public static void SaveLive(string path, LiveData d)
        {
            int total;
            using (Renderer dry = new Renderer(d, 0))
            {
                dry.RenderLive();
                total = dry.PageCount;
            }
            using (Renderer r = new Renderer(d, total))
            {
                r.RenderLive();
                WritePdf(path, r.Encoded,
                         (d.Custom ? "My Test Report - " : "Live Test Report - ") + d.TestTitle, r.Contents);
            }
        }

        /// <summary>
        /// The invariant culture keeps the month abbreviation and AM/PM in English whatever the
        /// machine's locale: day, short month, year, then 12-hour time.
        /// </summary>
        private static string When(DateTime t)
        {
            return t.ToString("dd MMM yyyy, hh:mm tt", CultureInfo.InvariantCulture);
        }

        internal static string Used(ResultDetails d)
        {
            // The time limit is appended only when it is positive. For example, 12 min 5 s used
            // under a 30-minute limit gives the minutes and seconds followed by the limit in
            // parentheses.
            string limit = d.LimitMinutes > 0
                ? "  (कुल समय " + d.LimitMinutes + " मिनट)" : "";
            // A start time that was never set gives a dash instead of a duration, still followed
            // by any limit.
            if (d.StartedAt <= DateTime.MinValue) return "—" + limit;
            TimeSpan t = d.SubmittedAt - d.StartedAt;
            // A submit time earlier than the start is shown as zero rather than negative. Whole
            // minutes come from TotalMinutes, so 75 min 5 s prints as 75 minutes and 5 seconds.
            if (t.TotalSeconds < 0) t = TimeSpan.Zero;
            return (int)t.TotalMinutes + " मिनट " + t.Seconds + " सेकंड" + limit;
        }

        // ─────────────── images + PDF container ───────────────

        /// 24bpp bitmap → RGB rows under one zlib stream (the PDF image is DeviceRGB).
        private static byte[] FlateRgb(Bitmap bmp)
        {
            // Builds the zlib stream by hand: two header bytes, raw deflate data from
            // DeflateStream, then the Adler-32 of the uncompressed RGB bytes. DeflateStream writes
            // no zlib wrapper, and the PDF FlateDecode filter expects one.
            int w = bmp.Width, h = bmp.Height;
            // Locking as Format24bppRgb presents each row as B, G, R bytes. UnlockBits runs in
            // finally, so the lock is released even when compression throws.
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly,
                                         PixelFormat.Format24bppRgb);
            try
            {
                // A row in memory spans Stride bytes, which can exceed w·3 because GDI+ pads rows
                // to a multiple of four; only the first w·3 bytes are used. At 2480 px wide a row
                // is 7440 bytes, which is already a multiple of four.
                byte[] row = new byte[Math.Abs(bd.Stride)], px = new byte[w * 3];
                // Adler-32 state: a starts at 1 and b at 0, both kept modulo 65521 and carried
                // across all rows in order.
                uint a = 1, b = 0;
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.WriteByte(0x78); ms.WriteByte(0x9C);       // zlib header, default level
                    uint adler;
                    // leaveOpen keeps ms usable after the DeflateStream is disposed. Disposing it
                    // is what flushes the final deflate block, and that must happen before the
                    // checksum is appended.
                    using (System.IO.Compression.DeflateStream ds =
                        new System.IO.Compression.DeflateStream(ms,
                            System.IO.Compression.CompressionMode.Compress, true))
                    {
                        for (int y = 0; y < h; y++)
                        {
                            // Scan0 plus y·Stride addresses row y. The arithmetic is done in 64
                            // bits because the bitmap's pixel data is about 26 MB.
                            System.Runtime.InteropServices.Marshal.Copy(
                                new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), row, 0, row.Length);
                            for (int x = 0; x < w; x++)
                            {
                                px[x * 3]     = row[x * 3 + 2];   // BGR → RGB
                                px[x * 3 + 1] = row[x * 3 + 1];
                                px[x * 3 + 2] = row[x * 3];
                            }
                            // The checksum runs over the same RGB bytes handed to the deflater, so
                            // it matches what a reader gets after inflating.
                            for (int j = 0; j < px.Length; j++)
                            { a = (a + px[j]) % 65521; b = (b + a) % 65521; }
                            ds.Write(px, 0, px.Length);
                        }
                    }
                    // Adler-32 places b in the high 16 bits and a in the low 16; it is written
                    // big-endian after the deflate data.
                    adler = (b << 16) | a;
                    ms.WriteByte((byte)(adler >> 24)); ms.WriteByte((byte)(adler >> 16));
                    ms.WriteByte((byte)(adler >> 8));  ms.WriteByte((byte)adler);
                    return ms.ToArray();
                }
            }
            finally { bmp.UnlockBits(bd); }
        }

        /// <summary>
        /// Same zlib framing as FlateRgb, applied to an in-memory byte array and used for content
        /// streams that carry vector text. Here the checksum is computed over the whole input
        /// before compression.
        /// </summary>
        private static byte[] Zlib(byte[] raw)
        {
            uint a = 1, b = 0;
            for (int i = 0; i < raw.Length; i++) { a = (a + raw[i]) % 65521; b = (b + a) % 65521; }
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte(0x78); ms.WriteByte(0x9C);
                using (System.IO.Compression.DeflateStream ds =
                    new System.IO.Compression.DeflateStream(ms,
                        System.IO.Compression.CompressionMode.Compress, true))
                    ds.Write(raw, 0, raw.Length);
                uint adler = (b << 16) | a;
                ms.WriteByte((byte)(adler >> 24)); ms.WriteByte((byte)(adler >> 16));
                ms.WriteByte((byte)(adler >> 8));  ms.WriteByte((byte)adler);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Encodes a bitmap as JPEG at the given quality (0–100) with the GDI+ encoder found by
        /// MIME type. If no such encoder is listed, it saves with the default JPEG settings.
        /// </summary>
        private static byte[] Jpeg(Bitmap bmp, long quality)
        {
            ImageCodecInfo codec = null;
            foreach (ImageCodecInfo c in ImageCodecInfo.GetImageEncoders())
                if (c.MimeType == "image/jpeg") { codec = c; break; }
            using (MemoryStream ms = new MemoryStream())
            {
                if (codec != null)
                {
                    using (EncoderParameters ep = new EncoderParameters(1))
                    {
                        ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                        bmp.Save(ms, codec, ep);
                    }
                }
                else bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes a PDF 1.4 file. Objects are numbered 1 for the catalog, 2 for the page tree and 3
        /// for the document info, then three per page: page i uses 4+3i for the page, 5+3i for its
        /// content stream and 6+3i for its image. Page 0 therefore gets 4, 5 and 6, and page 1 gets
        /// 7, 8 and 9. Each object's byte offset is recorded as it is written, so the xref table
        /// can list the objects in order.
        /// </summary>
        private static void WritePdf(string path, List<byte[]> images, string title,
                                     List<byte[]> contents = null)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                List<long> offsets = new List<long>();
                Action<string> w = s => { byte[] bs = Encoding.ASCII.GetBytes(s); fs.Write(bs, 0, bs.Length); };
                w("%PDF-1.4\n%");
                // A comment line of high bytes right after the header marks the file as binary for
                // readers and transfer tools.
                fs.Write(new byte[] { 0xE2, 0xE3, 0xCF, 0xD3, 0x0A }, 0, 5);
                int n = images.Count, first = 4;
                // Pads the offset list up to id and stores where this object starts. Ids are
                // written in increasing order, so each call adds exactly the one new slot.
                Action<int> obj = id =>
                {
                    while (offsets.Count < id) offsets.Add(0);
                    offsets[id - 1] = fs.Position;
                    w(id + " 0 obj\n");
                };
                obj(1); w("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                obj(2);
                StringBuilder kids = new StringBuilder();
                // Kids lists only the page objects, which are every third id starting at 4.
                for (int i = 0; i < n; i++) kids.Append(first + i * 3).Append(" 0 R ");
                w("<< /Type /Pages /Count " + n + " /Kids [ " + kids + "] >>\nendobj\n");
                obj(3);
                // The title is reduced to printable ASCII and escaped, so it fits a plain literal
                // string. CreationDate uses local time with no zone offset.
                w("<< /Producer (" + PdfStr(AppName) +
                  ") /Title (" + PdfStr(AsciiOnly(title)) + ") /CreationDate (D:" +
                  DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ") >>\nendobj\n");
                for (int i = 0; i < n; i++)
                {
                    int pageId = first + i * 3, contId = pageId + 1, imgId = pageId + 2;
                    obj(pageId);
                    // A MediaBox of 595 × 842 points is A4. The image is registered under the name
                    // Im0, which the content stream paints.
                    w("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] " +
                      "/Resources << /XObject << /Im0 " + imgId + " 0 R >> >> /Contents " +
                      contId + " 0 R >>\nendobj\n");
                    obj(contId);
                    // A page with vector text draws the image first and the outlines over it.
                    byte[] ct = contents != null && i < contents.Count ? contents[i] : null;
                    if (ct == null)
                    {
                        // The cm matrix scales the unit square an image occupies to 595 × 842
                        // points, so the bitmap covers the whole page. The stream is plain ASCII,
                        // so its character count equals its byte length.
                        string c = "q 595 0 0 842 0 0 cm /Im0 Do Q\n";
                        w("<< /Length " + c.Length + " >>\nstream\n" + c + "endstream\nendobj\n");
                    }
                    else
                    {
                        // The image-painting prefix comes before the outline operators, so the
                        // text paths are painted over the bitmap. The combined stream is
                        // compressed, and /Length gives the compressed size.
                        byte[] pre = Encoding.ASCII.GetBytes("q 595 0 0 842 0 0 cm /Im0 Do Q\n");
                        byte[] all = new byte[pre.Length + ct.Length];
                        Buffer.BlockCopy(pre, 0, all, 0, pre.Length);
                        Buffer.BlockCopy(ct, 0, all, pre.Length, ct.Length);
                        byte[] z = Zlib(all);
                        w("<< /Length " + z.Length + " /Filter /FlateDecode >>\nstream\n");
                        fs.Write(z, 0, z.Length);
                        w("\nendstream\nendobj\n");
                    }
                    obj(imgId);
                    // Width and Height must match the bitmap size made in NewPage. Interpolate
                    // asks viewers to smooth the image when they scale it.
                    w("<< /Type /XObject /Subtype /Image /Width " + (PW * Scale) + " /Height " +
                      (PH * Scale) + " /ColorSpace /DeviceRGB /BitsPerComponent 8 " +
                      "/Interpolate true /Filter /FlateDecode /Length " + images[i].Length +
                      " >>\nstream\n");
                    // images[i] is already a complete zlib stream from FlateRgb, so it is written
                    // as is.
                    fs.Write(images[i], 0, images[i].Length);
                    w("\nendstream\nendobj\n");
                }
                // startxref in the trailer points at this offset.
                long xref = fs.Position;
                // There is one more xref entry than there are objects, because object 0 heads the
                // free list.
                int xrefSize = offsets.Count + 1;
                w("xref\n0 " + xrefSize + "\n0000000000 65535 f \n");
                // Each entry is a ten-digit offset, a five-digit generation and the letter n.
                // Together they make the fixed 20-byte lines the xref format requires.
                foreach (long o in offsets) w(o.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
                w("trailer\n<< /Size " + xrefSize + " /Root 1 0 R /Info 3 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            }
        }

        /// <summary>
        /// Null becomes empty. Backslashes are escaped first, then parentheses; in the other order,
        /// the backslashes added for parentheses would be doubled. Escaping keeps a parenthesis in
        /// the text from ending the literal string early.
        /// </summary>
        private static string PdfStr(string s)
        {
            return (s ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }

        // The title written into the PDF metadata is kept ASCII: anything outside the
        // printable ASCII range becomes a space, and the result is trimmed.
        private static string AsciiOnly(string s)
        {
            StringBuilder sb = new StringBuilder();
            string v = s ?? "";
            for (int i = 0; i < v.Length; i++)
            {
                char c = v[i];
                sb.Append(c >= 0x20 && c < 0x7F ? c : ' ');
            }
            return sb.ToString().Trim();
        }

        // ─────────────── page renderer ───────────────

        private sealed class Renderer : IDisposable
        {
            /// <summary>
            /// Alias of the outer Scale. Layout coordinates are in 150-DPI units, and everything
            /// handed to TextRenderer is multiplied by K.
            /// </summary>
            private const int K = Scale;
            /// <summary>
            /// No padding and no clipping make the measured width match the drawn position. Lines,
            /// the alignment in Draw and the run widths all rely on that.
            /// </summary>
            private const TextFormatFlags Raw =
                TextFormatFlags.NoClipping | TextFormatFlags.NoPrefix |
                TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
            /// <summary>
            /// Defaults for every part of a live test; a custom test replaces them through Own.
            /// </summary>
            private const double PartMax = 25;
            private const double PartPass = 9;
            /// <summary>
            /// Caps the rows of the typing mistake table; mistakes past the cap are only counted.
            /// </summary>
            private const int MaxMistakeRows = 400;

            /// <summary>
            /// Chosen once per process: the first preferred family that is installed.
            /// </summary>
            private static readonly string Family = PickFamily();
            /// <summary>
            /// Colours the omission rows in the typing mistake list.
            /// </summary>
            private static readonly Color Amber = Color.FromArgb(180, 100, 0);

            /// <summary>
            /// The efficiency data being rendered. EffSection swaps it for each live part and then
            /// restores it.
            /// </summary>
            private Data _d;
            /// <summary>
            /// Passed to QuestionAnalysis so area names and hints follow the Excel or Word variant.
            /// EffSection and EffPart switch it temporarily.
            /// </summary>
            private bool _excel;
            /// <summary>
            /// Fixed header subtitle for live reports. When it is null, DrawHeader builds the
            /// subtitle from the current Data on every page.
            /// </summary>
            private string _headerText;
            /// <summary>
            /// Replaces the main title of RenderEfficiency while EffSection renders a live part.
            /// </summary>
            private string _effTitle;
            /// <summary>
            /// Zero marks the dry pass, in which FinishPage skips footers and output.
            /// </summary>
            private readonly int _totalPages;
            /// <summary>
            /// Incremented by NewPage. After the dry pass it holds the total page count; in the
            /// real pass it is the current page number shown in the footer.
            /// </summary>
            public int PageCount;
            /// <summary>
            /// Created on the first page that has runs and reused for later pages.
            /// </summary>
            private PdfVectorText _outliner;
            /// <summary>
            /// Measuring bitmap and graphics behind MG, kept apart from any page.
            /// </summary>
            private Bitmap _mBmp;
            private Graphics _mG;
            /// <summary>
            /// Current page bitmap at full resolution and its Graphics, scaled by K.
            /// </summary>
            private Bitmap _bmp;
            private Graphics _g;
            /// <summary>
            /// Layout cursor in 150-DPI pixels from the top of the page. It starts at 148 on each
            /// page and is compared with Bottom by Ensure.
            /// </summary>
            private int _y;
            private LiveData _live;

            /// <summary>
            /// One zlib RGB image per finished page, in page order.
            /// </summary>
            public readonly List<byte[]> Encoded = new List<byte[]>();
            public readonly List<byte[]> Contents = new List<byte[]>();
            /// <summary>
            /// Read once per renderer. When it is true, Draw queues runs instead of drawing text
            /// into the bitmap.
            /// </summary>
            private readonly bool _vector = PdfVectorText.Available;
            /// <summary>
            /// Text runs of the current page; FinishPage clears them.
            /// </summary>
            private readonly List<Run> _runs = new List<Run>();
            /// <summary>
            /// Fonts at K times their size, keyed by the unscaled Font instance and disposed with
            /// the renderer.
            /// </summary>
            private readonly Dictionary<Font, Font> _scaled = new Dictionary<Font, Font>();
            /// <summary>
            /// Sizes are in pixels at 150 DPI; the copies from SF are twice as large.
            /// </summary>
            private readonly Font FTitle = new Font(Family, 34f, FontStyle.Bold, GraphicsUnit.Pixel);
            private readonly Font FH2 = new Font(Family, 27f, FontStyle.Bold, GraphicsUnit.Pixel);
            private readonly Font FBody = new Font(Family, 21f, FontStyle.Regular, GraphicsUnit.Pixel);
            private readonly Font FBodyB = new Font(Family, 21f, FontStyle.Bold, GraphicsUnit.Pixel);
            private readonly Font FSmall = new Font(Family, 18f, FontStyle.Regular, GraphicsUnit.Pixel);
            private readonly Font FSmallB = new Font(Family, 18f, FontStyle.Bold, GraphicsUnit.Pixel);
            private readonly Font FBig = new Font(Family, 56f, FontStyle.Bold, GraphicsUnit.Pixel);
            private readonly Font FBrand = new Font(Family, 30f, FontStyle.Bold, GraphicsUnit.Pixel);
            /// <summary>
            /// Per-font caches for line height and ink height, so each font is measured once.
            /// </summary>
            private readonly Dictionary<Font, int> _lh = new Dictionary<Font, int>();
            private readonly Dictionary<Font, int> _ink = new Dictionary<Font, int>();

            /// <summary>
            /// Efficiency report: Details decides whether the questions are Excel ones.
            /// </summary>
            public Renderer(Data d, int totalPages)
            {
                _totalPages = totalPages;
                _d = d;
                _excel = d.Details != null && d.Details.IsExcel;
            }

            /// <summary>
            /// Live report. A null LiveData is replaced by defaults. A placeholder Data with no
            /// questions keeps _d non-null for the header and helpers until EffSection swaps in a
            /// real part.
            /// </summary>
            public Renderer(LiveData ld, int totalPages)
            {
                _totalPages = totalPages;
                _live = ld ?? new LiveData();
                _d = new Data
                {
                    Title = _live.TestTitle,
                    Texts = new List<string>(),
                    Results = new List<bool>(),
                    MarksFor = q => 0
                };
                _excel = false;
                // Fixing the subtitle here makes every page show the test title, roll number and
                // time.
                _headerText = (_live.Custom ? "My Test: " : "Live Test: ") + _live.TestTitle +
                              "   ·   Roll No " + _live.Roll + "   ·   " + When(_live.At);
            }

            // Measuring surface, independent of the current page.
            private Graphics MG
            {
                // Built on first use from a tiny 8×8 bitmap. Measuring here works before any page
                // exists and does not depend on a page's transform.
                get
                {
                    if (_mG == null)
                    {
                        _mBmp = new Bitmap(8, 8, PixelFormat.Format24bppRgb);
                        _mG = Graphics.FromImage(_mBmp);
                        _mG.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    }
                    return _mG;
                }
            }

            /// <summary>
            /// Returns the font at K times its pixel size, for drawing or measuring on an unscaled
            /// surface. FBody at 21 px becomes 42 px. Each scaled font is created once and disposed
            /// with the renderer.
            /// </summary>
            private Font SF(Font f)
            {
                Font s;
                if (!_scaled.TryGetValue(f, out s))
                {
                    s = new Font(f.FontFamily, f.Size * K, f.Style, GraphicsUnit.Pixel);
                    _scaled[f] = s;
                }
                return s;
            }

            /// <summary>
            /// GDI+ substitutes another family when the requested one is not installed, so
            /// comparing the created font's Name with the request shows whether it exists. Names
            /// are tried in order, and any exception moves on to the next.
            /// </summary>
            private static string PickFamily()
            {
                foreach (string name in new[] { "Nirmala UI", "Mangal", "Segoe UI" })
                {
                    try
                    {
                        using (Font f = new Font(name, 12f))
                            if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) return name;
                    }
                    catch { }
                }
                return "Segoe UI";
            }

            /// <summary>
            /// Releases fonts, the page and measuring surfaces, and the outliner. Each release is
            /// guarded so that one failure does not stop the rest.
            /// </summary>
            public void Dispose()
            {
                foreach (Font f in new[] { FTitle, FH2, FBody, FBodyB, FSmall, FSmallB, FBig, FBrand })
                {
                    try { f.Dispose(); } catch { }
                }
                foreach (Font f in _scaled.Values)
                {
                    try { f.Dispose(); } catch { }
                }
                try { if (_g != null) _g.Dispose(); } catch { }
                try { if (_bmp != null) _bmp.Dispose(); } catch { }
                try
                {
                    if (_mG != null) _mG.Dispose();
                    if (_mBmp != null) _mBmp.Dispose();
                }
                catch { }
                try { if (_outliner != null) _outliner.Dispose(); } catch { }
            }

            /// <summary>
            /// Turns the page's queued runs into PDF path operators through PdfVectorText,
            /// converting 150-DPI pixels to points with sx = 595/1240 and sy = 842/1754. A run the
            /// outliner cannot shape is drawn into the page bitmap instead, so FinishPage calls
            /// this before encoding the bitmap. Returns null when there are no runs or nothing was
            /// emitted.
            /// </summary>
            private byte[] VectorContent()
            {
                if (_runs.Count == 0) return null;
                if (_outliner == null) _outliner = new PdfVectorText();
                double sx = 595.0 / PW, sy = 842.0 / PH;
                StringBuilder sb = new StringBuilder(65536);
                Graphics fallback = null;
                try
                {
                    foreach (Run run in _runs)
                    {
                        PdfVectorText.Shape shape;
                        try { shape = _outliner.Outline(run.Text, run.Font); }
                        catch { shape = null; }
                        if (shape != null)
                        {
                            // Stretch fits the outline's advance to the width TextRenderer
                            // measured, but only within ±10%. W 200 with an advance of 190 gives
                            // about 1.053; an advance of 150 would give 1.333, so it falls back to
                            // 1.
                            float stretch = 1f;
                            if (shape.Advance > 1f && run.W > 0)
                            {
                                stretch = run.W / shape.Advance;
                                if (stretch < 0.9f || stretch > 1.1f) stretch = 1f;
                            }
                            PdfVectorText.Emit(sb, shape, run.X, run.Y, stretch, sx, sy, 842.0, run.Color);
                        }
                        else
                        {
                            // No outline for this run: draw it into the page image instead.
                            if (fallback == null)
                            {
                                // The fallback surface has no transform, so position and font are
                                // multiplied by K, as on Draw's bitmap path.
                                fallback = Graphics.FromImage(_bmp);
                                fallback.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                            }
                            TextRenderer.DrawText(fallback, run.Text, SF(run.Font),
                                                  new Point(run.X * K, run.Y * K), run.Color, Raw);
                        }
                    }
                }
                finally
                {
                    if (fallback != null) fallback.Dispose();
                }
                if (sb.Length == 0) return null;
                return Encoding.ASCII.GetBytes(sb.ToString());
            }

            /// <summary>
            /// Lowest y that content may reach: 16 px above the footer rule at 1694.
            /// </summary>
            private int Bottom { get { return 1678; } }
            /// <summary>
            /// 1240 − 144 = 1096 px between the margins.
            /// </summary>
            private int Width { get { return PW - 2 * M; } }

            /// <summary>
            /// Closes the current page, and the order matters. The footer is drawn first, so its
            /// text is queued as runs too. VectorContent then emits the runs and may draw unshaped
            /// ones into the bitmap, and only after that is the bitmap encoded. In the dry pass,
            /// the runs are just dropped and the bitmap is freed.
            /// </summary>
            private void FinishPage()
            {
                if (_bmp == null) return;
                // The page graphics is released before DrawFooter opens its own on the same
                // bitmap.
                if (_g != null) { _g.Dispose(); _g = null; }
                if (_totalPages > 0)
                {
                    DrawFooter(_bmp, PageCount, _totalPages);
                    byte[] vec = _vector ? VectorContent() : null;
                    Encoded.Add(FlateRgb(_bmp));
                    Contents.Add(vec);
                }
                _runs.Clear();
                _bmp.Dispose();
                _bmp = null;
            }

            /// <summary>
            /// Finishes any open page first, so calling it at the start of a report does nothing
            /// extra. The new page is white and scaled by K, so all layout uses 150-DPI
            /// coordinates; it starts with the header and the cursor at 148.
            /// </summary>
            private void NewPage()
            {
                FinishPage();
                PageCount++;
                _bmp = new Bitmap(PW * K, PH * K, PixelFormat.Format24bppRgb);
                _g = Graphics.FromImage(_bmp);
                _g.ScaleTransform(K, K);
                _g.Clear(Color.White);
                _g.SmoothingMode = SmoothingMode.AntiAlias;
                _g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                DrawHeader();
                _y = 148;
            }

            /// <summary>
            /// Draws an 86 px gradient band with the app name on the left and the website in the
            /// last 260 px, then a subtitle strip and a rule. Efficiency reports take the subtitle
            /// from the current Data's title and submit time, using the current time when Details
            /// is missing.
            /// </summary>
            private void DrawHeader()
            {
                Rectangle band = new Rectangle(0, 0, PW, 86);
                using (LinearGradientBrush br = new LinearGradientBrush(band, Brand, Brand2, 0f))
                    _g.FillRectangle(br, band);
                Draw(_g, AppName, FBrand, Color.White, new Rectangle(M, 0, Width - 260, band.Height),
                     TextFormatFlags.VerticalCenter);
                Draw(_g, Website, FSmallB, Color.White, new Rectangle(M + Width - 260, 0, 260, band.Height),
                     TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                string sub = _headerText ??
                             (_d.Title + "   ·   " + When(_d.Details != null ? _d.Details.SubmittedAt : DateTime.Now));
                Draw(_g, sub, FSmall, Muted, new Rectangle(M, band.Height, Width, HeaderH - band.Height - 2),
                     TextFormatFlags.VerticalCenter);
                using (Pen p = new Pen(Line))
                    _g.DrawLine(p, M, HeaderH - 2, M + Width, HeaderH - 2);
            }

            /// <summary>
            /// Uses its own Graphics with the same K scale. Both texts share one rectangle: the app
            /// line is left-aligned and the page number right-aligned.
            /// </summary>
            public void DrawFooter(Bitmap bmp, int page, int total)
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.ScaleTransform(K, K);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    using (Pen p = new Pen(Line))
                        g.DrawLine(p, M, PH - FooterH, M + Width, PH - FooterH);
                    Rectangle r = new Rectangle(M, PH - FooterH + 4, Width, 52);
                    Draw(g, AppName + "  ·  " + Website, FSmall, Muted, r, TextFormatFlags.VerticalCenter);
                    Draw(g, "पेज " + page + " / " + total, FSmall, Muted, r,
                         TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                }
            }

            // Height of the inked part of a line, with room for Devanagari marks above and below.
            private int InkH(Graphics g, Font f)
            {
                // Measures a sample that has Devanagari marks above and below plus Latin ascenders
                // and descenders, using the scaled font, then divides by K. The result is at least
                // 1.45 × the font size; for FBody at 21 px that floor is ceil(30.45) = 31.
                int h;
                if (_ink.TryGetValue(f, out h)) return h;
                h = (int)Math.Ceiling(TextRenderer.MeasureText(MG, "ऊँ क्षि र्गु Ayg", SF(f),
                        new Size(int.MaxValue, int.MaxValue), Raw).Height / (double)K);
                h = Math.Max(h, (int)Math.Ceiling(f.Size * 1.45));
                _ink[f] = h;
                return h;
            }

            private int LH(Graphics g, Font f)
            {
                int h;
                if (_lh.TryGetValue(f, out h)) return h;
                // Line height adds 25% leading to the ink height: an ink height of 31 gives
                // ceil(38.75) = 39.
                h = (int)Math.Ceiling(InkH(g, f) * 1.25);
                _lh[f] = h;
                return h;
            }

            /// <summary>
            /// Shorthand for measuring against the page's own graphics.
            /// </summary>
            private int LH(Font f)
            {
                return LH(_g, f);
            }

            /// <summary>
            /// Width in 150-DPI pixels of one unwrapped line, measured at K scale and rounded up.
            /// Empty text measures 0.
            /// </summary>
            private int TextW(Graphics g, string s, Font f)
            {
                if (string.IsNullOrEmpty(s)) return 0;
                return (int)Math.Ceiling(TextRenderer.MeasureText(MG, s, SF(f),
                        new Size(int.MaxValue, int.MaxValue), Raw).Width / (double)K);
            }

            // Word wrap; leading spaces of a paragraph indent its wrapped lines too.
            private List<string> Lines(Graphics g, string text, Font f, int width)
            {
                // Greedy wrap, paragraph by paragraph: carriage returns are dropped, the text is
                // split on newlines, and words are added while the candidate line fits. A line
                // that has no word yet always takes the next word, so a word wider than the box
                // stays on a line of its own. Runs of spaces between words collapse to one. An
                // empty paragraph still yields one empty line, so blank lines keep their height.
                List<string> lines = new List<string>();
                if (string.IsNullOrEmpty(text)) return lines;
                foreach (string para in text.Replace("\r", "").Split('\n'))
                {
                    string indent = "";
                    int p = 0;
                    // Leading spaces become an indent reused on every wrapped line: "  a b" in a
                    // narrow box gives "  a" and "  b".
                    for (; p < para.Length && para[p] == ' '; p++) indent += " ";
                    string cur = indent;
                    foreach (string word in para.Substring(p).Split(' '))
                    {
                        if (word == "") continue;
                        string next = cur.Trim() == "" ? indent + word : cur + " " + word;
                        if (TextW(g, next, f) <= width || cur.Trim() == "") cur = next;
                        else
                        {
                            lines.Add(cur);
                            cur = indent + word;
                        }
                    }
                    lines.Add(cur);
                }
                return lines;
            }

            /// <summary>
            /// Height of wrapped text is the line count times the line height; empty text takes no
            /// height.
            /// </summary>
            private int Measure(string text, Font f, int width)
            {
                if (string.IsNullOrEmpty(text)) return 0;
                return Lines(_g, text, f, width).Count * LH(f);
            }

            /// <summary>
            /// Draws wrapped text inside r in 150-DPI coordinates. The page transform is cleared
            /// meanwhile, because bitmap text is drawn with K-scaled fonts at K-scaled points, and
            /// it is restored in finally. Each line's ink is centred in its line height. With
            /// vector text on, a line is only queued as a run and no pixels are drawn.
            /// </summary>
            private void Draw(Graphics g, string text, Font f, Color c, Rectangle r, TextFormatFlags align)
            {
                if (string.IsNullOrEmpty(text)) return;
                List<string> lines = Lines(g, text, f, r.Width);
                Matrix saved = g.Transform;
                g.ResetTransform();
                try
                {
                    int lh = LH(g, f), ink = InkH(g, f);
                    int y = r.Y;
                    if ((align & TextFormatFlags.VerticalCenter) != 0)
                        y = r.Y + Math.Max(0, (r.Height - lines.Count * lh) / 2);
                    foreach (string line in lines)
                    {
                        int w = TextW(g, line, f);
                        int x = r.X;
                        // Right alignment puts the measured line width against r.Right; centring
                        // splits the leftover width evenly.
                        if ((align & TextFormatFlags.Right) != 0) x = r.Right - w;
                        else if ((align & TextFormatFlags.HorizontalCenter) != 0) x = r.X + (r.Width - w) / 2;
                        int top = y + (lh - ink) / 2;
                        if (_vector)
                            _runs.Add(new Run { Text = line, Font = f, Color = c, X = x, Y = top, W = w });
                        else
                            TextRenderer.DrawText(g, line, SF(f), new Point(x * K, top * K), c, Raw);
                        y += lh;
                    }
                }
                finally
                {
                    g.Transform = saved;
                    saved.Dispose();
                }
            }

            /// <summary>
            /// Starts a new page when a block of height h would cross Bottom.
            /// </summary>
            private void Ensure(int h)
            {
                if (_y + h > Bottom) NewPage();
            }

            /// <summary>
            /// Measures the text, moves to a new page if needed, draws it, and advances the cursor
            /// past the text plus gapAfter.
            /// </summary>
            private void Text(string text, Font f, Color c, int x, int width, int gapAfter)
            {
                int h = Measure(text, f, width);
                Ensure(h);
                Draw(_g, text, f, c, new Rectangle(x, _y, width, h), TextFormatFlags.Default);
                _y += h + gapAfter;
            }

            /// <summary>
            /// Requires room for the heading line plus 40 px, so some space below the heading is on
            /// the same page. A 6 × 30 px brand bar is centred on the line.
            /// </summary>
            private void Heading(string text)
            {
                int lh = LH(FH2);
                Ensure(lh + 40);
                _y += 10;
                using (SolidBrush b = new SolidBrush(Brand))
                    _g.FillRectangle(b, M, _y + lh / 2 - 15, 6, 30);
                Draw(_g, text, FH2, Ink, new Rectangle(M + 18, _y, Width - 18, lh), TextFormatFlags.Default);
                _y += lh + 10;
            }

            /// <summary>
            /// Builds a rounded rectangle from four corner arcs of diameter 2·rad, fills it, then
            /// outlines it with a 2 px pen.
            /// </summary>
            private static void Round(Graphics g, Rectangle r, int rad, Color fill, Color edge)
            {
                using (GraphicsPath path = new GraphicsPath())
                {
                    int d = rad * 2;
                    path.AddArc(r.X, r.Y, d, d, 180f, 90f);
                    path.AddArc(r.Right - d, r.Y, d, d, 270f, 90f);
                    path.AddArc(r.Right - d, r.Bottom - d, d, d, 0f, 90f);
                    path.AddArc(r.X, r.Bottom - d, d, d, 90f, 90f);
                    path.CloseFigure();
                    using (SolidBrush b = new SolidBrush(fill))
                        g.FillPath(b, path);
                    using (Pen p = new Pen(edge, 2f))
                        g.DrawPath(p, path);
                }
            }

            // ─────────────── efficiency test report ───────────────

            public void Render()
            {
                // Opens the first page, lays out the report and flushes the last page.
                NewPage();
                RenderEfficiency();
                FinishPage();
            }

            /// <summary>
            /// Computes the totals first: max sums each question's scheme marks, got sums the marks
            /// earned through Earned and is clamped at zero, and pass compares got with PassMarks.
            /// The sections follow in order: title and info table, result box, scheme table, area
            /// table when any checks exist, tips, a note, then one card per question.
            /// </summary>
            private void RenderEfficiency()
            {
                ResultDetails det = _d.Details ?? new ResultDetails();
                int total = _d.Results != null ? _d.Results.Count : 0;
                double got = 0, max = 0;
                int right = 0;
                for (int i = 0; i < total; i++)
                {
                    max += _d.MarksFor(i + 1);
                    got += Earned(i + 1, _d.Results[i], ResultForm.OutsOf(det, i));
                    if (_d.Results[i]) right++;
                }
                if (got < 0) got = 0;
                bool pass = got >= _d.PassMarks;

                // _effTitle is set only while EffSection renders a live part.
                Text(_effTitle ?? "Efficiency Test — Result और Analysis", FTitle, Ink, M, Width, 18);
                List<string[]> info = new List<string[]>();
                info.Add(new[] { "टेस्ट का नाम", _d.Title ?? "" });
                info.Add(new[] { "टेस्ट का प्रकार", det.OfficeName });
                // The invariant culture keeps the month and weekday names in English.
                info.Add(new[] { "तारीख", det.SubmittedAt.ToString("dd MMMM yyyy, dddd", CultureInfo.InvariantCulture) });
                info.Add(new[] { "शुरू हुआ", det.StartedAt > DateTime.MinValue
                    ? det.StartedAt.ToString("hh:mm:ss tt", CultureInfo.InvariantCulture) : "—" });
                info.Add(new[] { "Submit हुआ", det.SubmittedAt.ToString("hh:mm:ss tt", CultureInfo.InvariantCulture) +
                    (_d.ByTimer ? "  (समय खत्म — अपने आप)" : "  (आपने Submit किया)") });
                info.Add(new[] { "लगा समय", Used(det) });
                InfoTable(info);
                _y += 14;
                ResultBox(pass, got, max, right, total);
                _y += 20;

                Heading("अंक योजना के हिसाब से");
                SectionTable(total);
                _y += 10;

                List<AreaStat> areas = AreaStats(det);
                if (areas.Count > 0)
                {
                    Heading("किस हिस्से में कैसा किया");
                    AreaTable(areas);
                    _y += 10;
                }

                Heading("सुधार के लिए सलाह");
                foreach (string tip in Tips(det, areas, pass, right, total)) Bullet(tip);
                _y += 6;
                // The scheme text comes from the part's own scheme when one is set, else from
                // ResultForm's current one. PassMarks is printed with at most one decimal.
                Text("ध्यान दें: एक प्रश्न में दो या तीन काम हों तो सभी सही होने पर ही उस प्रश्न के अंक मिलते हैं। " +
                     (_d.Scheme != null ? ResultForm.SchemeTextOf(_d.Scheme) : ResultForm.SchemeText) + "; पास होने के लिए " + _d.PassMarks.ToString("0.#") + " अंक चाहिए।",
                     FSmall, Muted, M, Width, 10);

                // The question cards start on a fresh page unless most of this one is still free.
                if (Bottom - _y < (Bottom - HeaderH) * 45 / 100) NewPage();
                else _y += 24;
                // Cards follow the same order as Results.
                Heading("हर प्रश्न का विवरण");
                Text("हरे रंग = सही, लाल रंग = गलत। गलत प्रश्न में लिखा है कि क्या करना था, आपने क्या किया, और सही तरीका क्या है।",
                     FSmall, Muted, M, Width, 16);
                for (int i = 0; i < total; i++) QuestionCard(i, det);
            }

            /// <summary>
            /// Two columns: labels in the first 230 px (a 220 px text box) and values in the
            /// remaining 866. Each row is as tall as the taller of its two wrapped texts, plus a 4
            /// px gap.
            /// </summary>
            private void InfoTable(List<string[]> rows)
            {
                int labelW = 230, gap = 4;
                foreach (string[] row in rows)
                {
                    int h = Math.Max(Measure(row[1], FBody, Width - labelW), Measure(row[0], FBodyB, labelW - 10));
                    Ensure(h + gap);
                    Draw(_g, row[0], FBodyB, Muted, new Rectangle(M, _y, labelW - 10, h), TextFormatFlags.Default);
                    Draw(_g, row[1], FBody, Ink, new Rectangle(M + labelW, _y, Width - labelW, h), TextFormatFlags.Default);
                    _y += h + gap;
                }
            }

            /// <summary>
            /// The left side holds PASS or FAIL and the message wrapped at 500 px. The right side
            /// holds three stat columns starting 560 px in: with the box spanning 72 to 1168, x is
            /// 632 and each column is (1168 − 24 − 632) / 3 = 170 px wide. The stat block is
            /// centred vertically in the box.
            /// </summary>
            private void ResultBox(bool pass, double got, double max, int right, int total)
            {
                string msg = pass ? "बधाई हो! आप पास हैं।" : "अभी पास नहीं — नीचे की सलाह पढ़कर फिर अभ्यास करें।";
                int leftH = LH(FBig) + Measure(msg, FBody, 500);
                int statH = LH(FH2) + LH(FSmall) + 6;
                int h = Math.Max(leftH, statH) + 44;
                Ensure(h);
                Rectangle box = new Rectangle(M, _y, Width, h);
                Round(_g, box, 16, pass ? SoftGreen : SoftRed,
                      pass ? Color.FromArgb(180, 225, 195) : Color.FromArgb(240, 195, 195));
                Draw(_g, pass ? "PASS" : "FAIL", FBig, pass ? Ok : Bad,
                     new Rectangle(box.X + 30, box.Y + 18, 400, LH(FBig)), TextFormatFlags.Default);
                Draw(_g, msg, FBody, Ink,
                     new Rectangle(box.X + 32, box.Y + 18 + LH(FBig), 500, Measure(msg, FBody, 500)), TextFormatFlags.Default);
                int x = box.X + 560;
                int colW = (box.Right - 24 - x) / 3;
                int y = box.Y + (h - statH) / 2;
                Stat(x, y, colW, got.ToString("0.#") + " / " + max.ToString("0.#"), "प्राप्त अंक", Brand);
                Stat(x + colW, y, colW, right + " / " + total, "सही प्रश्न", Ok);
                // The percentage is shown as 0 when the maximum is not positive, so nothing is
                // divided by zero.
                Stat(x + 2 * colW, y, colW, (max <= 0 ? 0 : got * 100 / max).ToString("0.#") + "%", "प्रतिशत",
                     pass ? Ok : Bad);
                _y += h;
            }

            /// <summary>
            /// The value is centred above a small muted label, 6 px apart.
            /// </summary>
            private void Stat(int x, int y, int w, string value, string label, Color c)
            {
                Draw(_g, value, FH2, c, new Rectangle(x, y, w, LH(FH2)), TextFormatFlags.HorizontalCenter);
                Draw(_g, label, FSmall, Muted, new Rectangle(x, y + LH(FH2) + 6, w, LH(FSmall)),
                     TextFormatFlags.HorizontalCenter);
            }

            /// <summary>
            /// Each scheme row gives a first question, a last question and the marks per question.
            /// The last section is open-ended, so no question past its listed end is dropped, and
            /// every range stops at the question count. With sections 1–10 and 11–20 and 15
            /// questions, the second row covers 11–15. A section with no question in range gives no
            /// row.
            /// </summary>
            private void SectionTable(int total)
            {
                List<string[]> rows = new List<string[]>();
                double[][] scheme = _d.Scheme ?? ResultForm.Scheme;
                int[][] ranges = new int[scheme.Length][];
                string[] labels = new string[scheme.Length];
                for (int s = 0; s < scheme.Length; s++)
                {
                    ranges[s] = new[] { (int)scheme[s][0], s == scheme.Length - 1 ? int.MaxValue : (int)scheme[s][1] };
                    labels[s] = ResultForm.SchemeLabel(s, scheme) + "  (हर प्रश्न " + scheme[s][2].ToString("0.##") + " अंक)";
                }
                for (int s = 0; s < scheme.Length; s++)
                {
                    double got = 0, max = 0;
                    int right = 0, count = 0;
                    for (int q = ranges[s][0]; q <= Math.Min(ranges[s][1], total); q++)
                    {
                        max += _d.MarksFor(q);
                        count++;
                        got += Earned(q, _d.Results[q - 1], ResultForm.OutsOf(_d.Details, q - 1));
                        if (_d.Results[q - 1]) right++;
                    }
                    if (count == 0) continue;
                    rows.Add(new[] { labels[s], right + " / " + count, got.ToString("0.#") + " / " + max.ToString("0.#") });
                }
                Table(new[] { "हिस्सा", "सही प्रश्न", "अंक" }, new[] { 0.5, 0.25, 0.25 }, rows, null);
            }

            /// <summary>
            /// A part that carries its own scheme (live report) is marked by it, else by the
            /// current ResultForm scheme.
            /// </summary>
            private double Earned(int q, bool ok, List<CheckOutcome> outs)
            {
                return _d.Scheme == null ? ResultForm.Earned(q, ok, outs)
                    : ResultForm.Earned(_d.MarksFor(q), ok, outs, _d.Partial, _d.Negative);
            }

            /// <summary>
            /// Counts individual checks, not questions, per area name from QuestionAnalysis.Area; a
            /// lookup that throws is counted under a generic other label. Null outcome lists and
            /// checks without a Spec are skipped. Areas are collected in order of first appearance,
            /// then sorted with the most wrong checks first. List.Sort is not stable, so tied areas
            /// have no guaranteed order.
            /// </summary>
            private List<AreaStat> AreaStats(ResultDetails det)
            {
                Dictionary<string, AreaStat> byName = new Dictionary<string, AreaStat>();
                List<AreaStat> list = new List<AreaStat>();
                if (det.Outcomes == null) return list;
                foreach (List<CheckOutcome> outs in det.Outcomes)
                {
                    if (outs == null) continue;
                    foreach (CheckOutcome o in outs)
                    {
                        if (o == null || o.Spec == null) continue;
                        string area;
                        try { area = QuestionAnalysis.Area(o.Spec, _excel); }
                        catch { area = "अन्य"; }
                        AreaStat st;
                        if (!byName.TryGetValue(area, out st))
                        {
                            st = new AreaStat { Name = area };
                            byName[area] = st;
                            list.Add(st);
                        }
                        st.Total++;
                        if (o.Ok) st.Ok++;
                    }
                }
                list.Sort((p, q) => (q.Total - q.Ok).CompareTo(p.Total - p.Ok));
                return list;
            }

            /// <summary>
            /// The last column shows a good mark in green when an area has no wrong checks, else a
            /// practice hint in red. colors stays parallel to rows.
            /// </summary>
            private void AreaTable(List<AreaStat> areas)
            {
                List<string[]> rows = new List<string[]>();
                List<Color> colors = new List<Color>();
                foreach (AreaStat a in areas)
                {
                    int wrong = a.Total - a.Ok;
                    rows.Add(new[] { a.Name, a.Total.ToString(), a.Ok.ToString(), wrong.ToString(),
                                     wrong == 0 ? "✔ अच्छा" : "✘ अभ्यास करें" });
                    colors.Add(wrong == 0 ? Ok : Bad);
                }
                Table(new[] { "हिस्सा (Ribbon)", "कुल काम", "सही", "गलत", "स्थिति" },
                      new[] { 0.42, 0.13, 0.12, 0.12, 0.21 }, rows, colors);
                Text("एक प्रश्न में कई काम हो सकते हैं — यहाँ हर काम अलग गिना गया है।", FSmall, Muted, M, Width, 4);
            }

            /// <summary>
            /// Column edges come from truncated fractions of the 1096 px width, and the last edge
            /// is pinned to the right margin so truncation leaves no gap. For 0.42, 0.13, 0.12,
            /// 0.12 and 0.21 the edges would end at 1166 and are moved to 1168. Every row needs at
            /// least as many cells as head, and lastColColors, when given, one entry per row.
            /// </summary>
            private void Table(string[] head, double[] widths, List<string[]> rows, List<Color> lastColColors)
            {
                int pad = 12;
                int headH = LH(FSmallB) + 14;
                int[] xs = new int[head.Length + 1];
                xs[0] = M;
                for (int i = 0; i < head.Length; i++) xs[i + 1] = xs[i] + (int)(Width * widths[i]);
                xs[head.Length] = M + Width;
                // Keeps the header together with room for about one row. The header is drawn once
                // and is not repeated after a page break inside the table.
                Ensure(headH * 2);
                using (SolidBrush b = new SolidBrush(Color.FromArgb(241, 243, 249)))
                    _g.FillRectangle(b, M, _y, Width, headH);
                for (int i = 0; i < head.Length; i++)
                    Draw(_g, head[i], FSmallB, Muted, new Rectangle(xs[i] + pad, _y, xs[i + 1] - xs[i] - 2 * pad, headH),
                         TextFormatFlags.VerticalCenter);
                _y += headH;
                for (int r = 0; r < rows.Count; r++)
                {
                    // A row is at least as tall as the header, otherwise as tall as its tallest
                    // wrapped cell plus 7 px above and below. First-column cells are bold.
                    int h = headH;
                    for (int i = 0; i < head.Length; i++)
                        h = Math.Max(h, Measure(rows[r][i], i == 0 ? FBodyB : FBody, xs[i + 1] - xs[i] - 2 * pad) + 14);
                    Ensure(h);
                    for (int i = 0; i < head.Length; i++)
                    {
                        Color c = i == head.Length - 1 && lastColColors != null ? lastColColors[r] : Ink;
                        Draw(_g, rows[r][i], i == 0 ? FBodyB : FBody, c,
                             new Rectangle(xs[i] + pad, _y + 7, xs[i + 1] - xs[i] - 2 * pad, h - 14), TextFormatFlags.Default);
                    }
                    _y += h;
                    using (Pen p = new Pen(Line))
                        _g.DrawLine(p, M, _y, M + Width, _y);
                }
                _y += 8;
            }

            /// <summary>
            /// The 9 px dot is centred on the first text line; the text is indented 30 px and
            /// wrapped at Width − 34.
            /// </summary>
            private void Bullet(string text)
            {
                int h = Measure(text, FBody, Width - 34);
                Ensure(h + 8);
                using (SolidBrush b = new SolidBrush(Brand))
                    _g.FillEllipse(b, M + 6, _y + LH(FBody) / 2 - 4, 9, 9);
                Draw(_g, text, FBody, Ink, new Rectangle(M + 30, _y, Width - 34, h), TextFormatFlags.Default);
                _y += h + 6;
            }

            /// <summary>
            /// Adds up to four tips for areas with wrong checks, in sorted order. It then counts
            /// patterns in the notes of failed checks by substring: formatting applied to a whole
            /// paragraph, a word found zero times (unless the note names an occurrence number),
            /// Excel values typed as plain answers, and questions where some checks passed and some
            /// failed. A timing tip follows when the timer ended a test with wrong answers, and a
            /// closing tip when no other tip applies.
            /// </summary>
            private List<string> Tips(ResultDetails det, List<AreaStat> areas, bool pass, int right, int total)
            {
                List<string> tips = new List<string>();
                int version = det.OfficeVersion;
                int shownAreas = 0;
                foreach (AreaStat a in areas)
                {
                    if (a.Total - a.Ok <= 0) continue;
                    if (shownAreas >= 4) break;
                    shownAreas++;
                    tips.Add(a.Name + " में " + (a.Total - a.Ok) + " गलती: " + QuestionAnalysis.AreaTip(a.Name, _excel, version));
                }

                int wholeParagraph = 0, wordMissing = 0, partlyDone = 0, typedValue = 0;
                if (det.Outcomes != null)
                {
                    foreach (List<CheckOutcome> outs in det.Outcomes)
                    {
                        if (outs == null) continue;
                        int okCount = 0, badCount = 0;
                        foreach (CheckOutcome o in outs)
                        {
                            if (o == null) continue;
                            if (o.Ok) { okCount++; continue; }
                            badCount++;
                            string note = o.Note ?? "";
                            if (note.Contains("poore paragraph par")) wholeParagraph++;
                            if (note.Contains("occurrences=0") && !note.Contains("occurrence #")) wordMissing++;
                            if (_excel && TypedValueNote(note)) typedValue++;
                        }
                        // A question counts as partly done when it has at least one passed and one
                        // failed check.
                        if (okCount > 0 && badCount > 0) partlyDone++;
                    }
                }
                if (wholeParagraph > 0)
                    tips.Add("आपने " + wholeParagraph + " जगह formatting पूरे पैरा पर लगा दी, जबकि सिर्फ बताए गए शब्दों पर लगानी थी। शब्द को mouse से ठीक उतना ही drag करके select करें।");
                if (wordMissing > 0)
                    tips.Add(wordMissing + " जगह बताया गया शब्द पैरा में मिला ही नहीं — text को बदलें या मिटाएँ नहीं, और पैरा का क्रम न बदलें।");
                if (partlyDone > 0)
                    tips.Add(partlyDone + " प्रश्नों में कुछ काम सही थे पर सारे नहीं — प्रश्न का हर हिस्सा (और, फिर, साथ में) पूरा करें, तभी अंक मिलते हैं।");
                if (typedValue > 0)
                    tips.Add("Excel में " + typedValue + " जगह formula की जगह सीधा उत्तर टाइप किया गया — हमेशा = से formula लिखें।");
                if (_d.ByTimer && right < total)
                    tips.Add("समय खत्म हो गया था — आसान प्रश्न पहले करें और किसी एक प्रश्न पर ज़्यादा देर न रुकें।");
                if (tips.Count == 0)
                    tips.Add(pass ? "बहुत अच्छा! सभी हिस्से सही हैं — अब समय कम करके अभ्यास करें।"
                                  : "प्रश्न ध्यान से पढ़ें और हर काम पूरा करें।");
                return tips;
            }

            // A cell note showing a plain value where a formula was expected.
            private static bool TypedValueNote(string note)
            {
                // Matches an absolute cell reference followed by a space and a character that is
                // not '=', '|' or whitespace. "$B$4 120" matches; "$B$4 =SUM(A1:A3)" does not.
                return System.Text.RegularExpressions.Regex.IsMatch(note ?? "", "\\$[A-Z]{1,2}\\$\\d+ [^=|\\s]");
            }

            private int BlockH(Block b, int inner)
            {
                // A boxed block wraps 28 px narrower and adds 20 px of padding, which matches how
                // QuestionCard draws it.
                if (!b.Boxed) return Measure(b.Text, b.Font, inner);
                return Measure(b.Text, b.Font, inner - 28) + 20;
            }

            private void QuestionCard(int i, ResultDetails det)
            {
                // Builds the card's text blocks: the question and, for a wrong answer, the
                // analysis summary, the checks that did succeed, and the guide in a blue box.
                // Analysis helpers that throw give empty text, and an empty summary is replaced by
                // a generic message. A text, outcome list or guide missing at index i counts as
                // empty.
                bool ok = _d.Results[i];
                double marks = _d.MarksFor(i + 1);
                string question = i >= _d.Texts.Count ? "" : (_d.Texts[i] ?? "");
                List<CheckOutcome> outs = det.Outcomes != null && i < det.Outcomes.Count ? det.Outcomes[i] : null;
                string guide = det.Guides != null && i < det.Guides.Count ? (det.Guides[i] ?? "").Trim() : "";
                string wrong = "", done = "";
                if (!ok && outs != null)
                {
                    try { wrong = QuestionAnalysis.WrongSummary(outs, _excel); }
                    catch { wrong = ""; }
                    StringBuilder sb = new StringBuilder();
                    foreach (CheckOutcome o in outs)
                    {
                        if (o == null || !o.Ok || o.Spec == null) continue;
                        string want;
                        try { want = QuestionAnalysis.Want(o.Spec, _excel); }
                        catch { want = ""; }
                        if (want == "") continue;
                        if (sb.Length > 0) sb.Append("\n");
                        sb.Append("✔ ").Append(want).Append(" — सही किया");
                    }
                    done = sb.ToString();
                }
                if (!ok && wrong == "") wrong = "✘ प्रश्न में बताया गया काम पूरा / सही नहीं हुआ।";

                int inner = Width - 44, x = M + 22;
                List<Block> blocks = new List<Block>();
                blocks.Add(new Block(question, FBody, Ink, 10, false));
                if (!ok)
                {
                    blocks.Add(new Block("क्या गलत हुआ:", FSmallB, Bad, 4, false));
                    blocks.Add(new Block(wrong, FBody, Ink, done != "" ? 6 : 12, false));
                    if (done != "") blocks.Add(new Block(done, FBody, Ok, 12, false));
                    if (guide != "")
                    {
                        blocks.Add(new Block("सही तरीका (कैसे करें):", FSmallB, Brand, 4, false));
                        blocks.Add(new Block(guide, FBody, Ink, 6, true));
                    }
                }

                // The head row fits the verdict line or the pill, whichever is taller, plus 20 px.
                int headH = Math.Max(LH(FBodyB), LH(FSmallB) + 6) + 20;
                int cardH = headH;
                // Card height sums each block and its gap, plus 12 px of bottom padding.
                foreach (Block b in blocks) cardH += BlockH(b, inner) + b.Gap;
                cardH += 12;
                // A card that fits on one page is kept whole; a longer one only needs its head.
                if (cardH <= Bottom - 148) Ensure(cardH + 14);
                else Ensure(headH + 120);
                int top = _y;
                // The background is drawn only when the whole card fits from here. A card that
                // breaks across pages still gets its pill and blocks, but no background.
                if (_y + cardH <= Bottom)
                    Round(_g, new Rectangle(M, top, Width, cardH), 14, ok ? SoftGreen : SoftRed,
                          ok ? Color.FromArgb(190, 228, 202) : Color.FromArgb(240, 200, 200));

                int pillH = LH(FSmallB) + 6;
                // The pill is at least 64 px wide, otherwise the label width plus 24.
                Rectangle pill = new Rectangle(x, top + 12, Math.Max(64, TextW(_g, "Q" + (i + 1), FSmallB) + 24), pillH);
                Round(_g, pill, 8, ok ? Ok : Bad, ok ? Ok : Bad);
                Draw(_g, "Q" + (i + 1), FSmallB, Color.White, pill,
                     TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                // Earned marks show up to two decimals, and the question's maximum up to one.
                string verdict = (ok ? "सही ✔   " : "गलत ✘   ") + Earned(i + 1, ok, outs).ToString("0.##") +
                                 " / " + marks.ToString("0.#") + " अंक";
                Draw(_g, verdict, FBodyB, ok ? Ok : Bad,
                     new Rectangle(pill.Right + 16, top + 12, inner - pill.Width - 16, pillH), TextFormatFlags.VerticalCenter);

                // Blocks are drawn through Text and Ensure, so a long card breaks between blocks;
                // a boxed block is measured and moved as a whole.
                _y = top + headH;
                foreach (Block b in blocks)
                {
                    if (!b.Boxed)
                    {
                        Text(b.Text, b.Font, b.Color, x, inner, b.Gap);
                        continue;
                    }
                    int h = Measure(b.Text, b.Font, inner - 28);
                    Ensure(h + 24);
                    Round(_g, new Rectangle(x, _y, inner, h + 20), 10, SoftBlue, Color.FromArgb(198, 222, 252));
                    Draw(_g, b.Text, b.Font, b.Color, new Rectangle(x + 14, _y + 10, inner - 28, h), TextFormatFlags.Default);
                    _y += h + 20 + b.Gap;
                }
                // Sets the cursor to the larger of where the blocks ended and the planned card
                // bottom, then adds 14 px of space before the next card.
                _y = Math.Max(_y, top + cardH) + 14;
            }

            // ─────────────── live test report ───────────────

            public void RenderLive()
            {
                // Draws the cover first, then one section for each part that was in the test and
                // has data. Each section opens its own page.
                NewPage();
                LiveCover();
                if (_live.HasHindi && _live.Hindi != null)
                    TypingSection("हिंदी Typing — Analysis", _live.HindiTitle, _live.Hindi);
                if (_live.HasEnglish && _live.English != null)
                    TypingSection("English Typing — Analysis", _live.EnglishTitle, _live.English);
                if (_live.HasWord && Usable(_live.Word))
                    EffSection("MS Word Efficiency — Analysis", _live.Word);
                if (_live.HasExcel && Usable(_live.Excel))
                    EffSection("MS Excel Efficiency — Analysis", _live.Excel);
                if (_live.HasPpt && Usable(_live.Ppt))
                    EffSection("MS PowerPoint Efficiency — Analysis", _live.Ppt);
                FinishPage();
            }

            private static bool Usable(Data x)
            {
                // A part is rendered only with at least one result, question texts and a marks
                // function, since RenderEfficiency reads all three.
                return x != null && x.Results != null && x.Results.Count > 0 && x.Texts != null && x.MarksFor != null;
            }

            private void LiveCover()
            {
                // Lays out the cover: info table, total box, a table by part, the parts that lost
                // marks, and a pointer to the detail pages. The total shown is marks.Total from
                // LiveApi rather than the sum of the rows, while the maximum and the pass count
                // come from the parts in the test.
                LiveApi.Marks marks = _live.Marks ?? new LiveApi.Marks();
                Text(_live.Custom ? "Create Your Own Test — पूरी Analysis Report" : "Live Test — पूरी Analysis Report",
                     FTitle, Ink, M, Width, 18);
                List<string[]> info = new List<string[]>();
                info.Add(new[] { "नाम", _live.Student ?? "" });
                info.Add(new[] { "Roll No", _live.Roll ?? "" });
                info.Add(new[] { "टेस्ट", _live.TestTitle ?? "" });
                info.Add(new[] { "तारीख", _live.At.ToString("dd MMMM yyyy, dddd  ·  hh:mm tt", CultureInfo.InvariantCulture) });
                if (_live.Custom && !string.IsNullOrEmpty(_live.ExamName)) info.Add(new[] { "Exam", _live.ExamName });
                // The rank is listed only when one was supplied.
                if (_live.Rank > 0) info.Add(new[] { "Rank", _live.Rank + "  (result भेजते समय तक की)" });
                InfoTable(info);
                _y += 14;

                List<PartInfo> parts = Parts();
                int inTest = 0, passed = 0;
                double maxAll = 0;
                List<string> passLine = new List<string>();
                foreach (PartInfo p in parts)
                {
                    if (!p.InTest) continue;
                    inTest++;
                    maxAll += p.Max;
                    passLine.Add(p.Name + " " + p.Pass.ToString("0.##"));
                    // A part passes when its marks reach its pass mark.
                    if (p.Marks >= p.Pass) passed++;
                }
                // The maximum is each part's own (25 in a live test). For example, three parts give 75.
                TotalBox(marks.Total, maxAll, passed, inTest);
                _y += 20;

                Heading("हिस्सेवार अंक");
                List<string[]> rows = new List<string[]>();
                List<Color> colors = new List<Color>();
                foreach (PartInfo p in parts)
                {
                    if (!p.InTest)
                    {
                        // A part not in the test keeps its row, with dashes and a muted note.
                        rows.Add(new[] { p.Name, "—", "इस test में यह हिस्सा नहीं था", "—" });
                        colors.Add(Muted);
                        continue;
                    }
                    bool pass = p.Marks >= p.Pass;
                    rows.Add(new[] { p.Name, p.Marks.ToString("0.##") + " / " + p.Max.ToString("0.##"), p.Summary, pass ? "✔ पास" : "✘ पास नहीं" });
                    colors.Add(pass ? Ok : Bad);
                }
                Table(new[] { "हिस्सा", "अंक", "मुख्य बात", "स्थिति" }, new[] { 0.25, 0.15, 0.42, 0.18 }, rows, colors);
                // Custom tests list each part's pass mark; live tests print the fixed rule of 25
                // marks and 9 to pass.
                Text(_live.Custom ? "पास होने के लिए अंक: " + string.Join("  ·  ", passLine.ToArray()) + "।"
                     : "हर हिस्सा 25 अंक का है, हर हिस्से में पास होने के लिए 9 अंक चाहिए।", FSmall, Muted, M, Width, 10);

                // Collects parts more than 0.01 below their maximum, so rounding leftovers are
                // ignored, and sorts them by marks so the lowest-scoring part comes first.
                List<PartInfo> lost = new List<PartInfo>();
                foreach (PartInfo p in parts)
                    if (p.InTest && p.Max - p.Marks > 0.01) lost.Add(p);
                lost.Sort((a, b) => a.Marks.CompareTo(b.Marks));
                Heading("सबसे पहले किस पर ध्यान दें");
                if (lost.Count == 0)
                    Bullet("बहुत बढ़िया! सभी हिस्सों में पूरे अंक हैं। अब यही स्तर हर test में बनाए रखें।");
                foreach (PartInfo p in lost)
                    Bullet(p.Name + " — " + (p.Max - p.Marks).ToString("0.##") + " अंक कटे।  " + p.Focus);
                _y += 6;
                Text("आगे के पन्नों में हर हिस्से का पूरा विवरण है — typing में हर गलत शब्द (मूल शब्द और आपने क्या टाइप किया), और Word / Excel में हर प्रश्न का सही-गलत, क्या गलत हुआ और सही तरीका।",
                     FSmall, Muted, M, Width, 10);
            }

            private List<PartInfo> Parts()
            {
                // Hindi, English, Word and Excel rows are listed in that order. PowerPoint is
                // added only for custom tests or when it was part of the test.
                LiveApi.Marks marks = _live.Marks ?? new LiveApi.Marks();
                List<PartInfo> parts = new List<PartInfo>
                {
                    Own(TypingPart("हिंदी Typing", _live.HasHindi, marks.Hi, _live.Hindi), _live.MaxHi, _live.PassHi),
                    Own(TypingPart("English Typing", _live.HasEnglish, marks.En, _live.English), _live.MaxEn, _live.PassEn),
                    Own(EffPart("MS Word", _live.HasWord, marks.Word, _live.Word), _live.MaxWord, _live.PassWord),
                    Own(EffPart("MS Excel", _live.HasExcel, marks.Excel, _live.Excel), _live.MaxExcel, _live.PassExcel)
                };
                if (_live.Custom || _live.HasPpt)
                    parts.Add(Own(EffPart("MS PowerPoint", _live.HasPpt, marks.Ppt, _live.Ppt), _live.MaxPpt, _live.PassPpt));
                return parts;
            }

            /// <summary>
            /// A custom test's part takes the exam's own max and pass mark (a max of 0 stays 25).
            /// </summary>
            private PartInfo Own(PartInfo p, double max, double pass)
            {
                // The pass mark is used exactly as given; only the max has a fallback.
                if (_live.Custom) { p.Max = max > 0 ? max : PartMax; p.Pass = pass; }
                return p;
            }

            private PartInfo TypingPart(string name, bool inTest, double marks, TypingGrader.Report r)
            {
                // A part not in the test keeps an empty summary and focus; a missing report gets
                // placeholder text.
                PartInfo part = new PartInfo { Name = name, InTest = inTest, Marks = marks };
                if (!inTest) return part;
                if (r == null)
                {
                    part.Summary = "विवरण उपलब्ध नहीं";
                    part.Focus = "इस हिस्से का अभ्यास करें।";
                    return part;
                }
                part.Summary = "Net " + r.NetWpm.ToString("0") + " WPM  ·  Accuracy " + r.Accuracy.ToString("0.#") +
                               "%  ·  " + r.CorrectWords + " सही शब्द, " + r.TotalErrors + " गलती";
                part.Focus = TypingFocus(r);
                return part;
            }

            private PartInfo EffPart(string name, bool inTest, double marks, Data x)
            {
                // The summary counts correct questions. The focus names up to two areas with wrong
                // checks, else gives a general hint when some answers are wrong, else stays empty.
                // A timer note is added when time ran out with wrong answers.
                PartInfo part = new PartInfo { Name = name, InTest = inTest, Marks = marks };
                if (!inTest) return part;
                if (!Usable(x))
                {
                    part.Summary = "विवरण उपलब्ध नहीं";
                    part.Focus = "इस हिस्से का अभ्यास करें।";
                    return part;
                }
                int right = 0;
                foreach (bool res in x.Results) if (res) right++;
                part.Summary = right + " / " + x.Results.Count + " प्रश्न सही";
                // _excel is switched because AreaStats reads it, and restored in finally so the
                // surrounding report keeps its value.
                bool savedExcel = _excel;
                try
                {
                    _excel = x.Details != null && x.Details.IsExcel;
                    List<AreaStat> areas = AreaStats(x.Details ?? new ResultDetails());
                    List<string> weak = new List<string>();
                    foreach (AreaStat a in areas)
                    {
                        if (a.Total - a.Ok <= 0) continue;
                        weak.Add(a.Name + " (" + (a.Total - a.Ok) + " गलत)");
                        if (weak.Count >= 2) break;
                    }
                    part.Focus = weak.Count > 0
                        ? "कमज़ोर हिस्सा: " + string.Join(", ", weak.ToArray()) + "।"
                        : right < x.Results.Count ? "प्रश्न ध्यान से पढ़ें और हर काम पूरा करें।" : "";
                }
                catch
                {
                    part.Focus = "";
                }
                finally
                {
                    _excel = savedExcel;
                }
                if (x.ByTimer && right < x.Results.Count)
                    part.Focus = (part.Focus + " समय कम पड़ा — आसान प्रश्न पहले करें।").Trim();
                return part;
            }

            private void TotalBox(double got, double max, int passed, int inTest)
            {
                // The message depends on how many parts passed and is empty when no part was in
                // the test. The box is green only when every part in the test passed. The left
                // side shows the total in large type with the maximum rounded to whole marks; the
                // right side shows the message in a 556 px column, starting 520 px in and centred
                // vertically.
                string msg = inTest == 0 ? ""
                    : passed == inTest ? "सभी " + inTest + " हिस्सों में पास — बधाई हो!"
                    : inTest + " में से " + passed + " हिस्सों में पास। जिन हिस्सों में पास नहीं हुए, उनका विवरण आगे है।";
                int leftH = LH(FBig) + LH(FSmall) + 6;
                int msgH = Measure(msg, FBody, Width - 540);
                int h = Math.Max(leftH, msgH) + 44;
                Ensure(h);
                Rectangle box = new Rectangle(M, _y, Width, h);
                bool all = inTest > 0 && passed == inTest;
                Round(_g, box, 16, all ? SoftGreen : SoftBlue,
                      all ? Color.FromArgb(180, 225, 195) : Color.FromArgb(198, 222, 252));
                Draw(_g, got.ToString("0.##") + " / " + max.ToString("0"), FBig, Brand,
                     new Rectangle(box.X + 30, box.Y + 18, 470, LH(FBig)), TextFormatFlags.Default);
                Draw(_g, "कुल अंक", FSmall, Muted,
                     new Rectangle(box.X + 32, box.Y + 18 + LH(FBig) + 2, 470, LH(FSmall)), TextFormatFlags.Default);
                Draw(_g, msg, FBody, Ink,
                     new Rectangle(box.X + 520, box.Y + (h - msgH) / 2, Width - 540, msgH), TextFormatFlags.Default);
                _y += h;
            }

            private void TypingSection(string title, string passageTitle, TypingGrader.Report r)
            {
                // Lays out the passage info, the pass box, the word-count table, tips and the full
                // mistake list. Average word lengths appear only when the passage gives a positive
                // value.
                NewPage();
                Text(title, FTitle, Ink, M, Width, 18);
                List<string[]> info = new List<string[]>();
                info.Add(new[] { "Passage", string.IsNullOrEmpty(passageTitle) ? "—" : passageTitle });
                info.Add(new[] { "लगा समय", r.DurationText + " (मिनट:सेकंड)" });
                info.Add(new[] { "Keystrokes", r.Keystrokes + "   ·   Backspace " + r.Backspaces + " बार" });
                double withoutSpace, withSpace;
                TypingGrader.AvgWordLength(r.PassageText, out withoutSpace, out withSpace);
                if (withoutSpace > 0)
                {
                    info.Add(new[] { "Avg word length (Without Space)", withoutSpace.ToString("0.00") });
                    info.Add(new[] { "Avg word length (With Space)", withSpace.ToString("0.00") });
                }
                InfoTable(info);
                _y += 14;
                TypingBox(r);
                _y += 20;

                Heading("शब्दों का हिसाब");
                List<string[]> rows = new List<string[]>();
                rows.Add(new[] { "Passage के कुल शब्द", r.TotalWords.ToString(), "" });
                rows.Add(new[] { "आपने टाइप किए", r.TypedWords.ToString(), "" });
                rows.Add(new[] { "सही शब्द", r.CorrectWords.ToString(),
                                 "अंक सिर्फ इन्हीं के मिलते हैं — हर सही शब्द " + r.MarksPerWord.ToString("0.####") + " अंक" });
                rows.Add(new[] { "गलत शब्द / spelling", r.FullErrors.ToString(), "शब्द बदल गया, अक्षर छूटा या ज़्यादा लगा" });
                // The capital and small letter row applies to English only, and the row for
                // improperly formed characters to Hindi only.
                if (!r.Hindi)
                    rows.Add(new[] { "Capital / small गलत", r.CapitalErrors.ToString(), "बड़ा-छोटा अक्षर (Shift) गलत" });
                rows.Add(new[] { "Space की गलती", r.SpacingErrors.ToString(), "दो शब्द जोड़ दिए या एक शब्द तोड़ दिया" });
                rows.Add(new[] { "Extra शब्द", r.Additions.ToString(), "जो शब्द passage में नहीं था" });
                if (r.Hindi)
                    rows.Add(new[] { "गलत तरीके से बने अक्षर", r.ImproperTyping.ToString(), "दिखने में सही, पर ज़्यादा / गलत keys से बना" });
                rows.Add(new[] { "बीच में छूटे शब्द", r.Omissions.ToString(), "इनके अंक नहीं मिले (गलती में अलग से नहीं गिने)" });
                rows.Add(new[] { "समय में टाइप नहीं हुए", r.NotTyped.ToString(), "आख़िर का बचा हिस्सा — गलती नहीं, पर अंक भी नहीं" });
                rows.Add(new[] { "कुल गलतियाँ", r.TotalErrors.ToString(), "Error " + r.ErrorPercent.ToString("0.#") + "%" });
                rows.Add(new[] { "Gross / Net WPM", r.GrossWpm.ToString("0") + " / " + r.NetWpm.ToString("0"), "Net = गलत शब्द घटाकर" });
                Table(new[] { "विवरण", "संख्या", "मतलब" }, new[] { 0.34, 0.16, 0.5 }, rows, null);

                Heading("सुधार के लिए सलाह");
                foreach (string tip in TypingTips(r)) Bullet(tip);
                _y += 10;
                MistakeList(r);
            }

            private void TypingBox(TypingGrader.Report r)
            {
                bool pass = r.Pass;
                // Words needed to pass are ceil(PassMarks / MarksPerWord), with MarksPerWord
                // floored at 0.0001 to avoid dividing by zero. A pass mark of 9 at 0.05 per word
                // needs 180 correct words.
                string msg = pass
                    ? "बधाई हो! इस हिस्से में आप पास हैं।"
                    : "पास होने के लिए कम से कम " + (int)Math.Ceiling(r.PassMarks / Math.Max(0.0001, r.MarksPerWord)) +
                      " सही शब्द चाहिए — आपके " + r.CorrectWords + " हैं।";
                int leftH = LH(FBig) + Measure(msg, FBody, 500);
                int statH = LH(FH2) + LH(FSmall) + 6;
                int h = Math.Max(leftH, statH) + 44;
                Ensure(h);
                Rectangle box = new Rectangle(M, _y, Width, h);
                Round(_g, box, 16, pass ? SoftGreen : SoftRed,
                      pass ? Color.FromArgb(180, 225, 195) : Color.FromArgb(240, 195, 195));
                Draw(_g, pass ? "PASS" : "FAIL", FBig, pass ? Ok : Bad,
                     new Rectangle(box.X + 30, box.Y + 18, 400, LH(FBig)), TextFormatFlags.Default);
                Draw(_g, msg, FBody, Ink,
                     new Rectangle(box.X + 32, box.Y + 18 + LH(FBig), 500, Measure(msg, FBody, 500)), TextFormatFlags.Default);
                int x = box.X + 560;
                int colW = (box.Right - 24 - x) / 3;
                int y = box.Y + (h - statH) / 2;
                Stat(x, y, colW, r.Marks.ToString("0.##") + " / " + r.MaxMarks.ToString("0"), "अंक", Brand);
                Stat(x + colW, y, colW, r.NetWpm.ToString("0"), "Net WPM", Ink);
                Stat(x + 2 * colW, y, colW, r.Accuracy.ToString("0.#") + "%", "Accuracy", pass ? Ok : Bad);
                _y += h;
            }

            private static string TypingFocus(TypingGrader.Report r)
            {
                // Picks the error kind with the highest count. List.Sort is not stable, so among
                // equal counts any of them can come first.
                List<KeyValuePair<int, string>> kinds = new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(r.FullErrors, "सबसे ज़्यादा गलत शब्द / spelling (" + r.FullErrors + ")"),
                    new KeyValuePair<int, string>(r.Omissions, "बीच में शब्द छूटे (" + r.Omissions + ")"),
                    new KeyValuePair<int, string>(r.SpacingErrors, "space की गलती (" + r.SpacingErrors + ")"),
                    new KeyValuePair<int, string>(r.CapitalErrors, "capital / small की गलती (" + r.CapitalErrors + ")"),
                    new KeyValuePair<int, string>(r.Additions, "extra शब्द (" + r.Additions + ")"),
                    new KeyValuePair<int, string>(r.ImproperTyping, "गलत तरीके से बने अक्षर (" + r.ImproperTyping + ")")
                };
                kinds.Sort((a, b) => b.Key.CompareTo(a.Key));
                string focus = kinds[0].Key > 0 ? "मुख्य कमी: " + kinds[0].Value + "।" : "";
                // A speed note is added when the words left untyped are at least as many as all
                // errors. With nothing to report, a praise line is returned.
                if (r.NotTyped > 0 && r.NotTyped >= r.TotalErrors)
                    focus = (focus + " समय में " + r.NotTyped + " शब्द बाकी रह गए — speed बढ़ानी है।").Trim();
                if (focus != "") return focus;
                return "शुद्धता अच्छी है — speed बढ़ाने का अभ्यास करें।";
            }

            private static List<string> TypingTips(TypingGrader.Report r)
            {
                // Gives one tip per error kind present, checking the Hindi-only and English-only
                // kinds against r.Hindi.
                List<string> tips = new List<string>();
                int need = (int)Math.Ceiling(r.PassMarks / Math.Max(0.0001, r.MarksPerWord));
                if (!r.Pass)
                    tips.Add("पास होने के लिए " + need + " सही शब्द चाहिए, आपके " + r.CorrectWords + " सही हैं — यानी " +
                             Math.Max(0, need - r.CorrectWords) + " शब्द और सही चाहिए।");
                if (r.FullErrors > 0)
                    tips.Add(r.FullErrors + " शब्द गलत / spelling गलत — जल्दबाज़ी में अक्षर छूटते या बदलते हैं। गति थोड़ी कम रखकर हर शब्द पूरा और सही टाइप करें; नीचे की सूची में अपने गलत शब्द देखकर उन्हें 5-5 बार अलग से टाइप करें।");
                if (r.Omissions > 0)
                    tips.Add(r.Omissions + " शब्द बीच में छूट गए — नज़र passage पर उसी line पर रखें जहाँ आप टाइप कर रहे हैं। Line बदलते समय सबसे ज़्यादा शब्द छूटते हैं।");
                if (r.SpacingErrors > 0)
                    tips.Add(r.SpacingErrors + " जगह space की गलती — हर शब्द के बाद एक ही बार space दबाएँ; दो शब्दों को न जोड़ें, न एक शब्द को तोड़ें।");
                if (!r.Hindi && r.CapitalErrors > 0)
                    tips.Add(r.CapitalErrors + " जगह capital / small अक्षर गलत — नाम, वाक्य का पहला अक्षर और short forms (जैसे RSSB) में Shift सही से दबाएँ।");
                if (r.Additions > 0)
                    tips.Add(r.Additions + " extra शब्द टाइप हुए — जो शब्द passage में नहीं है, वह न जोड़ें और एक ही शब्द दो बार न लिखें।");
                if (r.Hindi && r.ImproperTyping > 0)
                    tips.Add(r.ImproperTyping + " शब्दों में अक्षर गलत तरीके से बने (ज़्यादा keys से) — परीक्षा में यह गलती मानी जाती है। हर अक्षर उसकी सही key से ही बनाएँ।");
                if (r.Hindi && r.RepeatKeyExtra > 0)
                    tips.Add("मात्रा / key " + r.RepeatKeyExtra + " बार दोबारा दबाई गई — एक मात्रा एक ही बार लगाएँ।");
                if (r.NotTyped > 0)
                    tips.Add("समय खत्म होने तक " + r.NotTyped + " शब्द बाकी रह गए — रोज़ 10 मिनट का पूरा passage टाइप करके speed बढ़ाएँ।");
                // The backspace tip fires when backspaces exceed a quarter of the typed words,
                // using integer division. 200 words give a threshold of 50, so 51 backspaces
                // trigger it.
                if (r.TypedWords > 0 && r.Backspaces > r.TypedWords / 4)
                    tips.Add("Backspace " + r.Backspaces + " बार दबाया — बार-बार मिटाने में समय जाता है। शुरुआत में धीमे पर सही टाइप करने की आदत डालें।");
                if (tips.Count == 0)
                    tips.Add("बहुत अच्छा! कोई बड़ी गलती नहीं — अब speed बढ़ाने पर ध्यान दें।");
                return tips;
            }

            private static string CatName(TypingGrader.Cat c)
            {
                // Gives the label for the last column of the mistake table; categories not listed
                // give empty text.
                switch (c)
                {
                    case TypingGrader.Cat.FullError: return "गलत शब्द / spelling";
                    case TypingGrader.Cat.Capitalization: return "Capital / small गलत";
                    case TypingGrader.Cat.Spacing: return "Space की गलती";
                    case TypingGrader.Cat.Omission: return "शब्द छूट गया";
                    case TypingGrader.Cat.Addition: return "Extra शब्द";
                    case TypingGrader.Cat.ImproperTyping: return "गलत तरीके से बना";
                    default: return "";
                }
            }

            private void MistakeList(TypingGrader.Report r)
            {
                // wordNo counts passage words across every result, correct ones included, so each
                // row can name its position. A result with Expected text is numbered before + 1;
                // one without it, an extra word, is placed after the previous word or at the
                // start. Correct and not-typed results produce no row, and after 400 rows the rest
                // are only counted.
                List<string[]> rows = new List<string[]>();
                List<Color> colors = new List<Color>();
                int wordNo = 0, shown = 0, more = 0;
                foreach (TypingGrader.WordResult w in r.Details)
                {
                    if (w == null) continue;
                    int before = wordNo;
                    // Expected can hold more than one word, so its split length is added. If the
                    // first result expects two words, the next one is numbered 3.
                    if (!string.IsNullOrEmpty(w.Expected)) wordNo += TypingGrader.SplitWords(w.Expected).Length;
                    if (w.Category == TypingGrader.Cat.Correct || w.Category == TypingGrader.Cat.NotTyped) continue;
                    if (shown >= MaxMistakeRows)
                    {
                        more++;
                        continue;
                    }
                    shown++;
                    string pos = w.Expected != null ? (before + 1).ToString()
                               : before > 0 ? before + " के बाद" : "शुरू में";
                    string expected = w.Expected ?? "—";
                    string typed = w.Typed ?? "— (छूट गया)";
                    if (w.Category == TypingGrader.Cat.Addition) expected = "— (passage में नहीं)";
                    if (w.Category == TypingGrader.Cat.ImproperTyping && !string.IsNullOrEmpty(w.TypedRaw))
                        typed = typed + "\n(keys: " + w.TypedRaw + ")";
                    rows.Add(new[] { pos, expected, typed, CatName(w.Category) });
                    colors.Add(w.Category == TypingGrader.Cat.Omission ? Amber : Bad);
                }

                // A new page starts when less than 360 px remain, so the heading, note and start
                // of the table stay together.
                if (Bottom - _y < 360) NewPage();
                else _y += 10;
                Heading("हर गलती — कहाँ क्या हुआ");
                if (rows.Count == 0)
                {
                    Text("कोई गलती नहीं मिली।" +
                         (r.NotTyped > 0 ? " (आख़िर के " + r.NotTyped + " शब्द समय में टाइप नहीं हुए।)" : ""),
                         FBody, Ok, M, Width, 10);
                    return;
                }
                Text("\"शब्द नं.\" = passage में वह शब्द कौन-से नंबर पर है।  लाल = गलती,  नारंगी = शब्द छूट गया।" +
                     (r.NotTyped > 0 ? "  आख़िर के " + r.NotTyped + " शब्द समय में टाइप नहीं हुए — वे इस सूची में नहीं हैं।" : ""),
                     FSmall, Muted, M, Width, 12);
                Table(new[] { "शब्द नं.", "मूल शब्द", "आपने टाइप किया", "गलती" }, new[] { 0.14, 0.3, 0.3, 0.26 }, rows, colors);
                if (more > 0)
                    Text("… और " + more + " गलतियाँ (सूची बहुत लंबी थी, इसलिए पहली " + MaxMistakeRows + " ही दिखाई गई हैं)।",
                         FSmall, Muted, M, Width, 10);
            }

            private void EffSection(string title, Data x)
            {
                // Swaps in the part's data, Excel flag and title so that RenderEfficiency and its
                // helpers work on this part. The old values are restored in finally, so the cover
                // and later sections are unaffected.
                Data savedData = _d;
                bool savedExcel = _excel;
                string savedTitle = _effTitle;
                try
                {
                    _d = x;
                    _excel = x.Details != null && x.Details.IsExcel;
                    _effTitle = title;
                    NewPage();
                    RenderEfficiency();
                }
                finally
                {
                    _d = savedData;
                    _excel = savedExcel;
                    _effTitle = savedTitle;
                }
            }

            /// <summary>
            /// One wrapped line queued for vector output. X and Y are the top-left of its ink in
            /// 150-DPI pixels, and W is the width TextRenderer measured, used to fit the outline.
            /// </summary>
            private sealed class Run
            {
                public string Text;
                public Font Font;
                public Color Color;
                public int X;
                public int Y;
                public int W;
            }

            /// <summary>
            /// Check counts for one area; Total − Ok is the wrong count used for sorting and tips.
            /// </summary>
            private sealed class AreaStat
            {
                public string Name;
                public int Ok;
                public int Total;
            }

            /// <summary>
            /// One piece of a question card: Gap is the space after it, and Boxed draws it inside a
            /// padded blue box.
            /// </summary>
            private sealed class Block
            {
                public readonly string Text;
                public readonly Font Font;
                public readonly Color Color;
                public readonly int Gap;
                public readonly bool Boxed;

                public Block(string t, Font f, Color c, int gap, bool boxed)
                {
                    Text = t;
                    Font = f;
                    Color = c;
                    Gap = gap;
                    Boxed = boxed;
                }
            }

            /// <summary>
            /// One row of the live cover. Max and Pass default to 25 and 9, and Own replaces them
            /// for custom tests.
            /// </summary>
            private sealed class PartInfo
            {
                public string Name;
                public bool InTest;
                public double Marks;
                public double Max = PartMax, Pass = PartPass;
                public string Summary = "";
                public string Focus = "";
            }
        }
    }
}
