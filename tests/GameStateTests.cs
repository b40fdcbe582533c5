using System.Collections.Generic;
using Galnefen.AssetManagement;
using Galnefen.State;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Galnefen.Tests
{
    public class ItemAsset : AddressableScriptableObject { }

    public class HeroSave { public int health; }
    public class HeroState : GameStateData<HeroSave> { public int health; }

    public class WorldSave
    {
        public int score;
        public List<string> tags;
        public HeroSave hero;
        public List<HeroSave> party;
        public string relic;
        public List<string> items;
    }

    public class WorldState : GameStateData<WorldSave>
    {
        public int score;
        public List<string> tags;
        public HeroState hero;
        public List<HeroState> party;
        [AssetGroup(AssetGroup.Scene)] public ItemAsset relic;
        public List<ItemAsset> items = new List<ItemAsset>();
    }

    public enum LevelGroup { Level }

    public class ChestSave : SaveData<ChestState> { public string loot; }
    public class ChestState : GameStateData<ChestSave, LevelGroup> { [AssetGroup(LevelGroup.Level)] public ItemAsset loot; }

    public class GameStateTests : ToolboxTest
    {
        /// <summary>
        /// Registering overwrites any earlier catalog entry for the address, so a second call with
        /// the same address makes new loads return the newer asset. The group test relies on that.
        /// </summary>
        static ItemAsset Asset(string address)
        {
            var asset = ScriptableObject.CreateInstance<ItemAsset>();
            asset.address = address;
            Addressables.Register(address, asset);
            return asset;
        }

        [Fact]
        public void StateSurvivesWriteThenLoad()
        {
            Engine.Reset();
            var sword = Asset("items/sword");
            var shield = Asset("items/shield");
            var state = new WorldState
            {
                score = 42,
                tags = new List<string> { "brave" },
                hero = new HeroState { health = 7 },
                party = new List<HeroState> { new HeroState { health = 1 }, null, new HeroState { health = 3 } },
                relic = sword,
                items = new List<ItemAsset> { shield, null, sword },
            };

            var save = new WorldSave();
            state.WriteTo(save);
            // The written save gets its own copy of the tags list rather than sharing the state's
            // list.
            Assert.NotSame(state.tags, save.tags);
            Assert.Equal("items/sword", save.relic);
            // The null entry in items is left out of the address list, so three assets become two
            // addresses. The null party member, by contrast, keeps its slot, as the checks on the
            // loaded party show.
            Assert.Equal(new[] { "items/shield", "items/sword" }, save.items);

            var loaded = new WorldState();
            var manager = new GroupedAssetManager();
            Run(loaded.LoadFrom(save, manager));
            Assert.Equal(42, loaded.score);
            Assert.Equal(new[] { "brave" }, loaded.tags);
            Assert.NotSame(save.tags, loaded.tags);
            Assert.Equal(7, loaded.hero.health);
            Assert.Equal(3, loaded.party.Count);
            Assert.Equal(1, loaded.party[0].health);
            Assert.Null(loaded.party[1]);
            Assert.Equal(3, loaded.party[2].health);
            Assert.Same(sword, loaded.relic);
            Assert.Equal(new[] { shield, sword }, loaded.items);

            // A null asset list is created, and a null nested save clears the nested state.
            var older = new WorldState { hero = new HeroState(), items = null };
            Run(older.LoadFrom(new WorldSave { items = new List<string> { "items/sword" } }, manager));
            Assert.Null(older.hero);
            Assert.Equal(new[] { sword }, older.items);
        }

        [Fact]
        public void TypedGroupStateLoadsThroughTheGamesGroupManager()
        {
            Engine.Reset();
            var gem = Asset("items/gem");
            var save = new ChestSave();
            new ChestState { loot = gem }.WriteTo(save);

            var loaded = new ChestState();
            // The cast to object calls the untyped LoadFrom. ChestState is declared with
            // LevelGroup, so it loads through a GroupedAssetManager<LevelGroup>.
            Run(loaded.LoadFrom((object)save, new GroupedAssetManager<LevelGroup>()));
            Assert.Same(gem, loaded.loot);
            // With the plain manager the load fails inside the task. Task.Exception is an
            // AggregateException, so the GameStateWriteLoadException is its inner exception.
            var untyped = new ChestState().LoadFrom((object)save, new GroupedAssetManager());
            Engine.RunUntil(() => untyped.IsCompleted);
            Assert.IsType<GameStateWriteLoadException>(untyped.Exception.InnerException);
        }

        [Fact]
        public void WrongSaveTypeAndBlankAddressThrow()
        {
            Engine.Reset();
            Assert.Throws<GameStateWriteLoadException>(() => new WorldState().WriteTo((object)new HeroSave()));
            // The returned task is thrown away and never awaited, so this passes only if LoadFrom
            // throws on the call itself for a save of the wrong type.
            Assert.Throws<GameStateWriteLoadException>(() => { new WorldState().LoadFrom((object)new HeroSave(), null); });
            // No address is set on this asset, and writing a state that refers to it throws.
            var blank = ScriptableObject.CreateInstance<ItemAsset>();
            Assert.Throws<GameStateWriteLoadException>(() => new WorldState { relic = blank }.WriteTo(new WorldSave()));
        }

        [Fact]
        public void GroupedManagerKeepsAssetsPerGroupAndRejectsUnknownAddresses()
        {
            Engine.Reset();
            var first = Asset("items/key");
            var manager = new GroupedAssetManager();
            Assert.Same(first, Run(manager.Load<ItemAsset>("items/key", AssetGroup.Scene)));

            // The second asset replaces the first in the catalog. The Scene group still returns
            // the first asset it already holds, while the Global group loads the address afresh
            // and gets the second.
            var second = Asset("items/key");
            Assert.Same(first, Run(manager.Load<ItemAsset>("items/key", AssetGroup.Scene)));
            Assert.Same(second, Run(manager.Load<ItemAsset>("items/key", AssetGroup.Global)));

            // Nothing is registered under this address, so the load faults with an
            // AssetLoadException inside the task.
            var failed = manager.Load<ItemAsset>("items/missing");
            Engine.RunUntil(() => failed.IsCompleted);
            Assert.IsType<AssetManager.AssetLoadException>(failed.Exception.InnerException);
        }
    }
}
