/*
 * Builds small Word, Excel and PowerPoint files with the Open XML SDK and runs the add-in through
 * OfficeHost.Program. Start disconnects the module left by the previous call, creates a new
 * AddinModule and passes it the application name and document paths. Control then finds a ribbon
 * button by its caption. Each test sets what the module reads (the ProcessIncoming registry value,
 * TestHost.UseNewDatabase, Common.LicenseCode) before calling Start. A test then either checks the
 * loaded module or clicks a button inside Dialogs.Run and compares the messages shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Global;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace FindAlike.Tests
{
    public class AddinTests
    {
        /// <summary>
        /// Writes a one-paragraph document at a new path from TestHost.NewPath and sets the
        /// package's creator property; disposing the package at the end of the using block saves it
        /// before the path is returned.
        /// </summary>
        internal static string NewDocx(string text)
        {
            string path = TestHost.NewPath(".docx");
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text(text)))));
                doc.PackageProperties.Creator = "Ann Author";
            }
            return path;
        }

        /// <summary>A workbook with a worksheet for each text, a cell a word.</summary>
        internal static string NewXlsx(params string[] texts)
        {
            string path = TestHost.NewPath(".xlsx");
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var book = doc.AddWorkbookPart();
                // Each Sheet's Id is the relationship id under which its worksheet part is added
                // below, so both must use the same "rSheet" + i. SheetId and Name count from 1, so
                // NewXlsx("a b", "c") gives Sheet1 with cells a and b and Sheet2 with cell c.
                book.Workbook = new S.Workbook(new S.Sheets(texts.Select((t, i) => new S.Sheet { Id = "rSheet" + i, SheetId = (uint)i + 1, Name = "Sheet" + (i + 1) })));
                for (int i = 0; i < texts.Length; i++)
                    book.AddNewPart<WorksheetPart>("rSheet" + i).Worksheet = new S.Worksheet(new S.SheetData(new S.Row(texts[i].Split(' ').Select(w =>
                        new S.Cell { DataType = S.CellValues.InlineString, InlineString = new S.InlineString(new S.Text(w)) }))));
            }
            return path;
        }

        internal static string NewPptx(string text)
        {
            string path = TestHost.NewPath(".pptx");
            using (var doc = PresentationDocument.Create(path, PresentationDocumentType.Presentation))
            {
                var pres = doc.AddPresentationPart();
                var slide = pres.AddNewPart<SlidePart>("rSlide");
                slide.Slide = new P.Slide(new P.CommonSlideData(new P.ShapeTree(new P.Shape(
                    new P.TextBody(new A.BodyProperties(), new A.Paragraph(new A.Run(new A.Text(text))))))));
                // The slide's RelationshipId must match the id the slide part was added under; 256
                // is the lowest slide id PresentationML allows.
                pres.Presentation = new P.Presentation(new P.SlideIdList(new P.SlideId { Id = 256, RelationshipId = "rSlide" }));
            }
            return path;
        }

        /// <summary>
        /// Any app other than word or excel, powerpoint among them, gets a presentation; for excel
        /// the text goes into a single worksheet.
        /// </summary>
        internal static string NewDocument(string app, string text) =>
            app == "word" ? NewDocx(text) : app == "excel" ? NewXlsx(text) : NewPptx(text);

        /// <summary>Office's part, as the start does it: the application with the document or mails, the add-in loaded into it.</summary>
        static SimilarFiles.AddinModule loaded;

        /// <summary>One add-in is loaded at a time: the one before is unloaded first.</summary>
        internal static SimilarFiles.AddinModule Start(string app, out object window, params string[] args)
        {
            Array custom = new object[0];
            // The previous module is disconnected first, with an empty custom array passed by
            // reference as OnDisconnection takes it. Because loaded is set before Start, a module
            // whose Start throws is still disconnected by the next call.
            loaded?.OnDisconnection(0, ref custom);
            var module = loaded = new SimilarFiles.AddinModule();
            OfficeHost.Program.Start(module, app, args, out object host, out window);
            return module;
        }

        /// <summary>
        /// Single throws when no control, or more than one, has the caption.
        /// </summary>
        internal static ADXRibbonButton Control(ADXAddinModule module, string caption) =>
            OfficeHost.Program.Controls(module, module.HostApplication).Single(c => c.Caption == caption);

        [Theory]
        [InlineData("word", "Search,Similar Files,Tag,Containers")]
        [InlineData("excel", "Search,Similar Files,Tag,Containers")]
        [InlineData("powerpoint", "Search,Similar Files,Tag,Containers")]
        [InlineData("outlook", "Search..,Tag..,Auto-Tag,Process Incoming")]
        public void StartLoadsTheModuleWithItsControlsAndProcessIncomingFromTheRegistry(string app, string captions)
        {
            // The registry value is written before Start so the module can read it when it loads;
            // the Pressed assertion below checks that it did. Outlook is started with no document.
            Common.AppNameKey.SetValue("ProcessIncoming", "True");
            var module = Start(app, out _, app == "outlook" ? new string[0] : new[] { NewDocument(app, "Hello") });
            Assert.Equal(app, module.HostName.ToLowerInvariant());
            Assert.Equal("FindAlike", Common.CallingProgram);
            Assert.True(((ADXRibbonCheckBox)module.GetContainer().Components.OfType<ADXRibbonCheckBox>().Single()).Pressed);
            Assert.Equal(captions, string.Join(",", OfficeHost.Program.Controls(module, module.HostApplication).Select(c => c.Caption)));
            Assert.NotNull(NLog.LogManager.Configuration.FindTargetByName("file"));
        }

        [Fact]
        public void SimilarFilesWithoutCrawlIndexSaysSo()
        {
            // The module starts on TestHost.UseNewDatabase, for which the expected message says no
            // crawl index is present.
            TestHost.UseNewDatabase();
            var module = Start("word", out object window, NewDocx("Quarterly budget forecast"));
            // The click runs inside Dialogs.Run, and the messages it returns are compared as an
            // exact sequence.
            var shown = Dialogs.Run(() => Control(module, "Similar Files").Click(window));
            Assert.Equal(new[] { "No Crawl index present to determine Similar Files. Create Index from FindAlike Application." }, shown.ToArray());
        }

        [Fact]
        public void ContainersIsRefusedBelowLicenceLevelFive()
        {
            // The licence code is set before Start, so the module sees level 2 when the Containers
            // button is clicked.
            Common.LicenseCode = 2;
            var module = Start("word", out object window, NewDocx("Text"));
            var shown = Dialogs.Run(() => Control(module, "Containers").Click(window));
            Assert.Equal(new[] { "Current license does not support Containers operation. Obtain Workgroup ProEDRMS license key" }, shown.ToArray());
        }
    }
}
