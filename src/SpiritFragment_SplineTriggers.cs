/*
 * Holds read-only references to a spline follower and a spirit fragment.
 */
using Dreamteck.Splines;
using Sirenix.OdinInspector;
using UnityEngine;

public class SpiritFragment_SplineTriggers : MonoBehaviour
{
    [ReadOnly]
    public SplineFollower follower;
    [ReadOnly]
    public SpiritFragment _spiritFragment;
}
