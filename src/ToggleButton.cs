/*
 * A button that the player confirms (clicks or submits) and selects (hovers or navigates onto).
 * A button that is not interactable ignores both. Selecting a button deselects the one its group
 * had selected.
 */
using System;
using UnityEngine;

namespace Galnefen
{
	public class ToggleButton : MonoBehaviour
	{
		public Action onConfirm;
		public Action onSelect;
		public Action onDeselect;

		public bool interactable = true;
		[SerializeField] ToggleButtonGroup buttonGroup;

		public ToggleButtonGroup group
		{
			get => buttonGroup;
			set => buttonGroup = value;
		}

		public void Confirm()
		{
			if(interactable)
				onConfirm?.Invoke();
		}

		public void Select()
		{
			if(!interactable)
				return;
			if(group != null)
			{
				if(group.selected == this)
					return;
				group.selected?.Deselect();
				group.selected = this;
			}
			onSelect?.Invoke();
		}

		public void Deselect()
		{
			if(group != null && group.selected == this)
				group.selected = null;
			onDeselect?.Invoke();
		}
	}
}
