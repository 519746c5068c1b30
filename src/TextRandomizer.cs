using UnityEngine;
using I2.Loc;

class TextRandomizer : MonoBehaviour
{
	public Localize textToSet;

	public enum SetMethod { AsIs, Increment, Random, MainMenuLoader }
	public SetMethod indexOnAwake = SetMethod.Random;
	public SetMethod indexAfterEnable = SetMethod.Increment;

	public string categoryForMessages = "Game/Loading";		// category to get terms for loading messages
	public int index = 0;									// ignored if we just pick randomly in Awake
	private string[] messages;

	private void Awake ()
	{
		// always call SetIndex at least once to ensure index is valid 
		SetIndex(indexOnAwake);
	}

	void OnEnable ()
	{
		// lookup messages in the current language in case it changed
		messages = LocalizationManager.GetTermsList(categoryForMessages).ToArray();

		// show the message identified by the current index
		int indexAdjusted = index % messages.Length;
		// The category needs at least one term; the modulo keeps the ever-growing index in range.
		textToSet.SetTerm(messages[indexAdjusted]);

		// Advanced after showing, so the next enable shows a different tip.
		SetIndex(indexAfterEnable);
	}

	void SetIndex (SetMethod method)
	{
		switch (method) {
		case SetMethod.AsIs: // preserves index that may have been set inspector to control loading message order
			break;
		case SetMethod.Increment:
			++index;
			break;
		case SetMethod.MainMenuLoader:
			index = MainMenuLoader.indexLoadingMessage;
			break;
		case SetMethod.Random:
			// Awake runs before OnEnable, so the list may not be loaded yet.
			if (messages == null)
				messages = LocalizationManager.GetTermsList(categoryForMessages).ToArray();
			// The integer overload excludes the maximum, giving 0 to Length-1.
			index = Random.Range(0, messages.Length);
			break;
		}
	}
}
