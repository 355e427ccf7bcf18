/*
 * Grades a typed passage against its source text word by word, then turns the verdicts into speed,
 * error, marks and pass figures. Grade converts Hindi input through KrutiUnicode, splits both
 * sides into words and builds an LCS table. It then walks both word lists, recording each verdict
 * through Add, which also raises the Report's per-category counters. Trailing omissions are
 * relabelled NotTyped, and ApplyRules gives each verdict an error kind and a weight from Rules.
 * From those weights it derives WPM, error percent, accuracy, marks, the pass conditions and the
 * formula text, all stored on the same Report.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObdeLor.OfficeTrainer
{
    // Typing-test grader for Hindi (Kruti Dev or Unicode) and English passages.
    //
    // Hindi text is compared after both sides are converted to Unicode Hindi.
    // Words are aligned with an LCS over the whole passage, so one skipped or extra
    // word does not shift every later word into a false mistake. Each verdict is
    // then weighted by the exam rules to give speed, accuracy, marks and the result.
    internal static class TypingGrader
    {
        /// <summary>
        /// These constants seed the Rules and Report defaults and WordsNeededForPass; changing them
        /// moves every default pass mark and cap at once.
        /// </summary>
        public const double PassMarks = 9.0;       // 9 of 25
        public const double MaxMarks = 25.0;
        /// <summary>
        /// In the default per_word marks mode these rates reach the 25-mark cap at 500 scored
        /// English words (500 × 0.05) or 400 scored Hindi words (400 × 0.0625).
        /// </summary>
        public const double MarksPerWordEnglish  = 0.05;
        public const double MarksPerWordHindi    = 0.0625;

        // Average word length of a text, without and with the following space.
        public static void AvgWordLength(string text, out double withoutSpace, out double withSpace)
        {
            // Both outputs are zeroed first, so every early return leaves 0 and 0.
            withoutSpace = 0; withSpace = 0;
            if (string.IsNullOrEmpty(text)) return;
            int words = 0, letters = 0;
            // Null separators split on any whitespace. For example "ab cde" gives 5 letters in 2
            // words: withoutSpace 2.5 and withSpace (5 + 2 − 1) / 2 = 3.0, counting one space
            // between each pair of words.
            foreach (var w in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            { words++; letters += w.Length; }
            if (words == 0) return;
            withoutSpace = (double)letters / words;
            // A Space extends each word by exactly one character.
            withSpace = (double)(letters + words - 1) / words;
        }

        /// <summary>
        /// Only space, tab, CR and LF separate words here, so other whitespace stays inside a word;
        /// null or empty text gives an empty array.
        /// </summary>
        public static string[] SplitWords(string text)
        {
            if (string.IsNullOrEmpty(text)) return new string[0];
            return text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Exact ordinal equality; this is what separates Correct from Capitalization during the
        /// walk.
        /// </summary>
        static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        /// <summary>
        /// Used for the LCS table and all other matching, so the alignment itself ignores letter
        /// case; two nulls compare equal, and null never equals a non-null word.
        /// </summary>
        static bool SameIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// keystrokes and backspaces are only copied onto the report; the grading below does not
        /// read them.
        /// </summary>
        public static Report Grade(string passage, string typed, bool hindi, double secondsUsed,
                                   int keystrokes, int backspaces, Rules rules = null)
        {
            // A null rules argument gets a fresh default Rules instance.
            if (rules == null) rules = Rules.Rssb;
            string raw = passage ?? "";
            // English passages are used as given. For Hindi, mixed text goes through
            // NormalizeToUnicode, text already in Unicode Hindi is kept, and anything else goes
            // through ToUnicode; IsMixed is tested first.
            string passageUni;
            if (!hindi) passageUni = raw;
            else if (KrutiUnicode.IsMixed(raw)) passageUni = KrutiUnicode.NormalizeToUnicode(raw);
            else if (KrutiUnicode.IsUnicodeHindi(raw)) passageUni = raw;
            else passageUni = KrutiUnicode.ToUnicode(raw);

            // Typed text is converted only when Hindi is typed in Kruti Dev; with the UnicodeHindi
            // rule it is compared as typed.
            bool unicodeTyped = hindi && rules.UnicodeHindi;
            string typedUni = !hindi || unicodeTyped ? typed ?? "" : KrutiUnicode.ToUnicode(typed ?? "");

            // exp and got are the forms compared; expRaw and gotRaw are the display forms, read by
            // the same index.
            string[] exp = SplitWords(passageUni);
            string[] got = SplitWords(typedUni);
            // When Hindi is typed in Unicode, the shown passage is the converted one, so displayed
            // words are in the script the candidate typed.
            string shownPassage = unicodeTyped ? passageUni : passage ?? "";
            string[] expRaw = SplitWords(shownPassage);
            string[] gotRaw = SplitWords(typed ?? "");
            // Returns null for an index outside the array, so a raw list shorter than its compared
            // list yields null rather than throwing.
            Func<string[], int, string> at = (arr, k) => k < 0 || k >= arr.Length ? null : arr[k];

            var r = new Report();
            r.Hindi = hindi;
            r.PassageText = shownPassage;
            r.TypedText = typed ?? "";
            // Counted only for Kruti Dev typing, from the raw typed text; it is not part of
            // TotalErrors.
            if (hindi && !unicodeTyped) r.RepeatKeyExtra = KrutiUnicode.CountRepeatErrors(typed ?? "");
            r.TotalWords = exp.Length;
            r.TypedWords = got.Length;
            r.Keystrokes = keystrokes;
            r.Backspaces = backspaces;
            r.DurationSec = secondsUsed;
            r.MarksPerWord = hindi ? rules.PerWordHi : rules.PerWordEn;
            r.MaxMarks = hindi ? rules.MaxHi : rules.MaxEn;
            r.PassMarks = hindi ? rules.PassHi : rules.PassEn;
            r.QualifyWpm = hindi ? rules.QualifyWpmHi : rules.QualifyWpmEn;
            // Speed-only passing needs a qualifying speed; without one, marks stay a pass
            // condition.
            r.WpmMode = rules.WpmMode && r.QualifyWpm > 0;

            // lcs[a, b] is the length of the case-insensitive longest common subsequence of
            // exp[a..] and got[b..]; the extra row and column stay zero as the base case. For exp
            // "a b c" and got "a c", lcs[0, 0] is 2.
            int n = exp.Length, m = got.Length;
            int[,] lcs = new int[n + 1, m + 1];
            // Filled from the end backwards, because each cell reads its right, lower and diagonal
            // neighbours.
            for (int a = n - 1; a >= 0; a--)
                for (int b = m - 1; b >= 0; b--)
                    lcs[a, b] = SameIgnoreCase(exp[a], got[b]) ? lcs[a + 1, b + 1] + 1 : Math.Max(lcs[a + 1, b], lcs[a, b + 1]);

            // idx numbers verdicts from 1 in the order they are added.
            int i = 0, j = 0, idx = 0;
            // Checks run in order: exact match, case-only match, two passage words joined, one
            // passage word split, then the LCS choice between substitution, omission and addition.
            while (i < n && j < m)
            {
                // An exact match can still be downgraded to ImproperTyping when the raw Kruti Dev
                // word fails HasFormError.
                if (Same(exp[i], got[j]))
                {
                    bool form = hindi && !unicodeTyped && KrutiUnicode.HasFormError(at(gotRaw, j));
                    Add(r, ++idx, exp[i], got[j], form ? Cat.ImproperTyping : Cat.Correct, at(expRaw, i), at(gotRaw, j));
                    i++; j++;
                }
                else if (SameIgnoreCase(exp[i], got[j]))
                {
                    bool form = hindi && !unicodeTyped && KrutiUnicode.HasFormError(at(gotRaw, j));
                    Add(r, ++idx, exp[i], got[j], form ? Cat.ImproperTyping : Cat.Capitalization, at(expRaw, i), at(gotRaw, j));
                    i++; j++;
                }
                else if (i + 1 < n && SameIgnoreCase(exp[i] + exp[i + 1], got[j]))
                {
                    // two passage words typed without the space between them
                    Add(r, ++idx, exp[i] + " " + exp[i + 1], got[j], Cat.Spacing,
                        at(expRaw, i) + " " + at(expRaw, i + 1), at(gotRaw, j));
                    // Both passage words are consumed so the walk stays aligned. Passage "in to"
                    // typed as "into" gives one Spacing verdict, which ScoredWords later counts as
                    // two words if its weight is zero.
                    i += 2; j++;
                }
                else if (j + 1 < m && SameIgnoreCase(exp[i], got[j] + got[j + 1]))
                {
                    // one passage word split by an extra space
                    Add(r, ++idx, exp[i], got[j] + " " + got[j + 1], Cat.Spacing,
                        at(expRaw, i), at(gotRaw, j) + " " + at(gotRaw, j + 1));
                    // Passage "into" typed as "in to" gives one verdict consuming two typed words,
                    // while TypedWords still counts both.
                    i++; j += 2;
                }
                else if (lcs[i + 1, j] >= lcs[i, j + 1])
                {
                    // The outer test means skipping this passage word keeps at least as many later
                    // matches as skipping the typed word. On a tie, both words are taken as a
                    // substitution; otherwise the passage word is an omission.
                    if (lcs[i + 1, j] == lcs[i, j + 1])
                    {
                        // Passage "red" typed as "blue", with nothing lost either way, becomes one
                        // FullError.
                        Add(r, ++idx, exp[i], got[j], Cat.FullError, at(expRaw, i), at(gotRaw, j));
                        i++; j++;
                    }
                    else
                    {
                        // Passage "the red car" typed as "the car": at "red" against "car",
                        // lcs[i+1, j] is 1 and lcs[i, j+1] is 0, so "red" is an Omission.
                        Add(r, ++idx, exp[i], null, Cat.Omission, at(expRaw, i), null);
                        i++;
                    }
                }
                else
                {
                    // Passage "a car" typed as "a big car": at "car" against "big", lcs[i+1, j] is
                    // 0 and lcs[i, j+1] is 1, so "big" is an Addition.
                    Add(r, ++idx, null, got[j], Cat.Addition, null, at(gotRaw, j));
                    j++;
                }
            }
            // The while loop ends with at least one list used up, so at most one of these two
            // loops adds anything.
            for (; i < n; i++)
                Add(r, ++idx, exp[i], null, Cat.Omission, at(expRaw, i), null);
            for (; j < m; j++)
                Add(r, ++idx, null, got[j], Cat.Addition, null, at(gotRaw, j));

            // Omissions at the very end are the part of the passage not reached.
            for (int k = r.Details.Count - 1; k >= 0; k--)
            {
                // Walks back from the last verdict and stops at the first that is not an Omission.
                // A trailing Addition therefore keeps earlier omissions as Omission, and an empty
                // attempt turns every passage word into NotTyped.
                WordResult d = r.Details[k];
                if (d.Category != Cat.Omission) break;
                d.Category = Cat.NotTyped;
                r.Omissions--;
                r.NotTyped++;
            }
            // A plain count of erroneous verdicts that leaves out Omissions and NotTyped; it is
            // separate from the weighted Mistakes.
            r.TotalErrors = r.FullErrors + r.CapitalErrors + r.SpacingErrors + r.Additions + r.ImproperTyping;
            ApplyRules(r, rules, hindi, secondsUsed);
            return r;
        }

        /// <summary>
        /// Add raises exactly one Report counter for each of these values.
        /// </summary>
        public enum Cat { Correct, FullError, Capitalization, Spacing, Omission, Addition, NotTyped, ImproperTyping }

        // Exam rules. Weights per error kind; 0 = free.
        public sealed class Rules
        {
            public Rules() { }

            public int QualifyWpmEn;           // English speed-test qualification speed
            public int QualifyWpmHi;
            public bool WpmMode;              // pass on net speed only; marks are not a pass condition
            public bool TimeAllotted;               // "Type-Writing Time" column says "पूरा समय (min)"
            /// <summary>
            /// Any value other than "word_chars" behaves as fixed.
            /// </summary>
            public string PenaltyMode  = "fixed";

            // "fixed" = each mistake costs PenaltyUnits units.
            // "word_chars" = each wrong word costs the keystrokes typed for it.
            public double PenaltyUnits = 1;    // units deducted per mistake in "fixed" mode
            /// <summary>
            /// A percentage of TypedWords: 5 with 200 typed words forgives up to 10 weighted
            /// mistakes.
            /// </summary>
            public double IgnorePercent;       // error %age to discard before speed/accuracy
            /// <summary>
            /// Any value other than "passage" or "units" falls back to typed words.
            /// </summary>
            public string ErrorBase   = "typed"; // typed | passage | units
            /// <summary>
            /// An unrecognised mode falls through to per_word in ApplyRules.
            /// </summary>
            public string MarksMode   = "per_word"; // per_word | slab | deduct | wpm_linear | none
            public double PerWordEn   = MarksPerWordEnglish;
            public double PerWordHi   = MarksPerWordHindi;
            public double MaxEn       = MaxMarks;
            public double MaxHi       = MaxMarks;
            public double PassEn      = PassMarks;
            public double PassHi      = PassMarks;
            public double DeductEn;                    // English deduction per mistake in deduct mode
            public double DeductHi;
            public double FactorEn;                    // English marks/net-WPM in wpm_linear mode
            public double FactorHi;
            public string SlabsEn     = "";            // "40:5, 35:4" = net WPM>=N → marks M
            public string SlabsHi     = "";
            // Optional pass conditions; 0 = not checked.
            public double MaxErrPctEn;                 // fail if error % exceeds this
            public double MaxErrPctHi;
            public double MinAccEn;                    // fail if accuracy % below this
            public double MinAccHi;
            public int    MinWordsEn;                  // fail if fewer words typed
            public int    MinWordsHi;
            public bool   UnicodeHindi;                 // Hindi is typed in Unicode, not Kruti Dev
            public bool Backspace    = true;
            /// <summary>
            /// Only "keystrokes" changes the unit; any other value counts words.
            /// </summary>
            public string Unit       = "words";  // words | keystrokes
            /// <summary>
            /// ApplyRules raises values below 1 to 1.
            /// </summary>
            public int CharsPerWord  = 5;
            /// <summary>
            /// False makes the "capital" weight 0 in W.
            /// </summary>
            public bool CaseSensitive = true;
            /// <summary>
            /// Each Rules instance gets its own dictionary.
            /// </summary>
            public Dictionary<string, double> Weights = DefaultWeights();

            /// <summary>
            /// A new instance on every read, so changing one copy never changes a later default.
            /// </summary>
            public static Rules Rssb {
                get { return new Rules(); }
            }

            /// <summary>
            /// Builds a new dictionary on each call. Omission and not_typed weigh 0, and
            /// transposition's 2 is later halved across its two words.
            /// </summary>
            public static Dictionary<string, double> DefaultWeights()
            {
                var w = new Dictionary<string, double>(StringComparer.Ordinal);
                w["spelling"] = 1; w["incomplete"] = 1; w["punctuation"] = 1; w["repeat_letter"] = 1;
                w["transposition"] = 2; w["capital"] = 1; w["spacing"] = 1; w["omission"] = 0;
                w["addition"] = 1; w["repeat_word"] = 1; w["improper"] = 1;
                w["not_typed"] = 0; return w;
            }

            /// <summary>
            /// Negative weights are clamped to 0. A kind missing from Weights, or a null Weights,
            /// falls back to the default table, whose indexer throws KeyNotFoundException for a
            /// kind it lacks.
            /// </summary>
            public double W(string kind)
            {
                if (kind == "capital" && !CaseSensitive) return 0;
                double v;
                return Weights != null && Weights.TryGetValue(kind, out v) ? Math.Max(0, v) : DefaultWeights()[kind];
            }
        }

        // Verdict per typed word — shown by the UI as a marked word
        public sealed class WordResult
        {
            public string Kind;       // when Category is an error: specific type code (spelling, punctuation, …)
            public double Weight;     // weight the rules applied; 0 = not counted
            public bool Correct { get { return Category == Cat.Correct; } }
            /// <summary>
            /// 1-based position in Details, taken from idx in Grade.
            /// </summary>
            public int Index;
            public string Expected;
            public string Typed;
            /// <summary>
            /// The raw forms fall back to the compared forms in Add when no raw word is available.
            /// </summary>
            public string ExpectedRaw;
            public string TypedRaw;
            public Cat Category;
        }

        public sealed class Report
        {
            public double MaxMarks   = TypingGrader.MaxMarks;
            public double PassMarks  = TypingGrader.PassMarks;
            /// <summary>
            /// ApplyRules sets this to false only when a minimum word count is set and not reached;
            /// all figures are still computed.
            /// </summary>
            public bool Evaluated    = true;          // false = below "candidate must type at least N words"
            public bool DefaultRules = true;          // true only when the rules are the stock ones
            public string MarksMode  = "per_word";
            public string Unit       = "words";
            public List<string> RuleLines = new List<string>();   // per-condition lines for the report
            public Dictionary<string, int> KindCounts = new Dictionary<string, int>();
            public Dictionary<string, double> KindWeights = new Dictionary<string, double>();
            public string PassRule = "";
            public string MarksFormula = "";
            public string GrossFormula = "";
            public string NetFormula = "";
            public string ErrorFormula = "";
            public bool Hindi;
            public int  TotalWords;       // passage words
            public int  TypedWords;       // words actually typed
            public int  CorrectWords;
            public int  FullErrors;
            public int  CapitalErrors;
            public int  SpacingErrors;
            public int  Omissions;        // passage words skipped
            public int  Additions;        // extra words typed
            public int  NotTyped;         // passage words after the last typed word
            public int  ImproperTyping;   // word typed with a wrong letter form
            public int  RepeatKeyExtra;   // Hindi: extra repeated keys
            public int  TotalErrors;
            public int  QualifyWpm;          // qualifying net speed; 0 = none
            public string PassageText = "";
            public string TypedText   = "";   // exactly what was typed
            public int  Keystrokes;
            public int  Backspaces;
            public double DurationSec;
            /// <summary>
            /// Shows up to two decimals, so 2.5 gives "2.5" and 3 gives "3".
            /// </summary>
            public string MistakesText { get { return Mistakes.ToString("0.##"); } }
            public string DurationText {
                // Rounds to whole seconds: 125.6 s becomes 126, shown as "02:06".
                get { int s = (int)Math.Round(DurationSec); return string.Format("{0:00}:{1:00}", s / 60, s % 60); }
            }
            /// <summary>
            /// Holds verdicts in walk order, with trailing NotTyped entries last.
            /// </summary>
            public List<WordResult> Details = new List<WordResult>();

            // ── Speed & accuracy ─────────────────────────────────────────────
            public bool WpmMode;              // pass on net speed only; marks are not a pass condition
            public double Marks;              // out of MaxMarks
            public double MarksPerWord;       // 0.05 (En) / 0.0625 (Hi) by default
            public double ErrorPercent;       // Mistakes ÷ error base × 100
            public double Accuracy;           // (words typed − mistakes) ÷ words typed × 100
            public double GrossWpm;           // units typed ÷ minutes
            public double NetWpm;             // per the rules above
            public bool   Pass;               // all pass conditions met
            public double Mistakes;           // weighted mistakes after the ignored share
            public double MistakesBeforeIgnore;
            public double IgnoredMistakes;
            public int    ScoredWords;        // passage words typed without a counted mistake
        }

        /// <summary>
        /// NoPunct removes these characters, including Devanagari sentence marks and curly quotes.
        /// </summary>
        const string Punct = ".,;:!?'\"-()[]{}।॥‘’“”/";

        /// <summary>
        /// A null word gives an empty string.
        /// </summary>
        static string NoPunct(string w)
        {
            var sb = new StringBuilder();
            string ws = w ?? "";
            for (int i = 0; i < ws.Length; i++) { char c = ws[i]; if (Punct.IndexOf(c) < 0) sb.Append(c); }
            return sb.ToString();
        }

        /// <summary>
        /// True when got is exp with one letter doubled. exp "wait" against got "waiit" matches at
        /// k = 3, where got[3] equals got[2] and removing it leaves "wait".
        /// </summary>
        static bool RepeatLetter(string exp, string got)
        {
            if (exp == null || got == null || got.Length != exp.Length + 1) return false;
            for (int k = 1; k < got.Length; k++)
                if (got[k] == got[k - 1] && string.Equals(got.Remove(k, 1), exp, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // Classifies each word's error kind and applies the exam rules to the report.
        static void ApplyRules(Report r, Rules R, bool hindi, double secondsUsed)
        {
            // The first pass gives every verdict an error code (Kind), or null for Correct. Only
            // FullError reaches the checks after the Addition branch.
            var ds = r.Details; int i; WordResult w; Cat cat;
            for (i = 0; i < ds.Count; i++)
            {
                w = ds[i]; cat = w.Category;
                if (cat == Cat.Correct) { w.Kind = null; continue; }
                if (cat == Cat.Capitalization) { w.Kind = "capital"; continue; }
                if (cat == Cat.Spacing) { w.Kind = "spacing"; continue; }
                if (cat == Cat.Omission) { w.Kind = "omission"; continue; }
                if (cat == Cat.NotTyped) { w.Kind = "not_typed"; continue; }
                if (cat == Cat.ImproperTyping) { w.Kind = "improper"; continue; }
                if (cat == Cat.Addition)
                {
                    // an extra word equal to the previous passage word or typed word → repeat_word
                    string exp = null, prev = null; int j;
                    // exp is the nearest earlier verdict's passage word and prev is the
                    // immediately previous verdict's typed word. Passage "the cat" typed as "the
                    // the cat" marks the second "the" as repeat_word.
                    for (j = i - 1; j >= 0; j--) if (ds[j].Expected != null) { exp = ds[j].Expected; break; }
                    if (i > 0) prev = ds[i - 1].Typed;
                    bool rep = w.Typed != null && (SameIgnoreCase(w.Typed, exp) || SameIgnoreCase(w.Typed, prev));
                    w.Kind = rep ? "repeat_word" : "addition";
                    continue;
                }
                // full error: a word that matches once punctuation is stripped is a punctuation error
                string exp2 = w.Expected ?? "", got = w.Typed ?? "";
                // Checks run in order and the first match wins: punctuation, repeat_letter,
                // incomplete, then spelling. "Hello," typed as "Hello" strips to "Hello" on both
                // sides and is punctuation; a passage word made only of punctuation skips this
                // check.
                string e0 = NoPunct(exp2), g0 = NoPunct(got);
                if (e0.Length > 0 && (e0 == g0 || (!R.CaseSensitive && SameIgnoreCase(e0, g0))
                    || SameIgnoreCase(e0, g0))) { w.Kind = "punctuation"; continue; }
                if (RepeatLetter(exp2, got)) { w.Kind = "repeat_letter"; continue; }
                // Catches a strict prefix: "typing" typed as "typ" is incomplete.
                if (got.Length > 0 && got.Length < exp2.Length && exp2.StartsWith(got, StringComparison.OrdinalIgnoreCase))
                    { w.Kind = "incomplete"; continue; }
                w.Kind = "spelling";
            }

            // two adjacent wrong words typed in swapped order
            int p; WordResult a2, a3;
            // Runs after the kinds are set and overwrites them; p++ skips the partner so no word
            // joins two pairs. Passage "red car" typed as "car red" gives two tied FullErrors,
            // which become a transposition weighing 1 each.
            for (p = 0; p + 1 < ds.Count; p++)
            {
                a2 = ds[p]; a3 = ds[p + 1];
                if (a2.Category == Cat.FullError && a3.Category == Cat.FullError
                    && a2.Expected != null && a3.Expected != null && a2.Typed != null && a3.Typed != null
                    && SameIgnoreCase(a2.Expected, a3.Typed) && SameIgnoreCase(a3.Expected, a2.Typed))
                { a2.Kind = a3.Kind = "transposition"; p++; continue; }
            }
            {
            // KindCounts also counts zero-weight kinds such as omission, while KindWeights stores
            // the unhalved weight per kind.
            double tot = 0;
            r.KindCounts.Clear(); r.KindWeights.Clear();
            foreach (WordResult x in ds)
            {
                if (x.Kind == null) { x.Weight = 0; continue; }
                // a transposition's weight is split between its two words
                double wt2 = R.W(x.Kind); if (x.Kind == "transposition") wt2 /= 2;
                x.Weight = wt2; tot += wt2;
                int c0; r.KindCounts.TryGetValue(x.Kind, out c0); r.KindCounts[x.Kind] = c0 + 1;
                r.KindWeights[x.Kind] = R.W(x.Kind);
            }
            r.MistakesBeforeIgnore = tot;
            // IgnorePercent 2 with 150 typed words forgives 3, and never more than the total: 5
            // weighted mistakes become 2.
            r.IgnoredMistakes = Math.Min(tot, Math.Max(0, R.IgnorePercent) / 100.0 * r.TypedWords);
            r.Mistakes = Math.Max(0, tot - r.IgnoredMistakes);
            }
            // A passage word counts as scored when its verdict weighs nothing and is not an
            // omission, NotTyped or addition. A zero-weight Spacing verdict counts each passage
            // word it joined.
            long scored = 0;
            foreach (WordResult x in ds) if (!(x.Weight > 0) && x.Expected != null && x.Category != Cat.Omission && x.Category != Cat.NotTyped && x.Category != Cat.Addition)
                    { scored += x.Category == Cat.Spacing ? SplitWords(x.Expected).Length : 1; }
            r.ScoredWords = (int)Math.Min(int.MaxValue, scored);
            // Times of at most one second count as one second, so speed never divides by zero; 600
            // s gives 10 minutes.
            double minutes = secondsUsed <= 1 ? 1.0 / 60.0 : secondsUsed / 60.0;
            bool byKeys = R.Unit == "keystrokes";
            int cpw = Math.Max(1, R.CharsPerWord);
            // The keystroke unit counts characters of the typed text, minus leading whitespace,
            // rather than the Keystrokes field: 1500 characters at 5 per word over 10 minutes give
            // gross 30.
            string strokes = (r.TypedText ?? "").TrimStart();
            double gross = byKeys ? (double)strokes.Length / cpw : r.TypedWords;
            r.Unit = byKeys ? "keystrokes" : "words";
            r.GrossWpm = gross / minutes;
            if (R.PenaltyMode == "word_chars")
            {
                // keystrokes of each wrong word are taken off
                double wrongKeys = 0;
                // A weighted word's raw typed length is removed in full when its weight is 1 or
                // more, otherwise in proportion to the weight. In word units, each weighted
                // verdict with a typed word removes one word.
                foreach (WordResult x in ds) if (x.Weight > 0 && x.TypedRaw != null) wrongKeys += x.TypedRaw.Length * Math.Min(1d, x.Weight);
                double netUnits = byKeys ? (strokes.Length - wrongKeys) / cpw
                                       : r.TypedWords - ds.FindAll(d => d.Weight > 0 && d.Typed != null).Count;
                r.NetWpm = Math.Max(0, netUnits) / minutes;
            }
            else r.NetWpm = Math.Max(0, gross - r.Mistakes * Math.Max(0, R.PenaltyUnits)) / minutes;
            // A zero base gives 0 percent instead of dividing by zero.
            double errBase = R.ErrorBase == "passage" ? r.TotalWords : R.ErrorBase == "units" ? gross : r.TypedWords;
            r.ErrorPercent = errBase > 0 ? r.Mistakes * 100.0 / errBase : 0.0;
            // Always relative to typed words: 200 typed with 6 mistakes gives 97, floored at 0.
            r.Accuracy = r.TypedWords > 0
                ? Math.Max(0, (r.TypedWords - r.Mistakes) * 100.0 / r.TypedWords)
                : 0.0;
            string mode = R.MarksMode ?? "per_word"; r.MarksMode = mode;
            double top = r.MaxMarks;
            switch (mode)
            {
                case "slab":
                    {
                        double m = 0;
                        // Slabs come sorted highest first, and the first threshold the net speed
                        // reaches wins. "40:5, 35:4" at 37.2 WPM gives 4; below every threshold
                        // gives 0.
                        foreach (double[] sb in ParseSlabs(hindi ? R.SlabsHi : R.SlabsEn)) if (r.NetWpm + 1e-9 >= sb[0]) { m = sb[1]; break; }
                        r.Marks = Math.Min(top, m);
                        break;
                    }
                case "deduct":
                    r.Marks = Math.Max(0, top - r.Mistakes * (hindi ? R.DeductHi : R.DeductEn));
                    break;
                case "wpm_linear":
                    r.Marks = Math.Min(top, Math.Max(0, r.NetWpm * (hindi ? R.FactorHi : R.FactorEn)));
                    break;
                case "none":
                    r.Marks = 0;
                    break;
                default:
                    // Per_word: 300 scored words × 0.05 give 15, capped at MaxMarks.
                    r.Marks = Math.Min(top, r.ScoredWords * r.MarksPerWord);
                    break;
            }
            // Each enabled condition adds one line and is ANDed into the result; a failed word
            // minimum clears Evaluated, but the other conditions are still checked.
            r.RuleLines.Clear();
            bool allMet = true;
            int minw = hindi ? R.MinWordsHi : R.MinWordsEn;
            if (minw > 0) { bool ok = r.TypedWords >= minw; r.Evaluated = ok; r.RuleLines.Add("Typed words " + r.TypedWords + (ok ? " ≥ " : " < ") + minw + (ok ? "  ✓" : "  ✗ (जाँचा ही नहीं जाता)")); allMet &= ok; }
            // Marks are not checked in speed-only mode, in "none" mode, or when PassMarks is 0.
            if (!r.WpmMode && mode != "none" && r.PassMarks > 0) { bool ok = r.Marks + 1e-9 >= r.PassMarks; r.RuleLines.Add("Marks " + r.Marks.ToString("0.00") + (ok ? " ≥ " : " < ") + r.PassMarks.ToString("0.##") + (ok ? "  ✓" : "  ✗")); allMet &= ok; }
            if (r.QualifyWpm > 0) { bool ok = r.NetWpm + 1e-9 >= r.QualifyWpm; r.RuleLines.Add("Net Speed " + r.NetWpm.ToString("0.##") + (ok ? " ≥ " : " < ") + r.QualifyWpm + " WPM" + (ok ? "  ✓" : "  ✗")); allMet &= ok; }
            double maxErr = hindi ? R.MaxErrPctHi : R.MaxErrPctEn;
            if (maxErr > 0) { bool ok = r.ErrorPercent <= maxErr + 1e-9; r.RuleLines.Add("Error " + r.ErrorPercent.ToString("0.##") + "%" + (ok ? " ≤ " : " > ") + maxErr.ToString("0.##") + "%" + (ok ? "  ✓" : "  ✗")); allMet &= ok; }
            double minAcc = hindi ? R.MinAccHi : R.MinAccEn;
            if (minAcc > 0) { bool ok = r.Accuracy + 1e-9 >= minAcc; r.RuleLines.Add("Accuracy " + r.Accuracy.ToString("0.#") + "%" + (ok ? " ≥ " : " < ") + minAcc.ToString("0.#") + "%" + (ok ? "  ✓" : "  ✗")); allMet &= ok; }
            // With no enabled condition the result passes and one fixed Hindi note is shown.
            if (r.RuleLines.Count == 0) { allMet = true; r.RuleLines.Add("कोई पास-शर्त नहीं (सिर्फ अभ्यास)"); }
            r.Pass = allMet;
            // This summary repeats the condition tests above and must stay in step with them.
            var conds = new List<string>();
            if (minw > 0) conds.Add("कम से कम " + minw + " शब्द");
            if (!r.WpmMode && mode != "none" && r.PassMarks > 0) conds.Add("Marks ≥ " + r.PassMarks.ToString("0.##"));
            if (r.QualifyWpm > 0) conds.Add("Net ≥ " + r.QualifyWpm + " WPM");
            if (maxErr > 0) conds.Add("Error ≤ " + maxErr.ToString("0.##") + "%");
            if (minAcc > 0) conds.Add("Accuracy ≥ " + minAcc.ToString("0.#") + "%");
            r.PassRule = conds.Count > 0 ? string.Join("  ·  ", conds.ToArray()) : "कोई शर्त नहीं";
            // These texts describe the computation above and reuse the same unit and time labels.
            string num = byKeys ? "(Keys ÷ " + cpw + ")" : "Words Typed";
            string den = R.TimeAllotted ? "पूरा समय (min)" : "Time (min)";
            r.GrossFormula = num + " ÷ " + den;
            r.NetFormula = R.PenaltyMode == "word_chars"
                ? (byKeys ? "(Keys − गलत शब्दों के keys) ÷ " + cpw + " ÷ " + den : "(Words − गलत शब्द) ÷ " + den)
                : "(" + num + " − गलती × " + R.PenaltyUnits.ToString("0.##") + ") ÷ " + den;
            r.ErrorFormula = "गलती ÷ " + (R.ErrorBase == "passage" ? "Passage के शब्द" : R.ErrorBase == "units" ? num : "Words Typed") + " × 100" + (R.IgnorePercent > 0 ? "  (" + R.IgnorePercent.ToString("0.##") + "% माफ़)" : "");
            switch (mode)
            {
                case "slab": r.MarksFormula = "Net WPM से अंक: " + (hindi ? R.SlabsHi : R.SlabsEn); break;
                case "deduct": r.MarksFormula = top.ToString("0.##") + " − गलती × " + (hindi ? R.DeductHi : R.DeductEn).ToString("0.##"); break;
                case "wpm_linear": r.MarksFormula = "Net WPM × " + (hindi ? R.FactorHi : R.FactorEn).ToString("0.###"); break;
                case "none": r.MarksFormula = "अंक नहीं — सिर्फ qualify"; break;
                default: r.MarksFormula = "सही शब्द × " + r.MarksPerWord.ToString("0.####"); break;
            }
            // True only when every listed setting is stock; marks caps, pass marks, qualifying
            // speeds, per-word rates and slabs are not compared.
            r.DefaultRules = mode == "per_word" && !byKeys && !R.TimeAllotted
                && R.CaseSensitive && R.IgnorePercent <= 0 && R.PenaltyMode != "word_chars"
                && Math.Abs(R.PenaltyUnits - 1) < 1e-9 && R.ErrorBase == "typed" && SameWeights(R)
                && minw <= 0 && maxErr <= 0 && minAcc <= 0;
        }
        /// <summary>
        /// Compares effective weights through W, so keys added to Weights that the default table
        /// lacks are ignored.
        /// </summary>
        static bool SameWeights(Rules R)
        {
            foreach (KeyValuePair<string, double> kv in Rules.DefaultWeights())
                if (Math.Abs(R.W(kv.Key) - kv.Value) > 1e-9) return false;
            return true;
        }

        /// <summary>
        /// Splits on commas or semicolons into "threshold:marks" pairs in invariant culture and
        /// skips malformed pieces: "35:4; 40:5" gives [40, 5] then [35, 4].
        /// </summary>
        public static List<double[]> ParseSlabs(string s)
        {
            var L = new List<double[]>();
            foreach (string part in (s ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split(':');
                double a, b;
                if (kv.Length == 2 && double.TryParse(kv[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out a)
                    && double.TryParse(kv[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out b))
                    L.Add(new[] { a, b });
            }
            L.Sort((x, y) => y[0].CompareTo(x[0]));   // highest slab wins
            return L;
        }

        /// <summary>
        /// Display labels for Kind codes; an unknown code is returned unchanged and null gives an
        /// empty string.
        /// </summary>
        public static string KindName(string k)
        {
            switch (k)
            {
                case "spelling": return "गलत शब्द / spelling";
                case "incomplete": return "अधूरा शब्द";
                case "punctuation": return "विराम चिह्न (, . ? ।)";
                case "repeat_letter": return "अक्षर दोहराया";
                case "transposition": return "शब्द आगे-पीछे";
                case "capital": return "Capital / small";
                case "spacing": return "Space की गलती";
                case "omission": return "शब्द छूटा";
                case "addition": return "Extra शब्द";
                case "repeat_word": return "शब्द दोहराया";
                case "improper": return "गलत keys से बना अक्षर";
                case "not_typed": return "बाकी passage";
                default: return k ?? "";
            }
        }

        /// <summary>
        /// The only place the walk raises Report counters, so a verdict added here is always
        /// counted.
        /// </summary>
        static void Add(Report r, int idx, string exp, string got, Cat cat,
                        string expRaw = null, string gotRaw = null)
        {
            r.Details.Add(new WordResult { Index = idx, Expected = exp, Typed = got, Category = cat, ExpectedRaw = expRaw ?? exp, TypedRaw = gotRaw ?? got });
            switch (cat)
            {
                case Cat.Correct: r.CorrectWords++; break;
                case Cat.FullError: r.FullErrors++; break;
                case Cat.Capitalization: r.CapitalErrors++; break;
                case Cat.Spacing: r.SpacingErrors++; break;
                case Cat.Omission: r.Omissions++; break;
                case Cat.Addition: r.Additions++; break;
                case Cat.NotTyped: r.NotTyped++; break;
                case Cat.ImproperTyping: r.ImproperTyping++; break;
            }
        }

        // How many words are needed to reach the pass marks at a given rate.
        public static int WordsNeededForPass(bool hindi)
        {
            // Uses the constants, not any Rules: English needs about 9 / 0.05 = 180 words and
            // Hindi 9 / 0.0625 = 144, rounded up.
            double per = hindi ? MarksPerWordHindi : MarksPerWordEnglish;
            return (int)Math.Ceiling(PassMarks / per);
        }
    }
}
