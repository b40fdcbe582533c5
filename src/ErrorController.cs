/*
 * Hooks Unity's log stream to keep the most recent log lines and, on the first error, exception or
 * assert that passes its filters, shows a single error report. Awake starts loading the report
 * prefab through Addressables and subscribes Log right away, so errors raised during loading are
 * still caught; Log later awaits that same task before it instantiates the prefab. The report
 * combines the triggering message and stack trace, the recorded lines newest first, the pairs set
 * through the debug-info methods, a system summary and a screenshot. A flag shared by all Log
 * calls lets the report open only once per instance, and nothing here resets it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Linq;
using System.Threading.Tasks;
using UnityAsync;
using Galnefen.AssetManagement;
using System.Collections.Generic;

namespace Galnefen
{
    public class ErrorController : AddressableMonoBehaviour
    {
        public AssetReferenceErrorMenu errorMenuReference;

        /// <summary>
        /// Switched off for good once enqueuing throws, after which Log no longer records lines
        /// itself; LogAndRecordWarning still appends its own messages.
        /// </summary>
        private bool shouldAutomaticallyRecordLogs = true;
        /// <summary>
        /// Bounded FIFO of formatted lines such as "[Warning] text"; Log trims it against
        /// MAX_LOG_LINES_RECORDED, so the report holds the last 400 recorded lines.
        /// </summary>
        private Queue<string> logs = new Queue<string>();
        private Dictionary<string, string> debugData = new Dictionary<string, string>();
        /// <summary>
        /// Shared between Awake, which starts it, and Log, which awaits it before instantiating, so
        /// the prefab is requested only once.
        /// </summary>
        private Task<ErrorDisplayController> loadingErrorMenu;

        private static readonly int MAX_LOG_LINES_RECORDED = 400;

        /// <summary>
        /// Set before the first await in Log; from then on every incoming message, including those
        /// this class logs itself, leaves Log at its first check.
        /// </summary>
        private bool errorOccurred = false;

        private async void Awake()
        {
            DontDestroyOnLoad(gameObject);

            // Warn if the error menu failed to get setup
            if (errorMenuReference == null)
            {
                Debug.LogWarning("ErrorController has a null asset reference to the ErrorDisplayController, it's probably misconfigured");
            }

            // Preload the error menu asset async and continue setup.
            // Even if this takes a long while, the log message hook will still occur,
            // so at least the worst-case for this startup is the fail state we need to handle and display anyway.
            // A missing reference loads nothing, so Log still records and finds a null prefab.
            loadingErrorMenu = errorMenuReference?.LoadAssetAsync().Task ?? Task.FromResult<ErrorDisplayController>(null);

            // Subscribed before the await below so messages logged while the prefab is still
            // loading are recorded and can trigger the report.
            Application.logMessageReceived += Log;

            await loadingErrorMenu;
        }

        private void OnDestroy()
        {
            // Unsubscribes from the static Application event so a destroyed controller stops
            // receiving messages.
            Application.logMessageReceived -= Log;
        }

        // Add a new data in the debugData dictionary; this data will be listed in the debug info section of the error report
        public void AddDebugInfo(string id, string info)
        {
            // This message also passes through Log and is recorded, so the report's log shows when
            // each value was set.
            Debug.Log($"Setting Debug Info - {id}: {info}");

            // Assigning by index replaces any earlier value under the same id instead of throwing
            // on a duplicate.
            debugData[id] = info;
        }

        public void RemoveDebugInfo(string id)
        {
            // An unknown id is ignored.
            if(debugData.ContainsKey(id))
            {
                debugData.Remove(id);
            }
        }

        public void ClearDebugInfo()
        {
            debugData.Clear();
        }

        private void LogAndRecordWarning(string message)
        {
            // Debug.LogWarning also reaches Log through the hook; the direct Enqueue still records
            // the message once automatic recording is off or an error has been reported, when Log
            // returns before recording anything.
            Debug.LogWarning(message);
            try
            {
                logs.Enqueue($"[Warning] {message}");
            }
            catch { }
        }

        public async void Log(string logString, string stackTrace, LogType type)
        {
            // Bail if an error has already been reported
            if (errorOccurred)
            {
                return;
            }

            // Record logs before triggering an error report
            if (shouldAutomaticallyRecordLogs)
            {
                try
                {
                    // A null message is recorded as a marker text so the line still appears in the
                    // report.
                    logs.Enqueue($"[{type}] {(logString == null ? "<null log string>" : logString)}");
                    // Trims after adding, so the count briefly reaches 401 and drops back to 400
                    // by dequeuing the oldest; e.g. the 401st message pushes out the first.
                    if (logs.Count > MAX_LOG_LINES_RECORDED)
                    {
                        logs.Dequeue();
                    }
                }
                catch (System.Exception ex)
                {
                    shouldAutomaticallyRecordLogs = false;
                    LogAndRecordWarning($"Exception encountered while recording logs: {ex?.Message}");
                    try
                    {
                        logs.Enqueue($"[Exception] {ex?.Message}");
                    }
                    catch { }
                    throw ex; // Trigger another iteration of this function and attempt to log this exception
                }
            }

            // Bail if this isn't an error or exception
            if (type != LogType.Exception && type != LogType.Error && type != LogType.Assert)
            {
                // Nothing to do, exit early
                return;
            }

            // Filter for actual erroes we want to send to the error report
            if (logString != null)
            {
                // Ignore FMOD errors (especially related to headphones vs. speakers
                if(logString.StartsWith("[FMOD]"))
                {
                    // Returning here leaves errorOccurred false, so filtered messages never open
                    // the report and a later real error still can; the warning logged here is
                    // itself recorded as a line.
                    Debug.LogWarning("An FMOD error was logged. ErrorController will ignore the error log since it's often an editor-only issue");
                    return;
                }
                // Ignore an exception I constantly run into for some reason fetching an online resource
                // { Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown.
                else if(logString.StartsWith("Exception encountered in operation CompletedOperation, status=Failed") && logString.Contains("Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown."))
                {
                    Debug.LogWarning("An InvalidKeyException was thrown, likely due to a missing asset or invalid address. ErrorController will ignore the error log under the assumption that it will be properly caught or propagated");
                    return;
                }
                else if (logString.StartsWith("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle"))
                {
                    Debug.LogWarning("Attempt to load an AssetReference that has already been loaded. ErrorController will ignore the error log under the assumption that it will be properly caught or propagated");
                    return;
                }
            }

            // Record that an error has occurred so we don't keep logging things
            errorOccurred = true;

            // Because errorOccurred is already true, this message returns at Log's first check and
            // does not appear among the recorded lines.
            Debug.Log($"Attempting to open error display for exception log: {logString}");

            // Prevent input paid users from getting stuck. This is important if the error happens *before* the main
            // menu has disabled input since it can cause the menu to load with no input processing at all. This does
            // result in leaving player input disabled after the display appears, but this is a totally exceptional
            // situation where we aren't expecting input anyway.
            try
            {
                // Paired with RemoveDisableRequest below; each is wrapped separately so a failure
                // in the input system cannot stop the report from being built.
                GalnefenInput.I.AddDisableRequest();
            }
            catch (System.Exception ex)
            {
                LogAndRecordWarning($"Exception encountered when disabling input while the error display loads: {ex?.Message}");
            }

            // Wait for the async error menu asset download to finish
            await loadingErrorMenu;

            // Warn if the error menu failed to load
            if (loadingErrorMenu?.Result == null)
            {
                // Only warns; with no prefab nothing is instantiated below and no report is shown.
                LogAndRecordWarning("Failed to load error display prefab: result from async task is null");
            }

            string screenshot;
            // Waiting for the next LateUpdate lets the frame's UI render before
            // Report.GetScreenshot captures it; an exception in either step sets screenshot to "X"
            // so ShowError still receives a string.
            try
            {
                // Wait until NextLateUpdate and *then* take the screenshot to ensure UI elements have been rendered
                await Await.NextLateUpdate();

                // Gather data for the error report
                screenshot = Report.GetScreenshot();
            }
            catch(System.Exception ex)
            {
                LogAndRecordWarning($"Exception encountered when capturing screenshot: {ex?.Message}");
                screenshot = "X";
            }

            // Re-enable player input; log a warning if this fails unexpectedly
            try
            {
                // Input is held disabled only from the moment the report is triggered until the
                // screenshot has been taken.
                GalnefenInput.I.RemoveDisableRequest();
            }
            catch (System.Exception ex)
            {
                LogAndRecordWarning($"Exception encountered when re-enabling input after the error display has loaded: {ex?.Message}");
            }


            // Create the error display object
            var errorDisplayInstance = loadingErrorMenu.Result == null ? null : Object.Instantiate(loadingErrorMenu.Result);

            // Ensure the prefab instantiation was successful (because this can fail without returning null for some reason)
            if (errorDisplayInstance == null)
            {
                LogAndRecordWarning("Failed to instantiate error display prefab: game object returned from Instantiate call is null");
                return;
            }

            string logStr;
            try
            {
                // Queue has no Reverse of its own, so this is LINQ's Reverse, listing the newest
                // line first; e.g. lines A, B, C enqueued in that order print as C, B, A.
                logStr = string.Join("\n", logs.Reverse());
            }
            catch(System.Exception ex)
            {
                LogAndRecordWarning($"Exception encountered while stringifying logs in error display: {ex?.Message}");
                logStr = $"Exception encountered while stringifying logs in error display: {ex?.Message}";
            }

            string debugInfoStr;
            try
            {
                // Each entry becomes "id: value" on its own line, in the dictionary's enumeration
                // order.
                debugInfoStr = string.Join("\n", debugData.Select(kvp => $"{kvp.Key}: {kvp.Value}"));
            }
            catch (System.Exception ex)
            {
                LogAndRecordWarning($"Exception encountered while gathering debug info in error display: {ex?.Message}");
                debugInfoStr = $"Exception encountered while gathering debug info in error display: {ex?.Message}";
            }

            string systemInfoStr;
            try
            {
                // Builds four lines of operating system, graphics, display and device details; if
                // any property throws, the whole block becomes the exception text.
                systemInfoStr = string.Join("\n", new[]
                {
                    $"Operating System: {SystemInfo.operatingSystem}",
                    $"Graphics Device: {SystemInfo.graphicsDeviceName} ({SystemInfo.graphicsDeviceID}; {SystemInfo.graphicsMemorySize} MB)",
                    $"Display: {Screen.width}x{Screen.height} ({Screen.fullScreenMode}) / V-Sync: {QualitySettings.vSyncCount}",
                    $"Device: {SystemInfo.deviceModel} ({SystemInfo.deviceType})"
                });
            }
            catch (System.Exception ex)
            {
                LogAndRecordWarning($"Exception encountered while gathering system info in error display: {ex?.Message}");
                systemInfoStr = $"Exception encountered while gathering system info in error display: {ex?.Message}";
            }

            // Receives the original message and stack trace plus the four gathered blocks, each
            // holding either its data or a description of the exception met while gathering it.
            errorDisplayInstance.ShowError(logString, stackTrace, logStr, debugInfoStr, systemInfoStr, screenshot);
        }
    }
}
