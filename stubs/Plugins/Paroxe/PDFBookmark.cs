// Stands in for the Paroxe PDF Renderer asset (PDFBookmark): a plain holder of a destination or action.
namespace Paroxe.PdfRenderer
{
    public class PDFBookmark
    {
        private PDFDest dest;
        private PDFAction action;

        public PDFBookmark(PDFDest dest, PDFAction action)
        {
            this.dest = dest;
            this.action = action;
        }

        public PDFDest GetDest() { return dest; }
        public PDFAction GetAction() { return action; }
    }
}
