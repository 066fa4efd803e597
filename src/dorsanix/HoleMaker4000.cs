using UnityEngine;

// Marks where a pocket is opened for a player at the start of a multiplayer round.
public class HoleMaker4000 : MonoBehaviour {
    public float holeSize = 10f;

    // opens the pocket here on the table and hands it back
    public TablePoly.TableHole MakeMeAHole() {
        Vector3 position = TableManager.instance.tablePoly.transform.InverseTransformPoint(transform.position);
        return TableManager.instance.MakeHoleHere(position, holeSize, true, false, -1f);
    }
}
