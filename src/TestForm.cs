/*
 * Runs one timed Word exercise: it starts Word through late-bound COM, fills a new document with
 * the exercise paragraphs, and lists every question as a clickable card beside it. Word is placed
 * in one of two ways. In overlay mode its window loses its frame, is owned by this form and is
 * kept over the host panel. In strip mode this form is a narrow topmost strip on the left and Word
 * fills the rest of the working area. A countdown taken from a fixed deadline, or the submit
 * button, calls SubmitExam, which grades each question against the live document and either
 * records the score and shows ResultForm or keeps the results in the Live properties for judging.
 * Setting _closing first on close stops every timer and handler, and the public CleanupWord quits
 * Word separately on its own STA thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// The exam window: it holds the Word COM objects and window handle, the question cards, the
    /// countdown and the watcher timers.
    /// </summary>
    internal sealed class TestForm : Form
    {
        /// <summary>
        /// The time limit in minutes. It sets the first timer text and ResultDetails.LimitMinutes,
        /// while _secondsLeft holds the live remainder.
        /// </summary>
        private readonly int _minutes;
        private int _secondsLeft;
        /// <summary>
        /// Late-bound Word application and document. StartWordAndDocument sets both, and
        /// CleanupWord clears them before it quits Word.
        /// </summary>
        private object _word;
        private object _doc;
        /// <summary>
        /// True only in overlay mode once Word's window was found and re-owned. It gates activation
        /// forwarding in WndProc and PositionWordOverHost.
        /// </summary>
        private bool _embedded;
        private readonly List<Question> _questions;
        private readonly List<string> _paragraphs;
        /// <summary>
        /// The result of KrutiWord.Apply. It is copied into the static DynamicGrader.KrutiDoc at
        /// startup and again on every submit.
        /// </summary>
        private bool _kruti;
        private readonly string _title;

        private int _qIndex;
        private Label _timerLabel;
        private Panel _host;
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Set first thing in FormClosing. Every timer tick, event handler and placement method
        /// checks it and does nothing once it is true.
        /// </summary>
        private bool _closing;

        // Exam workspace
        private bool _submitted;
        /// <summary>
        /// One card, heading label and text label per question, each stored at the question's
        /// index, so _qCards[i], _qHeads[i] and _qTexts[i] describe the same question.
        /// </summary>
        private FlowLayoutPanel _qList;
        private Panel[] _qCards;
        private Label[] _qHeads;
        private Label[] _qTexts;
        private Panel _bottomBar;

        // Judging mode: results are kept on the form instead of shown to the candidate.
        public bool LiveMode { get; set; }
        /// <summary>
        /// The earned marks in judging mode, clamped at 0 by SubmitExam.
        /// </summary>
        public double LiveMarks { get; set; }
        /// <summary>
        /// The path of the filtered-HTML copy of the document, or null when saving failed or there
        /// was no document.
        /// </summary>
        public string LiveReviewFile { get; private set; }
        public List<string> LiveQuestionTexts { get; private set; }
        public List<bool> LiveResults { get; private set; }
        public ResultDetails LiveDetails { get; private set; }

        /// <summary>True when time is genuinely up (not a manual submit).</summary>
        public bool LiveByTimer { get; private set; }

        /// <summary>
        /// Passed to ScoreStore.Record on a normal submit. It keeps int.MinValue unless the caller
        /// sets it.
        /// </summary>
        public int ExerciseId = int.MinValue;

        // Strip layout: the exam form is a narrow strip on the left of the screen.
        private const int StripWidth = 320;
        /// <summary>
        /// Word's top-level window from WaitForOfficeWindow. While it is zero, placement,
        /// activation forwarding and the dialog watcher are all skipped.
        /// </summary>
        private IntPtr _wordHwnd = IntPtr.Zero;
        /// <summary>
        /// Word's bounds are set through COM only once. After that, only MoveWindow on _wordHwnd
        /// re-places it.
        /// </summary>
        private bool _comPlaced;
        /// <summary>
        /// Guards PositionWordBesideStrip against being entered again while a placement is still
        /// running.
        /// </summary>
        private bool _placing;
        /// <summary>
        /// A one-shot 200 ms timer that debounces strip re-placement on Resize. It is created on
        /// first use.
        /// </summary>
        private System.Windows.Forms.Timer _repos;
        /// <summary>
        /// The callback delegates are kept in fields so they stay alive for as long as native
        /// enumeration calls them.
        /// </summary>
        private NativeMethods.EnumWindowsDelegate _enumChildCb;
        private IntPtr _foundDocWnd;

        /// <summary>
        /// Both fields are set only after Word is ready, so Word's startup time does not count
        /// against the exam. While _deadline is MinValue, the tick falls back to decrementing.
        /// </summary>
        private DateTime _startedAt = DateTime.MinValue;
        private DateTime _deadline = DateTime.MinValue;
        /// <summary>
        /// Read once when the form is constructed. It chooses strip layout (true) or overlay layout
        /// (false) for the whole session.
        /// </summary>
        private readonly bool _separate = AppSettings.SeparateWindow;
        /// <summary>
        /// Passed to DialogRescue.Tick on every watcher tick, so that state carries over from one
        /// tick to the next.
        /// </summary>
        private readonly HashSet<IntPtr> _seenDialogs = new HashSet<IntPtr>();
        /// <summary>
        /// Makes CleanupWord run its body only once.
        /// </summary>
        private bool _officeCleaned;
        /// <summary>
        /// When Word was already running before the exam, CleanupWord never kills a process.
        /// </summary>
        private bool _wordWasRunning;
        /// <summary>
        /// First set from OfficeStarter.LastPid, then replaced by the process id that owns Word's
        /// window. CtrlGuard, the dialog search and the forced kill all use it.
        /// </summary>
        private int _wordPid;
        private NativeMethods.EnumWindowsDelegate _dlgFindCb;

        /// <summary>
        /// The Win32 HWND_TOPMOST value used with SetWindowPos to keep the strip above normal
        /// windows.
        /// </summary>
        private static readonly IntPtr HwndTopmost = new IntPtr(-1);

        // SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_SHOWWINDOW
        private const uint SwpShowNoActivate = 0x0001 | 0x0002 | 0x0010 | 0x0040;

        // Word enum values used through late binding
        private const int wdWindowStateNormal = 0;
        private const int wdAlignParagraphLeft = 0;
        private const int wdLineSpaceSingle = 0;
        private const int wdOrientPortrait = 0;
        private const int wdPrintView = 3;
        private const int wdStory = 6;
        /// <summary>
        /// The SaveAs format used for the judging review file.
        /// </summary>
        private const int wdFormatFilteredHTML = 10;

        /// <summary>
        /// The constructor sets window style by layout, builds the controls, then wires the
        /// startup, closing, resize and move handlers. Word itself is not touched until Shown.
        /// </summary>
        public TestForm(int minutes, string title, List<string> paragraphs, List<Question> questions)
        {
            _minutes = minutes;
            _title = title;
            _paragraphs = paragraphs;
            _questions = questions;
            CrashLog.Install();
            // This is the budget the deadline is built from. For example, 30 minutes gives 1800
            // seconds.
            _secondsLeft = minutes * 60;
            Text = "ObdeLor Efficiency Software — " + title;
            StartPosition = FormStartPosition.CenterScreen;
            // The strip is a resizable tool window pinned to the left edge and kept above Word,
            // and it may not get narrower than StripWidth.
            if (_separate)
            {
                // Strip layout: the form exists ONLY inside the strip
                // (no maximized form hidden behind it). Word gets the rest of the desktop.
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
            // A missing or unreadable icon file is ignored.
            try { Icon = new Icon("app.ico"); } catch { }
            // BuildUi must run before ApplyStripLayout, because the layout hides _host, which
            // BuildUi creates.
            BuildUi();
            if (_separate) ApplyStripLayout();

            // Word starts only after the form is visible, so the busy overlay can be shown over it
            // while COM startup blocks the UI thread.
            Shown += delegate
            {
                BusyOverlay busy = BusyOverlay.Show(this, "MS Word खुल रहा है…");
                try
                {
                    // Order matters here. The document must exist before TryEmbedWord polls
                    // ActiveWindow for a handle. TryEmbedWord refreshes _wordPid before CtrlGuard
                    // receives it. The deadline is taken only after Word is ready.
                    StartWordAndDocument();
                    TryEmbedWord();
                    CtrlGuard.Start(true, new int[] { _wordPid });

                    ShowQuestion(0);
                    // BeginInvoke defers raising Word until this handler has returned and the form
                    // has finished showing.
                    BeginInvoke(new Action(BringOfficeToFront));
                    _timer.Start();
                    _startedAt = DateTime.Now;
                    _deadline = _startedAt.AddSeconds(_secondsLeft);

                    if (_separate)
                    {
                        // Re-read the monitor once the window is realized — DPI/monitor
                        // can change at first show and the early placement can be off.
                        // Never more than 2 runs.
                        System.Windows.Forms.Timer fix = new System.Windows.Forms.Timer { Interval = 700 };
                        // The tick stops itself on its third run, so the placement is repeated
                        // exactly twice, at about 700 ms and 1400 ms.
                        int runs = 0;
                        fix.Tick += delegate
                        {
                            runs++;
                            if (_closing || IsDisposed || runs > 2)
                            { try { fix.Stop(); fix.Dispose(); } catch { } return; }
                            PositionWordBesideStrip();
                        };
                        fix.Start();
                    }
                }
                catch (Exception ex)
                {
                    // The overlay is released before the error box so it cannot cover it. The
                    // finally block disposes it again inside its own try.
                    try { busy.Dispose(); } catch { }
                    OfficeStarter.ShowError(this, ex, OfficeStarter.App.Word);
                    // Closing runs FormClosing, which stops the guard and the timers even though
                    // startup failed.
                    Close();
                }
                finally
                {
                    try { busy.Dispose(); } catch { }
                    Cursor = Cursors.Default;
                }
            };

            // Closing tears down in order: set the flag, stop the guard, release Word's owner
            // link, stop the three timers, then hide. Each step is wrapped separately so one
            // failure does not skip the rest.
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                // Guard FIRST: nothing below may throw into a closing form
                _closing = true;
                try { CtrlGuard.Stop(); } catch {}
                // Last thing before the Office window is destroyed:
                // un-own it so Windows doesn't leave an orphan behind.
                Enabled = true;
                try
                {
                    // Setting GWL_HWNDPARENT to zero removes this form as Word's owner. Only
                    // overlay mode set it, but clearing it is harmless in strip mode.
                    if (_wordHwnd != IntPtr.Zero)
                        NativeMethods.SetWindowLong(_wordHwnd, NativeMethods.GWL_HWNDPARENT, IntPtr.Zero);
                }
                catch { }
                try
                {
                    // The field is nulled after disposal so SubmitExam's null check does not touch
                    // a disposed timer.
                    if (_timer != null)
                    {
                        _timer.Stop();
                        _timer.Dispose();
                        _timer = null;
                    }
                }
                catch { }
                try
                {
                    if (_dlgWatch != null)
                    {
                        _dlgWatch.Stop();
                        _dlgWatch.Dispose();
                        _dlgWatch = null;
                    }
                }
                catch { }
                try
                {
                    if (_repos != null)
                    {
                        _repos.Stop();
                        _repos.Dispose();
                        _repos = null;
                    }
                }
                catch { }
                // Hide the window right away so nothing races the Office cleanup.
                try
                {
                    Opacity = 0;
                    Hide();
                }
                catch { }
            };

            // In strip mode ResizeWordWindow debounces; in overlay mode it moves Word straight
            // away.
            Resize += delegate
            {
                if (!_closing && !IsDisposed) ResizeWordWindow();
            };
            // Only overlay mode follows form moves, because the strip is re-pinned from the
            // working area and never moves freely.
            Move += delegate
            {
                if (!_closing && !IsDisposed && !_separate) PositionWordOverHost();
            };
        }

        /// <summary>
        /// Pins the form to the left edge at full working-area height. For a 1920×1040 working area
        /// at 0,0, the form becomes 320×1040 at 0,0.
        /// </summary>
        private void ApplyStripLayout()
        {
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            if (_host != null) _host.Visible = false;
            Bounds = new Rectangle(wa.Left, wa.Top, StripWidth, wa.Height);
        }

        /// <summary>
        /// The _placing flag is cleared in finally, so an exception in the core does not block
        /// every later placement.
        /// </summary>
        private void PositionWordBesideStrip()
        {
            if (_placing || _closing || IsDisposed) return;
            _placing = true;
            try { PositionWordBesideStripCore(); }
            finally { _placing = false; }
        }

        /// <summary>
        /// Places Word to the right of the strip, first through Word's COM bounds (once) and then
        /// through MoveWindow in pixels, and then re-pins the strip and raises it.
        /// </summary>
        private void PositionWordBesideStripCore()
        {
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            // Uses the form's current width, which can be larger than StripWidth if the user
            // widened the tool window.
            int stripW = Width;
            if (!_comPlaced)
            {
                try
                {
                    // Unmaximize before resizing: a maximized window snaps
                    // back to the screen and ignores new bounds.
                    OfficeLate.Set(_word, "WindowState", wdWindowStateNormal);
                    // Point bounds straight from the working area (DPI-aware conversion).
                    float dx = 96f, dy = 96f;
                    try
                    {
                        // Falls back to 96 DPI if the form's graphics cannot be created.
                        using (Graphics g = CreateGraphics()) { dx = g.DpiX; dy = g.DpiY; }
                    }
                    catch { }
                    OfficeLate.Set(_word, "Left",
                        (int)Math.Round((wa.Left + stripW) * 72.0 / dx));
                    OfficeLate.Set(_word, "Top",
                        (int)Math.Round(wa.Top * 72.0 / dy));
                    OfficeLate.Set(_word, "Width",
                        (int)Math.Round((wa.Width - stripW) * 72.0 / dx));
                    OfficeLate.Set(_word, "Height",
                        (int)Math.Round(wa.Height * 72.0 / dy));
                    // Set only after all four assignments succeed. A failure part way through
                    // leaves it false, so the COM placement is tried again on the next call.
                    _comPlaced = true;
                }
                catch { }
            }
            try
            {
                if (_wordHwnd != IntPtr.Zero)
                {
                    // Restored first, then moved in pixels. This runs on every call, including
                    // after the user has dragged or maximized Word.
                    NativeMethods.ShowWindow(_wordHwnd, NativeMethods.SW_RESTORE);
                    NativeMethods.MoveWindow(_wordHwnd,
                        wa.Left + stripW, wa.Top, wa.Width - stripW, wa.Height, true);
                }
            }
            catch { }
            try
            {
                Bounds = new Rectangle(wa.Left, wa.Top, stripW, wa.Height);
                RaiseStrip();
            }
            catch { }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base procedure runs first, so the form handles its own activation before
            // anything is forwarded.
            if (_closing || !_embedded || _wordHwnd == IntPtr.Zero) return;
            // When the form is activated (WM_ACTIVATE, 0x0006), pass the activation on
            // to the owned Word window and focus its document.
            if (m.Msg == 0x0006 && ((int)m.WParam & 0xFFFF) != 0)
            {
                try
                {
                    // The message is posted, not sent, so a busy Word cannot block this form's
                    // message loop.
                    NativeMethods.PostMessage(_wordHwnd, 0x0006, m.WParam, m.LParam);
                    FocusWordDocument();
                }
                catch { }
            }
        }

        /// <summary>
        /// Enumerates Word's child windows looking for the one with class "_WwG" and focuses it. If
        /// none is found, it focuses the top-level Word window instead.
        /// </summary>
        private void FocusWordDocument()
        {
            try
            {
                if (_wordHwnd == IntPtr.Zero) return;
                // The delegate is created once and reused, which keeps it referenced while
                // EnumChildWindows runs.
                if (_enumChildCb == null) _enumChildCb = new NativeMethods.EnumWindowsDelegate(EnumChildProc);
                _foundDocWnd = IntPtr.Zero;
                NativeMethods.EnumChildWindows(_wordHwnd, _enumChildCb, IntPtr.Zero);
                NativeMethods.SetFocus(_foundDocWnd != IntPtr.Zero ? _foundDocWnd : _wordHwnd);
            }
            catch { }
        }

        /// <summary>
        /// Returning false ends the enumeration at the first match. Any error skips that window and
        /// continues.
        /// </summary>
        private bool EnumChildProc(IntPtr h, IntPtr lp)
        {
            try
            {
                var sb = new System.Text.StringBuilder(64);
                NativeMethods.GetClassName(h, sb, sb.Capacity);
                if (sb.ToString() == "_WwG") { _foundDocWnd = h; return false; }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Builds the header with the title and timer, the scrollable list of question cards, the
        /// submit bar and the hidden or filling host panel, and creates the countdown timer.
        /// </summary>
        private void BuildUi()
        {
            Panel top = new Panel { Dock = DockStyle.Top, Height = 92, BackColor = Color.FromArgb(23, 55, 94) };
            Label heading = new Label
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
                BackColor = Color.FromArgb(50, 84, 128),
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                AutoSize = true,
                Padding = new Padding(14, 8, 14, 8),
                Location = new Point(14, 44)
            };
            top.Controls.Add(heading);
            top.Controls.Add(_timerLabel);

            // Exam workspace = every question, all at once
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
                // The loop variable is shared across iterations, so each card's click handlers
                // capture this per-iteration copy instead.
                int idx = i;
                // Marks are looked up by 1-based question number and formatted with "0.#". For
                // example, 2 shows as "2" and 1.5 shows as "1.5".
                double m = ResultForm.MarksFor(i + 1);
                Panel card = new Panel
                {
                    BackColor = Color.FromArgb(248, 249, 252),
                    Margin = new Padding(0, 0, 0, 8),
                    Padding = new Padding(10, 8, 10, 10),
                    Cursor = Cursors.Hand
                };
                Label head = new Label
                {
                    Text = "Q" + (i + 1) + "   ·   " + m.ToString("0.#") + " अंक",
                    AutoSize = true,
                    Font = FHead,
                    ForeColor = Color.FromArgb(23, 55, 94),
                    Location = new Point(10, 8),
                    BackColor = Color.Transparent
                };
                Label text = new Label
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
                // Clicking a card selects that question
                card.Click += delegate { ShowQuestion(idx); };
                head.Click += delegate { ShowQuestion(idx); };
                text.Click += delegate { ShowQuestion(idx); };
                card.Controls.Add(head);
                card.Controls.Add(text);
                _qCards[i] = card;
                _qHeads[i] = head;
                _qTexts[i] = text;
                _qList.Controls.Add(card);
            }
            // Resize wraps the question text to fit its own card width.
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
                BackColor = Color.FromArgb(23, 55, 94),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 11, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            submit.FlatAppearance.BorderSize = 0;
            submit.Click += delegate { SubmitExam(false); };
            // Judging: nothing to submit — just the running timer at the top
            Shown += delegate { if (LiveMode) submit.Visible = false; };
            _bottomBar.Controls.Add(submit);

            // _host is added to the form only in overlay mode, where it marks the area Word is
            // moved over.
            _host = new Panel { Dock = _separate ? DockStyle.None : DockStyle.Fill, Visible = !_separate, BackColor = Color.White };
            if (!_separate) Controls.Add(_host);
            Controls.Add(_qList);
            Controls.Add(_bottomBar);
            Controls.Add(top);

            // Ticks twice a second, so the displayed seconds change soon after the real second
            // boundary.
            _timer = new System.Windows.Forms.Timer { Interval = 500 };
            _timer.Tick += delegate
            {
                if (_closing || IsDisposed || Disposing || !IsHandleCreated)
                {
                    try { _timer.Stop(); } catch {}
                    return;
                }
                try
                {
                    // Remaining time is computed from the deadline, not counted down.
                    if (_deadline > DateTime.MinValue)
                        _secondsLeft = Math.Max(0,
                            (int)Math.Ceiling((_deadline - DateTime.Now).TotalSeconds));
                    else
                        _secondsLeft--;
                    _timerLabel.Text = string.Format("Timer: {0:00}:{1:00}", _secondsLeft / 60, _secondsLeft % 60);
                    // A timer submit skips the open-dialog check. _submitted stops any repeated
                    // submit from later ticks.
                    if (_secondsLeft <= 0) SubmitExam(true);
                }
                catch
                {
                    // Any failure while updating stops the countdown instead of throwing on every
                    // tick.
                    try { _timer.Stop(); } catch {}
                }
            };
            // The starting text before the first tick. For example, 30 minutes shows "Timer:
            // 30:00".
            _timerLabel.Text = string.Format("Timer: {0:00}:{1:00}", _minutes, 0);
        }

        // Bring Word to the front, then keep the strip above it
        private void BringOfficeToFront()
        {
            try
            {
                // Word is first brought to the top of the z-order without activation, then made
                // foreground, and finally the strip is raised back above it.
                if (_closing || _wordHwnd == IntPtr.Zero) return;
                NativeMethods.SetWindowPos(_wordHwnd, NativeMethods.HWND_TOP,
                    0, 0, 0, 0, SwpShowNoActivate);
                NativeMethods.SetForegroundWindow(_wordHwnd);
                RaiseStrip();
            }
            catch { }
        }

        /// <summary>
        /// Setting TopMost alone may not re-assert order once it is already true, so SetWindowPos
        /// with HWND_TOPMOST is called explicitly as well.
        /// </summary>
        private void RaiseStrip()
        {
            try
            {
                if (_closing || IsDisposed || !IsHandleCreated) return;
                TopMost = true; // stay above the Word window
                NativeMethods.SetWindowPos(Handle, HwndTopmost,
                    0, 0, 0, 0, SwpShowNoActivate);
            }
            catch { }
        }

        /// <summary>
        /// Sizes every card to the list's usable width and wraps its text 20 px narrower. For a 300
        /// px client width with 16 px of horizontal padding, avail is 280 and the text wraps at
        /// 260.
        /// </summary>
        private void FitQuestionCards()
        {
            if (_qList == null || _qCards == null) return;
            try
            {
                int avail = _qList.ClientSize.Width - _qList.Padding.Horizontal - 4;
                // Widths under 120 px occur before layout has settled, so no fit is done then.
                if (avail < 120) return;
                _qList.SuspendLayout();
                for (int i = 0; i < _qCards.Length; i++)
                {
                    Panel card = _qCards[i];
                    Label text = _qTexts[i];
                    if (card == null || text == null) continue;
                    card.Width = avail;
                    text.MaximumSize = new Size(avail - 20, 0);
                    // The card height follows the wrapped label's bottom plus a 10 px margin, so a
                    // longer question gives a taller card.
                    card.Height = text.Bottom + 10;
                }
                _qList.ResumeLayout();
            }
            catch { }
        }

        /// <summary>
        /// Highlights the chosen card, scrolls it into view and hands focus back to Word. An index
        /// outside the cards is ignored.
        /// </summary>
        private void ShowQuestion(int idx)
        {
            if (idx < 0 || _qCards == null || idx >= _qCards.Length) return;
            _qIndex = idx;
            for (int i = 0; i < _qCards.Length; i++)
            {
                bool cur = (i == idx);
                if (_qCards[i] != null)
                    _qCards[i].BackColor = cur ? Color.FromArgb(235, 240, 252) : Color.FromArgb(248, 249, 252);
            }
            try { _qList.ScrollControlIntoView(_qCards[idx]); } catch { }
            BeginInvoke(new Action(BringOfficeToFront));
        }

        /// <summary>
        /// Creates Word and one document holding the exercise paragraphs, applies fixed font,
        /// paragraph and page settings plus tables and Kruti handling, then shows Word in Print
        /// Layout with the cursor at the start.
        /// </summary>
        private void StartWordAndDocument()
        {
            // Leftover hidden WINWORD from an earlier crash
            OfficeStarter.KillHiddenZombies(OfficeStarter.App.Word);
            // Did a real Word already exist BEFORE this exam? Then we never kill it at cleanup.
            try { _wordWasRunning = Process.GetProcessesByName("WINWORD").Length > 0; }
            catch { _wordWasRunning = true; } // unknown = treat as pre-existing (safe)
            _word = OfficeStarter.Create(OfficeStarter.App.Word);
            // LastPid is used only when positive. TryEmbedWord later replaces it with the pid of
            // Word's window.
            if (OfficeStarter.LastPid > 0) _wordPid = OfficeStarter.LastPid;
            object doc = OfficeStarter.AddDocument(_word);
            _doc = doc;
            // "\r" is Word's paragraph mark. For example, ["A","B"] becomes "A\rB\r", which gives
            // two paragraphs.
            OfficeStarter.SetText(doc, string.Join("\r", _paragraphs) + "\r");
            object content = OfficeLate.Get(doc, "Content");
            object font = OfficeLate.Get(content, "Font");
            OfficeLate.Set(font, "Name", "Calibri");
            OfficeLate.Set(font, "Size", 14f);
            object para = OfficeLate.Get(content, "ParagraphFormat");
            OfficeLate.Set(para, "Alignment", wdAlignParagraphLeft);
            OfficeLate.Set(para, "SpaceAfter", 10f);
            OfficeLate.Set(para, "SpaceBefore", 0f);
            OfficeLate.Set(para, "LineSpacingRule", wdLineSpaceSingle);
            object pageSetup = OfficeLate.Get(doc, "PageSetup");
            OfficeLate.Set(pageSetup, "Orientation", wdOrientPortrait);
            // Sizes are in points at 72 per inch: an 8.5×11 inch page with 1 inch margins.
            OfficeLate.Set(pageSetup, "PageWidth", 612f);
            OfficeLate.Set(pageSetup, "PageHeight", 792f);
            OfficeLate.Set(pageSetup, "TopMargin", 72f);
            OfficeLate.Set(pageSetup, "BottomMargin", 72f);
            OfficeLate.Set(pageSetup, "LeftMargin", 72f);
            OfficeLate.Set(pageSetup, "RightMargin", 72f);
            TableSetup.BuildMarkedTables(doc);
            // A Kruti failure is treated as a document without Kruti.
            try { _kruti = KrutiWord.Apply(doc, _paragraphs); }
            catch { _kruti = false; }
            DynamicGrader.KrutiDoc = _kruti;
            // Marks the prepared document as unchanged, so only the candidate's edits count as
            // changes.
            OfficeLate.Set(doc, "Saved", true);
            // Visible, Print Layout view.
            OfficeStarter.ShowWord(_word);
            OfficeLate.Set(OfficeLate.GetPath(_word, "ActiveWindow", "View"), "Type", wdPrintView);
            OfficeLate.Set(OfficeLate.GetPath(_word, "ActiveWindow", "ActivePane", "View"), "Type", wdPrintView);
            OfficeLate.Set(OfficeLate.GetPath(_word, "ActiveWindow", "View"), "ShowAll", false);
            OfficeLate.Set(_word, "ScreenUpdating", true);
            OfficeLate.Call(doc, "Activate");
            OfficeLate.Call(_word, "Activate"); // the window must be in the ACTIVE (foreground) state
            // HomeKey with wdStory moves the selection to the very start of the document.
            OfficeLate.Call(OfficeLate.Get(_word, "Selection"), "HomeKey", wdStory, Missing.Value);
        }

        /// <summary>
        /// Polls up to 50 times at 100 ms, about 5 seconds, for a visible ActiveWindow handle.
        /// DoEvents keeps the form painting while it waits. It returns zero on timeout or when
        /// closing.
        /// </summary>
        private IntPtr WaitForOfficeWindow()
        {
            for (int i = 0; i < 50; i++)
            {
                if (_closing || IsDisposed) return IntPtr.Zero;
                IntPtr h = OfficeLate.Hwnd(_word, "ActiveWindow");
                if (h != IntPtr.Zero && NativeMethods.IsWindowVisible(h)) return h;
                Application.DoEvents();
                Thread.Sleep(100);
            }
            try { DialogRescue.Log("Word ki window 5 sec me nahi mili"); } catch { }
            return IntPtr.Zero;
        }

        // The strip layout is the primary path.
        private void TryEmbedWord()
        {
            if (_separate)
            {
                // Strip layout: the exam strip on the left, Word beside it in its own window.
                try
                {
                    _wordHwnd = WaitForOfficeWindow();
                    uint wp;
                    NativeMethods.GetWindowThreadProcessId(_wordHwnd, out wp);
                    _wordPid = (int)wp;
                }
                catch { }
                // Strip mode never counts as embedded, so WndProc forwarding and
                // PositionWordOverHost stay inactive.
                _embedded = false;
                DialogRescue.Log("COMPATIBILITY MODE — Word alag window me");
                PositionWordBesideStrip();
                StartDialogWatcher();
                return;
            }
            try
            {
                _wordHwnd = WaitForOfficeWindow();
                try
                {
                    uint wp;
                    NativeMethods.GetWindowThreadProcessId(_wordHwnd, out wp);
                    _wordPid = (int)wp;
                }
                catch { }

                // Word stays a top-level window without its frame, but the exam form OWNS it.
                long ws = (long)NativeMethods.GetWindowLong(_wordHwnd, NativeMethods.GWL_STYLE);
                ws &= ~0x00CF0000L; // WS_OVERLAPPEDWINDOW frame bits off
                ws |= 0x10000000L;  // WS_VISIBLE
                NativeMethods.SetWindowLong(_wordHwnd, NativeMethods.GWL_STYLE, new IntPtr(ws));
                // Setting GWL_HWNDPARENT on a top-level window changes its owner, not its parent.
                // Word stays above this form and is hidden or minimized together with it.
                NativeMethods.SetWindowLong(_wordHwnd, NativeMethods.GWL_HWNDPARENT, this.Handle);
                _embedded = (_wordHwnd != IntPtr.Zero);
                DialogRescue.Log("OVERLAY mode — Word top-level, owner = exam window");
            }
            catch
            {
                _embedded = false;
            }

            if (_embedded)
            {
                PositionWordOverHost();
                StartDialogWatcher();
                // Re-place Word a few times while the layout settles.
                System.Windows.Forms.Timer settle = new System.Windows.Forms.Timer { Interval = 600 };
                int n = 0;
                settle.Tick += delegate
                {
                    n++;
                    if (_closing || IsDisposed || n > 3)
                    { try { settle.Stop(); settle.Dispose(); } catch { } return; }
                    PositionWordOverHost();
                };
                settle.Start();
            }
            else
            {
                MessageBox.Show(this,
                    "Word window embed नहीं हो पाई (कुछ Office versions इसे block करते हैं)।\n" +
                    "Word अलग window में खुला रहेगा — exam वैसे ही चलेगा।",
                    "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // UI-thread watcher: keeps the exam form enabled and lets the strip
        // yield its TopMost while an Office dialog is open.
        private System.Windows.Forms.Timer _dlgWatch;

        /// <summary>
        /// Every 150 ms it re-enables the form, lets DialogRescue handle Word's dialogs, and gives
        /// up or restores the strip's TopMost according to whether a dialog is open.
        /// </summary>
        private void StartDialogWatcher()
        {
            if (_wordHwnd == IntPtr.Zero) return;
            DialogRescue.Log("watcher started (embedded=" + _embedded + ")");
            _dlgWatch = new System.Windows.Forms.Timer { Interval = 150 };
            _dlgWatch.Tick += delegate
            {
                if (_closing || IsDisposed || Disposing) { try { _dlgWatch.Stop(); } catch { } return; }
                try { if (!Enabled) { Enabled = true; DialogRescue.Log("exam window wapas enable kiya"); } } catch { }
                try
                {
                    bool open = DialogRescue.Tick(_wordHwnd, this, _seenDialogs, false);
                    // Strip yields ONLY while the Office dialog is actually visible
                    if (open && TopMost) { TopMost = false; DialogRescue.Log("dialog khula -> patti ka TopMost hataya"); }
                    else if (!open) RaiseStrip();
                }
                catch { }
            };
            _dlgWatch.Start();
        }

        /// <summary>
        /// In strip mode each Resize restarts a 200 ms one-shot timer, so placement runs once, only
        /// after resizing has paused.
        /// </summary>
        private void ResizeWordWindow()
        {
            try
            {
                if (_closing || IsDisposed || Disposing) return;
                if (_separate)
                {
                    if (_repos == null)
                    {
                        _repos = new System.Windows.Forms.Timer { Interval = 200 };
                        _repos.Tick += delegate
                        {
                            // Stopping at the start of the tick makes the timer fire once per
                            // restart.
                            _repos.Stop();
                            if (!_closing && !IsDisposed) PositionWordBesideStrip();
                        };
                    }
                    _repos.Stop();
                    _repos.Start();
                    return;
                }
                PositionWordOverHost();
            }
            catch { }
        }

        // Moves the owned Word window over the host panel.
        private void PositionWordOverHost()
        {
            try
            {
                if (_closing || IsDisposed || !_embedded) return;
                if (_host == null || _host.IsDisposed || !_host.IsHandleCreated) return;
                if (_wordHwnd == IntPtr.Zero) return;
                if (_host.ClientSize.Width < 50 || _host.ClientSize.Height < 50) return;
                OfficeLate.Set(_word, "WindowState", wdWindowStateNormal);
                Point screen = _host.PointToScreen(Point.Empty);
                NativeMethods.MoveWindow(_wordHwnd, screen.X, screen.Y, _host.ClientSize.Width, _host.ClientSize.Height, true);
            }
            catch { }
        }

        /// <summary>
        /// Closes the document and quits Word on an STA thread; if Word hangs and
        /// was started by this exam, its process is ended.
        /// </summary>
        public void CleanupWord()
        {
            if (_officeCleaned) return;
            // The flag is set before any work, so a second call returns even while the first is
            // still waiting.
            _officeCleaned = true;
            object doc = _doc;
            object app = _word;
            // The fields are cleared at once, so SaveReviewHtml and later code see no document.
            _doc = null;
            _word = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Thread closer = new Thread(delegate()
            {
                // For Word, DisplayAlerts 0 turns alerts off, and 0 for Close and Quit means do
                // not save changes.
                OfficeLate.Set(app, "DisplayAlerts", 0);
                OfficeLate.Set(doc, "Saved", true);
                OfficeLate.Call(doc, "Close", 0);
                OfficeLate.Call(app, "Quit", 0);
                try { if (doc != null) Marshal.FinalReleaseComObject(doc); } catch { }
                try { if (app != null) Marshal.FinalReleaseComObject(app); } catch { }
                try { done.Set(); } catch { }
            });
            // A background thread cannot keep the process alive if Word hangs inside Quit.
            closer.IsBackground = true;
            try { closer.SetApartmentState(ApartmentState.STA); } catch { }
            closer.Start();
            bool finished = false;
            // After 4 seconds without the done signal, the process is ended, but only if Word was
            // started by this exam and its pid is known.
            try { finished = done.WaitOne(4000); } catch { }
            if (!finished && !_wordWasRunning && _wordPid > 0)
            {
                try
                {
                    Process wordProc = Process.GetProcessById(_wordPid);
                    if (wordProc != null && !wordProc.HasExited)
                    {
                        wordProc.Kill();
                        try { DialogRescue.Log("word: 4 sec me band nahi hua -> process band kiya"); } catch { }
                    }
                }
                catch { }
            }
            // Forces collection so any remaining COM wrappers for Word are released.
            try { GC.Collect(); } catch { }
        }

        /// <summary>
        /// Walks all top-level windows and reports true when a visible window of the standard
        /// dialog class "#32770" belongs to Word's process. It returns false when the pid is
        /// unknown or on error.
        /// </summary>
        private bool IsOfficeDialogOpen()
        {
            try
            {
                if (_wordPid <= 0) return false;
                if (_dlgFindCb == null) _dlgFindCb = new NativeMethods.EnumWindowsDelegate(DialogFindProc);
                _dialogFound = false;
                NativeMethods.EnumWindows(_dlgFindCb, IntPtr.Zero);
                return _dialogFound;
            }
            catch { return false; }
        }

        private bool DialogFindProc(IntPtr h, IntPtr lp)
        {
            try
            {
                if (!NativeMethods.IsWindowVisible(h)) return true;
                uint wp;
                NativeMethods.GetWindowThreadProcessId(h, out wp);
                // Windows from other processes are skipped, so dialogs from other programs never
                // block a submit.
                if ((int)wp != _wordPid) return true;
                StringBuilder cls = new StringBuilder(64);
                NativeMethods.GetClassName(h, cls, cls.Capacity);
                if (cls.ToString() == "#32770") { _dialogFound = true; return false; }
            }
            catch { }
            return true;
        }

        private bool _dialogFound;

        /// <summary>
        /// Judging only: save the Word document as filtered HTML for review.
        /// </summary>
        private string SaveReviewHtml()
        {
            try
            {
                if (_doc == null) return null;
                string file = Path.Combine(LiveReview.NewDir(), "word.htm");
                OfficeLate.Set(_word, "DisplayAlerts", 0);
                OfficeLate.Call(_doc, "SaveAs", file, wdFormatFilteredHTML);
                OfficeLate.Set(_doc, "Saved", true);
                return File.Exists(file) ? file : null;
            }
            catch (Exception ex)
            {
                try { DialogRescue.Log("live review save fail: " + ex.Message); } catch { }
                return null;
            }
        }

        /// <summary>
        /// Builds one guide string and one outcome list per question, both in question order. The
        /// guide is blank when ResultForm.ShowGuide is off, and the version is 0 when it cannot be
        /// read.
        /// </summary>
        private ResultDetails BuildDetails()
        {
            int ver = 0;
            try { ver = GradeKit.Version(_word); } catch { ver = 0; }
            ResultDetails d = new ResultDetails
            {
                IsExcel = false,
                OfficeVersion = ver,
                StartedAt = _startedAt,
                SubmittedAt = DateTime.Now,
                LimitMinutes = _minutes
            };
            for (int i = 0; i < _questions.Count; i++)
            {
                string g = "";
                try { g = QuestionGuide.ForWord(DynamicGrader.SpecsOf(_questions[i]), ver); }
                catch { g = ""; }
                d.Guides.Add(ResultForm.ShowGuide ? (g ?? "") : "");
                List<CheckOutcome> o = null;
                try { o = DynamicGrader.OutcomesOf(_questions[i]); } catch { o = null; }
                d.Outcomes.Add(o);
            }
            return d;
        }

        /// <summary>Stop every background watcher before our own modal result window opens.</summary>
        private void PrepareForResult()
        {
            try { if (_dlgWatch != null) { _dlgWatch.Stop(); _dlgWatch.Dispose(); _dlgWatch = null; } } catch { }
            try { if (_repos != null) { _repos.Stop(); _repos.Dispose(); _repos = null; } } catch { }
            try { CtrlGuard.Stop(); } catch { }
            // Drop TopMost so the result window doesn't open behind Word.
            try { TopMost = false; } catch { }
            try { this.Enabled = true; } catch { }
        }

        /// <summary>Grade every question, then record the score and show results (or keep them for judging).</summary>
        private void SubmitExam(bool byTimer)
        {
            if (_submitted || _closing || IsDisposed || Disposing) return;

            // A manual submit waits until no Word dialog is open — a blocking
            // dialog would stall grading.
            if (!byTimer && IsOfficeDialogOpen())
            {
                MessageBox.Show(this,
                    "Word में कोई dialog box अभी खुला है।\n" +
                    "पहले उसे OK/Cancel करके बंद करें, फिर Submit दबाएँ।",
                    "Dialog खुला है", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Set before grading, so a timer tick or another click during the modal result window
            // cannot submit again.
            _submitted = true;
            try { if (_timer != null) _timer.Stop(); } catch { }

            List<bool> results = new List<bool>();
            List<string> questionTexts = new List<string>();
            // SubmitExam handles EVERY submit path — keep the global Kruti flag pinned
            // to THIS exercise so a stale flag from a previous grade can't bleed in.
            DynamicGrader.KrutiDoc = _kruti;
            for (int i = 0; i < _questions.Count; i++)
            {
                bool res;
                // A grader exception counts as a wrong answer for that question.
                try { res = DynamicGrader.GradeLate(_questions[i], _doc); }
                catch { res = false; }
                results.Add(res);
                questionTexts.Add(_questions[i].Text);
            }
            try
            {
                // Partial-credit: out of sum of per-question marks
                double earned = 0, total = 0;
                for (int i = 0; i < results.Count; i++)
                {
                    double m = ResultForm.MarksFor(i + 1);
                    total += m;
                    List<CheckOutcome> outcomes = null;
                    try { outcomes = DynamicGrader.OutcomesOf(_questions[i]); } catch { outcomes = null; }
                    earned += ResultForm.Earned(i + 1, results[i], outcomes);
                }
                // A negative sum is clamped to 0 before it is stored or recorded.
                if (earned < 0) earned = 0;
                if (LiveMode)
                {
                    LiveMarks = earned;
                    LiveResults = results;
                    LiveByTimer = byTimer;

                    // Must run BEFORE Word is closed: GradeKit.Version reads the live instance.
                    try { LiveDetails = BuildDetails(); } catch { LiveDetails = null; }
                    LiveQuestionTexts = questionTexts;
                    // Saved while Word is still open, because the review copy is made from the
                    // live document.
                    LiveReviewFile = SaveReviewHtml();
                }
                else
                {
                    // total is recorded along with earned, so the score is stored against the sum
                    // of marks for this exercise.
                    ScoreStore.Record(ExerciseId, earned, total);
                    ResultDetails details = null;
                    try { details = BuildDetails(); } catch { details = null; }
                    LiveResults = results;
                    LiveDetails = details;
                    LiveByTimer = byTimer;
                    // Background watchers and TopMost are cleared before the modal result window
                    // opens.
                    PrepareForResult();
                    using (ResultForm f = new ResultForm(_title, byTimer, questionTexts, results, details))
                    {
                        // Owned by this form only while its handle is still valid.
                        if (!IsDisposed && !Disposing && IsHandleCreated) f.ShowDialog(this);
                        else f.ShowDialog();
                    }
                }
            }
            catch
            {
                // Grading/UI failure — exam will still close below, never leave it hung
            }
            // Reached after both paths and after any failure, so a submitted exam always closes.
            try { if (!IsDisposed && !Disposing) Close(); } catch { }
        }

        /// <summary>
        /// Static fonts shared by every question card's heading and text labels.
        /// </summary>
        private static readonly Font FHead = new Font("Segoe UI", 8.8f, FontStyle.Bold);
        private static readonly Font FBody = new Font("Segoe UI", 10.0f);
    }
}
