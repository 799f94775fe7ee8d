using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Global;

namespace SimilarFiles
{
    /// <summary>
    /// The results window. Similar Files lists the indexed files most like the document's text,
    /// Containers the folders that hold them, Windows Search the results of Advanced Search.
    /// </summary>
    public class Cluster : Form
    {
        public Label lblStatus;
        private Label lblStoresToSearch;
        private DataGridView dg;
        private Button cmdAdvancedSearch;
        private Button cmdOptions;
        private Button cmdArchive;
        /// <summary>
        /// This stays false until SetLicense(true); while it is false, SetText lists nothing.
        /// </summary>
        private bool bLicensed = false;

        // Column order of the results grid, the same in every mode.
        const int FileCol = 0, FolderCol = 1, ScoreCol = 2, OutlookEntryIDCol = 6, ExtCol = 7;

        public Cluster()
        {
            InitializeComponent();
        }

        public void SetCaption(string sCaption)
        {
            Text = sCaption;
        }

        public void SetStatusLabel(string sStatus)
        {
            lblStatus.Text = sStatus;
        }

        public void SetlblStoresToSearch(string sStores)
        {
            lblStoresToSearch.Text = sStores;
        }

        /// <summary>
        /// Without a licence the status from IsLicensed stays shown and no results are shown.
        /// </summary>
        public void SetLicense(bool bLicense)
        {
            bLicensed = bLicense;
            dg.Visible = bLicense;
        }

        public void ShowNoData()
        {
            dg.Rows.Clear();
        }

        /// <summary>
        /// Widths from HKCU\Software\FindAlike\&lt;Mode&gt;\Col{i}Width; a negative width hides the column.
        /// </summary>
        public void SetColWidths()
        {
            RegistryKey ModeKey = Common.AppNameKey.CreateSubKey(Common.Mode.ToString());
            for (int i = 0; i < dg.Columns.Count; i++)
            {
                // A missing value gives 160. A width of zero also hides the column, because only
                // widths above zero are shown and applied.
                int iWidth = Convert.ToInt32(ModeKey.GetValue("Col" + i.ToString() + "Width", "160"));
                dg.Columns[i].Visible = iWidth > 0;
                if (iWidth > 0) dg.Columns[i].Width = iWidth;
            }
        }

        /// <summary>
        /// Compares the document's word vector with each indexed file's and lists the files (or, in
        /// Containers mode, their folders) most similar first.
        /// </summary>
        public void SetText(string sText)
        {
            SetColWidths();
            dg.Rows.Clear();
            // The grid is cleared first, so an early return leaves it empty. In Windows Search
            // mode the grid is filled by ShowSearchResults instead.
            if (!bLicensed || Common.Mode == Common.OpMode.WindowsSearch || sText.Trim() == "") return;
            string sProc = "";
            int iCount = 0;
            Dictionary<string, int> docVector = Common.GetDocVector(sText, ref sProc, ref iCount);

            var results = new List<object[]>();
            // Distinct keeps files from being listed twice when both connection strings are the
            // same.
            foreach (string sConnection in new[] { Common.sEnv, Common.sEnvNetwork }.Distinct())
            {
                string sError = "";
                DataTable files = Common.GetFromDB(sConnection + Common.dbLogin, "Select Name, FolderName, Modified, Keywords, Tags, OutlookEntryID, Ext, Author, LastEditedBy, TextContent from vwFiles", ref sError);
                // A database that fails is logged and skipped, and the other one is still read.
                if (files == null)
                {
                    Common.LogError("Similar Files", new Exception(sError), sConnection, "Error", false);
                    continue;
                }
                foreach (DataRow row in files.Rows)
                {
                    double dScore = Similarity(docVector, Common.GetDocVector(Common.NullToEmpty(row["TextContent"]), ref sProc, ref iCount));
                    // Only files sharing at least one word with the document are kept. The values
                    // follow the grid's ten columns in order.
                    if (dScore > 0)
                        results.Add(new object[] { row["Name"], row["FolderName"], Math.Round(dScore, 3), row["Modified"], row["Keywords"], row["Tags"],
                            Common.NullToEmpty(row["OutlookEntryID"]), row["Ext"], row["Author"], row["LastEditedBy"] });
                }
            }

            // In Containers mode the scores are added per folder. Files scoring 0.4 and 0.25 in
            // C:\A give one row named A with score 0.65. Each row keeps ten values, so it fits the
            // same columns.
            if (Common.Mode == Common.OpMode.Containers)
                results = results.GroupBy(r => r[FolderCol])
                    .Select(g => new object[] { System.IO.Path.GetFileName(Convert.ToString(g.Key)), g.Key, Math.Round(g.Sum(r => (double)r[ScoreCol]), 3), "", "", "", "", "", "", "" })
                    .ToList();

            // Every Score value is a double from Math.Round, so this cast holds.
            foreach (object[] r in results.OrderByDescending(r => (double)r[ScoreCol]))
                dg.Rows.Add(r);
            // This must run after the rows are added, because ArchivedFiles reads the grid.
            cmdArchive.Enabled = ArchivedFiles().Count > 0;
            lblStatus.Text = lblStatus.Text + " - " + dg.Rows.Count + (Common.Mode == Common.OpMode.Containers ? " folders" : " files") + " found";
        }

        /// <summary>Cosine of the angle between two word-count vectors.</summary>
        static double Similarity(Dictionary<string, int> a, Dictionary<string, int> b)
        {
            // Only words found in both vectors add to the dot product. A zero dot product returns
            // before the division, which also covers an empty vector. For {x:1, y:1} and {x:1},
            // the result is 1 / (√2 × 1) ≈ 0.707.
            double dot = a.Where(kv => b.ContainsKey(kv.Key)).Sum(kv => (double)kv.Value * b[kv.Key]);
            if (dot == 0) return 0;
            return dot / (Math.Sqrt(a.Values.Sum(v => (double)v * v)) * Math.Sqrt(b.Values.Sum(v => (double)v * v)));
        }

        /// <summary>
        /// Runs the FROM clause that Advanced Search made through Windows Search and lists what it finds.
        /// </summary>
        public void ShowSearchResults(string sFrom)
        {
            dg.Rows.Clear();
            if (sFrom == "") return;
            try
            {
                // sFrom is appended after the column list, so it must begin with FROM. Values are
                // added in grid order, with the rank in the Score column and the file extension in
                // Ext.
                using (var conn = new OleDbConnection("Provider=Search.CollatorDSO;Extended Properties='Application=Windows';"))
                using (var cmd = new OleDbCommand("SELECT \"System.ItemNameDisplay\", \"System.ItemFolderPathDisplay\", \"System.DateModified\", \"System.Keywords\", \"System.ItemUrl\", \"System.Search.Rank\" " + sFrom, conn))
                {
                    conn.Open();
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                            dg.Rows.Add(reader[0], reader[1], reader[5], reader[2], reader[3], "", "", System.IO.Path.GetExtension(Convert.ToString(reader[0])), "", "");
                }
                lblStatus.Text = dg.Rows.Count + " items found";
            }
            catch (Exception ex)
            {
                // Rows read before the failure stay in the grid.
                Common.LogError("Windows Search query failed", ex, sFrom, "Error", false);
                lblStatus.Text = "Windows Search query failed: " + ex.Message;
            }
        }

        /// <summary>The listed files that came out of archives, under the unpack folder: name and path.</summary>
        List<Tuple<string, string>> ArchivedFiles()
        {
            var files = new List<Tuple<string, string>>();
            // With no unpack folder set, the list is empty and the archive button stays disabled.
            if (Common.NullToEmpty(Common.UnpackDataStore) == "") return files;
            foreach (DataGridViewRow row in dg.Rows)
            {
                string sFolder = Common.NullToEmpty(row.Cells[FolderCol].Value);
                // The prefix match ignores case.
                if (sFolder.StartsWith(Common.UnpackDataStore, StringComparison.OrdinalIgnoreCase))
                    // In Containers mode a row is the folder itself.
                    files.Add(Tuple.Create(Common.NullToEmpty(row.Cells[FileCol].Value), Common.Mode == Common.OpMode.Containers ? sFolder : sFolder + "\\" + row.Cells[FileCol].Value));
            }
            return files;
        }

        private void cmdArchive_Click(object sender, EventArgs e)
        {
            new FileArchive(ArchivedFiles()).Show();
        }

        private void cmdAdvancedSearch_Click(object sender, EventArgs e)
        {
            AdvancedSearch frmSearch = new AdvancedSearch();
            // This must be set before Show, because the search form's search and store buttons
            // call back into this window.
            frmSearch.MyParent = this;
            frmSearch.Show();
        }

        private void cmdOptions_Click(object sender, EventArgs e)
        {
            ColView frmOptions = new ColView();
            frmOptions.MyParent = this;
            frmOptions.Show();
        }

        private void Cluster_Shown(object sender, EventArgs e)
        {
            // SetText lists nothing in Windows Search mode, so the search form opens straight
            // away.
            if (Common.Mode == Common.OpMode.WindowsSearch)
                cmdAdvancedSearch_Click(sender, e);
        }

        private void dg_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the column header gives row index -1.
            if (e.RowIndex >= 0)
                Common.ShowFileFolder(dg, e, FileCol, FolderCol, OutlookEntryIDCol, ExtCol);
        }

        private void Cluster_FormClosing(object sender, FormClosingEventArgs e)
        {
            Common.AppNameKey.SetValue("FormWidth", Width.ToString());
            Common.AppNameKey.SetValue("FormHeight", Height.ToString());
        }

        private void InitializeComponent()
        {
            lblStatus = new Label();
            lblStoresToSearch = new Label();
            dg = new DataGridView();
            cmdAdvancedSearch = new Button();
            cmdOptions = new Button();
            cmdArchive = new Button();
            SuspendLayout();
            lblStatus.Location = new System.Drawing.Point(12, 9);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(680, 20);
            lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblStoresToSearch.Location = new System.Drawing.Point(12, 32);
            lblStoresToSearch.Name = "lblStoresToSearch";
            lblStoresToSearch.Size = new System.Drawing.Size(300, 20);
            cmdAdvancedSearch.Location = new System.Drawing.Point(330, 30);
            cmdAdvancedSearch.Name = "cmdAdvancedSearch";
            cmdAdvancedSearch.Size = new System.Drawing.Size(130, 24);
            cmdAdvancedSearch.Text = "Advanced Search..";
            cmdAdvancedSearch.Click += new EventHandler(cmdAdvancedSearch_Click);
            cmdOptions.Location = new System.Drawing.Point(470, 30);
            cmdOptions.Name = "cmdOptions";
            cmdOptions.Size = new System.Drawing.Size(100, 24);
            cmdOptions.Text = "Options..";
            cmdOptions.Click += new EventHandler(cmdOptions_Click);
            cmdArchive.Location = new System.Drawing.Point(580, 30);
            cmdArchive.Name = "cmdArchive";
            cmdArchive.Size = new System.Drawing.Size(120, 24);
            cmdArchive.Text = "Files in Archives";
            cmdArchive.Enabled = false;
            cmdArchive.Click += new EventHandler(cmdArchive_Click);
            dg.Name = "dg";
            dg.Location = new System.Drawing.Point(12, 60);
            dg.Size = new System.Drawing.Size(690, 230);
            dg.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dg.AllowUserToAddRows = false;
            dg.ReadOnly = true;
            dg.RowHeadersVisible = false;
            dg.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            foreach (string sColumn in new[] { "Name", "Folder", "Score", "Modified", "Keywords", "Tags", "Outlook Entry ID", "Ext", "Author", "Last Edited By" })
                dg.Columns.Add(sColumn.Replace(" ", ""), sColumn);
            dg.CellDoubleClick += new DataGridViewCellEventHandler(dg_CellDoubleClick);
            ClientSize = new System.Drawing.Size(714, 302);
            Controls.Add(lblStatus);
            Controls.Add(lblStoresToSearch);
            Controls.Add(cmdAdvancedSearch);
            Controls.Add(cmdOptions);
            Controls.Add(cmdArchive);
            Controls.Add(dg);
            Name = "Cluster";
            Text = "Similar Files";
            Shown += new EventHandler(Cluster_Shown);
            FormClosing += new FormClosingEventHandler(Cluster_FormClosing);
            ResumeLayout(false);
        }
    }
}
