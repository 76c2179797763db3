// Stand-in for the Unity engine's player loop (UnityEngine): the frame loop the host drives (StandIn.Step/Run), the lifecycle
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy found by name), Invoke, coroutines,
// end-of-frame Destroy, Instantiate's cloning, the hidden prefab container, Time and Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>Host-facing controls of the stand-in engine.</summary>
    public static class StandIn
    {
        /// <summary>Seconds of one frame (Time.deltaTime at time scale 1).</summary>
        public static float FrameTime = 0.02f;

        /// <summary>Name of the one scene (GameObject.scene.name).</summary>
        public static string SceneName = "main";

        /// <summary>Raised at the end of each frame, after the destroys.</summary>
        public static event Action FrameEnded;

        [ThreadStatic] internal static GameObject s_ConstructingFor;

        private static readonly List<GameObject> s_All = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly HashSet<Component> s_Awoken = new HashSet<Component>();
        private static readonly HashSet<Behaviour> s_EnableSent = new HashSet<Behaviour>();
        private static readonly HashSet<MonoBehaviour> s_Started = new HashSet<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        private static GameObject s_PrefabRoot;

        internal static double s_Time;
        internal static double s_FixedTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static double s_UnscaledTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedUpdate;
        private static double s_FixedAccumulator;

        private sealed class InvokeEntry
        {
            public MonoBehaviour Behaviour;
            public string Method;
            public double Due;
            public float Repeat;
        }

        // ---------------------------------------------------------------- prefabs

        /// <summary>The hidden inactive container under which prefabs and assets live (they neither Awake nor Update there).</summary>
        public static GameObject PrefabRoot
        {
            get
            {
                if (s_PrefabRoot == null)
                {
                    s_PrefabRoot = new GameObject("StandInPrefabs", false);
                    s_PrefabRoot.m_ActiveSelf = false;
                }
                return s_PrefabRoot;
            }
        }

        /// <summary>A new prefab (activeSelf true) under the hidden container.</summary>
        public static GameObject NewPrefab(string name)
        {
            GameObject go = new GameObject(name, false);
            // The prefab becomes a child of the container, so its transform.parent and
            // transform.root are the container's transform. A Unity prefab asset's root object has
            // no parent.
            go.transform.SetParentSilently(PrefabRoot.transform);
            return go;
        }

        /// <summary>True for objects under the hidden prefab container.</summary>
        public static bool IsPrefab(GameObject go)
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                if (s_PrefabRoot != null && t.gameObject == s_PrefabRoot) return true;
            }
            return false;
        }

        // ---------------------------------------------------------------- frame loop

        /// <summary>Runs one frame: Start of new behaviours, FixedUpdate (and physics), Update, Invokes, coroutines, LateUpdate, then the destroys.</summary>
        public static void Step()
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = FrameTime;
            s_UnscaledTime += FrameTime;
            // Each frame lasts exactly FrameTime, not the measured wall-clock time Unity uses, so
            // unscaledDeltaTime, unscaledTime and realtimeSinceStartup also advance in these fixed
            // amounts.
            s_DeltaTime = FrameTime * Time.timeScale;
            s_Time += s_DeltaTime;
            Input.BeginFrame();

            RunStarts();
            s_FixedAccumulator += s_DeltaTime;
            float fixedStep = Time.fixedDeltaTime;
            // Nothing here limits how many fixed steps catch up in one frame, while Unity caps
            // this with Time.maximumDeltaTime. At timeScale 3 with the default 0.02 for both
            // times, deltaTime is 0.06 and each frame runs three FixedUpdate and Simulate passes.
            while (fixedStep > 0f && s_FixedAccumulator >= fixedStep - 1e-6)
            {
                s_FixedAccumulator -= fixedStep;
                s_FixedTime += fixedStep;
                s_InFixedUpdate = true;
                try
                {
                    RunMessage("FixedUpdate");
                    Physics.Simulate(fixedStep);
                }
                finally
                {
                    s_InFixedUpdate = false;
                }
            }
            RunMessage("Update");
            RunInvokes();
            RunCoroutines(false);
            RunMessage("LateUpdate");
            RunCoroutines(true);
            FlushDestroys();
            Input.EndFrame();
            FrameEnded?.Invoke();
        }

        /// <summary>Runs frames for that many seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames; i++) Step();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (!s_Started.Contains(b) && Object.IsAlive(b) && b.isActiveAndEnabled)
                {
                    s_Started.Add(b);
                    object result = SendMessage(b, "Start");
                    if (result is IEnumerator routine) StartCoroutine(b, routine);
                }
            }
        }

        private static void RunMessage(string message)
        {
            s_Behaviours.RemoveAll(b => !Object.IsAlive(b));
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (s_Started.Contains(b) && Object.IsAlive(b) && b.isActiveAndEnabled) SendMessage(b, message);
            }
        }

        // ---------------------------------------------------------------- messages

        /// <summary>Calls the parameterless method of that name (any access level, also declared in a base class); null if there is none.</summary>
        public static object SendMessage(object target, string methodName)
        {
            MethodInfo method = FindMethod(target.GetType(), methodName);
            if (method == null) return null;
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            s_Methods[key] = found;
            return found;
        }

        // ---------------------------------------------------------------- objects and lifecycle

        internal static void Register(GameObject go) => s_All.Add(go);

        /// <summary>Live GameObjects (prefabs included), oldest first.</summary>
        public static List<GameObject> AllGameObjects()
        {
            s_All.RemoveAll(g => g.m_Destroyed);
            return new List<GameObject>(s_All);
        }

        internal static Component Construct(Type type, GameObject owner)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException("Cannot add a component of type " + type);
            GameObject previous = s_ConstructingFor;
            s_ConstructingFor = owner;
            try
            {
                Component c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = owner;
                return c;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                s_ConstructingFor = previous;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.m_ActiveCached) Wake(c);
        }

        private static void Wake(Component c)
        {
            if (!Object.IsAlive(c)) return;
            if (s_Awoken.Add(c))
            {
                if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
                c.StandInAwake();
                if (c is MonoBehaviour) SendMessage(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && Object.IsAlive(b) && b.gameObject.m_ActiveCached && s_EnableSent.Add(b))
            {
                if (b is MonoBehaviour) SendMessage(b, "OnEnable");
            }
        }

        private static void Sleep(Component c)
        {
            if (c is Behaviour b && s_EnableSent.Remove(b) && b is MonoBehaviour) SendMessage(b, "OnDisable");
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!Object.IsAlive(b) || b.gameObject == null || !b.gameObject.m_ActiveCached) return;
            if (b.enabled) Wake(b);
            else Sleep(b);
        }

        /// <summary>Brings the cached activeInHierarchy of the object and its descendants up to date, running Awake/OnEnable/OnDisable.</summary>
        internal static void RefreshActive(GameObject go)
        {
            if (go == null || go.m_Destroyed) return;
            bool now = go.activeInHierarchy;
            if (now != go.m_ActiveCached)
            {
                go.m_ActiveCached = now;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (now) Wake(c);
                    else Sleep(c);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) RefreshActive(child.gameObject);
        }

        /// <summary>The object and its descendants, depth first; without includeInactive only those active (the prefab container not counting).</summary>
        internal static IEnumerable<GameObject> Descendants(GameObject root, bool includeInactive)
        {
            if (!includeInactive && !ActiveForQuery(root)) yield break;
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.m_Children.Count - 1; i >= 0; i--)
                {
                    Transform child = t.m_Children[i];
                    if (includeInactive || child.gameObject.m_ActiveSelf) stack.Push(child);
                }
            }
        }

        internal static bool ActiveForQuery(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (s_PrefabRoot != null && t.gameObject == s_PrefabRoot) return true;
                if (!t.gameObject.m_ActiveSelf) return false;
            }
            return true;
        }

        // ---------------------------------------------------------------- destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!Object.IsAlive(obj)) return;
            s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, s_Time + Math.Max(0f, t)));
        }

        private static void FlushDestroys()
        {
            for (int round = 0; round < 100; round++)
            {
                List<Object> due = new List<Object>();
                for (int i = s_DestroyQueue.Count - 1; i >= 0; i--)
                {
                    if (s_DestroyQueue[i].Value <= s_Time + 1e-6)
                    {
                        due.Add(s_DestroyQueue[i].Key);
                        s_DestroyQueue.RemoveAt(i);
                    }
                }
                if (due.Count == 0) return;
                due.Reverse();
                foreach (Object obj in due) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    go.transform.SetParentSilently(null);
                    break;
                case Transform _:
                    Debug.LogError("Destroying Transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject.m_Components.Remove(c);
                    break;
                case ScriptableObject so:
                    SendMessage(so, "OnDisable");
                    SendMessage(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray()) Sleep(c);
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Transform)) DestroyComponent(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyGameObject(child.gameObject);
            go.transform.m_Destroyed = true;
            go.m_Destroyed = true;
            go.m_ActiveCached = false;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            Sleep(c);
            if (s_Awoken.Remove(c) && c is MonoBehaviour) SendMessage(c, "OnDestroy");
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb)
            {
                s_Started.Remove(mb);
                StopCoroutines(mb);
                CancelInvokes(mb, null);
            }
            c.StandInDestroyed();
        }

        // ---------------------------------------------------------------- invoke

        internal static void AddInvoke(MonoBehaviour b, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { Behaviour = b, Method = method, Due = s_Time + Math.Max(0f, time), Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour b, string method) => s_Invokes.RemoveAll(e => e.Behaviour == (object)b && (method == null || e.Method == method));

        internal static bool HasInvoke(MonoBehaviour b, string method) => s_Invokes.Exists(e => e.Behaviour == (object)b && (method == null || e.Method == method));

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!Object.IsAlive(e.Behaviour))
                {
                    s_Invokes.Remove(e);
                    continue;
                }
                if (e.Due > s_Time + 1e-6 || !e.Behaviour.gameObject.activeInHierarchy || !s_Invokes.Contains(e)) continue;
                if (e.Repeat > 0f) e.Due += e.Repeat;
                else s_Invokes.Remove(e);
                SendMessage(e.Behaviour, e.Method);
            }
        }

        // ---------------------------------------------------------------- coroutines

        private sealed class EndOfFrameMarker { }
        private static readonly object s_NextFrame = new object();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner == (object)owner && co.m_Routine == routine) StopCoroutine(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner == (object)owner) StopCoroutine(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            co.m_Waiting = null;
            while (!co.m_Done && co.m_Stack.Count > 0)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(co);
                    return;
                }
                if (!more)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case null:
                    // WaitForFixedUpdate is treated like yield null and resumes after the next
                    // frame's Update. Unity resumes it at the end of the next fixed step, after
                    // physics.
                    case WaitForFixedUpdate _:
                        co.m_Waiting = s_NextFrame;
                        co.m_ResumeAt = s_FrameCount + 1;
                        return;
                    case WaitForSeconds w:
                        co.m_Waiting = w;
                        co.m_ResumeAt = (float)(s_Time + w.m_Seconds);
                        return;
                    case WaitForEndOfFrame _:
                        // With no rendering in this loop, this resumes after LateUpdate and before
                        // the destroys; Unity resumes it after the frame has been rendered.
                        co.m_Waiting = new EndOfFrameMarker();
                        return;
                    case Coroutine other:
                        co.m_Waiting = other;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    // Any other yielded value, an AsyncOperation for one, waits a single frame
                    // here; Unity keeps waiting until that operation completes.
                    default:
                        co.m_Waiting = s_NextFrame;
                        co.m_ResumeAt = s_FrameCount + 1;
                        return;
                }
            }
            if (co.m_Stack.Count == 0) StopCoroutine(co);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (!Object.IsAlive(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy)
                {
                    StopCoroutine(co);
                    continue;
                }
                bool ready;
                if (endOfFrame) ready = co.m_Waiting is EndOfFrameMarker;
                else if (co.m_Waiting == s_NextFrame) ready = s_FrameCount >= co.m_ResumeAt;
                else if (co.m_Waiting is WaitForSeconds) ready = s_Time + 1e-6 >= co.m_ResumeAt;
                else if (co.m_Waiting is Coroutine other) ready = other.m_Done;
                else ready = co.m_Waiting == null;
                if (ready) Advance(co);
            }
        }

        // ---------------------------------------------------------------- instantiate

        /// <summary>Instantiate: a GameObject (or a component's object) is cloned with its children, components and their field values;
        /// references into the cloned hierarchy are remapped. Other objects are copied with their fields.</summary>
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.ResetIdentity();
                copy.name = original.name + "(Clone)";
                map[original] = copy;
                foreach (FieldInfo f in CopiedFields(original.GetType()))
                {
                    object v = CopyValue(f.GetValue(original), map, 0);
                    if (v != Skip) f.SetValue(copy, v);
                }
                if (copy is ScriptableObject)
                {
                    SendMessage(copy, "Awake");
                    SendMessage(copy, "OnEnable");
                }
                return copy;
            }

            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneObjects(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                foreach (FieldInfo f in CopiedFields(pair.Key.GetType()))
                {
                    object v = CopyValue(f.GetValue(pair.Key), map, 0);
                    if (v != Skip) f.SetValue(pair.Value, v);
                }
            }

            Transform rt = root.transform;
            if (position.HasValue)
            {
                rt.SetParentSilently(parent);
                rt.rotation = rotation ?? Quaternion.identity;
                rt.position = position.Value;
            }
            else if (parent != null && worldSpace)
            {
                Vector3 p = source.transform.position;
                Quaternion r = source.transform.rotation;
                rt.SetParentSilently(parent);
                rt.rotation = r;
                rt.position = p;
            }
            else
            {
                rt.SetParentSilently(parent);
            }
            RefreshActive(root);
            return (Object)map[original];
        }

        private static GameObject CloneObjects(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject clone = new GameObject(source.name, false);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = Construct(c.GetType(), clone);
                clone.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.m_Children)
            {
                if (child.gameObject.m_Destroyed) continue;
                GameObject childClone = CloneObjects(child.gameObject, map, pairs);
                childClone.transform.SetParentSilently(clone.transform);
            }
            return clone;
        }

        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, List<FieldInfo>> s_CopiedFields = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Fields Instantiate copies: the serialized ones of scripts (public or [SerializeField], not static, readonly or [NonSerialized]);
        /// all fields of the engine's own types (so Behaviour.enabled too).</summary>
        private static List<FieldInfo> CopiedFields(Type type)
        {
            if (s_CopiedFields.TryGetValue(type, out List<FieldInfo> list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                bool engine = t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsNotSerialized) continue;
                    if (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly)) list.Add(f);
                }
            }
            s_CopiedFields[type] = list;
            return list;
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null nested object stays null in the clone. Unity's serializer replaces a null
            // field of a [Serializable] class type with a new instance.
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out object mapped) ? mapped : uo;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || type.IsPointer) return value;
            if (value is Delegate) return Skip;
            if (map.TryGetValue(value, out object done)) return done;
            if (depth > 8) return value;
            if (type.IsValueType)
            {
                if (type.Namespace == "UnityEngine") return value;
                object boxed = value;
                foreach (FieldInfo f in AllFields(type))
                {
                    object v = CopyValue(f.GetValue(boxed), map, depth + 1);
                    if (v != Skip) f.SetValue(boxed, v);
                }
                return boxed;
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                map[value] = copy;
                // Arrays of rank above one still reach the clone, sharing their elements through
                // Array.Clone. Unity does not serialize them, so a Unity clone keeps the value its
                // constructor gives.
                if (array.Rank == 1)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        object v = CopyValue(array.GetValue(i), map, depth + 1);
                        copy.SetValue(v == Skip ? null : v, i);
                    }
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    object v = CopyValue(item, map, depth + 1);
                    copy.Add(v == Skip ? null : v);
                }
                return copy;
            }
            // Dictionary contents are copied into the clone. Unity's serializer does not store
            // dictionaries, so in Unity the clone's dictionary keeps its field initializer's
            // value.
            if (value is IDictionary dict && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry e in dict)
                {
                    object v = CopyValue(e.Value, map, depth + 1);
                    copy[e.Key] = v == Skip ? null : v;
                }
                return copy;
            }
            if (value is IEnumerable || type.Namespace != null && type.Namespace.StartsWith("System")) return Skip;
            object obj;
            try
            {
                // Any class reaching this point is copied, whether or not it is marked
                // [Serializable]. Unity's serializer copies only [Serializable] classes and leaves
                // fields of other class types at the clone's constructor values.
                obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : FormatterServices.GetUninitializedObject(type);
            }
            catch
            {
                return value;
            }
            map[value] = obj;
            foreach (FieldInfo f in AllFields(type))
            {
                object original = f.GetValue(value);
                // Private fields without [SerializeField] carry over the original's value, sharing
                // any reference. Unity does not serialize them, so in a Unity clone they hold what
                // the class's constructor sets.
                object v = f.IsPublic || f.IsDefined(typeof(SerializeField), true) ? CopyValue(original, map, depth + 1) : original;
                if (v != Skip) f.SetValue(obj, v);
            }
            return obj;
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral) yield return f;
                }
            }
        }

        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }

    public static partial class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => s_InFixed ? (float)StandIn.s_FixedTime : (float)StandIn.s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : StandIn.s_DeltaTime;
        public static float unscaledDeltaTime => StandIn.s_UnscaledDeltaTime;
        public static float unscaledTime => (float)StandIn.s_UnscaledTime;
        public static float fixedTime => (float)StandIn.s_FixedTime;
        public static float timeSinceLevelLoad => (float)StandIn.s_Time;
        public static float realtimeSinceStartup => (float)StandIn.s_UnscaledTime;
        public static int frameCount => StandIn.s_FrameCount;
        public static bool inFixedTimeStep => s_InFixed;
        private static bool s_InFixed => StandIn.s_InFixedUpdate;
    }

    public static partial class Input
    {
        private static readonly Dictionary<KeyCode, double> s_Held = new Dictionary<KeyCode, double>();
        private static readonly List<KeyValuePair<KeyCode, double>> s_Pending = new List<KeyValuePair<KeyCode, double>>();
        private static HashSet<KeyCode> s_Current = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private const double Forever = double.MaxValue;
        private const double OneFrame = -1;

        /// <summary>Host: presses the key from the next frame on, for one frame (seconds 0) or held that long.</summary>
        public static void Press(KeyCode key, float seconds = 0f) => s_Pending.Add(new KeyValuePair<KeyCode, double>(key, seconds > 0f ? seconds : OneFrame));

        /// <summary>Host: holds the key down from the next frame on until Hold(key, false).</summary>
        public static void Hold(KeyCode key, bool down) => s_Pending.Add(new KeyValuePair<KeyCode, double>(key, down ? Forever : double.NaN));

        internal static void BeginFrame()
        {
            foreach (KeyValuePair<KeyCode, double> p in s_Pending)
            {
                if (double.IsNaN(p.Value)) s_Held.Remove(p.Key);
                else s_Held[p.Key] = p.Value == OneFrame || p.Value == Forever ? p.Value : StandIn.s_Time + p.Value;
            }
            s_Pending.Clear();
            HashSet<KeyCode> now = new HashSet<KeyCode>(s_Held.Keys);
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode k in now) if (!s_Current.Contains(k)) s_Down.Add(k);
            foreach (KeyCode k in s_Current) if (!now.Contains(k)) s_Up.Add(k);
            s_Current = now;
        }

        internal static void EndFrame()
        {
            foreach (KeyCode k in new List<KeyCode>(s_Held.Keys))
            {
                double until = s_Held[k];
                if (until == OneFrame || (until != Forever && StandIn.s_Time + StandIn.s_DeltaTime + 1e-6 >= until)) s_Held.Remove(k);
            }
        }

        public static bool GetKey(KeyCode key) => s_Current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool anyKey => s_Current.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;
    }
}
