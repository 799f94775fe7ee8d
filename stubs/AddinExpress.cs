// Stand-in for Add-in Express (AddinExpress.MSO), the framework that loads this add-in into Office.
// Only what the add-in uses, plus the calls Office makes on an add-in: OnConnection and
// OnStartupComplete (IDTExtensibility2) raise AddinInitialize and AddinStartupComplete,
// OnDisconnection unhooks the Outlook events, a ribbon
// control's Click is Office running its onAction callback, and the Outlook events come from the
// host's Outlook application.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    [Flags]
    public enum ADXOfficeHostApp { ohaExcel = 1, ohaWord = 2, ohaOutlook = 4, ohaPowerPoint = 8 }

    [Flags]
    public enum ADXRibbons { rbWord = 1, rbExcel = 2, rbPowerPoint = 4, rbOutExplorer = 8 }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXOlNewMailEx_EventHandler(object sender, string entryIDCollection);
    public delegate void ADXOlSyncObjectEnd_EventHandler(object sender, object syncObject);

    public interface IRibbonControl
    {
        string Id { get; }
        /// <summary>The window the control was clicked in.</summary>
        object Context { get; }
    }

    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; private set; }
        public ADXOfficeHostApp HostType { get; private set; }
        public string HostName { get; private set; } = "";
        public string AddinName { get; set; }
        public string PageTitle { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public List<ADXOlFolderPage> FolderPages { get; } = new List<ADXOlFolderPage>();
        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;

        public ADXAddinModule() { CurrentInstance = this; }

        public virtual IContainer GetContainer() => null;
        public virtual void UninstallControls() { }
        /// <summary>
        /// ADXRegister and ADXUnregister do nothing in this stub; in Add-in Express they write and
        /// remove the registry entries through which Office finds and loads the add-in.
        /// </summary>
        public static void ADXRegister(Type t) { }
        public static void ADXUnregister(Type t) { }

        /// <summary>Office loads the add-in into its application.</summary>
        public void OnConnection(object Application, int ConnectMode, object AddInInst, ref Array custom)
        {
            HostApplication = Application;
            if (Application is Microsoft.Office.Interop.Word._Application) { HostType = ADXOfficeHostApp.ohaWord; HostName = "Word"; }
            else if (Application is Microsoft.Office.Interop.Excel._Application) { HostType = ADXOfficeHostApp.ohaExcel; HostName = "Excel"; }
            else if (Application is Microsoft.Office.Interop.PowerPoint._Application) { HostType = ADXOfficeHostApp.ohaPowerPoint; HostName = "PowerPoint"; }
            else if (Application is Outlook._Application outlook)
            {
                HostType = ADXOfficeHostApp.ohaOutlook;
                HostName = "Outlook";
                foreach (IComponent c in GetContainer().Components)
                    if (c is ADXOutlookAppEvents events) events.Connect(outlook);
            }
            AddinInitialize?.Invoke(this, EventArgs.Empty);
        }

        public void OnStartupComplete(ref Array custom) => AddinStartupComplete?.Invoke(this, EventArgs.Empty);

        /// <summary>Office unloads the add-in.</summary>
        public void OnDisconnection(int RemoveMode, ref Array custom)
        {
            foreach (IComponent c in GetContainer().Components)
                if (c is ADXOutlookAppEvents events) events.Disconnect();
        }
    }

    public class ADXRibbonControl : Component
    {
        public ADXRibbonControl(IContainer container) { container.Add(this); }
        public string Caption { get; set; }
        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public Color ImageTransparentColor { get; set; }
        public List<ADXRibbonControl> Controls { get; } = new List<ADXRibbonControl>();
    }

    public class ADXRibbonTab : ADXRibbonControl { public ADXRibbonTab(IContainer container) : base(container) { } }

    public class ADXRibbonGroup : ADXRibbonControl { public ADXRibbonGroup(IContainer container) : base(container) { } }

    public class ADXRibbonButton : ADXRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }
        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>Office runs the control's onAction callback for a click in the window context.</summary>
        public virtual void Click(object context) => RaiseClick(context, false);
        protected void RaiseClick(object context, bool pressed) => OnClick?.Invoke(this, new RibbonControl(Id, context), pressed);
    }

    public class ADXRibbonCheckBox : ADXRibbonButton
    {
        public ADXRibbonCheckBox(IContainer container) : base(container) { }
        public bool Pressed { get; set; }
        public override void Click(object context)
        {
            Pressed = !Pressed;
            RaiseClick(context, Pressed);
        }
    }

    class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context) { Id = id; Context = context; }
        public string Id { get; }
        public object Context { get; }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container) { container.Add(this); }
        public event ADXOlNewMailEx_EventHandler NewMailEx;
        public event ADXOlSyncObjectEnd_EventHandler SyncEnd;

        Outlook._Application outlook;

        internal void Connect(Outlook._Application outlook)
        {
            this.outlook = outlook;
            outlook.NewMailEx += OnNewMailEx;
            outlook.SyncEnd += OnSyncEnd;
        }

        internal void Disconnect()
        {
            if (outlook == null) return;
            outlook.NewMailEx -= OnNewMailEx;
            outlook.SyncEnd -= OnSyncEnd;
        }

        void OnNewMailEx(string ids) => NewMailEx?.Invoke(this, ids);
        /// <summary>
        /// In this stub syncObject is always null, while Add-in Express passes the SyncObject whose
        /// synchronization ended.
        /// </summary>
        void OnSyncEnd() => SyncEnd?.Invoke(this, null);
    }

    public class ADXOlFolderPage : Component
    {
        public ADXOlFolderPage(IContainer container) { container.Add(this); }
        public object PageControl { get; set; }
        public string PageTitle { get; set; }
    }
}
