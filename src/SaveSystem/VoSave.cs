/*
 * Data carried by every save: VoSave holds only metadata, and subclasses add their own payload
 * fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galnefen.State;

namespace Galnefen.SaveSystem
{
    [Serializable]
    public class VoSaveMetadata
    {
        // Mandatory info
        public VoGame game;
        public string name;
        public string nameLocalizationKey;
        public string snapshot;

        // Save history
        [Header("Save History")]
        public string saveId;
        public string lineageId;
        public string overwriteId;
        public int saveCount;

        // Versioning
        public string datetime;
        /// <summary>
        /// -1 marks an unset timestamp; the save menu sorts newest first by this value.
        /// </summary>
        public long numericDatetime = -1;
        public int saveSystemVersion = -1;
        public string buildVersion;
        public string appVersion;

        // Version history
        public List<int> saveSystemVersions = new List<int>();
        public List<string> buildVersions = new List<string>();
        public List<string> appVersions = new List<string>();
    }

    [Serializable]
    public class VoSave
    {
        /// <summary>
        /// A newly constructed save starts with metadata, which the name formatter reads without a
        /// null check.
        /// </summary>
        [SkipGameState]
        public VoSaveMetadata metadata = new VoSaveMetadata();
    }
}
