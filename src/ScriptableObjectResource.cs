using System;
using UnityEngine;

/// <summary>
/// The self-referencing constraint gives each subclass its own static cache.
/// </summary>
public abstract class ScriptableObjectResource<T> : ScriptableObject where T : ScriptableObjectResource<T> {
	static T[] _resources = null;

	/// <summary>
	/// Looks for a ScriptableObject using the Unity Resources API
	///
	/// It will attempt to load a resource stored in a folder with the same name as the classname that extends from ScriptableObjectResource with an s at the end.
	/// For example, attempting to find the ScriptableObjectResource PlayerUpgrade (i.e. PlayerUpgrade.GetById() would look in folder ''Resources/PlayerUpgrades'')
	/// </summary>
	/// <returns>The instance of the ScriptableObject</returns>
	protected static T[] resources {
		get {
			// Loaded once per type from Resources/<TypeName>s and kept from then on.
			if(_resources == null) {
				Type type = typeof(T);
				string resourceDirectoryName = type.Name + "s";

				_resources = Resources.LoadAll<T>(resourceDirectoryName);

				if(_resources == null) {
					return(null);
				}
			}

			return(_resources);
		}
	}

	/// <summary>
	/// The id is the asset's file name, so renaming an asset changes its id.
	/// </summary>
	public string id {
		get {
			return(name);
		}
	}

	/// <summary>
	/// Linear search; returns null when no asset matches and the first one on duplicate names.
	/// </summary>
	public static T GetById (string id) {
		T[] resources = ScriptableObjectResource<T>.resources;
		for(int i = 0, iMax = resources.Length; i < iMax; i++) {
			if(resources[i].name == id) {
				return resources[i];
			}
		}

		return null;
	}
}
