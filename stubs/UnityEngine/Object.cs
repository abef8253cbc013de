// Stand-in for the Unity engine (not the engine): objects, the component life cycle and
// Instantiate's cloning, only as far as the plug-in and its hosts call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = string.Empty;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object? a, Object? b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object? a, Object? b) => !(a == b);

        public override bool Equals(object? other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent);

        /// <summary>
        /// Destroy runs DestroyImmediate at once in this stub, while Unity defers the destruction
        /// to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToArray()) DestroyImmediate(child.gameObject);
                    go.transform.parent?.children.Remove(go.transform);
                    foreach (var component in go.components.Skip(1).ToArray()) DestroyImmediate(component);
                    break;
                case Component component:
                    // Only OnDestroy is called here; Unity also calls OnDisable first on an
                    // enabled behaviour of an active object.
                    if (component is MonoBehaviour { awoken: true } mb) EngineLoop.Call(mb, "OnDestroy");
                    EngineLoop.Components.Remove(component);
                    component.gameObject.components.Remove(component);
                    break;
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing in this stub; Unity moves the object into its persistent scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.Components.OfType<T>().Where(c => (c as Component)!.gameObject.activeInHierarchy).ToArray();

        private static T Clone<T>(T original, Transform? parent) where T : Object
        {
            // A component given here is cloned alone and keeps the original's gameObject; Unity
            // clones the whole GameObject and returns the copy's component.
            if (original is not GameObject source)
            {
                var copy = (T)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>();
            CopyTree(source, map);
            foreach (var copy in map.Values) Remap(copy, map);

            var root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            root.transform.parent = null;
            root.transform.SetParent(parent, false);
            root.RunAwake();
            return (T)(object)root;
        }

        private static void CopyTree(GameObject source, Dictionary<object, object> map)
        {
            map[source] = source.MemberwiseClone();
            foreach (var component in source.components)
            {
                var copy = (Component)component.MemberwiseClone();
                if (copy is MonoBehaviour mb) mb.awoken = mb.started = false;
                EngineLoop.Components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children) CopyTree(child.gameObject, map);
        }

        /// <summary>Points each reference to an object of the copied tree at its copy; arrays and
        /// lists are copied with their elements mapped.</summary>
        private static void Remap(object copy, Dictionary<object, object> map)
        {
            for (var type = copy.GetType(); type != null; type = type.BaseType)
            {
                // All instance fields, private ones included, are shallow-copied and remapped
                // here, while Unity's Instantiate copies only serialized fields.
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(copy);
                    if (value is Object o && map.TryGetValue(o, out var mapped))
                    {
                        field.SetValue(copy, mapped);
                    }
                    else if (value is Array array && !array.GetType().GetElementType()!.IsValueType)
                    {
                        var newArray = (Array)array.Clone();
                        for (var i = 0; i < newArray.Length; i++) newArray.SetValue(MapOne(newArray.GetValue(i), map), i);
                        field.SetValue(copy, newArray);
                    }
                    else if (value is IList list && value.GetType().IsGenericType)
                    {
                        var newList = (IList)Activator.CreateInstance(value.GetType())!;
                        foreach (var element in list) newList.Add(MapOne(element, map));
                        field.SetValue(copy, newList);
                    }
                }
            }
        }

        private static object? MapOne(object? value, Dictionary<object, object> map) =>
            value != null && map.TryGetValue(value, out var mapped) ? mapped : value;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new();
        public bool activeSelf { get; private set; } = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only Awake is run; this stub never calls OnEnable or OnDisable, which Unity calls on
            // activation changes.
            activeSelf = value;
            RunAwake();
        }

        public T AddComponent<T>() where T : Component
        {
            var component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            EngineLoop.Components.Add(component);
            RunAwake();
            return component;
        }

        /// <summary>Awake for each behaviour of this tree that is active in the hierarchy and has
        /// not woken yet.</summary>
        internal void RunAwake()
        {
            if (!activeInHierarchy) return;
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>(false).Where(b => !b.awoken))
            {
                mb.awoken = true;
                EngineLoop.Call(mb, "Awake");
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault()!;

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault()!;

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, found, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var component = t.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return default!;
        }
    }

    /// <summary>The host's frame loop: the stand-in runs what the engine would each frame.</summary>
    public static class EngineLoop
    {
        internal static readonly List<Component> Components = new();
        private static float _fixedTime;

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // FixedUpdate runs before Start, so a behaviour that has just woken can get
            // FixedUpdate ahead of its Start; Unity calls Start first.
            for (; _fixedTime + 0.02f <= Time.time; _fixedTime += 0.02f)
            {
                foreach (var mb in Live()) Call(mb, "FixedUpdate");
            }
            foreach (var mb in Live().Where(b => !b.started))
            {
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (var mb in Live().Where(b => b.started)) Call(mb, "Update");
        }

        private static IEnumerable<MonoBehaviour> Live() =>
            Components.OfType<MonoBehaviour>().ToArray().Where(b => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy);

        internal static IEnumerable<BoxCollider> Colliders(int layerMask) => Components.OfType<BoxCollider>().Where(c =>
            c.enabled && !c.isTrigger && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0);

        internal static void Call(MonoBehaviour mb, string method)
        {
            for (var type = mb.GetType(); type != typeof(MonoBehaviour); type = type.BaseType!)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    try
                    {
                        info.Invoke(mb, null);
                    }
                    catch (TargetInvocationException ex)
                    {
                        // As the engine does, an exception in one callback is logged and the loop goes on.
                        Console.WriteLine($"[engine] {type.Name}.{method}: {ex.InnerException}");
                    }
                    return;
                }
            }
        }
    }
}
