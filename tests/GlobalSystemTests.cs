/*
 * Exercises Common's schema upgrade, SQL Server access, URL checks and Windows-only queries on a
 * machine without Windows services. A fresh VistaDB database backs the upgrade and WMI tests.
 * RefusedServer points at a loopback port with no listener, so every SQL Server call meets a
 * refused connection. Each test records the path a method takes in that situation: a returned
 * error value, a captured dialog, or an exception that reaches the test. A local HttpListener
 * answers the URL checks.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Global;
using VistaDB.Provider;
using Xunit;

namespace FindAlike.Tests
{
    /// <summary>Schema upgrade and SQL Server branches, Windows and web facts (groups 14 and 15).</summary>
    public class GlobalSystemTests
    {
        /// <summary>
        /// Each test instance gets a new database.
        /// </summary>
        readonly string conn = TestHost.UseNewDatabase();

        /// <summary>A SQL Server that refuses: nothing listens on this loopback port.</summary>
        const string RefusedServer = "Server=127.0.0.1,9;Database=FindAlike;User Id=fa;Password=x;Connect Timeout=2";

        [Fact]
        public void SchemaUpgradeRunsOnlyFromAnOlderVersion()
        {
            string file = Common.GetDbFromConnection(conn);
            // With equal from and to versions no step runs, so no error row is written.
            Common.TransformDB(file, "3.6", "3.6");
            Assert.Equal(0, Common.RecordsInTable(conn, "Errors"));

            // VistaDB's T-SQL (Identity columns) is not SQLite's: the 3.5 to 3.6 step reports its error and leaves the version.
            Common.SetConfig(conn, "DBVersion", "3.5", true);
            var shown = Dialogs.Run(() => Common.TransformDB(file, "3.5", "3.6"));
            Assert.StartsWith("ChangeDB35to36", Assert.Single(shown));
            // Clears ConfigVDB before reading, so the version shown comes from the database.
            Common.ConfigVDB.Clear();
            Assert.Equal("3.5", Common.GetConfig(conn, "DBVersion"));

            // A SQL Server database names no file to wait for: its step runs and reports the refusal.
            shown = Dialogs.Run(() =>
            {
                // The upgrade runs on a worker task while this thread pumps Windows messages, so
                // the dialogs it raises can be shown and captured. 600 rounds of 100 ms allow up
                // to a minute.
                var upgrade = System.Threading.Tasks.Task.Run(() => Common.TransformDB(RefusedServer, "3.5", "3.6"));
                for (int i = 0; i < 600 && !upgrade.IsCompleted; i++) { Application.DoEvents(); Thread.Sleep(100); }
                Assert.True(upgrade.IsCompleted);
            });
            Assert.StartsWith("ChangeDB35to36", Assert.Single(shown));
        }

        [Fact]
        public void ARefusedSqlServerGivesEachMethodsErrorValue()
        {
            // A local function, so that each call below gets a new connection object, because
            // every method takes the connection by ref.
            SqlConnection c() => new SqlConnection(RefusedServer);
            string err = "";
            Dialogs.Run(() =>
            {
                var x = c();
                Assert.False(Common.RecordUpdate(ref x, "Folders", "FolderID", 1, "FolderName", "b"));
                x = c();
                Assert.Null(Common.LookupString(ref x, "Folders", "FolderID", "1", "FolderName"));
                x = c();
                // Each method has its own failure value: false, null, -999, -1, true with err set,
                // and the empty string.
                Assert.Equal(-999, Common.LookupInteger(ref x, "Folders", "FolderName", "a", "FolderID"));
                x = c();
                Assert.Equal(-1, Common.RecordsInTable(ref x, "Folders"));
                x = c();
                // RunQuery still returns true on a refusal; the refusal shows only in err, which
                // is checked after the dialogs.
                Assert.True(Common.RunQuery(ref x, "Delete from Folders", ref err));
                x = c();
                Assert.Equal("", Common.GetConfig(ref x, "DBVersion"));
                Assert.Null(Common.GetFromDB(RefusedServer, "Select 1", ref err));
                x = c();
                Assert.False(Common.TestSQLConnection(ref x));
                Assert.False(Common.QuickSQLConnectionTest(c(), 2000));
                Assert.False(Common.TestConnection(RefusedServer));
                var lbl = new Label();
                Common.SetEDRMS(RefusedServer, "vwDocuments", TestHost.Dir, ref lbl);
                // SetEDRMS reports its result through the static EDRMSDAConnectionOK flag rather
                // than a return value.
                Assert.False(Common.EDRMSDAConnectionOK);
            });
            Assert.NotEqual("", err);
            // These open the caller's connection before their own error handling, so the refusal reaches the caller.
            var y = c();
            // y is reused for the second call; after the first throw it is still the refused
            // connection.
            Assert.Throws<SqlException>(() => Common.RecordInsert(ref y, "Folders", "FolderName", "a"));
            Assert.Throws<SqlException>(() => Common.MaxIDFromTable(ref y, "Folders", "FolderID"));
        }

        [Fact]
        public void RemoteUrlsAreCheckedWithAHeadRequest()
        {
            var listener = new HttpListener();
            // Next's upper bound is exclusive, so the port falls between 20000 and 39999.
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var server = new Thread(() =>
            {
                // Exactly three requests are served, one for each RemoteURLExists call below; the
                // thread then ends, which Join checks.
                for (int i = 0; i < 3; i++)
                {
                    var ctx = listener.GetContext();
                    // Only a HEAD request for /manual.pdf gets 200. The query string is cut off
                    // first, so "?page=2" still matches.
                    ctx.Response.StatusCode = ctx.Request.HttpMethod == "HEAD" && ctx.Request.RawUrl.Split('?')[0] == "/manual.pdf" ? 200 : 404;
                    ctx.Response.Close();
                }
            });
            server.Start();
            try
            {
                Assert.True(Common.RemoteURLExists("http://127.0.0.1:" + port + "/manual.pdf"));
                Assert.False(Common.RemoteURLExists("http://127.0.0.1:" + port + "/missing.pdf"));
                Assert.True(Common.RemoteURLExists("http://127.0.0.1:" + port + "/manual.pdf?page=2"));
                Assert.True(server.Join(5000));
            }
            finally { listener.Close(); }
            // Once the listener is closed the request cannot connect, and the check answers false
            // rather than throwing.
            Assert.False(Common.RemoteURLExists("http://127.0.0.1:" + port + "/manual.pdf"));
        }

        [Fact]
        public void WindowsFactsFollowTheirOwnPathsWithoutWindows()
        {
            // The registry here has none of Windows' machine keys.
            Assert.Throws<NullReferenceException>(() => Common.WindowsProductName());
            Assert.False(Common.IsServerOS());
            // AllDrives shows each drive in a dialog; here the first one names the root "/".
            Assert.StartsWith("Drive \t/", Dialogs.Run(() => Common.AllDrives()).First());
            Assert.False(Common.checkInstalled("Microsoft Office"));
            Assert.Null(Common.GetFilterList());
            Assert.Equal(new[] { "Help file " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SetTags\\SetTags User Manual.chm not found" },
                Dialogs.Run(() => Common.ShowHelpTopic(new Form(), "")).ToArray());
            // mpr.dll and shlwapi.dll, which map drives and file associations, are Windows' own.
            Assert.Equal("/tmp/a.docx", Common.GetUNCPath("/tmp/a.docx"));
            Assert.Throws<DllNotFoundException>(() => Common.GetUNCPath("Z:\\a.docx"));
            // GetUNC2 returns the empty string for a drive it cannot resolve, rather than
            // throwing.
            Assert.Equal("", Common.GetUNC2("Z:"));
            uint size = 260;
            Assert.Throws<DllNotFoundException>(() => Common.AssocQueryString(Common.AssocF.None, Common.AssocStr.Executable, ".docx", null, new StringBuilder(260), ref size));
        }

        [Fact]
        public void SharesAndTheMacAddressNeedWmi()
        {
            // Mono has no WMI: each call ends on its own error path.
            var vdb = new VistaDBConnection(conn);
            // Null beforehand and assigned inside the lambda, so Empty shows that ListShares still
            // returns a list on its error path.
            System.Collections.Generic.List<Common.ShareDetails> shares = null;
            Assert.StartsWith("ListShares", Dialogs.Run(() => shares = Common.ListShares(ref vdb)).Single());
            Assert.Empty(shares);
            System.Data.DataTable rules = null;
            Assert.Single(Dialogs.Run(() => rules = Common.GetSharedFolderAccessRule()));
            // The table keeps its seven columns even when no rows are read.
            Assert.Equal(new[] { "ShareName", "Caption", "Path", "Domain", "User", "AccessMask", "AceType" }, rules.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToArray());
            Assert.Empty(rules.Rows);
            // This call lets the exception reach the caller instead of showing a dialog.
            Assert.Throws<NotImplementedException>(() => Common.GetMACAddress());
            Assert.StartsWith("Error in IsPDFIfilterInstalled", Dialogs.Run(() => Assert.False(Common.IsPDFIfilterInstalled())).Single());
        }
    }
}
