/*
 * Shows the error report that ErrorController gathers, and lets the player send it as a crash
 * report through the report menu.
 */
using TMPro;
using UnityEngine;

namespace Galnefen
{
    public class ErrorDisplayController : MonoBehaviour
    {
        public TMP_Text messageText;
        public TMP_Text logsText;
        public TMP_Text debugInfoText;
        public TMP_Text systemInfoText;
        public ToggleButton sendButton;

        public string crashLog { get; private set; }
        private string screenshot;

        /// <summary>
        /// OnConfirm is added on enable and removed on disable, so a disabled menu ignores the
        /// button and re-enabling it does not subscribe twice.
        /// </summary>
        private void OnEnable()
        {
            sendButton.onConfirm += OnClickSend;
        }

        private void OnDisable()
        {
            sendButton.onConfirm -= OnClickSend;
        }

        public void ShowError(string message, string stackTrace, string logs, string debugInfo, string systemInfo, string screenshot)
        {
            messageText.text = message;
            logsText.text = logs;
            debugInfoText.text = debugInfo;
            systemInfoText.text = systemInfo;
            this.screenshot = screenshot;
            // Five sections joined by blank lines: for message "Boom" and stack "at X" it starts
            // "Boom\n\nat X\n\nLogs:\n"; the stack trace appears only in crashLog, not on screen.
            crashLog = string.Join("\n\n", message, stackTrace, "Logs:\n" + logs, "Debug Info:\n" + debugInfo, "System Info:\n" + systemInfo);
        }

        private async void OnClickSend()
        {
            var reportMenu = await GalnefenToolbox.I.GetReportMenu();
            // The send button is disabled when SendCrash returns true and stays usable when it
            // returns false, so a failed send can be tried again.
            sendButton.interactable = !await reportMenu.SendCrash(crashLog, screenshot);
        }
    }
}
