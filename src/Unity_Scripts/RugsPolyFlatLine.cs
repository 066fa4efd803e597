/*
 * Builds a flat ribbon mesh along the base class's control positions. Regenerate turns those
 * positions into the points array. It either copies them as they are, or it walks each segment in
 * steps of about distanceBetweenPoints along a Catmull-Rom spline or a straight lerp.
 * RegenerateMesh then turns each point into a pair of vertices offset sideways by width. NextPoint
 * moves a shared cursor (currentPoint, point0 to point3, percentPerStep, lastPoint) that the
 * sampling loop reads, so the loop must be primed by setting currentPoint to -1 and calling
 * NextPoint once. The Resize helpers keep logical lengths apart from the array lengths, so with
 * minimiseResizing the arrays only grow and the mesh is uploaded from prefixes of them.
 */
using System;
using UnityEngine;
using Rugs;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class RugsPolyFlatLine : RugsPoly
{
	/// <summary>
	/// Target spacing of the sampled points. It divides both the total length and each segment's
	/// length, so it must be positive.
	/// </summary>
	public float distanceBetweenPoints = 1;
	public bool smoothing = true;
	/// <summary>
	/// When false, the control positions themselves become the strip's points, and
	/// distanceBetweenPoints and smoothing are not used.
	/// </summary>
	public bool subdivide = true;
    private Vector3 point0 = Vector3.zero;
    private Vector3 point1 = Vector3.zero;
    private Vector3 point2 = Vector3.zero;
    private Vector3 point3 = Vector3.zero;
    private int vertexCount = 0;

    
	/// <summary>
	/// Full strip width. Center splits it evenly around the path, while Inner and Outer put all of
	/// it on one side.
	/// </summary>
	public float width = 10;

	public int sortOrder = 0;

	private Vector3 nextPosition;
	private int currentPoint = 0;

	/// <summary>
	/// Sampled path points. Only the first pointCount entries are meaningful.
	/// </summary>
	public Vector3[] points;
	[HideInInspector]
	public int pointCount;

	/// <summary>
	/// Logical lengths of points, triangles, vertices and uvs. With minimiseResizing the arrays may
	/// be longer, and only these prefixes are handed to the mesh.
	/// </summary>
	internal int pointsArrayLength = 0;
	internal int trianglesArrayLength = 0;
	internal int verticesArrayLength = 0;
	internal int uvsArrayLength = 0;

	private Vector3[] vertices;
	private int[] triangles;
	private Vector2[] uvs;
	private Mesh mesh;
	MeshRenderer meshRender;
	MeshFilter meshFilter;
	MeshCollider meshCollider;

	private int currentSectionPointCount = 0;
	private bool lastPoint = false;
	private float percentPerStep;

	public Color color;
	public Texture texture;

	public float textureHeight = 10;
    /// <summary>
    /// How far the U texture coordinate advances per point. Regenerate sets it so that one texture
    /// repeat covers about textureHeight units of path.
    /// </summary>
    private float texturePercentPerHeight = 1.0f;
	/// <summary>
	/// Extra distance that the Inner and Outer alignments reach past the path, on the side opposite
	/// the main width. It is only used with Horizontal.
	/// </summary>
	public float widthOverflow = 0f;
	public float textureStartOffset = 0f;

	public Alignment alignment = Alignment.Center;
	public enum Alignment
	{
		Inner,
		Center,
		Outer
	}

	public Direction direction = Direction.Horizontal;
	/// <summary>
	/// Horizontal offsets the strip sideways in the XZ plane using the path's direction. Vertical
	/// offsets it along Y only and ignores the direction.
	/// </summary>
	public enum Direction
	{
		Horizontal,
		Vertical
	}

	//if set to true then we minimise resizing of the mesh and triangle arrays (ect) which can cause a lot of garbage to be created
	//setting this to true means that it takes into account that you could call regenerate frequently and resize the arrays, instead we simply use a larger array than we need.
	//Keeping this false causes the arrays to exactly match the point counts needed but means that calls to regenerateMesh can cause resizing
	public bool minimiseResizing = false;

    void Awake()
    {

    }

	/// <summary>
	/// Assigning through material gives this renderer its own material copy. Edit-mode
	/// RegenerateMesh writes to sharedMaterial instead.
	/// </summary>
	void Start()
	{
		//if in Editor mode changes will be lost if we "if in play"
		if (Application.isPlaying)
		{
			meshRender = GetComponent<MeshRenderer>();
			meshFilter = GetComponent<MeshFilter>();
			meshCollider = GetComponent<MeshCollider>();
			meshRender.material.mainTexture = texture;
			meshRender.material.color = color;
			currentPoint = 0;
			meshRender.sortingOrder = sortOrder;
			Regenerate();
		}
	}



	//NOTE --- due to RequireComponent attributes on this class we don't bother checking if compponent is null etc. we assume that the components exist. If this behaviour is causing issues let us know!
	public override void NotifyChanged()
	{
		base.NotifyChanged();
		Regenerate();
	}

	public override void MovePointTo(Vector3 newPos, int index)
	{
		base.MovePointTo(newPos, index);
	}

	/// <summary>
	/// Sets the logical length and clamps negatives to zero. A null array is allocated; otherwise
	/// the array is resized to exactly that size, unless minimiseResizing is on and it is already
	/// big enough. Example: with minimiseResizing, an array of 50 asked for 30 stays at 50, and
	/// pointsArrayLength becomes 30.
	/// </summary>
	private void ResizePoints(int newPointCount)
	{
		if (newPointCount < 0)
		{
			newPointCount = 0;
		}

		if (points == null)
		{
			//it's a whole new poly
			points = new Vector3[newPointCount];
		}
		else if (!minimiseResizing || points.Length < newPointCount)
		{
			//it's a resize of an existing poly
			Array.Resize(ref points, newPointCount);
		}
		pointsArrayLength = newPointCount;
	}

	/// <summary>
	/// Same growth rule as ResizePoints, applied to the UV array.
	/// </summary>
	private void ResizeUvs(int newPointCount)
	{
		if (newPointCount < 0)
		{
			newPointCount = 0;
		}

		if (uvs == null)
		{
			//it's a whole new poly
			uvs = new Vector2[newPointCount];
		}
		else if (!minimiseResizing || uvs.Length < newPointCount)
		{
			//it's a resize of an existing poly
			Array.Resize(ref uvs, newPointCount);
		}
		uvsArrayLength = newPointCount;
	}

	/// <summary>
	/// Same growth rule as ResizePoints, applied to the vertex array.
	/// </summary>
	private void ResizeVertices(int newPointCount)
	{
		if (newPointCount < 0)
		{
			newPointCount = 0;
		}

		if (vertices == null)
		{
			//it's a whole new poly
			vertices = new Vector3[newPointCount];
		}
		else if (!minimiseResizing || vertices.Length < newPointCount)
		{
			//it's a resize of an existing poly
			Array.Resize(ref vertices, newPointCount);
		}
		verticesArrayLength = newPointCount;
	}

	/// <summary>
	/// Same growth rule as ResizePoints, applied to the triangle index array.
	/// </summary>
	private void ResizeTriangles(int newPointCount)
	{
		if (newPointCount < 0)
		{
			newPointCount = 0;
		}

		if (triangles == null)
		{
			//it's a whole new poly
			triangles = new int[newPointCount];
		}
		else if (!minimiseResizing || triangles.Length < newPointCount)
		{
			//it's a resize of an existing poly
			Array.Resize(ref triangles, newPointCount);
		}
		trianglesArrayLength = newPointCount;
	}

	/// <summary>
	/// Rebuilds points from positions, then rebuilds the mesh. When close is set, the closing
	/// segment from the last position back to the first is counted in totalLength.
	/// </summary>
	public void Regenerate()
	{
		//Don't regenerate if it's static - or if the object is not readable - that breaks things
		if (gameObject.isStatic || (meshFilter != null && meshFilter.sharedMesh != null && !meshFilter.sharedMesh.isReadable))
		{
			return;
		}


		// At least three positions are needed, because the non-subdivided branch reads points[0]
		// through points[2].
		if (positions.Length < 3)
		{
			return;
		}


		float totalLength = GetTotalLength();
		if (close)
		{
			totalLength += Vector3.Magnitude(positions[positions.Length - 1] - positions[0]);
		}

		if (subdivide == false)
		{
            ResizePoints(positions.Length);
            for (int i = 0; i < pointsArrayLength; i++)
            {
                points[i] = positions[i];
            }


			// A closed strip repeats the first point at the end, so RegenerateMesh can wrap around
			// the seam.
			if (close)
			{
				ResizePoints(pointsArrayLength + 1);
                points[pointsArrayLength - 1] = points[0];

            }
            pointCount = pointsArrayLength;

            // If the first segment's squared length exceeds the second's by 10 or more, the
            // texture step comes from the first segment alone; otherwise it comes from the total
            // length spread over all points. Example: segments 5 and 3 units long give 25 - 9 =
            // 16, so the first-segment formula is used.
            if (RugsUtilities.Vector3SqrDistance(points[0], points[1]) - RugsUtilities.Vector3SqrDistance(points[1], points[2]) < 10.0f)
            {
                texturePercentPerHeight = totalLength / textureHeight / (pointsArrayLength);
            }      
            else
            {
                texturePercentPerHeight = Vector3.Distance(points[0], points[1]) / textureHeight / points.Length;
            }
				  RegenerateMesh();
			return;
		}
		// Expected number of samples. For example, 25 units of path at spacing 2 gives 12.
		vertexCount = Mathf.FloorToInt(totalLength / distanceBetweenPoints);
		texturePercentPerHeight = totalLength / textureHeight / vertexCount;

		float percent = 0;

		// Leaves headroom beyond vertexCount for the extra samples that per-segment rounding and
		// the closing point can add.
		ResizePoints(vertexCount + 2 * positions.Length + 3); 
		pointCount = 0;
		percent = 0;
		currentPoint = -1;
		// With fewer than four expected samples the loop is skipped. pointCount stays 0, so
		// RegenerateMesh produces no triangles.
		lastPoint = vertexCount < 4;
		// Primes the cursor: currentPoint goes from -1 to 0, and point0 to point3 now describe the
		// first segment.
		NextPoint();
		int o; 
        o = -1;
        
        
        while (lastPoint == false)
		{
			o++;
			// percent runs from 0 to just past 1 within the current segment, moving from point1 to
			// point2.
			if (smoothing)
			{
				RugsUtilities.GetCatmullRomSplinePoint( ref nextPosition, point0, point1, point2, point3, percent);

			}
			else
			{
                nextPosition  = Vector3.Lerp( point1, point2, percent);
			}
			points[o] = nextPosition;
			percent += percentPerStep;
			// The overshoot carries into the next segment, which keeps the spacing roughly even
			// across segment joins.
			if (percent > 1.0f)
			{
				//We've reached/gone past the point
				NextPoint();
				percent -= 1.0f;
 	// On an open path the last sample is snapped to the final position. On a closed path, point2
 	// (the first position again) is appended if there is room, so the two ends meet.
 	if (lastPoint == true)
				{
					pointCount = o + 1;
					if (close == false)
					{
						points[o] = point2;
					}
					else if (pointsArrayLength > pointCount + 1)
					{
						pointCount++;
						points[o + 1] = point2;
					}
					break;
				}
			}
		}
	   

		RegenerateMesh();
	}

	/// <summary>
	/// Advances the segment cursor and loads four neighbouring positions: point1 to point2 is the
	/// segment, and point0 and point3 shape the spline. Open paths clamp the neighbours to the
	/// ends, while closed paths wrap with modulo. Example: with 4 open positions, successive calls
	/// give segments 0-1, 1-2 and 2-3, and the next call sets lastPoint; when closed, a fourth
	/// segment 3-0 follows.
	/// </summary>
	private void NextPoint()
	{
		//Logic for closed shape is used here
		if (currentPoint >= positions.Length - (close == true ? 1 : 2))
		{

		    
            lastPoint = true;
			return;
		}
        
    
        currentPoint++;
        if (close)
        {
            point0 = positions[currentPoint == 0 ? positions.Length - 1 : currentPoint - 1];
            point1 = positions[currentPoint];
            point2 = positions[(currentPoint + 1) % positions.Length];
            point3 = positions[(currentPoint + 2) % positions.Length];
        }
        else
        {
            point0 = positions[currentPoint == 0 ? 0 : currentPoint - 1];
            point1 = positions[currentPoint];
            point2 = positions[System.Math.Min(currentPoint + 1, positions.Length - 1)];
            point3 = positions[System.Math.Min(currentPoint + 2, positions.Length - 1)];
        }

        // Number of steps for this segment, at least one. For example, a 2.5-unit segment at
        // spacing 1 gives 2 steps of 0.5.
        currentSectionPointCount = Mathf.FloorToInt(Vector3.Distance(point1, point2) / distanceBetweenPoints);
		
		if (currentSectionPointCount <= 0)
		{
			currentSectionPointCount = 1;
		}
		percentPerStep = 1.0f / currentSectionPointCount;
       
    }

	/// <summary>
	/// Turns each point into two vertices, pos2 with V = 1 and pos1 with V = 0, and joins
	/// consecutive pairs with two triangles. A closed strip adds one vertex copying vertices[0] and
	/// one triangle at the seam. The arrays are first sized for the largest case, and the triangle
	/// count is trimmed afterwards.
	/// </summary>
	void RegenerateMesh()
	{
        if (close)
		{
			ResizeTriangles(pointCount * 6 + 3);
			ResizeUvs(pointCount * 2 + 1);
			ResizeVertices(pointCount * 2 + 1);
		}
		else
		{
			ResizeTriangles(pointCount * 6);
			ResizeUvs(pointCount * 2);
			ResizeVertices(pointCount * 2);
		}
		// Keeps two slots past pointCount so that points[i + 1] can be read on the last iteration.
		ResizePoints(pointCount + 2);

		Vector3 tempPosition2, tempPosition3, tempPosition1;
		Vector2 tempDirection1 = Vector2.zero;
		Vector2 tempDirection2 = Vector2.zero;
		Vector2 tempDirection3 = Vector2.zero;
		Vector3 pos1 = Vector3.zero;
		Vector3 pos2 = Vector3.zero;
		int vert = 0;

		int triangleIndex = 0;
        float halfWidth = width / 2f;
		for (int i = 0; i < pointCount; i++)
		{
			if (i == 0)
			{
				// On a closed strip the last point duplicates the first. So the previous neighbour
				// of point 0 is points[pointCount - 2], and the last point's next neighbour is
				// points[1].
				if (close)
				{
					tempPosition1 = points[pointCount - 2];

				}
				else
				{
					tempPosition1 = points[i];
				}
			}
			else
			{
				tempPosition1 = points[i - 1];
			}
			tempPosition2 = points[i];
			tempPosition3 = points[i + 1];

			if (i == pointCount - 1 && close == true)
			{
				tempPosition3 = points[1];
			}
			// Directions are taken in the XZ plane, with Vector2.y holding z. The outgoing and
			// incoming directions are summed and normalised to give a corner-averaged tangent; the
			// last point of an open strip uses only the incoming one.
			if (direction == Direction.Horizontal)
			{
				tempDirection1.x = tempPosition3.x - tempPosition2.x;
				tempDirection1.y = tempPosition3.z - tempPosition2.z;

				tempDirection2.x = tempPosition2.x - tempPosition1.x;
				tempDirection2.y = tempPosition2.z - tempPosition1.z;
				if (i == pointCount - 1 && close == false)
				{
					tempDirection3 = tempDirection2;
				}
				else
				{
					tempDirection3 = tempDirection1 + tempDirection2;
				}
				tempDirection3.Normalize();
                pos1 = tempPosition2;
                pos2 = tempPosition2;
     
				// The side offset is the tangent turned a quarter turn: pos1 moves by (d.y, -d.x)
				// and pos2 by the opposite. Example: a tangent of (1, 0) along +X puts pos1
				// halfWidth toward -Z and pos2 halfWidth toward +Z.
				switch (alignment)
				{
					case Alignment.Center:

						pos1.x += tempDirection3.y * halfWidth;
						pos1.z -= tempDirection3.x * halfWidth;

						pos2.x -= tempDirection3.y * halfWidth;
						pos2.z += tempDirection3.x * halfWidth;
						break;
					// Inner puts the full width on pos1's side and only widthOverflow on pos2's
					// side. Outer mirrors this.
					case Alignment.Inner:
						pos1.x += tempDirection3.y * width;
						pos1.z -= tempDirection3.x * width;

						pos2.x -= tempDirection3.y * widthOverflow;
						pos2.z += tempDirection3.x * widthOverflow;
						break;
					case Alignment.Outer:
						pos2.x -= tempDirection3.y * width;
						pos2.z += tempDirection3.x * width;

						pos1.x += tempDirection3.y * widthOverflow;
						pos1.z -= tempDirection3.x * widthOverflow;
						break;
				}
			}
			else
			{
                pos1 = tempPosition2;
                pos2 = tempPosition2;
				// Vertical strips ignore the path direction and stretch along Y. Inner extends
				// downward by the full width and Outer extends upward.
				switch (alignment)
				{
					case Alignment.Center:
						pos1.y -= halfWidth;
						pos2.y += halfWidth;
						break;
					case Alignment.Inner:
						pos1.y -= width;
                        break;
					case Alignment.Outer:
						pos2.y += width;
                        break;
				}
            }

           
			vertices[vert] = pos2;
          
			vertices[vert + 1] = pos1;
			

			uvs[vert].y = 1.0f;

			uvs[vert + 1].y = 0.0f;
   
           
			// U advances with the point index, so it follows path length only as far as the points
			// are evenly spaced.
			uvs[vert].x = textureStartOffset + (texturePercentPerHeight * i);
			uvs[vert + 1].x = textureStartOffset + (texturePercentPerHeight * i);
            
			int vert2 = vert + 2;
			int vert3 = vert + 3;
			
			// Builds the quad between this vertex pair (vert, vert + 1) and the next pair (vert2,
			// vert3) as two triangles.
			if (i < pointCount - 1)
			{
                try
                {
                    
                triangles[triangleIndex] = vert;
                triangles[++triangleIndex] = vert2;
                triangles[++triangleIndex] = vert + 1;
                triangles[++triangleIndex] = vert2;
                triangles[++triangleIndex] = vert3;
                triangles[++triangleIndex] = vert + 1;
                }
                catch
                {
                    Debug.Log("I hit an error " + (triangleIndex) + " _ " + i);
                }
                ++triangleIndex;
			}
			else if (close)
			{
				// Seam: an extra vertex copying vertices[0] closes the last gap with a single
				// triangle.
				vertices[vert + 2] = vertices[0];

				uvs[vert + 2].y = 1.0f;
				uvs[vert + 2].x = textureStartOffset + (texturePercentPerHeight * i);
                triangles[triangleIndex] = vert + 2;
                triangles[++triangleIndex] = vert + 1;
                triangles[++triangleIndex] = vert;

                ++triangleIndex;
			}

			vert += 2;

		}
        // Trims to the indices actually written. Space was reserved for pointCount * 6 (+3 if
        // closed), but only (pointCount - 1) * 6 (+3) are filled.
        if (trianglesArrayLength != triangleIndex)
		{
			ResizeTriangles(triangleIndex);
		}

		if (mesh == null)
		{
			mesh = new Mesh();
		}
		else
		{
			mesh.Clear();
		}
		
		// In play mode the filter's own mesh instance is rewritten. In edit mode the components
		// are fetched again, and a mesh held by this component is assigned, with texture and
		// colour applied to the shared material.
		if (Application.isPlaying)
		{
			if (meshFilter == null)
			{
				meshFilter = GetComponent<MeshFilter>();
			}

			if (meshRender == null)
			{
				meshRender = GetComponent<MeshRenderer>();
			}

			meshFilter.mesh.Clear();
			// Only the logical prefixes are uploaded, which is what lets minimiseResizing keep
			// oversized arrays.
			meshFilter.mesh.SetVertices(vertices, 0, verticesArrayLength);
			meshFilter.mesh.SetTriangles(triangles, 0, trianglesArrayLength, 0);
			meshFilter.mesh.SetUVs(0, uvs, 0, uvsArrayLength);

			// The collider, if there is one, is pointed at the same mesh as the filter.
			if (meshCollider != null)
			{
				meshCollider.sharedMesh = meshFilter.sharedMesh;
			}
		}
		else
		{
			meshRender = GetComponent<MeshRenderer>();
			meshFilter = GetComponent<MeshFilter>();
			meshCollider = GetComponent<MeshCollider>();

			mesh.SetVertices(vertices, 0, verticesArrayLength);
			mesh.SetTriangles(triangles, 0, trianglesArrayLength, 0);
			mesh.SetUVs(0, uvs, 0, uvsArrayLength);
			meshFilter.mesh = mesh;
			if (meshRender.sharedMaterial != null)
			{
				meshRender.sharedMaterial.mainTexture = texture;
				meshRender.sharedMaterial.color = color;
			}

			if (meshCollider != null)
			{
				meshCollider.sharedMesh = meshFilter.sharedMesh;
			}
		}
		

		
		meshRender.sortingOrder = sortOrder;
	}

}
