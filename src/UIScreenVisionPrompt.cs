/*
 * Pages horizontally through a row of sections, each offering a color set, and slides them with
 * SmoothDamp until the chosen one is centered. "Bad" moves to the neighbouring section, and "good"
 * saves the shown section's color set to the profile, then fades out and moves to the next level.
 * While a slide runs, every section's buttons are non-interactive. Only the section the slide
 * lands on gets its buttons back.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using System.Collections;

[RequireComponent(typeof(UIFader))]
public class UIScreenVisionPrompt : MonoBehaviour {

	[Serializable]
	public class Section {
		public RectTransform root;
		public GameObject footnote;
		public ColorSet colorset;
		public Sprite background;
	}

	public GameController game;
	public LevelAsset showAfterLevel;
	public Section[] sections;
	public SpriteRenderer background;

	int currentSection = 0;
	UIFader fader;

	public float timeForAnim = 0.3f;
	public float maxAnimSpeed = 2000f;

	void OnEnable(){
		fader = GetComponent<UIFader>();
		StartCoroutine(animateToSection(0));
	}
	
	public void OnButtonBad(){
		// From the last section the step goes back one instead of past the end. For example, with
		// 3 sections at index 2 it goes to 1.
		int dir = (currentSection == sections.Length - 1) ? -1 : 1;
		// A slide already running is stopped, so two coroutines never move the sections at once.
		StopAllCoroutines();
		StartCoroutine(animateToSection(currentSection + dir));
	}

	public void OnButtonGood(){
		enableButtons(false);
		string set = sections[currentSection].colorset.uid;
		if(set != Profile.current.colorset){
			Profile.current.colorset = set;
			Profile.current.Save();
		}
		fader.fadeOut();
		game.gotoNextLevel(false);
	}

	void enableButtons(bool state, int section = -1){
		section = (section < 0) ? currentSection : section;
		Transform xfm = sections[section].root;
		for(int i = 0; i < xfm.childCount; ++i){
			Button b = xfm.GetChild(i).GetComponent<Button>();
			if(b){
				b.interactable = state;
			}
		}
	}

	IEnumerator animateToSection(int sect){
		for(int i = 0; i < sections.Length; ++i){
			enableButtons(false, i);
		}
		float x = sections[0].root.anchoredPosition.x;
		float widthUI = UIUtility.CalculateCanvasWidth(gameObject);
		// Section i sits at x + i * width, so section sect is centered when x = -sect * width. For
		// example, width 800 and sect 2 give -1600.
		float xtarget = -sect * widthUI;
		float vel = 0f;
		while(Mathf.Abs(xtarget-x)>2f){
			// Unscaled time keeps the slide moving even when the game's time scale is zero.
			x = Mathf.SmoothDamp(x, xtarget, ref vel, timeForAnim, maxAnimSpeed, Time.unscaledDeltaTime);
			for(int i = 0; i < sections.Length; ++i){
				Section section = sections[i];
				section.root.gameObject.SetActive(true);
				if(section.footnote){
					section.footnote.SetActive(false);
				}
				Vector2 pos = section.root.anchoredPosition;
				pos.x = (x + i * widthUI);
				section.root.anchoredPosition = pos;
			}
			
			// The background switches as soon as the slide is within half a screen of its target.
			if(Mathf.Abs(xtarget-x) < widthUI * 0.5f && sect < sections.Length){
				background.sprite = sections[sect].background;
			}
			yield return null;

			// Width and target are re-read every frame, so a canvas resize mid-slide retargets the
			// motion.
			widthUI = UIUtility.CalculateCanvasWidth(gameObject);
			xtarget = -sect * widthUI;
		}

		// Once within 2 units, positions snap exactly and every section but the target is hidden.
		for(int i = 0; i < sections.Length; ++i){
			Section section = sections[i];
			section.root.gameObject.SetActive(i==sect);
			if(section.footnote){
				section.footnote.SetActive(i==sect);
			}		
			Vector2 pos = section.root.anchoredPosition;
			pos.x = (xtarget + i * widthUI);
			section.root.anchoredPosition = pos;
		}

		background.sprite = sections[sect].background;

		currentSection = sect;
		enableButtons(true);
	}
}
