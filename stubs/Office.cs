// Stand-in for Microsoft Office (Word, Excel, PowerPoint and Microsoft.Office.Core), the host
// programs this add-in runs in, which can't be had here. Only the members the code calls. A
// document object stands for a real file: its text and built-in properties are read from (and
// properties saved to) that file through DocumentFormat.OpenXml; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
}

namespace Stubs
{
    /// <summary>The built-in properties of one file; what is set is written by Save.</summary>
    public class DocumentProperties
    {
        readonly string path;
        internal readonly Dictionary<string, object> Pending = new Dictionary<string, object>();
        internal DocumentProperties(string path) { this.path = path; }

        public object this[object name]
        {
            // Getting never fails here: an unknown name gives a DocumentProperty whose Value
            // throws ArgumentException on reading, whereas Office throws at the index itself.
            get => new DocumentProperty(this, Convert.ToString(name));
            set => Pending[Convert.ToString(name)] = value is DocumentProperty p ? p.Value : value;
        }

        internal object Get(string name) => Pending.TryGetValue(name, out object v) ? v : OpenXmlText.GetProperty(path, name);

        internal void Save()
        {
            foreach (var kv in Pending) OpenXmlText.SetProperty(path, kv.Key, kv.Value);
            Pending.Clear();
        }
    }

    /// <summary>An open document: its file and its built-in properties, which Save writes.</summary>
    public class OfficeFile
    {
        internal OfficeFile(string fullName)
        {
            FullName = fullName;
            Properties = new DocumentProperties(fullName);
        }
        public string FullName { get; private set; }
        internal DocumentProperties Properties { get; private set; }
        public void Save() => Properties.Save();

        /// <summary>Saves the document as a new file, which it then stands for; the old file stays.</summary>
        public void SaveAs(object FileName)
        {
            Save();
            System.IO.File.Copy(FullName, Convert.ToString(FileName));
            FullName = Convert.ToString(FileName);
            Properties = new DocumentProperties(FullName);
        }
    }

    public class DocumentProperty
    {
        readonly DocumentProperties owner;
        readonly string name;
        internal DocumentProperty(DocumentProperties owner, string name) { this.owner = owner; this.name = name; }
        public object Value { get => owner.Get(name); set => owner.Pending[name] = value; }
        public override string ToString() => Convert.ToString(Value);
    }
}

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }

    public class _Application
    {
        public Documents Documents { get; }
        public bool Visible { get; set; }
        public Window ActiveWindow => Documents.Count == 0 ? null : new Window(Documents.Last());
        public _Application() { Documents = new Documents(this); }
        /// <summary>
        /// SaveChanges is ignored: every open document is dropped and unsaved properties are lost,
        /// whereas Word saves, discards or asks as SaveChanges says.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => Documents.Clear();
    }

    public class Application : _Application { }

    public class Documents : List<Document>
    {
        readonly _Application app;
        internal Documents(_Application app) { this.app = app; }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // Only FileName is used; ReadOnly, passwords and the other options are ignored, so
            // properties of a document opened read-only can still be saved to its file.
            var d = new Document(System.IO.Path.GetFullPath(Convert.ToString(FileName)), app);
            Add(d);
            return d;
        }
    }

    public class Document : OfficeFile
    {
        readonly _Application app;
        internal Document(string fullName, _Application app) : base(fullName) { this.app = app; }
        public object BuiltInDocumentProperties => Properties;
        public Paragraphs Paragraphs => new Paragraphs(OpenXmlText.Read(FullName));
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => app.Documents.Remove(this);
    }

    public class Paragraphs : IEnumerable
    {
        readonly List<Paragraph> items;
        internal Paragraphs(string text) { items = text.TrimEnd('\r').Split('\r').Select(t => new Paragraph(t + "\r")).ToList(); }
        public Paragraph this[int index] => items[index - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Paragraph
    {
        internal Paragraph(string text) { Range = new Range { Text = text }; }
        public Range Range { get; }
    }

    public class Range { public string Text { get; set; } }

    public class Window
    {
        internal Window(Document document) { Document = document; Selection = new Selection(document); }
        public Document Document { get; }
        public Selection Selection { get; }
    }

    public class Selection
    {
        readonly Document document;
        string text = "";
        internal Selection(Document document) { this.document = document; }
        /// <summary>
        /// The selection starts empty and only WholeStory fills it with the file's plain text,
        /// which Copy puts on the clipboard; Word copies the window's actual selection, formatted.
        /// </summary>
        public void WholeStory() => text = OpenXmlText.Read(document.FullName);
        public void Copy() => System.Windows.Forms.Clipboard.SetText(text);
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlRangeValueDataType { xlRangeValueDefault = 10 }

    public class _Application
    {
        public Workbooks Workbooks { get; }
        public bool Visible { get; set; }
        public Window ActiveWindow => Workbooks.Count == 0 ? null : new Window(Workbooks.Last());
        public _Application() { Workbooks = new Workbooks(); }
        public void Quit() => Workbooks.Clear();
    }

    public class Application : _Application { }

    public class Workbooks : List<Workbook>
    {
        public Workbook Open(string Filename)
        {
            var w = new Workbook(System.IO.Path.GetFullPath(Filename), this);
            Add(w);
            return w;
        }
    }

    public class Workbook : OfficeFile
    {
        readonly Workbooks owner;
        internal Workbook(string fullName, Workbooks owner) : base(fullName)
        {
            this.owner = owner;
            Worksheets = new Sheets(this);
        }
        public object BuiltinDocumentProperties => Properties;
        public Sheets Worksheets { get; }
        public void Close(object SaveChanges, object Filename, object RouteWorkbook) => owner.Remove(this);
    }

    /// <summary>The workbook's worksheets, each one row, a cell a word.</summary>
    public class Sheets
    {
        readonly Workbook book;
        internal Sheets(Workbook book) { this.book = book; }
        public int Count => OpenXmlText.SheetCount(book.FullName);
        public object this[object index] => new Worksheet(book, Convert.ToInt32(index));
    }

    public class Worksheet
    {
        readonly int index;
        internal Worksheet(Workbook book, int index) { Parent = book; this.index = index; }
        public object Parent { get; }
        public Range UsedRange
        {
            get
            {
                // Cells hold strings split at spaces, so a cell with spaces becomes several cells
                // and numbers stay text, whereas Excel's values give numbers as double.
                var words = OpenXmlText.Read(((Workbook)Parent).FullName, index).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var cells = new object[1, Math.Max(1, words.Length)];
                for (int i = 0; i < words.Length; i++) cells[0, i] = words[i];
                return new Range(cells);
            }
        }
    }

    public class Range
    {
        readonly object[,] cells;
        internal Range(object[,] cells) { this.cells = cells; }
        public int Count => cells.Length;
        /// <summary>
        /// Value2 gives only the first cell here; Excel gives a 2-D array for a range of several
        /// cells.
        /// </summary>
        public object Value2 => cells[0, 0];
        public Range Rows => new Range(new object[cells.GetLength(0), 1]);
        public Range Columns => new Range(new object[1, cells.GetLength(1)]);
        /// <summary>1-based, as Excel gives it.</summary>
        public object get_Value(object RangeValueDataType)
        {
            // The value type is ignored and the result is always a 1-based 2-D array, even for one
            // cell, where Excel gives the single value.
            var a = (object[,])Array.CreateInstance(typeof(object), new[] { cells.GetLength(0), cells.GetLength(1) }, new[] { 1, 1 });
            for (int i = 0; i < cells.GetLength(0); i++)
                for (int j = 0; j < cells.GetLength(1); j++) a[i + 1, j + 1] = cells[i, j];
            return a;
        }
    }

    public class Window
    {
        internal Window(Workbook book) { ActiveSheet = book.Worksheets[1]; }
        public object ActiveSheet { get; }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using Microsoft.Office.Core;

    public class _Application
    {
        public Presentations Presentations { get; }
        public MsoTriState Visible { get; set; }
        public DocumentWindow ActiveWindow => Presentations.Count == 0 ? null : new DocumentWindow(Presentations.Last());
        public _Application() { Presentations = new Presentations(); }
        public void Quit() => Presentations.Clear();
    }

    public class Application : _Application { }

    public class Presentations : List<_Presentation>
    {
        public _Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            var p = new Presentation(System.IO.Path.GetFullPath(FileName), this);
            Add(p);
            return p;
        }
    }

    public class _Presentation : OfficeFile
    {
        readonly Presentations owner;
        internal _Presentation(string fullName, Presentations owner) : base(fullName) { this.owner = owner; }
        public object BuiltInDocumentProperties => Properties;
        public Slides Slides => new Slides(OpenXmlText.Slides(FullName));
        public void Close() => owner.Remove(this);
    }

    public class Presentation : _Presentation
    {
        internal Presentation(string fullName, Presentations owner) : base(fullName, owner) { }
    }

    public class Slides
    {
        readonly string[][] slides;
        internal Slides(string[][] slides) { this.slides = slides; }
        public int Count => slides.Length;
        public Slide this[int index] => new Slide(slides[index - 1]);
    }

    public class Slide
    {
        internal Slide(string[] texts) { Shapes = texts.Select(t => new Shape(t)).ToList(); }
        public List<Shape> Shapes { get; }
    }

    public class Shape
    {
        internal Shape(string text) { TextFrame = new TextFrame(text); }
        public MsoTriState HasTextFrame => TextFrame.Text == null ? MsoTriState.msoFalse : MsoTriState.msoTrue;
        public TextFrame TextFrame { get; }
    }

    public class TextFrame
    {
        internal readonly string Text;
        internal TextFrame(string text) { Text = text; }
        public MsoTriState HasText => string.IsNullOrEmpty(Text) ? MsoTriState.msoFalse : MsoTriState.msoTrue;
        public TextRange TextRange => new TextRange { Text = Text };
    }

    public class TextRange { public string Text { get; set; } }

    public class DocumentWindow
    {
        internal DocumentWindow(_Presentation presentation) { Presentation = presentation; }
        public _Presentation Presentation { get; }
    }
}
