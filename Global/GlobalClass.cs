/*
 * Holds process-wide static state that the rest of the program reads and writes directly, and adds
 * a few helpers around it. The state includes cached DataSets for stopwords, keywords,
 * classifications and configuration; connections and adapters for local and network databases on
 * either VistaDB or SQL Server; and license, mode and caption flags. It also opens a per-user
 * registry key when the type is first used. The helpers parse tag markers in file names, work out
 * "(n)" sequence numbers, and scroll a folder browser's selected node into view. A
 * path-containment extension and a demo-license name form complete the file.
 */
using System;
using System.Collections.Generic;
using VistaDB.Provider;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System.Threading;
using System.Management;
using System.Linq;

namespace Global
{
    public static partial class Common
    {
        public static DataSet Stopwords = new DataSet();
        public static DataSet KeywordList = new DataSet();
        public static DataSet KeywordListNetwork = new DataSet();
        public static DataSet Classifications = new DataSet();
        public static DataSet ClassificationsNetwork = new DataSet();
        public static DataSet Configuration = new DataSet();
        public static DataSet ConfigurationNetwork = new DataSet();
        public static DataSet TextRegex = new DataSet();
        public static DataSet TextClusters = new DataSet();
        public static DataSet UserLog = new DataSet();
        public static DataSet SourceIndexes = new DataSet();
        /// <summary>
        /// One user-log adapter per database engine, mirroring the paired VistaDB and SQL Server
        /// connections below; both are created empty at type initialization.
        /// </summary>
        public static VistaDBDataAdapter UserLogAdapterVDB = new VistaDBDataAdapter();
        public static SqlDataAdapter UserLogAdapter = new SqlDataAdapter();
        public static DataTable Shares = new DataTable();
        public static DataTable vwFilesNetwork = new DataTable();
        public static bool bLoading = true;
        public static string dbLogin = "";
        public static string SearchQuery = "";
        public static bool WordDoc = false;
        public static bool ExcelDoc = false;
        public static bool PowerPointDoc = false;

        public static string sOutlookEntryID = "";
        public static bool bStopIndexing = false;

        /// <summary>
        /// Shows a FolderBrowserDialog and, while it is open, finds its tree view through Win32
        /// calls and sends TVM_ENSUREVISIBLE for the selected node.
        /// </summary>
        public static class FolderBrowserLauncher
        {
            /// <summary>
            /// The dialog is found by exact window title, so it is matched only while the dialog's
            /// caption equals this text; FindWindow returns the first top-level window with that
            /// title.
            /// </summary>
            const string _topLevelSearchString = "Browse For Folder";
            /// <summary>
            /// Two-level control lookup: ID 0 is the browse control inside the dialog, and ID 100
            /// is the tree view inside that control.
            /// </summary>
            const int _dlgItemBrowseControl = 0;
            const int _dlgItemTreeView = 100;
            /// <summary>
            /// Tree-view messages are offsets from TV_FIRST, for example TVM_GETNEXTITEM = 0x1100 +
            /// 10 = 0x110A and TVM_ENSUREVISIBLE = 0x1100 + 20 = 0x1114.
            /// </summary>
            const int TV_FIRST = 0x1100;
            const int TVM_SELECTITEM = TV_FIRST + 11;
            const int TVM_GETNEXTITEM = TV_FIRST + 10;
            const int TVM_GETITEM = TV_FIRST + 12;
            const int TVM_ENSUREVISIBLE = TV_FIRST + 20;
            /// <summary>
            /// Relationship codes passed as wParam with TVM_GETNEXTITEM; of these, only TVGN_CARET
            /// (the selected item) is sent below.
            /// </summary>
            const int TVGN_ROOT = 0x0;
            const int TVGN_NEXT = 0x1;
            const int TVGN_CHILD = 0x4;
            const int TVGN_FIRSTVISIBLE = 0x5;
            const int TVGN_NEXTVISIBLE = 0x6;
            const int TVGN_CARET = 0x9;

            [DllImport("User32.dll", SetLastError = true)]
            static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [DllImport("User32.dll")]
            static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

            [DllImport("User32.dll", CharSet = CharSet.Auto)]
            static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);


            /// <summary>
            /// ShowDialog blocks until the user closes the dialog, but its modal loop still pumps
            /// messages, so the WinForms timer keeps ticking on the UI thread and can inspect the
            /// open dialog. Returns whatever ShowDialog returns.
            /// </summary>
            public static System.Windows.Forms.DialogResult ShowFolderBrowser(System.Windows.Forms.FolderBrowserDialog dlg, IWin32Window parent = null)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;
                // Captured by the Tick closure and shared with it; at roughly 10 ms per tick this
                // allows about ten attempts, though actual timer spacing is usually coarser.
                int retries = 10;
                using (var t = new System.Windows.Forms.Timer())
                {
                    t.Tick += delegate
                    {
                        // Each tick spends one attempt; once attempts run out, the else branch
                        // runs a keyboard fallback instead.
                        if (retries > 0)
                        {
                            retries--;
                            // A null class name lets any window class match, so only the title is
                            // compared.
                            IntPtr dlgHwnd = FindWindow(null, _topLevelSearchString);
                            if (dlgHwnd != IntPtr.Zero)
                            {
                                IntPtr item = GetDlgItem(dlgHwnd, _dlgItemBrowseControl);
                                if (item != IntPtr.Zero)
                                {
                                    IntPtr hWndTreeView = GetDlgItem(item, _dlgItemTreeView);
                                    if (hWndTreeView != IntPtr.Zero)
                                    {
                                        // make the selected item visible
                                        IntPtr hNode = SendMessage(hWndTreeView, TVM_GETNEXTITEM, new IntPtr(TVGN_CARET), IntPtr.Zero);
                                        // A zero handle means nothing is selected yet, so the loop
                                        // waits for a later tick.
                                        if (hNode != IntPtr.Zero)
                                        {
                                            SendMessage(hWndTreeView, TVM_ENSUREVISIBLE, IntPtr.Zero, hNode);
                                            // Zeroing retries as well as stopping the timer keeps
                                            // the keystroke fallback from running after success.
                                            retries = 0;
                                            t.Stop();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached after ten failed attempts, including when the dialog window
                            // was never found. The keystrokes go to whichever window has focus;
                            // the two Downs and two Ups cancel out, so if the tree has focus the
                            // selection returns to the same node.
                            t.Stop();
                            SendKeys.Send("{TAB}{TAB}{DOWN}{DOWN}{UP}{UP}");
                        }
                    };

                    // The timer must start before ShowDialog, because nothing after that call runs
                    // until the dialog closes.
                    t.Interval = 10;
                    t.Start();
                    // The using block disposes the timer after the dialog closes, which also ends
                    // any ticks still pending.
                    result = dlg.ShowDialog(parent);
                }

                return result;
            }
        }


        public static int LicenseCode = 0;
        public static string LicenseName = "";
        public static int iSPCount = 0;
        public static int iSPFilesPerHr = 0;
        public static float TextExtractDuration = 0;
        public static bool bDataSetCreated = false;
        public static string sOutFile = "";
        public static string sErrFile = "";
        public static string ProcessedText = "";
        public static string Keywords = "";
        public static SqlConnection EDRMSconn = null;
        public static VistaDBConnection LocalConnectionVDB = new VistaDBConnection();
        public static VistaDBConnection NetworkConnectionVDB = new VistaDBConnection();
        public static SqlConnection LocalConnection = new SqlConnection();
        public static SqlConnection NetworkConnection = new SqlConnection();
        public static DataTable EDRMSview = null;
        public static int RunID = 0;
        public static int RunID2 = 0;
        public static bool bLicenseOK = false;
        public static double DPIScale = 1.0;
        public static string NetworkMachineName = "";
        public static bool EDRMSDAConnectionOK = false;
        public static bool EDRMSTRIMConnectionOK = false;
        public static bool EDRMSObjectiveConnectionOK = false;
        public static bool EDRMSSharePointConnectionOK = false;
        /// <summary>
        /// Runs during static initialization. If HKCU\Software cannot be opened, OpenSubKey returns
        /// null and the next initializer throws, which surfaces as a TypeInitializationException on
        /// first use of Common.
        /// </summary>
        public static RegistryKey SoftwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
        /// <summary>
        /// CreateSubKey opens the subkey if it exists and creates it if not, so later reads and
        /// writes have a writable key.
        /// </summary>
        public static RegistryKey AppNameKey = SoftwareKey.CreateSubKey("FindAlike");

        public static string sEnv = "";
        public static string sEnvNetwork = "";
        public static bool bLocalVista = false;  //false when local database is SQL Server
        public static bool bNetworkVista = false;  //false when network database is SQL Server
        public static int LastFileID = 0;
        public static int LastFolderID = 0;
        public static int KeywordIDMax = 0;
        public static bool bCrawlRunning = false;

        /// <summary>
        /// The leading lookaheads reject names that start with "._" or "~". The alternatives accept
        /// listed extensions, with or without one extra trailing character: "plan.doc" matches
        /// ".do[ct]$", "plan.docx" matches ".do[ct].$", and "~$plan.docx" fails on its first
        /// character.
        /// </summary>
        public static string sTextRegex = "^(?!\\._)(?=^([^~]))(?=.*\\.do[ct]$|.*\\.do[ct].$|.*\\.xl[st]$|.*\\.xl[st].$|.*\\.p[po]t$|.*\\.p[po]t.$|.*\\.pdf$|.*\\.msg$|.*\\.rtf$|.*\\.vsd$|.*\\.one$)";
        /// <summary>
        /// Same filter as sTextRegex with .txt, .log and .csv added.
        /// </summary>
        public static string sTextFileRegex = "^(?!\\._)(?=^([^~]))(?=.*\\.do[ct]$|.*\\.do[ct].$|.*\\.xl[st]$|.*\\.xl[st].$|.*\\.p[po]t$|.*\\.p[po]t.$|.*\\.pdf$|.*\\.msg$|.*\\.rtf$|.*\\.vsd$|.*\\.txt$|.*\\.log$|.*\\.csv$|.*\\.one$)";

        public enum LicenseType
        {
            Command_Line = 0,
            Desktop = 1,
            Desktop_Demo = 2,
            Workgroup = 3,
            Workgroup_Pro = 4,
            Workgroup_Pro_EDRMS = 5,
            Workgroup_EDRMS = 6,
            Workgroup_Master = 7,
            Cloud = 8
        }

        public enum EDRMSType
        {
            DriveAnalyser = 0,
            TRIM = 1,
            Objective = 2,
            SharePoint = 3,
            None = 4
        }

        public enum OpMode
        {
            SimilarFiles = 0,
            Containers = 1,
            WindowsSearch = 2,
            Tag = 3,
            MODE_DATABASE = 4,
            Document = 5,
            Photo = 6,
            FileSystem = 7
        }

        [Flags]
        public enum AssocF
        {
            /// <summary>
            /// Flag values combine bitwise; Init_ByExeName and Open_ByExeName share 0x2, so setting
            /// either sets the same bit.
            /// </summary>
            None = 0,
            Init_NoRemapCLSID = 0x1,
            Init_ByExeName = 0x2,
            Open_ByExeName = 0x2,
            Init_DefaultToStar = 0x4,
            Init_DefaultToFolder = 0x8,
            NoUserSettings = 0x10,
            NoTruncate = 0x20,
            Verify = 0x40,
            RemapRunDll = 0x80,
            NoFixUps = 0x100,
            IgnoreBaseClass = 0x200,
            Init_IgnoreUnknown = 0x400,
            Init_Fixed_ProgId = 0x800,
            Is_Protocol = 0x1000,
            Init_For_File = 0x2000
        }

        public enum AssocStr
        {
            /// <summary>
            /// Numbers follow the Windows ASSOCSTR constants, so values can be passed to shell
            /// association queries unchanged.
            /// </summary>
            Command = 1,
            Executable = 2,
            FriendlyDocName = 3,
            FriendlyAppName = 4,
            NoOpen = 5,
            ShellNewValue = 6,
            DDECommand = 7,
            DDEIfExec = 8,
            DDEApplication = 9,
            DDETopic = 10,
            InfoTip = 11,
            QuickTip = 12,
            TileInfo = 13,
            ContentType = 14,
            DefaultIcon = 15,
            ShellExtension = 16,
            DropTarget = 17,
            DelegateExecute = 18,
            Supported_Uri_Protocols = 19,
            ProgID = 20,
            AppID = 21,
            AppPublisher = 22,
            AppIconReference = 23,
            Max = 24
        }

        public static readonly ILog logger = LogManager.GetLogger(typeof(Common));

        /// <summary>
        /// Pairs a DateTime with a string form of it. The private setters make it read-only after
        /// construction, and the ": this()" call initializes the struct before its auto-properties
        /// are assigned.
        /// </summary>
        public struct FileDateTime
        {
            public DateTime DateData { get; private set; }
            public string StringData { get; private set; }

            public FileDateTime(string strValue, DateTime DateValue) : this()
            {
                DateData = DateValue;
                StringData = strValue;
            }

        }

        public enum FileStatus
        {
            InternalViewable = 0,  //editable images in FindAlike
            Captionable = 1,  // as above but also able to share caption with file (misnamed)
            CaptionableAndSearchable = 2,   // as above but file contents searchable (misnamed)
            CaptionInImage = 3,   // able to caption in file, maybe just an image file
            MediaPlayer = 4,  // view using default application
            PictureBox = 5,
            PhotosApp = 6
        }

        public class ShareDetails
        {
            public string ShareName { get; set; }
            public string LocalPath { get; set; }
        }

        public static bool BadImageSize = false;

        /// <summary>
        /// Trace for "pic[!TS!,cat,dog].jpg": betweenStrings yields "cat,dog", i lands just past
        /// "]", and the remainder ".jpg" is not ".". With bChangeName the ref name becomes
        /// "pic.jpg", and the method returns "!TS!,cat,dog". It returns "" when there is no marker,
        /// and also after logging an exception (a message is shown when bShowMessage is true).
        /// </summary>
        public static string GetDocTagsFromName(ref string sDoc, bool bChangeName = false, bool bShowMessage = true)
        {
            // Return tags from document name marked with [!TS!,<tags>].<filetype>

            try
            {
                string sTags = betweenStrings(sDoc, "[!TS!,", "]");
                if (sTags == "") return "";
                int i = sDoc.IndexOf(sTags) + sTags.Length + 1;
                // The marker is kept when the rest of the name is exactly ".", so a name ending
                // "]." is left unchanged even when bChangeName is true.
                if (((sDoc.Substring(i) != ".") && (bChangeName)))
                {
                    sDoc = sDoc.Replace("[!TS!," + sTags + "]", "");
                }
                return "!TS!," + sTags;

            }
            catch (Exception ex)
            {
                LogError("GetDocTagsFromName error", ex, "", "Error", bShowMessage, -1, null);
                return "";
            }
        }

        /// <summary>
        /// Trace for "a&lt;td&gt;x&lt;/td&gt;" with "&lt;td&gt;" and "&lt;/td&gt;": p0 = 1, p1 = 5,
        /// p2 = 6, result "x". A missing start returns "". A missing end makes p2 = -1, so
        /// Substring gets a negative length and the catch returns "". An empty end returns
        /// everything after start.
        /// </summary>
        public static string betweenStrings(string text, string start, string end)
        {
            // Get strings between start and end strings - ex: between <td> and </td> tags
            int p0 = text.IndexOf(start);
            if (p0 == -1) return "";
            int p1 = p0 + start.Length;
            int p2 = text.IndexOf(end, p1);

            try
            {
                if (end == "") return text.Substring(p1);
                else return text.Substring(p1, p2 - p1);
            }
            catch { return ""; }
        }

        /// <summary>
        /// Returns a path using the next free "(n)" suffix among files whose names begin with the
        /// base name. For "C:\a\Report (2).docx", the existing "(2)" is stripped to give "Report".
        /// If "Report(1).docx" and "Report (3).pdf" exist, the result is "C:\a\Report(4).docx",
        /// with no space before "(". Any exception, such as an empty file name or a root path, is
        /// logged and "" is returned.
        /// </summary>
        public static string AddFileNameSequenceNumber(string sPathIn)
        {
            string sNameExt;
            try
            {
                string sPath = Path.GetDirectoryName(sPathIn);
                string sName = Path.GetFileNameWithoutExtension(sPathIn);
                string sType = Path.GetExtension(sPathIn);
                Int32 iSeq;
                int iMaxSeq = 0;
                int iPosStart = -1;

                // Strips an existing numeric "(n)" so the search uses the base name; non-numeric
                // brackets such as "(draft)" stay part of the name.
                if (sName.Substring(sName.Length - 1, 1) == ")")
                {
                    iPosStart = sName.LastIndexOf("(");
                    if (iPosStart != -1)
                    {
                        sNameExt = sName.Substring(iPosStart + 1, sName.Length - iPosStart - 2);
                        if (Int32.TryParse(sNameExt, out iSeq))
                        {
                            sName = sName.Substring(0, iPosStart).TrimEnd();
                        }
                    }
                }

                // The pattern has no extension filter, so numbered files of any type, and any name
                // that merely starts with the base, raise the maximum.
                string[] sResult = Directory.GetFiles(sPath, sName + "*", SearchOption.TopDirectoryOnly);

                foreach (string sFile in sResult)
                {
                    string sFilenoExt = Path.GetFileNameWithoutExtension(sFile);
                    if (sFilenoExt.Substring(sFilenoExt.Length - 1, 1) == ")")
                    {
                        iPosStart = sFilenoExt.LastIndexOf("(");
                        if (iPosStart != -1)
                        {
                            sNameExt = sFilenoExt.Substring(iPosStart + 1, sFilenoExt.Length - iPosStart - 2);
                            if (Int32.TryParse(sNameExt, out iSeq))
                            {
                                if (iSeq > iMaxSeq) iMaxSeq = iSeq;
                            }
                        }
                    }
                }
                // With no numbered matches iMaxSeq stays 0, so the first suffix produced is "(1)".
                return sPath + "\\" + sName + "(" + (iMaxSeq + 1) + ")" + sType;
            }
            catch (Exception ex)
            {
                LogError("AddFileNameSequenceNumber", ex, "", "Error");
                return "";
            }
        }

        /// <summary>
        /// Returns 0 for a missing folder or when no file name carries a positive sequence;
        /// otherwise it returns the largest value GetSeqFromName finds among files matching
        /// SearchPattern.
        /// </summary>
        public static int GetMaxFileSequenceNumber(string Path, string SearchPattern)
        {
            // find max file sequence number in folder
            if (!Directory.Exists(Path)) return 0;

            int iMaxSeq = 0;
            string[] sFiles = Directory.GetFiles(Path, SearchPattern);
            foreach (var sResult in sFiles)
            {
                int iSeq = GetSeqFromName(sResult);
                if (iSeq > iMaxSeq) iMaxSeq = iSeq;
            }
            return iMaxSeq;
        }

        /// <summary>
        /// Scans right to left for the rightmost "." that directly follows ")", then for the
        /// nearest "(" to its left. For "C:\x\Img(12).jpg" it finds the number "12" and returns 12.
        /// It returns 0 for a name with no extension after ")", for non-numeric contents, or when
        /// "(" sits at index 0, because 0 doubles as the not-found marker.
        /// </summary>
        public static int GetSeqFromName(string sPathIn)
        {
            int iPosStart = 0;
            int iPosEnd = 0;
            int ilen = sPathIn.Length;
            for (int i = ilen - 1; i >= 0; i--)
            {
                if (iPosEnd == 0 && i > 0 && sPathIn.Substring(i, 1) == ".")
                {
                    if (sPathIn.Substring(i - 1, 1) == ")") iPosEnd = i - 1;
                }
                if ((iPosEnd != 0) && (iPosStart == 0))
                    if (sPathIn.Substring(i, 1) == "(") iPosStart = i;
            }
            string sSeq = "";
            if (iPosEnd != 0 && iPosStart != 0)
            {
                sSeq = sPathIn.Substring(iPosStart + 1, iPosEnd - iPosStart - 1);
                if (Int32.TryParse(sSeq, out int iSeq))
                {
                    return iSeq;
                }
                else return 0;
            }
            else return 0;
        }

        public static string DBVersion = "3.6";
        public static long RunCount = 0;
        public static bool DemoLicEmailSent = false;
        public static string CallingProgram = "";
        public static bool bCaptionPro = false;
        public static int iMaxErrorID = 0;
        public static int iDemoMaxTagsOrCaptions = 100;
        

        public static string AutoLocationTag = "_Auto-Location";
        public static string AutoTimeTag = "_Auto-Time";

        public static string[] CallingArgs = null;

        public static bool bOptionsSet = false;
        public static OpMode Mode = OpMode.SimilarFiles;

        public static bool bMultiLineCaption = false;
        public static string sMultiLineCaption = "";
        public static string sTitle = "";
        public static bool bCaptionFormOpened = false;
        public static bool bMultiLineAlignLeft = false;
        public static double dMultiLineProportion = 10;
        public static double dTitleProportion = 15;
        public static bool bCommandLine = false;
        public static bool bAutoCaptionFinished = false;
        public static string sAutoCaptionErrMessage = "";

        public static double dAspectRatio = 0;
        public static EDRMSType EDRMS = EDRMSType.SharePoint;
        public static int BuildVersion = 0;
        public static double ScaleHideControls = 3.8;
        public static double ScaleShowControls = 9.0;
        public static double LargeSmallRatio = 0.5;


        public static string sMultiLineLoaded = "";
        public static string sTitleLoaded = "";
        public static int MinHeight = 200;

        public static int iMultiCount = 0;
        public static int iResamplePercent = 100;
        public static string sComment = "";
        public static bool bWriteToDropboxFolder = false;
        public static double dRescaleFactor = 1.0;

        /// <summary>
        /// Parallel string-keyed settings stores, one for each database engine.
        /// </summary>
        public static Dictionary<string, string> ConfigVDB = new Dictionary<string, string>();
        public static Dictionary<string, string> ConfigSQL = new Dictionary<string, string>();

        public static bool bBuyLicenseShown = false;

        public static string[] SetTagsArgs = null;  // Store command line arguments

    }

    public static class StringExtensions
    {
        /// <summary>
        /// Both paths get backslashes and a trailing backslash before GetFullPath resolves relative
        /// parts and "..". As a result "C:\data2" is not treated as under "C:\data", because
        /// "C:\data2\" does not start with "C:\data\". Equal paths return true, and case is
        /// ignored.
        /// </summary>
        public static bool IsSubPathOf(this string path, string baseDirPath)
        {
            string normalizedPath = Path.GetFullPath(path.Replace('/', '\\').WithEnding("\\"));

            string normalizedBaseDirPath = Path.GetFullPath(baseDirPath.Replace('/', '\\')
                                                           .WithEnding("\\"));

            return normalizedPath.StartsWith(normalizedBaseDirPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     Appends <see cref="string" /> <paramref name="ending"/> to <paramref name="str" /> if it's not already there.
        /// </summary>
        /// <param name="str">The extended string.</param>
        /// <param name="ending">The string to append if it's not already in <paramref name="str" />.</param>
        /// <returns>The resulting string.</returns>
        public static string WithEnding(this string str, string ending)
        {
            // A null input yields just the ending.
            if (str == null) return ending;

            string result = str;

            // Right() is 1-indexed, so include these cases
            // * Append no characters
            // * Append up to N characters, where N is ending length
            for (int i = 0; i <= ending.Length; i++)
            {
                // Tries appending 0, 1, ... characters from the end of ending and keeps the first
                // result that ends with it, so overlap is reused. For example, "abc" with "cde"
                // gives "abcde", and "C:\dir\" with "\" is returned unchanged at i = 0.
                string tmp = result + Right1(ending, i);
                if (tmp.EndsWith(ending)) return tmp;
            }

            return result;
        }

        /// <summary>
        ///     Get <paramref name="value" /> string value from the right.
        /// </summary>
        /// <param name="value">The string to get substring from.</param>
        /// <param name="length">The length of the substring.</param>
        /// <returns>The substring starting from the right.</returns>
        public static string Right1(this string value, int length)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length", length, "Length is less than zero");
            }

            // A length of zero gives "", because Substring at value.Length is empty; any length at
            // or beyond the string's length returns the whole string.
            return (length < value.Length) ? value.Substring(value.Length - length) : value;
        }
    }

/// <summary>
/// Summary description for WindowsAPI.
/// </summary>
    public class WindowsAPI
    {
        // Gets the current system metrics
        // SMIndex value for small icon size = 49
        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int smIndex);


    }

    /// <summary>
    /// Modal form that collects a user name for a demo license; its Send button validates the input
    /// and sends a notification by MAPI.
    /// </summary>
    public class NameEmail : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkAgree;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public NameEmail()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        private void cmdOK_Click(object sender, System.EventArgs e)
        {
            // An empty name shows a message and leaves the form open.
            if (Common.NullToEmpty(txtUserName.Text) == "")
            {
                MessageBox.Show("User Name is empty. A user name must be supplied for demo license.");
                return;
            }

            string sUserName = "";
            // Input longer than five characters that begins with this four-character literal skips
            // both the agreement check and the email. The form sets DemoLicEmailSent, stores the
            // text from index 5 onward (dropping the prefix and one more character) as UserName in
            // the sEnv configuration, and closes.
            if (txtUserName.Text.Length > 5)
            {
                if (txtUserName.Text.Substring(0, 4) == "2015")
                {
                    Common.DemoLicEmailSent = true;
                    sUserName = txtUserName.Text.Substring(5);
                    Common.SetConfig(Common.sEnv, "UserName", sUserName, false);
                    Close();
                    return;
                }
                else
                    sUserName = txtUserName.Text;
            }

            // Every other path needs the agreement checkbox ticked before anything is sent.
            if (!chkAgree.Checked)
            {
                MessageBox.Show("Check box to agree to sending user name and email must be checked before clicking OK to validate Demo license.");
                return;
            }

            // Send demo license email notification
            try
            {
                MAPI mapi = new MAPI();
                mapi.AddRecipientTo("info@vendor.example");
                // The subject prefix defaults to this literal. When CallingProgram is "SetTags" it
                // becomes that value, or the other literal when IsSetTags returns false.
                string sCaption = "FindAlike";
                if (Common.CallingProgram == "SetTags")
                {
                    sCaption = "SetTags";
                    if (!Common.IsSetTags()) sCaption = "Caption Pro";
                }

                mapi.SendMailDirect(sCaption + "  License Issued", "User Name = " + txtUserName.Text);
                // The flag is set and the form closed only if sending returns without an
                // exception; on failure the error is logged and the form stays open for another
                // try.
                Common.DemoLicEmailSent = true;
                Close();
            }
            catch (Exception ex)
            {
                Common.LogError("Problem emailing Demo License Issue notification. " +
                    "Contact Lantatia Consulting by email or phone to supply email contact and demo license validation", ex, "", "Error");
            }
        }

        /// <summary>
        /// MAPI simple email handling: http://www.pscode.com/vb/scripts/ShowCode.asp?txtCodeId=543&lngWId=10
        /// </summary>
        /// <param name="sess"></param>
        /// <param name="hwnd"></param>
        /// <param name="Msg"></param>
        /// <param name="flg"></param>
        /// <param name="rsv"></param>
        /// <returns></returns>
        /// 
        [DllImport("MAPI32.DLL")]
        private static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, int flg, int rsv);

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only on an explicit Dispose, not during finalization,
            // and then lets the base Form release its own resources.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            txtUserName = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            cmdOK = new System.Windows.Forms.Button();
            label3 = new System.Windows.Forms.Label();
            chkAgree = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(144, 57);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(298, 22);
            this.txtUserName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(45, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "User Name";
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(502, 210);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(80, 26);
            this.cmdOK.TabIndex = 4;
            this.cmdOK.Text = "Send";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(141, 128);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(382, 44);
            this.label3.TabIndex = 5;
            this.label3.Text = "I agree to sending my name and email to Lantatia Consulting .";
            // 
            // chkAgree
            // 
            this.chkAgree.AutoSize = true;
            this.chkAgree.Location = new System.Drawing.Point(106, 129);
            this.chkAgree.Name = "chkAgree";
            this.chkAgree.Size = new System.Drawing.Size(18, 17);
            this.chkAgree.TabIndex = 6;
            this.chkAgree.UseVisualStyleBackColor = true;
            // 
            // NameEmail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(607, 253);
            this.Controls.Add(this.chkAgree);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtUserName);
            this.Name = "NameEmail";
            this.Text = "Validate Demo License";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
