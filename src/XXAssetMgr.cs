using System;
using System.Collections;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

/// <summary>
/// UI包ab管理: loads the package bundles of xx:// urls into FairyGUI and removes a package when no loader shows it.
/// </summary>
class XXAssetMgr
{
    //单例
    private static readonly XXAssetMgr xasmgr_ins = new XXAssetMgr();
    public static XXAssetMgr XASMGR_Instance
    {
        get { return XXAssetMgr.xasmgr_ins; }
    }

    //包名->ab包
    private Dictionary<string, AssetBundle> abDic = new Dictionary<string, AssetBundle>();
    //包名->显示它的loader数
    private Dictionary<string, int> urlCountDic = new Dictionary<string, int>();

    /// <summary>
    /// resType is like Icon/dress/800102, whose bundle is icon@dress@800102.unity3d; isAsync calls back on a
    /// later frame; retryTimes is for the download in remote mode (0: XXDownload's default).
    /// </summary>
    public void XAB_LoadResource(string resType, Action<string, bool> callback, bool isAsync, int retryTimes)
    {
        if (isAsync)
        {
            XXConst.mainMono.StartCoroutine(LoadNextFrame(resType, callback, retryTimes));
            return;
        }

        XXUrl xxUrl = XXUtil.DecodeUrl(resType);
        string pkgName = xxUrl.pkgName;
        string abName = xxUrl.abName;
        XXABMgr.XAB_Fetch(abName, (ushort) (retryTimes > 0 ? retryTimes : 20), () =>
        {
            if (!abDic.ContainsKey(pkgName))
            {
                AssetBundle ab = AssetBundle.LoadFromFile(XXPath.resourcePath + abName);
                if (ab == null)
                {
                    callback(resType, false);
                    return;
                }

                UIPackage.AddPackage(ab);
                abDic[pkgName] = ab;
            }

            callback(resType, true);
        });
    }

    private IEnumerator LoadNextFrame(string resType, Action<string, bool> callback, int retryTimes)
    {
        yield return null;
        XAB_LoadResource(resType, callback, false, retryTimes);
    }

    /// <summary>
    /// A loader's url changes from oldUrl to newUrl: counts the loaders showing each package's ui:// urls.
    /// </summary>
    public void XAB_Set_Url(string oldUrl, string newUrl)
    {
        string newPkg = GetPkgName(newUrl);
        if (newPkg != null)
        {
            urlCountDic[newPkg] = (urlCountDic.ContainsKey(newPkg) ? urlCountDic[newPkg] : 0) + 1;
        }

        string oldPkg = GetPkgName(oldUrl);
        if (oldPkg != null && urlCountDic.ContainsKey(oldPkg))
        {
            urlCountDic[oldPkg] -= 1;
            if (urlCountDic[oldPkg] <= 0)
            {
                //没有loader使用,卸载
                urlCountDic.Remove(oldPkg);
                UIPackage.RemovePackage(oldPkg);
                if (abDic.ContainsKey(oldPkg))
                {
                    abDic[oldPkg].Unload(true);
                    abDic.Remove(oldPkg);
                }
            }
        }
    }

    //ui://800102/b_default800102 -> 800102
    private static string GetPkgName(string url)
    {
        if (url == null || !url.StartsWith("ui://") || url.IndexOf("/", 5) == -1)
        {
            return null;
        }

        return url.Substring(5, url.IndexOf("/", 5) - 5);
    }
}
