// Stand-in for the game's world, network, save data and UI classes (global namespace).
// This file: the type skeleton, the network (ZNet, ZNetView, ZDO, ZDOID, ZRpc, ZRoutedRpc, ZNetScene,
// ZSyncTransform), the binary package (ZPackage), the save data (PlayerProfile) and small helpers
// (StringExtensionMethods, Utils, ZDOVars). One process: this machine owns every object and RPCs are
// delivered to their local handlers. WorldObjects.cs holds the world's objects, WorldUI.cs the screens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public partial class MineRock5 : UnityEngine.MonoBehaviour { public partial class HitArea { } }
public partial class ZNetView : UnityEngine.MonoBehaviour { }
public partial struct ZDOID { }
public partial class ZDO { }
public partial class TreeLog : UnityEngine.MonoBehaviour { }
public partial class TreeBase : UnityEngine.MonoBehaviour { }
public partial class ZRpc { }
public partial class ZSyncTransform : UnityEngine.MonoBehaviour { }
public partial class ZNetScene : UnityEngine.MonoBehaviour { }
public partial class ZNet : UnityEngine.MonoBehaviour { }
public partial class ZNetPeer { }
public partial class ZPackage { }
public partial class ZRoutedRpc { }
public partial class Ship : UnityEngine.MonoBehaviour { }
public partial class Trader : UnityEngine.MonoBehaviour { public partial class TradeItem { } }
public partial class PlayerProfile { }
public partial class ObjectDB : UnityEngine.MonoBehaviour { }
public partial class Beehive : UnityEngine.MonoBehaviour { }
public partial class Vagon : UnityEngine.MonoBehaviour { }
public partial class Menu : UnityEngine.MonoBehaviour { }
public partial class TextsDialog : UnityEngine.MonoBehaviour { public partial class TextInfo { } }
public partial class SpawnSystem : UnityEngine.MonoBehaviour { }
public partial class SpawnSystemList : UnityEngine.MonoBehaviour { }
public partial class FejdStartup : UnityEngine.MonoBehaviour { }
public partial class DropOnDestroyed : UnityEngine.MonoBehaviour { }
public partial class CraftingStation : UnityEngine.MonoBehaviour { }
public partial class Recipe : UnityEngine.ScriptableObject { }
public partial class PrivateArea : UnityEngine.MonoBehaviour { }
public partial class Pickable : UnityEngine.MonoBehaviour { }
public partial class LiquidVolume : UnityEngine.MonoBehaviour { }
public partial class Fish : UnityEngine.MonoBehaviour { }
public partial class Container : UnityEngine.MonoBehaviour { }
public partial class WearNTear : UnityEngine.MonoBehaviour { }
public partial struct Vector2i { }
public partial class Plant : UnityEngine.MonoBehaviour { }
public partial class Piece : UnityEngine.MonoBehaviour { public partial class Requirement { } }
public partial class ImpactEffect : UnityEngine.MonoBehaviour { }
public partial class Localization { }
public partial class MessageHud : UnityEngine.MonoBehaviour { }
public partial class Tutorial : UnityEngine.MonoBehaviour { public partial class TutorialText { } }
public partial class Minimap : UnityEngine.MonoBehaviour { }
public partial class GameCamera : UnityEngine.MonoBehaviour { }
public partial class Hud : UnityEngine.MonoBehaviour { }
public partial class Game : UnityEngine.MonoBehaviour { }
public partial class Chat : Terminal { }
public partial class Terminal : UnityEngine.MonoBehaviour { }

/// <summary>The game's stable string hash (the same int on every run and machine): FNV-1a over the UTF-16 code units.</summary>
public static partial class StringExtensionMethods
{
    /// <summary>
    /// This stub hashes with FNV-1a over UTF-16 code units. The game's stable hash uses its own
    /// two-lane multiply-xor scheme instead, so the ints from this stub don't match the hashes the
    /// game stores for the same names. A null string is hashed here as if it were empty, where the
    /// game's version would throw on the null.
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str ?? string.Empty)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }
}

public static partial class Utils
{
    /// <summary>The prefab name of an instance: its name without the "(Clone)" suffix.</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        return GetPrefabName(gameObject.name);
    }

    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }

    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }
}

/// <summary>Hashes of the ZDO keys the game objects store.</summary>
public static partial class ZDOVars
{
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_plantTime = "plantTime".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_lastTime = "lastTime".GetStableHashCode();
    public static readonly int s_picked = "picked".GetStableHashCode();
    public static readonly int s_enabled = "enabled".GetStableHashCode();
    public static readonly int s_liquidData = "liquidData".GetStableHashCode();
}

public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0U);

    public long UserID { get; private set; }
    public uint ID { get; private set; }

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone() { return UserID == 0L && ID == 0U; }
    public bool Equals(ZDOID other) { return UserID == other.UserID && ID == other.ID; }
    public override bool Equals(object obj) { return obj is ZDOID other && Equals(other); }
    public override int GetHashCode() { return UserID.GetHashCode() ^ ID.GetHashCode(); }
    public static bool operator ==(ZDOID a, ZDOID b) { return a.Equals(b); }
    public static bool operator !=(ZDOID a, ZDOID b) { return !a.Equals(b); }
    public override string ToString() { return UserID + ":" + ID; }
}

/// <summary>Binary package: writes and reads values in order (little endian, strings as UTF-8 with a length prefix).</summary>
public partial class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8);
    }

    public ZPackage(byte[] data) : this()
    {
        Load(data);
    }

    public ZPackage(string base64String) : this()
    {
        if (!string.IsNullOrEmpty(base64String))
        {
            Load(Convert.FromBase64String(base64String));
        }
    }

    public void Load(byte[] data)
    {
        Clear();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0L;
    }

    public void Clear()
    {
        m_writer.Flush();
        m_stream.SetLength(0L);
        m_stream.Position = 0L;
    }

    public void Write(ZPackage pkg) { Write(pkg.GetArray()); }
    public void Write(byte[] array) { m_writer.Write(array.Length); m_writer.Write(array); }
    public void Write(byte data) { m_writer.Write(data); }
    public void Write(sbyte data) { m_writer.Write(data); }
    public void Write(char data) { m_writer.Write(data); }
    public void Write(bool data) { m_writer.Write(data); }
    public void Write(short data) { m_writer.Write(data); }
    public void Write(ushort data) { m_writer.Write(data); }
    public void Write(int data) { m_writer.Write(data); }
    public void Write(uint data) { m_writer.Write(data); }
    public void Write(long data) { m_writer.Write(data); }
    public void Write(ulong data) { m_writer.Write(data); }
    public void Write(float data) { m_writer.Write(data); }
    public void Write(double data) { m_writer.Write(data); }
    /// <summary>
    /// A null string is written here as an empty one. The game's ZPackage hands the string straight
    /// to BinaryWriter, which throws ArgumentNullException on null.
    /// </summary>
    public void Write(string data) { m_writer.Write(data ?? string.Empty); }
    public void Write(ZDOID id) { m_writer.Write(id.UserID); m_writer.Write(id.ID); }
    public void Write(Vector3 v3) { m_writer.Write(v3.x); m_writer.Write(v3.y); m_writer.Write(v3.z); }
    public void Write(Vector2i v2) { m_writer.Write(v2.x); m_writer.Write(v2.y); }
    public void Write(Quaternion q) { m_writer.Write(q.x); m_writer.Write(q.y); m_writer.Write(q.z); m_writer.Write(q.w); }

    public ZPackage ReadPackage() { return new ZPackage(ReadByteArray()); }
    public byte[] ReadByteArray() { int count = m_reader.ReadInt32(); return m_reader.ReadBytes(count); }
    public byte ReadByte() { return m_reader.ReadByte(); }
    public sbyte ReadSByte() { return m_reader.ReadSByte(); }
    public char ReadChar() { return m_reader.ReadChar(); }
    public bool ReadBool() { return m_reader.ReadBoolean(); }
    public short ReadShort() { return m_reader.ReadInt16(); }
    public ushort ReadUShort() { return m_reader.ReadUInt16(); }
    public int ReadInt() { return m_reader.ReadInt32(); }
    public uint ReadUInt() { return m_reader.ReadUInt32(); }
    public long ReadLong() { return m_reader.ReadInt64(); }
    public ulong ReadULong() { return m_reader.ReadUInt64(); }
    public float ReadSingle() { return m_reader.ReadSingle(); }
    public double ReadDouble() { return m_reader.ReadDouble(); }
    public string ReadString() { return m_reader.ReadString(); }
    public ZDOID ReadZDOID() { long user = m_reader.ReadInt64(); return new ZDOID(user, m_reader.ReadUInt32()); }
    public Vector3 ReadVector3() { float x = ReadSingle(), y = ReadSingle(), z = ReadSingle(); return new Vector3(x, y, z); }
    public Vector2i ReadVector2i() { int x = ReadInt(); return new Vector2i(x, ReadInt()); }
    public Quaternion ReadQuaternion() { float x = ReadSingle(), y = ReadSingle(), z = ReadSingle(), w = ReadSingle(); return new Quaternion(x, y, z, w); }

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }

    public string GetBase64() { return Convert.ToBase64String(GetArray()); }

    public void SetPos(int pos) { m_writer.Flush(); m_stream.Position = pos; }
    public int GetPos() { m_writer.Flush(); return (int)m_stream.Position; }
    public int Size() { m_writer.Flush(); return (int)m_stream.Length; }

    /// <summary>Writes RPC parameters in order (the types an RPC may carry).</summary>
    public static void AddParameters(ZPackage pkg, object[] parameters)
    {
        foreach (object p in parameters)
        {
            switch (p)
            {
                case int v: pkg.Write(v); break;
                case uint v: pkg.Write(v); break;
                case long v: pkg.Write(v); break;
                case ulong v: pkg.Write(v); break;
                case float v: pkg.Write(v); break;
                case double v: pkg.Write(v); break;
                case bool v: pkg.Write(v); break;
                case byte v: pkg.Write(v); break;
                case short v: pkg.Write(v); break;
                case ushort v: pkg.Write(v); break;
                case char v: pkg.Write(v); break;
                case string v: pkg.Write(v); break;
                case byte[] v: pkg.Write(v); break;
                case ZPackage v: pkg.Write(v); break;
                case ZDOID v: pkg.Write(v); break;
                case Vector3 v: pkg.Write(v); break;
                case Quaternion v: pkg.Write(v); break;
                case Vector2i v: pkg.Write(v); break;
                case HitData v: v.Serialize(pkg); break;
                default: throw new ArgumentException("ZPackage: cannot send a parameter of type " + (p == null ? "null" : p.GetType().Name));
            }
        }
    }

    /// <summary>Reads RPC parameters of the given types in order.</summary>
    public static object ReadParameter(ZPackage pkg, Type type)
    {
        if (type == typeof(int)) return pkg.ReadInt();
        if (type == typeof(uint)) return pkg.ReadUInt();
        if (type == typeof(long)) return pkg.ReadLong();
        if (type == typeof(ulong)) return pkg.ReadULong();
        if (type == typeof(float)) return pkg.ReadSingle();
        if (type == typeof(double)) return pkg.ReadDouble();
        if (type == typeof(bool)) return pkg.ReadBool();
        if (type == typeof(byte)) return pkg.ReadByte();
        if (type == typeof(short)) return pkg.ReadShort();
        if (type == typeof(ushort)) return pkg.ReadUShort();
        if (type == typeof(char)) return pkg.ReadChar();
        if (type == typeof(string)) return pkg.ReadString();
        if (type == typeof(byte[])) return pkg.ReadByteArray();
        if (type == typeof(ZPackage)) return pkg.ReadPackage();
        if (type == typeof(ZDOID)) return pkg.ReadZDOID();
        if (type == typeof(Vector3)) return pkg.ReadVector3();
        if (type == typeof(Quaternion)) return pkg.ReadQuaternion();
        if (type == typeof(Vector2i)) return pkg.ReadVector2i();
        if (type == typeof(HitData)) { HitData hit = new HitData(); hit.Deserialize(pkg); return hit; }
        throw new ArgumentException("ZPackage: cannot read a parameter of type " + type.Name);
    }
}

public partial struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static bool operator ==(Vector2i a, Vector2i b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Vector2i a, Vector2i b) { return !(a == b); }
    public override bool Equals(object obj) { return obj is Vector2i other && this == other; }
    public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}

/// <summary>A networked object's data: owner, position, rotation and key/value storage by hashed key.</summary>
public partial class ZDO
{
    public ZDOID m_uid;
    public long m_owner;
    public int m_prefab;
    public Vector3 m_position;
    public Quaternion m_rotation = Quaternion.identity;
    public uint DataRevision;
    public bool Persistent { get; set; } = true;
    public bool Distant { get; set; }

    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, Vector3> m_vectors = new Dictionary<int, Vector3>();
    private readonly Dictionary<int, Quaternion> m_quaternions = new Dictionary<int, Quaternion>();
    private readonly Dictionary<int, byte[]> m_byteArrays = new Dictionary<int, byte[]>();
    private readonly Dictionary<int, ZDOID> m_zdoids = new Dictionary<int, ZDOID>();

    public ZDO(ZDOID uid, Vector3 position)
    {
        m_uid = uid;
        m_position = position;
    }

    public bool IsValid() { return !m_uid.IsNone(); }
    public long GetOwner() { return m_owner; }
    public bool HasOwner() { return m_owner != 0L; }
    public bool IsOwner() { return m_owner == ZNet.GetUID(); }
    public void SetOwner(long uid) { if (m_owner != uid) { m_owner = uid; DataRevision++; } }
    public int GetPrefab() { return m_prefab; }
    public void SetPrefab(int prefab) { m_prefab = prefab; }
    public Vector3 GetPosition() { return m_position; }
    public void SetPosition(Vector3 pos) { m_position = pos; DataRevision++; }
    public Quaternion GetRotation() { return m_rotation; }
    public void SetRotation(Quaternion rot) { m_rotation = rot; DataRevision++; }

    private void Store<T>(Dictionary<int, T> table, int hash, T value) { table[hash] = value; DataRevision++; }
    private static T Fetch<T>(Dictionary<int, T> table, int hash, T defaultValue) { return table.TryGetValue(hash, out T value) ? value : defaultValue; }

    public void Set(int hash, float value) { Store(m_floats, hash, value); }
    public void Set(int hash, int value) { Store(m_ints, hash, value); }
    public void Set(int hash, long value) { Store(m_longs, hash, value); }
    public void Set(int hash, bool value) { Store(m_ints, hash, value ? 1 : 0); }
    public void Set(int hash, string value) { Store(m_strings, hash, value); }
    public void Set(int hash, Vector3 value) { Store(m_vectors, hash, value); }
    public void Set(int hash, Quaternion value) { Store(m_quaternions, hash, value); }
    public void Set(int hash, byte[] value) { Store(m_byteArrays, hash, value); }
    public void Set(int hash, ZDOID value) { Store(m_zdoids, hash, value); }
    public void Set(string name, float value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, int value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, long value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, bool value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, string value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, Vector3 value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, Quaternion value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, byte[] value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, ZDOID value) { Set(name.GetStableHashCode(), value); }

    public float GetFloat(int hash, float defaultValue = 0f) { return Fetch(m_floats, hash, defaultValue); }
    public int GetInt(int hash, int defaultValue = 0) { return Fetch(m_ints, hash, defaultValue); }
    public bool GetInt(int hash, out int value) { return m_ints.TryGetValue(hash, out value); }
    public long GetLong(int hash, long defaultValue = 0L) { return Fetch(m_longs, hash, defaultValue); }
    public bool GetBool(int hash, bool defaultValue = false) { return Fetch(m_ints, hash, defaultValue ? 1 : 0) != 0; }
    public string GetString(int hash, string defaultValue = "") { return Fetch(m_strings, hash, defaultValue); }
    public Vector3 GetVec3(int hash, Vector3 defaultValue) { return Fetch(m_vectors, hash, defaultValue); }
    public Quaternion GetQuaternion(int hash, Quaternion defaultValue) { return Fetch(m_quaternions, hash, defaultValue); }
    public byte[] GetByteArray(int hash, byte[] defaultValue = null) { return Fetch(m_byteArrays, hash, defaultValue); }
    public ZDOID GetZDOID(int hash) { return Fetch(m_zdoids, hash, ZDOID.None); }
    public float GetFloat(string name, float defaultValue = 0f) { return GetFloat(name.GetStableHashCode(), defaultValue); }
    public int GetInt(string name, int defaultValue = 0) { return GetInt(name.GetStableHashCode(), defaultValue); }
    public long GetLong(string name, long defaultValue = 0L) { return GetLong(name.GetStableHashCode(), defaultValue); }
    public bool GetBool(string name, bool defaultValue = false) { return GetBool(name.GetStableHashCode(), defaultValue); }
    public string GetString(string name, string defaultValue = "") { return GetString(name.GetStableHashCode(), defaultValue); }
    public Vector3 GetVec3(string name, Vector3 defaultValue) { return GetVec3(name.GetStableHashCode(), defaultValue); }
    public Quaternion GetQuaternion(string name, Quaternion defaultValue) { return GetQuaternion(name.GetStableHashCode(), defaultValue); }
    public byte[] GetByteArray(string name, byte[] defaultValue = null) { return GetByteArray(name.GetStableHashCode(), defaultValue); }
    public ZDOID GetZDOID(string name) { return GetZDOID(name.GetStableHashCode()); }

    public ZDOID GetZDOID() { return m_uid; }
    public override string ToString() { return m_uid.ToString(); }
}

/// <summary>A game object's network identity: its ZDO and the RPCs registered on it.</summary>
public partial class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    /// <summary>Set by ZNetScene.CreateObject so that the next ZNetView to wake takes this ZDO instead of a new one.</summary>
    public static ZDO m_initZDO;
    /// <summary>While set, a waking view stays invalid (an item instance made only for its data).</summary>
    public static bool m_forceDisableInit;
    private static uint s_nextId = 1;

    public bool m_persistent = true;
    public bool m_distant;
    public bool m_syncInitialScale;

    private ZDO m_zdo;
    private readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    private void Awake()
    {
        // Without a network scene (before boot, or objects made offline) the view stays invalid.
        if (ZNetScene.instance == null || m_forceDisableInit)
        {
            return;
        }
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
        }
        else
        {
            m_zdo = new ZDO(new ZDOID(ZNet.GetUID(), s_nextId++), transform.position);
            m_zdo.m_rotation = transform.rotation;
            m_zdo.m_owner = ZNet.GetUID();
            m_zdo.m_prefab = Utils.GetPrefabName(gameObject).GetStableHashCode();
            m_zdo.Persistent = m_persistent;
            m_zdo.Distant = m_distant;
        }
        ZNetScene.instance.AddInstance(m_zdo, this);
    }

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance != null)
        {
            ZNetScene.instance.RemoveInstance(m_zdo);
        }
        m_zdo = null;
    }

    public ZDO GetZDO() { return m_zdo; }
    public bool IsValid() { return m_zdo != null && m_zdo.IsValid(); }
    public bool IsOwner() { return IsValid() && m_zdo.IsOwner(); }
    public bool HasOwner() { return IsValid() && m_zdo.HasOwner(); }
    public void ClaimOwnership() { if (IsValid() && !IsOwner()) m_zdo.SetOwner(ZNet.GetUID()); }
    public void SetPersistent(bool persistent) { if (m_zdo != null) m_zdo.Persistent = persistent; }
    public void ResetZDO() { m_zdo = null; }

    public void Register(string name, Action<long> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T>(string name, Action<long, T> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U>(string name, Action<long, T, U> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Unregister(string name) { m_functions.Remove(name.GetStableHashCode()); }

    /// <summary>Calls the RPC on the object's owner.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid())
        {
            return;
        }
        ZRoutedRpc.instance.InvokeRoutedRPC(m_zdo.GetOwner(), m_zdo.m_uid, method, parameters);
    }

    /// <summary>Calls the RPC on the given peer (ZNetView.Everybody: on every peer).</summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid())
        {
            return;
        }
        ZRoutedRpc.instance.InvokeRoutedRPC(targetID, m_zdo.m_uid, method, parameters);
    }

    /// <summary>Runs a registered handler: the sender first, then the parameters as sent.</summary>
    public bool HandleRoutedRPC(long sender, int methodHash, object[] parameters)
    {
        if (!m_functions.TryGetValue(methodHash, out Delegate f))
        {
            return false;
        }
        object[] args = new object[parameters.Length + 1];
        args[0] = sender;
        Array.Copy(parameters, 0, args, 1, parameters.Length);
        f.DynamicInvoke(args);
        return true;
    }
}

/// <summary>Routes RPCs by peer: calls to this peer or to everybody are delivered here at once, the others go to the peers.</summary>
public partial class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    public const long Everybody = 0L;

    private readonly bool m_server;
    private readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public ZRoutedRpc(bool server)
    {
        m_server = server;
        instance = this;
    }

    public void Register(string name, Action<long> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T>(string name, Action<long, T> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U>(string name, Action<long, T, U> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) { m_functions[name.GetStableHashCode()] = f; }

    public long GetServerPeerID() { return ZNet.instance != null && !ZNet.instance.IsServer() && ZNet.instance.GetServerPeer() != null ? ZNet.instance.GetServerPeer().m_uid : ZNet.GetUID(); }

    /// <summary>Calls a global RPC on the server.</summary>
    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(GetServerPeerID(), ZDOID.None, methodName, parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        long self = ZNet.GetUID();
        int hash = methodName.GetStableHashCode();
        if (targetPeerID != self && ZNet.instance != null && ZNet.instance.GetPeers().Count > 0)
        {
            // Other peers get the call through the network (World.Network.cs).
            ZPackage packed = new ZPackage();
            ZPackage.AddParameters(packed, parameters);
            Route(self, targetPeerID, targetZDO, hash, packed, null);
        }
        if (targetPeerID != self && targetPeerID != Everybody)
        {
            return;
        }
        // Local delivery here hands the caller's parameter objects straight to the handler. The
        // game instead serializes every call into a package and reads the parameters back out
        // before running it, even for this peer. So with this stub, a handler that gets a ZPackage
        // or byte array sees the caller's own instance, including its current read position.
        if (targetZDO.IsNone())
        {
            if (m_functions.TryGetValue(hash, out Delegate f))
            {
                object[] args = new object[parameters.Length + 1];
                args[0] = self;
                Array.Copy(parameters, 0, args, 1, parameters.Length);
                f.DynamicInvoke(args);
            }
            return;
        }
        ZNetView view = ZNetScene.instance != null ? ZNetScene.instance.FindInstanceView(targetZDO) : null;
        if (view != null)
        {
            view.HandleRoutedRPC(self, hash, parameters);
        }
    }
}

/// <summary>The two ends of a connection. Sockets carry whole packages.</summary>
public partial interface ISocket
{
    bool IsConnected();
    void Send(ZPackage pkg);
    ZPackage Recv();
    bool GotNewData();
    void Close();
    string GetHostName();
}

/// <summary>A socket whose other end lives in this process (a loopback pair).</summary>
public partial class ZLoopbackSocket : ISocket
{
    private readonly Queue<byte[]> m_inbox = new Queue<byte[]>();
    private ZLoopbackSocket m_other;
    private readonly string m_hostName;
    private bool m_open = true;

    public ZLoopbackSocket(string hostName) { m_hostName = hostName; }

    public static void Pair(ZLoopbackSocket a, ZLoopbackSocket b) { a.m_other = b; b.m_other = a; }

    public bool IsConnected() { return m_open && m_other != null && m_other.m_open; }
    public void Send(ZPackage pkg) { if (IsConnected()) m_other.m_inbox.Enqueue(pkg.GetArray()); }
    public ZPackage Recv() { return m_inbox.Count > 0 ? new ZPackage(m_inbox.Dequeue()) : null; }
    public bool GotNewData() { return m_inbox.Count > 0; }
    public void Close() { m_open = false; }
    public string GetHostName() { return m_hostName; }
}

/// <summary>Calls between two directly connected peers: parameters really go through a ZPackage and the socket.</summary>
public partial class ZRpc
{
    private readonly ISocket m_socket;
    private readonly Dictionary<int, KeyValuePair<Delegate, Type[]>> m_functions = new Dictionary<int, KeyValuePair<Delegate, Type[]>>();

    public ZRpc(ISocket socket) { m_socket = socket; }

    public ISocket GetSocket() { return m_socket; }
    public bool IsConnected() { return m_socket != null && m_socket.IsConnected(); }

    private void Add(string name, Delegate f, params Type[] types) { m_functions[name.GetStableHashCode()] = new KeyValuePair<Delegate, Type[]>(f, types); }
    public void Register(string name, Action<ZRpc> f) { Add(name, f); }
    public void Register<T>(string name, Action<ZRpc, T> f) { Add(name, f, typeof(T)); }
    public void Register<T, U>(string name, Action<ZRpc, T, U> f) { Add(name, f, typeof(T), typeof(U)); }
    public void Register<T, U, V>(string name, Action<ZRpc, T, U, V> f) { Add(name, f, typeof(T), typeof(U), typeof(V)); }
    public void Register<T, U, V, B>(string name, Action<ZRpc, T, U, V, B> f) { Add(name, f, typeof(T), typeof(U), typeof(V), typeof(B)); }
    public void Unregister(string name) { m_functions.Remove(name.GetStableHashCode()); }

    public void Invoke(string method, params object[] parameters)
    {
        if (!IsConnected())
        {
            return;
        }
        ZPackage pkg = new ZPackage();
        pkg.Write(method.GetStableHashCode());
        ZPackage.AddParameters(pkg, parameters);
        m_socket.Send(pkg);
    }

    /// <summary>Handles every package that has arrived; returns false once the socket is closed.</summary>
    public bool Update()
    {
        while (m_socket != null && m_socket.GotNewData())
        {
            HandlePackage(m_socket.Recv());
        }
        return IsConnected();
    }

    private void HandlePackage(ZPackage pkg)
    {
        int hash = pkg.ReadInt();
        if (!m_functions.TryGetValue(hash, out KeyValuePair<Delegate, Type[]> entry))
        {
            return;
        }
        object[] args = new object[entry.Value.Length + 1];
        args[0] = this;
        for (int i = 0; i < entry.Value.Length; i++)
        {
            args[i + 1] = ZPackage.ReadParameter(pkg, entry.Value[i]);
        }
        entry.Key.DynamicInvoke(args);
    }
}

public partial class ZNetPeer
{
    public ZRpc m_rpc;
    public ISocket m_socket;
    public long m_uid;
    public string m_playerName = "";
    public Vector3 m_refPos;
    public bool m_server;

    public ZNetPeer(ISocket socket, bool server)
    {
        m_socket = socket;
        m_rpc = new ZRpc(socket);
        m_server = server;
    }

    public bool IsReady() { return m_uid != 0L; }
}

/// <summary>The session: this machine's id, server or client, its peers and the network time.</summary>
public partial class ZNet : MonoBehaviour
{
    public enum ConnectionStatus { None, Connecting, Connected, ErrorVersion, ErrorDisconnected, ErrorConnectFailed, ErrorPassword, ErrorAlreadyConnected, ErrorBanned, ErrorFull, ErrorPlatformExcluded, ErrorCrossplayPrivilege, ErrorKicked }

    public static ZNet instance;

    private static long s_uid = NewUID();
    private static ConnectionStatus m_connectionStatus = ConnectionStatus.None;
    private static ConnectionStatus m_externalError = ConnectionStatus.None;

    public bool m_isServer = true;
    public bool m_isDedicated;
    public double m_netTime;
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public readonly List<string> m_adminList = new List<string>();

    private static long NewUID()
    {
        byte[] bytes = Guid.NewGuid().ToByteArray();
        return Math.Abs(BitConverter.ToInt64(bytes, 0) % 1000000000000L) + 1L;
    }

    private void Awake()
    {
        instance = this;
        if (ZRoutedRpc.instance == null)
        {
            new ZRoutedRpc(m_isServer);
        }
        m_connectionStatus = m_isServer ? ConnectionStatus.Connected : ConnectionStatus.Connecting;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            StopNetwork();
            instance = null;
            ZRoutedRpc.instance = null;
        }
    }

    private void Update()
    {
        // In this stub, every peer advances its own net time by the frame time. In the game, only
        // the server advances it and clients take the time the server sends them.
        m_netTime += Time.deltaTime;
        PollNetwork();
    }

    public static long GetUID() { return s_uid; }
    public bool IsServer() { return m_isServer; }
    public bool IsDedicated() { return m_isDedicated; }
    public DateTime GetTime() { return new DateTime((long)(m_netTime * TimeSpan.TicksPerSecond)); }
    public double GetTimeSeconds() { return m_netTime; }
    public List<ZNetPeer> GetPeers() { return m_peers; }
    public ZNetPeer GetServerPeer() { return m_isServer ? null : m_peers.Find(p => p.m_server); }
    public ZNetPeer GetPeer(ZRpc rpc) { return m_peers.Find(p => p.m_rpc == rpc); }
    public ZNetPeer GetPeer(long uid) { return m_peers.Find(p => p.m_uid == uid); }
    public bool IsConnected(long uid) { return uid == GetUID() || m_peers.Exists(p => p.m_uid == uid); }
    public bool IsAdmin(string hostName) { return m_adminList.Contains(hostName); }

    public static void SetExternalError(ConnectionStatus error) { m_externalError = error; }
    public static ConnectionStatus GetConnectionStatus() { return m_externalError != ConnectionStatus.None ? m_externalError : m_connectionStatus; }

    /// <summary>A new connection: the peer is added and both sides tell each other who they are (PeerInfo).</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.Register<ZPackage>("PeerInfo", RPC_PeerInfo);
        peer.m_rpc.Register<ZPackage>("RoutedRPC", ZRoutedRpc.instance.RPC_RoutedRPC);
        peer.m_rpc.Register<ZPackage>("ZDOData", RPC_ZDOData);
        if (!m_isServer)
        {
            SendPeerInfo(peer.m_rpc);
        }
    }

    private void SendPeerInfo(ZRpc rpc)
    {
        ZPackage pkg = new ZPackage();
        pkg.Write(GetUID());
        pkg.Write(Game.instance != null && Game.instance.GetPlayerProfile() != null ? Game.instance.GetPlayerProfile().GetName() : "");
        pkg.Write(Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero);
        rpc.Invoke("PeerInfo", pkg);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        ZNetPeer peer = GetPeer(rpc);
        if (peer == null)
        {
            return;
        }
        peer.m_uid = pkg.ReadLong();
        peer.m_playerName = pkg.ReadString();
        peer.m_refPos = pkg.ReadVector3();
        if (m_isServer)
        {
            SendPeerInfo(rpc);
        }
        else
        {
            m_connectionStatus = ConnectionStatus.Connected;
        }
        System.Console.WriteLine("ZNet: peer " + peer.m_uid + " '" + peer.m_playerName + "' connected");
    }
}

/// <summary>The scene's network registry: the prefabs by name hash and the live instances by ZDO.</summary>
public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null)
            {
                m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }
        }
        foreach (GameObject prefab in m_nonNetViewPrefabs)
        {
            if (prefab != null)
            {
                m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public GameObject GetPrefab(int hash)
    {
        return m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;
    }

    public GameObject GetPrefab(string name)
    {
        GameObject prefab = GetPrefab(name.GetStableHashCode());
        if (prefab == null)
        {
            // Prefabs added to the lists after Awake are found by name as well.
            prefab = m_prefabs.Find(p => p != null && p.name == name) ?? m_nonNetViewPrefabs.Find(p => p != null && p.name == name);
        }
        return prefab;
    }

    public void AddInstance(ZDO zdo, ZNetView nview) { m_instances[zdo] = nview; }
    public void RemoveInstance(ZDO zdo) { m_instances.Remove(zdo); }
    public bool HaveInstance(ZDO zdo) { return m_instances.ContainsKey(zdo); }
    public ICollection<ZNetView> GetInstances() { return m_instances.Values; }

    public ZNetView FindInstanceView(ZDOID id)
    {
        if (id.IsNone())
        {
            return null;
        }
        foreach (KeyValuePair<ZDO, ZNetView> entry in m_instances)
        {
            if (entry.Key.m_uid == id && entry.Value != null)
            {
                return entry.Value;
            }
        }
        return null;
    }

    public GameObject FindInstance(ZDOID id)
    {
        ZNetView view = FindInstanceView(id);
        return view != null ? view.gameObject : null;
    }

    public GameObject FindInstance(ZDO zdo)
    {
        return m_instances.TryGetValue(zdo, out ZNetView view) && view != null ? view.gameObject : null;
    }

    /// <summary>Makes the object of a ZDO that another peer created: its prefab at the ZDO's place, with that ZDO.</summary>
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (prefab == null)
        {
            return null;
        }
        ZNetView.m_initZDO = zdo;
        GameObject go = UnityEngine.Object.Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation());
        ZNetView.m_initZDO = null;
        return go;
    }

    /// <summary>Destroys a networked object (the owner removes its ZDO too).</summary>
    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.GetZDO() != null)
        {
            RemoveInstance(view.GetZDO());
            view.ResetZDO();
        }
        // In the game, this also destroys the ZDO itself when this peer owns it. Here only the
        // scene's instance entry is dropped and the view's reference cleared, so the ZDO object is
        // left alone.
        UnityEngine.Object.Destroy(go);
    }
}

/// <summary>Keeps a networked object's ZDO position and rotation up to date on its owner.</summary>
public partial class ZSyncTransform : MonoBehaviour
{
    public bool m_syncPosition = true;
    public bool m_syncRotation = true;
    public bool m_syncScale;
    public bool m_syncBodyVelocity;
    public bool m_characterParentSync;

    public ZNetView m_nview;
    public Rigidbody m_body;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
    }

    private void LateUpdate()
    {
        // The game's component moves objects it doesn't own smoothly toward their ZDO and, when
        // those flags are set, also syncs body velocity and the character parent. This stub snaps
        // position and rotation to the ZDO every frame and never reads m_syncBodyVelocity,
        // m_characterParentSync or m_body.
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
        {
            OwnerSync();
        }
        else if (m_nview != null && m_nview.IsValid())
        {
            // Another peer's object follows its ZDO.
            transform.position = m_nview.GetZDO().GetPosition();
            transform.rotation = m_nview.GetZDO().GetRotation();
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OwnerSync()
    {
        ZDO zdo = m_nview.GetZDO();
        if (m_syncPosition)
        {
            zdo.SetPosition(transform.position);
        }
        if (m_syncRotation)
        {
            zdo.SetRotation(transform.rotation);
        }
        if (m_syncScale)
        {
            zdo.Set("scale", transform.localScale);
        }
    }
}

/// <summary>The player's save: name, id, spawn point and the player data (Player.Save), written to characters/NAME.fch under the game folder.</summary>
public partial class PlayerProfile
{
    /// <summary>Folder the profiles are saved in (set by the boot to GAMEDIR/characters).</summary>
    public static string SaveFolder = "characters";

    public string m_filename;
    public string m_playerName = "Stranger";
    public long m_playerID;
    public byte[] m_playerData;
    public Vector3 m_customSpawnPoint = Vector3.zero;
    public bool m_haveCustomSpawnPoint;
    public Vector3 m_logoutPoint = Vector3.zero;
    public bool m_haveLogoutPoint;
    public Vector3 m_deathPoint = Vector3.zero;
    public bool m_haveDeathPoint;

    public PlayerProfile(string filename = null)
    {
        m_filename = filename;
        if (filename != null)
        {
            m_playerName = filename;
        }
        m_playerID = Math.Abs(BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) % 1000000000000L) + 1L;
    }

    public string GetName() { return m_playerName; }
    public void SetName(string name) { m_playerName = name; }
    public long GetPlayerID() { return m_playerID; }
    public string GetFilename() { return m_filename; }
    public string GetPath() { return Path.Combine(SaveFolder, m_filename + ".fch"); }

    public Vector3 GetCustomSpawnPoint() { return m_haveCustomSpawnPoint ? m_customSpawnPoint : Vector3.zero; }
    public bool HaveCustomSpawnPoint() { return m_haveCustomSpawnPoint; }
    public void SetCustomSpawnPoint(Vector3 point) { m_customSpawnPoint = point; m_haveCustomSpawnPoint = true; }
    public void ClearCustomSpawnPoint() { m_haveCustomSpawnPoint = false; }
    public void SetLogoutPoint(Vector3 point) { m_logoutPoint = point; m_haveLogoutPoint = true; }
    public bool HaveLogoutPoint() { return m_haveLogoutPoint; }
    public Vector3 GetLogoutPoint() { return m_logoutPoint; }
    public void SetDeathPoint(Vector3 point) { m_deathPoint = point; m_haveDeathPoint = true; }

    /// <summary>Keeps the player's state (Player.Save: custom data, skills, inventory, ...) in the profile.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SavePlayerData(Player player)
    {
        ZPackage pkg = new ZPackage();
        player.Save(pkg);
        m_playerData = pkg.GetArray();
    }

    /// <summary>Gives the player its id and name, then its saved state, or the default items on a new profile.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void LoadPlayerData(Player player)
    {
        player.SetPlayerID(m_playerID, m_playerName);
        if (m_playerData != null && m_playerData.Length > 0)
        {
            player.Load(new ZPackage(m_playerData));
        }
        else
        {
            player.GiveDefaultItems();
        }
    }

    /// <summary>Writes the profile file; returns false when it can't be written.</summary>
    public bool Save()
    {
        try
        {
            ZPackage pkg = new ZPackage();
            pkg.Write(1);
            pkg.Write(m_playerName);
            pkg.Write(m_playerID);
            pkg.Write(m_haveCustomSpawnPoint);
            pkg.Write(m_customSpawnPoint);
            pkg.Write(m_haveLogoutPoint);
            pkg.Write(m_logoutPoint);
            pkg.Write(m_playerData != null);
            if (m_playerData != null)
            {
                pkg.Write(m_playerData);
            }
            Directory.CreateDirectory(SaveFolder);
            File.WriteAllBytes(GetPath(), pkg.GetArray());
            return true;
        }
        catch (Exception e)
        {
            System.Console.WriteLine("PlayerProfile: could not save " + GetPath() + ": " + e.Message);
            return false;
        }
    }

    /// <summary>Reads the profile file; returns false when there is none (a new profile).</summary>
    public bool Load()
    {
        if (m_filename == null || !File.Exists(GetPath()))
        {
            return false;
        }
        ZPackage pkg = new ZPackage(File.ReadAllBytes(GetPath()));
        pkg.ReadInt();
        m_playerName = pkg.ReadString();
        m_playerID = pkg.ReadLong();
        m_haveCustomSpawnPoint = pkg.ReadBool();
        m_customSpawnPoint = pkg.ReadVector3();
        m_haveLogoutPoint = pkg.ReadBool();
        m_logoutPoint = pkg.ReadVector3();
        m_playerData = pkg.ReadBool() ? pkg.ReadByteArray() : null;
        return true;
    }
}
