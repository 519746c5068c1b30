/*
 * Each frame, also in edit mode, copies this object's local position and rotation onto another
 * transform, with scale multiplied by extraScale.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ProxyActor : MonoBehaviour
{
    public Transform transformToDrive;
    public float extraScale = 1f;

    private void LateUpdate()
    {
        if (transformToDrive == null) return;

        transformToDrive.localPosition = transform.localPosition;
        transformToDrive.localRotation = transform.localRotation;
        transformToDrive.localScale = transform.localScale * extraScale;
    }
}
