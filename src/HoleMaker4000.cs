using UnityEngine;

// Marks where a pocket is opened for a player at the start of a multiplayer round.
public class HoleMaker4000 : MonoBehaviour {
    // opens the pocket here on the table and hands it back
    public TablePoly.TableHole MakeMeAHole() {
        // The marker's world position is passed in the table poly's local space.
        Vector3 position = TableManager.instance.tablePoly.transform.InverseTransformPoint(transform.position);
        return TableManager.instance.MakeHoleHere(position, 10f, true, false, -1f);
    }
}
