using UnityEngine;


#if UNITY_EDITOR
using UnityEditor;
#endif

public class CameraDrag2D : MonoBehaviour
{
    #region RECORDING_DOLLY

    [Header("Screen Recording")]
    public bool enableDollyFeatures = false;
    public int mouseButtonToDrag = 2;
    public float mouseWheelZoomScale = 0.05f;

    public float orthographicZoomMin = 0.1f;
    public float orthographicZoomMax = 20;

    public readonly bool isDollyActive = false;


    public KeyCode keyClearKeyframes = KeyCode.X;
    public KeyCode keyAddKeyframe = KeyCode.K;
    public KeyCode keyDollyToKeyframes = KeyCode.D;


    public float timeInterval = 0.5f;


    #endregion

    public bool enableOnlyInEditor = true;

    Vector3? ptDragStart = null;

    // Use this for initialization
    void Awake()
    {
        this.enabled = !enableOnlyInEditor || Application.isEditor;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        CameraZoomRelative cam_sc = GetComponent<CameraZoomRelative>();
        
        Camera cam = GetComponent<Camera>();
        
        if (new Rect(0, 0, Screen.width, Screen.height).Contains(Input.mousePosition))
        {
            cam.orthographicSize -= Input.mouseScrollDelta.y * mouseWheelZoomScale * cam.orthographicSize;
            cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, orthographicZoomMin, orthographicZoomMax);
            
            if(cam_sc != null)
            {
                if(Input.mouseScrollDelta.y != 0)
                {
                    cam_sc.enabled = false;
                }
            }
        }

        Vector3 ptNow = cam.ScreenToWorldPoint(Input.mousePosition);

        if (Input.GetMouseButtonDown(mouseButtonToDrag))
        {
            ptDragStart = ptNow;
            
            if(cam_sc != null)
            {
                cam_sc.enabled = false;
            }
        }
        else if (ptDragStart != null)
        {
            Vector3 delta = ptDragStart.Value - ptNow;

            cam.transform.position += delta;

            if (Input.GetMouseButtonUp(mouseButtonToDrag))
            {
                ptDragStart = null;
            }
        }
    }
}
