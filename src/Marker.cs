/*
 * A sprite marker that sits in a foam cell. After spawning it stays disabled for
 * durationOfSummoningSickness while a coroutine keeps it at its cell's centre, then it switches
 * its AI component, colliders and itself back on. Each frame it compares the cell's area with the
 * area needed by all markers in that cell. When space is short it either shrinks and stops the
 * cell deflating, or breaks one of the cell's edges. It also finds the cell's longest outside edge
 * and enumerates markers in neighbouring cells.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Foam;

[RequireComponent(typeof(SpriteRenderer))]
public class Marker : MonoBehaviour
{
#pragma warning disable 0649
    [System.NonSerialized, HideInInspector]
    public Foam.Cell cell = null;
    public bool happy = false;

    public bool shrinkToFit = true;
    /// <summary>
    /// Scales areaOfMe in the sum of needed area; 1.25 asks for a quarter more than the sprite's
    /// ellipse.
    /// </summary>
    public float areaFudgeFactor = 1.25f;
    public float durationOfSummoningSickness = 1f;

    [System.NonSerialized, HideInInspector]
    public GameController game = null;

    /// <summary>
    /// When set, it is switched on and off with the marker and does the positioning; Update
    /// recentres the marker only when this is null.
    /// </summary>
    public MonoBehaviour componentWithAI = null;

    protected float areaOfMe;
    protected Vector3 scaleNormal;
    protected float timeOfBirth;
#pragma warning restore 0649

    public float age { get { return Time.time - timeOfBirth; } }

    private void Awake()
    {
        timeOfBirth = Time.time;

        game = FindObjectOfType<GameController>();

        // At zero or below, the marker stays enabled from the start and no coroutine runs.
        if(durationOfSummoningSickness > 0f)
        {
            enableMarker(false);
            StartCoroutine(enableAfterSummoningSickness());
        }
    }

    void Start()
    {
        var bounds = GetComponent<SpriteRenderer>().bounds;

        var width = bounds.size.x;
        var height = bounds.size.y;

        // Area of the ellipse inscribed in the sprite bounds, π·w·h/4; a 1×1 sprite gives about
        // 0.785. The 0.1 floor keeps each marker's share of the needed area above zero.
        areaOfMe = width * height * Mathf.PI / 4f;
        areaOfMe = Mathf.Max(areaOfMe, 0.1f);

        // Shrinking in Update scales relative to this value.
        scaleNormal = transform.localScale;
    }

    IEnumerator enableAfterSummoningSickness()
    {
        while(age < durationOfSummoningSickness)
        {
            // Unity keeps running coroutines on a disabled component, so this loop moves the
            // marker while Update is off.
            yield return null;

            if(cell != null)
                transform.position = (Vector3)cell.calculateCenter();
        }
        enableMarker(true);
    }

    void enableMarker(bool en)
    {
        if(componentWithAI)
            componentWithAI.enabled = en;

        var collider2dAnimator = GetComponent<Collider2DAnimator>();
        if(collider2dAnimator)
            collider2dAnimator.enabled = en;

        // When a Collider2DAnimator is present, enabling leaves the colliders to it; disabling
        // always turns every Collider2D off.
        if(!collider2dAnimator || !en)
        {
            foreach(var collider in GetComponents<Collider2D>())
            {
                collider.enabled = en;
            }
        }

        enabled = en;
    }

    void Update()
    {
        if(!cell) return;

        if(game != null)
        {
            float areaNeeded = calculateAreaNeededForMarkers();

            if(cell.area < areaNeeded)
            {
                if(shrinkToFit)
                {
                    // Scales by the ratio of area to need: area 0.5 against a need of 1.0 gives
                    // half the normal scale.
                    transform.localScale = scaleNormal * cell.area / areaNeeded;
                    cell.stopDeflation();
                }
                else
                {
                    handleDeflatedBubble();
                }
            }
            else if(shrinkToFit)
            {
                transform.localScale = scaleNormal;
            }
        }

        if(componentWithAI == null)
            transform.localPosition = cell.calculateCenter();
    }

    void handleDeflatedBubble()
    {
        // When the cell mixes to black, an edge shared with a neighbour that also mixes to black
        // is broken first. Otherwise the longest outside edge is broken, and if that call returns
        // null, the last edge in the list is broken instead.
        var hub_burst = cell.colorMixesTo == Cell.Color.black;
        var nedges = cell.edges.Count;
        if(nedges == 0)
            return;

        Edge last_edge = null;
        for(int iedge = 0; iedge < nedges; ++iedge) // break an inner mix edge first!
        {
            var edge = cell.edges[iedge];
            var neighbor = edge.neighborOf(cell);
            last_edge = edge;

            var inner_mix = (neighbor.colorMixesTo == Cell.Color.black && hub_burst);
            if(inner_mix)
            {
                game.breakFoamEdge(edge);
                return;
            }
        }

        if(game.breakFoamEdge(findOutsideEdge()) == null)
        {
            if(last_edge != null)
                game.breakFoamEdge(last_edge);
        }
    }

    float calculateAreaNeededForMarkers()
    {
        // Sums every marker in this cell, this one included, so one cell's markers all compare
        // against the same total.
        int countMarkers = game.countMarkers;
        float areaNeeded = 0f;
        for(int i = 0; i < countMarkers; ++i)
        {
            var m = game.getMarker(i);
            if(m.cell != cell) continue;

            areaNeeded += m.areaOfMe * m.areaFudgeFactor;
        }
        return areaNeeded;
    }

    public Edge findOutsideEdge()
    {
        int nedges = cell.edges.Count;
        Edge edge = null;
        float longest = 0;
        // Picks the outside edge with the largest squared length; ties keep the earlier edge, and
        // a cell with no outside edge gives null.
        for(int iedge = 0; iedge < nedges; ++iedge)
        {
            Edge tempEdge = cell.edges[iedge];
            var lengthSqr = tempEdge.lengthSq;

            if(tempEdge.isOutside == false) continue;
            if(lengthSqr <= longest) continue;

            edge = tempEdge;
            longest = lengthSqr;
        }

        return edge;
    }

    public Rigidbody2D rigidBody
    {
        get
        {
            var me = componentWithAI as AI_Swim;
            if(me != null)
                return me.body;
            return null;
        }
    }



    public NeighborEnumerable neighbors { get { return new NeighborEnumerable(this); } }

    public struct NeighborEnumerable
    {
        Marker marker;
        public NeighborEnumerable(Marker m) { this.marker = m; }
        public NeighborEnumerator GetEnumerator() { return new NeighborEnumerator(marker); }
    }

    /// <summary>
    /// Pairs each edge of the hub's cell with each marker index, and yields markers whose cell lies
    /// across that edge. imarker wraps to 0 and advances iedge, and this state persists between
    /// calls, so two edges and three markers take at most six probes. A marker whose cell shares
    /// several edges with the hub's cell is yielded once per edge.
    /// </summary>
    public struct NeighborEnumerator : IEnumerator<Marker>
    {
        Marker hub;
        int iedge, imarker;
        Marker neighbor;

        public NeighborEnumerator(Marker marker) { hub = marker; iedge = 0; imarker = 0; neighbor = null; }

        public void Reset() { iedge = 0; imarker = 0; neighbor = null; }
        public void Dispose() { }
        public static implicit operator bool(NeighborEnumerator it)
        {
            // True while the hub has a cell and edges remain to scan.
            return it.hub.cell && it.iedge < it.hub.cell.edges.Count;
        }

        public object Current { get { return neighbor; } }
        Marker IEnumerator<Marker>.Current { get { return neighbor; } }

        public bool MoveNext()
        {
            // Ends at once when the hub has no cell or the game holds no markers.
            if(hub.cell == null)
                return false;

            neighbor = null;

            var countMarkers = hub.game.countMarkers;
            if(countMarkers == 0)
                return false;

            var countEdges = hub.cell.edges.Count;
            while(iedge < countEdges && neighbor == null)
            {
                var edge = hub.cell.edges[iedge];
                var neighborCell = edge.neighborOf(hub.cell);

                var marker = hub.game.getMarker(imarker++);
                if(marker.cell == neighborCell)
                {
                    neighbor = marker;
                }

                if(imarker >= countMarkers)
                {
                    imarker = 0;
                    iedge++;
                }
            }

            return (neighbor != null);
        }
    }

}
