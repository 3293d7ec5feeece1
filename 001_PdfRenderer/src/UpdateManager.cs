/*
 * Handles updates of the installed application, removal of the previous version folder, a
 * network-lost toast and the desktop shortcut. UpdateVersion downloads a zip with a progress bar,
 * and DownLoadOK saves it under runDirectory and unzips it there on a worker thread. The unzip
 * callback then sets unZipOk through the static _instance. Update sees the flag and starts
 * StartProgress on the main thread, which deletes the zip, rewrites the shortcut and shows the
 * restart panel. On each launch, Start compares the stored old and current versions and deletes
 * the older version's folder. Update also watches the static NotNetWork flag.
 */
using Assets.Scripts.CommonData;
using IWshRuntimeLibrary;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;
using File = System.IO.File;

public class UpdateManager : MonoBehaviour
{

    public static UpdateManager _instance;

    private Transform UIRoot;

    public static bool NotNetWork;
    public GameObject NetWorkToast;//收到联网断开请求提示框
    Button NetWorkToast_OKBtn;


    GameObject updateSlider;
    private Slider sliderValue;

    Thread unzipThread;

    static string ShortcutName = "海马扫描.lnk";

    //执行文件  
    public string runFile;
    //执行文件夹  
    string runFileDirectory;
    //执行文件夹  
    public string runDirectory;

    /// <summary>
    /// Written on the unzip thread and polled in Update, which moves the follow-up work back onto
    /// Unity's main thread.
    /// </summary>
    public bool unZipOk = false;
    public static string oldversion;
    public static string nowVersion;

    GameObject reStartPanel;
    Button quitBtn;
    Button cancelBtn;
    public bool isUpdate;


    void Awake()
    {
        _instance = this;
        //获取当前执行应用程序的完整路径  
        runFile = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

        desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\";
        //获取当前执行文件的目录  
        runFileDirectory = runFile.Substring(0, runFile.LastIndexOf(Path.DirectorySeparatorChar));

        runDirectory = runFileDirectory.Substring(0, runFileDirectory.LastIndexOf(Path.DirectorySeparatorChar));
        CommonData.WriteIntoTxt(runDirectory);

        UIRoot = GameObject.FindGameObjectWithTag("UI").transform;

        NetWorkToast = UIRoot.Find("Panel/NetWorkToast").gameObject;
        NetWorkToast.SetActive(false);
        NetWorkToast_OKBtn = NetWorkToast.transform.Find("sure").GetComponent<Button>();
        NetWorkToast_OKBtn.onClick.AddListener(OnNetWorkToast_BtnDown);

        updateSlider = UIRoot.transform.Find("Panel/MainPage/UpdateSlider").gameObject;
        updateSlider.SetActive(false);
        sliderValue = updateSlider.transform.Find("Image/Slider").GetComponent<Slider>();

        reStartPanel = UIRoot.transform.Find("Panel/ReStartToast").gameObject;
        reStartPanel.SetActive(false);
        quitBtn = reStartPanel.transform.Find("ReStartToast/sure").GetComponent<Button>();
        // Confirming quits the application. Cancelling only hides the panel and sets isUpdate.
        quitBtn.onClick.AddListener(delegate { Application.Quit(); });

        cancelBtn = reStartPanel.transform.Find("ReStartToast/cancel").GetComponent<Button>();
        cancelBtn.onClick.AddListener(delegate { isUpdate = true; reStartPanel.SetActive(false); });
    }
    // Use this for initialization
    void Start()
    {

        // The key is written with the running build's version before being read back, so
        // nowVersion below always equals CommonData.Version.
        PlayerPrefs.SetString("nowVersion", CommonData.Version);


        // The install event is sent only while the stored flag is still 0, which is the first
        // launch.
        int install = PlayerPrefs.GetInt("install", 0);

        if (install == 0)
        {
            LoadManager._instance.AddBuryingPoint("install");
            PlayerPrefs.SetInt("install", 1);
        }

        oldversion = PlayerPrefs.GetString("oldVersion", CommonData.Version);
        nowVersion = PlayerPrefs.GetString("nowVersion", CommonData.Version);
        // The logged number joins the version's digits: an old version of 1.0.2 is logged as 102.
        CommonData.WriteIntoTxt("old:" + oldversion + ",now:" + nowVersion + ",," + int.Parse(oldversion.Replace(".", string.Empty)));
        //计算版本号差值

        if (oldversion != nowVersion && new Version(oldversion) < new Version(nowVersion))
        {
            // Runs only when the stored version is older. For example, stored 1.0.2 with a running
            // 1.0.3 deletes the 1.0.2 folder recursively. An equal stored version leaves
            // everything in place.
            if (Directory.Exists(runDirectory + "/HMScanner32_bit" + oldversion) == true)
            {
                CommonData.WriteIntoTxt("旧版本存在，正在删除");
                Directory.Delete(runDirectory + "/HMScanner32_bit" + oldversion + "/", true);
            }

        }

        // Storing the running version makes the next launch treat it as the old version.
        PlayerPrefs.SetString("oldVersion", CommonData.Version);

       

    }



    public IEnumerator UpdateVersion(string updateURL)
    {
        updateSlider.SetActive(true);
        WWW www = new WWW(updateURL);

        // Progress is copied to the slider every 0.2 seconds until the download completes. The bar
        // is then forced to full.
        while (!www.isDone)
        {
            sliderValue.value = www.progress;
            yield return new WaitForSeconds(0.2f);
        }
        sliderValue.value = 1;
        yield return www;
        if (www.isDone)
        {
            // Only an error-free download is saved. A failure is logged and leaves the slider
            // visible.
            if (www.error == null)
            {
                //下载更新资源包  
                DownLoadOK(www.bytes);
            }
            else
            {
                CommonData.WriteIntoTxt("下载失败" + www.error);
            }
        }
        www.Dispose();
    }

    private void DownLoadOK(byte[] bytes)
    {
        CommonData.WriteIntoTxt("DownLoadOK:" + runDirectory + "/HMScannerDOWNLODE.zip");
      
        // Overwrites any earlier zip at the same path. Unzipping then runs on a separate thread so
        // frames keep running.
        File.WriteAllBytes(runDirectory + "/HMScannerDOWNLODE.zip", bytes);

        unzipThread = new Thread(new ThreadStart(UnzipUpdate));
        unzipThread.Start();
    }

    void UnzipUpdate()
    {
        UpdateUnzipCallback callback = new UpdateUnzipCallback();
        while (true)
        {
            try
            {
                ZipUtility.UnzipFile(runDirectory + "/HMScannerDOWNLODE.zip", runDirectory + "/", string.Empty, callback);
            }
            catch (Exception e)
            {
                // Any exception from extraction is logged here instead of escaping the worker
                // thread.
                CommonData.WriteIntoTxt(e.ToString());
            }

            unzipThread.Abort();
            break;
        }
    }
    // Update is called once per frame  
    public void Update()
    {
        // The toast is only shown while it is inactive, so it is not restarted every frame. It
        // stays up until the OK handler clears NotNetWork.
        if (NotNetWork == true && NetWorkToast.activeInHierarchy == false)
        {
            ImageManager._instance.MaskToast.SetActive(true);
            NetWorkToast.SetActive(true);
            // MoveFrom animates the toast from that y value to its current position over half a
            // second.
            iTween.MoveFrom(NetWorkToast, iTween.Hash("y", -944, "time", 0.5f));
        }

        if (unZipOk == true)
        {
            // The flag is cleared before the coroutine starts, so StartProgress launches once per
            // finished unzip.
            unZipOk = false;
            StartCoroutine(StartProgress());
        }



    }

    private class UpdateUnzipCallback : ZipUtility.UnzipCallback
    {

        public override void OnPostUnzip(ZipEntry _entry)
        {
            CommonData.WriteIntoTxt("UnZip OnPostUnzip：" + _entry.Name);
        }

        public override void OnFinished(bool _result)
        {
            CommonData.WriteIntoTxt("UnZip OnFinished：" + _result);
            // A failed unzip is only logged, so unZipOk stays false and no restart prompt follows.
            if (_result == true)
            {
                CommonData.WriteIntoTxt("解压完成");
                _instance.unZipOk = true;
            
            }

        }
    }

    public IEnumerator StartProgress()
    {
        updateSlider.SetActive(false);
        sliderValue.value = 0;

        FileInfo file = new FileInfo(runDirectory + "/HMScannerDOWNLODE.zip");
        if (file.Exists)
        {
            file.Delete();
        }

        CommonData.WriteIntoTxt("删除压缩包完成");
        yield return new WaitForSeconds(0.1f);
        PlayerPrefs.SetString("nowVersion", nowVersion);
        // The shortcut target is built from nowVersion: version 2.1 gives
        // runDirectory\<prefix>2.1\<name>2.1.exe.
        ReplaceShortcut(runDirectory + "\\HMScanner32_bit" + nowVersion + "\\HMScanner" + nowVersion + ".exe");

        reStartPanel.SetActive(true);
    }

    string desktop = string.Empty;

    string targetPath;
    private void ReplaceShortcut(string targetPath)
    {
        this.targetPath = targetPath;
        // Shortcuts with this name are removed from both the all-users desktop and the current
        // user's desktop. CreateShort recreates one only on the current user's desktop, using the
        // targetPath stored above.
        if (File.Exists(@"C:\Users\Public\Desktop\" + ShortcutName))
        {
            CommonData.WriteIntoTxt("快捷键存在1");
            File.Delete(@"C:\Users\Public\Desktop\" + ShortcutName);

        }
        if (File.Exists(desktop + ShortcutName))
        {
            CommonData.WriteIntoTxt("快捷键存在2");
            File.Delete(desktop + ShortcutName);
        }

        CreateShort();
    }

    private void CreateShort()
    {
        CreateShortcut(desktop, ShortcutName, targetPath);


    }

    public static bool CreateShortcut(string direstory, string shortcurName, string targetPath,
            string description = null, string iconLocation = null)
    {
        try
        {
            // Uses the Windows Script Host shortcut object. The folder is created if missing, the
            // working directory is the target's folder, and WindowStyle 1 opens a normal window.
            // The icon defaults to the target executable.
            if (!Directory.Exists(direstory))
            {
                Directory.CreateDirectory(direstory);
            }

            string shortcutFile = Path.Combine(direstory, shortcurName);
            WshShell shell = new WshShellClass();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutFile);
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.WindowStyle = 1;
            shortcut.Description = description;
            shortcut.IconLocation = string.IsNullOrEmpty(iconLocation) ? targetPath : iconLocation;
            shortcut.Save();
            CommonData.WriteIntoTxt("CreateShortcut");
            return true;
        }
        catch (Exception ex)
        {
            // Any failure is logged and reported as false. ReplaceShortcut ignores the result.
            CommonData.WriteIntoTxt("CreateShortcut error" + ex.ToString());
        }
        return false;
    }


    void OnNetWorkToast_BtnDown()
    {
        // If the slider is showing, it is hidden, both file queues are cleared, and the flags are
        // set so the next file can be taken.
        if (SecondPageManager._instance.slider.activeInHierarchy == true)
        {
            SecondPageManager._instance.slider.SetActive(false);
            FirstPageManager._instance.NotClickToOCR = false;
            FirstPageManager._instance.ToIdentifyItem.Clear();
            FirstPageManager._instance.selectFilePath.Clear();
            FirstPageManager._instance.loadNext = true;
            FirstPageManager._instance.CanIdentifyNext = true;
            Debug.LogError("下一文件进行识别" + FirstPageManager._instance.CanIdentifyNext);
        }
        // Clearing NotNetWork stops Update from reopening the toast on the next frame.
        NotNetWork = false;
        ImageManager._instance.MaskToast.SetActive(false);
        NetWorkToast.SetActive(false);
    }

    //输入两个目录：要复制的源目录和复制到的目的目录  
   private void CopyFolder(string srcPath, string tarPath)
    {
        // A missing source folder is created, so copying from it produces an empty target folder.
        if (!Directory.Exists(srcPath))
        {
            Directory.CreateDirectory(srcPath);
        }
        if (!Directory.Exists(tarPath))
        {
            Directory.CreateDirectory(tarPath);
        }
        try
        {
            //调用函数实现文件拷贝
            CopyFile(srcPath, tarPath);
            //获取文件夹里所有的文件夹
            string[] dirs = Directory.GetDirectories(srcPath);
            //循环遍历文件夹
            foreach (string dir in dirs)
            {
                //组合成目标文件夹
                string newTarPath = tarPath + "\\" + dir.Substring(srcPath.Length + 1);
                // The relative name is found by cutting srcPath plus one separator off each
                // subfolder path: C:\s\img under C:\s becomes tarPath\img. Recursion then copies
                // that subfolder.
                CopyFolder(dir, newTarPath);
            }
        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
        }
    }
    private void CopyFile(string srcPath, string tarPath)
    {
        //把指定目录下所有文件放到字符串数组里面
        string[] files = Directory.GetFiles(srcPath);
        foreach (string file in files)
        {
            // Uses the same path cut as CopyFolder. Existing target files are overwritten, and new
            // ones are created.
            string newTarPath = tarPath + "\\" + file.Substring(srcPath.Length + 1);
            //判断是否有已经存在相同文件
            if (File.Exists(newTarPath))
            {
                //覆盖文件
                File.Copy(file, newTarPath, true);

            }
            else
            {
                //复制文件
                File.Copy(file, newTarPath);
            }
        }
    }

    /// <summary>
    /// Deletes depth-first: subfolders, then files, then the folder itself. Each file deletion
    /// failure is logged and skipped. A null or missing folder is ignored.
    /// </summary>
    public void deleteDirs(DirectoryInfo dirs)
    {
        if (dirs == null || !dirs.Exists)
        {
            return;
        }
        DirectoryInfo[] subDir = dirs.GetDirectories();
        if (subDir!=null)
        {
            for (int i = 0; i < subDir.Length; i++)
            {
                if (subDir[i] != null)
                {
                    deleteDirs(subDir[i]);
                }
            }
            subDir = null;
        }
        FileInfo[] allFile = dirs.GetFiles();

        if (allFile != null)
        {
            for (int i = 0; i < allFile.Length; i++)
            {
                if (allFile[i] != null)
                {
                    try { allFile[i].Delete(); allFile[i] = null; }
                    catch (Exception ex) { Debug.Log(ex); }

                }
            }
            allFile = null;
        }
        // This non-recursive Delete throws if any file above could not be removed, because the
        // folder is then not empty.
        dirs.Delete();
    }

}
