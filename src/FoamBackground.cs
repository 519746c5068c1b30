/*
 * Renders a foam's cells once into a texture and, when a sprite renderer is found, shows that
 * texture as a sprite. generate creates a temporary mesh object on layer 30 from buildMesh, which
 * flat-colors each cell from a Perlin-sampled gradient plus random noise and triangulates its
 * outline. A temporary orthographic camera, with an optional blur, renders only that layer into a
 * screen-sized render texture. The pixels are copied into a Texture2D before the temporary objects
 * are destroyed.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Unity.IL2CPP.CompilerServices;

[Il2CppSetOption(Option.NullChecks, false)]
[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
public class FoamBackground : MonoBehaviour
{
    [Tooltip("If no SpriteRenderer is set, the script will look for a SpriteRenderer component on this object.")]
    public SpriteRenderer target;
    public Material material;
    public Color colorBackground;
    public Gradient gradient;
    [Tooltip("0 seed means randomize with no seed")]
    public int randomSeed;
    [Range(0, 2), Tooltip("1 = 2x, 2 = 4x")]
    public int antialiasing;
    [Range(0, 2)]
    public int downsampling;
    [Range(0,10), Tooltip("0 will disable the blur effect completely")]
    public float blurSize;
    [Range(0, 1)]
    public float gradientNoise = 0.08f;
    public Color colorNoise = new Color(0.04f, 0.04f, 0.04f);
    public Vector2 perlinScale = new Vector2(0.1f, 0.1f);

    /// <summary>
    /// width and height are world units that set the camera's view. The returned texture's pixel
    /// size comes from the screen size shifted by downsampling.
    /// </summary>
    public Texture2D generate(Foam foam, float width, float height){
        var mesh_obj = new GameObject ("mesh", typeof (MeshFilter), typeof (MeshRenderer));
        mesh_obj.transform.SetParent (transform, false);
        mesh_obj.layer = 30;
        var mf = mesh_obj.GetComponent<MeshFilter> ();
        // A positive seed seeds Unity's global random and then increments the field, so repeated
        // calls differ but stay reproducible, e.g. seed 5 then 6. Zero or negative leaves the
        // random state as it is.
        if (randomSeed > 0) {
            UnityEngine.Random.InitState (randomSeed++);
        }
        var mesh = buildMesh (foam);
        mf.mesh = mesh;
        var mr = mesh_obj.GetComponent<MeshRenderer> ();
        mr.material = material;
        mr.receiveShadows = false;
        mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        var cam_obj = new GameObject ("camera", typeof(Camera), typeof(BlurOptimized));
        cam_obj.transform.SetParent (transform, false);
        cam_obj.transform.localPosition = new Vector3 (0f, 0f, -10f);
        var cam = cam_obj.GetComponent<Camera> ();
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = colorBackground;
        // Only bit 30 is set, so the camera sees just the mesh object moved to that layer and
        // nothing else in the scene.
        cam.cullingMask = 1 << mesh_obj.layer;
        cam.aspect = width / height;
        cam.orthographic = true;
        // orthographicSize is half the vertical view, so the view spans height units vertically
        // and width units through aspect, e.g. 16 by 9 gives aspect 1.78 and size 4.5.
        cam.orthographicSize = 0.5f * height;
        var effect = cam_obj.GetComponent<BlurOptimized> ();
        // A blurSize of zero turns the image effect off instead of running a zero-width blur.
        effect.enabled = blurSize > 0f;
        effect.downsample = 1;
        effect.blurSize = blurSize;
        effect.blurIterations = 2;
        effect.blurShader = Shader.Find ("Hidden/FastBlur");

        // Each downsampling step halves the size, e.g. 1920x1080 with downsampling 1 gives
        // 960x540.
        int width2 = Screen.width >> downsampling;
        int height2 = Screen.height >> downsampling;
        var tex = new RenderTexture (width2, height2, 0, RenderTextureFormat.ARGB32);
        // Maps the 0 to 2 setting to 1, 2 or 4 samples.
        tex.antiAliasing = 1 << antialiasing;
        tex.anisoLevel = 0;
        cam.targetTexture = tex;

        cam.Render ();

        // ReadPixels reads from RenderTexture.active, so the camera's texture is made active and
        // the previous one is restored afterwards.
        var holdActive = RenderTexture.active;
        RenderTexture.active = cam.targetTexture;
        var dst = new Texture2D (width2, height2, TextureFormat.RGB24, false);
        dst.anisoLevel = 0;
        dst.ReadPixels (new Rect (0f, 0f, width2, height2), 0, 0);
        dst.Apply ();
        RenderTexture.active = holdActive;
        cam.targetTexture = null;
        Destroy (tex);
        Destroy (mesh_obj);
        Destroy (cam_obj);
        Destroy (mesh);

        var target = this.target ? this.target : GetComponent<SpriteRenderer> ();
        if (target) {
            // With this scale, the sprite is exactly as tall as the main camera's view, e.g. 540
            // pixels with orthographic size 5 gives 54 pixels per unit and 10 units.
            float pixelsPerUnit = 0.5f * dst.height / Camera.main.orthographicSize;
            var sprite = Sprite.Create (dst, new Rect (0f, 0f, dst.width, dst.height),
                                       0.5f * Vector2.one, pixelsPerUnit, 0, SpriteMeshType.FullRect);
            sprite.name = "procedural_foam";
            target.sprite = sprite;
        }
        return dst;
    }

    /// <summary>
    /// Appends every cell's triangulated polygon to shared buffers and returns one mesh. Vertex and
    /// color arrays grow to powers of two when needed and are trimmed to the used length at the
    /// end.
    /// </summary>
    private Mesh buildMesh(Foam foam){
        var mesh = new Mesh ();
        var vertices = new Vector3[4096];
        var colors = new Color32[4096];
        var triangles = new int[1024];
        var points = new Vector2[512];

        int tnum = 0;
        int vnum = 0;
        float colorNoiseR = colorNoise.r;
        float colorNoiseG = colorNoise.g;
        float colorNoiseB = colorNoise.b;

        var colorTemp = new Color32 (255, 0, 255, 255);
        // A random Perlin origin makes each generation sample a different region of noise.
        float x0 = UnityEngine.Random.Range (-1000f, 1000f);
        float y0 = UnityEngine.Random.Range (-1000f, 1000f);
        int total = foam.cells.Count;
        for (int i = 0; i < total; i++) {
            var cell = foam.cells [i];
            Vector2 center = cell.calculateCenter ();
            float posX = center.x * perlinScale.x + x0;
            float posY = center.y * perlinScale.y + y0;
            float gradientOffset = UnityEngine.Random.value * gradientNoise;
            // Perlin noise at the scaled cell center, plus up to gradientNoise of random offset,
            // clamped to 0..1, e.g. 0.5 + 0.05 gives 0.55.
            float colorValue = Mathf.Clamp01 (Mathf.PerlinNoise (posX, posY) + gradientOffset);
            var noise = new Color (FastRandom.value * colorNoiseR, FastRandom.value * colorNoiseG, FastRandom.value * colorNoiseB);
            // Each channel gets up to colorNoise extra; converting to Color32 clamps channels that
            // overflow 1.
            colorTemp = gradient.Evaluate (colorValue) + noise;

            int numMeshVerts = cell.countBodies;
            // Capacity is checked against countBodies, so that count must cover the vertices
            // copyVerticesTo writes. For example, vnum 4000 plus 200 grows both arrays to 8192.
            if (vnum + numMeshVerts > vertices.Length) {
                int newSize = Mathf.NextPowerOfTwo (vnum + numMeshVerts);
                Array.Resize<Vector3> (ref vertices, newSize);
                Array.Resize<Color32> (ref colors, newSize);
            }

            int pntcount = cell.copyClockwisePointsTo (points);
            var tri = new Triangulator(points, pntcount);
            // The cell's first vertex index is kept so its colors and triangle indices address
            // only this cell's vertices.
            int startVertNum = vnum;
            vnum = tri.copyVerticesTo (ref vertices, vnum);

            for (int j = startVertNum; j < vnum; j++) {
                colors[j] = colorTemp;
            }

            tnum = tri.run (ref triangles, tnum, startVertNum, 256 * 3);
        }

        // Trims unused capacity so the mesh holds exactly vnum vertices and colors.
        if (vertices.Length != vnum) {
            Array.Resize<Vector3> (ref vertices, vnum);
            Array.Resize<Color32> (ref colors, vnum);
        }

        mesh.vertices = vertices;
        mesh.colors32 = colors;
        // Drops unused index slots past tnum before the indices are set.
        Array.Resize<int> (ref triangles, tnum);
        mesh.SetIndices (triangles, MeshTopology.Triangles, 0);
        return mesh;
    }
}
