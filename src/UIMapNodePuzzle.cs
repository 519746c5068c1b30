/*
 * Map node for a single puzzle level. From profile progress and the node's conditions it picks a
 * State, which drives the frame, token, thumbnail greyscale and the helper objects borrowed from
 * and returned to metaverse: an attractor on the hot node, a selector on playable nodes and a buy
 * button on Available nodes. Refresh(true) always re-evaluates the state, while Refresh(false)
 * does so only when no world is cached yet. A short left press plays the level, and a hold or
 * other mouse button opens the info popup. Completed nodes shake with an offset that depends on
 * their index in the world.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Fabric;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class UIMapNodePuzzle : UIMapNode, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	#region inspector properties

	public LevelAsset puzzle;
	public Sprite frame;
	[System.NonSerialized]
	public bool reveal;
	#endregion


	#region internal properties

	/// <summary>
	/// Order matters: isActive compares with &gt;= Available, so Available, Playable and Completed
	/// count as active.
	/// </summary>
	public enum State { None, Hidden, Discovered, Available, Playable, Completed }

	World world;
	GameObject attractor;
	GameObject selector;
	GameObject f2pBuy;
	bool initialized;
	bool enableButton;
	bool statsHelpTriggered;

	/// <summary>
	/// Evaluates the state of the node. Must be called during refresh because hotspots cannot change without re-evaluating all nodes
	/// </summary>
	public State nodeState { get; protected set; }

	#endregion


	#region quick access properties

	/// <summary>
	/// Expected order of this node's children: frame, thumbnail, token.
	/// </summary>
	private static class Child { public const int Frame = 0, Thumb = 1, Token = 2; } 

	/// <summary>
	/// Each child lookup is cached on first use.
	/// </summary>
	UILevelThumbnail _thumbnail;
	UILevelThumbnail thumbnail
	{
		get
		{
			if (_thumbnail == null)
				_thumbnail = transform.GetChild(Child.Thumb).GetComponent<UILevelThumbnail>();
			return _thumbnail;
		}
	}

	Image _imgFrame;
	Image imgFrame
	{
		get
		{
			if (_imgFrame == null)
				_imgFrame = transform.GetChild(Child.Frame).GetComponent<Image>();
			return _imgFrame;
		}
	}

	Image _imgToken;
	public Image imgToken
	{
		get
		{
			if (_imgToken == null)
				_imgToken = transform.GetChild(Child.Token).GetComponent<Image>();
			return _imgToken;
		}
	}

	#endregion


	#region events

	void OnDisable()
	{
		// A borrowed attractor is handed back when the node is disabled, so it is not left
		// attached.
		if (attractor != null)
		{
			if(metaverse)
				metaverse.ReleaseAttractor(attractor);
			attractor = null;
		}
	}

	#endregion


	#region property wrappers

	public override Vector3 center
	{
		get { return transform.position; }
	}

	public override bool isUnlocked
	{
		get 
		{ 
			if (Profile.current == null)
				return false;
			if (Profile.current.isUnlocked)
				return true;

			LevelProgress progress = Profile.current.GetProgress(puzzle);
			return progress != null && progress.hasBeenPassed;
		}
	}

	public override bool isActive
	{
		get { return nodeState >= State.Available; }
	}

	public override bool alreadyActivated
	{
		get { return isActive; }
	}

	/// <summary>
	/// Hot means not completed and one of three cases: it is the last played level, it is the
	/// container's first hot node, or one of its conditions is the last played level and that level
	/// has at least one win.
	/// </summary>
	public bool isHotNode
	{
		get
		{
			if (!Application.isPlaying || !Profile.current)
				return false;

			if (nodeState == State.Completed)
				return false;

		    var lastPlayed = Profile.current.levelLastPlayed;
		    if (puzzle == lastPlayed)
				return true;

		    var hotNode = container.FindFirstHotNode() as UIMapNodePuzzle;
		    if (hotNode != null && hotNode.puzzle == puzzle)
			    return true;

		    if (lastPlayed != null)
			{
				var progress = Profile.current.GetProgress(lastPlayed);
				if (progress == null || progress.wins == 0)
					return false;

				for (var i = 0; i < conditions.Length; i++)
				{
					hotNode = conditions[i] as UIMapNodePuzzle;
					if (hotNode != null && hotNode.puzzle == lastPlayed)
						return true;
				}
			}

			return false;
		}
	}

	#endregion


	#region events

	void OnEnable()
	{
		if (initialized)
		{
			// Runs only after Start. It stops a pending hold or animation coroutine. The rebuild
			// is forced in the editor but not in play mode.
			StopAllCoroutines();
			Refresh(Application.isEditor && !Application.isPlaying);
		}
	}

	void Start()
	{
		initialized = true;
		Refresh(false);
	}

	#endregion


	#region public methods

	public override void Refresh()
	{
		Refresh(true);
	}

	public void Refresh(bool forceRebuild)
	{
		// A forced refresh while inactive clears the cached world, so the next refresh
		// re-evaluates the state.
		if (!gameObject.activeInHierarchy && forceRebuild)
		{
			world = null;
			return;
		}

		if (puzzle == null)
			return;

		thumbnail.Setup(puzzle, Profile.current != null ? Profile.current.colorset : "normal");

		if (frame)
			imgFrame.sprite = frame;

		// Without a rebuild the previous nodeState is reused by the attractor and shake logic
		// below.
		if (world == null || forceRebuild)
		{
			world = container ? container.world : null;

			if (world)
			{
				refreshNodeState();
				realizeDisplayForState(nodeState);
			}
		}

		// The attractor is borrowed or returned only when the wanted visibility changes, so it is
		// never attached twice.
		bool showAttractor = isHotNode && (nodeState == State.Playable || nodeState == State.Available);
		if (showAttractor && attractor == null)
			attractor = metaverse.AttachAttractor(this);
		else if (!showAttractor && attractor != null)
		{
			metaverse.ReleaseAttractor(attractor);
			attractor = null;
		}

		if (Application.isPlaying)
		{
			var shake = GetComponent<ShakeIt>();
			if (nodeState == State.Completed)
			{
				// Offset is 0.125 × index ÷ the first shaker's frequency. For example, index 4 at
				// frequency 2 gives 0.25.
				float index = world.GetIndex(puzzle);
				shake.StartShaking(0, 0.125f * index / shake.shakers[0].frequency);
			}
			else
				shake.Stop();
		}
	}

	void refreshNodeState()
	{
		// In the editor every node previews as Playable.
		if (!Application.isPlaying)
		{
			nodeState = State.Playable;
			return;
		}

		LevelProgress progress = Profile.current.GetProgress(puzzle);
		bool completed = progress != null && progress.wins > 0;
		bool playable = true;
		
		// Checked in order: any win gives Completed, met conditions give Playable, an unlocked
		// world gives Discovered, and anything else gives Hidden.
		if (completed)
			nodeState = State.Completed;
		else if (shouldBeActive())
			nodeState = playable ? State.Playable : State.Available;
		else if (container.world.unlocked)
			nodeState = State.Discovered;
		else
			nodeState = State.Hidden;
	}

	bool shouldBeActive()
	{
		if (!Application.isPlaying || conditions.Length == 0)
			return true;

		World world = this.world != null ? this.world : container.world;
		if (world == null)
			return false;

		int index = world.GetIndex(puzzle);
		// A puzzle not found in the world never becomes active.
		if (index < 0)
			return false;

		if (index == 0 && !world.gated) //skip condition for first node unless we are a gated world
			return true;

		return oneConditionUnlocked;
	}

	void realizeDisplayForState(State state)
	{
		bool inEditor = !Application.isPlaying;
		// When the profile unlocks everything, or in the editor, no selector is attached.
		bool bonus = inEditor || Profile.current.isUnlocked;
		bool showPuzzle = state != State.Hidden;
		bool showToken = state == State.Playable || state == State.Available || state == State.Discovered;
		// Hidden, Discovered and Available are drawn locked, and their press input is disabled.
		bool locked = state != State.Completed && state != State.Playable;

		enableButton = !locked;
		imgFrame.color = metaverse.colorPuzzleFrameNormal;
		imgToken.sprite = world.tokenShape;
		imgToken.color = locked ? world.tokenLocked : world.tokenColor;
		thumbnail.grayscale = locked;
		thumbnail.GetComponent<Image>().color = locked ? new Color(0, 0, 0, 0.5f) : Color.white;

		// SetActive is called only when the state actually differs.
		if (showPuzzle != thumbnail.gameObject.activeSelf)
			thumbnail.gameObject.SetActive(showPuzzle);
		if (showToken != imgToken.gameObject.activeSelf)
			imgToken.gameObject.SetActive(showToken);
		if (f2pBuy && state != State.Available)
		{
			metaverse.ReleaseF2PBuy(f2pBuy);
			f2pBuy = null;
		}
		else if (state == State.Available && f2pBuy == null)
		{
			f2pBuy = metaverse.AttachF2PBuy(this);
			Button button = f2pBuy.GetComponent<Button>();
			// The buy button may be reused, so old listeners are removed before the single
			// purchase handler is added.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => metaverse.BuyPuzzle(this));
		}

		if (state == State.Playable && !bonus && selector == null)
			selector = metaverse.AttachSelector(this);
		else if (selector && state != State.Playable)
		{
			metaverse.ReleaseSelector(selector);
			selector = null;
		}
	}

	public void ForceShowAttractor()
	{
		// Reactivates an existing attractor rather than borrowing a second one.
		if (attractor)
			attractor.gameObject.SetActive(true);
		else
			attractor = metaverse.AttachAttractor(this);
	}

	#endregion


	#region IEnumerators

	const float timeForHold = .4F;
	float timeStartPress = float.NaN;
	static Vector3 scaleHighlight = Vector3.one * 1.05F;

	#endregion


	#region message receivers

	public void OnPointerDown(PointerEventData data)
	{
		if (!enableButton)
			return;

		// A non-left button opens the popup at once. If the stats tip was shown, the concept is
		// marked seen and saved only when MarkConceptSeen reports a change.
		if (data.button != PointerEventData.InputButton.Left)
		{
			metaverse.popupNodeInfo.OpenFor(this, World.Scoreboard.None);

			if (statsHelpTriggered && Profile.current.MarkConceptSeen("stats"))
				Profile.current.Save();

			return;
		}

		// Scale resets for the press and goes back to the highlight scale on release.
		thumbnail.transform.localScale = Vector3.one;
		timeStartPress = Time.time;
		StartCoroutine("WaitForHold");
	}

	/// <summary>
	/// After 0.4 s it opens the popup but leaves timeStartPress set. OnPointerUp then measures a
	/// hold of at least 0.4 s and does not load the level.
	/// </summary>
	IEnumerator WaitForHold()
	{
		while (!float.IsNaN(timeStartPress))
		{
			if (Time.time - timeStartPress >= timeForHold)
			{
				metaverse.popupNodeInfo.OpenFor(this, World.Scoreboard.None);

				if (statsHelpTriggered && Profile.current.MarkConceptSeen("stats"))
					Profile.current.Save();

				yield break;
			}
			yield return null;
		}
	}

	public void OnPointerUp(PointerEventData data)
	{
		if (!float.IsNaN(timeStartPress))
		{
			StopCoroutine("WaitForHold");
			float holdTime = Time.time - timeStartPress;
			// Only a release under 0.4 s that was not a drag starts the level.
			if (holdTime < timeForHold && !data.dragging)
			{
				LoadLevel();
			}

			timeStartPress = float.NaN;
			thumbnail.transform.localScale = scaleHighlight;
		}
	}

	public void OnPointerEnter(PointerEventData data)
	{
		if (!Application.isMobilePlatform && enableButton)
		{
			EventManager.Instance.PostEvent(metaverse.soundOnPuzzleHighlight);
			thumbnail.transform.localScale = scaleHighlight;
		}
	}

	public void OnPointerExit(PointerEventData data)
	{
		if (!Application.isMobilePlatform)
			thumbnail.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Waits 0.5 s, shakes the thumbnail, plays the sound and refreshes. After another 0.5 s, in an
	/// arcade world, it queues the stats tip if that tip has not been seen.
	/// </summary>
	public IEnumerator animateSolved(string soundToPlay)
	{
		yield return new WaitForSeconds(0.5f);
		var shaker = transform.GetChild(Child.Thumb).GetComponent<ShakeIt>();
		if (shaker)
		{
			shaker.StartShaking(1);
		}

		EventManager.Instance.PostEvent(soundToPlay, gameObject);
		Refresh();

		yield return new WaitForSeconds(0.5f);

		World world = World.FindByLevel(puzzle);
		if (world.isArcadeWorld && !Profile.current.WasConceptSeen("stats"))
			StartCoroutine(delayThenShowStatsTip(1.3f));
	}

	IEnumerator delayThenShowStatsTip(float delay)
	{
		yield return new WaitForSeconds(delay);

		// Set before opening the tip, so the next popup opened by a press marks "stats" as seen.
		statsHelpTriggered = true;
		metaverse.popupNodeInfo.OpenFor(this, World.Scoreboard.None, false, "Map/Stats/IntroHelp");
	}

	public override IEnumerator animateUnlocked()
	{
	    Refresh();

        // Only a node that became Playable shakes and rebuilds concepts. The attractor is shown in
        // every case.
        if (nodeState == State.Playable)
		{
			var shaker = transform.GetChild(Child.Thumb).GetComponent<ShakeIt>();
            if (shaker)
                shaker.StartShaking(0);

            metaverse.RebuildConcepts();
		}
		ForceShowAttractor();
		yield break;
	}

	public void LoadLevel()
	{
		metaverse.PlayPuzzle(this);
	}

	#endregion
}
