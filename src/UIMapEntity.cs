/*
 * Base for map elements that looks up the metaverse screen and map container among its parents on
 * first use, and again whenever the cached reference reads as null. center defaults to the
 * object's own position.
 */
using UnityEngine;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public abstract class UIMapEntity : MonoBehaviour {
    private UIScreenMetaverse _metaverse;
    private UIMapContainer _container;

    protected UIScreenMetaverse metaverse {
        get {
            if (this._metaverse == null) {
                this._metaverse = GetComponentInParent<UIScreenMetaverse>();
            }
            return this._metaverse;
        }
    }

    protected UIMapContainer container {
        get {
            if (this._container == null) {
                this._container = GetComponentInParent<UIMapContainer>();
            }
            return _container;
        }
    }

    public virtual Vector3 center {
        get {
            return transform.position;
        }
    }
    
}
