using BaseFramework;
using System.IO;
using FairyGUI;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void LocalBootRunsLuaEntry()
    {
        // GameTest's constructor resets the screen to 1280x720, so the size must be set here,
        // before Boot.
        Screen.width = 2560;
        Screen.height = 1080;
        XXMain main = Boot();

        Assert.Contains("GameMain start", log);
        Assert.NotNull(GameObject.Find("GameManager").GetComponent<SoundManager>());
        Assert.NotNull(GameObject.Find("GameManager").GetComponent<HttpManager>());
        Assert.Equal(1.5f, GRoot.contentScaleFactor);
        // With no login server chosen in the inspector, the login IP comes from the first ipConfig
        // entry for 曾经理.
        Assert.Equal(main.ipConfig[(int) XXMain.LoginServer.曾经理][0], XXConst.loginIp);
        Assert.Equal("20000", XXConst.loginPort);
        // Boot has to register XXGLoader as FairyGUI's loader; a plain GLoader here means that
        // registration did not happen.
        Assert.IsType<XXGLoader>(UIObjectFactory.NewObject(ObjectType.Loader));
        Assert.Equal("FZY4JW", UIConfig.defaultFont);
        Assert.True(FontManager.sFontFactory.ContainsKey("FZY4JW"));
    }
}

public class RemoteStartTests : GameTest
{
    readonly TestServer server = new TestServer();
    /// <summary>
    /// The MD5s in md5.json are taken over these zipped bytes, not over the text inside them.
    /// </summary>
    readonly byte[] font = TestServer.Zip("remotefont.ttf", "");
    readonly byte[] proto = TestServer.Zip("login.proto", "message Login {}");
    readonly byte[] lua = TestServer.Zip(
        "GameMain.lua", "local u = require('game.util')\nprint('remote entry ' .. u.name)\nfunction GetLuaValueByKey() end",
        "game/util.lua", "return { name = 'util' }");

    public RemoteStartTests()
    {
        server.files["config.json"] = System.Text.Encoding.UTF8.GetBytes(
            "{\"default_font\":\"remotefont\",\"login_ip\":\"127.0.0.1\",\"login_port\":\"20000\"}");
        server.files["md5.json"] = System.Text.Encoding.UTF8.GetBytes(
            "{\"font.unity3d\":\"" + TestServer.Md5(font) + "\",\"proto.unity3d\":\"" + TestServer.Md5(proto) +
            "\",\"lua.unity3d\":\"" + TestServer.Md5(lua) + "\"}");
        // lua.unity3d is left off the server here, so each test decides: the first adds it, the
        // second gets a 404.
        server.files["font.unity3d"] = font;
        server.files["proto.unity3d"] = proto;
    }

    void SetRemote(XXMain main)
    {
        main.loadType = XXMain.ResLoadType.Remote;
        main.resourceIP = server.url;
        // With 资源服配置, the login IP and port come from config.json rather than ipConfig.
        main.loginIp = XXMain.LoginServer.资源服配置;
    }

    [Fact]
    public void RemoteStartUpLoadsBundlesFromResourceServer()
    {
        server.files["lua.unity3d"] = lua;
        // proto.unity3d is already up to date on the device.
        System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/AssetBundles");
        // This copy matches its MD5 in md5.json, so proto.unity3d must never be requested (see the
        // request list below).
        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/AssetBundles/proto.unity3d", proto);

        Boot(SetRemote);

        Assert.Contains("remote entry util", log);
        // Order matters: config.json, then md5.json, then only the bundles that are out of date.
        Assert.Equal(new[] { "config.json", "md5.json", "font.unity3d", "lua.unity3d" }, server.requests);
        Assert.Equal("127.0.0.1", XXConst.loginIp);
        Assert.Equal("20000", XXConst.loginPort);
        Assert.Equal(new[] { "login.proto" }, XXConst.protoAB.GetAllAssetNames());
        // The font is applied a few frames after Lua starts, so the test waits for it.
        Assert.True(PlayerLoop.RunUntil(() => UIConfig.defaultFont == "remotefont", 5));
        Assert.True(FontManager.sFontFactory.ContainsKey("remotefont"));
        server.Dispose();
    }

    [Fact]
    public void FailedDownloadStopsStartUp()
    {
        // Boot is not used because it asserts that Lua starts, and here start-up must fail.
        var main = new GameObject("GameManager").AddComponent<XXMain>();
        SetRemote(main);
        // lua.unity3d is missing on the server: 20 tries, then the start-up stops.
        PlayerLoop.RunUntil(() => log.Contains("更新失败: lua.unity3d 下载失败"), 15);

        Assert.Equal(20, server.requests.FindAll(r => r == "lua.unity3d").Count);
        // Extra frames make sure nothing starts Lua later.
        PlayerLoop.RunUntil(() => false, 0.3f);
        Assert.Null(XXConst.getValueByKey);
        Assert.DoesNotContain("更新完成", log);

        // A font bundle that can't be read leaves the fonts as they are.
        File.Delete(XXPath.resourcePath + "font.unity3d");
        main.XXMain_LoadFont();
        Assert.True(PlayerLoop.RunUntil(() => log.Contains("字体加载失败: " + XXPath.resourcePath + "font.unity3d"), 5), string.Join("\n", log));
        server.Dispose();
    }
}
