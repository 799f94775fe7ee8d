/*
 * Exercises the Common database helpers against a fresh database that TestHost.UseNewDatabase
 * creates for each test. The areas covered are configuration reads and writes, record insert,
 * lookup, update and delete, the query and script runners, the error value each helper returns
 * when a table is missing, error logging, and document word vectors. Several helpers come in two
 * forms, one taking a connection string and one taking a VistaDBConnection by ref, and the tests
 * check that both forms agree. Common.ConfigVDB is a shared cache, so a test clears it before any
 * read that must come from the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Global;
using VistaDB.Provider;
using Xunit;

namespace FindAlike.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void ConfigValuesRoundTripInEachForm()
        {
            string conn = TestHost.UseNewDatabase();
            // A newly created database is expected to carry DBVersion 3.6 in its Configuration
            // table already.
            Assert.Equal("3.6", Common.GetConfig(conn, "DBVersion", true));

            Common.SetConfig(conn, "txtFacetFolder", "C:\\Facets", false);
            // Clearing the cache makes the next GetConfig read the value back from the database,
            // so the assertion checks the stored row and not a cached copy.
            Common.ConfigVDB.Clear();
            Assert.Equal("C:\\Facets", Common.GetConfig(conn, "txtFacetFolder", true));

            var vdb = new VistaDBConnection(conn);
            Common.SetConfig(ref vdb, "txtFacetFolder", "D:\\Other", false);
            Common.ConfigVDB.Clear();
            Assert.Equal("D:\\Other", Common.GetConfig(ref vdb, "txtFacetFolder"));
            // The first lookup fills the cache, so an unknown name answers "" from it.
            Assert.Equal("", Common.GetConfig(ref vdb, "NoSuchSetting"));
            // Two SetConfig calls on the same name must leave a single row, so the second write
            // updates the row instead of inserting another.
            Assert.Equal(1, Common.RecordsInTable(conn, "Configuration", " where [Name] = 'txtFacetFolder'"));
        }

        [Fact]
        public void RecordsAreInsertedFoundUpdatedAndDeleted()
        {
            string conn = TestHost.UseNewDatabase();
            var vdb = new VistaDBConnection(conn);
            Assert.True(Common.RecordInsert(conn, "Folders", "FolderName", "C:\\Docs"));
            Assert.True(Common.RecordExists(conn, "Folders", "FolderName", "C:\\Docs"));
            // The new row's ID is taken as the table's highest FolderID, which holds because a new
            // database starts with no folders, as the missing-table test shows by expecting 0
            // here.
            int id = Common.MaxIDFromTable(conn, "Folders", "FolderID");
            Assert.Equal(id, Common.LookupInteger(conn, "Folders", "FolderName", "C:\\Docs", "FolderID"));

            Assert.True(Common.RecordUpdate(conn, "Folders", "FolderID", id, "FolderName", "C:\\Papers"));
            Assert.Equal("C:\\Papers", Common.LookupString(conn, "Folders", "FolderID", id.ToString(), "FolderName"));

            string err = "";
            vdb.Open();
            // RunQuery returns false when the statement succeeds; the missing-table test shows
            // true on failure, so the result works as an error flag.
            Assert.False(Common.RunQuery(ref vdb, "Insert Into Folders (FolderName) Values ('E:\\Mail')", ref err));
            // TOP 1 with FolderID descending picks the row just inserted.
            DataTable rows = Common.GetFromDB(ref vdb, "Select TOP 1 FolderName from dbo.Folders Order By FolderID Desc", ref err);
            Assert.Equal("E:\\Mail", rows.Rows[0][0]);
            // Two rows at this point: the renamed C:\Papers and E:\Mail.
            Assert.Equal(2, Common.RecordsInTable(conn, "Folders"));

            Assert.False(Common.ExecuteScript(vdb, "Insert Into Folders (FolderName) Values ('A'); Insert Into Folders (FolderName) Values ('B');"));
            Assert.True(Common.FieldExists(vdb, "Folders", "FolderName"));
            Assert.True(Common.RecordDelete(conn, "Folders", "FolderName", "A"));
            // Two rows plus A and B from the script make 4, and deleting A leaves 3.
            Assert.Equal(3, Common.RecordsInTable(conn, "Folders"));

            // A date is stored, found and deleted as a date whatever the culture writes it as.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The culture is switched only for the block and restored in finally, so later tests
            // keep the thread's own culture; day 20 cannot be a month, and the second date's day
            // and month could be swapped silently.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            DateTime first = new DateTime(2026, 1, 20, 10, 0, 0), second = new DateTime(2026, 2, 3, 9, 0, 0);
            try
            {
                Assert.True(Common.RecordInsert(ref vdb, "UserLog", "ActionDate", first));
                Assert.True(Common.RecordInsert3(conn, "UserLog", "ActionDate", second));
                // RecordInsert by ref and RecordInsert3 by connection string must store the same
                // kind of value: the column reads back as both DateTime values in insertion order.
                Assert.Equal(new object[] { first, second }, TestHost.Column(conn, "Select ActionDate from UserLog Order By ID").ToArray());
                Assert.True(Common.RecordExists(conn, "UserLog", "ActionDate", first));
                Assert.True(Common.RecordExists(ref vdb, "UserLog", "ActionDate", second));
                Assert.True(Common.RecordDelete(ref vdb, "UserLog", "ActionDate", first));
                Assert.True(Common.RecordDelete(conn, "UserLog", "ActionDate", second));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            // Each delete must have matched its row by date, which leaves UserLog empty.
            Assert.Equal(0, Common.RecordsInTable(conn, "UserLog"));
        }

        [Fact]
        public void MissingTableGivesEachMethodsErrorValue()
        {
            string conn = TestHost.UseNewDatabase();
            var vdb = new VistaDBConnection(conn);
            string err = "";
            // GetFromDB answers null and puts the database's message, which names the table, into
            // err.
            Assert.Null(Common.GetFromDB(ref vdb, "Select * from NoSuchTable", ref err));
            Assert.Contains("NoSuchTable", err);
            // True means failure, the reverse of the false returned for a successful insert.
            Assert.True(Common.RunQuery(ref vdb, "Delete from NoSuchTable", ref err));
            // Dialogs.Run returns the messages shown during the wrapped calls; this test checks
            // only the return values.
            var shown = Dialogs.Run(() =>
            {
                // -1 marks failure for the count and max helpers, kept apart from the 0 that an
                // empty Folders table gives below.
                Assert.Equal(-1, Common.RecordsInTable(conn, "NoSuchTable", "", "", false));
                Assert.Equal(-1, Common.MaxIDFromTable(conn, "NoSuchTable", "ID"));
                Assert.True(Common.ExecuteScript(vdb, "Insert Into NoSuchTable (A) Values (1)"));
            });
            Assert.Equal(0, Common.MaxIDFromTable(conn, "Folders", "FolderID"));

            // A database without Configuration gives no setting.
            string empty = TestHost.NewPath(".vdb5");
            // A zero-byte file has no Configuration table, so GetConfig gives an empty string
            // instead of throwing.
            File.WriteAllBytes(empty, new byte[0]);
            var noConfig = new VistaDBConnection("Data Source='" + empty + "'");
            // The cache is cleared so that the lookup goes to the empty file and not to settings
            // cached by earlier tests.
            Common.ConfigVDB.Clear();
            Assert.Equal("", Common.GetConfig(ref noConfig, "DBVersion"));
        }

        [Fact]
        public void LogErrorWritesItsRowToErrors()
        {
            string conn = TestHost.UseNewDatabase();
            // With no DeployDebug value, LogError writes its row and shows nothing.
            var shown = Dialogs.Run(() => Common.LogError("Disk full", new IOException("No space"), "Saving index", "Error", false));
            Assert.Empty(shown);
            string err = "";
            var vdb = new VistaDBConnection(conn);
            DataTable rows = Common.GetFromDB(ref vdb, "Select ErrorText, ErrorEvent, ExceptionMessage, ErrorType from Errors", ref err);
            Assert.Single(rows.Rows);
            // The columns take, in order, the first argument, the third argument, the exception's
            // Message and the fourth argument.
            Assert.Equal(new object[] { "Disk full", "Saving index", "No space", "Error" }, rows.Rows[0].ItemArray);

            // DeployDebug shows the details of an exception never thrown too.
            Common.AppNameKey.SetValue("DeployDebug", "True");
            // The finally removes the registry value, so other tests run without DeployDebug.
            try { shown = Dialogs.Run(() => Common.LogError("Disk full", new IOException("No space"), "Saving index", "Error", false)); }
            finally { Common.AppNameKey.DeleteValue("DeployDebug"); }
            // Exactly one message is shown, and it ends with the exception's message.
            Assert.EndsWith("No space", Assert.Single(shown));
        }

        [Fact]
        public void DocVectorCountsWordsWithoutStopwords()
        {
            string conn = TestHost.UseNewDatabase();
            // CreateDataset is expected to return false here, the same success value that RunQuery
            // and ExecuteScript give.
            Assert.False(Common.CreateDataset(conn, conn));
            // MaxWords is shared static state; 100 is well above the number of words in the
            // sample, so no cap applies.
            Common.MaxWords = 100;
            string proc = "";
            int count = 0;
            var vector = Common.GetDocVector("The budget and the budget forecast for 2024 with costs", ref proc, ref count);
            // The, and, for, with and the number 2024 are dropped, keys are lower-case and keep
            // first-seen order, and budget occurs twice, so its count is 2.
            Assert.Equal(new[] { "budget", "forecast", "costs" }, vector.Keys.ToArray());
            Assert.Equal(2, vector["budget"]);
        }
    }
}
