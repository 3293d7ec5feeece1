/*
 * A Unity component that tweens a cube along x when it starts. It also has a coroutine that posts
 * one quiz item as JSON to a web API. Two helpers log, for each pair of adjacent characters in a
 * string, whether both count as Chinese. Body and Data are the shapes LitJson serializes for that
 * request.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Text;
using System.Collections.Generic;
using UnityEngine.UI;

public class NewBehaviourScript : MonoBehaviour
{
    public GameObject parent;
    public GameObject child;
    public Text lastText;
    public Text targetText;
    private string access_token;
    public GameObject cube;
    private string str = "[问题12]:相邻的都是汉字吗？";

    void Start()
    {
        // iTween.Hash takes alternating key/value pairs, so here the cube moves to x = 500 over 5
        // seconds.
        iTween.MoveTo(cube, iTween.Hash("x", 500, "time", 5));

    }
    /// <summary>
    /// Must run through StartCoroutine, because the yield on the WWW suspends it until the response
    /// arrives; the response text is logged only when there is no error.
    /// </summary>
    IEnumerator Correct_Item()
    {
        Body body = new Body();
        body.data = new List<Data>();
        Data data = new Data();

        data.id = "100651";
        data.item = "下列不属于墨子思想的是()";
        data.analytic = "“克已复礼”是孔子思想";
        data.materialContent = "null";
        data.answer = new List<string>();
        data.answer.Add("D");
        data.option = new List<string>();
        data.option.Add("A");
        data.option.Add("B");
        data.option.Add("C");
        data.option.Add("D");
        data.subject = 1;
        body.data.Add(data);
        string requestdata = JsonMapper.ToJson(body);
        Debug.Log(requestdata);
        byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(requestdata);
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("Content-Type", "application/json");

        WWW www = new WWW("http://openapi.example/v1/api/nlp/nlp/correct_item?app_key=" + CommonData.app_key.Replace("44","4"), postBytes, header);
        yield return www;
        if (www.isDone)
        {
            if (www.error == null)
            {
                Debug.Log(www.text);
            }
        }
    }

    /// <summary>
    /// Any character above 127 counts as Chinese, so non-ASCII punctuation passes too: the pair
    /// "题？" passes, while in "a汉" the 'a' is 97 and the pair fails. Strings shorter than two
    /// characters log nothing.
    /// </summary>
    void IsChineseCharacterMethod1(string str)
    {
        for (int i = 1; i < str.Length; i++)
        {
            if (str[i - 1] > 127 && str[i] > 127)
            {
                Debug.Log("\"" + str[i - 1] + "\"与\"" + str[i] + "\"相邻，都是汉字");
            }
            else
            {
                Debug.Log("\"" + str[i - 1] + "\"与\"" + str[i] + "\"相邻，但不都是汉字");
            }
        }
    }
    /// <summary>
    /// Checks the 0x4E00–0x9FFF range instead, so a pair ending in the full-width '？' (0xFF1F)
    /// fails here even though it passes the first method.
    /// </summary>
    void IsChineseCharacterMethod2(string str)
    {
        for (int i = 1; i < str.Length; i++)
        {
            if (str[i - 1] >= 0x4e00 && str[i - 1] <= 0x9FFF && str[i] >= 0x4e00 && str[i] <= 0x9FFF)
            {
                Debug.Log("\"" + str[i - 1] + "\"与\"" + str[i] + "\"相邻，都是汉字");
            }
            else
            {
                Debug.Log("\"" + str[i - 1] + "\"与\"" + str[i] + "\"相邻，但不都是汉字");
            }
        }
    }

    void Update()
    {
     
    }
    
    class Body
    {
        public List<Data> data;
    }

    class Data
    {
        /// <summary>
        /// Strings default to empty, so unset ones serialize as "" rather than null, while the two
        /// lists stay null until assigned.
        /// </summary>
        public string id = string.Empty;
        public string item = string.Empty;
        public string analytic = string.Empty;
        public string materialContent = string.Empty;
        public List<string> answer;
        public List<string> option;
        public int subject;

    }

}
