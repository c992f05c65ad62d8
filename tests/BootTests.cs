using BaseFramework;
using FairyGUI;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void LocalBootRunsLuaEntry()
    {
        Screen.width = 2560;
        Screen.height = 1080;
        XXMain main = Boot();

        Assert.Contains("GameMain start", log);
        Assert.NotNull(GameObject.Find("GameManager").GetComponent<SoundManager>());
        Assert.NotNull(GameObject.Find("GameManager").GetComponent<HttpManager>());
        Assert.Equal(1.5f, GRoot.contentScaleFactor);
        Assert.Equal(main.ipConfig[(int) XXMain.LoginServer.曾经理][0], XXConst.loginIp);
        Assert.Equal("20000", XXConst.loginPort);
        Assert.IsType<XXGLoader>(UIObjectFactory.NewObject(ObjectType.Loader));
        Assert.Equal("FZY4JW", UIConfig.defaultFont);
        Assert.True(FontManager.sFontFactory.ContainsKey("FZY4JW"));
    }
}
