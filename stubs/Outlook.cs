// Stand-in for Microsoft Outlook (Microsoft.Office.Interop.Outlook), a host program that can't be
// had here. It holds a small mail store in memory: the mails given to it (Items.Add) with their
// folders; a mail added to a folder arrives (NewMailEx). Outlook is single-instance, so every Application, however created, sees the same store.
// Only the members the code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public class _Application
    {
        /// <summary>The one store all instances share.</summary>
        static readonly NameSpace session = new NameSpace();
        static Explorer explorer;
        internal static Inspector Inspector;

        public NameSpace Session => session;
        /// <summary>
        /// The Type argument is ignored here; Outlook itself accepts only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string Type) => session;
        public Explorer ActiveExplorer() => explorer ?? (explorer = new Explorer());
        public Inspector ActiveInspector() => Inspector;
        /// <summary>
        /// Quit does nothing in this stub, whereas Outlook closes the application.
        /// </summary>
        public void Quit() { }

        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        public event SyncObjectEvents_SyncEndEventHandler SyncEnd;
        static readonly List<_Application> running = new List<_Application>();
        public _Application() { running.Add(this); }

        /// <summary>A mail arrived: NewMailEx with its entry ID.</summary>
        internal static void Arrived(string entryID)
        {
            foreach (var app in running.ToArray()) app.NewMailEx?.Invoke(entryID);
        }

        /// <summary>A send and receive ended: SyncEnd.</summary>
        internal static void Synchronized()
        {
            foreach (var app in running.ToArray()) app.SyncEnd?.Invoke();
        }
    }

    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
    public delegate void SyncObjectEvents_SyncEndEventHandler();

    public class Application : _Application { }

    public class NameSpace
    {
        internal NameSpace()
        {
            var store = new Folder("Mailbox", this, null);
            store.Folders.Add("Inbox");
            Folders.Add(store);
            DefaultStore = new Store(store, "");
            Stores.Add(DefaultStore);
        }
        public Folders Folders { get; } = new Folders(null);
        public NameSpace Session => this;
        public Store DefaultStore { get; }
        public Stores Stores { get; } = new Stores();

        IEnumerable<Folder> AllFolders(IEnumerable<Folder> folders) => folders.SelectMany(f => new[] { f }.Concat(AllFolders(f.Folders.Cast<Folder>())));

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var item = AllFolders(Folders.Cast<Folder>()).SelectMany(f => f.Items.Cast<MailItem>()).FirstOrDefault(m => m.EntryID == EntryIDItem);
            if (item == null) throw new System.Runtime.InteropServices.COMException("The message interface has returned an unknown error: no item with entry ID " + EntryIDItem);
            return item;
        }

        /// <summary>A saved mail as SaveAs writes it: the subject on the first line, then the body.</summary>
        public object OpenSharedItem(string Path)
        {
            var lines = File.ReadAllText(Path).Split(new[] { "\r\n" }, 2, StringSplitOptions.None);
            return new MailItem { Subject = lines[0], Body = lines.Length > 1 ? lines[1] : "" };
        }

        /// <summary>Send and receive: the mails have arrived already, so only SyncEnd is raised.</summary>
        public void SendAndReceive(bool showProgressDialog) => _Application.Synchronized();

        /// <summary>
        /// Logon does nothing here and uses no profile, password or dialog, whereas Outlook logs on
        /// to the given MAPI profile.
        /// </summary>
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession) { }
        public void Logoff() { }

        /// <summary>
        /// AddStore here only adds an in-memory root folder named after the file and writes nothing
        /// to disk, while Outlook opens the .pst file or creates it when it is missing.
        /// </summary>
        public void AddStore(object Store)
        {
            var root = new Folder(System.IO.Path.GetFileNameWithoutExtension(Convert.ToString(Store)), this, null);
            Folders.Add(root);
            Stores.Add(new Store(root, Convert.ToString(Store)));
        }

        public void RemoveStore(MAPIFolder Folder)
        {
            Folders.Remove(Folder);
            Stores.RemoveAll(s => s.Root == Folder);
        }
    }

    public class Stores : List<Store>
    {
        public new Store this[int index] => base[index - 1];
    }

    public class Store
    {
        internal readonly Folder Root;
        internal Store(Folder root, string filePath) { Root = root; FilePath = filePath; }
        public string FilePath { get; }
        public MAPIFolder GetRootFolder() => Root;
    }

    public class MAPIFolder
    {
        internal MAPIFolder(string name, NameSpace session, MAPIFolder parent)
        {
            Name = name;
            Session = session;
            Parent = parent;
            Folders = new Folders(this);
            Items = new Items(this);
        }
        public string Name { get; }
        public NameSpace Session { get; }
        /// <summary>The parent folder, or the NameSpace for a store's root, as Outlook gives it.</summary>
        public object Parent { get; }
        public Folders Folders { get; }
        public Items Items { get; }
        public string StoreID => Parent is MAPIFolder p ? p.StoreID : EntryID;
        public string EntryID { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public string FullFolderPath => Parent is MAPIFolder p ? p.FullFolderPath + "\\" + Name : "\\\\" + Name;
    }

    public class Folder : MAPIFolder
    {
        internal Folder(string name, NameSpace session, MAPIFolder parent) : base(name, session, parent) { }
    }

    public class Folders : IEnumerable
    {
        readonly MAPIFolder owner;
        readonly List<MAPIFolder> items = new List<MAPIFolder>();
        internal Folders(MAPIFolder owner) { this.owner = owner; }
        public int Count => items.Count;
        public NameSpace Session => owner?.Session;
        public MAPIFolder this[object index] => index is int i ? items[i - 1]
            : items.FirstOrDefault(f => string.Equals(f.Name, Convert.ToString(index), StringComparison.OrdinalIgnoreCase))
              ?? throw new System.Runtime.InteropServices.COMException("The attempted operation failed. An object could not be found.");
        public MAPIFolder Add(string Name)
        {
            var f = new Folder(Name, owner.Session, owner);
            items.Add(f);
            return f;
        }
        internal void Add(MAPIFolder folder) => items.Add(folder);
        internal void Remove(MAPIFolder folder) => items.Remove(folder);
        public MAPIFolder GetLast() => items.LastOrDefault();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Items : IEnumerable
    {
        readonly MAPIFolder owner;
        readonly List<MailItem> items = new List<MailItem>();
        internal Items(MAPIFolder owner) { this.owner = owner; }
        public int Count => items.Count;
        public dynamic this[object index] => items[Convert.ToInt32(index) - 1];
        /// <summary>A new mail in this folder, as a mail that arrives.</summary>
        public object Add(object Type = null)
        {
            var m = new MailItem { Parent = owner };
            items.Add(m);
            _Application.Arrived(m.EntryID);
            return m;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();

        /// <summary>Restrict-style filter "[Property] = 'value'"; FindNext goes on from the last find.</summary>
        public object Find(string Filter)
        {
            var m = System.Text.RegularExpressions.Regex.Match(Filter, @"^\s*\[(\w+)\]\s*=\s*'(.*)'\s*$");
            var prop = typeof(MailItem).GetProperty(m.Groups[1].Value);
            string value = m.Groups[2].Value.Replace("''", "'");
            found = items.Where(i => Convert.ToString(prop.GetValue(i)) == value).GetEnumerator();
            return FindNext();
        }
        IEnumerator<MailItem> found;
        public object FindNext() => found != null && found.MoveNext() ? found.Current : null;
    }

    public class MailItem
    {
        public string EntryID { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public string Subject { get; set; } = "";
        public string Body { get; set; } = "";
        public object Parent { get; internal set; }
        /// <summary>
        /// ReceivedTime and LastModificationTime can be set here; in Outlook both are read-only.
        /// </summary>
        public DateTime ReceivedTime { get; set; } = DateTime.Now;
        public DateTime LastModificationTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Display opens no window and ignores Modal; it only makes this mail the current item of a
        /// new inspector, whereas Outlook shows the mail in an inspector window.
        /// </summary>
        public void Display(object Modal = null) => _Application.Inspector = new Inspector(this);
        /// <summary>
        /// SaveAs ignores Type and writes plain text; Outlook writes the format Type names, an .msg
        /// file when it is omitted.
        /// </summary>
        public void SaveAs(string Path, object Type = null) => File.WriteAllText(Path, Subject + "\r\n" + Body);
    }

    public class Selection : IEnumerable
    {
        internal readonly List<object> Items = new List<object>();
        public int Count => Items.Count;
        public object this[object index] => Items[Convert.ToInt32(index) - 1];
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class Explorer
    {
        public Selection Selection { get; } = new Selection();
        public void AddToSelection(object Item) => Selection.Items.Add(Item);
        public void ClearSelection() => Selection.Items.Clear();
    }

    public class Inspector
    {
        internal Inspector(object item) { CurrentItem = item; }
        public object CurrentItem { get; }
        public string Caption => ((MailItem)CurrentItem).Subject + " - Message (HTML)";
    }
}
