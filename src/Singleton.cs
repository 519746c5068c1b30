using UnityEngine;

/// <summary>
/// Instance finds the T in the scene, or makes a GameObject with a T that survives scene loads.
/// Once the instance is destroyed (the application is quitting) Instance gives null, so nothing
/// new is created during shutdown.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;
	static bool applicationIsQuitting = false;

	public static T Instance
	{
		get {
			if (applicationIsQuitting)
				return null;

			if (instance == null)
			{
				instance = FindObjectOfType<T>();
				if (instance == null)
				{
					GameObject singleton = new GameObject("(singleton) " + typeof(T).Name);
					instance = singleton.AddComponent<T>();
					DontDestroyOnLoad(singleton);
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Makes sure the instance exists now rather than on first use.
	/// </summary>
	public static T Create()
	{
		return Instance;
	}

	protected virtual void OnDestroy()
	{
		applicationIsQuitting = true;
	}
}
