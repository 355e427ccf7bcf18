/*
 * Start installs each low-level hook only while its handle is still zero, so repeated calls do not
 * stack hooks. Stop clears both handles first, then unhooks the saved copies and ignores failures.
 * Each callback returns 1 to block an event, and otherwise passes it on through CallNextHookEx.
 */
using System;
using System.Runtime.InteropServices;

namespace ObdeLor.OfficeTrainer
{
    // Live test ke Word/Excel/PowerPoint stage me: function keys aur Ctrl shortcuts (sirf Ctrl+Z
    // chhod kar) band, aur right-click band. Hook na lag sake (Mono) to kuch nahi.
    internal static class InputLock
    {
        static IntPtr _keys = IntPtr.Zero, _mouse = IntPtr.Zero;
        /// <summary>
        /// The delegates are held in static fields so the garbage collector cannot collect them
        /// while native code still calls them.
        /// </summary>
        static readonly NativeMethods.HookProc _keyProc = KeyProc, _mouseProc = MouseProc;

        public static void Start(bool lockKeys, bool lockRightClick)
        {
            if (lockKeys && _keys == IntPtr.Zero) _keys = NativeMethods.SetHook(NativeMethods.WH_KEYBOARD_LL, _keyProc);
            if (lockRightClick && _mouse == IntPtr.Zero) _mouse = NativeMethods.SetHook(NativeMethods.WH_MOUSE_LL, _mouseProc);
        }

        public static void Stop()
        {
            IntPtr k = _keys, m = _mouse;
            _keys = _mouse = IntPtr.Zero;
            try { if (k != IntPtr.Zero) NativeMethods.UnhookWindowsHookEx(k); } catch { }
            try { if (m != IntPtr.Zero) NativeMethods.UnhookWindowsHookEx(m); } catch { }
        }

        static IntPtr KeyProc(int code, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                int msg = wParam.ToInt32();
                if (code >= 0 && (msg == NativeMethods.WM_KEYDOWN || msg == NativeMethods.WM_SYSKEYDOWN))
                {
                    int vk = Marshal.ReadInt32(lParam);
                    // 0x70–0x7B are F1–F12.
                    bool fkey = vk >= 0x70 && vk <= 0x7B;
                    // 0x11, 0xA2 and 0xA3 are Ctrl, left Ctrl and right Ctrl. Pressing Ctrl by
                    // itself gets through, but any other key pressed while Ctrl is held, except Z,
                    // is blocked.
                    bool ctrlKey = vk == 0x11 || vk == 0xA2 || vk == 0xA3;
                    if (fkey || (!ctrlKey && vk != 'Z' && NativeMethods.KeyDown(0x11))) return (IntPtr)1;
                }
            }
            catch { }
            return NativeMethods.CallNextHookEx(_keys, code, wParam, lParam);
        }

        static IntPtr MouseProc(int code, IntPtr wParam, IntPtr lParam)
        {
            int msg = wParam.ToInt32();
            if (code >= 0 && (msg == NativeMethods.WM_RBUTTONDOWN || msg == NativeMethods.WM_RBUTTONUP)) return (IntPtr)1;
            return NativeMethods.CallNextHookEx(_mouse, code, wParam, lParam);
        }
    }
}
