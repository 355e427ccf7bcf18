/*
 * Checks WordSolver against DynamicGrader on three-paragraph documents, then the SelfTestForm
 * screen from end to end. The first test gives each spec its own new document in one shared
 * application, grades it to fail, solves it and grades it to pass, then repeats one case on a
 * Krutidev document with the grader's static KrutiDoc flag switched on. The second test reuses one
 * document to show how Apply reports results: null for a made edit, a note for a moved phrase, a
 * leading ✗ for a faulty question and a bracketed check type for a step left to a person. The
 * third drives the form's private Fetch and Run by reflection and reads back the HTML report it
 * writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    // The Self-Test over the Word stand-in: each question its solver makes fails its grader
    // before and passes after, as SelfTestRunner.RunWord grades it; the screen runs it for the portal.
    public class WordSolverTests
    {
        /// <summary>
        /// Paragraph 1 marks modern with [[B]] tags for PreFormat.ApplyWord; the removed_phrase
        /// spec for modern below needs that word to fail its check before the solver runs.
        /// </summary>
        static readonly string[] Passage =
        {
            "Computer skills help every student in the [[B]]modern[[/B]] office.",
            "Typing speed and accuracy improve with daily practice.",
            "A good letter has a clear subject and a polite tone.",
        };

        // a new document with the passage, as SelfTestRunner.SetupWord lays it out
        static object Open(object app, string[] paragraphs)
        {
            object doc = OfficeStarter.AddDocument(app);
            OfficeStarter.SetText(doc, string.Join("\r", paragraphs) + "\r");
            // PreFormat runs after SetText, so its formatting lands on the passage just written.
            PreFormat.ApplyWord(doc);
            return doc;
        }

        static QuestionSpec Spec(string type, int para, string phrase, string value)
        {
            return new QuestionSpec { q_no = 1, text = type, check_type = type, para_no = para, phrase = phrase, value1 = value };
        }

        static string Solve(object app, object doc, QuestionSpec s, out string note, bool kruti = false)
        {
            // Apply returns null when every spec was made, otherwise a message; note carries side
            // remarks such as a phrase found in another paragraph.
            return WordSolver.Apply(app, doc, kruti, new List<QuestionSpec> { s }, out note);
        }

        /// <summary>
        /// Builds a one-question set from the spec and grades the document late-bound against that
        /// single question.
        /// </summary>
        static bool Grade(QuestionSpec s, object doc) { return DynamicGrader.GradeLate(DynamicGrader.Build(new List<QuestionSpec> { s })[0], doc); }

        [Fact]
        public void Word_solver_makes_each_covered_check_pass()
        {
            object app = OfficeStarter.Create(OfficeStarter.App.Word);
            var specs = new List<QuestionSpec>
            {
                Spec("bold_phrase", 2, "speed", ""), Spec("italic_para", 3, "", ""),
                Spec("strike_phrase", 1, "office", ""), Spec("underline_para", 2, "", ""),
                Spec("underline_style_phrase", 3, "letter", "double"), Spec("color_phrase", 2, "daily practice", "accent2_lighter40"),
                Spec("color_para", 1, "", "red"), Spec("highlight_phrase", 3, "polite", "green"),
                Spec("font_size_para", 1, "", "16"), Spec("font_name_phrase", 2, "Typing", "Arial"),
                Spec("clear_formatting_para", 1, "", ""), Spec("removed_phrase", 1, "modern", "bold"),
                Spec("align_para", 2, "", "center"), Spec("line_spacing_para", 1, "", "1.5"),
                Spec("line_spacing_exact_para", 3, "", "20"), Spec("space_after_para", 2, "", "18"),
                Spec("space_before_para", 2, "", "6"), Spec("no_space_between_para", 3, "", ""),
                Spec("first_line_indent_para", 1, "", "36"), Spec("left_indent_para", 2, "", ""),
                Spec("right_indent_para", 3, "", "72"), Spec("hanging_indent_para", 1, "", "36"),
                Spec("replace_word", 3, "letter", "notice"), Spec("para_contains", 2, "", "every morning"),
                Spec("line_break_added", 1, "", ""), Spec("page_break_added", 2, "", ""),
                Spec("word_count_min", 0, "", "40"), Spec("para_count_min", 0, "", "5"),
                Spec("symbol_inserted", 3, "", "©"),
                Spec("page_orientation", 0, "", "landscape"), Spec("page_margin", 0, "", "narrow"),
                Spec("margin_top", 0, "", "1.5"), Spec("page_size", 0, "", "a4"),
                Spec("double_strike_phrase", 1, "office", ""), Spec("subscript_phrase", 2, "daily", ""),
                Spec("superscript_phrase", 3, "tone", ""), Spec("all_caps_phrase", 1, "student", ""),
                Spec("small_caps_phrase", 2, "accuracy", ""), Spec("emboss_phrase", 3, "clear", ""),
                Spec("engrave_phrase", 1, "help", ""), Spec("hidden_phrase", 2, "improve", ""),
                Spec("char_spacing_phrase", 3, "subject", "expanded_2"), Spec("char_position_phrase", 1, "every", "raised_3"),
                Spec("text_scale_phrase", 2, "with", "150%"), Spec("kerning_phrase", 3, "polite", "12"),
                Spec("case_phrase", 3, "good letter", "title"), Spec("case_para", 2, "", "lower"),
                Spec("case_phrase", 1, "skills", "upper"), Spec("case_phrase", 3, "clear subject", "sentence"),
                Spec("keep_with_next_para", 1, "", ""), Spec("keep_lines_together_para", 2, "", ""),
                Spec("page_break_before_para", 3, "", ""), Spec("track_changes_on", 0, "", ""),
                Spec("hyphenation_on", 0, "", ""), Spec("page_vertical_align", 0, "", "center"),
                Spec("gutter_margin", 0, "", "0.5|top"), Spec("page_margin", 0, "", "mirrored"),
                Spec("paras_sorted", 1, "", "3"), Spec("paras_sorted", 1, "", "3:desc"),
            };
            // Every spec gets a fresh document, so edits such as clear_formatting or a case change
            // from one spec never decide whether another passes.
            foreach (QuestionSpec s in specs)
            {
                object doc = Open(app, Passage);
                string note;
                Assert.False(Grade(s, doc), s.check_type + " before");
                Assert.Null(Solve(app, doc, s, out note));
                Assert.True(Grade(s, doc), s.check_type + " after");
                // Each spec here names the paragraph its phrase really sits in, so the solver has
                // nothing to remark on.
                Assert.Null(note);
            }

            // a Krutidev document: the Devanagari phrase is looked for in its Kruti form
            DynamicGrader.KrutiDoc = true;
            // KrutiDoc is static, so the finally resets it even when an assertion throws, and
            // later tests grade Unicode text again.
            try
            {
                // The document holds the Kruti form of the sentence while the spec phrase stays in
                // Devanagari, so both the grader and the solver, called with kruti = true, must
                // convert to find it.
                object kd = Open(app, new[] { KrutiUnicode.FromUnicode("हमारा देश भारत है") });
                QuestionSpec k = Spec("bold_phrase", 1, "भारत", "");
                string note;
                Assert.False(Grade(k, kd));
                Assert.Null(Solve(app, kd, k, out note, true));
                Assert.True(Grade(k, kd));
            }
            finally { DynamicGrader.KrutiDoc = false; }
        }

        [Fact]
        public void Word_solver_tells_faulty_questions_from_steps_it_cannot_make()
        {
            object app = OfficeStarter.Create(OfficeStarter.App.Word);
            // One document serves every call below, so edits made by earlier specs stay in place.
            object doc = Open(app, Passage);
            string note;

            // the phrase sits in another paragraph than the spec names: made there, and noted
            QuestionSpec moved = Spec("bold_phrase", 1, "polite", "");
            // polite appears only in paragraph 3, yet the solver still succeeds and the note names
            // where it made the edit.
            Assert.Null(Solve(app, doc, moved, out note));
            Assert.Contains("para 3", note);
            Assert.True(Grade(moved, doc));

            // A missing phrase, a paragraph number past the three present, and an unknown check
            // type each come back as a message led by ✗.
            Assert.StartsWith("✗", Solve(app, doc, Spec("italic_phrase", 2, "nowhere", ""), out note));
            Assert.StartsWith("✗", Solve(app, doc, Spec("align_para", 9, "", "center"), out note));
            Assert.StartsWith("✗", Solve(app, doc, Spec("blink_phrase", 1, "office", ""), out note));
            // table_added is answered with its check type in brackets and a trailing space instead
            // of ✗.
            string skip = Solve(app, doc, Spec("table_added", 0, "", "3x2"), out note);
            Assert.StartsWith("[table_added] ", skip);   // a step left to a person, not a faulty question

            // several specs: each is tried, the failures are joined
            string both = WordSolver.Apply(app, doc, false, new List<QuestionSpec>
                { Spec("italic_phrase", 2, "nowhere", ""), Spec("underline_phrase", 2, "accuracy", ""), Spec("table_added", 0, "", "") }, out note);
            // The italic failure and the table_added message are joined with " ; " into two parts;
            // the underline spec succeeded and adds nothing.
            Assert.Equal(2, both.Split(new[] { " ; " }, StringSplitOptions.None).Length);
            // A failing spec does not stop the others: the underline edit was still made.
            Assert.True(Grade(Spec("underline_phrase", 2, "accuracy", ""), doc));
        }

        static T Field<T>(object o, string name)
        {
            // Reads a private instance field by reflection; a wrong name makes GetField return
            // null and the GetValue call throw.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void Self_test_screen_checks_the_portal_word_exercises_and_writes_its_report()
        {
            StandIn.Up();
            // The report goes to the desktop folder, which a test machine may lack;
            // CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            using (var f = new SelfTestForm())
            {
                Field<TextBox>(f, "_pass").Text = "qa-7788";
                Field<TextBox>(f, "_query").Text = "";
                Field<RadioButton>(f, "_rbWord").Checked = true;
                // Fetch must run before Run; both are private and are invoked by reflection in
                // that order.
                foreach (string step in new[] { "Fetch", "Run" })
                    typeof(SelfTestForm).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, null);

                // The log line "Report: <path>" names the report file; Trim removes a trailing \r
                // that the capture can keep.
                string file = Regex.Match(Field<TextBox>(f, "_log").Text, "Report: (.+)").Groups[1].Value.Trim();
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Path.GetDirectoryName(file));
                string html = File.ReadAllText(file);
                // exercise 101 solved question by question
                var st = Regex.Matches(html, ">(\\w+)</span> <b>(Q\\d+)</b>").Cast<Match>().Select(m => m.Groups[2].Value + " " + m.Groups[1].Value);
                Assert.Equal(new[] { "Q1 OK", "Q2 OK", "Q3 OK", "Q4 OK", "Q5 OK" }, st);
                Assert.Contains("exercise me passage / questions nahi", html);   // 102 comes without content
            }
        }
    }
}
