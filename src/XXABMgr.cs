/*
 * Loads Texture2D assets out of AssetBundles named by a decoded url, and in remote mode first
 * downloads a bundle whose local copy is missing or differs from the server's MD5. Opened bundles
 * are kept in the static abDic, so every caller shares them and each file is opened once until it
 * is released. Loading does not count users: XAB_UseAB raises a per-bundle count, ReleaseAB lowers
 * it, and at zero the bundle is unloaded and dropped from abDic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// 贴图ab包管理: loads textures from their bundles and counts the users of each bundle.
/// </summary>
public class XXABMgr
{
    //ab包名->已加载的包
    private static Dictionary<string, AssetBundle> abDic = new Dictionary<string, AssetBundle>();
    //ab包名->使用数
    private static Dictionary<string, int> useDic = new Dictionary<string, int>();

    //本地文件存在且md5与服务器一致
    public static bool XAB_IsNewest(string abName)
    {
        string path = XXPath.resourcePath + abName;
        // A bundle the server table does not list never counts as newest, and the two MD5 strings
        // must match exactly.
        return File.Exists(path) && XXConst.serverMd5Dic.ContainsKey(abName) && XXUtil.Md5ByFile(path) == XXConst.serverMd5Dic[abName];
    }

    /// <summary>
    /// Remote mode: a bundle listed in serverMd5Dic that is missing or changed is fetched from the resource server first.
    /// </summary>
    public static void XAB_Fetch(string abName, ushort retryTimes, Action done)
    {
        // Nothing is fetched in local mode, or for a bundle the server does not list.
        if (XXConst.isLocal || !XXConst.serverMd5Dic.ContainsKey(abName) || XAB_IsNewest(abName))
        {
            done();
            return;
        }

        // The download result is ignored, so done runs and the load is tried even after a failed
        // download.
        XXDownload.DownloadFile(XXConst.resRootUrl + abName, XXPath.resourcePath + abName, (result, data) => done(), retryTimes);
    }

    public static void XAB_LoadTexture(string path, Action<string, Texture2D> callback)
    {
        XXUrl xxUrl = XXUtil.DecodeUrl(path);
        if (xxUrl.abName == null)
        {
            callback(path, null);
            return;
        }

        XAB_Fetch(xxUrl.abName, 20, () =>
        {
            AssetBundle ab;
            if (!abDic.TryGetValue(xxUrl.abName, out ab))
            {
                ab = AssetBundle.LoadFromFile(XXPath.resourcePath + xxUrl.abName);
                // A bundle that fails to open is not cached, so the next request tries the file
                // again.
                if (ab != null)
                {
                    abDic[xxUrl.abName] = ab;
                }
            }

            callback(path, ab == null ? null : ab.LoadAsset<Texture2D>(xxUrl.pkgName));
        });
    }

    public static void XAB_UseAB(string path)
    {
        string abName = XXUtil.DecodeUrl(path).abName;
        useDic[abName] = (useDic.ContainsKey(abName) ? useDic[abName] : 0) + 1;
    }

    //使用数为0时卸载
    public static void ReleaseAB(string path)
    {
        string abName = XXUtil.DecodeUrl(path).abName;
        if (abName == null || !useDic.ContainsKey(abName))
        {
            return;
        }

        useDic[abName] -= 1;
        if (useDic[abName] <= 0)
        {
            useDic.Remove(abName);
            if (abDic.ContainsKey(abName))
            {
                // Passing true also destroys the textures already taken from this bundle.
                abDic[abName].Unload(true);
                abDic.Remove(abName);
            }
        }
    }
}
