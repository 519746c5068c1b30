// Stand-in for Fabric audio middleware FabricManager: finds Fabric components under it by name, keeps the custom timer; banks count as loaded.
using UnityEngine;

namespace Fabric
{
	public interface ICustomTimer
	{
		float Get();
	}

	public class FabricManager : MonoBehaviour
	{
		private static FabricManager instance;

		public ICustomTimer customTimer { get; private set; }

		public static FabricManager Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("FabricManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<FabricManager>();
				}
				return instance;
			}
		}

		public static bool IsInitialised()
		{
			return true;
		}

		void Awake()
		{
			if (instance == null)
				instance = this;
		}

		void OnDestroy()
		{
			if (instance == this)
				instance = null;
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
