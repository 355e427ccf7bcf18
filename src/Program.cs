/*
 * Entry point: sets up WinForms rendering, the crash log and bundled fonts before any form exists.
 * It then runs the self-test form when the first argument is "selftest" in any case, otherwise the
 * launcher. Fonts are unloaded in finally, even if the message loop throws.
 */
using System;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    internal static class Program
    {
        /// <summary>Program ki shuruaat: launcher; "selftest" argument par maker ki Self-Test screen.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            CrashLog.Install();
            FontInstaller.LoadBundled();
            try
            {
                bool selfTest = args != null && args.Length > 0 && string.Equals(args[0], "selftest", StringComparison.OrdinalIgnoreCase);
                if (selfTest) Application.Run(new SelfTestForm());
                else Application.Run(new LauncherForm());
            }
            finally { FontInstaller.Unload(); }
        }
    }
}
