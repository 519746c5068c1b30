using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// The jobs of a level (GameController and the Game scene) and the developer tools the Game scene
/// holds, through the start: the procedural level of `--scene Game`, or a level of the data that the
/// map starts. Once the opening zoom has settled, the foam point (x, y) is at screen pixel
/// (540 + 216·x, 960 + 216·(y − 0.17)); the map centres its current node at (540, 960).
public class GameTests : IClassFixture<GameTests.Journey>
{
	const string Play = "wait 6; tap 540 960; wait 4";
	const string FillT1 = "tap 540 1020; wait 1; tap 456 874; wait 1; tap 624 874";
	const string Help = "show HUD Portrait/Header/Fader/Help";
	const string Pause = "click HUD Portrait/Pause; wait 1; click Game Screens/Pause Menu/Panel/";
	const string Offer = "click HUD Portrait/Attributes/Bar/Open; wait 1; click HUD Portrait/Attributes/Bar/Badges/Offer; wait 1; "
		+ "click HUD Portrait/Popups/Popup Offer; wait 1";
	const string Tickets = "show Canvas Map/Ticket Counter/Count";

	/// Profiles a player makes on the way: T2 after winning Tutorial_1, T3 after Tutorial_2 (vision
	/// prompt answered Good), Crab after the tutorial world, its gate and Arcade_1, Blowfish after Arcade_2.
	public class Journey
	{
		public readonly string T2, T3, Crab, Blowfish;

		public Journey()
		{
			T2 = GameProcess.NewDataFolder();
			Assert.Contains("name=Tutorial_1 group=0 number=0 wins=1",
				GameProcess.Run("Intro", "wait 8; tap 540 960; wait 4; " + FillT1 + "; wait 7; tap 540 300; wait 6", T2));
			T3 = GameProcess.Copy(T2);
			Assert.Contains("name=Tutorial_2 group=0 number=1 wins=1",
				GameProcess.Run("Intro", Play + "; " + FillT1 + "; wait 7; tap 540 300; wait 2; click Game Screens/Vision Prompt/normal/Good; wait 6", T3));
			Crab = GameProcess.Copy(T3);
			Assert.Contains("name=Tutorial_3 group=0 number=2 wins=1", GameProcess.Run("Intro", Play + "; tap 473 923; wait 8; tap 540 960; wait 8", Crab));
			Assert.Contains("name=Arcade_1 group=1 number=0 wins=1",
				GameProcess.Run("Intro", "wait 6; click Canvas Map/Metaverse/Content/Worlds/World 0/Gates/Gate 0/Unlock; wait 4; tap 540 960; wait 1; "
				+ "click Canvas Map/Concept Popup/Play; wait 4; tap 454 1010; wait 1; tap 378 844; wait 1; tap 633 1010; wait 7; tap 540 300; wait 2; "
				+ "click Game Screens/Infinity Notice/OK; wait 8", Crab));
			Blowfish = GameProcess.Copy(Crab);
			Assert.Contains("name=Arcade_2 group=1 number=1 wins=1",
				GameProcess.Run("Intro", Play + "; tap 540 1124; wait 0.7; tap 750 1056; wait 0.7; tap 461 789; wait 5; tap 540 300; wait 8", Blowfish));
		}
	}

	readonly Journey journey;
	public GameTests(Journey journey) { this.journey = journey; }

	/// The cell lines of each `foam` in the output, in order.
	static string[][] Foams(string output)
	{
		return Regex.Matches(output, @"((?:^cell .*\n)*)^moves .*$", RegexOptions.Multiline)
			.Select(m => m.Groups[1].Value.Split('\n', StringSplitOptions.RemoveEmptyEntries)).ToArray();
	}

	[Fact]
	public void FillMixesATappedBubbleWhileBlackBubblesAndMissesOnlyWarn()
	{
		// Tutorial_2: red, red, yellow and a black bubble below; the first tool is yellow.
		string output = GameProcess.Run("Intro", Play + "; foam; tap 540 729; wait 0.5; " + Help + "; wait 1; tap 540 1400; wait 0.5; " + Help
			+ "; foam; wait 1; tap 540 1005; wait 2; foam", GameProcess.Copy(journey.T2));
		GameProcess.InOrder(output, "black mix black", "moves 3, next tool MixColor yellow", "Help \"Shadow bubbles cannot be filled\"",
			"Help \"Tap inside a bubble to fill it with", "moves 3, next tool MixColor yellow", "moves 2, next tool MixColor yellow");
		string[][] foams = Foams(output);
		Assert.Contains(foams[1], c => c.StartsWith("cell 0 red mix red") && c.EndsWith(", 0.33)"));
		Assert.Contains(foams[2], c => c.Contains("orange mix orange") && c.EndsWith(", 0.34)"));
		Assert.Single(foams[2], c => c.Contains(" red mix red"));
	}

	[Fact]
	public void CutMergesTheBubblesOfAnInnerWallAndPopsTheBubbleOfAnOuterOne()
	{
		// The procedural level's deck: cut, yellow, yellow, red, cut. The first move cuts the outer wall of the
		// yellow bubble at the right; the fifth the wall between yellow and purple.
		string output = GameProcess.Run("Game", "wait 3; foam; tap 845 1002; wait 0.6; foam; tap 689 907; wait 0.6; tap 627 784; wait 0.6; tap 495 752; wait 0.6; "
			+ "foam; tap 623 915; wait 0.6; foam");
		string[][] foams = Foams(output);
		Assert.Contains(foams[0], c => c.Contains("yellow mix yellow area 0.31 at (1.01"));
		Assert.Single(foams[0], c => c.Contains("yellow mix yellow"));
		Assert.Equal(foams[0].Length - 1, foams[1].Length);
		Assert.DoesNotContain(foams[1], c => c.Contains("yellow") || c.Contains("at (1.0"));
		Assert.Contains(foams[2], c => c.Contains("yellow mix yellow area 0.3"));
		Assert.Contains(foams[2], c => c.Contains("purple mix purple area 0.4"));
		Assert.Equal(foams[2].Length - 1, foams[3].Length);
		Assert.DoesNotContain(foams[3], c => c.Contains("yellow") || c.Contains("purple"));
		Assert.Contains(foams[3], c => c.Contains("brown mix brown area 0.8"));
	}

	[Fact]
	public void HoldingABubbleShowsTheMixTheCurrentToolWouldMake()
	{
		// After a cut at the bottom and a yellow drop that makes the blue bubble at (-0.50, -0.25) green, a right click on the
		// purple bubble at (0.01, 0.06) shows the yellow drop would make it brown; the next yellow drop held on the green one keeps it green.
		string output = GameProcess.Run("Game", "wait 3; tap 554 762; wait 0.6; tap 426 867; wait 0.6; show HUD Portrait/Header/Fader/Mix Help; tap 540 934 right; wait 0.3; "
			+ "show HUD Portrait/Header/Fader/Mix Help; hold 426 867 1.2; show HUD Portrait/Header/Fader/Mix Help");
		GameProcess.InOrder(output, "no object at HUD Portrait/Header/Fader/Mix Help", "Mix Help", "color=#9959CC>=<sprite name=\"ball_os\" color=#A66D42>", "Mix Help",
			"Formula \"<sprite name=\"drop_os\" color=#FFD633>+<sprite name=\"ball_os\" color=#59C74C>=<sprite name=\"ball_os\" color=#59C74C>\"");
	}

	[Fact]
	public void MatchesAreFoundDeflateAndPayFiveMakeAWildAndTicketBubblesAddTickets()
	{
		// Two blue pairs and a clear bubble between them: the last move joins five blues at once.
		string output = GameProcess.Run("Game", "wait 3; tap 845 1002; wait 0.6; tap 689 907; wait 0.6; tap 627 784; wait 0.6; tap 495 752; wait 0.6; "
			+ "tap 623 915; wait 0.6; tap 312 900; wait 0.6; tap 643 754; wait 0.6; tap 345 765; wait 0.6; tap 316 841; wait 0.6; tap 620 1108; wait 0.6; "
			+ "tap 755 1114; wait 0.6; foam; show HUD Portrait/Counters; tap 468 1093; wait 1.5; foam; wait 12; foam; show HUD Portrait/Counters");
		string[][] foams = Foams(output);
		Assert.DoesNotContain(foams[0], c => c.EndsWith("matched"));
		Assert.Equal(5, foams[1].Count(c => c.EndsWith("matched")));
		Assert.Contains(foams[1], c => c.Contains("mix wild"));
		Assert.DoesNotContain(foams[2], c => c.Contains("blue") || c.Contains("wild"));
		GameProcess.InOrder(output, "Counters\ncell", "Counters\nCounter 5");

		// Arcade_3's blowfish blows red ticket bubbles first: one joins two red bubbles and its ticket is paid.
		string tickets = GameProcess.Run("Intro", "wait 6; " + Tickets + "; tap 540 960; wait 4; tap 421 1007; wait 0.6; tap 490 837; wait 14; "
			+ Pause + "Home; wait 6; " + Tickets, GameProcess.Copy(journey.Blowfish));
		MatchCollection counts = Regex.Matches(tickets, "Count \"(\\d+)\"");
		Assert.Equal(2, counts.Count);
		Assert.Equal(int.Parse(counts[0].Groups[1].Value) + 1, int.Parse(counts[1].Groups[1].Value));
	}

	[Fact]
	public void EveryTenBeadsOfOneColourGiveFiveMoves()
	{
		// 22 of the procedural level's 30 moves (pixels as the camera zooms in): purple matches of three (a purple bubble
		// blows in beside two), four and three send ten purple beads; the tenth adds five moves.
		const string taps = "436 752, 759 981, 759 981, 360 904, 711 1253, wait, 337 985, 473 1054, 863 978, 746 1171, 744 1177, 690 681, "
			+ "740 1172, 682 896, 547 596, 472 1077, wait, 870 1114, 310 1128, 724 1206, 675 1018, 912 997, 916 1001, 671 1014";
		string output = GameProcess.Run("Game", "wait 3; " + string.Join("; ", taps.Split(", ").Select(t => t == "wait" ? "wait 3" : "tap " + t + "; wait 3"))
			+ "; foam; wait 16; foam; show HUD Portrait/Counters");
		GameProcess.InOrder(output, "moves 8, next tool MixColor yellow", "moves 13, next tool MixColor yellow", "Counter 6", "Text \"10\"");
	}

	[Fact]
	public void ToolsComeInTheDecksOrderOneAMoveAndRunOut()
	{
		// Tutorial_2 deals yellow, yellow, red; filling a bubble with its own colour still uses the move.
		string output = GameProcess.Run("Intro", Play + "; foam; tap 642 867; wait 0.6; foam; tap 642 867; wait 0.6; foam; tap 540 1005; wait 0.6; foam; "
			+ "tap 438 867; wait 0.5; " + Help + "; wait 4; show Game Screens", GameProcess.Copy(journey.T2));
		GameProcess.InOrder(output, "moves 3, next tool MixColor yellow", "moves 2, next tool MixColor yellow", "moves 1, next tool MixColor red",
			"moves 0, next tool none", "Help \"No moves left\"", "Game Screens\n");
		Assert.DoesNotContain("level.win", output);
	}

	[Fact]
	public void MeetingTheGoalsPraisesRecordsTheWinAndGoesBackToTheMap()
	{
		string data = GameProcess.NewDataFolder();
		string output = GameProcess.Run("Intro", "wait 8; tap 540 960; wait 4; " + FillT1 + "; wait 7; show Game Screens/Level Solved; tap 540 300; wait 6; "
			+ "foam; show Canvas Map/Metaverse/Content/Worlds/World 0", data);
		GameProcess.InOrder(output, "Praise \"Well done!\"", "level.win", "name=Tutorial_1", "wins=1 tries=1 time=", "no foam", "Status \"1/3\"",
			"Tutorial_2\n", "Selector(Clone)", "Tutorial_3");
		Assert.Matches("level.win .* time=[1-9][0-9.]* moves=0", output);
		// The win was saved: the next start plays Tutorial_2.
		Assert.Contains("name=Tutorial_2", GameProcess.Run("Intro", Play, data));
	}

	[Theory]
	[InlineData("T3", "tap 305 923; wait 4", "Title \"Star lost!\"", "Body \"A star swam away\"", "Tutorial_3")]
	[InlineData("Crab", "tap 583 931; wait 10", "Title \"Caught!\"", "Body \"The crab caught a star\"", "Arcade_2")]
	[InlineData("Blowfish", "tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 1; "
		+ "tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 1; "
		+ "tap 421 1007; wait 1; tap 421 1007; wait 1; tap 421 1007; wait 18",
		"Title \"Overflow!\"", "Body \"", "Arcade_3")]
	public void FaultScreensNameTheirReasonAndRetryRestarts(string profile, string play, string title, string body, string level)
	{
		// Tutorial_3: the star's bubble popped. Arcade_2: the crab let into the star's bubble. Arcade_3: the
		// blowfish's bubbles and the pumped one push the foam past its tight ring, and the urchins come.
		string data = GameProcess.Copy((string)typeof(Journey).GetField(profile).GetValue(journey));
		string output = GameProcess.Run("Intro", Play + "; " + play + "; show Game Screens; click Game Screens/Fault Screen/Retry; wait 4; show Game Screens; foam", data);
		GameProcess.InOrder(output, "Fault Screen", title, body, "Retry", "level.play", "name=" + level, "tries=2", "Game Screens\ncell 0 clear mix clear");
		Assert.Single(Regex.Matches(output, "Fault Screen"));
	}

	[Fact]
	public void RestartDealsTheLevelAgainAndPauseStopsItUntilResumed()
	{
		string output = GameProcess.Run("Game", "wait 3; tap 554 762; wait 1; foam; click HUD Portrait/Restart; wait 4; foam; "
			+ "click HUD Portrait/Pause; wait 1; show Game Screens; foam; wait 3; foam; click Game Screens/Pause Menu/Panel/Resume; wait 1; show Game Screens");
		string[][] foams = Foams(output);
		GameProcess.InOrder(output, "moves 29", "moves 30", "Pause Menu", "Resume", "Restart", "moves 30", "moves 30", "Game Screens\n");
		Assert.Contains(foams[0], c => c.StartsWith("cell 10 red"));
		Assert.Contains(foams[1], c => c.StartsWith("cell 0 clear mix clear area 0.31"));
		Assert.Equal(foams[2], foams[3]);
		Assert.DoesNotContain("Pause Menu", output.Substring(output.LastIndexOf("Game Screens", StringComparison.Ordinal)));
	}

	[Fact]
	public void HomeGoesBackToTheMapAndSkipMarksTheLevelPassed()
	{
		string data = GameProcess.NewDataFolder();
		const string map = "show Canvas Map/Metaverse/Content/Worlds/World 0";
		string output = GameProcess.Run("Intro", "wait 8; tap 540 960; wait 4; " + Pause + "Home; wait 5; foam; " + map + "; tap 540 960; wait 4; foam; "
			+ Pause + "Skip; wait 6; foam", data);
		GameProcess.InOrder(output, "name=Tutorial_1", "no foam", "Status \"0/3\"", "Tutorial_1\n", "Selector(Clone)", "Tutorial_2\n", "Tutorial_3",
			"name=Tutorial_1", "tries=2", "moves 3", "level.skip", "name=Tutorial_1", "no foam");
		Assert.Single(Regex.Matches(output, "Selector"));
		// Skipped counts as passed: the map offers Tutorial_2 too.
		string after = GameProcess.Run("Intro", "wait 6; " + map, data);
		GameProcess.InOrder(after, "Status \"0/3\"", "Tutorial_2\n", "Selector(Clone)", "Tutorial_3");
	}

	[Fact]
	public void HintsUnlockOnTutorialRetriesAndTheOfferSellsHintsAndBonuses()
	{
		// Tutorial_1: two warnings before any move unlock a hint; the retry then points at the hand, which shows.
		const string hand = "show Game Controller/Hints";
		string tutorial = GameProcess.Run("Intro", "wait 8; tap 540 960; wait 4; show HUD Portrait/Header/Fader/Tip; " + hand + "; tap 540 1500; wait 2.5; "
			+ "tap 540 1500; wait 2.5; click HUD Portrait/Restart; wait 4; show HUD Portrait/Header/Fader/Tip; " + hand);
		GameProcess.InOrder(tutorial, "no object at HUD Portrait/Header/Fader/Tip", "Hints\nTouch Pointer(Clone)\n", "Hints\nTouch Pointer(Clone)\nhand\nfinger\ncontact");
		Assert.Single(Regex.Matches(tutorial, "no object at HUD Portrait/Header/Fader/Tip"));
		Assert.Single(Regex.Matches(tutorial, @"\(Clone\)\n +hand"));

		// Arcade_2 has three hints: five tickets buy the first, a rewarded video the second; each restarts the level.
		string hints = GameProcess.Run("Intro", Play + "; wait 4; " + Offer + "; show Game Screens/Offer; click Game Screens/Offer/Use Tickets; wait 6; "
			+ Offer + "; show Game Screens/Offer; click Game Screens/Offer/Watch Video; wait 6; " + Offer + "; show Game Screens/Offer", GameProcess.Copy(journey.Crab));
		GameProcess.InOrder(hints, "Title \"Hint\"", "Hint Progress \"0 of 3 hints used\"", "ticket.consume level=Arcade_2 amount=5", "tries=2",
			"Hint Progress \"1 of 3 hints used\"", "ad.complete level=Arcade_2", "tries=3", "Hint Progress \"2 of 3 hints used\"");
		MatchCollection counts = Regex.Matches(hints, "Count \"(\\d+)\"");
		Assert.Equal(new[] { 0, 5, 5 }, counts.Select(m => int.Parse(counts[0].Groups[1].Value) - int.Parse(m.Groups[1].Value)).ToArray());

		// Arcade_3 has none: its bonus, bought with tickets, adds ten moves.
		// Three more (after restarts) leave 3 of the 23 tickets: the ticket button is disabled and refuses.
		const string again = "; click HUD Portrait/Restart; wait 4; " + Offer;
		string bonus = GameProcess.Run("Intro", Play + "; wait 4; foam; " + Offer + "; show Game Screens/Offer; click Game Screens/Offer/Use Tickets; wait 6; foam"
			+ string.Concat(Enumerable.Repeat(again + "; click Game Screens/Offer/Use Tickets; wait 1", 3))
			+ again + "; show Game Screens/Offer; click Game Screens/Offer/Use Tickets; wait 1; foam", GameProcess.Copy(journey.Blowfish));
		GameProcess.InOrder(bonus, "moves 15, next tool MixColor red", "Title \"Bonus\"", "ticket.consume level=Arcade_3 amount=5 reward=ExtraMoves",
			"moves 25, next tool MixColor red", "Use Tickets (image Use Tickets) (disabled)", "moves 15, next tool MixColor red");
		Assert.Equal(4, Regex.Matches(bonus, "ticket.consume").Count);
	}

	[Fact]
	public void TheVisionPromptShowsTheNextSchemeOnBadAndKeepsTheOneOnGood()
	{
		string data = GameProcess.Copy(journey.T2);
		string output = GameProcess.Run("Intro", Play + "; " + FillT1 + "; wait 7; tap 540 300; wait 2; show Game Screens/Vision Prompt; "
			+ "click Game Screens/Vision Prompt/normal/Bad; wait 3; show Game Screens/Vision Prompt; click Game Screens/Vision Prompt/colorblind/Good; wait 6; foam", data);
		GameProcess.InOrder(output, "level.win", "name=Tutorial_2", "Vision Prompt", "normal\nBad", "Vision Prompt", "colorblind\nBad", "no foam");
		Assert.DoesNotContain("normal\n", Regex.Replace(output.Substring(output.LastIndexOf("Vision Prompt", StringComparison.Ordinal)), @"^ +", "", RegexOptions.Multiline));
		string settings = GameProcess.Run("Intro", "wait 6; click Canvas Map/Settings Buttons/Button Settings; wait 1; click Canvas Settings/Next; wait 1; "
			+ "show Canvas Settings/Carousel/Menus/Settings", data);
		GameProcess.InOrder(settings, "Vision normal [off]", "Vision colorblind [on]");
	}

	[Fact]
	public void CameraDrag2DZoomsTheGameCameraWithTheWheelAndPansItWithTheMiddleButton()
	{
		// The first tool, a cut, is spent at the bottom; the yellow drop then misses above the foam at first; halved by
		// the wheel, the same pixel lands in the clear bubble at (-0.24, 0.67).
		const string cut = "wait 3; tap 554 762; wait 0.6; ";
		string output = GameProcess.Run("Game", cut + "tap 540 1260; wait 0.5; " + Help + "; foam; wait 2; scroll 540 960 10; wait 1; tap 540 1260; wait 0.5; foam");
		string[][] foams = Foams(output);
		GameProcess.InOrder(output, "Help \"Tap inside a bubble", "moves 29", "moves 28");
		Assert.Contains(foams[0], c => c.StartsWith("cell 8 clear mix clear"));
		Assert.Contains(foams[1], c => c.StartsWith("cell 11 yellow mix yellow") && c.Contains("at (-0.2"));
		// Dragged up 300 pixels with the middle button, the pixel above the foam lands in the purple bubble at (0.01, 0.06).
		Assert.Contains(Foams(GameProcess.Run("Game", cut + "drag 540 960 540 1260 middle; wait 0.5; tap 540 1260; wait 0.5; foam"))[0], c => c.Contains("brown mix brown"));
	}

	[Fact]
	public void DebugSceneLoaderLoadsTheIntroAfterItsDelay()
	{
		string output = GameProcess.Run("DebugSceneLoader", "wait 14; show; foam; wait 2; show");
		int second = output.IndexOf("no foam", StringComparison.Ordinal);
		Assert.DoesNotContain("Intro Loader", output.Substring(0, second));
		GameProcess.InOrder(output.Substring(second), "DebugSceneLoader", "Loading \"Welcome\"", "Intro Loader");
	}
}

/// The level's creatures and effects, and the call that no input reaches with a world, driven in the
/// game started in this process.
[Collection("Engine")]
public class InProcessGameTests : IClassFixture<RunningGame>
{
	readonly RunningGame game;
	public InProcessGameTests(RunningGame game) { this.game = game; }

	[Fact]
	public void AdvancingPastTheLastLevelOfAWorldReportsItFinished()
	{
		World tutorial = World.FindByGroupID(0);
		LevelManager.StartGame(tutorial.levels[1]);
		game.Run("wait 4");
		Assert.Equal(LevelManager.Result.OK, LevelManager.AdvanceToNextLevel());
		Assert.Same(tutorial.levels[2], LevelManager.level);
		Assert.Equal(LevelManager.Result.Finished, LevelManager.AdvanceToNextLevel());
		Assert.Same(tutorial.levels[2], LevelManager.level);
		game.Run("click HUD Portrait/Pause; wait 1; click Game Screens/Pause Menu/Panel/Home; wait 5");
	}

	[Fact]
	public void AJellyCrabNoticesPreyAgainAfterGoingBackToIdle()
	{
		LevelManager.StartGame(Resources.Load<LevelAsset>("LevelAssets/Arcade_2"));
		game.Run("wait 8");
		var crab = UnityEngine.Object.FindObjectOfType<AI_JellyCrab>();
		var star = UnityEngine.Object.FindObjectOfType<AI_Star>().GetComponent<Marker>();
		crab.soundOnNotice = "Crab/Notice";
		Foam.Cell crabCell = crab.GetComponent<Marker>().cell, home = star.cell;
		Foam.Cell next = crabCell.edges.Select(e => e.neighborOf(crabCell)).First(c => c != Foam.outside);
		int Notices() => Fabric.EventManager.postedEvents.Count(p => p.eventName == "Crab/Notice");
		// The star drifts into the crab's neighbour cell, back home (the crab idles), and in again.
		int before = Notices();
		star.cell = next;
		game.Run("wait 0.1");
		star.cell = home;
		game.Run("wait 1");
		star.cell = next;
		game.Run("wait 0.1");
		star.cell = home;
		Assert.Equal(2, Notices() - before);
		game.Run("click HUD Portrait/Pause; wait 1; click Game Screens/Pause Menu/Panel/Home; wait 5");
	}

	[Fact]
	public void ASwimmerAtFullAngularRateTurnsAtTheDesiredRateWithoutOvershooting()
	{
		var fish = new GameObject("Fish").AddComponent<AI_Blowfish>();
		fish.curveAnimSpeedForDistance = AnimationCurve.Linear(0, 1, 10, 1);
		fish.curveVelocityForDistance = AnimationCurve.Linear(0, 0, 1, 1);
		fish.curveRotVelocityForHeading = AnimationCurve.Linear(-180, -180, 180, 180);
		fish.curveSlideForDistance = AnimationCurve.Linear(0, 0.5f, 10, 0.5f);
		fish.distForOrienation = 0.5f;
		fish.rateAngular = 1;
		// Facing up, the target to its right: 90 degrees off, so its first stroke turns it at 90 degrees a second.
		fish.targetToTrack = new Vector2(1, 0);
		for (int i = 0; i < 60 && fish.body.angularVelocity == 0; i++) EngineLoop.Step(1f / 60f);
		UnityEngine.Object.Destroy(fish.gameObject);
		Assert.InRange(Math.Abs(fish.body.angularVelocity), 89, 90);
	}

	[Fact]
	public void AShakerAddedAfterAFadeOutShakes()
	{
		var shake = new GameObject("Shaken").AddComponent<ShakeIt>();
		shake.shakers.Add(new ShakeIt.Shaker());
		shake.StartShaking();
		shake.BeginFadeOut(0.1f);
		EngineLoop.Run(0.5f);
		Assert.True(shake.transform.localPosition.magnitude < 1e-4f);
		shake.AddShaker(shake.shakers[0].cloneTransient(Vector3.one * 0.2f));
		EngineLoop.Run(0.1f);
		Assert.True(shake.transform.localPosition.magnitude > 0.01f);
		UnityEngine.Object.Destroy(shake.gameObject);
	}
}
