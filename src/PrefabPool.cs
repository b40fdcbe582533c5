/*
 * Reuses instantiated copies of one prefab: Spawn takes an inactive copy or makes a new one under
 * the pool, Despawn deactivates a copy for later reuse, DespawnAll deactivates every copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
	public class PrefabPool : MonoBehaviour
	{
		public GameObject prefab;

		readonly List<GameObject> spawned = new List<GameObject>();
		readonly Stack<GameObject> free = new Stack<GameObject>();

		public T Spawn<T>() where T : Component
		{
			var instance = free.Count > 0 ? free.Pop() : Instantiate(prefab, transform);
			instance.SetActive(true);
			spawned.Add(instance);
			return instance.GetComponent<T>();
		}

		public void Despawn<T>(T instance) where T : Component
		{
			if(spawned.Remove(instance.gameObject))
			{
				instance.gameObject.SetActive(false);
				free.Push(instance.gameObject);
			}
		}

		public void DespawnAll()
		{
			foreach(var instance in spawned.ToArray())
				Despawn(instance.transform);
		}
	}
}
