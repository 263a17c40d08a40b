/*
 * Shakes a Cinemachine virtual camera by setting the gains of its Perlin noise component while a
 * countdown runs. Shake restarts the countdown, and Update applies the shake until the countdown
 * reaches zero. It does nothing if the camera has no such component.
 */
using Cinemachine;
using UnityEngine;

public class CinemachineCameraShaker : MonoBehaviour
{
    public float ShakeDuration = 0.3f;
    public float ShakeAmplitude = 1.2f;
    public float ShakeFrequency = 2.0f;

    private float ShakeElapsedTime;

    public CinemachineVirtualCamera VirtualCamera;

    private CinemachineBasicMultiChannelPerlin virtualCameraNoise;
    public bool DoOnEnable;

    private void Start()
    {
        if (VirtualCamera != null)
        {
            virtualCameraNoise = VirtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        }
    }

    private void Update()
    {
        if (VirtualCamera != null && virtualCameraNoise != null)
        {
            if (ShakeElapsedTime > 0)
            {
                virtualCameraNoise.m_AmplitudeGain = ShakeAmplitude;
                virtualCameraNoise.m_FrequencyGain = ShakeFrequency;

                // With the default 0.3 seconds at 60 frames per second, the shake lasts about 18
                // frames.
                ShakeElapsedTime -= Time.deltaTime;
            }
            else
            {
                // Only the amplitude is reset, and zero amplitude is enough to stop the visible
                // motion.
                virtualCameraNoise.m_AmplitudeGain = 0f;
                ShakeElapsedTime = 0f;
            }
        }
    }

    public void OnEnable()
    {
        if (DoOnEnable)
        {
            Shake();
        }
    }

    public void Shake()
    {
        ShakeElapsedTime = ShakeDuration;
    }
}
