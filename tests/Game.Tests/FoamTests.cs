/*
 * Builds small foams from rows or rings of seeds with FoamGenerator and steps them at 60 updates a
 * second. The tests cover colour mixing, wall cuts, matching, collapse, growing a new cell,
 * settling, inner pressure, and binary save and load. After a change, AssertConsistent checks the
 * links between cells, edges and corners, and AssertFinite checks that no corner or body is NaN.
 * Most tests then step on and check again, so a broken link that only shows in later updates still
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;
using C = Foam.Cell.Color;

#pragma warning disable SYSLIB0050

/// The foam rules the play jobs rest on, on foams that FoamGenerator builds from seeds as
/// GameController and UIFoamMaker build them, with the game's default physics.
[Collection("Engine")]
public class FoamTests
{
	const float Step = 1f / 60f;

	/// n seeds of radius 0.5, neighbours 0.9 apart (as in the tutorial levels), in a row or a ring.
	static Foam Build(bool ring, params C[] colors)
	{
		int n = colors.Length;
		// Neighbours on a ring sit a chord 2r·sin(π/n) apart, so this r makes them 0.9 apart:
		// three seeds give r ≈ 0.52, seven give r ≈ 1.04. A row ignores r.
		float r = 0.45f / Mathf.Sin(Mathf.PI / n);
		var seeds = new List<BubbleSeed>();
		for (int i = 0; i < n; i++) {
			float a = 2f * Mathf.PI * i / n;
			var center = ring ? new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)) : new Vector2(0.9f * i, 0);
			seeds.Add(new BubbleSeed(center, 0.5f, colors[i]));
		}
		return new FoamGenerator().build(seeds, new Foam.Physics());
	}

	static void Run(Foam foam, int steps)
	{
		for (int i = 0; i < steps; i++) foam.update(Step);
	}

	/// Every live cell's loop is closed and made of live edges that name it; every edge's
	/// corners are live and list it.
	static void AssertConsistent(Foam foam)
	{
		foreach (var c in foam.cells) {
			Assert.False(c.isDead);
			Assert.True(c.calculateArea() > 0, "cell area");
			for (int i = 0; i < c.edges.Count; i++) {
				var e = c.edges[i];
				Assert.Contains(e, foam.edges);
				Assert.True(e.left == c || e.right == c, "edge names its cell");
				// Each edge's e[c, 1] corner must be the same object as the next edge's e[c, 0],
				// with the last edge wrapping round to the first.
				Assert.Same(e[c, 1], c.edges[(i + 1) % c.edges.Count][c, 0]);
			}
		}
		foreach (var e in foam.edges) {
			Assert.False(e.left.isDead || e.right.isDead, "edge to a dead cell");
			// Foam.outside is a valid neighbour even though it is never in foam.cells.
			Assert.True(e.left == Foam.outside || foam.cells.Contains(e.left));
			Assert.True(e.right == Foam.outside || foam.cells.Contains(e.right));
			Assert.Contains(e.start, foam.vertices);
			Assert.Contains(e.end, foam.vertices);
			Assert.Contains(e, e.start.edges);
			Assert.Contains(e, e.end.edges);
		}
	}

	static void AssertFinite(Foam foam)
	{
		foreach (var v in foam.vertices) Assert.False(float.IsNaN(v.point.x) || float.IsNaN(v.point.y), "NaN corner");
		foreach (var e in foam.edges)
			foreach (var b in e.bodies) Assert.False(float.IsNaN(b.position.x) || float.IsNaN(b.position.y), "NaN body");
	}

	[Theory]
	[InlineData(C.red, C.yellow, C.orange)]
	[InlineData(C.red, C.orange, C.orange)]
	[InlineData(C.red, C.green, C.brown)]
	[InlineData(C.wild, C.blue, C.wild)]
	[InlineData(C.clear, C.purple, C.purple)]
	[InlineData(C.green, C.green, C.green)]
	public void MixColorsFollowsThePaintRulesEitherWayRound(C a, C b, C mix)
	{
		// Both orders are asserted, so mixColors must be symmetric; the rows include a colour with
		// itself, clear giving way to purple, and wild staying wild with blue.
		Assert.Equal(mix, Foam.Cell.mixColors(a, b));
		Assert.Equal(mix, Foam.Cell.mixColors(b, a));
	}

	[Fact]
	public void CuttingAnInnerWallMergesTheCellsIntoTheirMix()
	{
		var foam = Build(false, C.red, C.yellow, C.blue);
		Run(foam, 30);
		var red = foam.cells[0];
		var yellow = foam.cells[1];
		var wall = red.findCommonEdge(yellow);
		Assert.NotNull(wall);
		int count = foam.cells.Count;
		// The sum is taken before the cut; the survivor must carry it to three decimals.
		float pressure = red.pressure + yellow.pressure;

		var survivor = foam.deleteEdge(wall);

		Assert.True(survivor == red || survivor == yellow);
		// Either cell may survive, so the dead one is whichever was not returned.
		var dead = survivor == red ? yellow : red;
		Assert.Equal(C.orange, survivor.colorMixesTo);
		Assert.True(dead.isDead);
		Assert.Same(survivor, dead.findMergedCell());
		Assert.Equal(count - 1, foam.cells.Count);
		Assert.Equal(pressure, survivor.pressure, 3);
		// The merged cell must keep a wall with the blue cell at the row's end.
		Assert.NotNull(survivor.findCommonEdge(foam.cells.Single(c => c.color == C.blue)));
		AssertConsistent(foam);
		Run(foam, 120);
		AssertConsistent(foam);
		AssertFinite(foam);
	}

	[Fact]
	public void CuttingAnOuterWallPopsTheCell()
	{
		var foam = Build(false, C.red, C.yellow, C.blue);
		Run(foam, 30);
		var end = foam.cells[2];
		// Cell 2 ends the row, so it has an outer wall; First throws if it has none.
		var wall = end.edges.First(e => e.isOutside);
		int collapses = 0;
		foam.eventCellCollapse += (c, e) => collapses++;

		// Cutting an outer wall returns Foam.outside, and the popped cell is not reported through
		// eventCellCollapse.
		Assert.Same(Foam.outside, foam.deleteEdge(wall));

		Assert.True(end.isDead);
		Assert.Equal(2, foam.cells.Count);
		Assert.Equal(0, collapses);
		AssertConsistent(foam);
		Run(foam, 120);
		AssertConsistent(foam);
		AssertFinite(foam);
	}

	[Theory]
	[InlineData(new[] { C.red, C.red, C.red }, C.red, 3, 0)]
	[InlineData(new[] { C.red, C.red, C.blue }, C.clear, 0, 0)]
	[InlineData(new[] { C.red, C.wild, C.red }, C.red, 3, 1)]
	[InlineData(new[] { C.blue, C.blue, C.wild, C.red, C.red }, C.blue, 3, 1)]
	public void MatchFindsThreeTouchingCellsOfOneColour(C[] colors, C color, int length, int wilds)
	{
		var match = Foam.Match.Find(Build(false, colors).cells[0]);
		// No match maps to (clear, 0, 0), so one tuple comparison covers every row. Red, red, blue
		// has only two reds; in blue, blue, wild, red, red the wild completes the blue three.
		var found = match == null ? (C.clear, 0, 0) : (match.color, match.length, match.countWilds);
		Assert.Equal((color, length, wilds), found);
	}

	[Fact]
	public void ADeflatingCellCollapsesAndIsReported()
	{
		var foam = Build(true, C.red, C.yellow, C.blue, C.green, C.orange);
		Run(foam, 30);
		var cell = foam.cells[2];
		// A decay rate with the Deflating content should shrink the cell until it collapses.
		cell.pressureDecay = 0.0244f;
		cell.content = Foam.Cell.Content.Deflating;
		Foam.Cell collapsed = null;
		foam.eventCellCollapse += (c, e) => collapsed = c;

		// Stepping stops at the first collapse or after 600 steps (ten seconds); if none comes,
		// collapsed stays null and the assert fails.
		for (int i = 0; i < 600 && collapsed == null; i++) foam.update(Step);

		Assert.Same(cell, collapsed);
		Assert.True(cell.isDead);
		Assert.Equal(4, foam.cells.Count);
		AssertConsistent(foam);
		Run(foam, 120);
		AssertConsistent(foam);
		AssertFinite(foam);
	}

	[Fact]
	public void MakeCellAtGrowsANewCellAtACorner()
	{
		var foam = Build(true, C.red, C.yellow, C.blue);
		Run(foam, 30);
		// In a ring of three, a corner is shared by all three cells; First throws if no such
		// corner forms.
		var corner = foam.vertices.First(v => v.countInsideCells == 3);
		Foam.Cell created = null;
		foam.eventCellCreated += c => created = c;
		var physics = new Foam.Physics();

		// The new cell starts at the default inner pressure.
		var cell = foam.MakeCellAt(corner, physics.pressureInside, C.green, Foam.Cell.Content.Empty);

		Assert.Same(cell, created);
		Assert.Equal(4, foam.cells.Count);
		Assert.Equal(C.green, cell.colorMixesTo);
		AssertConsistent(foam);
		float born = cell.area;
		Run(foam, 120);
		Assert.False(cell.isDead);
		Assert.True(cell.area > born, "the new cell grows");
		AssertConsistent(foam);
		AssertFinite(foam);
	}

	[Fact]
	public void TheFoamSettles()
	{
		var foam = Build(true, C.red, C.yellow, C.blue, C.green, C.orange, C.purple, C.red);
		Run(foam, 300);
		var before = foam.cells.Select(c => c.area).ToArray();
		Run(foam, 60);
		var after = foam.cells.Select(c => c.area).ToArray();

		Assert.Equal(7, foam.cells.Count);
		AssertFinite(foam);
		AssertConsistent(foam);
		// Over the last 60 steps every area must change by less than 1 percent, and the largest
		// cell may be at most 1.5 times the smallest.
		for (int i = 0; i < 7; i++) Assert.InRange(after[i] / before[i], 0.99f, 1.01f);
		Assert.InRange(after.Max() / after.Min(), 1f, 1.5f);
	}

	[Fact]
	public void OnlyACellWithNoOuterWallGetsTheInnerPressure()
	{
		// A bubble ringed by six, all of radius 0.5 and 0.9 apart.
		var seeds = new List<BubbleSeed> { new BubbleSeed(Vector2.zero, 0.5f) };
		for (int i = 0; i < 6; i++) seeds.Add(new BubbleSeed(0.9f * new Vector2(Mathf.Cos(i * Mathf.PI / 3), Mathf.Sin(i * Mathf.PI / 3)), 0.5f));
		var foam = new FoamGenerator().build(seeds, new Foam.Physics());
		// Expected edge pressure: pressureInside·0.5^1.5·15 ≈ 5.30·pressureInside. The unbordered
		// centre cell should have 1.14 times that, and no update is stepped before checking.
		float border = new Foam.Physics().pressureInside * Mathf.Pow(0.5f, 1.5f) * 15f;

		Assert.False(foam.cells[0].hasAnyOutsideEdges);
		Assert.Equal(1.14f * border, foam.cells[0].pressure, 3);
		Assert.All(foam.cells.Skip(1), c => Assert.Equal(border, c.pressure, 3));
	}

	[Fact]
	public void SeedsTooCrowdedToMergeInFivePassesStillBuildEveryCell()
	{
		// Merging stops at its pass limit with a bubble's last wall of no length left for the gap filling.
		var seeds = new[] { (1f, 2.09f, 0.55f), (1.11f, 2.26f, 0.43f), (1.54f, 1.77f, 0.14f), (1.1f, 1.56f, 0.52f), (1.8f, 1.66f, 0.27f), (1.73f, 1.54f, 0.27f) };
		// Each tuple is x, y and radius.
		var foam = new FoamGenerator().build(seeds.Select(s => new BubbleSeed(new Vector2(s.Item1, s.Item2), s.Item3)).ToList(), new Foam.Physics());

		Assert.Equal(6, foam.cells.Count);
		// Every seed must still get a cell with a wall loop, even though merging gave up.
		Assert.All(foam.cells, c => Assert.NotEmpty(c.edges));
	}

	[Fact]
	public void ASavedFoamLoadsWithItsCellsAndTheOutside()
	{
		var foam = Build(true, C.red, C.yellow, C.blue, C.green);
		Run(foam, 60);
		var formatter = new BinaryFormatter();
		var selector = new SurrogateSelector();
		// The formatter writes Vector2 and Vector3 values through these surrogates.
		SerializationSurrogates.ForVector2.AddTo(selector);
		SerializationSurrogates.ForVector3.AddTo(selector);
		formatter.SurrogateSelector = selector;
		var stream = new MemoryStream();
		formatter.Serialize(stream, foam);
		stream.Position = 0;

		var loaded = (Foam)formatter.Deserialize(stream);
		loaded.SetPhysics(new Foam.Physics());

		Assert.Equal(foam.cells.Select(c => c.colorMixesTo), loaded.cells.Select(c => c.colorMixesTo));
		Assert.Equal(foam.cells.Select(c => c.calculateArea()), loaded.cells.Select(c => c.calculateArea()));
		// Loaded outer edges must name Foam.outside itself, so cutting one below still pops a
		// cell.
		Assert.All(loaded.edges.Where(e => e.isOutside), e => Assert.True(e.left == Foam.outside || e.right == Foam.outside));
		AssertConsistent(loaded);
		var outer = loaded.cells[0].edges.First(e => e.isOutside);
		Assert.Same(Foam.outside, loaded.deleteEdge(outer));
		Run(loaded, 120);
		// Four ring cells less the popped one leave three.
		Assert.Equal(3, loaded.cells.Count);
		AssertConsistent(loaded);
		AssertFinite(loaded);
	}
}
