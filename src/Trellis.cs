/*
 * Gives three direction vectors, Normal, Right and Up, each picked in the inspector as one of the
 * transform's six signed axes in world space, and draws them as gizmo lines when selected. Each
 * property recomputes from the current transform on every read, so the vectors follow the object's
 * rotation.
 */
using UnityEngine;

public class Trellis : MonoBehaviour
{
    /// <summary>
    /// Nothing forces these three choices to be distinct or perpendicular; two of them can name the
    /// same axis.
    /// </summary>
    [UnityEngine.SerializeField] private LocalAxis targetAxisNormal;
    [UnityEngine.SerializeField] private LocalAxis targetAxisRight;
    [UnityEngine.SerializeField] private LocalAxis targetAxisUp;

    /// <summary>
    /// Unity stores enum fields by value, so reordering these members changes the axes of existing
    /// objects.
    /// </summary>
    private enum LocalAxis
    {
        left,
        right,
        forward,
        backward,
        up,
        down
    }

    [UnityEngine.HideInInspector]
    public Vector3 Normal { get { return GetNormalFromAxis(); } }
    [UnityEngine.HideInInspector]
    public Vector3 Right { get { return GetRightFromAxis(); } }
    [UnityEngine.HideInInspector]
    public Vector3 Up { get { return GetUpFromAxis(); } }

    /// <summary>
    /// Unity calls this in the editor only while the object is selected. It draws the three vectors
    /// as one-unit lines: cyan for Normal, red for Right and green for Up.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, transform.position + Normal * 1f);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + Right * 1f);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(transform.position, transform.position + Up * 1f);
    }

    /// <summary>
    /// Negating a transform axis gives the opposite world direction. For example, backward returns
    /// minus transform.forward. The default is reached only for values outside the enum and falls
    /// back to forward.
    /// </summary>
    public Vector3 GetNormalFromAxis()
    {
        switch (targetAxisNormal)
        {
            case LocalAxis.left:
                return -transform.right;
            case LocalAxis.right:
                return transform.right;
            case LocalAxis.forward:
                return transform.forward;
            case LocalAxis.backward:
                return -transform.forward;
            case LocalAxis.up:
                return transform.up;
            case LocalAxis.down:
                return -transform.up;
            default:
                return transform.forward;
        }
    }

    public Vector3 GetRightFromAxis()
    {
        switch (targetAxisRight)
        {
            case LocalAxis.left:
                return -transform.right;
            case LocalAxis.right:
                return transform.right;
            case LocalAxis.forward:
                return transform.forward;
            case LocalAxis.backward:
                return -transform.forward;
            case LocalAxis.up:
                return transform.up;
            case LocalAxis.down:
                return -transform.up;
            default:
                // Like the normal lookup, this falls back to the natural axis, right, for values
                // outside the enum.
                return transform.right;
        }
    }

    public Vector3 GetUpFromAxis()
    {
        switch (targetAxisUp)
        {
            case LocalAxis.left:
                return -transform.right;
            case LocalAxis.right:
                return transform.right;
            case LocalAxis.forward:
                return transform.forward;
            case LocalAxis.backward:
                return -transform.forward;
            case LocalAxis.up:
                return transform.up;
            case LocalAxis.down:
                return -transform.up;
            default:
                // The fallback here is up, matching the property name.
                return transform.up;
        }
    }
}
