using System;
using System.Threading;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Anjaane exceptions (UI thread aur baaki threads) dialog-log.txt me; dobara bulana safe.
    internal static class CrashLog
    {
        static bool _installed;

        public static void Install()
        {
            if (_installed) return;
            _installed = true;
            // sirf pehli window se pehle chalta hai; baad me throw karta hai
            try { Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException); } catch { }
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Write("UNHANDLED", e.ExceptionObject as Exception);
            Application.ThreadException += OnUiException;
        }

        static void OnUiException(object sender, ThreadExceptionEventArgs e)
        {
            Write("UI", e.Exception);
            try { MessageBox.Show("कुछ गड़बड़ हो गई, पर program चलता रहेगा।\n\n" + e.Exception.Message, "ObdeLor", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            catch { }
        }

        static void Write(string where, Exception ex)
        {
            try { DialogRescue.Log("CRASH " + where + ": " + (ex != null ? ex.ToString() : "(unknown)")); } catch { }
        }
    }
}
