/*
 * Builds personalised practice sets from a student's recorded mistakes and weak topics, and typing
 * drills from wrong words and teacher passages. BuildMany calls Make repeatedly. Make scores every
 * question group of each eligible file, picks groups either blended across up to three Word files
 * (PickMerged) or from one file (PickSingle), and Assemble turns them into a temporary
 * ExerciseInfo with renumbered questions. The sets usedQ and usedEx are shared across Make calls,
 * so later sets skip questions already placed. Stacked Word files shift paragraph numbers, so
 * SafeToMerge vets paragraph wording and Rewrite shifts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Smart Practice: machine-built practice sets per student, aimed at the
    /// questions and topics the student has NOT mastered.
    /// </summary>
    internal static class SmartPractice
    {
        /// <summary>
        /// Target caps a blended set and is the default single-file size; TargetFor may lower it
        /// for PowerPoint.
        /// </summary>
        private const int Target = 12;    // question cap for one set
        private const int MaxSources = 3;   // distinct source files blended per set
        private const int PerSource = 6;    // questions taken from one file
        private const int PerTopic = 4;    // hard cap for one topic inside a set
        /// <summary>
        /// Applies only in reinforcement: a blended pick with fewer than 4 questions gives way to a
        /// single-file pick, while mistake mode keeps any blend with at least one question.
        /// </summary>
        private const int MinMerged = 4;    // below this, fall back to one file
        // words per typing set, and the most typing sets built at once
        private const int SetTargets = 15; // practice-set size for typing
        /// <summary>
        /// Also serves as the minute ceiling in TypingSet and as the fixed duration of passage
        /// sets.
        /// </summary>
        private const int MaxTypingSets = 10;

        /// <summary>
        /// Result handed to callers: the exercise to run plus figures for display.
        /// </summary>
        public sealed class Set
        {
            public ExerciseInfo Ex;          // ready to run
            public int Minutes;
            public int Sources;
            /// <summary>
            /// For wrong-word typing sets this is the word count; passage sets report 0.
            /// </summary>
            public int Questions;            // question count, even for text sets
            /// <summary>
            /// Short topic names in topic-priority order; typing sets store the original misspelled
            /// words here instead.
            /// </summary>
            public List<string> TopicNames = new List<string>();
        }

        /// <summary>
        /// Paragraph-dependent check types: their question text or paragraph
        /// number must be offset when files are blended.
        /// </summary>
        internal static bool ParaDependent(string t)
        {
            // Matches by suffix, so any check type ending in _para or _phrase counts, along with
            // the three named types.
            return t.EndsWith("_para") || t.EndsWith("_phrase") ||
                   t == "replace_word" || t == "para_contains" ||
                   t == "line_break_added";
        }

        // check types that never ride in a blended set
        private static readonly HashSet<string> Unsafe = new HashSet<string>
        {
            "paras_sorted", "page_break_added", "section_break_added", "column_break_added",
            "drop_cap_para", "toc_added", "word_count_min", "para_count_min", "prop"
        };

        // ---- scoring data ----
        private sealed class Group
        {
            /// <summary>
            /// Order is the group's position within its file; it restores the file's question order
            /// after picking and locates Excel dependencies.
            /// </summary>
            public ExerciseInfo Ex; public int Order;
            /// <summary>
            /// Together with the file id this forms the "id:Q" key matched against
            /// MistakeBank.OpenQuestions and stored in usedQ.
            /// </summary>
            public int Q;                       // question number group
            public List<QuestionSpec> Specs;
            /// <summary>
            /// Topic keys of all specs in the group, from Topics.KeyOf.
            /// </summary>
            public HashSet<string> Keys = new HashSet<string>();
            /// <summary>
            /// Topic this group counts under for the per-topic cap and the set title; chosen only
            /// for scored groups.
            /// </summary>
            public string MainKey;
            /// <summary>
            /// 0 means not eligible; 10 for a missed question in mistake mode; 1 plus the weak-type
            /// spec count in reinforcement.
            /// </summary>
            public double Score;
            /// <summary>
            /// Set only for Word groups that SafeToMerge accepts; PickMerged considers no other
            /// group.
            /// </summary>
            public bool Safe;
            /// <summary>
            /// Non-paragraph check types filled by SafeToMerge; PickMerged keeps two groups sharing
            /// one out of the same blend.
            /// </summary>
            public List<string> Uniq = new List<string>();
        }

        /// <summary>Build one set (first chunk), or null when there is nothing to practise.</summary>
        public static Set Build(string kind, List<ExerciseInfo> pool, string focusKey)
        {
            // Same rules as BuildMany, asking for a single set.
            List<Set> sets = BuildMany(kind, pool, focusKey, 1);
            return sets.Count > 0 ? sets[0] : null;
        }

        /// <summary>
        /// Personalised plan: up to howMany sets, first from the questions the
        /// student got wrong, then reinforcement of weak topics. Each set blends
        /// files where possible and falls back to a single file otherwise.
        /// </summary>
        public static List<Set> BuildMany(string kind, List<ExerciseInfo> pool, string focusKey, int howMany)
        {
            List<Set> done = new List<Set>();
            List<ProgressStore.Attempt> all = ProgressStore.All();
            // misses holds "id:q" keys of open wrong questions; types holds check types the
            // student has failed. With neither there is nothing to score.
            HashSet<string> misses = MistakeBank.OpenQuestions(kind, focusKey);
            HashSet<string> types = ProgressStore.WrongTypes(all, kind, focusKey);
            if (misses.Count == 0 && types.Count == 0) return done;   // nothing to practise yet

            // Files attempted recently (argument 3) have their reinforcement scores damped in
            // Make.
            HashSet<int> recent = ProgressStore.RecentExercises(all, kind, 3);
            // Topic priority: the focus topic first, then weak topics in the order OfficeWeak
            // returns them. Make uses it for MainKey and Assemble for the order of topic names.
            List<string> order = new List<string>();
            if (!string.IsNullOrEmpty(focusKey)) order.Add(focusKey);
            // topics the student keeps getting wrong set the topic priority
            foreach (ProgressStore.Weak w in ProgressStore.OfficeWeak(all, kind))
                if (!order.Contains(w.Key)) order.Add(w.Key);

            // Shared across every Make call: picked "id:q" keys and file ids, so each new set
            // skips questions already placed and, in reinforcement, files already used.
            HashSet<string> usedQ = new HashSet<string>();
            HashSet<int> usedEx = new HashSet<int>();

            // mistake-first chunks, then reinforcement if short
            bool[] passes = { true, false };
            // The first pass fills sets with exact missed questions; only if fewer than howMany
            // result does the second pass add reinforcement sets. Each loop ends when Make returns
            // null.
            foreach (bool missMode in passes)
            {
                while (done.Count < howMany)
                {
                    Set s = Make(kind, pool, focusKey, misses, types, recent, usedQ, usedEx, missMode, order);
                    if (s == null) break;
                    done.Add(s);
                }
            }
            // Assemble titles every set "Smart Practice — …"; numbering happens here, once the
            // final order is known, so the second set becomes "Smart Practice 2 — …".
            for (int i = 0; i < done.Count; i++)
                done[i].Ex.title = done[i].Ex.title.Replace("Smart Practice — ", "Smart Practice " + (i + 1) + " — ");
            return done;
        }

        /// <summary>
        /// Scores the question groups of each eligible file for one pass, picks a blended or
        /// single-file set, marks the picked groups used and assembles them. Returns null when
        /// nothing scores.
        /// </summary>
        private static Set Make(string kind, List<ExerciseInfo> pool, string focusKey,
            HashSet<string> misses, HashSet<string> types, HashSet<int> recent,
            HashSet<string> usedQ, HashSet<int> usedEx, bool missMode, List<string> order)
        {
            bool excel = kind == "excel";
            // only Word files are blended
            bool withSplits = kind != "word";
            List<KeyValuePair<ExerciseInfo, List<Group>>> byEx =
                new List<KeyValuePair<ExerciseInfo, List<Group>>>();
            foreach (ExerciseInfo ex in pool)
            {
                // id > 0 only: previously-practised sets carry negative temporary ids.
                if (ex == null || ex.id <= 0 || ex.type != kind || !ex.HasContent) continue;
                // A Word file whose paragraphs pass MergeableDoc.
                bool mergeable = !withSplits && MergeableDoc(ex);
                // In reinforcement a file that already fed a set is skipped whole; in mistake mode
                // only its used questions are skipped.
                if (!missMode && usedEx.Contains(ex.id)) continue;
                List<Group> groups = new List<Group>();
                int order_i = 0;
                foreach (List<QuestionSpec> specs in ProgressStore.Groups(ex.questions))
                {
                    Group g = new Group(); g.Ex = ex; g.Order = order_i++; g.Q = specs[0].q_no; g.Specs = specs;
                    int known = 0;
                    foreach (QuestionSpec s in specs)
                    {
                        g.Keys.Add(Topics.KeyOf(s, excel));
                        // known counts specs whose trimmed check type the student has failed;
                        // reinforcement needs every spec to count.
                        if (types.Contains((s.check_type ?? "").Trim())) known++;
                    }

                    string uk = ex.id + ":" + g.Q;
                    // Used questions stay in the list with score 0: never picked by score, but
                    // still visible to the Excel dependency pass in PickSingle.
                    if (usedQ.Contains(uk)) { groups.Add(g); continue; }

                    if (missMode)
                    {
                        if (misses.Contains(uk)) g.Score = 10;        // exact wrong question
                    }
                    else if (!misses.Contains(uk) && known == specs.Count)
                    {
                        // Reinforcement takes only groups not already open as mistakes whose every
                        // check type is weak; with a focus topic, groups outside it keep score 0.
                        // Example: two weak specs, no focus: 1 + 2 = 3; in a recent file 3 × 0.8 =
                        // 2.4.
                        if (string.IsNullOrEmpty(focusKey) || g.Keys.Contains(focusKey))
                            g.Score = 1 + known;                // reinforcement / main topic
                        if (recent.Contains(ex.id)) g.Score *= 0.8;   // spacing
                    }
                    if (g.Score > 0)
                    {
                        // MainKey preference: the focus topic if present, else the first group
                        // topic in priority order, else any of the group's keys.
                        g.MainKey = (!string.IsNullOrEmpty(focusKey) && g.Keys.Contains(focusKey)) ? focusKey : null;
                        if (g.MainKey == null)
                            foreach (string o in order) if (g.Keys.Contains(o)) { g.MainKey = o; break; }
                        if (g.MainKey == null) foreach (string k in g.Keys) { g.MainKey = k; break; }
                        // Computed only for scored Word groups; SafeToMerge also fills Uniq as a
                        // side effect.
                        g.Safe = !withSplits && mergeable && SafeToMerge(g, ex.paragraphs.Count);
                    }
                    groups.Add(g);
                }
                byEx.Add(new KeyValuePair<ExerciseInfo, List<Group>>(ex, groups));
            }

            // blend files first; one file only when a chunk has too little to merge
            List<List<Group>> blocks = withSplits ? null : PickMerged(byEx);
            // Word tries a blend first; a mistake-mode blend with any question is kept, a
            // reinforcement blend needs MinMerged questions, else one file is used. Excel and
            // PowerPoint go straight to PickSingle.
            if (blocks == null || Count(blocks) < (missMode ? 1 : MinMerged))
                blocks = PickSingle(byEx, excel, TargetFor(kind));
            if (blocks == null || Count(blocks) == 0) return null;

            // Everything picked, including Excel groups added as dependencies, is marked used so
            // later Make calls skip it.
            foreach (List<Group> blk in blocks)
                foreach (Group g in blk) { usedQ.Add(g.Ex.id + ":" + g.Q); usedEx.Add(g.Ex.id); }
            return Assemble(kind, blocks, order);
        }

        /// <summary>
        /// Ranks files by the summed score of their best six safe groups, then fills up to three
        /// blocks, one per file, within the 12-question cap. Example: a file with three missed
        /// questions (sum 30) comes before one with two (sum 20).
        /// </summary>
        private static List<List<Group>> PickMerged(
            List<KeyValuePair<ExerciseInfo, List<Group>>> byEx)
        {
            // safe groups per file, its best 6 by score summed
            List<KeyValuePair<double, List<Group>>> picks =
                new List<KeyValuePair<double, List<Group>>>();
            foreach (KeyValuePair<ExerciseInfo, List<Group>> kv in byEx)
            {
                List<Group> safe = new List<Group>();
                foreach (Group g in kv.Value) if (g.Score > 0 && g.Safe) safe.Add(g);
                if (safe.Count == 0) continue;
                safe.Sort(delegate(Group a, Group b) { return b.Score.CompareTo(a.Score); });
                double sum = 0;
                for (int i = 0; i < safe.Count && i < PerSource; i++) sum += safe[i].Score;
                picks.Add(new KeyValuePair<double, List<Group>>(sum, safe));
            }
            picks.Sort(delegate(KeyValuePair<double, List<Group>> a,
                                 KeyValuePair<double, List<Group>> b) { return b.Key.CompareTo(a.Key); });

            List<List<Group>> blocks = new List<List<Group>>();
            HashSet<string> seen = new HashSet<string>();
            Dictionary<string, int> topicCount = new Dictionary<string, int>();
            int total = 0;
            foreach (KeyValuePair<double, List<Group>> pick in picks)
            {
                if (blocks.Count >= MaxSources || total >= Target) break;
                List<Group> part = new List<Group>();
                foreach (Group g in pick.Value)
                {
                    // Stops a file at six groups, or once earlier blocks plus this part reach
                    // Target, so the blend never exceeds 12.
                    if (part.Count >= PerSource || total + part.Count >= Target) break;
                    bool clash = false;
                    // A group whose non-paragraph check type an earlier pick already took is
                    // skipped, keeping the checks in one blend distinct.
                    foreach (string k in g.Uniq) if (seen.Contains(k)) { clash = true; break; }
                    if (clash) continue;                       // keep topics distinct
                    int c0;
                    // Groups with no MainKey share the empty-string bucket for the cap.
                    topicCount.TryGetValue(g.MainKey ?? "", out c0);
                    // Each MainKey appears at most four times across the whole blend, not per
                    // file.
                    if (c0 >= PerTopic) continue;              // cap per topic
                    part.Add(g);
                    foreach (string k in g.Uniq) seen.Add(k);
                    topicCount[g.MainKey ?? ""] = c0 + 1;
                }
                if (part.Count == 0) continue;
                // Picked by score, but laid out in the file's original question order.
                part.Sort(delegate(Group a, Group b) { return a.Order.CompareTo(b.Order); });
                blocks.Add(part);
                total += part.Count;
            }
            return blocks;
        }

        // ---- personalised test lengths ----
        private static int TargetFor(string kind)
        {
            // For PowerPoint the length follows the current exam's question count, capped at
            // Target; a non-positive count or any exception while reading the catalogue falls back
            // to Target.
            if (kind == "ppt")
            {
                try { int q = ExamCatalog.Current.Ppt.questions;
                      return q > 0 ? Math.Min(Target, q) : Target; }
                catch { return Target; }
            }
            return Target;
        }

        /// <summary>
        /// Chooses the one file whose top `target` scores sum highest; ties keep the earlier file
        /// since the comparison is strict. Returns null if no group scores.
        /// </summary>
        private static List<List<Group>> PickSingle(
            List<KeyValuePair<ExerciseInfo, List<Group>>> byEx, bool excel, int target)
        {
            // one file: its best `target` groups by score; Excel adds dependencies
            List<Group> chosen = null;
            double best = 0;
            foreach (KeyValuePair<ExerciseInfo, List<Group>> kv in byEx)
            {
                List<Group> scored = new List<Group>();
                foreach (Group g in kv.Value) if (g.Score > 0) scored.Add(g);
                if (scored.Count == 0) continue;
                scored.Sort(delegate(Group a, Group b) { return b.Score.CompareTo(a.Score); });
                double sum = 0;
                for (int i = 0; i < scored.Count && i < target; i++) sum += scored[i].Score;
                if (sum > best) { best = sum; chosen = scored; }
            }
            if (chosen == null) return null;
            List<Group> pick = new List<Group>();
            // chosen is already sorted by score, so this takes its best target groups.
            for (int i = 0; i < chosen.Count && pick.Count < target; i++) pick.Add(chosen[i]);

            if (excel)
            {
                // Excel formula checks read live, in-memory sheet values, so a set
                // must recreate any data a selected question depends on
                ExerciseInfo fromEx = pick[0].Ex;
                List<Group> all = null;
                foreach (KeyValuePair<ExerciseInfo, List<Group>> kv in byEx)
                    if (object.ReferenceEquals(kv.Key, fromEx)) { all = kv.Value; break; }
                int needed = -1;                               // latest data-dependent order
                // needed is the highest Order among picked groups that read sheet data; -1 means
                // none, and nothing is added.
                foreach (Group g in pick) if (DataDependent(g)) needed = Math.Max(needed, g.Order);
                // Each earlier group in the same file that writes formulas or values is added,
                // even if unscored or already used, so the set can exceed target. Example: picks
                // at Orders 2 and 7, with 7 reading a chart, pull in formula groups at Orders 0
                // and 5.
                if (all != null && needed >= 0)
                    foreach (Group g in all)
                        if (g.Order < needed && !pick.Contains(g) && MakesData(g))
                            pick.Add(g);
            }
            // Restores the file's question order after dependencies are added.
            pick.Sort(delegate(Group a, Group b) { return a.Order.CompareTo(b.Order); });
            List<List<Group>> one = new List<List<Group>>();
            one.Add(pick);
            return one;
        }

        /// <summary>
        /// Total groups across all blocks; null counts as 0.
        /// </summary>
        private static int Count(List<List<Group>> c)
        {
            int n = 0;
            if (c != null) foreach (List<Group> b in c) n += b.Count;
            return n;
        }

        /// <summary>
        /// A Word file can be blended only when it has paragraphs and none of them
        /// holds a table or page marker or a line break.
        /// </summary>
        private static bool MergeableDoc(ExerciseInfo ex)
        {
            if (ex.paragraphs == null || ex.paragraphs.Count == 0) return false;
            foreach (string p in ex.paragraphs)
            {
                if (p == null) return false;
                if (p.IndexOf("[[TABLE", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    p.IndexOf("[[/TABLE", StringComparison.OrdinalIgnoreCase) >= 0)
                    return false;
                if (p.IndexOf("[[PAGE", StringComparison.OrdinalIgnoreCase) >= 0) return false;
                if (p.IndexOf('\r') >= 0 || p.IndexOf('\n') >= 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether a group can sit in a stacked Word document once its paragraph numbers
        /// are shifted; every number it refers to must lie in 1..paraCount of its own file.
        /// </summary>
        private static bool SafeToMerge(Group g, int paraCount)
        {
            bool paraGroup = false;
            HashSet<int> named = new HashSet<int>();
            foreach (QuestionSpec s in g.Specs)
            {
                string t = (s.check_type ?? "").Trim();
                // An empty or listed Unsafe check type rules the whole group out.
                if (t == "" || Unsafe.Contains(t)) return false;
                if (ParaDependent(t))
                {
                    paraGroup = true;
                    // A paragraph-dependent spec must name a real paragraph of its own file;
                    // para_no 0 or past the end fails.
                    if (s.para_no < 1 || s.para_no > paraCount) return false;
                    named.Add(s.para_no);
                    continue;               // check column holds a paragraph NUMBER,
                                            // not a table (or any other) reference
                }
                // Non-paragraph checks go into Uniq for PickMerged's distinctness test; every
                // table_ type counts as one.
                string key = t.StartsWith("table_") ? "table" : t;
                if (!g.Uniq.Contains(key)) g.Uniq.Add(key);
                // Column layout checks whose text mentions a paragraph are refused.
                if ((t == "page_columns" || t == "column_line_between") && Mentions(s.text))
                    return false;
            }
            string text = g.Specs[0].text ?? "";
            // A group with no paragraph-dependent spec is safe only if its first spec's text names
            // no paragraph.
            if (!paraGroup) return !Mentions(text);
            // paragraph-dependent group: ordinal / whole-document phrasing cannot
            // be rewritten reliably; the numbered phrasing is, if every number
            // (and all paragraph numbers in the group) becomes real after offset
            if (RxOrdinal.IsMatch(text) || RxWhole.IsMatch(text)) return false;
            HashSet<int> found;
            // Offset 0 leaves the text unchanged and only collects the numbers it mentions.
            Rewrite(text, 0, out found);
            foreach (int n in found) if (n < 1 || n > paraCount) return false;
            // Each para_no must also appear in the text, so the rewrite in Assemble moves the
            // wording along with para_no.
            foreach (int n in named) if (!found.Contains(n)) return false;
            // Specs whose text differs from the first spec's are range-checked the same way.
            foreach (QuestionSpec s in g.Specs)
                if ((s.text ?? "") != text)
                {
                    HashSet<int> f2;
                    Rewrite(s.text ?? "", 0, out f2);
                    foreach (int n in f2) if (n < 1 || n > paraCount) return false;
                }
            return true;
        }

        // paragraph-number phrasing the rewriter can offset
        private static readonly Regex RxPara = new Regex(
            @"(पैराग्राफ|पैरा|अनुच्छेद|Paragraph|paragraph|Para|para)(\s*(?:नं\.?|नंबर|संख्या|no\.?)?\s*)(\d+)((?:\s*(?:,|और|तथा|व|से|एवं|-|–|to|and|&)\s*\d+)*)",
            RegexOptions.CultureInvariant);
        /// <summary>
        /// Paragraph words preceded by ordinal or relative words such as first or last; these carry
        /// no number to shift.
        /// </summary>
        private static readonly Regex RxOrdinal = new Regex(
            @"(पहले|प्रथम|दूसरे|द्वितीय|तीसरे|तृतीय|चौथे|पाँचवें|पांचवें|पाँचवे|छठे|अंतिम|आखिरी|आख़िरी|अगले|पिछले|first|second|third|last)\s*(पैराग्राफ|पैरा|अनुच्छेद|para)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// Phrasing that refers to all paragraphs or the whole document.
        /// </summary>
        private static readonly Regex RxWhole = new Regex(
            @"(सभी|सारे|हर|प्रत्येक|सब)\s*(पैराग्राफ|पैरा|अनुच्छेद)|पूरे\s*(document|डॉक्यूमेंट|दस्तावेज़|दस्तावेज)|whole document|all paragraphs",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static bool Mentions(string text)
        {
            // True when the text has a numbered or ordinal paragraph reference; null counts as
            // empty.
            return RxPara.IsMatch(text ?? "") || RxOrdinal.IsMatch(text ?? "");
        }

        /// <summary>
        /// Adds offset to every number in each RxPara match and returns the new text; found
        /// receives the original, unshifted numbers. Group 3 is the first number, group 4 the run
        /// of further numbers joined by commas, dashes or conjunctions. Example: "Paragraph 2 and
        /// 3" with offset 5 gives "Paragraph 7 and 8" and found {2, 3}.
        /// </summary>
        internal static string Rewrite(string text, int offset, out HashSet<int> found)
        {
            HashSet<int> nums = new HashSet<int>();
            string t = RxPara.Replace(text ?? "", delegate(Match m)
            {
                int first = ParseDigits(m.Groups[3].Value); nums.Add(first);
                string rest = Regex.Replace(m.Groups[4].Value, @"\d+", delegate(Match n)
                {
                    int v = ParseDigits(n.Value); nums.Add(v); return (v + offset).ToString();
                });
                return m.Groups[1].Value + m.Groups[2].Value + (first + offset) + rest;
            });
            found = nums;
            return t;
        }

        // reads a run of decimal digits from any script that \d matches
        private static int ParseDigits(string s)
        {
            int v = 0;
            // Without ECMAScript mode \d matches any Unicode decimal digit, which int.Parse would
            // reject, so each digit's value comes from char.GetNumericValue. Example: "42" gives 4
            // × 10 + 2.
            foreach (char c in s) v = v * 10 + (int)char.GetNumericValue(c);
            return v;
        }

        /// <summary>
        /// Check types whose result reads the sheet's data: sorts, filters, subtotals, charts,
        /// conditional formatting, pivots, and displayed or stored values.
        /// </summary>
        private static bool DataDependent(Group g)
        {
            foreach (QuestionSpec s in g.Specs)
            {
                string t = s.check_type ?? "";
                if (t == "sort_applied" || t == "sort_by" || t == "filter_applied" ||
                    t == "autofilter_added" || t == "subtotal_added" ||
                    t.StartsWith("chart") || t.Contains("conditional") || t == "cf_rule" ||
                    t == "cell_data_bar" || t == "cell_color_scale" || t == "cell_icon_set" ||
                    t == "pivot_added" || t == "cell_display" || t == "cell_value")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Groups that create sheet data through formulas or values; cell_value is in both lists,
        /// so such a group both needs and supplies data.
        /// </summary>
        private static bool MakesData(Group g)
        {
            foreach (QuestionSpec s in g.Specs)
            {
                string t = s.check_type ?? "";
                if (t.StartsWith("cell_formula") || t == "cell_value") return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the temporary exercise from the picked blocks, numbering questions 1..n across
        /// blocks, one number per group.
        /// </summary>
        private static Set Assemble(string kind, List<List<Group>> blocks, List<string> order)
        {
            bool excel = kind == "excel";
            // only Word sets stack the paragraphs of every source and offset the numbers
            bool withSplits = kind != "word";
            ExerciseInfo mix = new ExerciseInfo();
            mix.id = int.MinValue;            // temporary smart set; never persisted
            mix.type = kind; mix.@is_free = true;
            mix.paragraphs = new List<string>();
            mix.questions = new List<QuestionSpec>();
            // Maps each new question number to {source file id, original question number}.
            mix.Origins = new Dictionary<int, int[]>();
            int paraOffset = 0, index = 0;
            List<string> usedKeys = new List<string>();
            foreach (List<Group> block in blocks)
            {
                ExerciseInfo src = block[0].Ex;
                // With a single source, or outside Word, the first source's paragraphs are added
                // once.
                if (withSplits || blocks.Count == 1)          // one source: its paragraphs once
                    { if (mix.paragraphs.Count == 0) mix.paragraphs.AddRange(src.paragraphs); }
                else mix.paragraphs.AddRange(src.paragraphs);           // Word: add every source's paragraphs
                foreach (Group g in block)
                {
                    index++;
                    mix.Origins[index] = new[] { src.id, g.Q };
                    foreach (QuestionSpec s in g.Specs)
                    {
                        string sText = s.text ?? "";
                        // Only specs from the second and later Word sources are rewritten; the
                        // first has offset 0.
                        if (paraOffset > 0)
                        {
                            HashSet<int> f; sText = Rewrite(sText, paraOffset, out f);
                        }
                        // Positive para_no values shift by the offset, others are kept. Example:
                        // after a first source of 5 paragraphs, para_no 2 becomes 7.
                        mix.questions.Add(new QuestionSpec
                        {
                            q_no = index, text = sText,
                            check_type = s.check_type,
                            para_no = s.para_no > 0 ? s.para_no + paraOffset : s.para_no,
                            phrase = s.phrase, value1 = s.value1, solution = s.solution
                        });
                    }
                    if (g.MainKey != null && !usedKeys.Contains(g.MainKey)) usedKeys.Add(g.MainKey);
                }
                // The offset grows after each block, so each block is shifted by the paragraph
                // total of the blocks before it.
                if (!withSplits && blocks.Count > 1) paraOffset += src.paragraphs.Count;
            }
            // Topic names follow the priority order; keys absent from order get index -1 and sort
            // first.
            usedKeys.Sort(delegate(string a, string b) { return order.IndexOf(a).CompareTo(order.IndexOf(b)); });
            List<string> names = new List<string>();
            foreach (string k in usedKeys) names.Add(Short(Topics.NameOf(k)));
            // Shows at most two names plus "+N" for the rest, so four topics give "A, B +2"; with
            // no topics it names the application.
            mix.title = "Smart Practice — " +
                        (names.Count > 0 ? string.Join(", ", names.GetRange(0, Math.Min(2, names.Count)).ToArray())
                                         : (excel ? "Excel" : kind == "ppt" ? "PowerPoint" : "Word")) +
                        (names.Count > 2 ? " +" + (names.Count - 2) : "");

            // About 0.8 minute per question plus 3, kept within 5..20. Example: 12 questions give
            // ceil(9.6) + 3 = 13; one question gives 4, raised to 5.
            int minutes = (int)Math.Ceiling(index * 0.8) + 3;
            Set set = new Set();
            set.Ex = mix; set.Questions = index;
            set.Minutes = Math.Max(5, Math.Min(20, minutes));
            set.Sources = blocks.Count; set.TopicNames = names;
            return set;
        }

        /// <summary>one typing set from this student's wrong words (null if none)</summary>
        public static Set BuildTyping(string kind)
        {
            // No chapter filter.
            List<Set> sets = BuildTypingSets(kind, null, null);
            return sets.Count > 0 ? sets[0] : null;
        }

        /// <summary>Is this word written in Unicode Hindi (Devanagari)?</summary>
        private static bool IsUnicodeHindi(string t)
        {
            string s = t ?? "";
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // True when any character lies in the Devanagari block U+0900–U+097F; null counts
                // as empty.
                if (c >= '\u0900' && c <= '\u097F') return true;
            }
            return false;
        }

        /// <summary>
        /// Smart Practice sets for the wrong-words bank.
        /// Hindi → one set per script: first the Unicode (Devanagari) batch, then the
        /// non-Unicode one, each split by SetTargets. Other kinds build
        /// sets on the chosen chapter (cat), SetTargets words each.
        /// </summary>
        public static List<Set> BuildTypingSets(string kind, string cat, List<ExerciseInfo> pool)
        {
            bool hi = kind == "typing_hi";
            List<Set> sets = new List<Set>();
            // Open wrong words for this kind, filtered by chapter when cat is given.
            List<MistakeBank.WordEntry> bank = MistakeBank.OpenWords(kind, cat);
            if (bank.Count == 0) return sets;

            // Hindi must NOT be built together: Unicode batch first, then the rest.
            bool[] scripts = hi ? new[] { true, false } : new[] { true };
            foreach (bool unicode in scripts)
            {
                List<MistakeBank.WordEntry> part = new List<MistakeBank.WordEntry>();
                foreach (MistakeBank.WordEntry w in bank)
                {
                    // Shows w, falling back to u when w is null.
                    string t = w.w ?? w.u;
                    // For Hindi each pass keeps only words of its script; other kinds take every
                    // word in their single pass.
                    if (hi && IsUnicodeHindi(t) != unicode) continue;
                    part.Add(w);
                }
                // Words are cut into chunks of 15 while the total across both scripts stays under
                // 10 sets. Example: 40 Unicode words give chunks of 15, 15 and 10; words past the
                // tenth set are left out.
                for (int i = 0; i < part.Count && sets.Count < MaxTypingSets; i += SetTargets)
                {
                    List<MistakeBank.WordEntry> chunk = part.GetRange(i, Math.Min(SetTargets, part.Count - i));
                    // Sets are numbered consecutively across both scripts.
                    sets.Add(TypingSet(kind, chunk, sets.Count + 1));
                }
            }
            return sets;
        }

        /// <summary>
        /// One typing test built from word entries: the student's own
        /// mistakes, repeated for fluency and shuffled, joined by spaces.
        /// </summary>
        private static Set TypingSet(string kind, List<MistakeBank.WordEntry> words, int no)
        {
            bool hi = kind == "typing_hi";
            List<string> lines = new List<string>();     // what appears on screen
            List<string> origList = new List<string>();   // what the attempt records
            foreach (MistakeBank.WordEntry w in words)
            {
                // Each word is first typed three times in a row, in bank order.
                for (int r = 0; r < 3; r++) { lines.Add(w.w ?? w.u); }
            }
            // interleave and shuffle the lines for fluency practice
            Random rnd = new Random(unchecked(Environment.TickCount + no));
            // Two Fisher–Yates-shuffled passes over all words follow, so every word appears five
            // times in total.
            for (int r = 0; r < 2; r++)
            {
                List<string> shuf = new List<string>();
                foreach (MistakeBank.WordEntry w in words) shuf.Add(w.w ?? w.u);
                for (int i = shuf.Count - 1; i > 0; i--)
                {
                    int j = rnd.Next(i + 1);
                    string t = shuf[i]; shuf[i] = shuf[j]; shuf[j] = t;
                }
                lines.AddRange(shuf);
            }
            // The recorded list uses u for every word, even where w was displayed.
            foreach (MistakeBank.WordEntry w in words) origList.Add(w.u);   // original misspelled

            ExerciseInfo mix = new ExerciseInfo();
            mix.id = int.MinValue;
            mix.type = kind; mix.@is_free = true;
            mix.title = "Smart Practice " + no + " — गलत शब्द (" + (hi ? "हिंदी" : "English") + ")";
            // The whole drill is one space-joined paragraph with no questions.
            mix.paragraphs = new List<string> { string.Join(" ", lines.ToArray()) };
            mix.questions = new List<QuestionSpec>();

            Set set = new Set();
            set.Ex = mix;
            // One minute per 20 words, kept within 3..10. Example: 15 words give 75 entries,
            // ceil(3.75) = 4 minutes.
            set.Minutes = Math.Max(3, Math.Min(MaxTypingSets, (int)Math.Ceiling(lines.Count / 20.0)));
            set.Sources = 1; set.Questions = words.Count;
            set.TopicNames = origList;               // the attempt keeps the real mistakes
            return set;
        }

        /// <summary>Passage-typing sets drawn from the teacher Typing bank (answerless paragraphs to transcribe).</summary>
        public static List<Set> BuildPassageSets(string kind, List<ExerciseInfo> pool, int howMany)
        {
            List<Set> sets = new List<Set>();
            if (pool == null) return sets;
            List<ProgressStore.Attempt> all = ProgressStore.All();
            // Counts recorded attempts per exercise id for this kind.
            Dictionary<int, int> done = new Dictionary<int, int>();
            // Files attempted recently (argument 6) are left out entirely.
            HashSet<int> recent = ProgressStore.RecentExercises(all, kind, 6);
            foreach (ProgressStore.Attempt a in all)
                if (a.kind == kind && a.ex > 0) { int c; done.TryGetValue(a.ex, out c); done[a.ex] = c + 1; }

            List<ExerciseInfo> cand = new List<ExerciseInfo>();
            foreach (ExerciseInfo ex in pool)
            {
                if (ex == null || ex.id <= 0 || ex.type != kind) continue;
                if (ex.paragraphs == null || ex.paragraphs.Count == 0) continue;
                if (recent.Contains(ex.id)) continue;        // spacing: not today
                cand.Add(ex);
            }
            cand.Sort(delegate(ExerciseInfo x, ExerciseInfo y)
            {
                int cx; done.TryGetValue(x.id, out cx); int cy; done.TryGetValue(y.id, out cy);
                if (cx != cy) return cx.CompareTo(cy);       // least practised first
                return y.id.CompareTo(x.id);                 // newest first on ties
            });
            foreach (ExerciseInfo ex in cand)
            {
                if (sets.Count >= howMany) break;
                Set s = new Set();
                // The set holds the pool's own ExerciseInfo object, with its own title and id, and
                // no question count.
                s.Ex = ex;
                s.Minutes = MaxTypingSets;
                s.Sources = 1; s.Questions = 0;
                s.TopicNames = new List<string> { ex.title ?? "" };
                sets.Add(s);
            }
            return sets;
        }

        private static string Short(string name)
        {
            // Keeps the text after the first " — ", so "Word — Tables" becomes "Tables"; names
            // without it are returned whole.
            int i = name.IndexOf(" — ", StringComparison.Ordinal);
            return i >= 0 ? name.Substring(i + 3) : name;
        }
    }
}
