// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform), written from the project's own calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }

    public class Object
    {
        internal bool destroyed;
        internal bool destroyQueued;
        static int nextId;
        internal readonly int id = ++nextId;
        string _name;

        public string name { get => _name ?? ""; set => _name = value; }

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Serializer.Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Serializer.Instantiate(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Serializer.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Serializer.Instantiate(original, parent, true, position, rotation);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed || obj.destroyQueued) return;
            obj.destroyQueued = true;
            Engine.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// A component or child object here moves its whole root object out of its scene, whereas
        /// Unity acts only on root GameObjects, or components on them, and logs a warning for
        /// anything else.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var root = go.transform.root.gameObject;
            root.SetSceneRecursive(Engine.ddolScene);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData ownScene;
        internal bool isPrefab;
        bool _activeSelf = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; internal set; }

        public GameObject(string name) : this(name, Engine.NewObjectScene()) { }

        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            ownScene = scene;
            if (scene != null) scene.roots.Add(this);
            else isPrefab = true;
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !_activeSelf) return false;
                var p = transform.parent;
                if (p != null) return p.gameObject.activeInHierarchy;
                return ownScene != null && !isPrefab;
            }
        }

        /// <summary>Live: in a loaded scene that is not being built.</summary>
        internal bool IsLive
        {
            get
            {
                var root = transform.root.gameObject;
                return root.ownScene != null && root.ownScene.loaded && !root.ownScene.building;
            }
        }

        internal void SetSceneRecursive(SceneData scene)
        {
            if (transform.parent != null) return;
            ownScene?.roots.Remove(this);
            ownScene = scene;
            isPrefab = scene == null;
            scene?.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            Engine.HierarchyActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Serializer.FillNulls(c);
            components.Add(c);
            if (IsLive && activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, list, includeInactive, true);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, List<T> list, bool includeInactive, bool first)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            foreach (var c in t.gameObject.components)
                if (!c.destroyed && c is T tc) list.Add(tc);
            foreach (var child in t.children.ToArray()) Collect(child, list, includeInactive, false);
        }

        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    received |= Engine.Invoke(mb, methodName, value, out _);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        /// <summary>
        /// The options argument is ignored and no error is ever logged, unlike Unity, which logs an
        /// error under RequireReceiver when no receiver is found.
        /// </summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>())
                Engine.Invoke(mb, methodName, null, out _);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awake;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awake && gameObject.activeInHierarchy && this is MonoBehaviour mb)
                    Engine.Invoke(mb, value ? "OnEnable" : "OnDisable", null, out _);
            }
        }

        public bool isActiveAndEnabled => !destroyed && _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal Action update, lateUpdate, onGUI;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillNulls(so);
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }

        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// A root object always gives 0 in this stub, where Unity gives its index among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : 0;

        /// <summary>
        /// A root object is left where it is in this stub, whereas Unity moves it to the top of its
        /// scene's root objects.
        /// </summary>
        public void SetAsFirstSibling() { if (_parent == null) return; _parent.children.Remove(this); _parent.children.Insert(0, this); }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == _parent) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            var oldScene = root.gameObject.ownScene;
            if (_parent != null) _parent.children.Remove(this);
            else gameObject.ownScene?.roots.Remove(gameObject);
            _parent = newParent;
            if (newParent != null) { newParent.children.Add(this); gameObject.ownScene = null; gameObject.isPrefab = false; }
            else
            {
                gameObject.ownScene = oldScene;
                gameObject.isPrefab = oldScene == null;
                oldScene?.roots.Add(gameObject);
            }
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.HierarchyActivationChanged(gameObject, was);
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? rotation * translation : translation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }

    public class RectTransform : Transform { }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal bool realtime;
        internal bool done;
        internal int lastFrame = -1;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
}
