/*
 * Keeps service endpoints, credentials and version as static fields, plus static helpers: one logs
 * a message and appends it to a local text file, and the others read parallel arrays of per-item
 * positions and sizes to estimate a character width, a line height or the leftmost x.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using System.IO;
public class CommonData
{
    public static readonly string app_key = "YOUR_APP_KEY";
    public static readonly string app_secret = "YOUR_APP_SECRET";
    public static readonly string URL = "http://api.scanner-service.example/";
    /// <summary>
    /// Static initializers run in textual order, so URL must stay declared above these fields.
    /// </summary>
    public static readonly string OCRPrintURL = URL+"v1/app/aiscanner/img/ocr/universe";
    public static readonly string MathPixURL = URL+ "v1/app/aiscanner/img/ocr/mathpix";
    public static readonly string Version = "1.1.2";

    public static bool MUSTUPDATE = false;


    /// <summary>
    /// 把文本写进txt
    /// </summary>
    /// <param name="message"></param>
    public static void WriteIntoTxt(string message)
    {
        Debug.Log(message);
        StreamWriter sr;

        // The folder is not created here and must already exist.
        FileInfo t = new FileInfo("C://AIScanner/Log.txt"); //文件的绝对路径
        if (!t.Exists) //如果此文件不存在
        {
            sr = t.CreateText(); //则创建此文件
        }
        else //如果此文件存在
        {
            sr = t.AppendText(); //则打开此文件
        }
        sr.WriteLine(message);
        sr.Flush();
        sr.Dispose();
        sr.Close();
    }

    /// <summary>
    /// Average width plus 2, rounded up: widths 10, 12, 14 give 36/3+2 = 14. An empty or all-zero
    /// width array returns 15 before any division.
    /// </summary>
    public static int GetCharacterSize(string[] str,int[] X_Pos,int[] width)
    {
        float length = 0;
       
        for (int i = 0; i < width.Length; i++)
        {
            length += width[i];
        }
        
        if (length == 0)
        {
            return 15;
        }
        return Mathf.CeilToInt(length / (width.Length) +2);
    }
    
    public static int GetCharacterSize(int[] width,string[] str)
    {
        int size = 0;
        for (int i = 0; i < width.Length; i++)
        {
            // Only single characters above code 127 count; Length is checked first, so char.Parse
            // always gets one character. With no match size stays 0, which the clamp lifts to 16.
            if (size < width[i]&&str[i].Length==1&& char.Parse(str[i])>127)
            {
                size = width[i];
            }
        }
        return Mathf.Clamp(size,16,25);
    }

    public static int GetCharacterHeight(int[] y_Pos,int[] heights)
    {
        List<int> hs = new List<int>();
        for (int i=0;i<y_Pos.Length-1;i++)
        {
            // Together the two halves keep a gap g between consecutive lines when 0.5h <= g <= 2h:
            // with y 0, 20, 40 and heights 18, both gaps of 20 lie in [9, 36] and average to 20.
            if ((y_Pos[i + 1] - y_Pos[i] <= heights[i] && y_Pos[i + 1] - y_Pos[i]>= 0.5f*heights[i])||(y_Pos[i + 1] - y_Pos[i] >= heights[i] && y_Pos[i + 1] - y_Pos[i] <= 2*heights[i]))
            {
                hs.Add(y_Pos[i + 1] - y_Pos[i]);
            }
        }

        if (hs.Count == 0)
        {
            return heights[0] + 1;
        }
        float height = 0;
        hs.Sort();
        for(int i = 0; i < hs.Count; i++)
        {
            height+= hs[i];
        }
        
        if (height == 0)
        {
            return 15;
        }
        return Mathf.CeilToInt(height / hs.Count);
    }

    /// <summary>
    /// Needs at least one element; an empty array throws on the first read.
    /// </summary>
    public static int GetCharacterMinX(int[] LinePos_X)
    {
        int x = LinePos_X[0];
        for (int i = 1; i < LinePos_X.Length; i++)
        {
            if (x > LinePos_X[i])
            {
                x = LinePos_X[i];
            }
        }
        return x;
    }
}
