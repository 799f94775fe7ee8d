/*
 * Tests the Outlook add-in's tagging commands against the Outlook object model and the test
 * database. MailFile writes a subject line and a body into a file, which StartOutlook passes in as
 * a selected mail, so each test controls what the explorer holds. Tags reads back the stored tags
 * for a subject by joining MailTags to Mail. The TagStore registry value gates mail tagging: with
 * FileName or no value the commands refuse, and with Metadata tags are stored. UseConceptSet
 * points the classifier at a two-concept file for automatic tagging.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Global;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace FindAlike.Tests
{
    public class MailTaggingTests
    {
        static string MailFile(string subject, string body)
        {
            string path = TestHost.NewPath(".txt");
            // The first line becomes the subject that Tags filters on, and the rest becomes the
            // body.
            File.WriteAllText(path, subject + "\n" + body);
            return path;
        }

        /// <summary>Outlook with these mails selected in its explorer, and the add-in loaded.</summary>
        static SimilarFiles.AddinModule StartOutlook(out object explorer, params string[] mails)
        {
            // Clears any selection left over from an earlier test, so only the given mails end up
            // selected.
            new Outlook.Application().ActiveExplorer().ClearSelection();
            return AddinTests.Start("outlook", out explorer, mails);
        }

        /// <summary>
        /// Sorted by Tag so the array compares in a fixed order.
        /// </summary>
        static string[] Tags(string conn, string subject) =>
            TestHost.Column(conn, "Select Tag from MailTags inner join Mail on Mail.MailID = MailTags.MailID where MailSubject = @p0 order by Tag", subject).Cast<string>().ToArray();

        static string UseConceptSet(string conn)
        {
            string concepts = Path.Combine(TestHost.Dir, "concepts.txt");
            // Each line is a concept name, a colon, and the words that point to it.
            File.WriteAllText(concepts, "Finance: budget forecast costs\nSport: football league goals\n");
            Common.SetConfig(conn, "ClassifierLocation", concepts, false);
            return concepts;
        }

        [Fact]
        public void TagDotDotStoresTheTicksOfTheSelectedMailsInMailTags()
        {
            string conn = TestHost.UseNewDatabase();
            Common.AppNameKey.SetValue("TagStore", "Metadata");
            var module = StartOutlook(out object explorer, MailFile("Budget mail", "numbers"), MailFile("Plan mail", "plans"));

            // DialogResult.Yes answers the confirmation so that tagging goes ahead.
            var shown = Dialogs.Run(() => AddinTests.Control(module, "Tag..").Click(explorer), DialogResult.Yes);
            Assert.Equal(new[] { "2 mail items selected. Tag them?" }, shown.ToArray());
            // The tag chooser is the last ApplyTags form opened by the click.
            Form form = Application.OpenForms.Cast<Form>().Last(f => f is SimilarFiles.ApplyTags);
            ((ListView)form.Controls["lvTags"]).Items.Cast<ListViewItem>().Single(i => i.Text == "Finance").Checked = true;
            Dialogs.Run(() => ((Button)form.Controls["cmdApply"]).PerformClick());
            form.Close();

            Assert.Equal(new[] { "Finance" }, Tags(conn, "Budget mail"));
            Assert.Equal(new[] { "Finance" }, Tags(conn, "Plan mail"));
            // One UserLog row for each tagged mail: two mails give two rows.
            Assert.Equal(2, Common.RecordsInTable(conn, "UserLog", " where TagAction = 'Add Selected'"));
        }

        [Fact]
        public void TagDotDotRefusesWithoutMetadataOrWithoutSelection()
        {
            TestHost.UseNewDatabase();
            // FileName mode cannot hold mail tags, so the first click is refused.
            Common.AppNameKey.SetValue("TagStore", "FileName");
            var module = StartOutlook(out object explorer, MailFile("Some mail", "text"));
            var shown = Dialogs.Run(() => AddinTests.Control(module, "Tag..").Click(explorer));
            Assert.StartsWith("Email tags cannot be stored unless Tag Mode option is set to MetaData", shown.Single());

            Common.AppNameKey.SetValue("TagStore", "Metadata");
            ((Outlook.Explorer)explorer).ClearSelection();
            // With Metadata set but no selection, the empty-selection message appears instead.
            shown = Dialogs.Run(() => AddinTests.Control(module, "Tag..").Click(explorer));
            Assert.Equal(new[] { "No mail items selected for tagging. Select at least one mail item to tag." }, shown.ToArray());
        }

        [Fact]
        public void AutoTagGivesEachSelectedMailTheConceptsOfItsBody()
        {
            string conn = TestHost.UseNewDatabase();
            UseConceptSet(conn);
            Common.AppNameKey.SetValue("TagStore", "Metadata");
            var module = StartOutlook(out object explorer,
                MailFile("Quarter", "The budget forecast shows costs rising"), MailFile("Weekend", "The football league table and goals"));

            Dialogs.Run(() => AddinTests.Control(module, "Auto-Tag").Click(explorer), DialogResult.Yes);

            // The body words choose the concept: budget, forecast and costs give Finance, while
            // football, league and goals give Sport.
            Assert.Equal(new[] { "Finance" }, Tags(conn, "Quarter"));
            Assert.Equal(new[] { "Sport" }, Tags(conn, "Weekend"));
        }

        [Fact]
        public void ProcessIncomingTagsNewMailAfterTheDelayAndAtSyncEnd()
        {
            string conn = TestHost.FreshAddin();
            UseConceptSet(conn);
            // The tag store never configured.
            Common.AppNameKey.DeleteValue("TagStore", false);
            Common.AppNameKey.SetValue("ProcessIncoming", "False");
            var module = StartOutlook(out object explorer);
            var box = (AddinExpress.MSO.ADXRibbonCheckBox)AddinTests.Control(module, "Process Incoming");
            // Without a tag store the click is refused, the box stays unpressed and
            // ProcessIncoming stays "False".
            var shown = Dialogs.Run(() => box.Click(explorer));
            Assert.StartsWith("Incoming email tags cannot be stored unless Tag Mode option is set to MetaData", shown.Single());
            Assert.False(box.Pressed);
            Assert.Equal("False", Common.AppNameKey.GetValue("ProcessIncoming"));

            Common.AppNameKey.SetValue("TagStore", "Metadata");
            // The same click, once TagStore is Metadata, turns processing on and saves "True".
            box.Click(explorer);
            Assert.Equal("True", Common.AppNameKey.GetValue("ProcessIncoming"));

            var outlook = new Outlook.Application();
            var inbox = outlook.Session.Folders["Mailbox"].Folders["Inbox"];
            // NewMailDelay sets the wait before a new mail is tagged; 200 keeps this first case
            // quick.
            Common.AppNameKey.SetValue("NewMailDelay", "200");
            var mail = (Outlook.MailItem)inbox.Items.Add();
            mail.Subject = "Arrived";
            mail.Body = "budget forecast";
            // Polls up to 50 times at 100 ms, about five seconds, for the delayed tagging to land.
            for (int i = 0; i < 50 && Tags(conn, "Arrived").Length == 0; i++) Thread.Sleep(100);
            Assert.Equal(new[] { "Finance" }, Tags(conn, "Arrived"));

            // This delay is too long to reach within the test, so the next mail can only be tagged
            // when a send and receive ends.
            Common.AppNameKey.SetValue("NewMailDelay", "600000");
            mail = (Outlook.MailItem)inbox.Items.Add();
            mail.Subject = "Synchronized";
            mail.Body = "football goals";
            // Ending a send and receive tags the waiting mail at once, so no polling is needed.
            outlook.Session.SendAndReceive(false);
            Assert.Equal(new[] { "Sport" }, Tags(conn, "Synchronized"));
        }
    }
}
