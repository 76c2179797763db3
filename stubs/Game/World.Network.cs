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
        ZNetPeer server = new ZNetPeer(socket, true);
        Jotunn.Managers.SynchronizationManager.Instance.RegisterClient(server.m_rpc);
        OnNewConnection(server);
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

    /// <summary>Accepts new connections (server) and handles what every peer sent; a closed peer is removed. A peer that
    /// has told who it is has joined: the server's Jotunn sends it the admin-only config values.</summary>
    public void PollNetwork()
    {
        for (int i = 0; i < 16 && m_listener != null && m_listener.Pending(); i++)
        {
            OnNewConnection(new ZNetPeer(new ZSocketTcp(m_listener.AcceptSocket()), false));
        }
        foreach (ZNetPeer peer in m_peers.ToArray())
        {
            bool joined = peer.IsReady();
            if (!peer.m_rpc.Update())
            {
                Disconnect(peer);
            }
            else if (!joined && peer.IsReady() && m_isServer)
            {
                Jotunn.Managers.SynchronizationManager.Instance.OnPeerJoined(peer);
            }
        }
        SendZDOs();
    }

    private void Disconnect(ZNetPeer peer)
    {
        m_peers.Remove(peer);
        foreach (ZDO zdo in new List<ZDO>(m_remoteZDOs.Values))
        {
            if (zdo.m_owner == peer.m_uid)
            {
                m_remoteZDOs.Remove(zdo.m_uid);
            }
        }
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

/// <summary>A hit carried in a routed call: the values the owner's RPC_Damage reads, the attacker by its ZDOID.</summary>
public partial class HitData
{
    public void Serialize(ZPackage pkg)
    {
        foreach (float value in new[] { m_damage.m_damage, m_damage.m_blunt, m_damage.m_slash, m_damage.m_pierce, m_damage.m_chop, m_damage.m_pickaxe, m_damage.m_fire, m_damage.m_frost, m_damage.m_lightning, m_damage.m_poison, m_damage.m_spirit, m_pushForce, m_backstabBonus, m_staggerMultiplier, m_skillLevel, m_skillRaiseAmount, m_healthReturn, m_radius })
        {
            pkg.Write(value);
        }
        pkg.Write(m_dodgeable); pkg.Write(m_blockable); pkg.Write(m_ranged); pkg.Write(m_ignorePVP);
        pkg.Write(m_toolTier); pkg.Write(m_itemLevel); pkg.Write(m_itemWorldLevel); pkg.Write(m_weakSpot);
        pkg.Write(m_point); pkg.Write(m_dir); pkg.Write(m_statusEffect ?? ""); pkg.Write(m_statusEffectHash);
        pkg.Write(m_attacker); pkg.Write((int)m_skill); pkg.Write((int)m_hitType);
    }

    public void Deserialize(ZPackage pkg)
    {
        m_damage.m_damage = pkg.ReadSingle(); m_damage.m_blunt = pkg.ReadSingle(); m_damage.m_slash = pkg.ReadSingle(); m_damage.m_pierce = pkg.ReadSingle();
        m_damage.m_chop = pkg.ReadSingle(); m_damage.m_pickaxe = pkg.ReadSingle(); m_damage.m_fire = pkg.ReadSingle(); m_damage.m_frost = pkg.ReadSingle();
        m_damage.m_lightning = pkg.ReadSingle(); m_damage.m_poison = pkg.ReadSingle(); m_damage.m_spirit = pkg.ReadSingle();
        m_pushForce = pkg.ReadSingle(); m_backstabBonus = pkg.ReadSingle(); m_staggerMultiplier = pkg.ReadSingle(); m_skillLevel = pkg.ReadSingle();
        m_skillRaiseAmount = pkg.ReadSingle(); m_healthReturn = pkg.ReadSingle(); m_radius = pkg.ReadSingle();
        m_dodgeable = pkg.ReadBool(); m_blockable = pkg.ReadBool(); m_ranged = pkg.ReadBool(); m_ignorePVP = pkg.ReadBool();
        m_toolTier = pkg.ReadShort(); m_itemLevel = pkg.ReadShort(); m_itemWorldLevel = pkg.ReadShort(); m_weakSpot = pkg.ReadByte();
        m_point = pkg.ReadVector3(); m_dir = pkg.ReadVector3(); m_statusEffect = pkg.ReadString(); m_statusEffectHash = pkg.ReadInt();
        m_attacker = pkg.ReadZDOID(); m_skill = (Skills.SkillType)pkg.ReadInt(); m_hitType = (HitType)pkg.ReadInt();
    }
}

/// <summary>A ZDO as sent to another peer: its identity, owner, prefab, place, revision and every stored value.</summary>
public partial class ZDO
{
    public void Serialize(ZPackage pkg)
    {
        pkg.Write(m_uid); pkg.Write(m_owner); pkg.Write(m_prefab); pkg.Write(m_position); pkg.Write(m_rotation); pkg.Write(DataRevision);
        Save(pkg, m_floats, v => pkg.Write(v));
        Save(pkg, m_ints, v => pkg.Write(v));
        Save(pkg, m_longs, v => pkg.Write(v));
        Save(pkg, m_strings, v => pkg.Write(v));
        Save(pkg, m_vectors, v => pkg.Write(v));
        Save(pkg, m_quaternions, v => pkg.Write(v));
        Save(pkg, m_byteArrays, v => pkg.Write(v));
        Save(pkg, m_zdoids, v => pkg.Write(v));
    }

    /// <summary>Reads what Serialize wrote after the uid.</summary>
    public void Deserialize(ZPackage pkg)
    {
        m_owner = pkg.ReadLong(); m_prefab = pkg.ReadInt(); m_position = pkg.ReadVector3(); m_rotation = pkg.ReadQuaternion(); DataRevision = pkg.ReadUInt();
        Load(pkg, m_floats, pkg.ReadSingle);
        Load(pkg, m_ints, pkg.ReadInt);
        Load(pkg, m_longs, pkg.ReadLong);
        Load(pkg, m_strings, pkg.ReadString);
        Load(pkg, m_vectors, pkg.ReadVector3);
        Load(pkg, m_quaternions, pkg.ReadQuaternion);
        Load(pkg, m_byteArrays, pkg.ReadByteArray);
        Load(pkg, m_zdoids, pkg.ReadZDOID);
    }

    private static void Save<T>(ZPackage pkg, Dictionary<int, T> table, Action<T> write)
    {
        pkg.Write(table.Count);
        foreach (KeyValuePair<int, T> entry in table)
        {
            pkg.Write(entry.Key);
            write(entry.Value);
        }
    }

    private static void Load<T>(ZPackage pkg, Dictionary<int, T> table, Func<T> read)
    {
        table.Clear();
        for (int count = pkg.ReadInt(); count > 0; count--)
        {
            int key = pkg.ReadInt();
            table[key] = read();
        }
    }
}

public partial class ZNetPeer
{
    /// <summary>The revision of each ZDO last sent to this peer.</summary>
    public readonly Dictionary<ZDOID, uint> m_zdosSent = new Dictionary<ZDOID, uint>();
}

/// <summary>ZDO sync: each peer sends the ZDOs it owns (the server also those of the other peers) when their revision changed,
/// and which of them are gone; a client makes the object of a new ZDO (ZNetScene.CreateObject), a dedicated server keeps the data.</summary>
public partial class ZNet
{
    private readonly Dictionary<ZDOID, ZDO> m_remoteZDOs = new Dictionary<ZDOID, ZDO>();

    private void SendZDOs()
    {
        List<ZDO> candidates = new List<ZDO>();
        if (ZNetScene.instance != null)
        {
            foreach (ZNetView view in ZNetScene.instance.GetInstances())
            {
                if (view != null && view.GetZDO() != null && view.GetZDO().IsOwner())
                {
                    candidates.Add(view.GetZDO());
                }
            }
        }
        if (m_isServer)
        {
            candidates.AddRange(m_remoteZDOs.Values);
        }
        foreach (ZNetPeer peer in m_peers.ToArray())
        {
            if (!peer.IsReady())
            {
                continue;
            }
            List<ZDO> changed = new List<ZDO>();
            HashSet<ZDOID> current = new HashSet<ZDOID>();
            foreach (ZDO zdo in candidates)
            {
                if (zdo.m_owner == peer.m_uid)
                {
                    continue;
                }
                current.Add(zdo.m_uid);
                if (!peer.m_zdosSent.TryGetValue(zdo.m_uid, out uint revision) || revision != zdo.DataRevision)
                {
                    changed.Add(zdo);
                    peer.m_zdosSent[zdo.m_uid] = zdo.DataRevision;
                }
            }
            List<ZDOID> gone = new List<ZDOID>();
            foreach (ZDOID id in peer.m_zdosSent.Keys)
            {
                if (!current.Contains(id))
                {
                    gone.Add(id);
                }
            }
            if (changed.Count == 0 && gone.Count == 0)
            {
                continue;
            }
            ZPackage data = new ZPackage();
            data.Write(changed.Count);
            changed.ForEach(zdo => zdo.Serialize(data));
            data.Write(gone.Count);
            foreach (ZDOID id in gone)
            {
                data.Write(id);
                peer.m_zdosSent.Remove(id);
            }
            peer.m_rpc.Invoke("ZDOData", data);
        }
    }

    private void RPC_ZDOData(ZRpc rpc, ZPackage pkg)
    {
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            ZDOID id = pkg.ReadZDOID();
            if (id.UserID == GetUID())
            {
                new ZDO(id, Vector3.zero).Deserialize(pkg); // this peer's own ZDO: it knows better
                continue;
            }
            bool known = m_remoteZDOs.TryGetValue(id, out ZDO zdo);
            if (!known)
            {
                zdo = new ZDO(id, Vector3.zero);
                m_remoteZDOs[id] = zdo;
            }
            zdo.Deserialize(pkg);
            if (!known && !m_isDedicated && ZNetScene.instance != null)
            {
                GameObject go = ZNetScene.instance.CreateObject(zdo);
                if (go != null)
                {
                    System.Console.WriteLine("ZNet: " + Utils.GetPrefabName(go) + " of peer " + zdo.m_owner + " appears");
                }
            }
        }
        for (int gone = pkg.ReadInt(); gone > 0; gone--)
        {
            ZDOID id = pkg.ReadZDOID();
            m_remoteZDOs.Remove(id);
            GameObject go = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(id) : null;
            if (go != null)
            {
                ZNetScene.instance.Destroy(go);
            }
        }
    }
}
