/*
 * Points a SplineFollower at a chosen spline with a chosen wrap mode.
 */
using Dreamteck.Splines;
using UnityEngine;

public class AssignNewSplineComputer : MonoBehaviour
{
    public SplineFollower follower;
    public SplineFollower.Wrap targetWrap = SplineFollower.Wrap.Loop;


    public SplineComputer targetSpline;


    void OnValidate()
    {
        // Replaces any assigned follower with the one on this object whenever the inspector
        // validates.
        follower = GetComponent<SplineFollower>();


    }

    public void _AssignSplineToFollower()
    {
        // Sets the start-position and wrap options before swapping in targetSpline.
        follower.autoStartPosition = true;
        follower.wrapMode = targetWrap;
        follower.spline = targetSpline;

    }



}
