/*
 * Rect helpers: scaling about an origin point, and picking a uniformly random point on the
 * perimeter.
 */
using UnityEngine;

namespace RectExtensions
{
	public static class MyRectExtensions
	{
		public static Rect Scale(this Rect rect, Vector2 origin, float scaleX, float scaleY) {
			// Each edge keeps its proportional distance from the origin; scaling xMin 2 about
			// origin x 0 by 2 gives 4.
			float x = origin.x - scaleX * (origin.x - rect.xMin);
			float y = origin.y - scaleY * (origin.y - rect.yMin);
			return new Rect(x, y, rect.width * scaleX, rect.height * scaleY);
		}

		public static Vector2 RandomOnEdge(this Rect rect) {
			float w = rect.width;
			float h = rect.height;
			// r is a distance along the perimeter, walked counter-clockwise from the bottom-left
			// corner: bottom, right, top, then left edge.
			float r = Random.value * (w+h+w+h);
			if (r < w)
				return new Vector2(rect.xMin + r, rect.yMin);
			if (r < w+h)
				return new Vector2(rect.xMax, rect.yMin + r-w);
			if (r < w+h+w)
				return new Vector2(rect.xMax - (r-w-h), rect.yMax);
			return new Vector2(rect.xMin, rect.yMax - (r-w-h-w));
		}
	}
}
