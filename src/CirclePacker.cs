/*
 * Scatters circles of random radii inside a rectangle and relaxes them each physics step until
 * they stop overlapping. restart seeds Unity's random generator, allocates the seed array and the
 * shuffle table disorder, and runs simulate prepumpIterations times; FixedUpdate then calls
 * simulate once per step. Each simulate call may add seeds while the estimated covered area is
 * below maxCoverage, pushes seeds against the walls or away from the centre, sorts seeds by y,
 * then separates overlapping pairs found by a y-window scan. The coverage total from one call
 * decides whether the next call spawns.
 */
using UnityEngine;
using VectorExtensions;

[Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.NullChecks, false)]
[Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.ArrayBoundsChecks, false)]
public class CirclePacker : MonoBehaviour
{
	[Tooltip("0 means use the main camera height or aspect proportional to width")]
    public float height;
    
	[HideInInspector]
	public BubbleSeed[] seeds;
	[HideInInspector]
    public int numBubbles;
    /// <summary>
    /// Shuffled processing order: the first numBubbles entries are a permutation of
    /// 0..numBubbles-1, so each live seed is visited once per pass in random order.
    /// </summary>
    private short[] disorder;
    private int iterations;
    /// <summary>
    /// Estimated area covered by seeds in world units, computed at the end of simulate and compared
    /// with maxCoverage times the field area on the next call.
    /// </summary>
    private float coverage;

    public int maxBubbles = 1000;
    [Range (1, 100)]
    public int newPerFrame = 10;
    [Range (0.5f, 1)]
    public float maxCoverage = 65f/100;
    public float minRadius = 0.2f;
    public float maxRadius = 0.8f;
    public AnimationCurve sizeDistribution = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public float radiusOfSeparation = 0.001f;
    [Tooltip("Positive to push inward, negative to push outward")]
    public float forceToCenter = -0.05f;
    public float dampingSeparation = 0.5f;

    [Tooltip("0 means use the main camera width or aspect proportional to height")]
    public float width = 15;
    [Tooltip("Shrink the height by this amount to create the rendering viewport")]
    public float underscan = 1f;
    [Range (0, 1)]
    public float spawnArea = 0.9f;

    public int prepumpIterations = 500;
    public int randomSeed = 1;

	/// <summary>
	/// Field dimensions in world units. Example: orthographicSize 5 and aspect 1.6 give a 16 by 10
	/// camera view; width 15 with height 0 gives 15 by 9.375, both zero gives 16 by 10, and both
	/// set are returned unchanged.
	/// </summary>
	public Vector2 size
	{
		get
		{
			float capY = 2 * Camera.main.orthographicSize;
			float aspectRatio = Camera.main.aspect;
			if (width + height == 0f)
			{
				return new Vector2(capY * aspectRatio, capY);
			}

			if (height == 0f)
			{
				return new Vector2(width, width/aspectRatio);
			}

			if (width == 0f)
			{
				return new Vector2(height * aspectRatio, height);
			}

			return new Vector2(width, height);
		}
	}
    
    public Vector2 viewport
    {
        get
        {
            float capY = size.y;
            // Scales both axes by one ratio, so the height shrinks by exactly underscan and the
            // aspect is kept: height 9.375 with underscan 1 gives factor 0.893 and a 13.4 by 8.375
            // viewport.
            float scaleDown = (capY-underscan)/capY;
            return size * scaleDown;
        }
    }

	public void restart(bool gotoNextSeed = true)
	{
        clear();

        // Seeds the generator with the current value before advancing it, so restart(false)
        // replays the same layout and restart() moves on to the next one.
        UnityEngine.Random.InitState(randomSeed);
        if ( gotoNextSeed ) {
            randomSeed++;
        }

        seeds = new BubbleSeed[maxBubbles];
        disorder = new short[maxBubbles];
        // The counter and the entries are short, so maxBubbles has to stay within short's range.
        for (short k = 0; k < (short)maxBubbles; k++)
        {
            disorder[k] = k;
        }

        coverage = 0;
        iterations = 0;

        // Runs the relaxation ahead of time, so the first rendered frame already shows the result
        // of prepumpIterations steps.
        for (int k = 0; k < prepumpIterations; k++)
        {
            simulate();
        }
    }

    public void clear()
    {
        seeds = null;
        numBubbles = 0;
    }

    void OnEnable()
    {
        restart();
    }

    void OnDisable()
    {
        clear();
    }

    void FixedUpdate()
    {
        simulate();
    }

    public void simulate()
    {
        iterations++;
        
        var size = this.size;
        
        var hwidth = 0.5f * size.x;
        var hheight = 0.5f * size.y;

        var newBubbleAllowed = false;
        // Spawning stops once the previous call's coverage reaches maxCoverage of the field area;
        // newBubbleAllowed also gates the centre force below.
        if ( coverage < maxCoverage * size.x * size.y ) {
            newBubbleAllowed = true;
            
            // Insets both axes by the same pad, the smaller of the two spawnArea margins:
            // half-size 7.5 by 4 with spawnArea 0.9 gives pad 0.4 and spawn ranges of ±7.1 and
            // ±3.6.
            var pad = Mathf.Min(hwidth - hwidth*spawnArea, hheight - hheight*spawnArea);
            var newMaxWidth = hwidth - pad;
            var newMaxHeight = hheight - pad;

            for ( int j=0; j < newPerFrame && numBubbles < maxBubbles; j++ ) {                
                // sizeDistribution reshapes a uniform sample before it is mapped between minRadius
                // and maxRadius.
                var t0 = sizeDistribution.Evaluate(UnityEngine.Random.Range(0f, 1f));

                Vector2 c = new Vector2(
                    UnityEngine.Random.Range(-newMaxWidth, newMaxWidth),
                    UnityEngine.Random.Range(-newMaxHeight, newMaxHeight));
                    
                seeds[numBubbles] = new BubbleSeed(c,
                    Mathf.Lerp(minRadius, maxRadius, t0),
                    Foam.Cell.Color.clear);
                
                // Swaps the new index into a random earlier slot; for the first seed Range(0, 0)
                // returns 0, so the swap does nothing and disorder stays a permutation.
                ArrayExtensions.Extensions.Swap(disorder, numBubbles, UnityEngine.Random.Range(0, numBubbles));
                    
                numBubbles++;
            }
        }
        
        coverage = 0;

        float areaOutsideWalls = 0;
        // Wall handling only runs when the centre force pushes outward; it adds the circle-segment
        // area past each wall and clamps centres that left the field onto the wall line.
        if ( forceToCenter <= 0 ) {
            for (int k = 0; k < numBubbles; k++)
            {
                var index = disorder[k];
                var blob = seeds[index];

                var r0 = blob.radius;
                var maxWidth = hwidth - r0;
                var maxHeight = hheight - r0;
                
                if (blob.center.x < -maxWidth)
                {
                    // Penetration depth is how far the centre is past the radius-inset bound:
                    // centre x -7.3 with radius 0.5 and half-width 7.5 gives 0.3.
                    areaOutsideWalls += CompGeom.areaOfChord(r0, -maxWidth - blob.center.x);
                    if ( blob.center.x < -hwidth ) {
                        blob.center = new Vector2(-hwidth, blob.center.y);
                    }
                }
                else if (blob.center.x > maxWidth)
                {
                    areaOutsideWalls += CompGeom.areaOfChord(r0, blob.center.x - maxWidth);
                    if ( blob.center.x > hwidth ) {
                        blob.center = new Vector2(hwidth, blob.center.y);
                    }
                }
                
                if (blob.center.y < -maxHeight)
                {
                    areaOutsideWalls += CompGeom.areaOfChord(r0, -maxHeight - blob.center.y);
                    if ( blob.center.y < -hheight ) {
                        blob.center = new Vector2(blob.center.x, -hheight);
                    }
                }
                else if (blob.center.y > maxHeight)
                {
                    areaOutsideWalls += CompGeom.areaOfChord(r0, blob.center.y - maxHeight);
                    if ( blob.center.y > hheight ) {
                        blob.center = new Vector2(blob.center.x, hheight);
                    }
                }
            }
        }
        
        if ( newBubbleAllowed ) {
            for (int k = 0; k < numBubbles; k++)
            {
                var index = disorder[k];
                var blob = seeds[index];
                
                // Moves each seed along its centre direction by radius times forceToCenter; at
                // -0.05 a seed of radius 0.5 moves 0.025 outward per step. A seed exactly at the
                // origin has a zero normalized vector and does not move.
                blob.center -= (blob.radius * blob.center.normalized) * forceToCenter;
            }
        }

        // Insertion sort keeping seeds ordered by ascending centre y, which the windowed neighbour
        // scan below depends on.
        for (int j = 1; j < numBubbles; j++)
        {
            BubbleSeed blobj = seeds[j];
            float yi;
            float yj = blobj.center.y;
            for (int i = j; i > 0; i--)
            {                    
                BubbleSeed blobi = seeds[i-1];
                yi = blobi.center.y;
                if (yj < yi)
                {
                    ArrayExtensions.Extensions.Swap(seeds, i, i-1);
                    yi = yj;
                }
                else
                    break;
                yj = yi;
            }
        }
    
        for (int j = 0; j < numBubbles; j++)
        {
            var index = disorder[j];
            var blob = seeds[index];

            var bloba = blob.radius * blob.radius;
            coverage += bloba;
            
            // When radii stay at most maxRadius, only seeds within radius plus maxRadius below
            // this centre can touch it, so the scan down the y-sorted array stops at the first
            // seed under yMax: centre y 2, radius 0.5 and maxRadius 0.8 stop below 0.7.
            var yMax = blob.center.y - blob.radius - maxRadius;
            for (int i = index - 1; i >= 0; i--)
            {                    
                var bub = seeds[i];

                if (bub.center.y < yMax)
                    break;

                var radiiDistSq = blob.center.DistanceSqTo(bub.center);
                var radiiSumWithROfSep = blob.radius + bub.radius + radiusOfSeparation;

                if ( radiiDistSq < radiiSumWithROfSep*radiiSumWithROfSep )
                {
                    var direction = bub.center - blob.center;
                    var radiiDist = Mathf.Sqrt(radiiDistSq);

                    // direction has length radiiDist, so the push has length dampingSeparation
                    // times the overlap and the two seeds move apart by it each: radii 0.5 and
                    // 0.3, separation 0.001 and distance 0.6 give overlap 0.201 and, at damping
                    // 0.5, a move of about 0.1 each.
                    Vector2 push = dampingSeparation * (radiiSumWithROfSep - radiiDist) / radiiDist * direction;

                    blob.center -= push;
                    bub.center += push;
                }
            }
         
            // Same window scan upward through later seeds, stopping at the first centre above this
            // centre plus its radius plus maxRadius.
            yMax = blob.center.y + blob.radius + maxRadius;
            for (var i = index + 1; i < numBubbles; i++)
            {                    
                var bub = seeds[i];

                if (bub.center.y > yMax)
                    break;
                
                var radiiDistSq = blob.center.DistanceSqTo(bub.center);
                var radiiSumWithROfSep = blob.radius + bub.radius + radiusOfSeparation;

                if ( radiiDistSq < radiiSumWithROfSep*radiiSumWithROfSep )
                {
                    var direction = bub.center - blob.center;
                    var radiiDist = Mathf.Sqrt(radiiDistSq);
                    
                    Vector2 push = dampingSeparation * (radiiSumWithROfSep - radiiDist) / radiiDist * direction;

                    blob.center -= push;
                    bub.center += push;
                }
            }
        }

        // Coverage is pi times the summed squared radii minus the parts cut off by the walls;
        // pairwise overlaps are not subtracted.
        coverage = coverage * Mathf.PI - areaOutsideWalls;
    }
}
