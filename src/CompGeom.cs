/*
 * Provides a convex hull of 2D points and the area of a circular segment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Computational geometry. O_o
/// </summary>
public static class CompGeom
{
    private class Vector2SortByXAsc : IComparer<Vector2>
    {
        public int Compare( Vector2 a, Vector2 b ){
            float result = a.x - b.x;
            return result > 0? 1: (result < 0? -1: 0);
        }
    }

    /// <summary>
    /// Sorts the first numPoints inputs by x in place, then builds a lower chain left to right and
    /// an upper chain right to left. It pops any point that fails to make a left turn, so collinear
    /// points drop out and the output runs counter-clockwise, with the last point repeating the
    /// first.
    /// </summary>
    public static int QuickHull(Vector2[] pointsIn, int numPoints, Vector2[] pointsOut) {
        if( numPoints == 0 ) {
            return 0;
        } else if( numPoints == 1 ) {
            pointsOut[0] = pointsIn[0];
            return 1;
        }

        int finalHullSize = 0;
        Array.Sort( pointsIn, 0, numPoints, new Vector2SortByXAsc() );

        for(int i=0; i < numPoints; ++i) {  // Build lower hull
            while(finalHullSize >= 2 && crossTriangle(pointsOut[finalHullSize - 2], pointsOut[finalHullSize - 1], pointsIn[i]) <= 0) {
                --finalHullSize;
            }
            pointsOut[finalHullSize++] = pointsIn[i];
        }

        // Upper-chain pops stop here, so they never remove lower-chain points.
        int positionOfLeftmostPoint = finalHullSize + 1;
        for(int i = numPoints - 2; i >= 0; --i) { // Build upper hull
            while(finalHullSize >= positionOfLeftmostPoint && crossTriangle(pointsOut[finalHullSize - 2], pointsOut[finalHullSize - 1], pointsIn[i]) <= 0) {
                --finalHullSize;
            }
            pointsOut[finalHullSize++] = pointsIn[i];
        }

        return finalHullSize;
    }

    /// <summary>
    /// The result is positive when O, A and B turn counter-clockwise; e.g. (0,0), (1,0), (1,1)
    /// gives 1.
    /// </summary>
    public static float crossTriangle(Vector2 O, Vector2 A, Vector2 B) {
        return (A.x - O.x) * (B.y - O.y) - (A.y - O.y) * (B.x - O.x);
    }

    public static float areaOfChord( float radius, float height ) {
        // A height above 2r returns the full disc area, while a height between r and 2r still
        // uses the segment formula.
        if( height > 2f * radius )
            return Mathf.PI * radius * radius;

        // At h = r this gives half the disc, and at h = 2r, where acos(-1) = π and the square root
        // is 0, it gives the whole disc.
        float lhs = radius * radius * Mathf.Acos(1f - height / radius);
        float rhs = (radius - height) * Mathf.Sqrt(2f * radius * height - height * height);
        
        return lhs - rhs;
    }
}
