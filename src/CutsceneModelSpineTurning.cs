/*
 * Turns two spine bones and the head about their Y axis by weighted shares of one angle, in edit
 * mode as well as play mode. The "get rotations" button stores each bone's rest local rotation.
 * While doTurningSpine is set, LateUpdate rebuilds each bone from that stored pose every frame, so
 * the turns never build up over frames.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using InControl;

[ExecuteAlways]
[ExecuteInEditMode]
public class CutsceneModelSpineTurning : MonoBehaviour
{
    [BoxGroup("ANIM")]
    [Range(-1, 1)]
    public float T2;
    [BoxGroup("ANIM")]
    [Range(-1, 1)]
    public float T3;
    [BoxGroup("ANIM")]
    [Range(-1, 1)]
    public float THead;


    [TitleAttribute("SpineBend")]
    public float smoothSpineRotation = 5;
    [Range(0, 10f)]
    public float SpineBendIntensity = 1.5f;
    public float MaxTurnAngle = 180;
    [BoxGroup("ANIM")]
    public float angle = 180;

    public Transform Spine2;
    public Transform Spine3;
    public Transform Head;

    [TitleAttribute("debug values")]
    [ReadOnly]
    public float targetAngle;

    public Quaternion initSpine2Rot;
    public Quaternion initSpine3Rot;
    public Quaternion initHeadRot;


    public bool doTurningSpine;
    [Button("get rotations")]
    void GetInitRotation()
    {
        initSpine2Rot = Spine2.localRotation;
        initSpine3Rot = Spine3.localRotation;
        initHeadRot = Head.localRotation;
    }

    [Button("reset rotations")]
    void resetRotation()
    {
        Spine2.localRotation = initSpine2Rot;
        Spine3.localRotation = initSpine3Rot;
        Head.localRotation = initHeadRot;
    }

    public void LateUpdate()
    {
        if (doTurningSpine)
        {
            targetAngle = angle;
            // Each weight scales the shared angle: with angle 180 and T2 0.5, Spine2 yaws 90
            // degrees, and a weight of -1 turns it the other way.
            Quaternion c1 = Quaternion.Euler(0, targetAngle * T2, 0);
            Quaternion c2 = Quaternion.Euler(0, targetAngle * T3, 0);
            Quaternion c3 = Quaternion.Euler(0, targetAngle * THead, 0);

            Spine2.localRotation = c1 * (initSpine2Rot);
            Spine3.localRotation = c2 * (initSpine3Rot);
            // The head's offset is on the right, so it turns about the head's own rest axes, while
            // the spine offsets on the left turn about the parent's Y axis.
            Head.localRotation = (initHeadRot * (c3));
        }
    }
}
