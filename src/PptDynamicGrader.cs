/*
 * Grades PowerPoint exercise checks against an open presentation using late-bound property reads.
 * Build groups check specs into questions by question number, and GradeAll runs each spec through
 * CheckLogged. CheckLogged makes a fresh Ctx holding the presentation and the slide IDs captured
 * at open, dispatches on check_type in CheckCore, and turns any exception into a failed check with
 * the error in the note. A slide number in a spec is resolved through those captured IDs, so a
 * moved slide is still found, and count checks compare against how many IDs were captured. Lookup
 * tables map spec value names to PowerPoint enum codes, and every finding is appended to the Ctx
 * note that ends up in the log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using static ObdeLor.OfficeTrainer.GradeKit;
using static ObdeLor.OfficeTrainer.GradePlus;

namespace ObdeLor.OfficeTrainer {
	/// <summary>
	/// PowerPoint checks — every ppt_ check_type lands here. Whole-deck checks (slide added,
	/// deleted, duplicated) compare against the slides present the moment the exercise file
	/// opened. Everything runs on that open presentation. Read-only.
	/// </summary>
	internal static class PptDynamicGrader {
		/// <summary>
		/// Written into the banner that the Ctx constructor logs the first time a check runs.
		/// </summary>
		public const string GraderVersion = "PPT-v1.0";

		// ---------------------------------------------------------------- tables

		private static readonly Dictionary<string, int[]> BULLET_CHARS = new Dictionary<string, int[]>(StringComparer.Ordinal) {
			// • 183 · classic filled    • 9679 · black circle    • 61623 / 108 · Wingdings n / l
			{ "filled_round",  new[] { 8226, 9679, 183, 61623, 108 } },
			{ "hollow_round",  new[] { 111, 9675, 61551 } },            // o · white circle · Wingdings N
			{ "filled_square", new[] { 167, 110, 9632, 61607, 61550 } },// ▪ filled square · Wingdings square-bullet
			{ "hollow_square", new[] { 113, 9633, 61553 } },            // q · white square · Wingdings 1
			{ "star",          new[] { 118, 10070, 61558 } },           // v · Wingdings v
			{ "arrow",         new[] { 216, 10146, 61656 } },           // Ø
			{ "check",         new[] { 252, 10003, 10004, 61692 } },    // ü / ✓
		};

		/// <summary>
		/// Maps numbering style names to the integer that NumberIs compares with Bullet.Style.
		/// Several names share a code, so "arabic_period" and "arabic_dot" both ask for 3. A style
		/// name absent from this table makes NumberIs pass on style.
		/// </summary>
		private static readonly Dictionary<string, int> NUM_STYLES = new Dictionary<string, int>(StringComparer.Ordinal) {
			{ "arabic_period",     3 },  { "arabic_dot",        3 },
			{ "arabic_paren",      2 },  { "arabic_paren_right", 2 },
			{ "arabic_paren_both", 12 }, { "arabic_plain",      13 },
			{ "upper_roman",       7 },  { "upper_roman_dot",   7 },
			{ "lower_roman",       6 },  { "lower_roman_dot",   6 },
			{ "upper_alpha",       1 },  { "upper_alpha_dot",   1 },  { "upper_alpha_paren", 11 },
			{ "lower_alpha",       0 },  { "lower_alpha_dot",   0 },  { "lower_alpha_paren", 9 },
			{ "circle_number",     19 }, { "hindi_number",      37 },
		};

		// Squashed CustomLayout names per layout key; a renamed layout falls back to the Layout enum.
		private static readonly Dictionary<string, string[]> LAYOUT_NAMES = new Dictionary<string, string[]>(StringComparer.Ordinal) {
			{ "title_slide",     new[] { "titleslide" } },
			{ "title_content",   new[] { "titleandcontent", "titleandtext" } },
			{ "section_header",  new[] { "sectionheader" } },
			{ "two_content",     new[] { "twocontent", "twocolumntext" } },
			{ "comparison",      new[] { "comparison" } },
			{ "title_only",      new[] { "titleonly" } },
			{ "blank",           new[] { "blank" } },
			{ "content_caption", new[] { "contentwithcaption" } },
			{ "picture_caption", new[] { "picturewithcaption" } },
			{ "vertical_text",   new[] { "titleandverticaltext" } },
			{ "vertical_title",  new[] { "verticaltitleandtext" } },
		};

		/// <summary>
		/// Fallback for LayoutIs when a slide's CustomLayout name is empty or generic. A key may
		/// accept several Layout values, so "two_content" passes on either 29 or 3.
		/// </summary>
		private static readonly Dictionary<string, int[]> LAYOUT_ENUM = new Dictionary<string, int[]>(StringComparer.Ordinal) {
			{ "title_slide",     new[] { 1 } },
			{ "title_content",   new[] { 2, 16 } },    // 16 = ppLayoutText
			{ "section_header",  new[] { 33 } },
			{ "two_content",     new[] { 29, 3 } },    // 29 = ppLayoutTwoColumnText, 3 = ppLayoutTwoObj
			{ "comparison",      new[] { 34 } },
			{ "title_only",      new[] { 11 } },
			{ "blank",           new[] { 12 } },
			{ "content_caption", new[] { 35 } },
			{ "picture_caption", new[] { 36 } },
			{ "vertical_text",   new[] { 25 } },
			{ "vertical_title",  new[] { 27 } },
		};

		// ppEntryEffect* per transition name; a raw number in the value is matched as well.
		private static readonly Dictionary<string, int[]> TRANSITIONS = new Dictionary<string, int[]>(StringComparer.Ordinal) {
			{ "cut",          new[] { 257, 258 } },
			{ "fade",         new[] { 1793, 3849 } },
			{ "push",         new[] { 3852, 3853, 3854, 3855 } },
			{ "wipe",         new[] { 2817, 2818, 2819, 2820 } },
			{ "split",        new[] { 3585, 3586, 3587, 3588 } },
			{ "reveal",       new[] { 3894, 3895, 3896, 3897 } },
			{ "random_bars",  new[] { 2305, 2306 } },
			{ "shape",        new[] { 3845, 3846, 3851, 3073, 3074 } },
			{ "uncover",      new[] { 2049, 2050, 2051, 2052, 2053, 2054, 2055, 2056 } },
			{ "cover",        new[] { 1281, 1282, 1283, 1284, 1285, 1286, 1287, 1288 } },
			{ "flash",        new[] { 3909, 3841, 3842, 3843 } },
			{ "dissolve",     new[] { 1537 } },
			{ "checkerboard", new[] { 1025, 1026 } },
			{ "blinds",       new[] { 769, 770 } },
			{ "clock",        new[] { 3857, 3858, 3859, 3860, 3861, 3862, 3856 } },
			{ "wheel",        new[] { 3857, 3858, 3859, 3860, 3861, 3862 } },
			{ "wedge",        new[] { 3856 } },
			{ "zoom",         new[] { 3345, 3346, 3347, 3348, 3349, 3350 } },
			{ "random",       new[] { 513 } },
			{ "honeycomb",    new[] { 3898 } },
			{ "glitter",      new[] { 3872, 3873, 3874, 3875, 3876, 3877, 3878, 3879 } },
			{ "vortex",       new[] { 3863, 3864, 3865, 3866 } },
			{ "shred",        new[] { 3910, 3911, 3912, 3913 } },
			{ "switch",       new[] { 3901, 3902, 3903, 3904 } },
			{ "flip",         new[] { 3905, 3906, 3907, 3908 } },
			{ "gallery",      new[] { 3880, 3881 } },
			{ "cube",         new[] { 3914, 3915, 3916, 3917 } },
			{ "doors",        new[] { 3884, 3885 } },
			{ "box",          new[] { 3922, 3923, 3924, 3925 } },
			{ "comb",         new[] { 3847, 3848 } },
			{ "ripple",       new[] { 3867, 3868, 3869, 3870, 3871 } },
			{ "ferris_wheel", new[] { 3899, 3900 } },
			{ "conveyor",     new[] { 3882, 3883 } },
			{ "rotate",       new[] { 3918, 3919, 3920, 3921 } },
			{ "window",       new[] { 3886, 3887 } },
			{ "orbit",        new[] { 3926, 3927, 3928, 3929 } },
			{ "fly_through",  new[] { 3890, 3891, 3892, 3893 } },
			{ "pan",          new[] { 3930, 3931, 3932, 3933 } },
			{ "newsflash",    new[] { 3850 } },
			{ "strips",       new[] { 2561, 2562, 2563, 2564, 2565, 2566, 2567, 2568 } },
		};

		// msoAnimEffect* for an animation.
		private static readonly Dictionary<string, int[]> ANIMS = new Dictionary<string, int[]>(StringComparer.Ordinal) {
			{ "appear",         new[] { 1 } },
			{ "disappear",      new[] { 1 } },
			{ "fade",           new[] { 10 } },
			{ "fly",            new[] { 2 } },
			{ "fly_in",         new[] { 2 } },
			{ "fly_out",        new[] { 2 } },
			{ "float",          new[] { 30, 39, 42 } },
			{ "float_in",       new[] { 30, 39, 42 } },
			{ "float_out",      new[] { 30, 39, 42 } },
			{ "split",          new[] { 16 } },
			{ "wipe",           new[] { 22 } },
			{ "shape",          new[] { 6, 4, 8, 13 } },
			{ "wheel",          new[] { 21 } },
			{ "random_bars",    new[] { 14 } },
			{ "grow_turn",      new[] { 31 } },
			{ "grow_and_turn",  new[] { 31 } },
			{ "zoom",           new[] { 23, 48 } },
			{ "swivel",         new[] { 19, 41 } },
			{ "bounce",         new[] { 26 } },
			{ "blinds",         new[] { 3 } },
			{ "box",            new[] { 4 } },
			{ "checkerboard",   new[] { 5 } },
			{ "circle",         new[] { 6 } },
			{ "diamond",        new[] { 8 } },
			{ "dissolve",       new[] { 9 } },
			{ "peek",           new[] { 12 } },
			{ "plus",           new[] { 13 } },
			{ "spiral",         new[] { 15 } },
			{ "stretch",        new[] { 17 } },
			{ "strips",         new[] { 18 } },
			{ "wedge",          new[] { 20 } },
			{ "random",         new[] { 24 } },
			{ "boomerang",      new[] { 25 } },
			{ "credits",        new[] { 28 } },
			{ "ease_in",        new[] { 29 } },
			{ "light_speed",    new[] { 32 } },
			{ "pinwheel",       new[] { 33 } },
			{ "rise_up",        new[] { 34 } },
			{ "swish",          new[] { 35 } },
			{ "thin_line",      new[] { 36 } },
			{ "unfold",         new[] { 37 } },
			{ "whip",           new[] { 38 } },
			{ "ascend",         new[] { 39 } },
			{ "descend",        new[] { 42 } },
			{ "center_revolve", new[] { 40 } },
			{ "sling",          new[] { 43 } },
			{ "spinner",        new[] { 44 } },
			{ "stretchy",       new[] { 45 } },
			{ "zip",            new[] { 46 } },
			{ "arc_up",         new[] { 47 } },
			{ "glide",          new[] { 49 } },
			{ "expand",         new[] { 50 } },
			{ "flip",           new[] { 51 } },
			{ "fold",           new[] { 53 } },
			{ "crawl",          new[] { 7 } },
			{ "pulse",          new[] { 76, 75 } },
			{ "color_pulse",    new[] { 75, 76 } },
			{ "teeter",         new[] { 80 } },
			{ "spin",           new[] { 61 } },
			{ "grow_shrink",    new[] { 59 } },
			{ "desaturate",     new[] { 74 } },
			{ "darken",         new[] { 73 } },
			{ "lighten",        new[] { 78 } },
			{ "transparency",   new[] { 62 } },
			{ "object_color",   new[] { 54 } },
			{ "fill_color",     new[] { 54 } },
			{ "line_color",     new[] { 60 } },
			{ "font_color",     new[] { 56 } },
			{ "complementary_color", new[] { 70, 71 } },
			{ "brush_color",    new[] { 66 } },
			{ "underline",      new[] { 67 } },
			{ "bold_flash",     new[] { 63 } },
			{ "bold_reveal",    new[] { 65 } },
			{ "wave",           new[] { 82 } },
			{ "flicker",        new[] { 76 } },
			{ "shimmer",        new[] { 52 } },
			{ "blast",          new[] { 64 } },
			{ "color_blend",    new[] { 68 } },
			{ "color_wave",     new[] { 69 } },
			{ "contrasting_color", new[] { 72 } },
			{ "grow_with_color", new[] { 77 } },
			{ "vertical_grow",  new[] { 81 } },
			{ "flash_bulb",     new[] { 75 } },
			{ "change_font",    new[] { 55 } },
			{ "font_size",      new[] { 57 } },
			{ "font_style",     new[] { 58 } },
		};

		// msoAutoShapeType* per shape name.
		internal static readonly Dictionary<string, int> SHAPES = new Dictionary<string, int>(StringComparer.Ordinal) {
			{ "rectangle", 1 }, { "parallelogram", 2 }, { "trapezoid", 3 }, { "diamond", 4 },
			{ "rounded_rectangle", 5 }, { "octagon", 6 }, { "triangle", 7 }, { "right_triangle", 8 },
			{ "oval", 9 }, { "circle", 9 }, { "hexagon", 10 }, { "cross", 11 }, { "pentagon", 12 },
			{ "can", 13 }, { "cube", 14 }, { "smiley", 17 }, { "heart", 21 }, { "lightning", 22 },
			{ "sun", 23 }, { "moon", 24 }, { "right_arrow", 33 }, { "left_arrow", 34 },
			{ "up_arrow", 35 }, { "down_arrow", 36 }, { "star5", 92 }, { "star_5_point", 92 },
			{ "cloud", 179 }, { "donut", 18 }, { "no_symbol", 19 }, { "block_arc", 20 },
			{ "folded_corner", 16 },
			{ "frame", 158 },
		};

		// ---------------------------------------------------------------- entry

		public sealed class PptQuestion {
			/// <summary>
			/// Heading built once in Build from "Q", the question number and the text of the first
			/// spec carrying that number.
			/// </summary>
			public string Text;
			/// <summary>
			/// Replaced as a whole on every GradeAll call, with one outcome per spec in spec order.
			/// </summary>
			public List<CheckOutcome> Outcomes;
			/// <summary>
			/// Filled by Build in input order; GradeAll walks it in that order.
			/// </summary>
			public List<QuestionSpec> Specs = new List<QuestionSpec>();

			/// <summary>
			/// Every spec is graded even after one has failed, so Outcomes always holds a note for
			/// each spec. The question passes only when it has at least one spec and all of them
			/// pass.
			/// </summary>
			public bool GradeAll(object pres, List<int> baseIds) {
				List<CheckOutcome> outs = new List<CheckOutcome>();
				bool ok = Specs.Count > 0; // zero specs never "passes" — a bad row has to show
				foreach (QuestionSpec s in Specs) {
					string note;
					bool pass = CheckLogged(pres, baseIds, s, out note);
					outs.Add(new CheckOutcome { Spec = s, Ok = pass, Note = note });
					if (!pass) ok = false;
				}
				Outcomes = outs;
				return ok;
			}
		}

		/// <summary>
		/// Per-check context: CheckLogged builds a new one for each spec, so Note never carries
		/// findings from one check into the next.
		/// </summary>
		internal sealed class Ctx {
			public readonly object Pres;
			public readonly object App;
			public readonly int Ver;
			/// <summary>
			/// Slide count at open, taken from the number of captured IDs rather than from the
			/// deck; slide_count, slide_added, slide_deleted and duplicate compare the current
			/// count with it.
			/// </summary>
			public readonly int Base;
			/// <summary>
			/// SlideIDs in original order, so BaseIds[0] is the ID of slide 1 as it stood at open.
			/// A null list becomes empty, which makes SlideOf fall back to plain position lookup.
			/// </summary>
			public readonly List<int> BaseIds;
			/// <summary>
			/// Static, so the version banner is logged once per process rather than once per check.
			/// </summary>
			private static bool _verLogged;
			public string Note = "";

			public Ctx(object pres, List<int> baseIds) {
				Pres = pres;
				App = G(pres, "Application");
				Ver = GradeKit.Version(App);
				BaseIds = baseIds ?? new List<int>();
				Base = BaseIds.Count;
				if (!_verLogged) {
					_verLogged = true;
					Log("===== PowerPoint version " + Ver + " | grader " + GraderVersion + " =====");
				}
			}

			public void See(string s) {
				// Each finding is appended after a " | " separator. Once Note has reached 4000
				// characters further findings are dropped, which keeps a log line bounded when a
				// check walks many runs or slides.
				if (Note.Length < 4000) Note = Note + "  | " + s;
			}
		}

		/// <summary>
		/// One place a phrase was found: the shape, its text range and the current slide index; for
		/// a word match also the 1-based Start and Len of the match inside the shape's text.
		/// </summary>
		internal sealed class Hit {
			public object Shape;
			public object Tr;
			public int SlideNo;
			public string Text;
			public int Start = 1;
			/// <summary>
			/// -1 marks a hit covering the whole text range, as placeholder and empty-phrase hits
			/// do; Tr2 then returns the full TextFrame2 range instead of a sub-range.
			/// </summary>
			public int Len = -1;

			/// <summary>The same selection on TextFrame2, for properties only that model knows.</summary>
			public object Tr2() {
				object tr2 = P(Shape, "TextFrame2", "TextRange");
				if (tr2 == null) return null;
				if (Len < 0) return tr2;
				// Selects the same characters again by Start and Len, because Tr belongs to the
				// TextFrame model and cannot be reused here.
				return C(tr2, "Characters", Start, Len);
			}
		}

		/// <summary>
		/// Groups specs into questions by q_no, keeping the order in which each number first
		/// appears; specs inside a question keep their input order. A null list gives an empty
		/// result and null entries are skipped.
		/// </summary>
		public static List<PptQuestion> Build(List<QuestionSpec> specs) {
			List<PptQuestion> list = new List<PptQuestion>();
			Dictionary<int, PptQuestion> map = new Dictionary<int, PptQuestion>();
			if (specs == null) return list;
			foreach (QuestionSpec s in specs) {
				if (s == null) continue;
				PptQuestion q;
				if (!map.TryGetValue(s.q_no, out q)) {
					// Only the first spec seen for a number supplies the heading text; later specs
					// with that number add checks but never change it.
					q = new PptQuestion { Text = "Q" + s.q_no + ". " + s.text };
					map[s.q_no] = q;
					list.Add(q);
				}
				q.Specs.Add(s);
			}
			return list;
		}

		public static bool IsPpt(string checkType) {
			// A null check_type is treated as empty and so is not a PowerPoint check; the prefix
			// test ignores case and surrounding spaces.
			return (checkType ?? "").Trim().StartsWith("ppt_", StringComparison.OrdinalIgnoreCase);
		}

		private static bool CheckLogged(object pres, List<int> baseIds, QuestionSpec s, out string note) {
			Ctx x = new Ctx(pres, baseIds);
			bool ok;
			// An exception thrown anywhere inside a check becomes a fail with its type and message
			// in the note, so one broken check cannot stop the rest of a question from being
			// graded.
			try { ok = CheckCore(x, s); }
			catch (Exception ex) { ok = false; x.See("ERROR " + ex.GetType().Name + ": " + ex.Message); }
			string line = "Q" + s.q_no + " [" + s.check_type + "] slide=" + s.para_no +
				" phrase='" + s.phrase + "' want='" + s.value1 + "'  => " + (ok ? "PASS" : "FAIL") + x.Note;
			// Passing checks go to Log; failing ones go to LogAlways with a "PPT " prefix.
			if (ok) Log(line); else LogAlways("PPT " + line);
			note = x.Note;
			return ok;
		}

		// ---------------------------------------------------------------- access

		internal static int SlideCount(object pres) { return Int(P(pres, "Slides", "Count"), 0); }

		/// <summary>
		/// Positional lookup by current index; a number outside 1..count returns null before the
		/// Slides collection is indexed.
		/// </summary>
		internal static object Slide(object pres, int i) {
			int n = SlideCount(pres);
			if (i < 1 || i > n) return null;
			return I(G(pres, "Slides"), i);
		}

		/// <summary>
		/// Finds a slide by SlideID through FindBySlideID, then, if that gives nothing, scans every
		/// slide comparing SlideID. Null means the slide is no longer in the deck.
		/// </summary>
		private static object ById(Ctx x, int id) {
			object col = G(x.Pres, "Slides");
			object s = C(col, "FindBySlideID", id);
			if (s != null) return s;
			int n = SlideCount(x.Pres);
			for (int i = 1; i <= n; i++) {
				object cur = Slide(x.Pres, i);
				if (Int(G(cur, "SlideID"), -1) == id) return cur;
			}
			return null;
		}

		/// <summary>Slide j of the task as it stood at open — resolved by identity, never by number.</summary>
		internal static object SlideOf(Ctx x, int no) {
			// Numbers inside the captured range resolve by identity. With IDs [256, 257, 258] and
			// the original second slide dragged to the end, SlideOf(x, 2) returns that slide, now
			// at index 3, and records the move in the note. Numbers past the captured range, such
			// as a slide the student added, fall back to current position.
			if (no >= 1 && no <= x.BaseIds.Count) {
				object s = ById(x, x.BaseIds[no - 1]);
				if (s != null) {
					int now = Int(G(s, "SlideIndex"), no);
					if (now != no) x.See("shuru ki slide " + no + " ab " + now + " par hai");
					return s;
				}
				// A deleted original slide gives null rather than whichever slide now sits at that
				// number, so a check on it fails instead of grading a different slide.
				x.See("shuru ki slide " + no + " delete ho chuki");
				return null;
			}
			return Slide(x.Pres, no);
		}

		/// <summary>
		/// The slides a check walks. A numbered slide is the one that stood there at open; slide 0
		/// means the whole deck — only the original slides when onlyOriginal is set and they
		/// can still be found, otherwise every slide in position order.
		/// </summary>
		private static List<object> Slides(Ctx x, int no, bool allIfZero = true, bool onlyOriginal = false) {
			List<object> list = new List<object>();
			int now = SlideCount(x.Pres);
			if (no >= 1) {
				object s = SlideOf(x, no);
				if (s != null) list.Add(s);
				else if (no > now) x.See("slide " + no + " hai hi nahi (kul " + now + ")");
				return list;
			}
			// With allIfZero false a deck-wide spec (slide 0) yields an empty list, so checks that
			// need one concrete slide fail on it.
			if (!allIfZero) return list;
			if (onlyOriginal && x.BaseIds.Count > 0) {
				foreach (int id in x.BaseIds) { object s = ById(x, id); if (s != null) list.Add(s); }
				// When none of the original slides can be found, the whole current deck is used
				// instead.
				if (list.Count > 0) return list;
			}
			for (int i = 1; i <= now; i++) list.Add(Slide(x.Pres, i));
			return list;
		}

		/// <summary>
		/// Flattens a slide's shapes: each top-level shape, and after any group its members, with
		/// both the group and its members listed. Only one level of grouping is expanded, and at
		/// most 300 shapes and 100 members per group are read.
		/// </summary>
		internal static List<object> ShapesOf(object slide) {
			List<object> list = new List<object>();
			object col = G(slide, "Shapes");
			int n = Int(G(col, "Count"), 0);
			for (int i = 1; i <= n && i <= 300; i++) {
				object sh = I(col, i);
				if (sh == null) continue;
				list.Add(sh);
				if (Int(G(sh, "Type"), 0) == 6) { // msoGroup — its items are listed too
					object g = G(sh, "GroupItems");
					int gn = Int(G(g, "Count"), 0);
					for (int k = 1; k <= gn && k <= 100; k++) { object it = I(g, k); if (it != null) list.Add(it); }
				}
			}
			return list;
		}

		/// <summary>
		/// Returns the placeholder type for placeholders and 0 for every other shape, so callers
		/// can compare PhType directly without checking Type first.
		/// </summary>
		internal static int PhType(object sh) {
			if (Int(G(sh, "Type"), 0) != 14) return 0; // msoPlaceholder
			return Int(P(sh, "PlaceholderFormat", "Type"), 0);
		}

		/// <summary>
		/// A shape needs both a text frame and text in it; shapes without a frame answer false
		/// before TextFrame is read.
		/// </summary>
		internal static bool HasText(object sh) {
			if (!Tri(G(sh, "HasTextFrame"))) return false;
			return Tri(P(sh, "TextFrame", "HasText"));
		}

		internal static string ShapeText(object sh) {
			if (!Tri(G(sh, "HasTextFrame"))) return "";
			return Str(P(sh, "TextFrame", "TextRange", "Text"));
		}

		/// <summary>
		/// Joins the text of every shape and then every table cell on the slide, each followed by a
		/// newline; tables are read up to 30 rows by 20 columns. Group members appear twice,
		/// through the group and on their own, since ShapesOf lists both.
		/// </summary>
		internal static string SlideText(object slide) {
			StringBuilder sb = new StringBuilder();
			foreach (object sh in ShapesOf(slide)) {
				string t = ShapeText(sh);
				if (t != "") sb.Append(t).Append('\n');
				if (Tri(G(sh, "HasTable"))) {
					object tbl = G(sh, "Table");
					int rows = Int(P(tbl, "Rows", "Count"), 0);
					int cols = Int(P(tbl, "Columns", "Count"), 0);
					for (int r = 1; r <= rows && r <= 30; r++)
						for (int c = 1; c <= cols && c <= 20; c++)
							sb.Append(Str(P(C(tbl, "Cell", r, c), "Shape", "TextFrame", "TextRange", "Text"))).Append('\n');
				}
			}
			return sb.ToString();
		}

		internal static string TitleOf(object slide) {
			foreach (object sh in ShapesOf(slide)) {
				int t = PhType(sh);
				// Placeholder types 1, 3 and 5 are the same set that "@title" selects in TargetsIn
				// and AnimTargets. The first in shape order wins, and a slide without one gives
				// "".
				if (t == 1 || t == 3 || t == 5) return ShapeText(sh).Trim();
			}
			return "";
		}

		// ---------------------------------------------------------------- text matching

		/// <summary>Collapses whitespace, case and the PPT paragraph marks — one place every compare goes through.</summary>
		internal static string Norm(string s) {
			// Lowercases with ToLowerInvariant and turns each run of CR, LF, vertical tab (char
			// 11), tab, space or non-breaking space (char 160) into one space, with none kept at
			// either end. Example: "  Annual\r\n  REPORT " becomes "annual report".
			StringBuilder sb = new StringBuilder();
			bool sp = false;
			string t = s ?? "";
			for (int i = 0; i < t.Length; i++) {
				char c = t[i];
				bool ws = c == '\r' || c == '\n' || c == 11 || c == '\t' || c == ' ' || c == 160;
				// The sb.Length test stops a leading space being written before the first visible
				// character.
				if (ws) { if (!sp && sb.Length > 0) sb.Append(' '); sp = true; continue; }
				sp = false;
				sb.Append(char.ToLowerInvariant(c));
			}
			return sb.ToString().Trim();
		}

		internal static bool Contains(string hay, string needle) {
			string n = Norm(needle);
			// An empty or whitespace-only needle always matches. Matching is an ordinal substring
			// test on normalized text, not whole-word, so "cat" is found in "Concatenate".
			return n == "" || Norm(hay).IndexOf(n, StringComparison.Ordinal) >= 0;
		}

		/// <summary>
		/// Every place the spec's phrase lives. "" means every text shape, "@title", "@subtitle"
		/// and "@body" a kind of placeholder; anything else is a whole-word find. An empty answer
		/// comes back as an empty list, never as a null shape the caller hopes is there.
		/// </summary>
		internal static List<Hit> Targets(Ctx x, int slideNo, string phrase) {
			List<Hit> ts = TargetsIn(x, Slides(x, slideNo), phrase);
			// A phrase not found on its slide is looked for on every slide, since the student
			// may have moved the content. Deck-wide checks (slideNo 0) search everything anyway.
			if (ts.Count == 0 && slideNo >= 1 && !string.IsNullOrEmpty((phrase ?? "").Trim()) &&
				!(phrase ?? "").Trim().StartsWith("@")) {
				ts = TargetsIn(x, Slides(x, 0), phrase);
				// The note names the first slide on which the phrase turned up.
				if (ts.Count > 0) x.See("phrase slide " + slideNo + " me nahi, slide " + ts[0].SlideNo + " me mila");
			}
			return ts;
		}

		private static List<Hit> TargetsIn(Ctx x, List<object> slides, string phrase) {
			List<Hit> outl = new List<Hit>();
			// The lowercased key is used only to recognise the "@" selectors; pr keeps its case
			// for the find, which ignores case anyway.
			string pr = (phrase ?? "").Trim();
			string key = pr.ToLowerInvariant();
			foreach (object sl in slides) {
				// SlideNo records the slide's current index, not the number it had at open.
				int slNo = Int(G(sl, "SlideIndex"), 0);
				foreach (object sh in ShapesOf(sl)) {
					// Shapes without text never produce a hit, even when a placeholder selector
					// would otherwise pick them.
					if (!HasText(sh)) continue;
					int t = PhType(sh);
					object tr = P(sh, "TextFrame", "TextRange");
					string txt = Str(G(tr, "Text"));
					if (key == "@title") {
						if (t != 1 && t != 3 && t != 5) continue;
						outl.Add(new Hit { Shape = sh, Tr = tr, SlideNo = slNo, Text = txt });
					} else if (key == "@subtitle") {
						if (t == 4) outl.Add(new Hit { Shape = sh, Tr = tr, SlideNo = slNo, Text = txt });
					} else if (key == "@body") {
						if (t != 2 && t != 6 && t != 7) continue;
						outl.Add(new Hit { Shape = sh, Tr = tr, SlideNo = slNo, Text = txt });
					} else if (pr == "") {
						outl.Add(new Hit { Shape = sh, Tr = tr, SlideNo = slNo, Text = txt });
					} else {
						int at = 0;
						while (at < txt.Length) {
							// This find ignores case but, unlike Contains, does not normalize
							// whitespace: a phrase written with one space does not match text that
							// has a line break between the same words.
							int f = txt.IndexOf(pr, at, StringComparison.OrdinalIgnoreCase);
							if (f < 0) break;
							if (WholeWord(txt, f, pr.Length)) {
								// Characters takes a 1-based start, hence f + 1; a sub-range that
								// comes back null is skipped.
								object sub = C(tr, "Characters", f + 1, pr.Length);
								if (sub != null) outl.Add(new Hit { Shape = sh, Tr = sub, Start = f + 1, Len = pr.Length,
									SlideNo = slNo, Text = txt.Substring(f, pr.Length) });
							}
							// Jumps past the whole occurrence, so overlapping matches are not
							// reported: "aa" in "aaa" gives one hit, at index 0.
							at = f + Math.Max(1, pr.Length);
						}
					}
				}
			}
			return outl;
		}

		/// <summary>
		/// Each side counts as a boundary when either character across it is not a letter or digit.
		/// So "art" inside "smart" fails at the start, where m and a are both letters, while a
		/// phrase that begins or ends with punctuation, such as "(draft", needs no boundary on that
		/// side.
		/// </summary>
		private static bool WholeWord(string t, int idx, int len) {
			bool startOk = idx == 0 || !char.IsLetterOrDigit(t[idx - 1]) || !char.IsLetterOrDigit(t[idx]);
			int end = idx + len;
			bool endOk = end >= t.Length || !char.IsLetterOrDigit(t[end]) || !char.IsLetterOrDigit(t[end - 1]);
			return startOk && endOk;
		}

		// ---------------------------------------------------------------- ranges

		/// <summary>
		/// The Runs of a selection. PPT gives a TextRange no indexer, so Runs(i) is the way —
		/// a character range still reads as runs, each carrying the same formatting. Blank runs
		/// (a trailing CR) drop out so they can't fail an all() for nobody.
		/// </summary>
		internal static List<object> Runs(object tr) {
			List<object> list = new List<object>();
			if (tr == null) return list;
			int n = Int(G(C(tr, "Runs"), "Count"), 0);
			// Runs(i, 1) returns run i as its own range; at most 400 runs are read.
			for (int i = 1; i <= n && i <= 400; i++) {
				object r = C(tr, "Runs", i, 1);
				if (r != null && Str(G(r, "Text")).Trim().Length > 0) list.Add(r);
			}
			// If no run qualified but the range shows visible text, the range itself becomes the
			// single item, so a selection with no readable runs is still checked.
			if (list.Count == 0 && Str(G(tr, "Text")).Trim().Length > 0) list.Add(tr);
			return list;
		}

		/// <summary>
		/// Paragraph counterpart of Runs, capped at 200 paragraphs; blank paragraphs drop out so a
		/// trailing empty line cannot fail an alignment or bullet check.
		/// </summary>
		internal static List<object> Paras(object tr) {
			List<object> list = new List<object>();
			if (tr == null) return list;
			int n = Int(G(C(tr, "Paragraphs"), "Count"), 0);
			for (int i = 1; i <= n && i <= 200; i++) {
				object p = C(tr, "Paragraphs", i, 1);
				if (p != null && Str(G(p, "Text")).Trim().Length > 0) list.Add(p);
			}
			if (list.Count == 0 && Str(G(tr, "Text")).Trim().Length > 0) list.Add(tr);
			return list;
		}

		/// <summary>
		/// Passes only when every non-blank run of every hit satisfies ok, stopping at the first
		/// failure; no hits at all is a fail. The note shows the first eight runs plus the failing
		/// one, with ": " after the label when read already contains "=" and "=" otherwise.
		/// </summary>
		private static bool AllRuns(Ctx x, List<Hit> hits, string label, Func<object, string> read, Func<object, bool> ok) {
			if (hits.Count == 0) { x.See("text nahi mila"); return false; }
			int shown = 0;
			foreach (Hit h in hits) {
				foreach (object r in Runs(h.Tr)) {
					bool good = ok(r);
					if (shown < 8 || !good) { x.See("s" + h.SlideNo + " '" + Clip(Str(G(r, "Text"))) + "' " + label + (read(r).Contains("=") ? ": " : "=") + read(r)); shown++; }
					if (!good) return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Same rules as AllRuns but per paragraph, for properties that belong to a paragraph such
		/// as alignment, spacing, bullets and indent level.
		/// </summary>
		private static bool AllParas(Ctx x, List<Hit> hits, string label, Func<object, string> read, Func<object, bool> ok) {
			if (hits.Count == 0) { x.See("text nahi mila"); return false; }
			int shown = 0;
			foreach (Hit h in hits) {
				foreach (object p in Paras(h.Tr)) {
					bool good = ok(p);
					if (shown < 8 || !good) { x.See("s" + h.SlideNo + " '" + Clip(Str(G(p, "Text"))) + "' " + label + (read(p).Contains("=") ? ": " : "=") + read(p)); shown++; }
					if (!good) return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Shortens text for notes: paragraph and line breaks become spaces, and anything over 30
		/// characters is cut to 30 plus an ellipsis.
		/// </summary>
		private static string Clip(string s) {
			s = (s ?? "").Replace("\r", " ").Replace("\u000B", " ").Trim();
			return s.Length <= 30 ? s : s.Substring(0, 30) + "…";
		}

		// ---------------------------------------------------------------- dispatch

		private static bool CheckCore(Ctx x, QuestionSpec s) {
			// Spec fields used by the cases: check_type lowercased, value1 trimmed as v and in Key
			// form as vk, phrase trimmed as ph, and para_no as the slide number, where 0 means the
			// whole deck.
			string ct = (s.check_type ?? "").Trim().ToLowerInvariant();
			string v = (s.value1 ?? "").Trim();
			string vk = Key(v);
			string ph = (s.phrase ?? "").Trim();
			int sn = s.para_no;

			switch (ct) {
				// ---- text -------------------------------------------------
				case "ppt_bold":
					// Each style check requires the flag on every run of every target, so a phrase
					// that is only partly bold fails.
					return AllRuns(x, Targets(x, sn, ph), "bold", r => Str(P(r, "Font", "Bold")), r => Tri(P(r, "Font", "Bold")));
				case "ppt_italic":
					return AllRuns(x, Targets(x, sn, ph), "italic", r => Str(P(r, "Font", "Italic")), r => Tri(P(r, "Font", "Italic")));
				case "ppt_underline":
					return AllRuns(x, Targets(x, sn, ph), "underline", r => Str(P(r, "Font", "Underline")), r => Tri(P(r, "Font", "Underline")));
				case "ppt_shadow":
					return AllRuns(x, Targets(x, sn, ph), "shadow", r => Str(P(r, "Font", "Shadow")), r => Tri(P(r, "Font", "Shadow")));
				case "ppt_strike": {
					// Strike is read through TextFrame2: 2 is wanted for "double" and 1 for any
					// other value, including "".
					return StrikeIs(x, Targets(x, sn, ph), vk == "double" ? 2 : 1);
				}
				case "ppt_subscript":
					// An offset below -0.01 counts as subscript; the superscript case mirrors it
					// with a value above 0.01.
					return AllRuns(x, Targets(x, sn, ph), "baseline", r => Str(P(r, "Font", "BaselineOffset")), r => N(P(r, "Font", "BaselineOffset"), 0) < -0.01);
				case "ppt_superscript":
					return AllRuns(x, Targets(x, sn, ph), "baseline", r => Str(P(r, "Font", "BaselineOffset")), r => N(P(r, "Font", "BaselineOffset"), 0) > 0.01);
				case "ppt_font_size": {
					// NaN as the fallback means an unparseable value fails with a note before any
					// text is read.
					double want = ParseD(v, double.NaN);
					if (double.IsNaN(want)) { x.See("value number nahi"); return false; }
					// The tolerance handed to Near is 0.26 points.
					return AllRuns(x, Targets(x, sn, ph), "size", r => Str(P(r, "Font", "Size")), r => Near(N(P(r, "Font", "Size"), double.NaN), want, 0.26));
				}
				case "ppt_font_name":
					return FontNameIs(x, Targets(x, sn, ph), v);
				case "ppt_font_color":
					// The note shows the color read; ColorIs decides the match with false as its
					// third argument here, unlike the background and shape fill checks, which pass
					// true.
					return AllRuns(x, Targets(x, sn, ph), "color", r => MsoColor(P(r, "Font", "Color")).ToString(), r => ColorIs(MsoColor(P(r, "Font", "Color")), v, false));
				case "ppt_case":
					return CaseIs(x, Targets(x, sn, ph), vk);
				case "ppt_char_spacing":
					return SpacingIs(x, Targets(x, sn, ph), vk, v);
				case "ppt_title_text":
					// One passing slide is enough. An empty value asks for any non-empty title;
					// otherwise normalized equality, or containment when the wanted text
					// normalizes to six or more characters. So "Sales" must equal the whole title,
					// while "Quarterly" may be part of "Quarterly Results".
					foreach (object sl in Slides(x, sn)) {
						string t = TitleOf(sl);
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " title='" + Clip(t) + "'");
						if (v == "" ? t != "" : Norm(t) == Norm(v) || Norm(v).Length >= 6 && Contains(t, v)) return true;
					}
					return false;
				case "ppt_text_contains":
					// Searches shape and table-cell text of each walked slide; an empty value
					// passes on the first slide there is.
					foreach (object sl in Slides(x, sn)) {
						string t = SlideText(sl);
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " text='" + Clip(t) + "'");
						if (Contains(t, v)) return true;
					}
					return false;
				case "ppt_replace": {
					// The old word is required; without it the check cannot tell what had to be
					// replaced.
					if (ph == "") { x.See("phrase (purana shabd) khali"); return false; }
					bool gone = true, found = false;
					foreach (object sl in Slides(x, sn)) {
						string t = SlideText(sl);
						// The old word must be gone, as a whole word, from every walked slide,
						// while the new text only needs to appear on one; an empty value checks
						// removal alone.
						if (WholeIn(t, ph)) gone = false;
						if (v != "" && Contains(t, v)) found = true;
					}
					x.See("purana_bacha=" + !gone + " naya_mila=" + found);
					return gone && (v == "" || found);
				}

				// ---- paragraph --------------------------------------------
				case "ppt_align": {
					// Any unrecognised value, including "" and "left", asks for alignment 1.
					int want = vk == "center" || vk == "centre" ? 2 : vk == "right" ? 3
						: vk == "justify" || vk == "justified" ? 4 : vk == "distribute" || vk == "distributed" ? 5 : 1;
					return AllParas(x, Targets(x, sn, ph), "align", p => Str(P(p, "ParagraphFormat", "Alignment")), p => Int(P(p, "ParagraphFormat", "Alignment"), -9) == want);
				}
				case "ppt_line_spacing": {
					double want = ParseD(v, double.NaN);
					if (double.IsNaN(want)) { x.See("value number nahi"); return false; }
					// Only spacing set in lines can pass, with a tolerance of 0.011; spacing set
					// in points fails even when it looks the same.
					return AllParas(x, Targets(x, sn, ph), "spacing", p => Str(P(p, "ParagraphFormat", "SpaceWithin")) + (Tri(P(p, "ParagraphFormat", "LineRuleWithin")) ? " lines" : " pt"), p => Tri(P(p, "ParagraphFormat", "LineRuleWithin")) && Near(N(P(p, "ParagraphFormat", "SpaceWithin"), double.NaN), want, 0.011));
				}
				case "ppt_space_before":
				case "ppt_space_after": {
					string prop = ct == "ppt_space_before" ? "SpaceBefore" : "SpaceAfter";
					string rule = ct == "ppt_space_before" ? "LineRuleBefore" : "LineRuleAfter";
					// "12pt" and "12" read alike once "pt" is stripped; the spacing must be set in
					// points, with the line rule off, and the tolerance is 0.6.
					double want = ParseD(v.Replace("pt", ""), double.NaN);
					if (double.IsNaN(want)) { x.See("value number nahi"); return false; }
					return AllParas(x, Targets(x, sn, ph), prop, p => Str(P(p, "ParagraphFormat", prop)) + (Tri(P(p, "ParagraphFormat", rule)) ? " lines" : " pt"), p => !Tri(P(p, "ParagraphFormat", rule)) && Near(N(P(p, "ParagraphFormat", prop), double.NaN), want, 0.6));
				}
				case "ppt_text_direction": {
					int want = vk == "up" || vk == "rotate_270" || vk == "270" ? 2
						: vk == "down" || vk == "rotate_90" || vk == "90" ? 3 : vk == "stacked" ? 5 : 1;
					// ShapeProp reads each shape once, so several hits in one text box count as
					// one. "stacked" accepts orientation 5 or 6; any unrecognised value asks for
					// 1.
					return ShapeProp(x, Targets(x, sn, ph), "orientation", h => Int(P(h.Shape, "TextFrame", "Orientation"), 1),
						got => want == 5 ? got == 5 || got == 6 : got == want);
				}
				case "ppt_vertical_align": {
					// "bottom" accepts anchor 4 or 5, "middle" or "center" only 3, and every other
					// value 1 or 2.
					int want = vk == "middle" || vk == "center" ? 3 : vk == "bottom" ? 4 : 1;
					return ShapeProp(x, Targets(x, sn, ph), "anchor", h => Int(P(h.Shape, "TextFrame", "VerticalAnchor"), 1),
						got => want == 3 ? got == 3 : want == 4 ? got == 4 || got == 5 : got == 1 || got == 2);
				}

				// ---- bullets ----------------------------------------------
				case "ppt_bullets":
					return BulletIs(x, Targets(x, sn, ph), vk);
				case "ppt_numbering":
					return NumberIs(x, Targets(x, sn, ph), vk);
				case "ppt_indent_level": {
					// A non-numeric value falls to the 2 handed to Int; every paragraph of the
					// targets must sit at that level.
					int want = Int(v, 2);
					return AllParas(x, Targets(x, sn, ph), "level", p => Str(G(p, "IndentLevel")), p => Int(G(p, "IndentLevel"), 0) == want);
				}

				// ---- slide setup ------------------------------------------
				case "ppt_layout":
					return LayoutIs(x, sn, vk);
				case "ppt_background":
					return BackgroundIs(x, sn, vk, v);
				case "ppt_theme":
					return ThemeIs(x, sn, v);
				case "ppt_slide_size":
					return SizeIs(x, vk, v);
				case "ppt_orientation": {
					// An unreadable width or height leaves NaN, which makes both comparisons
					// false. The 1-point margin means a square slide passes neither, and any value
					// other than "portrait" asks for landscape.
					double w = N(P(x.Pres, "PageSetup", "SlideWidth"), double.NaN);
					double h = N(P(x.Pres, "PageSetup", "SlideHeight"), double.NaN);
					x.See("w=" + w + " h=" + h);
					if (vk == "portrait") return h > w + 1;
					return w > h + 1;
				}
				case "ppt_hidden": {
					// With allIfZero false only a numbered slide can be checked, and only the
					// first slide of the list is read.
					List<object> ss = Slides(x, sn, false);
					if (ss.Count == 0) return false;
					object hid = P(ss[0], "SlideShowTransition", "Hidden");
					x.See("hidden=" + Str(hid));
					return Tri(hid);
				}
				case "ppt_section": {
					object secs = G(x.Pres, "SectionProperties");
					// An empty value passes when any section exists; otherwise names are compared
					// after Norm, and a deck without sections fails either way.
					int n = Int(G(secs, "Count"), 0);
					List<string> names = new List<string>();
					for (int i = 1; i <= n; i++) names.Add(Str(C(secs, "Name", i)));
					x.See("sections=[" + string.Join(", ", names.ToArray()) + "]");
					if (n == 0) return false;
					if (v == "") return true;
					foreach (string nm in names) if (Norm(nm) == Norm(v)) return true;
					return false;
				}

				// ---- slide counts -----------------------------------------
				case "ppt_slide_count": {
					int now = SlideCount(x.Pres);
					x.See("slides=" + now);
					// "+2" is relative: with 5 slides at open the deck must now hold 7. A bare
					// number is absolute, and the -1 fallback for an unparseable value never
					// equals a count.
					if (v.StartsWith("+")) return now == x.Base + Int(v.Substring(1), 1);
					return now == Int(v, -1);
				}
				case "ppt_slide_added": {
					int now = SlideCount(x.Pres);
					x.See("slides=" + now + " pehle=" + x.Base);
					// The count must have grown. With no value, a slide number only needs to be
					// within the current count.
					if (now <= x.Base) return false;
					if (v == "") return sn < 1 || sn <= now;
					if (sn >= 1) {
						// Read by current position, since an added slide has no captured ID to
						// resolve.
						object added = Slide(x.Pres, sn);
						string t = added == null ? "" : SlideText(added);
						x.See("s" + sn + " text='" + Clip(t) + "'");
						return Contains(t, v);
					}
					// Deck-wide: any slide containing the value passes.
					for (int i = 1; i <= now; i++)
						if (Contains(SlideText(Slide(x.Pres, i)), v)) { x.See("s" + i + " me mila"); return true; }
					return false;
				}
				case "ppt_slide_deleted": {
					int now = SlideCount(x.Pres);
					x.See("slides=" + now + " pehle=" + x.Base);
					// Without a value the count must have dropped. With one, any remaining slide
					// whose title equals it fails; otherwise the check passes even when the count
					// is unchanged.
					if (now >= x.Base && v == "") return false;
					for (int i = 1; i <= now; i++)
						if (v != "" && Norm(TitleOf(Slide(x.Pres, i))) == Norm(v)) { x.See("s" + i + " abhi bhi hai"); return false; }
					return now < x.Base || v != "";
				}
				case "ppt_slide_moved": {
					// Reads the slide at its current position, not through the captured IDs, and
					// passes when its title equals the value after Norm, meaning the expected
					// slide now sits at that position.
					object now = Slide(x.Pres, sn);
					string was = now == null ? "" : TitleOf(now);
					x.See("s" + sn + " title='" + Clip(was) + "'");
					return now != null && Norm(was) == Norm(v);
				}
				case "ppt_duplicate": {
					// v is the title of the slide that was duplicated
					int n = SlideCount(x.Pres); int hits = 0;
					// Counts current slides whose normalized title equals the value; at least two
					// copies and a deck larger than at open are both needed, so retitling another
					// slide without adding one does not pass.
					for (int i = 1; i <= n; i++) if (Norm(TitleOf(Slide(x.Pres, i))) == Norm(v)) hits++;
					x.See("is title ki slides=" + hits + " kul=" + n);
					return hits >= 2 && n > x.Base;
				}

				// ---- show -------------------------------------------------
				case "ppt_show_type": {
					int got = Int(P(x.Pres, "SlideShowSettings", "ShowType"), 1);
					x.See("showType=" + got);
					// Any other value, including "", asks for show type 1.
					int want = vk == "kiosk" ? 3 : vk == "window" || vk == "browsed_individual" ? 2 : 1;
					return got == want;
				}
				case "ppt_show_loop": {
					// Only the loop flag is read; the value is ignored.
					object got = P(x.Pres, "SlideShowSettings", "LoopUntilStopped");
					x.See("loop=" + Str(got));
					return Tri(got);
				}
				case "ppt_show_range": {
					object ss = G(x.Pres, "SlideShowSettings");
					int rt = Int(G(ss, "RangeType"), 1);
					int a = Int(G(ss, "StartingSlide"), 0), b = Int(G(ss, "EndingSlide"), 0);
					x.See("range type=" + rt + " " + a + "-" + b);
					string[] parts = v.Split('-');
					// A value such as "2-5" passes only with RangeType 2 starting at 2 and ending
					// at 5; any value not of the form "a-b" fails.
					return rt == 2 && parts.Length == 2 && a == Int(parts[0], -1) && b == Int(parts[1], -1);
				}
				case "ppt_custom_show": {
					object cs = P(x.Pres, "SlideShowSettings", "NamedSlideShows");
					int n = Int(G(cs, "Count"), 0);
					x.See("customShows=" + n);
					for (int i = 1; i <= n; i++) {
						string nm = Str(G(I(cs, i), "Name"));
						x.See("show='" + nm + "'");
						// An empty value passes on the first named show there is; a deck without
						// named shows fails.
						if (v == "" || Norm(nm) == Norm(v)) return true;
					}
					return false;
				}

				// ---- headers ----------------------------------------------
				case "ppt_footer":
					// Each header and footer test runs through HfIs over the original slides and
					// must hold on every one; the title-slide exemption applies only to deck-wide
					// specs.
					return HfIs(x, sn, "footer", sl => {
						object f = P(sl, "HeadersFooters", "Footer");
						string t = Str(G(f, "Text"));
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " footer vis=" + Str(G(f, "Visible")) + " text='" + Clip(t) + "'");
						// The footer must be visible and hold non-blank text; a value, when given,
						// must also appear in it.
						return Tri(G(f, "Visible")) && t.Trim() != "" && (v == "" || Contains(t, v));
					});
				case "ppt_date_time":
					return HfIs(x, sn, "date", sl => {
						object d = P(sl, "HeadersFooters", "DateAndTime");
						bool vis = Tri(G(d, "Visible")), au = Tri(G(d, "UseFormat"));
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " date vis=" + vis + " auto=" + au);
						if (!vis) return false;
						// UseFormat true is what this check treats as an updating date; "fixed"
						// requires it false, and any other value only checks visibility.
						if (vk == "auto" || vk == "update_automatically") return au;
						if (vk == "fixed") return !au;
						return true; // "" — must be showing a date
					});
				case "ppt_slide_number":
					return HfIs(x, sn, "slidenumber", sl => {
						object sn2 = P(sl, "HeadersFooters", "SlideNumber");
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " slideNo vis=" + Str(G(sn2, "Visible")));
						return Tri(G(sn2, "Visible"));
					});

				// ---- transitions ------------------------------------------
				case "ppt_transition":
					return TransitionIs(x, sn, vk, v);
				case "ppt_transition_duration": {
					double want = ParseD(v.Replace("sec", "").Replace("s", ""), double.NaN);
					return EachSlide(x, sn, sl => {
						object tr = G(sl, "SlideShowTransition");
						double d = N(G(tr, "Duration"), double.NaN);
						if (double.IsNaN(d)) {   // 2007 has no Duration; speed names stand in
							int sp = Int(G(tr, "Speed"), 0);
							// Speed 1, 2 and 3 are read as 1.0, 0.75 and 0.5 seconds; any other
							// speed leaves NaN.
							d = sp == 1 ? 1.0 : sp == 2 ? 0.75 : sp == 3 ? 0.5 : double.NaN;
						}
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " duration=" + d + " effect=" + Str(G(tr, "EntryEffect")));
						// A slide with no entry effect (0) fails whatever its duration; the
						// tolerance handed to Near is 0.051 seconds.
						return Int(G(tr, "EntryEffect"), 0) != 0 && Near(d, want, 0.051);
					});
				}
				case "ppt_transition_sound":
					return EachSlide(x, sn, sl => {
						object snd = P(sl, "SlideShowTransition", "SoundEffect");
						int t = Int(G(snd, "Type"), 0);
						string nm = Str(G(snd, "Name"));
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " sound type=" + t + " name='" + nm + "'");
						if (t != 2) return false;                 // ppSoundFile — "None"/"Stop Previous" are not a sound
						// "" or "any" accepts any sound file; otherwise the Squash form of the
						// name must contain the Squash form of the value.
						return vk == "" || vk == "any" || Squash(nm).Contains(Squash(v));
					});
				case "ppt_advance":
					return AdvanceIs(x, sn, vk, v);

				// ---- animation --------------------------------------------
				case "ppt_animation":
					return AnimationIs(x, sn, ph, v);
				case "ppt_animation_timing":
					return AnimTimingIs(x, sn, ph, v);

				// ---- objects ----------------------------------------------
				case "ppt_shape":
					// Passes on the first shape, on any walked slide, that ShapeKindIs accepts.
					return AnyShape(x, sn, "shape", sh => ShapeKindIs(sh, vk));
				case "ppt_shape_format":
					return ShapeFormatIs(x, sn, ph, v);
				case "ppt_picture":
					return AnyShape(x, sn, "picture", sh => IsPicture(sh));
				case "ppt_table":
					return AnyShape(x, sn, "table", sh => {
						if (!Tri(G(sh, "HasTable"))) return false;
						int rows = Int(P(sh, "Table", "Rows", "Count"), 0);
						int cols = Int(P(sh, "Table", "Columns", "Count"), 0);
						x.See("table " + rows + "x" + cols);
						if (vk == "" || vk == "any") return true;
						// "3x4" means 3 rows by 4 columns; vk is split here, so the size is read
						// from the Key form of the value.
						string[] rc = vk.Split('x');
						return rc.Length == 2 && rows == Int(rc[0], -1) && cols == Int(rc[1], -1);
					});
				case "ppt_chart":
					return AnyShape(x, sn, "chart", sh => Tri(G(sh, "HasChart")));
				case "ppt_smartart":
					return AnyShape(x, sn, "smartart", sh => Tri(G(sh, "HasSmartArt")) || Int(G(sh, "Type"), 0) == 24 || Int(G(sh, "Type"), 0) == 21);
				case "ppt_textbox":
					// Only shapes of Type 17 with non-blank text count, and a value, when given,
					// must appear in that text.
					return AnyShape(x, sn, "textbox", sh => Int(G(sh, "Type"), 0) == 17 && ShapeText(sh).Trim() != "" && (v == "" || Contains(ShapeText(sh), v)));
				case "ppt_wordart":
					return AnyShape(x, sn, "wordart", sh => {
						int t = Int(G(sh, "Type"), 0);
						string text = t == 15 ? Str(P(sh, "TextEffect", "Text")) : ShapeText(sh);
						bool nofill = Int(P(sh, "Fill", "Visible"), -1) == 0;
						bool noline = Int(P(sh, "Line", "Visible"), -1) == 0;
						// A 2007 box is an OLE WordArt object (type 15); a 2010+ one is a text
						// box whose Fill/Line have been switched off (type 1/17). Both carry the phrase.
						return (t == 15 || ((t == 1 || t == 17) && text.Trim() != "" && nofill && noline)) && Contains(text, v);
					});
				case "ppt_hyperlink":
					return HyperlinkIs(x, sn, ph, v);
				case "ppt_notes":
					foreach (object sl in Slides(x, sn)) {
						string n = NotesText(sl);
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " notes='" + Clip(n) + "'");
						// Notes come from the body placeholder of the notes page; non-blank notes
						// on any walked slide pass, and must contain the value when one is given.
						if (n.Trim() != "" && (v == "" || Contains(n, v))) return true;
					}
					return false;
				case "ppt_comment":
					foreach (object sl in Slides(x, sn)) {
						object cs = G(sl, "Comments");
						int n = Int(G(cs, "Count"), 0);
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " comments=" + n);
						// With an empty value any comment on any walked slide passes; otherwise a
						// comment's text must contain the value.
						for (int i = 1; i <= n; i++)
							if (v == "" || Contains(Str(G(I(cs, i), "Text")), v)) return true;
					}
					return false;
				case "ppt_columns": {
					// Every target shape must report the wanted column count, 2 when the value is
					// not a number; a slide without text shapes yields no targets and fails.
					int want = Int(v, 2);
					List<Hit> ts = Targets(x, sn, ph);
					if (ts.Count == 0) { x.See("text nahi mila"); return false; }
					foreach (Hit h in ts) {
						// the column count is read from TextFrame2
						int got = Int(P(h.Shape, "TextFrame2", "Column", "Number"), 1);
						x.See("s" + h.SlideNo + " columns=" + got);
						if (got != want) return false;
					}
					return true;
				}

				// ---- header / footer page ---------------------------------
				case "ppt_handout_header":
					return HandoutIs(x, v);

				// ---- generic property -------------------------------------
				case "ppt_prop": {
					Dictionary<string, object> objs = new Dictionary<string, object> {
						{ "doc", x.Pres }, { "app", x.App }, { "window", G(x.App, "ActiveWindow") } };
					// The "sheet" root is the spec's slide resolved by identity, slide 1 for a
					// deck-wide spec, and left out when that slide has been deleted.
					object sheet = SlideOf(x, sn >= 1 ? sn : 1);
					if (sheet != null) objs["sheet"] = sheet;
					string path = ph;
					// the shared property reader names the current page "Sheet"
					if (path.StartsWith("Slide.", StringComparison.OrdinalIgnoreCase)) path = "Sheet." + path.Substring(6);
					return GradePlus.Prop(objs, "doc", path, v, sn, true, x.See);
				}
			}

			// An unknown check type fails rather than passing silently, and the note names it.
			x.See("check_type '" + ct + "' PowerPoint grader ko nahi pata");
			return false;
		}

		/// <summary>Whole-word, case-insensitive search.</summary>
		private static bool WholeIn(string text, string word) {
			// Unlike the scan in TargetsIn, this steps one character past each rejected find, so
			// "cat" in "concat cat" is found at its second occurrence.
			int at = 0;
			while (at < text.Length) {
				int f = text.IndexOf(word, at, StringComparison.OrdinalIgnoreCase);
				if (f < 0) return false;
				if (WholeWord(text, f, word.Length)) return true;
				at = f + 1;
			}
			return false;
		}

		private static bool EachSlide(Ctx x, int sn, Func<object, bool> ok) {
			// Walks the original slides when deck-wide; every slide must pass, and an empty list
			// fails.
			List<object> ss = Slides(x, sn, true, true);
			if (ss.Count == 0) return false;
			foreach (object sl in ss) if (!ok(sl)) return false;
			return true;
		}

		// ---------------------------------------------------------------- shape-level checks

		private static bool ShapeProp(Ctx x, List<Hit> hits, string label, Func<Hit, int> read, Func<int, bool> ok) {
			// No hits fails with a note. Hits that carry the same Shape object are read once, so a
			// shape is judged once however many times the phrase occurs in it.
			if (hits.Count == 0) { x.See("text nahi mila"); return false; }
			HashSet<object> seen = new HashSet<object>();
			foreach (Hit h in hits) {
				if (!seen.Add(h.Shape)) continue;
				int got = read(h);
				x.See("s" + h.SlideNo + " " + label + "=" + got);
				if (!ok(got)) return false;
			}
			return true;
		}

		private static bool StrikeIs(Ctx x, List<Hit> hits, int want) {
			if (hits.Count == 0) { x.See("text nahi mila"); return false; }
			foreach (Hit h in hits) {
				object tr = h.Tr2();
				// Without a TextFrame2 range the strike state cannot be read, so the check fails
				// with a note.
				if (tr == null) { x.See("TextFrame2 nahi (PowerPoint 2007?)"); return false; }
				foreach (object r in Runs(tr)) {
					int got = Int(P(r, "Font", "Strike"), 0);
					x.See("s" + h.SlideNo + " '" + Clip(Str(G(r, "Text"))) + "' strike=" + got);
					if (got != want) return false;
				}
			}
			return true;
		}

		private static bool FontNameIs(Ctx x, List<Hit> hits, string want) {
			string w = want.Trim();
			// A font name passes on a case-insensitive exact match or when both sides give the
			// same Squash result.
			return AllRuns(x, hits, "font", r => Str(P(r, "Font", "Name")), r => {
				string f = Str(P(r, "Font", "Name")).Trim();
				if (string.Equals(f, w, StringComparison.OrdinalIgnoreCase)) return true;
				if (Squash(f) == Squash(w)) return true;
				return false;
			});
		}

		private static bool CaseIs(Ctx x, List<Hit> hits, string vk) {
			if (hits.Count == 0) { x.See("text nahi mila"); return false; }
			foreach (Hit h in hits) {
				string t = Str(G(h.Tr, "Text"));
				x.See("s" + h.SlideNo + " text='" + Clip(t) + "'");
				bool any = false;
				// Targets with no letters, only digits or symbols, are skipped; if every target is
				// skipped the check passes.
				foreach (char c in t) if (char.IsLetter(c)) { any = true; break; }
				if (!any) continue;                // nothing to change case of
				bool ok;
				switch (vk) {
					case "upper": case "uppercase": ok = t == t.ToUpperInvariant(); break;
					case "lower": case "lowercase": ok = t == t.ToLowerInvariant(); break;
					case "title": case "capitalize": case "capitalize_each_word": ok = IsTitleCase(t); break;
					case "toggle": ok = IsToggleCase(t); break;
					case "sentence": ok = IsSentenceCase(t); break;
					default: ok = false; break;   // "" — never a pass just for being there
				}
				if (!ok) return false;
			}
			return true;
		}

		/// <summary>
		/// Splits words on spaces, breaks, hyphens, opening parentheses and double quotes. Each
		/// word's first letter must be uppercase and no later letter uppercase: "Well-Known Facts"
		/// passes, while "McDonald" and "the End" fail.
		/// </summary>
		private static bool IsTitleCase(string t) {
			foreach (string w in t.Split(new[] { ' ', '\r', '\u000B', '\n', '\t', '-', '(', '"' }, StringSplitOptions.RemoveEmptyEntries)) {
				int i = 0;
				while (i < w.Length && !char.IsLetter(w[i])) i++;
				if (i >= w.Length) continue;
				if (!char.IsUpper(w[i])) return false;
				for (int k = i + 1; k < w.Length; k++)
					if (char.IsLetter(w[k]) && char.IsUpper(w[k])) return false;   // edited by hand
			}
			return true;
		}

		/// <summary>
		/// Every word's first letter must be lowercase and the text must not be all lowercase:
		/// "hELLO wORLD" passes, "hello world" fails on the final test.
		/// </summary>
		private static bool IsToggleCase(string t) {
			foreach (string w in t.Split(new[] { ' ', '\r', '\u000B', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries)) {
				int i = 0;
				while (i < w.Length && !char.IsLetter(w[i])) i++;
				if (i < w.Length && !char.IsLower(w[i])) return false;
			}
			return t != t.ToLowerInvariant();
		}

		private static bool IsSentenceCase(string t) {
			bool newSentence = true;
			foreach (char c in t) {
				if (char.IsLetter(c)) {
					if (newSentence && !char.IsUpper(c)) return false;
					if (!newSentence && char.IsUpper(c)) return false;
					newSentence = false;
				} else if (c == '.' || c == '!' || c == '?' || c == '\r' || c == 11) newSentence = true;
			}
			return true;
		}

		private static bool SpacingIs(Ctx x, List<Hit> hits, string vk, string v) {
			if (hits.Count == 0) { x.See("text nahi mila"); return false; }
			foreach (Hit h in hits) {
				object tr = h.Tr2();
				if (tr == null) { x.See("TextFrame2 nahi"); return false; }
				foreach (object r in Runs(tr)) {
					double sp = N(P(r, "Font", "Spacing"), 0);
					x.See("s" + h.SlideNo + " spacing=" + sp);
					bool ok;
					switch (vk) {
						// very_tight −3 · tight −1.5 · normal 0 · loose 3 · very_loose 6
						case "very_tight": ok = Near(sp, -3, 0.3); break;
						case "tight":      ok = Near(sp, -1.5, 0.3); break;
						case "loose":      ok = Near(sp, 3, 0.3); break;
						case "very_loose": ok = Near(sp, 6, 0.3); break;
						// "expanded" and "condensed" accept any spacing beyond ±0.05 in their
						// direction.
						case "expanded":   ok = sp > 0.05; break;
						case "condensed":  ok = sp < -0.05; break;
						default: {
							// A numeric value, with or without "pt", is matched with a tolerance
							// of 0.11.
							double want = ParseD(v.Replace("pt", ""), double.NaN);
							ok = !double.IsNaN(want) && Near(sp, want, 0.11);
							break;
						}
					}
					if (!ok) return false;
				}
			}
			return true;
		}

		// ---------------------------------------------------------------- bullets / numbering

		private static bool BulletIs(Ctx x, List<Hit> hits, string vk) {
			// Aliases: "square" = filled_square · "diamond" shares star's glyphs · "checkmark" = check
			if (vk == "square") vk = "filled_square";
			if (vk == "diamond") vk = "star";
			if (vk == "checkmark") vk = "check";
			// The note shows visibility, type and character together, so AllParas writes ": "
			// after the label.
			return AllParas(x, hits, "bullet", p => "vis=" + Str(P(p, "ParagraphFormat", "Bullet", "Visible")) +
				" type=" + Str(P(p, "ParagraphFormat", "Bullet", "Type")) + " char=" + Str(P(p, "ParagraphFormat", "Bullet", "Character")), p => {
				object bl = P(p, "ParagraphFormat", "Bullet");
				bool vis = Tri(G(bl, "Visible"));
				int type = Int(G(bl, "Type"), 0);
				// "none", "no" or "off" pass when the bullet is hidden or has type 0.
				if (vk == "none" || vk == "no" || vk == "off") return !vis || type == 0;
				if (!vis) return false;
				// "" or "any" accept a character bullet (1) or a picture bullet (3); a numbered
				// list fails.
				if (vk == "" || vk == "any") return type == 1 || type == 3;
				if (vk == "picture") return type == 3;   // ppBulletPicture
				int[] set;
				// A name not in BULLET_CHARS accepts any character bullet (type 1) without looking
				// at the glyph.
				if (!BULLET_CHARS.TryGetValue(vk, out set)) return type == 1;
				if (type != 1) return false;            // ppBulletUnnumbered
				int ch = Int(G(bl, "Character"), -1);
				// Wingdings private-use glyphs come back as F0xx in some builds and raw 0xxx in others
				int raw = ch >= 0xF000 && ch <= 0xF0FF ? ch - 0xF000 : ch;
				foreach (int want in set) if (want == ch || want == raw) return true;
				return false;
			});
		}

		private static bool NumberIs(Ctx x, List<Hit> hits, string vk) {
			// Every paragraph needs a visible numbered bullet (type 2). The value takes the form
			// "style@start": "upper_roman@3" asks for style 7 starting at 3, "@6" checks only the
			// start, and a style alone ignores where numbering starts.
			return AllParas(x, hits, "number", p => "type=" + Str(P(p, "ParagraphFormat", "Bullet", "Type")) +
				" style=" + Str(P(p, "ParagraphFormat", "Bullet", "Style")) + " start=" + Str(P(p, "ParagraphFormat", "Bullet", "StartValue")), p => {
				object bl = P(p, "ParagraphFormat", "Bullet");
				if (!Tri(G(bl, "Visible")) || Int(G(bl, "Type"), 0) != 2) return false;   // ppBulletNumbered
				if (vk == "" || vk == "any") return true;
				string style = vk;
				int start = -1;
				int at = style.IndexOf("@", StringComparison.Ordinal);
				if (at >= 0) { start = Int(style.Substring(at + 1), -1); style = style.Substring(0, at); }
				// Only a start above 0 is checked; a StartValue that cannot be read counts as 1.
				if (start > 0 && Int(G(bl, "StartValue"), 1) != start) return false;
				if (style == "") return true;   // "@6" alone — only where it starts counting
				int want;
				if (!NUM_STYLES.TryGetValue(style, out want)) return true;   // unrecognised — don't punish the grader's gap
				return Int(G(bl, "Style"), -9) == want;
			});
		}

		// ---------------------------------------------------------------- layout / background / theme

		internal static string LayoutDisplay(string vk) {
			switch (LayoutKey(Key(vk))) {
				case "title_slide": return "Title Slide";
				case "title_content": return "Title and Content";
				case "section_header": return "Section Header";
				case "two_content": return "Two Content";
				case "comparison": return "Comparison";
				case "title_only": return "Title Only";
				case "blank": return "Blank";
				case "content_caption": return "Content with Caption";
				case "picture_caption": return "Picture with Caption";
				case "vertical_text": return "Title and Vertical Text";
				case "vertical_title": return "Vertical Title and Text";
				default: return vk;
			}
		}

		/// <summary>Short aliases for the layout keys — "title" means title_slide.</summary>
		internal static string LayoutKey(string vk) {
			switch (vk) {
				case "title": return "title_slide";
				case "content": case "title_and_content": return "title_content";
				case "section": return "section_header";
				case "two": case "two_column": return "two_content";
				default: return vk;
			}
		}

		/// <summary>
		/// Only the first slide of the list decides, since every path inside the loop returns; a
		/// deck-wide spec gives an empty list and fails. The layout name is tried first and the
		/// Layout enum second.
		/// </summary>
		private static bool LayoutIs(Ctx x, int sn, string vk) {
			string key = LayoutKey(vk);
			foreach (object sl in Slides(x, sn, false)) {
				string nm = Str(P(sl, "CustomLayout", "Name"));
				int lay = Int(G(sl, "Layout"), 0);
				// The note carries the spec's slide number, not the slide's current index.
				x.See("s" + sn + " layout='" + nm + "' enum=" + lay);
				string[] names;
				if (LAYOUT_NAMES.TryGetValue(key, out names)) {
					string sq = Squash(nm);
					foreach (string w in names) if (sq == w) return true;
					// A recognisable name of a different layout fails at once; only an empty or
					// generic "customlayout" name falls through to the Layout enum.
					if (sq != "" && sq != "customlayout") return false;    // unless renamed past recognition…
				} else if (Squash(nm) == Squash(key)) return true;
				int[] ints;
				if (LAYOUT_ENUM.TryGetValue(key, out ints))
					foreach (int w in ints) if (lay == w) return true;
				return false;
			}
			return false;
		}

		private static bool BackgroundIs(Ctx x, int sn, string vk, string v) {
			// A whole-deck check walks the slides that were there at open.
			List<object> ss = Slides(x, sn, true, true);
			if (ss.Count == 0) return false;
			foreach (object sl in ss) {
				// A slide that still follows its master takes the master's fill.
				object fill = P(sl, "Background", "Fill");
				bool follow = Tri(G(sl, "FollowMasterBackground"));
				// If the master's fill cannot be read, the slide's own fill is kept.
				if (follow) { object m = P(sl, "Master", "Background", "Fill"); if (m != null) fill = m; }
				int type = Int(G(fill, "Type"), 0);
				Clr c = MsoColor(G(fill, "ForeColor"));
				x.See("s" + Int(G(sl, "SlideIndex"), 0) + " follow=" + follow + " fillType=" + type + " color=" + (c == null ? null : c.ToString()));
				bool ok;
				switch (vk) {
					case "gradient": ok = type == 3; break;
					case "picture": ok = type == 6; break;
					case "texture": ok = type == 4; break;
					case "pattern": ok = type == 2; break;
					// "" or "any" need a fill type other than 0 and, for type 1, a color that is
					// not near white (every channel 248 or more, when Bgr is non-negative) and not
					// theme color 1 at a tint under 0.02.
					case "": case "any": ok = type != 0
						&& (type != 1 || c.Bgr < 0 || c.R < 248 || c.Gc < 248 || c.B < 248)
						&& (type != 1 || !(c.Theme == 1 && Math.Abs(c.Tint) < 0.02)); break;
						// a solid white fill or theme background 1 at tint 0 is the untouched default
					default: ok = type == 1 && ColorIs(c, v, true); break;
				}
				if (!ok) return false;
			}
			return true;
		}

		private static bool SizeIs(Ctx x, string vk, string v) {
			object ps = G(x.Pres, "PageSetup");
			double w = N(G(ps, "SlideWidth"), double.NaN);
			double h = N(G(ps, "SlideHeight"), double.NaN);
			int size = Int(G(ps, "SlideSize"), 0);
			x.See("w=" + w + " h=" + h + " size=" + size);
			// An unreadable size or a zero height fails.
			if (double.IsNaN(w) || double.IsNaN(h) || h <= 0) return false;
			double hi = Math.Max(w, h), lo = Math.Min(w, h);   // portrait and landscape compare alike
			double ratio = hi / lo;
			switch (vk) {
				// Ratios are compared within 0.02: 960×540 gives 1.778 and passes widescreen,
				// 720×540 gives 1.333 and passes standard, in either orientation.
				case "standard": case "4:3": case "4_3": return Math.Abs(ratio - 4.0 / 3.0) < 0.02;
				case "widescreen": case "16:9": case "16_9": return Math.Abs(ratio - 16.0 / 9.0) < 0.02;
				case "16:10": case "16_10": return Math.Abs(ratio - 16.0 / 10.0) < 0.02;
				// A4 wants the long side within 3 points of 780 and the short side within 3 of
				// 540.
				case "a4": return Near(hi, 780, 3) && Near(lo, 540, 3);
				case "letter": return Near(hi, 720, 3) && Near(lo, 540, 3) && size != 1;   // ppSlideSizeOnScreen is also 10×7.5"
				default: {
					// "10in x 7.5in"
					string[] bits = v.ToLowerInvariant().Split(new[] { 'x', '×' });
					if (bits.Length != 2) return false;
					double a = Len(bits[0].Trim(), 72), b = Len(bits[1].Trim(), 72);
					// "10 x 16cm" — the first number takes the second one's unit
					if (!HasUnit(bits[0]) && HasUnit(bits[1])) {
						// For "10 x 16cm", stripping digits and dots from "16cm" leaves "cm", so
						// the first side is read as "10cm".
						string u = bits[1].Trim().TrimStart("0123456789.".ToCharArray());
						a = Len(bits[0].Trim() + u, 72);
					}
					return Near(w, a, 2) && Near(h, b, 2);
				}
			}
		}

		private static bool ThemeIs(Ctx x, int sn, string v) {
			List<string> names = new List<string>();
			if (sn >= 1) {
				object sl = SlideOf(x, sn);
				names.Add(Str(P(sl, "Design", "Name")));
			} else {
				object designs = G(x.Pres, "Designs");
				int n = Int(G(designs, "Count"), 0);
				for (int i = 1; i <= n; i++) names.Add(Str(G(I(designs, i), "Name")));
				List<string> per = new List<string>();
				// Deck-wide, the design of each original slide is collected, so only designs
				// actually applied are judged.
				foreach (object sl in Slides(x, 0, true, true)) per.Add(Str(P(sl, "Design", "Name")));
				x.See("slideDesigns=[" + string.Join(", ", per.ToArray()) + "]");
				names = per;   // the designs the slides actually use — installed-but-unused doesn't count
			}
			x.See("designs=[" + string.Join(", ", names.ToArray()) + "]");
			if (names.Count == 0) return false;
			foreach (string nm in names) {
				string sq = Squash(nm);
				// A slide whose design name squashes to empty fails.
				if (sq == "") return false;
				bool ok;
				// "" or "any" require every design to be something other than the default Office
				// theme names.
				if (v == "" || Key(v) == "any") ok = sq != "officetheme" && sq != "office" && !sq.EndsWith("officetheme");
				else {
					ok = false;   // any of the |-separated names
					// With a value such as "Ion|Facet", a design passes when its squashed name
					// contains any alternative; every collected design must pass.
					foreach (string want in v.Split('|')) {
						string wsq = Squash(want);
						if (wsq != "" && sq.Contains(wsq)) { ok = true; break; }
					}
				}
				if (!ok) return false;
			}
			return true;
		}

		// ---------------------------------------------------------------- transitions / animations

		internal static bool EffectMatches(Dictionary<string, int[]> map, string v, int got) {
			string key = Key(v);
			if (key == "" || key == "any") return got != 0;
			foreach (string alt in v.Split('|')) {
				string k = Key(alt);
				int code;
				if (int.TryParse(k, NumberStyles.Integer, CultureInfo.InvariantCulture, out code)) {
					if (code == got) return true;          // raw EffectType enum
					continue;
				}
				int[] want;
				if (map.TryGetValue(k, out want))
					foreach (int w in want) if (w == got) return true;
			}
			return false;
		}

		private static bool TransitionIs(Ctx x, int sn, string vk, string v) {
			return EachSlide(x, sn, sl => {
				// A slide without a transition reads 0 and fails unless the value names 0 as a raw
				// code.
				int eff = Int(P(sl, "SlideShowTransition", "EntryEffect"), 0);
				x.See("s" + Int(G(sl, "SlideIndex"), 0) + " transition=" + eff);
				return EffectMatches(TRANSITIONS, v, eff);
			});
		}

		private static bool AdvanceIs(Ctx x, int sn, string vk, string v) {
			return EachSlide(x, sn, sl => {
				object tr = G(sl, "SlideShowTransition");
				bool onClick = Tri(G(tr, "AdvanceOnClick"));
				bool onTime = Tri(G(tr, "AdvanceOnTime"));
				double after = N(G(tr, "AdvanceTime"), 0);
				x.See("s" + Int(G(sl, "SlideIndex"), 0) + " onClick=" + onClick + " onTime=" + onTime + " after=" + after);
				// "no_click" checks only that clicking is off, and "click" also needs timed
				// advance off. Any other value is read as seconds once "after", ":", "sec" and "s"
				// are removed, so "after 5s" wants timed advance with a tolerance of 0.051; a
				// value with no number only needs timed advance on.
				if (vk == "no_click") return !onClick;
				if (vk == "click") return onClick && !onTime;
				double want = ParseD(v.ToLowerInvariant().Replace("after", "").Replace(":", "").Replace("sec", "").Replace("s", "").Trim(), double.NaN);
				if (double.IsNaN(want)) return onTime;
				return onTime && Near(after, want, 0.051);
			});
		}

		/// <summary>Shapes on the slide that the phrase names — placeholder code or a word to find.</summary>
		private static List<object> AnimTargets(Ctx x, object slide, string ph) {
			// Takes the placeholder selectors of TargetsIn plus object kinds written with or
			// without "@". Any other phrase picks text shapes whose text contains it, as a
			// substring after Norm; whole shapes are returned, not character ranges.
			List<object> outl = new List<object>();
			string key = ph.Trim().ToLowerInvariant();
			foreach (object sh in ShapesOf(slide)) {
				int t = PhType(sh);
				int kind = Int(G(sh, "Type"), 0);
				bool ok;
				switch (key) {
					case "": ok = true; break;
					case "@title": ok = t == 1 || t == 3 || t == 5; break;
					case "@subtitle": ok = t == 4; break;
					case "@body": ok = t == 2 || t == 6 || t == 7; break;
					case "@picture": case "picture": ok = IsPicture(sh); break;
					// Type 1 or 9, the same test ShapeKindIs uses for "any", without its connector
					// case.
					case "@shape": case "shape": ok = kind == 1 || kind == 9; break;
					case "@textbox": case "textbox": ok = kind == 17; break;
					case "@table": case "table": ok = Tri(G(sh, "HasTable")); break;
					case "@chart": case "chart": ok = Tri(G(sh, "HasChart")); break;
					case "@smartart": case "smartart": ok = Tri(G(sh, "HasSmartArt")) || kind == 24; break;
					default: ok = HasText(sh) && Contains(ShapeText(sh), ph); break;
				}
				if (ok) outl.Add(sh);
			}
			return outl;
		}

		private static bool SameShape(object a, object b) {
			if (a == null || b == null) return false;
			// Ids are compared first; the fallbacks -1 and -2 keep two unreadable Ids from
			// matching. Otherwise equal non-empty names count as the same shape.
			int ai = Int(G(a, "Id"), -1), bi = Int(G(b, "Id"), -2);
			if (ai >= 0 && ai == bi) return true;
			string an = Str(G(a, "Name")), bn = Str(G(b, "Name"));
			return an != "" && an == bn;
		}

		/// <summary>
		/// "entrance:", "emphasis:", "exit:" or "path:" in front of the effect name narrows the
		/// family. Exit comes from the effect itself, motion paths are 86–149 and emphasis
		/// effects sit in 52–82; entrance is what is none of those.
		/// </summary>
		private static bool AnimationIs(Ctx x, int sn, string ph, string v) {
			// "exit:fly_out" narrows to exit effects named fly_out; a value without a colon
			// accepts any family. The check passes as soon as one main-sequence effect on a target
			// shape fits both family and name.
			string fam = "any", wantName = v;
			int at = v.IndexOf(':');
			if (at > 0) { fam = Key(v.Substring(0, at)); wantName = v.Substring(at + 1).Trim(); }
			bool any = false;
			foreach (object sl in Slides(x, sn)) {
				List<object> targets = AnimTargets(x, sl, ph);
				object seq = P(sl, "TimeLine", "MainSequence");
				int n = Int(G(seq, "Count"), 0);
				x.See("s" + Int(G(sl, "SlideIndex"), 0) + " effects=" + n + " targets=" + targets.Count);
				for (int i = 1; i <= n && i <= 100; i++) {
					object effect = I(seq, i);
					object shape = G(effect, "Shape");
					int type = Int(G(effect, "EffectType"), -1);
					bool exit = Tri(G(effect, "Exit"));
					x.See("effect " + i + " type=" + type + " exit=" + exit + " shape='" + Str(G(shape, "Name")) + "'");
					bool onIt = false;
					foreach (object t in targets) if (SameShape(t, shape)) { onIt = true; break; }
					if (!onIt) continue;
					bool motion = type >= 86 && type <= 149;
					bool emphasis = !motion && type >= 52 && type <= 82 && type != 53 && type != 83 && type != 84 && type != 85;
					switch (fam) {
						case "entrance":
							// Entrance means not exit, not emphasis and not a motion path.
							if (exit || emphasis || motion) continue;
							break;
						case "exit":      if (!exit) continue; break;
						case "emphasis":  if (!emphasis) continue; break;
						case "path": case "motion_path": if (!motion) continue; break;
					}
					// An empty name, or "any", accepts any effect of the chosen family.
					if (Key(wantName) == "" || Key(wantName) == "any") { any = true; break; }
					// Names resolve through ANIMS, where "appear" and "disappear" share code 1, so
					// only an "exit:" prefix tells them apart.
					if (EffectMatches(ANIMS, wantName, type)) { any = true; break; }
				}
				if (any) break;   // on the first slide that holds one
			}
			return any;
		}

		private static bool AnimTimingIs(Ctx x, int sn, string ph, string v) {
			// GradePlus.Spec turns the value into items; one effect on a target shape must satisfy
			// every item, and an empty spec never passes. The case labels map on_click,
			// with_previous and after_previous to triggers 1, 2 and 3; duration and delay use a
			// tolerance of 0.051, and an unknown item fails that effect.
			List<GradePlus.Item> want = GradePlus.Spec(v);
			foreach (object sl in Slides(x, sn)) {
				List<object> targets = AnimTargets(x, sl, ph);
				object seq = P(sl, "TimeLine", "MainSequence");
				for (int i = 1, n = Int(G(seq, "Count"), 0); i <= n && i <= 100; i++) {
					object effect = I(seq, i);
					object shape = G(effect, "Shape");
					bool onIt = false;
					foreach (object t in targets) if (SameShape(t, shape)) { onIt = true; break; }
					if (!onIt) continue;
					object tm = G(effect, "Timing");
					// 1 is the default handed to Int when the trigger cannot be read.
					int trigger = Int(G(tm, "TriggerType"), 1);      // ppAnimateByClick
					double dur = N(G(tm, "Duration"), double.NaN);
					double delay = N(G(tm, "TriggerDelayTime"), 0);
					x.See("effect " + i + " trigger=" + trigger + " duration=" + dur + " delay=" + delay);
					bool ok = true;
					foreach (GradePlus.Item it in want) switch (it.Base) {
						case "on_click": case "click": ok &= trigger == 1; break;
						case "with_previous": case "with": ok &= trigger == 2; break;
						case "after": case "after_previous": ok &= trigger == 3; break;
						case "duration": ok &= Near(dur, ParseD(it.Val, double.NaN), 0.051); break;
						case "delay":    ok &= Near(delay, ParseD(it.Val, double.NaN), 0.051); break;
						default: ok = false; break;
					}
					if (ok && want.Count > 0) return true;
				}
			}
			return false;
		}

		// ---------------------------------------------------------------- objects

		internal static bool IsPicture(object sh) {
			int t = Int(G(sh, "Type"), 0);
			if (t == 13 || t == 11) return true;            // msoPicture / msoLinkedPicture
			if (t == 14) {
				object pf = P(sh, "PlaceholderFormat", "ContainedType");
				int c = Int(pf, 0);
				if (c == 13 || c == 11) return true;
				// A picture dropped into a placeholder can report an empty ContainedType;
				// a text-less placeholder with a PictureFormat that is not a title counts.
				if (IsNull(pf) && !HasText(sh) && G(sh, "PictureFormat") != null && Int(P(sh, "PlaceholderFormat", "Type"), 0) != 1) return true;   // 1 = ppPlaceholderTitle
			}
			return false;
		}

		private static bool ShapeKindIs(object sh, string vk) {
			int t = Int(G(sh, "Type"), 0);
			int auto = Int(G(sh, "AutoShapeType"), 0);
			bool line = Tri(G(sh, "Connector"));
			// A named shape needs Type 1 with the AutoShapeType listed for that name in SHAPES; a
			// name not in SHAPES fails. "line" accepts Type 9 or a connector.
			if (vk == "" || vk == "any") return (t == 1 || t == 9) || line;   // autoshape, freeform or any line — "a shape there" is what's asked
			if (vk == "line") return t == 9 || line;
			int want;
			return SHAPES.TryGetValue(vk, out want) && t == 1 && auto == want;
		}

		private static bool AnyShape(Ctx x, int sn, string label, Func<object, bool> ok) {
			foreach (object sl in Slides(x, sn)) {
				// The note lists up to 12 shapes per slide, marking the match with ✓, and the
				// first accepted shape ends the search.
				int dumped = 0;
				foreach (object sh in ShapesOf(sl)) {
					bool good = ok(sh);
					if (dumped++ < 12)
						x.See("s" + Int(G(sl, "SlideIndex"), 0) + " type=" + Int(G(sh, "Type"), 0) +
							" auto=" + Int(G(sh, "AutoShapeType"), 0) + " ph=" + PhType(sh) +
							(HasText(sh) ? " text='" + Clip(ShapeText(sh)) + "'" : "") + (good ? " ✓" : ""));
					if (good) return true;
				}
			}
			x.See(label + " nahi mila");
			return false;
		}

		private static bool ShapeFormatIs(Ctx x, int sn, string ph, string v) {
			List<GradePlus.Item> items = GradePlus.Spec(v);
			// An empty value fails with a note instead of passing on any shape.
			if (items.Count == 0) { x.See("value khali"); return false; }
			foreach (object sl in Slides(x, sn))
				foreach (object sh in AnimTargets(x, sl, ph)) {
					if (PhType(sh) >= 13 && PhType(sh) <= 16) continue;   // slide number / header / footer / date placeholders
					bool all = true;
					StringBuilder log = new StringBuilder();
					foreach (GradePlus.Item it in items) {
						switch (it.Base) {
							case "fill": {
								object f = G(sh, "Fill");
								bool vis = Tri(G(f, "Visible"));
								Clr c = MsoColor(G(f, "ForeColor"));
								log.Append(" fill=" + (vis ? c.ToString() : "NONE"));
								// "fill" needs a visible fill of type 1 and, with a value, a color
								// ColorIs accepts (third argument true); the "not" form only needs
								// the fill switched off.
								all &= it.Not ? !vis : vis && Int(G(f, "Type"), 1) == 1 && (it.Val == "" || ColorIs(c, it.Val, true));
								break;
							}
							case "line": case "outline": case "border": {
								object ln = G(sh, "Line");
								bool vis = Tri(G(ln, "Visible"));
								Clr c = MsoColor(G(ln, "ForeColor"));
								log.Append(" line=" + (vis ? c.ToString() : "NONE"));
								// Line color goes to ColorIs with false as its third argument, and
								// the "not" form needs the line switched off.
								all &= it.Not ? !vis : vis && (it.Val == "" || ColorIs(c, it.Val, false));
								break;
							}
							case "weight": case "width": case "w":
							case "shadow":
							case "height": case "h":
							case "rotation": {
								// These keys share one case and the ifs pick by Base. Width and
								// height go through Len with 72, so a value can carry a unit, and
								// use a tolerance of 2.
								if (it.Base == "width" || it.Base == "w") {
									double sw = N(G(sh, "Width"), double.NaN); log.Append(" w=" + sw);
									// the value may carry a unit ("3in")
									all &= Near(sw, Len(it.Val, 72), 2);
								}
								if (it.Base == "height" || it.Base == "h") {
									double sh0 = N(G(sh, "Height"), double.NaN); log.Append(" h=" + sh0);
									all &= Near(sh0, Len(it.Val, 72), 2);
								}
								if (it.Base == "rotation") { double rot = N(G(sh, "Rotation"), 0); log.Append(" rot=" + rot);
									// Rotation is in degrees with a tolerance of 0.6.
									all &= Near(rot, ParseD(it.Val, double.NaN), 0.6); }
								if (it.Base == "weight") {
									double wt = N(P(sh, "Line", "Weight"), double.NaN); log.Append(" weight=" + wt);
									// Weight also needs a visible line; "pt" is stripped and the
									// tolerance is 0.13.
									all &= Tri(P(sh, "Line", "Visible")) && Near(wt, ParseD(it.Val.Replace("pt", ""), double.NaN), 0.13);
								}
								if (it.Base == "shadow") {
									// "shadow" asks for one, "not shadow" for none
									bool sh0 = Tri(P(sh, "Shadow", "Visible"));
									log.Append(" shadow=" + sh0);
									all &= it.Not ? !sh0 : sh0;
								}
								break;
							}
							// An unknown item fails the shape and shows in the note with "?".
							default: all = false; log.Append(" ?" + it.Key); break;
						}
					}
					x.See("s" + Int(G(sl, "SlideIndex"), 0) + " type=" + Int(G(sh, "Type"), 0) + log + (all ? " ✓" : ""));
					// The first shape that satisfies every item passes the check.
					if (all) return true;
				}
			return false;
		}


		// ---------------------------------------------------------------- headers / page

		/// <summary>phrase=the text the link sits on; value=the address, if pinned.</summary>
		private static bool HyperlinkIs(Ctx x, int sn, string ph, string v) {
			foreach (object sl in Slides(x, sn)) {
				object hs = G(sl, "Hyperlinks");
				int n = Int(G(hs, "Count"), 0);
				x.See("s" + Int(G(sl, "SlideIndex"), 0) + " links=" + n);
				for (int i = 1; i <= n; i++) {
					object h = I(hs, i);
					string addr = Str(G(h, "Address")), sub = Str(G(h, "SubAddress")), txt = Str(G(h, "TextToDisplay"));
					x.See("link addr='" + addr + "' sub='" + sub + "' text='" + Clip(txt) + "'");
					// The phrase is matched against the link's display text first, then against
					// the whole text of the shape two Parent steps above the link.
					if (ph != "" && !Contains(txt, ph)) {
						object parent = P(h, "Parent", "Parent", "TextFrame", "TextRange");
						if (!Contains(Str(G(parent, "Text")), ph)) continue;
					}
					if (v != "" && !Squash(addr + " " + sub).Contains(Squash(v.Replace("https://", "").Replace("http://", "")))) continue;
					return true;
				}
			}
			return false;
		}

		private static bool HfIs(Ctx x, int sn, string what, Func<object, bool> ok) {
			List<object> ss = Slides(x, sn, true, true);
			if (ss.Count == 0) return false;
			foreach (object sl in ss) {
				bool good;
				// An exception inside the test counts as a fail for that slide.
				try { good = ok(sl); } catch { good = false; }
				if (good) continue;
				// The exemption applies only to deck-wide specs; a numbered title slide must still
				// show the item.
				if (sn < 1) {
					// Header/footer/slide-number off on the TITLE slide is legitimate
					// ("Don't show on title slide").
					int lay = Int(G(sl, "Layout"), 0);
					string name = Squash(Str(P(sl, "CustomLayout", "Name")));
					if (lay == 1 || name == "titleslide") {   // 1 = ppLayoutTitle
						x.See("title slide par nahi (Don't show on title slide?) — chhoot");
						continue;
					}
				}
				return false;
			}
			return true;
		}

		internal static string NotesText(object slide) {
			object np = G(slide, "NotesPage");
			object shapes = G(np, "Shapes");
			int n = Int(G(shapes, "Count"), 0);
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i <= n; i++) {
				object sh = I(shapes, i);
				if (PhType(sh) == 2) sb.Append(ShapeText(sh));   // ppPlaceholderBody — the notes body, not the slide image
			}
			return sb.ToString();
		}

		/// <summary>
		/// A handout header lives on the notes or handout master, not a slide. The value may
		/// name which part ("header:" / "footer:") before the text.
		/// </summary>
		private static bool HandoutIs(Ctx x, string v) {
			string which = "any", ph = v;
			int at = v.IndexOf(':');
			if (at > 0) { which = Key(v.Substring(0, at)); ph = v.Substring(at + 1).Trim(); }
			// The notes master is checked before the handout master. Any visible header or footer
			// with non-blank text containing the wanted text passes; an empty text after the
			// prefix accepts any such part, and "footer:Draft" limits the search to footers.
			foreach (string area in new[] { "NotesMaster", "HandoutMaster" }) {
				object hf = P(x.Pres, area, "HeadersFooters");
				// A master that cannot be read is skipped rather than failing the check.
				if (hf == null) continue;
				foreach (string part in new[] { "Header", "Footer" }) {
					if (which != "any" && !string.Equals(which, part, StringComparison.OrdinalIgnoreCase)) continue;
					object f = G(hf, part);
					bool vis = Tri(G(f, "Visible"));
					string txt = Str(G(f, "Text"));
					x.See(area + "." + part + " vis=" + vis + " text='" + Clip(txt) + "'");
					if (vis && txt.Trim() != "" && Contains(txt, ph)) return true;
				}
			}
			return false;
		}
	}
}
