using System;
using System.Drawing;
using System.Windows.Forms;

namespace SysaRia
{
    /// <summary>
    /// A message with a check box beneath it: OK or Cancel, and whether the box was ticked.
    /// </summary>
    public class InfoDlg : Form
    {
        private Label labelMessage = new Label();
        private CheckBox checkBox = new CheckBox();
        private Button buttonOK = new Button();
        private Button buttonCancel = new Button();

        public InfoDlg()
        {
            Text = Application.ProductName;
            ClientSize = new Size(420, 190);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            // A fixed box: a long message wraps within it, and text past its height is not shown.
            labelMessage.SetBounds(12, 12, 396, 110);
            checkBox.SetBounds(12, 126, 396, 20);
            buttonOK.SetBounds(252, 156, 75, 24);
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonCancel.SetBounds(333, 156, 75, 24);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            // With AcceptButton and CancelButton set, Enter answers OK and Esc answers Cancel.
            Controls.AddRange(new Control[] { labelMessage, checkBox, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        public string Message
        {
            get { return labelMessage.Text; }
            set { labelMessage.Text = value; }
        }

        public string CheckBoxText
        {
            get { return checkBox.Text; }
            set { checkBox.Text = value; }
        }

        /// <summary>
        /// Read-only: the box starts clear, so the caller learns only whether the user ticked it.
        /// </summary>
        public bool IsChecked
        {
            get { return checkBox.Checked; }
        }
    }
}
