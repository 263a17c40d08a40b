/*
 * Makes one spline control point follow point0 while dynamic mode is on, both in play mode and in
 * the editor. StartDynamic shows PhoneViz under the given parent and switches the spline to
 * LateUpdate updating. StopDynamic reverses both changes, and Start calls it so the object begins
 * stopped.
 */
using UnityEngine;
using Dreamteck.Splines;

[ExecuteAlways]
[ExecuteInEditMode]
public class SplineAnimatePoint : MonoBehaviour
{
    public bool doUpdate = true;
    public SplineComputer spline;
    public Transform point0;
    public Transform PhoneViz;
    public int targetPoint;

    public void Start()
    {
        StopDynamic();
    }

    public void StartDynamic(Transform parent)
    {
        if(PhoneViz != null)
        {
            PhoneViz.gameObject.SetActive(true);
            PhoneViz.transform.parent = parent;
            // Zeroing the local pose after reparenting snaps PhoneViz exactly onto the new parent.
            PhoneViz.transform.localPosition = Vector3.zero;
            PhoneViz.transform.localRotation = Quaternion.identity;
        }

        spline.updateMode = SplineComputer.UpdateMode.LateUpdate;
        doUpdate = true;
    }

    public void StopDynamic()
    {
        spline.updateMode = SplineComputer.UpdateMode.None;
        doUpdate = false;
        if(PhoneViz != null)
        {
            PhoneViz.transform.parent = null;
            PhoneViz.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Writes point index targetPoint in world space at point0's position, passing point0's
        // downward direction (-up) as the second vector.
        if(doUpdate)
            spline.SetPoint(targetPoint, new SplinePoint(point0.position, -point0.transform.up), SplineComputer.Space.World);
    }

}
