/*
 * Finds the smallest circle holding a set of 2D points with Welzl's randomized recursion.
 * calculate works on the caller's array in place, so the order of its first count entries changes.
 * recurse keeps up to three boundary points in basis and keeps squared distances to avoid square
 * roots; radius takes the root only on request.
 */
using UnityEngine;
using VectorExtensions;

public class SmallestEnclosingCircle
{

	Vector2[] points;
	int numPoints;
	float radsq;
	Vector2[] basis = new Vector2[3];

	public Vector2 center = Vector2.zero;

	public float radius { get {
		return Mathf.Sqrt(radsq);
	} }
	
	public void calculate(Vector2[] points, int count)
	{
		this.points = points;
		this.numPoints = count;
		
		if (count == 0)
		{
			radsq = 0;
			center = Vector2.zero;
		}
		else 
		{
			// Any count up to the array length is accepted; zero gives a zero circle at the
			// origin.
			recurse(0, 0);
		}
	}

	/// <summary>
	/// s is the first point not yet placed and b the number of points known to lie on the boundary.
	/// </summary>
	void recurse(int s, int b)
	{
		// recursion termination
		if (b == 3)
		{
			center = SolveDisc3(basis[0], basis[1], basis[2]);
			radsq = basis[0].DistanceSqTo(center);
		}
		else 
		{
			int rem = numPoints - s;				// n remaining points to evaluate
			
			if (rem + b > 2)
			{
				// Swaps a random remaining point to s, so the expected running time does not
				// depend on input order.
				uint rand = FastRandom.uintValue % (uint)rem;
				
				Vector2 temp = points[s];
				points[s] = points[s + rand];
				points[s + rand] = temp;

				recurse(s + 1, b);
				// A point outside the circle of the rest must lie on the boundary, so it joins
				// basis and the circle is rebuilt.
				if (points[s].DistanceSqTo(center) > radsq)
				{
					basis[b++] = points[s];
					recurse(s + 1, b);
				}
			}
			else
			// termination conditions
			{
				// Fewer than three points in all: one point gives radius 0, and two give the
				// circle with them as its diameter.
				if (b == 0)
				{
					if (rem == 1)
					{
						center = points[s];
						radsq = 0;
					}
					else
					{
						center = SolveDisc2(points[s], points[s + 1]);
						radsq = points[s].DistanceSqTo(center);
					}
				}
				else if (b == 2)
				{
					center = SolveDisc2(basis[0], basis[1]);
					radsq = basis[0].DistanceSqTo(center);
				}
				else
				{
					center = SolveDisc2(basis[0], points[s]);
					radsq = basis[0].DistanceSqTo(center);
				}
			}
		}
	}

	// explicit 3 point solution
	static Vector2 SolveDisc3(Vector2 p1, Vector2 p2, Vector2 p3)
	{
		float a1 = p2.x - p1.x, 
		b1 = p2.y - p1.y, 
		c1 = p3.x - p1.x, 
		d1 = p3.y - p1.y;
		
		// Equating squared distances to the three points gives two linear equations; Cramer's rule
		// solves them, with g folding in the halving.
		float e_p = a1 * (p2.x + p1.x) + b1 * (p2.y + p1.y), 
		f = c1 * (p3.x + p1.x) + d1 * (p3.y + p1.y), 
		g = 0.5f / (a1 * d1 - b1 * c1);

		return new Vector2
			(
			(d1 * e_p - b1 * f) * g,
			(-c1 * e_p + a1 * f) * g
			);
	}

	// explicit 2 point solution
	static Vector2 SolveDisc2(Vector2 p1, Vector2 p2)
	{
		return new Vector2
			(0.5f * (p1.x + p2.x),
			 0.5f * (p1.y + p2.y));
	}
}
