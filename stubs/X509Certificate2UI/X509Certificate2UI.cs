// Stand-in for System.Security.Cryptography.X509Certificates.X509Certificate2UI (System.Security.dll), whose
// Mono version throws NotImplementedException: SelectFromCollection shows the certificates in a plain
// Windows Forms list (issued to, issued by, expiry) and returns the ones chosen, or none when cancelled.
// Only the member that the product calls is here.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public enum X509SelectionFlag
    {
        SingleSelection,
        MultiSelection
    }

    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            if (certificates == null)
            {
                throw new ArgumentNullException("certificates");
            }
            using (Form form = new Form())
            {
                form.Text = title;
                form.ClientSize = new System.Drawing.Size(520, 300);
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = form.MaximizeBox = false;

                ListView list = new ListView();
                list.View = View.Details;
                list.FullRowSelect = true;
                list.HideSelection = false;
                // Any flag other than MultiSelection gives a single-selection list here; the .NET
                // class throws ArgumentException for a value outside the enum.
                list.MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection;
                list.SetBounds(10, 34, 500, 216);
                list.Columns.Add("Issued To", 180);
                list.Columns.Add("Issued By", 180);
                list.Columns.Add("Expiration Date", 120);
                foreach (X509Certificate2 certificate in certificates)
                {
                    ListViewItem item = new ListViewItem(new string[] { certificate.GetNameInfo(X509NameType.SimpleName, false), certificate.GetNameInfo(X509NameType.SimpleName, true), certificate.NotAfter.ToShortDateString() });
                    item.Tag = certificate;
                    list.Items.Add(item);
                }

                Label label = new Label();
                label.Text = message;
                label.SetBounds(10, 8, 500, 22);
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(354, 262, 75, 26);
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(435, 262, 75, 26);
                form.Controls.AddRange(new Control[] { label, list, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                X509Certificate2Collection chosen = new X509Certificate2Collection();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    foreach (ListViewItem item in list.SelectedItems)
                    {
                        chosen.Add((X509Certificate2)item.Tag);
                    }
                }
                return chosen;
            }
        }
    }
}
