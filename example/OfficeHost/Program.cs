// The start: does the installer's part once (ExeDir, the template database and the manual files in
// %APPDATA%\FindAlike, pdftotext, the settings the FindAlike application would have written), then
// Office's part: the host application stand-in with the document or mails, the add-in module loaded
// into it, and a window with the module's ribbon controls for that application.
//   OfficeHost word|excel|powerpoint <document> [control caption]
//   OfficeHost outlook [mail file ...] [control caption]     (a mail file: subject line, then body)
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Global;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OfficeHost
{
    public static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: OfficeHost word|excel|powerpoint <document> [control] | outlook [mail file ...] [control]");
                return 2;
            }
            Install();
            var module = new SimilarFiles.AddinModule();
            string click = Start(module, args[0].ToLowerInvariant(), args.Skip(1).ToArray(), out object host, out object window);
            Form ribbon = RibbonWindow(module, host, window);
            if (click != null)
                ribbon.Shown += (s, e) => Controls(module, host).First(c => c.Caption == click).Click(window);
            Application.Run(ribbon);
            return 0;
        }

        /// <summary>The installer's part, where it is missing.</summary>
        public static void Install()
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            if (Common.ToStringArray(RegistryTools.GetSetting("FindAlike", "ExeDir", new string[1]))[0] == "")
                RegistryTools.SaveSetting("FindAlike", "ExeDir", new[] { exeDir });
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FindAlike");
            Directory.CreateDirectory(appData);
            if (!File.Exists(Path.Combine(appData, "FindAlike_Load.vdb5")))
                File.Copy(Path.Combine(exeDir, "FindAlike_Load.vdb5"), Path.Combine(appData, "FindAlike_Load.vdb5"));
            foreach (string manual in new[] { "Caption Pro User Manual.chm", "Caption Pro User Manual.pdf", "Caption Pro FAQs.pdf" })
                if (!File.Exists(Path.Combine(appData, manual))) File.WriteAllBytes(Path.Combine(appData, manual), new byte[0]);
            string pdftotext = Path.Combine(exeDir, "pdftotext.exe");
            if (!File.Exists(pdftotext) && File.Exists("/usr/bin/pdftotext"))
                Mono.Unix.UnixFileSystemInfo.GetFileSystemEntry("/usr/bin/pdftotext").CreateSymbolicLink(pdftotext);
            // Windows always has HKCU\Software\Classes and TEMP; Mono starts without them.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Classes");
            if (Environment.GetEnvironmentVariable("TEMP") == null) Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            // Settings the FindAlike application's configuration screen writes.
            foreach (var setting in new[] { new[] { "TagMode", "All" }, new[] { "TagStore", "Metadata" }, new[] { "SearchStores", "All" }, new[] { "OfficeText", "False" } })
                if (Common.AppNameKey.GetValue(setting[0]) == null) Common.AppNameKey.SetValue(setting[0], setting[1]);
        }

        /// <summary>Office's part: its application with the document or mails, and the add-in loaded into it.</summary>
        public static string Start(ADXAddinModule module, string app, string[] rest, out object host, out object window)
        {
            // For a document the control follows its path; for Outlook it is the argument that is no mail file.
            string click = rest.Length > 1 ? rest[1] : null;
            switch (app)
            {
                case "word":
                    var word = new Microsoft.Office.Interop.Word.Application();
                    object file = Path.GetFullPath(rest[0]), missing = Type.Missing;
                    word.Documents.Open(ref file, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                    host = word;
                    window = word.ActiveWindow;
                    break;
                case "excel":
                    var excel = new Microsoft.Office.Interop.Excel.Application();
                    excel.Workbooks.Open(Path.GetFullPath(rest[0]));
                    host = excel;
                    window = excel.ActiveWindow;
                    break;
                case "powerpoint":
                    var powerpoint = new Microsoft.Office.Interop.PowerPoint.Application();
                    powerpoint.Presentations.Open(Path.GetFullPath(rest[0]), Microsoft.Office.Core.MsoTriState.msoFalse,
                        Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);
                    host = powerpoint;
                    window = powerpoint.ActiveWindow;
                    break;
                case "outlook":
                    var outlook = new Outlook.Application();
                    var explorer = outlook.ActiveExplorer();
                    var inbox = outlook.Session.Folders["Mailbox"].Folders["Inbox"];
                    foreach (string mailFile in rest.Where(File.Exists))
                    {
                        string[] lines = File.ReadAllText(mailFile).Split(new[] { '\n' }, 2);
                        var mail = (Outlook.MailItem)inbox.Items.Add(Outlook.OlItemType.olMailItem);
                        mail.Subject = lines[0].Trim();
                        mail.Body = lines.Length > 1 ? lines[1] : "";
                        explorer.AddToSelection(mail);
                    }
                    click = rest.Where(a => !File.Exists(a)).FirstOrDefault();
                    host = outlook;
                    window = explorer;
                    break;
                default:
                    throw new ArgumentException("Unknown application " + app);
            }
            Array custom = new object[0];
            module.OnConnection(host, 0, null, ref custom);
            module.OnStartupComplete(ref custom);
            return click;
        }

        /// <summary>The module's ribbon buttons and check boxes for the host application.</summary>
        public static ADXRibbonButton[] Controls(ADXAddinModule module, object host)
        {
            ADXRibbons ribbon = host is Outlook._Application ? ADXRibbons.rbOutExplorer
                : host is Microsoft.Office.Interop.Word._Application ? ADXRibbons.rbWord
                : host is Microsoft.Office.Interop.Excel._Application ? ADXRibbons.rbExcel : ADXRibbons.rbPowerPoint;
            return module.GetContainer().Components.OfType<ADXRibbonTab>().Where(t => (t.Ribbons & ribbon) != 0)
                .SelectMany(t => t.Controls).OfType<ADXRibbonGroup>().SelectMany(g => g.Controls).OfType<ADXRibbonButton>().ToArray();
        }

        static Form RibbonWindow(ADXAddinModule module, object host, object window)
        {
            var form = new Form { Text = module.AddinName + " in " + module.HostName, Width = 520, Height = 110 };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            foreach (ADXRibbonButton control in Controls(module, host))
            {
                ButtonBase button = control is ADXRibbonCheckBox box ? new CheckBox { Checked = box.Pressed, Appearance = Appearance.Button } : (ButtonBase)new Button();
                button.Text = control.Caption;
                button.AutoSize = true;
                button.Click += (s, e) =>
                {
                    control.Click(window);
                    if (button is CheckBox check) check.Checked = ((ADXRibbonCheckBox)control).Pressed;
                };
                panel.Controls.Add(button);
            }
            form.Controls.Add(panel);
            return form;
        }
    }
}
