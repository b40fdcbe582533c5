/*
 * One option of a settings category, bound to a key of the category's state. It shows the value,
 * and when the player changes it, stores the new value and marks the category dirty.
 */
using TMPro;
using UnityEngine;

namespace Galnefen
{
	public class SettingsOptionView : MonoBehaviour
	{
		public string key;
		[Tooltip("Standard options are set up from their category's state when the category shows its settings")]
		public bool isStandardOption = true;
		public TMP_Text valueText;

		public SettingsState state { get; private set; }
		public object value => state?.GetValue(key);

		public virtual void SetState(SettingsState state)
		{
			this.state = state;
			valueText.text = value?.ToString();
		}

		public virtual void ChangeValue(object newValue)
		{
			state.SetObject(key, newValue);
			state.isDirty = true;
			valueText.text = newValue?.ToString();
		}
	}
}
