// Stand-in for Sirenix.OdinInspector (Odin Inspector): plain stand-in, editor attributes only, no behaviour.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public abstract class PropertyGroupAttribute : Attribute
    {
        public string GroupID, GroupName;
        public float Order;
        protected PropertyGroupAttribute(string groupId, float order = 0) { GroupID = groupId; GroupName = groupId; Order = order; }
    }

    public class FoldoutGroupAttribute : PropertyGroupAttribute
    {
        public bool Expanded;
        public FoldoutGroupAttribute(string groupName, float order = 0) : base(groupName, order) { }
    }

    public class BoxGroupAttribute : PropertyGroupAttribute
    {
        public bool ShowLabel, CenterLabel;
        public BoxGroupAttribute(string group = "_DefaultBoxGroup", bool showLabel = true, bool centerLabel = false, float order = 0)
            : base(group, order) { ShowLabel = showLabel; CenterLabel = centerLabel; }
    }

    public class ButtonGroupAttribute : PropertyGroupAttribute
    {
        public ButtonGroupAttribute(string group = "_DefaultGroup", float order = 0) : base(group, order) { }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public string Name;
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        public string Condition; public object Value; public bool Animate = true;
        public ShowIfAttribute(string condition, bool animate = true) { Condition = condition; Animate = animate; }
        public ShowIfAttribute(string condition, object optionalValue, bool animate = true) { Condition = condition; Value = optionalValue; Animate = animate; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class HideIfAttribute : Attribute
    {
        public string Condition; public object Value; public bool Animate = true;
        public HideIfAttribute(string condition, bool animate = true) { Condition = condition; Animate = animate; }
        public HideIfAttribute(string condition, object optionalValue, bool animate = true) { Condition = condition; Value = optionalValue; Animate = animate; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class TitleAttribute : Attribute
    {
        public string Title, Subtitle;
        public TitleAttribute(string title, string subtitle = null) { Title = title; Subtitle = subtitle; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class OnValueChangedAttribute : Attribute
    {
        public string Action; public bool IncludeChildren;
        public OnValueChangedAttribute(string action, bool includeChildren = false) { Action = action; IncludeChildren = includeChildren; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class GUIColorAttribute : Attribute
    {
        public float R, G, B, A;
        public GUIColorAttribute(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class EnumToggleButtonsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class HideInEditorModeAttribute : Attribute { }
}
