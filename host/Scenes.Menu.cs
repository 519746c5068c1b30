// The Menu scene (the world map, its overlays and the settings carousel) and the Audio scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using static Build;
using static MenuKit;

public static partial class Scenes
{
	/// Fabric's managers: its banks count as loaded as soon as they exist.
	static void Audio()
	{
		Go("Fabric", null, typeof(Fabric.FabricManager), typeof(Fabric.EventManager));
	}

	/// <summary>
	/// Builds the whole menu scene in code, in one pass: assets are loaded first, then the
	/// managers, the map canvas with its overlays, the quit canvas and the settings canvas. Objects
	/// are wired by direct field assignment as they are made, so later steps rely on locals made
	/// earlier: the alert, the ticket counter, fullGame and the camera.
	/// </summary>
	static void Menu()
	{
		// Only worlds that track progress become map areas, sorted by groupID. Index 0 is the
		// start world: its first level is levelStartGame, and its last level is the notifications'
		// starting level.
		World[] worlds = Resources.LoadAll<World>("Worlds").Where(w => w.trackProgress).OrderBy(w => w.groupID).ToArray();
		// First throws if every world tracks progress, so the Worlds folder needs at least one
		// endless world. If there are several, the first one loaded is used.
		World endless = Resources.LoadAll<World>("Worlds").First(w => !w.trackProgress);
		// This one product asset is shared by the infinity counter, the upgrade button, the night
		// vision toggle, the full-game overlay and the Upgrade page.
		IAP_Product fullGame = Resources.Load<IAP_Product>("IAP_Products/full_game");
		var prefabs = Go("Prefabs");
		// Templates parented under this inactive object (attractor, selector, F2P buy, ticket
		// missile, name item, achievement slots) stay out of the scene's active hierarchy and are
		// only referenced as prefabs.
		prefabs.SetActive(false);

		// Managers first, as a scene lists them: the catcher early, LevelManager's Awake loads the profiles.
		Go("Notification Launch Catcher", null, typeof(NotificationLaunchCatcher));
		Go("Device Regulator", null, typeof(DeviceRegulator));
		var managers = Go("Managers");
		managers.AddComponent<AudioManager>().mixer = new AudioMixer { name = "Mixer" };
		managers.AddComponent<AudioSceneLoader>();
		// The LevelManager is kept in a local because it later gets menuRoot and support, the quit
		// button's target, and the metaverse and notification links.
		var levelManager = managers.AddComponent<LevelManager>();
		managers.AddComponent<AchievementManager>();
		// The screen manager's event system is set from the support object below. Its screens list
		// is set only after the three camera canvases exist.
		var screenManager = managers.AddComponent<UIScreenManager>();
		var notifications = managers.AddComponent<NotificationManager>();
		var fulfillment = managers.AddComponent<IAP_Fulfillment>();
		// The developer's intro loader stays off: the intro it loads would load this scene a second time.
		managers.AddComponent<DebugSceneLoader>().enabled = false;

		var support = Go("Menu Support");
		// The one camera is shared by the three camera canvases, the starfield and floater
		// boundaries, and the settings background blur.
		Camera cam = MainCamera("Camera", support.transform);
		screenManager.eventSystem = Events(support.transform);

		// menuRoot: the map, its backgrounds and music, hidden while a level plays.
		var menu = Go("Menu");
		levelManager.menuRoot = menu;
		levelManager.support = support;
		var music = Go("Music", menu.transform).AddComponent<MusicManager>();
		// Distinct collapses worlds that share a song, so each song gets one Animator and one
		// program, in order of first appearance. For example, progress worlds with "A", "A", "B"
		// and an endless "C" give three programs: A, B, C.
		music.programs = worlds.Concat(new[] { endless }).Select(w => w.music).Distinct().Select(song => {
			var a = Go(song, music.transform, typeof(Animator));
			// Each song's Animator object gets a Track child whose AudioSource holds a clip named
			// after the song.
			Go("Track", a.transform, typeof(AudioSource)).GetComponent<AudioSource>().clip = new AudioClip { name = song };
			return new MusicManager.Music { stateMachine = a.GetComponent<Animator>() };
		}).ToArray();
		var starfield = Go("Starfield", menu.transform, typeof(ParticleSystem), typeof(ParticleStarfield)).GetComponent<ParticleStarfield>();
		starfield.colorCycle = new Gradient();
		starfield.cameraForBoundary = cam;
		var floaters = Go("Floaters", menu.transform, typeof(ParticleSystem), typeof(ParticleFloaters)).GetComponent<ParticleFloaters>();
		// MainModule is a struct, but its setters write through to the particle system, so setting
		// maxParticles on this local copy caps the floaters at 20.
		var floaterModule = floaters.GetComponent<ParticleSystem>().main;
		floaterModule.maxParticles = 20;
		floaters.cameraForBoundary = cam;

		// The map canvas hangs under menu, so it hides with menuRoot while a level plays. The
		// settings and quit canvases are made at the scene root.
		Canvas canvasMap = Canvas("Canvas Map", menu.transform, cam);
		Canvas canvasSettings = Canvas("Canvas Settings", null, cam);
		Canvas canvasQuit = Canvas("Canvas Quit", null, cam);
		Canvas overlays = Canvas("Canvas Overlays");
		// The overlays canvas gets no camera argument, and its sorting order of 10 draws it over
		// canvases with a lower order.
		overlays.sortingOrder = 10;
		// Only these three canvases are screens the manager switches between. The overlays canvas
		// is not in the list, so switching screens leaves it alone.
		screenManager.screens = new[] { canvasMap.gameObject, canvasSettings.gameObject, canvasQuit.gameObject };

		// Alerts, ads, toasts and the double-tickets offer show over the map and over a level.
		var alert = Overlay("Popup Alert", overlays.transform).AddComponent<UIPopupAlert>();
		// The title sits 300 above the centre and the body is centred. Both texts are made by
		// wrapping a sized El in Text.
		alert.textTitle = Text("Title", El("Title", alert.transform, 0, 300, 800, 120).transform);
		alert.textBody = Text("Body", El("Body", alert.transform, 0, 0, 800, 400).transform);
		// The error and success icons share one position, 500 above the centre.
		alert.iconError = El("Error", alert.transform, 0, 500, 150, 150, typeof(Image));
		alert.iconSuccess = El("Success", alert.transform, 0, 500, 150, 150, typeof(Image));
		Back(Btn("Close", alert.transform, alert.OnButtonClose, 0, -400));
		// One alert serves both purchase fulfillment and, below, the ad overlay's errors.
		fulfillment.popupMessageUI = alert;

		var ads = Go("Ad Loading", overlays.transform).AddComponent<AdLoadingOverlay>();
		// Only the child made by Overlay starts hidden and fades. The Ad Loading object itself
		// stays active, so its component can run while nothing shows.
		ads.overlayRoot = Overlay("Ad Overlay", ads.transform).GetComponent<UIFader>();
		ads.messageTitle = Loc("Title", ads.overlayRoot.transform, "Game/Loading/1", 0, 300);
		ads.messageBody = Loc("Body", ads.overlayRoot.transform, "Game/Loading/2", 0, 0);
		ads.textDebug = Text("Debug", El("Debug", ads.overlayRoot.transform, 0, -800, 1000, 80).transform);
		ads.spinner = El("Spinner", ads.overlayRoot.transform, 0, -300, 200, 200, typeof(Image), typeof(CanvasGroup), typeof(UIFader)).GetComponent<UIFader>();
		ads.popupErrorUI = alert;
		// These two fields hold localization term keys, not display text.
		ads.termErrorTitle = "Game/Ads/ErrorTitle";
		ads.termErrorBody = "Game/Ads/ErrorBody";

		var notifier = Go("Achievement Notifier", overlays.transform).AddComponent<UIAchievementNotifier>();
		notifier.toast = El("Toast", notifier.transform, 0, 800, 900, 200, typeof(Image));
		notifier.slot = AchievementSlot("Slot", notifier.toast.transform);
		// AchievementSlot returns its row inactive for use as a template. This row is used in
		// place inside the toast, so it is switched back on.
		notifier.slot.gameObject.SetActive(true);

		var doubler = El("Double Tickets", overlays.transform, 0, 600, 900, 300, typeof(Animator), typeof(BoolClip)).AddComponent<UIDoubleTicketsNotifier>();
		doubler.timer = El("Timer", doubler.transform, 0, -120, 800, 20, typeof(Image)).GetComponent<RectTransform>();
		// The message's Localize object also gets a LocalizationParamsManager, so the translated
		// text can take parameters.
		doubler.paramsMessage = Loc("Message", doubler.transform, "Game/DoubleTickets", 0, 40).gameObject.AddComponent<LocalizationParamsManager>();
		doubler.rewardAd = Resources.Load<AdPlacement>("AdPlacements/RewardDoubleTickets");
		Btn("Accept", doubler.transform, doubler.OnButtonAccept, 300, 40, 200, 120);

		// The map: its areas, nodes and gates from the world data, and what it shows over them.
		Transform map = canvasMap.transform;
		// The Image is made fully transparent but stays a raycast target, so drags on empty parts
		// of the map still reach the scroll rect.
		var metaverseGo = Ui("Metaverse", map, typeof(Image), typeof(ScrollRectMap));
		metaverseGo.GetComponent<Image>().color = Color.clear;
		var scroll = metaverseGo.GetComponent<ScrollRectMap>();
		// Each world gets a band 1500 high, plus half a band of margin. For 4 worlds: (4 + 0.5) ×
		// 1500 = 6750.
		float height = (worlds.Length + 0.5f) * 1500;
		var content = El("Content", metaverseGo.transform, 0, 0, 2400, height, typeof(VelocityBasedAudio));
		scroll.content = content.GetComponent<RectTransform>();
		scroll.viewport = metaverseGo.GetComponent<RectTransform>();
		// Elastic lets the map be dragged past its edges and springs it back.
		scroll.movementType = ScrollRect.MovementType.Elastic;
		var metaverse = metaverseGo.AddComponent<UIScreenMetaverse>();
		metaverse.levelManager = levelManager;
		metaverse.screenManager = screenManager;
		metaverse.contentContainer = content.transform;
		metaverse.starfield = starfield;
		metaverse.floaters = floaters;
		metaverse.prefabAttractor = Ui("Attractor", prefabs.transform);
		metaverse.prefabSelector = Ui("Selector", prefabs.transform, typeof(Image));
		metaverse.prefabF2PBuy = Ui("F2P Buy", prefabs.transform, typeof(Image), typeof(Button));
		// The F2P Buy template carries a Price text child under its button.
		Text("Price", metaverse.prefabF2PBuy.transform);
		metaverse.zoomInGraphic = Sprite("Zoom In");
		metaverse.zoomOutGraphic = Sprite("Zoom Out");
		metaverse.soundOnPuzzlePlay = "UI/PuzzlePlay";
		metaverse.soundOnPuzzleSolved = "UI/PuzzleSolved";
		metaverse.soundOnPuzzleActivate = "UI/PuzzleActivate";
		metaverse.soundCollectToken = "UI/CollectToken";
		metaverse.soundOnWorldWin = "Stingers/WorldWin";

		// Areas are collected in world order. The gate linking after the loop and
		// metaverse.containers both depend on that order.
		var areas = new List<UIMapContainer>();
		// Each area holds its nodes and, under "Gates", the gate out of it; "Worlds" holds the areas.
		var worldsGo = El("Worlds", content.transform, 0, 0, 2400, height, typeof(CanvasGroup));
		// previous carries across worlds. The first node of world k+1 is conditioned on world k's
		// gate, and the very first node has no condition.
		UIMapNode previous = null;
		for (int k = 0; k < worlds.Length; k++) {
			World world = worlds[k];
			// This is the centre of band k, measured from the content's centre, so world 0 sits at
			// the bottom. With height 6750: k=0 gives -3375 + 750 = -2625, and k=3 gives 1875,
			// leaving a 750 margin below the top edge at 3375.
			float y = -height / 2 + 750 + k * 1500;
			var area = El("World " + world.groupID, worldsGo.transform, 0, y, 1000, 1200, typeof(CanvasGroup)).AddComponent<UIMapContainer>();
			area.metaverse = metaverse;
			area.world = world;
			area.gates = El("Gates", area.transform, 0, 0, 10, 10);
			area.soundDuringReveal = "Map/Reveal";
			area.musicAfterReveal = "Music/Map";
			// After the inner loop, node holds the area's last puzzle node, which becomes the
			// gate's condition.
			UIMapNodePuzzle node = null;
			for (int i = 0; i < world.levels.Length; i++) {
				// x zigzags between -180 and 180. y is centred on the area in steps of 320. The
				// float 2f matters: for 4 levels the offsets are -1.5, -0.5, 0.5, 1.5, giving
				// -480, -160, 160, 480, whereas integer division would shift them off centre.
				node = PuzzleNode(world.levels[i], area.transform, i % 2 == 0 ? -180 : 180, (i - (world.levels.Length - 1) / 2f) * 320, previous);
				previous = node;
			}
			areas.Add(area);
			// The gate out of this area: its progress, and the unlock of the next world.
			area.rewardProgress = Gate(world, area.gates.transform, 750, node, k + 1 < worlds.Length);
			previous = area.rewardProgress;
		}
		// This runs after the loop because an area's next neighbour does not exist yet when its
		// gate is made. The last area's gate gets no nextArea.
		for (int k = 0; k + 1 < areas.Count; k++) areas[k].rewardProgress.nextArea = areas[k + 1];
		// A fork before the arcade world's third level: its stage is the mask of the first two levels
		// passed, and the third opens behind its last stage (the fork comes first among the area's nodes).
		UIMapContainer arcade = areas.FirstOrDefault(a => a.world.isArcadeWorld && a.world.levels.Length > 2);
		if (arcade) {
			// Find by level name works because PuzzleNode names each node after its level and
			// parents it directly under the area.
			var third = arcade.transform.Find(arcade.world.levels[2].name).GetComponent<UIMapNodePuzzle>();
			var fork = El("Fork", arcade.transform, 0, 160, 100, 100, typeof(Image)).AddComponent<UIMapNodeFork>();
			// Taking the third node's sibling index pushes the third node one place later, so the
			// fork now precedes it.
			fork.transform.SetSiblingIndex(third.transform.GetSiblingIndex());
			// The first two puzzle nodes are looked up the same way and cast to UIMapNode for the
			// conditions array.
			fork.conditions = new[] { 0, 1 }.Select(i => (UIMapNode)arcade.transform.Find(arcade.world.levels[i].name).GetComponent<UIMapNodePuzzle>()).ToArray();
			// Two conditions give 2 × 2 = 4 pass combinations, one sprite for each stage.
			fork.visualStages = new[] { Sprite("Fork 0"), Sprite("Fork 1"), Sprite("Fork 2"), Sprite("Fork 3") };
			// This replaces the third node's chain link to the second node, so only the fork opens
			// it.
			third.conditions = new UIMapNode[] { fork };
		}
		metaverse.containers = areas.ToArray();
		metaverse.gates = worldsGo.transform;
		metaverse.concepts = El("Concepts", content.transform, 0, 0, 10, 10, typeof(CanvasGroup)).transform;
		metaverse.attractors = El("Attractors", content.transform, 0, 0, 10, 10).transform;
		// This throws if there are no progress worlds, or if the first one has no levels.
		metaverse.levelStartGame = worlds[0].levels[0];

		// The token missile lives on the scrolling content and starts hidden, capped at a linear
		// velocity of 20.
		var token = El("Token Missile", content.transform, 0, 0, 80, 80, typeof(Image), typeof(MissileSeeking));
		metaverse.missileToken = token.GetComponent<MissileSeeking>();
		metaverse.missileToken.maxLinearVelocity = 20;
		token.SetActive(false);
		// The blowfish hangs under the viewport, not the content, so it does not scroll or scale
		// with the map.
		var blowfish = Go("Blowfish", metaverseGo.transform, typeof(RectTransform), typeof(Rigidbody2D), typeof(Animator), typeof(AI_Blowfish));
		blowfish.SetActive(false);
		metaverse.blowfish = blowfish.GetComponent<AI_Blowfish>();

		// The stats popup sits on the content so it moves with the nodes. It is offset by one unit
		// up from a node and starts hidden.
		var stats = El("Stats Popup", content.transform, 0, 0, 500, 300, typeof(UIMapStatsPopup)).GetComponent<UIMapStatsPopup>();
		stats.textTitle = Text("Title", El("Title", stats.transform, 0, 100, 500, 80).transform);
		stats.textTime = Text("Time", El("Time", stats.transform, -120, 0, 240, 80).transform);
		stats.textMoves = Text("Moves", El("Moves", stats.transform, 120, 0, 240, 80).transform);
		stats.objNewBestTime = El("New Best Time", stats.transform, -120, -80, 200, 60, typeof(Image));
		stats.objNewMovesLeft = El("New Moves Left", stats.transform, 120, -80, 200, 60, typeof(Image));
		stats.objHelp = El("Help", stats.transform, 0, -160, 500, 80);
		stats.textHelp = Text("Text", stats.objHelp.transform);
		stats.offsetFromNode = new Vector3(0, 1, 0);
		stats.gameObject.SetActive(false);
		metaverse.popupNodeInfo = stats;

		// The first-run fly-by: its clip ends on the start level at full size and calls back the map.
		var flyBy = Go("Fly By", metaverseGo.transform, typeof(Animator), typeof(AnimationEventRelay));
		flyBy.SetActive(false);
		var relay = flyBy.GetComponent<AnimationEventRelay>();
		// The relay's event gets two listeners: a runtime one that resets zoom and centres the
		// map, and a persistent one that tells the metaverse the fly-by is done.
		relay.event0 = new UnityEvent();
		relay.event0.AddListener(() => {
			// Scale is reset before CenterOn, so centring works on the unzoomed content.
			content.transform.localScale = Vector3.one;
			metaverse.CenterOn(metaverse.FindNodeFor(metaverse.levelStartGame).center, true);
		});
		relay.event0.AddPersistentListener(metaverse.IntroFlyByComplete);
		var flyAnimator = flyBy.GetComponent<Animator>();
		flyAnimator.defaultState = "FlyBy";
		// The FlyBy state fires RelayEvent three seconds in.
		flyAnimator.AddEvent("FlyBy", 3f, "RelayEvent");
		metaverse.animFirstPlayFlyBy = flyAnimator;

		metaverse.textProblem = Text("Problem", El("Problem", map, 0, 0, 900, 200).transform, "Problem");
		metaverse.textProblem.gameObject.SetActive(false);
		var zoom = Btn("Button Zoom", map, metaverse.ToggleZoom, 420, -840, 160, 160);
		// The zoom button's icon image is handed to the metaverse together with the zoom-in and
		// zoom-out sprites set earlier.
		metaverse.imageZoomBtnIcon = Ui<Image>("Icon", zoom.transform);

		var tickets = El("Ticket Counter", map, -340, 860, 300, 120).AddComponent<TicketCounter>();
		tickets.imageCurrency = El("Icon", tickets.transform, -100, 0, 100, 100, typeof(Image)).GetComponent<Image>();
		tickets.textCount = Text("Count", El("Count", tickets.transform, 50, 0, 200, 100).transform);
		tickets.soundOnTickUp = "UI/TickUp";
		metaverse.ticketCounter = tickets;
		// One ticket counter is shared by the map, purchase fulfillment and the endless prize.
		fulfillment.ticketCounter = tickets;

		var infinity = El("Infinity Counter", map, 340, 860, 300, 160, typeof(Image), typeof(Animator), typeof(CanvasGroup), typeof(ShakeIt), typeof(Button)).AddComponent<InfinityCounter>();
		infinity.GetComponent<Button>().onClick.AddPersistentListener(infinity.OnButtonClick);
		Ui("Logo", infinity.transform, typeof(Image));
		// status is captured by the idle listener below, so it must stay the same object.
		var status = Ui("Status", infinity.transform);
		infinity.textCount = Text("Count", El("Count", status.transform, 0, 30, 200, 80).transform);
		infinity.textTimer = Text("Timer", El("Timer", status.transform, 0, -40, 200, 60).transform);
		El("Play", infinity.transform, 0, -110, 200, 60, typeof(Image));
		infinity.pointerFirstTime = El("Pointer", infinity.transform, 0, -200, 100, 100, typeof(Image));
		// Its idle clip shows the status and play parts again that a click hid.
		var idle = infinity.gameObject.AddComponent<AnimationEventRelay>();
		idle.event0 = new UnityEvent();
		// Play is found by name each time the event fires, so it depends on the El named "Play"
		// staying a direct child of the counter.
		idle.event0.AddListener(() => { status.SetActive(true); infinity.transform.Find("Play").gameObject.SetActive(true); });
		infinity.GetComponent<Animator>().defaultState = "Idle";
		// The Idle state fires RelayEvent at its start.
		infinity.GetComponent<Animator>().AddEvent("Idle", 0f, "RelayEvent");
		infinity.metaverse = metaverse;
		// Free and premium both point at the endless world's first level. This throws if that
		// world has no levels.
		infinity.puzzleFreeToPlay = infinity.puzzlePremium = endless.levels[0];
		infinity.productPremium = fullGame;
		infinity.infinityWorld = endless;
		metaverse.infinityCounter = infinity;

		var buttons = El("Settings Buttons", map, -400, -840, 200, 200).AddComponent<UIButtonSettings>();
		buttons.screenManager = screenManager;
		// Both buttons are made with no click action here. Their owner gets them through its
		// fields.
		buttons.buttonSettings = Btn("Button Settings", buttons.transform, null, 0, 0, 160, 160);
		buttons.buttonUpgrade = Btn("Button Upgrade", buttons.transform, null, 200, 0, 160, 160);
		buttons.pointerForAchievements = El("Pointer Achievements", buttons.transform, 0, 150, 100, 100, typeof(Image));
		buttons.productForUpgrade = fullGame;
		metaverse.buttonSettings = buttons.gameObject;

		var loader = Overlay("Loading Overlay", map, typeof(BackgroundForWorld)).AddComponent<UIMapLoader>();
		loader.thumbnail = Thumbnail("Thumbnail", loader.transform, 0, 200, 600);
		// An empty term leaves Term unset, so the name label starts without a translation.
		loader.textForPuzzleName = Loc("Name", loader.transform, "", 0, -250).GetComponent<TMP_Text>();
		loader.spinner = El("Spinner", loader.transform, 0, -500, 150, 150, typeof(Image));
		metaverse.overlayLoading = loader;

		// The map's own overlays: system zoom warning, profile changed in the cloud, full-game offer, review prompt.
		var message = Overlay("Popup Message", map);
		Text("Text", El("Text", message.transform, 0, 0, 900, 400).transform, "Display zoom is on");
		// OK fades the popup out through its own UIFader.
		Back(Btn("OK", message.transform, message.GetComponent<UIFader>().fadeOut, 0, -400));
		metaverse.overlayPopupMessage = message;
		var changed = Overlay("Overlay Profile Changed", map);
		Text("Text", El("Text", changed.transform, 0, 0, 900, 400).transform, "Your progress was updated from the cloud");
		Back(Btn("OK", changed.transform, changed.GetComponent<UIFader>().fadeOut, 0, -400));
		metaverse.overlayProfileChanged = changed;
		var iap = Overlay("Overlay IAP Full Game", map);
		// closable is true here, so the offer gets a back-wired close button. Its fader is the
		// overlay's, so the offer can hide the whole overlay.
		IapOffer("Offer", iap.transform, fullGame, true).fader = iap.GetComponent<UIFader>();
		metaverse.overlayIapFullGame = iap;

		// The level that opens endless (Profile.canPlayInfinity's) wears the endless concept badge,
		// and a prize beside it pays a ticket per colour into the counter that its win shows.
		UIMapNodePuzzle opener = content.GetComponentsInChildren<UIMapNodePuzzle>(true).FirstOrDefault(n => n.puzzle.guid == "fd02d3ad977c74fd5a432e1600284880");
		if (opener) {
			// The prize shares the opener's parent, the area, so they use the same coordinate
			// space. An opener at (-180, -160) puts the prize at (-470, -160).
			Vector2 at = ((RectTransform)opener.transform).anchoredPosition;
			var prize = El("Prize", opener.transform.parent, at.x - 290, at.y, 150, 150, typeof(Image)).AddComponent<UIMapNodePrize>();
			prize.conditions = new UIMapNode[] { opener };
			prize.visualStages = new[] { Sprite("Prize Closed"), Sprite("Prize Open") };
			prize.childPrizeIcon = El("Icon", prize.transform, 0, 0, 100, 100, typeof(Image));
			prize.ticketCounter = tickets;
			// Three colours are listed.
			prize.ticketColors = new[] { Color.red, Color.yellow, Color.blue };
			var missiles = Go("Ticket Missiles", map, typeof(EffectsManager), typeof(MissileManager)).GetComponent<MissileManager>();
			missiles.effectsManager = missiles.GetComponent<EffectsManager>();
			// The ticket missile template goes under the inactive Prefabs object and is capped at
			// velocity 20, like the token missile.
			missiles.prefabTicketMissile = El("Ticket Missile", prefabs.transform, 0, 0, 60, 60, typeof(Image), typeof(MissileSeeking));
			missiles.prefabTicketMissile.GetComponent<MissileSeeking>().maxLinearVelocity = 20;
			prize.missileManager = missiles;

			var conceptScreen = Overlay("Concept Popup", map, typeof(UIConceptPopup)).GetComponent<UIConceptPopup>();
			conceptScreen.screenManager = screenManager;
			conceptScreen.fader = conceptScreen.GetComponent<UIFader>();
			conceptScreen.thumbnail = Thumbnail("Thumbnail", conceptScreen.transform, 0, -50, 400);
			var conceptMessage = El("Message", conceptScreen.transform, 0, 400, 900, 300, typeof(Image), typeof(Animator)).AddComponent<UIPopupMessage>();
			conceptMessage.badge = El("Badge", conceptMessage.transform, -350, 0, 150, 150, typeof(Image)).GetComponent<Image>();
			conceptMessage.text = Text("Text", El("Text", conceptMessage.transform, 80, 0, 700, 250).transform);
			// The text's Localize event calls the popup message back each time a translation is
			// applied.
			conceptMessage.text.gameObject.AddComponent<Localize>().LocalizeEvent.AddListener(conceptMessage.OnLocalize);
			PopupEvents(conceptMessage.GetComponent<Animator>());
			conceptScreen.popup = conceptMessage;
			Btn("Play", conceptScreen.transform, conceptScreen.OnClickPlay, 150, -450);
			// Dismiss is the popup's back button. Play sits mirrored on the right.
			Back(Btn("Dismiss", conceptScreen.transform, conceptScreen.OnClickDismiss, -150, -450));

			// The concept badge is placed in the metaverse's Concepts container but is attached to
			// the opener node.
			var concept = El("Concept Endless", metaverse.concepts, 0, 0, 120, 120).AddComponent<UIMapConcept>();
			concept.attachToNode = opener;
			concept.conceptGroup = "endless";
			concept.message = "Map/Concept/Endless";
			concept.badge = Sprite("Concept Endless");
			concept.childLocked = El("Locked", concept.transform, 0, 0, 120, 120, typeof(Image));
			concept.childReady = El("Ready", concept.transform, 0, 0, 120, 120, typeof(Image), typeof(Button));
			// The Ready child is the only clickable part. Its click shows the concept overlay set
			// below.
			concept.childReady.GetComponent<Button>().onClick.AddPersistentListener(concept.OnButtonShowConcept);
			concept.burstEffect = Go("Burst", concept.transform, typeof(ParticleSystem));
			concept.overlay = conceptScreen;
		}

		var review = Overlay("Review Prompt", map).AddComponent<UIReviewPrompt>();
		// This builds one hidden panel per question and returns its Animator. Answers stack at y =
		// 50, -100, -250, and so on, 150 apart.
		Func<string, (string, UnityAction)[], Animator> popup = (name, answers) => {
			var p = El(name, review.transform, 0, 0, 900, 900, typeof(Image), typeof(Animator));
			Text("Question", El("Question", p.transform, 0, 250, 800, 200).transform, name);
			// An answer's clip (its "show" turned off) hides the popup.
			for (int i = 0; i < answers.Length; i++) Btn(answers[i].Item1, p.transform, answers[i].Item2, 0, 50 - i * 150, 600, 120).onClick.AddListener(() => p.SetActive(false));
			p.SetActive(false);
			return p.GetComponent<Animator>();
		};
		review.popupInitialPrompt = popup("Enjoying Foam?", new (string, UnityAction)[] { ("Happy", review.OnResponse_PromptHappy), ("Sad", review.OnResponse_PromptSad) });
		// The happy response and the happy follow-up offer the same three answers under different
		// questions.
		review.popupHappyResponse = popup("Rate us?", new (string, UnityAction)[] { ("Review", review.OnResponse_GoReviewProduct), ("Later", review.OnResponse_HappyLater), ("No Thanks", review.OnResponse_NoThanks) });
		review.popupSadResponse = popup("Tell us why?", new (string, UnityAction)[] { ("Support", review.OnResponse_GoSupportPage), ("No Thanks", review.OnResponse_NoThanks) });
		review.popupHappyFollowup = popup("Rate us now?", new (string, UnityAction)[] { ("Review", review.OnResponse_GoReviewProduct), ("Later", review.OnResponse_HappyLater), ("No Thanks", review.OnResponse_NoThanks) });
		metaverse.overlayReviewPrompt = review;

		// Back on the map asks to quit.
		metaverse.canvasNewGame = canvasQuit.gameObject;
		Text("Question", El("Question", canvasQuit.transform, 0, 200, 900, 200).transform, "Quit?");
		Btn("Quit", canvasQuit.transform, levelManager.QuitApplication, 0, -100, 400, 140);
		// Stay is the back button, so the back key on the quit screen returns to the map screen.
		Back(Btn("Stay", canvasQuit.transform, () => screenManager.SwitchToScreen(canvasMap.gameObject), 0, -300, 400, 140));
		// Like the settings canvas, the quit canvas starts hidden, and the screen manager opens
		// it.
		canvasQuit.gameObject.SetActive(false);

		notifications.levelManager = levelManager;
		notifications.metaverse = metaverse;
		// Both platforms start notifications from the last level of the first progress world.
		notifications.levelToBeginIOS = notifications.levelToBeginAndroid = worlds[0].levels.Last();
		notifications.worldInfinite = endless;
		notifications.promptFirst = "Notification/Prompt/First";
		notifications.promptSecond = "Notification/Prompt/Second";
		notifications.soundFiles = new[] { "notify_0.wav", "notify_1.wav", "notify_2.wav" };

		// The settings canvas: a carousel of pages with its dots, title, arrows and close button.
		Transform set = canvasSettings.transform;
		var blur = Ui("Background Blur", set, typeof(RawImage), typeof(BackgroundBlur));
		blur.GetComponent<BackgroundBlur>().cameraSource = cam;
		// The carousel is a 1080 × 1600 page area, and every Page matches that size.
		var settings = Carousel("Carousel", set, 0, -60, 1080, 1600);
		buttons.settingsMenu = settings;
		// The title is a Loc centred inside a 900 × 120 El at the top of the canvas.
		settings.textTitle = Loc("Title", El("Title", set, 0, 860, 900, 120).transform, "Settings/Title/Profiles", 0, 0);
		settings.textTitle.gameObject.AddComponent<ShakeIt>();
		Btn("Prev", set, settings.GotoPrevMenu, -440, 860, 140, 140);
		Btn("Next", set, settings.GotoNextMenu, 440, 860, 140, 140);
		Back(Btn("Close", set, () => screenManager.SwitchToScreen(canvasMap.gameObject), 0, -880, 300, 120));
		var dots = El("Menu Map", set, 0, 760, 600, 60, typeof(CanvasGroup), typeof(UIFader));
		settings.menuMap = Ui<UIMenuMap>("Dots", dots.transform);
		// The pages' parent is the carousel's content. Their sibling order is the carousel order:
		// Profiles, Settings, Achievements, Display, Credits, Upgrade.
		Transform pages = settings.container;

		// Profiles: the slot template, and the name, reset and delete prompts.
		var profiles = Page<UIScreenProfiles>("Profiles", pages);
		profiles.scroller = Ui<ScrollRect>("Scroller", profiles.transform);
		// The slots container is also the scroller's content, which scrolls vertically only.
		profiles.containerSlots = El("Slots", profiles.scroller.transform, 0, 0, 1000, 1400, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		profiles.scroller.content = (RectTransform)profiles.containerSlots.transform;
		profiles.scroller.horizontal = false;
		profiles.scrollbarGroup = El("Scrollbar", profiles.transform, 500, 0, 20, 1400, typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		// ProfileSlot makes the first child of Slots.
		ProfileSlot("Slot 1", profiles.containerSlots.transform);
		profiles.overlayRename = Panel("Rename", profiles.transform);
		profiles.localizeRenameTitle = Loc("Title", profiles.overlayRename.transform, "Profiles/NewNameTitle", 0, 400);
		profiles.termTitleRename = "Profiles/RenameTitle";
		profiles.termTitleNewName = "Profiles/NewNameTitle";
		profiles.menuOfNames = Carousel("Names", profiles.overlayRename.transform, 0, 100, 600, 200);
		// Content width sizes each menu to its content rather than to the carousel.
		profiles.menuOfNames.menuWidthType = UICarouselMenu.MenuWidthType.Content;
		Btn("Prev", profiles.overlayRename.transform, profiles.menuOfNames.GotoPrevMenu, -400, 100, 140, 140);
		Btn("Next", profiles.overlayRename.transform, profiles.menuOfNames.GotoNextMenu, 400, 100, 140, 140);
		profiles.prefabNameMenuItem = El("Name", prefabs.transform, 0, 0, 600, 200, typeof(TextMeshProUGUI), typeof(Localize));
		// Only the confirm button's Image is kept, so its sprite can switch between the rename and
		// new-name sprites set below.
		profiles.buttonRenameConfirm = Btn("Confirm", profiles.overlayRename.transform, profiles.OnProfileRenameConfirm, 150, -200).GetComponent<Image>();
		profiles.spriteConfirmRename = Sprite("Confirm Rename");
		profiles.spriteConfirmNewName = Sprite("Confirm New Name");
		Btn("Cancel", profiles.overlayRename.transform, profiles.OnProfilePromptClose, -150, -200);
		profiles.overlayReset = Panel("Reset", profiles.transform);
		// The reset and delete titles get parameter managers so a translated title can take
		// parameters.
		profiles.paramsResetTitle = Loc("Title", profiles.overlayReset.transform, "Profiles/ResetTitle", 0, 200).gameObject.AddComponent<LocalizationParamsManager>();
		Btn("Confirm", profiles.overlayReset.transform, profiles.OnProfileResetConfirm, 150, -200);
		Btn("Cancel", profiles.overlayReset.transform, profiles.OnProfilePromptClose, -150, -200);
		profiles.overlayDelete = Panel("Delete", profiles.transform);
		profiles.paramsDeleteTitle = Loc("Title", profiles.overlayDelete.transform, "Profiles/DeleteTitle", 0, 200).gameObject.AddComponent<LocalizationParamsManager>();
		Btn("Confirm", profiles.overlayDelete.transform, profiles.OnProfileDeleteConfirm, 150, -200);
		Btn("Cancel", profiles.overlayDelete.transform, profiles.OnProfilePromptClose, -150, -200);

		// Settings: volumes, language, colour vision, low power, purchases.
		var page = Page<UIScreenSettings>("Settings", pages);
		// Each slider calls its change handler and then the shared save handler, both wired inside
		// Slider.
		page.sliderMusic = Slider("Music", page.transform, 600, page.onMusicSliderValueChanged, page.onChangeSaveSettings);
		page.sliderSounds = Slider("Sounds", page.transform, 450, page.onSoundsSliderValueChanged, page.onChangeSaveSettings);
		page.menuOfLanguages = Carousel("Languages", page.transform, 0, 250, 600, 140);
		page.menuOfLanguages.menuWidthType = UICarouselMenu.MenuWidthType.Content;
		// Each language item is named by its code, sized like the carousel and placed in its
		// container.
		foreach (string code in new[] { "en", "de" }) El(code, page.menuOfLanguages.container, 0, 0, 600, 140, typeof(TextMeshProUGUI), typeof(Localize));
		Btn("Prev Language", page.transform, page.menuOfLanguages.GotoPrevMenu, -400, 250, 140, 140);
		Btn("Next Language", page.transform, page.menuOfLanguages.GotoNextMenu, 400, 250, 140, 140);
		// The ToggleGroup on the page keeps at most one vision toggle on.
		var visionGroup = page.gameObject.AddComponent<ToggleGroup>();
		// Three toggles stacked from y = 50 in steps of -150 (50, -100, -250). Each loads the
		// ColorSet of the same name, which Resources.Load returns as null if missing.
		page.visionToggles = new[] { ("normal", "Settings/Vision/Normal"), ("colorblind", "Settings/Vision/Colorblind"), ("night", "Settings/Vision/Night") }.Select((v, i) => {
			var t = new UIScreenSettings.VisionToggle { colorset = Resources.Load<ColorSet>("ColorSets/" + v.Item1), termEnabledHelp = v.Item2 };
			// isOn is ignored. Any change calls the page's vision handler, which reads the toggles
			// itself.
			t.toggle = Toggle("Vision " + v.Item1, page.transform, 50 - i * 150, isOn => page.onVisionToggleChanged());
			t.toggle.group = visionGroup;
			t.helpSubtext = Loc("Help", t.toggle.transform, v.Item2, 300, 0);
			// Only the night set needs the full-game product, and it gets a locked help term.
			if (v.Item1 == "night") { t.requireProduct = fullGame; t.termDisabledHelp = "Settings/Vision/Locked"; }
			return t;
		}).ToArray();
		page.toggleLowPower = Toggle("Low Power", page.transform, -450, isOn => page.OnLowPowerValueChange());
		page.textListIaps = Text("Purchases", El("Purchases", page.transform, 0, -650, 900, 200).transform);

		var achievements = Page<UIScreenAchievements>("Achievements", pages);
		achievements.scroller = Ui<ScrollRect>("Scroller", achievements.transform);
		achievements.scroller.horizontal = false;
		achievements.containerForSlots = (RectTransform)El("Slots", achievements.scroller.transform, 0, 0, 1000, 1400).transform;
		achievements.scroller.content = achievements.containerForSlots;
		achievements.scrollbarGroup = El("Scrollbar", achievements.transform, 500, 0, 20, 1400, typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		achievements.textProgress = Text("Progress", El("Progress", achievements.transform, 0, 740, 400, 80).transform);
		// The three slot kinds are separate templates under Prefabs, each left inactive by
		// AchievementSlot.
		achievements.prefabSlotNormal = AchievementSlot("Slot Normal", prefabs.transform).gameObject;
		achievements.prefabSlotHidden = AchievementSlot("Slot Hidden", prefabs.transform).gameObject;
		achievements.prefabSlotIncremental = AchievementSlot("Slot Incremental", prefabs.transform).gameObject;

		Page<UIScreenDisplay>("Display", pages);

		// The credits page reuses the settings component, given an empty toggle array.
		var credits = Page<UIScreenSettings>("Credits", pages);
		credits.visionToggles = new UIScreenSettings.VisionToggle[0];
		credits.scrollCredits = Ui<ScrollRect>("Scroller", credits.transform);
		credits.scrollCredits.horizontal = false;
		credits.scrollCredits.content = (RectTransform)El("Text", credits.scrollCredits.transform, 0, 0, 900, 3000, typeof(TextMeshProUGUI)).transform;
		credits.scrollCredits.content.GetComponent<TextMeshProUGUI>().text = "Foam\nA game of bubbles";
		foreach (var (key, x) in new[] { ("website", -300), ("privacy", 0), ("support", 300) })
			Btn("Link " + key, credits.transform, () => credits.openCompanyURL(key), x, -700, 250, 100);

		var upgrade = Page<UIScreenSettings>("Upgrade", pages);
		upgrade.visionToggles = new UIScreenSettings.VisionToggle[0];
		upgrade.productOffered = fullGame;
		// closable is false here, so the page's offer has no close button.
		IapOffer("Offer", upgrade.transform, fullGame, false);
		buttons.menuAchievements = achievements.gameObject;
		buttons.menuUpgrade = upgrade.gameObject;

		// This runs after all six pages exist and makes one dot per page in carousel order. The
		// ring is added last, so it draws over the dots.
		foreach (Transform p in pages) El(p.name, settings.menuMap.transform, 0, 0, 40, 40, typeof(Image));
		settings.menuMap.ring = (RectTransform)El("Ring", settings.menuMap.transform, 0, 0, 60, 60, typeof(Image)).transform;
		// The settings canvas starts hidden until the screen manager switches to it.
		canvasSettings.gameObject.SetActive(false);
	}
}

/// The Menu builder's small parts: positioned UI elements, buttons wired as in the inspector, and the
/// repeated pieces of the map and the settings pages.
static class MenuKit
{
	/// A UI element of size w x h whose centre sits at x,y from its parent's centre.
	public static GameObject El(string name, Transform parent, float x, float y, float w, float h, params Type[] components)
	{
		// The element is centre-anchored. Components are added after positioning, in the order
		// given, so callers can use GetComponent on the returned object.
		var go = Build.Ui(name, parent);
		Build.At(go, 0.5f, 0.5f, x, y, w, h);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	/// A button whose click calls the target's method as a scene-wired (persistent) listener.
	public static Button Btn(string name, Transform parent, UnityAction onClick, float x = 0, float y = 0, float w = 250, float h = 120)
	{
		// This forwards to Build.Button with a "Label" child and centre anchors. The default size
		// is 250 × 120.
		return Build.Button(name, parent, onClick, true, "Label", 0.5f, 0.5f, x, y, w, h);
	}

	/// Marks a button as the one the Cancel key (Android back) clicks.
	public static Button Back(Button b)
	{
		// The same button is returned, so Back can wrap a Btn call inline.
		b.gameObject.AddComponent<UIBackButton>();
		return b;
	}

	/// A term's label of 900 x 120 centred at x,y; a term given shows its translation at once.
	public static Localize Loc(string name, Transform parent, string term, float x = 0, float y = 0)
	{
		// The size is fixed at 900 × 120 whatever the caller needs. A null or empty term leaves
		// Term untouched.
		var loc = Build.Term(name, parent);
		Build.At(loc.gameObject, 0.5f, 0.5f, x, y, 900, 120);
		if (!string.IsNullOrEmpty(term)) loc.Term = term;
		return loc;
	}

	/// A full-screen panel that fades in and out (UIFader over a CanvasGroup), hidden at start.
	public static GameObject Overlay(string name, Transform parent, params Type[] components)
	{
		var go = Build.Ui(name, parent, typeof(Image), typeof(CanvasGroup), typeof(UIFader));
		// A black backdrop at 60% opacity.
		go.GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);
		foreach (Type t in components) go.AddComponent(t);
		// Extra components are added before the object is deactivated, and GetComponent still
		// finds them on the inactive object.
		go.SetActive(false);
		return go;
	}

	/// A prompt panel over a page, hidden at start.
	public static GameObject Panel(string name, Transform parent)
	{
		var go = El(name, parent, 0, 0, 1000, 1000, typeof(Image));
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// Each thumbnail gets two new materials of its own on the UI/Default shader, one named for
	/// normal display and one for grayscale.
	/// </summary>
	public static UILevelThumbnail Thumbnail(string name, Transform parent, float x, float y, float size)
	{
		var t = El(name, parent, x, y, size, size, typeof(Image), typeof(UILevelThumbnail)).GetComponent<UILevelThumbnail>();
		t.materialNormal = new Material(Shader.Find("UI/Default")) { name = "Thumbnail" };
		t.materialGrayscale = new Material(Shader.Find("UI/Default")) { name = "Thumbnail Grayscale" };
		return t;
	}

	/// <summary>
	/// Returns a new Shaker on each call, so no two ShakeIt lists share an instance.
	/// </summary>
	static ShakeIt.Shaker Pulse() { return new ShakeIt.Shaker(ShakeIt.Shaker.Effect.SineWave, ShakeIt.Shaker.Target.Scaling, Vector3.one * 0.05f, 4f, 0.5f); }

	/// A puzzle node: frame, thumbnail and token children in that order, playable after the node before it.
	public static UIMapNodePuzzle PuzzleNode(LevelAsset level, Transform area, float x, float y, UIMapNode after)
	{
		// The node is named after its level, which the fork's Find calls in Menu rely on. The node
		// carries one pulse and its thumbnail carries two.
		var go = El(level.name, area, x, y, 270, 270, typeof(ShakeIt));
		go.GetComponent<ShakeIt>().shakers.Add(Pulse());
		El("Frame", go.transform, 0, 0, 270, 270, typeof(Image));
		var thumb = Thumbnail("Thumb", go.transform, 0, 0, 230);
		thumb.gameObject.AddComponent<ShakeIt>().shakers.AddRange(new[] { Pulse(), Pulse() });
		El("Token", go.transform, 0, -120, 60, 60, typeof(Image));
		var node = go.AddComponent<UIMapNodePuzzle>();
		node.puzzle = level;
		// With no node before it, a node gets an empty array, not null.
		node.conditions = after != null ? new[] { after } : new UIMapNode[0];
		return node;
	}

	/// A world's gate: progress k/n after its last node and, into a next world, the unlock button; the
	/// unlock clip turns the next world on halfway through.
	public static UIMapNodeGate Gate(World world, Transform gates, float y, UIMapNode last, bool toNextWorld)
	{
		var go = El("Gate " + world.groupID, gates, 0, y, 300, 300, typeof(Image), typeof(Animator));
		var gate = go.AddComponent<UIMapNodeGate>();
		gate.world = world;
		// The gate opens on the area's last puzzle node alone.
		gate.conditions = new[] { last };
		gate.textStatus = Build.Text("Status", El("Status", go.transform, 0, -40, 260, 80).transform);
		// A null term leaves the world name unset here.
		gate.textWorldName = Loc("Name", go.transform, null, 0, 110);
		gate.imageToken = El("Token", go.transform, 0, 40, 80, 80, typeof(Image)).GetComponent<Image>();
		gate.imageProgressBar = El("Bar", go.transform, 0, -100, 260, 30, typeof(Image)).GetComponent<Image>();
		gate.tweenBar = AnimationCurve.Linear(0, 0, 1, 1);
		gate.gradientBrightness = new Gradient();
		gate.childLocked = El("Locked", go.transform, 0, 0, 120, 120, typeof(Image));
		gate.childReady = El("Ready", go.transform, 0, 0, 120, 120, typeof(Image));
		gate.burstOnUnlock = Build.Go("Burst", go.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		// For the last world, the gate stops here, with no unlock button and no clip events.
		if (!toNextWorld) return gate;
		Animator animator = go.GetComponent<Animator>();
		// The Unlock clip fires its middle handler at 0.5 seconds and its end handler at 1.5
		// seconds.
		animator.AddEvent("Unlock", 0.5f, "OnUnlockAnimationMiddle");
		animator.AddEvent("Unlock", 1.5f, "OnUnlockAnimationEnd");
		gate.button = Btn("Unlock", go.transform, gate.OnButtonUnlock, 0, -170, 220, 90);
		// The controller leaves "ready" for the unlock clip when the button clears both flags.
		gate.button.onClick.AddListener(() => {
			// The clip plays only while the next world is still locked and the Animator's locked
			// and ready bools are both false.
			if (!gate.isNextWorldUnlocked && !animator.GetBool("locked") && !animator.GetBool("ready")) animator.Play("Unlock");
		});
		return gate;
	}

	/// A horizontal carousel: a ScrollRectEx whose content holds the menus.
	public static UICarouselMenu Carousel(string name, Transform parent, float x, float y, float w, float h)
	{
		var go = El(name, parent, x, y, w, h, typeof(Image), typeof(ScrollRectEx));
		// Transparent, but still a raycast target, so swipes anywhere in the carousel reach the
		// scroller.
		go.GetComponent<Image>().color = Color.clear;
		var scroller = go.GetComponent<ScrollRectEx>();
		scroller.vertical = false;
		// Menus starts at the carousel's own size and is both the scroller's content and the
		// carousel's container, where pages and items are added.
		scroller.content = (RectTransform)El("Menus", go.transform, 0, 0, w, h).transform;
		var carousel = go.AddComponent<UICarouselMenu>();
		carousel.container = scroller.content;
		// Scrolling reports each position change to the carousel.
		scroller.onValueChanged.AddPersistentListener(carousel.OnScrollMenus);
		return carousel;
	}

	public static T Page<T>(string name, Transform pages) where T : Component
	{
		return El(name, pages, 0, 0, 1080, 1600).AddComponent<T>();
	}

	public static Slider Slider(string name, Transform parent, float y, UnityAction<float> onChange, UnityAction onSave)
	{
		var s = El(name, parent, 0, y, 800, 80, typeof(Image), typeof(Slider)).GetComponent<Slider>();
		s.fillRect = (RectTransform)Build.Ui("Fill", s.transform, typeof(Image)).transform;
		s.onValueChanged.AddPersistentListener(onChange);
		// The no-argument save action is wrapped in a float lambda so it fits onValueChanged. It
		// is added after onChange, so it follows it.
		s.onValueChanged.AddPersistentListener(v => onSave());
		// The label sits 520 left of the bar's centre and shows the slider's name.
		Build.Text("Label", El("Label", s.transform, -520, 0, 240, 80).transform, name);
		return s;
	}

	public static Toggle Toggle(string name, Transform parent, float y, UnityAction<bool> onChange)
	{
		// All toggles sit at x = -350, and the caller chooses only y.
		var t = El(name, parent, -350, y, 100, 100, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		t.graphic = Build.Ui<Image>("Checkmark", t.transform);
		t.onValueChanged.AddPersistentListener(onChange);
		return t;
	}

	/// The profile slot template (the first child of the slots): name, counts, thumbnail and its buttons.
	public static UIProfileSlot ProfileSlot(string name, Transform slots)
	{
		// y = 550 in a 1400-high container puts the 220-high slot's top edge at 660, just inside
		// the top at 700.
		var go = El(name, slots, 0, 550, 1000, 220, typeof(CanvasGroup));
		var slot = go.AddComponent<UIProfileSlot>();
		slot.imageHighlight = Build.Ui<Image>("Highlight", go.transform);
		// Highlight is the first child made under the slot, so GetChild(0) puts the main click
		// button on it.
		go.transform.GetChild(0).gameObject.AddComponent<Button>().onClick.AddPersistentListener(slot.OnMainSlotClick);
		slot.imageSelected = El("Selected", go.transform, -480, 0, 20, 200, typeof(Image)).GetComponent<Image>();
		// The slot's own CanvasGroup is the group faded for a new player.
		slot.groupToFadeForNewPlayer = slot.GetComponent<CanvasGroup>();
		slot.thumb = Thumbnail("Thumb", go.transform, -380, 0, 180);
		slot.localizeProfileName = Loc("Name", go.transform, null, -50, 50);
		slot.textPuzzles = Build.Text("Puzzles", El("Puzzles", go.transform, -150, -50, 200, 80).transform);
		slot.textAchievements = Build.Text("Achievements", El("Achievements", go.transform, 100, -50, 200, 80).transform);
		slot.imageEditIcon = El("Edit", go.transform, 250, 50, 60, 60, typeof(Image)).GetComponent<Image>();
		slot.imageCloudIcon = El("Cloud", go.transform, 320, 50, 60, 60, typeof(Image)).GetComponent<Image>();
		var button = Btn("Button", go.transform, slot.OnButtonClick, 400, 0, 160, 160);
		slot.imageButton = button.GetComponent<Image>();
		slot.spriteButtonPlay = Build.Sprite("Play");
		slot.spriteButtonNew = Build.Sprite("New");
		slot.spriteButtonDelete = Build.Sprite("Delete");
		slot.spriteButtonRestart = Build.Sprite("Restart");
		return slot;
	}

	/// An achievement row, inactive: it fills itself when it is shown.
	public static UIAchievementSlot AchievementSlot(string name, Transform parent)
	{
		// Each row is 900 × 160 with its name, progress, bar, icon and done mark as fixed
		// children.
		var go = El(name, parent, 0, 0, 900, 160, typeof(Image));
		var slot = go.AddComponent<UIAchievementSlot>();
		slot.textName = Build.Text("Name", El("Name", go.transform, -100, 30, 600, 80).transform);
		slot.textProgress = Build.Text("Progress", El("Progress", go.transform, 300, 30, 200, 80).transform);
		slot.imageBar = El("Bar", go.transform, 0, -50, 800, 20, typeof(Image)).GetComponent<Image>();
		slot.imageIcon = El("Icon", go.transform, -400, 0, 100, 100, typeof(Image)).GetComponent<Image>();
		slot.objDone = El("Done", go.transform, 400, 0, 80, 80, typeof(Image));
		go.SetActive(false);
		return slot;
	}

	/// The purchase offer of one product: texts, price, an IAP buy button and (on an overlay) a close button.
	public static UIPopupIAP IapOffer(string name, Transform parent, IAP_Product product, bool closable)
	{
		var go = El(name, parent, 0, 0, 900, 1000, typeof(Image));
		var buy = El("Buy", go.transform, 0, -200, 400, 140, typeof(Image), typeof(Button)).AddComponent<IAP_Button>();
		// Both purchase events are created empty, so listeners can be added to them without a null
		// check.
		buy.onPurchaseComplete = new IAP_Button.OnPurchaseCompletedEvent();
		buy.onPurchaseFailed = new IAP_Button.OnPurchaseFailedEvent();
		var offer = go.AddComponent<UIPopupIAP>();
		offer.product = product;
		offer.buttonBuy = buy;
		offer.textTitle = Build.Text("Title", El("Title", go.transform, 0, 350, 800, 120).transform);
		offer.textDescription = Build.Text("Description", El("Description", go.transform, 0, 150, 800, 200).transform);
		offer.textPrice = Build.Text("Price", El("Price", go.transform, 0, -50, 400, 100).transform);
		// The close button calls the offer's own close handler and is wired as the back button.
		if (closable) Back(Btn("Close", go.transform, offer.OnButtonClose, 0, -400));
		return offer;
	}
}
