using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIBackButton : MonoBehaviour 
{
	void OnEnable ()
	{
		// Otherwise Android's back key quits the app instead of arriving as Cancel input.
		Input.backButtonLeavesApp = false; // allow app cancel to mean scene cancel instead
	}

	void Update ()
	{
		// rely on edit->project settings->input->cancel mappings
		Button button = GetComponent<Button>();
		if (Input.GetButtonDown("Cancel") && button.interactable && EventSystem.current) {
			var data = new BaseEventData(EventSystem.current);
			data.selectedObject = gameObject;
			// Acts like a click, reaching the nearest submit handler up the parents.
			ExecuteEvents.ExecuteHierarchy(gameObject, data, ExecuteEvents.submitHandler);
		}
	}
}
