// Stand-in for the game's network between processes (global namespace): a TCP socket on 127.0.0.1 that
// carries whole ZPackages (each sent with its length first), the server's listener and the client's
// connect (ZNet), the polling of every peer from the frame loop and while the host waits for input,
// and the routing of ZRoutedRpc calls between peers through the server, as the game does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using UnityEngine;

/// <summary>A TCP connection to a peer on this machine; packages are framed by their length, read without blocking.</summary>
public partial class ZSocketTcp : ISocket
{
    private const int MaxPackage = 64 * 1024 * 1024;

    private readonly Socket m_socket;
    private readonly string m_hostName;
    private readonly Queue<byte[]> m_inbox = new Queue<byte[]>();
    private readonly MemoryStream m_pending = new MemoryStream();
    private readonly byte[] m_chunk = new byte[65536];
    private bool m_closed;
    private bool m_remoteClosed;

    public ZSocketTcp(Socket socket)
    {
        m_socket = socket;
        m_socket.NoDelay = true;
        m_hostName = ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
    }

    /// <summary>Connects to 127.0.0.1:port within the timeout; null when nobody answers.</summary>
    public static ZSocketTcp Connect(int port, int timeoutMs)
    {
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            IAsyncResult result = socket.BeginConnect(IPAddress.Loopback, port, null, null);
            if (result.AsyncWaitHandle.WaitOne(timeoutMs) && socket.Connected)
            {
                socket.EndConnect(result);
                return new ZSocketTcp(socket);
            }
        }
        catch (SocketException)
        {
        }
        socket.Close();
        return null;
    }

    public bool IsConnected() { return !m_closed && !(m_remoteClosed && m_inbox.Count == 0); }
    public string GetHostName() { return m_hostName; }

    public void Send(ZPackage pkg)
    {
        if (m_closed || m_remoteClosed)
        {
            return;
        }
        byte[] data = pkg.GetArray();
        byte[] frame = new byte[4 + data.Length];
        BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
        data.CopyTo(frame, 4);
        try
        {
            m_socket.Send(frame);
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
        {
            m_remoteClosed = true;
        }
    }

    public bool GotNewData()
    {
        Read();
        return !m_closed && m_inbox.Count > 0;
    }

    public ZPackage Recv()
    {
        Read();
        return !m_closed && m_inbox.Count > 0 ? new ZPackage(m_inbox.Dequeue()) : null;
    }

    public void Close()
    {
        if (m_closed)
        {
            return;
        }
        m_closed = true;
        try
        {
            m_socket.Shutdown(SocketShutdown.Both);
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
        {
        }
        m_socket.Close();
    }

    /// <summary>Takes what has arrived (without waiting) and splits it into whole packages.</summary>
    private void Read()
    {
        if (m_closed || m_remoteClosed)
        {
            return;
        }
        try
        {
            for (int i = 0; i < 256 && m_socket.Poll(0, SelectMode.SelectRead); i++)
            {
                int count = m_socket.Receive(m_chunk);
                if (count == 0)
                {
                    m_remoteClosed = true; // the other end closed
                    break;
                }
                m_pending.Write(m_chunk, 0, count);
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
        {
            m_remoteClosed = true;
        }
        byte[] bytes = m_pending.ToArray();
        int pos = 0;
        while (bytes.Length - pos >= 4)
        {
            int length = BitConverter.ToInt32(bytes, pos);
            if (length < 0 || length > MaxPackage)
            {
                m_remoteClosed = true;
                break;
            }
            if (bytes.Length - pos - 4 < length)
            {
                break;
            }
            byte[] data = new byte[length];
            Array.Copy(bytes, pos + 4, data, 0, length);
            m_inbox.Enqueue(data);
            pos += 4 + length;
        }
        m_pending.SetLength(0L);
        m_pending.Write(bytes, pos, bytes.Length - pos);
    }
}

public partial class ZNet
{
    public const int DefaultPort = 2456;

    private TcpListener m_listener;

    /// <summary>A server listens on 127.0.0.1:port and reads its admins from adminlist.txt in the game folder (one a line).</summary>
    public void StartServer(string gameDir, int port)
    {
        string adminFile = Path.Combine(gameDir, "adminlist.txt");
        if (File.Exists(adminFile))
        {
            foreach (string line in File.ReadAllLines(adminFile))
            {
                if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("//", StringComparison.Ordinal))
                {
                    m_adminList.Add(line.Trim());
                }
            }
        }
        try
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            System.Console.WriteLine("ZNet: server listening on 127.0.0.1:" + port + (m_adminList.Count > 0 ? ", admins: " + string.Join(", ", m_adminList.ToArray()) : ""));
        }
        catch (SocketException e)
        {
            m_listener = null;
            System.Console.WriteLine("ZNet: could not listen on 127.0.0.1:" + port + ": " + e.Message);
        }
    }

    /// <summary>A client joins the server at 127.0.0.1:port and waits (bounded) for the handshake; false when it is not connected.</summary>
    public bool Connect(int port)
    {
        m_connectionStatus = ConnectionStatus.Connecting;
        ZSocketTcp socket = ZSocketTcp.Connect(port, 5000);
        if (socket == null)
        {
            m_connectionStatus = ConnectionStatus.ErrorConnectFailed;
            ShowConnectError();
            return false;
        }
        System.Console.WriteLine("ZNet: connecting to 127.0.0.1:" + port);
        OnNewConnection(new ZNetPeer(socket, true));
        Stopwatch watch = Stopwatch.StartNew();
        while (m_connectionStatus == ConnectionStatus.Connecting && GetServerPeer() != null && watch.ElapsedMilliseconds < 10000)
        {
            PollNetwork();
            System.Threading.Thread.Sleep(5);
        }
        // What the server sends right after its peer info (e.g. the plug-in's checks) arrives with it.
        for (watch.Restart(); GetServerPeer() != null && watch.ElapsedMilliseconds < 200; System.Threading.Thread.Sleep(5))
        {
            PollNetwork();
        }
        return GetServerPeer() != null && m_connectionStatus == ConnectionStatus.Connected;
    }

    /// <summary>Accepts new connections (server) and handles what every peer sent; a closed peer is removed.</summary>
    public void PollNetwork()
    {
        for (int i = 0; i < 16 && m_listener != null && m_listener.Pending(); i++)
        {
            OnNewConnection(new ZNetPeer(new ZSocketTcp(m_listener.AcceptSocket()), false));
        }
        foreach (ZNetPeer peer in m_peers.ToArray())
        {
            if (!peer.m_rpc.Update())
            {
                Disconnect(peer);
            }
        }
    }

    private void Disconnect(ZNetPeer peer)
    {
        m_peers.Remove(peer);
        peer.m_socket.Close();
        System.Console.WriteLine("ZNet: peer " + peer.m_uid + " '" + peer.m_playerName + "' disconnected");
        if (peer.m_server)
        {
            m_connectionStatus = ConnectionStatus.ErrorDisconnected;
            ShowConnectError();
        }
    }

    /// <summary>The start screen shows why the connection ended (the plug-in's patch may give the text).</summary>
    private static void ShowConnectError()
    {
        if (FejdStartup.instance != null)
        {
            FejdStartup.instance.ShowConnectError();
            System.Console.WriteLine("Connection failed: " + FejdStartup.instance.GetConnectErrorText());
        }
    }

    private void StopNetwork()
    {
        if (m_listener != null)
        {
            m_listener.Stop();
            m_listener = null;
        }
        foreach (ZNetPeer peer in m_peers)
        {
            peer.m_socket.Close();
        }
        m_peers.Clear();
    }
}

public partial class ZRoutedRpc
{
    /// <summary>Sends a routed call on: the server to its target peer (or every peer but the one it came from), a client to the server.</summary>
    private void Route(long sender, long target, ZDOID targetZDO, int methodHash, ZPackage parameters, ZNetPeer from)
    {
        if (ZNet.instance == null)
        {
            return;
        }
        ZPackage pkg = new ZPackage();
        pkg.Write(sender);
        pkg.Write(target);
        pkg.Write(targetZDO);
        pkg.Write(methodHash);
        pkg.Write(parameters);
        foreach (ZNetPeer peer in ZNet.instance.GetPeers().ToArray())
        {
            if (peer != from && peer.IsReady() && (!m_server || target == Everybody || peer.m_uid == target))
            {
                peer.m_rpc.Invoke("RoutedRPC", pkg);
            }
        }
    }

    /// <summary>A routed call from a peer: the server passes on calls for others; calls for this peer or everybody run here.</summary>
    public void RPC_RoutedRPC(ZRpc rpc, ZPackage pkg)
    {
        long sender = pkg.ReadLong();
        long target = pkg.ReadLong();
        ZDOID targetZDO = pkg.ReadZDOID();
        int methodHash = pkg.ReadInt();
        ZPackage parameters = pkg.ReadPackage();
        long self = ZNet.GetUID();
        if (m_server && target != self)
        {
            Route(sender, target, targetZDO, methodHash, parameters, ZNet.instance.GetPeer(rpc));
        }
        if (target != self && target != Everybody)
        {
            return;
        }
        if (targetZDO.IsNone())
        {
            if (m_functions.TryGetValue(methodHash, out Delegate f))
            {
                f.DynamicInvoke(ReadArguments(f, sender, parameters));
            }
            return;
        }
        ZNetView view = ZNetScene.instance != null ? ZNetScene.instance.FindInstanceView(targetZDO) : null;
        if (view != null)
        {
            view.HandleRoutedRPC(sender, methodHash, parameters);
        }
    }

    /// <summary>The handler's arguments: the sender, then the parameters read in the types the handler takes.</summary>
    public static object[] ReadArguments(Delegate f, long sender, ZPackage parameters)
    {
        Type[] types = f.GetType().GetGenericArguments();
        object[] args = new object[types.Length];
        args[0] = sender;
        for (int i = 1; i < types.Length; i++)
        {
            args[i] = ZPackage.ReadParameter(parameters, types[i]);
        }
        return args;
    }
}

public partial class ZNetView
{
    /// <summary>Runs a registered handler for a call that came over the network (parameters still packed).</summary>
    public bool HandleRoutedRPC(long sender, int methodHash, ZPackage parameters)
    {
        if (!m_functions.TryGetValue(methodHash, out Delegate f))
        {
            return false;
        }
        f.DynamicInvoke(ZRoutedRpc.ReadArguments(f, sender, parameters));
        return true;
    }
}
