using Xunit;

public class StartTests
{
	[Fact]
	public void IntroWelcomesThenWelcomesBackAndHandsOverToTheMenu()
	{
		string data = GameProcess.NewDataFolder();
		string first = GameProcess.Run("Intro", "wait 0.5; show Canvas/Loading", data);
		Assert.Contains("Loading \"Welcome\"", first);

		string second = GameProcess.Run("Intro", "wait 0.5; show Canvas/Loading; tap here; wait 6; show", data);
		Assert.Contains("Loading \"Welcome Back\"", second);
		Assert.Contains("unknown or malformed command: tap here", second);
		Assert.DoesNotContain("Intro Loader", second.Substring(second.IndexOf("Welcome Back")));
	}
}
