/*
 * Attaches balls that cross a staircase trigger to the related poly path. A ball entering high in
 * the trigger is attached at once. A ball entering low only has its entry position recorded in a
 * pooled EntryPoint. When a player-controlled ball leaves low, it is attached only if it moved
 * mostly forward in +z since entering, and its record then goes back to the pool.
 */
using UnityEngine;

public class SuburbiaStairsTriggers : MonoBehaviour {
    public RugsPoly relatedPoly;

    private float lowerFloorEntryZ;

    /// <summary>
    /// Pairs a ball with the world position where it entered the trigger low, so OnTriggerExit can
    /// measure how far it travelled.
    /// </summary>
    private class EntryPoint {
        public BallPerson bp;
        public Vector3 entryPoint;
    }

    private SphereCollider[] colliders;
    private SphereCollider lowerCollider;

    private System.Collections.Generic.List<EntryPoint> activeEntryPoints;
    private System.Collections.Generic.List<EntryPoint> inactiveEntryPoints;

	// Use this for initialization
	void Start () {
        colliders = GetComponents<SphereCollider>();
        // Keeps the collider whose center has the lowest local y.
        float min = 1000000;
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders[i].center.y < min) {
                lowerCollider = colliders[i];
                min = lowerCollider.center.y;
            }
        }

        activeEntryPoints = new System.Collections.Generic.List<EntryPoint>();

        inactiveEntryPoints = new System.Collections.Generic.List<EntryPoint>();

        // Pre-fills the pool with five records; GetEntryPoint adds more if it runs empty.
        for (int i = 0; i < 5; i++) {
            inactiveEntryPoints.Add(new EntryPoint());
        }
    }

    private EntryPoint GetEntryPoint() {
        if (inactiveEntryPoints.Count == 0) {
            inactiveEntryPoints.Add(new EntryPoint());
        }

        // Takes the last pooled record so RemoveAt needs no shifting.
        EntryPoint item = inactiveEntryPoints[inactiveEntryPoints.Count - 1];

        activeEntryPoints.Add(item);

        inactiveEntryPoints.RemoveAt(inactiveEntryPoints.Count - 1);

        return item;
    }

    void RetireEntryPoint(EntryPoint entryPoint) {
        activeEntryPoints.Remove(entryPoint);

        inactiveEntryPoints.Add(entryPoint);
    }

    /// <summary>
    /// Linear search returning the first active record for the ball, or null if it has none.
    /// </summary>
    EntryPoint GetEntryPointForBall(BallPerson bp) {
        for (int i = 0; i < activeEntryPoints.Count; i++) {
            EntryPoint entryPoint = activeEntryPoints[i];

            if (entryPoint.bp == bp) {
                return entryPoint;
            }
        }

        return null;
    }

    // Update is called once per frame
    void Update () {
    }

    void OnTriggerEnter(Collider col) {
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(col);

        // Balls already following a poly are ignored on entry.
        if (ballPerson && !ballPerson.polyFollower.active) {
            float nearestX = 0;
            float nearestZ = 0;
            float nearestDist = 0;

            int nearestPoint = Rugs.RugsUtilities.getClosestPointIndexOnVectorPoly(ref relatedPoly.positions,
            relatedPoly.transform.InverseTransformPoint(ballPerson.GetPosition()), ref nearestX, ref nearestZ, ref nearestDist);

            // Below local y 10 counts as entering low; only the position is stored here. Above
            // that, the ball is attached straight away, with -1 as the third argument where the
            // exit path passes 1.
            if (transform.InverseTransformPoint(ballPerson.GetPosition()).y < 10) {
                EntryPoint entryPoint = GetEntryPoint();

                entryPoint.bp = ballPerson;
                entryPoint.entryPoint = ballPerson.GetPosition();
            } else {
                ballPerson.AddBallToPoly(relatedPoly, 80, -1, 10, true, true, true, 3);
            }
        }
    }

    void OnTriggerExit(Collider col) {
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(col);

        if (ballPerson && !ballPerson.polyFollower.active && ballPerson.playerControlled) {
            float nearestX = 0;
            float nearestZ = 0;
            float nearestDist = 0;

            int nearestPoint = Rugs.RugsUtilities.getClosestPointIndexOnVectorPoly(ref relatedPoly.positions,
            relatedPoly.transform.InverseTransformPoint(ballPerson.GetPosition()), ref nearestX, ref nearestZ, ref nearestDist);

            // Exit checks y <= 10 while entry used < 10, so a ball exactly at 10 is attached on
            // entry and then looked up again on exit.
            if (transform.InverseTransformPoint(ballPerson.GetPosition()).y <= 10) {
                EntryPoint entryPoint = GetEntryPointForBall(ballPerson);

                if (entryPoint != null) {
                    float deltaX = ballPerson.GetX() - entryPoint.entryPoint.x;
                    float deltaZ = ballPerson.GetZ() - entryPoint.entryPoint.z;

                    // Entered at z 0 and leaving at x 1, z 3: deltaZ 3 exceeds 2 and |deltaX| 1,
                    // so the ball is attached; leaving at x 4, z 3 would not.
                    if (deltaZ > 2 && deltaZ > Mathf.Abs(deltaX)) {
                        ballPerson.AddBallToPoly(relatedPoly, 80, 1, 10, true, true, true, 3);
                    }

                    // The record is returned to the pool whether or not the ball was attached.
                    RetireEntryPoint(entryPoint);
                }
            }
        }
    }
}
