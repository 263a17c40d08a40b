/*
 * Switches the active URP pipeline asset between four quality levels and a separate menu asset. It
 * also sets the frame-rate target, toggles camera MSAA, and turns a 0..10 brightness value into a
 * gamma value sent to OnGammaChanged listeners. Menu and title modes raise the frame rate to at
 * least 60 and stop SetFramerate from applying its target. Leaving menu mode restores the last
 * pipeline, and leaving either mode hands frame rate and vsync back to the settings view.
 */
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;
using UnityEngine.Rendering.Universal;
using System;

public class QualityManager : MonoBehaviour
{


    private UniversalRenderPipelineAsset _urpAsset;
    /// <summary>
    /// Reads the active pipeline the first time it is accessed, so it has a value even if read
    /// before Awake.
    /// </summary>
    public UniversalRenderPipelineAsset currentURPasset
    {
        get
        {
            if (_urpAsset == null)
            {
                _urpAsset =
            (UniversalRenderPipelineAsset)QualitySettings.renderPipeline;

                return _urpAsset;
            }
            else
                return _urpAsset;
        }
        set
        {
            _urpAsset = value;
        }
    }




    [SerializeField]
    UniversalRenderPipelineAsset low;
    [SerializeField]
    UniversalRenderPipelineAsset med;
    [SerializeField]
    UniversalRenderPipelineAsset high;
    [SerializeField]
    UniversalRenderPipelineAsset veryHigh;
    private UniversalRenderPipelineAsset lastUprAsset;

    [SerializeField]
    private UniversalRenderPipelineAsset menuUrpAsset;

   
  public  UI_SettingViewManager settings;

    public void Awake()
    {
        currentURPasset = (UniversalRenderPipelineAsset)
QualitySettings.renderPipeline;
        // Kept so that leaving menu mode restores the starting pipeline when SetQuality has never
        // been called.
        lastUprAsset = currentURPasset;
    }

    float gammaMin = -0.4f;
    float gammaMax = 0;
    float _currentGamma = -0.2f;

    int currentQuality = -1;
    public int targetFramerate = 30;


    public bool isInMenuMode;

    public Action<float> OnGammaChanged;

    /// <summary>
    /// The flag is inverted: passing true turns MSAA off on the main camera. The camera is looked
    /// up once and cached, and nothing happens when there is no main camera.
    /// </summary>
    public void SetAntialiasing(bool b)
    {
        if (cam == null)
        {
            cam = Camera.main;
        }
        if (cam != null)
        {
            cam.allowMSAA = !b;
        }
    }
    public void SetBrightness(int value)
    {
        // Dividing by 10f maps 0..10 onto 0..1. Lerp clamps t, so 0 gives -0.4, 5 gives -0.2, and
        // 10 or more gives 0.
        float t = value / 10f;

        _currentGamma = Mathf.Lerp(gammaMin, gammaMax, t);

        OnGammaChanged?.Invoke(_currentGamma);
      
    }



    public void SetQuality(int Q)
    {
        // Levels 0 to 3 select low, med, high and veryHigh, and any other value leaves the
        // pipeline unchanged. Each branch also records its asset as the one to restore after menu
        // mode.
        if (Q == 0)
        {
            QualitySettings.renderPipeline = low;
           
            currentURPasset = (UniversalRenderPipelineAsset)
     QualitySettings.renderPipeline;
            lastUprAsset = currentURPasset;
        }
        else if ( Q == 1)
        {
            QualitySettings.renderPipeline = med;

            currentURPasset = (UniversalRenderPipelineAsset)
     QualitySettings.renderPipeline;
            lastUprAsset = currentURPasset;
        }
        else if (Q == 2)
        {
            QualitySettings.renderPipeline = high;

            currentURPasset = (UniversalRenderPipelineAsset)
     QualitySettings.renderPipeline;
            lastUprAsset = currentURPasset;
        }
        else if ( Q == 3)
        {
            QualitySettings.renderPipeline = veryHigh;

            currentURPasset = (UniversalRenderPipelineAsset)
     QualitySettings.renderPipeline;
            lastUprAsset = currentURPasset;
        }

        currentQuality = 2;
    }

    public void SetFramerate(int tar)
    {
        targetFramerate = tar;

        // In menu mode the new target is only stored, so the menu's 60 fps floor stays in effect.
        if(!isInMenuMode)
        Application.targetFrameRate = targetFramerate;
    }



   [Button("set quality menu")]
   public  void SetMenuQuality(bool menu)
   {
        if(menu)
        {
            isInMenuMode = true;

            QualitySettings.renderPipeline = menuUrpAsset;

            // This only raises the rate: a stored target of 30 runs the menu at 60, while a target
            // of 120 leaves the current frame rate unchanged.
            if(targetFramerate < 60)
            Application.targetFrameRate = 60;
        }
        else
        {
            isInMenuMode = false;

            // Restores the last pipeline chosen through SetQuality, or the one the game started with.
            QualitySettings.renderPipeline = lastUprAsset;

            settings.RestoreFramerateVsyncAfterMenu();
        }
       
   }

   /// <summary>
   /// Handles the frame rate the same way as SetMenuQuality but keeps the current pipeline asset.
   /// </summary>
   public void SetTitleScreenQuality(bool title)
   {
         if(title)
        {
            isInMenuMode = true;

           if(targetFramerate < 60)
            Application.targetFrameRate = 60;
        }
        else
        {
            isInMenuMode = false;

          settings.RestoreFramerateVsyncAfterMenu();
        }

   }


    Camera cam;

}
