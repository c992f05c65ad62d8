/*
 * Provides one shared wrapper around a single XXSocket. Socket status events are turned into their
 * enum names and passed to noticeAction. A coroutine reschedules itself about every 0.01 seconds.
 * On each pass it takes every received package, hands its idx, cmd and body to onRecv, and returns
 * the package to the socket's reuse cache.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 异步socket
/// </summary>
class XXSocketHelper
{
    //单例
    private static readonly XXSocketHelper xskt_ins = new XXSocketHelper();
    public static XXSocketHelper SktHelp_Instance
    {
        get { return XXSocketHelper.xskt_ins; }
    }

    private XXSocket skt = null;
    public Action<string> noticeAction;
    public Action<int, int, byte[]> onRecv;

    /// <summary>
    /// 开始与目标连接
    /// </summary>
    public void StartConnect(string ip, int port)
    {
        // The dispatch coroutine starts even if this connect fails, so a later successful
        // ReConnect is picked up by the same loop.
        skt = new XXSocket(ip, port);
        skt.msgAction = XX_Msg_Callback;
        skt.Connect();
        XXConst.mainMono.StartCoroutine(XSktHRecv());
    }

    public void ReConnect()
    {
        // Reuses the existing XXSocket with its ip and port, so StartConnect must have been called
        // first.
        skt.Connect();
    }

    //注册处理回调
    public void RegisterSocketHandler(Action<string> _noticeAction, Action<int, int, byte[]> _onRecv)
    {
        noticeAction = _noticeAction;
        onRecv = _onRecv;
    }

    /// <summary>
    /// 断开连接
    /// </summary>
    public void XXSkt_Disconnect()
    {
        if (skt != null)
        {
            if (skt.isConnected)
            {
                skt.Disconnect();
            }
        }
    }

    /// <summary>
    /// 发送数据
    /// </summary>
    public void SendMsg(byte[] data)
    {
        if (skt != null)
        {
            if (skt.isConnected)
            {
                skt.SendMsg(data);
            }
            else
            {
                XXSocketConst.XXSocketLog("socket is not connect, but still send msg");
            }
        }
    }
    //xx 返回消息
    public void XX_Msg_Callback(XXSocketMessage cmd)
    {
        switch (cmd)
        {
            case XXSocketMessage.connectErr:
                XXSocketConst.XXSocketLog("connect error");
                break;
            case XXSocketMessage.connectSuc:
                XXSocketConst.XXSocketLog("connect success");
                break;
            case XXSocketMessage.receiveErr:
                XXSocketConst.XXSocketLog("recv error");
                break;
            case XXSocketMessage.sendErr:
                XXSocketConst.XXSocketLog("send error");
                break;
        }
        if (noticeAction != null)
        {
            // Handlers receive the enum name, for example "connectSuc" or "recvErr" style names
            // such as "receiveErr".
            noticeAction(cmd.ToString());
        }
    }



    /// <summary>
    /// 接收数据入队
    /// </summary>
    private IEnumerator XSktHRecv()
    {
        yield return new WaitForSeconds(0.01f);
        if (skt.isConnected)
        {
            // The next run is scheduled before dispatching, and it is scheduled in both branches.
            // Polling therefore never stops, even while disconnected.
            XXConst.mainMono.StartCoroutine(XSktHRecv());
            //处理消息
            XXSocketPkg pkg = skt.PopData();
            while (pkg != null)
            {
                if (onRecv != null)
                {
                    onRecv(pkg.idx, pkg.cmd, pkg.bodyBuff); //分发
                }
                // Once onRecv returns, the package is reset and placed in the cache so it can
                // carry later packets.
                skt.PushUsedPkg(pkg);
                pkg = skt.PopData();
            }
        }
        else
        {
            XXConst.mainMono.StartCoroutine(XSktHRecv());
        }
    }
}
