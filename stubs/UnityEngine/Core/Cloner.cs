// Stand-in for the engine's Instantiate: copies a hierarchy (or a ScriptableObject) with its serialized fields,
// pointing references inside the copy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Type[] Bookkeeping = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform) };

        internal static Object Clone(Object original, Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            if (original is ScriptableObject asset)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                CopyFields(asset, copy, new Dictionary<Object, Object>());
                copy.name = asset.name + "(Clone)";
                copy.Wake();
                return copy;
            }

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyHierarchy(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
            {
                CopyFields(pair.Key, pair.Value, map);
            }

            bool active = root.activeSelf;
            root.SetActiveQuietly(false);
            root.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }

            root.SetActive(active);
            return map[original];
        }

        // What the engine's serializer gives a new component or asset: no null strings, arrays, lists,
        // events or serializable classes in its serialized fields.
        internal static void InitSerialized(object target, int depth = 0)
        {
            for (Type type = target.GetType(); type != null && !Bookkeeping.Contains(type); type = type.BaseType)
            {
                if (type.Assembly == typeof(Cloner).Assembly && !(target is UnityEventBase))
                {
                    continue;
                }

                foreach (FieldInfo field in type.GetFields(EngineLoop.AnyInstance | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (field.GetValue(target) != null || field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }

                    if (fieldType == typeof(string))
                    {
                        field.SetValue(target, "");
                    }
                    else if (fieldType.IsArray)
                    {
                        field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(target, Activator.CreateInstance(fieldType));
                    }
                    else if (depth < 7 && fieldType.IsClass && !fieldType.IsAbstract && fieldType.IsSerializable && !typeof(Object).IsAssignableFrom(fieldType)
                             && !typeof(Delegate).IsAssignableFrom(fieldType) && fieldType.GetConstructor(EngineLoop.AnyInstance, null, Type.EmptyTypes, null) != null)
                    {
                        object value = Activator.CreateInstance(fieldType, true);
                        InitSerialized(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }

        // Serializable classes of the game or the stand-ins are copied by value, as the serializer does.
        private static bool DeepCopied(Type type) =>
            type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace?.StartsWith("System") != true
            && type.GetConstructor(EngineLoop.AnyInstance, null, Type.EmptyTypes, null) != null;

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.SetActiveQuietly(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)clone).enabledFlag = behaviour.enabledFlag;
                }
            }

            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type type = source.GetType(); type != null && !Bookkeeping.Contains(type); type = type.BaseType)
            {
                bool standIn = type.Assembly == typeof(Cloner).Assembly;
                foreach (FieldInfo field in type.GetFields(EngineLoop.AnyInstance | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) || field.IsNotSerialized)
                    {
                        continue;
                    }

                    object value = field.GetValue(source);
                    if (standIn)
                    {
                        if (value == null || value is string || value is Object || value is IList || field.FieldType.IsValueType || DeepCopied(value.GetType()))
                        {
                            field.SetValue(target, Copy(value, map, depth));
                        }
                    }
                    else if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly)
                    {
                        // Any public or [SerializeField] field is copied here, even one of a type
                        // Unity does not serialize, such as a Dictionary or a class without
                        // [Serializable]; such values fall through Copy unchanged, so the copy
                        // shares the same instance with the original, whereas Unity leaves that
                        // field of the copy as its constructor and initializers set it.
                        field.SetValue(target, Copy(value, map, depth));
                    }
                }
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object reference:
                    return map.TryGetValue(reference, out Object mapped) ? mapped : reference;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Copy(array.GetValue(i), map, depth), i);
                    }

                    return newArray;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(Copy(item, map, depth));
                    }

                    return newList;
            }

            Type type = value.GetType();
            if (DeepCopied(type) && depth < 10)
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }

            return value;
        }
    }
}
