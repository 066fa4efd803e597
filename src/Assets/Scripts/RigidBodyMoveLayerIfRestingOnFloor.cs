/*
 * Once a rigidbody has woken and then gone back to sleep lying flat near the table, moves it to
 * the ignore-ball layer and disables this script.
 */
using UnityEngine;

public class RigidBodyMoveLayerIfRestingOnFloor : MonoBehaviour {

    Rigidbody rb;
    Collider col;

    bool woken = false;
    float floorY;
	void Start () {
        floorY = TableManager.instance.GetTableY()+1f;
        rb = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();
	}
    void Update() {
        if ( woken == false && rb.IsSleeping() == false ) {
            woken = true;
        }
        else if ( woken == true && rb.IsSleeping() == true ) {
            // Flat means the x extent times 0.75 exceeds the y extent. For example, extents of 2
            // and 1.2 give 1.5 > 1.2.
            if ( Mathf.Abs( col.bounds.extents.x*0.75f ) > Mathf.Abs( col.bounds.extents.y ) ) {
                if ( col.bounds.min.y < floorY ) {
                    enabled = false;
                    gameObject.layer = KEY.LAYER_IGNORE_BALL;
                }
            }
        }
    }
}
