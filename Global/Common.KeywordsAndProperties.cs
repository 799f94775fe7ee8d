/*
 * Static helpers on the shared Common class. They fill the keyword and synonym tables, prepare the
 * program's VistaDB database from a template (downloading support files first when absent), and
 * read author-type properties from Office packages. They also extract plain text from document
 * files, list share permissions through WMI, and restart programs through generated batch files.
 * Database helpers come in matching VistaDB and SQL Server overloads; each opens a closed
 * connection itself and runs one parameterised statement. CreateFindAlikeDB relies on
 * GetNonAdminFiles to populate the per-user AppData folder before it copies the template. Several
 * methods return true for failure while the insert helpers return true for success, so check each
 * method's meaning before branching on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using VistaDB;
using VistaDB.Provider;
using log4net;
using DocumentFormat.OpenXml; //As Excel
using DocumentFormat.OpenXml.Packaging; //As Excel
using DocumentFormat.OpenXml.Spreadsheet; //As Excel
using System.Xml;
using ICSharpCode.SharpZipLib.Zip; //SharpZipLib library used by zip functions
using System.Diagnostics;
using System.Text.RegularExpressions; //used by GetWords
using System.Management;



namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Rebuilds FileKeywords from the comma-separated KeywordsText of every Files row. All
        /// existing rows are deleted first, then each kept piece becomes one insert with its own
        /// sequence number. The status label is updated as Files rows are processed.
        /// </summary>
        public static void FillFileKeywords(SqlConnection SQLConnection, System.Windows.Forms.Label lblStatus)
        {
            //Existing Keywords table will be truncated
            String sErrMsg = "";
            Exception e = new System.Exception();

            string sSQL = "Select IndexID,ID,KeywordsText from Files Order By ID";
            // The read comes before the delete, so when it fails (sErrMsg set) the method logs,
            // shows the error and returns with FileKeywords untouched.
            DataTable Rows = GetFromDB(ref SQLConnection, sSQL, ref sErrMsg);
            if (sErrMsg != "")
            {
                LogError("Error getting data from Files table", e, sErrMsg, "Error", true, -1);
                return;
            }
            // The delete runs on the shared LocalConnection, and CommandTimeout 0 removes the time
            // limit so a large table can be cleared; exceptions from it are not caught here.
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            cmd.CommandText = "Delete from FileKeywords";
            cmd.Connection = LocalConnection;
            cmd.CommandTimeout = 0;
            cmd.ExecuteNonQuery();
            int iRowCount = 0;
            foreach (DataRow Row in Rows.Rows)
            {

                // Field<String> yields null for a DBNull column, which IsNullOrEmpty then skips
                // along with empty text.
                String sKeywords = Row.Field<String>("KeywordsText");
                if (!String.IsNullOrEmpty(sKeywords))
                {
                    String[] KeywordArray = sKeywords.Split(',');
                    // For ",red,blue," Split yields four elements and GetUpperBound returns 3, so
                    // ii runs 1 and 2, inserting "red" as Seq 0 and "blue" as Seq 1; the first and
                    // last elements are never inserted.
                    for (int ii = 1; ii < KeywordArray.GetUpperBound(0); ii++)
                    {
                        // The return value is ignored; a failing row is logged inside
                        // KeywordInsert and the loop carries on with the next piece.
                        KeywordInsert(ref SQLConnection, Row.Field<Int32>("IndexID"), Row.Field<Int32>("ID"), ii - 1, KeywordArray[ii]);
                    }
                }
                iRowCount++;
                // iRowCount counts Files rows, so with 250 rows the label changes at 100 and 200
                // and does not show the final count.
                if (iRowCount % 100 == 0) //update label every 100 insertions
                    lblStatus.Text = "Filling FileKeywords - row " + iRowCount + " of " + Rows.Rows.Count + "processed.";
            }


        }
        /// <summary>
        /// Inserts one SearchSynonyms row through VistaDB; returns true on success and false after
        /// logging a command failure. Opening the connection and building parameters happen before
        /// the try, so a failed Open or a null keyword or synonym (ToString on null) throws to the
        /// caller instead of returning false.
        /// </summary>
        public static Boolean SearchSynonymInsert(ref VistaDBConnection sqlConnection, Int32 ID, String sKeyword, String Synonym)
        {
            Int32 iRecordsAffected = 0;
            VistaDBCommand sqlCommand = new VistaDBCommand();
            if (sqlConnection.State == ConnectionState.Closed)  //open connection if closed
                sqlConnection.Open();
            sqlCommand.CommandText = "Insert Into  SearchSynonyms (ID,Keyword,Synonym) Values (@ID,@Keyword,@Synonym)";
            sqlCommand.Parameters.AddWithValue("@ID", ID);
            sqlCommand.Parameters.AddWithValue("@Keyword", sKeyword.ToString());
            sqlCommand.Parameters.AddWithValue("@Synonym", Synonym.ToString());
            try
            {
                sqlCommand.CommandType = System.Data.CommandType.Text;
                sqlCommand.Connection = sqlConnection;
                // Success is judged only by the absence of an exception; the scalar value from the
                // insert is never examined.
                iRecordsAffected = Convert.ToInt32(sqlCommand.ExecuteScalar());
                return true;
            }
            catch (Exception e)
            {
                Common.LogError("SearchSynonymInsert Error", e, "Command = " + sqlCommand.CommandText, "Error", false, -1);
            }
            return false;



        }
        /// <summary>
        /// SQL Server counterpart of the VistaDB overload above, with the same statement,
        /// parameters, return values and exception behaviour.
        /// </summary>
        public static Boolean SearchSynonymInsert(ref SqlConnection sqlConnection, Int32 ID, String sKeyword, String Synonym)
        {
            Int32 iRecordsAffected = 0;
            System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand();
            if (sqlConnection.State == ConnectionState.Closed)  //open connection if closed
                sqlConnection.Open();
            sqlCommand.CommandText = "Insert Into  SearchSynonyms (ID,Keyword,Synonym) Values (@ID,@Keyword,@Synonym)";
            sqlCommand.Parameters.AddWithValue("@ID", ID);
            sqlCommand.Parameters.AddWithValue("@Keyword", sKeyword.ToString());
            sqlCommand.Parameters.AddWithValue("@Synonym", Synonym.ToString());
            try
            {
                sqlCommand.CommandType = System.Data.CommandType.Text;
                sqlCommand.Connection = sqlConnection;
                iRecordsAffected = Convert.ToInt32(sqlCommand.ExecuteScalar());
                return true;
            }
            catch (Exception e)
            {
                Common.LogError("SearchSynonymInsert Error", e, "Command = " + sqlCommand.CommandText, "Error", false, -1);
            }
            return false;



        }
        /// <summary>
        /// Adds one FileKeywords row (index ID, file ID, sequence, keyword) on a VistaDB
        /// connection, opening it first if closed. Returns true on success; on a command failure it
        /// logs, writes a debug line and returns false. Debug lines bracket each call so logs show
        /// which insert stalled.
        /// </summary>
        public static Boolean KeywordInsert(ref VistaDBConnection sqlConnection, Int32 IndexID, Int32 FileID, Int32 Seq, String sKeyword)
        {
            //Inserts row into FileKeywords
            logger.Debug("KeywordInsert Begin");
            Int32 iRecordsAffected = 0;
            VistaDBCommand sqlCommand = new VistaDBCommand();
            if (sqlConnection.State == ConnectionState.Closed)  //open connection if closed
                sqlConnection.Open();
            sqlCommand.CommandText = "Insert Into  FileKeywords (IndexID,ID,Seq,Keyword) Values (@IndexID,@ID,@Seq,@Keyword)";
            sqlCommand.Parameters.AddWithValue("@IndexID", IndexID);
            sqlCommand.Parameters.AddWithValue("@ID", FileID);
            sqlCommand.Parameters.AddWithValue("@Seq", Seq);
            sqlCommand.Parameters.AddWithValue("@Keyword", sKeyword.ToString());
            try
            {
                sqlCommand.CommandType = System.Data.CommandType.Text;
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandTimeout = Common.GetTimeout(); //Blank files might take ages on sql server and time out default is 30 seconds
                iRecordsAffected = Convert.ToInt32(sqlCommand.ExecuteScalar());
                logger.Debug("KeywordInsert End");
                return true;
            }
            catch (Exception e)
            {
                Common.LogError("KeywordInsert Error", e, "Command = " + sqlCommand.CommandText, "Error", false, -1);
            }
            logger.Debug("KeywordInsert End Error");
            return false;
        }
        /// <summary>
        /// SQL Server form, used by FillFileKeywords; same flow as the VistaDB overload, including
        /// the exception from ToString on a null keyword, which is raised outside the try.
        /// </summary>
        public static Boolean KeywordInsert(ref SqlConnection sqlConnection, Int32 IndexID, Int32 FileID, Int32 Seq, String sKeyword)
        {
            //Inserts row into FileKeywords
            logger.Debug("KeywordInsert Begin");
            Int32 iRecordsAffected = 0;
            SqlCommand sqlCommand = new SqlCommand();
            if (sqlConnection.State == ConnectionState.Closed)  //open connection if closed
                sqlConnection.Open();
            sqlCommand.CommandText = "Insert Into  FileKeywords (IndexID, ID,Seq,Keyword) Values (@IndexID,@ID,@Seq,@Keyword)";
            sqlCommand.Parameters.AddWithValue("@IndexID", IndexID);
            sqlCommand.Parameters.AddWithValue("@ID", FileID);
            sqlCommand.Parameters.AddWithValue("@Seq", Seq);
            sqlCommand.Parameters.AddWithValue("@Keyword", sKeyword.ToString());
            try
            {
                sqlCommand.CommandType = System.Data.CommandType.Text;
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandTimeout = Common.GetTimeout(); //Blank files might take ages on sql server and time out default is 30 seconds
                iRecordsAffected = Convert.ToInt32(sqlCommand.ExecuteScalar());
                logger.Debug("KeywordInsert End");
                return true;
            }
            catch (Exception e)
            {
                Common.LogError("KeywordInsert Error", e, "Command = " + sqlCommand.CommandText, "Error", false, -1);
            }
            logger.Debug("KeywordInsert End Error");
            return false;
        }

        /// <summary>
        /// Runs one VistaDB script under the true-means-error convention: false once the script has
        /// executed, true after the failure is logged with the script text and shown. Prepare sits
        /// inside the try, so a script that fails to parse is reported the same way as one that
        /// fails to run.
        /// </summary>
        public static Boolean ExecuteScript(VistaDBConnection Connection, String Script)
        {

            try
            {
                VistaDBCommand cmd1 = new VistaDBCommand();
                cmd1.Connection = Connection;
                cmd1.CommandText = Script;
                cmd1.Prepare();
                Int32 iRowsAffected = cmd1.ExecuteNonQuery();
                return false;
            }
            catch (Exception e)
            {
                Common.LogError("Execute VDB Script Error", e, Script, "Error", true, -1);
            }
            return true;
        }
        /// <summary>
        /// Ensures sFile is a database of the current DBVersion and returns true on error. An
        /// existing file of that version is kept if the user agrees; otherwise it is moved to a
        /// time-stamped backup and replaced by the template. A file of another version goes to
        /// TransformDB. A missing file is copied from the template after GetNonAdminFiles has
        /// prepared the folder.
        /// </summary>
        public static Boolean CreateFindAlikeDB(String sFile)
        {
            //Creates empty VistaDB database with appropriate schema 
            try
            {
                String sTemplateDatabase, sExeFolder, sAppDataPath, sExistingDB;
                String sProgram = "";
                // The program folder name comes from IsSetTags, then CallingProgram can override
                // it; the folder lives under the user's roaming AppData.
                if (IsSetTags())
                    sProgram = "SetTags";
                else
                    sProgram = "CaptionPro";
                if (CallingProgram == "FindAlike") sProgram = "FindAlike";
                sAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                sExeFolder = sAppDataPath + "\\" + sProgram + "\\";
                sTemplateDatabase = sExeFolder + "\\FindAlike_Load.vdb5";
                String sBackupFile;
                if (File.Exists(sFile))                   //nNew databse file exists
                {
                    // Single quotes in the path are doubled so the quoted Data Source value stays
                    // intact, e.g. C:\it's\x.vdb5 becomes C:\it''s\x.vdb5.
                    VistaDBConnection x = new VistaDBConnection("Data Source='" + sFile.Replace("'", "''") + "'");
                    using (x)
                    {
                        x.Open();
                        // The stored version is read and the connection closed and released before
                        // anything else, so no handle remains on the file when it may be moved or
                        // transformed.
                        sExistingDB = GetConfig(ref x, "DBVersion");
                        x.Close();
                        x.Dispose();
                        x = null;
                        if (sExistingDB == DBVersion)
                        {
                            // Answering Yes leaves the existing file in place and falls through to
                            // return false.
                            if (MessageBox.Show("Default database file " + sProgram + ".vdb5 with same version as new one already exists in " + Path.GetDirectoryName(sFile) + ". Use this?", "Database Already Exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                //Normal situation
                            }
                            else
                            {
                                // A missing template aborts with true before anything is moved, so
                                // the existing database is not lost.
                                if (!File.Exists(sTemplateDatabase))
                                {
                                    ShowUserError("Template database  " + sTemplateDatabase + " not found. Cannot create database", "");
                                    return true;
                                }
                                // Slashes and colons from the short date and time become
                                // underscores so the stamp can sit in a file name; the backup goes
                                // to the program folder, not beside sFile.
                                String f = DateTime.Now.ToShortDateString().Replace('/', '_');
                                f += '_' + DateTime.Now.ToShortTimeString().Replace (':', '_');
                                sBackupFile =  sExeFolder + "\\" + sProgram + "_" + f + ".vdb5" ;
                                // The old file is moved away first so the copy to the same path
                                // does not hit an existing target.
                                File.Move(sFile, sBackupFile);
                                File.Copy(sTemplateDatabase, sFile );
                                return false;
                            }
                        }
                        else  //Version of existing  db  different from new one
                        {
                            //Silent update from command line
                            if (CallingArgs == null)
                            {
                                // Shown only when CallingArgs is null; with command-line arguments
                                // the transform below runs without this prompt.
                                MessageBox.Show ( "Existing database file has different version ("+ sExistingDB + ") from new one (" + DBVersion + "). Database file will be be transformed to new version");
                            }
                            // Receives the version found in the file and the target DBVersion; its
                            // outcome is not checked and the method still returns false.
                            TransformDB(sFile, sExistingDB, Common.DBVersion);
                        }
                    }
                }
                else                     //New databse file not exists
                {
                    // A true (failure) from GetNonAdminFiles is passed straight back; on success
                    // the template is copied, and File.Copy throws into the catch below if it is
                    // still absent.
                    if (GetNonAdminFiles( sExeFolder , sProgram)) return true;
                    File.Copy(sTemplateDatabase, sFile);
                
                }
                return false;
            }
            catch (Exception e)
            {
                // Any exception, including move or copy failures and errors from GetConfig, ends
                // here: logged, shown, and reported as true.
                Common.LogError("Error creating Database " + e.Message , e, "", "Error", true, -1);
                return true;
            }

        }
        /// <summary>
        /// Makes sure the program folder holds the template database plus the manual and FAQ
        /// documents, returning true for any failure. Missing files are downloaded; if the template
        /// is still missing afterwards the user is asked to browse for one.
        /// </summary>
        public static Boolean GetNonAdminFiles (String sExeFolder, String sProgram  )
        {
            //True for error
            String sCurrentFile = "";
            try
            {
                if (!Directory.Exists (sExeFolder)) Directory.CreateDirectory(sExeFolder);
            }
            catch  (Exception e)
            {
                LogError("Error creating folder " + sExeFolder, e, "", "Error", true, -1);
                return true;
            }
            try
            {
                // The download block runs when any of the four files is missing, and inside it
                // each file is fetched only if absent, so existing copies are never overwritten.
                if (!File.Exists(sExeFolder + "FindAlike_Load.vdb5") 
                  || !File.Exists(sExeFolder +  "Caption Pro User Manual.chm")
                  || !File.Exists(sExeFolder + "Caption Pro User Manual.pdf")
                    || !File.Exists(sExeFolder + "Caption Pro FAQs.pdf")

                  )
                {
                    using (WebClient Client = new WebClient())
                    {
                        // sCurrentFile is updated before each download so that the error message names
                        // the file that failed.
                        sCurrentFile = "FindAlike_Load.vdb5";
                        if (!File.Exists(sExeFolder + sCurrentFile)) Client.DownloadFile("https://downloads.example/FindAlike_Load.vdb5", sExeFolder + sCurrentFile);
                        
                        sCurrentFile = "Caption Pro User Manual.chm";
                        if (!File.Exists(sExeFolder + "Caption Pro User Manual.chm")) Client.DownloadFile("https://downloads.example/Caption Pro User Manual.chm", sExeFolder + sCurrentFile);

                        sCurrentFile = "Caption Pro User Manual.pdf";
                        if (!File.Exists(sExeFolder + "Caption Pro User Manual.pdf")) Client.DownloadFile("https://downloads.example/Caption Pro User Manual.pdf", sExeFolder + sCurrentFile);

                        sCurrentFile = "Caption Pro FAQs.pdf";
                        if (!File.Exists(sExeFolder + "Caption Pro FAQs.pdf")) Client.DownloadFile("https://downloads.example/Caption Pro FAQs.pdf", sExeFolder + sCurrentFile);
                    }
                   
                }
            }
            catch (Exception e)
            {
                // sCurrentFile holds the name of the file being fetched when the exception
                // occurred, so the message points at that file.
                LogError("Error copying required file from https://downloads.example/" + sCurrentFile + ". Check that Internet connection available", e, "", "Error", true, -1);
                return true;
            }
            //Now create database
            if (!File.Exists(sExeFolder + "\\FindAlike_Load.vdb5"))
            {
                // Fallback when no template is in the folder: the user picks one, which is copied
                // in with overwrite allowed.
                OpenFileDialog choofdlog = new OpenFileDialog();

                choofdlog.Title = "Browse for template database FindAlike_Load.vdb5";
                choofdlog.Filter = "Template database (FindAlike_Load.vdb5)|FindAlike_Load.vdb5";
                choofdlog.FilterIndex = 1;
                choofdlog.RestoreDirectory= true;
                choofdlog.ReadOnlyChecked = true;
                choofdlog.Multiselect = false;
                choofdlog.InitialDirectory  = @"C:\Users\Public\Documents";
                if (choofdlog.Multiselect) choofdlog.Title = "Select template database FindAlike_Load.vdb5";
                // Restores the normal pointer before the modal dialog, in case a wait cursor was
                // set by the caller.
                Cursor.Current = Cursors.Default;
                if (choofdlog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if (!Directory.Exists(sExeFolder)) Directory.CreateDirectory(sExeFolder);
                        File.Copy(choofdlog.FileName, sExeFolder + "\\FindAlike_Load.vdb5", true);
                    }
                    catch (Exception e)
                    {
                        // A copy failure is only shown, not returned; execution continues to the
                        // copy below, which throws uncaught here if the template is still missing.
                        MessageBox.Show("Error copying template  database   " + choofdlog.FileName + ". " + e.Message);
                    }
                }
                else
                {
                    MessageBox.Show("No template database specified.");
                    // Cancelling the dialog counts as failure.
                    return true;
                }
                if (!Directory.Exists(sExeFolder)) 
                    Directory.CreateDirectory(sExeFolder);
                // Also creates sProgram.vdb5 in the folder from the template; File.Copy without
                // overwrite throws if that file already exists.
                File.Copy(sExeFolder + "FindAlike_Load.vdb5" , sExeFolder + sProgram + ".vdb5" );

            }

            // false means the folder and its files are ready.
            return false;
 
        }
    


        /// <summary>
        /// Reads one extended-properties value of a Word package by its local name, e.g. "Pages"
        /// builds //d:Properties/d:Pages; an absent element gives "". Nothing is caught, so open or
        /// load failures reach the caller.
        /// </summary>
        public static string WDRetrieveAppProperty(string docName, string propertyName)
        {
            string retValue = string.Empty;
            using (WordprocessingDocument document = WordprocessingDocument.Open(docName, false))
            {
                System.Xml.NameTable nt = new System.Xml.NameTable();
                System.Xml.XmlNamespaceManager nsManager =
                    new System.Xml.XmlNamespaceManager(nt);
                // The prefix d is bound to the extended-properties namespace because XPath 1.0
                // cannot match namespaced elements without a prefix.
                nsManager.AddNamespace("d",
                    "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties");

                System.Xml.XmlDocument coreDoc = new System.Xml.XmlDocument(nt);
                coreDoc.Load(document.ExtendedFilePropertiesPart.GetStream());
                string xpathString =
                    string.Format("//d:Properties/d:{0}", propertyName);
                System.Xml.XmlNode node = coreDoc.SelectSingleNode(xpathString, nsManager);
                if (node != null)
                {
                    retValue = node.InnerText;
                }
            }
            return retValue;

        }
        /// <summary>
        /// Reads one core property. Unlike the extended version, propertyName must carry its own
        /// prefix: "dc:title" gives //cp:coreProperties/dc:title, and "dcterms:modified" also works
        /// since cp, dc and dcterms are all registered below.
        /// </summary>
        public static string WDRetrieveCoreProperty(string docName, string propertyName)
        {
            string retValue = string.Empty;

            // Opened read-only, as the property is only read.
            using (WordprocessingDocument document = WordprocessingDocument.Open(docName, false))
            {
                CoreFilePropertiesPart part = document.CoreFilePropertiesPart;

                System.Xml.NameTable nt = new System.Xml.NameTable();
                System.Xml.XmlNamespaceManager nsManager =
                    new System.Xml.XmlNamespaceManager(nt);
                nsManager.AddNamespace("cp",
                    "http://schemas.openxmlformats.org/package/2006/metadata/core-properties");
                nsManager.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
                nsManager.AddNamespace("dcterms", "http://purl.org/dc/terms/");

                System.Xml.XmlDocument coreDoc = new System.Xml.XmlDocument(nt);
                coreDoc.Load(part.GetStream());
                string xpathString =
                    string.Format("//cp:coreProperties/{0}", propertyName);
                System.Xml.XmlNode node = coreDoc.SelectSingleNode(xpathString, nsManager);
                if (node != null)
                {
                    retValue = node.InnerText;
                }
            }
            return retValue;
        }
        /// <summary>
        /// Returns the creator or last-modified-by value from a Word package's core properties.
        /// Several spellings map onto those two fields; any other name is logged as unrecognised
        /// and yields "". A null field or an open error also gives "", so "" does not tell blank
        /// from failed.
        /// </summary>
        public static String GetDocProperty(String sDoc, String sProp)
        {
            String sRet = "";
            try
            {
                using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(sDoc, false))
                {
                    PackageProperties info = wordprocessingDocument.PackageProperties;

                    switch (sProp)
                    {
                        case "Creator":
                        case "Author": { if (info.Creator != null) { sRet = info.Creator.ToString(); } break; }
                        case "Last Edited By":
                        case "LastEditedBy":
                        case "Last Saved By":
                        case "LastSavedBy":
                        case "Last Modified By":
                        case "LastModifiedBy":
                            {
                                if (info.LastModifiedBy != null) { sRet = info.LastModifiedBy.ToString(); } break;
                            }
                        default:
                            {
                                Exception e = new Exception();
                                LogError("GetDocProperty  Unrecognised property error", e, "Unrecognised property " + sProp + " requested", "Error", false, -1);
                                break;
                            }

                    }


                }
                return sRet;
            }
            catch (Exception e)
            {
                LogError("GetDocProperty Error", e, "", "Error", false, -1);
            }
            return "";
        }
        /// <summary>
        /// Spreadsheet counterpart of GetDocProperty, opened with SpreadsheetDocument, with the
        /// same accepted names and "" results.
        /// </summary>
        public static String GetExcelProperty(String sDoc, String sProp)
        {
            String sRet = "";
            try
            {
                using (SpreadsheetDocument wordprocessingDocument = SpreadsheetDocument.Open(sDoc, false))
                {
                    PackageProperties info = wordprocessingDocument.PackageProperties;
                    switch (sProp)
                    {
                        case "Creator":
                        case "Author": { if (info.Creator != null) { sRet = info.Creator.ToString(); } break; }
                        case "Last Edited By":
                        case "LastEditedBy":
                        case "Last Saved By":
                        case "LastSavedBy":
                        case "Last Modified By":
                        case "LastModifiedBy":
                            {
                                if (info.LastModifiedBy != null) { sRet = info.LastModifiedBy.ToString(); } break;
                            }
                        default:
                            {
                                Exception e = new Exception();
                                LogError("GetExcelProperty Unrecognised property error", e, "Unrecognised property " + sProp + " requested", "Error", false, -1);
                                break;
                            }

                    }


                }
                return sRet;
            }
            catch (Exception e)
            {
                LogError("GetExcelProperty Error", e, "", "Error", false, -1);
            }
            return "";

        }
        /// <summary>
        /// Presentation counterpart of GetDocProperty, with the same accepted names and "" results.
        /// </summary>
        public static String GetPptProperty(String sDoc, String sProp)
        {
            String sRet = "";
            try
            {
                using (PresentationDocument wordprocessingDocument = PresentationDocument.Open(sDoc, false))
                {
                    PackageProperties info = wordprocessingDocument.PackageProperties;
                    switch (sProp)
                    {
                        case "Creator":
                        case "Author": { if (info.Creator != null) { sRet = info.Creator.ToString(); } break; }
                        case "Last Edited By":
                        case "LastEditedBy":
                        case "Last Saved By":
                        case "LastSavedBy":
                        case "Last Modified By":
                        case "LastModifiedBy":
                            {
                                if (info.LastModifiedBy != null) { sRet = info.LastModifiedBy.ToString(); } break;
                            }
                        default:
                            {
                                Exception e = new Exception();
                                LogError("GetPptProperty Unrecognised property error", e, "Unrecognised property " + sProp + " requested", "Error", false, -1);
                                break;
                            }

                    }


                }
                return sRet;
            }
            catch (Exception e)
            {
                LogError("GetPptProperty Error", e, "", "Error", false, -1);
            }
            return "";

        }

        /// <summary>
        /// Restarts the launcher using a batch file in the folder given by the ExeDir registry
        /// setting. The batch is written only when absent, so an existing one is run as-is even if
        /// the folder has changed since it was written.
        /// </summary>
        public static void CloseAndRestartFindAlike()
        {
            //Writes (if missing) and runs a batch file that closes and restarts LaunchFindAlike
            try
            {
                String[] SubKeys = new String[1]; //Registry keys to be read
                
                object oValues = RegistryTools.GetSetting("FindAlike", "ExeDir", SubKeys);
                // Only the first element of the converted registry value is used as the folder.
                String sFolder = Global.Common.ToStringArray(oValues)[0];
                String sBat = sFolder + "\\RestartLaunchFindAlike.bat";
                if (!File.Exists(sBat))
                {
                    // The batch force-kills every process with that image name, then starts it
                    // again; the empty quoted string is start's window-title argument, needed
                    // because the program path is itself quoted.
                    String[] lines = { "taskkill /F /im LaunchFindAlike.exe", "start \"\" \"" + sFolder + "\\LaunchFindAlike.exe\"" };
                    System.IO.File.WriteAllLines(sBat, lines);
                }
                if (File.Exists(sBat))
                {
                    Process.Start (sBat ); //Use with care. LaunchFindAlike will be closed and restarted, but this program will continue even though it is not the active foreground. as LaunchFindAlike
                
                }
                else
                {
                    MessageBox.Show("Batch file to close and restart LaunchFindAlike.exe not found at " + sBat);
                }
            }
            catch (Exception e)
            {
                LogError("CloseAndRestartFindAlike", e, "", "Error", true, -1);
            }
        }
        /// <summary>
        /// Deletes and rewrites Restart.bat on every call, then runs it. One branch kills and
        /// restarts the launcher executable; the other kills SetTags.exe and starts it from the
        /// chosen AppData folder. The batch runs in its own command process, so its start line
        /// still runs after taskkill ends the calling program.
        /// </summary>
        public static void CloseAndRestart()
        {
            //For FindAlike closes and restarts LaunchFindAlike
            //For SetTags and  CaptionPro  writes batch file to close and restart SetTags
            try
            {
                String sAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData );
                String sExeFolder = sAppFolder  + "\\" + Common.CallingProgram ;
                // bCaptionPro forces the CaptionPro folder whatever CallingProgram holds.
                if  (bCaptionPro )  sExeFolder = sAppFolder  + "\\CaptionPro";
                String sBat = sExeFolder + "\\Restart.bat";

                if (File.Exists(sBat)) File.Delete(sBat);
                if (CallingProgram == "FindAlike")
                {
         
                    String[] lines = { "taskkill /F /im LaunchFindAlike.exe", "start \"\" \"" + sExeFolder + "\\LaunchFindAlike.exe\"" };
                    System.IO.File.WriteAllLines(sBat, lines);
                }
                else  //SetTags and CaptionPro
                {
                    // When IsSetTags is false, the executable is started from the CaptionPro
                    // folder instead.
                    if  (!IsSetTags ()) sExeFolder = sAppFolder  + "\\CaptionPro" ; //Setting not set yet from update
                    String[] lines = { "taskkill /F /im SetTags.exe", "start \"\" \"" + sExeFolder + "\\SetTags.exe\"" };
                    System.IO.File.WriteAllLines(sBat, lines);
                }

                // Process.Start returns at once; nothing here waits for the batch to finish.
                Process.Start(sBat);
                
            }
            catch (Exception e)
            {
                LogError("CloseAndRestart", e, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Lists share permissions through WMI, one table row per access-control entry: share name,
        /// caption, local path, trustee domain and user, access mask and ACE type. An empty machine
        /// name means the local machine ("."). On any error the stack trace is shown and the rows
        /// gathered so far are returned.
        /// </summary>
        public static DataTable GetSharedFolderAccessRule(string sMachine = "", string username = "", string password = "")
        {
            DataTable dt = new DataTable();



            try
            {
                // Columns added without a type are string columns, so the uint mask and type
                // values below are stored as decimal text.
                dt.Columns.Add("ShareName");
                dt.Columns.Add("Caption");
                dt.Columns.Add("Path");
                dt.Columns.Add("Domain");
                dt.Columns.Add("User");
                dt.Columns.Add("AccessMask");
                dt.Columns.Add("AceType");

                if (sMachine == "") sMachine = ".";
                ConnectionOptions co = new ConnectionOptions();
                // The concatenation is non-empty if either argument is, so a password alone still
                // switches on impersonation with an empty user name.
                if  (username + password != "") {
                    co.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                    co.Username = username;
                    co.Password = password;
                }
                ManagementScope scope = new System.Management.ManagementScope(@"\\" + sMachine + @"\root\cimv2");
                scope.Options = co;
                ObjectQuery qo = new System.Management.ObjectQuery("SELECT * FROM Win32_LogicalShareSecuritySetting");
                ManagementObjectSearcher search = new ManagementObjectSearcher(scope, qo);
                ManagementObjectCollection moc = search.Get();

                foreach (ManagementObject o in moc)
                {

                    string ShareName = (string)o["Name"];
                    string Caption = (string)o["Caption"];
                    string Path = string.Empty;

                    // WQL string literals use backslash escapes, so backslashes are doubled and
                    // single quotes escaped before the name is quoted; a null name becomes "".
                    string sShareNameQuoted = (ShareName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                    ManagementObjectSearcher s2 = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT Path FROM Win32_share WHERE Name = '" + sShareNameQuoted + "'"));
                    // If several Win32_Share rows match, the last Path wins; none leaves Path
                    // empty.
                    foreach (ManagementObject share in s2.Get())
                    {
                        Path = (string)share["Path"];
                    }

                    // GetSecurityDescriptor returns an out-parameter object whose Descriptor
                    // property holds the DACL as an array of ACE objects.
                    ManagementBaseObject result = o.InvokeMethod("GetSecurityDescriptor", null, new InvokeMethodOptions());
                    ManagementBaseObject descriptor = (ManagementBaseObject)result["Descriptor"];
                    ManagementBaseObject[] dacl = (ManagementBaseObject[])descriptor["DACL"];
                    // A null DACL is treated as empty, so that share adds no rows.
                    foreach (ManagementBaseObject ace in dacl ?? new ManagementBaseObject[0])
                    {
                        ManagementBaseObject trustee = (ManagementBaseObject)ace["Trustee"];
                        DataRow row = dt.NewRow();
                        row["ShareName"] = ShareName;
                        row["Caption"] = Caption;
                        row["Path"] = Path;
                        row["Domain"] = (string)trustee["Domain"];
                        row["User"] = (string)trustee["Name"];
                        row["AccessMask"] = (uint)ace["AccessMask"];
                        row["AceType"] = (uint)ace["AceType"];
                        dt.Rows.Add(row);
                        // AcceptChanges after each add marks the row Unchanged, so the returned
                        // table reports no pending changes.
                        dt.AcceptChanges();

                    }

                }


            }
            catch (Exception e)
            {
                MessageBox.Show(e.StackTrace, e.Message);
            }

            return dt;
        }

        /// <summary>
        /// Returns the lowercased text after the last dot, e.g. "Archive.Tar.GZ" gives "gz"; no dot
        /// or a trailing dot gives "". A null argument throws.
        /// </summary>
        public static string GetAfterLastDot(string sIn)
        {
            String sOut = "";
            int Posn = sIn.LastIndexOf('.');
            if (Posn != -1)
                sOut = sIn.Substring(Posn + 1).ToLower();
            return sOut;
        }

        /// <summary>
        /// Picks a text extractor by extension. It returns "" for unsupported types, and also when
        /// nothing was extracted; only the latter is logged, as a warning shown only if
        /// bShowErrors.
        /// </summary>
        public static String ReadFileContent(String sdoc, Boolean bShowErrors)
        {
            //Returns text from file. uses OfficeDoc where possible
            String sContent = "";
            String sExt = Path.GetExtension(sdoc).ToLower();
            // Truncating to four characters folds longer extensions into the shorter cases:
            // ".docx" becomes ".doc", ".xlsm" becomes ".xls", ".pptx" becomes ".ppt", ".dotx"
            // becomes ".dot".
            if (sExt.Length > 4) sExt = sExt.Substring(0, 4);
             Exception e = new Exception();
             switch (sExt)
            {
                case ".dot": // Microsoft Office .dotx
                case ".doc": //
                case ".xls":
                case ".ppt":
                    {
                        // The OfficeText registry value must read exactly "True" to use OfficeDoc;
                        // any other value, or none, uses GetFileContent2.
                        if (NullToEmpty(AppNameKey.GetValue("OfficeText")) == "True")
                        {
                            OfficeDoc OfficeDocument = new OfficeDoc();
                            OfficeDocument.Open(sdoc);
                            sContent = OfficeDocument.GetContent();
                            OfficeDocument.Close();

                        }
                        else
                            sContent = GetFileContent2(sdoc, false, "");
                    }
                    break;
                case ".rtf":
                    sContent = ReadRTF(sdoc);
                    break;
                case ".pdf":
                    sContent = ReadPdfFile(sdoc);
                    break;
                case ".msg":
                    sContent = GetFileContent2(sdoc, false, "");
                    break;
                default:
                    // Unsupported extensions leave here, before the warning, so they are never
                    // logged.
                    return "";

            }
            if (sContent == "")
            {
                LogError("ReadFileContent", e, "No text extracted from  file " + sdoc, "Warning", bShowErrors, -1);
                return "";
            }
            else
                return sContent;
        }
        /// <summary>
        /// Turns an RTF file into plain text by loading it into a RichTextBox and reading its Text.
        /// A missing or unreadable file, or a load error (logged, not shown), gives "".
        /// </summary>
        public static String ReadRTF(String sFile)
        {
            if (!File.Exists(sFile)) return "";
            if (!FileReadAccess(sFile, true)) return "";
            String rtfText = "";
            try
            {
                String FileText = File.ReadAllText(sFile);

                using RichTextBox box = new RichTextBox() { Rtf = FileText };

                // The using declaration disposes the box when the try block ends.
                rtfText = box.Text;
            }
            catch (Exception e)
            {
                Global.Common.LogError("ReadRTF Error", e, "", "Error", false, -1);
            }
            return rtfText;

        }
        /// <summary>
        /// Returns sPath unchanged if nothing exists there; otherwise tries Name(1).ext,
        /// Name(2).ext and so on in the same folder. With Report.docx and Report(1).docx present,
        /// the result is Report(2).docx.
        /// </summary>
        public static String IncrementFileName(String sPath)
        {
            //Increments Filename e.g. ,MyFile(2).docx, ,MyFile(3).docx. in case Output filename already exists
            String sDirectory = Path.GetDirectoryName(sPath);
            String sFilename = Path.GetFileName(sPath);
            String sFilenameBase = Path.GetFileNameWithoutExtension(sPath);
            String sFileExt = Path.GetExtension(sPath);
            Int32 iTry = 1;
            while (File.Exists(sPath))
            {
                sPath = sDirectory + "\\" + sFilenameBase + "(" + iTry.ToString() + ")" + sFileExt;
                iTry++;
                // Candidates (1) to (999) are checked; when all exist the counter passes 1000, the
                // user is told and "" is returned, so callers must handle "".
                if (iTry > 1000)
                {
                    MessageBox.Show("More than 1000 files with same name!");
                    return "";
                }             
            }
            return sPath;
         }

        /// <summary>
        /// FileInfo.Open without a share argument requests exclusive access, so any other open
        /// handle, even a reader's, makes this return true. A missing file raises
        /// FileNotFoundException, an IOException, and is reported as locked too; other exceptions
        /// such as access denied are not caught.
        /// </summary>
        public static Boolean IsFileLocked(string filePath, Boolean bShowErrors)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            FileStream stream = null;

            try
            {
                stream = fileInfo.Open(FileMode.Open, FileAccess.Read);
            }
            catch (IOException iex)
            {
                Exception e = new Exception();
                LogError("File locked", e, iex.Message, "Error", bShowErrors, -1);
                return true;
            }
            finally
            {
                // The probe stream is closed at once so the check itself leaves no lock behind.
                if (stream != null) stream.Close();
            }

            return false;
        }
        /// <summary>
        /// Copies every non-System tag display name from ConceptNames, sorted, into the UserTags
        /// multi-string registry value, replacing the previous list. Returns true on a query error
        /// and false otherwise; an empty result writes an empty list.
        /// </summary>
        public static Boolean StoreUserTagsRegistry()
        {
            String sErrMsg = "";
            DataTable Tags = GetFromDB(sEnvNetwork, "Select ConceptNamesDisplay from ConceptNames where User <> 'System' Order By ConceptNamesDisplay", ref sErrMsg);
            if (sErrMsg != "")
            {
                Exception e = new Exception();
                LogError("Error in StoreUserTagsRegistry getting tags from ConceptNames", e, sErrMsg, "Error", true, -1);
                return true;
            }
             List<String> lstDocsProcessed = new List<string>();
                foreach (DataRow dr in Tags.Rows)
                {
                    // A null display name would throw at ToString, and nothing in this method
                    // catches it.
                    lstDocsProcessed.Add (dr.Field<String>("ConceptNamesDisplay").ToString());//
                }
                string[] arrRegistry = lstDocsProcessed.ToArray();
                AppNameKey.SetValue("UserTags", arrRegistry, RegistryValueKind.MultiString);
                return false;

        }




        /// <summary>
        /// Returns false and sets IllegalCharFound when sTag contains a character invalid in file
        /// names, a comma or a tab; on true the ref argument is left as it was. The list is scanned
        /// in its own order, so for "a,b/c" the reported character is '/', since invalid file-name
        /// characters precede the comma. Commas matter because keyword text is split on commas when
        /// FileKeywords is filled.
        /// </summary>
        public static Boolean CheckLegalTag(String sTag,ref Char IllegalCharFound)
        {

            Char[] IllegalChars1 = System.IO.Path.GetInvalidFileNameChars();
            Char[] IllegalChars2 = { ',', Convert.ToChar(9) }; //do not allow commas or  tabs in tags
            Char[] IllegalChars = IllegalChars1.Concat(IllegalChars2).ToArray();

            foreach (char c in IllegalChars)
            {
                if (sTag.IndexOf(c) != -1)
                {
                    IllegalCharFound = c;
                    return false;
                }

            }
            return true;

        }





        /// <summary>
        /// Extracts the tag text in square brackets just before the extension. For
        /// "Trip[beach,sun].jpg" the backward scan finds "]" before "." and sets the end to 14,
        /// then "[" at 4 sets the start, and Substring(5, 9) gives "beach,sun". A name without such
        /// brackets gives "", and any exception is logged and also gives "".
        /// </summary>
        public static String GetDocTagsName(String sDoc, Boolean bShowMessage = true)
        {
            try
            {
                String sShortname = "";
                String sDocName = Path.GetFileName(sDoc);
                Int32 PosnBoundaryEnd = 0;
                Int32 PosnBoundaryStart = 0;
                Int32 iLength = sDocName.Length;

                for (int ii = iLength - 1; ii >= 0; ii--)
                {
                    if (sDocName.Substring(ii, 1) == ".")
                    {
                        if (sDocName.Substring(ii - 1, 1) == "]")
                        {
                            PosnBoundaryEnd = ii - 1;
                        }
                    }
                    if (PosnBoundaryEnd != 0 && PosnBoundaryStart == 0)
                    {
                        if (sDocName.Substring(ii, 1) == "[")
                        {
                            PosnBoundaryStart = ii;
                        }
                    }
                }
                if (PosnBoundaryEnd != 0 && PosnBoundaryStart != 0)
                {
                    // The length End − Start − 1 leaves both brackets out of the result.
                    sShortname = sDocName.Substring(PosnBoundaryStart + 1, PosnBoundaryEnd - PosnBoundaryStart - 1);
                }

                return sShortname;
            }
            catch (Exception e)
            {
                LogError("GetDocTagsName error", e, "", "Error", bShowMessage, -1);

                return "";
            }
        }

    }


}
