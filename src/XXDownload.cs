/*
 * Fetches a URL with UnityWebRequest inside a coroutine run on XXConst.mainMono, optionally writes
 * the bytes to a file, and reports the outcome through a callback. DownloadFile only constructs an
 * instance, and the constructor starts the coroutine. Each failed attempt starts a fresh coroutine
 * on the same instance, so the URL, the target path and the shrinking retry count are shared
 * across attempts.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class XXDownload
{
    public enum XXDownEnum
    {
        ok,
        error,
    }

    private string xxdwn_url = "";
    private string xxdwn_targetPath = "";

    private ushort retryTimes;
    private Action<XXDownEnum, byte[]> xxdwn_completeFun;

    public static void XXDownLog(string txt)
    {
    }

    public static void DownloadFile(string _url, string _toPath, Action<XXDownEnum, byte[]> _completeFun,
        ushort _retrytimes = 20, bool isNet = true)
    {
        new XXDownload(_url, _toPath, _completeFun, _retrytimes, isNet);
    }

    public XXDownload(string _url, string _toPath, Action<XXDownEnum, byte[]> _completeFun, ushort _retrytimes,
        bool isNet)
    {
        retryTimes = _retrytimes;

        xxdwn_url = _url;
        xxdwn_targetPath = _toPath;
        xxdwn_completeFun = _completeFun;
        if (isNet)
        {
            // Appended once here and not per retry, so all attempts of one download request the
            // same URL; the value changes each second, which gives later downloads a different
            // query string.
            xxdwn_url += "?v=" + System.DateTime.Now.ToString("MMddHHmmss");
        }

        XXConst.mainMono.StartCoroutine(xxdwn_download());
    }

    #region 协程下载

    IEnumerator xxdwn_download()
    {
        UnityWebRequest request = UnityWebRequest.Get(xxdwn_url);
        request.SendWebRequest();
        yield return new WaitUntil(() => request.isDone);
        if (request.isNetworkError || request.isHttpError)
        {
            UnityEngine.Debug.Log("下载-失败(" + retryTimes + "): " + xxdwn_url);
            // Decremented before the check, so a count of 20 allows 20 attempts: the twentieth
            // failure brings it to 0 and reports error with null data.
            retryTimes = (ushort) (retryTimes - 1);
            if (retryTimes <= 0)
            {
                xxdwn_completeFun(XXDownEnum.error, null);
            }
            else
            {
                XXConst.mainMono.StartCoroutine(xxdwn_download());
            }

            request.Dispose();
            yield break;
        }

        // An empty target path skips the file write, as LoadFont_Server does when it only needs
        // the bytes.
        if (xxdwn_targetPath.Length > 0)
        {
            XXDownLog("写入文件:" + xxdwn_targetPath);
            File.WriteAllBytes(xxdwn_targetPath, request.downloadHandler.data);
        }

        if (xxdwn_completeFun != null)
        {
            xxdwn_completeFun(XXDownEnum.ok, request.downloadHandler.data);
        }

        if (xxdwn_url.StartsWith("C:"))
        {
            XXDownLog("读取-完成:  " + xxdwn_url + "|" + xxdwn_targetPath);
        }
        else
        {
            XXDownLog("下载-完成:  " + xxdwn_url + "|" + xxdwn_targetPath);
        }

        request.Dispose();
        yield return null;
    }

    #endregion
}
