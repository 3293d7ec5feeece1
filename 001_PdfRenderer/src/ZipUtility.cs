/*
 * Extracts a zip archive with SharpZipLib by walking its entries in order, creating folders and
 * copying each file's bytes under outputPath. A callback, when given, is told about each entry
 * after it is written and then once about success or failure. Any exception ends extraction and is
 * logged, and files already written stay in place.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// 解压zip文件
/// </summary>
public static class ZipUtility
{
    /// <summary>
    /// 解压的回调
    /// </summary>
    public abstract class UnzipCallback
    {
        /// <summary>
        /// 解压完一个文件或文件夹后调用
        /// </summary>
        public virtual void OnPostUnzip(ZipEntry _entry) { }

        /// <summary>
        /// 解压结束后调用，_result为是否成功
        /// </summary>
        public virtual void OnFinished(bool _result) { }
    }

    /// <summary>
    /// 把zip文件里的文件夹和文件全部解压到outputPath
    /// </summary>
    public static bool UnzipFile(string zipFilePath, string outputPath, string password = null, UnzipCallback unzipCallback = null)
    {
        try
        {
            using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(zipFilePath)))
            {
                if (!string.IsNullOrEmpty(password))
                    zipInputStream.Password = password;

                ZipEntry entry;
                while ((entry = zipInputStream.GetNextEntry()) != null)
                {
                    // Entry names keep their folders, e.g. docs/a.txt with output out gives
                    // out/docs/a.txt.
                    string filePath = Path.Combine(outputPath, entry.Name);
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    else
                    {
                        // Parent folders are created here too, since a file entry can come before,
                        // or without, its folder entry.
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                        using (FileStream fileStream = File.Create(filePath))
                        {
                            zipInputStream.CopyTo(fileStream);
                        }
                    }
                    if (unzipCallback != null)
                        unzipCallback.OnPostUnzip(entry);
                }
            }
        }
        catch (Exception e)
        {
            // Failures from opening, reading or writing land here, and OnFinished(false) follows
            // any OnPostUnzip calls already made.
            Debug.LogError(e.ToString());
            if (unzipCallback != null)
                unzipCallback.OnFinished(false);
            return false;
        }

        if (unzipCallback != null)
            unzipCallback.OnFinished(true);
        return true;
    }
}
