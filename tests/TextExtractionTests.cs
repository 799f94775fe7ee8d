/*
 * Checks Common's text and property readers on files built on the spot: text files through
 * NewFile, one-page PDFs through NewPdf and Office documents through AddinTests. GetFileContent2
 * is run on each kind, and ReadFileContent on how it dispatches by extension and by the OfficeText
 * setting. The property getters are compared with values written through the Open XML SDK, and the
 * file ends with a keyword round trip through OfficeDoc.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Global;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace FindAlike.Tests
{
    public class TextExtractionTests
    {
        static string NewFile(string ext, string text)
        {
            string path = TestHost.NewPath(ext);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Helvetica is one of the standard 14 fonts, so nothing is embedded. The point (25, 700)
        /// is measured from the bottom-left of an A4 page, which keeps the line near the top.
        /// </summary>
        static string NewPdf(string text)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(PageSize.A4).AddText(text, 12, new PdfPoint(25, 700), font);
            // NewFile here only reserves a unique path; the built bytes overwrite its empty
            // content.
            string path = NewFile(".pdf", "");
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        [Theory]
        [InlineData("word")]
        [InlineData("excel")]
        [InlineData("powerpoint")]
        [InlineData("txt")]
        [InlineData("pdf")]
        public void GetFileContent2ReturnsTheTextOfEachKind(string kind)
        {
            TestHost.UseNewDatabase();
            string path = kind == "txt" ? NewFile(".txt", "quarterly budget forecast") : kind == "pdf" ? NewPdf("quarterly budget forecast")
                : AddinTests.NewDocument(kind, "quarterly budget forecast");
            // Trim, because extraction may add line breaks around the text.
            Assert.Equal("quarterly budget forecast", Common.GetFileContent2(path, false).Trim());
        }

        [Fact]
        public void GetFileContent2RefusesShortExtensionsAndLogsFailedExtraction()
        {
            string conn = TestHost.UseNewDatabase();
            // A ".c" file returns "" without logging. A ".docx" that is not a zip also returns "",
            // and the count of exactly one Errors row shows that only the second case logged.
            Assert.Equal("", Common.GetFileContent2(NewFile(".c", "int x;"), false));
            string broken = NewFile(".docx", "not a zip");
            Assert.Equal("", Common.GetFileContent2(broken, false));
            Assert.Equal(1, Common.RecordsInTable(conn, "Errors", " where ErrorText = 'GetFileContent2 - error getting text'"));
        }

        [Fact]
        public void ReadFileContentDispatchesByType()
        {
            TestHost.UseNewDatabase();
            string docx = AddinTests.NewDocx("budget forecast");
            // With OfficeText off the document is read without Word; with it on, the text comes
            // through Word and one closing message is shown.
            Common.AppNameKey.SetValue("OfficeText", "False");
            Assert.Equal("budget forecast", Common.ReadFileContent(docx, false).Trim());

            Common.AppNameKey.SetValue("OfficeText", "True");
            string viaOffice = "";
            // Close finds no new Word process to end (the stand-in is no process) and says so.
            var shown = Dialogs.Run(() => viaOffice = Common.ReadFileContent(docx, false));
            Common.AppNameKey.SetValue("OfficeText", "False");
            Assert.Equal("budget forecast", viaOffice.Trim());
            Assert.StartsWith("Error closing created Word Instance", Assert.Single(shown));

            // The RTF control words are dropped, leaving only "rich text".
            Assert.Equal("rich text", Common.ReadFileContent(NewFile(".rtf", @"{\rtf1\ansi rich text}"), false).Trim());
            Assert.Equal("portable text", Common.ReadFileContent(NewPdf("portable text"), false).Trim());
            // A .txt file gives "" from ReadFileContent, while GetFileContent returns its text.
            Assert.Equal("", Common.ReadFileContent(NewFile(".txt", "plain"), false));
            Assert.Equal("plain words", Common.GetFileContent(NewFile(".txt", "plain words")));
        }

        [Fact]
        public void DocumentPropertiesAreReadAndKeywordsRoundTrip()
        {
            TestHost.UseNewDatabase();
            string docx = AddinTests.NewDocx("Text");
            using (var doc = WordprocessingDocument.Open(docx, true))
            {
                doc.PackageProperties.LastModifiedBy = "Bob Editor";
                doc.AddExtendedFilePropertiesPart().Properties = new DocumentFormat.OpenXml.ExtendedProperties.Properties(
                    new DocumentFormat.OpenXml.ExtendedProperties.Company("Lantern Ltd"));
            }
            Assert.Equal("Lantern Ltd", Common.WDRetrieveAppProperty(docx, "Company"));
            var saved = new DateTime(2020, 1, 1);
            // The write time is set before reading, so an unchanged time afterwards shows the
            // core-property read did not save the file.
            File.SetLastWriteTime(docx, saved);
            Assert.Equal("Ann Author", Common.WDRetrieveCoreProperty(docx, "dc:creator"));
            // Reading leaves the document unwritten.
            Assert.Equal(saved, File.GetLastWriteTime(docx));
            // The readers take display names: "Last Modified By" for Word, "Author" for Excel and
            // "LastEditedBy" for PowerPoint. An unknown name such as "Colour" gives "".
            Assert.Equal("Bob Editor", Common.GetDocProperty(docx, "Last Modified By"));
            string xlsx = AddinTests.NewXlsx("Text"), pptx = AddinTests.NewPptx("Text");
            foreach (string file in new[] { xlsx, pptx })
                using (var package = file == xlsx ? (OpenXmlPackage)SpreadsheetDocument.Open(file, true) : PresentationDocument.Open(file, true))
                {
                    package.PackageProperties.Creator = "Ann Author";
                    package.PackageProperties.LastModifiedBy = "Bob Editor";
                }
            Assert.Equal("Ann Author", Common.GetExcelProperty(xlsx, "Author"));
            Assert.Equal("Bob Editor", Common.GetPptProperty(pptx, "LastEditedBy"));
            Assert.Equal("", Common.GetDocProperty(docx, "Colour"));

            var office = new OfficeDoc();
            string keywords = "";
            // Keywords are set, the file closed and opened again, so the value read back comes
            // from the saved file; Run answers any box Office shows.
            Dialogs.Run(() =>
            {
                office.Open(docx);
                office.SetKeywords("Keywords", "Finance,HR");
                office.Close();
                office.Open(docx);
                keywords = office.GetOfficeMetadata("Keywords");
                office.Close();
            });
            Assert.Equal("Finance,HR", keywords);
        }
    }
}
