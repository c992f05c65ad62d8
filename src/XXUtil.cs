/*
 * Static helpers used across the client: Unix timestamps, debug dumps of collections and bundles,
 * conversion of FairyGUI-style paths into package parts and asset bundle names, MD5 hex digests, a
 * sorted key=value string, config lookups and the _SQ path variant. DecodeUrl and GetSpecialPath
 * read XXConst.isLocal and XXConst.gameType, so their output depends on the mode XXMain set at
 * startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using XLua;

public class XXUtil
{
    public static long XX_Util_GetTimeStamp()
    {
        System.TimeSpan span = (System.DateTime.Now.ToUniversalTime() - new System.DateTime(1970, 1, 1, 0, 0, 0, 0));
        // Convert.ToInt64 rounds the seconds to the nearest whole value, with halves going to
        // even, so 10.6 s gives 11 rather than 10.
        return Convert.ToInt64(span.TotalSeconds);
    }


    public static long GetTimeStampMS()
    {
        System.DateTime dt = DateTime.Now;
        dt = dt.ToUniversalTime();
        // 621355968000000000 is the tick count of the Unix epoch. Dividing by 10000 ticks per
        // millisecond truncates, unlike the seconds version above, which rounds.
        return (dt.Ticks - 621355968000000000L) / 10000;
    }

    /// <summary>
    /// dic数据打印方法
    /// </summary>
    /// <param name="dictionary">Dictionary.</param>
    /// <param name="onlyValue"></param>
    public static void PrintDic<T, T1>(Dictionary<T, T1> dictionary, bool onlyValue = false)
    {
        Debug.Log("print Dictionary------------");
        foreach (KeyValuePair<T, T1> opt in dictionary)
        {
            if (onlyValue)
            {
                Debug.Log(" value:" + opt.Value);
            }
            else
            {
                Debug.Log("key:" + opt.Key + " value:" + opt.Value);
            }
        }
    }

    /// <summary>
    /// list数据打印方法
    /// </summary>
    /// <param name="_list">List.</param>
    public static void PrintList<T>(List<T> _list)
    {
        Debug.Log("print List------------");
        for (int i = 0; i < _list.Count; i++)
        {
            Debug.Log(_list[i]);
        }
    }
    
    /// <summary>
    /// ab数据打印方法
    /// </summary>
    /// <param name="ab">AssetBundle.</param>
    public static void PrintABNameList(AssetBundle ab)
    {
        Debug.Log("print List------------");
        foreach (var name in ab.GetAllAssetNames())
        {
            Debug.Log(name);
        }
    }

    /// <summary>
    /// 解析Fgui url地址   按照引号传入
    /// </summary>
    /// <param name="url"></param>
    public static XXUrl DecodeUrl(string url)
    {
        XXUrl xxUrl = new XXUrl();
        if (url == null || url == string.Empty)
        {
            return xxUrl;
        }

        string tmp = url.Replace("ui://", "");
        if (tmp.IndexOf('/') == -1)
        {
            return xxUrl;
        }


        if (url.StartsWith("xx:"))
        {
            return xxUrl;
        }


        int index = tmp.LastIndexOf("/");
        xxUrl.originUrl = url;
        xxUrl.pkgPath = tmp.Substring(0, index);
        xxUrl.pkgName = tmp.Substring(index + 1);

        xxUrl.abName = url.Replace("/", "@").ToLower() + ".unity3d";

        // In local 石器 mode, _SQ is appended to the whole package path rather than to its first
        // segment as in GetSpecialPath, and abName keeps the unsuffixed form; the example becomes
        // "Icon/pet_SQ/12".
        if (XXConst.isLocal && XXConst.gameType == (int) XXMain.GameType.石器 && xxUrl.pkgPath.IndexOf("_SQ") == -1)
        {
            string newPkg = xxUrl.pkgPath + "_SQ";

            xxUrl.originUrl = xxUrl.originUrl.Replace(xxUrl.pkgPath, newPkg);
            xxUrl.pkgPath = newPkg;
        }

        return xxUrl;
    }

    /*MD5加密算法*/

    /// <summary>
    /// MD5加密文件
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static string Md5ByFile(string filePath)
    {
        FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        // The digest is written as lowercase hex, two characters per byte, 32 characters in all.
        byte[] retVal = md5.ComputeHash(stream);
        stream.Close();
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < retVal.Length; i++)
        {
            sb.Append(retVal[i].ToString("x2"));
        }

        return sb.ToString();
    }

    public static string XXUtil_md5(string source)
    {
        System.Security.Cryptography.MD5CryptoServiceProvider md5 =
            new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] data = System.Text.Encoding.UTF8.GetBytes(source);
        byte[] md5Data = md5.ComputeHash(data, 0, data.Length);
        md5.Clear();

        string destString = "";
        for (int i = 0; i < md5Data.Length; i++)
        {
            // Uses the same lowercase two-digit hex per byte as Md5ByFile, so both give matching
            // strings for identical bytes.
            destString += System.Convert.ToString(md5Data[i], 16).PadLeft(2, '0');
        }

        destString = destString.PadLeft(32, '0');

        return destString;
    }

    public static string DictionaryRankByKey(Dictionary<string, string> dic)
    {
        var sb = new System.Text.StringBuilder();
        // Sorted by key (default string order); empty values are skipped, and pairs are joined with no
        // separator.
        var items = dic.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
        foreach (var item in items)
        {
            // For {b:"2", a:"1", c:""}, the result is "a=1b=2".
            if (!string.IsNullOrEmpty(item.Value))
            {
                sb.Append(item.Key + "=" + item.Value);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// 设置加速
    /// </summary>
    /// <param name="scale"></param>
    public static void SetTimeScale(int scale)
    {
        // Takes whole numbers only; 0 freezes scaled time, while XXMain's FPS counter keeps using
        // unscaled time.
        Time.timeScale = scale;
    }

    public static string GetInfoByKey(string key)
    {
        // A missing dictionary and a missing key both give an empty string, the same as a stored
        // empty value.
        if (XXConst.configInfoDic == null)
        {
            return "";
        }

        if (XXConst.configInfoDic.ContainsKey(key))
        {
            return XXConst.configInfoDic[key];
        }
        else
        {
            return "";
        }
    }


    /// <summary>
    /// 和fgui解析url一样,假如是石器
    /// 给路径的第一级目录加上_SQ,例如Icon/role/201205/StandPose会返回Icon_SQ/role/201205/StandPose,在石器动态替换换肤使用
    /// 注意cs代码调用此方法
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string GetSpecialPath(string path)
    {
        if (XXConst.isLocal && XXConst.gameType == (int) XXMain.GameType.石器)
        {
            // Throws when path has no slash.
            string maintype = path.Substring(0, path.IndexOf("/"));
            // A first segment that already has _SQ is left alone, so "Icon_SQ/role/1" comes back
            // unchanged; outside local 石器 mode, the path is returned as is.
            if (maintype.IndexOf("_SQ") == -1)
            {
                return path.Insert(maintype.Length, "_SQ");
            }
        }

        return path;
    }
}
