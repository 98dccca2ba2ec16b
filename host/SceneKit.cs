using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// What a scene file does in Unity, as code: makes objects, adds components and sets the
    /// serialized values (private ones too, as the inspector does).
    /// </summary>
    public static class SceneKit
    {
        /// <summary>A scene object, under parent when one is given.</summary>
        public static GameObject Obj(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            Place(go, parent, active);
            return go;
        }

        /// <summary>A UI object (RectTransform), under parent when one is given.</summary>
        public static GameObject UI(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            Place(go, parent, active);
            return go;
        }

        /// <summary>A UI child carrying a component of type T, returned.</summary>
        public static T UI<T>(string name, GameObject parent) where T : Component
        {
            return UI(name, parent).AddComponent<T>();
        }

        /// <summary>An asset outside the scene that Instantiate copies.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = Engine.NewPrefab(name);
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        /// <summary>Adds a component named by its full type name (for the game's internal classes).</summary>
        public static Component Add(GameObject go, string typeName)
        {
            return go.AddComponent(GameType(typeName));
        }

        /// <summary>A type of the game assembly by full name.</summary>
        public static Type GameType(string typeName)
        {
            return typeof(ProjectParadise.GameManager).Assembly.GetType(typeName, true);
        }

        /// <summary>
        /// Sets a serialized value: a field or property named member (exactly, or with a leading
        /// underscore, or ignoring case and underscores) on the object's type or its bases.
        /// </summary>
        public static T Set<T>(T target, string member, object value)
        {
            Type type = target.GetType();
            MemberInfo m = Find(type, member);
            if (m == null)
            {
                throw new MissingMemberException(type.Name, member);
            }
            if (m is FieldInfo f)
            {
                f.SetValue(target, value);
            }
            else
            {
                ((PropertyInfo)m).SetValue(target, value, null);
            }
            return target;
        }

        /// <summary>Reads a field or property found as Set finds it.</summary>
        public static object Get(object target, string member)
        {
            MemberInfo m = Find(target.GetType(), member);
            if (m == null)
            {
                throw new MissingMemberException(target.GetType().Name, member);
            }
            return m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target, null);
        }

        private static MemberInfo Find(Type type, string member)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            string loose = Loose(member);
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo[] all = t.GetFields(flags).Cast<MemberInfo>()
                    .Concat(t.GetProperties(flags).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
                    .ToArray();
                MemberInfo m = all.FirstOrDefault(x => x.Name == member)
                    ?? all.FirstOrDefault(x => x.Name == "_" + member)
                    ?? all.FirstOrDefault(x => x is FieldInfo && Loose(x.Name) == loose)
                    ?? all.FirstOrDefault(x => Loose(x.Name) == loose);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        private static string Loose(string name)
        {
            return name.Replace("_", string.Empty).ToLowerInvariant();
        }

        private static void Place(GameObject go, GameObject parent, bool active)
        {
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            if (!active)
            {
                go.SetActive(false);
            }
        }
    }
}
