/*
 * Runs the main page of a Windows Unity tool that loads images and PDFs into a thumbnail list and
 * sends each page to OCR one at a time. Init wires the update, help and feedback panels, and
 * OnClickFileIconButton uses the native open-file dialog to queue file URLs in selectFilePath.
 * LateUpdate works in two phases that share the loadNext and CanIdentifyNext flags. First it
 * drains selectFilePath one file at a time through LoadManager into LoadImageOK or PDFToImage,
 * which create list items, save a PNG per page and queue item names in ToIdentifyItem. Once no
 * paths remain, it dispatches those names to OCR and moves the progress slider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Text.RegularExpressions;
using LitJson;
using Paroxe.PdfRenderer;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;

public class FirstPageManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake so the other managers can reach this component; if several instances exist, the
    /// last one to wake wins.
    /// </summary>
    public static FirstPageManager _instance;

    /// <summary>
    /// Dialog settings passed to GetOpenFileName, which writes the selection into them; OpenOfnInit
    /// rebuilds the struct after every use.
    /// </summary>
    private OpenFileName Openofn;

    /// <summary>
    /// The help or feedback panel shown last, hidden when the other one opens so only one is
    /// visible at a time.
    /// </summary>
    private GameObject lastPage;

    public Queue<string> selectFilePath = new Queue<string>();
    /// <summary>
    /// Names of list items ("Item_N") that wait for OCR, filled by LoadImageOK and PDFToImage and
    /// drained by LateUpdate.
    /// </summary>
    public Queue<string> ToIdentifyItem = new Queue<string>();

    /// <summary>
    /// Item names already sent to OCR in the current batch, cleared when a batch starts or ends.
    /// </summary>
    public List<string> hasIdentifyItem = new List<string>();

    private GameObject UIRoot;
    private GameObject MainPage;
    private GameObject updatePanel;
    private Text versionText;
    private Text updateContent;
    private Button update_CloseBtn;
    private Button update_updateBtn;

    private GameObject helpPage;
    private Button helpCloseBtn;

    private GameObject feedBackPage;
    private Button feedbackCloseBtn;

    private InputField feedBackInput;
    private InputField feedBackInputEmail;

    private Text feedBackStrCount;
    private Button feedbackSubmitBtn;

    public GameObject successToast;

    /// <summary>
    /// Stays empty until GetVersion finds a newer version; while empty, the update button does
    /// nothing.
    /// </summary>
    private string updateURL = string.Empty;

    private RectTransform content;
    /// <summary>
    /// Running suffix for item names, saved PNG names and click ids; nothing in this class resets
    /// it, so names stay unique for the session.
    /// </summary>
    private int count = 0;
    public GameObject imageItemPrefab;

    /// <summary>
    /// Height of one grid cell, read in Init; the content area grows by this amount for each new
    /// item.
    /// </summary>
    public float imageItemHeight = 0;

    /// <summary>
    /// True while no file load is in progress; LateUpdate clears it to start a load and the load
    /// callbacks set it back.
    /// </summary>
    public bool loadNext = true;

    private WWW www;
    /// <summary>
    /// Makes the first item dispatched in a batch also get clicked, so it is shown as well as
    /// recognized.
    /// </summary>
    public bool first = true;

    public bool NotClickToOCR = false;

    /// <summary>
    /// The slider fraction is hasIdentifyCount / toIdentifyCount; the load callbacks raise
    /// toIdentifyCount and the OCR phase raises hasIdentifyCount.
    /// </summary>
    public int toIdentifyCount = 0;
    public int hasIdentifyCount = 0;

    /// <summary>
    /// Time in seconds since the last OCR dispatch, used to space dispatches at least one second
    /// apart.
    /// </summary>
    private float timer = 0;

    /// <summary>
    /// Cleared when an item is dispatched to OCR; in this class it is set back only when the item's
    /// result JSON already exists.
    /// </summary>
    public bool CanIdentifyNext = true;

    /// <summary>
    /// Set by a fresh selection so the first item created afterwards is toggled on and recorded as
    /// the selected image.
    /// </summary>
    public bool GetFile = false;

    /// <summary>
    /// The loaded texture after any downscaling, kept between the saving and thumbnail steps of
    /// LoadImageOK.
    /// </summary>
    private Texture2D tex;

    /// <summary>
    /// Unity runs Awake before Start, so _instance and the UI references are ready before other
    /// scripts start.
    /// </summary>
    private void Awake() {
        _instance = this;
        Init();
    }

    private void Start() {
        // CreateDirectory does not fail when the folder already exists; the log file is deleted so
        // each run starts with a new log.
        Directory.CreateDirectory("C://AIScanner");
        FileInfo file = new FileInfo("C://AIScanner/Log.txt");
        if (file.Exists) {
            file.Delete();
        }
        OpenOfnInit();
        ButtonManager.Instance().SetInteractableOnDeleteAll();
    }

    private void OpenOfnInit() {

        Openofn = new OpenFileName();
        // The Win32 dialog requires structSize to equal the struct's marshalled size.
        Openofn.structSize = Marshal.SizeOf(Openofn);
        Openofn.dlgOwner = DllScript.GetForegroundWindow();
        // The filter holds a description and a pattern list, each ending in a null character, as
        // the dialog's filter format requires.
        Openofn.filter = "图片文件或PDF文件(*.jpg;*.png;*.jpeg;*.pdf)\0*.jpg;*.png;*.jpeg;*.pdf\0";
        // A 1024-character buffer receives the selection; with several files it holds the folder
        // followed by each name, all separated by null characters, so its size limits how many
        // names fit.
        Openofn.file = new string(new char[1024]);
        Openofn.maxFile = Openofn.file.Length;
        Openofn.fileTitle = new string(new char[64]);
        Openofn.maxFileTitle = Openofn.fileTitle.Length;
        Openofn.initialDir = "C:\\";
        Openofn.title = "选择图片或PDF文件";
        Openofn.defExt = "PDF";
        Openofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
    }

    private void Init() {
        // Lookups use fixed hierarchy paths under the object tagged "UI"; any missing object makes
        // the next member access throw.
        UIRoot = GameObject.FindGameObjectWithTag("UI");
        MainPage = UIRoot.transform.Find("Panel/MainPage").gameObject;
        MainPage.SetActive(true);

        updatePanel = UIRoot.transform.Find("Panel/updatePanel").gameObject;
        updatePanel.SetActive(false);
        versionText = updatePanel.transform.Find("update/versionText").GetComponent<Text>();
        updateContent = updatePanel.transform.Find("update/updateContent").GetComponent<Text>();
        update_CloseBtn = updatePanel.transform.Find("update/close").GetComponent<Button>();
        update_updateBtn = updatePanel.transform.Find("update/update").GetComponent<Button>();

        update_CloseBtn.onClick.AddListener(delegate () {
            updatePanel.SetActive(false);
        });
        update_updateBtn.onClick.AddListener(delegate () {
            if (updateURL != string.Empty) {
                updatePanel.SetActive(false);
                StartCoroutine(UpdateManager._instance.UpdateVersion(updateURL));
            }
        });

        helpPage = UIRoot.transform.Find("Panel/helpPanel").gameObject;
        helpPage.SetActive(false);
        helpCloseBtn = helpPage.transform.Find("help/close").GetComponent<Button>();
        helpCloseBtn.onClick.AddListener(delegate () {
            helpPage.SetActive(false);
        });

        feedBackPage = UIRoot.transform.Find("Panel/feedbackPanel").gameObject;
        feedBackPage.SetActive(false);
        feedbackCloseBtn = feedBackPage.transform.Find("bg/close").GetComponent<Button>();
        feedbackCloseBtn.onClick.AddListener(delegate () {
            feedBackPage.SetActive(false);
        });

        feedBackInput = feedBackPage.transform.Find("bg/InputAdvice").GetComponent<InputField>();
        // The listener reads feedBackStrCount only when text changes, so assigning that field a
        // few lines below is early enough. The counter only displays the length against 200.
        feedBackInput.onValueChanged.AddListener(delegate (string a) {
            feedBackStrCount.text = feedBackInput.text.Length + "/200";
        });
        feedBackInputEmail = feedBackPage.transform.Find("bg/EmailAddress").GetComponent<InputField>();
        feedBackStrCount = feedBackInput.transform.Find("count").GetComponent<Text>();

        feedbackSubmitBtn = feedBackPage.transform.Find("bg/Submit").GetComponent<Button>();
        feedbackSubmitBtn.onClick.AddListener(delegate () {
            if(feedBackInput.text != string.Empty) {
                string reg = @"^[A-Za-z\d]+([-_.][A-Za-z\d]+)*@([A-Za-z\d]+[-.])+[A-Za-z\d]{2,4}$";
                if(feedBackInputEmail.text != string.Empty && Regex.IsMatch(feedBackInputEmail.text, reg)) {
                    // The email is appended to the message on a new line, and LoadManager.FeedBack
                    // is given the panel and both fields.
                    StartCoroutine(LoadManager._instance.FeedBack(feedBackPage, feedBackInput, feedBackInputEmail, feedBackInput.text + "\n来自"+ feedBackInputEmail.text));
                }
                else {
                    successToast.transform.Find("Text").GetComponent<Text>().text = "请检查邮箱格式是否正确！";
                    StartCoroutine(ShowCodeToast(successToast));
                }
            }
            else {
                successToast.transform.Find("Text").GetComponent<Text>().text = "请输入反馈内容！";
                StartCoroutine(ShowCodeToast(successToast));
            }
        });

        // Assigned after the submit listener is registered; this still works because the listener
        // reads the field only when clicked.
        successToast = UIRoot.transform.Find("Panel/SuccessToast").gameObject;
        successToast.SetActive(false);

        content = MainPage.transform.Find("Middle/LeftPanel/Scroll View/Viewport/Content").GetComponent<RectTransform>();

        // The list starts with zero height, and each item later adds imageItemHeight.
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);

        imageItemHeight = content.GetComponent<GridLayoutGroup>().cellSize.y;
    }

    public void OnUpdateBtnClickDown() {
        StartCoroutine(GetVersion());
    }

    /// <summary>
    /// If UpdateManager has already flagged the app as updated, no request is made. Otherwise the
    /// latest version is fetched and compared with the stored oldVersion, which falls back to
    /// CommonData.Version. A request error or a nonzero code shows nothing.
    /// </summary>
    private IEnumerator GetVersion() {
        if (UpdateManager._instance.isUpdate) {
            successToast.transform.Find("Text").GetComponent<Text>().text = "已是最新版本！";
            StartCoroutine(ShowCodeToast(successToast));
        }
        else {
            WWW www = new WWW(CommonData.URL + "v1/app/appcenter/version/latest?app_key=" + CommonData.app_key.Replace("44", "4"));
            yield return www;
            if (www.isDone && www.error == null) {
                Debug.Log(www.text);
                JsonData jsonData = JsonMapper.ToObject(www.text);
                if ((int)jsonData["code"] == 0) {
                    UpdateManager.oldversion = PlayerPrefs.GetString("oldVersion", CommonData.Version);
                    UpdateManager.nowVersion = jsonData["data"]["Version"].ToString();
                    
                    if (UpdateManager.oldversion == UpdateManager.nowVersion) {
                        successToast.transform.Find("Text").GetComponent<Text>().text = "已是最新版本！";
                        StartCoroutine(ShowCodeToast(successToast));
                    }
                    else if (new Version(UpdateManager.oldversion) < new Version(UpdateManager.nowVersion)) {
                        // A mandatory update hides the close button so the panel cannot be
                        // dismissed, and clears MUSTUPDATE so the next check offers an optional
                        // update.
                        if (CommonData.MUSTUPDATE) {
                            Debug.Log("强制更新");
                            CommonData.MUSTUPDATE = false;
                            string updateContentStr = jsonData["data"]["UpdateContent"].ToString();
                            versionText.text = "当前版本不支持识别功能 , 请立即更新";
                            updateContent.text = "版本" + UpdateManager.nowVersion + "\n" + updateContentStr;
                            updateURL = jsonData["data"]["Url32"].ToString();
                            update_CloseBtn.gameObject.SetActive(false);
                            updatePanel.SetActive(true);
                        } else {
                            Debug.Log("不用强制更新");
                            string updateContentStr = jsonData["data"]["UpdateContent"].ToString();
                            versionText.text = "检测到最新版本 , 点击立即更新";
                            updateContent.text = "版本" + UpdateManager.nowVersion + "\n" + updateContentStr;
                            updateURL = jsonData["data"]["Url32"].ToString();
                            update_CloseBtn.gameObject.SetActive(true);
                            updatePanel.SetActive(true);
                        }
                    }
                    else {
                        successToast.transform.Find("Text").GetComponent<Text>().text = "已是最新版本！";
                        StartCoroutine(ShowCodeToast(successToast));
                    }

                }
            }
        }
    }

    /// <summary>
    /// If the toast is already visible, nothing happens, so rapid repeated calls do not stack;
    /// otherwise it shows for one second.
    /// </summary>
    public IEnumerator ShowCodeToast( GameObject obj) {
        if (!obj.activeInHierarchy) {
            obj.SetActive(true);
            yield return new WaitForSeconds(1);
            obj.SetActive(false);
        }
        StopCoroutine(ShowCodeToast(obj));
    }

    public void OnClickFileIconButton() {
        LoadManager._instance.AddBuryingPoint("OpenFile");
        try {
            if (DllScript.GetOpenFileName(Openofn)) {
                // A single pick gives one entry, the full path. A multiple pick gives the folder
                // first and then each file name.
                string[] ss = Openofn.file.Split(new char[] { '\0' }, System.StringSplitOptions.RemoveEmptyEntries);
                // The last four characters identify a single file: "C:\pics\a.png" gives ".png",
                // and ".jpeg" gives "jpeg". A folder name from a multiple pick normally matches
                // none of these and takes the else branch.
                string typestr = ss[0].Substring(ss[0].Length - 4);
                typestr = typestr.ToLower();
                if (typestr == ".jpg" || typestr == "jpeg" || typestr == ".png" || typestr == ".pdf") {
                    CommonData.WriteIntoTxt(ss[0]);
                    selectFilePath.Enqueue("file:///" + ss[0]);
                    CountManager._instance.AddHistoryList(ss[0]);
                } else {
                    Debug.Log(ss.Length);
                    // The first entry is the folder, so more than 61 entries means more than 60
                    // files; the whole selection is then rejected.
                    if (ss.Length > 61) {
                        successToast.transform.Find("Text").GetComponent<Text>().text = "每次添加图片请小于60张！";
                        StartCoroutine(ShowCodeToast(successToast));
                        OpenOfnInit();
                        return;
                    }
                    int pdfNum = 0;
                    for (int i = 0; i < ss.Length; i++) {
                        if (ss[i].ToLower().Contains(".pdf")) {
                            pdfNum++;
                        }
                        // A second PDF anywhere in the selection rejects the entire selection
                        // before anything is queued.
                        if (pdfNum > 1) {
                            successToast.transform.Find("Text").GetComponent<Text>().text = "只能导入1个pdf文件";
                            StartCoroutine(ShowCodeToast(successToast));
                            OpenOfnInit();
                            return;
                        }
                    }
                    for (int j = 1; j < ss.Length; j++) {
                        // Each name is joined to the folder with a backslash to form a full path.
                        selectFilePath.Enqueue("file:///" + ss[0] + "\\" + ss[j]);
                        CountManager._instance.AddHistoryList(ss[0] + "\\" + ss[j]);
                    }
                }
                // A new selection clears any pause and locks the buttons until the OCR batch ends.
                SecondPageManager._instance.stopRecognizeFile = false;
                SecondPageManager._instance.stopOrContinueRecognizeText.text = "暂停";
                ButtonManager.Instance().SetinteractableInOCRProgress(false);
                NotClickToOCR = true;
                // If the slider is already visible, a batch is running and the new files join it
                // with its counters. Otherwise the counters reset and GetFile marks the first new
                // item for selection.
                if (SecondPageManager._instance.slider.activeInHierarchy) {
                    
                } else {
                    first = true;
                    GetFile = true;
                    hasIdentifyCount = 0;
                    toIdentifyCount = 0;
                    SecondPageManager._instance.sliderValue.value = 0;
                    hasIdentifyItem.Clear();
                }
                // The dialog wrote into the struct's buffers, so it is rebuilt for the next open.
                OpenOfnInit();
            } else {
                Debug.Log("取消选择");
                OpenOfnInit();
            }
        }
        catch (Exception e) {
            // Any failure during selection, such as a short name in Substring, is written to the
            // log file instead of being raised.
            CommonData.WriteIntoTxt(e.ToString());
        }

    }

    public void HelpBtnDown() {
        LoadManager._instance.AddBuryingPoint("Help");
        if (lastPage != null) {
            lastPage.SetActive(false);
        }
        lastPage = helpPage;
        lastPage.SetActive(true);
    }

    public void FeedbackBtnDown() {
        if (lastPage != null) {
            lastPage.SetActive(false);
        }
        lastPage = feedBackPage;
        lastPage.SetActive(true);
    }
    
    /// <summary>
    /// Loading comes first: while paths remain, OCR dispatch waits, and loadNext allows only one
    /// load at a time.
    /// </summary>
    private void LateUpdate() {
        if (loadNext && selectFilePath.Count > 0) {
            loadNext = false;
            // The first load of a batch shows the slider at zero and locks the buttons.
            if (!SecondPageManager._instance.slider.activeInHierarchy) {
                NotClickToOCR = true;
                Debug.Log("进度条出现=====");
                ButtonManager.Instance().SetinteractableInOCRProgress(false);

                SecondPageManager._instance.sliderValue.value = 0;
                SecondPageManager._instance.slider.SetActive(true);
            }
            string path = selectFilePath.Dequeue();
            string type = path.Substring(path.LastIndexOf(".")).ToLower();
            if (type == ".jpg" || type == ".jpeg" || type == ".png") {
                StartCoroutine(LoadManager._instance.LoadFile(www, path, LoadImageOK));
            }
            else if (type == ".pdf") {
                StartCoroutine(LoadManager._instance.LoadFile(www, path, LoadPDFOK));
            }
        }
        else {
            // OCR dispatch begins only after every queued path has been loaded.
            if (ToIdentifyItem.Count > 0 && selectFilePath.Count <= 0) {
                timer += Time.deltaTime;
                // The timer keeps counting while OCR is paused, so dispatch resumes at once when
                // the pause ends.
                if (timer > 1f && CanIdentifyNext) {
                    if (!SecondPageManager._instance.stopRecognizeFile) {
                        timer = 0;
                        CanIdentifyNext = false;
                        string s = ToIdentifyItem.Dequeue();
                        // "Item_12".Substring(5) gives "12", which locates the item's cached
                        // result at Item12/Item12.json in persistentDataPath.
                        int index = int.Parse(s.Substring(5));
                        FileInfo file = new FileInfo(Application.persistentDataPath + "/Item" + index + "/Item" + index + ".json");
                        // An item with an existing result is skipped without counting toward
                        // progress. If it was the last one, the batch ends here: counters reset,
                        // buttons unlock and the slider hides.
                        if (file.Exists) {
                            CanIdentifyNext = true;
                            Debug.LogError("***");
                            if (ToIdentifyItem.Count <= 0) {
                                Debug.Log("进度条关闭=====");
                                hasIdentifyCount = 0;
                                hasIdentifyItem.Clear();
                                toIdentifyCount = 0;
                                NotClickToOCR = false;
                                ButtonManager.Instance().SetInteractableAfterOCR();
                                SecondPageManager._instance.slider.SetActive(false);
                            }
                            return;
                        }
                        hasIdentifyItem.Add(s);
                        hasIdentifyCount++;
                        // For example, the third item of eight gives 0.375 and "3/8".
                        float f = (float)hasIdentifyCount / toIdentifyCount;
                        SecondPageManager._instance.sliderValue.value = f;
                        SecondPageManager._instance.sliderValuePage.text = hasIdentifyCount + "/" + toIdentifyCount;
                        Transform goItem = content.transform.Find(s).Find("Toggle");
                        // The first item dispatched in a batch is also clicked so that it is
                        // displayed.
                        if (first) {
                            goItem.GetComponent<ClickImageDown>().OnClickImageDown(true);
                            first = false;
                        }
                        goItem.GetComponent<ClickImageDown>().ToOCR();
                        // A one-item batch shows a random fraction between 0.3 and 0.75 and "1/1"
                        // instead of jumping straight to full.
                        if (toIdentifyCount == 1) {
                            SecondPageManager._instance.sliderValue.value = UnityEngine.Random.Range(0.3f, 0.75f);
                            SecondPageManager._instance.sliderValuePage.text = "1/1";
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Load callback for jpg, jpeg and png files: it adds a list item, saves a size-limited PNG,
    /// builds an 80×113 thumbnail and queues the item for OCR. It sets loadNext back to true so the
    /// next path can load.
    /// </summary>
    private void LoadImageOK(byte[] strMsg, Texture2D texture, string filename) {
        Debug.Log(filename);
        // If the slider has been hidden since the load began, the image is dropped and the next
        // path may load.
        if (!SecondPageManager._instance.slider.activeInHierarchy) {
            loadNext = true;
            return;
        }
        toIdentifyCount++;
        SecondPageManager._instance.sliderValuePage.text = hasIdentifyCount + "/" + toIdentifyCount;

        float height = content.rect.y;
        // Grows the content area by one cell, taking the current height from the magnitude of
        // rect.y.
        content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, Mathf.Abs(height) + imageItemHeight);

        GameObject go = Instantiate(imageItemPrefab, content);
        LeftImageItem leftImageItem = go.GetComponent<LeftImageItem>();
        // The name takes the current count before it is incremented, so count - 1 below is this
        // item's index. For example, count 4 gives "Item_4", "Item4.png" and id 4.
        go.name = "Item_" + count++;
        leftImageItem.toggle.group = content.GetComponent<ToggleGroup>();

        Texture2D targetTex;
        // The shorter side is limited to 980 when it exceeds 1000, keeping the aspect ratio. For
        // example, 2000×3000 becomes 980×1470 and 4000×1200 becomes 3266×980; a square image takes
        // the first branch.
        if (texture.height >= texture.width) {
            if(texture.width > 1000) {
                float ratio = (float)texture.width / 980;
                tex = ImageManager._instance.ScaleTexture(texture, 980, (int)(texture.height / ratio));
            }
            else {
                tex = texture;
            }
        }
        else if (texture.height < texture.width) {
            if (texture.height > 1000) {
                float ratio = (float)texture.height / 980;
                tex = ImageManager._instance.ScaleTexture(texture, (int)(texture.width / ratio), 980);
            }
            else {
                tex = texture;
            }
        }

        // The full image is saved as ItemN.png in persistentDataPath, with the same index as the
        // item name.
        FileStream file = File.Create(Application.persistentDataPath + "/Item" + (count - 1) + ".png");
        BinaryWriter writer = new BinaryWriter(file);
        writer.Write(tex.EncodeToPNG());
        file.Close();

        // The thumbnail fits an 80×113 box. For example, 980×1470 has ratio 1.5, giving 75.3×113,
        // and 3266×980 has ratio 0.3, giving 80×24. Images already within the box are used
        // unscaled.
        if(tex.height > 113 || tex.width > 80) {
            float ratio = (float)tex.height / tex.width;
            if (ratio > 1) {
                leftImageItem.trans.sizeDelta = new Vector2(Mathf.Clamp(113f / ratio, 0, 80), 113f);
            }
            else {
                leftImageItem.trans.sizeDelta = new Vector2(80f, 80 * ratio);
            }
            targetTex = ImageManager._instance.ScaleTexture(tex, (int)leftImageItem.trans.sizeDelta.x, (int)leftImageItem.trans.sizeDelta.y);
        }
        else {
            leftImageItem.trans.sizeDelta = new Vector2(tex.width, tex.height);
            targetTex = tex;
        }
        Sprite sprite = Sprite.Create(targetTex, new Rect(0, 0, targetTex.width, targetTex.height), Vector2.zero);
        leftImageItem.image.sprite = sprite;
        // For web names, "%2F" is turned into "/" and only the last segment is kept, so
        // "…%2Fphoto.png" becomes "photo.png".
        if(filename.Substring(0, 4) == "http") {
            filename = filename.Replace("%2F", "/");
            filename = filename.Substring(filename.LastIndexOf("/") + 1);
        }
        leftImageItem.clickImageDown.path = filename;
        leftImageItem.clickImageDown.id = count - 1;

        // Names longer than nine characters are shortened to the first six characters, "..", and
        // the last four, so "holiday_photo.png" shows as "holida...png".
        if (filename.Length > 9) {
            leftImageItem.label.text = filename.Substring(0, 6) + ".." + filename.Substring(filename.Length - 4);
        }
        else {
            leftImageItem.label.text = filename;
        }

        ToIdentifyItem.Enqueue(go.name);

        // Only the first item after a fresh selection is toggled on and recorded as the selected
        // image.
        if (GetFile) {
            GetFile = false;
            Debug.Log("GetFile");
            leftImageItem.toggle.isOn = true;
            ImageManager._instance.selectImageItemIndex = go.transform.name;
            ImageManager._instance.selectImagePath = filename;
        }

        // The header shows the selected image's name and the total number of list items.
        SecondPageManager._instance.selectFileName.text = ImageManager._instance.selectImagePath + "     一共 " + content.childCount + " 页";
        www = null;

        loadNext = true;
        // Releases textures that are no longer referenced, such as the unscaled originals.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Page count of the PDF being converted, compared against pdfIndex in PDFToImage.
    /// </summary>
    public float pdfPage = 0;
    public int pdfIndex = 0;

    public PDFDocument document;
    private PDFRenderer pdfRenderer = new PDFRenderer();
    /// <summary>
    /// Render size for every page, chosen from the first page's shape in LoadPDFOK.
    /// </summary>
    private int pdfWidth = 800;
    private int pdfHeight = 1131;

    private string PDFFileName;

    /// <summary>
    /// Load callback for PDFs: it opens the document with an empty password and sizes the render
    /// from page 0. A landscape 842×595 page, ratio 1.415, gives 1131×799; a portrait 595×842 page
    /// gives 799×1131; a square page gives 1000×1000. loadNext stays false until PDFToImage
    /// finishes.
    /// </summary>
    public void LoadPDFOK(byte[] bytes, Texture2D texture, string filename) {
        PDFFileName = filename;

        Debug.Log(filename);

        document = new PDFDocument(bytes, string.Empty);
        pdfPage = document.GetPageCount();

        Vector2 size = document.GetPageSize(0);
        float ratio = size.x / size.y;
        if(ratio > 1) {
            pdfWidth = 1131;
            pdfHeight = (int)(pdfWidth / ratio);
        }
        else if (ratio == 1) {
            pdfWidth = 1000;
            pdfHeight = 1000;
        }
        else {
            pdfHeight = 1131;
            pdfWidth = (int)(pdfHeight * ratio);
        }

        SecondPageManager._instance.stopRecognizeFile = false;
        pdfIndex = 0;
        StartCoroutine(PDFToImage());
        www = null;
    }

    /// <summary>
    /// Converts one page per frame so the UI keeps updating. Each page gets a list item, a
    /// full-size ItemN.png and a fixed 80×60 or 80×113 thumbnail, all at the first page's render
    /// size.
    /// </summary>
    public IEnumerator PDFToImage() {
        
        if (document != null) {
            while (pdfIndex < pdfPage) {
                toIdentifyCount++;
                SecondPageManager._instance.sliderValuePage.text = hasIdentifyCount + "/" + toIdentifyCount;
                PDFPage page = document.GetPage(pdfIndex);
                Texture2D pdfTexture = pdfRenderer.RenderPageToTexture(page, pdfWidth, pdfHeight);

                float height = content.rect.y;
                content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, Mathf.Abs(height) + imageItemHeight);

                GameObject go = Instantiate(imageItemPrefab, content);
                LeftImageItem leftImageItem = go.GetComponent<LeftImageItem>();
                go.name = "Item_" + count++;
                leftImageItem.toggle.group = content.GetComponent<ToggleGroup>();

                FileStream file = File.Create(Application.persistentDataPath + "/Item" + (count - 1) + ".png");
                BinaryWriter writer = new BinaryWriter(file);
                writer.Write(pdfTexture.EncodeToPNG());
                file.Close();

                Texture2D targetTex;
                if (pdfWidth > pdfHeight) {
                    targetTex = ImageManager._instance.ScaleTexture(pdfTexture, 80, 60);
                    leftImageItem.trans.sizeDelta = new Vector2(80f, 60f);
                }
                else {
                    targetTex = ImageManager._instance.ScaleTexture(pdfTexture, 80, 113);
                    leftImageItem.trans.sizeDelta = new Vector2(80f, 113f);
                }
                
                Sprite sprite = Sprite.Create(targetTex, new Rect(0, 0, targetTex.width, targetTex.height), Vector2.zero);
                leftImageItem.image.sprite = sprite;

                // Each page is addressed as the PDF name plus "_" and the page index, so page 2 of
                // "a.pdf" becomes "a.pdf_2".
                leftImageItem.clickImageDown.path = PDFFileName + "_" + pdfIndex;
                leftImageItem.clickImageDown.id = count - 1;

                if (PDFFileName.Length > 9) {
                    // Long names are shortened to their first four characters followed by
                    // "...pdf_" and the page index.
                    leftImageItem.label.text = PDFFileName.Substring(0, 4) + "...pdf_" + pdfIndex;
                }
                else {
                    leftImageItem.label.text = PDFFileName + "_" + pdfIndex;
                }

                if (GetFile) {
                    GetFile = false;
                    leftImageItem.toggle.isOn = true;
                    ImageManager._instance.selectImageItemIndex = go.transform.name;
                    ImageManager._instance.selectImagePath = PDFFileName + "_" + pdfIndex;
                }

                // While OCR is paused, pages still get list items but are not queued for
                // recognition.
                if (!SecondPageManager._instance.stopRecognizeFile) {
                    ToIdentifyItem.Enqueue(go.name);
                }

                SecondPageManager._instance.selectFileName.text = ImageManager._instance.selectImagePath + "     一共 " + content.childCount + " 页";
                pdfIndex++;
                
                yield return null;
            }
            // After the last page, the document is released and the index reset, and loadNext lets
            // the next queued path load.
            if(document != null && pdfIndex >= document.GetPageCount()) {
                document = null;
                pdfIndex = 0;
            }
            loadNext = true;
        }
    }
}
