/*
 * Tests for the game's geometry helpers: the smallest enclosing circle, segment intersection,
 * QuickHull, chord areas, a backward array search, and the circle packer in a test scene. Each
 * test builds its input by hand and compares the result with a value that can be worked out by
 * hand. Only the packer test loads a scene, so it registers the scenes first.
 */
using System.Linq;
using ArrayExtensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// The game's own geometry that the foam, its renderer and the endless mode's packing rest on.
[Collection("Engine")]
public class GeometryTests
{
	[Fact]
	public void TheSmallestEnclosingCircleTouchesTheOuterPoints()
	{
		// The four corners (±1, ±1) all lie √2 from the origin and the other points fall inside
		// that circle, so the centre must be the origin.
		var points = new[] { new Vector2(1, 1), new Vector2(0.2f, 0.1f), new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(0, 0.5f) };
		var sec = new SmallestEnclosingCircle();
		sec.calculate(points, points.Length);
		Assert.True(sec.center.magnitude < 1e-4f);
		Assert.Equal(Mathf.Sqrt(2), sec.radius, 3);
	}

	[Theory]
	[InlineData(0, 0, 2, 2, 0, 2, 2, 0, true)]      // crossing segments meet in the middle
	[InlineData(0, 0, 1, 1, 3, 0, 2, 1, false)]     // the lines cross beyond the segments' ends
	[InlineData(0, 0, 1, 0, 0, 1, 1, 1, false)]     // parallel
	public void SegmentsIntersectOnlyWithinTheirEnds(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy, bool meet)
	{
		var hit = Line.CalcIntersectPoint(new Line(new Vector2(ax, ay), new Vector2(bx, by)), new Line(new Vector2(cx, cy), new Vector2(dx, dy)));
		Assert.Equal(meet, hit.point.HasValue);
		if (meet) Assert.True((hit.point.Value - new Vector2(1, 1)).magnitude < 1e-5f);
	}

	[Fact]
	public void QuickHullKeepsOnlyTheCorners()
	{
		// (1, 0.5) and (0.5, 1.5) lie inside the square with corners (0,0), (2,0), (2,2), (0,2),
		// so only those four corners may remain.
		var points = new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(1, 0.5f), new Vector2(2, 2), new Vector2(0.5f, 1.5f), new Vector2(0, 2) };
		// The buffer has room for one more point than the input, and Distinct drops any point
		// written twice, so only distinct corners are counted.
		var hull = new Vector2[points.Length + 1];
		int n = CompGeom.QuickHull(points, points.Length, hull);
		var corners = hull.Take(n).Distinct().ToArray();
		Assert.Equal(4, corners.Length);
		Assert.DoesNotContain(new Vector2(1, 0.5f), corners);
	}

	[Fact]
	public void AChordBeyondTheCentreLeavesTheDiscLessTheSmallerSegment()
	{
		// With radius 1, a second argument of 1 gives half the disc and 2 gives the whole of it.
		// The 1.5 value must equal π minus the 0.5 value.
		Assert.Equal(Mathf.PI / 2, CompGeom.areaOfChord(1, 1), 4);
		Assert.Equal(Mathf.PI - CompGeom.areaOfChord(1, 0.5f), CompGeom.areaOfChord(1, 1.5f), 4);
		Assert.Equal(Mathf.PI, CompGeom.areaOfChord(1, 2), 4);
	}

	[Fact]
	public void FindFromBackwardChecksDownToTheFirstIndex()
	{
		var items = new[] { new object(), new object(), new object(), new object() };
		// items[0] is found when called with 2, 3 but not with 3, 3, while items[1] is found with
		// 3, 3. So the span checked by 3, 3 stops at index 1, and the span checked by 2, 3 reaches
		// index 0.
		Assert.Equal(0, items.FindFromBackward(items[0], 2, 3));
		Assert.Equal(-1, items.FindFromBackward(items[0], 3, 3));
		Assert.Equal(1, items.FindFromBackward(items[1], 3, 3));
	}

	[Fact]
	public void TheCirclePackerPacksSeedsThatDoNotOverlap()
	{
		// Scenes are registered here so that LoadScene can find the test scene by name.
		Scenes.RegisterAll();
		SceneManager.LoadScene("Test_CirclePacker");
		var packer = Object.FindObjectOfType<CirclePacker>();
		packer.restart(true);
		// Only the first numBubbles entries are read as packed seeds.
		var seeds = packer.seeds.Take(packer.numBubbles).ToArray();
		Assert.True(seeds.Length > 5);
		for (int i = 0; i < seeds.Length; i++)
			for (int j = i + 1; j < seeds.Length; j++)
				Assert.True((seeds[i].center - seeds[j].center).magnitude > 0.9f * (seeds[i].radius + seeds[j].radius));
	}
}
