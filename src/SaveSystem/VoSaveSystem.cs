/*
 * Keeps saves as JSON files under Application.persistentDataPath, one folder per game and
 * location, each file named by its save's id. Writing fills the save's metadata first; writes are
 * taken one at a time. Settings are kept as a SettingsSave in the Settings location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Galnefen.SaveSystem
{
    public class VoSaveSystem : IDisposable
    {
        #region Fields

        public const int SAVE_SYSTEM_VERSION = 1;

        /// <summary>
        /// Type names are written where a field's value is of another type than the field, so
        /// settings keep their concrete types.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private readonly VoGame game;
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private SettingsSave settingsSave;

        #endregion
        #region Public Methods

        public VoSaveSystem(VoGame game)
        {
            this.game = game;
        }

        public async Task WriteLocalSave(VoSave save, SaveLocation location)
        {
            var metadata = save.metadata;
            var now = DateTime.UtcNow;
            metadata.game = game;
            metadata.saveId ??= Guid.NewGuid().ToString("N");
            metadata.datetime = now.ToString("s", CultureInfo.InvariantCulture);
            metadata.numericDatetime = now.Ticks;
            metadata.saveSystemVersion = SAVE_SYSTEM_VERSION;
            metadata.buildVersion = Application.version;
            metadata.appVersion = Application.version;

            await writeLock.WaitAsync();
            try
            {
                Directory.CreateDirectory(GetFolder(location));
                await File.WriteAllTextAsync(GetPath(save, location), JsonConvert.SerializeObject(save, jsonSettings));
            }
            finally
            {
                writeLock.Release();
            }
        }

        public async Task<List<T>> GetAllLocalSaves<T>(SaveLocation location) where T : VoSave, new()
        {
            var saves = new List<T>();
            if (!Directory.Exists(GetFolder(location)))
            {
                return saves;
            }

            foreach (var file in Directory.GetFiles(GetFolder(location), "*.json"))
            {
                try
                {
                    saves.Add(JsonConvert.DeserializeObject<T>(await File.ReadAllTextAsync(file), jsonSettings));
                }
                catch (JsonException e)
                {
                    Debug.LogWarning($"Skipping unreadable save {file}: {e.Message}");
                }
            }
            return saves;
        }

        public Task DeleteLocalSave(VoSave save, SaveLocation location)
        {
            File.Delete(GetPath(save, location));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes over the settings save last loaded or written, or as a new save beside it when
        /// asNewSave is true.
        /// </summary>
        public Task SaveSettings(SettingsState state, bool asNewSave)
        {
            settingsSave ??= new SettingsSave();
            if (asNewSave)
            {
                settingsSave.metadata.saveId = null;
            }
            settingsSave.state = state;
            return WriteLocalSave(settingsSave, SaveLocation.Settings);
        }

        /// <summary>
        /// The newest settings save, or null when none has been written.
        /// </summary>
        public async Task<SettingsSave> LoadSettings()
        {
            var saves = await GetAllLocalSaves<SettingsSave>(SaveLocation.Settings);
            settingsSave = saves.OrderByDescending(s => s.metadata.numericDatetime).FirstOrDefault();
            return settingsSave;
        }

        public void Dispose()
        {
            writeLock.Dispose();
        }

        #endregion
        #region Private Methods

        private string GetFolder(SaveLocation location)
        {
            return Path.Combine(Application.persistentDataPath, game.ToString(), location.ToString());
        }

        private string GetPath(VoSave save, SaveLocation location)
        {
            return Path.Combine(GetFolder(location), save.metadata.saveId + ".json");
        }

        #endregion
    }
}
