/*
 * Keeps each exercise's latest and best score, with attempt counts and a favourites list, in one
 * JSON file under the user's AppData folder. The D property loads that file on first use and
 * caches it in _d, and every later read or change goes through that cached object. Record and
 * ToggleFavourite change it and then rewrite the whole file through Save, swallowing any
 * exception. Ago turns a stored stamp into a relative label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    // Single-learner exercise scores: best + latest, keyed by exercise id.
    // Kept device-local (AppData).
    internal static class ScoreStore
    {
        public sealed class Entry
        {
            public double last;
            public double lastMax;
            public string lastOn;      // "yyyy-MM-dd HH:mm"
            public double best;
            public double bestMax;
            public string bestOn;
            public int attempts;
        }

        private sealed class Data
        {
            public Dictionary<string, Entry> scores = new Dictionary<string, Entry>();
            public List<string> favourites = new List<string>();
        }

        private static Data _d;
        private static string Dir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        private static string File_ { get { return Path.Combine(Dir, "scores.json"); } }

        private static Data D
        {
            get
            {
                if (_d != null) return _d;
                // An unreadable or corrupt file leaves _d null, so the store starts empty and the
                // next Save overwrites the file.
                try { if (System.IO.File.Exists(File_)) _d = JsonConvert.DeserializeObject<Data>(System.IO.File.ReadAllText(File_)); }
                catch { }
                if (_d == null) _d = new Data();
                // JSON with explicit null members would leave these null; the guards let callers
                // skip null checks.
                if (_d.scores == null) _d.scores = new Dictionary<string, Entry>();
                if (_d.favourites == null) _d.favourites = new List<string>();
                return _d;
            }
        }

        private static void Save()
        {
            try { Directory.CreateDirectory(Dir); System.IO.File.WriteAllText(File_, JsonConvert.SerializeObject(D)); } catch { }
        }

        /// <summary>
        /// Scores and favourites share this "e"+id key form.
        /// </summary>
        private static string Key(int exerciseId) { return "e" + exerciseId; }

        public static void Record(int exerciseId, double marks, double max)
        {
            try
            {
                if (exerciseId == int.MinValue) return; // synthesized smart practice — no score to keep
            string k = Key(exerciseId);
            Entry e;
            // A stored null entry is replaced as well as a missing one.
            if (!D.scores.TryGetValue(k, out e) || e == null) { e = new Entry(); D.scores[k] = e; }
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            e.attempts++;
            e.last = marks; e.lastMax = max; e.lastOn = now;
            // The first attempt always sets best, even at zero marks; later ties keep the older
            // bestOn. Example: marks 7 then 5 leave best 7 and last 5.
            bool newBest = e.attempts == 1 || marks > e.best;
            if (newBest) { e.best = marks; e.bestMax = max; e.bestOn = now; }
            Save();
            }
            catch { }
        }

        public static Entry Get(int exerciseId)
        {
            Entry e;
            return D.scores.TryGetValue(Key(exerciseId), out e) ? e : null;
        }

        public static bool Attempted(int exerciseId) { Entry e = Get(exerciseId); return e != null && e.attempts > 0; }

        public static bool IsFavourite(int exerciseId) { return D.favourites.Contains(Key(exerciseId)); }
        public static void ToggleFavourite(int exerciseId)
        {
            string k = Key(exerciseId);
            if (D.favourites.Contains(k)) D.favourites.Remove(k); else D.favourites.Add(k);
            Save();
        }

        /// <summary>
        /// Marks show one decimal and max a whole number, e.g. 7.5 and 10 give "7.5 / 10".
        /// </summary>
        public static string ScoreText(double marks, double max) { return marks.ToString("0.0") + " / " + max.ToString("0"); }

        // "2 days ago" style label from the stored stamp.
        public static string Ago(string stamp)
        {
            DateTime t;
            // An empty or unparsable stamp gives "".
            if (!DateTime.TryParse(stamp, out t)) return "";
            TimeSpan s = DateTime.Now - t;
            // Under a minute, or a stamp in the future, shows "1 min ago"; 90 minutes falls
            // through to "1 hours ago".
            if (s.TotalMinutes < 60) return Math.Max(1, (int)s.TotalMinutes) + " min ago";
            if (s.TotalHours < 24) return (int)s.TotalHours + " hours ago";
            if (s.TotalDays < 2) return "yesterday";
            if (s.TotalDays < 14) return (int)s.TotalDays + " days ago";
            // From 14 days, e.g. 20 days gives (int)(20/7) = 2 weeks.
            if (s.TotalDays < 60) return Math.Max(1, (int)(s.TotalDays / 7)) + " weeks ago";
            return t.ToString("dd MMM yyyy");
        }
    }
}
