/*
 * Shows one settings category panel bound to the child SettingsState stored under categoryKey,
 * pushing it into each child SettingsOptionView flagged as standard, including ones on inactive
 * objects. Opening refreshes those values and registers the option group for pending focus at
 * focusGroupPriority, and closing unregisters it and drops its focus. An empty categoryKey leaves
 * categoryState null, so no options are set.
 */
using UnityEngine;

namespace Galnefen
{
	public class SettingsCategoryView : OpenCloseView
	{
		[Header("Category Options")]
		[Tooltip("The key in the main SettingsState that references this category's child SettingState")]
		public string categoryKey;
		[Tooltip("Do we show the apply changes / cancel changes / default settings buttons?")]
		public bool showApplyOptions = true;

		[Header("Category Text")]
		public string resetPromptHeader = "Reset to Defaults";
		public string resetPromptContent = "Are you sure you want to reset this category to its default settings? This will discard your changes.";
		
		// nav
		public ToggleButton headerToggle;
		public ToggleButtonGroup optionGroup;

		public SettingsState settingsState { get; private set; }
		public SettingsState categoryState { get; private set; }
		public int focusGroupPriority { get; set; }

		/// <summary>
		/// Takes the root settings state; the category is looked up from it by categoryKey.
		/// </summary>
		public virtual void SetState(SettingsState settingsState)
		{
			this.settingsState = settingsState;

			if(string.IsNullOrEmpty(categoryKey))
				categoryState = null;
			else
				categoryState = settingsState.GetObject<SettingsState>(categoryKey);

			ShowCurrentSettings();
		}

		public override void OnOpenStart()
		{
			ShowCurrentSettings();

			if(optionGroup != null)
			{
				ToggleButtonGroup.RegisterPendingFocus(optionGroup, focusGroupPriority);
				optionGroup.ResetIndex();
			}
		}

		public override void OnCloseStart()
		{
			if(optionGroup != null)
			{
				ToggleButtonGroup.UnregisterPendingFocus(optionGroup);
				optionGroup.LoseFocus(true);
			}
		}

		protected virtual void ShowCurrentSettings()
		{
			// Null when categoryKey is empty or SetState has not yet run, in which case opening
			// shows nothing new.
			if(categoryState == null)
				return;

			// Set up preferences objects with the corresponding values
			var options = GetComponentsInChildren<SettingsOptionView>(true);
			foreach(var option in options)
			{
				// Options not flagged as standard are left untouched here.
				if(option.isStandardOption)
					option.SetState(categoryState);
			}
		}
	}
}
