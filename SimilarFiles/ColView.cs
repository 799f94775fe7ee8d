/*
 * Shows and saves the program's options. Settings live under the FindAlike key in the current
 * user's registry, and one setting (AQMax) lives in the local database config. The constructor
 * enables control groups according to Global.Common.Mode and fills the share list. ColView_Load
 * then reads the email choice, tag source, AQMax and column visibility into the controls. Each
 * event handler writes its change back as soon as it happens. MyParent must be set before the form
 * loads, because loading reads the parent's "dg" grid and column changes call back into the
 * parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Windows.Interop;
using VistaDB.Provider;

namespace SimilarFiles
{
    public class ColView : Form
    {
        /// <summary>
        /// Opened with write access so that CreateSubKey can open or create subkeys under it. These
        /// keys are static, so every ColView shares them.
        /// </summary>
        static Microsoft.Win32.RegistryKey SoftwareKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true );
        static Microsoft.Win32.RegistryKey AppNameKey = SoftwareKey.CreateSubKey("FindAlike");

        private System.Windows.Forms.GroupBox gpEmail;
        private System.Windows.Forms.RadioButton radioTo;
        private System.Windows.Forms.RadioButton radioSubject;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckedListBox checkedListBoxShareSearch;
        private System.Windows.Forms.GroupBox gpTag;
        private System.Windows.Forms.RadioButton radioTagDatabase;
        private System.Windows.Forms.RadioButton radioTagFile;
        private System.Windows.Forms.RadioButton radioTagNone;
        private System.Windows.Forms.ComboBox cboAQMax;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckedListBox checkedListBoxNetworkDB;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckedListBox lstColView;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The Cluster whose "dg" DataGridView lists the columns, and whose SetColWidths applies a
        /// changed column.
        /// </summary>
        Cluster myParent;
        public Cluster MyParent { get { return myParent; } set { myParent = value; } }
        /// <summary>
        /// Stays true until ColView_Load has filled lstColView, so lstColView_ItemCheck stores
        /// nothing while items are being added with their saved check state.
        /// </summary>
        bool Loading = true;
        public ColView()
        {
            InitializeComponent();

            // A mode outside these three cases leaves every control as InitializeComponent set it.
            switch (Global.Common.Mode)
            {
                case Global.Common.OpMode.Document:
                    gpEmail.Enabled = true;
                    checkedListBoxShareSearch.Enabled = false;
                    checkedListBoxNetworkDB.Enabled = true;
                    gpTag.Enabled = true;
                    break;
                case Global.Common.OpMode.Photo:
                    gpEmail.Enabled = false;
                    checkedListBoxShareSearch.Enabled = false;
                    checkedListBoxNetworkDB.Enabled = true;
                    gpTag.Enabled = false;
                    break;
                case Global.Common.OpMode.FileSystem:
                    gpEmail.Enabled = false;
                    checkedListBoxShareSearch.Enabled = true;
                    checkedListBoxNetworkDB.Enabled = false;
                    gpTag.Enabled = true;
                    if (Global.Common.sShareSearch != null)
                    {
                        SetSearchShares();
                    }
                    break;
            }
        }
        /// <summary>
        /// Splits the semicolon list and skips empty pieces, so "a;b;" adds "a" and "b". A share
        /// with no value under SearchFolders starts checked.
        /// </summary>
        private void SetSearchShares()
        {
            Microsoft.Win32.RegistryKey key = AppNameKey.CreateSubKey("SearchFolders");
            object value;

            String[] ShareFolders = Global.Common.sShareSearch.Split(';');
            foreach (string share in ShareFolders)
            {
                if (share != "")
                {
                    value = key.GetValue(share);
                    if (value == null)
                        checkedListBoxShareSearch.Items.Add(share, true);
                    else
                    {
                        // Values are stored as the strings "True" and "False" by
                        // checkedListBoxShareSearch_ItemCheck. Any text other than "True" leaves
                        // the share unchecked.
                        if (value.ToString() == "True")
                            checkedListBoxShareSearch.Items.Add(share, true);
                        else
                            checkedListBoxShareSearch.Items.Add(share, false);
                    }
                }
            }
        }
        void SetNetworkDB()
        {
          
        }
        private void ColView_Load(object sender, EventArgs e)
        {
            object Setting = AppNameKey.GetValue("EmailTo");
            // A missing value or "False" selects Subject; any other stored text selects To.
            if (Setting == null || Setting.ToString() == "False")
            {
                radioTo.Checked = false; radioSubject.Checked = true;
            }
            else
            {
                radioTo.Checked = true; radioSubject.Checked = false;
            }

            // Read from the database config, where cboAQMax_SelectedIndexChanged writes it.
            cboAQMax.Text = Global.Common.GetConfig(Global.Common.LocalConnectionVDB.ConnectionString, "AQMax", false);

            // Writes the "File" default back when the value is missing, so the GetValue in the
            // switch below finds a value. A stored value other than the three cases leaves no tag
            // radio checked.
            Setting = AppNameKey.GetValue("TagSource");
            if (Setting == null)
                AppNameKey.SetValue("TagSource", "File");

            // Checking a radio here raises its CheckedChanged handler, which writes the same value
            // back to TagSource.
            switch (AppNameKey.GetValue("TagSource").ToString())
            {
                case "File":
                    radioTagFile.Checked = true;
                    break;
                case "Database":
                    radioTagDatabase.Checked = true;
                    break;
                case "None":
                    radioTagNone.Checked = true;
                    break;
            }

            // The results grid's columns, checked where the mode's width is positive.
            Microsoft.Win32.RegistryKey ModeKey = AppNameKey.CreateSubKey(Global.Common.Mode.ToString());
            // Item i of lstColView stands for grid column i and value "Col{i}Width", so the list
            // must keep the grid's column order. A missing value defaults to "160", which counts
            // as visible.
            DataGridView dg = (DataGridView)MyParent.Controls["dg"];
            for (int i = 0; i < dg.Columns.Count; i++)
                lstColView.Items.Add(dg.Columns[i].HeaderText, Convert.ToInt32(ModeKey.GetValue("Col" + i.ToString() + "Width", "160")) > 0);

            Loading = false;
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so e.NewValue gives the state being set.
        /// The sign of the stored width holds visibility and its size keeps the width: unchecking
        /// 120 stores -120, and checking again restores 120.
        /// </summary>
        private void lstColView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (Loading)
                return;

            Microsoft.Win32.RegistryKey key = AppNameKey.CreateSubKey(Global.Common.Mode.ToString());
            // Reads the value without a default, unlike ColView_Load.
            int Temp = Convert.ToInt32(key.GetValue("Col" + e.Index.ToString() + "Width").ToString());

            if (e.NewValue == CheckState.Checked)
                key.SetValue("Col" + e.Index.ToString() + "Width", Math.Abs(Temp).ToString());
            else
                key.SetValue("Col" + e.Index.ToString() + "Width", (-Math.Abs(Temp)).ToString());

            // Called after the registry write so that the grid picks up the new sign.
            MyParent.SetColWidths();
        }

        private void radioSubject_CheckedChanged(object sender, EventArgs e)
        {
            
        }

        private void radioTo_CheckedChanged(object sender, EventArgs e)
        {
        }
        
        private void checkedListBoxShareSearch_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Stores the share's text as the value name, with "True" or "False", for SetSearchShares
        /// to read.
        /// </summary>
        private void checkedListBoxShareSearch_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            Microsoft.Win32.RegistryKey key = AppNameKey.CreateSubKey("SearchFolders");
            string Val = "";

            if (e.NewValue == CheckState.Checked)
                Val = "True";
            else
                Val = "False";

            key.SetValue(checkedListBoxShareSearch.Items[e.Index].ToString(), Val);
        }

        /// <summary>
        /// Unchecking a radio also raises CheckedChanged, so each tag handler writes only for the
        /// radio that became checked.
        /// </summary>
        private void radioTagNone_CheckedChanged(object sender, EventArgs e)
        {
            if (radioTagNone.Checked)
            {
                AppNameKey.SetValue("TagSource", "None");
            }
        }

        private void radioTagFile_CheckedChanged(object sender, EventArgs e)
        {
            if (radioTagFile.Checked)
            {
                AppNameKey.SetValue("TagSource", "File");
            }
        }

        private void radioTagDatabase_CheckedChanged(object sender, EventArgs e)
        {
            if (radioTagDatabase.Checked)
            {
                AppNameKey.SetValue("TagSource", "Database");
            }
        }

        /// <summary>
        /// Saves the combo text as the AQMax config value, which ColView_Load reads back.
        /// </summary>
        private void cboAQMax_SelectedIndexChanged(object sender, EventArgs e)
        {
            Global.Common.SetConfig(Global.Common.LocalConnectionVDB.ConnectionString, "AQMax", cboAQMax.Text, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Several groups and lists start with Visible = false, so the Enabled settings in the
        /// constructor do not show them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColView));
            this.gpEmail = new System.Windows.Forms.GroupBox();
            this.radioTo = new System.Windows.Forms.RadioButton();
            this.radioSubject = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.checkedListBoxShareSearch = new System.Windows.Forms.CheckedListBox();
            this.gpTag = new System.Windows.Forms.GroupBox();
            this.radioTagDatabase = new System.Windows.Forms.RadioButton();
            this.radioTagFile = new System.Windows.Forms.RadioButton();
            this.radioTagNone = new System.Windows.Forms.RadioButton();
            this.cboAQMax = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkedListBoxNetworkDB = new System.Windows.Forms.CheckedListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lstColView = new System.Windows.Forms.CheckedListBox();
            this.gpEmail.SuspendLayout();
            this.gpTag.SuspendLayout();
            this.SuspendLayout();
            // 
            // gpEmail
            // 
            this.gpEmail.Controls.Add(this.radioTo);
            this.gpEmail.Controls.Add(this.radioSubject);
            this.gpEmail.Location = new System.Drawing.Point(408, 15);
            this.gpEmail.Name = "gpEmail";
            this.gpEmail.Size = new System.Drawing.Size(145, 132);
            this.gpEmail.TabIndex = 4;
            this.gpEmail.TabStop = false;
            this.gpEmail.Text = "Email";
            this.gpEmail.Visible = false;
            // 
            // radioTo
            // 
            this.radioTo.AutoSize = true;
            this.radioTo.Location = new System.Drawing.Point(34, 69);
            this.radioTo.Name = "radioTo";
            this.radioTo.Size = new System.Drawing.Size(46, 21);
            this.radioTo.TabIndex = 5;
            this.radioTo.TabStop = true;
            this.radioTo.Text = "To";
            this.radioTo.UseVisualStyleBackColor = true;
            this.radioTo.CheckedChanged += new System.EventHandler(this.radioTo_CheckedChanged);
            // 
            // radioSubject
            // 
            this.radioSubject.AutoSize = true;
            this.radioSubject.Location = new System.Drawing.Point(34, 30);
            this.radioSubject.Name = "radioSubject";
            this.radioSubject.Size = new System.Drawing.Size(76, 21);
            this.radioSubject.TabIndex = 4;
            this.radioSubject.TabStop = true;
            this.radioSubject.Text = "Subject";
            this.radioSubject.UseVisualStyleBackColor = true;
            this.radioSubject.CheckedChanged += new System.EventHandler(this.radioSubject_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(213, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(217, 17);
            this.label2.TabIndex = 6;
            this.label2.Text = "Network Share Folders to Search";
            this.label2.Visible = false;
            // 
            // checkedListBoxShareSearch
            // 
            this.checkedListBoxShareSearch.FormattingEnabled = true;
            this.checkedListBoxShareSearch.Location = new System.Drawing.Point(217, 76);
            this.checkedListBoxShareSearch.Name = "checkedListBoxShareSearch";
            this.checkedListBoxShareSearch.Size = new System.Drawing.Size(498, 55);
            this.checkedListBoxShareSearch.TabIndex = 7;
            this.checkedListBoxShareSearch.Visible = false;
            this.checkedListBoxShareSearch.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxShareSearch_ItemCheck);
            this.checkedListBoxShareSearch.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxShareSearch_SelectedIndexChanged);
            // 
            // gpTag
            // 
            this.gpTag.Controls.Add(this.radioTagDatabase);
            this.gpTag.Controls.Add(this.radioTagFile);
            this.gpTag.Controls.Add(this.radioTagNone);
            this.gpTag.Location = new System.Drawing.Point(238, 5);
            this.gpTag.Name = "gpTag";
            this.gpTag.Size = new System.Drawing.Size(145, 132);
            this.gpTag.TabIndex = 6;
            this.gpTag.TabStop = false;
            this.gpTag.Text = "Tag Source";
            this.gpTag.Visible = false;
            // 
            // radioTagDatabase
            // 
            this.radioTagDatabase.AutoSize = true;
            this.radioTagDatabase.Location = new System.Drawing.Point(34, 105);
            this.radioTagDatabase.Name = "radioTagDatabase";
            this.radioTagDatabase.Size = new System.Drawing.Size(90, 21);
            this.radioTagDatabase.TabIndex = 6;
            this.radioTagDatabase.TabStop = true;
            this.radioTagDatabase.Text = "Database";
            this.radioTagDatabase.UseVisualStyleBackColor = true;
            this.radioTagDatabase.CheckedChanged += new System.EventHandler(this.radioTagDatabase_CheckedChanged);
            // 
            // radioTagFile
            // 
            this.radioTagFile.AutoSize = true;
            this.radioTagFile.Location = new System.Drawing.Point(34, 69);
            this.radioTagFile.Name = "radioTagFile";
            this.radioTagFile.Size = new System.Drawing.Size(51, 21);
            this.radioTagFile.TabIndex = 5;
            this.radioTagFile.TabStop = true;
            this.radioTagFile.Text = "File";
            this.radioTagFile.UseVisualStyleBackColor = true;
            this.radioTagFile.CheckedChanged += new System.EventHandler(this.radioTagFile_CheckedChanged);
            // 
            // radioTagNone
            // 
            this.radioTagNone.AutoSize = true;
            this.radioTagNone.Location = new System.Drawing.Point(34, 30);
            this.radioTagNone.Name = "radioTagNone";
            this.radioTagNone.Size = new System.Drawing.Size(63, 21);
            this.radioTagNone.TabIndex = 4;
            this.radioTagNone.TabStop = true;
            this.radioTagNone.Text = "None";
            this.radioTagNone.UseVisualStyleBackColor = true;
            this.radioTagNone.CheckedChanged += new System.EventHandler(this.radioTagNone_CheckedChanged);
            // 
            // cboAQMax
            // 
            this.cboAQMax.FormattingEnabled = true;
            this.cboAQMax.Items.AddRange(new object[] {
            "4",
            "6",
            "8",
            "10",
            "12",
            "16",
            "20"});
            this.cboAQMax.Location = new System.Drawing.Point(31, 71);
            this.cboAQMax.Name = "cboAQMax";
            this.cboAQMax.Size = new System.Drawing.Size(105, 24);
            this.cboAQMax.TabIndex = 8;
            this.cboAQMax.SelectedIndexChanged += new System.EventHandler(this.cboAQMax_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(28, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(159, 39);
            this.label1.TabIndex = 9;
            this.label1.Text = "No.of  Queries\\Files to Remember";
            // 
            // checkedListBoxNetworkDB
            // 
            this.checkedListBoxNetworkDB.FormattingEnabled = true;
            this.checkedListBoxNetworkDB.Location = new System.Drawing.Point(272, 45);
            this.checkedListBoxNetworkDB.Name = "checkedListBoxNetworkDB";
            this.checkedListBoxNetworkDB.Size = new System.Drawing.Size(498, 72);
            this.checkedListBoxNetworkDB.TabIndex = 11;
            this.checkedListBoxNetworkDB.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(268, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(206, 17);
            this.label3.TabIndex = 10;
            this.label3.Text = "Network Database Connections";
            this.label3.Visible = false;
            // 
            // lstColView
            // 
            this.lstColView.CheckOnClick = true;
            this.lstColView.FormattingEnabled = true;
            this.lstColView.Location = new System.Drawing.Point(31, 105);
            this.lstColView.Name = "lstColView";
            this.lstColView.Size = new System.Drawing.Size(190, 174);
            this.lstColView.TabIndex = 12;
            this.lstColView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstColView_ItemCheck);
            // 
            // ColView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(249, 291);
            this.Controls.Add(this.lstColView);
            this.Controls.Add(this.checkedListBoxNetworkDB);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cboAQMax);
            this.Controls.Add(this.gpTag);
            this.Controls.Add(this.checkedListBoxShareSearch);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.gpEmail);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ColView";
            this.Text = "Options";
            this.Load += new System.EventHandler(this.ColView_Load);
            this.gpEmail.ResumeLayout(false);
            this.gpEmail.PerformLayout();
            this.gpTag.ResumeLayout(false);
            this.gpTag.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
