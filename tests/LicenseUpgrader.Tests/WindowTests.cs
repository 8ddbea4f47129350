/*
 * Tests Form1's window behaviour against the fixture's installations. It covers finding both
 * folders from the Uninstall entries, and the warning and editable folder box when one entry is
 * missing. It also covers Green or Khaki colouring of the contact fields, the upgrade code and the
 * folders, and closing the window by Quit or by Escape in the log box.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace LicenseUpgrader.Tests
{
    public class WindowTests : FormFixture
    {
        [Test]
        public void StartFindsBothInstallationsAndFillsTheRegIds()
        {
            ShowForm();
            Assert.That(Box("textBoxIxmelix2Folder").Text, Is.EqualTo(Ixmelix2Folder));
            Assert.That(Box("textBoxIxmelix3Folder").Text, Is.EqualTo(Ixmelix3Folder));
            Assert.That(Box("textBoxIxmelix2Folder").BackColor, Is.EqualTo(Green));
            Assert.That(Box("textBoxIxmelix3Folder").BackColor, Is.EqualTo(Green));
            Assert.That(Box("textBoxIxmelix2RegId").BackColor, Is.EqualTo(Green));
            Assert.That(Box("textBoxIxmelix3RegId").BackColor, Is.EqualTo(Green));
        }

        [Test]
        public void MissingInstallationIsWarnedAboutAndItsFolderCanBeTyped()
        {
            // Without the entry, ShowForm opens a modal warning window that blocks this thread. A
            // Windows Forms Timer ticks on this same thread inside that modal loop, so after 200
            // ms it closes the first open form that is not Form1.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey(Ixmelix3ProductCode));
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (!(open is Form1))
                    {
                        open.Close();
                        // Closing changes Application.OpenForms, so the loop stops after one
                        // close.
                        break;
                    }
                }
            };
            closer.Start();
            ShowForm();
            closer.Stop();
            Assert.That(Box("textBoxIxmelix3Folder").ReadOnly, Is.False);
            Assert.That(Box("textBoxIxmelix3Folder").Text, Is.Empty);
            Assert.That(Box("textBoxIxmelix3RegId").Text, Is.Empty);
            // The IXMELIX 2 folder, found in the registry, stays read-only.
            Assert.That(Box("textBoxIxmelix2Folder").ReadOnly, Is.True);
        }

        [Test]
        public void ContactDataAndUpgradeCodeAreChecked()
        {
            ShowForm();
            FillContactData();
            Box("textBoxUpgradeCode").Text = MalformedUpgradeCode;
            Assert.That(Box("textBoxFirstName").BackColor, Is.EqualTo(Green));
            Assert.That(Box("textBoxEmail").BackColor, Is.EqualTo(Green));
            Assert.That(Box("textBoxUpgradeCode").BackColor, Is.EqualTo(Color.Khaki));
            // The button stays disabled while the upgrade code is refused.
            Assert.That(Field<Button>("buttonStart").Enabled, Is.False);
            // With no '@', the address is refused.
            Box("textBoxEmail").Text = "ada.mail.example.org";
            Assert.That(Box("textBoxEmail").BackColor, Is.EqualTo(Color.Khaki));
        }

        [Test]
        public void FoldersAreCheckedForTheirFiles()
        {
            ShowForm();
            File.Delete(Path.Combine(Ixmelix2Folder, "license.dat"));
            File.WriteAllText(Path.Combine(Ixmelix3Folder, "IXMELIX3_license.lic"), "");
            // File changes do not recolour the boxes by themselves, so the check runs explicitly.
            // The IXMELIX 2 folder is refused without license.dat, and the IXMELIX 3 folder is
            // refused once it holds IXMELIX3_license.lic.
            Call("EnableDisableButtons");
            Assert.That(Box("textBoxIxmelix2Folder").BackColor, Is.EqualTo(Color.Khaki));
            Assert.That(Box("textBoxIxmelix3Folder").BackColor, Is.EqualTo(Color.Khaki));

            // A path with a character invalid in paths must be refused without an exception
            // escaping the text-changed check.
            Assert.DoesNotThrow(() => Box("textBoxIxmelix3Folder").Text = "?:\\IXMELIX3");
            Assert.That(Box("textBoxIxmelix3Folder").BackColor, Is.EqualTo(Color.Khaki));
        }

        [Test]
        public void QuitAndEscapeInTheProgressBoxCloseTheWindow()
        {
            ShowForm();
            Field<Button>("buttonQuit").PerformClick();
            Assert.That(Form.IsDisposed, Is.True);

            ShowForm();
            // OnKeyPress is protected, so it is invoked by reflection to raise KeyPress as typing
            // would. (char)Keys.Escape is character 27.
            MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            onKeyPress.Invoke(Box("textBoxLog"), new object[] { new KeyPressEventArgs('q') });
            Assert.That(Form.IsDisposed, Is.False);
            onKeyPress.Invoke(Box("textBoxLog"), new object[] { new KeyPressEventArgs((char)Keys.Escape) });
            Assert.That(Form.IsDisposed, Is.True);
        }
    }
}
