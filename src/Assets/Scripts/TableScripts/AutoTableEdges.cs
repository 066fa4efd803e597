using UnityEngine;
using Rugs;

// the table's sides, hanging down from its outline
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class AutoTableEdges : MonoBehaviour {
    public float depth = 6f;
    // the length of edge one repeat of the texture covers
    public float textureLength = 20f;

    Vector3[] points;
    Vector3[] vertices;
    Vector2[] uvs;
    int[] triangles;
    MeshFilter meshFilter;

    public void SetPoints(Vector3[] _points) {
        points = _points;
        RegenerateMesh();
    }

    public void RegenerateMesh() {
        if (points == null || points.Length < 2)
            return;

        int count = points.Length;
        // one column (top and bottom vertex) per point, and the first point again to close the loop
        vertices = new Vector3[(count + 1) * 2];
        uvs = new Vector2[(count + 1) * 2];
        triangles = new int[count * 6];

        bool clockwise = RugsUtilities.IsClockwise(ref points);
        float distance = 0;
        for (int i = 0; i <= count; i++) {
            Vector3 p = points[i % count];
            if (i > 0)
                distance += Vector3.Distance(points[i - 1], p);
            vertices[i * 2] = p;
            vertices[i * 2 + 1] = p + Vector3.down * depth;
            uvs[i * 2] = new Vector2(distance / textureLength, 1);
            uvs[i * 2 + 1] = new Vector2(distance / textureLength, 0);
        }

        int t = 0;
        for (int i = 0; i < count; i++) {
            int top = i * 2;
            int bottom = top + 1;
            int nextTop = top + 2;
            int nextBottom = top + 3;
            // wind each quad so that it faces away from the poly
            int second = clockwise ? bottom : nextTop;
            int third = clockwise ? nextTop : bottom;
            triangles[t++] = top;
            triangles[t++] = second;
            triangles[t++] = third;
            triangles[t++] = nextTop;
            triangles[t++] = clockwise ? bottom : nextBottom;
            triangles[t++] = clockwise ? nextBottom : bottom;
        }

        if (meshFilter == null)
            meshFilter = GetComponent<MeshFilter>();

        Mesh mesh = meshFilter.mesh;
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uvs;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }
}
