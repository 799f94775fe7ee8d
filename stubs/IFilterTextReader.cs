// Stand-in for IFilterTextReader (Windows IFilter text extraction): a TextReader over the file's
// text, read with DocumentFormat.OpenXml (docx/xlsx/pptx), PdfPig (pdf) or as plain text.
using System.IO;

namespace IFilterTextReader
{
    public class FilterReader : StringReader
    {
        public FilterReader(string fileName) : base(Stubs.OpenXmlText.Read(fileName)) { }
    }
}
