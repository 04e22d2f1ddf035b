// Stand-in for the engine's serialization as Instantiate and scene loading use it: public and
// [SerializeField] fields of serializable types are copied, references into the copied tree point at
// the copies, and strings and [Serializable] classes are never null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            bool outer = EngineLoop.loading;
            EngineLoop.loading = true;
            GameObject copy = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation ?? Quaternion.identity;
            }
            EngineLoop.loading = outer;
            if (!outer && copy.activeInHierarchy)
            {
                EngineLoop.ActiveChanged(copy, true);
            }
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components)
            {
                if (!(component is Transform) && !component.destroyed)
                {
                    map[component] = copy.AddComponent(component.GetType());
                }
            }
            foreach (Transform child in source.transform)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>
        /// Gives a scene object's fields the form they would have after loading.
        /// </summary>
        public static void Normalize(Component component)
        {
            CopyFields(component, component, new Dictionary<Object, Object>());
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) || !(field.IsPublic || field.IsDefined(typeof(SerializeField))) || !IsSerializable(field.FieldType))
                    {
                        continue;
                    }
                    field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map));
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                // Jagged arrays such as int[][] count as serializable in this stub, though Unity
                // does not serialize them.
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Nested lists such as List<List<int>> also pass here, unlike Unity, which skips
                // nested containers.
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            if (type.IsValueType && type.Namespace == "UnityEngine")
            {
                return true;
            }
            // Only non-generic [Serializable] classes from the assembly holding Object count in
            // this stub; Unity also takes them from script assemblies and serializes closed
            // generic ones.
            return type.Assembly == typeof(Object).Assembly && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType;
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (type == typeof(string))
            {
                return value ?? "";
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return value is Object obj && map.TryGetValue(obj, out Object mapped) ? mapped : value;
            }
            if (type.IsValueType)
            {
                return value;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array items = (Array)value ?? Array.CreateInstance(element, 0);
                Array copy = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    copy.SetValue(CopyValue(items.GetValue(i), element, map), i);
                }
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                Type element = type.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, element, map));
                }
                return copy;
            }
            // A null field of a [Serializable] class becomes a fresh instance whose own string and
            // class fields stay as constructed, possibly null, whereas Unity fills nested ones
            // too, up to its depth limit.
            object instance = Activator.CreateInstance(type, true);
            if (value != null)
            {
                CopyFields(value, instance, map);
            }
            return instance;
        }
    }
}
