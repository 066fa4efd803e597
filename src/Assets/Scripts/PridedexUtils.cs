/*
 * Geometry and math helpers, all static, for a game that works mostly on the XZ plane. Polygons
 * are closed loops of Vector3 points where only x and z are read, and the last point links back to
 * the first. The polygon queries walk each edge and call get_line_intersection or
 * getDistanceSquaredBetweenLineAndPoint, keeping the nearest hit. The rest are standalone helpers:
 * sphere point spreading, winding tests, ray-circle hits, launch speeds and angle wrapping in
 * degrees or radians.
 */
using System;
using UnityEngine;

internal class PridedexUtils
{
	/// <summary>
	/// Four-way facing; the underlying values run 0 to 3 in the order listed.
	/// </summary>
	public enum FacingDirs
	{
		DOWN,
		LEFT,
		UP,
		RIGHT
	}

	/// <summary>
	/// Eight-way facing; each step is 45 degrees, going DOWN, DOWN_LEFT, LEFT and on around to
	/// DOWN_RIGHT, with values 0 to 7.
	/// </summary>
	public enum FacingDirs8
	{
		DOWN,
		DOWN_LEFT,
		LEFT,
		UP_LEFT,
		UP,
		UP_RIGHT,
		RIGHT,
		DOWN_RIGHT
	}

	/// <summary>
	/// Writes point number currentPointIndex of TotalPoints onto a unit sphere, using the golden
	/// angle (inc) between steps so the points spread out evenly. Only vec's x, y and z are set.
	/// </summary>
	public static void DistributeAroundASphere(float TotalPoints, int currentPointIndex, ref Vector3 vec)
	{
		float inc = Mathf.PI * (3 - Mathf.Sqrt(5));
		float off = 2f / TotalPoints;
		// y runs from -1 + off/2 up to 1 - off/2, so no point sits on a pole; e.g. 4 points: off =
		// 0.5, index 0 gives y = -0.75, r = sqrt(1 - 0.5625) ≈ 0.661, phi = 0.
		float y = currentPointIndex * off - 1f + (off / 2f);
		float r = Mathf.Sqrt(1f - y * y);
		float phi = currentPointIndex * inc;
		vec.x = Mathf.Cos(phi) * r;
		vec.y = y;
		vec.z = Mathf.Sin(phi) * r;
	}

	/// <summary>
	/// Squared distance on the XZ plane only; the y values are ignored.
	/// </summary>
	public static float Vector3XZSqrDistance(Vector3 a, Vector3 b)
	{
		return (new Vector3(a.x - b.x, 0, a.z - b.z)).sqrMagnitude;
	}

	public static float DistanceSqr(float x, float y, float x2, float y2)
	{
		float xx = x - x2;
		float yy = y - y2;
		return xx * xx + yy * yy;
	}

	public static float Vector3SqrDistance(Vector3 a, Vector3 b)
	{
		return (new Vector3(a.x - b.x, a.y - b.y, a.z - b.z)).sqrMagnitude;
	}

	// https://stackoverflow.com/questions/217578/how-can-i-determine-whether-a-2d-point-is-within-a-polygon
	public static bool IsPointInsidePoly2D (ref Vector3[] points, float px, float pz)
    {
		bool oddNodes = false;
		float out1 = 0;
		float out2 = 0;
		float rd = 0;
		for (int i = 0; i < points.Length; i++)
		{
			Vector3 p1 = points[i];
			Vector3 p2 = points[ (i + 1) % points.Length ];

			// Even-odd rule: a long segment is cast from (px, pz) and each edge it crosses flips
			// the result, so an odd number of crossings means the point is inside.
			if (get_line_intersection (p1.x, p1.z, p2.x, p2.z, px, pz, px + 999999, pz + 9999999, ref out1, ref out2, ref rd))
			{
				oddNodes = !oddNodes;
			}
		}

		return oddNodes;
	}

	/// <summary>
	/// Intersects the segment (px,pz)→(p2x,p2z) with every edge and writes the hit nearest (px,pz)
	/// to rx, rz; returns false, leaving rx and rz untouched, when nothing is hit.
	/// </summary>
	public static bool getClosestPointOnVectorPolyFromRay(ref Vector3[] points, float px, float pz, float p2x, float p2z, ref float rx, ref float rz)
    {
		float out1 = 0;
		float out2 = 0;
		float lineLength = 0;
		float shortestLinelength = -1;
		for (int i = 0; i < points.Length; i++)
		{
			Vector3 p1 = points[i];
			Vector3 p2 = points[(i + 1) % points.Length];

			// The query segment is passed first, so lineLength comes back as the squared distance
			// from (px,pz) to the hit.
			if (get_line_intersection (px, pz, p2x, p2z, p1.x, p1.z, p2.x, p2.z, ref out1, ref out2, ref lineLength))
            {
				if (shortestLinelength == -1 || shortestLinelength > lineLength)
                {
					shortestLinelength = lineLength;
					rx = out1;
					rz = out2;
                }
            }
		}

		return shortestLinelength != -1;
	}

	/// <summary>
	/// Returns the smallest squared distance from (px,pz) to any edge and writes the nearest edge
	/// point; an empty array returns -1 and writes nothing.
	/// </summary>
	public static float getClosestPointOnVectorPoly (ref Vector3 [] positions, float px, float pz, ref float nearestPointOnLineX, ref float nearestPointOnLineY)
    {
		float nx = 0;
		float ny = 0;
		float shortestDistance = -1;
		float sd = -1;
		for (int i = 0; i < positions.Length; i++)
		{
			Vector3 p1 = positions[i];
			Vector3 p2 = positions[(i + 1) % positions.Length];

			sd = PridedexUtils.getDistanceSquaredBetweenLineAndPoint (p1.x, p1.z, p2.x, p2.z, px, pz, ref nx, ref ny);
			// With >=, a tie goes to the later edge.
			if (shortestDistance == -1 || shortestDistance >= sd)
			{
				shortestDistance = sd;
				nearestPointOnLineX = nx;
				nearestPointOnLineY = ny;
			}
		}
		return shortestDistance;
    }

	// https://stackoverflow.com/questions/10301001/perpendicular-on-a-line-segment-from-a-given-point
	public static float getDistanceSquaredBetweenLineAndPoint (float x1, float y1, float x2, float y2, float px, float py, ref float nearestPointOnLineX, ref float nearestPointOnLineY)
    {
		float dx = x2 - x1;
		float dy = y2 - y1;

		if (dx == 0 && dy == 0)   // it's a point not a line segment
        {
			nearestPointOnLineX = x1;
			nearestPointOnLineY = y1;
			dx = nearestPointOnLineX - px;
			dy = nearestPointOnLineY - py;
			return dx * dx + dy * dy;
		}

		// t is the projection of the point onto the segment, as a fraction of its length; values
		// outside 0..1 clamp to the nearer end. E.g. segment (0,0)→(10,0), point (4,3): t = 0.4,
		// nearest (4,0), result 9.
		float t = ((px - x1) * dx + (py - y1) * dy) / (dx * dx + dy * dy);
		nearestPointOnLineX = 0;
		nearestPointOnLineY = 0;
		if (t >= 0 && t <= 1)
		{
			nearestPointOnLineX = x1 + t * dx;
			nearestPointOnLineY = y1 + t * dy;
		}
		else if (t < 0)
		{
			nearestPointOnLineX = x1;
			nearestPointOnLineY = y1;
		}
		else if (t > 0)
		{
			nearestPointOnLineX = x2;
			nearestPointOnLineY = y2;
		}
		dx = nearestPointOnLineX - px;
		dy = nearestPointOnLineY - py;
		return dx * dx + dy * dy;
	}

	/// <summary>
	/// Same nearest-hit search as getClosestPointOnVectorPolyFromRay, but returns the squared
	/// distance from (p0_x,p0_y) to the hit, or -1 when no edge is crossed.
	/// </summary>
	public static float getClosestLineIntercectionVectorPoly(ref Vector3[] positions, float p0_x, float p0_y, float p1_x, float p1_y, ref float nearestPointOnLineX, ref float nearestPointOnLineY, float maxDistSqr = 100000)
	{
		float nx = 0;
		float ny = 0;
		float shortestDistance = -1;
		float sd = -1;
		for (int i = 0; i < positions.Length; i++)
		{
			Vector3 p2 = positions[i];
			Vector3 p3 = positions[(i + 1) % positions.Length];

			if (get_line_intersection (p0_x, p0_y, p1_x, p1_y, p2.x, p2.z, p3.x, p3.z, ref nx, ref ny, ref sd))
            {
				if (shortestDistance == -1 || shortestDistance >= sd)
				{
					shortestDistance = sd;
					nearestPointOnLineX = nx;
					nearestPointOnLineY = ny;
				}
			}
		}
		return shortestDistance;
	}

	/// <summary>
	/// Intersects segment p0→p1 with segment p2→p3. On a hit it writes the crossing point and its
	/// squared distance from p0.
	/// </summary>
	public static bool get_line_intersection(float p0_x, float p0_y, float p1_x, float p1_y, 
		float p2_x, float p2_y, float p3_x, float p3_y, ref float r_x, ref float r_y, ref float r_disSq)
	{
		float s1_x, s1_y, s2_x, s2_y;
		s1_x = p1_x - p0_x; s1_y = p1_y - p0_y;
		s2_x = p3_x - p2_x; s2_y = p3_y - p2_y;

		float s, t;
		// t is the position along p0→p1 and s along p2→p3. For parallel segments the divisor is
		// zero, so s and t come out infinite or NaN, the range test fails and false is returned.
		s = (-s1_y * (p0_x - p2_x) + s1_x * (p0_y - p2_y)) / (-s2_x * s1_y + s1_x * s2_y);
		t = (s2_x * (p0_y - p2_y) - s2_y * (p0_x - p2_x)) / (-s2_x * s1_y + s1_x * s2_y);

		if (s >= 0 && s <= 1 && t >= 0 && t <= 1)
		{
			// Collision detected
			r_x = t * s1_x;
			r_y = t * s1_y;
			// The squared length is taken before p0 is added back, so it is measured from p0.
			r_disSq = r_x * r_x + r_y * r_y;

			r_x = r_x + p0_x;
			r_y = r_y + p0_y;

			return true;
		}

		return false; // No collision
	}

	// ccw https://algs4.cs.princeton.edu/99hull/
	// Is a->b->c counterclockwise
	public static int ccw(ref Vector2 p0, ref Vector2 p1, ref Vector2 p2)
	{
		float dx1 = p1.x - p0.x; float dy1 = p1.y - p0.y;
		float dx2 = p2.x - p0.x; float dy2 = p2.y - p0.y;
		// The sign of the cross product gives the turn: p0 (0,0), p1 (1,0), p2 (0,1) gives 1·1 >
		// 0·0, so +1 (counterclockwise).
		if (dx1 * dy2 > dy1 * dx2) return +1;
		if (dx1 * dy2 < dy1 * dx2) return -1;
		// Collinear cases: p2 on the far side of p0 gives -1; p1 nearer than p2 gives +1;
		// otherwise 0.
		if ((dx1 * dx2 < 0) || (dy1 * dy2 < 0)) return -1;
		if ((dx1 * dx1 + dy1 * dy1) < (dx2 * dx2 + dy2 * dy2)) return 1;
		return 0;
	}

	/// <summary>
	/// Sums edge terms over x and z, the shoelace approach. For the square (0,0),(0,1),(1,1),(1,0)
	/// in x,z the terms are 0, 2, 0 and 0, so the sum is 2 and the result is true.
	/// </summary>
	public static bool IsClockwise(ref Vector3[] points)
	{
		double sum = 0.0;
        for (int i = 0; i < points.Length; i++)
        {
			Vector3 v1 = points[i];
			Vector3 v2 = points[(i + 1) % points.Length];
			sum += (v2.x - v1.x) * (v2.z + v1.z);
		}
		return sum > 0.0;
	}

	// CIRCLE COLLISION
	// ***********************
	
	// p + (dt) * v
	// v must be unit length
	// centerX, centerZ
	// returns: Returns true if the ray intersected the sphere (includes intercepts on the other side)
	public static bool rayToCircle(Vector3 ray, Vector3 circlePos, float radius, ref float distance, ref float x, ref float z)
	{
		// The ray starts at the origin, so circlePos must be relative to the ray's start. It is
		// normalised in 3D, so any y part shortens its x and z.
		ray.Normalize();
		distance = 0;
		x = 0;
		z = 0;

		// get distance between the line and the sphere's center
		float t = circlePos.x * ray.x + circlePos.z * ray.z;
		// Point A + t * ray.z = point on the line.  This calculates the point on the line that is nearest to the sphere center.
		float d = circlePos.x * (ray.z) - circlePos.z * (ray.x);   // = dist * sin A, if d > radius, line doesn't intersect the sphere

		if (d > radius || d < -radius)
        {
			return false;  // No Collision
        }

		// cos(asin(d/r))·r equals sqrt(r² − d²), half the chord the line cuts through the circle.
		float halfChord = Mathf.Cos(Mathf.Asin(d / radius)) * radius;
		if (t + halfChord < 0)
        {
			return false;
        }

		// t becomes the distance to the entry point. E.g. ray (1,0,0) and circle at (5,0,0) with
		// radius 1: t = 5, d = 0, halfChord = 1, so the hit is at x = 4, distance 4.
		t -= halfChord;  // distance from circle center (nearest line point) to intersect points
		// A negative entry distance means the origin is inside the circle; this is reported as a
		// hit at distance 0.
		if (t < 0)
        {
			x = 0;
			z = 0;
			distance = 0;
			return true;
		}

		// point nearest the intersect
		x = t * ray.x;
		z = t * ray.z;
		distance = t;
		return true;
	}

	// ***********************

	// projectile fun

	public static void GetForceNeededToArriveAtTarget(ref float forceXOut, ref float forceYOut, float duration, float disX, float disY, float gravityX, float gravityY)
	{
		// Solves disY = v·T + ½·g·T² for v. E.g. duration 2, disX 10, disY 0, gravityY -9.8 gives
		// forceX 5, forceY 9.8.
		forceXOut = disX / duration;
		forceYOut = (disY - ( 0.5f * gravityY * duration * duration ) ) / duration;
    }

	// https://gamedev.stackexchange.com/questions/135707/determine-distance-traveled-with-given-force-and-friction
	public static float GetEstimatedDistanceTravelled(float force, float friction)
    {
		// Stopping distance under friction: v² / (2·μ·g), with g taken as 9.8.
		return (force * force) / ( 2 * friction * 9.8f );
    }

	// THIS ONE requires LHS because it changes Z and Y, cuz of 2D unity
	public static void GetProjectedPoint2D(float offsetX, float offsetY, float angleInRadians, ref Vector3 resultVector)
	{
		var sine = Mathf.Sin(angleInRadians);
		var cosine = Mathf.Cos(angleInRadians);

		var projectedOffsetXX = cosine * offsetX;
		var projectedOffsetXZ = sine * offsetX;

		var projectedOffsetYX = cosine * offsetY;
		var projectedOffsetYZ = -(sine * offsetY);

		// Rotates (offsetX, offsetY) by the angle into x and z; y is left untouched. Angle π/2
		// with offset (1,0) gives x 0, z 1.
		resultVector.x  = projectedOffsetXX + projectedOffsetYZ;
		resultVector.z = projectedOffsetXZ + projectedOffsetYX;
	}

	/// <summary>
	/// Same rotation, written into a Vector2's x and y.
	/// </summary>
	public static void GetProjectedPoint2D(float offsetX, float offsetY, float angleInRadians, ref Vector2 resultVector)
	{
		var sine = Mathf.Sin(angleInRadians);
		var cosine = Mathf.Cos(angleInRadians);

		var projectedOffsetXX = cosine * offsetX;
		var projectedOffsetXZ = sine * offsetX;

		var projectedOffsetYX = cosine * offsetY;
		var projectedOffsetYZ = -(sine * offsetY);

		resultVector.x = projectedOffsetXX + projectedOffsetYZ;
		resultVector.y = projectedOffsetXZ + projectedOffsetYX;
	}

	/// <summary>
	/// The sign of the XZ cross product of pos and point tells which side of the direction pos the
	/// point lies on.
	/// </summary>
	public static bool IsOnLeft(Vector3 pos, Vector3 point)
    {
		return pos.x * point.z > pos.z * point.x; 
    }

	// this one doesn't require LHS
	public static void getForceNeededToArriveAtTarget(ref float forceXOut, ref float forceYOut, float duration, float disX, float disY, float gravityX, float gravityY)
	{
		// Same formula as GetForceNeededToArriveAtTarget.
		forceXOut = disX / duration;
		forceYOut = (disY - (0.5f * gravityY * duration * duration)) / duration;
	}

	/// <summary>
	/// Horizontal speeds are distance / time. Vertical speed makes up for gravity over the
	/// duration; targetPosition is an offset from the launch point.
	/// </summary>
	public static void getForceNeededToArriveAtTarget(ref Vector3 forceOut, float duration, Vector3 targetPosition, float gravityY)
	{
		forceOut.x = targetPosition.x / duration;
		forceOut.z = targetPosition.z / duration;
		forceOut.y = (targetPosition.y - (0.5f * gravityY * duration * duration)) / duration;
	}

	// angle degree
	public static float getAngle(float x, float y)
    {
		// Adding π/2 makes (0,-1) read 0°; the result is wrapped to [0,360). E.g. (1,0) gives 90°,
		// (-1,0) gives 270°.
		float angle = Mathf.Atan2(y, x) + Mathf.PI * 0.5f;
		if(angle<0)
        {
			angle += 2f * Mathf.PI;
        }

		if(angle>=2f*Mathf.PI)
        {
			angle -= 2f * Mathf.PI;
        }

		angle = Mathf.Rad2Deg * angle;
		return angle;
    }

	/// <summary>
	/// Same as getAngle(x, y), taking a Vector2.
	/// </summary>
	public static float getAngle( Vector2 d)
	{
		float angle = Mathf.Atan2(d.y, d.x) + Mathf.PI * 0.5f;
		if (angle < 0)
		{
			angle += 2f * Mathf.PI;
		}

		if (angle >= 2f * Mathf.PI)
		{
			angle -= 2f * Mathf.PI;
		}

		angle = Mathf.Rad2Deg * angle;
		return angle;
	}

	// angle degree
	public static float getAngleXZ (Vector3 d)
	{
		// Same mapping using x and z, so a direction of -z reads 0°.
		float angle = Mathf.Atan2(d.z, d.x) + Mathf.PI * 0.5f;
		if (angle < 0)
		{
			angle += 2f * Mathf.PI;
		}

		if (angle >= 2f * Mathf.PI)
		{
			angle -= 2f * Mathf.PI;
		}

		angle = Mathf.Rad2Deg * angle;
		return angle;
	}

	/// <summary>
	/// Wraps degrees into [0, 360]; exactly 360 is kept as it is.
	/// </summary>
	public static float fixAngle(float rad)
    {
		while (rad < 0)
			rad += 360f;

		while (rad > 360f)
			rad -= 360f;

		return rad;
    }

	// range 0 to 2PI
	public static float fixAngleRad(float rad)
	{
		float doubleRad = 2f * Mathf.PI;
		// Wraps radians into [0, 2π]; the loops repeat for values several turns away.
		while (rad < 0)
			rad += (doubleRad);

		while (rad > doubleRad)
			rad -= (doubleRad);

		return rad;
	}

	// forward - turn right = positive number
	// forward - turn left = negative number
	public static float shortestDistanceBetweenAngles(float a1, float a2)
    {
		// Signed difference a1 − a2 wrapped to [-180, 180]; e.g. 350 and 10 give 340, which wraps
		// to -20.
		a1 = a1 - a2;
		while (a1 < -180)
        {
			a1 += 360;
        }

		while (a1 > 180)
		{
			a1 -= 360;
		}

		return a1;
	}

	// range -PI to PI
	public static float shortestDistanceBetweenAnglesRad (float a1, float a2)
    {
		// Radian version, result in [-π, π].
		a1 = a1 - a2;
		while (a1 < -Mathf.PI)
		{
			a1 += 2f*Mathf.PI;
		}

		while (a1 > Mathf.PI)
		{
			a1 -= 2f * Mathf.PI;
		}

		return a1;
	}

}
