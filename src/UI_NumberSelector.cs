/*
 * Shows one single digit that the player can step up or down with wraparound between 0 and 9, as
 * one slot inside a UI_NumberResponseMenu. Increment and Decrement change the value, redraw the
 * text and call OnValueUpdated, which reports each change to the parent menu. selectFromButton
 * makes this slot the parent's single selected slot by deselecting the previous one first. Input
 * is ignored while the parent is in its exit sequence and cannot validate.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class UI_NumberSelector : MonoBehaviour
{
    public TextMeshProUGUI TMP_Number;
    
    public int currentValue;

    public UI_NumberResponseMenu parentResponseMenu;
    public GameObject outline;

    public Color NumberColorSelected;
    public Color NumberColor;
    public GameObject topArrow;
    public GameObject bottomArrow;
    [HideInInspector] public int index;

    public GameObject SFX_Up;
    public GameObject SFX_Down;

    // Start is called before the first frame update
    public void Start()
    {
        // Every selector starts at 0, whatever value was set in the inspector.
        currentValue = 0;
        TMP_Number.text = "0";
    }

    public void Decrement()
    {
        // Blocks input while the parent menu is exiting and validation is not allowed, so the
        // value can't change during that sequence.
        if(parentResponseMenu.isInExitSeq && !parentResponseMenu.canValidate)
        {
            return;
        }
        
        // Wraps below zero, so 0 steps down to 9.
        if(currentValue == 0)
        {
            currentValue = 9;
        }
        else
        {
            currentValue -= 1;
        }
        
        TMP_Number.text = currentValue.ToString();
        OnValueUpdated();

        // Finishing any running tween first stops repeated presses from stacking punches and
        // leaving the arrow at the wrong scale.
        bottomArrow.transform.DOComplete();
        bottomArrow.transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 5);
        
        // Turning the sound object off and back on runs its activation again, so the sound plays
        // again on each press; the opposite sound is switched off.
        SFX_Down.SetActive(false);
        SFX_Down.SetActive(true);
        
        SFX_Up.SetActive(false);
    }

    public void ResetValue()
    {
        currentValue = 0;
        TMP_Number.text = currentValue.ToString();
        TMP_Number.color = Color.white;
    }
    
    public void Increment()
    {
        if(parentResponseMenu.isInExitSeq && !parentResponseMenu.canValidate)
        {
            return;
        }
        
        // Wraps above nine, so 9 steps up to 0.
        if(currentValue == 9)
        {
            currentValue = 0;
        }
        else
        {
            currentValue += 1;
        }
        
        TMP_Number.text = currentValue.ToString();
        OnValueUpdated();
        
        topArrow.transform.DOComplete();
        topArrow.transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 5);

        SFX_Down.SetActive(false);

        SFX_Up.SetActive(false);
        SFX_Up.SetActive(true);
    }

    void OnValueUpdated()
    {
        // Starts from white and blends to the selected colour over 0.25 s, which flashes the digit
        // on each change.
        TMP_Number.color = Color.white;
        
        TMP_Number.DOBlendableColor(NumberColorSelected, 0.25f);
        
        parentResponseMenu.OnNumberUpdated();
    }

    public void selectFromButton()
    {
        if(parentResponseMenu.isInExitSeq && !parentResponseMenu.canValidate)
        {
            return;
        }
        
        // Only one slot is selected at a time, so the previous slot loses its outline and arrows
        // first.
        if(parentResponseMenu.selectedNumber != null)
        {
            parentResponseMenu.selectedNumber.Deselect();
        }
        
        parentResponseMenu.selectedNumber = this;
        parentResponseMenu.index = index;
        Select();
    }
    
    public void Select()
    {
        outline.gameObject.SetActive(true);
        TMP_Number.color = (NumberColorSelected);
        
        topArrow.gameObject.SetActive(true);
        bottomArrow.gameObject.SetActive(true);
    }

    public void Deselect()
    {
        outline.gameObject.SetActive(false);
        TMP_Number.color = (NumberColor);
        
        topArrow.gameObject.SetActive(false);
        bottomArrow.gameObject.SetActive(false);
    }

    public void Highlight()
    {
        topArrow.gameObject.SetActive(false);
        bottomArrow.gameObject.SetActive(false);
        outline.gameObject.SetActive(false);
        
        // Hides the selection visuals and pulses the digit, with any running colour tween finished
        // first so it can't override the white.
        TMP_Number.DOComplete();
        TMP_Number.color = Color.white;
        TMP_Number.DOBlendableColor(Color.white, 0.7f);
        TMP_Number.transform.DOPunchScale(Vector3.one * 0.2f, 0.7f, 5);
    }
}
