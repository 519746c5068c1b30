using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;
using UnityEngine.Analytics;
using I2.Loc;

/// <summary>
/// Schedules a fresh batch of local notifications whenever the app pauses and routes notification
/// taps to the map and to analytics.
/// </summary>
public class NotificationManager : MonoBehaviour
{
    private static NotificationManager instance = null;

    public LevelManager          levelManager;
    public UIScreenMetaverse     metaverse;

    // The level which must be reached and won before notifications will be scheduled.
    // This separates new users from long-time ones who already have the app installed.
    public LevelAsset levelToBeginIOS;
    public LevelAsset levelToBeginAndroid;
    // Ditto, but in terms of worlds (easiest to use for a variety of note-related tests)
    public World worldInfinite;

    public int attemptsBeforeSecondPrompt = 10;
    [I2.Loc.TermsPopup("")]
    public string       promptFirst;
    [I2.Loc.TermsPopup("")]
    public string       promptSecond;

    public string[] soundFiles;

    public bool debugMode;

    private World worldToBegin;
    private LevelAsset levelToBegin;

    public static CrossPlatformNotification notificationAtLaunch = null;

    private const string PREFKEY_STAGE      = "NotificationStage";
    private const string PREFKEY_PROMPT     = "NotificationPrompt";
    private const string PREFKEY_SKIP       = "NotificationSkipLevel";
    private const string PREFKEY_SKIPCOUNT  = "NotificationSkipCount";
    private const string PREFKEY_TIMEOFLASTALMOST = "NotificationTimeOfLastAlmost";
    private const string PREFKEY_PROMPTDELAY    = "NotificationPromptDelay";
    private const string PREFKEY_NEWTIPS    = "NotificationNewTips";
    private const string PREFKEY_PROMPTREVIEW = "ReviewPrompted";

    /// <summary>
    /// The salt goes into the hash sent in the "skip" payload and must match when checking it on a
    /// tap.
    /// </summary>
    private const string SALT = "<salt>";

    //---------------------------------------------------------------------------------------------------------------

    public static bool initialized { get { return instance != null; } }

    private void OnEnable()
    {
        NotificationService.DidLaunchWithLocalNotificationEvent += DidLaunchWithLocalNotificationEvent;
        NotificationService.DidReceiveLocalNotificationEvent += DidReceiveLocalNotificationEvent;

        instance = this;

        // Begin notification cycles after a particular level/stage has been played.
        levelToBegin        = levelToBeginAndroid;
        worldToBegin        = World.FindByLevel(levelToBegin);

        // Reset (in case user had cancelled any notifications while game was closed)
        NPBinding.Utility.SetApplicationIconBadgeNumber(0);

        if (readyToSchedule)
            RegisterNotificationTypes();
    }

    private void OnDisable()
    {
        NotificationService.DidLaunchWithLocalNotificationEvent -= DidLaunchWithLocalNotificationEvent;
        NotificationService.DidReceiveLocalNotificationEvent -= DidReceiveLocalNotificationEvent;

        instance = null;
    }

    private void OnApplicationQuit()
    {
        OnApplicationPause(true);
    }

    private void OnApplicationPause(bool paused)
    {
        // Scheduling happens only on pause, and only after the player has granted permission
        // through the prompt flow.
        if (!paused || !readyToSchedule || metaverse == null || Profile.current == null)
            return;

        //
        //  DEV NOTE:
        //  - At most 64 local notifications can be registerred at a time on iOS.
        //

        // wipe away any lingering local notifications, and generate a new batch immediately....
        ClearAll();

        DateTime when;
        // The int overload of Random.Range excludes its maximum, so this picks sound 0 or 1 and
        // keeps index 2 for special notifications.
        var soundIndexRoutine = UnityEngine.Random.Range(0, 2);
        var soundIndexSpecial = 2; // sound used for particular notifications which are deemed more important

        if (Utils.inProductionBuild) // disable on developer builds so that we don't eat up allowed daily allotment on iOS
        {
            // Later notify that the higher number of moves is ready.
            if (Profile.current.canPlayInfinity && Profile.current.infinite.remainingMoves < InfiniteGame.movesWhenFull)
            {
                when = DateTime.Now.AddSeconds(Profile.current.infinite.secondsToFullMoves);
                SchedulePlusFollowup("infinite_ready", ScriptLocalization.Notification.infinite_ready_body, soundIndexRoutine, when, null, worldInfinite.nameOfNotifyIcon);
            }

            // World freedom
            {
                // We'll break out world notifications into 2 stages or types.
                // Unlocked: world has just been unlocked, give the player a hot prompt to play.
                // Almost: world is close to done, but leave the player wanting more or feeling undone.

                // Check active worlds for pending unlocks events.
                World unlockedWorld = metaverse.FindPendingWorldUnlocks();
                if (unlockedWorld != null)
                {
                    when = MakeIdealTime(4, 12);
                    SchedulePlusFollowup("world_unlocked", ScriptLocalization.Notification.world_unlocked_body, soundIndexRoutine, when, unlockedWorld, unlockedWorld.nameOfNotifyIcon);
                }
                else
                {
                    // Check active worlds for nearness to completion.
                    int remainingLevels;
                    World almostWorld = World.FindAlmostCompleteWorld(out remainingLevels);
                    if (almostWorld)
                    {
                        // The fallback is ten days back, which always passes the 3-day check when
                        // nothing has been stored.
                        DateTime lastTime = DateTime.Now.AddDays(-10); // an impossibly old time
                        DateTime.TryParse(PlayerPrefs.GetString(PREFKEY_TIMEOFLASTALMOST, lastTime.ToString("s")), out lastTime); // ISO 8601

                        var almostBody = string.Format(remainingLevels == 1 ? ScriptLocalization.Notification.world_almost_body : ScriptLocalization.Notification.world_almost_body_plural, remainingLevels, LocalizationManager.GetTranslation(almostWorld.nameTerm));
                        when = MakeIdealTime(4, 12);

                        // Only re-notify this case if it hasn't happened for awhile.
                        if (DateTime.Now.Subtract(lastTime).TotalDays >= 3)
                        {
                            Schedule("world_almost", almostBody, soundIndexRoutine, when, almostWorld, almostWorld.nameOfNotifyIcon);
                        }

                        // The month-later backup is scheduled even when the near one is skipped.
                        Schedule("world_almost", almostBody, soundIndexRoutine, when.AddMonths(1), almostWorld, almostWorld.nameOfNotifyIcon);
                    }
                }
            }

            // Puzzle-specific motivation boosts
            int stage = nextStage() & 1; // alternating...
            if (stage == 1)
            {
                // Nothing here increments this count, so the `< 2` limit depends on writes made
                // elsewhere.
                int count = PlayerPrefs.GetInt(PREFKEY_SKIPCOUNT, 0);

                LevelAsset laSkipped = Profile.current.levelLastPlayed;
                World worldSkipped = World.FindByLevel(laSkipped);
                if (!Profile.current.isUnlocked && worldSkipped && count < 2)
                {
                    // is this level one that the user has played without winning, more than once, but has since moved on?
                    LevelProgress pro = Profile.current.GetProgress(laSkipped);
                    if (pro != null && pro.wins == 0 && pro.tries > 1 && !pro.skipped)
                    {
                        // We can skip a level only if there's later content to move to
                        // e.g. if this is the last level available to the user, we can't skip it 'til there will be content to play further afield
                        if (metaverse.DoesPathContinue(laSkipped))
                        {
                            // make a note of this level for posterity
                            PlayerPrefs.SetString(PREFKEY_SKIP, laSkipped.guid);
                            PlayerPrefs.Save();

                            // schedule!
                            when = MakeIdealTime(24 * 3, 12);
                            Schedule("puzzle_skip", ScriptLocalization.Notification.puzzle_skip_body, soundIndexSpecial, when, laSkipped, worldSkipped.nameOfNotifyIcon);
                        }
                        else
                            stage = 0;
                    }
                    else
                        stage = 0;
                }
                else
                    stage = 0;
            }

            if (stage == 0)
            {
                World lastlockedWorld = World.FindFirstLocked(false); // a world which is waiting for the player to get to
                if (lastlockedWorld)
                {
                    when = MakeIdealTime(24 * 3, 12);
                    var waitingBody = string.Format(UnityEngine.Random.value < 0.5 ? ScriptLocalization.Notification.world_waiting_body1 : ScriptLocalization.Notification.world_waiting_body2, LocalizationManager.GetTranslation(lastlockedWorld.nameTerm));
                    Schedule("world_waiting", waitingBody, soundIndexRoutine, when, null, lastlockedWorld.nameOfNotifyIcon);
                }
            }

            // Worlds appeals: Advertize a good world to play in...
            {
                World visibleWorld = World.FindFirstIncomplete();
                if (visibleWorld)
                {
                    // When players are staring at the completed map, they don't want any distractions.
                    when = MakeIdealTime(24 * 10, 12); // ten days of quiet (most people will have deleted the app before then)
                    var body = string.Format(ScriptLocalization.Notification.world_appeal_body, LocalizationManager.GetTranslation(visibleWorld.nameTerm));
                    Schedule("world_appeal", body, soundIndexSpecial, when, visibleWorld, visibleWorld.nameOfNotifyIcon);
                }
            }
        }
    }

    //---------------------------------------------------------------------------------------------------------------

    // Called by the gameflow to decide when to hijack the user's flow in the game
    // and prompt them for notification access.
    public static bool CheckIsNotificationTime()
    {
        // Once permission is granted the prompt is never shown again.
        if (readyToSchedule)
            return false;

        World world = LevelManager.world;
        LevelAsset level = LevelManager.level;

        if (world == null || level == null || instance == null || level.isTestLevel || level.isInfinite)
            return false; // no conditions for play without prior game!

        // check overall game state / context
        if (world.groupID < instance.worldToBegin.groupID ||
            (world == instance.worldToBegin && world.GetIndex(level) < world.GetIndex(instance.levelToBegin)))
                return false;

        // check for user-initiated, in-app delay caused by the in-app intermediate prompt upsell
        int delay = PlayerPrefs.GetInt(PREFKEY_PROMPTDELAY, 0);
        // Prompts at delay 0, then again when the counter reaches attemptsBeforeSecondPrompt;
        // anything in between counts up by one per check. With the default of 10, a decline moves
        // 0 to 1, and nine more checks bring it to 10.
        if (delay == 0 || delay == instance.attemptsBeforeSecondPrompt)
            return true;

        // count down the delay until a prompt is possible again
        IncrementPromptDelay();
        return false;
    }

    private static void IncrementPromptDelay()
    {
        PlayerPrefs.SetInt(PREFKEY_PROMPTDELAY, 1 + PlayerPrefs.GetInt(PREFKEY_PROMPTDELAY, 0));
        PlayerPrefs.Save();
    }

    public static string GetPromptTerm()
    {
        if (instance == null)
            return null;

        int delay = PlayerPrefs.GetInt(PREFKEY_PROMPTDELAY, 0);
        // Once the delay reaches the threshold, the second prompt's wording is used.
        return delay >= instance.attemptsBeforeSecondPrompt ? instance.promptSecond : instance.promptFirst;
    }

    public static void ApproveNotifications(bool approve)
    {
        if (approve)
            RequestPermission();

        IncrementPromptDelay(); // do this either way: a decline means we want to skip another few prompts before asking again!
    }

    /// <summary>
    /// Permission is marked by a fixed value in prefs rather than a bool, and the key reads 0 when
    /// unset.
    /// </summary>
    public static bool readyToSchedule { get { return initialized && PlayerPrefs.GetInt(PREFKEY_PROMPT) == MAGIC_PROMPT_VALUE; } }

    private const int MAGIC_PROMPT_VALUE = 589610735;

    public static void RequestPermission()
    {
        if (readyToSchedule)
            return;

        if (!initialized)
            Debug.LogError("NotifcationManager must be initialized before calling RequestPermission!");
        else
        {
            RegisterNotificationTypes();
            PlayerPrefs.SetInt(PREFKEY_PROMPT, MAGIC_PROMPT_VALUE);
            PlayerPrefs.Save();
        }
    }

    private static void RegisterNotificationTypes()
    {
        // Registering is repeated on every enable once permission is granted.
        NotificationType notificationTypes = NotificationType.Alert | NotificationType.Badge | NotificationType.Sound;

        NPBinding.NotificationService.RegisterNotificationTypes(notificationTypes);
    }

    public static void ResetAllTracking()
    {
        PlayerPrefs.DeleteKey(PREFKEY_NEWTIPS);
        PlayerPrefs.DeleteKey(PREFKEY_SKIP);
        PlayerPrefs.DeleteKey(PREFKEY_SKIPCOUNT);
        PlayerPrefs.DeleteKey(PREFKEY_STAGE);
        PlayerPrefs.DeleteKey(PREFKEY_TIMEOFLASTALMOST);
        PlayerPrefs.Save();
    }

    private static int nextStage()
    {
        int stage = PlayerPrefs.GetInt(PREFKEY_STAGE, 0);
        stage += 1;
        PlayerPrefs.SetInt(PREFKEY_STAGE, stage);
        PlayerPrefs.Save();
        return stage;
    }

    public static void ClearAll()
    {
        // Clear these regardless of badging...
        if (readyToSchedule)
        {
            NPBinding.NotificationService.CancelAllLocalNotification();
        }
    }

    public static DateTime MakeIdealTime(int minDelayInHours, int idealHourOfTheDay = 12)
    {
        if (instance != null && instance.debugMode)
        {
            // schedule super soon in debug mode so that you can intentionally close the app and see the results
            return DateTime.Now.AddSeconds(minDelayInHours * 2f);
        }

        // Adds at least the minimum delay, then moves the time to around the ideal hour, plus up
        // to 28 minutes and 58 seconds, if it lands before 10:00 or after 16:20. For example, 4
        // hours from 14:00 gives 18:00, which moves to 12:xx the next day.
        var normal = DateTime.Now.AddHours(minDelayInHours);
        var ts = new TimeSpan(idealHourOfTheDay, UnityEngine.Random.Range(0, 29), UnityEngine.Random.Range(0, 59));
        // An early time moves to the ideal hour on the same day, which can be later than the bare
        // delay.
        if (normal.Hour < 10) // occurring early in the day; push it to ideal time on this day
            normal = normal.Date + ts;
        else if (normal.Hour > 16 || (normal.Hour == 16 && normal.Minute > 20)) // occurring late in the day: move it to the next day, and to ideal time
            normal = normal.Date.AddDays(1) + ts;

        return normal;
    }

    public static void SchedulePlusFollowup(string tag, string body, int soundIndex, DateTime when, ScriptableObject subject, string iconName)
    {
        Schedule(tag, body, soundIndex, when, subject, iconName);
        // The follow-up uses the same text a month later with its own tag, so it needs a title
        // term for tag + "_followup".
        Schedule(tag + "_followup", body, soundIndex, when.AddMonths(1), subject, iconName);
    }

    public static void Schedule(string tag, string body, int soundIndex, DateTime when, ScriptableObject subject, string iconName)
    {
        if (instance == null)
            return;

        // Android badges are always set to 0.
        int badgeCount = 0;

        var crossPlatformNotification       = new CrossPlatformNotification();
        var androidProps                    = new CrossPlatformNotification.AndroidSpecificProperties();

        var title       = I2.Loc.ScriptLocalization.Get("Notification/" + tag + ":title");
        var bodyLong    = title + "\n" + body;

        androidProps.ContentTitle   = title;
        androidProps.TickerText     = bodyLong;
        androidProps.LargeIcon      = iconName + ".png";
        androidProps.BadgeCount     = badgeCount;
        crossPlatformNotification.AndroidProperties = androidProps;

        var userInfo = new Dictionary<string,string>();
        userInfo["tag"] = tag;

        var world = subject as World;
        if (world != null)
            userInfo["world"] = world.groupID.ToString();
        else
        {
            var level = subject as LevelAsset;
            if (level != null)
            {
                // Only a salted hash of the level's guid goes into the payload; on a tap it is
                // checked against the guid stored under PREFKEY_SKIP.
                userInfo["skip"] = CryptoUtils.SHA1(level.guid + SALT);
            }
        }

        crossPlatformNotification.AlertBody         = body;
        crossPlatformNotification.FireDate          = when;
        crossPlatformNotification.RepeatInterval    = eNotificationRepeatInterval.NONE;
        crossPlatformNotification.UserInfo          = userInfo;
        // Throws if soundIndex is outside soundFiles; index 2 requires at least three entries.
        crossPlatformNotification.SoundName         = instance.soundFiles[soundIndex];
        NPBinding.NotificationService.ScheduleLocalNotification(crossPlatformNotification);
    }

    protected void DidLaunchWithLocalNotificationEvent(CrossPlatformNotification notification)
    {
        DidReceiveLocalNotificationEvent(notification);
    }

    protected void DidReceiveLocalNotificationEvent(CrossPlatformNotification notification)
    {
        // Any failure, such as a missing tag or a bad group ID, is swallowed, so badly formed
        // payloads do nothing but still reach ClearAll.
        try
        {
            var data = notification.UserInfo;
            var tag = (string)data["tag"];
            if (tag == "world_almost")
            {
                // This timestamp is what holds back the next near world_almost notification for 3
                // days.
                PlayerPrefs.SetString(PREFKEY_TIMEOFLASTALMOST, DateTime.Now.ToString("s")); // ISO 8601
                PlayerPrefs.Save();
            }

            if (data.Contains("skip"))
            {
                // A particular puzzle is worth revisiting again. Jump to it, so that user's 2nd time around playing may be better than their first!
                var guid = PlayerPrefs.GetString(PREFKEY_SKIP, string.Empty);
                var hash = CryptoUtils.SHA1(guid + SALT);
                string serverhash = (string)data["skip"];
                // Acts only if the stored level is still the one this notification was scheduled
                // for; a newer skip write makes older notifications do nothing.
                if (hash == serverhash)
                {
                    LevelAsset level = LevelAsset.FindByGUID(guid);
                    if (level)
                    {
                        World world = World.FindByLevel(level);
                        if (world)
                        {
                            logNotification(data, world, level);

                            LevelProgress prog = Profile.current.GetProgressOrInitialize(level);
                            prog.skipped = true;
                            // Saves at once so the skip survives a quit before the normal save.
                            Profile.current.Save(true); // isolate our skip action from other events in case a "crash" or "quit app" event occurs without a save/exit!

                            metaverse.RebuildAll();

                            ZoomMetaverseTo(metaverse.FindNodeFor(level).center, false);
                        }
                    }
                }
            }
            else if (data.Contains("world"))
            {
                int groupID = int.Parse((string)data["world"]);
                World world = World.FindByGroupID(groupID);
                if (world)
                {
                    logNotification(data, world);

                    if (tag == "world_unlocked")
                    {
                        // If we're introducing this world for the first time, take the player to the gate (which in
                        // this case will have a glittering animation inviting the user to see the new world that's been opened to them!)
                        UIMapNodeGate gate = metaverse.FindGateIntoWorld(world);
                        if (gate != null)
                            ZoomMetaverseTo(gate.center, false);
                    }
                    else
                    {
                        // Otherwise, take the player to where they last had made progress in this world.
                        UIMapContainer bubble = metaverse.FindContainerFor(world);
                        if (bubble)
                        {
                            UIMapNode node = bubble.FindFirstHotNode();
                            if (node != null)
                                ZoomMetaverseTo(node.center, false);
                        }
                    }
                }
            }
        }
        catch (System.Exception)
        {
            
        }

        // Cancels every pending notification after a tap; the next pause schedules them again.
        ClearAll();
    }

    private void ZoomMetaverseTo(Vector2 pos, bool snap = false)
    {
        if (LevelManager.hasGameLoaded)
        {
            // If a level is running, it is ended first so the zoom happens on the map.
            StartCoroutine(zoomToAfterEndGame(pos, snap));
        }
        else
            metaverse.ZoomTo(pos, snap, 1f);
    }

    private System.Collections.IEnumerator zoomToAfterEndGame(Vector2 pos, bool snap)
    {
        yield return LevelManager.EndGame(null);
        yield return null; // extra delay to account for scene change in CanLoad()
        metaverse.ZoomTo(pos, snap, 1f);
    }

    /// <summary>
    /// Analytics failures are swallowed so they never disturb the tap handling.
    /// </summary>
    private static void logNotification(IDictionary data, World world, LevelAsset level=null)
    {
        try
        {
            string NAME = "notified";

            var param = new Dictionary<string, object>();
            param.Add("pid",    Profile.current ? Profile.current.id : string.Empty);
            param.Add("type",   data["tag"]);       // For the cliient's knowledge.
            param.Add("level",  level ? level.name : string.Empty);
            param.Add("group",  world.groupID);
            param.Add("ver",    FormatBuildVersion.cached);

            Analytics.CustomEvent(NAME, param);
        }
        catch (System.Exception)
        {

        }
    }

    /// <summary>
    /// Replays a tap caught by NotificationLaunchCatcher before this manager was enabled; it is
    /// cleared afterwards so it is handled once.
    /// </summary>
    public static void HandlePendingLaunchNotification()
    {
        if (instance != null && notificationAtLaunch != null)
        {
            instance.DidLaunchWithLocalNotificationEvent(notificationAtLaunch);
            notificationAtLaunch = null; // watch for repeated handling! (might not matter though since its one-time use and we just wrote it to null!)
        }
    }
}
