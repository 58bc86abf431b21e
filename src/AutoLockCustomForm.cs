/*
 * Dialog that sets the auto-lock idle time in minutes and seconds. OK clamps the total to between
 * 5 seconds and one day and leaves the result and a message saying what was set in its properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace KeyShield
{
    /// <summary>
    /// Modal dialog. The caller passes the current idle seconds, shows the dialog, and on
    /// DialogResult.OK reads Seconds and ResultMessage. On Cancel, Seconds keeps the value from the
    /// constructor argument after clamping, and ResultMessage stays empty.
    /// </summary>
    public class AutoLockCustomForm : Form
    {
        /// <summary>
        /// The smallest total OK accepts, so 0 minutes and 0 seconds is saved as 0 minutes and 5
        /// seconds.
        /// </summary>
        private const int MinTotalSeconds = 5;
        private const int MaxTotalSeconds = 86400; // 1 day
        /// <summary>
        /// 1440 is 86400 / 60, so the minutes box alone can reach the one-day cap. 1440 minutes
        /// plus any seconds goes past it, and OK clamps the total back.
        /// </summary>
        private const int MaxMinutes = 1440;

        // 結果
        public int Seconds { get; private set; }
        public string ResultMessage { get; private set; } = "";

        // UI
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblSec;
        private System.Windows.Forms.Label lblMin;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.NumericUpDown nudSeconds;
        private System.Windows.Forms.NumericUpDown nudMinutes;

        public AutoLockCustomForm(int currentSeconds)
        {
            // Must run first because every later step writes text, handlers or values into the
            // controls it creates.
            InitializeComponent();

            ApplyLocalization();
            WireUpEvents();
            ConfigureAcceptCancel();
            SetInitialValue(currentSeconds);
        }

        private void ApplyLocalization()
        {
            Text = Strings.AutoLockCustom_Title;
            lblTitle.Text = Strings.Form_AutoLock_Label;
            btnOk.Text = Strings.Common_OK;
            btnCancel.Text = Strings.Common_Cancel;
            lblMin.Text = Strings.Unit_Minutes;
            lblSec.Text = Strings.Unit_Seconds;
        }

        private void WireUpEvents()
        {
            // Removing the handler before adding it keeps one handler per button if this runs
            // again, so a single click never runs BtnOk_Click twice.
            btnOk.Click -= BtnOk_Click;
            btnOk.Click += BtnOk_Click;

            btnCancel.Click -= BtnCancel_Click;
            btnCancel.Click += BtnCancel_Click;
        }

        private void ConfigureAcceptCancel()
        {
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, and ShowDialog returns Cancel.
            DialogResult = DialogResult.Cancel;
        }

        private void SetInitialValue(int currentSeconds)
        {
            // For example, 125 shows as 2 min 5 s, 3 becomes 5 (0 min 5 s), and 100000 becomes
            // 86400 (1440 min 0 s).
            int initialTotal = Math.Clamp(currentSeconds, MinTotalSeconds, MaxTotalSeconds);
            int minutes = initialTotal / 60;
            int seconds = initialTotal % 60;

            // The ranges are set before Value because NumericUpDown throws when Value is assigned
            // outside Minimum..Maximum.
            nudMinutes.Minimum = 0;
            nudMinutes.Maximum = MaxMinutes;

            nudSeconds.Minimum = 0;
            nudSeconds.Maximum = 59;

            nudMinutes.Value = Math.Clamp(minutes, 0, MaxMinutes);
            nudSeconds.Value = Math.Clamp(seconds, 0, 59);

            // Keeps Seconds equal to what the boxes show, even if the dialog is then cancelled.
            Seconds = initialTotal;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Commits text that is typed but not yet validated into Value, such as a number
            // followed directly by Enter, so the typed number is what gets counted.
            CommitNumericUpDown(nudMinutes);
            CommitNumericUpDown(nudSeconds);

            int minutes = (int)nudMinutes.Value;
            int seconds = (int)nudSeconds.Value;

            int requested;
            try
            {
                // For example, 1440 min 30 s gives 86430, which is clamped to 86400, so requested
                // differs from clamped and the adjusted message is chosen. An overflow counts as
                // the cap.
                requested = checked(minutes * 60 + seconds);
            }
            catch (OverflowException)
            {
                requested = MaxTotalSeconds;
            }

            int clamped = Math.Clamp(requested, MinTotalSeconds, MaxTotalSeconds);

            // Writes the clamped total back so the boxes show what was kept: 0 min 2 s becomes 0
            // min 5 s.
            nudMinutes.Value = Math.Clamp(clamped / 60, 0, MaxMinutes);
            nudSeconds.Value = Math.Clamp(clamped % 60, 0, 59);

            Seconds = clamped;

            if (requested == clamped)
            {
                ResultMessage = string.Format(Strings.Msg_AutoLockSet, FormatSeconds(clamped));
            }
            else
            {
                // The adjusted message names both the value kept and the value typed.
                ResultMessage = string.Format(Strings.Msg_AutoLockAdjusted, FormatSeconds(clamped), FormatSeconds(requested));
            }

            DialogResult = DialogResult.OK;
        }

        private static string FormatSeconds(int totalSeconds)
        {
            // A negative total prints as zero. For example, 125 gives "2" plus the minutes unit, a
            // space, and "5" plus the seconds unit; 120 gives minutes only; 0 gives "0" plus the
            // seconds unit.
            totalSeconds = Math.Max(0, totalSeconds);
            int m = totalSeconds / 60;
            int s = totalSeconds % 60;

            string mUnit = Strings.Unit_Minutes;
            string sUnit = Strings.Unit_Seconds;

            if (m > 0 && s > 0) return $"{m}{mUnit} {s}{sUnit}";
            if (m > 0) return $"{m}{mUnit}";
            if (s > 0) return $"{s}{sUnit}";
            return "0" + sUnit;
        }

        private static void CommitNumericUpDown(NumericUpDown nud)
        {
            // Blank text counts as 0, text that does not parse becomes Minimum, and out-of-range
            // numbers are clamped, so the Value assignment cannot throw. For example, 75 in the
            // seconds box becomes 59.
            if (string.IsNullOrWhiteSpace(nud.Text))
                nud.Text = "0";

            if (!decimal.TryParse(nud.Text, out var v))
                v = nud.Minimum;

            if (v < nud.Minimum) v = nud.Minimum;
            if (v > nud.Maximum) v = nud.Maximum;

            nud.Value = v;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The placeholder texts such as "label1" are replaced by ApplyLocalization, and
        /// SetInitialValue sets the NumericUpDown ranges again.
        /// </summary>
        private void InitializeComponent()
        {
            lblTitle = new System.Windows.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            lblSec = new System.Windows.Forms.Label();
            lblMin = new System.Windows.Forms.Label();
            nudSeconds = new System.Windows.Forms.NumericUpDown();
            nudMinutes = new System.Windows.Forms.NumericUpDown();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nudSeconds).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nudMinutes).BeginInit();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblTitle.Location = new System.Drawing.Point(12, 9);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new System.Drawing.Size(45, 17);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "label1";
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.FromArgb(40, 40, 40);
            panel1.Controls.Add(lblSec);
            panel1.Controls.Add(lblMin);
            panel1.Controls.Add(nudSeconds);
            panel1.Controls.Add(nudMinutes);
            panel1.Location = new System.Drawing.Point(12, 38);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(222, 86);
            panel1.TabIndex = 1;
            // 
            // lblSec
            // 
            lblSec.AutoSize = true;
            lblSec.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            lblSec.Location = new System.Drawing.Point(113, 17);
            lblSec.Name = "lblSec";
            lblSec.Size = new System.Drawing.Size(43, 17);
            lblSec.TabIndex = 3;
            lblSec.Text = "label3";
            // 
            // lblMin
            // 
            lblMin.AutoSize = true;
            lblMin.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            lblMin.Location = new System.Drawing.Point(22, 17);
            lblMin.Name = "lblMin";
            lblMin.Size = new System.Drawing.Size(43, 17);
            lblMin.TabIndex = 2;
            lblMin.Text = "label2";
            // 
            // nudSeconds
            // 
            nudSeconds.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            nudSeconds.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            nudSeconds.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            nudSeconds.ForeColor = System.Drawing.Color.Gainsboro;
            nudSeconds.Location = new System.Drawing.Point(113, 41);
            nudSeconds.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
            nudSeconds.Name = "nudSeconds";
            nudSeconds.Size = new System.Drawing.Size(85, 25);
            nudSeconds.TabIndex = 1;
            nudSeconds.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // nudMinutes
            // 
            nudMinutes.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            nudMinutes.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            nudMinutes.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            nudMinutes.ForeColor = System.Drawing.Color.Gainsboro;
            nudMinutes.Location = new System.Drawing.Point(22, 41);
            nudMinutes.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
            nudMinutes.Name = "nudMinutes";
            nudMinutes.Size = new System.Drawing.Size(85, 25);
            nudMinutes.TabIndex = 0;
            nudMinutes.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.BackColor = System.Drawing.Color.FromArgb(55, 55, 55);
            flowLayoutPanel1.Location = new System.Drawing.Point(12, 142);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(222, 1);
            flowLayoutPanel1.TabIndex = 4;
            // 
            // btnOk
            // 
            btnOk.BackColor = System.Drawing.Color.FromArgb(70, 70, 70);
            btnOk.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(80, 80, 80);
            btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnOk.ForeColor = System.Drawing.Color.White;
            btnOk.Location = new System.Drawing.Point(108, 156);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(60, 30);
            btnOk.TabIndex = 2;
            btnOk.Text = "button1";
            btnOk.UseVisualStyleBackColor = false;
            // 
            // btnCancel
            // 
            btnCancel.BackColor = System.Drawing.Color.FromArgb(60, 60, 60);
            btnCancel.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(80, 80, 80);
            btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnCancel.ForeColor = System.Drawing.Color.White;
            btnCancel.Location = new System.Drawing.Point(174, 156);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(60, 30);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "button2";
            btnCancel.UseVisualStyleBackColor = false;
            // 
            // AutoLockCustomForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(32, 32, 32);
            ClientSize = new System.Drawing.Size(249, 201);
            Controls.Add(flowLayoutPanel1);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            Controls.Add(panel1);
            Controls.Add(lblTitle);
            Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            ForeColor = System.Drawing.Color.Gainsboro;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AutoLockCustomForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "AutoLockCustomForm";
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nudSeconds).EndInit();
            ((System.ComponentModel.ISupportInitialize)nudMinutes).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
