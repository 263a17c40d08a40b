// Stand-in for Unity's RectTransform members: working replacement, anchored layout math on top of the core Transform
// (anchoredPosition is the local position relative to the anchors; rect from sizeDelta and the parent's rect).
using System;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100f, 100f);

        RectTransform ParentRect => parent as RectTransform;
        Vector2 AnchorReference()
        {
            var p = ParentRect;
            if (p == null) return Vector2.zero;
            Rect r = p.rect;
            var a = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
        }

        public Vector2 anchoredPosition
        {
            get { var lp = localPosition; var a = AnchorReference(); return new Vector2(lp.x - a.x, lp.y - a.y); }
            set { var a = AnchorReference(); localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z); }
        }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Rect rect
        {
            get
            {
                Vector2 size = m_SizeDelta;
                var p = ParentRect;
                if (p != null)
                {
                    var ps = p.rect.size;
                    size = new Vector2(size.x + ps.x * (m_AnchorMax.x - m_AnchorMin.x), size.y + ps.y * (m_AnchorMax.y - m_AnchorMin.y));
                }
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>
        /// A null or shorter array throws here (and so does GetWorldCorners), where Unity logs an
        /// error and returns without writing any corners.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        // World-space rectangle on the XY plane (screen space for an overlay canvas): used by the UI raycaster.
        internal bool ContainsWorldPoint(Vector2 point)
        {
            var local = InverseTransformPoint(new Vector3(point.x, point.y, position.z));
            return rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
