/*
 * Runs the settings menu session and keeps a snapshot of every category for rollback. On enable it
 * registers with SettingsController, hands the view the live state, snapshots each category by a
 * JSON round trip and subscribes to the view's events. Resolve opens the view, waits for
 * OnComplete, closes it and returns the live state. Applying keeps edits and takes a new snapshot,
 * cancelling restores the snapshot, and resetting applies defaults; each then raises
 * onSettingsChanged, which is wired to SaveSettings. Leaving a dirty category prompts for Cancel,
 * Apply or Discard.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class SettingsMenuController : AddressableMonoBehaviour
	{
		[Header("Prompt Strings")]
		public string changesPromptHeader = "Unsaved Changes";
		public string changesPromptContent = "This category has unsaved changes.";
		public string changesPromptCancel = "Cancel";
		public string changesPromptApply = "Apply";
		public string changesPromptDiscard = "Discard";

		public SettingsMenuView view;
		public ToggleButton[] tabsToHideOnSwitch;

		/// <summary>
		/// Receives the live state and the category key; a false result makes OnApplyChanges roll
		/// the category back. When null, every apply succeeds.
		/// </summary>
		public Func<SettingsState, string, Task<bool>> onTryApplySettings;
		public Action onSettingsChanged;

		public SettingsState state => SettingsController.I.state; // actual game state

		bool isDone = false;
		bool resolvingGoto = false;

		/// <summary>
		/// Snapshots keyed by category key; a key that SetupResetStates never saw throws
		/// KeyNotFoundException in GetResetState.
		/// </summary>
		Dictionary<string, SettingsState> categoryResetStates;


		void OnEnable()
		{
			SettingsController.I.RegisterMenu(this);

			view.SetState(SettingsController.I.state);
			SetupResetStates();

			view.onComplete += OnComplete;
			view.onTryLeaveCategory += OnTryLeaveCategory;
			view.onCancelChanges += OnCancelChanges;
			view.onApplyChanges += OnApplyChanges;
			view.onApplyDefaults += OnApplyDefaults;

			onSettingsChanged += SaveSettings;
		}

		void OnDisable()
		{
			SettingsController.I?.UnregisterMenu(this);

			view.onComplete -= OnComplete;
			view.onTryLeaveCategory -= OnTryLeaveCategory;
			view.onCancelChanges -= OnCancelChanges;
			view.onApplyChanges -= OnApplyChanges;
			view.onApplyDefaults -= OnApplyDefaults;

			onSettingsChanged -= SaveSettings;
		}

		public async Task<SettingsState> Resolve()
		{
			try
			{
				// Input is disabled only during the open and close animations and is enabled again
				// while the menu waits.
				GalnefenInput.I.AddDisableRequest();
				try
				{
					await view.Open();
				}
				finally
				{
					GalnefenInput.I.RemoveDisableRequest();
				}

				isDone = false;
				await AsyncUtils.WaitUntil(() => isDone, this);

				GalnefenInput.I.AddDisableRequest();
				try
				{
					await view.Close();
				}
				finally
				{
					GalnefenInput.I.RemoveDisableRequest();
				}
			}
			catch (Exception e)
			{
				// After an exception the method still falls through to return the live state.
				AsyncUtils.HandleException(e);
			}

			// The controller should destroy the settings menu, so this is just a catch just in case
			await AsyncUtils.WaitUntil(() => SettingsController.I != null);
			return SettingsController.I.state;
		}

		void SetupResetStates()
		{
			categoryResetStates = new Dictionary<string, SettingsState>();
			var categoryKeys = state.GetAllObjectKeys<SettingsState>();
			foreach(var key in categoryKeys)
				SaveResetState(key);
		}

		void SaveResetState(string categoryKey)
		{
			// Save off a copy so we can reset if the user cancels their changes

			// V not currently supporting object keys nested deeper than 1 level
			var categoryValue = state.GetValue(categoryKey);
			// Serializing and deserializing gives a separate object with the same concrete type as
			// the stored value, so later edits to the live category leave the snapshot as it was.
			var dataString = state.GetObject<SettingsState>(categoryKey).ToJson();
			categoryResetStates[categoryKey] = (SerializableState.FromJson(dataString, categoryValue.GetType()) as SettingsState);
		}

		async Task<bool> ConfirmChanges(string categoryKey) // Returns whether to exit the category with its selection/favorite
		{
			var alert = await GalnefenToolbox.I.GetAlertMenu();

			// force the category header group to focus at the lowest priority so the controller can navigate the prompt options
			int savedMinimumFocusPriority = ToggleButtonGroup.GetMinimumFocusPriority(view.categoryHeadersGroup.navScheme);
			ToggleButtonGroup.SetMinimumFocusPriority(view.focusGroupPriority, view.categoryHeadersGroup.navScheme);
			view.categoryHeadersGroup.LoseFocus(true);

			// Cancel, Apply, Discard
			int result = await alert.PromptOptions(changesPromptHeader, changesPromptContent, changesPromptCancel, changesPromptApply, changesPromptDiscard);

			ToggleButtonGroup.SetMinimumFocusPriority(savedMinimumFocusPriority, view.categoryHeadersGroup.navScheme);
			view.categoryHeadersGroup.Focus();

			// Results 1 and 2 match the Apply and Discard options in the order passed; any other
			// value keeps the player in the category.
			switch(result)
			{
				// Keep trying to leave the category on apply/discard. It'll either succeed or prompt again if the apply fails
				case 1: OnApplyChanges(categoryKey); return true;
				case 2: OnCancelChanges(categoryKey); return true;
				// Don't allow on Cancel, but don't print error because we know what we're doing... probably
				default: return false;
			}
		}

		async Task<bool> OnTryLeaveCategory(string categoryKey) // Return whether to close the menu
		{
			var categoryState = GetCategoryState(categoryKey);
			// A clean category short-circuits and leaves without a prompt.
			return categoryState.isDirty == false || await ConfirmChanges(categoryKey);
		}
		
		void OnCancelChanges(string categoryKey)
		{
			state.SetObject(categoryKey, GetResetState(categoryKey));
			// The snapshot object itself now sits in the live state, so a fresh copy is taken to
			// keep later edits from changing the stored snapshot.
			SaveResetState(categoryKey);
			view.RefreshCategory(categoryKey);

			onSettingsChanged?.Invoke();
		}

		async void OnApplyChanges(string categoryKey)
		{
			// Only a handler that returns false counts as a failure.
			if(onTryApplySettings != null && !(await onTryApplySettings?.Invoke(state, categoryKey)))
			{
				// Save failed
				OnCancelChanges(categoryKey); // roll back the changes
				return;
			}

			// A new snapshot makes a later cancel return to the applied values rather than the
			// older ones.
			SaveResetState(categoryKey);
			GetCategoryState(categoryKey).isDirty = false;

			onSettingsChanged?.Invoke();
		}

		void OnApplyDefaults(string categoryKey)
		{
			var categoryState = GetCategoryState(categoryKey);

			categoryState.ResetToDefaults();
			categoryState.isDirty = false;

			// Taking a new snapshot after the reset means a later cancel cannot bring back the
			// values from before the reset.
			SaveResetState(categoryKey);
			view.RefreshCategory(categoryKey);

			onSettingsChanged?.Invoke();
		}
		
		void OnComplete()
		{
			view.Close();
			isDone = true;
		}

		public SettingsState GetCategoryState(string categoryKey)
		{
			return state.GetObject<SettingsState>(categoryKey);
		}

		SettingsState GetResetState(string categoryKey)
		{
			return categoryResetStates[categoryKey];
		}

		public async void SaveSettings()
		{
			// SaveSettings is async void, so whoever raises onSettingsChanged does not wait for
			// the save to finish.
			await GalnefenToolbox.I.saveSystem.SaveSettings(state, false);
		}
	}
}
