/*
 * Base screen whose check for whether it should show defaults to the component's enabled flag.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class UIScreen : MonoBehaviour {
    public virtual bool shouldShow {
        get {
            return enabled;
        }
    }
}
