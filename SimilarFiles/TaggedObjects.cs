/*
 * Lists UserLog entries by other users whose tag string matches given keywords, and lets the user
 * copy checked entries to the clipboard as tab-separated text. SetKeywords, and for more than one
 * keyword SetConjunction, must be called before LoadTags. Both values are static, so every
 * instance of the form shares them. LoadTags fills the list view, the ItemChecked handler enables
 * the copy button, and clicking it runs CopyFromTags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using VistaDB;
using VistaDB.Provider;

namespace SimilarFiles
{
    public partial class TaggedObjects : Form
    {
        /// <summary>
        /// Joins keyword clauses in the SQL filter. Only a value that IsLogicalConjunction accepts
        /// gets past LoadTags.
        /// </summary>
        private static string Conjunction = "";
        private static List<string> aKeywords;
        public TaggedObjects()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Throws if SetKeywords was never called, because aKeywords is then null.
        /// </summary>
        public void LoadTags()
        {
            string sQuery = "";
            // A single keyword uses a plain LIKE and ignores Conjunction. Single quotes are
            // doubled so the keyword stays inside the SQL string literal.
            if (aKeywords.Count == 1)
            {
                sQuery = "TagString Like '%" + aKeywords[0].Replace("'", "''") + "%'";
                txtTags.Text = aKeywords[0];
            }
            else
            {
                if (!IsLogicalConjunction(Conjunction))
                {
                    Global.Common.LogError("LoadTags", new ArgumentException("Unsupported conjunction", "Conjunction"));
                    return;
                }
                string sKeywords = "";
                // Example: keywords Accounting and AFL joined with " and " give "(TagString Like
                // '%Accounting%' and TagString Like '%AFL%')".
                sQuery = "(TagString Like '%";
                for (int i = 0; i < aKeywords.Count; i++)
                {
                    sQuery = sQuery + aKeywords[i].Replace("'", "''") + "%'" +Conjunction+ "TagString Like '%";
                    sKeywords = sKeywords + aKeywords[i] + ",";
                }
                // Removes the last conjunction plus "TagString Like '%" (17 characters), so 22
                // requires a 5-character conjunction such as " and ".
                sQuery = sQuery.Substring(0, sQuery.Length - 22) + ")";
                // Drops the trailing comma, so the text box shows, for example, "Accounting,AFL".
                sKeywords=sKeywords.Substring(0, sKeywords.Length - 1);
                txtTags.Text = sKeywords;
            }
            string sError = "";
            
            // Excludes rows logged by the current Windows user, with newest entries first.
            DataTable datatable = Global.Common.GetFromDB(Global.Common.sEnvNetwork +Global.Common.dbLogin, "SELECT UserName, ActionDate,TagString,TagPath FROM  UserLog  where Username <> '" + Environment.UserName.Replace("'", "''") +
            "' and  " + sQuery +  "Order By ActionDate Desc", ref sError);

            // On a query error the list is left as it was, and the error is logged rather than
            // shown.
            if (sError != "")
            {
                Exception ex= new Exception(sError);
                Global.Common.LogError("LoadTags", ex);
                return;
            }
            
            // Each result column goes into the list view's columns in order: UserName under User,
            // ActionDate under Date, TagString under Tags, TagPath under Path.
            lvTags.Items.Clear();
            if (datatable.Rows.Count ==0)
            {
                MessageBox.Show(" No files created by other users with selected tags");
            }
            else
            {
                foreach (DataRow rw in datatable.Rows)
                {
                    //Build ListView
                    ListViewItem Item = lvTags.Items.Add(rw[0].ToString());
                    Item.SubItems.Add(rw[1].ToString());
                    Item.SubItems.Add(rw[2].ToString());
                    Item.SubItems.Add(rw[3].ToString());
                 }
            }
        }

        public void SetKeywords(List<string> Keywords)
        {
            aKeywords = Keywords;
        }
        public void SetConjunction(string sConjunction)
        {
            Conjunction = sConjunction;
        }
        private static bool IsLogicalConjunction(string sConjunction)
        {
            // Accepts "and" or "or" in any case, with optional whitespace around it. Anything
            // else, including null, is rejected.
            return sConjunction != null && Regex.IsMatch(sConjunction, @"\A\s*(and|or)\s*\z", RegexOptions.IgnoreCase);
        }
        private void TaggedObjects_Resize(object sender, EventArgs e)
        {
            //If size set in Designer, lvTags not resizing properly, so keep adjusting lv using dynamic width
            lvTags.Height = (Height - (lvTags.Top + lvTags.Left));
            this.lvTags.Width = (Width- 2 * lvTags.Left);
            cmdCopySel.Left = lvTags.Left + lvTags.Width - cmdCopySel.Width;
        }

        private void lvTags_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            int iChecked = 0;
            // Recounts every item on each check change, so the button is enabled while at least
            // one row is checked.
            foreach (ListViewItem itm in lvTags.Items)
            {
                if (itm != null)
                {
                    if (itm.Checked)
                    {
                        iChecked = iChecked + 1;
                    }
                }
            }

            if (iChecked == 0)
            {
                cmdCopySel.Enabled = false;
            }
            else
            {
                cmdCopySel.Enabled = true;
            }
        }
        /// <summary>
        /// Clipboard layout: the FileOpened value on the first line, then a header line of column
        /// titles, then one line per checked row. Every cell is followed by a tab, even the last
        /// one. Columns with zero width are left out of both headers and rows, so the cells stay
        /// aligned under their titles.
        /// </summary>
        private void CopyFromTags()
        {
            Clipboard.Clear();
            StringBuilder sb = new StringBuilder();
            //Add the file trying to tag to the string
            sb.Append(Global.Common.FileOpened);
            sb.Append("\n");

            for (int i = 0; i < lvTags.Columns.Count; i++)
            {
                if (lvTags.Columns[i].Width > 0)
                {
                    sb.Append(lvTags.Columns[i].Text);
                    sb.Append("\t");
                }
            }
            sb.Append("\n");

            // Copies the checked rows.
            for (int i = 0; i < lvTags.Items.Count; i++)
            {
                // Unchecked rows are skipped. Rows keep their list view order.
                if (!lvTags.Items[i].Checked) continue;
                for (int colIDX = 0; colIDX < lvTags.Columns.Count; colIDX++)
                {
                    if (lvTags.Columns[colIDX].Width > 0)
                    {
                        string sText = lvTags.Items[i].SubItems[colIDX].Text;
                        sText = Regex.Replace(sText, @"\t|\n|\r", "");//must strip out so no double lines in output
                        sb.Append(sText);
                        sb.Append("\t");
                    }
                }
                sb.Append("\n");
            }

            //Now copy sb data to Clipboard:
            Clipboard.SetText(sb.ToString());
            MessageBox.Show("File tag data copied to clipboard");
        }

        private void cmdCopySel_Click(object sender, EventArgs e)
        {
            CopyFromTags();
        }
    }
}
