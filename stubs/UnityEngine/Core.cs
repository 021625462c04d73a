/*
 * Stand-in for Unity's runtime (not Unity): objects, the hierarchy, components, the
 * MonoBehaviour messages, coroutines and the frame loop, with Unity's meaning for the members the
 * game's scripts call. Engine is the host's side: it steps frames and feeds input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;
        internal bool isAsset;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original, null, false);
            // The rotation argument is ignored, and the clone is only moved to position; Unity
            // also applies the rotation.
            GameObjectOf(clone).transform.position = position;
            return clone;
        }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = GameObjectOf(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Cloner.CloneHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParentInternal(parent, worldPositionStays);
            else Engine.AddRoot(copy);
            Engine.AwakeTree(copy);
            return (T)map[original];
        }

        static GameObject GameObjectOf(Object o) => o is GameObject g ? g : ((Component)o).gameObject;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = GameObjectOf(target);
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            // On a child object this marks its root instead; Unity acts only on root objects and
            // warns for others.
            go.keepOnLoad = true;
        }
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool keepOnLoad;
        readonly Transform ownTransform;

        public GameObject(string name) : this(name, false) { Engine.AddRoot(this); }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            ownTransform = rect ? new RectTransform() : new Transform();
            ownTransform.gameObject = this;
            components.Add(ownTransform);
        }

        public Transform transform => ownTransform;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var component = (Component)Layout.NewSerialized(type);
            component.gameObject = this;
            components.Add(component);
            if (!isAsset && Engine.IsInScene(this) && activeInHierarchy) Engine.AwakeTree(this);
            return component;
        }

        public void SetActive(bool value)
        {
            active = value;
            if (value && !isAsset && Engine.IsInScene(this)) Engine.AwakeTree(this);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject root in Engine.Roots())
            {
                GameObject found = FindActive(root, path);
                if (found != null) return found;
            }
            return null;
        }

        static GameObject FindActive(GameObject go, string[] path)
        {
            if (!go.active) return null;
            if (go.name == path[0])
            {
                GameObject at = go;
                for (int i = 1; i < path.Length && at != null; i++)
                    at = at.transform.children.Select(c => c.gameObject).FirstOrDefault(c => c.active && c.name == path[i]);
                if (at != null) return at;
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                GameObject found = FindActive(child.gameObject, path);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    /// <summary>
    /// Behaviour has no enabled flag here, so every behaviour of an active object gets Update;
    /// Unity sends none to a disabled one.
    /// </summary>
    public class Behaviour : Component { }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Vector3 position
        {
            // World position is the sum of local positions up the parent chain, and parent
            // rotation and scale are left out; Unity applies both.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public void SetParent(Transform parent) => SetParentInternal(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays) => SetParentInternal(parent, worldPositionStays);

        internal void SetParentInternal(Transform parent, bool worldPositionStays)
        {
            if (parent != null && ReferenceEquals(parent, parentTransform)) return;
            Vector3 world = position;
            bool wasRoot = parentTransform == null;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Engine.RemoveRoot(gameObject);
            parentTransform = parent;
            if (parent != null) parent.children.Add(this);
            else if (!gameObject.isAsset) Engine.AddRoot(gameObject);
            if (worldPositionStays) position = world;
            if (!wasRoot || parent != null) Engine.AwakeTree(gameObject);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here; Unity reorders root objects in the scene as
            // well.
            if (parentTransform == null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public Transform Find(string path)
        {
            Transform at = this;
            foreach (string part in path.Split('/'))
            {
                at = at.children.FirstOrDefault(c => c.gameObject.name == part);
                if (at == null) return null;
            }
            return at;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < childCount; i++) yield return children[i];
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// The size is sizeDelta alone; in Unity, anchors that are apart add a share of the
        /// parent's size to it.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal long resumeFrame;
        internal float resumeTime;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            Engine.Resume(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.coroutines) if (c.owner == this) c.done = true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>The host's side of the stand-in: frames, scenes, input and the scene's objects.</summary>
    public static class Engine
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static long frame;
        internal static float time;

        /// <summary>Sounds played since the host last read them.</summary>
        public static readonly List<string> SoundsPlayed = new List<string>();
        /// <summary>Exceptions thrown by scripts (logged, as Unity does, and kept for the host).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        public static IEnumerable<GameObject> Roots() => roots.ToList();

        /// <summary>The host's path: "A/B/C" from a root, where a segment "#N" is the N-th child
        /// (active objects are preferred where several share a name).</summary>
        public static GameObject FindPath(string path)
        {
            string[] parts = path.Split('/');
            GameObject at = roots.Where(r => r.name == parts[0]).OrderBy(r => r.active ? 0 : 1).FirstOrDefault();
            for (int i = 1; i < parts.Length && at != null; i++)
            {
                List<Transform> children = at.transform.children;
                at = parts[i].StartsWith("#") && int.TryParse(parts[i].Substring(1), out int n)
                    ? (n >= 0 && n < children.Count ? children[n].gameObject : null)
                    : children.Select(c => c.gameObject).Where(c => c.name == parts[i]).OrderBy(c => c.active ? 0 : 1).FirstOrDefault();
            }
            return at;
        }
        internal static void AddRoot(GameObject go) { if (!go.isAsset && !roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);

        internal static bool IsInScene(GameObject go)
        {
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            return roots.Contains(go);
        }

        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject g in Tree(child.gameObject)) yield return g;
        }

        static IEnumerable<GameObject> ActiveTree(GameObject go)
        {
            if (!go.active || go.destroyed) yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject g in ActiveTree(child.gameObject)) yield return g;
        }

        /// <summary>Every MonoBehaviour of an active object in the scene, parents first.</summary>
        public static IEnumerable<MonoBehaviour> Behaviours() =>
            Roots().SelectMany(ActiveTree).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).Where(b => !b.destroyed);

        internal static void AwakeTree(GameObject go)
        {
            if (go.isAsset || !IsInScene(go) || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in ActiveTree(go).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()))
            {
                if (b.awoken || b.destroyed) continue;
                b.awoken = true;
                Call(b, "Awake");
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try { method.Invoke(b, null); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroy.Add((obj, time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
                foreach (GameObject g in Tree(go).ToList())
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static void Resume(Coroutine c)
        {
            while (!c.done && c.stack.Count > 0)
            {
                // Here a coroutine stops only through its owner's destruction or
                // StopAllCoroutines; Unity also stops it when the object is deactivated.
                if (c.owner.destroyed) { c.done = true; return; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (yielded is WaitForSeconds wait) c.resumeTime = time + wait.seconds;
                // Every other yielded value waits one frame, a yielded Coroutine included; Unity
                // waits for a yielded Coroutine to finish.
                c.resumeFrame = frame + 1;
                return;
            }
            c.done = true;
        }

        /// <summary>Runs one frame of deltaTime seconds: Start, Update, coroutines, then the end of the frame.</summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            time += deltaTime;
            foreach (MonoBehaviour b in Behaviours().ToList())
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy) continue;
                if (!b.started)
                {
                    b.started = true;
                    // Awake, Start, Update and OnApplicationQuit are the only messages this stub
                    // sends; Unity also sends OnEnable, LateUpdate, OnDisable, OnDestroy and
                    // others.
                    Call(b, "Start");
                }
                if (!b.destroyed) Call(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && c.resumeFrame <= frame && c.resumeTime <= time) Resume(c);
            coroutines.RemoveAll(c => c.done);
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            Input.EndFrame();
            ProcessDestroys();
            SceneManagement.SceneManager.Advance();
        }

        internal static void ProcessDestroys()
        {
            foreach (var pending in pendingDestroy.Where(p => p.at <= time).ToList())
            {
                pendingDestroy.Remove(pending);
                DestroyNow(pending.obj);
            }
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad (a scene change).</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in Roots().Where(r => !r.keepOnLoad)) DestroyNow(go);
        }

        /// <summary>Ends everything: every object is destroyed and every coroutine stopped (a new run).</summary>
        public static void Reset()
        {
            foreach (GameObject go in Roots()) DestroyNow(go);
            coroutines.Clear();
            pendingDestroy.Clear();
            Input.Clear();
            Errors.Clear();
            SoundsPlayed.Clear();
            SceneManagement.SceneManager.Clear();
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, as Unity does when the player quits.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours().ToList()) Call(b, "OnApplicationQuit");
        }
    }
}
