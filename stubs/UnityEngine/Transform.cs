// Stand-in for the Unity engine (Transform, RectTransform): a real hierarchy of positions, rotations and scales.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp; Quaternion lr = Quaternion.identity; Vector3 ls = Vector3.one;

        internal virtual void CopyFrom(Transform other)
        {
            lp = other.lp; lr = other.lr; ls = other.ls; parentT = other.parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(other)] = this;
            children.AddRange(other.children);
            foreach (var c in children) c.parentT = this;
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// hasChanged is a plain flag in this stub and nothing sets it when the transform moves,
        /// unlike Unity, which sets it to true on any change of position, rotation or scale.
        /// </summary>
        public bool hasChanged { get; set; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position; Quaternion wr = rotation; Vector3 wsc = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (p != null) gameObject.sceneHandle = p.gameObject.sceneHandle;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(ps.x != 0 ? wsc.x / ps.x : wsc.x, ps.y != 0 ? wsc.y / ps.y : wsc.y, ps.z != 0 ? wsc.z / ps.z : wsc.z);
            }
            if (wasActive != gameObject.activeInHierarchy) Runtime.ActiveChanged(gameObject, !wasActive);
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root object gives 0 here and SetSiblingIndex on a root does nothing, unlike Unity,
        /// which orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);
        public void SetSiblingIndex(int index) { if (parentT == null) return; parentT.children.Remove(this); parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null); }
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                cur = cur.children.FirstOrDefault(c => c.gameObject.name == part);
                if (cur == null) return null;
            }
            return cur;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>
        /// The point is scaled by lossyScale and then rotated, so under a rotated parent with
        /// non-uniform scale the result can differ from Unity's, which applies each parent's full
        /// matrix.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(s.x != 0 ? v.x / s.x : v.x, s.y != 0 ? v.y / s.y : v.y, s.z != 0 ? v.z / s.z : v.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.World ? t : TransformDirection(t);
        public void Translate(Vector3 t, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(t) : t;
        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 euler, Space relativeTo)
        {
            var q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// anchoredPosition is localPosition as it stands, unlike Unity, where the two differ
        /// whenever the anchors' reference point is not at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        Vector2 ParentSize => parentT is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
        public Rect rect
        {
            get
            {
                var size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var s = sizeDelta; var ps = ParentSize;
            if (axis == Axis.Horizontal) s.x = size - (anchorMax.x - anchorMin.x) * ps.x; else s.y = size - (anchorMax.y - anchorMin.y) * ps.y;
            sizeDelta = s;
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
    }
}
