// Stand-in for UnityEngine.Object and its Instantiate/Destroy/Find (Unity is not rebuilt): a destroyed
// object compares equal to null; Instantiate copies a GameObject hierarchy with its components and
// their field values, remapping references into the original hierarchy onto the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;
        internal bool pendingDestroy;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Clone(original, parent);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent);
        }

        public static void Destroy(Object obj)
        {
            Engine.MarkDestroy(obj);
        }

        /// <summary>
        /// This has an empty body and does nothing here, whereas in Unity it keeps the object's
        /// root alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        // Objects of active GameObjects only, as Unity does.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.objects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }

        private static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object plain = (Object)original.MemberwiseClone();
                plain.destroyed = plain.pendingDestroy = false;
                return plain;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map);
                }
            }
            if (parent == null)
            {
                copy.transform.localPosition = source.transform.position;
            }
            copy.transform.Attach(parent);
            if (copy.activeInHierarchy)
            {
                Engine.Activate(copy);
            }
            return original is Component ? (Object)map[original] : copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.activeSelf;
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[source] = copy;
            map[from] = to;
            foreach (Component c in source.components)
            {
                if (!(c is Transform))
                {
                    Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(nc);
                    map[c] = nc;
                }
            }
            foreach (Transform child in from.children)
            {
                CopyTree(child.gameObject, map).transform.Attach(to);
            }
            return copy;
        }

        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Copies every instance field declared below the stand-in base classes (or below object for a
        // [Serializable] plain class).
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            if (source is Behaviour b)
            {
                ((Behaviour)target).enabledFlag = b.enabledFlag;
            }
            for (Type t = source.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                // Every declared instance field is copied here, private ones included, while Unity
                // copies only public and [SerializeField] fields and skips [NonSerialized] ones,
                // so fields that Unity would leave at their initial value get the source's value
                // here.
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    object value = CopyValue(f.GetValue(source), map, true);
                    if (value != Keep)
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        private static readonly object Keep = new object();

        // Objects in the copied hierarchy map to their copies; arrays and List<T> become new ones with
        // mapped elements; [Serializable] classes of the game/stubs are copied deeply; delegates are
        // shared. Any other object (a cache, a Dictionary...) is not serialized by Unity: a field keeps
        // the copy's own initial value (Keep), an element of a list is shared.
        private static object CopyValue(object value, Dictionary<object, object> map, bool field)
        {
            if (value == null || value is string || value is Delegate || value.GetType().IsValueType)
            {
                return value;
            }
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object)
            {
                return value;
            }
            Type type = value.GetType();
            if (value is Array array && array.Rank == 1)
            {
                Array na = (Array)array.Clone();
                map[value] = na;
                for (int i = 0; i < na.Length; i++)
                {
                    na.SetValue(CopyValue(array.GetValue(i), map, false), i);
                }
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (object e in (IList)value)
                {
                    list.Add(CopyValue(e, map, false));
                }
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                object copy = cloneMethod.Invoke(value, null);
                // Recording the copy in map makes two fields that share one plain [Serializable]
                // object share one copy, whereas Unity serializes such objects inline and gives
                // each field its own copy.
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return field ? Keep : value;
        }

        private static readonly MethodInfo cloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
