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
    // Student-side local persistence for the RICH post-exam report of a test-circle
    // attempt.
    //
    // Each report is two files under %AppData%\TypingDaltalia\live_reports:
    //   <key>.json  -> small index entry (test title, roll, time, rank, max total)
    //   <key>.dat   -> the full report blob, gzip-compressed
    // Splitting the heavyweight payload out of the index means building the list
    // parses only tiny JSON — the .dat is touched only when a report is loaded.
    // Delegates (MarksFor) are not serialized; they are rebuilt when a report is
    // loaded.
    //
    // Reports are keyed Custom/Live × TestId × date/time. Every write goes to a
    // temp file first and then replaces the target.
    internal static class LiveReportStore {
        /// <summary>
        /// Resolves to %AppData%\ObdeLor\live_reports. It is evaluated on every access, and Save
        /// creates the folder before writing.
        /// </summary>
        private static string Dir => Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"),
            "live_reports");

        // PdfReport.Data carries MarksFor (a delegate); it cannot be serialized, so
        // it's rebuilt on load: from the captured per-question marks list when one
        // was saved, else the default.
        private static readonly JsonSerializerSettings Js = new JsonSerializerSettings {
            ContractResolver = new NoDelegates(),
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            // Times must round-trip with their local wall-clock, not Utc, so the
            // hh:mm shown on the marksheet matches the one in the PDF.
            DateTimeZoneHandling = DateTimeZoneHandling.Local
        };

        // Serializer that drops any delegate member.
        private sealed class NoDelegates : DefaultContractResolver {
            /// <summary>
            /// Every property whose type derives from Delegate is marked ignored, so MarksFor is
            /// neither written nor read back.
            /// </summary>
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms) {
                var p = base.CreateProperty(member, ms);
                if (p.PropertyType != null && typeof(Delegate).IsAssignableFrom(p.PropertyType))
                    p.Ignored = true;
                return p;
            }
        }

        public sealed class Entry {
            public int TestId;
            public int AttemptId;        // server attempt id
            public DateTime At;
            public int Rank;
            public bool Custom;
            /// <summary>
            /// For example, Hindi plus Word enabled gives 25 × 2 = 50.
            /// </summary>
            public double MaxTotal;      // 25 × number of enabled parts on this paper
            public bool HasHi, HasEn, HasWord, HasExcel;
            public string TestTitle = "";
            public string Roll = "";
            public string Student = "";
            // Per-part marks of the attempt.
            public LiveApi.Marks Marks = new LiveApi.Marks();
            // Bare file name (no extension) of the matching .json + .dat pair.
            [JsonIgnore] public string Key = "";
        }

        // The heavyweight payload: the whole report data, exactly as it is handed
        // to PdfReport.SaveLive for the full-report PDF, plus the per-question
        // marks (`WordMarks` / `ExcelMarks`) so the MarksFor delegates of
        // LiveData.Word / .Excel can be rebuilt instead of being dropped.
        private sealed class Blob {
            /// <summary>
            /// Written into every blob; Load does not check it.
            /// </summary>
            public int Version = 1;
            public PdfReport.LiveData Data;
            // Per-question marks (index q-1), captured at save time.
            public List<double> WordMarks, ExcelMarks;
        }

        // ------------------------------------------------------------------
        //  SAVE
        // ------------------------------------------------------------------
        public static bool Save(int testId, int attemptId, PdfReport.LiveData d) {
            if (d == null) return false;
            try {
                Directory.CreateDirectory(Dir);
                // DateTime.MinValue means no time was set, so the save time is used instead. This
                // time goes into both the key and the index entry.
                DateTime at = d.At == DateTime.MinValue ? DateTime.Now : d.At;

                // A repeat save with the same time overwrites in place.
                string baseKey = (d.Custom ? "C" : "L") + testId + "_"
                               + at.ToString("yyyyMMdd_HHmmss");

                // The per-question marks are captured now, while the delegates still exist,
                // because the serializer drops the delegates themselves.
                var marks = new Blob {
                    Data = d,
                    WordMarks = MarksList(d.Word),
                    ExcelMarks = MarksList(d.Excel)
                };
                byte[] raw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(marks, Js));

                string datPath = Path.Combine(Dir, baseKey + ".dat");
                string datTmp = datPath + ".tmp";
                // The gzip stream must be disposed before Replace runs, so the footer is flushed
                // and the file handle is closed before the move.
                using (var fs = new FileStream(datTmp, FileMode.Create, FileAccess.Write))
                using (var gz = new GZipStream(fs, CompressionMode.Compress))
                    gz.Write(raw, 0, raw.Length);
                // The .dat is written before the .json. A crash in between leaves a .dat with no
                // index, which listing never shows. The reverse order would leave an index
                // pointing at a missing file.
                Replace(datTmp, datPath);

                var entry = new Entry {
                    TestId = testId,
                    AttemptId = attemptId,
                    TestTitle = d.TestTitle ?? "",
                    Roll = d.Roll ?? "",
                    Student = d.Student ?? "",
                    At = at,
                    Marks = d.Marks ?? new LiveApi.Marks(),
                    Rank = d.Rank,
                    Custom = d.Custom,
                    HasHi = d.HasHindi,
                    HasEn = d.HasEnglish,
                    HasWord = d.HasWord,
                    HasExcel = d.HasExcel,
                    MaxTotal = 25 * ((d.HasHindi ? 1 : 0) + (d.HasEnglish ? 1 : 0)
                                     + (d.HasWord ? 1 : 0) + (d.HasExcel ? 1 : 0))
                };
                string jsonPath = Path.Combine(Dir, baseKey + ".json");
                string jsonTmp = jsonPath + ".tmp";
                // Formatting.Indented here, but not for the blob: the index stays readable, while
                // the blob is compressed anyway.
                File.WriteAllText(jsonTmp, JsonConvert.SerializeObject(entry, Formatting.Indented, Js),
                    Encoding.UTF8);
                Replace(jsonTmp, jsonPath);

                Log("live report saved: " + baseKey + " (" + (raw.Length / 1024) + " KB)");
                return true;
            } catch (Exception e) { Log("live report save fail: " + e.Message); return false; }
        }

        // ------------------------------------------------------------------
        //  LIST
        // ------------------------------------------------------------------
        // Only the normal-exam ("L") reports.
        public static List<Entry> All() { return All("L"); }

        // Only the user-created ("C") reports.
        public static List<Entry> AllCustom() { return All("C"); }

        /// <summary>
        /// The prefix must be the same "C" or "L" letter that Save puts first in the key. Any other
        /// prefix lists nothing.
        /// </summary>
        private static List<Entry> All(string prefix) {
            var list = new List<Entry>();
            try {
                if (!Directory.Exists(Dir)) return list;
                // One unreadable entry is logged and skipped, so a single corrupt file does not
                // empty the whole list.
                foreach (var f in Directory.GetFiles(Dir, prefix + "*.json")) {
                    try {
                        string key = Path.GetFileNameWithoutExtension(f);
                        // A json without its .dat is unviewable — skip rather than
                        // surface a button that can only ever fail.
                        if (!File.Exists(Path.Combine(Dir, key + ".dat"))) continue;
                        var e = JsonConvert.DeserializeObject<Entry>(File.ReadAllText(f, Encoding.UTF8), Js);
                        if (e == null) continue;
                        e.Key = key;
                        if (e.Marks == null) e.Marks = new LiveApi.Marks(); // tolerate an old / partial entry
                        list.Add(e);
                    } catch (Exception e) { Log("live report list skip " + f + ": " + e.Message); }
                }
            } catch (Exception e) { Log("live report list fail: " + e.Message); }
            // Sorting by At puts the newest first. Ties keep no defined order, because List.Sort
            // is not stable.
            list.Sort((a, b) => b.At.CompareTo(a.At)); // newest first
            return list;
        }

        // ------------------------------------------------------------------
        //  MATCH — reconcile local history against a fetched attempt. Attempt id
        //  is the key; roll-number is a tie-breaker for an entry that never got
        //  an id recorded.
        // ------------------------------------------------------------------
        public static Entry Match(List<Entry> local, int testId, LiveApi.AttemptInfo a) {
            // Pass one matches on the server attempt id, and only when the fetched id is positive.
            if (local == null || a == null) return null;
            foreach (var e in local)
                if (e.TestId == testId && a.Id > 0 && e.AttemptId == a.Id) return e;
            // Pass two only considers entries that never got an id, and matches them on roll,
            // ignoring case. An empty fetched roll matches nothing.
            foreach (var e in local)
                if (e.TestId == testId && e.AttemptId <= 0 && !string.IsNullOrEmpty(a.Roll)
                    && string.Equals(e.Roll, a.Roll, StringComparison.OrdinalIgnoreCase)) return e;
            return null;
        }

        // ------------------------------------------------------------------
        //  LOAD
        // ------------------------------------------------------------------
        public static PdfReport.LiveData Load(Entry e) {
            string json;
            using (var fs = new FileStream(Path.Combine(Dir, e.Key + ".dat"), FileMode.Open, FileAccess.Read))
            using (var gz = new GZipStream(fs, CompressionMode.Decompress))
            using (var sr = new StreamReader(gz, Encoding.UTF8))
                json = sr.ReadToEnd();
            var blob = JsonConvert.DeserializeObject<Blob>(json, Js);
            if (blob == null || blob.Data == null) throw new InvalidDataException("report file khaali hai");

            var d = blob.Data;
            // Rebuilds MarksFor from the captured list, or falls back to the default. It also
            // replaces null lists with empty ones so the PDF code can index them.
            Restore(d.Word, blob.WordMarks);
            Restore(d.Excel, blob.ExcelMarks);
            // A blob without marks borrows the ones from the index entry.
            if (d.Marks == null) d.Marks = e.Marks ?? new LiveApi.Marks();
            return d;
        }

        // ------------------------------------------------------------------
        //  SAVE PDF (file dialog + background save)
        // ------------------------------------------------------------------
        public static void ExportPdf(IWin32Window owner, Entry e, int rank) {
            PdfReport.LiveData d;
            try { d = Load(e); }
            catch (Exception ex) {
                Log("live report load fail: " + ex);
                MessageBox.Show(owner, "इस attempt की report file पढ़ी नहीं जा सकी।\n\n" + ex.Message,
                    "Report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A rank of zero or less keeps the rank that was stored at save time.
            if (rank > 0) d.Rank = rank; // prefer the live-refreshed standing

            string file;
            using (var sd = new SaveFileDialog()) {
                sd.Title = "पूरी Analysis Report कहाँ save करें?";
                sd.RestoreDirectory = true; sd.OverwritePrompt = true; sd.AddExtension = true;
                sd.DefaultExt = "pdf"; sd.Filter = "PDF file (*.pdf)|*.pdf";
                try { sd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop); } catch { }
                sd.FileName = (e.Custom ? "MyTest-Report-" : "LiveTest-Report-") + Safe(e.Roll)
                            + "-" + e.At.ToString("yyyyMMdd-HHmm") + ".pdf";
                if (sd.ShowDialog(owner) != DialogResult.OK) return;
                file = sd.FileName;
            }
            // This guards against a name typed without .pdf, in case AddExtension did not add it.
            if (!file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) file += ".pdf";

            Cursor prev = Cursor.Current; Cursor.Current = Cursors.WaitCursor;
            Exception err = null;
            // The PDF is written on a background thread while the UI keeps pumping.
            var worker = new Thread(() => {
                try { PdfReport.SaveLive(file, d); }
                catch (Exception ex) { err = ex; }
            });
            worker.IsBackground = true;
            worker.Start();
            // Polling with DoEvents every 50 ms keeps the window repainting without making the
            // method async. The owner can still receive input while the loop runs.
            while (worker.IsAlive) {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Cursor.Current = prev;

            if (err != null) {
                Log("live report pdf fail: " + err);
                MessageBox.Show(owner, "Report नहीं बन पाई: " + err.Message
                    + "\n\n(अगर इसी नाम की PDF पहले से खुली हो तो उसे बंद करके दोबारा कोशिश करें।)",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (MessageBox.Show(owner, "पूरी Analysis Report save हो गई:\n" + file + "\n\nअभी खोलें?",
                    "Saved", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes) {
                try { Process.Start(file); }
                catch { MessageBox.Show(owner, "PDF खोलने के लिए कोई PDF reader नहीं मिला। File यहाँ है:\n" + file, "Info"); }
            }
        }

        // ------------------------------------------------------------------
        //  HELPERS
        // ------------------------------------------------------------------
        // Captures the per-question marks so the MarksFor delegate can be rebuilt
        // on load.
        private static List<double> MarksList(PdfReport.Data d) {
            if (d == null || d.Results == null) return null;
            var l = new List<double>();
            // Questions are 1-based. Index q-1 in the list holds question q's marks. A missing or
            // throwing delegate records 0 for that question.
            for (int q = 1; q <= d.Results.Count; q++) {
                double m = 0;
                try { if (d.MarksFor != null) m = d.MarksFor(q); } catch { }
                l.Add(m);
            }
            return l;
        }

        private static void Restore(PdfReport.Data d, List<double> marks) {
            if (d == null) return;
            if (marks != null && marks.Count > 0) {
                var copy = marks;
                // Questions outside 1..Count score 0, matching how the list was built.
                d.MarksFor = q => (q >= 1 && q <= copy.Count) ? copy[q - 1] : 0.0;
            } else {
                d.MarksFor = DefaultMarks();
            }
            if (d.Texts == null) d.Texts = new List<string>();
            if (d.Results == null) d.Results = new List<bool>();
        }

        /// <summary>
        /// NoInlining keeps this reference to ResultForm.MarksFor in its own method frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private static Func<int, double> DefaultMarks() { return ResultForm.MarksFor; }

        private static void Replace(string tmp, string dst) {
            // File.Move on this framework cannot overwrite, so the target is deleted first. A
            // crash between the two steps leaves only the .tmp file.
            if (File.Exists(dst)) File.Delete(dst);
            File.Move(tmp, dst);
        }
        private static string Safe(string s) {
            // Null or an empty roll gives "Test", so the suggested file name never has an empty
            // part.
            if (string.IsNullOrEmpty(s)) return "Test";
            var bad = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder();
            foreach (char c in s) sb.Append(Array.IndexOf(bad, c) >= 0 ? '-' : c);
            return sb.ToString();
        }
        private static void Log(string s) { try { DialogRescue.Log(s); } catch { } }
    }
}
