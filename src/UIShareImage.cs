/*
 * On Awake, assigns spriteAndroid to the Image this component requires.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIShareImage : MonoBehaviour {
	public Sprite spriteIOS;
	public Sprite spriteAndroid;
	public Sprite spriteSteam;

	private void Awake(){
		Image img = GetComponent<Image>();
		img.sprite = spriteAndroid;
	}
}
