/*
 * Keeps an EdgeCollider2D shaped to a foam cell's outline by copying the cell's boundary points
 * into the collider during physics steps.
 */
using UnityEngine;

[RequireComponent (typeof (EdgeCollider2D))]
public class CellCollider : MonoBehaviour
{
    public Foam.Cell cell;

    private EdgeCollider2D colliderEdge;
    /// <summary>
    /// Frame of the last copy; FixedUpdate may run several times in one frame, and the outline is
    /// copied only in the first.
    /// </summary>
    private int framePrev = int.MinValue;
    private Vector2[] points = new Vector2[64];

    //-------------------------------------------

    void Awake()
    {
        this.colliderEdge = this.GetComponent<EdgeCollider2D>();
    }

    public void SetMaterial(PhysicsMaterial2D material)
    {
        this.colliderEdge.sharedMaterial = material;
    }

    //-------------------------------------------

    void FixedUpdate ()
    {
        int sinceStart = Time.frameCount;
        if (this.framePrev != sinceStart)
        {
            this.cell.getBoundaryPoints(ref points, 2);
            this.colliderEdge.points = points;
            this.framePrev = sinceStart;
        }
    }
}
