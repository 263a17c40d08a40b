/*
 * Plays a pooled shock effect that jumps along an arc to an EletrickTarget and calls that target's
 * OnHit when it lands. DoEffect clears the trail, restarts the particles, and waits one to three
 * end-of-frame yields. It then tweens one jump with random height and duration, waits for the
 * trail to fade, and deactivates itself back into SimplePool.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

public class FX_AutoShockTrail : MonoBehaviour
{
    public TrailRenderer _trail;
    public ParticleSystem _particles;

    public Transform A;
    public EletrickTarget _Target;
    public EletrickTarget[] B;

    public Vector2 jumpMinMax;
    public Vector2 durationMinMax;
    public Ease ease;
    [Button("TEST")]
    public void TestEffect()
    {
        this.gameObject.SetActive(true);
        _Target = B[Random.Range(0, B.Length)];
        StartCoroutine(DoEffect(A.position));
    }
    public void ThrowToTarget(EletrickTarget t)
    {
        _Target = t;
        this.gameObject.SetActive(true);
        StartCoroutine(DoEffect(this.transform.position));
    }

    public IEnumerator DoEffect(Vector3 startPos)
    {
        transform.position = startPos;
        _trail.Clear();
        _particles.Stop();
        _particles.Play();
        // The integer Random.Range leaves out the upper bound, so this waits 1, 2 or 3 frames.
        int randFrameWait = Random.Range(1, 4);

        for (int i = 0; i < randFrameWait; i++)
        {
            yield return new WaitForEndOfFrame();
        }

        float tPassage = Random.Range(durationMinMax.x, durationMinMax.y);
        // Completing a jump that is still running also fires its OnComplete, so the earlier target
        // is hit before the new jump starts.
        transform.DOComplete();
        transform.DOJump(_Target.transform.position, Random.Range(jumpMinMax.x, jumpMinMax.y), 1, tPassage).SetEase(ease).OnComplete(_Target.OnHit);

        // Adding the trail's time keeps the object alive until the trail has fully faded.
        yield return new WaitForSeconds(tPassage + _trail.time);
        End();
    }

    public void End()
    {
        this.gameObject.SetActive(false);
        SimplePool.Despawn(gameObject);
    }


}
