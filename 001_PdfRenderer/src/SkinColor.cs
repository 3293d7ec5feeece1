/*
 * Lets the user pick one theme color and applies it to a fixed set of UI images, saving it so it
 * is reapplied on the next run. Awake resolves the button and images by hierarchy path under the
 * object tagged UI. Start first restores a saved color from PlayerPrefs, then wires the button to
 * a Windows color dialog. Both paths go through ChangeSkin, which tints every image and stores the
 * color as an r,g,b string.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Windows.Forms;
using System;
using System.Globalization;
using Button = UnityEngine.UI.Button;

public class SkinColor : MonoBehaviour
{

    private Transform UIRoot;

    /// <summary>
    /// Public, but Awake reassigns it from the hierarchy, so any value set in the Inspector is
    /// replaced.
    /// </summary>
    public Button skinBtn;
    private Image TopImage;
    private Image firstPage_bg;
    private Image loginPage_bg;
    private Image searchPanel_skinTitle;
    private Image drawTutorial_skinTitle;
    private Image drawWrongPanel_skinTitle;
    private Image netWorkToast_skinTitle;
    private Image closeToast_skinTitle;
    private Image findFinishToast_skinTitle;
    private Image proofreadingPanel_skinTitle;
    private Image formulaPanel_skinTitle;
    private Image formulaResult_skinTitle;
    private Image formulaWrongPanel_skinTitle;
    private Image tutorialPanel_skinTitle;
    private Image feedbackPanel_skinTitle;
    private Image helpPanel_skinTitle;
    private Image updatePanel_skinTitle;
    private Image aboutPanel_skinTitle;
    private Image ReStartToast_skinTitle;

    private Image WXPanel_skinTitle;
    private Image WXQRCode_skinTitle;
    private Image outPutProgress_skinTitle;


    /// <summary>
    /// Shared by the restore and dialog paths; alpha is always forced to 1, so the theme is never
    /// translucent.
    /// </summary>
    Color color = new Color();

    private void Awake()
    {
        // Awake runs before Start, so every field is set before Start uses it; if any path is
        // missing, Find returns null and the GetComponent call throws.
        UIRoot = GameObject.FindGameObjectWithTag("UI").transform;
        skinBtn = UIRoot.Find("Panel/Title/skin").GetComponent<Button>();
        TopImage = UIRoot.Find("Panel/MainPage/Top").GetComponent<Image>();
        firstPage_bg = UIRoot.Find("Panel/MainPage/FirstPage/bg").GetComponent<Image>();
        loginPage_bg= UIRoot.Find("Panel/MainPage/loginPanel/bg").GetComponent<Image>();
        searchPanel_skinTitle = UIRoot.Find("Panel/MainPage/search/searchPanel/skinTitle").GetComponent<Image>();
        drawTutorial_skinTitle = UIRoot.Find("Panel/MainPage/DrawTutorial/bg/skinTitle").GetComponent<Image>();
        drawWrongPanel_skinTitle = UIRoot.Find("Panel/DrawWrongPanel/bg/skinTitle").GetComponent<Image>();
        netWorkToast_skinTitle = UIRoot.Find("Panel/NetWorkToast/skinTitle").GetComponent<Image>();
        closeToast_skinTitle = UIRoot.Find("Panel/CloseToast/skinTitle").GetComponent<Image>();
        findFinishToast_skinTitle = UIRoot.Find("Panel/FindFinishToast/skinTitle").GetComponent<Image>();
        formulaPanel_skinTitle = UIRoot.Find("Panel/CapturePanel/FormulaPanel/bg/skinTitle").GetComponent<Image>();
        formulaResult_skinTitle = UIRoot.Find("Panel/CapturePanel/FormulaResult/bg/skinTitle").GetComponent<Image>();
        formulaWrongPanel_skinTitle = UIRoot.Find("Panel/CapturePanel/WrongPanel/bg/skinTitle").GetComponent<Image>();
        tutorialPanel_skinTitle = UIRoot.Find("Panel/CapturePanel/TutorialPanel/bg/skinTitle").GetComponent<Image>();
        feedbackPanel_skinTitle = UIRoot.Find("Panel/feedbackPanel/bg/skinTitle").GetComponent<Image>();
        helpPanel_skinTitle = UIRoot.Find("Panel/helpPanel/help/skinTitle").GetComponent<Image>();
        updatePanel_skinTitle = UIRoot.Find("Panel/updatePanel/update/skinTitle").GetComponent<Image>();
        aboutPanel_skinTitle = UIRoot.Find("Panel/aboutPanel/about/skinTitle").GetComponent<Image>();
        ReStartToast_skinTitle = UIRoot.Find("Panel/ReStartToast/ReStartToast/skinTitle").GetComponent<Image>();
        proofreadingPanel_skinTitle = UIRoot.Find("Panel/proofreadingPanel/bg/skinTitle").GetComponent<Image>();
        WXPanel_skinTitle = UIRoot.Find("Panel/WXPanel/skinTitle").GetComponent<Image>();
        WXQRCode_skinTitle = UIRoot.Find("Panel/WXQRcode/skinTitle").GetComponent<Image>();
        outPutProgress_skinTitle= UIRoot.Find("Panel/putOutPanel/progress/skinTitle").GetComponent<Image>();
    }

    private void Start()
    {

        // ChangeSkin saves this as invariant-culture floats in 0..1, for example "0.2,0.4,0.6".
        // Invariant culture keeps the decimal separator a dot, so it cannot clash with the comma
        // delimiter. With no saved key nothing is applied and the scene's own colors stay.
        string tempColor = PlayerPrefs.GetString("SkinColor", string.Empty);
        if (tempColor != string.Empty)
        {
            char[] delimiters = new char[] { ',' };
            string[] allColor = tempColor.Split(delimiters);
            color.r = Convert.ToSingle(allColor[0], CultureInfo.InvariantCulture);
            color.g = Convert.ToSingle(allColor[1], CultureInfo.InvariantCulture);
            color.b = Convert.ToSingle(allColor[2], CultureInfo.InvariantCulture);
            color.a = 1;
            // This image list must match the one in the dialog handler; a new themed image needs
            // adding in Awake and in both calls.
            ChangeSkin(color, TopImage, firstPage_bg,loginPage_bg, searchPanel_skinTitle, drawTutorial_skinTitle,
                drawWrongPanel_skinTitle, netWorkToast_skinTitle, closeToast_skinTitle, findFinishToast_skinTitle,proofreadingPanel_skinTitle,
                formulaPanel_skinTitle, formulaResult_skinTitle, formulaWrongPanel_skinTitle, tutorialPanel_skinTitle, feedbackPanel_skinTitle,
                helpPanel_skinTitle, updatePanel_skinTitle, aboutPanel_skinTitle, ReStartToast_skinTitle, WXPanel_skinTitle, WXQRCode_skinTitle, outPutProgress_skinTitle);
        }

        skinBtn.onClick.AddListener(() =>
        {
            ColorDialog dialog = new ColorDialog();
            // Only the basic palette is offered; defining custom colors is disabled.
            dialog.AllowFullOpen = false;
            dialog.FullOpen = false;
            dialog.ShowHelp = false;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Debug.Log(dialog.Color);
                // The dialog gives bytes 0..255 and Unity wants floats 0..1, so R = 51 becomes
                // 0.2.
                color.b = dialog.Color.B / 255f;
                color.g = dialog.Color.G / 255f;
                color.r = dialog.Color.R / 255f;
                color.a = 1;
                ChangeSkin(color, TopImage, firstPage_bg, loginPage_bg, searchPanel_skinTitle, drawTutorial_skinTitle,
               drawWrongPanel_skinTitle, netWorkToast_skinTitle, closeToast_skinTitle, findFinishToast_skinTitle,proofreadingPanel_skinTitle,
               formulaPanel_skinTitle, formulaResult_skinTitle, formulaWrongPanel_skinTitle, tutorialPanel_skinTitle, feedbackPanel_skinTitle,
               helpPanel_skinTitle, updatePanel_skinTitle, aboutPanel_skinTitle, ReStartToast_skinTitle, WXPanel_skinTitle, WXQRCode_skinTitle, outPutProgress_skinTitle);
            }
        });
    }

    /// <summary>
    /// The images are tinted first, then the same color overwrites the stored key, so restoring at
    /// startup also rewrites the value it just read.
    /// </summary>
    public void ChangeSkin(Color color, params Image[] images)
    {
        foreach (var item in images)
        {
            item.color = color;
        }
        // Only r, g and b are stored; alpha is not saved, and Start sets it back to 1.
        string tempColor = color.r.ToString(CultureInfo.InvariantCulture) + "," + color.g.ToString(CultureInfo.InvariantCulture) + "," + color.b.ToString(CultureInfo.InvariantCulture);
        PlayerPrefs.SetString("SkinColor", tempColor);
    }


}
