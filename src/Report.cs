/*
 * One feedback or crash report as ReportMenuController posts it. The game and build version are
 * filled in when the report is made.
 */
using System;
using UnityEngine;

namespace Galnefen
{
	public enum ReportType
	{
		Feedback,
		Crash
	}

	public class Report
	{
		public string game = GalnefenToolbox.I?.game.ToString();
		public string buildVersion = Application.version;
		public ReportType type;
		public string author;
		public string notes;
		public string crashLog;
		public string saveFile;
		public string screenshotBase64;

		/// <summary>
		/// The screen as a base64 PNG.
		/// </summary>
		public static string GetScreenshot()
		{
			return Convert.ToBase64String(ScreenCapture.CaptureScreenshotAsTexture().EncodeToPNG());
		}
	}
}
