// Stand-in for InControl's InputManager, InputDevice and InControlInputModule: working replacement.
// The active device is a stand-in pad whose controls the host sets (Engine.SetPadControl); its style is
// settable and rumble is recorded. Action sets are ticked on the engine's frame update.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        public string Name;
        public InputDeviceStyle DeviceStyle;
        public float LastVibrationLeft, LastVibrationRight;
        public int VibrationCount;

        public InputDevice(string name, InputDeviceStyle style = InputDeviceStyle.XboxOne) { Name = name; DeviceStyle = style; }

        public bool IsVibrating => LastVibrationLeft > 0f || LastVibrationRight > 0f;

        /// <summary>
        /// Only stores the two strengths and counts the call, so no motor is driven, while
        /// InControl passes the strengths on to the device's motors.
        /// </summary>
        public void Vibrate(float leftMotor, float rightMotor)
        {
            LastVibrationLeft = leftMotor;
            LastVibrationRight = rightMotor;
            VibrationCount++;
        }

        public void StopVibration() { LastVibrationLeft = 0f; LastVibrationRight = 0f; }
    }

    public static class InputManager
    {
        private static readonly List<PlayerActionSet> sets = new List<PlayerActionSet>();
        private static readonly List<InputDevice> devices = new List<InputDevice>();
        private static InputDevice activeDevice;
        private static bool hooked;

        public static InputDevice ActiveDevice
        {
            get { Hook(); return activeDevice; }
            set
            {
                Hook();
                if (value == null || value == activeDevice) return;
                if (!devices.Contains(value)) AttachDevice(value);
                activeDevice = value;
            }
        }

        public static void AttachDevice(InputDevice device)
        {
            Hook();
            if (devices.Contains(device)) return;
            devices.Add(device);
        }

        // Actions read nothing pressed for the rest of this frame; a control still held reads as newly pressed next frame.
        public static void ClearInputState()
        {
            foreach (var set in sets.ToArray()) set.ClearState();
        }

        internal static int Generation;

        internal static void Register(PlayerActionSet set) { Hook(); set.generation = Generation; sets.Add(set); }
        internal static void Unregister(PlayerActionSet set) => sets.Remove(set);

        private static InputDevice NewPad()
        {
            var pad = new InputDevice("Stand-in Gamepad");
            devices.Add(pad);
            return pad;
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.OnFrameUpdate -= Tick;
            Engine.OnFrameUpdate += Tick;
            Engine.OnReset -= Reset;
            Engine.OnReset += Reset;
            if (activeDevice == null) activeDevice = NewPad();
        }

        private static void Tick()
        {
            foreach (var set in sets.ToArray()) set.Tick();
            RawInput.EndFrame();
        }

        private static void Reset()
        {
            sets.Clear();
            Generation++;
            devices.Clear();
            activeDevice = null;
            RawInput.Reset();
            hooked = false;
        }
    }

    /// <summary>
    /// Holds the action fields and nothing else, so no UI events are sent, whereas InControl's
    /// module drives the event system from these actions.
    /// </summary>
    public class InControlInputModule : MonoBehaviour
    {
        public PlayerAction SubmitAction, CancelAction;
        public PlayerTwoAxisAction MoveAction;
    }
}
