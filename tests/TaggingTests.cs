/*
 * Exercises the Tag command: a ribbon click opens the tag form, Apply ticks tags and presses
 * Apply, and the tests check where the tags end up and what UserLog records. With TagStore
 * "Metadata" the tags go into the document's keywords; with "FileName" they go into a bracketed
 * part of the file name. Apply returns the message texts that Dialogs saw, so an empty list means
 * nothing was shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using Global;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace FindAlike.Tests
{
    public class TaggingTests
    {
        /// <summary>
        /// The ApplyTags form opened most recently, so each new Tag click is checked on its own
        /// form.
        /// </summary>
        static Form TagForm() => Application.OpenForms.Cast<Form>().Last(f => f is SimilarFiles.ApplyTags);

        /// <summary>Ticks the tags on the open tag form and presses Apply.</summary>
        static System.Collections.Generic.List<string> Apply(params string[] tags)
        {
            Form form = TagForm();
            // Every item is set, so tags left out of the call are unticked even when the form
            // starts with them ticked.
            foreach (ListViewItem item in ((ListView)form.Controls["lvTags"]).Items)
                item.Checked = tags.Contains(item.Text);
            var shown = Dialogs.Run(() => ((Button)form.Controls["cmdApply"]).PerformClick());
            form.Close();
            return shown;
        }

        static string Keywords(string path)
        {
            using (var doc = WordprocessingDocument.Open(path, false))
                return doc.PackageProperties.Keywords;
        }

        /// <summary>
        /// A new database offers the same five entries in this order. Ticking Finance and HR stores
        /// "Finance,HR", with no spaces, and writes one 'Add Selected' log row.
        /// </summary>
        [Fact]
        public void TagStoresTwoTagsInTheKeywordsAndLogsThem()
        {
            string conn = TestHost.UseNewDatabase();
            Common.AppNameKey.SetValue("TagStore", "Metadata");
            string docx = AddinTests.NewDocx("Budget");
            var module = AddinTests.Start("word", out object window, docx);
            Dialogs.Run(() => AddinTests.Control(module, "Tag").Click(window));

            Assert.Equal(new[] { "!TS!", "!AT!", "Finance", "HR", "Projects" },
                ((ListView)TagForm().Controls["lvTags"]).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
            Assert.Empty(Apply("Finance", "HR"));
            Assert.Equal("Finance,HR", Keywords(docx));
            Assert.Equal(1, Common.RecordsInTable(conn, "UserLog", " where TagAction = 'Add Selected' and TagString = 'Finance,HR'"));
        }

        /// <summary>
        /// In file-name mode, tagging "x.xlsx" with Finance and Projects renames it
        /// "x[!TS!,Finance,Projects].xlsx". A later tag is added inside the brackets, and one
        /// already in them leaves the name as it is.
        /// </summary>
        [Fact]
        public void TagWithoutMetadataPutsTheMarkerInTheFileName()
        {
            TestHost.UseNewDatabase();
            Common.AppNameKey.SetValue("TagStore", "FileName");
            string xlsx = AddinTests.NewXlsx("Budget");
            var module = AddinTests.Start("excel", out object window, xlsx);
            Dialogs.Run(() => AddinTests.Control(module, "Tag").Click(window));
            Apply("Finance", "Projects");
            string tagged = Path.Combine(Path.GetDirectoryName(xlsx), Path.GetFileNameWithoutExtension(xlsx) + "[!TS!,Finance,Projects].xlsx");
            Assert.True(File.Exists(tagged));
            Assert.False(File.Exists(xlsx));
            // The open workbook was saved under the new name, so the next Tag works on it.
            Assert.Equal(tagged, ((Microsoft.Office.Interop.Excel.Application)module.HostApplication).Workbooks.Single().FullName);
            Dialogs.Run(() => AddinTests.Control(module, "Tag").Click(window));
            Assert.Empty(Apply("HR"));
            tagged = tagged.Replace("Projects]", "Projects,HR]");
            Assert.True(File.Exists(tagged));
            // A tag the name already holds leaves the file where it is.
            Dialogs.Run(() => AddinTests.Control(module, "Tag").Click(window));
            Assert.Empty(Apply("HR"));
            Assert.True(File.Exists(tagged));
            // TagStore lives in the shared registry key, so it is set back for the tests that
            // follow.
            Common.AppNameKey.SetValue("TagStore", "Metadata");
        }

        /// <summary>
        /// A box holding only spaces is refused with a message, and the tag list keeps its five
        /// entries.
        /// </summary>
        [Fact]
        public void AddTagWithTheBoxEmptyIsRefused()
        {
            TestHost.UseNewDatabase();
            var module = AddinTests.Start("word", out object window, AddinTests.NewDocx("Budget"));
            Dialogs.Run(() => AddinTests.Control(module, "Tag").Click(window));
            Form form = TagForm();
            form.Controls["txtNewTag"].Text = "  ";
            var shown = Dialogs.Run(() => ((Button)form.Controls["cmdAddTag"]).PerformClick());
            Assert.Contains("No text for new tag entered", shown.Single());
            Assert.Equal(new[] { "!TS!", "!AT!", "Finance", "HR", "Projects" },
                ((ListView)form.Controls["lvTags"]).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
            form.Close();
        }

        /// <summary>
        /// With nothing ticked, one message is shown and neither the keywords nor UserLog change.
        /// </summary>
        [Fact]
        public void TagWithNoTagTickedSaysSoAndStoresNothing()
        {
            string conn = TestHost.UseNewDatabase();
            string docx = AddinTests.NewDocx("Budget");
            var module = AddinTests.Start("word", out object window, docx);
            Dialogs.Run(() => AddinTests.Control(module, "Tag").Click(window));
            Assert.Equal(new[] { "No tags ticked. Tick the tags to apply." }, Apply().ToArray());
            Assert.Null(Keywords(docx));
            Assert.Equal(0, Common.RecordsInTable(conn, "UserLog", " where TagAction = 'Add Selected'"));
        }
    }
}
