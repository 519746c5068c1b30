/*
 * End-to-end tests that start the game in a separate process and drive it with a script of
 * commands: wait, tap x y, click path, show path, hold, drag, scroll, key and foam. Each test then
 * checks the printed output with InOrder, Contains, DoesNotContain or regular expressions. A
 * missing object prints as "no object at" its path, which many checks rely on. The Progress
 * fixture plays a chain of stages. Each folder it keeps is copied only after its own run, so it
 * holds the save state after that stage. InProcessMapTests instead edits profile and gate state
 * directly on an already running game, then clicks.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// The jobs around the map, each run from the start on data folders. The fixture plays the
/// tutorial world, opens the arcade world and wins the level that opens endless, once, keeping the
/// folder and what was shown after each step; a test copies the folder it starts from.
public class MapTests : IClassFixture<MapTests.Progress>
{
	/// <summary>
	/// Map, Worlds, Stats, Profiles, Slots and Page are object paths, each built from the ones
	/// above it. Settings is a command fragment that clicks the settings button and waits for the
	/// screen.
	/// </summary>
	const string Map = "Canvas Map/Metaverse/Content";
	const string Worlds = Map + "/Worlds";
	const string Stats = Map + "/Stats Popup";
	const string Settings = "click Canvas Map/Settings Buttons/Button Settings; wait 0.5";
	const string Profiles = "Canvas Settings/Carousel/Menus/Profiles";
	const string Slots = Profiles + "/Scroller/Slots";
	const string Page = "Canvas Settings/Carousel/Menus/Settings";
	// Screen pixels of the tutorial bubbles and of the endless opener's; each win ends back on the map.
	const string FillT1 = "tap 540 1020; wait 1; tap 456 874; wait 1; tap 624 874";
	/// <summary>
	/// CutT3 is a single tap. It is used both for the fixture's third tutorial win and for the
	/// review-prompt replay.
	/// </summary>
	const string CutT3 = "tap 473 923";
	/// <summary>
	/// Home pauses, clicks the home button and waits 5 seconds for the map to load.
	/// </summary>
	const string Home = "click HUD Portrait/Pause; wait 1; click Game Screens/Pause Menu/Panel/Home; wait 5";
	// Leaving endless the first time with more than 20 tickets explains them first.
	const string HomeFromEndless = Home + "; click Game Screens/Ticket Help/OK; wait 5";

	/// <summary>
	/// The fixture's state grows stage by stage. T1 holds the state after one tutorial win, T2
	/// after two, T3 after all three, Opened after the tutorial gate is unlocked, and Endless after
	/// the endless opener is won.
	/// </summary>
	public class Progress
	{
		/// <summary>
		/// These fields are data folder paths; the tests copy them before starting a run.
		/// </summary>
		public readonly string T1, T2, T3, Opened, Endless;
		/// <summary>
		/// These fields keep the printed output of the runs that built the folders, so tests can
		/// check stages without replaying them.
		/// </summary>
		public readonly string WonT1, WonT3, Unlocked, WonOpener;

		public Progress()
		{
			// T1 starts as a new folder. The run waits out the intro, starts the first tutorial
			// level, makes the three FillT1 taps, taps at the top to return to the map, then shows
			// the map and World 0.
			T1 = GameProcess.NewDataFolder();
			WonT1 = GameProcess.Run("Intro", "wait 8; tap 540 960; wait 4; " + FillT1 + "; wait 7; tap 540 300; wait 1; show " + Map
				+ "; wait 5; show " + Worlds + "/World 0", T1);
			T2 = GameProcess.Copy(T1);
			// This run's output is not kept; it only advances T2 by one more win and answers the
			// vision prompt.
			GameProcess.Run("Intro", "wait 5; tap 540 960; wait 4; " + FillT1 + "; wait 7; tap 540 300; wait 2; "
				+ "click Game Screens/Vision Prompt/normal/Good; wait 6", T2);
			T3 = GameProcess.Copy(T2);
			// After the third tutorial win, this run shows the achievement notifier, opens the
			// stats popup by holding, and opens the settings and achievements pages. Several tests
			// read this output.
			WonT3 = GameProcess.Run("Intro", "wait 5; tap 540 960; wait 4; " + CutT3 + "; wait 8; tap 540 960; wait 1; "
				+ "show Canvas Overlays/Achievement Notifier; wait 2; show Canvas Map/Settings Buttons; wait 5; hold 540 960 0.5; show " + Stats
				+ "; " + Settings + "; show Canvas Settings/Title; show Canvas Settings/Carousel/Menus/Achievements", T3);
			Opened = GameProcess.Copy(T3);
			// Arcade_1 is shown both before and after the gate's unlock click, so the output
			// records the hidden-to-shown change.
			Unlocked = GameProcess.Run("Intro", "wait 5; show " + Worlds + "/World 1/Arcade_1; click " + Worlds + "/World 0/Gates/Gate 0/Unlock; "
				+ "wait 0.7; show " + Worlds + "/World 1; wait 3; show " + Worlds + "/World 1/Arcade_3", Opened);
			Endless = GameProcess.Copy(Opened);
			// The Infinity and Ticket counters are shown around the opener win and the infinity
			// notice. This records the ticket counts and the counter's appearance.
			WonOpener = GameProcess.Run("Intro", "wait 5; show Canvas Map/Infinity Counter; tap 540 960; wait 1; click Canvas Map/Concept Popup/Play; "
				+ "wait 0.6; show Canvas Map/Loading Overlay; wait 3.4; tap 454 1010; wait 1; tap 378 844; wait 1; tap 633 1010; wait 7; tap 540 300; wait 2; "
				+ "click Game Screens/Infinity Notice/OK; wait 2; show Canvas Map/Ticket Counter; wait 6; show Canvas Map/Ticket Counter; "
				+ "show Canvas Map/Infinity Counter", Endless);
		}
	}

	/// <summary>
	/// xUnit builds the Progress fixture once for the class and passes the same instance to each
	/// test's constructor.
	/// </summary>
	readonly Progress progress;
	public MapTests(Progress progress) { this.progress = progress; }

	[Fact]
	public void StartHandsTheIntroOverToTheMapWithTheFirstRunFlyBy()
	{
		string output = GameProcess.Run("Intro", "wait 4; show; wait 3; show " + Map + "/Worlds/World 0/Tutorial_1; show Canvas Map/Metaverse/Fly By");
		// This cuts the output where the Tutorial_1 node's frame is printed. The part before it is
		// what the bare show printed during the intro. If the marker were missing, IndexOf would
		// return −1 and Substring would throw, failing the test.
		string during = output.Substring(0, output.IndexOf("Tutorial_1\n  Frame", StringComparison.Ordinal));
		Assert.DoesNotContain("Intro Loader", during);
		GameProcess.InOrder(during, "Menu Support", "Fly By", "Fabric");
		// After the fly-by, the first node must have its token and selector, and the Fly By object
		// must be gone.
		GameProcess.InOrder(output.Substring(during.Length), "Token", "Selector(Clone)", "no object at Canvas Map/Metaverse/Fly By");
	}

	[Fact]
	public void ProfilesAreCreatedRenamedChosenDeletedAndReset()
	{
		// In one run this creates a profile in slot 2, renames it, switches back to slot 1, plays
		// slot 2, deletes it, and finally resets slot 1. It shows the slots after each step.
		string output = GameProcess.Run("Intro", "wait 5; " + Settings + "; click " + Slots + "/Slot 2/Button; show " + Profiles + "/Rename/Title; "
			+ "click " + Profiles + "/Rename/Next; wait 1; click " + Profiles + "/Rename/Confirm; wait 4; " + Settings + "; show " + Slots + "; "
			+ "click " + Slots + "/Slot 2/Highlight; click " + Profiles + "/Rename/Next; wait 1; click " + Profiles + "/Rename/Confirm; "
			+ "click " + Slots + "/Slot 1/Highlight; wait 0.5; show " + Slots + "/Slot 1; show " + Slots + "/Slot 2; "
			+ "click " + Slots + "/Slot 2/Button; wait 4; " + Settings + "; click " + Slots + "/Slot 2/Button; show " + Profiles + "/Delete/Title; "
			+ "click " + Profiles + "/Delete/Confirm; wait 0.5; show " + Slots + "; "
			+ "click " + Slots + "/Slot 1/Button; show " + Profiles + "/Reset/Title; click " + Profiles + "/Reset/Confirm; wait 1; show " + Worlds + "/World 0", GameProcess.Copy(progress.T1));
		GameProcess.InOrder(output, "Title \"New player\"",
			"Name \"Otter\"", "Puzzles \"1/7\"", "Achievements \"0/12\"", "(image Play)",
			"Selected", "Name \"Walrus\"", "Puzzles \"0/7\"", "(image Delete)", "Name \"New player\"", "(image New)",
			"Slot 1", "Selected", "Name \"Otter\"", "(image Delete)", "Slot 2", "Name \"Seal\"", "(image Play)",
			"Title \"Delete Seal?\"", "Name \"Otter\"", "(image Restart)", "Slot 2", "Name \"New player\"",
			"Title \"Reset Otter?\"", "Status \"0/3\"", "Tutorial_1", "Selector(Clone)");
		// Once Seal is deleted, no third slot may be listed.
		Assert.DoesNotContain("Slot 3", output.Substring(output.IndexOf("Delete Seal?", StringComparison.Ordinal)));
	}

	[Fact]
	public void NoMoreThanTwelveProfiles()
	{
		string commands = "wait 5";
		// This fills slots 2 through 12, each with a confirmed new profile; with slot 1 that makes
		// twelve.
		for (int slot = 2; slot <= 12; slot++)
			commands += "; " + Settings + "; click " + Slots + "/Slot " + slot + "/Button; click " + Profiles + "/Rename/Confirm; wait 4";
		string output = GameProcess.Run("Intro", commands + "; " + Settings + "; show " + Slots, GameProcess.Copy(progress.T1));
		// The list must end at a named Slot 12, with no empty "New player" slot and no Slot 13
		// offered.
		GameProcess.InOrder(output, "Slot 11", "Slot 12", "Name \"");
		Assert.DoesNotContain("New player", output);
		Assert.DoesNotContain("Slot 13", output);
	}

	[Fact]
	public void TheMapPansAndZoomsByButtonTapAndWheel()
	{
		const string icon = "; show Canvas Map/Button Zoom/Icon";
		// Holding opens the stats popup of the centred node, "Mix It". After a drag pans the map,
		// a right tap shows another node's stats. The zoom icon is printed after the button, a
		// tap, and a wheel turn each way.
		string output = GameProcess.Run("Intro", "wait 5; hold 540 960 0.5; show " + Stats + "/Title; drag 540 960 720 1120; wait 2; tap 540 960 right; show " + Stats
			+ "; click Canvas Map/Button Zoom; wait 4" + icon + "; tap 540 960; wait 4" + icon
			+ "; scroll 540 960 -3; wait 4" + icon + "; scroll 540 960 3; wait 4" + icon, GameProcess.Copy(progress.T1));
		// The icon alternates In and Out four times, so the button, the tap and each wheel
		// direction all flip the zoom.
		GameProcess.InOrder(output, "Title \"Mix It\"", "Title \"First Drops\"", "Time \"0:", "Moves \"0\"",
			"(image Zoom In)", "(image Zoom Out)", "(image Zoom In)", "(image Zoom Out)");
	}

	[Fact]
	public void ANodeShowsItsStateItsStatsAndLoadsItsLevel()
	{
		// Tapping the centred node loads its level, and foam prints the loaded board.
		string output = GameProcess.Run("Intro", "wait 5; show " + Worlds + "; hold 540 960 0.5; show " + Stats + "; tap 540 960; wait 0.2; show Canvas Map/Loading Overlay; wait 4; foam",
			GameProcess.Copy(progress.T1));
		// Completed: no token; playable: token and selector; discovered: token; hidden: the frame alone.
		GameProcess.InOrder(output, "Tutorial_1\nFrame (image none)\nThumb\nTutorial_2\nFrame (image none)\nThumb\nToken (image none)\nSelector(Clone)",
			"Tutorial_3\nFrame (image none)\nThumb\nToken (image none)\nWorld 1", "Arcade_1\nFrame (image none)\nArcade_2",
			"Title \"Mix It\"", "Time \"-\"", "Moves \"-\"", "Name \"Mix It\"", "cell 2 yellow", "moves 3, next tool MixColor yellow");
	}

	[Fact]
	public void GatesShowProgressUnlockWithARevealOrAskForTheFullGame()
	{
		// The tutorial gate, its world complete, unlocks the arcade world: its nodes flip from hidden to shown.
		GameProcess.InOrder(progress.Unlocked, "Arcade_1\nFrame (image none)\nWorld 1", "Status \"0/3\"", "Arcade_1\nFrame (image none)\nThumb\nToken (image none)\nSelector(Clone)",
			"Arcade_3\nFrame (image none)\nThumb\nToken (image none)");
		// In T2 the tutorial world has two of three wins, so its gate stays disabled. World 1's
		// gate asks for the full game, and Buy in this run reports "Purchase failed".
		string output = GameProcess.Run("Intro", "wait 5; show " + Worlds + "/World 0/Gates; click " + Worlds + "/World 1/Gates/Gate 1/Unlock; wait 1; "
			+ "show Canvas Map/Overlay IAP Full Game; click Canvas Map/Overlay IAP Full Game/Offer/Buy; wait 1; show Canvas Overlays/Popup Alert; show " + Worlds + "/World 4",
			GameProcess.Copy(progress.T2));
		GameProcess.InOrder(output, "Status \"2/3\"", "Unlock (image none) (disabled)", "Title \"Full Game\"", "Description \"All worlds", "Close",
			"Title \"Purchase failed\"", "World 4", "Puzzle_1\nFrame (image none)");
		// World 4's Puzzle_1 must stay hidden, so no Thumb may follow its frame.
		Assert.DoesNotContain("Puzzle_1\nFrame (image none)\nThumb", GameProcess.Flat(output));
	}

	[Fact]
	public void AConceptBadgeOpensItsPopupUntilSeen()
	{
		// Both runs use one copy, so the second run sees whether the dismissal was saved.
		string data = GameProcess.Copy(progress.Opened);
		string output = GameProcess.Run("Intro", "wait 5; show " + Map + "/Concepts; tap 540 960; wait 1; show Canvas Map/Concept Popup; click Canvas Map/Concept Popup/Dismiss; wait 1; "
			+ "show Canvas Map/Concept Popup; show " + Map + "/Concepts", data);
		GameProcess.InOrder(output, "Concept Endless\nReady (image Concept Endless)", "Concept Popup", "Badge (image Concept Endless)",
			"Text \"Endless mode: new moves arrive over time\"", "Play", "Dismiss", "no object at Canvas Map/Concept Popup", "Concepts\n");
		Assert.DoesNotContain("Concepts\nConcept Endless", GameProcess.Flat(output.Substring(output.IndexOf("no object at Canvas Map/Concept Popup", StringComparison.Ordinal))));
		// A fresh start on the same folder must no longer list the concept badge.
		Assert.DoesNotContain("Concept Endless", GameProcess.Run("Intro", "wait 5; show " + Map + "/Concepts", data));
		// Its Play loads the level it sits on (the fixture won the endless opener through it).
		GameProcess.InOrder(progress.WonOpener, "Loading Overlay", "Name \"Juniors\"");
	}

	[Fact]
	public void AfterAWinTheNodeIsSolvedDependentsUnlockAndTheWorldCelebrates()
	{
		// Back on the map the token flies to the gate, which counts it; the next node becomes playable.
		GameProcess.InOrder(progress.WonT1, "Status \"0/3\"", "Token Missile", "Status \"1/3\"",
			"Tutorial_1\nFrame (image none)\nThumb\nTutorial_2\nFrame (image none)\nThumb\nToken (image none)\nSelector(Clone)");
		// The last tutorial win completes the world: the map settles on its gate, ready to unlock.
		GameProcess.InOrder(progress.WonT3, "Title \"Tutorial\"");
		// The fork before Arcade_3 shows the stage of its conditions (Arcade_1, Arcade_2): one passed
		// is stage 1; Arcade_2's win makes it 3 and opens Arcade_3 behind it.
		const string fork = "show " + Worlds + "/World 1/Fork; show " + Worlds + "/World 1/Arcade_3";
		// This plays Arcade_2 from the Endless folder, tapping the board and then tapping at the
		// top to return to the map. The fork is shown before and after.
		string output = GameProcess.Run("Intro", "wait 6; " + fork + "; tap 540 960; wait 4; tap 540 1124; wait 0.7; tap 750 1056; wait 0.7; "
			+ "tap 461 789; wait 5; tap 540 300; wait 9; " + fork, GameProcess.Copy(progress.Endless));
		// The fork's image changes from Fork 1 to Fork 3, and Arcade_3 gains the selector once
		// Arcade_2 is won.
		GameProcess.InOrder(output, "Fork (image Fork 1)\nArcade_3\nFrame (image none)\nThumb\nToken (image none)\n[Log]", "level.win", "name=Arcade_2",
			"Fork (image Fork 3)\nArcade_3\nFrame (image none)\nThumb\nToken (image none)\nSelector(Clone)");
	}

	[Fact]
	public void SettingsChangeVolumesLanguageVisionAndPowerAndAreKept()
	{
		// One folder is used across three runs, so later runs check that the settings were saved.
		string data = GameProcess.Copy(progress.T1);
		// The two taps set the music and sounds sliders, which are checked below as 0.25 and 0.75.
		// Next Language switches to the language whose titles are checked below. Low Power and two
		// vision modes are clicked, and the Credits page's privacy link is opened.
		string first = GameProcess.Run("Intro", "wait 5; " + Settings + "; click Canvas Settings/Next; wait 1; tap 340 1500; tap 740 1350; click " + Page + "/Next Language; wait 3; "
			+ "click " + Page + "/Vision colorblind; click " + Page + "/Vision night; click " + Page + "/Low Power; wait 0.5; show Canvas Settings/Title; show " + Page + "; "
			+ "click Canvas Settings/Next; wait 0.5; click Canvas Settings/Next; wait 1; show Canvas Settings/Title; click Canvas Settings/Carousel/Menus/Credits/Link privacy", data);
		GameProcess.InOrder(first, "Title \"Einstellungen\"", "Music [0.25]", "Sounds [0.75]", "Vision normal [off]", "Help \"Standardfarben\"",
			"Vision colorblind [on]", "Vision night [off]", "Help \"Nachtfarben gibt es mit der Vollversion\"", "Low Power [on]",
			"Title \"Mitwirkende\"", "OpenURL: https://example.com/privacy");
		// The second run clicks Vision normal twice, leaves settings with Cancel, and starts a
		// level by tapping the centre.
		string second = GameProcess.Run("Intro", "wait 5; " + Settings + "; click Canvas Settings/Next; wait 1; show " + Page + "; click " + Page + "/Vision normal; click "
			+ Page + "/Vision normal; wait 0.5; show " + Page + "; key Cancel; wait 1; tap 540 960; wait 4; show Floaters", data);
		// The values set in the first run must come back, then Vision normal turns on and
		// colorblind turns off. Floaters must be absent in the level.
		GameProcess.InOrder(second, "Music [0.25]", "Sounds [0.75]", "Vision colorblind [on]", "Low Power [on]", "Vision normal [on]", "Vision colorblind [off]", "no object at Floaters");
		// The third run confirms that the second run's vision choice was saved.
		string third = GameProcess.Run("Intro", "wait 5; " + Settings + "; click Canvas Settings/Next; wait 1; show " + Page + "/Vision normal", data);
		Assert.Contains("Vision normal [on]", third);
	}

	[Fact]
	public void AchievementsPageListsEveryAchievementAndTheButtonPointsToItAfterAToast()
	{
		// The third tutorial win reports achievement progress, shows a toast, and points the
		// settings button at the achievements page. That page lists Graduate as done and the total
		// as 1 of 12.
		GameProcess.InOrder(progress.WonT3, "Social: progress ach_completetutorial 100", "Toast", "Name \"Graduate\"", "Progress \"3 / 3\"", "Settings Buttons", "Pointer Achievements",
			"Title \"Achievements\"", "Name \"Red Collector\"", "Progress \"3 / 30\"", "Name \"Graduate\"", "Progress \"3 / 3\"", "Done", "Progress \"1 / 12\"");
		// Exactly twelve slots of any of the three kinds must appear, matching the 12 in the
		// page's total.
		Assert.Equal(12, Regex.Matches(progress.WonT3, @"Slot (Normal|Hidden|Incremental)\(Clone\)").Count);
	}

	[Fact]
	public void TicketsArePaidByThePrizeAndSpentOnAHint()
	{
		// The opener win raises the ticket count from 20 to 23.
		GameProcess.InOrder(progress.WonOpener, "Count \"20\"", "Count \"23\"");
		// In a level from the Endless folder, this opens the offer badge and pays with tickets,
		// then goes home and shows the counter.
		string output = GameProcess.Run("Intro", "wait 5; tap 540 960; wait 8; click HUD Portrait/Attributes/Bar/Open; wait 1; click HUD Portrait/Attributes/Bar/Badges/Offer; wait 1; "
			+ "click HUD Portrait/Popups/Popup Offer; wait 1; show Game Screens/Offer/Tickets; click Game Screens/Offer/Use Tickets; wait 6; " + Home + "; show Canvas Map/Ticket Counter",
			GameProcess.Copy(progress.Endless));
		// Spending on the offer takes the count from 23 down to 18.
		GameProcess.InOrder(output, "Count \"23\"", "Count \"18\"");
	}

	[Fact]
	public void EndlessOpensWithItsLevelAndKeepsMovesAndState()
	{
		// The Infinity Counter is absent before the opener win and present afterwards.
		GameProcess.InOrder(progress.WonOpener, "no object at Canvas Map/Infinity Counter", "Count \"23\"", "Infinity Counter", "Count \"20\"");
		string data = GameProcess.Copy(progress.Endless);
		// The first run enters endless, prints the board, makes two taps and leaves.
		// HomeFromEndless answers the ticket explanation shown on that first exit.
		string first = GameProcess.Run("Intro", "wait 5; click Canvas Map/Infinity Counter; wait 5; foam; tap 540 1057; wait 1; tap 436 928; wait 1; " + HomeFromEndless
			+ "; show Canvas Map/Infinity Counter", data);
		GameProcess.InOrder(first, "moves 20", "Count \"18\"");
		// The timer must read between 8:50 and 9:00, allowing for the seconds the run took.
		Assert.Matches("Timer \"(9:00|8:5[0-9])\"", first);
		// The second run re-enters endless on the same folder. The board must still hold the blue
		// and yellow mixes with 18 moves, and the pause menu must offer no Restart.
		string second = GameProcess.Run("Intro", "wait 5; click Canvas Map/Infinity Counter; wait 5; foam; click HUD Portrait/Pause; wait 1; show Game Screens/Pause Menu", data);
		Assert.Matches("cell \\d blue mix blue", second);
		Assert.Matches("cell \\d yellow mix yellow", second);
		GameProcess.InOrder(second, "moves 18", "Pause Menu", "Resume", "Home");
		Assert.DoesNotContain("Restart", second);
	}

	[Fact]
	public void ReviewPromptAsksAndEachAnswerActs()
	{
		// Back on the map after a win (the last tutorial level again, one cut), past the tutorial.
		const string replay = "wait 5; tap 540 100; wait 4; " + CutT3 + "; wait 5; tap 540 300; wait 5; show Canvas Map/Review Prompt";
		const string prompt = "Canvas Map/Review Prompt";
		// Each answer branch starts from its own copy of Opened, so both see the prompt afresh
		// after the replayed win.
		string happy = GameProcess.Run("Intro", replay + "; click " + prompt + "/Enjoying Foam?/Happy; wait 1; click " + prompt + "/Rate us?/Review; wait 1; show " + prompt,
			GameProcess.Copy(progress.Opened));
		GameProcess.InOrder(happy, "\nReview Prompt ", "OpenURL: market://details?id=", "no object at " + prompt);
		string sad = GameProcess.Run("Intro", replay + "; click " + prompt + "/Enjoying Foam?/Sad; wait 1; click " + prompt + "/Tell us why?/Support; wait 1; show " + prompt,
			GameProcess.Copy(progress.Opened));
		GameProcess.InOrder(sad, "\nReview Prompt ", "OpenURL: mailto:support@example.com", "no object at " + prompt);
	}

	[Fact]
	public void BackKeyClicksTheBackButtonAndOnTheMapAsksToQuit()
	{
		// The first Cancel on the map opens the quit dialog and the second closes it. In settings,
		// Cancel closes the screen; back on the map, Cancel reopens the dialog, and Quit ends the
		// game, so Menu Support is never printed.
		string output = GameProcess.Run("Intro", "wait 5; key Cancel; wait 1; show Canvas Quit; key Cancel; wait 1; show Canvas Quit; " + Settings
			+ "; show Canvas Settings/Title; key Cancel; wait 1; show Canvas Settings; key Cancel; wait 1; click Canvas Quit/Quit; wait 1; show Menu Support", GameProcess.Copy(progress.T1));
		GameProcess.InOrder(output, "\nCanvas Quit\n", "no object at Canvas Quit", "Title \"Players\"", "no object at Canvas Settings");
		Assert.DoesNotContain("Menu Support", output);
	}
}

/// The map started in this process, for a gate set up as the builders leave none.
[Collection("Engine")]
public class InProcessMapTests : IClassFixture<RunningGame>
{
	const string Worlds = "Menu/Canvas Map/Metaverse/Content/Worlds";
	readonly RunningGame game;
	public InProcessMapTests(RunningGame game) { this.game = game; }

	[Fact]
	public void AGateWithNoBurstStillRevealsTheNextArea()
	{
		// Giving each World 0 level one win completes the world for its gate. RebuildAll makes the
		// map reflect that before the click.
		foreach (LevelAsset level in World.FindByGroupID(0).levels) Profile.current.GetProgressOrInitialize(level).wins = 1;
		UIScreenMetaverse.instance.RebuildAll();
		// Clearing burstOnUnlock makes the unlock run without its burst.
		UnityEngine.GameObject.Find(Worlds + "/World 0/Gates/Gate 0").GetComponent<UIMapNodeGate>().burstOnUnlock = null;
		string output = game.Run("click " + Worlds + "/World 0/Gates/Gate 0/Unlock; wait 3; show " + Worlds + "/World 1/Arcade_2");
		// World 1 must be unlocked and Arcade_2 must show its thumbnail, so the next area was
		// revealed without a burst.
		Assert.True(World.FindByGroupID(1).unlocked);
		Assert.Contains("Thumb", output);
	}
}
