// The start: plays the Unity player's part. It makes the scene's objects, sets the inspector values of a run
// and runs frames until Ctrl+C or the given seconds, then quits the application.
// Usage: dotnet run --project example -- [--remote RESOURCE_URL] [--login SERVER] [--seconds N]
using System;
using io.openinstall.unity;
using UnityEngine;

var main = new GameObject("GameManager").AddComponent<XXMain>();
new GameObject("OpenInstall").AddComponent<OpenInstall>();
float seconds = float.MaxValue;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--remote")
    {
        main.loadType = XXMain.ResLoadType.Remote;
        main.resourceIP = args[i + 1];
    }
    else if (args[i] == "--login") main.loginIp = Enum.Parse<XXMain.LoginServer>(args[i + 1]);
    else if (args[i] == "--seconds") seconds = float.Parse(args[i + 1]);
}

bool stop = false;
Console.CancelKeyPress += (s, e) =>
{
    e.Cancel = true;
    stop = true;
};
PlayerLoop.RunUntil(() => stop, seconds);
PlayerLoop.Quit();
