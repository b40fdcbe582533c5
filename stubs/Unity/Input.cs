// Stand-in for Unity's Input System: devices with named controls, action assets read from .inputactions JSON,
// PlayerInput with control schemes, and InputState.onChange. A host or test adds devices and presses their controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal readonly List<InputControl> children = new List<InputControl>();
        internal int pressFrame = -1;

        internal InputControl(string name, InputDevice device)
        {
            this.name = name;
            this.device = device ?? (InputDevice)this;
        }

        public string name { get; internal set; }
        /// <summary>The name in words, capitalized: "leftShift" shows as "Left Shift".</summary>
        public string displayName
        {
            get
            {
                var words = System.Text.RegularExpressions.Regex.Replace(name, "([a-z])([A-Z0-9])", "$1 $2");
                return char.ToUpperInvariant(words[0]) + words.Substring(1);
            }
        }
        public InputDevice device { get; }
        public bool isPressed { get; private set; }

        internal InputControl Add(string childName)
        {
            var child = new InputControl(childName, device);
            children.Add(child);
            return child;
        }

        internal InputControl Find(IEnumerable<string> path)
        {
            var control = this;
            foreach (var part in path)
            {
                control = control.children.FirstOrDefault(c => string.Equals(c.name, part, StringComparison.OrdinalIgnoreCase));
                if (control == null) return null;
            }
            return control;
        }

        /// <summary>Stand-in for the device: the control goes down, and the input system reports the change.</summary>
        public void Press() => SetPressed(true);
        public void Release() => SetPressed(false);

        void SetPressed(bool pressed)
        {
            if (pressed && !isPressed) pressFrame = Time.frameCount + 1;
            isPressed = pressed;
            device.MakeCurrent();
            InputState.RaiseChange(device);
        }

        public override string ToString() => device == this ? name : $"{device.name}/{name}";
    }

    public class StickControl : InputControl
    {
        internal StickControl(string name, InputDevice device) : base(name, device)
        {
            // Sticks here have only the four direction buttons; Unity's StickControl also has x
            // and y axes, so a path such as "<Gamepad>/leftStick/x" finds nothing here.
            foreach (var direction in new[] { "up", "down", "left", "right" }) children.Add(new InputControl(direction, device));
        }

        public InputControl up => children[0];
        public InputControl down => children[1];
        public InputControl left => children[2];
        public InputControl right => children[3];
    }

    public abstract class InputDevice : InputControl
    {
        protected InputDevice(params string[] controls) : base(null, null)
        {
            name = GetType().Name;
            foreach (var control in controls) Add(control);
        }

        internal abstract void MakeCurrent();
        internal abstract void ClearCurrent();
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Only the letters and these eleven keys exist; Unity's Keyboard also has digits, function
        /// keys and more, so a path such as "&lt;Keyboard&gt;/1" finds nothing here.
        /// </summary>
        public Keyboard() : base(Enumerable.Range('a', 26).Select(c => ((char)c).ToString())
            .Concat(new[] { "space", "enter", "escape", "tab", "backspace", "leftShift", "leftCtrl", "upArrow", "downArrow", "leftArrow", "rightArrow" }).ToArray()) { }
        public static Keyboard current { get; private set; }
        internal override void MakeCurrent() => current = this;
        internal override void ClearCurrent() => current = current == this ? null : current;
    }

    public class Mouse : InputDevice
    {
        public Mouse() : base("leftButton", "rightButton", "middleButton") { }
        public static Mouse current { get; private set; }
        internal override void MakeCurrent() => current = this;
        internal override void ClearCurrent() => current = current == this ? null : current;
    }

    public class Pen : InputDevice
    {
        public Pen() : base("tip") { }
        public static Pen current { get; private set; }
        internal override void MakeCurrent() => current = this;
        internal override void ClearCurrent() => current = current == this ? null : current;
    }

    public class Touchscreen : InputDevice
    {
        public Touchscreen() : base("press") { }
        public static Touchscreen current { get; private set; }
        internal override void MakeCurrent() => current = this;
        internal override void ClearCurrent() => current = current == this ? null : current;
    }

    public enum GamepadButton
    {
        DpadUp, DpadDown, DpadLeft, DpadRight, North, East, South, West, LeftStick, RightStick,
        LeftShoulder, RightShoulder, Start, Select, LeftTrigger, RightTrigger,
        /// <summary>
        /// Unity's enum also has the Cross, Circle, Square and Triangle aliases, which this one
        /// lacks.
        /// </summary>
        Y = North, B = East, A = South, X = West
    }

    public class Gamepad : InputDevice
    {
        static readonly string[] buttons = { "buttonNorth", "buttonEast", "buttonSouth", "buttonWest", "leftStickPress", "rightStickPress",
            "leftShoulder", "rightShoulder", "start", "select", "leftTrigger", "rightTrigger" };

        public Gamepad() : base(buttons)
        {
            foreach (var stick in new[] { "dpad", "leftStick", "rightStick" }) children.Add(new StickControl(stick, this));
        }

        public static Gamepad current { get; private set; }
        public StickControl dpad => (StickControl)Find(new[] { "dpad" });
        public StickControl leftStick => (StickControl)Find(new[] { "leftStick" });
        public StickControl rightStick => (StickControl)Find(new[] { "rightStick" });

        public InputControl this[GamepadButton button] => button switch
        {
            GamepadButton.DpadUp => dpad.up,
            GamepadButton.DpadDown => dpad.down,
            GamepadButton.DpadLeft => dpad.left,
            GamepadButton.DpadRight => dpad.right,
            _ => children[(int)button - (int)GamepadButton.North],
        };

        internal override void MakeCurrent() => current = this;
        internal override void ClearCurrent() => current = current == this ? null : current;
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();

        public static T AddDevice<T>(string name = null) where T : InputDevice, new()
        {
            var device = new T();
            if (name != null) device.name = name;
            devices.Add(device);
            device.MakeCurrent();
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            devices.Remove(device);
            device.ClearCurrent();
        }

        internal static void Reset()
        {
            foreach (var device in devices.ToList()) RemoveDevice(device);
            InputState.Reset();
        }
    }

    public static class InputControlPath
    {
        /// <summary>Resolves a binding path such as "&lt;Gamepad&gt;/dpad/up" on the given device, or returns null.</summary>
        public static InputControl TryFindControl(InputControl control, string path)
        {
            var parts = path.Split('/');
            var layout = parts[0].Trim('<', '>');
            // Only plain "<Layout>/name/name" paths resolve; usages, wildcards and the other path
            // forms Unity accepts give null here.
            for (var type = control.device.GetType(); type != typeof(InputDevice); type = type.BaseType)
                if (type.Name == layout) return control.device.Find(parts.Skip(1));
            return null;
        }
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>True when every group of this mask is among the binding's groups (a mask without groups matches all).</summary>
        public bool Matches(InputBinding binding)
        {
            // Only groups are compared; Unity's Matches also checks the mask's path, action and
            // name when they are set.
            if (string.IsNullOrEmpty(groups)) return true;
            var bindingGroups = (binding.groups ?? "").Split(';');
            return groups.Split(';').All(g => bindingGroups.Contains(g));
        }
    }

    /// <summary>
    /// In Unity an action reads nothing until it is enabled; these need no Enable and see every
    /// added device.
    /// </summary>
    public class InputAction
    {
        internal InputAction(string name, List<InputBinding> bindings)
        {
            this.name = name;
            this.bindings = bindings;
        }

        public string name { get; }
        public IReadOnlyList<InputBinding> bindings { get; }

        /// <summary>True in the frame that follows a bound control going down.</summary>
        public bool WasPressedThisFrame() =>
            bindings.Any(b => InputSystem.devices.Any(d => InputControlPath.TryFindControl(d, b.path ?? "")?.pressFrame == Time.frameCount));
    }

    public class InputActionMap : IEnumerable<InputAction>
    {
        internal InputActionMap(string name, List<InputAction> actions)
        {
            this.name = name;
            this.actions = actions;
        }

        public string name { get; }
        public IReadOnlyList<InputAction> actions { get; }
        public IEnumerator<InputAction> GetEnumerator() => actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionAsset : Object
    {
        internal readonly List<(string scheme, string[] layouts)> controlSchemes = new List<(string, string[])>();
        public List<InputActionMap> actionMaps { get; } = new List<InputActionMap>();

        public InputAction FindAction(string mapAndAction)
        {
            // Only the "map/action" form works here, and names must match case included; a bare
            // action name throws here, while Unity searches all maps and ignores case.
            var parts = mapAndAction.Split('/');
            return actionMaps.FirstOrDefault(m => m.name == parts[0])?.actions.FirstOrDefault(a => a.name == parts[1]);
        }

        /// <summary>Reads the JSON of an .inputactions file (maps with actions and bindings, and control schemes).</summary>
        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = new InputActionAsset { name = (string)root["name"] };
            foreach (var map in root["maps"])
            {
                var bindings = map["bindings"].Select(b => new InputBinding
                {
                    name = (string)b["name"],
                    path = (string)b["path"],
                    groups = (string)b["groups"],
                    action = (string)b["action"],
                    isComposite = (bool?)b["isComposite"] ?? false,
                    isPartOfComposite = (bool?)b["isPartOfComposite"] ?? false,
                }).ToList();
                var actions = map["actions"].Select(a => (string)a["name"])
                    .Select(n => new InputAction(n, bindings.Where(b => b.action == n).ToList())).ToList();
                asset.actionMaps.Add(new InputActionMap((string)map["name"], actions));
            }
            foreach (var scheme in root["controlSchemes"] ?? new JArray())
                asset.controlSchemes.Add(((string)scheme["bindingGroup"], scheme["devices"].Select(d => ((string)d["devicePath"]).Trim('<', '>')).ToArray()));
            return asset;
        }

        internal string SchemeFor(InputDevice device) =>
            controlSchemes.FirstOrDefault(s => s.layouts.Any(l => InputControlPath.TryFindControl(device, $"<{l}>") != null)).scheme;
    }

    /// <summary>Switches its control scheme to the one that holds the device the player last used.</summary>
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public string currentControlScheme { get; private set; }

        void OnEnable()
        {
            var device = InputSystem.devices.FirstOrDefault(d => actions.SchemeFor(d) != null);
            currentControlScheme = device != null ? actions.SchemeFor(device) : actions.controlSchemes.FirstOrDefault().scheme;
            InputState.onChange += OnChange;
        }

        void OnDisable() => InputState.onChange -= OnChange;

        /// <summary>
        /// Any press or release on a device that fits a scheme switches the scheme here; no devices
        /// are paired, and the switch cannot be turned off as Unity's PlayerInput allows.
        /// </summary>
        void OnChange(InputDevice device, InputEventPtr eventPtr) => currentControlScheme = actions.SchemeFor(device) ?? currentControlScheme;
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct InputEventPtr
    {
        internal InputEventPtr(bool valid) { this.valid = valid; }
        public bool valid { get; }
    }

    public static class InputState
    {
        public static event Action<InputDevice, InputEventPtr> onChange;
        /// <summary>
        /// Only Press and Release raise this here, and the event pointer carries no data; Unity
        /// raises it for each state change a device receives.
        /// </summary>
        internal static void RaiseChange(InputDevice device) => onChange?.Invoke(device, new InputEventPtr(true));
        internal static void Reset() => onChange = null;
    }
}
