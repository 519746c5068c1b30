/*
 * Draws a strip of tool icons around a hotspot that follows the current tool index smoothly, and
 * fades the tool frame and move-count circle with two 0–1 timers. DoUpdate is meant to run every
 * frame with the caller's tool list. It edits that list, dropping tools once they fall past the
 * hotspot. Icons are pooled children of this transform, reused by index, and the extra ones are
 * hidden. reset hides them all and sets the hotspot to NaN, so the next DoUpdate snaps instead of
 * sliding.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIToolboxView : MonoBehaviour {

	[Range(1,8)]
	public int numVisibleTools = 4;
	public float shiftCurrentTool = 16f;

	public float spacingTools = 116f;

	[Header("Sliding Physics")]
	public float slideSmoothTime = 0.3f;	// Approximately the time it will take to reach the target
	public float slideMaxSpeed = 1f;		// Optionally allows you to clamp the maximum speed

	[Header("Fading Animation")]
	public float toolFrameFadeOutRate = 2f;
	public float toolFrameFadeInRate = 2f;
	public float moveCountFadeOutRate = 2f;
	public float moveCountFadeInRate = 2f;

	public GameObject prefabToolIcon;
	public bool vertical;

	public RectTransform xfmToolFrame;

	public TextMeshProUGUI textMovesCount;
	public Image imageCountCircle;

	public Transform xfmPinwheel;
	public Transform xfmGlow;

	/// <summary>
	/// NaN means "not placed yet". The first DoUpdate after reset jumps straight to the current
	/// index.
	/// </summary>
	private float offsetHotspot = float.NaN;
	private float moveCountT = 0f;
	private float toolFrameT = 0f;

	private RectTransform rxfm;
	private float velocity;
	private ObjectPool poolIcons;

	private Image imageToolFrame;
	private Animator _animatorMovesCount;
	public Animator animatorMovesCount {
		get {
			if(_animatorMovesCount == null) {
				_animatorMovesCount = textMovesCount.GetComponent<Animator>();
			}
			return _animatorMovesCount;
		}
	}
	
	public void pulseCurrentTool(){
		imageToolFrame.GetComponent<ShakeIt>().StartShaking();
	}

	public void adjustHotspot(float change){
		offsetHotspot += change;
	}


	// Use this for initialization
	void Awake () {
		rxfm = transform as RectTransform;
		rxfm.anchoredPosition = vertical 
			? new Vector2(rxfm.anchoredPosition.x, xfmToolFrame.anchoredPosition.y)
			: new Vector2(xfmToolFrame.anchoredPosition.x, rxfm.anchoredPosition.y);
		imageToolFrame = xfmToolFrame.GetComponentInChildren<Image>();
		poolIcons = new ObjectPool(prefabToolIcon, 32);
	}

	public void DoUpdate (List< Toolbox.Tool > tools, int currentToolIndex, int numMoves, ColorSet colorset) {
		float hotspot = (float)currentToolIndex;
		if(float.IsNaN(offsetHotspot)){
			offsetHotspot = hotspot;
		}else{
			// When the target is ahead, the smooth time is halved, so the strip advances faster
			// than it moves back.
			float smoothTime = hotspot > offsetHotspot ? 0.5f * slideSmoothTime : slideSmoothTime;
			offsetHotspot = Mathf.SmoothDamp(offsetHotspot, hotspot, ref velocity, smoothTime, slideMaxSpeed, Time.smoothDeltaTime);
		}

		// At Any given time only a handful of tools should exist
		int numTools = tools.Count;
		int numPooledIcons = rxfm.childCount;
		for(int t = 0; t < numTools; ++t){
			float hotOffset = t - offsetHotspot;
			// Offsets are clamped to [-numVisibleTools, 0], so every tool past the hotspot stacks
			// at 0. For example, with the hotspot at 2, tool 0 gets offsetToX(-2) = -2*116 - 16 =
			// -248, which is negated to 248 when horizontal.
			float position = offsetToX(Mathf.Max(Mathf.Min(hotOffset, 0f), -numVisibleTools) );

			// This assumes rxfm's children are only icons, kept in tool order.
			if(t >= numPooledIcons){
				GameObject newIcon = poolIcons.TakeFrom();
				newIcon.transform.SetParent(rxfm, false);
				++numPooledIcons;
			}
			RectTransform xform = rxfm.GetChild(t) as RectTransform;
			xform.gameObject.SetActive(true);
			xform.anchoredPosition = vertical 
				? new Vector2(0f, position)
				: new Vector2(-position, 0f);

			ToolboxIcon icon = xform.GetComponent<ToolboxIcon>();
			icon.colorset = colorset;
			icon.tool = tools[t];

			float hotRange = 0.5f;
			// hot peaks at 1 at offset 0 and reaches 0 at ±0.5. alpha and scale only drop for
			// positive offsets. For example, offset 0.25 gives hot 0.5, alpha 0.5 and scale 0.8.
			icon.hot = 1f - Mathf.Clamp01(Mathf.Abs(hotOffset / hotRange));
			icon.alpha = 1f - Mathf.Clamp01(hotOffset / hotRange);
			icon.setScale(1f - Mathf.Clamp01(hotOffset / hotRange) * 0.4f);
			icon.refreshIcon();

			// The tool is removed from the caller's list, and t steps back so the following tool
			// reuses this child.
			if(t > currentToolIndex && hotOffset > hotRange){
				tools.RemoveAt(t);
				--numTools;
				--t;
			}
		}
		// not enough tools?  hide the excess
		for(int i = numTools; i < numPooledIcons; ++i){
			rxfm.GetChild(i).gameObject.SetActive(false);
		}

		if(numTools > 0){
			toolFrameT = Mathf.Clamp01(toolFrameT + Time.deltaTime * toolFrameFadeInRate);
		}else{
			toolFrameT = Mathf.Clamp01(toolFrameT - Time.deltaTime * toolFrameFadeOutRate);;
		}

		if(numMoves > numVisibleTools || numTools > numVisibleTools){
			moveCountT = Mathf.Clamp01(moveCountT + Time.deltaTime * moveCountFadeInRate);
		} else {
			moveCountT = Mathf.Clamp01(moveCountT - Time.deltaTime * moveCountFadeOutRate);
		}
				
		Color cToolFrame = colorset.colorMoveCircle;
		cToolFrame.a *= toolFrameT;
		imageToolFrame.color = cToolFrame;

		// Scale runs from 0.7 when the timer is 0 up to 1 when it is 1.
		float moveCountScale = 1f - 0.3f * (1f - toolFrameT);
		Vector3 v3 = Vector3.one * moveCountScale;
		if(xfmToolFrame.localScale != v3){
			xfmToolFrame.localScale = v3;
		}

		Color c = colorset.colorMoveCount;
		c.a *= moveCountT;
		imageCountCircle.color = c;

		moveCountScale = 1f - 0.3f * (1f - moveCountT);
		v3 = Vector3.one * moveCountScale;
		if(imageCountCircle.transform.localScale != v3){
			imageCountCircle.transform.localScale = v3;
		}

		xfmToolFrame.gameObject.SetActive(toolFrameT > 0f);

		if(textMovesCount != null){
			textMovesCount.color = ColorUtils.SetAlpha(textMovesCount.color, moveCountT);
			// For example, 7 moves with 4 visible shows 3.
			float movesRemain = Mathf.Max(numMoves - numVisibleTools, 0);
			// int.Parse needs the text to already hold an integer. The comparison avoids resetting
			// the text every frame.
			if(int.Parse(textMovesCount.text) != movesRemain){
				textMovesCount.SetText("{0}", movesRemain);
			}
		}
	}

	private float offsetToX(float input){
		float headSpacing = spacingTools;
		float liveSpacing = spacingTools + shiftCurrentTool;

		// The two branches meet at -1: -116 - 16 and -1 * 132 both give -132. This keeps positions
		// continuous while the current tool gets extra room.
		if(input <= -1f){
			return input * headSpacing - shiftCurrentTool;
		}else{
			return input * liveSpacing;
		}
	}
	

	public void reset(int numMoves){
		for(int i = transform.childCount-1; i>=0; --i){
			Transform child = transform.GetChild(i);
			if(child != null && child.gameObject != null){
				child.gameObject.SetActive(false);
			}
		}
		if(imageToolFrame){
			imageToolFrame.GetComponent<ShakeIt>().Stop();
		}

		offsetHotspot = float.NaN;
		velocity = 0f;
		// The timers are set fully on or off, so a new level starts without a fade.
		moveCountT = numMoves > numVisibleTools ? 1f : 0f; 
		toolFrameT = numMoves > 0 ? 1f : 0f;
	}

}
