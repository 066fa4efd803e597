/*
 * Builds a flat ribbon mesh in the XZ plane along a closed loop of points. Each point gives an
 * inner vertex at the point and an outer vertex offset by width, mitred through the bisector of
 * its two segments. Neighbouring pairs are joined by two triangles, and the last point wraps back
 * to the first. A point with y below -100 marks a break: segments touching it get no triangles,
 * and its neighbours use a plain perpendicular offset. In play mode the result goes into
 * meshFilter.mesh; in the editor a mesh owned here is assigned and the shared material is set.
 */
using UnityEngine;
using System;

public class FlatLineRenderer : MonoBehaviour
{
	Vector3[] points;
    Vector3[] vertices;
    int[] triangles;
    Vector2[] uvs;
    Mesh mesh;
    MeshRenderer meshRender;
    MeshFilter meshFilter;

    public Color color;
    public Texture texture;
    public float width = 10f;

    /// <summary>
    /// Moves the inner vertex opposite to the outer offset by this distance.
    /// </summary>
    public float overflow = 0.1f;

    public enum Direction
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public Direction direction;

    /// <summary>
    /// Applied to the renderer at the end of every rebuild.
    /// </summary>
    public int sortOrder = -10;

    // Use this for initialization
    void Start()
    {
        meshRender = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
        meshRender.material.mainTexture = texture;
        meshRender.material.color = color;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetPoints(Vector3[] _points)
    {
        // Keeps the array reference and rebuilds at once.
        points = _points;
        RegenerateMesh();
    }

    public void RegenerateMesh()
    {
        // Needs at least two points, since the setup reads points[Length-2]. There are 2 vertices
        // and up to 6 triangle indices per point; unused indices are trimmed after the loop.
        vertices = new Vector3[points.Length * 2];
		uvs = new Vector2[points.Length * 2];
		triangles = new int[points.Length * 6];
        Vector3 _pound = points[points.Length - 1];
        Vector3 _p = points[points.Length-2];
        Vector3 _m = _p;
        Vector2 _n = Vector2.zero;
	    Vector2 _k = Vector2.zero;
        Vector2 res = Vector2.zero;
        Vector3 val = Vector3.zero;
        int t = 0;
        int y = 0;
        bool fudge = false;
        for (int i = 0; i < points.Length; i++)
        {
        _m = _p;
        _p = _pound;
        _pound = points[i];
        // _m, _p and _pound are the previous, current and next points, wrapping around at both
        // ends.
        _m = points[(i == 0) ? points.Length-1 : i-1];
        _p = points[i];
        _pound = points[(i + 1) % points.Length];
        // 2D directions in XZ: _n points to the next point and _k comes from the previous one.
        // Their normalised sum res is the corner bisector, and (res.y, -res.x) is its
        // perpendicular. Going along +x, n = (1,0) pushes the outer vertex width toward -z.
        _n.x = _pound.x - _p.x;
        _n.y = _pound.z - _p.z;
        _k.x = _p.x - _m.x;
        _k.y = _p.z - _m.z;
        _n.Normalize();
        _k.Normalize();
        res = _n + _k;
        res.Normalize();
        float resx = 0f;
        float resy = 0f;
        float resT = 0f;

			// Intersects the outer edge of the next segment, offset by width and extended back
			// 2000 units, with a 1000-unit ray from _p along the bisector's perpendicular. The hit
			// point is the mitre corner.
			bool success = PridedexUtils.get_line_intersection (_pound.x + _n.y * width, _pound.z - _n.x * width,
                                              _pound.x - _n.x * 2000 + _n.y * width, _pound.z - _n.y * 2000 - _n.x * width,
                                            _p.x, _p.z, _p.x + res.y * 1000, _p.z - res.x * 1000, ref resx, ref resy, ref resT);
            val = _p;
            val.x += res.y * width;
            val.z -= res.x * width;

            if(overflow>0)
            {
                _p.x -= res.y * overflow;
                _p.z += res.x * overflow;
            }

            // Both neighbours are real points, so the mitre corner is used; val keeps _p.y in
            // every branch.
            if (_pound.y > -100 && _m.y > -100)
            {
                val.x = resx;
                val.z = resy;
            }
            else if (_pound.y < -100)
            {
                // The next point is a break, so the offset is perpendicular to the incoming
                // segment alone.
                val = _p;
                val.x += _k.y * width;
                val.z -= _k.x * width;
            }
            else
            {
                // The previous point is a break, so the offset is perpendicular to the outgoing
                // segment alone.
                val = _p;
                val.x += _n.y * width;
                val.z -= _n.x * width;
            }

        vertices[t] = _p;
        vertices[t+1] = val;

        // uv.y is 1 on the inner edge and 0 on the outer. uv.x alternates 1, 0, 1 … from point to
        // point via fudge, so the texture runs across one segment and mirrors on the next.
        uvs[t].y = 1;
        uvs[t+1].y = 0;

        if(fudge)
        {
            uvs[t].x = 0;
            uvs[t+1].x = 0;
            }
        else
        {
            uvs[t].x = 1;
            uvs[t+1].x = 1;   
        }
        int u = t+2;
        int r = t+3;

        // The last point's quad joins back to vertices 0 and 1, closing the loop.
        if (i == points.Length - 1)
        {
                u = 0;
                r = 1;
        }
            float a = _pound.y;
            float b = _p.y;
            fudge = !fudge;
            // A quad is emitted only if this point and the next are both above -100. Its indices
            // are (t,u,t+1),(u,r,t+1); after the pre-increments y sits on the last one written,
            // and the y++ below moves past it, so the first quad fills 0..5 and leaves y at 6.
            if (a > -100 && b > -100)
            {
                try
                {
                    triangles[y] = t;
                    triangles[++y] = u;
                    triangles[++y] = t + 1;
                    triangles[++y] = u;
                    triangles[++y] = r;
                    triangles[++y] = t + 1;
                }
                catch
                {
                    Debug.Log("I hit an error " + y.ToString() + " _ " + i.ToString());
                }
            y++;
            }
        t = t + 2;
    }
        if(triangles.Length!=y)
        {
            // Breaks leave fewer indices than allocated, so the array is cut to the count written.
            System.Array.Resize<int>(ref triangles, y);
        }
    if (mesh == null)
    {
        mesh = new Mesh();
    }
    else
    {
        mesh.Clear();
    }

	if(Application.isPlaying)
	{
		if(meshFilter==null)
		{
			meshFilter = GetComponent<MeshFilter>();	
		}

		if(meshRender==null)
		{
			meshRender= GetComponent<MeshRenderer>();
		}

        meshFilter.mesh.Clear();
		// Vertices are assigned before triangles, so the new indices refer to vertices that
		// already exist.
		meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.triangles = triangles;
        meshFilter.mesh.uv = uvs;
    }
	else // Editor 
	{
        // The editor path fetches the components again and assigns its own mesh to the filter.
        meshRender = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uvs;
		meshFilter.mesh = mesh;
        if (meshRender.sharedMaterial != null)
        {
            meshRender.sharedMaterial.mainTexture = texture;
            meshRender.sharedMaterial.color = color;
        }
	}

    meshRender.sortingOrder = sortOrder;
}

}
