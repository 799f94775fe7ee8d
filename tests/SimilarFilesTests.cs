/*
 * Drives the add-in's Similar Files command against a small crawled index and checks the results
 * form it leaves open. Each test points Common at a fresh database, with or without the demo
 * licence, and inserts Folders and Files rows with AddCrawledFile. It then starts a host
 * application on a generated document and clicks the ribbon control inside Dialogs.Run, so any
 * message box is answered. Results finds the newest result form and Column reads its grid, and
 * every test closes the forms it opened so later lookups by Last see only new ones.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Global;
using VistaDB.Provider;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace FindAlike.Tests
{
    public class SimilarFilesTests
    {
        /// <summary>Crawl rows as the FindAlike application would write them.</summary>
        internal static void AddCrawledFile(string conn, string folder, string name, string text)
        {
            // Each call opens its own connection from the given string, so rows land in whichever
            // database file the test copied.
            var vdb = new VistaDBConnection(conn);
            vdb.Open();
            var cmd = new VistaDBCommand("Insert Into Folders (FolderName) Values (@Folder)", vdb);
            cmd.Parameters.AddWithValue("@Folder", folder);
            cmd.ExecuteNonQuery();
            // The file row is tied to the folder just inserted through Max(FolderID), so two calls
            // with the same folder name create two Folders rows.
            cmd = new VistaDBCommand("Insert Into Files (FolderID, Name, Ext, FullPath, TextContent, Modified, GatherTime) Values ((Select Max(FolderID) from Folders), @Name, @Ext, @Path, @Text, @Now, @Now)", vdb);
            cmd.Parameters.AddWithValue("@Name", name);
            // GetExtension keeps the dot, so "Costs.xlsx" stores ".xlsx", and FullPath becomes
            // "C:\Finance\Costs.xlsx".
            cmd.Parameters.AddWithValue("@Ext", System.IO.Path.GetExtension(name));
            cmd.Parameters.AddWithValue("@Path", folder + "\\" + name);
            cmd.Parameters.AddWithValue("@Text", text);
            // One @Now parameter feeds both Modified and GatherTime, so the two columns hold the
            // same instant.
            cmd.Parameters.AddWithValue("@Now", DateTime.Now);
            cmd.ExecuteNonQuery();
            vdb.Close();
        }

        /// <summary>
        /// Budget 2024.docx shares "budget forecast" with the workbook's first text. Salaries.xlsx
        /// shares only "salaries", the second text, so it is listed only if that text is read as
        /// well.
        /// </summary>
        [Fact]
        public void SimilarFilesReadsEveryWorksheet()
        {
            string conn = Licensed.UseDatabase();
            AddCrawledFile(conn, "C:\\Finance", "Budget 2024.docx", "budget forecast marketing department budget costs");
            AddCrawledFile(conn, "C:\\Staff", "Salaries.xlsx", "salaries");
            var module = AddinTests.Start("excel", out object window, AddinTests.NewXlsx("Quarterly budget forecast", "salaries"));

            // The text read from Excel itself, sheet by sheet.
            Common.AppNameKey.SetValue("OfficeText", "True");
            try { Dialogs.Run(() => AddinTests.Control(module, "Similar Files").Click(window)); }
            finally { Common.AppNameKey.SetValue("OfficeText", "False"); }

            Form results = Results();
            // Sorted, because only which files match is checked here, not their ranking.
            Assert.Equal(new[] { "Budget 2024.docx", "Salaries.xlsx" }, Column(results, 0).OrderBy(n => n).ToArray());
            results.Close();
        }

        /// <summary>
        /// Last picks the Cluster form opened most recently; the search test shows the same form
        /// type also carries the Windows Search title.
        /// </summary>
        static Form Results() => Application.OpenForms.Cast<Form>().Last(f => f is SimilarFiles.Cluster);

        static string[] Column(Form results, int column) =>
            ((DataGridView)results.Controls["dg"]).Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();

        /// <summary>
        /// The document shares budget, forecast, marketing and department with Budget 2024.docx but
        /// only marketing with Costs.xlsx. So Budget ranks first, and Football.docx, sharing no
        /// word, is left out.
        /// </summary>
        [Theory]
        [InlineData("word")]
        [InlineData("excel")]
        [InlineData("powerpoint")]
        public void SimilarFilesListsTheIndexedFilesMostSimilarFirst(string app)
        {
            string conn = Licensed.UseDatabase();
            AddCrawledFile(conn, "C:\\Finance", "Budget 2024.docx", "budget forecast marketing department budget costs");
            AddCrawledFile(conn, "C:\\Sport", "Football.docx", "football league match results goals");
            AddCrawledFile(conn, "C:\\Finance", "Costs.xlsx", "marketing costs salaries");
            var module = AddinTests.Start(app, out object window, AddinTests.NewDocument(app, "Quarterly budget forecast for the marketing department budget"));

            Dialogs.Run(() => AddinTests.Control(module, "Similar Files").Click(window));

            Form results = Results();
            // The status reads "License OK" because Licensed.UseDatabase copied a database that
            // already holds the demo.
            Assert.Contains("License OK", results.Controls["lblStatus"].Text);
            Assert.Equal(new[] { "Budget 2024.docx", "Costs.xlsx" }, Column(results, 0));
            // The Similar Files widths: the Outlook Entry ID column hidden, name and folder wide.
            var dg = (DataGridView)results.Controls["dg"];
            Assert.False(dg.Columns[6].Visible);
            Assert.Equal(260, dg.Columns[1].Width);
            // Exactly one UserLog row is expected for Common.FileOpened, the value this run set.
            Assert.Single(TestHost.Column(conn, "Select FileOpened from UserLog where FileOpened = @p0", Common.FileOpened));
            results.Close();
        }

        /// <summary>
        /// The options list has one entry per grid column at the same index. Unticking entry 8
        /// hides grid column 8 at once, without pressing any OK.
        /// </summary>
        [Fact]
        public void OptionsListsTheColumnsAndHidesAndShowsThemOnTheResults()
        {
            string conn = Licensed.UseDatabase();
            AddCrawledFile(conn, "C:\\Finance", "Budget.docx", "budget forecast");
            var module = AddinTests.Start("word", out object window, AddinTests.NewDocx("budget forecast"));
            Dialogs.Run(() => AddinTests.Control(module, "Similar Files").Click(window));
            Form results = Results();
            ((Button)results.Controls["cmdOptions"]).PerformClick();
            Form options = Application.OpenForms.OfType<SimilarFiles.ColView>().Last();
            var list = (CheckedListBox)options.Controls["lstColView"];
            Assert.Equal(10, list.Items.Count);
            Assert.Equal(new[] { "Outlook Entry ID" }, list.Items.Cast<string>().Where((c, i) => !list.GetItemChecked(i)).ToArray());

            var dg = (DataGridView)results.Controls["dg"];
            list.SetItemChecked(8, false);
            Assert.False(dg.Columns[8].Visible);
            list.SetItemChecked(8, true);
            Assert.True(dg.Columns[8].Visible);
            options.Close();
            results.Close();
        }

        [Fact]
        public void WithoutLicenceTheFormShowsTheStatusAndNoResults()
        {
            // A database without the demo and a licence code of zero leave the form with only its
            // status text.
            string conn = TestHost.UseNewDatabase();
            Common.LicenseCode = 0;
            AddCrawledFile(conn, "C:\\Finance", "Budget.docx", "budget forecast");
            var module = AddinTests.Start("word", out object window, AddinTests.NewDocx("budget forecast"));

            Dialogs.Run(() => AddinTests.Control(module, "Similar Files").Click(window));

            Form results = Results();
            Assert.Equal("License key not found.", results.Controls["lblStatus"].Text);
            Assert.False(results.Controls["dg"].Visible);
            results.Close();
        }

        /// <summary>
        /// Word is started on a document, while Outlook needs none; the two hosts use different
        /// captions for the same command.
        /// </summary>
        [Theory]
        [InlineData("word", "Search")]
        [InlineData("outlook", "Search..")]
        public void SearchOpensTheWindowsSearchForm(string app, string caption)
        {
            TestHost.UseNewDatabase();
            var module = AddinTests.Start(app, out object window, app == "word" ? new[] { AddinTests.NewDocx("Text") } : new string[0]);

            var shown = Dialogs.Run(() =>
            {
                AddinTests.Control(module, caption).Click(window);
                // Pumping messages while the Dialogs timer still runs lets the non-modal forms
                // open and any box be caught before Run returns.
                for (int i = 0; i < 20; i++) Application.DoEvents();
            });

            // No message box or modal dialog appeared.
            Assert.Empty(shown);
            Assert.Equal("Windows Search", Results().Text);
            Form search = Application.OpenForms.Cast<Form>().Last(f => f is SimilarFiles.AdvancedSearch);
            Assert.StartsWith("Advanced Search", search.Text);
            search.Close();
            Results().Close();
        }
    }
}
