/*
 * Awake stores the instance in _instance; Close quits the built player, and Application.Quit does
 * nothing in the editor.
 */
using UnityEngine;

public class LayoutManager : MonoBehaviour
{
    /// <summary>
    /// 单例
    /// </summary>
    public static LayoutManager _instance;

    private void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// 关闭程序
    /// </summary>
    public void Close()
    {
        Application.Quit();
    }
}
