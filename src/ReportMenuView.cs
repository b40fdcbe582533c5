/*
 * Drives the report form UI. It sets the header, placeholder and required-notes rule for feedback
 * or crash mode, switches between the buttons, progress and result panels, and forwards button
 * confirms as onSend, onCancel and onContinue events for the controller. SetSendProgress only sets
 * a goal fill, and Update eases the pie toward that goal every frame using unscaled time, so the
 * pie keeps moving when the game's time scale is zero.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Galnefen
{
	public class ReportMenuView : OpenCloseView
	{
		public Action<string, string> onSend;
		public Action onCancel;
		public Action onContinue;


		/// <summary>
		/// At 10 and 60 frames per second, each frame covers about 0.167 of the remaining gap.
		/// </summary>
		public float progressSnap = 10; // how fast the pie progresses towards it's goal

		public TMP_InputField inputText;
		public TMP_InputField nameText;
		public TMP_Text headerText;
		public TMP_Text characterLimitText;
		public TMP_Text reportResultText;
		public TMP_Text placeholderText;

		public GameObject buttonContainer;
		public GameObject progressContainer;
		public GameObject completeContainer;

		public ToggleButton sendButton;
		public ToggleButton cancelButton;
		public ToggleButton continueButton;
		public Image progressPie;

		public string crashHeader = "Send Crash Report";
		public string feedbackHeader = "Send Feedback";
		public string crashPlaceholer = "What were you doing when the crash occurred? (optional)";
		public string feedbackPlaceholder = "Tell us what you think!";
		public string successText = "Report Received! Thank you for your help <3";
		public string failText = "Report failed to send :( Thank you for trying.";

		/// <summary>
		/// Target fill for the pie; ShowSendProgress zeroes it, and SetSendProgress never sets it
		/// below 0.3.
		/// </summary>
		float goalPieFill;
		/// <summary>
		/// True for feedback and false for crash reports.
		/// </summary>
		bool doRequireNotes;

		/// <summary>
		/// Exact equality works because Update snaps the fill to 1 once it comes within 0.001 of a
		/// goal of 1; the easing alone would only creep toward 1.
		/// </summary>
		public bool isPieFilled => progressPie.fillAmount == 1;

		protected override void OnEnable()
		{
			base.OnEnable();
			sendButton.onConfirm += OnClickSend;
			cancelButton.onConfirm += OnClickCancel;
			continueButton.onConfirm += OnClickComplete;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			sendButton.onConfirm -= OnClickSend;
			cancelButton.onConfirm -= OnClickCancel;
			continueButton.onConfirm -= OnClickComplete;
		}

		void Update()
		{
			// Example: typing "hi" leaves the text component with 3 characters, so the counter
			// shows (2/limit).
			characterLimitText.text = string.Format("({0}/{1})", inputText.textComponent.text.Length - 1, inputText.characterLimit); // chars plus meta data char
			// Feedback needs at least one typed character, while a crash report can be sent with
			// empty notes.
			sendButton.interactable = !doRequireNotes || inputText.textComponent.text.Length > 1;

			if(progressContainer.activeInHierarchy)
			{
				// The easing only runs while the progress panel is shown.
				progressPie.fillAmount = Mathf.Lerp(progressPie.fillAmount, goalPieFill, Time.unscaledDeltaTime * progressSnap);
				// Snap the pie to 1 if it's super close
				if(goalPieFill == 1 && VoHelp.IsClose(progressPie.fillAmount, 1, 0.001f))
					progressPie.fillAmount = 1;
			}
		}

		public async Task OpenFeedbackForm()
		{
			ShowFeedback();
			await Open();
		}

		public async Task OpenCrashReportForm()
		{
			ShowCrashReport();
			await Open();
		}

		public void SetSendProgress(float p)
		{
			// Mathf.Lerp clamps p, so 0 gives 0.3, 0.5 gives 0.65 and 1 gives 1.
			goalPieFill = Mathf.Lerp(0.3f, 1, p); // Don't show less than 30% progress for a bar-filling effect
		}

		void ShowFeedback()
		{
			headerText.text = feedbackHeader;
			placeholderText.text = feedbackPlaceholder;
			doRequireNotes = true;
			// Clears the notes but not the name, so the author carries over to the next report.
			ResetFields();
		}

		void ShowCrashReport()
		{
			headerText.text = crashHeader;
			placeholderText.text = crashPlaceholer;
			doRequireNotes = false;
			ResetFields();
		}

		void ResetFields()
		{
			inputText.text = "";
			inputText.interactable = true;
			nameText.interactable = true;
			buttonContainer.SetActive(true);
			progressContainer.SetActive(false);
			completeContainer.SetActive(false);
		}

		public void ShowSendProgress()
		{
			inputText.interactable = false;
			nameText.interactable = false;
			buttonContainer.SetActive(false);
			progressContainer.SetActive(true);
			completeContainer.SetActive(false);
			// Starting from 0 lets the first goal of at least 0.3 produce a visible filling jump.
			progressPie.fillAmount = 0;
			goalPieFill = 0;
		}

		public void ShowContinue(bool success)
		{
			buttonContainer.SetActive(false);
			progressContainer.SetActive(false);
			completeContainer.SetActive(true);
			reportResultText.text = success ? successText : failText;
		}

		void OnClickSend()
		{
			// Passes the input field's own text rather than the text component's, so the extra
			// character counted in Update is not sent.
			onSend?.Invoke(inputText.text, nameText.text);
		}

		void OnClickCancel()
		{
			onCancel?.Invoke();
		}

		void OnClickComplete()
		{
			onContinue?.Invoke();
		}
	}
}
