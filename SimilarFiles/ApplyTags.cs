using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Global;
using VistaDB.Provider;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SimilarFiles
{
    /// <summary>
    /// Tags the open document or the given mails with the tags ticked here. TagStore "Metadata"
    /// puts them in the document's Keywords property, or for mails in the Mail and MailTags tables;
    /// otherwise they go into the file name as the [!TS!,tag,...] marker.
    /// </summary>
    public class ApplyTags : Form
    {
        private ListView lvTags;
        private TextBox txtNewTag;
        private Button cmdAddTag;
        private Button cmdApply;
        private Label lblStatus;

        string sFile;
        string sOutlookEntryID;
        string sSubject;
        object oDoc;
        /// <summary>Mails as &lt;EntryID&gt;&lt;Store\Folder...&gt;:: as GetSelectedMails builds them.</summary>
        string sMails;

        /// <summary>
        /// When OutlookEntryID is empty and sToTag contains "::", sToTag is a list of mails;
        /// otherwise it is a file path. A non-empty OutlookEntryID tags that single mail.
        /// OutlookEntryID must not be null, because it is compared with the empty string.
        /// </summary>
        public ApplyTags(string sToTag, string OutlookEntryID, string Subject, string MessageClass, string Content, object doc = null)
        {
            InitializeComponent();
            sOutlookEntryID = OutlookEntryID;
            sSubject = Subject;
            oDoc = doc;
            if (OutlookEntryID == "" && sToTag.IndexOf("::") != -1)
                sMails = sToTag;
            else
                sFile = sToTag;
            Text = "Apply Tags - " + (sMails != null ? "selected mails" : OutlookEntryID != "" ? Subject : Path.GetFileName(sToTag));
            Common.FillKeywords(lvTags);
        }

        private void cmdAddTag_Click(object sender, EventArgs e)
        {
            Common.AddNewTag(txtNewTag.Text.Trim(), "");
            Common.FillKeywords(lvTags);
            txtNewTag.Text = "";
        }

        private void cmdApply_Click(object sender, EventArgs e)
        {
            var tags = new List<string>();
            foreach (ListViewItem item in lvTags.CheckedItems)
                tags.Add(item.SubItems[0].Text);
            // With nothing ticked, nothing is written and nothing is logged.
            if (tags.Count == 0)
            {
                MessageBox.Show("No tags ticked. Tick the tags to apply.");
                return;
            }
            string sTags = string.Join(",", tags);
            // A missing TagStore value reads as empty, which sends a file to the file-name marker
            // branch below.
            string sMetadata = Common.NullToEmpty(Common.AppNameKey.GetValue("TagStore"));

            if (sMails != null)
            {
                Outlook.NameSpace ns = new Outlook.Application().GetNamespace("MAPI");
                // RemoveEmptyEntries drops the empty piece after the closing "::".
                foreach (string sMail in sMails.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The folder path starts with the name of a store, right after the entry ID.
                    int iFolder = 1;
                    while (iFolder < sMail.Length && !StartsWithStore(ns, sMail.Substring(iFolder))) iFolder++;
                    // iFolder starts at 1, so the entry ID is at least one character long. If no
                    // store name is found, the whole string becomes the entry ID and the logged
                    // folder is empty. For example, "ABCPersonal\Inbox" with a store named
                    // Personal gives entry ID "ABC" and folder "Personal\Inbox".
                    var mail = (Outlook.MailItem)ns.GetItemFromID(sMail.Substring(0, iFolder));
                    StoreMailTags(mail, sTags);
                    Common.WriteUserLog(sMail.Substring(iFolder) + "\\" + mail.Subject, sTags, "Add Selected");
                }
            }
            else if (sOutlookEntryID != "")
            {
                var mail = (Outlook.MailItem)new Outlook.Application().GetNamespace("MAPI").GetItemFromID(sOutlookEntryID);
                StoreMailTags(mail, sTags);
                Common.WriteUserLog(sSubject, sTags, "Add Selected");
            }
            else if (sMetadata == "Metadata")
            {
                SetDocumentKeywords(sTags);
                Common.WriteUserLog(sFile, sTags, "Add Selected");
            }
            else
            {
                string sOld = sFile;
                string sName = sFile;
                string sExisting = Common.GetDocTagsFromName(ref sName, true);
                // A non-empty result from GetDocTagsFromName must start with "!TS!,", because that
                // prefix is cut off before the merge. RemoveDupTags drops any tag the name already
                // holds.
                string sAll = sExisting == "" ? sTags : Common.RemoveDupTags(sExisting.Substring("!TS!,".Length) + "," + sTags);
                // For example, C:\Docs\Plan.docx tagged a and b becomes
                // C:\Docs\Plan[!TS!,a,b].docx.
                sFile = Path.Combine(Path.GetDirectoryName(sName), Path.GetFileNameWithoutExtension(sName) + "[!TS!," + sAll + "]" + Path.GetExtension(sName));
                // Office keeps its open document locked: the live document is saved under the new name.
                if (sFile == sOld) { } // the name already holds every tag
                else if (oDoc == null)
                    File.Move(sOld, sFile);
                else
                {
                    // Calling SaveAs through reflection works on whichever Office document object
                    // was passed. The copy under the new name is written before the old file is
                    // deleted.
                    oDoc.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, oDoc, new object[] { sFile });
                    File.Delete(sOld);
                }
                Common.WriteUserLog(sFile, sTags, "Add Selected");
            }
            lblStatus.Text = "Tags applied: " + sTags;
        }

        /// <summary>
        /// Matches a whole store name, or a store name followed by a backslash. So a store named
        /// "Personal" does not match "Personal Archive\Inbox".
        /// </summary>
        static bool StartsWithStore(Outlook.NameSpace ns, string sPath)
        {
            foreach (Outlook.MAPIFolder store in ns.Folders)
                if (sPath == store.Name || sPath.StartsWith(store.Name + "\\")) return true;
            return false;
        }

        /// <summary>Adds the tags to the Keywords property of the live document, or of the file.</summary>
        void SetDocumentKeywords(string sTags)
        {
            if (oDoc == null)
            {
                OfficeDoc doc = new OfficeDoc();
                doc.Open(sFile);
                string sKeywords = doc.GetOfficeMetadata("Keywords");
                doc.SetKeywords("Keywords", sKeywords == "" ? sTags : Common.RemoveDupTags(sKeywords + "," + sTags));
                doc.Close();
                return;
            }
            // Excel names this property BuiltinDocumentProperties, while Word and PowerPoint use
            // BuiltInDocumentProperties. Reflection lookup is case-sensitive, so the name must
            // match the object type.
            object oProps = oDoc.GetType().GetProperty(oDoc is Microsoft.Office.Interop.Excel.Workbook ? "BuiltinDocumentProperties" : "BuiltInDocumentProperties").GetValue(oDoc);
            object oKeywords = oProps.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, oProps, new object[] { "Keywords" });
            // An unset Keywords value comes back null and is treated as empty.
            string sOld = Common.NullToEmpty(oKeywords.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, oKeywords, new object[] { }));
            oKeywords.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, oKeywords, new object[] { sOld == "" ? sTags : Common.RemoveDupTags(sOld + "," + sTags) });
            oDoc.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, oDoc, null);
        }

        /// <summary>The mail's row in Mail (added when missing) and one MailTags row a new tag.</summary>
        static void StoreMailTags(Outlook.MailItem mail, string sTags)
        {
            VistaDBConnection conn = new VistaDBConnection(Common.sEnvNetwork);
            conn.Open();
            VistaDBCommand cmd = new VistaDBCommand("Select MailID from Mail where OutlookEntryID = @EntryID", conn);
            cmd.Parameters.AddWithValue("@EntryID", mail.EntryID);
            // ExecuteScalar gives null when the mail has no row yet.
            object oMailID = cmd.ExecuteScalar();
            if (oMailID == null)
            {
                cmd = new VistaDBCommand("Insert Into Mail (MailFolder, MailSubject, OutlookEntryID, [Date], BodyText) Values (@Folder, @Subject, @EntryID, @Date, @Body)", conn);
                cmd.Parameters.AddWithValue("@Folder", (mail.Parent as Outlook.MAPIFolder)?.FullFolderPath ?? "");
                cmd.Parameters.AddWithValue("@Subject", mail.Subject);
                cmd.Parameters.AddWithValue("@EntryID", mail.EntryID);
                cmd.Parameters.AddWithValue("@Date", mail.ReceivedTime);
                // Only the first 8192 characters of the body are stored.
                cmd.Parameters.AddWithValue("@Body", mail.Body.Length > 8192 ? mail.Body.Substring(0, 8192) : mail.Body);
                cmd.ExecuteNonQuery();
                // The new row's ID is taken as the highest MailID in the table.
                oMailID = Common.MaxIDFromTable(ref conn, "Mail", "MailID");
            }
            foreach (string sTag in sTags.Split(','))
            {
                // A tag the mail already has is skipped, so applying the same tags again adds no
                // second row.
                cmd = new VistaDBCommand("Select Count(*) from MailTags where MailID = @MailID and Tag = @Tag", conn);
                cmd.Parameters.AddWithValue("@MailID", Convert.ToInt32(oMailID));
                cmd.Parameters.AddWithValue("@Tag", sTag);
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0) continue;
                // Only CommandText changes here, so the @MailID and @Tag parameters added for the
                // count are reused by the insert.
                cmd.CommandText = "Insert Into MailTags (MailID, Tag) Values (@MailID, @Tag)";
                cmd.ExecuteNonQuery();
            }
            conn.Close();
        }

        /// <summary>
        /// Classifies the mail's body and stores its concepts as the mail's tags.
        /// </summary>
        public static void AutoTagNewMail(string entryID)
        {
            // Any failure is logged and not rethrown, so the mail is left untagged.
            try
            {
                var mail = (Outlook.MailItem)new Outlook.Application().GetNamespace("MAPI").GetItemFromID(entryID);
                // As DefaultAction reads them, for the Outlook buttons and new mail that come here without it.
                Common.ClassifierLocation = Common.GetConfig(Common.sEnv, "ClassifierLocation", false);
                Common.KlarityThreshold = Convert.ToDouble(Common.GetConfig(Common.sEnv, "cboAutoTagThresh", false));
                K3COM.CCategoriser oKlarity = new K3COM.CCategoriser();
                oKlarity.ConceptThreshold = Common.KlarityThreshold;
                oKlarity.NoOfKeywords = 5;
                oKlarity.NoOfSentences = 0;
                oKlarity.RestrictKeywords = true;
                int iConceptHandle = oKlarity.LoadConceptSet("K3Test", "<CONCEPT-SET-LICENSE-KEY>", Common.ClassifierLocation);
                string sResult = oKlarity.ProcessDocument(mail.Body, iConceptHandle);
                string sConcepts = "", sKeywords = "", sDescription = "";
                Common.ExtractResults(sResult, null, ref sConcepts, ref sKeywords, ref sDescription);
                // Concepts arrive separated by ';'. For example, "A;B;" becomes "A,B", the comma
                // list that StoreMailTags splits.
                sConcepts = Common.NullToEmpty(sConcepts).Trim(';').Replace(";", ",");
                // When there are no concepts, nothing is stored or logged.
                if (sConcepts == "") return;
                StoreMailTags(mail, sConcepts);
                Common.WriteUserLog(mail.Subject, sConcepts, "Auto Tag");
            }
            catch (Exception ex)
            {
                Common.LogError("AutoTagNewMail", ex, "EntryID " + entryID, "Error", false);
            }
        }

        private void InitializeComponent()
        {
            lvTags = new ListView();
            txtNewTag = new TextBox();
            cmdAddTag = new Button();
            cmdApply = new Button();
            lblStatus = new Label();
            SuspendLayout();
            lvTags.CheckBoxes = true;
            lvTags.View = View.Details;
            lvTags.Columns.Add("Tag", 200);
            lvTags.Columns.Add("Count", 60);
            lvTags.Location = new System.Drawing.Point(12, 12);
            lvTags.Name = "lvTags";
            lvTags.Size = new System.Drawing.Size(300, 260);
            txtNewTag.Location = new System.Drawing.Point(12, 282);
            txtNewTag.Name = "txtNewTag";
            txtNewTag.Size = new System.Drawing.Size(200, 22);
            cmdAddTag.Location = new System.Drawing.Point(222, 280);
            cmdAddTag.Name = "cmdAddTag";
            cmdAddTag.Size = new System.Drawing.Size(90, 26);
            cmdAddTag.Text = "Add Tag";
            cmdAddTag.Click += new EventHandler(cmdAddTag_Click);
            cmdApply.Location = new System.Drawing.Point(222, 314);
            cmdApply.Name = "cmdApply";
            cmdApply.Size = new System.Drawing.Size(90, 26);
            cmdApply.Text = "Apply";
            cmdApply.Click += new EventHandler(cmdApply_Click);
            lblStatus.Location = new System.Drawing.Point(12, 318);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(200, 20);
            ClientSize = new System.Drawing.Size(324, 350);
            Controls.Add(lvTags);
            Controls.Add(txtNewTag);
            Controls.Add(cmdAddTag);
            Controls.Add(cmdApply);
            Controls.Add(lblStatus);
            Name = "ApplyTags";
            ResumeLayout(false);
        }
    }
}
