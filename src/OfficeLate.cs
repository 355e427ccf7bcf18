using System;
using Microsoft.VisualBasic.CompilerServices;

namespace ObdeLor.OfficeTrainer
{
    // Word / Excel / PowerPoint ko late binding se padhna-likhna (VB ka binder: COM par IDispatch,
    // baaki objects par reflection; naam case ke bina milte hain, true = -1 jaisa Office leta hai).
    // Ye kabhi throw nahi karta — cleanup threads ise bina try ke bulate hain.
    internal static class OfficeLate
    {
        static readonly object[] None = new object[0];

        public static object Get(object o, string name)
        {
            if (o == null || string.IsNullOrEmpty(name)) return null;
            try { return NewLateBinding.LateGet(o, null, name, None, null, null, null); }
            catch { return null; }
        }

        public static object GetPath(object o, params string[] path)
        {
            if (path == null) return o;
            foreach (string p in path)
            {
                if (o == null) return null;
                o = Get(o, p);
            }
            return o;
        }

        public static bool Set(object o, string name, object value)
        {
            if (o == null || string.IsNullOrEmpty(name)) return false;
            try { NewLateBinding.LateSet(o, null, name, new object[] { value }, null, null); return true; }
            catch { return false; }
        }

        public static object Call(object o, string name, params object[] args)
        {
            if (o == null || string.IsNullOrEmpty(name)) return null;
            try { return NewLateBinding.LateGet(o, null, name, args ?? None, null, null, null); }
            catch { return null; }
        }

        /// <summary>Collection ka element: default member / indexer, warna Item(i) method.</summary>
        public static object Item(object coll, object index)
        {
            if (coll == null) return null;
            try { object r = NewLateBinding.LateIndexGet(coll, new object[] { index }, null); if (r != null) return r; }
            catch { }
            return Call(coll, "Item", index);
        }

        /// <summary>Path ke aakhri object ka window handle (Word Window.Hwnd, Excel Hwnd, PowerPoint HWND).</summary>
        public static IntPtr Hwnd(object o, params string[] path)
        {
            try
            {
                object h = Get(GetPath(o, path), "Hwnd");
                return h == null ? IntPtr.Zero : new IntPtr(Convert.ToInt64(h));
            }
            catch { return IntPtr.Zero; }
        }
    }
}
