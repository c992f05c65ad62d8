/// <summary>
/// Socket 相关
/// </summary>
class XXSocketConst
{
    /// <summary>
    /// Receives every socket log message, but its body is empty, so the text is discarded.
    /// </summary>
    public static void XXSocketLog(string txt)
    {
    }
}

public enum XXSocketMessage
{
    connectErr,
    connectSuc,
    receiveErr,
    sendErr,
}

public enum XXSocketIpType
{
    None,
    Ipv4,
    Ipv6,
}
