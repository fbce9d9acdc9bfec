// Stand-in for Unity's serializer as far as the game relies on it: serializable fields start non-null, and Instantiate copies them, pointing references inside the clone into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// CloneValue shares values nested deeper than this with the original, and
        /// InitializeDefaults leaves them as they are; Unity's own serialization depth limit is 10.
        /// </summary>
        private const int MaxDepth = 7;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly stubAssembly = typeof(Serializer).Assembly;

        /// <summary>The fields Unity would serialize on this type: public or [SerializeField], not static, readonly or [NonSerialized].
        /// Stand-in components keep their state in private fields, so for their own types every instance field counts.</summary>
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool stub = t.Assembly == stubAssembly && typeof(Object).IsAssignableFrom(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsInitOnly) continue;
                    if (!stub && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            var result = list.ToArray();
            fieldCache[type] = result;
            return result;
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            // Element types are checked recursively, so nested containers such as a list of lists
            // or an array of arrays count as serializable here, though Unity does not serialize
            // them.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            // Interface and abstract fields are always skipped, including those marked
            // [SerializeReference], which Unity does serialize.
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            // Any type carrying [Serializable] passes here, including Dictionary, which Unity does
            // not serialize.
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsPlainClass(Type t)
            => t.IsClass && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
               && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        /// <summary>As Unity's serializer leaves a new component: serializable class fields non-null, arrays and lists empty.</summary>
        public static void InitializeDefaults(object obj) => InitializeDefaults(obj, 0);

        private static void InitializeDefaults(object obj, int depth)
        {
            if (depth > MaxDepth) return;
            if (obj is Object && obj.GetType().Assembly == stubAssembly) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(obj);
                if (value == null)
                {
                    if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                    else if (IsPlainClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        value = Activator.CreateInstance(t, true);
                        f.SetValue(obj, value);
                        InitializeDefaults(value, depth + 1);
                    }
                }
                else if (IsPlainClass(t) && t.IsDefined(typeof(SerializableAttribute), false))
                {
                    InitializeDefaults(value, depth + 1);
                }
            }
        }

        public static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map)
        {
            if (source is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, CloneValue(f.GetValue(source), map, 0));
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CloneValue(item, map, depth + 1));
                    return copy;
                }
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > MaxDepth) return value;
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return t.IsValueType ? value : null;
            if (t.IsValueType && !SerializedFields(t).Any(f => !f.FieldType.IsValueType)) return value;
            if (value is ISerializationCallbackReceiver receiver) receiver.OnBeforeSerialize();
            object clone = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
            foreach (var f in SerializedFields(t))
                f.SetValue(clone, CloneValue(f.GetValue(value), map, depth + 1));
            if (clone is ISerializationCallbackReceiver after) after.OnAfterDeserialize();
            return clone;
        }

        /// <summary>Sends OnAfterDeserialize to the object and the serializable values in its fields, as after loading.</summary>
        public static void AfterDeserialize(object obj)
        {
            if (obj is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
        }

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null) return original.CloneAsset();

            var map = new Dictionary<Object, Object>();
            GameObject clone;
            using (Engine.BuildScope())
            {
                clone = CloneHierarchy(sourceGo, map);
                foreach (var pair in map.ToArray())
                {
                    if (!(pair.Key is Component sc) || sc is Transform) continue;
                    var cc = (Component)pair.Value;
                    CopySerializedFields(sc, cc, map);
                    if (sc is Behaviour sb) ((Behaviour)cc).SetEnabledSilently(sb.enabled);
                    AfterDeserialize(cc);
                }
                clone.name = sourceGo.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
                if (clone.activeInHierarchy) Engine.HierarchyActivationChanged(clone, true);
            }
            return original is GameObject ? clone : map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.SetActiveSilently(false);
            map[source] = go;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.CopyLocalState(source.transform);
            map[source.transform] = go.transform;
            go.layer = source.layer;
            go.tag = source.tag;
            foreach (var c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                if (child.isDestroyed) continue;
                var childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
                childCopy.transform.CopyLocalState(child);
            }
            go.SetActiveSilently(source.activeSelf);
            return go;
        }
    }
}
