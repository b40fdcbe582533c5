/*
 * Static record of platform capabilities, screen metrics and which input device the player is
 * currently using. A caller must call StartListeners to receive Input System state changes and
 * Update every frame to detect resolution changes; PlatformController does both. Each state change
 * is classified by device type and, when it means a switch, one of four setters clears the other
 * using-flags and raises a device-specific event followed by onChangePrimaryInput. Display helpers
 * convert between Unity's FullScreenMode and the project's DisplayMode.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace Galnefen
{
    public static class PlatformState
    {
        /// <summary>
        /// Raised from Update whenever the width or height differs from the last size seen.
        /// </summary>
        public static Action onChangeScreenSize;

        /// <summary>
        /// Start at zero, so the first Update reports a change unless the screen itself is 0 by 0.
        /// </summary>
        private static int oldWidth;
        private static int oldHeight;

        private static StringBuilder logStringBuilder = new StringBuilder();

        /// <summary>
        /// Returns true if the current platform is something we'd consider full
        /// desktop functionality like mouse, Quit support, outgoing links, etc.
        /// </summary>
        public static bool isDesktop { get; private set; }
        
        /// <summary>
        /// Returns true if the current platform is a tablet like the iPad.
        /// </summary>
        public static bool isTablet { get; private set; }

        /// <summary>
        /// Returns true if the current platform supports calling Application.Quit
        /// </summary>
        public static bool supportsQuit { get; private set; }

        /// <summary>
        /// Returns true if the current platform supports an outgoing Application.OpenURL (etc)
        /// </summary>
        public static bool supportsOutgoingLinks { get; private set; }

        public static void StartListeners()
        {
            StartInputListeners();
        }

        public static void StopListeners()
        {
            StopInputListeners();
        }

        /// <summary>
        /// Polls the screen size, then sets the sleep timeout from the current input: never sleep
        /// with a gamepad, the system setting otherwise.
        /// </summary>
        public static void Update()
        {
            PollDisplay();

            Screen.sleepTimeout = isUsingGamepad ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// Fixed desktop values; nothing here inspects the actual platform.
        /// </summary>
        public static void InitializeStaticValues()
        {
            isDesktop = true;
            isTablet = false;
            supportsQuit = true;
            supportsOutgoingLinks = true;
        }

        private static void Log(string text, string tag, UnityEngine.Object context = null)
        {
            Debug.Log(text, context);
        }

        // ---------------------------
        // Display
        // ---------------------------
        // - Screen metrics
        // - Windowing
        // ---------------------------

        /// <summary>
        /// Returns true if the current display has a width greater than or equal to its height.
        /// </summary>
        public static bool isLandscape => Screen.width >= Screen.height;

        /// <summary>
        /// Returns true if the current display has a height greater than its width
        /// </summary>
        public static bool isPortrait => Screen.height > Screen.width;

        /// <summary>
        /// Returns the current windowing mode
        /// </summary>
        public static DisplayMode displayMode => GetDisplayMode(Screen.fullScreenMode);

        /// <summary>
        /// Returns true if the current platform allows for manual resolution changes and external display by default
        /// </summary>
        public static bool canChangeResolution => isDesktop;

        private static void PollDisplay()
        {
            var screenWidth = Screen.width;
            var screenHeight = Screen.height;
            // A change in either dimension fires one event, then both are stored; e.g. going from
            // 1920x1080 to 1280x720 fires once, and later polls at 1280x720 stay quiet.
            if (screenWidth != oldWidth || screenHeight != oldHeight)
            {
                onChangeScreenSize?.Invoke();
                // Reads Screen again rather than the locals; the stored values are what the next
                // poll compares against.
                oldWidth = Screen.width;
                oldHeight = Screen.height;
            }
        }

        /// <summary>
        /// Maps the project's display mode to Unity's; any other value logs an error and falls back
        /// to exclusive full screen.
        /// </summary>
        public static FullScreenMode GetFullScreenMode(DisplayMode displayMode)
        {
            switch (displayMode)
            {
            case DisplayMode.Windowed:
                return FullScreenMode.Windowed;
            case DisplayMode.Borderless:
                return FullScreenMode.FullScreenWindow;
            case DisplayMode.Fullscreen:
                return FullScreenMode.ExclusiveFullScreen;
            default:
                Debug.LogError("Unsupported DisplayMode");
                return FullScreenMode.ExclusiveFullScreen;
            }
        }

        /// <summary>
        /// Not an exact inverse of GetFullScreenMode: MaximizedWindow also becomes Fullscreen, so a
        /// round trip turns it into ExclusiveFullScreen; unknown values give
        /// DisplayMode.Unsupported with a warning.
        /// </summary>
        public static DisplayMode GetDisplayMode(FullScreenMode fullScreenMode)
        {
            switch (fullScreenMode)
            {
            case FullScreenMode.Windowed:
                return DisplayMode.Windowed;
            case FullScreenMode.FullScreenWindow:
                return DisplayMode.Borderless;
            case FullScreenMode.MaximizedWindow:
                return DisplayMode.Fullscreen;
            case FullScreenMode.ExclusiveFullScreen:
                return DisplayMode.Fullscreen;
            default:
                Debug.LogWarning("Unsupported FullScreenMode");
                return DisplayMode.Unsupported;
            }
        }

        // ---------------------------
        // Input - Checks
        // ---------------------------
        // - Availability
        // ---------------------------

        public static bool hasTouch => Touchscreen.current != null;
        /// <summary>
        /// Each check only tests that the Input System currently reports a device of that type, not
        /// that the player is using it.
        /// </summary>
        public static bool hasMouse => Mouse.current != null;
        public static bool hasPen => Pen.current != null;
        public static bool hasKeyboard => Keyboard.current != null;
        public static bool hasGamepad => Gamepad.current != null;

        // ---------------------------
        // Input - State
        // ---------------------------
        // - Tracking
        // - Events
        // ---------------------------

        public static bool isUsingTouch { get; private set; }
        /// <summary>
        /// Once a setter has run, exactly one of these four is true; all start false until the
        /// first qualifying input.
        /// </summary>
        public static bool isUsingMouse { get; private set; }
        public static bool isUsingGamepad { get; private set; }
        public static bool isUsingPen { get; private set; }

        /// <summary>
        /// Fired after the device-specific event on each switch, and not again while the same
        /// device keeps sending input.
        /// </summary>
        public static Action onChangePrimaryInput;
        public static Action onChangeTouch;
        public static Action onChangeGamepad;
        public static Action onChangeMouse;
        public static Action onChangePen;

        private static void StartInputListeners()
        {
            // Registers for every device state change; one subscription is assumed, since adding
            // it twice would call the handler twice per change.
            InputState.onChange += OnInputStateChange;
        }

        private static void StopInputListeners()
        {
            InputState.onChange -= OnInputStateChange;
        }

        private static void OnInputStateChange(InputDevice device, InputEventPtr ptr)
        {
            // Events with an invalid pointer carry no usable state and are skipped.
            if (ptr.valid == false)
            {
                return;
            }

            // Keyboard input counts as mouse use, or pen use when no mouse exists; while mouse or
            // pen is already primary, key presses change nothing, and with neither device present
            // the current input stays.
            if (device is Keyboard)
            {
                if (isUsingMouse == false && isUsingPen == false)
                {
                    if (hasMouse)
                    {
                        SetPrimaryInputToMouse(Mouse.current);
                    }
                    else if (hasPen)
                    {
                        SetPrimaryInputToPen(Pen.current);
                    }
                }
                // else ignore key changes
            }
            else if (device is Mouse)
            {
                // Any mouse state change, plain movement included, switches to mouse.
                if (isUsingMouse == false)
                {
                    SetPrimaryInputToMouse(device as Mouse);
                }
            }
            else if (device is Touchscreen)
            {
                if (isUsingTouch == false)
                {
                    SetPrimaryInputToTouch(device as Touchscreen);
                }
            }
            else if (device is Gamepad)
            {
                
                // Requires a pressed control so a gamepad state change with nothing held does not
                // take over; pen devices have no branch here and are chosen only through the
                // keyboard path.
                if (IsAnyButtonPressed(device as Gamepad) && isUsingGamepad == false)
                {
                    SetPrimaryInputToGamepad(device as Gamepad);
                }
            }
        }

        /// <summary>
        /// Each setter clears the other three flags, raises its own device event and then
        /// onChangePrimaryInput; the device argument is only logged.
        /// </summary>
        static private void SetPrimaryInputToMouse(Mouse device)
        {
            Debug.Log($"Switching to mouse: {device}");
            isUsingMouse = true;
            isUsingTouch = false;
            isUsingGamepad = false;
            isUsingPen = false;

            onChangeMouse?.Invoke();
            onChangePrimaryInput?.Invoke();
        }

        static private void SetPrimaryInputToPen(Pen device)
        {
            Debug.Log($"Switching to pen: {device}");
            isUsingPen = true;
            isUsingMouse = false;
            isUsingTouch = false;
            isUsingGamepad = false;

            onChangePen?.Invoke();
            onChangePrimaryInput?.Invoke();
        }

        static private void SetPrimaryInputToGamepad(Gamepad device)
        {
            Debug.Log($"Switching to gamepad: {device}");
            isUsingGamepad = true;
            isUsingPen = false;
            isUsingMouse = false;
            isUsingTouch = false;

            onChangeGamepad?.Invoke();
            onChangePrimaryInput?.Invoke();
        }

        static private void SetPrimaryInputToTouch(Touchscreen device)
        {
            Debug.Log($"Switching to touchscreen device: {device}");
            isUsingGamepad = false;
            isUsingTouch = true;
            isUsingMouse = false;
            isUsingPen = false;

            onChangeTouch?.Invoke();
            onChangePrimaryInput?.Invoke();
        }

        private static bool IsAnyButtonPressed(Gamepad gamepad)
        {
            // Each stick direction is read as a button, so tilting a stick far enough in one
            // direction counts as a press.
            if (gamepad.leftStick.up.isPressed || 
                gamepad.leftStick.down.isPressed || 
                gamepad.leftStick.right.isPressed || 
                gamepad.leftStick.left.isPressed)
            {
                return true;
            }

            if (gamepad.rightStick.up.isPressed || 
                gamepad.rightStick.down.isPressed || 
                gamepad.rightStick.right.isPressed || 
                gamepad.rightStick.left.isPressed)
            {
                return true;
            }

            // Checks face buttons, triggers, shoulders, d-pad, stick clicks and Start/Select in
            // turn, returning on the first one held.
            if (gamepad[GamepadButton.A].isPressed) return true;
            if (gamepad[GamepadButton.B].isPressed) return true;
            if (gamepad[GamepadButton.X].isPressed) return true;
            if (gamepad[GamepadButton.Y].isPressed) return true;

            // Bumpers / Triggers
            if (gamepad[GamepadButton.LeftTrigger].isPressed) return true;
            if (gamepad[GamepadButton.RightTrigger].isPressed) return true;
            if (gamepad[GamepadButton.LeftShoulder].isPressed) return true;
            if (gamepad[GamepadButton.RightShoulder].isPressed) return true;

            // Digital Pad
            if (gamepad[GamepadButton.DpadLeft].isPressed) return true;
            if (gamepad[GamepadButton.DpadRight].isPressed) return true;
            if (gamepad[GamepadButton.DpadDown].isPressed) return true;
            if (gamepad[GamepadButton.DpadUp].isPressed) return true;

            if (gamepad[GamepadButton.LeftStick].isPressed) return true;
            if (gamepad[GamepadButton.RightStick].isPressed) return true;

            // Start / Select
            if (gamepad[GamepadButton.Start].isPressed) return true;
            if (gamepad[GamepadButton.Select].isPressed) return true;

            // Nothing held, so the caller leaves the primary input unchanged.
            return false;
        }
    }
}
