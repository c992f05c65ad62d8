/*
 * Runs a TCP client that connects in blocking mode, then switches to non-blocking mode and polls
 * from a coroutine every 0.01 seconds. Incoming bytes fill a package's head and then its body.
 * Completed packages are put in order by their idx sequence: in-order ones go to pkgList, and
 * early ones wait in tempPkgList until the gap is filled. Consumers take packages with PopData and
 * return them through PushUsedPkg, which resets them and makes them available for reuse by
 * PopDataFromCache.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

public class XXSocket
{
    private Socket skt_ins;
    private XXSocketIpType ipType;
    private string ip;
    private int port;
    /// <summary>
    /// Receives status events: connect success or failure, receive errors and send errors.
    /// </summary>
    public Action<XXSocketMessage> msgAction;
    public bool isConnected;

    //接收数据缓存
    private XXSocketPkg curPkg;
    //接收的包   
    public List<XXSocketPkg> pkgList = new List<XXSocketPkg>();
    //已处理的包被放到这里 等待被重用
    public List<XXSocketPkg> pkgCacheList = new List<XXSocketPkg>();
    //未到序号的被缓存
    private List<XXSocketPkg> tempPkgList = new List<XXSocketPkg>();

    public XXSocket(string _ip, int _port)
    {
        ip = _ip;
        port = _port;
        // ipType is assigned nowhere else, so a new instance always ends up using IPv4.
        if (ipType == XXSocketIpType.None)
        {
            ipType = XXSocketIpType.Ipv4;
        }
        XXSocketConst.XXSocketLog(ip + ":" + port + " (" + ipType + ")");
    }

    public void Connect()
    {
        if (skt_ins == null)
        {
            // The socket is reused across reconnects; Disconnect and a failed connect set it to null so
            // a new one gets built.
            skt_ins = new Socket(ipType == XXSocketIpType.Ipv4 ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
        }
        try
        {
            // Each connect restarts the sequence, so the next packet expected is idx 1 and any
            // waiting out-of-order packets are dropped.
            lastPushIdx = 0;
            tempPkgList.Clear();

            skt_ins.NoDelay = true;

            // IPAddress.Parse accepts only a literal address. A host name throws, which is handled
            // as connectErr.
            skt_ins.Connect(new IPEndPoint(IPAddress.Parse(this.ip), this.port));
            // After the blocking connect, non-blocking mode keeps the Receive calls in the
            // coroutine from stalling the main thread.
            skt_ins.Blocking = false;//非阻塞模式
            isConnected = true;
            if (msgAction != null)
            {
                msgAction(XXSocketMessage.connectSuc);
            }
            XXConst.mainMono.StartCoroutine(StartReceive());
        }
        catch (System.Exception ex)
        {
            Debug.Log("BeginConnectError:" + ex.Message);
            skt_ins.Close();
            skt_ins = null;
            if (msgAction != null)
            {
                msgAction(XXSocketMessage.connectErr);
            }
        }
    }

    //只发消息
    public void SendMsg(byte[] databuff)
    {
        try
        {
            //非阻塞模式下一次可能只发出一部分,等可写后接着发剩下的
            int sentLen = 0;
            while (sentLen < databuff.Length)
            {
                // Poll with -1 blocks the calling thread until the socket can accept more data.
                // For example, if 6000 of 10000 bytes go out first, the next Send starts at offset
                // 6000 with 4000 bytes.
                skt_ins.Poll(-1, SelectMode.SelectWrite);
                sentLen += skt_ins.Send(databuff, sentLen, databuff.Length - sentLen, SocketFlags.None);
            }
            XXSocketConst.XXSocketLog("Send_Len:" + sentLen);
        }
        catch (Exception e)
        {
            XXSocketConst.XXSocketLog("SendError:" + e.Message);
            if (msgAction != null)
            {
                msgAction(XXSocketMessage.sendErr);
            }
        }
    }

    private int lastPushIdx = 0;
    //只收消息
    private IEnumerator StartReceive()
    {
        while (isConnected)
        {
            try
            {
                // Drains every available byte. Each Receive asks only for the bytes still missing
                // from the current head or body, so one packet never takes bytes belonging to the
                // next.
                while (skt_ins.Available != 0)
                {
                    if (curPkg == null)
                    {
                        //重用
                        curPkg = PopDataFromCache();
                    }

                    if (curPkg.headIdx < curPkg.headLen)
                    {
                        RecvHead(curPkg);
                        if (curPkg.headIdx == curPkg.headLen)
                        {
                            curPkg.HeadRecvEnd();
                            // A package with an empty body is complete as soon as its head is
                            // complete.
                            if (curPkg.bodyBuffLen == 0)
                            {
                                CompletePkgRecv();
                            }
                        }
                    }
                    else
                    {
                        RecvBody(curPkg);
                        if (curPkg.bodyIdx == curPkg.bodyBuffLen)
                        {
                            CompletePkgRecv();
                        }
                    }
                }
            }
            catch (Exception exe)
            {
                // Errors are reported but the loop keeps running, and it retries on the next tick
                // while isConnected is true.
                XXSocketConst.XXSocketLog("StartReceiveError:" + exe.Message);
                if (msgAction != null)
                {
                    msgAction(XXSocketMessage.receiveErr);
                }
            }
            yield return new WaitForSeconds(0.01f);
        }
        XXSocketConst.XXSocketLog("StartReceive : Recv_End");
        yield return null;
    }

    private int RecvHead(XXSocketPkg pkg)
    {
        int recvHeadLen = skt_ins.Receive(pkg.headBuff, pkg.headIdx, pkg.headLen - pkg.headIdx, SocketFlags.None);
        pkg.headIdx += recvHeadLen;
        return recvHeadLen;
    }

    private int RecvBody(XXSocketPkg pkg)
    {
        int recvBodyLen = skt_ins.Receive(pkg.bodyBuff, pkg.bodyIdx, pkg.bodyBuffLen - pkg.bodyIdx, SocketFlags.None);
        pkg.bodyIdx += recvBodyLen;
        // cmd 1003 is left out of the log.
        if (pkg.cmd != 1003)
        {
            XXSocketConst.XXSocketLog("Recv_body len->" + recvBodyLen + "|" + pkg.bodyBuffLen + " cmd->" + pkg.cmd + " idx->" + pkg.idx);
        }
        return recvBodyLen;
    }

    /// <summary>
    /// 完成一个包的接收
    /// </summary>
    private void CompletePkgRecv()
    {
        #region 将接收到的包添加进队列

        // Example: with lastPushIdx at 4, a packet with idx 6 waits in the temporary list. When
        // idx 5 arrives it is pushed, the counter becomes 5, and CheckAllTempPkg then releases 6.
        // Packets with cmd 1003 never move the counter.
        if (curPkg.idx == lastPushIdx + 1 || curPkg.cmd == 1003)
        {
            //心跳包只有头没有包体 直接添加
            pkgList.Add(curPkg);
            if (curPkg.cmd != 1003)
            {
                XXSocketConst.XXSocketLog("处理数据-> " + curPkg.idx);
                lastPushIdx += 1;
                // The server's index wraps after 65530 back to 1, so the next one expected is 1 again.
                if (lastPushIdx >= 65530 || lastPushIdx < 0)
                {
                    lastPushIdx = 0;
                }
            }
        }
        else
        {
            XXSocketConst.XXSocketLog("加入临时->" +  curPkg.idx + " | 等待数据-> " + (lastPushIdx + 1));
            tempPkgList.Add(curPkg);
        }
        #endregion
        CheckAllTempPkg();
        curPkg = null;
    }

    /// <summary>
    /// 检测临时列表 ，是否有等待队列前顺序到达的包
    /// </summary>
    /// <returns></returns>
    private bool CheckAllTempPkg()
    {
        // Released packages are gathered first and removed after the loop, so the list being
        // scanned is not changed while indices point into it.
        List<XXSocketPkg> hasAddPkg = new List<XXSocketPkg>();
        // After each release the list is searched again from the start, so a waiting packet that
        // sits before its predecessor is released too.
        for (int i = 0; i < tempPkgList.Count; i++)
        {
            if (tempPkgList[i].idx == lastPushIdx + 1)
            {
                pkgList.Add(tempPkgList[i]);
                hasAddPkg.Add(tempPkgList[i]);
                lastPushIdx += 1;
                if (lastPushIdx >= 65530 || lastPushIdx < 0)
                {
                    lastPushIdx = 0;
                }
                i = -1;
            }
        }
        for (int i = 0; i < hasAddPkg.Count; i++)
        {
            tempPkgList.Remove(hasAddPkg[i]);
        }
        return true;
    }

    public void Disconnect()
    {
        try
        {
            Debug.Log("XXSocket Close()");

            // Returns early when not connected, so calling this twice is harmless.
            if (!isConnected)
            {
                return;
            }
            pkgList.Clear();
            XXConst.mainMono.StopCoroutine(StartReceive());
            // Clearing the flag ends the StartReceive loop at its next check.
            isConnected = false;

            skt_ins.Disconnect(false);
            skt_ins.Close();

            skt_ins = null;

            curPkg = null;
        }
        catch (System.Exception e)
        {
            XXSocketConst.XXSocketLog("DisconnectError:" + e.Message);
            //对端已断开时Disconnect会抛出,socket仍要关闭
            skt_ins.Close();
            skt_ins = null;
        }
    }


    //取出一个已接收的包
    public XXSocketPkg PopData()
    {
        if (pkgList.Count > 0)
        {
            // Packages come out first in, first out, in sequence order.
            XXSocketPkg ret = pkgList[0];
            pkgList.Remove(ret);
            return ret;
        }
        else
        {
            return null;
        }
    }

    //从缓存中获取bulid实例
    public XXSocketPkg PopDataFromCache()
    {
        XXSocketPkg ret;
        if (pkgCacheList.Count > 0)
        {
            ret = pkgCacheList[0];
            pkgCacheList.Remove(ret);
        }
        else
        {
            ret = new XXSocketPkg();
        }
        return ret;
    }

    //推入缓存
    public void PushUsedPkg(XXSocketPkg pkg)
    {
        // The package is reset before caching, so PopDataFromCache returns it ready to take a new
        // head.
        pkg.XXSktPkg_Reset();
        pkgCacheList.Add(pkg);
    }
}
