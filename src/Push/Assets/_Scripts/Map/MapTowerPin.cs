/*
 * Drives the map's central tower pin: its Animator states, the two-digit remaining-levels counter,
 * and the handoff of the white ball during intro and outro sequences. Start picks one of two
 * setups. After coming back from a scene with area 0, level 0 last played, it plays a landing
 * intro; otherwise it hides the pin's own ball. The intro ends when NotifyWhiteBallLanded gives
 * camera and control back. ActivateTower is a coroutine that spends level-complete points and then
 * has MapTowerManager raise the tower. TriggerOutro and player contact step through the outro: the
 * pin is lowered first, and a later contact plays the jump-in and loads the underground intro
 * scene.
 */
using System.Collections;
using Rugs;
using TMPro;
using UnityEngine;
using static GameController;

public class MapTowerPin : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so other code reaches the most recently awakened pin
    /// through it; it is null while none exists.
    /// </summary>
    public static MapTowerPin instance = null;
    public Transform pinTopTransform;
    public Transform ballTransform;
    public SpriteRenderer ballSR;
    public ParticleSystem particleSystem;
    /// <summary>
    /// Latches once TriggerOutro has run either outro branch, so later calls return at once.
    /// </summary>
    private bool towerFinished;
    /// <summary>
    /// True once the pin is lowered, by TriggerOutro or by the first player contact; OnTriggerEnter
    /// then treats the next contact as the jump-in.
    /// </summary>
    private bool towerOutroPinLowered;
    public GameObject pointOfInterestOnComplete;
    public TextMeshPro levelsLeftTextMeshPro;
    private Animator anim;
    /// <summary>
    /// True from the intro starting in Start until NotifyWhiteBallLanded.
    /// </summary>
    internal bool playingIntro;
    /// <summary>
    /// Set when TriggerOutro plays the opening outro and cleared by CueLoweringOutroPlayed.
    /// </summary>
    internal bool playingCueLowerOutro;
    
    void Awake() {
        anim = base.GetComponent<Animator>();
        towerFinished = false;
        towerOutroPinLowered = false;
        instance = this;
    }
	
	void OnDestroy() {
        instance = null;
    }
	
    private void Start()
    {
        // Replaces the inspector value with the renderer on ballTransform, which both branches
        // below use.
        ballSR = ballTransform.GetComponent<SpriteRenderer>();

        // The intro only runs when the previous scene type was Scene and the last played level was
        // area 0, level 0.
        if (GameController.Instance.LastPlayedLevel == 0 && GameController.Instance.LastPlayedArea == 0&& GameController.Instance.PreviousScene == SceneTypes.Scene)
        {
            anim.Play("CentralOutroGood");
            // Sends the world ball to a waiting point offset from the pin ball by 24 units up and
            // 35 units along Vector3.back while the intro plays.
            WorldWhiteBallController3D.instance.MoveToMarkerPositionAndWait(ballTransform.position + Vector3.up*24 + Vector3.back * 35);

            if (WorldWhiteBallController3D.instance != null && WorldWhiteBallController3D.instance.mapCamera != null)
            {
                // Freezes camera tracking until NotifyWhiteBallLanded releases it.
                WorldWhiteBallController3D.instance.mapCamera.holdTracking = true;
            }

            playingIntro = true;
            // Completes area 0, level 0 only the first time, so repeat intros leave the save
            // unchanged.
            if (!GameController.Instance.saveData.IsLevelComplete(0, 0))
            {
                GameController.Instance.saveData.SimpleComplete(0, 0, true);
            }
            SetLevelLeftDisplay(0);
        }
        else
        {
            // Without an intro, the pin's own ball stays hidden.
            ballSR.enabled = false;
            SetLevelLeftDisplay(0);
        }
    }
    
    public void SetLevelLeftDisplay(int additional)
    {
        // Shows the game's remaining level count plus additional, padded to at least two digits;
        // for example, 7 left with additional 1 shows 08.
        levelsLeftTextMeshPro.text = (GameController.Instance.GetLevelsLeftInGame() + additional).ToString("00");
    }

    #region Tower Animation Methods

    Vector3 tv;
    public void SetPinY(float pinY)
    {
        tv = transform.position;
        tv.y = pinY;
        transform.position = tv;
    }

    void LateUpdate()
    {
    }

    public void FireParticles()
    {
        particleSystem.Play();
        SetLevelLeftDisplay(0);
    }

    internal void NotifyFlareArrived()
    {
        FireParticles();
    }

    /// <summary>
    /// Coroutine timed by frame deltas: about 1 s wait, then the points are spent, 0.5 s wait, then
    /// the tower is raised, and 2 s later changed percentages are reported.
    /// </summary>
    internal IEnumerator ActivateTower()
    {
        float delay = 1f;
        while (delay > 0f)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        // Makes the used points equal to the completion count, so every point earned so far counts
        // as used before the counter refreshes.
        GameController.Instance.saveData.levelCompletePointsUsed = GameController.Instance.saveData.levelCompleteCount;
        SetLevelLeftDisplay(0);

        delay = 0.5f;
        while (delay > 0f)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        // The easing target is set before animating is cleared and RumbleThenRaise is called.
        MapTowerManager.instance.towerEaser.target = GameController.Instance.GetPercentOfTowerComplete();
        MapTowerManager.instance.animating = false;
        MapTowerManager.instance.RumbleThenRaise(1f);


        delay = 2f;
        while (delay > 0f)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        MapTowerManager.instance.NotifyLevelPercentagesChanged();
    }

    /// <summary>
    /// Ends the intro. It returns camera tracking and control, moves the world ball onto the pin
    /// ball, and shows the world ball while hiding the pin ball. It then points the camera at
    /// pointOfInterestOnComplete.
    /// </summary>
    public void NotifyWhiteBallLanded()
    {
        playingIntro = false;
        WorldWhiteBallController3D.instance.mapCamera.holdTracking = false;
        WorldWhiteBallController3D.instance.disableControl = false;
        WorldWhiteBallController3D.instance.characterObject.GetComponent<SpriteRenderer>().enabled = true;
        WorldWhiteBallController3D.instance.setPosition(ballTransform.position);
        ballSR.enabled = false;
        MapCameraController1.Instance.SetFocalPointTarget(pointOfInterestOnComplete);
    }
    
    #endregion

    #region Intro / Outro Animation events and methods

    public void TriggerOutro()
    {
        if (towerFinished == true)
        {
            return;
        }

        // A spiral already marked complete in save data jumps straight to the final idle state,
        // with no sound.
        if (GameController.Instance.saveData.spiralComplete)
        {
            towerOutroPinLowered = true;
            anim.Play("CentralFinalOpeningIlde");
            towerFinished = true;
        }
        else if (GameController.Instance.GetPercentOfTowerComplete()>=1)
        {
            // At full tower completion the opening outro and fire sound play;
            // CueLoweringOutroPlayed later records spiralComplete.
            towerFinished = true;
            towerOutroPinLowered = true;
            anim.Play("OutroOpening");
            playingCueLowerOutro = true;
            SFXController.Play("TOWER_COMPLETE_FIRE", WorldWhiteBallController3D.instance.audioSource);
        }
    }

    /// <summary>
    /// Persists spiralComplete so later TriggerOutro calls take the final idle branch.
    /// </summary>
    public void CueLoweringOutroPlayed()
    {
        GameController.Instance.saveData.spiralComplete = true;
        playingCueLowerOutro = false;
    }

    private void OnTriggerEnter(Collider other) {
        // Contact is ignored while a load is active.
        if (other.CompareTag("Player") && !GameController.LoadingActive) {
            if ( ! towerOutroPinLowered) {
                towerOutroPinLowered = true;
                anim.Play("OutroOpening");
            }
            else {
                anim.Play("OutroJumpIn");
                WorldWhiteBallController3D.instance.disableControl = true;
                WorldWhiteBallController3D.instance.Hide();
                // Hides the world ball and freezes its control before loading
                // level_underground_intro with a 1f argument.
                GameController.LoadScene("level_underground_intro", 1f);
            }
        }
    }
    #endregion
}
