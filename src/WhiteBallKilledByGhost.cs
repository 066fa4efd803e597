/*
 * Plays the white ball's death-by-ghost sequence using a prefab spawned at the ball. From Start
 * onwards the ball is hidden, kinematic and frozen, and each physics step moves it to this
 * object's position. When the float-up timer runs out, a permanent kill ends the level and leaves
 * the ghost where it is. Otherwise the ghost drifts to a safe spot over the table, triggers the
 * Regroup animation and, two seconds later, gives the ball back just below itself and destroys
 * itself.
 */
using Rugs;
using UnityEngine;

public class WhiteBallKilledByGhost : MonoBehaviour
{
    private Animator anim;
    private DeadGhostBallStates state;

    private float stateTime;

    private Vector3 safePosition;

    private bool permadeath;

    /// <summary>
    /// The permadeath flag must be set here, before Start runs; Start leaves it alone, and
    /// FixedUpdate reads it when float-up ends.
    /// </summary>
    public static WhiteBallKilledByGhost Create(Quaternion rotation, bool perminentKill = false)
    {
        var resource = Resources.Load<GameObject>("_Prefabs/whiteball_bossdeath");
        var go = Instantiate(resource, BallPerson.WhiteBall1.GetPosition(), rotation);

        var wbkbg = go.GetComponent<WhiteBallKilledByGhost>();
        wbkbg.permadeath = perminentKill;
        return wbkbg;
    }

    internal bool freeze;

    private enum DeadGhostBallStates
    {
        floatUp,
        floatToNewSpot,
        regroup,
        permadeath
    }

    // Use this for initialization
    void Start()
    {
        BallPerson.WhiteBall1.Hide(false, true);
        BallPerson.WhiteBall1.rb.isKinematic = true;
        BallPerson.WhiteBall1.freeze = true;
        BallPerson.WhiteBall1.ShowShadow();

        // The ghost starts two units above the ball, and ReturnWhiteBall puts the ball back two
        // units below the ghost.
        transform.position = BallPerson.WhiteBall1.GetPosition() + Vector3.up * 2;

        // The safe spot is aimed 20 units to the left of the ball. If that lies off the table
        // polygon, it is pulled to the nearest table point. Its height is then always set 8 above
        // the table, so the drift stays in the air.
        safePosition = BallPerson.WhiteBall1.GetPosition() + Vector3.left * 20f;
        if (!TableManager.instance.IsOverTablePoly(safePosition))
        {
            safePosition = TableManager.instance.GetNearestPointOnTable(safePosition, false, -10);
        }
        safePosition.y = TableManager.instance.GetTableY() + 8;

        anim = GetComponent<Animator>();
        state = DeadGhostBallStates.floatUp;
        stateTime = 0;
    }

    /// <summary>
    /// This timer counts down apart from stateTime. The motion scale Min(1, t*0.5) stays at 1 until
    /// 2 seconds remain, then falls linearly, e.g. 0.5 with one second left.
    /// </summary>
    float timeFloatingUp = 4f;

    void FixedUpdate()
    {
        // While frozen or while an overlay is open, neither timer advances.
        if(freeze || OverlayMenuBaseController.overlaysActive)
        {
            return;
        }

        stateTime += Time.deltaTime;
        switch (state)
        {
            case DeadGhostBallStates.floatUp:
                // (1 - cos)/2 lies between 0 and 1, so the ghost only rises while the sine term
                // sways it left and right.
                transform.position += (Vector3.up * (Mathf.Cos(stateTime * 5) * -0.5f + 0.5f) + Vector3.left * Mathf.Sin(stateTime * 7))
                    * Mathf.Min(1, (timeFloatingUp * 0.5f)) * 0.4f;
                timeFloatingUp -= Time.deltaTime;
                BallPerson.WhiteBall1.rb.transform.position = transform.position;
                if (timeFloatingUp <= 0)
                {
                    if (permadeath)
                    {
                        state = DeadGhostBallStates.permadeath;
                        LevelController.instance.Mode.EndLevel(false);
                    }
                    else
                    {
                        state = DeadGhostBallStates.floatToNewSpot;
                    }
                    stateTime = 0;
                }
                break;
            case DeadGhostBallStates.floatToNewSpot:
                // The speed multiplier starts at 0 and ramps up. At stateTime 2 it is 0.83 + 1,
                // giving about 9 units per second.
                transform.position = Vector3.MoveTowards(transform.position, safePosition, (5) * Time.deltaTime *
                    (Mathf.Cos(stateTime * 2) * -0.5f + 0.5f + stateTime * 0.5f));
                // A squared distance under 4 means the ghost is within 2 units of the safe spot.
                if ((transform.position - safePosition).sqrMagnitude < 4f)
                {
                    state = DeadGhostBallStates.regroup;
                    stateTime = 0;

                    anim.SetTrigger("Regroup");
                }
                BallPerson.WhiteBall1.rb.transform.position = transform.position;
                break;
            case DeadGhostBallStates.regroup:
                // Two seconds give the Regroup animation time to play before the ball reappears.
                if (stateTime > 2f)
                {
                    ReturnWhiteBall();
                    Destroy(gameObject);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Reverses what Start did to the ball, and also turns player control back on.
    /// </summary>
    public void ReturnWhiteBall()
    {
        BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = false;
        BallPerson.WhiteBall1.Show(false);
        BallPerson.WhiteBall1.ShowShadow();
        BallPerson.WhiteBall1.rb.isKinematic = false;
        BallPerson.WhiteBall1.freeze = false;
        BallPerson.WhiteBall1.rb.transform.position = transform.position + Vector3.down*2;
    }
}
