/*
 * Sets up, for every test, the two installations Form1 looks for: a random folder under the temp
 * path holds an IXMELIX 2 folder with license.dat and an IXMELIX 3 folder with IXMELIX3.exe. Each
 * folder is registered by product code under the HKLM Uninstall key with InstallLocation, so the
 * tests need rights to write HKLM. TearDown undoes SetUp, so no keys or files carry over between
 * tests. Derived tests call ShowForm first, then reach Form1's private controls and handlers by
 * reflection through Field, Box and Call. The STA apartment lets Windows Forms controls run on the
 * test thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

[assembly: Apartment(ApartmentState.STA)]

namespace LicenseUpgrader.Tests
{
    // An IXMELIX 2 and an IXMELIX 3 installation in temporary folders, recorded in the registry's
    // Uninstall entries as their installers do, and Form1 as Main creates it.
    public abstract class FormFixture
    {
        protected const string Ixmelix2ProductCode = "{D5B8BDC3-3D44-429C-9AA5-8BA289F45741}";
        protected const string Ixmelix3ProductCode = "{829E7CC4-A239-40a8-9332-F247D5366D01}";
        protected const string MalformedUpgradeCode = "ABCDE-D2T3PRO-12345678-000000";
        /// <summary>
        /// Tests expect this colour on accepted fields and Color.Khaki on refused ones.
        /// </summary>
        protected static readonly Color Green = Color.FromArgb(200, 255, 200);

        protected string Ixmelix2Folder;
        protected string Ixmelix3Folder;
        protected Form1 Form;
        /// <summary>
        /// One parent for both folders lets TearDown remove everything with one recursive delete.
        /// </summary>
        private string root;

        [SetUp]
        public void CreateInstallations()
        {
            root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Ixmelix2Folder = Path.Combine(root, "IXMELIX");
            Ixmelix3Folder = Path.Combine(root, "IXMELIX3");
            Directory.CreateDirectory(Ixmelix2Folder);
            Directory.CreateDirectory(Ixmelix3Folder);
            File.WriteAllText(Path.Combine(Ixmelix2Folder, "license.dat"), "");
            File.WriteAllText(Path.Combine(Ixmelix3Folder, "IXMELIX3.exe"), "");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey(Ixmelix2ProductCode)))
            {
                key.SetValue("InstallLocation", Ixmelix2Folder);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey(Ixmelix3ProductCode)))
            {
                key.SetValue("InstallLocation", Ixmelix3Folder);
            }
        }

        [TearDown]
        public void RemoveInstallations()
        {
            // Form is null when a test never showed it.
            if (Form != null)
            {
                Form.Dispose();
            }
            // Passing false lets teardown succeed when a test has already deleted a key itself.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey(Ixmelix2ProductCode), false);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey(Ixmelix3ProductCode), false);
            Directory.Delete(root, true);
        }

        protected static string UninstallKey(string productCode)
        {
            return "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + productCode;
        }

        protected Form1 ShowForm()
        {
            Form = new Form1();
            Form.Show();
            // Processes the messages Show queued before the test reads any control.
            Application.DoEvents();
            return Form;
        }

        protected T Field<T>(string name)
        {
            // GetField returns null for an unknown name, so a typo surfaces as a
            // NullReferenceException. A wrong T throws InvalidCastException.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        protected TextBox Box(string name)
        {
            return Field<TextBox>(name);
        }

        protected void Call(string handler)
        {
            // Passes the form as sender and EventArgs.Empty to fit the (object, EventArgs) handler
            // shape. Anything the handler throws arrives wrapped in TargetInvocationException.
            typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { Form, EventArgs.Empty });
        }

        protected void FillContactData()
        {
            Box("textBoxFirstName").Text = "Ada";
            Box("textBoxLastName").Text = "Lovelace";
            Box("textBoxAddress").Text = "12 Example Street";
            Box("textBoxCountry").Text = "United Kingdom";
            Box("textBoxEmail").Text = "ada@mail.example.org";
        }
    }
}
