/*
 * Addressables references to each toolbox menu's prefab.
 */
using System;
using UnityEngine.AddressableAssets;

namespace Galnefen
{
    /// <summary>
    /// Each class fixes AssetReferenceT's type argument to one menu component, so loading the
    /// reference yields that component, and [Serializable] lets the reference be stored in a
    /// serialized field.
    /// </summary>
    [Serializable]
    public class AssetReferenceAlertMenu : AssetReferenceT<AlertMenuController>
    {
        /// <summary>
        /// The string is handed to the base as the reference's key; the host passes the same
        /// address it registers the menu under, such as "AlertMenu".
        /// </summary>
        public AssetReferenceAlertMenu(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceSettingsMenu : AssetReferenceT<SettingsMenuController>
    {
        public AssetReferenceSettingsMenu(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferencePauseMenu : AssetReferenceT<PauseMenuController>
    {
        public AssetReferencePauseMenu(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceReportMenu : AssetReferenceT<ReportMenuController>
    {
        public AssetReferenceReportMenu(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceErrorMenu : AssetReferenceT<ErrorDisplayController>
    {
        public AssetReferenceErrorMenu(string guid) : base(guid) { }
    }
}
