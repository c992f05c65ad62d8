/*
 * Bridges Unity to native platform code and handles screenshots for sharing or saving. JSON
 * command strings go first to UnityCallOther, which handles "open" locally; anything else is
 * routed by platform to the Android MainActivity or to Windows test stubs. Native code answers
 * through NativeCallUnity, which can run a Lua callback and SDK setup before forwarding every
 * message to Lua. Screenshots are taken by the CutImage coroutine, which produces full JPG bytes
 * and a 150x150 thumbnail. It then hands them to either the WeChat share path or SaveImage, which
 * writes the file and asks Android to index it.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Android;
using Newtonsoft.Json.Linq;

internal class XXPlatformMgr
{

    //安卓类
    private static AndroidJavaClass androidClass;
    /// <summary>
    /// Creates the Java class handle on first use and caches it in the static field, so later
    /// native calls reuse the same handle.
    /// </summary>
    public static AndroidJavaClass GetInstanceJava()
    {
        if (androidClass == null)
        {
            androidClass = new AndroidJavaClass(XXConst.androidPkgName + ".MainActivity");
        }
        return androidClass;
    }

    //处理不同平台下Unity 请求本地代码
    public static string UnityCallOther(string jsonStr)
    {
        string send_info = "";
        // JObject.Parse throws on text that is not valid JSON, and nothing here catches it, so the
        // exception reaches the caller of UnityCallNative.
        JObject jsonObj = JObject.Parse(jsonStr);
        if (jsonObj["cmd"] != null)
        {
            // Only "open" is answered here, with "call" so that UnityCallNative stops. A missing
            // or different cmd returns an empty string and lets the platform code handle it.
            if (jsonObj["cmd"].ToString() == "open")
            {
                GameObject openInstallObj = GameObject.Find("OpenInstall");
                //唤起
                openInstallObj.GetComponent<io.openinstall.unity.OpenInstall>().Init();
                return "call";
            }
        }
        return send_info;
    }
    //请求本地
    public static string UnityCallNative(string jsonStr)
    {
        // A non-empty answer from UnityCallOther short-circuits the platform dispatch. On iOS and
        // any unlisted platform, the result stays an empty string.
        string recall = UnityCallOther(jsonStr);
        if (recall != "")
        {
            return recall;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            // On Android the raw JSON is passed unchanged to the static UnityCallAndroid method,
            // and its string return becomes the result.
            recall = GetInstanceJava().CallStatic<string>("UnityCallAndroid", jsonStr);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            recall = UnityCallWindows(jsonStr);
        }
        else
        {
            Debug.Log("OtherPlatform UnityCallNative()" + jsonStr);
        }
        return recall;
    }

    //分享到微信
    public static void Unity_CallNative_ForShare(int scene, sbyte[] mainTexData, sbyte[] thumbData)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Debug.Log("分享到微信场景: " + scene);
            // The image bytes are passed as sbyte arrays because Java's byte type is signed. The
            // scene number comes first.
            object[] arg = new object[] { scene, mainTexData, thumbData };
            GetInstanceJava().CallStatic("UnityCallAndroidWXShare", arg);
        }
        else
        {
            Debug.Log("OtherPlatform UnityCallNative()");
        }
    }

    public static void NativeCallUnity(string msg)
    {
        Debug.Log("xx_NativeCallUnity->" + msg);
        // Only this exact message triggers the Lua permission callback and SDK start. InitSdk runs
        // even when no "RequestPremission" function is registered.
        if (msg == "RequestPremissionCompleted")
        {
            //直接调用 lua中，权限弹出后的代码
            if (XXConst.luaFunction.ContainsKey("RequestPremission"))
            {
                XXConst.luaFunction["RequestPremission"].Invoke("");
                XXConst.InitDeviceID();
            }
            ((XXMain)(XXConst.mainMono)).InitSdk();
        }
        //转到lua消息
        XXConst.getValueByKey.Call(new object[] { msg, "native" });
    }
    //Windows平台使用mono调试的话，需要模拟对应的getdid和其他返回

    private static string UnityCallWindows(string jsonStr)
    {
        string send_info = "";
        JObject jsonObj = JObject.Parse(jsonStr);
        if (jsonObj["cmd"] != null)
        {
            // These stubs let mono debugging on Windows get plausible answers. Any other cmd
            // yields an empty string.
            if (jsonObj["cmd"].ToString() == "GetOAID" || jsonObj["cmd"].ToString() == "deviceId")
            {
                // Random.Range with int bounds excludes the upper bound, so a number from 1 to
                // 1999 is appended. Each call therefore returns a different ID, for example "abc"
                // + 57 giving "abc57".
                send_info = SystemInfo.deviceUniqueIdentifier + UnityEngine.Random.Range(1, 2000);
            }
            else if (jsonObj["cmd"].ToString() == "Battery")
            {
                send_info = "100";
            }
            else if (jsonObj["cmd"].ToString() == "GetIMEI")
            {
                send_info = "10000000000000";
            }
        }
        return send_info;
    }



    public static void PlatformStartCall()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Permission requests are issued one after another in the same loop, and only for
            // permissions that have not already been granted.
            string[] permissionNames = { "android.permission.READ_PHONE_STATE", Permission.ExternalStorageRead, "android.permission.REQUEST_INSTALL_PACKAGES" };
            for (int i = 0, length = permissionNames.Length; i < length; i++)
            {
                string eachName = permissionNames[i];
                if (!Permission.HasUserAuthorizedPermission(eachName))
                {
                    Debug.Log("xx请求权限-> " + eachName);
                    Permission.RequestUserPermission(eachName);
                }
                else
                {
                    Debug.Log("xx权限已开-> " + eachName);
                }
            }
        }
    }

    /// <summary>
    /// Receives the full-screen JPG bytes and the 150x150 JPG thumbnail bytes.
    /// </summary>
    public delegate void CutImageCallBack(byte[] byt, byte[] thumbData);

    public delegate void DataCallback();

    public static void ScreenshotToByteAndShare(
        string screenShotData = "",
        Action beforeScreenShot = null,
        Action afterScreenShot = null,
        CutImageCallBack callBack = null
        )
    {

        // The capture runs as a coroutine on the main MonoBehaviour, so this method returns before
        // any image exists. Sharing happens later, inside the lambda.
        XXConst.mainMono.StartCoroutine(CutImage(screenShotData, beforeScreenShot, afterScreenShot, (byt, thumbData) =>
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // Each byte is reinterpreted as a signed value for Java. For example, 200 becomes
                // -56, while values up to 127 are unchanged.
                sbyte[] mainData = new sbyte[byt.Length];
                for (int i = 0; i < byt.Length; i++)
                {
                    mainData[i] = (sbyte)byt[i];
                }
                sbyte[] thumbDataM = new sbyte[thumbData.Length];
                for (int i = 0; i < thumbData.Length; i++)
                {
                    thumbDataM[i] = (sbyte)thumbData[i];
                }
                //0：分享给好友  1：分享到朋友圈
                Unity_CallNative_ForShare(0, mainData, thumbDataM);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Fixed file names mean each share overwrites the previous files. Both paths are
                // then sent in a WXShare command.
                string path = Application.persistentDataPath + "/share1.png";
                File.WriteAllBytes(path, byt);

                string path2 = Application.persistentDataPath + "/share2.png";
                File.WriteAllBytes(path2, thumbData);
                UnityCallNative("{\"cmd\": \"WXShare\" , \"path1\" : \"" + path + "\" , \"path2\" : \"" + path2 + "\"}");
            }
            // The caller's callback runs after the platform share step, on every platform.
            if (callBack != null)
            {
                callBack(byt, thumbData);
            }
        }));
    }

    public static void CaptureScreenshot(
        string name = "",
        string screenShotData = "",
        Action beforeScreenShot = null,
        Action afterScreenShot = null
        )
    {
        // The try only covers building the name and starting the coroutine. Exceptions thrown
        // later inside CutImage or SaveImage are not caught here.
        try
        {
            string _name;
            if (string.IsNullOrEmpty(name))
            {
                _name = "Screenshot_" + GetCurTime() + ".png";
            }
            else
            {
                _name = name;
            }
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                XXConst.mainMono.StartCoroutine(CutImage(screenShotData, beforeScreenShot, afterScreenShot, (byt, thumbData) =>
                {
                    // Only the full image is saved, and the thumbnail is ignored.
                    SaveImage(_name, byt);
                }));
            }
            else
            {
                Debug.Log("该平台未实现截图!");
            }
        }
        catch
        {
            Debug.Log("截图失败!");
        }
    }

    private static IEnumerator CutImage(string screenShotData = "", Action beforeScreenShot = null, Action afterScreenShot = null, CutImageCallBack callBack = null)
    {
        float sX = 0;
        float sY = 0;
        float wWidth = Screen.width;
        float wHeight = Screen.height;
        // Format "x|y|w|h". For example, "10|20|300|400" reads a 300x400 region at (10,20).
        // "10|20" only moves the origin and keeps the full screen width and height. float.Parse
        // throws on non-numeric parts.
        if (!string.IsNullOrEmpty(screenShotData))
        {
            string[] sArr = screenShotData.Split('|');
            if (sArr.Length > 1)
            {
                sX = float.Parse(sArr[0]);
                sY = float.Parse(sArr[1]);
            }
            if (sArr.Length > 3) { 
                wWidth = float.Parse(sArr[2]);
                wHeight = float.Parse(sArr[3]);
            }
        }
        Rect r = new Rect(sX, sY, wWidth, wHeight);
        if (beforeScreenShot != null)
        {
            // This runs before the end-of-frame wait, so anything it changes on screen is already
            // part of the frame that gets read.
            beforeScreenShot();
        }
        // The texture is always screen-sized, whatever the rect. The region is copied into it at
        // (0,0).
        Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
        // ReadPixels must run after rendering finishes, otherwise it would read an incomplete
        // frame buffer.
        yield return new WaitForEndOfFrame();
        tex.ReadPixels(r, 0, 0, true);
        tex.Apply();
        if (afterScreenShot != null)
        {
            afterScreenShot();
        }

        // Yielding a plain object makes Unity resume on the next frame, which spreads the encoding
        // work over frames.
        yield return tex;
        // Encodes the whole screen-sized texture, not just the rect dimensions.
        byte[] byt = tex.EncodeToJPG();
        // Squeezes the texture to 150x150 without keeping its aspect ratio.
        Texture2D TexScale = Texture2DResize(tex, 150, 150);
        yield return TexScale;
        byte[] thumbData = TexScale.EncodeToJPG();
        if (callBack != null)
        {
            callBack(byt, thumbData);
        }
        // Both textures are destroyed after the callback. The callback only receives encoded byte
        // arrays, so it does not depend on them.
        UnityEngine.Object.Destroy(tex);
        UnityEngine.Object.Destroy(TexScale);
    }

    private static Texture2D Texture2DResize(Texture2D source, int newWidth, int newHeight)
    {
        source.filterMode = FilterMode.Point;
        // The temporary render texture must be the active one before ReadPixels, because
        // ReadPixels reads from RenderTexture.active. After reading, active is reset and the
        // temporary is released back to the pool.
        RenderTexture readerTexture = RenderTexture.GetTemporary(newWidth, newHeight, 0);
        readerTexture.filterMode = FilterMode.Point;
        RenderTexture.active = readerTexture;
        // Blit scales the whole source into the 150x150 target. Point filtering picks the nearest
        // pixels instead of blending them.
        Graphics.Blit(source, readerTexture);
        Texture2D readnewTexture = new Texture2D(newWidth, newHeight);
        readnewTexture.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        readnewTexture.Apply();  //必需的操作
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(readerTexture);
        return readnewTexture;
    }

    private static void SaveImage(string name, byte[] byt)
    {
        string path = Application.persistentDataPath;
        DirectoryInfo persistentFolder = new DirectoryInfo(path);
        // persistentDataPath/temp/photo is the default folder. Android replaces it with a folder
        // four levels up. For example, from .../0/Android/data/pkg/files it becomes
        // .../0/Pictures/capture.
        string picSavePath = path + "/temp/photo";
        // The HarmonyOS query runs on every platform. Newtonsoft accepts the single-quoted JSON,
        // and on Windows the stub answers with an empty string.
        string recall = UnityCallNative("{'cmd': 'isHarmonyOs'}");
        Debug.Log("isHarmonyOs: " + recall);
        if (Application.platform == RuntimePlatform.Android)
        {
            picSavePath = persistentFolder.Parent.Parent.Parent.Parent.FullName + "/Pictures/capture";
        }
        if (!Directory.Exists(picSavePath))
        {
            // CreateDirectory also creates any missing parent folders.
            Directory.CreateDirectory(picSavePath);
        }
        // WriteAllBytes overwrites a file that already has the same name.
        File.WriteAllBytes(picSavePath + "/" + name, byt);

        string[] scanPaths = { picSavePath + "/" + name };
        if (Application.platform == RuntimePlatform.Android)
        {
            //鸿蒙类无法触发扫描
            if (recall == "true")
            {
                SaveImageOnlyHarmonyOs(picSavePath + "/" + name);
            }
            else
            {
                ScanFile(scanPaths);
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            
        }
        else
        {
            File.WriteAllBytes(Application.dataPath + "/Screenshot" + name, byt);
        }
    }
    private static void SaveImageOnlyHarmonyOs(string path)
    {
        Debug.Log("h鸿蒙->" + path);
        UnityCallNative("{'cmd': \"SaveImage_HM\", \"path\" : \"" + path + "\"}");
    }
    private static void ScanFile(string[] paths)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            // The current Activity from UnityPlayer serves as the Context for
            // MediaScannerConnection.scanFile. Null MIME types and a null callback are passed, so
            // the file is simply indexed and no completion is reported.
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            using (AndroidJavaObject context = new AndroidJavaObject("android.media.MediaScannerConnection", jo, null))
            {
                context.CallStatic("scanFile", jo, paths, null, null);
            }
        }
    }

    private static string GetCurTime()
    {
        // Parts are joined without zero-padding. For example, month 3, day 7 and 9:05:02
        // contribute "37952", so different times can produce the same name.
        return DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
    }
}
