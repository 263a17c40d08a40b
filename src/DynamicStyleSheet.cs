/*
 * Edits TextMesh Pro's global style sheet at runtime by reaching its private style list and its
 * non-public TMP_Style constructor through reflection. TMP_StyleHack_Init must run before any list
 * edit, because both cached reflection handles start out null. TMPStyleSheet_Clear runs it only
 * when needed, while TestChange runs it on every call. Edits go straight into the list taken from
 * TMP_Settings.GetStyleSheet. They only show once ApplyStyleChanges rebuilds the sheet and marks
 * every TextMeshProUGUI for redraw.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;

public class DynamicStyleSheet : MonoBehaviour
{
    private System.Reflection.FieldInfo m_finfoTMPStyleSheet_m_StyleList;
    private System.Reflection.ConstructorInfo m_minfoTMPStyle_Constructor_NameOpeningClosing;

    void TMP_StyleHack_Init()
    {
        // GetField returns null when no non-public instance field has this name, and the casts and
        // GetValue calls below depend on it being found.
        m_finfoTMPStyleSheet_m_StyleList = typeof(TMP_StyleSheet).GetField("m_StyleList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        System.Type[] tmpStyle_ConstructorTypes = { typeof(string), typeof(string), typeof(string) };
        m_minfoTMPStyle_Constructor_NameOpeningClosing = typeof(TMP_Style).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, tmpStyle_ConstructorTypes, null);
    }

    public void TMPStyleSheet_Clear()
    {
        if (m_finfoTMPStyleSheet_m_StyleList == null) TMP_StyleHack_Init();
        TMP_StyleSheet tmpStyleSheet = TMP_Settings.GetStyleSheet();
        // The cast gives back the sheet's own list object, so every change made through it edits
        // the live global style sheet directly.
        List<TMP_Style> tmpStyleList = (List<TMP_Style>)m_finfoTMPStyleSheet_m_StyleList.GetValue(tmpStyleSheet);

        tmpStyleList.Clear();
        // 現在のリストを反映させます
        tmpStyleSheet.RefreshStyles();
    }

    public void TMPStyleSheet_AddOrReplaceStyle(string strStyleName, string strOpeningTag, string strClosingTag, List<TMP_Style> tmpStyleList)
    {
        // 新スタイルを生成します
        object[] tmpStyle_Arguments = new object[] { strStyleName, strOpeningTag, strClosingTag };
        TMP_Style tmpStyle = (TMP_Style)m_minfoTMPStyle_Constructor_NameOpeningClosing.Invoke(tmpStyle_Arguments);
        tmpStyle.RefreshStyle();

        // 新スタイルを入れる前に削除します
        for (int i = 0; i < tmpStyleList.Count; i++)
        {
            // The comparison happens after RefreshStyle on the new style. The break means only the
            // first matching entry is removed, so a list holding one entry per hash still holds
            // one afterwards.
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


    [ButtonAttribute("Changestyle")]
    void TestChange(string styleName, string openingTag, string closingTag)
    {
        
        TMP_StyleHack_Init(); TMP_StyleSheet tmpStyleSheet = TMP_Settings.GetStyleSheet();
        {
            List<TMP_Style> tmpStyleList = (List<TMP_Style>)m_finfoTMPStyleSheet_m_StyleList.GetValue(tmpStyleSheet);
            TMPStyleSheet_AddOrReplaceStyle(styleName, openingTag, closingTag, tmpStyleList);
            // The second call finds the entry added by the first one by its hashCode and replaces
            // it, so the list ends with a single style for these arguments.
            TMPStyleSheet_AddOrReplaceStyle(styleName, openingTag, closingTag, tmpStyleList);
        }
        TMPStyleSheet_ApplyStyleChanges();

    }


    /// <summary>
    /// Refresh all TMProUGUI objects
    /// UIオブジェクトをリフレッシュします
    /// </summary>
    void RefreshAllTMProUGUIObjects()
    {
        // Resources.FindObjectsOfTypeAll also returns inactive objects, so hidden texts are marked
        // dirty too and pick up the new styles when shown.
        object[] tmpTexts = Resources.FindObjectsOfTypeAll(typeof(TMPro.TextMeshProUGUI)) as TMPro.TextMeshProUGUI[];

        for (int i = 0; i < tmpTexts.Length; i++)
        {
            TMPro.TextMeshProUGUI tmpText = (TMPro.TextMeshProUGUI)tmpTexts[i];
            tmpText.SetAllDirty();
        }
    }

}
