/*
 * Builds a formula editor and an OCR result view inside a capture panel found by tag, fills a
 * symbol palette from a JSON file, and sends a captured image reference to one of two recognition
 * services, showing the returned LaTeX. Awake stores the static instance and runs Init, which
 * finds the UI children and attaches listeners; GetCharacter then fills the palette pools that
 * Init located. OCRIdentify and MathPix each start a coroutine that first fetches a server
 * timestamp, falling back to LoadManager.Timer, and then posts form data with an X-Token header.
 * While a request runs, it is cancelled when InterceptKeys.GetQuickKeyDown becomes false and times
 * out after 31 seconds. Both coroutines share time_stamp and the public upload_time, and they
 * clear that static flag when they finish.
 */
using LitJson;
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class FormulaRecognize : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several instances exist, the one whose Awake ran last is the one held
    /// here.
    /// </summary>
    public static FormulaRecognize _instance;
    public GameObject capturePanel;
    //公式编辑器
    public GameObject FormulaPanel;
    /// <summary>
    /// Command inserts palette symbols into this editable formula, and its onChange listener
    /// mirrors the text into latexText.
    /// </summary>
    public TEXInput_TAL formulaText;
    public Text latexText;
    private Button closePanelBtn;
    private Button CopyBtn;

    //公式识别结果界面
    public GameObject FormulaResult;
    public Button quicklyBtn;
    public Button accurateBtn;
    public TEXInput_TAL result_formulaText;
    public Text latex1Text;
    public Text latex2Text;
    private Button closeResultBtn;
    private Button copy1Btn;
    private Button copy2Btn;

    public GameObject progressPanel;
    public GameObject mathProgressImage;
    private Text wrongText;
    private Text leftCountText;
    private Button CloseWrongPanelBtn;

    private string base64 = string.Empty;

    /// <summary>
    /// BUTTON and POOL are parallel: BUTTON[i] selects category i and POOL[i] holds its symbols.
    /// GetCharacter indexes both by JSON key position, so HM.json must have at most five top-level
    /// keys.
    /// </summary>
    private Button[] BUTTON = new Button[5];
    private Transform[] POOL = new Transform[5];
    /// <summary>
    /// The folder holding HM.json, taken from the process working directory when the component is
    /// created.
    /// </summary>
    private string path = Environment.CurrentDirectory + "\\HM";
    /// <summary>
    /// Maps each category button to its pool object. GetCharacter fills it and ChangeSort reads it.
    /// </summary>
    Dictionary<GameObject, GameObject> sort_btn_list = new Dictionary<GameObject, GameObject>();
    SpriteState spriteState = new SpriteState();
    /// <summary>
    /// Overwritten by each recognition request before being sent, so both coroutines use whichever
    /// value was written last.
    /// </summary>
    private string time_stamp = string.Empty;

    /// <summary>
    /// Public and sent unchanged as the upload_time field in both recognition requests.
    /// </summary>
    public string upload_time = string.Empty;
    /// <summary>
    /// Init must run before GetCharacter, because GetCharacter parents symbols under POOL and reads
    /// BUTTON, which Init fills.
    /// </summary>
    void Awake()
    {
        _instance = this;
        Init();
        GetCharacter();
    }

    private void Init()
    {
        // Requires an active object tagged "UI" with a Panel/CapturePanel child; otherwise this
        // line throws.
        capturePanel = GameObject.FindGameObjectWithTag("UI").transform.Find("Panel/CapturePanel").gameObject;

        FormulaPanel = capturePanel.transform.Find("FormulaPanel").gameObject;
        FormulaPanel.SetActive(false);
        formulaText = FormulaPanel.transform.Find("bg/formula/TEXDraw").GetComponent<TEXInput_TAL>();
        // The lambda reads latexText only when it fires, so assigning latexText a few lines later
        // is early enough. Text x^2 shows as $x^2$.
        formulaText.onChange.AddListener((a) =>
        {
            latexText.text = "$" + formulaText.text + "$";
        });
        latexText = FormulaPanel.transform.Find("bg/latex/InputField").GetComponent<Text>();
        closePanelBtn = FormulaPanel.transform.Find("bg/close").GetComponent<Button>();
        closePanelBtn.onClick.AddListener(() =>
        {
            capturePanel.SetActive(false);
            FormulaPanel.SetActive(false);
        });
        CopyBtn = FormulaPanel.transform.Find("bg/copy").GetComponent<Button>();
        CopyBtn.onClick.AddListener(() =>
        {
            // TextEditor puts the LaTeX on the system clipboard: SelectAll marks the whole text,
            // then Copy copies it.
            TextEditor txt = new TextEditor();
            txt.text = latexText.text;
            txt.SelectAll();
            txt.Copy();
            capturePanel.SetActive(false);
            FormulaPanel.SetActive(false);
        });

        FormulaResult = capturePanel.transform.Find("FormulaResult").gameObject;
        FormulaResult.SetActive(false);
        quicklyBtn = FormulaResult.transform.Find("bg/quicklyBtn").GetComponent<Button>();
        quicklyBtn.onClick.AddListener(() =>
        {
            // Stores 0 for quick mode (1 for accurate). The flag is set to true before ToFormula
            // so the recognition coroutine's polling loop does not stop on its first frame.
            PlayerPrefs.SetInt("switch_formula", 0);
            // Disabling the chosen mode's button and enabling the other keeps exactly one mode
            // button clickable.
            quicklyBtn.interactable = false;
            accurateBtn.interactable = true;
            InterceptKeys.GetQuickKeyDown = true;
            LoadManager._instance.ToFormula(Application.persistentDataPath + "\\截图.png");
        });
        accurateBtn = FormulaResult.transform.Find("bg/accurateBtn").GetComponent<Button>();
        accurateBtn.onClick.AddListener(() =>
        {
            PlayerPrefs.SetInt("switch_formula", 1);
            accurateBtn.interactable = false;
            quicklyBtn.interactable = true;
            InterceptKeys.GetQuickKeyDown = true;
            LoadManager._instance.ToFormula(Application.persistentDataPath + "\\截图.png");
        });
        result_formulaText = FormulaResult.transform.Find("bg/formula/TEXDraw").GetComponent<TEXInput_TAL>();
        latex1Text = FormulaResult.transform.Find("bg/Panel/latex1/Text").GetComponent<Text>();
        latex2Text = FormulaResult.transform.Find("bg/Panel/latex2/Text").GetComponent<Text>();
        closeResultBtn = FormulaResult.transform.Find("bg/close").GetComponent<Button>();
        closeResultBtn.onClick.AddListener(() =>
        {
            // Clearing the texts matters for accurate mode, which appends to them. Setting the
            // flag false makes a running request's polling loop exit on its next frame.
            result_formulaText.text = string.Empty;
            latex1Text.text = string.Empty;
            latex2Text.text = string.Empty;
            capturePanel.SetActive(false);
            FormulaResult.SetActive(false);
            InterceptKeys.GetQuickKeyDown = false;
        });
        copy1Btn = FormulaResult.transform.Find("bg/Panel/latex1/copy1").GetComponent<Button>();
        copy1Btn.onClick.AddListener(() =>
        {
            TextEditor txt = new TextEditor();
            txt.text = latex1Text.text;
            txt.SelectAll();
            txt.Copy();
        });
        copy2Btn = FormulaResult.transform.Find("bg/Panel/latex2/copy2").GetComponent<Button>();
        copy2Btn.onClick.AddListener(() =>
        {
            TextEditor txt = new TextEditor();
            txt.text = latex2Text.text;
            txt.SelectAll();
            txt.Copy();
        });
        // Hidden at start; both coroutines hide it again when a request ends or times out.
        progressPanel = FormulaResult.transform.Find("bg/ProgressPanel").gameObject;
        progressPanel.SetActive(false);
        mathProgressImage = progressPanel.transform.Find("drawLoad").gameObject;
        mathProgressImage.SetActive(false);
        wrongText = FormulaResult.transform.Find("bg/wrongText").GetComponent<Text>();
        wrongText.gameObject.SetActive(false);
        leftCountText = FormulaResult.transform.Find("bg/leftCountText").GetComponent<Text>();

        // Each category button passes its own object to ChangeSort. The pools below are listed in
        // the same order, so the indices pair up.
        BUTTON[0] = FormulaPanel.transform.Find("bg/character/btnBG/xila").GetComponent<Button>();
        BUTTON[0].onClick.AddListener(() =>
        {
            ChangeSort(BUTTON[0].gameObject);
        });
        BUTTON[1] = FormulaPanel.transform.Find("bg/character/btnBG/jihe").GetComponent<Button>();
        BUTTON[1].onClick.AddListener(() =>
        {
            ChangeSort(BUTTON[1].gameObject);
        });
        BUTTON[2] = FormulaPanel.transform.Find("bg/character/btnBG/eryuan").GetComponent<Button>();
        BUTTON[2].onClick.AddListener(() =>
        {
            ChangeSort(BUTTON[2].gameObject);
        });
        BUTTON[3] = FormulaPanel.transform.Find("bg/character/btnBG/guanxi").GetComponent<Button>();
        BUTTON[3].onClick.AddListener(() =>
        {
            ChangeSort(BUTTON[3].gameObject);
        });
        BUTTON[4] = FormulaPanel.transform.Find("bg/character/btnBG/fuhao").GetComponent<Button>();
        BUTTON[4].onClick.AddListener(() =>
        {
            ChangeSort(BUTTON[4].gameObject);
        });
        POOL[0] = FormulaPanel.transform.Find("bg/character/pools/xila");
        POOL[1] = FormulaPanel.transform.Find("bg/character/pools/jihe");
        POOL[2] = FormulaPanel.transform.Find("bg/character/pools/eryuan");
        POOL[3] = FormulaPanel.transform.Find("bg/character/pools/guanxi");
        POOL[4] = FormulaPanel.transform.Find("bg/character/pools/fuhao");
    }

    void Start()
    {
        // Runs after every Awake, so leftCountText is already found; LoadManager._instance must be
        // set by then.
        StartCoroutine(LoadManager._instance.GetMathpixCount(leftCountText));
    }
    private void GetCharacter()
    {
        // Expects a JSON object whose keys are categories and whose values are arrays of LaTeX
        // strings. A missing file throws in LoadJson.
        Dictionary<string, JsonValue> jsonDic = Json.Parse(LoadJson(path + "/HM.json")).AsObject();
        GameObject showSort = null;
        // Counts keys so the nth key is tied to BUTTON[n] and POOL[n].
        int index = 0;
        foreach (string sort in jsonDic.Keys)
        {
            List<JsonValue> jsonListTemp = jsonDic[sort].AsArray();

            for (int i = 0; i < jsonListTemp.Count; i++)
            {
                // Loads the "symbol" prefab from Resources once per symbol; passing false to
                // SetParent keeps the prefab's local layout inside the pool.
                GameObject box = Instantiate((GameObject)Resources.Load("symbol"));

                box.transform.SetParent(POOL[index], false);
                // Declared inside the loop, so each click handler captures its own symbol string.
                string name = jsonListTemp[i].AsString();
                box.name = name;
                box.GetComponent<Button>().onClick.AddListener(() =>
                {
                    Command(name);
                });
                TEXDraw txt = box.GetComponent<TEXDraw>();
                txt.text = name;
            }
            // Pairs the category's button with its pool for ChangeSort.
            sort_btn_list.Add(BUTTON[index].gameObject, POOL[index].gameObject);
            index++;
        }

        // showSort is never assigned before this check, so the first category is always shown at
        // start.
        if (showSort == null)
        {
            showSort = BUTTON[0].gameObject;
        }
        ChangeSort(showSort);
    }

    /// <summary>
    /// Every button gets its disabled sprite and every pool except the one mapped to show is
    /// hidden; then show alone gets its pressed sprite. If show is not a key in sort_btn_list, all
    /// pools end up hidden.
    /// </summary>
    private void ChangeSort(GameObject show)
    {
        foreach (GameObject key in sort_btn_list.Keys)
        {
            key.GetComponent<Image>().sprite = key.GetComponent<Button>().spriteState.disabledSprite;
            if (key == show)
            {
                sort_btn_list[key].SetActive(true);
            }
            else
                sort_btn_list[key].SetActive(false);
        }
        show.GetComponent<Image>().sprite = show.GetComponent<Button>().spriteState.pressedSprite;
    }
    string LoadJson(string sPath)
    {
        // Reads the whole file into memory at once.
        StreamReader sr = File.OpenText(sPath);
        String sFileContent = sr.ReadToEnd();
        sr.Close();
        sr.Dispose();
        return sFileContent;
    }

    #region 公式编辑器   
    /// <summary>
    /// Replaces the current selection with cmd, then moves the caret to just after the inserted
    /// text with nothing selected. Example: with selectionStart 3 and cmd "\alpha" (6 characters),
    /// the caret ends at 9.
    /// </summary>
    public void Command(string cmd)
    {
        formulaText.selectedText = cmd;

        formulaText.selectionStart += cmd.Length;
        formulaText.selectionLength = 0;
        formulaText.selectionReversed = false;
        // Copies the raw text without the $ wrapping the onChange listener adds.
        latexText.text = formulaText.text;
    }
    #endregion

    void Update()
    {
    }

    /// <summary>
    /// Runs on this component, so the request stops if the component's GameObject is disabled or
    /// destroyed.
    /// </summary>
    public void OCRIdentify(string url)
    {
        StartCoroutine(FormulaIdentify(url));
    }

    /// <summary>
    /// 公式OCR识别
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public IEnumerator FormulaIdentify(string url)
    {

        // An empty url skips the request and just closes the capture panel; the flag is still
        // cleared below.
        if (url != string.Empty)
        {
            // Both requests need a stored token; without one the capture panel closes.
            string token = PlayerPrefs.GetString("token", string.Empty);
            string version = PlayerPrefs.GetString("nowVersion", CommonData.Version);
            if (token != string.Empty)
            {
                //获取时间戳
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("X-Token", token);
                // WWW with null post data sends a GET; the token goes in the X-Token header.
                WWW getTimeWww = new WWW(CommonData.URL + "v1/app/appcenter/user/time/timestamp_ms", null, headers);
                yield return getTimeWww;
                // After yielding the WWW it has finished, so this check passes; the error check
                // decides between the server time and the local fallback.
                if (getTimeWww.isDone)
                {
                    if (getTimeWww.error == null)
                    {
                        JsonData jd = JsonMapper.ToObject(getTimeWww.text);
                        // A non-zero code falls back to the local timer, as a transport error
                        // does.
                        if ((int)jd["code"] == 0)
                        {
                            time_stamp = jd["data"].ToString();
                        }
                        else
                        {
                            time_stamp = LoadManager._instance.Timer();
                        }
                    }
                    else
                    {
                        time_stamp = LoadManager._instance.Timer();
                    }
                }

                // Form body built by string concatenation; url, version, time_stamp and
                // upload_time are inserted as they are.
                string requestdata = "version=" + version + "&app_key=YOUR_APP_KEY&img=" + url + "&img_type=URL&platform=PC&time_stamp=" + time_stamp + "&model_type=3&upload_time=" + upload_time;
                byte[] postBytes = Encoding.UTF8.GetBytes(requestdata);

                Dictionary<string, string> header = new Dictionary<string, string>();
                header.Add("X-Token", token);
                // Passing a body makes WWW send a POST.
                WWW www = new WWW(CommonData.OCRPrintURL, postBytes, header);
                float timing = 0;
                // Each frame checks whether the flag is still set. If it has been cleared, for
                // example by the close button, the coroutine exits without changing the UI and
                // skips the flag reset at the end.
                while (!www.isDone)
                {
                    if (!InterceptKeys.GetQuickKeyDown)
                    {
                        yield break;
                    }
                    // timing sums frame times, so the limit is about 31 seconds of real time; at
                    // 60 fps that is roughly 1,860 frames. On timeout the request is disposed and
                    // the error message shown.
                    timing += Time.deltaTime;
                    if (timing > 31)
                    {
                        timing = 0;
                        www.Dispose();
                        wrongText.gameObject.SetActive(true);
                        wrongText.text = "*普通识别出错，请点击切换精准识别或者重新截取!";
                        progressPanel.SetActive(false);
                        mathProgressImage.SetActive(false);
                        InterceptKeys.GetQuickKeyDown = false;
                        yield break;
                    }
                    yield return null;
                }
                // The loop has already seen isDone, so this yield only waits one more frame.
                yield return www;
                progressPanel.SetActive(false);
                mathProgressImage.SetActive(false);
                // Logs the raw response text before it is parsed.
                CommonData.WriteIntoTxt("公式识别结果：" + www.text);
                if (www.isDone)
                {
                    if (www.error == null)
                    {
                        JsonData jd = JsonMapper.ToObject(www.text);
                        if ((int)jd["code"] == 0)
                        {
                            JsonData textJD = jd["data"];
                            if (textJD == null)
                            {
                                Debug.LogError("公式识别返回结果为null");
                                wrongText.gameObject.SetActive(true);
                                wrongText.text = "*普通识别出错，请点击切换精准识别或者重新截取!";
                            }
                            else
                            {
                                JsonData contentList = textJD["content"];
                                // Only the first content entry is used. A missing or empty content
                                // list leaves the UI unchanged and shows no error.
                                if (contentList != null && contentList.Count >= 1)
                                {
                                    Debug.Log(contentList[0].ToString());
                                    // A result that is empty or only spaces counts as a failure.
                                    if (contentList[0].ToString().Replace(" ", string.Empty) == string.Empty)
                                    {
                                        wrongText.gameObject.SetActive(true);
                                        wrongText.text = "*普通识别出错，请点击切换精准识别或者重新截取!";
                                    }
                                    else
                                    {
                                        wrongText.gameObject.SetActive(false);
                                        result_formulaText.text = contentList[0].ToString();
                                        latex1Text.text = contentList[0].ToString();
                                        // The second copy field gets the formula wrapped in $ with
                                        // a trailing space, ready to paste inline.
                                        latex2Text.text = "$" + contentList[0].ToString() + "$ ";
                                    }
                                }
                            }
                        }
                        else
                        {
                            wrongText.gameObject.SetActive(true);
                            wrongText.text = "*普通识别出错，请点击切换精准识别或者重新截取!";
                        }
                    }
                    else
                    {
                        wrongText.gameObject.SetActive(true);
                        wrongText.text = "*普通识别出错，请点击切换精准识别或者重新截取!";
                    }
                }
            }
            else
            {
                capturePanel.SetActive(false);
            }
        }
        else
        {
            capturePanel.SetActive(false);
        }
        // Reached on every path that does not yield break, so the next capture starts with the
        // flag cleared.
        InterceptKeys.GetQuickKeyDown = false;
    }
    /// <summary>
    /// Starts accurate recognition on this component; path is sent as the img field of type URL.
    /// </summary>
    public void MathPix(string path)
    {
        StartCoroutine(MathPixOCR(path));
    }
    /// <summary>
    /// MathPix OCR进行公式识别
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private IEnumerator MathPixOCR(string path)
    {

        if (path != string.Empty)
        {
            string token = PlayerPrefs.GetString("token", string.Empty);
            string version = PlayerPrefs.GetString("nowVersion", CommonData.Version);
            if (token != string.Empty)
            {
                //获取时间戳
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("X-Token", token);
                WWW getTimeWww = new WWW(CommonData.URL + "v1/app/appcenter/user/time/timestamp_ms", null, headers);
                yield return getTimeWww;
                if (getTimeWww.isDone)
                {
                    if (getTimeWww.error == null)
                    {
                        JsonData jd = JsonMapper.ToObject(getTimeWww.text);
                        if ((int)jd["code"] == 0)
                        {
                            time_stamp = jd["data"].ToString();
                        }
                        else
                        {
                            time_stamp = LoadManager._instance.Timer();
                        }
                    }
                    else
                    {
                        time_stamp = LoadManager._instance.Timer();
                    }
                }

                // Same form as quick mode without the app_key and model_type fields.
                string requestdata = "version=" + version + "&img=" + path + "&img_type=URL&platform=PC&time_stamp=" + time_stamp + "&upload_time=" + upload_time;
                byte[] postBytes = Encoding.UTF8.GetBytes(requestdata);

                Dictionary<string, string> header = new Dictionary<string, string>();
                header.Add("X-Token", token);
                WWW www = new WWW(CommonData.MathPixURL, postBytes, header);
                float timing = 0;
                while (!www.isDone)
                {
                    if (!InterceptKeys.GetQuickKeyDown)
                    {
                        yield break;
                    }
                    timing += Time.deltaTime;
                    if (timing > 31)
                    {
                        timing = 0;
                        www.Dispose();
                        wrongText.gameObject.SetActive(true);
                        // Accurate mode shows its own failure message and tells the user to
                        // capture again.
                        wrongText.text = "*识别失败，请重新截取!";
                        progressPanel.SetActive(false);
                        mathProgressImage.SetActive(false);
                        InterceptKeys.GetQuickKeyDown = false;
                        yield break;
                    }
                    yield return null;
                }
                yield return www;
                progressPanel.SetActive(false);
                mathProgressImage.SetActive(false);
                CommonData.WriteIntoTxt("mathpix识别结果" + www.text);
                if (www.isDone)
                {
                    if (www.error == null)
                    {
                        JsonData jd = JsonMapper.ToObject(www.text);
                        if ((int)jd["code"] == 0)
                        {
                            JsonData textJD = jd["data"];
                            if (textJD == null)
                            {
                                Debug.LogError("公式识别返回结果为null");
                                wrongText.gameObject.SetActive(true);
                                wrongText.text = "*识别失败，请重新截取!";
                            }
                            else
                            {
                                try
                                {
                                    // Results are appended, so earlier text remains unless the
                                    // close button cleared it.
                                    JsonData jdLatexList = textJD["latex_list"];
                                    if (jdLatexList != null)
                                    {
                                        wrongText.gameObject.SetActive(false);
                                        // Appends every entry but the last with a separator, then
                                        // the last without one. Example: ["a","b"] gives "a\nb" in
                                        // the formula view, "a b" in latex1 and "$a$ $b$" in
                                        // latex2.
                                        for (int i = 0; i < jdLatexList.Count - 1; i++)
                                        {
                                            string temp = jdLatexList[i].ToString();
                                            result_formulaText.text += temp + "\n";
                                            latex1Text.text += temp + " ";
                                            latex2Text.text += "$" + temp + "$ ";
                                        }
                                        // With an empty list the index is -1 and the access
                                        // throws, which the catch turns into the failure message.
                                        string lastLatex = jdLatexList[jdLatexList.Count - 1].ToString();
                                        result_formulaText.text += lastLatex;
                                        latex1Text.text += lastLatex;
                                        latex2Text.text += "$" + lastLatex + "$";
                                    }
                                }
                                catch (Exception e)
                                {
                                    Debug.Log(e.ToString());
                                    wrongText.gameObject.SetActive(true);
                                    wrongText.text = "*识别失败，请重新截取!";
                                }
                                // Read from the top-level response, outside the try, so the
                                // remaining count updates even when parsing latex_list failed.
                                leftCountText.text = "*精准识别剩余次数：" + jd["left_count"].ToString();
                            }
                        }
                        else
                        {
                            // Any non-zero code is shown as the monthly quota being used up, and
                            // the count is set to 0.
                            wrongText.gameObject.SetActive(true);
                            wrongText.text = "*本月次数已用完 请使用普通识别！";
                            leftCountText.text = "*精准识别剩余次数：0";
                        }
                    }
                    else
                    {
                        wrongText.gameObject.SetActive(true);
                        wrongText.text = "*识别失败，请重新截取!";
                    }
                }
            }
            else
            {
                capturePanel.SetActive(false);
            }
        }
        else
        {
            capturePanel.SetActive(false);
        }
        // Clears the flag after every path that did not yield break, as in FormulaIdentify.
        InterceptKeys.GetQuickKeyDown = false;
    }
}
