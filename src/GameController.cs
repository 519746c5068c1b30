using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using VectorExtensions;
using UnityStandardAssets.ImageEffects;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;



[DisallowMultipleComponent]
public class GameController : MonoBehaviour {

      //===============================
      [System.Serializable]
      public class AudioClips {

            [System.Serializable]
            public class MatchTune {
                  public string[] events;
            }

            // Edge events
            [Fabric.FabricEvent] public string[] eventsToPause;
            [Fabric.FabricEvent] public string FillBubble;
            [Fabric.FabricEvent] public string CutToMix;
            [Fabric.FabricEvent] public string NewColorMade;
            [Fabric.FabricEvent] public string IllegalOutside;
            [Fabric.FabricEvent] public string IllegalBlackBubble;
            [Fabric.FabricEvent] public string IllegalRestricted;

            // Cell events
            [Fabric.FabricEvent] public string EdgeSnap;
            [Fabric.FabricEvent] public string EdgeFlip;

            public AudioClip CellCollapse;
            public AudioClip CellCollapseRare;
            public AudioClip BigPop;
            [Fabric.FabricEvent] public string NewBubble;

            // Match & Wild events
            [Fabric.FabricEvent] public string WildAppears;
            [Fabric.FabricEvent] public string WildDeflated;
            [Fabric.FabricEvent] public string PlaceWild;
            [Fabric.FabricEvent] public string UltraMatch;
            public MatchTune[] MatchTunes;

            // Win Events
            [Fabric.FabricEvent] public string RingHighlight;
            [Fabric.FabricEvent] public string GoalCirclePing;
            [Fabric.FabricEvent] public string MoveBoundary;
            [Fabric.FabricEvent] public string ShuffleBubble;

            [Fabric.FabricEvent] public string OutOfMoves;

            //------------------------
            public void Pause(bool pause) 
            {
                  if (Fabric.EventManager.Instance == null) return;

                  for (int i = 0; i < eventsToPause.Length; ++i) {
                        Fabric.EventAction action = pause ? Fabric.EventAction.PauseSound : Fabric.EventAction.UnpauseSound;
                        Fabric.EventManager.Instance.PostEvent(eventsToPause[i], action);
                  }
            }

            public void Stop() 
            {
                  if (Fabric.EventManager.Instance == null) return;

                  for (int i = 0; i < eventsToPause.Length; ++i) {
                        Fabric.EventManager.Instance.PostEvent(eventsToPause[i], (Fabric.EventAction)21);
                  }
            }
      }

      //===============================
      [System.Serializable]
      public class HUD {
            public Canvas canvasHeader;
            public bool landscape;

            [Header("Header")]
            public UIFader fader;
            public UIToolboxView toolboxView;
            public GridLayoutGroup layoutCounters;
            public TicketCounter ticketCounter;
            public UIPopupMixHelp popupMixHelp;
            public GameObject tipCurrentMove;
            public GameObject infinityGoHome;

            [Header("Sub Header")]
            public Animator barGoodJob;
            public GameObject textHelp;
            public TextMeshProUGUI textTitle;
            public float timeToShowTitle = 1.0f;

            [Header("Footer")]
            public Button buttonRestart;
            public Button buttonPause;
            public UIAttributesBar attributesBar;
            public RectTransform popupsContainer;

            //------------------------
            public bool isGoodJobBarShowing {
                  // The bar counts as showing whenever layer 0 is not in Idle, including while it
                  // animates in or out.
                  get { return barGoodJob && !AnimationUtils.isPlaying(barGoodJob, "Idle", 0); }
            }

            //------------------------
            public void openGoodJobBar(string msg) {
                  if (barGoodJob == null) return;

                  TextMeshProUGUI label = barGoodJob.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
                  label.text = msg;

                  barGoodJob.Play("Appear");

                  RectTransform barTransform = barGoodJob.transform as RectTransform;

                  // Bars wider than 1024 are re-anchored at the centre and clamped to 1024 wide.
                  if (barTransform.rect.width > 1024.0f) {
                        barTransform.anchorMin = new Vector2(0.5f, barTransform.anchorMin.y);
                        barTransform.anchorMax = new Vector2(0.5f, barTransform.anchorMax.y);
                        barTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1024.0f);
                  }
            }

            //------------------------
            public void showParts(bool show) 
            {
                  if (show) {
                        if (fader) fader.gameObject.SetActive(true);
                        if (canvasHeader) canvasHeader.gameObject.SetActive(true);
                  }
                  else {
                        if (popupMixHelp) popupMixHelp.gameObject.SetActive(false);
                        if (attributesBar) attributesBar.gameObject.SetActive(false);
                        if (textHelp) textHelp.SetActive(false);
                  }

                  if (buttonPause) buttonPause.gameObject.SetActive(show);
                  if (buttonRestart) buttonRestart.gameObject.SetActive(show);
                  if (infinityGoHome) infinityGoHome.SetActive(false);
            }

            //------------------------
            public void setup()
            {
                  if (attributesBar) {
                        RectTransform parent = attributesBar.transform.parent as RectTransform;
                        if (parent) {
                              Vector2 pt;
                              if (ScreenAspectManager.width > ScreenAspectManager.height) {
                                    pt = new Vector2(1.0f, 0.5f);
                                    // In landscape the bar and popups are anchored to the right
                                    // centre and rotated 90 degrees. In portrait they are anchored
                                    // to the bottom centre.
                                    parent.anchorMax = parent.anchorMin = popupsContainer.anchorMax = popupsContainer.anchorMin = pt;

                                    parent.localRotation = Quaternion.AngleAxis(90, Vector3.forward);

                                    attributesBar.SetOrientation(UIAttributesBar.Orientation.Right);
                              }
                              else {
                                    pt = new Vector2(0.5f, 0.0f);
                                    parent.anchorMax = parent.anchorMin = popupsContainer.anchorMax = popupsContainer.anchorMin = pt;

                                    parent.localRotation = Quaternion.identity;

                                    attributesBar.SetOrientation(UIAttributesBar.Orientation.Bottom);
                              }
                        }
                  }
            }

            //------------------------
            public void cleanup() {
                  // Header
                  if (fader && fader.gameObject) fader.gameObject.SetActive(false);
                  if (buttonRestart && buttonRestart.gameObject) buttonRestart.gameObject.SetActive(false);
                  if (buttonPause && buttonPause.gameObject) buttonPause.gameObject.SetActive(false);
                  if (infinityGoHome) infinityGoHome.SetActive(false);
                  if (textHelp) textHelp.SetActive(false);

                  // Sub-header
                  if (textTitle && textTitle.gameObject) textTitle.gameObject.SetActive(false);
                  if (popupMixHelp && popupMixHelp.gameObject) popupMixHelp.gameObject.SetActive(false);
                  if (attributesBar && attributesBar.gameObject) attributesBar.gameObject.SetActive(false);

                  if (barGoodJob && barGoodJob.gameObject && barGoodJob.gameObject.activeInHierarchy) barGoodJob.Play("Idle");
            }
      }

      //===============================
      [System.Serializable]
      public class InterstitialAdSystem {
            public AdPlacement placement;
            /// <summary>
            /// Ads are requested this many seconds before they become eligible to play.
            /// </summary>
            private const float TIME_EXPECTED_TO_FETCH_AD = 10.0f; // there can be a lag between the request and when th ad is available for playing
            private const float TIME_REBUILD = float.MaxValue;
            public float defaultMinToFirst = 2;
            public float defaultMinBetweenTutorial = 3;
            public float defaultMinBetweenNormal = 2;
            public float defaultMinAfterRewardAd = 5;
            float timeToFetchAd = float.MaxValue;
            bool needFetch = true;

            public void FetchIfNeeded()
            {
                  float timeNow = Singleton<AdManager>.Instance.timeNowInSec;

                  // TIME_REBUILD marks that an ad has just played. The fetch time is then
                  // recomputed from the last view.
                  if (timeToFetchAd == TIME_REBUILD) {
                        // the timers are rebuilt whenever a successful ad play happens
                        float lastAdViewTime = timeNow - Singleton<AdManager>.Instance.timeSinceLastAd;
                        // Example: with 2 minutes between ads and the last ad 30 s ago, the fetch
                        // happens in 120 - 10 - 30 = 80 s.
                        timeToFetchAd = lastAdViewTime + GetSecondsBetween() - TIME_EXPECTED_TO_FETCH_AD;
                        needFetch = true;
                  }

                  // At most one request is made per rebuild cycle.
                  if (needFetch && timeNow >= timeToFetchAd) {
                        Singleton<AdManager>.Instance.Request(placement);
                        needFetch = false;
                  }
            }



            public bool PossiblyShow(System.Action onComplete) {
                  // No interstitial plays while the double-tickets notice is showing. The caller
                  // then continues directly.
                  if (UIDoubleTicketsNotifier.isShowing)
                        return false;
                  float timeSinceAd = Singleton<AdManager>.Instance.timeSinceLastAd;
                  float secondsBetween = GetSecondsBetween();

                  if (timeSinceAd >= secondsBetween && Singleton<AdManager>.Instance.Request(placement)) {
                        // pause game before play, because ads, or their init SDKs, can take over the audio. Stop background music and pause sound FX.
                        // This is largely ignored by AppLovin
                        GameController.PauseGame(true);
                        Cursor.visible = true;
                        timeToFetchAd = TIME_REBUILD; // reset the logic because one ad has been played now


                        Singleton<AdManager>.Instance.Play(placement, delegate(AdPlacement ad, AdManager.PlayResult result) {
                              if (result == AdManager.PlayResult.Failed) {
                                    // we do not resume game or reset the retry timer because the ad is now marked for display at a later time. When the user asks for next level, they'll proceed

                                    AdLoadingOverlay.ShowErrorPopup(delegate{
                                          // On a failed play the ad is still marked as shown
                                          // before continuing, so the interval restarts.
                                          Singleton<AdManager>.Instance.MarkAdShown(null);
                                          onComplete();
                                    });

                              }
                              else
                                    onComplete();

                        });

                        return true;
                  }

                  return false;
            }

            float GetSecondsBetween() {
                  string remotekey ="ads_MinutesToFirst";
                  float seconds = defaultMinToFirst;
                  // The first ad uses the to-first interval. After a rewarded ad the after-reward
                  // interval applies. Otherwise the tutorial or normal interval applies, depending
                  // on the profile.
                  if (Singleton<AdManager>.Instance.countAdsWatched > 0) {
                        if (Singleton<AdManager>.Instance.adLastShown != null && Singleton<AdManager>.Instance.adLastShown.type == AdType.RewardVideo) {
                              remotekey = "ads_MinutesAfterRewardAd";
                              seconds = defaultMinAfterRewardAd;
                        }
                        else {
                              bool beyondTutorial = Profile.current.isTutorialPassed; // only count ticket-less as beyond tutorial
                              remotekey = beyondTutorial ? "ads_MinutesBetweenNormal" : "ads_MinutesBetweenTutorial";
                              seconds = beyondTutorial ? defaultMinBetweenNormal : defaultMinBetweenTutorial;
                        }
                  }
                  // Remote values are in minutes. The default of 2 gives 120 s.
                  return RemoteSettings.GetFloat(remotekey, seconds) * 60;
            }
      }


      //===============================
      private struct TouchDown {
            public bool active;
            public Vector2 position;
            float time;

            public TouchDown(Vector2 pos) {
                  active = true;
                  time = Time.time;
                  position = pos;
            }

            public void End() {
                  active = false;
            }

            public bool IsHeldDownFor(float seconds) {
                  // Time.time is used, so hold time does not advance while the game is paused.
                  return active && Time.time >= time + seconds;
            }
      }

      //===============================
      public enum Interaction {
            Success,
            Miss,
            Invalid,
            Shadow,
            EmptyOnly,
            PrimaryOnly,
            WildMix
      }

      //===============================
      // Gameplay
      [Header("Gameplay")]
      public bool enableGameplay = true;
      public float minNewBubbleDistance = 0.5f;
      public float minTimeBetweenMoves = 0.1f;
      public float intervalForMatchChecking = 1.5f;
      public float timeBetweenHighlights = 0.25f;
      public float holdTimeForMixTip = 1.0f;
      [FormerlySerializedAs("delayBeforeEndMessage")]
      public float delayBeforeSoftenMusic = 2.0f;      

      public float minTimeForCombo = 2.0f;
      [Range(2, 4)] public int eventsForComboMsg = 2;

      // General player feedback
      public AudioClips audio = new AudioClips();
      public AnimationCurve dropoffPopImpulse = new AnimationCurve(new Keyframe(0.5f, 1), new Keyframe(1, 0));

      //icolor cell physics for tweak / inject / knock
      public AnimationCurve animTweakPressure = AnimationCurve.Linear(0, 0, 1, 1);
      public AnimationCurve animInjectPressure = AnimationCurve.Linear(0, 0, 1, 1);
      public AnimationCurve animKnockPressure = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));

      public LevelAsset level;
      public AI_Blowfish blowfish;
      public UrchinManager urchinManager;

      [Header("Bubble Visuals")]
      public ColorSet colorset;
      public Texture textureMatchFound;
      public MixAnimation[] mixesInto;
      public MixAnimation[] mixesAcross;

      public GameObject prefabBurstSpray;
      public GameObject prefabBurstCloud;
      public GameObject prefabPopEffect;
      public GameObject prefabWildAppear;
      public GameObject prefabWildSplash;
      public GameObject prefabPoofEffect;
      public EffectsManager effectsManager;

      // Zooming
      [Header("Zooming")]
      public AnimationCurve curveZoomAtStart = AnimationCurve.Linear(0, 5, 1, 1);
      public AnimationCurve curveBlurAtStart = AnimationCurve.Linear(0, 6, 1, 0);
      public float zoomAtStartDuration = 2.0f;

      // Foam Physics
      public Foam.Physics physics = new Foam.Physics();
      [Header("Foam Physics")]
      public bool pauseFoamUpdate;
      public PhysicsMaterial2D materialFoamColliders;

      // Interface
      [Header("Interface")]
      public Camera cameraMain;
      public Camera cameraUI;
      public EventSystem eventSystemToEnable;
      
      public HUD hudPortrait;
      public HUD hudLandscape;

      public Toolbox toolbox;
      public UIColorCounters counters;
      public MissileManager missileManager;

      public GameObject menuPause;
      public UIFaultScreen faultScreen;

      public GameObject screenNotifyPrompt;
      public UIScreenVisionPrompt screenVisionPrompt;
      public GameObject screenInfinityNotice;
      public GameObject screenInfinityTicketHelp;

      public LevelSolvedController solvedController;
      public HintsManager hintsManager;

      public InterstitialAdSystem adBetweenGames = new InterstitialAdSystem();

      public GameObject floaters;
      public ParticleSystem microFloaters;
      public AutoStretchSprite background;
      public RingBoundaryMesh ringOuter;
      public RingBoundaryMesh ringInner;
      public Color colorInnerHighlight;

      //
      private static GameController instance;

      public Foam foam {
            get;
            private set;
      }
      public Vector2 pointOfPrevFill {
            get;
            private set;
      }

      public float timeRoundStart {
            get;
            private set;
      }

      public HUD hud {
            get;
            private set;
      }

      List<Marker> markers = new List<Marker>(8);
      float timeToSoftenMusic;
      float timeToNextTweak = -float.MaxValue;
      float timeRingViolationStarted;
      float timeOfLastMove;
      float timeNextToCheckForMatches;
      float timeToStopText;
      bool restarting;
      int countUserWarnings;
      bool failInProgress;
      bool aboutToWin;
      bool infinityGoHome_Shown;
      bool couldPlayInfinityAtStart;

      bool initialZoomActive;
      Color colRingInner;
      Color colRingOuter;

      // popping animation
      AudioSource audioPop;
      ObjectPool poolPopEffect;
      ObjectPool poolWildSplash;
      ObjectPool poolPoofEffect;

      // camera animation
      CameraZoomRelative zoomer;
      // respect value in inspector when changing camera
      Vector2 defaultBGExtraScale;

      //
      FoamRenderer rendererFoam;
      CellCollider[] colliders;

      string[] masteryCombo;
      int counterComboEvents = 0;
      int nextComboMsg = 0;
      string stringGoodJobTemplate;
      int countFoamUpdates;
      int prevFrame;

      TouchDown touchDown;
      Foam.Match matchAnimating = null;

      int nextMatchTune;
      bool allowExtraMovePulse = true;

      float velocityZoom;
      public AnimationCurve curveRingExpand;

      WildMatchTracker wildTracker = new WildMatchTracker();

      ///// FOR EFFICIENCY
      // we want to index up to 8 Vector2 array of contact centers. We are stuck with Vector3 
      // internally due to Unity restriction, so stuff a count into the z member.
      Vector3[] contactCenters = new Vector3[8];

      //-----------------------------------

      public delegate void OnFoamChange(Foam.Cell cell, Foam.Edge edge, Toolbox.Tool tool = null);
      public event OnFoamChange eventFoamChange;


      //-----------------------------------
      public int countUserRestarts {
            get;
            private set;
      }

      //-----------------------------------
      public int countMovesMade {
            get;
            private set;
      }

      //-----------------------------------
      public bool shouldSendLevelAnalytics {
            get {
                  return level != null && !level.isTestLevel && !Application.isEditor && Profile.current && !Profile.current.demoMode;
            }
      }

      //-----------------------------------
      public bool isInConstructionSet {
            get { return false; }
      }

      //-----------------------------------
      private void Awake() {
            instance = this;
            // This triggers the events that several systems need
            ProfileGlobal.CreateInstance();

            // The cache holds RectTransforms from earlier scenes, so it is cleared on every load.
            dictWidthOriginal.Clear();

            Camera bridesCamera = Camera.main;

            // Only a different camera tagged main is untagged, so Camera.main finds this scene's
            // camera.
            if (cameraMain && cameraMain != bridesCamera && bridesCamera) {
                  // weird. The test device seems to have a mirrored game controller. There is another camera from the games' original set that tags
                  // itself as main from the other game in the shared build.  Yeah, this hack is just to make sure our main takes precedence
                  bridesCamera.gameObject.tag = "Untagged";
            }

            rendererFoam = GetComponent<FoamRenderer>();

            if (toolbox) {
                  resolveColorSet();
                  toolbox.colorset = colorset;
            }

            audioPop = transform.Find("Audio Pops").GetComponent<AudioSource>();
            poolPopEffect = new ObjectPool(prefabPopEffect, 32);
            poolWildSplash = new ObjectPool(prefabWildSplash, 32);
            poolPoofEffect = new ObjectPool(prefabPoofEffect, 32);

            Material mat = ringInner.GetComponent<Renderer>().material;
            colRingInner = mat.color;
            mat = ringOuter.GetComponent<Renderer>().material;
            colRingOuter = mat.color;
            
            if (floaters) floaters.SetActive(false);
            
            //

            zoomer = cameraMain.GetComponent<CameraZoomRelative>();

            if (background) {
                  defaultBGExtraScale = background.additionalScaling;
            }

            if (hudPortrait.barGoodJob) {
                  TextMeshProUGUI lab = hudPortrait.barGoodJob.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
                  stringGoodJobTemplate = lab.text;
            }

            if (counters) counters.eventActivateBounty += onBeadGoalReached;

            countUserRestarts = 0;

            // A level assigned in the inspector overrides the manager's level. Otherwise the
            // manager's level is used.
            if (this.level == null) this.level = LevelManager.level;
            else LevelManager.level = this.level;
      }

      //-----------------------------------
      void Start() {
            bool enableLandscapeMode = ScreenAspectManager.width > ScreenAspectManager.height;

            hud = enableLandscapeMode ? hudLandscape : hudPortrait;
            hud.setup();

            counters.layoutChanged(hud.layoutCounters);

            // first make the interface show but pause the game right afterward for a background preview
            pauseGame(true);
            
            buildFloaters();

            resolveColorSet();

            if (background) {
                  BackgroundForWorld bgWorld = background.GetComponent<BackgroundForWorld>();
                  if (bgWorld) bgWorld.Refresh(null);
            }

            if (DeviceRegulator.isSlowDevice) {
                  BlurOptimized blur = cameraMain.GetComponent<BlurOptimized>();
                  blur.blurIterations = 1;   // reduce from 2 for slow phones
            }

            couldPlayInfinityAtStart = Profile.current && Profile.current.canPlayInfinity;

            // Without endless access, a leftover endless save is deleted. The delete fails
            // silently if the file is missing.
            if (Profile.current && !couldPlayInfinityAtStart) {
                  // we may have tickets now after watching complete videos, but the player choose not to play endless at that earlier time
                  // and so the file may exist. Discard it now
                  try {
                        File.Delete(Profile.pathLocalSaves + Profile.current.filenameInfinityState);
                  }
                  catch (System.Exception) {
                  }
            }


            // Before the game starts, preload the world's music.  If it is already playing (as we expect it to be, from that scene) then
            // this is a passthrough.  This code really only takes effect from the editor when working on the level
            string musicForWorld = LevelManager.world ? LevelManager.world.music : "InGame Arcade";

            MusicManager.Preload(musicForWorld);

            foam = null;
            StartCoroutine(waitForGameLoaded());
      }

      //-----------------------------------
      public void beginLevel() {
            cleanup();

            showGameParts(true);

            // prevent accidental clicks on the pause button at the beginning
            forceButtonDisabled(hudPortrait.buttonPause);
            forceButtonDisabled(hudLandscape.buttonPause);
            forceButtonDisabled(hudPortrait.buttonRestart);
            forceButtonDisabled(hudLandscape.buttonRestart);

            // set by CirclePacker on the same object
            if (level == null) {
                  CirclePacker packer = GetComponent<CirclePacker>();

                  packer.restart(true);

                  // With no level, a procedural level is built from the circle packer. Its seed
                  // colours are drawn from the default spawner deck before the spawner is
                  // replaced.
                  level = ScriptableObject.CreateInstance<LevelAsset>();
                  level.name = "__procedural";
                  level.title = "Procedural Foam";
                  level.tweakPressures = TweakPressure.RandomNetZero;

                  CardDeck<ColorCard> deck =  new CardDeck<ColorCard>(level.bubbleSpawner.deckDesign.definition);
                  foreach (BubbleSeed bubble in packer.seeds) bubble.color = deck.Draw().color;

                  level.bubbles = new List<BubbleSeed>(packer.seeds);
                  level.bubbleSpawner = BubbleSpawner.CreateDefault(BubbleSpawner.Trigger.AfterMoves);
                  packer.enabled = false;

                  LevelManager.level = level;
            }

            bool isInfinite = level.isInfinite;

            // the whole Profile.current / levelProgress may not initialize itself in all builds (e.g. Developer with starting
            // off in Construct scene)
            if (Profile.current && !level.isTestLevel) {
                  // this can only occur if a previous infinity scene ended with an ad, in which case we don't want to encumber the next with tickets from an ad play
                  Profile.current.ticketsCollected = 0;

                  // for the first game that starts, we posted the try. However, many restarts occur upon opening on the first level. Straight away,
                  // for example.  So don't count those dumb restarts as tries. User can restart themselves and that will count as times
                  if (countMovesMade > 0 || countUserRestarts == 0) {

                        // Tries are counted for the first start, and after any restart that had a
                        // move. Restarts with no moves are not counted, unless no restart has
                        // happened yet.
                        if (!isInfinite) Profile.current.levelLastPlayed = level;
                        LevelProgress lp = Profile.current.GetProgressOrInitialize(level);
                        lp.tries++;
                        Profile.current.Save(false);

                        // Level Play @Analytics
                        if (shouldSendLevelAnalytics) {

                              string eventName = "level.play";
                              Dictionary<string, object> dict = new Dictionary<string, object>();
                              dict.Add("pid", Profile.current.id);
                              dict.Add("name", level.name);
                              dict.Add("group", LevelManager.world.groupID);
                              dict.Add("number", LevelManager.world.GetIndex(level));
                              dict.Add("wins", lp.wins);
                              dict.Add("tries", lp.tries);
                              dict.Add("ver", FormatBuildVersion.cached);
                              Analytics.CustomEvent(eventName, dict);
                        }
                  }
            }

            toolbox.colorset = colorset;
            toolbox.Setup(level, hud.toolboxView);

            if (hudPortrait.fader) hudPortrait.fader.alpha = 0;
            if (hudLandscape.fader) hudLandscape.fader.alpha = 0;

            // The first random tweak waits 5 s after the level starts.
            timeToNextTweak = (level.tweakPressures == TweakPressure.Off) ? float.MaxValue : Time.time + 5.0f;   // do one extra warm-up delay before starting the tweaks
            ringInner.transform.localScale = Vector3.one * level.innerRadius;
            ringOuter.transform.localScale = Vector3.one * level.outerRadius;
            ringInner.gameObject.SetActive(level.hasGoal(LevelAsset.Goal.Type.SizeReduction));
            ringOuter.gameObject.SetActive(level.isBorderActive);
            urchinManager.gameObject.SetActive(level.isBorderActive);

            Material mat = ringInner.GetComponent<Renderer>().material;
            mat.color = colRingInner;

            // init the foam
            FoamGenerator generator = new FoamGenerator();

            // A saved endless game replaces the seeded foam. If there is no save, or it fails to
            // load, the foam is built from the level's bubbles. The spawner is initialized on
            // either path.
            if (!isInfinite || Profile.current == null || !LoadState(Profile.current.filenameInfinityState)) {
                  foam = generator.build(level.bubbles, physics);
                  level.bubbleSpawner.Initialize(this, minNewBubbleDistance, blowfish);
            }

            foam.eventCellCreated += onCellCreated;
            foam.eventCellCollapse += onCellCollapse;
            foam.eventEdgeFlip += onEdgeFlip;
            foam.eventEdgeMerge += onEdgeMerge;

            rendererFoam.SetFoam(foam, 1f);

            // level must be set before we call this.
            if (hintsManager) {
                  hintsManager.Initialize(this, false);
            }

            countUserWarnings = 0;
            countMovesMade = 0;

            createMarkers();

            timeToSoftenMusic = Time.time + delayBeforeSoftenMusic;
            timeRingViolationStarted = 0;
            timeOfLastMove = 0;

            timeToStopText = 0;

            failInProgress = false;

            resetMatchCheckTimer();
            wildTracker.Reset();
            pointOfPrevFill = Vector2.zero;
            matchAnimating = null;

            counterComboEvents = 0;
            masteryCombo = I2.Loc.LocalizationManager.GetTermsList("Game/Mastery").ToArray();
            ArrayExtensions.Extensions.Shuffle(masteryCombo);


            ArrayExtensions.Extensions.Shuffle(audio.MatchTunes);

            // The current-move tip only shows on tutorial retries, and only when the level starts
            // with more than one move.
            bool showHintDiag = countUserRestarts > 0 && level.hintMode == HintMode.Tutorial && level.movesToStart > 1;

            if (hudPortrait.tipCurrentMove) {
                  hudPortrait.tipCurrentMove.SetActive(showHintDiag);
            }
            if (hudLandscape.tipCurrentMove) {
                  hudLandscape.tipCurrentMove.SetActive(showHintDiag);
            }

            Cursor.visible = true;

            StartCoroutine(checkEndConditions());

            restarting = false;

            StartCoroutine(animateInitialZoomIn());
            StartCoroutine(animateLevelAttributes());
            pauseGame(false);
      }

      //-----------------------------------
      void OnDisable() {
            if (MusicManager.current) MusicManager.current.Stop();
            audio.Stop();
      }



      //-----------------------------------
      void OnDestroy() {
            // Endless games are saved whenever the scene ends, except during a restart or on test
            // levels.
            if (gameObject && foam != null && level != null && level.isInfinite && !restarting && Profile.current) {
                  // whenever the game ends, shift the values
                  SaveState(Profile.current.filenameInfinityState);
            }

            cleanup();

            UIDoubleTicketsNotifier.PossiblyShow(false);

            Screen.sleepTimeout = SleepTimeout.SystemSetting;   // let device sleep back on

            instance = null;
      }


      ///////////////////////////////////////////////////////////
      void OnApplicationPause(bool paused) {
            // The endless game is also saved when the app is suspended, because the app may then
            // be closed without OnDestroy.
            if (paused && gameObject && foam != null && level != null && level.isInfinite && !restarting && Profile.current) {
                  // whenever the game ends, shift the values
                  SaveState(Profile.current.filenameInfinityState);
            }
      }

      //-----------------------------------
      void cleanup() {
            StopAllCoroutines();

            // game levels may change, so clean up each time to replace markers
            foreach (Marker marker in markers) {
                  if (marker != null && marker.gameObject) {
                        Destroy(marker.gameObject);
                  }
            }

            markers.Clear();

            // in case we're in the middle of animating a particle effect
            if (effectsManager)
                  effectsManager.Cleanup();

            if (hintsManager) {
                  hintsManager.Cleanup();
            }

            // destroy any leftover cell colliders
            if (colliders != null) {
                  foreach (CellCollider collider in colliders) {
                        if (collider != null && collider.gameObject) {
                              Destroy(collider.gameObject);
                        }
                  }
            }

            // A fresh 32-slot array is allocated on every cleanup. It is the collider capacity
            // used by manageEdgeColliders.
            colliders = new CellCollider[32];    // to establish a reasonable, but growing physics zone for touch detections

            hudPortrait.cleanup();
            hudLandscape.cleanup();
            if (toolbox && toolbox.gameObject)
                  toolbox.reset();

            if (counters && counters.gameObject)
                  counters.clear();

            if (solvedController && solvedController.gameObject) solvedController.gameObject.SetActive(false);

            // can be spawned later even from a paused state
            if (urchinManager) urchinManager.clear();

            // No more order-dependent Awake()-clean-up code responsibility, manage things here
            if (ringOuter && ringOuter.GetComponent<Flasher>()) ringOuter.GetComponent<Flasher>().enabled = false;
            if (ringInner && ringInner.gameObject) ringInner.gameObject.SetActive(false);
            if (ringOuter && ringOuter.gameObject) ringOuter.gameObject.SetActive(false);
            if (urchinManager && urchinManager.gameObject) urchinManager.gameObject.SetActive(false);

            if (level) level.bubbleSpawner.cleanup();

            if (rendererFoam) rendererFoam.enabled = false;
            foam = null;

            if (zoomer) {
                  zoomer.scaleExtra = 1.0f;
            }
            if (background) {
                  background.additionalScaling = defaultBGExtraScale;
            }
      }

      //-----------------------------------
      void forceButtonDisabled(Button button) {
            button.interactable = false;

            // activeSelf may be false on menu-closing situations
            if (button.gameObject.activeInHierarchy) {
                  // disable the animated control as well
                  Animator anim = button.GetComponent<Animator>();
                  if (anim) {
                        // using Animator is good and this call is better (forces clean)
                        anim.Play("Disabled", 0, 0);
                  }
            }
      }

      //-----------------------------------
      void buildFloaters() {
            World world = LevelManager.world;

            if (world != null) {
                  GameObject prefab = world.prefabFloaters;

                  if (prefab != null) {
                        // A world's floaters prefab replaces the scene's floaters at the same
                        // parent and position.
                        GameObject alt = Instantiate(prefab, floaters.transform.parent, false);

                        if (alt != null) {
                              alt.transform.localPosition = floaters.transform.localPosition;

                              // replace the particles psuedo-prefab
                              Destroy(floaters);
                              floaters = alt;
                        }
                  }

                  if (microFloaters) microFloaters.gameObject.SetActive(world.enableMicroFloaters);
            }

            if (floaters != null) floaters.SetActive(true);
      }

      //-----------------------------------
      void resolveColorSet() {
            // The colour set falls back to "normal" when no profile exists.
            colorset = ColorSet.GetById(Profile.current ? Profile.current.colorset : "normal");
      }

      //-----------------------------------
      public void colorsetChanged() {
            resolveColorSet();
            toolbox.colorset = colorset;
            counters.colorsetChanged();

            if (background) {
                  BackgroundForWorld bgWorld = background.GetComponent<BackgroundForWorld>();
                  if (bgWorld) bgWorld.Refresh(null);
            }
      }

      //-----------------------------------
      internal void rewardBonus(BonusOffer bonusToApply) {
            switch (bonusToApply) {
                  case (BonusOffer.None):
                        restartLevel();
                        break;
                  case (BonusOffer.StartWild):
                        toolbox.injectWildMoveAtTop();
                        break;
                  case (BonusOffer.ExtraMoves):
                        toolbox.animateMoveBonus(10);
                        break;
                  case (BonusOffer.ExpandBorder):
                        StartCoroutine(animateScaleBoundary(ringOuter, level.outerRadius * 1.15f));
                        break;
                  case (BonusOffer.BiggerGoal):
                        StartCoroutine(animateScaleBoundary(ringInner, level.innerRadius * 1.2f));
                        break;
                  case (BonusOffer.Shuffle):
                        StartCoroutine(animateShuffleColors());
                        break;
            }

            // Any applied bonus revokes the remaining offers. Choosing none restarts instead.
            if (bonusToApply != BonusOffer.None) {
                  if (hudPortrait.attributesBar) hudPortrait.attributesBar.RevokeOffer(BonusOffer.None);
                  if (hudLandscape.attributesBar) hudLandscape.attributesBar.RevokeOffer(BonusOffer.None);
            }
      }

      //-----------------------------------
      internal bool shouldFastForward() {
            // Fast-forward applies to missing foam? No: it returns false when there is no foam, or
            // when there are more than 12 cells and a non-zero check interval.
            if (foam == null || (foam.cells.Count > 12 && intervalForMatchChecking > 0))
                  return false;

            return true;
      }

      //-----------------------------------
      void Update() {
            if (foam != null && Time.timeScale > 0) {
                  checkAboutToWinCondition();

                  updatePlayerInput();

                  // Full match checks pause while a match animates. Merging happens through
                  // onMatchFound.
                  if (enableGameplay && matchAnimating == null && Time.time >= timeNextToCheckForMatches) {
                        // we may have had a configured delay to match checks, rather than always doing it each move action. This matters little unless we need to
                        // address framerate concerns since a player can rapidly generate multiple matches from a non-match state (e.g. foam flipping)
                        foam.checkForMatches(onMatchFound, 1, true);
                        resetMatchCheckTimer(true);
                  }

                  if (counters.areBeadsActive || (foam.countMatchedCells() > 0))
                        maintainMusicIntensity();

                  if (!initialZoomActive)
                        updateCameraZoom();

                  level.bubbleSpawner.Update(!restarting);

                  // the instant before the foam is updated again to push cells out, make a cheap addition if we see the need for colliders on Cells
                  manageEdgeColliders();

                  Singleton<AdManager>.Instance.UpdateTiming();

                  adBetweenGames.FetchIfNeeded();
            }

            updateHUD();

            if (floaters != null) floaters.SetActive(!DeviceRegulator.shouldGameReducePowerUsage);
      }

      //-----------------------------------
      void updateHUD() {
            // check for rotation of the screen and adjust the sub-header
            bool shouldSwitch = ScreenAspectManager.width > ScreenAspectManager.height;

            if (shouldSwitch != (hud == hudLandscape)) {
                  bool wasShowingBar = hud.attributesBar.gameObject.activeSelf;

                  // Cleanup deactivates the attributes bar, so its state is read first and
                  // restored on the new HUD.
                  hud.cleanup();

                  hud = shouldSwitch ? hudLandscape : hudPortrait;
                  hud.setup();
                  hud.showParts(true);

                  hud.attributesBar.gameObject.SetActive(wasShowingBar);

                  counters.layoutChanged(hud.layoutCounters);
                  toolbox.ChangeView(hud.toolboxView);
            }

            // must be appriori to checks on GoodJob bar for fading help text
            if (hud.isGoodJobBarShowing && hud.textHelp) hud.textHelp.SetActive(false);

            bool infinity = level.isInfinite;
            // disable restart button if we are fading, for infinity mode or it's fresh and nothing is on it
            bool restartEnabled = !restarting && !infinity;
            if (hud.buttonRestart != null && hud.buttonRestart.interactable != restartEnabled)
                  hud.buttonRestart.interactable = restartEnabled;

            // pauseEnabled here means "should be disabled". The button is only touched when its
            // state differs.
            bool pauseEnabled = restarting || failInProgress;
            if (hud.buttonPause != null && hud.buttonPause.interactable == pauseEnabled)
                  hud.buttonPause.interactable = !pauseEnabled;

            if (hud.ticketCounter) hud.ticketCounter.gameObject.SetActive(infinity);
            if (hud.layoutCounters) hud.layoutCounters.gameObject.SetActive(!infinity);

            // adjust whether we have end game options
            if (hud.infinityGoHome) {
                  // the second check on time is because APIs like RateMyApp can create spurious focus in / out events that display the endless options
                  // depending on timing of presentation, which because its 2nd in match sequence can result in an unwanted popup for the user.  Since we
                  // don't have to perform music and match sound analytics we can delay displaying this by an elapsed time of 2 seconds.
                  bool showGoHome = infinity && toolbox.toolCurrent == null && !pauseEnabled && foam != null;

                  // Showing go-home waits until the music-soften time, so a brief loss of the tool
                  // does not pop it up. Hiding it happens at once.
                  if (showGoHome != hud.infinityGoHome.activeSelf) {
                        // designer bug alert: the update loop can cause a signal too often, thinking its deactivated when it's not
                        if (!showGoHome || (showGoHome && (Time.time > timeToSoftenMusic))) {

                              // only beep once, at the end
                              if (showGoHome && !infinityGoHome_Shown) {
                                    Fabric.EventManager.Instance.PostEvent(audio.OutOfMoves);

                                    UIDoubleTicketsNotifier.PossiblyShow(true, delay: 1.0f);
                              }

                              infinityGoHome_Shown = showGoHome;
                              hud.infinityGoHome.SetActive(showGoHome);
                        }
                  }
            }

            if (toolbox.toolCurrent == null) {
                  // since we're not configured to give failure notices on resumption options, start a countdown on showing them when there is still no progress
                  if (Time.time > timeToSoftenMusic && allowExtraMovePulse) {
                        hud.attributesBar.PulseOffer(BonusOffer.ExtraMoves);
                        allowExtraMovePulse = false;
                  }
            }
            else
                  allowExtraMovePulse = true;
      }

      //-----------------------------------
      void updatePlayerInput() {
            if (EventSystem.current == null) return;

            if (Input.touchCount > 0) {
                  Touch t = Input.GetTouch(0);
                  Vector2 point = cameraMain.ScreenToWorldPoint(t.position);

                  // A touch that starts over UI is never recorded. Its end and holds are therefore
                  // ignored.
                  if (t.phase == TouchPhase.Began && !EventSystem.current.IsPointerOverGameObject(t.fingerId)) {
                        touchDown = new TouchDown(point);
                  }
                  else if (t.phase == TouchPhase.Ended) {
                        if (touchDown.active && !EventSystem.current.IsPointerOverGameObject(t.fingerId)) {
                              handleInteraction(point, true);
                        }

                        touchDown.End();
                  }
                  else if (t.phase == TouchPhase.Stationary || t.phase == TouchPhase.Moved) {
                        // Stationary pressure reading is usually garbage, so check if we're moderately pushed and cross a hold-time
                        float pushThreshold = Mathf.Lerp(1, t.maximumPossiblePressure, 0.5f);
                        if (touchDown.IsHeldDownFor(holdTimeForMixTip) || (t.pressure > pushThreshold && touchDown.IsHeldDownFor(0.30f))) {
                              handlePopupMixHelp(point, true);
                        }
                  }
            }
            else if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject()) {
                  Vector2 mousePT = Input.mousePosition;

                  Vector2 point = cameraMain.ScreenToWorldPoint(mousePT);
                  handleInteraction(point, false);
            }
            else if (Input.GetMouseButtonDown(1) && !EventSystem.current.IsPointerOverGameObject()) {
                  Vector2 point = cameraMain.ScreenToWorldPoint(Input.mousePosition);
                  handlePopupMixHelp(point, false);
            }
      }



      //-----------------------------------
      void FixedUpdate() {
            // Frames with almost no delta time, such as while paused, skip physics.
            if (foam == null || Time.deltaTime < 0.0001f)
                  return;

            // Adjust frame rates to the target, but let the game run on faster devices, where we don't really have to worry about throttling CPU to 100%
            // A lot of these waits on mobile are due to Camera & Post Processes & Transfer to Physical Display, e.g. Surfaces, etc.  
            // Game Updates on Android call on 4000 FPS they aren't really interested in. Rather than not use their features, use their features to select
            // more useful values -- we need to focus our physics updates primarily, and use the rest of the time to animations and general mechanics
            int countFramesToDelayPhysicsUpdates = Mathf.RoundToInt(physics.delayInSec / Time.deltaTime);

            int frame = Time.frameCount;
            // The counter resets only on a new frame number, and only once the delay has passed.
            // Several FixedUpdate calls within one frame therefore keep adding to the same count.
            if (frame != prevFrame && countFoamUpdates >= countFramesToDelayPhysicsUpdates) {
                  prevFrame = frame;
                  countFoamUpdates = 0;
            }
            // This counts every FixedUpdate call, including the ones that return early below. It
            // is what limits updates both per frame and across the delay window.
            ++countFoamUpdates;

            // Above maxUpdatesPerFrame, further fixed steps are dropped until the next reset. This
            // stops the foam catching up with a burst of steps after a slow frame.
            if (countFoamUpdates > physics.maxUpdatesPerFrame) {
                  return;
            }

            if (pauseFoamUpdate)
                  return;

            // The foam always advances by its own fixed timestep, 1 / physics.frameRate, not by
            // Time.fixedDeltaTime. Changing fixedDeltaTime, as the opening zoom does, only changes
            // how often this runs.
            float timestepPerFrame = 1.0f / physics.frameRate;

            if (enableGameplay)
                  tweakCellPressures();

            // With 12 or fewer cells, or with match checks every frame (interval 0), the foam is
            // stepped twice per call so that small boards settle faster.
            bool shouldRunTwice = shouldFastForward();

            try {
                  foam.update(timestepPerFrame);

                  if (shouldRunTwice)
                        foam.update(timestepPerFrame);

            }
            catch (UnityEngine.Assertions.AssertionException) {
                  // After a failed assertion the foam may be inconsistent, so further foam updates
                  // stop for the rest of the level. This flag also blocks the end-condition
                  // checks.
                  pauseFoamUpdate = true;

                  // rethrow so Unity Editor web player outputs it
                  throw;
            }
      }


      // if we don't create the foam game object with layers set appropriately in code, Unity will call both routines, so don't use `else if`
      void OnCollisionStay2D(Collision2D c) {
            // Unity calls Stay on every frame of sustained contact. Forwarding it to Enter keeps
            // the impulse applied for as long as the contact lasts.
            OnCollisionEnter2D(c);
      }

      void OnCollisionEnter2D(Collision2D c) {
            if (foam == null || c.gameObject == null)
                  return;

            // the greatest width of the prefab curve will go through the center of the Star, but won't affect its edges (final infinity case)
            const float distanceToCenter = 0.330f;
            float threshholdToConsiderCentroid = distanceToCenter * distanceToCenter;   // curve width, squared

            // Aggregate, weighted centroids
            int countUniqueCentroids = 0;

            for (int i = 0; i < c.contacts.Length; ++i) {
                  Vector2 part = c.contacts[i].point;
                  // int.MaxValue marks "no centroid yet", which is true for the first contact of
                  // every collision.
                  int distWins = int.MaxValue;
                  float minDistSq = float.MaxValue;

                  for (int j = 0; j < countUniqueCentroids; ++j) {
                        float distToCentroidSq = ((Vector2)contactCenters[j]).DistanceSqTo(part);

                        if (distToCentroidSq < minDistSq) {
                              distWins = j;
                              minDistSq = distToCentroidSq;
                        }
                  }

                  // A contact starts a new centroid only while there is room in the 8-slot array
                  // and no existing centroid lies within 0.33 units (distance squared above
                  // 0.1089). Otherwise it is averaged into the nearest centroid.
                  if (countUniqueCentroids < contactCenters.Length
                      && (distWins == int.MaxValue || minDistSq > threshholdToConsiderCentroid)) {
                        // prevent premature centroid accumulation; we haven't passed a contact barrier yet
                        contactCenters[countUniqueCentroids++] = part;
                  }
                  else if (distWins < int.MaxValue) {
                        // this is sloppy because we dont care about force and mass: just want a centroid; avoid complete bias
                        Vector3 mu = contactCenters[distWins];
                        // The z component holds the number of points already merged into this
                        // centroid, minus one. A newly stored centroid has z = 0 from the Vector2
                        // conversion. So the first merge uses count 1 and denom 1/2, giving the
                        // mean of two points. The next uses count 2 and denom 1/3, giving the mean
                        // of three.
                        float count = mu.z + 1;
                        float denom = 1.0f / (count + 1);
                        contactCenters[distWins] = new Vector3((mu.x * count + part.x) * denom,
                                                               (mu.y * count + part.y) * denom,
                                                               count);
                  }
            }

            // localPosition is read directly as the other object's centre. This only holds while
            // that object shares this controller's frame.
            Vector2 objectCenter = c.gameObject.transform.localPosition;

            // do not wait for the detail line to break; startout with a chip in the affected region of the colliding boundary
            for (int i = 0; i < countUniqueCentroids; ++i) {
                  Vector2 clusterCenter = contactCenters[i];
                  // typical targeting value might be 0.19
                  Vector2 nearContact = clusterCenter + (objectCenter - clusterCenter).normalized * physics.maxGapForCollapse * 0.1f;
                  foam.applyImpulseField(nearContact, 0.7f * physics.maxGapForCollapse, 0.007f, dropoffPopImpulse);
            }
      }

      //-----------------------------------
      void onCellCollapse(Foam.Cell cell, Foam.Edge broken = null) {
            if (eventFoamChange != null) {
                  eventFoamChange(cell, null);
            }

            float area = Mathf.Max(0.0f, cell.calculateArea());
            Vector2 center = cell.calculateCenter();

            // This is the radius of a circle with the same area as the cell. For example, an area
            // of 0.5 gives sqrt(0.5 / pi), about 0.40.
            float scalarCenterToSpray = Mathf.Sqrt(area / Mathf.PI);   // using circles fat area-of-circle equation, where area = pi * r^2.

            // Add some dynamic forces to the remaining stuff by popping.  Bigger impulse is where the deleted cell was.  This confuses
            // the light touch mouse clean up for the core center item if it gets crowded before popping out due to its difficult reach
            if (area > 0.4f && broken != null) {
                  // a Bang, unlike the other time, because pre-merging, it was quite large.  This only works effectively if the cells are fatter when popped
                  const float MAX_BANG_AREA = 0.8f;
                  const float MIN_BANG_AREA = 0.4f;
                  const float AREA_RANGE = 0.3f;

                  // bangFactor is 0 at area 0.4 and reaches 1 at area 0.7. Because the area is
                  // capped at 0.8, the largest value is 0.4 / 0.3, about 1.33. At that value the
                  // pitch is 0.9 and the shake is about 0.23.
                  float bangFactor = (Mathf.Min(MAX_BANG_AREA, area) - MIN_BANG_AREA) / AREA_RANGE;

                  // Sound is fine -- it's the large disruptions in the centroid that cause trouble
                  audioPop.pitch = 1.3f - 0.3f * bangFactor;
                  audioPop.PlayOneShot(audio.BigPop, 0.05f + 0.4f * bangFactor);
                  audioPop.PlayOneShot(audio.CellCollapseRare, 1.0f);

                  const float MAX_SHAKE = 0.18f;
                  float shakeX = 0.03f + (MAX_SHAKE - 0.03f) * bangFactor;

                  ShakeIt shHost = cameraMain.GetComponent<ShakeIt>();
                  shHost.AddShaker(shHost.shakers[0].cloneTransient(new Vector3(shakeX, shakeX, 0), 35, shakeX * 3));

                  const float FORCE_SCALAR = 2.0f;    // premerge, this radius seems good
                  const float FORCE_PEAK = 0.010f;
                  float unitForce = bangFactor * FORCE_PEAK;
                  float radius = scalarCenterToSpray * FORCE_SCALAR;

                  foam.applyImpulseField(center, radius, unitForce, dropoffPopImpulse);
            }
            else {
                  // now these sounds will be louder than the full splashes
                  AudioClip sound = Random.value > 0.7f ? audio.CellCollapseRare : audio.CellCollapse;

                  audioPop.pitch = Random.Range(0.7f, 1.3f);
                  audioPop.PlayOneShot(sound, sound == audio.CellCollapseRare ? 0.8f : 1.0f);

                  ShakeIt shHost = cameraMain.GetComponent<ShakeIt>();
                  shHost.AddShaker(shHost.shakers[0].cloneTransient(new Vector3(0.03f, 0.03f, 0), 30, 0.2f));
            }

            if (broken != null) {
                  foreach (var marker in markers) {
                        Rigidbody2D body = marker.GetComponent<Rigidbody2D>();
                        if (body && marker.cell == cell) {
                              // The impulse pushes along the broken edge's approximate
                              // perpendicular. Its strength is scaled by 1 plus the cell's area
                              // clamped to 0..1, and by the marker's mass. So a unit-area cell
                              // gives twice the push of an empty one.
                              Vector2 force = broken.perpApprox(cell) * (-1 - Mathf.Clamp01(cell.area)) * (body.mass);
                              body.AddForce(force, ForceMode2D.Impulse);   // add, because object may be in contact with other popping cells
                              body.angularVelocity += Random.Range(-540.0f, 540.0f);	// increase heading and render it out of sync
                        }
                  }

                  const float FAILURE_BEAM_THICKNESS = 1.6f;

                  Foam.Cell.Color mixes = cell.colorMixesTo;
                  // unfortunate that appled sprays have cyan sometimes if deleting out of a greyed background to transparent
                  Color colorEffect = (mixes == Foam.Cell.Color.brown) ? Color.white : colorset[mixes];
                  // The spray alpha grows with cell radius and saturates at a radius of 1 / 1.6,
                  // about 0.63.
                  colorEffect.a = Mathf.Min(1.0f, FAILURE_BEAM_THICKNESS * scalarCenterToSpray);

                  Vector2 toStart = broken[Foam.outside, 0].point - center;
                  Vector2 toEnd = broken[Foam.outside, 1].point - center;
                  float angleToFlow = Vector2.Angle(toStart, toEnd);
                  Quaternion heading = Quaternion.FromToRotation(new Vector3(1, 0, 0), toStart);
                  GameObject prefabToUse = (mixes == Foam.Cell.Color.wild) ? prefabWildSplash : prefabBurstSpray;

                  GameObject spray = Instantiate(prefabToUse, Vector3.back + (Vector3)center, heading);
                  ParticleSystem sys = spray.GetComponent<ParticleSystem>();

                  ParticleSystem.MainModule sysMain = sys.main;
                  ParticleSystem.ShapeModule sysShape = sys.shape;

                  sysMain.startColor = colorEffect;
                  sysShape.arc = angleToFlow;

                  Destroy(spray, sysMain.duration);

                  GameObject cloud = Instantiate(prefabBurstCloud, new Vector3(center.x, center.y, -1), Quaternion.identity);
                  cloud.transform.localScale = new Vector3(scalarCenterToSpray, scalarCenterToSpray, scalarCenterToSpray);
                  // the director is the controller for for the real puff, it has an invisible control.  Give it a starting velocity, so it deviates from the expanding thick line
                  cloud.GetComponent<Rigidbody2D>().velocity = cell.calculateVelocity();

                  ParticleSystem.MainModule cloudMain = cloud.GetComponent<ParticleSystem>().main;

                  colorEffect = colorset[mixes];
                  // The cloud alpha is capped at 0.4, which it reaches at a radius of about 0.57.
                  colorEffect.a = Mathf.Min(0.4f, 0.7f * scalarCenterToSpray);

                  ParticleSystem[] particles = cloud.GetComponentsInChildren<ParticleSystem>();
                  foreach (ParticleSystem part in particles) {
                        ParticleSystem.MainModule mainChild = part.main;
                        mainChild.startColor = colorEffect;
                  }

                  Destroy(cloud, cloudMain.duration);
            }

            Foam.Cell.Color mixesResult = cell.colorMixesTo;
            // Wild cells are handled by the wild tracker. The flag is cleared once the tracker has
            // popped the cell, so UnRegister below only runs for wild cells that were not part of
            // a match.
            bool shouldTrackWild = mixesResult == Foam.Cell.Color.wild;

            Vector3 poofPos = (Vector3)center + Vector3.back;
            if (shouldTrackWild) {
                  effectsManager.Spawn(poolWildSplash, transform, poofPos, Color.white);
            }
            else {
                  effectsManager.Spawn(poolPopEffect, transform, poofPos, colorset.colorEdgeOutside);
            }

            // note that cell gets deactivated before we call this, so the cell.isActive won't work
            if (counters && cell.match) {
                  if (shouldTrackWild) {
                        int decompose = wildTracker.PopCell(cell, counters, center, colorset);

                        // the audiomixer does volume ducking on mid-range when the higher end arrives, so to be audible
                        if (decompose > 0) Fabric.EventManager.Instance.PostEvent(audio.WildDeflated);

                        // A wild that decomposes into more than 3 pieces also counts toward the
                        // combo message.
                        if (decompose > 3) StartCoroutine(trackComboEvent());

                        // still need to bust the tracker for other uses
                        shouldTrackWild = false;
                  }
                  // common use case
                  else if (level.canCollectColor(mixesResult)) {
                        counters.createNewBeadAt(center, mixesResult, colorset.colors);
                  }
            }

            if (shouldTrackWild) {
                  wildTracker.UnRegister(cell);
            }

            // After the visual transform cue of the ticket explosion, add the other counter animations
            if (cell.content == Foam.Cell.Content.Ticket) {
                  StartCoroutine(animateLostTicket(center));
            }

            // Markers must not keep a reference to the collapsed cell. The end-condition check
            // treats a star marker with no cell as lost.
            for (int i = 0, count = markers.Count; i < count; ++i) {
                  if (markers[i].cell == cell) {
                        markers[i].cell = null;
                  }
            }

            // Manage colliders directly at this granularity.  Eventually the collider will be deleted, but we need to kill the component in a timely manner
            CellCollider[] cellColliders = transform.GetComponentsInChildren<CellCollider>();
            foreach (CellCollider cc in cellColliders) {
                  if (cc.cell == cell)
                        Destroy(cc.gameObject);
            }
      }


      //-----------------------------------
      void onEdgeFlip(Foam.Edge edge)
      {
            Fabric.EventManager.Instance.PostEvent(audio.EdgeFlip);

            // Add the other flipped cell if it meets the color criteria, within the match's count
            // Since a cell can join at most two matches, this is sufficient to deal with a single flip possibility that can add a whole line to the match
            if (edge.left.match && !edge.right.match && edge.right.colorMixesTo == edge.left.match.color)
            {
                  checkForAddOnMatch(edge.right);
            }

            if (edge.right.match && !edge.left.match && edge.left.colorMixesTo == edge.right.match.color)
            {
                  checkForAddOnMatch(edge.left);
            }
      }




      //-----------------------------------
      void onEdgeMerge(Foam.Edge eToKeep, Foam.Edge eToRemove)
      {
            hintsManager.OnEdgeMerge(eToKeep, eToRemove);
      }

      //-----------------------------------
      void onCellCreated(Foam.Cell cell) {
            Fabric.EventManager.Instance.PostEvent(audio.NewBubble);
      }

      //-----------------------------------
      public void resetMatchCheckTimer(bool forceTinyDelay = false) {
            // The order of precedence is: an active urchin threat first, then a forced short delay
            // or a small board (5 cells or fewer), then the tutorial ramp in world group 0, and
            // finally the configured interval.
            float delay = intervalForMatchChecking;

            if (urchinManager && urchinManager.isActiveThreat) {
                  delay = urchinManager.intervalMatchOnThreat;
            }
            else if (forceTinyDelay || (foam != null && foam.cells.Count <= 5)) {
                  delay = 0.75f;
            }
            else if (LevelManager.world && LevelManager.world.groupID == 0) {
                  // reduce the likelyhood of early matching to better guide the tutorial in the first world (FIX-050)
                  int index = LevelManager.world.GetIndex(level);
                  // In world group 0 the delay ramps by level index over the first six levels.
                  // Index 0 gives 0.75 s. Index 3 with an interval of 1.5 gives 1.125 s. Index 6
                  // and above gives the full interval.
                  delay = Mathf.Lerp(0.75f, delay, Mathf.Clamp01(index / 6.0f));
            }

            float timeToNextCheck = Time.time + delay;
            // The next check can only be pushed later, never brought forward. A short delay
            // requested while a longer wait is pending has no effect.
            if (timeToNextCheck > timeNextToCheckForMatches) {
                  timeNextToCheckForMatches = timeToNextCheck;
            }
      }

      //-----------------------------------
      IEnumerator animateLostTicket(Vector2 origin) {
            // our general ticket effect
            effectsManager.Spawn(poolPoofEffect, transform, origin, Color.white);

            // then the counter explosion
            yield return new WaitForSeconds(0.2f);

            missileManager.UpdateGhostTarget = UpdateGhostTarget;
            missileManager.FlyGhostFrom(origin, OnGhostReachedTarget);
      }
      void UpdateGhostTarget(GameObject obj) {
            MissileSeeking missile = obj.GetComponent<MissileSeeking>();
            if (missile)
                  missile.target = hud.toolboxView.xfmToolFrame;
      }
      void OnGhostReachedTarget(MissileSeeking missile) {
            toolbox.animateMoveBonus(1);
      }


      //-----------------------------------
      void onMatchFound(Foam.Match match) {
            // While a match is animating, newly found matches are merged into it instead of
            // starting a second animation. If cells were added, any wilds among them are
            // registered.
            if (matchAnimating != null) {
                  if (matchAnimating.AddNewCellsFrom(match))
                        RegisterWilds(matchAnimating);
                  return;
            }

            RegisterWilds(match);
            match.MarkCells();

            if (urchinManager) {
                  urchinManager.resetOutOfBoundsTimer(); // inform Urchins, they'll be next to move
            }

            // stop also obligating the player to fix things before they're in an automatic match situation
            if (timeRingViolationStarted > 0) {
                  timeRingViolationStarted = Time.time;
            }

            // figure out number of points to start the match effects
            int matchLength = match.length;
            // An ultra match needs at least 7 cells, wilds enabled, and every cell fresh. A match
            // that grew from an older one does not qualify.
            bool matchedEnough = matchLength >= 7 && level.enableWilds && match.fresh == matchLength;

            if (matchedEnough) {
                  Fabric.EventManager.Instance.PostEvent(audio.UltraMatch);

                  ShakeIt sh = cameraMain.GetComponent<ShakeIt>();
                  sh.AddShaker(sh.shakers[0].cloneTransient(new Vector3(0.2f, 0.2f, 0), 35, 0.6f));
                  toolbox.animateFancyWildMoveReward();

                  StartCoroutine(trackComboEvent(minTimeForCombo));
                  MusicManager.current.intensity = 3;
            }

            // Tunes cycle in order and wrap to 0. The array is shuffled at each level start, so
            // the sequence differs between plays.
            AudioClips.MatchTune tune = audio.MatchTunes[nextMatchTune];
            StartCoroutine(animateMatch(match, tune, matchedEnough));

            nextMatchTune++;
            if (nextMatchTune >= audio.MatchTunes.Length) {
                  nextMatchTune = 0;
            }

            maintainMusicIntensity();

            if (level.isArcadeStyle && !level.isInfinite)
                  StartCoroutine(trackComboEvent());
      }

      //-----------------------------------
      void RegisterWilds(Foam.Match match) {
            // This saves only when the achievement reports a new high score of wilds in one match,
            // in an arcade world, with at least 2 wilds.
            if (match.countWilds >= 2 && AchievementManager.instance && LevelManager.world && LevelManager.world.isArcadeWorld && AchievementManager.instance.Update_HighScore(Achievement.Type.MatchWithWilds, match.countWilds, true)) {
                  Profile.current.Save(true);
            }

            if (!level.canCollectColor(match.color))
                  return;

            // by the time of FillWildMixes we don't necessarily have them assigned to wilds
            for (int i = 0; i < match.length; i++) {
                  Foam.Cell cell = match.cells[i];
                  if (cell.colorMixesTo == Foam.Cell.Color.wild && !cell.isDead) {
                        for (int j = 0; j < match.length; j++) {
                              Foam.Cell cellAppliedTo = match.cells[j];
                              if (!cellAppliedTo.isDead && cellAppliedTo.colorMixesTo == match.color) {
                                    wildTracker.Register(cell, cellAppliedTo);
                              }
                        }
                  }
            }
      }

      //-----------------------------------
      IEnumerator trackComboEvent(float delay = 0) {
            if (delay != 0) yield return new WaitForSeconds(delay);

            // Each event holds the counter for up to minTimeForCombo seconds. The message fires
            // when eventsForComboMsg events overlap within that window. The triggering event
            // releases its count at once.
            counterComboEvents++;
            if (counterComboEvents >= eventsForComboMsg) {
                  MusicManager.current.intensity = 3;
                  playGoodJobBarAnimation();
                  counterComboEvents--;
            }
            else {
                  // the time to read the Good Job animation
                  float timeZero = Time.time;

                  // hold on to the counter until the message kicks in or max delay occurs
                  while (Time.time - timeZero < minTimeForCombo && !hud.isGoodJobBarShowing) {
                        yield return new WaitForSeconds(0.1f);
                  }

                  counterComboEvents--;
            }
      }

      //-----------------------------------
      void playGoodJobBarAnimation() {
            if (hud.isGoodJobBarShowing) return;

            // The index is advanced before it is used, so the first message shown in a level is
            // entry 1 of the shuffled list. Entry 0 only comes up after a wrap.
            nextComboMsg++;

            if (nextComboMsg >= masteryCombo.Length) {
                  // recycle messages
                  nextComboMsg = 0;
            }

            // The template's text must contain the literal AWESOME for the localized phrase to be
            // inserted.
            string message = stringGoodJobTemplate.Replace("AWESOME", ScriptLocalization.Get(masteryCombo[nextComboMsg]));
            hud.openGoodJobBar(message);
      }

      //-----------------------------------
      IEnumerator animateMatch(Foam.Match match, AudioClips.MatchTune tune, bool isUltraMatch) {
            matchAnimating = match;

            bool makeWild = level.enableWilds;

            // bomb the surrounding if extra match strength
            if (isUltraMatch) {
                  // At most 10 lasers fire. Their colours cycle through colour set entries 1 to 6
                  // (i % 6 + 1).
                  int limit = Mathf.Min(match.length, 10);
                  for (int i = 0; i < limit; ++i) {
                        toolbox.createLaserFrom(match.cells[i], colorset.colors[i % 6 + 1]);
                  }
                  // An ultra match never also spawns a wild.
                  makeWild = false;   // now they expect it, instead of surprise

                  // and pause for the strike
                  yield return new WaitForSeconds(2);
            }

            int note = 0;
            float maxPressure = physics.pressureInside * 1.5f;

            for (int i = 0; i < match.length; ++i) {
                  // if we are going to make a wild, it's best to do it before the match looks complete to the player, but only in longer matches seem fun for it 
                  if (makeWild && match.countWilds == 0 && match.length >= 5) {
                        // This routine will call FillWildMixes
                        Foam.Cell cellWild = match.FindMostRecentCell(0);

                        if (cellWild != null) {
                              float wildPressure = Mathf.Max(maxPressure, cellWild.pressure);

                              Fabric.EventManager.Instance.PostEvent(audio.WildAppears);

                              if (AchievementManager.instance && AchievementManager.instance.Update_Increment(Achievement.Type.MakeWilds)) {
                                    Profile.current.Save(true);
                              }

                              yield return StartCoroutine(animateWildAppear(cellWild, wildPressure));
                              makeWild = false;
                        }
                  }

                  // Earlier steps in this loop yield, so the cell may have merged in the meantime.
                  // Cells that now belong to a different match are skipped.
                  Foam.Cell cell = match.cells[i].findMergedCell();

                  // having passed between two segments of the same largely color-consistent match, might be a match on the other side
                  // already, with another length.  This will change the way to the other matches with its mix color will work.
                  if (cell.match != match) {
                        continue;
                  }

                  MusicManager.current.intensity = (MusicManager.current.intensity == 3) ? 3 : 2;

                  if (urchinManager) {
                        urchinManager.resetOutOfBoundsTimer(); // inform Urchins, they'll be next to move
                  }
                  // stop also obligating the player to fix things before they're in an automatic match situation
                  if (timeRingViolationStarted > 0) {
                        timeRingViolationStarted = Time.time;
                  }

                  Foam.Cell.Color mixed = cell.colorMixesTo;
                  const Foam.Cell.Color wildColor = Foam.Cell.Color.wild;
                  if (mixed == match.color || mixed == wildColor) {
                        // The note index advances only for highlighted cells, and wraps over the
                        // tune's events.
                        string sound = tune.events[note % tune.events.Length];
                        note++;

                        // MUST BE APPRIORI TO THE FOLLOWING SIGNAL, THERE MAY BE RACING THREADS ON THE WILD ANIM ABOVE OTHERWISE
                        Fabric.EventManager.Instance.PostEvent(sound);

                        yield return StartCoroutine(rendererFoam.animateCellHighlight(cell, textureMatchFound, 0.2f));

                        if (cell.content == Foam.Cell.Content.Ticket && hud.ticketCounter) {
                              missileManager.UpdateTicketTarget = UpdateTicketTarget;
                              missileManager.FlyTicketFrom(cell.calculateCenter(), colorset[cell.color], OnTicketReachedTarget);
                        }

                        // there could be a simultaneous wild that finishes and swallows the cell, e.g.: 666(w)666  where the w mixes the two wings before the highlight ends
                        cell = cell.findMergedCell();
                        mixed = cell.colorMixesTo;

                        float decayWild;

                        // Wilds deflate faster in fast-forward, and faster when they are small
                        // (pressure 10 or less). Ordinary matched cells always use 0.0244.
                        if (shouldFastForward()) {
                              decayWild = cell.pressure > 10 ? 0.357f : 0.74f;
                        }
                        else {
                              decayWild = cell.pressure > 10 ? 0.161f : 0.404f;
                        }

                        // check for color match, because wilds can swallow other effects which they shouldnt, and infinity mode has a base mix beyond the scope of other levels
                        if (mixed == match.color || mixed == wildColor) {
                              if (cell.match == match) { // wild may have bubbled this, in that case mark it dote
                                    cell.pressureDecay = (mixed == wildColor) ? decayWild : 0.0244f;
                                    cell.content = Foam.Cell.Content.Deflating;
                              }
                        }

                        yield return null;
                  }
            }

            // Authentic state match FIX for a small match
            resetMatchCheckTimer(true);
            // Clearing this lets Update resume match checks. The timer reset just above keeps them
            // from running on the same frame.
            matchAnimating = null;

            // achievement for long matches in infinity mode
            if (match.length >= 5 && level.isInfinite && AchievementManager.instance && AchievementManager.instance.Update_HighScore(Achievement.Type.InfinityMatchLength, match.length, true)) {
                  Profile.current.Save(true);
            }
      }

      //-----------------------------------
      void UpdateTicketTarget(GameObject obj) {
            MissileSeeking missile = obj.GetComponent<MissileSeeking>();
            if (missile) {
                  missile.target = hud.ticketCounter.imageCurrency.transform;
            }
      }
      void OnTicketReachedTarget(MissileSeeking missile) {
            hud.ticketCounter.ChangeValue(1, false, false);

            // Update Profile immediately, we don't want to lose track if the player quits from this scene and tries again
            Profile Profile = Profile.current;
            // The profile is updated immediately, so leaving the scene does not lose the ticket.
            // It is not saved to disk here.
            Profile.ticketsCollected = Profile.ticketsCollected + 1;
      }

      //-----------------------------------
      IEnumerator animateWildAppear(Foam.Cell cell, float pressure = float.MaxValue) {
            MusicManager.current.intensity = 3; // full on

            Vector2 center = cell.calculateCenter();
            GameObject effect = Instantiate(prefabWildAppear, center, Quaternion.identity);
            ParticleSystem.MainModule pmain = effect.GetComponent<ParticleSystem>().main;
            float delay = 0.5f * pmain.duration;

            // mixInto[0] is passed to SetMixAnim and the whole animation to animateCellMixing. A
            // MixAnimation with no entries would fail here.
            MixAnimation mixInto = mixesInto[Random.Range(0, mixesInto.Length)];

            cell.stopBlend();
            cell.stopDeflation();
            cell.mixin = Foam.Cell.Color.wild;

            // look at a point on the unit circle: polling is less expensive than creativity
            float angle = Random.Range(-Mathf.PI, Mathf.PI);
            Vector2 vangle = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

            rendererFoam.SetMixAnim(cell.color, cell.mixin, Foam.Cell.Content.Empty, mixInto[0], center, vangle);

            // wait for puff effect to reach forecast
            float timeEnd = Time.time + delay;
            // The effect follows the cell for half the particle duration. If the cell dies or
            // stops mixing to wild, the effect is removed and the wild appearance is abandoned.
            while (Time.time < timeEnd) {
                  yield return null;

                  cell = cell.findMergedCell();

                  if (cell.isDead || cell.colorMixesTo != Foam.Cell.Color.wild) {
                        Destroy(effect);    // divergent path issues sometimes
                        yield break;
                  }

                  center = cell.calculateCenter();
                  effect.transform.position = center;
            }

            StartCoroutine(rendererFoam.animateCellMixing(cell, mixInto, center, vangle, false));

            // The default of float.MaxValue means "leave the pressure alone". A placed wild keeps
            // its pressure; wilds made by a match are inflated.
            if (pressure < float.MaxValue) {
                  cell.pressure = pressure;
                  cell.updateArea();
            }

            // now, the actual microbe transforms in (absorbing whatever, already happened behind, but within same bounds)
            timeEnd = Time.time + delay;
            // The second half breaks instead of returning, so the effect is still destroyed below.
            while (Time.time < timeEnd) {
                  yield return null;

                  cell = cell.findMergedCell();

                  if (cell.isDead || cell.colorMixesTo != Foam.Cell.Color.wild) {
                        break;
                  }

                  center = cell.calculateCenter();
                  effect.transform.position = center;
            }

            Destroy(effect);
      }

      //-----------------------------------
      void tweakCellPressures() {
            if (Time.time >= timeToNextTweak) {
                  int count = foam.cells.Count;

                  if (level.tweakPressures == TweakPressure.ReduceOuter) {
                        for (int i = 0; i < count; ++i) {
                              Foam.Cell cell = foam.cells[i];

                              if (cell.hasAnyOutsideEdges) {
                                    // Outer cells lose 0.4 pressure per second of frame time but
                                    // never drop below 0.001.
                                    cell.pressure = Mathf.Max(0.001f, cell.pressure - 0.4f * Time.deltaTime);
                              }
                        }

                        // Setting the next time to now makes ReduceOuter run on every foam step,
                        // not on an interval.
                        timeToNextTweak = Time.time;
                  }
                  else {
                        if (count > 0) {
                              float maxChange = 1.0f;

                              int index = Random.Range(0, count);
                              Foam.Cell cell = foam.cells[index];

                              for (int i = 0, rep = markers.Count; i < rep; ++i) {
                                    // if a marker it in the cell, don't mix it up because it would then be more start dependent than it should
                                    if (markers[i].cell == cell) {
                                          // A cell holding a marker is never tweaked. The tweak
                                          // for this interval is skipped entirely, and no other
                                          // cell is picked.
                                          return;
                                    }
                              }

                              // Small, even levels, are FullNetZero, which means we shrink centers and push out.  This will create a high chance of pulsing due to
                              // overcollapse unless we change the algorithm for getting very small.  FIX  ALGO NET ZERO CENTER_COLLAPSE
                              bool shouldGrow = cell.pressure < physics.pressureInside + maxChange;
                              if (!shouldGrow || level.tweakPressures == TweakPressure.RandomGrow) {
                                    float changeFactor = shouldGrow ? maxChange : (Random.value <= 0.5f) ? maxChange : -maxChange;
                                    StartCoroutine(animatePressureChange(cell, changeFactor, animTweakPressure));
                              }
                        }

                        timeToNextTweak = Random.Range(0.6f, 2.0f);

                        // since our tweak buildup is essentially time based, not count based, compensate for having less cells to select from
                        if (count > 0 && count < 10) {
                              // This keeps the per-cell tweak rate roughly constant on small
                              // boards. With 5 cells the wait is doubled. With 1 cell it is ten
                              // times longer.
                              timeToNextTweak *= 10.0f / count;
                        }
                        timeToNextTweak += Time.time;
                  }
            }
      }

      //-----------------------------------
      IEnumerator animatePressureChange(Foam.Cell cell, float changeFactor, AnimationCurve curve, float growthFactor = 0.0f, float influenceOfPriorAnim = 0.2f) {
            // ageID changes when a cell is refreshed, for example by a match. Checking it stops an
            // animation from writing pressure into a cell that has been reused.
            uint ageIDAtStart = cell.ageID;
            yield return new WaitForEndOfFrame();
            yield return null;

            if (cell.isDead || cell.ageID != ageIDAtStart) {
                  yield break;
            }

            // without at least partial partitioning to temporal sources of cell pressure, smaller cells with less motivation to grow away suffer from too much obstruction
            // which here will hinder the growth forced by the curves, and prevent them from making much progress.  Apply some influence for calm behavior.
            float pressureOrig = cell.pressure + influenceOfPriorAnim * cell.pressureDelta;
            // power is 1 when growthFactor is 0. Otherwise large cells raise the curve to a higher
            // power. For example, a base of 5 with growthFactor 0.25 gives 4^0.25, about 1.41.
            float power = Mathf.Pow(Mathf.Max(1.0f, pressureOrig - 1.0f), growthFactor);

            float maxPressureChange = physics.pressureInside * 0.5f;

            // with 2f at pressure source, * 4.0f dynamic motion provski, large cells were pushed way out, to about 8. Mid-sized by 7.  To stay close to original value on push
            // but still enable more subtle reaction on small cells, use a setpoint like 1.2f, which will do what 0.8ish did before on smaller cells
            float change = (growthFactor == 0.0f) ? changeFactor : Mathf.Min(maxPressureChange, pressureOrig * changeFactor);
            float timeStart = Time.time;

            if (curve.keys[0].time != 0) {
                  Debug.LogWarning("Animation curve for pressure change must begin at time zero!");
            }
            // The curve's last key sets the duration. The curve is expected to start at time 0.
            float duration = curve.keys[curve.keys.Length - 1].time;
            float pressureEnd = pressureOrig + Mathf.Pow(curve.Evaluate(duration), power) * change;

            while (Time.time <= timeStart + duration) {
                  yield return new WaitForFixedUpdate();

                  // verify that the cell wasn't destroyed or refreshed by a pending match
                  if (cell.isDead || cell.ageID != ageIDAtStart) {
                        break;
                  }

                  // why we shouldn't use the deltaTime argument of the change FUNCTION, but rather sum deltas over the duration -- or detect the time and see the offsets
                  float time = Time.time - timeStart;
                  float rho = Mathf.Pow(curve.Evaluate(time), power) * change;

                  cell.pressure = pressureOrig + rho;
                  // pressureDelta always holds the part of the change still to come, so other
                  // animations that start now can account for it.
                  cell.pressureDelta = pressureEnd - cell.pressure;
            }

            // this is hacky
            if (cell.ageID == ageIDAtStart) {
                  cell.pressureDelta = 0;
            }
      }

      //-----------------------------------
      IEnumerator animateLevelAttributes() {
            if (!string.IsNullOrEmpty(level.title) && hud.textTitle) {
                  string term = level.title_translation;

                  Localize loc = hud.textTitle.GetComponent<Localize>();
                  if (loc && LocalizationManager.GetTermData(term) != null) {
                        loc.SetTerm(term);
                  }
                  else {
                        hud.textTitle.text = term;
                  }

                  UIFader fader = hud.textTitle.GetComponent<UIFader>();
                  yield return fader.fadeTo(1.0f);

                  // How long should the title show?
                  yield return new WaitForSeconds(hud.timeToShowTitle);

                  // fade to clear
                  fader.fadeTo(0.0f);
            }

            if (hud.attributesBar) hud.attributesBar.gameObject.SetActive(true);

            // not a big fan of it, but it is a preset for the transition when you skip around in Construction
            // We revert music from this area if the level gets skipped
            MusicManager.current.intensity = 1;
      }

      public void showLevelGoal() {
            StartCoroutine(animateLevelGoal());
      }


      //-----------------------------------
      IEnumerator animateInitialZoomIn() {
            // restarting stays true through the zoom. This locks input, the restart button and the
            // camera until 80% of the zoom.
            restarting = true;
            initialZoomActive = true;

            // adjust various FXs and mask the fade-in with background blur effect
            BlurOptimized blur = cameraMain.GetComponent<BlurOptimized>();

            Material materialFloaties = floaters.GetComponent<ParticleSystemRenderer>().material;
            materialFloaties.color = Color.clear;

            Material materialRingOuter = ringOuter.GetComponent<Renderer>().material;
            materialRingOuter.color = Color.clear;

            Material materialRingInner = ringInner.GetComponent<Renderer>().material;
            materialRingInner.color = Color.clear;

            blur.enabled = true;
            // The first frame is set to the curve's start values before anything renders, so the
            // view does not flash at normal zoom.
            zoomer.scaleExtra = curveZoomAtStart.Evaluate(0.0f);    // kill any jitter, off by default
            blur.blurSize = curveBlurAtStart.Evaluate(0.0f);

            showMarkers(false);
            // The renderer is kept off for one frame after the foam is assigned.
            rendererFoam.enabled = false;     // fix the error at creation time
            yield return null;

            rendererFoam.enabled = true;     // fix the error at creation time

            // reveal the background as we pullback
            showMarkers(true);
            level.bubbleSpawner.OnEventVisible();

            float timestepPhysics = Time.fixedDeltaTime;
            // fixedDeltaTime is tripled so the foam settles visibly faster during the reveal. It
            // is restored once fract reaches 0.8.
            Time.fixedDeltaTime = timestepPhysics * 3;    // cheat for faster animation

            // allow the foam to fade in using it's fast-animation cheat from using a higher Time.timeDelta (this code and fixedUpdate tie into that)

            yield return new WaitForSeconds(0.1f);

            float timeStart = Time.time;
            Color color = new Color(1, 1, 1, 0);

            while (true) {
                  float fract = (Time.time - timeStart) / zoomAtStartDuration;
                  if (fract >= 1.0f) {
                        break;
                  }

                  if (fract >= 0.8f) {
                        restarting = false;
                        Time.fixedDeltaTime = timestepPhysics;

                        // animation done, record the start time
                        timeRoundStart = Time.time;
                  }
                  else if (fract >= 0.2f) {
                        Time.fixedDeltaTime = timestepPhysics * 3;
                  }

                  zoomer.scaleExtra = curveZoomAtStart.Evaluate(fract);
                  blur.blurSize = curveBlurAtStart.Evaluate(fract);

                  // The fade follows the blur. A blur of 6 gives alpha 1/7, and a blur of 0 gives
                  // full alpha.
                  color.a = 1.0f / (blur.blurSize + 1.0f);
                  materialFloaties.color = color;
                  materialRingOuter.color = color * colRingOuter;
                  materialRingInner.color = color * colRingInner;
                  // The HUD fades in between 20% and 45% of the zoom (4 * (fract - 0.2) reaches 1
                  // at 0.45).
                  hud.fader.alpha = Mathf.Clamp01(4.0f * (fract - 0.2f));

                  // Match checks are held off during the whole zoom.
                  resetMatchCheckTimer();

                  yield return 0;
            }

            // restore final values
            materialFloaties.color = Color.white;
            materialRingOuter.color = colRingOuter;
            materialRingInner.color = colRingInner;

            hudPortrait.fader.alpha = 1.0f;
            hudLandscape.fader.alpha = 1.0f;

            zoomer.scaleExtra = 1.0f;
            velocityZoom = 0;

            blur.enabled = false;

            initialZoomActive = false;
            restarting = false;

            // start up spawning here to avoid sudden popups nototivcing cause better fade transition at game start
            level.bubbleSpawner.OnEventBegin();
      }

      //-----------------------------------
      IEnumerator animateLevelGoal() {
            // the level goal doesn't always attribute to the smaller circle.
            if (ringInner.gameObject.activeSelf) {
                  Material materialRingInner = ringInner.GetComponent<Renderer>().material;
                  materialRingInner.color = Color.clear;

                  for (int reps = 0; reps < 3; reps++) {
                        yield return new WaitForSeconds(0.25f);
                        materialRingInner.color = colorInnerHighlight;

                        Fabric.EventManager.Instance.PostEvent(audio.RingHighlight);

                        yield return new WaitForSeconds(0.25f);
                        materialRingInner.color = colRingInner;
                  }
            }
      }

      //-----------------------------------
      void updateCameraZoom() {
            // Behavior: The game will initially have a fixed camera for the foam it builds, despite the tweaking and grow/shrink motics
            //		that occurs with areas. Here, we want to deliver some feeling of early growth / shrink, typically opposite the objective of the level until
            //		the level finishes.  So you see a bit more of an area to aim for.
            float minRadiusCircle = 0;

            bool shouldLockIntoSpot = restarting || failInProgress;

            // iterate through foam and find a candidate cell.  Use its dimensions to prop up a lock-on circle for this frame.
            if (!shouldLockIntoSpot && zoomer.screenInInches < 3.5f) {      // only track small screens
                  int count = foam.cells.Count;
                  float preferedPressure = 4.0f;

                  for (int i = 0; i < count; i++) {
                        Foam.Cell cell = foam.cells[i];

                        // Find the candidate cell as the cell with the lowest pressure that is still small and not black
                        if (cell.pressure < preferedPressure && !cell.isScaling && cell.color != Foam.Cell.Color.black) {
                              // The loop picks the non-scaling, non-black cell with the lowest
                              // pressure under 4. It sizes the view so that cell fills about 15%
                              // of the radius, and never less than 110% of the foam.
                              preferedPressure = cell.pressure;

                              minRadiusCircle = Mathf.Sqrt(cell.area / Mathf.PI) / 0.15f;

                              minRadiusCircle = Mathf.Max(foam.sec.radius * 1.1f, minRadiusCircle);
                        }
                  }
            }
            // The ratio is 1 while the foam fits maxOrthoSize and grows up to 2 as the foam gets
            // larger. When tracking a cell, its radius is clamped to between 1.25 and 2 *
            // maxOrthoSize first.
            float ratio = (minRadiusCircle <= 0) ? Mathf.Clamp(foam.sec.radius, zoomer.maxOrthoSize, zoomer.maxOrthoSize * 2) / zoomer.maxOrthoSize :
                Mathf.Clamp(minRadiusCircle, 1.25f, zoomer.maxOrthoSize * 2) / zoomer.maxOrthoSize;

            // lock in quickly when the game is restarting or failing
            float smoothRate = shouldLockIntoSpot ? 1 : 4;
            zoomer.scaleExtra = Mathf.SmoothDamp(zoomer.scaleExtra, ratio, ref velocityZoom, smoothRate, 0.1f, Time.deltaTime);

            if (background) {
                  // scale the background along with the camera zoom so its edges stay off screen
                  float extraZoomNeeded = 1.0f + (1.0f / Mathf.Min(zoomer.scaleExtra, 1.0f) - 1.0f) * 0.5f;

                  background.additionalScaling = extraZoomNeeded * defaultBGExtraScale;
            }
      }

      IEnumerator animateScaleBoundary(RingBoundaryMesh ring, float scaleTo, float duration = 1.0f) {
            yield return new WaitForSeconds(1.0f);

            // unless we're using the mesh they're going to turn into backdrop flash material, we need to cross BG/FG
            Material materialRing = ring.GetComponent<Renderer>().material;
            Color colStart = (ring == ringInner) ? colRingInner : colRingOuter;

            Fabric.EventManager.Instance.PostEvent(audio.MoveBoundary);

            float timeStart = Time.time;
            float scaleFrom = ring.transform.localScale.x;

            while (true) {
                  float timeNow = Time.time;
                  float fract = (timeNow - timeStart) / duration;

                  // SmoothStep clamps fract to 0..1, so the scale stays at scaleTo if the loop
                  // runs past the duration.
                  ring.transform.localScale = Vector3.one * Mathf.SmoothStep(scaleFrom, scaleTo, fract);

                  materialRing.color = Color.Lerp(colStart, colorInnerHighlight, curveRingExpand.Evaluate(fract));

                  // The loop exits on one second of elapsed time.
                  if (timeNow - timeStart > 1.0f) {
                        break;
                  }

                  yield return null;
            }
      }

      IEnumerator animateShuffleColors() {
            yield return new WaitForSeconds(1.0f);
            for (int i = 0; i < 20; ++i) {
                  // Only cells whose colour is at or below brown in the enum order can be swapped.
                  // Each of the 20 rounds is skipped if either cell can't be found.
                  Foam.Cell cellA = FindRandomCell(Foam.Cell.Color.brown);
                  Foam.Cell cellB = FindRandomCell(Foam.Cell.Color.brown, cellA);
                  if (cellA != null && cellB != null) {
                        Fabric.EventManager.Instance.PostEvent(audio.ShuffleBubble);
                        cellA.stopBlend();
                        cellB.stopBlend();

                        Foam.Cell.Color tmp = cellA.color;
                        cellA.SetColor(cellB.color);
                        cellB.SetColor(tmp);

                        StartCoroutine(rendererFoam.animateCellHighlight(cellA, textureMatchFound, 0.1f));
                        yield return StartCoroutine(rendererFoam.animateCellHighlight(cellB, textureMatchFound, 0.1f));
                  }
            }
      }

      Foam.Cell FindRandomCell(Foam.Cell.Color maxColor, Foam.Cell avoid = null, int maxTries = 100) {
            int count = foam.cells.Count;
            for (int i = 0; i < maxTries; ++i) {
                  // An empty foam makes Random.Range(0, 0) return 0, and indexing the empty list
                  // throws.
                  Foam.Cell cell = foam.cells[Random.Range(0, count)];
                  // This relies on the order of the colour enum. A cell is also skipped if a
                  // marker is inside it. After maxTries misses the result is null.
                  if (cell.color <= maxColor && cell != avoid && !anyMarkersInCell(cell)) {
                        return cell;
                  }
            }

            return null;
      }


      IEnumerator fadeText(string text, float timeHold) {
            if (hud.textHelp == null) yield break;

            GameObject gob = hud.textHelp.gameObject;

            UIFader fader = gob.GetComponent<UIFader>();
            if (string.IsNullOrEmpty(text) || !fader) {
                  gob.SetActive(false);
                  yield break;
            }

            gob.SetActive(true);

            // A timeToStopText above 0 means a fade loop is already running. The new text only
            // extends that loop's deadline, so at most one loop runs at a time.
            if (timeToStopText > 0) {
                  // the coroutine is already running, just extend its time
                  timeToStopText = Time.time + timeHold;

                  setText(fader, text);

                  // already fading in
                  yield break;
            }

            // The hold time is counted after the fade-in, so a 2 s hold is fully visible for 2 s.
            timeToStopText = Time.time + timeHold + fader.timeFadeIn;
            setText(fader, text);
            fader.fadeTo(1, false);

            while (Time.time < timeToStopText) {
                  // This stops if the HUD switched orientation, because the help object then
                  // belongs to the other HUD.
                  if (hud.textHelp.gameObject != gob) {
                        timeToStopText = 0;
                        gob.SetActive(false);
                        yield break;
                  }

                  // Hide in the GoodJob Bar is playing
                  gob.SetActive( !hud.isGoodJobBarShowing);

                  yield return null;
            }

            timeToStopText = 0;

            // begin fading out
            yield return fader.fadeTo(0);
      }

      /// <summary>
      /// Widths are recorded on first use and cleared in Awake. This way the repeated resizing in
      /// setText always starts from the layout width, not from the previous shrink.
      /// </summary>
      static Dictionary<RectTransform, float> dictWidthOriginal = new Dictionary<RectTransform, float>();

      static void setText(Component comp, string text) {
            TextMeshProUGUI tmp = comp.GetComponent<TextMeshProUGUI>();
            Localize loc = comp.GetComponent<Localize>();

            // for a centered text field, we actually need to restore the width of the label so it will center with the resized text
            if (loc && LocalizationManager.GetTermData(text) != null) {
                  loc.SetTerm(text);
            }
            else if (tmp) {
                  tmp.text = text;
            }
            else {
                  Text uit = comp.GetComponent<Text>();
                  if (uit) {
                        // acceptable default / error condition in development
                        uit.text = text;
                  }
            }

            if (tmp) {
                  float widthOriginal;

                  if (dictWidthOriginal.TryGetValue(tmp.rectTransform, out widthOriginal) == false) {
                        widthOriginal = tmp.rectTransform.rect.width;
                        dictWidthOriginal[tmp.rectTransform] = widthOriginal;
                  }

                  tmp.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, widthOriginal);
                  tmp.ForceMeshUpdate();

                  UIUtility.ResizeToEvenlyWrapText(tmp, 10);
            }
      }

      //-----------------------------------
      bool canCellBeChanged(Foam.Cell cell) {
            return cell.colorMixesTo != Foam.Cell.Color.black;
      }


      //-----------------------------------
      public Interaction findCellToFill(Vector2 point, Foam.Cell.Color colorToFill, out Foam.Cell cell) {
            cell = null;
            Foam.Cell found = foam.findCellAt(point);

            if (found == null) {
                  return Interaction.Miss;
            }

            if (!canCellBeChanged(found)) {
                  return Interaction.Shadow;
            }

            Foam.Cell.Color mixes = found.colorMixesTo;

            switch (level.tutorialGuide) {
                  case TutorialGuide.FillOnlyEmpty:
                        if (mixes != Foam.Cell.Color.brown) {
                              return Interaction.EmptyOnly;
                        }
                        break;

                  case TutorialGuide.FillOnlyPrimary:
                        // Enum values above violet are treated as non-primary. Filling a cell with
                        // its own colour is also refused in this tutorial.
                        if (mixes > Foam.Cell.Color.violet || mixes == colorToFill) {
                              return Interaction.PrimaryOnly;
                        }
                        break;
            }

            // wilds have the ability to meld with anything. Use a match if that's the case, otherwise if wilds mix no change occurs and it's confusing to the player (BUG-171)
            if (colorToFill == Foam.Cell.Color.wild && colorToFill == mixes && foam.cells.Count > 1) {
                  return Interaction.WildMix;
            }

            cell = found;
            return Interaction.Success;
      }

      // Quick FIX:  The starting cut (old ao only) needed to be more accurate, but didn't need to be within the bounds of generating new edges with a thin radius
      public Interaction findEdgeToCut(Vector2 point, out Foam.Edge edge, bool touchInput) {
            edge = null;
            float zoomRatio = zoomer.zoomRatio;
            // The hit radius scales with the camera zoom ratio, so cutting is equally easy at any
            // zoom.
            Foam.Edge found = foam.findEdgeAt(point, physics.maxGapForCollapse * zoomRatio, touchInput);

            if (found == null) {
                  return Interaction.Miss;
            }

            if (!canCellBeChanged(found.left) || !canCellBeChanged(found.right)) {
                  return Interaction.Shadow;
            }

            // An edge with the same cell on both sides cannot be cut.
            if (found.left == found.right) {
                  return Interaction.Invalid;
            }

            edge = found;
            return Interaction.Success;
      }


      //-----------------------------------
      void handleInteraction(Vector2 point, bool touchInput) {
            // close any popup attribute notes
            if (hud.attributesBar) hud.attributesBar.SkipPopup();

            Toolbox.Tool tool = toolbox.toolCurrent;
            bool gameLocked = (restarting || failInProgress);
            // With no tool left, or during a restart or failure, taps do nothing. If the game is
            // not about to win, a tap with no tool shows the out-of-moves warning.
            if (tool == null || gameLocked) {
                  if (!gameLocked && !aboutToWin) {

                        // we might really be out of moves and have something happen (e.g. Star appearance and user contrives to cut a kitty LEDGE)
                        MusicManager.current.QuickDropToLowestIntensity();

                        string key = level.isInfinite ? "Game/Warning/NoMovesInfinite" : "Game/Warning/NoMoves";
                        showUserWarning(key, audio.OutOfMoves);
                  }

                  return;
            }

            // Another problem: if the player has placed down an edit, and hasn't been able to succeed yet, a clicking on the incomplete totem
            // can prevent it from going from tip to glow state, and will shoot off the succeed sound and treat them as though they made a move, which
            // will change the tip order.  Allow users to keep the sound gates open for a second
            float time = Time.time;
            // Taps closer together than minTimeBetweenMoves, or within 0.5 s of the mix popup
            // moving, are ignored. Ignored taps do not update the move time.
            if (time - timeOfLastMove < minTimeBetweenMoves) {
                  return;
            }
            else if (time - hud.popupMixHelp.timeLastMoved < 0.5f) {
                  return;
            }

            timeOfLastMove = time;

            if (tool.type == Toolbox.Tool.Type.DeleteEdge) {
                  Foam.Edge edge;

                  // TRACK DOWN OUR EDGE
                  GameController.Interaction fillEdgeResult = findEdgeToCut(point, out edge, touchInput);
                  switch (fillEdgeResult) {
                        case GameController.Interaction.Success:
                              breakFoamEdge(edge, tool);
                              nextMove();
                              break;

                        case GameController.Interaction.Miss:
                              showUserWarning("Game/Warning/CutMiss", audio.IllegalOutside);
                              toolbox.pulseCurrentTool();
                              break;

                        case GameController.Interaction.Shadow:
                              showUserWarning("Game/Warning/CutShadow", audio.IllegalBlackBubble);
                              break;

                        case GameController.Interaction.Invalid:
                              showUserWarning("Game/Warning/CutInvalid", audio.IllegalRestricted);
                              break;
                  }
            }
            else {
                  Foam.Cell cell;

                  GameController.Interaction fillBubbleResult = findCellToFill(point, tool.color, out cell);
                  switch (fillBubbleResult) {
                        case GameController.Interaction.Miss:
                              // The localized fill-miss text takes the tool's colour name in {0}.
                              // Its tags are then replaced by the colour set.
                              string message = ScriptLocalization.Get("Game/Warning/FillMiss").Replace("{0}", tool.color.ToString());
                              showUserWarning(colorset.replaceTags(message, "drop_os", "c"), audio.IllegalOutside);
                              toolbox.pulseCurrentTool();
                              break;

                        case GameController.Interaction.EmptyOnly:
                              showUserWarning("Game/Warning/FillEmptyOnly", audio.IllegalRestricted);
                              break;

                        case GameController.Interaction.PrimaryOnly:
                              showUserWarning("Game/Warning/FillPrimaryOnly", audio.IllegalRestricted);
                              break;

                        case GameController.Interaction.Shadow:
                              showUserWarning("Game/Warning/FillShadow", audio.IllegalBlackBubble);
                              break;

                        case GameController.Interaction.WildMix:
                              showUserWarning("Game/Warning/FillWildMix", audio.IllegalOutside);
                              break;

                        case GameController.Interaction.Success:
                              // prevMixing is overwritten on both branches. On the wild path it
                              // becomes wild. On the fill path it becomes the new mix, which is
                              // then compared against the cell's own colour and the tool colour to
                              // detect a new colour.
                              Foam.Cell.Color prevMixing = cell.colorMixesTo;

                              pointOfPrevFill = point;

                              cell.stopBlend();

                              // bubble the cell up to highlight the player's use of it
                              foam.markRecent(cell);

                              if (tool.color == Foam.Cell.Color.wild) {
                                    // NOTE: Playing the tool sound at all is arguable; it would be better to feature the pop and sizzle only during the animation player when the
                                    // Wild appears about the same time
                                    prevMixing = Foam.Cell.Color.wild;

                                    Fabric.EventManager.Instance.PostEvent(audio.PlaceWild);

                                    ShakeIt sh = cameraMain.GetComponent<ShakeIt>();
                                    sh.AddShaker(sh.shakers[0].cloneTransient(new Vector3(0.2f, 0.2f, 0), 35, 0.6f));

                                    // let this function mark the cell as mixing wild
                                    StartCoroutine(animateWildAppear(cell));
                              }
                              else {
                                    Fabric.EventManager.Instance.PostEvent(audio.FillBubble);
                                    cell.mixin = tool.color;
                                    // this single fill-in-place could have resulted in a match, so extend what could have been a popup message
                                    // on the previous Frames, with this new value which does represent a color change, if validated.
                                    prevMixing = cell.colorMixesTo;
                                    // A new colour is announced only when the mix differs from
                                    // both inputs and lies above violet in the enum order.
                                    if (prevMixing != cell.color && prevMixing != cell.mixin && prevMixing > Foam.Cell.Color.violet) {
                                          Fabric.EventManager.Instance.PostEvent(audio.NewColorMade);
                                    }

                                    // this rotation will be biased to move toward existing edges as we don't have ability to weight it
                                    float angle = Random.Range(-Mathf.PI, Mathf.PI);
                                    MixAnimation mix = mixesInto[Random.Range(0, mixesInto.Length)];
                                    StartCoroutine(rendererFoam.animateCellMixing(cell, mix, point, new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)), false));
                              }

                              // A matched cell whose colour now differs from the mix stops
                              // deflating.
                              if (cell.match && cell.color != prevMixing) {
                                    cell.stopDeflation();
                              }

                              // Notify any listeners of our activity
                              if (eventFoamChange != null) {
                                    eventFoamChange(cell, null, tool);
                              }

                              // or take some out?  you know, for more randomization
                              StartCoroutine(animatePressureChange(cell, 0.2f, animInjectPressure, 0.25f, 0.2f));

                              // could have appended to a match, without changing color mix, if a mini match added onto it
                              // Checking only this cell greatly lessens the computation so we can afford to allow responses ALL discovered matches in the dynamic matching and filling code
                              checkForAddOnMatch(cell);
                              nextMove();
                              break;
                  }
            }
      }
      //-----------------------------------
      public bool handlePopupMixHelp(Vector2 point, bool touchInput) {
            // close any popup attribute notes
            if (hud.attributesBar) hud.attributesBar.SkipPopup();

            Toolbox.Tool tool = toolbox.toolCurrent;
            bool gameLocked = (restarting || failInProgress);

            if (tool != null && !gameLocked && !hud.popupMixHelp.isOpen) {
                  if (tool.type == Toolbox.Tool.Type.DeleteEdge) {
                        Foam.Edge edge;

                        GameController.Interaction fillEdgeResult = findEdgeToCut(point, out edge, touchInput);
                        if (fillEdgeResult == GameController.Interaction.Success) {
                              hud.popupMixHelp.Open(edge);
                              return true;
                        }
                  }
                  else {
                        Foam.Cell cell;
                        GameController.Interaction fillBubbleResult = findCellToFill(point, tool.color, out cell);
                        if (fillBubbleResult == GameController.Interaction.Success) {
                              hud.popupMixHelp.Open(cell, tool.color);
                              toolbox.pulseCurrentTool();
                              return true;
                        }
                  }
            }
            return false;
      }

      //-----------------------------------
      public void popBubble(Foam.Cell cell) {
            // Only the first outside edge is broken. A cell with no outside edge is left
            // unchanged.
            for (int i = 0, count = cell.edges.Count; i < count; ++i) {
                  if (cell.edges[i].isOutside) {
                        breakFoamEdge(cell.edges[i]);
                        return;
                  }
            }
      }

      //-----------------------------------
      public void onUserTapMovesArea() {
      }

      //-----------------------------------
      public void showUserWarning(string message, string audioEvent = null) {
            if (!string.IsNullOrEmpty(audioEvent)) Fabric.EventManager.Instance.PostEvent(audioEvent);

            StartCoroutine(fadeText(message, 2.0f));

            // remember this for later, so we detect tutorial cases where the player needs extra help
            countUserWarnings++;

            // test moves started yet?
            if (hintsManager && countUserWarnings == 2 && level.hintMode == HintMode.Tutorial) {
                  // This branch runs exactly once per level, at the second warning. If no move has
                  // been made yet, the next hint is unlocked and the hints are rebuilt.
                  if (countMovesMade == 0) {
                        // first error is neither a cut nor fill, probably editing tutorial, so abort
                        level.unlockNextHint();

                        hintsManager.Cleanup();
                        hintsManager.Initialize(this, true);
                  }

                  // Tutorial warnings add to the restart count, so they also affect the
                  // hint-diagram and try-counting rules that read it.
                  countUserRestarts++;
            }
      }

      //-----------------------------------
      public void checkForAddOnMatch(Foam.Cell cell) {
            Foam.Match match = Foam.Match.Find(cell);

            // Matches where every cell is fresh are left for the timed full check. Only matches
            // that extend older matched cells are started here.
            if (match != null && match.fresh < match.length) {
                  onMatchFound(match);
            }
      }

      //-----------------------------------
      public Foam.Cell breakFoamEdge(Foam.Edge edge, Toolbox.Tool tool = null) {
            if (edge == null) {
                  return null;
            }

            if (eventFoamChange != null) {
                  eventFoamChange(null, edge, tool);
            }

            Fabric.EventManager.Instance.PostEvent(audio.EdgeSnap);

            Foam.Cell left = edge.left;
            Foam.Cell right = edge.right;
            Vector2 leftCenter = left.calculateCenter();
            Vector2 rightCenter = right.calculateCenter();
            Vector2 movementVector = rightCenter - leftCenter;
            // The ticket animation only plays when both sides of the cut hold tickets.
            bool cutTickets = (left.content == right.content && left.content == Foam.Cell.Content.Ticket);

            // An outside edge is popped before deleteEdge runs, so the collapse handler still sees
            // the cell whole.
            if (edge.isOutside) {
                  onCellCollapse(edge.insideCell, edge);
            }

            // do this before rendering it
            Foam.Cell cellToRender = foam.deleteEdge(edge);
            // The surviving cell is cellToRender. The other cell is merged into it, and its wild
            // links move with it below.
            Foam.Cell cellIndirect = (left == cellToRender) ? right : left;

            // our markers are labeled against cells and have a collision referencing it, so keep them up to date outside event handlers
            foreach (var marker in markers) {
                  if (marker.cell == left || marker.cell == right) {
                        // Markers on the outside pseudo-cell keep that reference. All others
                        // follow into the merged cell.
                        if (marker.cell != Foam.outside) {
                              marker.cell = cellToRender;
                        }
                  }
            }

            // null means it's collapsed and going out of field of view; no visual point to continue
            if (cellToRender != Foam.outside) {
                  foam.markRecent(cellToRender);

                  // if we cut out a ticket and the z-order hides it, unhide it
                  if (cutTickets) {
                        StartCoroutine(animateLostTicket((left == cellToRender) ? rightCenter : leftCenter));
                  }

                  wildTracker.Reassign(cellIndirect, cellToRender);

                  // bug for backtrack situation where we had a match with a 0, and drag back to restore a cell, resulting in a 000 -> 636 which disqualified the match, but also the backfil should add back
                  if (cellToRender.color != cellToRender.mixin) {
                        Fabric.EventManager.Instance.PostEvent(audio.CutToMix);
                  }

                  Foam.Cell.Color prevMixin = cellToRender.colorMixesTo;
                  if (prevMixin != cellToRender.color && prevMixin != cellToRender.mixin && prevMixin > Foam.Cell.Color.violet) {
                        Fabric.EventManager.Instance.PostEvent(audio.NewColorMade);
                  }

                  Vector2 mid = (edge.start.point + edge.end.point) * 0.5f;
                  // might also be efficient to give a deliberate dingbat impulse in an synth animation

                  // minpressure our impulse a bit for a more distinct break
                  Vector2 force = (edge.end.point - edge.start.point).normalized;
                  // we may use a push more perp to away movement path, or a straight drag.  Use a combination
                  // that's somewhat weighted in the away direction (concept: a bit more speed as the cut parts are fleeing)
                  force = 0.5f * (force + movementVector.Perpendicular().normalized);
                  // this rotation will be biased to move toward existing edges as we don't have ability to weight it

                  int quad = Random.value > 0.5f ? -1 : 1;
                  force = quad * force;
                  if (quad == -1)
                        cellToRender.swapBlendColors();  // otherwise we'll sweep out a highlight color in the wrong direction (e.g. it appears to travel miscible lines)

                  MixAnimation mix = mixesAcross[Random.Range(0, mixesAcross.Length)];
                  // Cuts knock the merged cell with a rise-and-fall pulse. The change is 0.5,
                  // growth factor 0.35, and only 7% of any pending change is carried over.
                  StartCoroutine(animatePressureChange(cellToRender, 0.5f, animKnockPressure, 0.35f, 0.07f));
                  StartCoroutine(rendererFoam.animateCellMixing(cellToRender, mix, mid, force, false));

                  // could have appended to a match, without changing color mix, if a mini match added onto it
                  // Checking only this cell greatly lessens the computation so we can afford to allow responses ALL discovered matches in the dynamic matching and filling code
                  checkForAddOnMatch(cellToRender);
            }

            // badly named, this method is just the return result of _animateMixing, so it may not include the indirect cell
            // if it was generated, nor near-by cells that might be affected and mixing several frames from now.  It can even have left, right cells
            // that are marked dead: you have to call findMergedCell to traverse untill an active cell is found (as animateMatch() shows)
            return cellToRender;
      }

      //-----------------------------------
      void nextMove() {
            // Every move counts, including moves in endless mode. In endless mode the profile's
            // move balance also drops by one.
            countMovesMade++;
            hud.popupMixHelp.Close();

            toolbox.generateNewTool(true);

            if (level.isInfinite && !level.isTestLevel && Profile.current) {
                  Profile.current.infinite.AdjustMoves(-1);
            }

            // stop holding any help text
            timeToStopText = 0;


            resetMatchCheckTimer();
            maintainMusicIntensity();
            MusicManager.current.intensity = (MusicManager.current.intensity == 3) ? 3 : 2;

            if (enableGameplay)
                  level.bubbleSpawner.OnTrigger(false);
      }

      //-----------------------------------
      IEnumerator animateGoalCircle() {
            Fabric.EventManager.Instance.PostEvent(audio.GoalCirclePing);

            float radiusFoam = foam.sec.radius;
            float radius = level.innerRadius;
            float velocity = 0.0f;

            Material materialOuter = ringOuter.GetComponent<Renderer>().material;

            // The outer ring fades by how far the inner ring still has to close. The fraction
            // starts at 1 and reaches 0 when they meet.
            float invDist = 1 / Mathf.Abs(radius - radiusFoam);
            while (Mathf.Abs(radius - radiusFoam) > 0.05f) {
                  // The target radius can only shrink while closing, so foam jitter cannot push
                  // the ring back out.
                  radiusFoam = Mathf.Min(radiusFoam, foam.sec.radius);
                  radius = Mathf.SmoothDamp(radius, radiusFoam, ref velocity, 0.2f, 10);

                  ringInner.transform.localScale = new Vector3(radius, radius, radius);

                  // fade it during growth
                  float fract = Mathf.Abs(radius - radiusFoam) * invDist;
                  materialOuter.color = Color.Lerp(Color.clear, colRingOuter, fract);

                  yield return null;
            }

            // don't snap if we'll be animating out, it puts both circles in the same place for a split second
            materialOuter.color = Color.clear;

            Material material = ringInner.GetComponent<Renderer>().material;
            Color colorRingInner = material.color;

            float radiusOuterspace = 4.0f * 1.0f;
            // The blast gradient is sampled from 0 at the foam's edge to 1 at a radius of 4.
            float factor = 1.0f / (radiusOuterspace - radiusFoam);

            float timeBlastStart = Time.time;
            // velocity value contributes to a special effect at the moment we gliss into the void effect
            velocity = 3.0f;
            while (radius < radiusOuterspace && gameObject.activeSelf) {
                  float step = Time.smoothDeltaTime;
                  radius += velocity * step;
                  // The blast starts at 3 units per second and slows by 1 per second. It stops
                  // accelerating after 3 s but never stops moving before it reaches radius 4.
                  velocity = Mathf.Max(0, velocity - 1.0f * step);

                  ringInner.transform.localScale = new Vector3(radius, radius, radius);

                  // fade to the supplement color as it exceeds the boundary
                  Color cf = solvedController.gradientInnerRingBlast.Evaluate((radius - radiusFoam) * factor);
                  material.color = new Color(Mathf.Lerp(colorRingInner.r, 1.0f, cf.r),
                                         Mathf.Lerp(colorRingInner.g, 1.0f, cf.g),
                                         Mathf.Lerp(colorRingInner.b, 1.0f, cf.b),
                                         cf.a);

                  yield return null;

                  // animate the congrats screen after our initial flash
                  if (Time.time - timeBlastStart > 0.3f && !solvedController.gameObject.activeSelf) {
                        solvedController.gameObject.SetActive(true);
                  }
            }
      }

      //-----------------------------------
      void onBeadGoalReached() {
            // give a free tool to the player
            toolbox.animateMoveBonus(5);
      }

      //-----------------------------------
      void onLevelSolved() {
            restarting = true;
            MusicManager.current.intensity = 3;

            showGameParts(false);

            if (cameraUI && !cameraUI.gameObject.activeSelf) {
                  cameraUI.gameObject.SetActive(true);
                  hudPortrait.canvasHeader.gameObject.SetActive(false);
                  hudLandscape.canvasHeader.gameObject.SetActive(false);
            }

            // delayed so the islands emerging beads are seen, although it's a little awkward
            if (level.hasGoal(LevelAsset.Goal.Type.SizeReduction)) {
                  StartCoroutine(animateGoalCircle());
            }
            else {
                  solvedController.gameObject.SetActive(true);
            }
      }

      void checkAboutToWinCondition() {
            // A level with no goals is never about to win, which keeps the out-of-moves warning
            // active.
            if (restarting || failInProgress || level.goals.Length == 0) {
                  aboutToWin = false;
                  return;
            }

            aboutToWin = true;
            foreach (LevelAsset.Goal goal in level.goals) {
                  // Every goal must report likely. A single false ends the check.
                  aboutToWin &= goal.likely(this);
            }

            if (aboutToWin) {
                  MusicManager.current.intensity = 3;

                  // the player just cut or filled the solution, don't offer them an extra move choice until the game closes without a win
                  if (hud.attributesBar) hud.attributesBar.RevokeOffer(BonusOffer.None);
            }
      }

      //-----------------------------------
      IEnumerator checkEndConditions() {
            // End conditions are first checked 2 s in, then every 0.5 s. The coroutine ends at the
            // first win or failure, or when a failure is already in progress.
            yield return new WaitForSeconds(2.0f);

            while (true) {
                  yield return new WaitForSeconds(0.5f);

                  if (!enableGameplay) {
                        continue;
                  }

                  if (failInProgress) {
                        yield break;
                  }

                  // while the player is dragging the dolly object, disable all the cutting goal algorithms as the foam can be stuck while they unwind a touch operation
                  CameraDrag2D camDollyTool = cameraMain.GetComponent<CameraDrag2D>();
                  if (camDollyTool && camDollyTool.isDollyActive) {
                        continue;
                  }

                  if (level != null && foam != null && !pauseFoamUpdate) {
                        // win condition check
                        if (level.goals.Length > 0) {
                              bool win = true;

                              foreach (LevelAsset.Goal goal in level.goals) {
                                    win &= goal.check(this);
                              }

                              if (win) {
                                    onLevelSolved();
                                    yield break;
                              }
                        }

                        // Flash the outer boundary as the foam radius reaches it, so its clear that the player is close.  UI only in instances of border needed
                        if (ringOuter.gameObject.activeSelf) {
                              Flasher flash = ringOuter.GetComponent<Flasher>();

                              // The outer ring flashes while the foam's bounding radius is at or
                              // beyond the ring's inner edge.
                              bool showToPlayer = foam.sec.radius >= ringOuter.innerScaled;
                              flash.enabled = showToPlayer;
                        }

                        // kill the level if any markers reach (typically happend to urchins)
                        foreach (Marker marker in markers) {
                              AI_Star star = marker.componentWithAI as AI_Star;

                              // A star that must join others fails the level as soon as it has no
                              // cell, but only in levels with the happy-markers goal.
                              if (star != null && marker.cell == null && star.goal == AI_Star.Goal.JoinOthers && level.hasGoal(LevelAsset.Goal.Type.MarkersHappy)) {
                                    setupFaultScreen(1.5f, UIFaultScreen.Reason.StarLost);
                                    yield break;
                              } else if (marker.componentWithAI is AI_Predator && marker.happy) {
                                    setupFaultScreen(0.0f, UIFaultScreen.Reason.PredatorKill);
                                    yield break;
                              }
                        }
                  }

                  if (Time.time < timeToSoftenMusic)
                        continue;

                  // reset the music; need to use abs enums here to be more adaptible
                  int state = MusicManager.current.intensity;
                  // After delayBeforeSoftenMusic with no match or move, high music levels 2 and 3
                  // drop back to 1.
                  if (state == 2 || state == 3) {
                        MusicManager.current.intensity = 1;
                  }
            }
      }

      //-----------------------------------
      public void failureInProgress() {
            // Repeat calls do nothing until failureRecovery clears the flag.
            if (failInProgress) {
                  return;
            }

            failInProgress = true;

            if (!level.isInfinite) {
                  // kill any existing plays
                  Ray ray = new Ray(Vector2.zero, blowfish.transform.localPosition);
                  // The target is twice the screen-edge point along the ray from the origin toward
                  // the blowfish, so the blowfish heads off screen.
                  Vector2 bfPt = ScreenAspectManager.EdgeFromInsideRay(ray) * 2.0f;

                  blowfish.goodToBlow = false;
                  blowfish.targetToTrack = bfPt;

                  level.bubbleSpawner.pause(true);
            }

            if (ringOuter && ringOuter.gameObject.activeSelf) {
                  ringOuter.GetComponent<Flasher>().enabled = false;
            }

            MusicManager.current.QuickDropToLowestIntensity();
      }

      //-----------------------------------
      public void failureRecovery() {
            if (!failInProgress) {
                  return;
            }

            failInProgress = false;
            level.bubbleSpawner.pause(false);

            // An empty board with nothing pending forces a spawn, so recovery always leaves the
            // player something to act on.
            if (foam.cells.Count == 0 && !level.bubbleSpawner.pending) {
                  level.bubbleSpawner.OnTrigger(true);
            }

            MusicManager.current.intensity = 2;
      }

      //-----------------------------------
      void maintainMusicIntensity() {
            timeToSoftenMusic = Time.time + delayBeforeSoftenMusic;
      }

      //-----------------------------------
      public void OnButtonRestart() {
            countUserRestarts++;

            // From the second restart on, each tutorial restart unlocks one more hint.
            if (countUserRestarts >= 2 && level.hintMode == HintMode.Tutorial) {
                  // now the instructions can get complex, so lets help them out more for next time if restart is chosen again
                  level.unlockNextHint();
            }

            // If an ad plays, the restart runs when the ad finishes or its error popup is closed.
            // Otherwise the restart runs at once.
            if (!adBetweenGames.PossiblyShow(restartLevel)) {
                  restartLevel();
            }
      }

      //-----------------------------------
      void restartLevel() {
            // kill inactive levels or any endless mode levels
            cleanup();

            // restarting is set after cleanup and before Start. Start then pauses, and the level
            // begins again through waitForGameLoaded.
            restarting = true;

            // prefer show-instantly or fade?
            showPauseMenu(false);

            Start();
      }

      //-----------------------------------
      public void skipLevel() {
            LevelProgress lp = Profile.current.GetProgressOrInitialize(LevelManager.level);
            lp.skipped = true;
            Profile.current.Save(true);

            if (shouldSendLevelAnalytics) {

                  string eventName = "level.skip";
                  Dictionary<string, object> dict = new Dictionary<string, object>();
                  dict.Add("pid", Profile.current.id);
                  dict.Add("name", level.name);
                  dict.Add("group", LevelManager.world.groupID);
                  dict.Add("number", LevelManager.world.GetIndex(level));
                  dict.Add("tries", lp.tries);
                  dict.Add("ver", FormatBuildVersion.cached);
                  Analytics.CustomEvent(eventName, dict);
            }

            gotoNextLevel(true);
      }

      //-----------------------------------
      public void gotoMainMenu(bool advanceSection = false) {
            // Players in endless mode with more than 20 tickets see the ticket help once, the
            // first time they leave. The endless game is saved first, because the screen's cleanup
            // clears the foam.
            if (level && level.isInfinite && (int)Profile.current.tickets > 20 && !Profile.current.WasConceptSeen("ihelp")) {
                  showPauseMenu(false);

                  SaveState(Profile.current.filenameInfinityState);

                  StartCoroutine(showScreen(screenInfinityTicketHelp));
                  Profile.current.MarkConceptSeen("ihelp");
                  Profile.current.Save(false);
            }
            else {
                  StartCoroutine(waitOneFrameToEndLevel());
            }
      }

      //-----------------------------------
      public void gotoNextLevel(bool allowPrompts) {
            if (allowPrompts && maybeShowPromptAfterWin()) {
                  return;
            }

            if (LevelManager.world != null) {
                  LevelManager.EndGame();
                  return;
            }

            // the procedural foam has an editor-only autoassigned level object, so we can set the title, but
            // we don't want it applied to the next game. In these cases, we don't copy it
            bool isProceduralFoam = false;

            if (level != null) {
                  level.bubbleSpawner.cleanup();

                  // use equality because the Unity Edtior will sometimes assign a name of itch to us which shouldnt matter.
                  // We could have used an additional set of test code, but this is simple and unintrusive
                  isProceduralFoam = (level.name == "__procedural");
            }

            LevelManager.Result result = LevelManager.AdvanceToNextLevel();
            if (LevelManager.level != null || isProceduralFoam) {
                  level = LevelManager.level;
            }

            if (result != LevelManager.Result.Finished) {
                  restartLevel();
            }
      }

      IEnumerator waitOneFrameToEndLevel() {
            // The level ends one frame later, after the button's own handling has finished.
            yield return null;

            // don't allow triggered play as it disables scene close method calls
            if (!adBetweenGames.PossiblyShow(LevelManager.EndGame)) {
                  LevelManager.EndGame();
            }
      }


      public bool isActiveGame {
            get { return !restarting; }
      }

      //-----------------------------------
      public void approveNotifications(bool approve) {
            NotificationManager.ApproveNotifications(approve);
      }

      //-----------------------------------
      public void enableMixHints(bool enable) {
      }

      //-----------------------------------
      public void setMusicIntensity(int level) {
            MusicManager.current.intensity = level;
      }

      //-----------------------------------
      public void pauseMusic(bool pause = true) {
            MusicManager.current.paused = pause;
      }

      //-----------------------------------
      public void showPauseMenu(bool show) {
            if (menuPause && menuPause.activeSelf != show) {
                  UIFader fader = menuPause.GetComponent<UIFader>();
                  fader.fadeTo(show ? 1 : 0);

                  if (show) {
                        Animator anim = menuPause.GetComponentInChildren<Animator>();
                        if (anim) anim.SetBool("NoRetry", level.isInfinite);

                        UIDoubleTicketsNotifier.Hide();
                  }

                  pauseGame(show);
            }
      }

      //-----------------------------------
      public static void PauseGame(bool pause)
      {
            // Static entry for systems without a reference. It does nothing when no controller
            // exists.
            if (instance) instance.pauseGame(pause);
      }
      
      //-----------------------------------
      public void pauseGame(bool pause)
      {
            if( hudPortrait.buttonPause) hudPortrait.buttonPause.interactable = !pause;
            if( hudLandscape.buttonPause) hudLandscape.buttonPause.interactable = !pause;
            if( hudPortrait.buttonRestart) hudPortrait.buttonRestart.interactable = !pause;
            if( hudLandscape.buttonRestart) hudLandscape.buttonRestart.interactable = !pause;

            if (MusicManager.current)
                  MusicManager.current.paused = pause;

            audio.Pause(pause);

            // timeScale 0 also freezes Update's gameplay branch and FixedUpdate. The ad system
            // relies on this while an ad plays.
            Time.timeScale = pause ? 0f : 1f;

            // let the screen dim while paused, but never while playing
            Screen.sleepTimeout = pause ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
      }

      //-----------------------------------
      void showGameParts(bool show) {
            if (show) {
                  rendererFoam.enabled = true;
            }

            hud.showParts(show);
      }

      //-----------------------------------
      public void showFoam(bool show) {
            rendererFoam.enabled = show;
      }

      // At the editor level, there is no Level packager, set our level from the game. Load the main scene first in this case
      //  so it the only scene to leave in build settings
      IEnumerator waitForGameLoaded() {
            // this branch will be configured for the construct scene only
            if (level == null || (level.title == string.Empty)) {
                  if (eventSystemToEnable)
                        eventSystemToEnable.enabled = true;

                  beginLevel();
                  yield break;
            }

            // delay the game to load any async scenes prior to priming our game controller objects, notably RewardedAudios
            while (LevelManager.hasGameLoaded == false) {
                  yield return null;
            }

            if (eventSystemToEnable)
                  eventSystemToEnable.enabled = true;

            // Move from this scene: the game is going to change the camera in use
            GameObject stuff = GameObject.Find("/Menu Support");
            if (stuff) stuff.SetActive(false);

            MusicManager.current.Stop();
            if (LevelManager.world) {
                  Fabric.EventManager.Instance.PostEvent(LevelManager.world.audioIntro);
            }

            beginLevel();
      }

      //-----------------------------------
      bool maybeShowPromptAfterWin() {
            // The post-win prompts take priority in this order: vision prompt, newly unlocked
            // endless notice, then an ad. Each one defers gotoNextLevel.
            if (screenVisionPrompt.showAfterLevel == level) {
                  StartCoroutine(showScreen(screenVisionPrompt.gameObject));
                  return true;
            }

            // The endless notice only shows when endless became available during this level.
            if (!couldPlayInfinityAtStart && Profile.current.canPlayInfinity) {
                  StartCoroutine(showScreen(screenInfinityNotice));
                  return true;
            }

            if (NotificationManager.CheckIsNotificationTime()) {
                  approveNotifications(true);
            }

            if (adBetweenGames.PossiblyShow(delegate {  // we cant go to ScreenPromoNotice scene, so get that button out of the way and continue with next level
                  gotoNextLevel(false);
            })) {
                  return true;
            }

            return false;
      }

      //-----------------------------------
      public Coroutine setupFaultScreen(float delay, UIFaultScreen.Reason reason) {
            // No fault screen is shown during a restart, so a second failure cannot stack on top
            // of one already showing.
            if (faultScreen == null || restarting) {
                  return null;
            }

            faultScreen.reason = reason;
            return StartCoroutine(showScreen(faultScreen.gameObject, delay));
      }

      //-----------------------------------
      IEnumerator showScreen(GameObject screen, float delay = 0) {
            if (screen == null)
                  yield break;

            // since listed as marker end condition. 
            restarting = true;

            if (delay > 0) {
                  yield return new WaitForSeconds(delay);
            }

            // cleanup stops all coroutines, including this one. Showing the screen is therefore
            // handed to a new coroutine.
            cleanup();

            if (cameraUI) {
                  cameraUI.gameObject.SetActive(true);
            }

            pauseGame(true);
            StartCoroutine(waitForScreenToShow(screen));
      }

      IEnumerator waitForScreenToShow(GameObject screen) {
            yield return screen.GetComponent<UIFader>().fadeTo(1.0f);

            Cursor.visible = true;
            restarting = false;
      }

      //-----------------------------------
      void manageEdgeColliders() {
            // Now synchronize Colliders with the updated positions for marker and foam properties this frame.
            int activeMarkers = markers.Count;
            // Colliders are only maintained when markers exist. Without markers, old colliders
            // stay until cleanup.
            if (activeMarkers == 0)
                  return;

            // Cleanup
            int index;
            // Colliders whose cell no longer holds a marker with a rigid body are destroyed, and
            // their slot is cleared for reuse.
            for (int i = colliders.Length - 1; i >= 0; --i) {
                  CellCollider col = colliders[i];

                  if (col == null) continue;

                  // find a marker that refrences this cell
                  for (index = 0; index < activeMarkers; ++index) {
                        Marker mark = markers[index];

                        if (mark.cell == col.cell && mark.rigidBody) {
                              break;
                        }
                  }

                  // didn't find the cell?  Flush it.
                  if (index == activeMarkers) {
                        colliders[i] = null;
                        Destroy(col.gameObject);
                  }
            }

            for (int i = 0; i < activeMarkers; ++i) {
                  Marker mark = markers[i];
                  if (mark.cell == null || mark.rigidBody == null) continue;

                  // some cell marker foam markers can merge, and its a bit complex to say where the leftmost/bottommost cells
                  // get intermingled when variable only vertices matter.  We can't make the collider too small and have other movers
                  // glide over it easily; don't want too much physical complexity though.

                  index = colliders.Length - 1;
                  for (; index >= 0; --index) {
                        if (colliders[index] && colliders[index].cell == mark.cell) {
                              break;
                        }
                  }

                  // A collider is created only for cells that have none in the array. It takes the
                  // first empty slot of the 32.
                  if (index < 0) {
                        GameObject l_goCollider = new GameObject("Cell Collider " + mark.cell.ToString(), new System.Type[] { typeof(CellCollider) });
                        CellCollider cc = l_goCollider.GetComponent<CellCollider>();

                        cc.cell = mark.cell;
                        cc.SetMaterial(materialFoamColliders);

                        // parent to us, but not to the game object because the defaults like scale, rotation, and position will throw our logic out of whack
                        l_goCollider.transform.SetParent(transform, false);

                        // fill in the fist open slot in our array
                        for (index = 0; index < colliders.Length; ++index) {
                              if (colliders[index] == null) {
                                    colliders[index] = cc;
                                    break;
                              }
                        }
                  }
            }
      }

      //-----------------------------------
      public int countMarkers {
            get { return markers.Count; }
      }

      //-----------------------------------
      public bool anyMarkersInCell(Foam.Cell cell) {
            for (int i = markers.Count, j = 0; j < i; ++j) {
                  if (markers[j].cell == cell) {
                        return true;
                  }
            }

            return false;
      }

      //-----------------------------------
      public Marker getMarker(int index) {
            return markers[index];
      }

      //-----------------------------------
      void showMarkers(bool show = true) {
            for (int i = 0, rep = markers.Count; i < rep; ++i) {
                  Marker mark = markers[i];

                  SpriteRenderer r = mark.GetComponent<SpriteRenderer>();
                  if (r)
                        r.enabled = show;
            }
      }

      //-----------------------------------
      void createMarkers() {
            markers.Clear();

            // Each marker takes the cell of the first bubble seed containing its origin. If none
            // contains it, the marker starts with no cell.
            foreach (MarkerSeed mseed in level.markers) {
                  Foam.Cell cell = null;

                  BubbleSeed bseed = level.bubbles.Find(seed => seed.isInside(mseed.origin));
                  if (bseed != null) {
                        cell = bseed.cell;
                  }

                  GameObject markerObject = Instantiate(mseed.prefab, transform, false);
                  markerObject.transform.localPosition = mseed.origin;
                  markerObject.transform.localScale = Vector3.Scale(markerObject.transform.localScale, Vector3.one * mseed.scale);

                  Marker marker = markerObject.GetComponent<Marker>();
                  marker.cell = cell;

                  markers.Add(marker);
            }
      }

      public void removeMarker(Marker marker) {
            markers.Remove(marker);
            Destroy(marker.gameObject);
      }


      //---------------------------------
      //---------------------------------
      // Binary Serialization

      System.Runtime.Serialization.Formatters.Binary.BinaryFormatter GetFormatter() {
            BinaryFormatter formatter = new BinaryFormatter();
            SurrogateSelector surrogateSelector = new SurrogateSelector();

            // our extensions to the aready encodable Vector2D structure for readability
            SerializationSurrogates.ForVector2.AddTo(surrogateSelector);
            SerializationSurrogates.ForVector3.AddTo(surrogateSelector);

            formatter.SurrogateSelector = surrogateSelector;

            return formatter;
      }

      const int STATE_VERSION = 1;
      //---------------------------------
      public bool SaveState(string file) {
            // Test levels are never saved or loaded.
            if (level.isTestLevel) return false;

            // Since the user may be waiting to see new Ticket counts to decide if they can buy another play, save our profile before them, in case the infinity
            // scene is suspended -- the user can choose to close it
            // this just ended with a call to the ad system - the flags on the profile say play, but don't save
            // it until manual intervention
            Profile.current.Save(true);

            bool success = false;
            try {
                  // The file is written only after the whole stream has been built. A failure
                  // during serializing leaves the previous save in place.
                  using (MemoryStream serializationStream = new MemoryStream(10000)) {
                        BinaryFormatter formatter = GetFormatter();
                        // The write order is version, foam, spawner, toolbox. LoadState reads in
                        // exactly this order, so both methods must change together.
                        formatter.Serialize(serializationStream, STATE_VERSION);  // for future versioning checks in case we need to break this file for an update

                        // Do MOST not ALL of its state? In that case use silent on/off switch events or observers
                        formatter.Serialize(serializationStream, foam);
                        level.bubbleSpawner.SaveState(serializationStream, formatter);
                        toolbox.SaveState(serializationStream, formatter);

                        success = FileUtility.SafeWriteMemoryStream(Profile.pathLocalSaves + file, serializationStream);
                  }
            }
            catch (System.Exception) {
            }

            return success;
      }

      //---------------------------------
      public bool LoadState(string file) {
            if (level.isTestLevel) return false;

            bool success = false;
            try {
                  file = Profile.pathLocalSaves + file;
                  if (File.Exists(file)) {
                        byte[] rawArchive = File.ReadAllBytes(file);

                        if (rawArchive != null)
                              using (MemoryStream deserializationStream = new MemoryStream(rawArchive)) {
                                    BinaryFormatter formatter = GetFormatter();
                                    // The version is read and discarded. Only version 1 exists.
                                    formatter.Deserialize(deserializationStream); // ignore for the moment -- there isn't another version, but whenever there is, we must migrate the data to the new system correctly

                                    foam = (Foam)formatter.Deserialize(deserializationStream);
                                    // The physics settings are not restored from the file. The
                                    // scene's current settings are applied instead.
                                    foam.SetPhysics(physics);

                                    // success is set before the spawner and toolbox load. If one
                                    // of them then throws, the exception is swallowed and true is
                                    // still returned with the loaded foam.
                                    success = true;

                                    level.bubbleSpawner.Initialize(this, minNewBubbleDistance, blowfish);
                                    level.bubbleSpawner.LoadState(deserializationStream, formatter);

                                    toolbox.LoadState(deserializationStream, formatter);
                              }
                  }
            }
            catch (System.Exception) {
            }

            return success;
      }
}
