/*
 * Match options overlay owned by player 0; its only active command starts the match through the
 * local lobby controller, and back tells that lobby it has been returned to.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayMenuInNetMatchTableOptions : OverlayMenuBaseController {


    static float SELECTION_DELAY = 0.3f;
    public Text roundsText;
    int currentIndex;
    bool levelSelectSelected;
    /// <summary>
    /// Countdown in seconds: Update lowers it each frame, SelectionChanged resets it to
    /// SELECTION_DELAY (0.3), and IsSelectionChangeAllowed is true once it reaches zero or below.
    /// </summary>
    float allowSelectionChange = SELECTION_DELAY;

    void Start()
    {
        // Player 0 is taken as the opener regardless of who opened the overlay.
        playerWhoOpenedMe = PoolPanicPlayerManager.Instance.GetPlayer(0);
    }

    protected override void OnOpen()
    {
    }
    


    public override void NotifySelected(string name)
    {
        base.NotifySelected(name);
        switch (name)
        {
            case "rounds":
                {
                    break;
                }

            case "select_levels":
                {
                }
                break;

            case "start_match":
                {
                    MultiplayerMenuLobbyLocal2Controller.StartMatch();
                    break;
                }
        }

    }


    protected bool IsSelectionChangeAllowed()
    {
        return allowSelectionChange <= 0;
    }

    protected void SelectionChanged()
    {
        allowSelectionChange = SELECTION_DELAY;
    }


    void Update()
    {
        allowSelectionChange -= Time.deltaTime;
        base.Update();
        var playerController = PoolPanicPlayerManager.Instance.GetPlayer(0);
        if (playerController != null && IsSelectionChangeAllowed())
        {

        }
    }

    public override void NotifyBackPressed()
    {
        base.NotifyBackPressed();
        MultiplayerMenuLobbyLocal2Controller.ReturnedToScreen(true);
    }

}
