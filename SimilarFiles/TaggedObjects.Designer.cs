namespace SimilarFiles
{
    partial class TaggedObjects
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
            "Alex",
            "1 Jan 2014 13:00",
            "!TS!,Accounting,AFL",
            "C;\\Users\\Alex\\Documents\\Test.docx"}, -1);
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem(new string[] {
            "Sam",
            "2 Jan 2014 10:04",
            "!TS!,Accounting,Animals",
            "Mailbox- Sam Rivers\\Inbox\\Tomorrow's Meeting"}, -1);
            this.txtTags = new System.Windows.Forms.TextBox();
            this.lblTags = new System.Windows.Forms.Label();
            this.lvTags = new System.Windows.Forms.ListView();
            this.User = new System.Windows.Forms.ColumnHeader();
            this.Date = new System.Windows.Forms.ColumnHeader();
            this.Tags = new System.Windows.Forms.ColumnHeader();
            this.Path = new System.Windows.Forms.ColumnHeader();
            this.cmdCopySel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtTags
            // 
            this.txtTags.Location = new System.Drawing.Point(69, 32);
            this.txtTags.Multiline = true;
            this.txtTags.Name = "txtTags";
            this.txtTags.Size = new System.Drawing.Size(495, 43);
            this.txtTags.TabIndex = 0;
            // 
            // lblTags
            // 
            this.lblTags.AutoSize = true;
            this.lblTags.Location = new System.Drawing.Point(12, 35);
            this.lblTags.Name = "lblTags";
            this.lblTags.Size = new System.Drawing.Size(40, 17);
            this.lblTags.TabIndex = 1;
            this.lblTags.Text = "Tags";
            // 
            // lvTags
            // 
            this.lvTags.CheckBoxes = true;
            this.lvTags.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.User,
            this.Date,
            this.Tags,
            this.Path});
            this.lvTags.FullRowSelect = true;
            listViewItem1.StateImageIndex = 0;
            listViewItem2.StateImageIndex = 0;
            this.lvTags.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2});
            this.lvTags.Location = new System.Drawing.Point(15, 136);
            this.lvTags.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lvTags.Name = "lvTags";
            this.lvTags.Size = new System.Drawing.Size(878, 341);
            this.lvTags.TabIndex = 36;
            this.lvTags.UseCompatibleStateImageBehavior = false;
            this.lvTags.View = System.Windows.Forms.View.Details;
            this.lvTags.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvTags_ItemChecked);
            // 
            // User
            // 
            this.User.Text = "User";
            this.User.Width = 117;
            // 
            // Date
            // 
            this.Date.Text = "Date";
            this.Date.Width = 116;
            // 
            // Tags
            // 
            this.Tags.Text = "Tags";
            this.Tags.Width = 192;
            // 
            // Path
            // 
            this.Path.Text = "Path";
            this.Path.Width = 397;
            // 
            // cmdCopySel
            // 
            this.cmdCopySel.Enabled = false;
            this.cmdCopySel.Location = new System.Drawing.Point(766, 79);
            this.cmdCopySel.Name = "cmdCopySel";
            this.cmdCopySel.Size = new System.Drawing.Size(127, 33);
            this.cmdCopySel.TabIndex = 37;
            this.cmdCopySel.Text = "Copy Selected";
            this.cmdCopySel.UseVisualStyleBackColor = true;
            this.cmdCopySel.Click += new System.EventHandler(this.cmdCopySel_Click);
            // 
            // TaggedObjects
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(905, 488);
            this.Controls.Add(this.cmdCopySel);
            this.Controls.Add(this.lvTags);
            this.Controls.Add(this.lblTags);
            this.Controls.Add(this.txtTags);
            this.Name = "TaggedObjects";
            this.Text = "Files and Emails Tagged by Other Users";
            this.Resize += new System.EventHandler(this.TaggedObjects_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtTags;
        private System.Windows.Forms.Label lblTags;
        private System.Windows.Forms.ListView lvTags;
        private System.Windows.Forms.ColumnHeader User;
        private System.Windows.Forms.ColumnHeader Date;
        private System.Windows.Forms.ColumnHeader Tags;
        private System.Windows.Forms.ColumnHeader Path;
        private System.Windows.Forms.Button cmdCopySel;
    }
}
