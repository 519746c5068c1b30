/*
 * Opens a URL looked up as a localised term and reports whether any loaded scene has a given name.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class EngineUtils
{
	public static void openLocalizedURL(string key) {
		// Link terms are stored under the "Link/" prefix.
		string url = LocalizationManager.GetTermTranslation("Link/" + key);
		Application.OpenURL(url);
	}

	public static bool IsSceneLoaded(string name) {
		for(int i=0, iEnd = SceneManager.sceneCount; i<iEnd; i++)
			if (SceneManager.GetSceneAt(i).name == name)
				return true;
		return false;
	}
}
