// Stand-in for Telerik's WinForms controls (not served by any registry): RadMessageBox shows
// System.Windows.Forms.MessageBox.
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum RadMessageIcon { None, Info, Question, Exclamation, Error }

    public static class RadMessageBox
    {
        private static MessageBoxIcon ToIcon(RadMessageIcon icon)
        {
            switch (icon)
            {
                case RadMessageIcon.Info: return MessageBoxIcon.Information;
                case RadMessageIcon.Question: return MessageBoxIcon.Question;
                case RadMessageIcon.Exclamation: return MessageBoxIcon.Exclamation;
                case RadMessageIcon.Error: return MessageBoxIcon.Error;
                default: return MessageBoxIcon.None;
            }
        }

        public static DialogResult Show(string text)
        {
            return Show(null, text, "", MessageBoxButtons.OK, RadMessageIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window parent, string text)
        {
            return Show(parent, text, "", MessageBoxButtons.OK, RadMessageIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(null, text, caption, MessageBoxButtons.OK, RadMessageIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window parent, string text, string caption)
        {
            return Show(parent, text, caption, MessageBoxButtons.OK, RadMessageIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return Show(null, text, caption, buttons, RadMessageIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window parent, string text, string caption, MessageBoxButtons buttons)
        {
            return Show(parent, text, caption, buttons, RadMessageIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            return Show(null, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window parent, string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon)
        {
            return Show(parent, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window parent, string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (parent == null)
                return MessageBox.Show(text, caption, buttons, ToIcon(icon), defaultButton);
            return MessageBox.Show(parent, text, caption, buttons, ToIcon(icon), defaultButton);
        }
    }
}
