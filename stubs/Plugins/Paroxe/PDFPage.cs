// Stands in for the Paroxe PDF Renderer asset (PDFPage): one page of a PDFDocument.
namespace Paroxe.PdfRenderer
{
    public class PDFPage
    {
        internal PDFDocument document;
        internal int pageIndex;

        internal PDFPage(PDFDocument document, int pageIndex)
        {
            this.document = document;
            this.pageIndex = pageIndex;
        }
    }
}
