using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using LBServerManager;
using Microsoft.Win32;
using WelbeTix;
using Xunit;

namespace ServerManager.Tests
{
    // The server manager's jobs through its own form, on the tests' server instance (App.config:
    // InstanceName "ManagerTests"), with the policy file in a temporary windir. Run under xvfb-run.
    public class ServerManagerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so no test finds a policy file left by another.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "ServerManagerTests_" + Guid.NewGuid().ToString("N"));
        private readonly string m_key = ServerInstanceInfo.InstanceRegistryKey;
        private readonly List<Form> m_forms = new List<Form>();

        public ServerManagerTests()
        {
            Directory.CreateDirectory(m_dir);
            // The policy manager places its policy file under windir, so every file the form
            // writes lands in this folder.
            Environment.SetEnvironmentVariable("windir", m_dir);
            // Passing false means a missing key does not throw. Together with the next line, each
            // test starts from an empty instance key.
            Registry.LocalMachine.DeleteSubKeyTree(m_key, false);
            Registry.LocalMachine.CreateSubKey(m_key).Close();
        }

        public void Dispose()
        {
            foreach (Form form in m_forms)
            {
                form.Dispose();
            }
            // Forms go first, so none still holds the policy or the key when both are removed.
            Registry.LocalMachine.DeleteSubKeyTree(m_key, false);
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Reads a private instance field by name. An unknown name gives a null FieldInfo, so it
        /// throws rather than returning null.
        /// </summary>
        private static object Get(object form, string name)
        {
            return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Uses the first member with that name. A property is read and args are ignored; a method
        /// is invoked, and what it throws comes back wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(object form, string name, params object[] args)
        {
            MemberInfo[] members = form.GetType().GetMember(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (members[0] is PropertyInfo)
            {
                return ((PropertyInfo)members[0]).GetValue(form);
            }
            return ((MethodInfo)members[0]).Invoke(form, args);
        }

        /// <summary>
        /// Runs the action, answering the message boxes it shows in turn (then "OK"), and returns
        /// their texts.
        /// </summary>
        private static List<string> Answering(Action action, params string[] answers)
        {
            // The action blocks while a modal box is up. This Forms timer ticks on the loop the
            // box runs, so it can click the box from inside.
            List<string> texts = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // Only one box is handled per tick, so a box opened by a click is answered on a
                // later tick.
                foreach (Form box in Application.OpenForms)
                {
                    if (box.GetType().Name != "MessageBoxForm")
                    {
                        continue;
                    }
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    // The nth box gets answers[n-1]. Boxes beyond the list get "OK".
                    string answer = texts.Count <= answers.Length ? answers[texts.Count - 1] : "OK";
                    foreach (Control button in box.Controls)
                    {
                        // Ampersands are mnemonic markers, so "&Yes" matches "Yes".
                        if (button is Button && button.Text.Replace("&", "") == answer)
                        {
                            ((Button)button).PerformClick();
                        }
                    }
                    break;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped even on failure, so a stray timer never answers boxes in a later test.
                timer.Stop();
            }
            return texts;
        }

        /// <summary>
        /// Shown so the form's load steps run. It is disposed with the test.
        /// </summary>
        private Form1 Open()
        {
            Form1 form = new Form1();
            m_forms.Add(form);
            form.Show();
            return form;
        }

        /// <summary>
        /// With a saved default policy, the form opens without asking to create one. Returns the
        /// file's path.
        /// </summary>
        private string SaveDefaultPolicy()
        {
            ServerPolicyManager spm = new ServerPolicyManager(false, true);
            spm.CreateDefaultPolicy();
            spm.Save();
            return spm.PolicyPathname;
        }

        private void SetValue(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_key, true))
            {
                key.SetValue(name, value);
            }
        }

        private object GetValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_key))
            {
                return key.GetValue(name);
            }
        }

        [Fact]
        public void Open_ReadsInstanceSettingsAndCreatesDefaultPolicyWhenAsked()
        {
            // Written before the form opens, because the form reads the instance settings when
            // shown.
            SetValue("X509CertificatePathName", "server1.example");

            // Not created through Open, because Show itself raises the "create a policy?" box and
            // has to run inside Answering.
            Form1 form = new Form1();
            m_forms.Add(form);
            List<string> texts = Answering(form.Show, "Yes");

            Assert.Contains("No existing policy", texts[0]);
            Assert.True(File.Exists(Path.Combine(m_dir, ServerPolicyManager.ServerPolicyFileName)));
            Assert.IsAssignableFrom<PropertyBag>(((PropertyGrid)Get(form, "propertyGridPolicy")).SelectedObject);
            Assert.Equal("server1.example", ((TextBox)Get(form, "CertNameTextBox")).Text);
        }

        [Fact]
        public void PolicyGrid_EditIsCommittedToThePolicy()
        {
            SaveDefaultPolicy();
            Form1 form = Open();

            object bag = ((PropertyGrid)Get(form, "propertyGridPolicy")).SelectedObject;
            // Set by display name through TypeDescriptor, as the grid does.
            TypeDescriptor.GetProperties(bag)["Minimum Free Disk Space to Maintain (MB)"].SetValue(bag, 5000);
            ServerPolicyManager spm = (ServerPolicyManager)Get(form, "m_spm");
            // The edit reaches the policy's values only on commit.
            spm.CommitPropertyChanges();

            Assert.True(spm.Modified);
            Assert.Equal("5000", spm.GetStringValue("MinFreeDiskSpaceMB"));
        }

        [Fact]
        public void SSL_GeneratedCertificateIsInTheStoreAndRegistry()
        {
            SaveDefaultPolicy();
            Form1 form = Open();

            Call(form, "radButtonGenerateCert_Click", null, EventArgs.Empty);

            string guid = (string)GetValue("SSLGuid");
            // Round-tripping through Guid.Parse and "B" holds only if the stored value is the
            // lower-case braced form.
            Assert.Equal(guid, Guid.Parse(guid).ToString("B"));
            X509Store store = new X509Store("MY", StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // The generated certificate's subject is "CN=" plus the stored certificate name.
            X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, "CN=" + GetValue("X509CertificatePathName"), false);
            store.Close();
            Assert.Single(found);
            Assert.True(found[0].HasPrivateKey);
        }

        [Fact]
        public void NAS_CredentialsStoredEncryptedAndMappingTested()
        {
            SaveDefaultPolicy();
            Form1 form = Open();
            ((CheckBox)Get(form, "NASEnableCheckBox")).Checked = true;
            ((CheckBox)Get(form, "NASUseCredentialsCheckBox")).Checked = true;
            ((TextBox)Get(form, "NASUsernameTextBox")).Text = "backup";
            ((TextBox)Get(form, "NASPasswordTextBox")).Text = "S3cret!";
            ((TextBox)Get(form, "NASShareUNCTextBox")).Text = m_dir.Replace('/', '\\') + "\\missing";
            // This writes the controls to the instance key. Opening a second form then shows
            // whether the password reads back.
            Call(form, "StoreNASSettings");

            // The stored value differs from the typed text, yet a reopened form shows the plain
            // text again.
            Assert.NotEqual("S3cret!", GetValue("NASSharePassword"));
            Form1 reopened = Open();
            Assert.Equal("S3cret!", ((TextBox)Get(reopened, "NASPasswordTextBox")).Text);

            Call(reopened, "NASTestradButton_Click", null, EventArgs.Empty);
            Assert.Equal("NAS Connection Failed: Map failed with error code 53", ((Label)Get(reopened, "MAPFailedLabel")).Text);
        }

        [Fact]
        public void Logging_ChosenModeIsWrittenToTheRegistry()
        {
            const string szLoggingKey = "Software\\TelroLin Software\\ObnoTra\\Logging";
            // CreateSubKey makes sure the key exists, and the old value is kept for the finally
            // block.
            object previous = Registry.LocalMachine.CreateSubKey(szLoggingKey).GetValue("LoggingMode");
            SaveDefaultPolicy();
            Form1 form = Open();
            Telerik.WinControls.UI.RadDropDownList list = (Telerik.WinControls.UI.RadDropDownList)Get(form, "radDropDownListLoggingMode");
            // The test picks a mode other than the current one, so LoggingChanged is true: "Full"
            // when the current mode is "Verbose", otherwise "Verbose".
            string mode = previous as string == "Verbose" ? "Full" : "Verbose";
            try
            {
                foreach (Telerik.WinControls.UI.RadListDataItem item in list.Items)
                {
                    if (item.Text == mode)
                    {
                        list.SelectedItem = item;
                    }
                }
                Assert.True((bool)Call(form, "LoggingChanged"));
                Call(form, "UpdateLoggingSettings");
                Assert.Equal(mode, Registry.LocalMachine.OpenSubKey(szLoggingKey).GetValue("LoggingMode"));
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(szLoggingKey, true))
                {
                    // Leaves the shared logging key as it was found, deleting the value if there
                    // was none.
                    if (previous == null) key.DeleteValue("LoggingMode", false); else key.SetValue("LoggingMode", previous);
                }
            }
        }

        [Fact]
        public void Service_StartIsRefusedWithoutSSLCertificate()
        {
            SaveDefaultPolicy();
            Form1 form = Open();

            // The default policy has no SSL certificate, so the start is refused before any
            // service is touched.
            Exception e = Assert.Throws<TargetInvocationException>(() => Call(form, "StartServices")).InnerException;
            Assert.Contains("SSL certificate must be defined", e.Message);
        }

        [Fact]
        public void BackupDrive_FileSystemMustBeListedUnlessTheCheckIsOff()
        {
            SaveDefaultPolicy();
            // Only file systems named in this list are accepted.
            SetValue("FileSystemTypeCSV", "NTFS");
            string szError = "";
            Assert.False(Open().VerifyBackupDrive("C:\\tmp", ref szError));
            Assert.Contains("is not supported", szError);

            SetValue("CheckVolumeFormat", "False");
            // With the format check off, the same path passes. szError is reused from the first
            // call.
            Assert.True(Open().VerifyBackupDrive("C:\\tmp", ref szError));
        }

        [Fact]
        public void Cancel_AsksToSaveOnlyWhenEditedAndTheSaveKeepsTheLicenceCheck()
        {
            string policyPath = SaveDefaultPolicy();
            string before = File.ReadAllText(policyPath);
            // An administrator password as OK stores it (its hash) counts as set: nothing to save.
            StringBuilder hash = new StringBuilder();
            // Six words are computed as the form stores them, then written as APW.
            uint[] words = new uint[6];
            CHServices.CHGenerator generator = new CHServices.CHGenerator();
            generator.GenerateCryptohash(Encoding.ASCII.GetBytes("Backup2024"), words);
            generator.ConvertHashToString(words, hash, false);
            SetValue("APW", hash.ToString());
            Form1 form = Open();
            bool canClose = false;
            // With no edits, DoCancel shows no box and allows closing. "Cancel" is only a fallback
            // in case a box appears.
            Assert.Empty(Answering(() => canClose = (bool)Call(form, "DoCancel"), "Cancel"));
            Assert.True(canClose);

            object bag = ((PropertyGrid)Get(form, "propertyGridPolicy")).SelectedObject;
            // One edit makes DoCancel ask to save.
            TypeDescriptor.GetProperties(bag)["Minimum MB to Discard each Cycle"].SetValue(bag, 300);
            List<string> texts = Answering(() => canClose = (bool)Call(form, "DoCancel"), "Yes");

            Assert.Equal("Do you want to save this policy before exiting?", texts[0]);
            // The second box comes from the check the save runs. The close is refused and the file
            // on disk is left exactly as written above.
            Assert.Contains("39 characters", texts[1]);
            Assert.False(canClose);
            Assert.Equal(before, File.ReadAllText(policyPath));
        }
    }
}
