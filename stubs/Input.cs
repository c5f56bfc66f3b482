// Stand-in for Unity's Input System package (a keyboard, a mouse and actions bound to them), not the package.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        private static readonly List<ButtonControl> _tapped = new List<ButtonControl>();

        /// <summary>Lets go of the buttons that were down for one frame only.</summary>
        internal static void EndFrame()
        {
            foreach (var b in _tapped) b.Release();
            _tapped.Clear();
        }

        internal static void ReleaseAll()
        {
            foreach (var device in new InputDevice[] { Keyboard.current, Mouse.current })
                foreach (var control in device._controls.Values) if (control is ButtonControl b) b.Release();
            Mouse.current.position.Set(Vector2.zero);
            _tapped.Clear();
        }

        internal static void Tap(ButtonControl b) => _tapped.Add(b);
    }

    public class ButtonControl : InputControl
    {
        private int _pressFrame = -1;
        public bool isPressed { get; private set; }
        /// <summary>True in the one frame the button went down.</summary>
        public bool wasPressedThisFrame => isPressed && _pressFrame == Time.frameCount;

        /// <summary>Down from the next frame until released.</summary>
        public void Press() { if (!isPressed) _pressFrame = Time.frameCount + 1; isPressed = true; }
        /// <summary>Down for the next frame only.</summary>
        public void PressOnce() { Press(); Tap(this); }
        public void Release() => isPressed = false;
    }

    public class Vector2Control : InputControl
    {
        private Vector2 _value;
        public Vector2 ReadValue() => _value;
        public void Set(Vector2 value) => _value = value;
    }

    public class InputDevice
    {
        internal readonly Dictionary<string, InputControl> _controls = new Dictionary<string, InputControl>();
        /// <summary>
        /// A name with no control gives null in this stub, unlike the Input System, whose indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public InputControl this[string name] => _controls.TryGetValue(name, out var c) ? c : null;
        protected T Add<T>(string name, T control) where T : InputControl { _controls[name] = control; return control; }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
        public ButtonControl escapeKey { get; }
        public ButtonControl spaceKey { get; }

        private Keyboard()
        {
            escapeKey = Add("escape", new ButtonControl());
            spaceKey = Add("space", new ButtonControl());
            // Only these six keys exist here, so any other key name looked up through the indexer
            // gives null.
            foreach (var key in new[] { "e", "q", "r", "w" }) Add(key, new ButtonControl());
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; }

        private Mouse()
        {
            position = Add("position", new Vector2Control());
            foreach (var button in new[] { "leftButton", "rightButton", "middleButton" }) Add(button, new ButtonControl());
        }
    }

    public enum InputActionType { Value, Button }

    /// <summary>An action with one binding such as &lt;Keyboard&gt;/e; a disabled action reads nothing.</summary>
    public class InputAction
    {
        private readonly InputControl _control;
        private bool _enabled;

        /// <summary>
        /// The name and type arguments are ignored in this stub, and any binding without the
        /// Keyboard prefix resolves on the mouse.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            int slash = binding.IndexOf('/');
            InputDevice device = binding.StartsWith("<Keyboard>") ? Keyboard.current : Mouse.current;
            _control = device[binding.Substring(slash + 1)];
        }

        public void Enable() => _enabled = true;
        public void Disable() => _enabled = false;
        private ButtonControl Button => _enabled ? _control as ButtonControl : null;
        public bool IsPressed() => Button?.isPressed == true;
        public bool WasPressedThisFrame() => Button?.wasPressedThisFrame == true;
        /// <summary>
        /// A value type other than the control's gives default in this stub, where the Input System
        /// throws InvalidOperationException.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct =>
            _enabled && _control is Vector2Control v && v.ReadValue() is TValue value ? value : default;
    }
}
