/*
 * Prompts the player with a header, a message and up to as many options as it has option buttons,
 * and answers with the index of the option the player confirms. The option buttons' group takes
 * the focus at focusGroupPriority while the prompt is open.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class AlertMenuController : AddressableMonoBehaviour
	{
		public OpenCloseView view;
		public TMP_Text headerText;
		public TMP_Text contentText;
		public ToggleButtonGroup optionGroup;
		public ToggleButton[] optionButtons;
		public TMP_Text[] optionTexts;
		public int focusGroupPriority = 100;

		public string confirmText = "Yes";
		public string denyText = "No";

		int chosenOption = -1;

		void OnEnable()
		{
			for(int i = 0; i < optionButtons.Length; i++)
			{
				int option = i;
				optionButtons[i].onConfirm = () => chosenOption = option;
			}
		}

		public async Task<bool> PromptConfirm(string header, string content)
		{
			return await PromptOptions(header, content, confirmText, denyText) == 0;
		}

		public async Task<int> PromptOptions(string header, string content, params string[] options)
		{
			headerText.text = header;
			contentText.text = content;
			for(int i = 0; i < optionButtons.Length; i++)
			{
				optionButtons[i].gameObject.SetActive(i < options.Length);
				if(i < options.Length)
					optionTexts[i].text = options[i];
			}

			chosenOption = -1;
			await view.Open();
			ToggleButtonGroup.RegisterPendingFocus(optionGroup, focusGroupPriority);

			await AsyncUtils.WaitUntil(() => chosenOption >= 0, this);

			ToggleButtonGroup.UnregisterPendingFocus(optionGroup);
			await view.Close();
			return chosenOption;
		}
	}
}
