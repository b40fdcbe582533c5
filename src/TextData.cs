/*
 * Data assets for TextController: pairs of text to replace, and the sprite names of one
 * controller's glyphs by control name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galnefen.AssetManagement;

namespace Galnefen
{
    [Serializable]
    public class StringReplacement
    {
        public string key;
        public string replacement;
    }

    public class StringReplacementData : AddressableScriptableObject
    {
        public List<StringReplacement> replacements = new List<StringReplacement>();
    }

    [Serializable]
    public class ControlGlyph
    {
        public string controlName;
        public string spriteName;
    }

    public class ControllerGlyphMap : AddressableScriptableObject
    {
        public string controllerId;
        public List<ControlGlyph> glyphs = new List<ControlGlyph>();

        /// <summary>
        /// The sprite for the control; when none is mapped, the control name itself if
        /// useControlName is set, else null.
        /// </summary>
        public string GetSpriteName(string controlName, bool useControlName)
        {
            var glyph = glyphs.FirstOrDefault(g => g.controlName == controlName);
            return glyph != null ? glyph.spriteName : useControlName ? controlName : null;
        }
    }
}
