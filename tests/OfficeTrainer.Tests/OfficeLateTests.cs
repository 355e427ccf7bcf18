/*
 * Checks OfficeLate, the helper that reads, writes and calls members by name on any object, using
 * a plain class in place of an Office object. One test covers name matching in any case and the
 * conversions made on the way in. The other shows that every miss or failing call ends as null,
 * false or IntPtr.Zero rather than an exception.
 */
using System.Collections.Generic;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class OfficeLateTests
    {
        /// <summary>
        /// The target class has an int Bold for Office-style flags, a float Size, and a nested
        /// Child. It also has a fixed HWND of 77, a method with an optional parameter, an Item
        /// method in place of an indexer, and a method that throws.
        /// </summary>
        public class Plain
        {
            public int Bold { get; set; }
            public float Size { get; set; }
            public Plain Child { get; set; }
            public int HWND { get { return 77; } }
            public string Range(int start, int end = 9) { return start + "-" + end; }
            public string Item(int i) { return "item" + i; }
            public string Boom() { throw new System.InvalidOperationException(); }
        }

        [Fact]
        public void Binds_by_name_in_any_case_and_converts_like_office()
        {
            var p = new Plain { Child = new Plain { Size = 11 } };
            Assert.True(OfficeLate.Set(p, "bold", true));
            Assert.Equal(-1, p.Bold);                                   // true goes in as -1
            Assert.True(OfficeLate.Set(p, "Size", 12.5));               // double into a float
            Assert.Equal(12.5f, OfficeLate.Get(p, "SIZE"));
            Assert.Equal(11f, OfficeLate.GetPath(p, "child", "size"));
            Assert.Equal("3-9", OfficeLate.Call(p, "range", 3));          // optional argument left off
            Assert.Equal("item2", OfficeLate.Item(p, 2));                 // no indexer: the Item method
            Assert.Equal("x", OfficeLate.Item(new List<string> { "x" }, 0));
            Assert.Equal(new System.IntPtr(77), OfficeLate.Hwnd(p));
            Assert.Equal(new System.IntPtr(77), OfficeLate.Hwnd(p, "Child"));
        }

        [Fact]
        public void A_missing_member_or_a_failing_call_gives_null_or_false()
        {
            var p = new Plain();
            Assert.Null(OfficeLate.Get(p, "Nope"));
            Assert.Null(OfficeLate.Get(null, "Bold"));
            Assert.False(OfficeLate.Set(p, "Nope", 1));
            // A string that cannot become an int makes Set return false rather than throw.
            Assert.False(OfficeLate.Set(p, "Bold", "not a number"));
            Assert.Null(OfficeLate.Call(p, "Boom"));
            // Child is null here, so the path stops after its first step.
            Assert.Null(OfficeLate.GetPath(p, "Child", "Size"));
            Assert.Null(OfficeLate.Item(null, 1));
            Assert.Equal(System.IntPtr.Zero, OfficeLate.Hwnd(null, "ActiveWindow"));
        }
    }
}
