/*
 * The first test runs XXDownload.DownloadFile against a TestServer. A found file is written to
 * disk and its bytes are passed on as ok. A missing path is requested three times and then
 * reported as error with null. With isNet false, a local path is read directly. The second test
 * checks XXUtil rules: timestamps in seconds and milliseconds, MD5 of text and of a file,
 * key-sorted joining, url decoding with and without the game-type suffix, config lookups, and a
 * time scale of 0 holding back a WaitForSeconds coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class UtilTests : GameTest
{
    [Fact]
    public void DownloadWritesFileOrHandsBytesOnAndRetries()
    {
        Boot();
        using var server = new TestServer();
        server.files["a.bin"] = new byte[] { 7, 8, 9 };
        var results = new List<string>();
        Directory.CreateDirectory(tempDir);
        // Results are recorded as "result:bytes", so the two concurrent downloads can be checked
        // regardless of order.
        Action<XXDownload.XXDownEnum, byte[]> done = (r, data) => results.Add(r + ":" + (data == null ? "null" : string.Join(",", data)));

        XXDownload.DownloadFile(server.url + "a.bin", tempDir + "/a.bin", done, 3);
        // An empty save path means only the bytes are handed on.
        XXDownload.DownloadFile(server.url + "missing", "", done, 3);
        Assert.True(PlayerLoop.RunUntil(() => results.Count == 2, 5));
        Assert.Contains("ok:7,8,9", results);
        Assert.Contains("error:null", results);
        Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(tempDir + "/a.bin"));
        // The retry count of 3 yields exactly three requests before error is reported.
        Assert.Equal(3, server.requests.FindAll(r => r == "missing").Count);

        // isNet false keeps the url as it is: a local path is read.
        XXDownload.DownloadFile(tempDir + "/a.bin", "", done, 1, false);
        Assert.True(PlayerLoop.RunUntil(() => results.Count == 3, 5));
        Assert.Equal("ok:7,8,9", results[2]);
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so with a time scale of 0 it does not finish.
    /// </summary>
    IEnumerator Wait(List<string> done)
    {
        yield return new WaitForSeconds(0.05f);
        done.Add("waited");
    }

    [Fact]
    public void UtilRules()
    {
        Assert.InRange(XXUtil.XX_Util_GetTimeStamp() - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -1, 1);
        Assert.InRange(XXUtil.GetTimeStampMS() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 1000);

        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", XXUtil.XXUtil_md5("abc"));
        Directory.CreateDirectory(tempDir);
        File.WriteAllText(tempDir + "/abc.txt", "abc");
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", XXUtil.Md5ByFile(tempDir + "/abc.txt"));

        // Keys are taken in order a, b, c, d; the empty and null values are dropped, and the pairs
        // are joined with no separator.
        Assert.Equal("a=1b=2", XXUtil.DictionaryRankByKey(new Dictionary<string, string> { { "b", "2" }, { "c", "" }, { "d", null }, { "a", "1" } }));

        XXUrl url = XXUtil.DecodeUrl("Icon/pet/100");
        // The path runs up to the last slash and the name follows it; the bundle name lowercases
        // the path, replaces slashes with @ and adds ".unity3d".
        Assert.Equal(("Icon/pet", "100", "icon@pet@100.unity3d"), (url.pkgPath, url.pkgName, url.abName));
        Assert.Null(XXUtil.DecodeUrl("xx://Icon/pet/100").abName);
        Assert.Null(XXUtil.DecodeUrl("Icon").abName);
        Assert.Equal("Icon/role/1/StandPose", XXUtil.GetSpecialPath("Icon/role/1/StandPose"));

        // With isLocal set and the 石器 game type, "_SQ" is appended to the first path segment of
        // both ui urls and Icon paths.
        XXConst.isLocal = true;
        XXConst.gameType = (int) XXMain.GameType.石器;
        url = XXUtil.DecodeUrl("ui://Main/btn");
        Assert.Equal(("ui://Main_SQ/btn", "Main_SQ"), (url.originUrl, url.pkgPath));
        Assert.Equal("Icon_SQ/role/1/StandPose", XXUtil.GetSpecialPath("Icon/role/1/StandPose"));
        XXConst.gameType = (int) XXMain.GameType.魔力;

        // With no config dictionary the lookup gives "", and a missing key also gives "".
        Assert.Equal("", XXUtil.GetInfoByKey("default_font"));
        XXConst.configInfoDic = new Dictionary<string, string> { { "default_font", "FZY4JW" } };
        Assert.Equal("FZY4JW", XXUtil.GetInfoByKey("default_font"));
        Assert.Equal("", XXUtil.GetInfoByKey("login_ip"));

        Boot();
        var waited = new List<string>();
        XXUtil.SetTimeScale(0);
        XXConst.mainMono.StartCoroutine(Wait(waited));
        // RunUntil returns false when its time limit runs out first.
        Assert.False(PlayerLoop.RunUntil(() => waited.Count > 0, 0.3f));
        XXUtil.SetTimeScale(1);
        Assert.True(PlayerLoop.RunUntil(() => waited.Count > 0, 0.3f));
    }
}
