// Stands in for the Paroxe PDF Renderer asset (PDFRenderer); pages are rendered by Debian's
// poppler-utils (pdftoppm).
using System.IO;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
        {
            int n = page.pageIndex + 1;
            string root = Path.GetTempFileName();
            page.document.Run("pdftoppm", "-png -singlefile -f " + n + " -l " + n + " -scale-to-x " + width + " -scale-to-y " + height, "\"" + root + "\"");
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(File.ReadAllBytes(root + ".png"));
            File.Delete(root + ".png");
            File.Delete(root);
            return texture;
        }
    }
}
