// Stand-in for Telerik's WinForms controls (not served by any registry): RadDesktopAlert shows its
// caption and text in a small window at the bottom right of the screen, closed after a delay.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum RadEasingType { Linear, InOutBack }
}

namespace Telerik.WinControls.UI
{
    public enum RadDirection { Left, Right, Up, Down }

    public class RadDesktopAlert : Component
    {
        private Form popup;
        private Timer closeTimer;

        public RadDesktopAlert() { AutoClose = true; AutoCloseDelay = 10; FixedSize = new Size(330, 90); Opacity = 1; }

        public RadDesktopAlert(IContainer container) : this()
        {
            container.Add(this);
        }

        public string CaptionText { get; set; }
        public string ContentText { get; set; }
        public bool AutoClose { get; set; }
        /// <summary>Seconds before the window closes by itself.</summary>
        public int AutoCloseDelay { get; set; }
        public Size FixedSize { get; set; }
        public float Opacity { get; set; }
        public bool CanMove { get; set; }
        public bool ShowOptionsButton { get; set; }
        public bool ShowPinButton { get; set; }
        public RadDirection PopupAnimationDirection { get; set; }
        public RadEasingType PopupAnimationEasing { get; set; }
        public string ThemeName { get; set; }

        /// <summary>
        /// Animation, theme, moving, pin and options settings are kept but ignored in this stub;
        /// Telerik's alert applies them when it shows.
        /// </summary>
        public void Show()
        {
            Hide();
            popup = new Form();
            popup.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            popup.ShowInTaskbar = false;
            popup.TopMost = true;
            popup.StartPosition = FormStartPosition.Manual;
            popup.Text = CaptionText;
            popup.Size = FixedSize;
            popup.Opacity = Opacity;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            popup.Location = new Point(area.Right - FixedSize.Width, area.Bottom - FixedSize.Height);
            Label content = new Label();
            content.Dock = DockStyle.Fill;
            content.Padding = new Padding(6);
            content.Text = ContentText;
            popup.Controls.Add(content);
            popup.Show();
            if (AutoClose)
            {
                closeTimer = new Timer();
                closeTimer.Interval = System.Math.Max(1, AutoCloseDelay) * 1000;
                closeTimer.Tick += delegate { Hide(); };
                closeTimer.Start();
            }
        }

        public void Hide()
        {
            if (closeTimer != null)
            {
                closeTimer.Dispose();
                closeTimer = null;
            }
            if (popup != null)
            {
                popup.Close();
                popup = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Hide();
            base.Dispose(disposing);
        }
    }
}
