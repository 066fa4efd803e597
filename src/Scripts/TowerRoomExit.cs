/*
 * A door trigger in the tower room. While a ball character stands in it and the player pushes walk
 * up past 0.5, the ball loses player control and walks forward through the door. The destination
 * is then loaded according to doorType, and the room's close animation is triggered. After that,
 * closing makes it ignore further triggers, so the exit happens once.
 */
using Rugs;
using UnityEngine;

public class TowerRoomExit : MonoBehaviour
{
    public enum DoorTypes
    {
        TowerDoor,
        PanicMode,
        HardMode,
        Glider
    }

    BallPerson ballPerson;
    TowerRoomController towerRoomController;
    bool closing;

    public DoorTypes doorType;

    void Start()
    {
        towerRoomController = GetComponentInParent<TowerRoomController>();
    }

    void Update()
    {
        if (ballPerson != null && !closing && ballPerson.whiteBallController.player.Input.GetWalkY() > 0.5f)
        {
            ballPerson.whiteBallController.disablePlayerControl = true;
            ballPerson.SetWalkTowards(transform.position + Vector3.forward * 20, 28, 3, false);

            switch (doorType)
            {
                case DoorTypes.TowerDoor:
                    // Records leaving by the tower door; the hard mode and glider doors clear this
                    // flag, and panic mode leaves it as it was.
                    GameController.Instance.towerRoomExitedFromDoor = true;

                    // Any hat is removed before the return to the game world.
                    if (ballPerson.hat != null)
                    {
                        ballPerson.hat.RemoveHat();
                    }
                    GameController.LoadGameWorld(1);
                    break;
                case DoorTypes.PanicMode:
                    GameController.LoadEndlessModeAsync(1);
                    break;
                case DoorTypes.HardMode:
                    // Hard mode turns the glider off and sets the saved hard mode flag before
                    // loading the world.
                    MapController.UseGlider = false;
                    MapController.JustStartedHardMode = false;
                    GameController.Instance.towerRoomExitedFromDoor = false;
                    GameController.Instance.saveData.hardMode = true;
                    GameController.LoadGameWorld(1);
                    break;
                case DoorTypes.Glider:
                    MapController.UseGlider = true;
                    GameController.Instance.towerRoomExitedFromDoor = false;
                    GameController.LoadGameWorld(1);
                    break;
            }

            towerRoomController.Close();

            // Clearing the ball and setting closing stop Update from firing again.
            ballPerson = null;

            closing = true;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (closing)
        {
            return;
        }

        BallPerson bPerson = BallPersonHelpers.GetBallPersonFromCollider(other);

        if (bPerson != null)
        {
            // The latest ball character to enter replaces any earlier one.
            ballPerson = bPerson;
        }
    }

    void OnTriggerExit(Collider other)
    {
        // Only the tracked ball leaving clears it; another ball leaving the trigger does not.
        if (ballPerson == BallPersonHelpers.GetBallPersonFromCollider(other))
        {
             ballPerson = null;
        }
    }
}
