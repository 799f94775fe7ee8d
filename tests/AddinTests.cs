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
using Word = Microsoft.Office.Interop.Word;

namespace FindAlike.Tests
{
    public class AddinTests
    {
        internal static string NewDocx(string text)
        {
            Directory.CreateDirectory(TestHost.Dir);
            string path = Path.Combine(TestHost.Dir, Guid.NewGuid().ToString("N") + ".docx");
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text(text)))));
                doc.PackageProperties.Creator = "Ann Author";
            }
            return path;
        }

        /// <summary>Office's part: Word with the document open and the add-in loaded into it.</summary>
        internal static SimilarFiles.AddinModule StartInWord(string docx, out Word.Application word)
        {
            word = new Word.Application();
            object file = docx, missing = Type.Missing;
            word.Documents.Open(ref file, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
            var module = new SimilarFiles.AddinModule();
            Array custom = new object[0];
            module.OnConnection(word, 0, null, ref custom);
            module.OnStartupComplete(ref custom);
            return module;
        }

        internal static ADXRibbonButton Control(ADXAddinModule module, string caption) =>
            module.GetContainer().Components.OfType<ADXRibbonButton>().Single(c => c.Caption == caption);

        [Fact]
        public void StartLoadsTheModuleWithItsControlsAndProcessIncomingFromTheRegistry()
        {
            Common.AppNameKey.SetValue("ProcessIncoming", "True");
            var module = StartInWord(NewDocx("Hello"), out _);
            Assert.Equal(ADXOfficeHostApp.ohaWord, module.HostType);
            Assert.Equal("FindAlike", Common.CallingProgram);
            Assert.True(((ADXRibbonCheckBox)Control(module, "Process Incoming")).Pressed);
            var wordTab = module.GetContainer().Components.OfType<ADXRibbonTab>().Single(t => (t.Ribbons & ADXRibbons.rbWord) != 0);
            Assert.Equal(new[] { "Search", "Similar Files", "Tag", "Containers" },
                wordTab.Controls.SelectMany(g => g.Controls).Select(c => c.Caption).ToArray());
            Assert.NotNull(NLog.LogManager.Configuration.FindTargetByName("file"));
        }

        [Fact]
        public void SimilarFilesWithoutCrawlIndexSaysSo()
        {
            TestHost.UseNewDatabase();
            var module = StartInWord(NewDocx("Quarterly budget forecast"), out Word.Application word);
            var shown = Dialogs.Run(() => Control(module, "Similar Files").Click(word.ActiveWindow));
            Assert.Equal(new[] { "No Crawl index present to determine Similar Files. Create Index from FindAlike Application." }, shown.ToArray());
        }

        [Fact]
        public void ContainersIsRefusedBelowLicenceLevelFive()
        {
            Common.LicenseCode = 2;
            var module = StartInWord(NewDocx("Text"), out Word.Application word);
            var shown = Dialogs.Run(() => Control(module, "Containers").Click(word.ActiveWindow));
            Assert.Equal(new[] { "Current license does not support Containers operation. Obtain Workgroup ProEDRMS license key" }, shown.ToArray());
        }
    }
}
