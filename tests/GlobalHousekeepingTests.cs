/*
 * Checks the database housekeeping helpers on a fresh database for each test: size reporting,
 * database type detection, filling a drop-down list, licence-based network roles, and the user
 * action log with its caption counts and dates.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Global;
using Xunit;

namespace FindAlike.Tests
{
    /// <summary>Database housekeeping (group 10).</summary>
    public class GlobalHousekeepingTests
    {
        readonly string conn = TestHost.UseNewDatabase();

        [Fact]
        public void DatabaseFactsAreReported()
        {
            string file = Common.GetDbFromConnection(conn);
            Assert.Equal("Local DB Size = " + Common.GetFileSizeMBytes(file) + " MBytes", Common.GetVistaDBSize());
            // The size is bytes divided by 1048576, formatted with one optional decimal, and a
            // missing file gives an empty string.
            Assert.Equal((new FileInfo(file).Length / 1048576.0).ToString("0.#"), Common.GetFileSizeMBytes(file));
            Assert.Equal("", Common.GetFileSizeMBytes(file + ".missing"));
            Common.bDADatabase = true;
            // SetDBType clears bDADatabase for this database.
            Common.SetDBType();
            Assert.False(Common.bDADatabase);

            var combo = new ComboBox { BindingContext = new BindingContext() };
            Common.FillDropDownList(conn, "Select ConceptNamesDisplay from ConceptNames Order By ConceptNamesDisplay", combo);
            // The new database is expected to hold three concept names, with Finance first in sort
            // order.
            Assert.Equal(3, combo.Items.Count);
            Assert.Equal("Finance", combo.GetItemText(combo.Items[0]));
            // Only the first two words of the message are compared.
            Assert.Equal(new[] { "FillDropDown Error" }, Dialogs.Run(() => Common.FillDropDownList(conn, "Select * from NoTable", combo))
                .Select(m => m.Split(' ')[0] + " " + m.Split(' ')[1]).ToArray());

            // One database for local and network, and no licence above the demo: neither master nor client.
            Common.LicenseCode = 0;
            Assert.False(Common.IsNetworkMaster());
            Assert.False(Common.IsNetworkClient());
        }

        [Fact]
        public void UserLogRowsAreWrittenAndCounted()
        {
            Common.WriteUserLog("C:\\a.jpg", "Sunset", "Add Caption", "ann");
            Common.WriteUserLog("C:\\b.jpg", "Beach", "Add Caption", "ann");
            Common.WriteUserLog("C:\\c.jpg", "Dog", "Add Caption", "bob");
            Assert.Equal(3, Common.RecordsInTable(conn, "UserLog", " where TagAction = 'Add Caption'"));
            // Two of the three captions belong to one user name, and an unknown name gives 0.
            Assert.Equal(2, Common.GetCaptionCount(conn, "ann"));
            Assert.Equal(0, Common.GetCaptionCount(conn, "cat"));
            DateTime captionEnd = DateTime.Parse(Common.GetCaptionDate(conn, "ann"));
            // The caption end date is sixty days after today, compared by date only.
            Assert.Equal(DateTime.Now.AddDays(60).Date, captionEnd.Date);

            // No action log in the facet folder: nobody counted.
            Common.SetConfig(conn, "txtFacetFolder", TestHost.Dir, true);
            Assert.Equal(0, Common.ConcurrentUsers());
        }
    }
}
