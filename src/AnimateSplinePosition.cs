/*
 * Places this object at a point along a spline each frame, in the editor as well as in play mode.
 */
using Dreamteck.Splines;
using UnityEngine;

[ExecuteInEditMode]
public class AnimateSplinePosition : MonoBehaviour
{
    public float percent;
    public SplineComputer currentSpline;

    private void Update()
    {
        // Falls back to a SplineComputer on the same object when none is assigned.
        if (currentSpline == null)
        {
            currentSpline = GetComponent<SplineComputer>();
        }
        if (currentSpline != null)
        {
            // Out-of-range values are clamped, so a percent of 1.4 gives the spline's end.
            transform.position = currentSpline.EvaluatePosition(Mathf.Clamp01(percent));
        }
    }
}
