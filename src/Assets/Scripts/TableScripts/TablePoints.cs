/*
 * Answers whether a world position lies on the walkable area or on any obstacle, testing each poly
 * in its own local x-z plane; Awake makes this the single instance, published through instance.
 */
using UnityEngine;
using Rugs;

// a level's walkable area and the obstacles on it
public class TablePoints : MonoBehaviour {
    public static TablePoints instance;

    // the walkable area; when not set, the table's own poly is
    public RugsPoly table;
    public RugsPoly[] obstacles = new RugsPoly[0];

    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        if (instance == this)
            instance = null;
    }

    public bool IsPointOverTable(Vector3 position) {
        if (table == null)
            return TableManager.instance != null && TableManager.instance.IsOverTablePoly(position, true);
        return IsPointInsidePoly(table, position);
    }

    public bool IsPointOverObstacle(Vector3 position) {
        for (int i = 0; i < obstacles.Length; i++) {
            if (obstacles[i] != null && IsPointInsidePoly(obstacles[i], position))
                return true;
        }
        return false;
    }

    private static bool IsPointInsidePoly(RugsPoly poly, Vector3 position) {
        Vector3 local = poly.transform.InverseTransformPoint(position);
        return RugsUtilities.IsPointInsidePoly2D(ref poly.positions, local.x, local.z);
    }
}
