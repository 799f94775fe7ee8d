/*
 * Shared static helpers for a desktop tool that indexes files and Outlook mail. They mirror
 * Outlook folders to .msg files on disk, unpack selected zip entries, open grid rows in Outlook or
 * the associated program, seed default tolerance keys in the registry, and route user errors to a
 * message box or an error stream. Most of them read shared static state kept elsewhere in the
 * partial class, such as sEnv, AppNameKey, LicenseCode, CallingArgs and sErrFile. Failures are
 * mostly caught and passed to LogError rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using VistaDB.Provider;
using Outlook = Microsoft.Office.Interop.Outlook;


namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Recursively saves every mail item in StartFolder as a .msg file under strPath, then
        /// descends into each subfolder with strPath extended by the subfolder name, so the disk
        /// tree mirrors the Outlook tree. Any exception is logged and ends the work for this folder
        /// and all of its subfolders, while sibling folders processed by the caller still run.
        /// </summary>
        private static void ProcessFolder(Outlook.MAPIFolder StartFolder, string strPath)
        {
            try
            {
                
                // When the exclude option is on, a folder whose name matches the configured
                // pattern is skipped along with its whole subtree, before any directory is created
                // for it.
                if (bool.Parse(GetConfig(Common.sEnv, "chkMailExcludeRegex",false)) == true)
                    { if (Common.RegexMatch(StartFolder.Name, Common.GetConfig(Common.sEnv, "txtMailExcludeRegex",false), System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                         return;
                    }
                Directory.CreateDirectory(strPath);

                // Outlook item and folder collections are 1-based, so both loops run from 1 to
                // Count inclusive.
                for (int FolderIndex = 1; FolderIndex <= StartFolder.Items.Count; FolderIndex++)
                {
                    if (StartFolder.Name == "Inbox")
                        Console.WriteLine(FolderIndex + " " + StartFolder.Items[FolderIndex].Subject);
                    if (StartFolder.Items[FolderIndex].Subject.IndexOf("Special") != -1 && System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    if (StartFolder.Items[FolderIndex] is Outlook.MailItem)
                    {
                        Outlook.MailItem oMsg = (Outlook.MailItem)StartFolder.Items[FolderIndex];
                        // The subject length is capped at 250 minus the path length, so the full
                        // name stays near the classic path limit; for example a 40-character path
                        // leaves at most 210 characters for the subject.
                        string sLegalSubject = MakeLegalFileName(oMsg.Subject, 250 - strPath.Length);  // The latest Microsoft Outlook type library has a MailItem class and various other classes like AppointmentItem, ContactItem, etc.
                        string sFileName = strPath + "\\" + sLegalSubject + ".msg";  // Path and file name you need

                        // A second mail with the same subject gets its item index appended, for
                        // example "Status_7.msg", instead of overwriting the first file.
                        if (File.Exists(sFileName))
                            sFileName = strPath + "\\" + sLegalSubject + "_" + FolderIndex + ".msg";
                        oMsg.SaveAs(sFileName, System.Reflection.Missing.Value);
                        // The file's modified time is set to the mail's own modification time, so
                        // later date comparisons reflect the mail and not the moment of export.
                        File.SetLastWriteTime(sFileName, oMsg.LastModificationTime);
                    }
                }
                for (int FolderIndex = 1; FolderIndex <= StartFolder.Folders.Count; FolderIndex++)
                {
                    Outlook.MAPIFolder oFolder = StartFolder.Folders[FolderIndex];
                    string strNewPath = strPath + "\\" + oFolder.Name;
                    ProcessFolder(oFolder, strNewPath);
                }
            }
            catch (Exception e)
            {
                LogError("ExtractFolder", e, "", "Error", false);
            }
    }

        /// <summary>
        /// Extracts only the file entries whose name matches sTextExts or whose extension is msg,
        /// zip or pst while the matching unpack option is "True". Errors are logged and not
        /// rethrown, so a failure can leave some entries already written to outFolder.
        /// </summary>
        public static void ExtractZipFile(string archiveFilenameIn, string outFolder, string password = "", string sTextExts = "")
        {
            try
            {
                ZipFile zf = null;

                try
                {

                    FileStream fs = File.OpenRead(archiveFilenameIn);
                    zf = new ZipFile(fs);

                    if (!String.IsNullOrEmpty(password))
                    {
                        zf.Password = password;     // AES encrypted entries are handled automatically
                    }
                    foreach (ZipEntry zipEntry in zf)
                    {

                        if (!zipEntry.IsFile)
                        {
                            continue;           // Ignore directories
                        }

                        string sFile = zipEntry.Name;
                        string FileExt = Path.GetExtension(zipEntry.Name);
                        // Only the last three characters of the extension are kept, so ".msg"
                        // becomes "msg" and ".docx" becomes "ocx"; the comparisons below are
                        // case-sensitive against lower-case names.
                        if (FileExt.Length >= 3)
                            FileExt = FileExt.Substring(FileExt.Length - 3);
                        bool doExtract = false;

                        if (RegexMatch(zipEntry.Name, sTextExts, System.Text.RegularExpressions.RegexOptions.IgnoreCase)) doExtract = true;
                        if (GetConfig(sEnv, "chkUnpackMsg", false) == "True" && FileExt == "msg") doExtract = true;
                        if (GetConfig(sEnv, "chkUnpackZip", false) == "True" && FileExt == "zip") doExtract = true;
                        if (GetConfig(sEnv, "chkUnpackPst", false) == "True" && FileExt == "pst") doExtract = true;


                        if (doExtract)
                        {
                            string fullZipToPath = Path.Combine(outFolder, zipEntry.Name);
                            // The base folder is made absolute and given a trailing separator, so
                            // "C:\out" cannot be matched by a sibling such as "C:\out2\x"; entries
                            // like "..\x" resolve outside it and are skipped.
                            string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(outFolder) ? "." : outFolder);
                            baseFolder = MakeStringEndWith(baseFolder, Path.DirectorySeparatorChar.ToString());
                            if (!Path.GetFullPath(fullZipToPath).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;           // Entry would land outside the output folder
                            }

                            byte[] buffer = new byte[4096];     // 4K is optimum
                            Stream zipStream = zf.GetInputStream(zipEntry);

                            string directoryName = Path.GetDirectoryName(fullZipToPath);

                            if (directoryName.Length > 0)
                                Directory.CreateDirectory(directoryName);

                            using (FileStream streamWriter = File.Create(fullZipToPath))
                            {
                                StreamUtils.Copy(zipStream, streamWriter, buffer);

                            }
                        }
                    }
                }
                finally
                {
                    if (zf != null)
                    {
                        // Setting IsStreamOwner before Close also closes the FileStream opened
                        // above, which would otherwise stay open.
                        zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                        zf.Close(); // Ensure we release resources
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("ExtractZipFile", ex, "", "Error", false);
            }
        }



        /// <summary>
        /// Appends one tuple per top-level parenthesized span in sIn; nested parentheses stay
        /// inside the outer match through the Open/Close balancing groups, and the final
        /// conditional fails any match left with unclosed groups. Both tuple items hold the same
        /// text: the match from its second character on.
        /// </summary>
        public static void ExtractBetweenParentheses(ref List<System.Tuple<string, string>> L, string sIn)
        {
            Regex pattern = new Regex("\\([^()]*(((?<Open>\\()[^()]*)+((?<Close-Open>\\))[^()]*)+)*(?(Open)(?!))"
            );
            MatchCollection mc = pattern.Matches(sIn);


            foreach (Match m in mc)
            {
                L.Add(new System.Tuple<string, string>(m.Value.Substring(1), m.Value.Substring(1)));
            }
        }


        /// <summary>
        /// Returns the text between the first occurrence of start and the last occurrence of end. A
        /// missing start means the beginning of text, and a missing end means its end. Example:
        /// "a[b]c]d" with "[" and "]" gives start index 2, end index 5, result "b]c". If the last
        /// end lies before the first start, count is negative and Substring throws.
        /// </summary>
        public static string ExtractBetween(string text, string start, string end)
        {
            int startIndex = text.IndexOf(start);

            startIndex = (startIndex == -1) ? 0 : startIndex + start.Length;

            int endIndex = text.LastIndexOf(end);
            if (endIndex == -1)
            {
                endIndex = text.Length;
            }

            int count = endIndex - startIndex;

            return text.Substring(startIndex, count);
        }

        /// <summary>
        /// Looks up the program associated with filePath, passing the name and directory separately
        /// and a 260-character buffer for the result. Codes 2 and 3 are logged; 31 and any other
        /// code below 32 return an empty string quietly.
        /// </summary>
        public static string GetExecutableFile(string filePath)
        {
            StringBuilder buffer = new StringBuilder(260);
            int result = FindExecutable(Path.GetFileName(filePath), Path.GetDirectoryName(filePath), buffer);

            switch (result)
            {
                case 2:
                case 3:
                    Exception ex = new Exception();
                    LogError("Executable file  not found.", ex, filePath, "Error");
                    return "";

                case 31:
                    return "";//SE_ERR_NOASSOC

                default:
                    if (result >= 32) //something was found
                        return buffer.ToString();
                    else
                        return "";
            }
        }
        /// <summary>
        /// Make sure that the tolerance levels are set in the registery or created if not there
        /// </summary>
        public static void SetRegistryToleranceLevels()
        {
            // Opens HKCU\Software for writing and ensures a FindAlike subkey exists; the tolerance
            // keys themselves are written under AppNameKey.
            RegistryKey smkey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey rkKey2 = smkey.CreateSubKey("FindAlike");

            // ToleranceValue is reset to "Tolerance4" on every call, whereas each ToleranceN
            // subkey below is created and filled only when missing, so values a user has already
            // changed are kept.
            AppNameKey.SetValue("ToleranceValue", "Tolerance4");
            RegistryKey rkKey = AppNameKey.OpenSubKey("Tolerance4");
            RegistryKey rkKey2a;

            if (rkKey == null)
            {
                rkKey2a = AppNameKey.CreateSubKey("Tolerance4");

                rkKey2a.SetValue("KeywordsPercent", "1.5");
                rkKey2a.SetValue("MinKeywords", "4");
                rkKey2a.SetValue("MaxKeywords", "10");
                rkKey2a.SetValue("Mismatches", "0");
                rkKey2a.SetValue("UseFirst", "True");
            }
            rkKey = AppNameKey.OpenSubKey("Tolerance3");
            if (rkKey == null)
            {
                rkKey2a = AppNameKey.CreateSubKey("Tolerance3");
                rkKey2a.SetValue("KeywordsPercent", "1.5");
                rkKey2a.SetValue("MinKeywords", "3");
                rkKey2a.SetValue("MaxKeywords", "8");
                rkKey2a.SetValue("Mismatches", "0");
                rkKey2a.SetValue("UseFirst", "True");
            }
            rkKey = AppNameKey.OpenSubKey("Tolerance2");
            if (rkKey == null)
            {
                rkKey2a = AppNameKey.CreateSubKey("Tolerance2");
                rkKey2a.SetValue("KeywordsPercent", "1.5");
                rkKey2a.SetValue("MinKeywords", "3");
                rkKey2a.SetValue("MaxKeywords", "7");
                rkKey2a.SetValue("Mismatches", "1");
                rkKey2a.SetValue("UseFirst", "False");
            }
            rkKey = AppNameKey.OpenSubKey("Tolerance1");
            if (rkKey == null)
            {
                rkKey2a = AppNameKey.CreateSubKey("Tolerance1");
                rkKey2a.SetValue("KeywordsPercent", "1.0");
                rkKey2a.SetValue("MinKeywords", "2");
                rkKey2a.SetValue("MaxKeywords", "5");
                rkKey2a.SetValue("Mismatches", "1");
                rkKey2a.SetValue("UseFirst", "False");
            }
        }


        /// <summary>
        /// With no FormName, any open form whose caption contains FormText counts as loaded; with a
        /// FormName, only an exact Name match counts. Returns on the first hit.
        /// </summary>
        public static bool IsFormLoadedAlready(string FormText, string FormName = "")
        {

            foreach (Form fc in Application.OpenForms)
            {
                if (FormName == "")
                {
                    if (fc.Text.IndexOf(FormText) >= 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (fc.Name == FormName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name with '_', then truncates to
        /// MaxLen characters with a logged warning. For example "Re: Q1?" becomes "Re_ Q1_". A
        /// string of exactly MaxLen characters is also logged, though it keeps its length.
        /// </summary>
        public static string MakeLegalFileName(string sIn, int MaxLen = 5000)
        {
            char[] re = Path.GetInvalidFileNameChars();
            foreach (char str in re)
                sIn = sIn.Replace(str, '_');

            if (sIn.Length >= MaxLen)
            {
                if (sIn.Length >= MaxLen)              //last resort truncate...no data is no better than partial data
                {
                    var ex = new Exception();
                    LogError("MakeLegalFileName", ex, string.Concat("String length ", sIn, " still exceeds ", MaxLen, " after vowel removal. Truncating"), "Warning", false);

                    sIn = sIn.Substring(0, MaxLen);
                }
            }

            return sIn;

        }
        public static string NullToEmpty(string sIn)
        {
            if (string.IsNullOrEmpty(sIn)) return "";
            else return sIn;
        }

        public static bool IsTextFile(string sFile)
        {
            if (RegexMatch(sFile, sTextFileRegex, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                return true;
            else return false;
        }


    
        /// <summary>
        /// Treats both null and any object whose ToString() is empty as empty, for example an empty
        /// string.
        /// </summary>
        public static bool IsObjNullOrEmpty(Object Data)
        {
            if (Data == null)
            {
                return true;
            }
            else
            {
                if (String.IsNullOrEmpty(Data.ToString()))
                    return true;
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Both network roles need LicenseCode above 2; the master is the instance whose sEnv
        /// equals sEnvNetwork.
        /// </summary>
        public static bool IsNetworkMaster()
        {
            if (sEnv == sEnvNetwork && LicenseCode>2)
                return true;
            else
                return false;
        }
        /// <summary>
        /// An empty connection string counts as a VistaDB connection, as does any string containing
        /// ".vdb".
        /// </summary>
        public static bool IsVistaConnection(string sConnection)
        {
            if (sConnection.IndexOf(".vdb") != -1 || sConnection == "")
                return true;
            else return false;
        }



        //client=>connect to master
        //master=>connect to all
        public static bool IsNetworkClient()
        {
            if (sEnv != sEnvNetwork && LicenseCode>2)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True when the first two characters are a drive prefix such as "C:" or a UNC start "\\";
        /// sID must have at least two characters or Substring throws.
        /// </summary>
        public static bool IsFileID(string sID)////=> works both on master and clients
        {
            if (RegexMatch(sID.Substring(0, 2), @"[A-Z]:|[a-z]:|\\\\", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                return true;
            else return false;
        }
        /// <summary>
        /// Connects with the LocalConnection registry value plus dbLogin and sets bDADatabase to
        /// true when the Files table has no AutoSummary column. The using declaration disposes the
        /// connection when the method ends.
        /// </summary>
        public static void SetDBType()
        {
            using VistaDBConnection objConnection = new VistaDBConnection(AppNameKey.GetValue("LocalConnection").ToString() + dbLogin);
            if (!FieldExists(objConnection, "Files", "AutoSummary"))
            {
                bDADatabase = true;
            }
            else
            {
                bDADatabase = false;
            }
        }


        #region Log

        /// <summary>
        /// Appends one entry to w: a header with the current long time and date, the message, and a
        /// dashed separator line.
        /// </summary>
        public static void Log(string logMessage, TextWriter w)
        {
            w.Write("\r\nLog Entry : ");
            w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                DateTime.Now.ToLongDateString());
            w.WriteLine("  :");
            w.WriteLine("  :{0}", logMessage);
            w.WriteLine("-------------------------------");
        }

        #endregion

        #region DIrectoryInfo

        /// <summary>
        /// Appends sEnd unless sIn already ends with it. Example: ("C:\out", "\") gives "C:\out\",
        /// and "C:\out\" is returned unchanged. An empty sEnd returns sIn as is; an empty sIn
        /// returns sEnd.
        /// </summary>
        public static string MakeStringEndWith(string sIn, string sEnd)
        {
            int LenEnd = sEnd.Length;

            if (LenEnd == 0)
                return sIn;

            if (sIn.Length == 0)
                return sEnd;
            if(sIn.Length < LenEnd || sIn.Substring(sIn.Length - LenEnd, LenEnd) != sEnd)
            {
                sIn = sIn + sEnd;
              }

            return sIn;
        }

        #endregion

        /// <summary>
        /// Handles a click on a grid row. In the folder column it opens the Outlook folder or the
        /// disk folder; in the file column it opens the mail or the file with its program. Header
        /// clicks and other columns are ignored, and the wait cursor is reset on every exit path.
        /// </summary>
        public static void ShowFileFolder(DataGridView dg, DataGridViewCellEventArgs e, int FileCol, int FolderCol, int OutlookEntryIDCol, int ExtCol)
        {

            if (e.RowIndex < 0)
                return;
            if (e.ColumnIndex != FileCol && e.ColumnIndex != FolderCol)
                return;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                string sOutlookEntryID = (string)dg[OutlookEntryIDCol, e.RowIndex].Value;
                string sFile = (string)dg[FileCol, e.RowIndex].Value;
                string sFolder = (string)dg[FolderCol, e.RowIndex].Value;
             
                if (e.ColumnIndex == FolderCol)
                {

                    if (sOutlookEntryID != "")
                    {
                        // Outlook's install directory comes from the App Paths registry entry; a
                        // missing key or value becomes "" through NullToEmpty and stops the action
                        // with a logged error.
                        string sPath = NullToEmpty(Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\OUTLOOK.EXE")?.GetValue("Path"));
                        if (sPath == "")
                        {
                            var ex2 = new System.Exception("Could not locate Outlook.exe.");
                            LogError("dg_CellClick Error", ex2, "", "Error");
                            Cursor.Current = Cursors.Default;
                           
                            return;
                        }
                       

                        ProcessStartInfo info = new ProcessStartInfo();
                        info.Verb = "Open";
                        info.FileName = sPath + "\\Outlook.exe";
                        string beforeLastBackslash = sFolder.Substring(0,sFolder.LastIndexOf("\\"));
                        string afterLastBackslash = sFolder.Substring(sFolder.LastIndexOf("\\") + 1);
                        // Forward slashes in the folder path are encoded as %2F for the outlook:
                        // URL passed to the /select switch.
                        string sFolderReplace = sFolder.Replace("/", "%2F");
                        info.Arguments = "/select \"outlook:\\\\" + sFolderReplace;

                        info.UseShellExecute = false;
                        Process.Start(info);
                        Cursor.Current = Cursors.Default;
                        return;
                    }
                    // A row with no entry ID is a disk folder, which the shell opens directly.
                    System.Diagnostics.Process.Start(sFolder);


                }

                if (e.ColumnIndex == FileCol)
                {
                    if (sOutlookEntryID != "")
                    {
                        Microsoft.Office.Interop.Outlook.Application app = new Outlook.Application();
                        Microsoft.Office.Interop.Outlook.NameSpace ns = app.GetNamespace("MAPI");
                        // The item is looked up inside the store that holds sFolder, so
                        // GetItemFromID gets both the entry ID and that store's ID.
                        object aFolder = GetFolder(app, sFolder).StoreID;
                        try
                        {
                            dynamic oMail = ns.GetItemFromID(sOutlookEntryID, aFolder);
                            if (oMail is Outlook.MailItem)
                            {
                                Outlook.MailItem mail = (Outlook.MailItem)ns.GetItemFromID(sOutlookEntryID, aFolder);
                                mail.Display();
                            }
                        }
                        catch (Exception err)
                        {
                            LogError("Error accessing MailItem", err, "EntryID " + sOutlookEntryID + " not found in " + sFolder, "Warning");
                            
                        }

                        Cursor.Current = Cursors.Default;
                        return;
                    }
                    string sFileName = sFolder + "\\" + sFile;
                    string sExt = ((string)dg[ExtCol, e.RowIndex].Value);
                    // Saved .msg files are opened by association without the existence and program
                    // lookups below.
                    if (sExt.ToLower() == "msg")
                    {
                        System.Diagnostics.Process.Start(sFileName);
                        Cursor.Current = Cursors.Default;
                        return;
                    }
                    if (!File.Exists(sFileName))
                    {
                        MessageBox.Show("File " + sFileName + " not found. Folder or file may have been renamed or removed");
                        Cursor.Current = Cursors.Default;
                        return;
                    }
                    // When no associated program is found, the file is still started by shell
                    // association after a message; otherwise the program is started directly with
                    // both paths quoted so spaces survive.
                    string sPath = GetExecutableFile(sFileName);
                    if (sPath == "")
                    {
                        MessageBox.Show("GetExecutableFile error - starting file by association");
                        System.Diagnostics.Process.Start(sFileName);
                        Cursor.Current = Cursors.Default;
                    }
                    else
                    {

                        ProcessStartInfo info = new ProcessStartInfo();
                        info.Verb = "Open";
                        info.FileName = "\"" + sPath + "\"";
                        info.Arguments = "\"" + sFileName + "\"";
                        info.UseShellExecute = false;
                        Process.Start(info);
                    }


                    Cursor.Current = Cursors.Default;


                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                LogError("Error in ShowFileFolder ", ex);
            }
        }


        /// <summary>
        /// Returns the mail with the given entry ID from the default session, or null when the item
        /// is not a MailItem or the lookup throws, in which case the error is logged.
        /// </summary>
        public static Outlook.MailItem GetMailItemfromEntryID(string sEntryID)
        {
            Outlook.Application app = new Outlook.Application();
            Outlook.NameSpace ns = app.GetNamespace("MAPI");
            try
            {
                dynamic oMail = ns.GetItemFromID(sEntryID);
                if (oMail is Outlook.MailItem)
                {
                    Outlook.MailItem mail = (Outlook.MailItem)ns.GetItemFromID(sEntryID);
                    return mail;
                }
            }
            catch (Exception ex)
            {
                LogError("Error accessing Outlook MailItem", ex, "EntryID " + sEntryID + " not found");
            }
            return null;
        }

        public static string GetApplicationName()
        {
            // The name is the text before the first dot of the domain's friendly name, so
            // "Tool.exe" gives "Tool".
            return AppDomain.CurrentDomain.FriendlyName.Split(new char[] { '.' })[0];
        }

        /// <summary>
        /// Rebuilds the caption character by character and returns the result; on an exception the
        /// caption is logged and returned as given.
        /// </summary>
        public static string UnicodeDisplay(string sCaption)
        {
            try
            {
                string sUni = "";
                foreach (char c in sCaption)
                {
                    sUni = sUni + c.ToString();
                }

                return sUni;
            }

            catch (Exception ex)
            {
                LogError("UnicodeDisplay Error", ex);
                return sCaption;
            }
        }

        /// <summary>
        /// Finds a free name by inserting a counter before the extension. Example: if "report.txt"
        /// exists it tries "report(1).txt", then replaces "(1)" with "(2)", and so on. A name
        /// without an extension gets the counter appended, as "notes(1)".
        /// </summary>
        public static string getNextFileName(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            int i = 0;
            while (File.Exists(fileName))
            {
                if (i == 0)
                    fileName = extension == "" ? fileName + "(" + ++i + ")" : fileName.Replace(extension, "(" + ++i + ")" + extension);
                else
                    fileName = fileName.Replace("(" + i + ")" + extension, "(" + ++i + ")" + extension);
            }
            return fileName;
        }

        public static bool IsFileReadOnly(string FileName)
        {
            FileInfo fi = new System.IO.FileInfo(FileName);
            return fi.IsReadOnly;
        }

        /// <summary>
        /// With no calling arguments, or arguments when IsWebApp() is false, the message is shown
        /// in a message box. Otherwise it is appended to sErrFile, or written to standard error
        /// when sErrFile is empty, and the process then ends with exit code 0.
        /// </summary>
        public static void ShowUserError(string sMsg, string sCaption = "")
        {

            if (Common.CallingArgs == null)
            {
                System.Windows.Forms.MessageBox.Show(sMsg, sCaption); //window starts program
            }
            else if (Common.CallingArgs.GetUpperBound(0) == -1 || IsWebApp()==false) //-1 means no args
            {
                System.Windows.Forms.MessageBox.Show(sMsg, sCaption);

            }
            else
            {
                LogMessageToFile("sErrFile " + sErrFile + " contains " + sMsg);
                if (sErrFile != "")
                {
                    // The writer opens in append mode, so messages from earlier runs stay in the
                    // error file.
                    StreamWriter stderr = new System.IO.StreamWriter(sErrFile, true);
                    Console.SetError(stderr);
                    Console.Error.Write(sMsg);
                    stderr.Close();
                }
                else
                    Console.Error.Write(sMsg); //can't see output from console app

                Environment.Exit(0);
            }
        }
    }
}
