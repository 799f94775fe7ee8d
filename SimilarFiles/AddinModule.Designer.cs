using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop;
using System.Data.OleDb;
using Global;
using System.Data;
using System.Xml;
using System.IO;
using System.Reflection;
using NLog;
using static Global.Common;


namespace SimilarFiles
{
    [ProgId("AddInSimilarFiles.AddinModule")]
    [Guid("4D963F39-3E26-448D-A052-88F4DDA0F4A3")]
    public class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        AddinExpress.MSO.ADXRibbonTab SimilarFilesTab;
        AddinExpress.MSO.ADXRibbonGroup SimilarFilesGroup;
        AddinExpress.MSO.ADXRibbonButton SimilarFilesButton;
        AddinExpress.MSO.ADXRibbonButton Containers;
        AddinExpress.MSO.ADXRibbonButton WindowsSearchButton;
        internal AddinExpress.MSO.ADXRibbonButton TagButton;
        internal AddinExpress.MSO.ADXOutlookAppEvents adxOutlookEvents;
        internal AddinExpress.MSO.ADXRibbonTab ExplorerRibbonTab;
        internal AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup1;
        internal AddinExpress.MSO.ADXRibbonButton btnSearch1;
        internal AddinExpress.MSO.ADXRibbonButton btnTag1;
        internal AddinExpress.MSO.ADXRibbonCheckBox chkProcessIncoming1;
        internal AddinExpress.MSO.ADXRibbonButton btnAutoTag;

        private AddinExpress.MSO.ADXOlFolderPage adxOlFolderPage1;
        private System.ComponentModel.IContainer components;
        // NOTE: The following procedure is required by the Add-in Express Add-in Module.
        // Modifying code with the add-in designer can cause serious errors. 
        // The designer might produce incorrect code.
        // Use caution if you choose to modify the following code.
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.SimilarFilesTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.SimilarFilesGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.WindowsSearchButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.SimilarFilesButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TagButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.Containers = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.ExplorerRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.btnSearch1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.btnTag1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.btnAutoTag = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.chkProcessIncoming1 = new AddinExpress.MSO.ADXRibbonCheckBox(this.components);
            this.adxOlFolderPage1 = new AddinExpress.MSO.ADXOlFolderPage(this.components);
            // 
            // SimilarFilesTab
            // 
            this.SimilarFilesTab.Caption = "FindAlike";
            this.SimilarFilesTab.Controls.Add(this.SimilarFilesGroup);
            this.SimilarFilesTab.Id = "adxRibbonTab_4a29eba39c5e4961a12af0f941a080a7";
            this.SimilarFilesTab.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.rbPowerPoint | AddinExpress.MSO.ADXRibbons.rbWord | AddinExpress.MSO.ADXRibbons.rbExcel)));
            // 
            // SimilarFilesGroup
            // 
            this.SimilarFilesGroup.Caption = "   ";
            this.SimilarFilesGroup.Controls.Add(this.WindowsSearchButton);
            this.SimilarFilesGroup.Controls.Add(this.SimilarFilesButton);
            this.SimilarFilesGroup.Controls.Add(this.TagButton);
            this.SimilarFilesGroup.Controls.Add(this.Containers);
            this.SimilarFilesGroup.Id = "adxRibbonGroup_bea370a6f3e94f028bc6766df9dee747";
            this.SimilarFilesGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SimilarFilesGroup.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.rbPowerPoint | AddinExpress.MSO.ADXRibbons.rbWord | AddinExpress.MSO.ADXRibbons.rbExcel)));
            // 
            // WindowsSearchButton
            // 
            this.WindowsSearchButton.Caption = "Search";
            this.WindowsSearchButton.Id = "adxRibbonButton_e5236766aade4dfca9a76e1c81a484b2";
            this.WindowsSearchButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.WindowsSearchButton.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.rbPowerPoint | AddinExpress.MSO.ADXRibbons.rbWord | AddinExpress.MSO.ADXRibbons.rbExcel)));
            this.WindowsSearchButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.WindowsSearchButton_OnClick);
            // 
            // SimilarFilesButton
            // 
            this.SimilarFilesButton.Caption = "Similar Files";
            this.SimilarFilesButton.Id = "adxRibbonButton_29decf39343d4be4ac25fb419489a857";
            this.SimilarFilesButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SimilarFilesButton.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.rbPowerPoint | AddinExpress.MSO.ADXRibbons.rbWord | AddinExpress.MSO.ADXRibbons.rbExcel)));
            this.SimilarFilesButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SimilarFilesButton_OnClick);
            // 
            // TagButton
            // 
            this.TagButton.Caption = "Tag";
            this.TagButton.Id = "adxRibbonButton_44d18c465d3d4114a69ef8022aecf70a";
            this.TagButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TagButton.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.rbPowerPoint | AddinExpress.MSO.ADXRibbons.rbWord | AddinExpress.MSO.ADXRibbons.rbExcel)));
            this.TagButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TagButton_OnClick);
            // 
            // Containers
            // 
            this.Containers.Caption = "Containers";
            this.Containers.Id = "adxRibbonButton_768600bdc5924b7482c750b9fe50c31d";
            this.Containers.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.Containers.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.rbPowerPoint | AddinExpress.MSO.ADXRibbons.rbWord | AddinExpress.MSO.ADXRibbons.rbExcel)));
            this.Containers.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Containers_OnClick);
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.NewMailEx += new AddinExpress.MSO.ADXOlNewMailEx_EventHandler(this.adxOutlookEvents_NewMailEx);
            this.adxOutlookEvents.SyncEnd += new AddinExpress.MSO.ADXOlSyncObjectEnd_EventHandler(this.adxOutlookEvents_SyncEnd);
            // 
            // ExplorerRibbonTab
            // 
            this.ExplorerRibbonTab.Caption = "FindAlike";
            this.ExplorerRibbonTab.Controls.Add(this.adxRibbonGroup1);
            this.ExplorerRibbonTab.Id = "adxRibbonTab_a764e247c8674fa1ad670952b0913d1b";
            this.ExplorerRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.rbOutExplorer;
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "FindAlike";
            this.adxRibbonGroup1.Controls.Add(this.btnSearch1);
            this.adxRibbonGroup1.Controls.Add(this.btnTag1);
            this.adxRibbonGroup1.Controls.Add(this.btnAutoTag);
            this.adxRibbonGroup1.Controls.Add(this.chkProcessIncoming1);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_3b3fa931f1034ef881f3d9753dd544bd";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.rbOutExplorer;
            // 
            // btnSearch1
            // 
            this.btnSearch1.Caption = "Search..";
            this.btnSearch1.Id = "adxRibbonButton_3f90aaadba414a68b47dfd65810330e9";
            this.btnSearch1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnSearch1.Ribbons = AddinExpress.MSO.ADXRibbons.rbOutExplorer;
            this.btnSearch1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnSearch1_OnClick);
            // 
            // btnTag1
            // 
            this.btnTag1.Caption = "Tag..";
            this.btnTag1.Id = "adxRibbonButton_8b5e794c10cd4e518b7286e125a0ba0b";
            this.btnTag1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnTag1.Ribbons = AddinExpress.MSO.ADXRibbons.rbOutExplorer;
            this.btnTag1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnTag1_OnClick);
            // 
            // btnAutoTag
            // 
            this.btnAutoTag.Caption = "Auto-Tag";
            this.btnAutoTag.Id = "adxRibbonButton_fb507f630b05450084cc8bf018dbaa21";
            this.btnAutoTag.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnAutoTag.Ribbons = AddinExpress.MSO.ADXRibbons.rbOutExplorer;
            this.btnAutoTag.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnAutoTag_OnClick);
            // 
            // chkProcessIncoming1
            // 
            this.chkProcessIncoming1.Caption = "Process Incoming";
            this.chkProcessIncoming1.Id = "adxRibbonCheckBox_b294c2aa2c3349b7b330b7a6f04a52b4";
            this.chkProcessIncoming1.Ribbons = AddinExpress.MSO.ADXRibbons.rbOutExplorer;
            this.chkProcessIncoming1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.chkProcessIncoming1_OnClick);
            // 
            // adxOlFolderPage1
            // 
            this.adxOlFolderPage1.PageControl = null;
            this.adxOlFolderPage1.PageTitle = "SimilarFiles";
            // 
            // AddinModule
            // 
            this.AddinName = "SimilarFiles";
            this.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)((((AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaWord) 
            | AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook) 
            | AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint)));
            this.FolderPages.Add(this.adxOlFolderPage1);
            this.PageTitle = "FindAlike";
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);

        }

        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }


        [ComRegisterFunction()]
		public static void AddinRegister(Type t) {
			ADXRegister(t);
		}
		[ComUnregisterFunction()]
		public static void AddinUnregister(Type t) {
			ADXUnregister(t);
		}

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        List<string> NewMailEntryIDs = new List<string>();
        System.Timers.Timer aTimer = new System.Timers.Timer();
        bool bLoading = true;
        public static Microsoft.Win32.RegistryKey SoftwareKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true);
        public static Microsoft.Win32.RegistryKey AppNameKey = SoftwareKey.CreateSubKey("FindAlike");
        public static Logger logger = LogManager.GetCurrentClassLogger();
        public class CurrentState
        {
            public int EmailsProcessed;
            public int TotEmails;
            public CurrentState() { }
        }


        
        public AddinModule(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            
            InitializeComponent();
        }

        public AddinModule()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
        }

        public static AddinModule CurrentInstance
        {
            get { return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule; }
        }

        public Microsoft.Office.Interop.Excel._Application ExcelApp
        {
            get
            {
                return HostApplication as Microsoft.Office.Interop.Excel._Application;
            }
        }

        public Microsoft.Office.Interop.Word._Application WordApp
        {
            get
            {
                return HostApplication as Microsoft.Office.Interop.Word._Application;
            }
        }

        public Microsoft.Office.Interop.Outlook._Application OutlookApp
        {
            get
            {
                return HostApplication as Microsoft.Office.Interop.Outlook._Application;
            }
        }

        public Microsoft.Office.Interop.PowerPoint._Application PowerPointApp
        {
            get
            {
                return HostApplication as Microsoft.Office.Interop.PowerPoint._Application;
            }
        }

        public void SetOpenedFile(string sFile)
        {
            Common.FileOpened = sFile;
        }

        public void SetOpenFileType(string sFile)
        {
            // assume which type of file file
            if (!Common.FileReadAccess(sFile))
                return;
            FileInfo fFile = new FileInfo(sFile);
            if (fFile.Extension.Length < 4)
                return;
            String sExt = fFile.Extension.Substring(0, 4);
    
            switch (sExt)
            {
                case ".doc":
                    Common.WordDoc = true;
                    break;
                case ".xls":
                    Common.ExcelDoc = true;
                    break;
                case ".ppt":
                    Common.PowerPointDoc = true;
                    break;
                default:
                    break;
            }           
        }

        public void SetDebug()
        {
            Common.bDebug = true;                       
        }
        public void SetSimilarFilesMode()
        {
            Common.Mode = Common.OpMode.SimilarFiles; 
        }
        public void SetContainerMode()
        {
            Common.Mode = Common.OpMode.Containers; 
        }
        public void SetSearchMode(string sQuery)
        {
            Common.SearchQuery = sQuery;
            Common.Mode = Common.OpMode.WindowsSearch; 
        }
        public void DefaultAction(string s,  System.Windows.Forms.Label lblStatus = null)
        {
            Microsoft.Win32.RegistryKey oReg = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey BaseKeyRead = oReg.OpenSubKey("Software", true);
            Microsoft.Win32.RegistryKey AppNameKey = BaseKeyRead.CreateSubKey("FindAlike");
            Common.CallingProgram = "FindAlike";
            Microsoft.Win32.RegistryKey AppSubKey = AppNameKey.CreateSubKey(Common.Mode.ToString());
          
            // Set column widths according to mode
            for (int i = 0; i <= 9; i++)
            {
                if (Common.Mode.ToString() == "SimilarFiles")
                    if (AppSubKey.GetValue("Col" + i.ToString() + "Width") == null)
                        switch (i)
                        {
                            case 0:
                            case 1:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "260");
                                break;
                            case 6:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "-160");
                                break;
                            case 2:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "100");
                                break;
                            default:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "160");
                                break;
                        }
                if (Common.Mode.ToString() == "WindowsSearch")
                    if (AppSubKey.GetValue("Col" + i.ToString() + "Width") == null)
                        switch (i)
                        {
                            case 0:
                            case 1:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "260");
                                break;
                            case 3:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "-160");
                                break;
                            case 2:
                            default:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "160");
                                break;
                        }
                if (Common.Mode.ToString() == "Containers")
                    if (AppSubKey.GetValue("Col" + i.ToString() + "Width") == null)
                        switch (i)
                        {
                            case 0:
                            case 1:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "260");
                                break;
                            case 2:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "-160");
                                break;
                            default:
                                AppSubKey.SetValue("Col" + i.ToString() + "Width", "-160");
                                break;
                        }

            }

            Cluster frmAlike = new Cluster();
            if (Common.Mode == Common.OpMode.WindowsSearch)
            {
                frmAlike.SetColWidths();
                frmAlike.SetCaption("Windows Search");
                frmAlike.Show();
            }      

            String sFileName = Common.NullToEmpty(AppNameKey.GetValue("LocalConnection"));
            sFileName = sFileName + Common.dbLogin;
            if (s.Trim().Length == 0 && (Common.Mode == Common.OpMode.SimilarFiles || Common.Mode == Common.OpMode.Containers))
            {
                frmAlike.SetStatusLabel("No words in document to use for similarity matching");
                frmAlike.ShowNoData();
            }

            object oResult = AppNameKey.GetValue("NetworkConnection");
            if (oResult == null)
            {
                frmAlike.SetStatusLabel("Connection string to network  database not defined in registry entry HKCU\\Software\\FindAlike\\NetworkConnection.");
                frmAlike.Show();
            }
            else
            {
                if (!Common.TestConnection(oResult.ToString() + Common.dbLogin))
                {
                    frmAlike.SetStatusLabel("Connection  to network database with connection " + oResult.ToString() + " failed.");
                    frmAlike.Show();
                }
                else
                {
                    Common.sEnvNetwork = oResult.ToString();
                    if (Common.IsVistaConnection(oResult.ToString()))
                        Common.bNetworkVista = true;
                    else
                        Common.bNetworkVista = false;
                    object oLocalResult = AppNameKey.GetValue("LocalConnection");
                    if (oLocalResult == null)
                    {
                        frmAlike.SetStatusLabel("Connection string to local  database not defined in registry entry HKCU\\Software\\FindAlike\\LocalConnection. ");
                    }
                    else
                    {
                        if (!Common.TestConnection(oLocalResult.ToString() + Common.dbLogin))
                            frmAlike.SetStatusLabel("Connection  to local database with connection " + oLocalResult.ToString() + " failed. Check that  local database is created and accessible");
                        else
                            {
                                frmAlike.SetStatusLabel("Creating datasets..");
                                if (Common.CreateDataset(oLocalResult.ToString() + Common.dbLogin, 
                                    oResult.ToString() + Common.dbLogin))  // Network NVDB
                                    return;
                                Dictionary<string, string> oResultLic = new Dictionary<string, string>();
                                Common.IsLicensed(ref frmAlike.lblStatus, ref oResultLic, Common.sEnvNetwork);

                                if (frmAlike.lblStatus.Text.IndexOf("License OK") == -1)
                                    frmAlike.SetLicense(false);
                                else
                                    frmAlike.SetLicense(true);

                            }
                    }
                        if (oLocalResult != null)
                        {
                            Common.MaxWords = Convert.ToInt32(Common.GetConfig(Common.sEnvNetwork, "txtMaxWordCount", false));
                            Common.UnpackDataStore = Common.GetConfig(Common.sEnv, "txtUnpackDataStore", false); // Use local copy for searching
                            Common.ClassifierLocation = Common.GetConfig(Common.sEnv, "ClassifierLocation", false); // Use local copy for searching

                            Common.KlarityThreshold = Convert.ToDouble(Common.GetConfig(Common.sEnv, "cboAutoTagThresh", false));

                            DataRow oEntry = Common.UserLog.Tables["UserLog"].NewRow();
                            oEntry["UserName"] = System.Environment.UserName;
                            oEntry["ActionDate"] = DateTime.Now;
                            oEntry["FileOpened"] = Common.FileOpened;
                            Common.UserLog.Tables["UserLog"].Rows.Add(oEntry);
                            if (Common.bNetworkVista)
                                Common.UserLogAdapterVDB.Update(Common.UserLog.Tables["UserLog"]);
                            else
                                Common.UserLogAdapter.Update(Common.UserLog.Tables["UserLog"]);
                            Common.bLoading = true;
                            frmAlike.SetText( s.Trim());

                        }
                        // Show the form and restore its saved size
                        try
                        {
                            frmAlike.Show();
                            Common.bLoading = false;
                            object oWidth = AppNameKey.GetValue("FormWidth");
                            object oHeight = AppNameKey.GetValue("FormHeight");
                            if (oWidth != null)
                            {
                                frmAlike.Width = Math.Max(Convert.ToInt32(oWidth), 610);
                                frmAlike.Height = Math.Max(Convert.ToInt32(oHeight), 330);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        Cursor.Current = Cursors.Default;

                }
            }           
        }

        public string GetInfoString(AddinExpress.MSO.IRibbonControl control)
        {
            object oCurrentWindow = null;
            try
            {
                oCurrentWindow = HostApplication.GetType().InvokeMember(
                    "ActiveWindow",
                    BindingFlags.GetProperty, null, HostApplication,
                    null);
            }
            catch
            {

            }
            String sContent = "";
            if (oCurrentWindow != null)
            {
                switch (HostType)
                {
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaExcel:
                        Common.LaunchApp = "Excel";
                        Microsoft.Office.Interop.Excel.Window oExcelWindow;
                        oExcelWindow = oCurrentWindow as Microsoft.Office.Interop.Excel.Window;
                        Microsoft.Office.Interop.Excel.Worksheet oWorkSheet;
                        oWorkSheet = oExcelWindow.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
                        Microsoft.Office.Interop.Excel.Workbook oWorkBook = oWorkSheet.Parent as Microsoft.Office.Interop.Excel.Workbook;
                        Common.ExcelDoc = true;
                        Common.FileOpened = oWorkBook.FullName;
                        if (Common.NullToEmpty(Common.AppNameKey.GetValue("OfficeText")) != "True")
                        {
                            string sExt = System.IO.Path.GetExtension(Common.FileOpened);
                            string sCopyDoc = System.IO.Path.GetTempPath() + "ExcelDoc" + sExt;
                            // Delete file
                            try
                            {
                                if (System.IO.File.Exists(sCopyDoc))
                                {
                                    System.IO.File.SetAttributes(sCopyDoc, FileAttributes.Normal);
                                    System.IO.File.Delete(sCopyDoc);
                                }

                            }
                            catch (System.Exception ex)
                            {
                                Common.LogError("Error deleting file. Ensure that Excel has Protected View disabled in Trust Center for all sources and that virus protection is up to date. ", ex, "Error Deleting " + sCopyDoc);
                            }
                            if (System.IO.File.Exists(Common.FileOpened))
                            {
                                System.IO.File.Copy(Common.FileOpened, sCopyDoc);
                                return Common.GetFileContent2(sCopyDoc, false);
                            }
                        }
                        for (int i = 1; i <= oWorkBook.Worksheets.Count; i++)
                        {
                            oWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)oWorkBook.Worksheets[i];
                            Microsoft.Office.Interop.Excel.Range aRange;

                            aRange = oWorkSheet.UsedRange;
                            if (aRange.Count == 1)
                            {
                                // Only one cell has data
                                if (aRange.Value2 != null)
                                    sContent += aRange.Value2.ToString() + " ";
                            }
                            else
                            {
                                // Several cells have data
                                object[,] anArray = (object[,])aRange.get_Value(Microsoft.Office.Interop.Excel.XlRangeValueDataType.xlRangeValueDefault);

                                if (anArray != null)
                                {
                                    for (int j = 1; j <= oWorkSheet.UsedRange.Rows.Count; j++)
                                        for (int k = 1; k <= oWorkSheet.UsedRange.Columns.Count; k++)
                                        {
                                            if (anArray[j, k] != null)
                                                sContent += anArray[j, k].ToString() + " ";
                                        }
                                }
                            }
                        }

                        if (Marshal.IsComObject(oExcelWindow)) Marshal.ReleaseComObject(oExcelWindow);
                        break;
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaWord:
                        Common.LaunchApp = "Word";
                        Microsoft.Office.Interop.Word.Window oWordWindow;
                        oWordWindow = oCurrentWindow as Microsoft.Office.Interop.Word.Window;
                        Common.FileOpened = oWordWindow.Document.FullName;
                        Common.WordDoc = true;
                        if (Common.NullToEmpty(Common.AppNameKey.GetValue("OfficeText")) != "True")
                        {
                            string sExt = System.IO.Path.GetExtension(Common.FileOpened);
                            string sCopyDoc = System.IO.Path.GetTempPath() + "WordDoc" + sExt;
                            // Delete file
                            try
                            {
                                if (System.IO.File.Exists(sCopyDoc))
                                {
                                    System.IO.File.SetAttributes(sCopyDoc, FileAttributes.Normal);
                                    System.IO.File.Delete(sCopyDoc);
                                }

                            }
                            catch (System.Exception ex)
                            {
                                Common.LogError("Error deleting file. Ensure that Word  has Protected View disabled in Trust Centre for all sources and that virus protection is up to date. ", ex, "Error Deleting " + sCopyDoc);
                            }
                            if (System.IO.File.Exists(Common.FileOpened))
                            {
                                System.IO.File.Copy(Common.FileOpened, sCopyDoc);
                                string sCopyDocText =  Common.GetFileContent2(sCopyDoc, false);
                                return sCopyDocText;
                            }
                        }
                        try
                        {
                            oWordWindow.Selection.WholeStory();
                        }
                        catch (Exception ex)
                        {
                            Common.LogError("Failed to extract text from Word doc. May be due to presence of signed macros in docm file", ex);
                            if (Marshal.IsComObject(oWordWindow)) Marshal.ReleaseComObject(oWordWindow); 
                            return sContent;
                        }

                        oWordWindow.Selection.Copy();
                        IDataObject data = Clipboard.GetDataObject();
                        sContent = data.GetData(DataFormats.Text).ToString();
                        if (Marshal.IsComObject(oWordWindow)) Marshal.ReleaseComObject(oWordWindow);
                        break;
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint:
                        Common.LaunchApp = "PowerPoint";
                        Microsoft.Office.Interop.PowerPoint.DocumentWindow oPPDocWindow;
                        oPPDocWindow = oCurrentWindow as Microsoft.Office.Interop.PowerPoint.DocumentWindow;
                        Microsoft.Office.Interop.PowerPoint._Presentation oCurrentPresentation = oPPDocWindow.Presentation;
                        Common.PowerPointDoc = true;
                        Common.FileOpened = oCurrentPresentation.FullName;
                        if (Common.NullToEmpty(Common.AppNameKey.GetValue("OfficeText")) != "True")
                        {
                            string sExt = System.IO.Path.GetExtension(Common.FileOpened);
                            string sCopyDoc = System.IO.Path.GetTempPath() + "PowerPointDoc" + sExt;
                            // Delete file
                            try
                            {
                                if (System.IO.File.Exists(sCopyDoc))
                                {
                                    System.IO.File.SetAttributes(sCopyDoc, FileAttributes.Normal);
                                    System.IO.File.Delete(sCopyDoc);
                                }

                            }
                            catch (System.Exception ex)
                            {
                                Common.LogError("Error deleting file. Ensure that PowerPoint has Protected View disabled in Trust Center for all sources and that virus protection is up to date. ", ex, "Error Deleting " + sCopyDoc);
                            }
                            if (System.IO.File.Exists(Common.FileOpened))
                            {
                                System.IO.File.Copy(Common.FileOpened, sCopyDoc);
                                return Common.GetFileContent2(sCopyDoc, false);
                            }
                        }
                        for (int j = 0; j < oCurrentPresentation.Slides.Count; j++)
                        {
                            foreach (Microsoft.Office.Interop.PowerPoint.Shape oPP in oCurrentPresentation.Slides[j + 1].Shapes)
                            {
                                if (oPP.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                {
                                    if (oPP.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        Microsoft.Office.Interop.PowerPoint.TextRange oText = oPP.TextFrame.TextRange;
                                        string sText = oText.Text;
                                        sContent += sText + " ";
                                    }
                                }
                            }
                        }
                        if (Marshal.IsComObject(oPPDocWindow)) Marshal.ReleaseComObject(oPPDocWindow);
                        break;
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook:
                        Common.LaunchApp = "Outlook";
                        if (AppNameKey.GetValue("ProcessIncoming") == null)
                            AppNameKey.SetValue("ProcessIncoming", "False");
                        object ActiveWindow = control.Context;
                        if (ActiveWindow is Microsoft.Office.Interop.Outlook.Inspector)
                            sContent = ActionInInspector();
                        else if (control.Context is Microsoft.Office.Interop.Outlook.Explorer)
                            sContent = ActionInExplorer();
                        if (Marshal.IsComObject(ActiveWindow)) Marshal.ReleaseComObject(ActiveWindow);
                        break;
                    default:
                        sContent = AddinName + " doesn't support " + HostName;
                        break;
                }
            }
            return sContent;
        }

        public void GetOpenedFileName(AddinExpress.MSO.IRibbonControl control)
        {
           
            object oCurrentWindow = null;
            try
            {
                oCurrentWindow = HostApplication.GetType().InvokeMember(
                    "ActiveWindow",
                    BindingFlags.GetProperty, null, HostApplication,
                    null);
            }
            catch
            {

            }
            if (oCurrentWindow != null)
            {
                switch (HostType)
                {
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaExcel:
                        Common.LaunchApp = "Excel";
                        Microsoft.Office.Interop.Excel.Window oExcelWindow;
                        oExcelWindow = oCurrentWindow as Microsoft.Office.Interop.Excel.Window;
                        Microsoft.Office.Interop.Excel.Worksheet oWorkSheet;
                        oWorkSheet = oExcelWindow.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
                        Microsoft.Office.Interop.Excel.Workbook oWorkBook = oWorkSheet.Parent as Microsoft.Office.Interop.Excel.Workbook;
                        Common.ExcelDoc = true;
                        Common.FileOpened = oWorkBook.FullName;
                       
                        if (Marshal.IsComObject(oExcelWindow)) Marshal.ReleaseComObject(oExcelWindow);
                        break;
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaWord:
                        Common.LaunchApp = "Word";
                        Microsoft.Office.Interop.Word.Window oWordWindow;
                        oWordWindow = oCurrentWindow as Microsoft.Office.Interop.Word.Window;
                        Common.FileOpened = oWordWindow.Document.FullName;
                        Common.WordDoc = true;
                       
                        if (Marshal.IsComObject(oWordWindow)) Marshal.ReleaseComObject(oWordWindow);
                        break;
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint:
                        Common.LaunchApp = "PowerPoint";
                        Microsoft.Office.Interop.PowerPoint.DocumentWindow oPPDocWindow;
                        oPPDocWindow = oCurrentWindow as Microsoft.Office.Interop.PowerPoint.DocumentWindow;
                        Microsoft.Office.Interop.PowerPoint._Presentation oCurrentPresentation = oPPDocWindow.Presentation;
                        Common.PowerPointDoc = true;
                        Common.FileOpened = oCurrentPresentation.FullName;
                       
                        if (Marshal.IsComObject(oPPDocWindow)) Marshal.ReleaseComObject(oPPDocWindow);
                        break;
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook:
                        Common.LaunchApp = "Outlook";
                        string sActiveWindow = "";
                        object ActiveWindow = control.Context;
                        if (ActiveWindow is Microsoft.Office.Interop.Outlook.Inspector)
                            sActiveWindow = ActionInInspector();
                        else if (control.Context is Microsoft.Office.Interop.Outlook.Explorer)
                            sActiveWindow = ActionInExplorer();
                        if (Marshal.IsComObject(ActiveWindow)) Marshal.ReleaseComObject(ActiveWindow);
                        break;
                    default:
                        Common.FileOpened = AddinName + " doesn't support " + HostName;
                        break;
                }
            }
        }
        private void IndexFolderItems(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            Microsoft.Office.Interop.Outlook._Application objApp = (Microsoft.Office.Interop.Outlook.Application)System.Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
            Microsoft.Office.Interop.Outlook.Folder rootFolder = objApp.Session.DefaultStore.GetRootFolder() as Microsoft.Office.Interop.Outlook.Folder;
           

            K3COM.CCategoriser oKlarity = (K3COM.CCategoriser)System.Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("442CE495-5E4D-4F49-B983-9F067A29B645")));
            oKlarity.ConceptThreshold = Common.KlarityThreshold;
            oKlarity.NoOfKeywords = 5;
            oKlarity.NoOfSentences = 0;
            oKlarity.RestrictKeywords = true;
            int iConceptHandle = oKlarity.LoadConceptSet("K3Test", "<CONCEPT-SET-LICENSE-KEY>", Common.ClassifierLocation);
            EnumerateFolders(rootFolder, oKlarity, iConceptHandle, worker, e);
        }
        private void EnumerateFolders(Microsoft.Office.Interop.Outlook.Folder folder, K3COM.CCategoriser oKlarity, int iConceptHandle, System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            AddinModule.CurrentState MailItems = new AddinModule.CurrentState();
            Microsoft.Office.Interop.Outlook.Folders childFolders = folder.Folders;
            
            if (childFolders.Count > 0)
            {
                foreach (Microsoft.Office.Interop.Outlook.Folder childFolder in childFolders)
                {
                    Microsoft.Office.Interop.Outlook.Items oItems = childFolder.Items;
                    for (int i = 1; i <= oItems.Count; i++)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        if (oItems[i] is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            Microsoft.Office.Interop.Outlook.MailItem oMail = oItems[i];
                            if (oMail.LastModificationTime > DateTime.Now.AddDays(-7))
                            {
                                string aDoc = oMail.Body;
                                string oConcepts = "";
                                string oKeyWords = "";
                                string oDescription = "";
                                if (aDoc != null)
                                {
                                    String result = oKlarity.ProcessDocument(aDoc, iConceptHandle);
                                    ExtractResults(result,
                                        null,
                                        ref oConcepts, ref oKeyWords, ref oDescription);

                                    Common.MailItemCount++;
                                    oKeyWords = oKeyWords.Replace(";;", ",");
                                    oKeyWords = oKeyWords.Replace(";", ",");
                                    if (oKeyWords.Length > 0)
                                        oKeyWords = oKeyWords.Substring(0, oKeyWords.Length - 1);
                                    Common.Keywords = oKeyWords;

                                }

                            }
                            // Report progress as a count of processed mails.
                            MailItems.EmailsProcessed = Common.MailItemCount;
                            worker.ReportProgress(0, MailItems);
                        }
                    }

                    // Call EnumerateFolders using childFolder, to recurse.
                    EnumerateFolders(childFolder, oKlarity, iConceptHandle, worker, e);
                }
            }
        }

        private void ExtractResults(string psResults,
            Hashtable poExcludedKeywords,
            ref string psConcepts, ref string psKeywords, ref string psDescription)
        {
            XmlDocument poDocument;

            poDocument = new XmlDocument();
            poDocument.LoadXml(psResults);

            psConcepts = "";
            psKeywords = "";
            psDescription = "";

            //Concepts
            Hashtable poConceptsTempHashTable = new Hashtable();

            //Description
            if (psDescription.Length == 0)
                psDescription = "No description generated.";

            if (poDocument.SelectSingleNode("/K3Results/Keywords") != null)
            {
                foreach (XmlNode oNode in poDocument.SelectSingleNode("/K3Results/Keywords").ChildNodes)
                {
                    //Strip excluded keywords out.
                    if (poExcludedKeywords == null || !poExcludedKeywords.ContainsKey(oNode.InnerText.ToLower()))
                        psKeywords += (oNode.InnerText + ";");
                }
            }

            if (poDocument.SelectSingleNode("/K3Results/Concepts") != null)
            {
                foreach (XmlNode oNode in poDocument.SelectNodes("/K3Results/Concepts/ConceptResult/Name"))
                {
                    poConceptsTempHashTable.Add(oNode.InnerText, null);
                }
            }

            // Order concepts by alpha and remove intermediate concepts
            psConcepts = GetValidConcepts(poConceptsTempHashTable);

        }
        private string GetValidConcepts(Hashtable poConcepts)
        {
            Hashtable poConceptsTemp = new Hashtable();
            String psConcepts = null;

            string[] arrConcepts = new string[poConcepts.Keys.Count];
            poConcepts.Keys.CopyTo(arrConcepts, 0);

            Array.Sort(arrConcepts);

            foreach (string oConcept in arrConcepts)
            {
                if (ParentConceptsExist(poConcepts, oConcept))
                {
                    poConceptsTemp.Add(oConcept, null);
                    RemoveParentConcepts(poConceptsTemp, oConcept);
                }
            }

            foreach (string oConcept in poConceptsTemp.Keys)
            {
                psConcepts = psConcepts + oConcept + ";";
            }

            return psConcepts;
        }
        private bool ParentConceptsExist(Hashtable poConcepts, string psConcept)
        {
            int slashIndex = 0;
            string psParentConcept = null;

            slashIndex = psConcept.LastIndexOf("/"); //is there a parent?
            if (slashIndex > 0)
            {
                psParentConcept = psConcept.Substring(0, slashIndex);
                if (!poConcepts.ContainsKey(psParentConcept))
                {
                    return false;
                }
                else
                {
                    return ParentConceptsExist(poConcepts, psParentConcept);
                }
            }
            else
            {
                return poConcepts.ContainsKey(psConcept);
            }
        }
        private void RemoveParentConcepts(Hashtable poConcepts, string psConcept)
        {
            int slashIndex = 0;
            string parentConcept = null;

            slashIndex = psConcept.LastIndexOf("/");
            if (slashIndex > 0)
            {
                parentConcept = psConcept.Substring(0, slashIndex);
                poConcepts.Remove(parentConcept);
                RemoveParentConcepts(poConcepts, parentConcept);
            }
        }
        private string ActionInExplorer()
        {
            Microsoft.Office.Interop.Outlook.Explorer oActiveExplorer = OutlookApp.ActiveExplorer();
            if (oActiveExplorer != null)
            {
                string oBody = GetBody(oActiveExplorer);
                if (Marshal.IsComObject(oActiveExplorer)) Marshal.ReleaseComObject(oActiveExplorer);
                return oBody;
            }
            return null;
        }

        private string ActionInInspector()
        {
            // The Inspector is a current window object we can access
            Microsoft.Office.Interop.Outlook.Inspector oActiveInspector =  OutlookApp.ActiveInspector();
            if (oActiveInspector != null)
            {
                Microsoft.Office.Interop.Outlook.MailItem oCurrentItem = oActiveInspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                Common.mailItem = oCurrentItem;
                Common.sOutlookEntryID = oCurrentItem.EntryID;


                string sSubjectString = oActiveInspector.Caption.Replace(" - Message (HTML)", "");
                sSubjectString = sSubjectString.Replace(" - Message (Plain Text)", "");
                Common.FileOpened = sSubjectString;


                string oBody = GetBody(oActiveInspector);
                if (Marshal.IsComObject(oActiveInspector)) Marshal.ReleaseComObject(oActiveInspector);
                return oBody;
            }
            return null;
        }
        internal string GetBody(object ExplorerOrInspector)
        {
            Microsoft.Office.Interop.Outlook.Selection selection = null;
            object selObject = null;
            string strBody = null;
            if (ExplorerOrInspector is Microsoft.Office.Interop.Outlook.Explorer)
            {
                try
                {
                    selection = (ExplorerOrInspector as
                        Microsoft.Office.Interop.Outlook.Explorer).Selection;
                    if (selection.Count > 0)
                        selObject = selection[1]
                            as Microsoft.Office.Interop.Outlook.MailItem;
                }
                catch { }
                finally
                { if (selection != null && Marshal.IsComObject(selection)) Marshal.ReleaseComObject(selection); }
            }
            else if (ExplorerOrInspector is Microsoft.Office.Interop.Outlook.Inspector)
            {
                try
                {
                    selObject = (ExplorerOrInspector as
                        Microsoft.Office.Interop.Outlook.Inspector).CurrentItem
                        as Microsoft.Office.Interop.Outlook.MailItem;
                }
                catch { }
            }
            if (selObject != null)
            {
                strBody = selObject.GetType().InvokeMember("Body",
                    System.Reflection.BindingFlags.GetProperty,
                    null, selObject, null).ToString() + "'";
                if (Marshal.IsComObject(selObject)) Marshal.ReleaseComObject(selObject);
            }
            return strBody;

        }
        private void SimilarFilesButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (System.Diagnostics.Process.GetProcessesByName("MaintainLocalDB").Length > 0)
            {
                MessageBox.Show("Cannot show Similar Files while MaintainLocalDB is running - close it and restart.");
                return;
            }
            if (TestRegKeyValTrue(AppNameKey.GetValue("Debug")))
                MessageBox.Show("Before Set Connections Common.sEnv = '" + Common.sEnv + "'");
            Cursor.Current = Cursors.WaitCursor;
            if (Common.sEnv == "")
                Common.SetConnections();
            if (TestRegKeyValTrue(AppNameKey.GetValue("Debug")))
                MessageBox.Show("Common.sEnv = '" + Common.sEnv + "'");
            if (Common.RecordsInTable(Common.sEnv, "Files", "", "", true) == 0 && Common.RecordsInTable(Common.sEnvNetwork, "Files", "", "", true) == 0)
            {
                MessageBox.Show("No Crawl index present to determine Similar Files. Create Index from FindAlike Application.");
                Cursor.Current = Cursors.Default;
                return;
            }

            Common.Mode = Common.OpMode.SimilarFiles;
            DefaultAction(GetInfoString(control));
            Cursor.Current = Cursors.Default; 

        }
        private void adxcmdSimilarFiles_Click(object sender)
        {
        }

       
        private void Containers_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (Common.LicenseCode < 5)
            {
                MessageBox.Show("Current license does not support Containers operation. Obtain Workgroup ProEDRMS license key");
                return;
            }
            if (System.Diagnostics.Process.GetProcessesByName("MaintainLocalDB").Length > 0)
            {
                MessageBox.Show("Cannot show Containers results while MaintainLocalDB is running - close it and restart.");
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            if (Common.sEnv == "")
                Common.SetConnections();
            if (Common.RecordsInTable(Common.sEnv, "Files", "", "", true) == 0 && Common.RecordsInTable(Common.sEnvNetwork, "Files", "", "", true) == 0)
            {
                MessageBox.Show("No Crawl index present to show similar files in containers. Create Index from FindAlike Application.");
                Cursor.Current = Cursors.Default;
                return;
            }
            Common.Mode = Common.OpMode.Containers;
            DefaultAction(GetInfoString(control));
            Cursor.Current = Cursors.Default; 
        }

       
        private void WindowsSearchButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (System.Diagnostics.Process.GetProcessesByName("MaintainLocalDB").Length > 0)
            {
                MessageBox.Show("Cannot use Search while MaintainLocalDB is running - close it and restart.");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
    
            Common.Mode = Common.OpMode.WindowsSearch;
            if (Common.sEnv == "")
                Common.SetConnections();
            String s = GetInfoString(control);
            DefaultAction("");
            Cursor.Current = Cursors.Default;
        }

        private void btnTag_Click(object sender)
        {
            GetSelectedMails();
        }
    

        private void GetSelectedMails(bool bAutoTag = false)
        {
            int iCount = 0;
            if (Common.sEnv == "")
                Common.SetConnections();
            try
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = OutlookApp.ActiveExplorer();
                if (explorer != null)
                {
                    if (Common.NullToEmpty(AppNameKey.GetValue("TagStore")) != "Metadata")
                    {
                        System.Windows.Forms.MessageBox.Show("Email tags cannot be stored unless Tag Mode option is set to MetaData. Select this mode on the Tags & Search tab, Search Stores & Tag Mode sub-tab of Configuration");
                        return;
                    }
                    Microsoft.Office.Interop.Outlook.Selection selection = explorer.Selection;
                    System.Windows.Forms.MessageBoxManager.Unregister();
                     if (selection.Count == 0)
                    {
                        MessageBox.Show("No mail items selected for tagging. Select at least one mail item to tag.");
                        return;

                    }
                    if (MessageBox.Show(selection.Count + " mail items selected. Tag them?", "Tag Mail Items",
                        MessageBoxButtons.YesNo) == DialogResult.No)
                        return;
                    Cursor.Current = Cursors.WaitCursor;
                    String sToTag = "";
                    List<string> sEntryIDs = new List<string>();
                    if (selection != null && selection.Count > 0)
                    {
                        foreach (Object selectedItem in explorer.Selection)
                        {
                            if (selectedItem is Microsoft.Office.Interop.Outlook.MailItem)
                            {
                                Microsoft.Office.Interop.Outlook.MailItem oMail = (Microsoft.Office.Interop.Outlook.MailItem)
                                selectedItem;
                                Microsoft.Office.Interop.Outlook.Folder oParentFolder = (Microsoft.Office.Interop.Outlook.Folder)oMail.Parent;
                                string sFolderPath = "";
                                this.FolderPath(oParentFolder, ref sFolderPath);
                                sEntryIDs.Add(oMail.EntryID);
                                sToTag = sToTag  + oMail.EntryID + sFolderPath.Substring(0, sFolderPath.Length - 1) + "::";
                                iCount++;
                            }
                        }
                    }
                    if (Marshal.IsComObject(explorer)) Marshal.ReleaseComObject(explorer);
                    if (bAutoTag)
                    {
                        foreach (String sEntryID in sEntryIDs)
                        {
                            ApplyTags.AutoTagNewMail(sEntryID);
                        }
                    }
                    else
                    {
                        ApplyTags oTag = new ApplyTags(sToTag, "", "", "", "");
                        oTag.Show();
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }
        private void FolderPath(Microsoft.Office.Interop.Outlook.Folder oFolder, ref string sPath)
        {
            sPath = oFolder.Name + "\\" + sPath; 
            try
            {
                FolderPath((Microsoft.Office.Interop.Outlook.Folder)oFolder.Parent, ref sPath);
            }
            catch (System.Exception)
            {
            }

        }

        private void btnStopIndexing_Click(object sender)
        {
            MessageBox.Show("Autoclassification not yet implemented.");
            return;
        }

        private void adxCommandBarButton2_Click(object sender)
        {
            WindowsSearch();
        }
        private void WindowsSearch()
        {
            Common.Mode = Common.OpMode.WindowsSearch;
            if (Common.sEnv == "")
                Common.SetConnections();
            DefaultAction("");
        }

        private void btnSearch_Click(object sender)
        {
            WindowsSearch();

        }

        private void TagButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (System.Diagnostics.Process.GetProcessesByName("MaintainLocalDB").Length > 0)
            {
                MessageBox.Show("Cannot add Tags while MaintainLocalDB is running - close it and restart.");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;

            Common.Mode = Common.OpMode.Tag;
            Common.CallingProgram = "FindAlike";
            // This gets Common.FileOpened to filename or Outlook entry to be tagged
            GetOpenedFileName(control);

            if (Common.sEnv == "")
                Common.SetConnections();
            Common.CreateDataset(Common.sEnv, Common.sEnvNetwork);
            if (Common.bNetworkVista)
                Common.MaxWords = Convert.ToInt32(Common.GetConfig(ref Common.NetworkConnectionVDB, "txtMaxWordCount"));
            else
                Common.MaxWords = Convert.ToInt32(Common.GetConfig(ref Common.NetworkConnection, "txtMaxWordCount"));


            if (Common.NullToEmpty(Common.sOutlookEntryID) !="")
            {
                if (Common.CreateDataset(Common.sEnv, Common.sEnvNetwork))  // NVDB
                    return;
                ApplyTags ApplyTagsForm = new ApplyTags("", Common.sOutlookEntryID, Common.NullToEmpty(Common.mailItem.Subject), "MAP.IPM.Note.Read", "");
                ApplyTagsForm.Show();
            }
             else
            {
                string sContent = GetInfoString(control);
                ShowTagScreen(sContent);
            }
            
            Cursor.Current = Cursors.Default; 
        }

        private void adxWordEvents_DocumentOpen(object sender, object hostObj)
        {
            return;
        }
        private void ShowTagScreen(string sContent)
        {
          
            object oCurrentWindow = null;
            try
            {
                oCurrentWindow = HostApplication.GetType().InvokeMember(
                    "ActiveWindow",
                    BindingFlags.GetProperty, null, HostApplication,
                    null);
            }
            catch
            {

            }
            if (oCurrentWindow != null)
            {
                switch (HostType)
                {
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaExcel:

                        Microsoft.Office.Interop.Excel.Window oExcelWindow;
                        oExcelWindow = oCurrentWindow as Microsoft.Office.Interop.Excel.Window;
                        Microsoft.Office.Interop.Excel.Worksheet oWorkSheet;
                        oWorkSheet = oExcelWindow.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
                        Microsoft.Office.Interop.Excel.Workbook oWorkBook = oWorkSheet.Parent as Microsoft.Office.Interop.Excel.Workbook;
                        ApplyTags ApplyTagsForm = new ApplyTags(Common.FileOpened, "", "", "", sContent, oWorkBook);
                        ApplyTagsForm.Show();
                        break;
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaWord:
                        Microsoft.Office.Interop.Word.Window oWordWindow;
                        oWordWindow = oCurrentWindow as Microsoft.Office.Interop.Word.Window;
                        ApplyTagsForm = new ApplyTags(Common.FileOpened, "", "", "", sContent, oWordWindow.Document);
                        ApplyTagsForm.Show();
                        break;
                    case AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint:
                        Microsoft.Office.Interop.PowerPoint.DocumentWindow oPPDocWindow;
                        oPPDocWindow = oCurrentWindow as Microsoft.Office.Interop.PowerPoint.DocumentWindow;
                        Microsoft.Office.Interop.PowerPoint._Presentation oCurrentPresentation = oPPDocWindow.Presentation;
                        ApplyTagsForm = new ApplyTags(Common.FileOpened, "", "", "", sContent, oCurrentPresentation);
                        ApplyTagsForm.Show();

                        break;
                }
            }

            return;
        }

        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            Common.CallingProgram = "FindAlike";
            ConfigNLog();
            if (AppNameKey.GetValue("ProcessIncoming") == null)
                AppNameKey.SetValue("ProcessIncoming", "False");
                try
                {
                    if (AppNameKey.GetValue("ProcessIncoming").ToString() == "False")
                        chkProcessIncoming1.Pressed = false;
                    else
                        chkProcessIncoming1.Pressed = true;
                }
                catch
                {
                }
            bLoading = false;
        }

        public void TestOutlook()
        {
            Microsoft.Office.Interop.Outlook._Application objApp = (Microsoft.Office.Interop.Outlook.Application)System.Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));

        }
        public static void ConfigNLog()
        {
            string xml = $@"
            <nlog xmlns=""http://www.nlog-project.org/schemas/NLog.xsd""
                xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
                <targets>
                    <target name=""file"" xsi:type=""File""
                            layout=""${{longdate}} ${{logger}} ${{message}}"" 
                            fileName=""${{specialfolder:ApplicationData}}\FindAlike\NewMails.txt""
                            keepFileOpen=""false""
                            encoding=""iso-8859-2"" />
                </targets>
                <rules>
                    <logger name=""*""  writeTo=""file"" />
                </rules>
            </nlog>";

            var stringReader = new StringReader(xml);
            XmlReader xmlReader = XmlReader.Create(stringReader);
            var loggingConfiguration = new NLog.Config.XmlLoggingConfiguration(xmlReader, null);
            NLog.LogManager.Configuration = loggingConfiguration;
        }

        private void adxOutlookEvents_NewMailEx(object sender, string entryIDCollection)
        {
            if (AppNameKey.GetValue("ProcessIncoming").ToString() == "False")
                return;
            if (Common.sEnv == "")
                Common.SetConnections();
            Microsoft.Office.Interop.Outlook.NameSpace ns = null;
            object newMailObject = null;
            try
            {
                ns = OutlookApp.GetNamespace("MAPI");
                aTimer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimedEvent);
                aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                int iOverdue = 5000;              
                try
                {
                    if (AppNameKey.GetValue("NewMailDelay") != null)
                        iOverdue = Convert.ToInt32(AppNameKey.GetValue("NewMailDelay"));

                }
                catch
                { 
                }
                aTimer.Interval = iOverdue;

                string[] sEntryIDArray = entryIDCollection.Split(',');
                for (int i = 0; i < sEntryIDArray.Length; i++)
                {
                    newMailObject = ns.GetItemFromID(sEntryIDArray[i], Type.Missing);
                    if (newMailObject != null)
                    {
                        if (newMailObject is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            var msg = (Microsoft.Office.Interop.Outlook.MailItem)newMailObject;
                            string sMesg = "FindAlike Check found msg " + Environment.NewLine + string.Format("{0} ->{1} {2}", msg.Subject, msg.ReceivedTime, msg.EntryID);
                           
                            if (Common.NullToEmpty(AppNameKey.GetValue("Administrator")) == "True")
                                logger.Info(sMesg);
                            lock (NewMailEntryIDs)
                                NewMailEntryIDs.Add(msg.EntryID);


                        }
                        if (Marshal.IsComObject(newMailObject)) Marshal.ReleaseComObject(newMailObject);
                    }
                }
            }
            finally
            {
                if (ns != null && Marshal.IsComObject(ns))
                    Marshal.ReleaseComObject(ns);
                aTimer.Enabled = true;

            }
        }
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            aTimer.Enabled = false;
            TagNewMails();

        }
        private void adxOutlookEvents_SyncEnd(object sender, object syncObject)
        {
            TagNewMails();
        }
        /// <summary>
        /// Tags the mails that NewMailEx queued. The queue is taken under its lock, because the
        /// timer runs on another thread while NewMailEx goes on adding to it.
        /// </summary>
        private void TagNewMails()
        {
            List<String> entryUnprocessed = new List<string>();
            lock (NewMailEntryIDs)
            {
                entryUnprocessed.AddRange(NewMailEntryIDs);
                NewMailEntryIDs.Clear();
            }
            foreach (String sEntryID in entryUnprocessed)
            {
                ApplyTags.AutoTagNewMail(sEntryID);
            }
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
          
        }

        private void btnSearch1_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            WindowsSearch();
        }

        private void btnTag1_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            GetSelectedMails();

        }

        private void chkProcessIncoming1_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (bLoading)
                return;
            if (Common.NullToEmpty(AppNameKey.GetValue("TagStore")) != "Metadata")
            {
                System.Windows.Forms.MessageBox.Show("Incoming email tags cannot be stored unless Tag Mode option is set to MetaData. Select this mode on the Tags & Search tab, Search Stores & Tag Mode sub-tab of Configuration");
                AppNameKey.SetValue("ProcessIncoming", "False");
                chkProcessIncoming1.Pressed = false;
                return;
            }
            if (AppNameKey.GetValue("ProcessIncoming") == null)
            {
                AppNameKey.SetValue("ProcessIncoming", "False");

            }
            else
            {
                if (AppNameKey.GetValue("ProcessIncoming").ToString() == "True")
                {
                    AppNameKey.SetValue("ProcessIncoming", "False");

                }
                else
                    AppNameKey.SetValue("ProcessIncoming", "True");
            }

        }

        private void btnAutoTag_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            GetSelectedMails(true);
        }
    }

}
