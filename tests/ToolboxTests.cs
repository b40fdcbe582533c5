/*
 * Checks the toolbox singleton through the base class's start helper. Once the toolbox is ready,
 * every manager it exposes must be set, and each menu getter must hand back the same instance on
 * repeated calls. A second toolbox object must remove itself without disturbing the first, and
 * pausing must hold until resume, after which the main menu scene is loaded.
 */
using Galnefen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Galnefen.Tests
{
    public class ToolboxTests : ToolboxTest
    {
        [Fact]
        public void StartsManagersAndLoadsEachMenuOnce()
        {
            var toolbox = StartToolbox();
            Assert.Same(toolbox, GalnefenToolbox.I);
            Assert.NotNull(toolbox.errorManager);
            Assert.NotNull(toolbox.platform);
            Assert.NotNull(toolbox.input);
            Assert.NotNull(toolbox.text);
            Assert.NotNull(toolbox.settings);
            Assert.NotNull(toolbox.saveSystem);
            Assert.NotNull(toolbox.assetManager);

            Assert.Same(Run(toolbox.GetAlertMenu()), Run(toolbox.GetAlertMenu()));
            Assert.Same(Run(toolbox.GetSettingsMenu()), Run(toolbox.GetSettingsMenu()));
            Assert.Same(Run(toolbox.GetPauseMenu()), Run(toolbox.GetPauseMenu()));
            var reportMenu = Run(toolbox.GetReportMenu());
            Assert.Same(reportMenu, Run(toolbox.GetReportMenu()));
            // The report menu is the only menu whose parent is checked, and it must hang under the
            // toolbox's own transform.
            Assert.Same(toolbox.transform, reportMenu.transform.parent);
        }

        [Fact]
        public void SecondToolboxDestroysItself()
        {
            var toolbox = StartToolbox();
            var second = new GameObject("Second").AddComponent<GalnefenToolbox>();
            // Wake runs the new component's startup, and one frame lets its destruction take
            // effect; Unity's overloaded equality then reports the destroyed object as null.
            Engine.Wake(second.gameObject);
            Frames(1);

            Assert.True(second == null);
            Assert.Same(toolbox, GalnefenToolbox.I);
            Assert.NotNull(toolbox.saveSystem);
        }

        [Fact]
        public void PauseHoldsUntilResumeAndMainMenuLoadsItsScene()
        {
            var toolbox = StartToolbox();
            var pauseMenu = Run(toolbox.GetPauseMenu());
            var paused = pauseMenu.Pause();
            // After two frames the toolbox reports itself paused, while the task stays pending
            // until the resume button is confirmed.
            Frames(2);
            Assert.True(toolbox.isPaused);
            Assert.False(paused.IsCompleted);

            pauseMenu.resumeButton.Confirm();
            Run(paused);
            Assert.False(toolbox.isPaused);
            Assert.True(pauseMenu.view.isClosed);

            // The active scene name is checked with no frames stepped, so the switch to the main
            // menu scene must happen inside this call.
            toolbox.GotoMainMenu();
            Assert.Equal(toolbox.mainMenuScene, SceneManager.GetActiveScene().name);
        }
    }
}
