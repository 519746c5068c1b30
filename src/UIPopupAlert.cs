using System;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
using UnityEngine;

/// <summary>
/// A modal alert with a title, a body and one close button; purchases and failed ads open it.
/// </summary>
[DisallowMultipleComponent]
public class UIPopupAlert : MonoBehaviour,
	UIFader.IFadeOutEndHandler
{
	public enum Type { Error, Success }

	public TextMeshProUGUI textTitle;
	public TextMeshProUGUI textBody;
	public GameObject iconError;
	public GameObject iconSuccess;

	private Action onClosed;

	/// <summary>
	/// Each replacement fills "{[KEY]}" in the translated texts, as I2's parameters do; a value
	/// that is itself a term (a product's name) is translated first.
	/// </summary>
	public void SetText(string titleTerm, string bodyTerm, Dictionary<string, string> replacements = null)
	{
		textTitle.text = Translate(titleTerm, replacements);
		textBody.text = Translate(bodyTerm, replacements);
	}

	/// <summary>
	/// onClosed runs once, after the player closes the alert; it may be null.
	/// </summary>
	public void Open(Type type, Action onClosed)
	{
		this.onClosed = onClosed;
		if (iconError) iconError.SetActive(type == Type.Error);
		if (iconSuccess) iconSuccess.SetActive(type == Type.Success);

		UIFader fader = GetComponent<UIFader>();
		if (fader)
		{
			fader.fadeIn();
		}
		else
		{
			gameObject.SetActive(true);
		}
	}

	public void OnButtonClose()
	{
		UIFader fader = GetComponent<UIFader>();
		// With a fader the callback waits for the end of the fade-out (OnFadeOutEnd).
		if (fader && gameObject.activeInHierarchy)
		{
			fader.fadeOut();
		}
		else
		{
			gameObject.SetActive(false);
			RunOnClosed();
		}
	}

	public void OnFadeOutEnd()
	{
		RunOnClosed();
	}

	private void RunOnClosed()
	{
		// Cleared before the call, so a callback that opens the alert again keeps its new callback.
		Action callback = onClosed;
		onClosed = null;
		if (callback != null) callback();
	}

	private static string Translate(string term, Dictionary<string, string> replacements)
	{
		string text = string.IsNullOrEmpty(term) ? string.Empty : LocalizationManager.GetTranslation(term);
		if (string.IsNullOrEmpty(text)) text = term ?? string.Empty;

		if (replacements != null)
		{
			foreach (KeyValuePair<string, string> pair in replacements)
			{
				string value = pair.Value ?? string.Empty;
				if (value.Length > 0 && LocalizationManager.GetTermData(value) != null)
				{
					value = LocalizationManager.GetTranslation(value);
				}
				text = text.Replace("{[" + pair.Key + "]}", value);
			}
		}
		return text;
	}
}
