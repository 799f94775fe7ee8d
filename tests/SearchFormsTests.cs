/*
 * Drives the search forms through their controls. These are Advanced Search opened from Word, the
 * Cluster results form with its options and archive views, and the TaggedObjects list of other
 * users' tags. Find and Last fetch a control by name and the newest open form of a type, so each
 * step acts on what the previous click opened. Settings come from AppNameKey registry values and
 * config rows in a fresh database; the tests read back query text, stored settings and list
 * contents. CloseAll shuts every open form so the next test starts clean.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Global;
using Xunit;

namespace FindAlike.Tests
{
    public class SearchFormsTests
    {
        /// <summary>
        /// Searches nested controls too; Single throws if the name is missing or used twice.
        /// </summary>
        internal static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Returns the newest open form of type T and throws if none is open.
        /// </summary>
        static T Last<T>() where T : Form => Application.OpenForms.OfType<T>().Last();

        /// <summary>Search from Word: the results form in Windows Search mode opens Advanced Search.</summary>
        static SimilarFiles.AdvancedSearch OpenAdvancedSearch()
        {
            var module = AddinTests.Start("word", out object window, AddinTests.NewDocx("Text"));
            Dialogs.Run(() =>
            {
                AddinTests.Control(module, "Search").Click(window);
                // Twenty rounds of DoEvents let the forms opened by the click finish loading
                // before the caller looks for them.
                for (int i = 0; i < 20; i++) Application.DoEvents();
            });
            return Last<SimilarFiles.AdvancedSearch>();
        }

        static void CloseAll()
        {
            // Copies the list first, because closing a form changes Application.OpenForms during
            // the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
        }

        static string[] Tags(Form form) => Find<ListView>(form, "lvTags").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        static void Tick(Form form, params string[] tags)
        {
            // Checks exactly the given tags and unchecks every other one.
            foreach (ListViewItem item in Find<ListView>(form, "lvTags").Items) item.Checked = tags.Contains(item.Text);
        }

        [Fact]
        public void AdvancedSearchShowsTagsStoresAndRecentQueriesAndWritesQueries()
        {
            TestHost.UseNewDatabase();
            // Adding "Mine" must not raise any message.
            Assert.Empty(Dialogs.Run(() => Common.AddNewTag("Mine", "")));
            Common.AppNameKey.SetValue("TagMode", "User");
            Common.AppNameKey.SetValue("SearchStores", "Files");
            Common.AppNameKey.SetValue("TagStore", "Metadata");
            // A saved recent query stored as its text plus a timestamp; it should show up in the
            // query box.
            RegistryTools.SaveSetting("LordaVel\\SearchQueries\\Advanced", "FilePath0", new[] { "budget", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") });

            var search = OpenAdvancedSearch();
            // Two fixed entries come first, followed by the user's own tag.
            Assert.Equal(new[] { "!TS!", "!AT!", "Mine" }, Tags(search));
            Assert.True(Find<RadioButton>(search, "radioButtonSearchFiles").Checked);
            Assert.Equal("Search Files Only", Find<Label>(search, "lblStoresToSearch").Text);
            Assert.Equal(new[] { "budget" }, Find<ComboBox>(search, "cboAQS").Items.Cast<string>().ToArray());

            // Create Query stays disabled until a tag is ticked.
            Assert.False(Find<Button>(search, "cmdCreateQuery").Enabled);
            Tick(search, "Mine");
            Assert.True(Find<Button>(search, "cmdCreateQuery").Enabled);
            Find<Button>(search, "cmdCreateQuery").PerformClick();
            // One ticked tag gives a single Keywords clause.
            Assert.Equal("Keywords: \"Mine\"", Find<ComboBox>(search, "cboAQS").Text);

            Tick(search, "Mine", "!TS!");
            Find<RadioButton>(search, "radioAnd").Checked = true;
            Find<Button>(search, "cmdCreateQuery").PerformClick();
            // With AND chosen, two tags give two Keywords clauses joined by AND, in list order,
            // each with a leading space.
            Assert.Equal(" Keywords: \"!TS!\" AND  Keywords: \"Mine\"", Find<ComboBox>(search, "cboAQS").Text);

            // Changing the radio button saves SearchStores at once and updates the label on the
            // Cluster form.
            Find<RadioButton>(search, "radioButtonSearchEmails").Checked = true;
            Assert.Equal("Emails", Common.AppNameKey.GetValue("SearchStores"));
            Assert.Equal("Search Emails Only", Find<Label>(Last<SimilarFiles.Cluster>(), "lblStoresToSearch").Text);
            CloseAll();
        }

        [Fact]
        public void TagSearchScopesAllTheTagsAsKeywordsOrFileNameMarkers()
        {
            TestHost.UseNewDatabase();
            Common.AppNameKey.SetValue("TagMode", "All");
            Common.AppNameKey.SetValue("SearchStores", "Files");
            Common.AppNameKey.SetValue("TagStore", "Metadata");
            var search = OpenAdvancedSearch();
            // Two ticked tags become CONTAINS tests on System.Keywords joined by OR, limited to
            // SCOPE='file:'.
            Tick(search, "Finance", "HR");
            Dialogs.Run(() => Find<Button>(search, "cmdTagSearch").PerformClick());
            Assert.Equal("FROM \"SYSTEMINDEX\"..SCOPE() WHERE SCOPE='file:' AND (CONTAINS(\"System.Keywords\",'\"Finance\"') OR CONTAINS(\"System.Keywords\",'\"HR\"'))",
                Common.AdvancedSearchQuery);

            Common.AppNameKey.SetValue("TagStore", "FileName");
            Tick(search, "Finance");
            Dialogs.Run(() => Find<Button>(search, "cmdTagSearch").PerformClick());
            // In FileName mode the tag is matched within file names by a LIKE pattern, where [[]
            // stands for a literal [.
            Assert.Equal("FROM \"SYSTEMINDEX\"..SCOPE() WHERE SCOPE='file:' AND (\"System.FileName\" LIKE '%[[]%Finance%].%')", Common.AdvancedSearchQuery);
            // Restores Metadata, since the registry value outlives the test.
            Common.AppNameKey.SetValue("TagStore", "Metadata");
            CloseAll();
        }

        [Fact]
        public void AdvancedSearchRefusesAnEmptyQueryAndRemembersQueriesUpToAQMax()
        {
            string conn = TestHost.UseNewDatabase();
            // An AQMax of 2 limits the remembered queries to two.
            Common.SetConfig(conn, "AQMax", "2", false);
            Common.AppNameKey.SetValue("TagMode", "All");
            Common.AppNameKey.SetValue("SearchStores", "Files");
            var search = OpenAdvancedSearch();
            var query = Find<ComboBox>(search, "cboAQS");
            query.Text = "";
            // An empty query box is refused with a message.
            Assert.Equal(new[] { "No advanced query specified" }, Dialogs.Run(() => Find<Button>(search, "cmdAQSSearch").PerformClick()).ToArray());

            foreach (string q in new[] { "alpha", "beta", "gamma" })
            {
                query.Text = q;
                Dialogs.Run(() => Find<Button>(search, "cmdAQSSearch").PerformClick());
            }
            // Three searches with AQMax 2: alpha is dropped, the rest are listed newest first, and
            // each is prefixed with the store:file scope.
            Assert.Equal(new[] { "store:file gamma", "store:file beta" }, query.Items.Cast<string>().ToArray());
            // The Windows Search OLE DB provider is not here: the results form says the query failed.
            Assert.StartsWith("Windows Search query failed", Last<SimilarFiles.Cluster>().Controls["lblStatus"].Text);
            CloseAll();
        }

        [Theory]
        [InlineData(Common.OpMode.SimilarFiles)]
        [InlineData(Common.OpMode.Document)]
        [InlineData(Common.OpMode.FileSystem)]
        public void OptionsStoreTheTagSourceAndAQMax(Common.OpMode mode)
        {
            string conn = TestHost.UseNewDatabase();
            // Mode is static, so each theory case sets it before building the form.
            Common.Mode = mode;
            var cluster = new SimilarFiles.Cluster();
            cluster.Show();
            Find<Button>(cluster, "cmdOptions").PerformClick();
            var options = Last<SimilarFiles.ColView>();
            Find<RadioButton>(options, "radioTagDatabase").Checked = true;
            Find<ComboBox>(options, "cboAQMax").SelectedItem = "20";
            // Closing the options form saves its values; both the database row and the reopened
            // form show them.
            options.Close();

            Assert.Equal("20", Common.GetConfig(conn, "AQMax", false));
            Find<Button>(cluster, "cmdOptions").PerformClick();
            options = Last<SimilarFiles.ColView>();
            Assert.True(Find<RadioButton>(options, "radioTagDatabase").Checked);
            Assert.Equal("20", Find<ComboBox>(options, "cboAQMax").Text);
            CloseAll();
        }

        [Fact]
        public void FilesInArchivesListsTheArchivedResultsOfSimilarFiles()
        {
            string conn = Licensed.UseDatabase();
            // Crawled files under this folder are treated as unpacked from an archive.
            Common.SetConfig(conn, "txtUnpackDataStore", "C:\\Unpacked", false);
            SimilarFilesTests.AddCrawledFile(conn, "C:\\Unpacked\\Mail.zip", "Budget.docx", "budget forecast");
            SimilarFilesTests.AddCrawledFile(conn, "C:\\Finance", "Plan.docx", "budget forecast plan");
            var module = AddinTests.Start("word", out object window, AddinTests.NewDocx("budget forecast"));
            Dialogs.Run(() => AddinTests.Control(module, "Similar Files").Click(window));

            var cluster = Last<SimilarFiles.Cluster>();
            // The archive button is enabled because one result lies under the unpack folder.
            Assert.True(Find<Button>(cluster, "cmdArchive").Enabled);
            Find<Button>(cluster, "cmdArchive").PerformClick();
            var archive = Last<SimilarFiles.FileArchive>();
            Assert.Equal(new[] { "Budget.docx" }, Find<ListBox>(archive, "lbArchive").Items.Cast<string>().ToArray());
            // lPath keeps the full path while the list box shows only the file name; the second
            // file lies outside the unpack folder and is left out.
            Assert.Equal(new[] { "C:\\Unpacked\\Mail.zip\\Budget.docx" }, archive.lPath.ToArray());

            // A double-click asks Windows for the file's program (shell32's FindExecutable), which Mono lacks.
            Find<ListBox>(archive, "lbArchive").SelectedIndex = 0;
            // The handler is private, so it is called by reflection, which wraps its exception in
            // TargetInvocationException.
            var e = Assert.Throws<TargetInvocationException>(() => typeof(SimilarFiles.FileArchive)
                .GetMethod("lbArchive_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(archive, new object[] { null, EventArgs.Empty }));
            Assert.IsType<DllNotFoundException>(e.InnerException);
            CloseAll();
        }

        [Fact]
        public void FilesInArchivesComesBackAtItsSavedSize()
        {
            // The saved width and height are applied in the constructor, before the form is shown.
            Common.AppNameKey.SetValue("FileArchiveFormWidth", "450");
            Common.AppNameKey.SetValue("FileArchiveFormHeight", "333");
            var archive = new SimilarFiles.FileArchive(new List<Tuple<string, string>>());
            Assert.Equal(new System.Drawing.Size(450, 333), archive.Size);
            archive.Dispose();
        }

        [Fact]
        public void OtherUsersTagsListsTheirRowsNewestFirstAndCopiesThem()
        {
            TestHost.UseNewDatabase();
            Common.AppNameKey.SetValue("TagMode", "All");
            Common.WriteUserLog("C:\\a.docx", "Finance", "Add Selected", "ann");
            // More than a second passes between entries, so their timestamps order the first two
            // users clearly.
            System.Threading.Thread.Sleep(1100);
            Common.WriteUserLog("C:\\b.docx", "HR,Finance", "Add Selected", "bob");
            Common.WriteUserLog("C:\\c.docx", "Projects", "Add Selected", "cat");
            // Written without a user argument; this entry is absent from the other users' lists
            // below.
            Common.WriteUserLog("C:\\mine.docx", "Finance", "Add Selected");
            var search = OpenAdvancedSearch();

            Tick(search, "Finance");
            Find<Button>(search, "cmdTaggedDocs").PerformClick();
            var tagged = Last<SimilarFiles.TaggedObjects>();
            // The later entry's user comes first.
            Assert.Equal(new[] { "bob", "ann" }, Tags(tagged));

            Tick(search, "HR", "Projects");
            Find<Button>(search, "cmdTaggedDocs").PerformClick();
            tagged = Last<SimilarFiles.TaggedObjects>();
            // An entry matches if it has any ticked tag; the two users are sorted because their
            // entries share a second and their order is not fixed.
            Assert.Equal(new[] { "bob", "cat" }, Tags(tagged).OrderBy(u => u).ToArray());
            // The ticked tags are shown joined with commas.
            Assert.Equal("HR,Projects", Find<TextBox>(tagged, "txtTags").Text);

            Find<ListView>(tagged, "lvTags").Items.Cast<ListViewItem>().Single(i => i.Text == "bob").Checked = true;
            Assert.Equal(new[] { "File tag data copied to clipboard" }, Dialogs.Run(() => Find<Button>(tagged, "cmdCopySel").PerformClick()).ToArray());
            // Only the checked row is copied: its tab-bounded tag list is present and the other
            // row's is not.
            Assert.Contains("\tHR,Finance\t", Clipboard.GetText());
            Assert.DoesNotContain("\tProjects\t", Clipboard.GetText());

            Tick(search, "Projects", "HR");
            // With UserLog emptied, the same search finds nothing and says so.
            Common.RecordDelete(Common.sEnv, "UserLog");
            Assert.Equal(new[] { " No files created by other users with selected tags" },
                Dialogs.Run(() => Find<Button>(search, "cmdTaggedDocs").PerformClick()).ToArray());
            CloseAll();
        }
    }
}
