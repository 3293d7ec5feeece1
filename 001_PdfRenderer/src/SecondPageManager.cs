/*
 * Holds the main page's shared UI. Awake looks up each panel, button and text by its path under
 * the object tagged UI and hides the OCR cover, slider, file list and WX prompt; Start then wires
 * undo, redo, WX download and pause/resume. Undo and redo move text between ImageManager's
 * RevokeStack and ReStoreStack, and SetRevokeOrRestoreText enables each button by stack size.
 * ImageRotate and SureToDelete act for the right-click menu on a list item found by name, on the
 * cached Item{id}.png and its Item{id} folder, and on FirstPageManager's recognition queue.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SecondPageManager : MonoBehaviour
{
    #region 变量

    /// <summary>
    /// 单例
    /// </summary>
    public static SecondPageManager _instance;

    private Transform uiRoot;

    //各区域（设置整块区域按钮的交互性）
    public Transform Top;
    public Transform Tools;
    public Transform Tools_left;
    public Transform RightPanel_Top;
    public Transform SmallPanel_Top;
    /// <summary>
    /// 左侧图片列表
    /// </summary>
    public Transform content;

    //上一页 下一页
    public Button lastPage;
    public Button nextPage;
    //撤回 恢复
    public Button RevokeBtn;
    public Button RestoreBtn;
    //编辑列表
    public Button editList_RevokeBtn;
    public Button editList_RestoreBtn;
    public Button editList_leftRotateBtn;
    public Button editList_rightRotateBtn;
    //文件列表
    public Button fileList_SaveBtn;
    public Button fileList_PutOutBtn;
    //工具列表
    public Button toolList_drawBtn;
    public Button toolList_findAndReplaceBtn;
    public Button toolList_FormulaRecognizeBtn;
    public Button toolList_proofreadingBtn;
    public Button toolList_ReRecognizeBtn;

    public Button addBtn;
    public Button CaptureBtn;
    public Button minimizeBtn;
    public Button loadImageFromWXBtn;
    public Button innerOCRBtn;
    public Button smaller;

    /// <summary>
    /// OCR时的遮挡
    /// </summary>
    public GameObject OCRPanel;
    /// <summary>
    /// 识别进度条
    /// </summary>
    public GameObject slider;
    public Slider sliderValue;
    public Text sliderValuePage;
    public Text selectFileName;
    public Text stopOrContinueRecognizeText;
    /// <summary>
    /// 最近打开列表
    /// </summary>
    public GameObject lastList;
    /// <summary>
    /// 暂无可同步的图片 提示
    /// </summary>
    public GameObject wxPanel;
    /// <summary>
    /// 右键菜单
    /// </summary>
    public GameObject RightMouseButtonlist;
    /// <summary>
    /// 右键菜单预制体（按钮leftRotateBtn rightRotateBtn deleteBtn deleteAllBtn，挂RightMouseBtnListManager）
    /// </summary>
    public GameObject rightMouseButtonlistPrefab;

    public bool UpAndDownArrow;
    public bool RightDownCanInstantiate = true;
    /// <summary>
    /// 是否暂停识别
    /// </summary>
    public bool stopRecognizeFile;

    public string lastStr = string.Empty;
    /// <summary>
    /// 右键菜单对应的图片item
    /// </summary>
    public string rightMouseBtnToDelete;
    /// <summary>
    /// 要删除的图片item
    /// </summary>
    public List<string> itemToDelete = new List<string>();
    #endregion

    #region 流程
    private void Awake()
    {
        _instance = this;
        // Awake replaces any inspector values for these fields with path lookups, so a renamed UI
        // object makes Find return null and the GetComponent after it throw.
        // rightMouseButtonlistPrefab is not looked up and must be set in the inspector.
        uiRoot = GameObject.FindGameObjectWithTag("UI").transform;

        Top = uiRoot.Find("Panel/MainPage/Top");
        Tools = uiRoot.Find("Panel/MainPage/Tools");
        Tools_left = uiRoot.Find("Panel/MainPage/Tools_left");
        RightPanel_Top = uiRoot.Find("Panel/MainPage/Middle/RightPanel/Top");
        SmallPanel_Top = uiRoot.Find("Panel/MainPage/Middle/SmallPanel/Top");
        content = uiRoot.Find("Panel/MainPage/Middle/LeftPanel/Scroll View/Viewport/Content");

        lastPage = SmallPanel_Top.Find("lastPage").GetComponent<Button>();
        nextPage = SmallPanel_Top.Find("nextPage").GetComponent<Button>();
        smaller = SmallPanel_Top.Find("smaller").GetComponent<Button>();
        RevokeBtn = RightPanel_Top.Find("Revoke").GetComponent<Button>();
        RestoreBtn = RightPanel_Top.Find("Restore").GetComponent<Button>();

        editList_RevokeBtn = uiRoot.Find("Panel/MainPage/List/EditList/revoke").GetComponent<Button>();
        editList_RestoreBtn = uiRoot.Find("Panel/MainPage/List/EditList/restore").GetComponent<Button>();
        editList_leftRotateBtn = uiRoot.Find("Panel/MainPage/List/EditList/leftRotate").GetComponent<Button>();
        editList_rightRotateBtn = uiRoot.Find("Panel/MainPage/List/EditList/rightRotate").GetComponent<Button>();
        fileList_SaveBtn = uiRoot.Find("Panel/MainPage/List/FileList/btns/save").GetComponent<Button>();
        fileList_PutOutBtn = uiRoot.Find("Panel/MainPage/List/FileList/btns/PutOut").GetComponent<Button>();
        toolList_drawBtn = uiRoot.Find("Panel/MainPage/List/ToolList/draw").GetComponent<Button>();
        toolList_findAndReplaceBtn = uiRoot.Find("Panel/MainPage/List/ToolList/findAndReplace").GetComponent<Button>();
        toolList_FormulaRecognizeBtn = uiRoot.Find("Panel/MainPage/List/ToolList/FormulaRecognize").GetComponent<Button>();
        toolList_proofreadingBtn = uiRoot.Find("Panel/MainPage/List/ToolList/proofreading").GetComponent<Button>();
        toolList_ReRecognizeBtn = uiRoot.Find("Panel/MainPage/List/ToolList/ReRecognize").GetComponent<Button>();

        addBtn = Tools_left.Find("add").GetComponent<Button>();
        loadImageFromWXBtn = Tools_left.Find("WX").GetComponent<Button>();
        CaptureBtn = Tools.Find("Screen").GetComponent<Button>();
        innerOCRBtn = Tools.Find("innerOCR").GetComponent<Button>();
        minimizeBtn = uiRoot.Find("Panel/Title/minimize").GetComponent<Button>();

        OCRPanel = uiRoot.Find("Panel/MainPage/OCRPanel").gameObject;
        // These start hidden; ClickImageDown hides the slider again once the recognition queue
        // empties.
        OCRPanel.SetActive(false);
        slider = uiRoot.Find("Panel/MainPage/BottomPanel/Slider").gameObject;
        slider.SetActive(false);
        sliderValue = slider.GetComponent<Slider>();
        sliderValuePage = slider.transform.Find("page").GetComponent<Text>();
        stopOrContinueRecognizeText = slider.transform.Find("stopOrContinue/Text").GetComponent<Text>();
        stopOrContinueRecognizeText.text = "暂停";
        selectFileName = uiRoot.Find("Panel/MainPage/BottomPanel/fileName").GetComponent<Text>();
        lastList = uiRoot.Find("Panel/MainPage/List/FileList").gameObject;
        lastList.SetActive(false);
        wxPanel = uiRoot.Find("Panel/WXPanel").gameObject;
        wxPanel.SetActive(false);
    }

    /// <summary>
    /// Start runs after every Awake, so the buttons found above are ready for listeners.
    /// </summary>
    private void Start()
    {
        //撤回 恢复
        RevokeBtn.onClick.AddListener(Revoke);
        editList_RevokeBtn.onClick.AddListener(Revoke);
        RestoreBtn.onClick.AddListener(Restore);
        editList_RestoreBtn.onClick.AddListener(Restore);
        //同步微信小程序发送的图片
        loadImageFromWXBtn.onClick.AddListener(() =>
        {
            StartCoroutine(LoadManager._instance.DownLoadWXList());
        });
        //暂停/继续识别
        slider.transform.Find("stopOrContinue").GetComponent<Button>().onClick.AddListener(() =>
        {
            // Pausing only flips the flag and the label; nothing is dequeued or cancelled here.
            stopRecognizeFile = !stopRecognizeFile;
            stopOrContinueRecognizeText.text = stopRecognizeFile ? "继续" : "暂停";
            if (stopRecognizeFile)
            {
                return;
            }
            //继续时，暂停期间加入的未识别图片进入识别队列
            FirstPageManager first = FirstPageManager._instance;
            foreach (Transform item in content)
            {
                int id = item.GetComponent<LeftImageItem>().clickImageDown.id;
                // An item is queued only if it is not recognized, not already queued and has no
                // cached json, so pressing continue again adds no duplicates.
                if (!first.hasIdentifyItem.Contains(item.name) && !first.ToIdentifyItem.Contains(item.name)
                    && !File.Exists(Application.persistentDataPath + "/Item" + id + "/Item" + id + ".json"))
                {
                    first.ToIdentifyItem.Enqueue(item.name);
                }
            }
        });
    }
    #endregion

    #region 右键菜单
    /// <summary>
    /// 在图片item上右键时打开菜单
    /// </summary>
    public void OpenRightMouseButtonlist(string itemName)
    {
        // Only one menu exists at a time: an open one is destroyed before the new one is made
        // under Panel.
        if (RightMouseButtonlist)
        {
            Destroy(RightMouseButtonlist);
        }
        RightMouseButtonlist = Instantiate(rightMouseButtonlistPrefab, uiRoot.Find("Panel"));
        rightMouseBtnToDelete = itemName;
    }
    #endregion

    #region 撤回 恢复
    /// <summary>
    /// 撤回：当前文本进入恢复栈，显示撤回栈中上一次的文本
    /// </summary>
    private void Revoke()
    {
        ImageManager manager = ImageManager._instance;
        // For example, RevokeStack [start, a, b] becomes [start, a] with b on ReStoreStack, and a
        // is shown. Pop needs two entries so that one is left for Peek, which is why
        // SetRevokeOrRestoreText disables the button at one entry.
        manager.ReStoreStack.Push(manager.RevokeStack.Pop());
        SetRevokeOrRestoreText(manager.RevokeStack.Peek());
    }

    /// <summary>
    /// 恢复：恢复栈顶的文本回到撤回栈并显示
    /// </summary>
    private void Restore()
    {
        ImageManager manager = ImageManager._instance;
        // Reverses Revoke: b goes back onto RevokeStack and becomes the shown text; the buttons
        // are enabled only while ReStoreStack has entries.
        manager.RevokeStack.Push(manager.ReStoreStack.Pop());
        SetRevokeOrRestoreText(manager.RevokeStack.Peek());
    }

    /// <summary>
    /// 撤回和恢复按钮改变的文本不上报；撤回栈只剩初始状态时不可撤回，恢复栈为空时不可恢复
    /// </summary>
    private void SetRevokeOrRestoreText(string text)
    {
        ImageManager manager = ImageManager._instance;
        manager.ReportOperation = false;
        manager.TextField.text = text;
        // One entry means only the initial text from ShowResult is left. The menu copies of the
        // buttons are set through ButtonManager, the top-bar ones directly.
        bool canRevoke = manager.RevokeStack.Count > 1;
        bool canRestore = manager.ReStoreStack.Count > 0;
        RevokeBtn.interactable = canRevoke;
        ButtonManager.Instance().Setinteractable(editList_RevokeBtn, canRevoke);
        RestoreBtn.interactable = canRestore;
        ButtonManager.Instance().Setinteractable(editList_RestoreBtn, canRestore);
    }
    #endregion

    #region 旋转 删除
    /// <summary>
    /// Linear search of the left list by GameObject name, returning null when no child matches;
    /// ImageRotate and SureToDelete call GetComponent on the result, so the name must belong to a
    /// current child.
    /// </summary>
    private Transform FindItem(string itemName)
    {
        foreach (Transform item in content)
        {
            if (item.name == itemName)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// 旋转图片（缩略图和保存的原图）
    /// </summary>
    public void ImageRotate(bool toRight, string itemName)
    {
        LeftImageItem leftImageItem = FindItem(itemName).GetComponent<LeftImageItem>();
        // The thumbnail is rotated using the item's trans, while the full page below is rotated
        // with null instead.
        leftImageItem.image.sprite = FileManager.Instance().SpriteRotate(leftImageItem.image.sprite, leftImageItem.trans, toRight);

        string path = Application.persistentDataPath + "/Item" + leftImageItem.clickImageDown.id + ".png";
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(File.ReadAllBytes(path));
        Sprite sprite = FileManager.Instance().SpriteRotate(Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero), null, toRight);
        // Writing the rotated PNG back means later selection and OCR, which both read
        // Item{id}.png, see the rotated page; the preview is swapped only when this item is shown.
        File.WriteAllBytes(path, sprite.texture.EncodeToPNG());
        if (ImageManager._instance.selectImageItemIndex == itemName)
        {
            ImageManager._instance.smallImage.sprite = sprite;
        }
    }

    /// <summary>
    /// 删除itemToDelete中的图片
    /// </summary>
    public void SureToDelete()
    {
        int deleteCount = 0;
        foreach (string itemName in itemToDelete)
        {
            Transform item = FindItem(itemName);
            int id = item.GetComponent<LeftImageItem>().clickImageDown.id;
            Destroy(item.gameObject);
            deleteCount++;
            // The name leaves both the pending queue, rebuilt by RemoveItem, and the recognized
            // set.
            FirstPageManager._instance.ToIdentifyItem = FileManager.Instance().RemoveItem(FirstPageManager._instance.ToIdentifyItem, itemName);
            FirstPageManager._instance.hasIdentifyItem.Remove(itemName);
            //删除缓存
            File.Delete(Application.persistentDataPath + "/Item" + id + ".png");
            // Both the page image and its folder of json and cropped pictures are removed, so
            // nothing cached for this id remains.
            UpdateManager._instance.deleteDirs(new DirectoryInfo(Application.persistentDataPath + "/Item" + id));
            // Deleting the shown item clears the text area through ShowResult(null), along with
            // the preview and the selection, so selectFileName below gets an empty path.
            if (ImageManager._instance.selectImageItemIndex == itemName)
            {
                ClickImageDown.ShowResult(null);
                ImageManager._instance.smallImage.sprite = null;
                ImageManager._instance.selectImageItemIndex = string.Empty;
                ImageManager._instance.selectImagePath = string.Empty;
            }
        }
        itemToDelete.Clear();
        //Destroy在帧末生效，此时content中仍包含被删除的item
        int leftCount = content.childCount - deleteCount;
        if (leftCount == 0)
        {
            ButtonManager.Instance().SetInteractableOnDeleteAll();
        }
        selectFileName.text = ImageManager._instance.selectImagePath + "     一共 " + leftCount + " 页";
    }
    #endregion

    #region 提示
    /// <summary>
    /// 显示提示框1.5秒
    /// </summary>
    public void ShowToast(GameObject obj)
    {
        // The coroutine runs on this object, so disabling or destroying it stops the toast timer.
        StartCoroutine(CountManager._instance.ShowCodeToast(obj));
    }
    #endregion
}
