/*
 * Triangulates a flat polygon given as a 3D outline, optional holes and optional Steiner points,
 * and fills a Unity mesh with the result. It projects every point onto the axis plane that the
 * outline's Newell normal faces most and does all of the geometry there in doubles. Build first
 * makes the outline counter-clockwise and drops holes that are too small or whose rightmost point
 * lies outside it. It then joins the remaining holes into the outline by cuts, ear-clips that
 * single ring, splits triangles at each Steiner point, applies Delaunay edge flips, and writes the
 * triangles back in the outline's own winding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// turns a flat polygon (outline, holes, Steiner points) into a mesh, facing the way the outline winds
public static class Poly2Mesh
{
    public class Polygon
    {
        /// <summary>
        /// The outline, which needs at least three points; neighbouring points that land on the
        /// same projected spot count as one.
        /// </summary>
        public Vector3[] outside;
        /// <summary>
        /// Each hole needs at least three points, a non-zero area and its rightmost point inside
        /// the outline, or it is left out; a null array or null entry is allowed.
        /// </summary>
        public Vector3[][] holes;
        /// <summary>
        /// These are inserted after ear clipping; one that lands outside every triangle, or on an
        /// existing corner, is dropped.
        /// </summary>
        public Vector3[] steinerPoints;
        public Vector2[] outsideUVs;
        public Vector2[][] holesUVs;
        public Vector2[] steinerUVs;
    }

    // Fills mesh (made if null) with the polygon's vertices and triangles; an outline of fewer than
    // three points, or of no area, leaves it empty.
    public static void CreateMesh( Polygon polygon, ref Mesh mesh )
    {
        // Clear runs before the early returns, so a reused mesh never keeps its old geometry when
        // the polygon is rejected.
        if (mesh == null)
        {
            mesh = new Mesh();
        }
        mesh.Clear();

        if (polygon == null || polygon.outside == null || polygon.outside.Length < 3)
        {
            return;
        }

        // The Triangulation holds per-call state in its lists, so each call needs a new one.
        Triangulation triangulation = new Triangulation();
        if (!triangulation.Build( polygon ))
        {
            return;
        }

        // The vertices keep their full 3D positions, only the triangulation works in 2D; points
        // dropped from a ring as repeats stay in this array but no triangle uses them.
        mesh.vertices = triangulation.vertices.ToArray();
        mesh.triangles = triangulation.triangles.ToArray();
        // The normals follow the triangle winding, which Build matches to the outline's winding.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    private class Triangulation
    {
        /// <summary>
        /// vertices, px and py are parallel lists that share one index per vertex; only
        /// RemoveVerticesFrom shrinks them, and only from the tail.
        /// </summary>
        public readonly List<Vector3> vertices = new List<Vector3>();
        public readonly List<int> triangles = new List<int>();

        // the vertices projected onto the polygon's plane
        private readonly List<double> px = new List<double>();
        /// <summary>
        /// The two coordinates kept after dropping one axis, set by AddVertex from dropAxis.
        /// </summary>
        private readonly List<double> py = new List<double>();

        // triangles while working: three vertex indices each, counter-clockwise in the projection
        private readonly List<int> work = new List<int>();

        /// <summary>
        /// 0 keeps (z, y), 1 keeps (x, z), 2 keeps (x, y); this must be set before the first
        /// AddVertex.
        /// </summary>
        private int dropAxis;
        /// <summary>
        /// The tolerance for twice-areas and similar products, relative to the squared size of the
        /// outline's bounding box.
        /// </summary>
        private double epsilon;

        public bool Build( Polygon polygon )
        {
            // A zero normal means the outline has no area in any axis plane, for example when all
            // of its points lie on one line.
            Vector3 normal = NewellNormal( polygon.outside );
            float ax = Mathf.Abs( normal.x ), ay = Mathf.Abs( normal.y ), az = Mathf.Abs( normal.z );
            if (ax + ay + az <= 0f)
            {
                return false;
            }
            // The largest normal component picks the axis to drop, with ties going to y first and
            // then z: a normal of (0, 5, 0) drops y and projects onto XZ.
            dropAxis = ay >= ax && ay >= az ? 1 : (az >= ax ? 2 : 0);

            // the outline
            List<int> outer = AddRing( polygon.outside );
            // At this point px and py hold only the outline, so the box and the tolerance depend
            // only on it.
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < px.Count; i++)
            {
                minX = Math.Min( minX, px[ i ] );
                maxX = Math.Max( maxX, px[ i ] );
                minY = Math.Min( minY, py[ i ] );
                maxY = Math.Max( maxY, py[ i ] );
            }
            double size = Math.Max( maxX - minX, maxY - minY );
            // An outline 10 units across gives epsilon = 100 * 1e-12 = 1e-10.
            epsilon = size * size * 1e-12;

            // SignedArea is positive for counter-clockwise rings; the unit square (0,0), (1,0),
            // (1,1), (0,1) gives +1.
            double outerArea = SignedArea( outer );
            if (outer.Count < 3 || Math.Abs( outerArea ) <= epsilon)
            {
                return false;
            }
            // The original winding is remembered so that the output triangles can be turned back
            // to it.
            bool outlineCounterClockwise = outerArea > 0;
            if (!outlineCounterClockwise)
            {
                outer.Reverse();
            }

            // the holes, clockwise, rightmost first
            List<List<int>> holeRings = new List<List<int>>();
            if (polygon.holes != null)
            {
                for (int h = 0; h < polygon.holes.Length; h++)
                {
                    Vector3[] hole = polygon.holes[ h ];
                    if (hole == null || hole.Length < 3)
                    {
                        continue;
                    }
                    // The vertex count before the hole is added, so that a rejected hole can be
                    // rolled back.
                    int firstVertex = vertices.Count;
                    List<int> ring = AddRing( hole );
                    double area = SignedArea( ring );
                    // Only the hole's rightmost point is tested against the outline.
                    if (ring.Count < 3 || Math.Abs( area ) <= epsilon || !IsInside( outer, ring[ RightmostIndex( ring ) ] ))
                    {
                        // Removing the hole's vertices keeps the three lists aligned and keeps
                        // unused points out of the mesh.
                        RemoveVerticesFrom( firstVertex );
                        continue;
                    }
                    // Holes must run clockwise, against the outline, so that the spliced ring
                    // still encloses only the filled area.
                    if (area > 0)
                    {
                        ring.Reverse();
                    }
                    holeRings.Add( ring );
                }
            }
            // The sort is descending by the x of each hole's rightmost vertex, and BridgeHole
            // looks rightward from that vertex, so later holes join a ring that already includes
            // the earlier ones.
            holeRings.Sort( ( a, b ) => px[ b[ RightmostIndex( b ) ] ].CompareTo( px[ a[ RightmostIndex( a ) ] ] ) );
            for (int h = 0; h < holeRings.Count; h++)
            {
                BridgeHole( outer, holeRings[ h ] );
            }

            // This fills work with counter-clockwise triangles over the merged ring.
            EarClip( outer );

            if (polygon.steinerPoints != null)
            {
                for (int i = 0; i < polygon.steinerPoints.Length; i++)
                {
                    InsertSteinerPoint( polygon.steinerPoints[ i ] );
                }
            }

            FlipToDelaunay();

            // The result can be empty when every corner was cut as degenerate.
            if (work.Count == 0)
            {
                return false;
            }

            // back to the outline's own winding
            for (int t = 0; t < work.Count; t += 3)
            {
                // work is counter-clockwise in the projection; for a clockwise outline the last
                // two corners swap, so (0, 1, 2) is written as (0, 2, 1).
                triangles.Add( work[ t ] );
                if (outlineCounterClockwise)
                {
                    triangles.Add( work[ t + 1 ] );
                    triangles.Add( work[ t + 2 ] );
                }
                else
                {
                    triangles.Add( work[ t + 2 ] );
                    triangles.Add( work[ t + 1 ] );
                }
            }
            return true;
        }

        #region vertices and rings

        /// <summary>
        /// The sums run over every edge, including the one from the last point back to the first.
        /// The vector's length is twice the polygon's area, and it points along the side from which
        /// the outline looks counter-clockwise.
        /// </summary>
        private static Vector3 NewellNormal( Vector3[] points )
        {
            Vector3 n = Vector3.zero;
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 a = points[ i ];
                Vector3 b = points[ (i + 1) % points.Length ];
                n.x += (a.y - b.y) * (a.z + b.z);
                n.y += (a.z - b.z) * (a.x + b.x);
                n.z += (a.x - b.x) * (a.y + b.y);
            }
            return n;
        }

        /// <summary>
        /// Every vertex gets its projected coordinates at the same index, so an index into vertices
        /// also works in px and py.
        /// </summary>
        private int AddVertex( Vector3 v )
        {
            vertices.Add( v );
            switch (dropAxis)
            {
                case 0:
                    px.Add( v.z );
                    py.Add( v.y );
                    break;
                case 1:
                    px.Add( v.x );
                    py.Add( v.z );
                    break;
                default:
                    px.Add( v.x );
                    py.Add( v.y );
                    break;
            }
            return vertices.Count - 1;
        }

        /// <summary>
        /// This removes everything from first to the end, so it is only right for the most recently
        /// added vertices.
        /// </summary>
        private void RemoveVerticesFrom( int first )
        {
            int count = vertices.Count - first;
            vertices.RemoveRange( first, count );
            px.RemoveRange( first, count );
            py.RemoveRange( first, count );
        }

        // Adds the points as vertices and answers the ring of their indices, without repeated neighbours.
        private List<int> AddRing( Vector3[] points )
        {
            List<int> ring = new List<int>( points.Length );
            for (int i = 0; i < points.Length; i++)
            {
                int index = AddVertex( points[ i ] );
                // Repeats are judged on projected coordinates, so two points that differ only
                // along the dropped axis count as one. The repeated point is still added as a
                // vertex but not to the ring.
                if (ring.Count == 0 || !SamePlace( ring[ ring.Count - 1 ], index ))
                {
                    ring.Add( index );
                }
            }
            // This removes a closing copy of the first point: a square given as five points, with
            // the last equal to the first, becomes a ring of four.
            while (ring.Count > 1 && SamePlace( ring[ 0 ], ring[ ring.Count - 1 ] ))
            {
                ring.RemoveAt( ring.Count - 1 );
            }
            return ring;
        }

        /// <summary>
        /// This compares exactly, with no tolerance.
        /// </summary>
        private bool SamePlace( int a, int b )
        {
            return px[ a ] == px[ b ] && py[ a ] == py[ b ];
        }

        private double SignedArea( List<int> ring )
        {
            double sum = 0;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                sum += (px[ ring[ j ] ] - px[ ring[ i ] ]) * (py[ ring[ j ] ] + py[ ring[ i ] ]);
            }
            return sum * 0.5;
        }

        /// <summary>
        /// This returns a position in the ring, not a vertex index; on a tie the first one wins.
        /// </summary>
        private int RightmostIndex( List<int> ring )
        {
            int best = 0;
            for (int i = 1; i < ring.Count; i++)
            {
                if (px[ ring[ i ] ] > px[ ring[ best ] ])
                {
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// This counts crossings of a ray from the vertex towards +x, using the even-odd rule; a
        /// point lying exactly on an edge may come out either way.
        /// </summary>
        private bool IsInside( List<int> ring, int vertex )
        {
            double x = px[ vertex ], y = py[ vertex ];
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                double xi = px[ ring[ i ] ], yi = py[ ring[ i ] ], xj = px[ ring[ j ] ], yj = py[ ring[ j ] ];
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        // twice the signed area of the triangle a, b, c: positive when counter-clockwise
        private double Area( int a, int b, int c )
        {
            return (px[ b ] - px[ a ]) * (py[ c ] - py[ a ]) - (py[ b ] - py[ a ]) * (px[ c ] - px[ a ]);
        }

        private double Area( double ax, double ay, double bx, double by, double cx, double cy )
        {
            return (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
        }

        #endregion

        #region holes

        // Joins a clockwise hole into the counter-clockwise ring by a two-way cut from the hole's rightmost
        // vertex to a ring vertex it can see, so that the ring goes round the hole as part of its outline.
        private void BridgeHole( List<int> ring, List<int> hole )
        {
            // m is the hole's rightmost vertex; the cut starts there.
            int holeStart = RightmostIndex( hole );
            int m = hole[ holeStart ];
            double mx = px[ m ], my = py[ m ];

            // the nearest ring edge to the right of m along the horizontal line through it
            double hitX = double.MaxValue;
            int hitEdge = -1;
            for (int i = 0; i < ring.Count; i++)
            {
                int a = ring[ i ], b = ring[ (i + 1) % ring.Count ];
                double ay = py[ a ], by = py[ b ];
                // Only edges that span my and run upward count; in a counter-clockwise ring these
                // face the interior from the right. Horizontal edges are skipped.
                if (ay > my || by < my || ay == by)
                {
                    continue;
                }
                // This is where the edge crosses the line y = my.
                double x = px[ a ] + (my - ay) * (px[ b ] - px[ a ]) / (by - ay);
                if (x >= mx && x < hitX)
                {
                    hitX = x;
                    hitEdge = i;
                }
            }
            // When no ring edge lies to the right, the hole is not joined.
            if (hitEdge == -1)
            {
                return;
            }

            int ea = hitEdge, eb = (hitEdge + 1) % ring.Count;
            int candidate;
            // If the line meets a ring vertex exactly, that vertex is visible from m and becomes
            // the cut's end.
            if (px[ ring[ ea ] ] == hitX && py[ ring[ ea ] ] == my)
            {
                candidate = ea;
            }
            else if (px[ ring[ eb ] ] == hitX && py[ ring[ eb ] ] == my)
            {
                candidate = eb;
            }
            else
            {
                candidate = px[ ring[ ea ] ] > px[ ring[ eb ] ] ? ea : eb;

                // a ring vertex inside the triangle m, hit point, candidate would block the view:
                // take the one nearest in angle to the horizontal line instead
                int c = ring[ candidate ];
                double cx = px[ c ], cy = py[ c ];
                double bestTan = double.MaxValue;
                double bestDist = double.MaxValue;
                // upper sets the corner order so that the triangle passed to PointInTriangle is
                // counter-clockwise either way.
                bool upper = cy > my;
                for (int i = 0; i < ring.Count; i++)
                {
                    int r = ring[ i ];
                    double rx = px[ r ], ry = py[ r ];
                    // This skips the candidate itself, its copies at the same place, and any
                    // vertex left of m.
                    if (i == candidate || (rx == cx && ry == cy) || rx < mx)
                    {
                        continue;
                    }
                    bool inTriangle = upper
                        ? PointInTriangle( mx, my, hitX, my, cx, cy, rx, ry )
                        : PointInTriangle( mx, my, cx, cy, hitX, my, rx, ry );
                    if (!inTriangle)
                    {
                        continue;
                    }
                    // The Max keeps the division finite when rx equals mx.
                    double tan = Math.Abs( ry - my ) / Math.Max( rx - mx, 1e-300 );
                    double dist = (rx - mx) * (rx - mx) + (ry - my) * (ry - my);
                    // Among the blocking vertices, the smallest angle wins, then the shortest
                    // distance. LocallyInside makes sure the cut leaves that corner into the
                    // interior.
                    if ((tan < bestTan || (tan == bestTan && dist < bestDist)) && LocallyInside( ring, i, mx, my ))
                    {
                        bestTan = tan;
                        bestDist = dist;
                        candidate = i;
                    }
                }
            }

            // the same vertex may sit in the ring twice (after an earlier bridge): use the copy whose corner looks at m
            int chosen = ring[ candidate ];
            // The loop runs only while the current candidate's corner does not face m.
            for (int i = 0; i < ring.Count && !LocallyInside( ring, candidate, mx, my ); i++)
            {
                if (i != candidate && SamePlace( ring[ i ], chosen ) && LocallyInside( ring, i, mx, my ))
                {
                    candidate = i;
                }
            }

            // Example: ring ... R ..., hole [h0, h1, h2] with holeStart 1 gives ... R h1 h2 h0 h1
            // R ..., which is the hole plus its starting vertex again plus R again, hence
            // hole.Count + 2.
            List<int> insert = new List<int>( hole.Count + 2 );
            for (int i = 0; i <= hole.Count; i++)
            {
                insert.Add( hole[ (holeStart + i) % hole.Count ] );
            }
            insert.Add( ring[ candidate ] );
            ring.InsertRange( candidate + 1, insert );
        }

        // whether (x, y) is inside the ring's corner at position i (counter-clockwise ring)
        private bool LocallyInside( List<int> ring, int i, double x, double y )
        {
            // For a convex corner (twice-area >= 0) the point must be left of both edges; for a
            // reflex corner, left of either one is enough.
            int prev = ring[ (i + ring.Count - 1) % ring.Count ];
            int here = ring[ i ];
            int next = ring[ (i + 1) % ring.Count ];
            double toNext = Area( px[ here ], py[ here ], px[ next ], py[ next ], x, y );
            double fromPrev = Area( px[ prev ], py[ prev ], px[ here ], py[ here ], x, y );
            if (Area( prev, here, next ) >= 0)
            {
                return toNext >= 0 && fromPrev >= 0;
            }
            return toNext >= 0 || fromPrev >= 0;
        }

        /// <summary>
        /// The triangle must be counter-clockwise; the -epsilon margin makes points on an edge or
        /// corner count as inside.
        /// </summary>
        private bool PointInTriangle( double ax, double ay, double bx, double by, double cx, double cy, double x, double y )
        {
            return Area( ax, ay, bx, by, x, y ) >= -epsilon
                && Area( bx, by, cx, cy, x, y ) >= -epsilon
                && Area( cx, cy, ax, ay, x, y ) >= -epsilon;
        }

        #endregion

        #region ear clipping

        /// <summary>
        /// prev and next form a circular doubly linked list over ring positions, and count is how
        /// many nodes remain. A vertex that appears twice in the ring (from a cut) is two separate
        /// nodes here.
        /// </summary>
        private void EarClip( List<int> ring )
        {
            int count = ring.Count;
            if (count < 3)
            {
                return;
            }
            int[] prev = new int[ count ];
            int[] next = new int[ count ];
            for (int i = 0; i < count; i++)
            {
                prev[ i ] = (i + count - 1) % count;
                next[ i ] = (i + 1) % count;
            }

            int node = 0;
            // This counts corners tried since the last cut; more than count tries means a full lap
            // without finding an ear.
            int sinceLastCut = 0;
            while (count > 3)
            {
                int p = prev[ node ], n = next[ node ];
                double area = Area( ring[ p ], ring[ node ], ring[ n ] );
                bool cut = false;

                if (Math.Abs( area ) <= epsilon)
                {
                    // a point on a straight line or the tip of a zero-width spike adds nothing
                    cut = true;
                }
                else if (area > epsilon && IsEar( ring, next, p, node, n ))
                {
                    // The ear is counter-clockwise by more than epsilon, so its triangle goes
                    // straight into work.
                    AddWorkTriangle( ring[ p ], ring[ node ], ring[ n ] );
                    cut = true;
                }
                else if (++sinceLastCut > count)
                {
                    // no ear left (the outline crosses itself): cut the best corner there is, so that it ends
                    node = BestCorner( ring, prev, next, node, count );
                    p = prev[ node ];
                    n = next[ node ];
                    // A corner that is not counter-clockwise is unlinked without producing a
                    // triangle.
                    if (Area( ring[ p ], ring[ node ], ring[ n ] ) > epsilon)
                    {
                        AddWorkTriangle( ring[ p ], ring[ node ], ring[ n ] );
                    }
                    cut = true;
                }

                if (cut)
                {
                    // Unlinking the node and continuing from p makes p's corner, whose neighbour
                    // has changed, the next one tested.
                    next[ p ] = n;
                    prev[ n ] = p;
                    count--;
                    sinceLastCut = 0;
                    node = p;
                }
                else
                {
                    node = n;
                }
            }

            // Three nodes remain, and the last triangle is kept only if it is counter-clockwise by
            // more than epsilon.
            int last = next[ node ];
            if (Area( ring[ prev[ node ] ], ring[ node ], ring[ last ] ) > epsilon)
            {
                AddWorkTriangle( ring[ prev[ node ] ], ring[ node ], ring[ last ] );
            }
        }

        /// <summary>
        /// Only nodes outside the triangle are checked, from next[n] round to p. A bounding-box
        /// test rejects far points cheaply, and points at a triangle corner's position (copies left
        /// by cuts) are ignored.
        /// </summary>
        private bool IsEar( List<int> ring, int[] next, int p, int node, int n )
        {
            int a = ring[ p ], b = ring[ node ], c = ring[ n ];
            double ax = px[ a ], ay = py[ a ], bx = px[ b ], by = py[ b ], cx = px[ c ], cy = py[ c ];
            double lowX = Math.Min( ax, Math.Min( bx, cx ) ), highX = Math.Max( ax, Math.Max( bx, cx ) );
            double lowY = Math.Min( ay, Math.Min( by, cy ) ), highY = Math.Max( ay, Math.Max( by, cy ) );

            for (int r = next[ n ]; r != p; r = next[ r ])
            {
                int v = ring[ r ];
                double x = px[ v ], y = py[ v ];
                if (x < lowX || x > highX || y < lowY || y > highY)
                {
                    continue;
                }
                if ((x == ax && y == ay) || (x == bx && y == by) || (x == cx && y == cy))
                {
                    continue;
                }
                if (PointInTriangle( ax, ay, bx, by, cx, cy, x, y ))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This visits count nodes from start; the largest twice-area may be negative when every
        /// corner is reflex.
        /// </summary>
        private int BestCorner( List<int> ring, int[] prev, int[] next, int start, int count )
        {
            int best = start;
            double bestArea = double.MinValue;
            int node = start;
            for (int i = 0; i < count; i++)
            {
                double area = Area( ring[ prev[ node ] ], ring[ node ], ring[ next[ node ] ] );
                if (area > bestArea)
                {
                    bestArea = area;
                    best = node;
                }
                node = next[ node ];
            }
            return best;
        }

        private void AddWorkTriangle( int a, int b, int c )
        {
            work.Add( a );
            work.Add( b );
            work.Add( c );
        }

        #endregion

        #region Steiner points and flipping

        // Splits the triangle the point falls in into three (or, on an edge, the two triangles beside it into two each).
        private void InsertSteinerPoint( Vector3 point )
        {
            // The point is added as a vertex first so that its index s exists, and it is removed
            // again below if it fits nowhere.
            int s = AddVertex( point );
            double x = px[ s ], y = py[ s ];
            for (int t = 0; t < work.Count; t += 3)
            {
                int a = work[ t ], b = work[ t + 1 ], c = work[ t + 2 ];
                // These are twice the areas of the sub-triangles opposite each corner; for a
                // counter-clockwise triangle they are all >= -epsilon only when the point is
                // inside.
                double wa = Area( px[ b ], py[ b ], px[ c ], py[ c ], x, y );
                double wb = Area( px[ c ], py[ c ], px[ a ], py[ a ], x, y );
                double wc = Area( px[ a ], py[ a ], px[ b ], py[ b ], x, y );
                if (wa < -epsilon || wb < -epsilon || wc < -epsilon)
                {
                    continue;
                }
                // Two near-zero weights mean the point sits on a corner; the break then leads to
                // its removal.
                int onEdges = (wa <= epsilon ? 1 : 0) + (wb <= epsilon ? 1 : 0) + (wc <= epsilon ? 1 : 0);
                if (onEdges >= 2)
                {
                    break; // on a corner: nothing to add
                }
                if (onEdges == 0)
                {
                    // Slot t is reused: (a, b, c) becomes (a, b, s), (b, c, s) and (c, a, s), all
                    // counter-clockwise.
                    work[ t + 2 ] = s;
                    AddWorkTriangle( b, c, s );
                    AddWorkTriangle( c, a, s );
                    return;
                }

                // on the edge opposite the corner whose weight is nought
                int e0, e1, opposite;
                if (wa <= epsilon) { e0 = b; e1 = c; opposite = a; }
                else if (wb <= epsilon) { e0 = c; e1 = a; opposite = b; }
                else { e0 = a; e1 = b; opposite = c; }

                // The triangle with the edge e0 -> e1 becomes (opposite, e0, s) and (s, e1,
                // opposite).
                SetWorkTriangle( t, opposite, e0, s );
                AddWorkTriangle( s, e1, opposite );
                // The neighbour holds the same edge in the reverse direction; on the outline there
                // is none, and only this side is split.
                int other = FindTriangleWithEdge( e1, e0 );
                if (other != -1)
                {
                    int far = ThirdCorner( other, e1, e0 );
                    SetWorkTriangle( other, far, e1, s );
                    AddWorkTriangle( s, e0, far );
                }
                return;
            }
            RemoveVerticesFrom( s ); // outside the polygon or in a hole
        }

        /// <summary>
        /// Here t is an offset into work, a multiple of three, not a triangle number.
        /// </summary>
        private void SetWorkTriangle( int t, int a, int b, int c )
        {
            work[ t ] = a;
            work[ t + 1 ] = b;
            work[ t + 2 ] = c;
        }

        // the triangle holding the directed edge a -> b, or -1
        private int FindTriangleWithEdge( int a, int b )
        {
            // This returns the offset of the first triangle holding the directed edge.
            for (int t = 0; t < work.Count; t += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    if (work[ t + k ] == a && work[ t + (k + 1) % 3 ] == b)
                    {
                        return t;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// If all three corners match a or b, the first corner is returned.
        /// </summary>
        private int ThirdCorner( int t, int a, int b )
        {
            for (int k = 0; k < 3; k++)
            {
                int v = work[ t + k ];
                if (v != a && v != b)
                {
                    return v;
                }
            }
            return work[ t ];
        }

        // Lawson's flips: an inside edge whose far corner lies within the circle through a triangle is swapped
        // for the other diagonal of the pair, and the pair's outer edges are looked at again, until no edge needs it.
        // Edges on the outline have one triangle only and stay.
        private void FlipToDelaunay()
        {
            int triangleCount = work.Count / 3;
            if (triangleCount < 2)
            {
                return;
            }
            // The dictionary maps each directed edge key to its triangle number. An inside edge
            // appears once in each direction, one for each of its triangles.
            Dictionary<long, int> edgeOwner = new Dictionary<long, int>( triangleCount * 3 );
            Stack<long> toCheck = new Stack<long>( triangleCount * 3 );
            for (int t = 0; t < triangleCount; t++)
            {
                for (int k = 0; k < 3; k++)
                {
                    long key = EdgeKey( work[ t * 3 + k ], work[ t * 3 + (k + 1) % 3 ] );
                    // If a directed edge appears in two triangles, the later one owns it.
                    edgeOwner[ key ] = t;
                    toCheck.Push( key );
                }
            }

            // Ten triangles allow 64 * 10 + 1024 = 1664 flips.
            int flipsLeft = 64 * triangleCount + 1024; // rounding could otherwise keep a pair flipping
            while (toCheck.Count > 0 && flipsLeft > 0)
            {
                long key = toCheck.Pop();
                // The key is decoded with the same vertices.Count as EdgeKey, which stays fixed
                // while flipping.
                int a = (int)(key / vertices.Count), b = (int)(key % vertices.Count);
                int t, u;
                // A key is stale once its edge was removed or its triangle rewritten by an earlier
                // flip.
                if (!edgeOwner.TryGetValue( key, out t ) || !HasEdge( t, a, b ))
                {
                    continue;
                }
                if (!edgeOwner.TryGetValue( EdgeKey( b, a ), out u ) || u == t || !HasEdge( u, b, a ))
                {
                    continue;
                }
                int c = ThirdCorner( t * 3, a, b );
                int d = ThirdCorner( u * 3, b, a );
                if (c == d)
                {
                    continue;
                }
                // the pair a, d, b, c must be convex for the other diagonal to lie inside it
                if (Area( a, d, c ) <= epsilon || Area( d, b, c ) <= epsilon || !InCircleClearly( a, b, c, d ))
                {
                    continue;
                }

                // The area checks above make both new triangles counter-clockwise; this also turns
                // triangle numbers into offsets.
                SetWorkTriangle( t * 3, a, d, c );
                SetWorkTriangle( u * 3, d, b, c );
                // The old diagonal no longer exists in either direction.
                edgeOwner.Remove( key );
                edgeOwner.Remove( EdgeKey( b, a ) );
                edgeOwner[ EdgeKey( a, d ) ] = t;
                edgeOwner[ EdgeKey( d, c ) ] = t;
                edgeOwner[ EdgeKey( c, a ) ] = t;
                edgeOwner[ EdgeKey( d, b ) ] = u;
                edgeOwner[ EdgeKey( b, c ) ] = u;
                edgeOwner[ EdgeKey( c, d ) ] = u;
                // These four are the pair's outer edges, queued so their own neighbours are tested
                // against the new triangles.
                toCheck.Push( EdgeKey( a, d ) );
                toCheck.Push( EdgeKey( d, b ) );
                toCheck.Push( EdgeKey( b, c ) );
                toCheck.Push( EdgeKey( c, a ) );
                flipsLeft--;
            }
        }

        /// <summary>
        /// Here t is a triangle number, not an offset.
        /// </summary>
        private bool HasEdge( int t, int a, int b )
        {
            for (int k = 0; k < 3; k++)
            {
                if (work[ t * 3 + k ] == a && work[ t * 3 + (k + 1) % 3 ] == b)
                {
                    return true;
                }
            }
            return false;
        }

        // one number per directed edge; small and spread out, so that it hashes well
        private long EdgeKey( int a, int b )
        {
            // The key is unique while a and b are below vertices.Count: with 10 vertices, edge 3
            // -> 7 gives 37, and 37 / 10 = 3, 37 % 10 = 7 decode it.
            return (long)a * vertices.Count + b;
        }

        // whether d lies inside the circle through the counter-clockwise triangle a, b, c, by more than rounding
        // (four points on one circle, as a grid of Steiner points gives, are left as they are)
        private bool InCircleClearly( int a, int b, int c, int d )
        {
            // This is the in-circle determinant with d moved to the origin; it is positive when d
            // lies inside the circle through the counter-clockwise triangle a, b, c.
            double adx = px[ a ] - px[ d ], ady = py[ a ] - py[ d ];
            double bdx = px[ b ] - px[ d ], bdy = py[ b ] - py[ d ];
            double cdx = px[ c ] - px[ d ], cdy = py[ c ] - py[ d ];
            double ad = adx * adx + ady * ady;
            double bd = bdx * bdx + bdy * bdy;
            double cd = cdx * cdx + cdy * cdy;
            double det = adx * (bdy * cd - bd * cdy) - ady * (bdx * cd - bd * cdx) + ad * (bdx * cdy - bdy * cdx);
            // The determinant grows with the fourth power of distance, as does scale squared, so
            // the threshold does not depend on the polygon's units.
            double scale = Math.Max( ad, Math.Max( bd, cd ) );
            return det > scale * scale * 1e-12;
        }

        #endregion
    }
}
