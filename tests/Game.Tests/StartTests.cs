using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
	[Fact]
	public void IntroWelcomesThenWelcomesBackAndHandsOverToTheMenu()
	{
		string data = GameProcess.NewDataFolder();
		// A tap during the exit skips into it: the intro is gone sooner than without one.
		string first = GameProcess.Run("Intro", "wait 0.5; show Canvas/Loading; wait 2; tap 540 960; wait 0.3; show Intro Loader", data);
		Assert.Contains("Loading \"Welcome\"", first);
		Assert.Contains("no object at Intro Loader", first);

		string second = GameProcess.Run("Intro", "wait 0.5; show Canvas/Loading; tap here; wait 2.3; show Intro Loader; wait 4; show", data);
		Assert.Contains("Loading \"Welcome Back\"", second);
		Assert.Contains("unknown or malformed command: tap here", second);
		// Still there without a tap; gone after the exit.
		Assert.Single(Regex.Matches(second, "Intro Loader"));
	}
}
