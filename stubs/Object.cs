// Stand-in for the engine's object model (UnityEngine): Object with its null test for destroyed
// objects, GameObject, Component, Behaviour, MonoBehaviour with coroutines, Transform and
// ScriptableObject. Instantiate copies a hierarchy the way the engine's serialization does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;
        static int nextId;
        internal readonly int id = ++nextId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj, float t = 0f) => Host.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, position, rotation);

        /// <summary>Every live component of the type on an active scene object.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Host.Active<T>().ToArray();

        // A plain asset is copied field by field; an asset with deeper state overrides this.
        protected internal virtual Object CloneAsset() => (Object)MemberwiseClone();

        /// <summary>
        /// Gives the bare name. The engine's ToString also appends the type in brackets, as in
        /// "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        internal bool isPrefab;
        internal bool keptOnLoad;

        public GameObject() : this("GameObject") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            var t = new Transform();
            t.owner = this;
            components.Add(t);
            if (inScene) Host.roots.Add(this);
        }

        /// <summary>Host only: a template outside the scene, as the engine's prefab assets are.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, false) { isPrefab = true };

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !destroyed && Host.roots.Contains(transform.root.gameObject);

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value && activeInHierarchy && inScene) Host.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (activeInHierarchy && inScene) Host.Awake(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken, started;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        // Inactive objects are left out, as the engine does by default.
        public T[] GetComponentsInChildren<T>()
        {
            return Host.Tree(owner).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine };
            coroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = Host.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopAllCoroutines() => coroutines.Clear();
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal float resumeAt;
        internal int resumeFrame;
        internal bool done;

        internal void Step()
        {
            if (!routine.MoveNext())
            {
                done = true;
                return;
            }
            resumeFrame = Host.frameCount + 1;
            // Any other yielded value resumes on the next frame, including a Coroutine or an
            // IEnumerator. The engine instead waits for a yielded coroutine to finish.
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                // Only world position and rotation are kept across the change. localScale stays as
                // it was, so under a scaled parent the world scale changes, while the engine's
                // parent setter keeps world scale as well.
                Vector3 position = this.position;
                Quaternion rotation = this.rotation;
                GameObject go = gameObject;
                if (parentTransform != null) parentTransform.children.Remove(this);
                else Host.roots.Remove(go);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                else if (!go.isPrefab && !go.destroyed) Host.roots.Add(go);
                this.position = position;
                this.rotation = rotation;
            }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;
        Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void DetachChildren()
        {
            foreach (var child in children.ToArray()) child.parent = null;
        }
    }

    /// <summary>
    /// Copies an object the way the engine's serialization does: new component instances (their
    /// field initialisers run), serialized fields copied, references into the copy pointing at it.
    /// </summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // An asset goes to CloneAsset, and its copy never gets the "(Clone)" suffix. The base
            // version is a MemberwiseClone that shares arrays and lists with the original. The
            // engine copies an asset's serialized data afresh and names the copy with "(Clone)".
            if (source == null) return original.CloneAsset();

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(source, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            }
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.parent = parent;
            else Host.roots.Add(copy);
            if (position != null)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            if (copy.activeInHierarchy && copy.inScene) Host.AwakeTree(copy);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false) { tag = source.tag };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1))
            {
                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                made.owner = copy;
                copy.components.Add(made);
                map[c] = made;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.parent = copy.transform;
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Transform) return;
            Assembly engine = typeof(Object).Assembly;
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool engineState = t.Assembly == engine && !IsCollection(f.FieldType);
                    bool serialized = (f.IsPublic && !f.IsNotSerialized || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType);
                    if (engineState || serialized && t.Assembly != engine) f.SetValue(to, Remap(f.GetValue(from), f.FieldType, map));
                }
            }
        }

        static bool IsCollection(Type t) => !t.IsArray && typeof(IEnumerable).IsAssignableFrom(t) && t != typeof(string);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
            // A field whose type is a plain class counts as unserialized here, even when marked
            // [Serializable], and keeps its initialiser in the copy. The engine copies such nested
            // data.
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
        }

        static object Remap(object value, Type type, Dictionary<object, object> map)
        {
            if (value == null)
            {
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                return IsList(type) ? Activator.CreateInstance(type) : null;
            }
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), type.GetElementType(), map), i);
                return copy;
            }
            if (value is IList list && IsList(type))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Remap(item, type.GetGenericArguments()[0], map));
                return copy;
            }
            return value;
        }
    }
}
