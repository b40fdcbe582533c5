/*
 * Tests the report flow: feedback posted through the report menu to a local receiver, the failure
 * text shown when nothing listens, and the error display that opens on the first logged error.
 * SendFeedback fills in and sends the report view control by control, as a player would. FreePort
 * supplies a loopback port for both the receiver and the failure case.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Galnefen.Tests
{
    public class ReportTests : ToolboxTest
    {
        static int FreePort()
        {
            // Binding to port 0 makes the system assign a free loopback port, which is read back
            // and released for the test to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Sends feedback with notes through the report menu and returns the result and the text shown.</summary>
        (bool sent, string shown) SendFeedback(int port)
        {
            var menu = Run(toolbox.GetReportMenu());
            menu.postUrl = "localhost:" + port;
            // The send call stays pending while the test works the view, and it is awaited only
            // after the continue button is pressed.
            var sending = menu.SendFeedback("save-data");
            var view = menu.view;
            Until(() => !view.isClosed);
            Frames(1);
            // The send button starts disabled before any notes or name are entered.
            Assert.False(view.sendButton.interactable);
            view.inputText.text = "Great game";
            view.nameText.text = "Ana";
            Frames(1);
            view.sendButton.Confirm();
            Until(() => view.completeContainer.activeSelf);
            // Whatever the outcome, the progress pie is full once the complete view shows.
            Assert.Equal(1f, view.progressPie.fillAmount);
            string shown = view.reportResultText.text;
            view.continueButton.Confirm();
            return (Run(sending), shown);
        }

        [Fact]
        public void FeedbackArrivesAtTheReceiver()
        {
            StartToolbox();
            int port = FreePort();
            var received = new ConcurrentQueue<NameValueCollection>();
            var listener = ReportReceiver.Start(port, received.Enqueue);
            try
            {
                var (sent, shown) = SendFeedback(port);
                Assert.True(sent);
                Assert.Equal(toolbox.GetReportMenu().Result.view.successText, shown);
            }
            finally
            {
                listener.Stop();
            }

            var fields = Assert.Single(received);
            // The posted form carries fixed fields plus the entered text, and feedback sends no
            // crash log. The screenshot is checked as a PNG by its first four signature bytes
            // after base64 decoding.
            Assert.Equal("None", fields["game"]);
            Assert.Equal("Feedback", fields["type"]);
            Assert.Equal(Application.version, fields["buildVersion"]);
            Assert.Equal("Great game", fields["notes"]);
            Assert.Equal("Ana", fields["author"]);
            Assert.Equal("save-data", fields["saveFile"]);
            Assert.Null(fields["crashLog"]);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Convert.FromBase64String(fields["screenshot"]).Take(4));
        }

        [Fact]
        public void FeedbackWithNothingListeningFails()
        {
            StartToolbox();
            var (sent, shown) = SendFeedback(FreePort());
            Assert.False(sent);
            Assert.Equal(toolbox.GetReportMenu().Result.view.failText, shown);
        }

        [Fact]
        public void FirstErrorOpensOneReportWithTheLogsNewestFirst()
        {
            StartToolbox();
            Debug.Log("first");
            Debug.LogWarning("second");
            toolbox.errorManager.AddDebugInfo("level", "3");
            // An error with this bracketed prefix is logged as a warning instead and doesn't open
            // the display, even after five frames.
            Debug.LogError("[FMOD] headphones unplugged");
            Frames(5);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ErrorDisplayController>());

            // The first ordinary error opens the display. The second opens no further display and
            // leaves the shown message as the first error.
            Debug.LogError("broken");
            Until(() => UnityEngine.Object.FindObjectsOfType<ErrorDisplayController>().Length > 0);
            Debug.LogError("broken again");
            Frames(5);
            var display = Assert.Single(UnityEngine.Object.FindObjectsOfType<ErrorDisplayController>());
            Assert.Equal("broken", display.messageText.text);
            var lines = display.logsText.text.Split('\n');
            Assert.Equal("[Error] broken", lines[0]);
            Assert.Contains("[Warning] An FMOD error was logged", lines[1]);
            Assert.True(Array.IndexOf(lines, "[Warning] second") < Array.IndexOf(lines, "[Log] first"));
            // Entries added through AddDebugInfo are shown as "key: value".
            Assert.Equal("level: 3", display.debugInfoText.text);
            Assert.StartsWith("Operating System:", display.systemInfoText.text);

            // Send opens the report menu with the crash header, and sending is allowed at once.
            // Cancelling returns to the display with its send button enabled again.
            display.sendButton.Confirm();
            var view = Run(toolbox.GetReportMenu()).view;
            Until(() => !view.isClosed);
            Frames(1);
            Assert.Equal(view.crashHeader, view.headerText.text);
            Assert.True(view.sendButton.interactable);
            view.cancelButton.Confirm();
            Until(() => view.isClosed);
            Assert.True(display.sendButton.interactable);
        }
    }
}
