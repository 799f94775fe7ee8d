namespace SimilarFiles
{
    partial class AdvancedSearch
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "Tag1",
            "20"}, -1);
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem(new string[] {
            "Tag2",
            "10"}, -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSearch));
            this.tabAdvancedQuerySyntax = new System.Windows.Forms.TabPage();
            this.webAQS = new System.Windows.Forms.WebBrowser();
            this.tabPageParameters = new System.Windows.Forms.TabPage();
            this.cmdTaggedDocs = new System.Windows.Forms.Button();
            this.webHints = new WebBrowserBorder();
            this.cmdTagSearch = new System.Windows.Forms.Button();
            this.cmdClearSelection = new System.Windows.Forms.Button();
            this.cmdCreateQuery = new System.Windows.Forms.Button();
            this.gpTagCombine = new System.Windows.Forms.GroupBox();
            this.radioAnd = new System.Windows.Forms.RadioButton();
            this.radioOr = new System.Windows.Forms.RadioButton();
            this.lvTags = new System.Windows.Forms.ListView();
            this.Tag = new System.Windows.Forms.ColumnHeader();
            this.Count = new System.Windows.Forms.ColumnHeader();
            this.cboAQS = new System.Windows.Forms.ComboBox();
            this.cmdAQSSearch = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lblAdvancedQuery = new System.Windows.Forms.Label();
            this.tabAdvanced = new System.Windows.Forms.TabControl();
            this.tabSearchRestrictions = new System.Windows.Forms.TabPage();
            this.groupSearchOptions = new System.Windows.Forms.GroupBox();
            this.radioButtonSearchEmails = new System.Windows.Forms.RadioButton();
            this.radioButtonSearchFiles = new System.Windows.Forms.RadioButton();
            this.radioButtonSearchAll = new System.Windows.Forms.RadioButton();
            this.lblStoresToSearch = new System.Windows.Forms.Label();
            this.tabAdvancedQuerySyntax.SuspendLayout();
            this.tabPageParameters.SuspendLayout();
            this.gpTagCombine.SuspendLayout();
            this.tabAdvanced.SuspendLayout();
            this.tabSearchRestrictions.SuspendLayout();
            this.groupSearchOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabAdvancedQuerySyntax
            // 
            this.tabAdvancedQuerySyntax.Controls.Add(this.webAQS);
            this.tabAdvancedQuerySyntax.Location = new System.Drawing.Point(4, 25);
            this.tabAdvancedQuerySyntax.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabAdvancedQuerySyntax.Name = "tabAdvancedQuerySyntax";
            this.tabAdvancedQuerySyntax.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabAdvancedQuerySyntax.Size = new System.Drawing.Size(1157, 583);
            this.tabAdvancedQuerySyntax.TabIndex = 2;
            this.tabAdvancedQuerySyntax.Text = "Advanced Query Syntax Help";
            this.tabAdvancedQuerySyntax.UseVisualStyleBackColor = true;
            // 
            // webAQS
            // 
            this.webAQS.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webAQS.Location = new System.Drawing.Point(3, 2);
            this.webAQS.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.webAQS.MinimumSize = new System.Drawing.Size(20, 20);
            this.webAQS.Name = "webAQS";
            this.webAQS.Size = new System.Drawing.Size(1151, 579);
            this.webAQS.TabIndex = 0;
            // 
            // tabPageParameters
            // 
            this.tabPageParameters.Controls.Add(this.lblStoresToSearch);
            this.tabPageParameters.Controls.Add(this.cmdTaggedDocs);
            this.tabPageParameters.Controls.Add(this.webHints);
            this.tabPageParameters.Controls.Add(this.cmdTagSearch);
            this.tabPageParameters.Controls.Add(this.cmdClearSelection);
            this.tabPageParameters.Controls.Add(this.cmdCreateQuery);
            this.tabPageParameters.Controls.Add(this.gpTagCombine);
            this.tabPageParameters.Controls.Add(this.lvTags);
            this.tabPageParameters.Controls.Add(this.cboAQS);
            this.tabPageParameters.Controls.Add(this.cmdAQSSearch);
            this.tabPageParameters.Controls.Add(this.label2);
            this.tabPageParameters.Controls.Add(this.lblAdvancedQuery);
            this.tabPageParameters.Location = new System.Drawing.Point(4, 25);
            this.tabPageParameters.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabPageParameters.Name = "tabPageParameters";
            this.tabPageParameters.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabPageParameters.Size = new System.Drawing.Size(1157, 583);
            this.tabPageParameters.TabIndex = 0;
            this.tabPageParameters.Text = "Parameters";
            this.tabPageParameters.UseVisualStyleBackColor = true;
            // 
            // cmdTaggedDocs
            // 
            this.cmdTaggedDocs.Enabled = false;
            this.cmdTaggedDocs.Location = new System.Drawing.Point(163, 96);
            this.cmdTaggedDocs.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmdTaggedDocs.Name = "cmdTaggedDocs";
            this.cmdTaggedDocs.Size = new System.Drawing.Size(114, 46);
            this.cmdTaggedDocs.TabIndex = 43;
            this.cmdTaggedDocs.TabStop = false;
            this.cmdTaggedDocs.Text = "Show Other User Tags..";
            this.cmdTaggedDocs.UseVisualStyleBackColor = true;
            this.cmdTaggedDocs.Click += new System.EventHandler(this.cmdTaggedDocs_Click);
            // 
            // webHints
            // 
            this.webHints.Location = new System.Drawing.Point(532, 96);
            this.webHints.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.webHints.MinimumSize = new System.Drawing.Size(21, 20);
            this.webHints.Name = "webHints";
            this.webHints.Size = new System.Drawing.Size(606, 470);
            this.webHints.TabIndex = 42;
            // 
            // cmdTagSearch
            // 
            this.cmdTagSearch.Enabled = false;
            this.cmdTagSearch.Location = new System.Drawing.Point(395, 96);
            this.cmdTagSearch.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmdTagSearch.Name = "cmdTagSearch";
            this.cmdTagSearch.Size = new System.Drawing.Size(92, 46);
            this.cmdTagSearch.TabIndex = 39;
            this.cmdTagSearch.Text = "Create && Search";
            this.cmdTagSearch.UseVisualStyleBackColor = true;
            this.cmdTagSearch.Click += new System.EventHandler(this.cmdTagSearch_Click);
            // 
            // cmdClearSelection
            // 
            this.cmdClearSelection.Enabled = false;
            this.cmdClearSelection.Location = new System.Drawing.Point(25, 545);
            this.cmdClearSelection.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmdClearSelection.Name = "cmdClearSelection";
            this.cmdClearSelection.Size = new System.Drawing.Size(109, 30);
            this.cmdClearSelection.TabIndex = 38;
            this.cmdClearSelection.Text = "Clear All";
            this.cmdClearSelection.UseVisualStyleBackColor = true;
            this.cmdClearSelection.Click += new System.EventHandler(this.cmdClearSelection_Click);
            // 
            // cmdCreateQuery
            // 
            this.cmdCreateQuery.Enabled = false;
            this.cmdCreateQuery.Location = new System.Drawing.Point(283, 96);
            this.cmdCreateQuery.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmdCreateQuery.Name = "cmdCreateQuery";
            this.cmdCreateQuery.Size = new System.Drawing.Size(95, 46);
            this.cmdCreateQuery.TabIndex = 37;
            this.cmdCreateQuery.Text = "Create Query";
            this.cmdCreateQuery.UseVisualStyleBackColor = true;
            this.cmdCreateQuery.Click += new System.EventHandler(this.cmdCreateQuery_Click);
            // 
            // gpTagCombine
            // 
            this.gpTagCombine.Controls.Add(this.radioAnd);
            this.gpTagCombine.Controls.Add(this.radioOr);
            this.gpTagCombine.Enabled = false;
            this.gpTagCombine.Location = new System.Drawing.Point(25, 82);
            this.gpTagCombine.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gpTagCombine.Name = "gpTagCombine";
            this.gpTagCombine.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gpTagCombine.Size = new System.Drawing.Size(132, 78);
            this.gpTagCombine.TabIndex = 36;
            this.gpTagCombine.TabStop = false;
            this.gpTagCombine.Text = "Tag Conjunction";
            // 
            // radioAnd
            // 
            this.radioAnd.AutoSize = true;
            this.radioAnd.Location = new System.Drawing.Point(20, 50);
            this.radioAnd.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioAnd.Name = "radioAnd";
            this.radioAnd.Size = new System.Drawing.Size(54, 21);
            this.radioAnd.TabIndex = 1;
            this.radioAnd.Text = "And";
            this.radioAnd.UseVisualStyleBackColor = true;
            // 
            // radioOr
            // 
            this.radioOr.AutoSize = true;
            this.radioOr.Checked = true;
            this.radioOr.Location = new System.Drawing.Point(20, 27);
            this.radioOr.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioOr.Name = "radioOr";
            this.radioOr.Size = new System.Drawing.Size(45, 21);
            this.radioOr.TabIndex = 0;
            this.radioOr.TabStop = true;
            this.radioOr.Text = "Or";
            this.radioOr.UseVisualStyleBackColor = true;
            // 
            // lvTags
            // 
            this.lvTags.CheckBoxes = true;
            this.lvTags.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Tag,
            this.Count});
            this.lvTags.FullRowSelect = true;
            listViewItem1.StateImageIndex = 0;
            listViewItem2.StateImageIndex = 0;
            this.lvTags.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2});
            this.lvTags.Location = new System.Drawing.Point(25, 167);
            this.lvTags.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lvTags.Name = "lvTags";
            this.lvTags.Size = new System.Drawing.Size(489, 372);
            this.lvTags.TabIndex = 35;
            this.lvTags.UseCompatibleStateImageBehavior = false;
            this.lvTags.View = System.Windows.Forms.View.Details;
            this.lvTags.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvTags_ItemChecked);
            // 
            // Tag
            // 
            this.Tag.Text = "Tag";
            this.Tag.Width = 326;
            // 
            // Count
            // 
            this.Count.Text = "Count";
            this.Count.Width = 47;
            // 
            // cboAQS
            // 
            this.cboAQS.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cboAQS.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cboAQS.FormattingEnabled = true;
            this.cboAQS.Location = new System.Drawing.Point(25, 39);
            this.cboAQS.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cboAQS.Name = "cboAQS";
            this.cboAQS.Size = new System.Drawing.Size(489, 24);
            this.cboAQS.TabIndex = 34;
            this.cboAQS.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboAQS_KeyDown);
            // 
            // cmdAQSSearch
            // 
            this.cmdAQSSearch.Location = new System.Drawing.Point(532, 39);
            this.cmdAQSSearch.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmdAQSSearch.Name = "cmdAQSSearch";
            this.cmdAQSSearch.Size = new System.Drawing.Size(71, 30);
            this.cmdAQSSearch.TabIndex = 33;
            this.cmdAQSSearch.Text = "Search";
            this.cmdAQSSearch.UseVisualStyleBackColor = true;
            this.cmdAQSSearch.Click += new System.EventHandler(this.cmdAQSSearch_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(789, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(107, 20);
            this.label2.TabIndex = 32;
            this.label2.Text = "Search Hints";
            // 
            // lblAdvancedQuery
            // 
            this.lblAdvancedQuery.AutoSize = true;
            this.lblAdvancedQuery.Location = new System.Drawing.Point(21, 20);
            this.lblAdvancedQuery.Name = "lblAdvancedQuery";
            this.lblAdvancedQuery.Size = new System.Drawing.Size(114, 17);
            this.lblAdvancedQuery.TabIndex = 30;
            this.lblAdvancedQuery.Text = "Advanced Query";
            // 
            // tabAdvanced
            // 
            this.tabAdvanced.Controls.Add(this.tabPageParameters);
            this.tabAdvanced.Controls.Add(this.tabSearchRestrictions);
            this.tabAdvanced.Controls.Add(this.tabAdvancedQuerySyntax);
            this.tabAdvanced.Location = new System.Drawing.Point(12, 13);
            this.tabAdvanced.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tabAdvanced.Name = "tabAdvanced";
            this.tabAdvanced.SelectedIndex = 0;
            this.tabAdvanced.Size = new System.Drawing.Size(1165, 612);
            this.tabAdvanced.TabIndex = 27;
            this.tabAdvanced.Resize += new System.EventHandler(this.tabAdvanced_Resize);
            // 
            // tabSearchRestrictions
            // 
            this.tabSearchRestrictions.Controls.Add(this.groupSearchOptions);
            this.tabSearchRestrictions.Location = new System.Drawing.Point(4, 25);
            this.tabSearchRestrictions.Name = "tabSearchRestrictions";
            this.tabSearchRestrictions.Size = new System.Drawing.Size(1157, 583);
            this.tabSearchRestrictions.TabIndex = 3;
            this.tabSearchRestrictions.Text = "Search Stores";
            this.tabSearchRestrictions.UseVisualStyleBackColor = true;
            // 
            // groupSearchOptions
            // 
            this.groupSearchOptions.Controls.Add(this.radioButtonSearchEmails);
            this.groupSearchOptions.Controls.Add(this.radioButtonSearchFiles);
            this.groupSearchOptions.Controls.Add(this.radioButtonSearchAll);
            this.groupSearchOptions.Location = new System.Drawing.Point(26, 20);
            this.groupSearchOptions.Name = "groupSearchOptions";
            this.groupSearchOptions.Size = new System.Drawing.Size(234, 111);
            this.groupSearchOptions.TabIndex = 61;
            this.groupSearchOptions.TabStop = false;
            this.groupSearchOptions.Text = "Search Stores";
            // 
            // radioButtonSearchEmails
            // 
            this.radioButtonSearchEmails.AutoSize = true;
            this.radioButtonSearchEmails.Location = new System.Drawing.Point(15, 77);
            this.radioButtonSearchEmails.Name = "radioButtonSearchEmails";
            this.radioButtonSearchEmails.Size = new System.Drawing.Size(103, 21);
            this.radioButtonSearchEmails.TabIndex = 2;
            this.radioButtonSearchEmails.Text = "Emails Only";
            this.radioButtonSearchEmails.UseVisualStyleBackColor = true;
            this.radioButtonSearchEmails.CheckedChanged += new System.EventHandler(this.radioButtonSearchEmails_CheckedChanged);
            // 
            // radioButtonSearchFiles
            // 
            this.radioButtonSearchFiles.AutoSize = true;
            this.radioButtonSearchFiles.Location = new System.Drawing.Point(15, 50);
            this.radioButtonSearchFiles.Name = "radioButtonSearchFiles";
            this.radioButtonSearchFiles.Size = new System.Drawing.Size(91, 21);
            this.radioButtonSearchFiles.TabIndex = 1;
            this.radioButtonSearchFiles.Text = "Files Only";
            this.radioButtonSearchFiles.UseVisualStyleBackColor = true;
            this.radioButtonSearchFiles.CheckedChanged += new System.EventHandler(this.radioButtonSearchFiles_CheckedChanged);
            // 
            // radioButtonSearchAll
            // 
            this.radioButtonSearchAll.AutoSize = true;
            this.radioButtonSearchAll.Checked = true;
            this.radioButtonSearchAll.Location = new System.Drawing.Point(15, 23);
            this.radioButtonSearchAll.Name = "radioButtonSearchAll";
            this.radioButtonSearchAll.Size = new System.Drawing.Size(44, 21);
            this.radioButtonSearchAll.TabIndex = 0;
            this.radioButtonSearchAll.TabStop = true;
            this.radioButtonSearchAll.Text = "All";
            this.radioButtonSearchAll.UseVisualStyleBackColor = true;
            this.radioButtonSearchAll.CheckedChanged += new System.EventHandler(this.radioButtonSearchAll_CheckedChanged);
            // 
            // lblStoresToSearch
            // 
            this.lblStoresToSearch.AutoSize = true;
            this.lblStoresToSearch.Location = new System.Drawing.Point(609, 46);
            this.lblStoresToSearch.Name = "lblStoresToSearch";
            this.lblStoresToSearch.Size = new System.Drawing.Size(0, 17);
            this.lblStoresToSearch.TabIndex = 44;
            // 
            // AdvancedSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1189, 636);
            this.Controls.Add(this.tabAdvanced);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "AdvancedSearch";
            this.Text = "Advanced Search";
            this.Load += new System.EventHandler(this.AdvancedSearch_Load);
            this.Resize += new System.EventHandler(this.AdvancedSearch_Resize);
            this.tabAdvancedQuerySyntax.ResumeLayout(false);
            this.tabPageParameters.ResumeLayout(false);
            this.tabPageParameters.PerformLayout();
            this.gpTagCombine.ResumeLayout(false);
            this.gpTagCombine.PerformLayout();
            this.tabAdvanced.ResumeLayout(false);
            this.tabSearchRestrictions.ResumeLayout(false);
            this.groupSearchOptions.ResumeLayout(false);
            this.groupSearchOptions.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabPage tabAdvancedQuerySyntax;
        private System.Windows.Forms.WebBrowser webAQS;
        private System.Windows.Forms.TabPage tabPageParameters;
        private System.Windows.Forms.Button cmdClearSelection;
        private System.Windows.Forms.Button cmdCreateQuery;
        private System.Windows.Forms.GroupBox gpTagCombine;
        private System.Windows.Forms.RadioButton radioAnd;
        private System.Windows.Forms.RadioButton radioOr;
        private System.Windows.Forms.ListView lvTags;
        private System.Windows.Forms.ColumnHeader Tag;
        private System.Windows.Forms.ColumnHeader Count;
        private System.Windows.Forms.Button cmdAQSSearch;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblAdvancedQuery;
        private System.Windows.Forms.TabControl tabAdvanced;
        private System.Windows.Forms.Button cmdTagSearch;
        private WebBrowserBorder webHints;
        public System.Windows.Forms.ComboBox cboAQS;
        private System.Windows.Forms.Button cmdTaggedDocs;
        private System.Windows.Forms.TabPage tabSearchRestrictions;
        private System.Windows.Forms.GroupBox groupSearchOptions;
        private System.Windows.Forms.RadioButton radioButtonSearchEmails;
        private System.Windows.Forms.RadioButton radioButtonSearchFiles;
        private System.Windows.Forms.RadioButton radioButtonSearchAll;
        private System.Windows.Forms.Label lblStoresToSearch;
    }
}
