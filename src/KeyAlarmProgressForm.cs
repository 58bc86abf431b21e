/*
 * Shows a borderless, semi-transparent, always-on-top list of countdowns for keys that will fire
 * automatically, and redraws it every 500 ms. On each tick it reads the key-to-deadline map and a
 * master on/off flag through the two delegates passed in. It builds one text line per deadline
 * still in the future, then adds, removes or reuses labels so the panel holds exactly that many.
 * The form hides whenever the feature is off or nothing is pending, and shows itself again on the
 * next tick with something to display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace KeyShield
{
    /// <summary>
    /// 시간 초과로 자동 발동될 키들의 남은 시간을 표시합니다.
    /// 설정된 화면 위치(기본: 우하단)에 표시되며 남은 시간이 있는 키만 표시됩니다.
    /// </summary>
    public class KeyAlarmProgressForm : Form
    {
        private FlowLayoutPanel _panel;
        private Timer _timer;
        /// <summary>
        /// Called on every tick; the returned dictionary is only read here, never modified.
        /// </summary>
        private readonly Func<Dictionary<Keys, DateTime>> _getTriggersFunc;
        private readonly Func<bool> _getMasterEnabled;
        /// <summary>
        /// One of TopLeft, TopRight, BottomLeft, BottomRight or Center; any other text falls back
        /// to bottom right.
        /// </summary>
        private string _popupPos;
        private System.ComponentModel.IContainer components;

        public KeyAlarmProgressForm(
            Func<Dictionary<Keys, DateTime>> getTriggersFunc,
            Func<bool> getMasterEnabled,
            string popupPos = "BottomRight")
        {
            InitializeComponent();
            // Both delegates are assigned before InitUI starts the timer whose ticks call them.
            _getMasterEnabled = getMasterEnabled;
            _getTriggersFunc = getTriggersFunc;
            _popupPos = popupPos;
            InitUI();
        }

        private void InitUI()
        {
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Color.FromArgb(30, 30, 30);
            TopMost = true;
            ShowInTaskbar = false;
            Opacity = 0.9;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartPosition = FormStartPosition.Manual;

            _panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(8)
            };
            Controls.Add(_panel);

            // The timer starts during construction, and Timer_Tick calls Show itself, so the form
            // appears once something is pending even if the owner never shows it. It belongs to
            // components, so closing or disposing the form stops it.
            _timer = new Timer(components) { Interval = 500 };
            _timer.Tick += Timer_Tick;
            _timer.Start();

            UpdatePosition();
        }

        /// <summary>
        /// Uses the current Width and Height, so it must run after the labels have resized the
        /// form; a 10-pixel gap is kept from the edges of the primary screen's working area.
        /// </summary>
        private void UpdatePosition()
        {
            var screen = Screen.PrimaryScreen.WorkingArea;
            Point pt;
            switch (_popupPos)
            {
                case "TopLeft": pt = new Point(screen.Left + 10, screen.Top + 10); break;
                case "TopRight": pt = new Point(screen.Right - Width - 10, screen.Top + 10); break;
                case "BottomLeft": pt = new Point(screen.Left + 10, screen.Bottom - Height - 10); break;
                case "BottomRight": pt = new Point(screen.Right - Width - 10, screen.Bottom - Height - 10); break;
                case "Center": pt = new Point(screen.Left + (screen.Width - Width) / 2, screen.Top + (screen.Height - Height) / 2); break;
                default: pt = new Point(screen.Right - Width - 10, screen.Bottom - Height - 10); break;
            }
            Location = pt;
        }

        public void SetPopupPosition(string popupPos)
        {
            _popupPos = popupPos;
            UpdatePosition();
        }

        // ── 타이머 ───────────────────────────────────────────────────────────
        private void Timer_Tick(object sender, EventArgs e)
        {
            // 전체 기능이 꺼져 있으면 즉시 숨김
            if (!_getMasterEnabled())
            {
                Hide();
                return;
            }

            var triggers = _getTriggersFunc();
            // An empty map hides the form without touching the existing labels.
            if (!triggers.Any()) { Hide(); return; }

            var now = DateTime.Now;

            // 남은 시간 기준으로 표시 문자열 목록 생성
            var bars = triggers
                .Select(kv =>
                {
                    // Example: a deadline 125.4 s away gives TotalMinutes 2.09 and Seconds 5,
                    // shown as "02:05"; minutes are not wrapped into hours, so 3700 s shows
                    // "61:40". Past deadlines return null and are filtered out.
                    var remaining = kv.Value - now;
                    if (remaining.TotalSeconds < 0) return null;
                    return $"{KeyHelper.GetDisplayName(kv.Key)}  -  {(int)remaining.TotalMinutes:D2}:{remaining.Seconds:D2}";
                })
                .Where(t => t != null)
                .ToList();

            // The map can still hold entries whose deadlines have all passed; that case also hides
            // the form.
            if (!bars.Any()) { Hide(); return; }

            // 컨트롤 개수를 bars에 맞게 맞추기
            while (_panel.Controls.Count < bars.Count)
                _panel.Controls.Add(new Label
                {
                    ForeColor = Color.White,
                    BackColor = Color.FromArgb(180, 0, 0, 0),
                    Font = new Font("Segoe UI", 10, FontStyle.Bold),
                    AutoSize = true,
                    Margin = new Padding(4, 2, 4, 2),
                    Padding = new Padding(6, 2, 6, 2)
                });

            // Surplus labels are removed from the end, so the remaining ones keep their order and
            // only their text is rewritten. A removed label is disposed with the font it was given.
            while (_panel.Controls.Count > bars.Count)
            {
                var surplus = _panel.Controls[_panel.Controls.Count - 1];
                _panel.Controls.RemoveAt(_panel.Controls.Count - 1);
                surplus.Font.Dispose();
                surplus.Dispose();
            }

            for (int i = 0; i < bars.Count; i++)
                ((Label)_panel.Controls[i]).Text = bars[i];

            if (!Visible) Show();
            // Re-anchored after every update because AutoSize lets the form's size follow the
            // longest label and the number of rows.
            UpdatePosition();
        }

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
            Text = "KeyAlarmProgressForm";
        }
    }
}
