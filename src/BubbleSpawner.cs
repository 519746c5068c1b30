/*
 * Steers a blowfish to a vertex of the foam and has it blow a new cell there. Initialize places
 * the fish and picks a first target. Update picks a new target whenever the tracked vertex's
 * topology string changes, pushes the fish along with the target's acceleration, and raises
 * goodToBlow once a bubble is pending and its countdown has run. The fish calls spawnBubble back
 * through onBubbleBlow, which creates the cell with a randomised pressure and a colour drawn from
 * the card deck, settles the pending count and chooses the next target.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using ArrayExtensions;
using VectorExtensions;

[System.Serializable]
public class BubbleSpawner
{
    public enum Trigger
    {
        Off,
        AfterMoves,
        Continuous,
    }

    public enum Location
    {
        OutsideVertex,
        InsideVertex,
        Center,
        NearbyFish,
        CloseToMarker,
        NearPrevFill,
        AnyVertex,
    }

    [System.Serializable]
    public struct Range
    {
        public int lo;
        public int hi;
        public Range(int lo, int hi) { this.lo = lo; this.hi = hi; }
        /// <summary>
        /// Random.Range on ints leaves out its upper bound, so hi+1 makes hi reachable: lo 2 and hi
        /// 4 yield 2, 3 or 4.
        /// </summary>
        public int value { get { return Random.Range(lo, hi+1); } }
    }

    /// <summary>
    /// Update raises goodToBlow once delay minus the fish's blow animation length has passed since
    /// the countdown began: with 2 and a 0.5 s animation, the fish may blow after 1.5 s.
    /// </summary>
    [Range(0.1f, 10f)]
    public float delay        = 2.0f;

    [Range(0.1f, 4f)]
    public float pressureScale = 1.0f;

    /// <summary>
    /// Spread of the pressure factor in spawnBubble: 30 gives a factor between 1/1.3 (about 0.77)
    /// and 1.3.
    /// </summary>
    [Range(0f, 100f)]
    public int randomPercentage = 30;

    public float bubblesPerTrigger = 1.0f;

    public ColorCard.Deck deckDesign = new ColorCard.Deck();

    //----------------------------------------------------------

    public BubbleSpawner.Trigger trigger;
    public BubbleSpawner.Location location;

    /// <summary>
    /// Pending count at or above which spawnBubble, on every other spawn, sends the next target to
    /// the closest candidate so the fish travels less.
    /// </summary>
    const int catchupThreshold = 4;

    public bool active        { get { return this.trigger != BubbleSpawner.Trigger.Off && !this.paused; } }
    public bool pending       { get { return this.countPending > 0 && this.active; } }

    //----------------------------------------------------------

    private GameController game;
    private Foam foam;
    private bool paused;

    /// <summary>
    /// Filled from getTopology of the current target and compared with topologyPrev, the snapshot
    /// taken when it was chosen; any difference makes Update pick a new target.
    /// </summary>
    private StringBuilder topology     = new StringBuilder(128);
    private StringBuilder topologyPrev = new StringBuilder(128);

    private float minSpawnDistance = 0.5f;

    private AI_Blowfish blowfish;
    private Foam.Vertex vertexTarget;
    private Vector2     posTargetPrev;
    private Vector2     velTargetPrev;

    private int countPending;
    private float bubbleThreshold;
    /// <summary>
    /// TIME_COUNTDOWN_DISABLED here means no countdown is running; Update replaces it with
    /// Time.time on the first frame a bubble is pending.
    /// </summary>
    private float timeBeginWait = TIME_COUNTDOWN_DISABLED;
    private bool playingCatchup;

    private CardDeck<ColorCard> deck = new CardDeck<ColorCard>();

    //----------------------------------------------------------

    private const float         TIME_COUNTDOWN_DISABLED = 1.7014117e+38f;
    /// <summary>
    /// Written first by SaveState; LoadState reads the deck only from streams of version 2 or
    /// later.
    /// </summary>
    private const ushort        STREAM_VERSION          = 2;

    //----------------------------------------------------------

    public void Initialize(GameController game, float minSpawnDistance, AI_Blowfish blowfish)
    {
        // setupBlowfish must run before computeNextTarget, which notifies the fish. Continuous
        // starts owing one bubble because spawnBubble never decrements the count in that mode.
        this.minSpawnDistance = minSpawnDistance;
        this.game             = game;
        this.foam             = game.foam;

        setupBlowfish(blowfish);

        this.paused           = false;
        this.vertexTarget     = null;
        this.topologyPrev.Length = 0;
        this.posTargetPrev    = this.velTargetPrev = Vector2.zero;
        this.deck.Build(this.deckDesign.definition, this.deckDesign.shuffled);
        this.countPending     = this.trigger == Trigger.Continuous ? 1 : 0;
        this.bubbleThreshold  = 0.0f;
        this.timeBeginWait    = TIME_COUNTDOWN_DISABLED;

        computeNextTarget();
    }

    public void pause(bool en)  { this.paused = en; }

    /// <summary>
    /// With foam cleared, Update and spawnBubble return early until Initialize runs again.
    /// </summary>
    public void cleanup()
    {
        if (this.blowfish && this.blowfish.gameObject)
            this.blowfish.gameObject.SetActive(false);
        this.foam = null;
        this.blowfish = null;
    }

    public void setupBlowfish(AI_Blowfish blowfish)
    {
        // Outside Center the fish starts just beyond the left or right edge of the view, at half
        // the view width plus twice its waiting distance, within 97% of the half-height, turned so
        // its up axis faces the origin. It stays inactive until an OnEvent method or OnTrigger
        // shows it.
        float cameraSize = Camera.main.orthographicSize;
        float x = (Random.value > 0.5f ? 1 : -1) * (cameraSize * ScreenAspectManager.width / ScreenAspectManager.height + (blowfish.distanceToWait * 2));
        float y = Random.Range(-0.97f, 0.97f) * cameraSize;
        Quaternion r = Quaternion.FromToRotation(Vector3.up, new Vector3(-x, -y));

        bool center = this.location == Location.Center;
        if (center)
        {
            x = y = 0.0f;
            r = Quaternion.AngleAxis(Random.Range(0f, 360f), -Vector3.forward);
        }

        this.blowfish = blowfish;
        this.blowfish.goodToBlow                = false;
        this.blowfish.onBubbleBlow              = spawnBubble;
        blowfish.transform.localPosition        = new Vector3(x, y, blowfish.transform.localPosition.z);
        blowfish.transform.rotation             = r;
        blowfish.gameObject.SetActive(false);
    }

    public static BubbleSpawner CreateDefault(Trigger trigger = Trigger.Off)
    {
        // Default deck of 24 cards, half of them clear and two of each of six colours.
        return new BubbleSpawner
        {
            trigger = trigger,
            deckDesign =
            {
                definition = new ColorCard[]
                {
                    new ColorCard(Foam.Cell.Color.clear, 12),
                    new ColorCard(Foam.Cell.Color.red, 2),
                    new ColorCard(Foam.Cell.Color.yellow, 2),
                    new ColorCard(Foam.Cell.Color.blue, 2),
                    new ColorCard(Foam.Cell.Color.orange, 2),
                    new ColorCard(Foam.Cell.Color.green, 2),
                    new ColorCard(Foam.Cell.Color.purple, 2),
                },
            },
        };
    }

    public void OnEventVisible()
    {
        // Before the event begins only a Center spawner shows its fish; OnEventBegin shows it for
        // any trigger but Off.
        this.blowfish.gameObject.SetActive(this.location == Location.Center && !(trigger == Trigger.Off));
    }

    public void OnEventBegin()
    {
        this.blowfish.gameObject.SetActive(!(trigger == Trigger.Off));
    }

    public void OnTrigger(bool force = false)
    {
        // Only AfterMoves spawners count triggers unless force is set; each one owes one more
        // bubble and shows the fish.
        if (trigger == Trigger.AfterMoves || force)
        {
            countPending++;
            blowfish.gameObject.SetActive(true);
        }
    }

    public void Update(bool allowSpawn = true)
    {
        if (!active || this.foam == null)
            return;

        bool retarget = true;

        // No target, or a target whose surrounding topology changed since it was chosen, calls for
        // a new one.
        if (vertexTarget != null)
        {
            this.vertexTarget.getTopology(topology);
            retarget = topology.CompareTo(topologyPrev) != 0;
        }

        //----------------------------------------

        // for infinite levels, just keep spawning blowfish forever
        LevelAsset l = game.level;
        // An empty foam in an infinite level would leave nothing to spawn, so one bubble is made
        // pending; the fallback below then targets a vertex made at the origin.
        if (countPending == 0 && foam.vertices.Count == 0 && l && l.isInfinite)
        {
            countPending = 1;
            retarget = true;
        }

        //----------------------------------------

        if (retarget)
        {
            // Prefers the candidate nearest the previous target, then any vertex nearest it, then
            // a new vertex at the origin when the foam is empty.
            vertexTarget = findPotentialTargetVertices(location).FindClosestTo(posTargetPrev);
            if (vertexTarget == null)
            {
                if (foam.vertices.Count == 0)
                    vertexTarget = new Foam.Vertex(0, Vector2.zero);
                else
                    vertexTarget = foam.vertices.FindClosestTo(posTargetPrev);
            }

            posTargetPrev  = vertexTarget.point;
            velTargetPrev  = vertexTarget.body.velocity;
            vertexTarget.getTopology(topologyPrev);
        }

        //----------------------------------------

        blowfish.targetToTrack  = vertexTarget.point;
        // Cleared every frame, so goodToBlow holds only on frames where the countdown check below
        // passes.
        blowfish.goodToBlow     = false;

        if (Time.smoothDeltaTime > 0.008f && blowfish.gameObject.activeSelf && blowfish.distForOrienation > 0) // rejecting excessive change in delta time
        {
            // t is 1 at the target and falls linearly to 0 at distForOrienation; at half that
            // distance the fish gets an impulse of half its mass times the target's estimated
            // acceleration, so it drifts with the vertex.
            float        t = 1.0f - Mathf.Clamp01(Vector2.Distance(vertexTarget.point, blowfish.transform.localPosition) / blowfish.distForOrienation);
            Vector2 accel = (vertexTarget.body.velocity - velTargetPrev) / Time.smoothDeltaTime;
            blowfish.body.AddForce(t * blowfish.body.mass * accel, ForceMode2D.Impulse);
        }
        velTargetPrev = vertexTarget.body.velocity;

        //----------------------------------------

        if (this.countPending > 0 && allowSpawn)
        {
            // The first pending frame only starts the countdown; later frames compare the elapsed
            // time.
            float timeSinceCountdown = Time.time - this.timeBeginWait;
            if (timeBeginWait == TIME_COUNTDOWN_DISABLED)
                this.timeBeginWait = Time.time;
            else if (timeSinceCountdown >= (delay - this.blowfish.durationOfBlowAnimation))
            {
                this.blowfish.goodToBlow = true;
            }
        }
    }

    // Triggered by blowfish
    private void spawnBubble()
    {
        if (!active || this.foam == null || vertexTarget == null)
            return;

        // rangeMin and rangeMax are both 1 + randomPercentage/100, so the factor lies between its
        // reciprocal and itself.
        float rangeMin          = 1.0f + (0.01f * randomPercentage);
        float rangeMax          = rangeMin;
        float pressure          = this.pressureScale * this.game.physics.pressureInside * Random.Range(1.0f / rangeMin, rangeMax);
        ColorCard card          = deck.Draw();
        Foam.Cell nucleus       = this.foam.MakeCellAt(vertexTarget, pressure, card.color, card.content);

        // are we adding to an existing match?
        game.checkForAddOnMatch(nucleus);

        // With bubblesPerTrigger 3, the first two blows leave the count at 1 and 2, so force is
        // true and countPending is kept; the third reaches 3, drops to 0 and settles one trigger.
        // With 1 the count returns to 0 on every blow.
        bubbleThreshold ++;

        if(bubbleThreshold >= bubblesPerTrigger)
        {
            bubbleThreshold -= bubblesPerTrigger;
        }

        bool force = bubbleThreshold >= 1f; 
        if (this.trigger != Trigger.Continuous && bubbleThreshold < 1f)
        {
            this.countPending--;
            // While the backlog stays at catchupThreshold or more this alternates true and false,
            // forcing every other target to the closest candidate.
            this.playingCatchup = !this.playingCatchup && this.countPending >= catchupThreshold;
            force = force || this.playingCatchup;
        }

        computeNextTarget(force);
        
        // A remaining backlog restarts the countdown at once; otherwise the countdown is switched
        // off.
        this.timeBeginWait = this.countPending > 0 ? Time.time : TIME_COUNTDOWN_DISABLED;
    }

    /// <summary>
    /// Up to five random picks look for a candidate at least minSpawnDistance from the previous
    /// target, and the fifth is kept even if too close; locations from Center onward in the enum
    /// skip that test. forceClosest narrows the candidates to the one nearest the previous target.
    /// No candidates leave vertexTarget null.
    /// </summary>
    private void computeNextTarget(bool forceClosest = false)    // but not too close
    {
        if (!active)
            return;

        this.vertexTarget = null;

        IEnumerable<Foam.Vertex> candidates = findPotentialTargetVertices(this.location);
        if (forceClosest)
            candidates = OneVertexSet(candidates.FindClosestTo(posTargetPrev));
        
        int numCandidates = candidates.Count();
        if(numCandidates == 0)
            return;

        float sqDistance = this.minSpawnDistance * this.minSpawnDistance;
        for (int attempts = 5; attempts > 0; attempts --)
        {
            this.vertexTarget = candidates.ElementAt(UnityEngine.Random.Range(0, numCandidates));
            if ((int)this.location >= (int)BubbleSpawner.Location.Center || (this.vertexTarget.point - this.posTargetPrev).sqrMagnitude >= sqDistance)
                break;
        }

        this.posTargetPrev = this.vertexTarget.point;
        vertexTarget.getTopology(topologyPrev);
        blowfish.notifyOfNewTarget(posTargetPrev);
    }

    /// <summary>
    /// Outside keeps vertices whose inside-cell count differs from their edge count, Inside the
    /// rest. The nearby cases add the single closest vertex to those within 0.5, or about 0.707, so
    /// the set is not empty while the foam has vertices and may list that vertex twice.
    /// </summary>
    private IEnumerable<Foam.Vertex> findPotentialTargetVertices(Location location)
    {
        Vector2 pos;
        switch (location)
        {
            case BubbleSpawner.Location.AnyVertex:
            {
                return this.foam.vertices;
            }
            case BubbleSpawner.Location.OutsideVertex:
            {
                return this.foam.vertices.Where(v => v.countInsideCells != v.edges.Count);
            }
            case BubbleSpawner.Location.InsideVertex:
            {
                return this.foam.vertices.Where(v => v.countInsideCells == v.edges.Count);
            }
            case BubbleSpawner.Location.Center:
            {
                return OneVertexSet(this.foam.vertices.FindClosestTo(Vector2.zero));
            }
            case BubbleSpawner.Location.NearbyFish:
            {
                pos = blowfish.transform.localPosition;
                Foam.Vertex closest = this.foam.vertices.FindClosestTo(pos);
                IEnumerable<Foam.Vertex> nearby = this.foam.vertices.Where(v => v.point.DistanceSqTo(pos) < 0.25f /* 0.5^2 = 0.25 */);
                return closest != null ? nearby.Concat(closest) : nearby;
            }
            case BubbleSpawner.Location.CloseToMarker:
            {
                // Only the first marker whose AI is not an AI_Predator is used; with none, the set
                // is empty.
                for (int i = 0, icount = game.countMarkers; i < icount; ++i)
                {
                    Marker m = game.getMarker(i);
                    if(m.componentWithAI is AI_Predator)
                        continue;
                    pos = m.transform.localPosition;
                    Foam.Vertex closest = this.foam.vertices.FindClosestTo(pos);
                    IEnumerable<Foam.Vertex> nearby = this.foam.vertices.Where(v => v.point.DistanceSqTo(pos) < 0.5f /* 0.707^2 = 0.5 */);
                    return closest != null ? nearby.Concat(closest) : nearby;
                }
                return OneVertexSet(null);
            }
            case BubbleSpawner.Location.NearPrevFill:
            {
                pos = game.pointOfPrevFill;
                Foam.Vertex closest = this.foam.vertices.FindClosestTo(pos);
                IEnumerable<Foam.Vertex> nearby = this.foam.vertices.Where(v => v.point.DistanceSqTo(pos) < 0.5f /* 0.707^2 = 0.5 */);
                return closest != null ? nearby.Concat(closest) : nearby;
            }
        }
        return null;
    }

    private Foam.Vertex[] emptySet = new Foam.Vertex[0];
    private Foam.Vertex[] singleSet = new Foam.Vertex[1];
    /// <summary>
    /// One array is reused for every call, so the returned set changes on the next call and must
    /// not be kept.
    /// </summary>
    private Foam.Vertex[] OneVertexSet(Foam.Vertex item)
    {
        if (item == null)
            return this.emptySet;
        this.singleSet[0] = item;
        return this.singleSet;
    }

    //---------------------------------------------

    public void SaveState(System.IO.Stream stream, System.Runtime.Serialization.IFormatter formatter)
    {
        formatter.Serialize(stream, STREAM_VERSION);
        // The target is saved as its index in foam.vertices; -1 stands for no foam, and LoadState
        // treats any out-of-range index as no target.
        int save_vertexTarget_index = this.foam == null ? -1 : this.foam.vertices.IndexOf(vertexTarget);
        formatter.Serialize(stream, save_vertexTarget_index);
        formatter.Serialize(stream, countPending);
        formatter.Serialize(stream, bubbleThreshold);
        formatter.Serialize(stream, this.deck);
    }

    /// <summary>
    /// Reads fields in SaveState's order and needs foam set, so Initialize must come first. Streams
    /// older than version 2 keep the current deck, and the countdown restarts rather than resuming.
    /// </summary>
    public void LoadState(System.IO.Stream stream, System.Runtime.Serialization.IFormatter formatter)
    {
        ushort streamVersion = (ushort)formatter.Deserialize(stream);
        int load_vertexTarget_index = (int)formatter.Deserialize(stream);
        if (load_vertexTarget_index < 0 || load_vertexTarget_index >= foam.vertices.Count)
        {
            this.vertexTarget = null;
            this.posTargetPrev = this.velTargetPrev = Vector2.zero;
            this.topologyPrev.Length = 0;
        }
        else
        {
            this.vertexTarget           = foam.vertices[load_vertexTarget_index];
            this.posTargetPrev          = vertexTarget.point;
            this.velTargetPrev          = vertexTarget.body.velocity;
            vertexTarget.getTopology(topologyPrev);
        }
        countPending                = (int)formatter.Deserialize(stream);
        bubbleThreshold             = (float)formatter.Deserialize(stream);
        if (streamVersion >= 2)
        {
            this.deck                   = (CardDeck<ColorCard>)formatter.Deserialize(stream);
            this.deck.DefineNextBuild(this.deckDesign.definition, this.deckDesign.shuffled);
        }
        timeBeginWait               = TIME_COUNTDOWN_DISABLED;
    }
}
