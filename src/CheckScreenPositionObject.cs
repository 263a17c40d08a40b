/*
 * Blocks player controls while enabled and watches where a target sits on screen. Once the target
 * lands in a square around the viewport centre, it activates CM_Target, invokes WINAction once and
 * disables itself.
 */
using UnityEngine;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

public class CheckScreenPositionObject : MonoBehaviour
{
    public Vector3 viewportPos;


    /// <summary>
    /// a check sur 0,5 du viewport revient à checker l'alignement avec le centre
    /// </summary>
    [Range(0, 1)]
    public float range = 0.1f;

    public Transform target;

    public MousePlayerController player;

    public bool IsInRange;
    bool hasDoneaction;

    public UnityEvent WINAction;


    Camera cam;

    public GameObject CM_Target;

    void Start()
    {
        cam = Camera.main;
        player = FindObjectOfType<MousePlayerController>();
    }

    private void OnEnable()
    {
      player.BLOCKCONTROLS("Tutorial look at object");
    }

    // Update is called once per frame
    void Update()
    {
                // IsInRange is set further down and acted on at the top of the next frame, so the
                // win action fires one frame after the target is first centred.
                if(IsInRange && !hasDoneaction)
                {
                    CM_Target.SetActive(true);
                    RevertCam();
                }

        //viewport normalisé (0..1)
        viewportPos = cam.WorldToViewportPoint(target.position);

        // A negative z means the target is behind the camera. Zeroing the point puts it at the
        // viewport corner, which is outside the square unless range exceeds 0.5.
        if (viewportPos.z < 0f) viewportPos = Vector3.zero;

        // With range 0.1 the target must lie strictly between 0.4 and 0.6 on both axes, so (0.45,
        // 0.55) counts and (0.4, 0.5) does not.
        if (viewportPos.x > (0.5f - range) && viewportPos.x < (0.5f + range) && !hasDoneaction)
        {
            if (viewportPos.y > (0.5f - range) && viewportPos.y < (0.5f + range))
            {
                IsInRange = true;
            }
        }
    }

    /// <summary>
    /// Public, so other objects can also call it to finish the check without the target being
    /// centred.
    /// </summary>
    public void RevertCam()
    {
        hasDoneaction = true;
       WINAction.Invoke();

        this.enabled = false;
    }
}
