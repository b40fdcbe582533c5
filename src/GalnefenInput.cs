/*
 * Singleton over the player's input actions. Input counts as off while any disable request is
 * held; each AddDisableRequest is paired with a RemoveDisableRequest.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Galnefen.AssetManagement;

namespace Galnefen
{
    public class GalnefenInput : AddressableMonoBehaviour
    {
        public static GalnefenInput I;

        public PlayerInput playerInput;
        [Tooltip("The map/action that backs out of menus")]
        public string cancelAction = "UI/Cancel";

        private int disableRequests;

        private void Awake()
        {
            if (I != null)
            {
                Destroy(gameObject);
                return;
            }
            I = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (I == this)
            {
                I = null;
            }
        }

        public void AddDisableRequest()
        {
            disableRequests++;
        }

        public void RemoveDisableRequest()
        {
            disableRequests--;
        }

        /// <summary>
        /// True on the frame the cancel action's control goes down, while no disable request is held.
        /// </summary>
        public bool IsCancelButtonDown()
        {
            return disableRequests == 0 && playerInput.actions.FindAction(cancelAction).WasPressedThisFrame();
        }
    }
}
