// Shared by the Office and IFilter stand-ins: reads the text and the built-in properties of a real
// Office file (docx/xlsx/pptx and their macro and template forms) with DocumentFormat.OpenXml, PDF
// text with PdfPig, and plain text files as they are.
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using UglyToad.PdfPig;

namespace Stubs
{
    public static class OpenXmlText
    {
        public static string Kind(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext.StartsWith(".doc") || ext.StartsWith(".dot")) return "word";
            if (ext.StartsWith(".xls") || ext.StartsWith(".xlt")) return "excel";
            if (ext.StartsWith(".ppt") || ext.StartsWith(".pot")) return "powerpoint";
            if (ext == ".pdf") return "pdf";
            return "text";
        }

        /// <summary>The file's text; for a workbook, of one worksheet (1-based) or, with 0, of all.</summary>
        public static string Read(string path, int sheet = 0)
        {
            switch (Kind(path))
            {
                case "word":
                    using (var d = WordprocessingDocument.Open(path, false))
                        return string.Join("\r", d.MainDocumentPart.Document.Body
                            .Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText)) + "\r";
                case "excel":
                    using (var d = SpreadsheetDocument.Open(path, false))
                    {
                        var shared = d.WorkbookPart.SharedStringTablePart?.SharedStringTable.Elements<DocumentFormat.OpenXml.Spreadsheet.SharedStringItem>().Select(s => s.InnerText).ToArray();
                        var sb = new StringBuilder();
                        foreach (var ws in d.WorkbookPart.WorksheetParts.Where((w, i) => sheet == 0 || i == sheet - 1))
                            foreach (var c in ws.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>())
                            {
                                string v = c.CellValue?.Text ?? c.InnerText;
                                if (c.DataType != null && c.DataType.Value == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString && shared != null)
                                    v = shared[int.Parse(v)];
                                if (v != "") sb.Append(v).Append(' ');
                            }
                        return sb.ToString();
                    }
                case "powerpoint":
                    return string.Join(" ", Slides(path).Select(s => string.Join(" ", s)));
                case "pdf":
                    using (var d = PdfDocument.Open(path))
                        return string.Join("\n", d.GetPages().Select(p => p.Text));
                default:
                    return File.ReadAllText(path);
            }
        }

        public static int SheetCount(string path)
        {
            using (var d = SpreadsheetDocument.Open(path, false))
                return d.WorkbookPart.WorksheetParts.Count();
        }

        /// <summary>The text of each shape on each slide, slides in order.</summary>
        public static string[][] Slides(string path)
        {
            using (var d = PresentationDocument.Open(path, false))
            {
                var pres = d.PresentationPart;
                return pres.Presentation.SlideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>()
                    .Select(id => ((SlidePart)pres.GetPartById(id.RelationshipId)).Slide
                        .Descendants<DocumentFormat.OpenXml.Presentation.Shape>()
                        .Select(s => s.TextBody == null ? null : string.Join("\r", s.TextBody.Descendants<DocumentFormat.OpenXml.Drawing.Paragraph>().Select(p => p.InnerText)))
                        .ToArray())
                    .ToArray();
            }
        }

        static OpenXmlPackage OpenPackage(string path, bool edit)
        {
            switch (Kind(path))
            {
                case "word": return WordprocessingDocument.Open(path, edit);
                case "excel": return SpreadsheetDocument.Open(path, edit);
                default: return PresentationDocument.Open(path, edit);
            }
        }

        static readonly string[] Names = { "Title", "Subject", "Author", "Keywords", "Comments", "Last Author", "Category", "Creation Date", "Last Save Time", "Revision Number" };

        /// <summary>A built-in property by its Office name ("Keywords", "Author", "Last Author", ...).</summary>
        public static object GetProperty(string path, string name)
        {
            // Only the ten names in Names exist here; other built-in properties Office has, such
            // as Company or Manager, throw ArgumentException.
            using (var p = OpenPackage(path, false))
            {
                var pp = p.PackageProperties;
                switch (name)
                {
                    case "Title": return pp.Title;
                    case "Subject": return pp.Subject;
                    case "Author": return pp.Creator;
                    case "Keywords": return pp.Keywords;
                    case "Comments": return pp.Description;
                    case "Last Author": return pp.LastModifiedBy;
                    case "Category": return pp.Category;
                    case "Creation Date": return pp.Created;
                    case "Last Save Time": return pp.Modified;
                    case "Revision Number": return pp.Revision;
                    default: throw new ArgumentException("No built-in document property " + name);
                }
            }
        }

        public static void SetProperty(string path, string name, object value)
        {
            if (!Names.Contains(name)) throw new ArgumentException("No built-in document property " + name);
            string s = Convert.ToString(value);
            using (var p = OpenPackage(path, true))
            {
                var pp = p.PackageProperties;
                switch (name)
                {
                    case "Title": pp.Title = s; break;
                    case "Subject": pp.Subject = s; break;
                    case "Author": pp.Creator = s; break;
                    case "Keywords": pp.Keywords = s; break;
                    case "Comments": pp.Description = s; break;
                    case "Last Author": pp.LastModifiedBy = s; break;
                    case "Category": pp.Category = s; break;
                    case "Revision Number": pp.Revision = s; break;
                    default: pp.Modified = Convert.ToDateTime(value); break;
                }
            }
        }
    }
}
