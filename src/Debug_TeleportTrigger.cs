/*
 * Links two trigger volumes, A and B, so that entering one glides the player to the other's
 * position. At Start it subscribes to both listeners' trigger-enter events. Those listeners
 * forward only Player-tagged contacts, so the handlers need no tag check. Lock and UnLock stop or
 * resume the listeners' forwarding, and canTp blocks a new glide while one runs.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class Debug_TeleportTrigger : MonoBehaviour
{
    public bool lockAtStart = false;

    public CollisionEventsListener A;
    public CollisionEventsListener B;
    private float distance;
    bool canTp = true;


   

    [Button("Swap A and B")]
    public void SwapPosition()
    {
        Vector3 a = A.transform.position;
        Vector3 b = B.transform.position;
        A.transform.position = b;
        B.transform.position = a;
    }

    
    private CollisionEventsListener currentTP;

    public EletrickProjectileSwitch eletrickSwitch;
    public void Lock()
    {

        A.CanSendMessage(false);
        B.CanSendMessage(false);
    }

    public void UnLock()
    {
        A.CanSendMessage(true);
        B.CanSendMessage(true);
    }


    public void OnValidate()
    {
        eletrickSwitch.isON = !lockAtStart;
    }
    // Start is called before the first frame update
    void Start()
    {

        // Captured once at Start, so moving A or B later, including with SwapPosition, does not
        // change the glide time.
        distance = Vector3.Distance(A.transform.position,B.transform.position);

        A.onTriggerEnter += A_onTriggerEnter;
        B.onTriggerEnter += B_onTriggerEnter;

        A.onTriggerExit += A_onTriggerExit;
        B.onTriggerExit += B_onTriggerExit;

    }

    private void B_onTriggerExit(CollisionEventsListener arg1, Collider arg2)
    {
    }

    private void A_onTriggerExit(CollisionEventsListener arg1, Collider arg2)
    {
    }

    private void B_onTriggerEnter(CollisionEventsListener arg1, Collider arg2)
    {
        if (canTp)
        {
            StartCoroutine(teleportPlayer(B.transform.position, A.transform.position));
        }
    }

    private void A_onTriggerEnter(CollisionEventsListener arg1, Collider arg2)
    {
        if (canTp)
        {
            StartCoroutine(teleportPlayer(A.transform.position, B.transform.position));
        }
    }

    private IEnumerator teleportPlayer(Vector3 start, Vector3 end)
    {


        canTp = false;
        // Duration in seconds equals the distance in units, so volumes 4 units apart take 4
        // seconds. Unscaled time keeps the glide running when the time scale changes.
        float duration = distance;
        float t = 0.0f;
        while (t < duration)
        {
            
            PlayerGlobalData.Instance.PLAYER.transform.position = Vector3.Lerp(start, end, t / duration);
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        canTp = true;
    }
    




}
