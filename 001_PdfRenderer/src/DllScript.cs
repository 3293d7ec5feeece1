/*
 * Win32 imports: GetOpenFileNameW shows the open-file dialog and fills the passed OpenFileName,
 * and GetForegroundWindow gives the owner handle.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// 调用系统的打开文件对话框
/// </summary>
public class DllScript
{
    [DllImport("comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Unicode, EntryPoint = "GetOpenFileNameW")]
    public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

    /// <summary>
    /// 当前前台窗口，作为对话框的所有者
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();
}
