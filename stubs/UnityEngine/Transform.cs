// Stand-in for Unity's Transform and RectTransform: a hierarchy with local position and scale;
// world position is parent position + parent scale x local position (rotation is kept, not applied).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 m_localPosition;
        Vector3 m_localScale = Vector3.one;

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }

        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.position + Vector3.Scale(m_parent.lossyScale, m_localPosition); }
            set { m_localPosition = m_parent == null ? value : Vector3.Divide(value - m_parent.position, m_parent.lossyScale); }
        }

        /// <summary>
        /// Empty in this stub, unlike Unity, which rotates the transform.
        /// </summary>
        public void Rotate(float x, float y, float z) { }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position, scale = lossyScale;
            SetParentInternal(parent);
            if (worldPositionStays)
            {
                position = world;
                m_localScale = parent == null ? scale : Vector3.Divide(scale, parent.lossyScale);
            }
            gameObject.RefreshActive();
        }

        internal void SetParentInternal(Transform parent)
        {
            if (m_parent != null)
            {
                m_parent.children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, unlike Unity, which reorders root objects
            // within the scene.
            if (m_parent != null)
            {
                m_parent.children.Remove(this);
                m_parent.children.Insert(Math.Min(index, m_parent.children.Count), this);
            }
        }

        /// <summary>Finds a child by name, or a descendant by a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_sizeDelta = new Vector2(100, 100);

        /// <summary>Position relative to the anchors; here the anchors sit at the parent's pivot.</summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

        /// <summary>
        /// Assumes a centred pivot; Unity computes the rect from the actual pivot.
        /// </summary>
        public Rect rect => new Rect(-m_sizeDelta.x / 2, -m_sizeDelta.y / 2, m_sizeDelta.x, m_sizeDelta.y);
    }
}
