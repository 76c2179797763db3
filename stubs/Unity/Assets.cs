// Stand-in for the Unity engine's asset bundles (UnityEngine.AssetBundle): reads the placeholder text bundle, one line per asset
// that needs structure: "<asset path> [RootComp1,RootComp2]: child[CompA,CompB], child/grandchild[CompC], other".
// Any asset asked for is a blank one of the asked type named after the file name without extension; GameObjects are prefabs
// (under the hidden container) with the listed components and children.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private readonly Dictionary<string, string> m_Lines = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private bool m_Unloaded;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                return Parse(reader.ReadToEnd());
            }
        }

        public static AssetBundle LoadFromMemory(byte[] binary) => Parse(Encoding.UTF8.GetString(binary));

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? Parse(File.ReadAllText(path)) : null;

        private static AssetBundle Parse(string text)
        {
            AssetBundle bundle = new AssetBundle { name = "placeholder" };
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string path = AssetPath(line);
                bundle.m_Lines[path] = line;
            }
            return bundle;
        }

        private static string AssetPath(string line)
        {
            int end = line.IndexOfAny(new[] { '[', ':' });
            return (end < 0 ? line : line.Substring(0, end)).Trim();
        }

        public string[] GetAllAssetNames() => new List<string>(m_Lines.Keys).ToArray();

        public bool Contains(string name) => FindLine(name) != null;

        private string FindLine(string name)
        {
            if (m_Lines.TryGetValue(name, out string line)) return line;
            foreach (KeyValuePair<string, string> pair in m_Lines)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(pair.Key), Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase)
                    && (Path.GetExtension(name) == "" || string.Equals(Path.GetFileName(pair.Key), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase)))
                {
                    return pair.Value;
                }
            }
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>
        /// This stub always loads a prefab GameObject, whereas Unity's one-argument LoadAsset
        /// searches as type Object and returns the asset with whatever type it was stored as.
        /// </summary>
        public Object LoadAsset(string name) => LoadAsset(name, typeof(GameObject));

        /// <summary>The asset (the same object on each load): listed structure for GameObjects, else blank.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (m_Unloaded) throw new InvalidOperationException("The AssetBundle has been unloaded.");
            string key = type.FullName + "|" + name;
            if (m_Loaded.TryGetValue(key, out Object known) && known) return known;
            string assetName = Path.GetFileNameWithoutExtension(name);
            Object asset;
            // A name that matches no line still gives a bare prefab here, and other types always
            // get a fresh blank; Unity's LoadAsset returns null for a name that is not in the
            // bundle.
            if (type == typeof(GameObject) || type == typeof(Object)) asset = BuildPrefab(assetName, FindLine(name));
            else asset = Blank(type, assetName);
            m_Loaded[key] = asset;
            return asset;
        }

        /// <summary>A blank asset of the type, named.</summary>
        public static Object Blank(Type type, string assetName)
        {
            Object asset;
            if (type == typeof(Texture2D) || type == typeof(Texture)) asset = new Texture2D(64, 64);
            else if (type == typeof(Sprite)) asset = Sprite.Create(new Texture2D(64, 64) { name = assetName }, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Material)) asset = new Material(Shader.Find("Standard"));
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) asset = ScriptableObject.CreateInstance(type);
            else if (typeof(Component).IsAssignableFrom(type)) asset = StandIn.NewPrefab(assetName).AddComponent(type);
            else asset = (Object)Activator.CreateInstance(type, true);
            asset.name = assetName;
            return asset;
        }

        private static GameObject BuildPrefab(string assetName, string line)
        {
            GameObject prefab = StandIn.NewPrefab(assetName);
            if (line == null) return prefab;
            int colon = line.IndexOf(':');
            string head = colon < 0 ? line : line.Substring(0, colon);
            int open = head.IndexOf('[');
            if (open >= 0) AddComponents(prefab, head.Substring(open + 1).TrimEnd().TrimEnd(']'));
            if (colon < 0) return prefab;
            foreach (string entry in SplitTopLevel(line.Substring(colon + 1)))
            {
                string e = entry.Trim();
                if (e.Length == 0) continue;
                int bracket = e.IndexOf('[');
                string childPath = (bracket < 0 ? e : e.Substring(0, bracket)).Trim();
                Transform parent = prefab.transform;
                foreach (string part in childPath.Split('/'))
                {
                    if (part.Length == 0) continue;
                    Transform existing = parent.Find(part);
                    if (existing == null)
                    {
                        GameObject child = new GameObject(part, false);
                        child.transform.SetParentSilently(parent);
                        existing = child.transform;
                    }
                    parent = existing;
                }
                if (bracket >= 0) AddComponents(parent.gameObject, e.Substring(bracket + 1).TrimEnd().TrimEnd(']'));
            }
            return prefab;
        }

        private static IEnumerable<string> SplitTopLevel(string s)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '[') depth++;
                else if (s[i] == ']') depth--;
                else if (s[i] == ',' && depth == 0)
                {
                    yield return s.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return s.Substring(start);
        }

        private static void AddComponents(GameObject go, string list)
        {
            foreach (string raw in list.Split(','))
            {
                string typeName = raw.Trim();
                if (typeName.Length == 0) continue;
                Type type = FindComponentType(typeName);
                if (type == null)
                {
                    Debug.LogWarning("Placeholder asset bundle: no component type " + typeName);
                    continue;
                }
                if (type == typeof(Transform)) continue;
                go.AddComponent(type);
            }
        }

        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        /// <summary>A component type by name: UnityEngine, UnityEngine.UI, then any loaded assembly (game and plug-in types).</summary>
        internal static Type FindComponentType(string typeName)
        {
            if (s_Types.TryGetValue(typeName, out Type found)) return found;
            Assembly own = typeof(Object).Assembly;
            found = own.GetType("UnityEngine." + typeName) ?? own.GetType("UnityEngine.UI." + typeName) ?? own.GetType(typeName);
            if (found == null || !typeof(Component).IsAssignableFrom(found))
            {
                found = null;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (Type t in types)
                    {
                        if (t != null && (t.Name == typeName || t.FullName == typeName) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                        {
                            found = t;
                            break;
                        }
                    }
                    if (found != null) break;
                }
            }
            s_Types[typeName] = found;
            return found;
        }

        /// <summary>Unloads the bundle; with unloadAllLoadedObjects its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            // This stub only sets a flag, so later loads throw and the AssetBundle object itself
            // stays alive; Unity's Unload also destroys the AssetBundle object.
            m_Unloaded = true;
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_Loaded.Values) DestroyImmediate(asset);
            }
            m_Loaded.Clear();
        }
    }
}
