using UnityEngine;
using Rugs;

// A level's map of where balls can walk: the table's walkable area and the obstacles standing on it.
// While a level has one, balls that walk about steer round its obstacles instead of using their own edge and
// hole avoidance, and random spots for new balls are taken only over the table and clear of the obstacles.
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
