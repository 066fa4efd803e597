using UnityEngine;
using Rugs;

// carries a Transform along a RugsPoly; speed is the share of the poly travelled per second
public class RugsPolyFollower
{
    public delegate void PolyNotifier(Transform _transform, RugsPoly _poly, int pointIndex);
    public delegate void FunctionCall(Transform _transform, RugsPoly _poly);

    // Called each time the transform reaches (passes) a point of the poly, with that point's index.
    // Listeners stay from one ride to the next; remove them when done with them.
    public PolyNotifier OnDelegateArrivedAtPoint;
    // Called when a ride ends (end of the poly or RemoveFromPoly). Its listeners belong to that ride:
    // they are cleared when it ends or when AttachToPoly starts a new ride over it. With pingPong it is
    // called at each end and kept.
    public FunctionCall onComplete;

    public bool active;
    public float speed;
    public float polyLength;
    public bool pingPong;
    // Index of the last point reached, counted in the direction of travel.
    public int currentIndex;

    public RugsPoly poly
    {
        get { return _poly; }
    }

    private RugsPoly _poly;
    private Transform transform;
    private Vector3[] worldPoints = new Vector3[ 0 ];
    private float travelPercent;
    private float yOffset;
    private int travelSign = 1;

    private Vector3 easeOffset;
    private float easeOntoSpeed;
    private float easeRemaining;

    private int rideCount;
    private Vector3 tv;

    public RugsPolyFollower( Transform _transform )
    {
        transform = _transform;
        active = false;
    }

    // _speed is in world units per second, _direction picks the way (>= 0 towards the last point, < 0 towards
    // the first). With _attachAtClosest the ride starts at the point of the poly closest to the transform,
    // otherwise at the end the direction starts from. The transform is carried _yOffset above the poly and eases
    // from where it was onto it, _easeOntoSpeed being how much of that gap is closed per second (<= 0 snaps).
    public void AttachToPoly( RugsPoly _poly, float _speed, float _direction, float _easeOntoSpeed = 1f, bool _attachAtClosest = true, float _yOffset = 0f )
    {
        if (_poly == null || _poly.positions == null || _poly.positions.Length < 2)
        {
            Debug.Log( "This poly is too short to follow " );
            return;
        }

        if (active)
        {
            onComplete = null;
        }

        this._poly = _poly;
        if (!RefreshPoints())
        {
            Debug.Log( "This poly is too short to follow " );
            this._poly = null;
            active = false;
            return;
        }

        rideCount++;
        yOffset = _yOffset;
        travelSign = _direction < 0 ? -1 : 1;
        speed = _speed * travelSign / polyLength;

        if (_attachAtClosest && transform != null)
        {
            float dist = RugsPoly.GetDistanceFromStartWithInbetweens( ref worldPoints, transform.position - Vector3.up * yOffset );
            travelPercent = float.IsNaN( dist ) ? 0f : Mathf.Clamp01( dist / polyLength );
        }
        else
        {
            travelPercent = travelSign > 0 ? 0f : 1f;
        }

        currentIndex = GetIndexAtPercent( travelPercent, travelSign );

        easeOntoSpeed = _easeOntoSpeed;
        easeOffset = Vector3.zero;
        easeRemaining = 0f;
        if (transform != null && easeOntoSpeed > 0f)
        {
            GetPositionAtPercent( travelPercent, ref tv );
            easeOffset = transform.position - tv;
            easeRemaining = 1f;
        }

        active = true;
        PlaceTransform();
    }

    public void Update()
    {
        if (!active)
        {
            return;
        }

        if (_poly == null || transform == null || !RefreshPoints())
        {
            RemoveFromPoly();
            return;
        }

        float dt = Time.deltaTime;

        int newSign = speed < 0f ? -1 : (speed > 0f ? 1 : travelSign);
        if (newSign != travelSign)
        {
            // turned round between points: count the points from the new direction, without arriving anywhere
            travelSign = newSign;
            currentIndex = GetIndexAtPercent( travelPercent, travelSign );
        }

        travelPercent += speed * dt;

        if (easeRemaining > 0f)
        {
            easeRemaining -= easeOntoSpeed * dt;
            if (easeRemaining < 0f)
            {
                easeRemaining = 0f;
            }
        }

        int endIndex = -1;
        if (speed > 0f && travelPercent >= 1f)
        {
            endIndex = worldPoints.Length - 1;
            travelPercent = pingPong ? 1f - Mathf.Min( travelPercent - 1f, 1f ) : 1f;
        }
        else if (speed < 0f && travelPercent <= 0f)
        {
            endIndex = 0;
            travelPercent = pingPong ? Mathf.Min( -travelPercent, 1f ) : 0f;
        }
        else
        {
            travelPercent = Mathf.Clamp01( travelPercent );
        }

        if (endIndex == -1)
        {
            PlaceTransform();
            ArriveAtPointsUpTo( GetIndexAtPercent( travelPercent, travelSign ) );
            return;
        }

        int ride = rideCount;
        if (pingPong)
        {
            speed = -speed;
            travelSign = -travelSign;
        }
        PlaceTransform();
        if (!ArriveAtPointsUpTo( endIndex ) || ride != rideCount)
        {
            return;
        }

        if (pingPong)
        {
            if (onComplete != null)
            {
                onComplete( transform, _poly );
            }
        }
        else
        {
            RemoveFromPoly();
        }
    }

    // Ends the ride where it is: active goes false and onComplete is called (once) with the poly left.
    public void RemoveFromPoly()
    {
        active = false;
        rideCount++;
        int ride = rideCount;
        RugsPoly leftPoly = _poly;

        FunctionCall call = onComplete;
        onComplete = null;
        if (call != null)
        {
            call( transform, leftPoly );
        }

        if (!active && ride == rideCount)  // a listener may have put us on a poly again
        {
            _poly = null;
        }
    }

    // Puts the transform at this share (0 = first point, 1 = last point) of the poly straight away.
    public void SetTravelPercent( float percent )
    {
        travelPercent = Mathf.Clamp01( percent );
        easeRemaining = 0f;
        if (_poly == null || !RefreshPoints())
        {
            return;
        }
        currentIndex = GetIndexAtPercent( travelPercent, travelSign );
        if (active)
        {
            PlaceTransform();
        }
    }

    // The heading of travel on the XZ plane, in degrees as RugsUtilities.getAngleXZ gives it.
    public float GetTravelDirectionValue()
    {
        return RugsUtilities.getAngleXZ( GetSegmentVector() * travelSign );
    }

    // The segment the transform is on, from its first point to its second (world space, not normalised).
    protected Vector3 GetSegmentVector()
    {
        if (worldPoints.Length < 2)
        {
            return Vector3.zero;
        }
        int index = RugsPoly.GetPointAtDistanceFromStart( travelPercent * polyLength, ref tv, ref worldPoints, 1 );
        if (index > worldPoints.Length - 2)
        {
            index = worldPoints.Length - 2;
        }
        return worldPoints[ index + 1 ] - worldPoints[ index ];
    }

    // Reads the poly's points in world space (the poly may move) and its length.
    private bool RefreshPoints()
    {
        Vector3[] local = _poly.positions;
        if (local == null || local.Length < 2)
        {
            return false;
        }
        if (worldPoints.Length != local.Length)
        {
            worldPoints = new Vector3[ local.Length ];
        }
        for (int i = 0; i < local.Length; i++)
        {
            worldPoints[ i ] = _poly.GetGlobalPoint( i );
        }
        polyLength = _poly.GetTotalLength( ref worldPoints );
        return polyLength > 0f;
    }

    private int GetIndexAtPercent( float percent, int direction )
    {
        return RugsPoly.GetPointAtDistanceFromStart( percent * polyLength, ref tv, ref worldPoints, direction );
    }

    private void GetPositionAtPercent( float percent, ref Vector3 position )
    {
        RugsPoly.GetPointAtDistanceFromStart( percent * polyLength, ref position, ref worldPoints, travelSign );
        position.y += yOffset;
    }

    private void PlaceTransform()
    {
        GetPositionAtPercent( travelPercent, ref tv );
        if (easeRemaining > 0f)
        {
            tv += easeOffset * Mathf.SmoothStep( 0f, 1f, easeRemaining );
        }
        transform.position = tv;
    }

    // Tells the listeners about each point from the one after currentIndex up to toIndex.
    // Answers false if a listener ended or replaced the ride meanwhile.
    private bool ArriveAtPointsUpTo( int toIndex )
    {
        int ride = rideCount;
        while (currentIndex != toIndex)
        {
            currentIndex += toIndex > currentIndex ? 1 : -1;
            if (OnDelegateArrivedAtPoint != null)
            {
                OnDelegateArrivedAtPoint( transform, _poly, currentIndex );
                if (ride != rideCount || !active)
                {
                    return false;
                }
            }
        }
        return true;
    }
}
