/*
 * Saves game state into save-data objects and rebuilds it from them. Object-typed entry points on
 * the base class pass through generic layers that check the runtime types of the save data and
 * asset manager, throwing GameStateWriteLoadException on a mismatch. GameStateData then pairs the
 * save type's public fields with the state's public fields of the same name and converts each pair
 * by type: matching types are copied, nested states and lists of states recurse, and addressable
 * assets become address strings. Loading starts each field's work as a task and awaits them all
 * together, so loads that need assets can overlap.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galnefen.AssetManagement;
using System.Threading.Tasks;

namespace Galnefen.State {

    /*
     * Each game state can be linked with a class that inherits from GameStateData.
     * The class is in charge of storing all the state that need to be saved,
     * writing itself into save data, and reconstructing itself from save data.
     *
     * Abstract class that GameStateData classes inherit from.
     */
    public abstract class BaseGameStateData : IGameStateData {

        /// <summary>
        /// The object-typed pair lets nested states be written and loaded without knowing their
        /// save type.
        /// </summary>
        public abstract void WriteTo(object saveData);
        public abstract Task LoadFrom(object saveData, GroupedAssetManager assetManager);

        /// <summary>
        /// Used by WriteToField to create save objects for nested states through Activator, so the
        /// type returned needs a public parameterless constructor.
        /// </summary>
        public virtual Type GetSaveDataType() {
            return typeof(UnityEngine.Object);
        }
    }

    /// <summary>
    /// Narrows the object-typed calls to TSaveData after a type check. A null save object is passed
    /// on to the typed overload rather than rejected.
    /// </summary>
    public abstract class BaseGameStateData<TSaveData> : BaseGameStateData, IGameStateData<TSaveData> {

        public abstract void WriteTo(TSaveData saveData);
        public abstract Task LoadFrom(TSaveData saveData, GroupedAssetManager assetManager);

        public override void WriteTo(object saveData) {
            if (saveData == null || saveData is TSaveData) {
                WriteTo((TSaveData)saveData);
            } else {
                throw new GameStateWriteLoadException(string.Format("Save data passed to {0} during writing is of type {1} " +
                    "instead of expected type {2}", GetType(), saveData.GetType(), typeof(TSaveData)));
            }
        }

        public override Task LoadFrom(object saveData, GroupedAssetManager assetManager) {
            if (saveData == null || saveData is TSaveData) {
                return LoadFrom((TSaveData)saveData, assetManager);
            } else {
                throw new GameStateWriteLoadException(string.Format("Save data passed to {0} during loading is of type {1} " +
                    "instead of expected type {2}", GetType(), saveData.GetType(), typeof(TSaveData)));
            }
        }

        public override Type GetSaveDataType() {
            return typeof(TSaveData);
        }
    }

    /// <summary>
    /// Adds a second check so that loading receives the asset manager for the matching group type.
    /// A null manager passes the check.
    /// </summary>
    public abstract class BaseGameStateData<TSaveData, TAssetGroup> : BaseGameStateData<TSaveData>, IGameStateData<TSaveData, TAssetGroup> {

        public abstract Task LoadFrom(TSaveData saveData, GroupedAssetManager<TAssetGroup> assetManager);

        public override Task LoadFrom(TSaveData saveData, GroupedAssetManager assetManager) {
            if (assetManager == null || assetManager is GroupedAssetManager<TAssetGroup>) {
                return LoadFrom(saveData,(GroupedAssetManager<TAssetGroup>)assetManager);
            } else {
                throw new GameStateWriteLoadException(string.Format("Asset manager passed to {0} during loading is of type {1} " +
                    "instead of expected type {2}", GetType(), assetManager.GetType(), typeof(GroupedAssetManager<TAssetGroup>)));
            }
        }
    }

    /// <summary>
    /// Reflection-based implementation: subclasses declare public fields named like TSaveData's
    /// public fields, and this class moves values between them.
    /// </summary>
    public abstract class GameStateData<TSaveData> : BaseGameStateData<TSaveData> {

        // Writes this game state to the supplied save data (TSaveData is expected to be a POD)
        public override void WriteTo(TSaveData saveData) {
            // Pairs fields by exact name. The field types decide which branch of WriteToField
            // handles each pair.
            foreach(var saveField in typeof(TSaveData).GetFields()) {
                FieldInfo gameStateField = GetType().GetField(saveField.Name);

                // A save field with no counterpart is only logged, and SkipGameStateAttribute on
                // the save field silences that warning. State fields that the save type lacks are
                // never visited.
                if (gameStateField == null) {
                    // Field doesn't exist in the class inheriting this script
                    if (Attribute.GetCustomAttribute(saveField, typeof(SkipGameStateAttribute)) == null) {
                        Debug.LogWarning(string.Format("{0} does not have a \"{1}\" field that does exist in {2}", GetType(), saveField.Name, typeof(TSaveData)));
                    }
                } else {
                    WriteToField(gameStateField, saveData, saveField);
                }
            }
        }

        // Reads the supplied save data and loads it into this GameStateData object (TSaveData is expected to be a POD)
        public override async Task LoadFrom(TSaveData saveData, GroupedAssetManager assetManager) {
            // Every paired field's load is started before any is awaited. Because LoadFromField is
            // async, an exception in one field is stored in its task and does not stop the others
            // from starting.
            List<Task> loadingTasks = new List<Task>();

            foreach(var saveField in typeof(TSaveData).GetFields()) {
                FieldInfo gameStateField = GetType().GetField(saveField.Name);

                if (gameStateField == null) {
                    // Field doesn't exist in the class inheriting this script
                    if (Attribute.GetCustomAttribute(saveField, typeof(SkipGameStateAttribute)) == null) {
                        Debug.LogWarning(string.Format("{0} does not have a \"{1}\" field that does exist in {2}", GetType(), saveField.Name, typeof(TSaveData)));
                    }
                } else {
                    loadingTasks.Add(LoadFromField(gameStateField, saveData, saveField, assetManager));
                }
            }
            // Completes when every field has finished, and surfaces any stored exception at this
            // point.
            await Task.WhenAll(loadingTasks);
        }

        /// <summary>
        /// Fields whose types match exactly are copied. Otherwise the first matching rule applies,
        /// in this order: a nested state, a list of states, an addressable asset saved as a string,
        /// or assets saved as a list of strings. Anything else throws.
        /// </summary>
        private void WriteToField(FieldInfo gameStateField, TSaveData saveData, FieldInfo saveField) {
            var interfaces = gameStateField.FieldType.GetInterfaces();

            if (gameStateField.FieldType != saveField.FieldType) {
                if (gameStateField.FieldType == typeof(IGameStateData) || interfaces.Contains(typeof(IGameStateData))) {
                    // A null nested state writes null. An existing save object is reused and
                    // written over, and otherwise one is created from the nested state's
                    // GetSaveDataType.
                    IGameStateData subState = gameStateField.GetValue(this) as IGameStateData;

                    if (subState == null) {
                        saveField.SetValue(saveData, null);
                        return;
                    }

                    object subSave = saveField.GetValue(saveData);

                    if (subSave == null) {
                        try {
                            subSave = Activator.CreateInstance(subState.GetSaveDataType());
                            saveField.SetValue(saveData, subSave);
                        } catch (MissingMethodException e) {
                            throw new GameStateWriteLoadException(string.Format("Could not instantiate {0} save data to write {1} game state " +
                                "from the \"{2}\" field of {3}: {4}", subState.GetSaveDataType(), gameStateField.FieldType, gameStateField.Name, GetType(), e.Message));
                        }
                    }

                    subState.WriteTo(subSave);
                } else if (interfaces.Contains(typeof(System.Collections.IList)) &&
                        gameStateField.FieldType.GenericTypeArguments[0].GetInterfaces().Contains(typeof(IGameStateData))) {
                    // The element type comes from the list's first generic argument, so the state
                    // list has to be a generic list of states.
                    System.Collections.IList subStates = gameStateField.GetValue(this) as System.Collections.IList;
                    System.Collections.IList subSaves = saveField.GetValue(saveData) as System.Collections.IList;

                    if (subSaves == null) {
                        subSaves = Activator.CreateInstance(saveField.FieldType) as System.Collections.IList;
                        saveField.SetValue(saveData, subSaves);
                    }

                    // Cleared and rebuilt so the saved list mirrors the current state list. For
                    // example, states [A, null, B] become saves [saveA, null, saveB], keeping the
                    // indices aligned.
                    subSaves.Clear();

                    if (subStates != null) { // (Skip if the game state's subStates list is null)
                        foreach(IGameStateData subState in subStates) {
                            object subSave = null;

                            if (subState != null) { // (Or if the game state's subStates list contains any nulls)
                                try {
                                    subSave = Activator.CreateInstance(subState.GetSaveDataType());
                                } catch (MissingMethodException e) {
                                    throw new GameStateWriteLoadException(string.Format("Could not instantiate {0} save data to write {1} game state " +
                                        "from the \"{2}\" field of {3}: {4}", subState.GetSaveDataType(), gameStateField.FieldType, gameStateField.Name, GetType(), e.Message));
                                }

                                subState.WriteTo(subSave);
                            }

                            // A null state adds a null entry, which LoadFromField turns back into
                            // a null state at the same index.
                            subSaves.Add(subSave);
                        }
                    }

                } else if (saveField.FieldType == typeof(String) &&
                        (gameStateField.FieldType == typeof(IAddressable) || interfaces.Contains(typeof(IAddressable)))) {
                    // The save field stores only the asset's address. A null asset stores null,
                    // and an asset with a blank address throws in GetAssetAddress.
                    IAddressable asset = gameStateField.GetValue(this) as IAddressable;
                    saveField.SetValue(saveData, GetAssetAddress(asset, gameStateField.Name));
                } else if (saveField.FieldType.GetInterfaces().Contains(typeof(System.Collections.Generic.IList<string>))) {
                    // Applies when the save field implements IList<string>. The existing address
                    // list is reused or created, then cleared and refilled.
                    System.Collections.IList assets = gameStateField.GetValue(this) as System.Collections.IList;
                    System.Collections.Generic.IList<string> addresses = saveField.GetValue(saveData) as System.Collections.Generic.IList<string>;

                    if (addresses == null) {
                        addresses = Activator.CreateInstance(saveField.FieldType) as System.Collections.Generic.IList<string>;
                        saveField.SetValue(saveData, addresses);
                    }

                    addresses.Clear();

                    if (assets != null) { // (Skip if the game state's assets list is null)
                        foreach(IAddressable asset in assets) {
                            string address = GetAssetAddress(asset, gameStateField.Name);
                            // Null assets are dropped rather than kept as nulls, so for example
                            // [a, null, b] saves two addresses and later loads back as two assets.
                            if (address != null) {
                                addresses.Add(address);
                            }
                        }
                    }

                } else {
                    throw new GameStateWriteLoadException(string.Format("Could not figure out how to write {0} \"{1}\" field from {2} to " +
                        "{3} \"{4}\" field of {5} which does not have a matching type", gameStateField.FieldType, gameStateField.Name, GetType(),
                        saveField.FieldType, saveField.Name, typeof(TSaveData)));
                }
            } else {
                try {
                    // CopyValue gives the save data its own list and dictionary instances, so
                    // later changes to the live state do not show up in saved data.
                    saveField.SetValue(saveData, CopyValue(gameStateField.GetValue(this)));
                } catch (GameStateWriteLoadException e) { // Add more info about the offending field to the exception
                    throw new GameStateWriteLoadException(string.Format("Could not copy {0} value of \"{1}\" field from {2} to " +
                        "{3}: {4}", gameStateField.FieldType, gameStateField.Name, GetType(), typeof(TSaveData), e.Message));
                }
            }
        }

        /// <summary>
        /// Mirrors WriteToField branch for branch, filling this object from the save data.
        /// </summary>
        private async Task LoadFromField(FieldInfo gameStateField, TSaveData saveData, FieldInfo saveField, GroupedAssetManager assetManager) {
            var interfaces = gameStateField.FieldType.GetInterfaces();

            if (gameStateField.FieldType != saveField.FieldType) {
                if (gameStateField.FieldType == typeof(IGameStateData) || interfaces.Contains(typeof(IGameStateData))) {
                    IGameStateData subState = gameStateField.GetValue(this) as IGameStateData;
                    object subSave = saveField.GetValue(saveData);

                    // A null save leaves the nested state null, as WriteToField writes null for a
                    // null state.
                    if (subSave == null) {
                        gameStateField.SetValue(this, null);
                    } else {
                        if (subState == null) {
                            Type subStateType;

                            // Save data that implements ISaveData names the concrete state type to
                            // create. Otherwise the declared field type is created, which needs a
                            // public parameterless constructor.
                            if (subSave.GetType().GetInterfaces().Contains(typeof(ISaveData))) {
                                subStateType = (subSave as ISaveData).GetGameStateType();
                            } else {
                                subStateType = gameStateField.FieldType;
                            }

                            try {
                                subState = Activator.CreateInstance(subStateType) as IGameStateData;
                                gameStateField.SetValue(this, subState);
                            } catch (MissingMethodException e) {
                                throw new GameStateWriteLoadException(string.Format("Could not instantiate a {0} game state " +
                                    "to load {1} save data from the \"{2}\" field of {3}: {4}", subStateType, saveField.FieldType,
                                    saveField.Name, typeof(TSaveData), e.Message));
                            }
                        }

                        await subState.LoadFrom(subSave, assetManager);
                    }
                } else if (interfaces.Contains(typeof(System.Collections.IList)) &&
                        gameStateField.FieldType.GenericTypeArguments[0].GetInterfaces().Contains(typeof(IGameStateData))) {
                    // The state list is reused or created, then cleared, and a null save list
                    // leaves it empty.
                    System.Collections.IList subStates = gameStateField.GetValue(this) as System.Collections.IList;
                    System.Collections.IList subSaves = saveField.GetValue(saveData) as System.Collections.IList;

                    if (subStates == null) {
                        subStates = Activator.CreateInstance(gameStateField.FieldType) as System.Collections.IList;
                        gameStateField.SetValue(this, subStates);
                    }

                    subStates.Clear();

                    if (subSaves != null) { // (Skip if the SaveData's list is null)
                        List<Task> loadingTasks = new List<Task>();

                        foreach(var subSave in subSaves) {
                            // A null save entry becomes a null state, keeping positions aligned
                            // with the saved list.
                            if (subSave == null) {
                                subStates.Add(null);
                            } else {
                                IGameStateData subState = null;
                                Type subStateType;

                                // Element types are chosen per entry, so one list can hold
                                // different state types when the saves implement ISaveData.
                                if (subSave.GetType().GetInterfaces().Contains(typeof(ISaveData))) {
                                    subStateType = (subSave as ISaveData).GetGameStateType();
                                } else {
                                    subStateType = gameStateField.FieldType.GenericTypeArguments[0];
                                }

                                try {
                                    subState = Activator.CreateInstance(subStateType) as IGameStateData;
                                } catch (MissingMethodException e) {
                                    throw new GameStateWriteLoadException(string.Format("Could not instantiate a {0} game state " +
                                        "to load {1} save data from the \"{2}\" field of {3}: {4}", subStateType, saveField.FieldType,
                                        saveField.Name, typeof(TSaveData), e.Message));
                                }

                                // Each state is added to the list at once while its load is still
                                // running, so the list order matches the save order whatever order
                                // the loads finish in.
                                loadingTasks.Add(subState.LoadFrom(subSave, assetManager));
                                subStates.Add(subState);
                            }
                        }
                        await Task.WhenAll(loadingTasks);
                    }
                } else if (saveField.FieldType == typeof(String) &&
                        (gameStateField.FieldType == typeof(IAddressable) || interfaces.Contains(typeof(IAddressable)))) {
                    string address = saveField.GetValue(saveData) as string;
                    // The AssetGroupAttribute is read from the state field, not the save field,
                    // and supplies the group to load from.
                    var assetGroupAttr = Attribute.GetCustomAttribute(gameStateField, typeof(AssetGroupAttribute)) as AssetGroupAttribute;

                    try {
                        gameStateField.SetValue(this, await LoadAsset(address, saveField.Name, assetManager, assetGroupAttr?.assetGroup));
                    } catch(NullReferenceException e) {
                        throw new GameStateWriteLoadException(string.Format("Could not load asset with address \"{0}\" from the \"{1}\" field of {2}: {3}",
                            address, saveField.Name, typeof(TSaveData), e.Message));
                    }
                } else if (saveField.FieldType.GetInterfaces().Contains(typeof(System.Collections.Generic.IList<string>))) {
                    // Like the nested-state list, this branch reuses the state's existing list or
                    // creates one.
                    List<Task<UnityEngine.Object>> loadingTasks = new List<Task<UnityEngine.Object>>();

                    System.Collections.Generic.IList<string> addresses = saveField.GetValue(saveData) as System.Collections.Generic.IList<string>;
                    var assetGroupAttr = Attribute.GetCustomAttribute(gameStateField, typeof(AssetGroupAttribute)) as AssetGroupAttribute;
                    System.Collections.IList assets = gameStateField.GetValue(this) as System.Collections.IList;

                    if (assets == null) {
                        assets = Activator.CreateInstance(gameStateField.FieldType) as System.Collections.IList;
                        gameStateField.SetValue(this, assets);
                    }

                    if (addresses != null) { // (Skip if the SaveData's list is null)
                        foreach(string address in addresses) {
                            loadingTasks.Add(LoadAsset(address, saveField.Name, assetManager, assetGroupAttr?.assetGroup));
                        }
                    }

                    // Cleared only after all loads have been started, and refilled once they
                    // finish.
                    assets.Clear();

                    // WhenAll returns results in the order the tasks were added, so assets keep
                    // the saved address order, with null results dropped.
                    foreach(UnityEngine.Object asset in await Task.WhenAll(loadingTasks)) {
                        if (asset != null) {
                            assets.Add(asset);
                        }
                    }
                } else {
                    throw new GameStateWriteLoadException(string.Format("Could not figure out how to load {0} \"{1}\" field from {2} to " +
                        "{3} \"{4}\" field of {5} which does not have a matching type", saveField.FieldType, saveField.Name, typeof(TSaveData),
                        gameStateField.FieldType, gameStateField.Name, GetType()));
                }
            } else {
                try {
                    // The same copying as in WriteToField, here from the save data into this
                    // state.
                    gameStateField.SetValue(this, CopyValue(saveField.GetValue(saveData)));
                } catch (GameStateWriteLoadException e) { // Add more info about the offending field to the exception
                    throw new GameStateWriteLoadException(string.Format("Could not copy {0} value of \"{1}\" field from {2} to " +
                        "{3}: {4}", saveField.FieldType, saveField.Name, typeof(TSaveData), GetType(), e.Message));
                }
            }
        }

        private async Task<UnityEngine.Object> LoadAsset(string address, string fieldName, GroupedAssetManager assetManager, object assetGroup) {
            // A null or empty address loads nothing and yields null without calling the asset
            // manager.
            if (address == null || address.Length == 0) {
                return null;
            }

            try {
                return await LoadAssetWithAssetGroup(address, fieldName, assetManager, assetGroup);
            } catch (AssetManager.AssetLoadException e) {
                throw new GameStateWriteLoadException(string.Format("Could not load asset with address \"{0}\" from the \"{1}\" field of {2}: {3}",
                    address, fieldName, typeof(TSaveData), e.Message));
            }
        }

        /// <summary>
        /// Virtual so subclasses can accept other group types. A null group uses the manager's
        /// plain load, and an AssetGroup uses the grouped load.
        /// </summary>
        protected virtual async Task<UnityEngine.Object> LoadAssetWithAssetGroup(string address, string fieldName, GroupedAssetManager assetManager, object assetGroup) {
            if (assetGroup == null) {
                return await assetManager.Load<UnityEngine.Object>(address);
            } else if (assetGroup is AssetGroup) {
                return await assetManager.Load<UnityEngine.Object>(address, (AssetGroup)assetGroup);
            } else {
                throw new GameStateWriteLoadException(string.Format("Could not load asset with address \"{0}\" from the \"{1}\" field of {2} into unknown " +
                    "asset group {3} (make sure the GameStateData has an AssetGroup generic)", address, fieldName, typeof(TSaveData), assetGroup.GetType()));
            }
        }

        // Returns null for a null asset and errors if the passed asset has a blank or missing address
        protected string GetAssetAddress(IAddressable asset, string fieldName) {
            if (asset == null) {
                return null;
            }

            string address = asset.address;

            if (string.IsNullOrEmpty(address)) {
                // The message uses the Unity object's name when the asset is a UnityEngine.Object,
                // and its ToString otherwise.
                if (asset is UnityEngine.Object) {
                    throw new GameStateWriteLoadException(string.Format("{0} has a blank or missing address in the \"{1}\" field of {2}", (asset as UnityEngine.Object).name,
                        fieldName, GetType()));
                } else {
                    throw new GameStateWriteLoadException(string.Format("{0} has a blank or missing address in the \"{1}\" field of {2}", asset,
                        fieldName, GetType()));
                }
            }

            return address;
        }

        /// <summary>
        /// depth counts nesting through lists and dictionaries. For a List&lt;List&lt;int&gt;&gt;,
        /// the outer list is at depth 1, the inner lists at depth 2 and the ints at depth 3, and a
        /// thirteenth nested level throws.
        /// </summary>
        private object CopyValue(object value, int depth = 1) {
            if (depth > 12) {
                // after a significant number of recursions without finding base types, inform the user
                throw new GameStateWriteLoadException("Stuck in potential infinite loop of copying values");
            }

            if (value == null) {
                return null;
            }

            Type valueType = value.GetType();

            // Value types are returned as they are.
            if (valueType.IsValueType) {
                return value;
            }

            var interfaces = valueType.GetInterfaces();

            // Checked before IList, so arrays, which implement both, go through Clone. Strings
            // also implement ICloneable and take this branch.
            if (interfaces.Contains(typeof(ICloneable))) {
                return (value as ICloneable).Clone();
            } else if (interfaces.Contains(typeof(System.Collections.IList))) {
                // Creates an empty list of the same runtime type, which needs a parameterless
                // constructor, and copies each element recursively.
                System.Collections.IList valueCopy = Activator.CreateInstance(valueType) as System.Collections.IList;
                foreach(object element in value as System.Collections.IList) {
                    valueCopy.Add(CopyValue(element, depth + 1));
                }
                return valueCopy;
            } else if (interfaces.Contains(typeof(System.Collections.IDictionary))) {
                // Keys and values are copied separately, each one level deeper.
                System.Collections.IDictionary valueCopy = Activator.CreateInstance(valueType) as System.Collections.IDictionary;
                foreach(System.Collections.DictionaryEntry entry in value as System.Collections.IDictionary) {
                    valueCopy.Add(CopyValue(entry.Key, depth + 1), CopyValue(entry.Value, depth + 1));
                }
                return valueCopy;
            } else {
                // Any other reference type, such as a plain class implementing none of these
                // interfaces, cannot be copied and throws.
                throw new GameStateWriteLoadException(string.Format("Unable to properly copy {0}", valueType));
            }
        }
    }
}
