/*
 * Switches list backgrounds on hover. "Open" and "save" show histories_bg and hide putoutbg, and
 * "PutOut" does the reverse. Leaving any of these sets ImageManager's ListCanHide flag, and
 * entering clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class OnHoverListItemBtn : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
   
    // Use this for initialization
    void Start()
    {
    }




    public void OnPointerEnter(PointerEventData eventData)
    {
        if (transform.name == "Open" ||transform.name == "save")
        {
            transform.parent.parent.Find("histories_bg").gameObject.SetActive(true);
            transform.parent.parent.Find("putoutbg").gameObject.SetActive(false);
        }

        // This is a separate if/else, so "Open" and "save" also reach the else branch. As a
        // result, every name clears ListCanHide.
        if (transform.name == "PutOut")
        {
            transform.parent.parent.Find("histories_bg").gameObject.SetActive(false);
            transform.parent.parent.Find("putoutbg").gameObject.SetActive(true);
            ImageManager._instance.ListCanHide = false;
        }

        else
        {
            ImageManager._instance.ListCanHide = false;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ImageManager._instance.ListCanHide = true;
    }
}
