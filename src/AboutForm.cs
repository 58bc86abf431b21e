/*
 * Builds the About dialog entirely in code. The constructor clears what the designer added and
 * creates the controls. It then fills them with localized text plus the version and build date
 * read at run time, and applies dark colors and fixed dialog window settings. The order matters:
 * the text, color and size steps all touch controls that exist only after BuildUi has run, and the
 * color step finds the label stack as the content panel's first child.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace KeyShield
{
    public partial class AboutForm : Form
    {
        // Controls
        private Label _lblTitle;
        private Label _lblVersion;
        private Label _lblBuildDate;
        private Label _lblDescription;
        private LinkLabel _lnkWebsite;
        private Label _lblCopyright;

        private Button _btnOk;

        private Panel _contentPanel;
        private Panel _bottomPanel;
        private Panel _sep;
        private FlowLayoutPanel _rightButtons;

        public AboutForm()
        {
            InitializeComponent();

            // Clear designer artifacts (empty container, etc.)
            Controls.Clear();

            BuildUi();

            // Localize
            Text = Strings.About_Title;
            _btnOk.Text = Strings.Common_OK;

            _lblTitle.Text = Strings.About_AppName;
            _lblDescription.Text = Strings.About_Description;

            _lnkWebsite.Text = Strings.About_WebsiteUrl;
            // A single link spanning the whole text carries the URL as its LinkData, which the
            // click handler opens.
            _lnkWebsite.Links.Clear();
            _lnkWebsite.Links.Add(0, _lnkWebsite.Text.Length, _lnkWebsite.Text);

            // Each format string receives one argument: the trimmed version, such as 1.2.3, or the
            // build time or a dash.
            _lblVersion.Text = string.Format(Strings.About_VersionFormat, GetVersionText());
            _lblBuildDate.Text = string.Format(Strings.About_BuildDateFormat, GetBuildDateText());

            _lblCopyright.Text = Strings.About_Copyright;

            ApplyDarkMode();
            ApplyWindowSettings();
        }

        private void BuildUi()
        {
            Padding = new Padding(0);

            _contentPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(18, 16, 18, 14)
            };

            _lblTitle = new Label
            {
                AutoSize = true,
                Font = new Font(SystemFonts.MessageBoxFont?.FontFamily ?? SystemFonts.DefaultFont.FontFamily, 16f, FontStyle.Bold),
                Margin = new Padding(0, 0, 0, 6)
            };

            _lblVersion = new Label
            {
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 2)
            };

            _lblBuildDate = new Label
            {
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 10)
            };

            _lblDescription = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(560, 0),
                Margin = new Padding(0, 0, 0, 10)
            };

            _lnkWebsite = new LinkLabel
            {
                AutoSize = true,
                LinkBehavior = LinkBehavior.HoverUnderline,
                Cursor = Cursors.Hand,
                Margin = new Padding(0, 0, 0, 12)
            };
            _lnkWebsite.LinkClicked += (_, e) =>
            {
                try
                {
                    // Prefers the URL stored on the clicked link and falls back to the label text;
                    // shell execution lets Windows open it with the default handler, and any
                    // failure is swallowed so the dialog stays open and usable.
                    var url = e.Link?.LinkData as string ?? _lnkWebsite.Text;
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
                }
                catch
                {
                    // ignore
                }
            };

            _lblCopyright = new Label
            {
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 0)
            };

            // Stacks the six labels top to bottom without wrapping; AutoScroll adds a scrollbar if
            // the text is taller than the panel.
            var textStack = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            textStack.Controls.Add(_lblTitle);
            textStack.Controls.Add(_lblVersion);
            textStack.Controls.Add(_lblBuildDate);
            textStack.Controls.Add(_lblDescription);
            textStack.Controls.Add(_lnkWebsite);
            textStack.Controls.Add(_lblCopyright);

            _contentPanel.Controls.Add(textStack);

            _sep = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 1
            };

            _bottomPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 56,
                Padding = new Padding(12, 10, 12, 10)
            };

            _rightButtons = new FlowLayoutPanel
            {
                Dock = DockStyle.Right,
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Margin = new Padding(0)
            };

            _btnOk = new Button
            {
                Width = 110,
                Height = 34,
                DialogResult = DialogResult.OK,
                Margin = new Padding(0)
            };
            // Sets the OK result and closes explicitly, so the button ends the dialog whether it
            // was shown modally or not.
            _btnOk.Click += (_, __) =>
            {
                DialogResult = DialogResult.OK;
                Close();
            };

            _rightButtons.Controls.Add(_btnOk);
            _bottomPanel.Controls.Add(_rightButtons);

            // Docking lays out the last-added control first, so the bottom panel claims the bottom
            // edge, the one-pixel separator sits just above it, and the content panel fills what
            // remains.
            Controls.Add(_contentPanel);
            Controls.Add(_sep);
            Controls.Add(_bottomPanel);

            // Pressing Enter anywhere in the dialog triggers the OK button.
            AcceptButton = _btnOk;
        }

        private void ApplyWindowSettings()
        {
            // Design size
            Width = 520;
            Height = 320;
            MinimumSize = new Size(500, 280);

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        private void ApplyDarkMode()
        {
            BackColor = Color.FromArgb(32, 32, 32);
            ForeColor = Color.Gainsboro;

            _contentPanel.BackColor = Color.FromArgb(40, 40, 40);
            _sep.BackColor = Color.FromArgb(55, 55, 55);
            _bottomPanel.BackColor = Color.FromArgb(32, 32, 32);

            // Apply to labels inside content
            foreach (Control c in _contentPanel.Controls)
            {
                // The content panel holds only the text stack, so this loop colors that one
                // control.
                c.BackColor = Color.FromArgb(40, 40, 40);
                c.ForeColor = Color.Gainsboro;
            }

            // LinkLabel needs explicit link color
            foreach (Control c in _contentPanel.Controls[0].Controls)
            {
                // The loop walks the text stack, which BuildUi made the content panel's only
                // child; if another control were inserted ahead of it, index 0 would point at the
                // wrong control.
                if (c is LinkLabel ll)
                {
                    ll.BackColor = Color.FromArgb(40, 40, 40);
                    ll.LinkColor = Color.FromArgb(120, 170, 255);
                    ll.ActiveLinkColor = Color.FromArgb(150, 200, 255);
                    // Visited links keep the normal link color, so the link looks the same after
                    // it has been opened.
                    ll.VisitedLinkColor = ll.LinkColor;
                }
                else
                {
                    c.BackColor = Color.FromArgb(40, 40, 40);
                    c.ForeColor = Color.Gainsboro;
                }
            }

            StyleButton(_btnOk, isPrimary: true);
        }

        private static void StyleButton(Button btn, bool isPrimary)
        {
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderSize = 1;
            btn.FlatAppearance.BorderColor = Color.FromArgb(80, 80, 80);
            btn.BackColor = isPrimary ? Color.FromArgb(70, 70, 70) : Color.FromArgb(55, 55, 55);
            btn.ForeColor = Color.White;
            // Removing the button from the tab order means Tab never focuses it, though Enter
            // still triggers it as the accept button.
            btn.TabStop = false;
        }

        private static string GetVersionText()
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                // Reads the informational version, which can carry build metadata after a plus
                // sign.
                var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                // A missing or blank attribute and any exception both yield 1.0.0.
                if (string.IsNullOrWhiteSpace(info))
                    return "1.0.0";

                // Cut off metadata if present: 1.2.3+gitsha
                return info.Split('+')[0];
            }
            catch
            {
                return "1.0.0";
            }
        }

        private static string GetBuildDateText()
        {
            try
            {
                // Use file last write time of the running executable
                var exePath = Application.ExecutablePath;
                // The executable's last write time is shown as the build time, in local time,
                // formatted as year-month-day and 24-hour time; a dash is shown if it cannot be
                // read.
                var dt = File.GetLastWriteTime(exePath);
                return dt.ToString("yyyy-MM-dd HH:mm");
            }
            catch
            {
                return "-";
            }
        }
    }
}
