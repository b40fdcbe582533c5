/*
 * Shows the title, local date and snapshot of one chosen save, or hides all three when no save is
 * set. Awake clears it so it starts empty, and SetSave with null does the same. The date and name
 * come from SaveMenuView's static formatters.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.Localization;

namespace Galnefen.SaveSystem
{
    public class SaveDetailsView : MonoBehaviour
    {
        #region Inspector

        [Header("General")]
        [SerializeField] protected TMP_Text titleText;
        [SerializeField] protected TMP_Text dateText;
        [SerializeField] protected Image snapshotImage;

        #endregion
        #region Properties

        public VoSave save { get; private set; }

        #endregion

        #region Event Methods

        private void Awake()
        {
            Clear();
        }

        #endregion
        #region Public Methods

        public virtual async void SetSave(VoSave save)
        {
            if (save == null)
            {
                Clear();
                return;
            }

            this.save = save;

            titleText.gameObject.SetActive(true);
            dateText.gameObject.SetActive(true);
            snapshotImage.gameObject.SetActive(true);

            string formattedDate = SaveMenuView.FormatSaveDate(save);
            // FormatSaveDate returns null when the date can't be parsed, so the date line is
            // hidden rather than left showing stale text.
            if (formattedDate != null)
            {
                dateText.gameObject.SetActive(true);
                dateText.text = formattedDate;
            }
            else
            {
                dateText.gameObject.SetActive(false);
            }

            // Blanked first so the previous save's title doesn't linger while the localized name
            // loads asynchronously.
            titleText.text = "";
            titleText.text = await SaveMenuView.FormatSaveName(save);
        }

        public void Clear()
        {
            save = null;
            titleText.gameObject.SetActive(false);
            dateText.gameObject.SetActive(false);
            snapshotImage.gameObject.SetActive(false);
        }

        #endregion
    }
}
