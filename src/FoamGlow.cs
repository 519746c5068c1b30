/*
 * Draws a blurred glow from a FoamRenderer's interior. Awake builds a unit quad for this object
 * and a disabled orthographic camera whose matrices frame each render. Each LateUpdate centers
 * camera and quad on the foam's bounding circle and draws every interior submesh as a white
 * silhouette into renderTexture. It then keeps an unblurred copy, blurs renderTexture in place,
 * and, when any blur ran, blits the copy over it through the knockout material. The quad's
 * material follows the color set's night mode.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.IL2CPP.CompilerServices;

[DisallowMultipleComponent, RequireComponent (typeof (MeshFilter)), RequireComponent(typeof(MeshRenderer))]
public class FoamGlow : MonoBehaviour
{
    public FoamRenderer foamRenderer;
    public RenderTexture renderTexture;
    public Material materialLight, materialDark;
    public Shader shaderSilhouette, shaderKnockout;
    public string sortingLayer = "Default";
    public int sortingOrder;
    [Range(0, 4)]
    public int blurIterations = 2;
    [Range(0.5f, 5)]
    public float blurSize = 3f;
    private Camera cam;
    private Material materialSilhouette, materialKnockout, materialBlur;
    private MeshRenderer myrenderer;
    private CommandBuffer cmdbuf;
    private Mesh boxToDrawIt;
    private int idBlurParameter;

    /// <summary>
    /// The shader fields and renderTexture must be assigned before Awake, since materials and
    /// texture settings are made here.
    /// </summary>
    void Awake()
    {
        boxToDrawIt = new Mesh();
        // The quad spans −1..1, so scaling it by orthographicSize covers exactly the camera's
        // square view.
        boxToDrawIt.vertices = new Vector3[]
        {
            new Vector3(-1f,1f,0f),
            new Vector3(1f,1f,0f),
            new Vector3(1f,-1f,0f),
            new Vector3(-1f,-1f,0f)
        };
        boxToDrawIt.uv = new Vector2[]
        {
            Vector2.up, Vector2.one, Vector2.right, Vector2.zero
        };
        boxToDrawIt.triangles = new int[]
        {
            0,1,3,1,2,3
        };
        boxToDrawIt.name = "Foam Glow Plane";
        GetComponent<MeshFilter>().mesh = boxToDrawIt;

        var cameraObj = new GameObject();
        cameraObj.name = "Foam Glow Camera";
        cam = cameraObj.AddComponent<Camera>();
        cam.aspect = 1f;
        cam.orthographic = true;
        cam.farClipPlane = 10f;
        cam.nearClipPlane = -10f;
        // The camera never renders on its own; only its position, size and matrices are used.
        cameraObj.SetActive(false);

        myrenderer = GetComponent<MeshRenderer>();

        cmdbuf = new CommandBuffer();
        materialSilhouette = new Material(shaderSilhouette);
        materialKnockout = new Material(shaderKnockout);
        materialBlur = new Material(Shader.Find("Hidden/FastBlur"));
        renderTexture.antiAliasing = 1;
        renderTexture.filterMode = FilterMode.Bilinear;
        renderTexture.autoGenerateMips = false;

        idBlurParameter = Shader.PropertyToID("_Parameter");
    }

    /// <summary>
    /// Releases the camera, command buffer, materials and quad mesh created in Awake.
    /// </summary>
    void OnDestroy()
    {
        if (cam && cam.gameObject)
            Destroy(cam.gameObject);
        cmdbuf.Release();
        Destroy(materialSilhouette);
        Destroy(materialKnockout);
        Destroy(materialBlur);
        Destroy(boxToDrawIt);
    }

    void LateUpdate()
    {
        var foam = foamRenderer.GetFoam();
        // Hides the glow when there is no foam, the foam renderer is off, or either device flag is
        // set.
        if (foam == null || !foamRenderer.enabled || DeviceRegulator.isSlowDevice || DeviceRegulator.shouldGameReducePowerUsage)
        {
            myrenderer.enabled = false;
            return;
        }
        myrenderer.enabled = true;
        myrenderer.sortingLayerName = sortingLayer;
        myrenderer.sortingOrder = sortingOrder;
        ColorSet colorSet = foamRenderer.GetColorSet();
        if (colorSet)
        {
            Material targetMaterial = colorSet.isNightMode ? materialDark : materialLight;
            if (targetMaterial)
            {
                myrenderer.sharedMaterial = targetMaterial;
            }
        }

        // ANIMATE CAMERA TO OPTIMIZE PERFORMANCE

        int padding = Mathf.CeilToInt(2 * (blurSize + blurIterations) * blurIterations);
        int renderTextureSize = renderTexture.width;

        Vector3 foamCenter = foam.sec.center;
        float radius = foam.sec.radius;

        cam.transform.position = foamCenter;
        // Widens the view so the foam's radius fits inside the padding, e.g. 512 pixels, padding
        // 20 and radius 4 give 4.16. Only width is read because the camera's aspect is 1.
        cam.orthographicSize = radius / (1 - (float)padding / renderTextureSize);
        transform.localPosition = new Vector3(foamCenter.x, foamCenter.y, transform.localPosition.z);
        // The quad is scaled to orthographicSize so it covers the same world area the camera
        // captured.
        transform.localScale = Vector3.one * cam.orthographicSize;

        // RENDER BLOB ON RENDER TEXTURE

        cmdbuf.Clear();
        cmdbuf.SetRenderTarget(renderTexture);
        cmdbuf.ClearRenderTarget(true, true, Color.black);
        materialSilhouette.color = Color.white;
        Mesh mesh = foamRenderer.interior.mesh;

        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            cmdbuf.DrawMesh(mesh, Matrix4x4.identity, materialSilhouette, i);
        }

        // The GL matrices come from the camera after its size is updated, so the command buffer's
        // identity-transformed DrawMesh uses this frame's framing. The true flag suits rendering
        // into a texture.
        GL.LoadProjectionMatrix(GL.GetGPUProjectionMatrix(cam.projectionMatrix, true));
        GL.modelview = cam.worldToCameraMatrix;

        var temporaryTexture = RenderTexture.GetTemporary(renderTexture.width, renderTexture.height, renderTexture.depth, renderTexture.format, RenderTextureReadWrite.Linear);
        temporaryTexture.filterMode = FilterMode.Bilinear;
        temporaryTexture.anisoLevel = 0;
        temporaryTexture.autoGenerateMips = false;

        // An unblurred silhouette copy is kept for the knockout step.
        cmdbuf.Blit(renderTexture, temporaryTexture);
        Graphics.ExecuteCommandBuffer(cmdbuf);

        // BLUR RENDER TEXTURE

        var temporaryTexture2 = RenderTexture.GetTemporary(renderTexture.width, renderTexture.height, renderTexture.depth, renderTexture.format, RenderTextureReadWrite.Linear);
        temporaryTexture2.filterMode = FilterMode.Bilinear;
        temporaryTexture2.anisoLevel = 0;
        temporaryTexture2.autoGenerateMips = false;

        float widthMod = 1f;
        int passOffs = 2;

        // Each iteration ping-pongs through FastBlur passes 3 and 4, widening the spread by 1,
        // e.g. blurSize 3 gives (3, −3) then (4, −4). DiscardContents marks the old contents as
        // not needed.
        for (int i = 0; i < blurIterations; i++)
        {
            float iterationOffs = (i * 1.0f);
            materialBlur.SetVector(idBlurParameter, new Vector4(blurSize * widthMod + iterationOffs, -blurSize * widthMod - iterationOffs, 0, 0));
            Graphics.Blit(renderTexture, temporaryTexture2, materialBlur, 1 + passOffs);
            renderTexture.DiscardContents();
            Graphics.Blit(temporaryTexture2, renderTexture, materialBlur, 2 + passOffs);
            temporaryTexture2.DiscardContents();
        }

        RenderTexture.ReleaseTemporary(temporaryTexture2);

        // With zero iterations renderTexture is the plain silhouette, so the knockout only runs
        // after blurring.
        if (blurIterations > 0 && materialKnockout)
        {
            // CUT OUT STENCIL TO MAKE INSIDE TRANSPARENT

            Graphics.Blit(temporaryTexture, renderTexture, materialKnockout);
        }

        // Temporary textures go back to Unity's pool every frame rather than being held.
        RenderTexture.ReleaseTemporary(temporaryTexture);
    }
}
