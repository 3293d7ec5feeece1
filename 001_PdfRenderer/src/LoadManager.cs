/*
 * Runs the app's network and file-loading work as Unity coroutines on a scene singleton. LoadFile
 * reads a local path with WWW and passes bytes, a texture and a short file name to a FileHandler.
 * UpLoadImage chains three requests: a server timestamp stored as upload_time on FormulaRecognize
 * or ImageManager, an upload_info call that returns storage targets, and a PUT of the bytes to
 * each OSS target. The ImageHandler then receives the stored URL. Callbacks are told apart by
 * their method name, so renaming a target method changes which branch runs. The other methods send
 * behavior logs and feedback, read the remaining formula quota, queue images uploaded through
 * WeChat, and compute hashes and timestamps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;
using System.Net;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

public class LoadManager : MonoBehaviour
{
	#region 变量

	/// <summary>
	/// Receives file bytes, a texture and the name after the last backslash. LoadFile passes null
	/// for whichever part the target does not take.
	/// </summary>
	public delegate void FileHandler(byte[] strMsg, Texture2D texture, string filename);

	/// <summary>
	/// Receives the URL of the stored upload.
	/// </summary>
	public delegate void ImageHandler(string url);

	/// <summary>
	/// 单例
	/// </summary>
	public static LoadManager _instance;

	/// <summary>
	/// 密钥
	/// </summary>
	private string app_key;

	/// <summary>
	/// 密钥
	/// </summary>
	private string app_secret;

	/// <summary>
	/// 微信同步的图片列表
	/// </summary>
	private List<string> WXFiles = new List<string>();
	#endregion

	void Awake()
	{
		// Each Awake overwrites _instance, so other code uses the last component that woke.
		_instance = this;
		app_key = CommonData.app_key.Replace("44", "4");
		app_secret = CommonData.app_secret.Replace("44", "4");
	}


	/// <summary>
	/// 加载文件（本地）为了传入截断后的文件名，对LOADIMAGE进行了重写
	/// </summary>
	/// <returns></returns>
	public IEnumerator LoadFile(WWW www, string path, FileHandler fun)

	{
		// Frees assets that nothing references before the next file is loaded.
		Resources.UnloadUnusedAssets();
		WWW _www = new WWW(path);
		Debug.Log(path);
		// Control returns here only after the request has finished, whether it succeeded or not.
		yield return _www;
		try
		{
			if (_www.error != null)
			{
				Debug.LogError("LoadFile Error:" + _www.url + " ; " + _www.error);
				_www = null;
				// A failed load only logs and sets loadNext on FirstPageManager. The callback is
				// not called.
				FirstPageManager._instance.loadNext = true;
			}
			else if (_www.isDone && fun != null)
			{
				// The name is whatever follows the last backslash. "C:\docs\a.pdf" gives "a.pdf",
				// while a path with only forward slashes has no backslash and is passed whole.
				if (fun.Method.Name == "GetImageToShow")
				{
					// GetImageToShow targets get only the texture, and LoadPDFOK targets get only
					// the bytes, so a PDF is not used as an image. Any other handler gets both.
					fun(null, _www.texture, path.Substring(path.LastIndexOf('\\') + 1));
				}
				else if (fun.Method.Name == "LoadPDFOK")
				{
					Debug.Log(fun.Method.Name);
					fun(_www.bytes, null, path.Substring(path.LastIndexOf('\\') + 1));
				}
				else
				{
					fun(_www.bytes, _www.texture, path.Substring(path.LastIndexOf('\\') + 1));
				}
			}
		}
		catch (Exception e)
		{
			// An exception thrown by the handler is caught and logged here, so it does not leave
			// the coroutine.
			Debug.Log(e.ToString());
		}
	}

    #region 添加行为
    /// <summary>
    /// 添加用户行为埋点
    /// </summary>
    /// <returns></returns>
    IEnumerator AddBuryingPoint(string url, string token, string appKey, string version, string actionName)
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Token", token);
        // The body is sent as UTF-8, with version, appKey and actionName concatenated as they are.
        string data = "version=" + version + "&app_key=" + appKey + "&action=" + actionName + "&platform=PC";
        byte[] postData = System.Text.Encoding.UTF8.GetBytes(data);
        WWW www = new WWW(url, postData, headers);
        yield return www;
        // The response is logged only when the request succeeds; failures produce no output.
        if (www.isDone && www.error == null)
        {
            CommonData.WriteIntoTxt("AddBuryingPoint-->" + actionName + ":" + www.text);
        }
    }

    public void AddBuryingPoint(string actionName)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        // Applies the same "44" to "4" replacement as Awake before sending.
        string appKey = CommonData.app_key.Replace("44", "4"); 
        string version = PlayerPrefs.GetString("nowVersion", CommonData.Version);
        // Nothing is sent without a stored token.
        if (token != string.Empty)
        {
            StartCoroutine(AddBuryingPoint(CommonData.URL + "v1/app/appcenter/user/action_log/add", token, appKey, version, actionName));
        }
    }
    #endregion

    #region 上传文件到OSS
    /// <summary>
    /// 上传文件到OSS
    /// </summary>
    /// <returns></returns>
    public IEnumerator UpLoadImage(byte[] bytes, ClickImageDown item, string fileName, ImageHandler fun)
	{
        string token = PlayerPrefs.GetString("token", string.Empty);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Token", token);
        // Step 1 fetches the server time in milliseconds for upload_time, using the same X-Token
        // header as the later calls.
        WWW _www = new WWW(CommonData.URL + "v1/app/appcenter/user/time/timestamp_ms", null, headers);
        yield return _www;
        if (_www.isDone)
        {
            if (_www.error == null)
            {
                JsonData _result = JsonMapper.ToObject(_www.text);
                // With code 0 the server's value is stored. OCRIdentify and MathPix write it to
                // FormulaRecognize, To_OCRIdentify writes it to ImageManager, and other callbacks
                // store nothing.
                if ((int)_result["code"] == 0)
                {
                    if (fun.Method.Name == "OCRIdentify"|| fun.Method.Name == "MathPix")
                    {
                        FormulaRecognize._instance.upload_time = _result["data"].ToString();
                    }
                    else if (fun.Method.Name == "To_OCRIdentify")
                    {
                        ImageManager._instance.upload_time = _result["data"].ToString();
                    }
                }
                else
                {
                    // When the server answers with a non-zero code, or the request itself fails
                    // (below), the local Timer() value is used instead.
                    if (fun.Method.Name == "OCRIdentify")
                    {
                        FormulaRecognize._instance.upload_time = Timer();
                    }
                    else if (fun.Method.Name == "To_OCRIdentify")
                    {
                        ImageManager._instance.upload_time = Timer();
                    }
                }
            }
            else
            {
                if (fun.Method.Name == "OCRIdentify")
                {
                    FormulaRecognize._instance.upload_time = Timer();
                }
                else if (fun.Method.Name == "To_OCRIdentify")
                {
                    ImageManager._instance.upload_time = Timer();
                }
            }
        }

        // Step 2 runs whatever the timestamp result was, and asks the server where fileName should
        // be stored.
        WWW www = new WWW(CommonData.URL + "v1/app/appcenter/user/upload/upload_info?file_name=" + fileName, null, headers);
		yield return www;
		if (www.isDone)
		{
			if (www.error == null)
			{
				JsonData jd = JsonMapper.ToObject(www.text);
				// This response signals success with "stat" == 1, unlike the "code" == 0 of the
				// timestamp call.
				if ((int)jd["stat"] == 1)
				{
					var data = jd["data"];
					if (data != null)
					{
						// Every entry of type OSS with a request_header is uploaded, so two such
						// entries mean two PUTs and possibly two callbacks.
						for (int i = 0; i < data.Count; i++)
						{
							if (data[i]["type"].ToString() == "OSS")
							{
								var requestHeader = data[i]["request_header"];
								if (requestHeader != null)
								{
									string host = data[i]["host"].ToString();
									// The Authorization, Content-MD5, Content-Type, OSS callback
									// and date headers are copied unchanged from the upload_info
									// entry, as is its method value.
									UnityWebRequest request = UnityWebRequest.Put(host, bytes);
									request.SetRequestHeader("Authorization", requestHeader["Authorization"].ToString());
									request.SetRequestHeader("Content-MD5", requestHeader["Content-MD5"].ToString());
									request.SetRequestHeader("Content-Type", requestHeader["Content-Type"].ToString());
									request.SetRequestHeader("x-oss-callback", requestHeader["x-oss-callback"].ToString());
									request.SetRequestHeader("x-oss-date", requestHeader["x-oss-date"].ToString());
									request.SetRequestHeader("method", data[i]["method"].ToString());
									// Send is the older name of UnityWebRequest.SendWebRequest,
									// and the coroutine waits here for the PUT to finish.
									yield return request.Send();
									if (request.isDone && request.error == null)
									{
										Debug.Log("上传成功!" + request.downloadHandler.text);
										JsonData x_oss_callback = JsonMapper.ToObject(request.downloadHandler.text);
										if (x_oss_callback != null)
										{
											// The PUT's response body is parsed as JSON, and only
											// stat 1 calls the handler.
											if ((int)x_oss_callback["stat"] == 1)
											{
                                                // The OCR callbacks receive vpc_host, while every
                                                // other handler, such as MathPix, receives host.
                                                if (fun.Method.Name == "To_OCRIdentify" || fun.Method.Name == "OCRIdentify")
                                                {
                                                    Debug.Log(fun.Method.Name);
                                                    fun(data[i]["vpc_host"].ToString());
                                                }
                                                else
                                                {
                                                    Debug.Log("mathpix");
                                                    fun(data[i]["host"].ToString());
                                                }
                                            }
										}
									}
									else
									{
										// A failed PUT sets UpdateManager.NotNetWork, and the
										// handler is not called.
										UpdateManager.NotNetWork = true;
									}
									// The request is disposed on both outcomes, after its response
									// text has been read.
									request.Dispose();
								}
							}
						}
					}
				}
			}
		}
	}
	#endregion

	#region 公式识别
	/// <summary>
	/// 公式识别
	/// </summary>
	/// <param name="path"></param>
	public void ToFormula(string path)
	{
		Debug.Log("公式识别");

		// Clears the previous formula results and shows progress before the image is read.
		FormulaRecognize._instance.result_formulaText.text = string.Empty;
		FormulaRecognize._instance.latex1Text.text = string.Empty;
		FormulaRecognize._instance.latex2Text.text = string.Empty;

		FormulaRecognize._instance.progressPanel.SetActive(true);

		FormulaRecognize._instance.mathProgressImage.SetActive(true);
		StartCoroutine(ToGetFormulaByte("file:///" + path));
	}

	private IEnumerator ToGetFormulaByte(string path)
	{
		WWW www = new WWW(path);
		yield return www;
		if (www.isDone && www.error == null)
		{
			byte[] bytes = www.bytes;
			// Names the upload by the MD5 of its bytes, so the same image always gets the same
			// 32-character name.
			string name = GetMD5Hash(bytes) + ".png";

            // switch_formula selects the engine. 0, the default, uploads for OCRIdentify and
            // disables quicklyBtn; 1 uploads for MathPix and disables accurateBtn; any other value
            // starts nothing.
            int switch_formula = PlayerPrefs.GetInt("switch_formula", 0);

            if (switch_formula == 0)
            {
                CommonData.WriteIntoTxt("内部 OCR公式识别");
                FormulaRecognize._instance.quicklyBtn.interactable = false;
                StartCoroutine(UpLoadImage(bytes, null, name, FormulaRecognize._instance.OCRIdentify));
            }
            else if (switch_formula == 1)
            {
                CommonData.WriteIntoTxt("MathPix公式识别");
                FormulaRecognize._instance.accurateBtn.interactable = false; 
                StartCoroutine(UpLoadImage(bytes, null, name, FormulaRecognize._instance.MathPix));
            }
        }
	}

    //精准识别剩余次数
    public IEnumerator GetMathpixCount(Text leftCount)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Token", token);
        WWW _www = new WWW(CommonData.URL + "v1/app/aiscanner/img/ocr/mathpix_count", null, headers);
        yield return _www;
        // The label changes only on a successful request with code 0; otherwise it keeps its
        // previous text.
        if (_www.isDone && _www.error == null)
        {
            Debug.Log(_www.text);
            JsonData _result = JsonMapper.ToObject(_www.text);
            if ((int)_result["code"] == 0)
            {
                leftCount.text = "*精准识别剩余次数："+_result["data"].ToString();
            }
        }
    }
    #endregion

    #region 用户反馈
    public IEnumerator FeedBack(GameObject feedBackPage, InputField feedBackInput, InputField feedBackInputEmail, string msg)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        string version = PlayerPrefs.GetString("nowVersion", CommonData.Version);
        if (token != string.Empty)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("X-Token", token);
            // msg is escaped with Uri.EscapeDataString, so characters such as & or = in user text
            // stay inside the msg field.
            string data = "version=" + version + "&app_key=" + CommonData.app_key.Replace("44", "4") + "&msg=" + Uri.EscapeDataString(msg) + "&platform=PC";
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(data);
            WWW www = new WWW(CommonData.URL + "v1/app/appcenter/user/feedback/",postData, headers);
            yield return www;
            if (www.isDone && www.error == null)
            {
                Debug.Log(www.text);
                JsonData result = JsonMapper.ToObject(www.text);
                // Code 0 hides the page, clears both inputs and shows a success toast. Any other
                // code leaves the inputs as they are and shows the failure text in the same toast.
                // A network error shows nothing.
                if ((int)result["code"] == 0)
                {
                    feedBackPage.SetActive(false);
                    feedBackInput.text = string.Empty;
                    feedBackInputEmail.text = string.Empty;

                    FirstPageManager._instance.successToast.transform.Find("Text").GetComponent<Text>().text = "您的反馈已经发送成功！";
                    StartCoroutine(FirstPageManager._instance.ShowCodeToast(FirstPageManager._instance.successToast));
                }
                else
                {
                    FirstPageManager._instance.successToast.transform.Find("Text").GetComponent<Text>().text = "服务异常，您的反馈未发送成功！";
                    StartCoroutine(FirstPageManager._instance.ShowCodeToast(FirstPageManager._instance.successToast));
                }
            }
        }
        else
        {
            // Without a token the request is not sent, and only a log line is written.
            CommonData.WriteIntoTxt("您账号已退出，反馈失败");
        }
    }
    #endregion

    #region 同步微信发送的图片
    public IEnumerator DownLoadWXList()
    {
        string token = PlayerPrefs.GetString("token", string.Empty);

        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("X-Token", token);
        // Asks for page 1 with page_size 10000, so one request covers the list up to that many
        // entries.
        WWW www = new WWW(CommonData.URL + "v1/app/appcenter/user/upload/upload_list?page=1&page_size=10000", null, header);
        yield return www;
        if (www.isDone)
        {

            if (www.error == null)
            {
                CommonData.WriteIntoTxt("获取微信小程序图片" + www.text);
                JsonData _result = JsonMapper.ToObject(www.text);
                if (_result != null)
                {
                    if ((int)_result["code"] == 0)
                    {
                        JsonData _data = _result["data"];
                        if (_data != null)
                        {
                            JsonData _list = _data["list"];
                            if (_list != null)
                            {
                                Debug.Log(_list.Count);

                                for (int i = 0; i < _list.Count; i++)
                                {
                                    // WXFiles remembers every URL this component has queued, so
                                    // repeated syncs only enqueue URLs it has not seen before.
                                    if (!WXFiles.Contains(_list[i]["url"].ToString()))
                                    {
                                        Debug.Log("新增" + _list[i]["url"].ToString());
                                        WXFiles.Add(_list[i]["url"].ToString());
                                        FirstPageManager._instance.selectFilePath.Enqueue(_list[i]["url"].ToString());
                                    }
                                }
                                // The check is on the whole selectFilePath queue, so items already
                                // waiting there also start this branch even when no new URL
                                // arrived.
                                if (FirstPageManager._instance.selectFilePath.Count > 0)
                                {

                                    SecondPageManager._instance.stopRecognizeFile = false;
                                    SecondPageManager._instance.stopOrContinueRecognizeText.text = "暂停";


                                    // While the files wait for recognition, the OCR-related
                                    // buttons are locked through ButtonManager.
                                    FirstPageManager._instance.NotClickToOCR = true;
                                    ButtonManager.Instance().SetinteractableInOCRProgress(false);

                                //如果正在OCR
                                if (SecondPageManager._instance.slider.activeInHierarchy)
                                    {
                                    }
                                    else
                                    {
                                        // Runs when the slider is not active. The progress
                                        // counters are reset, and first and GetFile are set on
                                        // FirstPageManager. When the slider is active, the new
                                        // items only join the queue.
                                        SecondPageManager._instance.sliderValue.value = 0;
                                        FirstPageManager._instance.hasIdentifyCount = 0;
                                        FirstPageManager._instance.hasIdentifyItem.Clear();
                                        FirstPageManager._instance.toIdentifyCount = 0;

                                        FirstPageManager._instance.first = true;
                                        FirstPageManager._instance.GetFile = true;
                                    }
                                }
                                else
                                {
                                    Debug.Log("暂无可同步的图片");
                                    // Reached when the queue is empty after the sync.
                                    SecondPageManager._instance.ShowToast(SecondPageManager._instance.wxPanel);
                                }
                            }
                            else
                            {
                                Debug.Log("暂无可同步的图片");
                                SecondPageManager._instance.ShowToast(SecondPageManager._instance.wxPanel);
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.Log("新增文件失败");
                // A failed request sets UpdateManager.NotNetWork, while a response with a non-zero
                // code changes nothing.
                UpdateManager.NotNetWork = true;
            }
        }
    }
    #endregion


    #region MD5加密
    /// <summary>
    /// MD5加密
    /// </summary>
    /// <param name="bytedata"></param>
    /// <returns></returns>
    public static string GetMD5Hash(byte[] bytedata)
    {
        try
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // Writes the 16-byte hash as 32 lowercase hex characters, two per byte through "x2".
            byte[] hash = md5.ComputeHash(bytedata);
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sBuilder.Append(hash[i].ToString("x2"));
            }
            return sBuilder.ToString();

        }
        catch (Exception ex)
        {
            //处理异常
            throw new Exception("GetMD5Hash() fail,error:" + ex.Message);
        }
    }
    /// <summary>
    /// Base64编码后再进行UrlEncode
    /// </summary>
    /// <param name="bytes">待编码的数据</param>
    /// <returns>编码后的字符串</returns>
    private string ToBase64(byte[] bytes)
    {
        // Percent-encodes every character of the Base64 text, not just the reserved ones.
        string result = Convert.ToBase64String(bytes);
        result = UrlEncode(result);
        return result;
    }
    /// <summary>
    /// 其他服务器解析问题，UrlEncode
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string UrlEncode(string str)
    {
        StringBuilder builder = new StringBuilder();
        byte[] bytes = Encoding.UTF8.GetBytes(str);
        for (int i = 0; i < bytes.Length; i++)
        {
            // Each UTF-8 byte becomes "%" plus its lowercase hex without zero padding. 'A' (0x41)
            // gives "%41" and byte 0x0A gives "%a". Base64 characters are all 0x2B or above, so
            // input from ToBase64 always gets two digits per byte.
            builder.Append("%" + Convert.ToString(bytes[i], 16));
        }
        return builder.ToString();
    }
    #endregion

    #region 时间戳

    public string Timer()
    { //返回距1970.1.1 0:0:0.0 的毫秒数  
        DateTime d1 = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
        // Ticks count 100-nanosecond units, so dividing the difference by 10000 gives whole
        // milliseconds since the Unix epoch in UTC.
        long t = ((DateTime.UtcNow.Ticks - d1.Ticks) / 10000);
        return t.ToString();
    }
    #endregion

    #region  sha1

    /// <summary>
    /// Sha1签名
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string Sha1Signature(string str)
    {
        using (SHA1 sha1 = SHA1.Create())
        {
            // Hashes the UTF-8 bytes of str and returns 40 lowercase hex characters.
            byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(str));
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                stringBuilder.Append(hash[i].ToString("x2"));
            }
            sha1.Clear();
            return stringBuilder.ToString().ToLower();
        }
    }
    #endregion
}
