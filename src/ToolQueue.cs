/*
 * Holds a first-in, first-out line of pending tools, where each tool either mixes a color,
 * carrying a palette index, or deletes an edge. GenerateTool creates a random tool and appends it
 * to the tail. DrawAt renders one tool as debug squares and lines at a world point, and it looks
 * up mix colors in the array the caller passes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queue of upcoming moves to take
/// </summary>
public class ToolQueue : Queue<ToolQueue.Tool>
{
    public class Tool
    {
        public enum Type
        {
            MixColor,
            DeleteEdge
        }

        public Type type;
        /// <summary>
        /// Palette index into the array passed to DrawAt. It is read only for MixColor tools, and
        /// there it must lie within that array's bounds.
        /// </summary>
        public int  color;

        public Tool(Type _type, int _color = 0)
        {
            type = _type;
            color = _color;
        }

        public void DrawAt(Vector2 pt, Color[] colors)
        {
            // The 0.15 black square frames the 0.1 inner square drawn over it.
            DebugUtils.DrawShadedSquare(pt, 0.15f, Color.black);

            float size = 0.1f;
            if (type == Type.MixColor)
            {
                DebugUtils.DrawShadedSquare(pt, size, colors[color]);
            }
            else // Type.DeleteEdge
            {
                DebugUtils.DrawShadedSquare(pt, size,  new Color(0.2f, 0.2f, 0.3f));

                // draw the scissors
                size  *= 0.5f;
                // Size has been halved to 0.05, so this bar runs from -0.05 to +0.05, with a small
                // white circle at each end.
                Debug.DrawLine((Vector3)pt + new Vector3(-size, 0f),    (Vector3)pt + new Vector3(size, 0f),    Color.cyan);
                DebugUtils.DrawCircle(pt + new Vector2(-size, 0f), 0.005f, Color.white, 5);
                DebugUtils.DrawCircle(pt + new Vector2(size, 0f), 0.005f, Color.white, 5);

                // Halved again to 0.025 for the red crossed strokes. The last two strokes are 1.2
                // times wider, reaching ±0.03 horizontally.
                size *= 0.5f;
                Debug.DrawLine((Vector3)pt + new Vector3(-size, -size),     (Vector3)pt + new Vector3(size, size),  Color.red);
                Debug.DrawLine((Vector3)pt + new Vector3(-size, +size),     (Vector3)pt + new Vector3(size, -size), Color.red);
                Debug.DrawLine((Vector3)pt + new Vector3(-size*1.2f, -size),(Vector3)pt + new Vector3(size*1.2f, size), Color.red);
                Debug.DrawLine((Vector3)pt + new Vector3(-size*1.2f, +size),(Vector3)pt + new Vector3(size*1.2f, -size), Color.red);
            }
        }
    }

    public ToolQueue() { }

    public Tool GenerateTool()
    {
        // Random.value lies in [0,1], so values above 0.7 pick DeleteEdge, roughly 30% of the
        // time.
        Tool.Type type = (Random.value > (1f - 0.3f)) ? Tool.Type.DeleteEdge : Tool.Type.MixColor;
        // The integer Random.Range excludes its upper bound, so the color is 1, 2 or 3 and index 0
        // is never produced. The tool is enqueued before it is returned, so the caller holds the
        // same instance that sits in the queue.
        Tool tool = new Tool(type, Random.Range(1, 4));
        Enqueue(tool);
        return tool;
    }
}
