/*
 * Holds a command string and a URL as public fields, both null until set.
 */
using UnityEngine;

/// <summary>
/// android重启游戏类
/// </summary>
public class AndroidUrl
{
    public string cmd;
    public string url;

    public AndroidUrl()
    {
    }
}
