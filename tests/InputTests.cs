/*
 * Tests PlatformState and the input layer. They cover which device counts as the primary input and
 * the change events fired when it switches, screen-size reports, and the mapping between
 * DisplayMode and FullScreenMode. They also cover the cancel button with its counted disable
 * requests, and TextController's replacement of keys and action names with device glyphs.
 * PlatformState is static, so StartWithMouse makes the mouse primary before a test runs, and
 * devices left from earlier tests don't decide the outcome. Devices are driven by pressing
 * controls found through input-control paths, and Frames runs wherever the checked state depends
 * on frames passing.
 */
using System.Collections.Generic;
using Galnefen;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Galnefen.Tests
{
    public class InputTests : ToolboxTest
    {
        /// <summary>PlatformState is static: each test starts from the mouse as the primary input.</summary>
        GalnefenToolbox StartWithMouse()
        {
            var started = StartToolbox();
            // A full press and release makes the mouse the device in use without leaving a button
            // held.
            Control(Mouse.current, "leftButton").Press();
            Control(Mouse.current, "leftButton").Release();
            return started;
        }

        /// <summary>
        /// Builds the path from the device's type name, so a Keyboard device and "escape" give
        /// "&lt;Keyboard&gt;/escape".
        /// </summary>
        static InputControl Control(InputDevice device, string name) => InputControlPath.TryFindControl(device, $"<{device.GetType().Name}>/{name}");

        [Fact]
        public void PrimaryInputFollowsTheDeviceInUse()
        {
            StartWithMouse();
            var events = new List<string>();
            PlatformState.onChangeGamepad += () => events.Add("gamepad");
            PlatformState.onChangeMouse += () => events.Add("mouse");
            PlatformState.onChangePen += () => events.Add("pen");
            PlatformState.onChangeTouch += () => events.Add("touch");
            PlatformState.onChangePrimaryInput += () => events.Add("primary");
            var gamepad = InputSystem.AddDevice<Gamepad>();

            // Releasing a button that was never pressed doesn't count as use, so no event fires
            // and the mouse stays primary.
            gamepad[GamepadButton.A].Release();
            Assert.Empty(events);
            // The first press switches to the gamepad and raises its own event, then the primary
            // one. The second press on the same device adds nothing, so exactly two events follow.
            gamepad[GamepadButton.Start].Press();
            gamepad[GamepadButton.B].Press();
            Assert.Equal(new[] { "gamepad", "primary" }, events);
            Assert.True(PlatformState.isUsingGamepad);
            // Gamepad use hides the cursor and stops the screen from sleeping; the switch back to
            // the mouse restores both.
            Assert.False(Cursor.visible);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

            events.Clear();
            // The right click switches back to the mouse, and the shift press raises nothing new,
            // so the keyboard counts as mouse input here.
            Control(Mouse.current, "rightButton").Press();
            Control(Keyboard.current, "leftShift").Press();
            Assert.Equal(new[] { "mouse", "primary" }, events);
            Assert.True(Cursor.visible);
            Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);

            events.Clear();
            // Touch and then a key press are two switches, and each raises its own pair of events.
            Control(InputSystem.AddDevice<Touchscreen>(), "press").Press();
            Control(Keyboard.current, "a").Press();
            Assert.Equal(new[] { "touch", "primary", "mouse", "primary" }, events);

            events.Clear();
            // With the mouse removed and a pen attached, the key press is reported as pen use
            // instead of mouse use.
            InputSystem.RemoveDevice(Mouse.current);
            InputSystem.AddDevice<Pen>();
            Control(Touchscreen.current, "press").Press();
            Control(Keyboard.current, "b").Press();
            Assert.Equal(new[] { "touch", "primary", "pen", "primary" }, events);
            Assert.True(PlatformState.isUsingPen);
            // Only the pen flag is set, and pen use hides the cursor.
            Assert.False(PlatformState.isUsingMouse || PlatformState.isUsingTouch || PlatformState.isUsingGamepad);
            Assert.False(Cursor.visible);
        }

        [Fact]
        public void ScreenSizeChangeIsReportedOnce()
        {
            StartToolbox();
            // The listener is added only after a frame has run, so only changes made after
            // start-up are counted.
            Frames(1);
            int changes = 0;
            PlatformState.onChangeScreenSize += () => changes++;
            try
            {
                // Frames with an unchanged size must report nothing.
                Frames(2);
                Assert.Equal(0, changes);
                // One resolution change over three frames must be reported exactly once, and the
                // windowed mode must read back as DisplayMode.Windowed.
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
                Frames(3);
                Assert.Equal(1, changes);
                Assert.Equal(DisplayMode.Windowed, PlatformState.displayMode);
            }
            finally
            {
                // Puts the screen back at the resolution and mode the other tests run under.
                Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
            }
        }

        [Fact]
        public void DisplayModesMapAsWritten()
        {
            Assert.Equal(FullScreenMode.Windowed, PlatformState.GetFullScreenMode(DisplayMode.Windowed));
            Assert.Equal(FullScreenMode.FullScreenWindow, PlatformState.GetFullScreenMode(DisplayMode.Borderless));
            Assert.Equal(FullScreenMode.ExclusiveFullScreen, PlatformState.GetFullScreenMode(DisplayMode.Fullscreen));
            // Unsupported has no counterpart of its own and maps to exclusive fullscreen.
            Assert.Equal(FullScreenMode.ExclusiveFullScreen, PlatformState.GetFullScreenMode(DisplayMode.Unsupported));

            Assert.Equal(DisplayMode.Windowed, PlatformState.GetDisplayMode(FullScreenMode.Windowed));
            Assert.Equal(DisplayMode.Borderless, PlatformState.GetDisplayMode(FullScreenMode.FullScreenWindow));
            // The reverse mapping folds a maximized window into Fullscreen, and a value outside
            // the enum yields Unsupported.
            Assert.Equal(DisplayMode.Fullscreen, PlatformState.GetDisplayMode(FullScreenMode.MaximizedWindow));
            Assert.Equal(DisplayMode.Fullscreen, PlatformState.GetDisplayMode(FullScreenMode.ExclusiveFullScreen));
            Assert.Equal(DisplayMode.Unsupported, PlatformState.GetDisplayMode((FullScreenMode)99));
        }

        [Fact]
        public void CancelIsDownOnItsFrameWhileNoDisableRequestIsHeld()
        {
            StartWithMouse();
            var input = GalnefenInput.I;
            var escape = Control(Keyboard.current, "escape");

            // Cancel reads true only on the frame after the press; the next frame reads false even
            // though the key is still held.
            escape.Press();
            Frames(1);
            Assert.True(input.IsCancelButtonDown());
            Frames(1);
            Assert.False(input.IsCancelButtonDown());

            escape.Release();
            // The gamepad's B button also counts as cancel.
            InputSystem.AddDevice<Gamepad>()[GamepadButton.B].Press();
            Frames(1);
            Assert.True(input.IsCancelButtonDown());

            // Disable requests are counted: after two adds, cancel reads true again only after two
            // removes, and each check takes effect without waiting a frame.
            input.AddDisableRequest();
            input.AddDisableRequest();
            Assert.False(input.IsCancelButtonDown());
            input.RemoveDisableRequest();
            Assert.False(input.IsCancelButtonDown());
            input.RemoveDisableRequest();
            Assert.True(input.IsCancelButtonDown());
        }

        [Fact]
        public void ProcessStringShowsTheGlyphsOfTheDeviceInUse()
        {
            StartWithMouse();
            var text = TextController.I;
            var replacements = ScriptableObject.CreateInstance<StringReplacementData>();
            // Replacements nest: {menu} expands to text containing {back}, which becomes the
            // action [UI/Cancel], which then becomes a glyph or key name.
            replacements.replacements.Add(new StringReplacement { key = "{menu}", replacement = "{back} to close" });
            replacements.replacements.Add(new StringReplacement { key = "{back}", replacement = "[UI/Cancel]" });
            text.replacementData = new[] { replacements };
            text.keyboardGlyphs.glyphs.Add(new ControlGlyph { controlName = "w", spriteName = "key_w" });
            var dualSense = ScriptableObject.CreateInstance<ControllerGlyphMap>();
            dualSense.controllerId = "DualSense";
            dualSense.glyphs.Add(new ControlGlyph { controlName = "buttonEast", spriteName = "ps_circle" });
            text.controllerGlyphs.Add(dualSense);
            text.fallbackGlyphs.glyphs.Add(new ControlGlyph { controlName = "buttonEast", spriteName = "pad_b" });
            int refreshes = 0;
            TextController.onRefreshAll += () => refreshes++;

            // Escape has no keyboard glyph, so its binding falls back to the upper-case key name,
            // bracketed and bold.
            Assert.Equal("Press <b>[ESCAPE]</b> to close", text.ProcessString("Press {menu}"));
            // Navigate's four keys are rendered one by one: w has a sprite, and the other three
            // use the bracketed fallback.
            Assert.Equal("<sprite name=\"key_w\"><b>[S]</b><b>[A]</b><b>[D]</b>", text.ProcessString("[UI/Navigate]"));

            // The device name matches the glyph map registered above, so that map supplies the
            // gamepad glyphs.
            var pad = InputSystem.AddDevice<Gamepad>("DualSense Wireless Controller");
            pad[GamepadButton.A].Press();
            // Switching to the gamepad raises onRefreshAll once.
            Assert.Equal(1, refreshes);
            // buttonEast comes from the matching map. leftStick and buttonSouth have no entry in
            // any map, so each renders as a sprite named after the control.
            Assert.Equal("<sprite name=\"ps_circle\"> <sprite name=\"leftStick\">", text.ProcessString("{back} [UI/Navigate]"));
            Assert.Equal("<sprite name=\"buttonSouth\">", text.ProcessString("[UI/Submit]"));

            Control(Mouse.current, "leftButton").Press();
            InputSystem.RemoveDevice(pad);
            InputSystem.AddDevice<Gamepad>("Generic Gamepad")[GamepadButton.A].Press();
            // The switch back to the mouse and then to the second gamepad adds two refreshes,
            // three in all. The unmatched pad takes its glyphs from the fallback map.
            Assert.Equal(3, refreshes);
            Assert.Equal("<sprite name=\"pad_b\">", text.ProcessString("[UI/Cancel]"));

            Control(Mouse.current, "rightButton").Press();
            InputSystem.RemoveDevice(Keyboard.current);
            // With the keyboard removed while the mouse is in use, the cancel action has no
            // control to show and renders as [NONE].
            Assert.Equal("<b>[NONE]</b>", text.ProcessString("[UI/Cancel]"));
        }
    }
}
