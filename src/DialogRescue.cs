/*
 * Finds the top-level dialog and popup windows that belong to the same process as an Office main
 * window, and keeps them usable. Hidden dialogs are shown and centred, dialogs or popups buried
 * under the host form or Office are raised without taking focus, and dialogs pushed off the
 * working area are moved back. Tick runs these steps once per call and reports whether Office is
 * modal and whether a non-dialog popup is visible. StripNeedsRaise decides on its own whether a
 * strip form has lost topmost or is covered by an Office window. Static state (_logged,
 * _warnedBusy, _lastCover) carries over between calls, so each appearance, disappearance or
 * covering is logged once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Modal-dialog ka rakhwala. Office PROCESS ki dialog / popup windows dhoondh kar unhe
    /// dikhata hai, upar laata hai aur screen se bahar gayi dialog ko wapas kheenchta hai.
    /// </summary>
    internal static class DialogRescue
    {
        /// <summary>
        /// Win32 extended-style bit for a topmost window, tested against GWL_EXSTYLE in
        /// StripNeedsRaise.
        /// </summary>
        private const long WS_EX_TOPMOST = 0x8;

        /// <summary>Diagnostics — %AppData%\TypingDaltalia\dialog-log.txt mein.</summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Appends one timestamped line to dialog-log.txt in an ObdeLor folder under
        /// ApplicationData; every failure is swallowed, so logging never throws into Tick or
        /// StripNeedsRaise.
        /// </summary>
        public static void Log(string msg)
        {
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor");
                Directory.CreateDirectory(dir);
                string path = Path.Combine(dir, "dialog-log.txt");
                // The size check, delete and append run under one static lock so concurrent
                // callers cannot interleave them.
                lock (_lock)
                {
                    var fi = new FileInfo(path);
                    // Past 300000 bytes the file is deleted outright, not trimmed, and this append
                    // starts a fresh file.
                    if (fi.Exists && fi.Length > 300000L) fi.Delete();   // cap
                    File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss.fff") + "  " + msg + Environment.NewLine);
                }
            }
            catch { }
        }

        /// <summary>Office ki main window disabled hai = koi modal dialog khula hai.</summary>
        public static bool IsModal(IntPtr officeHwnd)
        {
            // Sahi test: Office ke upar kisi dialog ka maujood hona = root MAALIK disabled.
            try { return officeHwnd != IntPtr.Zero && !NativeMethods.IsWindowEnabled(officeHwnd); }
            catch { return false; }
        }

        /// <summary>
        /// Returns an empty string if nothing is written into the buffer, and the class tests treat
        /// an empty string as no match.
        /// </summary>
        private static string ClassOf(IntPtr h)
        {
            var sb = new StringBuilder(160);
            NativeMethods.GetClassName(h, sb, sb.Capacity);
            return sb.ToString();
        }
        /// <summary>
        /// Title text is read only for log lines; longer titles are cut at the buffer size.
        /// </summary>
        private static string TitleOf(IntPtr h)
        {
            var sb = new StringBuilder(300);
            NativeMethods.GetWindowText(h, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>Office abhi BUSY hai — main window disabled, ya uski koi document-view
        /// child window (_WwF / _WwB / _WwG / EXCEL*) disabled hai.</summary>
        public static bool IsBusy(IntPtr officeHwnd)
        {
            // Busy means the main window is disabled or any disabled descendant has a
            // document-view class; EnumChildWindows also visits grandchildren.
            try
            {
                if (!NativeMethods.IsWindowEnabled(officeHwnd)) return true;
                // busy is captured by the callback, which sets it and returns false to stop at the
                // first disabled document view.
                bool busy = false;
                NativeMethods.EnumChildWindows(officeHwnd, delegate(IntPtr h, IntPtr lp)
                {
                    // Enabled windows are skipped before their class name is read.
                    if (NativeMethods.IsWindowEnabled(h)) return true;
                    string cls = ClassOf(h);
                    if (cls == "_WwF" || cls == "_WwB" || cls == "_WwG" ||
                        cls.StartsWith("EXCEL", StringComparison.OrdinalIgnoreCase)) { busy = true; return false; }
                    return true;
                }, IntPtr.Zero);
                return busy;
            }
            catch { return false; }
        }

        /// <summary>
        /// Only these classes count as dialogs, which are the only windows that get shown when
        /// hidden and pulled back on-screen.
        /// </summary>
        private static bool IsDialogClass(string cls)
        {
            if (string.IsNullOrEmpty(cls)) return false;
            // #32770 = asli dialog box (Save As waghaira)
            // bosa_sdm* / NUIDialog = Office ke apne dialog
            return cls == "#32770" ||
                   cls.StartsWith("bosa_sdm", StringComparison.OrdinalIgnoreCase) ||
                   cls.StartsWith("NUIDialog", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Popup classes (menus, dropdowns, tool windows, shadows) are only raised, never shown or
        /// moved, and set popupOpen in Tick.
        /// </summary>
        private static bool IsPopupClass(string cls)
        {
            if (string.IsNullOrEmpty(cls)) return false;
            return cls.IndexOf("Net UI Tool Window", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   cls.StartsWith("MsoCommandBar", StringComparison.OrdinalIgnoreCase) ||
                   cls.StartsWith("MsoDropDown", StringComparison.OrdinalIgnoreCase) ||
                   cls.StartsWith("DropShadow", StringComparison.OrdinalIgnoreCase) ||
                   cls == "ComboLBox" || cls == "#32768";
        }

        /// <summary>
        /// HWNDs already logged as up. Tick drops entries it no longer sees, so a window that comes
        /// back is logged and treated as first-seen again.
        /// </summary>
        private static readonly HashSet<IntPtr> _logged = new HashSet<IntPtr>();
        /// <summary>Window ko HWND_TOP par laao — NOTOPMOST nahin, sirf SWP_NOACTIVATE
        /// (focus nahin chheenta).</summary>
        private static void RaiseGently(IntPtr hWnd)
        {
            try
            {
                // NOMOVE and NOSIZE make the call change only the z-order.
                NativeMethods.SetWindowPos(hWnd, NativeMethods.HWND_TOP, 0, 0, 0, 0,
                    NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
            }
            catch { }
        }

        /// <summary>Window ko working area ke beech (upar se ek-tihai) rakho, agar wo samaati ho.</summary>
        private static void CenterOnScreen(IntPtr hWnd, Form host)
        {
            try
            {
                NativeMethods.RECT r;
                if (!NativeMethods.GetWindowRect(hWnd, out r)) return;
                int w = r.Right - r.Left, h = r.Bottom - r.Top;
                // A zero or negative size leaves the window untouched instead of placing it from a
                // meaningless rectangle.
                if (w <= 0 || h <= 0) return;
                // Uses the monitor that shows the host form, or the primary screen when the host
                // is null or disposed.
                Rectangle wa = host != null && !host.IsDisposed
                    ? Screen.FromControl(host).WorkingArea : Screen.PrimaryScreen.WorkingArea;
                // A window larger than the working area is not moved, because centring it would
                // push its top-left corner out of the area.
                if (w > wa.Width || h > wa.Height) return;
                // Horizontally centred, a third of the way down. Example: working area 0,0
                // 1920x1040 and window 600x400 give left (1920-600)/2=660 and top
                // (1040-400)/3=213.
                NativeMethods.MoveWindow(hWnd, wa.Left + (wa.Width - w) / 2, wa.Top + (wa.Height - h) / 3, w, h, true);
            }
            catch { }
        }

        /// <summary>
        /// Same placement as CenterOnScreen, but only for a dialog that has slid almost out of the
        /// working area.
        /// </summary>
        private static void PullOnScreen(IntPtr hWnd, Form host)
        {
            try
            {
                NativeMethods.RECT r;
                if (!NativeMethods.GetWindowRect(hWnd, out r)) return;
                int w = r.Right - r.Left, h = r.Bottom - r.Top;
                if (w <= 0 || h <= 0) return;
                Rectangle wa = host != null && !host.IsDisposed ? Screen.FromControl(host).WorkingArea : Screen.PrimaryScreen.WorkingArea;
                // Off means less than 100 px across or 60 px down is still inside. With the right
                // edge at 1920, Left 1830 counts as off (1830 >= 1820) and Left 1800 does not.
                bool off = r.Left >= wa.Right - 100 || r.Top >= wa.Bottom - 60 || r.Right <= wa.Left + 100 || r.Bottom <= wa.Top + 60;
                if (!off) return;               // theek jagah par hai → haath mat lagao
                if (w > wa.Width || h > wa.Height) return;
                NativeMethods.MoveWindow(hWnd, wa.Left + (wa.Width - w) / 2, wa.Top + (wa.Height - h) / 3, w, h, true);
                Log("moved on-screen: " + ClassOf(hWnd));
            }
            catch { }
        }

        /// <param name="force">Manual trigger — chhupi dialog bhi dikhao aur summary log likho.</param>
        public static bool Tick(IntPtr officeHwnd, Form host, HashSet<IntPtr> seen, bool force)
        {
            // Overload for callers that do not need popupOpen; the result is discarded.
            bool unused;
            return Tick(officeHwnd, host, seen, force, out unused);
        }

        /// <summary>popupOpen = abhi Office mein koi visible popup (dialog nahin) khula hai.
        /// Lautaata hai: Office modal hai ya nahin.</summary>
        public static bool Tick(IntPtr officeHwnd, Form host, HashSet<IntPtr> seen, bool force, out bool popupOpen)
        {
            // popupOpen is set first so each early return leaves it false.
            popupOpen = false;
            bool anyPopup = false;
            if (officeHwnd == IntPtr.Zero) return false;
            uint pid; NativeMethods.GetWindowThreadProcessId(officeHwnd, out pid);
            // A zero process id means no usable Office window, so Tick reports not modal and does
            // nothing.
            if (pid == 0) return false;

            bool modal = IsModal(officeHwnd);
            // busyNow includes modal and decides whether hidden dialogs are revealed and whether
            // the busy warning is written.
            bool busyNow = modal || IsBusy(officeHwnd);
            int count = 0, hiddenShown = 0;

            // Visible candidates found in this pass, used after enumeration to prune _logged.
            var live = new List<IntPtr>();
            // EnumWindows visits top-level windows only. The callback always returns true, so each
            // one is examined.
            NativeMethods.EnumWindows(delegate(IntPtr hWnd, IntPtr lp)
            {
                uint p; NativeMethods.GetWindowThreadProcessId(hWnd, out p);
                if (p != pid) return true;
                if (hWnd == officeHwnd) return true;
                // Windows with WS_CHILD are skipped; only owned or top-level popups are handled
                // here.
                if ((NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_STYLE).ToInt64() & NativeMethods.WS_CHILD) != 0) return true;

                string cls = ClassOf(hWnd);
                bool isDialog = IsDialogClass(cls);
                if (!isDialog && !IsPopupClass(cls)) return true;

                NativeMethods.RECT r;
                if (!NativeMethods.GetWindowRect(hWnd, out r)) return true;
                int w = r.Right - r.Left, h = r.Bottom - r.Top;

                if (!NativeMethods.IsWindowVisible(hWnd))
                {
                    // Chhupi dialog: busy ya force par dikhao, beech mein rakho, upar laao.
                    if (isDialog && (busyNow || force) && w >= 120 && h >= 80)
                    {
                        // Revealed only when Office is busy or the call is forced, and only at
                        // 120x80 or larger. Smaller hidden dialogs stay hidden. A revealed dialog
                        // is centred, not just pulled in.
                        Log("HIDDEN dialog mila -> dikha rahe hain: " + cls + " '" + TitleOf(hWnd) + "'");
                        try { NativeMethods.ShowWindow(hWnd, NativeMethods.SW_SHOW); } catch { }
                        CenterOnScreen(hWnd, host);
                        RaiseGently(hWnd);
                        hiddenShown++;
                    }
                    // Hidden windows are never added to live, so a previously logged one that is
                    // now hidden counts as gone.
                    return true;
                }
                // Visible windows under 40x30 are ignored completely: not counted, raised or
                // logged.
                if (w < 40 || h < 30) return true;

                live.Add(hWnd);
                count++;
                if (!isDialog) anyPopup = true;
                // Read before the _logged.Add below, so it reflects earlier ticks only.
                bool firstSeen = !_logged.Contains(hWnd);
                // Dialog: host ke neeche daba ho (naya ya host se takraata) ya Office ke neeche → upar.
                // Popup: sirf pehli baar dikhne par, agar host ke neeche ho.
                bool leapfrog = isDialog ? (IsBelow(hWnd, host) && (firstSeen || Overlaps(hWnd, host))) || IsBelow(hWnd, officeHwnd)
                                         :  firstSeen && IsBelow(hWnd, host);
                // Example: an already-logged dialog under the host but away from it stays put
                // unless it is also under Office, while a popup is raised at most on the tick it
                // first appears.
                if (leapfrog)
                {
                    RaiseGently(hWnd);
                    // Logged only for windows known from earlier ticks, because a first sighting
                    // is covered by the "up" line below.
                    if (_logged.Contains(hWnd)) Log((isDialog ? "dialog" : "popup") + " neeche daba tha -> upar: " + cls);
                }

                // Screen se bahar gayi dialog ko wapas laao.
                if (isDialog) PullOnScreen(hWnd, host);

                if (!_logged.Contains(hWnd))
                {
                    _logged.Add(hWnd);
                    Log((isDialog ? "dialog up  -> " : "popup up   -> ") + cls + (isDialog ? " '" + TitleOf(hWnd) + "'" : "") +
                        " @" + r.Left + "," + r.Top + " " + w + "x" + h);
                }
                return true;
            }, IntPtr.Zero);

            // Khatam hui windows — log se NIKAALO, warna dobara dikhne par "up" log nahin hoga.
            if (_logged.Count > 0)
            {
                // Removals are collected first because a HashSet cannot be changed while it is
                // being enumerated.
                var gone = new List<IntPtr>();
                foreach (IntPtr g in _logged) if (!live.Contains(g)) gone.Add(g);
                foreach (IntPtr g in gone) { _logged.Remove(g); Log("closed     -> (window gone)"); }
            }

            if (force)
            {
                // A forced tick always writes a summary of what this pass found.
                Log("MANUAL: popups=" + count + " modal=" + modal + " busy=" + busyNow + " hiddenShown=" + hiddenShown);
                // Koi dikhne waali window nahin mili to Office ka ASLI document dikha do.
                if (count == 0)
                {
                    // Falls back to the main Office window when no document-view child is found.
                    IntPtr doc = FindDocWindow(officeHwnd);
                    NativeMethods.GiveFocusTo(doc != IntPtr.Zero ? doc : officeHwnd);
                    Log("MANUAL: focus -> document");
                }
            }

            // Busy hai par koi dialog window nahin mili → ek hi LOG line.
            if (busyNow && count == 0 && hiddenShown == 0)
            {
                // _warnedBusy limits this to one line per unbroken busy-without-dialog stretch;
                // any other tick resets it.
                if (!_warnedBusy) { _warnedBusy = true; Log("BUSY hai par koi dialog window nahi mili (न visible, न hidden)"); }
            }
            else _warnedBusy = false;

            popupOpen = anyPopup;
            // Returns modal (main window disabled) only, not busyNow, so a disabled document view
            // alone does not make Tick return true.
            return modal;
        }

        /// <summary>hWnd z-order mein <paramref name="upper"/> ke neeche hai?</summary>
        private static bool IsBelow(IntPtr hWnd, IntPtr upper)
        {
            // Walks GW_HWNDPREV from hWnd toward the top of the z-order; meeting upper means hWnd
            // is below it. Equal or zero handles give false, and the walk stops after 4000 steps.
            if (hWnd == IntPtr.Zero || upper == IntPtr.Zero || hWnd == upper) return false;
            try
            {
                int n = 0;
                for (IntPtr p = NativeMethods.GetWindow(hWnd, NativeMethods.GW_HWNDPREV);
                     p != IntPtr.Zero && n < 4000; p = NativeMethods.GetWindow(p, NativeMethods.GW_HWNDPREV), n++)
                {
                    if (p == upper) return true;
                }
            }
            catch { }
            return false;
        }

        private static bool IsBelow(IntPtr hWnd, Form host)
        {
            // Handle is read only after IsHandleCreated, so this check never creates the form's
            // window.
            try { return host != null && !host.IsDisposed && host.IsHandleCreated && IsBelow(hWnd, host.Handle); }
            catch { return false; }
        }

        /// <summary>hWnd host form se kam se kam 16x16 takraata hai?</summary>
        private static bool Overlaps(IntPtr hWnd, Form host)
        {
            try
            {
                // Example: window spans 100..300 and host spans 280..500 horizontally, so iw=20
                // passes. Without intersection iw or ih is negative.
                if (host == null || !host.IsHandleCreated) return false;
                NativeMethods.RECT rw, rh;
                if (!NativeMethods.GetWindowRect(hWnd, out rw) || !NativeMethods.GetWindowRect(host.Handle, out rh)) return false;
                int iw = Math.Min(rw.Right, rh.Right) - Math.Max(rw.Left, rh.Left);
                int ih = Math.Min(rw.Bottom, rh.Bottom) - Math.Max(rw.Top, rh.Top);
                return iw >= 16 && ih >= 16;
            }
            catch { return false; }
        }

        /// <summary>
        /// Set once the busy-without-dialog line has been logged; cleared by any tick that does not
        /// match that case.
        /// </summary>
        private static bool _warnedBusy;

        /// <summary>
        /// True when the strip has lost topmost, or when a visible Office-process window above it
        /// overlaps it by at least 16x16. Dialogs, popups, shadows, tooltips and windows owned by
        /// the strip are ignored. Any exception gives false.
        /// </summary>
        public static bool StripNeedsRaise(IntPtr officeHwnd, Form strip)
        {
            try
            {
                if (strip == null || strip.IsDisposed || !strip.IsHandleCreated) return false;
                // Losing WS_EX_TOPMOST is enough by itself. _lastCover is cleared so the next
                // covering window is logged again.
                IntPtr s = strip.Handle;
                // Strip topmost nahin raha → upar laana chahiye.
                if ((NativeMethods.GetWindowLong(s, NativeMethods.GWL_EXSTYLE).ToInt64()
                     & WS_EX_TOPMOST) == 0) { _lastCover = IntPtr.Zero; return true; }
                if (officeHwnd == IntPtr.Zero) return false;
                uint officePid; NativeMethods.GetWindowThreadProcessId(officeHwnd, out officePid);
                NativeMethods.RECT rs;
                if (officePid == 0 || !NativeMethods.GetWindowRect(s, out rs)) return false;
                // Steps upward through the windows above the strip, capped at 4000 steps like
                // IsBelow.
                int n = 0;
                for (IntPtr p = NativeMethods.GetWindow(s, NativeMethods.GW_HWNDPREV);
                     p != IntPtr.Zero && n < 4000; p = NativeMethods.GetWindow(p, NativeMethods.GW_HWNDPREV), n++)
                {
                    if (!NativeMethods.IsWindowVisible(p)) continue;
                    uint pp; NativeMethods.GetWindowThreadProcessId(p, out pp);
                    if (pp != officePid) continue;
                    // These classes sit above the strip without counting as covering it.
                    string cls = ClassOf(p);
                    // Dialog / popup / border-effect / tooltip / shadow aur strip ki apni owned
                    // windows ko gino mat.
                    if (IsDialogClass(cls) || IsPopupClass(cls) ||
                        cls.StartsWith("MSO_BORDEREFFECT", StringComparison.OrdinalIgnoreCase) ||
                        cls == "tooltips_class32" || cls == "SysShadow" ||
                        NativeMethods.GetWindow(p, NativeMethods.GW_OWNER) == s) continue;
                    NativeMethods.RECT rp;
                    if (!NativeMethods.GetWindowRect(p, out rp)) continue;
                    int iw = Math.Min(rs.Right, rp.Right) - Math.Max(rs.Left, rp.Left);
                    int ih = Math.Min(rs.Bottom, rp.Bottom) - Math.Max(rs.Top, rp.Top);
                    // Same 16x16 intersection rule as Overlaps, applied to the strip's rectangle.
                    if (iw >= 16 && ih >= 16)
                    {
                        // Logs only when the covering window differs from the last one reported.
                        if (p != _lastCover) { _lastCover = p; Log("patti dhaki thi -> upar (" + cls + ")"); }
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>Office ka asli document window dhoondo (_WwG / EXCEL7 / paneClassDC).</summary>
        private static IntPtr FindDocWindow(IntPtr officeHwnd)
        {
            // Returns the first descendant of a document-view class, or zero if none is found or
            // enumeration throws.
            IntPtr found = IntPtr.Zero;
            try
            {
                NativeMethods.EnumChildWindows(officeHwnd, delegate(IntPtr h, IntPtr lp)
                {
                    string cls = ClassOf(h);
                    if (cls == "_WwG" || cls == "EXCEL7" || cls == "paneClassDC") { found = h; return false; }
                    return true;
                }, IntPtr.Zero);
            }
            catch { }
            return found;
        }

        /// <summary>
        /// Last window logged as covering the strip; reset when the strip loses topmost.
        /// </summary>
        private static IntPtr _lastCover;
    }
}
