/*
 * Declares a ball character's facing angles, movement record, state and type; isStanding is its
 * one piece of logic, and Start and Update are empty.
 */
using UnityEngine;
using Rugs;

public class GenericBallManager : MonoBehaviour
{
    public float facingAngle;
    public float targetFacingAngle;
    private Vector3 lastPosition;
    private Vector2 travelDistance;
    private BallPersonState ballPersonState;
    public BallPersonType ballPersonType;

    public enum BallPersonState
    {
        StateIdle,
        StateWalking,
        StateAction,
        StateRolling
    }

    public enum BallPersonType
    {
        White,
        Red,
        Yellow,
        Muscle,
        Roller,
        Goalie,
        Scream,
        Black
    }

    /// <summary>
    /// Idle and walking count as standing; action and rolling do not.
    /// </summary>
    bool isStanding()
    {
        return ((ballPersonState == BallPersonState.StateIdle) || (ballPersonState == BallPersonState.StateWalking));
    }

    void Start()
    {
        
    }
        
    void Update()
    {
        
    }
}
