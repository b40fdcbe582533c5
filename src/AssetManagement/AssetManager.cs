/*
 * Loads assets by address through Addressables. The grouped managers also keep each loaded asset
 * in the group it was asked for, so a later load of the same address in that group returns the
 * kept asset. The typed manager takes the game's own group type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Galnefen.AssetManagement
{
    public enum AssetGroup
    {
        Global,
        Scene
    }

    public class AssetManager
    {
        public class AssetLoadException : Exception
        {
            public AssetLoadException(string message, Exception inner) : base(message, inner)
            {
            }
        }

        public virtual async Task<T> Load<T>(string address) where T : UnityEngine.Object
        {
            try
            {
                return await Addressables.LoadAssetAsync<T>(address).Task;
            }
            catch (InvalidKeyException e)
            {
                throw new AssetLoadException($"No {typeof(T).Name} asset has the address \"{address}\"", e);
            }
        }
    }

    public class GroupedAssetManager : AssetManager
    {
        private readonly Dictionary<object, Dictionary<string, UnityEngine.Object>> groups = new Dictionary<object, Dictionary<string, UnityEngine.Object>>();

        public Task<T> Load<T>(string address, AssetGroup group) where T : UnityEngine.Object
        {
            return LoadInGroup<T>(address, group);
        }

        protected async Task<T> LoadInGroup<T>(string address, object group) where T : UnityEngine.Object
        {
            if (!groups.TryGetValue(group, out var assets))
            {
                groups[group] = assets = new Dictionary<string, UnityEngine.Object>();
            }

            if (!assets.TryGetValue(address, out var asset))
            {
                asset = await Load<T>(address);
                assets[address] = asset;
            }

            return (T)asset;
        }
    }

    public class GroupedAssetManager<TGroup> : GroupedAssetManager
    {
        public Task<T> Load<T>(string address, TGroup group) where T : UnityEngine.Object
        {
            return LoadInGroup<T>(address, group);
        }
    }
}
