// Stand-in for the Unity engine's UnityEngine API (objects, components, messages, frame loop, coroutines,
// cloning, math, PlayerPrefs, JsonUtility): plain, not the vendor's code. EngineHost is the host's control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Runs game code without the real engine. GameObjects form parent and child trees whose roots
    /// EngineHost keeps, and EngineHost.Sync brings each component's Awake, OnEnable and OnDisable
    /// in line with its object whenever activity, enabled state or parenting changes; inside Build
    /// or Instantiate this waits until the outermost call returns. A host drives frames with
    /// EngineHost.Step, which sends Start, FixedUpdate and Update, resumes coroutines, sends
    /// LateUpdate, runs end-of-frame coroutines, and only then carries out queued destroys and a
    /// pending scene load. Time advances only with Step, by a fixed 0.02 s. Instantiate copies a
    /// hierarchy by reflection and points references inside it at the copies, and JsonUtility and
    /// PlayerPrefs sit on Newtonsoft.Json.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !(o is null) && !o.destroyed;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            if (obj)
            {
                // Unity always delays destruction until after the current frame's updates. Here
                // that delay happens only during Step: a call made outside a frame destroys the
                // object at once, sending OnDisable and OnDestroy before it returns.
                EngineHost.Destroy(obj);
            }
        }

        // Marks the root of the object's hierarchy as kept across scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!(go is null))
            {
                // Unity accepts only a root object or a component on one, and warns otherwise;
                // here a child causes its whole tree to be kept through its root.
                go.transform.Root.go.kept = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return EngineHost.Clone(original, null, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return EngineHost.Clone(original, parent, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return EngineHost.Clone(original, parent, true, position, rotation);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, live, started, queued;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    EngineHost.Sync(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineHost.StartRoutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return EngineHost.StartRoutine(this, m.Invoke(this, null) as IEnumerator, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this))
            {
                EngineHost.EndRoutine(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.root == routine)
                {
                    EngineHost.EndRoutine(c);
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.method == methodName)
                {
                    EngineHost.EndRoutine(c);
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in routines.ToArray())
            {
                EngineHost.EndRoutine(c);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Only the constructor runs; Unity's CreateInstance also sends Awake and OnEnable to
            // the new instance.
            return Activator.CreateInstance<T>();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool activeFlag = true, kept, isPrefab;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        // A Transform type among the components (RectTransform) replaces the plain Transform.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform));
            EngineHost.roots.Add(this);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy { get { return activeFlag && (transform.parentT is null || transform.parentT.go.activeInHierarchy); } }
        internal bool InPrefab { get { return transform.Root.go.isPrefab; } }

        public void SetActive(bool value)
        {
            if (activeFlag != value)
            {
                activeFlag = value;
                EngineHost.SyncTree(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transform))
                {
                    return transform;
                }
                // Unity's AddComponent<RectTransform>() swaps the plain Transform for a
                // RectTransform; this stub refuses and returns null.
                Debug.LogError("A Transform can only be chosen when the GameObject is made: new GameObject(name, typeof(RectTransform)).");
                return null;
            }
            Component c = Attach(componentType);
            if (c is TextMesh && GetComponent<Renderer>() == null)
            {
                Attach(typeof(Renderer));
            }
            return c;
        }

        internal Component Attach(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            if (c is Transform tr)
            {
                transform = tr;
                components.Insert(0, tr);
                return c;
            }
            components.Add(c);
            EngineHost.Sync(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        // Depth-first, this object first; without includeInactive only active objects are visited.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(this, includeInactive, list);
            }
            return list.ToArray();
        }

        static void Collect<T>(GameObject g, bool all, List<T> list)
        {
            foreach (Component c in g.components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in g.transform.children)
            {
                if (all || child.go.activeFlag)
                {
                    Collect(child.go, all, list);
                }
            }
        }

        public static GameObject FindWithTag(string tag)
        {
            // Unity throws for a tag that is not defined in the project, both here and when
            // setting tag; this stub accepts any string, and an unknown tag simply finds nothing
            // and gives null.
            return EngineHost.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount { get { return children.Count; } }
        internal Transform Root { get { return parentT is null ? this : parentT.Root; } }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value, true); }
        }

        // Parent's position plus the local one (parent rotation and scale are not applied).
        public Vector3 position
        {
            get { return parentT is null ? localPosition : parentT.position + localPosition; }
            set { localPosition = parentT is null ? value : value - parentT.position; }
        }

        public Quaternion rotation
        {
            get { return parentT is null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT))
            {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            bool kept = Root.go.kept;
            if (parentT is null)
            {
                EngineHost.roots.Remove(go);
            }
            else
            {
                parentT.children.Remove(this);
            }
            parentT = p;
            if (p is null)
            {
                EngineHost.roots.Add(go);
                go.kept = kept;
            }
            else
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            EngineHost.SyncTree(go);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string method;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Coroutine waitFor;
        internal float resumeAt;
        internal bool endOfFrame, done;
        internal int lastFrame;

        internal Coroutine()
        {
        }
    }

    // Holds only its duration: the game shares instances between coroutines.
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public static class EngineHost
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static List<Component> deferred = new List<Component>();
        static HashSet<KeyCode> keysPending = new HashSet<KeyCode>();
        static string pendingScene, prefsPath;
        static int deferDepth;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        internal static bool inFrame;
        internal static int ticks;

        public static event Action FrameStarted;

        public static string CurrentScene { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static IEnumerable<GameObject> Roots { get { return roots.ToArray(); } }

        public static string PrefsPath
        {
            get { return prefsPath; }
            set
            {
                prefsPath = value;
                if (value != null)
                {
                    PlayerPrefs.Load(value);
                }
            }
        }

        public static void RegisterScene(string name, Action builder)
        {
            scenes[name] = builder;
        }

        public static void LoadScene(string name)
        {
            // During Step the load waits until the frame ends. Called outside a frame, it destroys
            // the unkept roots and builds the new scene before returning, whereas Unity always
            // finishes a LoadScene in a later frame.
            if (inFrame)
            {
                pendingScene = name;
            }
            else
            {
                DoLoad(name);
            }
        }

        static void DoLoad(string name)
        {
            Action builder;
            if (!scenes.TryGetValue(name, out builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject r in roots.ToArray())
            {
                if (!r.kept)
                {
                    DestroyNow(r);
                }
            }
            CurrentScene = name;
            Build(builder);
        }

        // Awake/OnEnable of everything made or switched on inside wait until the outermost build returns.
        public static void Build(Action build)
        {
            deferDepth++;
            try
            {
                build();
            }
            finally
            {
                deferDepth--;
            }
            // As a result, AddComponent, Instantiate or SetActive called inside a build return
            // before Awake and OnEnable have run; Unity sends those before such calls return.
            if (deferDepth == 0)
            {
                Flush();
            }
        }

        public static GameObject MakePrefab(GameObject root)
        {
            roots.Remove(root);
            root.isPrefab = true;
            SyncTree(root);
            return root;
        }

        public static void ReleaseKey(KeyCode key)
        {
            keysPending.Add(key);
        }

        public static void Step()
        {
            inFrame = true;
            FrameStarted?.Invoke();
            keysUp = keysPending;
            keysPending = new HashSet<KeyCode>();
            for (List<Component> todo; (todo = LiveComponents(false)).Count > 0;)
            {
                foreach (Component c in todo)
                {
                    if (c.live && !c.started)
                    {
                        c.started = true;
                        Send(c, "Start");
                    }
                }
            }
            List<Component> live = LiveComponents(true);
            // Each Step runs exactly one FixedUpdate pass; Unity runs FixedUpdate zero or more
            // times per frame, depending on the time that has passed.
            Each(live, "FixedUpdate");
            Each(live, "Update");
            RunRoutines(false);
            Each(live, "LateUpdate");
            RunRoutines(true);
            // Objects destroyed during a frame are still present, and compare unequal to null,
            // while end-of-frame coroutines run. Unity finishes destruction before rendering, so
            // they are already gone by WaitForEndOfFrame.
            while (toDestroy.Count > 0)
            {
                Object o = toDestroy[0];
                toDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            inFrame = false;
            keysUp.Clear();
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                DoLoad(s);
            }
            ticks++;
        }

        public static void Reset()
        {
            prefsPath = null;
            inFrame = false;
            deferDepth = 0;
            foreach (Component c in deferred)
            {
                c.queued = false;
            }
            deferred.Clear();
            foreach (GameObject r in roots.ToArray())
            {
                DestroyNow(r);
            }
            toDestroy.Clear();
            running.Clear();
            pendingScene = null;
            keysPending.Clear();
            keysUp.Clear();
            ticks = 0;
            QuitRequested = false;
            CurrentScene = null;
            PlayerPrefs.Clear();
        }

        static List<Component> LiveComponents(bool started)
        {
            List<Component> list = new List<Component>();
            foreach (GameObject r in roots.ToArray())
            {
                if (r.activeFlag)
                {
                    AddLive(r, started, list);
                }
            }
            return list;
        }

        static void AddLive(GameObject g, bool started, List<Component> list)
        {
            foreach (Component c in g.components)
            {
                if (c.live && c.started == started)
                {
                    list.Add(c);
                }
            }
            foreach (Transform t in g.transform.children)
            {
                if (t.go.activeFlag)
                {
                    AddLive(t.go, started, list);
                }
            }
        }

        static void Each(List<Component> list, string message)
        {
            foreach (Component c in list)
            {
                if (c.live)
                {
                    Send(c, message);
                }
            }
        }

        static void AddTree(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform t in g.transform.children)
            {
                AddTree(t.go, list);
            }
        }

        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject r in roots)
            {
                AddTree(r, list);
            }
            return list;
        }

        // A parameterless instance method of that name at any access level, on the type or a base type.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo found;
            if (!methods.TryGetValue((type, name), out found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = found;
            }
            return found;
        }

        // As Unity does, an exception in a message is logged and the frame goes on.
        static void Send(Component c, string message)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(c, null);
                if (result is IEnumerator e && c is MonoBehaviour mb)
                {
                    mb.StartCoroutine(e);
                }
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(ex.InnerException);
            }
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's state.
        internal static void Sync(Component c)
        {
            bool active = !c.destroyed && c.go.activeInHierarchy && !c.go.InPrefab;
            if (!active && c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
            if (deferDepth > 0)
            {
                if (!c.queued)
                {
                    c.queued = true;
                    deferred.Add(c);
                }
                return;
            }
            if (active && !c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                active = !c.destroyed && c.go.activeInHierarchy && !c.go.InPrefab;
            }
            bool want = active && (!(c is Behaviour b) || b.isEnabled);
            if (want && !c.live)
            {
                c.live = true;
                Send(c, "OnEnable");
            }
            else if (!want && c.live)
            {
                c.live = false;
                Send(c, "OnDisable");
            }
        }

        internal static void SyncTree(GameObject g)
        {
            List<GameObject> list = new List<GameObject>();
            AddTree(g, list);
            foreach (GameObject x in list)
            {
                foreach (Component c in x.components.ToArray())
                {
                    Sync(c);
                }
            }
        }

        static void Flush()
        {
            while (deferred.Count > 0)
            {
                List<Component> list = deferred;
                deferred = new List<Component>();
                foreach (Component c in list)
                {
                    c.queued = false;
                    Sync(c);
                }
            }
        }

        internal static void Destroy(Object o)
        {
            if (!inFrame)
            {
                DestroyNow(o);
            }
            else if (!toDestroy.Contains(o))
            {
                toDestroy.Add(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            if (o is GameObject g)
            {
                List<GameObject> all = new List<GameObject>();
                AddTree(g, all);
                foreach (Component c in all.SelectMany(x => x.components).ToArray())
                {
                    if (c.live)
                    {
                        c.live = false;
                        Send(c, "OnDisable");
                    }
                }
                foreach (GameObject x in all)
                {
                    foreach (Component c in x.components.ToArray())
                    {
                        Kill(c);
                    }
                    x.destroyed = true;
                }
                Transform p = g.transform.parentT;
                if (p is null)
                {
                    roots.Remove(g);
                }
                else
                {
                    p.children.Remove(g.transform);
                }
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
            }
            else if (o is Component c)
            {
                if (c.live)
                {
                    c.live = false;
                    Send(c, "OnDisable");
                }
                Kill(c);
                c.go.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void Kill(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
            if (c.awoken && !c.destroyed)
            {
                Send(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner || !owner.go.activeInHierarchy || owner.go.InPrefab)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.go.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, method = method };
            c.stack.Push(routine);
            owner.routines.Add(c);
            running.Add(c);
            Resume(c);
            return c;
        }

        internal static void EndRoutine(Coroutine c)
        {
            c.done = true;
            c.owner.routines.Remove(c);
        }

        // Runs the coroutine to its next yield: a yielded IEnumerator runs nested in place.
        static void Resume(Coroutine c)
        {
            c.waitFor = null;
            c.resumeAt = 0f;
            c.endOfFrame = false;
            c.lastFrame = inFrame ? ticks : -1;
            while (true)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    EndRoutine(c);
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        EndRoutine(c);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other)
                {
                    c.waitFor = other;
                }
                else if (y is WaitForSeconds w)
                {
                    c.resumeAt = Time.time + w.seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    c.endOfFrame = true;
                }
                return;
            }
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                if (endOfFrame)
                {
                    if (!c.endOfFrame)
                    {
                        continue;
                    }
                }
                else if (c.endOfFrame || c.lastFrame == ticks || (c.waitFor != null && !c.waitFor.done) || c.resumeAt > Time.time + 0.0001f)
                {
                    continue;
                }
                Resume(c);
            }
            running.RemoveAll(c => c.done);
        }

        // Clones the hierarchy: new components, then serialized fields copied with references into the
        // original hierarchy pointed at the clones. Awake/OnEnable follow once the clone is complete.
        internal static T Clone<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject src = original as GameObject ?? ((Component)(Object)original).go;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            deferDepth++;
            try
            {
                GameObject root = CloneTree(src, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component)
                    {
                        CopyFields(pair.Key, pair.Value, map);
                    }
                }
                root.name = src.name + "(Clone)";
                root.transform.SetParent(parent, false);
                if (place)
                {
                    root.transform.position = position;
                    root.transform.rotation = rotation;
                }
                else if (parent is null)
                {
                    root.transform.localPosition = src.transform.position;
                    root.transform.localRotation = src.transform.rotation;
                }
            }
            finally
            {
                deferDepth--;
            }
            if (deferDepth == 0)
            {
                Flush();
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(s.name, s.transform.GetType());
            g.tag = s.tag;
            g.activeFlag = s.activeFlag;
            g.transform.localPosition = s.transform.localPosition;
            g.transform.localRotation = s.transform.localRotation;
            g.transform.localScale = s.transform.localScale;
            map[s] = g;
            map[s.transform] = g.transform;
            foreach (Component c in s.components)
            {
                if (!(c is Transform))
                {
                    Component n = g.Attach(c.GetType());
                    if (c is Behaviour b)
                    {
                        ((Behaviour)n).isEnabled = b.isEnabled;
                    }
                    map[c] = n;
                }
            }
            foreach (Transform child in s.transform.children)
            {
                GameObject k = CloneTree(child.go, map);
                roots.Remove(k);
                k.transform.parentT = g.transform;
                g.transform.children.Add(k.transform);
            }
            return g;
        }

        // Public and [SerializeField] fields; for the stand-ins' own types every field (their state is
        // what Unity would serialize), but never the engine's bookkeeping in the base classes.
        static void CopyFields(object s, object d, Dictionary<Object, Object> map)
        {
            for (Type t = s.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform))
                {
                    continue;
                }
                bool ours = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v;
                    if ((ours || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && CopyValue(f.GetValue(s), map, out v))
                    {
                        f.SetValue(d, v);
                    }
                }
            }
        }

        // False when the value is not serializable: the clone keeps its own.
        static bool CopyValue(object v, Dictionary<Object, Object> map, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
            {
                return true;
            }
            Type t = v.GetType();
            if (v is Object o)
            {
                Object n;
                if (map.TryGetValue(o, out n))
                {
                    result = n;
                }
                return true;
            }
            // Listeners added with AddListener are copied and rebound here too; in Unity only
            // persistent listeners set in the Inspector survive Instantiate, and runtime ones are
            // not copied.
            if (v is UnityEventBase e)
            {
                UnityEventBase n = (UnityEventBase)Activator.CreateInstance(t, true);
                n.calls = e.calls.Select(call => Rebind(call, map)).ToList();
                result = n;
                return true;
            }
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object x;
                    if (CopyValue(a.GetValue(i), map, out x))
                    {
                        n.SetValue(x, i);
                    }
                }
                result = n;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    object x;
                    n.Add(CopyValue(item, map, out x) ? x : null);
                }
                result = n;
                return true;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                bool plain = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                object n = plain ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map);
                result = n;
                return true;
            }
            // Any other struct is copied whole as it stands, even one without [Serializable],
            // which Unity's serializer would leave at its default in the clone.
            return t.IsValueType;
        }

        static Delegate Rebind(Delegate call, Dictionary<Object, Object> map)
        {
            Delegate[] parts = call.GetInvocationList();
            for (int i = 0; i < parts.Length; i++)
            {
                Object n;
                if (parts[i].Target is Object o && map.TryGetValue(o, out n))
                {
                    parts[i] = Delegate.CreateDelegate(parts[i].GetType(), n, parts[i].Method);
                }
            }
            return Delegate.Combine(parts);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        // Approximate, as Unity's: within 1e-5.
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return d.x * d.x + d.y * d.y + d.z * d.z < 9.99999944E-11f;
        }

        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object other) { return other is Vector3 v && this == v; }
        public override int GetHashCode() { return (x, y, z).GetHashCode(); }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        // Degrees; applied about z, then x, then y, as Unity does.
        public static Quaternion Euler(float x, float y, float z)
        {
            return Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public static Color32 LerpUnclamped(Color32 a, Color32 b, float t)
        {
            return new Color32((byte)(a.r + (b.r - a.r) * t), (byte)(a.g + (b.g - a.g) * t), (byte)(a.b + (b.b - a.b) * t), (byte)(a.a + (b.a - a.a) * t));
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    [Serializable]
    public class Gradient
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class Font : Object
    {
        public Material material { get; set; } = new Material();
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>
        /// No pixels are read or stored, here or in Apply; Unity copies them from the active render
        /// target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        public void Apply()
        {
        }
    }

    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture()
        {
            // Gives a blank texture sized from the fixed Screen values; Unity's holds the rendered
            // frame.
            return new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient { get; set; }
    }

    public enum TextAnchor
    {
        MiddleCenter = 4
    }

    // Adding one also adds a Renderer, as Unity's mesh text does.
    public class TextMesh : Component
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (GameObject g in EngineHost.SceneObjects())
                {
                    Camera c = g.activeInHierarchy && g.tag == "MainCamera" ? g.GetComponent<Camera>() : null;
                    if (c != null && c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }
    }

    // Keeps the values set on it; the modules write through to the system.
    public class ParticleSystem : Component
    {
        float mainDuration = 5f;
        MinMaxGradient mainStartColor = Color.white;
        MinMaxGradient lifetimeColor = Color.white;

        public bool isPlaying { get; private set; }
        public MainModule main { get { return new MainModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }

        public void Play()
        {
            // Nothing is emitted or simulated, and isPlaying changes only through Play and Stop;
            // in Unity a system that does not loop stops by itself once its duration is over.
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration { get { return system.mainDuration; } set { system.mainDuration = value; } }
            public MinMaxGradient startColor { get { return system.mainStartColor; } set { system.mainStartColor = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient color { get { return system.lifetimeColor; } set { system.lifetimeColor = value; } }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed 0.02 s per Step, whatever time really passed; Unity measures each frame.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        /// <summary>
        /// Counts Steps only. After 3 Steps Time.time is 0.06 however long they took, so a
        /// WaitForSeconds(0.05) started before the first Step is skipped at 0, 0.02 and 0.04 and
        /// resumes in the fourth Step, at ticks 3.
        /// </summary>
        public static float time { get { return (float)(EngineHost.ticks * 0.02); } }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        // The top is excluded.
        public static int Range(int min, int max)
        {
            return max > min ? rng.Next(min, max) : min;
        }

        public static float Range(float min, float max)
        {
            // NextDouble never reaches 1, so max itself is never returned; Unity's float Range can
            // return max.
            return min + (float)rng.NextDouble() * (max - min);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 portrait, whereas Unity reports the real window or display size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            // Only logs the URL; nothing is opened.
            Console.Error.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            Console.Error.WriteLine("Application.Quit");
            // Only sets the flag and the process keeps running; Unity ends the player.
            EngineHost.QuitRequested = true;
        }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class Input
    {
        public static bool GetKeyUp(KeyCode key)
        {
            // True only for keys passed to EngineHost.ReleaseKey, and only during the next Step;
            // no real input is read.
            return EngineHost.keysUp.Contains(key);
        }
    }

    public class WWW
    {
        // Form encoding: spaces become '+'.
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }

    // In memory; with EngineHost.PrefsPath set, every Set writes the file.
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints = new Dictionary<string, int>();
        static Dictionary<string, string> strings = new Dictionary<string, string>();

        class Store
        {
            public Dictionary<string, int> ints;
            public Dictionary<string, string> strings;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            strings[key] = value;
            Save();
        }

        static void Save()
        {
            if (EngineHost.PrefsPath != null)
            {
                // Unity writes preferences to disk only on PlayerPrefs.Save or when the
                // application quits, not on every Set.
                File.WriteAllText(EngineHost.PrefsPath, JsonConvert.SerializeObject(new Store { ints = ints, strings = strings }, Formatting.Indented));
            }
        }

        internal static void Load(string path)
        {
            if (File.Exists(path))
            {
                Store s = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
                ints = s?.ints ?? new Dictionary<string, int>();
                strings = s?.strings ?? new Dictionary<string, string>();
            }
        }

        internal static void Clear()
        {
            ints.Clear();
            strings.Clear();
        }
    }

    // Newtonsoft.Json over public and [SerializeField] fields; references to engine objects are left out.
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        public static T FromJson<T>(string json)
        {
            // Unity's JsonUtility accepts only a class or struct at the top and skips
            // dictionaries; through Newtonsoft.Json, a bare array, a primitive or a dictionary is
            // read and written here as well.
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> list = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !IsEngineObject(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                return list;
            }

            // Like Unity, a class without a parameterless constructor is made without running one.
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                }
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            static bool IsEngineObject(Type t)
            {
                if (t.IsArray)
                {
                    t = t.GetElementType();
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    t = t.GetGenericArguments()[0];
                }
                return typeof(Object).IsAssignableFrom(t);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners are kept as delegates, so Instantiate can point those on cloned components at the clones.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            calls.Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in calls.ToArray())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            calls.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in calls.ToArray())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
