/*
 * Hides a canvas group on pause by setting its alpha to zero, and restores the remembered alpha
 * when resume starts. Event subscription happens after a random 0.5 to 2 second delay, and only if
 * PlayerGlobalData.Instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class UI_HideCanvasOnPause : MonoBehaviour {
    private float alpha = 1;
    public CanvasGroup canvasGroup;

    public IEnumerator Start() {
       
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f,2.0f));
        if (PlayerGlobalData.Instance != null) {
            PlayerGlobalData.Instance.UIMANAGER.OnPause += Hide;
            PlayerGlobalData.Instance.UIMANAGER.OnResumeStart += Show; 
        }
        

    }

    public void Show() {
        canvasGroup.alpha = alpha;
    }

    public void Hide() {
      
        // Remembers the alpha from before the pause for Show; if Show runs before any Hide, it
        // restores the initial 1.
        alpha = canvasGroup.alpha;
        canvasGroup.alpha = 0;


    }

    public void OnDestroy() {
        // Without a global instance there was nothing to subscribe to, so there is nothing to
        // remove.
        if (PlayerGlobalData.Instance == null) {
            return;
        }
        PlayerGlobalData.Instance.UIMANAGER.OnPause -= Hide;
        PlayerGlobalData.Instance.UIMANAGER.OnResumeStart -= Show; 
    }
  
    

}
