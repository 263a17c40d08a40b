/*
 * A settings row that cycles through a list of string keys and shows the current one, localized
 * through the settings table or shown as it is when DontLocalize is set. currentIndex is its only
 * state: the arrows and a click on the row step it, wrap it when loop is true, redisplay the
 * value, punch the arrow that was used and fire callbackEvent through the base arrow handlers.
 * ResetValues restores defaultIndex and fires the callback directly.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;
using DG.Tweening;
using PixelCrushers;

public class SettingMenuOption_EnumList : SettingMenuOption
{
    /// <summary>
    /// Localization keys, or display text when DontLocalize is set; the list must not be empty,
    /// because currentIndex indexes it directly.
    /// </summary>
    public List<string> values = new List<string>();
    public int defaultIndex;
    public int currentIndex;
    public bool loop = true;

    public bool DontLocalize;
    public override void InitValues()
    {
        base.InitValues();
        // loop is set back to true on every init, so an inspector value of false lasts only until
        // InitValues runs.
        loop = true;
        if (!DontLocalize)
        {
            value.text = LocalizedValueText(values[currentIndex]);

        }
        else
        {
            value.text = values[currentIndex];
        }
        if (leftArrow != null && rightArrow != null)
        {
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
        }

    }
    public void RefreshLocalization()
    {
        if (!DontLocalize)
        {
            value.text = LocalizedValueText(values[currentIndex]);

        }
        else
        {
            value.text = values[currentIndex];
        }
        refreshLabel();
    }
    /// <summary>
    /// Restores defaultIndex, redraws, then invokes callbackEvent without going through
    /// canInteract.
    /// </summary>
    public override void ResetValues()
    {
        currentIndex = defaultIndex;
        InitValues();
        callbackEvent?.Invoke();

    }


    public override void OnChooseRight()
    {
        if (!canInteract())
            return;

        // Example with three values: from index 2 the increment gives 3, which is past Count - 1 =
        // 2, so looping wraps to 0; without loop it is clamped back to 2 and no callback fires.
        currentIndex++;
        // Stepping right always reveals the left arrow, even when clamped at the end.
        leftArrow.gameObject.SetActive(true);

        if (currentIndex > values.Count - 1)
        {
            if (loop)
            {
                currentIndex = 0;
                base.OnChooseRight();
                RightPunch();

                ChangeToValue(currentIndex);
            }
            else
            {
                currentIndex = values.Count - 1;


            }

        }
        else
        {
            base.OnChooseRight();
            RightPunch();

            ChangeToValue(currentIndex);
        }


    }
    public override void OnChooseLeft()
    {
        if (!canInteract())
            return;

        currentIndex--;
        rightArrow.gameObject.SetActive(true);

        // From index 0 a left step gives -1, which wraps to Count - 1, or stays at 0 without loop.
        if (currentIndex < 0)
        {
            if (loop)
            {
                currentIndex = values.Count - 1;
                base.OnChooseLeft();
                LeftPunch();

                ChangeToValue(currentIndex);
            }
            else
            {
                currentIndex = 0;
            }

        }
        else
        {
            base.OnChooseLeft();
            LeftPunch();

            ChangeToValue(currentIndex);
        }

    }

    public void Refresharrows()
    {
        if (leftArrow != null && rightArrow != null)
        {

            leftArrow.gameObject.SetActive(true);
            rightArrow.gameObject.SetActive(true);

        }
    }

    public void LeftPunch()
    {
        leftArrow.gameObject.SetActive(true);

        leftArrow.transform.DOComplete();
        rightArrow.transform.DOComplete();
        leftArrow.transform.DOPunchScale(Vector3.one * 0.5f, 0.15f, 1, 1).SetUpdate(true);
    }
    public void RightPunch()
    {
        rightArrow.gameObject.SetActive(true);

        leftArrow.transform.DOComplete();
        rightArrow.transform.DOComplete();
        rightArrow.transform.DOPunchScale(Vector3.one * 0.5f, 0.15f, 1, 1).SetUpdate(true);
    }

    /// <summary>
    /// Redisplays values[currentIndex] and then shows both arrows.
    /// </summary>
    public void ChangeToValue(int index)
    {
        if (!DontLocalize)
        {
            value.text = LocalizedValueText(values[currentIndex]);

        }
        else
        {
            value.text = values[currentIndex];
        }
        Refresharrows();
    }
    public override void OnDeselected()
    {
        // With mouse input, the row the subview still holds as selectedOption keeps its selected
        // look and arrows when the pointer leaves.
        if (_manager != null)
            if (!PlayerGlobalData.Instance.ControllerInputs)
                if (_manager.selectedOption == this)
            {
                return;
            }
        base.OnDeselected();

        // Finishes any arrow punch so the arrows end at full scale before they are hidden.
        rightArrow.transform.DOComplete();
        leftArrow.transform.DOComplete();

        if (!PlayerGlobalData.Instance.ControllerInputs)
        {
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
        }
        else
        {
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
        }
    }
    public override void OnSelected()
    {
        base.OnSelected();
        Refresharrows();
    }

    /// <summary>
    /// Always uses the shared tableSettings, even when overrideTable is set.
    /// </summary>
    public string LocalizedValueText(string key)
    {
        if (DontLocalize) return key;

        return PlayerGlobalData.Instance.UIMANAGER.pauseView.settingsView.tableSettings.GetField(key).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
    }
}
