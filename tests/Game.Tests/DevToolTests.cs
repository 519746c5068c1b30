/*
 * Runs the developer scenes in two ways. The in-process way registers the scenes, loads one and
 * steps EngineLoop, then reads textures and logs. The out-of-process way starts the game through
 * GameProcess with typed commands and matches its printed output. The Engine collection turns off
 * parallel runs for the classes that join it. The screenshot test also copies its shots into the
 * Resources folder so that the level thumbnail loader reads them back.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

/// The developers' Test_* scenes, each started as `--scene <name>` starts it, and the Game scene's screenshot maker.
[Collection("Engine")]
public class DevToolTests
{
	/// <summary>
	/// Scenes are registered before each load so that the name resolves; FindObjectOfType gives
	/// null when the scene holds no T.
	/// </summary>
	static T Load<T>(string scene) where T : Object
	{
		Scenes.RegisterAll();
		SceneManager.LoadScene(scene);
		return Object.FindObjectOfType<T>();
	}

	[Fact]
	public void CellDistanceFieldBuildsAFieldTextureOnItsQuad()
	{
		Load<Test_CellDistanceField>("Test_CellDistanceField");
		EngineLoop.Run(0.1f);
		var texture = (Texture2D)GameObject.Find("Quad").GetComponent<MeshRenderer>().material.mainTexture;
		// Red plus 256 times green reads each texel as one 16-bit value; more than two distinct
		// values rules out a blank or two-tone texture.
		Assert.True(texture.GetPixels32().Select(c => c.r + 256 * c.g).Distinct().Count() > 2);
	}

	[Fact]
	public void CenterWarpWarpsTheSourceRowsIntoTheImage()
	{
		var warp = Load<Test_CenterWarp>("Test_CenterWarp");
		foreach (Texture2D source in warp.sources) {
			var rows = new Color32[64 * 64];
			// Every source gets 64 horizontal bands with red at four times the row index, so row 0
			// is 0 and row 63 is 252; SetPixels32 throws unless each source is exactly 64×64.
			for (int i = 0; i < rows.Length; i++) rows[i] = new Color32((byte)(i / 64 * 4), 0, 0, 255);
			source.SetPixels32(rows);
		}
		EngineLoop.Run(0.1f);
		var shown = ((Texture2D)warp.image.texture).GetPixels32();
		// The shown image must be a new texture, not a source handed through.
		Assert.NotSame(warp.sources[0], warp.image.texture);
		Assert.True(shown.Select(c => c.r).Distinct().Count() > 10);
		Assert.NotEqual(shown[0].r, shown[shown.Length - 1].r);
	}

	/// <summary>
	/// Expected values are regular expressions. (.|\n)* spans lines, so the right tap needs
	/// "prepump packer" printed twice and the plain tap needs "render foam" after it. The last
	/// pattern matches a backslash followed by nfull and a quote.
	/// </summary>
	[Theory]
	[InlineData("Test_CellSimplification", "wait 2; show Debug Canvas", "Simplification")]
	[InlineData("Test_PhysicsPool", "wait 2; show Debug Canvas", "Move Capsules")]
	[InlineData("Test_CirclePacker", "wait 2; tap 540 960 right", "prepump packer(.|\\n)*prepump packer")]
	[InlineData("Test_CirclePacker", "wait 2; tap 540 960", "prepump packer(.|\\n)*render foam")]
	[InlineData("Test_ListPerformance", "wait 11; show Debug Canvas", "\\\\nfull\"")]
	public void TimedToolsReportTheirTimings(string scene, string commands, string expected)
	{
		// The output holds stdout followed by stderr, so an exception printed to either fails the
		// check.
		string output = GameProcess.Run(scene, commands);
		Assert.Matches(expected, output);
		Assert.DoesNotContain("[Exception]", output);
	}

	[Theory]
	[InlineData("Test_PhysicsPool")]
	[InlineData("Test_CellSimplification")]
	[InlineData("Test_CirclePacker")]
	public void TimedToolsRunWithoutTheStatsComponent(string scene)
	{
		Load<MonoBehaviour>(scene);
		// The scene's Debug object is destroyed before any frame runs, so the tool has to run
		// without it for two seconds.
		Object.Destroy(GameObject.Find("Debug"));
		var log = new StringWriter();
		TextWriter console = System.Console.Out;
		// Console output is captured to search for logged exceptions; finally restores the real
		// writer even when Run throws.
		System.Console.SetOut(log);
		try { EngineLoop.Run(2); }
		finally { System.Console.SetOut(console); }
		Assert.DoesNotContain("[Exception]", log.ToString());
	}

	[Fact]
	public void ScreenShotMakerWritesJpegsInEveryColourSetThatLoadAsALevelThumbnail()
	{
		string data = GameProcess.NewDataFolder();
		string output = GameProcess.Run("Game", "wait 3; key LeftCommand+S; wait 1; foam", data);
		// Each colour set's file must start with 0xFF 0xD8, the JPEG start-of-image marker.
		foreach (string name in new[] { "screenshot_normal.jpg", "screenshot_colorblind.jpg", "screenshot_night.jpg", "screenshot_A.jpg" })
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(data, name)).Take(2));
		Assert.Contains("moves 30", output);

		// Put beside the data that Resources reads, the shot and its alpha are the first level's thumbnail
		// (this collection runs alone, so no other test's game sees them).
		string thumb = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Tutorial_1_");
		// Overwrite is on so that a leftover from an earlier run is replaced.
		File.Copy(Path.Combine(data, "screenshot_normal.jpg"), thumb + "normal.jpg", true);
		File.Copy(Path.Combine(data, "screenshot_A.jpg"), thumb + "A.jpg", true);
		try {
			Sprite shown = null;
			LevelAsset.AsyncThumbnail thumbnail = World.FindByGroupID(0).levels[0].thumbnail;
			// The thumbnail is retained before loading so that the one release at the end is its
			// last owner's; the sprite arrives through the callback only once frames run.
			thumbnail.retain();
			thumbnail.loadAsync(new GameObject().AddComponent<UILevelThumbnail>(), s => shown = s);
			EngineLoop.Run(0.1f);
			Assert.Equal(new Rect(0, 0, 256, 256), shown.rect);
			Assert.Equal("Tutorial_1_A", shown.name);
			// Its last owner's release frees the loaded sprite and its texture.
			Texture2D texture = shown.texture;
			thumbnail.release();
			// Destroyed Unity objects convert to false, so these check that the sprite and texture
			// were destroyed.
			Assert.False(shown);
			Assert.False(texture);
		}
		finally {
			// The copies are removed even after a failed assert, so the Resources folder is left
			// as it was shipped.
			File.Delete(thumb + "normal.jpg");
			File.Delete(thumb + "A.jpg");
		}
	}
}
