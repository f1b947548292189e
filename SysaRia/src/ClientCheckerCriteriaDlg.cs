using System;
using System.Drawing;
using System.Windows.Forms;

namespace SysaRia
{
    /// <summary>
    /// Edits the backup set verification criteria: a client is flagged when its latest scheduled
    /// set is at least Days old or has at least Warnings warnings.
    /// </summary>
    public class ClientCheckerCriteriaDlg : Form
    {
        private NumericUpDown numericDays = new NumericUpDown();
        private NumericUpDown numericWarnings = new NumericUpDown();
        private Button buttonOK = new Button();
        private Button buttonCancel = new Button();

        /// <summary>
        /// Closes through the buttons' DialogResult; the caller reads Days and Warnings only after
        /// OK.
        /// </summary>
        public ClientCheckerCriteriaDlg()
        {
            Text = "Warning Criteria";
            ClientSize = new Size(330, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            Label labelDays = new Label();
            labelDays.Text = "Warn when the latest scheduled set is older than (days):";
            labelDays.SetBounds(12, 14, 240, 30);
            numericDays.SetBounds(256, 14, 60, 20);
            numericDays.Maximum = 3650;
            Label labelWarnings = new Label();
            labelWarnings.Text = "Warn when the latest scheduled set has at least (warnings):";
            labelWarnings.SetBounds(12, 50, 240, 30);
            numericWarnings.SetBounds(256, 50, 60, 20);
            numericWarnings.Maximum = 1000000;
            buttonOK.SetBounds(160, 88, 75, 24);
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonCancel.SetBounds(241, 88, 75, 24);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { labelDays, numericDays, labelWarnings, numericWarnings, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        public int Days
        {
            // Value is a decimal, but with no decimal places set it holds whole numbers, so the
            // cast loses nothing.
            get { return (int)numericDays.Value; }
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum (0 here) and
            // Maximum, so a stored setting is clamped first: 5000 becomes 3650 and -1 becomes 0.
            set { numericDays.Value = Math.Max(0, Math.Min(value, (int)numericDays.Maximum)); }
        }

        public int Warnings
        {
            get { return (int)numericWarnings.Value; }
            // Clamped like Days: 2000000 becomes 1000000.
            set { numericWarnings.Value = Math.Max(0, Math.Min(value, (int)numericWarnings.Maximum)); }
        }
    }
}
