/*
 * Tests licence issuing and checking through Common. The first database on a machine receives a
 * 30-day desktop demo, a second demo is refused, and a key that cannot be decoded is rejected with
 * a fixed message. Label and dictionary arguments passed by ref carry the status text and licence
 * details back to the test. The expiry test runs under two cultures while dates are stored as
 * dd/MM/yyyy text. The last test drives the NameEmail form and checks the demo notice written to
 * the MAPI outbox folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;
using Xunit;

namespace FindAlike.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void TheDemoIsIssuedOnceAndChecksAsDesktopDemo()
        {
            string conn = Licensed.UseDatabase();
            var lbl = new Label();
            var details = new Dictionary<string, string>();
            Common.IsLicensed(ref lbl, ref details, conn);
            Assert.Equal("License OK", lbl.Text);
            // LicenseCode is static and reads 2 after a desktop demo is issued.
            Assert.Equal(2, Common.LicenseCode);
            Assert.Equal("Desktop Demo", details["LicenseType"]);
            Assert.Equal("FindAlike", details["Application Name"]);
            // The expiry text is in day/month order, so it is parsed with en-GB; only the date
            // part is compared, 30 days from today.
            Assert.Equal(DateTime.Now.AddDays(30).Date, DateTime.Parse(details["Expiry Date"], new System.Globalization.CultureInfo("en-GB")).Date);

            // A second demo on the same machine is refused.
            string second = TestHost.UseNewDatabase();
            lbl = new Label();
            bool issued = true;
            // The demo issued in the first step already counts for this machine, so the new
            // database is refused and no key is stored in it.
            var shown = Dialogs.Run(() => issued = Common.DatabaseConnection(second, "NetworkConnection", ref lbl, ref details));
            Assert.False(issued);
            Assert.StartsWith("Demo period expired or 2nd demo license requested", lbl.Text);
            Assert.Equal("", Common.GetConfig(second, "FindAlikeLicenseKey", false));
        }

        [Fact]
        public void AKeyThatDoesNotDecryptIsRefused()
        {
            string conn = TestHost.UseNewDatabase();
            var lbl = new Label();
            var details = new Dictionary<string, string>();
            string answer = "";
            // The key cannot be decoded, so CheckLicense returns this message as its answer.
            Dialogs.Run(() => answer = Common.CheckLicense("not-a-key", conn, ref lbl, ref details));
            Assert.Equal("Error decoding license key - check for validity", answer);
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void ExpiryDaysGoOnTheLabelAndNearExpiryBuyLicenseOpensOnce(string culture)
        {
            // Culture is per thread, so it is saved here and restored afterwards; otherwise later
            // tests on this thread would run under de-DE.
            var before = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            try { ExpiryDays(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = before; }
        }

        static void ExpiryDays()
        {
            string conn = Licensed.UseDatabase();
            var lbl = new Label();
            var details = new Dictionary<string, string>();
            Common.IsLicensed(ref lbl, ref details, conn);
            // bBuyLicenseShown is static; clearing it lets the Buy License message appear in this
            // run whatever earlier tests did.
            Common.bBuyLicenseShown = false;
            var shown = Dialogs.Run(() => Common.AddExpiryDate(lbl));
            // With 30 days left no dialog appears; only the label gains the day count.
            Assert.Empty(shown);
            Assert.Equal("License OK 30 days to expiry", lbl.Text);

            // Moves the expiry date to 3 days from now, in the stored dd/MM/yyyy form.
            Common.SetConfig(conn, "LicenseExpiryDate", DateTime.Now.AddDays(3).ToString("dd/MM/yyyy HH:mm:ss"), true);
            // Resets the label, since AddExpiryDate appends the day count to its existing text.
            lbl.Text = "License OK";
            // Two calls but only one dialog: after the first call the static flag keeps the
            // message from repeating.
            shown = Dialogs.Run(() => { Common.AddExpiryDate(lbl); Common.AddExpiryDate(lbl); });
            Assert.Equal(new[] { "Buy License: SetTags License expires in 3 days!. Click Buy License to obtain a new license." }, shown.ToArray());
            Assert.Equal("License OK 3 days to expiry", lbl.Text);
        }

        [Fact]
        public void NameEmailRefusesAnEmptyNameAndMailsTheDemoNotice()
        {
            Common.CallingProgram = "FindAlike";
            var form = new NameEmail();
            form.Show();
            var ok = (Button)form.Controls.Find("cmdOK", true).Single();
            // With no user name the click stops at a message.
            Assert.Equal(new[] { "User Name is empty. A user name must be supplied for demo license." }, Dialogs.Run(() => ok.PerformClick()).ToArray());

            form.Controls.Find("txtUserName", true).Single().Text = "Ann Example";
            ((CheckBox)form.Controls.Find("chkAgree", true).Single()).Checked = true;
            Common.DemoLicEmailSent = false;
            // Counts the outbox files first, so the check below proves that exactly one mail was
            // added.
            int before = Directory.Exists(MAPI.Outbox) ? Directory.GetFiles(MAPI.Outbox).Length : 0;
            Assert.Empty(Dialogs.Run(() => ok.PerformClick()));
            Assert.True(Common.DemoLicEmailSent);
            // Files are sorted by name and the last one is read as the new mail.
            string mail = File.ReadAllText(Directory.GetFiles(MAPI.Outbox).OrderBy(f => f).Last());
            Assert.Equal(before + 1, Directory.GetFiles(MAPI.Outbox).Length);
            Assert.Contains("Subject: FindAlike  License Issued", mail);
            Assert.Contains("User Name = Ann Example", mail);
        }
    }
}
