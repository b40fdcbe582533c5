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

            // The snapshot is a base64 PNG, as Report.GetScreenshot makes; a save without one
            // shows no picture rather than the previous save's.
            snapshotImage.sprite = null;
            if (!string.IsNullOrEmpty(save.metadata.snapshot))
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(System.Convert.FromBase64String(save.metadata.snapshot));
                snapshotImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }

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
            string name = await SaveMenuView.FormatSaveName(save);
            // A lookup that finishes after the view got another save leaves that save's title.
            if (this.save == save)
            {
                titleText.text = name;
            }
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
