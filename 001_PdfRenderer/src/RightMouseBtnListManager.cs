/*
 * Wires a menu object whose four buttons act on the item named by
 * SecondPageManager.rightMouseBtnToDelete and then destroy SecondPageManager.RightMouseButtonlist.
 * Awake looks up the buttons by child name. Start sets the delete buttons' interactivity once and
 * adds the listeners. Rotations send a tracking event and call ImageRotate. Deletions fill
 * itemToDelete and pass it to SureToDelete.
 */
using Assets.Scripts.CommonData;
using LitJson;
using System;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

public class RightMouseBtnListManager : MonoBehaviour
{

    public Button RightMouseButtonList_leftRotateBtn;
    public Button RightMouseButtonList_rightRotateBtn;
    public Button RightMouseButtonList_deleteBtn;
    public Button RightMouseButtonList_deleteAllBtn;

    private void Awake()
    {
        RightMouseButtonList_leftRotateBtn = transform.Find("leftRotateBtn").GetComponent<Button>();
        RightMouseButtonList_rightRotateBtn = transform.Find("rightRotateBtn").GetComponent<Button>();
        RightMouseButtonList_deleteBtn = transform.Find("deleteBtn").GetComponent<Button>();
        RightMouseButtonList_deleteAllBtn = transform.Find("deleteAllBtn").GetComponent<Button>();
    }

    // Use this for initialization
    void Start()
    {
        // Checked only once, at Start. For example, with the slider visible and stopRecognizeFile
        // false, both delete buttons stay disabled for this menu's lifetime, while the rotate
        // buttons remain usable.
        if(SecondPageManager._instance.slider.activeInHierarchy == true && SecondPageManager._instance.stopRecognizeFile == false)
        {
            RightMouseButtonList_deleteBtn.interactable = false;
            RightMouseButtonList_deleteAllBtn.interactable = false;
        }
        else
        {
            RightMouseButtonList_deleteBtn.interactable = true;
            RightMouseButtonList_deleteAllBtn.interactable = true;
        }


        RightMouseButtonList_leftRotateBtn.onClick.AddListener(delegate
        {

            LoadManager._instance.AddBuryingPoint("RightMouseBtn_LeftRotate");//埋点
            // Passing false here and true in the right-rotate listener selects the rotation
            // direction.
            SecondPageManager._instance.ImageRotate(false, SecondPageManager._instance.rightMouseBtnToDelete);
            Destroy(SecondPageManager._instance.RightMouseButtonlist);
        });
        RightMouseButtonList_rightRotateBtn.onClick.AddListener(delegate
        {
            LoadManager._instance.AddBuryingPoint("RightMouseBtn_RightRotate");//埋点
            SecondPageManager._instance.ImageRotate(true, SecondPageManager._instance.rightMouseBtnToDelete);
            Destroy(SecondPageManager._instance.RightMouseButtonlist);
        });
        RightMouseButtonList_deleteBtn.onClick.AddListener(delegate
        {
            Debug.Log("delete");

            // Adds the name of the single clicked item, and the count is logged before
            // SureToDelete runs.
            SecondPageManager._instance.itemToDelete.Add(SecondPageManager._instance.rightMouseBtnToDelete);                                  
            Debug.Log("要移出个数：" + SecondPageManager._instance.itemToDelete.Count);

            SecondPageManager._instance.SureToDelete();
            Destroy(SecondPageManager._instance.RightMouseButtonlist);
        });
        RightMouseButtonList_deleteAllBtn.onClick.AddListener(delegate
        {

            // Every child of content is added by name, on top of whatever itemToDelete already
            // holds.
            foreach (Transform item in SecondPageManager._instance.content)
            {
                SecondPageManager._instance.itemToDelete.Add(item.name);
            }
            Debug.Log("要移出个数：" + SecondPageManager._instance.itemToDelete.Count);
            SecondPageManager._instance.SureToDelete();
            Destroy(SecondPageManager._instance.RightMouseButtonlist);
        });
    }
     
}
