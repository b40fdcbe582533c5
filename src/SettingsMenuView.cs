/*
 * The settings menu: one category open at a time, chosen with the category headers. Apply, Cancel
 * and Defaults act on the open category (Defaults after the category's reset prompt). Switching
 * category and closing the menu first ask onTryLeaveCategory, and closing then raises onComplete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
	public class SettingsMenuView : OpenCloseView
	{
		public Action onComplete;
		/// <summary>
		/// Receives the open category's key; false keeps that category open, and with no handler
		/// leaving is always allowed.
		/// </summary>
		public Func<string, Task<bool>> onTryLeaveCategory;
		public Action<string> onCancelChanges;
		public Action<string> onApplyChanges;
		public Action<string> onApplyDefaults;

		public SettingsCategoryView[] categories;
		public ToggleButtonGroup categoryHeadersGroup;
		public GameObject applyOptions;
		public ToggleButton applyButton;
		public ToggleButton cancelButton;
		public ToggleButton defaultsButton;
		public ToggleButton closeButton;
		public int focusGroupPriority = 10;

		SettingsState settingsState;
		SettingsCategoryView openCategory;
		/// <summary>
		/// The handler delegates are kept so OnDisable can remove the same instances; a fresh
		/// lambda there would not match and would stay subscribed.
		/// </summary>
		Action[] headerHandlers;

		protected override void OnEnable()
		{
			base.OnEnable();
			// Built from categories on each enable; OnDisable indexes this array by
			// categories.Length, so categories must not change while the view is enabled.
			headerHandlers = categories.Select(c => (Action)(() => SwitchCategory(c))).ToArray();
			for(int i = 0; i < categories.Length; i++)
				categories[i].headerToggle.onConfirm += headerHandlers[i];
			applyButton.onConfirm += OnClickApply;
			cancelButton.onConfirm += OnClickCancel;
			defaultsButton.onConfirm += OnClickDefaults;
			closeButton.onConfirm += OnClickClose;
			// The headers group registers at focusGroupPriority (10 by default), its categories at
			// one above it, and an alert prompt at 100 by default.
			ToggleButtonGroup.RegisterPendingFocus(categoryHeadersGroup, focusGroupPriority);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			for(int i = 0; i < categories.Length; i++)
				categories[i].headerToggle.onConfirm -= headerHandlers[i];
			applyButton.onConfirm -= OnClickApply;
			cancelButton.onConfirm -= OnClickCancel;
			defaultsButton.onConfirm -= OnClickDefaults;
			closeButton.onConfirm -= OnClickClose;
			ToggleButtonGroup.UnregisterPendingFocus(categoryHeadersGroup);
		}

		void Update()
		{
			// Cancel closes the menu only while the headers group has focus; a cancel press while
			// a category's options are focused is not handled here.
			if(GalnefenInput.I.IsCancelButtonDown() && categoryHeadersGroup.isFocused)
				OnClickClose();
		}

		public void SetState(SettingsState state)
		{
			settingsState = state;
			foreach(var category in categories)
			{
				// Categories take the menu's priority plus one, so 11 with the defaults.
				category.focusGroupPriority = focusGroupPriority + 1;
				category.SetState(state);
			}
		}

		public void RefreshCategory(string categoryKey)
		{
			categories.FirstOrDefault(c => c.categoryKey == categoryKey)?.SetState(settingsState);
		}

		public override void OnOpenStart()
		{
			// With no categories, FirstOrDefault gives null, so nothing opens and the apply holder
			// stays hidden.
			OpenCategory(categories.FirstOrDefault());
		}

		public override void OnCloseStart()
		{
			OpenCategory(null);
		}

		/// <summary>
		/// Switches to the category once the open one may be left.
		/// </summary>
		public async Task SwitchCategory(SettingsCategoryView category)
		{
			// Confirming the open category's own header does nothing, and onTryLeaveCategory is
			// not asked.
			if(category != openCategory && await TryLeaveCategory())
				OpenCategory(category);
		}

		void OpenCategory(SettingsCategoryView category)
		{
			// The previous category is closed before the new one opens, and a null category, as on
			// close, just closes the current one.
			openCategory?.Close();
			openCategory = category;
			applyOptions.SetActive(category != null && category.showApplyOptions);
			category?.Open();
		}

		async Task<bool> TryLeaveCategory()
		{
			// Checked in order: no open category or no handler allows leaving without awaiting
			// anything.
			return openCategory == null || onTryLeaveCategory == null || await onTryLeaveCategory(openCategory.categoryKey);
		}

		void OnClickApply()
		{
			onApplyChanges?.Invoke(openCategory.categoryKey);
		}

		void OnClickCancel()
		{
			onCancelChanges?.Invoke(openCategory.categoryKey);
		}

		async void OnClickDefaults()
		{
			// The category is captured before awaiting, so Defaults applies to the category open
			// when the button was pressed, even if another is opened during the prompt.
			var category = openCategory;
			var alert = await GalnefenToolbox.I.GetAlertMenu();
			if(await alert.PromptConfirm(category.resetPromptHeader, category.resetPromptContent))
				onApplyDefaults?.Invoke(category.categoryKey);
		}

		async void OnClickClose()
		{
			// This raises onComplete only and does not close the view itself; what happens next is
			// left to the handler.
			if(await TryLeaveCategory())
				onComplete?.Invoke();
		}
	}
}
