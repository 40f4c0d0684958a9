// Stand-in for Unity's serializer as Instantiate, AddComponent and CreateInstance use it: serialized
// fields are copied (deeply for [Serializable] values) and never left null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static bool IsDictionary(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<,>)) return true;
            return false;
        }

        public static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            // In this stub a List of Lists or of arrays passes whenever the innermost element type
            // does. Unity's serializer skips such nested collections.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            if (IsDictionary(t)) return true;
            if (t.Namespace == "System" || t.Namespace?.StartsWith("System.") == true) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        public static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly && (t == typeof(Component) || t == typeof(Behaviour))) break;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || f.IsLiteral) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        /// <summary>Replaces null serialized values by empty ones, as Unity's serializer does.</summary>
        public static void FillNulls(object target, int depth = 0)
        {
            foreach (var f in Fields(target.GetType()))
            {
                var v = f.GetValue(target);
                if (v == null)
                {
                    var empty = Empty(f.FieldType, depth);
                    if (empty != null) f.SetValue(target, empty);
                }
                else if (f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType.Namespace != "UnityEngine" && depth < 7)
                {
                    FillNulls(v, depth + 1);
                    f.SetValue(target, v);
                }
            }
        }

        static object Empty(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(t)) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            // In this stub nesting stops at depth 7, where the value is left null, and Clone stops
            // at the same depth. Unity's serializer stops at a depth of 10.
            if (depth >= 7) return null;
            var o = Activator.CreateInstance(t, true);
            if (!(o is IList) && !IsDictionary(t)) FillNulls(o, depth + 1);
            return o;
        }

        static object Clone(object value, Type type, Func<Object, Object> map, int depth)
        {
            if (value == null) return Empty(type, depth);
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Namespace == "UnityEngine")) return value;
            if (value is Object o) return map(o);
            if (t.IsArray)
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Clone(src.GetValue(i), t.GetElementType(), map, depth), i);
                return arr;
            }
            if (value is IList list && t.IsGenericType)
            {
                var el = t.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(Clone(item, el, map, depth));
                return copy;
            }
            if (IsDictionary(t))
            {
                var copy = (IDictionary)Activator.CreateInstance(t, true);
                var args = t.BaseType.GetGenericArguments();
                foreach (DictionaryEntry e in (IDictionary)value)
                    copy[Clone(e.Key, args[0], map, depth)] = Clone(e.Value, args[1], map, depth);
                return copy;
            }
            if (depth >= 7) return null;
            var result = t.IsValueType ? value : Activator.CreateInstance(t, true);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        static void CopyFields(object src, object dst, Func<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, Clone(f.GetValue(src), f.FieldType, map, depth));
        }

        public static T Instantiate<T>(T original, Transform parent, bool setPose, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, x => x, 0);
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var mapping = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(source, mapping);
            clone.name = source.name + "(Clone)";
            foreach (var pair in mapping.ToList())
                if (pair.Key is Component c && !(c is Transform))
                    CopyFields(c, pair.Value, x => mapping.TryGetValue(x, out var n) ? n : x, 0);

            var scene = parent != null ? null : Engine.NewObjectScene();
            if (parent != null)
            {
                clone.transform._parent = parent;
                parent.children.Add(clone.transform);
            }
            else
            {
                clone.ownScene = scene;
                clone.isPrefab = scene == null;
                scene?.roots.Add(clone);
            }
            if (setPose)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            if (clone.IsLive && clone.activeInHierarchy) Engine.AwakenHierarchy(new[] { clone });
            return (T)mapping[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> mapping)
        {
            var go = new GameObject(source.name, null) { layer = source.layer, tag = source.tag };
            go.isPrefab = false;
            if (!source.activeSelf) go.SetActive(false);
            mapping[source] = go;
            var st = source.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            mapping[st] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                mapping[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
            }
            foreach (var child in st.children)
            {
                var cc = CloneHierarchy(child.gameObject, mapping);
                cc.transform._parent = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }
    }
}
