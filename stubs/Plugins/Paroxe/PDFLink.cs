// Stands in for the Paroxe PDF Renderer asset (PDFLink): a plain holder of a destination or action.
namespace Paroxe.PdfRenderer
{
    public class PDFLink
    {
        private PDFDest dest;
        private PDFAction action;

        public PDFLink(PDFDest dest, PDFAction action)
        {
            this.dest = dest;
            this.action = action;
        }

        public PDFDest GetDest() { return dest; }
        public PDFAction GetAction() { return action; }
    }
}
