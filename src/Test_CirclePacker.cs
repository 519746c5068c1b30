using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// FoamBackground is fetched on click, so it must also be present when saving.
/// </summary>
[RequireComponent(typeof(CirclePacker), typeof(FoamBackground))]
/// <summary>
/// Test script to draw packed circles
/// </summary>
public class Test_CirclePacker : MonoBehaviour
{
    /// <summary>
    /// Number of bubbles to produce if not using texture
    /// </summary>
    public int foamPreIterations = 100;
    /// <summary>
    /// If true, show the bodies of the edges
    /// </summary>
    public bool showEdgeBodies = false;
    /// <summary>
    /// If true, show the Voronoi network
    /// </summary>
    public bool showNetwork = true;

    private CirclePacker packer;
    private Foam foam;

    int frame;

    void OnEnable()
    {
        packer = GetComponent<CirclePacker>();
    }

    void Update()
    {
        // Right-click, or frame 100 once, restarts the packer; the post-increment makes this fire
        // exactly once on its own.
        if (Input.GetMouseButtonDown(1) || frame++ == 100)
        {
            var t = DebugStats.StartTimer();
            packer.restart(true);
            UnityEngine.Debug.Log("Time to prepump packer: " + t?.ElapsedMilliseconds + " ms");
            foam = null;
        }
        // A left-click builds the foam from the packed seeds, then renders and saves it.
        if (foam == null && Input.GetMouseButtonDown(0))
            foam = new FoamGenerator().build(new List<BubbleSeed>(packer.seeds).GetRange(0, packer.numBubbles), new Foam.Physics());
        if (foam != null) {
            if (Input.GetMouseButtonDown(0)) {
                Vector2 vp = packer.viewport;
                var t = DebugStats.StartTimer();
                Texture2D texture = GetComponent<FoamBackground>().generate(foam, vp.x, vp.y);
                UnityEngine.Debug.Log("Time to render foam: " + t?.ElapsedMilliseconds + " ms");
                byte[] bytes = texture.EncodeToPNG();
                // Writes into the project's data folder and overwrites background.png each time.
                string filePath = Application.dataPath + "/background.png";
                File.WriteAllBytes(filePath, bytes);
            }
            return;
        }

        for (int i = 0; i < packer.numBubbles; i++)
        {
            BubbleSeed b = packer.seeds[i];
            DebugUtils.DrawCircle(b.center, b.radius, Color.Lerp(Color.cyan, Color.magenta, (float)i / packer.numBubbles), 36, 0f);
        }
        Vector2 half = 0.5f * packer.size;
        DebugUtils.DrawBounding(-half, half, 0f);
        // The inner box is the spawn area: inset from the edge by the smaller of the two axis
        // margins.
        float spawnDist = Mathf.Min(half.x - half.x * packer.spawnArea, half.y - half.y * packer.spawnArea);
        half -= new Vector2(spawnDist, spawnDist);
        DebugUtils.DrawBounding(-half, half, 0f);
    }
}
