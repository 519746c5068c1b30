using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using Heyzap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

/// The services as the start joins them: saves, cloud save, ads, notifications and analytics, driven
/// by typed commands on data folders the tests prepare.
public class ServiceTests
{
	// Play from the map's focus (screen pixels of the bubbles and nodes); each ends back on the map.
	const string Intro = "wait 10";
	// The tutorial's first three bubbles, with the first three tools.
	const string Fill = "tap 540 1020; wait 1; tap 456 874; wait 1; tap 624 874";
	const string WinT1 = "tap 540 960; wait 4; " + Fill + "; wait 7; tap 540 300; wait 5";
	const string WinT2 = "tap 540 960; wait 4; " + Fill + "; wait 7; tap 540 300; wait 2; click Game Screens/Vision Prompt/normal/Good; wait 5";
	const string PlayT3 = "tap 540 960; wait 4; tap 473 923";
	const string Worlds = "Menu/Canvas Map/Metaverse/Content/Worlds";
	// The tutorial gate's count of won levels.
	const string TutorialStatus = Worlds + "/World 0/Gates/Gate 0/Status";
	const string OpenOffer = "click HUD Portrait/Attributes/Bar/Open; wait 1; click HUD Portrait/Attributes/Bar/Badges/Offer; wait 1; "
		+ "click HUD Portrait/Popups/Popup Offer; wait 2";
	const string AskForHint = OpenOffer + "; show Game Screens/Offer/Hint Progress";

	static string Prefs(string json)
	{
		string data = GameProcess.NewDataFolder();
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), json);
		return data;
	}

	[Fact]
	public void LocalSaveSurvivesARestartAndADamagedProfileGivesANewOne()
	{
		string data = GameProcess.NewDataFolder();
		string first = GameProcess.Run("Intro", Intro + "; " + WinT1 + "; click Menu/Canvas Map/Settings Buttons/Button Settings; wait 1; "
			+ "click Canvas Settings/Carousel/Menus/Settings/Vision colorblind; click Canvas Settings/Carousel/Menus/Settings/Low Power", data);
		string id = first.Split("pid=")[1].Split(' ')[0];

		string second = GameProcess.Run("Intro", Intro + "; show " + TutorialStatus + "; click Menu/Canvas Map/Settings Buttons/Button Settings; wait 1; show Canvas Settings", data);
		Assert.Contains("Loaded profile ID: " + id, second);
		Assert.Contains("Status \"1/3\"", second);
		Assert.Contains("Vision colorblind [on]", second);
		Assert.Contains("Low Power [on]", second);

		// Cut short, with no cloud copy to fall back on: the file is skipped and a new profile begins.
		string damaged = GameProcess.Copy(data);
		Directory.Delete(Path.Combine(damaged, "cloud"), true);
		string file = Path.Combine(damaged, "UPup13374rMy_" + id);
		byte[] half = File.ReadAllBytes(file)[..200];
		File.WriteAllBytes(file, half);
		string third = GameProcess.Run("Intro", Intro + "; show " + TutorialStatus, damaged);
		Assert.DoesNotContain("Loaded profile ID: " + id, third);
		Assert.Contains("Status \"0/3\"", third);
		Assert.Equal(half, File.ReadAllBytes(file));
		Assert.Equal(2, Directory.GetFiles(damaged, "UPup13374rMy_*").Length);

		// Two profiles of the older version 6, which kept the last level played before the colour set: that one
		// loads, one holding a type that no save writes there is skipped. So is the first profile cut short after
		// progress that the load erases, and it is left as it is.
		string older = GameProcess.NewDataFolder();
		WriteVersion6(Path.Combine(older, "UPup13374rMy_ALevel"), "fd02d3ad977c74fd5a432e1600284880");
		WriteVersion6(Path.Combine(older, "UPup13374rMy_BVersion"), new Version(1, 0));
		string cut = Path.Combine(older, "UPup13374rMy_" + id);
		File.Copy(Path.Combine(data, "UPup13374rMy_" + id), cut);
		AddLevelOfNewerVersion(cut, 4);
		byte[] cutBytes = File.ReadAllBytes(cut);
		string fourth = GameProcess.Run("Intro", Intro, older);
		Assert.Contains("Loaded profile ID: ALevel", fourth);
		Assert.DoesNotContain("Loaded profile ID: BVersion", fourth);
		Assert.DoesNotContain("Loaded profile ID: " + id, fourth);
		Assert.Equal(cutBytes, File.ReadAllBytes(cut));
	}

	// A profile file as version 6 wrote it, for a new player.
	static void WriteVersion6(string file, object lastPlayed)
	{
		var formatter = new BinaryFormatter();
		using var stream = File.Create(file);
		foreach (object part in new object[] { 6, new Dictionary<string, string>(), new Dictionary<int, string>(), new string[0], "",
			(ObscuredBool)false, 0.75f, 1f, lastPlayed, "normal", (ObscuredInt)20, new InfiniteGame() })
			formatter.Serialize(stream, part);
	}

	// Adds to a profile file progress of a level this build lacks (a newer version's), which the load erases; the
	// file keeps its first parts only, when given.
	static void AddLevelOfNewerVersion(string file, int parts = int.MaxValue)
	{
		var formatter = new BinaryFormatter();
		var read = new List<object>();
		using (var stream = File.OpenRead(file))
			while (stream.Position < stream.Length) read.Add(formatter.Deserialize(stream));
		var progress = (Dictionary<string, string>)read[2];
		progress["a level of a newer version"] = progress.Values.First();
		using (var stream = File.Create(file))
			foreach (object part in read.Take(parts)) formatter.Serialize(stream, part);
	}

	[Fact]
	public void CloudSaveIsWrittenAndANewerCloudCopyReplacesTheProfile()
	{
		string data = GameProcess.NewDataFolder();
		string first = GameProcess.Run("Intro", Intro + "; " + WinT1, data);
		string id = first.Split("pid=")[1].Split(' ')[0];
		Assert.Equal(id, File.ReadAllText(Path.Combine(data, "cloud", "CATALOG")));

		// The same player on another device wins the next level there.
		string other = GameProcess.Copy(data);
		GameProcess.Run("Intro", Intro + "; " + WinT2, other);

		// It replaces too a profile whose progress the load repairs.
		string lacking = GameProcess.Copy(data);
		AddLevelOfNewerVersion(Path.Combine(lacking, "UPup13374rMy_" + id));
		foreach (string f in Directory.GetFiles(Path.Combine(other, "cloud")))
			File.Copy(f, Path.Combine(lacking, "cloud", Path.GetFileName(f)), true);
		Assert.Contains("Status \"2/3\"", GameProcess.Run("Intro", Intro + "; show " + TutorialStatus, lacking));

		using var game = new LiveGame(data);
		Assert.Contains("Status \"1/3\"", game.Send(Intro + "; wait 2; show " + TutorialStatus));
		foreach (string f in Directory.GetFiles(Path.Combine(other, "cloud")))
			File.Copy(f, Path.Combine(data, "cloud", Path.GetFileName(f)), true);
		string after = game.Send("wait 11; show Menu/Canvas Map/Overlay Profile Changed; show " + TutorialStatus);
		Assert.Contains("Your progress was updated from the cloud", after);
		Assert.Contains("Status \"2/3\"", after);
	}

	[Fact]
	public void InterstitialsWaitTheirIntervalThenOfferTheFullGameAndRewardedVideosGiveHintBonusAndDoubleTickets()
	{
		// One ad seen and 165 s played: the next waits for 180 s of play (between tutorial ads).
		string data = Prefs("{\"ints\":{\"AdManager_CountWatched\":1},\"floats\":{\"AdManager_TimeGamePlayed\":165,\"AdManager_TimeOfLast\":0},\"strings\":{}}");
		string first = GameProcess.Run("Intro", Intro + "; " + WinT1, data);
		Assert.Contains("level.win", first);
		Assert.DoesNotContain("AdDisplayEvent", first);
		GameProcess.Run("Intro", Intro, data); // a visit to the map alone keeps the time played

		string second = GameProcess.Run("Intro", Intro + "; " + WinT2 + "; " + PlayT3 + "; wait 9; show Canvas Overlays/Ad Loading; wait 9; "
			+ "show Menu/Canvas Map/Overlay IAP Full Game; click Menu/Canvas Map/Overlay IAP Full Game/Offer/Close; wait 1; "
			// into the arcade world, win its first level, answer the review prompt, then ask for a hint on the second
			+ "click " + Worlds + "/World 0/Gates/Gate 0/Unlock; wait 9; tap 540 960; wait 1; click Menu/Canvas Map/Concept Popup/Play; wait 4; "
			+ "tap 454 1010; wait 1; tap 378 844; wait 1; tap 633 1010; wait 7; tap 540 300; wait 2; click Game Screens/Infinity Notice/OK; wait 6; "
			+ "click Menu/Canvas Map/Review Prompt/Enjoying Foam?/Happy; wait 1; click Menu/Canvas Map/Review Prompt/Rate us?/Later; wait 3; "
			+ "tap 540 960; wait 4; " + AskForHint + "; click Game Screens/Offer/Watch Video; wait 3; " + AskForHint + "; "
			// win it; on the blowfish's level two red ticket bubbles and a red fill joining them pay two tickets, home doubles them by video
			+ "click Game Screens/Offer/Close; wait 1; tap 540 1124; wait 0.7; tap 750 1056; wait 0.7; tap 461 789; wait 5; tap 540 300; wait 8; "
			+ "tap 540 960; wait 4; tap 421 1007; wait 0.3; tap 661 854; wait 6; tap 490 837; wait 11; click HUD Portrait/Pause; wait 1; "
			+ "click Game Screens/Pause Menu/Panel/Home; wait 3; show Menu/Canvas Map/Ticket Counter/Count; show Canvas Overlays/Double Tickets; "
			+ "click Canvas Overlays/Double Tickets/Accept; wait 1; show Menu/Canvas Map/Ticket Counter/Count; show Canvas Overlays/Double Tickets; "
			// and the level again, its bonus (no hints there) by video
			+ "tap 540 960; wait 8; " + OpenOffer + "; show Game Screens/Offer/Title; click Game Screens/Offer/Watch Video; wait 3; foam", data);
		string ad = second.Substring(second.IndexOf("name=Tutorial_3 group=0 number=2 wins=1"));
		Assert.Contains("Title \"Blowing bubbles...\"", ad);
		Assert.Contains("AdDisplayEvent 'show' for tag 'BetweenGames'", ad);
		Assert.Contains("Price \"$0.01\"", ad);
		string hint = second.Substring(second.IndexOf("Hint Progress \"0 of "));
		Assert.Contains("AdDisplayEvent 'incentivized_result_complete' for tag 'RewardOffer'", hint);
		Assert.Contains("Hint Progress \"1 of ", hint);
		string tickets = second.Substring(second.IndexOf("name=Arcade_3 group=1 number=2 wins=0 tries=1"));
		string doubled = tickets.Substring(tickets.IndexOf("AdDisplayEvent 'incentivized_result_complete' for tag 'RewardDoubleTickets'"));
		Assert.Contains("Count \"25\"", tickets.Substring(0, tickets.Length - doubled.Length));
		Assert.Contains("Message \"Watch a video to get 4 tickets\"", tickets);
		Assert.Matches("Count \"27\"\nDouble Tickets\n(?! )", doubled);
		string bonus = doubled.Substring(doubled.IndexOf("Title \"Bonus\""));
		Assert.Contains("ad.complete level=Arcade_3 reward=ExtraMoves", bonus);
		Assert.Contains("moves 25, next tool MixColor red", bonus);
	}

	[Fact]
	public void NotificationsArePermittedAfterTheNamedWinScheduledOnPauseAndActedOnWhenTapped()
	{
		string run = GameProcess.Run("Intro", string.Join("; ", Intro, WinT1, WinT2, PlayT3, "wait 12", "pause", "notify", "wait 2"));
		int win = run.IndexOf("name=Tutorial_3 group=0 number=2 wins=1");
		Assert.True(win > 0 && run.IndexOf("Notification scheduled") > win);
		Assert.Contains(": New world open! - A new world of bubbles is open", run);
		Assert.Contains("type=world_unlocked level= group=1", run);

		// Permitted before; a puzzle tried twice without a win, and no "almost" reminder for 3 days.
		string data = Prefs("{\"ints\":{\"NotificationPrompt\":589610735},\"floats\":{},\"strings\":{\"NotificationTimeOfLastAlmost\":\""
			+ DateTime.Now.ToString("s") + "\"}}");
		string skip = GameProcess.Run("Intro", Intro + "; tap 540 960; wait 4; tap 540 1020; wait 1; click HUD Portrait/Restart; wait 3; "
			+ "click HUD Portrait/Pause; wait 1; click Game Screens/Pause Menu/Panel/Home; wait 5; pause; notify; wait 3; show " + Worlds + "/World 0/Tutorial_2", data);
		Assert.Contains("Stuck on a puzzle? - Tap to skip it and play on", skip);
		Assert.Contains("type=puzzle_skip level=Tutorial_1", skip);
		Assert.Contains("Selector(Clone)", skip.Substring(skip.IndexOf("notification delivered")));
	}

	[Fact]
	public void AnalyticsEventsAreLoggedWithTheirParameters()
	{
		string run = GameProcess.Run("Intro", Intro + "; tap 540 960; wait 4; tap 540 1020; wait 1; click HUD Portrait/Pause; wait 1; click Game Screens/Pause Menu/Panel/Skip; wait 2");
		string pid = run.Split("pid=")[1].Split(' ')[0];
		Assert.Contains("Analytics: level.play pid=" + pid + " name=Tutorial_1 group=0 number=0 wins=0 tries=1 ver=1.0.0", run);
		Assert.Contains("Analytics: level.skip pid=" + pid + " name=Tutorial_1 group=0 number=0 tries=1 ver=1.0.0", run);
	}
}

/// The start left running, for a test that changes the data folder while the game runs.
sealed class LiveGame : IDisposable
{
	readonly Process process;
	int marks;

	public LiveGame(string data)
	{
		var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Game.dll"));
		info.ArgumentList.Add("--data");
		info.ArgumentList.Add(data);
		process = Process.Start(info);
	}

	/// Types the commands and returns what they printed.
	public string Send(string commands)
	{
		string end = "no object at end" + (++marks);
		process.StandardInput.Write(commands.Replace("; ", "\n") + "\nshow end" + marks + "\n");
		process.StandardInput.Flush();
		var output = new StringBuilder();
		string line;
		while ((line = process.StandardOutput.ReadLine()) != null && line != end) output.AppendLine(line);
		return output.ToString();
	}

	public void Dispose()
	{
		process.StandardInput.Write("quit\n");
		process.StandardInput.Close();
		if (!process.WaitForExit(60000)) process.Kill(true);
		process.Dispose();
	}
}

/// The game started in this process, for the jobs whose test must itself make a call: the store
/// approving a purchase, the cheat detector firing.
public sealed class RunningGame
{
	public RunningGame()
	{
		Application.SetPersistentDataPath(GameProcess.NewDataFolder());
		Scenes.RegisterAll();
		SceneManager.LoadScene("Intro");
		EngineLoop.Run(12);
	}

	public string Run(string commands)
	{
		var output = new StringWriter();
		foreach (string command in commands.Split("; ")) Program.Run(command, output);
		return output.ToString();
	}

	/// A short press on a map node, as a tap on it delivers it.
	public void Press(string path)
	{
		GameObject node = GameObject.Find(path);
		var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
		ExecuteEvents.Execute(node, data, ExecuteEvents.pointerDownHandler);
		EngineLoop.Step(1f / 60f);
		ExecuteEvents.Execute(node, data, ExecuteEvents.pointerUpHandler);
		EngineLoop.Step(1f / 60f);
	}
}

[Collection("Engine")]
public class InProcessServiceTests : IClassFixture<RunningGame>
{
	const string Gate = "Menu/Canvas Map/Metaverse/Content/Worlds/World 1/Gates/Gate 1/Unlock";
	const string Offer = "Menu/Canvas Map/Overlay IAP Full Game";
	const string Alert = "Canvas Overlays/Popup Alert";
	readonly RunningGame game;

	public InProcessServiceTests(RunningGame game) { this.game = game; }

	[Fact]
	public void FullGameIsDeclinedUnlessTheStoreApprovesThenFulfilledOnce()
	{
		// A player who has finished the arcade world: its gate leads to the world that needs the full game.
		World arcade = World.FindByGroupID(1);
		arcade.Unlock();
		foreach (LevelAsset level in arcade.levels) Profile.current.GetProgressOrInitialize(level).wins = 1;
		UIScreenMetaverse.instance.RebuildAll();
		IAP_Product product = IAP_Product.GetById("full_game");

		Assert.Contains("Price \"$0.01\"", game.Run("click " + Gate + "; wait 1; show " + Offer));
		string declined = game.Run("click " + Offer + "/Offer/Buy; wait 1; show " + Alert);
		Assert.Contains("Title \"Purchase failed\"", declined);
		Assert.Contains("(PaymentDeclined)", declined);
		Assert.False(product.isOwned);
		// Closed and tapped Buy again at once: the alert is back over the offer and takes the next tap on its Close.
		string again = game.Run("tap 540 560; tap 540 760; wait 1; show " + Alert + "; tap 540 560; wait 1; show " + Alert + "; show " + Offer + "/Offer/Price");
		GameProcess.InOrder(again, "Title \"Purchase failed\"", "no object at " + Alert, "Price \"$0.01\"");

		int tickets = Profile.current.tickets;
		UnityPurchasing.ApproveNextPurchaseForTest();
		Assert.Contains("Title \"Thank you!\"", game.Run("click " + Offer + "/Offer/Buy; wait 1; show " + Alert));
		Assert.True(product.isOwned);
		game.Run("click " + Alert + "/Close; wait 2");
		Assert.Equal(tickets + 100, (int)Profile.current.tickets);
		UnityPurchasing.ApproveNextPurchaseForTest();
		game.Run("click " + Offer + "/Offer/Buy; wait 1; click " + Alert + "/Close; wait 2");
		Assert.Equal(tickets + 100, (int)Profile.current.tickets);

		Assert.False(Singleton<AdManager>.Instance.Request(AdPlacement.GetById("BetweenGames")));
		Assert.True(Singleton<AdManager>.Instance.Request(AdPlacement.GetById("RewardOffer")));
		game.Run("click " + Gate + "; wait 3");
		Assert.True(World.FindByGroupID(4).unlocked);
	}

	[Fact]
	public void WithNoFillTheOfferScreenWarnsAndTheDoubleTicketsVideoShowsTheLoadingOverlayThenTheErrorAlert()
	{
		const string Doubler = "Canvas Overlays/Double Tickets";
		HeyzapAds.NoFillForTest = true;
		try
		{
			// Two tickets collected when a level ends, as GameController leaves it.
			Profile.current.ticketsCollected = 2;
			UIDoubleTicketsNotifier.PossiblyShow(true);
			int tickets = Profile.current.tickets;
			string loading = game.Run("wait 1; click " + Doubler + "/Accept; wait 1; show Canvas Overlays/Ad Loading; wait 12; show " + Alert);
			Assert.Contains("Ad Overlay", loading);
			Assert.Contains("no object at " + Alert, loading);
			// Past the overlay's 15 s the load fails and the alert shows.
			string failed = game.Run("wait 3; show " + Alert);
			Assert.Contains("Title \"No video\"", failed);
			Assert.Contains("Body \"The video could not be loaded. Try again later\"", failed);
			// Closed, the offer's countdown goes on until it times out, with no tickets added.
			string closed = game.Run("click " + Alert + "/Close; wait 1; show Canvas Overlays/Ad Loading; show " + Alert);
			Assert.DoesNotContain("Ad Overlay", closed);
			Assert.Contains("no object at " + Alert, closed);
			Assert.True(UIDoubleTicketsNotifier.isShowing);
			game.Run("wait 11");
			Assert.False(UIDoubleTicketsNotifier.isShowing);
			Assert.Equal(tickets, (int)Profile.current.tickets);

			// A level's offer screen: Watch Video with no fill ends with the warning, its buttons back and no tickets spent.
			tickets = Profile.current.tickets;
			LevelManager.StartGame(Resources.Load<LevelAsset>("LevelAssets/Arcade_3"));
			string offer = game.Run("wait 8; click HUD Portrait/Attributes/Bar/Open; wait 1; click HUD Portrait/Attributes/Bar/Badges/Offer; wait 1; "
				+ "click HUD Portrait/Popups/Popup Offer; wait 2; click Game Screens/Offer/Watch Video; wait 16; show Game Screens/Offer");
			GameProcess.InOrder(offer, "Video Warning \"No video available\"", "Use Tickets (image Use Tickets)\n", "Watch Video (image Watch Video)\n", "Title \"Bonus\"");
			Assert.Equal(tickets, (int)Profile.current.tickets);
			game.Run("click Game Screens/Offer/Close; wait 1; click HUD Portrait/Pause; wait 1; click Game Screens/Pause Menu/Panel/Home; wait 5");
		}
		finally
		{
			HeyzapAds.NoFillForTest = false;
		}
	}

	[Fact]
	public void WinningTheLastOpenArcadeLevelReportsTheWorldsLeaderboardScores()
	{
		// Arcade_2 and Arcade_3 won before, 20 s and 2 moves left each; Arcade_1's win (6.4 s, 9 left) completes the world.
		foreach (string name in new[] { "Arcade_2", "Arcade_3" }) {
			var progress = Profile.current.GetProgressOrInitialize(Resources.Load<LevelAsset>("LevelAssets/" + name));
			(progress.wins, progress.timeBest, progress.movesRemain) = (1, 20f, 2);
		}
		// The game's log, as the start prints it.
		var log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		LevelManager.StartGame(Resources.Load<LevelAsset>("LevelAssets/Arcade_1"));
		game.Run("wait 4; tap 454 1010; wait 1; tap 378 844; wait 1; tap 633 1010; wait 10");
		Console.SetOut(console);
		game.Run("click Game Screens/Infinity Notice/OK; wait 6");
		GameProcess.InOrder(log.ToString(), "Social: score lb_arcade_time 46400", "Social: score lb_arcade_moves 13", "level.win", "name=Arcade_1");
	}

	[Fact]
	public void AFiredCheatDetectionShowsTheProblemAndLevelsRefuseToStart()
	{
		const string node = "Menu/Canvas Map/Metaverse/Content/Worlds/World 0/Tutorial_1";
		game.Press(node);
		game.Run("wait 4");
		Assert.True(SceneManager.GetSceneByName("Game").isLoaded);
		game.Run("click HUD Portrait/Pause; wait 1; click Game Screens/Pause Menu/Panel/Home; wait 5");
		Assert.False(SceneManager.GetSceneByName("Game").isLoaded);

		ObscuredCheatingDetector.FireDetection();
		game.Run("wait 1");
		Assert.True(GameObject.Find("Menu/Canvas Map/Problem"));
		game.Press(node);
		game.Run("wait 4");
		Assert.False(SceneManager.GetSceneByName("Game").isLoaded);
	}
}
