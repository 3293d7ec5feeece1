using System;
using System.Diagnostics;
using System.IO;

namespace HMScanner1._1._2
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {

                // Starts HMScanner.exe from the folder holding this program, with that folder as its working folder.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                Process.Start(new ProcessStartInfo(Path.Combine(dir, "HMScanner.exe"), " -popupwindow") { WorkingDirectory = dir });

            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
