// Stands in for what Unity's serialization does at run time: Instantiate's deep copy of an object tree, and
// the filling of serialized fields that a scene would have set (the scenes are missing). Plain stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>Not Unity API: which fields Unity serializes.</summary>
    internal static class Serialized
    {
        internal const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Types of the engine stand-in itself (their state is all copied, never filled).</summary>
        internal static bool IsStandIn(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
        }

        internal static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        internal static bool IsField(FieldInfo f)
        {
            return !f.IsLiteral && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        /// <summary>A plain class Unity serializes inline ([Serializable], not a .NET collection).</summary>
        internal static bool IsPlainSerializable(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
                && (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServices.GetUninitializedObject(t);
        }
    }

    /// <summary>Not Unity API: Instantiate's copy of a GameObject tree (or of an asset).</summary>
    internal static class Copier
    {
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // MemberwiseClone leaves the copy sharing arrays, lists and other reference fields
                // with the original, unlike Unity, which copies an asset's serialized data into
                // the clone.
                Object clone = original.CloneObject();
                clone.name = original.name + "(Clone)";
                return clone;
            }
            var map = new Dictionary<Object, Object>();
            var created = new List<Component>();
            var sources = new List<Component>();
            GameObject copy = CloneTree(source, map, created, sources);
            copy.name = source.name + "(Clone)";
            for (int i = 0; i < created.Count; i++)
            {
                CopyFields(sources[i], created[i], created[i].GetType(), map, 0);
            }
            if (position.HasValue)
            {
                copy._transform.position = position.Value;
                copy._transform.rotation = rotation.Value;
            }
            foreach (Component c in created)
            {
                Lifecycle.Register(c);
            }
            Lifecycle.AddedBatch(created);
            return original is GameObject ? copy : map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<Component> created, List<Component> sources)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            go._activeSelf = source._activeSelf;
            if (source._transform is RectTransform)
            {
                Transform.MakeRect(go);
            }
            go._transform.CopyFrom(source._transform);
            map[source] = go;
            map[source._transform] = go._transform;
            foreach (Component c in source._components.ToList())
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc._gameObject = go;
                if (c is Behaviour b)
                {
                    ((Behaviour)nc)._enabled = b._enabled;
                }
                go._components.Add(nc);
                map[c] = nc;
                created.Add(nc);
                sources.Add(c);
            }
            foreach (Transform child in source._transform._children.ToList())
            {
                GameObject cc = CloneTree(child._gameObject, map, created, sources);
                cc._transform._parent = go._transform;
                go._transform._children.Add(cc._transform);
            }
            return go;
        }

        /// <summary>Copies the serialized fields (every field of a stand-in type), pointing references inside the tree into the copy.</summary>
        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; !Serialized.IsEngineBase(t); t = t.BaseType)
            {
                bool standIn = Serialized.IsStandIn(t);
                foreach (FieldInfo f in t.GetFields(Serialized.Declared))
                {
                    if (f.IsLiteral || (!standIn && !Serialized.IsField(f)))
                    {
                        continue;
                    }
                    if (TryCopy(f.GetValue(from), map, depth, out object value))
                    {
                        f.SetValue(to, value);
                    }
                }
            }
        }

        private static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // A null field is not written, so the copy keeps what its constructor set; Unity
            // instead gives a null field of an inline serializable class a new instance.
            if (value == null || value is Delegate)
            {
                return false;
            }
            Type t = value.GetType();
            if (value is Object o)
            {
                copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            if (t.IsValueType || value is string)
            {
                return true;
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopy(array.GetValue(i), map, depth, out object item))
                    {
                        result.SetValue(item, i);
                    }
                }
                copy = result;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var result = (IList)Activator.CreateInstance(t);
                foreach (object element in (IList)value)
                {
                    if (TryCopy(element, map, depth, out object item))
                    {
                        result.Add(item);
                    }
                }
                copy = result;
                return true;
            }
            // Nesting of inline classes stops after eight levels here, while Unity's own
            // serialization depth limit is ten.
            if (Serialized.IsPlainSerializable(t) && depth < 8)
            {
                copy = Serialized.New(t);
                CopyFields(value, copy, t, map, depth + 1);
                return true;
            }
            return false;
        }
    }

    /// <summary>Not Unity API: fills the serialized fields a scene would have set (the scene's one object of a component's
    /// type or a blank child, a blank asset, an empty array or list).</summary>
    internal static class FieldFiller
    {
        private const int MaxObjectDepth = 3;
        private const int MaxPlainDepth = 6;

        /// <summary>Fills the still-null serialized fields of a live component of the game (once).</summary>
        internal static void Fill(Component c)
        {
            if (c._filled)
            {
                return;
            }
            c._filled = true;
            if (!Serialized.IsStandIn(c.GetType()))
            {
                FillFields(c, c.GetType(), c, c._fillDepth);
            }
        }

        /// <summary>Makes the empty lists, arrays and inline classes of an object made outside a scene (no objects).</summary>
        internal static void FillPlain(object target, int depth)
        {
            FillFields(target, target.GetType(), null, depth);
        }

        private static void FillFields(object target, Type type, Component owner, int depth)
        {
            for (Type t = type; !Serialized.IsEngineBase(t) && !Serialized.IsStandIn(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Serialized.Declared))
                {
                    if (Serialized.IsField(f) && f.GetValue(target) == null)
                    {
                        object value = Make(f.FieldType, f.Name, owner, depth);
                        if (value != null)
                        {
                            f.SetValue(target, value);
                        }
                    }
                }
            }
        }

        private static object Make(Type type, string name, Component owner, int depth)
        {
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (Serialized.IsPlainSerializable(type))
            {
                if (depth >= MaxPlainDepth)
                {
                    return null;
                }
                object plain = Serialized.New(type);
                FillFields(plain, type, null, depth + 1);
                return plain;
            }
            // Beyond arrays, lists and inline classes, only fields holding engine objects get a
            // value, and only when there is an owning component; Unity leaves an unassigned
            // reference null, while this stub makes one up.
            if (!typeof(Object).IsAssignableFrom(type) || owner == null || depth >= MaxObjectDepth)
            {
                return null;
            }
            if (type == typeof(GameObject))
            {
                return BlankChild(owner, name);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return MakeComponent(type, name, owner, depth);
            }
            if (type.IsAbstract || type == typeof(Object))
            {
                return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            var asset = (Object)Serialized.New(type);
            asset.name = name;
            return asset;
        }

        /// <summary>A game component: the scene's one object of that type if there is exactly one; else (and for
        /// the engine's own types: Text, Image, Transform...) a new blank child carrying it.</summary>
        private static Component MakeComponent(Type type, string name, Component owner, int depth)
        {
            if (!Serialized.IsStandIn(type))
            {
                List<Object> found = Engine.FindObjects(type, true).Where(o => !((Component)o)._gameObject._blank).Take(2).ToList();
                if (found.Count == 1)
                {
                    return (Component)found[0];
                }
            }
            if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
            {
                return null;
            }
            GameObject go = BlankChild(owner, name);
            if (type == typeof(Transform))
            {
                return go.transform;
            }
            int saved = Lifecycle._newDepth;
            Lifecycle._newDepth = depth + 1;
            Component c = go.AddComponent(type);
            Lifecycle._newDepth = saved;
            return c;
        }

        /// <summary>A new child named by the field (leading underscores left out); under a UI object, a UI object.</summary>
        private static GameObject BlankChild(Component owner, string name)
        {
            // Unity never creates objects to fill a field; here each unset GameObject or
            // non-shared component reference adds a new child under the owner, named by the field.
            var go = new GameObject(name.TrimStart('_')) { _blank = true };
            if (owner.transform is RectTransform)
            {
                Transform.MakeRect(go);
            }
            go._transform.SetParent(owner.transform, false);
            return go;
        }
    }
}
