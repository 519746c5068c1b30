// The Game scene: the GameController with its foam, HUD, toolbox, counters and end screens.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using I2.Loc;
using TMPro;
using static Build;

public static partial class Scenes
{
	// Prefabs are assets: made once, outside every scene, and instantiated by the code.
	static readonly Dictionary<string, GameObject> s_GamePrefabs = new Dictionary<string, GameObject>();

	/// <summary>
	/// Builds the Game scene in dependency order. Cached prefabs and marker parts come first, then
	/// cameras, the world, the controller with its managers and the overlay screens. The two HUDs
	/// come after the screens because each HUD's attributes bar points at the offer screen. The
	/// toolbox and counters follow, then settings and the developer tools. The pause panel is kept
	/// in a variable so the Settings button can join it at the end.
	/// </summary>
	static void Game()
	{
		// ---- small makers ----
		Image Pic(string name, Transform parent) {
			// An image with a placeholder sprite named after the element. It is not a raycast
			// target, so taps reach what lies beneath.
			var i = Ui<Image>(name, parent);
			i.sprite = Sprite(name);
			i.raycastTarget = false;
			return i;
		}
		Button Btn(string name, Transform parent, UnityAction onClick, float ax, float ay, float x, float y, float w = 240, float h = 120) {
			// A button with a label child named "Text", placed as At places it, 240 by 120 unless
			// a size is given. Its sprite is named after the button.
			var b = Button(name, parent, onClick, false, "Text", ax, ay, x, y, w, h);
			b.GetComponent<Image>().sprite = Sprite(name);
			return b;
		}
		// A screen: faded in and out by UIFader, blocking the game beneath while shown.
		GameObject Page(string name, Transform parent, params Type[] components) {
			// The Image is stretched over the parent by Ui, which is what blocks input beneath the
			// page. It carries the shared "Dim" sprite.
			var go = Ui(name, parent, typeof(CanvasGroup), typeof(UIFader), typeof(Image));
			foreach (Type t in components) go.AddComponent(t);
			go.GetComponent<Image>().sprite = Sprite("Dim");
			// Pages start hidden, to be shown by whoever fades them in.
			go.SetActive(false);
			return go;
		}
		T Fader<T>(T c) where T : Component {
			// Gives an existing element its fade parts and returns the same component, so it can
			// wrap a maker call inline.
			c.gameObject.AddComponent<CanvasGroup>();
			c.gameObject.AddComponent<UIFader>();
			return c;
		}
		ShakeIt Shaken(GameObject go, int count) {
			var s = go.AddComponent<ShakeIt>();
			// Adds count empty shakers. Users address them by position in the list.
			for (int i = 0; i < count; i++) s.shakers.Add(new ShakeIt.Shaker());
			return s;
		}
		Animator Anim(GameObject go, string state) {
			// Reuses an Animator the object already has, else adds one, then sets the state it
			// starts in.
			var a = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
			a.defaultState = state;
			return a;
		}
		ParticleSystem Particles(string name, Transform parent) {
			return Go(name, parent, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		}
		Material Mat(string name) {
			return new Material(Shader.Find("Sprites/Default")) { name = name };
		}
		// A constant curve: value v for any time from 0 to 10.
		AnimationCurve Flat(float v) { return AnimationCurve.Linear(0, v, 10, v); }
		// An AI_Swim's steering curves (the prefab's inspector values).
		T Swimmer<T>(GameObject go) where T : AI_Swim {
			var ai = go.GetComponent<T>() ?? go.AddComponent<T>();
			ai.curveAnimSpeedForDistance = Flat(1);
			// Speed grows linearly from 0 to 1 over distance 0 to 1. The heading curve below maps
			// each angle from -180 to 180 to itself.
			ai.curveVelocityForDistance = AnimationCurve.Linear(0, 0, 1, 1);
			ai.curveRotVelocityForHeading = AnimationCurve.Linear(-180, -180, 180, 180);
			ai.curveSlideForDistance = Flat(0.5f);
			// Expects go to carry a Rigidbody2D at this point; none of the callers adds one
			// directly. Callers that need another drag set it after this call.
			go.GetComponent<Rigidbody2D>().drag = 3;
			return ai;
		}
		GameObject Prefab(string name, Action<GameObject> make, bool ui = false) {
			GameObject p;
			// A cached prefab that still exists is returned as is and make is not run again.
			// Reloading the scene therefore reuses the prefabs rather than adding parts twice.
			if (s_GamePrefabs.TryGetValue(name, out p) && p) return p;
			p = Resources.NewPrefab(name);
			// UI prefabs get their RectTransform before make runs, so the parts added by make sit
			// under a UI transform.
			if (ui) p.AddComponent<RectTransform>();
			make(p);
			return s_GamePrefabs[name] = p;
		}
		GameObject Part(string name, GameObject prefab, params Type[] components) {
			// Parts are flagged as asset objects outside any scene, like the prefab itself, and
			// are parented with local values kept.
			var go = new GameObject(name) { m_IsAsset = true, m_Scene = 0 };
			go.transform.SetParent(prefab.transform, false);
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}
		GameObject Effect(string name) { return Prefab(name, p => p.AddComponent<ParticleSystem>()); }

		// ---- prefabs ----
		GameObject prefabLaser = Prefab("Laser", p => {
			p.AddComponent<LineRenderer>().material = Mat("Laser");
			// The origin effect is itself a cached prefab, shared with any other user of the same
			// name.
			p.AddComponent<LaserBeam>().prefabEffectOrigin = Effect("Laser Origin");
		});
		GameObject prefabIcon = Prefab("Tool Icon", p => {
			var icon = p.AddComponent<ToolboxIcon>();
			icon.shadow = Part("Shadow", p, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			icon.icon = Part("Icon", p, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			icon.mixColor = new ToolboxIcon.Visual { icon = Sprite("Drop"), shadow = Sprite("Drop Shadow"), color = Color.white };
			icon.cutEdge = new ToolboxIcon.Visual { icon = Sprite("Scissors"), shadow = Sprite("Scissors Shadow"), color = Color.white };
			icon.wild = new ToolboxIcon.Visual { icon = Sprite("Wild"), shadow = Sprite("Wild Shadow"), color = Color.white };
		}, true);
		GameObject prefabBead = Prefab("Bead", p => { p.AddComponent<Image>().raycastTarget = false; Shaken(p, 2); }, true);
		GameObject prefabFloatup = Prefab("Bonus Floatup", p => {
			Shaken(p, 1);
			Part("Text", p, typeof(RectTransform), typeof(Image));
			Part("Circle", p, typeof(RectTransform), typeof(Image));
		}, true);
		GameObject prefabBonus = Prefab("Bonus Effect", p => { p.AddComponent<ParticleSystem>(); p.AddComponent<ParticleBlackHole>(); });
		GameObject Missile(string name) {
			return Prefab(name, p => {
				var m = p.AddComponent<MissileSeeking>();
				m.maxLinearVelocity = 20;
				Part("Trail", p, typeof(ParticleSystem));
			});
		}
		GameObject Pointer(string name) {
			return Prefab(name, p => {
				p.AddComponent<Animator>();
				p.AddComponent<BoolClip>().parameter = "active";
				// Builds a nested chain: finger under hand under the pointer root.
				Part("finger", Part("hand", p, typeof(SpriteRenderer)), typeof(SpriteRenderer));
				Part("contact", p, typeof(SpriteRenderer));
				var icon = Part("icon", p, typeof(ToolboxIcon)).GetComponent<ToolboxIcon>();
				// The pointer's icon draws with SpriteRenderers in the world, where the toolbox
				// icon uses UI Images.
				icon.iconSprite = Part("Icon", icon.gameObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
				icon.shadowSprite = Part("Shadow", icon.gameObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
				icon.mixColor = new ToolboxIcon.Visual { icon = Sprite("Drop"), color = Color.white };
				icon.cutEdge = new ToolboxIcon.Visual { icon = Sprite("Scissors"), color = Color.white };
				icon.wild = new ToolboxIcon.Visual { icon = Sprite("Wild"), color = Color.white };
			});
		}
		GameObject prefabUrchin = Prefab("Urchin", p => {
			p.AddComponent<SpriteRenderer>();
			p.AddComponent<CircleCollider2D>().radius = 0.2f;
			Swimmer<AI_Urchin>(p);
		});
		// The marker prefabs the level data names resolve to blank objects: give them their parts.
		foreach (var kind in new[] { "MarkerStar", "MarkerJellyCrab" }) {
			var p = (GameObject)Resources.ResolveReference(kind, typeof(GameObject));
			// An object that already has a Marker was built on an earlier load and is left alone,
			// so its parts are not added twice.
			if (p.GetComponent<Marker>()) continue;
			p.tag = "Marker";
			p.AddComponent<SpriteRenderer>().sprite = Sprite(kind);
			p.AddComponent<CircleCollider2D>().radius = 0.15f;
			var marker = p.AddComponent<Marker>();
			// Stars get AI_Star with the JoinOthers goal. Jelly crabs get an Animator before their
			// AI_JellyCrab.
			if (kind == "MarkerStar") Swimmer<AI_Star>(p).goal = AI_Star.Goal.JoinOthers;
			else { p.AddComponent<Animator>(); Swimmer<AI_JellyCrab>(p); }
			// Points the marker at whichever AI_Swim subclass was just added.
			marker.componentWithAI = p.GetComponent<AI_Swim>();
		}

		// ---- cameras, event system, world ----
		Camera cam = MainCamera();
		// Matches the zoomer's maxOrthoSize set below, 2.5.
		cam.orthographicSize = 2.5f;
		var zoomer = cam.gameObject.AddComponent<CameraZoomRelative>();
		// The zoomer keeps running after Awake instead of only once.
		zoomer.runOnlyOnAwake = false;
		zoomer.maxOrthoSize = 2.5f;
		cam.gameObject.AddComponent<BlurOptimized>().enabled = false;
		// The second shaker is the move bonus's (UIColorCounters shakes it by index).
		Shaken(cam.gameObject, 2);
		// The developer's wheel zoom and middle-button pan, left on in this scene.
		var drag = cam.gameObject.AddComponent<CameraDrag2D>();
		// Outside the editor too, since enableOnlyInEditor is off.
		drag.enableOnlyInEditor = false;
		drag.enabled = true;
		Camera camUI = Go("UI Camera", null, typeof(Camera)).GetComponent<Camera>();
		camUI.orthographic = true;
		camUI.gameObject.AddComponent<CameraZoomRelative>();
		camUI.gameObject.AddComponent<BlurOptimized>().enabled = false;
		// The UI camera starts inactive. The settings swapper below is handed it as well.
		camUI.gameObject.SetActive(false);
		var events = Events();
		// Built disabled. The same EventSystem is given to the controller as eventSystemToEnable.
		events.enabled = false;

		var background = Go("Background", null, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		background.sprite = Sprite("Background");
		// z 10 puts the background 20 units in front of the camera at z -10, behind the HUD plane
		// at z 0.
		background.transform.position = new Vector3(0, 0, 10);
		background.gameObject.AddComponent<BackgroundForWorld>();
		var floaters = Go("Floaters", null, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
		floaters.GetComponent<ParticleSystemRenderer>().material = Mat("Floaties");
		var microFloaters = Particles("Micro Floaters", floaters.transform);

		// ---- the controller and what hangs on it ----
		var gameGo = Go("Game Controller");
		var game = gameGo.AddComponent<GameController>();
		var foamRenderer = gameGo.AddComponent<FoamRenderer>();
		var packer = gameGo.AddComponent<CirclePacker>();
		// Packs at most 12 bubbles of radius 0.3 to 0.42 into a 3 by 3 area, pulled toward the
		// centre by 0.05.
		packer.width = 3f; packer.height = 3f; packer.maxBubbles = 12; packer.minRadius = 0.3f; packer.maxRadius = 0.42f; packer.forceToCenter = 0.05f;
		Go("Audio Pops", gameGo.transform, typeof(AudioSource));
		foamRenderer.boundaryObject = Go("Foam Boundary", gameGo.transform, typeof(MeshFilter), typeof(MeshRenderer));
		foamRenderer.interiorObject = Go("Foam Interior", gameGo.transform, typeof(MeshFilter), typeof(MeshRenderer));
		foamRenderer.boundaryMaterials = new[] { Mat("Foam Edges") };
		foamRenderer.materialHints = Mat("Foam Hints");
		RingBoundaryMesh Ring(string name) {
			// Declared after gameGo so each ring hangs under the controller. It also gets its own
			// material named after the ring.
			var ring = Go(name, gameGo.transform, typeof(RingBoundaryMesh)).GetComponent<RingBoundaryMesh>();
			ring.GetComponent<MeshRenderer>().material = Mat(name);
			return ring;
		}
		game.ringOuter = Ring("Ring Outer");
		// The outer ring carries a Flasher that starts switched off.
		game.ringOuter.gameObject.AddComponent<Flasher>().enabled = false;
		game.ringInner = Ring("Ring Inner");

		var effects = Go("Effects", gameGo.transform, typeof(EffectsManager)).GetComponent<EffectsManager>();
		effects.zoomerForScale = zoomer;
		var missiles = Go("Missiles", gameGo.transform, typeof(MissileManager)).GetComponent<MissileManager>();
		missiles.effectsManager = effects;
		missiles.prefabTicketMissile = Missile("Ticket Missile");
		missiles.prefabGhostMissile = Missile("Ghost Missile");
		var urchins = Go("Urchins", gameGo.transform, typeof(UrchinManager)).GetComponent<UrchinManager>();
		urchins.game = game;
		urchins.prefabUrchin = prefabUrchin;
		urchins.urchinSprites = new[] { Sprite("Urchin 1"), Sprite("Urchin 2"), Sprite("Urchin 3") };
		var blowfishGo = Go("Blowfish", gameGo.transform, typeof(SpriteRenderer), typeof(CircleCollider2D));
		var blowfish = Swimmer<AI_Blowfish>(blowfishGo);
		// These values replace the ones Swimmer just set: speed reaches 3 at distance 1, and drag
		// becomes 2 instead of 3.
		blowfish.distForOrienation = 0.5f;
		blowfish.curveVelocityForDistance = AnimationCurve.Linear(0, 0, 1, 3);
		blowfishGo.GetComponent<Rigidbody2D>().drag = 2;
		blowfish.particlesForBlow = Particles("Blow", blowfishGo.transform);
		// At 0.3 s into the "blow" clip, the animation calls animationEvent_BlowBubble on the
		// blowfish.
		Anim(blowfishGo, "Swim").AddEvent("blow", 0.3f, "animationEvent_BlowBubble");
		// The blowfish starts hidden.
		blowfishGo.SetActive(false);
		var hints = Go("Hints", gameGo.transform, typeof(HintsManager)).GetComponent<HintsManager>();
		hints.prefabTouchPointer = Pointer("Touch Pointer");
		hints.prefabMousePointer = Pointer("Mouse Pointer");
		hints.prefabEdgeBlip = Prefab("Edge Blip", p => p.AddComponent<SpriteRenderer>());
		var music = Go("Music", gameGo.transform, typeof(MusicManager)).GetComponent<MusicManager>();
		// Two music programs, each driven by an Animator on its own child of the music object.
		music.programs = Array.ConvertAll(new[] { "InGame", "InGame Arcade" },
			n => new MusicManager.Music { stateMachine = Go(n, music.transform, typeof(Animator)).GetComponent<Animator>() });

		game.cameraMain = cam;
		game.cameraUI = camUI;
		game.eventSystemToEnable = events;
		game.blowfish = blowfish;
		game.urchinManager = urchins;
		game.effectsManager = effects;
		game.missileManager = missiles;
		game.hintsManager = hints;
		game.background = background.gameObject.AddComponent<AutoStretchSprite>();
		game.floaters = floaters;
		game.microFloaters = microFloaters;
		game.curveRingExpand = AnimationCurve.EaseInOut(0, 0, 1, 1);
		game.colorInnerHighlight = Color.white;
		game.textureMatchFound = new Texture2D(4, 4) { name = "Match Found" };
		game.materialFoamColliders = new PhysicsMaterial2D();
		var mixes = new List<MixAnimation>(Resources.LoadAll<MixAnimation>("MixAnimations"));
		// Mix animations are split by name prefix. One whose name starts with neither MixInto nor
		// MixAcross is left out of both arrays.
		game.mixesInto = mixes.FindAll(m => m.name.StartsWith("MixInto")).ToArray();
		game.mixesAcross = mixes.FindAll(m => m.name.StartsWith("MixAcross")).ToArray();
		game.prefabBurstSpray = Effect("Burst Spray");
		game.prefabBurstCloud = Prefab("Burst Cloud", p => { p.AddComponent<ParticleSystem>(); p.AddComponent<Rigidbody2D>(); });
		game.prefabPopEffect = Effect("Pop");
		game.prefabWildAppear = Effect("Wild Appear");
		game.prefabWildSplash = Effect("Wild Splash");
		game.prefabPoofEffect = Effect("Poof");
		game.adBetweenGames.placement = Resources.Load<AdPlacement>("AdPlacements/BetweenGames");
		var sounds = game.audio;
		sounds.eventsToPause = new[] { "Game/Ambience" };
		sounds.MatchTunes = new[] { new GameController.AudioClips.MatchTune { events = new[] { "Match/Note1", "Match/Note2", "Match/Note3" } } };
		sounds.CellCollapse = new AudioClip { name = "CellCollapse" };
		sounds.CellCollapseRare = new AudioClip { name = "CellCollapseRare" };
		sounds.BigPop = new AudioClip { name = "BigPop" };

		// ---- screens (one overlay canvas) ----
		var screens = Canvas("Game Screens");
		// With no camera given, the canvas stays in overlay mode; it is drawn at sorting order 10.
		screens.sortingOrder = 10;
		Transform S = screens.transform;

		var pause = Page("Pause Menu", S);
		game.menuPause = pause;
		var panel = Ui("Panel", pause.transform, typeof(Animator));
		// Resume closes the pause menu; UIBackButton is attached to the same button.
		Btn("Resume", panel.transform, () => game.showPauseMenu(false), 0.5f, 0.5f, 0, 300).gameObject.AddComponent<UIBackButton>();
		// The panel's BoolClip drives the NoRetry parameter and, through hides and only, acts on
		// the Restart button alone.
		var noRetry = panel.AddComponent<BoolClip>();
		noRetry.parameter = "NoRetry";
		noRetry.hides = true;
		noRetry.only = Btn("Restart", panel.transform, game.OnButtonRestart, 0.5f, 0.5f, 0, 150).transform;
		Btn("Home", panel.transform, () => game.gotoMainMenu(), 0.5f, 0.5f, 0, 0);
		Btn("Skip", panel.transform, game.skipLevel, 0.5f, 0.5f, 0, -150);

		var fault = Page("Fault Screen", S, typeof(UIFaultScreen)).GetComponent<UIFaultScreen>();
		game.faultScreen = fault;
		fault.titleLocalizer = Term("Title", fault.transform);
		fault.titleText = fault.titleLocalizer.GetComponent<TextMeshProUGUI>();
		fault.bodyLocalizer = Term("Body", fault.transform);
		// Each reason builds its terms from its name, e.g. "StarLost" gives
		// "Game/Fault/StarLost:title", ":body" and the sound "Game/Fault/StarLost".
		fault.reasons = Array.ConvertAll(new[] { "Boundary", "PredatorKill", "StarLost" }, r => new UIFaultScreen.ReasonInfo {
			color = Color.red, title = "Game/Fault/" + r + ":title", body = "Game/Fault/" + r + ":body",
			graphic = (RectTransform)Pic(r, fault.transform).transform, audioToPlay = "Game/Fault/" + r });
		// Retry fades the fault screen out first, then restarts the level.
		Btn("Retry", fault.transform, () => { fault.GetComponent<UIFader>().fadeOut(); game.OnButtonRestart(); }, 0.5f, 0.2f, -150, 0);
		Btn("Home", fault.transform, () => game.gotoMainMenu(), 0.5f, 0.2f, 150, 0);

		// Unlike the pages, the solved screen has no fader or dimmer. It is built active and
		// switched off once complete.
		var solvedGo = Ui("Level Solved", S, typeof(LevelSolvedController));
		var solved = solvedGo.GetComponent<LevelSolvedController>();
		game.solvedController = solved;
		solved.game = game;
		solved.imageWhiteout = Ui<RawImage>("Whiteout", solvedGo.transform);
		solved.imageWhiteout.raycastTarget = false;
		solved.textPraise = Term("Praise", solvedGo.transform);
		solved.tutorialWorld = Resources.Load<World>("Worlds/Tutorial");
		solved.particleBubbles = Particles("Bubbles", solvedGo.transform);
		solved.particleSparks = Particles("Sparks", solvedGo.transform);
		solved.particleWorldComplete = Particles("World Complete", solvedGo.transform);
		solved.gradientInnerRingBlast = new Gradient();
		solved.worldCompleteMessage = "Game/WorldComplete";
		solved.audioNormalWin = "Game/Win"; solved.audioWorldComplete = "Game/WorldComplete"; solved.audioSkipSequence = "Game/WinSkip";
		// The world-complete clip cannot be skipped: its end goes on to the next level.
		var relay = solved.particleWorldComplete.gameObject.AddComponent<AnimationEventRelay>();
		relay.event0 = new UnityEvent();
		relay.event0.AddListener(solved.onGotoNextLevel);
		// At 4 s into the WorldComplete clip, RelayEvent fires event0, which calls
		// onGotoNextLevel.
		Anim(relay.gameObject, "WorldComplete").AddEvent("WorldComplete", 4f, "RelayEvent");
		solvedGo.SetActive(false);

		var vision = Page("Vision Prompt", S, typeof(UIScreenVisionPrompt)).GetComponent<UIScreenVisionPrompt>();
		game.screenVisionPrompt = vision;
		vision.game = game;
		vision.showAfterLevel = Resources.Load<LevelAsset>("LevelAssets/Tutorial_2");
		vision.background = Go("Background", vision.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		// One section per colour set id. Each has its own Bad and Good buttons, footnote, colour
		// set and background sprite.
		vision.sections = Array.ConvertAll(new[] { "normal", "colorblind", "night" }, id => {
			var root = Ui(id, vision.transform);
			Btn("Bad", root.transform, vision.OnButtonBad, 0.5f, 0.2f, -150, 0);
			Btn("Good", root.transform, vision.OnButtonGood, 0.5f, 0.2f, 150, 0);
			return new UIScreenVisionPrompt.Section { root = (RectTransform)root.transform, footnote = Label("Footnote", root.transform).gameObject,
				colorset = ColorSet.GetById(id), background = Sprite("Vision " + id) };
		});

		game.screenInfinityNotice = Page("Infinity Notice", S);
		// OK on the infinity notice goes on to the next level; OK on the ticket help goes home.
		Btn("OK", game.screenInfinityNotice.transform, () => game.gotoNextLevel(false), 0.5f, 0.2f, 0, 0);
		game.screenInfinityTicketHelp = Page("Ticket Help", S);
		Btn("OK", game.screenInfinityTicketHelp.transform, () => game.gotoMainMenu(), 0.5f, 0.2f, 0, 0);

		TicketCounter Tickets(string name, Transform parent, float ax, float ay, float x, float y) {
			var tc = Ui(name, parent, typeof(TicketCounter)).GetComponent<TicketCounter>();
			// Every ticket counter is 240 by 100 at the given anchor and starts hidden. The offer
			// screen re-shows its own right away.
			At(tc.gameObject, ax, ay, x, y, 240, 100);
			tc.imageCurrency = Pic("Currency", tc.transform);
			tc.textCount = Label("Count", tc.transform, "0");
			tc.effectsManager = effects;
			tc.soundOnTickUp = "UI/TicketTick";
			tc.gameObject.SetActive(false);
			return tc;
		}
		var offer = Page("Offer", S, typeof(UIScreenOffer)).GetComponent<UIScreenOffer>();
		offer.game = game;
		offer.ticketCounter = Tickets("Tickets", offer.transform, 0.5f, 0.8f, 0, 0);
		offer.ticketCounter.gameObject.SetActive(true);
		offer.objVideoWarning = Label("Video Warning", offer.transform, "No video available").gameObject;
		offer.buttonUseTicket = Btn("Use Tickets", offer.transform, offer.OnTicketButton, 0.5f, 0.3f, -150, 0);
		offer.buttonPlayVideo = Btn("Watch Video", offer.transform, offer.OnWatchButton, 0.5f, 0.3f, 150, 0);
		offer.buttonUseTicket.gameObject.AddComponent<Animator>();
		offer.buttonPlayVideo.gameObject.AddComponent<Animator>();
		// Close fades the offer screen out through the fader's method, with no other step.
		Btn("Close", offer.transform, offer.GetComponent<UIFader>().fadeOut, 0.5f, 0.15f, 0, 0);
		offer.controllerButtonNormal = new RuntimeAnimatorController { name = "Button Normal" };
		offer.controllerButtonPulse = new RuntimeAnimatorController { name = "Button Pulse" };
		offer.rewardAd = Resources.Load<AdPlacement>("AdPlacements/RewardOffer");
		offer.localizeTitle = Term("Title", offer.transform);
		offer.localizeMessage = Term("Message", offer.transform);
		offer.localizeDisclaimer = Term("Disclaimer", offer.transform);
		var progress = Term("Hint Progress", offer.transform, "Game/Offer/DisclaimerHints");
		// After each localisation of the hint-progress text, the offer's PostLocalize_HintProgress
		// runs.
		progress.LocalizeEvent.AddListener(offer.PostLocalize_HintProgress);
		offer.objHintProgress = progress.gameObject;
		offer.termTitleHints = "Game/Offer/TitleHints"; offer.termTitleBonus = "Game/Offer/TitleBonus";
		offer.termMessageYesAds = "Game/Offer/MessageYesAds"; offer.termMessageNoAds = "Game/Offer/MessageNoAds";
		offer.termDisclaimerBonusBorder = "Game/Offer/DisclaimerBonusBorder"; offer.termDisclaimerBonusGoal = "Game/Offer/DisclaimerBonusGoal";

		// ---- the two HUDs (the landscape one serves when the screen is wider than high) ----
		// The header is a nested canvas, hidden when a level is solved; counters and footer stay.
		GameController.HUD Hud(string name, bool landscape) {
			// Each call builds a complete set of HUD objects. The lambdas inside capture this
			// call's hud, so the portrait and landscape buttons act on their own HUD.
			var hud = new GameController.HUD { landscape = landscape };
			// Rendered by the main camera 10 units in front of it, i.e. on the z = 0 plane.
			var root = Canvas(name, null, cam);
			root.planeDistance = 10;
			Transform C = root.transform;
			hud.canvasHeader = Ui<Canvas>("Header", C);
			// Header items hang under this fader, so the header fades as one group.
			var header = Fader(Ui<RectTransform>("Fader", hud.canvasHeader.transform));
			hud.fader = header.GetComponent<UIFader>();
			Transform H = header;

			// The toolbox: the tool frame, the sliding icons (the view's only children), the move count.
			var view = Ui("Tools", H, typeof(UIToolboxView)).GetComponent<UIToolboxView>();
			// The view and its frame share the top-centre anchor 130 units down. The frame is 140
			// square, 20 larger than the 120 view.
			At(view.gameObject, 0.5f, 1, 0, -130, 120, 120);
			view.prefabToolIcon = prefabIcon;
			view.xfmToolFrame = At(Pic("Tool Frame", H).gameObject, 0.5f, 1, 0, -130, 140, 140);
			Shaken(view.xfmToolFrame.gameObject, 1);
			view.imageCountCircle = Pic("Count Circle", H);
			// The move count sits 120 right of and 200 below the top-centre anchor, in a 60 by 60
			// circle.
			At(view.imageCountCircle.gameObject, 0.5f, 1, 120, -200, 60, 60);
			view.textMovesCount = Label("Moves", view.imageCountCircle.transform, "0");
			view.textMovesCount.gameObject.AddComponent<Animator>();
			view.xfmPinwheel = Pic("Pinwheel", H).transform;
			view.xfmPinwheel.gameObject.SetActive(false);
			view.xfmGlow = Fader(Pic("Glow", H)).transform;
			Shaken(view.xfmGlow.gameObject, 2);
			view.xfmGlow.gameObject.SetActive(false);
			hud.toolboxView = view;

			hud.layoutCounters = Ui<GridLayoutGroup>("Counters", C);
			// Anchored top-left: a 360 by 200 grid centred 200 right and 130 down, laid out in 100
			// by 100 cells.
			At(hud.layoutCounters.gameObject, 0, 1, 200, -130, 360, 200);
			hud.layoutCounters.cellSize = new Vector2(100, 100);
			// Six counter slots, each with Shadow, Goal, a shaken Circle holding Fill, and Text.
			// All start hidden.
			for (int i = 0; i < 6; i++) {
				var counter = Ui("Counter " + (i + 1), hud.layoutCounters.transform);
				Pic("Shadow", counter.transform);
				Pic("Goal", counter.transform);
				var circle = Pic("Circle", counter.transform);
				Shaken(circle.gameObject, 1);
				Pic("Fill", circle.transform);
				Label("Text", counter.transform);
				counter.SetActive(false);
			}
			// The HUD's tickets sit top-right, 160 in from the right edge.
			hud.ticketCounter = Tickets("Tickets", C, 1, 1, -160, -130);
			hud.textTitle = Fader(Label("Title", H));
			hud.textTitle.gameObject.AddComponent<Localize>();
			At(hud.textTitle.gameObject, 0.5f, 1, 0, -320, 900, 120);
			hud.textTitle.gameObject.SetActive(false);
			hud.textHelp = Fader(Label("Help", H)).gameObject;
			hud.textHelp.AddComponent<Localize>();
			At(hud.textHelp, 0.5f, 0, 0, 420, 900, 120);
			hud.textHelp.SetActive(false);
			hud.tipCurrentMove = Label("Tip", H, "Tap where the hand shows").gameObject;
			At(hud.tipCurrentMove, 0.5f, 1, 0, -240, 600, 60);
			hud.tipCurrentMove.SetActive(false);
			hud.infinityGoHome = Btn("Go Home", H, () => game.gotoMainMenu(), 0.5f, 0, 0, 300).gameObject;
			hud.infinityGoHome.SetActive(false);

			// The good-job bar: its label carries the AWESOME the code replaces; the clip ends back in Idle.
			var bar = Ui("Good Job", H);
			At(bar, 0.5f, 0.5f, 0, 500, 900, 140);
			Pic("Ribbon", bar.transform);
			Label("Label", bar.transform, "AWESOME!");
			hud.barGoodJob = Anim(bar, "Idle");
			// At 2 s into the Appear clip, RelayEvent fires event0, which plays Idle again.
			hud.barGoodJob.AddEvent("Appear", 2f, "RelayEvent");
			var barRelay = bar.AddComponent<AnimationEventRelay>();
			barRelay.event0 = new UnityEvent();
			barRelay.event0.AddListener(() => hud.barGoodJob.Play("Idle"));

			var mix = Ui("Mix Help", H, typeof(UIPopupMixHelp)).GetComponent<UIPopupMixHelp>();
			At(mix.gameObject, 0.5f, 0.5f, 0, 0, 360, 120);
			mix.game = game;
			Ui<Image>("Bubble", mix.transform).sprite = Sprite("Mix Bubble");
			mix.formula = Label("Formula", mix.transform);
			mix.termPopOutsideEdge = "Game/MixHelp/PopOutsideEdge";
			mix.audioOpen = "UI/MixHelpOpen"; mix.audioMove = "UI/MixHelpMove"; mix.audioClose = "UI/MixHelpClose";
			// The popup starts in Open; the close clip calls OnAnimationClosed at 0.2 s.
			Anim(mix.gameObject, "Open").AddEvent("close", 0.2f, "OnAnimationClosed");
			mix.gameObject.SetActive(false);
			hud.popupMixHelp = mix;

			// Footer: restart, pause, the attributes bar and its popups.
			hud.buttonRestart = Btn("Restart", C, game.OnButtonRestart, 0, 0, 120, 120, 160, 160);
			hud.buttonPause = Btn("Pause", C, () => game.showPauseMenu(true), 1, 0, -120, 120, 160, 160);
			hud.buttonPause.gameObject.AddComponent<UIBackButton>();
			var barParent = Ui("Attributes", C);
			At(barParent, 0.5f, 0, 0, 100, 600, 120);
			hud.popupsContainer = Ui<RectTransform>("Popups", C);
			At(hud.popupsContainer.gameObject, 0.5f, 0, 0, 0, 900, 400);
			var attributes = Ui("Bar", barParent.transform, typeof(UIAttributesBar)).GetComponent<UIAttributesBar>();
			hud.attributesBar = attributes;
			attributes.game = game;
			attributes.screenOffer = offer;
			attributes.soundOnOpen = "UI/BarOpen"; attributes.soundOnClose = "UI/BarClose";
			attributes.wildTerm = "Game/Attribute/Wild"; attributes.bonusTerm = "Game/Attribute/Bonus"; attributes.rabidTerm = "Game/Attribute/Rabid";
			attributes.levelWildTutorial = Resources.Load<LevelAsset>("LevelAssets/Arcade_1");
			attributes.levelBonusTutorial = Resources.Load<LevelAsset>("LevelAssets/Arcade_3");
			attributes.hintTermGroup = "Game/HintOffer";
			attributes.offerTermGroup = "Game/BonusOffer";
			attributes.iconOfferHint = Sprite("Offer Hint");
			// Five offer icons, each a placeholder sprite named after its offer.
			attributes.offerIcons = Array.ConvertAll(new[] { "Extra Moves", "Expand Border", "Start Wild", "Bigger Goal", "Shuffle" }, Sprite);
			attributes.iconTip = Sprite("Tip");
			// The bar starts in Hidden; its show clip calls animEvent_Ready at 0.3 s.
			Anim(attributes.gameObject, "Hidden").AddEvent("show", 0.3f, "animEvent_Ready");
			attributes.badgesPanel = Ui<HorizontalLayoutGroup>("Badges", attributes.transform);
			attributes.btnBarOpen = At(Button("Open", attributes.transform, attributes.OnHotZoneButton).gameObject, 0.5f, 0.5f, 0, 0, 300, 100);
			attributes.popups = new List<UIPopupMessage>();
			// The badges and popups follow this order, so badge i, the bar image i and popups[i]
			// belong to the same kind.
			string[] kinds = { "Goal", "Tip", "Wild", "Bonus", "Rabid", "Offer" };
			for (int i = 0; i < kinds.Length; i++) {
				// Badges step 110 apart from x 60: the first at 60, the sixth at 610.
				var badge = Btn(kinds[i], attributes.badgesPanel.transform, null, 0, 0.5f, 60 + 110 * i, 0, 100, 100).gameObject;
				// badge is declared inside the loop, so each listener receives its own badge.
				badge.GetComponent<Button>().onClick.AddListener(() => attributes.OnAttributeButton(badge));
				badge.GetComponent<Image>().sprite = Sprite(kinds[i]);
				badge.AddComponent<Animator>();
				Pic("Arrow", badge.transform);
				// Each kind also puts an image of its own on the open button.
				Pic(kinds[i], attributes.btnBarOpen);
				var popup = Ui("Popup " + kinds[i], hud.popupsContainer, typeof(UIPopupMessage)).GetComponent<UIPopupMessage>();
				At(popup.gameObject, 0.5f, 0.5f, 0, 0, 700, 160);
				popup.badge = Pic("Badge", popup.transform);
				popup.text = Label("Text", popup.transform);
				var loc = popup.text.gameObject.AddComponent<Localize>();
				loc.LocalizeEvent.AddListener(popup.OnLocalize);
				PopupEvents(Anim(popup.gameObject, "Closed"));
				// A tap on a popup closes it; the offer's opens the offer screen.
				var button = popup.gameObject.AddComponent<Button>();
				button.onClick.AddListener(popup.OnButtonClosePopup);
				// The Offer popup's tap first closes the popup, then fades the offer screen in.
				if (kinds[i] == "Offer") button.onClick.AddListener(offer.GetComponent<UIFader>().fadeIn);
				popup.gameObject.SetActive(false);
				attributes.popups.Add(popup);
			}
			// The whole bar starts hidden, badges and popups with it.
			attributes.gameObject.SetActive(false);
			return hud;
		}
		game.hudPortrait = Hud("HUD Portrait", false);
		game.hudLandscape = Hud("HUD Landscape", true);

		// The toolbox and the bead counters hang on the portrait HUD's canvas, the parent of its
		// counters grid, and not on the landscape one.
		var toolbox = Go("Toolbox", game.hudPortrait.layoutCounters.transform.parent, typeof(Toolbox)).GetComponent<Toolbox>();
		game.toolbox = toolbox;
		toolbox.prefabLaser = prefabLaser;
		toolbox.soundBonusTickUp = "UI/BonusTick"; toolbox.soundWildMoveAwarded = "Game/WildAwarded";
		var counters = Ui("Beads", game.hudPortrait.layoutCounters.transform.parent, typeof(UIColorCounters)).GetComponent<UIColorCounters>();
		game.counters = counters;
		counters.game = game;
		counters.prefabBead = prefabBead;
		counters.prefabHitCounter = Effect("Hit Counter");
		counters.prefabBonusEffect = prefabBonus;
		counters.prefabBonusFloatup = prefabFloatup;
		counters.beadLightSprite = Sprite("Bead Light");
		counters.beadDarkSprite = Sprite("Bead Dark");
		// One fill sprite per bounty step; the array length comes from countForBounty as it stands
		// on the new component.
		counters.bountyFill = Array.ConvertAll(new int[counters.countForBounty], i => Sprite("Bounty Fill"));
		counters.gradientMoveBurst = new Gradient {
			colorKeys = new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(Color.white, 1) } };
		counters.soundBountyAwarded = "Game/BountyAwarded"; counters.soundBountyFloater = "Game/BountyFloater";
		counters.soundBeadCollected = "Game/BeadCollected"; counters.soundCollectGoal = "Game/CollectGoal";

		// ---- settings over the game, and the developer's tools ----
		var swapper = Go("Settings Swapper", null, typeof(UISettingsSwapper)).GetComponent<UISettingsSwapper>();
		swapper.game = game;
		swapper.cameraUI = camUI;
		// While settings are shown, the swapper can switch off clicks on the game screens through
		// this raycaster.
		swapper.raycasterToDisable = screens.GetComponent<GraphicRaycaster>();
		swapper.music = "Music/Settings";
		// Added to the pause panel below Skip, at -300, after the swapper exists.
		Btn("Settings", panel.transform, swapper.showSettings, 0.5f, 0.5f, 0, -300);

		var shots = Go("Developer", null, typeof(ScreenShotMaker)).GetComponent<ScreenShotMaker>();
		shots.saveFormat = ScreenShotMaker.SaveFormat.JPEG;
		shots.extension = ".jpg";
		// Screenshots are taken as JPEG for each of the three colour sets.
		shots.colorsets = Array.ConvertAll(new[] { "normal", "colorblind", "night" }, ColorSet.GetById);
		DebugConsole(camUI, false);
	}
}
