/*
 * Detaches its GameObject from the parent at Start, on each enable, or both. It can then move the
 * object onto target or reattach it under the player. Other flags let it deactivate itself in
 * Awake or after a delay, re-enable itself after a random delay, and destroy itself after a delay
 * whenever it is enabled.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

public class Unparenter : MonoBehaviour
{
    public bool unparentAtEnable;
    public bool disableAtAwake;

    public bool unparentAtStart = true;

    public bool disableAtStart;

    public bool delayedEnable;
    [ShowIf("delayedEnable")]
    public Vector2 EnableDelay = Vector2.zero;
    [ShowIf("disableAtStart")]
    public float DisableDelay;
    public bool recenter;
    public Transform target;
    [FormerlySerializedAs("DestroyObject")]
    public bool DestroyObjectOnEnable;
    [ShowIf("DestroyObjectOnEnable")]
    public float DestroyDelay;

    public bool AttachToPlayer;
    Transform player;

    void Awake()
    {
        if (disableAtAwake)
        {
            // Because the object is inactive from Awake, Start does not run until something
            // enables it.
            gameObject.SetActive(false);
        }
    }

    void Start()
    {
        if (disableAtStart)
        {
            Invoke("Disable", DisableDelay);
        }
        if (delayedEnable)
        {
            // Random.Range picks a float between x and y; with the default (0, 0), the delay is
            // zero.
            Invoke("Enable", Random.Range(EnableDelay.x, EnableDelay.y));
        }

        if (unparentAtStart)
        {
            Unparent();
        }
    }

    void Disable()
    { 
        this.gameObject.SetActive(false);
    }

    void Enable()
    {
        // Turning the object off and then on forces OnEnable to run again even if it was already
        // active, which repeats the unparenting and the destroy scheduling.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        if (unparentAtEnable)
        {
            Unparent();
        }
        // Each enable schedules another delayed Destroy call.
        checkDestroy();
    }

    public void UnparentAndActivate()
    {
        gameObject.SetActive(true);
        Unparent();
    }

    public void Recenter()
    {
        if (target == null)
        {
            Debug.LogWarning("Unparenter target not specified!!", gameObject);
            return;
        }
        transform.position = target.transform.position;
    }

    public void Unparent()
    {
        // Recentering happens after detaching, so target's world position is applied with no
        // parent.
        transform.parent = null;
        if (recenter)
        {
            Recenter();
        }

        //find player if necessary
        if (AttachToPlayer)
        {
            // This requires a MousePlayerController in the scene; otherwise reading .transform
            // throws.
            player = FindObjectOfType<MousePlayerController>().transform;
            transform.parent = player;
            transform.localPosition = Vector3.zero;
        }
    }

    void checkDestroy()
    {
        if (DestroyObjectOnEnable)
        {
            Destroy(gameObject, DestroyDelay);
        }
    }
}
