/*
 * Runs a timed PowerPoint exam. On first show it starts PowerPoint through the Office helpers and
 * builds a presentation from the supplied rows. It then either lays PowerPoint's main window over
 * the host panel, with this form as its owner, or, in separate-window mode, shrinks this form to a
 * left-hand question strip and moves PowerPoint into the rest of the working area. Timers drive
 * the countdown, a dialog watcher that keeps the form enabled and the strip raised, and short
 * repositioning bursts. Submitting grades each question against the presentation and the slide ids
 * recorded at build time, then either stores the score and shows a ResultForm or, in live mode,
 * leaves the results in the Live properties. CleanupPowerPoint closes and releases the COM objects
 * on a worker thread and may end the PowerPoint process if that stalls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>Embedded PowerPoint exam (Ctrl-lock + marks + result).</summary>
    internal sealed class PptTestForm : Form
    {
        private const int WM_ACTIVATE = 0x0006;
        private const int GWL_STYLE = -16;
        private const int GWL_HWNDPARENT = -8;
        private const int SW_RESTORE = 9;
        /// <summary>
        /// Standard SetWindowPos flags for no size, no move, no activate and show window, so a
        /// z-order change neither resizes the window nor steals focus.
        /// </summary>
        private const uint SWP_NOSIZE_NOMOVE_NOACTIVATE_SHOW = 0x0001 | 0x0002 | 0x0010 | 0x0040;
        /// <summary>
        /// Caption, border and sizing bits cleared from PowerPoint's frame in overlay mode so it
        /// looks like part of the host panel.
        /// </summary>
        private const long WS_OVERLAPPEDWINDOW = 0x00CF0000L;
        private const long WS_VISIBLE = 0x10000000L;

        /// <summary>
        /// The limit as given, used for the first timer text and in ResultDetails; the live
        /// countdown is kept in _secondsLeft.
        /// </summary>
        private readonly int _minutes;
        private int _secondsLeft;
        /// <summary>
        /// The PowerPoint Application, and the presentation built for the exam.
        /// </summary>
        private object _app;
        private object _pres;
        /// <summary>
        /// True only in overlay mode, after the restyling and re-owning succeeded on a non-zero
        /// handle; it gates activation forwarding in WndProc and PositionPptOverHost.
        /// </summary>
        private bool _embedded;

        /// <summary>
        /// Question i is shown in card i and graded in SubmitExam, but its marks are looked up by
        /// the 1-based number i + 1.
        /// </summary>
        private readonly List<PptDynamicGrader.PptQuestion> _questions;
        private readonly List<string> _rows;
        private readonly string _title;
        private int _qIndex;
        private Label _timerLabel;
        private Panel _host;
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Set once grading starts so a second submit, from the button or a later timer tick, is
        /// ignored.
        /// </summary>
        private bool _submitted;
        private FlowLayoutPanel _qList;
        /// <summary>
        /// The three arrays run parallel to _questions and are filled in BuildUi.
        /// </summary>
        private Panel[] _qCards;
        private Label[] _qHeads;
        private Label[] _qTexts;
        private Panel _bottomBar;

        /// <summary>
        /// Must be set before the form is shown. It hides the submit button, and SubmitExam then
        /// fills the Live properties instead of recording the score and showing a ResultForm.
        /// </summary>
        public bool LiveMode { get; set; }
        public double LiveMarks { get; set; }
        /// <summary>
        /// Filled by SubmitExam in both modes, so the caller can read results even outside live
        /// mode.
        /// </summary>
        public List<bool> LiveResults { get; private set; }
        public List<string> LiveQuestionTexts { get; private set; }
        public ResultDetails LiveDetails { get; private set; }
        public bool LiveByTimer { get; private set; }
        /// <summary>
        /// Stays zero until TryEmbedPpt finds the window; most window methods return early while it
        /// is zero.
        /// </summary>
        private IntPtr _pptHwnd = IntPtr.Zero;          // PowerPoint main window

        // ---- separate-window mode layout ----
        private const int StripWidth = 320;           // question strip width on the left
        /// <summary>
        /// Set only after all four COM coordinate writes succeed. Later calls move the window by
        /// Win32 pixels alone; a failed write leaves it false, so the next call retries.
        /// </summary>
        private bool _comPlaced;                // PowerPoint window ki CO-ordinates set hui?
        private bool _placing;                  // PositionPptBesideStrip() vapas-vapas enter na ho

        private IntPtr _foundDocWnd;                    // EnumChildProc() ke paas result store karne ki jagah

        /// <summary>
        /// Passed to ScoreStore.Record when a non-live exam is submitted.
        /// </summary>
        public int ExerciseId = int.MinValue;
        private DateTime _startedAt = DateTime.MinValue;
        /// <summary>
        /// Stays MinValue until the Shown handler sets it; the timer tick uses that as the signal
        /// to count down by decrementing.
        /// </summary>
        private DateTime _deadline = DateTime.MinValue;
        /// <summary>
        /// Ids of the slides that PptDeck built, captured before the candidate edits anything and
        /// handed to each question's grader.
        /// </summary>
        private List<int> _baseIds = new List<int>();
        /// <summary>
        /// Read once when the form is constructed, so the layout mode is fixed for the form's whole
        /// life.
        /// </summary>
        private readonly bool _separate = AppSettings.SeparateWindow;
        /// <summary>
        /// Debounce timer for strip-mode repositioning, created on the first resize.
        /// </summary>
        private System.Windows.Forms.Timer _repos;
        /// <summary>
        /// Set first thing in FormClosing; every timer tick and positioning method checks it and
        /// stops working.
        /// </summary>
        private bool _closing;

        /// <summary>
        /// Held in a field so the delegate handed to native window enumeration stays referenced as
        /// long as the form.
        /// </summary>
        private NativeMethods.EnumWindowsDelegate _enumChildCb;
        /// <summary>
        /// Holds an Environment.TickCount value; the watcher raises the strip at most once per 1000
        /// ms.
        /// </summary>
        private int _lastStripRaise;                    // kis tick pe patti upar laai gai

        /// <summary>
        /// Zero means no popup is currently being tracked.
        /// </summary>
        private int _popupSince;                        // patti kab se popup ke neeche dabi hai (tick)
        private NativeMethods.EnumWindowsDelegate _frameCb;

        private IntPtr _frameFound;                     // hamare process ki PPTFrameClass
        private IntPtr _frameAny;                       // koi bhi PPTFrameClass (fallback)

        /// <summary>
        /// Dialog watcher timer with a 150 ms interval, started by StartDialogWatcher.
        /// </summary>
        private System.Windows.Forms.Timer _dlgWatch;
        /// <summary>
        /// Makes CleanupPowerPoint run at most once.
        /// </summary>
        private bool _officeCleaned;
        /// <summary>
        /// True if a POWERPNT process already existed before this exam started it, or if that check
        /// failed. Cleanup then neither quits nor kills PowerPoint.
        /// </summary>
        private bool _pptWasRunning;

        /// <summary>
        /// First taken from OfficeStarter.LastPid, then replaced by the owner of the found window.
        /// CtrlGuard, FindFrame, dialog detection and the cleanup kill all use it.
        /// </summary>
        private int _pptPid;
        private NativeMethods.EnumWindowsDelegate _dlgFindCb;
        private bool _dialogFound;

        /// <summary>
        /// The same set is handed to DialogRescue.Tick on every watcher tick, so it persists across
        /// ticks.
        /// </summary>
        private readonly HashSet<IntPtr> _seenDialogs = new HashSet<IntPtr>();

        /// <summary>
        /// Static fonts, shared by every question card of every instance.
        /// </summary>
        private static readonly Font FHead = new Font("Segoe UI", 8.8f, FontStyle.Bold);
        private static readonly Font FBody = new Font("Segoe UI", 10f);
        /// <summary>
        /// HWND_TOPMOST as SetWindowPos expects it.
        /// </summary>
        private static readonly IntPtr HwndTopmost = new IntPtr(-1);

        /// <summary>
        /// Builds only the form and its controls. PowerPoint is not touched until the Shown handler
        /// runs.
        /// </summary>
        public PptTestForm(int minutes, string title, List<string> rows, List<PptDynamicGrader.PptQuestion> questions)
        {
            _minutes = minutes;
            _title = title;
            _rows = rows;
            _questions = questions;
            CrashLog.Install();
            // Whole minutes to seconds, for example 30 → 1800; once the deadline is set, each tick
            // recomputes this value from it.
            _secondsLeft = minutes * 60;
            Text = "ObdeLor Efficiency Software — " + title;
            StartPosition = FormStartPosition.CenterScreen;
            // Strip mode uses a narrow, always-on-top tool window placed by hand, so
            // ApplyStripLayout can pin it to the left edge of the screen.
            if (_separate)
            {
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
            // The icon is optional; a missing or unreadable file is ignored.
            try { Icon = new Icon("app.ico"); } catch { }

            // BuildUi must run before ApplyStripLayout, because ApplyStripLayout hides the _host
            // panel that BuildUi creates.
            BuildUi();
            if (_separate)
                ApplyStripLayout();

            // Startup order matters. The deck is built before the window search, and the window
            // search comes before CtrlGuard. The timer and deadline are set only after PowerPoint
            // is ready, so load time is not charged to the candidate. For example, a 30-minute
            // exam gets deadline = _startedAt + 1800 s.
            Shown += (s, e) =>
            {
                BusyOverlay busy = BusyOverlay.Show(this, "MS PowerPoint खुल रहा है…");
                try
                {
                    StartPowerPointAndDeck();
                    TryEmbedPpt();
                    // Needs _pptPid, which TryEmbedPpt fills from PowerPoint's window, so it must
                    // run after it.
                    CtrlGuard.Start(true, new[] { _pptPid });
                    ShowQuestion(0);
                    // Queued so PowerPoint is brought forward after this handler returns and the
                    // form has finished activating.
                    BeginInvoke(new Action(BringOfficeToFront));
                    _timer.Start();
                    _startedAt = DateTime.Now;
                    _deadline = _startedAt.AddSeconds(_secondsLeft);
                    if (_separate)
                    {
                        // Short correction burst: PositionPptBesideStrip runs on ticks 1 and 2,
                        // about 0.7 s and 1.4 s after start, and the timer disposes itself on tick
                        // 3.
                        var fix = new System.Windows.Forms.Timer { Interval = 700 };
                        int runs = 0;
                        fix.Tick += (s3, e3) =>
                        {
                            runs++;
                            if (_closing || IsDisposed || runs > 2)
                            {
                                try { fix.Stop(); fix.Dispose(); } catch { }
                                return;
                            }
                            PositionPptBesideStrip();
                        };
                        fix.Start();
                    }
                }
                catch (Exception ex)
                {
                    try { busy.Dispose(); } catch { }
                    OfficeStarter.ShowError(this, ex, OfficeStarter.App.PowerPoint);
                    Close();
                }
                finally
                {
                    // Removes the busy overlay whether or not startup succeeded.
                    try { busy.Dispose(); } catch { }
                    Cursor = Cursors.Default;
                }
            };

            // _closing is set first so that timer ticks and Resize or Move handlers raised during
            // teardown do nothing.
            FormClosing += (s, e) =>
            {
                _closing = true;
                try { CtrlGuard.Stop(); } catch { }
                Enabled = true;
                try
                {
                    // Removes the owner link set in overlay mode, since Windows destroys owned
                    // windows together with their owner.
                    if (_pptHwnd != IntPtr.Zero)
                        NativeMethods.SetWindowLong(_pptHwnd, GWL_HWNDPARENT, IntPtr.Zero);
                }
                catch { }
                try
                {
                    if (_timer != null) { _timer.Stop(); _timer.Dispose(); _timer = null; }
                }
                catch { }
                try
                {
                    if (_dlgWatch != null) { _dlgWatch.Stop(); _dlgWatch.Dispose(); _dlgWatch = null; }
                }
                catch { }
                try
                {
                    if (_repos != null) { _repos.Stop(); _repos.Dispose(); _repos = null; }
                }
                catch { }
                try
                {
                    // Makes the form vanish at once while closing continues.
                    Opacity = 0d;
                    Hide();
                }
                catch { }
            };

            // Overlay mode follows each resize at once; strip mode goes through ResizePptWindow's
            // 200 ms debounce.
            Resize += (s, e) =>
            {
                if (!_closing && !IsDisposed)
                    ResizePptWindow();
            };

            Move += (s, e) =>
            {
                // Only overlay mode follows form moves. In strip mode PositionPptBesideStrip pins
                // the strip to the left edge.
                if (!_closing && !IsDisposed && !_separate)
                    PositionPptOverHost();
            };
        }

        /// <summary>
        /// Fills the full height at the left edge of the primary working area. For example, a
        /// 1920×1040 area at 0,0 gives bounds 0,0,320,1040.
        /// </summary>
        private void ApplyStripLayout()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            if (_host != null)
                _host.Visible = false;
            Bounds = new Rectangle(area.Left, area.Top, StripWidth, area.Height);
        }

        /// <summary>
        /// Guard against re-entry: setting Bounds inside the core can raise events that lead back
        /// here.
        /// </summary>
        private void PositionPptBesideStrip()
        {
            if (_placing || _closing || IsDisposed)
                return;
            _placing = true;
            try
            {
                PositionPptBesideStripCore();
            }
            finally
            {
                _placing = false;
            }
        }

        /// <summary>
        /// PowerPoint's COM Left, Top, Width and Height are in points, so pixels are scaled by
        /// 72/dpi. At 96 dpi with a 320 px strip on a 1920 px area, Left = 320·72/96 = 240 pt and
        /// Width = 1600·72/96 = 1200 pt; at 144 dpi, Left = 160 pt. The COM placement runs once;
        /// the Win32 move in pixels runs on every call.
        /// </summary>
        private void PositionPptBesideStripCore()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Uses the current form width, so a strip the user has widened keeps its width, and
            // PowerPoint starts at its right edge.
            int stripWidth = Width;
            if (!_comPlaced)
            {
                try
                {
                    OfficeLate.Set(_app, "WindowState", 1);
                    // Falls back to 96 dpi if the form's Graphics cannot be created.
                    float dpiX = 96f;
                    float dpiY = 96f;
                    try
                    {
                        using (Graphics g = CreateGraphics())
                        {
                            dpiX = g.DpiX;
                            dpiY = g.DpiY;
                        }
                    }
                    catch { }
                    OfficeLate.Set(_app, "Left", (float)((area.Left + stripWidth) * 72d / dpiX));
                    OfficeLate.Set(_app, "Top", (float)(area.Top * 72d / dpiY));
                    OfficeLate.Set(_app, "Width", (float)((area.Width - stripWidth) * 72d / dpiX));
                    OfficeLate.Set(_app, "Height", (float)(area.Height * 72d / dpiY));
                    _comPlaced = true;
                }
                catch { }
            }
            try
            {
                if (_pptHwnd != IntPtr.Zero)
                {
                    // Restore first, so MoveWindow acts on a normal window and not a minimized or
                    // maximized one.
                    NativeMethods.ShowWindow(_pptHwnd, SW_RESTORE);
                    NativeMethods.MoveWindow(_pptHwnd, area.Left + stripWidth, area.Top, area.Width - stripWidth, area.Height, true);
                }
            }
            catch { }
            try
            {
                // Re-pins the strip to the left edge and puts it back above PowerPoint.
                Bounds = new Rectangle(area.Left, area.Top, stripWidth, area.Height);
                RaiseStrip();
            }
            catch { }
        }

        /// <summary>
        /// In overlay mode, when this form becomes active, the activation is posted on to
        /// PowerPoint and its document pane gets focus, so typing reaches PowerPoint instead of the
        /// strip. A low word of zero in wParam means deactivation, which is passed through
        /// untouched.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (_closing || !_embedded || _pptHwnd == IntPtr.Zero)
                return;
            if (m.Msg == WM_ACTIVATE && (m.WParam.ToInt64() & 0xFFFF) != 0)
            {
                try
                {
                    NativeMethods.PostMessage(_pptHwnd, WM_ACTIVATE, m.WParam, m.LParam);
                    FocusPptPane();
                }
                catch { }
            }
        }

        /// <summary>
        /// Searches PowerPoint's child windows for the document pane. If none is found, focus goes
        /// to the main frame.
        /// </summary>
        private void FocusPptPane()
        {
            try
            {
                if (_pptHwnd == IntPtr.Zero)
                    return;
                if (_enumChildCb == null)
                    _enumChildCb = EnumChildProc;
                _foundDocWnd = IntPtr.Zero;
                NativeMethods.EnumChildWindows(_pptHwnd, _enumChildCb, IntPtr.Zero);
                NativeMethods.SetFocus(_foundDocWnd != IntPtr.Zero ? _foundDocWnd : _pptHwnd);
            }
            catch { }
        }

        /// <summary>
        /// Returning false stops EnumChildWindows at the first matching class. Errors are swallowed
        /// and the search goes on.
        /// </summary>
        private bool EnumChildProc(IntPtr h, IntPtr lp)
        {
            try
            {
                var cls = new StringBuilder(64);
                NativeMethods.GetClassName(h, cls, cls.Capacity);
                if (cls.ToString() == "paneClassDC" || cls.ToString() == "mdiClass")
                {
                    _foundDocWnd = h;
                    return false;
                }
            }
            catch { }
            return true;
        }

        // ==================================================================
        //                      QUESTION PANELS
        // ==================================================================

        private void BuildUi()
        {
            // Header holds the title and the countdown label. It and the bottom bar are added
            // after the fill controls; WinForms docks the last-added controls first, so they claim
            // their edges before the fill area is worked out.
            var header = new Panel
            {
                Dock = DockStyle.Top,
                Height = 92,
                BackColor = Color.FromArgb(183, 71, 42)
            };
            var titleLabel = new Label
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
                BackColor = Color.FromArgb(140, 52, 30),
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                AutoSize = true,
                Padding = new Padding(14, 8, 14, 8),
                Location = new Point(14, 44)
            };
            header.Controls.Add(titleLabel);
            header.Controls.Add(_timerLabel);

            // A top-down, non-wrapping, scrolling list. FlowLayoutPanel does not stretch its
            // children, so FitQuestionCards sets each card's width.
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
                // Copied per iteration because a for-loop variable is shared by every lambda that
                // captures it. Without the copy, every card would open question _questions.Count.
                int idx = i;
                // Marks come from the 1-based question number, formatted "0.#", so 2.5 shows as
                // "2.5" and 3 as "3".
                double marks = ResultForm.MarksFor(i + 1);
                var card = new Panel
                {
                    BackColor = Color.FromArgb(248, 249, 252),
                    Margin = new Padding(0, 0, 0, 8),
                    Padding = new Padding(10, 8, 10, 10),
                    Cursor = Cursors.Hand
                };
                var head = new Label
                {
                    Text = "Q" + (i + 1) + "   ·   " + marks.ToString("0.#") + " अंक",
                    AutoSize = true,
                    Font = FHead,
                    ForeColor = Color.FromArgb(183, 71, 42),
                    Location = new Point(10, 8),
                    BackColor = Color.Transparent
                };
                var text = new Label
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
                // The card and both of its labels select the question, so a click anywhere on the
                // card works.
                card.Click += (s2, e2) => ShowQuestion(idx);
                head.Click += (s2, e2) => ShowQuestion(idx);
                text.Click += (s2, e2) => ShowQuestion(idx);
                card.Controls.Add(head);
                card.Controls.Add(text);
                _qCards[i] = card;
                _qHeads[i] = head;
                _qTexts[i] = text;
                _qList.Controls.Add(card);
            }
            // Cards are refitted whenever the list's width can have changed, including the first
            // time its handle exists.
            _qList.Resize += (s2, e2) => FitQuestionCards();
            _qList.HandleCreated += (s2, e2) => FitQuestionCards();

            // ==================================================================
            //                      BOTTOM BAR AND MARK
            // ==================================================================
            _bottomBar = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 68,
                BackColor = Color.FromArgb(240, 242, 246),
                Padding = new Padding(12, 10, 12, 12)
            };
            var submit = new Button
            {
                Text = "SUBMIT TEST",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(183, 71, 42),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            submit.FlatAppearance.BorderSize = 0;
            // A manual submit passes false, so SubmitExam refuses it while a PowerPoint dialog is
            // open.
            submit.Click += (s2, e2) => SubmitExam(false);
            // LiveMode is read when the form is shown, so it must be set before then.
            Shown += delegate { if (LiveMode) submit.Visible = false; };
            _bottomBar.Controls.Add(submit);

            // In overlay mode this white panel fills the form and marks where PowerPoint's window
            // is placed. In strip mode it is hidden and never added to the form.
            _host = new Panel
            {
                Dock = _separate ? DockStyle.None : DockStyle.Fill,
                Visible = !_separate,
                BackColor = Color.White
            };
            if (!_separate)
                Controls.Add(_host);
            Controls.Add(_qList);
            Controls.Add(_bottomBar);
            Controls.Add(header);

            // Ticks every 500 ms, so the display never lags the real remaining time by a full
            // second.
            _timer = new System.Windows.Forms.Timer { Interval = 500 };
            _timer.Tick += (s, e) =>
            {
                if (_closing || IsDisposed || Disposing || !IsHandleCreated)
                {
                    try { _timer.Stop(); } catch { }
                    return;
                }
                try
                {
                    // Counting from the deadline keeps the countdown from drifting when ticks are
                    // late. Math.Ceiling rounds partial seconds up, for example 12.3 s left → 13,
                    // and Max stops it below zero.
                    if (_deadline > DateTime.MinValue)
                        _secondsLeft = Math.Max(0, (int)Math.Ceiling((_deadline - DateTime.Now).TotalSeconds));
                    else
                        _secondsLeft--;
                    // For example, 754 seconds shows as "Timer: 12:34".
                    _timerLabel.Text = string.Format("Timer: {0:00}:{1:00}", _secondsLeft / 60, _secondsLeft % 60);
                    // Runs once time reaches zero; any later ticks are stopped by _submitted
                    // inside SubmitExam.
                    if (_secondsLeft <= 0)
                        SubmitExam(true);
                }
                catch
                {
                    try { _timer.Stop(); } catch { }
                }
            };
            // Starting text from the limit, for example 30 → "Timer: 30:00", shown until the first
            // tick.
            _timerLabel.Text = string.Format("Timer: {0:00}:{1:00}", _minutes, 0);
        }

        /// <summary>
        /// Lifts PowerPoint to the top of the z-order and makes it the foreground window, then
        /// raises the strip again so it stays above PowerPoint.
        /// </summary>
        private void BringOfficeToFront()
        {
            try
            {
                if (_closing || _pptHwnd == IntPtr.Zero)
                    return;
                NativeMethods.SetWindowPos(_pptHwnd, NativeMethods.HWND_TOP, 0, 0, 0, 0, SWP_NOSIZE_NOMOVE_NOACTIVATE_SHOW);
                NativeMethods.SetForegroundWindow(_pptHwnd);
                RaiseStrip();
            }
            catch { }
        }

        /// <summary>
        /// Sets TopMost and also calls SetWindowPos with HWND_TOPMOST directly, which puts the form
        /// back at the top of the topmost band even when TopMost is already true.
        /// </summary>
        private void RaiseStrip()
        {
            try
            {
                if (_closing || IsDisposed || !IsHandleCreated)
                    return;
                TopMost = true;
                NativeMethods.SetWindowPos(Handle, HwndTopmost, 0, 0, 0, 0, SWP_NOSIZE_NOMOVE_NOACTIVATE_SHOW);
            }
            catch { }
        }

        /// <summary>
        /// Sets each card to the list's usable width and wraps the text to match.
        /// </summary>
        private void FitQuestionCards()
        {
            if (_qList == null || _qCards == null)
                return;
            try
            {
                // Client width minus horizontal padding (10 + 6) minus 4. For example, 300 gives
                // cards 280 wide and text wrapped at 260.
                int width = _qList.ClientSize.Width - _qList.Padding.Horizontal - 4;
                // Skipped while the list is still too narrow, for example during early layout.
                if (width < 120)
                    return;
                _qList.SuspendLayout();
                for (int i = 0; i < _qCards.Length; i++)
                {
                    Panel card = _qCards[i];
                    Label text = _qTexts[i];
                    if (card != null && text != null)
                    {
                        card.Width = width;
                        text.MaximumSize = new Size(width - 20, 0);
                        // Card height follows the autosized label, which starts at y = 28, plus a
                        // 10 px bottom margin.
                        card.Height = text.Bottom + 10;
                    }
                }
                _qList.ResumeLayout();
            }
            catch { }
        }

        /// <summary>
        /// Highlights the chosen card, scrolls it into view and hands focus back to PowerPoint. An
        /// index out of range is ignored.
        /// </summary>
        private void ShowQuestion(int idx)
        {
            if (idx < 0 || _qCards == null || idx >= _qCards.Length)
                return;
            _qIndex = idx;
            for (int i = 0; i < _qCards.Length; i++)
            {
                bool active = i == idx;
                if (_qCards[i] != null)
                    _qCards[i].BackColor = active ? Color.FromArgb(235, 240, 252) : Color.FromArgb(248, 249, 252);
            }
            try { _qList.ScrollControlIntoView(_qCards[idx]); } catch { }
            // Queued, so PowerPoint is brought forward after the current click or Shown handling
            // has returned.
            BeginInvoke(new Action(BringOfficeToFront));
        }

        // ==================================================================
        //                      START AND ATTACH POWERPOINT
        // ==================================================================

        private void StartPowerPointAndDeck()
        {
            // Hidden leftover instances are removed before the running check, so they do not count
            // as a PowerPoint the user already had open.
            OfficeStarter.KillHiddenZombies(OfficeStarter.App.PowerPoint);
            try
            {
                _pptWasRunning = Process.GetProcessesByName("POWERPNT").Length != 0;
            }
            catch
            {
                // If the process list can't be read, PowerPoint is treated as already running, so
                // cleanup neither quits it nor kills it.
                _pptWasRunning = true;
            }
            object app = OfficeStarter.Create(OfficeStarter.App.PowerPoint);
            _app = app;
            // Used only when positive; TryEmbedPpt later replaces it with the owner of the found
            // window.
            if (OfficeStarter.LastPid > 0)
                _pptPid = OfficeStarter.LastPid;
            object pres = OfficeStarter.AddPresentation(app);
            _pres = pres;
            PptDeck.Build(app, pres, _rows);
            // Baseline slide ids taken right after building, before the candidate can edit
            // anything.
            _baseIds = PptDeck.SlideIds(pres);
            try
            {
                // Sets the view type of the first document window; a failure leaves the default
                // view.
                OfficeLate.Set(OfficeLate.Item(OfficeLate.Get(pres, "Windows"), 1), "ViewType", 9);
            }
            catch { }
            try
            {
                // Flags the freshly built deck as saved, so the build itself does not count as
                // unsaved changes; a failure is ignored.
                OfficeLate.Set(pres, "Saved", -1);
            }
            catch { }
        }

        /// <summary>
        /// Polls about every 100 ms, 50 times, so roughly 5 s. From the 11th try (i ≥ 10) it also
        /// searches for a frame by window class. Only a visible window is accepted. DoEvents keeps
        /// the form painting while it waits. Returns zero when the form closes or time runs out.
        /// </summary>
        private IntPtr WaitForOfficeWindow()
        {
            for (int i = 0; i < 50; i++)
            {
                if (_closing || IsDisposed)
                    return IntPtr.Zero;
                IntPtr hwnd = OfficeLate.Hwnd(_app);
                if (hwnd == IntPtr.Zero && i >= 10)
                    hwnd = FindFrame();
                if (hwnd != IntPtr.Zero && NativeMethods.IsWindowVisible(hwnd))
                    return hwnd;
                Application.DoEvents();
                Thread.Sleep(100);
            }
            try { DialogRescue.Log("PowerPoint ki window 5 sec me nahi mili"); } catch { }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Walks the top-level windows for visible PPTFrameClass frames. A frame owned by _pptPid
        /// wins; otherwise the first visible frame seen is returned, or zero if there is none.
        /// </summary>
        private IntPtr FindFrame()
        {
            IntPtr found = IntPtr.Zero;
            IntPtr any = IntPtr.Zero;
            try
            {
                if (_frameCb == null)
                {
                    _frameCb = (h, lp) =>
                    {
                        try
                        {
                            if (!NativeMethods.IsWindowVisible(h))
                                return true;
                            var cls = new StringBuilder(64);
                            NativeMethods.GetClassName(h, cls, cls.Capacity);
                            if (cls.ToString() != "PPTFrameClass")
                                return true;
                            uint pid;
                            NativeMethods.GetWindowThreadProcessId(h, out pid);
                            // When _pptPid is still zero nothing matches this branch, so the
                            // result falls back to the first frame found.
                            if (_pptPid > 0 && (int)pid == _pptPid)
                            {
                                _frameFound = h;
                                return false;
                            }
                            if (_frameAny == IntPtr.Zero)
                                _frameAny = h;
                        }
                        catch { }
                        return true;
                    };
                }
                _frameFound = IntPtr.Zero;
                _frameAny = IntPtr.Zero;
                NativeMethods.EnumWindows(_frameCb, IntPtr.Zero);
                found = _frameFound;
                any = _frameAny;
            }
            catch { }
            return found != IntPtr.Zero ? found : any;
        }

        /// <summary>
        /// Both modes wait for PowerPoint's frame and take the process id from it. Strip mode only
        /// places the window beside the strip. Overlay mode restyles the frame and makes this form
        /// its owner; an owned window stays above its owner and is hidden when the owner is
        /// minimized.
        /// </summary>
        private void TryEmbedPpt()
        {
            if (_separate)
            {
                _pptHwnd = WaitForOfficeWindow();
                try
                {
                    uint pid;
                    NativeMethods.GetWindowThreadProcessId(_pptHwnd, out pid);
                    _pptPid = (int)pid;
                }
                catch { }
                _embedded = false;
                DialogRescue.Log("COMPATIBILITY MODE — PowerPoint alag window me");
                PositionPptBesideStrip();
                StartDialogWatcher();
                return;
            }

            try
            {
                _pptHwnd = WaitForOfficeWindow();
                try
                {
                    uint pid;
                    NativeMethods.GetWindowThreadProcessId(_pptHwnd, out pid);
                    _pptPid = (int)pid;
                }
                catch { }
                long style = NativeMethods.GetWindowLong(_pptHwnd, GWL_STYLE).ToInt64();
                style &= ~WS_OVERLAPPEDWINDOW;
                style |= WS_VISIBLE;
                NativeMethods.SetWindowLong(_pptHwnd, GWL_STYLE, new IntPtr(style));
                // On a top-level window, GWL_HWNDPARENT sets the owner, not a parent, so
                // PowerPoint stays a separate top-level window.
                NativeMethods.SetWindowLong(_pptHwnd, GWL_HWNDPARENT, Handle);
                // Stays false when no window was found, even though the calls above ran.
                _embedded = _pptHwnd != IntPtr.Zero;
                DialogRescue.Log("OVERLAY mode — Excel top-level, owner = exam window");
            }
            catch
            {
                _embedded = false;
            }

            if (_embedded)
            {
                PositionPptOverHost();
                StartDialogWatcher();
                // Settling burst: repositions at about 0.6, 1.2 and 1.8 s while PowerPoint
                // finishes laying out, then disposes itself on tick 4.
                var settle = new System.Windows.Forms.Timer { Interval = 600 };
                int n = 0;
                settle.Tick += (s2, e2) =>
                {
                    n++;
                    if (_closing || IsDisposed || n > 3)
                    {
                        try { settle.Stop(); settle.Dispose(); } catch { }
                        return;
                    }
                    PositionPptOverHost();
                };
                settle.Start();
                return;
            }

            // Reached only when embedding failed. PowerPoint keeps its own window, and no dialog
            // watcher is started on this path.
            MessageBox.Show(this,
                "PowerPoint window embed नहीं हो पाई (कुछ Office versions इसे block करते हैं)।\nPowerPoint अलग window में खुला रहेगा — exam वैसे ही चलेगा।",
                "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // ==================================================================
        //                      DIALOG WATCH / RESCUE
        // ==================================================================

        private void StartDialogWatcher()
        {
            // Without a PowerPoint window there is nothing to watch, so no timer is created.
            if (_pptHwnd == IntPtr.Zero)
                return;
            DialogRescue.Log("watcher started (embedded=" + _embedded + ")");
            _dlgWatch = new System.Windows.Forms.Timer { Interval = 150 };
            _dlgWatch.Tick += (s, e) =>
            {
                if (_closing || IsDisposed || Disposing)
                {
                    try { _dlgWatch.Stop(); } catch { }
                    return;
                }
                try
                {
                    // Re-enables the exam form if anything has disabled it, so the strip and the
                    // submit button stay usable.
                    if (!Enabled)
                    {
                        Enabled = true;
                        DialogRescue.Log("exam window wapas enable kiya");
                    }
                }
                catch { }
                try
                {
                    bool popupOpen;
                    // While a dialog is open, TopMost is dropped so the dialog is not covered by
                    // the strip; a later RaiseStrip sets it back.
                    bool dialogOpen = DialogRescue.Tick(_pptHwnd, this, _seenDialogs, false, out popupOpen);
                    if (dialogOpen && TopMost)
                    {
                        TopMost = false;
                        DialogRescue.Log("dialog khula -> patti ka TopMost hataya");
                    }
                    else if (!dialogOpen)
                    {
                        // Tracks when a popup was first seen. Environment.TickCount differences
                        // stay correct across its wraparound because int subtraction is unchecked
                        // here.
                        int now = Environment.TickCount;
                        if (popupOpen)
                        {
                            if (_popupSince == 0)
                                _popupSince = now;
                        }
                        else
                        {
                            _popupSince = 0;
                        }
                        // A popup counts as stale after 15 s. For example, first seen at 100000
                        // and still open at 115200 gives 15200 > 15000.
                        bool popupStale = popupOpen && now - _popupSince > 15000;
                        // The strip is raised only when no fresh popup is open, no mouse button is
                        // held, at least 1000 ms have passed since the last raise, and
                        // DialogRescue reports that the strip needs it.
                        if ((!popupOpen || popupStale) && !NativeMethods.MouseButtonDown()
                            && now - _lastStripRaise >= 1000 && DialogRescue.StripNeedsRaise(_pptHwnd, this))
                        {
                            _lastStripRaise = now;
                            RaiseStrip();
                        }
                    }
                }
                catch { }
            };
            _dlgWatch.Start();
        }

        private void ResizePptWindow()
        {
            try
            {
                if (_closing || IsDisposed || Disposing)
                    return;
                if (_separate)
                {
                    if (_repos == null)
                    {
                        // Debounce: each resize restarts the 200 ms timer, so the strip is placed
                        // once, 200 ms after resizing stops.
                        _repos = new System.Windows.Forms.Timer { Interval = 200 };
                        _repos.Tick += (s2, e2) =>
                        {
                            _repos.Stop();
                            if (!_closing && !IsDisposed)
                                PositionPptBesideStrip();
                        };
                    }
                    _repos.Stop();
                    _repos.Start();
                    return;
                }
                PositionPptOverHost();
            }
            catch { }
        }

        /// <summary>
        /// Places PowerPoint's frame exactly over the host panel's client area in screen pixels. It
        /// is skipped while the panel is under 50 px in either direction, as it can be during
        /// layout.
        /// </summary>
        private void PositionPptOverHost()
        {
            try
            {
                if (_closing || IsDisposed || !_embedded)
                    return;
                if (_host == null || _host.IsDisposed || !_host.IsHandleCreated)
                    return;
                if (_pptHwnd == IntPtr.Zero)
                    return;
                if (_host.ClientSize.Width < 50 || _host.ClientSize.Height < 50)
                    return;
                OfficeLate.Set(_app, "WindowState", 1);
                Point origin = _host.PointToScreen(Point.Empty);
                NativeMethods.MoveWindow(_pptHwnd, origin.X, origin.Y, _host.ClientSize.Width, _host.ClientSize.Height, true);
            }
            catch { }
        }

        // ==================================================================
        //                      CLEANUP AND RESULT
        // ==================================================================

        public void CleanupPowerPoint()
        {
            // The flag is set before any work, so a second call returns even if the first one
            // failed.
            if (_officeCleaned)
                return;
            _officeCleaned = true;
            // The fields are copied and cleared at once, so nothing else in the form uses the COM
            // objects while the worker releases them.
            object pres = _pres;
            object app = _app;
            bool wasRunning = _pptWasRunning;
            _pres = null;
            _app = null;
            var done = new ManualResetEvent(false);
            // Closing and releasing run on a separate STA thread so a hung PowerPoint cannot block
            // the UI thread for more than the 4 s wait below.
            var worker = new Thread(() =>
            {
                OfficeLate.Set(pres, "Saved", -1);
                OfficeLate.Call(pres, "Close");
                int openCount;
                try
                {
                    openCount = Convert.ToInt32(OfficeLate.Get(OfficeLate.Get(app, "Presentations"), "Count"));
                }
                catch
                {
                    openCount = 0;
                }
                // Quits only a PowerPoint this exam started, and only when no presentations
                // remain; an unreadable count is taken as zero.
                if (!wasRunning && openCount == 0)
                    OfficeLate.Call(app, "Quit");
                try
                {
                    if (pres != null)
                        Marshal.FinalReleaseComObject(pres);
                }
                catch { }
                try
                {
                    if (app != null)
                        Marshal.FinalReleaseComObject(app);
                }
                catch { }
                try { done.Set(); } catch { }
            });
            worker.IsBackground = true;
            try { worker.SetApartmentState(ApartmentState.STA); } catch { }
            worker.Start();

            bool finished = false;
            try { finished = done.WaitOne(4000); } catch { }
            // If the worker has not finished within 4 s, the PowerPoint process this exam started
            // is ended, found by its window's process id.
            if (!finished && !wasRunning && _pptPid > 0)
            {
                try
                {
                    Process proc = Process.GetProcessById(_pptPid);
                    if (proc != null && !proc.HasExited)
                    {
                        proc.Kill();
                        try { DialogRescue.Log("powerpoint: 4 sec me band nahi hua -> process band kiya"); } catch { }
                    }
                }
                catch { }
            }
            // Collects so any remaining runtime-callable wrappers are released promptly.
            try { GC.Collect(); } catch { }
        }

        /// <summary>
        /// Reports whether PowerPoint's process shows a visible standard Windows dialog (class
        /// "#32770"). Returns false when the process id is unknown or enumeration fails.
        /// </summary>
        private bool IsOfficeDialogOpen()
        {
            try
            {
                if (_pptPid <= 0)
                    return false;
                if (_dlgFindCb == null)
                    _dlgFindCb = DialogFindProc;
                _dialogFound = false;
                NativeMethods.EnumWindows(_dlgFindCb, IntPtr.Zero);
                return _dialogFound;
            }
            catch
            {
                return false;
            }
        }

        private bool DialogFindProc(IntPtr h, IntPtr lp)
        {
            try
            {
                if (!NativeMethods.IsWindowVisible(h))
                    return true;
                uint pid;
                NativeMethods.GetWindowThreadProcessId(h, out pid);
                if ((int)pid != _pptPid)
                    return true;
                var cls = new StringBuilder(64);
                NativeMethods.GetClassName(h, cls, cls.Capacity);
                if (cls.ToString() == "#32770")
                {
                    _dialogFound = true;
                    return false;
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Version falls back to 0 when it can't be read. Guides and outcomes are added in question
        /// order, so they line up with the results lists.
        /// </summary>
        private ResultDetails BuildDetails()
        {
            int version;
            try
            {
                version = GradeKit.Version(_app);
            }
            catch
            {
                version = 0;
            }
            var details = new ResultDetails
            {
                IsExcel = false,
                IsPpt = true,
                OfficeVersion = version,
                StartedAt = _startedAt,
                SubmittedAt = DateTime.Now,
                LimitMinutes = _minutes
            };
            for (int i = 0; i < _questions.Count; i++)
            {
                string guide;
                try
                {
                    guide = PptGuide.For(_questions[i].Specs, version);
                }
                catch
                {
                    guide = "";
                }
                // The guide is blanked when ResultForm.ShowGuide is off, and null becomes an empty
                // string.
                details.Guides.Add(ResultForm.ShowGuide ? (guide ?? "") : "");
                details.Outcomes.Add(_questions[i].Outcomes);
            }
            return details;
        }

        /// <summary>
        /// Stops the background timers, releases the Ctrl guard and drops TopMost, so the modal
        /// ResultForm is not covered and its keys work.
        /// </summary>
        private void PrepareForResult()
        {
            try
            {
                if (_dlgWatch != null) { _dlgWatch.Stop(); _dlgWatch.Dispose(); _dlgWatch = null; }
            }
            catch { }
            try
            {
                if (_repos != null) { _repos.Stop(); _repos.Dispose(); _repos = null; }
            }
            catch { }
            try { CtrlGuard.Stop(); } catch { }
            try { TopMost = false; } catch { }
            try { Enabled = true; } catch { }
        }

        /// <summary>
        /// A manual submit is refused while PowerPoint has a dialog open; a submit by the timer
        /// goes ahead regardless.
        /// </summary>
        private void SubmitExam(bool byTimer)
        {
            if (_submitted || _closing || IsDisposed || Disposing)
                return;
            if (!byTimer && IsOfficeDialogOpen())
            {
                MessageBox.Show(this,
                    "PowerPoint में कोई dialog box अभी खुला है।\nपहले उसे OK/Cancel करके बंद करें, फिर Submit दबाएँ।",
                    "Dialog खुला है", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Set before grading, so timer ticks or clicks that arrive during grading or the
            // result dialog are ignored.
            _submitted = true;
            try
            {
                if (_timer != null)
                    _timer.Stop();
            }
            catch { }

            var results = new List<bool>();
            var texts = new List<string>();
            for (int i = 0; i < _questions.Count; i++)
            {
                bool ok;
                try
                {
                    // Each question is graded against the live presentation and the baseline slide
                    // ids; a grader exception counts as wrong.
                    ok = _questions[i].GradeAll(_pres, _baseIds);
                }
                catch
                {
                    ok = false;
                }
                results.Add(ok);
                texts.Add(_questions[i].Text);
            }

            try
            {
                double earned = 0d;
                double total = 0d;
                for (int i = 0; i < results.Count; i++)
                {
                    // Total is the sum of MarksFor over every question. Earned comes from
                    // ResultForm.Earned, which also receives the question's outcomes, or null if
                    // reading them throws.
                    double marks = ResultForm.MarksFor(i + 1);
                    total += marks;
                    List<CheckOutcome> outcomes;
                    try
                    {
                        outcomes = _questions[i].Outcomes;
                    }
                    catch
                    {
                        outcomes = null;
                    }
                    earned += ResultForm.Earned(i + 1, results[i], outcomes);
                }
                // A negative sum is raised to 0.
                if (earned < 0d)
                    earned = 0d;

                // Live mode only hands the results back through the properties: no score is
                // recorded, no ResultForm is shown, and PrepareForResult is not called.
                if (LiveMode)
                {
                    LiveMarks = earned;
                    LiveResults = results;
                    LiveQuestionTexts = texts;
                    LiveByTimer = byTimer;
                    try
                    {
                        LiveDetails = BuildDetails();
                    }
                    catch
                    {
                        LiveDetails = null;
                    }
                }
                else
                {
                    ScoreStore.Record(ExerciseId, earned, total);
                    ResultDetails details;
                    try
                    {
                        details = BuildDetails();
                    }
                    catch
                    {
                        details = null;
                    }
                    LiveResults = results;
                    LiveQuestionTexts = texts;
                    LiveDetails = details;
                    LiveByTimer = byTimer;
                    PrepareForResult();
                    // Owned by this form while its handle is still usable; otherwise it is shown
                    // without an owner.
                    using (var result = new ResultForm(_title, byTimer, texts, results, details))
                    {
                        if (!IsDisposed && !Disposing && IsHandleCreated)
                            result.ShowDialog(this);
                        else
                            result.ShowDialog();
                    }
                }
            }
            catch { }

            // The form closes after submission in both modes, which runs the FormClosing teardown.
            try
            {
                if (!IsDisposed && !Disposing)
                    Close();
            }
            catch { }
        }
    }
}
