using System.Collections.Generic;
using System.IO;
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

public class LoaderTests : GameTest
{
    public LoaderTests()
    {
        Boot();
        Bundle("icon@dress@800102.unity3d", "800102_fui.bytes", "b_default800102 c1\nother");
        Bundle("icon@dress@800103.unity3d", "800103_fui.bytes", "fx fxC");
        Bundle("icon@pet@100.unity3d", "100.png", "");
    }

    static void Bundle(string abName, string entry, string text)
    {
        File.WriteAllBytes(XXPath.resourcePath + abName, TestServer.Zip(entry, text));
    }

    static XXGLoader NewLoader()
    {
        return (XXGLoader) UIObjectFactory.NewObject(ObjectType.Loader);
    }

    static bool Loaded(string abName)
    {
        return AssetBundle.GetAllLoadedAssetBundles().Any(ab => ab.name == abName);
    }

    [Fact]
    public void XxUrlLoadsUiPackageAndCallsDoneOnce()
    {
        var done = new List<string>();
        XXGLoader loader = NewLoader();
        loader.SetUrl("xx://Icon/dress/800102/b_default800102", done.Add);
        // Frames keep running after done so that a second call of done would show up.
        PlayerLoop.RunUntil(() => done.Count > 0, 5);
        PlayerLoop.RunUntil(() => false, 0.1f);

        Assert.Equal(new[] { "xx://Icon/dress/800102/b_default800102" }, done);
        Assert.Equal("ui://800102/b_default800102", loader.url);
        Assert.Equal("b_default800102", loader.component.name);
        Assert.Equal(5, loader.component.GetController("c1").selectedIndex);

        // The same url again while it shows: the new done at once.
        loader.SetUrl("xx://Icon/dress/800102/b_default800102", done.Add);
        Assert.Equal(2, done.Count);

        // fxC when there is no c1; -1 leaves it.
        XXGLoader fx = NewLoader();
        // 800103 has no c1, so the index goes to fxC.
        fx.SetRoleUrl("xx://Icon/dress/800103/fx", 2, done.Add);
        XXGLoader keep = NewLoader();
        keep.SetRoleUrl("xx://Icon/dress/800103/fx", -1);
        // A load that finishes after the url changed is dropped.
        XXGLoader stale = NewLoader();
        stale.SetUrl("xx://Icon/dress/800102/other", done.Add);
        stale.url = "Icon/pet/404";
        PlayerLoop.RunUntil(() => false, 0.2f);

        Assert.Equal(2, fx.component.GetController("fxC").selectedIndex);
        Assert.Equal(0, keep.component.GetController("fxC").selectedIndex);
        Assert.Equal("Icon/pet/404", stale.url);
        // One call from the repeat above and one from fx; stale's done is never called, and keep
        // passed none.
        Assert.Equal(3, done.Count);
    }

    [Fact]
    public void TexturePathLoadsTextureFromBundle()
    {
        XXGLoader loader = NewLoader();
        // In local mode the texture loads synchronously, with no frame needed.
        loader.url = "Icon/pet/100";
        Assert.Equal("100", loader.texture.nativeTexture.name);
        Assert.True(Loaded("icon@pet@100.unity3d"));

        loader.url = "Icon/pet/404";
        Assert.Null(loader.texture);
        Assert.Contains("GLoader load failed: Icon/pet/404", log);

        // Remote mode: an unknown pet icon shows Icon/pet/900101; a listed bundle the device lacks is fetched.
        using var server = new TestServer();
        byte[] pet200 = TestServer.Zip("200.png", "");
        server.files["icon@pet@200.unity3d"] = pet200;
        Bundle("icon@pet@900101.unity3d", "900101.png", "");
        // GameTest does not reset isLocal, so it is set back at the end.
        XXConst.isLocal = false;
        XXConst.resRootUrl = server.url;
        XXConst.serverMd5Dic["icon@pet@200.unity3d"] = TestServer.Md5(pet200);
        // This MD5 matches the local file, so 900101 is never downloaded.
        XXConst.serverMd5Dic["icon@pet@900101.unity3d"] = TestServer.Md5(File.ReadAllBytes(XXPath.resourcePath + "icon@pet@900101.unity3d"));

        // A texture that arrives after the url changed is dropped.
        loader.url = "Icon/pet/200";
        // 555 is unknown, so the fallback shows at once while 200 is still downloading.
        loader.url = "Icon/pet/555";
        Assert.Equal("Icon/pet/900101", loader.texture.xxpath);
        Assert.True(PlayerLoop.RunUntil(() => File.Exists(XXPath.resourcePath + "icon@pet@200.unity3d"), 5));
        Assert.Equal("Icon/pet/900101", loader.texture.xxpath);
        loader.url = "Icon/pet/200";
        Assert.True(PlayerLoop.RunUntil(() => loader.texture != null, 5));
        Assert.Equal("200", loader.texture.nativeTexture.name);
        Assert.Equal(new[] { "icon@pet@200.unity3d" }, server.requests);
        XXConst.isLocal = true;
    }

    [Fact]
    public void PackagesAndBundlesUnloadWhenNoLoaderUsesThem()
    {
        // a and b share package 800102, and c and d share the bundle for pet 100; each unloads
        // only when its last user clears its url.
        XXGLoader a = NewLoader(), b = NewLoader(), c = NewLoader(), d = NewLoader();
        a.SetUrl("xx://Icon/dress/800102/b_default800102");
        b.SetUrl("xx://Icon/dress/800102/other");
        c.url = "Icon/pet/100";
        d.url = "Icon/pet/100";
        PlayerLoop.RunUntil(() => b.component != null, 5);

        a.url = "";
        c.url = "";
        Assert.NotNull(UIPackage.GetByName("800102"));
        Assert.True(Loaded("icon@dress@800102.unity3d"));
        Assert.True(Loaded("icon@pet@100.unity3d"));

        b.url = "";
        d.url = "";
        Assert.Null(UIPackage.GetByName("800102"));
        Assert.False(Loaded("icon@dress@800102.unity3d"));
        Assert.False(Loaded("icon@pet@100.unity3d"));
    }
}
