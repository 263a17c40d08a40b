/*
 * Holds an integer setting on a Unity Slider that changes through left/right choices, mouse
 * dragging, or a reset to defaultValue. Each path writes currentvalue, then UpdateSliderValue
 * pushes it to the Slider, the label, the base OnValueUpdate hook and the arrow visibility.
 * Selection and deselection recolor the track, the handle and the handle border, and the arrow
 * punches run as DOTween tweens.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingMenuOption_Slider : SettingMenuOption
{
    public int StepAmount = 10;
    public int Min = 0;
    public int Max;
    public int numberOfSteps = 10;
    public int defaultValue = 100;
    public int currentvalue = 100;
    public bool DoStep;
    public Slider slider;
    public Image sliderBg;
    public Image sliderHandle;
    public Image sliderHandleBorder;

    public override void InitValues()
    {
        base.InitValues();   
        // The range is set before the value because the Slider clamps its value to its current
        // range, so setting the value first could clip it against the old bounds.
        slider.minValue = Min;
        slider.maxValue = Max;
        value.text = currentvalue.ToString();
        slider.value = currentvalue;
    }

    public override void ResetValues()
    {
        currentvalue = defaultValue;
        InitValues();
        // callbackEvent fires only if it is assigned, and only after the default has been written
        // back through InitValues.
        callbackEvent?.Invoke();
    }
    public void UpdateSliderValue()
    {
        slider.value = currentvalue;
        OnValueUpdate(currentvalue);
        value.text = currentvalue.ToString();
        Refresharrows();
    }
    public override void OnChooseLeft()
    {
        if (!canInteract())
            return;
        if (DoStep)
        {
            currentvalue = currentvalue - StepAmount;
        }
        else
        {
            currentvalue = currentvalue - 1;
        }
        // Keeps the value inside [Min, Max]. For example, with Min 0, Max 100, DoStep on,
        // StepAmount 10 and currentvalue 95, the value becomes 105 and is clamped to 100.
        currentvalue = Mathf.Clamp(currentvalue, Min, Max);
        UpdateSliderValue();

        // LeftPunch runs after the arrow refresh, so it turns the left arrow back on for the punch
        // even when the value has just reached Min.
        LeftPunch();

    }
    public override void OnChooseRight()
    {
        if (!canInteract())
            return;
        if (DoStep)
        {
            currentvalue = currentvalue + StepAmount;
        }
        else
        {
            currentvalue = currentvalue + 1;
        }
        currentvalue = Mathf.Clamp(currentvalue, Min, Max);
        UpdateSliderValue();

        RightPunch();
    }
    public void SetValueFromSliderMouse(float val)
    {
        if (!canInteract())
            return;
        currentvalue = Mathf.RoundToInt(val);
        UpdateSliderValue();
    }
    public 




        void Refresharrows()
    {
        // At Min the left arrow's tween is finished and the arrow is hidden. Min is checked first,
        // so when Min equals Max only the left arrow hides.
        if (currentvalue == Min)
        {
            leftArrow.transform.DOComplete();
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(true);

            return;
        }
        else if (currentvalue == Max)
        {
            rightArrow.transform.DOComplete();
            rightArrow.gameObject.SetActive(false);
            leftArrow.gameObject.SetActive(true);
        }
        else
        {
            rightArrow.gameObject.SetActive(true);
            leftArrow.gameObject.SetActive(true);
        }
    }

    public void LeftPunch()
    {
        leftArrow.gameObject.SetActive(true);
        leftArrow.transform.DOComplete();
        rightArrow.transform.DOComplete();
        // DOComplete on both arrows first snaps any running punch to its end, so punches don't
        // stack. SetUpdate(true) runs the punch on unscaled time.
        leftArrow.transform.DOPunchScale(Vector3.one * 0.5f, 0.15f, 1, 1f).SetUpdate(true);
    }
    public void RightPunch()
    {
        rightArrow.gameObject.SetActive(true);
        leftArrow.transform.DOComplete();
        rightArrow.transform.DOComplete();
        rightArrow.transform.DOPunchScale(Vector3.one * 0.5f, 0.15f, 1, 1f).SetUpdate(true);
    }

    public override void OnDeselected()
    {
        if (_manager != null)
        {
            // With mouse or keyboard input, a deselect is ignored while this option is still the
            // manager's selectedOption, so the highlight stays on it.
            if(!PlayerGlobalData.Instance.ControllerInputs && _manager.selectedOption == this)
            {
                return;
            }
        }
        
        base.OnDeselected();
        sliderBg.color = Color.black;
        sliderHandle.color = textUnselected;
        sliderHandleBorder.gameObject.SetActive(false);
        rightArrow.transform.DOComplete();
        leftArrow.transform.DOComplete();

        leftArrow.gameObject.SetActive(false);
        rightArrow.gameObject.SetActive(false);
    }


    public override void OnValueUpdate(int increment)
    {               
        base.OnValueUpdate(increment);
    }

    public override void OnSelected()
    {
        base.OnSelected();
        _manager.selectedOption = this;
        sliderBg.color = textSelected;
        sliderHandle.color = Color.black;
        sliderHandleBorder.color = textSelected;
        sliderHandleBorder.gameObject.SetActive(true);      
        Refresharrows();
    }
    public override void TestSelectedExtra()
    {
        
        base.TestSelectedExtra();
        sliderBg.color = textSelected;
        sliderHandle.color = Color.black;
        sliderHandleBorder.color = textSelected;
        sliderHandleBorder.gameObject.SetActive(true);
    }

    public override void TestUnselectedExtra()
    {      
        base.TestUnselectedExtra();
        sliderBg.color = Color.black;
        sliderHandle.color = textUnselected;
        sliderHandleBorder.gameObject.SetActive(false);
    }

 
    /// <summary>
    /// Turns a value into a step count over the slider range and back into a value. For example,
    /// with maxValue 100, numberOfSteps 10, StepAmount 10 and val 43: 43/100*10 = 4.3, the ceiling
    /// is 5, and the result is 50.
    /// </summary>
    public int GetSteppedValue(int val)
    {
        //take whatever amount of steps we need for the current value
        var valueStep = Mathf.CeilToInt(val / slider.maxValue * numberOfSteps);
        //multiply the current amount of steps with the step amount, if the Increment of every step should be 25 and we are in step 3 then 3*25 is 75
        var steppedValue = valueStep * StepAmount;
        return steppedValue;
    }
}
