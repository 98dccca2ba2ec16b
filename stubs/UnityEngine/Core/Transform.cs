// Stands in for UnityEngine.Transform, RectTransform and Space. Plain stand-in with real hierarchy math:
// local position/rotation/scale, world values through the parents, sibling order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Space for Rotate and Translate.</summary>
    public enum Space
    {
        World = 0,
        Self = 1
    }

    /// <summary>Position, rotation, scale and place in the hierarchy of a GameObject.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition = Vector3.zero;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        /// <summary>
        /// Multiplies the local scales axis by axis up the chain and ignores every rotation, so
        /// under a rotated child of an unevenly scaled parent it differs from Unity, whose
        /// lossyScale comes from the world matrix and changes with those rotations.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent != null)
                {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount => _children.Count;

        public Vector3 TransformPoint(Vector3 p)
        {
            // Applies the whole chain's scale before the world rotation, which matches Unity's
            // matrix only while no rotated level sits under an unevenly scaled one. For a rotated
            // child of a parent scaled (2, 1, 1), Unity stretches along the parent's x axis and
            // this stretches along the child's.
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>Moves under the new parent (appended last); keeps the world position, rotation and scale when asked.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent)
            {
                return;
            }
            GameObject go = _gameObject;
            bool prefabAfter = parent != null ? parent._gameObject._prefab : go._prefab;
            bool wasActive = go.IsLive && go.activeInHierarchy;
            bool willBeActive = !prefabAfter && go._activeSelf && (parent == null || parent._gameObject.activeInHierarchy);
            if (wasActive && !willBeActive)
            {
                Lifecycle.Deactivate(go);
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (prefabAfter != go._prefab)
            {
                SetPrefab(this, prefabAfter);
            }
            if (!wasActive && willBeActive)
            {
                Lifecycle.Activate(go);
            }
        }

        private static void SetPrefab(Transform t, bool prefab)
        {
            t._gameObject._prefab = prefab;
            foreach (Transform child in t._children)
            {
                SetPrefab(child, prefab);
            }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws ArgumentOutOfRangeException from the list here, while
            // Unity throws its own out-of-bounds exception.
            return _children[index];
        }

        /// <summary>Finds a direct child by name, or a descendant by a path "a/b".</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                current = current._children.FirstOrDefault(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, while Unity reorders it among the scene's
            // root objects.
            if (_parent == null)
            {
                return;
            }
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z), Space.Self);
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                _localRotation = _localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        /// <summary>Walks the children by index, as Unity does (moving a child away while walking skips the next one).</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                yield return _children[i];
            }
        }

        /// <summary>Swaps the plain Transform of an object for a RectTransform, keeping its place and values.</summary>
        internal static RectTransform MakeRect(GameObject go)
        {
            Transform old = go._transform;
            var rect = new RectTransform { _gameObject = go };
            rect.CopyFrom(old);
            rect._parent = old._parent;
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = rect;
            }
            rect._children.AddRange(old._children);
            foreach (Transform child in rect._children)
            {
                child._parent = rect;
            }
            old._children.Clear();
            go._components[go._components.IndexOf(old)] = rect;
            go._transform = rect;
            old._destroyed = true;
            return rect;
        }

        internal virtual void CopyFrom(Transform other)
        {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }
    }

    /// <summary>The Transform of a UI object: size and anchors inside the parent's rectangle.</summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>The rectangle in local space: the parent's size spread by the anchors, plus sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                Rect parentRect = _parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * parentRect.width;
                float h = sizeDelta.y + (anchorMax.y - anchorMin.y) * parentRect.height;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                sizeDelta = r.sizeDelta;
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
            }
        }
    }
}
