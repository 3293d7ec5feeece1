using UnityEngine;

/// <summary>
/// 一页图片的OCR识别结果
/// </summary>
public class Result
{
    /// <summary>
    /// 识别出的文字（按行以\n连接）
    /// </summary>
    public string text;
    /// <summary>
    /// 图片区域详情（服务器返回的pictures）
    /// </summary>
    public string imageDetail;
    /// <summary>
    /// 图片在文本中的行下标
    /// </summary>
    public int[] PicRealIndex;
    /// <summary>
    /// 图片在单行中的位置
    /// </summary>
    public int[] PicRealPos_X;
    /// <summary>
    /// 截取出的图片
    /// </summary>
    public Texture2D[] textures;
}
