/*
 * Checks that a failed upgrade-server request is logged after the request line and leaves the
 * IXMELIX 3 folder holding only IXMELIX3.exe.
 */
using System;
using System.IO;
using NUnit.Framework;

namespace LicenseUpgrader.Tests
{
    public class StartUpgradeTests : FormFixture
    {
        [Test]
        public void UnreachableServerIsLoggedAndNoLicenceIsInstalled()
        {
            ShowForm();
            FillContactData();
            Box("textBoxUpgradeCode").Text = MalformedUpgradeCode;
            // Calls the handler directly, although the refused code keeps the button disabled.
            Call("buttonStart_Click");
            Assert.That(Box("textBoxLog").Text, Does.StartWith("Requesting license from Upgrade Server..." + Environment.NewLine + "Exception: "));
            Assert.That(Directory.GetFiles(Ixmelix3Folder), Is.EqualTo(new[] { Path.Combine(Ixmelix3Folder, "IXMELIX3.exe") }));
        }
    }
}
