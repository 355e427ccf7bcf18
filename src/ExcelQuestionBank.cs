using System.Collections.Generic;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Built-in free "Excel Exercise 1" (id -1): ek chhoti marks sheet aur uske 10 prashn.
    /// Rows OfficeStarter.Fill ke format me hain (cells tab se alag); Specs ExcelDynamicGrader ke
    /// check types hain (phrase = range, value1 = chahiye wala maan).
    /// </summary>
    internal static class ExcelQuestionBank
    {
        public static readonly string[] Rows =
        {
            "Name\tHindi\tEnglish\tMaths\tTotal",
            "Asha\t78\t85\t92",
            "Ravi\t65\t72\t58",
            "Meena\t88\t91\t95",
            "Sunil\t55\t60\t70",
            "Average"
        };

        static QuestionSpec Q(int no, string text, string type, string range, string value, string solution = null)
        {
            return new QuestionSpec { q_no = no, text = text, check_type = type, phrase = range, value1 = value, solution = solution };
        }

        /// <summary>Har call par nayi list (callers ise badal sakte hain).</summary>
        public static List<QuestionSpec> Specs()
        {
            return new List<QuestionSpec>
            {
                Q(1, "Heading row (A1:E1) को \"Bold\" करें।", "cell_bold", "A1:E1", ""),
                Q(2, "Heading row (A1:E1) में \"Yellow\" fill color भरें।", "cell_fill", "A1:E1", "yellow"),
                Q(3, "Heading row (A1:E1) को \"Center\" align करें।", "cell_align", "A1:E1", "center"),
                Q(4, "Heading row (A1:E1) का Font Size \"14\" करें।", "font_size_cell", "A1:E1", "14"),
                Q(5, "E2 से E5 में SUM function से हर छात्र का Total निकालें।", "cell_formula_func", "E2:E5", "SUM", "=SUM(B2:D2)"),
                Q(6, "B6 से D6 में AVERAGE function से हर विषय का औसत निकालें।", "cell_formula_func", "B6:D6", "AVERAGE", "=AVERAGE(B2:B5)"),
                Q(7, "B6:D6 के औसत को 2 decimal places में दिखाएँ।", "cell_decimals", "B6:D6", "2"),
                Q(8, "छात्रों के नाम (A2:A5) का font color \"Blue\" करें।", "cell_font_color", "A2:A5", "blue"),
                Q(9, "A6 (\"Average\") को \"Italic\" करें।", "cell_italic", "A6", ""),
                Q(10, "पूरी table (A1:E6) पर चारों ओर border लगाएँ।", "cell_border_all", "A1:E6", "")
            };
        }
    }
}
