// Stand-in for InControl's binding sources and listen options: working replacement, each binding
// reads its value from the engine's input state (keys, mouse, the host-set stand-in pad).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }
        public abstract BindingSourceType BindingSourceType { get; }
        internal abstract float GetValue();
        internal abstract string Serialize();

        internal static BindingSource Deserialize(string s)
        {
            if (s.Length < 3 || s[1] != ':') return null;
            string v = s.Substring(2);
            switch (s[0])
            {
                case 'K':
                    var keys = new List<Key>();
                    foreach (var part in v.Split('+'))
                        if (Enum.TryParse(part, out Key k)) keys.Add(k); else return null;
                    return new KeyBindingSource(keys.ToArray());
                case 'M': return Enum.TryParse(v, out Mouse m) ? new MouseBindingSource(m) : null;
                case 'D': return Enum.TryParse(v, out InputControlType c) ? new DeviceBindingSource(c) : null;
            }
            return null;
        }

        public bool Equals(BindingSource other) => !ReferenceEquals(other, null) && GetType() == other.GetType() && Serialize() == other.Serialize();
        public override bool Equals(object obj) => Equals(obj as BindingSource);
        public override int GetHashCode() => Serialize().GetHashCode();
        public override string ToString() => Name;
        public static bool operator ==(BindingSource a, BindingSource b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);
    }

    public struct KeyCombo
    {
        private readonly Key[] keys;
        public KeyCombo(params Key[] keys) { this.keys = keys.Where(k => k != Key.None).Distinct().ToArray(); }
        public int IncludeCount => keys == null ? 0 : keys.Length;
        public bool IsPressed => IncludeCount > 0 && keys.All(RawInput.KeyHeld);
        public override string ToString() => IncludeCount == 0 ? "None" : string.Join(" + ", keys);
        internal string Serialize() => IncludeCount == 0 ? "None" : string.Join("+", keys);
    }

    public class KeyBindingSource : BindingSource
    {
        public KeyCombo Control { get; private set; }
        public KeyBindingSource(params Key[] keys) { Control = new KeyCombo(keys); }
        public override string Name => Control.ToString();
        public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;
        internal override float GetValue() => Control.IsPressed ? 1f : 0f;
        internal override string Serialize() => "K:" + Control.Serialize();
    }

    public class MouseBindingSource : BindingSource
    {
        public Mouse Control { get; private set; }
        public MouseBindingSource(Mouse mouseControl) { Control = mouseControl; }
        public override string Name => Control.ToString();
        public override BindingSourceType BindingSourceType => BindingSourceType.MouseBindingSource;
        internal override float GetValue() => RawInput.MouseValue(Control);
        internal override string Serialize() => "M:" + Control;
    }

    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; private set; }
        public DeviceBindingSource(InputControlType control) { Control = control; }
        public override string Name => Control.ToString();
        public override BindingSourceType BindingSourceType => BindingSourceType.DeviceBindingSource;
        /// <summary>
        /// Reads the control by name from the one host-set pad through Engine, and takes no device
        /// argument, whereas InControl's device binding reads the control from the device passed to
        /// it.
        /// </summary>
        internal override float GetValue() => RawInput.PadValue(Control);
        internal override string Serialize() => "D:" + Control;
    }

    public class BindingListenOptions
    {
        public bool IncludeControllers = true;
        public bool IncludeUnknownControllers;
        public bool IncludeNonStandardControls = true;
        public bool IncludeKeys = true;
        public bool IncludeModifiersAsFirstClassKeys;
        public bool IncludeMouseButtons;
        public bool IncludeMouseScrollWheel;
        public bool AllowDuplicateBindingsPerSet;
        public bool UnsetDuplicateBindingsOnSet;
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
    }

    // Reads the engine's input state for the bindings and finds the control that just went down.
    internal static class RawInput
    {
        private static readonly Dictionary<Key, KeyCode[]> keyCodes = BuildKeyCodes();
        private static readonly InputControlType[] padControls = ((InputControlType[])Enum.GetValues(typeof(InputControlType)))
            .Where(c => c != InputControlType.None && (int)c < 200).ToArray();
        private static readonly Mouse[] mouseButtons = { Mouse.LeftButton, Mouse.RightButton, Mouse.MiddleButton };
        private static readonly HashSet<InputControlType> padHeld = new HashSet<InputControlType>();
        private static readonly HashSet<Mouse> mouseHeld = new HashSet<Mouse>();

        private static Dictionary<Key, KeyCode[]> BuildKeyCodes()
        {
            var map = new Dictionary<Key, KeyCode[]>();
            KeyCode[] Codes(params string[] names) => names.Select(n => Enum.TryParse(n, out KeyCode c) ? (KeyCode?)c : null)
                .Where(c => c.HasValue).Select(c => c.Value).ToArray();
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                string n = k.ToString();
                if (k == Key.None) continue;
                if (k == Key.Shift) map[k] = Codes("LeftShift", "RightShift");
                else if (k == Key.Control) map[k] = Codes("LeftControl", "RightControl");
                else if (k == Key.Alt) map[k] = Codes("LeftAlt", "RightAlt");
                else if (k == Key.Command) map[k] = Codes("LeftCommand", "RightCommand", "LeftApple", "RightApple");
                else if (k == Key.LeftCommand) map[k] = Codes("LeftCommand", "LeftApple");
                else if (k == Key.RightCommand) map[k] = Codes("RightCommand", "RightApple");
                else if (n.StartsWith("Key") && n.Length == 4) map[k] = Codes("Alpha" + n[3]);
                else if (n.StartsWith("Pad") && n.Length == 4) map[k] = Codes("Keypad" + n[3]);
                else if (k == Key.Backquote) map[k] = Codes("BackQuote");
                else map[k] = Codes(n);
            }
            return map;
        }

        internal static bool KeyHeld(Key k) => keyCodes.TryGetValue(k, out var codes) && codes.Any(Input.GetKey);

        internal static float MouseValue(Mouse m)
        {
            switch (m)
            {
                case Mouse.LeftButton: return Input.GetMouseButton(0) ? 1f : 0f;
                case Mouse.RightButton: return Input.GetMouseButton(1) ? 1f : 0f;
                case Mouse.MiddleButton: return Input.GetMouseButton(2) ? 1f : 0f;
                case Mouse.PositiveX: return Math.Max(0f, Input.GetAxisRaw("Mouse X"));
                case Mouse.NegativeX: return Math.Max(0f, -Input.GetAxisRaw("Mouse X"));
                case Mouse.PositiveY: return Math.Max(0f, Input.GetAxisRaw("Mouse Y"));
                case Mouse.NegativeY: return Math.Max(0f, -Input.GetAxisRaw("Mouse Y"));
                case Mouse.PositiveScrollWheel: return Math.Max(0f, Input.mouseScrollDelta.y);
                case Mouse.NegativeScrollWheel: return Math.Max(0f, -Input.mouseScrollDelta.y);
            }
            return 0f;
        }

        private static float Pad(InputControlType c) => Engine.GetPadControl(c.ToString());

        // A stick direction is its own control or the matching half of the stick's axis, whichever is larger.
        internal static float PadValue(InputControlType c)
        {
            float v = Pad(c);
            switch (c)
            {
                case InputControlType.LeftStickUp: return Math.Max(v, Pad(InputControlType.LeftStickY));
                case InputControlType.LeftStickDown: return Math.Max(v, -Pad(InputControlType.LeftStickY));
                case InputControlType.LeftStickRight: return Math.Max(v, Pad(InputControlType.LeftStickX));
                case InputControlType.LeftStickLeft: return Math.Max(v, -Pad(InputControlType.LeftStickX));
                case InputControlType.RightStickUp: return Math.Max(v, Pad(InputControlType.RightStickY));
                case InputControlType.RightStickDown: return Math.Max(v, -Pad(InputControlType.RightStickY));
                case InputControlType.RightStickRight: return Math.Max(v, Pad(InputControlType.RightStickX));
                case InputControlType.RightStickLeft: return Math.Max(v, -Pad(InputControlType.RightStickX));
            }
            return v;
        }

        private static bool IsModifier(Key k) => k >= Key.LeftShift && k <= Key.RightControl;

        private static Key Generic(Key k)
        {
            if (k == Key.LeftShift || k == Key.RightShift) return Key.Shift;
            if (k == Key.LeftAlt || k == Key.RightAlt) return Key.Alt;
            if (k == Key.LeftControl || k == Key.RightControl) return Key.Control;
            return Key.Command;
        }

        // The first control allowed by the options that went down this frame, or null.
        internal static BindingSource Detect(BindingListenOptions o)
        {
            if (o.IncludeKeys)
                foreach (var pair in keyCodes)
                {
                    if (pair.Key <= Key.Control || !pair.Value.Any(Input.GetKeyDown)) continue;
                    Key k = IsModifier(pair.Key) && !o.IncludeModifiersAsFirstClassKeys ? Generic(pair.Key) : pair.Key;
                    return new KeyBindingSource(k);
                }
            if (o.IncludeMouseButtons)
                foreach (var m in mouseButtons)
                    if (MouseValue(m) > 0.5f && !mouseHeld.Contains(m)) return new MouseBindingSource(m);
            if (o.IncludeMouseScrollWheel)
            {
                if (MouseValue(Mouse.PositiveScrollWheel) > 0f) return new MouseBindingSource(Mouse.PositiveScrollWheel);
                if (MouseValue(Mouse.NegativeScrollWheel) > 0f) return new MouseBindingSource(Mouse.NegativeScrollWheel);
            }
            if (o.IncludeControllers)
                foreach (var c in padControls)
                    if (PadValue(c) > 0.5f && !padHeld.Contains(c)) return new DeviceBindingSource(c);
            return null;
        }

        // Called once a frame after detection, so "went down" compares against the previous frame.
        internal static void EndFrame()
        {
            mouseHeld.Clear();
            foreach (var m in mouseButtons) if (MouseValue(m) > 0.5f) mouseHeld.Add(m);
            padHeld.Clear();
            foreach (var c in padControls) if (PadValue(c) > 0.5f) padHeld.Add(c);
        }

        internal static void Reset() { mouseHeld.Clear(); padHeld.Clear(); }
    }
}
