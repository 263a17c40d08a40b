/*
 * Shows a panel with a title and a localized status line for a kibblin slot state. Inspector hooks
 * run on show, on hide and on every text update. UpdateText blanks both texts, fills them, fires
 * OnUpdateText, then fades both in over 0.25 s.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class UI_KibblinTrackScreen : MonoBehaviour {
   public TextMeshProUGUI TMP_title;
   public TextMeshProUGUI TMP_desc;

   //for opening and closing, run a UI component that puts the right stuff in
   [FoldoutGroup("hooks")]
   [SerializeField] UnityEvent OnShow;
   [FoldoutGroup("hooks")]
   [SerializeField] UnityEvent OnHide;
   [FoldoutGroup("hooks")]
   [SerializeField] UnityEvent OnUpdateText;

   public TextTable GenericQuestTexts;

   public void Show() {
       // The hook runs before activation, so listeners act while the object may still be inactive.
       OnShow?.Invoke();
       this.gameObject.SetActive(true);
      
   }

   public void Hide() {
        OnHide?.Invoke();
        this.gameObject.SetActive(false);
   }

   public void UpdateText(string title, KibblinSlotState state) {
       // Zero alpha first, so new text fades in instead of popping in.
       TMP_title.alpha = 0;
        TMP_desc.alpha = 0;
       
        TMP_title.text = title;

        // "@" remains as the description for any state the switch does not list.
        string td = "@";

        switch (state) {
            case KibblinSlotState.Off:
                // Each state maps to a "kibslot." key in GenericQuestTexts, resolved for the
                // current LANGUAGE_ID.
                td = GenericQuestTexts.GetField("kibslot.off").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
            case KibblinSlotState.On:
                td = GenericQuestTexts.GetField("kibslot.on").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
            case KibblinSlotState.Lost:
                td = GenericQuestTexts.GetField("kibslot.lost").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
            case KibblinSlotState.Tracked:
                td = GenericQuestTexts.GetField("kibslot.tracked").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                break;
        }
        TMP_desc.text = td;

        // Fires after both strings are set and before the fade starts.
        OnUpdateText?.Invoke();

        TMP_title.DOFade(1,0.25f);
        TMP_desc.DOFade(1,0.25f);
   }


}
