using System.Linq;
using I2.Loc;
using UnityEngine;
using Xunit;

/// The shipped data as the game's own loaders read it.
[Collection("Engine")]
public class DataTests
{
	[Fact]
	public void TheTutorialWorldListsItsLevelsInOrderWithTheirGoalsAndTools()
	{
		World tutorial = World.FindByGroupID(0);
		Assert.Equal(new[] { "Tutorial_1", "Tutorial_2", "Tutorial_3" }, tutorial.levels.Select(l => l.name));
		LevelAsset first = tutorial.levels[0];
		Assert.Same(tutorial, World.FindByLevel(first));
		Assert.Equal(World.FindByGroupID(1), World.FindByLevelGUID("fd02d3ad977c74fd5a432e1600284880"));
		Assert.Equal(LevelAsset.Goal.Type.CollectColor, first.goals[0].type);
		Assert.Equal(Foam.Cell.Color.red, first.toolbox[0].color);
		Assert.Equal(3, first.movesToStart);
	}

	[Fact]
	public void TheFullGameAndTheColourSetsAreFoundById()
	{
		Assert.Equal("full_game", IAP_Product.GetById("full_game").id);
		foreach (string id in new[] { "normal", "colorblind", "night" })
			Assert.Equal(id, ColorSet.GetById(id).uid);
		Assert.Null(ColorSet.GetById("sepia"));
	}

	[Fact]
	public void TermsResolveInBothLanguages()
	{
		string before = LocalizationManager.CurrentLanguageCode;
		try {
			LocalizationManager.CurrentLanguageCode = "en";
			Assert.Equal("Well done!", LocalizationManager.GetTranslation("Game/Win/Student/1"));
			LocalizationManager.CurrentLanguageCode = "de";
			Assert.Equal("Gut gemacht!", LocalizationManager.GetTranslation("Game/Win/Student/1"));
		}
		finally {
			LocalizationManager.CurrentLanguageCode = before;
		}
	}
}
