/*
 * Builds two meshes from a Foam and refreshes them each frame: a boundary mesh of thick strokes
 * along every edge, joined at each vertex by corner points, and an interior mesh of triangulated
 * cells. Interior triangles are grouped into one submesh per (content, color, mixin) combination,
 * each with its own material. Awake hands buildBoundary and buildInterior to DynamicMesh
 * instances, and LateUpdate calls Build on each after resolving the color set, scaling the edge
 * radius by camera zoom and refreshing the palette. The animateCellMixing and animateCellHighlight
 * coroutines write texture, color and origin into the shared mixTable entries, and buildInterior
 * pushes those values into the materials. SetFoam must be called before anything is built, and
 * FoamWarpAtlasHelper closes the shared CellWarp atlas render in its own LateUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using VectorExtensions;

/// <summary>
/// This component is a composite of DynamicMesh components; taking the mesh being built by the Foam and
/// choosing renderable meshes, or transforming them or splitting them as needed.
/// </summary>
[DisallowMultipleComponent]
[Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.ArrayBoundsChecks, false)]
[Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.NullChecks, false)]
public class FoamRenderer : MonoBehaviour {
	/// <summary>
	/// Selects which cells get an overlay quad in buildInterior: Mixes draws one for color indices
	/// 4 to 7, Colorblind for 1 to 7, and None draws none.
	/// </summary>
	public enum HelperIcon {
		None = 0,
		Mixes = 1,
		Colorblind = 2,
	}

	/// <summary>
	/// resolveColorSet prefers this field; when it is null, the color set is read from the
	/// GameController on the object named "Game Controller".
	/// </summary>
	[Tooltip("Leave NULL to get the colorset from the scene GameController")]
	public ColorSet defaultColorSet;

	[Header("Edges")]
	[FormerlySerializedAs("boundary")]
	public GameObject boundaryObject;
	public Material[] boundaryMaterials;

	[Header("Interior")]
	[FormerlySerializedAs("interior")]
	public GameObject interiorObject;
	public Material materialHints;
	public HelperIcon helperIcon = HelperIcon.None;

	/// <summary>
	/// Created in Awake only when boundaryObject is assigned, so every use checks it first.
	/// </summary>
	[System.NonSerialized]
	public DynamicMesh boundary;
	
	[System.NonSerialized]
	public DynamicMesh interior;

	/// <summary>
	/// Palette colors multiplied by colorset.albedo, indexed by Foam.Cell.Color and rebuilt every
	/// LateUpdate; CreateMixData reads its base and other colors from here.
	/// </summary>
	Color[] colorCells;
	GameController game;
	ColorSet colorset;
	public string sortingOrder = "Default";

	Foam foam;
	/// <summary>
	/// Multiplies every built vertex as the last step of each builder.
	/// </summary>
	float scaleMesh = 1f;

	CameraZoomRelative zoomer;

	/// <summary>
	/// Half-width of an edge stroke and the simplification tolerance for cell outlines. LateUpdate
	/// multiplies it by zoom only for the duration of the builds.
	/// </summary>
	[Range(0.001f, 0.1f)]
	public float radiusEdge = 0.005f;

	public float revolutionsPerSecond = 0.2f;

	[Range(0.5f, 2f)]
	public float scaleShine = 1.2f;



	/// <summary>
	/// The five warp settings are copied into the CellWarp at the start of every buildInterior
	/// call.
	/// </summary>
	[Range(4, 48)]
	public int warpSlices = 12;

	[Range(0, 1)]
	public float warpAmount = 0.3f;

	[Range(0, 0.999f)]
	public float warpSmoothing = 0.5f;

	[Range(0, 2)]
	public float warpLargeSize = 0.5f;

	/// <summary>
	/// One interior submesh bucket. It gathers triangle indices for every cell sharing a content,
	/// color and mixin this frame, and keeps its material and animation state from frame to frame.
	/// </summary>
	class MixData {
		const int ChunkSize = 768;

		int[] indices;

		public int count;
		public Material material;
		public Color color;
		public Texture texture;
		public Vector2 origin;
		public Vector2 direction = Vector2.right;
		public float rateOfRotation;

		/// <summary>
		/// Only the count is cleared, so the index array, material, texture and colors carry over
		/// into the next frame.
		/// </summary>
		public void Reset() {
			count = 0;
		}

		/// <summary>
		/// Returns 1 for the first cell added to the bucket since Reset and 0 afterward, so summing
		/// the results counts submeshes. Five cells falling into two buckets give 2.
		/// </summary>
		public int Prepare() {
			if (indices == null) {
				indices = new int[ChunkSize];
			}

			int inc;
			if (count == 0) {
				inc = 1;
			} else {
				inc = 0;
			}

			return inc;
		}
		
		/// <summary>
		/// The triangulator writes at offset count, shifts its indices by baseidx (the cell's first
		/// vertex), and may grow the array through the ref.
		/// </summary>
		public void AddTriangles(Triangulator triangulator, int baseidx) {
			count = triangulator.run(ref indices, count, baseidx, ChunkSize);
		}

		/// <summary>
		/// Shrinks the array when more than two chunks are unused. With count 300 and length 2000,
		/// 300 &lt; 464, so it is resized to 1068. The tail is then zero-filled so the whole array
		/// can be handed to the mesh without a separate length.
		/// </summary>
		public int[] GetIndices() {
			if (count < indices.Length - ChunkSize * 2) {
				System.Array.Resize(ref indices, count + ChunkSize);
			}
			// pad any remainder to be all tris at (0,0,0)
			int tail = indices.Length;
			for (int i = count; i < tail; i += 3) {
				indices[i] = 0;
				indices[i + 1] = 0;
				indices[i + 2] = 0;
			}

			return indices;
		}
	}

	/// <summary>
	/// Indexed [content, color, mixin]. It is filled lazily by CreateMixData and emptied, with its
	/// materials destroyed, whenever the color set changes.
	/// </summary>
	MixData[,,] mixTable = new MixData[3, 11, 11]; // content, color, color

	/// <summary>
	/// Maps each edge to its position in foam.edges so the per-vertex pass in buildBoundary can
	/// write that edge's eciData slot.
	/// </summary>
	Dictionary<Foam.Edge, int> dictEdgeToIdx = new Dictionary<Foam.Edge, int>();

	/// <summary>
	/// For each edge, the corner vertices at its start and end. Slot 0 holds the corner shared with
	/// the preceding edge around that vertex, and slot 1 the corner shared with the following edge.
	/// </summary>
	struct EdgeCapIndices {
		public int start0, start1;
		public int end0, end1;
	}

	/// <summary>
	/// Indexed by edge position. It grows to the next power of two when there are more edges than
	/// slots and is never shrunk.
	/// </summary>
	EdgeCapIndices[] eciData = new EdgeCapIndices[128];

	/// <summary>
	/// These three caches are reused and grown by buildBoundary and may be longer than the data
	/// written in a frame; unused index slots are zero-filled.
	/// </summary>
	Vector3[] verticesCache = new Vector3[0];

	Color32[] colorsCache = new Color32[0];

	int[] indicesCache = new int[0];

	/// <summary>
	/// Only used as the initial list capacity in buildAsWireframe.
	/// </summary>
	const int maxDegenerateTris = 512;

	/// <summary>
	/// Renders a collection of Cells to a pair of meshes.
	/// </summary>
	public FoamRenderer() {
	}

	/// <summary>
	/// Associate with a Foam instance, and assign it a optional scale to the mesh.
	/// </summary>
	/// <param name="foam"></param>
	/// <param name="scale"></param>
	public void SetFoam(Foam foam, float scale = 1f) {
		this.foam = foam;
		this.scaleMesh = scale;
	}

	public Foam GetFoam() {
		return foam;
	}

	public ColorSet GetColorSet() {
		if (colorset == null) {
			resolveColorSet();
		}
		return colorset;
	}

	CellWarp warper = new CellWarp();

	/// <summary>
	/// Creates the bucket if needed. The texture becomes _BlendTex in buildInterior, and origin and
	/// direction drive the uv3 values of cells whose two colors differ.
	/// </summary>
	public void SetMixAnim(Foam.Cell.Color c1, Foam.Cell.Color c2, Foam.Cell.Content content, Texture texture, Vector2 origin, Vector2 direction) {
		MixData mix = mixTable[(int)content, (int)c1, (int)c2];
		if (mix == null) {
			mix = CreateMixData(content, (int)c1, (int)c2);
		}
		mix.texture = texture;
		mix.origin = origin;
		mix.direction = direction;
	}

	/// <summary>
	/// Scaled by albedo to match colorCells. buildInterior sends it as _Mix only for buckets whose
	/// two colors differ.
	/// </summary>
	public void SetMixColor(Foam.Cell.Color c1, Foam.Cell.Color c2, Foam.Cell.Content content, Color color) {
		MixData mix = mixTable[(int)content, (int)c1, (int)c2];
		if (mix == null) {
			mix = CreateMixData(content, (int)c1, (int)c2);
		}

		mix.color = color * colorset.albedo;
	}

	void OnEnable() {
		if (boundary) { boundary.enabled = true; }
		if (interior) { interior.enabled = true; }
		// Without a CameraZoomRelative on the main camera, LateUpdate uses a zoom of 1.
		zoomer = Camera.main ? Camera.main.GetComponent<CameraZoomRelative>() : null;
	}

	void OnDisable() {
		if (boundary) { boundary.enabled = false; }
		if (interior) { interior.enabled = false; }
	}

	void Awake() {
		if (boundaryObject) {
			boundary = new DynamicMesh(boundaryObject, sortingOrder, buildBoundary, "Build Foam Boundary");
		}

		if (interiorObject) {
			interior = new DynamicMesh(interiorObject, sortingOrder, buildInterior, "Build Foam Interior");
		}
	}

	int matp_UVMap_TexelSize;
	int matp_RotationUV2;
	int matp_Mix;
	int matp_BlendTex;

	/// <summary>
	/// Property IDs used by buildInterior when it updates bucket materials each frame.
	/// </summary>
	void Start() {
		matp_UVMap_TexelSize = Shader.PropertyToID("_UVMap_TexelSize");
		matp_RotationUV2 = Shader.PropertyToID("_RotationUV2");
		matp_Mix = Shader.PropertyToID("_Mix");
		matp_BlendTex = Shader.PropertyToID("_BlendTex");
	}

	void LateUpdate() {
		if (this.foam == null) {
			return;
		}

		// A different color set makes every cached material stale, since each one baked in colors
		// from the old set; clearing the table destroys them and forces CreateMixData to rebuild them.
		if (resolveColorSet()) {
			for (int a = 0; a < 3; a++) {
				for (int b = 0; b < 11; b++) {
					for (int c = 0; c < 11; c++) {
						if (mixTable[a,b,c] != null) { Destroy(mixTable[a,b,c].material); }
						mixTable[a,b,c] = null;
					}
				}
			}
		}
		if (colorset == null) {
			return;
		}

		// zoomRatio widens or narrows the strokes and the outline tolerance together.
		float zoom = zoomer ? zoomer.zoomRatio : 1f;

		// Saving and restoring keeps the zoom from compounding across frames. For example, 0.005
		// at zoom 2 becomes 0.01 during both builds and goes back to 0.005 afterward.
		var saveRadiusEdge = this.radiusEdge;
		this.radiusEdge *= zoom;

		var colors = colorset.colors;
		var n = colors.Length;
		// Resized to the palette length so CreateMixData can index any palette color.
		System.Array.Resize(ref this.colorCells, n);
		for (int i = 0; i < n; i++) {
			this.colorCells[i] = colors[i] * colorset.albedo;
		}

		if (boundary) {
			this.boundary.Build();
		}

		if (this.interior) {
			this.interior.Build();
		}

		this.radiusEdge = saveRadiusEdge;
	}

	/// <summary>
	/// Returns true when the color set reference changed, including the first resolve from null.
	/// The name lookup repeats only until a GameController is found; after that, game.colorset is
	/// reread on every call, so a change there is detected.
	/// </summary>
	bool resolveColorSet() {
		ColorSet wasColorSet = colorset;

		if (defaultColorSet == null) {
			if (game == null) {
				var go = GameObject.Find("Game Controller");
				if (go != null) {
					game = go.GetComponent<GameController>();
				}

				if (game != null) {
					colorset = game.colorset;
				}
			} else {
				colorset = game.colorset;
			}
		} else {
			colorset = defaultColorSet;
		}		

		return colorset != wasColorSet;
	}

	/// <summary>
	/// Runs in two phases. First the animation frames play over the clip duration. Then, if a remix
	/// applies, the last frame is held while the mix color fades from the midpoint of both colors
	/// to the result color over 0.75 s. Either phase ends early if the cell's color changes or the
	/// cell dies.
	/// </summary>
	public IEnumerator animateCellMixing(Foam.Cell cell, MixAnimation anim, Vector2 at, Vector2 dir, bool useUnscaledTime = false) {
		Foam.Cell.Color colorFrom = cell.color;
		Foam.Cell.Color colorTo = cell.mixin;
		// Nothing to animate when the cell is already its mixin color.
		if (colorFrom == colorTo) {
			yield break;
		}

		Foam.Cell.Color colorMix = Foam.Cell.mixColors(colorFrom, colorTo);

		// A remix applies when the result has an index above 3, is not wild, equals one of the two
		// inputs, the starting color is not black and the incoming color is not clear.
		bool remix = 
			(int)colorMix > 3 && colorMix != Foam.Cell.Color.wild &&
			(colorMix == colorFrom || colorMix == colorTo) && 
			colorFrom != Foam.Cell.Color.black && 
			colorTo != Foam.Cell.Color.clear;

		Color remixBetween = Color.LerpUnclamped (colorset[colorFrom], colorset [colorTo], 0.5f);

		if (remix) {
			this.SetMixColor(colorFrom, colorTo, cell.content, remixBetween);
		}

		float timeStart = useUnscaledTime ? Time.unscaledTime : Time.time;
		float frameRate = anim.frameRate;
		// Time to reach the last frame. For example, 13 frames at 24 fps gives 12/24 = 0.5 s.
		float duration = (anim.Length-1) / frameRate;
		bool abort = false;

		while (!abort) {
			float timeNow = useUnscaledTime ? Time.unscaledTime : Time.time;
			if (timeNow >= timeStart + duration) {
				break;
			}
			// Clamping to 0.999 keeps the index below Length-1. With 13 frames the largest index
			// is floor(0.999 * 12) = 11, so the last frame appears only in the remix phase.
			float fract = Mathf.Clamp((timeNow - timeStart) / duration, 0, 0.999f);
			Texture frame = anim [ Mathf.FloorToInt (fract * duration * frameRate) ];

			this.SetMixAnim(colorFrom, colorTo, cell.content, frame, at, dir);
			yield return 0;

			// Checked after the yield, so a frame is always shown before the cell's state is
			// tested.
			abort = colorFrom != cell.color || cell.isDead;
		}

		// CONTINUE DRAWING WITH THE REMIX BETWEEN COLORS, THEN LERP TO TO REMIXED
		float timeToFadeRemix = 0.75f;

		timeStart = useUnscaledTime ? Time.unscaledTime : Time.time;
		Color remixTarget = colorset[colorMix];

		// Skipped entirely when there is no remix or the first phase aborted. This phase also
		// stops if the mixin changes.
		while (remix && !abort) {
			float timeNow = useUnscaledTime ? Time.unscaledTime : Time.time;
			if (timeNow >= timeStart + timeToFadeRemix) {
				break;
			}
			float fract = (timeNow - timeStart) / timeToFadeRemix;

			this.SetMixAnim(colorFrom, colorTo, cell.content, anim[anim.Length-1], at, dir);
			this.SetMixColor (colorFrom, colorTo, cell.content, Color.LerpUnclamped (remixBetween, remixTarget, fract));

			yield return null;

			abort = colorFrom != cell.color || colorTo != cell.mixin || cell.isDead;
		}

		// This runs whether or not a phase aborted, but the color is set only when the cell still
		// says it mixes to the computed result.
		if (colorMix == cell.colorMixesTo) {
			cell.SetColor (colorMix);
		}
	}

	/// <summary>
	/// Stops any running blend, sets the mixin to highlight, and stretches the pattern's x scale
	/// from 1 to 5 over the duration, centered on the cell. The base color is restored only if
	/// neither color nor mixin was changed by something else.
	/// </summary>
	public IEnumerator animateCellHighlight(Foam.Cell cell, Texture pattern, float duration) {
		cell.stopBlend();
		Foam.Cell.Color colorBase = cell.color;
		Foam.Cell.Color colorNew = Foam.Cell.Color.highlight;
		cell.mixin = colorNew;
		float timeStart = Time.time;

		while (Time.time < timeStart + duration) {
			float fract = ((Time.time - timeStart) / duration);
			Vector2 scale = new Vector2(Mathf.Lerp(1, 5, fract), 0);
			this.SetMixAnim(colorBase, colorNew, cell.content, pattern, cell.calculateCenter(), scale);
			yield return 0;
			if (cell.color != colorBase || cell.mixin != colorNew) {
				break;
			}
		}

		if (cell.color == colorBase && cell.mixin == colorNew) {
			cell.SetColor(colorBase);
		}
	}

	/// <summary>
	/// Black on either side marks the edge as disabled; otherwise the color depends on whether the
	/// edge lies on the outside.
	/// </summary>
	Color32 getEdgeColor(Foam.Edge e) {
		if (e.left.color == Foam.Cell.Color.black || e.right.color == Foam.Cell.Color.black) {
			return colorset.colorEdgeDisabled;
		}
		return e.isOutside ? colorset.colorEdgeOutside : colorset.colorEdgeInside;
	}

	/// <summary>
	/// Runs in two passes. The first pass places two coincident corner vertices for each
	/// consecutive pair of edges at every vertex and records them in eciData. The second pass
	/// builds each edge's arc, widens it into two rails, and stitches the rail ends to those corner
	/// vertices. Corner vertices occupy [0, vc), and edge vertices follow.
	/// </summary>
	Material[] buildBoundary(Mesh mesh) {
		float arcAngle;
		float arcOffset;
		Vector2 arcDir;

		// first do a pass over every edge to set up a lookup table for stored
		// per-edge data
		dictEdgeToIdx.Clear();
		int numEdges = foam.edges.Count;
		for (int ie = 0; ie < numEdges; ie++) {
			dictEdgeToIdx[foam.edges[ie]] = ie;
		}
		if (numEdges > eciData.Length) {
			eciData = new EdgeCapIndices[Mathf.NextPowerOfTwo(numEdges)];
		}

		Vector3[] verts = verticesCache;
		Color32[] colors = colorsCache;

		int vc = 0;
		int numVertices = foam.vertices.Count;

		// for each corner, collect all edges hitting that corner
		// and build their cap-corner vertices

		for (int iv = 0; iv < numVertices; iv++) {
			Foam.Vertex v = foam.vertices[iv];

			numEdges = v.edges.Count;
			if (numEdges == 0) {
				continue;
			}

			// Each consecutive pair of edges produces two vertices, one colored for each edge.
			int numEdgeVerts = numEdges * 2;

			if (vc + numEdgeVerts > colors.Length) {
				int newSize = Mathf.NextPowerOfTwo(vc + numEdgeVerts);
				System.Array.Resize(ref colors, newSize);
				System.Array.Resize(ref verts, newSize);
			}

			// Starting from the last edge makes the pairs wrap around: edges [A,B,C] give (C,A),
			// (A,B) and (B,C).
			Foam.Edge prevEdge = v.edges[numEdges - 1];
			int iPrevEdge;
			dictEdgeToIdx.TryGetValue(prevEdge, out iPrevEdge);
			for (int ie = 0; ie < numEdges; ie++) {
				// for each consecutive pair of edges, add two pairs of edge-normal vertices

				Foam.Edge nextEdge = v.edges[ie];
				int iNextEdge;
				dictEdgeToIdx.TryGetValue(nextEdge, out iNextEdge);

				if (prevEdge.start == v) {
					eciData[iPrevEdge].start1 = vc;
				} else {
					eciData[iPrevEdge].end1 = vc;
				}
				if (nextEdge.start == v) {
					eciData[iNextEdge].start0 = vc + 1;
				} else {
					eciData[iNextEdge].end0 = vc + 1;
				}

				// The neighbor edge with the shorter first segment supplies the direction and the
				// distance. That direction is then rotated by half the corner angle, with the sign
				// set by which edge was chosen.
				Vector2 e0 = prevEdge.getPointByIndex(v, 1) - v.point;
				float d0 = e0.sqrMagnitude;
				Vector2 e1 = nextEdge.getPointByIndex(v, 1) - v.point;
				float d1 = e1.sqrMagnitude;
				float dist;
				if (d0 < d1) {
					dist = Mathf.Sqrt(d0);
					arcDir = e0;
					arcOffset = -0.5f;
				} else {
					dist = Mathf.Sqrt(d1);
					arcDir = e1;
					arcOffset = 0.5f;
				}
				arcDir *= (1f / dist);

				// after selecting the arc direction, determine the figure eight
				// dimensions of the corner point

				// arc is the angle of the corner between the two edges involved
				arcAngle = v.calculateAngle(prevEdge, nextEdge);
				arcDir = arcDir.Rotate(arcOffset * arcAngle);

				// Pushes sharp corners outward. An angle of π gives x = 0, so the point sits at
				// radiusEdge. An angle of π/2 gives x = 0.5, so the point sits at radiusEdge +
				// dist/2. Angles outside [π/2, π] clamp to these ends.
				float x = 0.5f * (Mathf.Clamp((Mathf.PI / arcAngle), 1f, 2f) - 1f);
				Vector2 p = v.point + arcDir * (radiusEdge + (dist * x));

				// The two vertices share a position but carry different colors, so each edge's cap
				// takes its own color.
				verts[vc] = p;
				colors[vc] = getEdgeColor(prevEdge);
				vc++;

				verts[vc] = p;
				colors[vc] = getEdgeColor(nextEdge);
				vc++;

				prevEdge = nextEdge;
				iPrevEdge = iNextEdge;
			}
		}

		// now build the actual edges, with arcs and connections to other vertices

		// inserted after the vertices that are used to cap the ends of the edges
		int vi = vc;

		int ii = vc;
		int qualityForArc;

		int qxshift;
		// At quality levels below 2 with more than 10 cells, arcs are sampled at half density.
		if (QualitySettings.GetQualityLevel() < 2 && foam.cells.Count > 10) {
			qualityForArc = 2;
			qxshift = 1;
		} else {
			qualityForArc = 1;
			qxshift = 0;
		}

		numEdges = foam.edges.Count;

		int[] indices = this.indicesCache;
		int ix = 0;

		for (int ie = 0; ie < numEdges; ie++) {
			Foam.Edge e = foam.edges[ie];

			int msv = vi;
			// Addition binds tighter than the shift. Seven bodies give 7 at full quality and
			// (7+1)>>1 = 4 at low quality.
			int numEdgeVertices = (e.countBodies + qualityForArc - 1 >> qxshift);
			// The edge's span holds these arc points from msv, including both endpoints, followed
			// by numEdgeVertices mirrored rail vertices starting at vii.
			int numVerticesPerEdge = numEdgeVertices + 2;

			int vii = vi + numVerticesPerEdge;

			if (vii + numEdgeVertices > verts.Length) {
				int newSize = Mathf.NextPowerOfTwo(vii + numEdgeVertices);
				System.Array.Resize(ref verts, newSize);
				System.Array.Resize(ref colors, newSize);
			}

			e.calculateArc(verts, vi, qualityForArc);

			vi += numVerticesPerEdge;

			// Reserves at least what is written below: nine indices at each end and six for each
			// inner segment.
			int numIndicesPerEdge = 18 + 6 * numEdgeVertices;

			int iie = ix + numIndicesPerEdge;
			if (iie > indices.Length) {
				System.Array.Resize(ref indices, iie + 768);
			}

			// first the triangle that covers both caps
			indices[ix] = msv;
			indices[ix + 1] = eciData[ie].start0;
			indices[ix + 2] = msv + 1;
			indices[ix + 3] = msv;
			indices[ix + 4] = vii;
			indices[ix + 5] = eciData[ie].start1;
			ix += 6;

			indices[ix] = msv;
			indices[ix + 1] = msv + 1;
			indices[ix + 2] = vii;
			ix += 3;

			Vector2 dir = (Vector2)verts[msv + 1] - (Vector2)verts[msv];

			// Each inner arc point is offset perpendicular to the sum of its incoming and outgoing
			// segments. One copy replaces the arc point to form one rail, and the other is
			// appended at vi to form the opposite rail. A quad links each point to the next.
			for (int i = 1; i <= numEdgeVertices; i++) {
				Vector2 a0 = verts[msv + i - 0];
				Vector2 a1 = verts[msv + i + 1] - (Vector3)a0;
				Vector2 arcDir0 = dir + a1;
				arcDir0 = arcDir0.Perpendicular().normalized * (radiusEdge);

				if (i < numEdgeVertices) {
					indices[ix] = msv + (i) - 0;
					indices[ix + 1] = msv + (i) + 1;
					indices[ix + 2] = vi + 1;
					indices[ix + 3] = msv + (i) - 0;
					indices[ix + 4] = vi + 1;
					indices[ix + 5] = vi;
					ix += 6;
				}

				verts[msv + i - 0] = (Vector3)(a0 + arcDir0);
				verts[vi++] = (Vector3)(a0 - arcDir0);

				dir = a1;
			}

			// End cap: closes the last rail segment and joins both rails to the edge's end-corner
			// vertices.
			indices[ix] = msv + numEdgeVertices - 0;
			indices[ix + 1] = msv + numEdgeVertices + 1;
			indices[ix + 2] = msv + numVerticesPerEdge + numEdgeVertices - 1;
			ix += 3;

			indices[ix] = msv + numEdgeVertices - 0;
			indices[ix + 1] = eciData[ie].end1;
			indices[ix + 2] = msv + numEdgeVertices + 1;
			indices[ix + 3] = msv + numVerticesPerEdge + numEdgeVertices - 1;
			indices[ix + 4] = msv + numEdgeVertices + 1;
			indices[ix + 5] = eciData[ie].end0;
			ix += 6;

			Color32 color = getEdgeColor(e);
			// Matches vi's advance for this edge, so the colors stay aligned with the vertices.
			int cnt = numEdgeVertices + numVerticesPerEdge;
			while (cnt-- > 0) {
				colors[ii++] = color;
			}
		}

		// Only the vertices written this frame are scaled; the unused tail stays as it was.
		if (this.scaleMesh != 1) {
			for (int i = 0; i < vi; i++) {
				verts[i] = verts[i] * this.scaleMesh;
			}
		}

		// The whole cache arrays are assigned, including any unused tail.
		mesh.vertices = verts;
		mesh.colors32 = colors;


		// Trims when more than two 768-index chunks are unused, the same rule MixData.GetIndices
		// uses.
		if (ix < (indices.Length - 1536)) {
			System.Array.Resize(ref indices, ix + 768);
		}

		// pad any remainder to be all tris at (0,0,0)
		int tail = indices.Length;
		for (int i = ix; i < tail; i += 3) {
			indices[i] = 0;
			indices[i + 1] = 0;
			indices[i + 2] = 0;
		}

		mesh.SetIndices(indices, MeshTopology.Triangles, 0);

		// Arrays grown this frame are kept for reuse in the next build.
		verticesCache = verts;
		colorsCache = colors;
		this.indicesCache = indices;

		return boundaryMaterials;
	}

	/// <summary>
	/// Registers the bucket in mixTable before building its material. The material is a copy of the
	/// shared one, with _Base set to the c1 color and _UVMap set to the current warp atlas.
	/// Rotation and the blend keyword depend on which of the two colors is white and what they mix
	/// to. Reset runs on both new and existing buckets.
	/// </summary>
	MixData CreateMixData(Foam.Cell.Content cx, int c1, int c2) {
		int c = (int)cx;
		MixData md = mixTable[c, c1, c2];

		if (md == null) {
			md = new MixData();
			mixTable[c, c1, c2] = md;

			int none = (int)Foam.Cell.Color.white;
			
			int result = (int)Foam.Cell.mixColors((Foam.Cell.Color)c1, (Foam.Cell.Color)c2);
			
			Material shared = materialFromMix(cx, c1, c2);

			md.material = new Material(shared);
			md.material.SetColor("_Base", colorCells[c1]);
			md.material.SetTexture("_UVMap", this.warpAtlas);

			// The deflating bubble spins backward at -10. Otherwise, a white side gives a rate of
			// 5 for Deflating content and 1 for other content, and turns on the base texture.
			if (shared == colorset.bubbleDeflating) {
				md.rateOfRotation = -10f;
			} else if (c1 == none || c2 == none) {
				md.rateOfRotation = (cx == Foam.Cell.Content.Deflating) ? 5f : 1f;
				md.material.EnableKeyword("USE_BASE_TEXTURE");
			}

			if (c1 != c2) {
				if (c1 == none) {
					md.material.SetColor("_Other", colorCells[c2]);
					if (result == none) {
						md.material.EnableKeyword("BLEND_TO_BASE");
					} else {
						md.material.EnableKeyword("BLEND_TO_OTHER");
					}
				} else if (c2 == none) {
					md.material.SetColor("_Other", colorCells[c1]);
					if (result == none) {
						md.material.EnableKeyword("BLEND_TO_BASE_REV");
					} else {
						md.material.EnableKeyword("BLEND_TO_OTHER_REV");
					}
				} else {
					// When neither color is white and the two differ, the bucket's mix color
					// starts as the palette color of their mix result.
					md.color = colorCells[result];
					md.material.EnableKeyword("BLEND_TO_MIX");
					md.material.SetColor("_Other", colorCells[c2]);
					md.material.SetColor(matp_Mix, md.color);
				}
			}
		}

		md.Reset();
		return md;
	}

	/// <summary>
	/// Chooses the shared material, with checks applied in order. If neither color is white and
	/// there is content, it returns the ticket or deflating bubble. If both colors are black, it
	/// returns the empty bubble. If both have index 9, it returns the shadow bubble. Anything else
	/// gets the normal bubble.
	/// </summary>
	Material materialFromMix(Foam.Cell.Content cx, int c1, int c2) {
		int mix = (int)Foam.Cell.Color.white;
		int none = (int)Foam.Cell.Color.black;

		if (c1 != mix && c2 != mix && cx != Foam.Cell.Content.None) {
			return (cx == Foam.Cell.Content.Ticket) ? colorset.bubbleTicket : colorset.bubbleDeflating;
		} else if (c1 == none && c2 == none) {
			return colorset.bubbleEmpty;
		} else if (c1 == 9 && c2 == 9) {
			return colorset.bubbleShadow;
		}

		return colorset.bubbleNormal;
	}

	/// <summary>
	/// Returned by warper.BeginRender at the start of each buildInterior and given to materials as
	/// they are created.
	/// </summary>
	Texture2D warpAtlas;

	/// <summary>
	/// Per cell, x and y hold the warp center and z holds 0.2 × (width + height), which sizes the
	/// hint quads.
	/// </summary>
	Vector3[] centers = new Vector3[64];

	Vector3[] vertsInterior = new Vector3[512];
	Vector2[] uv1Interior = new Vector2[512];
	Vector2[] uv2Interior = new Vector2[512];
	Vector2[] uv3Interior = new Vector2[512];

	/// <summary>
	/// Indexed by submesh count, so one Material array per count is reused across frames and its
	/// contents are overwritten each build.
	/// </summary>
	Material[][] materialsCache = new Material[121][];

	Triangulator triangulator = new Triangulator();
	Vector2[] pointsInCell = new Vector2[512];
	int[] segmentsInCell = new int[64];

	/// <summary>
	/// Configures the warper, resets all buckets, then triangulates each cell into the shared
	/// vertex arrays, adds its triangles to its bucket and computes its UVs. Optional hint quads
	/// are appended after all cells. Finally, each non-empty bucket becomes one submesh in table
	/// order, with hints last.
	/// </summary>
	Material[] buildInterior(Mesh mesh) {
		int numCells = foam.cells.Count;

		warper.numSlices = warpSlices;
		warper.amount = warpAmount;
		warper.smoothing = warpSmoothing;
		warper.scaleFinal = 1f / scaleShine;
		warper.thresholdLarge = warpLargeSize;
		warpAtlas = warper.BeginRender(true);

		// Resetting here means buckets that get no cells this frame keep a count of 0 and are
		// skipped below.
		for (int c = 0; c < 3; c++) { // all at base index (no offset)
			for (int a = 0; a < 11; a++) {
				for (int b = 0; b < 11; b++) {
					MixData md = mixTable [c, a, b];
					if (md != null) {
						md.Reset();
					}
				}
			}		
		}

		Vector3[] verts = this.vertsInterior;
		Vector2[] uv1 = this.uv1Interior;
		Vector2[] uv2 = this.uv2Interior;
		Vector2[] uv3 = this.uv3Interior;

		// Grows to the next power of two at or above the cell count and never shrinks.
		System.Array.Resize(ref centers, Mathf.Max(centers.Length, Mathf.NextPowerOfTwo(numCells)));

		int i = 0;
		int id = 0;

		int vc = 0;

		for (int ic = 0; ic < numCells; ic++) {
			Foam.Cell cell = foam.cells [ic];

			// i marks this cell's first vertex; the cell's triangles and UVs cover [i, vc).
			i = vc;

			int c1 = (int)cell.color;
			int c2 = (int)cell.mixin;
			int mx = (int)cell.content;

			MixData md = mixTable[mx, c1, c2];
			if (md == null) {
				md = CreateMixData(cell.content, c1, c2);
			}

			id += md.Prepare();

			int qc = cell.copyClockwisePointsTo(this.pointsInCell, this.segmentsInCell);

			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;

			for (int iv = 1; iv < qc; iv++) {
				float x = this.pointsInCell[iv].x;
				float y = this.pointsInCell[iv].y;
				
				if (x < minX) {
					minX = x; 
				}
				if (x > maxX) {
					maxX = x; 
				}
				if (y < minY) {
					minY = y; 
				}
				if (y > maxY) { 
					maxY = y; 
				}
			}

			// The outline is simplified with radiusEdge, already zoom-scaled, as its tolerance.
			this.triangulator.buildDouglasPeucker(this.pointsInCell, qc, this.segmentsInCell, radiusEdge);

			// May reallocate verts through the ref, which is why the uv arrays are resized to
			// match below.
			vc = this.triangulator.copyVerticesTo(ref verts, vc);

			md.AddTriangles(this.triangulator, i);

			warper.SetBounds(minX, minY, maxX, maxY);
			Vector2 centerXY = warper.Center;
			centers [ic] = new Vector3(
				centerXY.x,
				centerXY.y,
				0.2f * (warper.Bounds.width + warper.Bounds.height)
			);

			warper.PreparePoints(this.pointsInCell, qc);
			warper.calculateWarp(cell, this.pointsInCell, qc);
			warper.buildMap(cell);

			if (verts.Length != uv1.Length) {
				System.Array.Resize(ref uv1, verts.Length);
				System.Array.Resize(ref uv2, verts.Length);
				System.Array.Resize(ref uv3, verts.Length);
			}

			// Ticket cells pass their bounds aspect ratio, for example 2 for a cell twice as wide
			// as tall.
			float width = 1;
			if (cell.content == Foam.Cell.Content.Ticket) {
				width = warper.Bounds.width / warper.Bounds.height;
			}

			warper.EndCellAndOutputUVs(verts, uv1, uv2, i, vc, width);

			if (c1 != c2) {
				// Only cells with two different colors get uv3, taken from the bucket's mix origin
				// and direction.
				warper.buildFromMix(md.origin, md.direction, verts, uv3, i, vc);
			}
		}

		// With a shared atlas, EndRender is skipped here; CellWarp.EndRenderShared, which
		// FoamWarpAtlasHelper calls, is the shared counterpart.
		if (!warper.IsUsingSharedAtlas) {
			warper.EndRender();
		}

		int[] aHints = null;

		if (this.helperIcon != HelperIcon.None) {

			// Worst case is one quad, six indices, for every cell; the array is trimmed afterward.
			aHints = new int[numCells * 6];

			var vii = 0;
			var uvw = 0.05f;

			var vtail = vc;

			for (int ic = 0; ic < numCells; ic++) {
				var cell = foam.cells[ic];
				var color = (int)cell.color;
				if (color >= 8) { continue; }
				if (this.helperIcon == HelperIcon.Mixes && color < 4) { continue; }
				if (this.helperIcon == HelperIcon.Colorblind && color < 1) { continue; }

				// Two triangles per quad, using the four vertices written just below at vtail.
				aHints[vii + 0] = vtail + 0;
				aHints[vii + 1] = vtail + 2;
				aHints[vii + 2] = vtail + 1;
				aHints[vii + 3] = vtail + 3;
				aHints[vii + 4] = vtail + 2;
				aHints[vii + 5] = vtail + 0;
				vii += 6;

				if (vtail + 4 > verts.Length) {
					int newSize = vtail + 256;
					System.Array.Resize(ref verts, newSize);
					System.Array.Resize(ref uv1, newSize);
					System.Array.Resize(ref uv2, newSize);
					System.Array.Resize(ref uv3, newSize);
				}

				Vector3 size = centers[ic];
				// The half-size is capped at 0.1. For example, z = 0.06 gives a quad 0.12 wide.
				float clamp = Mathf.Min( 0.1f, size.z );
				verts[vtail + 0] = new Vector3(size.x - clamp, size.y - clamp, uvw);
				verts[vtail + 1] = new Vector3(size.x + clamp, size.y - clamp, uvw);
				verts[vtail + 2] = new Vector3(size.x + clamp, size.y + clamp, uvw);
				verts[vtail + 3] = new Vector3(size.x - clamp, size.y + clamp, uvw);

				// Picks a quarter-sized tile of the hint texture. Mixes uses column color-4 in row
				// 0.5. Colorblind uses column color&3 in row 0.25 for colors 1 to 3 and row 0 for
				// colors 4 to 7. For example, color 6 in Colorblind mode gives u 0.5, v 0.
				float u = 0.25f * (this.helperIcon == HelperIcon.Mixes ? color - 4 : color & 3);
				float v = 0.5f - 0.25f * (this.helperIcon == HelperIcon.Mixes ? 0 : (1+(color >> 2)));

				uv1[vtail + 0] = new Vector2(u, v);
				uv1[vtail + 1] = new Vector2(u + 0.25f, v);
				uv1[vtail + 2] = new Vector2(u + 0.25f, v + 0.25f);
				uv1[vtail + 3] = new Vector2(u, v + 0.25f);

				vtail += 4;
			}

			// The hint submesh is counted only when at least one quad was written.
			if (vii > 0) {
				System.Array.Resize(ref aHints, vii);
				id++;
			} else {
				aHints = null;
			}

			vc = vtail;
		}

		if (scaleMesh != 1f) {
			for (i = 0; i < vc; i++) {
				verts[i] = verts[i] * scaleMesh;
			}
		}

		mesh.vertices = verts;
		mesh.uv = uv1;
		mesh.uv2 = uv2;
		mesh.uv3 = uv3;

		var texelSize = warper.computeShaderMetrics();

		int cs = 0;
		
		// id equals the number of buckets that received a cell, plus one if there are hints.
		mesh.subMeshCount = id;
		Material[] materials;
		if (materialsCache [id] != null) {
			materials = materialsCache [id];
		} else {
			materials = materialsCache [id] = new Material[id];
		}

		for (int c = 0; c < 3; c++) {
			for (int a = 0; a < 11; a++) {
				for (int b = 0; b < 11; b++) {
					MixData md = mixTable [c, a, b];
					if (md != null && md.count > 0) {
						mesh.SetIndices (md.GetIndices (), MeshTopology.Triangles, cs);
						var m = md.material;
						materials [cs++] = m;
						m.SetVector (this.matp_UVMap_TexelSize, texelSize);
						if (a != b) {
							m.SetColor (this.matp_Mix, md.color);
							if (md.texture != null) {
								m.SetTexture (this.matp_BlendTex, md.texture);
							}
						}

						// The angle is 2π × time × revolutionsPerSecond × rate. With rate 1, 0.2
						// revolutions per second and time 2.5 s, this is π, giving the matrix (-1,
						// 0, 0, -1).
						if (md.rateOfRotation != 0) {
							float radians = 2f * Mathf.PI * Time.time * this.revolutionsPerSecond * md.rateOfRotation;

							float cos = Mathf.Cos (radians);
							float sin = Mathf.Sin (radians);

							Vector4 mixRotation = new Vector4 (cos, -sin, sin, cos);
							m.SetVector (matp_RotationUV2, mixRotation);
						}
					}
				}
			}		
		}

		// Hints always take the last submesh index, using materialHints.
		if (aHints != null) {
			mesh.SetIndices(aHints, MeshTopology.Triangles, cs);
			materials[cs] = materialHints;
		}

		this.vertsInterior = verts;
		this.uv1Interior = uv1;
		this.uv2Interior = uv2;
		this.uv3Interior = uv3;

		return materials;
	}

	/// <summary>
	/// Alternative builder that draws each edge's arc at full density as line segments colored by
	/// getEdgeColor. For example, an edge with 3 bodies gives 5 points and 4 segments. The point
	/// array is trimmed to the used length, and no materials are returned.
	/// </summary>
	Material[] buildAsWireframe(Mesh mesh) {
		Vector3[] points = new Vector3[4192];
		List<int> indicesList = new List<int>(maxDegenerateTris);
		List<Color32> colorsList = new List<Color32>(maxDegenerateTris);

		int vc = 0;

		// draw all arcs as wireframes
		foreach (Foam.Edge e in foam.edges) {
			int phv = vc;
			int vertsPerEdge = e.countBodies + 2;

			if (phv + vertsPerEdge > points.Length) {
				// Grows to exactly the size this edge needs.
				System.Array.Resize(ref points, phv + vertsPerEdge);
			}

			e.calculateArc(points, vc, 1);

			vc += vertsPerEdge;

			Color32 color = getEdgeColor(e);

			for (int iiv = 0; iiv < vertsPerEdge; iiv++) {
				colorsList.Add(color);
			}

			for (int ii = 1; ii < vertsPerEdge; ii++) {
				indicesList.Add(phv + ii - 1);
				indicesList.Add(phv + ii);
			}
		}

		if (this.scaleMesh != 1) {
			for (int i = 0; i < vc; i++) {
				points[i] = points[i] * this.scaleMesh;
			}
		}

		System.Array.Resize(ref points, vc);
		mesh.vertices = points;
		mesh.SetColors(colorsList);
		mesh.SetIndices(indicesList.ToArray(), MeshTopology.Lines, 0);

		return null;
	}
}

/// <summary>
/// Calls CellWarp.EndRenderShared once per frame from its own LateUpdate.
/// </summary>
public class FoamWarpAtlasHelper: MonoBehaviour {
	void LateUpdate() {
		CellWarp.EndRenderShared();
	}
}
