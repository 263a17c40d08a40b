/*
 * Options screen that passes the title screen's MenuInputs to the settings view, shows it, and
 * fades the settings group in over 0.5 s regardless of time scale. After delayBetweenInputs,
 * Cancel or the player's OpenMenu returns to the main menu, but only while the settings view is at
 * its top-level sub view. That return goes through the main menu's CloseSettings, which calls Hide
 * here.
 */
using DG.Tweening;
using InControl;
using UnityEngine;

public class UI_OptionMenu : MonoBehaviour
{
    public UI_TitleScreenManager manager;
    public UI_SettingViewManager settingsView;
    public CanvasGroup settingsGroup;
    float currentDelay;

    public void Show()
    {
        settingsGroup.alpha = 0;
        currentDelay = 0;
        gameObject.SetActive(true);
        manager.currentScreen = UI_TitleScreenManager.ScreenState.Options;
        settingsView.MenuInputs = manager.MenuInputs;
        settingsView.Show();
        settingsView.enabled = true;
        settingsGroup.DOFade(1, 0.5f).SetUpdate(true);
    }

    public void Hide()
    {
        settingsView.Hide();
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (currentDelay < manager.delayBetweenInputs)
        {
            currentDelay += Time.unscaledDeltaTime;
            return;
        }

        if (manager.MenuInputs.Cancel.WasPressed || PlayerGlobalData.Instance.PLAYER.PlayerInputs.OpenMenu.WasPressed)
        {
            if (settingsView.currentSubView == settingsView.topLevelSubView)
            {
                currentDelay = 0;
                ToMainMenu();
            }
        }
    }

    public void ToMainMenu()
    {
        manager.menu_main.CloseSettings();
    }
}
