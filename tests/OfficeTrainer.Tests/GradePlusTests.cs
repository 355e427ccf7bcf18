/*
 * Tests the GradePlus helpers without Office: splitting a check spec into items, reading lengths
 * into points, turning colour names into BGR integers, reading theme or RGB colour objects, and
 * walking a property path from named roots. The nested classes carry member names like those of
 * Office colour and document objects, so the helpers that read members by name can run on plain
 * objects.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class GradePlusTests
    {
        /// <summary>
        /// Renders each item as an optional ! for negation, then the base key, a bar and the value,
        /// so one array assertion covers a whole spec.
        /// </summary>
        static string[] Show(string spec) { return GradePlus.Spec(spec).Select(i => (i.Not ? "!" : "") + i.Base + "|" + i.Val).ToArray(); }

        [Fact]
        public void Spec_splits_items_and_marks_negation()
        {
            // Keys are lowercased, a no_ or not prefix sets negation and is dropped from Base, and
            // a space inside a key becomes an underscore, so small caps reads as small_caps.
            var items = GradePlus.Spec("bold, No_Italic,fill=yellow, not shadow, small caps");
            Assert.Equal(new[] { "bold|", "!italic|", "fill|yellow", "!shadow|", "small_caps|" }, Show("bold, No_Italic,fill=yellow, not shadow, small caps"));
            Assert.Equal("no_italic", items[1].Key);                   // the written key, shown in notes
            Assert.Equal("fill=yellow", items[2].ToString());
            Assert.Empty(GradePlus.Spec(" , "));
        }

        [Fact]
        public void Spec_values_keep_colons_commas_spaces_and_units()
        {
            // A comma or space ends a value only when a key= follows it, so list:Yes,No,Maybe and
            // Times New Roman stay whole.
            Assert.Equal(new[] { "validation|list:Yes,No,Maybe", "cf|greater:100", "font|Times New Roman", "w|2.5cm", "numfmt|#,##0.00" },
                Show("validation=list:Yes,No,Maybe, cf=greater:100, font=Times New Roman, w=2.5cm, numfmt=#,##0.00"));
            Assert.Equal(new[] { "font|Arial", "size|12" }, Show("font=Arial,size=12"));            // a comma before key= ends the value
            Assert.Equal(new[] { "left|1in", "align|center" }, Show("left=1in align=center"));     // as in [[P: left=1in align=center]]
            Assert.Equal(new[] { "header|Page 1, Chapter 2", "bold|" }, Show("header=Page 1, Chapter 2; bold"));   // ';' wins
        }

        [Fact]
        public void Len_reads_units_into_points_and_HasUnit_agrees()
        {
            // With 72 as the second argument the results are points: 2.54 cm and 25.4 mm are each
            // one inch, so 72, and pt values pass through unchanged.
            Assert.Equal(36, GradePlus.Len("0.5", 72), 6);               // a bare number is inches
            Assert.Equal(72, GradePlus.Len("1in", 72), 6);
            Assert.Equal(108, GradePlus.Len(" 1.5\" ", 72), 6);
            Assert.Equal(72, GradePlus.Len("2.54 CM", 72), 6);
            Assert.Equal(72, GradePlus.Len("25.4mm", 72), 6);
            Assert.Equal(12, GradePlus.Len("12pt", 72), 6);
            // A comma decimal, an unknown unit, text after the unit, and an empty or null string
            // all give NaN and count as having no unit.
            foreach (string bad in new[] { "", null, "abc", "2 km", "1in2", "1,5" })
            {
                Assert.True(double.IsNaN(GradePlus.Len(bad, 72)), bad);
                Assert.False(GradePlus.HasUnit(bad), bad);
            }
            Assert.True(GradePlus.HasUnit("16cm") && GradePlus.HasUnit(" 3 mm ") && GradePlus.HasUnit("2\"") && GradePlus.HasUnit("10pt"));
            Assert.False(GradePlus.HasUnit("10 "));
        }

        [Fact]
        public void Bgr_gives_the_colours_that_ColorIs_accepts()
        {
            // The names vary in case and use spaces, hyphens and underscores; each must give a
            // non-negative value that ColorIs accepts for the same name.
            foreach (string name in new[] { "dark_red", "Red", "orange", "yellow", "light green", "green", "light-blue", "blue",
                                            "dark_blue", "purple", "white", "black", "pink", "gray", "grey", "#1E90FF" })
            {
                int bgr = GradePlus.Bgr(name);
                Assert.True(bgr >= 0, name);
                Assert.True(GradeKit.ColorIs(new GradeKit.Clr { Bgr = bgr }, name, true), name);
            }
            Assert.Equal(0x0000FF, GradePlus.Bgr("#FF0000"));            // red sits in the low byte
            Assert.False(GradeKit.ColorIs(new GradeKit.Clr { Bgr = GradePlus.Bgr("blue") }, "dark_blue", true));
            foreach (string unknown in new[] { "accent1", "teal", "#GG0000", "", null }) Assert.Equal(-1, GradePlus.Bgr(unknown));
        }

        /// <summary>
        /// Brightness is typed object, so an unset one is null, and the RGB-only case expects
        /// TintKnown to be false.
        /// </summary>
        public class ColorFormat
        {
            public int RGB { get; set; }
            public int ObjectThemeColor { get; set; }
            public object Brightness { get; set; }
        }

        [Fact]
        public void MsoColor_reads_theme_and_rgb_colour_formats()
        {
            // Theme colour 5 is expected to come back as theme index 4 and, with Brightness 0.4,
            // to match accent1_lighter40.
            var accent = GradePlus.MsoColor(new ColorFormat { ObjectThemeColor = 5, Brightness = 0.4f, RGB = 0x123456 });
            Assert.Equal(4, accent.Theme);
            Assert.True(GradeKit.ColorIs(accent, "accent1_lighter40", true));
            Assert.True(GradeKit.ColorIs(GradePlus.MsoColor(new ColorFormat { ObjectThemeColor = 13, Brightness = 0f }), "text1", true));
            Assert.True(GradeKit.ColorIs(GradePlus.MsoColor(new ColorFormat { ObjectThemeColor = 16, Brightness = 0f }), "background2", true));

            var rgb = GradePlus.MsoColor(new ColorFormat { RGB = GradePlus.Bgr("red") });
            Assert.Equal(-1, rgb.Theme);
            Assert.False(rgb.TintKnown);                                  // no Brightness, no TintAndShade
            Assert.True(GradeKit.ColorIs(rgb, "red", true));
            Assert.False(GradeKit.ColorIs(rgb, "accent2", true));

            var none = GradePlus.MsoColor(null);
            Assert.True(none != null && none.None);
        }

        public class Para { public string Text { get; set; } }
        public class Paras { public Para Item(int i) { return new Para { Text = "para " + i }; } }
        public class Setup { public float TopMargin { get; set; } }
        /// <summary>
        /// Paragraphs is reached through Item(int), which Prop uses for both the Paragraphs(n) and
        /// the Paragraphs[3] forms of a path.
        /// </summary>
        public class Doc
        {
            public Setup PageSetup { get; set; }
            public bool Saved { get; set; }
            public string Name { get; set; }
            public Paras Paragraphs { get; set; }
        }

        [Fact]
        public void Prop_walks_the_path_compares_and_notes_the_value()
        {
            var doc = new Doc { PageSetup = new Setup { TopMargin = 72f }, Saved = true, Name = "Report.docx", Paragraphs = new Paras() };
            var roots = new Dictionary<string, object> { { "doc", doc }, { "app", new Setup { TopMargin = 10f } } };
            var notes = new List<string>();
            // Prop runs with doc as the default root and notes.Add collecting notes; the n
            // argument fills an (n) index in the path.
            System.Func<string, string, int, bool> prop = (path, want, n) => GradePlus.Prop(roots, "doc", path, want, n, false, notes.Add);

            Assert.True(prop("PageSetup.TopMargin", "1in", 1));               // default root, unit value
            Assert.Contains("prop[1]='72'", notes);
            // 2.6 cm is about 73.7 points (2.6 / 2.54 × 72), so it does not match a TopMargin of
            // 72.
            Assert.True(prop("doc.PageSetup.TopMargin", "72", 1) && !prop("PageSetup.TopMargin", "2.6cm", 1));
            Assert.True(prop("APP.topmargin", "10", 1));                      // a named root, any case
            Assert.True(prop("Saved", "yes", 1) && !prop("Saved", "false", 1));
            Assert.True(prop("Name", "report.DOCX", 1));
            // Paragraphs(n) with n = 2 reads Item(2), giving "para 2", which matches "Para 2"
            // ignoring case; [3] fixes the index in the path itself.
            Assert.True(prop("Paragraphs(n).Text", "Para 2", 2) && prop("Paragraphs[3].Text", "para 3", 2));
            // A missing member fails, and its note records an empty value.
            Assert.False(prop("PageSetup.Nope", "", 1));
            Assert.Equal("prop[1]=''", notes.Last());
        }
    }
}
