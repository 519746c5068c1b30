/*
 * A 2D line that can be an infinite line, a ray bounded at one of its points, or a segment.
 * CalcIntersectPoint finds where two lines cross as parameters along each line, and ClipStart and
 * ClipEnd cut a line at such a point. The GetTypeAfterClip methods record which end is now
 * bounded. CalcWhichSide sorts another line's endpoints by the sign of a 2D cross product, and
 * DrawDebug draws each type, with the open ends extended and marked by arrowheads.
 */
using System;
using UnityEngine;

/// <summary>
/// RayFwd is bounded at p0 and runs on past p1; RayRev is bounded at p1 and runs back past p0. Both
/// DrawDebug and the bounds test in CalcIntersectPoint treat them this way.
/// </summary>
public struct Line
{
    public enum Type
    {
        Infinite,
        RayFwd, RayRev, 
        Segment,
    }
    public Type type;

    public Vector2 p0, p1;
    public Color color;

    public Line(Vector2 p0, Vector2 p1, Type type = Type.Segment, Color? color = null)
    {
        this.p0 = p0;
        this.p1 = p1;
        this.type = type;
        // With no colour given: infinite is green, segment is orange, and either ray is yellow.
        this.color = (color != null)? color.Value :
            (type == Type.Infinite) ? Color.green :
            (type == Type.Segment) ? new Color(1f, 0.6f, 0f) : Color.yellow;
    }

    public Line ClipStart(float fract, Vector2 pointOfIntersection)
    {
        // For fract below 1 the line keeps p1 as its end. Otherwise the p0→p1 vector is moved to
        // start at the point, so p0 (0,0), p1 (1,0) clipped at (2,0) gives (2,0)–(3,0). The new
        // line takes its type's default colour, not this line's colour.
        var new_type = GetTypeAfterClipStart(type);
        if(fract < 1f)
        {
            return new Line(pointOfIntersection, p1, new_type);
        }
        else
        {
            var delta = p1 - p0;
            return new Line(pointOfIntersection, pointOfIntersection + delta, new_type);
        }
    }

    public Line ClipEnd(float fract, Vector2 pointOfIntersection)
    {
        // Mirrors ClipStart: for fract at or below 0, the vector is moved to end at the point, so
        // (0,0)–(1,0) clipped at (-1,0) gives (-2,0)–(-1,0).
        var new_type = GetTypeAfterClipEnd(type);
        if(fract > 0)
        {
            return new Line(p0, pointOfIntersection, new_type);
        }
        else
        {
            var delta = p1 - p0;
            return new Line(pointOfIntersection - delta, pointOfIntersection, new_type);
        }
    }

    /// <summary>
    /// Cutting the start bounds p0: an infinite line becomes a forward ray and a reverse ray
    /// becomes a segment.
    /// </summary>
    public static Type GetTypeAfterClipStart(Type old)
    {
        switch(old)
        {
            case Type.Infinite: return Type.RayFwd;
            case Type.RayFwd: return Type.RayFwd;
            case Type.RayRev: return Type.Segment;
            case Type.Segment: return Type.Segment;
        }
        return Type.Infinite;
    }

    /// <summary>
    /// Cutting the end bounds p1: an infinite line becomes a reverse ray and a forward ray becomes
    /// a segment.
    /// </summary>
    public static Type GetTypeAfterClipEnd(Type old)
    {
        switch(old)
        {
            case Type.Infinite: return Type.RayRev;
            case Type.RayFwd: return Type.Segment;
            case Type.RayRev: return Type.RayRev;
            case Type.Segment: return Type.Segment;
        }
        return Type.Infinite;
    }
        
    public Side CalcWhichSide(Line other)
    {
        var u = p1 - p0;
        var v0 = other.p0 - p0;
        var v1 = other.p1 - p0;
        // For the line (0,0)–(1,0) and an endpoint (0,-1), crossZ = 0·0 − (−1)·1 = 1, so points
        // below a line pointing along +x count as Right. An endpoint lying on the line does not
        // stop Right or Left.
        float crossZ0 = v0.x * u.y - v0.y * u.x;
        float crossZ1 = v1.x * u.y - v1.y * u.x;
        if(crossZ0 == 0f && crossZ1 == 0f)
            return Side.Collinear;
        bool isRight = (crossZ0 >= 0 && crossZ1 >= 0);
        if(isRight) 
            return Side.Right;

        bool isLeft = (crossZ0 <= 0 && crossZ1 <= 0);
        return (isLeft)? Side.Left : Side.Both;
    }

    public enum Side : int
    {
        Unknown = 0,
        Collinear,
        Left,
        Right,
        Both,
    }

    /// <summary>
    /// t0 and t1 are parameters along e0 and e1; c0, c1 and cb are the raw cross products, filled
    /// in even when point stays null.
    /// </summary>
    public struct Intersection
    {
        public Vector2? point; // nullable!
        public float t0, t1;
        public float c0, c1, cb;
    }

    public static Intersection CalcIntersectPoint(Line e0, Line e1)
    {
        Vector2 u = e0.p1 - e0.p0;
        Vector2 v = e1.p1 - e1.p0;
        Vector2 t = e1.p0 - e0.p0;

        // Solving e0.p0 + t0·u = e1.p0 + t1·v gives t0 = (t×v)/(u×v) and t1 = (t×u)/(u×v); these
        // are the three cross products.
        float crossZt = t.x * u.y - t.y * u.x;
        float crossZn = t.x * v.y - t.y * v.x;
        float crossZu = u.x * v.y - u.y * v.x; // Denominator: 

        var result = new Intersection();
        result.c0 = crossZt; result.c1 = crossZn; result.cb = crossZu;

        // ERROR CONDITION
        if(Mathf.Abs(crossZu) < float.Epsilon) // Parallel 
            return result;

        // OK CONDITION - coplanar conditions (no-parallel but not-intersecting)
        if(Mathf.Abs(crossZt) <= float.Epsilon) // They're touching - no intersection results
            return result;

        // Example: e0 (0,0)–(2,0) and e1 (1,−1)–(1,1) give crossZt 2, crossZn 2 and crossZu 4, so
        // t0 = t1 = 0.5 and the point is (1,0).
        var fin_inv = 1f / crossZu;
        var lt0 = crossZn      * fin_inv;
        var lt1 = crossZt      * fin_inv;
        result.t0 = lt0; result.t1 = lt1;
        result.point = e0.p0 + lt0 * u;

        // A bounded start rejects t < 0 and a bounded end rejects t > 1 on that line; t0 and t1
        // keep their values even when the point is dropped.
        if(e0.type != Type.Infinite || e1.type != Type.Infinite)
        {
            var e0_clips_start = (e0.type == Type.Segment || e0.type == Type.RayFwd);
            var e1_clips_start = (e1.type == Type.Segment || e1.type == Type.RayFwd);
            var e0_clips_end = (e0.type == Type.Segment || e0.type == Type.RayRev);
            var e1_clips_end = (e1.type == Type.Segment || e1.type == Type.RayRev);

            if((e0_clips_start && lt0 < 0f) || (e1_clips_start && lt1 < 0f) ||
               (e0_clips_end && lt0 > 1f) || (e1_clips_end && lt1 > 1f))
            {
                result.point = null;
            }
        }

        return result;
    }

	public void DrawDebug()
    {
        if(type == Type.Segment)
        {
            Debug.DrawLine(p0, p1, color);
            return;
        }

        // Open ends are drawn 100000 times the direction vector away, to stand in for infinity on
        // screen.
        var delta = (p1 - p0) * 100000f;
        if(type == Type.Infinite)
        {
            Debug.DrawLine(p0 - delta, p1 + delta, color);
            DebugUtils.DrawArrowhead(p0, -delta, 0.03f, color);
            DebugUtils.DrawArrowhead(p1, delta, 0.03f, color);
        }
        else if(type == Type.RayFwd)
        {
            Debug.DrawLine(p0, p1 + delta, color);
            DebugUtils.DrawArrowhead(p1, delta, 0.03f, color);
        }
        else if(type == Type.RayRev)
        {
            Debug.DrawLine(p1, p0 - delta, color);
            DebugUtils.DrawArrowhead(p0, -delta, 0.03f, color);
        }
    }

}
