/*
 * Each frame, a float index picks the single enabled collider among those after baseCount, so
 * animating indexActive steps through collider shapes, while the first baseCount colliders can be
 * held enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Collider2DAnimator : MonoBehaviour {
    public enum Method {
        RoundToInt, FloorToInt, CeilToInt
    }

    [Tooltip("Number of colliders, ordered before the ones that animate, that will not be changed.")]
    public int baseCount = 0;
    [Tooltip("Current active collider. All colliders after baseCount will be disabled except this one.\nIndex begins at 0, the first collider after baseCount.")]
    public float indexActive = 0;
    public Method quantizationMethod;

    [Tooltip("Leave this empty to automatically find colliders attached to this object during Awake()")]
    public Collider2D[] collidersOverride;

    protected Collider2D[] colliders;
    public bool keepBaseEnabled = true;

    protected void Awake() {
        colliders = this.GetComponents<Collider2D>();
    }

    protected void Update() {
        // This is checked every frame, so an override assigned after Awake still replaces the
        // colliders found there.
        if( collidersOverride != null && collidersOverride.Length > 0 ){
          colliders = collidersOverride;
        }

        int index;
        switch( quantizationMethod ){
            case Method.FloorToInt: index = Mathf.FloorToInt(indexActive); break;
            case Method.CeilToInt: index = Mathf.CeilToInt(indexActive); break;
            default: index = Mathf.RoundToInt(indexActive); break;
        }

        // A negative index leaves the animated colliders as they are, and an index past the end
        // disables them all. E.g. with baseCount 2 and indexActive 1.6, FloorToInt gives 1 and
        // enables colliders[3], while RoundToInt gives 2 and enables colliders[4].
        if( index >= 0 ){
          for (int i = baseCount; i < colliders.Length; ++i) {
              colliders[i].enabled = (i - baseCount == index);
          }
        }

        if( keepBaseEnabled ) {
          for (int i = 0; i < baseCount; ++i) {
              colliders[i].enabled = true;
          }
        }
    }
}
