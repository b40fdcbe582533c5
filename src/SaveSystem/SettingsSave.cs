/*
 * A serializable save holding settings state, with a generated property bag.
 */
using System;
using Unity.Properties;
using UnityEngine;

namespace Galnefen.SaveSystem
{
    [GeneratePropertyBag]
    [Serializable]
    public class SettingsSave : VoSave
    {
        public SettingsState state;
    }
}
