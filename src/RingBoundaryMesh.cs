/*
 * Builds a flat disc or ring mesh once in Awake, gives it to the MeshFilter and disables the
 * component. With zero thickness it makes a fan of triangles around a centre vertex. Otherwise it
 * joins inner and outer rim vertex pairs with two triangles per segment. A closing copy of the
 * first rim vertex or pair gets its own UV, so the coordinate along the circle runs on to tiles
 * plus offset rather than jumping back.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class RingBoundaryMesh : MonoBehaviour
{
    public float offset;

    public enum UVDir
    {
        Perpendicular,
        Parallel
    }
    public UVDir textureMapping;

    public float outerRadius = 1f;

    [Tooltip("Zero thickness means fill in with a solid circle")]
    public float thickness = 0.1f;

    [Range(3, 360)]
    public int segments = 60;

    public int tiles = 60;

    public float innerRadius {
        get {
            // The inner radius never drops below 5% of outer: outer 1 with thickness 2 gives 0.05
            // instead of -1.
            return Mathf.Max(outerRadius*0.05f, outerRadius - thickness);
        }
    }

    public float innerScaled {
        // Only the x scale is applied.
        get { return  innerRadius * transform.localScale.x; }
    }
    public float outerScaled {
        get { return outerRadius * transform.localScale.x; }
    }

    /// <summary>
    /// Used to graphic boundaries of puzzle sets, this is a constructed ring like POp with an inner radius and a thickness. This is slightly
    /// time consuming so a) is baked and b) disables itself upon building the mesh once.
    /// </summary>
    private void Awake()
    {
        var mesh = new Mesh();
        var filled = thickness == 0f;
        // Filled needs a centre, segments rim vertices and one closing copy. A ring needs two
        // vertices per step plus a closing pair.
        var vertexCoord = new Vector3[filled ? segments + 2 : (segments * 2) + 2];
        var uvs = new Vector2[vertexCoord.Length];
        // Sized for the ring's six indices per segment.
        var triCoord = new int[segments * 6];

        float innerRadius = this.innerRadius;
        int ii = 0, si = 0;
        bool perpendicular = this.textureMapping == UVDir.Perpendicular;

        float ray = 0f;
        float addray = Mathf.PI * 2f / segments;

        // A full turn of 2π maps to tiles. With tiles 60, t runs from offset to offset + 60.
        float uvStep = this.tiles / (Mathf.PI * 2);

        if (filled)
        {
            vertexCoord[ii] = Vector3.zero;
            uvs[ii] = Vector2.zero;
            ii++;

            float t;

            for (int i = 0; i < segments; i++)
            {
                Vector2 v = Vector2.right.Rotate(ray);
                triCoord[si++] = 0;
                triCoord[si++] = ii;
                // On the last segment ii + 1 is the closing vertex filled in after the loop.
                triCoord[si++] = ii + 1;

                vertexCoord[ii] = v * outerRadius;
                t = ray * uvStep + offset;
                uvs[ii] = perpendicular ? new Vector2(1f, t) : new Vector2(t, 1);

                ray += addray;
                ii++;
            }

            vertexCoord[ii] = vertexCoord[1]; // connect final ray with the first one

            t = ray * uvStep + offset;
            uvs[ii] = perpendicular ? new Vector2(1f, t) : new Vector2(t, 1);
        }
        else
        {

            // construct a ring
            float t;

            for (int i = 0; i < segments; i++)
            {
                Vector2 v = Vector2.right.Rotate(ray);

                // ii is inner and ii + 1 is outer. ii + 2 and ii + 3 are the next step's pair, or
                // the closing pair on the last segment.
                triCoord[si++] = ii;
                triCoord[si++] = ii + 3;
                triCoord[si++] = ii + 2;

                triCoord[si++] = ii;
                triCoord[si++] = ii + 1;
                triCoord[si++] = ii + 3;

                vertexCoord[ii] = v*innerRadius;
                vertexCoord[ii + 1] = v*outerRadius;

                t = ray * uvStep + offset;
                uvs[ii] = perpendicular ? new Vector2(1, t) : new Vector2(t, 1);
                // Inner vertices get u = 1 and outer ones u = 0, so the texture spans the band's
                // width.
                uvs[ii + 1] = perpendicular ? new Vector2(0f, t) : new Vector2(t, 0);

                ray += addray;
                ii += 2;
            }

            vertexCoord[ii] = vertexCoord[0];
            vertexCoord[ii + 1] = vertexCoord[1];

            // ray is now 2π, so the closing pair continues the UV run.
            t = ray * uvStep + offset;
            uvs[ii] = perpendicular ? new Vector2(1, t) : new Vector2(t, 1);
            uvs[ii + 1] = perpendicular ? new Vector2(0f, t) :  new Vector2(t, 0);
        }

        mesh.vertices  = vertexCoord;
        mesh.uv = uvs;
        mesh.SetTriangles(triCoord, 0);
        GetComponent<MeshFilter>().mesh = mesh;

        enabled = false;
    }
}
