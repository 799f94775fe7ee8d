// Stand-in for iTextSharp's PDF text extraction (iTextSharp.text.pdf), handed on to PdfPig.
using UglyToad.PdfPig;

namespace iTextSharp.text { }

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal readonly PdfDocument Document;
        public PdfReader(string filename) { Document = PdfDocument.Open(filename); }
        public int NumberOfPages => Document.NumberOfPages;
        public void Close() => Document.Dispose();
    }
}

namespace iTextSharp.text.pdf.parser
{
    using iTextSharp.text.pdf;

    public interface ITextExtractionStrategy { }

    public class SimpleTextExtractionStrategy : ITextExtractionStrategy { }

    /// <summary>
    /// The strategy is ignored and line breaks become spaces; iTextSharp's simple strategy writes
    /// newlines.
    /// </summary>
    public static class PdfTextExtractor
    {
        /// <summary>The page's words, a space between them.</summary>
        public static string GetTextFromPage(PdfReader reader, int pageNumber, ITextExtractionStrategy strategy)
            => string.Join(" ", System.Linq.Enumerable.Select(reader.Document.GetPage(pageNumber).GetWords(), w => w.Text));
    }
}
