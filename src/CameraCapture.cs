/*
 * Captures what a camera renders into a Texture2D. A static Request adds this component to the
 * main camera when none is enabled (or does nothing without a main camera), frees any earlier
 * texture, and starts a coroutine. That coroutine renders the camera at end of frame into a
 * temporary RenderTexture and copies the requested rectangle. Retrieve returns the texture only
 * after that frame ends; until then it returns null. Release destroys the texture, and so does
 * disabling the component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraCapture : MonoBehaviour
{
    public enum Usage
    {
        ReadWrite,
        ReadOnly
    }
    
    /// <summary>
    /// Set by OnEnable, so the last enabled component becomes the one used.
    /// </summary>
    static CameraCapture instance = null;

    Texture2D texture = null;
    Rect rectArea = new Rect(0, 0, 0, 0);

    Camera cam;

    public static void Request(Usage usage = Usage.ReadWrite)
    {
        Request(new Rect(0, 0, ScreenAspectManager.width, ScreenAspectManager.height), usage);
    }

    public static void Request(Rect rectArea, Usage usage = Usage.ReadWrite)
    {
        if (!instance) 
        {
            if(Camera.main)
            {
                instance = Camera.main.gameObject.AddComponent<CameraCapture>();
            }
            else
            {
                return;
            }
        }

        // Freed before the coroutine starts; if several requests come in one frame, the first
        // coroutine fills the texture and the rest skip, since it is no longer null.
        Release();
        instance.StartCoroutine(instance.waitAndCapture(rectArea, usage));
    }

    public static Texture2D Retrieve()
    {
        if (!instance)
        {
            return null;
        }
        
        return instance.texture;
    }

    public static void Release()
    {
        if (instance && instance.texture)
        {
            UnityEngine.Object.Destroy(instance.texture);
            instance.texture = null;
        }
    }

    // Use this for initialization
    void OnEnable()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }
   
    void OnDisable()
    {
        Release();
        
        if(instance == this)
        {
            instance = null;
        }
    }

    IEnumerator waitAndCapture(Rect area, Usage usage)
    {
        // Waits until the frame has finished rendering before the camera renders again for the
        // capture.
        yield return new WaitForEndOfFrame();

        if(texture == null && cam)
        {
            RenderTexture rtTemp = null; 
            RenderTexture origRT = RenderTexture.active;
            RenderTexture origTargetTexture = cam.targetTexture;

            try
            {
                int screenWidth = ScreenAspectManager.width;
				int screenHeight = ScreenAspectManager.height;

                // Sized to the full screen; the area rectangle is then read from within it in
                // pixels.
                rtTemp = RenderTexture.GetTemporary(screenWidth, screenHeight, 24, RenderTextureFormat.Default);

                cam.targetTexture = rtTemp;

                RenderTexture.active = rtTemp;

                cam.Render();

                texture = new Texture2D((int)area.width, (int)area.height, TextureFormat.RGB24, false); 
                texture.ReadPixels(area, 0, 0, false);
                // For ReadOnly the CPU copy is dropped after upload, so the texture can no longer
                // be read on the CPU.
                texture.Apply(false, (usage == Usage.ReadOnly));

                // The active target and camera target are restored on both paths, so normal
                // rendering goes on.
                RenderTexture.active = origRT;
                cam.targetTexture = origTargetTexture;

            }
            catch(Exception e)
            {
                Debug.LogException(e);
                RenderTexture.active = origRT;
                cam.targetTexture = origTargetTexture;
                Release();
            }

            if(rtTemp)
            {
                // Released outside the try, so the temporary texture is returned after success and
                // after an error alike.
                RenderTexture.ReleaseTemporary(rtTemp);
            }
        }
    }
}
