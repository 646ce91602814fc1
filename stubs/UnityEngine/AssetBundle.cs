// Stand-in for the Unity engine's asset bundles, in the stand-in bundle format (JSON):
// {"assets":[{"name":"a.json","text":"..."},{"name":"b.prefab","prefab":NODE}], "scenes":[{"name":"S","roots":[NODE]}],
//  "manifest":{"bundle":["dependency"]}}. A node is {"name","active","layer","tag","components":[{"type":..., member: value}],
// "children":[NODE]}; a value "@Root/Child" refers to an object of the same file, as the member's type needs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();
        readonly List<string> m_Scenes = new List<string>();

        /// <summary>
        /// Loading the same file twice gives a second bundle here. Unity instead refuses a bundle
        /// whose contents are already loaded, logs an error and returns null.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            JObject file;
            try { file = JObject.Parse(Encoding.UTF8.GetString(binary)); }
            catch (JsonException)
            {
                Debug.LogError("Failed to read data for the AssetBundle.");
                return null;
            }
            var bundle = new AssetBundle();
            foreach (JObject asset in (file["assets"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string assetName = (string)asset["name"];
                if (asset["prefab"] is JObject node) bundle.m_Assets[assetName] = BundleFormat.BuildPrefab(node);
                else bundle.m_Assets[assetName] = new TextAsset((string)asset["text"] ?? string.Empty) { name = assetName };
            }
            if (file["manifest"] is JObject manifest)
            {
                bundle.m_Assets["AssetBundleManifest"] = new AssetBundleManifest(manifest.Properties()
                    .ToDictionary(p => p.Name, p => p.Value.Values<string>().ToArray()));
            }
            foreach (JObject scene in (file["scenes"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string sceneName = (string)scene["name"];
                JArray roots = scene["roots"] as JArray ?? new JArray();
                bundle.m_Scenes.Add(sceneName);
                SceneManager.s_BundleScenes[sceneName] = () => BundleFormat.BuildScene(roots);
            }
            s_Loaded.Add(bundle);
            return bundle;
        }


        /// <summary>By the asset's name, its name without extension, ignoring case.</summary>
        public Object LoadAsset(string name, Type type)
        {
            foreach (var pair in m_Assets)
            {
                bool match = string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(System.IO.Path.GetFileNameWithoutExtension(pair.Key), name, StringComparison.OrdinalIgnoreCase);
                if (match && type.IsInstanceOfType(pair.Value)) return pair.Value;
            }
            return null;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            Object asset = LoadAsset(name, type);
            int frame = Time.frameCount;
            return new AssetBundleRequest(() => Time.frameCount > frame) { asset = asset };
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }

        /// <summary>Unloads the bundle; with unloadAllLoadedObjects its prefab templates are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (!s_Loaded.Remove(this)) return;
            foreach (string scene in m_Scenes) SceneManager.s_BundleScenes.Remove(scene);
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in m_Assets.Values) DestroyImmediate(asset);
            }
            m_Assets.Clear();
            m_Destroyed = true;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in s_Loaded.ToArray()) bundle.Unload(unloadAllObjects);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset;
        internal AssetBundleRequest(Func<bool> isDone) : base(isDone) { }
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> m_Dependencies;

        internal AssetBundleManifest(Dictionary<string, string[]> dependencies)
        {
            m_Dependencies = dependencies;
            name = "AssetBundleManifest";
        }


        public string[] GetDirectDependencies(string assetBundleName)
        {
            string[] deps;
            return m_Dependencies.TryGetValue(assetBundleName, out deps) ? deps.ToArray() : new string[0];
        }

        /// <summary>Dependencies of dependencies too, each once.</summary>
        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>();
            var stack = new Stack<string>(GetDirectDependencies(assetBundleName));
            while (stack.Count > 0)
            {
                string dep = stack.Pop();
                if (dep == assetBundleName || result.Contains(dep)) continue;
                result.Add(dep);
                foreach (string next in GetDirectDependencies(dep)) stack.Push(next);
            }
            return result.ToArray();
        }
    }

    /// <summary>Builds GameObjects from the nodes of a bundle file.</summary>
    static class BundleFormat
    {
        internal static GameObject BuildPrefab(JObject node)
        {
            GameObject root = null;
            Engine.BuildAsset(() => root = BuildRoots(new JArray(node))[0]);
            return root;
        }

        internal static void BuildScene(JArray roots) { BuildRoots(roots); }

        static List<GameObject> BuildRoots(JArray nodes)
        {
            var members = new List<KeyValuePair<Component, JObject>>();
            var roots = nodes.OfType<JObject>().Select(n => BuildNode(n, null, members)).ToList();
            foreach (var pair in members)
            {
                foreach (JProperty p in pair.Value.Properties())
                {
                    if (p.Name != "type") SetMember(pair.Key, p.Name, p.Value, roots);
                }
            }
            return roots;
        }

        static GameObject BuildNode(JObject node, Transform parent, List<KeyValuePair<Component, JObject>> members)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject");
            go.m_ActiveSelf = (bool?)node["active"] ?? true;
            go.layer = (int?)node["layer"] ?? 0;
            go.tag = string.IsNullOrEmpty((string)node["tag"]) ? "Untagged" : (string)node["tag"];
            foreach (JObject component in (node["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string typeName = (string)component["type"];
                Type type = FindType(typeName);
                if (type == null)
                {
                    Debug.LogError("The referenced script (" + typeName + ") on this Behaviour is missing!");
                    continue;
                }
                // A node that lists a component type the object already has sets members on that
                // same component rather than adding a second one. In Unity, one object can carry
                // two of most component types.
                Component c = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                members.Add(new KeyValuePair<Component, JObject>(c, component));
            }
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (JObject child in (node["children"] as JArray ?? new JArray()).OfType<JObject>()) BuildNode(child, go.transform, members);
            return go;
        }

        static Type FindType(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        static void SetMember(Component c, string name, JToken value, List<GameObject> roots)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo field = t.GetField(name, flags);
                if (field != null)
                {
                    field.SetValue(c, Convert(value, field.FieldType, roots));
                    return;
                }
                PropertyInfo property = t.GetProperty(name, flags);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(c, Convert(value, property.PropertyType, roots));
                    return;
                }
            }
            Debug.LogError("No member " + name + " on " + c.GetType().FullName);
        }

        static object Convert(JToken value, Type type, List<GameObject> roots)
        {
            if (value.Type == JTokenType.String && ((string)value).StartsWith("@")) return Reference(((string)value).Substring(1), type, roots);
            if (value is JArray array && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = array.Select(item => Convert(item, element, roots)).ToArray();
                var result = Array.CreateInstance(element, items.Length);
                Array.Copy(items, result, items.Length);
                return type.IsArray ? result : Activator.CreateInstance(type, result);
            }
            if (typeof(Object).IsAssignableFrom(type) && value.Type == JTokenType.String) return Placeholder((string)value, type);
            return value.ToObject(type, JsonSerializer.Create(JsonUtility.Settings));
        }

        /// <summary>Missing art: a shader, material, texture or sprite is a blank object of that name.</summary>
        static object Placeholder(string name, Type type)
        {
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            // No image data comes from the file. A texture named in it is a fresh 1 by 1 texture,
            // and a sprite is cut from such a texture, where a real bundle would give the stored
            // art.
            if (type == typeof(Texture2D)) return new Texture2D(1, 1) { name = name };
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            var obj = (Object)Activator.CreateInstance(type, true);
            obj.name = name;
            return obj;
        }

        static object Reference(string path, Type type, List<GameObject> roots)
        {
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            GameObject root = roots.FirstOrDefault(r => r.name == rootName);
            Transform target = root == null ? null : slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
            if (target == null)
            {
                Debug.LogError("Bundle reference not found: @" + path);
                return null;
            }
            if (type == typeof(GameObject)) return target.gameObject;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return target;
            return target.gameObject.GetComponent(type);
        }
    }
}
