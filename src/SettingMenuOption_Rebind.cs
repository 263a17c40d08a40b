/*
 * A settings row that shows one action's keyboard or controller binding as a TextMeshPro sprite
 * tag and hands rebinding to a shared RebindController. Submitting calls
 * rebindController.StartRebind with this row and its GameBindData; the controller then calls
 * StartRebind, EndRebind or CancelRebind here to toggle the waiting glow and animate a changed
 * value. While the controller waits for a new input or a swap confirmation, selection, hover and
 * submit are blocked, and the row being rebound is not deselected. Arrow and value handlers do
 * nothing, and InitValues swaps the inherited colours between locked and unlocked palettes
 * according to whether the current sub screen allows remapping.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using Sirenix.OdinInspector;

public class SettingMenuOption_Rebind : SettingMenuOption
{
    [HideInInspector]
    public bool LockedBind;
    public GameObject WaitForBindingGlow;

    /// <summary>
    /// Set by OnStartRebind and cleared by EndRebind and OnEnable; the guards in this class check
    /// the controller's flags, not this one.
    /// </summary>
    public bool waitingForRebind = false;

    /// <summary>
    /// Filled from the parent subview's manager in OnEnable when unassigned; the handlers in this
    /// class use it without a null check.
    /// </summary>
    [SerializeField]
    RebindController rebindController;
    public GameBindData bindData;

    [BoxGroup("locked")]
    [SerializeField] Color LockedFlash;
    [BoxGroup("locked")]
    [SerializeField] Color LockedNormal;
    [BoxGroup("locked")]
    [SerializeField] Color LockedUnselected;
    [BoxGroup("locked")]
    [SerializeField] Color LockedSelected;
    [BoxGroup("locked")]
    [SerializeField] Color LockedBgButton;

    [BoxGroup("unlocked")]
    [SerializeField] Color unlockedFlash;
    [BoxGroup("unlocked")]
    [SerializeField] Color unlockedNormal;
    [BoxGroup("unlocked")]
    [SerializeField] Color unlockedUnselected;
    [BoxGroup("unlocked")]
    [SerializeField] Color unlockedSelected;
    [BoxGroup("unlocked")]
    [SerializeField] Color unlockedBgButton;

    [BoxGroup("conflict")]
    [SerializeField] Color conflictBg;
    [BoxGroup("conflict")]
    [SerializeField] GameObject conflictGow;

    public bool isInConflict;

    /// <summary>
    /// The localized label captured in OnEnable, so InitValues can add or remove the lock icon
    /// without stacking it.
    /// </summary>
    private string defaultLabel = "";
    /// <summary>
    /// This hides the base OnEnable, so base listeners and refreshLabel do not run. _manager is
    /// looked up from the parents when unassigned, so rebindController can resolve through it.
    /// </summary>
    void OnEnable()
    {

        btn.onClick.AddListener(OnSubmit);


        if (rebindController == null)
        {
            if (_manager == null)
            {
                _manager = GetComponentInParent<UI_SettingsSubview>();
            }
            // This fallback needs the subview and its manager to exist at the moment the row is
            // enabled.
            rebindController = _manager.manager.rebindController;

        }

        // Resets any OnBindChanged animation that was cut off when the row was disabled.
        value.transform.localScale = Vector3.one;
        value.alpha = 1;

        //not to use refresh label
        if (!string.IsNullOrEmpty(labelText))
        {
            if (overrideTable != null)
            {
                label.text = overrideTable.GetField(labelText).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);

            }
            else
            {
                label.text = PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.tableSettings.GetField(labelText).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
            }
        }
        defaultLabel = label.text;

        // Only the Controller and Keyboard sub screens set LockedBind and the shown binding; any
        // other sub screen leaves both as they were.
        if (rebindController.currentSubScreen == RebindController.RebindSubScreen.Controller)
        {
            LockedBind = !bindData.canRemapController;
            SetControllerBinds(true);

        }

        if (rebindController.currentSubScreen == RebindController.RebindSubScreen.Keyboard)
        {
            LockedBind = !bindData.canRemapKbd;
            SetControllerBinds(false);
        }

        waitingForRebind = false;



        if (_manager == null)
        {
            _manager = GetComponentInParent<UI_SettingsSubview>();
        }
    }

    public override void InitValues()
    {
        if (rebindController.currentSubScreen == RebindController.RebindSubScreen.Controller)
        {
            LockedBind = !bindData.canRemapController;
            SetControllerBinds(true);

        }

        if (rebindController.currentSubScreen == RebindController.RebindSubScreen.Keyboard)
        {
            LockedBind = !bindData.canRemapKbd;
            SetControllerBinds(false);
        }

        // Because the base selection code reads bg_flash, bg_normal, textSelected, textUnselected
        // and bg_button, swapping them here restyles every later highlight; locked rows also get a
        // sprite icon in front of the label.
        if (LockedBind)
        {
            bg_flash = LockedFlash;
            bg_normal = LockedNormal;
            textUnselected = LockedUnselected;
            textSelected = LockedSelected;
            bg_button = LockedBgButton;
            label.text = "<sprite=13> " + defaultLabel;

        }
        else
        {
            bg_flash = unlockedFlash;
            bg_normal = unlockedNormal;
            textUnselected = unlockedUnselected;
            textSelected = unlockedSelected;
            bg_button = unlockedBgButton;
            label.text = defaultLabel;

        }
    }

    public override void OnChooseLeft()
    {
    }

    public override void OnChooseRight()
    {
    }

    /// <summary>
    /// The row that is being rebound keeps its highlight while the controller waits.
    /// </summary>
    public override void OnDeselected()
    {
        if (rebindController.isWaitingForRebind || rebindController.isWaitingForSwapConfirmation)
        {
            if (rebindController.currentRebindOption == this)
                return;
        }
        base.OnDeselected();

    }

    public override void OnSelected()
    {

        // No row can take selection during a rebind or a swap prompt.
        if (rebindController.isWaitingForRebind || rebindController.isWaitingForSwapConfirmation)
            return;

        base.OnSelected();

    }



    public override void OnMouseOver()
    {
        if (rebindController.isWaitingForRebind || rebindController.isWaitingForSwapConfirmation)
            return;

        base.OnMouseOver();
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (rebindController.isWaitingForRebind || rebindController.isWaitingForSwapConfirmation)
            return;

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        if (rebindController.isWaitingForRebind || rebindController.isWaitingForSwapConfirmation)
            return;

        base.OnPointerExit(eventData);
    }

    /// <summary>
    /// Replaces the base submit entirely, so canInteract and the popup check do not apply; a second
    /// submit during a rebind is ignored.
    /// </summary>
    public override void OnSubmit()
    {
        if (rebindController.isWaitingForRebind || rebindController.isWaitingForSwapConfirmation)
            return;

        rebindController.StartRebind(this, bindData);

    }

    public void OnStartRebind()
    {
        waitingForRebind = true;
    }
    public override void OnValueUpdate(int value)
    {

    }



    public override void ResetValues()
    {
    }
    public override void TestSelectedExtra()
    {
        base.TestSelectedExtra();
    }

    public override void TestUnselectedExtra()
    {
        base.TestUnselectedExtra();

    }

    public void StartRebind()
    {
        WaitForBindingGlow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only a changed binding plays the value animation; both outcomes hide the glow and clear
    /// waitingForRebind.
    /// </summary>
    public void EndRebind(bool changed)
    {
        WaitForBindingGlow.gameObject.SetActive(false);

        if (changed)
        {
            OnBindChanged();
        }

        waitingForRebind = false;

    }
    /// <summary>
    /// The value restarts at 1.3 scale and zero alpha, then settles to scale 1 over 0.8 s with an
    /// overshoot ease while fading in over 0.5 s, all on unscaled time.
    /// </summary>
    public void OnBindChanged()
    {
        value.DOComplete();
        value.transform.DOComplete();
        value.transform.localScale = Vector3.one * 1.3f;
        value.alpha = 0;
        value.transform.DOScale(Vector3.one, 0.8f).SetUpdate(true).SetEase(Ease.OutBack);
        value.DOFade(1, 0.5f).SetUpdate(true);
    }

    /// <summary>
    /// Hides the glow but leaves waitingForRebind set; EndRebind or the next OnEnable clears it.
    /// </summary>
    public void CancelRebind()
    {
        WaitForBindingGlow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds a sprite tag that names a sprite asset and a sprite in it: the last controller prompt
    /// style with controllerButtonName, or the keyboard asset with kbdKeyName. Also exposed as an
    /// inspector button.
    /// </summary>
    [Button("forcebind")]
    public void SetControllerBinds(bool controller)
    {

        string filename = controller ? PlayerGlobalData.Instance.PROMPTS.lastControllerStyle : "KeyBoard-Filled";
        string binding = controller ? bindData.controllerButtonName : bindData.kbdKeyName;
        string t = "<sprite=\"" + filename + "\" name=\"" + binding + "\">";
        value.text = t;

    }

    /// <summary>
    /// Clearing a conflict restores the normal colour for the current lock state, so LockedBind
    /// must already be set by OnEnable or InitValues.
    /// </summary>
    public void SetConflict(bool b)
    {
        if (b)
        {
            conflictGow.gameObject.SetActive(true);
            bg_normal = conflictBg;
            background.color = bg_normal;
        }
        else
        {
            conflictGow.gameObject.SetActive(false);
            bg_normal = LockedBind ? LockedNormal : unlockedNormal;
            background.color = bg_normal;
        }


    }

}
