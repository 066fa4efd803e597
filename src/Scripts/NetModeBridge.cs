/// <summary>
/// Forwards a subset of level events to a NetGameModeController, so calls made through
/// LevelMode.instance reach that controller. Awake registers this object as the instance and finds
/// the controller if none is assigned. Each forward is skipped while the controller is null. Hooks
/// not overridden here, such as the black-magic ones, keep the base no-op.
/// </summary>
public class NetModeBridge : LevelMode
{
    public NetGameModeController netGameModeController;

    protected override void Awake()
    {
        // Registers this bridge as LevelMode.instance before the controller is looked up.
        base.Awake();

        // An inspector-assigned controller takes precedence; otherwise only this GameObject is
        // searched.
        if (netGameModeController == null) 
            netGameModeController = GetComponent<NetGameModeController>();
    }

    public override void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnWhiteBallPotted(ball, pocket);
        }
    }

    public override void EndLevel(bool success)
    {
        if (netGameModeController != null)
        {
            netGameModeController.EndLevel(success);
        }
    }

    public override void OnBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnBallPotted(ballPerson, pocket);
        }
    }

    public override void OnBallResurrected(BallPerson ball)
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnBallResurrected(ball);
        }
    }

    public override void OnBlackBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnBlackBallPotted(ballPerson, pocket);
        }
    }

    public override void AddLife(WhiteBallController ball)
    {
        if (netGameModeController != null)
        {
            netGameModeController.AddLife(ball);
        }
    }

    public override bool TakeLife(WhiteBallController ball)
    {
        if (netGameModeController != null)
        {
            return netGameModeController.TakeLife(ball);
        }
        // Without a controller the result matches the base default.
        return true;
    }

    public override void OnWhiteBallExit(WhiteBallController ball)
    {
        if(netGameModeController != null)
        {
            netGameModeController.OnWhiteBallExit(ball);
        }
    }

}
