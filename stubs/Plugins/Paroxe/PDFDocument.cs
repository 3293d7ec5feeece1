// Stands in for the Paroxe PDF Renderer asset (PDFDocument); the real work is done by Debian's
// poppler-utils (pdfinfo).
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument
    {
        internal string path;
        internal string password;
        private string info;

        public PDFDocument(byte[] bytes, string password) : this(TempFile(bytes), password) { }

        public PDFDocument(string path, string password)
        {
            this.path = path;
            this.password = password;
            info = Run("pdfinfo", "");
        }

        public bool IsValid
        {
            get { return info != null; }
        }

        public int GetPageCount()
        {
            return int.Parse(Regex.Match(info, @"^Pages:\s*(\d+)", RegexOptions.Multiline).Groups[1].Value);
        }

        /// <summary>页面大小，单位为点</summary>
        public Vector2 GetPageSize(int pageIndex)
        {
            int n = pageIndex + 1;
            Match m = Regex.Match(Run("pdfinfo", "-f " + n + " -l " + n), @"^Page\s+\d+ size:\s*([\d.]+) x ([\d.]+)", RegexOptions.Multiline);
            return new Vector2(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        public PDFPage GetPage(int pageIndex)
        {
            return new PDFPage(this, pageIndex);
        }

        /// <summary>运行poppler-utils的一个工具，返回它的输出；失败时为null</summary>
        internal string Run(string tool, string args, string outFile = "")
        {
            if (!string.IsNullOrEmpty(password))
                args += " -upw \"" + password + "\"";
            ProcessStartInfo start = new ProcessStartInfo(tool, args + " \"" + path + "\" " + outFile);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0 ? output : null;
            }
        }

        private static string TempFile(byte[] bytes)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, bytes);
            return file;
        }
    }
}
