/*
 * A history-list entry that, when clicked, queues the file at its public path for recognition. If
 * the file no longer exists, it shows a "file does not exist" toast instead. Start adds the
 * listener to the Button on the same object. Clicks are ignored while the shared success toast is
 * visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnClickHistoryItem : MonoBehaviour
{

    public Button button;
    public string path = string.Empty;
    // Use this for initialization
    void Start()
    {
        button = transform.GetComponent<Button>();
        button.onClick.AddListener(delegate {

            if (FirstPageManager._instance.successToast.activeInHierarchy == false)
            {


                System.IO.FileInfo file = new System.IO.FileInfo(path);
                if (file.Exists)
                {
                    SecondPageManager._instance.stopRecognizeFile = false;
                    SecondPageManager._instance.stopOrContinueRecognizeText.text = "暂停";
                    FirstPageManager._instance.NotClickToOCR = true;
                    ButtonManager.Instance().SetinteractableInOCRProgress(false);
                    SecondPageManager._instance.lastList.SetActive(false);
                    // When the slider is hidden, the counters, the identified-item list and the
                    // page label are reset before queuing. When it is shown, the file is simply
                    // appended to the running queue.
                    if (SecondPageManager._instance.slider.activeInHierarchy == false)
                    {
                        FirstPageManager._instance.first = true;
                        FirstPageManager._instance.GetFile = true;
                        FirstPageManager._instance.hasIdentifyCount = 0;
                        FirstPageManager._instance.hasIdentifyItem.Clear();
                        FirstPageManager._instance.toIdentifyCount = 0;
                        SecondPageManager._instance.sliderValuePage.text = "1/1";

                    }
                    FirstPageManager._instance.selectFilePath.Enqueue("file:///" + path);
                    CountManager._instance.AddHistoryList(path);
                    
                }
                else
                {
                    Debug.Log("文件不存在");
                    FirstPageManager._instance.successToast.transform.Find("Text").GetComponent<Text>().text = "文件不存在！";
                    // The coroutine runs on this component, and the toast text is replaced before
                    // it starts.
                    StartCoroutine(FirstPageManager._instance.ShowCodeToast(FirstPageManager._instance.successToast));
                }
                

            }
        });
    }

    // Update is called once per frame
    void Update()
    {

    }


}
