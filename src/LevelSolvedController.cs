/*
 * Runs the screen shown after a level is solved. When the component is enabled it measures the
 * round time, picks a localized praise term and starts the audio and particle presentation. After
 * a short delay, a click, Escape or Space skips ahead, unless the world was just completed.
 * onGotoNextLevel writes the win into the profile, updates achievements, leaderboards, highscore
 * notices and analytics, resets tries, saves, and then asks the game for the next level. The
 * praise pools are static, so their shuffled order lasts across enables and is rebuilt only when
 * the language code changes.
 */
using System.Linq;
using UnityEngine;
using UINavigation;
using System.Collections.Generic;
using ArrayExtensions;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Advertisements;
using I2.Loc;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using Fabric;

public class LevelSolvedController : MonoBehaviour
{
#pragma warning disable 0649
    public GameController game;

    public Localize textPraise;
    public World tutorialWorld;

    public ParticleSystem particleBubbles;
    public ParticleSystem particleSparks;
    public ParticleSystem particleWorldComplete;

    public RawImage imageWhiteout;

    public Gradient gradientInnerRingBlast;

    [TermsPopup("")]
    public string worldCompleteMessage;

    [Header("Audio Events")]
    public string audioNormalWin;
    public string audioWorldComplete;
    public string audioSkipSequence;

    /// <summary>
    /// Set by animate when this win completes the world for the first time; while it is true,
    /// Update ignores the skip input.
    /// </summary>
    private bool worldComplete;

    private float timeOfSequenceStart;

    public float timeBeforeSkipNormal = 0.3f;
    public float timeBeforeSkipEpic = 2.0f;
    /// <summary>
    /// Chosen in OnEnable: timeBeforeSkipEpic when the player is judged to have enjoyed the level,
    /// otherwise timeBeforeSkipNormal.
    /// </summary>
    private float timeBeforeSkip;

    /// <summary>
    /// Seconds from game.timeRoundStart to OnEnable, clamped at zero; onGotoNextLevel compares it
    /// with the stored best time.
    /// </summary>
    private float timeTaken = float.MaxValue;

    /// <summary>
    /// Start colour of the bubble particles as they were set up, read once in Awake.
    /// </summary>
    private ParticleSystem.MinMaxGradient bubbleStartColor;

    /// <summary>
    /// A cyclic pool of localization terms: terms are handed out in array order and reshuffled once
    /// every entry has been used, so each term appears once per pass.
    /// </summary>
    private class Praise
    {
        public enum Category { Student, Normal, Master };
        /// <summary>
        /// Sizes the static praise array, which is indexed by casting Category, so it must equal
        /// the enum's three members.
        /// </summary>
        public const int CategoryCount = 3;

        public int indexOfNext = 0;
        public string[] terms;

        public string GetNextTerm()
        {
            // Post-increment returns the current term, then advances. With three terms, calls
            // return terms[0], terms[1] and terms[2], and the third call reshuffles and resets the
            // index before returning. terms needs at least one entry, because indexing an empty
            // array throws.
            var term = terms[indexOfNext++];
            if(indexOfNext >= terms.Length)
            {
                terms.Shuffle();
                indexOfNext = 0;
            }
            return term;
        }
    }
    /// <summary>
    /// Language code the static pools were built for; being static, the pools and their positions
    /// outlive this instance.
    /// </summary>
    static string praiseLanguage = string.Empty;
    static Praise[] praise = null;
#pragma warning restore 0649

    public void Update()
    {
        // Elapsed time must exceed timeBeforeSkip; with the normal 0.3 s, a click 0.2 s after the
        // sequence starts is ignored.
        bool canSkip = (Time.time - timeOfSequenceStart) > timeBeforeSkip;

        if(!worldComplete && canSkip)
        {
            // A release of any of the three inputs in the same frame triggers the skip; the skip
            // sound is posted before the level advances.
            bool triggerSkip = Input.GetMouseButtonUp(0);
            triggerSkip |= Input.GetKeyUp(KeyCode.Escape);
            triggerSkip |= Input.GetKeyUp(KeyCode.Space);

            if(triggerSkip)
            {
                EventManager.Instance.PostEvent(audioSkipSequence);
                onGotoNextLevel();
            }
        }
    }
        
    public void Awake()
    {
        // Awake runs before the first OnEnable, so animate always has this colour to tint from.
        bubbleStartColor = particleBubbles.main.startColor;
    }

    public void OnEnable()
    {
        // Clamped so that a timeRoundStart later than now gives 0 instead of a negative time.
        timeTaken = Mathf.Max(0f, Time.time - game.timeRoundStart);

        particleWorldComplete.gameObject.SetActive(false);
        worldComplete = false;

        // shuffle
        if(praise == null || praiseLanguage != LocalizationManager.CurrentLanguageCode)
        {
            // Reached on first use, or whenever the current language code differs from the stored
            // one.
            const int kMaxPraise = Praise.CategoryCount;
            praise = new Praise[kMaxPraise];

            praiseLanguage = LocalizationManager.CurrentLanguageCode;
            var sListStudent = LocalizationManager.GetTermsList("Game/Win/Student");
            var sListCasual  = LocalizationManager.GetTermsList("Game/Win/Any");
            var sListMaster  = LocalizationManager.GetTermsList("Game/Win/Master");

            // Make student list incorporate casual's list: flatter experience
            sListStudent.AddRange(sListCasual);

            for(int i = 0; i < kMaxPraise; ++i)
                praise[i] = new Praise();

            // Category casts give Student 0, Normal 1, Master 2. Student's array holds both the
            // student and the casual terms, because AddRange ran before ToArray.
            praise[(int)Praise.Category.Normal].terms = sListCasual.ToArray();
            praise[(int)Praise.Category.Master].terms = sListMaster.ToArray();
            praise[(int)Praise.Category.Student].terms = sListStudent.ToArray();

            // Each new pool starts shuffled with indexOfNext at 0.
            foreach(var p in praise)
                p.terms.Shuffle();
        }

        bool wasATutorialLevel = LevelManager.world == tutorialWorld;

        // Praise to whether the world is a tutorial or user won despite many tries
        // But with a lower chance for super praise
        var userEnjoyedTheLevel = false;
        var userPlayedThisLevelBefore = false;

        if(Profile.current && !wasATutorialLevel)
        {
            // Tutorial levels skip this block, so both flags stay false there.
            LevelProgress progress = Profile.current.GetProgressOrInitialize(LevelManager.level);

            // Four or more tries counts as played before, and with ten or more moves also as
            // enjoyed; more than 30 moves counts as enjoyed on its own. Tries 5 with moves 12 is
            // enjoyed, tries 2 with moves 31 is enjoyed, and tries 2 with moves 25 is not.
            userPlayedThisLevelBefore = (progress.tries >= 4);
            userEnjoyedTheLevel = userPlayedThisLevelBefore && (game.countMovesMade >= 10);

            // or made a lot of moves
            if(userEnjoyedTheLevel == false)
                userEnjoyedTheLevel = game.countMovesMade > 30;
        }
        
        // Tutorial wins over everything else and gives Student; otherwise Master when enjoyed,
        // else Normal.
        var category = (wasATutorialLevel) ?
            Praise.Category.Student : (userEnjoyedTheLevel) ?
            Praise.Category.Master : Praise.Category.Normal;

        // Student, Master and replayed levels always get a term from their pool; a first-time
        // Normal win gets one only when Random.value exceeds 0.5, and otherwise "Empty" is set.
        var term = "Empty";
        if(category != Praise.Category.Normal || userPlayedThisLevelBefore || Random.value > 0.5f)
        {
            var categorized_praise = praise[(int)category];
            term = categorized_praise.GetNextTerm();
        }

        textPraise.SetTerm(term);

        // The cursor stays visible only when running in the editor.
        Cursor.visible = Application.isEditor;

        // Both timing fields are set before animate, and Update reads them from the next frame on.
        timeOfSequenceStart = Time.time;
        // Enjoyed levels wait the longer epic delay before a skip is accepted.
        timeBeforeSkip =  (userEnjoyedTheLevel) ? timeBeforeSkipEpic : timeBeforeSkipNormal;
        animate();
    }

    public void OnDisable()
    {
        StopAllCoroutines();
    }

    public void onGotoNextLevel()
    {
        // Also reached from Update's skip path. Without a profile, or for a missing or test level,
        // all bookkeeping is skipped but the game still advances.
        LevelAsset levelCompleted = LevelManager.level;

        if(Profile.current && levelCompleted && !levelCompleted.isTestLevel)
        {
            var progress = Profile.current.GetProgressOrInitialize(levelCompleted);
            ++progress.wins;
            var previousBest = progress.timeBest;
            var previousBestRemain = progress.movesRemain;
            // A timeBest of 0 means nothing is recorded yet, so the first win stores timeTaken
            // directly. Previous 0 with 42.5 taken gives 42.5; previous 40 with 42.5 taken keeps
            // 40.
            progress.timeBest = (previousBest != 0f) ?
                Mathf.Min(previousBest, timeTaken) : timeTaken;
            // Keeps the largest count of moves left in the toolbox across wins.
            progress.movesRemain = Mathf.Max(previousBestRemain, game.toolbox.countMoves);

            UpdateAchievements(progress);

            LevelManager.world.UpdateLeaderboards();

            if(UIScreenMetaverse.instance)
            {
                UIScreenMetaverse.instance.shouldRevealNextPuzzles = true;
                var which = World.Scoreboard.None;
                if(LevelManager.world.isArcadeWorld)
                {
                    // Flags only a strictly lower time. With previousBest 0 the new timeBest
                    // equals timeTaken, which is not below 0, so a first win never flags a time.
                    // The moves flag needs a previous value of at least 0, so a negative stored
                    // value never flags.
                    var reportsTimeLeftOverLimit = (progress.timeBest < previousBest);
                    var reportsMovesLeftOverLimit = (progress.movesRemain > previousBestRemain) && (previousBestRemain >= 0);

                    if(reportsTimeLeftOverLimit)
                        which |=  World.Scoreboard.BestTime;

                    if(reportsMovesLeftOverLimit)
                        which |=  World.Scoreboard.MovesLeft;
                }
                // Non-arcade worlds always receive None here.
                UIScreenMetaverse.instance.notifyNewHighscore = which;
            }

            // Built after wins was incremented and before tries is reset, so the event carries
            // this win and the try count that led to it.
            if(game.shouldSendLevelAnalytics)
            {
                const string name = "level.win";
                var data = new Dictionary<string, object>();
                data.Add("pid", Profile.current.id);
                data.Add("name", levelCompleted.name);
                data.Add("group", LevelManager.world.groupID);
                data.Add("number", LevelManager.world.GetIndex(levelCompleted));
                data.Add("wins", progress.wins);
                data.Add("tries", progress.tries);
                data.Add("time", timeTaken);
                data.Add("moves", game.toolbox.countMoves);
                data.Add("ver", FormatBuildVersion.cached);
                Analytics.CustomEvent(name, data);
            }

            // Reset only after achievements and analytics have read it; Save persists all the
            // progress changes above.
            progress.tries = 0;
            Profile.current.Save(true);
        }

        // Runs whether or not any progress was recorded.
        game.gotoNextLevel(true);
    }

    /// <summary>
    /// Called after wins is incremented, so state.wins == 1 means the first win. frugal is set at
    /// most once per level's progress. Puzzle worlds need fewer moves than movesToStart; arcade
    /// worlds need at most half of it, using integer division, so movesToStart 7 allows 3.
    /// </summary>
    void UpdateAchievements(LevelProgress state)
    {
        var achievements = AchievementManager.instance;
        if(!achievements)
            return;

        var world = LevelManager.world;
        var level = game.level;
        if(!state.frugal)
        {
            if(game.countMovesMade < level.movesToStart && world.isPuzzleWorld)
            {
                state.frugal = true;
                achievements.Update_Increment(Achievement.Type.SkillMovesPuzzle);
            }
            else if (game.countMovesMade <= level.movesToStart / 2 && world.isArcadeWorld)
            {
                state.frugal = true;
                achievements.Update_Increment(Achievement.Type.SkillMovesArcade);
            }
        }

        // Early wins should be instant mastered
        if(state.wins != 1)
            return;

        // Update recent interest: world contains level
        AchievementManager.instance.Update_Win(world);

        // Update Frustrating Level
        AchievementManager.instance.Update_HighScore(
            Achievement.Type.StruggleAttempts, 
            state.tries
        );

        // Update all collection achievements
        const int kCountCollectableColors = 11;
        // Casts 0 through 10 to Foam.Cell.Color and reports each counter, so this relies on the
        // enum's first eleven values being the collectable colours.
        for(int i = 0; i < kCountCollectableColors; ++i)
        {
            var color = (Foam.Cell.Color)i;
            achievements.Update_Collect(color, game.counters.getCount(color));
        }
    }

    /// <summary>
    /// Colours the whiteout, text and particles for the current colour set, then posts either the
    /// normal win sound or the world-complete sound.
    /// </summary>
    void animate()
    {
        // Setup
        bool nightMode = game.colorset.isNightMode;

        // Whiteout and text take opposite colours, so the text contrasts in both modes.
        imageWhiteout.color = (nightMode) ? Color.black : Color.white;

        var textForeGround = textPraise.GetComponent<TextMeshProUGUI>();
        textForeGround.color = (nightMode) ? Color.white : Color.black;

        var brightEdge = (Color)game.colorset.colorEdgeOutside;
        var main = particleBubbles.main;
        // Tints the colors the bubbles had at Awake, so each enable tints them once.
        var startColor = bubbleStartColor;
        startColor.colorMin *= brightEdge;
        startColor.colorMax *= brightEdge;
        main.startColor = startColor;

        main = particleSparks.main;
        // With RandomColor mode, each spark picks a colour from this gradient, which runs from the
        // last counter colour to the edge colour.
        var lastGrad = new Gradient {
            colorKeys = new [] {
                new GradientColorKey(game.counters.colorLast, 0.1f),
                new GradientColorKey(brightEdge, 0.3f)
            }
        };
        startColor = main.startColor;
        startColor.mode = ParticleSystemGradientMode.RandomColor;
        startColor.gradient = lastGrad;
        main.startColor = startColor;

        // progress is null without a profile, which sends the code to the normal-win branch.
        LevelProgress progress = Profile.current ? Profile.current.GetProgressOrInitialize(LevelManager.level) : null;
        World world = LevelManager.world;

        // wins is incremented later, in onGotoNextLevel, so wins <= 0 here marks the first
        // completion of this level. The + 1 counts this level: in a world of 10 levels with 9
        // complete, 10 >= 10 gives world complete.
        if(world != null && progress != null && progress.wins <= 0)
        {
            int countComplete = world.CountComplete() + 1;
            if(countComplete >= world.levels.Length)
            {
                EventManager.Instance.PostEvent(audioWorldComplete);

                // Overrides the praise term chosen in OnEnable.
                textPraise.SetTerm(worldCompleteMessage);

                particleWorldComplete.gameObject.SetActive(true);
                // From here on, Update ignores skip input.
                worldComplete = true;
            }
            else
            {
                EventManager.Instance.PostEvent(audioNormalWin);
            }
        }
        else
        {
            EventManager.Instance.PostEvent(audioNormalWin);
        }
    }
}
