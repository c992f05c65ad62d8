using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class Thrower : MonoBehaviour
{
    public bool inUpdate;

    void Update()
    {
        // inUpdate is cleared before the throw, so Update throws in one frame only.
        if (!inUpdate) return;
        inUpdate = false;
        throw new InvalidOperationException("update");
    }

    void Fail()
    {
        throw new InvalidOperationException("invoke");
    }

    public IEnumerator Throw(string message)
    {
        // The yield makes this an iterator, so the throw comes on the first MoveNext inside the
        // coroutine, not when Throw is called.
        throw new InvalidOperationException(message);
#pragma warning disable CS0162
        yield break;
    }
}

public class LifecycleTests : GameTest
{
    [Fact]
    public void FocusPauseQuitReachLua()
    {
        Boot();
        PlayerLoop.Focus(true);
        var seen = new List<string>();
        // This is registered after Focus(true), so that call is not recorded.
        XXConst.luaFunction["OnBackground"] = seen.Add;
        PlayerLoop.Focus(false);
        PlayerLoop.Pause(true);
        PlayerLoop.Pause(false);
        PlayerLoop.Quit();
        Assert.Equal(new[] { "enter", "back", "enter", "exit" }, seen);
    }

    [Fact]
    public void ExceptionsGoToBuglyAndLuaAfterStartUp()
    {
        var seen = new List<string>();
        XXConst.luaFunction["Exception"] = seen.Add;
        var thrower = new GameObject("Thrower").AddComponent<Thrower>();
        thrower.StartCoroutine(thrower.Throw("early"));
        Boot();
        // An exception thrown before start-up reaches neither Lua nor Bugly.
        Assert.Empty(seen);

        thrower.StartCoroutine(thrower.Throw("coroutine"));
        thrower.inUpdate = true;
        // A zero delay still runs on the next frame, after the coroutine and Update.
        thrower.Invoke("Fail", 0);
        PlayerLoop.Frame();

        Assert.Equal(3, seen.Count);
        Assert.StartsWith("InvalidOperationException: coroutine__", seen[0]);
        Assert.Contains("Thrower.Throw", seen[0]);
        Assert.StartsWith("InvalidOperationException: update__", seen[1]);
        Assert.StartsWith("InvalidOperationException: invoke__", seen[2]);
        Assert.Equal(3, log.FindAll(l => l.StartsWith("BuglyAgent.ReportException Exception: ")).Count);
    }

    [Fact]
    public void SendToDDPostsTextMessageWhenSet()
    {
        Boot();
        using var server = new TestServer();
        // bSendToDD is false here, as GameTest resets it, so nothing is posted.
        XXMain.SendToDD("say \"hi\"", server.url + "dd");
        XXConst.bSendToDD = true;
        XXMain.SendToDD("say \"hi\"\n\\o/", server.url + "dd");
        XXMain.SendToDD("lost", "http://127.0.0.1:1/dd");

        Assert.Equal(new[] { "dd" }, server.requests);
        var json = JObject.Parse(server.bodies[0]);
        Assert.Equal("text", (string) json["msgtype"]);
        // Double quotes become single quotes, and the text gets one space on each side.
        Assert.Equal(" say 'hi'\n\\o/ ", (string) json["text"]["content"]);
        Assert.Contains("SendToDD Error!!!!!!", log);
    }

    [Fact]
    public void FpsLabelOnlyInTestBuilds()
    {
        GUI.lastLabel = null;
        Boot();
        PlayerLoop.RunUntil(() => false, 1.2f);
        Assert.Null(GUI.lastLabel);

        // A second Boot in the same test needs a fresh scene and frame clock.
        PlayerLoop.Reset();
        Boot(m => m.pkgType = XXMain.PkgType.测试);
        Assert.True(PlayerLoop.RunUntil(() => GUI.lastLabel != null, 2));
        Assert.InRange(float.Parse(GUI.lastLabel), 10, 70);
    }
}
