/*
 * Builds a PowerPoint deck from text rows through late-bound Office calls. Parse turns each
 * non-empty row into a SlideDef holding a layout code, a title and up to two bullet lists. Build
 * fixes the page size, adds one slide per definition, locates title and body placeholders by type
 * and fills them through SetText. SlideIds reads back each slide's ID in slide order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    // Text-driven PPT deck: "Title | bullet | bullet" lines become slides;
    // per-slide [[LAYOUT=x]] prefixes pick the layout (title/content/section/title_only/blank/two_content).
    internal static class PptDeck
    {
        public sealed class SlideDef
        {
            /// <summary>
            /// Layout holds a PowerPoint layout code; Right is only filled for layout 29, after an
            /// empty segment in the row.
            /// </summary>
            public int Layout; public string Title = ""; public List<string> Body = new List<string>(); public List<string> Right = new List<string>();
        }

        public static List<SlideDef> Parse(IList<string> rows)
        {
            List<SlideDef> defs = new List<SlideDef>();
            if (rows == null) return defs;
            foreach (string r in rows)
            {
                string text = (r ?? "").Trim();
                if (text == "") continue;
                // The first non-empty row defaults to a title slide and later rows to
                // title-and-text, unless a LAYOUT prefix overrides this; e.g. "[[LAYOUT=two]] Plan
                // | a || b" gives layout 29, title "Plan", Body [a] and Right [b].
                int layout = defs.Count == 0 ? 1 : 2; // ppLayoutTitle / Text
                Match m = Regex.Match(text, @"^\[\[\s*LAYOUT\s*=\s*([a-z_]+)\s*\]\]\s*", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    // The keyword is lowercased before lookup, and an unknown keyword keeps the
                    // default chosen above.
                    layout = LayoutCode(m.Groups[1].Value.ToLowerInvariant(), layout);
                    text = text.Substring(m.Length);
                }
                SlideDef d = new SlideDef { Layout = layout };
                string[] parts = text.Split('|');
                d.Title = (parts.Length > 0 ? parts[0].Trim() : "");
                bool right = false;
                for (int i = 1; i < parts.Length; i++)
                {
                    string p = parts[i].Trim();
                    // An empty segment switches the rest of the row to the right column only in
                    // the two-content layout; in every other layout it is simply dropped.
                    if (p == "")
                    {
                        if (layout == 29) right = true; // ppLayoutTwoObjects
                        continue;
                    }
                    (right ? d.Right : d.Body).Add(p);
                }
                defs.Add(d);
            }
            return defs;
        }

        private static int LayoutCode(string k, int def)
        {
            switch (k)
            {
                case "title": case "title_slide": return 1;     // ppLayoutTitle
                case "content": case "title_content": return 2; // ppLayoutText
                case "section": case "section_header": return 33; // ppLayoutSectionHeader
                case "title_only": return 11;                   // ppLayoutTitleOnly
                case "blank": return 12;                        // ppLayoutBlank
                case "two_content": case "two": return 29;      // ppLayoutTwoObjects
            }
            return def;
        }

        public static int Build(object app, object pres, IList<string> rows)
        {
            OfficeLate.Set(GradeKit.G(pres, "PageSetup"), "SlideWidth", 960f);   // fixed 13.33" canvas
            OfficeLate.Set(GradeKit.G(pres, "PageSetup"), "SlideHeight", 540f);
            List<SlideDef> defs = Parse(rows);
            // Empty or null input still yields a single title slide.
            if (defs.Count == 0) defs.Add(new SlideDef { Layout = 1, Title = "PowerPoint Exercise" });
            object slides = GradeKit.G(pres, "Slides");
            int idx = 0;
            foreach (SlideDef def in defs)
            {
                idx++;
                object s = GradeKit.C(slides, "Add", idx, def.Layout);
                // When the requested layout yields no slide, it retries with title-and-text; if
                // that also yields none, the definition is skipped.
                if (s == null) s = GradeKit.C(slides, "Add", idx, 2);
                if (s == null) continue;
                object sc = GradeKit.G(s, "Shapes");
                object phs = GradeKit.G(sc, "Placeholders");
                int n = GradeKit.Int(GradeKit.G(phs, "Count"), 0);
                object title = null, body = null, body2 = null;
                // Placeholder types 1 and 3 are title and centered title, and the first one found
                // wins; 2, 4 and 7 are body, subtitle and object, and a subtitle cannot become the
                // second body.
                for (int i = 1; i <= n; i++)
                {
                    object ph = GradeKit.I(phs, i);
                    int pt = GradeKit.Int(GradeKit.P(ph, "PlaceholderFormat", "Type"), 0);
                    if (pt == 1 || pt == 3) { if (title == null) title = ph; continue; }
                    if (pt == 2 || pt == 4 || pt == 7)
                    {
                        if (body == null) body = ph;
                        else if (body2 == null && pt != 4) body2 = ph;
                    }
                }
                // Title slides use 40pt titles and 20pt body text; other layouts use 36pt and
                // 22pt.
                if (title != null && def.Title != "") SetText(title, def.Title, def.Layout == 1 ? 40f : 36f);
                // Bullets are joined with "\r", which PowerPoint treats as a paragraph break, so
                // each bullet becomes its own paragraph.
                if (body != null && def.Body.Count > 0) SetText(body, string.Join("\r", def.Body.ToArray()), def.Layout == 1 ? 20f : 22f);
                if (body2 != null && def.Right.Count > 0) SetText(body2, string.Join("\r", def.Right.ToArray()), 22f);
            }
            // Selecting the first slide and setting Saved to -1 (msoTrue) are best effort, and any
            // failure is ignored.
            try { GradeKit.C(Slide1(pres), "Select"); } catch { }
            try { OfficeLate.Set(pres, "Saved", -1); } catch { }
            // Returns the presentation's slide count, passing the definition count as the fallback
            // value.
            return GradeKit.Int(GradeKit.G(slides, "Count"), defs.Count);
        }

        private static object Slide1(object pres)
        {
            object sls = GradeKit.G(pres, "Slides");
            return GradeKit.I(sls, 1);
        }

        public static List<int> SlideIds(object pres)
        {
            List<int> ids = new List<int>();
            object sls = GradeKit.G(pres, "Slides");
            int n = GradeKit.Int(GradeKit.G(sls, "Count"), 0);
            for (int i = 1; i <= n; i++)
            {
                object s = GradeKit.I(sls, i);
                // An ID that cannot be read is recorded as -1, so the list length always matches
                // the slide count.
                ids.Add(GradeKit.Int(GradeKit.G(s, "SlideID"), -1));
            }
            return ids;
        }

        private static void SetText(object sh, string text, float size)
        {
            object tf = GradeKit.G(sh, "TextFrame");
            // Auto-size is turned off on both text frames before the text goes in, so the font
            // size set below is kept.
            OfficeLate.Set(tf, "AutoSize", 0); // no auto-size
            object tf2 = GradeKit.G(sh, "TextFrame2");
            if (tf2 != null) { OfficeLate.Set(tf2, "AutoSize", 0); }
            object tr = GradeKit.G(tf, "TextRange");
            OfficeLate.Set(tr, "Text", text);
            OfficeLate.Set(GradeKit.G(tr, "Font"), "Size", size);
            object para = GradeKit.G(tr, "ParagraphFormat");
            // LineRuleWithin -1 (msoTrue) makes SpaceWithin count in lines, so 1 means single
            // spacing.
            OfficeLate.Set(para, "LineRuleWithin", -1);
            OfficeLate.Set(para, "SpaceWithin", 1f);
        }
    }
}
