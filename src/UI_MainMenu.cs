/*
 * Drives the title screen's vertical list of SettingMenuOption buttons with the manager's shared
 * MenuInputs. Show resets the save slot and pause state and deselects every button. It selects the
 * first button on the first show, or later when a controller or keyboard is in use. A coroutine
 * then allows Submit after delayBetweenInputs. Update acts on one of up, down or submit per frame
 * once currentDelay passes delayBetweenInputs, and each action resets the delay, so a held input
 * repeats at that interval. ToSaveSelect and ToOptions hide this menu and show another screen
 * through the manager, and CloseSettings brings this menu back from options.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_MainMenu : MonoBehaviour
{
    public UI_TitleScreenManager manager;
    public SettingMenuOption selectedButton;
    public int currentIndex;
    public SettingMenuOption[] buttons;
    bool canInteract = false;
    bool firstShow = true;
    public float currentDelay = 0;
    public void Show()
    {
        canInteract = false;
        gameObject.SetActive(true);
        PlayerGlobalData.Instance.currentSaveSlot = 0;
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Pause;
        manager.currentScreen = UI_TitleScreenManager.ScreenState.MainMenu;
        // A negative start adds 0.2 s to the first wait: with a delayBetweenInputs of 0.3, input
        // is read again 0.5 s of unscaled time after Show.
        currentDelay = -0.2f;
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].InitValues();
            buttons[i].OnDeselected();
        }

        // The first Show selects button 0 directly, without the navigation sound that SelectButton
        // plays.
        if (firstShow)
        {
            firstShow = false;
            currentIndex = 0;
            selectedButton = buttons[0];
            selectedButton.OnSelected();
        }
        else
        {
            // The condition reduces to controller or keyboard use. Otherwise the previous
            // selection is kept; after ToSaveSelect or ToOptions it is null, so Submit does
            // nothing until a button is selected.
            if (PlayerGlobalData.Instance.ControllerInputs || (!PlayerGlobalData.Instance.ControllerInputs && PlayerGlobalData.Instance.UsingKeyboard))
            {
                currentIndex = 0;
                selectedButton = buttons[0];
                SelectButton(0);
            }
        }

        enabled = true;
        StartCoroutine(interactDelay());
    }

    public IEnumerator interactDelay()
    {
        yield return new WaitForSeconds(manager.delayBetweenInputs);
        canInteract = true;
    }

    public IEnumerator SelectFirstButtonDelay()
    {
        yield return new WaitForSeconds(manager.delayBetweenInputs);
        if (selectedButton == null) SelectButton(0);
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].InitValues();
            if (selectedButton != null && selectedButton == buttons[i])
                SelectButton(i);
        }

        canInteract = true;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SelectUp()
    {
        currentIndex--;
        // Clamped, not wrapped: holding up on the first button reselects it and replays the sound.
        if (currentIndex < 0) currentIndex = 0;
        SelectButton(currentIndex);
    }

    public void SelectDown()
    {
        currentIndex++;
        if (currentIndex >= buttons.Length) currentIndex = buttons.Length - 1;
        SelectButton(currentIndex);
    }

    public void Submit()
    {
        // Blocks submits until interactDelay has finished and while no button is selected.
        if (!canInteract || (selectedButton == null))
            return;
        selectedButton.OnSubmit();
    }

    private void Update()
    {
        if (!Application.isFocused) return;
        if (currentDelay < manager.delayBetweenInputs)
        {
            currentDelay += Time.unscaledDeltaTime;
            return;
        }

        manager.MenuInputs.MoveLeft.StateThreshold = 0.7f;
        manager.MenuInputs.MoveUp.StateThreshold = 0.7f;
        manager.MenuInputs.MoveDown.StateThreshold = 0.7f;
        manager.MenuInputs.MoveRight.StateThreshold = 0.7f;


        //VERTICAL
        if (manager.MenuInputs.MoveUp.IsPressed)
        {
            SelectUp();
            currentDelay = 0;
        }
        else
        {
            if (manager.MenuInputs.MoveDown.IsPressed)
            {
                SelectDown();
                currentDelay = 0;
            }
            else
            {
                if (manager.MenuInputs.Submit.IsPressed)
                {
                    Submit();
                    currentDelay = 0;
                }
            }
        }
    }

    public void CloseSettings()
    {
        // Update stays off while options closes; Show turns the component back on.
        enabled = false;
        manager.menu_options.Hide();
        currentDelay = 0;
        EventSystem.current.SetSelectedGameObject(null);
        Show();
    }

    public void SelectButton(int i)
    {
        currentIndex = i;
        selectedButton = buttons[i];
        selectedButton.OnSelected();
        MasterAudio.PlaySoundAndForget("UI Menu navigation B", 0.5f);
    }

    public void ToSaveSelect()
    {
        if (!canInteract)
            return;
        currentDelay = 0;
        Hide();
        manager.menu_saveSelect.Show();
        selectedButton = null;
    }

    public void ToOptions()
    {
        currentDelay = 0;
        Hide();
        manager.menu_options.Show();
        selectedButton = null;
    }

    public void ToQuit()
    {
        Hide();
        Application.Quit();
    }
}
