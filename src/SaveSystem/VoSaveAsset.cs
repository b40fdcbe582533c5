/*
 * Project assets that hold a save. The generic subclass stores a typed, serialized save and
 * exposes it through genericSave, so any asset's save can be read as a plain VoSave.
 */
namespace Galnefen.SaveSystem
{
    using UnityEngine;
    using Galnefen.AssetManagement;
    using Galnefen.State;

    /// <summary>
    /// Defines a save in the project.
    /// </summary>
    public abstract class VoSaveAsset : AddressableScriptableObject
    {
        public abstract VoSave genericSave { get; }
    }

    /// <summary>
    /// Defines a save in the project.
    /// </summary>
    public abstract class VoSaveAsset<T> : VoSaveAsset
        where T : VoSave, new()
    {
        [SerializeField] public T save;

        public override VoSave genericSave => save;
    }
}
