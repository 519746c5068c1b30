using UnityEngine;

// just specifies that this type of script can show a side panel
// eg. when clicking on a bonus node, or the deco meta reward
public abstract class UIConceptScreen : MonoBehaviour {
	public UIScreenManager screenManager;
	public UIFader fader;

	/// <summary>
	/// Each implementation fills in and shows its panel for the given concept.
	/// </summary>
	public abstract void ShowConcept(UIMapConcept concept);
}
