/*
 * Tests the registration IDs Form1 shows for each installation and the Module1 functions that
 * build and check them. IDs must be 66 characters with a fixed prefix, must pass decoding or the
 * checksum, must repeat on every refill, and must change with the edition an upgrade code selects.
 * An ID with one character edited must be refused, and InvokeMethodOrThrow must report a missing
 * class with a fixed message.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace LicenseUpgrader.Tests
{
    public class RegIdTests : FormFixture
    {
        [Test]
        public void PcRegIdsAreWellFormedAndTheSameOnEveryFill()
        {
            ShowForm();
            string regId2 = Box("textBoxIxmelix2RegId").Text;
            string regId3 = Box("textBoxIxmelix3RegId").Text;
            // The IXMELIX 2 ID is checked by decoding it, the IXMELIX 3 ID by its checksum.
            Assert.That(regId2, Has.Length.EqualTo(66).And.StartsWith("X2"));
            Assert.That(Module1.DecodeProductKey(regId2), Is.Not.Null);
            Assert.That(regId3, Has.Length.EqualTo(66).And.StartsWith("YCD3P0"));
            Assert.That(Module1.ValidateRegistrationChecksum(regId3), Is.True);

            // Refilling must give identical text, so the IDs cannot vary between fills on one
            // machine.
            Call("FillRegIDs");
            Assert.That(Box("textBoxIxmelix2RegId").Text, Is.EqualTo(regId2));
            Assert.That(Box("textBoxIxmelix3RegId").Text, Is.EqualTo(regId3));
        }

        [Test]
        public void EnterpriseUpgradeCodeSwitchesTheIxmelix3RegId()
        {
            ShowForm();
            string professional = Box("textBoxIxmelix3RegId").Text;
            // the shape of an Enterprise code, its signature wrong
            Box("textBoxUpgradeCode").Text = "ABCDE-D2T3ETP-12345678-000000";
            // Only the code's shape selects the Enterprise edition here: the radio button switches
            // even though the field stays Khaki.
            Assert.That(Field<RadioButton>("radioButtonD3E").Checked, Is.True);
            Assert.That(Box("textBoxUpgradeCode").BackColor, Is.EqualTo(Color.Khaki));
            string enterprise = Box("textBoxIxmelix3RegId").Text;
            Assert.That(enterprise, Does.StartWith("YCD3E0"));
            Assert.That(Module1.ValidateRegistrationChecksum(enterprise), Is.True);
            // Compares the 58 characters after the six-character prefix, leaving the last two out
            // of the comparison.
            Assert.That(enterprise.Substring(6, 58), Is.Not.EqualTo(professional.Substring(6, 58)));
        }

        [Test]
        public void DriveRegIdsComeFromTheDriveAndTheSalt()
        {
            // Takes the first character of the temp path's root, for example 'C' from "C:\", as
            // the sbyte the Module1 functions take.
            sbyte letter = (sbyte)Path.GetPathRoot(Path.GetTempPath())[0];
            string regId2 = Module1.ComputeDriveMachineId("2", letter);
            Assert.That(regId2, Has.Length.EqualTo(66).And.StartsWith("X2"));
            Assert.That(Module1.DecodeProductKey(regId2), Is.Not.Null);
            // With true as the first argument, the expected prefix is YUD3P0, not the YCD3P0 the
            // form shows. Only the salt differs between the two calls.
            string professional = Module1.BuildRegistrationId(true, "D3P", "0", "IXMELIX3PROFSALT", letter);
            Assert.That(professional, Does.StartWith("YUD3P0"));
            Assert.That(Module1.ValidateRegistrationChecksum(professional), Is.True);
            string enterprise = Module1.BuildRegistrationId(true, "D3P", "0", "IXMELIX3ENTERPRISESALT", letter);
            Assert.That(enterprise, Is.Not.EqualTo(professional));
        }

        [Test]
        public void RegIdWithOneDigitChangedIsRefused()
        {
            ShowForm();
            TextBox regId2 = Box("textBoxIxmelix2RegId");
            TextBox regId3 = Box("textBoxIxmelix3RegId");
            // Index 20 lies inside the ID and 65 is its last character. Assigning Text runs the
            // form's check, which colours the box.
            regId2.Text = ChangeDigit(regId2.Text, 20);
            regId3.Text = ChangeDigit(regId3.Text, 65);
            Assert.That(Module1.DecodeProductKey(regId2.Text), Is.Null);
            Assert.That(regId2.BackColor, Is.EqualTo(Color.Khaki));
            Assert.That(Module1.ValidateRegistrationChecksum(regId3.Text), Is.False);
            Assert.That(regId3.BackColor, Is.EqualTo(Color.Khaki));
        }

        [Test]
        public void InvokingAClassThatIsNotThereSaysNotFound()
        {
            // The message must name the method "Run" even though it is the class that is missing.
            Assert.That(() => Module1.InvokeMethodOrThrow(typeof(Module1).Assembly, "LicenseUpgrader", "NoSuchClass", "Run", false, new object[0]),
                Throws.TypeOf<System.NotImplementedException>().With.Message.EqualTo("Run not found."));
        }

        private static string ChangeDigit(string regId, int index)
        {
            // A '0' becomes '1' and any other character becomes '0', so the text always changes.
            char digit = regId[index] == '0' ? '1' : '0';
            return regId.Substring(0, index) + digit + regId.Substring(index + 1);
        }
    }
}
