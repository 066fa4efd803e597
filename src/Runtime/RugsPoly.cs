/*
 * Holds an editable polyline of local-space points on a GameObject and measures distances along
 * it. Edits made through the inspector or MovePointTo mark the shape dirty, drop the cached
 * length, push the same points into an optional mimic poly and call NotifyChanged, which
 * subclasses override to rebuild their output. The static helpers walk a point array segment by
 * segment to map between a distance along the line and a position.
 */
using System;  
using UnityEngine;
using Rugs;

[ExecuteInEditMode]
public class RugsPoly : MonoBehaviour
{
    public bool close;
    internal Vector3 tv;

    public RugsPoly mimicPoly;
    public RugsPoly copyFrom;
    [SerializeField] public Vector3[] positions = new Vector3[ 0 ];

    public Vector3 GetGlobalPoint( int index )
    {
        if (index < positions.Length && index >= 0)
        {
            // positions are local to this transform; an out-of-range index yields Vector3.zero
            // instead of throwing.
            return transform.TransformPoint( positions[ index ] );
        }
        return Vector3.zero;
    }

    public bool isDirty = true;
    /// <summary>
    /// -1 marks the length as not yet computed; any change to positions must reset it so that
    /// TotalLength recomputes.
    /// </summary>
    private float _totalLength = -1f;
    public bool translatePointsNotPosition = false;

    public float TotalLength
    {
        get
        {
            if (_totalLength == -1f)
            {
                _totalLength = GetTotalLength();
            }
            return _totalLength;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public virtual void NotifyChanged()
    {

    }

    private void OnValidate()
    {
        if (!Application.isPlaying)
        {
            if (copyFrom != null)
            {
                // One-shot copy: the points are cloned from copyFrom and the reference is cleared,
                // so later validations do not overwrite further edits.
                positions = (Vector3[])copyFrom.positions.Clone();
                copyFrom = null;
            }
            isDirty = true;
            _totalLength = -1f;
            UpdateMimics();
            NotifyChanged();
        }         
    }

    /// <summary>
    /// Copies this poly's points into mimicPoly, resizing its array to match, then lets mimicPoly
    /// pass the same points on to its own mimic.
    /// </summary>
    private void UpdateMimics()
    {
        if (mimicPoly != null)
        {
            if (mimicPoly.positions.Length != positions.Length)
            {
                Array.Resize<Vector3>( ref mimicPoly.positions, positions.Length );
            }
            Array.Copy( positions, mimicPoly.positions, positions.Length );
            mimicPoly.isDirty = true;
            mimicPoly._totalLength = -1f;
            mimicPoly.UpdateMimics();
            mimicPoly.NotifyChanged();
        }
    }

    public virtual void MovePointTo(Vector3 newPos, int index)
    {
        if (positions[ index ] != newPos)
        {
            positions[ index ] = newPos;
            isDirty = true;
            _totalLength = -1f;
            UpdateMimics();
        }
        NotifyChanged();
    }

    public float GetTotalLength()
    {
        return GetTotalLength( ref positions );
    }

    /// <summary>
    /// Sums only consecutive segments, so the edge from the last point back to the first is not
    /// included; fewer than two points give 0.
    /// </summary>
    public float GetTotalLength( ref Vector3[] _points )
    {
        float tempTotalLength = 0;
        for (int i = 0; i < _points.Length - 1; i++)
        {
            tempTotalLength += Vector3.Distance( _points[ i ], _points[ i + 1 ] );
        }

        return tempTotalLength;
    }


    public virtual void GetPointOnPoly(ref Vector3 returnPosition, float percent)
    {
        GetPointAtDistanceFromStart( GetTotalLength() * percent, ref returnPosition, ref positions );
    }

    public virtual float GetTravelPercentFromPosition( Vector3 pos )
    {
        return GetDistanceFromStartWithInbetweens( ref positions, pos ) / TotalLength;
    }


    /// <summary>
    /// Walks the segments, subtracting each length until the remaining distance falls inside one,
    /// then places returnPositions that far along it. Example: points (0,0,0), (10,0,0), (10,0,10)
    /// with dist 13 leave 3 on the second segment, giving (10,0,3); with direction 0 the ratio 3/10
    /// is not past 0.5, so index 1 is returned. Direction 1 returns the segment's start index and
    /// -1 its end index. A distance beyond the end returns the last point and its index.
    /// </summary>
    public static int GetPointAtDistanceFromStart( float dist, ref Vector3 returnPositions, ref Vector3[] _points, int direction = 0 )
    {
        for (int i = 0; i < _points.Length - 1; i++)
        {
            returnPositions = _points[ i + 1 ] - _points[ i ];
            float dif = returnPositions.magnitude;
            if ((dist - dif) <= 0)
            {
                returnPositions.Normalize();
                returnPositions = returnPositions * dist;
                returnPositions = returnPositions + _points[ i ];

                if (direction == 1)
                {
                    return i;
                }
                else if (direction == -1)
                {
                    return i + 1;
                }
                else
                {
                    if (dist / dif > 0.5f)
                    {
                        return i + 1;
                    }
                    else
                    {
                        return i;
                    }
				}
			}
            else
            {
                dist = dist - dif;
            }
        }
        returnPositions = _points[ _points.Length - 1 ];

        return _points.Length - 1;
    }

    public static float GetDistanceFromStart( ref Vector3[] _positions, Vector3 position )
    {
        float tX = 0, tZ = 0, adjustedY = 0;
        int pointIndexOnPath = RugsUtilities.getClosestPointIndexOnVectorPoly( ref _positions, position, ref tX, ref tZ, ref adjustedY );

        float dist = 0;
        for (int i = 0; i < pointIndexOnPath; i++)
        {
            dist += Vector3.Distance( _positions[ i ], _positions[ i + 1 ] );
        }
        // Adds the whole following segment, so the result is the distance to the end of the
        // segment after the closest vertex; the closest index must be below the last index.
        dist += Vector3.Distance( _positions[ pointIndexOnPath ], _positions[ pointIndexOnPath + 1 ] );

        return dist;
    }

    public static float GetDistanceFromStartWithInbetweens( ref Vector3[] _positions, Vector3 position )
    {
        float tX = 0, tZ = 0, adjustedY = 0;
        int pointIndexOnPath = RugsUtilities.getClosestPointIndexOnVectorPoly( ref _positions, position, ref tX, ref tZ, ref adjustedY );

        // position is replaced by (tX, tZ, adjustedY) from the helper, and the distance from the
        // closest vertex to that point is added to the lengths of all earlier segments.
        position.Set( tX, tZ, adjustedY );

        float dist = Vector3.Distance( _positions[ pointIndexOnPath ], position );
        for (int i = 0; i < pointIndexOnPath; i++)
        {
            dist += Vector3.Distance( _positions[ i ], _positions[ i + 1 ] );
        }

        return dist;
    }

}
