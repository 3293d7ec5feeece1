/*
 * Drives one thumbnail toggle in the left list. Turning it on loads the cached page Item{id}.png
 * and shows its OCR result. Turning it off stores the edited text and pictures in
 * ImageManager.OCRIdentifyEditDic. ShowResult is the shared display routine: it rebuilds the pic_
 * children under the text field and resets the undo stacks, and it also runs after recognition and
 * after deletion. ToOCR uploads the page through LoadManager, whose callback To_OCRIdentify starts
 * OCRIdentify; that fetches a server time stamp, posts the request, crops each returned picture
 * from the page, caches the result and updates FirstPageManager's recognition queue state.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 左侧图片item的Toggle：选中时显示图片和识别结果，右键打开菜单
/// </summary>
public class ClickImageDown : MonoBehaviour, IPointerClickHandler
{
    #region 变量
    /// <summary>
    /// 图片文件名
    /// </summary>
    public string path;
    /// <summary>
    /// 图片编号（缓存为Item{id}.png）
    /// </summary>
    public int id;
    #endregion

    #region 流程
    private void Awake()
    {
        // Both select and deselect arrive here, and isOn tells which, so saving on leave and
        // loading on enter share one handler.
        GetComponent<Toggle>().onValueChanged.AddListener(OnClickImageDown);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right && SecondPageManager._instance.RightDownCanInstantiate)
        {
            // The parent's name identifies the item; the menu keeps it as rightMouseBtnToDelete
            // for its actions.
            SecondPageManager._instance.OpenRightMouseButtonlist(transform.parent.name);
        }
    }
    #endregion

    #region 选中图片
    public void OnClickImageDown(bool isOn)
    {
        ImageManager manager = ImageManager._instance;
        if (!isOn)
        {
            //离开此页时保存编辑后的文字和图片
            if (manager.selectImageItemIndex == transform.parent.name)
            {
                // Only the item being shown saves, because the text field and subTexture hold that
                // item's state; this entry then takes precedence over the cached json the next
                // time the item is selected.
                manager.OCRIdentifyEditDic[id] = new Result { text = manager.TextField.text, PicRealIndex = manager.PicRealIndex, PicRealPos_X = manager.PicRealPos_X, textures = manager.subTexture };
            }
            return;
        }
        // selectImageItemIndex holds the parent's name, the same key the right-click menu uses and
        // OCRIdentify compares with Item_{id}.
        manager.selectImageItemIndex = transform.parent.name;
        manager.selectImagePath = path;
        // The page count is the number of children in the left list, so 12 items give the path
        // followed by 一共 12 页.
        SecondPageManager._instance.selectFileName.text = path + "     一共 " + SecondPageManager._instance.content.childCount + " 页";

        // dir is both the stem of the cached page file and the folder that holds that page's json
        // and cropped pictures, e.g. id 3 reads Item3.png and Item3/Item3.json.
        string dir = Application.persistentDataPath + "/Item" + id;
        // The 2x2 size is temporary; LoadImage resizes the texture to the decoded PNG.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(File.ReadAllBytes(dir + ".png"));
        manager.smallImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);

        //已识别（编辑过）的结果，没有时读取缓存的识别结果
        Result result;
        // The dictionary is checked first so unsaved edits come before the file; if neither
        // exists, result stays null and ShowResult shows an empty page.
        if (!manager.OCRIdentifyEditDic.TryGetValue(id, out result) && File.Exists(dir + "/Item" + id + ".json"))
        {
            result = JsonMapper.ToObject<Result>(File.ReadAllText(dir + "/Item" + id + ".json"));
            // The json carries no textures, so pictures are reloaded from Item{i}.png inside the
            // folder, one per PicRealIndex entry, e.g. three pictures read Item0.png to Item2.png.
            result.textures = new Texture2D[result.PicRealIndex.Length];
            for (int i = 0; i < result.textures.Length; i++)
            {
                result.textures[i] = new Texture2D(2, 2);
                result.textures[i].LoadImage(File.ReadAllBytes(dir + "/Item" + i + ".png"));
            }
        }
        ShowResult(result);
    }

    /// <summary>
    /// 在文本区显示识别结果（null为空结果）
    /// </summary>
    public static void ShowResult(Result result)
    {
        // Null stands for a page with no result, as for an unrecognized page or after the shown
        // item is deleted.
        if (result == null)
        {
            result = new Result { text = string.Empty, PicRealIndex = new int[0], PicRealPos_X = new int[0], textures = new Texture2D[0] };
        }
        ImageManager manager = ImageManager._instance;
        manager.ImageToTextFinish = false;
        manager.TextField.text = result.text;
        manager.PicRealIndex = result.PicRealIndex;
        manager.PicRealPos_X = result.PicRealPos_X;
        manager.subTexture = result.textures;
        manager.subPicCount = result.textures.Length;
        // SubPic is refilled below with the PNG bytes of each texture, in the same order as
        // subTexture.
        manager.SubPic.Clear();

        //移除旧图片，生成新图片（父物体的前三个子物体不是图片）
        Transform parent = manager.TextField.transform.parent;
        // Only children named pic_ are removed, so the text field stays; Destroy takes effect at
        // frame end.
        foreach (Transform child in parent)
        {
            if (child.name.StartsWith("pic_"))
            {
                Destroy(child.gameObject);
            }
        }
        for (int i = 0; i < result.textures.Length; i++)
        {
            Texture2D tex = result.textures[i];
            manager.SubPic.Add(tex.EncodeToPNG());
            GameObject pic = new GameObject("pic_" + i);
            RectTransform rt = pic.AddComponent<RectTransform>();
            pic.transform.SetParent(parent, false);
            pic.AddComponent<Image>().sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            rt.sizeDelta = new Vector2(tex.width, tex.height);
            // x is the scaled position stored by OCRIdentify; y moves 21 units down per text line,
            // so line index 4 puts the picture at y -84.
            rt.anchoredPosition = new Vector2(result.PicRealPos_X[i], -21 * result.PicRealIndex[i]);
            pic.AddComponent<BoxCollider>();
            pic.AddComponent<ImageEdit>();
        }
        manager.UpdateDetail();
        //更新识别文字区高度
        RectTransform area = parent.GetComponent<RectTransform>();
        // Height is 30 units per ImageDetail entry on top of a fixed 390, e.g. 4 entries give 510;
        // it reads ImageDetail only after UpdateDetail has refreshed it.
        area.sizeDelta = new Vector2(area.sizeDelta.x, (manager.ImageDetail.Count * 30) + 90 + 300);
        //撤回栈只有初始状态
        manager.RevokeStack.Clear();
        // The shown text becomes the only undo entry, the floor that SecondPageManager's Revoke
        // cannot pop.
        manager.RevokeStack.Push(manager.TextField.text);
        manager.ReStoreStack.Clear();
        manager.ImageToTextFinish = true;
    }
    #endregion

    #region OCR识别
    public void ToOCR()
    {
        // The cached page bytes are uploaded under their MD5 hash name, and LoadManager passes the
        // uploaded URL to To_OCRIdentify.
        byte[] bytes = File.ReadAllBytes(Application.persistentDataPath + "/Item" + id + ".png");
        LoadManager._instance.StartCoroutine(LoadManager._instance.UpLoadImage(bytes, this, LoadManager.GetMD5Hash(bytes) + ".png", To_OCRIdentify));
    }

    public void To_OCRIdentify(string url)
    {
        // The coroutine is owned by LoadManager, so destroying this item does not stop a request
        // in progress.
        LoadManager._instance.StartCoroutine(OCRIdentify(url));
    }

    private IEnumerator OCRIdentify(string url)
    {
        string token = PlayerPrefs.GetString("token", string.Empty);
        // The version falls back to CommonData.Version when PlayerPrefs holds none.
        string version = PlayerPrefs.GetString("nowVersion", CommonData.Version);
        //获取时间戳
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Token", token);
        WWW getTimeWww = new WWW(CommonData.URL + "v1/app/appcenter/user/time/timestamp_ms", null, headers);
        yield return getTimeWww;
        // The local Timer value is set first, so a time stamp exists even when the server call
        // fails or returns a non-zero code.
        ImageManager._instance.time_stamp = LoadManager._instance.Timer();
        if (getTimeWww.error == null)
        {
            JsonData jd = JsonMapper.ToObject(getTimeWww.text);
            if ((int)jd["code"] == 0)
            {
                ImageManager._instance.time_stamp = jd["data"].ToString();
            }
        }

        string requestdata = "version=" + version + "&app_key=YOUR_APP_KEY&img=" + url + "&img_type=URL&platform=PC&time_stamp=" + ImageManager._instance.time_stamp + "&upload_time=" + ImageManager._instance.upload_time;
        WWW www = new WWW(CommonData.OCRPrintURL, Encoding.UTF8.GetBytes(requestdata), headers);
        yield return www;
        CommonData.WriteIntoTxt("OCR识别结果：" + www.text);
        // On a network error the flag is raised and the coroutine ends before CanIdentifyNext and
        // the queue checks below run.
        if (www.error != null)
        {
            UpdateManager.NotNetWork = true;
            yield break;
        }

        JsonData reply = JsonMapper.ToObject(www.text);
        // A non-zero code skips saving and display but still reaches the queue steps below.
        if ((int)reply["code"] == 0)
        {
            JsonData lines = reply["data"]["content"];
            JsonData pictures = reply["data"]["pictures"];
            Result result = new Result();
            string[] texts = new string[lines.Count];
            for (int i = 0; i < lines.Count; i++)
            {
                texts[i] = lines[i].ToString();
            }
            // The lines of data.content are joined with newlines, so lines a and b give a, a
            // newline, then b.
            result.text = string.Join("\n", texts);
            result.imageDetail = pictures.ToJson();
            result.PicRealIndex = new int[pictures.Count];
            result.PicRealPos_X = new int[pictures.Count];
            result.textures = new Texture2D[pictures.Count];

            //从原图截取图片（图片坐标y从上往下，Texture2D从下往上）
            Texture2D page = new Texture2D(2, 2);
            page.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/Item" + id + ".png"));
            //图片在原图中的x按比例换算到文本区宽度内
            float areaWidth = ImageManager._instance.TextField.transform.parent.GetComponent<RectTransform>().sizeDelta.x;
            for (int i = 0; i < pictures.Count; i++)
            {
                int x = (int)pictures[i]["x"];
                int y = (int)pictures[i]["y"];
                int width = (int)pictures[i]["width"];
                int height = (int)pictures[i]["height"];
                result.PicRealIndex[i] = (int)pictures[i]["index"];
                // Scales page pixels to text-area units, e.g. x 500 on a 1000-pixel-wide page with
                // a 600-wide area gives 300.
                result.PicRealPos_X[i] = (int)(x * areaWidth / page.width);
                Texture2D tex = new Texture2D(width, height);
                // GetPixels counts rows from the bottom, so the top-based y is flipped: on a page
                // 1000 high, y 100 with height 200 starts at row 700.
                tex.SetPixels(page.GetPixels(x, page.height - y - height, width, height));
                tex.Apply();
                result.textures[i] = tex;
            }

            // The result goes both to the file cache and to the edit dictionary, so selecting the
            // item later shows it without another request.
            FileManager.Instance().WriteOCRDataToFile(id, result);
            ImageManager._instance.OCRIdentifyEditDic[id] = result;
            // Redraws only when this item is the one shown; list items are named Item_{id}.
            if (ImageManager._instance.selectImageItemIndex == "Item_" + id)
            {
                ShowResult(result);
            }
        }

        //识别下一张
        FirstPageManager._instance.CanIdentifyNext = true;
        // Setting CanIdentifyNext lets the next queued page be sent. Once the queue is empty, the
        // counters, the recognized set and the click lock are reset, the buttons are re-enabled
        // and the progress slider is hidden.
        if (FirstPageManager._instance.ToIdentifyItem.Count == 0)
        {
            FirstPageManager._instance.hasIdentifyCount = 0;
            FirstPageManager._instance.hasIdentifyItem.Clear();
            FirstPageManager._instance.toIdentifyCount = 0;
            FirstPageManager._instance.NotClickToOCR = false;
            ButtonManager.Instance().SetInteractableAfterOCR();
            SecondPageManager._instance.slider.SetActive(false);
        }
    }
    #endregion
}
