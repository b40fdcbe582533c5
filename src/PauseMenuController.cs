/*
 * The pause menu: Pause opens it and isActive stays true until the player confirms resume.
 */
using System.Threading.Tasks;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class PauseMenuController : AddressableMonoBehaviour
	{
		public static bool isActive { get; private set; }

		public OpenCloseView view;
		public ToggleButton resumeButton;

		void OnEnable()
		{
			resumeButton.onConfirm += Resume;
		}

		void OnDisable()
		{
			resumeButton.onConfirm -= Resume;
		}

		/// <summary>
		/// Completes when the player resumes.
		/// </summary>
		public async Task Pause()
		{
			isActive = true;
			await view.Open();
			await AsyncUtils.WaitUntil(() => !isActive, this);
			await view.Close();
		}

		void Resume()
		{
			isActive = false;
		}
	}
}
