using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ObdeLor.OfficeTrainer
{
    // Test ke dauran OS-level keyboard lock (low-level hook): F1–F12 aur Ctrl/Alt shortcuts drop.
    // Typing me har Ctrl/Alt combo band; Office test me sirf Ctrl+Z (Undo) chalta hai, aur lock
    // tabhi jab saamne is program ki ya Office ki window ho. Hook na lag sake (Mono) to kuch nahi.
    internal static class CtrlGuard
    {
        static IntPtr _hook = IntPtr.Zero;
        static readonly NativeMethods.HookProc _proc = Proc;   // GC se bachaane ke liye field me
        static bool _typing, _keepUndo;
        static int[] _pids = new int[0];

        public static void Start(bool keepUndo, int[] officePids)
        {
            _typing = false;
            _keepUndo = keepUndo;
            _pids = officePids ?? new int[0];
            Hook();
        }

        public static void StartTyping()
        {
            _typing = true;
            _keepUndo = false;
            _pids = new int[0];
            Hook();
        }

        public static void Stop()
        {
            IntPtr h = _hook;
            _hook = IntPtr.Zero;
            if (h == IntPtr.Zero) return;
            try { NativeMethods.UnhookWindowsHookEx(h); } catch { }
        }

        static void Hook()
        {
            if (_hook == IntPtr.Zero) _hook = NativeMethods.SetHook(NativeMethods.WH_KEYBOARD_LL, _proc);
        }

        static bool Watched()
        {
            if (_typing) return true;
            int fg = NativeMethods.ForegroundPid();
            if (fg == 0 || fg == Process.GetCurrentProcess().Id) return true;
            return Array.IndexOf(_pids, fg) >= 0;
        }

        static IntPtr Proc(int code, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                int msg = wParam.ToInt32();
                if (code >= 0 && (msg == NativeMethods.WM_KEYDOWN || msg == NativeMethods.WM_SYSKEYDOWN))
                {
                    int vk = Marshal.ReadInt32(lParam);
                    bool alt = (Marshal.ReadInt32(lParam, 8) & 0x20) != 0;   // LLKHF_ALTDOWN
                    bool ctrl = NativeMethods.KeyDown(0x11);
                    bool fkey = vk >= 0x70 && vk <= 0x7B;
                    bool modifierOnly = vk == 0x11 || vk == 0xA2 || vk == 0xA3 || vk == 0x12 || vk == 0xA4 || vk == 0xA5;
                    bool drop = fkey || (!modifierOnly && (alt || (ctrl && !(_keepUndo && vk == 'Z'))));
                    if (drop && Watched()) return (IntPtr)1;
                }
            }
            catch { }
            return NativeMethods.CallNextHookEx(_hook, code, wParam, lParam);
        }
    }
}
