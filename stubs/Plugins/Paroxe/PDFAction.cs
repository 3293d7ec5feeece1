// Stands in for the Paroxe PDF Renderer asset (PDFAction): a plain holder of an action's values.
namespace Paroxe.PdfRenderer
{
    public class PDFAction
    {
        public enum ActionType { Unsupported, GoTo, RemoteGoTo, Uri, Launch }

        private ActionType type;
        private PDFDest dest;
        private string filePath;
        private string uri;

        public PDFAction(ActionType type, PDFDest dest = null, string filePath = null, string uri = null)
        {
            this.type = type;
            this.dest = dest;
            this.filePath = filePath;
            this.uri = uri;
        }

        public ActionType GetActionType() { return type; }
        public PDFDest GetDest() { return dest; }
        public string GetFilePath() { return filePath; }
        public string GetURIPath() { return uri; }
    }
}
