// Stands in for the Paroxe PDF Renderer asset (PDFDest): a plain holder of a destination page.
namespace Paroxe.PdfRenderer
{
    public class PDFDest
    {
        public PDFDest(int pageIndex) { PageIndex = pageIndex; }

        public int PageIndex { get; private set; }
    }
}
