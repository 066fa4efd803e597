/*
 * Builds a filled mesh from the polygon's points, optionally smoothing the outline with a
 * Catmull-Rom spline and cutting holes from other point sets, then triangulates it with Poly2Mesh
 * and assigns vertex UVs and colours. Each change reaches NotifyChanged, which refreshes the
 * cutout from CutThisPolyOutOfMe and calls Regenerate. Regenerate builds points, and
 * RegenerateMesh turns points, holes and Steiner points into the mesh. In play mode the mesh data
 * is copied into the MeshFilter's own mesh, while in edit mode the generated mesh and the shared
 * material are set directly. Child line and edge components receive the raw positions after each
 * rebuild.
 */
using System;
using UnityEngine;
using Rugs;

[RequireComponent( typeof( MeshFilter ) )]
[RequireComponent( typeof( MeshRenderer ) )]
public class RugsPolyFilled : RugsPoly
{
    public Color color;
    public Texture texture;
    public int sortOrder = 0;
    public string sortLayer = "Default";
    public float distanceBetweenPoints = 1.0f;
    public bool smoothing = false;
    [HideInInspector]
    public Vector3[] points;
    private int pointCount = 0;

    private int vertexCount = 0;

    private Vector3[] vertices;
    private int[] triangles;
    private Vector2[] uvs;
    private Color32[] colors;
    public Color32 colourTL;
    public Color32 colourTR;
    public Color32 colourBL;
    public Color32 colourBR;
    private bool updateUVs = true;

    /// <summary>
    /// Catmull-Rom window: point1 to point2 is the segment being sampled, with point0 and point3 as
    /// its neighbours, wrapping around the closed outline.
    /// </summary>
    private Vector3 point0 = Vector3.zero;
    private Vector3 point1 = Vector3.zero;
    private Vector3 point2 = Vector3.zero;
    private Vector3 point3 = Vector3.zero;

    private int currentPoint = 0;
    private int currentSectionPointCount = 0;
    private float percentPerStep = 0;
    private float percent = 0;
    private Vector3 nextPosition;
    private bool lastPoint = false;

    [SerializeField]
    private float TextureStartH = 0;
    [SerializeField]
    private float TextureStartV = 0;

    [SerializeField]
    private float TextureTileX = 1;
    [SerializeField]
    private float TextureTileY = 1;

    [SerializeField]
    private float TextureW = 0;
    [SerializeField]
    private float TextureH = 0;

    /// <summary>
    /// Hole outlines, one per slot; SetCutout fills and grows it, and slot 0 is overwritten from
    /// CutThisPolyOutOfMe on every change.
    /// </summary>
    public Vector3[][] cutOutPositions = null;

    Mesh mesh;
    MeshRenderer meshRender;
    MeshFilter meshFilter;
    MeshCollider meshCollider;

    float maxX = 0;
    float maxY = 0;
    float minX = 0;
    float minY = 0;

    Poly2Mesh.Polygon poly = new Poly2Mesh.Polygon();
    public float width = 10;
    public float textureHeight = 10;
    float texturePercentPerHeight = 1;
    public bool isColorOnly = true;
    public Vector3[] steinerPoints = new Vector3[ 0 ];
    public bool automaticallyAddSteinerPointGrid = false;
    public int steinerPointCount = 0;
    public bool automaticallyReverseToMakeClockwise = true;

    public RugsPoly CutThisPolyOutOfMe;

    /// <summary>
    /// Only in play mode: applies texture, colour and sorting to the renderer, and builds the mesh
    /// only if the filter has none or an empty one, so a mesh built in the editor is kept.
    /// </summary>
    void Start()
    {
        if (Application.isPlaying)
        {

            meshRender = GetComponent<MeshRenderer>();
            meshFilter = GetComponent<MeshFilter>();
            meshCollider = GetComponent<MeshCollider>();

            meshRender.material.mainTexture = texture;
            meshRender.material.color = color;
            meshRender.sortingOrder = sortOrder;
            meshRender.sortingLayerName = sortLayer;

            currentPoint = 0;
            points = null;

            if (meshFilter.mesh == null || meshFilter.mesh.vertexCount == 0)
            {
                isDirty = true;
                Regenerate();
            }
        }
    }


    public override void MovePointTo( Vector3 newPos, int index )
    {
        base.MovePointTo( newPos, index );
    }

    public override void NotifyChanged()
    {
        if (CutThisPolyOutOfMe != null)
        {
            // Passes false so SetCutout does not call NotifyChanged again, which would recurse
            // back into this method.
            SetCutout( ref CutThisPolyOutOfMe.positions, 0, false );
        }
        base.NotifyChanged();
        Regenerate();
    }

    private void Regenerate()
    {
        // Static objects and polygons with fewer than three points keep whatever mesh they already
        // have.
        if (gameObject.isStatic)
        {
            return;
        }
        if (positions.Length < 3)
        {
            return;
        }
        // Triangles are never reversed, since only polygons with more than three points are
        // checked; the reversal reorders positions itself, not a copy.
        if (automaticallyReverseToMakeClockwise && positions.Length > 3 && !PridedexUtils.IsClockwise( ref positions ))
        {
            Array.Reverse( positions );
        }
        float _totalLength = GetTotalLength();
        // Adds the closing edge to give the full perimeter. Example: a 10 by 10 square gives 30
        // plus 10, so 40, and with distanceBetweenPoints 1 vertexCount is 40.
        _totalLength += Vector3.Magnitude( positions[ positions.Length - 1 ] - positions[ 0 ] );



        vertexCount = (int)Mathf.Floor( _totalLength / distanceBetweenPoints );

        texturePercentPerHeight = _totalLength / textureHeight / vertexCount;
        if (smoothing)
        {
            // Two spare slots; the array is trimmed to the real sample count below.
            points = new Vector3[ vertexCount + 2 ];
            pointCount = 0;
            float currentSplinePercentage = 0;
            // Starting at -1 makes the first NextPoint load the segment from point 0 to point 1,
            // with the last point as point0.
            currentPoint = -1;
            lastPoint = false;
            NextPoint();
            for (int i = 0; i < vertexCount; ++i)
            {
                RugsUtilities.GetCatmullRomSplinePoint( ref nextPosition, point0, point1, point2, point3, currentSplinePercentage );
                points[ i ] = nextPosition;
                currentSplinePercentage += percentPerStep;
                // Past the end of a segment: the window moves on and the leftover fraction is
                // kept, so spacing carries across segment joins.
                if (currentSplinePercentage > 1)
                {
                    NextPoint();
                    currentSplinePercentage--;
                    // Once the window has passed the last segment, this sample is replaced with
                    // the segment end and the outline is cut off here.
                    if (lastPoint)
                    {
                        pointCount = i + 1;
                        points[ i ] = point2;
                        Array.Resize<Vector3>( ref points, pointCount );
                        break;
                    }
                }
            }
            if (!lastPoint)
            {
                pointCount = vertexCount;
                Array.Resize<Vector3>( ref points, pointCount );
            }
        }
        else
        {
            // Shares the array, so later changes to positions are seen through points as well.
            points = positions;
        }

        RegenerateMesh();
    }

    private void NextPoint()
    {
        // currentPoint stops at the last index, whose segment runs back to positions[0], so the
        // closing edge is sampled too.
        if (currentPoint >= (positions.Length - 1))
        {
            lastPoint = true;
            return;
        }

        currentPoint++;

        point0 = positions[ currentPoint == 0 ? positions.Length - 1 : currentPoint - 1 ];
        point1 = positions[ currentPoint ];
        point2 = positions[ (currentPoint + 1) % positions.Length ];
        point3 = positions[ (currentPoint + 2) % positions.Length ];

        // Example: a segment of length 3.5 with spacing 1 gives 3 samples and a step of 1/3;
        // segments shorter than the spacing still get one sample.
        currentSectionPointCount = (int)Mathf.Floor( Vector3.Distance( point1, point2 ) / distanceBetweenPoints );

        if (currentSectionPointCount <= 0)
        {
            currentSectionPointCount = 1;
        }

        percentPerStep = 1.0f / currentSectionPointCount;
    }

    /// <summary>
    /// Copies the given points into hole slot index, growing the outer array to index+1 and
    /// resizing the slot to the new length. Vector3 elements are copied one by one, so later edits
    /// to the source do not change the stored hole.
    /// </summary>
    public void SetCutout( ref Vector3[] _cutoutPositions, int index, bool _doNotifyChanged = true )
    {
        if (cutOutPositions == null)
        {
            cutOutPositions = new Vector3[ index + 1 ][];
        }
        if (index >= cutOutPositions.Length)
        {
            Array.Resize<Vector3[]>( ref cutOutPositions, index + 1 );
        }
        if (cutOutPositions[ index ] == null)
        {
            cutOutPositions[ index ] = new Vector3[ _cutoutPositions.Length ];
        }
        else
        {
            Array.Resize<Vector3>( ref cutOutPositions[ index ], _cutoutPositions.Length );
        }

        for (int i = 0; i < _cutoutPositions.Length; i++)
        {
            cutOutPositions[ index ][ i ] = _cutoutPositions[ i ];
        }
        isDirty = true;
        if (_doNotifyChanged)
        {
            NotifyChanged();
        }
    }

    public void RegenerateMesh()
    {
        if (!isDirty && !isDirty)
        {
            return;
        }
        // Cleared before rebuilding, so a later change must set isDirty again to trigger another
        // rebuild.
        isDirty = false;

        poly.outside = points;
        if (cutOutPositions != null && cutOutPositions.Length > 0)
        {
            poly.holes = cutOutPositions;
        }
        else
        {
            poly.holes = null;
        }
        // Runs before steinerPoints is assigned, so an automatically built grid is used in this
        // triangulation.
        GenerateSteinerMesh();
        poly.steinerPoints = steinerPoints;
        // No input UVs are given; GenerateUVsFromMesh writes UVs once the mesh exists.
        poly.holesUVs = null;
        poly.steinerUVs = null;
        poly.outsideUVs = null;

        if (mesh == null)
        {
            mesh = new Mesh();
        }
        else
        {

        }
        if (Application.isPlaying)
        {
            if (meshFilter == null)
            {
                meshFilter = GetComponent<MeshFilter>();
            }
            Poly2Mesh.CreateMesh( poly, ref mesh );
            GenerateUVsFromMesh( ref mesh );
            // The renderer's mesh is cleared and refilled from the generated one rather than
            // replaced, and vertex colours are kept only in colour-only mode.
            meshFilter.mesh.Clear();
            meshFilter.mesh.vertices = mesh.vertices;
            meshFilter.mesh.triangles = mesh.triangles;
            meshFilter.mesh.uv = mesh.uv;
            if (isColorOnly)
            {
                meshFilter.mesh.colors32 = mesh.colors32;
            }
            else
            {
                meshFilter.mesh.colors32 = null;

            }

            if (meshRender != null)
            {
                meshRender.sortingOrder = sortOrder;
            }
            if (meshCollider != null)
            {
                meshCollider.sharedMesh = meshFilter.mesh;
            }
        }
        else
        {
            // In edit mode the generated mesh object itself is assigned, and texture and colour go
            // to the shared material.
            Poly2Mesh.CreateMesh( poly, ref mesh );
            GenerateUVsFromMesh( ref mesh );
            GetComponent<MeshFilter>().mesh = mesh;

            meshCollider = GetComponent<MeshCollider>();
            meshRender = GetComponent<MeshRenderer>();
            if (meshCollider != null)
            {
                meshCollider.sharedMesh = mesh;
            }
            meshRender.sortingOrder = sortOrder;
            if (meshRender.sharedMaterial != null)
            {
                meshRender.sharedMaterial.mainTexture = texture;
                meshRender.sharedMaterial.color = color;
            }
        }


        FlatLineRenderer fr = GetComponentInChildren<FlatLineRenderer>();
        // Children receive the control positions, not the smoothed points.
        if (fr)
            fr.SetPoints( positions );

        AutoTableEdges tableEdge = GetComponentInChildren<AutoTableEdges>();
        if (tableEdge)
        {
            tableEdge.SetPoints( positions );
        }

    }

    /// <summary>
    /// Tests on the x-z plane; a point inside any hole with more than two points counts as outside.
    /// </summary>
    public bool IsOverTablePoly( Vector3 pos, bool allowHoles = true )
    {
        var v = PridedexUtils.IsPointInsidePoly2D( ref positions, pos.x, pos.z );
        if (v == true)
        {
            if (cutOutPositions != null)
            {
                for (int i = 0; i < cutOutPositions.Length; i++)
                {
                    if (cutOutPositions[ i ].Length > 2 && PridedexUtils.IsPointInsidePoly2D( ref cutOutPositions[ i ], pos.x, pos.z ))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// When enabled, lays a grid every 10 units over a box centred on the origin that reaches the
    /// largest absolute x and z, keeping a 10-unit margin, and collects grid points inside the
    /// polygon and outside its holes. Example: maxX 35 gives x values -25, -15, -5, 5, 15. The
    /// array is resized to the running count, so entries are written from index 0. When disabled,
    /// steinerPoints is left unchanged.
    /// </summary>
    public void GenerateSteinerMesh()
    {
        Vector3 newPoint = Vector3.zero;
        int steinerSteps = 10;
        if (automaticallyAddSteinerPointGrid)
        {
            maxX = 0;
            maxY = 0;
            for (int i = 0; i < positions.Length; i++)
            {
                maxX = Mathf.Max( maxX, Mathf.Abs( positions[ i ].x ) );
                maxY = Mathf.Max( maxY, Mathf.Abs( positions[ i ].z ) );
            }
            steinerPointCount = 0;
            int maxXIndex = (int)maxX - steinerSteps;
            int maxYIndex = (int)maxY - steinerSteps;
            for (int xIndex = (int)-maxX + steinerSteps; xIndex < maxXIndex; xIndex += steinerSteps)
            {
                for (int yIndex = (int)-maxY + steinerSteps; yIndex < maxYIndex; yIndex += steinerSteps)
                {
                    newPoint.x = xIndex;
                    newPoint.z = yIndex;
                    if (IsOverTablePoly( newPoint, false ))
                    {
                        steinerPointCount++;
                        Array.Resize<Vector3>( ref steinerPoints, steinerPointCount );
                        steinerPoints[ steinerPointCount - 1 ] = newPoint;
                    }
                }

            }
        }
    }

    public void GenerateUVsFromMesh( ref Mesh mesh )
    {
        if (!updateUVs)
        {
        }

        // Half-extents are measured from the origin, not from the polygon's own centre, so the
        // mapping below assumes the shape sits around its local origin.
        maxX = 0;
        maxY = 0;
        for (int i = 0; i < positions.Length; i++)
        {
            Vector3 pos = positions[ i ];
            maxX = Mathf.Max( maxX, Mathf.Abs( pos.x ) );
            maxY = Mathf.Max( maxY, Mathf.Abs( pos.z ) );
        }


        // Arrays are reused when the vertex count is unchanged.
        if (uvs == null || uvs.Length != mesh.vertexCount)
        {
            uvs = new Vector2[ mesh.vertexCount ];
        }

        if (colors == null || colors.Length != mesh.vertexCount)
        {
            colors = new Color32[ mesh.vertexCount ];
        }

        // Maps x in [-maxX, maxX] onto [0, 1] once 0.5 is added. Example: maxX 20 puts x -20 at 0
        // and x 20 at 1.
        float differenceX1 = 1 / (maxX * 2f);
        float differenceY1 = 1 / (maxY * 2f);

        float differenceX2 = 1 / (maxX * 2f) * TextureW;
        float differenceY2 = 1 / (maxY * 2f) * TextureH;

        // Texture mode maps the bounds onto [TextureStartH, TextureStartH + TextureW *
        // TextureTileX], and likewise vertically. Example: start 0, width 0.5 and tile 2 give a
        // centre of 0.5 and a span of 1, so UVs run from 0 to 1.
        float startPointX2 = TextureStartH + TextureW * 0.5f;
        float startPointY2 = TextureStartV + TextureH * 0.5f;

        startPointX2 += TextureW * (TextureTileX - 1) * 0.5f;
        startPointY2 += TextureH * (TextureTileY - 1) * 0.5f;

        differenceX2 *= TextureTileX;
        differenceY2 *= TextureTileY;

        if (isColorOnly)
        {
            Color32 c1 = colourTL;
            Color32 c2 = colourBL;
            differenceX2 = 1 / (maxX * 2f);
            differenceY2 = 1 / (maxY * 2f);
            startPointX2 = 0.5f;
            startPointY2 = 0.5f;

            float xv;
            float yv;
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                xv = mesh.vertices[ i ].x * differenceX1 + startPointX2;
                yv = mesh.vertices[ i ].z * differenceY1 + startPointY2;

                // Bilinear gradient: xv blends left to right along each row, then yv blends from
                // the TL/TR row at minimum z to the BL/BR row at maximum z.
                c1 = Color32.Lerp( colourTL, colourTR, xv );
                c2 = Color32.Lerp( colourBL, colourBR, xv );

                colors[ i ] = Color32.Lerp( c1, c2, yv );

                // In colour-only mode the UVs ignore the texture settings and cover 0 to 1 across
                // the bounds.
                xv = mesh.vertices[ i ].x * differenceX2 + startPointX2;
                yv = mesh.vertices[ i ].z * differenceY2 + startPointY2;

                uvs[ i ] = new Vector2( xv, yv );
            }
            mesh.colors32 = colors;
            mesh.uv = uvs;
        }
        else
        {
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                float xv = mesh.vertices[ i ].x * differenceX2 + startPointX2;
                float yv = mesh.vertices[ i ].z * differenceY2 + startPointY2;

                uvs[ i ] = new Vector2( xv, yv );
            }
            mesh.uv = uvs;
        }
    }
}
