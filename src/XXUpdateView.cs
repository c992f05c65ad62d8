/*
 * Runs the start-up update as a chain of callbacks. In remote mode it fetches the config JSON,
 * then md5.json, then each file of XXConst.downloadBeforeStart in order, and then UpdateEnd loads
 * the font and hands control back to XXMain. When the login setting is 资源服配置, the login address
 * and port come from the config. Any failed download logs and ends the chain without a retry, so
 * UpdateEnd is never reached.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// 启动更新: local mode goes straight on; remote mode reads the config and the MD5 table from the resource
/// server and downloads the start-up files that are missing or changed. Progress and failure go to Debug.Log.
/// </summary>
public class XXUpdateView
{
    public static void Start(XXMain main)
    {
        if (XXConst.isLocal)
        {
            UpdateEnd(main);
            return;
        }

        XXDownload.DownloadFile(XXConst.resRootUrl + main.configFileName + ".json", "", (result, data) =>
        {
            if (result != XXDownload.XXDownEnum.ok)
            {
                Debug.Log("更新失败: 配置下载失败 " + main.configFileName);
                return;
            }

            XXConst.configInfoDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(data));
            if (main.loginIp == XXMain.LoginServer.资源服配置)
            {
                // A config without login_ip or login_port throws KeyNotFoundException inside this
                // callback.
                XXConst.loginIp = XXConst.configInfoDic["login_ip"];
                XXConst.loginPort = XXConst.configInfoDic["login_port"];
            }

            XXDownload.DownloadFile(XXConst.resRootUrl + "md5.json", "", (md5Result, md5Data) =>
            {
                if (md5Result != XXDownload.XXDownEnum.ok)
                {
                    Debug.Log("更新失败: md5.json 下载失败");
                    return;
                }

                // The whole table is replaced, and XAB_IsNewest and XAB_Fetch compare against it
                // from here on.
                XXConst.serverMd5Dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(md5Data));
                DownloadNext(main, 0);
            });
        });
    }

    //逐个下载启动文件
    private static void DownloadNext(XXMain main, int index)
    {
        // With all three files up to date, the chain runs index 0, 1, 2 and 3 without a download.
        if (index >= XXConst.downloadBeforeStart.Length)
        {
            UpdateEnd(main);
            return;
        }

        string abName = XXConst.downloadBeforeStart[index];
        if (XXABMgr.XAB_IsNewest(abName))
        {
            DownloadNext(main, index + 1);
            return;
        }

        Debug.Log("更新: 下载 " + abName);
        XXDownload.DownloadFile(XXConst.resRootUrl + abName, XXPath.resourcePath + abName, (result, data) =>
        {
            if (result != XXDownload.XXDownEnum.ok)
            {
                Debug.Log("更新失败: " + abName + " 下载失败");
                return;
            }

            DownloadNext(main, index + 1);
        });
    }

    private static void UpdateEnd(XXMain main)
    {
        Debug.Log("更新完成");
        main.XXMain_LoadFont();
        main.XXMain_UpdateEnd();
    }
}
