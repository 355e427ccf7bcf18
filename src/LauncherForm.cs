/*
 * Runs the main window of a desktop practice app. It builds a header with licence, exam and update
 * controls, a row of category cards and a filtered list of exercises, and it launches typing,
 * Excel and Word tests from that list. All views read one shared list, _exercises, and filter it
 * through CategoryOf, Visible_ and MatchesTab. The list is loaded from the offline cache when the
 * form is first shown, then refreshed by background threads that pass their results back to the UI
 * thread with BeginInvoke. Render methods throw away and rebuild their child controls, and
 * RenderAll runs them inside FreezeDrawing/ThawDrawing. Any code that replaces _license must call
 * InvalidateLicenceCache before calling Licensed().
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// The form owns every piece of list state: the selected category, tab and search text, plus
    /// the exercise list. A click handler changes that state first and then re-renders. Because
    /// re-rendering disposes the control that was clicked, the render is queued with BeginInvoke
    /// instead of running inside the handler.
    /// </summary>
    internal sealed class LauncherForm : Form
    {
        /// <summary>
        /// These fonts are static, so every instance shares them and they are built once. Paint
        /// handlers and measuring code reuse them and never allocate a font on each repaint.
        /// </summary>
        private static readonly Font FCatIcon = new Font("Segoe UI", 15f, FontStyle.Bold);
        private static readonly Font FCatTitle = new Font("Segoe UI", 11.5f, FontStyle.Bold);
        private static readonly Font FCatSub = new Font("Segoe UI", 8.8f);
        private static readonly Font FListHead = new Font("Segoe UI", 8.6f, FontStyle.Bold);
        private static readonly Font FRowTitle = new Font("Segoe UI", 10.2f, FontStyle.Bold);
        private static readonly Font FSerial = new Font("Segoe UI", 8.6f, FontStyle.Bold);
        private static readonly Font FBadgeBig = new Font("Segoe UI", 10f, FontStyle.Bold);
        private static readonly Font FBadgeHi = new Font("Segoe UI", 8.2f, FontStyle.Bold);
        private static readonly Font FPill = new Font("Segoe UI", 7.4f, FontStyle.Bold);
        private static readonly Font FCount = new Font("Segoe UI", 9f);
        private static readonly Font FScoreBig = new Font("Segoe UI", 9.8f, FontStyle.Bold);
        private static readonly Font FScoreNil = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        private static readonly Font FScoreSub = new Font("Segoe UI", 7.6f);
        private static readonly Font FDuration = new Font("Segoe UI", 8.8f);
        private static readonly Font FLogoText = new Font("Georgia", 22f, FontStyle.Bold | FontStyle.Italic);
        /// <summary>
        /// "word" and "excel" serve two purposes: they are category keys and also the
        /// ExerciseInfo.type values for Office exercises. "typing" is only a category key. The
        /// exercise types "typing_en" and "typing_hi" are folded into it by CategoryOf.
        /// </summary>
        private const string CatWord = "word", CatExcel = "excel", CatTyping = "typing";

        /// <summary>
        /// Accent colour for the "Create Your Own Test" card. It is used for the icon square, for
        /// the hover border and for the title text while the mouse is over the card.
        /// </summary>
        private static readonly Color MyTestAccent = Color.FromArgb(13, 148, 136);  // teal
        private static readonly Font FMyTestSmall = new Font("Segoe UI", 10f, FontStyle.Bold);

        /// <summary>
        /// Accent colour for the "My Progress" card. It is used the same way as MyTestAccent, for
        /// the icon square, the hover border and the hover title.
        /// </summary>
        private static readonly Color ProgressAccent = Color.FromArgb(214, 112, 0);  // amber-orange
        private static readonly Font FCatTag = new Font("Segoe UI", 7.6f, FontStyle.Bold);  // कार्ड के कोने में category टैग चिप।

        /// <summary>
        /// The working exercise list. StartupLoad fills it from the offline cache and
        /// FetchExercises replaces it after a server sync. EnsureBuiltIn runs after both, so the
        /// built-in Word (id 0) and Excel (id -1) entries are present whenever no Word or Excel
        /// exercise exists.
        /// </summary>
        private List<ExerciseInfo> _exercises = new List<ExerciseInfo>();
        private string _category = CatWord;   // "word" | "excel" | "typing"
        /// <summary>
        /// When the category is typing, the tab is normally "en" or "hi". OpenExamPicker can still
        /// reset it to "all". "all" matches every exercise in MatchesTab, so both languages are
        /// listed in that case.
        /// </summary>
        private string _tab = "all";          // "all" | "en" | "hi" | "fav" | "done"
        /// <summary>
        /// Trimmed search text that is compared against exercise titles. The placeholder text is
        /// never stored here, so an empty string means no filter is applied.
        /// </summary>
        private string _search = "";

        private Chip _planChip;
        private Chip _pidChip;
        private RoundButton _activateBtn;
        private RoundButton _fetchBtn;
        private RoundButton _buyBtn;
        private RoundButton _liveBtn;
        /// <summary>
        /// The last known licence. It is null until StartupLoad reads the local file. It is
        /// replaced later by the background status refresh or by a successful activation.
        /// </summary>
        private LicenseState _license;
        private Panel _catRow;
        private Panel _listCard;
        private ExamButton _examBtn;
        private FlowLayoutPanel _rows;
        private Panel _tabsBar;
        private Panel _infoStrip;
        private Panel _listHead;
        private Label _catTitle;
        private Label _progressLabel;
        private TextBox _searchBox;
        /// <summary>
        /// The licence result that the current rows were drawn with. The background refresh and
        /// RefreshAfterTest compare it with Licensed() and do a full re-render only when the two
        /// differ, because lock buttons and FREE/PAID pills are fixed when a row is created.
        /// </summary>
        private bool _rowsLicensed;
        /// <summary>
        /// Set once the automatic exam prompt has been shown, so MaybeAskExam opens the picker at
        /// most once while this form exists.
        /// </summary>
        private bool _askedExam;

        private const int WM_SETREDRAW = 11;
        /// <summary>
        /// Nesting counter for FreezeDrawing/ThawDrawing. Only the outermost Freeze turns redraw
        /// off, and only the matching outermost Thaw turns it back on.
        /// </summary>
        private int _freezeDepth;

        /// <summary>
        /// Cached result of Licensed(). _licCheckedAt records when it was computed. It starts at
        /// DateTime.MinValue so the first call always checks the licence.
        /// </summary>
        private bool _licCache;
        private System.DateTime _licCheckedAt = System.DateTime.MinValue;
        // टेस्ट बंद होने के बाद की सफ़ाई (Office teardown) — timer से या अगले टेस्ट/फ़ॉर्म बंद होने से पहले
        // RunPendingCleanup() से चलती है।
        private readonly List<System.Action> _pendingCleanup = new List<System.Action>();

        /// <summary>
        /// The constructor only builds controls. Data is not loaded until the Shown event, so the
        /// window is already on screen and has a handle when the background threads later call
        /// BeginInvoke.
        /// </summary>
        public LauncherForm()
        {
            Text = "ObdeLor Efficiency Software";
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;  // फ़ुल साइज़ में खुले
            ClientSize = new Size(1280, 780);
            MinimumSize = new Size(1120, 660);
            BackColor = UI.Bg;
            Font = new Font("Segoe UI", 10f);
            // The icon file is optional. If it is missing or cannot be read, the exception is
            // swallowed and the form keeps its default icon.
            try { Icon = new Icon("app.ico"); } catch { }

            BuildBody();   // first, so header can sit on top
            BuildHeader();

            // Loading is deferred to Shown because StartupLoad may show a message box over the
            // form and starts threads that marshal back to it. Both need a visible form with a
            // created handle.
            Shown += delegate { StartupLoad(); };
            // Any Office teardown still waiting on its 250 ms timer runs now, before the form goes
            // away. Otherwise the timer might never fire.
            FormClosing += delegate { RunPendingCleanup(); };
        }

        /// <summary>
        /// Builds the blue header. Every position is computed in layoutTopRight, which runs again
        /// on resize and whenever a control whose width the layout depends on changes size.
        /// </summary>
        private void BuildHeader()
        {
            // The height of 118 is only a starting value. layoutTopRight grows it if the Product
            // ID chip would extend below it.
            HeaderPanel head = new HeaderPanel { Dock = DockStyle.Top, Height = 118 };

            Panel logo = new Panel { Size = new Size(54, 54), Location = new Point(24, 20), BackColor = Color.Transparent };
            Image logoImg = null;
            // A missing or unreadable logo.png leaves logoImg null. The paint handler then draws a
            // letter on the white rounded square instead.
            try { logoImg = Image.FromFile("logo.png"); } catch { }
            logo.Paint += delegate(object s, PaintEventArgs e)
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath p = UI.Round(new Rectangle(0, 0, 53, 53), 14))
                    e.Graphics.FillPath(UI.BrWhite, p);
                if (logoImg != null)
                {
                    e.Graphics.DrawImage(logoImg, new Rectangle(12, 7, 30, 39));
                }
                else
                {
                    TextRenderer.DrawText(e.Graphics, "T", FLogoText,
                        new Rectangle(0, 0, 54, 54), UI.Brand,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
            };

            Label brand = new Label { Text = "ObdeLor", Font = new Font("Segoe UI", 17f, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.Transparent, AutoSize = true };
            Label brandSub = new Label { Text = "Efficiency Software", Font = new Font("Segoe UI", 9.5f), ForeColor = Color.FromArgb(200, 210, 255), BackColor = Color.Transparent, AutoSize = true };

            // The exam button shows the currently selected exam. RenderAll replaces its Exam
            // whenever ExamCatalog.Current has become a different object.
            _examBtn = new ExamButton { Exam = ExamCatalog.Current };
            _examBtn.Click += delegate { OpenExamPicker(); };
            _planChip = new Chip { Text = "Plan: checking…" };
            _planChip.FitText();

            Label updates = LinkLabelBtn("Check for Updates");
            updates.Click += delegate { CheckUpdatesManual(); };
            Label guide = LinkLabelBtn("Guide");
            guide.Click += delegate { ShowGuide(); };
            Label help = LinkLabelBtn("Help ▾");
            ContextMenuStrip helpMenu = new ContextMenuStrip();
            helpMenu.Items.Add("Help / Support (website)", null, delegate { OpenUrl("https://office-trainer.example/office/help.php"); });
            helpMenu.Items.Add("Online Guide (website)", null, delegate { OpenUrl("https://office-trainer.example/office/guide.php"); });
            helpMenu.Items.Add("Email: support@office-trainer.example", null, delegate { OpenUrl("mailto:support@office-trainer.example"); });
            helpMenu.Items.Add(new ToolStripSeparator());
            helpMenu.Items.Add("About", null, delegate
            {
                MessageBox.Show(this, "ObdeLor Efficiency Software v2.10\nWord / Excel formatting + RSSB LDC typing practice\n© ObdeLor — office-trainer.example", "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
            // The context menu opens just under the label, 4 px below its bottom edge, so it looks
            // like a drop-down.
            help.Click += delegate { helpMenu.Show(help, new Point(0, help.Height + 4)); };

            _liveBtn = new RoundButton { Text = "● Live Test", Solid = true, Fill = Color.FromArgb(185, 28, 28), TextClr = Color.White, BorderClr = Color.FromArgb(185, 28, 28), Size = new Size(128, 40) };
            // FitText(0) presumably resizes the button to fit its text. layoutTopRight then places
            // the other buttons relative to these widths.
            _liveBtn.FitText(0);
            _liveBtn.Click += delegate { OpenLiveTest(); };

            _fetchBtn = new RoundButton { Text = "Update Exercises", Solid = false, TextClr = Color.White, BorderClr = Color.White, Size = new Size(158, 40) };
            _fetchBtn.FitText(0);
            _fetchBtn.Click += delegate { FetchExercises(true); };

            _activateBtn = new RoundButton { Text = "Activate", Solid = true, Fill = Color.White, TextClr = UI.Brand, BorderClr = Color.White, Size = new Size(118, 40) };
            _activateBtn.FitText(0);
            _activateBtn.Click += delegate { OnActivateClick(); };

            _buyBtn = new RoundButton { Text = "Buy Now", Solid = true, Fill = UI.Orange, TextClr = Color.White, BorderClr = UI.Orange, Size = new Size(112, 40) };
            _buyBtn.FitText(0);
            _buyBtn.Click += delegate { OpenUrl("https://office-trainer.example/office/buy.php?pid=" + Licensing.ProductId); };

            _pidChip = new Chip
            {
                Text = "Product ID:  " + Licensing.ProductId,
                Font = new Font("Consolas", 9.0f, FontStyle.Bold)
            };
            _pidChip.FitText();

            // बायाँ: ब्रांड + exam बटन + plan; दायाँ: links, फिर बटनों की लाइन, नीचे Product ID।
            Action layoutTopRight = delegate
            {
                // The left side is fixed: the brand sits at x 90, just right of the 54 px logo at
                // x 24. The exam button follows the brand and the plan chip is centred vertically
                // beside the exam button.
                brand.Location = new Point(90, 20);
                brandSub.Location = new Point(92, brand.Bottom + 1);
                _examBtn.Location = new Point(brand.Right + 36, 20);
                _planChip.Location = new Point(_examBtn.Right + 14, _examBtn.Top + (_examBtn.Height - _planChip.Height) / 2);
                // The right side is laid out from the right edge toward the left. The links Help,
                // Guide and Updates sit on the y 16 line. The buttons Buy, Activate, Update
                // Exercises and Live Test sit on the y 48 line, 10 px apart. The chip is
                // right-aligned under Buy.
                help.Location = new Point(head.Width - help.Width - 24, 16);
                guide.Location = new Point(help.Left - guide.Width - 22, 16);
                updates.Location = new Point(guide.Left - updates.Width - 22, 16);
                _buyBtn.Location = new Point(head.Width - _buyBtn.Width - 24, 48);
                _activateBtn.Location = new Point(_buyBtn.Left - _activateBtn.Width - 10, 48);
                _fetchBtn.Location = new Point(_activateBtn.Left - _fetchBtn.Width - 10, 48);
                _liveBtn.Location = new Point(_fetchBtn.Left - _liveBtn.Width - 10, 48);
                _pidChip.Location = new Point(head.Width - _pidChip.Width - 24, _buyBtn.Bottom + 6);
                // The header can grow but never shrinks here. For example, if the chip's bottom is
                // at 120, need is 130 and the header height goes from 118 to 130.
                int need = _pidChip.Bottom + 10;
                if (head.Height < need) head.Height = need;
            };
            // Resize and HandleCreated cover the first layout and window resizing. The SizeChanged
            // hooks cover the text changes made in RenderPlan ("Activate" ↔ "Activated ✓") and
            // exam changes that alter widths.
            head.Resize += delegate { layoutTopRight(); };
            head.HandleCreated += delegate { layoutTopRight(); };
            _activateBtn.SizeChanged += delegate { layoutTopRight(); };
            brand.SizeChanged += delegate { layoutTopRight(); };
            _examBtn.SizeChanged += delegate { layoutTopRight(); };
            head.Controls.AddRange(new Control[] {
                logo, brand, brandSub, _examBtn, _planChip, updates, guide, help, _liveBtn, _fetchBtn, _activateBtn, _buyBtn, _pidChip
            });
            // The header is added after the body. Docking is applied in reverse order of the
            // Controls collection, so this Top panel takes the top strip and the Fill panel added
            // earlier gets the rest.
            Controls.Add(head);
        }

        /// <summary>
        /// Builds a clickable label that looks like a link. It lightens to white on hover and
        /// returns to its pale colour when the mouse leaves. Callers attach the Click handler.
        /// </summary>
        private static Label LinkLabelBtn(string text)
        {
            Label l = new Label
            {
                Text = text, AutoSize = true, BackColor = Color.Transparent,
                ForeColor = Color.FromArgb(220, 227, 255),
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            l.MouseEnter += delegate { l.ForeColor = Color.White; };
            l.MouseLeave += delegate { l.ForeColor = Color.FromArgb(220, 227, 255); };
            return l;
        }

        /// <summary>
        /// Sets up the body: a padded wrapper holding the category row (Top) and the exercise list
        /// card (Fill). The category row stays empty until RenderCategories fills it.
        /// </summary>
        private void BuildBody()
        {
            Panel wrap = new Panel { Dock = DockStyle.Fill, BackColor = UI.Bg, Padding = new Padding(18, 14, 18, 14) };

            _catRow = new Panel { Dock = DockStyle.Top, Height = 108, BackColor = UI.Bg, Padding = new Padding(0, 0, 0, 14) };
            NoFlicker(_catRow);

            // The list card is added to the wrapper before the category row. Because docking runs
            // in reverse of the add order, the Top row is laid out first and the Fill card takes
            // the remaining space.
            _listCard = Card();
            _listCard.Dock = DockStyle.Fill;
            NoFlicker(_listCard);
            BuildListCard();
            wrap.Controls.Add(_listCard);
            wrap.Controls.Add(_catRow);
            Controls.Add(wrap);
        }

        /// <summary>
        /// Returns a plain panel that paints itself as a white rounded rectangle with an outline.
        /// It is used as the container for the exercise list.
        /// </summary>
        private static Panel Card()
        {
            Panel p = new Panel { BackColor = UI.Bg };
            p.Paint += delegate(object s, PaintEventArgs e)
            {
                // Below 6 px the rounded path with a 14 px radius has no room. Painting is skipped
                // until the panel has a real size.
                if (p.Width < 6 || p.Height < 6) return;
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, p.Width - 1, p.Height - 1), 14))
                {
                    g.FillPath(UI.BrWhite, path);
                    g.DrawPath(UI.PenLine, path);
                }
            };
            // The painted outline depends on the current size, so any resize must repaint the
            // whole panel. Otherwise stale edges would remain.
            p.Resize += delegate { p.Invalidate(); };
            return p;
        }

        // ----------------------------------------------------------- categories

        private void RenderCategories()
        {
            // The controls are created and disposed on every call, so the cards always show
            // current counts and the current active category.
            if (_catRow == null) return;
            _catRow.SuspendLayout();
            _catRow.Controls.Clear();

            // AvailableCategories may also change _category and _tab when the current category has
            // no exercises. It therefore has to run before any card reads _category to decide
            // which card is active.
            List<string> cats = AvailableCategories();
            ExamInfo exam = ExamCatalog.Current;
            string tag = exam != null ? exam.Logo : "";
            const int rightCards = 2;   // दाएँ दो कार्ड: My Test + My Progress
            // One percent column per category plus the two fixed cards. With three categories
            // there are five columns of 20% each. With only Word present there are three columns
            // of about 33%.
            TableLayoutPanel row = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = cats.Count + rightCards,
                RowCount = 1,
                BackColor = UI.Bg
            };
            for (int i = 0; i < cats.Count + rightCards; i++)
                row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / (cats.Count + rightCards)));
            row.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            NoFlicker(row);

            // When no exam is selected, the pattern text is empty. The Word and Excel subtitles
            // then end with the bare separator.
            string pattern = (exam != null ? exam.Logo + " pattern" : "");
            for (int i = 0; i < cats.Count; i++)
            {
                string cat = cats[i];
                int count = CountOf(cat);
                if (cat == CatWord)
                    row.Controls.Add(CatCard(CatWord, "W", "Word Exercises", count + (count == 1 ? " Exercise" : " Exercises") + "  ·  " + pattern,
                        Color.FromArgb(41, 87, 164), tag), i, 0);
                else if (cat == CatExcel)
                    row.Controls.Add(CatCard(CatExcel, "X", "Excel Exercises", count + (count == 1 ? " Exercise" : " Exercises") + "  ·  " + pattern,
                        Color.FromArgb(16, 124, 65), tag), i, 0);
                else
                    row.Controls.Add(CatCard(CatTyping, "T", "Typing Speed Test",
                        (exam != null ? exam.Logo + " rules से  ·  " : "") + TypingLangs(),
                        Color.FromArgb(102, 74, 222), tag), i, 0);
            }
            // The two fixed cards always take the last two columns, after however many category
            // cards were added.
            row.Controls.Add(MyTestCard(), cats.Count, 0);       // अपना टेस्ट बनाएँ
            row.Controls.Add(ProgressCard(), cats.Count + 1, 0); // अंकों का graph

            _catRow.Controls.Add(row);
            _catRow.ResumeLayout();
        }

        // "Create Your Own Test" कार्ड — क्लिक पर अपना टेस्ट बनाने का फ़ॉर्म खुलता है।
        private Control MyTestCard()
        {
            // The subtitle is computed once, when the card is built. It shows a default line when
            // no custom tests exist or when reading the store throws. Otherwise it shows how many
            // tests have been taken.
            string sub;
            try
            {
                int cnt = LiveReportStore.AllCustom().Count;
                sub = cnt == 0 ? "अपनी exercises · Live Test जैसा"
                               : cnt + " test दिए  ·  Report देखें";
            }
            catch { sub = "अपनी exercises · Live Test जैसा"; }
            Panel c = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 12, 0),
                BackColor = UI.Bg,
                Cursor = Cursors.Hand
            };
            NoFlicker(c);
            // The hover flag is captured by the closures below. MouseEnter and MouseLeave flip it
            // and repaint, and Paint reads it to pick the fill, the border width and the title
            // colour.
            bool hover = false;
            c.Paint += delegate(object s, PaintEventArgs e)
            {
                if (c.Width < 6) return;
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, c.Width - 1, c.Height - 1), 14))
                {
                    g.FillPath(hover ? UI.BrHover : UI.BrWhite, path);
                    using (Pen pen = new Pen(hover ? MyTestAccent : UI.Line, hover ? 2f : 1f))
                        g.DrawPath(pen, path);
                }
                // आइकन चौकोर — "चेकलिस्ट" (तीन checkmark + लाइनें)
                Rectangle ic = new Rectangle(16, (c.Height - 44) / 2, 44, 44);
                using (GraphicsPath ip = UI.Round(ic, 12))
                using (SolidBrush ib = new SolidBrush(MyTestAccent))
                    g.FillPath(ib, ip);
                using (Pen wp = new Pen(Color.White, 2.4f))
                {
                    // Draws three rows 9 px apart. Each row has a two-stroke tick from (10,ly)
                    // through (13,ly+3) to (18,ly-3), followed by a 12 px line from x 22 to 34
                    // inside the 44 px square.
                    for (int i = 0; i < 3; i++)
                    {
                        int ly = ic.Y + 13 + i * 9;
                        g.DrawLine(wp, ic.X + 10, ly, ic.X + 13, ly + 3);
                        g.DrawLine(wp, ic.X + 13, ly + 3, ic.X + 18, ly - 3);
                        g.DrawLine(wp, ic.X + 22, ly, ic.X + 34, ly);
                    }
                }
                // Text heights are measured with "Ayg" so they include ascenders and descenders.
                // The title and subtitle block, with a 6 px gap, is then centred vertically.
                int th = TextRenderer.MeasureText("Ayg", FCatTitle).Height;
                int sh = TextRenderer.MeasureText("Ayg", FCatSub).Height;
                int ty = c.Height / 2 - (th + 6 + sh) / 2;
                // Text starts at x 72, to the right of the 16 + 44 px icon, with a 12 px right
                // margin. It never gets narrower than 60 px.
                int w = Math.Max(60, c.Width - 72 - 12);
                // शीर्षक जगह में न समाए तो छोटी font।
                Font ctFont = TextRenderer.MeasureText("Create Your Own Test", FCatTitle).Width <= w
                    ? FCatTitle : FMyTestSmall;
                TextRenderer.DrawText(g, "Create Your Own Test", ctFont,
                    new Rectangle(72, ty, w, th + 2), hover ? MyTestAccent : UI.Ink,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(g, sub, FCatSub, new Rectangle(73, ty + th + 6, w, sh + 2),
                    UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            };
            c.MouseEnter += delegate { hover = true; c.Invalidate(); };
            c.MouseLeave += delegate { hover = false; c.Invalidate(); };
            // BeginInvoke runs the custom-test flow after the click event has finished, not inside
            // the panel's own click handler.
            c.Click += delegate { BeginInvoke(new Action(OpenCustomTest)); };
            c.Resize += delegate { c.Invalidate(); };
            return c;
        }

        // "My Progress" कार्ड — सब्टाइटल में प्रयासों की गिनती + कमज़ोर topics की संख्या।
        private Control ProgressCard()
        {
            // The subtitle is computed once from the stored attempts. It shows the attempt count
            // plus the number of weak topics, with 5 passed to WeakTopics, when there are any;
            // otherwise it shows the Smart Practice text. A fixed default is used if the store
            // throws.
            string sub;
            try
            {
                List<ProgressStore.Attempt> attempts = ProgressStore.All();
                int weak = ProgressStore.WeakTopics(attempts, 5).Count;
                sub = attempts.Count == 0 ? "अंकों का graph · Smart Practice"
                    : attempts.Count + " test  ·  " + (weak > 0 ? weak + " कमज़ोर topic" : "Smart Practice");
            }
            catch { sub = "अंकों का graph · Smart Practice"; }
            Panel c = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 0, 0),
                BackColor = UI.Bg,
                Cursor = Cursors.Hand
            };
            NoFlicker(c);
            bool hover = false;
            c.Paint += delegate(object s, PaintEventArgs e)
            {
                if (c.Width < 6) return;
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, c.Width - 1, c.Height - 1), 14))
                {
                    g.FillPath(hover ? UI.BrHover : UI.BrWhite, path);
                    using (Pen pen = new Pen(hover ? ProgressAccent : UI.Line, hover ? 2f : 1f))
                        g.DrawPath(pen, path);
                }
                // आइकन चौकोर — तीन बढ़ते bars
                Rectangle ic = new Rectangle(16, (c.Height - 44) / 2, 44, 44);
                using (GraphicsPath ip = UI.Round(ic, 12))
                using (SolidBrush ib = new SolidBrush(ProgressAccent))
                    g.FillPath(ib, ip);
                // Three white bars whose bottoms all sit at y 34 inside the icon. Their heights
                // are 10, 17 and 23, so they read as a rising chart.
                using (SolidBrush wb = new SolidBrush(Color.White))
                {
                    g.FillRectangle(wb, ic.X + 11, ic.Y + 24, 5, 10);
                    g.FillRectangle(wb, ic.X + 19, ic.Y + 17, 5, 17);
                    g.FillRectangle(wb, ic.X + 27, ic.Y + 11, 5, 23);
                }
                int th = TextRenderer.MeasureText("Ayg", FCatTitle).Height;
                int sh = TextRenderer.MeasureText("Ayg", FCatSub).Height;
                int ty = c.Height / 2 - (th + 6 + sh) / 2;
                int w = Math.Max(60, c.Width - 72 - 12);
                TextRenderer.DrawText(g, "My Progress", FCatTitle,
                    new Rectangle(72, ty, w, th + 2), hover ? ProgressAccent : UI.Ink,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, sub, FCatSub, new Rectangle(73, ty + th + 6, w, sh + 2),
                    UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            };
            c.MouseEnter += delegate { hover = true; c.Invalidate(); };
            c.MouseLeave += delegate { hover = false; c.Invalidate(); };
            c.Click += delegate { BeginInvoke(new Action(OpenProgress)); };
            c.Resize += delegate { c.Invalidate(); };
            return c;
        }

        // Smart Practice के लिए: दिखने लायक और खुली exercises — content वाली Word/Excel, passage वाली typing।
        private List<ExerciseInfo> PracticePool()
        {
            // Builds the pool passed to ProgressForm. It contains only real exercises (id > 0) of
            // the current exam that can actually run: Word/Excel items with content, or typing
            // items with a non-blank first paragraph. Each one must also be free or covered by the
            // licence.
            List<ExerciseInfo> pool = new List<ExerciseInfo>();
            bool lic = Licensed();
            // Because && binds tighter than ||, the two content alternatives are grouped by their
            // own parentheses. Both the Visible_ check and the free-or-licensed check apply to
            // either alternative.
            foreach (ExerciseInfo e in _exercises)
                if (e != null && e.id > 0 && ((e.type == CatWord || e.type == CatExcel) && e.HasContent
                        || (e.type == "typing_en" || e.type == "typing_hi") && e.paragraphs != null && e.paragraphs.Count > 0
                            && !string.IsNullOrWhiteSpace(e.paragraphs[0]))
                    && Visible_(e) && (e.is_free || lic))
                    pool.Add(e);
            return pool;
        }

        // ProgressForm से चुना टेस्ट चलाकर फिर ProgressForm पर लौटें, जब तक कुछ न चुना जाए।
        private void OpenProgress()
        {
            // After each test, a fresh ProgressForm is opened with a newly built pool so new
            // scores show. The loop ends only when the dialog closes with no pending pick.
            while (true)
            {
                ExerciseInfo pick = null;
                int pickMin = 10;
                try
                {
                    // pickMin starts at 10 and is replaced by the minutes the dialog returns.
                    // StartTest receives whatever the dialog set.
                    using (ProgressForm f = new ProgressForm(PracticePool()))
                    {
                        f.ShowDialog(this);
                        pick = f.Pending;
                        pickMin = f.PendingMinutes;
                    }
                }
                catch (Exception fe) { try { DialogRescue.Log("progress form fail: " + fe); } catch { } return; }
                // A null Pending means the user closed the progress window without choosing a
                // test.
                if (pick == null) break;
                StartTest(pick, pickMin);   // टेस्ट के बाद फिर ProgressForm खुलेगा (लूप)।
            }
            // The loop may have recorded new attempts, so the category row is rebuilt to refresh
            // the My Progress subtitle. If the dialog failed to open, the method has already
            // returned without this refresh.
            try { RenderCategories(); } catch { }
        }

        /// <summary>
        /// Returns the categories that have at least one visible exercise, in Word, Excel, Typing
        /// order. It also moves the selection to a valid category.
        /// </summary>
        private List<string> AvailableCategories()
        {
            List<string> cats = new List<string>();
            foreach (string c in new[] { CatWord, CatExcel, CatTyping })
                if (CountOf(c) > 0) cats.Add(c);
            // When nothing at all is visible, for example on first run before a sync, all three
            // cards are still shown so the user can pick one.
            if (cats.Count == 0) cats.AddRange(new[] { CatWord, CatExcel, CatTyping });
            // Example: the current category is "excel" but only word and typing have exercises.
            // _category becomes "word" and _tab becomes "all". If the first category is typing,
            // the tab is "en" when any English exercise is visible and "hi" otherwise.
            if (!cats.Contains(_category))
            {
                _category = cats[0];
                _tab = (_category == CatTyping)
                    ? (CountTypingLang("typing_en") > 0 ? "en" : "hi") : "all";
            }
            return cats;
        }

        private int CountTypingLang(string type)
        {
            // Counts the visible exercises whose exact type is given, such as "typing_en". It is
            // used to pick the default typing tab and the language text on the card.
            int n = 0;
            foreach (ExerciseInfo e in _exercises)
                if (e.type == type && Visible_(e)) n++;
            return n;
        }

        private string TypingLangs()
        {
            // Shows both languages only when both have visible exercises. If neither has any, it
            // falls back to "English".
            bool en = CountTypingLang("typing_en") > 0, hi = CountTypingLang("typing_hi") > 0;
            return en && hi ? "English + हिंदी" : (hi ? "हिंदी" : "English");
        }

        private int CountOf(string cat)
        {
            // Counts the visible exercises in a category, using the same CategoryOf/Visible_ pair
            // as the list, so card counts match what the list can show.
            int n = 0;
            foreach (ExerciseInfo e in _exercises)
                if (CategoryOf(e) == cat && Visible_(e)) n++;
            return n;
        }

        private static string CategoryOf(ExerciseInfo e)
        {
            // Any type other than word or excel, including values such as "ppt", is counted under
            // the typing category.
            if (e.type == CatWord) return CatWord;
            if (e.type == CatExcel) return CatExcel;
            return CatTyping;
        }

        /// <summary>
        /// Builds one category card. Whether it is active is fixed at build time from _category, so
        /// a change of selection shows only after the row is rebuilt.
        /// </summary>
        private Control CatCard(string cat, string icon, string title, string sub, Color accent, string tag = "")
        {
            // An active card gets a 2 px border in the accent colour, a title in the accent colour
            // and a 3 px underline bar below the icon.
            bool active = (_category == cat);
            // कार्ड repaint पर हर बार नया SolidBrush नहीं बनेगा।
            SolidBrush accentBrush = new SolidBrush(accent);
            Panel c = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 12, 0),
                MinimumSize = new Size(0, 0),
                BackColor = UI.Bg,
                Cursor = Cursors.Hand
            };
            NoFlicker(c);
            // The icon square and its letter share the same vertically centred 44 px rectangle at
            // x 16, so the letter is centred inside the coloured square.
            c.Paint += delegate(object s, PaintEventArgs e)
            {
                if (c.Width < 6) return;
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, c.Width - 1, c.Height - 1), 14))
                {
                    g.FillPath(UI.BrWhite, path);
                    if (active) using (Pen pen = new Pen(accent, 2f)) g.DrawPath(pen, path);
                    else g.DrawPath(UI.PenLine, path);
                }
                // accentBrush is the cached brush created above. The Disposed handler releases it
                // when RenderCategories clears the row.
                using (GraphicsPath ip = UI.Round(new Rectangle(16, (c.Height - 44) / 2, 44, 44), 12))
                    g.FillPath(accentBrush, ip);
                TextRenderer.DrawText(g, icon, FCatIcon,
                    new Rectangle(16, (c.Height - 44) / 2, 44, 44),
                    Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                Font ft = FCatTitle, fs = FCatSub;
                int th = TextRenderer.MeasureText("Ayg", ft).Height;
                int sh = TextRenderer.MeasureText("Ayg", fs).Height;
                int gap = 6;
                int ty = c.Height / 2 - (th + gap + sh) / 2;
                int w = Math.Max(60, c.Width - 72 - 12);
                TextRenderer.DrawText(g, title, ft,
                    new Rectangle(72, ty, w, th + 2), active ? accent : UI.Ink,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, sub, fs,
                    new Rectangle(73, ty + th + gap, w, sh + 2), UI.Muted,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                // The underline bar sits 6 px above the card's bottom edge and has the same width
                // as the icon square above it.
                if (active)
                    using (SolidBrush ab = new SolidBrush(accent))
                        g.FillRectangle(ab, 16, c.Height - 6, 44, 3);

                // exam-logo टैग दाएँ-ऊपर की चिप में (कार्ड चौड़ा हो तो)।
                if (!string.IsNullOrEmpty(tag) && c.Width > 260)
                {
                    Size ts = TextRenderer.MeasureText(tag, FCatTag);
                    Rectangle tr = new Rectangle(c.Width - ts.Width - 28, 10, ts.Width + 14, 20);
                    using (GraphicsPath tp = UI.Round(tr, 7))
                        g.FillPath(UI.BrSerial, tp);
                    TextRenderer.DrawText(g, tag, FCatTag, tr, UI.Muted,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                }
            };
            // Frees the per-card brush when the card is disposed on the next rebuild. Any error
            // while disposing is ignored.
            c.Disposed += delegate { try { accentBrush.Dispose(); } catch { } };
            c.Click += delegate
            {
                // Choosing a category also resets the tab. Word and Excel go to "all". Typing goes
                // to "en" when English exercises are visible and "hi" otherwise.
                _category = cat;
                _tab = (cat == CatTyping) ? (CountTypingLang("typing_en") > 0 ? "en" : "hi") : "all";
                // RenderCategories() यही कार्ड dispose करता है — इसलिए क्लिक पूरा होने के बाद।
                BeginInvoke(new Action(delegate { RenderAll(); }));
            };
            c.Resize += delegate { c.Invalidate(); };
            return c;
        }

        // ------------------------------------------------------------- list area

        private void BuildListCard()
        {
            // The list card's title bar. It also hosts the search box and the completion label as
            // child controls, which are positioned in its Resize handler.
            _catTitle = new Label
            {
                Dock = DockStyle.Top,
                Height = 52,
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = UI.Ink,
                BackColor = Color.Transparent,
                Padding = new Padding(20, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleLeft
            };
            // The search box shows placeholder text in a muted colour until it gets focus.
            // GotFocus clears the placeholder and LostFocus restores it when the box is left
            // blank.
            _searchBox = new TextBox();
            _searchBox.Font = new Font("Segoe UI", 9.5f);
            _searchBox.Width = 230;
            _searchBox.Height = 28;
            _searchBox.BorderStyle = BorderStyle.FixedSingle;
            _searchBox.Text = "Search exercise...";
            _searchBox.ForeColor = UI.Muted;
            _searchBox.GotFocus += delegate { if (_searchBox.Text == "Search exercise...") { _searchBox.Text = ""; _searchBox.ForeColor = UI.Ink; } };
            _searchBox.LostFocus += delegate { if (_searchBox.Text.Trim() == "") { _searchBox.Text = "Search exercise..."; _searchBox.ForeColor = UI.Muted; } };
            // Re-renders only when the real search term changes. Swapping the placeholder for an
            // empty box maps both to "", so focusing the box alone does not rebuild the rows.
            _searchBox.TextChanged += delegate
            {
                string s = (_searchBox.Text == "Search exercise...") ? "" : _searchBox.Text.Trim();
                if (s == _search) return;
                _search = s;
                FreezeDrawing();
                try { RenderRows(); }
                finally { ThawDrawing(); }
            };

            // The completion label starts at "0 / 0". RenderSide fills in the real done/total
            // count and turns it green when everything has been attempted.
            _progressLabel = new Label
            {
                AutoSize = true,
                BackColor = Color.FromArgb(238, 241, 255),
                ForeColor = UI.Brand,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                Padding = new Padding(6, 6, 6, 6),
                Text = "  ✓  Completed:  0 / 0  "
            };
            _catTitle.Controls.Add(_searchBox);
            _catTitle.Controls.Add(_progressLabel);
            _catTitle.Resize += delegate
            {
                // The search box is right-aligned with a 20 px margin but never starts left of x
                // 240. The progress label sits 14 px to its left, never left of x 200. Both are
                // vertically centred with at least 4 px at the top.
                _searchBox.Location = new Point(Math.Max(240, _catTitle.Width - _searchBox.Width - 20), Math.Max(4, (_catTitle.Height - _searchBox.Height) / 2));
                _progressLabel.Location = new Point(Math.Max(200, _searchBox.Left - _progressLabel.Width - 14), Math.Max(4, (_catTitle.Height - _progressLabel.Height) / 2));
            };

            // The tab bar and the info strip are empty containers. RenderTabs and RenderInfoStrip
            // fill them on each render.
            _tabsBar = new Panel { Dock = DockStyle.Top, Height = 46, BackColor = Color.Transparent };
            _infoStrip = new Panel { Dock = DockStyle.Top, Height = 40, BackColor = Color.Transparent };

            _listHead = new Panel { Dock = DockStyle.Top, Height = 34, BackColor = Color.Transparent };
            // The list header is drawn directly in Paint, not with labels, so it uses the same
            // ColumnX positions as the rows' Paint.
            _listHead.Paint += delegate(object s, PaintEventArgs e) { PaintListHead(e.Graphics, _listHead.Width); };

            // The rows are stacked top-down without wrapping, and the panel scrolls vertically.
            // FitRowWidth sets each row's width because FlowLayoutPanel does not stretch its
            // children.
            _rows = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BackColor = Color.Transparent,
                Padding = new Padding(14, 2, 10, 10)
            };
            NoFlicker(_rows);
            _rows.Resize += delegate { FitRowWidth(); };

            // The Fill control is added first and the Top strips after it. Docking then stacks
            // them from the last added: title on top, then tabs, info strip and header, and the
            // rows fill what remains.
            _listCard.Controls.Add(_rows);
            _listCard.Controls.Add(_listHead);
            _listCard.Controls.Add(_infoStrip);
            _listCard.Controls.Add(_tabsBar);
            _listCard.Controls.Add(_catTitle);
        }

        private void PaintListHead(Graphics g, int w)
        {
            // Below 100 px there is no room for the columns, so nothing is drawn.
            if (w < 100) return;
            Font f = FListHead;
            Color c = UI.Muted;
            int[] x = ColumnX(w);
            TextRenderer.DrawText(g, "#", f, new Point(x[0], 10), c);
            TextRenderer.DrawText(g, "Exercise Name", f, new Point(x[1], 10), c);
            TextRenderer.DrawText(g, "Duration", f, new Point(x[2], 10), c);
            // The "Avg Length" header is drawn only for typing, because only typing rows draw a
            // value in that column. The fifth column is labelled Words or Questions to match the
            // row's count text.
            if (_category == CatTyping)
                TextRenderer.DrawText(g, "Avg Length", f, new Point(x[3], 10), c);
            TextRenderer.DrawText(g, _category == CatTyping ? "Words" : "Questions", f, new Point(x[4], 10), c);
            TextRenderer.DrawText(g, "Last Score", f, new Point(x[5], 10), c);
            TextRenderer.DrawText(g, "Best Score", f, new Point(x[6], 10), c);
            TextRenderer.DrawText(g, "Action", f, new Point(x[7], 10), c);
            g.DrawLine(UI.PenLine, 14, 32, w - 14, 32);
        }

        /// <summary>
        /// These widths are shared by ColumnX and by row placement. Changing one moves the action
        /// column in the header and in every row together.
        /// </summary>
        private const int BtnW = 116;  // Start Test button width
        private const int StarW = 26;
        private const int RightPad = 16;

        // Columns from the right edge: star + button, best (150), last score (150), then three 118px columns.
        private static int[] ColumnX(int w)
        {
            // Example for w = 1400: actionX = 1400−16−26−12−116 = 1230, best = 1080, last = 930,
            // then 812, 694 and 576. The returned array is {34, 96, 576, 694, 812, 930, 1080,
            // 1230}, matching header entries # through Action.
            int actionX = w - RightPad - StarW - 12 - BtnW;   // star + button pinned right
            int bestX = actionX - 150;
            int scoreX = bestX - 150;
            int questionsX = scoreX - 118;
            int durationX = questionsX - 118;
            int nameX = durationX - 118;
            // On very narrow windows keep the old floor so text columns stay readable.
            int floorName = 240;
            // When the third column would start left of x 240, the text columns are laid out
            // rightward from 240 at the same spacing. The action column stays pinned to the right
            // edge.
            if (nameX < floorName) { nameX = floorName; durationX = nameX + 118; questionsX = durationX + 118; scoreX = questionsX + 118; bestX = scoreX + 150; }
            // Index 0 is the serial badge, index 1 the title and type badge, index 2 the duration
            // box, index 3 the average length, index 4 words or questions, indexes 5 and 6 the
            // last and best scores, and index 7 the action button.
            return new[] { 34, 96, nameX, durationX, questionsX, scoreX, bestX, actionX };
        }

        // ------------------------------------------------------------ start-up

        private void StartupLoad()
        {
            // The stopwatch times each start-up stage separately. It is restarted after each log
            // line, so every figure covers only that stage.
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            // 1. Offline cache (exercises + last known license) — no network.
            _exercises = Licensing.LoadExercises();
            Log("startup: exercises load = " + sw.ElapsedMilliseconds + " ms (" + _exercises.Count + " items)");
            sw.Restart();
            // The built-ins are added after the cache load, so an empty or missing cache still
            // leaves a Word and an Excel exercise to open.
            EnsureBuiltIn();
            // The locally stored licence is used until the background status call returns. The UI
            // therefore shows the last known plan without waiting for the network.
            _license = Licensing.LoadLocal();
            Log("startup: licence file padhi = " + sw.ElapsedMilliseconds + " ms");
            sw.Restart();

            // The licence cache is cleared before RenderPlan so Licensed() judges the freshly
            // loaded licence, not a stale cached result.
            InvalidateLicenceCache();
            RenderPlan();
            Log("startup: plan render = " + sw.ElapsedMilliseconds + " ms");
            sw.Restart();

            // The first full render happens here, before any network call, using only cached data.
            RenderAll();
            Log("startup: list render = " + sw.ElapsedMilliseconds + " ms");

            // 2. Silent background refresh — server truth wins, UI updates when it lands.
            StartLicenceRefresh();
            StartExamRefresh();   // सर्वर से Exam Settings (बैकग्राउंड)
            CheckUpdatesQuiet();  // नया version हो तो बैकग्राउंड में देखें
            LivePending.FlushLater();   // छूटे नतीजे जमा करें (बैकग्राउंड)

            // ClockTampered is read after the local licence is loaded. When it is set, a warning
            // asks the user to fix the system date and reopen the app with internet on.
            if (Licensing.ClockTampered)
                MessageBox.Show(this,
                    "आपके कंप्यूटर की तारीख/समय पीछे किया हुआ लगता है।\n\n" +
                    "इस वजह से आपका plan अभी बंद है। कृपया:\n" +
                    "  1. Windows में सही date और time सेट करें\n" +
                    "  2. Internet on करके software दोबारा खोलें",
                    "तारीख सही करें", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Asks the server for the licence status on a background thread, so start-up never waits
        /// on the network.
        /// </summary>
        private void StartLicenceRefresh()
        {
            try
            {
                new System.Threading.Thread(delegate()
                {
                    LicenseState fresh = null;
                    System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                    // If the call throws, the method logs the time and message and leaves the
                    // cached licence in place.
                    try { fresh = Api.Status(Licensing.ProductId); }
                    catch (Exception ex)
                    {
                        Log("server: status FAIL " + sw.ElapsedMilliseconds + " ms — " + ex.Message);
                        return;   // offline / not deployed yet – local cache stays in charge
                    }
                    Log("server: status = " + sw.ElapsedMilliseconds + " ms");
                    // A null response is treated like a failure. Nothing is saved or changed.
                    if (fresh == null) return;
                    // The fresh status is saved locally first, so the next start begins from it
                    // even if this form has closed in the meantime.
                    try { Licensing.SaveLocal(fresh); } catch { }
                    try
                    {
                        // BeginInvoke needs a live handle. If the form has been disposed or its
                        // handle was never created, the result is kept only on disk.
                        if (IsDisposed || !IsHandleCreated) return;
                        BeginInvoke(new Action(delegate()
                        {
                            if (IsDisposed) return;
                            _license = fresh;
                            InvalidateLicenceCache();
                            RenderPlan();
                            // Rows embed the licence at creation time. They are rebuilt only when
                            // the licensed/unlicensed outcome actually differs from what they were
                            // drawn with; a plan change alone updates just the header.
                            if (Licensed() != _rowsLicensed) RenderAll();
                        }));
                    }
                    catch { }
                }) { IsBackground = true }.Start();
            }
            catch { }
        }

        /// <summary>
        /// Keeps a minimum set of Office exercises. It also removes typing entries with id ≤ -2 so
        /// they never show in the list.
        /// </summary>
        private void EnsureBuiltIn()
        {
            // पुरानी built-in typing entries (id ≤ -2) हटाएँ।
            _exercises.RemoveAll(delegate(ExerciseInfo e)
            {
                return e.id <= -2 && (e.type == "typing_en" || e.type == "typing_hi");
            });
            // Any Word or Excel entry, whether cached or fetched, is enough to skip the built-ins.
            // The built-ins are added only to a list with no Office exercises at all.
            bool any = false;
            foreach (ExerciseInfo e in _exercises)
                if (e.type == CatWord || e.type == CatExcel) { any = true; break; }
            if (!any)
            {
                // The built-ins use the reserved ids 0 (Word) and -1 (Excel). StartTest checks
                // those ids to load the fixed question banks. FetchExercises saves only id > 0, so
                // built-ins are never written to the cache.
                _exercises.Add(new ExerciseInfo { id = 0, type = CatWord, title = "Word Exercise 1",
                    is_free = true, paragraphs = new List<string>(QuestionBank.Paragraphs) });
                _exercises.Add(new ExerciseInfo { id = -1, type = CatExcel, title = "Excel Exercise 1",
                    is_free = true, paragraphs = new List<string>(ExcelQuestionBank.Rows),
                    questions = ExcelQuestionBank.Specs() });
            }
        }

        // -------------------------------------------------------- data fetching

        private void FetchExercises(bool showPopup)
        {
            // The overlay is shown on the UI thread during a blocking sync. It is disposed on both
            // the failure path and the success path.
            BusyOverlay busy = BusyOverlay.Show(this, "नई exercises download हो रही हैं…");
            List<ExerciseInfo> fresh;
            // On failure the current list stays unchanged. The popup text says the already fetched
            // exercises keep working offline.
            try { fresh = Api.Sync(Licensing.ProductId); }
            catch
            {
                busy.Dispose();
                // Quiet syncs, such as the one after activation, fail without any message.
                if (showPopup)
                    MessageBox.Show(this, "Server से connect नहीं हो पाया।" + W7Request.LastErrorHint + "\nInternet on करके दोबारा \"Update Exercises\" दबाएँ।\n\nपहले से fetch की हुई exercises offline चलती रहेंगी।",
                        "No internet", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            busy.Dispose();

            // Count what is NEW (by exercise id) for the popup.
            HashSet<int> known = new HashSet<int>();
            // Only server ids (> 0) count as known. Example: the known ids are {3, 5}; fresh has
            // ids 3, 5, 8 (word) and 9 (typing_hi). Then newWord = 1, newHi = 1 and the total is
            // 2.
            foreach (ExerciseInfo e in _exercises) if (e.id > 0) known.Add(e.id);
            int newWord = 0, newExcel = 0, newEn = 0, newHi = 0;
            // Entries whose type is not one of the four listed are not counted in the popup,
            // though they are still kept in the list.
            foreach (ExerciseInfo e in fresh)
            {
                if (known.Contains(e.id)) continue;
                if (e.type == CatWord) newWord++;
                else if (e.type == CatExcel) newExcel++;
                else if (e.type == "typing_en") newEn++;
                else if (e.type == "typing_hi") newHi++;
            }
            // कंटेंट के साथ exam सूची भी ताज़ा।
            try
            {
                // The exam list is refreshed alongside the content. A failure is only logged and
                // does not stop the exercise update.
                List<ExamInfo> exams = Api.Exams(Licensing.ProductId);
                if (exams != null) ExamCatalog.Apply(exams);
            }
            catch (Exception ex) { Log("exams fetch FAIL: " + ex.Message); }
            // The fetched list replaces the old one completely, so exercises the server no longer
            // returns disappear. EnsureBuiltIn then restores the fallbacks if needed.
            _exercises = fresh;
            EnsureBuiltIn();
            // Only server exercises are saved to the offline cache. The built-ins are added again
            // on every load instead of being stored.
            List<ExerciseInfo> real = new List<ExerciseInfo>();
            foreach (ExerciseInfo e in _exercises) if (e.id > 0) real.Add(e);
            Licensing.SaveExercises(real);
            RenderAll();

            // The list is already updated at this point. Only the summary popup depends on
            // showPopup.
            if (!showPopup) return;
            // "s" is appended only when a count is above 1, so "1 Word exercise" and "2 Word
            // exercises" read correctly.
            int total = newWord + newExcel + newEn + newHi;
            if (total > 0)
            {
                string msg = "नई exercises download हो गईं! 🎉\n\n";
                if (newWord > 0) msg += "•  " + newWord + " Word exercise" + (newWord > 1 ? "s" : "") + "\n";
                if (newExcel > 0) msg += "•  " + newExcel + " Excel exercise" + (newExcel > 1 ? "s" : "") + "\n";
                if (newEn > 0) msg += "•  " + newEn + " English typing test" + (newEn > 1 ? "s" : "") + "\n";
                if (newHi > 0) msg += "•  " + newHi + " हिंदी typing test" + (newHi > 1 ? "s" : "") + "\n";
                msg += "\nकुल " + total + " नई — ये अब बिना internet भी चलेंगी।";
                MessageBox.Show(this, msg, "Update Exercises", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "No new exercise found.\nसभी exercises पहले से updated हैं।", "Update Exercises",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // ------------------------------------------------------------- rendering

        private void RenderAll()
        {
            // Redraw is turned off and layout suspended together, so rebuilding every section
            // shows up as a single repaint in ThawDrawing.
            FreezeDrawing();
            SuspendLayout();
            try
            {
                // exam बदला हो तो बटन का नाम ताज़ा कर दें।
                if (_examBtn != null && !ReferenceEquals(_examBtn.Exam, ExamCatalog.Current))
                    _examBtn.Exam = ExamCatalog.Current;
                // RenderCategories runs first because AvailableCategories may change _category and
                // _tab, which the tabs, info strip, rows and side label then read.
                RenderCategories();
                RenderTabs();
                RenderInfoStrip();
                RenderRows();
                RenderSide();
                // The title text follows the final _category, after RenderCategories may have
                // changed it.
                if (_catTitle != null) _catTitle.Text =
                    _category == CatWord ? "Word Exercises"
                    : _category == CatExcel ? "Excel Exercises" : "Typing Speed Test";
                if (_listHead != null) _listHead.Invalidate();
            }
            finally
            {
                // ResumeLayout(true) runs one layout pass for everything rebuilt above. The
                // finally block makes sure drawing is re-enabled even if a render throws.
                ResumeLayout(true);
                ThawDrawing();
            }
        }

        private void RenderPlan()
        {
            // Licensed() returns true only with a non-null _license, so plan and expires can be
            // read safely in this branch.
            if (Licensed())
            {
                _planChip.Text = "●  Plan: " + _license.plan + "  ·  valid till " + _license.expires;
                _planChip.Fill = Color.FromArgb(210, 24, 128, 56);
                _activateBtn.Text = "Activated ✓";
                _activateBtn.Fill = UI.Green;
                _activateBtn.TextClr = Color.White;
                _activateBtn.BorderClr = UI.Green;
            }
            else
            {
                _planChip.Text = "Plan: Free  ·  paid exercises locked";
                _planChip.Fill = Color.FromArgb(36, 255, 255, 255);
                _activateBtn.Text = "Activate";
                _activateBtn.Fill = Color.White;
                _activateBtn.TextClr = UI.Brand;
                _activateBtn.BorderClr = Color.White;
            }
            // The text changes above alter the widths. FitText resizes both controls, and the
            // Activate button's SizeChanged hook lays out the header again.
            _planChip.FitText();
            _planChip.Invalidate();
            _activateBtn.FitText(0);
            _activateBtn.Invalidate();
        }

        /// <summary>
        /// Rebuilds the tab buttons and their counts for the current category. For typing, language
        /// tabs replace "All".
        /// </summary>
        private void RenderTabs()
        {
            if (_tabsBar == null) return;
            _tabsBar.SuspendLayout();
            _tabsBar.Controls.Clear();
            FlowLayoutPanel f = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                BackColor = Color.Transparent,
                Padding = new Padding(16, 4, 0, 0)
            };
            if (_category == CatTyping)
            {
                // जिस भाषा की कोई exercise नहीं, उसका टैब नहीं (दोनों खाली हों तो दोनों)।
                bool hasEn = CountTab("en") > 0, hasHi = CountTab("hi") > 0;
                // Each language tab is shown when that language has exercises, or when the other
                // one has none. If both are empty, both tabs appear with a count of 0.
                if (hasEn || !hasHi)
                    f.Controls.Add(TabBtn("en", "English (" + CountTab("en") + ")"));
                if (hasHi || !hasEn)
                    f.Controls.Add(TabBtn("hi", "हिंदी (" + CountTab("hi") + ")"));
            }
            else
            {
                f.Controls.Add(TabBtn("all", "All (" + CountTab("all") + ")"));
            }
            // Favourites and Completed appear for every category. Their counts are limited to the
            // current category, as CountTab always is.
            f.Controls.Add(TabBtn("fav", "★ Favourites (" + CountTab("fav") + ")"));
            f.Controls.Add(TabBtn("done", "✓ Completed (" + CountTab("done") + ")"));
            _tabsBar.Controls.Add(f);
            _tabsBar.ResumeLayout();
        }

        /// <summary>
        /// Builds one tab button. It is highlighted when its key equals _tab at build time.
        /// </summary>
        private Control TabBtn(string key, string text)
        {
            bool active = (_tab == key);
            Button b = new Button
            {
                Text = text,
                AutoSize = false,
                Height = 34,
                FlatStyle = FlatStyle.Flat,
                BackColor = active ? Color.FromArgb(238, 240, 255) : Color.White,
                ForeColor = active ? UI.Brand : UI.Muted,
                Font = new Font("Segoe UI", 9.3f, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Margin = new Padding(0, 0, 8, 0),
                TabStop = false
            };
            // The width is the measured text plus 28 px of padding. For example, text 90 px wide
            // gives a 118 px button.
            b.Width = TextRenderer.MeasureText(text, b.Font).Width + 28;
            b.FlatAppearance.BorderColor = active ? UI.Brand : UI.Line;
            b.FlatAppearance.BorderSize = 1;
            // टैब बार इसी बटन को dispose करके फिर बनाता है — इसलिए क्लिक पूरा होने के बाद।
            b.Click += delegate
            {
                // The new tab is set at once, but the rebuild is queued because RenderTabs
                // disposes this button. Categories are not rebuilt because a tab change cannot
                // alter them.
                _tab = key;
                BeginInvoke(new Action(delegate
                {
                    FreezeDrawing();
                    try { RenderTabs(); RenderInfoStrip(); RenderRows(); RenderSide(); }
                    finally { ThawDrawing(); }
                }));
            };
            return b;
        }

        /// <summary>
        /// Counts exercises in the current category that are visible and match the given tab key.
        /// It is used for the tab labels.
        /// </summary>
        private int CountTab(string key)
        {
            int n = 0;
            foreach (ExerciseInfo e in _exercises)
                if (CategoryOf(e) != _category || !Visible_(e) || !MatchesTab(e, key)) continue;
                else n++;
            return n;
        }

        /// <summary>
        /// Maps a tab key to a test. "fav" and "done" ask ScoreStore by exercise id. "all" and any
        /// unknown key match everything.
        /// </summary>
        private bool MatchesTab(ExerciseInfo e, string key)
        {
            switch (key)
            {
                case "en": return e.type == "typing_en";
                case "hi": return e.type == "typing_hi";
                case "fav": return ScoreStore.IsFavourite(e.id);
                case "done": return ScoreStore.Attempted(e.id);
                default: return true;
            }
        }

        /// <summary>
        /// Decides whether an exercise is listed at all. It must belong to the selected exam.
        /// Non-typing exercises are always shown after that. Typing exercises need a non-blank
        /// first paragraph unless they are locked.
        /// </summary>
        private bool Visible_(ExerciseInfo e)
        {
            if (!ExamCatalog.Has(e)) return false;   // दूसरे exam की exercise
            // Word and Excel entries without content stay visible. StartTest reports the missing
            // content when they are started.
            if (e.type != "typing_en" && e.type != "typing_hi") return true;
            // Only the first paragraph is checked to decide whether a typing passage has been
            // downloaded.
            if (e.paragraphs != null && e.paragraphs.Count > 0 && !string.IsNullOrWhiteSpace(e.paragraphs[0]))
                return true;
            return !e.is_free && !Licensed(); // paid placeholders show as locked rows
        }

        /// <summary>
        /// Replaces the info strip with one label showing the rule summary from InfoText. It is
        /// rebuilt on every full render and every tab click, because the typing text depends on the
        /// language tab.
        /// </summary>
        private void RenderInfoStrip()
        {
            if (_infoStrip == null) return;
            _infoStrip.Controls.Clear();
            string info = InfoText();
            Label l = new Label
            {
                Text = "  " + info,
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(244, 246, 255),
                ForeColor = UI.Brand,
                Font = new Font("Segoe UI", 8.8f, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(16, 0, 16, 0)
            };
            // The padding panel insets the coloured label by 16 px at the sides and leaves a 6 px
            // gap below it.
            Panel pad = new Panel { Dock = DockStyle.Fill, Padding = new Padding(16, 2, 16, 6), BackColor = Color.Transparent };
            pad.Controls.Add(l);
            _infoStrip.Controls.Add(pad);
        }

        // चुने exam के नियमों का एक-लाइन सारांश (typing या efficiency)।
        private string InfoText()
        {
            // Every rules object missing from the exam data is replaced by a default instance, so
            // the text always builds, using defaults when no exam is loaded.
            ExamInfo exam = ExamCatalog.Current;
            ExamRules rules = exam != null && exam.rules != null ? exam.rules : new ExamRules();
            ExamTypingRules typing = rules.typing ?? new ExamTypingRules();
            if (_category == CatTyping)
            {
                // Any tab other than "hi", including fav, done and all, shows the English rules.
                bool hindi = _tab == "hi";
                ExamLangRules lang = (hindi ? typing.hi : typing.en) ?? new ExamLangRules();
                string s = (hindi ? "हिंदी (" + (exam != null ? exam.HindiLayoutName : "Krutidev") + ")" : "English")
                    + "  ·  " + (exam != null ? exam.TypingMinutes(hindi) : typing.minutes) + " मिनट";
                ExamTypingCalc calc = typing.calc ?? new ExamTypingCalc();
                // A null marks_mode falls through to the default per-word text. An unknown mode
                // string also ends in that branch.
                switch (calc.marks_mode ?? "per_word")
                {
                    case "slab":
                        s += "  ·  Net WPM से अंक (" + lang.slabs + ")";
                        break;
                    case "deduct":
                        s += "  ·  " + lang.max.ToString("0.##") + " अंक, हर गलती −" + lang.deduct.ToString("0.##");
                        break;
                    case "wpm_linear":
                        s += "  ·  अंक = Net WPM × " + lang.factor.ToString("0.###");
                        break;
                    case "none":
                        break;
                    // Example with per_word 0.05: the English text reads "… हर सही word = 0.05
                    // अंक". The "0.####" format keeps up to four decimals and drops trailing
                    // zeros.
                    default:
                        s += "  ·  हर सही " + (hindi ? "शब्द" : "word") + " = " + lang.per_word.ToString("0.####") + " अंक";
                        break;
                }
                // The pass mark is left out when the result is reported as WPM or when marks are
                // turned off.
                if (typing.result != "wpm" && calc.marks_mode != "none")
                    s += "  ·  pass " + lang.pass.ToString("0.##") + " अंक";
                if (lang.qualify_wpm > 0)
                    s += "  ·  qualify " + lang.qualify_wpm + " WPM (Net)";
                if (lang.max_error_pct > 0)
                    s += "  ·  गलती ≤ " + lang.max_error_pct.ToString("0.##") + "%";
                if (lang.min_accuracy > 0)
                    s += "  ·  accuracy ≥ " + lang.min_accuracy.ToString("0.#") + "%";
                // In keystroke mode a missing or zero chars_per_word is shown as 5 keys per word.
                if (calc.unit == "keystrokes")
                    s += "  ·  " + (calc.chars_per_word > 0 ? calc.chars_per_word : 5) + " keys = 1 word";
                if (!typing.backspace)
                    s += "  ·  Backspace बंद";
                return s;
            }
            // The efficiency summary covers Word/Excel. Partial marks are mentioned only for the
            // "per_check" mode, in any letter case, and negative marking only when it is above
            // zero.
            ExamEfficiencyRules eff = rules.efficiency ?? new ExamEfficiencyRules();
            string scheme = ResultForm.SchemeTextOf(exam != null ? exam.Scheme() : null);
            string extra = "";
            if (string.Equals(eff.@partial, "per_check", StringComparison.OrdinalIgnoreCase))
                extra += "  ·  आंशिक अंक मिलेंगे";
            if (eff.negative > 0)
                extra += "  ·  गलत प्रश्न पर −" + eff.negative.ToString("0.##");
            return eff.questions + " प्रश्न  ·  " + eff.max.ToString("0.##") + " अंक  ·  pass " + eff.pass.ToString("0.##")
                + "  ·  अंक योजना: " + scheme + extra;
        }

        /// <summary>
        /// Rebuilds the list rows for the current category, tab and search text. An empty result
        /// shows a message row instead.
        /// </summary>
        private void RenderRows()
        {
            if (_rows == null) return;
            _rows.SuspendLayout();
            // The old rows are detached now but disposed only on a later message. A render can be
            // triggered by a click on one of these rows, and disposing it during that handler
            // would break the handler.
            List<Control> old = new List<Control>();
            foreach (Control c in _rows.Controls) old.Add(c);
            _rows.Controls.Clear();
            // पुरानी rows बाद में dispose — हो सकता है render इन्हीं में से किसी के क्लिक से हुआ हो।
            if (old.Count > 0)
                BeginInvoke(new Action(delegate
                {
                    foreach (Control oc in old) { try { oc.Dispose(); } catch { } }
                }));

            // The licence is read once for the whole list, so every row in a render sees the same
            // locked/unlocked state.
            bool lic = Licensed();
            // Records the state the rows were built with. Later renders compare it with Licensed()
            // to see whether a rebuild is needed.
            _rowsLicensed = lic;
            List<ExerciseInfo> list = new List<ExerciseInfo>();
            foreach (ExerciseInfo e in _exercises)
            {
                if (CategoryOf(e) != _category || !Visible_(e) || !MatchesTab(e, _tab)) continue;
                // Search is a case-insensitive substring match on the title, and a null title is
                // treated as empty. For example, "excel 1" matches "Excel Exercise 1".
                if (_search != "" && (e.title ?? "").IndexOf(_search, StringComparison.OrdinalIgnoreCase) < 0) continue;
                list.Add(e);
            }
            // The message depends on why the list is empty: a search with no matches, or a
            // category with nothing downloaded.
            if (list.Count == 0)
            {
                _rows.Controls.Add(new Label
                {
                    Text = _search != "" ? "इस नाम से कोई exercise नहीं मिली।" : "यहाँ अभी कोई exercise नहीं — \"Update Exercises\" दबाएँ।",
                    ForeColor = UI.Muted,
                    AutoSize = true,
                    Margin = new Padding(16, 18, 0, 8),
                    BackColor = Color.Transparent
                });
            }
            else
            {
                // Serial numbers count the filtered rows from 1, so they change with the tab and
                // the search.
                int serial = 1;
                foreach (ExerciseInfo e in list)
                    _rows.Controls.Add(MakeRow(e, serial++, lic));
            }
            _rows.ResumeLayout();
            // The new rows are created at a width of 700, so they are resized to the panel right
            // after being added.
            FitRowWidth();
        }

        /// <summary>
        /// Gives every child of the list the same width. It also runs on every panel resize.
        /// </summary>
        private void FitRowWidth()
        {
            if (_rows == null) return;
            // The width is the client width minus 8, but at least 700. For example, a 1000 px
            // client area gives 992 px rows. Below 708 px the rows stay at 700 and the panel
            // scrolls horizontally.
            int w = Math.Max(700, _rows.ClientSize.Width - 8);
            foreach (Control c in _rows.Controls) c.Width = w;
        }

        /// <summary>
        /// Updates the "Completed: done / total" label for the current category.
        /// </summary>
        private void RenderSide()
        {
            if (_progressLabel == null) return;
            int total = 0, done = 0;
            foreach (ExerciseInfo e in _exercises)
            {
                if (CategoryOf(e) != _category || !Visible_(e)) continue;
                // For typing on a language tab, only that language is counted. On fav, done or
                // all, both languages count. Favourites do not narrow the total.
                if (_category == CatTyping && (_tab == "en" || _tab == "hi") && !MatchesTab(e, _tab)) continue;
                total++;
                if (ScoreStore.Attempted(e.id)) done++;
            }
            _progressLabel.Text = "  ✓  Completed:  " + done + " / " + total + "  ";
            // The label turns green only when there is at least one exercise and all of them have
            // been attempted. 0 / 0 stays in the brand colour.
            _progressLabel.ForeColor = total > 0 && done == total ? UI.Green : UI.Brand;
        }

        /// <summary>
        /// Runs after each test. Scores, favourites and counts may have changed, and the licence
        /// may have expired during the test.
        /// </summary>
        private void RefreshAfterTest()
        {
            try
            {
                // If the licence outcome has changed, locks and pills are stale, so the header and
                // the whole view are rebuilt.
                if (Licensed() != _rowsLicensed)
                {
                    RenderPlan();
                    RenderAll();
                    return;
                }
                // Otherwise only the counting sections are rebuilt. The info strip stays as it is
                // because test results cannot change the rules.
                RenderTabs();
                RenderSide();
                RenderCategories();
                // The rows are only repainted, not rebuilt, because each row's Paint reads its
                // scores from ScoreStore every time.
                if (_rows != null) _rows.Invalidate(true);
            }
            catch { }
        }

        /// <summary>
        /// Builds one list row. The row paints its text columns itself and hosts three real
        /// controls: the duration combo, the action button and the favourite star, which place
        /// positions on the ColumnX columns.
        /// </summary>
        private Control MakeRow(ExerciseInfo ex, int serial, bool licensed)
        {
            // A row is unlocked when the exercise is free or a licence is active. This is fixed
            // for the row's lifetime.
            bool unlocked = ex.is_free || licensed;
            bool typing = ex.type == "typing_en" || ex.type == "typing_hi";
            bool hover = false;
            Font titleFont = FRowTitle;
            int titleH = TextRenderer.MeasureText("Ayg", titleFont).Height;
            int scoreH = TextRenderer.MeasureText("0", FScoreBig).Height + 3 + TextRenderer.MeasureText("0", FScoreSub).Height;
            // The height is the largest of 68, the title height plus 46, and two score lines plus
            // 26. For example, a 19 px title gives 65, so the row is 68 px.
            int rowH = Math.Max(68, Math.Max(titleH + 46, scoreH + StarW));
            Panel row = new Panel { Size = new Size(700, rowH), BackColor = Color.Transparent, Margin = new Padding(0, 0, 0, 6) };
            NoFlicker(row);
            bool fav = ScoreStore.IsFavourite(ex.id);

            // Offers 5 to 25 minutes. The default comes from the current exam's typing minutes for
            // the row's language, or from its efficiency minutes.
            ComboBox dur = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 84, FlatStyle = FlatStyle.Flat, Font = FDuration };
            int defMinutes = 10;
            try
            {
                ExamRules rules = ExamCatalog.Current.rules;
                defMinutes = typing ? ExamCatalog.Current.TypingMinutes(ex.type == "typing_hi") : rules.efficiency.minutes;
            }
            catch { }
            // Missing rules, which throw and leave 10, and values outside 1–120 both fall back to
            // 10 minutes.
            if (defMinutes < 1 || defMinutes > 120) defMinutes = 10;
            List<int> choices = new List<int> { 5, 10, 15, 20, 25 };
            // An exam default outside the list is added in order. For example, 12 gives 5, 10, 12,
            // 15, 20, 25, and the selected index is 2.
            if (!choices.Contains(defMinutes)) { choices.Add(defMinutes); choices.Sort(); }
            foreach (int m in choices) dur.Items.Add(m + " min");
            dur.SelectedIndex = choices.IndexOf(defMinutes);

            // Locked rows get an outlined "Unlock" button instead of the solid Start button.
            // Clicking it offers activation.
            RoundButton btn = new RoundButton
            {
                Text = unlocked ? "Start Test" : "🔒 Unlock",
                Solid = unlocked,
                Fill = unlocked ? UI.Brand : Color.White,
                TextClr = unlocked ? Color.White : UI.Brand,
                BorderClr = UI.Brand,
                Size = new Size(BtnW, 34),
                Font = new Font("Segoe UI", 9f, FontStyle.Bold)
            };
            Label star = new Label
            {
                Text = fav ? "★" : "☆",
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = fav ? UI.Orange : Color.FromArgb(190, 196, 214),
                AutoSize = true,
                BackColor = Color.Transparent,
                Cursor = Cursors.Hand
            };
            // Toggles the stored favourite, then rebuilds the tabs for the new count and the rows
            // for the star. The rebuild is queued because it disposes this label.
            star.Click += delegate
            {
                ScoreStore.ToggleFavourite(ex.id);
                BeginInvoke(new Action(delegate
                {
                    FreezeDrawing();
                    try { RenderTabs(); RenderRows(); }
                    finally { ThawDrawing(); }
                }));
            };

            // Paint redraws the whole row from current data. Hover changes only the fill and
            // border pen.
            row.Paint += delegate(object s, PaintEventArgs e)
            {
                if (row.Width < 60) return;
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = UI.Round(new Rectangle(0, 0, row.Width - 1, row.Height - 1), 10))
                {
                    g.FillPath(hover ? UI.BrHover : UI.BrWhite, path);
                    g.DrawPath(hover ? UI.PenBrand2 : UI.PenLine, path);
                }
                // The paint and place code compute columns from the row's own width, so resizing
                // moves the drawn text and the child controls together.
                int[] x = ColumnX(row.Width);
                int mid = row.Height / 2;

                // The serial badge is a 26 px rounded square, centred at the row's mid height. It
                // starts 14 px left of column 0.
                Rectangle sr = new Rectangle(x[0] - 14, mid - 13, StarW, StarW);
                using (GraphicsPath sp = UI.Round(sr, 8))
                    g.FillPath(UI.BrSerial, sp);
                TextRenderer.DrawText(g, serial.ToString(), FSerial, sr, UI.Ink,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

                // The badge colour and text show the type: different colours for Hindi and English
                // typing, W for Word and X for Excel.
                Color badgeClr = typing
                    ? (ex.type == "typing_hi" ? Color.FromArgb(120, 40, 110) : Color.FromArgb(60, 70, 160))
                    : (ex.type == CatWord ? Color.FromArgb(41, 87, 164) : Color.FromArgb(16, 124, 65));
                string badge = typing ? (ex.type == "typing_hi" ? "हि" : "EN") : (ex.type == CatWord ? "W" : "X");
                Rectangle br = new Rectangle(x[1] - 40, mid - 13, 30, StarW);
                using (GraphicsPath bp = UI.Round(br, 8))
                using (SolidBrush bb = new SolidBrush(badgeClr))
                    g.FillPath(bb, bp);
                TextRenderer.DrawText(g, badge, typing ? FBadgeHi : FBadgeBig, br, Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

                TextRenderer.DrawText(g, ex.title, titleFont, new Point(x[1], mid - titleH / 2 - 8), UI.Ink, TextFormatFlags.NoPrefix);
                // The FREE/PAID pill under the title appears only when no licence is active. With
                // a licence, every row is unlocked and the pill is hidden.
                if (!licensed)
                {
                    string pill = ex.is_free ? "FREE" : "PAID";
                    Size ps = TextRenderer.MeasureText(pill, FPill);
                    Rectangle pr = new Rectangle(x[1], mid + titleH / 2 - 6, ps.Width + 14, 17);
                    using (GraphicsPath pp = UI.Round(pr, 8))
                    using (SolidBrush pb = new SolidBrush(ex.is_free ? Color.FromArgb(232, 246, 236) : Color.FromArgb(255, 243, 224)))
                        g.FillPath(pb, pp);
                    TextRenderer.DrawText(g, pill, FPill, pr, ex.is_free ? UI.Green : Color.FromArgb(190, 118, 0),
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }

                // Typing rows show the passage word count. Office rows show the number of distinct
                // question numbers, or "—" when no questions are present.
                string count = typing ? WordCount(ex) + " words"
                    : (ex.questions != null && ex.questions.Count > 0 ? CountQuestions(ex) + " Q" : "—");
                if (typing)
                {
                    double avg = AvgWordLength(ex);
                    TextRenderer.DrawText(g, avg > 0 ? avg.ToString("0.0") : "—", FCount,
                        new Point(x[3], mid - 8), avg > 0 ? UI.Ink : UI.Muted);
                }
                TextRenderer.DrawText(g, count, FCount, new Point(x[4], mid - 8), UI.Ink);

                // With no stored entry, the score columns get marks of -1 and a max of 0, which
                // DrawScore shows as "--" and "Not Attempted".
                ScoreStore.Entry sc = ScoreStore.Get(ex.id);
                DrawScore(g, x[5], mid, sc == null ? -1d : sc.last, sc == null ? 0d : sc.lastMax, sc == null ? null : sc.lastOn);
                DrawScore(g, x[6], mid, sc == null ? -1d : sc.best, sc == null ? 0d : sc.bestMax, sc == null ? null : sc.bestOn);
            };
            row.MouseEnter += delegate { hover = true; row.Invalidate(); };
            // Moving from the row onto its combo box or button raises MouseLeave on the row.
            // Checking the cursor position keeps the hover look while the pointer is still inside
            // the row.
            row.MouseLeave += delegate
            {
                if (!row.ClientRectangle.Contains(row.PointToClient(Cursor.Position)))
                {
                    hover = false;
                    row.Invalidate();
                }
            };
            // Positions the child controls: the duration combo at column 2, the button at column
            // 7, and the star 12 px past the button, all vertically centred.
            Action place = delegate
            {
                int[] x = ColumnX(row.Width);
                int mid = row.Height / 2;
                dur.Location = new Point(x[2], mid - dur.Height / 2);
                btn.Size = new Size(BtnW, 34);
                btn.Location = new Point(x[7], mid - btn.Height / 2);
                star.Location = new Point(x[7] + BtnW + 12, mid - star.Height / 2);
            };
            // Runs on resize and when the handle is created, so the first layout happens once the
            // row is real, and every later width change from FitRowWidth repositions the controls.
            row.Resize += delegate { place(); row.Invalidate(); };
            row.HandleCreated += delegate { place(); };
            // A locked row never starts a test. If the user confirms with OK, it opens the
            // activation flow.
            btn.Click += delegate
            {
                if (!unlocked)
                {
                    if (MessageBox.Show(this,
                            "यह exercise paid plan में है।\n\nअगर key है तो OK दबाकर Activate करें,\nनया plan खरीदने के लिए Cancel दबाकर \"Buy Now\" use करें।",
                            "Locked", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                        OnActivateClick();
                    return;
                }
                int minutes = 10;
                // The minutes are read from the first word of the selected item. For example, "15
                // min" gives 15. A parsing failure keeps 10.
                try { minutes = int.Parse(((string)dur.SelectedItem).Split(' ')[0]); } catch { }
                StartTest(ex, minutes);
            };
            row.Controls.Add(dur);
            row.Controls.Add(btn);
            row.Controls.Add(star);
            return row;
        }

        /// <summary>
        /// Draws one score cell as a big score line above a small line with the percentage and age,
        /// centred on mid.
        /// </summary>
        private static void DrawScore(Graphics g, int x, int mid, double marks, double max, string on)
        {
            // A cell counts as not attempted when marks are negative or max is not positive. This
            // also protects the percentage from dividing by zero.
            bool nil = marks < 0 || max <= 0;
            Font fBig = nil ? FScoreNil : FScoreBig;
            Font fSub = FScoreSub;
            string big = nil ? "--" : ScoreStore.ScoreText(marks, max);
            // Example: 18 of 25 gives 72%, which is between 50 and 80, so amber. 21 of 25 gives
            // 84%, so green. 10 of 25 gives 40%, so red.
            double pct = !nil && max > 0 ? marks * 100 / max : 0;
            string sub = nil ? "Not Attempted" : Math.Round(pct) + "%  ·  " + ScoreStore.Ago(on);
            Color clr = nil ? UI.Muted
                : pct >= 80 ? UI.Green
                : pct >= 50 ? Color.FromArgb(210, 130, 20) : Color.FromArgb(200, 45, 45);
            int bh = TextRenderer.MeasureText("0", fBig).Height;
            int sh = TextRenderer.MeasureText("0", fSub).Height;
            int gap = 3;
            int top = mid - (bh + gap + sh) / 2;
            TextRenderer.DrawText(g, big, fBig, new Point(x, top), clr, TextFormatFlags.NoPrefix);
            TextRenderer.DrawText(g, sub, fSub, new Point(x, top + bh + gap), UI.Muted, TextFormatFlags.NoPrefix);
        }

        /// <summary>
        /// Returns the mean character count per word of the typing passage, as split by
        /// TypingGrader.SplitWords. It returns 0 for non-typing exercises, empty passages or any
        /// error, and the row then shows "—".
        /// </summary>
        private static double AvgWordLength(ExerciseInfo ex)
        {
            try
            {
                if (!(ex.type == "typing_en" || ex.type == "typing_hi") || ex.paragraphs == null || ex.paragraphs.Count == 0)
                    return 0;
                // The paragraphs are joined with spaces so words at paragraph boundaries are not
                // merged. For example, "the cat" and "jumped" give 3 words and 12 characters, an
                // average of 4.0.
                string[] words = TypingGrader.SplitWords(string.Join(" ", ex.paragraphs.ToArray()));
                if (words == null || words.Length == 0) return 0;
                long chars = 0;
                foreach (string w in words) chars += w.Length;
                return (double)chars / words.Length;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Counts the words in the joined passage using the same splitter as the grader. It returns
        /// 0 when there are no paragraphs.
        /// </summary>
        private static int WordCount(ExerciseInfo ex)
        {
            if (ex.paragraphs == null || ex.paragraphs.Count == 0) return 0;
            return TypingGrader.SplitWords(string.Join(" ", ex.paragraphs.ToArray())).Length;
        }

        /// <summary>
        /// Counts distinct q_no values, so several specs for one question count once. For example,
        /// q_no 1, 1, 2 gives 2.
        /// </summary>
        private static int CountQuestions(ExerciseInfo ex)
        {
            if (ex.questions == null) return 0;
            HashSet<int> nos = new HashSet<int>();
            foreach (QuestionSpec q in ex.questions) nos.Add(q.q_no);
            return nos.Count;
        }

        // ------------------------------------------------------------- actions

        private void OnActivateClick()
        {
            // When a licence is already active, the method only shows the plan, expiry and key and
            // returns.
            if (Licensed())
            {
                MessageBox.Show(this, "आपका plan पहले से activate है। ✔\n\nPlan: " + _license.plan + "\nValid till: " + _license.expires + "\nKey: " + _license.key,
                    "Activated", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The activation dialog returns the new licence in Result when it closes with OK. Any
            // other result leaves everything unchanged.
            using (ActivateForm f = new ActivateForm())
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    _license = f.Result;
                    InvalidateLicenceCache();
                    RenderPlan();
                    // Syncs without a popup so paid content is downloaded right away. That sync
                    // shows its own busy overlay.
                    FetchExercises(false);
                    // This render runs even when the quiet sync fails, because FetchExercises
                    // returns before rendering on failure and the rows must still change from
                    // locked to unlocked.
                    RenderAll();
                }
            }
        }

        /// <summary>
        /// Checks for an update on demand while a busy overlay is shown, then reports no
        /// connection, already up to date, or opens the update dialog.
        /// </summary>
        private void CheckUpdatesManual()
        {
            AppUpdater.Info info = null;
            using (BusyOverlay.Show(this, "Update देखा जा रहा है…"))
            {
                // The check runs on a worker thread while this loop keeps processing messages
                // every 40 ms, so the overlay stays responsive even though the method waits.
                System.Threading.Thread t = new System.Threading.Thread(delegate() { info = AppUpdater.Check(); });
                t.IsBackground = true;
                t.Start();
                while (t.IsAlive)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(40);
                }
            }
            // The check time is recorded even after a failed check, which also delays the next
            // quiet check.
            AppUpdater.MarkChecked();
            // A null Info means the check did not reach the server. The message then includes the
            // last network error hint.
            if (info == null)
            {
                MessageBox.Show(this, "Server से connect नहीं हो पाया।" + W7Request.LastErrorHint + "\nInternet on करके दोबारा कोशिश करें।",
                    "Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!info.Available)
            {
                MessageBox.Show(this, "आपका software पहले से नया है। ✔\n\nVersion: " + AppUpdater.CurrentVersion,
                    "Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (UpdateForm f = new UpdateForm(info))
                f.ShowDialog(this);
        }

        /// <summary>
        /// Runs at start-up. It checks for updates in the background, at most once per
        /// CheckedRecently window, and opens the update dialog only when a relevant update exists.
        /// </summary>
        private void CheckUpdatesQuiet()
        {
            try
            {
                // This throttle is checked on the UI thread before any thread is started.
                if (AppUpdater.CheckedRecently()) return;
                new System.Threading.Thread(delegate()
                {
                    AppUpdater.Info info = AppUpdater.Check();
                    AppUpdater.MarkChecked();
                    if (info == null || !info.Available) return;
                    // A version the user skipped is ignored unless the update is mandatory.
                    if (!info.Mandatory && AppUpdater.Skipped(info.Version)) return;
                    try
                    {
                        // The dialog must be shown on the UI thread. If the form is already gone,
                        // the update is silently ignored.
                        if (IsDisposed || !IsHandleCreated) return;
                        BeginInvoke(new Action(delegate()
                        {
                            if (IsDisposed) return;
                            using (UpdateForm f = new UpdateForm(info))
                                f.ShowDialog(this);
                        }));
                    }
                    catch { }
                }) { IsBackground = true }.Start();
            }
            catch { }
        }

        /// <summary>
        /// Fetches the live test list behind a busy overlay, lets the user pick one and runs it
        /// modally, then restores input and refreshes the list.
        /// </summary>
        private void OpenLiveTest()
        {
            List<LiveApi.TestInfo> tests;
            using (BusyOverlay.Show(this, "Live Test देखे जा रहे हैं…"))
            {
                List<LiveApi.TestInfo> got = null;
                // Same wait pattern as the manual update check: the worker thread runs the call
                // and the UI pumps messages until it ends.
                System.Threading.Thread t = new System.Threading.Thread(delegate() { got = LiveApi.List(); });
                t.IsBackground = true;
                t.Start();
                while (t.IsAlive)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(40);
                }
                // A failed or null list becomes empty, so the list dialog still opens and can show
                // that there is nothing available.
                tests = got ?? new List<LiveApi.TestInfo>();
            }
            LiveApi.TestInfo chosen = null;
            using (LiveTestListForm lf = new LiveTestListForm(tests))
            {
                lf.ShowDialog(this);
                chosen = lf.Chosen;
            }
            // Without a choice the method returns before the try, so the clean-up in finally runs
            // only after a test was opened.
            if (chosen == null) return;
            try
            {
                using (LiveTestForm tf = new LiveTestForm(chosen))
                    tf.ShowDialog(this);
            }
            catch (Exception ex)
            {
                try { DialogRescue.Log("live test fail: " + ex.Message); } catch { }
                MessageBox.Show(this, "Live Test में कुछ गड़बड़ हुई: " + ex.Message, "Live Test",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // This always runs after a live test, even one that threw. InputLock is stopped,
                // the launcher is brought forward and the counts are refreshed.
                try { InputLock.Stop(); } catch { }
                Activate();
                RefreshAfterTest();
            }
        }

        // अपने टेस्ट के लिए: content वाली, दिखने लायक और खुली exercises (typing + Word/Excel/PowerPoint)।
        private List<ExerciseInfo> CustomPool()
        {
            // Like PracticePool, but it also accepts "ppt" exercises with content. The id,
            // visibility and licence filters run first so excluded entries skip the type checks.
            List<ExerciseInfo> pool = new List<ExerciseInfo>();
            bool lic = Licensed();
            foreach (ExerciseInfo e in _exercises)
            {
                if (e == null || e.id <= 0 || !Visible_(e) || !(e.is_free || lic)) continue;
                bool isTyping = e.type == "typing_en" || e.type == "typing_hi";
                // Office types need HasContent. Typing types need a non-blank first paragraph. Any
                // other type is never added.
                bool isOffice = e.type == CatWord || e.type == CatExcel || e.type == "ppt";
                if (isTyping && e.paragraphs != null && e.paragraphs.Count > 0 && !string.IsNullOrWhiteSpace(e.paragraphs[0]))
                    pool.Add(e);
                else if (isOffice && e.HasContent)
                    pool.Add(e);
            }
            return pool;
        }

        /// <summary>
        /// Opens the custom test builder. If it returns a test and its start data, the test runs in
        /// LiveTestForm.
        /// </summary>
        private void OpenCustomTest()
        {
            LiveApi.TestInfo test = null;
            LiveApi.StartInfo start = null;
            using (CustomTestForm cf = new CustomTestForm(CustomPool()))
            {
                // Cancel or any non-OK result ends the flow before anything is started.
                if (cf.ShowDialog(this) != DialogResult.OK) return;
                test = cf.ChosenTest;
                start = cf.ChosenStart;
            }
            // OK without both pieces of data is treated like a cancel.
            if (test == null || start == null) return;
            try
            {
                using (LiveTestForm tf = new LiveTestForm(test, start))
                    tf.ShowDialog(this);
            }
            catch (Exception ex)
            {
                try { DialogRescue.Log("my test fail: " + ex.Message); } catch { }
                MessageBox.Show(this, "Test में कुछ गड़बड़ हुई: " + ex.Message, "Create Your Own Test",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                try { InputLock.Stop(); } catch { }
                // The shared mode label is set back to "Live Test" after a custom test, so a later
                // live test shows the right name.
                LiveUi.ModeName = "Live Test";
                Activate();
                RefreshAfterTest();
            }
        }

        /// <summary>
        /// Shows a fixed usage guide. The text is not built from exam rules, so it does not follow
        /// changes to the rules.
        /// </summary>
        private void ShowGuide()
        {
            MessageBox.Show(this,
                "0. ऊपर \"EXAM ▾ बदलें\" से अपना exam चुनें — उसी की exercises और नियम लगेंगे।\n" +
                "1. ऊपर से category चुनें — Word, Excel या Typing Speed Test।\n" +
                "2. नई exercises लाने के लिए internet on करके \"Update Exercises\" दबाएँ।\n" +
                "3. किसी भी exercise पर \"Start Test\" दबाएँ।\n\n" +
                "Word / Excel (Efficiency):\n" +
                "• असली MS Word/Excel खुलता है, ऊपर question और timer दिखता है।\n" +
                "• Marking: Q1-7 = 1 अंक · Q8-13 = 2 अंक · Q14-15 = 3 अंक (कुल 25) · pass 9\n\n" +
                "Typing Speed Test (नीचे RSSB LDC के नियम — दूसरे exam में उसी exam के नियम लगते हैं):\n" +
                "• English: हर सही word = 0.05 अंक (500 words = 25)\n" +
                "• हिंदी: हर सही शब्द = 0.0625 अंक (400 शब्द = 25)\n" +
                "• 10 मिनट · pass 9 · space दबाते ही word lock हो जाता है\n\n" +
                "Paid exercises unlock करने के लिए \"Buy Now\" → plan → payment,\n" +
                "फिर मिली key को \"Activate\" में डालें।",
                "Guide", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Opens a web or mailto link with the shell's default handler. If nothing can handle the
        /// link, the exception is swallowed and nothing happens.
        /// </summary>
        private static void OpenUrl(string url)
        {
            try { System.Diagnostics.Process.Start(url); } catch { }
        }

        // फ़ॉर्म थोड़ी देर बाद dispose; Office की सफ़ाई अलग STA थ्रेड पर।
        private void CleanupLater(Action cleanup, Form form)
        {
            // The job always disposes the form first. When a cleanup action is given, it runs on a
            // new background STA thread and its duration is logged.
            Action job = delegate
            {
                try { if (form != null) form.Dispose(); } catch { }
                if (cleanup == null) return;
                try
                {
                    System.Threading.Thread t = new System.Threading.Thread(delegate()
                    {
                        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                        try { cleanup(); } catch { }
                        Log("office band hone me = " + sw.ElapsedMilliseconds + " ms");
                    }) { IsBackground = true };
                    // An STA thread is set so the Office clean-up work runs in a single-threaded
                    // COM apartment.
                    t.SetApartmentState(System.Threading.ApartmentState.STA);
                    t.Start();
                }
                catch
                {
                    // If the thread cannot be created or started, the clean-up runs inline on the
                    // calling thread instead.
                    try { cleanup(); } catch { }
                }
            };
            // The job is queued so RunPendingCleanup, called before the next test or on close, can
            // run it early.
            _pendingCleanup.Add(job);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 250 };
            timer.Tick += delegate
            {
                timer.Stop();
                timer.Dispose();
                // Remove succeeds only if no one has run the job yet. The timer and
                // RunPendingCleanup therefore run each job at most once.
                if (_pendingCleanup.Remove(job)) job();
            };
            timer.Start();
        }

        /// <summary>
        /// Runs every queued job right away, in the order queued.
        /// </summary>
        private void RunPendingCleanup()
        {
            // The queue is copied and cleared first. Jobs that are already running are no longer
            // in the list, so their timers find nothing to remove.
            Action[] jobs = _pendingCleanup.ToArray();
            _pendingCleanup.Clear();
            foreach (Action job in jobs)
            {
                try { job(); } catch { }
            }
        }

        /// <summary>
        /// Tells ResultForm the current exam's marks scheme, pass mark, partial marks, negative
        /// marking and guide flag before an Office test. On any error it resets to the defaults.
        /// </summary>
        private void UseExamScheme()
        {
            try
            {
                ExamInfo exam = ExamCatalog.Current;
                // StartTest resets this in its finally block, so the exam settings apply only
                // during the test that set them.
                ResultForm.UseExam(exam.Scheme(), exam.EfficiencyPass);
                ExamEfficiencyRules eff = exam.Eff;
                ResultForm.UseExamExtra(string.Equals(eff.@partial, "per_check", StringComparison.OrdinalIgnoreCase),
                    eff.negative, eff.show_guide);
            }
            catch { ResultForm.ResetExam(); }
        }

        // exam की question_limit हो तो पहले उतने ही प्रश्न (q_no) रखें।
        private static List<QuestionSpec> LimitSpecs(List<QuestionSpec> specs)
        {
            // A missing exam or missing settings make the limit 0, which returns the specs
            // unchanged.
            int limit = 0;
            try { limit = ExamCatalog.Current.Eff.question_limit; }
            catch { limit = 0; }
            // A null list is returned as is, whatever the limit.
            if (specs == null || limit <= 0) return specs;
            // The first `limit` distinct question numbers are kept, in the order they appear,
            // together with every spec that shares one of those numbers. Null specs are dropped.
            HashSet<int> seen = new HashSet<int>();
            List<QuestionSpec> kept = new List<QuestionSpec>();
            foreach (QuestionSpec q in specs)
            {
                if (q == null) continue;
                if (!seen.Contains(q.q_no))
                {
                    // Example with limit 2 and q_no 1, 1, 2, 3: the result keeps 1, 1, 2. Number 3
                    // is dropped because two numbers are already taken.
                    if (seen.Count >= limit) continue;
                    seen.Add(q.q_no);
                }
                kept.Add(q);
            }
            return kept;
        }

        /// <summary>
        /// The Kruti mode is on unless the exam's word_font is "unicode" in any letter case.
        /// Missing settings also leave it on.
        /// </summary>
        private static bool WantKruti()
        {
            try
            {
                return !string.Equals(ExamCatalog.Current.Eff.word_font, "unicode", StringComparison.OrdinalIgnoreCase);
            }
            catch { return true; }
        }

        /// <summary>
        /// Fetches the exam list in the background at start-up and applies it on the UI thread. The
        /// list is re-rendered only when Apply reports a change, and the exam prompt may follow.
        /// </summary>
        private void StartExamRefresh()
        {
            try
            {
                new System.Threading.Thread(delegate()
                {
                    List<ExamInfo> fresh = null;
                    System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                    // On failure the exam catalogue keeps whatever it held before.
                    try { fresh = Api.Exams(Licensing.ProductId); }
                    catch (Exception ex)
                    {
                        Log("server: exams FAIL " + sw.ElapsedMilliseconds + " ms — " + ex.Message);
                        return;
                    }
                    Log("server: exams = " + sw.ElapsedMilliseconds + " ms (" + (fresh == null ? "abhi nahi" : fresh.Count.ToString()) + ")");
                    // A null list is logged as "not yet" and nothing is applied.
                    if (fresh == null) return;
                    try
                    {
                        if (IsDisposed || !IsHandleCreated) return;
                        BeginInvoke(new Action(delegate()
                        {
                            if (IsDisposed) return;
                            // Apply returns whether anything changed. An unchanged list skips the
                            // costly full render.
                            if (ExamCatalog.Apply(fresh)) RenderAll();
                            // The picker is offered after the catalogue is current, so it lists
                            // the fresh exams.
                            MaybeAskExam();
                        }));
                    }
                    catch { }
                }) { IsBackground = true }.Start();
            }
            catch { }
        }

        // एक से ज़्यादा exam हों और अभी तक चुना न गया हो तो एक बार पूछें।
        private void MaybeAskExam()
        {
            // The picker is shown at most once, only when there are at least two exams to choose
            // from and no exam has been chosen yet.
            if (_askedExam || ExamCatalog.HasChoice || ExamCatalog.All.Count < 2) return;
            // The picker does not pop up while the window is hidden or while another window, such
            // as a running test, has focus.
            if (!Visible || (!ContainsFocus && Form.ActiveForm != this)) return;
            _askedExam = true;
            OpenExamPicker();
            // If the user cancelled, the current exam is selected anyway, so the choice is
            // recorded.
            if (!ExamCatalog.HasChoice) ExamCatalog.Select(ExamCatalog.Current.code);
        }

        /// <summary>
        /// Shows the exam picker with the current exam preselected. A choice switches the exam and
        /// redraws with the tab and search reset.
        /// </summary>
        private void OpenExamPicker()
        {
            using (ExamPickerForm f = new ExamPickerForm(ExamCatalog.All, ExamCatalog.Current.code))
            {
                // Cancel, or OK with an empty code, changes nothing and skips the re-render.
                if (f.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(f.ChosenCode)) return;
                ExamCatalog.Select(f.ChosenCode);
            }
            // The search box text is not touched here, only the stored filter, so the box may
            // still show the old term until it is edited.
            _tab = "all";
            _search = "";
            RenderAll();
        }

        /// <summary>
        /// Runs one practice test modally and handles what follows: recording progress, restoring
        /// the window and closing Office. It takes one of three paths: typing, Excel or Word.
        /// </summary>
        private void StartTest(ExerciseInfo ex, int minutes)
        {
            // Office clean-up from a previous test is finished first, behind an overlay, so two
            // Office sessions are not in teardown and startup at once.
            if (_pendingCleanup.Count > 0)
            {
                using (BusyOverlay.Show(this, "पिछला test बंद हो रहा है…"))
                {
                    try { RunPendingCleanup(); } catch { }
                }
            }

            if (ex.type == "typing_en" || ex.type == "typing_hi")
            {
                // A typing test needs a downloaded passage. A locked placeholder with no text only
                // gets a message.
                if (ex.paragraphs == null || ex.paragraphs.Count == 0 || string.IsNullOrWhiteSpace(ex.paragraphs[0]))
                {
                    MessageBox.Show(this, "इस typing test का passage अभी download नहीं हुआ।\nInternet on करके \"Update Exercises\" दबाएँ।",
                        "Content not downloaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The paragraphs are joined into one passage with spaces, the same way the row's
                // word count is computed.
                string passage = string.Join(" ", ex.paragraphs.ToArray());
                TypingGrader.Rules typingRules = null;
                // Without exam typing rules the form receives null and uses its own defaults.
                // Hindi Unicode is on only when the rules say so.
                try { typingRules = ExamCatalog.Current.TypingRules(); }
                catch { typingRules = null; }
                TypingTestForm tf = new TypingTestForm(minutes, ex.title, passage, ex.type == "typing_hi",
                    typingRules != null && typingRules.UnicodeHindi);
                tf.ExerciseId = ex.id;
                tf.Rules = typingRules;
                tf.ShowDialog(this);
                // The progress mode is "drill" only for id int.MinValue and "practice" otherwise.
                ProgressStore.RecordTyping(tf.LiveReport, ex.id, ex.title, ex.id == int.MinValue ? "drill" : "practice");
                RefreshAfterTest();
                // The typing test uses no Office, so only the form is disposed, 250 ms later
                // through the clean-up queue.
                CleanupLater(null, tf);
                return;
            }

            if (ex.type == CatExcel)
            {
                List<string> sheetRows;
                List<ExcelDynamicGrader.ExcelQuestion> excelQuestions;
                // The built-in Excel exercise (id -1) always uses the fixed question bank, and the
                // exam's question limit is not applied to it.
                if (ex.id == -1)
                {
                    sheetRows = new List<string>(ExcelQuestionBank.Rows);
                    excelQuestions = ExcelDynamicGrader.Build(ExcelQuestionBank.Specs());
                }
                else if (ex.HasContent)
                {
                    // Downloaded Excel content uses the exercise's rows and its questions trimmed
                    // by the exam's question limit.
                    sheetRows = ex.paragraphs;
                    excelQuestions = ExcelDynamicGrader.Build(LimitSpecs(ex.questions));
                }
                else
                {
                    MessageBox.Show(this, "इस exercise का content अभी download नहीं हुआ।\nInternet on करके \"Update Exercises\" दबाएँ।",
                        "Content not downloaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The launcher is minimised during the test and restored afterwards to the state
                // it had before, for example maximised.
                FormWindowState prevState = WindowState;
                WindowState = FormWindowState.Minimized;
                UseExamScheme();   // question cards show the exam's marks
                ExcelTestForm xf = new ExcelTestForm(minutes, ex.title, sheetRows, excelQuestions);
                xf.ExerciseId = ex.id;
                try
                {
                    xf.ShowDialog(this);
                    // The specs passed here match the ones the test was built from, so results
                    // line up with questions. The mode is "smart" when the exercise carries
                    // Origins.
                    ProgressStore.RecordOffice(true, ex.id, ex.title, ex.Origins != null ? "smart" : "practice",
                        ex.id == -1 ? ExcelQuestionBank.Specs() : LimitSpecs(ex.questions),
                        xf.LiveResults, xf.LiveDetails, new Func<int, double>(ResultForm.MarksFor), ex.Origins);
                }
                finally { ResultForm.ResetExam(); }
                // The window is restored and activated before the overlay is shown, so the overlay
                // appears on a visible form.
                WindowState = prevState;
                Activate();
                using (BusyOverlay.Show(this, "MS Excel बंद हो रहा है…"))
                {
                    // Pending jobs run first, then Excel is closed and the form disposed
                    // synchronously, with the overlay showing while this happens.
                    try { RunPendingCleanup(); } catch { }
                    try { xf.CleanupExcel(); } catch { }
                    try { xf.Dispose(); } catch { }
                }
                RefreshAfterTest();
                return;
            }

            List<string> paragraphs;
            List<Question> wordQuestions;
            // The built-in Word exercise (id 0) uses the fixed paragraphs and questions. It
            // records null specs, while downloaded exercises record their limited specs.
            if (ex.id == 0)
            {
                paragraphs = new List<string>(QuestionBank.Paragraphs);
                wordQuestions = QuestionBank.WordExercise1();
            }
            else if (ex.HasContent)
            {
                paragraphs = ex.paragraphs;
                wordQuestions = DynamicGrader.Build(LimitSpecs(ex.questions));
            }
            else
            {
                MessageBox.Show(this, "इस exercise का content अभी download नहीं हुआ।\nInternet on करके \"Update Exercises\" दबाएँ।",
                    "Content not downloaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The Word path follows the Excel path: minimise, apply the exam scheme, run modally,
            // record progress, reset, restore, then close Word behind an overlay.
            FormWindowState state = WindowState;
            WindowState = FormWindowState.Minimized;
            UseExamScheme();   // question cards show the exam's marks
            TestForm wf = new TestForm(minutes, ex.title, paragraphs, wordQuestions);
            wf.ExerciseId = ex.id;
            // The Kruti setting is switched per exam only for the Word test. The finally block
            // sets it back to true so later tests start with the default.
            KrutiWord.Enabled = WantKruti();
            try
            {
                wf.ShowDialog(this);
                // Progress is recorded inside the try, so ResetExam and the Kruti reset run even
                // if recording throws.
                ProgressStore.RecordOffice(false, ex.id, ex.title, ex.Origins != null ? "smart" : "practice",
                    ex.id == 0 ? null : LimitSpecs(ex.questions),
                    wf.LiveResults, wf.LiveDetails, new Func<int, double>(ResultForm.MarksFor), ex.Origins);
            }
            finally
            {
                ResultForm.ResetExam();
                KrutiWord.Enabled = true;
            }
            WindowState = state;
            Activate();
            using (BusyOverlay.Show(this, "MS Word बंद हो रहा है…"))
            {
                try { RunPendingCleanup(); } catch { }
                try { wf.CleanupWord(); } catch { }
                try { wf.Dispose(); } catch { }
            }
            RefreshAfterTest();
        }

        /// <summary>
        /// Returns whether a valid licence is active. Callers must clear the cache after changing
        /// _license, or may see the old answer for up to 30 s.
        /// </summary>
        private bool Licensed()
        {
            // हर paint पर लाइसेंस जाँच महँगी — 30 सेकंड तक cached नतीजा।
            if ((DateTime.Now - _licCheckedAt).TotalSeconds > 30)
            {
                // A null licence counts as unlicensed. Example: if the check ran at 10:00:00,
                // calls until 10:00:30 reuse the result and the next call rechecks. Resetting to
                // MinValue forces an immediate recheck.
                _licCache = _license != null && Licensing.LocalValid(_license);
                _licCheckedAt = DateTime.Now;
            }
            return _licCache;
        }

        /// <summary>
        /// Writes a diagnostic line through DialogRescue and ignores any failure, so logging can
        /// never break the UI or a background thread.
        /// </summary>
        private static void Log(string msg)
        {
            try { DialogRescue.Log(msg); } catch { }
        }

        /// <summary>
        /// Sets the timestamp back to MinValue so the next Licensed() call recomputes instead of
        /// using the cached value.
        /// </summary>
        private void InvalidateLicenceCache() { _licCheckedAt = DateTime.MinValue; }

        /// <summary>
        /// DoubleBuffered is a protected property, so it is set through reflection. This cuts
        /// flicker on the custom-painted panels. Failures are ignored and the control stays
        /// single-buffered.
        /// </summary>
        private static void NoFlicker(Control c)
        {
            try { typeof(Control).GetProperty("DoubleBuffered",
                BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, true, null); }
            catch { }
        }

        // render के दौरान फ़ॉर्म का redraw रोकें (nested calls गिने जाते हैं)।
        private void FreezeDrawing()
        {
            try
            {
                // Only the first, outermost call stops redraw. For example, RenderAll's freeze
                // plus a nested freeze raises the depth to 2 with one WM_SETREDRAW message.
                if (_freezeDepth++ > 0) return;
                // Before the handle exists nothing is drawn anyway, but the depth is still counted
                // so the calls stay balanced.
                if (IsHandleCreated) SendMessageRedraw(Handle, WM_SETREDRAW, false, IntPtr.Zero);
            }
            catch { }
        }

        private void ThawDrawing()
        {
            try
            {
                // Only the Thaw that brings the depth back to zero turns redraw on again.
                if (--_freezeDepth > 0) return;
                // An extra Thaw would make the depth negative. Setting it to zero keeps the next
                // Freeze working as an outermost call.
                _freezeDepth = 0;
                if (IsHandleCreated)
                {
                    SendMessageRedraw(Handle, WM_SETREDRAW, true, IntPtr.Zero);
                    // Turning redraw back on does not repaint anything by itself. Invalidate(true)
                    // repaints the form and every child changed while redraw was off.
                    Invalidate(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// SendMessage from user32 is declared with a bool wParam, so true and false map to
        /// WM_SETREDRAW's on and off flag.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessageRedraw(IntPtr hWnd, int msg, bool wParam, IntPtr lParam);
    }
}
