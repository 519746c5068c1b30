/*
 * Drives the scrollable, zoomable world map screen: when shown it focuses the view on a gate or
 * level, turns pinch, wheel and tap input into a zoom target, and each frame springs the content
 * toward a seek location while easing its scale toward that target around a fixed focal point. A
 * static instance gives other map code pooled selectors, purchase badges and attractors, and the
 * ZoomTo and PlayPuzzle entry points. OnEnable turns input off and starts delayedSetup, which
 * picks the focus and later turns input back on. When returning from a solved level, delayedSetup
 * instead plays the reveal sequence that unlocks dependent nodes and celebrates finished worlds.
 * Update gates queued overlays and the wandering blowfish, and it and OnContentMoved move the
 * starfield and floaters for parallax.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using RectExtensions;
using VectorExtensions;
using TransformExtensions;
using System;

#pragma warning disable 0618

[DisallowMultipleComponent]
public class UIScreenMetaverse : UIScreen, IPointerDownHandler, IPointerUpHandler
{
	// Singleton //
	public static UIScreenMetaverse instance { get; private set; }

	// Inspector //
	public LevelManager levelManager;
	public UIScreenManager screenManager;
	public LevelAsset levelStartGame;
	public Transform contentContainer;
	public RectMask2D maskToEnable;
	public UIMapContainer[] containers;
	public float floaterParallax = 0.7f;
	public Transform concepts;
	public Transform gates;
	public Transform attractors;
	public GameObject prefabAttractor;
	public GameObject prefabSelector;
	public GameObject prefabF2PBuy;
	[FormerlySerializedAs("loadingOverlay")]
	public UIMapLoader overlayLoading;
	public Animator animFirstPlayFlyBy;
	public TicketCounter ticketCounter;
	public InfinityCounter infinityCounter;
	public TextMeshProUGUI textProblem;
	[FormerlySerializedAs("popupMessageOverlay")]
	public GameObject overlayPopupMessage;
	[FormerlySerializedAs("profileChangedOverlay")]
	public GameObject overlayProfileChanged;
	public GameObject overlayIapFullGame;
	public UIReviewPrompt overlayReviewPrompt;
	public GameObject buttonSettings;
	public GameObject buttonMenu;
	public ParticleStarfield starfield;
	public ParticleFloaters floaters;
	[Fabric.FabricEvent]
	public string soundOnWorldWin;

	[Header("Blowfish")]
	public AI_Blowfish blowfish;
	public UIFishTracker fishTracker;
	public LevelAsset winForBlowfish;

	[Header("Puzzle Nodes")]
	[Fabric.FabricEvent] public string soundOnPuzzlePlay;
	[Fabric.FabricEvent] public string soundOnPuzzleHighlight;
	[Fabric.FabricEvent] public string soundOnPuzzleActivate;
	[Fabric.FabricEvent] public string soundOnPuzzleSolved;
	[Fabric.FabricEvent] public string soundCollectToken;
	public MissileSeeking missileToken;
	public Color colorPuzzleFrameNormal = new Color(0, 0, 0, 96f/255f);
	public Color colorPuzzleFrameActive = new Color(0, 0, 0, 220f/255f);
	/// <summary>
	/// Ticket price of one puzzle; BuyPuzzle spends it and AttachF2PBuy shows it on each badge. It
	/// is held in the anti-cheat integer type.
	/// </summary>
	public ObscuredInt ticketsPerPuzzle = 5;
	public UIMapStatsPopup popupNodeInfo;

	[Header("Zooming")]
	public float seekDamping = 0.23f;
	public float seekFreq = 25.132742f; // hz = 4 = 8pi
	[Range(0, 1)]
	public float zoomOutFactor = 0.5f;
	[Range(0.5f, 2)]
	public float zoomInFactor = 1;
	public Image imageZoomBtnIcon;
	public Sprite zoomInGraphic;
	public Sprite zoomOutGraphic;
	[Range(0, 1)]
	public float zoomDamping = 0.99f;
	/// <summary>
	/// A pointer release counts as a tap-to-zoom only when held for less than this many seconds.
	/// </summary>
	public float minSecTapToZoom = 0.1f;
	/// <summary>
	/// Radius, in content-local units around the content rect's center, that tapped zoom points are
	/// clamped to.
	/// </summary>
	public float contentBoundaryRadius = 4500;
	[Header("Demo Stuff")]
	public GameObject canvasNewGame;
	public GameObject messageNewGame;
	/// <summary>
	/// Demo mode switches to canvasNewGame after twice this many seconds with no mouse movement.
	/// </summary>
	public float showAfterInactivityTime = 5;

	// State //
	public bool isZoomedOut {
		// Reads the current zoom, not the target, so the state flips only once the animation
		// crosses the midpoint.
		get {
			var midpt = Mathf.Lerp(zoomInFactor, zoomOutFactor, 0.5f);
			return zoomLevelNow < midpt;
		}
	}
	/// <summary>
	/// Size of one content unit on screen: map zoom times the canvas scale ratio.
	/// </summary>
	public float contentToWorldScale { get { return zoomLevelNow * screenScaleFactor; } }
	public bool isInitialized { get { return initialized; }}
	private bool isIntroSceneActive
	{
		get {
			// True only while a scene named Intro is loaded; the map and its overlays are held
			// until it goes away.
			var sc = SceneManager.GetSceneByName("Intro");
			return (sc.IsValid() && sc.isLoaded);
		}
	}
	/// <summary>
	/// While true, the next delayedSetup picks a new focus target instead of keeping the previous
	/// view.
	/// </summary>
	private bool setFocusOnEnable = true;

	// Optimization & Utilities //
	private ObjectPool poolAttractors;
	private ObjectPool poolF2PBuy;
	private ObjectPool poolSelectors;
	/// <summary>
	/// Zero means not yet captured; AttachAttractor records the prefab scale from the first pooled
	/// instance.
	/// </summary>
	private Vector3 scaleAttractorDefault = Vector3.zero;
	/// <summary>
	/// Canvas groups of every container, plus concepts and gates; they stop catching raycasts while
	/// zoomed out.
	/// </summary>
	private CanvasGroup[] groups;
	private Camera cameraMain;
	private Canvas canvas;

	// Resources //
	private Profile profileInit = null;

	// Control //
	private float timePointerDown = 0;
	private Vector2 posPointerDown;
	private Vector2 zoomFocalPoint;
	/// <summary>
	/// Time scale for the seek spring; ZoomTo can pass values such as 0.3 for slower pans, and
	/// reaching the target resets it to 1.
	/// </summary>
	private float seekFactor = 1;
	/// <summary>
	/// Finger distance in the previous pinch frame; zero marks the first frame of a pinch, so no
	/// zoom is worked out from stale data.
	/// </summary>
	private float touchDeltaMagPrev = 0;
	private Vector2 touchAtPrev;
	private bool seekingLocation = false;
	private Vector2 locationToSeek;
	/// <summary>
	/// Spring velocities for the x and y seek axes, carried across frames by reference.
	/// </summary>
	private float vx;
	private float vy;
	/// <summary>
	/// zoomLevelNow is the content scale applied this frame; zoomLevelTarget is where input and
	/// ZoomTo want it to be, and Update eases one toward the other.
	/// </summary>
	private float zoomLevelNow = 1;
	private float zoomLevelTarget = 1;
	/// <summary>
	/// Smoothed mouse wheel input; it halves each frame after scrolling stops.
	/// </summary>
	private float wheelChange = 0;
	private ScrollRectMap scrollRect;
	/// <summary>
	/// World position of the content at the last OnContentMoved, used to turn scroll changes into
	/// parallax offsets.
	/// </summary>
	private Vector2 posContentPrev = Vector2.zero;
	/// <summary>
	/// World of the container nearest the camera last frame; a change clears the blowfish target.
	/// </summary>
	private World worldPrev;
	private UIMapContainer activeContainer;
	/// <summary>
	/// Holds at most one overlay; Update fades it in once no other overlay is showing, then clears
	/// it.
	/// </summary>
	private GameObject overlayToShow;
	private VelocityBasedAudio contentScrollAudio;
	/// <summary>
	/// Blowfish movement scale taken from the scene object, before zoom and screen scaling are
	/// applied.
	/// </summary>
	private float blowfishMovementScale = 1;
	/// <summary>
	/// Counts the dependent nodes that triggered a zoom in activateDependentNodes; zero tells
	/// animatePuzzleSolved to pick a hot spot itself.
	/// </summary>
	private int countNodeActivations;
	private bool cheaterDetected = false;
	private bool shownSystemZoomWarning = false;
	private bool shouldActivateBlowfish = false;
	private bool isIntroFlyByActive = false;
	private bool isFirstExperience = false;
	/// <summary>
	/// Set for two frames at the start of the fly-by, so the jump in content position does not push
	/// the starfield.
	/// </summary>
	private bool ignoreContentMovedEvent = false;
	[System.NonSerialized]
	public bool shouldRevealNextPuzzles = false;
	private bool initialized = false;
	private List<Transform> possibleTargets = new List<Transform>(8);
	private bool targetReached = false;
	/// <summary>
	/// Time.time at which a reached blowfish target gets replaced.
	/// </summary>
	private float timeToFindNewTarget = 0;
	private Transform targetCurrent = null;
	private float timeOfLastActivity = 0;
	[System.NonSerialized]
	public World.Scoreboard notifyNewHighscore = World.Scoreboard.None; // Used by popupWinStats
	/// <summary>
	/// Last mouse position seen in demo mode; any change counts as activity.
	/// </summary>
	Vector3 mousePosLast = Vector2.zero;
	bool enableGUI = true;

	/// <summary>
	/// Builds three pools of 32 objects each, caches components and subscribes to scroll and
	/// cloud-profile events. It reads containers[0], so at least one container must be assigned.
	/// groups holds containers.Length + 2 entries, with concepts and gates appended after the loop:
	/// with three containers, slots 0-2 hold the containers, 3 holds concepts and 4 holds gates.
	/// </summary>
	void Awake()
	{
		instance = this;
		this.initialized = false;
		this.worldPrev = null;
		this.poolAttractors = new ObjectPool(this.prefabAttractor, 32);
		this.poolSelectors = new ObjectPool(this.prefabSelector, 32);
		this.poolF2PBuy = new ObjectPool(this.prefabF2PBuy, 32);
		this.canvas = GetComponentInParent<Canvas>();
		this.scrollRect = GetComponent<ScrollRectMap>();
		this.scrollRect.onValueChanged.AddListener(OnContentMoved);
		this.activeContainer = containers[0];
		this.contentScrollAudio = contentContainer.GetComponent<VelocityBasedAudio>();
		this.blowfishMovementScale = this.blowfish.movementScale;
		this.groups = new CanvasGroup[containers.Length + 2];
		var i = 0;
		for (; i < containers.Length; ++i)
			groups[i] = containers[i].GetComponent<CanvasGroup>();
		groups[i++] = concepts.GetComponent<CanvasGroup>();
		groups[i++] = gates.GetComponent<CanvasGroup>();
		// Removed only in OnDestroy, so the handler stays attached while the screen is merely
		// disabled.
		Profile.onCloudChange += OnProfileChangedFromCloud;
	}

	void Start()
	{
		// Detection reports to OnCheatDetected, after which PlayPuzzle refuses to start levels.
		ObscuredCheatingDetector.StartDetection(OnCheatDetected);
	}

	/// <summary>
	/// Runs each time the screen is shown. Input stays off until delayedSetup, IntroFlyByComplete
	/// or animatePuzzleSolved turns it back on. The blowfish is hidden here so that Update or this
	/// method can bring it back under the rules below.
	/// </summary>
	void OnEnable()
	{
		screenManager.EnableInput(false);
		starfield.gameObject.SetActive(false);
		// This starts before the profile check below, but delayedSetup yields a frame before
		// reading setFocusOnEnable, so it sees the value set here.
		StartCoroutine(delayedSetup(this.levelManager.returningFromGame));
		ResetGUIState();

		this.contentScrollAudio.enabled = false;

		// A failed genuineness check is handled the same way as detected cheating.
		if (Application.genuineCheckAvailable && !Application.genuine)
			OnCheatDetected();

		this.cameraMain = (canvas) ? canvas.worldCamera : Camera.main;

		// Clear Map UI //
		if ((Profile.current != this.profileInit))
		{
			if (this.profileInit != null) {
				RebuildAll();
			}
			this.profileInit = Profile.current;

			// Default Focus for Profile Selection //
			this.setFocusOnEnable = true;
		}

		// Should we show the flyby animation //
		var progress = Profile.current.GetProgress(levelStartGame);
		// True only with a single profile whose start level has no wins; while true,
		// UpdateUIOverlay hides the zoom, settings and counter controls.
		this.isFirstExperience = ((Profile.countProfiles == 1) && (progress == null || progress.wins == 0));

		bool watchFly = false;
		// The fly-by runs only when the start level has no progress record; IntroFlyByComplete
		// creates that record, so the fly-by does not start again.
		if (animFirstPlayFlyBy && progress == null && !watchFly)
			StartCoroutine(IntroFlyByBegin());

		// Coming back from a level without a refocus starts at zoom 2.5 and eases out to 1.
		if (levelManager.returningFromGame && !setFocusOnEnable) {
			animateZoomOut();
		}

		// Special case for blowfish quests //
		this.shouldActivateBlowfish = false;
		// The blowfish appears once winForBlowfish has at least one win. Before setup has
		// finished, Update places it at a random screen edge facing the center; after setup it is
		// switched on where it is.
		if (winForBlowfish) {
			this.blowfish.gameObject.SetActive(false);
			var progressBlowfish = Profile.current.GetProgress(winForBlowfish);
			this.shouldActivateBlowfish = (progressBlowfish != null) && (progressBlowfish.wins > 0);
			if (initialized && shouldActivateBlowfish) {
				blowfish.gameObject.SetActive(true);
				shouldActivateBlowfish = false;
			}
		}
	}
	void OnDisable()
	{
		UIDoubleTicketsNotifier.Hide();
	}
	void OnDestroy()
	{
		Profile.onCloudChange -= OnProfileChangedFromCloud;
	}

	/// <summary>
	/// Prepares the map for the fly-by animation: input and elastic bounds are turned off, and the
	/// content shrinks to near zero so nothing shows before the animator takes over. If the intro
	/// scene is loaded it waits for that scene's fade-out, then resets zoom and seek state and
	/// turns on the animator object.
	/// </summary>
	IEnumerator IntroFlyByBegin()
	{
		EnableElasticFence(false);
		isIntroFlyByActive = true;
		setFocusOnEnable = false;
		screenManager.EnableInput(false);
		contentContainer.localScale = .0001f * Vector3.one;

		if (this.isIntroSceneActive) {
			// Suspend fly-by until intro scene has faded out //
			while (!MainMenuLoader.fadeOutHasStarted)
				yield return null;
		}

		seekFactor = zoomLevelNow = zoomLevelTarget = 1f;
		seekingLocation = false;
		animFirstPlayFlyBy.gameObject.SetActive(true);
		ignoreContentMovedEvent = true;
		// Content moves during these two frames are not passed on to the starfield or floaters.
		yield return null;
		yield return null;
		ignoreContentMovedEvent = false;
	}
	/// <summary>
	/// Ends the fly-by: restores bounds, input and scroll audio, and creates progress for the start
	/// level, which stops OnEnable from starting the fly-by again.
	/// </summary>
	public void IntroFlyByComplete()
	{
		EnableElasticFence(true);
		animFirstPlayFlyBy.gameObject.SetActive(false);
		isIntroFlyByActive = false;
		screenManager.EnableInput(true);
		this.contentScrollAudio.enabled = true;

		Profile.current.GetProgressOrInitialize(levelStartGame);
	}

	/// <summary>
	/// Waits one frame, then starts the starfield. It either chooses a focus or, when returning
	/// with a solved puzzle to reveal, starts the reveal sequence. After timeInputDelay real
	/// seconds and any main menu fade, it turns input back on, allowing popups only when
	/// returningFromGame. While the fly-by or the reveal runs, input is left to IntroFlyByComplete
	/// or animatePuzzleSolved. initialized is set last in every case.
	/// </summary>
	IEnumerator delayedSetup(bool returningFromGame)
	{
		yield return null;

		// The starfield gets the same canvas scale ratio through this callback.
		starfield.callbackCustomScreenScale = CalculateScreenScaleFactor;
		starfield.gameObject.SetActive(true);

		// Baseline for OnContentMoved, so the first scroll event does not report the distance from
		// a stale position.
		this.posContentPrev = contentContainer.transform.position;
		bool allowInteraction = !isIntroFlyByActive;

		if (setFocusOnEnable)
		{
			// Check for unlockable gate //
			UIMapNodeGate gate = FindUnlockableGate();
			// An unlockable gate takes priority. Next comes the last played level, then the start
			// level. If the node for that level is not found, the first container with a hot node
			// gives the focus.
			if (gate) {
				ZoomTo(gate.center, true);
			} else {
				var defaultLevel = (Profile.current.levelLastPlayed) ? Profile.current.levelLastPlayed : levelStartGame;
				// ZoomTo returns false when no node shows the level, which sends the search on to
				// the containers' hot nodes.
				if (defaultLevel && !ZoomTo(defaultLevel, true)) {
					for (int i = 0; i < containers.Length; ++i) {
						var node = containers[i].FindFirstHotNode() as UIMapNodePuzzle;
						if (node != null) {
							ZoomTo(node.puzzle, true);
							break;
						}
					}
				}
			}

			this.setFocusOnEnable = false;
			// The snap moved the content, so the baseline is reset to keep that jump out of the
			// parallax.
			this.posContentPrev = contentContainer.transform.position;
		}
		else
		{
			// Check if returning from a level //
			if (returningFromGame && shouldRevealNextPuzzles) {
				onPuzzleSolved();
				allowInteraction = false;
			}
		}

		this.contentScrollAudio.enabled = !isIntroFlyByActive;

		// Real time, so Time.timeScale does not affect the wait.
		yield return new WaitForSecondsRealtime(timeInputDelay);

		if (allowInteraction) {
			while (MainMenuLoader.wasActive && !MainMenuLoader.fadeOutHasStarted)
				yield return null;

			ResumeInteractiveState(returningFromGame);
		}
		this.initialized = true;
	}

	/// <summary>
	/// Real seconds delayedSetup waits before turning input back on.
	/// </summary>
	public float timeInputDelay = 0.30f;
	/// <summary>
	/// Turns input back on and, only when allowPopups is true and no overlay is queued, may queue
	/// one popup for Update. If an ad ended less than 10 s ago, the full-game purchase overlay is
	/// queued once countAdsWatched reaches the remote setting (default 2) and ProfileGlobal agrees
	/// to the offer. Otherwise, for players past the tutorial, the review prompt comes first.
	/// Failing that, the system zoom warning fades in once per screen instance, if the achievement
	/// notifier was idle and the device reports system zoom.
	/// </summary>
	void ResumeInteractiveState(bool allowPopups = false)
	{
		screenManager.EnableInput(true);

		if (!allowPopups || (this.overlayToShow != null)) {
			return;
		}

		if (Singleton<AdManager>.Instance.timeSinceLastAd < 10f) {
			// query remote settings //
			int minAdsBeforeOffer = UnityEngine.RemoteSettings.GetInt("iap_AdCountToShow_full_game", 2);

			// Did we watch a whole batch of ads //
			var adsWatched = Singleton<AdManager>.Instance.countAdsWatched;
			var product = overlayIapFullGame ? overlayIapFullGame.GetComponentInChildren<UIPopupIAP>().product : null;
			if (adsWatched >= minAdsBeforeOffer && ProfileGlobal.instance.ShouldOffer(product, 3f)) {
				this.overlayToShow = overlayIapFullGame;
			}
		} else if (Profile.current.isTutorialPassed) {
			if (overlayReviewPrompt != null && overlayReviewPrompt.PossiblyShow()) {
				this.overlayToShow = overlayReviewPrompt.gameObject;
			} else if (!shownSystemZoomWarning && !UIAchievementNotifier.instance.WasRecentlyActive(3) && DeviceRegulator.checkForSystemZoomEnabled()) {
				overlayPopupMessage.GetComponent<UIFader>().fadeIn();
				shownSystemZoomWarning = true;
			}
		}
	}

	/// <summary>
	/// Input, blowfish spawning and queued overlays run only while no overlay is showing; container
	/// tracking, seeking, zoom easing and blowfish steering run every frame. Seeking runs before
	/// zooming, so the focal point it sets is used by the zoom step in the same frame.
	/// </summary>
	void Update()
	{
		if (!AreOverlaysShowing()) {
			HandlePinchZoom();
			HandleWheelZoom();
			HandleDemoStuff();
			NotificationManager.HandlePendingLaunchNotification();

			if (shouldActivateBlowfish)
			{
				var rcScreen = ScreenAspectManager.screenRectWorld;
				var pos = rcScreen.RandomOnEdge();
				blowfish.transform.position = new Vector3(pos.x, pos.y, blowfish.transform.position.z);
				blowfish.transform.rotation = Quaternion.FromToRotation(blowfish.forwardVector, (rcScreen.center - pos));
				blowfish.gameObject.SetActive(true);
				shouldActivateBlowfish = false;
			}

			if (overlayToShow)
			{
				overlayToShow.GetComponent<UIFader>().fadeTo(1);
				this.overlayToShow = null;
			}
		}

		UpdateUIOverlay();

		// Check which container has the most center screen or default to last known container //
		World worldNow = null;
		// Picks a container whose rect center is within 1000 local units of the camera (squared
		// distance under 1,000,000). If several qualify, the last one in the array wins; if none
		// do, the previous activeContainer is kept.
		for (int i = 0; i < containers.Length; ++i) {
			var cont = containers[i];
			Vector2 pos = cont.transform.InverseTransformPoint(cameraMain.transform.position);
			Vector2 ctr = ((RectTransform)cont.transform).rect.center;
			var dist = pos.DistanceSqTo(ctr);
			if (dist < 100*100*100) {
				worldNow = cont.world;
				this.activeContainer = cont;
			}
		}
		if (worldNow != null && worldNow != this.worldPrev) {
			this.worldPrev = worldNow;
			this.targetCurrent = null;
		}

		// Pan to location //
		var rtContent = scrollRect.content;
		// Seeking moves the content so that locationToSeek, a content-local point, lands on the
		// parent's origin. For example, point (200, 0) at scale 0.5 needs local position (-100,
		// 0). Each axis has its own spring and moves through MoveContent.
		if (this.seekingLocation)
		{
			this.scrollRect.StopMovement();

			var posNeed = new Vector2(-locationToSeek.x * rtContent.localScale.x, -locationToSeek.y * rtContent.localScale.y);
			var offsetSeek = posNeed - (Vector2)rtContent.localPosition;
			var newPosX = AnimationUtils.Spring(rtContent.localPosition.x, ref vx, posNeed.x, seekDamping, seekFreq, Time.deltaTime * seekFactor);
			var newPosY = AnimationUtils.Spring(rtContent.localPosition.y, ref vy, posNeed.y, seekDamping, seekFreq, Time.deltaTime * seekFactor);
			scrollRect.MoveContent(new Vector2(newPosX - rtContent.localPosition.x, newPosY - rtContent.localPosition.y));

			// Zooming then holds the sought point fixed, so a zoom during a seek stays centered on
			// the destination.
			zoomFocalPoint = rtContent.TransformPoint(locationToSeek);

			// The seek ends once the squared remaining offset is under 0.004; until then elastic
			// bounds are off, so the ScrollRect does not pull against the spring.
			if (offsetSeek.sqrMagnitude < 0.004f) {
				this.seekingLocation = false;
				this.seekFactor = 1;
				this.EnableElasticFence(true);
			} else {
				this.EnableElasticFence(false);
			}
		}

		// Process zoom //
		if (zoomLevelTarget != zoomLevelNow)
		{
			float diff = zoomLevelTarget - zoomLevelNow;
			// Snaps when within 0.001 of the target to avoid endless tiny steps.
			if (Mathf.Abs(diff) < 0.001f) {
				zoomLevelNow = zoomLevelTarget;
				diff = 0;
			}

			// During a pinch the scroll rect is not horizontal and the zoom is applied in one
			// step. Otherwise it eases, with deltaTime capped at 1/30 s so that a long frame
			// cannot overshoot.
			bool animZoom = !scrollRect.horizontal;
			float deltaTime = Mathf.Min(1.0f/30f, Time.deltaTime);
			zoomLevelNow = zoomLevelNow + ((animZoom) ? diff : diff * (1f - zoomDamping) * deltaTime * 30);

			// Measures the focal point in content space before and after rescaling and moves the
			// content by the difference, so the focal point stays put on screen. The starfield
			// gets the same shift, and the floaters get it scaled by floaterParallax (0.7 by
			// default).
			var posWorld = (Vector3)zoomFocalPoint;
			var posBefore = rtContent.InverseTransformPoint(posWorld);
			rtContent.localScale = new Vector3(zoomLevelNow, zoomLevelNow, zoomLevelNow);
			var posAfter = rtContent.InverseTransformPoint(posWorld);
			var offset = posBefore - posAfter;
			var offsetWorld = rtContent.TransformVector(offset);
			scrollRect.MoveContent(-rtContent.parent.InverseTransformVector(offsetWorld));
			starfield.AddOffset(offsetWorld);
			floaters.AddOffset(offsetWorld * floaterParallax);
		}

		ManageBlowfish();
	}

	/// <summary>
	/// Clearing targetReached makes ManageBlowfish wait for the fish to go idle before timing the
	/// next choice.
	/// </summary>
	public void SetBlowfishTarget(Transform xfm)
	{
		targetCurrent = xfm;
		targetReached = false;
		blowfish.notifyOfNewTarget(xfm.position);
	}
	/// <summary>
	/// Steers an active blowfish between targets. A new target is chosen when none is set, or when
	/// a reached target's 4 to 8 second wait has run out. Candidates are every active attractor
	/// plus one node from the active container. Up to 10 random draws stop at the first active node
	/// that overlaps the screen; otherwise the last node drawn is used. Speed is scaled by zoom and
	/// screen ratio so the fish keeps pace with the map, and the tracker shows only when zoomed in.
	/// </summary>
	void ManageBlowfish()
	{
		if (this.blowfish == null || !this.blowfish.gameObject.activeSelf) {
			return;
		}
		var time = Time.time;
		if ((targetReached && time >= timeToFindNewTarget) || (targetCurrent == null)) { // Time to forge a new bond?
			possibleTargets.Clear();
			var rc = ScreenAspectManager.screenRectWorld;
			for (int i = 0; i < attractors.childCount; ++i) {
				var rt = attractors.GetChild(i) as RectTransform;
				if (rt && rt.gameObject.activeSelf) {
					possibleTargets.Add(rt);
				}
			}
			if (activeContainer != null) {
				RectTransform rtChoice = null;
				for (int i = 0; i < 10; ++i) {
					var rtNode = activeContainer.GetRandomNode();
					if ((rtNode != null)) {
						rtChoice = rtNode.transform as RectTransform;
						var rtNodeScreen = rtChoice.GetRectInSpace(null);
						if (rc.Overlaps(rtNodeScreen) && (rtNode.isActive)) {
							break;
						}
					}
				}
				possibleTargets.Add(rtChoice);
			}
			SetBlowfishTarget(possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)]);
		}
		// The fish going idle counts as reaching the target, and the wait timer starts then.
		if (blowfish.isIdleActive && !targetReached) {
			targetReached = true;
			this.timeToFindNewTarget = time + UnityEngine.Random.Range(4f, 8f);
		}

		blowfish.targetToTrack = targetCurrent.position;
		blowfish.movementScale = blowfishMovementScale * zoomLevelNow * screenScaleFactor;

		if (fishTracker) {
			fishTracker.gameObject.SetActive(!this.isZoomedOut);
		}
	}

	float screenScaleFactor { get { return CalculateScreenScaleFactor(); } }
	/// <summary>
	/// Returns 1 without a canvas; otherwise it returns the canvas x scale divided by a fixed
	/// reference scale, so the ratio grows with the canvas scale.
	/// </summary>
	float CalculateScreenScaleFactor()
	{
		if (canvas == null) {
			return 1;
		}
		var scaleScreenLocal = canvas.transform.localScale.x;
		var scaleNaturalScale = scaleScreenLocal / 0.0053033f;

		return (scaleNaturalScale / 1);
	}

	/// <summary>
	/// Turns each scroll change into a world-space offset for the background layers. While
	/// ignoreContentMovedEvent is set, the baseline still updates but no offset is applied.
	/// </summary>
	void OnContentMoved(Vector2 value)
	{
		var posCtNow = (Vector2)contentContainer.transform.position;
		var offset = (this.ignoreContentMovedEvent) ? Vector2.zero : posCtNow - posContentPrev;
		this.posContentPrev = posCtNow;
		starfield.AddOffset(offset);
		floaters.AddOffset(offset * floaterParallax);
	}

	/// <summary>
	/// Cancel opens canvasNewGame when no overlay is showing. Outside demo mode this only hides
	/// messageNewGame. In demo mode, mouse movement resets an inactivity clock; after twice
	/// showAfterInactivityTime (10 s with the default 5) without movement, the new-game canvas
	/// opens over the map.
	/// </summary>
	void HandleDemoStuff()
	{
		bool anyOverlays = !AreOverlaysShowing();

		if ((this.canvasNewGame != null) && Input.GetButtonDown("Cancel") && anyOverlays) {
			screenManager.SwitchToScreenOverlapped(canvasNewGame);
		}

		if (!Profile.current.demoMode) {
			if (this.messageNewGame != null)
				this.messageNewGame.SetActive(false);
			return;
		}

		// Check for demo screen //
		if (this.messageNewGame != null)
			this.messageNewGame.SetActive(false);

		if (mousePosLast != Input.mousePosition) {
			timeOfLastActivity = Time.time;
			mousePosLast = Input.mousePosition;
		}

		// Show game screen for demo //
		if ((Time.time - timeOfLastActivity) > (showAfterInactivityTime * 2) && !AreOverlaysShowing()) {
			screenManager.SwitchToScreenOverlapped(canvasNewGame);
		}
	}
	/// <summary>
	/// True while the intro scene or the fly-by is active, while any of the three popup overlays is
	/// active, or while any concept's overlay is open. Update skips input and queued overlays in
	/// each of these cases.
	/// </summary>
	bool AreOverlaysShowing()
	{
		if (this.isIntroSceneActive || this.isIntroFlyByActive) {
			return true;
		}
		if (overlayPopupMessage && overlayPopupMessage.activeSelf) {
			return true;
		}
		if (overlayProfileChanged && overlayProfileChanged.activeSelf) {
			return true;
		}
		if (overlayIapFullGame && overlayIapFullGame.activeSelf) {
			return true;
		}
		for (int i = 0; i < concepts.childCount; i++)
		{
			var node = concepts.GetChild(i).GetComponent<UIMapConcept>();
			if (node && node.overlay && node.overlay.gameObject.activeSelf) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// With fewer than two touches, a target past the limits is pulled back in by a lerp with t =
	/// 15 * deltaTime (0.25 at 60 fps), and dragging comes back if a pinch just ended. With two or
	/// more touches, dragging is turned off. The ratio of finger distances between frames then
	/// scales the zoom around the touch midpoint: 200 px to 220 px multiplies the target by 1.1.
	/// The content also pans by how far the midpoint moved in world space.
	/// </summary>
	void HandlePinchZoom()
	{
		var touchCount = Input.touchCount;
		const float tweenSpeed = 15;

		if (touchCount < 2)
		{
			if (zoomLevelTarget < zoomOutFactor) {
				zoomLevelTarget = Mathf.LerpUnclamped(zoomLevelTarget, zoomOutFactor, tweenSpeed*Time.deltaTime);
			} else if (zoomLevelTarget > zoomInFactor) {
				zoomLevelTarget = Mathf.LerpUnclamped(zoomLevelTarget, zoomInFactor, tweenSpeed*Time.deltaTime);
			}

			if (!this.scrollRect.horizontal) {
				scrollRect.vertical = scrollRect.horizontal = true;
				scrollRect.resetDrag = false;
				timePointerDown = 0;
				seekingLocation = false;
			}
		}
		else
		{
			// Ensure touch Zooming //
			var touch0 = Input.GetTouch(0);
			var touch1 = Input.GetTouch(1);
			var screenPt = (0.5f) * (touch0.position + touch1.position);
			// The scroll rect is still horizontal only on the first pinch frame, so the baselines
			// are reset here and no zoom happens until the next frame.
			if (this.scrollRect.horizontal) {
				this.touchDeltaMagPrev = 0;
				this.touchAtPrev = screenPt;
			}
			scrollRect.vertical = scrollRect.horizontal = false;
			scrollRect.resetDrag = true;

			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float touchDeltaMag = (touch0.position - touch1.position).magnitude;

			if (touchDeltaMagPrev > 0) {
				var change = touchDeltaMag / touchDeltaMagPrev;
				var posZoom = cameraMain.ScreenToWorldPoint(screenPt);
				ProcessZoom(change, posZoom);
				var posDiff = posZoom - cameraMain.ScreenToWorldPoint(touchAtPrev);
				this.scrollRect.MoveContent(scrollRect.content.parent.InverseTransformVector(posDiff));
			}

			this.touchDeltaMagPrev = touchDeltaMag;
			this.touchAtPrev = screenPt;
		}
	}
	/// <summary>
	/// Wheel input is multiplied by 8 and blended half-way with the previous value, so one notch
	/// gives 4, then 2, 1, 0.5 and 0.25 on the frames after. Each value above 0.2 zooms around the
	/// mouse by 1 + value * 0.02, clamped to 0.5..2, for example 1.08 for a value of 4.
	/// </summary>
	void HandleWheelZoom()
	{
		var delta = Input.mouseScrollDelta;
		delta *= 8;
		this.wheelChange = Mathf.Lerp(this.wheelChange, delta.y, 0.5f);
		if (Mathf.Abs(wheelChange) > 0.2f) {
			var posZoom = cameraMain.ScreenToWorldPoint(Input.mousePosition);
			var changeMultiple = Mathf.Clamp(1f + (wheelChange * 0.02f), 0.5f, 2);
			ProcessZoom(changeMultiple, posZoom);
		}
	}
	/// <summary>
	/// Multiplies the zoom target, resisting further zoom once past a limit. Past zoomInFactor, a
	/// zoom-in step is blended toward 1 by how far the target is over: with zoomInFactor 1 and
	/// target 1.5, t is 0.5 and a step of 1.2 becomes 1.1. Below zoomOutFactor the same is measured
	/// over half its value: with zoomOutFactor 0.5 and target 0.4, t is 0.4 and a step of 0.8
	/// becomes 0.88; at 0.25 or less, zooming out stops. Any zoom cancels a running seek.
	/// </summary>
	void ProcessZoom(float changeMultiple, Vector2 originZoomWorld)
	{
		// We've got to reduce our speed if we're scaling to a point //
		if (zoomLevelTarget > zoomInFactor && changeMultiple > 1) {
			var t = Mathf.Clamp01((zoomLevelTarget - zoomInFactor) / (zoomInFactor * 1));
			changeMultiple = Mathf.Lerp(changeMultiple, 1, t);
		}
		if (zoomLevelTarget < zoomOutFactor && changeMultiple < 1) {
			var t = Mathf.Clamp01((zoomOutFactor - zoomLevelTarget) / (zoomOutFactor * 0.5f));
			changeMultiple = Mathf.Lerp(changeMultiple, 1, t);
		}
		zoomLevelTarget *= changeMultiple;
		zoomFocalPoint = originZoomWorld;
		seekingLocation = false;
	}

	/// <summary>
	/// Shows controls only with at most one touch, GUI enabled, and neither the fly-by nor the
	/// first experience active. When zoomed out, the node popup closes and the map groups stop
	/// catching raycasts, so taps reach this screen and zoom in; when zoomed in, the groups catch
	/// them again. The menu button is always hidden here, and the ticket and infinity counters
	/// follow canPlayInfinity.
	/// </summary>
	void UpdateUIOverlay()
	{
		var canAccessUI = (Input.touchCount <= 1) && enableGUI && !isIntroFlyByActive && !isFirstExperience;

		if (imageZoomBtnIcon != null)
		{
			var zoomButton = imageZoomBtnIcon.transform.parent.gameObject;
			if (isZoomedOut) {
				if (zoomInGraphic)
					imageZoomBtnIcon.sprite = zoomInGraphic;
				zoomButton.SetActive(canAccessUI && (zoomInGraphic != null));
				popupNodeInfo.Close();
				foreach (var group in groups) {
					group.blocksRaycasts = false;
				}
			} else {
				imageZoomBtnIcon.sprite = zoomOutGraphic;
				zoomButton.SetActive(canAccessUI && (zoomOutGraphic != null));
				foreach (var group in groups) {
					group.blocksRaycasts = true;
				}
			}
		}

		if (buttonSettings) {
			buttonSettings.SetActive(canAccessUI && true);
		}
		if (buttonMenu) {
			buttonMenu.SetActive(false);
		}

		// Ticket Counter & Infinity//
		bool showInfinityStuff = Profile.current.canPlayInfinity && canAccessUI;
		if (infinityCounter) {
			infinityCounter.gameObject.SetActive(showInfinityStuff);
		}
		if (ticketCounter) {
			ticketCounter.gameObject.SetActive(showInfinityStuff);
		}
	}

	/// <summary>
	/// Switches the target between the two zoom limits around the camera position, which is the
	/// screen center, and stops any seek.
	/// </summary>
	public void ToggleZoom()
	{
		var midpt = Mathf.Lerp(zoomOutFactor, zoomInFactor, 0.5f);
		if (this.zoomLevelTarget > midpt)
			zoomLevelTarget = zoomOutFactor;
		else
			zoomLevelTarget = zoomInFactor;

		zoomFocalPoint = cameraMain.transform.position;

		seekingLocation = false;
	}

	/// <summary>
	/// Asks for a refocus: runs OnEnable at once when the screen is active; otherwise the flag
	/// takes effect on the next enable.
	/// </summary>
	public void FocusOnLastPlayed()
	{
		setFocusOnEnable = true;
		if (enabled && gameObject.activeInHierarchy)
			OnEnable();
	}

	/// <summary>
	/// Records time and position for tap detection in OnPointerUp; any press cancels a seek and
	/// closes the node popup.
	/// </summary>
	public void OnPointerDown(PointerEventData data)
	{
		timePointerDown = Time.time;
		this.posPointerDown = data.position;
		this.seekingLocation = false;
		this.popupNodeInfo.Close();
	}
	public void OnPointerUp(PointerEventData data)
	{
		if (data == null) {
			return;
		}
		var distDrag = Vector2.Distance(posPointerDown, data.position);

		if (EventSystem.current == null) {
			return;
		}

		var dragThresh = EventSystem.current.pixelDragThreshold;
		// A quick tap on the zoomed-out map (shorter than minSecTapToZoom and within the
		// EventSystem drag threshold) zooms in on that point, clamped to the content circle.
		if (isZoomedOut && (Time.time - timePointerDown < minSecTapToZoom) && distDrag < dragThresh)
		{
			if (data.pressEventCamera == null) {
				return;
			}
			var posWorld = data.pressEventCamera.ScreenToWorldPoint(data.position);
			posWorld = ClipWorldPointToMetaverse(posWorld);
			ZoomTo(posWorld);
		}
	}

	/// <summary>
	/// Clamps a world point, in content space, to a circle of radius contentBoundaryRadius around
	/// the content rect's center. With radius 4500, a point 9000 units out is scaled by 0.5 onto
	/// the edge.
	/// </summary>
	private Vector3 ClipWorldPointToMetaverse(Vector3 posWorld)
	{
		var rtLocal = contentContainer as RectTransform;
		var posLocal = (Vector2)contentContainer.InverseTransformPoint(posWorld);
		posLocal -= rtLocal.rect.center;

		var distance = posLocal.magnitude;
		if (distance < this.contentBoundaryRadius)
			return posWorld;
		
		posLocal *= (this.contentBoundaryRadius / distance);
		posLocal += rtLocal.rect.center;
		return contentContainer.TransformPoint(posLocal);
	}

	/// <summary>
	/// With snap, the content is placed at once so the point sits at the parent's origin, and
	/// movement stops; without snap, Update springs it there.
	/// </summary>
	public void CenterOn(Vector2 posWorld, bool snap = false)
	{
		var posLocal = contentContainer.InverseTransformPoint(posWorld);

		if (snap)
		{
			var newPt = new Vector3(-posLocal.x * contentContainer.localScale.x, -posLocal.y * contentContainer.localScale.y, 0);
			contentContainer.localPosition = newPt;
			this.seekingLocation = false;
			this.scrollRect.StopMovement();
		}
		else
		{
			this.locationToSeek = posLocal;
			this.seekingLocation = true;
		}
	}

	/// <summary>
	/// Every ZoomTo overload ends here: center on the point, aim at zoomInFactor around the camera,
	/// and use factor as the seek time scale.
	/// </summary>
	public void ZoomTo(Vector2 posWorld, bool snap = false, float factor = 1)
	{
		CenterOn(posWorld, snap);
		this.zoomLevelTarget = zoomInFactor;
		this.zoomFocalPoint = cameraMain.transform.position;
		this.seekFactor = factor;
		this.EnableElasticFence(true);
	}

	/// <summary>
	/// Returns false and changes nothing when no map node shows the level. Otherwise it also stores
	/// the level as last played, saving the profile only when that value changed.
	/// </summary>
	public bool ZoomTo(LevelAsset puzzle, bool snap = false, float factor = 1)
	{
		var node = this.FindNodeFor(puzzle);
		if (node) {
			ZoomTo(node.center, snap, factor);
			if (Profile.current.levelLastPlayed != puzzle) {
				Profile.current.levelLastPlayed = puzzle;
				Profile.current.Save(false);
			}
		}
		return (node != null);
	}

	/// <summary>
	/// Does nothing when no container shows the world; otherwise it zooms to the center of that
	/// container's rect.
	/// </summary>
	public void ZoomTo(World world, bool snap = false, float factor = 1)
	{
		UIMapContainer container = null;
		for (int i = 0; i < containers.Length; ++i) {
			if (containers[i].world == world) {
				container = containers[i];
				break;
			}
		}

		if (container)
		{
			var rt = container.transform as RectTransform;
			ZoomTo(rt.TransformPoint(rt.rect.center), snap, factor);
		}
	}

	/// <summary>
	/// Starts zoomed in past the limit and eases out to 1; used when coming back from a game.
	/// </summary>
	public void animateZoomOut()
	{
		this.zoomLevelNow = 2.5f;
		this.zoomLevelTarget = 1f;
	}

	/// <summary>
	/// Elastic keeps the content within bounds; Unrestricted lets seeks and the fly-by move it
	/// freely. The mode is assigned only when it changes.
	/// </summary>
	public void EnableElasticFence(bool en)
	{
		var rtAlter = en ? ScrollRect.MovementType.Elastic : ScrollRect.MovementType.Unrestricted;
		if (scrollRect.movementType != rtAlter) {
			scrollRect.movementType = rtAlter;
		}
	}

	/// <summary>
	/// Queues one overlay for Update; returns false and ignores the request while another overlay
	/// is still waiting.
	/// </summary>
	public bool ShowOverlay(GameObject overlay)
	{
		if (this.overlayToShow != null) {
			return false;
		}
		this.overlayToShow = overlay;
		return true;
	}

	/// <summary>
	/// Puts the screen back into its browsing state on each enable: hides the loader, token
	/// missile, node popup and popup overlay, shows the content, stops scrolling and closes any
	/// open concept overlay.
	/// </summary>
	void ResetGUIState()
	{
		this.overlayLoading.gameObject.SetActive(false);
		this.contentContainer.gameObject.SetActive(true);
		this.missileToken.gameObject.SetActive(false);
		this.popupNodeInfo.gameObject.SetActive(false);
		this.seekingLocation = false;
		scrollRect.StopMovement();
		EnableElasticFence(true);
		if (this.maskToEnable) {
			this.maskToEnable.enabled = true;
		}
		if (overlayPopupMessage) {
			overlayPopupMessage.SetActive(false);
		}
		for (int i = 0; i < concepts.childCount; i++)
		{
			var tx = concepts.GetChild(i);
			if (tx && tx.gameObject) {
				var node = tx.GetComponent<UIMapConcept>();
				if (node && node.overlay && node.overlay.gameObject.activeSelf) {
					node.overlay.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Refreshes the given parts in every container; concepts live outside the containers and are
	/// refreshed only when MapPart.Concepts is in the flags.
	/// </summary>
	public void RebuildAll(MapPart parts = MapPart.All)
	{
		foreach (var cont in containers) {
			cont.Refresh(parts);
		}
		if ((parts & MapPart.Concepts) != 0) {
			RebuildConcepts();
		}
	}
	/// <summary>
	/// Active concepts are refreshed; inactive ones are only switched on.
	/// </summary>
	public void RebuildConcepts()
	{
		foreach (var concept in concepts)
		{
			var tx = (Transform)concept;
			if (tx.gameObject.activeSelf) {
				tx.GetComponent<UIMapConcept>().Refresh();
			} else {
				tx.gameObject.SetActive(true);
			}
		}
	}

	// light refresh when possible //
	public void OnProfileChangedFromCloud(Profile profile)
	{
		// Acts only for the current profile, and only after setup has finished. Clearing
		// profileInit makes the next OnEnable take the new-profile path with a refocus but skip
		// its own rebuild, which needs a non-null profileInit. RebuildAll runs here instead, and
		// the profile-changed overlay is queued.
		if (profile == Profile.current && isInitialized)
		{
			var parent = transform.parent.gameObject;
			parent.gameObject.SetActive(false);
			this.profileInit = null;
			screenManager.SwitchToScreen(parent);
			RebuildAll();

			overlayToShow = overlayProfileChanged;
		}
	}

	/// <summary>
	/// Stays set for the life of this component; both PlayPuzzle overloads return early from then
	/// on.
	/// </summary>
	void OnCheatDetected()
	{
		this.cheaterDetected = true;
		if (textProblem) {
			textProblem.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Plays the sound, locks input, zooms to the node and starts the loader, whose callback
	/// OnOverlayOpaque hides the map content.
	/// </summary>
	public void PlayPuzzle(UIMapNodePuzzle node)
	{
		if (this.cheaterDetected) {
			return;
		}
		Fabric.EventManager.Instance.PostEvent(soundOnPuzzlePlay);
		screenManager.EnableInput(false);
		ZoomTo(node.center);
		overlayLoading.BeginLoading(node, OnOverlayOpaque);
	}

	/// <summary>
	/// Like the node overload, but with no sound and no zoom; the loader is given trackIcon.
	/// </summary>
	public void PlayPuzzle(LevelAsset puzzle, Transform trackIcon)
	{
		if (this.cheaterDetected) {
			return;
		}
		screenManager.EnableInput(false);
		this.overlayLoading.BeginLoading(puzzle, trackIcon, OnOverlayOpaque);
	}

	void OnOverlayOpaque()
	{
		contentContainer.gameObject.SetActive(false);
	}

	/// <summary>
	/// Buys only when the profile holds at least ticketsPerPuzzle tickets. With 5 per puzzle and 7
	/// tickets, progress is marked owned, the counter changes by -5 and the unlock animation plays.
	/// With fewer tickets nothing happens.
	/// </summary>
	public void BuyPuzzle(UIMapNodePuzzle node)
	{
		if (this.ticketsPerPuzzle <= Profile.current.tickets) {
			var progress = Profile.current.GetProgressOrInitialize(node.puzzle);
			progress.owned = true;
			this.ticketCounter.ChangeValue(-this.ticketsPerPuzzle, true, true);
			node.StartCoroutine(node.animateUnlocked());
		} else {
			// Welp, player is broke
		}
	}

	/// <summary>
	/// Takes a pooled selector and parents it to the node, keeping its local layout;
	/// ReleaseSelector gives it back.
	/// </summary>
	public GameObject AttachSelector(UIMapNode node)
	{
		var objSelector = poolSelectors.TakeFrom();
		objSelector.transform.SetParent(node.transform, false);
		return objSelector;
	}

	public void ReleaseSelector(GameObject selector)
	{
		if (poolSelectors != null) {
			this.poolSelectors.GiveBack(selector);
		}
	}

	/// <summary>
	/// Takes a pooled purchase badge; a child named Price, if there is one, shows ticketsPerPuzzle.
	/// </summary>
	public GameObject AttachF2PBuy(UIMapNode node)
	{
		var objF2P = poolF2PBuy.TakeFrom();
		objF2P.transform.SetParent(node.transform, false);
		var priceTrans = objF2P.transform.Find("Price");
		if (priceTrans) {
			priceTrans.GetComponent<TextMeshProUGUI>().SetText("{0}", (float)ticketsPerPuzzle);
		}
		return objF2P;
	}

	public void ReleaseF2PBuy(GameObject f2pBuy)
	{
		if (poolF2PBuy != null) {
			poolF2PBuy.GiveBack(f2pBuy);
		}
	}

	/// <summary>
	/// Attractors go under the attractors transform, not under the node, which is where
	/// ManageBlowfish looks for them. Each is placed at the node's center and scaled from the
	/// prefab scale captured on first use; sortOrder goes to the particle renderer when there is
	/// one.
	/// </summary>
	public GameObject AttachAttractor(UIMapNode node, float scale = 1, int sortOrder = -1)
	{
		var attractor = poolAttractors.TakeFrom();
		if (this.scaleAttractorDefault == Vector3.zero) {
			this.scaleAttractorDefault = attractor.transform.localScale;
		}
		attractor.transform.SetParent(attractors, false);
		attractor.transform.position = node.center;
		attractor.transform.localScale = scaleAttractorDefault * scale;
		var ps = attractor.GetComponent<ParticleSystem>();
		if (ps) {
			var renderer = ps.GetComponent<ParticleSystemRenderer>();
			renderer.sortingOrder = sortOrder;
		}
		return attractor;
	}

	public void ReleaseAttractor(GameObject attractor)
	{
		if (poolAttractors != null) {
			poolAttractors.GiveBack(attractor);
		}
	}

	/// <summary>
	/// Switching them off also removes them from the blowfish's candidate targets.
	/// </summary>
	public void HideAllAttractors()
	{
		foreach (Transform tx in attractors) {
			tx.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the first match in container order, or null.
	/// </summary>
	public UIMapNode FindNodeFor(LevelAsset puzzle)
	{
		foreach (var container in containers) {
			UIMapNodePuzzle node = container.FindNodeFor(puzzle);
			if (node) {
				return node;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first gate, in hierarchy order, whose worldNext is the given world.
	/// </summary>
	public UIMapNodeGate FindGateIntoWorld(World world)
	{
		var gs = gates.GetComponentsInChildren<UIMapNodeGate>();
		for (int i = 0; i < gs.Length; ++i) {
			if (gs[i].worldNext == world) {
				return gs[i];
			}
		}
		return null;
	}

	public World FindPendingWorldUnlocks()
	{
		var gate = FindUnlockableGate();
		return gate ? gate.worldNext : null;
	}

	/// <summary>
	/// Returns the first gate with an unlock pending; when w is given, only gates whose world is w
	/// count.
	/// </summary>
	public UIMapNodeGate FindUnlockableGate(World w = null)
	{
		var gs = gates.GetComponentsInChildren<UIMapNodeGate>();
		for (int i = 0; i < gs.Length; ++i) {
			if (gs[i].isUnlockPending) {
				if (w != null && gs[i].world != w) { // skip if mismatching
					continue;
				}
				return gs[i];
			}
		}
		return null;
	}

	public UIMapContainer FindContainerFor(World world)
	{
		for (int i = 0; i < containers.Length; ++i) {
			if (containers[i].world == world) {
				return containers[i];
			}
		}
		return null;
	}

	public UIMapContainer FindContainerFor(UIMapNode node)
	{
		for (int i = 0; i < containers.Length; ++i) {
			if (containers[i].HasNode(node)) {
				return containers[i];
			}
		}
		return null;
	}

	/// <summary>
	/// True when any container has a node that depends on the level's node.
	/// </summary>
	public bool DoesPathContinue(LevelAsset level)
	{
		var node = FindNodeFor(level);

		for (int i = 0; i < containers.Length; ++i) {
			if (containers[i].FindFirstDependant(node) != null) { // Found a way past current level
				return true;
			}
		}

		return false;
	}

	public void DemoResetGame()
	{
	}

	/// <summary>
	/// Clears shouldRevealNextPuzzles first so the reveal runs once, then animates the last played
	/// level's node if that node is a puzzle node.
	/// </summary>
	void onPuzzleSolved()
	{
		this.shouldRevealNextPuzzles = false;
		var level = Profile.current.levelLastPlayed;
		if (level == null) {
			return;
		}
		var node = FindNodeFor(level) as UIMapNodePuzzle;
		if (node == null) {
			return;
		}
		StartCoroutine(animatePuzzleSolved(node));
	}

	/// <summary>
	/// Reveal sequence after returning from a level, with input off until it ends. On a first
	/// solve, the token flies to the world's progress reward while the node's solved animation
	/// plays. On a repeat solve in an arcade world with a new score, the score popup opens and the
	/// sequence ends; any other repeat solve waits 1 s. A first solve that completes the world
	/// plays the celebration, which ends the sequence for arcade worlds. Then dependents unlock,
	/// and if none of them moved the view, it pans to the next hot spot.
	/// </summary>
	IEnumerator animatePuzzleSolved(UIMapNodePuzzle nodeSolved)
	{
		screenManager.EnableInput(false);
		var container = FindContainerFor(nodeSolved);
		float delayBeforeZoom = 1;
		// Read before animateSolved runs, so a node not yet in the Completed state counts as a
		// first solve.
		bool firstTimeSolved = (nodeSolved.nodeState != UIMapNodePuzzle.State.Completed);
		if (firstTimeSolved) {
			StartCoroutine(animateFlyTokenToProgress(nodeSolved, container));
			yield return nodeSolved.StartCoroutine(nodeSolved.animateSolved(soundOnPuzzleSolved));
		} else {
			if (container.world.isArcadeWorld && notifyNewHighscore != World.Scoreboard.None) {
				yield return new WaitForSeconds(0.5f);
				popupNodeInfo.OpenFor(nodeSolved, notifyNewHighscore, true);
				ResumeInteractiveState(false);
				yield break;
			}
			yield return new WaitForSeconds(1);
			delayBeforeZoom = 0;
		}

		// Celebrate the world being finished //
		if (firstTimeSolved && container.world.complete) {
			yield return StartCoroutine(animateWorldComplete(container));
			delayBeforeZoom = 0;
			if (container.world.isArcadeWorld) {
				ResumeInteractiveState(false);
				yield break;
			}
		}

		this.countNodeActivations = 0;
		yield return StartCoroutine(activateDependentNodes(container, nodeSolved, 0.75f));
		if (countNodeActivations == 0) {
			yield return new WaitForSeconds(delayBeforeZoom);
			ZoomToNextHotSpot(container);
		}
		ResumeInteractiveState(true);
	}

	/// <summary>
	/// In a completed world the target is that world's pending gate; otherwise it is the world's
	/// first hot node. The pan uses seek factor 0.3.
	/// </summary>
	public void ZoomToNextHotSpot(UIMapContainer container)
	{
		if (container == null) {
			return;
		}
		UIMapNode node = null;
		if (container.world.complete) {
			node = FindUnlockableGate(container.world);
		} else {
			node = container.FindFirstHotNode();
		}
		if (node) {
			ZoomTo(node.center, false, 0.3f);
		}
	}

	/// <summary>
	/// Unlocks the dependents of nodeRoot in order. Forks are skipped for zooming unless they are
	/// also prizes. The first puzzle node, or the first non-puzzle node not yet activated, gets a
	/// slow zoom and becomes the blowfish target, and countNodeActivations counts every node that
	/// qualifies. Nodes not yet activated animate one at a time; already activated ones just
	/// refresh. With two new puzzles and delayInitial 0.75: zoom to the first, wait 0.75 s, animate
	/// it, wait 0.325 s, animate the second.
	/// </summary>
	public IEnumerator activateDependentNodes(UIMapContainer container, UIMapNode nodeRoot, float delayInitial)
	{
		List<UIMapNode> nodes = container.FindDependants(nodeRoot);
		float delay = delayInitial;
		int nodesUnlockedCount = nodes.Count;
		for (int i = 0; i < nodesUnlockedCount; ++i)
		{
			var node = nodes[i];
			if (!(node is UIMapNodeFork) || (node is UIMapNodePrize)) {
				var nodePuzzle = node as UIMapNodePuzzle;
				if ((nodePuzzle == null && !node.alreadyActivated) || nodePuzzle != null) {
					this.countNodeActivations++;
					if (countNodeActivations == 1) {
						if (nodePuzzle != null) {
							ZoomTo(nodePuzzle.puzzle, false, 0.3f);
						} else {
							ZoomTo(node.center, false, 0.3f);
						}
						SetBlowfishTarget(node.transform);
					}
				}
			}

			if (!node.alreadyActivated) {
				yield return new WaitForSeconds(delay);
				Fabric.EventManager.Instance.PostEvent(soundOnPuzzleActivate);
				yield return node.StartCoroutine(node.animateUnlocked());
				delay = 0.325f;
			} else {
				node.Refresh();
			}
		}
	}

	/// <summary>
	/// After 0.5 s, dresses the missile as the node's token and sends it from the token to the
	/// container's progress reward.
	/// </summary>
	IEnumerator animateFlyTokenToProgress(UIMapNodePuzzle node, UIMapContainer container)
	{
		yield return new WaitForSeconds(0.5f);
		var token = node.imgToken;
		var imgMissile = missileToken.GetComponent<Image>();
		imgMissile.sprite = token.sprite;
		imgMissile.color = token.color;
		imgMissile.enabled = true;
		missileToken.enabled = true;
		missileToken.colorStart = container.world.tokenColor;
		missileToken.transform.position = token.transform.position;
		missileToken.target = container.rewardProgress.transform;
		missileToken.eventOnReachedTarget += onTokenReachedProgress;
		missileToken.gameObject.SetActive(true);
	}

	/// <summary>
	/// On arrival the image is hidden and the container's gates refresh. The world-win sound plays
	/// only when the world is complete and the reward looked locked before that refresh, which is
	/// the moment it unlocks. The missile object is switched off 0.5 s later.
	/// </summary>
	void onTokenReachedProgress(MissileSeeking missile)
	{
		var img = missile.GetComponent<Image>();
		img.enabled = false;
		var container = missile.target.GetComponentInParent<UIMapContainer>();
		bool wasLocked = container.rewardProgress.isVisiblyLocked;
		container.Refresh(MapPart.Gates);
		Fabric.EventManager.Instance.PostEvent(soundCollectToken);
		if (container.world.complete && wasLocked) {
			Fabric.EventManager.Instance.PostEvent(soundOnWorldWin);
		}
		StartCoroutine(waitForParticlesToDie(missile, 0.5f));
	}

	IEnumerator waitForParticlesToDie(MissileSeeking missile, float delay)
	{
		yield return new WaitForSeconds(delay);
		missile.gameObject.SetActive(false);
	}

	/// <summary>
	/// Zooms to the reward star and waits 2 s, after which arcade worlds open its info popup.
	/// Without a reward star it returns at once.
	/// </summary>
	IEnumerator animateWorldComplete(UIMapContainer container)
	{
		var rewardStar = container.rewardProgress;
		if (rewardStar) {
			ZoomTo(rewardStar.center, false, 0.3f);
			yield return new WaitForSeconds(2);
			if (container.world.isArcadeWorld) {
				popupNodeInfo.OpenFor(rewardStar, World.Scoreboard.None, true);
			}
		}
	}
}
