/// <summary>
/// 快捷键拦截
/// </summary>
public class InterceptKeys
{
    /// <summary>
    /// 是否正在识别（识别中快捷键不可用）
    /// </summary>
    public static bool GetQuickKeyDown;
}
