/*
 * Sets the bundle and Lua folders for the run. Init must run after XXConst.isLocal is set, because
 * that flag picks the bundle root; Init also creates the folder if it is missing.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// 本地路径
/// </summary>
public class XXPath
{
    //ab包目录: Remote在persistentDataPath下, Local在streamingAssetsPath下
    public static string resourcePath;
    //本地lua目录
    public static string luaPath;

    public static void Init()
    {
        resourcePath = (XXConst.isLocal ? Application.streamingAssetsPath : Application.persistentDataPath) + "/AssetBundles/";
        Directory.CreateDirectory(resourcePath);
        luaPath = Application.dataPath + "/Lua/";
    }
}
