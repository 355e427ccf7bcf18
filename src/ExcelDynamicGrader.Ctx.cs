/*
 * Holds the state for one check: the constructor gets the worksheet's Application, its Parent
 * workbook and the Excel version once, and See gathers the diagnostic text that CheckLogged
 * reports afterwards.
 */
using System;

namespace ObdeLor.OfficeTrainer
{
    internal static partial class ExcelDynamicGrader
    {
        private sealed class Ctx
        {
            public readonly object Ws;          // Worksheet
            public readonly object App;         // Application
            public readonly object Wb;          // Workbook
            public readonly int Ver;            // Application.Version
            /// <summary>
            /// Static, so the version banner is logged once per process rather than once per check.
            /// </summary>
            private static bool _verLogged;

            public string Note = "";

            public Ctx(object ws)
            {
                Ws = ws;
                App = GradeKit.G(ws, "Application");
                Wb = GradeKit.G(ws, "Parent");
                Ver = GradeKit.Version(App);
                if (!_verLogged)
                {
                    _verLogged = true;
                    GradeKit.Log("===== Excel version " + Ver + " | grader " + GraderVersion + " =====");
                }
            }
            /// <summary>
            /// The 4000-character test runs before appending, so Note can end one entry past it.
            /// </summary>
            public void See(string s) { if (Note.Length < 4000) Note += "  | " + s; }
        }
    }
}
