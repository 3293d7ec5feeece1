using System;
using System.Diagnostics;

namespace HMScanner1._1._2
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {

                // Resolves against the working folder, not the folder holding this program.
                Process.Start(Environment.CurrentDirectory + "\\HMScanner.exe", " -popupwindow");

            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
