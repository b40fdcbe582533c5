/*
 * One pooled row in the save list. It shows a save's localized name and local date, and turns its
 * toggle button's confirm, select and deselect events into callbacks that carry the save. Handlers
 * are attached only while the panel is enabled.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.Localization;

namespace Galnefen.SaveSystem
{
    public class SavePanelView : MonoBehaviour
    {
        #region Attributes

        public Action<VoSave> onClick;
        public Action<VoSave> onSelect;
        public Action<VoSave> onDeselect;

        #endregion
        #region Inspector

        [Header("General")]
        public ToggleButton button;
        [SerializeField] protected TMP_Text titleText;
        [SerializeField] protected TMP_Text dateText;
        [SerializeField] protected Image snapshotImage;

        #endregion
        #region Properties

        public VoSave save { get; private set; }

        #endregion
        #region Public Methods

        public virtual async void SetSave(VoSave save)
        {
            // Stored before the async name lookup, so callbacks fired in the meantime already
            // carry this save.
            this.save = save;

            string formattedDate = SaveMenuView.FormatSaveDate(save);
            if (formattedDate != null)
            {
                dateText.gameObject.SetActive(true);
                dateText.text = formattedDate;
            }
            else
            {
                // An unparseable date hides the line instead of leaving a reused panel showing its
                // previous date.
                dateText.gameObject.SetActive(false);
            }

            // Cleared first so a reused panel doesn't show the old title while the name loads.
            titleText.text = "";
            string name = await SaveMenuView.FormatSaveName(save);
            // A lookup that finishes after the view got another save leaves that save's title.
            if (this.save == save)
            {
                titleText.text = name;
            }
        }

        #endregion
        #region Event Methods

        private void OnEnable()
        {
            button.onConfirm += OnClick;
            button.onSelect += OnSelect;
            button.onDeselect += OnDeselect;
        }

        private void OnDisable()
        {
            button.onConfirm -= OnClick;
            button.onSelect -= OnSelect;
            button.onDeselect -= OnDeselect;
        }

        private void OnClick()
        {
            onClick?.Invoke(save);
        }

        private void OnSelect()
        {
            onSelect?.Invoke(save);
        }

        private void OnDeselect()
        {
            onDeselect?.Invoke(save);
        }

        #endregion
    }
}
