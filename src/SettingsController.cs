/*
 * Holds the live settings. On Start, after the toolbox has made the save system, it loads the
 * saved SettingsSave, or else the defaults shipped in StreamingAssets/DefaultSettings.json, and is
 * ready from then on. Open settings menus register themselves while they are enabled.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class SettingsController : AddressableMonoBehaviour
	{
		public static SettingsController I;

		public SettingsState state { get; private set; }
		public bool isReady { get; private set; }

		readonly List<SettingsMenuController> menus = new List<SettingsMenuController>();

		void Awake()
		{
			if(I != null)
			{
				Destroy(gameObject);
				return;
			}
			I = this;
			DontDestroyOnLoad(gameObject);
		}

		async void Start()
		{
			var save = await GalnefenToolbox.I.saveSystem.LoadSettings();
			state = save?.state ?? SerializableState.FromJson(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "DefaultSettings.json")), typeof(SettingsState)) as SettingsState;
			isReady = true;
		}

		void OnDestroy()
		{
			if(I == this)
				I = null;
		}

		public void RegisterMenu(SettingsMenuController menu)
		{
			menus.Add(menu);
		}

		public void UnregisterMenu(SettingsMenuController menu)
		{
			menus.Remove(menu);
		}
	}
}
