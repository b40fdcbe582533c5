/*
 * Runs one feedback or crash report session. A public method fills a new Report, opens the view's
 * form, waits until the player cancels or continues, and returns whether the upload succeeded. The
 * view's send event reaches OnSend, which copies notes and author into the report, posts it and
 * drives the progress pie, while Update feeds the live request's upload progress to the view. The
 * report, isDone and didSend fields are shared between the waiting method and the event handlers,
 * and each session resets them at its start.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityAsync;
using UnityEngine.Networking;
using UnityEngine.UI;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class ReportMenuController : AddressableMonoBehaviour
	{
		public ReportMenuView view;
		public string postUrl = "localhost:3001";
		public static bool isActive { get; private set; }
	
		/// <summary>
		/// Set by OnCancel or OnComplete to end the wait in SendFeedback or SendCrash.
		/// </summary>
		bool isDone = false;
		/// <summary>
		/// Result of the last upload; stays false if the player leaves without sending.
		/// </summary>
		bool didSend = false;
		Report report;
		/// <summary>
		/// Non-null only while SendReport's request is in flight, which is when Update polls it.
		/// </summary>
		UnityWebRequest sendReportRequest;

		void OnEnable()
		{
			view.onSend += OnSend;
			view.onCancel += OnCancel;
			view.onContinue += OnComplete;
		}

		void OnDisable()
		{
			view.onSend -= OnSend;
			view.onCancel -= OnCancel;
			view.onContinue -= OnComplete;
		}

		void Update()
		{
			if(sendReportRequest != null)
				view.SetSendProgress(sendReportRequest.uploadProgress * 0.8f); // pie only counts for 80% of its progress
		}


		/// <summary>
		/// A null or empty saveFile means no saveFile field is posted.
		/// </summary>
		public async Task<bool> SendFeedback(string saveFile = null)
		{
			isDone = false;
			didSend = false;
			report = new Report();
			report.type = ReportType.Feedback;
			report.saveFile = saveFile;

			// take screenshot after view controls are done rendering
			await Await.NextLateUpdate();
			// Captured before the form opens, so the screenshot shows the game rather than the
			// report form.
			report.screenshotBase64 = Report.GetScreenshot();

			await view.OpenFeedbackForm();
			// Resumes only after OnCancel or OnComplete flips isDone.
			await Await.Until(() => isDone);
			await view.Close();

			return didSend;
		}

		public async Task<bool> SendCrash(string crashLog, string screenshot, string saveFile = null)
		{
			isDone = false;
			didSend = false;
			report = new Report();
			report.type = ReportType.Crash;
			report.crashLog = crashLog;
			report.saveFile = saveFile;
			report.screenshotBase64 = screenshot;

			await view.OpenCrashReportForm();
			await Await.Until(() => isDone);
			view.Close(); // let it take its time closing w/o awaiting

			return didSend;
		}

		/// <summary>
		/// Only game, type and buildVersion are always posted; each optional field is left out when
		/// null or empty.
		/// </summary>
		async Task<bool> SendReport(Report report)
		{
			Debug.Log("Sending...");
			var form = new WWWForm();

			form.AddField("game", report.game);
			form.AddField("type", report.type.ToString());
			form.AddField("buildVersion", report.buildVersion);
			if(!string.IsNullOrEmpty(report.author))
				form.AddField("author", report.author);
			if(!string.IsNullOrEmpty(report.notes))
				form.AddField("notes", report.notes);
			if(!string.IsNullOrEmpty(report.crashLog))
				form.AddField("crashLog", report.crashLog);
			if(!string.IsNullOrEmpty(report.saveFile))
				form.AddField("saveFile", report.saveFile);
			if(!string.IsNullOrEmpty(report.screenshotBase64))
				form.AddField("screenshot", report.screenshotBase64);

			sendReportRequest = UnityWebRequest.Post(postUrl, form);
			await sendReportRequest.SendWebRequest();

			bool success = sendReportRequest.result == UnityWebRequest.Result.Success;
			if(success)
				Debug.Log("Report Sent!");
			else
				Debug.LogWarning("Report failed: " + sendReportRequest.error);
			// Disposed and cleared so Update stops overwriting the pie goal once OnSend sets it to 1.
			sendReportRequest.Dispose();
			sendReportRequest = null;
			return success;
		}

		async void OnSend(string notes, string author)
		{
			report.notes = notes;
			report.author = author;

			view.ShowSendProgress();

			didSend = await SendReport(report);
			// Goal 1 makes the view animate the pie to full, and the result panel waits for that
			// fill, so even a fast failure still plays the full animation.
			view.SetSendProgress(1);

			await Await.Until(() => view.isPieFilled);
			view.ShowContinue(didSend);
		}

		void OnComplete()
		{
			this.isDone = true;
		}

		void OnCancel()
		{
			// Ends the session without touching didSend.
			isDone = true;
		}
	}
}
