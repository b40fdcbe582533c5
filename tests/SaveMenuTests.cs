/*
 * Tests the save menu against save files written to disk. It covers listing saves newest first,
 * selecting and loading one, the confirm-before-delete flow, recovery after a failed fetch or
 * delete, and name and date formatting under a chosen language and time zone. BuildSaveMenu
 * assembles the menu's object tree by hand, filling non-public fields through Set, and returns a
 * clone made by Instantiate; Field reads such fields back by reflection. LoadSave returns a
 * pending task that yields the chosen save, or null when the menu is closed without loading.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Galnefen.Localization;
using Galnefen.SaveSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Galnefen.Tests
{
    public class SaveMenuTests : ToolboxTest
    {
        /// <summary>Builds the save menu as a game scene would hold it, with its inspector fields set.</summary>
        SaveMenuController BuildSaveMenu()
        {
            var menu = Add<SaveMenuController>(null, "SaveMenu");
            var view = menu.view = Add<SaveMenuView>(menu, "View");
            // The view starts inactive; each test opens it through LoadSave.
            view.gameObject.SetActive(false);
            view.footerButtonGroup = Add<ToggleButtonGroup>(view, "Footer");
            foreach (var button in new[] { "loadButton", "deleteButton", "closeButton" })
                Set(view, button, Add<ToggleButton>(view.footerButtonGroup, button));

            var list = Add<SaveListView>(view, "List");
            list.buttonGroup = Add<ToggleButtonGroup>(list, "Group");
            Set(list, "noSavesText", Add<TMP_Text>(list, "NoSaves"));
            Set(list, "savesContainer", Add<Transform>(list, "Container"));
            // The panel is built outside the view and serves only as the pool's prefab, so Panels
            // finds just the pooled copies inside the view.
            var panel = Add<SavePanelView>(null, "Panel");
            panel.button = Add<ToggleButton>(panel, "Button");
            Set(panel, "titleText", Add<TMP_Text>(panel, "Title"));
            Set(panel, "dateText", Add<TMP_Text>(panel, "Date"));
            Set(panel, "snapshotImage", Add<Image>(panel, "Snapshot"));
            var pool = Add<PrefabPool>(list, "Pool");
            pool.prefab = panel.gameObject;
            Set(list, "savePanelPool", pool);
            Set(view, "list", list);

            var details = Add<SaveDetailsView>(view, "Details");
            Set(details, "titleText", Add<TMP_Text>(details, "Title"));
            Set(details, "dateText", Add<TMP_Text>(details, "Date"));
            Set(details, "snapshotImage", Add<Image>(details, "Snapshot"));
            Set(view, "details", details);
            return UnityEngine.Object.Instantiate(menu);
        }

        /// <summary>
        /// Reads a non-public instance field by name. A wrong name makes GetField return null, so
        /// the lookup fails with an exception instead of returning a value.
        /// </summary>
        static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        SavePanelView[] Panels(SaveMenuController menu) => menu.view.GetComponentsInChildren<SavePanelView>();

        /// <summary>
        /// Writes a save that has only a name to the default location and waits for the write to
        /// finish.
        /// </summary>
        void Write(string name) => Run(toolbox.saveSystem.WriteLocalSave(new VoSave { metadata = { name = name } }, SaveLocation.Default));

        [Fact]
        public void ListsNewestFirstAndLoadsTheClickedSave()
        {
            StartToolbox();
            Write("Oldest");
            // Only the middle save gets a snapshot, a screen capture, so its details image can be
            // checked against the screen width.
            Run(toolbox.saveSystem.WriteLocalSave(new VoSave { metadata = { name = "Middle", snapshot = Report.GetScreenshot() } }, SaveLocation.Default));
            Write("Newest");
            var menu = BuildSaveMenu();

            var loading = menu.LoadSave<VoSave>();
            // Panels fill in asynchronously, so the test waits until all three titles are set
            // before reading them.
            Until(() => Panels(menu).Length == 3 && Panels(menu).All(p => Field<TMP_Text>(p, "titleText").text != ""));
            Assert.Equal(new[] { "Newest", "Middle", "Oldest" }, Panels(menu).Select(p => Field<TMP_Text>(p, "titleText").text));
            // Load stays disabled until a save is picked.
            Assert.False(Field<ToggleButton>(menu.view, "loadButton").interactable);

            var details = Field<SaveDetailsView>(menu.view, "details");
            Panels(menu)[0].button.Confirm();
            // A save without a snapshot leaves the details image without a sprite.
            Assert.Null(Field<Image>(details, "snapshotImage").sprite);
            var middle = Panels(menu)[1];
            middle.button.Confirm();
            // Confirming a panel puts its save into the details view and makes delete available.
            Assert.Same(middle.save, details.save);
            Assert.Equal(Screen.width, Field<Image>(details, "snapshotImage").sprite.texture.width);
            Assert.True(Field<ToggleButton>(menu.view, "deleteButton").interactable);

            Field<ToggleButton>(menu.view, "loadButton").Confirm();
            // Loading completes the pending LoadSave task with the selected save and closes the
            // view.
            Assert.Equal(middle.save.metadata.saveId, Run(loading).metadata.saveId);
            Assert.True(menu.view.isClosed);
        }

        [Fact]
        public void DeleteAsksFirstAndCancelEndsWithNull()
        {
            StartToolbox();
            Write("Only");
            // Saves written to SaveLocation.Default land in dataPath/None/Default, and the test
            // counts files there.
            var folder = Path.Combine(dataPath, "None", "Default");
            var menu = BuildSaveMenu();
            var loading = menu.LoadSave<VoSave>();
            Until(() => Panels(menu).Length == 1);
            Panels(menu)[0].button.Confirm();
            var alert = Run(toolbox.GetAlertMenu());

            Field<ToggleButton>(menu.view, "deleteButton").Confirm();
            Until(() => !alert.view.isClosed);
            Assert.Equal("Delete Save?", alert.headerText.text);
            // Option 1 declines the delete, so the file is still there after the alert closes.
            alert.optionButtons[1].Confirm();
            Until(() => alert.view.isClosed);
            Frames(2);
            Assert.Single(Directory.GetFiles(folder));

            Field<ToggleButton>(menu.view, "deleteButton").Confirm();
            Until(() => !alert.view.isClosed);
            // Option 0 confirms: the file goes, the panel list empties and the no-saves text
            // shows.
            alert.optionButtons[0].Confirm();
            Until(() => Directory.GetFiles(folder).Length == 0);
            Frames(1);
            Assert.Empty(Panels(menu));
            Assert.True(Field<TMP_Text>(Field<SaveListView>(menu.view, "list"), "noSavesText").gameObject.activeSelf);

            // Escape closes the menu without loading, so the task ends with null.
            UnityEngine.InputSystem.InputControlPath.TryFindControl(UnityEngine.InputSystem.Keyboard.current, "<Keyboard>/escape").Press();
            Assert.Null(Run(loading));
        }

        [Fact]
        public void AFailedFetchOrDeleteLeavesInputOnAndTheMenuUsable()
        {
            StartToolbox();
            Write("Only");
            var empty = Path.Combine(dataPath, "None", "Default", "empty.json");
            // An empty save file makes the fetch fail, and LoadSave reports it as
            // InvalidOperationException.
            File.WriteAllText(empty, "");
            var menu = BuildSaveMenu();
            Assert.Throws<InvalidOperationException>(() => Run(menu.LoadSave<VoSave>()));

            File.Delete(empty);
            var loading = menu.LoadSave<VoSave>();
            Until(() => Panels(menu).Length == 1);
            Panels(menu)[0].button.Confirm();
            var alert = Run(toolbox.GetAlertMenu());
            // Removing the whole folder makes the confirmed delete fail. The menu must still
            // answer escape afterwards and end with null.
            Directory.Delete(Path.GetDirectoryName(empty), true);
            Field<ToggleButton>(menu.view, "deleteButton").Confirm();
            Until(() => !alert.view.isClosed);
            alert.optionButtons[0].Confirm();
            Until(() => alert.view.isClosed);
            Frames(2);

            UnityEngine.InputSystem.InputControlPath.TryFindControl(UnityEngine.InputSystem.Keyboard.current, "<Keyboard>/escape").Press();
            Assert.Null(Run(loading));
        }

        [Fact]
        public void FormatsNamesAndDates()
        {
            StartToolbox();
            var save = new VoSave { metadata = { datetime = "2026-03-04T05:06:07" } };
            // A save with no name formats as the localized untitled text.
            Assert.Equal("Untitled", Run(SaveMenuView.FormatSaveName(save)));
            save.metadata.name = "Camp";
            Assert.Equal("Camp", Run(SaveMenuView.FormatSaveName(save)));

            // A fixed +2 hour zone keeps the expected text independent of the machine's own zone,
            // so the stored hour 5 shows as 7.
            var zone = TimeZoneInfo.CreateCustomTimeZone("Plus2", TimeSpan.FromHours(2), "Plus2", "Plus2");
            Localizer.currentTimeZone = zone;
            try
            {
                // English uses the month-name form with a narrow no-break space before AM.
                Assert.Equal("March 4, 2026 7:06:07\u202FAM", SaveMenuView.FormatSaveDate(save));
                Localizer.currentLanguage = Localizer.Language.Arabic;
                // Arabic changes both the date pattern, to day/month/year with a 24-hour clock,
                // and the untitled text.
                Assert.Equal("04/03/2026 07:06:07", SaveMenuView.FormatSaveDate(save));
                Assert.Equal("بدون عنوان", Run(SaveMenuView.FormatSaveName(new VoSave())));
                save.metadata.datetime = "not a date";
                // A datetime that can't be parsed yields null instead of throwing.
                Assert.Null(SaveMenuView.FormatSaveDate(save));
            }
            finally
            {
                // Language and time zone are static, so both are reset even when an assert fails.
                Localizer.currentLanguage = Localizer.Language.English;
                Localizer.currentTimeZone = TimeZoneInfo.Local;
            }
        }
    }
}
