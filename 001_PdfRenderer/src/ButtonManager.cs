/*
 * Enables and disables groups of UI buttons for each editor phase: OCR running, area drawing,
 * proofreading/search/delete, clearing everything, and after OCR finishes. Every phase method
 * reads its targets from the SecondPageManager, CountManager and ImageManager singletons, which
 * must already be set up. Each then routes them through one of two Setinteractable overloads: the
 * Transform overload switches every active Button under a container, and the Button overload also
 * recolours the label and toggles the hover component. Phases are meant to be paired, for example
 * SetinteractableInOCRProgress with SetInteractableAfterOCR, because each call overwrites the
 * state left by the previous one.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 用于 设置所有按钮的交互性的 单例类
/// </summary>
public sealed class ButtonManager
{

    /// <summary>
    /// The private constructor means the only way to get an object is through Instance().
    /// </summary>
    private ButtonManager() { }

    /// <summary>
    /// Created on first use and kept for the rest of the program; the class holds no other state of
    /// its own.
    /// </summary>
    private static ButtonManager _instance;

    /// <summary>
    /// Creates the instance the first time it is asked for and returns that same object on every
    /// later call.
    /// </summary>
    public static ButtonManager Instance()
    {
        if (_instance == null)
            return _instance = new ButtonManager();
        else
            return _instance;
    }

    /// <summary>
    /// 设置同级所有按钮的可交互性的方法
    /// </summary>
    /// <param name="transform">父物体</param>
    /// <param name="interactable">是否可交互？</param>
    public void Setinteractable(Transform transform, bool interactable)
    {
        // GetComponentsInChildren also returns a Button on the container itself, and it skips
        // inactive objects because includeInactive is false. Buttons that are hidden at this
        // moment therefore keep their old state.
        Button[] buttons = transform.GetComponentsInChildren<Button>();
        //逐个设置UI组件的可交互性
        foreach (Button button in buttons)
        {
            button.interactable = interactable;
        }
    }
    /// <summary>
    /// 设置按钮的交互性
    /// </summary>
    /// <param name="button">需要设置交互性的按钮</param>
    /// <param name="interactable">是否可交互？</param>
    public void Setinteractable(Button button, bool interactable)
    {
        button.interactable = interactable;
        // The label is only recoloured when the button has children and a Text component is found.
        // Buttons made of an image alone only get their interactable flag changed.
        if (button.transform.childCount > 0 && button.transform.GetComponentInChildren<Text>())
        {
            //根据 可交互性不同 设置不同的颜色
            if (interactable)
            {
                // Dark label colour for an enabled button; the disabled grey below is the same one
                // SetInteractable_ButtonAndText uses.
                button.transform.GetComponentInChildren<Text>().color = new Color(0.17f, 0.17f, 0.17f, 1);
            }
            else
            {
                button.transform.GetComponentInChildren<Text>().color = new Color(0.597f, 0.632f, 0.67f, 1);
            }
        }
        // The hover effect is switched off together with the button, so a disabled item does not
        // react to the pointer.
        if (button.GetComponent<OnHoverListItemBtn>())
        {
            button.GetComponent<OnHoverListItemBtn>().enabled = interactable;
        }
    }

    /// <summary>
    /// OCR 扫描时设置成不可交互
    /// </summary>
    /// <param name="interactable">默认设置成不可交互</param>
    public void SetinteractableInOCRProgress(bool interactable = false)
    {
        // Sets the static flag in InterceptKeys to true for the whole OCR run;
        // SetInteractableAfterOCR sets it back to false.
        InterceptKeys.GetQuickKeyDown = true;
        SecondPageManager._instance.UpAndDownArrow = false;
        //遮挡的物体出现
        SecondPageManager._instance.OCRPanel.SetActive(true);
        //设置各所有区域的按钮交互性
        Setinteractable(SecondPageManager._instance.Top, false);

        Setinteractable(SecondPageManager._instance.Tools, false);

        Setinteractable(SecondPageManager._instance.Tools_left, false);

        Setinteractable(CountManager._instance.userBtn, false);

        Setinteractable(SecondPageManager._instance.RightPanel_Top, false);

        Setinteractable(SecondPageManager._instance.SmallPanel_Top, false);
        // The page buttons are only disabled when there is no previous or next page, signalled by
        // an index of -1. Otherwise they keep whatever state earlier calls gave them.
        if (ImageManager._instance.lastPageIndex == -1)
            Setinteractable(SecondPageManager._instance.lastPage, false);
        if (ImageManager._instance.nextPageIndex == -1)
            Setinteractable(SecondPageManager._instance.nextPage, false);
        // Undo and redo stay off while OCR runs, whatever the page state.
        Setinteractable(SecondPageManager._instance.RevokeBtn, false);
        Setinteractable(SecondPageManager._instance.RestoreBtn, false);

    }

    /// <summary>
    /// 绘制 指定一个区域时 设置所有按钮的交互性
    /// </summary>
    /// <param name="interactable">绘制时所有按钮不可交互 反之可交互</param>
    public void SetInteractableOnDraw(bool interactable)
    {
        // A true value restores the arrows and the right-down instantiation flag and hides the
        // OCRPanel cover. A false value, meaning drawing has started, shows the cover and blocks
        // both flags.
        SecondPageManager._instance.RightDownCanInstantiate = interactable;
        SecondPageManager._instance.UpAndDownArrow = interactable;
        SecondPageManager._instance.OCRPanel.SetActive(!interactable);
        Setinteractable(SecondPageManager._instance.Top, interactable);

        Setinteractable(SecondPageManager._instance.Tools, interactable);

        Setinteractable(SecondPageManager._instance.Tools_left, interactable);

        Setinteractable(SecondPageManager._instance.SmallPanel_Top, interactable);

        Setinteractable(SecondPageManager._instance.RightPanel_Top, interactable);

        Setinteractable(CountManager._instance.userBtn, interactable);

        // Undo and redo are disabled in both directions of this call, not only while drawing.
        Setinteractable(SecondPageManager._instance.RevokeBtn, false);
        Setinteractable(SecondPageManager._instance.RestoreBtn, false);
        // The current text in TextField is pushed onto RevokeStack when it is not empty, so it
        // becomes an undo entry. An empty field pushes nothing.
        if (ImageManager._instance.TextField.text != string.Empty)
        {
            ImageManager._instance.RevokeStack.Push(ImageManager._instance.TextField.text);
        }

    }
    /// <summary>
    /// OCR后修改校对的地方
    /// </summary>
    /// <param name="interactable">绘制时所有按钮不可交互 反之可交互</param>
    public void SetInteractableOnProofreadingOrSearchOrDelete(bool interactable)
    {
        SecondPageManager._instance.UpAndDownArrow = interactable;
        Setinteractable(SecondPageManager._instance.Top, interactable);

        Setinteractable(SecondPageManager._instance.Tools, interactable);

        Setinteractable(SecondPageManager._instance.Tools_left, interactable);

        Setinteractable(SecondPageManager._instance.SmallPanel_Top, interactable);

        Setinteractable(SecondPageManager._instance.RightPanel_Top, interactable);

        Setinteractable(CountManager._instance.userBtn, interactable);
        //对于实时更改后撤回并虚化的设置，当撤回栈 内存为1时 初始状态  撤回的虚化
        Debug.Log(ImageManager._instance.RevokeStack.Count);
        // These checks run only when buttons are being re-enabled. A RevokeStack count of 1, for
        // example, means only the starting text is stored, so undo is greyed out.
        if (ImageManager._instance.RevokeStack.Count <= 1 && interactable == true)
        {
            Setinteractable(SecondPageManager._instance.editList_RevokeBtn, false);
            // The toolbar undo button only gets its flag cleared here; its label colour is left as
            // it is, unlike editList_RevokeBtn above.
            SecondPageManager._instance.RevokeBtn.interactable = false;
        }
        //对于实时更改后撤回并虚化的设置，当复原栈内存小于1时 初始状态 复原的虚化
        if (ImageManager._instance.ReStoreStack.Count < 1 && interactable == true)
        {
            Setinteractable(SecondPageManager._instance.editList_RestoreBtn, false);
            SecondPageManager._instance.RestoreBtn.interactable = false;
        }

    }

    /// <summary>
    /// 擦除时设置所有按钮的交互性
    /// </summary>
    public void SetInteractableOnDeleteAll()
    {
        //上下箭头
        SecondPageManager._instance.UpAndDownArrow = false;
        // Top is left untouched here; every other area is disabled.
        Setinteractable(SecondPageManager._instance.Tools, false);

        Setinteractable(SecondPageManager._instance.Tools_left, false);

        Setinteractable(SecondPageManager._instance.SmallPanel_Top, false);

        Setinteractable(SecondPageManager._instance.RightPanel_Top, false);

        // userBtn is disabled here and enabled again a few lines below, so its final state is
        // enabled.
        Setinteractable(CountManager._instance.userBtn, false);
        Setinteractable(SecondPageManager._instance.fileList_SaveBtn, false);
        Setinteractable(SecondPageManager._instance.fileList_PutOutBtn, false);
        Setinteractable(SecondPageManager._instance.editList_leftRotateBtn, false);
        Setinteractable(SecondPageManager._instance.editList_rightRotateBtn, false);
        Setinteractable(SecondPageManager._instance.editList_RestoreBtn, false);
        Setinteractable(SecondPageManager._instance.editList_RevokeBtn, false);
        Setinteractable(SecondPageManager._instance.toolList_drawBtn, false);
        Setinteractable(SecondPageManager._instance.toolList_findAndReplaceBtn, false);
        Setinteractable(SecondPageManager._instance.toolList_FormulaRecognizeBtn, false);
        Setinteractable(SecondPageManager._instance.toolList_proofreadingBtn, false);
        Setinteractable(SecondPageManager._instance.toolList_ReRecognizeBtn, false);
        // After the disables, only adding, the account button, minimising and loading from WX are
        // turned back on. CaptureBtn stays off.
        Setinteractable(SecondPageManager._instance.addBtn, true);
        Setinteractable(CountManager._instance.userBtn, true);

        Setinteractable(SecondPageManager._instance.CaptureBtn, false);

        Setinteractable(SecondPageManager._instance.minimizeBtn, true);

        Setinteractable(SecondPageManager._instance.loadImageFromWXBtn, true);
    }


    /// <summary>
    /// OCR后设置所有按钮的交互性
    /// </summary>
    public void SetInteractableAfterOCR()
    {
        // Undoes SetinteractableInOCRProgress: it releases the shortcut flag, hides the cover and
        // re-enables the same areas.
        InterceptKeys.GetQuickKeyDown = false;
        //遮挡的物体消失
        SecondPageManager._instance.OCRPanel.SetActive(false);
        //上下箭头
        SecondPageManager._instance.UpAndDownArrow = true;
        Setinteractable(SecondPageManager._instance.Top, true);

        Setinteractable(SecondPageManager._instance.Tools, true);

        Setinteractable(SecondPageManager._instance.Tools_left, true);

        Setinteractable(SecondPageManager._instance.SmallPanel_Top, true);

        Setinteractable(SecondPageManager._instance.RightPanel_Top, true);

        Setinteractable(CountManager._instance.userBtn, true);
        if (ImageManager._instance.lastPageIndex == -1)
            Setinteractable(SecondPageManager._instance.lastPage, false);
        if (ImageManager._instance.nextPageIndex == -1)
            Setinteractable(SecondPageManager._instance.nextPage, false);
        Setinteractable(SecondPageManager._instance.RevokeBtn, false);
        Setinteractable(SecondPageManager._instance.RestoreBtn, false);

        Setinteractable(SecondPageManager._instance.fileList_SaveBtn, true);
        Setinteractable(SecondPageManager._instance.fileList_PutOutBtn, true);
        Setinteractable(SecondPageManager._instance.editList_leftRotateBtn, true);
        Setinteractable(SecondPageManager._instance.editList_rightRotateBtn, true);
        Setinteractable(SecondPageManager._instance.toolList_drawBtn, true);
        Setinteractable(SecondPageManager._instance.toolList_findAndReplaceBtn, true);
        Setinteractable(SecondPageManager._instance.toolList_FormulaRecognizeBtn, true);
        Setinteractable(SecondPageManager._instance.toolList_proofreadingBtn, true);
        Setinteractable(SecondPageManager._instance.toolList_ReRecognizeBtn, true);
        Setinteractable(SecondPageManager._instance.innerOCRBtn, true);
        // The zoom-out control is disabled while the x scale of the thumbnail content is at or
        // below 1.1, for example at 1.0.
        if (ImageManager._instance.smallImage_Content.localScale.x <= 1.1f)
        {
            SecondPageManager._instance.smaller.interactable = false;
        }
    }

    /// <summary>
    /// Works like the Transform overload of Setinteractable, but also recolours each button's label
    /// and toggles its hover component. Its enabled colour is a different dark tone from the one in
    /// the single-button overload.
    /// </summary>
    private void SetInteractable_ButtonAndText(Transform transform, bool interactable)
    {
        Button[] buttons = transform.GetComponentsInChildren<Button>();
        //获取其 满足条件的组件 Button
        foreach (Button button in buttons)
        {
            // Any button with children is assumed to hold a Text somewhere beneath it.
            if (button.transform.childCount > 0)
            {
                if (interactable)
                {
                    button.transform.GetComponentInChildren<Text>().color = new Color(0.176f, 0.247f, 0.318f, 1);
                }
                else
                {
                    button.transform.GetComponentInChildren<Text>().color = new Color(0.597f, 0.632f, 0.67f, 1);
                }
            }
            button.interactable = interactable;
            if (button.GetComponent<OnHoverListItemBtn>())
            {
                button.GetComponent<OnHoverListItemBtn>().enabled = interactable;
            }

        }

    }

}
