/*
 * Moves an object toward a target Transform with SmoothDamp. A 0..1 progress taken from the
 * shrinking distance drives scale, particle color and radius, and a sine wobble. The undisplaced
 * path point is kept in localOrigin in parent space, apart from the shown position, so wobble
 * offsets never feed back into the path. Within targetProximity the component disables itself,
 * stops emitting, hides its Image and fires eventOnReachedTarget once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Assertions;
using VectorExtensions;

public class MissileSeeking : MonoBehaviour
{
    public Transform target;

    public float     targetProximity     = 0.1f;
    public float     timeToReachTarget   = 0.5f;
    public float     maxLinearVelocity   = 0.1f;

    public AnimationCurve scaleOverLife     = AnimationCurve.Linear(0,1, 1,1);

    [Header("Wobble")]
    public AnimationCurve wobbleOverLife    = AnimationCurve.Linear(0,0, 1,0);
    [FormerlySerializedAs("wobbleAmplitude")]
    public float     wobbleLateralAmpl  = 1f;    // depends on XY velocity
    [FormerlySerializedAs("wobbleFrequency")]
    public float     wobbleLateralFreq  = 4f;    // up & down motion whilst in flight
    public float     wobbleHeadingFreq  = 1f;    // in out motion whilst in flight
    public float     wobbleHeadingAmpl  = 0;

    [Header("Particle System Modifiers")]
    public Color     colorStart          = Color.red;
    public Color     colorEnd            = Color.white;
    public AnimationCurve radiusMultipler = AnimationCurve.Linear(0,1, 1,2);

    public bool      faceTarget;

    // Internal state data, to help

    private Vector3     localOrigin;
    private Vector3     velocity;
    /// <summary>
    /// MaxValue marks the voyage length as unmeasured, and the first Update replaces it with the
    /// starting distance.
    /// </summary>
    private float       distVoyage = float.MaxValue;

    private float       radiusStart;

    private float       wobbleLateralPhase;
    private float       wobbleHeadingPhase;
    
    /// <summary>
    /// Delays capturing localOrigin until the first Update after enabling, so it picks up the
    /// position set after spawn.
    /// </summary>
    private bool        firstRun = true;

    //------------------------------------------------------------------------------------------------------------------

    [HideInInspector]
    public event OnReachedTarget eventOnReachedTarget;
    public delegate void OnReachedTarget(MissileSeeking missile);

    private ParticleSystem particles;

    //------------------------------------------------------------------------------------------------------------------

    private void Awake()
    {
        particles = GetComponentInChildren<ParticleSystem>();
        // Without a particle system the base radius is 0, and the particle block in Update is
        // skipped.
        radiusStart = particles ? particles.shape.radius : 0;
    }

    private void OnEnable()
    {
        // Clears the previous flight's length and speed so a reused missile measures its new
        // voyage afresh.
        distVoyage = float.MaxValue;
        velocity = Vector3.zero;
        firstRun = true;

        // Random phases keep missiles that launch together from wobbling in step.
        wobbleLateralPhase = UnityEngine.Random.Range(0f, Mathf.PI * 2);
        wobbleHeadingPhase  = UnityEngine.Random.Range(0f, Mathf.PI * 2);

        transform.localScale = Vector3.one * scaleOverLife.Evaluate(0);
    }

    private void Update()
    {
        if (firstRun)
        {
            firstRun = false;
            localOrigin = transform.localPosition;

            // always enable the image component when the flight begins.

            var image = GetComponent<Image>();
            if (image) image.enabled = true;
        }

        // Converts the stored path point to world space each frame, so moving the parent carries
        // the flight with it.
        var origin  = transform.parent.TransformPoint(localOrigin);
        var pos     = target.position;

        // progress of flight
        var dist = Vector3.Distance(pos, origin);
        if (distVoyage == float.MaxValue)
            distVoyage = dist;

        // With a starting distance of 4 and a current one of 1, progress is 0.75. If the target
        // moves farther than the start distance, progress drops below 0.
        var progress = 1 - (dist / distVoyage);

        if (particles)
        {
            var main = particles.main;
            main.startColor = Color.Lerp(colorStart, colorEnd, progress);

            var shape = particles.shape;
            shape.radius = radiusStart * radiusMultipler.Evaluate(progress);
        }

        var scale = scaleOverLife.Evaluate(progress);
        transform.localScale = Vector3.one * scale;

        // approach target
        var newPos = Vector3.SmoothDamp(origin, pos, ref velocity, timeToReachTarget, maxLinearVelocity, Time.smoothDeltaTime);
        localOrigin = transform.parent.InverseTransformPoint(newPos);
        
        // If newPos reaches pos, normalizing the zero vector gives zero, and the wobble and facing
        // both collapse.
        var headingNormal = ((Vector2) pos - (Vector2) newPos).normalized;

        // Apply wobble in 1 dimension
        var phase = progress * Mathf.PI*2;

        var wobbleAmplitude = wobbleOverLife.Evaluate(progress);
        var wobbleHeading   = Mathf.Sin(wobbleHeadingPhase + phase * wobbleHeadingFreq);
        var wobbleLateral   = Mathf.Sin(wobbleLateralPhase + phase * wobbleLateralFreq);

        var headingOffset   = wobbleHeading * wobbleAmplitude * wobbleHeadingAmpl;
        var lateralOffset   = wobbleLateral * wobbleAmplitude * wobbleLateralAmpl;

        // Adds lateralOffset sideways along the perpendicular and headingOffset along the heading.
        transform.position      = newPos + (Vector3)(headingNormal.Perpendicular() * lateralOffset + headingNormal * headingOffset);

        if (faceTarget)
            transform.rotation  = Quaternion.FromToRotation(Vector3.up, headingNormal);

        // check distance to end
        if (Vector3.SqrMagnitude(pos - newPos) <= (targetProximity * targetProximity) + 0.000001f)
        {
            enabled = false;
            if (particles)
                particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);

            var img = GetComponent<Image>();
            if (img) img.enabled = false;

            // broadcast event that target has arrived.....
            if (eventOnReachedTarget != null)
            {
                eventOnReachedTarget(this);
                // Clearing the event stops handlers from piling up across reuse.
                eventOnReachedTarget = null;
            }
        }
    }
}
