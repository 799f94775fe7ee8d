/*
 * Lists files by display name and opens the one the user double-clicks. The constructor takes
 * pairs: Item1 goes into lbArchive and Item2 into lPath at the same index, so SelectedIndex finds
 * the matching path. The form's size is kept in the registry. It is restored in the constructor,
 * and SizeForm saves it again after loading and after every resize, also stretching the list over
 * the form.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Web.UI;
using System.Web.UI.HtmlControls;

using Microsoft.Win32;
using Microsoft.Office;
using Microsoft.Office.Core;
using Microsoft.Office.Interop;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace SimilarFiles
{
    public class FileArchive : Form
    {
        public static Microsoft.Win32.RegistryKey SoftwareKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
        public static Microsoft.Win32.RegistryKey AppNameKey = SoftwareKey.CreateSubKey("FindAlike");
        /// <summary>
        /// Full paths, kept parallel to lbArchive.Items.
        /// </summary>
        public List<string> lPath = new List<string>();

        private System.Windows.Forms.ListBox lbArchive;
        private System.ComponentModel.IContainer components = null;

        public FileArchive(List<Tuple<string, string>> lShow )
        {
            // Read before any resize, since each resize (autoscaling in InitializeComponent too)
            // saves the current size over them.
            object oWidth = AppNameKey.GetValue("FileArchiveFormWidth");
            object oHeight = AppNameKey.GetValue("FileArchiveFormHeight");
            InitializeComponent();
            foreach (Tuple<string, string> t in lShow)
            {
                lbArchive.Items.Add(t.Item1);
                lPath.Add(t.Item2);
            }

            // The size is restored only when a width was stored. SizeForm always writes width and
            // height together. Setting Size raises Resize, which saves the same values again.
            if(Global.Common.NullToEmpty(oWidth) != "")
            {
                Size = new Size(Convert.ToInt32(oWidth), Convert.ToInt32(oHeight));
            }
        }

        private void FileArchive_Load(object sender, EventArgs e)
        {
            SizeForm();
        }
        /// <summary>
        /// Sizes the list to the form's outer Width and Height rather than its client area, then
        /// saves the size. Any exception is swallowed, so a failed registry write does not
        /// interrupt resizing.
        /// </summary>
        void SizeForm ()
        {
            try
            {
                int width;
                int height;
                width = Size.Width;
                height = Size.Height;

                lbArchive.Left = 0;
                lbArchive.Top = 0;
                lbArchive.Width = Width;
                lbArchive.Height = Height;

                Microsoft.Win32.RegistryKey key = SoftwareKey.CreateSubKey("FindAlike");
                key.SetValue("FileArchiveFormWidth", width.ToString());
                key.SetValue("FileArchiveFormHeight", height.ToString());
            }
            catch
            {
            }
        }
        private void FileArchive_ResizeEnd(object sender, EventArgs e)
        {
            SizeForm();
        }

        private void FileArchive_Resize(object sender, EventArgs e)
        {
            SizeForm();
        }
        private void lbArchive_DoubleClick(object sender, EventArgs e)
        {
            if (lbArchive.SelectedItem != null)
            {
                Cursor.Current = Cursors.WaitCursor;

                string path = lPath[lbArchive.SelectedIndex];

                // Keeps at most three characters after the dot, so ".msgx" becomes "msg". A path
                // with no extension yields "" and takes the else branch.
                string ext = System.IO.Path.GetExtension(path );
                if (ext.Length > 1)
                {
                    ext = ext.Substring(1, Math.Min(3, ext.Length - 1));
                }


                // .msg files, and files for which GetExecutableFile returns "", open by shell
                // association. Other files start the returned program directly, with the path
                // quoted as one argument. Because UseShellExecute is false, FileName must be an
                // executable.
                if (ext.ToLower() == "msg")
                    Process.Start(path);
                else
                {
                    string AppToUse = Global.Common.GetExecutableFile(path);
                    if (AppToUse == "")
                    {
                        MessageBox.Show( "GetExecutableFile error - starting file by association");
                        Process.Start(path);
                    }
                    else
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.Verb = "Open";
                        startInfo.FileName = "\"" + AppToUse + "\"";
                        startInfo.Arguments = "\"" +path + "\"";
                        startInfo.UseShellExecute = false;
                        Process.Start(startInfo);
                    }
                }
                Cursor.Current = Cursors.Default;
            }
        }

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
            this.lbArchive = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lbArchive
            // 
            this.lbArchive.FormattingEnabled = true;
            this.lbArchive.ItemHeight = 16;
            this.lbArchive.Location = new System.Drawing.Point(12, 13);
            this.lbArchive.Name = "lbArchive";
            this.lbArchive.Size = new System.Drawing.Size(459, 164);
            this.lbArchive.TabIndex = 0;
            this.lbArchive.DoubleClick += new System.EventHandler(this.lbArchive_DoubleClick);
            // 
            // FileArchive
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 180);
            this.Controls.Add(this.lbArchive);
            this.Name = "FileArchive";
            this.Text = "Files in Archives - Dbl Click to Open";
            this.Load += new System.EventHandler(this.FileArchive_Load);
            this.ResizeEnd += new System.EventHandler(this.FileArchive_ResizeEnd);
            this.Resize += new System.EventHandler(this.FileArchive_Resize);
            this.ResumeLayout(false);
        }
    }
}
