using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    // Builds one sitting out of the weakest topics in the exercise bank — and, for Word,
    // MERGES the weak tasks of SEVERAL exercises into one exam-like paper with fresh q_nos.
    //
    // A merged Word set concatenates every chosen exercise's paragraphs and shifts each
    // spec's paragraph references by the paragraph count of the exercises BEFORE it.
    // Every q_no is renumbered 1..N so the paper reads as ONE exam.
    //
    // SAFETY (Word): a task that is not paragraph-relative takes part only if it mentions
    // no paragraph; a paragraph-relative task takes part only if every paragraph number it
    // refers to sits inside its own exercise.
    //
    // Excel keeps one exercise per sitting.
    internal static class SmartPractice
    {
        public sealed class Set
        {
            public ExerciseInfo Ex;
            public int Minutes;
            public int Sources;                                   // how many exercises were merged
            public int Questions;                                 // renumbered q_nos in the paper
            public List<string> TopicNames = new List<string>();  // short labels, strongest first
        }

        private sealed class Group
        {
            public ExerciseInfo Ex;
            public int Order;
            public int Q;
            public List<QuestionSpec> Specs;
            public string MainKey;
            public double Score;
            public bool Safe;
            public HashSet<string> Keys = new HashSet<string>();
            public List<string> Uniq = new List<string>();
        }

        // How many questions a sitting should carry.
        private const int Target = 12;
        private const int MaxSources = 3;   // exercises merged into one Word paper
        private const int PerSource = 6;    // at most this many questions come from one exercise
        private const int PerTopic = 4;     // any single topic may add at most this many questions

        // -- the picker: topic weakness + freshness, priority for failed tasks ------------

        public static Set Build(string kind, List<ExerciseInfo> pool, string focusKey)
        {
            bool excel = kind == "excel";
            List<ProgressStore.Attempt> all = ProgressStore.All();
            List<ProgressStore.Weak> weak = ProgressStore.OfficeWeak(all, kind);

            // Requested topic first, then the recorded weak topics; at most eight.
            List<string> order = new List<string>();
            if (!string.IsNullOrEmpty(focusKey)) order.Add(focusKey);
            foreach (ProgressStore.Weak w in weak)
                if (!order.Contains(w.Key)) order.Add(w.Key);
            if (order.Count == 0) return null;
            // Capped at eight because the priority tables below have exactly eight slots.
            if (order.Count > 8) order.RemoveRange(8, order.Count - 8);

            // Decreasing priorities. The requested focus topic outweighs everything.
            double[] pri = new double[] { 10, 7, 5, 4, 3, 2, 2, 2 };
            // With a focus topic, slot 0 gets 14 against 5 for the next, so focus tasks dominate
            // every total.
            if (!string.IsNullOrEmpty(focusKey)) pri = new double[] { 14, 5, 4, 3, 2, 2, 2, 2 };
            Dictionary<string, double> priBy = new Dictionary<string, double>();
            for (int i = 0; i < order.Count; i++) priBy[order[i]] = pri[i];

            HashSet<string> misses = ProgressStore.Misses(all, kind);
            HashSet<int> recent = ProgressStore.RecentExercises(all, kind, 3); // latest finished sittings

            // One entry per exercise, holding its tasks grouped by q_no.
            var byEx = new List<KeyValuePair<ExerciseInfo, List<Group>>>();
            foreach (ExerciseInfo ex in pool)
            {
                if (ex == null || ex.id <= 0 || ex.type != kind || !ex.HasContent) continue;
                bool mergeable = !excel && MergeableDoc(ex);
                var groups = new List<Group>();
                int order2 = 0;
                foreach (List<QuestionSpec> specs in ProgressStore.Groups(ex.questions))
                {
                    var g = new Group { Ex = ex, Order = order2++, Q = specs[0].q_no, Specs = specs };
                    double best = 0;
                    foreach (QuestionSpec s in specs)
                    {
                        string k = Topics.KeyOf(s, excel);
                        g.Keys.Add(k);
                        double pr;
                        if (!priBy.TryGetValue(k, out pr)) continue;
                        g.Score += pr;
                        if (pr > best) { best = pr; g.MainKey = k; }
                    }
                    // Tasks outside every listed topic stay in the list with score 0, which keeps
                    // Order aligned with the exercise's own task sequence.
                    if (g.Score <= 0) { groups.Add(g); continue; }      // not a weak-topic task
                    // Example: a focus-topic task (14) that was failed before becomes 18, and 14.4
                    // if the exercise was also recent.
                    if (misses.Contains(ex.id + ":" + g.Q)) g.Score += 4; // failed it before
                    // Freshness demotion — exercises attempted in the last 3 finished sittings
                    // sink below untouched work; they are demoted, never barred.
                    if (recent.Contains(ex.id)) g.Score *= 0.8;
                    // Safe is only computed for scored tasks; zero-score groups keep Safe false
                    // and empty Uniq.
                    g.Safe = !excel && mergeable && SafeToMerge(g, ex.paragraphs.Count);
                    groups.Add(g);
                }
                byEx.Add(new KeyValuePair<ExerciseInfo, List<Group>>(ex, groups));
            }

            // Word prefers a merged paper; Excel — and Word when merging would yield
            // too little — falls back to the single-exercise sitting.
            List<List<Group>> chosen = excel ? null : PickMerged(byEx);
            // A merged paper with fewer than MinMerged (4) tasks is dropped in favour of the
            // single-exercise sitting.
            if (chosen == null || Count(chosen) < MinMerged) chosen = PickSingle(byEx, excel);
            if (chosen == null || Count(chosen) == 0) return null;

            return Assemble(kind, chosen, order);
        }

        // -- selection -------------------------------------------------------------------

        // Take whole exercises, best first, PerSource tasks each, until the target fills —
        // but at most MaxSources exercises.
        private const int MinMerged = 4;

        private static List<List<Group>> PickMerged(List<KeyValuePair<ExerciseInfo, List<Group>>> byEx)
        {
            // chunk value is the sum of its six best scores
            var chunksByEx = new List<KeyValuePair<double, List<Group>>>();
            foreach (var kv in byEx)
            {
                var chunk = new List<Group>();
                foreach (Group g in kv.Value)
                    if (g.Score > 0 && g.Safe) chunk.Add(g);
                if (chunk.Count == 0) continue;
                chunk.Sort((a, b) => b.Score.CompareTo(a.Score));
                double total = 0;
                // Ranking uses only the top six, matching PerSource, so a long tail of weak tasks
                // does not inflate an exercise.
                for (int i = 0; i < chunk.Count && i < 6; i++) total += chunk[i].Score;
                chunksByEx.Add(new KeyValuePair<double, List<Group>>(total, chunk));
            }
            chunksByEx.Sort((a, b) => b.Key.CompareTo(a.Key));

            var blocks = new List<List<Group>>();
            var used = new HashSet<string>();           // one question per check type per sitting
            var perTopic = new Dictionary<string, int>(); // per-topic cap
            int count = 0;
            foreach (KeyValuePair<double, List<Group>> ch in chunksByEx)
            {
                if (blocks.Count >= MaxSources || count >= Target) break;
                var block = new List<Group>();
                foreach (Group g in ch.Value)
                {
                    // Counting block.Count with count keeps the whole paper at Target (12) even
                    // when the block is cut short.
                    if (block.Count >= PerSource || count + block.Count >= Target) break;
                    bool clash = false;
                    // Uniq holds the non-paragraph check types (all table_* folded into "table"),
                    // so each such check appears once per paper.
                    foreach (string k in g.Uniq) if (used.Contains(k)) { clash = true; break; }
                    if (clash) continue;
                    int tc;
                    // Tasks with no MainKey share the "" bucket, so they too are capped at
                    // PerTopic.
                    perTopic.TryGetValue(g.MainKey ?? "", out tc);
                    if (tc >= PerTopic) continue;
                    block.Add(g);
                    foreach (string k in g.Uniq) used.Add(k);
                    perTopic[g.MainKey ?? ""] = tc + 1;
                }
                if (block.Count == 0) continue;
                // Picked by score, printed in source order so tasks that build on earlier steps
                // still follow them.
                block.Sort((a, b) => a.Order.CompareTo(b.Order)); // source order inside a block
                blocks.Add(block);
                count += block.Count;
            }
            return blocks;
        }

        // The single richest exercise, its best weak-topic tasks up to the target.
        private static List<List<Group>> PickSingle(List<KeyValuePair<ExerciseInfo, List<Group>>> byEx, bool excel)
        {
            // score each exercise: its top tasks by priority
            List<Group> best = null;
            double bestTotal = 0;
            foreach (var kv in byEx)
            {
                var chunk = new List<Group>();
                foreach (Group g in kv.Value)
                    if (g.Score > 0) chunk.Add(g);                 // weak-topic tasks only
                if (chunk.Count == 0) continue;
                chunk.Sort((a, b) => b.Score.CompareTo(a.Score));
                double total = 0;
                // Summed up to Target rather than PerSource, since this sitting draws from one
                // exercise only.
                for (int i = 0; i < chunk.Count && i < Target; i++) total += chunk[i].Score;
                // Strictly greater, so on a tie the earlier exercise in the pool wins.
                if (total > bestTotal) { bestTotal = total; best = chunk; }
            }
            if (best == null) return null;
            var picked = new List<Group>();
            for (int i = 0; i < best.Count && picked.Count < Target; i++) picked.Add(best[i]);

            if (excel)
            {   // pull along the earlier tasks that build the data, keeping their own q_nos
                // Every picked group comes from the same exercise, so the first one names the
                // host.
                ExerciseInfo host = picked[0].Ex;
                List<Group> hostAll = null;
                foreach (var kv in byEx) if (kv.Key == host) { hostAll = kv.Value; break; }
                int need = -1;
                foreach (Group g in picked)
                    if (DataDependent(g)) need = Math.Max(need, g.Order);   // latest data-dependent task
                if (hostAll != null && need >= 0)
                    foreach (Group g in hostAll)
                        if (g.Order < need && !picked.Contains(g) && MakesData(g)) picked.Add(g);
            }
            picked.Sort((a, b) => a.Order.CompareTo(b.Order));
            return new List<List<Group>> { picked };
        }

        private static int Count(List<List<Group>> c)
        {
            int n = 0;
            if (c != null) foreach (List<Group> b in c) n += b.Count;
            return n;
        }

        // -- merge safety ---------------------------------------------------------------

        // A document can be merged only if every paragraph is a single plain line
        // without table markers.
        private static bool MergeableDoc(ExerciseInfo ex)
        {
            if (ex.paragraphs == null || ex.paragraphs.Count == 0) return false;
            foreach (string p in ex.paragraphs)
            {
                if (p == null) return false;
                if (p.IndexOf("[[TABLE", StringComparison.OrdinalIgnoreCase) >= 0
                    || p.IndexOf("[[/TABLE", StringComparison.OrdinalIgnoreCase) >= 0) return false;
                // Multi-line paragraphs would change the paragraph count after concatenation,
                // breaking the shifted numbers.
                if (p.IndexOf('\r') >= 0 || p.IndexOf('\n') >= 0) return false;
            }
            return true;
        }

        // Check types whose target is a paragraph.
        internal static bool ParaDependent(string t)
        {
            return t.EndsWith("_para") || t.EndsWith("_phrase")
                || t == "replace_word" || t == "para_contains" || t == "line_break_added";
        }

        private static bool SafeToMerge(Group g, int paraCount)
        {
            bool dependent = false;
            var found = new HashSet<int>();
            foreach (QuestionSpec s in g.Specs)
            {
                string t = (s.check_type ?? "").Trim();
                if (t == "" || Unsafe.Contains(t)) return false;
                if (ParaDependent(t))
                {
                    dependent = true;
                    // A para_no outside this exercise would point into a neighbouring exercise
                    // once merged.
                    if (s.para_no < 1 || s.para_no > paraCount) return false;
                    found.Add(s.para_no);
                }
                else
                {
                    // All table_* checks share one uniqueness key, so one table task at most per
                    // merged paper.
                    string ut = t.StartsWith("table_") ? "table" : t;
                    if (!g.Uniq.Contains(ut)) g.Uniq.Add(ut);
                    // page_columns/column_line_between are document-wide: a task that names
                    // a paragraph cannot be re-scoped
                    if (t == "page_columns" || t == "column_line_between")
                        if (Mentions(s.text)) return false;
                }
            }
            string text = g.Specs[0].text ?? "";
            // Only the first spec's text is read here; a task that is not paragraph-relative must
            // not name any paragraph.
            if (!dependent) return !Mentions(text);
            // paragraph-relative: every number the task text names must lie inside the
            // exercise, and every targeted paragraph must be named in it
            if (RxOrdinal.IsMatch(text) || RxWhole.IsMatch(text)) return false; // "पहले/अंतिम/each paragraph" cannot be shifted
            HashSet<int> nums;
            // Offset 0 leaves the text unchanged; the call is made only to collect the numbers
            // named.
            Rewrite(text, 0, out nums);
            foreach (int n in nums) if (n < 1 || n > paraCount) return false;   // would go out of range
            foreach (int n in found) if (!nums.Contains(n)) return false;       // target paragraph not named
            // every other spec's own text must stay within range too
            foreach (QuestionSpec sp in g.Specs)
                if ((sp.text ?? "") != text)
                {
                    HashSet<int> ss;
                    Rewrite(sp.text ?? "", 0, out ss);
                    foreach (int n in ss) if (n < 1 || n > paraCount) return false;
                }
            return true;
        }

        private static bool Mentions(string text)
        {
            return RxPara.IsMatch(text ?? "") || RxOrdinal.IsMatch(text ?? "");
        }

        // Add <offset> to every number that directly follows a paragraph word, and report
        // what was found.
        internal static string Rewrite(string text, int offset, out HashSet<int> found)
        {
            var set = new HashSet<int>();
            string t = RxPara.Replace(text ?? "", delegate (Match m)
            {
                // Group 3 is the first number after the paragraph word; group 4 holds any list or
                // range that follows it.
                int n = ParseDigits(m.Groups[3].Value);
                set.Add(n);
                // Example: "para 2 और 3" with offset 5 becomes "para 7 और 8", and found is {2, 3}.
                string rest = Regex.Replace(m.Groups[4].Value, @"\d+", delegate (Match x)
                {
                    int k = ParseDigits(x.Value);
                    set.Add(k);
                    return (k + offset).ToString();
                });
                return m.Groups[1].Value + m.Groups[2].Value + (n + offset).ToString() + rest;
            });
            found = set;
            return t;
        }

        // Reads a run of decimal digits from any script that \d matches.
        private static int ParseDigits(string digits)
        {
            int n = 0;
            foreach (char c in digits) n = checked(n * 10 + (int)char.GetNumericValue(c));
            return n;
        }

        // -- ordering / sizing -----------------------------------------------------------

        private static bool DataDependent(Group g)
        {
            foreach (QuestionSpec s in g.Specs)
            {
                string t = s.check_type ?? "";
                if (t == "sort_applied" || t == "sort_by" || t == "filter_applied" || t == "autofilter_added"
                    || t == "subtotal_added" || t.StartsWith("chart") || t.Contains("conditional")
                    || t == "cf_rule" || t == "cell_data_bar" || t == "cell_color_scale" || t == "cell_icon_set"
                    || t == "pivot_added" || t == "cell_display" || t == "cell_value")
                    return true;
            }
            return false;
        }

        private static bool MakesData(Group g)
        {
            foreach (QuestionSpec s in g.Specs)
            {
                string t = s.check_type ?? "";
                if (t.StartsWith("cell_formula") || t == "cell_value") return true;
            }
            return false;
        }

        private static Set Assemble(string kind, List<List<Group>> blocks, List<string> order)
        {
            bool excel = kind == "excel";
            var ex = new ExerciseInfo
            {
                id = int.MinValue, type = kind, is_free = true,
                paragraphs = new List<string>(), questions = new List<QuestionSpec>(),
                Origins = new Dictionary<int, int[]>()
            };
            // WORD paragraphs CONCATENATE across chosen exercises, so every spec's
            // para_no and the paragraph numbers in its text shift by the paragraphs
            // already added. EXCEL and single-block sittings keep the original layout.
            int offset = 0, q = 0;
            var topics = new List<string>();
            foreach (List<Group> block in blocks)
            {
                ExerciseInfo src = block[0].Ex;
                if (excel || blocks.Count == 1)
                {
                    // Single-block and Excel sittings take only the first source's paragraphs, so
                    // no numbers are shifted.
                    if (ex.paragraphs.Count == 0) ex.paragraphs.AddRange(src.paragraphs);
                }
                else ex.paragraphs.AddRange(src.paragraphs);
                foreach (Group g in block)
                {
                    q++;
                    // Origins maps each new q_no to {source exercise id, original q_no} for
                    // tracing results back.
                    ex.Origins[q] = new[] { src.id, g.Q };
                    foreach (QuestionSpec s in g.Specs)
                    {
                        HashSet<int> sf;
                        // Word text is rewritten only when offset is positive, so the first block
                        // and unmerged sittings keep their wording.
                        string txt = offset <= 0 ? (s.text ?? "") : Rewrite(s.text ?? "", offset, out sf);
                        ex.questions.Add(new QuestionSpec
                        {
                            q_no = q,
                            text = txt,
                            check_type = s.check_type,
                            para_no = s.para_no > 0 ? s.para_no + offset : s.para_no,
                            phrase = s.phrase, value1 = s.value1
                        });
                    }
                    if (g.MainKey != null && !topics.Contains(g.MainKey)) topics.Add(g.MainKey);
                }
                // The offset grows by the whole source's paragraph count because every paragraph
                // is appended, not just the targeted ones.
                if (!excel && blocks.Count > 1) offset += src.paragraphs.Count; // single-block Word keeps original layout
            }

            // Order topics by their priority (requested focus first, then recorded
            // weakness), so the strongest prints first.
            topics.Sort((a, b) => order.IndexOf(a).CompareTo(order.IndexOf(b)));
            var names = new List<string>();
            foreach (string k in topics) names.Add(Short(Topics.NameOf(k)));
            ex.title = "Smart Practice — " + (names.Count > 0
                ? string.Join(", ", names.GetRange(0, Math.Min(2, names.Count)).ToArray()) : (excel ? "Excel" : "Word"))
                + (names.Count > 2 ? " +" + (names.Count - 2) : "");

            // Example: 12 questions give ceil(9.6)+3 = 13 minutes, then clamped to 5..20.
            int mins = (int)Math.Ceiling(q * 0.8) + 3;
            return new Set { Ex = ex, Minutes = Math.Max(5, Math.Min(20, mins)), Sources = blocks.Count, Questions = q, TopicNames = names };
        }

        // Typing Hindi/English: force the REAL wrongly-typed words back in. Each one appears
        // several times and the later copies are shuffled, so the learner meets the same
        // word in a different place.
        public static Set BuildTyping(string kind)
        {
            bool hi = kind == "typing_hi";
            List<ProgressStore.WordStat> w = ProgressStore.WrongWords(ProgressStore.All(), kind, 30);
            if (w.Count == 0) return null;
            var toks = new List<string>();
            foreach (ProgressStore.WordStat s in w)       // rank order first
                for (int i = 0; i < 3; i++) toks.Add(s.Raw);
            var rnd = new Random(Environment.TickCount);
            for (int pass = 0; pass < 2; pass++)          // shuffled copies, twice
            {
                var copy = new List<string>();
                foreach (ProgressStore.WordStat s in w) copy.Add(s.Raw);
                for (int i = copy.Count - 1; i > 0; i--)
                {
                    // Fisher–Yates: j is drawn from 0..i inclusive, which gives an unbiased
                    // shuffle.
                    int j = rnd.Next(i + 1);
                    string tmp = copy[i]; copy[i] = copy[j]; copy[j] = tmp;
                }
                toks.AddRange(copy);
            }
            var names = new List<string>();
            foreach (ProgressStore.WordStat s in w) names.Add(s.Uni);
            var ex = new ExerciseInfo {
                id = int.MinValue, type = kind, is_free = true,
                title = "Smart Practice — गलत शब्द (" + (hi ? "हिंदी" : "English") + ")",
                paragraphs = new List<string> { string.Join(" ", toks.ToArray()) },
                questions = new List<QuestionSpec>()
            };
            // About 20 tokens per minute, clamped to 3..10; e.g. 30 words give 150 tokens, which
            // is 8 minutes.
            return new Set { Ex = ex, Minutes = Math.Max(3, Math.Min(10, (int)Math.Ceiling(toks.Count / 20.0))), Sources = 1, Questions = w.Count, TopicNames = names };
        }

        private static string Short(string name)
        {   // "Interval track — Next page" -> "Next page"
            int p = name.IndexOf(" — ", StringComparison.Ordinal);
            // Skips the three-character " — " separator; a name without it is returned whole.
            return p < 0 ? name : name.Substring(p + 3);
        }

        // checks whose result depends on GLOBAL document state — a merged host document
        // could let them pass where a single exercise failed (or vice versa).
        private static readonly HashSet<string> Unsafe = new HashSet<string>
        {
            "paras_sorted", "page_break_added", "section_break_added", "column_break_added",
            "drop_cap_para", "toc_added", "word_count_min", "para_count_min"
        };
        private static readonly Regex RxPara = new Regex(
            @"(पैराग्राफ|पैरा|अनुच्छेद|Paragraph|paragraph|Para|para)(\s*(?:नं\.?|नंबर|संख्या|no\.?)?\s*)(\d+)((?:\s*(?:,|और|तथा|व|से|एवं|-|–|to|and|&)\s*\d+)*)", RegexOptions.CultureInvariant);
        private static readonly Regex RxOrdinal = new Regex(
            @"(पहले|प्रथम|दूसरे|द्वितीय|तीसरे|तृतीय|चौथे|पाँचवें|पांचवें|पाँचवे|छठे|अंतिम|आखिरी|आख़िरी|अगले|पिछले|first|second|third|last)\s*(पैराग्राफ|पैरा|अनुच्छेद|para)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex RxWhole = new Regex(
            @"(सभी|सारे|हर|प्रत्येक|सब)\s*(पैराग्राफ|पैरा|अनुच्छेद)|पूरे\s*(document|डॉक्यूमेंट|दस्तावेज़|दस्तावेज)|whole document|all paragraphs", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
