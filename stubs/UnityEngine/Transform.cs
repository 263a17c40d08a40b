// Stand-in for Unity's Transform: working replacement, hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public partial class Transform : Component, IEnumerable
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public bool hasChanged { get; set; }
        public Vector3 localPosition { get => localPos; set { localPos = value; hasChanged = true; } }
        public Quaternion localRotation { get => localRot; set { localRot = value.normalized; hasChanged = true; } }
        public Vector3 localScale { get => localScl; set { localScl = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTr == null ? localPos : parentTr.TransformPoint(localPos);
            set => localPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTr == null ? localRot : parentTr.rotation * localRot;
            set => localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale; var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);

        public void Rotate(Vector3 euler, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = localRot * q; else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) { if (target) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get => parentTr; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            // Only parenting a transform to itself is refused here, and silently; Unity also
            // refuses a new parent that lies below this transform in its own hierarchy.
            if (p == this) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = go.activeInHierarchy;
            parentTr?.children.Remove(this);
            parentTr = p;
            if (p != null) { p.children.Add(this); go.MoveToScene(p.go.sceneHandle); }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            bool nowActive = go.activeInHierarchy;
            if (wasActive != nowActive) Engine.PropagateActive(go, nowActive);
        }
        public Transform root { get { var t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public Transform Find(string n)
        {
            if (string.IsNullOrEmpty(n)) return this;
            var parts = n.Split(new[] { '/' }, 2);
            foreach (var c in children)
                if (c.name == parts[0]) { var r = parts.Length == 1 ? c : c.Find(parts[1]); if (r != null) return r; }
            return null;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentTr) if (t == p) return true; return false; }
        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, while Unity also reorders root objects within
            // their scene.
            if (parentTr == null) return;
            parentTr.children.Remove(this);
            parentTr.children.Insert(Mathf.Clamp(index, 0, parentTr.children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        internal static Transform Replace(Transform old, Transform fresh)
        {
            fresh.go = old.go; fresh.localPos = old.localPos; fresh.localRot = old.localRot; fresh.localScl = old.localScl;
            fresh.parentTr = old.parentTr;
            if (old.parentTr != null) old.parentTr.children[old.parentTr.children.IndexOf(old)] = fresh;
            foreach (var c in old.children) { c.parentTr = fresh; fresh.children.Add(c); }
            var list = old.go.components; list[list.IndexOf(old)] = fresh;
            old.destroyed = true;
            return fresh;
        }
    }

    public partial class RectTransform : Transform { }
}
