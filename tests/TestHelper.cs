/*
 * The GameTest base resets the static game state and the Unity stub state before each test,
 * records every logged message, and gives each test a GUID-named temp directory that Dispose
 * deletes. Boot builds the game's scene and runs frames until Lua is ready, which it detects by
 * XXConst.getValueByKey becoming non-null. TestServer runs an HttpListener on a free loopback port
 * with a background thread that answers each request from files and records its path and body. Zip
 * and Md5 build fixtures for those files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using io.openinstall.unity;
using UnityEngine;
using Xunit;

// The code is full of static state: tests run one at a time, each on a new scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Boot joins these lines into its failure message.
    /// </summary>
    protected readonly List<string> log = new List<string>();
    /// <summary>
    /// The directory is not created here; tests create it when they need it.
    /// </summary>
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
        // Boot waits for this value to become non-null, so clearing it here keeps Boot from
        // succeeding at once on a previous test's state.
        XXConst.getValueByKey = null;
        XXConst.bSendToDD = false;
    }

    public void Dispose()
    {
        // Tests that never write files leave no directory, hence the check.
        if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
    }

    // The scene of the game: "GameManager" with XXMain and "OpenInstall"; frames run until Lua has started.
    protected XXMain Boot(Action<XXMain> setInspector = null)
    {
        var main = new GameObject("GameManager").AddComponent<XXMain>();
        new GameObject("OpenInstall").AddComponent<OpenInstall>();
        // This runs before any frame, so fields set here are in place when frames start.
        setInspector?.Invoke(main);
        // Boot allows 15 seconds; on failure every logged line is shown.
        Assert.True(PlayerLoop.RunUntil(() => XXConst.getValueByKey != null, 15), string.Join("\n", log));
        return main;
    }
}

// A web server on 127.0.0.1 for the tests: serves files by path, keeps each request's path and body.
public sealed class TestServer : IDisposable
{
    public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    public readonly List<string> requests = new List<string>();
    public readonly List<string> bodies = new List<string>();
    public readonly string url;
    readonly System.Net.HttpListener listener = new System.Net.HttpListener();

    public TestServer()
    {
        // A TcpListener on port 0 picks a free port, then releases it so the HttpListener can bind
        // that port.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((System.Net.IPEndPoint) probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        // The thread is a background thread, so it does not keep the process alive.
        new System.Threading.Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            System.Net.HttpListenerContext ctx;
            // GetContext throws once Dispose closes the listener, which ends the thread.
            try { ctx = listener.GetContext(); } catch { return; }
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            // The path and the body are added under one lock, so the same index in both lists
            // belongs to the same request.
            lock (requests)
            {
                requests.Add(path);
                bodies.Add(new StreamReader(ctx.Request.InputStream).ReadToEnd());
            }
            byte[] data;
            // An unknown path leaves data null, which gives a 404 with an empty body.
            lock (files) files.TryGetValue(path, out data);
            ctx.Response.StatusCode = data == null ? 404 : 200;
            ctx.Response.OutputStream.Write(data ?? new byte[0]);
            ctx.Response.Close();
        }
    }

    /// <summary>
    /// Arguments alternate between entry name and text, so Zip("a.txt", "hi") makes one entry;
    /// leaveOpen keeps the stream readable after the archive's disposal has written it out.
    /// </summary>
    public static byte[] Zip(params string[] nameAndText)
    {
        var stream = new MemoryStream();
        using (var zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, true))
        {
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                using var w = new StreamWriter(zip.CreateEntry(nameAndText[i]).Open());
                w.Write(nameAndText[i + 1]);
            }
        }
        return stream.ToArray();
    }

    public static string Md5(byte[] data)
    {
        // The result is 32 lowercase hex characters, the same form XXUtil_md5 is checked against.
        return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(data)).ToLower();
    }

    public void Dispose()
    {
        listener.Close();
    }
}
