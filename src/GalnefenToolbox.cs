/*
 * Creates and holds the game's shared managers and save system, and loads its menus when they are
 * first asked for. The first instance to wake becomes the static instance and survives scene
 * loads. Any later copy destroys itself before it builds anything. Each menu getter loads its
 * prefab through Addressables once while input is held off, places the copy under this object, and
 * returns that same copy on later calls. Most entry points check readiness but only log an error,
 * and then go on anyway.
 */
using Galnefen.AssetManagement;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.ResourceProviders;
using Galnefen.SaveSystem;

namespace Galnefen
{
    public class GalnefenToolbox : AddressableMonoBehaviour
    {
        #region VARIABLES

        /* Instance */
        public static GalnefenToolbox I;

        /* Parameters */
        public string mainMenuScene = "2_MainMenu";

        /* Variables */
        [Header("Managers")]
        public GalnefenInput inputManagerPrefab;
        public PlatformController platformManagerPrefab;
        public TextController textManagerPrefab;
        public SettingsController settingsPrefab;
        public ErrorController errorManagerPrefab;

        [Header("Menus")]
        public AssetReferenceAlertMenu alertMenuReference;
        public AssetReferenceSettingsMenu settingsMenuReference;
        public AssetReferencePauseMenu pauseMenuReference;
        public AssetReferenceReportMenu reportMenuReference;

        [Header("Config")]
        public VoGame game;

        private AlertMenuController alertMenu;
        private SettingsMenuController settingsMenu;
        private PauseMenuController pauseMenu;
        private ReportMenuController reportMenu;

        #endregion

        #region ACCESSORS

        public GalnefenInput input { get; private set; }
        public PlatformController platform { get; private set; }
        public SettingsController settings { get; private set; }
        public ErrorController errorManager { get; private set; }
        public TextController text { get; private set; }
        public VoSaveSystem saveSystem { get; private set; }
        public GroupedAssetManager assetManager { get; protected set; }

        /// <summary>
        /// Readiness rests only on the settings manager, so the other managers and the save system
        /// are not checked here.
        /// </summary>
        public bool isReady => settings != null && settings.isReady;
        /// <summary>
        /// Reads a static flag on the pause menu type rather than the cached pauseMenu field, so it
        /// works before any pause menu has been loaded.
        /// </summary>
        public bool isPaused => PauseMenuController.isActive;

        #endregion

        protected virtual void Awake()
        {
            // A duplicate, such as one placed in a scene that is loaded again, removes itself and
            // returns at once, so no second set of managers or save system is made.
            if (I != null && I != this)
            {
                Destroy(gameObject);
                return;
            }

            I = this;
            // Keeps the toolbox alive when scenes change, so the managers, save system and cached
            // menus it holds outlast GotoMainMenu.
            DontDestroyOnLoad(gameObject);

            // Catch unset variables
            if (game == VoGame.None)
                Debug.LogWarning("Consider setting GalnefenToolbox.game to something other than VoGame.None ;)");

            assetManager = new GroupedAssetManager();

            // Initialize managers
            errorManager = Instantiate(errorManagerPrefab);
            errorManager.name = "ErrorManager";

            platform = Instantiate(platformManagerPrefab);
            platform.name = "PlatformManager";

            input = Instantiate(inputManagerPrefab);
            input.name = "InputManager";

            text = Instantiate(textManagerPrefab);
            text.name = "TextManager";

            settings = Instantiate(settingsPrefab);
            settings.name = "SettingsManager";

            // The save system is built from the game value set in the Inspector, so that value
            // must be chosen before Awake; leaving it at None only logs a warning.
            saveSystem = new VoSaveSystem(game);
        }

        protected virtual void OnDestroy()
        {
            // A duplicate destroyed in Awake also runs this method, but it returned before the
            // save system was created, hence the null check.
            if(saveSystem != null)
            {
                saveSystem.Dispose();
            }

            // Only the live instance clears the static reference, so destroying a duplicate leaves
            // the real toolbox reachable.
            if (I == this) I = null;
        }

        #region MENUS

        public virtual async Task<AlertMenuController> GetAlertMenu()
        {
            // Not being ready only logs an error; the menu is still loaded and returned.
            if (!isReady) Debug.LogError("Trying to summon menu before game has been fully initialized!");

            if (alertMenu != null)
                return alertMenu;

            // Input stays blocked for the whole asynchronous load by pairing an add request with a
            // remove request around the await.
            GalnefenInput.I.AddDisableRequest();
            var alertMenuPrefab = await alertMenuReference.LoadAssetAsync().Task;
            GalnefenInput.I.RemoveDisableRequest();

            // Parenting under this object lets the menu outlast scene loads along with the
            // toolbox; the cached copy is what later calls return.
            alertMenu = Instantiate(alertMenuPrefab, transform);

            return alertMenu;
        }

        /// <summary>
        /// Follows the same load-once, cache-and-return steps as GetAlertMenu.
        /// </summary>
        public virtual async Task<SettingsMenuController> GetSettingsMenu()
        {
            if (!isReady) Debug.LogError("Trying to summon menu before game has been fully initialized!");

            if (settingsMenu != null)
                return settingsMenu;

            GalnefenInput.I.AddDisableRequest();
            var settingsMenuPrefab = await settingsMenuReference.LoadAssetAsync().Task;
            GalnefenInput.I.RemoveDisableRequest();

            settingsMenu = Instantiate(settingsMenuPrefab, transform);

            return settingsMenu;
        }

        /// <summary>
        /// Follows the same load-once, cache-and-return steps as GetAlertMenu.
        /// </summary>
        public virtual async Task<PauseMenuController> GetPauseMenu()
        {
            if (!isReady) Debug.LogError("Trying to summon menu before game has been fully initialized!");

            if (pauseMenu != null)
                return pauseMenu;

            GalnefenInput.I.AddDisableRequest();
            var pauseMenuPrefab = await pauseMenuReference.LoadAssetAsync().Task;
            GalnefenInput.I.RemoveDisableRequest();

            pauseMenu = Instantiate(pauseMenuPrefab, transform);

            return pauseMenu;
        }

        /// <summary>
        /// Follows the same load-once, cache-and-return steps as GetAlertMenu.
        /// </summary>
        public virtual async Task<ReportMenuController> GetReportMenu()
        {
            if (!isReady) Debug.LogError("Trying to summon menu before game has been fully initialized!");

            if (reportMenu != null)
                return reportMenu;

            GalnefenInput.I.AddDisableRequest();
            var reportMenuPrefab = await reportMenuReference.LoadAssetAsync().Task;
            GalnefenInput.I.RemoveDisableRequest();

            reportMenu = Instantiate(reportMenuPrefab, transform);

            return reportMenu;
        }

        #endregion

        #region SCENES

        public virtual void GotoMainMenu()
        {
            if (!isReady) Debug.LogError("Trying to goto main menu before game has been fully initialized!");

            // Single mode unloads every open scene. Only this toolbox and other objects kept
            // across loads remain. The scene is found by its name.
            SceneManager.LoadScene(mainMenuScene, LoadSceneMode.Single);
        }
        #endregion
    }
}
