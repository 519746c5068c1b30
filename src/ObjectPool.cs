using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instances of one prefab, made up front. TakeFrom hands out an active instance (a new one when
/// none is stored); GiveBack deactivates it and stores it where it is, without re-parenting.
/// Stored instances destroyed meanwhile (with their parent or scene) are skipped.
/// </summary>
public class ObjectPool
{
	GameObject prefab;
	Stack<GameObject> stored;

	public ObjectPool(GameObject prefab, int initial)
	{
		this.prefab = prefab;
		stored = new Stack<GameObject>(initial);
		for (int i = 0; i < initial; i++)
		{
			GameObject instance = Object.Instantiate(prefab);
			instance.SetActive(false);
			stored.Push(instance);
		}
	}

	public GameObject TakeFrom()
	{
		while (stored.Count > 0)
		{
			GameObject instance = stored.Pop();
			if (instance != null)
			{
				instance.SetActive(true);
				return instance;
			}
		}
		GameObject made = Object.Instantiate(prefab);
		made.SetActive(true);
		return made;
	}

	public void GiveBack(GameObject instance)
	{
		instance.SetActive(false);
		stored.Push(instance);
	}
}
