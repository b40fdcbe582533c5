/*
 * Buttons grouped for focus: one group at a time holds the focus, which selects its first button. Groups can ask for focus by priority: the highest-priority pending group that is not
 * below its nav scheme's minimum priority takes the focus whenever the pending groups change and
 * no higher-priority group holds it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galnefen
{
	public class ToggleButtonGroup : MonoBehaviour
	{
		public int navScheme;
		public ToggleButton selected { get; set; }
		public bool isFocused => focused == this;

		static ToggleButtonGroup focused;
		static readonly Dictionary<ToggleButtonGroup, int> pendingFocus = new Dictionary<ToggleButtonGroup, int>();
		static readonly Dictionary<int, int> minimumFocusPriority = new Dictionary<int, int>();

		public void Focus()
		{
			focused = this;
			var buttons = GetButtons();
			if(buttons.Length > 0)
				buttons[0].Select();
		}

		public void LoseFocus(bool deselect)
		{
			if(focused == this)
				focused = null;
			if(deselect)
				selected?.Deselect();
		}

		public void ResetIndex()
		{
			if(isFocused)
				Focus();
		}

		ToggleButton[] GetButtons()
		{
			return FindButtons().Where(b => b.group == this && b.interactable && b.isActiveAndEnabled).ToArray();
		}

		/// <summary>
		/// The buttons that joined this group, wherever they sit in the hierarchy.
		/// </summary>
		IEnumerable<ToggleButton> FindButtons()
		{
			var root = transform;
			while(root.parent != null)
				root = root.parent;
			return root.GetComponentsInChildren<ToggleButton>();
		}

		void OnDisable()
		{
			LoseFocus(false);
		}

		public static bool IsAnythingFocused()
		{
			return focused != null;
		}

		public static void RegisterPendingFocus(ToggleButtonGroup group, int priority)
		{
			pendingFocus[group] = priority;
			UpdatePendingFocus();
		}

		public static void UnregisterPendingFocus(ToggleButtonGroup group)
		{
			pendingFocus.Remove(group);
			if(focused == group)
				focused = null;
			UpdatePendingFocus();
		}

		public static int GetMinimumFocusPriority(int navScheme)
		{
			return minimumFocusPriority.TryGetValue(navScheme, out var priority) ? priority : int.MinValue;
		}

		public static void SetMinimumFocusPriority(int priority, int navScheme)
		{
			minimumFocusPriority[navScheme] = priority;
			UpdatePendingFocus();
		}

		static void UpdatePendingFocus()
		{
			var candidates = pendingFocus.Where(p => p.Key != null && p.Value >= GetMinimumFocusPriority(p.Key.navScheme));
			if(!candidates.Any())
				return;
			var top = candidates.OrderByDescending(p => p.Value).First();
			if(focused == null || !pendingFocus.TryGetValue(focused, out var focusedPriority) || focusedPriority < top.Value)
				top.Key.Focus();
		}
	}
}
