using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using XLua;

/// <summary>
/// 全局配置: filled by XXMain and XXUpdateView, read by the rest; Lua puts its handlers into luaFunction.
/// </summary>
public static class XXConst
{
    public static int gameType;
    public static MonoBehaviour mainMono;
    public static bool isLocal;
    public static string loginIp;
    public static string loginPort;
    public static string resRootUrl;
    public static RuntimePlatform platform;
    public static string androidPkgName;
    public static int pkgType;
    public static string appId;
    public static string adType;
    public static bool bSendToDD;

    //服务器配置,读取前为null
    public static Dictionary<string, string> configInfoDic;
    //ab包名->md5
    public static Dictionary<string, string> serverMd5Dic = new Dictionary<string, string>();
    //启动前需要下载的文件,[0]是字体包
    public static string[] downloadBeforeStart = { "font.unity3d", "proto.unity3d", "lua.unity3d" };

    public static AssetBundle protoAB;
    public static AssetBundle luaAB;
    public static string luaEnterFile = "GameMain";

    public static LuaFunction chatLF;
    public static LuaFunction callLuaFunc;
    public static LuaFunction getValueByKey;
    //lua注册的回调
    public static Dictionary<string, Action<string>> luaFunction = new Dictionary<string, Action<string>>();

    public static string deviceID;

    /// <summary>
    /// The script's bytes: from the lua bundle when it is loaded, else from the local Lua folder; null if missing.
    /// </summary>
    public static byte[] GetLua(string name)
    {
        name = name.Replace('.', '/');
        if (luaAB != null)
        {
            TextAsset asset = luaAB.LoadAsset<TextAsset>(name);
            return asset == null ? null : asset.bytes;
        }

        string path = XXPath.luaPath + name + ".lua";
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    public static void InitDeviceID()
    {
        deviceID = XXPlatformMgr.UnityCallNative("{\"cmd\":\"deviceId\"}");
    }
}
