// Stand-in for the Unity engine: Object (names, destroy, lookup, copy, the "destroyed equals null" rule).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal Object CloneRaw() => (Object)MemberwiseClone();

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !Engine.pendingDestroy.Contains(obj)) Engine.pendingDestroy.Add(obj);
        }

        /// <summary>
        /// This has no effect in the stub; in Unity the object is kept when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (!go.Live || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object Instantiate(Object original) => Instantiate<Object>(original);

        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return (T)(Object)Clone(go);
            if (original is Component comp)
            {
                var copy = Clone(comp.gameObject);
                return (T)(Object)copy.components[comp.gameObject.components.IndexOf(comp)];
            }
            // Any other object is copied with MemberwiseClone, a shallow copy, so its reference
            // fields such as arrays stay shared with the original; Unity duplicates the object's
            // data.
            var raw = original.CloneRaw();
            raw.destroyed = false;
            return (T)raw;
        }

        // Copies a GameObject tree: new components get the serialized fields of the originals; references
        // to objects inside the copied tree are pointed at their copies, as Unity does.
        static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(original, null, map);
            root.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            foreach (var go in root.Tree())
                if (go.Live && go.activeInHierarchy) Engine.Activate(go);
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { activeSelfValue = src.activeSelf };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyValues(src.transform);
            if (!(parent is null)) { go.transform.parentValue = parent; parent.children.Add(go.transform); }
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children.ToArray()) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabledValue = b.enabledValue;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // Any other value is passed on as it is, so a field holding a dictionary or an
            // instance of a plain class ends up shared by original and copy. Unity deep-copies
            // serializable classes and does not copy types it cannot serialize.
            return value;
        }
    }
}
