// Stand-in for Fabric audio middleware FabricManager: finds Fabric components under it by name, keeps the custom timer; banks count as loaded.
using UnityEngine;

namespace Fabric
{
	// Fabric's managers: one instance each, made on first use and kept across scene loads.
	public abstract class FabricSingleton<T> : MonoBehaviour where T : FabricSingleton<T>
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					instance = go.AddComponent<T>();
				}
				return instance;
			}
		}

		void Awake()
		{
			if (instance == null)
				instance = (T)this;
		}

		void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}
	}

	public interface ICustomTimer
	{
		float Get();
	}

	public class FabricManager : FabricSingleton<FabricManager>
	{
		public ICustomTimer customTimer { get; private set; }

		public static bool IsInitialised()
		{
			return true;
		}

		public void RegisterCustomTimer(ICustomTimer timer)
		{
			customTimer = timer;
		}

		// A name is a path below the manager ("Music/Track") or the name of any Fabric component under it.
		public Component GetComponentByName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Transform child = transform.Find(name);
			if (child != null)
			{
				Component found = child.GetComponent<Component>();
				if (found != null)
					return found;
			}
			foreach (Component component in GetComponentsInChildren<Component>(true))
			{
				if (component.name == name)
					return component;
			}
			return null;
		}
	}
}
