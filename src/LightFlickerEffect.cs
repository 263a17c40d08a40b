/*
 * Drives a Light's intensity from an animation curve, looping once per 1/speed seconds between min
 * and max. Start holds animation for a random 1 to 4 seconds and, if delay is on, randomizes the
 * phase and speed slightly so that nearby lights fall out of sync. Update animates only while the
 * player zone collider is inside the trigger, unless alwaysOn bypasses both that check and the
 * start-up hold.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightFlickerEffect : MonoBehaviour
{
    public Light target;
    public AnimationCurve curve;
    public float initVal, min;

    public float speed = 1, max = 1;
    float val;


    public bool canAnimate = true, isInRange = false, alwaysOn;

    public bool delay = true;
    float offset;

    public IEnumerator Start()
    {
        canAnimate = false;

        yield return new WaitForSeconds(Random.Range(1f, 4f));

        if(delay)
        {
            offset = Random.Range(0.1f, 1.2f);
            // Scales speed by a factor between 0.95 and 1.025, so two lights with the same setting
            // drift apart over time.
            speed = speed * Random.Range(0.95f, 1.025f);
        }

        canAnimate = true;
    }

    public void Update()
    {
        if (!alwaysOn)
        {
            if (!canAnimate)
                return;

            if (!isInRange)
                return;
        }

        // Only the fractional part of the scaled time is used, so the curve is sampled over [0,
        // 1). With speed 2, one cycle takes 0.5 s. Mathf.Lerp clamps curve values outside 0 to 1
        // to min or max.
        val = Mathf.Lerp(min, max, curve.Evaluate( (Time.time * speed + offset)%1));
        target.intensity = val;
    }
    

    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("PlayerZoneCollider"))
        {
            isInRange = true;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("PlayerZoneCollider"))
        {
            isInRange = false;
        }
    }
}
