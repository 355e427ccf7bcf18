/*
 * Applies PowerPoint question specs to an open presentation through late-bound COM calls, so that
 * each change a spec describes is actually made. Apply walks the specs in order and passes each
 * one to One, which switches on check_type. One finds its targets in three ways: slides through
 * the baseline slide-ID list, text ranges through Ranges, and shapes through AnimShapes. It then
 * sets properties through the GradeKit helpers. Expected failures are raised as SolveSkip with a
 * message, and Apply collects every failure instead of stopping. The state shared between specs is
 * the presentation itself, which each spec changes for the ones after it, plus one temporary
 * picture file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Self-Test: applies each PowerPoint question spec to the open
    /// presentation (late-bound COM), so the grader can be checked.
    /// </summary>
    static class PptSolver
    {
        /// <summary>
        /// Marks a failure the code expected and explained. Apply records its message unchanged,
        /// while any other exception gets the check type and the exception type name added in
        /// front.
        /// </summary>
        class SolveSkip : Exception { public SolveSkip(string m) : base(m) { } }

        /// <summary>
        /// Maps transition names to the EntryEffect codes that ppt_transition writes. First reads
        /// only element 0 of each array, so every entry holds a single code. Some names share a
        /// code, such as "clock" and "wheel". Lookups use each '|'-separated alternative after it
        /// has passed through GradeKit.Key.
        /// </summary>
        static readonly Dictionary<string, int[]> TR = new Dictionary<string, int[]>()
        {
            { "cut", new[] { 257 } },   { "fade", new[] { 3849 } },
            { "push", new[] { 3855 } }, { "wipe", new[] { 2817 } },
            { "split", new[] { 3587 } },{ "reveal", new[] { 3894 } },
            { "random_bars", new[] { 2306 } }, { "shape", new[] { 3845 } },
            { "uncover", new[] { 2049 } }, { "cover", new[] { 1281 } },
            { "flash", new[] { 3909 } }, { "dissolve", new[] { 1537 } },
            { "checkerboard", new[] { 1025 } }, { "blinds", new[] { 769 } },
            { "clock", new[] { 3857 } }, { "wheel", new[] { 3857 } },
            { "zoom", new[] { 3345 } }, { "random", new[] { 513 } },
            { "honeycomb", new[] { 3898 } }, { "vortex", new[] { 3863 } },
            { "shred", new[] { 3910 } }, { "switch", new[] { 3901 } },
            { "flip", new[] { 3905 } }, { "gallery", new[] { 3880 } },
            { "cube", new[] { 3914 } }, { "doors", new[] { 3884 } },
            { "box", new[] { 3922 } }, { "ripple", new[] { 3867 } },
            { "glitter", new[] { 3872 } }, { "ferris_wheel", new[] { 3899 } },
            { "conveyor", new[] { 3882 } }, { "rotate", new[] { 3918 } },
            { "window", new[] { 3886 } }, { "orbit", new[] { 3926 } },
            { "fly_through", new[] { 3890 } }, { "pan", new[] { 3930 } },
            { "comb", new[] { 3847 } }, { "newsflash", new[] { 3850 } },
            { "strips", new[] { 2561 } }, { "wedge", new[] { 3856 } },
        };

        /// <summary>
        /// Maps animation names to the effect IDs passed to MainSequence.AddEffect. Several names
        /// share one ID, such as appear/disappear, the fly variants, and shape/circle. Exit is not
        /// encoded here; the ppt_animation case sets the Exit flag separately from a "exit:"
        /// prefix.
        /// </summary>
        static readonly Dictionary<string, int[]> AN = new Dictionary<string, int[]>()
        {
            { "appear", new[] { 1 } }, { "disappear", new[] { 1 } },
            { "fade", new[] { 10 } },  { "fly", new[] { 2 } },
            { "fly_in", new[] { 2 } }, { "fly_out", new[] { 2 } },
            { "float", new[] { 30 } }, { "float_in", new[] { 30 } },
            { "split", new[] { 16 } }, { "wipe", new[] { 22 } },
            { "shape", new[] { 6 } },  { "wheel", new[] { 21 } },
            { "random_bars", new[] { 14 } }, { "grow_turn", new[] { 31 } },
            { "zoom", new[] { 23 } },  { "swivel", new[] { 19 } },
            { "bounce", new[] { 26 } },
            { "pulse", new[] { 76 } }, { "teeter", new[] { 80 } },
            { "spin", new[] { 61 } },  { "grow_shrink", new[] { 59 } },
            { "desaturate", new[] { 74 } }, { "darken", new[] { 73 } },
            { "lighten", new[] { 78 } }, { "transparency", new[] { 62 } },
            { "object_color", new[] { 54 } }, { "font_color", new[] { 56 } },
            { "underline", new[] { 67 } }, { "bold_flash", new[] { 63 } },
            { "wave", new[] { 82 } },
            { "blinds", new[] { 3 } }, { "box", new[] { 4 } },
            { "checkerboard", new[] { 5 } }, { "circle", new[] { 6 } },
            { "diamond", new[] { 8 } }, { "dissolve", new[] { 9 } },
            { "peek", new[] { 12 } }, { "plus", new[] { 13 } },
            { "spiral", new[] { 15 } }, { "stretch", new[] { 17 } },
            { "strips", new[] { 18 } }, { "wedge", new[] { 20 } },
            { "random", new[] { 24 } }, { "boomerang", new[] { 25 } },
            { "credits", new[] { 28 } },
        };

        /// <summary>Returns null when every spec was applied, else the joined failure messages.</summary>
        public static string Apply(object app, object pres, List<int> baseIds,
                                   List<QuestionSpec> specs)
        {
            // Collects one message for each spec that could not be applied.
            List<string> failed = new List<string>();
            // Specs run in list order against the same presentation, so later specs see earlier
            // changes. For example, a slide added by one spec raises the count that a later
            // ppt_slide_count starts from.
            foreach (QuestionSpec s in specs)
            {
                // The catches are per spec, so one failure does not stop the specs that follow it.
                try { One(app, pres, baseIds, s); }
                catch (SolveSkip sk) { failed.Add(sk.Message); }
                catch (Exception ex)
                {
                    // An unexpected exception is tagged with the spec's check type, giving a
                    // message such as "[ppt_bold] NullReferenceException: ...".
                    failed.Add("[" + s.check_type + "] " + ex.GetType().Name +
                               ": " + ex.Message);
                }
            }
            // Returns null for full success. Otherwise the messages are joined with " ; ", so two
            // failures give "first ; second".
            return failed.Count == 0 ? null : String.Join(" ; ", failed.ToArray());
        }

        /// <summary>
        /// Finds a slide object from a SlideID. It tries Slides.FindBySlideID first. When that
        /// yields null, it scans every current slide and compares SlideID. It returns null when no
        /// slide matches, for example after the slide was deleted.
        /// </summary>
        static object ById(object pres, int id)
        {
            object hit = GradeKit.C(GradeKit.G(pres, "Slides"), "FindBySlideID", id);
            if (hit != null) return hit;
            int n = PptDynamicGrader.SlideCount(pres);
            for (int i = 1; i <= n; i++)
            {
                object sl = PptDynamicGrader.Slide(pres, i);
                // A slide whose SlideID cannot be read is treated as -1 in the comparison.
                if (GradeKit.Int(GradeKit.G(sl, "SlideID"), -1) == id) return sl;
            }
            return null;
        }

        /// <summary>
        /// A 1-based number within the baseline list selects that original slide by its ID. So
        /// number 2 still means the slide that was second at the start, even if slides were
        /// inserted before it since. The result can be null.
        /// </summary>
        static object SlideOf(object pres, List<int> ids, int no)
        {
            if (no >= 1 && no <= ids.Count) return ById(pres, ids[no - 1]);
            // A number outside the baseline list falls back to the current position. For example,
            // with 3 baseline IDs and no=5, the slide now fifth is used.
            return PptDynamicGrader.Slide(pres, no);
        }

        /// <summary>
        /// With a positive number, returns exactly that one slide, or throws SolveSkip if it is
        /// missing. With zero or less, returns a set of slides. When onlyOriginal is set and the
        /// baseline is non-empty, that set is the baseline slides still present, and deleted ones
        /// are skipped silently. Otherwise it is every current slide in order.
        /// </summary>
        static List<object> SlidesOf(object pres, List<int> ids, int no,
                                     bool onlyOriginal)
        {
            List<object> outs = new List<object>();
            if (no >= 1)
            {
                object s = SlideOf(pres, ids, no);
                if (s == null) throw new SolveSkip("✗ slide " + no + " nahi mili");
                outs.Add(s); return outs;
            }
            // The transition, footer, background and similar cases pass onlyOriginal. This means
            // slides added by earlier specs are left out when no slide number is given.
            if (onlyOriginal && ids.Count > 0)
            {
                foreach (int id in ids)
                {
                    object s = ById(pres, id);
                    if (s != null) outs.Add(s);
                }
            }
            else
            {
                int total = PptDynamicGrader.SlideCount(pres);
                for (int i = 1; i <= total; i++) outs.Add(PptDynamicGrader.Slide(pres, i));
            }
            return outs;
        }

        static List<object> Ranges(object pres, List<int> ids,
                                   int no, string phrase)
        {
            List<object> outs = new List<object>();
            string p = (phrase ?? "").Trim();
            // Only the keyword tests use the lower-cased copy. The search below keeps p, because
            // the comparison there already ignores case.
            string kp = p.ToLowerInvariant();
            // A positive number gives a one-item list, which may hold null and is skipped below.
            // Otherwise every current slide is used, not just the baseline ones.
            List<object> slides = no >= 1
                ? new List<object>(new[] { SlideOf(pres, ids, no) })
                : SlidesOf(pres, ids, 0, false);
            // At most two passes. The first searches the requested slide. If a phrase is not found
            // there, the second searches all slides. For example, if "Budget" is missing from
            // slide 3 but present on slide 5, the second pass returns the match on slide 5.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                foreach (object sl in slides)
        {
            // SlideOf can return null when the slide is gone.
            if (sl == null) continue;
            foreach (object shp in PptDynamicGrader.ShapesOf(sl))
            {
                // Shapes without text are skipped before any placeholder or text check.
                if (!PptDynamicGrader.HasText(shp)) continue;
                int ph = PptDynamicGrader.PhType(shp);
                object tr = OfficeLate.GetPath(shp, "TextFrame", "TextRange");
                string txt = GradeKit.Str(GradeKit.G(tr, "Text"));
                // Placeholder types 1, 3 and 5 count as title here. AnimShapes and the
                // ppt_title_text case use the same set.
                if (kp == "@title")
                { if (ph != 1 && ph != 3
                      && ph != 5) continue;
                    outs.Add(tr); continue; }
                if (kp == "@subtitle")
                { if (ph != 4) continue;
                  outs.Add(tr); continue; }
                if (kp == "@body")
                { if (ph != 2
                      && ph != 6
                      && ph != 7) continue;
                  outs.Add(tr); continue; }
                // With no phrase, the whole text range of each text shape is used.
                if (p == "") { outs.Add(tr); continue; }
                // Finds every occurrence in this shape's text, moving forward after each match.
                int idx = 0;
                while (idx < txt.Length)
                {
                    int at = txt.IndexOf(p, idx, StringComparison.OrdinalIgnoreCase);
                    if (at < 0) break;
                    // Characters is 1-based, hence at + 1. For example, "world" in "Hello world"
                    // is found at index 6, which gives Characters(7, 5).
                    object ch = GradeKit.C(tr, "Characters", at + 1, p.Length);
                    // A null Characters result is dropped rather than added to the list.
                    if (ch != null) outs.Add(ch);
                    // Skipping the whole phrase length means matches never overlap. For example,
                    // "aa" in "aaa" yields only the range at position 1.
                    idx = at + Math.Max(1, p.Length);
                }
            }
        }
                // Stops after the first pass in three cases: something was found, the first pass
                // already covered all slides (no < 1), or the phrase is empty.
                if (outs.Count > 0 || no < 1 || p == "") break;
                // The keyword selectors are not retried across slides; they fail on the requested
                // slide alone.
                if (p.StartsWith("@")) break;
                // The second pass searches every current slide.
                slides = SlidesOf(pres, ids, 0, false);
            }
            // No match on either pass is reported with the phrase and the slide number.
            if (outs.Count == 0)
                throw new SolveSkip("✗ text '" + p + "' slide " + no + " par nahi mila");
            return outs;
        }

        /// <summary>
        /// Converts a TextRange into the matching TextRange2 range in the owning shape's
        /// TextFrame2. Callers use it to set Strike and Spacing through TextFrame2. Parent.Parent
        /// of the range is taken as the shape. Returns null when no TextFrame2 path is available.
        /// </summary>
        static object Shape2For(object tr)
        {
            object tf2 = OfficeLate.GetPath(GradeKit.G(GradeKit.G(tr, "Parent"), "Parent"), "TextFrame2", "TextRange");
            if (tf2 == null) return null;
            // Start and Length are copied so that only the same characters change. When Length
            // cannot be read, the whole TextFrame2 range is returned instead.
            int st = GradeKit.Int(GradeKit.G(tr, "Start"), 1);
            int ln = GradeKit.Int(GradeKit.G(tr, "Length"), -1);
            if (ln >= 0) return GradeKit.C(tf2, "Characters", st, ln);
            return tf2;
        }

        /// <summary>
        /// Sets one Font property on every range. Callers pass -1 as the COM true value for
        /// switches such as Bold.
        /// </summary>
        static void Font(List<object> rs, string prop, object val)
        { foreach (object r in rs) GradeKit.S(GradeKit.G(r, "Font"), prop, val); }

        /// <summary>
        /// Does the same as Font, but for a ParagraphFormat property on every range.
        /// </summary>
        static void Para(List<object> rs, string prop, object val)
        {
            foreach (object r in rs) GradeKit.S(GradeKit.G(r, "ParagraphFormat"), prop, val);
        }

        /// <summary>
        /// Theme colour (ObjectThemeColor, with Brightness for tint/shade)
        /// or a plain RGB colour.
        /// </summary>
        static void SetColor(object colorFormat, string v)
        {
            // The theme path is tried first. Only when ParseTheme fails is the value read as a
            // plain colour.
            int tc; double bri;
            if (GradeKit.ParseTheme(v, out tc, out bri))
            {
                // The first four theme indices map to 13 through 16, and every later index shifts
                // by one. For example, tc 4 gives 5.
                int mso = tc == 0 ? 13
                        : tc == 1 ? 14
                        : tc == 2 ? 15
                        : tc == 3 ? 16
                        : (tc + 1);
                GradeKit.S(colorFormat, "ObjectThemeColor", mso);
                // Brightness is written only when it differs from zero by more than 0.001, so an
                // untinted theme colour leaves it untouched.
                if (Math.Abs(bri) > 0.001)
                    GradeKit.S(colorFormat, "Brightness", (float)bri);
                return;
            }
            // A negative result from GradePlus.Bgr means the colour text was not understood, which
            // becomes a SolveSkip.
            int rgb = GradePlus.Bgr(v);
            if (rgb < 0) throw new SolveSkip("rang '" + v + "' samajh nahi aaya");
            GradeKit.S(colorFormat, "RGB", rgb);
        }

        /// <summary>
        /// Provides a small picture for ppt_picture and for picture backgrounds. The file is
        /// created in the temp folder only when it is absent. An existing file with that name is
        /// reused as it is.
        /// </summary>
        static string TempPng()
        {
            string p = Path.Combine(Path.GetTempPath(), "tm_selftest_pic.png");
            if (!File.Exists(p))
            {
                // The picture is 120 by 80 pixels. It is saved inside the using blocks, before the
                // Graphics and the Bitmap are disposed.
                using (Bitmap bmp = new Bitmap(120, 80))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.SteelBlue);
                    g.FillEllipse(Brushes.Gold, 30, 15, 60, 50);
                    bmp.Save(p, ImageFormat.Png);
                }
            }
            return p;
        }

        /// <summary>
        /// Splits v on '|' and returns the result for the first alternative that either parses as
        /// an integer or is a key in the map. For example, "vortex|fade" gives 3863, and "42" gives
        /// 42, so a raw code can be given directly. Returns def when v is null or empty, or when
        /// nothing matches.
        /// </summary>
        static int First(Dictionary<string, int[]> map, string v, int def)
        {
            foreach (string k in (v ?? "").Split('|'))
            {
                string kk = GradeKit.Key(k);
                int x;
                // Parses with the invariant culture, so a numeric code reads the same on every
                // system locale.
                if (int.TryParse(kk, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out x))
                    return x;
                int[] c;
                if (map.TryGetValue(kk, out c) && c.Length > 0) return c[0];
            }
            return def;
        }

        /// <summary>
        /// Despite returning a list, this picks one shape: the first match on the first slide that
        /// has any match. The selector is ph. Empty picks text, picture-type or autoshape-type
        /// shapes. The '@' keywords and the plain words pick by kind. Anything else picks a text
        /// shape containing ph. Throws SolveSkip when nothing matches.
        /// </summary>
        static List<object> AnimShapes(object pres, List<int> ids, int no,
                                       string ph)
        {
            List<object> outs = new List<object>();
            // Only the switch uses the lower-cased key. The default branch searches the text with
            // the original ph.
            string k = (ph ?? "").Trim().ToLowerInvariant();
            foreach (object sl in SlidesOf(pres, ids, no, false))
            {
                foreach (object shp in PptDynamicGrader.ShapesOf(sl))
                {
                    int p = PptDynamicGrader.PhType(shp);
                    int t = GradeKit.Int(GradeKit.G(shp, "Type"), 0);
                    bool hit;
                    switch (k)
                    {
                        case "":
                            hit = PptDynamicGrader.HasText(shp) || t == 13 /*pic*/
                                || t == 1 /*autoshape*/;
                            break;
                        case "@title":
                            hit = p == 1 || p == 3
                                || p == 5;
                            break;
                        case "@subtitle":
                            hit = p == 4;
                            break;
                        case "@body":
                            hit = p == 2
                                || p == 6
                                || p == 7;
                            break;
                        case "@picture": case "picture":
                            hit = PptDynamicGrader.IsPicture(shp); break;
                        case "@shape": case "shape":
                            // The "shape" selector accepts type 1 or type 9.
                            hit = t == 1 || t == 9; break;
                        case "@textbox": case "textbox":
                            hit = t == 17 /*msoTextBox*/; break;
                        case "@table": case "table":
                            hit = GradeKit.Tri(GradeKit.G(shp, "HasTable")); break;
                        default:
                            hit = PptDynamicGrader.HasText(shp) && PptDynamicGrader.Contains(PptDynamicGrader.ShapeText(shp), ph);
                            break;
                    }
                    // Stops at the first hit on this slide, so each slide contributes at most one
                    // shape.
                    if (hit) { outs.Add(shp); break; }
                }
                // Once a hit exists, the remaining slides are not scanned.
                if (outs.Count > 0) break;
            }
            if (outs.Count == 0)
                throw new SolveSkip("✗ animation ke liye object '" + ph +
                                    "' nahi mila");
            return outs;
        }

        /// <summary>
        /// Returns the first slide, by current position, whose normalised title equals the
        /// normalised wanted title, or null if none does. Delete, move and duplicate find their
        /// slide this way, by title rather than by number.
        /// </summary>
        static object FindTitled(object pres, string title)
        {
            int total = PptDynamicGrader.SlideCount(pres);
            for (int i = 1; i <= total; i++)
            {
                object sl = PptDynamicGrader.Slide(pres, i);
                if (PptDynamicGrader.Norm(PptDynamicGrader.TitleOf(sl)) == PptDynamicGrader.Norm(title))
                    return sl;
            }
            return null;
        }

        /// <summary>
        /// Inserts a slide with layout 2 at a 1-based position. A position outside 1..count+1
        /// appends instead. For example, with 4 slides, a position of 0 or 9 becomes 5.
        /// </summary>
        static object AddSlide(object pres, int at, string title)
        {
            object slides = GradeKit.G(pres, "Slides");
            int count = GradeKit.Int(GradeKit.G(slides, "Count"), 0);
            if (at < 1 || at > count + 1) at = count + 1;
            object s = GradeKit.C(slides, "Add", at, 2);
            if (s == null) throw new SolveSkip("Slides.Add nahi chala");
            if (!String.IsNullOrEmpty(title))
            {
                // The title text goes into the first placeholder of the new slide's placeholders.
                object ph = GradeKit.I(OfficeLate.GetPath(s, "Shapes", "Placeholders"), 1);
                GradeKit.S(OfficeLate.GetPath(ph, "TextFrame", "TextRange"), "Text", title);
            }
            return s;
        }

        /// <summary>
        /// Looks for a .thmx file in the 'Document Themes' folders next to
        /// the PowerPoint install path, skipping the default Office theme.
        /// </summary>
        static string ThemeFile(object app, string want)
        {
            // Starts from PowerPoint's Path and checks that folder, its parent and its grandparent
            // for subfolders whose names start with "Document Themes".
            string dir = GradeKit.Str(GradeKit.G(app, "Path"));
            List<string> folders = new List<string>();
            foreach (string up in new[] { dir, Path.Combine(dir, ".."),
                                          Path.Combine(dir, "..", "..") })
            {
                // A folder that cannot be read is ignored, and the search continues with the
                // others.
                try
                {
                    if (!Directory.Exists(up)) continue;
                    foreach (string d in Directory.GetDirectories(up, "Document Themes*"))
                        folders.Add(d);
                }
                catch { }
            }
            foreach (string f in folders)
            {
                try
                {
                    foreach (string t in Directory.GetFiles(f, "*.thmx"))
                    {
                        // Names are compared after GradeKit.Squash. The default theme files are
                        // skipped, so they are never returned.
                        string nm = GradeKit.Squash(Path.GetFileNameWithoutExtension(t));
                        if (nm == "officetheme" || nm == "office") continue;
                        // An empty wish, or "any", returns the first non-default theme found.
                        if (want == "" || GradeKit.Key(want) == "any") return t;
                        // Otherwise each '|'-separated alternative is squashed and compared with
                        // the squashed file name. The first file that matches any alternative
                        // wins.
                        foreach (string k in want.Split('|'))
                            if (GradeKit.Squash(k) == nm) return t;
                    }
                }
                catch { }
            }
            // A null result makes ppt_theme fail with a SolveSkip.
            return null;
        }

        /// <summary>
        /// Carries out one spec. check_type is trimmed and lower-cased. value1 is trimmed as v1 and
        /// normalised as k1 for keyword tests. para_no serves as the slide number sn. Most cases
        /// reach their targets through Ranges, SlidesOf, SlideFor or AnimShapes. An unknown check
        /// type falls through to a SolveSkip.
        /// </summary>
        static void One(object app, object pres,
                        List<int> ids, QuestionSpec s)
        {
            string ct = (s.check_type ?? "").Trim().ToLowerInvariant();
            string v1 = (s.value1 ?? "").Trim();
            string k1 = GradeKit.Key(v1);
            string phrase = (s.phrase ?? "").Trim();
            // para_no is used as a slide number. Zero or less means "all slides" for SlidesOf and
            // Ranges, and "slide 1" for SlideFor.
            int sn = s.para_no;

            switch (ct)
            {
                /* ──────────── Font group ──────────── */
                case "ppt_bold":
                    // The -1 passed here is the COM true value, and it turns Bold on for every
                    // selected range.
                    Font(Ranges(pres, ids, sn, phrase), "Bold", -1); break;
                case "ppt_italic":
                    Font(Ranges(pres, ids, sn, phrase), "Italic", -1); break;
                case "ppt_shadow":
                    Font(Ranges(pres, ids, sn, phrase), "Shadow", -1); break;
                // Strike is set through TextFrame2: 2 when the value is "double", 1 for anything
                // else.
                case "ppt_strike":
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                    {
                        object tf2 = Shape2For(r);
                        // Stops at the first range without TextFrame2. Ranges earlier in the loop
                        // keep the change already made.
                        if (tf2 == null) throw new SolveSkip("TextFrame2 nahi (PowerPoint 2007?)");
                        GradeKit.S(GradeKit.G(tf2, "Font"), "Strike", k1 == "double" ? 2 : 1);
                    }
                    break;
                case "ppt_underline":
                    Font(Ranges(pres, ids, sn, phrase), "Underline", -1); break;
                case "ppt_subscript":
                    // A negative baseline offset is used for subscript and a positive one for
                    // superscript.
                    Font(Ranges(pres, ids, sn, phrase), "BaselineOffset", -0.25f); break;
                case "ppt_superscript":
                    Font(Ranges(pres, ids, sn, phrase), "BaselineOffset", 0.30f); break;
                case "ppt_case":
                    // Any value not listed falls through to title case (4).
                    int cs = k1 == "upper" || k1 == "uppercase" ? 3   /*ppCaseUpper*/
                           : k1 == "lower" || k1 == "lowercase" ? 2   /*ppCaseLower*/
                           : k1 == "sentence" ? 1                    /*ppCaseSentence*/
                           : k1 == "toggle" ? 5                      /*ppCaseToggle*/
                           : 4;                                      /*ppCaseTitle*/
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                        GradeKit.C(r, "ChangeCase", cs);
                    break;
                case "ppt_prop":
                    // This check only reads, so the solver reports it as skipped every time.
                    throw new SolveSkip("prop — khud nahi kar sakta (sirf padhne wala check)");
                case "ppt_font_size":
                    // The size falls back to 24 when v1 is not a number.
                    Font(Ranges(pres, ids, sn, phrase), "Size",
                         (float)GradeKit.ParseD(v1, 24)); break;
                case "ppt_font_name":
                    Font(Ranges(pres, ids, sn, phrase), "Name", v1); break;
                case "ppt_font_color":
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                        SetColor(OfficeLate.GetPath(r, "Font", "Color"), v1);
                    break;

                /* ──────────── Paragraph group ──────────── */
                case "ppt_align":
                    // Keywords map to alignment codes, and any other value gives left alignment.
                    int al = k1 == "center" || k1 == "centre" ? 2
                           : k1 == "right" ? 3
                           : k1 == "justify" || k1 == "justified" ? 4
                           : k1 == "distribute" || k1 == "distributed" ? 5
                           : 1;                                      /*ppAlignLeft*/
                    Para(Ranges(pres, ids, sn, phrase), "Alignment", al);
                    break;
                case "ppt_line_spacing":
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                    {
                        object pf = GradeKit.G(r, "ParagraphFormat");
                        // LineRuleWithin is set to true first, so SpaceWithin is then read in
                        // lines. The value defaults to 1.5.
                        GradeKit.S(pf, "LineRuleWithin", -1);
                        GradeKit.S(pf, "SpaceWithin", (float)GradeKit.ParseD(v1, 1.5));
                    }
                    break;
                case "ppt_space_before": case "ppt_space_after":
                    // One branch handles both checks, choosing the property names from the check
                    // type's suffix.
                    string lr = ct.EndsWith("before") ? "LineRuleBefore" : "LineRuleAfter";
                    string sp = ct.EndsWith("before") ? "SpaceBefore" : "SpaceAfter";
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                    {
                        object pf = GradeKit.G(r, "ParagraphFormat");
                        // A LineRule of 0 is set first, so the space value that follows is taken
                        // in points.
                        GradeKit.S(pf, lr, 0);
                        // "pt" is stripped before parsing, so "6pt" gives 6. The default is 12.
                        GradeKit.S(pf, sp, (float)GradeKit.ParseD(v1.Replace("pt", ""), 12));
                    }
                    break;
                case "ppt_indent_level":
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                        GradeKit.S(r, "IndentLevel", GradeKit.Int(v1, 2));
                    break;
                case "ppt_bullets":
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                    {
                        object b = OfficeLate.GetPath(r, "ParagraphFormat", "Bullet");
                        // "none", "no" and "off" hide the bullet; any other value shows a
                        // character bullet.
                        if (k1 == "none" || k1 == "no" || k1 == "off")
                        {
                            GradeKit.S(b, "Visible", 0);
                            GradeKit.S(b, "Type", 0);
                        }
                        else
                        {
                            GradeKit.S(b, "Visible", -1);
                            GradeKit.S(b, "Type", 1);
                            int ch = 8226;
                            string fn = "Arial";
                            // A keyword not listed keeps the default character 8226 in Arial.
                            // "star" and "diamond" share one code, as do "filled_square" and
                            // "square".
                            switch (k1)
                            {
                                case "filled_square": case "square":
                                    ch = 167; fn = "Wingdings"; break;
                                case "arrow":
                                    ch = 216; fn = "Wingdings"; break;
                                case "star": case "diamond":
                                    ch = 118; fn = "Wingdings"; break;
                                case "check": case "checkmark":
                                    ch = 252; fn = "Wingdings"; break;
                                case "hollow_round":
                                    ch = 111; fn = "Courier New"; break;
                                case "hollow_square":
                                    ch = 113; fn = "Wingdings"; break;
                            }
                            // The font name is set together with the character code, because the
                            // code is a character in that font.
                            GradeKit.S(GradeKit.G(b, "Font"), "Name", fn);
                            GradeKit.S(b, "Character", ch);
                        }
                    }
                    break;
                case "ppt_numbering":
                    string num = k1; int start = -1;
                    // A suffix "@N" sets the first number: "lower_roman@3" gives style 6 starting
                    // at 3, and "@3" alone the default style starting at 3.
                    int at = num.IndexOf('@');
                    // start stays -1 when there is no '@' suffix. For example, "@3" leaves num
                    // empty, which selects the default style 3.
                    if (at >= 0)
                    {
                        start = GradeKit.Int(num.Substring(at + 1), -1);
                        num = num.Substring(0, at);
                    }
                    int bs;
                    // Each "_dot" variant uses the same style as its plain form. Any unlisted name
                    // gets style 3.
                    switch (num)
                    {
                        case "upper_alpha": bs = 1; break;       /*A B C   */
                        case "upper_alpha_dot": bs = 1; break;
                        case "lower_alpha": bs = 0; break;       /*a b c   */
                        case "lower_alpha_dot": bs = 0; break;
                        case "upper_alpha_paren": bs = 11; break; /*A) B) C)*/
                        case "lower_alpha_paren": bs = 9;  break; /*a) b) c)*/
                        case "lower_roman": bs = 6; break;       /*i ii iii*/
                        case "lower_roman_dot": bs = 6; break;
                        case "upper_roman": bs = 7; break;       /*I II III*/
                        case "upper_roman_dot": bs = 7; break;
                        case "arabic_paren": case "arabic_paren_right":
                            bs = 2;   break;                     /*1) 2) 3)*/
                        default: bs = 3; break;
                    }
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                    {
                        object b = OfficeLate.GetPath(r, "ParagraphFormat", "Bullet");
                        GradeKit.S(b, "Visible", -1);
                        // Type 2 makes the bullet numbered. StartValue is written only for a
                        // positive start.
                        GradeKit.S(b, "Type", 2);
                        GradeKit.S(b, "Style", bs);
                        if (start > 0) GradeKit.S(b, "StartValue", start);
                    }
                    break;
                case "ppt_columns":
                    // The column count is set on the owning shape's TextFrame2 and defaults to 2.
                    // Several ranges in one shape set the same value again.
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                        GradeKit.S(OfficeLate.GetPath(GradeKit.G(GradeKit.G(r, "Parent"), "Parent"), "TextFrame2", "Column"),
                                   "Number", GradeKit.Int(v1, 2));
                    break;
                case "ppt_text_direction":
                    // The orientation keywords map to the codes shown, and anything else gives 1.
                    // It is set on each range's Parent.
                    int od = k1 == "up" || k1 == "rotate_270" || k1 == "270"
                             ? 2
                           : k1 == "down" || k1 == "rotate_90" || k1 == "90"
                             ? 3
                           : k1 == "stacked"
                             ? 5
                           : 1;
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                        GradeKit.S(GradeKit.G(r, "Parent"), "Orientation", od);
                    break;
                case "ppt_vertical_align":
                    // "middle" or "center" gives 3, "bottom" gives 4, and anything else gives 1.
                    // It is set as VerticalAnchor on each range's Parent.
                    int va = k1 == "middle" || k1 == "center"
                             ? 3
                           : k1 == "bottom" ? 4
                           : 1;
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                        GradeKit.S(GradeKit.G(r, "Parent"), "VerticalAnchor", va);
                    break;
                case "ppt_char_spacing":
                    // The keywords have fixed point values. Any other value is parsed as a number
                    // after "pt" is stripped, so "1.5pt" gives 1.5, with 2 as the fallback.
                    float spacing = k1 == "tight" ? -1.5f : k1 == "loose" ? 3f
                              : k1 == "very_tight" ? -3f : k1 == "very_loose" ? 6f
                              : k1 == "expanded" ? 2f : k1 == "condensed" ? -1f
                              : (float)GradeKit.ParseD(v1.Replace("pt", ""), 2);
                    foreach (object r in Ranges(pres, ids, sn, phrase))
                    {
                        object tf2 = Shape2For(r);
                        // Spacing is set through TextFrame2, so a range without it stops the loop
                        // with a SolveSkip.
                        if (tf2 == null) throw new SolveSkip("TextFrame2 nahi");
                        GradeKit.S(GradeKit.G(tf2, "Font"), "Spacing", spacing);
                    }
                    break;

                /* ──────────── Slide group ──────────── */
                case "ppt_layout":
                    // First looks for a custom layout on the slide master whose squashed name
                    // equals the squashed display name for k1. Only if none matches does it fall
                    // back to the numeric Layout codes below.
                    object sl = SlideOf(pres, ids, sn);
                    if (sl == null) throw new SolveSkip("✗ slide nahi mili");
                    string want = GradeKit.Squash(PptDynamicGrader.LayoutDisplay(k1));
                    object layouts = OfficeLate.GetPath(pres, "SlideMaster", "CustomLayouts");
                    bool found = false;
                    int layoutCount = GradeKit.Int(GradeKit.G(layouts, "Count"), 0);
                    for (int i = 1; i <= layoutCount; i++)
                    {
                        object cl = GradeKit.I(layouts, i);
                        if (GradeKit.Squash(GradeKit.Str(GradeKit.G(cl, "Name"))) == want)
                        {
                            GradeKit.S(sl, "CustomLayout", cl);
                            found = true;
                            break;
                        }
                    }
                    // A matching custom layout ends the case here.
                    if (found) break;
                    int pl;
                    switch (PptDynamicGrader.LayoutKey(k1))
                    {
                        case "title_slide": pl = 1; break;
                        case "title_content": pl = 2; break;
                        case "two_content": pl = 29; break;
                        case "title_only": pl = 11; break;
                        case "blank": pl = 12; break;
                        case "section_header": pl = 33; break;
                        case "comparison": pl = 34; break;
                        case "content_caption": pl = 35; break;
                        case "picture_caption": pl = 36; break;
                        // A layout key with no numeric fallback is reported as not understood.
                        default:
                            throw new SolveSkip("✗ layout '" + v1 + "' samajh nahi aaya");
                    }
                    GradeKit.S(sl, "Layout", pl);
                    break;
                case "ppt_hidden":
                    // Marks the chosen slide hidden by setting Hidden to -1 on its
                    // SlideShowTransition.
                    GradeKit.S(GradeKit.G(SlideOf(pres, ids, sn), "SlideShowTransition"), "Hidden", -1);
                    break;
                case "ppt_slide_size":
                    object pg = GradeKit.G(pres, "PageSetup");
                    switch (k1)
                    {
                        /* 4:3 → 720x540 (1 inch = 72 points).  16:9 → 960x540. */
                        case "4:3": case "4_3": case "standard":
                            GradeKit.S(pg, "SlideWidth", 720f); GradeKit.S(pg, "SlideHeight", 540f); break;
                        case "16:9": case "16_9": case "widescreen":
                            GradeKit.S(pg, "SlideWidth", 960f); GradeKit.S(pg, "SlideHeight", 540f); break;
                        case "a4":
                            // A4 and Letter are set through the SlideSize preset instead of by
                            // dimensions.
                            GradeKit.S(pg, "SlideSize", 3);
                            break;
                        case "letter":
                            GradeKit.S(pg, "SlideSize", 2);
                            break;
                        default:
                            // Any other value must look like "WxH", split on 'x' or '×'. When the
                            // width has no unit, the unit after the height number is copied to it.
                            // For example, "10x7.5in" makes the width "10in". GradePlus.Len,
                            // called with 72 as its second argument, converts each side.
                            string[] wh = v1.ToLowerInvariant().Split('x', '×');
                            // Anything other than exactly two parts, such as "10" or "1x2x3", is
                            // rejected.
                            if (wh.Length != 2) throw new SolveSkip("✗ size '" + v1 + "' samajh nahi aaya");
                            string wu = wh[1].Trim().TrimStart('0','1','2','3','4','5','6','7','8','9','.');
                            double wd = GradePlus.Len(GradePlus.HasUnit(wh[0]) ? wh[0].Trim() : wh[0].Trim() + wu, 72);
                            double hd = GradePlus.Len(wh[1].Trim(), 72);
                            GradeKit.S(pg, "SlideWidth", (float)wd);
                            GradeKit.S(pg, "SlideHeight", (float)hd);
                            break;
                    }
                    break;
                case "ppt_orientation":
                    /* Portrait = width < height; swap width and height when needed. */
                    object pgO = GradeKit.G(pres, "PageSetup");
                    // If either size cannot be read it becomes NaN, and then ph > pw is false, so
                    // the slide is treated as landscape.
                    double pw = GradeKit.N(GradeKit.G(pgO, "SlideWidth"), double.NaN);
                    double ph = GradeKit.N(GradeKit.G(pgO, "SlideHeight"), double.NaN);
                    // A square slide counts as landscape. For example, 960x540 with the wish
                    // "portrait" swaps to 540 wide by 960 high.
                    bool curPortrait = ph > pw;
                    bool wanted = k1 == "portrait";
                    if (curPortrait != wanted)
                    {
                        GradeKit.S(pgO, "SlideWidth", (float)ph);
                        GradeKit.S(pgO, "SlideHeight", (float)pw);
                    }
                    break;
                case "ppt_transition":
                    // The default code is 3849, which the TR table lists for "fade".
                    int ef = First(TR, v1, 3849);
                    // Writes the effect to one slide, or to the baseline slides when no number is
                    // given.
                    foreach (object slide in SlidesOf(pres, ids, sn, true))
                        GradeKit.S(GradeKit.G(slide, "SlideShowTransition"), "EntryEffect", ef);
                    break;
                case "ppt_transition_duration":
                    foreach (object slide in SlidesOf(pres, ids, sn, true))
                    {
                        object t = GradeKit.G(slide, "SlideShowTransition");
                        // A slide whose EntryEffect reads as 0 is first given the fade code, and
                        // then its duration.
                        if (GradeKit.Int(GradeKit.G(t, "EntryEffect"), 0) == 0)
                            GradeKit.S(t, "EntryEffect", 3849); /*fade*/
                        // GradeKit.S returning false means the Duration property could not be set.
                        if (!GradeKit.S(t, "Duration", (float)GradeKit.ParseD(v1, 1)))
                            throw new SolveSkip("Duration nahi (PowerPoint 2007)");
                    }
                    break;
                case "ppt_transition_sound":
                    foreach (object slide in SlidesOf(pres, ids, sn, true))
                    {
                        object snd = OfficeLate.GetPath(slide, "SlideShowTransition", "SoundEffect");
                        // An empty value or "any" uses "Applause". Otherwise v1 is used with its
                        // original case.
                        GradeKit.S(snd, "Name", k1 == "" || k1 == "any" ? "Applause" : v1);
                    }
                    break;
                case "ppt_advance":
                    foreach (object slide in SlidesOf(pres, ids, sn, true))
                    {
                        object t = GradeKit.G(slide, "SlideShowTransition");
                        // There are three forms: "no_click", "click", or a time in seconds.
                        if (k1 == "no_click")
                            GradeKit.S(t, "AdvanceOnClick", 0);
                        else if (k1 == "click")
                        {
                            GradeKit.S(t, "AdvanceOnClick", -1);
                            GradeKit.S(t, "AdvanceOnTime", 0);
                        }
                        else
                        {
                            // Words are stripped before parsing. "after 3 sec" becomes "3" and
                            // "00:05" becomes "0005", which parses as 5. Unparseable text gives 5
                            // seconds.
                            double sec = GradeKit.ParseD(v1.ToLowerInvariant()
                                .Replace("after", "").Replace(":", "")
                                .Replace("sec", "").Replace("s", "").Trim(), 5);
                            GradeKit.S(t, "AdvanceOnTime", -1);
                            GradeKit.S(t, "AdvanceTime", (float)sec);
                        }
                    }
                    break;
                case "ppt_slide_added":
                    // Inserts at sn with v1 as its title. AddSlide appends when sn is out of
                    // range.
                    AddSlide(pres, sn, v1);
                    break;
                case "ppt_slide_deleted":
                    {
                        // The slide is found by title, and the first match by position is deleted.
                        object sDel = FindTitled(pres, v1);
                        if (sDel == null) throw new SolveSkip("✗ '" + v1 + "' title wali slide nahi");
                        GradeKit.C(sDel, "Delete");
                    }
                    break;
                case "ppt_slide_moved":
                    object sMv = FindTitled(pres, v1);
                    if (sMv == null) throw new SolveSkip("✗ '" + v1 + "' title wali slide nahi");
                    // MoveTo takes sn as the new current position, not a baseline slide number.
                    GradeKit.C(sMv, "MoveTo", sn);
                    break;
                case "ppt_duplicate":
                    object sDup = FindTitled(pres, v1);
                    if (sDup == null) throw new SolveSkip("✗ '" + v1 + "' title wali slide nahi");
                    // Duplicate leaves the source slide in place and adds a copy.
                    GradeKit.C(sDup, "Duplicate");
                    break;
                case "ppt_slide_count":
                    /* "+N" = original slides + N; otherwise the exact count. */
                    int cur = PptDynamicGrader.SlideCount(pres);
                    // A "+N" value counts from the baseline, not from the current count. For
                    // example, "+2" with 3 baseline slides targets 5. "4" targets 4, and text that
                    // does not parse leaves the count unchanged.
                    int target = v1.StartsWith("+")
                        ? ids.Count + GradeKit.Int(v1.Substring(1), 1)
                        : GradeKit.Int(v1, cur);
                    // Missing slides are appended one at a time, titled "Extra " followed by the
                    // new position.
                    while (cur < target) { AddSlide(pres, cur + 1, "Extra " + (cur + 1)); cur++; }
                    // Surplus slides are deleted from the end, but the count never drops below one
                    // slide.
                    while (cur > target && cur > 1)
                    { GradeKit.C(PptDynamicGrader.Slide(pres, cur), "Delete"); cur--; }
                    break;
                case "ppt_section":
                    object secs = GradeKit.G(pres, "SectionProperties");
                    if (secs == null) throw new SolveSkip("Sections nahi (PowerPoint 2007)");
                    // The section is added before slide 1, with a default name when v1 is empty.
                    GradeKit.C(secs, "AddBeforeSlide", 1, v1 == "" ? "Section 1" : v1);
                    break;
                case "ppt_title_text":
                case "ppt_text_contains":
                    // With no slide number, both checks use the first current slide.
                    object ts = sn >= 1 ? SlideOf(pres, ids, sn) : PptDynamicGrader.Slide(pres, 1);
                    if (ts == null) throw new SolveSkip("✗ slide nahi mili");
                    if (ct == "ppt_title_text")
                    {
                        bool setD = false;
                        foreach (object sh in PptDynamicGrader.ShapesOf(ts))
                        {
                            int p = PptDynamicGrader.PhType(sh);
                            // Only the first placeholder of a title type gets the text.
                            if (p != 1 && p != 3
                                && p != 5) continue;
                            GradeKit.S(OfficeLate.GetPath(sh, "TextFrame", "TextRange"), "Text", v1);
                            setD = true; break;
                        }
                        if (!setD) throw new SolveSkip("✗ slide par title placeholder nahi");
                    }
                    else
                    {
                        // ppt_text_contains adds a new textbox holding v1 rather than editing
                        // existing text.
                        object box = GradeKit.C(GradeKit.G(ts, "Shapes"), "AddTextbox", 1, 60f, 420f, 500f, 40f);
                        GradeKit.S(OfficeLate.GetPath(box, "TextFrame", "TextRange"), "Text", v1);
                    }
                    break;
                case "ppt_replace":
                    foreach (object sl2 in SlidesOf(pres, ids, sn, false))
                        foreach (object sh in PptDynamicGrader.ShapesOf(sl2))
                        {
                            if (!PptDynamicGrader.HasText(sh)) continue;
                            object rng = OfficeLate.GetPath(sh, "TextFrame", "TextRange");
                            // Each Replace call changes one occurrence, and the loop ends when the
                            // call yields null. So at most 20 occurrences per shape are replaced.
                            for (int guard = 0; guard < 20; guard++)
                            {
                                if (GradeKit.C(rng, "Replace", phrase, v1, 0, 0, -1) == null) break;
                            }
                        }
                    break;
                case "ppt_notes":
                    // Writes v1 into the first notes-page shape with placeholder type 2. The
                    // return ends One, so the throw below runs only when no such shape exists.
                    object notes = OfficeLate.GetPath(SlideFor(pres, ids, sn), "NotesPage", "Shapes");
                    int nc = GradeKit.Int(GradeKit.G(notes, "Count"), 0);
                    for (int i = 1; i <= nc; i++)
                    {
                        object nsh = GradeKit.I(notes, i);
                        if (PptDynamicGrader.PhType(nsh) == 2)
                        {
                            GradeKit.S(OfficeLate.GetPath(nsh, "TextFrame", "TextRange"), "Text", v1);
                            return;
                        }
                    }
                    throw new SolveSkip("notes placeholder nahi mila");
                case "ppt_shape_format":
                    // The target shape comes from AnimShapes. GradePlus.Spec splits v1 into items,
                    // each read through Base, Val and Not.
                    foreach (object shp in AnimShapes(pres, ids, sn, phrase))
                        foreach (GradePlus.Item fit in GradePlus.Spec(v1))
                        {
                            switch (fit.Base)
                            {
                                case "fill":
                                    // A negated item hides the fill. Otherwise the fill is made
                                    // visible and solid, and coloured only when a value is given.
                                    if (fit.Not) { GradeKit.S(GradeKit.G(shp, "Fill"), "Visible", 0); break; }
                                    GradeKit.S(GradeKit.G(shp, "Fill"), "Visible", -1);
                                    GradeKit.C(GradeKit.G(shp, "Fill"), "Solid");
                                    if (fit.Val != "") SetColor(OfficeLate.GetPath(shp, "Fill", "ForeColor"), fit.Val);
                                    break;
                                case "line": case "outline": case "border":
                                    if (fit.Not) { GradeKit.S(GradeKit.G(shp, "Line"), "Visible", 0); break; }
                                    GradeKit.S(GradeKit.G(shp, "Line"), "Visible", -1);
                                    if (fit.Val != "") SetColor(OfficeLate.GetPath(shp, "Line", "ForeColor"), fit.Val);
                                    break;
                                case "weight":
                                    GradeKit.S(GradeKit.G(shp, "Line"), "Visible", -1);
                                    // Setting a weight also makes the line visible. The weight
                                    // defaults to 3 after "pt" is stripped.
                                    GradeKit.S(GradeKit.G(shp, "Line"), "Weight", (float)GradeKit.ParseD(fit.Val.Replace("pt", ""), 3));
                                    break;
                                // Width and height pass through GradePlus.Len with 72 as its
                                // second argument, the same as the slide-size case.
                                case "width": case "w": GradeKit.S(shp, "Width", (float)GradePlus.Len(fit.Val, 72)); break;
                                case "height": case "h": GradeKit.S(shp, "Height", (float)GradePlus.Len(fit.Val, 72)); break;
                                case "rotation": GradeKit.S(shp, "Rotation", (float)GradeKit.ParseD(fit.Val, 0)); break;
                                case "shadow":
                                    GradeKit.S(GradeKit.G(shp, "Shadow"), "Visible", fit.Not ? 0 : -1);
                                    break;
                                // An unknown item stops the spec, while items earlier in v1 have
                                // already been applied.
                                default: throw new SolveSkip("✗ '" + fit.Key + "' samajh nahi aaya");
                            }
                        }
                    break;
                case "ppt_theme":
                    string thmx = ThemeFile(app, v1);
                    if (thmx == null)
                        throw new SolveSkip("theme file '" + v1 + "' is PC par nahi mili");
                    GradeKit.C(pres, "ApplyTheme", thmx);
                    break;
                /* ──────────── Data ──────────── */
                case "ppt_table":
                    // k1 such as "3x4" gives 3 rows and 4 columns. Any other form keeps 2x2, and
                    // each part falls back to 2 if it is not an integer.
                    int tr = 2, tc = 2;
                    string[] td = k1.Split('x');
                    if (td.Length == 2) { tr = GradeKit.Int(td[0], 2); tc = GradeKit.Int(td[1], 2); }
                    GradeKit.C(GradeKit.G(SlideFor(pres, ids, sn), "Shapes"),
                               "AddTable", tr, tc, 520f, 300f, 400f, 150f);
                    break;
                case "ppt_chart":
                    {
                        /* AddChart2 first, AddChart for older PowerPoint. */
                        object sha = GradeKit.G(SlideFor(pres, ids, sn), "Shapes");
                        // If AddChart2 yields null, AddChart is tried with the same type code, 51.
                        object ch = GradeKit.C(sha, "AddChart2", -1, 51, 520f, 260f, 400f, 250f)
                                 ?? GradeKit.C(sha, "AddChart", 51, 520f, 260f, 400f, 250f);
                        if (ch == null) throw new SolveSkip("chart nahi bana");
                        // Closes the chart's data workbook when that path can be reached. Errors
                        // from closing are ignored, because the chart already exists at this
                        // point.
                        try { GradeKit.C(OfficeLate.GetPath(ch, "Chart", "ChartData", "Workbook"), "Close"); } catch { }
                    }
                    break;
                case "ppt_smartart":
                    object layouts2 = GradeKit.G(app, "SmartArtLayouts");
                    // Uses the first SmartArt layout the application lists. If there is none, sa
                    // stays null and the spec fails.
                    object lay = GradeKit.I(layouts2, 1);
                    object sa = lay != null ? GradeKit.C(GradeKit.G(SlideFor(pres, ids, sn), "Shapes"),
                        "AddSmartArt", lay, 520f, 260f, 400f, 250f) : null;
                    if (sa == null) throw new SolveSkip("SmartArt nahi bana (PowerPoint 2007?)");
                    break;
                case "ppt_picture":
                    // Inserts the shared temporary PNG at a fixed position and size.
                    GradeKit.C(GradeKit.G(SlideFor(pres, ids, sn), "Shapes"),
                        "AddPicture", TempPng(), 0, -1, 600f, 300f, 120f, 80f);
                    break;
                /* ──────────── Insert group ──────────── */
                case "ppt_shape":
                    object shapes = GradeKit.G(SlideFor(pres, ids, sn), "Shapes");
                    // "line" is drawn with AddLine. Every other value is looked up in SHAPES, with
                    // empty or "any" meaning "rectangle".
                    if (k1 == "line") { GradeKit.C(shapes, "AddLine", 600f, 300f, 800f, 300f); break; }
                    int mso;
                    if (!PptDynamicGrader.SHAPES.TryGetValue(k1 == "" || k1 == "any" ? "rectangle" : k1, out mso))
                        throw new SolveSkip("✗ shape '" + v1 + "' samajh nahi aaya");
                    GradeKit.C(shapes, "AddShape", mso, 600f, 300f, 120f, 90f);
                    break;
                case "ppt_textbox":
                    // Adds a textbox at a fixed spot. Its text is v1, or "Text Box" when v1 is
                    // empty.
                    object tb = GradeKit.C(GradeKit.G(SlideFor(pres, ids, sn), "Shapes"),
                               "AddTextbox", 1,
                               560f, 380f, 300f, 40f);
                    GradeKit.S(OfficeLate.GetPath(tb, "TextFrame", "TextRange"), "Text",
                               v1 == "" ? "Text Box" : v1);
                    break;
                case "ppt_wordart":
                    /* AddTextEffect(PresetTextEffect, Text, Font, Size, Bold, Italic, Left, Top) */
                    object sh2 = GradeKit.G(SlideFor(pres, ids, sn), "Shapes");
                    GradeKit.C(sh2, "AddTextEffect", 0, v1 == "" ? "WordArt" : v1,
                        "Arial", 36f, 0, 0, 300f, 380f);
                    break;
                case "ppt_hyperlink":
                    string addr = v1 == "" ? "https://www.practice.example"
                                : (v1.Contains("://") || v1.StartsWith("www")) ? v1 : "https://" + v1;
                    // Only the first range is linked: the title when no phrase is given, otherwise
                    // the first match of the phrase. The hyperlink is set on its mouse-click
                    // action.
                    GradeKit.S(OfficeLate.GetPath(
                        GradeKit.C((phrase == "" ? Ranges(pres, ids, sn, "@title") : Ranges(pres, ids, sn, phrase))[0], "ActionSettings", 1 /*ppMouseClick*/),
                        "Hyperlink"), "Address", addr);
                    break;
                case "ppt_footer":
                    // Turns on the footer of each selected slide, with "Footer" used when v1 is
                    // empty.
                    foreach (object slide in SlidesOf(pres, ids, sn, true))
                    {
                        object f = OfficeLate.GetPath(slide, "HeadersFooters", "Footer");
                        GradeKit.S(f, "Visible", -1);
                        GradeKit.S(f, "Text", v1 == "" ? "Footer" : v1);
                    }
                    break;
                case "ppt_slide_number":
                    foreach (object slide in SlidesOf(pres, ids, sn, true))
                        GradeKit.S(OfficeLate.GetPath(slide, "HeadersFooters", "SlideNumber"), "Visible", -1);
                    break;
                case "ppt_date_time":
                    foreach (object slide in SlidesOf(pres, ids, sn, true))
                    {
                        object dt = OfficeLate.GetPath(slide, "HeadersFooters", "DateAndTime");
                        GradeKit.S(dt, "Visible", -1);
                        // "fixed" turns off automatic formatting and writes fixed text. Any other
                        // value keeps the date updating.
                        if (k1 == "fixed") { GradeKit.S(dt, "UseFormat", 0);
                            GradeKit.S(dt, "Text", "01-01-2026"); }
                        else GradeKit.S(dt, "UseFormat", -1);
                    }
                    break;
                case "ppt_handout_header":
                    // "footer:Text" sets the notes master footer. With no label, or a leading
                    // colon, the whole value goes into the header.
                    string which = "Header", text = v1;
                    int colonH = v1.IndexOf(':');
                    if (colonH > 0)
                    {
                        which = GradeKit.Key(v1.Substring(0, colonH)) == "footer" ? "Footer" : "Header";
                        text = v1.Substring(colonH + 1).Trim();
                    }
                    object hf = OfficeLate.GetPath(pres, "NotesMaster", "HeadersFooters", which);
                    GradeKit.S(hf, "Visible", -1);
                    GradeKit.S(hf, "Text", text);
                    break;
                /* ──────────── Review group ──────────── */
                case "ppt_comment":
                    object sl4 = SlideFor(pres, ids, sn);
                    object coms = GradeKit.G(sl4, "Comments");
                    // Comments.Add is tried first. If it yields null, Add2 is tried with the same
                    // arguments.
                    object cm = GradeKit.C(coms, "Add", 10f, 10f, "SelfTest", "ST", v1 == "" ? "Comment" : v1);
                    if (cm == null) cm = GradeKit.C(coms, "Add2", 10f, 10f, "SelfTest", "ST", v1 == "" ? "Comment" : v1);
                    if (cm == null) throw new SolveSkip("comment nahi bana");
                    break;
                /* ──────────── Slide Show ──────────── */
                case "ppt_show_type":
                    object sset = GradeKit.G(pres, "SlideShowSettings");
                    // "kiosk" gives 3, "window" gives 2, and anything else gives 1.
                    int tt = k1 == "kiosk" ? 3
                           : k1 == "window" ? 2
                           : 1;
                    GradeKit.S(sset, "ShowType", tt);
                    break;
                case "ppt_show_loop":
                    GradeKit.S(GradeKit.G(pres, "SlideShowSettings"), "LoopUntilStopped", -1);
                    break;
                case "ppt_show_range":
                    object srt = GradeKit.G(pres, "SlideShowSettings");
                    // "2-4" runs the show from slide 2 to slide 4. A single number sets only the
                    // starting slide, and text that does not parse gives 1.
                    string[] rg = v1.Split('-');
                    GradeKit.S(srt, "RangeType", 2);
                    GradeKit.S(srt, "StartingSlide", GradeKit.Int(rg[0], 1));
                    if (rg.Length > 1) GradeKit.S(srt, "EndingSlide", GradeKit.Int(rg[1], 1));
                    break;
                case "ppt_custom_show":
                    object shows = OfficeLate.GetPath(pres, "SlideShowSettings", "NamedSlideShows");
                    int[] showIds = new int[1];
                    // The custom show holds one slide: the first baseline slide by ID or, with no
                    // baseline, current slide 1. If that slide's ID cannot be read, 256 is used.
                    showIds[0] = ids.Count > 0
                        ? ids[0]
                        : GradeKit.Int(GradeKit.G(PptDynamicGrader.Slide(pres, 1), "SlideID"), 256);
                    if (GradeKit.C(shows, "Add", v1 == "" ? "Custom Show 1" : v1, showIds) == null)
                        throw new SolveSkip("custom show nahi bana");
                    break;
                /* ──────────── Design ──────────── */
                case "ppt_background":
                    foreach (object slide in SlidesOf(pres, ids, sn, true))
                    {
                        // The slide stops following the master, so its own background fill is what
                        // shows.
                        GradeKit.S(slide, "FollowMasterBackground", 0);
                        object fill = OfficeLate.GetPath(slide, "Background", "Fill");
                        // The keywords select the kind of fill. Any other value becomes a solid
                        // colour, and "light_blue" is used when the value is empty or "any".
                        switch (k1)
                        {
                            case "gradient":
                                GradeKit.C(fill, "TwoColorGradient", 1, 1);
                                break;
                            case "picture":
                                GradeKit.C(fill, "UserPicture", TempPng());
                                break;
                            case "texture":
                                GradeKit.C(fill, "PresetTextured", 1);
                                break;
                            case "pattern":
                                GradeKit.C(fill, "Patterned", 1);
                                break;
                            default:
                                GradeKit.C(fill, "Solid");
                                SetColor(GradeKit.G(fill, "ForeColor"), (k1 == "" || k1 == "any") ? "light_blue" : v1);
                                break;
                        }
                    }
                    break;
                /* ──────────── Animations group ──────────── */
                case "ppt_animation":
                    string ak = "any", av = v1;
                    int colonA = v1.IndexOf(':');
                    // A "kind:effect" value such as "exit:fly" splits into ak "exit" and av "fly".
                    // With no colon, ak stays "any" and av is the whole value.
                    if (colonA > 0) { ak = GradeKit.Key(v1.Substring(0, colonA)); av = v1.Substring(colonA + 1).Trim(); }
                    /* motion path = 86; 'any' → fade (entrance/exit) or spin (emphasis). */
                    int effId = ak == "path" || ak == "motion_path" ? 86
                           : First(AN, (GradeKit.Key(av) == "any" || av == "") ? (ak == "emphasis" ? "spin" : "fade") : av, 10);
                    // Each chosen shape gets its effect added to the main timeline sequence of its
                    // own slide, which is its Parent.
                    foreach (object shp in AnimShapes(pres, ids, sn, phrase))
                    {
                        object seq = OfficeLate.GetPath(GradeKit.G(shp, "Parent"), "TimeLine", "MainSequence");
                        object eff = GradeKit.C(seq, "AddEffect", shp, effId, 0, 1 /*leftclick*/);
                        if (eff == null) throw new SolveSkip("AddEffect nahi chala");
                        // The added effect is turned into an exit only when the prefix was "exit".
                        if (ak == "exit") GradeKit.S(eff, "Exit", -1);
                    }
                    break;
                case "ppt_animation_timing":
                    // Reuses the first effect in the sequence whose shape Id equals this shape's
                    // Id. When there is none, a fade effect is added first so that timing has
                    // something to apply to.
                    foreach (object shp in AnimShapes(pres, ids, sn, phrase))
                    {
                        object seq = OfficeLate.GetPath(GradeKit.G(shp, "Parent"), "TimeLine", "MainSequence");
                        object eff = null;
                        int ec = GradeKit.Int(GradeKit.G(seq, "Count"), 0);
                        for (int e = 1; e <= ec; e++)
                        {
                            object x = GradeKit.I(seq, e);
                            // The defaults -1 and -2 differ, so an unreadable Id on both sides
                            // never counts as a match.
                            if (GradeKit.Int(OfficeLate.GetPath(x, "Shape", "Id"), -1) == GradeKit.Int(GradeKit.G(shp, "Id"), -2)) { eff = x; break; }
                        }
                        if (eff == null)
                            eff = GradeKit.C(seq, "AddEffect", shp, 10 /*fade*/, 0, 1);
                        object tm = GradeKit.G(eff, "Timing");
                        // Timing items with unknown names are ignored here, unlike in
                        // ppt_shape_format. Trigger items set TriggerType, and duration and delay
                        // items set their values.
                        foreach (GradePlus.Item ti in GradePlus.Spec(v1))
                        {
                            switch (ti.Base)
                            {
                                case "duration":
                                    GradeKit.S(tm, "Duration", (float)GradeKit.ParseD(ti.Val, 1)); break;
                                case "click": case "on_click":
                                    GradeKit.S(tm, "TriggerType", 1); break;
                                case "with": case "with_previous":
                                    GradeKit.S(tm, "TriggerType", 2); break;
                                case "after": case "after_previous":
                                    GradeKit.S(tm, "TriggerType", 3); break;
                                case "delay":
                                    GradeKit.S(tm, "TriggerDelayTime", (float)GradeKit.ParseD(ti.Val, 0)); break;
                            }
                        }
                    }
                    break;
                default:
                    // An unknown check type becomes a skip message naming the type.
                    throw new SolveSkip("✗ check_type '" + ct + "' Self-Test ko nahi pata");
            }
        }

        /// <summary>
        /// Returns the slide for sn: through SlideOf when sn is 1 or more, otherwise the first
        /// current slide. Throws SolveSkip when that slide is missing. The insert and review cases
        /// use it.
        /// </summary>
        static object SlideFor(object pres, List<int> ids, int sn)
        {
            object s = sn >= 1 ? SlideOf(pres, ids, sn) : PptDynamicGrader.Slide(pres, 1);
            if (s == null) throw new SolveSkip("✗ slide " + sn + " nahi mili");
            return s;
        }
    }
}
