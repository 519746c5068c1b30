/*
 * Previews a vertical center warp. Start swaps the RawImage's texture for a writable texture of
 * the same size. Every frame, plotCurve picks one of the source textures, rebuilds each output row
 * from the source row that CenterWarp.Get selects, and draws the warp curve in a unit box. The
 * other methods are separate warp curves and helpers: a sampled inverse table, and piecewise
 * linear, smoothstep-based, power and spline forms.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Test_CenterWarp : MonoBehaviour
{
    delegate float XYFunc(float x);
    public RawImage image;
    public Texture2D[] sources;
    Texture2D source;
    Texture2D texture;
    [Range(0f, 1f)]
    public float center = 0.5f;
    public int granularity = 32;

    /// <summary>
    /// Five control values for CatmullRom, refilled from center in plotCurve: center 0.5 gives
    /// -0.25, 0, 0.5, 1 and 1.25, with the outer two extending past 0 and 1.
    /// </summary>
    float[] spline = new float[5];

    void Start()
    {
        source = image.texture as Texture2D;
        texture = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
        image.texture = texture;
    }

    void Update()
    {
        plotCurve(Vector3.zero, 1f, Color.green);
    }

    void plotCurve(Vector3 middle, float width, Color color)
    {
        float halfWidth = 0.5f * width;
        Vector3 halfWidthVector = Vector2.one * halfWidth;
        Vector3 min = middle - halfWidthVector;
        DebugUtils.DrawBounding(min, middle + halfWidthVector, 0f);

        spline[0] = -0.5f * center;
        spline[1] = 0f;
        spline[2] = center;
        spline[3] = 1f;
        spline[4] = 1f + 0.5f * (1f - center);
        for (int i = 0; i < spline.Length; i++)
        {
            DebugUtils.DrawCircle(min + new Vector3(width * spline[i], halfWidth * (i - 1), 0f), 0.01f, Color.black, 36, 0f);
        }

        // Cycles through all sources once per second; with 4 sources, each shows for a quarter
        // second.
        source = sources[Mathf.FloorToInt((Time.time % 1f) * sources.Length)];
        Color32[] colors = source.GetPixels32(0);
        Color32[] mirror = new Color32[colors.Length];

        Vector3 prev = min;
        float lerp_gran = 1f / source.height;
        // For each height h, output row (1 - h) takes source row w, so the image is also flipped
        // vertically. Both indices are clamped because an h or w of 1 would reach the height. Any
        // row the loop never writes keeps an all-zero colour.
        for (float h = 0f; h <= 1f; h += lerp_gran)
        {
            float w = CenterWarp.Get(center, h);
            int y0 = Mathf.Min(Mathf.FloorToInt(w * source.height), source.height - 1) * source.width;
            int y1 = Mathf.Min(Mathf.FloorToInt((1f - h) * source.height), source.height - 1) * source.width;
            for (int i = 0; i < source.width; i++)
            {
                mirror[y1 + i] = colors[y0 + i];
            }
            Vector3 next = new Vector3(min.x + h * width, min.y + w * width, min.z);
            Debug.DrawLine(prev, next, color);
            prev = next;
        }
        DebugUtils.DrawCircle(min + Vector3.up * 0.5f + Vector3.right * center, .01f, Color.white);
        texture.SetPixels32(mirror);
        texture.Apply();
    }

    /// <summary>
    /// Samples func at 4 * granularity inputs and fills output[k] with an approximation of the
    /// input at which func reaches k / (granularity - 1), a sampled inverse that assumes func rises
    /// from 0 to 1. When one sample jumps several indices, they are filled in equal slope steps,
    /// and indices never reached are set to 1.
    /// </summary>
    float[] makeTable(XYFunc func) {
        float[] output = new float[granularity];
        int length = granularity * 4;
        float lerp_gran = 1f / length;
        float maxIndex = granularity - 1;
        float prev = 0f;
        float lastWarp = 0f;
        int lastW = 0;
        output[0] = prev;
        float along = lerp_gran;
        for (int i = 1; i < length; i++, along += lerp_gran) {
            if (along > 1f) {
                along = 1f;
            }
            float warp = func(along);
            int w = Mathf.FloorToInt(warp * maxIndex);
            // step forward and populate every index reached by this warp value
            float slope = (along - prev) / (maxIndex * (warp - lastWarp));
            // The slope is used only when w > lastW, which implies warp > lastWarp and a nonzero
            // divisor.
            while (w > lastW && w < granularity) {
                prev += slope;
                output[++lastW] = prev;
                lastWarp = warp;
            }
        }
        // make sure the table ends at 1
        while (granularity - 1 > lastW) {
            output[++lastW] = 1f;
        }
        return output;
    }

    /// <summary>
    /// Linear interpolation between neighbouring entries. The index is clamped so ind + 1 stays in
    /// range, and Mathf.Lerp clamps its fraction, so a t outside [0, 1] returns the end values.
    /// With granularity 32, t = 0.5 blends entries 15 and 16 equally.
    /// </summary>
    float getFromTable(float[] table, float t) {
        int granIndex = granularity - 1;
        float index = t * granIndex;
        int ind = Mathf.Clamp(Mathf.FloorToInt(index), 0, granIndex - 1);
        index -= ind;
        return Mathf.Lerp(table[ind], table[ind + 1], index);
    }

    /// <summary>
    /// Piecewise linear map sending 0, 0.5 and 1 to 0, center and 1, which LinearInv undoes: with
    /// center 0.25, Linear(0.25) is 0.125 and LinearInv(0.125) is 0.25.
    /// </summary>
    float Linear(float t) {
        if (t < 0.5f) {
            return (center * t) / 0.5f;
        }
        return center + (1f - center) * (t - 0.5f) / 0.5f;
    }

    float LinearInv(float t) {
        if (t < center) {
            return 0.5f * t / center;
        }
        return 0.5f + 0.5f * (t - center) / (1f - center);
    }

    /// <summary>
    /// Maps [0, c] onto [0, 0.5] and [c, 1] onto [0.5, 1], each half through InvSmoothStep.
    /// </summary>
    static float Smooth(float c, float t) {
        if (t < c) {
            return 0.5f * InvSmoothStep(t / c);
        }
        return 0.5f + 0.5f * InvSmoothStep((t - c) / (1f - c));
    }

    /// <summary>
    /// Equals 2x minus the smoothstep cubic 3x² - 2x³. It keeps 0, 0.5 and 1 fixed, with a slope of
    /// 2 at the ends and 0.5 in the middle.
    /// </summary>
    static float InvSmoothStep(float x) {
        return x * (2f * x * x - 3f * x + 2f);
    }

    /// <summary>
    /// k equals c / (1 - c), so c = 0.5 gives k = 1 and the identity, and the ends stay at 0 and 1.
    /// With c = 0.75, k = 3, and x = 0.5 maps to about 0.96.
    /// </summary>
    static float FancyWarp(float c, float x) {
        float m = 2f * c - 1f;
        float k = ((1f + m) / (1f - m));
        return Mathf.Pow(1f - Mathf.Pow(1f - x, k), 1f / k);
    }

    /// <summary>
    /// Catmull-Rom over two segments using spline[index..index + 3]; the index is clamped so t = 1
    /// stays on the last segment. The curve passes through 0, center and 1 at t = 0, 0.5 and 1.
    /// </summary>
    float CatmullRom(float t) {
        float length = spline.Length - 3;
        int index = (int)Mathf.Min(Mathf.FloorToInt(t * length), length - 1f);
        float am = t * length - index;
        float a = 2f * spline[index + 1];
        float b = spline[index + 2] - spline[index];
        float c = 2f * spline[index] - 5f * spline[index + 1] + 4f * spline[index + 2] - spline[index + 3];
        float d = -spline[index] + 3f * spline[index + 1] - 3f * spline[index + 2] + spline[index + 3];
        return 0.5f * (a + b * am + c * am * am + d * am * am * am);
    }

    /// <summary>
    /// Interpolates x linearly and y with a Hermite cubic within the segment that holds t. The
    /// first half uses half the segment slope as its start tangent and low as its end tangent, and
    /// the second half swaps them. It needs at least three points, since low reads points[2].
    /// </summary>
    Vector3 LerpFancy(Vector3[] points, float t) {
        int length = points.Length - 1;
        float div = length;
        int ind0 = Mathf.Min(Mathf.FloorToInt(t * div), length - 1);
        int ind1 = ind0 + 1;
        float along = t * div - ind0;
        Vector3 output;
        float v0, v1;
        // choose v0 and v1
        float low = points[1].y < 0f ? points[1].y - points[0].y : points[2].y - points[1].y;
        if (t < 0.5f) {
            v0 = 0.5f * (points[ind1].y - points[ind0].y) / (points[ind1].x - points[ind0].x);
            v1 = low;
        } else {
            v1 = 0.5f * (points[ind1].y - points[ind0].y) / (points[ind1].x - points[ind0].x);
            v0 = low;
        }
        output.x = Mathf.Lerp(points[ind0].x, points[ind1].x, along);
        output.y = InterpHermite(points[ind0].y, points[ind1].y, v0, v1, along);
        output.z = 0f;
        return output;
    }

    /// <summary>
    /// Cubic Hermite blend: returns x0 at t = 0 and x1 at t = 1, with v0 and v1 as the end tangents
    /// in units of the segment's own parameter.
    /// </summary>
    static float InterpHermite(float x0, float x1, float v0, float v1, float t) {
        float t2 = t * t;
        float t3 = t2 * t;
        float a = 2f * t3 - 3f * t2 + 1f;
        float b = -2f * t3 + 3f * t2;
        float c = t3 - 2f * t2 + t;
        float d = t3 - t2;
        return a * x0 + b * x1 + c * v0 + d * v1;
    }
}
