using System;
using System.Collections.Generic;

namespace ObdeLor.OfficeTrainer
{
    internal static class TableSetup
    {
        public const string Open = "[[TABLE]]";
        public const string Close = "[[/TABLE]]";

        // Converts marker-bounded tab text into real Word tables, working right to left
        // so earlier offsets stay valid. Returns how many tables were built.
        public static int BuildMarkedTables(object doc)
        {
            string text = Convert.ToString(OfficeLate.GetPath(doc, new[] { "Content", "Text" })) ?? "";
            if (text.IndexOf(Open, StringComparison.Ordinal) < 0) return 0;

            var blocks = new List<Block>();
            int search = 0;
            while (true)
            {
                int o = FindLine(text, Open, search);
                if (o < 0) break;
                int c = FindLine(text, Close, o + Open.Length);
                if (c < 0) break;
                // The +1 skips the '\r' that ends the open marker line; an empty block is skipped
                // below.
                string inner = text.Substring(o + Open.Length + 1, Math.Max(0, c - (o + Open.Length + 1)));
                // Word ends paragraphs with '\r', so each row is one paragraph and its tab count
                // gives the columns.
                string[] rows = inner.TrimEnd('\r').Split('\r');
                int cols = 1;
                // The column count is the widest row; shorter rows are left to ConvertToTable to
                // pad.
                foreach (string r in rows) cols = Math.Max(cols, r.Split('\t').Length);
                if (inner.Length > 0) blocks.Add(new Block { Open = o, Close = c, Rows = rows.Length, Cols = cols });
                // An open marker with no close after it ends the scan, so that block and any later
                // ones are left as text.
                search = c + Close.Length;
            }

            int built = 0;
            for (int b = blocks.Count - 1; b >= 0; b--) // right-to-left keeps earlier offsets valid
            {
                Block k = blocks[b];
                try
                {
                    // delete the close marker line first (offsets to its left unchanged),
                    // then the open marker line; the right-to-left pass keeps every other
                    // block's offsets valid across the iteration.
                    DeleteRange(doc, k.Close, k.Close + Close.Length + 1);
                    DeleteRange(doc, k.Open, k.Open + Open.Length + 1);
                    int s = k.Open;
                    // After the open line (marker plus '\r') is removed, the close position moves
                    // left by that length.
                    int e = k.Close - (Open.Length + 1);
                    object r = OfficeLate.Call(OfficeLate.Call(doc, "Range", new object[] { s, e }),
                        "ConvertToTable", new object[] { 1, k.Rows, k.Cols }); // 1 = tab separator
                    if (r == null) continue;
                    object bo = OfficeLate.Get(r, "Borders");
                    OfficeLate.Set(bo, "Enable", 1);
                    OfficeLate.Set(bo, "OutsideLineStyle", 1);
                    OfficeLate.Set(bo, "InsideLineStyle", 1);
                    // Border indexes -1 to -6 are set one by one as well as through the outside
                    // and inside styles.
                    for (int i = -1; i >= -6; i--) OfficeLate.Set(OfficeLate.Call(bo, "Item", new object[] { i }), "LineStyle", 1);
                    object pf = OfficeLate.GetPath(r, new[] { "Range", "ParagraphFormat" });
                    OfficeLate.Set(pf, "SpaceAfter", 0f);
                    OfficeLate.Set(pf, "SpaceBefore", 0f);
                    built++;
                }
                catch { } // a block that fails to build just stays as tab text
            }
            return built;
        }

        // A marker only counts when it stands on its own line.
        private static int FindLine(string text, string marker, int from)
        {
            while (from <= text.Length)
            {
                // Requiring a trailing '\r' keeps a marker followed by other text on the same line
                // from matching.
                int i = text.IndexOf(marker + "\r", from, StringComparison.Ordinal);
                if (i < 0) return -1;
                // The marker must also start its line, either at the start of the text or right
                // after '\r'.
                if (i == 0 || text[i - 1] == '\r') return i;
                from = i + 1;
            }
            return -1;
        }

        private static void DeleteRange(object doc, int s, int e)
        {
            OfficeLate.Call(OfficeLate.Call(doc, "Range", new object[] { s, e }), "Delete", new object[0]);
        }

        private class Block { public int Open, Close, Rows, Cols; }
    }
}
