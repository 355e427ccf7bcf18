/*
 * Wraps user32 and kernel32 calls used to find, place and focus windows of other processes, read
 * key and mouse state, and install system-wide low-level hooks. Callers use the raw imports
 * directly. The helper methods below catch DllNotFoundException and EntryPointNotFoundException
 * and return a neutral value (IntPtr.Zero, false or 0), so a platform without these libraries
 * degrades instead of crashing. GetWindowLong and SetWindowLong choose the 32- or 64-bit entry
 * point from the pointer size. GiveFocusTo briefly joins input queues to move keyboard focus
 * across processes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObdeLor.OfficeTrainer
{
    // user32 ke calls — Office window dhoondhna, jagah dena, dialog bachana.
    // Windows ke bina (Mono) ye EntryPointNotFoundException dete hain; callers hwnd 0 par ruk jaate
    // hain ya try me bulate hain.
    internal static class NativeMethods
    {
        /// <summary>
        /// Callback for EnumWindows and EnumChildWindows; by Win32 convention, returning false
        /// stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsDelegate(IntPtr hWnd, IntPtr lParam);
        /// <summary>
        /// Signature for low-level hook procedures. While a hook is installed, the delegate passed
        /// to SetHook must stay referenced from managed code, because the native side holds only a
        /// function pointer to it.
        /// </summary>
        public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sequential layout keeps the fields in the native RECT order (Left, Top, Right, Bottom),
        /// which GetWindowRect fills in screen coordinates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT { public int Left, Top, Right, Bottom; }

        public static readonly IntPtr HWND_TOP = IntPtr.Zero;
        /// <summary>
        /// SetWindowPos flags. NOSIZE together with NOMOVE changes only the z-order, and NOACTIVATE
        /// leaves activation where it was.
        /// </summary>
        public const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010;
        public const int SW_SHOW = 5, SW_RESTORE = 9;
        /// <summary>
        /// Indexes for GetWindowLong and SetWindowLong. GWL_HWNDPARENT reads or sets the owner of a
        /// top-level window.
        /// </summary>
        public const int GWL_STYLE = -16, GWL_EXSTYLE = -20, GWL_HWNDPARENT = -8;
        public const uint GW_HWNDPREV = 3, GW_OWNER = 4;
        /// <summary>
        /// Declared as long so it can be masked against a style value read through GetWindowLong
        /// and converted with ToInt64.
        /// </summary>
        public const long WS_CHILD = 0x40000000;
        /// <summary>
        /// Hook ids for SetHook; the WM_ values are the message codes a low-level hook receives in
        /// wParam.
        /// </summary>
        public const int WH_KEYBOARD_LL = 13, WH_MOUSE_LL = 14;
        public const int WM_KEYDOWN = 0x0100, WM_SYSKEYDOWN = 0x0104, WM_RBUTTONDOWN = 0x0204, WM_RBUTTONUP = 0x0205;

        [DllImport("user32.dll")] public static extern bool EnumWindows(EnumWindowsDelegate cb, IntPtr lParam);
        [DllImport("user32.dll")] public static extern bool EnumChildWindows(IntPtr parent, EnumWindowsDelegate cb, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetClassName(IntPtr hWnd, StringBuilder sb, int max);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetWindowText(IntPtr hWnd, StringBuilder sb, int max);
        [DllImport("user32.dll")] public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint pid);
        [DllImport("user32.dll")] public static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern bool IsWindowEnabled(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern bool GetWindowRect(IntPtr hWnd, out RECT r);
        [DllImport("user32.dll")] public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int w, int h, bool repaint);
        [DllImport("user32.dll")] public static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int w, int h, uint flags);
        [DllImport("user32.dll")] public static extern bool ShowWindow(IntPtr hWnd, int cmd);
        [DllImport("user32.dll")] public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] public static extern IntPtr GetWindow(IntPtr hWnd, uint cmd);
        /// <summary>
        /// These imports are private. Callers reach them through GiveFocusTo, KeyDown,
        /// ForegroundPid and SetHook, which add the missing-library catches.
        /// </summary>
        [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")] static extern bool AttachThreadInput(uint from, uint to, bool attach);
        [DllImport("kernel32.dll")] static extern uint GetCurrentThreadId();
        [DllImport("user32.dll")] static extern short GetAsyncKeyState(int vk);
        [DllImport("user32.dll")] static extern IntPtr SetWindowsHookEx(int id, HookProc proc, IntPtr module, uint threadId);
        [DllImport("user32.dll")] public static extern bool UnhookWindowsHookEx(IntPtr hook);
        [DllImport("user32.dll")] public static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] static extern IntPtr GetModuleHandle(string name);
        /// <summary>
        /// GetWindowLongPtrW and SetWindowLongPtrW exist only in 64-bit user32, so none of these
        /// four imports is called directly; the wrappers pick one by IntPtr.Size.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")] static extern IntPtr GetWindowLong32(IntPtr hWnd, int index);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")] static extern IntPtr GetWindowLong64(IntPtr hWnd, int index);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")] static extern IntPtr SetWindowLong32(IntPtr hWnd, int index, IntPtr value);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")] static extern IntPtr SetWindowLong64(IntPtr hWnd, int index, IntPtr value);

        // 64-bit par ...Ptr wale entry points
        public static IntPtr GetWindowLong(IntPtr hWnd, int index)
        { return IntPtr.Size == 8 ? GetWindowLong64(hWnd, index) : GetWindowLong32(hWnd, index); }
        /// <summary>
        /// Uses the same 8-byte pointer check as GetWindowLong and returns whatever previous value
        /// the native call reports.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int index, IntPtr value)
        { return IntPtr.Size == 8 ? SetWindowLong64(hWnd, index, value) : SetWindowLong32(hWnd, index, value); }

        /// <summary>Doosre process ki window ko keyboard focus: uske thread se input jod kar.</summary>
        public static void GiveFocusTo(IntPtr hwnd)
        {
            // A zero handle returns before any native call is made.
            if (hwnd == IntPtr.Zero) return;
            try
            {
                uint pid;
                // The out pid is a throwaway; only the thread ids of the target and the foreground
                // window matter here.
                uint target = GetWindowThreadProcessId(hwnd, out pid);
                uint fg = GetWindowThreadProcessId(GetForegroundWindow(), out pid);
                uint me = GetCurrentThreadId();
                // Windows lets a thread change the foreground only if it shares input with the
                // current foreground thread. So this thread is attached to both the foreground
                // thread and the target's thread. Attaching a thread to itself fails, which is why
                // both are checked against me. a1 and a2 record which attaches succeeded, so only
                // those are undone.
                bool a1 = fg != me && AttachThreadInput(me, fg, true);
                bool a2 = target != me && AttachThreadInput(me, target, true);
                SetForegroundWindow(hwnd);
                SetFocus(hwnd);
                // Detach in reverse order of attaching. Skipping this would leave this thread's
                // input queue merged with the other process.
                if (a2) AttachThreadInput(me, target, false);
                if (a1) AttachThreadInput(me, fg, false);
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        /// <summary>Poore system ka low-level hook; Windows ke bina (Mono) IntPtr.Zero.</summary>
        public static IntPtr SetHook(int id, HookProc proc)
        {
            // Thread id 0 makes the hook global to the desktop. GetModuleHandle(null) supplies the
            // current executable's module handle for the module argument.
            try { return SetWindowsHookEx(id, proc, GetModuleHandle(null), 0); }
            catch (DllNotFoundException) { return IntPtr.Zero; }
            catch (EntryPointNotFoundException) { return IntPtr.Zero; }
        }

        public static bool KeyDown(int vk)
        {
            // The high bit (0x8000) of GetAsyncKeyState is set while the key is physically down at
            // the moment of the call; the other bits are ignored.
            try { return (GetAsyncKeyState(vk) & 0x8000) != 0; }
            catch (DllNotFoundException) { return false; }
            catch (EntryPointNotFoundException) { return false; }
        }

        /// <summary>Abhi saamne wali window kis process ki hai (pata na chale to 0).</summary>
        public static int ForegroundPid()
        {
            // Returns 0 when user32 is unavailable, so callers can compare the result with a known
            // pid without their own try block.
            try { uint pid; GetWindowThreadProcessId(GetForegroundWindow(), out pid); return (int)pid; }
            catch (DllNotFoundException) { return 0; }
            catch (EntryPointNotFoundException) { return 0; }
        }

        /// <summary>Koi bhi mouse button abhi daba hai?</summary>
        public static bool MouseButtonDown()
        {
            // VK_LBUTTON 1, VK_RBUTTON 2, VK_MBUTTON 4
            return KeyDown(1) || KeyDown(2) || KeyDown(4);
        }
    }
}
