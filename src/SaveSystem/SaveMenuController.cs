/*
 * Drives one run of the save menu. LoadSave fetches the local saves for saveLocation, sorts them
 * newest first and opens the view. It then polls until the player loads a save or the menu closes,
 * closes the menu and returns the chosen save or null. Input is disabled around each fetch, open,
 * close and delete through paired add and remove disable requests. Delete asks for confirmation in
 * an alert before removing the save from storage and from the view.
 */
using System.Threading.Tasks;
using UnityEngine;
using Galnefen.Localization;

namespace Galnefen.SaveSystem
{
    public class SaveMenuController : MonoBehaviour
    {
        #region Inspector

        public System.Action<VoSave> onLoadSave;

        [Header("General")]
        public SaveMenuView view;
        public SaveLocation saveLocation;

        #endregion
        #region Fields

        private Task<VoSave> selectSaveTask;
        private VoSave lastSelectedSave;

        #endregion
        #region Public Methods

        /// <summary>
        /// A second call while a selection is pending awaits the same task instead of opening the
        /// menu again; only the first caller clears the task. A null result, from closing the menu,
        /// casts to null.
        /// </summary>
        public async Task<T> LoadSave<T>() where T : VoSave, new()
        {
            if (selectSaveTask == null)
            {
                selectSaveTask = OpenMenuAndWaitForUserToSelectSave<T>();
                try
                {
                    return (T)await selectSaveTask;
                }
                finally
                {
                    selectSaveTask = null;
                }
            }
            else
            {
                return (T)await selectSaveTask;
            }
        }

        #endregion
        #region Event Methods

        private void OnEnable()
        {
            view.onLoadSave += OnLoadSave;
            view.onDeleteSave += OnDeleteSave;
            view.onClickClose += OnClickClose;
        }

        private void OnDisable()
        {
            view.onLoadSave -= OnLoadSave;
            view.onDeleteSave -= OnDeleteSave;
            view.onClickClose -= OnClickClose;
        }

        #endregion
        #region Private Methods

        private async Task<VoSave> OpenMenuAndWaitForUserToSelectSave<T>() where T : VoSave, new()
        {
            // Disable input while fetching and displaying saves
            DisableUI();

            // Reset so a save chosen in an earlier run doesn't end the wait loop at once.
            lastSelectedSave = null;

            try
            {
                // Fetch saves
                var saves = await GalnefenToolbox.I.saveSystem.GetAllLocalSaves<T>(saveLocation);

                // Sort and show saves
                saves.Sort((a, b) =>
                {
                    // Descending by numericDatetime: a save at 200 sorts before one at 100, and equal
                    // values compare as 0.
                    if (a.metadata.numericDatetime < b.metadata.numericDatetime)
                    {
                        return 1;
                    }
                    if (a.metadata.numericDatetime > b.metadata.numericDatetime)
                    {
                        return -1;
                    }
                    return 0;
                });
                view.SetSaves(saves);
                await view.Open();
            }
            finally
            {
                EnableUI();
            }
            
            // Wait until user selects a save
            while (lastSelectedSave == null && !view.isClosed)
            {
                // Yields for about a millisecond per check; the loop ends when OnLoadSave records
                // a save or the view reports closed, for example after OnClickClose.
                await Task.Delay(1);
            }

            DisableUI();

            // Close save menu
            try
            {
                await view.Close();
            }
            finally
            {
                EnableUI();
            }

            return lastSelectedSave;
        }

        private void OnLoadSave(VoSave save)
        {
            lastSelectedSave = save;
            onLoadSave?.Invoke(save);
        }

        private async void OnDeleteSave(VoSave save)
        {
            var alertMenu = await GalnefenToolbox.I.GetAlertMenu();
            bool confirmDelete = await alertMenu.PromptConfirm("Delete Save?", "Are you sure you want to delete this save?");
            if (!confirmDelete)
            {
                return;
            }

            DisableUI();
            try
            {
                await GalnefenToolbox.I.saveSystem.DeleteLocalSave(save, saveLocation);
                view.RemoveSave(save);
            }
            finally
            {
                EnableUI();
            }
        }

        private async void OnClickClose()
        {
            DisableUI();
            try
            {
                await view.Close();
            }
            finally
            {
                EnableUI();
            }
        }

        private void EnableUI()
        {
            GalnefenInput.I.RemoveDisableRequest();
        }

        private void DisableUI()
        {
            GalnefenInput.I.AddDisableRequest();
        }

        #endregion
    }
}
