/*
 * Runs a bank level's scripted sequence. At start the robbers, the black ball and a
 * first-responder banker are frozen and hidden, and the player's white ball is held still until a
 * banker finishes walking a path. After that, the white ball's first collision with a ball person
 * while it is not standing starts a lockdown coroutine, which pulses a bad vignette until
 * bank-button presses end it: the second-to-last press ends the lockdown and the last opens the
 * vault. A player-controlled ball entering this object's trigger, or a cheat, starts the robbery
 * coroutine, which blows a hole in the table and sends the robbers walking out. The
 * triggeredRobbery and isInLockDown flags are shared between the coroutines and callbacks.
 */
using UnityEngine;
using System.Collections;
using Rugs;
using Rugs.XNet.Unity.UI;

public class LevelBankController : MonoBehaviour
{
    public BankSecurityDoor securityDoor;
    public BankButton[] bankButtons;

    public BallPerson[] robbers;
    /// <summary>
    /// Filled in Start with each robber's spawn position, indexed like robbers, so StartRobbery can
    /// jump each one back to its spot.
    /// </summary>
    private Vector3[] robberPositions;

    public Animator vaultDoorAnim;
    public Animator counterAnim;

    /// <summary>
    /// Counts button completions; OnBankButtonPushed compares it with bankButtons.Length, and the
    /// button cheats only run while it is still 0.
    /// </summary>
    private int bankButtonsPressed;
    /// <summary>
    /// Set at the start of StartRobbery, so the trigger, the cheat and the Update input each start
    /// the robbery only once.
    /// </summary>
    private bool triggeredRobbery;

    /// <summary>
    /// Hidden robbers are parked 30 units forward of this point; StartRobbery rebuilds the same
    /// value as a local for the table hole.
    /// </summary>
    private Vector3 holePosition;
    private Vector3 vaultDoorStartPosition;

    public Transform bankFrontDoor;

    public Animator explosionAnim;

    public Color lockDownColour;
    public Color lockDownReleaseColour;

    public GameObject counterDead;
    public GameObject counterAlive;

    public BallPerson bankerFirstResponder;
    public BallPerson bankerWithPass;
    public BallPerson bankerWithPassClient;
    public RugsPoly bankerWithPassPoly;
    /// <summary>
    /// True from the start of StartLockDown until EndLockDown clears it; the lockdown coroutine
    /// polls it to keep flashing.
    /// </summary>
    private bool isInLockDown;

    DebugMenuItemToggle dmCheat1;
    DebugMenuItemToggle dmCheat2;
    DebugMenuItemSubmenu cheatsMenu;

    // Use this for initialization
    void Start()
    {
        holePosition = new Vector3(-0.7f, 0, 100f);

        triggeredRobbery = false;


        //Listen to bank buttons being pressed.

        for (int i = 0; i < bankButtons.Length; ++i)
        {
            BankButton bankButton = bankButtons[i];
            // Every button reports through the same handler, which only counts presses, so the
            // order of the buttons doesn't matter.
            bankButton.OnBankButtonComplete += OnBankButtonPushed;
        }


        //Hide and freeze robbers.

        robberPositions = new Vector3[robbers.Length];
        for (int i = 0; i < robbers.Length; ++i)
        {
            BallPerson robber = robbers[i];
            // Recorded before the robber is moved away, because the robbery jumps each robber from
            // the hole back to this spot.
            robberPositions[i] = robber.GetPosition();
            robber.freeze = true;
            // Robbers stay parked, frozen, hidden, skipped by aiming and on the floor-only layer
            // until StartRobbery releases them.
            robber.rb.MovePosition(holePosition + Vector3.forward * 30);
            robber.ignoreWhenAiming = true;
            robber.playAnimation(KEY.Hide);
            robber.MoveToLayer(KEY.LAYER_FLOOR_ONLY);

        }

        // The black ball stays frozen and hidden until the end of StartRobbery places it at the
        // front door.
        BallPerson.BlackBall.freeze = true;
        BallPerson.BlackBall.playAnimation(KEY.Hide);
        BallPerson.BlackBall.MoveToLayer(KEY.LAYER_FLOOR);

        bankerFirstResponder.freeze = true;
        bankerFirstResponder.playAnimation(KEY.Hide);
        bankerFirstResponder.MoveToLayer(KEY.LAYER_FLOOR);

        // Captured before any animation runs, so the robbers later walk to a point 20 units behind
        // the vault door's closed position.
        vaultDoorStartPosition = vaultDoorAnim.transform.position;



        isInLockDown = false;

        //Start level by allowing the white ball to collide with something.
        BallPerson.WhiteBall1.OnDelegateCollisionEnter += OnWhiteBallCollision;

        //Freeze player and counter on start and activate on collision
        BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = true;
        // The white ball starts with no camera focus and no player control; bankerWithPassArrived
        // restores both.
        BallPerson.WhiteBall1.CameraFocusEnd(false);
        BallPerson.WhiteBall1.disableAutoFocusControl = true;

        // The banker is placed on the first poly point and sent along the path, and arrival fires
        // bankerWithPassArrived.
        bankerWithPass.rb.transform.position = bankerWithPassPoly.positions[0];
        bankerWithPass.AddBallToWalkPoly(bankerWithPassPoly, 18, 1, false, false, 2);
        bankerWithPass.polyWalker.onComplete += bankerWithPassArrived;

        // The client faces the walking banker from the start; LoopBankerChat clears this once the
        // pair stop chatting.
        bankerWithPassClient.lookAtThis = bankerWithPass.rb.transform;

        SetupCheats();
    }

    private void SetupCheats()
    {
        //construct menu
        LevelController.instance.AddCheat("Open vault and end lockdown", new DebugMenuItemToggle.Toggle(Cheat2));
        // The labels are paired with the handlers as written: "Start Robbery" calls Cheat1 and the
        // vault label calls Cheat2.
        LevelController.instance.AddCheat("Start Robbery", new DebugMenuItemToggle.Toggle(Cheat1));
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Plays one exchange of talking faces, then queues itself again through the action chain. The
    /// chat therefore repeats while both are standing and within 30 units in XZ. Once either check
    /// fails, the client stops looking and the loop ends.
    /// </summary>
    void LoopBankerChat(BallPerson bp)
    {
        if(bankerWithPassClient.isStanding() && bp.isStanding() && bankerWithPassClient.GetPosition().IsWithinRadiusXZ(bp.GetPosition(), 30f))
        {
            bankerWithPassClient.lookAtThis = bankerWithPass.rb.transform;
            bp.ballActions.Clear(false)
                .PlayFaceAnimation(bp, KEY.Talk, 1.5f)
                .Wait(1)
                .PlayFaceAnimation(bankerWithPassClient, KEY.Talk, 1f)
                .CallFunction(bp, LoopBankerChat, 0, true);
        }
        else
        {
            bankerWithPassClient.lookAtThis = null;
        }
    }

   

    /// <summary>
    /// Fires when the banker finishes the path. It hands camera and control back to the player,
    /// makes the white ball jump and starts the chat with the arriving banker.
    /// </summary>
    void bankerWithPassArrived(BallPerson ballPerson, RugsPoly poly)
    {
        BallPerson.WhiteBall1.CameraFocusStart(false);
        BallPerson.WhiteBall1.disableAutoFocusControl = false;
        BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = false;
        BallPerson.WhiteBall1.whiteBallController.Jump();

        LoopBankerChat(ballPerson);
    }

    void OnWhiteBallCollision(Collision col)
    {
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollision(col);
        // The white ball must be down when it hits a ball person; the handler unsubscribes itself,
        // so the lockdown starts at most once from here.
        if (ballPerson != null && !BallPerson.WhiteBall1.isStanding())
        {
            BallPerson.WhiteBall1.OnDelegateCollisionEnter -= OnWhiteBallCollision;
            StartCoroutine(StartLockDown());
        }
    }


    // Update is called once per frame
    void Update()
    {
        // The debug inputs mirror the cheat menu: the Cheat2 input starts the robbery and the
        // Cheat1 input presses the first two buttons.
        if (WhiteBallController.P1.player.Input.GetCheat2() && !triggeredRobbery)
        {
            StartCoroutine(StartRobbery());
        }
        else if (WhiteBallController.P1.player.Input.GetCheat1() && bankButtonsPressed == 0)
        {
            OnBankButtonPushed(bankButtons[0]);
            OnBankButtonPushed(bankButtons[1]);
            WhiteBallController.P1.disablePlayerControl = false;
        }
    }



    void Cheat1()
    {
        if (!triggeredRobbery)
        {
            StartCoroutine(StartRobbery());
        }
    }

    void Cheat2()
    {
        // Needs at least two buttons. With two, the first call reaches Length - 1 and ends the
        // lockdown, and the second reaches Length and opens the vault.
        if (bankButtonsPressed == 0)
        {
            OnBankButtonPushed(bankButtons[0]);
            OnBankButtonPushed(bankButtons[1]);
            WhiteBallController.P1.disablePlayerControl = false;
        }
    }


    /// <summary>
    /// Only the count matters. With 2 buttons, press 1 gives 1 == 2 - 1, so the lockdown ends;
    /// press 2 gives 2 == 2, so the vault opens. With a single button, the first press opens the
    /// vault and the lockdown branch is never reached. Presses past Length do nothing.
    /// </summary>
    void OnBankButtonPushed(BankButton bankButton)
    {
        bankButtonsPressed++;

        if (bankButtonsPressed == bankButtons.Length)
        {
            //Open door
            vaultDoorAnim.Play("Opening");
            SFXController.Play("BANK_OPENING_VAULT", LevelController.instance.audioSource);
        }
        else if (bankButtonsPressed == bankButtons.Length - 1)
        {
            // Stopping the source first cuts off the alarm started in StartLockDown before the end
            // sound plays.
            LevelController.instance.audioSource.Stop();
            SFXController.Play("BANK_END_LOCKDOWN", LevelController.instance.audioSource);
            StartCoroutine(EndLockDown());
        }
    }

    /// <summary>
    /// Any player-controlled ball entering this object's trigger starts the robbery, unless it has
    /// already started.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (triggeredRobbery)
        {
            return;
        }

        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (ballPerson != null && ballPerson.playerControlled)
        {
            StartCoroutine(StartRobbery());
        }
    }

    IEnumerator StartRobbery()
    {
        // Set before the first yield, so a trigger or cheat in the following frames can't start a
        // second robbery.
        triggeredRobbery = true;

        SFXController.Play("BANK_EXPLOSION", LevelController.instance.audioSource);

        WhiteBallController.P1.ballPerson.attemptKnockOver(1f, true);
        // Throws the knocked-over player upward and toward negative z, and holds the roll for a
        // second, in step with the explosion.
        WhiteBallController.P1.ballPerson.rb.AddForce(0, 200, -8000);
        WhiteBallController.P1.ballPerson.HoldRollForXSeconds(1f);

        VignetteController.instance.FlashVignette(Color.white, 0.1f, 1f);

        explosionAnim.Play("BankExplosion");

        Vector3 holePosition = new Vector3(-0.7f, 0, 100f);
        yield return new WaitForSeconds(1);
        // One second after the explosion starts, the counter swaps to its destroyed version and
        // the table hole is cut.
        counterAlive.SetActive(false);
        counterDead.SetActive(true);

        TableManager.instance.MakeHoleHere(holePosition, 11.5f, 20, 2, new DirectionRange(170, 190));

        yield return new WaitForSeconds(1.5f);

        // Robbers are released one per second. Each rolls from the hole back to its spawn point,
        // regains pocket handling a second later, then walks via a point behind the vault, the
        // security door and the front door.
        for (int i = 0; i < robbers.Length; ++i)
        {
            BallPerson robber = robbers[i];
            robber.freeze = false;
            robber.playAnimation(KEY.Roll);
            robber.KnockOver();
            robber.ignorePockets = true;
            robber.ballActions
                 .Move(robber, holePosition)
                 .JumpTo(robber, robberPositions[i], 1, true, true)
                 .Wait(1)
                 .CallFunction(robber, StopBallIgnoringPockets, 0, true)
                 .Wait(1)
                 .WalkTo(robber, vaultDoorStartPosition + Vector3.back * 20, 28, 12, false, true)
                 .WalkTo(robber, securityDoor.transform.position, 28, 15, false, true)
                 .WalkTo(robber, bankFrontDoor.position, 28, 50, false, true);
            robber.ignoreWhenAiming = false;
            yield return new WaitForSeconds(1);
        }


        // Fifteen seconds after the last robber is released, the black ball appears at the front
        // door on the ball layer.
        yield return new WaitForSeconds(15);




        BallPerson.BlackBall.freeze = false;
        BallPerson.BlackBall.playAnimation(KEY.IdleAnim);
        BallPerson.BlackBall.rb.transform.position = bankFrontDoor.position;
        BallPerson.BlackBall.MoveToLayer(KEY.LAYER_BALL);
    }

    /// <summary>
    /// Called from each robber's action chain after it lands. It moves the robber to the normal
    /// ball layer, lets pockets affect it again and lets its hat fall off when rolling.
    /// </summary>
    void StopBallIgnoringPockets(BallPerson bp)
    {
        bp.MoveToLayer(KEY.LAYER_BALL);
        bp.ignorePockets = false;
        if(bp.hat != null)
        {
            bp.hat.keepOnForRoll = false;
        }
    }

    IEnumerator StartLockDown()
    {
        isInLockDown = true;
        // The camera focuses on the counter while the alarm starts; the focus is removed a second
        // after the counter animation plays.
        CameraManager.instance.AddFocusItem(counterAnim.gameObject, (int)CameraManager.FocusType.PATH);

        VignetteController.instance.FlashVignetteBad(1, 2);

        // Every unfrozen non-white ball turns to watch the white ball; frozen ones, such as the
        // hidden robbers, are skipped.
        for (int i = 0; i < BallManager.GetBallCount(); ++i)
        {
            BallPerson ballperson = BallManager.GetBall(i);
            if (ballperson.ballPersonType != BallPerson.BallPersonType.White && !ballperson.freeze)
            {
                ballperson.lookAtThis = BallPerson.WhiteBall1.rb.transform;
            }
        }
        LevelController.instance.audioSource.Stop();
        SFXController.Play("BANK_START_LOCKDOWN", LevelController.instance.audioSource);

        yield return new WaitForSeconds(0.5f);

        counterAnim.Play("LockDown");

        yield return new WaitForSeconds(1f);

        CameraManager.instance.RemoveFocusItem(counterAnim.gameObject);
        bankerFirstResponder.CameraFocusStart(false);

        bankerFirstResponder.freeze = false;
        // The first responder appears at the front door, waits a second, then walks to where the
        // white ball was when the chain was queued.
        bankerFirstResponder.rb.transform.position = bankFrontDoor.position;
        bankerFirstResponder.playAnimation(KEY.IdleAnim);
        bankerFirstResponder.MoveToLayer(KEY.LAYER_BALL);
        bankerFirstResponder.ballActions
            .Wait(1)
            .CallFunction(bankerFirstResponder, StopFirstResponderKeepingHatOn, 0, true)
            .WalkTo(bankerFirstResponder, BallPerson.WhiteBall1.rb.transform.position, 28, 12, false, true);

        yield return new WaitForSeconds(4);

        if(bankerFirstResponder.hat != null)
        {
            bankerFirstResponder.hat.keepOnForRoll = false;
        }
        bankerFirstResponder.CameraFocusEnd(false);
        

        // Keep flashing until the lockdown ends

        while (isInLockDown)
        {
            VignetteController.instance.FlashVignetteBad(0.5f, 0.5f);
            yield return new WaitForSeconds(2.5f);
        }


        VignetteController.instance.FlashVignetteGood(1, 1);
    }

    void StopFirstResponderKeepingHatOn(BallPerson bp)
    {
        if (bp.hat != null)
        {
            bp.hat.keepOnForRoll = false;
        }
    }

    /// <summary>
    /// Opens the security door and the counter, then clears isInLockDown so the StartLockDown loop
    /// finishes on its next check.
    /// </summary>
    IEnumerator EndLockDown()
    {
        securityDoor.ForceOpen();

        counterAnim.Play("Open");

        isInLockDown = false;

        yield return null;
    }
}
