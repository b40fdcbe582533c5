/*
 * Coordinates the save list, the details panel and the Load, Delete and Close footer buttons.
 * Selecting a panel only previews it in the details view. Clicking a panel makes it the current
 * save, enables Load and Delete and moves focus to the footer. Load and Delete raise events
 * carrying the current save for a controller to act on, and the cancel button raises onClickClose.
 * The static formatters turn save metadata into a display name and a local date string, and the
 * panel and details views use them too.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.Localization;

namespace Galnefen.SaveSystem
{
    public class SaveMenuView : OpenCloseView
    {
        #region Attributes

        public System.Action<VoSave> onLoadSave;
        public System.Action<VoSave> onDeleteSave;
        public System.Action onClickClose;
        
        #endregion
        #region Inspector

        [Header("General")]
        public ToggleButtonGroup footerButtonGroup;
        [SerializeField] private ToggleButton loadButton;
        [SerializeField] private ToggleButton deleteButton;
        [SerializeField] private ToggleButton closeButton;

        [SerializeField] private SaveListView list;
        [SerializeField] private SaveDetailsView details;

        #endregion
        #region Fields

        /// <summary>
        /// The save Load and Delete act on; only a click sets it, list selection does not, and it
        /// is null whenever nothing is chosen.
        /// </summary>
        private VoSave save;

        #endregion
        #region Event Methods

        protected override void OnEnable()
        {
            base.OnEnable();

            // Each enable starts with nothing chosen, so the footer buttons begin
            // non-interactable.
            DeselectSave();

            list.onClickSave += OnClickSave;
            list.onSelectSave += OnSelectSave;

            loadButton.onConfirm += OnClickLoad;
            deleteButton.onConfirm += OnClickDelete;
            closeButton.onConfirm += OnClickClose;

            ToggleButtonGroup.RegisterPendingFocus(list.buttonGroup, 10);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            list.onClickSave -= OnClickSave;
            list.onSelectSave -= OnSelectSave;

            loadButton.onConfirm -= OnClickLoad;
            deleteButton.onConfirm -= OnClickDelete;
            closeButton.onConfirm -= OnClickClose;

            list.buttonGroup.LoseFocus(true);
            ToggleButtonGroup.UnregisterPendingFocus(list.buttonGroup);
        }

        protected virtual void Update()
        {
            // Cancel button to close
            if (GalnefenInput.I.IsCancelButtonDown())
            {
                // Don't close if a menu is currently handling the cancel button
                if (!ToggleButtonGroup.IsAnythingFocused() || list.buttonGroup.isFocused)
                {
                    onClickClose?.Invoke();
                }
            }
        }

        #endregion
        #region Public Methods

        public void AddSave(VoSave save)
        {
            list.AddSave(save);
        }

        public void RemoveSave(VoSave save)
        {
            // The chosen save is cleared only when it is the one being removed; the list
            // separately drops its own selection.
            if (this.save == save)
            {
                DeselectSave();
            }
            list.RemoveSave(save);
        }

        public void SetSaves(IEnumerable<VoSave> saves)
        {
            DeselectSave();
            list.SetSaves(saves);
        }

        public void SelectSave(VoSave save)
        {
            this.save = save;
            details.SetSave(save);
            loadButton.interactable = true;
            deleteButton.interactable = true;
            
            // Change which button group is focused
            list.buttonGroup.LoseFocus(true);
            footerButtonGroup.Focus();
        }

        public void DeselectSave()
        {
            save = null;
            details.Clear();

            footerButtonGroup.LoseFocus(true);

            loadButton.interactable = false;
            deleteButton.interactable = false;
        }

        public static async Task<string> FormatSaveName(VoSave save)
        {
            // Prefers the localization key, then the raw name, then the localized "Untitled"; a
            // key or name that is only whitespace counts as missing.
            if (save.metadata.nameLocalizationKey != null && save.metadata.nameLocalizationKey.Trim().Length > 0)
            {
                return await Localizer.GetString(save.metadata.nameLocalizationKey);
            }
            else if (save.metadata.name != null && save.metadata.name.Trim().Length > 0)
            {
                return save.metadata.name;
            }
            else
            {
                return await Localizer.GetString("Untitled");
            }
        }

        public static string FormatSaveDate(VoSave save)
        {
            try
            {
                // The stored string is parsed with the invariant culture, treated as UTC and then
                // shifted to the player's time zone.
                DateTime dateTime = DateTime.Parse(save.metadata.datetime, System.Globalization.CultureInfo.InvariantCulture);
                dateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, Localizer.currentTimeZone);

                // The culture's full pattern loses its weekday: "dddd, MMMM d, yyyy h:mm:ss tt"
                // becomes "MMMM d, yyyy h:mm:ss tt". Both the comma and the no-comma forms are
                // removed.
                string fullDateTimePattern = Localizer.currentCulture.DateTimeFormat.FullDateTimePattern;
                fullDateTimePattern = fullDateTimePattern.Replace("dddd ", "");
                fullDateTimePattern = fullDateTimePattern.Replace("dddd, ", "");

                // Arabic uses the British general format instead of the culture pattern, which
                // gives dd/MM/yyyy HH:mm:ss.
                if (Localizer.currentLanguage == Localizer.Language.Arabic)
                {
                    return dateTime.ToString("G", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
                }

                return dateTime.ToString(fullDateTimePattern, Localizer.currentCulture);
            }
            catch
            {
                // Any failure, including a null save, null metadata or an unparseable string, is
                // logged and returns null, which the callers take as a reason to hide the date.
                if (save == null)
                {
                    Debug.LogWarning("Failed to parse datetime of null save");
                }
                else if (save.metadata == null)
                {
                    Debug.LogWarning("Failed to parse datetime of save with null metadata");
                }
                else
                {
                    Debug.LogWarning("Failed to parse save datetime: " + save.metadata.datetime);
                }

                return null;
            }
        }

        #endregion
        #region Event Methods

        private void OnClickSave(VoSave save)
        {
            SelectSave(save);
        }

        private void OnSelectSave(VoSave save)
        {
            // Selection only previews: the details change, but the chosen save and the button
            // states stay as they were.
            details.SetSave(save);
        }

        private void OnClickLoad()
        {
            // Ignored when nothing is chosen; the buttons are also non-interactable then.
            if (save != null)
            {
                onLoadSave?.Invoke(save);
            }
        }

        private void OnClickDelete()
        {
            if (save != null)
            {
                onDeleteSave?.Invoke(save);
            }
        }

        private void OnClickClose()
        {
            onClickClose?.Invoke();
        }

        #endregion
    }
}
