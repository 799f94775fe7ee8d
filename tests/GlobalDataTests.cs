/*
 * Tests the Common helpers for user data kept beside the document index: recent query lists in the
 * registry, tags and their encoding in file names, keyword tables, concept results parsed from
 * XML, zip and PST archives, and Outlook mail lookups. The conn field gives each test a fresh
 * database, because xUnit builds a new class instance for every test, and helpers that fail write
 * rows to that database's Errors table. Some tests set shared registry values through
 * Common.AppNameKey and static fields such as KeywordIDMax. Tests that change the thread culture
 * restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Global;
using ICSharpCode.SharpZipLib.Zip;
using VistaDB.Provider;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace FindAlike.Tests
{
    /// <summary>Recent queries, tags, keyword tables, concept results, archives and mailboxes (groups 1 to 5).</summary>
    public class GlobalDataTests
    {
        readonly string conn = TestHost.UseNewDatabase();

        [Fact]
        public void RecentQueriesAreSavedLoadedAndRemoved()
        {
            // A unique registry subkey for each run keeps lists saved by earlier runs out of the
            // comparison.
            string app = "FindAlikeTests\\Queries" + Guid.NewGuid().ToString("N");
            var queries = new List<QueryItem> { new QueryItem("beta", DateTime.Now), new QueryItem("alpha", DateTime.Now.AddDays(-1)) };
            var cbo = new ComboBox();
            // ShowFiles fills the combo in list order and saves the list under app, where
            // IsFileInRegistry then finds it.
            Common.ShowFiles(cbo, queries, app, 5);
            Assert.Equal(new[] { "beta", "alpha" }, cbo.Items.Cast<string>().ToArray());
            Assert.True(Common.IsFileInRegistry("alpha", app, 5));

            var loaded = new List<QueryItem>();
            // LoadFiles reads the list back in the order it was saved, newest first here.
            Common.LoadFiles(app, cbo, loaded, 5);
            Assert.Equal(new[] { "beta", "alpha" }, loaded.Select(q => q.Item).ToArray());

            // RemoveFile drops the item from the registry, the combo and the list in one call.
            Common.RemoveFile("beta", cbo, loaded, app, 5);
            Assert.False(Common.IsFileInRegistry("beta", app, 5));
            Assert.Equal(new[] { "alpha" }, cbo.Items.Cast<string>().ToArray());
        }

        [Fact]
        public void TwoRecentListsMergeNewestFirst()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                string a = "FindAlikeTests\\A" + Guid.NewGuid().ToString("N"), b = "FindAlikeTests\\B" + Guid.NewGuid().ToString("N");
                Common.SaveFiles(a, new List<QueryItem> { new QueryItem("old", DateTime.Now.AddDays(-3)), new QueryItem("shared", DateTime.Now.AddDays(-2)) }, 5);
                Common.SaveFiles(b, new List<QueryItem> { new QueryItem("new", DateTime.Now), new QueryItem("shared", DateTime.Now.AddDays(-1)) }, 5);
                var merged = new List<QueryItem>();
                // Shared is in both lists but appears once, and with 2 as the last argument only
                // two of the three names remain, so old, three days back, is cut.
                Common.LoadFiles2(a, b, a + "Merged", new ComboBox(), merged, 2);
                Assert.Equal(new[] { "new", "shared" }, merged.Select(q => q.Item).ToArray());

                // A month-first culture keeps each date as it is.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Common.SaveFiles(b, new List<QueryItem> { new QueryItem("late", new DateTime(2026, 1, 20, 10, 0, 0)) }, 5);
                // a + "None" names a list that was never saved, so the merge is b alone, holding
                // its single entry with the date unchanged.
                Common.LoadFiles2(a + "None", b, b + "Merged", new ComboBox(), merged, 2);
                Assert.Equal(new DateTime(2026, 1, 20, 10, 0, 0), merged.Single().ItemDate);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void TagsAreValidatedAddedAndReadFromNames()
        {
            char bad = ' ';
            // A space and digits are legal; a rejected tag puts the offending character into bad,
            // here the comma.
            Assert.True(Common.CheckLegalTag("Budget 2024", ref bad));
            Assert.False(Common.CheckLegalTag("a,b", ref bad));
            Assert.Equal(',', bad);
            Assert.True(Common.ValidateTag("Budget", ""));
            // ValidateTag rejects the !TS! text and a tab, each time with one message starting
            // "Validate Tag".
            Assert.StartsWith("Validate Tag", Dialogs.Run(() => Assert.False(Common.ValidateTag("a!TS!", ""))).Single());
            Assert.StartsWith("Validate Tag", Dialogs.Run(() => Assert.False(Common.ValidateTag("a\tb", ""))).Single());

            Common.AddNewTag("Budget", "");
            // A second AddNewTag with the same name is refused with a message, and the table keeps
            // one row.
            Assert.Equal(new[] { "New/Renamed Tag Budget and Description  already exists in tag list." }, Dialogs.Run(() => Common.AddNewTag("Budget", "")).ToArray());
            Assert.Equal(1, Common.RecordsInTable(conn, "ConceptNames", " where ConceptNamesDisplay = 'Budget'"));

            // False means success; the user tags are written as the string array value UserTags.
            Assert.False(Common.StoreUserTagsRegistry());
            Assert.Equal(new[] { "Budget" }, (string[])Common.AppNameKey.GetValue("UserTags"));

            string doc = "C:\\d\\Report[!TS!,a,b].docx";
            // With true, the bracketed list is stripped from the name as well as returned, so the
            // next call finds no brackets and gives an empty string.
            Assert.Equal("!TS!,a,b", Common.GetDocTagsFromName(ref doc, true));
            Assert.Equal("C:\\d\\Report.docx", doc);
            Assert.Equal("", Common.GetDocTagsFromName(ref doc));
            Assert.Equal("!TS!,a,b", Common.GetDocTagsName("C:\\d\\Report[!TS!,a,b].docx"));
            // Repeats are dropped, and each tag keeps the position of its first occurrence.
            Assert.Equal("a,b,c", Common.RemoveDupTags("a,b,a,c,b"));

            Common.AppNameKey.SetValue("TagMode", "User");
            var lv = new ListView { CheckBoxes = true };
            // In User mode the two built-in entries !TS! and !AT! come before the user's tag.
            Common.FillKeywords(lv);
            Assert.Equal(new[] { "!TS!", "!AT!", "Budget" }, lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
            lv.Items[2].Checked = true;
            Common.AppNameKey.SetValue("TagStore", "FileName");
            // With tags stored in file names, a checked tag becomes a name:~ pattern that matches
            // a bracketed list containing it.
            Assert.Equal("name:~ \"*[*Budget*].*\"", Common.SetQuery(lv, new RadioButton()));
            lv.Items[2].Checked = false;
            // With nothing checked, SetQuery returns an empty string and shows one message.
            Assert.Equal(new[] { "No tags Checked to create query from." }, Dialogs.Run(() => Assert.Equal("", Common.SetQuery(lv, new RadioButton()))).ToArray());
            // TagStore and TagMode are set back to Metadata and All for the tests that follow.
            Common.AppNameKey.SetValue("TagStore", "Metadata");
            Common.AppNameKey.SetValue("TagMode", "All");
        }

        [Fact]
        public void KeywordTablesAreFilledWithoutIdCollisions()
        {
            var vdb = new VistaDBConnection(conn);
            vdb.Open();
            string err = "";
            // A row with ID 5 is inserted directly, without going through the ID counter.
            Common.RunQuery(ref vdb, "Insert Into KeywordList (ID, Keyword) Values (5, 'existing')", ref err);
            // KeywordIDMax is reset to 0, so the new keyword must get ID 6, one past the existing
            // 5, and not 1.
            Common.KeywordIDMax = 0;
            Assert.True(Common.RecordInsert(ref vdb, "KeywordList", "Keyword", "budget", "ID"));
            Assert.Equal(6, Common.LookupInteger(ref vdb, "KeywordList", "Keyword", "budget", "ID"));

            // The synonym is stored against the keyword and can be read back through LookupString.
            Assert.True(Common.SearchSynonymInsert(ref vdb, 6, "budget", "forecast"));
            Assert.Equal("forecast", Common.LookupString(ref vdb, "SearchSynonyms", "Keyword", "budget", "Synonym"));

            Common.RunQuery(ref vdb, "Insert Into Files (IndexID, Name, KeywordsText) Values (1, 'a.docx', ',budget,costs,plan,')", ref err);
            Common.RunQuery(ref vdb, "Insert Into Files (IndexID, Name) Values (1, 'no keywords.docx')", ref err);
            // A stale row shows that FillFileKeywords rebuilds the table: only the three keywords
            // from a.docx remain.
            Common.RunQuery(ref vdb, "Insert Into FileKeywords (IndexID, ID, Seq, Keyword) Values (9, 9, 0, 'stale')", ref err);
            // The shared LocalConnectionVDB is opened before the fill.
            Common.LocalConnectionVDB.Open();
            Common.FillFileKeywords(vdb, new Label());
            DataTable rows = Common.GetFromDB(ref vdb, "Select Seq, Keyword from FileKeywords Order By Seq", ref err);
            // The comma-wrapped KeywordsText splits into three keywords in Seq order, and the file
            // without KeywordsText adds none.
            Assert.Equal(new[] { "budget", "costs", "plan" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Keyword"]).ToArray());

            // A failed read of Files leaves FileKeywords as it is.
            string empty = TestHost.NewPath(".vdb5");
            File.WriteAllBytes(empty, new byte[0]);
            // The failed read is reported by one message starting with the quoted text.
            Assert.StartsWith("Error getting data from Files table", Dialogs.Run(() => Common.FillFileKeywords(new VistaDBConnection("Data Source='" + empty + "'"), new Label())).Single());
            Assert.Equal(3, Common.RecordsInTable(conn, "FileKeywords"));
        }

        [Fact]
        public void ConceptResultsAreRead()
        {
            string results = "<K3Results><Keywords><String>budget</String><String>costs</String></Keywords><Concepts>" +
                "<ConceptResult><Name>Finance</Name><Score>0.4</Score></ConceptResult>" +
                "<ConceptResult><Name>Finance/Budget</Name><Score>0.9</Score></ConceptResult>" +
                "<ConceptResult><Name>Sport/Football</Name><Score>0.2</Score></ConceptResult></Concepts></K3Results>";
            string concepts = "", keywords = "", description = "";
            // A null second argument is accepted.
            Common.ExtractResults(results, null, ref concepts, ref keywords, ref description);
            // Keywords come out in document order, each followed by a semicolon.
            Assert.Equal("budget;costs;", keywords);
            // A concept counts only with its parent, and a parent gives way to its child.
            Assert.Equal("Finance/Budget;", concepts);
            // With 2, two names come back: the child at 0.9 first, then Finance at 0.4, while
            // Sport/Football at 0.2 is left out.
            Assert.Equal("Finance/Budget,Finance", Common.GetConcepts(results, 2));
            Assert.Equal("budget,costs", Common.GetKeywords(results));
            // Without a Keywords element the result is an empty string, not an exception.
            Assert.Equal("", Common.GetKeywords("<K3Results/>"));
        }

        /// <summary>
        /// Writes a zip at a new test path with one entry per name, each entry holding "text of "
        /// followed by its name.
        /// </summary>
        static string NewZip(string password, params string[] names)
        {
            string zip = TestHost.NewPath(".zip");
            using (var s = new ZipOutputStream(File.Create(zip)))
            {
                // An empty password leaves the archive unencrypted, and any other password
                // encrypts the entries.
                if (password != "") s.Password = password;
                foreach (string name in names)
                {
                    s.PutNextEntry(new ZipEntry(name));
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes("text of " + name);
                    s.Write(bytes, 0, bytes.Length);
                }
            }
            return zip;
        }

        [Fact]
        public void ZipFilesExtractTheirTextEntries()
        {
            string outFolder = TestHost.NewPath("");
            // The last argument is a regex on entry names: a.txt and sub/c.txt match and b.jpg
            // does not, and the sub folder is created during extraction.
            Common.ExtractZipFile(NewZip("", "a.txt", "b.jpg", "sub/c.txt"), outFolder, "", "\\.txt$");
            Assert.Equal("text of a.txt", File.ReadAllText(Path.Combine(outFolder, "a.txt")));
            Assert.True(File.Exists(Path.Combine(outFolder, "sub", "c.txt")));
            Assert.False(File.Exists(Path.Combine(outFolder, "b.jpg")));

            string locked = TestHost.NewPath("");
            Common.ExtractZipFile(NewZip("secret", "d.txt"), locked, "secret", "\\.txt$");
            Assert.Equal("text of d.txt", File.ReadAllText(Path.Combine(locked, "d.txt")));
            // A wrong password extracts nothing and logs one Errors row with ErrorText
            // ExtractZipFile instead of throwing.
            Common.ExtractZipFile(NewZip("secret", "e.txt"), locked, "wrong", "\\.txt$");
            Assert.False(File.Exists(Path.Combine(locked, "e.txt")));
            Assert.Equal(1, Common.RecordsInTable(conn, "Errors", " where ErrorText = 'ExtractZipFile'"));
        }

        [Fact]
        public void MailsAreFoundByEntryIdFolderAndSubject()
        {
            // The Outlook store is expected to have a Mailbox folder that holds an Inbox.
            var outlook = new Outlook.Application();
            var inbox = outlook.Session.Folders["Mailbox"].Folders["Inbox"];
            var mail = (Outlook.MailItem)inbox.Items.Add();
            mail.Subject = "Quarterly figures " + Guid.NewGuid().ToString("N");
            mail.Body = "the figures";

            Assert.Same(mail, Common.GetMailItemfromEntryID(mail.EntryID));
            // The folder path starts with a double backslash, then the store, then the folder; a
            // path naming an unknown store gives null.
            Assert.Same(inbox, Common.GetFolder(outlook, "\\\\Mailbox\\Inbox"));
            Assert.Null(Common.GetFolder(outlook, "NoStore\\Inbox"));
            // The mail is found by folder path, subject and UTC modification time; the call
            // returns the body, and the mail becomes the active inspector's item.
            Assert.Equal("the figures", Common.OpenOutlookItem("\\\\Mailbox\\Inbox", mail.Subject, mail.LastModificationTime.ToUniversalTime()));
            Assert.Equal(mail, outlook.ActiveInspector().CurrentItem);

            // An invalid entry ID gives null and exactly one message.
            var shown = Dialogs.Run(() => Assert.Null(Common.GetMailItemfromEntryID("0000")));
            Assert.StartsWith("Error accessing Outlook MailItem", Assert.Single(shown));
            // The PST extraction creates Outlook by CLSID, which needs COM.
            Common.ExtractPstFile(Path.Combine(TestHost.Dir, "archive.pst"), TestHost.Dir);
            Assert.Equal(1, Common.RecordsInTable(conn, "Errors", " where ErrorText = 'ExtractPstFile'"));
        }

        [Fact]
        public void SearchUrlsGiveTheOutlookEntryId()
        {
            // Windows Search writes each entry ID byte as the low byte of a Hangul character.
            string url = "mapi://{S-1-5}/Mailbox/Inbox/\uAC01\uAC2F\uACFF";
            Assert.Equal("012FFF", Common.GetOutlookEntryID(url));
            Assert.Equal("012FFF", Common.ProcessHangul("\uAC01\uAC2F\uACFF"));
            // A file: URL carries no entry ID.
            Assert.Equal("", Common.GetOutlookEntryID("file:C:/docs/a.docx"));
            string folder = "";
            // For a UNC file URL, folder receives the share path in backslash form, without the
            // file name.
            Assert.Equal("", Common.GetOutlookEntryID("file://server/share/a.docx", "a.docx", ref folder));
            Assert.Equal("\\\\server\\share", folder);
        }
    }
}
