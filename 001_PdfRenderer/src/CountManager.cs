/*
 * Handles the account side of the app. It logs in with a phone number and a 4-character SMS code,
 * keeps the returned token in PlayerPrefs and logs in again automatically on the next start. It
 * also drives the account drop-down, the two guide pages and a per-account "recently opened" list.
 * Awake wires all UI by path under the object tagged "UI" and starts auto-login. Login stores the
 * token and then calls GetUserInfo, which fills the account labels and rebuilds the history list.
 * The history list lives in savefilePathForHistory and is written to PlayerPrefs under keys
 * prefixed with the phone number on logout, on refresh and in OnDestroy.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class CountManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other classes can only use it after this component has woken.
    /// </summary>
    public static CountManager _instance;

    private Transform uiRoot;

    public Button userBtn;
    /// <summary>
    /// Static, and it is also the key prefix for the history entries, so it has to hold the right
    /// account before SaveHistory or GetDataForHistory runs.
    /// </summary>
    public static string userPhoneNum;
    public Text user_phoneText;

    private GameObject phoneList;
    private Text list_countText;
    private Button ExitBtn;

    private GameObject loginPage;
    private InputField phoneNum;
    private InputField codeInput;
    private Button GetCodeBtn;
    private Button loginBtn;
    /// <summary>
    /// Countdown in seconds before the get-code button can be pressed again. Update decrements it
    /// only while the button is non-interactable.
    /// </summary>
    private float GetCodeBtnTimer = 60f;
    private GameObject wrongText;
    private Button loginCloseBtn;

    private GameObject successToast;

    /// <summary>
    /// Number of history entries read from PlayerPrefs in the last GetDataForHistory call.
    /// </summary>
    private int LastHistoryCount;
    /// <summary>
    /// Recent file paths, oldest first and newest last, with at most 5 entries when filled through
    /// AddHistoryList.
    /// </summary>
    private List<string> savefilePathForHistory = new List<string>();
    [Header("最近打开栏的预设体，FileHistory")]
    public GameObject fileHistoryPrefab;
    private Transform historyFiles;
    private Button refreshHistory;

    private GameObject bootPage1;
    private Button nextbootPageBtn;
    private GameObject bootPage2;
    private Button endbootPageBtn;

    private void Awake()
    {
        _instance = this;
        uiRoot = GameObject.FindGameObjectWithTag("UI").transform;
        userBtn = uiRoot.transform.Find("Panel/MainPage/count/phoneBtn").GetComponent<Button>();//右上角显示账号的按钮
        user_phoneText = userBtn.GetComponent<Text>();
        user_phoneText.text = string.Empty;
        // The lambda reads the phoneList field when the button is clicked, so it works even though
        // phoneList is only assigned on the next line. ListCanHide lets Update close the list on
        // the next mouse press.
        userBtn.onClick.AddListener(() => { phoneList.SetActive(true); ImageManager._instance.ListCanHide = true; });//右上角显示账号的按钮上的事件监听

        phoneList = uiRoot.transform.Find("Panel/phoneList").gameObject;//右上角退出账号的 下拉列表
        phoneList.SetActive(false);
        list_countText = phoneList.transform.Find("bg/phone").GetComponent<Text>();//退出账号 列表上的账号
        list_countText.text = string.Empty;
        ExitBtn = phoneList.transform.Find("bg/exitBtn").GetComponent<Button>();//退出账号 按钮
        // History is saved before userPhoneNum is cleared, because the PlayerPrefs keys are built
        // from it. Reversing that order would save the list under the wrong prefix.
        ExitBtn.onClick.AddListener(() =>
        {
            user_phoneText.text = string.Empty;
            phoneList.SetActive(false);
            //退出前保存当前账号的最近打开
            SaveHistory();
            savefilePathForHistory.Clear();

            userPhoneNum = string.Empty;
            PlayerPrefs.SetString("token", string.Empty);
            ShowLoginPanel();
        });

        loginPage = uiRoot.Find("Panel/MainPage/loginPanel").gameObject;
        phoneNum = loginPage.transform.Find("bg/phoneNum").GetComponent<InputField>();
        codeInput = loginPage.transform.Find("bg/password").GetComponent<InputField>();
        GetCodeBtn = loginPage.transform.Find("bg/getcodeBtn").GetComponent<Button>();
        loginBtn = loginPage.transform.Find("bg/loginBtn").GetComponent<Button>();
        loginCloseBtn = loginPage.transform.Find("bg/closeBtn").GetComponent<Button>();

        GetCodeBtn.onClick.AddListener(() => { CheckPhone(); });//验证码按钮 监听事件
        loginBtn.onClick.AddListener(() => { StartCoroutine(Login()); });//登录按钮 监听事件
        loginCloseBtn.onClick.AddListener(() => { LayoutManager._instance.Close(); });

        successToast = uiRoot.Find("Panel/SuccessToast").gameObject;
        successToast.SetActive(false);//成功呼出的toast 弹出框

        //最近打开
        historyFiles = uiRoot.Find("Panel/MainPage/List/FileList/histories_bg/histories");//最近打开的布局
        refreshHistory = historyFiles.parent.Find("RefreshBtn").GetComponent<Button>();
        // Saves the list, clears it and reloads it from PlayerPrefs. The clear is needed because
        // GetDataForHistory appends to the list, so skipping it would duplicate every entry.
        refreshHistory.onClick.AddListener(() =>
        {
            SaveHistory();
            savefilePathForHistory.Clear();
            GetDataForHistory();
        });
        //教学
        bootPage1 = uiRoot.Find("Panel/BootPage/boot1").gameObject;
        bootPage1.transform.parent.gameObject.SetActive(false);
        bootPage1.SetActive(false);
        nextbootPageBtn = bootPage1.transform.Find("nextBtn").GetComponent<Button>();
        // bootPage2 is assigned a few lines later, which works because the lambda reads the field
        // only when it is clicked.
        nextbootPageBtn.onClick.AddListener(() =>
        {
            bootPage1.SetActive(false);
            bootPage2.SetActive(true);
        });
        bootPage2 = uiRoot.Find("Panel/BootPage/boot2").gameObject;
        bootPage2.SetActive(false);
        endbootPageBtn = bootPage2.transform.Find("startBtn").GetComponent<Button>();
        endbootPageBtn.onClick.AddListener(() =>
        {
            bootPage2.transform.parent.gameObject.SetActive(false);
            bootPage2.SetActive(false);
            // Finishing the guide clears InterceptKeys.GetQuickKeyDown, so shortcut keys work
            // again.
            InterceptKeys.GetQuickKeyDown = false;
            Debug.LogError("GetQuickKeyDown可用");
        });
        //获取本地是否有token 自动登录
        string token = PlayerPrefs.GetString("token", string.Empty);
        if (token != string.Empty)
        {
            StartCoroutine(GetUserInfo(token));
        }
        else
        {
            loginPage.SetActive(true);
        }

    }
    private void Start()
    {
    }
    /// <summary>
    /// 验证码 的点击事件
    /// </summary>
    private void CheckPhone()
    {
        //检查手机号格式是否正确
        string phone = "^(((13[0-9])|(15([0-3]|[5-9]))|(16[6])|(19[89])|(18[0-9])|(17[0-9])|(14[0-9]))\\d{8})$";
        // The pattern accepts exactly 11 digits: a three-digit prefix from the listed ranges
        // followed by 8 more digits. Anything else, including extra characters, fails the match.
        if (phoneNum.text != string.Empty && Regex.IsMatch(phoneNum.text, phone))
        {
            Debug.Log("手机号正确");
            // Disabling the button is also what starts the 60-second countdown in Update.
            GetCodeBtn.interactable = false;
            StartCoroutine(Getcode());
        }
        else
        {
            successToast.transform.Find("Text").GetComponent<Text>().text = "请检查手机号是否正确！";
            StartCoroutine(ShowCodeToast(successToast));
        }
    }

    private void Update()
    {
        //隐藏右上角的区域
        if (Input.GetMouseButtonDown(0) && ImageManager._instance.ListCanHide && phoneList.activeInHierarchy)
        {
            phoneList.SetActive(false);
        }
        if (!GetCodeBtn.interactable)
        {
            GetCodeBtnTimer -= Time.deltaTime;
            // The cast truncates the value, so 59.7 seconds left shows as "59s".
            GetCodeBtn.GetComponent<Text>().text = ((int)GetCodeBtnTimer) + "s";
            // When the timer reaches zero it is reset to 60 and the button becomes usable again
            // with its original label.
            if (GetCodeBtnTimer <= 0f)
            {
                GetCodeBtnTimer = 60f;
                GetCodeBtn.interactable = true;//当计时器值小于等于0 且在按钮不可交互状态的时候 置为可交互
                GetCodeBtn.GetComponent<Text>().text = "获取验证码";
            }
        }
    }

    /// <summary>
    /// Also resets the countdown, so a code request from a previous account does not keep the
    /// button locked.
    /// </summary>
    public void ShowLoginPanel()
    {
        loginPage.SetActive(true);
        codeInput.text = string.Empty;
        phoneNum.text = string.Empty;
        GetCodeBtnTimer = 60f;
        GetCodeBtn.interactable = true;
        GetCodeBtn.GetComponent<Text>().text = "获取验证码";
    }
    /// <summary>
    /// 获取验证码请求
    /// </summary>
    /// <returns></returns>
    private IEnumerator Getcode()
    {
        WWWForm form = new WWWForm();
        form.AddField("phone", phoneNum.text);
        form.AddField("app_key", CommonData.app_key.Replace("44", "4"));//替换掉44 否则验证失败
        WWW getcode = new WWW(CommonData.URL + "v1/app/ucenter/user/send_msg", form);
        yield return getcode;
        // A failed request only logs the error and sets the offline flag; the button stays in its
        // countdown.
        if (getcode.isDone)
        {
            if (getcode.error == null)
            {
                CommonData.WriteIntoTxt(getcode.text);
            }
            else
            {
                Debug.Log(getcode.error);
                UpdateManager.NotNetWork = true;
            }
        }
    }
    /// <summary>
    /// 登录请求
    /// </summary>
    /// <returns></returns>
    private IEnumerator Login()
    {
        string phone = "^(((13[0-9])|(15([0-3]|[5-9]))|(16[6])|(19[89])|(18[0-9])|(17[0-9])|(14[0-9]))\\d{8})$";
        if (phoneNum.text != string.Empty && Regex.IsMatch(phoneNum.text, phone))
        {
            // The code must be exactly 4 characters. Any other length gives the same error toast
            // as a wrong code, without sending a request.
            if (codeInput.text != string.Empty && codeInput.text.Length == 4)
            {
                WWWForm form = new WWWForm();
                form.AddField("phone", phoneNum.text);
                form.AddField("app_key", CommonData.app_key.Replace("44", "4"));//替换掉44 否则验证失败
                form.AddField("code", codeInput.text);
                form.AddField("platform", "PC");
                WWW login = new WWW(CommonData.URL + "v1/app/ucenter/user/login", form);
                yield return login;
                if (login.isDone)
                {
                    if (login.error == null)
                    {
                        JsonData loginJson = JsonMapper.ToObject(login.text);
                        // A response code of 0 means success. Any other value is reported as a
                        // wrong code and leaves the login page open.
                        if ((int)loginJson["code"] == 0)
                        {
                            loginPage.SetActive(false);
                            // The token is saved before GetUserInfo runs, so the next start can
                            // log in automatically with it.
                            string token = loginJson["data"]["x-token"].ToString();
                            PlayerPrefs.SetString("token", token);
                            StartCoroutine(GetUserInfo(token));
                        }
                        else
                        {
                            successToast.transform.Find("Text").GetComponent<Text>().text = "验证码错误！";
                            StartCoroutine(ShowCodeToast(successToast));
                        }
                    }
                    else
                    {
                        Debug.Log(login.error);
                        UpdateManager.NotNetWork = true;
                    }
                }
            }
            else
            {
                successToast.transform.Find("Text").GetComponent<Text>().text = "验证码错误！";
                StartCoroutine(ShowCodeToast(successToast));
            }
        }
        else
        {
            successToast.transform.Find("Text").GetComponent<Text>().text = "请检查手机号是否正确！";
            StartCoroutine(ShowCodeToast(successToast));
        }
    }
    /// <summary>
    /// 弹出框呼出
    /// </summary>
    /// <param name="obj">弹出框对象</param>
    /// <returns></returns>
    public IEnumerator ShowCodeToast(GameObject obj)
    {
        obj.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        obj.SetActive(false);
    }

    /// <summary>
    /// 获取用户信息 及验证身份
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    private IEnumerator GetUserInfo(string token)
    {
        // The token is sent both as the request body and as the X-Token header.
        string requestData = "X-Token=" + token;
        byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(requestData);//转换为utf-8编码
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("X-Token", token);

        WWW getinfo = new WWW(CommonData.URL + "v1/app/ucenter/user/add_use_count", postBytes, header);
        yield return getinfo;
        if (getinfo.isDone)
        {
            if (getinfo.error == null)
            {
                JsonData userInfoJson = JsonMapper.ToObject(getinfo.text);
                // On code 0 the labels are filled in and the history for this phone number is
                // loaded. Any other code shows the login page but keeps the stored token.
                if ((int)userInfoJson["code"] == 0)
                {
                    int totalCount = (int)userInfoJson["data"]["TotalUseCount"];
                    userPhoneNum = userInfoJson["data"]["Phone"].ToString();
                    user_phoneText.text = "账号：" + userPhoneNum;
                    list_countText.text = "账号：" + userPhoneNum;
                    CommonData.WriteIntoTxt("TotalUseCount:" + totalCount);
                    // The list is cleared before loading, because GetDataForHistory appends
                    // entries.
                    savefilePathForHistory.Clear();
                    GetDataForHistory();

                }
                else
                {
                    Debug.Log("一年到期");
                    loginPage.SetActive(true);
                }
            }
            else
            {
                // A transport error, unlike a rejected code, clears the stored token, so the next
                // start will not try it again.
                CommonData.WriteIntoTxt("获取用户信息 出 错" + getinfo.error);
                UpdateManager.NotNetWork = true;
                user_phoneText.text = string.Empty;
                userPhoneNum = string.Empty;
                PlayerPrefs.SetString("token", string.Empty);
                ShowLoginPanel();
            }

        }
    }
    /// <summary>
    /// 获取最近打开栏的数据
    /// </summary>
    private void GetDataForHistory()
    {
        // Destroy only takes effect at the end of the frame, so the old items are still children
        // while the new ones are added below.
        foreach (Transform item in historyFiles)
        {
            Destroy(item.gameObject);
        }
        System.Threading.Thread.Sleep(100);
        // Reads the saved count for this account. Keys with higher indices left over from a longer
        // earlier list are ignored.
        LastHistoryCount = PlayerPrefs.GetInt(userPhoneNum + "_fileHistoryCount", 0);
        for (int i = 0; i < LastHistoryCount; i++)
        {
            string savefilepaths = PlayerPrefs.GetString(userPhoneNum + "_file" + i);
            savefilePathForHistory.Add(savefilepaths);
        }
        // Builds the items from the highest index down, so the newest path, stored last, appears
        // first.
        for (int j = LastHistoryCount - 1; j >= 0; j--)
        {
            string savefilepaths = PlayerPrefs.GetString(userPhoneNum + "_file" + j);
            // The type is the uppercased text after the last dot; with no dot it is the whole
            // path, which falls to the default case and keeps the prefab icon.
            string filenameType = savefilepaths.Substring(savefilepaths.LastIndexOf(".") + 1).ToUpper();
            // The name is taken after the last backslash; if there is none, LastIndexOf returns -1
            // and the whole path is used.
            string filename = savefilepaths.Substring(savefilepaths.LastIndexOf("\\") + 1);

            GameObject instantiatefile = Instantiate(fileHistoryPrefab, historyFiles);
            instantiatefile.name = "file" + j;
            // Names over 13 characters are cut to 12 plus "...". For example, "scan_2_final.pdf"
            // with 16 characters becomes "scan_2_final...". A name of exactly 13 characters is
            // shown in full.
            if (filename.Length > 13)
            {
                instantiatefile.transform.Find("Text").GetComponent<Text>().text = filename.Substring(0, 12) + "...";
            }
            else
            {
                instantiatefile.transform.Find("Text").GetComponent<Text>().text = filename;
            }
            //让新生成出来的文件项  对应现实文件的路径
            instantiatefile.GetComponent<OnClickHistoryItem>().path = savefilepaths;
            //让文件格式显示出来 对应文件类型
            switch (filenameType)
            {
                case "JPG":
                    instantiatefile.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("jpg");

                    break;
                case "JPEG":
                    instantiatefile.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("jpeg");

                    break;
                case "BMP":
                    instantiatefile.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("bmp");
                    break;
                case "PNG":
                    instantiatefile.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("png");
                    break;
                case "PDF":
                    instantiatefile.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("pdf");
                    break;
                default:
                    break;
            }

        }
    }

    /// <summary>
    /// Keeps at most 5 paths with the newest last. Adding f to [a,b,c,d,e] gives [b,c,d,e,f], and
    /// adding c to that gives [b,d,e,f,c]. This changes only the in-memory list until SaveHistory
    /// runs.
    /// </summary>
    public void AddHistoryList(string path)
    {
        if (!savefilePathForHistory.Contains(path))
        {
            if (savefilePathForHistory.Count < 5)
            {
                savefilePathForHistory.Add(path);
            }
            else
            {
                savefilePathForHistory.RemoveAt(0);
                savefilePathForHistory.Add(path);
            }
        }
        else//如果有的话删掉 再增加
        {
            savefilePathForHistory.Remove(path);
            savefilePathForHistory.Add(path);
        }
    }

    /// <summary>
    /// 保存当前账号最近打开的文件路径
    /// </summary>
    private void SaveHistory()
    {
        // Writes the count and indices 0 to count-1. Entries with higher indices from an earlier,
        // longer list stay stored but are never read, because reads stop at the count.
        PlayerPrefs.SetInt(userPhoneNum + "_fileHistoryCount", savefilePathForHistory.Count);
        for (int i = 0; i < savefilePathForHistory.Count; i++)
            //保存 精选  打开的文件的路径
            PlayerPrefs.SetString(userPhoneNum + "_file" + i, savefilePathForHistory[i]);
    }

    private void OnDestroy()
    {
        Debug.Log("Destroy");
        // History is saved before the data folder is handled, so the current account's list is
        // kept when the app closes.
        SaveHistory();
        /***删除保存图片文件夹*/
        //获得保存文件的目录
        Debug.Log(Application.persistentDataPath);
        System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(Application.persistentDataPath);
        if (directoryInfo.Exists)
        {
            // The persistent data directory is passed to UpdateManager's deleteDirs only when it
            // exists.
            UpdateManager._instance.deleteDirs(directoryInfo);
        }
    }

}
