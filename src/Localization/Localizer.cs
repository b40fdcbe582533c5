/*
 * Localized strings from StreamingAssets/Strings.json, one table per language, read once on first
 * use. A key missing from the current language's table is returned as it is. The time zone and
 * culture used to show dates follow the player's machine and the current language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Galnefen.Localization
{
    public static class Localizer
    {
        public enum Language
        {
            English,
            Arabic
        }

        private static readonly Dictionary<Language, string> cultureNames = new Dictionary<Language, string>
        {
            { Language.English, "en-US" },
            { Language.Arabic, "ar-SA" }
        };

        private static Dictionary<Language, Dictionary<string, string>> strings;

        public static Language currentLanguage { get; set; } = Language.English;
        public static CultureInfo currentCulture => CultureInfo.GetCultureInfo(cultureNames[currentLanguage]);
        public static TimeZoneInfo currentTimeZone { get; set; } = TimeZoneInfo.Local;

        public static async Task<string> GetString(string key)
        {
            strings ??= JsonConvert.DeserializeObject<Dictionary<Language, Dictionary<string, string>>>(
                await File.ReadAllTextAsync(Path.Combine(Application.streamingAssetsPath, "Strings.json")));

            return strings.TryGetValue(currentLanguage, out var table) && table.TryGetValue(key, out var value) ? value : key;
        }
    }
}
