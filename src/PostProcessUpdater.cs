/*
 * Applies the gamma value from the quality settings to the w component of a Lift Gamma Gain
 * override in a URP Volume profile, keeping the profile's starting x, y and z. Start waits until
 * the end of the first frame and then calls Initialize, which finds the override, records its
 * initial vector, subscribes to QUALITY.OnGammaChanged and sets init. OnDestroy unsubscribes only
 * when init is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PostProcessUpdater : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private Volume volume;
    private Vector4 initGamma;
    private LiftGammaGain _liftGammaGain;
    private float currentGamma;
    private bool init;

    #endregion

    #region Unity Callbacks

    private IEnumerator Start()
    {
        // Initialization runs at the end of the first frame, so no gamma change is received before
        // then.
        yield return new WaitForEndOfFrame();
        Initialize();
    }

    private void OnDestroy()
    {
        if (init)
        {
            PlayerGlobalData.Instance.QUALITY.OnGammaChanged -= OnGammaChanged;
        }
    }

    #endregion

    #region Private Methods
    private void OnGammaChanged(float gamma)
    {
        // currentGamma starts at 0, so an incoming gamma of 0 is ignored until another value has
        // been applied.
        if (gamma == currentGamma) { return; }
        // Retries the lookup only when Initialize did not find the override.
        if (_liftGammaGain == null && !volume.profile.TryGet(out _liftGammaGain))
        {
            Debug.LogError($"Cant find Lift gamma gain PP");
            return;
        }

        SetGammaAlpha(gamma);
    }

    private void Initialize()
    {
        if (!volume.profile.TryGet(out _liftGammaGain))
        {
            Debug.LogError($"Cant find Lift gamma gain PP");
            return;
        }

        initGamma = GetInitGame();
        PlayerGlobalData.Instance.QUALITY.OnGammaChanged += OnGammaChanged;
        init = true;
    }

    private void SetGammaAlpha(float gammaAlpha)
    {
        // For example, with initGamma (1, 0.9, 0.8, 0) and gamma 0.25, this writes (1, 0.9, 0.8,
        // 0.25).
        _liftGammaGain.gamma.Override(new Vector4(initGamma.x, initGamma.y, initGamma.z, gammaAlpha));
        currentGamma = gammaAlpha;
    }

    private float GetGammaAlpha()
    {
        return _liftGammaGain.gamma.value.w;
    }

    private Vector4 GetInitGame()
    {
        return _liftGammaGain.gamma.value;
    }

    #endregion
}
