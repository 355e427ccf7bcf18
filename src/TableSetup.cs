/*
 * Finds marker-delimited blocks of tab-separated rows in a Word document, reached through the
 * late-bound OfficeLate helpers, and converts each into a bordered table. FindLine locates
 * paragraph-aligned markers in the document text; BuildMarkedTables records each block's positions
 * and size, then deletes the markers and converts the remaining range, working from the last block
 * back so earlier positions stay put.
 */
using System;
using System.Collections.Generic;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Tables for Word Practice: a paragraph-aligned <code>[[TABLE]]</code> …
    /// <code>[[/TABLE]]</code> block of tab-separated rows is turned into a real,
    /// bordered table.
    /// </summary>
    internal static class TableSetup
    {
        public const string Open = "[[TABLE]]";
        public const string Close = "[[/TABLE]]";

        /// <summary>
        /// Convert every <code>Open</code>…<code>Close</code> paragraph block in
        /// the document into a real, bordered table placed right there, markers
        /// removed. Returns blocks converted.
        /// </summary>
        public static int BuildMarkedTables(object doc)
        {
            // Content.Text ends each paragraph with CR, which FindLine and the row split rely on.
            string story = Convert.ToString(OfficeLate.GetPath(doc, new[] { "Content", "Text" })) ?? "";
            if (story.IndexOf(Open, StringComparison.Ordinal) < 0) return 0;

            // collect every paragraph-aligned block first (character positions)
            List<Block> blocks = new List<Block>();
            int from = 0;
            while (true)
            {
                int o = FindLine(story, Open, from);
                if (o < 0) break;
                // An Open with no matching Close ends the scan; blocks already found are still
                // converted.
                int c = FindLine(story, Close, o + Open.Length);
                if (c < 0) break;
                // The body runs from after Open and its CR up to Close, keeping the last row's CR;
                // Math.Max gives an adjacent Close length 0, which is then skipped.
                string body = story.Substring(o + Open.Length + 1, Math.Max(0, c - (o + Open.Length + 1)));
                string[] rows = body.TrimEnd('\r').Split('\r');
                int cols = 1;
                // cols is the widest row's tab-separated field count, at least 1.
                foreach (string r in rows) cols = Math.Max(cols, r.Split('\t').Length);
                if (body.Length > 0)
                    blocks.Add(new Block { Open = o, Close = c, Rows = rows.Length, Cols = cols });
                from = c + Close.Length;
            }
            if (blocks.Count == 0) return 0;

            // convert back-to-front so earlier positions stay valid
            int done = 0;
            for (int i = blocks.Count - 1; i >= 0; i--)
            {
                Block b = blocks[i];
                try
                {
                    // Close is removed before Open so b.Open still points at the Open marker.
                    DeleteRange(doc, b.Close, b.Close + Close.Length + 1); // marker + its CR
                    DeleteRange(doc, b.Open, b.Open + Open.Length + 1);

                    // Removing Open and its CR moves the body back by Open.Length + 1. Example:
                    // "[[TABLE]]\ra\tb\r[[/TABLE]]\r" has Open 0 and Close 14, so the range 0..4
                    // covers "a\tb\r", one row by two columns.
                    int start = b.Open, end = b.Close - (Open.Length + 1);
                    // ConvertToTable's separator argument 1 is Word's tab separator.
                    object table = OfficeLate.Call(OfficeLate.Call(doc, "Range", start, end),
                                                   "ConvertToTable", 1, b.Rows, b.Cols);
                    if (table == null) continue;
                    object borders = OfficeLate.Get(table, "Borders");
                    OfficeLate.Set(borders, "Enable", 1);
                    OfficeLate.Set(borders, "OutsideLineStyle", 1);
                    OfficeLate.Set(borders, "InsideLineStyle", 1);
                    // Border indexes -1 to -6 are Word's top, left, bottom, right, inside
                    // horizontal and inside vertical borders; LineStyle 1 is a single line.
                    for (int s = -1; s >= -6; s--)
                        OfficeLate.Set(OfficeLate.Call(borders, "Item", s), "LineStyle", 1);
                    // flush rows: no space before or after
                    object pf = OfficeLate.GetPath(table, new[] { "Range", "ParagraphFormat" });
                    OfficeLate.Set(pf, "SpaceAfter", 0f); OfficeLate.Set(pf, "SpaceBefore", 0f);
                    done++;
                }
                catch { }
            }
            // Counts only blocks whose conversion finished; a block that throws is skipped.
            return done;
        }

        private static int FindLine(string text, string marker, int from)
        {
            while (from <= text.Length)
            {
                // The marker must be followed by CR and either start the text or follow a CR; a
                // marker inside a line is passed over and the search continues after it.
                int j = text.IndexOf(marker + "\r", from, StringComparison.Ordinal);
                if (j < 0) return -1;
                if (j == 0 || text[j - 1] == '\r') return j;   // paragraph-aligned only
                from = j + 1;
            }
            return -1;
        }

        private static void DeleteRange(object doc, int s, int e)
        {
            object rng = OfficeLate.Call(doc, "Range", s, e);
            OfficeLate.Call(rng, "Delete");
        }

        private class Block
        {
            /// <summary>
            /// Character positions of the two markers in the document text, and the table size.
            /// </summary>
            public int Open, Close, Rows, Cols;
        }
    }
}
