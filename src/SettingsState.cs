/*
 * The settings tree. A SettingsState holds values under keys; a value can itself be a
 * SettingsState, which is how the root holds its categories. A key that has no value of its own
 * reads its default, so resetting a state drops its own values. JSON keeps each value's concrete
 * type, so FromJson gives a separate copy of the same classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Galnefen
{
	public class SerializableState
	{
		static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this, typeof(SerializableState), jsonSettings);
		}

		public static SerializableState FromJson(string json, Type type)
		{
			return JsonConvert.DeserializeObject(json, type, jsonSettings) as SerializableState;
		}
	}

	public class SettingsState : SerializableState
	{
		[JsonProperty] Dictionary<string, object> values = new Dictionary<string, object>();
		[JsonProperty] Dictionary<string, object> defaults = new Dictionary<string, object>();

		/// <summary>
		/// Set when a player changes a value, cleared when the change is applied; not saved.
		/// </summary>
		[JsonIgnore] public bool isDirty { get; set; }

		public object GetValue(string key)
		{
			return values.TryGetValue(key, out var value) || defaults.TryGetValue(key, out value) ? value : null;
		}

		public T GetObject<T>(string key) where T : class
		{
			return GetValue(key) as T;
		}

		public List<string> GetAllObjectKeys<T>()
		{
			return values.Keys.Union(defaults.Keys).Where(key => GetValue(key) is T).ToList();
		}

		public void SetObject(string key, object value)
		{
			values[key] = value;
		}

		/// <summary>
		/// Every value goes back to its default; child states are reset in turn and stay.
		/// </summary>
		public void ResetToDefaults()
		{
			foreach(var key in values.Keys.ToList())
			{
				if(values[key] is SettingsState child)
					child.ResetToDefaults();
				else
					values.Remove(key);
			}
		}
	}
}
