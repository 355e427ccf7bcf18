using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    // Live Test / apna test chalte waqt Esc = poora run band (submit nahi hota).
    // Program ki apni window saamne ho to ek Esc; Word/Excel/PowerPoint saamne ho to do Esc
    // jaldi-jaldi (pehla Esc Office ka hi rehta hai). Office ki window doosre process ki hai, isliye
    // wahan low-level keyboard hook; Mono par hook nahi lagta, tab sirf apni windows ka Esc
    // (message filter) aur RequestFromUi chalte hain.
    internal static class LiveEsc
    {
        const int VK_ESCAPE = 0x1B;
        const int DoubleMs = 800;           // Office me do Esc ke beech ka samay

        static volatile bool _aborted, _armed;
        static IntPtr _hook = IntPtr.Zero;
        static readonly NativeMethods.HookProc _proc = HookProc;   // GC se bachane ke liye field
        static readonly EscFilter _filter = new EscFilter();
        static SynchronizationContext _ui;
        static long _lastOfficeEsc;
        static readonly int _myPid = CurrentPid();

        /// <summary>Run Esc se band hua? Stop ke baad bhi wahi rehta hai; agla Start hi saaf karta hai.</summary>
        public static bool Aborted { get { return _aborted; } }

        /// <summary>UI thread par, run shuru hote hi.</summary>
        public static void Start()
        {
            Stop();
            _aborted = false;
            _lastOfficeEsc = 0;
            _ui = SynchronizationContext.Current;
            _armed = true;
            try { Application.AddMessageFilter(_filter); } catch { }
            _hook = NativeMethods.SetHook(NativeMethods.WH_KEYBOARD_LL, _proc);
        }

        /// <summary>Baar-baar bulana theek hai; Aborted nahi badalta.</summary>
        public static void Stop()
        {
            _armed = false;
            IntPtr h = _hook;
            _hook = IntPtr.Zero;
            try { if (h != IntPtr.Zero) NativeMethods.UnhookWindowsHookEx(h); } catch { }
            try { Application.RemoveMessageFilter(_filter); } catch { }
        }

        /// <summary>Program ki kisi stage window me Esc dabaya gaya.</summary>
        public static void RequestFromUi()
        {
            Trigger();
        }

        static void Trigger()
        {
            // ek press ek hi baar: hook, filter aur RequestFromUi teeno ek hi Esc dekh sakte hain
            if (!_armed || _aborted) return;
            _aborted = true;
            try { DialogRescue.Log("live: Esc — run band"); } catch { }
            SynchronizationContext ui = _ui;
            if (ui != null) ui.Post(delegate { EndStage(); }, null);
            else EndStage();
        }

        // Chalti stage band karo; LivePhase zero marks lautata hai aur LiveTestForm agle Aborted check par ruk jaata hai.
        static void EndStage()
        {
            List<Form> open = new List<Form>();
            try { foreach (Form f in Application.OpenForms) open.Add(f); } catch { }
            foreach (Form f in open)
            {
                try
                {
                    LiveStageForm st = f as LiveStageForm;
                    if (st != null) { st.AbortNow(); continue; }
                    TypingTestForm ty = f as TypingTestForm;
                    TestForm wd = f as TestForm;
                    ExcelTestForm xl = f as ExcelTestForm;
                    PptTestForm pp = f as PptTestForm;
                    if ((ty != null && ty.LiveMode) || (wd != null && wd.LiveMode)
                        || (xl != null && xl.LiveMode) || (pp != null && pp.LiveMode)) f.Close();
                }
                catch { }
            }
        }

        // Office saamne ho tab: do Esc jaldi-jaldi. Hook callback me kabhi rukna nahi.
        static IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                int msg = wParam.ToInt32();
                if (code >= 0 && _armed && msg == NativeMethods.WM_KEYDOWN && Marshal.ReadInt32(lParam) == VK_ESCAPE)
                {
                    int fg = NativeMethods.ForegroundPid();
                    // apni window saamne ho to message filter / stage ka ProcessCmdKey sambhalta hai
                    if (fg != 0 && fg != _myPid)
                    {
                        long now = Environment.TickCount;
                        if (_lastOfficeEsc != 0 && now - _lastOfficeEsc <= DoubleMs)
                        {
                            _lastOfficeEsc = 0;
                            Trigger();
                            return (IntPtr)1;
                        }
                        _lastOfficeEsc = now;   // pehla Esc Office ko jaane do
                    }
                }
            }
            catch { }
            return NativeMethods.CallNextHookEx(_hook, code, wParam, lParam);
        }

        static int CurrentPid()
        {
            try { using (Process p = Process.GetCurrentProcess()) return p.Id; } catch { return -1; }
        }

        // Program ki apni windows (stage, typing, test strip) me ek Esc.
        sealed class EscFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (!_armed || m.Msg != NativeMethods.WM_KEYDOWN || (m.WParam.ToInt64() & 0xFFFF) != VK_ESCAPE) return false;
                Trigger();
                return true;
            }
        }
    }
}
