using UnityEngine;
using Rugs;
using Random = UnityEngine.Random;

// answers what the game asks about the table, in world positions
public class TableManager : MonoBehaviour {
    /// <summary>
    /// Cleared in OnDestroy only while it still points here, so destroying an older table leaves a
    /// newer one set.
    /// </summary>
    public static TableManager instance;

    // the poly on this table's object: a component that requires this one is added after it, so it is looked up
    // when first wanted
    private TablePoly _tablePoly;
    public TablePoly tablePoly {
        get {
            // Unity's == also treats a destroyed component as null, so it is then looked up again.
            if (_tablePoly == null)
                _tablePoly = GetComponent<TablePoly>();
            return _tablePoly;
        }
    }

    // a ball that left the table without a pocket is thrown back in from this far outside the nearest edge,
    // lands this far inside it, and the throw takes this long
    public float throwInNoneHoleExternalDistance = 30f;
    public float throwInNoneHoleInnerDistance = 20f;
    public float throwInNoneHoleTime = 2f;

    // the raised rim laid round a hole made with createBerm
    public GameObject bermPrefab;

    // the table's extent in world x and z, worked out from its outline when first wanted and again whenever
    // the outline is replaced
    public float minXBound { get { UpdateBounds(); return _minXBound; } }
    public float maxXBound { get { UpdateBounds(); return _maxXBound; } }
    public float minZBound { get { UpdateBounds(); return _minZBound; } }
    public float maxZBound { get { UpdateBounds(); return _maxZBound; } }
    private float _minXBound, _maxXBound, _minZBound, _maxZBound;
    private Vector3[] boundsOfPositions;

    private const float DEFAULT_HOLE_SIZE = 9f;
    private const float DEFAULT_EJECT_DISTANCE = 25f;
    private const float DEFAULT_EJECT_DURATION = 2f;
    private const int RANDOM_POINT_TRIES = 100;

    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        if (instance == this)
            instance = null;
    }

    private void UpdateBounds() {
        Vector3[] positions = tablePoly.positions;
        // Compared by reference, so bounds are recomputed only when positions is replaced by
        // another array, not when its points are edited in place.
        if (positions == boundsOfPositions)
            return;
        boundsOfPositions = positions;
        // An empty outline collapses the bounds onto the table's position.
        if (positions.Length == 0) {
            _minXBound = _maxXBound = tablePoly.transform.position.x;
            _minZBound = _maxZBound = tablePoly.transform.position.z;
            return;
        }
        // Seeded with the extremes so the first point sets both the minimum and the maximum.
        _minXBound = _minZBound = float.MaxValue;
        _maxXBound = _maxZBound = float.MinValue;
        for (int i = 0; i < positions.Length; i++) {
            // Points are taken to world space, so the box covers the table's position, rotation
            // and scale.
            Vector3 p = tablePoly.transform.TransformPoint(positions[i]);
            _minXBound = Mathf.Min(_minXBound, p.x);
            _maxXBound = Mathf.Max(_maxXBound, p.x);
            _minZBound = Mathf.Min(_minZBound, p.z);
            _maxZBound = Mathf.Max(_maxZBound, p.z);
        }
    }

    #region Height
    // the height of the table's surface
    public float GetTableY() {
        return tablePoly.transform.position.y;
    }

    // the height of the first floor met going straight down from (x, fromY, z): the table or another floor,
    // or, with includeScenery, any solid surface; the table's height where there is nothing below
    public float GetTableYAtXZ(float x, float z, float fromY = 1000f, bool includeScenery = false) {
        RaycastHit hit;
        // Triggers are ignored, and surfaces above fromY are never hit.
        if (Physics.Raycast(new Vector3(x, fromY, z), Vector3.down, out hit, float.PositiveInfinity,
            includeScenery ? SceneryMask() : FloorMask(), QueryTriggerInteraction.Ignore)) {
            return hit.point.y;
        }
        return GetTableY();
    }

    public static float InstanceGetTableYAtXZ(float x, float z, float fromY = 1000f) {
        // Zero when no table exists.
        if (instance == null)
            return 0f;
        return instance.GetTableYAtXZ(x, z, fromY);
    }

    // the height of the floor under a ball of this radius at this position
    public float GetDistanceToFloor(Vector3 position, float radius) {
        RaycastHit hit;
        // Gives the sphere's first contact, so on a slope or a step the height can come from
        // beside the centre. Without a hit it falls back to a ray from the ball's height.
        if (Physics.SphereCast(position, radius, Vector3.down, out hit, float.PositiveInfinity, FloorMask(), QueryTriggerInteraction.Ignore)) {
            return hit.point.y;
        }
        return GetTableYAtXZ(position.x, position.z, position.y);
    }

    private int FloorMask() {
        // The table's own layer plus both floor layers.
        return (1 << gameObject.layer) | (1 << KEY.LAYER_FLOOR) | (1 << KEY.LAYER_FLOOR_ONLY);
    }

    private int SceneryMask() {
        // Balls and holes are left out, so a ball under the point does not count as ground.
        return Physics.DefaultRaycastLayers & ~((1 << KEY.LAYER_BALL) | (1 << KEY.LAYER_HOLES));
    }
    #endregion

    #region Pockets
    public static int GetPocketCount() {
        // Zero when there is no table.
        if (instance == null || instance.tablePoly == null)
            return 0;
        return instance.tablePoly.holes.Count;
    }

    public TablePoly.TableHole GetPocket(int index) {
        // index must be below GetPocketCount(), or the list throws.
        return tablePoly.holes[index];
    }

    // the pocket whose marker (the object carrying its trigger) this is; null when it is no pocket's
    public TablePoly.TableHole GetPocket(GameObject marker) {
        for (int i = 0; i < tablePoly.holes.Count; i++) {
            if (tablePoly.holes[i].holeMarker == marker)
                return tablePoly.holes[i];
        }
        return null;
    }

    public int GetPocketIndex(TablePoly.TableHole pocket) {
        // -1 when the pocket is not on this table.
        return tablePoly.holes.IndexOf(pocket);
    }

    public GameObject GetPocketMarker(int index) {
        return tablePoly.holes[index].holeMarker;
    }

    public Vector3 GetHolePosition(int index) {
        return tablePoly.holes[index].GetGlobalPosition();
    }

    // the nearest pocket across the table (pockets left out of searches are skipped); null when there is none
    public TablePoly.TableHole GetClosestPocket(Vector3 position) {
        TablePoly.TableHole closest = null;
        float closestSqrDistance = float.MaxValue;
        for (int i = 0; i < tablePoly.holes.Count; i++) {
            TablePoly.TableHole hole = tablePoly.holes[i];
            if (hole.ignoreInSearches)
                continue;
            // Distance is in x and z only; on a tie the earlier pocket is kept.
            float sqrDistance = RugsUtilities.Vector3XZSqrDistance(position, hole.GetGlobalPosition());
            if (sqrDistance < closestSqrDistance) {
                closestSqrDistance = sqrDistance;
                closest = hole;
            }
        }
        return closest;
    }

    // Opens a pocket at this place on the table (in the table's space, on its surface). With mayFall the ground
    // falls away, the hole opening up from nothing to its size; with createBerm a raised rim is laid round it;
    // closeInXSeconds above zero closes it again after that time. Null when the place is off the table.
    public TablePoly.TableHole MakeHoleHere(Vector3 position, float size = DEFAULT_HOLE_SIZE, bool mayFall = true, bool createBerm = false, float closeInXSeconds = -1f) {
        return MakeHoleHere(position, size, DEFAULT_EJECT_DISTANCE, DEFAULT_EJECT_DURATION, null, mayFall, createBerm, closeInXSeconds);
    }

    // as above, and a ball respawning from this pocket is thrown ejectDistance out of it, in ejectDirection,
    // over ejectDuration seconds
    public TablePoly.TableHole MakeHoleHere(Vector3 position, float size, float ejectDistance, float ejectDuration, DirectionRange ejectDirection,
        bool mayFall = true, bool createBerm = false, float closeInXSeconds = -1f) {
        // Height is dropped, so the hole is placed in the table's plane.
        position.y = 0f;
        TablePoly.TableHole hole = tablePoly.AddHole(position, size, mayFall, false, closeInXSeconds, ejectDirection, ejectDuration, ejectDistance);
        // No berm when the hole could not be made or no prefab is set.
        if (hole != null && createBerm && bermPrefab != null) {
            GameObject berm = Instantiate(bermPrefab, hole.GetGlobalPosition(), Quaternion.identity);
            // Parented to the hole's marker so it goes with the pocket, and scaled by size so a
            // one-unit prefab spans the hole's size.
            berm.transform.parent = hole.holeMarker.transform;
            berm.transform.localScale = Vector3.one * size;
        }
        return hole;
    }
    #endregion

    #region Table area
    public bool IsOverTablePoly(Vector3 position, bool allowHoles = true) {
        return tablePoly.IsOverTablePoly(position, allowHoles);
    }

    // a random point on the table, clear of its holes, heightAboveTable above its surface
    public Vector3 GetRandomPointOnTable(float heightAboveTable = 0f, System.Random rng = null) {
        Vector3 point = Vector3.zero;
        // Rejection sampling over the bounding box. If the usable table covers a tenth of the box,
        // all 100 tries miss with a chance of 0.9^100, about 0.00003.
        for (int i = 0; i < RANDOM_POINT_TRIES; i++) {
            // With rng, the same seed gives the same points; UnityEngine.Random is used otherwise.
            float rx = rng != null ? (float)rng.NextDouble() : Random.value;
            float rz = rng != null ? (float)rng.NextDouble() : Random.value;
            point.x = Mathf.Lerp(minXBound, maxXBound, rx);
            point.z = Mathf.Lerp(minZBound, maxZBound, rz);
            if (IsOverTablePoly(point, false)) {
                point.y = GetTableY() + heightAboveTable;
                return point;
            }
        }
        // Fallback is the box centre, pulled at least one unit in from the edge and out of holes.
        point.x = (minXBound + maxXBound) * 0.5f;
        point.z = (minZBound + maxZBound) * 0.5f;
        point = GetNearestPointOnTable(point, false, -1f);
        point.y += heightAboveTable;
        return point;
    }

    // The point on the table's surface nearest to position: position itself when it is over the table, else the
    // nearest point of the table's edge. edgeOffset moves the edge point out from the table (below zero: in,
    // and a point over the table closer to the edge than that is moved in too). Without allowHoles a point
    // that falls in a hole is moved out of it.
    public Vector3 GetNearestPointOnTable(Vector3 position, bool allowHoles = true, float edgeOffset = 0f) {
        Vector3 result = position;
        Vector3 local = tablePoly.transform.InverseTransformPoint(position);
        Vector3 edge, outward;
        float sqrDistance;
        if (GetClosestEdgeLocal(local, true, out edge, out outward, out sqrDistance)) {
            bool onTable = IsOverTablePoly(position, true);
            // Compared squared to avoid a square root. An edgeOffset of -2 moves a point 1 unit
            // from the edge to 2 units in.
            if (!onTable || (edgeOffset < 0f && sqrDistance < edgeOffset * edgeOffset)) {
                result = tablePoly.transform.TransformPoint(edge + outward * edgeOffset);
            }
        }
        if (!allowHoles) {
            // Clearance is never under one unit and grows with an inward edgeOffset.
            result = MoveOutOfHoles(result, Mathf.Max(-edgeOffset, 1f));
        }
        // Height is always the table's, whatever position had.
        result.y = GetTableY();
        return result;
    }

    // where the line from origin to point first crosses the table's edge; the nearest point on the table
    // when it never does
    public Vector3 GetNearestPointOnTableToRay(Vector3 point, Vector3 origin) {
        Vector3 localPoint = tablePoly.transform.InverseTransformPoint(point);
        Vector3 localOrigin = tablePoly.transform.InverseTransformPoint(origin);
        float bestSqrDistance = float.MaxValue;
        Vector3 best = Vector3.zero;
        float rx = 0f, rz = 0f;
        // An edge needs at least two points. Outline and cut-out are both tried, and the crossing
        // nearer origin wins.
        if (tablePoly.positions.Length > 1 &&
            RugsUtilities.getClosestPointOnVectorPolyFromRay(ref tablePoly.positions, localOrigin.x, localOrigin.z, localPoint.x, localPoint.z, ref rx, ref rz)) {
            bestSqrDistance = RugsUtilities.DistanceSqr(localOrigin.x, localOrigin.z, rx, rz);
            best.Set(rx, 0f, rz);
        }
        if (tablePoly.cutOutPositions.Length > 1 &&
            RugsUtilities.getClosestPointOnVectorPolyFromRay(ref tablePoly.cutOutPositions, localOrigin.x, localOrigin.z, localPoint.x, localPoint.z, ref rx, ref rz) &&
            RugsUtilities.DistanceSqr(localOrigin.x, localOrigin.z, rx, rz) < bestSqrDistance) {
            bestSqrDistance = RugsUtilities.DistanceSqr(localOrigin.x, localOrigin.z, rx, rz);
            best.Set(rx, 0f, rz);
        }
        // Neither outline was crossed.
        if (bestSqrDistance == float.MaxValue)
            return GetNearestPointOnTable(point);

        Vector3 result = tablePoly.transform.TransformPoint(best);
        // Keeps point's height, unlike GetNearestPointOnTable.
        result.y = point.y;
        return result;
    }

    // keeps a walk target on the table, a little more than the ball's radius in from the edge
    public void ClampVectorToTable(ref Vector3 position, BallPerson ballPerson) {
        // The margin is 1.2 radii, so a ball of radius 5 is kept 6 units in.
        float margin = ballPerson.ballRadius * 1.2f;
        Vector3 local = tablePoly.transform.InverseTransformPoint(position);
        Vector3 edge, outward;
        float sqrDistance;
        if (!GetClosestEdgeLocal(local, true, out edge, out outward, out sqrDistance))
            return;
        // A target already over the table and at least margin from the edge is left alone.
        if (IsOverTablePoly(position, true) && sqrDistance >= margin * margin)
            return;
        // Subtracting outward moves into the table.
        Vector3 clamped = tablePoly.transform.TransformPoint(edge - outward * margin);
        clamped.y = position.y;
        position = clamped;
    }
    #endregion

    #region Table edge
    // the nearest point of the table's edge (its outline or its cut-out), at position's height; maxDistance
    // above zero limits the search, and position itself is given back when no edge is that near
    public Vector3 GetClostesteEdgePoint(Vector3 position, float maxDistance = 0f) {
        Vector3 local = tablePoly.transform.InverseTransformPoint(position);
        Vector3 edge, outward;
        float sqrDistance;
        if (!GetClosestEdgeLocal(local, true, out edge, out outward, out sqrDistance))
            return position;
        // A maxDistance of zero or below means no limit.
        if (maxDistance > 0f && sqrDistance > maxDistance * maxDistance)
            return position;
        Vector3 result = tablePoly.transform.TransformPoint(edge);
        result.y = position.y;
        return result;
    }

    public bool DoesLineIntersectTableBoundry(Vector3 from, Vector3 to) {
        Vector3 a = tablePoly.transform.InverseTransformPoint(from);
        Vector3 b = tablePoly.transform.InverseTransformPoint(to);
        // Tested in the table's space, in x and z only.
        if (RugsUtilities.DoesLineIntercectVectorPoly(ref tablePoly.positions, a.x, a.z, b.x, b.z))
            return true;
        return tablePoly.cutOutPositions.Length > 1 &&
            RugsUtilities.DoesLineIntercectVectorPoly(ref tablePoly.cutOutPositions, a.x, a.z, b.x, b.z);
    }

    // where a ball that left the table near position without a pocket is thrown back in from:
    // externalDistance outside the table's outline, off its nearest edge, at the table's height
    public Vector3 GetThrowInFromPosition(Vector3 position, float externalDistance) {
        Vector3 local = tablePoly.transform.InverseTransformPoint(position);
        Vector3 edge, outward;
        float sqrDistance;
        // The cut-out is left out, so balls are always thrown in from beyond the outer outline.
        if (!GetClosestEdgeLocal(local, false, out edge, out outward, out sqrDistance))
            return position;
        Vector3 result = tablePoly.transform.TransformPoint(edge + outward * externalDistance);
        result.y = GetTableY();
        return result;
    }

    // The nearest point of the table's edge to a point in the table's space, the edge's outward normal there
    // (pointing off the table) and the squared distance to it, in x and z. At a corner the outward direction
    // is offset one unit from both edges that meet there. False when the table has no outline.
    private bool GetClosestEdgeLocal(Vector3 local, bool includeCutOut, out Vector3 edge, out Vector3 outward, out float sqrDistance) {
        edge = Vector3.zero;
        outward = Vector3.zero;
        sqrDistance = float.MaxValue;
        Vector3[] poly = null;
        int index = 0;

        if (tablePoly.positions.Length > 1)
            ClosestOnPoly(ref tablePoly.positions, local, ref edge, ref sqrDistance, ref poly, ref index);
        if (includeCutOut && tablePoly.cutOutPositions.Length > 1)
            ClosestOnPoly(ref tablePoly.cutOutPositions, local, ref edge, ref sqrDistance, ref poly, ref index);
        if (poly == null)
            return false;

        // Wraps, so the last vertex's edge closes back to the first.
        int next = (index + 1) % poly.Length;
        outward = OutwardNormal(poly[index], poly[next], local - edge);
        Vector3 other = outward;
        // Within 0.01 units of a vertex the point counts as on a corner, and the neighbouring
        // edge's normal is taken too.
        if (RugsUtilities.DistanceSqr(edge.x, edge.z, poly[index].x, poly[index].z) < 0.0001f)
            other = OutwardNormal(poly[(index + poly.Length - 1) % poly.Length], poly[index], local - edge);
        else if (RugsUtilities.DistanceSqr(edge.x, edge.z, poly[next].x, poly[next].z) < 0.0001f)
            other = OutwardNormal(poly[next], poly[(next + 1) % poly.Length], local - edge);
        // Blends the two edge normals at a corner. Dividing their sum by 1 + cos of the angle
        // between them gives a vector one unit along each normal, so an offset of d along it stays
        // d from both edges. At a right-angle corner the dot is 0 and the length is √2. Off a
        // corner both normals are equal and the result is the normal itself. A near hairpin (meet
        // of 0.01 or less) is left unblended to avoid a huge vector.
        float meet = 1f + Vector3.Dot(outward, other);
        if (meet > 0.01f)
            outward = (outward + other) / meet;
        return true;
    }

    // the unit normal of the edge from a to b that leads off the table
    private Vector3 OutwardNormal(Vector3 a, Vector3 b, Vector3 fallback) {
        // Turns the edge a quarter turn in x and z. A zero-length edge falls back to the direction
        // from the edge point to the query point, and then to +x.
        Vector3 normal = new Vector3(b.z - a.z, 0f, a.x - b.x);
        if (normal.sqrMagnitude < 0.0001f) {
            normal = fallback;
            normal.y = 0f;
            if (normal.sqrMagnitude < 0.0001f)
                normal = Vector3.right;
        }
        normal.Normalize();
        Vector3 middle = (a + b) * 0.5f;
        middle.y = 0f;
        // Probes 0.05 units off the middle of the edge to tell which side is the table; for the
        // cut-out, off the table means into it.
        bool leadsOntoTable = IsOverTablePoly(tablePoly.transform.TransformPoint(middle + normal * 0.05f), true);
        return leadsOntoTable ? -normal : normal;
    }

    private static void ClosestOnPoly(ref Vector3[] poly, Vector3 local, ref Vector3 edge, ref float sqrDistance, ref Vector3[] hitPoly, ref int hitIndex) {
        float nx = 0f, nz = 0f;
        int index = RugsUtilities.getClosestPointIndexOnVectorPoly(ref poly, local.x, local.z, ref nx, ref nz, true);
        float sqr = RugsUtilities.DistanceSqr(local.x, local.z, nx, nz);
        // Strict <, so on a tie the outline, which is checked first, wins over the cut-out.
        if (sqr < sqrDistance) {
            sqrDistance = sqr;
            edge.Set(nx, 0f, nz);
            hitPoly = poly;
            hitIndex = index;
        }
    }

    // moves a point that lies in one of the table's holes out past the hole's rim by clearance
    private Vector3 MoveOutOfHoles(Vector3 position, float clearance) {
        for (int i = 0; i < tablePoly.holes.Count; i++) {
            TablePoly.TableHole hole = tablePoly.holes[i];
            Vector3 centre = hole.GetGlobalPosition();
            // currentSize is compared as the hole's radius.
            if (RugsUtilities.Vector3XZSqrDistance(position, centre) < hole.currentSize * hole.currentSize) {
                Vector3 away = position - centre;
                away.y = 0f;
                // A point at the exact centre is pushed out along +x.
                if (away.sqrMagnitude < 0.0001f)
                    away = Vector3.right;
                away.Normalize();
                // Height is kept; only x and z move.
                float y = position.y;
                position = centre + away * (hole.currentSize + clearance);
                position.y = y;
            }
        }
        return position;
    }
    #endregion
}
