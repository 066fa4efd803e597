/*
 * Static helpers for a Unity game, with no fields and no shared state. They cover frame-driven
 * coroutines (a positional shake and a delayed callback), distance and side tests on full 3D or on
 * the XZ plane only, polygon and segment queries, angle wrapping and clamping, launch velocities
 * and push forces, integer array statistics, Catmull-Rom sampling, text wrapping and animator
 * parameter guards. Polygons are Vector3 arrays read as (x, z), and the closing edge from the last
 * point back to the first is included unless a method's loop flag says otherwise. Most polygon
 * queries loop over each edge and call get_line_intersection or
 * getDistanceSquaredBetweenLineAndPoint. The coroutine helpers need a live MonoBehaviour to host
 * them, and they stop when that behaviour is destroyed or its GameObject is deactivated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
namespace Rugs
{
    public static class RugsUtilities
    {
        /// <summary>
        /// Four facing values numbered 0 to 3 in the order listed.
        /// </summary>
        public enum FacingDirs
        {
            DOWN = 0,
            LEFT,
            UP,
            RIGHT
        };
        /// <summary>
        /// Eight facing values with the diagonals placed between the straight ones, so the value of
        /// a FacingDirs member times two gives the matching member here (LEFT 1 becomes LEFT 2,
        /// RIGHT 3 becomes RIGHT 6).
        /// </summary>
        public enum FacingDirs8
        {
            DOWN = 0,
            DOWN_LEFT,
            LEFT,
            UP_LEFT,
            UP,
            UP_RIGHT,
            RIGHT,
            DOWN_RIGHT
        };

        /// <summary>
        /// Runs ShakeRoutine on the given behaviour and moves that behaviour's own GameObject.
        /// Frequency and direction keep their defaults (24 and up), because only duration and
        /// magnitude are passed through.
        /// </summary>
        public static void Shake(MonoBehaviour behaviour, float duration = 0.5f, float magnitude = 1.0f)
        {
            behaviour.StartCoroutine(ShakeRoutine(behaviour.gameObject, duration, magnitude));
        }
        /// <summary>
        /// Sets the world position to the starting position plus a sine offset each frame, so any
        /// other movement of the object during the shake is overwritten. With the defaults, the
        /// sine argument climbs from 0 to pi*24*0.5 = 12*pi, which gives six full up-and-down
        /// cycles that end near zero.
        /// </summary>
        private static IEnumerator ShakeRoutine(GameObject gameObject, float duration = 0.5f, float magnitude = 1.0f, float frequency = 24.0f, Vector3 direction = default(Vector3))
        {
            // A Vector3 parameter can only default to zero, so zero is treated as "not given" and
            // replaced by up.
            if (direction == Vector3.zero)
            {
                direction = Vector3.up;
            }
            // The position is captured once at the start, and every offset is applied to it rather
            // than added to the current position, so errors cannot build up.
            Vector3 startPos = gameObject.transform.position;
            float t = duration;
            while (t > 0.0f)
            {
                // Uses scaled frame time, so with Time.timeScale at 0 the shake freezes instead of
                // ending.
                t -= Time.deltaTime;
                // On the last frame t can drop below zero, so delta can slightly exceed 1 before
                // the loop exits.
                float delta = 1.0f - t / duration;
                Vector3 offset = (Mathf.Sin(delta * Mathf.PI * (frequency * duration)) * magnitude) * direction;
                gameObject.transform.position = startPos + offset;
                yield return null;
            }
            // Snaps back to the exact starting position, because the last sine sample is only
            // close to zero.
            gameObject.transform.position = startPos;
        }

        /// <summary>
        /// Calls func once, after about time seconds of scaled game time, in a coroutine hosted by
        /// behaviour. If time is 0 or negative, the loop is skipped, and because StartCoroutine
        /// runs the routine up to its first yield, func runs before In returns.
        /// </summary>
        public static void In(MonoBehaviour behaviour, float time, Action func)
        {
            behaviour.StartCoroutine(InCoroutine(time, func));
        }
        /// <summary>
        /// Counts down one frame at a time, so the real delay is rounded up to a whole frame.
        /// </summary>
        private static IEnumerator InCoroutine(float time, Action func)
        {
            float t = time;
            while (t > 0.0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            func.Invoke();
        }
        /// <summary>
        /// A quadratic Bezier passes through 0.25*p0 + 0.5*p1 + 0.25*p2 at t = 0.5, so setting p1 =
        /// 2*m - 0.5*(p0 + p2) makes the curve pass through the original midpoint m. For example,
        /// p0 = (0,0,0), m = (1,1,0) and p2 = (2,0,0) give a new p1 of (1,2,0). The endpoints are
        /// not changed.
        /// </summary>
        public static void AdjustMidPointSoQuadraticCurvePassesThroughIt(ref Vector3 point0, ref Vector3 point1, ref Vector3 point2)
        {
            //http://what-when-how.com/advanced-methods-in-computer-graphics/quadratic-and-cubic-b-splines-advanced-methods-in-computer-graphics-part-9/
            point1.x = (2 * point1.x) - (0.5f * (point0.x + point2.x));
            point1.y = (2 * point1.y) - (0.5f * (point0.y + point2.y));
            point1.z = (2 * point1.z) - (0.5f * (point0.z + point2.z));
        }
        /// <summary>
        /// Compares squared distances so no square root is needed. The test is strict, so a point
        /// exactly at rad does not count. Height is ignored.
        /// </summary>
        internal static bool IsWithinRadiusXZ(this Vector3 pos1, Vector3 pos2, float rad)
        {
            float dist = Vector3XZSqrDistance(pos1, pos2);
            return dist < (rad * rad);
        }
        /// <summary>
        /// Same strict squared-distance test as IsWithinRadiusXZ, but it includes the y difference.
        /// </summary>
        internal static bool IsWithinRadius(Vector3 pos1, Vector3 pos2, float rad)
        {
            float dist = Vector3SqrDistance(pos1, pos2);
            return dist < (rad * rad);
        }

        /// <summary>
        /// Places point currentPointIndex of TotalPoints on a unit sphere by the golden-angle
        /// spiral. y steps evenly from near -1 to near 1, and each step turns by pi*(3 - sqrt 5),
        /// about 2.4 radians. For example, with 4 points, index 0 gets y = -0.75, r = sqrt(1 -
        /// 0.5625), about 0.661, and phi = 0, giving (0.661, -0.75, 0). An index outside 0 to
        /// TotalPoints-1 makes |y| exceed 1, and the square root then returns NaN.
        /// </summary>
        public static void DistributeAroundASphere(float TotalPoints, int currentPointIndex, ref Vector3 vec)
        {
            float pi = Mathf.PI;
            float delta = pi * (3 - Mathf.Sqrt(5));
            float domain = 2 / TotalPoints; //find the domain each x will returning values apart
            float y = (currentPointIndex * domain - 1) + (domain / 2); //find the y rangin from -1 to 1.
            float r = Mathf.Sqrt(1 - Mathf.Pow(y, 2));//find the radius at current y
            float phi = currentPointIndex * delta; //convert i onto the 0 <-> PI domain, which is not actually 0<->PI :)
            vec.x = Mathf.Cos(phi) * r;
            vec.z = Mathf.Sin(phi) * r;
            vec.y = y;
        }
        /// <summary>
        /// Squared distance in the XZ plane only. Also callable as an extension on Vector3.
        /// </summary>
        public static float Vector3XZSqrDistance(this Vector3 a, Vector3 b)
        {
            float x = (a.x - b.x);
            float z = (a.z - b.z);
            return (x * x) + (z * z);
        }
        /// <summary>
        /// Length of v with its y component ignored.
        /// </summary>
        public static float Vector3MagnitudeXZ(Vector3 v)
        {
            return Mathf.Sqrt((v.x * v.x) + (v.z * v.z));
        }

        /// <summary>
        /// Squared distance between two 2D points given as separate floats.
        /// </summary>
        public static float DistanceSqr(float x, float y, float x2, float y2)
        {
            float dx = x - x2;
            float dy = y - y2;
            return dx * dx + dy * dy;
        }
        /// <summary>
        /// Dot product using only x and z.
        /// </summary>
        public static float DotXZ(this Vector3 v1, Vector3 v2)
        {
            return ((v1.x * v2.x) + (v1.z * v2.z));
        }
        /// <summary>
        /// True when the absolute difference is at most threshold, with equality counted as true. A
        /// NaN on either side gives false.
        /// </summary>
        public static bool FastApproximately(this float a, float b, float threshold = 0.0001f)
        {
            return (((a - b) < 0) ? ((a - b) * -1) : (a - b)) <= threshold;
        }
        /// <summary>
        /// Compares XZ squared distances. On a tie, a is returned.
        /// </summary>
        public static Transform GetClosestTransformIgnoreY(Transform a, Transform b, Transform target)
        {
            return (Vector3XZSqrDistance(a.position, target.position) <= Vector3XZSqrDistance(b.position, target.position)) ? a : b;
        }
        public static Transform GetClosestTransformIgnoreY(Transform a, Transform b, Vector3 position)
        {
            return (Vector3XZSqrDistance(a.position, position) <= Vector3XZSqrDistance(b.position, position)) ? a : b;
        }
        /// <summary>
        /// Full 3D version of GetClosestTransformIgnoreY. On a tie, a is returned.
        /// </summary>
        public static Transform GetClosestTransform(Transform a, Transform b, Transform target)
        {
            return (Vector3SqrDistance(a.position, target.position) <= Vector3SqrDistance(b.position, target.position)) ? a : b;
        }
        public static Transform GetClosestTransform(Transform a, Transform b, Vector3 position)
        {
            return (Vector3SqrDistance(a.position, position) <= Vector3SqrDistance(b.position, position)) ? a : b;
        }
        /// <summary>
        /// Measures in the XZ plane only, and a tie counts as a being closer.
        /// </summary>
        public static bool IsACloserThanB(Vector3 a, Vector3 b, Vector3 target)
        {
            return (Vector3XZSqrDistance(a, target) <= Vector3XZSqrDistance(b, target));
        }
        /// <summary>
        /// Overwrites each axis with its own independent draw from Random.Range(v1, v2).
        /// </summary>
        internal static void RandomVectorXYZ(float v1, float v2, ref Vector3 velocity)
        {
            velocity.x = Random.Range(v1, v2);
            velocity.y = Random.Range(v1, v2);
            velocity.z = Random.Range(v1, v2);
        }
        /// <summary>
        /// Adds an independent random draw to each axis, which jitters the existing vector instead
        /// of replacing it.
        /// </summary>
        internal static void RandomVectorXYZAdd(float v1, float v2, ref Vector3 velocity)
        {
            velocity.x += Random.Range(v1, v2);
            velocity.y += Random.Range(v1, v2);
            velocity.z += Random.Range(v1, v2);
        }
        /// <summary>
        /// Full 3D squared distance, used by IsWithinRadius and GetClosestTransform.
        /// </summary>
        public static float Vector3SqrDistance(Vector3 a, Vector3 b)
        {
            float x = (a.x - b.x);
            float y = (a.y - b.y);
            float z = (a.z - b.z);
            return (x * x) + (y * y) + (z * z);
        }

        /// <summary>
        /// Even-odd test: a long segment is cast from (px, pz) out to a far point offset by large
        /// constants, and the inside flag toggles once for each polygon edge it crosses. An odd
        /// count means inside. An empty array returns false.
        /// </summary>
        public static bool IsPointInsidePoly2D(ref Vector3[] points, float px, float pz)
        {
            //using x, z as 2D vector
            bool c = false;
            float r_x = 0;
            float r_y = 0;
            float r_disSq = 0;

            for (int i = 0; i < points.Length; i++)
            {
                Vector3 p0 = points[i];
                // The modulo wraps the last point back to the first, so the polygon is treated as
                // closed.
                Vector3 p1 = points[(i + 1) % points.Length];
                if (get_line_intersection(p0.x, p0.z, p1.x, p1.z, px, pz, px + 999999, pz + 9999992, ref r_x, ref r_y, ref r_disSq))
                {
                    c = !c;
                }
            }

            return c;
        }

        /// <summary>
        /// Rotates the offset (0, dist) by a random angle in [0, 2*pi], so the result lies on a
        /// circle of radius dist around pos in the XZ plane. Its y equals pos.y, because pp.y stays
        /// 0.
        /// </summary>
        public static Vector3 GetRandomPointAtRange(Vector3 pos, float dist)
        {
            Vector3 pp = Vector3.zero;
            GetProjectedPoint2D(0, dist, Random.Range(0, 2 * Mathf.PI), ref pp);
            return pos + pp;
        }


        /// <summary>
        /// Snaps v3 to the nearest multiple of snapAngle degrees measured from world up, keeping
        /// its length. For example, with snapAngle 45 and v3 at 50 degrees from up, round(50/45) =
        /// 1, so the remainder is -5 and v3 is rotated to 45 degrees.
        /// </summary>
        public static Vector3 SnapDirectionVectorTo(Vector3 v3, float snapAngle)
        {
            //THANKS: http://answers.unity3d.com/questions/504898/tower-defense-enemy-along-2d-lane-3d.html
            var angle = Vector3.Angle(v3, Vector3.up);
            // Vectors within half a step of straight up or straight down are snapped directly.
            // This also avoids the next cross product, which would be zero for a vector parallel
            // to up.
            if (angle < snapAngle / 2)
            {
                return Vector3.up * v3.magnitude;
            }
            if (angle > 180 - snapAngle / 2)
            {
                return Vector3.down * v3.magnitude;
            }
            var round = Mathf.Round(angle / snapAngle);
            var remainder = round * snapAngle - angle;
            // Rotating about up × v3 by a positive angle moves v3 away from up, so adding the
            // signed remainder lands exactly on round * snapAngle.
            Vector3 axis = Vector3.Cross(Vector3.up, v3);
            
            var quat = Quaternion.AngleAxis(remainder, axis);
            var rotatedUp = quat * v3;

            return rotatedUp;
        }

        /// <summary>
        /// Tests the segment from (px, pz) to (p2x, p2z) against every polygon edge. Because the
        /// query segment is passed first, r_disSq is measured from (px, pz), and the nearest hit to
        /// that start is kept. rx and rz are written only when something is hit.
        /// </summary>
        public static bool getClosestPointOnVectorPolyFromRay(ref Vector3[] points, float px, float pz, float p2x, float p2z, ref float rx, ref float rz)
        {
            float r_x = 0;
            float r_y = 0;
            float r_disSq = 0;
            float closestDistance = float.MaxValue;
            float r_x_closest = 0;
            float r_y_closest = 0;
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 p0 = points[i];
                Vector3 p1 = points[(i + 1) % points.Length];
                if (get_line_intersection(px, pz, p2x, p2z, p0.x, p0.z, p1.x, p1.z, ref r_x, ref r_y, ref r_disSq))
                {
                    if (closestDistance > r_disSq)
                    {
                        closestDistance = r_disSq;
                        r_x_closest = r_x;
                        r_y_closest = r_y;
                    }
                }
            }
            // float.MaxValue is the "no hit" sentinel, since a real squared distance is always
            // smaller.
            if (closestDistance == float.MaxValue)
            {
                return false;
            }
            else
            {
                rx = r_x_closest;
                rz = r_y_closest;
                return true;
            }
        }

        /// <summary>
        /// Returns the smallest squared XZ distance from (px, pz) to any edge of the closed polygon
        /// and writes the nearest point on that edge. The &gt;= comparison lets a later edge win a
        /// tie, as happens at a shared vertex. An empty array returns float.MaxValue and leaves the
        /// outputs unchanged.
        /// </summary>
        public static float getClosestPointOnVectorPoly(ref Vector3[] positions, float px, float pz, ref float nearestPointOnLineX, ref float nearestPointOnLineY)
        {
            float nearestX = 0;
            float nearestZ = 0;
            float lowestDistanceSqr = float.MaxValue;
            float distSqr = -1;
            for (int i = 0; i < positions.Length; i++)
            {
                Vector3 p0 = positions[i];
                Vector3 p1 = positions[(i + 1) % positions.Length];
                distSqr = getDistanceSquaredBetweenLineAndPoint(p0.x, p0.z, p1.x, p1.z, px, pz, ref nearestX, ref nearestZ);
                if (lowestDistanceSqr >= distSqr)
                {
                    lowestDistanceSqr = distSqr;
                    nearestPointOnLineX = nearestX;
                    nearestPointOnLineY = nearestZ;
                }
            }
            return lowestDistanceSqr;
        }
        /// <summary>
        /// Returns i for the segment from point i to point i+1 that lies nearest in XZ, and writes
        /// the nearest point on it. With loop false the array is an open path, and the closing
        /// segment from last to first is skipped. The index stays 0 if no segment is tested, for
        /// example with a single point.
        /// </summary>
        public static int getClosestPointIndexOnVectorPoly(ref Vector3[] positions, float px, float pz, ref float nearestPointOnLineX, ref float nearestPointOnLineY, bool loop = false)
        {
            float nearestX = 0;
            float nearestZ = 0;
            float lowestDistanceSqr = float.MaxValue;
            float distSqr = -1;

            int index = 0;
            int max = positions.Length;
            // For an open path of N points there are N-1 segments.
            if (!loop)
            {
                max--;
            }
            for (int i = 0; i < max; i++)
            {
                Vector3 p0 = positions[i];
                Vector3 p1 = positions[(i + 1) % positions.Length];
                distSqr = getDistanceSquaredBetweenLineAndPoint(p0.x, p0.z, p1.x, p1.z, px, pz, ref nearestX, ref nearestZ);
                if (lowestDistanceSqr >= distSqr)
                {
                    lowestDistanceSqr = distSqr;
                    nearestPointOnLineX = nearestX;
                    nearestPointOnLineY = nearestZ;
                    index = i;
                }
            }
            return index;
        }
        /// <summary>
        /// Same search as the overload above, without reporting the nearest point.
        /// </summary>
        public static int getClosestPointIndexOnVectorPoly(ref Vector3[] positions, float px, float pz, bool loop = false)
        {
            float nearestX = 0;
            float nearestZ = 0;
            float lowestDistanceSqr = float.MaxValue;
            float distSqr = -1;

            int index = 0;
            int max = positions.Length;
            if (!loop)
            {
                max--;
            }
            for (int i = 0; i < max; i++)
            {
                Vector3 p0 = positions[i];
                Vector3 p1 = positions[(i + 1) % positions.Length];
                distSqr = getDistanceSquaredBetweenLineAndPoint(p0.x, p0.z, p1.x, p1.z, px, pz, ref nearestX, ref nearestZ);
                if (lowestDistanceSqr >= distSqr)
                {
                    lowestDistanceSqr = distSqr;
                    index = i;
                }
            }
            return index;
        }


        /// <summary>
        /// Finds the nearest vertex, not the nearest segment, by XZ squared distance. Later indices
        /// win ties, and an empty array returns 0.
        /// </summary>
        public static int getClosestPointIndexOnVectorPolyPointOnly(ref Vector3[] positions, float px, float pz)
        {
            float distx = 0, distz = 0;
            float lowestDistanceSqr = float.MaxValue;
            float distSqr = -1;

            int index = 0;
            int max = positions.Length;
            for (int i = 0; i < max; i++)
            {
                Vector3 pos = positions[i];
                distx = (pos.x - px);
                distz = (pos.z - pz);
                distSqr = (distx * distx) + (distz * distz);
                if (lowestDistanceSqr >= distSqr)
                {
                    lowestDistanceSqr = distSqr;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// 3D variant that throws away the nearest-point outputs.
        /// </summary>
        public static int getClosestPointIndexOnVectorPoly(ref Vector3[] positions, Vector3 position, bool loop = false)
        {
            float nearestPointOnLineX = 0;
            float nearestPointOnLineY = 0;
            float nearestPointOnLineZ = 0;
            return getClosestPointIndexOnVectorPoly(ref positions, position, ref nearestPointOnLineX, ref nearestPointOnLineY, ref nearestPointOnLineZ, loop);
        }
        /// <summary>
        /// Uses full 3D distance, unlike the float overloads, and writes the X, Y and Z of the
        /// nearest point on the winning segment. Tie handling and the loop flag work as in the XZ
        /// versions.
        /// </summary>
        public static int getClosestPointIndexOnVectorPoly(ref Vector3[] positions, Vector3 position, ref float nearestPointOnLineX, ref float nearestPointOnLineY, ref float nearestPointOnLineZ, bool loop = false)
        {
            float nearestXZ = 0;
            float nearestXZRec = 0;
            float nearestZ = 0;
            float lowestDistanceSqr = float.MaxValue;
            float distSqr = -1;

            int index = 0;
            int max = positions.Length;
            if (!loop)
            {
                max--;
            }
            for (int i = 0; i < max; i++)
            {
                distSqr = getDistanceSquaredBetweenLineAndPoint(positions[i], positions[(i + 1) % positions.Length], position, ref nearestXZ, ref nearestXZRec, ref nearestZ);
                if (lowestDistanceSqr >= distSqr)
                {
                    lowestDistanceSqr = distSqr;
                    nearestPointOnLineX = nearestXZ;
                    nearestPointOnLineY = nearestXZRec;
                    nearestPointOnLineZ = nearestZ;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Projects p onto the segment using t = dot(p - a, b - a) / |b - a|^2 and clamps the
        /// result to an endpoint when t falls outside 0 to 1. For example, a = (0,0), b = (10,0)
        /// and p = (4,3) give t = 0.4, a nearest point of (4,0) and a return value of 9.
        /// </summary>
        public static float getDistanceSquaredBetweenLineAndPoint(float x1, float y1, float x2, float y2, float px, float py, ref float nearestPointOnLineX, ref float nearestPointOnLineY)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;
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
            return (dx * dx) + (dy * dy);
        }

        /// <summary>
        /// 3D form of the same projection and clamp. The nearest point's components are written
        /// through the three ref outputs.
        /// </summary>
        public static float getDistanceSquaredBetweenLineAndPoint(Vector3 p1, Vector3 p2, Vector3 p, ref float nearestPointOnLineX, ref float nearestPointOnLineY, ref float nearestPointOnLineZ)
        {
            float dx = p2.x - p1.x;
            float dy = p2.y - p1.y;
            float dz = p2.z - p1.z;
            float t = ((p.x - p1.x) * dx + (p.y - p1.y) * dy + (p.z - p1.z) * dz) / (dx * dx + dy * dy + dz * dz);
            nearestPointOnLineX = 0;
            nearestPointOnLineY = 0;
            if (t >= 0 && t <= 1)
            {
                nearestPointOnLineX = p1.x + t * dx;
                nearestPointOnLineY = p1.y + t * dy;
                nearestPointOnLineZ = p1.z + t * dz;
            }
            else if (t < 0)
            {
                nearestPointOnLineX = p1.x;
                nearestPointOnLineY = p1.y;
                nearestPointOnLineZ = p1.z;
            }
            else if (t > 0)
            {
                nearestPointOnLineX = p2.x;
                nearestPointOnLineY = p2.y;
                nearestPointOnLineZ = p2.z;
            }
            dx = nearestPointOnLineX - p.x;
            dy = nearestPointOnLineY - p.y;
            dz = nearestPointOnLineZ - p.z;
            return (dx * dx) + (dy * dy) + (dz * dz);
        }

        /// <summary>
        /// Returns the squared distance from (p0_x, p0_y) to the nearest crossing between that
        /// query segment and any edge of the closed polygon, or -1 when nothing crosses. The
        /// nearest-point outputs are left unchanged when there is no hit.
        /// </summary>
        public static float getClosestLineIntercectionVectorPoly(ref Vector3[] positions, float p0_x, float p0_y, float p1_x, float p1_y, ref float nearestPointOnLineX, ref float nearestPointOnLineY, float maxDistSqr = 100000)
        {
            float r_x = 0;
            float r_y = 0;
            float r_disSq = -1;
            float r_disSqRec = -1;

            for (int i = 0; i < positions.Length; i++)
            {
                Vector3 p0 = positions[i];
                Vector3 p1 = positions[(i + 1) % positions.Length];
                if (get_line_intersection(p0_x, p0_y, p1_x, p1_y, p0.x, p0.z, p1.x, p1.z, ref r_x, ref r_y, ref r_disSq))
                {
                    // -1 works as the "nothing yet" marker because squared distances are never
                    // negative.
                    if (r_disSqRec == -1 || r_disSqRec >= r_disSq)
                    {
                        r_disSqRec = r_disSq;
                        nearestPointOnLineX = r_x;
                        nearestPointOnLineY = r_y;
                    }
                }
            }
            return r_disSqRec;
        }

        /// <summary>
        /// Returns at the first edge crossed, so it is cheaper than finding the nearest crossing.
        /// </summary>
        public static bool DoesLineIntercectVectorPoly(ref Vector3[] positions, float p0_x, float p0_y, float p1_x, float p1_y)
        {
            float r_x = 0;
            float r_y = 0;
            float r_disSq = -1;
            for (int i = 0; i < positions.Length; i++)
            {
                Vector3 p0 = positions[i];
                Vector3 p1 = positions[(i + 1) % positions.Length];
                if (get_line_intersection(p0_x, p0_y, p1_x, p1_y, p0.x, p0.z, p1.x, p1.z, ref r_x, ref r_y, ref r_disSq))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parametric segment intersection: t runs along the first segment (p0 to p1) and s along
        /// the second (p2 to p3), and both must lie in [0, 1], endpoints included. Parallel or
        /// collinear segments make the shared denominator zero, which yields infinity or NaN, and
        /// those fail the range test, so they report no hit. For example, (0,0)-(2,0) against
        /// (1,-1)-(1,1) gives s = t = 0.5, a hit at (1,0) and r_disSq = 1. On a miss, the ref
        /// outputs are left unchanged.
        /// </summary>
        public static bool get_line_intersection(float p0_x, float p0_y, float p1_x, float p1_y,
         float p2_x, float p2_y, float p3_x, float p3_y, ref float r_x, ref float r_y, ref float r_disSq)
        {
            float s1_x = p1_x - p0_x; float s1_y = p1_y - p0_y;
            float s2_x = p3_x - p2_x; float s2_y = p3_y - p2_y;

            float s = (-s1_y * (p0_x - p2_x) + s1_x * (p0_y - p2_y)) / (-s2_x * s1_y + s1_x * s2_y);
            float t = (s2_x * (p0_y - p2_y) - s2_y * (p0_x - p2_x)) / (-s2_x * s1_y + s1_x * s2_y);

            if (s >= 0 && s <= 1 && t >= 0 && t <= 1)
            {
                // Collision detected
                r_x = (t * s1_x);
                // r_disSq is taken before the offset is added, so it is the squared distance from
                // p0 along the first segment, not from the origin.
                r_y = (t * s1_y);
                r_disSq = (r_x * r_x) + (r_y * r_y);
                r_x = r_x + p0_x;
                r_y = r_y + p0_y;
                return true;
            }

            return false; // No collision
        }


        /// <summary>
        /// Returns +1 when p0, p1, p2 turn counterclockwise and -1 when they turn clockwise. For
        /// collinear points, it returns -1 if p0 lies between p1 and p2, +1 if p1 lies between p0
        /// and p2, and 0 otherwise.
        /// </summary>
        public static int ccw(ref Vector2 p0, ref Vector2 p1, ref Vector2 p2)
        {
            //http://rosettacode.org/wiki/Determine_if_two_triangles_overlap#C.23
            //C = (Bx - Ax) * (Cy - Ay) - (By - Ay) * (Cx - Ax)
            float dx1, dx2, dy1, dy2;
            dx1 = p1.x - p0.x;
            dx2 = p2.x - p0.x;
            dy1 = p1.y - p0.y;
            dy2 = p2.y - p0.y;
            if ((dx1 * dy2) > (dy1 * dx2))
            {
                return +1;
            }
            if ((dx1 * dy2) < (dy1 * dx2))
            {
                return -1;
            }
            if ((dx1 * dx2) < 0 || (dy1 * dy2) < 0)
            {
                return -1;
            }
            if (((dx1 * dx1) + (dy1 * dy1)) < ((dx2 * dx2) + (dy2 * dy2)))
            {
                return +1;
            }
            return 0;
        }

        /// <summary>
        /// Signed-area sum over every edge, using x and z. A positive total means clockwise when
        /// viewed with x to the right and z upward. An empty or degenerate polygon sums to 0 and
        /// returns false.
        /// </summary>
        public static bool IsClockwise(ref Vector3[] points)
        {
            //http://stackoverflow.com/questions/1165647/how-to-determine-if-a-list-of-polygon-points-are-in-clockwise-order
            double sum = 0.0;
            for (int per = 0; per < points.Length; per++)
            {
                Vector3 p1 = points[per];
                Vector3 p2 = points[(per + 1) % points.Length];
                sum += (p2.x - p1.x) * (p2.z + p1.z);
            }
            return sum > 0.0;
        }


        /// <summary>
        /// Intersects a ray that starts at the origin with a circle in the XZ plane, so circlePos
        /// must be given relative to the ray origin. Normalize works in 3D, so a ray with a y
        /// component ends up with shorter x and z. For example, a circle at (0,0,10) with radius 2
        /// and ray (0,0,1) gives l = 10, d = 0 and core = 2, so the hit is at distance 8, at (0,
        /// 8).
        /// </summary>
        public static bool rayToCircle(Vector3 ray, Vector3 circlePos, float radius, ref float distance, ref float x, ref float z)
        {
            ray.Normalize();
            distance = 0;
            x = 0;
            z = 0;
            // l is how far along the ray the circle centre projects, and d is its signed sideways
            // distance from the ray line.
            float l = circlePos.x * ray.x + circlePos.z * ray.z;
            float d = circlePos.x * ray.z - circlePos.z * ray.x;
            if (d > radius || d < -radius)
            {
                return false;
            }
            // cos(asin(d/r)) * r equals sqrt(r^2 - d^2), which is half the chord length, so l -
            // core is where the ray enters the circle.
            float core = Mathf.Cos(Mathf.Asin(d / radius)) * radius;
            // The whole chord lies behind the origin.
            if (l + core < 0)
            {
                return false;
            }
            l -= core;
            // The origin is already inside the circle, which is reported as a hit at distance 0.
            if (l < 0)
            {
                x = 0; z = 0; distance = 0;
                return true;
            }
            x = l * ray.x;
            z = l * ray.z;
            distance = l;
            return true;
        }

        /// <summary>
        /// Launch velocity that covers the displacement (disX, disY) in duration under constant
        /// gravityY: vx = dx/t and vy = (dy - 0.5*g*t^2)/t. Gravity is signed. For example, dy = 0,
        /// g = -10 and t = 2 give vy = 10. A duration of 0 divides by zero.
        /// </summary>
        public static void GetForceNeededToArriveAtTarget(ref float forceXOut, ref float forceYOut, float duration, float disX, float disY, float gravityX, float gravityY)
        {
            forceXOut = disX / duration;
            forceYOut = (disY - 0.5f * gravityY * duration * duration) / duration;
        }
        /// <summary>
        /// Same as above in 3D: x and z move at a constant rate, and gravity acts on y only.
        /// </summary>
        public static void GetForceNeededToArriveAtTarget(ref Vector3 forceOut, float duration, Vector3 distance, float gravityY)
        {
            forceOut.x = distance.x / duration;
            forceOut.z = distance.z / duration;
            forceOut.y = (distance.y - 0.5f * gravityY * duration * duration) / duration;
        }

        /// <summary>
        /// Stopping distance v^2 / (2*a) for a constant deceleration a of friction * 9.8. For
        /// example, force 9.8 and friction 0.5 give 96.04 / 9.8 = 9.8.
        /// </summary>
        public static float GetEstimatedDistanceTravelled(float force, float friction)
        {
            return (force * force) / (2 * friction * 9.8f);
        }

        /// <summary>
        /// Rotates the offset (offsetX, offsetY) counterclockwise by angleInRadians and writes the
        /// result into x and z, leaving y untouched. For example, offset (0,1) with angle pi/2
        /// gives x = -1 and z = 0.
        /// </summary>
        public static void GetProjectedPoint2D(float offsetX, float offsetY, float angleInRadians, ref Vector3 resultVector)
        {
            float sin = Mathf.Sin(angleInRadians);
            float cos = Mathf.Cos(angleInRadians);
            //x' = xcos() - ysin()
            float tcosx = cos * offsetX;
            float tsinx = sin * offsetX;
            float tcosy = cos * offsetY;
            float tsiny = -(sin * offsetY);
            resultVector.x = tcosx + tsiny;
            resultVector.z = tsinx + tcosy;
        }
        /// <summary>
        /// Same rotation, written into a Vector2.
        /// </summary>
        public static void GetProjectedPoint2D(float offsetX, float offsetY, float angleInRadians, ref Vector2 resultVector)
        {
            float sin = Mathf.Sin(angleInRadians);
            float cos = Mathf.Cos(angleInRadians);
            //x' = xcos() - ysin()
            float tcosx = cos * offsetX;
            float tsinx = sin * offsetX;
            float tcosy = cos * offsetY;
            float tsiny = -(sin * offsetY);
            resultVector.x = tcosx + tsiny;
            resultVector.y = tsinx + tcosy;
        }
        /// <summary>
        /// Same rotation, returned through two floats.
        /// </summary>
        public static void GetProjectedPoint2D(float offsetX, float offsetY, float angleInRadians, ref float retX, ref float retY)
        {
            float sin = Mathf.Sin(angleInRadians);
            float cos = Mathf.Cos(angleInRadians);
            //x' = xcos() - ysin()
            float tcosx = cos * offsetX;
            float tsinx = sin * offsetX;
            float tcosy = cos * offsetY;
            float tsiny = -(sin * offsetY);
            retX = tcosx + tsiny;
            retY = tsinx + tcosy;
        }

        /// <summary>
        /// Sign of the XZ cross product of two vectors taken from the origin. Collinear vectors
        /// return false.
        /// </summary>
        public static bool IsOnLeft(this Vector3 pos, Vector3 point)
        {
            return pos.x * point.z > pos.z * point.x;
        }
        /// <summary>
        /// The implicit Vector2-to-Vector3 conversion first puts from.y in y. It is then moved to
        /// z, and y is replaced, so (3,4) with y = 1 becomes (3,1,4).
        /// </summary>
        public static void V2ToV3XZ(Vector2 from, ref Vector3 to, float y = 0)
        {
            to = from;
            to.z = to.y;
            to.y = y;
        }
        /// <summary>
        /// Quarter turn: clockwise maps (x, y) to (y, -x), so (1,0) becomes (0,-1). x is saved
        /// first because pos.x is overwritten before it is read.
        /// </summary>
        public static void RotateVector(ref Vector2 pos, bool clockwise)
        {
            float x = pos.x;
            if (clockwise)
            {
                pos.x = pos.y;
                pos.y = -x;
            }
            else
            {
                pos.x = -pos.y;
                pos.y = x;
            }
        }
        /// <summary>
        /// Same quarter turn, applied to x and z with y unchanged.
        /// </summary>
        public static void RotateVector390XZ(ref Vector3 pos, bool clockwise)
        {
            float x = pos.x;
            if (clockwise)
            {
                //X' = Y
                //Z' = -X                
                pos.x = pos.z;
                pos.z = -x;
            }
            else
            {   //X' = -Y
                //Z' = X
                pos.x = -pos.z;
                pos.z = x;
            }
        }

        /// <summary>
        /// Tests which side of the line p1→p2 the point p lies on, using an XZ cross product. A
        /// positive result means left when x points right and z points up. Points on the line
        /// return false.
        /// </summary>
        public static bool IsOnLeft(Vector3 p1, Vector3 p2, Vector3 p)
        {
            return ((p2.x - p1.x) * (p.z - p1.z) - (p2.z - p1.z) * (p.x - p1.x)) > 0;
        }
        /// <summary>
        /// Same side test on the YZ plane.
        /// </summary>
        public static bool IsOnLeftVertical(Vector3 p1, Vector3 p2, Vector3 p)
        {
            return ((p2.y - p1.y) * (p.z - p1.z) - (p2.z - p1.z) * (p.y - p1.y)) > 0;
        }

        /// <summary>
        /// Same formula as GetForceNeededToArriveAtTarget with the float outputs.
        /// </summary>
        public static void getForceNeededToArriveAtTarget(ref float forceXOut, ref float forceYOut, float duration, float disX, float disY, float gravityX, float gravityY)
        {
            forceXOut = disX / duration;
            forceYOut = (disY - 0.5f * gravityY * duration * duration) / duration;
        }
        /// <summary>
        /// Same math as the Vector3 GetForceNeededToArriveAtTarget. targetPosition is used directly
        /// as the displacement from the launch point.
        /// </summary>
        public static void getForceNeededToArriveAtTarget(ref Vector3 forceOut, float duration, Vector3 targetPosition, float gravityY)
        {
            forceOut.x = targetPosition.x / duration;
            forceOut.z = targetPosition.z / duration;
            forceOut.y = (targetPosition.y - 0.5f * gravityY * duration * duration) / duration;
        }

        /// <summary>
        /// Adds 90 degrees to atan2 so that (0,-1) maps to 0, (1,0) to 90, (0,1) to 180 and (-1,0)
        /// to 270. Negative results are wrapped into 0 to 360.
        /// </summary>
        public static float getAngle(float x, float y) //Angle based on cos and sin predefined from 0 - 360
        {
            //convert angle to 0-360
            float tdir = Mathf.Atan2(y, x) + (Mathf.PI * .5f);
            if (tdir < 0)
            {
                tdir += (Mathf.PI * 2);
            }
            if (tdir >= (Mathf.PI * 2))
            {
                tdir -= (Mathf.PI * 2);
            }
            //convert angle from radiens to degrees
            tdir = (57.2958f) * tdir;
            return tdir;
        }
        /// <summary>
        /// Radian form of getAngle, with the result in [0, 2*pi).
        /// </summary>
        public static float getAngleRad(float x, float y)
        {
            float tdir = Mathf.Atan2(y, x) + (Mathf.PI * .5f);
            if (tdir < 0)
            {
                tdir += (Mathf.PI * 2);
            }
            if (tdir >= (Mathf.PI * 2))
            {
                tdir -= (Mathf.PI * 2);
            }
            return tdir;
        }
        /// <summary>
        /// Vector2 form of getAngle, with the same 0/90/180/270 mapping.
        /// </summary>
        public static float getAngle(Vector2 d)
        {
            //convert angle to 0-360
            float tdir = Mathf.Atan2(d.y, d.x) + (Mathf.PI * .5f);
            if (tdir < 0)
            {
                tdir += (Mathf.PI * 2);
            }
            if (tdir >= (Mathf.PI * 2))
            {
                tdir -= (Mathf.PI * 2);
            }
            //convert angle from radiens to degrees
            tdir = (57.2958f) * tdir;
            return tdir;
        }
        /// <summary>
        /// Uses z in place of y, so directions are measured on the ground plane with the same
        /// mapping as getAngle.
        /// </summary>
        public static float getAngleXZ(this Vector3 d)
        {
            //convert angle to 0-360
            float tdir = Mathf.Atan2(d.z, d.x) + (Mathf.PI * .5f);
            if (tdir < 0)
            {
                tdir += (Mathf.PI * 2);
            }
            if (tdir >= (Mathf.PI * 2))
            {
                tdir -= (Mathf.PI * 2);
            }
            //convert angle from radiens to degrees
            tdir = (57.2958f) * tdir;
            return tdir;
        }
        /// <summary>
        /// Both 0 and 360 are left as they are, so the result lies in [0, 360]. For example, -30
        /// becomes 330. Each loop steps by 360, so very large inputs take many iterations.
        /// </summary>
        public static float fixAngle(float degree)//fixes angles. ie angle 380, output is 20.
        {
            while (degree < 0)
                degree += 360;
            while (degree > 360)
                degree -= 360;
            return degree;
        }
        /// <summary>
        /// Radian form of fixAngle, with the result in [0, 2*pi].
        /// </summary>
        public static float fixAngleRad(float rad)
        {
            float _360 = Mathf.PI * 2;
            while (rad < 0)
                rad += _360;
            while (rad > _360)
                rad -= _360;
            return rad;
        }

        /// <summary>
        /// All three angles are first brought into [-180, 180]. When min &gt; max, the allowed
        /// range wraps through ±180. An angle outside the range snaps to whichever bound is nearer
        /// by signed wrap distance, with ties going to max, and the result is returned in [0, 360].
        /// For example, min -30 and max 30 with angle 50 give 30, while angle -170 gives -30,
        /// returned as 330.
        /// </summary>
        public static float clampAngle(float angle, float min, float max)
        {
            //http://forum.unity3d.com/threads/57822-How-to-clamp-a-rotation
            while (angle < -180)
                angle += 360;
            while (angle > 180)
                angle -= 360;
            while (min < -180)
                min += 360;
            while (min > 180)
                min -= 360;
            while (max < -180)
                max += 360;
            while (max > 180)
                max -= 360;
            // In the normal case min < angle <= max. In the wrapped case, any angle above min or
            // below max is inside.
            if ((angle > min && (angle <= max || min > max)) || ((angle < min) && (angle < max) && min > max))
            {
                return fixAngle(angle);
            }
            else
            {
                float valueToMin = shortestDistanceBetweenAngles(angle, min);
                float valueToMax = shortestDistanceBetweenAngles(angle, max);
                if (Mathf.Abs(valueToMin) < Mathf.Abs(valueToMax))
                    return fixAngle(min);
                else
                    return fixAngle(max);
            }
        }

        /// <summary>
        /// Signed difference a1 - a2 wrapped into [-180, 180]. For example, 350 and 10 give 340,
        /// which wraps to -20.
        /// </summary>
        public static float shortestDistanceBetweenAngles(float a1, float a2)
        {
            a1 = a1 - a2;

            while (a1 < -180)
                a1 += 360;
            while (a1 > 180)
                a1 -= 360;
            return a1;
        }
        /// <summary>
        /// Radian form of shortestDistanceBetweenAngles, wrapped into [-pi, pi].
        /// </summary>
        public static float shortestDistanceBetweenAnglesRad(float a1, float a2)
        {
            a1 = a1 - a2;
            float _360 = Mathf.PI * 2;
            while (a1 < -(Mathf.PI))
                a1 += _360;
            while (a1 > (Mathf.PI))
                a1 -= _360;
            return a1;
        }


        /// <summary>
        /// Linear remap of s from the range a1..a2 to b1..b2, with no clamping. For example, 5 in
        /// 0..10 maps to 50 in 0..100. If a1 equals a2, this divides by zero.
        /// </summary>
        public static float MapValue(float s, float a1, float a2, float b1, float b2)
        {
            return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
        }
        /// <summary>
        /// The offset points from position2 toward position1, so the force pushes position1 away.
        /// force is overwritten with that raw offset even when false is returned.
        /// </summary>
        public static bool GetPushForceRelativeToDist(Vector3 position1, Vector3 position2, ref Vector3 force, float dist, float strength, float corePercent = 0)
        {
            force.x = position1.x - position2.x;
            force.y = position1.y - position2.y;
            force.z = position1.z - position2.z;
            return GetPushForceRelativeToDist(ref force, dist, strength, corePercent);
        }
        /// <summary>
        /// Inside dist, force becomes the unit direction times strength times a falloff that is 1
        /// at the centre and 0 at the edge. Outside dist, it returns false and leaves force
        /// unchanged. For example, dist 10, corePercent 0.2 and an actual distance of 6 give a
        /// ratio of 0.6, which maps to (0.6 - 0.2)/0.8 = 0.5, so the factor is 0.5 (it would be 0.4
        /// with no core).
        /// </summary>
        public static bool GetPushForceRelativeToDist(ref Vector3 force, float dist, float strength, float corePercent = 0)
        {
            float distSqr = dist * dist;
            float distSqrFromTo = (force.x * force.x) + (force.y * force.y) + (force.z * force.z);
            if (distSqrFromTo < distSqr)
            {
                float otherDist = Mathf.Sqrt(distSqrFromTo);

                if (otherDist > 0)
                {
                    force.x /= otherDist;
                    force.y /= otherDist;
                    force.z /= otherDist;
                }

                // Points that coincide, or that differ only in y, get a random XZ direction so
                // they still separate. This direction is not unit length, since each component
                // comes from [-0.5, 0.5].
                if (force.x == 0 && force.z == 0)
                {
                    force.x = Random.Range(-0.5f, 0.5f);
                    force.z = Random.Range(-0.5f, 0.5f);
                }
                float currentPosInRelationToRadius = otherDist / dist;
                //core is the center part of where there is the strongest force, lets say core is at < 10% dist?  that means force is stronger at 0 - 0.1
                // then of course it tapers off
                // the purpose of this is to calculate the force. if something is far away, dont want to push it back with the same strength as it should be(buggy)
                // if the object is close, want the colliding objet to be pushed back with maximum velocity.
                if (corePercent != 0)
                {
                    // Distances inside the core are raised to corePercent, which maps to 0 and so
                    // gives full strength after the 1 - x on the next step.
                    currentPosInRelationToRadius = Mathf.Max(corePercent, currentPosInRelationToRadius);
                    currentPosInRelationToRadius = MapValue(currentPosInRelationToRadius, corePercent, 1, 0, 1);
                }
                currentPosInRelationToRadius = 1 - currentPosInRelationToRadius;
                force.x *= strength * currentPosInRelationToRadius;
                force.y *= strength * currentPosInRelationToRadius;
                force.z *= strength * currentPosInRelationToRadius;
                return true;
            }
            return false;
        }



        /// <summary>
        /// The running maximum starts at -1, so null, an empty array, or an array with no element
        /// above -1 all return -1.
        /// </summary>
        public static int GetHighestValueInIntArray(int[] b)
        {
            if (b == null)
            {
                return -1;
            }
            int highest = -1;
            for (int i = 0; i < b.Length; i++)
            {
                if (b[i] > highest)
                {
                    highest = b[i];
                }
            }
            return highest;
        }
        /// <summary>
        /// Sorts a copy, leaving the caller's array unchanged, then counts runs of equal values.
        /// The strict &gt; comparison makes ties go to the smallest value. For example, [3,1,3,2,1]
        /// sorts to [1,1,2,3,3], and since 1 and 3 both appear twice, 1 is returned. Null or empty
        /// input returns -1.
        /// </summary>
        public static int GetMostPopularValueInIntArray(int[] b)
        {
            if (b == null || b.Length == 0)
            {
                return -1;
            }
            int[] arr = new int[b.Length];
            Array.Copy(b, arr, b.Length);
            Array.Sort(arr);
            int last = arr[0];
            int mostPopular = arr[0];
            int currentPopular = 1;
            int lowestPopular = 1;
            int temp;
            for (int i = 1; i < arr.Length; i++)
            {
                temp = arr[i];
                if (temp == last)
                {
                    currentPopular++;
                }
                else
                {
                    // A run's count is committed only when the value changes, so the final run is
                    // still unchecked when the loop ends.
                    if (currentPopular > lowestPopular)
                    {
                        mostPopular = arr[i - 1];
                        lowestPopular = currentPopular;
                    }
                    last = temp;
                    currentPopular = 1;
                }
            }
            // Handles that final run, which is made of the last element's value.
            if (currentPopular > lowestPopular)
            {
                return arr[arr.Length - 1];
            }
            return mostPopular;
        }

        //https://launchpad.net/urutok/+branch/devel/view/head:/includes/libs/I_CatmullRom.class.php
        public static void GetCatmullRomSplinePoint(ref Vector3 output, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            // Uniform Catmull-Rom in nested (Horner) form: t = 0 gives p1 and t = 1 gives p2,
            // while p0 and p3 only shape the tangents at those ends. Each axis is computed the
            // same way.
            output.x = 0.5f * ((2 * p1.x) + t * ((-p0.x + p2.x) + t * ((2 * p0.x - 5 * p1.x + 4 * p2.x - p3.x)
                             + t * (-p0.x + 3 * p1.x - 3 * p2.x + p3.x))));
            output.y = 0.5f * ((2 * p1.y) + t * ((-p0.y + p2.y) + t * ((2 * p0.y - 5 * p1.y + 4 * p2.y - p3.y)
                             + t * (-p0.y + 3 * p1.y - 3 * p2.y + p3.y))));
            output.z = 0.5f * ((2 * p1.z) + t * ((-p0.z + p2.z) + t * ((2 * p0.z - 5 * p1.z + 4 * p2.z - p3.z)
                             + t * (-p0.z + 3 * p1.z - 3 * p2.z + p3.z))));
        }

        /// <summary>
        /// charW counts characters, not rendered width, and the wrapped text is written back into
        /// the TextMesh.
        /// </summary>
        public static void WrapTextMeshToWidth(int wantedWidth, ref TextMesh textMesh)
        {
            textMesh.text = wrapLines(textMesh.text, wantedWidth);
        }

            /// <summary>
            /// Greedy wrap that turns spaces into newlines. At each space (or the last character),
            /// a count of exactly charW breaks at that character, and a count over charW breaks at
            /// the previous space and restarts counting from there. A word longer than charW is
            /// never split. For example, "aa bb c" with charW 5 becomes "aa\nbb c". A charW of 0 or
            /// an empty string returns the input unchanged.
            /// </summary>
            private static string wrapLines(string s, int charW)
            {
                if (charW == 0 || s.Length <= 0)
                {
                    return s;
                }

                char c;
                char[] a = s.ToCharArray();
                int currentLength = 0;
                int lastSpace = 0;

                for (int i = 0; i < a.Length; i++)
                {
                    c = a[i];
                    currentLength++;

                    // An existing line break starts a new line count.
                    if (c == '\n')
                    {
                        currentLength = 0;
                    }

                    if (c == ' ' || i == a.Length - 1)// Last words of the string will never have a space, so we need to use the length of the string instead.
                    {
                        if (currentLength == charW)
                        {
                            currentLength = 0;
                            a[i] = '\n';
                            // -1 marks that the break was just placed here, so the next overflow
                            // has no earlier space to move.
                            lastSpace = -1;
                        }
                        else if (currentLength > charW)
                        {
                            currentLength = 0;
                            if (lastSpace != -1)
                            {
                                a[lastSpace] = '\n';
                                // The new line begins after the replaced space, so its length is
                                // the number of characters since then.
                                currentLength = i - lastSpace;
                            }

                            lastSpace = i;
                        }
                        else
                        {
                            lastSpace = i;
                        }
                    }
                }
                return new string(a);
            }


        /// <summary>
        /// paramKey is a name hash, as from Animator.StringToHash, compared against each
        /// parameter's nameHash. Every call scans all parameters.
        /// </summary>
        public static bool AnimatorHasParameter(this Animator anim, int paramKey)
        {
            //http://forum.unity3d.com/threads/can-we-get-a-list-of-parameters-from-an-animator-controller.306545/
            int i = anim.parameterCount;
            // The pre-decrement visits indices parameterCount-1 down to 0.
            while (--i >= 0)
            {
                if (anim.GetParameter(i).nameHash == paramKey)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Calls SetBool only when the controller defines the parameter. The float and int
        /// overloads below do the same with SetFloat and SetInteger.
        /// </summary>
        public static void AnimatorSetParamIfExist(Animator anim, int paramKey, bool val)
        {
            if (AnimatorHasParameter(anim, paramKey))
            {
                anim.SetBool(paramKey, val);
            }
        }
        public static void AnimatorSetParamIfExist(Animator anim, int paramKey, float val)
        {
            if (AnimatorHasParameter(anim, paramKey))
            {
                anim.SetFloat(paramKey, val);
            }
        }
        public static void AnimatorSetParamIfExist(Animator anim, int paramKey, int val)
        {
            if (AnimatorHasParameter(anim, paramKey))
            {
                anim.SetInteger(paramKey, val);
            }
        }

        /// <summary>
        /// Wraps v into [v_min, v_max). C# % keeps the dividend's sign, so adding the range and
        /// taking % again fixes negative values. For example, with 0..360, -30 gives -30 + 360 =
        /// 330, and 370 gives 10.
        /// </summary>
        public static float ClampWrap(float v_min, float v_max, float v)
        {
            //http://www.unitygeek.com/calculate-3d-clickable-path/
            return ((v - v_min) % (v_max - v_min) + (v_max - v_min)) % (v_max - v_min) + v_min;
        }

    }
}
