/*
 * Gives hover feedback chosen by the GameObject's name. Rotate, page and delete buttons show their
 * first child only while hovered. "pic" toggles ImageManager's ToScale flag, and "Screen" hides
 * the formula list at start. The cursor switches to mouseTextures[1] on enter and back to
 * mouseTextures[0] on exit, so the array needs at least two entries.
 */
using Assets.Scripts.CommonData;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class OnHoverButton : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private GameObject obj;
    public Texture2D [] mouseTextures;

    private GameObject formulaList;


    // Use this for initialization

    public float timer;


    void Start()
    {

        if (transform.name == "RotateRight" || transform.name == "RotateLeft" || transform.name == "lastPage" || transform.name == "nextPage" || transform.name=="Delete") {
            // obj is only assigned for these names. The enter and exit handlers use the same name
            // test, so they never touch an unassigned obj.
            obj = transform.GetChild(0).gameObject;
            obj.SetActive(false);
        }
        if(transform.name == "Screen")
        {
            // The formula list is found two levels up, under List/formulaList.
            formulaList= transform.parent.parent.Find("List/formulaList").gameObject;
            formulaList.SetActive(false);
        }

        // Each instance resets the cursor to the default texture when it starts, with the hotspot
        // at the top-left corner.
        Cursor.SetCursor(mouseTextures[0], new Vector2(0,0), CursorMode.Auto);


    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (transform.name == "RotateRight" || transform.name == "RotateLeft" || transform.name == "lastPage" || transform.name == "nextPage" || transform.name == "Delete") {
            obj.SetActive(true);
        }
        if(transform.name == "pic")
        {
            ImageManager._instance.ToScale = true;
        }
        Cursor.SetCursor(mouseTextures[1], new Vector2(0, 0), CursorMode.Auto);
    
    }

    public void OnPointerExit(PointerEventData eventData)
    {

        if (transform.name == "RotateRight" || transform.name == "RotateLeft" || transform.name == "lastPage" || transform.name == "nextPage" || transform.name == "Delete") {
            obj.SetActive(false);
        }
        if (transform.name == "pic")
        {
            ImageManager._instance.ToScale = false;
        }
        Cursor.SetCursor(mouseTextures[0], new Vector2(0, 0), CursorMode.Auto);
    }
    // Update is called once per frame
    void Update()
    {



    }

  

   



    public void OnPointerDown(PointerEventData eventData)
    {
      

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        


    }
}
