/*
 * Behaviours and assets that carry the Addressables address they were loaded from, so that game
 * state can save them as that address.
 */
using UnityEngine;

namespace Galnefen.AssetManagement
{
    public interface IAddressable
    {
        string address { get; }
    }

    public abstract class AddressableMonoBehaviour : MonoBehaviour, IAddressable
    {
        [field: SerializeField] public string address { get; set; }
    }

    public abstract class AddressableScriptableObject : ScriptableObject, IAddressable
    {
        [field: SerializeField] public string address { get; set; }
    }
}
