// Stand-in for UnityEngine.Object: base of every engine object; destroyed objects compare equal to null; Instantiate clones
// a GameObject hierarchy with its components' serialized fields, pointing references inside the original at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        int _id = ++_nextId;
        string _name = "";
        internal bool _destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        public int GetInstanceID() { return _id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && _destroyed; }

        public override int GetHashCode() { return _id; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !(o is null) && !o._destroyed; }

        // Destroy happens at the end of the frame (or t seconds of game time later), as in Unity.
        public static void Destroy(Object obj, float t = 0f) { if (obj) EngineLoop.QueueDestroy(obj, t); }

        public static void DestroyObject(Object obj) { Destroy(obj); }

        public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        /// The components of type T on active objects, in the order the objects were made.
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            var found = new System.Collections.Generic.List<T>();
            foreach (GameObject go in EngineLoop._objects) if (go.activeInHierarchy) found.AddRange(go.GetComponents<T>());
            return found.ToArray();
        }

        public static Object Instantiate(Object original) { return Clone(original, null, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy._id = ++_nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            EngineLoop.BeginBuild();
            try
            {
                GameObject root = CloneTree(source, null, map);
                root.name = source.name + "(Clone)";
                root.transform.position = position ?? source.transform.position;
                root.transform.rotation = rotation ?? source.transform.rotation;
                foreach (KeyValuePair<object, object> pair in map)
                    if (pair.Key is Component c && !(c is Transform))
                        CopyFields(c, pair.Value, map, 0);
                return original is Component ? (Object)map[original] : root;
            }
            finally { EngineLoop.EndBuild(); }
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, _activeSelf = source._activeSelf };
            Transform from = source.transform, to = go.transform;
            map[source] = go;
            map[from] = to;
            to._parent = parent;
            parent?._children.Add(to);
            to._localPosition = from._localPosition;
            to._localRotation = from._localRotation;
            to._localScale = from._localScale;
            foreach (Component c in source._components.ToArray())
            {
                if (c is Transform || c._destroyed) continue;
                Component copy = go.AddComponent(c.GetType(), false);
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                map[c] = copy;
            }
            foreach (Transform child in from._children.ToArray()) CloneTree(child.gameObject, to, map);
            return go;
        }

        // Copies what Unity would serialize: public and [SerializeField] fields of the game's types; every field of the
        // stand-ins' own types (their state is the engine's native data). Values of types Unity does not serialize are left.
        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (Type k = from.GetType(); k != null && k != typeof(object) && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
            {
                bool standIn = k.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !Serialized(f.FieldType)) continue;
                    if (!standIn && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
                }
            }
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return !t.IsGenericType;
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object copy) ? copy : o;
                case string _: return value;
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                    return array;
                case IList l:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object e in l) list.Add(CloneValue(e, map, depth));
                    return list;
            }
            if (value.GetType().IsValueType || depth >= 7) return value;
            object clone;
            try { clone = Activator.CreateInstance(value.GetType(), true); }
            catch (MissingMethodException) { clone = RuntimeHelpers.GetUninitializedObject(value.GetType()); }
            CopyFields(value, clone, map, depth + 1);
            return clone;
        }
    }
}
