/*
 * Extracts plain text from documents and provides helpers for the code around that extraction. PDF
 * text comes from iTextSharp or an external extractor, PowerPoint and Word text from Office
 * automation, message bodies from Outlook, and other formats from an IFilter reader or an external
 * IFilter extractor. Concept and keyword results are parsed as well: ExtractResults passes concept
 * names to GetValidConcepts, which uses ParentConceptsExist and RemoveParentConcepts to keep only
 * the deepest concepts of each path. The Office readers record process ids before starting and
 * after quitting, in fields both of them use, and kill the instance they started through KillProc,
 * while the external-process methods exchange results through Out.txt and Err.txt in the
 * executable directory. Smaller helpers count processes and DataGridView rows, test file locks,
 * delete files and folders, derive a mapi entry id, and open a saved SQL Server view and
 * connection.
 */
using System;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using VistaDB;
using Microsoft.Office.Interop.PowerPoint;
using System.Net.Mail;
using ICSharpCode.SharpZipLib.Zip;
using IFilterTextReader;
using System.Management;
using System.Collections;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Loads the result XML and fills the three ref outputs. Keywords are the texts of every
        /// child of /K3Results/Keywords, and concepts are the ConceptResult names filtered by
        /// GetValidConcepts. Malformed XML makes LoadXml throw to the caller.
        /// </summary>
        public static void ExtractResults(string psResults, Hashtable poExcludedKeywords, ref string psConcepts, ref string psKeywords, ref string psDescription )
        {
        XmlDocument oDoc = new XmlDocument();
        oDoc.LoadXml(psResults);

        // The ref outputs are overwritten, not appended to, so whatever the caller passed in is
        // discarded.
        psConcepts = "";
        psKeywords = "";
        psDescription = "";

        // Used as a set of concept names; every value stored is null.
        Hashtable oConcepts = new Hashtable();

        if (psDescription.Length == 0)
            psDescription = "No description generated."; 

        if (oDoc.SelectSingleNode("/K3Results/Keywords") != null)
        {
            foreach (XmlNode oNode in oDoc.SelectSingleNode("/K3Results/Keywords").ChildNodes)
            {
                // Each keyword is followed by ";", so keywords "a" and "b" give "a;b;" with a
                // trailing separator.
                psKeywords = psKeywords + oNode.InnerText + ";";
            }
        }

        if (oDoc.SelectSingleNode("/K3Results/Concepts") != null)
        {
            foreach (XmlNode oNode in oDoc.SelectNodes("/K3Results/Concepts/ConceptResult/Name"))
            {
                // Hashtable.Add throws ArgumentException on a repeated key, so a result listing
                // the same concept Name twice makes the whole call throw.
                oConcepts.Add(oNode.InnerText, null);
            }
        }

        psConcepts = GetValidConcepts(oConcepts);
        }
        /// <summary>
        /// Keeps only the leaf concepts of fully present paths and returns them each followed by
        /// ";". Keys are sorted so that a parent such as "A" comes before "A/B": the parent is
        /// added first and then removed when its child is accepted. Example:
        /// {"A","A/B","A/B/C","X/Y"} gives "A/B/C;" because "X/Y" lacks its parent "X". If nothing
        /// qualifies the result is null, not "". Output order follows Hashtable enumeration, not
        /// the sort.
        /// </summary>
        private static string GetValidConcepts(Hashtable poConcepts)
        {
        Hashtable oValidConcepts = new Hashtable();
        string sValidConcepts = null;
        string[] aKeys = new string[poConcepts.Keys.Count];

        poConcepts.Keys.CopyTo(aKeys, 0);
        Array.Sort(aKeys);

        foreach (string sConcept in aKeys)
        {
            if (ParentConceptsExist(poConcepts, sConcept))
            {
                oValidConcepts.Add(sConcept, null);
                RemoveParentConcepts(oValidConcepts, sConcept); 
            }
        }

        foreach (string sConcept in oValidConcepts.Keys)
        {
            sValidConcepts = sValidConcepts + sConcept + ";";
        }

        return sValidConcepts;
        }
        /// <summary>
        /// Walks up the "/"-separated path by cutting at the last "/" and requires each shorter
        /// prefix to be a key, then checks that the top-level one is a key. Example: "A/B/C" checks
        /// "A/B", then "A", then that "A" is a key. A leading "/" gives lastIndex 0, so such a name
        /// is treated as top level.
        /// </summary>
        private static bool ParentConceptsExist(Hashtable poConcepts, string psConcept)
        {
        int lastIndex = 0;
        string sChildConcept = null; 

        lastIndex = psConcept.LastIndexOf("/");

        if (lastIndex > 0)
        {
            sChildConcept = psConcept.Substring(0, lastIndex);

            if (!poConcepts.ContainsKey(sChildConcept))
            {
                return false;
            }
            else
            {
                return ParentConceptsExist(poConcepts, sChildConcept);
            }
        }
        else 
        {
            return poConcepts.ContainsKey(psConcept);
        }
        }

        /// <summary>
        /// Removes every proper prefix of the path from the set, deepest first. Hashtable.Remove
        /// ignores absent keys, so missing ancestors do no harm.
        /// </summary>
        private static void RemoveParentConcepts(Hashtable poConcepts, string psConcept)
        {
        int lastIndex = 0;
        string sChildConcept = null; 

        lastIndex = psConcept.LastIndexOf("/");

        if (lastIndex > 0)
        {
            sChildConcept = psConcept.Substring(0, lastIndex);
            poConcepts.Remove(sChildConcept);

            RemoveParentConcepts(poConcepts, sChildConcept);
        }
        }

        public static string GetConcepts(string sResults, int nResults)
        {
        try
        {
            List<string> oConceptNames = new List<string>();
            List<double> oConceptScores = new List<double>();

            MatchCollection matches;
            // Without RegexOptions.Singleline, ".*?" does not cross line breaks, so a Name whose
            // text spans lines is not matched. The lazy quantifiers keep each match to one
            // element.
            string sPattern = @"<Name.*?>(.*?)<\/Name>";
            matches = Regex.Matches(sResults, sPattern);

            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                    oConceptNames.Add(match.Groups[1].ToString());
            }
            else return "";

            sPattern = @"<Score.*?>(.*?)<\/Score>";
            matches = Regex.Matches(sResults, sPattern);

            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                    oConceptScores.Add(Convert.ToDouble(match.Groups[1].ToString()));
            }

            var myList = new List<KeyValuePair<string, double>>();
            for (int n = 0; n < oConceptNames.Count; n++)
            {
                // The nth Name is paired with the nth Score. Running past the end of the score
                // list throws and ends in the catch.
                myList.Add(new KeyValuePair<string, double>(oConceptNames[n], oConceptScores[n]));
            }

            // Sorts by score, highest first. List.Sort is not stable, so names with equal scores
            // may come out in either order.
            myList.Sort((a, b) => b.Value.CompareTo(a.Value));
            
            string sConcepts = "";
            // Names are added only while n is inside the list, so asking for more results than
            // exist returns all of them.
            for (int n = 0; n < nResults; n++)
            {
                if(n<myList.Count)
                {
                sConcepts = sConcepts + myList[n].Key + ",";
                }
            }

            // Drops the trailing comma. When nothing was added the string is empty, and Substring
            // with length -1 throws, which the catch turns into "".
            return sConcepts.Substring(0, sConcepts.Length - 1);
            }
            catch (Exception ex)
            {
            LogError("GetConcepts", ex, "", "Error");
            return "";
            }
        }
        /// <summary>
        /// Collects every String element's text in document order and joins them with commas. No
        /// matches returns "" directly, and any exception is logged and also returns "".
        /// </summary>
        public static string GetKeywords(string sResults)
        {
        try
        {
            string sKeywords = "";

            List<string> oKeywords = new List<string>();

            MatchCollection matches;
            string sPattern = @"<String.*?>(.*?)<\/String>";
            matches = Regex.Matches(sResults, sPattern);

            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                    oKeywords.Add(match.Groups[1].ToString());
            }
            else return "";

            for (int n = 0; n < oKeywords.Count; n++)
            {
                sKeywords = sKeywords + oKeywords[n] + ",";
            }

            return sKeywords.Substring(0, sKeywords.Length - 1);
            }
            catch (Exception ex)
            {
                LogError("GetKeywords", ex, "", "Error");
                return "";
            }
        }
        /// <summary>
        /// Orders KeyValuePair items by value, highest first, the same order as the lambda used in
        /// GetConcepts.
        /// </summary>
        private static int Compare1(KeyValuePair<string, double> a, KeyValuePair<string, double> b)
        {
            return b.Value.CompareTo(a.Value);
        }
        /// <summary>
        /// Process.GetProcessesByName expects the name without ".exe". Only processes in the
        /// caller's own session are counted, so instances run by other logged-on users are ignored.
        /// </summary>
        public static int ProcessesRunning(string sProc)
        {
            Process[] aProcesses = Process.GetProcessesByName(sProc);
            int iProcCount = 0;
            // Number of same processes running.
            if (aProcesses.Count() > 0)
            {
                int iProcSessionID = Process.GetCurrentProcess().SessionId;

                foreach (Process proc in aProcesses)
                {
                    // We are only interested if it is running under the local user session
                    if (proc.SessionId == iProcSessionID)
                        iProcCount++;
                }
            }
            return iProcCount;
        }
        /// <summary>
        /// Applies the same session filter as ProcessesRunning but stops at the first match.
        /// </summary>
        public static bool ProcessRunning(string sProc)
        {
            Process[] aProcesses = Process.GetProcessesByName(sProc);
            // Check for the existence of same processes.
            if (aProcesses.Count() > 0)
            {
                int iProcSessionID = Process.GetCurrentProcess().SessionId;

                foreach (Process proc in aProcesses)
                {
                    // We are only interested if it is running under the local user session
                    if (proc.SessionId == iProcSessionID)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Compares names case-insensitively and, unlike the two methods above, across all
        /// sessions, killing every match. Process.Kill throws if a process cannot be ended, which
        /// stops the loop and reaches the caller.
        /// </summary>
        public static void KillProc(string sProc)
        {
            Process[] procs = Process.GetProcesses();

            foreach (Process proc in procs)
            {
                if (proc.ProcessName.ToLower() == sProc.ToLower())
                {
                    proc.Kill();
                }
            }
         }
        /// <summary>
        /// Scans all running processes for the id. Ids are unique among running processes, so at
        /// most one is killed, and an unknown id does nothing.
        /// </summary>
        public static void KillProc(int iPID)
        {
            Process[] procs = Process.GetProcesses();

            foreach (Process proc in procs)
            {
                if (proc.Id == iPID)
                {
                    proc.Kill();
                }
            }
        }
        /// <summary>
        /// Extracts text page by page with iTextSharp. Pages are numbered from 1, so the loop runs
        /// up to NumberOfPages inclusive. A missing file returns "" instead of throwing.
        /// </summary>
        public static string ReadPdfFile(string fileName)
        {
            StringBuilder text = new StringBuilder();

            if (File.Exists(fileName))
            {
                PdfReader pdfReader = new PdfReader(fileName);

                for (int page = 1; page <= pdfReader.NumberOfPages; page++)
                {
                    // A fresh strategy for each page stops text read from earlier pages from
                    // carrying over, because a strategy accumulates what it reads.
                    ITextExtractionStrategy its = new iTextSharp.text.pdf.parser.SimpleTextExtractionStrategy();

                    string s = PdfTextExtractor.GetTextFromPage(pdfReader, page, its);
                    // This converts the page text from the string's own UTF-16 to UTF-8 and back
                    // to a string, so every character is kept.
                    s = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(s)));
                    text.Append(s);
                }

                pdfReader.Close();
            }

            return text.ToString();
        }
        /// <summary>
        /// Creates a new automation object by class id, opens the file and joins the text of every
        /// text-bearing shape on every slide, with a space after each, before quitting. POWERPNT
        /// process ids are taken before the start and after the quit, so the instance this call
        /// created can be found and killed if it is still running. The ids are kept in the fields
        /// lst1, lst2 and pId, which ReadWordDoc also uses.
        /// </summary>
        public static string ReadPowerPoint(string sdoc)
        {
            lst1 = Process.GetProcessesByName("POWERPNT").Select(p => p.Id);

            Microsoft.Office.Interop.PowerPoint.Application ppApp = (Microsoft.Office.Interop.PowerPoint.Application)Activator.CreateInstance(
                        Type.GetTypeFromCLSID(new Guid("91493441-5A91-11CF-8700-00AA0060263B")));
            ppApp.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
            Presentations ppPresSet = ppApp.Presentations;
            _Presentation ppPres;

            // In PowerPoint's Open signature these flags are ReadOnly false, Untitled false and
            // WithWindow true.
            ppPres = ppPresSet.Open(sdoc, Microsoft.Office.Core.MsoTriState.msoFalse,
                Microsoft.Office.Core.MsoTriState.msoFalse,
                Microsoft.Office.Core.MsoTriState.msoTrue);

            string sText = "";
            // Slides and Shapes are 1-based COM collections, hence the i + 1.
            for (int i = 0; i < ppPres.Slides.Count; i++)
            {
                foreach (Shape shp in ppPres.Slides[i + 1].Shapes)
                {
                    if (shp.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                    {
                        if (shp.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            Microsoft.Office.Interop.PowerPoint.TextRange txtRange = shp.TextFrame.TextRange;
                            string strText = txtRange.Text;

                            sText = sText + strText + " ";
                        }
                    }
                }
            }

            ppPres.Close();
            ppApp.Quit();

            lst2 = Process.GetProcessesByName("POWERPNT").Select(p => p.Id);
            // New ids are those in the after list that are absent from the before list, so an
            // instance that was already running before the call is never picked.
            pId = lst2.Cast<int>().Where(i2 => !lst1.Cast<int>().Select(i1 => i1).Contains(i2));

            try
            {
                // More than one new id means other instances appeared during the call. Only the
                // first one is killed; the others are just logged.
                if (pId.Count() > 1)
                {
                    Exception ex = new Exception();
                    LogError("More than one instance of PowerPoint Created in ReadPowerPoint", ex);
                }

                // If no new id exists, First throws and the catch logs it, and the text is still
                // returned.
                KillProc(pId.First());
            }

            catch (Exception ex)
            {
                LogError("Error closing created PowerPoint Instance", ex);
            }


            return sText;

        }
        /// <summary>
        /// Runs the same launch, read, quit and kill-the-new-instance sequence as ReadPowerPoint,
        /// but for Word. Paragraph texts are joined with no separator. The text of each paragraph
        /// range ends with its paragraph mark, so paragraph breaks survive as carriage returns.
        /// </summary>
        public static string ReadWordDoc(string strFilePath)
        {
            string wordDoc = "";

            lst1 = Process.GetProcessesByName("WINWORD").Select(p => p.Id);

            Microsoft.Office.Interop.Word.Application wordApp = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(
            Type.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));

            object strPath = strFilePath;

            // Missing.Value tells COM to use its default for each optional argument it fills.
            object nullobject = System.Reflection.Missing.Value;
            object paramVisible = true;
            

            // The third positional argument of Documents.Open is ReadOnly, so the document opens
            // read-only, whatever the variable's name suggests.
            Microsoft.Office.Interop.Word.Document doc = wordApp.Documents.Open(ref strPath, ref nullobject, ref paramVisible,
                ref nullobject, ref nullobject, ref nullobject, ref nullobject, ref nullobject,
                    ref nullobject, ref nullobject, ref nullobject, ref nullobject, ref nullobject,
                    ref nullobject, ref nullobject, ref nullobject);

            int count = 1;
            // The loop variable is not read. The paragraph is fetched again through the 1-based
            // counter, which stays in step with the enumeration.
            foreach (Microsoft.Office.Interop.Word.Paragraph para in doc.Paragraphs)
            {
                try
                {
                    wordDoc = wordDoc + doc.Paragraphs[count].Range.Text;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                count++;
            }

            ((Microsoft.Office.Interop.Word._Application)wordApp).Quit(ref nullobject, ref nullobject, ref nullobject);
            
            lst2 = Process.GetProcessesByName("WINWORD").Select(p => p.Id);
            pId = lst2.Cast<int>().Where(i2 => !lst1.Cast<int>().Select(i1 => i1).Contains(i2));

            try
            {
                if (pId.Count() > 1)
                {
                    Exception ex = new Exception();
                    LogError("More than one instance of Winword Created in ReadWordDoc", ex);
                }

                KillProc(pId.First());

            }

            catch (Exception ex)
            {
                LogError("Error closing created Word Instance", ex);
            }

            return wordDoc;
        }
        /// <summary>
        /// Counts rows whose Visible flag is set, including the new-row placeholder when it is
        /// visible. On error it logs and returns the count reached so far.
        /// </summary>
        public static int GetDGRowsShown(DataGridView dg)
        {
        int iCount = 0;

        try
        {
            int n = dg.Rows.Count;

            for (int m = 0; m < n; m++)
            {
                if (dg.Rows[m].Visible) iCount++;
            }
        }

        catch (Exception ex)
        {
            LogError("GetDGRowsShown", ex);
        }

        return iCount;
        }
        /// <summary>
        /// Normalises the URL to a backslash path and lets GetLongFolderName produce the value
        /// whose first four characters select the case. For a "mapi" value longer than 6
        /// characters, the entry id is taken from the original URL and passed through
        /// ProcessHangul. Every other case returns "".
        /// </summary>
        public static string GetOutlookEntryID(string sURL)
        {
            string sURLID = "";  /* ShowSearchInEx url processing */
            string sRet = "";
            try
            {
                string sMapiPath = sURL.Replace("mapi://", "mapi:/");  //URL string Inconsistent
                sMapiPath = sMapiPath.Replace("/", "\\");
                sURLID = GetLongFolderName(sMapiPath, '\\');
            }
            catch (Exception ex)
            {
                LogError("ShowSearchInEx process mapi and fwd slash", ex, "", "Error", false);
            }

            // An sURLID shorter than 4 characters, for example after the catch above left it
            // empty, goes to the default case.
            switch (sURLID.Length < 4 ? sURLID : sURLID.Substring(0, 4))
            {
                case "file":
                    break;

                case "mapi":
                    if (sURLID.Length > 6)
                    {
                        string EntryID = "";
                        if (sURL.IndexOf("/at=") == -1) //no attachment
                        {
                            int i = sURL.LastIndexOf('/');
                            EntryID = sURL.Substring(i + 1);
                        }
                        else
                        {
                            int i = sURL.LastIndexOf('/');
                            string sAtt = sURL.Substring(0, i);
                            i = sAtt.LastIndexOf('/');
                            EntryID = sAtt.Substring(i + 1);
                        }
                        sRet = ProcessHangul(EntryID);
                    }

                    break;

                default:
                    break;
            }
            return sRet;
        }
        /// <summary>
        /// Counts visible rows whose SelCol cell converts to true. By default the last row is
        /// skipped as the new-row placeholder, and bIncludeNew counts it too. A null cell counts as
        /// false. A value Convert.ToBoolean cannot handle throws, and the count so far is logged
        /// and returned. With no rows and the default, n is -1 and the loop does not run.
        /// </summary>
        public static int GetDGSelRowsShown(DataGridView dg, int SelCol, bool bIncludeNew = false)
        {
            int iCount = 0;

            try
            {
                int n = dg.Rows.Count;
                if(!bIncludeNew) n--; // Count removes the last empty row

                for (int m = 0; m < n; m++)
                {
                    if (dg.Rows[m].Visible)
                    {
                        if (Convert.ToBoolean(dg.Rows[m].Cells[SelCol].Value))
                            iCount++;
                    }
                }
            }

            catch (Exception ex)
            {
                LogError("GetDGRowsShown", ex);
            }

            return iCount;
        }
        /// <summary>
        /// Reads text through the IFilter-based FilterReader, or for Outlook message files returns
        /// the mail body through OpenSharedItem. An extension shorter than four characters
        /// including the dot, such as ".js" or none, returns "". Only the first four characters are
        /// compared, case-sensitively, so ".msgx" takes the Outlook route and ".MSG" does not. Read
        /// errors are logged and yield "".
        /// </summary>
        public static string GetFileContent(string sFilePath, bool bShowError = false)
        {
            FileInfo fifPath = new FileInfo(sFilePath);
            if (fifPath.Extension.Length < 4) return ""; // invalid or no extension - can't be processed

            string sExt = fifPath.Extension.Substring(0, 4);
            string sText = "";

            if (sExt != ".msg") //Not Outlook email attachments
            {
                try
                {
                    using (TextReader reader = new FilterReader(sFilePath))
                    {
                        sText = reader.ReadToEnd();
                    }
                }
                catch (System.Exception ex)
                {
                    LogError("Error getting text", ex, " from " + sFilePath, "Error", bShowError);                   
                }
            }
            else // Outlook email attachments
            {
                // Creating the Outlook objects happens outside the try, so a failure here reaches
                // the caller.
                Microsoft.Office.Interop.Outlook.Application outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.NameSpace outlookNs = outlookApp.GetNamespace("MAPI");

                try
                {
                    Object file = outlookNs.OpenSharedItem(sFilePath);

                    // An item that is not a mail item makes this cast throw into the catch. A null
                    // item skips the block, and the text stays empty.
                    if ((Microsoft.Office.Interop.Outlook.MailItem)file != null)
                    {
                        Microsoft.Office.Interop.Outlook.MailItem mail = (Microsoft.Office.Interop.Outlook.MailItem)file;
                        sText = mail.Body;
                    }
                }
                catch (System.Exception ex)
                {
                    LogError("Error processing msg file", ex, " " + sFilePath, "Error", false);
                }
            }
            return sText;
        }
        /// <summary>
        /// Tries to open the file with the requested access and closes it at once; any IOException
        /// reports true. FileNotFoundException and DirectoryNotFoundException derive from
        /// IOException, so a missing file also reports as locked. Other exceptions, such as
        /// UnauthorizedAccessException, reach the caller.
        /// </summary>
        public static bool FileIsLocked(string filename, FileAccess file_access)
        {
            // References to filepath in makecopy.exe may cause lock
            try
            {
                // This call seems to work with attachments that are open in preview.
                var fileStream = new FileStream(filename, FileMode.Open, file_access);
                fileStream.Close();
                return false;
            }
            catch (IOException)
            {
                return true; //file is in use
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Runs an external extractor as a child process and reads its output file: a PDF extractor
        /// for ".pdf" and an IFilter extractor for every other extension. Both write Out.txt, and
        /// the IFilter one also writes Err.txt, in the executable directory. That directory is
        /// ExePath or, when ExePath is empty, the ExeDir setting read through RegistryTools. A
        /// polling loop kills the child after too much CPU or wall time and stores the estimated
        /// seconds in TextExtractDuration. Exceptions are logged and return "".
        /// </summary>
        public static string GetFileContent2(string sFilePath, bool bShowError = false, string ExePath = "")
        {
            string sText = "";

            try
            {
                FileInfo fifPath = new FileInfo(sFilePath);
                if (fifPath.Extension.Length < 4) return ""; // invalid or no extension - can't be processed

                string sExt = fifPath.Extension.Substring(0, 4);
                string sFormat = fifPath.Extension;
                fifPath = null;
                                
                Exception ex = new Exception();
                float flSecs = 0; // Total time fo extraction - for audit
                int sleeptime = 200;
                double MaxCPU = 5000; // Max Allowable CPU Time for IFilter

                // The comparison is exact and case-sensitive, so ".PDF" goes to the IFilter
                // branch.
                if (sFormat == ".pdf")
                {
                    string[] spath = new string[1];
                    string sExeDir = ExePath;
                    if (ExePath == "")
                    {
                        object dir = RegistryTools.GetSetting("FindAlike", "ExeDir", spath);
                        sExeDir = ToStringArray(dir)[0];
                    }
                    string sExtractor = sExeDir + "\\pdftotext.exe";

                    // A missing extractor shows a message box and returns "" without writing to
                    // the log.
                    if (!File.Exists(sExtractor))
                    {
                        ex = new Exception();
                        string errmsg = "pdftotext.exe executable not found in " + sExeDir + " ." ;
                        if(ExePath == "") errmsg += "Ensure that FindAlike is installed before FindAlike Office";
                        MessageBox.Show(errmsg, "Error Extracting Text");
                        return sText;
                    }

                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.Verb = "OpenAsReadOnly";
                    startInfo.CreateNoWindow = true;
                    startInfo.FileName = sExtractor.Replace('\\', Path.DirectorySeparatorChar);
                    // Quoting keeps paths with spaces intact. The separator replacement changes
                    // nothing on Windows, where the separator already is a backslash.
                    startInfo.Arguments = ("\"" + sFilePath + "\" \"" + sExeDir + "\\Out.txt\"").Replace('\\', Path.DirectorySeparatorChar);
                    startInfo.UseShellExecute = false;

                    Process ExtractProcess = Process.Start(startInfo);

                    // Kill the process if it takes too long
                    while (!ExtractProcess.HasExited)
                    {
                        // Elapsed time is estimated from the sleep count, not measured: each pass
                        // adds 0.2 s. With MaxCPU 5000, the wall limit is 10000 ms, reached on
                        // about the 51st pass when flSecs is 10.2; the CPU limit is 5000 ms of
                        // processor time. After Kill, the loop keeps polling until HasExited is
                        // true.
                        flSecs = flSecs + (float)sleeptime / 1000;
                        if ((ExtractProcess.TotalProcessorTime.TotalMilliseconds > MaxCPU) || (flSecs * 1000 > MaxCPU * 2))
                        {
                            ExtractProcess.Kill();
                            ex = new Exception();
                            LogError("IfilterTextExtractor timeout", ex, " processing " + sFilePath, "Error", bShowError);
                        }
                        System.Threading.Thread.Sleep(sleeptime);
                    }

                    // The stored duration is the sleep-based estimate, in steps of 0.2 s, and
                    // includes any time spent waiting after a kill.
                    TextExtractDuration = flSecs;

                    if (File.Exists(sExeDir + "\\Out.txt"))
                    {
                        sText = File.ReadAllText(sExeDir + "\\Out.txt");
                    }
                    else
                    {
                        LogError("GetFileContent2 - error getting PDF file text", ex, " from " + sFilePath, "Error", bShowError, -1, System.IO.Path.GetFileName(sFilePath), System.IO.Path.GetDirectoryName(sFilePath));
                        sText = "";
                    }

                    return sText;
                }
                else
                {
                string[] spath = new string[1];
                string sExeDir = ExePath;
                if (ExePath == "")
                {
                    object dir = RegistryTools.GetSetting("FindAlike", "ExeDir", spath);
                    sExeDir = ToStringArray(dir)[0];
                }
                    string sExtractor = sExeDir + "\\IFilterTextExtractor.exe";
                if (!File.Exists(sExtractor))
                    {
                        ex = new Exception();
                        string errmsg = "Ifilter Text Extractor executable not found in " + sExeDir + " .";
                        if (ExePath == "") errmsg += "Ensure that FindAlike is installed before FindAlike Office";
                        MessageBox.Show(errmsg, "Error Extracting Text");
                       return sText;
                    }

                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.Verb = "OpenAsReadOnly";
                    startInfo.CreateNoWindow = true;
                    startInfo.FileName = sExtractor.Replace('\\', Path.DirectorySeparatorChar);
                    startInfo.Arguments = ("\"" + sFilePath + "\" \"" + sExeDir + "\\Out.txt\" \"" + sExeDir + "\\Err.txt\"").Replace('\\', Path.DirectorySeparatorChar);
                    startInfo.UseShellExecute = false;

                    Process ExtractProcess = Process.Start(startInfo);

                    if (ExePath == "") MaxCPU = Convert.ToDouble(GetConfig(sEnv, "IfilterTextExtractorMaxCPU"));
                    // Kill the process if it takes too long
                    while (!ExtractProcess.HasExited)
                    {
                        flSecs = flSecs + (float)sleeptime / 1000;
                        if ((ExtractProcess.TotalProcessorTime.TotalMilliseconds > MaxCPU) || (flSecs * 1000 > MaxCPU * 2))
                        {
                            ExtractProcess.Kill();
                            ex = new Exception();
                            LogError("IfilterTextExtractor timeout", ex, " processing " + sFilePath, "Error", bShowError);
                        }
                        System.Threading.Thread.Sleep(sleeptime);
                    }

                    TextExtractDuration = flSecs;

                    // Err.txt marks a failed run. It is deleted after reading so the next run
                    // starts without it. Out.txt is still read because it can hold text despite
                    // the error; if Out.txt is missing, ReadAllText throws and the outer catch
                    // returns "".
                    if (!File.Exists(sExeDir + "\\Err.txt"))
                    {
                        sText = File.ReadAllText(sExeDir + "\\Out.txt");
                    }
                    else
                    {
                        string sErrorReport = File.ReadAllText(sExeDir + "\\Err.txt");
                        // For some reason docx extraction has failed (e.g. due to legacy document format
                        // but doc extraction has sometimes worked
                        File.Delete(sExeDir + "\\Err.txt"); 
                        LogError("GetFileContent2 - error getting text", ex, " from " + sFilePath + " " + sErrorReport, "Error", bShowError, -1, System.IO.Path.GetFileName(sFilePath), System.IO.Path.GetDirectoryName(sFilePath) );
                        sText = File.ReadAllText(sExeDir + "\\Out.txt");
                    }

                    ExtractProcess.Close();
                    return sText;

                }
            }
            catch (System.Exception ex)
            {
                LogError("GetFileContent2 - Error getting text with IFilterTextExtractor", ex, " from " + sFilePath, "Error", bShowError, -1, System.IO.Path.GetFileName(sFilePath), System.IO.Path.GetDirectoryName(sFilePath));
                return sText;
            }
        }
        /// <summary>
        /// Deletes subdirectories depth first, then the directory itself recursively. An
        /// IOException or UnauthorizedAccessException gets one immediate retry. If the retry or the
        /// enumeration fails, the error is logged and the method returns normally. A failure inside
        /// a subdirectory is logged in that nested call, and the parent still tries its own delete.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            try
            {
                foreach (string directory in System.IO.Directory.GetDirectories(path))
                {
                    DeleteDirectory(directory);
                }

                try
                {
                    System.IO.Directory.Delete(path, true);
                }
                catch (IOException)
                {
                    System.IO.Directory.Delete(path, true);
                }
                catch (UnauthorizedAccessException)
                {
                    System.IO.Directory.Delete(path, true);
                }
            }
            catch (System.Exception ex)
            {
                LogError("Delete Directory", ex);
            }
        }
        /// <summary>
        /// Returns false when the file was deleted and true on any failure. The work is done by
        /// DeleteFile.exe from the ExeDir directory, and the call blocks with no time limit until
        /// the helper exits. A missing helper shows a message box and returns true, and other
        /// exceptions are logged and return true.
        /// </summary>
        public static bool DeleteFile(string sFilePath, bool bShowError = false)
        {
            try
            {
            string[] span = new string[1];
            object dir = RegistryTools.GetSetting("FindAlike", "ExeDir", span);
            string sExeDir = ToStringArray(dir)[0];
            string sExtractor = sExeDir + "\\DeleteFile.exe";

            if (!File.Exists(sExtractor))
            {
                Exception ex = new Exception(); ;
                MessageBox.Show("DeleteFile executable not found in " + sExeDir + ". Ensure that FindAlike Desktop is installed before installing FindAlike Office", "Error Deleting File");
                return true;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.Verb = "OpenAsReadOnly";
            startInfo.CreateNoWindow = true;
            startInfo.FileName = "\"" + sExtractor + "\"";
            startInfo.Arguments = "\"" + sFilePath + "\" \"" + sExeDir + "\\Err.txt";
            startInfo.UseShellExecute = false;

            Process ExtractProcess = Process.Start(startInfo);
            
            ExtractProcess.WaitForExit();

            // DeleteFile.exe signals failure only by writing Err.txt, which is removed once read.
            if (!File.Exists(sExeDir + "\\Err.txt"))
            {
                return false;
            }

            string sErrorReport = File.ReadAllText(sExeDir + "\\Err.txt");
            File.Delete(sExeDir + "\\Err.txt");
            Exception ex2 = new Exception();
            LogError("Error deleting file", ex2, sErrorReport + " deleting " + sFilePath, "Error", bShowError);
            return true;            
            }
            catch (Exception ex)
            {
                LogError("Error deleting file", ex, sFilePath, "Error", bShowError);
                return true;
            }
        }
        /// <summary>
        /// With a non-empty connection string, loads every row of the named view into EDRMSview and
        /// sets FullPath as its primary key. The key lets rows be found by path and requires
        /// FullPath values to be unique. Errors reported by GetFromSqlServerDB are shown in a
        /// message box. An empty connection string does nothing, and any exception, such as
        /// duplicate FullPath values when the key is set, is logged.
        /// </summary>
        public static void SetEDRMS(string EDRMSConnection, string EDRMSView, string EDRMSDocumentFolder, ref System.Windows.Forms.Label lblEDRMSConnection)
        {
            // Set Enterprise objects
            try
            {
                if (EDRMSConnection != "")
                {
                    string spErrors = "";
                    EDRMSview = GetFromSqlServerDB(EDRMSConnection, "Select * from " + EDRMSView, ref spErrors);

                    EDRMSview.PrimaryKey = new DataColumn[] { EDRMSview.Columns["FullPath"] };

                    if (spErrors != "")
                    {
                        MessageBox.Show("Error getting records from view: " + spErrors);
                    }
                    else
                    {
                        // The database connection is opened, and the label and the OK flag set,
                        // only when the document folder exists.
                        if (Directory.Exists(EDRMSDocumentFolder))
                        {
                            // The connection is opened here and kept in the EDRMSconn field; this
                            // method does not close it.
                            EDRMSconn = new SqlConnection(EDRMSConnection);
                            EDRMSconn.Open();
                            lblEDRMSConnection.Text = "Saved EDRMS Connection, View and Document Folder OK";
                            EDRMSDAConnectionOK = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Error restoring EDRMS connection and data view from saved data", ex);
            }
        }
    }
}
