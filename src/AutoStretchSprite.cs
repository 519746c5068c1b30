/*
 * Scales a sprite so it fills the view of an orthographic camera (the override, or else the main
 * camera) and centres it on the camera in x and y, keeping its own z. It runs in edit mode as
 * well. By default it resizes once in Start and then disables itself; with RunOnlyAtStart off,
 * LateUpdate resizes again every frame.
 */
using UnityEngine;

[RequireComponent (typeof (SpriteRenderer))]
[ExecuteInEditMode]
public class AutoStretchSprite : MonoBehaviour 
{
    [Tooltip("Set to [none] if you just want to use mainCamera.")]
    public Camera cameraOverride = null;
    [Tooltip("Do you want the sprite to maintain the aspect ratio?")]
    public bool KeepAspectRatio = true;
    public Vector2 additionalScaling = Vector2.one;
    [Tooltip("Do you want it to continually check the screen size and update?")]
    public bool RunOnlyAtStart = true;

    Camera theCamera
    {
        get {
            return cameraOverride ? cameraOverride : Camera.main;
        }
    }

    void Start () 
    {
        if(theCamera && !theCamera.orthographic)
        {
            Debug.LogWarning("AutoStretchSprite only works with an orthographic camera!");
        }
        Resize(KeepAspectRatio);
        
        if (RunOnlyAtStart)
        {
            // Disabling stops LateUpdate, so later changes in screen size are not followed.
            this.enabled = false;
        }
    }

    void LateUpdate () 
    {
        Resize(KeepAspectRatio);
    }

    void Resize(bool keepAspect = false)
    {
        Camera cam = theCamera;
        if (cam == null) 
        {
            return;
        }
       
        SpriteRenderer sr = GetComponent<SpriteRenderer>();

        var width = sr.sprite.bounds.size.x;
        var height = sr.sprite.bounds.size.y;
        
        // orthoHeight is the view's vertical extent and orthoWidth its horizontal one; scale.x
        // uses the horizontal one.
        var orthoHeight = cam.orthographicSize * 2f;
        // Example: orthographicSize 5 on a 1920x1080 view gives orthoHeight 10 and orthoWidth
        // about 17.78.
        var orthoWidth = (orthoHeight / ScreenAspectManager.height) * ScreenAspectManager.width;

        // The scale stretches the sprite's bounds to the view; a 4x4 sprite in the example above
        // gets (4.44, 2.5).
        Vector3 scale = new Vector3(orthoWidth / width, orthoHeight / height, 1f);
        
        if (keepAspect)
        { 
            // Taking the larger factor makes the sprite cover the whole view and crop the other
            // axis; the example becomes (4.44, 4.44).
            if (scale.x > scale.y)
            {
                scale.y = scale.x;
            }
            else
            {
                scale.x = scale.y;
            }
        }

        // additionalScaling is applied after the aspect choice, so it can stretch the covered
        // result again.
        transform.localScale = new Vector3 (scale.x * additionalScaling.x, scale.y * additionalScaling.y ,1);
        transform.position = new Vector3 (cam.transform.position.x, cam.transform.position.y, transform.position.z);
    }
}
