using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Live Test के वो नतीजे जो server तक नहीं पहुँचे (offline attempt, या Submit नाकाम)।
    /// %APPDATA%\ObdeLor\live_pending.json में रहते हैं; FlushLater अगली बार background में
    /// भेजता है, और जो server ने ले लिया वो list से हट जाता है।
    /// </summary>
    internal static class LivePending
    {
        public sealed class Item
        {
            public string id;          // queue में पहचान के लिए
            public int test;
            public int attempt;        // 0 = offline start, server अभी देगा
            public string roll;
            public string student;
            public LiveApi.Marks marks;
            public string at;          // "yyyy-MM-dd HH:mm:ss"
        }

        sealed class Data
        {
            public List<Item> items = new List<Item>();
        }

        static readonly object Lk = new object();
        static int _flushing;

        static string Dir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        static string File_ { get { return Path.Combine(Dir, "live_pending.json"); } }

        public static void Add(int testId, int attemptId, string roll, string student, LiveApi.Marks marks, DateTime at)
        {
            try
            {
                lock (Lk)
                {
                    Data d = Load();
                    d.items.Add(new Item
                    {
                        id = Guid.NewGuid().ToString("N"), test = testId, attempt = attemptId, roll = roll,
                        student = student, marks = marks ?? new LiveApi.Marks(), at = at.ToString("yyyy-MM-dd HH:mm:ss")
                    });
                    Save(d);
                }
                DialogRescue.Log("live pending: added test " + testId + " roll " + roll);
            }
            catch { }
        }

        /// <summary>छूटे नतीजे background thread पर भेजो; कभी throw नहीं।</summary>
        public static void FlushLater()
        {
            try
            {
                lock (Lk) { if (Load().items.Count == 0) return; }
                // एक समय में एक ही flush
                if (Interlocked.CompareExchange(ref _flushing, 1, 0) != 0) return;
                new Thread(Flush) { IsBackground = true }.Start();
            }
            catch { _flushing = 0; }
        }

        static void Flush()
        {
            try
            {
                List<Item> todo;
                lock (Lk) todo = Load().items;
                var sent = new HashSet<string>();
                foreach (Item it in todo)
                {
                    string err;
                    // network पर lock नहीं रखते, ताकि Add रुके नहीं
                    int rank = LiveApi.Submit(it.test, it.attempt, it.roll, it.student, it.marks, out err);
                    if (rank > 0)
                    {
                        sent.Add(it.id);
                        DialogRescue.Log("live pending: sent test " + it.test + " roll " + it.roll + " rank " + rank);
                    }
                    else DialogRescue.Log("live pending: kept test " + it.test + " roll " + it.roll + " — " + err);
                }
                if (sent.Count == 0) return;
                lock (Lk)
                {
                    Data d = Load();
                    d.items.RemoveAll(i => i == null || sent.Contains(i.id));
                    Save(d);
                }
            }
            catch (Exception e) { DialogRescue.Log("live pending: flush FAIL " + e.Message); }
            finally { _flushing = 0; }
        }

        static Data Load()
        {
            Data d = null;
            try { if (File.Exists(File_)) d = JsonConvert.DeserializeObject<Data>(File.ReadAllText(File_)); }
            catch { }
            if (d == null) d = new Data();
            if (d.items == null) d.items = new List<Item>();
            d.items.RemoveAll(i => i == null);
            return d;
        }

        static void Save(Data d)
        {
            // .tmp में लिखकर बदलो, ताकि आधी लिखी file न बचे
            try
            {
                Directory.CreateDirectory(Dir);
                string tmp = File_ + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(d));
                if (File.Exists(File_)) File.Delete(File_);
                File.Move(tmp, File_);
            }
            catch { }
        }
    }
}
