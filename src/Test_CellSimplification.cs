/*
 * Each frame draws a predefined cell polygon and a band offset by thresholdDistance on both sides
 * of its outline. When segment counts exist for that cell, it also draws an outline simplified by
 * Triangulator, timed over 250 runs. The camera follows the vertex mean, and the vertex under the
 * mouse is labelled with its index.
 */
using System;
using UnityEngine;
using VectorExtensions;

public class Test_CellSimplification : MonoBehaviour
{
    [Range(0, 8)]
    public int cellToUse;
    public bool useDouglasPeucker;
    public bool showBodies = true;
    public Color colorOriginal = Color.blue;
    public Color colorThreshold = Color.black;
    public Color colorSimplified = Color.white;

    [Range(0.0f, 0.2f)]
    public float thresholdDistance = 0.015f;

    Test_CellData cellPoints = new Test_CellData();

    void Start()
    {
        UnityEngine.Debug.Log("Starting with polygon with " + cellPoints[cellToUse].Length + " points");
    }

    void Update()
    {
        Vector2[] pts = cellPoints[cellToUse];
        Vector2 mean = Vector2.zero;
        float invPtLength = 1f / pts.Length;
        foreach (Vector2 p in pts)
        {
            mean += p * invPtLength;
        }
        Camera.main.transform.position = new Vector3(mean.x, mean.y, Camera.main.transform.position.z);

        plotPoints(pts, colorOriginal);
        plotThreshold(pts, colorThreshold);
        // Segment counts exist only for some cells, and their sum is how many leading vertices the
        // simplifier uses. For example, segments {4, 3} use 7 vertices, and edge holds 8 entries
        // with the first vertex repeated at the end to close the loop.
        if (cellToUse < cellPoints.segments.Length)
        {
            int[] segments = cellPoints.segments[cellToUse];
            int totalPs = 0;
            foreach (int p in segments) {
                totalPs += p;
            }

            Vector2[] edge = new Vector2[totalPs + 1];
            Array.Copy(pts, edge, totalPs);
            edge[totalPs] = pts[0];

            Triangulator triangulator = new Triangulator();
            var timer = DebugStats.StartTimer();
            // Repeating the build 250 times makes the timing sample measurable; only the last
            // build's vertices are read.
            for (int j = 0; j < 250; j++) {
                if (useDouglasPeucker) {
                    triangulator.buildDouglasPeucker(edge, totalPs, segments, thresholdDistance);
                } else {
                    triangulator.buildAdaptive(edge, totalPs, segments, thresholdDistance);
                }
            }
            DebugStats.AddPerformanceSample("Simplification", timer);
            // copyVerticesTo returns how many vertices it wrote, and the array is trimmed to that
            // count.
            int total = triangulator.copyVerticesTo(ref edge, 0);
            Array.Resize(ref edge, total);
            plotPoints(edge, colorSimplified);
        }

        DebugUtils.ClearText();
        Vector2 mouseWorld = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
        for (int i = 0; i < pts.Length; i++) {
            Vector2 p = pts[i];
            // 0.0004 is a squared distance, giving a pick radius of 0.02 world units; the break
            // labels only the first vertex found.
            if (p.DistanceSqTo(mouseWorld) <= 0.0004f) {
                DebugUtils.DrawCircle(p, 0.01f, Color.white, 8, 0f);
                DebugUtils.DrawText(p + Vector2.right * 0.06f, i.ToString(), Color.yellow);
                break;
            }
        }
    }

    // Plots the points for drawing purposes.
    void plotPoints(Vector2[] points, Color color)
    {
        Vector2 prev = points[points.Length - 1];
        foreach (Vector2 p in points)
        {
            if (showBodies)
            {
                DebugUtils.DrawCircle(p, 0.01f, color, 8, 0f);
            }
            Debug.DrawLine(prev, p, color);
            prev = p;
        }
    }

    void plotThreshold(Vector2[] points, Color color) {
        // Each vertex is shifted along the perpendicular of the chord between its two neighbours,
        // scaled by thresholdDistance, and consecutive shifted vertices are joined on both sides.
        // The starting values cover the last vertex, whose neighbours are the second-to-last and
        // the first, so the array needs at least two points.
        Vector2 prev = points[points.Length - 2];
        Vector2 cur = points[points.Length - 1];
        Vector2 offset;
        offset = (points[0] - prev).normalized.Perpendicular() * thresholdDistance;
        for (int i = 0; i < points.Length; i++) {
            Vector2 next = points[i];
            Vector2 nextOffset = (points[(i + 1) % points.Length] - cur).normalized.Perpendicular() * thresholdDistance;
            Debug.DrawLine(cur + offset, next + nextOffset, color);
            Debug.DrawLine(cur - offset, next - nextOffset, color);
            cur = next;
            offset = nextOffset;
        }
    }
}
