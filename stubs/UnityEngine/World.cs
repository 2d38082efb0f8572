// Stand-in driver for the Unity engine's player loop (not an engine API): it holds every
// GameObject, advances the world by fixed steps, calls the lifecycle methods by reflection as the
// engine does, defers Destroy to the end of a step, and copies objects for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> pending = new List<Object>();
        internal static long seq;

        /// <summary>Every live GameObject that is in the world, that is, not part of a prefab.</summary>
        public static IEnumerable<GameObject> LiveObjects() => objects.ToArray().Where(g => g && !g.IsPrefab);

        /// <summary>Advances the world by one fixed step of Time.fixedDeltaTime.</summary>
        public static void Step()
        {
            // Each step runs one FixedUpdate pass and one Update pass, with no LateUpdate or
            // coroutines; Unity may run zero or several FixedUpdates per frame.
            StartPending();
            foreach (var b in Running()) if (b.started) Call(b, "FixedUpdate");
            StartPending();
            foreach (var b in Running()) if (b.started) Call(b, "Update");
            var list = pending.ToArray();
            pending.Clear();
            foreach (var o in list) Destroy(o, true);
        }

        /// <summary>Destroys every object in the world; prefabs stay.</summary>
        public static void Clear()
        {
            foreach (var g in LiveObjects()) if (g.transform.parent == null) Destroy(g, true);
            pending.Clear();
        }

        static IEnumerable<Behaviour> Running() => LiveObjects().SelectMany(g => g.components).OfType<Behaviour>()
            .OrderBy(Order).ThenBy(b => b.seq).ToArray().Where(b => b && b.enabled && b.gameObject.activeInHierarchy);

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int Order(Behaviour b)
        {
            var type = b.GetType();
            if (!orders.TryGetValue(type, out var order))
                orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            return order;
        }

        static void StartPending()
        {
            foreach (var b in Running())
                if (!b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static void Call(Component c, string method)
        {
            var type = c.GetType();
            if (!methods.TryGetValue((type, method), out var m))
            {
                for (var t = type; m == null && t != typeof(Behaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = m;
            }
            m?.Invoke(c, null);
        }

        /// <summary>Awake and OnEnable for a new component of a live, active object.</summary>
        internal static void Woken(Component c)
        {
            if (!(c is Behaviour b) || b.awoken || c.gameObject.IsPrefab || !c.gameObject.activeInHierarchy) return;
            b.awoken = true;
            Call(b, "Awake");
            if (b && b.enabled) Call(b, "OnEnable");
        }

        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            if (g.IsPrefab || wasActive == g.activeInHierarchy) return;
            foreach (var b in g.GetComponentsInChildren<Behaviour>(true))
            {
                if (g.activeInHierarchy && !b.awoken) Woken(b);
                else if (b.awoken && b.enabled && b.gameObject.activeSelf) Call(b, g.activeInHierarchy ? "OnEnable" : "OnDisable");
            }
        }

        internal static void Destroy(Object o, bool now)
        {
            if (!o) return;
            if (!now)
            {
                pending.Add(o);
                return;
            }
            // A Transform passed here destroys its whole GameObject, while Unity refuses to
            // destroy a Transform component and logs an error.
            if (o is GameObject g)
            {
                foreach (var each in g.Tree().Reverse().ToArray())
                {
                    foreach (var c in each.components.ToArray()) Remove(c);
                    each.destroyed = true;
                    objects.Remove(each);
                }
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (o is Transform t) Destroy(t.gameObject, true);
            else if (o is Component c) Remove(c);
            else o.destroyed = true;
        }

        static void Remove(Component c)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        /// <summary>
        /// Copies an object as Instantiate does. A GameObject is copied with its whole hierarchy:
        /// each component is made new and gets the public and [SerializeField] fields of the
        /// original, with references into the copied hierarchy pointing at the copies.
        /// </summary>
        internal static Object Copy(Object original, bool asPrefab, Action<Transform> place = null)
        {
            // Anything other than a GameObject gets a shallow memberwise copy with its name
            // unchanged; Unity copies the serialized data and appends (Clone) to the name.
            if (!(original is GameObject source)) return original.CloneAsset();
            var map = new Dictionary<object, object>();
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            root.prefab = asPrefab;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToArray())
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
            place?.Invoke(root.transform);
            if (!asPrefab && root.activeInHierarchy)
                foreach (var c in root.GetComponentsInChildren<Component>()) Woken(c);
            return root;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            var t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => c && !(c is Transform)))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(n);
                map[c] = n;
            }
            foreach (var child in source.transform.children.Where(c => c))
                CopyTree(child.gameObject, map).transform.SetParent(t, false);
            return copy;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            // Readonly fields are copied here too, since reflection can write them, while Unity
            // does not serialize readonly fields.
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized)
                    {
                        var v = f.GetValue(from);
                        // A null field keeps whatever the new component's constructor set, while
                        // Unity fills a null field of a serializable class type with a new
                        // instance.
                        if (v == null || v is Delegate) continue;
                        var type2 = v.GetType();
                        // Any IList, any System.Type value and any serializable class such as a
                        // Dictionary pass this filter, while among collections Unity serializes
                        // only arrays and List<T>, and it serializes neither types nor
                        // dictionaries.
                        if (!(v is Object) && !type2.IsValueType && !type2.IsArray && !(v is IList) && !(v is string) && !(v is Type) && !type2.IsSerializable)
                            continue;
                        f.SetValue(to, MapValue(v, map));
                    }
        }

        static object MapValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: case Type _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(MapValue(a.GetValue(i), map), i);
                    return arr;
                case IList list:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) copy.Add(MapValue(item, map));
                    return copy;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            if (!type.IsValueType && !type.IsSerializable) return v;
            var clone = type.IsValueType ? v : Activator.CreateInstance(type, true);
            object boxed = clone;
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(boxed, MapValue(f.GetValue(v), map));
            return boxed;
        }
    }
}
