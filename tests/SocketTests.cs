/*
 * A single test drives XXSocketHelper against a loopback TcpListener acting as the server. It
 * checks that raw bytes from SendMsg arrive unchanged, including a 16 MiB message, and that framed
 * packets written out of order, split or with no body reach the receive callback sorted by idx. It
 * then checks that disconnecting drops later packets, that ReConnect reports a second
 * "connectSuc", that numbering wraps after 65530, and that connecting to a stopped listener
 * reports "connectErr". notices gathers connection strings and recv gathers "idx:cmd:body".
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class SocketTests : GameTest
{
    // 8-byte big-endian header: body length, idx, cmd; then the body.
    static byte[] Pkg(int idx, int cmd, string body)
    {
        byte[] b = System.Text.Encoding.UTF8.GetBytes(body);
        // Only the low two bytes of the length are set, so the first two header bytes are zero.
        // For example, Pkg(1, 10, "first") gives 0,0,0,5,0,1,0,10 followed by the five body bytes,
        // 13 bytes in all.
        return new byte[] { 0, 0, (byte) (b.Length >> 8), (byte) b.Length, (byte) (idx >> 8), (byte) idx, (byte) (cmd >> 8), (byte) cmd }
            .Concat(b).ToArray();
    }

    [Fact]
    public void ConnectSendReceiveInOrderDisconnectReconnect()
    {
        Boot();
        // Port 0 lets the OS choose a free port, which is read back below.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint) listener.LocalEndpoint).Port;
        var notices = new List<string>();
        var recv = new List<string>();
        XXSocketHelper helper = XXSocketHelper.SktHelp_Instance;
        helper.RegisterSocketHandler(notices.Add, (idx, cmd, body) => recv.Add(idx + ":" + cmd + ":" + System.Text.Encoding.UTF8.GetString(body)));

        helper.StartConnect("127.0.0.1", port);
        // The notice is expected as soon as StartConnect returns, before the server has even
        // accepted the connection.
        Assert.Equal(new[] { "connectSuc" }, notices);
        NetworkStream server = listener.AcceptTcpClient().GetStream();

        helper.SendMsg(new byte[] { 1, 2, 3 });
        var got = new byte[3];
        server.ReadExactly(got);
        Assert.Equal(new byte[] { 1, 2, 3 }, got);

        // A message larger than the socket's buffers goes out whole.
        var big = new byte[16 << 20];
        big[big.Length - 1] = 9;
        // The server reads on another task so the socket buffers keep draining while SendMsg
        // writes 16 MiB, and the last byte, 9, proves the whole message arrived.
        var read = System.Threading.Tasks.Task.Run(() => { var b = new byte[big.Length]; server.ReadExactly(b); return b[^1]; });
        helper.SendMsg(big);
        Assert.True(read.Wait(10000));
        Assert.Equal(9, read.Result);

        // 2 before 1, a heartbeat between, 1 split over two reads, 3 with no body.
        server.Write(Pkg(2, 20, "second"));
        server.Write(Pkg(0, 1003, ""));
        byte[] first = Pkg(1, 10, "first");
        // Five bytes are less than the 8-byte header, so the helper must keep a partial header
        // across reads; 0.1 s of frames passes before the rest is written.
        server.Write(first, 0, 5);
        PlayerLoop.RunUntil(() => false, 0.1f);
        server.Write(first, 5, first.Length - 5);
        server.Write(Pkg(3, 30, ""));
        PlayerLoop.RunUntil(() => recv.Count == 4, 5);
        // The heartbeat with idx 0 comes first, then 1, 2, 3 in idx order even though 2 arrived
        // before 1.
        Assert.Equal(new[] { "0:1003:", "1:10:first", "2:20:second", "3:30:" }, recv);

        helper.XXSkt_Disconnect();
        // This packet is written after the disconnect and must never reach recv.
        server.Write(Pkg(4, 40, "lost"));
        PlayerLoop.RunUntil(() => false, 0.2f);
        Assert.Equal(4, recv.Count);

        helper.ReConnect();
        Assert.Equal(new[] { "connectSuc", "connectSuc" }, notices);
        // The new connection starts numbering again at 1.
        server = listener.AcceptTcpClient().GetStream();
        server.Write(Pkg(1, 11, "again"));
        PlayerLoop.RunUntil(() => recv.Count == 5, 5);
        Assert.Equal("1:11:again", recv[4]);

        // After 65530 the server's numbering starts again at 1.
        byte[] wrap = Enumerable.Range(2, 65529).Select(i => Pkg(i, 12, "")).Append(Pkg(1, 13, "wrapped")).SelectMany(p => p).ToArray();
        // The write is not awaited, so the test thread can run frames while the data streams in.
        server.WriteAsync(wrap, 0, wrap.Length);
        Assert.True(PlayerLoop.RunUntil(() => recv.Count == 65535, 10));
        Assert.Equal("1:13:wrapped", recv.Last());

        helper.XXSkt_Disconnect();
        listener.Stop();
        // The listener is stopped, so the connection is refused.
        helper.StartConnect("127.0.0.1", port);
        Assert.Equal("connectErr", notices.Last());
    }
}
