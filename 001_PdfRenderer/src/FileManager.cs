/*
 * Provides file and image helpers through a lazily created singleton. SpriteRotate copies a
 * sprite's pixels into a new texture turned a quarter turn, and it can resize a RectTransform to
 * fit that texture. RemoveItem and AddItem rebuild string queues. The two WriteOCRDataToFile
 * overloads persist OCR output under Application.persistentDataPath. The methods share no state,
 * so they can be called in any order. The byte overload writes PutOut/Item{id}.txt, while the
 * Result overload writes an Item{id} folder holding a JSON summary and one PNG per texture.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FileManager
{
    private static FileManager _instance;
        
    /// <summary>
    /// Private so that instances come only from Instance().
    /// </summary>
    private FileManager()
    {
        
    }

    public static FileManager Instance()
    {
        // The first call creates the instance, and later calls return that same object.
        if (_instance == null)
        {
            return _instance = new FileManager();
        }
        return _instance;
    }

    #region 旋转
    /// <summary>
    /// Returns a new sprite backed by a new texture whose width and height are swapped. The caller
    /// owns that texture, and the input sprite is not changed.
    /// </summary>
    public Sprite SpriteRotate(Sprite sprite, RectTransform transform, bool toRight)
    {
        // The sprite's region is copied into a standalone texture sized by sprite.rect, using
        // textureRect because the sprite may occupy only part of a larger texture. GetPixels
        // requires that source texture to be readable.
        Texture2D texture2D = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
        //MSpriteRect转换到像素矩阵
        Color[] pixels = sprite.texture.GetPixels((int)sprite.textureRect.x, (int)sprite.textureRect.y, (int)sprite.textureRect.width, (int)sprite.textureRect.height);
        //设置
        texture2D.SetPixels(pixels);
        texture2D.Apply();
        Texture2D texture2D2 = new Texture2D(texture2D.height, texture2D.width);

        if (transform != null)
        {
            // Fits the rotated image in an 80 by 113 box. A 100x200 result has ratio 2 and gets
            // 56.5x113. A 200x100 result gets 80x40. A ratio of 1.2 gives 113/1.2 = 94.2, which is
            // clamped to 80, so the size is 80x113.
            float height_width = 1.0f * texture2D2.height / texture2D2.width;
            if (height_width > 1)
            {
                transform.sizeDelta = new Vector2(Mathf.Clamp(113 / height_width, 0, 80), 113);
            }
            else
            {
                transform.sizeDelta = new Vector2(80, 80 * height_width);
            }
        }
        // Unity pixel (0,0) is bottom-left. With toRight, source (i, j) goes to (j, width-1-i), so
        // on a 4x2 image (0,0) lands at (0,3), the top-left corner, which is a clockwise turn.
        if (toRight)
            for (int i = 0; i < texture2D.width; i++)
            {
                for (int j = 0; j < texture2D.height; j++)
                {
                    Color pixel = texture2D.GetPixel(i, j);
                    texture2D2.SetPixel(j, texture2D.width - 1 - i, pixel);
                }
            }
        else
        {
            // Otherwise (i, j) goes to (height-1-j, i), so (0,0) of a 4x2 image lands at (1,0),
            // the bottom-right corner, which is a counter-clockwise turn.
            for (int i = 0; i < texture2D.width; i++)
            {
                for (int j = 0; j < texture2D.height; j++)
                {
                    Color pixel = texture2D.GetPixel(i, j);
                    texture2D2.SetPixel(texture2D.height - j - 1, i, pixel);
                }
            }
        }
        
        texture2D2.Apply();
        // The intermediate copy is no longer needed once the rotated pixels have been applied.
        UnityEngine.Object.Destroy(texture2D);
        Rect rect = new Rect(0, 0, texture2D2.width, texture2D2.height);
        Vector2 v2 = new Vector2(0, 0);
        // Pivot (0,0) puts the sprite's origin at its bottom-left corner.
        Sprite sp2 = Sprite.Create(texture2D2, rect, v2);
        return sp2;
    }
    #endregion

    #region 维护队列

    /// <summary>
    /// Drains oldQueue completely, so the caller's queue ends up empty and the returned queue must
    /// replace it. Every entry equal to str is dropped, duplicates included, and the rest keep
    /// their order.
    /// </summary>
    public Queue<string> RemoveItem(Queue<string> oldQueue,string str)
    {
        Queue<string> newQueue = new Queue<string>();
        while (oldQueue.Count > 0)
        {
            string old = oldQueue.Dequeue();
            if (old != str)
            {
                newQueue.Enqueue(old);
            }
        }
        Debug.Log("新的队列"+newQueue.Count);
        return newQueue;
    }

    public Queue<string> AddItem(Queue<string> oldQueue, string  str,int index=0)
    {
        Queue<string> newQueue = new Queue<string>();
        // With index 0 the new item goes to the front, followed by the old items in their order,
        // and oldQueue is emptied.
        if (index == 0)
        {
            newQueue.Enqueue(str);
            while (oldQueue.Count > 0)
            {
                string old = oldQueue.Dequeue();
                newQueue.Enqueue(old);
            }
        }
        return newQueue;
    }
    #endregion

    #region OCR 缓存

    public void WriteOCRDataToFile(int id, byte[] bytes)
    {
        // The file is deleted and created again, so an existing Item{id}.txt is replaced rather
        // than appended to.
        DirectoryInfo info = new DirectoryInfo(Application.persistentDataPath + "/PutOut");
        if (!info.Exists)
        {
            info.Create();
        }
        FileInfo file = new FileInfo(Application.persistentDataPath + "/PutOut" + "/Item" + id + ".txt");
        if (file.Exists)
        {
            file.Delete();
        }
        FileStream stream = File.Create(Application.persistentDataPath + "/PutOut" + "/Item" + id + ".txt");
        BinaryWriter writer = new BinaryWriter(stream);
        //开始写入
        writer.Write(bytes);
        //清理缓存
        stream.Close();
    }
    #endregion

    #region 写入OCR数据时的数据
    /// <summary>
    /// 写入识别结果和图片
    /// </summary>
    /// <param name="id"></param>
    /// <param name="result"></param>
    public void WriteOCRDataToFile(int id, Result result)
    {
        item item = new item();
        item.imageDetail = result.imageDetail;
        item.PicRealIndex = result.PicRealIndex;
        item.PicRealPos_X = result.PicRealPos_X;
        item.text = result.text;

        // If the folder for this id exists, it is passed to UpdateManager's deleteDirs. Create
        // then makes sure the folder exists before any file is written.
        DirectoryInfo info = new DirectoryInfo(Application.persistentDataPath + "/Item"+id);
        if (info.Exists)
        {
            UpdateManager._instance.deleteDirs(info);
        }

        info.Create();

        StreamWriter sw; 
        string res = JsonMapper.ToJson(item);
        Debug.Log(Application.persistentDataPath + "/Item" + id);
        FileInfo t = new FileInfo(Application.persistentDataPath + "/Item" + id + "/Item" + id + ".json");
        sw = t.CreateText();
        sw.Write(res);
        sw.Close();

        if (result.textures != null&&result.textures.Length>0)
        {
            for (int i = 0; i < result.textures.Length; i++)
            {
                // PNG names use the texture index, not id. For id 3 with two textures the files
                // are Item3/Item3.json, Item3/Item0.png and Item3/Item1.png.
                FileStream stream = File.Create(Application.persistentDataPath + "/Item" + id + "/Item" + i + ".png");
                BinaryWriter writer = new BinaryWriter(stream);
                //开始写入
                writer.Write(result.textures[i].EncodeToPNG());
                //清理缓存
                stream.Close();

            }
        }
    }

    /// <summary>
    /// Holds the subset of Result that is written as JSON. JsonMapper uses these field names as
    /// keys, so renaming a field changes the saved format.
    /// </summary>
    class item
    {
        public string text;
        public int[] PicRealIndex;
        public int[] PicRealPos_X;
        public string imageDetail;
    }
    #endregion
}
