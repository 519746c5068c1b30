/*
 * Shows per-colour collection counters in a HUD grid and animates small beads that fly from world
 * positions into them. createNewBeadAt converts a world point to canvas units, takes a bead from a
 * pool, shows its counter and starts flyBeadTo, which steers the bead each frame toward the
 * counter's circle. On arrival, the bead splashes, its colour's count is incremented and the
 * counter is refreshed. Every countForBounty beads of one colour, when bounties are enabled, a
 * particle effect plays, and during an active game activateBonus tints the move counter, spawns a
 * floater and raises eventActivateBounty. Spawned objects are tracked in active so clear can stop
 * every coroutine and destroy them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VectorExtensions;
using Color = UnityEngine.Color;
using CellColor = Foam.Cell.Color;

public class UIColorCounters : MonoBehaviour
{
    /// <summary>
    /// Raised from activateBonus once for each bonus that is activated.
    /// </summary>
    public delegate void OnActivateBounty();
    [HideInInspector]
    public event OnActivateBounty eventActivateBounty;

    /// <summary>
    /// A per-bead speed multiplier picked by the bead's hash &amp; 7, so beads launched together do
    /// not all move at the same speed.
    /// </summary>
    private static readonly float[] dither = new float[]
    {
        1, 0.9f, 1.1f, 0.85f, 0.93f, 1.05f, 0.97f, 1.08f,
    };

    /// <summary>
    /// Indices of a counter's children as read through GetChild.
    /// </summary>
    private static class Child
    {
        public const int Shadow = 0;
        public const int Goal   = 1;
        public const int Circle = 2;
        public const int Text   = 3;
    }

    #region Inspector
    public GameController   game = null;
    public GameObject       prefabBead = null;              // tiny little circles that shoot into UI
    public GameObject       prefabHitCounter;               // ring outline that appears (flare type effect)
    public Sprite           beadLightSprite;

    public Sprite           beadDarkSprite;

    public GameObject       prefabBonusFloatup = null;      // text letters as image slices
    public GameObject       prefabBonusEffect = null;       // firework on the move counter
    [Tooltip("Must have at least 3 color keys:\n* second is replaced with burst color\n* last is replaced with move circle color")]
    public Gradient         gradientMoveBurst = null;
    public string           soundBountyAwarded = null;
    public string           soundBountyFloater = null;
    public string           soundBeadCollected;
    public string           soundCollectGoal;
    [Tooltip("Controls the scaling of the beads over their lifetime.\nValid time range is between 0 and 1")]
    public AnimationCurve   envelopeScale = AnimationCurve.Linear(0, 1, 1, 1);
    [Tooltip("Controls the velocity of the beads toward the target over their lifetime. Valid time range is between 0 and 1")]
    public AnimationCurve   envelopeVelocityTo = AnimationCurve.Linear(0, 0.5f, 1, 1);
    [Tooltip("Controls the velocity of the beads perpendicular to the target over their lifetime. Valid time range is between 0 and 1")]
    public AnimationCurve   envelopeVelocityPerp = AnimationCurve.Linear(0, 0, 1, 0);
    [Tooltip("Multiplied by the velocity animations when affecting a beads final velocity.")]
    public float            velocityScale = 600;
    public float            burstToSideFactor = 0.5f;
    public float            dampingInitialBurst = 0.97f;
    public Sprite[]         bountyFill;
    [Range(1, 20)]
    public int              countForBounty = 10;            // this number of beads must be collected to score a point
    [Tooltip("Tint color is multiplied and alpha is set/replaced.")]
    public Color            beadTint = new Color(0.75f, 0.75f, 0.75f, 0.6f);
    [Tooltip("The index of the color key in the gradient that will become the bonus color.")]
    public int              indexKeyColor = 1;
    #endregion

    #region Data
    private GridLayoutGroup layout = null;                  // UI Layout that contains all child components
    private ObjectPool      poolBeads = null;               // Object pool for small beads, for optimization
    private ObjectPool      poolHitEffect;                  // Object pool for color rings, for optimization
    private ObjectPool      poolBonusEffect;                // Object pool for fireworks effects, for optimization
    private float           scaleForScreen = 1;             // Dependent on the camera's zoom ratio
    private int             numFlyingBeads = 0;             // Count of active small beads currently shooting into the UI
    public float            durationMoveBurst = 0.2f;
    private List<GameObject> active = new List<GameObject>();           // these are active beads
    /// <summary>
    /// Indexed by (int)CellColor.
    /// </summary>
    private int[]           counts = new int[11];           // total counts of each color
    private Color           colorOfLastBead = Color.white;  // used for decorating level select
    /// <summary>
    /// Multiplied by 1.0594631, one equal-tempered semitone, each time a colour goal is reached;
    /// clear resets it to 1.
    /// </summary>
    private float           pitchGoal = 1;                  // plays audio at the appropriate pitch
    #endregion

    #region Properties
    public bool     areBeadsActive  { get { return numFlyingBeads > 0; } }         // Are small bead currently shooting into the UI?
    /// <summary>
    /// True when no level is loaded.
    /// </summary>
    public bool     isBountyEnabled { get { return LevelManager.level == null || LevelManager.level.enableMoveBonus; } } // user can still get beads though
    public Color    colorLast       { get { return colorOfLastBead; } }
    #endregion

    #region Object Access
    protected Transform targetMovesCount    { get { return game.hud.toolboxView.imageCountCircle.transform; } }
    #endregion

    #region Monobehaviour Functions
    /// <summary>
    /// Uses the portrait HUD's grid until layoutChanged swaps it. clear then hides every counter.
    /// </summary>
    void Awake()
    {
        layout = game.hudPortrait.layoutCounters;
        poolBeads = new ObjectPool(prefabBead, 32);
        poolHitEffect = new ObjectPool(prefabHitCounter, 32);
        poolBonusEffect = new ObjectPool(prefabBonusEffect, 32);
        clear();
    }
    #endregion

    #region Logic
    /// <summary>
    /// Clears the beads and removes beads/resets everything.
    /// </summary>
    public void clear()
    {
        // Does nothing until Awake has set the layout.
        if (layout == null) return;
        // Stopping coroutines first keeps running flights from touching objects destroyed below.
        // Pooled objects in active are destroyed rather than returned to their pools.
        StopAllCoroutines();
        foreach(GameObject go in active)
        {
            if (go) Destroy(go);
        }
        active.Clear();
        for (int i = 0; i < layout.transform.childCount; i++)
        {
            Transform child = layout.transform.GetChild(i);
            if (child && child.gameObject)
            {
                child.gameObject.SetActive(false);
            }
        }
        for (int i = 0; i < counts.Length; i++)
        {
            counts[i] = 0;
        }
        numFlyingBeads = 0;
        pitchGoal = 1;
    }

    /// <summary>
    /// Walks colour values 1 through 6 and refreshes only the counters that are currently shown.
    /// </summary>
    public void colorsetChanged()
    {
        for (CellColor color = CellColor.red; (int)color < 7; color++)
        {
            if (getCounter(color).gameObject.activeSelf)
            {
                refreshCounter(color);
            }
        }
    }

    /// <summary>
    /// Copies active states child by child, up to the smaller child count, and then refreshes the
    /// shown counters with the new grid.
    /// </summary>
    public void layoutChanged(GridLayoutGroup layoutNew)
    {
        // transfer active states
        if (layout != layoutNew)
        {
            int min = Mathf.Min(layout.transform.childCount, layoutNew.transform.childCount);
            for (int i = 0; i < min; i++)
            {
                layoutNew.transform.GetChild(i).gameObject.SetActive(layout.transform.GetChild(i).gameObject.activeSelf);
            }
            layout = layoutNew;
            colorsetChanged();
        }
    }
    #endregion

    #region Convenience Functions
    /// <summary>
    /// Converts screen pixels to fractions of the screen, then to canvas units scaled by the
    /// canvas's local scale; depth is dropped.
    /// </summary>
    public static Vector3 GetScreenPosition(Vector3 posWorld, RectTransform canvas)
    {
        Vector2 posScreen = Camera.main.WorldToScreenPoint(posWorld);
        float w = ((posScreen.x / Screen.width) * canvas.sizeDelta.x) * canvas.localScale.x;
        float h = ((posScreen.y / Screen.height) * canvas.sizeDelta.y) * canvas.localScale.y;
        return new Vector3(w, h);
    }
    #endregion

    #region Bead/Counter Control
    private Transform getCounter(CellColor color)
    {
        /*
         * MAPPING TABLE
         *
         * color |   red  green  blue purple orange yellow
         * index |     1      2     3      4      5      6
         * -1,*2 |     0      2     4      6      8     10
         * -5 when (index-1) >= 3
         * child |     0      2     4      1      3      5
         */
        int index = (int)color - 1;
        index = (index << 1) - (index >= 3 ? 5 : 0);
        // Indices outside the grid give null; for example, colour value 0 gives -2.
        return index >= 0 && index < layout.transform.childCount ? layout.transform.GetChild(index) : null;
    }

    public int getCount(CellColor color)
    {
        return counts[(int)color];
    }

    /// <summary>
    /// Skipped while this object or the grid is inactive, and only colour values below 7 launch a
    /// bead.
    /// </summary>
    public void createNewBeadAt(Vector3 posWorld, CellColor color, Color[] colors)
    {
        if (!gameObject.activeSelf || !layout.gameObject.activeSelf) return;

        RectTransform canvasRT = layout.transform.GetComponentInParent<Canvas>().transform as RectTransform;
        
        if ((int)color < 7)
        {
            Camera cam = game.cameraMain;
            Vector2 posView = Vector2.zero;
            posView = cam.WorldToViewportPoint(posWorld);
            // Viewport coordinates run 0..1, so scaling by the canvas size gives canvas units.
            posView.Scale(canvasRT.sizeDelta);
            // This is a shared field, so the most recently launched bead sets the scale used by
            // every flight and splash.
            scaleForScreen = cam.GetComponent<CameraZoomRelative>().zoomRatio;
            Image newBead = poolBeads.TakeFrom().GetComponent<Image>();
            active.Add(newBead.gameObject);
            newBead.transform.SetParent(transform, false);
            (newBead.transform as RectTransform).anchoredPosition = posView;
            colorOfLastBead = colors[(int)color];
            newBead.sprite = game.colorset.isNightMode ? beadDarkSprite : beadLightSprite;
            setBeadColor(newBead, color, colorOfLastBead);
            // The bead gets the tinted colour, while the colour kept for colorLast is the raw cell
            // colour with alpha forced to 1.
            colorOfLastBead = ColorUtils.SetAlpha(colorOfLastBead, 1);
            Transform target = getCounter(color);
            // The counter is refreshed and shown at launch, before the bead arrives, so flyBeadTo
            // has a visible target.
            refreshCounter(color);
            target.gameObject.SetActive(true);
            // The list size at launch becomes the bead's hash, which picks its dither speed and
            // side burst.
            int numActive = active.Count;
            StartCoroutine(flyBeadTo(newBead.transform, color, numActive));
            
            ShakeIt shaker = newBead.GetComponent<ShakeIt>();
            shaker.shakers[1].Seed();
            shaker.StartShaking(1);
        }
    }

    /// <summary>
    /// changeInCount is the amount just added. The goal sound plays only when this change crossed
    /// the goal. For example, with a goal of 20 and a value of 20 after adding 1, 19 &lt; 20, so it
    /// plays. With the default 0 it never plays.
    /// </summary>
    private void refreshCounter(CellColor color, int changeInCount = 0)
    {
        // color counts
        Transform counter = getCounter(color);
        int value = counts[(int)color];
        // A count of zero shows a blank space instead of 0.
        counter.GetChild(Child.Text).GetComponent<TMPro.TextMeshProUGUI>().SetText(value == 0 ? " " : "{0}", value);
        
        // color circle background
        counter.GetChild(Child.Circle).GetComponent<Image>().color = ColorUtils.SetAlpha(game.colorset.colors[(int)color], 1);
        
        // color circle fill/outline
        Transform fill = counter.GetChild(Child.Circle).GetChild(0);
        // The fill sprite shows progress toward the next bounty. For example, 23 beads with
        // countForBounty 10 selects bountyFill[3].
        int count = value % countForBounty;
        fill.gameObject.SetActive(isBountyEnabled);
        if (fill.gameObject.activeSelf)
        {
            fill.GetComponent<Image>().sprite = bountyFill[count];
        }

        // goal meter
        bool enableCheck = false;
        GameObject goalMeter = counter.GetChild(Child.Goal).gameObject;
        if (LevelManager.level)
        {
            LevelAsset.Goal goal = LevelManager.level.findGoalWithColor(LevelAsset.Goal.Type.CollectColor, color);
            if (goal != null && value >= goal.count)
            {
                enableCheck = true;
                if(value - changeInCount < goal.count)
                {
                    Fabric.InitialiseParameters initialisationParameters = new Fabric.InitialiseParameters();
                    initialisationParameters._pitch.Value = pitchGoal;
                    Fabric.EventManager.Instance.PostEvent(soundCollectGoal, (GameObject)null, initialisationParameters);
                    pitchGoal *= 1.0594631f;
                }
            }
        }
        goalMeter.SetActive(enableCheck);
    }

    private void setBeadColor(Image bead, CellColor cell_color, Color color)
    {
        // RGB is multiplied by the tint, and alpha is replaced by the tint's alpha.
        bead.color = new Color(color.r * beadTint.r, color.g * beadTint.g, color.b * beadTint.b, beadTint.a);
    }
    #endregion

    #region Fireworks/Bounty Control
    /// <summary>
    /// The flight counter rises at once, but positions are first read on the following frame. The
    /// bead stops once it is within 15% of a grid cell's width of its counter circle.
    /// </summary>
    IEnumerator flyBeadTo(Transform xfm, CellColor color, int hash = 0)
    {
        numFlyingBeads++;
        yield return null;
        Transform parent = transform;
        float thresholdDist = 0.15f * layout.cellSize.x;
        float flip = UnityEngine.Random.value > 0.5f ? 1 : -1;
        Vector3 origin = xfm.localPosition;
        Transform targetCircle = getCounter(color).GetChild(Child.Circle);
        Vector2 targetPrev = parent.InverseTransformPoint(targetCircle.position);
        float trip = Vector2.Distance(targetPrev, origin);
        float fraction = 0;
        float fractionPrev = 0;
        // Spreads the hash over nine steps from -factor to +factor. For example, factor 0.5 and
        // hash 3 give -0.5 + 3 × 0.125 = -0.125. The value decays by dampingInitialBurst each
        // frame.
        float burstToSide = -burstToSideFactor + (hash % 9) * ((2 * burstToSideFactor) / 8);
        while (fraction < 1)
        {
            targetCircle = getCounter(color).GetChild(Child.Circle);
            Vector2 target = parent.InverseTransformPoint(targetCircle.position);
            // if the circle has moved, resynch (takes into account removed counters)
            Vector2 direction = target - (Vector2)xfm.localPosition;
            // calculate magnitude and normalize
            float distance = direction.magnitude;
            if(distance < thresholdDist)
            {
                break;
            }
            // fraction is progress along trip, the distance measured when the flight started.
            fraction = (trip - distance) / trip;
            if(target != targetPrev)
            {
                // When the counter moves, trip is recomputed from the remaining distance and
                // fraction is held at its previous value, so the curves continue smoothly. For
                // example, 100 units left with fraction 0.5 gives a trip of 200.
                trip = (distance) / (1 - Mathf.Lerp(fraction, fractionPrev, 0.75f));
                fraction = fractionPrev;
                targetPrev = target;
            }
            fractionPrev = fraction;

            direction /= (distance);
            // The frame time is capped at 0.1 s to avoid big jumps. For example, 1/60 s × 600 × 1
            // gives 10 units per frame before the envelope curves are applied.
            float speed = Mathf.Min(Time.smoothDeltaTime, 0.1f) * velocityScale * dither[hash & 7];
            xfm.localPosition += (Vector3)(envelopeVelocityTo.Evaluate(fraction) * speed * (direction));
            xfm.localPosition += (Vector3)((envelopeVelocityPerp.Evaluate(fraction) * flip + burstToSide) * speed * (direction.Perpendicular()));
            // The bead's scale eases from scaleForScreen at launch to 1 on arrival, multiplied by
            // the envelope.
            xfm.localScale = Vector3.one * (envelopeScale.Evaluate(fraction) * Mathf.SmoothStep(scaleForScreen, 1, fraction));
            burstToSide *= dampingInitialBurst;
            yield return null;
        }
        // final splash
        Transform xfmTarget = getCounter(color).GetChild(Child.Circle);
        Color colorCountr = xfmTarget.GetComponent<Image>().color;
        // The splash uses the counter colour moved 10% toward white.
        Color colorSplash = Color.Lerp(colorCountr, Color.white, 0.1f);
        spawnSplashEffect(poolHitEffect, parent, xfmTarget.position, colorSplash);
        xfmTarget.GetComponent<ShakeIt>().StartShaking();
        active.Remove(xfm.gameObject);
        poolBeads.GiveBack(xfm.gameObject);
        // increment count
        int icol = (int)color;
        counts[icol]++;
        // Passing 1 lets refreshCounter detect that the goal was crossed.
        refreshCounter(color, 1);
        Fabric.EventManager.Instance.PostEvent(soundBeadCollected);
        numFlyingBeads--;
        // move bonus
        if (counts[icol] % countForBounty == 0 && isBountyEnabled)
        {
            GameObject effect;
            yield return createMoveBonusEffect(xfmTarget, colorCountr, out effect);
            if (game.isActiveGame)
            {
                StartCoroutine(activateBonus(effect, colorCountr));
            }
            else
            {
                StartCoroutine(recycleParticleSystemOnComplete(poolBonusEffect, effect, true));
            }
        }
    }

    /// <summary>
    /// Uses an out parameter, which an iterator cannot have, so it returns a wait of 90% of the
    /// effect's duration for the caller to yield.
    /// </summary>
    private YieldInstruction createMoveBonusEffect(Transform xfmFrom, Color color, out GameObject effect)
    {
        effect = poolBonusEffect.TakeFrom();
        active.Add(effect);
        effect.transform.position = xfmFrom.position;
        ParticleBlackHole blackHole = effect.GetComponent<ParticleBlackHole>();
        blackHole.origin = targetMovesCount.position;
        blackHole.space = ParticleBlackHole.Space.World;
        ParticleSystem   particles = effect.GetComponent<ParticleSystem>();
        ParticleSystem.MainModule pmain = particles.main;
        pmain.startColor = color;
        Fabric.EventManager.Instance.PostEvent(soundBountyAwarded);
        return new WaitForSeconds(pmain.duration * 0.9f);
    }

    /// <summary>
    /// Writes the bead colour into key indexKeyColor and the move-count colour into the last key of
    /// the shared gradient, so indexKeyColor must be a valid key index. The floater starts a
    /// quarter of the move counter's width to its right. A random factor of ±0.75 to 1.5 scales its
    /// shake amplitude on x, and it is destroyed after the shake's duration in scaled time.
    /// </summary>
    private IEnumerator activateBonus(GameObject effect, Color color)
    {
        GradientColorKey[] grad = gradientMoveBurst.colorKeys;
        int last = grad.Length - 1;
        grad[indexKeyColor].color = color;
        grad[last].color = game.colorset.colorMoveCount;
        gradientMoveBurst.SetKeys(grad, gradientMoveBurst.alphaKeys);
        StartCoroutine(UIUtility.CoroutineImageGradient(targetMovesCount, gradientMoveBurst, durationMoveBurst));
        game.cameraMain.GetComponent<ShakeIt>().StartShaking(1);
        RectTransform rx = targetMovesCount as RectTransform;
        Transform parent = layout.transform.parent;
        Vector3 pos = targetMovesCount.position + parent.TransformVector(new Vector3(rx.rect.width * 0.25f, 0, 0));
        GameObject floater = GameObject.Instantiate(prefabBonusFloatup, pos, Quaternion.identity, parent);
        active.Add(floater);
        Fabric.EventManager.Instance.PostEvent(soundBountyFloater);
        Vector3 adjust = new Vector3(UnityEngine.Random.value > 0.5f ? UnityEngine.Random.Range(0.75f, 1.5f) : UnityEngine.Random.Range(-1.5f, -0.75f), 0, 0);
        ShakeIt.Shaker shaker = floater.GetComponent<ShakeIt>().shakers[0];
        shaker.amplitude.Scale(adjust);
        floater.transform.GetChild(1).GetComponent<Image>().color = color;
        StartCoroutine(recycleParticleSystemOnComplete(poolBonusEffect, effect, true));
        if (eventActivateBounty != null)
        {
            eventActivateBounty();
        }
        yield return new WaitForSeconds(shaker.duration);
        active.Remove(floater);
        Destroy(floater);
    }

    /// <summary>
    /// Placed one unit along -z from the target and scaled by scaleForScreen, then returned to its
    /// pool after the particle duration.
    /// </summary>
    private void spawnSplashEffect(ObjectPool pool, Transform parent, Vector3 position, Color color)
    {
        GameObject fx = pool.TakeFrom();
        active.Add(fx);
        fx.transform.SetParent(parent, false);
        fx.transform.position = position + Vector3.back;
        fx.transform.localScale = new Vector3(scaleForScreen, scaleForScreen, scaleForScreen);
        ParticleSystem.MainModule pmain = fx.GetComponent<ParticleSystem>().main;
        pmain.startColor = color;
        StartCoroutine(recycleParticleSystemOnComplete(pool, fx));
    }

    /// <summary>
    /// With useLifetime, waits only for the constant part of the start lifetime; otherwise waits
    /// for the main duration. Both waits use scaled time.
    /// </summary>
    private IEnumerator recycleParticleSystemOnComplete(ObjectPool pool, GameObject obj, bool useLifetime = false)
    {
        ParticleSystem particles = obj.GetComponent<ParticleSystem>();
        ParticleSystem.MainModule pmain = particles.main;
        yield return new WaitForSeconds(useLifetime ? pmain.startLifetime.constant : pmain.duration );
        active.Remove(obj);
        pool.GiveBack(obj);
    }
    #endregion
}
