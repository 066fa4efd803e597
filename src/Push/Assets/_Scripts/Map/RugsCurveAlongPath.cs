/*
 * Moves a point along a curve through marker positions, reread on every call so moving markers
 * bend the path. Progress is a stretch index, currentPoint, plus a fraction along it,
 * currentPercent; Update advances them by speed in curve length, clamping at both ends, then
 * recomputes currentPosition and the heading. Until SetPointsTran is called there are no points
 * and Update does nothing.
 */
using UnityEngine;
using Rugs;

// a position travelling along a Catmull-Rom curve through marker Transforms
public class RugsCurveAlongPath
{
    /// <summary>
    /// Speed is scaled by this into distance per second, e.g. speed 2 covers 10 units a second.
    /// </summary>
    private const float DISTANCE_PER_SPEED = 5f;
    /// <summary>
    /// Number of straight chords a stretch's length is approximated with.
    /// </summary>
    private const int LENGTH_SAMPLES = 8;

    public float speed;
    public int currentPoint;
    public float currentPercent;
    public Vector3 currentPosition;
    // Heading of the last move, in degrees, as the map controllers measure travelDirection.
    public float travelDirection;

    private Transform[] pointTransforms;
    /// <summary>
    /// Cached marker positions; starts empty so the curve methods see no points before
    /// SetPointsTran.
    /// </summary>
    private Vector3[] points = new Vector3[ 0 ];
    private Vector3 tv;

    public void SetPointsTran( ref Transform[] _points )
    {
        pointTransforms = _points;
        ReadPoints();
        ClampPlace();
        GetCurvePoint( currentPoint, currentPercent, ref currentPosition );
    }

    public void Update()
    {
        ReadPoints();
        if (points.Length == 0)
        {
            return;
        }
        ClampPlace();

        Vector3 previousPosition = currentPosition;
        if (points.Length > 1)
        {
            // With a single marker there is no stretch to travel, so the position just stays on
            // it.
            Travel( speed * DISTANCE_PER_SPEED * Time.deltaTime );
        }
        GetCurvePoint( currentPoint, currentPercent, ref currentPosition );

        tv = currentPosition - previousPosition;
        // Only a move of more than 0.001 across the ground updates the heading, so standing still
        // or moving only vertically keeps the last one.
        if (tv.x * tv.x + tv.z * tv.z > 0.000001f)
        {
            travelDirection = RugsUtilities.getAngle( -tv.x, tv.z );
        }
    }

    // The index of the marker between startIndex and endIndex (inclusive) closest to position;
    // with flat, only the distance across the ground (x and z) counts.
    public int GetClosestPathPoint( Vector3 position, int startIndex, int endIndex, bool flat )
    {
        ReadPoints();
        if (points.Length == 0)
        {
            return 0;
        }
        if (startIndex > endIndex)
        {
            int swap = startIndex;
            startIndex = endIndex;
            endIndex = swap;
        }
        // Clamping after the swap keeps the loop within the array, e.g. 2..99 on 5 markers
        // searches 2..4.
        startIndex = Mathf.Clamp( startIndex, 0, points.Length - 1 );
        endIndex = Mathf.Clamp( endIndex, 0, points.Length - 1 );

        int closest = startIndex;
        float closestSqr = float.MaxValue;
        for (int i = startIndex; i <= endIndex; i++)
        {
            tv = points[ i ] - position;
            if (flat)
            {
                tv.y = 0f;
            }
            float sqr = tv.sqrMagnitude;
            if (sqr < closestSqr)
            {
                closestSqr = sqr;
                closest = i;
            }
        }
        return closest;
    }

    private void Travel( float distance )
    {
        int lastSegment = points.Length - 2;
        // Each pass either finishes or crosses one stretch, so a little over twice the marker
        // count is more than enough passes.
        int guard = points.Length * 2 + 2;
        while (distance != 0f && guard-- > 0)
        {
            float segmentLength = GetSegmentLength( currentPoint );
            if (distance > 0f)
            {
                // E.g. on a stretch 10 long at 0.4, 6 remains; moving 4 lands on 0.8, moving 8
                // carries 2 into the next stretch.
                float remaining = (1f - currentPercent) * segmentLength;
                if (distance < remaining)
                {
                    currentPercent += distance / segmentLength;
                    distance = 0f;
                }
                else if (currentPoint < lastSegment)
                {
                    distance -= remaining;
                    currentPoint++;
                    currentPercent = 0f;
                }
                else
                {
                    // On the last stretch the point stops at the end and the rest of the distance
                    // is dropped.
                    currentPercent = 1f;
                    distance = 0f;
                }
            }
            else
            {
                float remaining = currentPercent * segmentLength;
                if (-distance < remaining)
                {
                    currentPercent += distance / segmentLength;
                    distance = 0f;
                }
                else if (currentPoint > 0)
                {
                    distance += remaining;
                    currentPoint--;
                    currentPercent = 1f;
                }
                else
                {
                    currentPercent = 0f;
                    distance = 0f;
                }
            }
        }
        currentPercent = Mathf.Clamp01( currentPercent );
    }

    // Keeps currentPoint on a stretch that exists; the last marker itself is the end of the last stretch.
    private void ClampPlace()
    {
        // Out-of-range indices snap to the nearest end of the curve, e.g. on 4 markers
        // currentPoint 7 becomes stretch 2 at fraction 1.
        currentPercent = Mathf.Clamp01( currentPercent );
        if (points.Length < 2)
        {
            currentPoint = 0;
            return;
        }
        if (currentPoint < 0)
        {
            currentPoint = 0;
            currentPercent = 0f;
        }
        else if (currentPoint > points.Length - 2)
        {
            currentPoint = points.Length - 2;
            currentPercent = 1f;
        }
    }

    private void ReadPoints()
    {
        if (pointTransforms == null)
        {
            return;
        }
        if (points.Length != pointTransforms.Length)
        {
            // Resized when the marker array changes length; Array.Resize keeps the positions that
            // fit.
            System.Array.Resize( ref points, pointTransforms.Length );
        }
        for (int i = 0; i < pointTransforms.Length; i++)
        {
            // A missing or destroyed marker keeps its last read position, zero if never read.
            if (pointTransforms[ i ] != null)
            {
                points[ i ] = pointTransforms[ i ].position;
            }
        }
    }

    private void GetCurvePoint( int index, float percent, ref Vector3 output )
    {
        if (points.Length == 0)
        {
            return;
        }
        if (points.Length == 1)
        {
            output = points[ 0 ];
            return;
        }
        int last = points.Length - 1;
        // The end markers are repeated as the outer control points, so the Catmull-Rom curve still
        // runs through the first and last markers.
        index = Mathf.Clamp( index, 0, last - 1 );
        RugsUtilities.GetCatmullRomSplinePoint( ref output,
            points[ Mathf.Max( index - 1, 0 ) ],
            points[ index ],
            points[ index + 1 ],
            points[ Mathf.Min( index + 2, last ) ],
            percent );
    }

    // Length of one stretch of the curve, measured along it.
    private float GetSegmentLength( int index )
    {
        Vector3 from = Vector3.zero;
        Vector3 to = Vector3.zero;
        GetCurvePoint( index, 0f, ref from );
        float length = 0f;
        for (int i = 1; i <= LENGTH_SAMPLES; i++)
        {
            GetCurvePoint( index, i / (float)LENGTH_SAMPLES, ref to );
            length += Vector3.Distance( from, to );
            from = to;
        }
        // The floor keeps Travel from dividing by zero when two markers coincide.
        return Mathf.Max( length, 0.0001f );
    }
}
