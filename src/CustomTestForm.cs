using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// "Create Your Own Test": विद्यार्थी हिस्से (हिंदी, English, Word, Excel, PowerPoint) और हर हिस्से की
    /// अपनी exercise चुनता है; समय और अंक चुने हुए exam के। LiveTestForm इसे Live Test की तरह
    /// चलाता है और report इसी PC पर रहती है — इस exam के पिछले tests नीचे, हर एक की Report (PDF)।
    /// </summary>
    internal sealed class CustomTestForm : Form
    {
        private static readonly Color Accent = Color.FromArgb(13, 148, 136);   // launcher का teal कार्ड
        private const int W = 660;

        public LiveApi.TestInfo ChosenTest { get; private set; }
        public LiveApi.StartInfo ChosenStart { get; private set; }

        private sealed class PartRow
        {
            public string Kind;
            public CheckBox Use;
            public ComboBox Pick;
            public List<ExerciseInfo> Items = new List<ExerciseInfo>();
            public int Minutes;
            public ExerciseInfo Chosen { get { return Use.Checked && Pick.SelectedIndex >= 0 ? Items[Pick.SelectedIndex] : null; } }
        }

        private readonly List<PartRow> _parts = new List<PartRow>();
        private readonly NumericUpDown _check, _break;
        private readonly Label _summary;
        private readonly Button _start;

        public CustomTestForm(List<ExerciseInfo> pool)
        {
            pool = pool ?? new List<ExerciseInfo>();
            Text = "Create Your Own Test";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            BackColor = Color.White;
            Font = new Font("Segoe UI", 10f);
            try { Icon = new Icon("app.ico"); } catch { }
            Font fH = new Font("Segoe UI", 13f, FontStyle.Bold), fS = new Font("Segoe UI", 9f), fB = new Font("Segoe UI", 10f, FontStyle.Bold);
            int line = TextRenderer.MeasureText("Ayg", Font).Height;

            string exam = ExamRun.ExamName;
            Label head = new Label { Text = "Create Your Own Test" + (exam.Length > 0 ? "  ·  " + exam : ""), Font = fH, ForeColor = Accent,
                AutoSize = false, AutoEllipsis = true, UseMnemonic = false,
                Bounds = new Rectangle(20, 16, W - 40, TextRenderer.MeasureText("Ay", fH).Height + 4) };
            string noteText = "अपनी exercises से Live Test जैसा पूरा test — समय और अंक चुने हुए exam के नियमों से। Result server पर नहीं जाता; report इसी PC पर रहती है।";
            Label note = new Label { Text = noteText, Font = fS, ForeColor = UI.Muted, AutoSize = false, UseMnemonic = false,
                Bounds = new Rectangle(20, head.Bottom + 2, W - 40, TextRenderer.MeasureText(noteText, fS, new Size(W - 40, 1000), TextFormatFlags.WordBreak).Height + 4) };
            Controls.Add(head);
            Controls.Add(note);
            int y = note.Bottom + 12;

            // हर हिस्सा: शामिल करें ☐ | exercise ▾ | exam का समय
            // PowerPoint की row (आखिरी) सिर्फ़ तब जब चुने exam में PowerPoint हो
            string[,] kinds = { { "typing_hi", "हिंदी Typing" }, { "typing_en", "English Typing" }, { "word", "MS Word" }, { "excel", "MS Excel" }, { "ppt", "MS PowerPoint" } };
            int rowH = Math.Max(line + 12, 30);
            ExamInfo cur = ExamCatalog.Current;
            for (int i = 0; i < kinds.GetLength(0) - (cur != null && cur.PptOn ? 0 : 1); i++)
            {
                PartRow p = new PartRow { Kind = kinds[i, 0], Minutes = ExamRun.Minutes(kinds[i, 0]) };
                foreach (ExerciseInfo e in pool) if (e != null && e.type == p.Kind) p.Items.Add(e);
                p.Use = new CheckBox { Text = kinds[i, 1], Font = fB, ForeColor = UI.Ink, UseMnemonic = false, Bounds = new Rectangle(20, y, 170, rowH) };
                p.Pick = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(196, y + 2, 330, rowH) };
                foreach (ExerciseInfo e in p.Items) p.Pick.Items.Add(e.title ?? ("#" + e.id));
                if (p.Items.Count > 0) p.Pick.SelectedIndex = 0;
                else { p.Use.Enabled = false; p.Pick.Enabled = false; p.Pick.Items.Add("कोई exercise नहीं"); p.Pick.SelectedIndex = 0; }
                Label min = new Label { Text = p.Minutes + " मिनट", ForeColor = UI.Muted, AutoSize = false, UseMnemonic = false,
                    TextAlign = ContentAlignment.MiddleRight, Bounds = new Rectangle(532, y, W - 20 - 532, rowH) };
                p.Use.CheckedChanged += delegate { ShowSummary(); };
                p.Pick.SelectedIndexChanged += delegate { if (p.Items.Count > 0) p.Use.Checked = true; };
                Controls.Add(p.Use); Controls.Add(p.Pick); Controls.Add(min);
                _parts.Add(p);
                y += rowH + 6;
            }

            // Keyboard Check और हिस्सों के बीच Break (0 = नहीं)
            Func<string, int, int, Label> lbl = (t, x, w) => new Label { Text = t, AutoSize = false, UseMnemonic = false,
                TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(x, y, w, rowH) };
            _check = new NumericUpDown { Minimum = 0, Maximum = 10, Value = 1, Bounds = new Rectangle(196, y + 2, 56, rowH) };
            _break = new NumericUpDown { Minimum = 0, Maximum = 15, Value = 1, Bounds = new Rectangle(470, y + 2, 56, rowH) };
            Controls.AddRange(new Control[] { lbl("Keyboard Check", 20, 170), _check, lbl("मिनट", 256, 50),
                lbl("Break (हिस्सों के बीच)", 316, 150), _break, lbl("मिनट", 530, 60) });
            _check.ValueChanged += delegate { ShowSummary(); };
            _break.ValueChanged += delegate { ShowSummary(); };
            y += rowH + 12;

            _summary = new Label { Font = fS, ForeColor = UI.Ink, BackColor = UI.Bg, AutoSize = false, UseMnemonic = false,
                Padding = new Padding(8, 4, 8, 4), Bounds = new Rectangle(20, y, W - 40, TextRenderer.MeasureText("Ay", fS).Height * 2 + 14) };
            Controls.Add(_summary);
            y = _summary.Bottom + 12;
            if (pool.Count == 0)
            {
                string empty = "आपकी कोई exercise अभी इस PC पर नहीं है — पहले \"Update Exercises\" करें (paid exercises के लिए Activate)।";
                Label el = new Label { Text = empty, ForeColor = Color.FromArgb(185, 28, 28), AutoSize = false, UseMnemonic = false,
                    Bounds = new Rectangle(20, y, W - 40, TextRenderer.MeasureText(empty, Font, new Size(W - 40, 1000), TextFormatFlags.WordBreak).Height + 4) };
                Controls.Add(el);
                y = el.Bottom + 10;
            }

            _start = new Button { Text = "Test शुरू करें", Font = fB, FlatStyle = FlatStyle.Flat, BackColor = Accent, ForeColor = Color.White,
                Cursor = Cursors.Hand, UseMnemonic = false };
            _start.FlatAppearance.BorderSize = 0;
            _start.EnabledChanged += delegate { _start.BackColor = _start.Enabled ? Accent : Color.FromArgb(160, 205, 200); };
            _start.Size = new Size(TextRenderer.MeasureText(_start.Text, fB).Width + 34, line + 16);
            Button close = new Button { Text = "बंद करें", FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = UI.Ink, UseMnemonic = false };
            close.FlatAppearance.BorderColor = UI.Line;
            close.Size = new Size(TextRenderer.MeasureText(close.Text, Font).Width + 34, line + 16);
            close.Location = new Point(W - 20 - close.Width, y);
            _start.Location = new Point(close.Left - 12 - _start.Width, y);
            _start.Click += delegate { Choose(); };
            close.Click += delegate { Close(); };
            Controls.Add(_start); Controls.Add(close);
            CancelButton = close;
            y = close.Bottom + 16;

            y = AddHistory(y, fB, fS);
            ClientSize = new Size(W, y + 6);
            ShowSummary();
        }

        private List<string> Kinds()
        {
            List<string> k = new List<string>();
            foreach (PartRow p in _parts) if (p.Chosen != null) k.Add(p.Kind);
            return k;
        }

        // अंक (exam के) और कुल समय: चुने हिस्से + check + (हिस्से − 1) break, LiveTestForm जैसा
        private void ShowSummary()
        {
            List<string> k = Kinds();
            int total = (int)_check.Value + (int)_break.Value * Math.Max(0, k.Count - 1);
            foreach (PartRow p in _parts) if (p.Chosen != null) total += p.Minutes;
            _summary.Text = k.Count == 0
                ? "कम से कम एक हिस्सा चुनें।"
                : "अंक:  " + ExamRun.MarksLine(k) + "\r\nकुल समय:  " + total + " मिनट";
            _start.Enabled = k.Count > 0;
        }

        private void Choose()
        {
            List<string> k = Kinds();
            if (k.Count == 0) return;
            List<string> names = new List<string>();
            foreach (string x in k) names.Add(ExamRun.Short(x));
            // न दिखी row (PowerPoint) = खाली, बिना exercise
            Func<string, PartRow> row = kind => _parts.Find(p => p.Kind == kind) ?? new PartRow { Use = new CheckBox() };
            Func<string, int> min = kind => row(kind).Chosen != null ? row(kind).Minutes : 0;
            int check = (int)_check.Value, brk = (int)_break.Value;
            ChosenTest = new LiveApi.TestInfo
            {
                Id = 0, Title = string.Join(" + ", names.ToArray()) + " Test", Exam = ExamRun.ExamName,
                MinCheck = check, MinHi = min("typing_hi"), MinEn = min("typing_en"), MinWord = min("word"), MinExcel = min("excel"), MinPpt = min("ppt"), MinBreak = brk
            };
            ChosenStart = new LiveApi.StartInfo
            {
                Hi = row("typing_hi").Chosen, En = row("typing_en").Chosen, Word = row("word").Chosen, Excel = row("excel").Chosen, Ppt = row("ppt").Chosen,
                MinCheck = check, MinHi = ChosenTest.MinHi, MinEn = ChosenTest.MinEn, MinWord = ChosenTest.MinWord,
                MinExcel = ChosenTest.MinExcel, MinPpt = ChosenTest.MinPpt, MinBreak = brk
            };
            DialogResult = DialogResult.OK;
            Close();
        }

        // इस exam के पिछले My Tests, नए पहले; हर एक की Report (PDF)
        private int AddHistory(int y, Font fB, Font fS)
        {
            List<LiveReportStore.Entry> past = LiveReportStore.AllCustomForExam();
            Label h = new Label { Text = "इस exam के पिछले My Tests" + (past.Count > 0 ? "  (" + past.Count + ")" : ""), Font = fB, ForeColor = UI.Ink,
                AutoSize = false, UseMnemonic = false, Bounds = new Rectangle(20, y, W - 40, TextRenderer.MeasureText("Ay", fB).Height + 2) };
            Controls.Add(h);
            y = h.Bottom + 4;
            if (past.Count == 0)
            {
                Label none = new Label { Text = "अभी तक कोई नहीं।", ForeColor = UI.Muted, AutoSize = true, UseMnemonic = false, Location = new Point(20, y) };
                Controls.Add(none);
                return none.Bottom + 10;
            }
            int hb = TextRenderer.MeasureText("Ay", fB).Height, hs = TextRenderer.MeasureText("Ay", fS).Height;
            int rowH = hb + hs + 20;
            FlowLayoutPanel flow = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true,
                BackColor = UI.Bg, Padding = new Padding(4), Location = new Point(16, y), Size = new Size(W - 32, Math.Min(3, past.Count) * (rowH + 6) + 8) };
            Controls.Add(flow);
            int rw = flow.Width - 12 - SystemInformation.VerticalScrollBarWidth;
            foreach (LiveReportStore.Entry en in past)
            {
                LiveReportStore.Entry e = en;
                List<string> parts = new List<string>();
                if (e.HasHi) parts.Add(ExamRun.Short("typing_hi"));
                if (e.HasEn) parts.Add(ExamRun.Short("typing_en"));
                if (e.HasWord) parts.Add(ExamRun.Short("word"));
                if (e.HasExcel) parts.Add(ExamRun.Short("excel"));
                if (e.HasPpt) parts.Add(ExamRun.Short("ppt"));
                Panel row = new Panel { Size = new Size(rw, rowH), BackColor = Color.White, Margin = new Padding(0, 0, 0, 6) };
                Button pdf = new Button { Text = "Report (PDF)", Font = fB, FlatStyle = FlatStyle.Flat, BackColor = Accent, ForeColor = Color.White,
                    Cursor = Cursors.Hand, UseMnemonic = false };
                pdf.FlatAppearance.BorderSize = 0;
                pdf.Size = new Size(TextRenderer.MeasureText(pdf.Text, fB).Width + 26, hb + 12);
                pdf.Location = new Point(rw - pdf.Width - 10, (rowH - pdf.Height) / 2);
                pdf.Click += delegate { LiveReportStore.ExportPdf(this, e, 0); };
                int tw = pdf.Left - 22;
                row.Controls.Add(pdf);
                row.Controls.Add(new Label { Text = e.TestTitle + "    " + e.Marks.Total.ToString("0.##") + " / " + e.MaxTotal.ToString("0.##"),
                    Font = fB, ForeColor = UI.Ink, AutoSize = false, AutoEllipsis = true, UseMnemonic = false, Bounds = new Rectangle(12, 8, tw, hb + 2) });
                row.Controls.Add(new Label { Text = e.At.ToString("dd MMM yyyy, HH:mm") + "    ·    " + string.Join(", ", parts.ToArray()),
                    Font = fS, ForeColor = UI.Muted, AutoSize = false, AutoEllipsis = true, UseMnemonic = false, Bounds = new Rectangle(12, 12 + hb, tw, hs + 2) });
                flow.Controls.Add(row);
            }
            return flow.Bottom + 10;
        }
    }
}
