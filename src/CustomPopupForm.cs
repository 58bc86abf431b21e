/*
 * Shows a fixed 600 by 200 message popup that stays on top, never takes focus, fades in, holds,
 * then fades out and closes itself. After the form is shown it is centered, and one 15 ms timer
 * drives both fades, changing opacity by 0.08 per tick. Once the popup is nearly opaque, a second
 * timer starts; its single tick after the given duration sets isClosing, which switches the same
 * fade timer to fading out. Red or dark red popups also shake as they fade out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace KeyShield
{
    public class CustomPopupForm : Form
    {
        private readonly System.Windows.Forms.Timer lifeTimer;
        private readonly System.Windows.Forms.Timer fadeTimer;

        private bool isClosing = false;  // 後で閉じるかどうか

        private bool shakeMode = false;
        private int shakeStep = 0;

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x00000008; // WS_EX_TOPMOST
                cp.ExStyle |= 0x00000080; // WS_EX_TOOLWINDOW（タスクバー完全非表示）
                cp.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE（クリックしてもフォーカスが奪われない）
                return cp;
            }
        }

        public CustomPopupForm(string message, int durationMs = 1500, Color? backColor = null)
        {
            // --- フォーム基本 ---
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Opacity = 0;

            AutoSize = false;
            BackColor = backColor ?? Color.FromArgb(45, 45, 45);
            // Only the named Color.Red and Color.DarkRed match; an equal ARGB value from FromArgb
            // does not, because Color equality also compares the name.
            if (backColor == Color.DarkRed || backColor == Color.Red)
                shakeMode = true;

            // --- テキストラベル ---
            var lbl = new Label
            {
                Text = message,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 20, FontStyle.Bold),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            Controls.Add(lbl);

            // --- フォームサイズを明示（自動拡大禁止）---
            // 文字の量に関係なく、このサイズで固定
            ClientSize = new Size(600, 200);

            // --- フェードAnimation ---
            fadeTimer = new System.Windows.Forms.Timer { Interval = 15 };
            fadeTimer.Tick += FadeAnimation;

            Shown += (_, __) =>
            {
                // Centering happens once the form is shown, using the final window size against
                // the primary screen's working area.
                CenterOnScreen();
                fadeTimer.Start();
            };

            // --- 表示時間 ---
            lifeTimer = new System.Windows.Forms.Timer { Interval = durationMs };
            lifeTimer.Tick += (_, __) =>
            {
                lifeTimer.Stop();
                isClosing = true;   // ← 終了フラグ
            };
        }

        private void CenterOnScreen()
        {
            var wa = Screen.PrimaryScreen.WorkingArea;
            int x = wa.Left + (wa.Width - Width) / 2;
            int y = wa.Top + (wa.Height - Height) / 2;
            Location = new Point(x, y);
        }

        private void FadeAnimation(object sender, EventArgs e)
        {
            if (!isClosing)
            {
                // ---- フェードイン ----
                if (Opacity < 0.95)
                {
                    // Starting at 0, twelve steps reach 0.96, about 180 ms, after which the hold
                    // timer is started.
                    Opacity += 0.08;
                }
                else
                {
                    // フェードイン完了 → 表示時間スタート
                    lifeTimer.Start();
                }
            }
            else
            {
                // Twelve alternating 10-pixel moves, left then right, make the popup shake and
                // leave it where it started.
                if (shakeMode && shakeStep < 12)
                {
                    Left += (shakeStep % 2 == 0) ? -10 : +10;
                    shakeStep++;
                }
                // ---- フェードアウト ----
                if (Opacity > 0)
                {
                    // Form opacity is kept within 0 to 1, so the steps end at exactly 0 and the
                    // next tick stops the timer and closes the form.
                    Opacity -= 0.08;
                }
                else
                {
                    fadeTimer.Stop();
                    Close();
                }
            }
        }
    }
}
