/*
 * A selectable row of the settings menu that localizes its label, restyles itself on select and
 * deselect, and forwards clicks, arrow presses and submits to a single inspector-assigned
 * callbackEvent. OnEnable wires btn and the arrow buttons to OnChooseRight, OnChooseLeft or
 * OnSubmit according to Type, and OnDisable removes the listeners added at runtime, so each enable
 * is matched by a disable and callbacks are not doubled. Selection is reported to the parent
 * UI_SettingsSubview: hover and select call its manager's SelectButtonMouse unless this row is
 * already its selectedOption. Every input handler first asks canInteract, which defers to that
 * manager's canInteract flag, and subclasses override the virtual hooks to add list stepping or
 * key rebinding.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;
using PixelCrushers;
using DG.Tweening;


public class SettingMenuOption : MonoBehaviour, IDeselectHandler, ISelectHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Prepended to the localized label text by refreshLabel, and only when addPrefix is set.
    /// </summary>
    public string prefix = "";


    public Button btn;
    public btnType Type;
    /// <summary>
    /// Decides what OnEnable attaches to btn: an enumList click steps right, toggle and button
    /// clicks submit, and intSlider and keymap rows get no click listener from this class.
    /// </summary>
    public enum btnType { enumList, toggle, intSlider , keymap, button}

    public bool resolutionOption;



    /// <summary>
    /// The one outward notification: OnValueUpdate, OnSubmit and, for enumList and intSlider rows,
    /// the arrow handlers invoke it once canInteract passes.
    /// </summary>
    [BoxGroup("callbacks")]
    public UnityEvent callbackEvent;

    [FoldoutGroup("refs")]
    public TextMeshProUGUI label;
    [FoldoutGroup("refs")]
    public TextMeshProUGUI value;
    [FoldoutGroup("refs")]
    public Image background;
    [FoldoutGroup("refs")]
    public Image border;
    [FoldoutGroup("refs")]
    public Button leftArrow;
    [FoldoutGroup("refs")]
    public Button rightArrow;

    [FoldoutGroup("colors")]
    public Color bg_flash;
    [FoldoutGroup("colors")]
    public Color bg_normal;
    [FoldoutGroup("colors")]
    public Color textUnselected;
    [FoldoutGroup("colors")]
    public Color textSelected;
    [FoldoutGroup("colors")]
    public Color bg_button;


    /// <summary>
    /// A localization key rather than display text; an empty key leaves label.text as it already
    /// is.
    /// </summary>
    public string labelText;
    public string descriptionText;

    /// <summary>
    /// When set, this table replaces the shared settings table as the source of the label
    /// translation.
    /// </summary>
    public TextTable overrideTable;

    /// <summary>
    /// Parent subview, looked up in OnEnable when unassigned. While it is null, canInteract allows
    /// all input and selection is not reported anywhere.
    /// </summary>
    public UI_SettingsSubview _manager;
    public RectTransform rect;
    public bool addPrefix = false;
    public void OnValidate()
    {

    }
    void OnEnable()
    {
            
        if (leftArrow != null && rightArrow != null)
        {
            leftArrow.onClick.AddListener(OnChooseLeft);
            rightArrow.onClick.AddListener(OnChooseRight);

            // Arrows start hidden; selection code in this class and in subclasses decides when
            // they appear.
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
        }


        if (_manager == null)
        {
            _manager = GetComponentInParent<UI_SettingsSubview>();
        }

        if (Type == btnType.enumList)
        {
            btn.onClick.AddListener(OnChooseRight);

        }
        else if (Type == btnType.toggle)
        {
            btn.onClick.AddListener(OnSubmit);
        }
        else if (Type == btnType.button)
        {
            btn.onClick.AddListener(OnSubmit);
        }

        refreshLabel();
    }

    /// <summary>
    /// Looks up labelText in overrideTable, or else in the settings view's tableSettings, for the
    /// language in PlayerGlobalData.LANGUAGE_ID.
    /// </summary>
    public virtual void refreshLabel()
    {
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

        // The prefix is added to whatever text is current, so with an empty labelText each call
        // prepends it once more to the existing label.
        if (addPrefix)
        {
            label.text = prefix + label.text;
        }

    }
    void OnDisable()
    {
        btn.onClick.RemoveAllListeners();
        if (leftArrow != null && rightArrow != null)
        {
            leftArrow.onClick.RemoveAllListeners();
            rightArrow.onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Reports the row to the manager only when it is not already the subview's selectedOption, so
    /// hovering the current row does not select it again.
    /// </summary>
    public virtual void OnMouseOver()
    {
        if (_manager != null)
        {
            if (_manager.selectedOption != this)
            {
                _manager.manager.SelectButtonMouse(this);
            }
        }

    }

    public virtual void ResetValues()
    {
    }
    /// <summary>
    /// Button rows keep their label as it is here; every type hides the border until the row is
    /// selected.
    /// </summary>
    public virtual void InitValues()
    {
        if (Type != btnType.button)
        {
            refreshLabel();
        }
        border.gameObject.SetActive(false);
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected();
    }

    public void OnDeselect(BaseEventData data)
    {
        OnDeselected();
    }
    /// <summary>
    /// Reports the row to the manager, styles the label and optional value text as selected, gives
    /// btn UI focus, shows the border and flashes the background.
    /// </summary>
    public virtual void OnSelected()
    {
        if (_manager != null)
        {
            if (_manager.selectedOption != this)
            {
            _manager.manager.SelectButtonMouse(this);
            }
        }
            
        label.fontStyle = FontStyles.Bold | FontStyles.Italic;
        label.color = textSelected;
        if (value != null)
        {
            value.fontStyle = FontStyles.Bold | FontStyles.Italic;
            value.color = textSelected;
        }
        btn.Select();
        border.gameObject.SetActive(true);
        FlashBG();

    }



    /// <summary>
    /// Applies the same look as OnSelected or OnDeselected without reporting to the manager,
    /// focusing btn or flashing the background.
    /// </summary>
    public void SetSelectedState(bool b)
    {
        if (b)
        {
            label.fontStyle = FontStyles.Bold | FontStyles.Italic;
            label.color = textSelected;
            if (value != null)
            {
                value.fontStyle = FontStyles.Bold | FontStyles.Italic;
                value.color = textSelected;
            }
            border.gameObject.SetActive(true);
        }
        else
        {
            label.fontStyle = FontStyles.Italic;
            label.color = textUnselected;
            if (value != null)
            {
                value.color = textUnselected;
                value.fontStyle = FontStyles.Italic;
            }
            border.gameObject.SetActive(false);
            // Finishing any running FlashBG tween first keeps it from later overwriting the colour
            // set below.
            background.DOComplete();
            if (Type == btnType.button)
            {
                background.color = bg_button;
            }
            if (leftArrow != null)
            {
                leftArrow.gameObject.SetActive(false);
            }
            if (rightArrow != null)
            {
                rightArrow.gameObject.SetActive(false);

            }
            background.enabled = true;

            background.color = bg_normal;
        }
    }
    public virtual void OnDeselected()
    {
        label.fontStyle = FontStyles.Italic;
        label.color = textUnselected;
        if (value != null)
        {
            value.color = textUnselected;
            value.fontStyle = FontStyles.Italic;
        }
        border.gameObject.SetActive(false);
        background.DOComplete();
        if (Type == btnType.button)
        {
            background.color = bg_button;
        }
        if (leftArrow != null)
        {
            leftArrow.gameObject.SetActive(false);
        }
        if (rightArrow != null)
        {
            rightArrow.gameObject.SetActive(false);
        }
        background.enabled = true;

        background.color = bg_normal;
    }

    /// <summary>
    /// A missing subview or subview manager counts as interactive; otherwise the manager's
    /// canInteract flag decides.
    /// </summary>
    public bool canInteract()
    {
        if (_manager == null)
            return true;
        if (_manager.manager == null)
            return true;
        return _manager.manager.canInteract;
    }
    public virtual void OnValueUpdate(int value)
    {
        if (!canInteract())
            return;

        callbackEvent?.Invoke();

    }
    public virtual void OnChooseRight()
    {
        if (!canInteract())
            return;

        // Toggle, keymap and button rows ignore arrow presses at this level.
        if (Type == btnType.enumList || Type == btnType.intSlider)
        {
            callbackEvent?.Invoke();
        }
    }
    public virtual void OnChooseLeft()
    {
        if (!canInteract())
            return;

        if (Type == btnType.enumList || Type == btnType.intSlider)
        {
            callbackEvent?.Invoke();
        }


    }
    public virtual void OnSubmit()
    {
        if (!canInteract())
            return;
        // Submits are also dropped while the UI manager shows a popup; that check runs only when
        // PlayerGlobalData.Instance exists.
        if (PlayerGlobalData.Instance != null)
        if (PlayerGlobalData.Instance.UIMANAGER.isInPopup)
        {
            return;
        }

        callbackEvent?.Invoke();
    }

    /// <summary>
    /// Jumps the background to bg_flash and tweens it back to bg_normal over 0.2 seconds;
    /// SetUpdate(true) runs the tween on unscaled time, so it still plays when Time.timeScale is 0.
    /// </summary>
    public void FlashBG()
    {
        background.enabled = true;
        background.DOComplete();
        background.color = bg_flash;
        background.DOColor(bg_normal, 0.2f).SetUpdate(true);
    }

    /// <summary>
    /// Inspector button that previews the selected look with both arrows shown, without flashing or
    /// reporting to the manager, then runs TestSelectedExtra for subclass additions.
    /// </summary>
    [Button("SelectState")]
    public void TestSelected()
    {
        label.fontStyle = FontStyles.Bold | FontStyles.Italic;

            label.color = textSelected;

        if (value != null)
        {
                value.color = textSelected;

            value.fontStyle = FontStyles.Bold | FontStyles.Italic;
        }
        if (rightArrow != null)
        {
                rightArrow.gameObject.SetActive(true);
            
        }
        if (leftArrow != null)
        {
                leftArrow.gameObject.SetActive(true);
            
        }
        border.gameObject.SetActive(true);
        background.color = bg_normal;
        background.enabled = true;
        TestSelectedExtra();
    }

    /// <summary>
    /// Inspector preview of the unselected look; unlike OnDeselected, it hides the background
    /// entirely for every type except button.
    /// </summary>
    [Button("UnselectState")]
    public void TestUnselected()
    {
        label.fontStyle = FontStyles.Italic;

        label.color = textUnselected;
        if (value != null)
        {
            value.fontStyle = FontStyles.Italic;

            value.color = textUnselected;
        }
        border.gameObject.SetActive(false);
        background.DOComplete();
        if (Type == btnType.button)
        {
            background.color = bg_button;
        }
        else
        {
            background.enabled = false;
        }

        if (rightArrow != null)
        {
            rightArrow.gameObject.SetActive(false);
        }
        if (leftArrow != null)
        {
            leftArrow.gameObject.SetActive(false);
        }
        TestUnselectedExtra();
    }

    public virtual void TestUnselectedExtra()
    {
    }
    public virtual void TestSelectedExtra()
    {
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        OnMouseOver();
    }

    /// <summary>
    /// Leaving with the pointer restyles the row as deselected even though the event system's
    /// selection is not changed.
    /// </summary>
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        OnDeselected();
    }
}
