/*
 * Exposes a TEXDraw's text as an editable field with a selection. The setter clamps the selection
 * and marks a change, and Update raises onChange at its next run, so several sets before it
 * produce one event with the final text.
 */
using UnityEngine;

/// <summary>
/// 公式编辑框：文字存放在同一物体的TEXDraw上
/// </summary>
public class TEXInput_TAL : MonoBehaviour
{
    public TEXInputChangeEvent_TAL onChange = new TEXInputChangeEvent_TAL();

    public int selectionStart;
    public int selectionLength;
    public bool selectionReversed;
    private bool changed;

    public string text
    {
        get { return GetComponent<TEXDraw>().text ?? string.Empty; }
        set
        {
            GetComponent<TEXDraw>().text = value;
            //选区不超出文字范围
            selectionStart = Mathf.Clamp(selectionStart, 0, value.Length);
            // For example, text of length 3 with start 5 and length 2 becomes start 3 and length
            // 0.
            selectionLength = Mathf.Clamp(selectionLength, 0, value.Length - selectionStart);
            changed = true;
        }
    }

    //文字改变后在下一帧通知onChange
    void Update()
    {
        if (changed)
        {
            changed = false;
            onChange.Invoke(text);
        }
    }

    /// <summary>
    /// 选中的文字，赋值时替换选区，光标不变
    /// </summary>
    public string selectedText
    {
        get { return text.Substring(selectionStart, selectionLength); }
        set { text = text.Substring(0, selectionStart) + value + text.Substring(selectionStart + selectionLength); }
    }
}
