/*
 * Keeps the list of save panels and tracks which save is selected. Panels come from a pool, are
 * parented under the container, joined to the shared toggle group and wired back to this list's
 * handlers. Clicks and selection changes from panels update selectedSave and raise onClickSave,
 * onSelectSave and onDeselectSave for the owning menu. The no-saves label is shown whenever the
 * list ends up empty.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Galnefen.SaveSystem
{
    public class SaveListView : MonoBehaviour
    {
        #region Attributes

        public Action<VoSave> onClickSave;
        public Action<VoSave> onSelectSave;
        public Action onDeselectSave;

        #endregion
        #region Inspector

        [Header("General")] public ToggleButtonGroup buttonGroup;
        [SerializeField] private TMP_Text noSavesText;

        [SerializeField] private Transform savesContainer = null;
        [SerializeField] private PrefabPool savePanelPool = null;

        #endregion
        #region Fields

        private List<SavePanelView> panels = new List<SavePanelView>();
        private VoSave selectedSave;
        /// <summary>
        /// Editor-placed children under the container are destroyed once, on the first SetSaves;
        /// later calls only recycle pooled panels.
        /// </summary>
        private bool hasRemovedPlaceholderPanels;

        #endregion
        #region Public Methods

        public void AddSave(VoSave save)
        {
            var panel = savePanelPool.Spawn<SavePanelView>();
            panel.transform.SetParent(savesContainer);
            panel.button.group = buttonGroup;
            panel.SetSave(save);
            panel.onClick = OnClickSave;
            panel.onSelect = OnSelectSave;
            panel.onDeselect = OnDeselectSave;
            panels.Add(panel);
            noSavesText.gameObject.SetActive(false);
        }

        public bool RemoveSave(VoSave save)
        {
            // Deselecting before removal lets listeners clear their details for a save that is
            // about to disappear.
            if (save == selectedSave)
            {
                selectedSave = null;
                onDeselectSave?.Invoke();
            }

            // Removes only the first panel holding this save, matched by reference, and returns
            // false if none does; returning right after RemoveAt keeps the cached count from going
            // stale.
            for (int i = 0, count = panels.Count; i < count; i++)
            {
                var panel = panels[i];
                if (panel.save == save)
                {
                    savePanelPool.Despawn<SavePanelView>(panel);
                    panels.RemoveAt(i);
                    noSavesText.gameObject.SetActive(panels.Count == 0);
                    return true;
                }
            }
            return false;
        }

        public void SetSaves(IEnumerable<VoSave> saves)
        {
            if (selectedSave != null)
            {
                selectedSave = null;
                onDeselectSave?.Invoke();
            }
            
            if (!hasRemovedPlaceholderPanels)
            {
                // Removed instantiated panels in the editor
                foreach (Transform child in savesContainer)
                {
                    GameObject.Destroy(child.gameObject);
                }

                hasRemovedPlaceholderPanels = true;
            }

            // Reset panel data
            panels.Clear();
            // Clearing the list and despawning every pooled panel before repopulating makes each
            // call fully replace the shown saves; an empty sequence leaves only the no-saves
            // label.
            savePanelPool.DespawnAll();

            // Repopulate list
            foreach (VoSave save in saves)
            {
                AddSave(save);
            }

            noSavesText.gameObject.SetActive(panels.Count == 0);
        }

        #endregion
        #region Event Methods

        private void OnClickSave(VoSave save)
        {
            // onSelectSave fires only when the selection changes, but onClickSave fires on every
            // click, so clicking an already selected save still reports the click.
            if (selectedSave != save)
            {
                selectedSave = save;
                onSelectSave?.Invoke(save);
            }

            onClickSave?.Invoke(save);
        }

        private void OnSelectSave(VoSave save)
        {
            if (selectedSave != save)
            {
                selectedSave = save;
                onSelectSave?.Invoke(save);
            }
        }

        private void OnDeselectSave(VoSave save)
        {
            if (save == selectedSave)
            {
                selectedSave = null;
                onDeselectSave?.Invoke();
            }
        }

        #endregion
    }
}
