/*
 * Provides the small always-on-top unlock panel shown while the keyboard is locked, and keeps it
 * in front until the right password is entered. When the form is shown, it registers system
 * shortcut hotkeys on its window and starts three timers. One closes or kills Task Manager every
 * 300 ms, one closes the Start menu and pulls focus back every 150 ms, and one refreshes the
 * elapsed-time label every second. The timers, WndProc and OnDeactivate all repeat the same
 * re-front step that returns focus to the password box. A correct password only calls the owner's
 * callback, and user close requests are refused until ForceClose lets OnFormClosing release the
 * hotkeys and stop the timers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace KeyShield
{
    /// <summary>
    /// 키보드 잠금 시 화면 모서리에 고정되는 작은 Overlay.
    ///  - Win+D/E/R/L/M/Tab/Space/P/X/I/S/A/K/G/U 등 주요 조합키를 모두 차단
    ///  - TaskMgr → 창 클래스/제목 + 프로세스 이름으로 실시간 종료
    ///  - Start 메뉴(Windows.UI.Core.CoreWindow) 감시 → 수시로 닫기
    ///  - 비밀번호 프롬프트 창에 계속 포커스 유지 (150ms 주기 + 창 활성화 이벤트)
    /// </summary>
    public class LockOverlayForm : Form
    {
        // ── 표시 위치 열거형 ────────────────────────────────────────────────
        public enum DockPosition { BottomRight, BottomLeft, TopRight, TopLeft }

        // ── Win32 임포트 ────────────────────────────────────────────────────
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        /// <summary>
        /// Sent to this window when a registered combination is pressed; WndProc consumes it.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        private const int WM_CLOSE = 0x0010;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOSIZE = 0x0001;
        /// <summary>
        /// These flags are combined once in OnShown to raise the window into the topmost band
        /// without moving or resizing it.
        /// </summary>
        private const uint SWP_SHOWWINDOW = 0x0040;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(
            IntPtr hWnd, IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy, uint uFlags);

        // ── 수정자 상수 ─────────────────────────────────────────────────────
        private const int MOD_WIN = 0x0008;
        private const int MOD_CONTROL = 0x0002;

        // ── 타이머 ──────────────────────────────────────────────────────────
        private Timer _taskMgrKillTimer;
        private Timer _focusTimer;
        private Timer _elapsedTimer;

        // ── UI ───────────────────────────────────────────────────────────────
        private Label _titleLabel;
        private Label _lockTimeLabel;
        private Label _elapsedLabel;
        private TextBox _pwBox;
        private Label _errorLabel;
        private Button _unlockBtn;
        private IContainer components;

        // ── 상태 ─────────────────────────────────────────────────────────────
        private readonly string _correctPassword;
        private readonly Action _onUnlocked;
        /// <summary>
        /// Set only by ForceClose; while false, OnFormClosing cancels user-initiated closes.
        /// </summary>
        private bool _forceClose;
        /// <summary>
        /// Captured at construction and used both for the lock-time label and as the start of the
        /// elapsed counter.
        /// </summary>
        private DateTime _lockedAt;

        public bool HasPasswordInput
        {
            get
            {
                // Reflects only the current text; a failed attempt clears the box and makes this
                // false again.
                return _pwBox != null && _pwBox.Text.Length > 0;
            }
        }

        /// <summary>
        /// Incremented on every TryUnlock call, successful or not, while FailCount counts only
        /// mismatches; one wrong then one right attempt gives TryCount 2 and FailCount 1.
        /// </summary>
        public int TryCount { get; private set; }
        public int FailCount { get; private set; }

        public void ClearPasswordInput()
        {
            if (IsDisposed) return;
            if (_pwBox != null)
            {
                // Clearing raises TextChanged with empty text, which leaves LastInputTimeUtc
                // unchanged.
                _pwBox.Clear();
            }
        }

        // 마지막으로 비밀번호 입력란에 데이터가 들어온 시간(UTC)
        public DateTime LastInputTimeUtc { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// Holds only the ids whose registration succeeded, so only these are unregistered on
        /// close.
        /// </summary>
        private readonly List<int> _hotKeyIds = new List<int>();
        /// <summary>
        /// Each registration attempt consumes one id even if it fails, so the 21 combinations
        /// always use ids 8000 to 8020.
        /// </summary>
        private int _hotKeyIdCounter = 8000;

        // ── 생성자 ──────────────────────────────────────────────────────────
        [Obsolete("Use LockOverlayForm(string, Action, DockPosition)", true)]
        private LockOverlayForm() { }

        /// <summary>
        /// Only builds and places the panel; hotkeys and timers start in OnShown, so nothing is
        /// blocked until the form is shown.
        /// </summary>
        public LockOverlayForm(string correctPassword, Action onUnlocked, DockPosition dock = DockPosition.BottomRight)
        {
            _correctPassword = correctPassword;
            _onUnlocked = onUnlocked;
            // Must come before InitUI, which formats this time into the lock-time label.
            _lockedAt = DateTime.Now;
            InitUI();
            // Runs after InitUI has fixed the size, because each corner position is computed from
            // Width and Height.
            PositionForm(dock);
        }

        // ── 핫키 등록 ────────────────────────────────────────────────────────
        /// <summary>
        /// Win 키 조합 + Ctrl+Esc 등 주요 시스템 단축키를 모두 등록합니다.
        /// </summary>
        private void RegisterWinKeyHotkeys()
        {
            // Each entry is a modifier flag plus a virtual-key code passed straight to
            // RegisterHotKey; a combination that cannot be registered is skipped and stays
            // unblocked.
            var combos = new (int mods, int vk)[]
            {
                (MOD_WIN, 0x44), // Win+D  바탕화면 보기
                (MOD_WIN, 0x45), // Win+E  파일 탐색기
                (MOD_WIN, 0x52), // Win+R  실행
                (MOD_WIN, 0x4C), // Win+L  화면 잠금
                (MOD_WIN, 0x4D), // Win+M  창 최소화
                (MOD_WIN, 0x09), // Win+Tab 작업 보기
                (MOD_WIN, 0x20), // Win+Space 입력 언어 전환
                (MOD_WIN, 0x50), // Win+P  프레젠테이션
                (MOD_WIN, 0x58), // Win+X  파워 메뉴
                (MOD_WIN, 0x49), // Win+I  설정
                (MOD_WIN, 0x53), // Win+S  검색
                (MOD_WIN, 0x41), // Win+A  알림 센터
                (MOD_WIN, 0x4B), // Win+K  캐스팅
                (MOD_WIN, 0x47), // Win+G  게임 바
                (MOD_WIN, 0x55), // Win+U  접근성
                (MOD_WIN, 0xBC), // Win+,  미리보기
                (MOD_WIN, 0x26), // Win+Up
                (MOD_WIN, 0x28), // Win+Down
                (MOD_WIN, 0x25), // Win+Left
                (MOD_WIN, 0x27), // Win+Right
                (MOD_CONTROL, 0x1B), // Ctrl+Esc 시작 메뉴
             };

            foreach (var (mods, vk) in combos)
            {
                int id = _hotKeyIdCounter++;
                // Called from OnShown, so Handle refers to the live window the hotkeys are bound
                // to.
                if (RegisterHotKey(Handle, id, mods, vk))
                    _hotKeyIds.Add(id);
            }
        }

        private void UnregisterAllHotkeys()
        {
            foreach (var id in _hotKeyIds)
                UnregisterHotKey(Handle, id);
            // Cleared so that a second call does nothing.
            _hotKeyIds.Clear();
        }

        // ── 작업 관리자 실시간 종료 워처 ─────────────────────────────────────
        private void StartTaskMgrWatcher()
        {
            if (_taskMgrKillTimer == null)
            {
                // Created lazily; Stop disposes it and nulls the field, so a later Start builds a
                // fresh timer.
                _taskMgrKillTimer = new Timer { Interval = 300 };
                _taskMgrKillTimer.Tick += TaskMgrKill_Tick;
            }
            _taskMgrKillTimer.Start();
        }

        private void StopTaskMgrWatcher()
        {
            _taskMgrKillTimer?.Stop();
            _taskMgrKillTimer?.Dispose();
            _taskMgrKillTimer = null;
        }

        private void TaskMgrKill_Tick(object sender, EventArgs e)
        {
            bool killed = false;

            // 1) 창 클래스별 찾기 (WM_CLOSE → 부드러운 종료)
            IntPtr h = FindWindow("TaskManagerWindow", null);
            // Task Manager is looked up three ways: by window class, then by its Korean and
            // English titles. Each match is asked to close with WM_CLOSE, and PostMessage returns
            // without waiting for the close.
            if (h != IntPtr.Zero) { PostMessage(h, WM_CLOSE, IntPtr.Zero, IntPtr.Zero); killed = true; }

            // 2) 창 제목으로 찾기
            h = FindWindow(null, "작업 관리자");
            if (h != IntPtr.Zero) { PostMessage(h, WM_CLOSE, IntPtr.Zero, IntPtr.Zero); killed = true; }
            h = FindWindow(null, "Task Manager");
            if (h != IntPtr.Zero) { PostMessage(h, WM_CLOSE, IntPtr.Zero, IntPtr.Zero); killed = true; }

            // 3) 프로세스 강제 종료 (창 닫기 실패 대비)
            foreach (var proc in Process.GetProcessesByName("Taskmgr"))
            {
                // Any remaining Taskmgr process is killed outright; a failed Kill is ignored until
                // the next tick retries, and each Process object is disposed either way.
                try { proc.Kill(); killed = true; }
                catch { }
                finally { proc.Dispose(); }
            }

            // 작업 관리자를 닫았으면 Overlay를 다시 포커스 획득
            if (killed)
            {
                // Toggling TopMost off and on re-applies the topmost placement, so the panel rises
                // above the window it just closed before focus is taken back.
                TopMost = false;
                TopMost = true;
                BringToFront();
                Activate();
                _pwBox?.Focus();
            }
        }

        // ── Start 메뉴 & 포커스 강탈 감시 ───────────────────────────────────
        private void StartFocusTimer()
        {
            if (_focusTimer == null)
            {
                _focusTimer = new Timer { Interval = 150 };
                _focusTimer.Tick += FocusTimer_Tick;
            }
            _focusTimer.Start();
        }

        private void StopFocusTimer()
        {
            _focusTimer?.Stop();
            _focusTimer?.Dispose();
            _focusTimer = null;
        }

        private void FocusTimer_Tick(object sender, EventArgs e)
        {
            // Does nothing while hidden, so hiding the panel also pauses Start-menu closing and
            // focus grabbing.
            if (IsDisposed || !Visible) return;

            // Start 메뉴 창 강제 닫기
            IntPtr startMenu = FindWindow("Windows.UI.Core.CoreWindow", "시작");
            // The Start menu is found by its window class and the Korean title, or else the
            // English title, and is asked to close.
            if (startMenu == IntPtr.Zero)
                startMenu = FindWindow("Windows.UI.Core.CoreWindow", "Start");
            if (startMenu != IntPtr.Zero)
                PostMessage(startMenu, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

            // Runs on every tick whether or not anything changed, so any window that takes the
            // foreground loses it within about 150 ms.
            TopMost = false;
            TopMost = true;
            BringToFront();
            Activate();
            _pwBox.Focus();
        }

        // ── 잠금 경과 시간 타이머 ────────────────────────────────────────────
        private void StartElapsedTimer()
        {
            if (_elapsedTimer == null)
            {
                _elapsedTimer = new Timer { Interval = 1000 };
                _elapsedTimer.Tick += ElapsedTimer_Tick;
            }
            _elapsedTimer.Start();
        }

        private void StopElapsedTimer()
        {
            _elapsedTimer?.Stop();
            _elapsedTimer?.Dispose();
            _elapsedTimer = null;
        }

        private void ElapsedTimer_Tick(object sender, EventArgs e)
        {
            if (IsDisposed) return;
            UpdateElapsedLabel();
        }

        private void UpdateElapsedLabel()
        {
            var elapsed = DateTime.Now - _lockedAt;
            // Example: after 3725 s TotalHours is 1.03, giving "01:02:05"; under an hour, 125 s
            // gives "02:05". Hours keep counting past 24.
            string elapsedStr = elapsed.TotalHours >= 1
                ? $"{(int)elapsed.TotalHours:D2}:{elapsed.Minutes:D2}:{elapsed.Seconds:D2}"
                : $"{elapsed.Minutes:D2}:{elapsed.Seconds:D2}";
            _elapsedLabel.Text = $"⏱ {elapsedStr}";
        }

        // ── UI 초기화 ────────────────────────────────────────────────────────
        private void InitUI()
        {
            // ControlBox off and an empty Text leave the panel without minimize, maximize or close
            // buttons.
            FormBorderStyle = FormBorderStyle.FixedSingle;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // All child controls are placed at absolute positions inside this 252 by 185 size.
            Size = new Size(252, 185);
            BackColor = Color.FromArgb(28, 28, 28);
            Text = "";
            ControlBox = false;

            // 타이틀 라벨 (잠금 여부)
            _titleLabel = new Label
            {
                Text = "🔒 " + Strings.App_Title,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                AutoSize = false,
                Size = new Size(232, 22),
                Location = new Point(8, 6),
                TextAlign = ContentAlignment.MiddleLeft,
            };

            // 잠금 시각
            _lockTimeLabel = new Label
            {
                Text = $"🕐 {_lockedAt:HH:mm:ss}",
                ForeColor = Color.FromArgb(180, 180, 180),
                Font = new Font("Segoe UI", 8),
                AutoSize = false,
                Size = new Size(232, 18),
                Location = new Point(8, 28),
                TextAlign = ContentAlignment.MiddleLeft,
            };

            // 잠금 경과 시간
            _elapsedLabel = new Label
            {
                Text = "⏱ 00:00",
                ForeColor = Color.FromArgb(100, 180, 255),
                Font = new Font("Segoe UI", 8),
                AutoSize = false,
                Size = new Size(232, 18),
                Location = new Point(8, 46),
                TextAlign = ContentAlignment.MiddleLeft,
            };

            // 비밀번호 입력창
            _pwBox = new TextBox
            {
                PasswordChar = '●',
                Location = new Point(8, 72),
                Size = new Size(232, 26),
                Font = new Font("Segoe UI", 10),
                BackColor = Color.FromArgb(50, 50, 50),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
            };
            _pwBox.KeyDown += PwBox_KeyDown;
            // Stamps the time only for non-empty text, so clearing the box after a failure does
            // not count as input.
            _pwBox.TextChanged += (_, __) => { if (_pwBox.Text.Length > 0) LastInputTimeUtc = DateTime.UtcNow; };

            // 오류 메시지
            _errorLabel = new Label
            {
                Text = "",
                ForeColor = Color.Tomato,
                Font = new Font("Segoe UI", 8),
                AutoSize = false,
                Size = new Size(232, 18),
                Location = new Point(8, 102),
                TextAlign = ContentAlignment.MiddleLeft,
            };

            // 잠금 해제 버튼
            _unlockBtn = new Button
            {
                Text = Strings.Menu_Lock.Contains("Lock") ? "Unlock" : "잠금 해제",
                Location = new Point(8, 124),
                Size = new Size(232, 32),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                Cursor = Cursors.Hand,
            };
            _unlockBtn.FlatAppearance.BorderSize = 0;
            // The button and the Enter key both lead to TryUnlock, so the attempt counts are kept
            // the same way for either.
            _unlockBtn.Click += (_, __) => TryUnlock();

            Controls.AddRange(new Control[] { _titleLabel, _lockTimeLabel, _elapsedLabel, _pwBox, _errorLabel, _unlockBtn });
        }

        private void PositionForm(DockPosition dock)
        {
            var screen = Screen.PrimaryScreen.WorkingArea;
            Point pt;
            switch (dock)
            {
                case DockPosition.BottomRight:
                    // Keeps a 14-pixel margin from the primary screen's working area; the default
                    // branch leaves the current location for values outside the enum.
                    pt = new Point(screen.Right - Width - 14, screen.Bottom - Height - 14);
                    break;
                case DockPosition.BottomLeft:
                    pt = new Point(screen.Left + 14, screen.Bottom - Height - 14);
                    break;
                case DockPosition.TopRight:
                    pt = new Point(screen.Right - Width - 14, screen.Top + 14);
                    break;
                case DockPosition.TopLeft:
                    pt = new Point(screen.Left + 14, screen.Top + 14);
                    break;
                default:
                    pt = Location;
                    break;
            }
            Location = pt;
        }

        // ── 이벤트 핸들러 ────────────────────────────────────────────────────
        private void PwBox_KeyDown(object sender, KeyEventArgs e)
        {
            // SuppressKeyPress keeps the Enter key from being processed further by the text box.
            if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; TryUnlock(); }
        }

        private void TryUnlock()
        {
            TryCount++;
            // The typed text is lowercased with invariant rules and then compared exactly with the
            // stored password.
            string input = (_pwBox.Text ?? "").ToLowerInvariant();
            if (input == _correctPassword)
            {
                // On success only the callback runs; the panel is neither closed nor cleared here.
                _onUnlocked?.Invoke();
            }
            else
            {
                FailCount++;
                // Clearing on failure forces a full retype before the next attempt.
                _pwBox.Clear();
                ShowError(Strings.Msg_WrongPassword);
            }
        }

        private void ShowError(string msg)
        {
            _errorLabel.Text = msg;
            // Each message gets its own one-shot timer that disposes itself after its tick; the
            // IsDisposed check skips the label when the form is already gone.
            var t = new Timer { Interval = 2000 };
            t.Tick += (_, __) => { if (!IsDisposed) _errorLabel.Text = ""; t.Dispose(); };
            t.Start();
        }

        // ── WndProc / 수명 주기 ──────────────────────────────────────────────
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Done in OnShown rather than the constructor so that SetWindowPos and RegisterHotKey
            // get a real window handle; blocking starts only from here.
            SetWindowPos(Handle, HWND_TOPMOST, 0, 0, 0, 0,
                         SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
            RegisterWinKeyHotkeys();
            StartTaskMgrWatcher();
            StartFocusTimer();
            StartElapsedTimer();
            // 즉시 첫 표시
            BringToFront();
            Activate();
            _pwBox.Focus();
        }

        /// <summary>창이 비활성화되면 즉시 재활성화 (포커스 강탈 방어)</summary>
        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // Only pulls the window back while it is visible and not disposed.
            if (!IsDisposed && Visible)
            {
                // 다른 창이 활성화됐음 → 다시 가져오기
                TopMost = false;
                TopMost = true;
                BringToFront();
                Activate();
                _pwBox.Focus();
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY)
            {
                // 핫키 감지 시 previously foreground 창에 focus를 뺏기지 않도록
                BringToFront();
                Activate();
                _pwBox.Focus();
                return;
            }

            // WM_MOUSEACTIVATE: 비밀번호창 외 영역 클릭 시 focus 재탈환
            const int WM_MOUSEACTIVATE = 0x0021;
            if (m.Msg == WM_MOUSEACTIVATE)
            {
                // The base handler runs first so the default activation reply is returned before
                // focus moves to the password box.
                base.WndProc(ref m);
                BringToFront();
                _pwBox.Focus();
                return;
            }

            // WM_WTSSESSION_CHANGE (Terminal Services 세션 변경)
            const int WM_WTSSESSION_CHANGE = 0x02B1;
            // Focus is reclaimed, but the message still goes on to base processing below.
            if (m.Msg == WM_WTSSESSION_CHANGE)
            {
                BringToFront();
                Activate();
                _pwBox.Focus();
            }

            base.WndProc(ref m);
        }

        // 우리가 강제로 닫지 않는 한 사용자 종료 차단
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A Close call from code also reports UserClosing, so _forceClose is what lets
            // ForceClose through; other reasons, such as a system shutdown, skip the cancel and
            // clean up.
            if (!_forceClose && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                // 종료 요청 시에도 포커스 유지 시도
                BringToFront();
                _pwBox.Focus();
                return;
            }

            // Hotkeys are released and all timers stopped only on a real close; a cancelled close
            // keeps every block running.
            UnregisterAllHotkeys();
            StopTaskMgrWatcher();
            StopFocusTimer();
            StopElapsedTimer();
            base.OnFormClosing(e);
        }

        public void ForceClose()
        {
            // The flag must be set before Close so that OnFormClosing does not cancel it.
            _forceClose = true;
            if (!IsDisposed)
                Close();
        }

        public void FocusPasswordBox()
        {
            // Ignored once the form is disposed.
            if (!IsDisposed && _pwBox != null)
                _pwBox.Focus();
        }

        // ── Dispose ──────────────────────────────────────────────────────────
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "LockOverlayForm";
        }
    }
}
