/*
 * Runs a timed Excel exam. On Shown, it starts Excel through late-bound COM, fills a one-sheet
 * workbook with the given rows, and either lays Excel frameless over the host panel (overlay mode)
 * or places it in its own window beside a narrow always-on-top strip (separate mode, fixed at
 * construction from AppSettings). Several WinForms timers share the UI thread: a countdown that
 * auto-submits at zero, a dialog watcher, and short settle and debounce timers that keep
 * re-placing the Excel window. SubmitExam grades every question against the worksheet once, then
 * either records the score and shows ResultForm, or hands the marks back through the Live
 * properties, and finally closes the form. FormClosing sets _closing first, and every timer and
 * positioning routine checks that flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace ObdeLor.OfficeTrainer
{
    // Excel exam: Excel sits over the host area of this window (or in its own window
    // beside a narrow strip), with a countdown timer, auto-submit and recorded marks.
    internal sealed class ExcelTestForm : Form
    {
        /// <summary>
        /// Time limit in whole minutes. It sets the starting countdown, the initial timer label and
        /// LimitMinutes in the result details.
        /// </summary>
        private readonly int _minutes;
        /// <summary>
        /// Each question is graded against _ws in SubmitExam. _rows is written into that sheet at
        /// startup, before Excel is shown.
        /// </summary>
        private readonly List<ExcelDynamicGrader.ExcelQuestion> _questions;
        private readonly List<string> _rows;
        private readonly string _title;

        /// <summary>
        /// Counts down once per tick until _deadline is set. After that, each tick recomputes it
        /// from the wall clock, so it never drifts.
        /// </summary>
        private int _secondsLeft;
        private int _qIndex;
        private Label _timerLabel;
        private Panel _host; // embedded area (right panel)
        private Timer _timer;
        /// <summary>
        /// Late-bound COM objects for the Excel application, the workbook and its single worksheet.
        /// CleanupExcel clears _xl and _wb.
        /// </summary>
        private object _xl, _wb, _ws;
        /// <summary>
        /// Set once grading starts, so the timer's auto-submit and the button cannot both grade and
        /// record.
        /// </summary>
        private bool _submitted;
        /// <summary>
        /// True only in overlay mode after Excel's window handle was found and restyled. It gates
        /// the WM_ACTIVATE forwarding and PositionExcelOverHost.
        /// </summary>
        private bool _embedded;

        // Question list
        private FlowLayoutPanel _qList;
        /// <summary>
        /// Arrays parallel to _questions, indexed by question position. They are filled in BuildUi
        /// and resized in FitQuestionCards.
        /// </summary>
        private Panel[] _qCards;
        private Label[] _qHeads, _qTexts;
        private Panel _bottomBar;
        private static readonly Font FHead = new Font("Segoe UI", 8.8f, FontStyle.Bold);
        private static readonly Font FBody = new Font("Segoe UI", 10f);

        // Separate window mode: a PATTI (strip) on the left, Excel in its own window next to it
        private const int StripWidth = 320;
        /// <summary>
        /// COM placement in points happens once and only after all four setters succeed. Later
        /// placements use MoveWindow alone.
        /// </summary>
        private bool _comPlaced;
        /// <summary>
        /// Re-entrancy flag. Moving windows can raise Resize, which would call
        /// PositionExcelBesideStrip again while it is still running.
        /// </summary>
        private bool _placing;
        /// <summary>
        /// Debounce timer for separate-mode resizes. It is created lazily in ResizeExcelWindow and
        /// disposed on close or when the result is shown.
        /// </summary>
        private Timer _repos;

        /// <summary>
        /// The first thing FormClosing sets. Every timer tick and placement routine returns early
        /// once it is true.
        /// </summary>
        private bool _closing;
        private IntPtr _xlHwnd = IntPtr.Zero;
        private int _xlPid;
        /// <summary>
        /// True when an Excel process existed before this form started one. In that case
        /// CleanupExcel never kills by process id.
        /// </summary>
        private bool _xlWasRunning;
        /// <summary>
        /// Delegates are kept in fields so the garbage collector cannot collect them while native
        /// enumeration is still calling back into them.
        /// </summary>
        private NativeMethods.EnumWindowsDelegate _enumChildCb;
        private IntPtr _foundDocWnd;
        private Timer _dlgWatch;
        private NativeMethods.EnumWindowsDelegate _dlgFindCb;
        /// <summary>
        /// Both stay MinValue until the Shown handler starts the countdown. The timer tick tests
        /// _deadline against MinValue to pick its counting method.
        /// </summary>
        private DateTime _startedAt = DateTime.MinValue;
        private DateTime _deadline = DateTime.MinValue;
        /// <summary>
        /// Read once, so the layout mode cannot change during an exam.
        /// </summary>
        private readonly bool _separate = AppSettings.SeparateWindow;
        /// <summary>
        /// Shared across watcher ticks and passed to DialogRescue.Tick each time.
        /// </summary>
        private readonly HashSet<IntPtr> _seenDialogs = new HashSet<IntPtr>();
        /// <summary>
        /// The value -1 is HWND_TOPMOST for SetWindowPos, which keeps the strip above non-topmost
        /// windows.
        /// </summary>
        private static readonly IntPtr HwndTopmost = new IntPtr(-1);

        private const int WM_ACTIVATE = 0x0006;
        private const int GWL_STYLE = -16;
        private const int GWL_OWNER = -8;
        /// <summary>
        /// Caption, frame, sizing and system-menu style bits. Removing them turns Excel's main
        /// window into a bare rectangle for overlay mode.
        /// </summary>
        private const long WS_OVERLAPPEDWINDOW = 0x00CF0000L;
        private const long WS_VISIBLE = 0x10000000L;
        private const uint SWP_RAISE_FLAGS = 0x0053; // NOSIZE | NOMOVE | NOACTIVATE | SHOWWINDOW
        private const int XL_NORMAL = -4143;

        /// <summary>
        /// Key under which ScoreStore records the score. It stays int.MinValue unless a caller
        /// assigns it.
        /// </summary>
        public int ExerciseId = int.MinValue;

        // Live mode: submit button hidden, marks handed back instead of recorded
        public bool LiveMode { get; set; }
        /// <summary>
        /// Filled by SubmitExam. In live mode they are the only output; in normal mode they are set
        /// as well, alongside the recorded score.
        /// </summary>
        public double LiveMarks { get; set; }
        public List<bool> LiveResults { get; private set; }
        public List<string> LiveQuestionTexts { get; private set; }
        public ResultDetails LiveDetails { get; private set; }
        public bool LiveByTimer { get; private set; }

        /// <summary>
        /// Only builds the UI here. Excel is started later, in the Shown handler, so that the
        /// window and its busy overlay are already on screen.
        /// </summary>
        public ExcelTestForm(int minutes, string title, List<string> rows, List<ExcelDynamicGrader.ExcelQuestion> questions)
        {
            _minutes = minutes;
            _title = title;
            _rows = rows;
            _questions = questions;
            CrashLog.Install();

            // For example, 30 minutes gives 1800 seconds. This is also the span that sets
            // _deadline when the exam starts.
            _secondsLeft = minutes * 60;
            Text = "ObdeLor Efficiency Software — " + title;
            StartPosition = FormStartPosition.CenterScreen;
            // Separate mode makes this form a manually placed, non-maximizable, topmost tool
            // window at least StripWidth wide.
            if (_separate)
            {
                // A thin control PATTI; the Excel app gets its OWN window.
                StartPosition = FormStartPosition.Manual;
                WindowState = FormWindowState.Normal;
                FormBorderStyle = FormBorderStyle.SizableToolWindow;
                MaximizeBox = false;
                TopMost = true;
                MinimumSize = new Size(StripWidth, 400);
            }
            else
            {
                WindowState = FormWindowState.Maximized;
                MinimumSize = new Size(1000, 680);
            }
            BackColor = Color.FromArgb(240, 242, 246);
            // A missing or unreadable icon file is ignored, and the default icon stays.
            try { Icon = new Icon("app.ico"); } catch { }

            BuildUi();
            // Must run after BuildUi because it hides the _host panel that BuildUi creates.
            if (_separate) ApplyStripLayout();

            // The order matters. TryEmbedExcel needs _xl from StartExcelAndSheet, and it sets
            // _xlHwnd and _xlPid, which CtrlGuard and BringOfficeToFront then use. The countdown
            // starts only after Excel is ready, so startup time is not taken from the exam.
            Shown += delegate
            {
                // Show a busy screen while the questions open in Excel.
                BusyOverlay busy = BusyOverlay.Show(this, "MS Excel खुल रहा है…");
                try
                {
                    StartExcelAndSheet();
                    TryEmbedExcel();
                    CtrlGuard.Start(true, new int[] { _xlPid });
                    ShowQuestion(0);                 // show first question
                    // Deferred with BeginInvoke so the raise happens after this handler returns
                    // and pending messages have been handled.
                    BeginInvoke((Action)BringOfficeToFront);
                    _timer.Start();
                    _startedAt = DateTime.Now;
                    // A wall-clock deadline means late or missed timer ticks cannot lengthen the
                    // exam.
                    _deadline = _startedAt.AddSeconds(_secondsLeft);
                    if (_separate)
                    {
                        // Place Excel beside the strip a couple more times while it settles
                        Timer fix = new Timer { Interval = 700 };
                        int runs = 0;
                        fix.Tick += delegate
                        {
                            runs++;
                            if (_closing || IsDisposed || runs > 2)
                            {
                                try { fix.Stop(); fix.Dispose(); } catch { }
                                return;
                            }
                            PositionExcelBesideStrip();
                        };
                        fix.Start();
                    }
                }
                catch (Exception ex)
                {
                    // On any startup failure the error is shown and the form closes. FormClosing
                    // then stops whatever timers exist.
                    try { busy.Dispose(); } catch { }
                    OfficeStarter.ShowError(this, ex, OfficeStarter.App.Excel);
                    Close();
                }
                finally
                {
                    // Runs on both paths, so the overlay is disposed even on success. Errors from
                    // disposing it again are swallowed.
                    try { busy.Dispose(); } catch { }
                    Cursor = Cursors.Default;
                }
            };

            FormClosing += delegate(object s, FormClosingEventArgs e)
            {
                _closing = true; // stop all resize / focus polling first
                try { CtrlGuard.Stop(); } catch { }
                // Re-enables the form in case something left it disabled while it closes.
                Enabled = true;

                // Clear Excel's owner so it no longer hangs off this window.
                try
                {
                    // Removing the owner stops Excel from following this window when it is hidden
                    // or destroyed just below.
                    if (_xlHwnd != IntPtr.Zero)
                        NativeMethods.SetWindowLong(_xlHwnd, GWL_OWNER, IntPtr.Zero);
                }
                catch { }

                // Each timer is stopped, disposed and nulled separately, so one failure does not
                // leave the others running.
                try { if (_timer != null) { _timer.Stop(); _timer.Dispose(); _timer = null; } } catch { }
                try { if (_dlgWatch != null) { _dlgWatch.Stop(); _dlgWatch.Dispose(); _dlgWatch = null; } } catch { }
                try { if (_repos != null) { _repos.Stop(); _repos.Dispose(); _repos = null; } } catch { }

                // Hide this window right away.
                try { Opacity = 0; Hide(); } catch { }
            };

            // In separate mode ResizeExcelWindow only restarts the debounce. In overlay mode it
            // moves Excel immediately.
            Resize += delegate
            {
                if (!_closing && !IsDisposed) ResizeExcelWindow();
            };
            // Only overlay mode follows moves. In separate mode Excel is placed from the screen
            // working area, not from this window's position.
            Move += delegate
            {
                if (!_closing && !IsDisposed && !_separate) PositionExcelOverHost();
            };
        }

        // ---------------------------------------------------------------
        // Separate-window mode: patti tall & narrow on the LEFT, Excel big on the right.
        // ---------------------------------------------------------------
        private void ApplyStripLayout()
        {
            // The strip fills the full working-area height at the left edge, StripWidth pixels
            // wide. Excel later takes the rest.
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            if (_host != null) _host.Visible = false;
            Bounds = new Rectangle(wa.Left, wa.Top, StripWidth, wa.Height);
        }

        // Place the Excel app window in the area to the RIGHT of the patti.
        // Placing can fire Resize again, so calls are serialised.
        private void PositionExcelBesideStrip()
        {
            // Returns without doing anything while a placement is already running or the form is
            // closing. The finally block always clears the flag.
            if (_placing || _closing || IsDisposed) return;
            _placing = true;
            try { PositionExcelBesideStripCore(); }
            finally { _placing = false; }
        }

        // COM Left/Top/Width/Height takes POINTS (1/72") — convert screen pixels → points.
        private void PositionExcelBesideStripCore()
        {
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            // Uses the current width rather than StripWidth, so a strip resized by hand moves
            // Excel's left edge to match.
            int stripW = Width;

            if (!_comPlaced)
            {
                try
                {
                    OfficeLate.Set(_xl, "WindowState", XL_NORMAL); // normal first, else Top/Width set fails
                    float dpiX = 96f, dpiY = 96f;
                    // Falls back to 96 DPI if a Graphics object cannot be made.
                    try { using (Graphics g = CreateGraphics()) { dpiX = g.DpiX; dpiY = g.DpiY; } } catch { }
                    // Example: working area Left 0 and strip 320 px at 96 DPI gives 320*72/96 =
                    // 240 points; at 144 DPI it gives 160 points.
                    OfficeLate.Set(_xl, "Left", (double)(wa.Left + stripW) * 72.0 / dpiX);
                    OfficeLate.Set(_xl, "Top", (double)wa.Top * 72.0 / dpiY);
                    // Example: a 1920 px wide area minus a 320 px strip is 1600 px, which is 1200
                    // points at 96 DPI.
                    OfficeLate.Set(_xl, "Width", (double)(wa.Width - stripW) * 72.0 / dpiX);
                    OfficeLate.Set(_xl, "Height", (double)wa.Height * 72.0 / dpiY);
                    // Only reached when all four COM setters succeed. After a failure, the next
                    // call tries the COM placement again.
                    _comPlaced = true;
                }
                catch { }
            }

            try
            {
                if (_xlHwnd != IntPtr.Zero)
                {
                    // Restores Excel first so that a maximized or minimized window accepts the new
                    // pixel bounds.
                    NativeMethods.ShowWindow(_xlHwnd, NativeMethods.SW_RESTORE);
                    NativeMethods.MoveWindow(_xlHwnd, wa.Left + stripW, wa.Top,
                        wa.Width - stripW, wa.Height, true);
                }
            }
            catch { }

            try
            {
                // Snaps the strip back to full working-area height and its current width, then
                // puts it on top again.
                Bounds = new Rectangle(wa.Left, wa.Top, stripW, wa.Height);
                RaiseStrip();
            }
            catch { }
        }

        // ---------------------------------------------------------------
        // Embedded Excel: when the exam window is activated, pass the
        // activation on to Excel and put focus on its cell grid.
        // ---------------------------------------------------------------
        protected override void WndProc(ref Message m)
        {
            // The base call comes first, so the form's own activation handling finishes before
            // Excel is told anything.
            base.WndProc(ref m);
            if (_closing || !_embedded || _xlHwnd == IntPtr.Zero) return;

            if (m.Msg == WM_ACTIVATE)
            {
                // The low word of wParam is the activation state. Zero means the form is being
                // deactivated, so only activation is forwarded.
                if (((int)m.WParam & 0xFFFF) != 0)
                {
                    try
                    {
                        // PostMessage does not wait, so this window's message loop cannot be
                        // blocked by a busy Excel.
                        NativeMethods.PostMessage(_xlHwnd, WM_ACTIVATE, m.WParam, m.LParam);
                        FocusExcelGrid();
                    }
                    catch { }
                }
            }
        }

        // Focus Excel's cell grid (EXCEL7 child window), else Excel's main window.
        private void FocusExcelGrid()
        {
            try
            {
                if (_xlHwnd == IntPtr.Zero) return;
                if (_enumChildCb == null)
                    _enumChildCb = new NativeMethods.EnumWindowsDelegate(EnumChildProc);
                // Cleared before each enumeration so a handle found by an earlier call is not
                // reused.
                _foundDocWnd = IntPtr.Zero;
                NativeMethods.EnumChildWindows(_xlHwnd, _enumChildCb, IntPtr.Zero);
                // Falls back to Excel's main window when no EXCEL7 child was found.
                NativeMethods.SetFocus(_foundDocWnd != IntPtr.Zero ? _foundDocWnd : _xlHwnd);
            }
            catch { }
        }

        private bool EnumChildProc(IntPtr h, IntPtr lp)
        {
            try
            {
                // Class names longer than the 64-character buffer are cut off. Returning false
                // ends the enumeration at the first match.
                StringBuilder cls = new StringBuilder(64);
                NativeMethods.GetClassName(h, cls, cls.Capacity);
                if (cls.ToString() == "EXCEL7") { _foundDocWnd = h; return false; }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Builds the header with the title and timer, one clickable card per question, the submit
        /// bar and the host panel, and sets up the countdown tick handler. Nothing here touches
        /// Excel.
        /// </summary>
        private void BuildUi()
        {
            Panel header = new Panel { Dock = DockStyle.Top, Height = 92, BackColor = Color.FromArgb(16, 92, 52) };
            Label titleLabel = new Label
            {
                Text = _title,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                AutoEllipsis = true,
                Location = new Point(14, 12),
                Size = new Size(292, 24),
                TextAlign = ContentAlignment.MiddleLeft
            };
            _timerLabel = new Label
            {
                Text = "Timer: --:--",
                ForeColor = Color.White,
                BackColor = Color.FromArgb(12, 70, 40),
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                AutoSize = true,
                Padding = new Padding(14, 8, 14, 8),
                Location = new Point(14, 44)
            };
            header.Controls.Add(titleLabel);
            header.Controls.Add(_timerLabel);

            _qList = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                Padding = new Padding(10, 10, 6, 10)
            };
            _qCards = new Panel[_questions.Count];
            _qHeads = new Label[_questions.Count];
            _qTexts = new Label[_questions.Count];

            for (int i = 0; i < _questions.Count; i++)
            {
                // A copy is taken for the click handlers. A C# for-loop variable is shared across
                // iterations, so capturing i would make every card open the last index.
                int idx = i;
                // Marks are looked up by 1-based question number, the same numbering SubmitExam
                // uses to total the score.
                double marks = ResultForm.MarksFor(i + 1);
                Panel card = new Panel
                {
                    BackColor = Color.FromArgb(248, 249, 252),
                    Margin = new Padding(0, 0, 0, 8),
                    Padding = new Padding(10, 8, 10, 10),
                    Cursor = Cursors.Hand
                };
                Label head = new Label
                {
                    Text = "Q" + (i + 1) + "   ·   " + marks.ToString("0.#") + " अंक",
                    AutoSize = true,
                    Font = FHead,
                    ForeColor = Color.FromArgb(16, 92, 52),
                    Location = new Point(10, 8),
                    BackColor = Color.Transparent
                };
                Label body = new Label
                {
                    Text = _questions[i].Text,
                    AutoSize = true,
                    MaximumSize = new Size(200, 0),
                    Font = FBody,
                    ForeColor = Color.FromArgb(28, 34, 52),
                    Location = new Point(10, 28),
                    BackColor = Color.Transparent,
                    UseCompatibleTextRendering = false
                };
                // Clicking the card, its heading or its text all select the same question.
                card.Click += delegate { ShowQuestion(idx); };
                head.Click += delegate { ShowQuestion(idx); };
                body.Click += delegate { ShowQuestion(idx); };
                card.Controls.Add(head);
                card.Controls.Add(body);
                _qCards[i] = card;
                _qHeads[i] = head;
                _qTexts[i] = body;
                _qList.Controls.Add(card);
            }
            // Card sizes are refreshed when the list's handle is created and on every resize,
            // because the wrap width depends on ClientSize.
            _qList.Resize += delegate { FitQuestionCards(); };
            _qList.HandleCreated += delegate { FitQuestionCards(); };

            _bottomBar = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 68,
                BackColor = Color.FromArgb(240, 242, 246),
                Padding = new Padding(12, 10, 12, 12)
            };
            Button submit = new Button
            {
                Text = "SUBMIT TEST",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 92, 52),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            submit.FlatAppearance.BorderSize = 0;
            submit.Click += delegate { SubmitExam(false); };
            // BuildUi runs inside the constructor, before a caller sets LiveMode, so the button is
            // hidden when the form is shown.
            Shown += delegate { if (LiveMode) submit.Visible = false; };
            _bottomBar.Controls.Add(submit);

            // In separate mode the host is created hidden and never added, so no empty area is
            // left for Excel.
            _host = new Panel
            {
                Dock = _separate ? DockStyle.None : DockStyle.Fill,
                Visible = !_separate,
                BackColor = Color.White
            };
            if (!_separate) Controls.Add(_host);
            Controls.Add(_qList);
            Controls.Add(_bottomBar);
            Controls.Add(header);

            // Ticks twice a second, so the label lags the deadline by at most about half a second.
            _timer = new Timer { Interval = 500 };
            _timer.Tick += delegate
            {
                if (_closing || IsDisposed || Disposing || !IsHandleCreated)
                {
                    try { _timer.Stop(); } catch { }
                    return;
                }
                try
                {
                    // Example: 59.2 s left rounds up to 60, shown as 01:00. Once the deadline has
                    // passed, the value is held at 0, not negative.
                    if (_deadline > DateTime.MinValue)
                        _secondsLeft = Math.Max(0, (int)Math.Ceiling((_deadline - DateTime.Now).TotalSeconds));
                    else
                        _secondsLeft--;
                    _timerLabel.Text = string.Format("Timer: {0:00}:{1:00}", _secondsLeft / 60, _secondsLeft % 60);
                    // SubmitExam stops the timer and sets _submitted, so later ticks cannot submit
                    // again.
                    if (_secondsLeft <= 0) SubmitExam(true);
                }
                catch
                {
                    try { _timer.Stop(); } catch { }
                }
            };
            // Before the exam starts the label shows the full limit, for example 45:00.
            _timerLabel.Text = string.Format("Timer: {0:00}:{1:00}", _minutes, 0);
        }

        private void BringOfficeToFront()
        {
            try
            {
                if (_closing || _xlHwnd == IntPtr.Zero) return;
                // Puts Excel at the top of the z-order without moving, sizing or activating it,
                // then requests the foreground.
                NativeMethods.SetWindowPos(_xlHwnd, NativeMethods.HWND_TOP, 0, 0, 0, 0, SWP_RAISE_FLAGS);
                NativeMethods.SetForegroundWindow(_xlHwnd);
                // The strip is raised again last, so Excel coming forward does not cover it.
                RaiseStrip();
            }
            catch { }
        }

        // Keep the patti above everything else.
        private void RaiseStrip()
        {
            try
            {
                if (_closing || IsDisposed || !IsHandleCreated) return;
                TopMost = true;
                // Sets both the TopMost property and a native SetWindowPos, because Excel being
                // brought forward can push the strip down the z-order.
                NativeMethods.SetWindowPos(Handle, HwndTopmost, 0, 0, 0, 0, SWP_RAISE_FLAGS);
            }
            catch { }
        }

        private void FitQuestionCards()
        {
            if (_qList == null || _qCards == null) return;
            try
            {
                // Example: a 300 px list with padding 10+6 gives 300 - 16 - 4 = 280 px cards and
                // 260 px wrapped text.
                int width = _qList.ClientSize.Width - _qList.Padding.Horizontal - 4;
                // Skips layout while the list is still too narrow, for example before its first
                // real size.
                if (width < 120) return;
                _qList.SuspendLayout();
                for (int i = 0; i < _qCards.Length; i++)
                {
                    Panel card = _qCards[i];
                    Label body = _qTexts[i];
                    if (card != null && body != null)
                    {
                        card.Width = width;
                        body.MaximumSize = new Size(width - 20, 0);
                        // The AutoSize label re-wraps to the new MaximumSize, and the card is then
                        // sized to fit it plus 10 px.
                        card.Height = body.Bottom + 10;
                    }
                }
                _qList.ResumeLayout();
            }
            catch { }
        }

        private void ShowQuestion(int idx)
        {
            // Out-of-range indexes and calls made before the cards exist are ignored.
            if (idx < 0 || _qCards == null || idx >= _qCards.Length) return;
            _qIndex = idx;
            for (int i = 0; i < _qCards.Length; i++)
            {
                bool active = i == idx;
                if (_qCards[i] != null)
                    _qCards[i].BackColor = active ? Color.FromArgb(235, 240, 252) : Color.FromArgb(248, 249, 252);
            }
            try { _qList.ScrollControlIntoView(_qCards[idx]); } catch { }
            // Sends focus back to Excel after a card click, so the candidate keeps working in the
            // sheet.
            BeginInvoke((Action)BringOfficeToFront);
        }

        private void StartExcelAndSheet()
        {
            // Runs before the process check, so the "was Excel already running" test is made after
            // that cleanup.
            OfficeStarter.KillHiddenZombies(OfficeStarter.App.Excel);
            // If the process query fails, Excel is treated as already running, so CleanupExcel
            // will not kill by pid.
            try { _xlWasRunning = Process.GetProcessesByName("EXCEL").Length != 0; }
            catch { _xlWasRunning = true; }

            object app = OfficeStarter.Create(OfficeStarter.App.Excel);
            _xl = app;
            // A non-positive LastPid leaves _xlPid at 0 until TryEmbedExcel reads the pid from
            // Excel's window.
            if (OfficeStarter.LastPid > 0) _xlPid = OfficeStarter.LastPid;

            object wb, ws;
            OfficeStarter.AddWorkbook(app, out wb, out ws);
            _wb = wb;
            _ws = ws;

            // Keep only the first worksheet.
            try
            {
                object sheets = OfficeLate.Get(wb, "Worksheets");
                // Deletes the last sheet until one remains, with at most 10 deletions. For
                // example, with 3 sheets it deletes sheet 3, then sheet 2, then stops.
                for (int n = 0; n < 10; n++)
                {
                    object countObj = OfficeLate.Get(sheets, "Count");
                    // A null Count is treated as 1, which ends the loop.
                    int count = countObj == null ? 1 : Convert.ToInt32(countObj);
                    if (count <= 1) break;
                    object last = OfficeLate.Item(sheets, count);
                    if (last == null) break;
                    OfficeLate.Call(last, "Delete");
                }
            }
            catch { }

            try
            {
                // Sets the workbook's Normal style font to Calibri 11 before the rows are written.
                object font = OfficeLate.Get(OfficeLate.Item(OfficeLate.Get(wb, "Styles"), "Normal"), "Font");
                OfficeLate.Set(font, "Name", "Calibri");
                OfficeLate.Set(font, "Size", 11d);
            }
            catch { }

            OfficeStarter.Fill(ws, _rows);
            try { OfficeLate.Call(OfficeLate.Get(ws, "Columns"), "AutoFit"); } catch { }
            try { OfficeLate.Call(ws, "Activate"); } catch { }
            OfficeStarter.ShowExcel(app);
            try { OfficeLate.Call(OfficeLate.Call(ws, "Range", "A1"), "Select"); } catch { }
            OfficeLate.Set(OfficeLate.Get(_xl, "ActiveWindow"), "View", 1);
            // Marks the prefilled workbook as unchanged, so only the candidate's own edits count
            // as unsaved.
            OfficeLate.Set(wb, "Saved", true);
        }

        // Wait up to 5 seconds for Excel's main window to become visible.
        private IntPtr WaitForOfficeWindow()
        {
            // 50 tries at 100 ms each make the 5-second limit. DoEvents keeps this window painting
            // while it waits.
            for (int i = 0; i < 50; i++)
            {
                if (_closing || IsDisposed) return IntPtr.Zero;
                IntPtr h = OfficeLate.Hwnd(_xl);
                if (h != IntPtr.Zero && NativeMethods.IsWindowVisible(h)) return h;
                Application.DoEvents();
                Thread.Sleep(100);
            }
            try { DialogRescue.Log("Excel ki window 5 sec me nahi mili"); } catch { }
            return IntPtr.Zero;
        }

        private void TryEmbedExcel()
        {
            // Separate mode never restyles or owns Excel. It records the handle and pid, places
            // the window, and starts the dialog watcher.
            if (_separate)
            {
                _xlHwnd = WaitForOfficeWindow();
                try
                {
                    uint pid;
                    NativeMethods.GetWindowThreadProcessId(_xlHwnd, out pid);
                    // Replaces any pid from OfficeStarter with the pid of the process that owns
                    // the window actually found.
                    _xlPid = (int)pid;
                }
                catch { }
                _embedded = false;
                DialogRescue.Log("COMPATIBILITY MODE — Excel alag window me");
                PositionExcelBesideStrip();
                StartDialogWatcher();
                return;
            }

            // Excel stays top-level without a frame; the exam window becomes its owner.
            try
            {
                _xlHwnd = WaitForOfficeWindow();
                try
                {
                    uint pid;
                    NativeMethods.GetWindowThreadProcessId(_xlHwnd, out pid);
                    _xlPid = (int)pid;
                }
                catch { }
                // Removes caption and frame styles and keeps the window visible. Setting this form
                // as owner keeps Excel above the exam window in the z-order.
                long style = NativeMethods.GetWindowLong(_xlHwnd, GWL_STYLE).ToInt64();
                style &= ~WS_OVERLAPPEDWINDOW;
                style |= WS_VISIBLE;
                NativeMethods.SetWindowLong(_xlHwnd, GWL_STYLE, new IntPtr(style));
                NativeMethods.SetWindowLong(_xlHwnd, GWL_OWNER, Handle);
                // A zero handle from a timed-out wait leaves _embedded false, which leads to the
                // information message below.
                _embedded = _xlHwnd != IntPtr.Zero;
                DialogRescue.Log("OVERLAY mode — Excel top-level, owner = exam window");
            }
            catch
            {
                _embedded = false;
            }

            if (_embedded)
            {
                PositionExcelOverHost();
                StartDialogWatcher();
                // Re-places Excel at about 600, 1200 and 1800 ms, then stops itself on the fourth
                // tick.
                Timer settle = new Timer { Interval = 600 };
                int runs = 0;
                settle.Tick += delegate
                {
                    runs++;
                    if (_closing || IsDisposed || runs > 3)
                    {
                        try { settle.Stop(); settle.Dispose(); } catch { }
                        return;
                    }
                    PositionExcelOverHost();
                };
                settle.Start();
                return;
            }

            // Reached only when overlay setup failed. Excel stays wherever it opened, and the exam
            // continues.
            MessageBox.Show(this, "Excel window embed नहीं हो पाई (कुछ Office versions इसे block करते हैं)।\nExcel अलग window में खुला रहेगा — exam वैसे ही चलेगा।",
                "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // Watches for Excel dialogs and keeps the exam window usable.
        private void StartDialogWatcher()
        {
            // Without Excel's window handle there is nothing to watch, so no watcher starts.
            if (_xlHwnd == IntPtr.Zero) return;
            DialogRescue.Log("watcher started (embedded=" + _embedded + ")");
            _dlgWatch = new Timer { Interval = 150 };
            _dlgWatch.Tick += delegate
            {
                if (_closing || IsDisposed || Disposing)
                {
                    try { _dlgWatch.Stop(); } catch { }
                    return;
                }
                try
                {
                    // Re-enables the exam window on any tick where it is found disabled.
                    if (!Enabled)
                    {
                        Enabled = true;
                        DialogRescue.Log("exam window wapas enable kiya");
                    }
                }
                catch { }
                try
                {
                    // While an Excel dialog is open the strip drops TopMost so it cannot hide the
                    // dialog. Once no dialog is open, RaiseStrip puts it back on top.
                    bool dialogOpen = DialogRescue.Tick(_xlHwnd, this, _seenDialogs, false);
                    if (dialogOpen && TopMost)
                    {
                        TopMost = false;
                        DialogRescue.Log("dialog khula -> patti ka TopMost hataya");
                    }
                    else if (!dialogOpen)
                    {
                        RaiseStrip();
                    }
                }
                catch { }
            };
            _dlgWatch.Start();
        }

        private void ResizeExcelWindow()
        {
            try
            {
                if (_closing || IsDisposed || Disposing) return;
                if (_separate)
                {
                    // Debounce: place Excel once resizing has paused.
                    if (_repos == null)
                    {
                        _repos = new Timer { Interval = 200 };
                        _repos.Tick += delegate
                        {
                            _repos.Stop();
                            if (!_closing && !IsDisposed) PositionExcelBesideStrip();
                        };
                    }
                    _repos.Stop();
                    _repos.Start();
                    return;
                }
                PositionExcelOverHost();
            }
            catch { }
        }

        private void PositionExcelOverHost()
        {
            try
            {
                if (_closing || IsDisposed || !_embedded) return;
                if (_host == null || _host.IsDisposed || !_host.IsHandleCreated) return;
                if (_xlHwnd == IntPtr.Zero) return;
                // Skips placement when the host is nearly empty, for example while the form is
                // minimized.
                if (_host.ClientSize.Width < 50 || _host.ClientSize.Height < 50) return;
                OfficeLate.Set(_xl, "WindowState", XL_NORMAL);
                // Excel is a top-level window, not a child, so the host's client origin is
                // converted to screen coordinates.
                Point origin = _host.PointToScreen(Point.Empty);
                NativeMethods.MoveWindow(_xlHwnd, origin.X, origin.Y, _host.ClientSize.Width, _host.ClientSize.Height, true);
            }
            catch { }
        }

        private bool _officeCleaned;

        // Close the workbook without saving and quit Excel.
        public void CleanupExcel()
        {
            // Makes cleanup run only once, however many times it is called.
            if (_officeCleaned) return; _officeCleaned = true;

            // Local copies go to the worker thread, and the fields are cleared so other code here
            // no longer sees the Excel objects.
            object wb = _wb, app = _xl;
            _wb = null; _xl = null;
            // Close/Quit run on a side STA thread; wait for them at most 4 seconds.
            ManualResetEvent done = new ManualResetEvent(false);
            // Alerts are turned off, the workbook is closed without saving, Excel is quit and the
            // COM references are released, all on an STA worker thread.
            Thread t = new Thread(delegate()
            {
                OfficeLate.Set(app, "DisplayAlerts", false);
                OfficeLate.Call(wb, "Close", false);
                OfficeLate.Call(app, "Quit");
                try { if (wb != null) Marshal.FinalReleaseComObject(wb); } catch { }
                try { if (app != null) Marshal.FinalReleaseComObject(app); } catch { }
                try { done.Set(); } catch { }
            });
            // A background thread cannot keep the process alive if Excel hangs inside Close or
            // Quit.
            t.IsBackground = true;
            try { t.SetApartmentState(ApartmentState.STA); } catch { }
            t.Start();
            bool closed = false;
            // WaitOne returns false after 4 seconds without the done signal.
            try { closed = done.WaitOne(4000); } catch { }
            // GRACEFUL close ho gaya to process ko MAT maaro (recovery banner se bachao)
            if (!closed && !_xlWasRunning && _xlPid > 0)
            {
                // Reached only for an Excel this form started itself, with a known pid, that did
                // not finish closing in time.
                try
                {
                    Process p = Process.GetProcessById(_xlPid);
                    if (p != null && !p.HasExited) { p.Kill(); try { DialogRescue.Log("excel: 4 sec me band nahi hua -> process band kiya"); } catch { } }
                }
                catch { }
            }
            // Forces collection so any remaining COM wrappers are released promptly.
            try { GC.Collect(); } catch { }
        }

        // Excel ka koi MODAL dialog (SaveChanges-style) abhi khula hai kya?
        // Sirf Excel ke apne process khoojo (title par bharosa nahi).
        private bool _dialogFound;

        private bool IsOfficeDialogOpen()
        {
            try
            {
                if (_xlPid <= 0) return false; // process id pata nahi to koi detection nahi
                // The callback is created once and kept in a field for the same reason as
                // _enumChildCb.
                if (_dlgFindCb == null)
                    _dlgFindCb = new NativeMethods.EnumWindowsDelegate(DialogFindProc);
                _dialogFound = false;
                // Walks all top-level windows. DialogFindProc sets _dialogFound and stops at the
                // first match.
                NativeMethods.EnumWindows(_dlgFindCb, IntPtr.Zero);
                return _dialogFound;
            }
            catch { return false; }
        }

        private bool DialogFindProc(IntPtr h, IntPtr lp)
        {
            try
            {
                // A match needs a visible window owned by Excel's process with the standard Win32
                // dialog class #32770.
                if (!NativeMethods.IsWindowVisible(h)) return true;
                uint pid; NativeMethods.GetWindowThreadProcessId(h, out pid);
                if ((int)pid != _xlPid) return true;
                StringBuilder cls = new StringBuilder(64);
                NativeMethods.GetClassName(h, cls, cls.Capacity);
                if (cls.ToString() == "#32770") { _dialogFound = true; return false; }
            }
            catch { }
            return true;
        }

        private ResultDetails BuildDetails()
        {
            // Version 0 is used if Excel cannot be queried, for example after cleanup.
            int ov = 0;
            try { ov = GradeKit.Version(_xl); } catch { ov = 0; }

            ResultDetails rd = new ResultDetails
            {
                IsExcel = true,
                OfficeVersion = ov,
                StartedAt = _startedAt,
                SubmittedAt = DateTime.Now,
                LimitMinutes = _minutes
            };
            // Guides and outcomes are added in question order, one entry each. A guide is blank
            // when ShowGuide is off, the guide is null, or the guide lookup throws.
            for (int i = 0; i < _questions.Count; i++)
            {
                string g = "";
                try { g = QuestionGuide.ForExcel(_questions[i].Specs, ov); }
                catch { g = ""; }
                rd.Guides.Add(ResultForm.ShowGuide ? (g ?? "") : "");
                rd.Outcomes.Add(_questions[i].Outcomes);
            }
            return rd;
        }

        // Stop watchers and the shortcut guard, and drop TopMost before the result is shown.
        private void PrepareForResult()
        {
            // Stops the watcher and debounce timer so they cannot re-raise the strip or re-enable
            // the form behind the result dialog.
            try { if (_dlgWatch != null) { _dlgWatch.Stop(); _dlgWatch.Dispose(); _dlgWatch = null; } } catch { }
            try { if (_repos != null) { _repos.Stop(); _repos.Dispose(); _repos = null; } } catch { }
            try { CtrlGuard.Stop(); } catch { }
            try { TopMost = false; } catch { }
            try { Enabled = true; } catch { }
        }

        private void SubmitExam(bool byTimer)
        {
            // Re-entrancy guard: submit only once.
            if (_submitted || _closing || IsDisposed || Disposing) return;

            // Excel me koi popup-dialog khula ho (SaveChanges/Save As…) to grading MAT karo.
            if (!byTimer && IsOfficeDialogOpen())
            {
                // Only a manual submit is blocked by an open dialog. A timer submit grades anyway.
                MessageBox.Show(this, "Excel में कोई dialog box अभी खुला है।\nपहले उसे OK/Cancel करके बंद करें, फिर Submit दबाएँ।",
                    "Dialog खुला है", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Set only after the dialog check, so a manual submit that was blocked can be tried
            // again.
            _submitted = true;
            try { if (_timer != null) _timer.Stop(); } catch { }
            List<bool> results = new List<bool>();
            List<string> questionTexts = new List<string>();
            for (int i = 0; i < _questions.Count; i++)
            {
                bool ok;
                // A question whose grading throws counts as wrong, not as an aborted submit.
                try { ok = _questions[i].GradeAll(_ws); }
                catch { ok = false; }
                results.Add(ok);
                questionTexts.Add(_questions[i].Text);
            }
            try
            {
                // per-question share: wrong marks deduct from that question only,
                // never from correctly-typed content of other questions.
                double earned = 0, total = 0;
                // Each question adds its own earned share and its full MarksFor value to total. A
                // negative overall sum, for example -0.5, is clamped to 0 below.
                for (int k = 0; k < results.Count; k++)
                {
                    double m = ResultForm.MarksFor(k + 1); total += m;
                    List<CheckOutcome> outcomes = null;
                    try { outcomes = _questions[k].Outcomes; } catch { outcomes = null; }
                    earned += ResultForm.Earned(k + 1, results[k], outcomes);
                }
                if (earned < 0) earned = 0;

                // Live mode records nothing and shows no result. The caller reads the Live
                // properties after the form closes.
                if (LiveMode)
                {
                    // Live attempt — marks go back to the caller, nothing is recorded.
                    LiveMarks = earned; LiveResults = results; LiveQuestionTexts = questionTexts; LiveByTimer = byTimer;
                    try { LiveDetails = BuildDetails(); } catch { LiveDetails = null; }
                }
                else
                {
                    // The score is recorded before the details are built, so a failure in
                    // BuildDetails cannot lose the recorded marks.
                    ScoreStore.Record(ExerciseId, earned, total);
                    // hover detail ke liye — sirf DISPLAY, score isse ZERO prabhavit
                    ResultDetails rd = null;
                    try { rd = BuildDetails(); } catch { rd = null; }
                    LiveResults = results; LiveQuestionTexts = questionTexts; LiveDetails = rd; LiveByTimer = byTimer;

                    PrepareForResult();
                    // Owned by this form when its handle is still valid, and shown unowned
                    // otherwise.
                    using (ResultForm rf = new ResultForm(_title, byTimer, questionTexts, results, rd))
                    {
                        if (!IsDisposed && !Disposing && IsHandleCreated)
                            rf.ShowDialog(this);
                        else
                            rf.ShowDialog();
                    }
                }
            }
            catch { }

            try
            {
                // Both modes close the form here, and FormClosing then stops the guard and timers
                // and releases Excel's owner link.
                if (!IsDisposed && !Disposing) Close();
            }
            catch { }
        }
    }
}
