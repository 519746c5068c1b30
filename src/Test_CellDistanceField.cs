/*
 * Turns a cell polygon into a warp texture for a material. Start subsamples the polygon's
 * vertices, takes their bounding box, places a quad over that box with a small border, builds a
 * per-slice warp field, then fills a fieldRes-square texture and gives it to the material.
 * generateWarpField divides the circle around the box center into angular slices and records, for
 * each slice, how far a weighted centroid of its vertices sits from the slice's unit direction.
 * generateTexture samples func_warp at every texel, which blends those slice offsets by inverse
 * squared distance, and Update redraws the outline and rebuilds the texture every frame. The
 * bounds, points and warp arrays set in Start are read by every later call, so Start's order
 * matters.
 */
using System;
using UnityEngine;
using VectorExtensions;

/// <summary>
/// Script for visually testing the distance field generator.
/// </summary>
public class Test_CellDistanceField : MonoBehaviour
{
    /// <summary>
    /// Holds one candidate nearest point for func_distBlend: its position and its squared distance
    /// to the current sample.
    /// </summary>
    private struct BestPoint
    {
        public float x, y;
        public float dsq;
    }

    // Public members
    /// <summary>
    /// Which predefined polygon shape to use.
    /// </summary>
    [Range(0, 8)]
    public int cellToUse;
    /// <summary>
    /// Should the bodies of the nodes be drawn?
    /// </summary>
    public bool showBodies = true;

    /// <summary>
    /// Resolution of the generated field texture
    /// </summary>
    public int fieldRes = 16;
    /// <summary>
    /// Step size between points
    /// </summary>
    public int stepSize = 3;
    /// <summary>
    /// Radius of area of influence around points
    /// </summary>
    public float radiusOfInterior = 0.33f;
    /// <summary>
    /// Number of slices used for center warping
    /// </summary>
    [Range(4, 48)]
    public int warpMapSlices = 8;
    /// <summary>
    /// Amount of power used for center warping
    /// </summary>
    [Range(0f, 1f)]
    public float warpAmount = 1f;
    /// <summary>
    /// Scale applied to the warped offset
    /// </summary>
    public float shineScale = 1.2f;

    /// <summary>
    /// Receives the generated texture as its main texture in Start, and also as _UVMap when the
    /// shader declares that property.
    /// </summary>
    public Material material;
    /// <summary>
    /// The color of the points the user puts.
    /// </summary>
    public Color colorCellPoints = Color.white;

    // Private members
    private Texture2D texture;
    /// <summary>
    /// Axis-aligned box around the subsampled points; it sizes the quad and defines the coordinate
    /// mappings used by generateWarpField, generateTexture and the func_ samplers.
    /// </summary>
    private Vector2 minBounds, maxBounds;

    /// <summary>
    /// Source of the predefined polygons, indexed by cellToUse.
    /// </summary>
    private Test_CellData cellPoints = new Test_CellData();

    /// <summary>
    /// Every stepSize-th vertex of the chosen polygon; this reduced outline, not the full one,
    /// feeds the bounds, the warp field, the nearest-point queries and the inside test.
    /// </summary>
    private Vector2[] points = new Vector2[0];

    /// <summary>
    /// One entry per slice, filled by generateWarpField: warpField holds each slice's offset, and
    /// warpPoints holds the slice direction mapped into [0, 1] box space plus that offset;
    /// func_warp reads both arrays by the same index.
    /// </summary>
    private Vector2[] warpField;
    private Vector2[] warpPoints;

    /// <summary>
    /// The three nearest points for func_distBlend, kept sorted by ascending squared distance;
    /// gauss gives the weight for each rank, so the two arrays must have the same length, and its
    /// weights sum to 1.
    /// </summary>
    private BestPoint[] besties = new BestPoint[3];
    private float[] gauss = { 0.5f, 0.3f, 0.2f };

    private void Start()
    {
        // The camera centers on the mean of all vertices of the chosen polygon, taken before
        // subsampling.
        Vector2[] pts = cellPoints[cellToUse];
        Vector2 mean = Vector2.zero;
        float invPtLength = 1f / pts.Length;
        foreach (Vector2 p in pts)
        {
            mean += p * invPtLength;
        }
        Camera.main.transform.position = new Vector3(mean.x, mean.y, Camera.main.transform.position.z);

        // Ceiling division keeps the first vertex and every stepSize-th one after it: 10 vertices
        // with stepSize 3 give 4 points, from indices 0, 3, 6 and 9.
        points = new Vector2[(pts.Length + stepSize - 1) / stepSize];
        for (int i = 0, p = 0; i < pts.Length; i += stepSize, p++)
        {
            points[p] = pts[i];
        }

        // Starting from the extreme float values lets the first point set both corners.
        minBounds = Vector2.one * float.MaxValue;
        maxBounds = Vector2.one * float.MinValue;
        foreach (Vector2 p in points)
        {
            minBounds = Vector2.Min(p, minBounds);
            maxBounds = Vector2.Max(p, maxBounds);
        }
        // Widens the quad by one texel's share of the box, e.g. 17/16 for fieldRes 16, matching
        // the wider step generateTexture uses.
        float ratio = (float)(fieldRes + 1) / fieldRes;

        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
        go.transform.position = 0.5f * (minBounds + maxBounds);
        go.transform.localScale = (maxBounds - minBounds) * ratio;

        // The warp field must exist before generateTexture runs, since func_warp reads warpPoints
        // and warpField.
        generateWarpField();

        texture = new Texture2D(fieldRes, fieldRes, TextureFormat.ARGB32, false);
        texture.anisoLevel = 0;
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        generateTexture();

        MeshRenderer mr = go.GetComponent<MeshRenderer>();
        mr.material = material;
        material.mainTexture = texture;
        if (material.HasProperty("_UVMap"))
        {
            material.SetTexture("_UVMap", texture);
        }
    }

    /// <summary>
    /// For each slice, averages the normalized vertices that fall inside it, weighting each by its
    /// squared distance from the center so outer vertices dominate, and records the gap between
    /// that average and the slice's unit direction. A slice with no vertices falls back to the
    /// direction itself, which gives a zero offset. The lines drawn here stay visible for 60
    /// seconds.
    /// </summary>
    private void generateWarpField()
    {
        warpField = new Vector2[warpMapSlices];
        warpPoints = new Vector2[warpMapSlices];

        int length = points.Length;
        Vector2 middle = 0.5f * (minBounds + maxBounds);
        // Half-extents, so the box edges map to -1 and 1 in each axis.
        Vector2 scale = new Vector2(0.5f * (maxBounds.x - minBounds.x), 0.5f * (maxBounds.y - minBounds.y));
        float xInv = 1f / scale.x;
        float yInv = 1f / scale.y;

        Vector2[] mpoints = new Vector2[length];
        for (int i = 0; i < length; i++)
        {
            mpoints[i].x = (points[i].x - middle.x) * xInv;
            mpoints[i].y = (points[i].y - middle.y) * yInv;
        }

        float divisionAngle = 2f * Mathf.PI / warpMapSlices;
        float halfDivisionAngle = 0.5f * divisionAngle;

        Vector2 prev, dir;
        Vector2 barycenter;

        // Normal of the slice's first boundary. Each slice keeps vertices with a non-negative dot
        // against it and a non-positive dot against prev, a wedge spanning half a slice angle on
        // either side of dir. Assigning offset = prev at the end of the loop makes neighbouring
        // wedges share a boundary.
        Vector2 offset = new Vector2(Mathf.Sin(halfDivisionAngle), Mathf.Cos(halfDivisionAngle));

        float sf = Mathf.Sin(halfDivisionAngle);
        // Derived from the half-slice sine; c = 1 - 2 s sf is the half-slice cosine, used with sf to
        // build the other slice boundary vector.
        float s = (1f - Mathf.Sqrt(1f - sf * sf)) / (sf * 2f);
        float c = 1f - 2f * s * sf;

        float angle = 0f;
        for (int i = 0; i < warpMapSlices; i++)
        {
            dir.x = Mathf.Cos(angle);
            dir.y = Mathf.Sin(angle);
            prev.x = -sf * dir.x - c * dir.y;   // rotated by (180 - a / 2)
            prev.y = c * dir.x - sf * dir.y;    // counter-clockwise negative angle

            // precompute weighting and barycenter for points belonging to interval
            barycenter = Vector2.zero;
            float weighting = 0f;
            for (int j = 0; j < length; j++)
            {
                Vector2 mp = mpoints[j];
                if (Vector2.Dot(offset, mp) < 0f)
                    continue;
                if (Vector2.Dot(prev, mp) > 0f)
                    continue;
                float weight = mp.x * mp.x + mp.y * mp.y;
                weighting += weight;
                barycenter += mp * weight;
            }
            if (weighting > 0f)
            {
                barycenter *= 1f / weighting;
            } else
            {
                barycenter = dir;
            }

            Debug.DrawLine(middle, middle - Vector2.Scale(offset.Perpendicular(), scale), Color.blue * 0.3f, 60f, false);
            DebugUtils.DrawCircle(middle + Vector2.Scale(barycenter, scale), .01f, Color.magenta, 36, 60f, 0);
            DebugUtils.DrawCircle(middle + Vector2.Scale(dir, scale), .01f, Color.black, 36, 60f, 0);
            DebugUtils.DrawGradientLine(middle + Vector2.Scale(barycenter, scale), middle + Vector2.Scale(dir, scale), Color.magenta, Color.black, 60f, 32);

            // normalize, scale, and convert coordinate system to [0, 1]
            float dx = (barycenter.x - dir.x) * warpAmount * 0.5f;
            float dy = (barycenter.y - dir.y) * warpAmount * 0.5f;

            dir.x = dir.x * 0.5f + 0.5f;
            dir.y = dir.y * 0.5f + 0.5f;

            // Example with warpAmount 1: dir (1, 0) and barycenter (0.6, 0.1) give an offset of
            // (-0.2, 0.05), halved into [0, 1] units, and a warp point of (1, 0.5) + offset =
            // (0.8, 0.55).
            warpPoints[i] = new Vector2(dir.x + dx, dir.y + dy);
            warpField[i] = new Vector2(dx, dy);

            offset = prev;
            angle += divisionAngle;
        }
    }

    /// <summary>
    /// Samples func_warp on a fieldRes grid starting at minBounds. Each step covers ratio times one
    /// fieldRes-th of the box, so a width of 2 with fieldRes 16 gives steps of about 0.133. Apply
    /// uploads the pixels.
    /// </summary>
    private void generateTexture()
    {
        // this is needed to add a bit of a border around the object
        float ratio = (float)(fieldRes + 1) / fieldRes;
        float stepX = ratio * (maxBounds.x - minBounds.x) / fieldRes;
        float stepY = ratio * (maxBounds.y - minBounds.y) / fieldRes;

        float fy = minBounds.y;
        for (int y = 0; y < texture.height; y++)
        {
            float fx = minBounds.x;
            for (int x = 0; x < texture.width; x++)
            {
                texture.SetPixel(x, y, func_warp(fx, fy, minBounds, maxBounds));
                fx += stepX;
            }
            fy += stepY;
        }
        texture.Apply();
    }

    /// <summary>
    /// Alternating squares, each one fieldRes-th of the box. Odd cells multiply white by zero,
    /// which also zeroes alpha, so they come out fully transparent.
    /// </summary>
    private Color func_checker(float fx, float fy, Vector2 min, Vector2 max)
    {
        int intX = Mathf.FloorToInt((fx - min.x) / (max.x - min.x) * fieldRes);
        int intY = Mathf.FloorToInt((fy - min.y) / (max.y - min.y) * fieldRes);
        return Color.white * (((intX + intY) & 1) == 0 ? 1f : 0f);
    }

    /// <summary>
    /// Colours by quadrant around the box center: lower-left red, upper-left magenta, lower-right
    /// green, upper-right cyan.
    /// </summary>
    private Color func_quadrant(float fx, float fy, Vector2 min, Vector2 max)
    {
        Vector2 middle = 0.5f * (min + max);
        return fx < middle.x ? (fy < middle.y ? Color.red : Color.magenta) : (fy < middle.y ? Color.green : Color.cyan);
    }

    /// <summary>
    /// Only points inside the subsampled polygon get colour. Offsets are divided by the full box
    /// size, not half of it, so red is 1 at the center and 0.5 at the middle of any box edge.
    /// </summary>
    private Color func_distFromCenter(float fx, float fy, Vector2 min, Vector2 max)
    {
        if (!isPointInside(fx, fy)) return Color.clear;

        Vector2 middle = 0.5f * (min + max);
        // Find normalized distance.
        fx = (fx - middle.x) / (max.x - min.x);
        fy = (fy - middle.y) / (max.y - min.y);
        return Color.red * Mathf.Clamp01(1f - Mathf.Sqrt(fx * fx + fy * fy));
    }

    /// <summary>
    /// Maps the sample into [0, 1] box space and blends the slice offsets, weighting each by one
    /// over the squared distance to its warp point. Near a warp point its own offset dominates, so
    /// subtracting the blend pulls that spot back to the slice's unwarped direction. The result
    /// goes into red and green, scaled about 0.5 by shineScale; a zero blended offset at the box
    /// center gives (0.5, 0.5).
    /// </summary>
    private Color func_warp(float fx, float fy, Vector2 min, Vector2 max)
    {
        // this is done in reverse order because I've already computed the warpmap
        float xInv = 1f / (max.x - min.x);
        float yInv = 1f / (max.y - min.y);

        fx = (fx - min.x) * xInv;
        fy = (fy - min.y) * yInv;

        Vector2 av = Vector2.zero;
        float we = 0f;
        for (int i = 0; i < warpMapSlices; i++)
        {
            Vector2 p = warpPoints[i];
            float dsq = ((p.x - fx) * (p.x - fx) + (p.y - fy) * (p.y - fy));
            float weight = 1f / dsq;
            we += weight;
            av += weight * warpField[i];
        }
        av *= 1f / we;

        return new Color((fx - av.x - 0.5f) * shineScale + 0.5f, (fy - av.y - 0.5f) * shineScale + 0.5f, 0f);
    }

    /// <summary>
    /// Encodes the offset from the nearest subsampled point, in units of radiusOfInterior, as red
    /// for x and blue for y, mapping -1..1 to 0..1: an offset of half the radius along x gives red
    /// 0.75 and blue 0.5.
    /// </summary>
    private Color func_distNorm(float fx, float fy, Vector2 min, Vector2 max)
    {
        int closest = findClosestPointTo(fx, fy);
        Vector2 v = points[closest];
        fx = (fx - v.x) / radiusOfInterior;
        fy = (fy - v.y) / radiusOfInterior;

        return new Color(Mathf.Clamp01(0.5f * (fx + 1f)), 0f, Mathf.Clamp01(0.5f * (fy + 1f)));
    }

    /// <summary>
    /// Blends unit directions towards the three nearest points, weighted by rank through gauss and
    /// faded on each axis to zero once that axis offset reaches radiusOfInterior.
    /// </summary>
    private Color func_distBlend(float fx, float fy, Vector2 min, Vector2 max)
    {
        int number = besties.Length;
        for (int i = number - 1; i >= 0; i--)
        {
            besties[i].dsq = float.MaxValue;
        }
        // calculate smallest distances
        int length = points.Length;
        // Only a point closer than the current third-best can enter the list.
        float dcutoff = float.MaxValue;
        for (int i = 0; i < length; i++)
        {
            Vector2 p = points[i];
            float dsq = ((p.x - fx) * (p.x - fx) + (p.y - fy) * (p.y - fy));
            if (dsq < dcutoff)
            {
                // Insertion step: walk down from the second slot past every entry farther than the
                // new one, shift the rest up one slot so the last entry drops out, then insert.
                // With distances [1, 4, 9] and a new 2, j stops at 0, the copy gives [1, 4, 4],
                // and the insert gives [1, 2, 4] with a cutoff of 4.
                int j = number - 2;
                while (j >= 0 && dsq < besties[j].dsq)
                {
                    j--;
                }
                if (j < number - 1)
                {
                    Array.Copy(besties, j + 1, besties, j + 2, number - j - 2);
                }
                besties[j + 1] = new BestPoint { x = p.x, y = p.y, dsq = dsq };
                dcutoff = besties[number - 1].dsq;
            }
        }
        // blend based on distance
        float scale = 1f / radiusOfInterior;
        float valx = 0f;
        float valy = 0f;
        for (int i = 0; i < number; i++)
        {
            float bx = besties[i].x;
            float by = besties[i].y;
            float dx = bx - fx;
            float dy = by - fy;
            // Dividing by the distance makes dx * w and dy * w the components of a unit vector
            // towards the point, scaled by gauss.
            float w = gauss[i] / Mathf.Sqrt(dx * dx + dy * dy);
            // weight based on distance and axis 
            float percx = 1f - Mathf.Clamp01(Mathf.Abs(dx * scale));
            float percy = 1f - Mathf.Clamp01(Mathf.Abs(dy * scale));
            // Example: a nearest point 0.1 to the right with radius 0.33 gives w = 5, percx of
            // about 0.70 and a red contribution of about 0.42; dy is zero, so green gets nothing.
            valx += dx * w * Mathf.Sqrt(percx);
            valy += dy * w * Mathf.Sqrt(percy);
        }
        return new Color(0.5f * valx + 0.5f, 0.5f * valy + 0.5f, 0f);
    }

    /// <summary>
    /// Linear scan by squared distance; it returns -1 when there are no points, and on a tie it
    /// keeps the lower index.
    /// </summary>
    private int findClosestPointTo(float x, float y)
    {
        int length = points.Length;
        int bestIndex = -1;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < length; i++)
        {
            Vector2 p = points[i];
            float dist = (p.x - x) * (p.x - x) + (p.y - y) * (p.y - y);
            if (dist < bestDistance)
            {
                bestDistance = dist;
                bestIndex = i;
            }
        }
        return bestIndex;
    }

    /// <summary>
    /// Rebuilding the texture every frame makes shineScale edits show live, while warpAmount only
    /// takes effect when Start builds the warp field.
    /// </summary>
    void Update()
    {
        plotPoints(points, colorCellPoints);
        generateTexture();
    }


    // Plots the points for drawing purposes.
    void plotPoints(Vector2[] points, Color color)
    {
        // Starting from the last point closes the loop back to the first; an empty array throws
        // here. The lines last one frame, so this must run every frame.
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

    // check if point x, y is inside the polygon
    public bool isPointInside(float x, float y)
    {
        // Each edge crossing toggles the flag, so an odd count of crossings means inside.
        bool inside = false;
        int length = points.Length;

        Vector2 v;
        Vector2 prev = points[length - 1];

        for (int i = 0; i < length; i++)
        {
            v = points[i];
            // Even-odd ray test towards +x over the subsampled outline. The half-open y range
            // counts a vertex on the ray once and skips horizontal edges, so the division never
            // meets equal y values; the x test checks whether the sample lies left of the edge's
            // crossing.
            if (((v.y <= y && y < prev.y) ||
                    (prev.y <= y && y < v.y)) &&
                    (x < (prev.x - v.x) * (y - v.y) / (prev.y - v.y) + v.x))
            {
                inside = !inside;
            }
            prev = v;
        }
        return inside;
    }
}
