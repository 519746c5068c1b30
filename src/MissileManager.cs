/*
 * Launches pooled seeking missiles from two prefabs and keeps their targets updated. Each Fly call
 * creates its pool of 32 on first use and spawns through effectsManager under this transform. It
 * then flattens z and runs the optional target callback once before the missile's first Update.
 * Last, it hooks the caller's arrival handler and enables the MissileSeeking component. Each
 * frame, Update passes each pool and its callback to effectsManager.ForEach.
 */
using UnityEngine;

public class MissileManager : MonoBehaviour
{
    public EffectsManager effectsManager;

    public GameObject prefabTicketMissile;
    public GameObject prefabGhostMissile;

    /// <summary>
    /// When either delegate is null, neither Update nor the Fly methods touch that kind's targets,
    /// so missiles keep whatever target they already had.
    /// </summary>
    public EffectsManager.ForEachAction UpdateTicketTarget;
    public EffectsManager.ForEachAction UpdateGhostTarget;

    private ObjectPool poolMissiles; // tickets typical, but can also be ribbons!
    private ObjectPool poolGhosts;

    //------------------------------------------------------------------------------------------------------------------

    private void Update()
    {
        if (UpdateTicketTarget != null)
            effectsManager.ForEach(poolMissiles, UpdateTicketTarget);

        if (UpdateGhostTarget != null)
            effectsManager.ForEach(poolGhosts, UpdateGhostTarget);
    }

    //------------------------------------------------------------------------------------------------------------------

    public MissileSeeking FlyTicketFrom(Vector2 posStart, Color color, MissileSeeking.OnReachedTarget OnTargetReached)
    {
        if (poolMissiles == null)
            poolMissiles = new ObjectPool(prefabTicketMissile, 32);

        // Tints 30% toward white, so pure red (1,0,0) becomes (1,0.3,0.3) and alpha 1 stays 1.
        color = Color.Lerp(color, Color.white, 0.3f);

        var missileObject = effectsManager.Spawn(poolMissiles, transform, posStart, color);
        var pos = missileObject.transform.localPosition;
        // Zeroes local z so the missile lies on the parent's plane whatever depth the spawn gave
        // it.
        pos.z = 0;
        missileObject.transform.localPosition = pos;

        if (UpdateTicketTarget != null)
            UpdateTicketTarget(missileObject);

        var missile = missileObject.GetComponent<MissileSeeking>();
        missile.colorStart = color;
        // Uses += on a reused object, so it relies on MissileSeeking clearing the event after
        // firing it.
        missile.eventOnReachedTarget += OnTargetReached;
        // If the component was disabled, enabling it runs OnEnable, which resets the flight state.
        missile.enabled = true;

        return missile;
    }

    public MissileSeeking FlyGhostFrom(Vector2 posStart, MissileSeeking.OnReachedTarget OnTargetReached)
    {
        if (poolGhosts == null)
            poolGhosts = new ObjectPool(prefabGhostMissile, 32);

        // Ghosts spawn white and keep the prefab's colorStart.
        var missileObject = effectsManager.Spawn(poolGhosts, transform, posStart, Color.white);
        var pos = missileObject.transform.localPosition;
        pos.z = 0;
        missileObject.transform.localPosition = pos;

        if (UpdateGhostTarget != null)
            UpdateGhostTarget(missileObject);

        var missile = missileObject.GetComponent<MissileSeeking>();
        missile.eventOnReachedTarget += OnTargetReached;
        missile.enabled = true;

        return missile;
    }
}
