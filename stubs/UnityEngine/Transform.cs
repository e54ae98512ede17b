// Stand-in for Unity's Transform and RectTransform: a real parent/child hierarchy with local
// and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void CopyFrom(Transform _other)
        {
            localPosition = _other.localPosition;
            localRotation = _other.localRotation;
            localScale = _other.localScale;
            parentTransform = _other.parentTransform;
            children.AddRange(_other.children);
            if (parentTransform != null)
            {
                int index = parentTransform.children.IndexOf(_other);
                parentTransform.children[index] = this;
            }
            foreach (Transform child in children)
            {
                child.parentTransform = this;
            }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int _index)
        {
            return children[_index];
        }

        public void SetAsFirstSibling()
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
                parentTransform.children.Insert(0, this);
            }
        }

        public void SetParent(Transform _parent)
        {
            SetParent(_parent, true);
        }

        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            if (_parent == parentTransform)
            {
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = _parent;
            if (_parent != null)
            {
                _parent.children.Add(this);
            }
            if (_worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
            }
            bool isActive = gameObject.activeInHierarchy;
            if (!wasActive && isActive)
            {
                Engine.Activated(gameObject);
            }
            else if (wasActive && !isActive)
            {
                Engine.Deactivated(gameObject);
            }
        }

        public Transform Find(string _name)
        {
            if (string.IsNullOrEmpty(_name))
            {
                return this;
            }
            string[] parts = _name.Split(new[] { '/' }, 2);
            foreach (Transform child in children)
            {
                if (child.gameObject.name == parts[0])
                {
                    return parts.Length == 1 ? child : child.Find(parts[1]);
                }
            }
            return null;
        }

        public Transform FindChild(string _name)
        {
            return Find(_name);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        // WORLD SPACE =========================================================================================
        public Vector3 lossyScale
        {
            get
            {
                Vector3 parentScale = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                return Vector3.Scale(parentScale, localScale);
            }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 _point)
        {
            // Scales by lossyScale then rotates, not by a full matrix, so a rotated child under a
            // non-uniformly scaled parent can land elsewhere than in Unity.
            return position + rotation * Vector3.Scale(lossyScale, _point);
        }

        public Vector3 InverseTransformPoint(Vector3 _point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (_point - position);
            Vector3 scale = lossyScale;
            return new Vector3(scale.x == 0 ? 0 : local.x / scale.x, scale.y == 0 ? 0 : local.y / scale.y, scale.z == 0 ? 0 : local.z / scale.z);
        }

        public void Rotate(Vector3 _euler)
        {
            localRotation = localRotation * Quaternion.Euler(_euler);
        }

        public void Rotate(float _x, float _y, float _z)
        {
            Rotate(new Vector3(_x, _y, _z));
        }

        public void Rotate(Vector3 _axis, float _angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(_angle, _axis);
        }

        public void LookAt(Vector3 _target)
        {
            Vector3 dir = _target - position;
            if (dir.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(dir);
            }
        }

        public void LookAt(Transform _target)
        {
            LookAt(_target.position);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            // No anchors here: this is local x and y, while Unity measures from the anchor
            // reference point, so they agree only when that point is the parent's pivot.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            // Size is sizeDelta alone; Unity adds the anchors' span of the parent, so this matches
            // only when the anchors coincide.
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }
    }
}
