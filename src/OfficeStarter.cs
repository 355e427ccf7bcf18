/*
 * Starts Word, Excel or PowerPoint through COM late binding, records the process id of the
 * instance it created, and fills new documents or workbooks with exercise content. Create finds
 * the new pid by comparing process-name snapshots taken before and after CreateObject;
 * KillHiddenZombies uses the same name lookup. Office member calls go through OfficeLate, so a
 * missing object or failed call yields null or is skipped. Create is the one method here that
 * throws, with a Hindi message meant for ShowError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ObdeLor.OfficeTrainer
{
    // MS Word / Excel / PowerPoint shuru karna aur exercise bharna (late binding).
    internal static class OfficeStarter
    {
        /// <summary>
        /// Chooses the ProgID, process image name and display name in the three lookups below. Any
        /// value other than Word or Excel falls through to PowerPoint.
        /// </summary>
        public enum App { Word, Excel, PowerPoint }

        /// <summary>Create ne jo Office process shuru kiya uska pid; pata na ho to 0.</summary>
        public static int LastPid { get; private set; }

        static string ProgId(App app) { return app == App.Word ? "Word.Application" : app == App.Excel ? "Excel.Application" : "PowerPoint.Application"; }
        static string ProcName(App app) { return app == App.Word ? "WINWORD" : app == App.Excel ? "EXCEL" : "POWERPNT"; }
        static string Name(App app) { return app == App.Word ? "MS Word" : app == App.Excel ? "MS Excel" : "MS PowerPoint"; }

        /// <summary>
        /// Ids of running processes with the app's image name. If enumeration throws, whatever was
        /// collected so far is returned, possibly an empty set.
        /// </summary>
        static HashSet<int> Pids(App app)
        {
            var set = new HashSet<int>();
            try { foreach (Process p in Process.GetProcessesByName(ProcName(app))) set.Add(p.Id); } catch { }
            return set;
        }

        public static object Create(App app)
        {
            // Reset first, so a failed start never leaves the previous run's pid behind.
            LastPid = 0;
            HashSet<int> before = Pids(app);
            object o;
            try { o = Interaction.CreateObject(ProgId(app)); }
            catch (Exception ex) { throw new Exception(Name(app) + " इस कंप्यूटर पर नहीं मिला या शुरू नहीं हो पाया (" + ex.Message + ")", ex); }
            // naya process wahi jo pehle nahi tha — ek hi mile tabhi uska pid
            int found = 0, n = 0;
            // Example: before = {100} and after = {100, 240} give n = 1, so LastPid becomes 240.
            // If two new instances appeared, n = 2 and LastPid stays 0 because the match is
            // ambiguous. If CreateObject attached to an existing instance, n = 0.
            foreach (int pid in Pids(app)) if (!before.Contains(pid)) { found = pid; n++; }
            if (n == 1) LastPid = found;
            return o;
        }

        /// <summary>Pichhle crash ke chhipe (bina dikhne wali window ke) Office process band karo.</summary>
        public static void KillHiddenZombies(App app)
        {
            try
            {
                foreach (Process p in Process.GetProcessesByName(ProcName(app)))
                {
                    // A process without a main window handle is treated as hidden. Each Kill is
                    // guarded on its own, so one process that refuses or has already exited does
                    // not stop the rest.
                    try { if (p.MainWindowHandle == IntPtr.Zero) p.Kill(); } catch { }
                }
            }
            catch { }
        }

        public static object AddDocument(object word)
        {
            return OfficeLate.Call(OfficeLate.Get(word, "Documents"), "Add");
        }

        public static void AddWorkbook(object excel, out object wb, out object ws)
        {
            wb = OfficeLate.Call(OfficeLate.Get(excel, "Workbooks"), "Add");
            // Takes worksheet 1 by index; if that yields null, it falls back to the workbook's
            // ActiveSheet.
            ws = OfficeLate.Item(OfficeLate.Get(wb, "Worksheets"), 1) ?? OfficeLate.Get(wb, "ActiveSheet");
        }

        public static object AddPresentation(object ppt)
        {
            // -1 is msoTrue, passed as the WithWindow argument of Presentations.Add.
            return OfficeLate.Call(OfficeLate.Get(ppt, "Presentations"), "Add", -1);   // msoTrue = window ke saath
        }

        /// <summary>Poora document text se badlo ("\r" = paragraph mark).</summary>
        public static void SetText(object doc, string text)
        {
            // Null text becomes the empty string, which clears the document content.
            OfficeLate.Set(OfficeLate.Get(doc, "Content"), "Text", text ?? "");
        }

        /// <summary>Row i → sheet ki row i+1; cells tab se alag; number number ki tarah, "=..." formula.</summary>
        public static void Fill(object ws, IList<string> rows)
        {
            if (rows == null) return;
            object cells = OfficeLate.Get(ws, "Cells");
            for (int r = 0; r < rows.Count; r++)
            {
                // Row r goes to sheet row r+1, and tab-separated parts go to columns 1, 2 and so
                // on. For example, "Name\t=A1*2" puts text in A and a formula in B.
                string[] parts = (rows[r] ?? "").Split('\t');
                for (int c = 0; c < parts.Length; c++)
                {
                    string v = parts[c];
                    // An empty part leaves its cell untouched but still uses up a column position.
                    if (v.Length == 0) continue;
                    object cell = OfficeLate.Call(cells, "Item", r + 1, c + 1);
                    double d;
                    // The formula test runs first, so "=5" is written as a formula. Numbers are
                    // parsed with the invariant culture, so "1.5" is stored as a number, while
                    // "1,5" fails to parse and is stored as text.
                    if (v.StartsWith("=")) OfficeLate.Set(cell, "Formula", v);
                    else if (double.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) OfficeLate.Set(cell, "Value2", d);
                    else OfficeLate.Set(cell, "Value2", v);
                }
            }
        }

        public static void ShowWord(object app) { Show(app); }
        public static void ShowExcel(object app) { Show(app); }

        static void Show(object app)
        {
            // Makes the app visible, then activates it. Both calls go through OfficeLate, so
            // failures are silent.
            OfficeLate.Set(app, "Visible", true);
            OfficeLate.Call(app, "Activate");
        }

        public static void ShowError(Form owner, Exception ex, App app)
        {
            string msg = Name(app) + " नहीं खुल पाया।\n\nकारण: " + (ex != null ? ex.Message : "") +
                "\n\nजाँचें कि " + Name(app) + " इस कंप्यूटर पर install और activate है, फिर दोबारा कोशिश करें।";
            // A failing MessageBox is swallowed, so reporting an error cannot itself throw.
            try { MessageBox.Show(owner, msg, Name(app), MessageBoxButtons.OK, MessageBoxIcon.Error); }
            catch { }
        }
    }
}
