/*
 * Builds, once, a set of lookup tables that warp a 0..1 coordinate so that a chosen center maps to
 * 0.5 while 0 and 1 stay fixed. Each table inverts a Catmull-Rom curve through 0, center and 1.
 * Get blends between the two tables nearest the center, and within each table between the two
 * nearest samples.
 */
using UnityEngine;

public static class CenterWarp {
  const int WARP_RESOLUTION = 16;
  const int SPLINE_RESOLUTION = 32;
  static float[][] table;
  const int SPLINE_POINTS = 5;
  /// <summary>
  /// Scratch control points, rewritten by each calcSplineTable call and read by CatmullRom.
  /// </summary>
  static float[] spline;

  static CenterWarp()
  {
      table = new float[WARP_RESOLUTION][];
      spline = new float[SPLINE_POINTS];

      // This is 1/15, so table[c] holds center c/15 and the last table holds center 1, which
      // matches the scaling by WARP_RESOLUTION - 1 in Get.
      float ctr_step = 0.06666667f;
      float ctr = 0.0f;

      for (int c=0; c < WARP_RESOLUTION; ++c) {
          table[c] = calcSplineTable(ctr);
          ctr += ctr_step;
      }
  }

  public static float Get(float center, float UorV) {
      const int IndexPastEnd = WARP_RESOLUTION - 1;

      float xlct = center * IndexPastEnd;
      // Clamping to 0..14 keeps ctr_lo + 1 a valid table; e.g. center 0.5 gives 7.5, which blends
      // tables 7 and 8 equally, and Mathf.Lerp clamps its weight, so centers outside 0..1 use the
      // end tables.
      int ctr_lo = Mathf.Clamp(Mathf.FloorToInt(xlct), 0, IndexPastEnd - 1);
      xlct -= ctr_lo;

      float for_lo = sampleFrom(table[ctr_lo], UorV);
      float for_up = sampleFrom(table[ctr_lo + 1], UorV);

      return Mathf.Lerp(for_lo, for_up, xlct);
  }

  static float sampleFrom(float[] data, float t) {
      const int IndexPastEnd = SPLINE_RESOLUTION - 1;

      float xlct = t * IndexPastEnd;
      int ctr_lo = Mathf.Clamp(Mathf.FloorToInt(xlct), 0, IndexPastEnd - 1);
      xlct -= ctr_lo;

      return Mathf.Lerp(data[ctr_lo], data[ctr_lo + 1], xlct);
  }

  static float[] calcSplineTable(float center) {
      // The outer points extend the curve past 0 and 1 to set its end tangents, while the curve
      // itself passes through 0, center and 1.
      spline[0] = -0.5f * center;
      spline[1] = 0.0f;
      spline[2] = center;
      spline[3] = 1.0f;
      spline[4] = 1.0f + 0.5f * (1.0f - center);

      float[] result = new float[SPLINE_RESOLUTION];

      const int CatmullRomOutputResolution = 128;
      float step = 1.0f / CatmullRomOutputResolution;
      const float SplineResolutionM1 = SPLINE_RESOLUTION - 1;

      float scaleStep = 0.0f;
      float scaleVal = 0.0f;
      int scaleIdx = 0;
      result[0] = scaleVal;

      float t = step;
      for (int i=1; i < CatmullRomOutputResolution; ++i) {
          if (t > 1.0f) t = 1.0f;

          float X = CatmullRom(t);

          int ScaleIndexNew = Mathf.FloorToInt(X * SplineResolutionM1);
          // The step places one sample per 1/31 of X by interpolating t between the last X crossed
          // and the current one, so result[k] approximates the t at which the curve reaches k/31.
          float newScaleStep = (t - scaleVal) / (SplineResolutionM1 * (X - scaleStep));

          while (ScaleIndexNew > scaleIdx && ScaleIndexNew < SPLINE_RESOLUTION) {
              scaleVal += newScaleStep;
              result[++scaleIdx] = scaleVal;
              scaleStep = X;               
          }
          t += step;
      }

      const int LastIndex = SPLINE_RESOLUTION - 1;
      while (LastIndex > scaleIdx) {
          result[++scaleIdx] = 1.0f;
      }

      return result;
  }

  static float CatmullRom(float t) {
      const int NumberOfCurveSegments = 2;
      const int Column0 = 0;
      const int Column1 = 1;
      const int Column2 = 2;
      const int Column3 = 3;

      // which segment of the curve are we in (convert from 0..1 to 0..1..2..3..etc.
      float t3 = t * NumberOfCurveSegments;
      // The segment index is capped at 1, so t = 1 stays in the second segment with t3 = 1.
      int curveSegment = Mathf.Min(Mathf.FloorToInt(t3), NumberOfCurveSegments - 1);
      t3 = t3 - curveSegment;

      float c1 = 2.0f * spline[curveSegment + Column1];
      float c2 = spline[curveSegment + Column2] - spline[curveSegment + Column0];
      float c3 = 2.0f * spline[curveSegment + Column0] - 5.0f * spline[curveSegment + Column1]
      + 4.0f * spline[curveSegment + Column2] - spline[curveSegment + Column3];
      float c4 = -spline[curveSegment + Column0] + 3.0f * spline[curveSegment + Column1]
      - 3.0f * spline[curveSegment + Column2] + spline[curveSegment + Column3];

      return 0.5f * (c1 + c2 * t3 + c3 * t3 * t3 + c4 * t3 * t3 * t3);
  }
}
