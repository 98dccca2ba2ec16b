// Stands in for UnityEngine.GameObject. Plain stand-in: holds components, a Transform, an active flag and a tag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Whether SendMessage reports a missing receiver.</summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    /// <summary>An object of the scene (or of a prefab) carrying components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _prefab;
        internal bool _keep;
        internal bool _blank;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            _prefab = prefab;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            Engine.Register(this);
        }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when a tag not defined
        /// in the project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>True for objects in the running scene (not destroyed, not part of a prefab).</summary>
        internal bool IsLive => !_destroyed && !_prefab;

        public void SetActive(bool value)
        {
            if (value == _activeSelf)
            {
                return;
            }
            if (!value)
            {
                bool was = activeInHierarchy;
                if (was && IsLive)
                {
                    Lifecycle.Deactivate(this);
                }
                _activeSelf = false;
            }
            else
            {
                _activeSelf = true;
                if (activeInHierarchy && IsLive)
                {
                    Lifecycle.Activate(this);
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the one type this stub's RequireComponent holds is added; Unity's attribute
                // can name up to three required types.
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                {
                    AddComponent(req.m_Type0);
                }
            }
            if (componentType == typeof(RectTransform))
            {
                return _transform as RectTransform ?? Transform.MakeRect(this);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            Lifecycle.Added(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return _components.Where(c => !c._destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go._transform._children.ToList())
            {
                Collect(child._gameObject, includeInactive, found);
            }
        }

        /// <summary>Calls the named method (any visibility, 0 or 1 argument) on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// This stub calls receivers even when the object is inactive, unlike Unity, which sends no
        /// messages to inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (MonoBehaviour mb in _components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo m = Lifecycle.FindMethod(mb.GetType(), methodName);
                if (m == null)
                {
                    continue;
                }
                found = true;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
                Engine.Guard(() => m.Invoke(mb, args));
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
            {
                Engine.ReportError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>Finds an active object by name, or by a path "a/b" from a root object.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in Engine.LiveObjects().Where(g => g._transform._parent == null && g.name == parts[0] && g._activeSelf))
                {
                    Transform t = root._transform.Find(parts[1]);
                    if (t != null && t._gameObject.activeInHierarchy)
                    {
                        return t._gameObject;
                    }
                }
                return null;
            }
            return Engine.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
