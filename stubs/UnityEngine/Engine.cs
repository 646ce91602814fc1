// Stand-in for the Unity engine's player loop. Not a Unity API: the Player (stubs/Player) and the tests
// drive the engine through this class. One Frame() call runs one frame: Start for new behaviours, Update,
// coroutines, LateUpdate, scene loading, then the destroys that fall due at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();
        static readonly List<GameObject> s_Held = new List<GameObject>();
        static int s_HoldDepth;

        /// <summary>Seconds each frame lasts (Time.deltaTime).</summary>
        public static float FrameTime = 1f / 60f;

        static int s_AssetDepth;

        internal static bool IsHolding { get { return s_HoldDepth > 0; } }
        internal static bool IsBuildingAsset { get { return s_AssetDepth > 0; } }

        /// <summary>Registers what a scene of that name holds: the objects build creates when it loads.</summary>
        public static void RegisterScene(string name, Action build) { SceneManager.Register(name, build); }

        /// <summary>Objects created by build are prefab templates: never active, only instantiated.</summary>
        internal static void BuildAsset(Action build)
        {
            s_AssetDepth++;
            try { build(); }
            finally { s_AssetDepth--; }
        }

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
            if (go.m_Held) s_Held.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            return s_GameObjects.Where(g => !g.m_Destroyed && !g.m_IsAsset).ToArray();
        }

        /// <summary>
        /// Runs build, then wakes what it created: every field it set is in place before Awake and OnEnable,
        /// as when Unity loads a scene.
        /// </summary>
        public static void Build(Action build)
        {
            s_HoldDepth++;
            try { build(); }
            finally
            {
                if (--s_HoldDepth == 0) Release();
            }
        }

        static void Release()
        {
            GameObject[] held = s_Held.ToArray();
            s_Held.Clear();
            foreach (GameObject go in held) go.m_Held = false;
            foreach (GameObject go in held) if (!go.m_Destroyed && go.activeInHierarchy) ActivateOwnComponents(go);
        }

        #region Frame loop
        public static void Frame()
        {
            Time.s_FrameCount++;
            Time.s_Time += FrameTime;
            // Unity measures each frame's deltaTime from the real clock. Here every frame lasts
            // exactly FrameTime, so Time.time counts frames and not real seconds.
            Time.s_DeltaTime = FrameTime;
            Input.NextFrame();

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                object result = CallMessage(mb, "Start");
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            // No FixedUpdate or OnGUI is ever sent here, unlike Unity. Scripts get only Start,
            // Update and LateUpdate from the frame loop.
            foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && mb.isActiveAndEnabled) CallMessage(mb, "Update");
            StepCoroutines();
            foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate");
            SceneManager.Progress();
            EndOfFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds or the real time runs out; network replies arrive meanwhile.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 10f)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Destroys every object, scene and coroutine and forgets the prefs: a fresh player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray()) if (go.m_Transform != null && go.m_Transform.m_Parent == null) DestroyGameObject(go);
            s_GameObjects.Clear();
            s_Coroutines.Clear();
            s_PendingDestroys.Clear();
            s_Held.Clear();
            s_HoldDepth = 0;
            AssetBundle.UnloadAllAssetBundles(true);
            SceneManager.ResetScenes();
            PlayerPrefs.DeleteAll();
            Time.s_FrameCount = 0;
            Time.s_Time = 0;
            Screen.SetResolution(1920, 1080, false);
            Input.Clear();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        static MonoBehaviour[] Behaviours()
        {
            return LiveGameObjects().SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToArray();
        }
        #endregion

        #region Messages
        static MethodInfo FindMessage(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo found;
            if (s_Messages.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
            }
            s_Messages[key] = found;
            return found;
        }

        static object CallMessage(Behaviour b, string name)
        {
            MethodInfo m = FindMessage(b.GetType(), name);
            return m == null ? null : Call(b, m, new object[0]);
        }

        /// <summary>Calls a script method; an exception is logged and the player goes on, as in Unity.</summary>
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static object ConvertMessageValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static void ActivateComponent(Component c)
        {
            if (!(c is Behaviour b)) return;
            bool active = b.m_GameObject.activeInHierarchy && !b.m_Destroyed;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                CallMessage(b, "Awake");
            }
            bool shouldBeEnabled = active && b.enabled && b.m_Awoken;
            if (shouldBeEnabled && !b.m_EnableCalled)
            {
                b.m_EnableCalled = true;
                CallMessage(b, "OnEnable");
            }
            else if (!shouldBeEnabled && b.m_EnableCalled)
            {
                b.m_EnableCalled = false;
                CallMessage(b, "OnDisable");
            }
        }

        static void ActivateOwnComponents(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) ActivateComponent(c);
            if (!go.activeInHierarchy) StopCoroutines(go);
        }

        /// <summary>Sends Awake/OnEnable or OnDisable through a hierarchy whose active state may have changed.</summary>
        internal static void RefreshActivation(GameObject go)
        {
            if (go.m_Destroyed || go.m_Held || go.m_IsAsset) return;
            ActivateOwnComponents(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) RefreshActivation(child.m_GameObject);
        }
        #endregion

        #region Destroy
        internal static void QueueDestroy(Object obj, float delay)
        {
            s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.s_Time + delay));
        }

        static void EndOfFrame()
        {
            var due = s_PendingDestroys.Where(p => p.Value <= Time.s_Time + 1e-4f).ToArray();
            foreach (var p in due)
            {
                s_PendingDestroys.Remove(p);
                Object.DestroyImmediate(p.Key);
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = new List<GameObject>();
            CollectHierarchy(go, all);
            foreach (GameObject g in all)
            {
                foreach (Behaviour b in g.m_Components.OfType<Behaviour>().ToArray())
                {
                    if (!b.m_EnableCalled) continue;
                    b.m_EnableCalled = false;
                    CallMessage(b, "OnDisable");
                }
            }
            foreach (GameObject g in all)
            {
                StopCoroutines(g);
                foreach (Behaviour b in g.m_Components.OfType<Behaviour>().ToArray()) if (b.m_Awoken) CallMessage(b, "OnDestroy");
            }
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.m_Transform);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components) c.m_Destroyed = true;
                g.m_Destroyed = true;
                s_GameObjects.Remove(g);
            }
        }

        static void CollectHierarchy(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) CollectHierarchy(child.m_GameObject, list);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (c is Behaviour b)
            {
                if (b.m_EnableCalled)
                {
                    b.m_EnableCalled = false;
                    CallMessage(b, "OnDisable");
                }
                if (b is MonoBehaviour mb) StopCoroutines(mb, null);
                if (b.m_Awoken) CallMessage(b, "OnDestroy");
            }
            c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Owner != owner) continue;
                if (which == null || which == c || which == c.m_Root) Finish(c);
            }
        }

        static void StopCoroutines(GameObject go)
        {
            foreach (Coroutine c in s_Coroutines.ToArray()) if (c.m_Owner.m_GameObject == go) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
        }

        /// <summary>Runs the coroutine until it waits; a yielded IEnumerator runs nested until it ends.</summary>
        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!moved)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Wait = yielded;
                c.m_WaitFrame = Time.s_FrameCount;
                c.m_WaitStart = Time.s_Time;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            object wait = c.m_Wait;
            if (c.m_WaitFrame >= Time.s_FrameCount) return false;
            if (wait is WaitForSeconds w) return Time.s_Time - c.m_WaitStart >= w.m_Seconds - 1e-4f;
            if (wait is Coroutine other) return other.m_Done;
            if (wait is AsyncOperation op) return op.isDone;
            // Any other yielded value, null included, resumes after the next frame's Update. A
            // wait whose Unity timing differs, such as one for the end of the frame, gets this
            // same one-frame wait instead.
            return true;
        }

        static void StepCoroutines()
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if (Ready(c)) Step(c);
            }
        }
        #endregion

        #region Instantiate
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            s_HoldDepth++;
            GameObject clone;
            try
            {
                clone = CloneHierarchy(source, map);
                foreach (var pair in map.ToArray()) if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.m_Transform.SetParent(parent, false);
                if (parent == null || worldPositionStays)
                {
                    clone.m_Transform.position = position ?? source.m_Transform.position;
                    clone.m_Transform.rotation = rotation ?? source.m_Transform.rotation;
                }
            }
            finally
            {
                if (--s_HoldDepth == 0) Release();
            }
            return map[original];
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            if (source.m_Transform is RectTransform srcRect)
            {
                var rect = (RectTransform)clone.AddComponent(typeof(RectTransform));
                rect.anchorMin = srcRect.anchorMin;
                rect.anchorMax = srcRect.anchorMax;
                rect.sizeDelta = srcRect.sizeDelta;
                rect.pivot = srcRect.pivot;
            }
            Transform t = clone.m_Transform;
            t.localPosition = source.m_Transform.localPosition;
            t.localRotation = source.m_Transform.localRotation;
            t.localScale = source.m_Transform.localScale;
            map[source] = clone;
            map[source.m_Transform] = t;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                GameObject childClone = CloneHierarchy(child.m_GameObject, map);
                childClone.m_Transform.m_Parent = t;
                t.m_Children.Add(childClone.m_Transform);
            }
            return clone;
        }

        /// <summary>
        /// Copies what Unity serializes: public and [SerializeField] fields (every field of the engine's own
        /// components), references into the copied hierarchy pointed at the copies. Events, delegates and
        /// collections Unity does not serialize keep the copy's own values.
        /// </summary>
        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            bool engineType = false;
            for (Type t = src.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    Type ft = f.FieldType;
                    // Unity serializes a UnityEvent and so carries its persistent listeners onto
                    // the copy. Here a UnityEvent field keeps whatever the copy's own constructor
                    // gave it, so those listeners are lost.
                    if (typeof(Delegate).IsAssignableFrom(ft) || typeof(Events.UnityEventBase).IsAssignableFrom(ft)) continue;
                    if (ft.IsGenericType && ft.GetGenericTypeDefinition() != typeof(List<>)) continue;
                    f.SetValue(dst, MapValue(f.GetValue(src), map));
                }
            }
        }

        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (value is Object o) return map.TryGetValue(o, out mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(MapValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(MapValue(item, map));
                return copy;
            }
            return value;
        }
        #endregion
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitStart;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>A yield instruction that waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>An operation that coroutines can wait for; done when its condition holds.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> m_IsDone;
        internal float m_Progress;
        public bool allowSceneActivation = true;

        internal AsyncOperation(Func<bool> isDone) { m_IsDone = isDone; }

        /// <summary>An operation done from the next frame on.</summary>
        internal static AsyncOperation NextFrame()
        {
            int frame = Time.frameCount;
            return new AsyncOperation(() => Time.frameCount > frame);
        }

        public bool isDone { get { return m_IsDone(); } }
        public float progress { get { return isDone ? 1f : m_Progress; } }
    }
}
