/*
 * Keeps a horizontal aim value clamped to [-1, 1] and maps it to a yaw of up to ConeAngle degrees
 * either side of the object's forward. The aim point, launch direction and end position are all
 * derived from that yaw.
 */
using UnityEngine;
using Sirenix.OdinInspector;
public class InteractableSlingshot : MonoBehaviour {
    public float Force = 2f;
    public Transform AttachPos;
    public Transform AimVisualRoot;
    public float ConeAngle = 45;
    public float Distance = 4;
    public float Height = 1f;

    [ReadOnly]
    public float currentAimDir = 0;
    public GameObject Cam_Slingshot;

    [Range(-1f, 1f)]
    public float debugVal;

    public float turningSpeed = 1f;
    /// <summary>
    /// The input is scaled by frame time and turningSpeed, then clamped. For example, with
    /// ConeAngle 45 an aim of 0.5 turns forward by 22.5 degrees about the up axis.
    /// </summary>
    public void AimSlingshot(float h) {
        currentAimDir += h * Time.deltaTime * turningSpeed;

        currentAimDir = Mathf.Clamp(currentAimDir, -1, 1);
        AimVisualRoot.transform.rotation = Quaternion.LookRotation((Quaternion.AngleAxis(currentAimDir * ConeAngle, Vector3.up) * transform.forward));
        Debug.DrawLine(transform.position, transform.position + (Quaternion.AngleAxis(currentAimDir * ConeAngle, Vector3.up) * transform.forward) * Distance, Color.yellow, 0.1f);
    }

    /// <summary>
    /// Measured from AttachPos, while GetEndPos uses the same offset from this object's own
    /// position.
    /// </summary>
    public Vector3 GetAimPoint() {
        return AttachPos.position + (Quaternion.AngleAxis(currentAimDir * ConeAngle, Vector3.up) * transform.forward) * Distance;
    }

    /// <summary>
    /// Height is added to the Y of the flat unit direction before normalising. A Height of 1 gives
    /// a 45 degree elevation.
    /// </summary>
    public Vector3 GetAimDir() {
        Vector3 dir = (Quaternion.AngleAxis(currentAimDir * ConeAngle, Vector3.up) * transform.forward).normalized;
        dir.y += Height;
        return dir.normalized;
    }

    public Vector3 GetEndPos() {
        return transform.position + (Quaternion.AngleAxis(currentAimDir * ConeAngle, Vector3.up) * transform.forward) * Distance;
    }
}
