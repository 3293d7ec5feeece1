// Stand-in for the Unity scene file and the player's start: builds what the scene holds (the UI
// root, the scripts where their code shows they belong, the two prefabs), then runs the player loop.
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>HMScanner.exe [-popupwindow]: Unity's window option is accepted and has no other effect here.</summary>
    public static void Main(string[] args)
    {
        // Started through a Windows path (the launcher's "\\HMScanner.exe"), Mono would look for the
        // assemblies and the dllmap beside the wrong folder: start again from the same path with '/'.
        string self = typeof(Scene).Assembly.Location;
        if (self.Contains("\\"))
        {
            var start = new System.Diagnostics.ProcessStartInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName,
                "\"" + self.Replace('\\', '/') + "\" " + string.Join(" ", args)) { UseShellExecute = false };
            var player = System.Diagnostics.Process.Start(start);
            player.WaitForExit();
            System.Environment.Exit(player.ExitCode);
        }
        Run();
    }

    static void Run()
    {
        Build();
        Player.Run();
        System.Environment.Exit(0);
    }

    /// <summary>Builds the scene; its scripts wake (Awake, OnEnable) when the root is activated, as at scene load.</summary>
    public static GameObject Build()
    {
        var root = new GameObject("UI") { tag = "UI" };
        root.SetActive(false);
        Transform ui = root.transform;

        // Layout values the scene sets in the inspector.
        ui.Find("Panel/MainPage/Middle/LeftPanel/Scroll View/Viewport/Content").GetComponent<GridLayoutGroup>().cellSize = new Vector2(80, 140);
        Transform bounds = ui.Find("Panel/searchAndFormulaPanelToGetPos");
        bounds.Find("minX").localPosition = new Vector3(-600, 0);
        bounds.Find("maxX").localPosition = new Vector3(600, 0);
        bounds.Find("minY").localPosition = new Vector3(0, -350);
        bounds.Find("maxY").localPosition = new Vector3(0, 350);
        // The text area: its first three children are the field and its parts, pictures come after them.
        Transform textArea = ui.Find("Panel/MainPage/Middle/RightPanel/Scroll View/Viewport/Content");
        textArea.Find("InputField");
        textArea.Find("Placeholder");
        textArea.Find("Caret");
        ((RectTransform)textArea).sizeDelta = new Vector2(700, 390);
        // The login page lies over the main page.
        Player.Covers["Panel/MainPage/loginPanel"] = "Panel/MainPage";
        // The formula palette's category buttons: pressed (2x2) and unpressed (1x1) sprites.
        foreach (string sort in "xila jihe eryuan guanxi fuhao".Split(' '))
            ui.Find("Panel/CapturePanel/FormulaPanel/bg/character/btnBG/" + sort).GetComponent<Button>().spriteState = new SpriteState { pressedSprite = Sprite.Create(null, new Rect(0, 0, 2, 2), Vector2.zero), disabledSprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero) };

        // Managers on the root.
        root.AddComponent<ImageManager>();
        root.AddComponent<LoadManager>();
        root.AddComponent<CountManager>().fileHistoryPrefab = HistoryPrefab();
        root.AddComponent<FirstPageManager>().imageItemPrefab = PageItemPrefab();
        root.AddComponent<SecondPageManager>().rightMouseButtonlistPrefab = RightMouseButtonlistPrefab();
        root.AddComponent<UpdateManager>();
        root.AddComponent<FormulaRecognize>();
        root.AddComponent<SkinColor>();
        root.AddComponent<LayoutManager>();

        // Scripts on the objects their names and lookups point to.
        ui.Find("Panel/CapturePanel/FormulaPanel/bg/formula/TEXDraw").gameObject.AddComponent<TEXInput_TAL>();
        ui.Find("Panel/CapturePanel/FormulaResult/bg/formula/TEXDraw").gameObject.AddComponent<TEXInput_TAL>();
        ui.Find("Panel/MainPage/BottomPanel/Slider").gameObject.AddComponent<SliderPointMove>();
        foreach (string path in HoverButtons) Hover(ui.Find(path));
        foreach (string path in ListItemButtons) ui.Find(path).gameObject.AddComponent<OnHoverListItemBtn>();
        foreach (string path in DragPanels) ui.Find(path).gameObject.AddComponent<MyDrag>();

        root.SetActive(true);
        return root;
    }

    static readonly string[] HoverButtons =
    {
        "Panel/MainPage/Middle/SmallPanel/Scroll View/Viewport/Content/pic", "Panel/MainPage/Tools/Screen",
        "Panel/MainPage/Middle/SmallPanel/Top/lastPage", "Panel/MainPage/Middle/SmallPanel/Top/nextPage",
        "Panel/MainPage/Middle/SmallPanel/Top/RotateLeft", "Panel/MainPage/Middle/SmallPanel/Top/RotateRight",
        "Panel/MainPage/Middle/SmallPanel/Top/Delete",
    };
    static readonly string[] ListItemButtons =
    {
        "Panel/MainPage/List/FileList/btns/Open", "Panel/MainPage/List/FileList/btns/save", "Panel/MainPage/List/FileList/btns/PutOut",
        "Panel/MainPage/List/EditList/revoke", "Panel/MainPage/List/EditList/restore",
        "Panel/MainPage/List/EditList/leftRotate", "Panel/MainPage/List/EditList/rightRotate",
        "Panel/MainPage/List/ToolList/draw", "Panel/MainPage/List/ToolList/findAndReplace", "Panel/MainPage/List/ToolList/FormulaRecognize",
        "Panel/MainPage/List/ToolList/proofreading", "Panel/MainPage/List/ToolList/ReRecognize", "Panel/phoneList/bg/exitBtn",
    };
    static readonly string[] DragPanels =
    {
        "Panel/MainPage/search/searchPanel", "Panel/CapturePanel/FormulaPanel", "Panel/CapturePanel/FormulaResult",
    };

    static void Hover(Transform button)
    {
        var hover = button.gameObject.AddComponent<OnHoverButton>();
        hover.mouseTextures = new[] { new Texture2D(32, 32), new Texture2D(32, 32) };
        if (button.name != "pic" && button.name != "Screen") button.Find("tip");
    }

    /// <summary>A page of the left list: LeftImageItem wired to its thumbnail, label, RectTransform and its "Toggle".</summary>
    static GameObject PageItemPrefab()
    {
        var item = GameObject.CreateAsset("LeftImageItem");
        var left = item.AddComponent<LeftImageItem>();
        left.image = item.GetComponent<Image>();
        left.trans = item.GetComponent<RectTransform>();
        left.label = item.transform.Find("Label").GetComponent<Text>();
        Transform toggle = item.transform.Find("Toggle");
        left.toggle = toggle.GetComponent<Toggle>();
        left.clickImageDown = toggle.gameObject.AddComponent<ClickImageDown>();
        return item;
    }

    /// <summary>The right-click menu of a page: RightMouseBtnListManager and the four buttons it looks up.</summary>
    static GameObject RightMouseButtonlistPrefab()
    {
        var list = GameObject.CreateAsset("RightMouseButtonlist");
        list.AddComponent<RightMouseBtnListManager>();
        foreach (string button in new[] { "leftRotateBtn", "rightRotateBtn", "deleteBtn", "deleteAllBtn" }) list.transform.Find(button).GetComponent<Button>();
        return list;
    }

    /// <summary>An entry of the recent files: a Button with OnClickHistoryItem, its "Text" and type "Image".</summary>
    static GameObject HistoryPrefab()
    {
        var item = GameObject.CreateAsset("FileHistory");
        item.GetComponent<Button>();
        item.AddComponent<OnClickHistoryItem>();
        item.transform.Find("Text").GetComponent<Text>();
        item.transform.Find("Image").GetComponent<Image>();
        return item;
    }
}
