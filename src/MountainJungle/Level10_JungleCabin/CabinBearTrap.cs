/*
 * Runs a scripted bear-trap scene. At Start it finds the nearest Grizzley ball and parks it
 * squatting and kinematic. The first player-controlled ball to enter the trigger plays the trap
 * animation and sound and hides the interior border sprites. It then queues a long chain on the
 * grizzly's ballActions that holds WhiteBall1 away, walks the grizzly to the trap and back, and
 * returns the white ball. The chain calls back into UpdateSortOrder, OpenTrap and
 * TransportGrizzley at set points, and TransportGrizzley ends the scene by clearing the queue.
 */
using Rugs;
using UnityEngine;

public class CabinBearTrap : MonoBehaviour
{
    /// <summary>
    /// Found once in Start and used straight away with no null check, so a Grizzley must exist
    /// within 2000 units of the trap.
    /// </summary>
    BallPerson     grizzleyBall;
    Animator       anim;
    SphereCollider sphereCollider;

    public Transform entryPoint;
    public Transform exitPoint;

    public SpriteRenderer[] interiorBorder;
    public SpriteRenderer[] updateSortOrder;

    /// <summary>
    /// Latches on the first qualifying entry so the scripted sequence is queued only once per
    /// scene.
    /// </summary>
    bool triggered;
    AudioSource audioSource;
    // Start is called before the first frame update
    void Start()
    {
        audioSource = this.GetComponent<AudioSource>();

        triggered = false;
        sphereCollider = this.GetComponent<SphereCollider>();
        anim           = this.GetComponent<Animator>();

        grizzleyBall                = BallPerson.GetClosestBall( this.transform.position, 2000f, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Grizzley, null, null );
        grizzleyBall.playAnimation( "Squat", 0 );
        grizzleyBall.rb.isKinematic = true;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnTriggerEnter(Collider col)
    {
        if (triggered)
        {
            return;
        }

        // Non-ball colliders and non-player balls leave triggered false, so a later entry by the
        // player can still start the scene.
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(col);
         
        if (ballPerson != null && ballPerson.playerControlled)
        {
            triggered = true;
            anim.Play("Trap");
            SFXController.Play("FOREST_CABIN_TRAP_SEQUENCE", LevelController.instance.audioSource);
            for (int i = 0; i < interiorBorder.Length; ++i)
            {
                interiorBorder[i].enabled = false;
            }

            // The grizzly was made kinematic in Start; it must become physical again for the
            // queued walks to move it.
            grizzleyBall.freeze         = false;
            grizzleyBall.rb.isKinematic = false;
            // Walk targets are offsets from the trigger sphere's world centre: 20 units along -z
            // is a standoff point, and the centre itself is the trap. WhiteBall1 is frozen and
            // pushed 1000 units along +x for the scene, then unfrozen and moved back to the trap
            // centre before the grizzly walks out through entryPoint. The callbacks take a
            // BallPerson to match CallFunction.
            grizzleyBall.ballActions.Freeze(BallPerson.WhiteBall1).
                         Move(BallPerson.WhiteBall1, Vector3.right * 1000).
                         Wait(7.5f).
                         PlayAnimation(KEY.Standing).
                         LookAt(grizzleyBall, BallPerson.WhiteBall1.rb.transform, 2, true).
                         CallFunction(grizzleyBall, this.UpdateSortOrder).
                         WalkTo(grizzleyBall, sphereCollider.center + sphereCollider.transform.position + Vector3.back * 20, 12.0f, 3.0f).
                         WalkTo(grizzleyBall, sphereCollider.center + sphereCollider.transform.position , 12.0f, 3.0f).
                         PlayAnimation(Animator.StringToHash("Trap")).
                         Wait(2.0f).
                         CallFunction(grizzleyBall, this.OpenTrap).
                         Wait(3.0f).
                         WalkTo( grizzleyBall, sphereCollider.center 
                                             + sphereCollider.transform.position 
                                             + Vector3.back * 20, 
                                             12.0f, 
                                             3.0f , 
                                             false ,
                                             false ).
                         UnFreeze( BallPerson.WhiteBall1 ).
                         Move( BallPerson.WhiteBall1 , sphereCollider.center + sphereCollider.transform.position).
                         WalkTo( grizzleyBall,
                                              entryPoint.position + Vector3.forward *10 ,
                                              20,
                                              3.0f ).
                         WalkTo( grizzleyBall, entryPoint.position + Vector3.back, 20, 3.0f ).
                         Move( grizzleyBall, exitPoint.position ).
                         CallFunction( grizzleyBall, this.TransportGrizzley );
        }
    }

    /// <summary>
    /// Moves the grizzly 4 units left of exitPoint, then clears any remaining queued actions and
    /// its walk target so nothing from the chain pulls it back. The exit sound plays only when a
    /// BallBehaviourGrizzley is found and switched to StartWhenWhiteBallNear.
    /// </summary>
    public void TransportGrizzley( BallPerson bp )
    {
        grizzleyBall.rb.transform.position = exitPoint.position + Vector3.left * 4;
        grizzleyBall.ballActions.Clear();
        grizzleyBall.ClearWalkTarget();

        if ( grizzleyBall.GetBehaviourByType( typeof(BallBehaviourGrizzley) ) is BallBehaviourGrizzley gb )
        {
            gb.SetState( BallBehaviourGrizzley.GrizzleyStates.StartWhenWhiteBallNear );
            SFXController.Play("FOREST_CABIN_GRIZZLEY_EXIT", LevelController.instance.audioSource);
        }
    }

    public void OpenTrap( BallPerson bp )
    {
        // Uses this object's own AudioSource, unlike the sequence and exit sounds, which play on
        // the level's source.
        SFXController.Play("FOREST_CABIN_TRAP_OPEN", audioSource);
        anim.Play("TrapEnd");
    }

    /// <summary>
    /// Shows the border sprites again that OnTriggerEnter hid. Each updateSortOrder entry gets
    /// sortingOrder i - 6, so element 0 draws at -6, element 6 at 0 and later ones above it; array
    /// order sets the layering. Only updateSortOrder is null-checked, so interiorBorder must be
    /// assigned.
    /// </summary>
    public void UpdateSortOrder( BallPerson bp )
    {
        for ( int i = 0; i < interiorBorder.Length; ++i )
        {
            interiorBorder[i].enabled = true;
        }

        if ( updateSortOrder != null )
        {
            for ( int i = 0; i < updateSortOrder.Length; ++i )
            {
                updateSortOrder[i].sortingOrder = i - 6;
            }
        }
    }
}
