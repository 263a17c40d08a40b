/*
 * Debug screen whose buttons jump straight into one of four town scenes: LoadScene appends the
 * save system's spawnpoint suffix after "@", switches the global state to Game and shows the game
 * view.
 */
using PixelCrushers;
using UnityEngine;

public class UI_DebugMenuTitle : MonoBehaviour
{
    public UI_TitleScreenManager manager;

    public void Show()
    {
        gameObject.SetActive(true);
        manager.currentScreen = UI_TitleScreenManager.ScreenState.Debug;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void TownEast()
    {
        LoadScene("GYM_EAST");
    }

    public void TownWest()
    {
        LoadScene("GYM_WEST");
    }

    public void TownNorth()
    {
        LoadScene("GYM_NORTH");
    }

    public void TownSouth()
    {
        LoadScene("GYM_SOUTH");
    }

    public void LoadScene(string town)
    {
        SaveSystem.LoadScene(town + "@debug_checkponts");
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Game;
        PlayerGlobalData.Instance.UIMANAGER.gameView.Show();
    }
}
