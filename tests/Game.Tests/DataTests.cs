/*
 * Checks the shipped tutorial world through World's lookups by group ID, by level and by level
 * GUID, then the first level's goal type, first tool colour and starting moves.
 */
using System.Linq;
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
}
