/*
 * Lets a user build and run search queries. Checked tags in the list are turned into query text in
 * the combo box, and a search passes that text and the saved query history to Common.DoSearch2;
 * any non-empty result goes to the parent Cluster's ShowSearchResults. The store to search is kept
 * in the registry value SearchStores: the constructor reads it to set the radio buttons, and the
 * radio handlers write it back and update both this form's label and the parent's. MyParent must
 * be assigned before any search or store change made after loading.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using Global;
using System.Data;

namespace SimilarFiles
{
    public partial class AdvancedSearch : Form
    {
        /// <summary>
        /// Static, so the keys are opened once and shared by every instance. Software is opened
        /// writable so CreateSubKey can create or open FindAlike under it.
        /// </summary>
        public static RegistryKey SoftwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
        public static RegistryKey AppNameKey = SoftwareKey.CreateSubKey("FindAlike");
        /// <summary>
        /// Query history, filled by Common.LoadFiles and passed to every later Common call that
        /// takes it.
        /// </summary>
        List<QueryItem> FileInfos = new List<QueryItem>();
        string ApplicationName;
        public int NumFiles;
        /// <summary>
        /// Stays true for the whole constructor. Checking a radio button there raises
        /// CheckedChanged, and without this guard the handler would write the registry back and
        /// call MyParent, which is still null.
        /// </summary>
        bool bLoading = true;
        /// <summary>
        /// Created on the first search and then reused by every form instance.
        /// </summary>
        static SearchAPILib.CSearchManager cManager;
        static SearchAPILib.ISearchQueryHelper cHelper;

        // PROPERTIES
        public Cluster MyParent
        {
            get { return myParent; }
            set { myParent = value; }
        }

        private Cluster myParent;

        public AdvancedSearch()
        {
            InitializeComponent();

            webAQS.DocumentText = Properties.Resources.Advanced_Query_Syntax1;
            webHints.DocumentText = Properties.Resources.Search_Hints;

            ApplicationName = "LordaVel\\SearchQueries\\Advanced";
            // The limit read from the config value AQMax is passed unchanged to LoadFiles,
            // ShowFiles and DoSearch2.
            NumFiles = System.Convert.ToInt32(Common.GetConfig(Common.LocalConnectionVDB.ConnectionString, "AQMax", false));
            Common.FillKeywords(lvTags);
            // Get store to search.
            if (AppNameKey.GetValue("SearchStores") == null)
                AppNameKey.SetValue("SearchStores", "All");

            var SearchStores = AppNameKey.GetValue("SearchStores").ToString();
            switch (SearchStores)
            {
                case "Files":
                    radioButtonSearchFiles.Checked = true;
                    lblStoresToSearch.Text = "Search Files Only";
                    break;

                case "All":
                    radioButtonSearchAll.Checked = true;
                    lblStoresToSearch.Text = "";
                    break;

                case "Emails":
                    radioButtonSearchEmails.Checked = true;
                    lblStoresToSearch.Text = "Search Emails Only";
                    break;

                // An unknown value keeps the designer state: All checked and an empty label.
                default:
                    break;
            }
            // History must be loaded before ShowFiles puts it into the combo box.
            Common.LoadFiles(ApplicationName, cboAQS, FileInfos, NumFiles);
            Common.ShowFiles(cboAQS, FileInfos, ApplicationName, NumFiles);
            bLoading = false;
        }

        private void FromChecked()
        {
            // The And/Or choice only matters once two or more tags are checked.
            if (lvTags.CheckedItems.Count > 1)
                gpTagCombine.Enabled = true;
            else
                gpTagCombine.Enabled = false;

            // Adjust buttons
            if (lvTags.CheckedItems.Count > 0)
            {
                cmdCreateQuery.Enabled = true;
                cmdTagSearch.Enabled = true;
                cmdClearSelection.Enabled = true;
                cmdTaggedDocs.Enabled = true;
            }
            else
            {
                cmdCreateQuery.Enabled = false;
                cmdTagSearch.Enabled = false;
                cmdClearSelection.Enabled = false;
                cmdTaggedDocs.Enabled = false;
            }
        }


        private void AdvancedSearch_Resize(object sender, EventArgs e)
        {
            // Uses the outer form size. For example, a 1200 x 700 form gives a 1156 x 628 tab
            // control. The size is saved under the LordaVel key, not under AppNameKey.
            int height = Size.Height;
            int width = Size.Width;
            tabAdvanced.Width = width - 44;
            tabAdvanced.Height = height - 72;
            RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey appNameKey = softwareKey.CreateSubKey("LordaVel");
            appNameKey.SetValue("AdvancedFormWidth", width.ToString());
            appNameKey.SetValue("AdvancedFormHeight", height.ToString());
        }

        private void tabAdvanced_Resize(object sender, EventArgs e)
        {
        }

        private void lvTags_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void cmdClearSelection_Click(object sender, EventArgs e)
        {
            // Each uncheck raises ItemChecked, which calls FromChecked, so every tag button and
            // the conjunction group end up disabled.
            foreach (ListViewItem eachItem in this.lvTags.CheckedItems)
            {
                eachItem.Checked = false;
            }
            lvTags.SelectedItems.Clear();
            cmdCreateQuery.Enabled = false;
            gpTagCombine.Enabled = false;
        }

        private void lvTags_ItemCheck(object sender, ItemCheckEventArgs e)
        {
        }

        private void cmdCreateQuery_Click(object sender, EventArgs e)
        {
            // Common.SetQuery builds the text from the checked tags and uses radioAnd to choose
            // the conjunction.
            cboAQS.Text = Common.SetQuery(lvTags, radioAnd);
        }

        private void cmdAQSSearch_Click(object sender, EventArgs e)
        {
            if (cManager == null) cManager = new SearchAPILib.CSearchManager();
            string sFrom = Common.DoSearch2(cboAQS, FileInfos, ApplicationName, NumFiles, cManager);
            // An empty string from DoSearch2 means nothing is passed to the parent.
            if (sFrom != "") MyParent.ShowSearchResults(sFrom);
        }

        private void cmdTagSearch_Click(object sender, EventArgs e)
        {
            // The order matters: the query is written into the combo box first, then searched.
            cmdCreateQuery_Click(sender, e);
            cmdAQSSearch_Click(sender, e);
        }

        private void cboAQS_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the combo box acts the same as the Search button.
            if (e.KeyCode == Keys.Enter) cmdAQSSearch_Click(sender, e);
        }

        private void AdvancedSearch_Load(object sender, EventArgs e)
        {
            if (Common.Mode == Common.OpMode.MODE_DATABASE)
                Text = "Advanced Search";
            else
                Text = "Advanced Search - opened file " + Common.FileOpened;
        }

        private void cmdTaggedDocs_Click(object sender, EventArgs e)
        {
            TaggedObjects TagCounts = new TaggedObjects();
            // The conjunction string is handed to TaggedObjects as it is.
            string ands_ors = " OR  ";
            if (radioAnd.Checked)
                ands_ors = " AND ";
            TagCounts.SetConjunction(ands_ors);
            var keyWords = new List<string>();
            foreach (ListViewItem li in lvTags.CheckedItems)
            {
                // The first column holds the tag name; the count column is not sent.
                keyWords.Add(li.SubItems[0].Text);
            }
            TagCounts.SetKeywords(keyWords);
            TagCounts.LoadTags();
            TagCounts.Show();
        }

        private void lvTags_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            FromChecked();
        }

        private void radioButtonSearchAll_CheckedChanged(object sender, EventArgs e)
        {
            // Skipped while the constructor restores the saved choice, as with the other two store
            // handlers.
            if (bLoading)
                return;
            AdvancedSearch.AppNameKey.SetValue("SearchStores", "All");
            MyParent.SetlblStoresToSearch("");
            lblStoresToSearch.Text = "";
        }

        private void radioButtonSearchFiles_CheckedChanged(object sender, EventArgs e)
        {
            if (bLoading)
                return;
            AdvancedSearch.AppNameKey.SetValue("SearchStores", "Files");
            MyParent.SetlblStoresToSearch("Search Files Only");
            lblStoresToSearch.Text = "Search Files Only";
        }

        private void radioButtonSearchEmails_CheckedChanged(object sender, EventArgs e)
        {
            if (bLoading)
                return;
            AdvancedSearch.AppNameKey.SetValue("SearchStores", "Emails");
            MyParent.SetlblStoresToSearch("Search Emails Only");
            lblStoresToSearch.Text = "Search Emails Only";
        }
    }
}
