// Stand-in for InControl's PlayerActionSet / PlayerAction / one- and two-axis actions: working
// replacement. A set samples all its actions once a frame (on first read, or at the engine's frame
// update), listens for new bindings, and saves/loads its bindings as text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> actions = new List<PlayerAction>();
        private int sampledFrame = -1;
        internal PlayerAction listening;
        internal int listenFrame;
        internal int generation = -1;
        private bool destroyed;

        public ReadOnlyCollection<PlayerAction> Actions => actions.AsReadOnly();
        public BindingSourceType LastInputType { get; private set; } = BindingSourceType.None;
        public InputDeviceStyle LastDeviceStyle { get; private set; } = InputDeviceStyle.Unknown;
        public event Action<BindingSourceType> OnLastInputTypeChanged;
        public BindingListenOptions ListenOptions = new BindingListenOptions();

        protected PlayerActionSet() { InputManager.Register(this); }

        public PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

        internal void AddAction(PlayerAction action) => actions.Add(action);

        public PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
            => new PlayerOneAxisAction(negativeAction, positiveAction);

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction,
            PlayerAction negativeYAction, PlayerAction positiveYAction)
            => new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);

        public void Destroy() { destroyed = true; listening = null; InputManager.Unregister(this); }

        // Rolls last frame's state and reads every action's bindings, once per engine frame.
        internal void Sample()
        {
            int frame = Time.frameCount;
            if (frame == sampledFrame) return;
            if (!destroyed && generation != InputManager.Generation) InputManager.Register(this); // a set kept across an engine reset
            sampledFrame = frame;
            BindingSource driver = null;
            foreach (var a in actions)
            {
                var b = a.Sample();
                if (b != null && driver == null) driver = b;
            }
            if (driver == null) return;
            var device = InputManager.ActiveDevice;
            var type = driver.BindingSourceType;
            if (type == BindingSourceType.DeviceBindingSource) LastDeviceStyle = device.DeviceStyle;
            if (type == LastInputType) return;
            LastInputType = type;
            OnLastInputTypeChanged?.Invoke(type);
        }

        internal void ClearState()
        {
            sampledFrame = Time.frameCount;
            foreach (var a in actions) a.ClearState();
        }

        // Engine frame update: sample, take a new binding if listening, report binding changes.
        internal void Tick()
        {
            Sample();
            var action = listening;
            if (action != null && Time.frameCount > listenFrame)
            {
                var options = action.ListenOptions ?? ListenOptions;
                var found = RawInput.Detect(options);
                if (found != null) action.OnBindingDetected(found, options);
            }
            foreach (var a in actions.ToArray()) a.FlushBindingsChanged();
        }

        /// <summary>
        /// Bindings are written as plain text, one tab-separated line per action under a version
        /// line, and Load accepts only that form; InControl's Save returns Base64-encoded binary
        /// data instead, so saves from one are not read by the other.
        /// </summary>
        public string Save()
        {
            var sb = new StringBuilder("InControlStandIn 1\n");
            foreach (var a in actions)
            {
                sb.Append(a.Name.Replace('\t', ' ').Replace('\n', ' '));
                foreach (var b in a.Bindings) sb.Append('\t').Append(b.Serialize());
                sb.Append('\n');
            }
            return sb.ToString();
        }

        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data)) return;
            var lines = data.Replace("\r", "").Split('\n');
            if (lines[0] != "InControlStandIn 1") return;
            for (int i = 1; i < lines.Length; i++)
            {
                var parts = lines[i].Split('\t');
                var action = actions.FirstOrDefault(a => a.Name == parts[0]);
                if (action == null) continue;
                action.ClearBindings();
                for (int p = 1; p < parts.Length; p++)
                {
                    var b = BindingSource.Deserialize(parts[p]);
                    if (b != null) action.AddBinding(b);
                }
            }
        }
    }

    public class PlayerAction
    {
        private readonly List<BindingSource> bindings = new List<BindingSource>();
        private readonly List<BindingSource> defaultBindings = new List<BindingSource>();
        private float value, lastValue;
        private bool state, lastState, bindingsChanged;

        public string Name { get; private set; }
        public PlayerActionSet Owner { get; private set; }
        public float StateThreshold;
        /// <summary>
        /// Both repeat delays are stored, but nothing in this stub reads them and it has no repeat
        /// events, while in InControl they set how soon and how often a held control reports
        /// WasRepeated.
        /// </summary>
        public float FirstRepeatDelay = 0.8f;
        public float RepeatDelay = 0.1f;
        public BindingListenOptions ListenOptions;
        public event Action OnBindingsChanged;

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            owner.AddAction(this);
        }

        public float Value { get { Owner.Sample(); return value; } }
        public bool IsPressed { get { Owner.Sample(); return state; } }
        public bool WasPressed { get { Owner.Sample(); return state && !lastState; } }
        public bool WasReleased { get { Owner.Sample(); return !state && lastState; } }

        // New value is the strongest binding's; returns that binding when the value changed to non-zero.
        internal BindingSource Sample()
        {
            lastValue = value;
            lastState = state;
            float v = 0f;
            BindingSource driver = null;
            foreach (var b in bindings)
            {
                float bv = b.GetValue();
                if (bv > v) { v = bv; driver = b; }
            }
            value = v;
            state = v > StateThreshold;
            return Math.Abs(value - lastValue) > 1e-5f ? driver : null;
        }

        internal void ClearState() { value = lastValue = 0f; state = lastState = false; }

        public ReadOnlyCollection<BindingSource> Bindings => new List<BindingSource>(bindings).AsReadOnly();

        public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));
        public void AddDefaultBinding(Mouse control) => AddDefaultBinding(new MouseBindingSource(control));
        public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));

        public void AddDefaultBinding(BindingSource binding)
        {
            if (binding == null || defaultBindings.Contains(binding)) return;
            defaultBindings.Add(binding);
            AddBinding(binding);
        }

        public bool AddBinding(BindingSource binding)
        {
            if (binding == null || bindings.Contains(binding)) return false;
            bindings.Add(binding);
            bindingsChanged = true;
            return true;
        }

        public void RemoveBinding(BindingSource binding)
        {
            if (binding != null && bindings.Remove(binding)) bindingsChanged = true;
        }

        public bool HasBinding(BindingSource binding) => binding != null && bindings.Contains(binding);

        public void ClearBindings()
        {
            if (bindings.Count > 0) bindingsChanged = true;
            bindings.Clear();
        }

        public void ResetBindings()
        {
            bindings.Clear();
            bindings.AddRange(defaultBindings);
            bindingsChanged = true;
        }

        public void ListenForBinding()
        {
            Owner.listening = this;
            Owner.listenFrame = Time.frameCount;
        }

        public void StopListeningForBinding()
        {
            if (Owner.listening == this) Owner.listening = null;
        }

        internal void OnBindingDetected(BindingSource binding, BindingListenOptions options)
        {
            if (options.OnBindingFound != null && !options.OnBindingFound(this, binding)) return;
            if (HasBinding(binding))
            {
                options.OnBindingRejected?.Invoke(this, binding, BindingSourceRejectionType.DuplicateBindingOnAction);
                return;
            }
            if (!options.AllowDuplicateBindingsPerSet)
            {
                var others = Owner.Actions.Where(a => a != this && a.HasBinding(binding)).ToList();
                if (others.Count > 0)
                {
                    if (!options.UnsetDuplicateBindingsOnSet)
                    {
                        options.OnBindingRejected?.Invoke(this, binding, BindingSourceRejectionType.DuplicateBindingOnActionSet);
                        return;
                    }
                    foreach (var other in others) other.RemoveBinding(binding);
                }
            }
            StopListeningForBinding();
            AddBinding(binding);
        }

        // Binding changes are reported once, at the engine frame update after they happened.
        internal void FlushBindingsChanged()
        {
            if (!bindingsChanged) return;
            bindingsChanged = false;
            OnBindingsChanged?.Invoke();
        }
    }

    public class PlayerOneAxisAction
    {
        private readonly PlayerAction negative, positive;
        internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction) { negative = negativeAction; positive = positiveAction; }
        public float Value => positive.Value - negative.Value;
    }

    // Not Raw: the vector is clamped to the unit circle, as a processed stick would be.
    public class PlayerTwoAxisAction
    {
        private readonly PlayerAction left, right, down, up;
        public bool Raw;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            left = negativeX; right = positiveX; down = negativeY; up = positiveY;
        }

        public Vector2 Value
        {
            get
            {
                var v = new Vector2(right.Value - left.Value, up.Value - down.Value);
                float m = (float)Math.Sqrt(v.x * v.x + v.y * v.y);
                return Raw || m <= 1f ? v : new Vector2(v.x / m, v.y / m);
            }
        }

        public float X => Value.x;
        public float Y => Value.y;
    }
}
