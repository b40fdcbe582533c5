/*
 * The group object is read by GameStateData when loading, and its default loader accepts only null
 * or AssetGroup values, throwing for anything else.
 */
using System;

namespace Galnefen.State {
    /*
     * Use this to specify which asset group your game state should load a given field's asset from.
     */
    [AttributeUsage(AttributeTargets.Field)]
    public class AssetGroupAttribute : Attribute {
        public readonly object assetGroup;

        public AssetGroupAttribute(object assetGroup) {
            this.assetGroup = assetGroup;
        }
    }

}
