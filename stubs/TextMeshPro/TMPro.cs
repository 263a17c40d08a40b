// Stand-in for TextMeshPro (TMPro): plain stand-in, text and style data held (nothing is laid out or drawn).
// TMP_StyleSheet keeps its styles in the private List<TMP_Style> m_StyleList and TMP_Style has a non-public
// (string name, string opening, string closing) constructor, as src's reflection (GamePromptsController, DynamicStyleSheet) expects.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10, SmallCaps = 0x20, Strikethrough = 0x40, Superscript = 0x80, Subscript = 0x100, Highlight = 0x200 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        // Nothing is laid out, so text never overflows its box.
        public bool isTextOverflowing => false;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    [Serializable]
    public class TMP_Style
    {
        [SerializeField] string m_Name;
        [SerializeField] int m_HashCode;
        [SerializeField] string m_OpeningDefinition;
        [SerializeField] string m_ClosingDefinition;

        internal TMP_Style(string styleName, string styleOpeningDefinition, string styleClosingDefinition)
        {
            m_Name = styleName;
            m_HashCode = TMP_Settings.GetHashCodeCaseInSensitive(styleName);
            m_OpeningDefinition = styleOpeningDefinition;
            m_ClosingDefinition = styleClosingDefinition;
        }

        public string name { get => m_Name; set { if (value != m_Name) { m_Name = value; m_HashCode = TMP_Settings.GetHashCodeCaseInSensitive(value); } } }
        public int hashCode { get => m_HashCode; set => m_HashCode = value; }
        public string styleOpeningDefinition => m_OpeningDefinition;
        public string styleClosingDefinition => m_ClosingDefinition;

        // Recomputes the hash from the name.
        public void RefreshStyle()
        {
            // The real TMP_Style.RefreshStyle also converts the opening and closing definitions
            // into the tag arrays its parser reads; this stub keeps only the strings and the hash.
            m_HashCode = TMP_Settings.GetHashCodeCaseInSensitive(m_Name);
        }
    }

    public class TMP_StyleSheet : ScriptableObject
    {
        [SerializeField] private List<TMP_Style> m_StyleList = new List<TMP_Style>(1);
        private Dictionary<int, TMP_Style> m_StyleLookupDictionary;

        public List<TMP_Style> styles => m_StyleList;

        public TMP_Style GetStyle(int hashCode)
        {
            if (m_StyleLookupDictionary == null) LoadStyleDictionaryInternal();
            return m_StyleLookupDictionary.TryGetValue(hashCode, out var s) ? s : null;
        }
        public TMP_Style GetStyle(string name) => GetStyle(TMP_Settings.GetHashCodeCaseInSensitive(name));

        public void RefreshStyles() => LoadStyleDictionaryInternal();

        void LoadStyleDictionaryInternal()
        {
            m_StyleLookupDictionary = new Dictionary<int, TMP_Style>();
            foreach (var style in m_StyleList)
            {
                if (style == null) continue;
                style.RefreshStyle();
                if (!m_StyleLookupDictionary.ContainsKey(style.hashCode)) m_StyleLookupDictionary.Add(style.hashCode, style);
            }
        }
    }

    public class TMP_Settings : ScriptableObject
    {
        static TMP_StyleSheet s_StyleSheet;
        static bool s_Hooked;

        // The project's default style sheet: one shared sheet, fresh after each engine reset.
        public static TMP_StyleSheet defaultStyleSheet
        {
            get
            {
                if (!s_Hooked) { s_Hooked = true; Engine.OnReset += () => s_StyleSheet = null; }
                // An empty sheet is created on first use; TextMeshPro instead returns the style
                // sheet assigned in its TMP Settings asset.
                if (s_StyleSheet == null) s_StyleSheet = CreateInstance<TMP_StyleSheet>();
                return s_StyleSheet;
            }
        }
        public static TMP_StyleSheet GetStyleSheet() => defaultStyleSheet;

        internal static int GetHashCodeCaseInSensitive(string s)
        {
            int hashCode = 0;
            if (s == null) return 0;
            for (int i = 0; i < s.Length; i++) hashCode = ((hashCode << 5) + hashCode) ^ char.ToUpperInvariant(s[i]);
            return hashCode;
        }
    }
}
