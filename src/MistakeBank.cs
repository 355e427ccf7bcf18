using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    // Student ki khuli galtiyan: galat type hue shabd aur galat hue prashn (keys "exId:qNo").
    // Sirf ProgressStore likhta hai (har test ke baad); Smart Practice aur My Progress padhte hain.
    // Shabd 2 alag attempts mein sahi type hone par hat-ta hai, prashn sahi hote hi.
    internal static class MistakeBank
    {
        public sealed class WordEntry
        {
            public string w;      // jaisa dikhta / type hota hai (Hindi: Kruti Dev ya Unicode)
            public string u;      // Unicode / saada roop — pehchaan (key) aur naam
            public string c;      // typing group: spell | cap | space | improper
            public int ok;        // kitne alag attempts mein sahi type hua
        }

        private sealed class QEntry
        {
            public List<string> keys = new List<string>();   // galat hue topics (Topics.KeyOf)
            public string at;
        }

        private sealed class Data
        {
            public Dictionary<string, List<WordEntry>> words = new Dictionary<string, List<WordEntry>>();
            public Dictionary<string, Dictionary<string, QEntry>> questions = new Dictionary<string, Dictionary<string, QEntry>>();
        }

        private const int RightRuns = 2;     // itne alag attempts mein sahi = shabd list se bahar

        private static Data _d;
        private static string Dir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        private static string File_ { get { return Path.Combine(Dir, "mistakes.json"); } }

        private static Data D
        {
            get
            {
                // Ek baar load; file na ho ya kharab ho to khaali bank.
                if (_d != null) return _d;
                try { if (File.Exists(File_)) _d = JsonConvert.DeserializeObject<Data>(File.ReadAllText(File_)); }
                catch { }
                if (_d == null) _d = new Data();
                if (_d.words == null) _d.words = new Dictionary<string, List<WordEntry>>();
                if (_d.questions == null) _d.questions = new Dictionary<string, Dictionary<string, QEntry>>();
                return _d;
            }
        }

        private static void Save()
        {
            try { Directory.CreateDirectory(Dir); File.WriteAllText(File_, JsonConvert.SerializeObject(D)); } catch { }
        }

        private static List<WordEntry> Words(string kind)
        {
            List<WordEntry> l;
            if (!D.words.TryGetValue(kind ?? "", out l) || l == null) { l = new List<WordEntry>(); D.words[kind ?? ""] = l; }
            l.RemoveAll(e => e == null || e.u == null);
            return l;
        }

        private static Dictionary<string, QEntry> Questions(string kind)
        {
            Dictionary<string, QEntry> q;
            if (!D.questions.TryGetValue(kind ?? "", out q) || q == null) { q = new Dictionary<string, QEntry>(); D.questions[kind ?? ""] = q; }
            return q;
        }

        /// <summary>Open words of a kind; cat = typing group ("space", "cap", …) or null for all.</summary>
        public static List<WordEntry> OpenWords(string kind, string cat)
        {
            List<WordEntry> res = new List<WordEntry>();
            foreach (WordEntry e in Words(kind))
                if (string.IsNullOrEmpty(cat) || e.c == cat) res.Add(e);
            return res;
        }

        public static int OpenWordCount(string kind) { return Words(kind).Count; }

        /// <summary>Open questions "exId:qNo"; with a focus topic only those that went wrong in it.</summary>
        public static HashSet<string> OpenQuestions(string kind, string focusKey)
        {
            HashSet<string> res = new HashSet<string>();
            foreach (KeyValuePair<string, QEntry> kv in Questions(kind))
                if (string.IsNullOrEmpty(focusKey) || (kv.Value != null && kv.Value.keys != null && kv.Value.keys.Contains(focusKey)))
                    res.Add(kv.Key);
            return res;
        }

        public static int OpenQuestionCount(string kind) { return Questions(kind).Count; }

        // ---------------------------------------------------------- writing (ProgressStore)

        /// <summary>
        /// One typing attempt: words typed wrong join the list; an open word typed right (and not
        /// also wrong) in this attempt earns one right run, and leaves after RightRuns of them.
        /// </summary>
        internal static void NoteTyping(string kind, List<TypingGrader.WordResult> details)
        {
            if (details == null) return;
            try
            {
                Dictionary<string, WordEntry> wrong = new Dictionary<string, WordEntry>();
                HashSet<string> right = new HashSet<string>();
                for (int i = 0; i < details.Count; i++)
                {
                    TypingGrader.WordResult d = details[i];
                    if (d == null || string.IsNullOrEmpty(d.Expected)) continue;
                    if (d.Correct)
                    {
                        right.Add(d.Expected);
                        // Space ki galti wala shabd "a b" do sahi shabdon ke jode se sahi hota hai.
                        TypingGrader.WordResult n = i + 1 < details.Count ? details[i + 1] : null;
                        if (n != null && n.Correct && !string.IsNullOrEmpty(n.Expected)) right.Add(d.Expected + " " + n.Expected);
                        continue;
                    }
                    string cat = GroupOf(d.Category);
                    if (cat == null || wrong.ContainsKey(d.Expected)) continue;
                    wrong[d.Expected] = new WordEntry { w = d.ExpectedRaw ?? d.Expected, u = d.Expected, c = cat };
                }

                List<WordEntry> bank = Words(kind);
                foreach (WordEntry e in bank)
                    if (!wrong.ContainsKey(e.u) && right.Contains(e.u)) e.ok++;
                bank.RemoveAll(e => e.ok >= RightRuns);
                foreach (WordEntry e in wrong.Values)
                    if (!bank.Exists(b => b.u == e.u)) bank.Add(e);
                Save();
            }
            catch (Exception ex) { DialogRescue.Log("mistakes typing: " + ex.Message); }
        }

        /// <summary>Typing group of a word error; null for errors that are not a typed word.</summary>
        private static string GroupOf(TypingGrader.Cat c)
        {
            switch (c)
            {
                case TypingGrader.Cat.FullError: return "spell";
                case TypingGrader.Cat.Capitalization: return "cap";
                case TypingGrader.Cat.Spacing: return "space";
                case TypingGrader.Cat.ImproperTyping: return "improper";
                default: return null;
            }
        }

        /// <summary>
        /// One Office attempt: each question "exId:qNo" with the topic keys it went wrong in, or
        /// null when it was answered right (it then leaves the list).
        /// </summary>
        internal static void NoteQuestions(string kind, Dictionary<string, List<string>> outcome)
        {
            if (outcome == null || outcome.Count == 0) return;
            try
            {
                Dictionary<string, QEntry> open = Questions(kind);
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                foreach (KeyValuePair<string, List<string>> kv in outcome)
                {
                    if (kv.Value == null) open.Remove(kv.Key);
                    else open[kv.Key] = new QEntry { keys = kv.Value, at = now };
                }
                Save();
            }
            catch (Exception ex) { DialogRescue.Log("mistakes office: " + ex.Message); }
        }
    }
}
