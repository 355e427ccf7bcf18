/*
 * Keeps a local archive of finished live and custom tests so their full analysis PDF can be
 * exported later. Save writes two files that share one key. The .dat holds gzip-compressed JSON of
 * the whole LiveData plus frozen per-question marks; the .json holds a small Entry used for
 * listing. All and AllCustom read the entries back newest first, skipping any without a .dat, and
 * Match pairs an entry with a server attempt. Load rebuilds the data and reattaches the MarksFor
 * delegates, and SavePdf writes the PDF on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ObdeLor.OfficeTrainer {
    /// <summary>
    /// Lokal report archive: har live test ka poora analysis data
    /// (PdfReport.LiveData + Word/Excel/PPT marks) save hota hai, taaki
    /// baad mein PDF export kiya ja sake.
    /// Files: %ApplicationData%\ObdeLor\live_reports\
    ///   L{testId}_{yyyyMMdd_HHmmss}.{dat|json} = live test
    ///   C{testId}_{yyyyMMdd_HHmmss}.{dat|json} = custom test
    /// .dat = gzip JSON data, .json = list entry (metadata).
    /// </summary>
    internal static class LiveReportStore {

        // ---------------- save ----------------

        sealed class Blob {
            /// <summary>
            /// Delegates are not serialized, so each section's per-question marks travel in the
            /// three lists below and Restore turns them back into MarksFor.
            /// </summary>
            public PdfReport.LiveData Data;
            public List<double> WordMarks;
            public List<double> ExcelMarks;
            public List<double> PptMarks;
            public int Version = 1;
        }

        /// <summary>
        /// Recomputed on every access as ApplicationData\ObdeLor\live_reports.
        /// </summary>
        static string Dir {
            get {
                string a = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(Path.Combine(a, "ObdeLor"), "live_reports");
            }
        }

        // Delegate-type members (jaise MarksFor) JSON mein skip hote hain.
        sealed class NoDelegates : DefaultContractResolver {
            /// <summary>
            /// Any member whose type is a delegate is marked ignored, so MarksFor is neither
            /// written nor expected when reading.
            /// </summary>
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms) {
                JsonProperty p = base.CreateProperty(member, ms);
                Type t = p.PropertyType;
                if (t != null && typeof(Delegate).IsAssignableFrom(t)) p.Ignored = true;
                return p;
            }
        }

        /// <summary>
        /// Replace makes deserialization overwrite lists a constructor already filled instead of
        /// appending to them; Ignore lets files carrying unknown fields still load.
        /// </summary>
        static readonly JsonSerializerSettings Js = new JsonSerializerSettings {
            ContractResolver = new NoDelegates(),
            DateTimeZoneHandling = DateTimeZoneHandling.Local,
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// Returns false for null data or when any write step throws (logged); it never throws
        /// itself.
        /// </summary>
        public static bool Save(int testId, int attemptId, PdfReport.LiveData d) {
            if (d == null) return false;
            try {
                Directory.CreateDirectory(Dir);
                // An unset At falls back to now, and the same value goes into the Entry so key and
                // listed time agree.
                DateTime at = d.At == DateTime.MinValue ? DateTime.Now : d.At;
                // Key is prefix, test id and seconds-precision time, e.g. live test 42 gives
                // "L42_" plus yyyyMMdd_HHmmss. Two saves of one test in the same second share a
                // key, and the later one replaces the earlier.
                string key = (d.Custom ? "C" : "L") + testId + "_" + at.ToString("yyyyMMdd_HHmmss");

                Blob b = new Blob {
                    Data = d,
                    WordMarks = MarksList(d.Word),
                    ExcelMarks = MarksList(d.Excel),
                    PptMarks = MarksList(d.Ppt)
                };
                // Marks are frozen by MarksList before serializing because the delegate itself is
                // skipped.
                byte[] raw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(b, Js));
                string dat = Path.Combine(Dir, key + ".dat");
                // Written to .tmp first. Disposing the GZipStream before the FileStream flushes
                // the gzip trailer, and only then is the file moved to its real name.
                using (FileStream fs = new FileStream(dat + ".tmp", FileMode.Create, FileAccess.Write)) {
                    using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress)) gz.Write(raw, 0, raw.Length);
                }
                Replace(dat + ".tmp", dat);

                // The .dat is in place before the .json is written, and All skips any listing
                // whose .dat is absent.
                Entry me = new Entry {
                    TestId = testId, AttemptId = attemptId, At = at,
                    TestTitle = d.TestTitle ?? "", Roll = d.Roll ?? "", Student = d.Student ?? "",
                    Marks = d.Marks ?? new LiveApi.Marks(), Rank = d.Rank,
                    Custom = d.Custom,
                    HasHi = d.HasHindi, HasEn = d.HasEnglish, HasWord = d.HasWord,
                    HasExcel = d.HasExcel, HasPpt = d.HasPpt,
                    Exam = d.Custom ? (d.ExamCode ?? ProgressStore.ExamCode()) : null,
                    MaxTotal = d.Custom ? d.MaxTotal() : (25.0 * ((d.HasHindi ? 1 : 0) + (d.HasEnglish ? 1 : 0)
                        + (d.HasWord ? 1 : 0) + (d.HasExcel ? 1 : 0) + (d.HasPpt ? 1 : 0)))
                };
                string json = Path.Combine(Dir, key + ".json");
                File.WriteAllText(json + ".tmp", JsonConvert.SerializeObject(me, Formatting.Indented, Js), Encoding.UTF8);
                Replace(json + ".tmp", json);
                // Size is the uncompressed JSON in whole KB, rounded down.
                Log("live report saved: " + key + " (" + (raw.Length / 1024) + " KB)");
                return true;
            } catch (Exception ex) { Log("live report save fail: " + ex.Message); return false; }
        }

        // ---------------- list / match ----------------

        public static List<Entry> All() {
            return All("L");
        }

        public static List<Entry> AllCustom() {
            return All("C");
        }

        // Sirf wahi custom reports jo current exam code ke hain.
        public static List<Entry> AllCustomForExam() {
            // Untagged custom entries get the current exam code, written back to their .json; if
            // that write fails it is logged and the entry is still kept in memory with the tag.
            string cur = ProgressStore.ExamCode();
            List<Entry> outx = new List<Entry>();
            foreach (Entry e in All("C")) {
                if (e.Exam == null) { e.Exam = cur; try { // untagged custom report: current exam ka tag likh do
                        string j = Path.Combine(Dir, e.Key + ".json");
                        File.WriteAllText(j + ".tmp", JsonConvert.SerializeObject(e, Formatting.Indented, Js), Encoding.UTF8);
                        Replace(j + ".tmp", j);
                    } catch (Exception x) { Log("custom report tag fail: " + x.Message); } }
                if (e.Exam == cur) outx.Add(e);
            }
            return outx;
        }

        /// <summary>
        /// A missing folder gives an empty list; an unreadable file is logged and skipped without
        /// stopping the rest.
        /// </summary>
        static List<Entry> All(string prefix) {
            List<Entry> outx = new List<Entry>();
            try {
                if (!Directory.Exists(Dir)) return outx;
                foreach (string f in Directory.GetFiles(Dir, prefix + "*.json")) {
                    try {
                        string key = Path.GetFileNameWithoutExtension(f);
                        if (!File.Exists(Path.Combine(Dir, key + ".dat"))) continue; // orphan (no data file)
                        Entry e = JsonConvert.DeserializeObject<Entry>(File.ReadAllText(f, Encoding.UTF8), Js);
                        if (e == null) continue;
                        e.Key = key;
                        if (e.Marks == null) e.Marks = new LiveApi.Marks();
                        outx.Add(e);
                    } catch (Exception ex) { Log("live report list skip " + f + ": " + ex.Message); }
                }
            } catch (Exception ex) { Log("live report list fail: " + ex.Message); }
            // Newest first, so the first entry is the latest report.
            outx.Sort((a, b) => b.At.CompareTo(a.At));
            return outx;
        }

        // Pehle attempt id se match; attempt id 0 wale reports ke liye roll-match fallback.
        public static Entry Match(List<Entry> local, int testId, LiveApi.AttemptInfo a) {
            // An exact attempt-id match wins anywhere in the list. The roll fallback considers
            // only entries saved without an attempt id and compares case-insensitively; since
            // lists are newest first, the newest qualifying entry is returned.
            if (local == null || a == null) return null;
            foreach (Entry e in local)
                if (e.TestId == testId && a.Id > 0 && e.AttemptId == a.Id) return e;
            foreach (Entry e in local)
                if (e.TestId == testId && e.AttemptId <= 0 && !string.IsNullOrEmpty(a.Roll)
                    && string.Equals(e.Roll, a.Roll, StringComparison.OrdinalIgnoreCase)) return e;
            return null;
        }

        // ---------------- restore ----------------

        public static PdfReport.LiveData Load(Entry e) {
            // Throws if the .dat is missing, unreadable or holds no data; ExportPdf catches this
            // and shows a message.
            string json;
            using (FileStream fs = new FileStream(Path.Combine(Dir, e.Key + ".dat"), FileMode.Open, FileAccess.Read))
            using (GZipStream gz = new GZipStream(fs, CompressionMode.Decompress))
            using (StreamReader sr = new StreamReader(gz, Encoding.UTF8)) json = sr.ReadToEnd();
            Blob b = JsonConvert.DeserializeObject<Blob>(json, Js);
            if (b == null || b.Data == null) throw new InvalidDataException("report file khaali hai");
            PdfReport.LiveData d = b.Data;
            // Each section needs MarksFor restored here, since it comes back null after
            // deserializing.
            Restore(d.Word, b.WordMarks);
            Restore(d.Excel, b.ExcelMarks);
            Restore(d.Ppt, b.PptMarks);
            // Missing marks fall back to the Entry's copy, then to a fresh empty Marks.
            if (d.Marks == null) d.Marks = e.Marks ?? new LiveApi.Marks();
            return d;
        }

        // ---------------- export (separate PDF, on demand) ----------------

        public static void ExportPdf(IWin32Window owner, Entry e, int rank) {
            PdfReport.LiveData d;
            try { d = Load(e); }
            catch (Exception ex) {
                Log("live report load fail: " + ex);
                MessageBox.Show(owner, "इस attempt की report file पढ़ी नहीं जा सकी।\n\n" + ex.Message,
                    "Report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A positive rank from the caller overrides the stored one; zero or less keeps it.
            if (rank > 0) d.Rank = rank;
            SavePdf(owner, d, e.Custom, e.Roll, e.At);
        }

        /// <summary>A report's PDF where the student picks (LiveResultForm's button too).</summary>
        internal static void SavePdf(IWin32Window owner, PdfReport.LiveData d, bool custom, string roll, DateTime at) {
            // Save As: default jagah Desktop. Cancel = export nahi hota.
            string file;
            using (SaveFileDialog sfd = new SaveFileDialog()) {
                sfd.Title = "पूरी Analysis Report कहाँ save करें?";
                sfd.RestoreDirectory = true; sfd.OverwritePrompt = true;
                sfd.AddExtension = true; sfd.DefaultExt = "pdf";
                sfd.Filter = "PDF file (*.pdf)|*.pdf";
                try { sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop); } catch { }
                // Default name example: custom report for roll "A/12" becomes
                // "MyTest-Report-A-12-" plus yyyyMMdd-HHmm and ".pdf".
                sfd.FileName = (custom ? "MyTest-Report-" : "LiveTest-Report-")
                    + Safe(roll) + "-" + at.ToString("yyyyMMdd-HHmm") + ".pdf";
                if (sfd.ShowDialog(owner) != DialogResult.OK) return;
                file = sfd.FileName;
            }
            // The extension is forced in case the returned name lacks it.
            if (!file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) file += ".pdf";

            Cursor prevc = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            Exception failure = null;
            // The PDF is built on a background thread while this thread pumps messages every 50 ms
            // to keep windows responsive. Any exception is handed back through failure, which is
            // read only after the worker has ended.
            Thread worker = new Thread(() => { try { PdfReport.SaveLive(file, d); } catch (Exception x) { failure = x; } });
            worker.IsBackground = true; worker.Start();
            while (worker.IsAlive) { Application.DoEvents(); Thread.Sleep(50); }
            Cursor.Current = prevc;
            if (failure != null) {
                Log("live report pdf fail: " + failure);
                MessageBox.Show(owner, "Report नहीं बन पाई: " + failure.Message + "\n\n(अगर इसी नाम की PDF पहले से खुली हो तो उसे बंद करके दोबारा कोशिश करें।)",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Process.Start opens the file with its associated program; if that throws, the path
            // is shown instead.
            if (MessageBox.Show(owner, "पूरी Analysis Report save हो गई:\n" + file + "\n\nअभी खोलें?",
                    "Saved", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes) {
                try { Process.Start(file); }
                catch { MessageBox.Show(owner, "PDF खोलने के लिए कोई PDF reader नहीं मिला। File यहाँ है:\n" + file, "Info"); }
            }
        }

        // ---------------- helpers ----------------

        static List<double> MarksList(PdfReport.Data d) {
            // A missing section gives null, which Restore treats like an empty list.
            if (d == null || d.Results == null) return null;
            List<double> l = new List<double>();
            for (int q = 1; q <= d.Results.Count; q++) {
                double m = 0;
                // Questions are numbered from 1; a null delegate or a throwing call leaves that
                // question at 0.
                try { if (d.MarksFor != null) m = d.MarksFor(q); } catch { }
                l.Add(m);
            }
            return l;
        }

        static void Restore(PdfReport.Data d, List<double> marks) {
            if (d == null) return;
            if (marks != null && marks.Count > 0) {
                List<double> copy = marks;
                // The delegate reads the loaded list; numbers outside 1..Count give 0.0.
                d.MarksFor = q => (q >= 1 && q <= copy.Count) ? copy[q - 1] : 0.0;
            } else {
                // Without saved marks the current ResultForm.MarksFor is used, so that section
                // follows today's scheme rather than the one at save time.
                d.MarksFor = DefaultMarks();
            }
            if (d.Texts == null) d.Texts = new List<string>();
            if (d.Results == null) d.Results = new List<bool>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Func<int,double> DefaultMarks() {
            return ResultForm.MarksFor;
        }

        static void Replace(string tmp, string dst) {
            // File.Move does not overwrite, so the target is deleted first; between the two calls
            // no file exists under that name.
            if (File.Exists(dst)) File.Delete(dst);
            File.Move(tmp, dst);
        }

        static string Safe(string s) {
            // Each invalid file-name character becomes "-"; null or empty gives "Test".
            if (string.IsNullOrEmpty(s)) return "Test";
            char[] inv = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder();
            foreach (char ch in s) sb.Append(Array.IndexOf(inv, ch) >= 0 ? '-' : ch);
            return sb.ToString();
        }

        /// <summary>
        /// Logging failures are swallowed so they cannot interrupt a save, list or export.
        /// </summary>
        static void Log(string s) { try { DialogRescue.Log(s); } catch { } }

        // ---------------- metadata entry ----------------

        public sealed class Entry {
            /// <summary>
            /// Stored alone in the .json so reports can be listed and matched without opening the
            /// .dat.
            /// </summary>
            public int TestId, AttemptId, Rank;
            public DateTime At;
            public string TestTitle = "", Roll = "", Student = "";
            public LiveApi.Marks Marks = new LiveApi.Marks();
            public bool Custom; // custom test
            /// <summary>
            /// Not written to the file; All fills it from the file name.
            /// </summary>
            [JsonIgnore]
            public string Key = "";
            public double MaxTotal;
            public bool HasHi, HasEn, HasWord, HasExcel, HasPpt;
            /// <summary>
            /// Null means untagged; AllCustomForExam fills it with the current exam code.
            /// </summary>
            public string Exam; // custom test ka exam code
        }
    }
}
