using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // DialogRescue — keeps the Office program's dialogs and popups usable:
    // (a) visible dialogs and popups are raised to the front and pulled back
    // on-screen, (b) dialogs left hidden are shown while Office is blocked,
    // and (c) Tick reports whether Office is currently modal.
    static class DialogRescue
    {
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_NOACTIVATE = 0x0010;
        const int GWL_STYLE = -16;
        const long WS_CHILD = 0x40000000L;
        const int SW_SHOW = 5;

        public static void Log(string msg)
        {
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor");
                Directory.CreateDirectory(dir);
                string path = Path.Combine(dir, "dialog-log.txt");
                // The size check and the append run under one lock, so two callers cannot delete
                // and append at the same time.
                lock (_lock)
                {
                    FileInfo fi = new FileInfo(path);
                    // The log is deleted once it passes 300000 bytes, so its size stays bounded
                    // and older entries are lost.
                    if (fi.Exists && fi.Length > 300000) fi.Delete();
                    File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss.fff") + "  " + msg + Environment.NewLine);
                }
            }
            catch { }
        }

        // True when the Office window is disabled (modal window on top of it).
        public static bool IsModal(IntPtr officeHwnd)
        {
            try { return officeHwnd != IntPtr.Zero && !NativeMethods.IsWindowEnabled(officeHwnd); }
            catch { return false; }
        }

        static string ClassOf(IntPtr h)
        {
            StringBuilder sb = new StringBuilder(160);
            NativeMethods.GetClassName(h, sb, sb.Capacity);
            return sb.ToString();
        }

        static string TitleOf(IntPtr h)
        {
            StringBuilder sb = new StringBuilder(300);
            NativeMethods.GetWindowText(h, sb, sb.Capacity);
            return sb.ToString();
        }

        // True when the Office window itself or one of its document windows
        // (_WwF, _WwB, _WwG, EXCEL*) is disabled.
        public static bool IsBusy(IntPtr officeHwnd)
        {
            try
            {
                if (!NativeMethods.IsWindowEnabled(officeHwnd)) return true;
                // Also check for disabled controls inside document windows
                bool busy = false;
                NativeMethods.EnumChildWindows(officeHwnd, delegate(IntPtr h, IntPtr lp)
                {
                    if (!NativeMethods.IsWindowEnabled(h))
                    {
                        string cls = ClassOf(h);
                        // Only Office document-window classes count here; other disabled child
                        // controls do not make Office busy.
                        if (cls == "_WwF" || cls == "_WwB" || cls == "_WwG"
                            || cls.StartsWith("EXCEL", StringComparison.OrdinalIgnoreCase))
                        {
                            busy = true;
                            // Returning false stops the enumeration at the first disabled document
                            // window.
                            return false;
                        }
                    }
                    return true;
                }, IntPtr.Zero);
                return busy;
            }
            catch { return false; }
        }
        static readonly object _lock = new object();
        /// <summary>
        /// Holds handles already logged as up, so each dialog or popup is logged once while it
        /// stays visible.
        /// </summary>
        static readonly HashSet<IntPtr> _logged = new HashSet<IntPtr>();
        // Only log "office busy" once per stretch.
        static bool _warnedBusy;

        static bool IsDialogClass(string cls)
        {
            if (string.IsNullOrEmpty(cls)) return false;
            return (cls == "#32770" || cls.StartsWith("bosa_sdm", StringComparison.OrdinalIgnoreCase)
                    || cls.StartsWith("NUIDialog", StringComparison.OrdinalIgnoreCase));
        }

        static bool IsPopupClass(string cls)
        {
            if (string.IsNullOrEmpty(cls)) return false;
            return (cls.IndexOf("Net UI Tool Window", StringComparison.OrdinalIgnoreCase) >= 0
                    || cls.StartsWith("MsoCommandBar", StringComparison.OrdinalIgnoreCase)
                    || cls.StartsWith("MsoDropDown", StringComparison.OrdinalIgnoreCase)
                    || cls.StartsWith("DropShadow", StringComparison.OrdinalIgnoreCase));
        }

        // Bring to the front without stealing keyboard focus.
        static void RaiseGently(IntPtr hWnd)
        {
            try
            {
                NativeMethods.SetWindowPos(hWnd, NativeMethods.HWND_TOP, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
            }
            catch { }
        }

        // Center on screen (does not touch size or z-order) — for HIDDEN windows
        // being brought back visible: before ShowWindow they still live at their
        // old, possibly off-screen, position.
        static void CenterOnScreen(IntPtr hWnd, Form host)
        {
            try
            {
                NativeMethods.RECT r;
                if (!NativeMethods.GetWindowRect(hWnd, out r)) return;
                int w = r.Right - r.Left, h = r.Bottom - r.Top;
                // A window with zero or negative size is left in place.
                if (w <= 0 || h <= 0) return;
                Rectangle a = (host != null && !host.IsDisposed)
                    ? Screen.FromControl(host).WorkingArea : Screen.PrimaryScreen.WorkingArea;
                if (w > a.Width || h > a.Height) return;
                NativeMethods.MoveWindow(hWnd, a.Left + (a.Width - w) / 2, a.Top + (a.Height - h) / 3, w, h, true);
            }
            catch { }
        }

        // A dialog sometimes lands half off-screen; slide it back onto the
        // host's screen so it can be used.
        static void PullOnScreen(IntPtr hWnd, Form host)
        {
            try
            {
                NativeMethods.RECT r;
                if (!NativeMethods.GetWindowRect(hWnd, out r)) return;
                int w = r.Right - r.Left, h = r.Bottom - r.Top;
                if (w <= 0 || h <= 0) return;
                Rectangle area = (host != null && !host.IsDisposed)
                    ? Screen.FromControl(host).WorkingArea : Screen.PrimaryScreen.WorkingArea;
                // On-screen means at least 100 px horizontally and 60 px vertically lie inside the
                // working area; e.g. with an area of 0..1920, a dialog whose Right is 90 is
                // off-screen and gets moved.
                bool overlapsScreen = (r.Left < area.Right - 100 && r.Top < area.Bottom - 60
                                       && r.Right > area.Left + 100 && r.Bottom > area.Top + 60);
                if (overlapsScreen) return;            // normal on-screen dialog
                // Windows larger than the working area are not moved, because centering would push
                // their top-left corner off-screen.
                if (w > area.Width || h > area.Height) return;
                int x = area.Left + (area.Width - w) / 2;
                // Placed a third of the way down, not halfway; e.g. area height 1040 and h 400
                // gives y = Top + 213.
                int y = area.Top + (area.Height - h) / 3;
                NativeMethods.MoveWindow(hWnd, x, y, w, h, true);
                Log("moved on-screen: " + ClassOf(hWnd));
            }
            catch { }
        }

        // Returns true while Office is modal. 'force' = user asked - log the
        // status of this tick and give focus to the document when no popup is up.
        public static bool Tick(IntPtr officeHwnd, Form host, HashSet<IntPtr> seen, bool force)
        {
            if (officeHwnd == IntPtr.Zero) return false;
            uint pid = 0;
            NativeMethods.GetWindowThreadProcessId(officeHwnd, out pid);
            // A zero process id means the handle no longer names a live window, so nothing is
            // enumerated.
            if (pid == 0) return false;

            bool modal = IsModal(officeHwnd);
            // IsBusy runs only when the main window is still enabled; a disabled main window
            // already means busy.
            bool busyNow = modal || IsBusy(officeHwnd);
            int count = 0;
            int hiddenShown = 0;

            List<IntPtr> live = new List<IntPtr>();
            NativeMethods.EnumWindows(delegate(IntPtr hWnd, IntPtr lp)
            {
                uint p = 0;
                NativeMethods.GetWindowThreadProcessId(hWnd, out p);
                if (p != pid) return true;
                // The main Office window is skipped, so it is never raised or counted.
                if (hWnd == officeHwnd) return true;
                // popups are WS_POPUP windows; child controls are WS_CHILD
                bool isChild = ((long)NativeMethods.GetWindowLong(hWnd, GWL_STYLE) & WS_CHILD) != 0;
                if (isChild) return true;
                string cls = ClassOf(hWnd);
                bool isDialog = IsDialogClass(cls);
                if (!isDialog && !IsPopupClass(cls)) return true;

                NativeMethods.RECT r;
                if (!NativeMethods.GetWindowRect(hWnd, out r)) return true;
                int w = r.Right - r.Left, h = r.Bottom - r.Top;

                if (!NativeMethods.IsWindowVisible(hWnd))
                {
                    // HIDDEN: a dialog Office owns but never showed.
                    // If Office is blocked OR the user forced a peek, bring it to life.
                    if (isDialog && (busyNow || force) && w >= 120 && h >= 80)
                    {
                        // Shown only for dialog classes of at least 120x80 while Office is busy or
                        // the user forced it; smaller or popup-class hidden windows are left
                        // alone.
                        Log("HIDDEN dialog mila -> dikha rahe hain: " + cls + " '" + TitleOf(hWnd) + "'");
                        try { NativeMethods.ShowWindow(hWnd, SW_SHOW); } catch { }
                        // Centering happens right after ShowWindow because the hidden window still
                        // sits at its old position, which may be off-screen.
                        CenterOnScreen(hWnd, host);
                        RaiseGently(hWnd);
                        hiddenShown++;
                    }
                    return true;
                }
                // Visible windows under 40x30 are skipped, so they are neither raised, counted nor
                // logged.
                if (w < 40 || h < 30) return true;

                live.Add(hWnd);
                count++;
                // Every visible dialog or popup is raised on every tick without activation, so
                // keyboard focus stays where it is.
                RaiseGently(hWnd);
                if (isDialog) PullOnScreen(hWnd, host);

                if (!_logged.Contains(hWnd))
                {
                    _logged.Add(hWnd);
                    Log((isDialog ? "dialog up  -> " : "popup up   -> ") + cls +
                        (isDialog ? " '" + TitleOf(hWnd) + "'" : "") +
                        " @" + r.Left + "," + r.Top + " " + w + "x" + h);
                }
                return true;
            }, IntPtr.Zero);

            // anything we logged before that is gone now -> done
            if (_logged.Count > 0)
            {
                List<IntPtr> gone = new List<IntPtr>();
                // Any handle logged earlier that was not enumerated as visible this tick counts as
                // closed, including dialogs that were only hidden, so a dialog shown again later
                // is logged again.
                foreach (IntPtr h in _logged) if (!live.Contains(h)) gone.Add(h);
                foreach (IntPtr h in gone) { _logged.Remove(h); Log("closed     -> (window gone)"); }
            }

            // Manual trigger: log status; if nothing popped up, focus the doc.
            if (force)
            {
                Log("MANUAL: popups=" + count + " modal=" + modal + " busy=" + busyNow + " hiddenShown=" + hiddenShown);
                // Focus goes to the document only when no visible dialog or popup was counted, so
                // an open dialog keeps its focus.
                if (count == 0)
                {
                    IntPtr doc = FindDocWindow(officeHwnd);
                    // Falls back to the main window when no _WwG or EXCEL7 child is found.
                    NativeMethods.GiveFocusTo(doc != IntPtr.Zero ? doc : officeHwnd);
                    Log("MANUAL: focus -> document");
                }
            }
            // Busy, no popup and no hidden dialog shown -> the dialog is invisible.
            if (busyNow && count == 0 && hiddenShown == 0)
            {
                if (!_warnedBusy) { _warnedBusy = true; Log("BUSY hai par koi dialog window nahi mili (न visible, न hidden)"); }
            }
            else { _warnedBusy = false; }
            return modal;
        }

        static IntPtr FindDocWindow(IntPtr officeHwnd)
        {
            // first document window: Word's _WwG or Excel's EXCEL7
            IntPtr found = IntPtr.Zero;
            try
            {
                NativeMethods.EnumChildWindows(officeHwnd, delegate(IntPtr h, IntPtr lp)
                {
                    string c = ClassOf(h);
                    // EXCEL7 is matched exactly here, while IsBusy accepts any class starting with
                    // EXCEL.
                    if (c == "_WwG" || c == "EXCEL7") { found = h; return false; }
                    return true;
                }, IntPtr.Zero);
            }
            catch { }
            return found;
        }
    }
}
