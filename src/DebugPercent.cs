/*
 * When selected in the editor, draws a small white sphere at the given fraction along the spline
 * on this object.
 */
using Dreamteck.Splines;
using UnityEngine;

public class DebugPercent : MonoBehaviour
{
    [Range(0f, 1f)] public float percent;

    private SplineComputer currentSpline;

    private void OnDrawGizmosSelected()
    {
        if (null == currentSpline)
        {
            currentSpline = GetComponent<SplineComputer>();
        }

        Vector3 newPosition = currentSpline.EvaluatePosition(percent);
        Gizmos.color = Color.white;
        Gizmos.DrawSphere(newPosition, 0.05f);
    }
}
