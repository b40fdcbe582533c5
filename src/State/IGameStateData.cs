/*
 * The members through which game states write themselves into save data and load back from it, and
 * the save-data side that names the state type to rebuild.
 */
using System;
using System.Threading.Tasks;
using Galnefen.AssetManagement;

namespace Galnefen.State {
    public interface IGameStateData {
        void WriteTo(object saveData);
        Task LoadFrom(object saveData, GroupedAssetManager assetManager);
        Type GetSaveDataType();
    }

    public interface IGameStateData<TSaveData> : IGameStateData {
        void WriteTo(TSaveData saveData);
        Task LoadFrom(TSaveData saveData, GroupedAssetManager assetManager);
    }

    public interface IGameStateData<TSaveData, TAssetGroup> : IGameStateData<TSaveData> {
        Task LoadFrom(TSaveData saveData, GroupedAssetManager<TAssetGroup> assetManager);
    }

    public interface ISaveData {
        Type GetGameStateType();
    }
}
