/*
 * Drives the settings menu through its buttons and option views in a started toolbox, then checks
 * the values held by the settings controller, the text shown and the files written under the data
 * folder. Each test calls OpenMenu first, which starts the toolbox, fetches the menu and keeps the
 * task from Resolve, so a test can later check what the menu hands back on close. Answer handles
 * the alert prompts raised by defaults and category switching, and returns the labels of the
 * choices that were visible.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Galnefen.Tests
{
    public class SettingsTests : ToolboxTest
    {
        SettingsMenuController menu;
        /// <summary>
        /// Task from Resolve, started when the menu opens; the first test awaits it after the close
        /// button and expects it to yield the controller's current state object.
        /// </summary>
        Task<SettingsState> resolving;

        void OpenMenu()
        {
            StartToolbox();
            menu = Run(toolbox.GetSettingsMenu());
            resolving = menu.Resolve();
            Until(() => !menu.view.isClosed);
        }

        /// <summary>
        /// Single throws if no option, or more than one, carries the key; the true argument
        /// includes inactive children, so options in closed categories are found too.
        /// </summary>
        SettingsOptionView Option(string key) =>
            menu.view.GetComponentsInChildren<SettingsOptionView>(true).Single(o => o.key == key);

        /// <summary>
        /// Reads the live value from the controller's state rather than from the view, so tests can
        /// tell the applied state apart from the displayed text.
        /// </summary>
        object Value(string category, string key) => SettingsController.I.state.GetObject<SettingsState>(category).GetValue(key);

        /// <summary>Waits for the alert menu's prompt and confirms the option at the index.</summary>
        string[] Answer(int option)
        {
            var alert = Run(toolbox.GetAlertMenu());
            Until(() => !alert.view.isClosed);
            // Labels are collected before confirming because the prompt closes afterwards; the
            // text for the i-th active button is read from optionTexts at that same index.
            var shown = alert.optionButtons.Where(b => b.gameObject.activeSelf).Select((b, i) => alert.optionTexts[i].text).ToArray();
            alert.optionButtons[option].Confirm();
            Until(() => alert.view.isClosed);
            return shown;
        }

        string SavedSettings()
        {
            // An absent folder reads as empty text, so a polling check keeps waiting instead of
            // throwing.
            var folder = Path.Combine(dataPath, "None", "Settings");
            return Directory.Exists(folder) ? string.Concat(Directory.GetFiles(folder).Select(File.ReadAllText)) : "";
        }

        [Fact]
        public void AppliedChangeIsSavedAndLoadedByTheNextStart()
        {
            OpenMenu();
            Assert.Equal("1", Option("masterVolume").valueText.text);
            Option("masterVolume").ChangeValue(0.5);
            menu.view.applyButton.Confirm();
            Assert.False(menu.GetCategoryState("audio").isDirty);
            // The file is polled for rather than read once, because the saved text is only
            // asserted to appear within the engine steps Until allows.
            Until(() => SavedSettings().Contains("\"masterVolume\":0.5"));

            menu.view.closeButton.Confirm();
            Assert.Same(SettingsController.I.state, Run(resolving));
            Assert.True(menu.view.isClosed);

            // A second start with the same data path reloads the saved file: the applied master
            // volume comes back as 0.5, while the untouched music volume keeps its default of 0.8.
            StartToolbox();
            Assert.Equal(0.5, Value("audio", "masterVolume"));
            Assert.Equal(0.8, Value("audio", "musicVolume"));
        }

        [Fact]
        public void CancelAndDefaultsBringBackEarlierValues()
        {
            OpenMenu();
            Option("masterVolume").ChangeValue(0.3);
            menu.view.cancelButton.Confirm();
            Assert.Equal(1.0, Value("audio", "masterVolume"));
            Assert.Equal("1", Option("masterVolume").valueText.text);

            Option("musicVolume").ChangeValue(0.2);
            menu.view.applyButton.Confirm();
            menu.view.defaultsButton.Confirm();
            // In the defaults prompt, choice 1 leaves the applied 0.2 in place, and choice 0 below
            // resets music volume to its default 0.8, in state and in the shown text.
            Answer(1);
            Assert.Equal(0.2, Value("audio", "musicVolume"));
            menu.view.defaultsButton.Confirm();
            Answer(0);
            Assert.Equal(0.8, Value("audio", "musicVolume"));
            Assert.Equal("0.8", Option("musicVolume").valueText.text);
        }

        [Fact]
        public void LeavingADirtyCategoryPromptsAndDiscardRollsBack()
        {
            OpenMenu();
            var audio = menu.view.categories[0];
            var display = menu.view.categories[1];
            display.headerToggle.Confirm();
            Assert.False(display.isClosed);
            audio.headerToggle.Confirm();

            Option("masterVolume").ChangeValue(0.4);
            display.headerToggle.Confirm();
            // Switching away from audio with an unapplied 0.4 raises a prompt; choice 0, Cancel,
            // keeps audio open and leaves 0.4 in the state.
            Assert.Equal(new[] { "Cancel", "Apply", "Discard" }, Answer(0));
            Assert.False(audio.isClosed);
            Assert.Equal(0.4, Value("audio", "masterVolume"));

            display.headerToggle.Confirm();
            // Choice 2, Discard, rolls master volume back to 1.0, closes audio and opens display.
            Answer(2);
            Until(() => !display.isClosed);
            Assert.True(audio.isClosed);
            Assert.Equal(1.0, Value("audio", "masterVolume"));
        }

        [Fact]
        public void RefusedApplyRollsBack()
        {
            OpenMenu();
            // The hook refuses every apply, so the changed 0.6 must revert to 1.0 in state and
            // text; the revert is polled rather than checked at once.
            menu.onTryApplySettings = (state, category) => Task.FromResult(false);
            Option("masterVolume").ChangeValue(0.6);
            menu.view.applyButton.Confirm();
            Until(() => Equals(1.0, Value("audio", "masterVolume")));
            Assert.Equal("1", Option("masterVolume").valueText.text);
        }
    }
}
