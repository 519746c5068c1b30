/*
 * Linear search for the vertex whose point is nearest to pos, comparing squared distances to avoid
 * square roots; null for an empty sequence, and the earliest vertex wins ties.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.IL2CPP.CompilerServices;

[Il2CppSetOption(Option.NullChecks, false)]
[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
public static class FoamExtensions {
    public static Foam.Vertex FindClosestTo(this IEnumerable<Foam.Vertex> list, Vector2 pos){
        float dSqMin = float.MaxValue;
        Foam.Vertex closest = null;
        foreach (var v in list){
            float dSq = Vector2.SqrMagnitude (pos - v.point);
            if (dSq < dSqMin){
                dSqMin = dSq;
                closest = v;
            }
        }
        return closest;
    }
}
