/*
 * Drives a LineRenderer along the base class's control positions. Regenerate samples them into
 * smoothedPoints at about distanceBetweenPoints spacing, using a Catmull-Rom spline or a straight
 * lerp, and hands the result to the renderer. NextPoint moves a shared segment cursor
 * (currentPoint, point0 to point3, percentPerStep, lastPoint) through the positions. It can shift
 * them along per-position normals from calculateNormals to draw a parallel offset line. The
 * smoothed GetPointOnPoly and GetTravelPercentFromPosition then read smoothedPoints and
 * smoothedLength from the last Regenerate.
 */
using System;
using UnityEngine;
using Rugs;

[RequireComponent(typeof(LineRenderer))]
public class RugsPolyLine : RugsPoly
{
	public float distanceBetweenPoints = 1;
	public bool smoothing = true;

    private Vector3 point0 = Vector3.zero;
    private Vector3 point1 = Vector3.zero;
    private Vector3 point2 = Vector3.zero;
    private Vector3 point3 = Vector3.zero;
    protected LineRenderer _lineRenderer;
    private int vertexCount = 0;
	public int sortOrder = 0;
	private Vector3 nextPosition;
	private int currentPoint = 0;
	private int pointCount;
    private float percentPerStep;
    /// <summary>
    /// Length of the sampled polyline. Regenerate refreshes it only in edit mode or when
    /// updateSmoothedLengthValue is set, and GetPointOnPoly computes it if it is still zero or
    /// less.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    public float smoothedLength;
    private int currentSectionPointCount = 0;
	private bool lastPoint = false;
	public Direction direction = Direction.Horizontal;
	public enum Direction
	{
		Horizontal,
		Vertical
	}
	private Vector3 dif1;
	private Vector3 dif2;
	private Vector3 dif3;
	/// <summary>
	/// One normal per position, filled by calculateNormals. Its length must match positions.Length,
	/// which Regenerate checks before use.
	/// </summary>
	private Vector3[] pointNormals;

    public bool updateSmoothedLengthValue = false;

    /// <summary>
    /// Sampled points, in world space when the renderer uses world space and in local space
    /// otherwise.
    /// </summary>
    [SerializeField]
    private Vector3[] smoothedPoints;
    /// <summary>
    /// Distance the line is shifted along the per-position normals. Zero skips the normal
    /// calculation altogether.
    /// </summary>
    public float _normalOffset = 0;

    /// <summary>
    /// In play mode, lets smoothedPoints stay larger than needed instead of being resized on every
    /// regeneration.
    /// </summary>
    public bool minimiseResizing = false;

    /// <summary>
    /// Caches the renderer in play mode only. Start reads this cached value.
    /// </summary>
    void Awake()
    {
        if (Application.isPlaying)
        {
            _lineRenderer = GetComponent<LineRenderer>();
        }
    }

	void Start()
	{
		if (Application.isPlaying)
		{
			pointNormals = new Vector3[positions.Length];
			_lineRenderer.sortingOrder = sortOrder;
			currentPoint = 0;
		
			Regenerate(_normalOffset, _lineRenderer);
		}
	}

public LineRenderer lineRenderer
    {
        get
        {

            return _lineRenderer;
        }

    }
	//NOTE --- due to RequireComponent attributes on this class we don't bother checking if compponent is null etc. we assume that the components exist. If this behaviour is causing issues let us know!
	public override void NotifyChanged()
	{
    
        Regenerate(_normalOffset, _lineRenderer);
	}

	public override void MovePointTo(Vector3 newPos, int index)
	{
		base.MovePointTo(newPos, index);
	}

	/// <summary>
	/// Needs at least two positions and at least one full spacing of path length; otherwise it
	/// returns before touching the renderer.
	/// </summary>
	internal void Regenerate(float normalOffset, LineRenderer lineRenderer)
    {
		
		if (normalOffset != 0)
		{
			if (pointNormals == null || pointNormals.Length != positions.Length)
			{
				Array.Resize(ref pointNormals, positions.Length);
			}
			calculateNormals();
		}
       
        currentPoint = -1;
		if (positions.Length < 2)
		{
			lastPoint = true;
			return;
		}
		float totalDistance = GetTotalLength();
        if (close)
        {
            totalDistance += Vector3.Distance(positions[positions.Length - 1], positions[0]);
        }

        // Example: 7.5 units of path at spacing 2 gives 3, so up to 4 samples including the start.
        vertexCount = Mathf.FloorToInt(totalDistance / distanceBetweenPoints);
        if (vertexCount < 1)
        {
            return;
        }

        lineRenderer.positionCount = vertexCount + 1;

        if (smoothedPoints == null)
        {
            smoothedPoints = new Vector3[vertexCount + 1];
        }
        else if (smoothedPoints.Length != vertexCount + 1)
        {
            // Outside play mode the array is always resized to match exactly.
            if (!minimiseResizing || smoothedPoints.Length < vertexCount + 1 || !Application.isPlaying)
            {
                Array.Resize(ref smoothedPoints, vertexCount + 1);
            }
        }

        pointCount = 0;
        float percent = 0;

        currentPoint = -1;
        lastPoint = false;
        NextPoint(normalOffset);
        // The loop is capped at vertexCount + 1 samples. If per-segment rounding asks for more,
        // sampling simply stops at that count.
        for (int i = 0; i <= vertexCount; i++)
        {
			if (smoothing)
			{
				RugsUtilities.GetCatmullRomSplinePoint( ref nextPosition, point0, point1, point2, point3, percent);
			}
			else
			{
                nextPosition  = Vector3.Lerp( point1, point2, percent);
			}
			//need to check if we are using world space or not
			if (lineRenderer.useWorldSpace)
			{
				// Positions are treated as local to this transform and converted to world space
				// here.
				smoothedPoints[i] = transform.TransformPoint(nextPosition);
			}
			else
			{
				smoothedPoints[i] = nextPosition;
			}
			
            pointCount = i + 1;
            percent += percentPerStep;
            if (percent > 1.0f)
            {
                NextPoint(normalOffset);
                percent -= 1.0f;
                // The final sample is snapped to point2, which is the path's end, or its start
                // again when the path is closed.
                if (lastPoint == true)
                {
                    pointCount = i + 1;
					if (lineRenderer.useWorldSpace)
					{
						smoothedPoints[i] = transform.TransformPoint(point2);
					}
					else
					{
						smoothedPoints[i] = point2;
					}
					break;
                }
            }
        }

        // Trims the array to the samples produced. With minimiseResizing in play mode, it instead
        // fills the unused tail with copies of the last sample.
        if (!minimiseResizing || smoothedPoints.Length < pointCount || !Application.isPlaying)
        {
            Array.Resize(ref smoothedPoints, pointCount);
        }
        else
        {
            for (int i = pointCount; i < smoothedPoints.Length; i++)
            {
                smoothedPoints[i] = smoothedPoints[i - 1];
            }
        }

        try
        {
            lineRenderer.positionCount = pointCount;
            lineRenderer.SetPositions(smoothedPoints);
        }
        catch
        {
            Debug.Log("OOops");
        }

		if (updateSmoothedLengthValue || !Application.isPlaying)
		{
			smoothedLength = GetTotalLength(ref smoothedPoints);
		}
    }

	/// <summary>
	/// Maps percent (0 to 1) to a distance along smoothedPoints, then adds the transform's position
	/// to the result.
	/// </summary>
	public override void GetPointOnPoly(ref Vector3 returnPosition, float percent)
	{
		if (smoothedLength <= 0)
		{
			smoothedLength = GetTotalLength(ref smoothedPoints);
		}
		GetPointAtDistanceFromStart(smoothedLength * percent, ref returnPosition, ref smoothedPoints, 0);
		returnPosition = returnPosition + transform.position;
	}

	/// <summary>
	/// With smoothing, returns the index of the nearest sampled point divided by the number of
	/// points; for example, nearest index 5 of 20 gives 0.25. The search starts at a squared
	/// distance of 1,000,000, so samples farther than 1000 units are never picked, and 0 is
	/// returned in that case.
	/// </summary>
	public override float GetTravelPercentFromPosition(Vector3 pos)
	{
		if (smoothing)
		{
			float closestDist = 1000000.0f;
			float pointIndex = 0;
			for (int i = 0; i < smoothedPoints.Length; i++)
			{
				float testDist = Vector3.SqrMagnitude(smoothedPoints[i] - pos);
				if (testDist < closestDist)
				{
					closestDist = testDist;
					pointIndex = i;
				}
			}
			return pointIndex / (float)smoothedPoints.Length;
		}
		else
		{
			return base.GetTravelPercentFromPosition(pos);
		}

	}

    /// <summary>
    /// Uses the same segment walk as RugsPolyFlatLine.NextPoint: it ends once currentPoint reaches
    /// Length - 2 (open) or Length - 1 (closed). When normalOffset is non-zero, each control point
    /// is also shifted by its normal times the offset.
    /// </summary>
    void NextPoint(float normalOffset = 0.0f)
    {
        if (currentPoint >= positions.Length - (close == true ? 1 : 2))
        {
            lastPoint = true;
            return;
        }
        currentPoint = currentPoint + 1;
        

        if (normalOffset != 0.0f)
        {
            if (close)
            {
                point0 = positions[currentPoint == 0 ? positions.Length - 1 : currentPoint - 1] + pointNormals[currentPoint == 0 ? positions.Length - 1 : currentPoint - 1] * normalOffset;
                point1 = positions[currentPoint] + pointNormals[currentPoint] * normalOffset;
                point2 = positions[(currentPoint + 1) % positions.Length] + pointNormals[(currentPoint + 1) % positions.Length] * normalOffset;
                point3 = positions[(currentPoint + 2) % positions.Length] + pointNormals[(currentPoint + 2) % positions.Length] * normalOffset;
            }
            else
            {
                point0 = positions[currentPoint == 0 ? 0 : currentPoint - 1] + pointNormals[currentPoint == 0 ? 0 : currentPoint -1] * normalOffset;
                point1 = positions[currentPoint] + pointNormals[currentPoint] * normalOffset;
                point2 = positions[System.Math.Min(currentPoint + 1, positions.Length - 1)] + pointNormals[System.Math.Min(currentPoint + 1, positions.Length - 1)] * normalOffset;
                point3 = positions[System.Math.Min(currentPoint + 2, positions.Length - 1)] + pointNormals[System.Math.Min(currentPoint + 2, positions.Length - 1)] * normalOffset;
            }
        }
        else
        {
            if (close)
            {
                point0 = positions[currentPoint == 0 ? positions.Length - 1 : currentPoint - 1];
                point1 = positions[currentPoint];
                point2 = positions[(currentPoint + 1) % positions.Length];
                point3 = positions[(currentPoint + 2) % positions.Length];
            }
            else
            {
                point0 = positions[currentPoint == 0 ? 0 : currentPoint -1];
                point1 = positions[currentPoint];
                point2 = positions[System.Math.Min(currentPoint + 1, positions.Length - 1)];
                point3 = positions[System.Math.Min(currentPoint + 2, positions.Length - 1)];
            }
        }

        // Number of steps for this segment, at least one, so zero-length segments still advance.
        currentSectionPointCount = Mathf.FloorToInt(Vector3.Distance( point1, point2) / distanceBetweenPoints);
        if (currentSectionPointCount <= 0)
        {
            currentSectionPointCount = 1;
        }
        percentPerStep = 1.0f / currentSectionPointCount;
    }

	/// <summary>
	/// Horizontal normals lie in the XZ plane. An end segment's direction d becomes (-d.z, 0, d.x),
	/// and each interior point turns the sum of its normalised neighbour differences the same way,
	/// giving a corner-averaged side direction. Example: a path along +X gets (0, 0, 1) at every
	/// point. Vertical mode, or a single position, gives Vector3.up everywhere.
	/// </summary>
	private void calculateNormals()
	{
		//if we are horizontal
		if (positions.Length > 1 && direction == Direction.Horizontal)
		{
			//first point

			point0 = positions[1] - positions[0];
			// Turns d a quarter turn in XZ, using y as scratch space: (x, y, z) becomes (-z, 0,
			// x).
			point0.y = point0.x;
			point0.x = -point0.z;
			point0.z = point0.y;
			point0.y = 0.0f;
			pointNormals[0] = point0.normalized;

			// Covers the interior points 1 to Length - 2.
			for (int i = 0; i < pointNormals.Length - 2; i++)
			{
				pointNormals[i+1] = Vector3.left;
				point0 = positions[i];
				point1 = positions[System.Math.Min(i+1, pointNormals.Length - 1)];
				point2 = positions[System.Math.Min(i + 2, pointNormals.Length - 1)];

				 dif1 = point0 - point1;
				 dif2 = point1 - point2;

				dif1.Normalize();
				dif2.Normalize();

				dif3 = dif1 + dif2;
				// Applies the rotation (x, y, z) to (z, 0, -x) to the backward-pointing sum, which
				// lands on the same side as the end normals.
				dif3.y = -dif3.x;
				dif3.x = dif3.z;
				dif3.z = dif3.y;
				dif3.y = 0.0f;
				
				dif3.Normalize();


				pointNormals[i+1] = dif3;

			}

			//last point
			point0 = positions[pointNormals.Length - 1] - positions[pointNormals.Length - 2];
			point0.y = point0.x;
			point0.x = -point0.z;
			point0.z = point0.y;
			point0.y = 0.0f;
			pointNormals[pointNormals.Length - 1] = point0.normalized;
		}
		else
		{
			for (int i = 0; i < pointNormals.Length; i++)
			{
				pointNormals[i] = Vector3.up;
			}
		}
	}
}
