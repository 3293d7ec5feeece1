/*
 * Lets a UI image in the edit area be selected by mouse click, deleted with Delete or Backspace,
 * and dragged inside its parent. Selection depends on a physics raycast whose hit collider has
 * this object's name, and a selected image is tinted. The image's sibling position minus 3 is the
 * index into ImageManager's per-picture lists. Dragging writes a row and an x position into those
 * lists. Deleting passes the same index to the manager's update methods and then refreshes the
 * panel.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UnityEvent carrying a string, serializable so it can be set in the Inspector.
/// </summary>
[System.Serializable]
public class TEXInputChangeEvent_TAL : UnityEngine.Events.UnityEvent<string>
{
}

public class ImageEdit : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{

    private int index = 0;
    /// <summary>
    /// 是否精准拖拽
    /// </summary>
    [Header("是否精准拖拽")]
    bool m_isPrecision = true;
 
    private Vector3 m_offset;
    private RectTransform m_rt;
    private RectTransform parent;

    bool Select = false;
    private void Start()
    {
        m_rt = gameObject.GetComponent<RectTransform>();
        parent = transform.parent.GetComponent<RectTransform>();
        // The name must be at least four characters followed by an integer, or int.Parse throws.
        index = int.Parse(name.Substring(4));
    }

    private void Update()
    {

        // Every instance runs this on each click, so clicking one image clears the selection of
        // all the others.
        if (Input.GetMouseButtonDown(0))
        {
            //鼠标点击  鼠标位置转射线
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            //射线检测
            if (Physics.Raycast(ray, out hit))
            {
                //判断是否点中当前的 物体
                if (hit.collider.transform.name == name)
                {
                    Select = true;
                   
                    GetComponent<Image>().color = new Color(0.84f, 0.88f, 1 , 1) ; //显示状态栏的高亮 
                }
                else
                {
                    Select = false;
                    GetComponent<Image>().color = Color.white;
                }
            }
            else
            {
                Select = false;   //鼠标点击了第二次 将之前选中的物体置为false
                GetComponent<Image>().color = Color.white;
            }
        }
        if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
        {
            if (Select)
            {
                // Destroy is deferred to the end of the frame, so the loop below still finds this
                // object among its parent's children.
                Destroy(gameObject);
                // Turns the text field back on, since OnPointerEnter turned it off while the
                // pointer was over this image.
                ImageManager._instance.TextField.interactable =true;
               
                ImageManager._instance. subPicCount--;

               

                for (int i = 0; i < transform.parent.childCount; i++)
                {
                    if (transform.parent.GetChild(i).name == name)
                    {
                        // The first three children are skipped, so the sixth child (i = 5) maps to
                        // index 2.
                        index = (i - 3);  //编辑区下标
                        break;
                    }
                }

                // The same index is passed to all three calls and to SubPic.RemoveAt, so the
                // manager's lists are updated at one position.
                ImageManager._instance.UpdatePicRealIndexData(ImageManager._instance.PicRealIndex, index);
                ImageManager._instance.UpdatePicRealPos_XData(ImageManager._instance.PicRealPos_X, index);
                ImageManager._instance.UpdatePicTexture(ImageManager._instance.subTexture, index);


                ImageManager._instance.SubPic.RemoveAt(index);
                ImageManager._instance.UpdateDetail();  //更新面板
            }
        }
    }

   
    /// <summary>
    /// 缩小图片
    /// </summary>
    void ToSmall()
    {
        // The check runs before the step, so the smallest scale is about 0.4.
        if (m_rt.localScale.x >= 0.5f)
        {
            m_rt.localScale -= new Vector3(0.1f, 0.1f, 0.1f);
        }

    }
    /// <summary>
    /// 放大图片
    /// </summary>
    void ToLarge()
    {
        // The largest scale is about 1.6.
        if (m_rt.localScale.x <= 1.5f)
        {
            m_rt.localScale += new Vector3(0.1f, 0.1f, 0.1f);
        }

    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_isPrecision)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(m_rt, eventData.position, eventData.pressEventCamera, out Vector3 globalMousePos);
            // Stores the gap between the pivot and the grab point, so the image doesn't jump to
            // the pointer.
            m_offset = transform.position - globalMousePos;
        }
        else
        {
            m_offset = Vector3.zero;
        }

        SetDraggedPosition(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        SetDraggedPosition(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        SetDraggedPosition(eventData); //确定最终位置

    }



    public void OnPointerEnter(PointerEventData eventData)
    {
        ImageManager._instance.TextField.interactable = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ImageManager._instance.TextField.interactable = true;
    }

    private void SetDraggedPosition(PointerEventData eventData)
    {
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_rt, eventData.position, eventData.pressEventCamera, out Vector3 globalMousePos))
        {
            m_rt.position = globalMousePos + m_offset;
            // Keeps x in the range 0 to the parent width and y in the range minus the parent
            // height to 0.
            m_rt.anchoredPosition3D = new Vector3(Mathf.Clamp(m_rt.anchoredPosition3D.x, 0, parent.sizeDelta.x), Mathf.Clamp(m_rt.anchoredPosition3D.y, -parent.sizeDelta.y, 0), m_rt.anchoredPosition3D.z);

            //拖拽结束更新真实位置
            for (int i = 0; i < transform.parent.childCount; i++)
            {
                if (transform.parent.GetChild(i).name == name)
                {
                    index = (i - 3);  //编辑区下标
                    break;
                }
            }
            // The cast applies to y before the integer division. For example, y = -50 gives -50 /
            // -21 = 2, and the result is clamped to 0..1000.
            ImageManager._instance.PicRealIndex[index] = Mathf.Clamp((int)m_rt.localPosition.y / (-21), 0, 1000);
            ImageManager._instance.PicRealPos_X[index] = (int)m_rt.anchoredPosition3D.x;

        }
    }
}
