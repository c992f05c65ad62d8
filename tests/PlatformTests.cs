using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PlatformTests : GameTest
{
    [Fact]
    public void NativeCallReachesLua()
    {
        XXMain main = Boot();
        var asked = new List<string>();
        XXConst.luaFunction["RequestPremission"] = asked.Add;

        // Only RequestPremissionCompleted is passed on to Lua (with ""), but both calls go through
        // GetLuaValueByKey.
        main.OnJavaCall("RequestPremissionCompleted");
        main.OnJavaCall("payDone");

        Assert.Equal(new[] { "" }, asked);
        Assert.StartsWith(SystemInfo.deviceUniqueIdentifier, XXConst.deviceID);
        Assert.Contains("initsdk()", log);
        Assert.Contains("GetLuaValueByKey\tRequestPremissionCompleted\tnative", log);
        Assert.Contains("GetLuaValueByKey\tpayDone\tnative", log);
    }

    [Fact]
    public void UnityCallsNative()
    {
        Application.platform = RuntimePlatform.Android;
        Boot();
        XXPlatformMgr.UnityCallNative("{\"cmd\":\"Battery\"}");
        Assert.Contains("AndroidJava com.garvovan.mlml.MainActivity.UnityCallAndroid({\"cmd\":\"Battery\"})", log);
        Assert.Equal("call", XXPlatformMgr.UnityCallNative("{\"cmd\":\"open\"}"));
        Assert.Contains("OpenInstall Init", log);

        // Each permission not yet granted is asked for once.
        XXPlatformMgr.PlatformStartCall();
        XXPlatformMgr.PlatformStartCall();
        Assert.Equal(3, log.FindAll(l => l.StartsWith("Permission requested: ")).Count);

        // In the editor, native calls get fixed answers; the device ID gets a suffix from 1 to
        // 1999.
        Application.platform = RuntimePlatform.WindowsEditor;
        string id = XXPlatformMgr.UnityCallNative("{\"cmd\":\"deviceId\"}");
        Assert.StartsWith(SystemInfo.deviceUniqueIdentifier, id);
        Assert.InRange(int.Parse(id.Substring(SystemInfo.deviceUniqueIdentifier.Length)), 1, 1999);
        Assert.StartsWith(SystemInfo.deviceUniqueIdentifier, XXPlatformMgr.UnityCallNative("{\"cmd\":\"GetOAID\"}"));
        Assert.Equal("100", XXPlatformMgr.UnityCallNative("{\"cmd\":\"Battery\"}"));
        Assert.Equal("10000000000000", XXPlatformMgr.UnityCallNative("{\"cmd\":\"GetIMEI\"}"));
    }

    // Width and height from a JPEG's start-of-frame marker.
    static (int, int) JpegSize(byte[] jpg)
    {
        // The first 0xC0 byte after the SOI is taken as the SOF0 marker; after it come the length
        // (2 bytes), the precision (1), the height (2) and the width (2). The result is (width,
        // height).
        int i = System.Array.FindIndex(jpg, 2, b => b == 0xC0);
        return ((jpg[i + 6] << 8) | jpg[i + 7], (jpg[i + 4] << 8) | jpg[i + 5]);
    }

    [Fact]
    public void CaptureAndShare()
    {
        // The path is made to look like Android's, so the capture folder comes out as
        // tempDir/0/Pictures.
        Application.persistentDataPath = tempDir + "/0/Android/data/pkg/files";
        Application.platform = RuntimePlatform.Android;
        Boot();
        bool before = false, after = false;
        XXPlatformMgr.ScreenshotToByteAndShare("0|0|200|100", () => before = true, () => after = true);
        Assert.True(PlayerLoop.RunUntil(() => log.Exists(l => l.Contains("UnityCallAndroidWXShare(0, SByte[")), 5));
        Assert.True(before && after);

        Application.platform = RuntimePlatform.IPhonePlayer;
        string share1 = Application.persistentDataPath + "/share1.png", share2 = Application.persistentDataPath + "/share2.png";
        XXPlatformMgr.ScreenshotToByteAndShare("0|0|200|100");
        Assert.True(PlayerLoop.RunUntil(() => File.Exists(share2), 5));
        // share1 is the full 1280x720 screen that GameTest sets; share2 is a 150x150 copy.
        Assert.Equal((1280, 720), JpegSize(File.ReadAllBytes(share1)));
        Assert.Equal((150, 150), JpegSize(File.ReadAllBytes(share2)));

        XXPlatformMgr.CaptureScreenshot("a.png");
        Assert.True(PlayerLoop.RunUntil(() => File.Exists(Application.persistentDataPath + "/temp/photo/a.png"), 5));
        Application.platform = RuntimePlatform.Android;
        XXPlatformMgr.CaptureScreenshot("b.png");
        Assert.True(PlayerLoop.RunUntil(() => File.Exists(tempDir + "/0/Pictures/capture/b.png"), 5));
        Assert.Contains(log, l => l.Contains("MediaScannerConnection.scanFile(") && l.Contains("/Pictures/capture/b.png"));
        Application.platform = RuntimePlatform.WindowsEditor;
        XXPlatformMgr.CaptureScreenshot();
        Assert.Contains("该平台未实现截图!", log);
    }
}
