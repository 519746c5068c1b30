using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

/// The developers' Test_* scenes, each started as `--scene <name>` starts it.
[Collection("Engine")]
public class DevToolTests
{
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
		Assert.True(texture.GetPixels32().Select(c => c.r + 256 * c.g).Distinct().Count() > 2);
	}

	[Fact]
	public void CenterWarpWarpsTheSourceRowsIntoTheImage()
	{
		var warp = Load<Test_CenterWarp>("Test_CenterWarp");
		foreach (Texture2D source in warp.sources) {
			var rows = new Color32[64 * 64];
			for (int i = 0; i < rows.Length; i++) rows[i] = new Color32((byte)(i / 64 * 4), 0, 0, 255);
			source.SetPixels32(rows);
		}
		EngineLoop.Run(0.1f);
		var shown = ((Texture2D)warp.image.texture).GetPixels32();
		Assert.NotSame(warp.sources[0], warp.image.texture);
		Assert.True(shown.Select(c => c.r).Distinct().Count() > 10);
		Assert.NotEqual(shown[0].r, shown[shown.Length - 1].r);
	}

	[Theory]
	[InlineData("Test_CellSimplification", "wait 2; show Debug Canvas", "Simplification")]
	[InlineData("Test_PhysicsPool", "wait 2; show Debug Canvas", "Move Capsules")]
	[InlineData("Test_CirclePacker", "wait 2; tap 540 960 right", "prepump packer(.|\\n)*prepump packer")]
	[InlineData("Test_ListPerformance", "wait 11; show Debug Canvas", "\\\\nfull\"")]
	public void TimedToolsReportTheirTimings(string scene, string commands, string expected)
	{
		string output = GameProcess.Run(scene, commands);
		Assert.Matches(expected, output);
		Assert.DoesNotContain("[Exception]", output);
	}
}
