/*
 * Singleton that ties the static PlatformState to Unity's lifecycle: Awake sets desktop defaults
 * and the frame rate target, OnEnable and OnDisable start and stop PlatformState's input listener
 * along with this class's primary-input subscription, and Update drives PlatformState's per-frame
 * display polling. When the player switches device it adjusts screen sleep and cursor visibility
 * according to its two flags.
 */
using UnityEngine;
using Galnefen.AssetManagement;

namespace Galnefen
{
    /// <summary>
    /// The platform controller is an instance of PlatformState that responds to
    /// platform state changes by modifying Unity's configuration or observable
    /// state to adapt to the new platform state.
    /// </summary>
    public class PlatformController : AddressableMonoBehaviour
    {
        public static PlatformController I;

        [Header("Controller Behavior")]
        public bool controllersHideMouse = true;
        public bool controllersDisableSleep = true;

        public bool isHidingCursor { get; private set; }

        public int targetFramerate = 60;

        private void Awake()
        {
            if (I != null)
            {
                Destroy(gameObject);
                return;
            }
            I = this;

            DontDestroyOnLoad(gameObject);

            PlatformState.InitializeStaticValues();

            // Applied once at startup; changing targetFramerate later has no effect through this
            // code.
            Application.targetFrameRate = targetFramerate;
        }

        private void OnDestroy()
        {
            // Only the registered instance clears I, so destroying a duplicate leaves the original
            // in place.
            if (I == this)
            {
                I = null;
            }
        }
        
        private void OnEnable()
        {
            PlatformState.StartListeners();
            PlatformState.onChangePrimaryInput += OnChangeInput;
        }

        private void OnDisable()
        {
            PlatformState.StopListeners();
            PlatformState.onChangePrimaryInput -= OnChangeInput;
        }

        private void Update()
        {
            PlatformState.Update();
        }

        /// <summary>
        /// Executed whenever the player switches input between mouse, gamepad, etc.
        /// </summary>
        private void OnChangeInput()
        {
            if (controllersDisableSleep)
            {
                // Disable screen dimming on standalone when using a gamepad
                Screen.sleepTimeout = PlatformState.isUsingGamepad ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
            }
        
            if (controllersHideMouse)
            {
                // Hide the cursor when using controllers
                isHidingCursor = !PlatformState.isUsingMouse;
                // Hidden for every input other than the mouse, pen and touch included;
                // isHidingCursor mirrors that for other code to read.
                Cursor.visible = !isHidingCursor;
            }
        }

        public void Quit()
        {
            Application.Quit();
        }

    }
}
