/*
 * Singleton that rewrites display text in two passes: fixed key-to-text replacements from the
 * configured data sets, then placeholders of the form [ActionMap/Action] swapped for TextMeshPro
 * sprite tags or bold key names. Awake builds the placeholder table from the player's input
 * actions, and each glyph string is built on first use and cached per placeholder. When
 * PlatformState reports a new primary input, the cache is emptied and onRefreshAll prompts
 * listeners to process their text again, so glyphs follow the device in use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.TextCore;
using Galnefen.AssetManagement;

namespace Galnefen
{
    public class TextController : AddressableMonoBehaviour
    {
        /// <summary>
        /// Raised only after the glyph cache is cleared, so text processed again in response gets
        /// glyphs for the new device.
        /// </summary>
        public static System.Action onRefreshAll;
        public static TextController I;

        [Header("Replacements")]
        public StringReplacementData[] replacementData;

        [Header("Glyphs")]
        public bool processControllerGlyphs = true;
        public List<ControllerGlyphMap> controllerGlyphs;
        public ControllerGlyphMap keyboardGlyphs;
        public ControllerGlyphMap fallbackGlyphs;
        /// <summary>
        /// Keyed by placeholder text, e.g. map Player with action Jump gives "[Player/Jump]"; a
        /// later action producing the same key replaces the earlier one.
        /// </summary>
        private Dictionary<string, InputAction> inputActions;
        /// <summary>
        /// Holds the finished glyph markup per placeholder until the primary input changes.
        /// </summary>
        private Dictionary<string, string> cachedGlyphs;
        private StringBuilder stringBuilder = new StringBuilder();

        private void Awake()
        {
            if (I != null)
            {
                Destroy(gameObject);
                return;
            }

            I = this;
            DontDestroyOnLoad(gameObject);

            // The glyph dictionaries exist only if this flag is on during Awake; ProcessString and
            // OnChangeInput touch them only while the flag is on.
            if (processControllerGlyphs)
            {
                SetupGlyphActions();
            }
        }

        private void OnDestroy()
        {
            // Clear out the singleton if this ends up being destroyed since we may need a new one to be created for future scenes
            if (I == this)
            {
                I = null;
            }
        }

        private void OnEnable()
        {
            PlatformState.onChangePrimaryInput += OnChangeInput;
        }

        private void OnDisable()
        {
            PlatformState.onChangePrimaryInput -= OnChangeInput;
        }

        public string ProcessString(string rawString)
        {
            string processedString = rawString;

            // Apply the 'replacements' of each replacement data set
            foreach (var data in replacementData)
            {
                // Replacements run in array order and each works on the previous output, so text
                // inserted by an earlier replacement can be matched by a later key.
                foreach (var r in data.replacements)
                {
                    processedString = processedString.Replace(r.key, r.replacement);
                }
            }

            // Replace controller glyphs and buttons with sprite assets if needed
            if (processControllerGlyphs)
            {
                // Runs after the plain replacements, so a replacement value may itself contain an
                // action placeholder.
                processedString = ProcessControllerGlyphs(processedString);
            }

            return processedString;
        }

        private void SetupGlyphActions()
        {
            inputActions = new Dictionary<string, InputAction>();
            cachedGlyphs = new Dictionary<string, string>();

            // Needs GalnefenInput.I and its playerInput to exist by the time this Awake runs.
            foreach (var actionMap in GalnefenInput.I.playerInput.actions.actionMaps)
            {
                foreach (InputAction action in actionMap)
                {
                    string key = $"[{actionMap.name}/{action.name}]";

                    inputActions[key] = action;
                }
            }
        }

        private string ProcessControllerGlyphs(string text)
        {
            foreach (var kvp in inputActions)
            {
                // Each placeholder found is replaced everywhere in the text; its glyph is computed
                // once and then reused from the cache.
                if (text.Contains(kvp.Key))
                {
                    if (!cachedGlyphs.ContainsKey(kvp.Key))
                    {
                        cachedGlyphs[kvp.Key] = GetGlyph(kvp.Value);
                    }

                    text = text.Replace(kvp.Key, cachedGlyphs[kvp.Key]);
                }
            }

            return text;
        }

        public string GetGlyph(InputAction action)
        {
            // controls holds the bound controls for the current control scheme; activeGamepad is
            // set only when a gamepad control was found.
            var (controls, activeGamepad) = GetGlyphContext(action);

            stringBuilder.Clear();

            foreach (InputControl control in controls)
            {
                if (activeGamepad != null)
                {
                    // Find controller map matching the current gamepad, or use fallback
                    ControllerGlyphMap glyphMap = controllerGlyphs.SingleOrDefault(cgm => activeGamepad.name.Contains(cgm.controllerId));
                    // Falls back when no gamepad map matches; SingleOrDefault throws if more than
                    // one map's controllerId is contained in the gamepad name.
                    if (glyphMap == null)
                    {
                        glyphMap = fallbackGlyphs;
                    }
                    string spriteName = glyphMap.GetSpriteName(control.name, true);

                    stringBuilder.Append($"<sprite name=\"{spriteName}\">");
                }
                else
                {
                    // Keyboard and mouse path: a usable display name is preferred over the control
                    // name.
                    string displayKey = (IsValidDisplayName(control.displayName)) ? control.displayName : control.name;
                    // Multi-word names look up the control name instead, while a single word such
                    // as "Space" becomes "space" by lowering only its first letter, so sprite
                    // names must match that form.
                    if (displayKey.Contains(" ")) // Replace complex names with control path
                    {
                        displayKey = control.name;
                    }
                    else // otherwise lowercase it and the matching happens (requires icons to match)
                    {
                        displayKey = char.ToLowerInvariant(displayKey[0]) + displayKey.Substring(1);
                    }

                    var spriteName = keyboardGlyphs.GetSpriteName(displayKey, false);
                    if (!string.IsNullOrEmpty(spriteName))
                    {
                        stringBuilder.Append($"<sprite name=\"{spriteName}\">");
                    }
                    else if (!string.IsNullOrEmpty(displayKey))
                    {
                        // With no sprite, the name is shown in bold capitals, e.g. "Space" becomes
                        // a bold "[SPACE]".
                        string displayName = IsValidDisplayName(control.displayName) ? control.displayName : control.name;
                        stringBuilder.Append($"<b>[{displayName.ToUpper()}]</b>");
                    }
                    else
                    {
                        stringBuilder.Append("<b>[UNKNOWN]</b>");
                    }
                }
            }

            // Nothing found
            if (controls.Count == 0)
            {
                // An action with no control for the current scheme and devices renders as a bold
                // "[NONE]".
                stringBuilder.Append("<b>[NONE]</b>");
            }

            return stringBuilder.ToString();
        }

        private (List<InputControl> controls, Gamepad activeGamepad) GetGlyphContext(InputAction action)
        {
            // Get all controls associated with the InputAction
            var controls = new List<InputControl>();
            Gamepad activeGamepad = null;

            // - Find context
            var filter = new InputBinding { groups = GalnefenInput.I.playerInput.currentControlScheme };
            // -1 means no composite is being collected; otherwise it holds the index of the last
            // composite part that produced a control.
            int lastCompositeIndex = -1;

            bool IsResolvingCompositeBinding() => lastCompositeIndex != -1;

            for (var i = 0; i < action.bindings.Count; i++)
            {
                var binding = action.bindings[i];
                if (!filter.Matches(binding))
                {
                    continue;
                }
                // Once a composite has started, only the binding right after the last resolved
                // part may continue it; e.g. parts at indices 2 to 5 that each resolve add four
                // controls, and a matching binding at 6 that is not a part stops the loop.
                if (IsResolvingCompositeBinding() && 
                    (!binding.isPartOfComposite || i != lastCompositeIndex + 1))
                {
                    break;
                }

                // Gamepad bindings are tried only while a gamepad is the primary input; otherwise
                // the keyboard is tried first and the mouse only when the keyboard has no such
                // control.
                if (PlatformState.isUsingGamepad && Gamepad.current != null)
                {
                    var gamepadControl = InputControlPath.TryFindControl(Gamepad.current, binding.path);
                    if (gamepadControl != null)
                    {
                        activeGamepad = Gamepad.current;
                        controls.Add(gamepadControl);
                    }
                }
                else
                {
                    InputControl control = null;

                    if (Keyboard.current != null)
                    {
                        control = InputControlPath.TryFindControl(Keyboard.current, binding.path);
                    }
                    if (control == null && Mouse.current != null)
                    {
                        control = InputControlPath.TryFindControl(Mouse.current, binding.path);
                    }
                    if (control != null)
                    {
                        controls.Add(control);
                    }
                }

                // A plain binding ends the search at its first resolved control; a composite part
                // records its index so the loop keeps collecting the parts that follow.
                if (controls.Count > 0)
                {
                    if (!binding.isPartOfComposite)
                    {
                        break;
                    }

                    lastCompositeIndex = i;
                }
            }

            return (controls, activeGamepad);
        }

        private bool IsValidDisplayName(string displayName)
        {
            // Any name longer than one character counts; an empty name doesn't, and a single
            // character counts only if it is neither a control character nor whitespace.
            if (displayName.Length > 1)
            {
                return true;
            }
            if (displayName.Length == 0 || char.IsControl(displayName[0]))
            {
                return false;
            }
            if (char.IsWhiteSpace(displayName[0]))
            {
                return false;
            }
            return true;
        }

        private void OnChangeInput()
        {
            if (!processControllerGlyphs)
            {
                return;
            }

            // Clears before notifying so refreshed text rebuilds glyphs for the new device instead
            // of reading the old cache.
            cachedGlyphs.Clear();
            onRefreshAll?.Invoke();
        }
    }
}
