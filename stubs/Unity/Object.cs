// Stand-in for Unity's object model (Object, GameObject, Component, Transform, MonoBehaviour, ScriptableObject).
// Objects the host builds with `new GameObject` are prefabs: they stay asleep until Instantiate copies them or Engine.Wake wakes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool isDestroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool IsNull(Object o) => o is null || o.isDestroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Gives only the name, unlike Unity, whose ToString adds the type in parentheses, as in
        /// "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            var map = new Dictionary<object, object>();
            if (original is ScriptableObject)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                Cloner.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var clone = Cloner.CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent);
            Engine.MakeLive(clone);
            return (T)map[original];
        }

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindLive<T>();

        /// <summary>
        /// Does nothing in this stub, whereas Unity moves the target into a scene that is kept when
        /// other scenes load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Requires a public parameterless constructor and only calls new. Unity's CreateInstance
        /// has no new() constraint and also runs the object's Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isLive;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform { get; internal set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => isLive && !isDestroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            if (component is Transform t)
            {
                if (transform != null)
                {
                    t.CopyHierarchyFrom(transform);
                    components.Remove(transform);
                }
                transform = t;
                components.Insert(0, t);
            }
            else
            {
                components.Add(component);
            }
            Engine.Refresh(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy) return;
                found.AddRange(go.components.OfType<T>());
                foreach (Transform child in go.transform) Walk(child.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled { get => isEnabled; set { isEnabled = value; Engine.Refresh(gameObject); } }
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabledCalled;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            Engine.Refresh(gameObject);
        }

        internal void CopyHierarchyFrom(Transform other)
        {
            parentTransform = other.parentTransform;
            children = other.children;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(other)] = this;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        /// <summary>Stand-in: the rect's world corners are set directly, as layout would place them.</summary>
        public Vector3 worldMin, worldMax;

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            fourCornersArray[0] = worldMin;
            fourCornersArray[1] = new Vector3(worldMin.x, worldMax.y, worldMin.z);
            fourCornersArray[2] = worldMax;
            fourCornersArray[3] = new Vector3(worldMax.x, worldMin.y, worldMin.z);
        }
    }

    /// <summary>Copies serialized fields the way Unity's serializer does and points references inside a clone at the clone's own parts.</summary>
    static class Cloner
    {
        internal static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var all = new List<GameObject>();
            GameObject Create(GameObject src)
            {
                var go = new GameObject(src.name);
                if (src.transform.GetType() != typeof(Transform)) go.AddComponent(src.transform.GetType());
                map[src] = go;
                all.Add(src);
                foreach (var component in src.components)
                {
                    if (component is Transform) { map[component] = go.transform; continue; }
                    var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                    copy.gameObject = go;
                    go.components.Add(copy);
                    map[component] = copy;
                }
                foreach (Transform child in src.transform) Create(child.gameObject).transform.SetParent(go.transform);
                if (!src.activeSelf) go.SetActive(false);
                return go;
            }
            var root = Create(source);
            foreach (var src in all)
                foreach (var component in src.components) CopyFields(component, map[component], map);
            return root;
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.IsNotSerialized;
                    if (!serialized || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    if (TryCopy(field.GetValue(source), map, out var value)) field.SetValue(target, value);
                }
            }
        }

        static bool TryCopy(object value, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            switch (value)
            {
                case null: case string: return true;
                case Object o: copy = map.TryGetValue(o, out var mapped) ? mapped : o; return true;
                case Delegate: return false;
            }
            var type = value.GetType();
            if (type.IsValueType) return true;
            if (value is Array array)
            {
                var arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) { TryCopy(array.GetValue(i), map, out var e); arrayCopy.SetValue(e, i); }
                copy = arrayCopy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var element in (IList)value) { TryCopy(element, map, out var e); list.Add(e); }
                copy = list;
                return true;
            }
            if (!type.IsSerializable) return false;
            copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map);
            return true;
        }
    }
}
