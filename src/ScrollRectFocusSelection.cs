using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls a ScrollRect so that a selected item sits in the middle of the view, as far as the
/// content's ends allow, so keyboard and gamepad selection never leaves the view.
/// </summary>
public class ScrollRectFocusSelection : MonoBehaviour
{
    public ScrollRect mScrollRect;

    private readonly Vector3[] _corners = new Vector3[4];

    private void Awake()
    {
        if (mScrollRect == null)
        {
            mScrollRect = GetComponent<ScrollRect>();
        }
    }

    /// <summary>
    /// Moves the content on the scroll rect's enabled axes only, and stops any inertia that would
    /// carry it on. The content never uncovers the view, so items near an end stop short of the
    /// middle; content smaller than the view stays put.
    /// </summary>
    public void CenterOnItem(RectTransform item)
    {
        RectTransform content = mScrollRect.content;
        RectTransform view = mScrollRect.viewport != null ? mScrollRect.viewport : (RectTransform)mScrollRect.transform;

        Rect viewRect = view.rect;
        Rect itemRect = RectIn(view, item);
        Rect contentRect = RectIn(view, content);

        Vector2 shift = viewRect.center - itemRect.center;
        shift.x = mScrollRect.horizontal ? ClampShift(shift.x, contentRect.xMin, contentRect.xMax, viewRect.xMin, viewRect.xMax) : 0f;
        shift.y = mScrollRect.vertical ? ClampShift(shift.y, contentRect.yMin, contentRect.yMax, viewRect.yMin, viewRect.yMax) : 0f;

        mScrollRect.StopMovement();
        content.position += view.TransformVector(new Vector3(shift.x, shift.y, 0f));
    }

    /// <summary>
    /// Limits a shift of the content along one axis so it still covers the view from end to end.
    /// </summary>
    private static float ClampShift(float shift, float contentMin, float contentMax, float viewMin, float viewMax)
    {
        if (contentMax - contentMin <= viewMax - viewMin)
        {
            return 0f;
        }
        return Mathf.Clamp(shift, viewMax - contentMax, viewMin - contentMin);
    }

    /// <summary>
    /// The rectangle a RectTransform covers, in the local space of another.
    /// </summary>
    private Rect RectIn(RectTransform space, RectTransform target)
    {
        target.GetWorldCorners(_corners);
        Vector2 min = space.InverseTransformPoint(_corners[0]);
        Vector2 max = min;
        for (int i = 1; i < 4; i++)
        {
            Vector2 corner = space.InverseTransformPoint(_corners[i]);
            min = Vector2.Min(min, corner);
            max = Vector2.Max(max, corner);
        }
        return new Rect(min, max - min);
    }
}
