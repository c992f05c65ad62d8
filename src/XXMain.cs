/*
 * Bootstraps the client as a MonoBehaviour kept across scene loads. Awake sets global runtime
 * options. Start copies inspector settings into XXConst and stores itself as XXConst.mainMono,
 * which XXDownload and SendToDD use to run coroutines; it also installs XXGLoader as FairyGUI's
 * loader class and calls XXUpdateView.Start. XXMain_LoadFont and XXMain_UpdateEnd are public steps
 * for later: UpdateEnd adds SoundManager and HttpManager, opens the proto bundle and runs the Lua
 * entry script a tenth of a second later. Application lifecycle events and logged exceptions are
 * forwarded to Lua functions held in XXConst.luaFunction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using BaseFramework;
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using XLua;
using ZXing.QrCode.Internal;
using Object = UnityEngine.Object;
using RuntimePlatform = UnityEngine.RuntimePlatform;
using Vector3 = UnityEngine.Vector3;

public class XXMain : MonoBehaviour
{
    [Header("------------------------------------")]
    [Header("-----------当前游戏->魔力-----------")]
    [Header("------------------------------------")]
    [Tooltip("占位")] public bool nothing;

    //游戏类型
    public enum GameType
    {
        魔力,
        石器
    }

    [Header("打包类型->(用于屏蔽测试使用的相关显示,例如GM工具,错误弹窗,聊天标识)")] public PkgType pkgType = PkgType.正式;

    //包类型
    public enum PkgType
    {
        测试,
        正式,
    }

    [Header("资源加载模式->")] public ResLoadType loadType;

    // 资源加载类型
    public enum ResLoadType
    {
        Local, //本地模式-目前Editor下默认采用
        Remote, //远程模式-目前移动平台默认采用
    }

    [Header("加载本地脚本(Remote模式下有效)")] public bool loadLocalLua;

    [Header("登录服务器->")] public LoginServer loginIp = LoginServer.曾经理;

    /// <summary>
    /// Each row is [host, port] and is indexed by (int)loginIp in Start, so the row order must
    /// match the LoginServer members; the last two rows carry an empty port.
    /// </summary>
    public List<List<string>> ipConfig = new List<List<string>>()
    {
        new List<string>() { "0.0.0.0", "0" },
        new List<string>() { "192.168.0.128", "20000" },
        new List<string>() { "192.168.0.147", "20000" },
        new List<string>() { "192.168.0.11", "20000" },
        new List<string>() { "192.168.0.145", "20000" },
        new List<string>() { "192.168.0.126", "20000" },
        new List<string>() { "203.0.113.10", "20000" }, //外网测试服1
        new List<string>() { "203.0.113.20", "20000" }, //预生产服
        new List<string>() { "https://app.game-server.example", "" }, //正式服
        new List<string>() { "https://app.overseas-server.example", "" }, //海外正式服
    };

    //当前登录
    public enum LoginServer
    {
        资源服配置,
        曾经理,
        周二龙,
        李威,
        李磊,
        吴林清,
        外网测试服,
        预生产服,
        正式服,
        海外正式服,
    }

    [HideInInspector] public string resourceIP = "https://resources.example/config/";

    //请求地址
    public enum ResLoadUrl
    {
        外网测试服1,
        预生产服,
        正式服,
    }
   
    [Header("配置文件名称->")] public string configFileName = "config";

    [Header("AppId")] public string AppId = "YOUR_APP_ID";

    [Header("大渠道类型")] public string AdType = "zalnerex";
    
    [Header("jar调用路径")] public string androidPkgName = "com.garvovan.mlml";


    private float _time;
    private int _frameCount;
    private string _lbltxt;

    void OnDestroy()
    {
       
        XXSocketHelper.SktHelp_Instance.XXSkt_Disconnect();
        Debug.Log("------XXMain OnDestroy()");
    }

    void Awake()
    {
        XXConst.gameType = (int) GameType.魔力;
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        FairyGUI.UIPackage.unloadBundleByFGUI = false; //关闭FGUI自动解压释放AB包,由XXASSETMGR管理
        XXConst.appId = AppId;
        XXConst.adType = AdType;
    }

    public void InitSdk()
    {
        Debug.Log("initsdk()");
        BuglyAgent.InitWithAppId("YOUR_BUGLY_APP_ID");
        BuglyAgent.EnableExceptionHandler();
        BuglyAgent.ConfigAutoQuitApplication(false);
    }

    void Start()
    {
        DontDestroyOnLoad(this);
        XXConst.mainMono = this;
        XXConst.isLocal = (loadType == ResLoadType.Local);
        XXConst.loginIp = ipConfig[(int) loginIp][0];
        XXConst.loginPort = ipConfig[(int) loginIp][1];
        XXConst.resRootUrl = resourceIP;

        // Every platform other than iPhone and Android, the editors included, is recorded as
        // WindowsPlayer, and only Android keeps the jar package name.
        XXConst.platform = (Application.platform == RuntimePlatform.IPhonePlayer)
            ? RuntimePlatform.IPhonePlayer
            : (Application.platform == RuntimePlatform.Android)
                ? RuntimePlatform.Android
                : RuntimePlatform.WindowsPlayer;
        XXConst.androidPkgName = (XXConst.platform == RuntimePlatform.Android) ? androidPkgName : "";
        XXConst.pkgType = (int) pkgType;

        XXPath.Init();

        // The scale keeps a 1280x720 design fully visible. For example, a 2560x1080 screen gives 2
        // and 1.5, and the smaller value, 1.5, is used.
        float sw = GRoot.inst.width / 1280f;
        float sh = GRoot.inst.height / 720f;
        GRoot.inst.SetContentScaleFactor(Math.Min(sw, sh));
        UIConfig.bringWindowToFrontOnClick = false;


        UIObjectFactory.SetLoaderExtension(typeof(XXGLoader));
        XXUpdateView.Start(this);
    }


    public void XXMain_LoadFont()
    {
        // Remote mode reads fonts from a downloaded bundle; Local mode reads them from the
        // project's Resources folder.
        if (!XXConst.isLocal)
        {
            LoadFont_Server();
        }
        else
        {
            LoadFont_Local();
        }
    }

    public void XXMain_UpdateEnd()
    {
        //也可以放到lua中给XXSoundMgr赋值
        GameObject.Find("GameManager").AddComponent<SoundManager>();
        GameObject.Find("GameManager").AddComponent<HttpManager>();
        // The proto bundle is opened synchronously here, while Lua starts 0.1 s later through
        // Invoke. The exception hook is added last, so exceptions logged before this call are not
        // forwarded by it.
        LoadProto();
        Invoke("LoadLua", 0.1f);
        Application.logMessageReceived += Application_logMessageReceived;
    }

    public void LoadFont_Local()
    {
        string FontPath = "Font/";
        string[] fileNames;
        // Lists the .ttf files under dataPath/Resources/Font on disk and trims each to a
        // Resources.Load name, so ".../Font/A.ttf" becomes "A" and is loaded as "Font/A".
        string[] fontFiles = Directory.GetFiles(Application.dataPath + "/Resources/" + FontPath, "*.ttf");
        fileNames = new string[fontFiles.Length];
        for (int i = 0; i < fontFiles.Length; i++)
        {
            string _temp = fontFiles[i].Substring(0, fontFiles[i].LastIndexOf(".")); //去除后缀
            // LastIndexOf on the full file name is still valid here, because the last slash comes
            // before the extension that was cut.
            _temp = _temp.Substring(fontFiles[i].LastIndexOf("/") + 1); //去除路径

            fileNames[i] = _temp;
        }

        for (int i = 0; i < fileNames.Length; i++)
        {
            Font font = Resources.Load(FontPath + fileNames[i], typeof(Font)) as Font;
            if (font != null)
            {
                // Fonts without a face name are skipped; each remaining font is registered under
                // its asset name with its first face name.
                if (font.fontNames.Length > 0)
                {
                    string name = font.fontNames[0];
                    FontManager.RegisterFont(new DynamicFont { nativeFont = font, name = name }, font.name);
                }
            }
        }

        FairyGUI.UIConfig.defaultFont = "FZY4JW";
    }

    void LoadFont_Server()
    {
        string url = XXPath.resourcePath + XXConst.downloadBeforeStart[0];
        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXEditor)
        {
            url = "file:///" + url;
        }

        // Read through XXDownload with an empty target path, no version query and 5 retries. Every
        // asset in the bundle is registered as a font, and the default font comes from the config
        // key default_font.
        XXDownload.DownloadFile(url, "", (result, _data) =>
        {
            // A failed download passes null data here.
            if (result != XXDownload.XXDownEnum.ok)
            {
                Debug.Log("字体加载失败: " + url);
                return;
            }

            AssetBundle ab = AssetBundle.LoadFromMemory(_data);
            string[] abNames = ab.GetAllAssetNames();
            for (int i = 0; i < abNames.Length; i++)
            {
                Font font = ab.LoadAsset<Font>(abNames[i]);
                FontManager.RegisterFont(new DynamicFont(font.fontNames[0], font), font.name);
            }

            UIConfig.defaultFont = XXConst.configInfoDic["default_font"];
        }, 5, false);
    }

    void LoadProto()
    {
        if (!XXConst.isLocal)
        {
            XXConst.protoAB = AssetBundle.LoadFromFile(XXPath.resourcePath + "proto.unity3d");
        }
    }

    void LoadLua()
    {
        // Only Remote mode without loadLocalLua opens the Lua bundle; otherwise luaAB is not set
        // here.
        if (!XXConst.isLocal && !loadLocalLua)
            XXConst.luaAB = AssetBundle.LoadFromFile(XXPath.resourcePath + "lua.unity3d");

        LuaEnv luaEnv = InitLuaEnvironment();
        // The three globals are looked up after the entry script has run, so that script must
        // define them.
        luaEnv.DoString(XXConst.GetLua(XXConst.luaEnterFile), "GameMain", null);
        XXConst.chatLF = luaEnv.Global.Get<LuaFunction>("RecvIMChatMsgInfo");
        XXConst.callLuaFunc = luaEnv.Global.Get<LuaFunction>("CCallLuaFunc");
        XXConst.getValueByKey = luaEnv.Global.Get<LuaFunction>("GetLuaValueByKey");
    }

    LuaEnv InitLuaEnvironment()
    {
        var luaEnv = new LuaEnv();
        // Names passed to require go through GetLua with ".lua" removed, so require("a.lua") and
        // require("a") resolve to the same name.
        luaEnv.AddLoader((ref string filename) =>
            XXConst.GetLua(filename.Replace(".lua", "")));
        luaEnv.AddBuildin("rapidjson", XLua.LuaDLL.Lua.LoadRapidJson);
        luaEnv.AddBuildin("lpeg", XLua.LuaDLL.Lua.LoadLpeg);
        luaEnv.AddBuildin("protobuf", XLua.LuaDLL.Lua.LoadLuaProfobuf);
        return luaEnv;
    }

    private void OnApplicationFocus(bool isFocus)
    {
        // Any focus change, whether gained or lost, is reported as enter.
        if (XXConst.luaFunction.ContainsKey("OnBackground"))
        {
            XXConst.luaFunction["OnBackground"].Invoke("enter");
        }
    }

    //当程序回到桌面时，用此函数处理
    private void OnApplicationPause(bool isPause)
    {
        // Pausing reports back and resuming reports enter; all three lifecycle hooks do nothing
        // until Lua has registered OnBackground.
        if (XXConst.luaFunction.ContainsKey("OnBackground"))
        {
            if (isPause)
            {
                XXConst.luaFunction["OnBackground"].Invoke("back");
            }
            else
            {
                XXConst.luaFunction["OnBackground"].Invoke("enter");
            }
        }
    }

    //关闭程序
    void OnApplicationQuit()
    {
        if (XXConst.luaFunction.ContainsKey("OnBackground"))
        {
            XXConst.luaFunction["OnBackground"].Invoke("exit");
        }
    }


    public void OnJavaCall(string msg)
    {
        //sdk回调entry
        XXPlatformMgr.NativeCallUnity(msg);
    }

    void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        // Only LogType.Exception entries are handled. They go to the crash reporter and, if
        // registered, to Lua's Exception handler, with the condition and stack trace joined by
        // "__".
        if (type == LogType.Exception)
        {
            BuglyAgent.ReportException("Exception", condition, stackTrace);
            if (XXConst.luaFunction.ContainsKey("Exception"))
            {
                XXConst.luaFunction["Exception"].Invoke(condition + "__" + stackTrace);
            }
        }
    }

    public static void SendToDD(string _msg, string url)
    {
        // Casts mainMono to XXMain, so it needs the instance that Start stored.
        XXConst.mainMono.StartCoroutine(((XXMain) XXConst.mainMono).SendToDDIE(_msg, url));
    }

    public IEnumerator SendToDDIE(string _msg, string url)
    {
        if (!XXConst.bSendToDD)
        {
            yield break;
        }

        try
        {
            // Double quotes are swapped for single ones; the content is escaped as a JSON string.
            string msg = _msg.Replace("\"", "'");
            //发送到钉钉
            var request =
                (HttpWebRequest) WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            // For the message a"b, the swap gives a'b, and the body becomes {"msgtype": "text",
            // "text": {"content": " a'b "}}, with the padded text serialized as a JSON string.
            string str = "{ \"msgtype\": \"text\", \"text\": {\"content\":  " + JsonConvert.ToString(" " + msg + " ") + "}}";
            byte[] bs = Encoding.UTF8.GetBytes(str);
            request.ContentLength = bs.Length;

            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(bs, 0, bs.Length);
            }

            // The reply is read to the end and discarded; any failure in building, sending or
            // reading is only logged.
            using (var response = request.GetResponse())
            {
                Encoding encoding = Encoding.UTF8;
                var reader = new StreamReader(response.GetResponseStream(), encoding);
                reader.ReadToEnd();
            }
        }
        catch (Exception e)
        {
            Debug.Log("SendToDD Error!!!!!!");
            Debug.Log(e);
        }

        yield return null;
    }

    public void OnLuaException(Exception ex, string err)
    {
    }


    void OnGUI()
    {
        if (pkgType == PkgType.测试)
        {
            // A style of its own: GUIStyle.none is shared.
            GUIStyle fontStyle = new GUIStyle();
            fontStyle.fontSize = 30;
            fontStyle.fontStyle = FontStyle.Bold;
            fontStyle.alignment = TextAnchor.UpperLeft;
            fontStyle.normal.textColor = Color.white;
            GUI.Label(new Rect(80, 125, 100, 100), _lbltxt, fontStyle);
        }
    }

    void Update()
    {
        if (pkgType == PkgType.测试)
        {
            // Unscaled time keeps the reading accurate under SetTimeScale. Once a second or more
            // has gathered, frames divided by time becomes the label, and both counters reset; for
            // example, 61 frames in 1.01 s shows 60.40.
            _time += Time.unscaledDeltaTime;
            _frameCount += 1;
            if (_time >= 1 && _frameCount >= 1)
            {
                float _nowFps = (_frameCount / _time);
                _time = 0.0f;
                _frameCount = 0;
                _lbltxt = _nowFps.ToString("f2");
            }
        }
    }
}
