/*
 * Base pieces for rebuilding game state from a save: a state class that loads assets through a
 * typed asset-group manager, an exception for failed state writes or loads, a save base tied to
 * its game state type, and a field-only marker attribute.
 */
using System;
using System.Threading.Tasks;

namespace Galnefen.State
{
    public abstract class GameStateData<TSaveData, TAssetGroup> : GameStateData<TSaveData>, IGameStateData<TSaveData, TAssetGroup>
        where TSaveData : ISaveData
    {
        public virtual Task LoadFrom(TSaveData saveData, AssetManagement.GroupedAssetManager<TAssetGroup> assetManager)
        {
            return base.LoadFrom(saveData, assetManager);
        }

        protected override Task<UnityEngine.Object> LoadAssetWithAssetGroup(string address, string fieldName, AssetManagement.GroupedAssetManager assetManager, object assetGroup)
        {
            // Takes the typed path only when the group is a TAssetGroup and the manager is the
            // matching generic manager; a null group, another group type or a non-generic manager
            // falls back to the base lookup, which alone also receives fieldName.
            if (assetGroup != null && assetGroup is TAssetGroup && assetManager is AssetManagement.GroupedAssetManager<TAssetGroup>)
            {
                return (assetManager as AssetManagement.GroupedAssetManager<TAssetGroup>).Load<UnityEngine.Object>(address, (TAssetGroup)assetGroup);
            }
            return base.LoadAssetWithAssetGroup(address, fieldName, assetManager, assetGroup);
        }
    }

    public class GameStateWriteLoadException : System.Exception
    {
        public GameStateWriteLoadException()
        {
        }

        public GameStateWriteLoadException(string message)
            : base(message)
        {
        }

        public GameStateWriteLoadException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public abstract class SaveData<TGameState> : ISaveData
        where TGameState : IGameStateData
    {
        public Type GetGameStateType()
        {
            return typeof(TGameState);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SkipGameStateAttribute : Attribute
    {
    }
}
