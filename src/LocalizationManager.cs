/*
 * Switches the game language and pushes the change to every consumer: PlayerPrefs under the key
 * "Language", the Dialogue System controller, all TextMeshProUGUI objects, OnLanguageChanged
 * subscribers, the proximity selector and the settings menu option. Each way into ChangeLanguage
 * first maps its input to the languages enum: a settings menu index, the system language default,
 * or the Inspector button. Enum to code, enum to menu index, and menu index to enum are kept as
 * three separate switches.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using TMPro;
using PixelCrushers.DialogueSystem.Wrappers;


public class LocalizationManager : MonoBehaviour
{


    /// <summary>
    /// Values run from def at 0 to ptbr at 6. GetLanguageIndex hands these ordinals to the
    /// selector, so reordering them changes the index it receives.
    /// </summary>
    public enum languages
    {
        def,
        en,
        fr,
        es,
        de,
        zhcn,
        ptbr
    }

    public languages currentLanguage = languages.en;
    public DialogueSystemController manager;
    public System.Action OnLanguageChanged;
    public UI_SettingViewManager settings;

    public PixelCrushers.DialogueSystem.Wrappers.ProximitySelector proxy;

    public int GetLanguageIndex()
    {
        int i = (int)currentLanguage;
        // def and en both give 1, and every other language gives its own ordinal; for example fr
        // gives 2.
        if (i == 0) i = 1;
        return i;
    }

    string GetLanguageCode()
    {
        switch (currentLanguage)
        {
            case languages.def:
                return "en";
                break;
            case languages.en:
                return "en";
                break;
            case languages.fr:
                return "fr";
                break;
            case languages.es:
                return "es";
                break;
            case languages.de:
                return "de";
                break;
            case languages.zhcn:
                return "zh-CN";
                break;
            case languages.ptbr:
                return "pt-BR";
                break;

        }

        return "en";
    }


    [ButtonAttribute("refresh language")]
    void ChangeLanguage(languages target)
    {
        currentLanguage = target;
        // def is stored and sent as "en", the same code as en.
        PlayerPrefs.SetString("Language", GetLanguageCode());
        manager.SetLanguage(GetLanguageCode());

        RefreshAllTMProUGUIObjects();

        OnLanguageChanged?.Invoke();

        // The proximity selector gets the ordinal-based index, not the settings menu index.
        proxy._language = GetLanguageIndex();

        refreshOptionMenuLangauge();

        Debug.Log("Language changed to " + currentLanguage.ToString());
    }


    public void OnLanguageChangedFromSettings(int i)
    {
        ChangeLanguage(GetLanguageFromOptionMenu(i));
    }

    public void ResetToDefaultLanguage()
    {
        ChangeLanguage(GetDefaultLanguage());
    }

    void refreshOptionMenuLangauge()
    {
        // ptbr matches no case and so shows as index 0, the same slot as en, since the menu has
        // entries 0 to 4 only.
        int index = 0;

        switch (currentLanguage)
        {
            case languages.def: index = 0; break;
            case languages.en: index = 0; break;
            case languages.fr: index = 1; break;
            case languages.es: index = 2; break;
            case languages.de: index = 3; break;
            case languages.zhcn: index = 4; break;
        }

        settings.opt_language.currentIndex =index;
        settings.opt_language.InitValues();

    }


    languages GetLanguageFromOptionMenu(int i)
    {
        // Any index outside 0 to 4, including a negative one, falls back to en.
        switch (i)
        {
            case 0: return languages.en;break;
            case 1: return languages.fr;break;
            case 2: return languages.es;break;
            case 3: return languages.de; break;
            case 4: return languages.zhcn;break;
        }
        return languages.en;
    }

    languages GetDefaultLanguage()
    {
        Debug.Log("STANDALONE System langue = " + Application.systemLanguage.ToString());

        // Portuguese and every system language not listed here resolve to en, so ptbr is never
        // picked automatically.
        if (Application.systemLanguage == SystemLanguage.English) return languages.en;
        if (Application.systemLanguage == SystemLanguage.French) return languages.fr;
        if (Application.systemLanguage == SystemLanguage.German) return languages.de;
        if (Application.systemLanguage == SystemLanguage.Spanish) return languages.es;

        if (Application.systemLanguage == SystemLanguage.Chinese) return languages.zhcn;
        if (Application.systemLanguage == SystemLanguage.ChineseSimplified) return languages.zhcn;
        if (Application.systemLanguage == SystemLanguage.ChineseTraditional) return languages.zhcn;

        return languages.en;
    }





    /// <summary>
    /// Refresh all TMProUGUI objects
    /// UIオブジェクトをリフレッシュします
    /// </summary>
    void RefreshAllTMProUGUIObjects()
    {
        object[] tmpTexts = Resources.FindObjectsOfTypeAll(typeof(TMPro.TextMeshProUGUI)) as TMPro.TextMeshProUGUI[];

        for (int i = 0; i < tmpTexts.Length; i++)
        {
            TMPro.TextMeshProUGUI tmpText = (TMPro.TextMeshProUGUI)tmpTexts[i];
            tmpText.SetAllDirty();
        }

        // A full garbage collection runs after every language change, on top of the redraw.
        System.GC.Collect();
    }


}
