/*
 * Returns a RectTransform's rect expressed in another transform's space, or in world space when
 * space is null. Only the transformed min and max corners are used, taking their x and y.
 */
using UnityEngine;

namespace TransformExtensions
{
    public static class RectTransformExtensions
    {
        public static Rect GetRectInSpace(this RectTransform xfm, Transform space)
        {
            var worldMin = xfm.TransformPoint(xfm.rect.min);
            var worldMax = xfm.TransformPoint(xfm.rect.max);

            if (space != null)
            {
                { worldMin = space.InverseTransformPoint(worldMin); }
                { worldMax = space.InverseTransformPoint(worldMax); }
            }

            // Built from two corners only, so under rotation the width or height can come out
            // negative and the result is not a bounding box.
            return new Rect(worldMin.x, worldMin.y, worldMax.x - worldMin.x, worldMax.y - worldMin.y);
        }
    } 
}
