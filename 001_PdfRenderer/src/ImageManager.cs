/*
 * Keeps the OCR editing state for the main page as a scene singleton. Awake publishes the
 * instance, and Init finds the UI by fixed hierarchy paths, clears the result InputField and
 * attaches a listener that records undo history. Each user edit pushes the text, without red color
 * tags, onto RevokeStack and clears ReStoreStack. UpdateDetail then rebuilds ImageDetail from the
 * text lines plus "Pictures" placeholders at the positions in PicRealIndex. The Update*Data
 * methods drop one entry from the parallel picture arrays, and ScaleTexture resamples a texture to
 * a new size. Other managers read and write the public fields directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;
using LitJson;

public class ImageManager : MonoBehaviour
{

	#region 变量

	/// <summary>
	/// 单例
	/// </summary>
	public static ImageManager _instance;

	/// <summary>
	/// 主界面父物体
	/// </summary>
	public GameObject UIRoot;
	/// <summary>
	/// 左上角小图
	/// </summary>
	public Image smallImage;
	/// <summary>
	/// 选中的要展示的大图
	/// </summary>
	public Image toShowImage;
	/// <summary>
	/// 要ocr识别的图
	/// </summary>
	public Texture2D toOCRImage;
	/// <summary>
	/// 小图的RectTransform
	/// </summary>
	public RectTransform smallImage_Content;
	/// <summary>
	/// OCR识别后的文字
	/// </summary>
	public InputField TextField;
	/// <summary>
	/// Toast界面,进度条等
	/// </summary>
	public GameObject MaskToast;
	/// <summary>
	/// 要放置文件图片的容器
	/// </summary>
	public GameObject fileImage;
	/// <summary>
	/// 图片的位置信息数组,存储的目前是左上右下四个点的信息
	/// </summary>
	public int[,] picLoc;

	/// <summary>
	/// 选中的文本
	/// </summary>
	public string SelectText;

	/// <summary>
	/// 已经abstructed过的图片列表
	/// </summary>
	public Dictionary<int, Result> OCRIdentifyEditDic = new Dictionary<int, Result>();

	/// <summary>
	/// 处理过的图片
	/// </summary>
	public Dictionary<int, byte[]> imageDicByte = new Dictionary<int, byte[]>();


	/// <summary>
	/// 选中图片结果在所有图片结果中的位置
	/// </summary>
	public int SelectPicNum = -1;

	/// <summary>
	/// 插入的图片在最终文本中的位置
	/// </summary>
	public int[] PicRealIndex;

	/// <summary>
	/// 插入的图片在单行位置
	/// </summary>
	public int[] PicRealPos_X;

	/// <summary>
	/// 要在InputField中显示的图片Texture
	/// </summary>
	public Texture2D[] subTexture;

	/// <summary>
	/// 要在InputField中显示的图片Texture个数
	/// </summary>
	public int subPicCount;

	/// <summary>
	/// 存储要在编辑部分显示的图片类型
	/// </summary>
	public List<byte[]> SubPic = new List<byte[]>();

	/// <summary>
	/// 存储要在编辑部分显示的图片详情
	/// </summary>
	public List<string> ImageDetail = new List<string>();

	/// <summary>
	/// 上一页图片按钮的下标
	/// </summary>
	public int lastPageIndex = -1;

	/// <summary>
	/// 下一页图片按钮的下标
	/// </summary>
	public int nextPageIndex = -1;

	/// <summary>
	/// 是否停止识别
	/// </summary>
	public bool StopButOCR;

	/// <summary>
	/// 插入图片时的时间戳
	/// </summary>
	public string upload_time;
    /// <summary>
    /// ocr识别的时间戳
    /// </summary>
    public string time_stamp;

    private int count;

    private float timer;
	/// <summary>
	/// 是否执行完文本识别（保证未执行完文本识别前无法修改文本）
	/// </summary>
	public bool ImageToTextFinish;

	/// <summary>
	/// 判断是否是PDF文件
	/// </summary>
	public bool isPDF;
    /// <summary>
    /// 判断图片是否正在缩放
    /// </summary>
    public bool ToScale;
    /// <summary>
    /// 选中的图片item的下标（图片小图的下标从8开始）
    /// </summary>
    public string selectImageItemIndex = string.Empty;

	/// <summary>
	/// 选中的图片路径
	/// </summary>
	public string selectImagePath = string.Empty;

    /// <summary>
    /// 恢复栈
    /// </summary>
    public Stack<string> RevokeStack = new Stack<string>();

    /// <summary>
    /// 操作栈
    /// </summary>
    public Stack<string> ReStoreStack = new Stack<string>();
    /// <summary>
    /// 判断是否是需要上报文本的删除（如果是通过恢复和退回按钮则不需要）
    /// </summary>
    public bool ReportOperation = true;

    /// <summary>
    /// 图片列表
    /// </summary>
    public Queue<GameObject> fileImages = new Queue<GameObject>();

    /// <summary>
    /// 是否可以隐藏ImageList
    /// </summary>
    public bool ListCanHide = true;
    #endregion


    #region 流程
    /// <summary>
    /// Each Awake overwrites _instance, so other classes see the last component that woke.
    /// </summary>
    private void Awake()
	{
		_instance = this;
		Init();
	}
	void Start()
	{
	}
	void Init()
	{
		// Needs an object tagged "UI" containing these exact child paths. If one is missing, Find
		// returns null and the GetComponent call after it throws.
		UIRoot = GameObject.FindGameObjectWithTag("UI");
        //获取小图容器Content 后续使用
        smallImage = UIRoot.transform.Find("Panel/MainPage/Middle/SmallPanel/Scroll View/Viewport/Content/pic").GetComponent<Image>();
		smallImage_Content = smallImage.transform.parent.GetComponent<RectTransform>();
		TextField = UIRoot.transform.Find("Panel/MainPage/Middle/RightPanel/Scroll View/Viewport/Content/InputField").GetComponent<InputField>();
        //在OCR之后存储UI改变时的事件
        TextField.text = string.Empty;
        ReportOperation = true;
		// The text was cleared before this listener was added, so that reset records no undo
		// entry.
		TextField.onValueChanged.AddListener((a) =>
		{
			// Changes are ignored until ImageToTextFinish is set, so text filled in by recognition
			// is not recorded.
			if (ImageToTextFinish)
			{
                // A false ReportOperation swallows exactly one change and then resets the flag to
                // true, so the edit after it is recorded again.
                if (!ReportOperation)
                {
                    ReportOperation = true;
                    return;
                }
                
                if (ReportOperation)
                {
                    // A new user edit makes the redo history invalid, so ReStoreStack is emptied
                    // and both restore buttons are disabled.
                    ReStoreStack.Clear();
                    SecondPageManager._instance.RestoreBtn.interactable = false;
                    ButtonManager.Instance().Setinteractable(SecondPageManager._instance.editList_RestoreBtn, false);
                    // A pending lastStr from SecondPageManager is pushed before the current text,
                    // so it sits just below the new entry.
                    if (SecondPageManager._instance.lastStr != string.Empty)
                    {
                        RevokeStack.Push(SecondPageManager._instance.lastStr);
                        SecondPageManager._instance.lastStr = string.Empty;
                    }
                    
                    string str = TextField.text;
                    // Highlight markup is stripped so the history holds plain text. For example,
                    // "a<color=red>b</color>" is stored as "ab".
                    if (TextField.text.Contains("<color=red>"))
                    {
                        str = str.Replace("<color=red>", string.Empty);
                        str = str.Replace("</color>", string.Empty);
                    }
                  
                    // If the stripped text equals the top of the stack, for example when only
                    // color tags changed, nothing is pushed. The method then returns before
                    // UpdateDetail and the resize run.
                    if (RevokeStack.Count > 0 && str == RevokeStack.Peek())
                    {
                        return;
                    }

                    RevokeStack.Push(str);
                    Debug.Log("RevokeStack.Push=>" + str);
                    if (RevokeStack.Count > 0)
                    {
                        ButtonManager.Instance().Setinteractable(SecondPageManager._instance.editList_RevokeBtn, true);
                        SecondPageManager._instance.RevokeBtn.interactable = true;
                    }
                }
                // Runs first so that the height below uses the new lines. The height is 30 per
                // ImageDetail entry plus 390, so five entries give 540.
                UpdateDetail();
                //更新识别文字区高度
                TextField.transform.parent.GetComponent<RectTransform>().sizeDelta
                        = new Vector2(TextField.transform.parent.GetComponent<RectTransform>().sizeDelta.x, (ImageDetail.Count * 30) + 90 + 300);
                
            }
		});

		MaskToast = UIRoot.transform.Find("Panel/ToastMask").gameObject;
		MaskToast.SetActive(false);

		//初始化必要的数据

		fileImage = new GameObject();
		// A hidden template object with a RectTransform and an Image, built at runtime.
		fileImage.AddComponent<RectTransform>();
		fileImage.AddComponent<Image>();
		fileImage.SetActive(false);
	}

	private void Update()
	{
	}
    #endregion

    #region 存储图片在Text中的位置信息，更新文本区了数据
    //更新文本区，根据位置信息
    public void UpdateDetail()
	{
        //将文本区文本提取出来，以\n截断，存储到List
		ImageDetail.Clear();
		char[] charS = { '\n' };
		// An empty field yields no text lines, so ImageDetail then holds only placeholders.
		if (TextField.text != string.Empty)
		{
			string[] Details = TextField.text.Split(charS);
			for (int i = 0; i < Details.Length; i++)
			{
				ImageDetail.Add(Details[i]);
			}
		}
		// PicRealIndex must be set before this runs, because reading Length on a null array
		// throws.
		Debug.Log(PicRealIndex.Length);
		// Walking from the last index down keeps each position relative to the original lines when
		// PicRealIndex is ascending. Lines [a,b,c] with [1,2] become [a,b,P,c] and then
		// [a,P,b,P,c].
		for (int i = PicRealIndex.Length - 1; i >= 0; i--)
		{
			// An index at or past the end appends the placeholder instead. With three lines, index
			// 5 just adds "Pictures" at the end.
			if (PicRealIndex[i] < ImageDetail.Count)
				ImageDetail.Insert(PicRealIndex[i], "Pictures");
			else
				ImageDetail.Add("Pictures");

		}
    }
	#endregion

	#region 操作图片列表时的处理
	/// <summary>
	/// Rebuilds the PicRealIndex field without the entry at deleteIndex; for example, [4,7,9] with
	/// deleteIndex 1 gives [4,9]. The parameter hides the field, which is why this.PicRealIndex is
	/// used.
	/// </summary>
	public void UpdatePicRealIndexData(int[] PicRealIndex, int deleteIndex)
	{
		List<int> leftData = new List<int>();
		for (int i = 0; i < PicRealIndex.Length; i++)
		{
			if (i != deleteIndex)
			{
				leftData.Add(PicRealIndex[i]);
			}
		}
        Debug.Log(leftData.Count);
        // The new array is one shorter than the input, so deleteIndex must be a valid index of a
        // non-empty array. Otherwise the allocation or the copy throws.
        this.PicRealIndex = new int[PicRealIndex.Length - 1];
		for (int i = 0; i < leftData.Count; i++)
		{
			this.PicRealIndex[i] = leftData[i];
		}
	}

	/// <summary>
	/// Performs the same removal for PicRealPos_X. Use the same deleteIndex as
	/// UpdatePicRealIndexData so the parallel arrays stay aligned.
	/// </summary>
	public void UpdatePicRealPos_XData(int[] PicRealPos_x, int deleteIndex)
	{
		List<int> leftData = new List<int>();
		for (int i = 0; i < PicRealPos_x.Length; i++)
		{
			if (i != deleteIndex)
			{
				leftData.Add(PicRealPos_x[i]);
			}
		}
		PicRealPos_X = new int[PicRealPos_x.Length - 1];
		for (int i = 0; i < leftData.Count; i++)
		{
			PicRealPos_X[i] = leftData[i];
		}
	}

	/// <summary>
	/// Performs the same removal for subTexture. The dropped Texture2D is not destroyed here.
	/// </summary>
	public void UpdatePicTexture(Texture2D[] PicTexture, int deleteIndex)
	{
		List<Texture2D> leftTexture = new List<Texture2D>();
		for (int i = 0; i < PicTexture.Length; i++)
		{
			if (i != deleteIndex)
			{
				leftTexture.Add(PicTexture[i]);
			}
		}
		subTexture = new Texture2D[PicTexture.Length - 1];
		for (int i = 0; i < leftTexture.Count; i++)
		{
			subTexture[i] = leftTexture[i];
		}
	}
	#endregion

	#region 压缩图片大小

	/// <summary>
	/// Builds a new texture without mipmaps, in source's format, by bilinear sampling. The source
	/// must be readable, and the caller owns the result.
	/// </summary>
	public Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
	{
		Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, false);
		for (int i = 0; i < result.height; i++)
		{
			for (int j = 0; j < result.width; j++)
			{
				// Samples use u = j/width and v = i/height, so a 2x2 target reads u and v at 0 and
				// 0.5. The last row and column never sample coordinate 1.
				Color newColor = source.GetPixelBilinear((float)j / result.width, (float)i / result.height);
				result.SetPixel(j, i, newColor);
			}
		}
		result.Apply();
		return result;

	}
	#endregion
}
