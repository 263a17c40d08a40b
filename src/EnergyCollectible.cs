/*
 * Drives a pooled energy pickup. OnSpawn launches it with an impulse and starts MoveToPlayer. That
 * coroutine lerps it through a random nearby midpoint along animation curves, then into the
 * player, collects it, waits for the trail and returns it to SimplePool. Update and
 * OnCollisionEnter form a second route that restarts the same coroutine when a landed pickup is
 * near the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using PixelCrushers.DialogueSystem;

public class EnergyCollectible : MonoBehaviour
{
    private PlayerGlobalData _playerData;
    public GameObject FX_Collected;
    public float DespawnTime = 5f;
    /// <summary>
    /// Set by OnSpawn to DespawnTime plus a random 0 to 2 seconds.
    /// </summary>
    private float currentDespawnTime = 5f;

    public float sideBias =1f;
    public Rigidbody _rigidbody;
    public AnimationCurve curve;
    public AnimationCurve curveScale;
    public AnimationCurve curveAttrack;

    public Collider collision;
    private bool canCollect;
    /// <summary>
    /// Compared with a squared distance in Update, so it acts as a squared radius: 0.4 means about
    /// 0.63 units.
    /// </summary>
    public float collectDist;
    private bool _inCollectseq;
    public TrailRenderer Trail;
    private bool impactDone;

    public void Collect()
    {
        PlayerGlobalData.Instance.CollectEnergy();
        SimplePool.Spawn(FX_Collected, transform.position, Quaternion.identity);
        FX_Collected.transform.position = transform.position;
      
    }

    public void OnSpawn(Vector3 direction, float force)
    {
        currentDespawnTime= DespawnTime +UnityEngine.Random.Range(0,2f);
        canCollect = false;
        impactDone = false;
        collision.enabled = true;
        _rigidbody.isKinematic = false;
        _rigidbody.AddForce(direction.normalized * force, ForceMode.Impulse);
        _inCollectseq=false;
        StartCoroutine(MoveToPlayer());
    }
    public void Despawn()
    {
        canCollect = false;
        this.collision.enabled = false;
        _rigidbody.isKinematic = false;
        impactDone = false;
        SimplePool.Despawn(this.gameObject);
        this.transform.parent = null;
    }

    public IEnumerator MoveToPlayer()
    {
        // Disabling the collider and making the body kinematic gives this coroutine full control
        // of position, so the launch impulse no longer moves it.
        collision.enabled = false;
        _rigidbody.isKinematic = true;
        Vector3 forceDir = UnityEngine.Random.onUnitSphere;
        forceDir.y = Mathf.Abs(forceDir.y);
        Transform player = PlayerGlobalData.Instance.PLAYER.transform;
        float duration = UnityEngine.Random.Range(0.15f, 0.35f);
        Vector3 startPos = this.transform.position;

        Vector3 midPosDir = UnityEngine.Random.onUnitSphere;
        midPosDir.y = Mathf.Abs(midPosDir.y);
        // The midpoint lies 0.05 to 0.125 units from the start, in the upper hemisphere because y
        // was made non-negative.
        Vector3 midPos = this.transform.position + midPosDir*UnityEngine.Random.Range(0.05f,0.125f);
        
        float t = 0f; // Track time progress

        while (t < duration)
        {
            float rawTime =t/duration;
            float curvePos = curve.Evaluate(rawTime);
            Vector3 nextpos = Vector3.Lerp(startPos,midPos,curvePos);
            transform.position = nextpos; 
            this.transform.localScale= Vector3.one*curveScale.Evaluate(t/duration);

            yield return null;
            t += Time.deltaTime; // Use Time.deltaTime for smoother movement

           
        }

         duration = UnityEngine.Random.Range(0.2f, 0.45f);
           t = 0f; // Track time progress
        //Attrack seq
        while (t < duration)
        {
           
            float curvePos = curveAttrack.Evaluate(t/duration);
            // player.position is read again each frame, so the pickup homes in on a moving player
            // and sits on it when the curve reaches 1.
            Vector3 nextpos = Vector3.Lerp(midPos,player.position,curvePos);
            transform.position = nextpos; 

            yield return null;
            t += Time.deltaTime; // Use Time.deltaTime for smoother movement

           
        }
        //final
        Collect(); 
        // Waiting Trail.time lets the trail fade before the object returns to the pool.
        yield return new WaitForSeconds(Trail.time);
        Despawn();
    }

    public void OnCollisionEnter(Collision collision)
    {
        if(!impactDone){
        impactDone = true;
        // Only the first contact schedules CanCollect. OnSpawn and Despawn clear impactDone, so
        // each pooled reuse gets one contact again.
        Invoke(nameof(CanCollect),0.2f);
        }
    }

    private void CanCollect()
    {
        canCollect=true;
    }
    public void Update()
    {
        if(_inCollectseq){return;}

        _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity,50f);
        if(canCollect)
        {
       
        if(Vector3.SqrMagnitude(transform.position-PlayerGlobalData.Instance.PLAYER.transform.position)<collectDist)
            {
                //move to player;
                _inCollectseq=true;
                StopAllCoroutines();
                StartCoroutine(MoveToPlayer());
            }
        }
        
    }



}
