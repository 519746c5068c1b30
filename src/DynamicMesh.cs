/*
 * Wraps a mesh rebuilt on demand and attached either to a MeshFilter and MeshRenderer or to a
 * CanvasRenderer on the given object. The constructor picks the path by whether a MeshFilter is
 * present; Build clears the mesh, lets the supplied builder refill it and assigns the materials it
 * returns, and enabled toggles whichever renderer was found.
 */
using UnityEngine;

public class DynamicMesh {
    /// <summary>
    /// Fills the given mesh and returns the materials to show; null or an empty array keeps the
    /// current ones.
    /// </summary>
    public delegate Material[] BuilderMethod (Mesh mesh);
    
    public Mesh mesh;
    public string sortingOrder;
    
    MeshRenderer renderer;
    CanvasRenderer crenderer;
    BuilderMethod builder;

    public DynamicMesh (GameObject container, string sortingOrder, BuilderMethod builder, string debugName) {
        this.builder = builder;
        this.sortingOrder = sortingOrder;

        // With no container, or neither component on it, mesh stays null and Build must not be
        // called.
        if ( container != null ) {
            var filter = container.GetComponent<MeshFilter>();
            if ( filter ) {
                mesh = new Mesh();
                mesh.name = debugName;
                mesh.MarkDynamic();
                filter.mesh = mesh;
                renderer = container.GetComponent<MeshRenderer> ();
            }else{
                crenderer = container.GetComponent<CanvasRenderer>();
                if ( crenderer ) {
                    mesh = new Mesh();
                    mesh.name = debugName;
                    mesh.MarkDynamic();
                    crenderer.SetMesh(mesh);
                }
            }
        }
    }

    /// <summary>
    /// Lets callers test an instance with if (dm); inside the operator == is a reference
    /// comparison, so the result is true for any non-null instance.
    /// </summary>
    public static implicit operator bool (DynamicMesh dm) {
        return !(dm == null);
    }

    public void Build () {
        if ( renderer ) {
            renderer.sortingLayerName = sortingOrder;
        }
        
        mesh.Clear ();
        var newMaterials = builder (mesh);
        if ( newMaterials != null && newMaterials.Length > 0 ) {
            if ( renderer ) {
                renderer.sharedMaterials = newMaterials;
            }else{
                // The canvas path sets the rebuilt mesh again, then sizes the material slots to
                // the returned array before filling them.
                crenderer.SetMesh(mesh);
                crenderer.materialCount = newMaterials.Length;
                for ( int i=0; i<newMaterials.Length; i++ ) {
                    crenderer.SetMaterial(newMaterials[i], i);
                }
            }
        }
    }

    public bool enabled {
        get {
            return (renderer && renderer.enabled) || (crenderer && !crenderer.cull);
        }
        set {
            if ( this == null ) {
                return;
            }
            if ( renderer ) {
                renderer.enabled = value;
            }
            if ( crenderer ) {
                crenderer.cull = !value;
                if ( !value ) {
                    // Disabling also clears the canvas renderer, so its mesh and materials have to
                    // be set again after re-enabling.
                    crenderer.Clear();
                }
            }
        }
    }

}
