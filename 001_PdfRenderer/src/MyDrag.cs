/*
 * Drags a UI element with the pointer, keeping the spot where it was grabbed, and clamps its
 * anchored position to limits read from four marker transforms. Awake finds the canvas tagged
 * "UI", this element's RectTransform and the markers minX, maxX, minY and maxY under a fixed panel
 * path. If any of these is missing, Awake throws. OnPointerDown stores the offset between element
 * and pointer in canvas-local space. OnDrag adds that offset to each new pointer point. Releasing
 * the pointer or ending the drag resets the offset to zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MyDrag : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler,
    IEndDragHandler {

    /// <summary>
    /// Public, but Awake overwrites it with the RectTransform of the tagged UI root, so a value set
    /// in the Inspector is not kept.
    /// </summary>
    public RectTransform canvas;

    private RectTransform imgRect;
    private Vector2 offset = new Vector2();


    private RectTransform searchAndFormulaPanelToGetPos;


   
    int x_pos1;
    int x_pos2;

    int y_pos1;
    int y_pos2;

    RectTransform minX;
    RectTransform maxX;

    RectTransform minY;
    RectTransform maxY;

    float minWidth;
    float maxWidth;

    float minHeight;
    float maxHeight;

    private void Awake()
    {
        var uiRoot = GameObject.FindGameObjectWithTag("UI").transform;
        canvas = uiRoot.GetComponent<RectTransform>();
        imgRect = GetComponent<RectTransform>();
        searchAndFormulaPanelToGetPos = uiRoot.Find("Panel/searchAndFormulaPanelToGetPos").GetComponent<RectTransform>();

         minX = searchAndFormulaPanelToGetPos.transform.Find("minX").GetComponent<RectTransform>();
         maxX = searchAndFormulaPanelToGetPos.transform.Find("maxX").GetComponent<RectTransform>();
         minY = searchAndFormulaPanelToGetPos.transform.Find("minY").GetComponent<RectTransform>();
         maxY = searchAndFormulaPanelToGetPos.transform.Find("maxY").GetComponent<RectTransform>();
    }

    // Use this for initialization
    void Start() {

    }

    public void OnPointerDown(PointerEventData eventData) {
        // The cursor stays confined to the window while the pointer is pressed. OnPointerUp
        // releases it.
        Cursor.lockState = CursorLockMode.Confined;
        Vector2 localPoint = eventData.position;
        Vector2 point = new Vector2();

        //把相机屏幕坐标转换为UGUI的局部坐标
        bool isRect = RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, localPoint, eventData.enterEventCamera, out point);
        // The offset is only updated when the conversion succeeds. Otherwise the previous offset
        // stays in use, which is zero after a release.
        if (isRect) {
            //计算鼠标落下的时候相对于按钮的偏移值.
             offset = imgRect.anchoredPosition - point;
        }
    }

    public void OnDrag(PointerEventData eventData) {
        Vector2 localPoint = eventData.position;
        Vector2 point = new Vector2();

        //把相机屏幕坐标转换为UGUI的局部坐标.
        bool isRect = RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, localPoint, eventData.enterEventCamera, out point);
        if (isRect)
        {
            // The limits are reread on every drag event, so moving the markers at runtime changes
            // them. They are truncated to int: a marker at x 10.7 gives a limit of 10.
            x_pos1 = (int)minX.transform.localPosition.x;
             x_pos2 = (int)maxX.transform.localPosition.x;

             y_pos1 = (int)minY.transform.localPosition.y;
             y_pos2 = (int)maxY.transform.localPosition.y;

            //设置按钮的坐标到鼠标相机坐标的位置加上偏移值.
            imgRect.anchoredPosition = offset + point;

            //防止按钮超出屏幕
            Vector2 anchorpos = new Vector2(Mathf.Clamp(imgRect.anchoredPosition.x,
                x_pos1, x_pos2),
                Mathf.Clamp(imgRect.anchoredPosition.y,
                y_pos1, y_pos2));
            imgRect.anchoredPosition = anchorpos;
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        Cursor.lockState = CursorLockMode.None;
        offset = Vector2.zero;
    }

    public void OnEndDrag(PointerEventData eventData) {
        offset = Vector2.zero;
    }
}
