using System;
using System.Collections.Generic;
using System.IO;
using io.openinstall.unity;
using UnityEngine;
using Xunit;

// The code is full of static state: tests run one at a time, each on a new scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    protected readonly List<string> log = new List<string>();
    protected readonly string tempDir = Path.Combine(Path.GetTempPath(), "xxgame-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        PlayerLoop.Reset();
        Application.logMessageReceived += (condition, stack, type) => log.Add(condition);
        Application.platform = RuntimePlatform.WindowsEditor;
        Application.persistentDataPath = tempDir + "/persistent";
        Application.streamingAssetsPath = tempDir + "/streaming";
        Screen.width = 1280;
        Screen.height = 720;
        XXConst.luaFunction.Clear();
        XXConst.configInfoDic = null;
        XXConst.serverMd5Dic = new Dictionary<string, string>();
        XXConst.luaAB = null;
        XXConst.getValueByKey = null;
        XXConst.bSendToDD = false;
    }

    // The scene of the game: "GameManager" with XXMain and "OpenInstall"; frames run until Lua has started.
    protected XXMain Boot(Action<XXMain> setInspector = null)
    {
        var main = new GameObject("GameManager").AddComponent<XXMain>();
        new GameObject("OpenInstall").AddComponent<OpenInstall>();
        setInspector?.Invoke(main);
        Assert.True(PlayerLoop.RunUntil(() => XXConst.getValueByKey != null, 15), string.Join("\n", log));
        return main;
    }
}
