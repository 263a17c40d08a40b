/*
 * Turns each entry of gameBindings into a TextMesh Pro style whose opening tag is an inline
 * sprite, so any text using that style shows the glyph for the current device and binding.
 * RefreshPrompts works out the device from the player's active device and the controller style
 * override, caches it in currentDevice, and then rewrites one style per binding.
 * ForceRefreshPrompts rewrites the styles with the cached device, and the rebind and save
 * callbacks use it. Styles are edited through reflection on the global style sheet, with the same
 * init, add-or-replace and apply steps as DynamicStyleSheet. DataFromAction lets rebinding code
 * find the GameBindData for an InControl action by its name.
 */
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;
using System;
using UnityEngine.UI;

public class GamePromptsController : MonoBehaviour
{
    [SerializeField] PlayerGlobalData _playerGlobalData;
    public UI_ButtonPromptSwap swap;
    [SerializeField] RebindController rebindControllers; //we want a ref here because we need to move sprites depending if control binds are modded too

    [SerializeField] [BoxGroup("styles")] TMP_StyleSheet StyleController;
    [SerializeField] [BoxGroup("spritesheets")] DeviceStyleReferences kbd;
    [SerializeField] [BoxGroup("spritesheets")] DeviceStyleReferences xbox;
    [SerializeField] [BoxGroup("spritesheets")] DeviceStyleReferences playstation;
    [SerializeField] [BoxGroup("spritesheets")] DeviceStyleReferences nswitch;


    [FoldoutGroup("Game Inputs")] public GameBindData interact;
    [FoldoutGroup("Game Inputs")] public GameBindData crouch;
    [FoldoutGroup("Game Inputs")] public GameBindData shock;
    [FoldoutGroup("Game Inputs")] public GameBindData elecMode;
    [FoldoutGroup("Game Inputs")] public GameBindData speakFollower;
    [FoldoutGroup("Game Inputs")] public GameBindData photoMode;
    [FoldoutGroup("Game Inputs")] public GameBindData recenterCam;
    [FoldoutGroup("Game Inputs")] public GameBindData menu;
    [FoldoutGroup("Game Inputs")] public GameBindData map;
    [FoldoutGroup("Game Inputs")] public GameBindData squeak;
    [FoldoutGroup("Game Inputs")] public GameBindData submit;
    [FoldoutGroup("Game Inputs")] public GameBindData cancel;
    [FoldoutGroup("Game Inputs")] public GameBindData pageleft;
    [FoldoutGroup("Game Inputs")] public GameBindData pageright;

    [FoldoutGroup("Game Inputs")] public GameBindData moveleft;
    [FoldoutGroup("Game Inputs")] public GameBindData moveright;
    [FoldoutGroup("Game Inputs")] public GameBindData moveup;
    [FoldoutGroup("Game Inputs")] public GameBindData movedown;

    [FoldoutGroup("Game Inputs")] public GameBindData moveleft_menu;
    [FoldoutGroup("Game Inputs")] public GameBindData moverigh_menu;
    [FoldoutGroup("Game Inputs")] public GameBindData moveup_menu;
    [FoldoutGroup("Game Inputs")] public GameBindData movedown_menu;



    /// <summary>
    /// The refresh and reset loops walk only this array, so a binding gets a prompt style only if
    /// it is listed here. The named fields above serve DataFromAction's lookup.
    /// </summary>
    public GameBindData[] gameBindings;


    private System.Reflection.FieldInfo m_finfoTMPStyleSheet_m_StyleList;
    private System.Reflection.ConstructorInfo m_minfoTMPStyle_Constructor_NameOpeningClosing;

    /// <summary>
    /// Only RefreshPrompts updates this, and only while controller inputs are active, so it keeps
    /// the last controller sheet name after a switch to keyboard.
    /// </summary>
    public string lastControllerStyle = "Xbox-Filled";
    /// <summary>
    /// Starts as xbox and changes only in RefreshPrompts. ForceRefreshPrompts reads it as it is, so
    /// its sprite sheet follows the device from the last RefreshPrompts call.
    /// </summary>
    private ControlsType currentDevice = ControlsType.xbox;


    /// <summary>
    /// Both refresh methods call this every time, so the reflection handles are looked up again on
    /// each refresh rather than only once.
    /// </summary>
    void TMP_StyleHack_Init()
    {
        m_finfoTMPStyleSheet_m_StyleList = typeof(TMP_StyleSheet).GetField("m_StyleList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        System.Type[] tmpStyle_ConstructorTypes = { typeof(string), typeof(string), typeof(string) };
        m_minfoTMPStyle_Constructor_NameOpeningClosing = typeof(TMP_Style).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, tmpStyle_ConstructorTypes, null);
    }

    public void TMPStyleSheet_Clear()
    {
        if (m_finfoTMPStyleSheet_m_StyleList == null) TMP_StyleHack_Init();
        TMP_StyleSheet tmpStyleSheet = TMP_Settings.GetStyleSheet();
        System.Collections.Generic.List<TMP_Style> tmpStyleList = (System.Collections.Generic.List<TMP_Style>)m_finfoTMPStyleSheet_m_StyleList.GetValue(tmpStyleSheet);

        tmpStyleList.Clear();
        // 現在のリストを反映させます
        tmpStyleSheet.RefreshStyles();
    }

    public void TMPStyleSheet_AddOrReplaceStyle(string strStyleName, string strOpeningTag, string strClosingTag, System.Collections.Generic.List<TMP_Style> tmpStyleList)
    {
        // 新スタイルを生成します
        object[] tmpStyle_Arguments = new object[] { strStyleName, strOpeningTag, strClosingTag };
        TMP_Style tmpStyle = (TMP_Style)m_minfoTMPStyle_Constructor_NameOpeningClosing.Invoke(tmpStyle_Arguments);
        tmpStyle.RefreshStyle();

        // 新スタイルを入れる前に削除します
        for (int i = 0; i < tmpStyleList.Count; i++)
        {
            if (tmpStyleList[i].hashCode == tmpStyle.hashCode)
            {
                tmpStyleList.RemoveAt(i);
                break;
            }
        }
        // 新スタイルを入れます
        tmpStyleList.Add(tmpStyle);
    }

    public void TMPStyleSheet_ApplyStyleChanges()
    {
        TMP_Settings.GetStyleSheet().RefreshStyles();
        RefreshAllTMProUGUIObjects();
    }


    private void Start()
    {
        swap.enabled = true;
    }


    [ButtonAttribute("Refresh Prompts")]
    public void RefreshPrompts()
    {

        // The override applies only when a setting is chosen (nonzero) and ActiveDevice is not the
        // enum's zero value. Values 1, 2 and 3 force xbox, ps and nswitch, and any other nonzero
        // value leaves the device unchanged. The forced device is written back to
        // _playerGlobalData.ActiveDevice, so other readers see it too.
        if (_playerGlobalData.SETTINGS.overrideControllerStyle !=0 && _playerGlobalData.ActiveDevice != 0)
        {
            if (_playerGlobalData.SETTINGS.overrideControllerStyle == 1)
            {
                _playerGlobalData.ActiveDevice = ControlsType.xbox;
            }
            if (_playerGlobalData.SETTINGS.overrideControllerStyle == 2)
            {
                _playerGlobalData.ActiveDevice = ControlsType.ps;
            }
            if (_playerGlobalData.SETTINGS.overrideControllerStyle == 3)
            {
                _playerGlobalData.ActiveDevice = ControlsType.nswitch;
            }
        }

        currentDevice = _playerGlobalData.ActiveDevice;

        TMP_StyleHack_Init(); TMP_StyleSheet tmpStyleSheet = TMP_Settings.GetStyleSheet();
        {
            System.Collections.Generic.List<TMP_Style> tmpStyleList = (System.Collections.Generic.List<TMP_Style>)m_finfoTMPStyleSheet_m_StyleList.GetValue(tmpStyleSheet);
            bool controllerInputs = _playerGlobalData.ControllerInputs;
            if (controllerInputs) lastControllerStyle = DeviceStyleRefFromDevice(currentDevice).filledStyle;

            for (int i = 0; i < gameBindings.Length; i++)
            {
                // Worked case: for a filledStyle of "Xbox-Filled" with controller inputs on and a
                // controllerButtonName of "A", the style named by NameInStyle gets the opening tag
                // <sprite="Xbox-Filled" name="A"> and an empty closing tag. The sheet always comes
                // from currentDevice, while the sprite name comes from the controller or keyboard
                // field.
                TMPStyleSheet_AddOrReplaceStyle(gameBindings[i].NameInStyle, ConstructTag(DeviceStyleRefFromDevice(currentDevice).filledStyle,  controllerInputs ? gameBindings[i].controllerButtonName : gameBindings[i].kbdKeyName ) , "", tmpStyleList);
            }
               
        }
        // Without this step the edited list is not reflected in the sheet's lookup, and texts
        // already on screen keep their old meshes.
        TMPStyleSheet_ApplyStyleChanges();
    }


    [ButtonAttribute("Force refresh Prompts")]
    public void ForceRefreshPrompts()
    {
        // Unlike RefreshPrompts, this skips the override check and leaves currentDevice,
        // lastControllerStyle and ActiveDevice untouched, so only the binding names change the new
        // tags.
        TMP_StyleHack_Init(); TMP_StyleSheet tmpStyleSheet = TMP_Settings.GetStyleSheet();
        {
            System.Collections.Generic.List<TMP_Style> tmpStyleList = (System.Collections.Generic.List<TMP_Style>)m_finfoTMPStyleSheet_m_StyleList.GetValue(tmpStyleSheet);
            bool controllerInputs = _playerGlobalData.ControllerInputs;
            for (int i = 0; i < gameBindings.Length; i++)
            {
                TMPStyleSheet_AddOrReplaceStyle(gameBindings[i].NameInStyle, ConstructTag(DeviceStyleRefFromDevice(currentDevice).filledStyle, controllerInputs ? gameBindings[i].controllerButtonName : gameBindings[i].kbdKeyName), "", tmpStyleList);
            }
        }
        TMPStyleSheet_ApplyStyleChanges();
    }



    //based on rebind menu
    public void UpdateControllerGameBinding(GameBindData data,string newButtonName)
    {
        // The new name is stored on the shared asset, and every prompt style is rebuilt at once,
        // so all text that shows this action updates together.
        data.controllerButtonName = newButtonName;
        ForceRefreshPrompts();
    }

    //based on rebind menu
    public void UpdateKeyboardGameBinding(GameBindData data, string newKeyName)
    {
        data.kbdKeyName= newKeyName;
        ForceRefreshPrompts();
    }

    /// <summary>
    /// With no save, every binding falls back to its serialized defaults, but no styles are rebuilt
    /// here. With a save, the loaded names are turned into styles straight away.
    /// </summary>
    public void OnSaveApplied(bool hadSave)
    {
        if (!hadSave)
        {
            foreach (GameBindData data in gameBindings)
            {
                data.ResetBindsKeyboard();
                data.ResetPromptsController();
            }
        }

        if (hadSave)
        {
            ForceRefreshPrompts();
        }
    }

    /// <summary>
    /// Both reset methods change only the asset fields, so prompt styles keep showing the old
    /// glyphs until a refresh runs.
    /// </summary>
    public void ResetPromptsKdb()
    {
        foreach (GameBindData data in gameBindings)
        {
            data.ResetBindsKeyboard();
        }

    }

    public void ResetPromptsController()
    {
        foreach (GameBindData data in gameBindings)
        {
            data.ResetPromptsController();
        }
    }



    [ButtonAttribute("Changestyle")]
    void TestChange(string styleName, string openingTag, string closingTag)
    {

        TMP_StyleHack_Init(); TMP_StyleSheet tmpStyleSheet = TMP_Settings.GetStyleSheet();
        {
            System.Collections.Generic.List<TMP_Style> tmpStyleList = (System.Collections.Generic.List<TMP_Style>)m_finfoTMPStyleSheet_m_StyleList.GetValue(tmpStyleSheet);
            TMPStyleSheet_AddOrReplaceStyle(styleName, openingTag, closingTag, tmpStyleList);
        }
        TMPStyleSheet_ApplyStyleChanges();

    }


    /// <summary>
    /// Refresh all TMProUGUI objects
    /// UIオブジェクトをリフレッシュします
    /// </summary>
    public void RefreshAllTMProUGUIObjects()
    {
        // Marks every TextMeshProUGUI dirty, inactive ones included, so each rebuilds with the
        // edited styles. It is public here so other code can force the redraw.
        object[] tmpTexts = Resources.FindObjectsOfTypeAll(typeof(TMPro.TextMeshProUGUI)) as TMPro.TextMeshProUGUI[];

        for (int i = 0; i < tmpTexts.Length; i++)
        {
            TMPro.TextMeshProUGUI tmpText = (TMPro.TextMeshProUGUI)tmpTexts[i];
            tmpText.SetAllDirty();
        }
    }

    /// <summary>
    /// The other type shares the xbox sheet. For a value outside the listed cases, the fallback
    /// reads PlayerGlobalData.Instance rather than _playerGlobalData and picks kbd or xbox from
    /// ControllerInputs.
    /// </summary>
    DeviceStyleReferences DeviceStyleRefFromDevice(ControlsType controls)
    {
        switch (controls)
        {
            case (ControlsType.keyboard):
                return kbd;
                break;
            case (ControlsType.xbox):
                return xbox;
                break;
            case (ControlsType.ps):
                return playstation;
                break;
            case (ControlsType.nswitch):
                return nswitch;
                break;
            case (ControlsType.other):
                return xbox;
                break;

        }

        //fallback

        if (!PlayerGlobalData.Instance.ControllerInputs) return kbd;
        else return xbox;
    }

    /// <summary>
    /// Only the opening tag is built, with targetSheet as the sprite asset and targetButton as the
    /// sprite inside it. Callers pass an empty closing tag because a sprite tag stands alone.
    /// </summary>
    public string ConstructTag(string targetSheet, string targetButton)
    {
        return "<sprite=\""+ targetSheet+ "\" name=\"" + targetButton + "\">"; //Font Style Unused
    }

    public GameBindData DataFromAction(InControl.PlayerAction action)
    {
        // Matching uses the exact, case-sensitive InControl action name. The "Move ..." names and
        // the bare direction names map to separate gameplay and menu bindings.
        switch (action.Name)
        {
            case ("Interact"):
                return interact;
            case ("Crouch"):
                return crouch;
            case ("Shock"):
                return shock;
            case ("ElecMode"):
                return elecMode;
            case ("SpeakFollower"):
                return speakFollower;
            case ("Photo"):
                return photoMode;
            case ("Recenter"):
                return recenterCam;
            case ("Menu"):
                return menu;
            case ("Map"):
                return map;
            case ("Squeak"):
                return squeak;
            case ("Submit"):
                return submit;
            case ("Cancel"):
                return cancel;
            case ("PageLeft"):
                return pageleft;
            case ("PageRight"):
                return pageright;

            case ("Move Left"):
                return moveleft;
            case ("Move Right"):
                return moveright;
            case ("Move Up"):
                return moveup;
            case ("Move Down"):
                return movedown;

            case ("Left"):
                return moveleft_menu;
            case ("Right"):
                return moverigh_menu;
            case ("Up"):
                return moveup_menu;
            case ("Down"):
                return movedown_menu;
        }

        // Any unlisted action name gives null, so callers need to check the result before using
        // it.
        return null;
    }

}
