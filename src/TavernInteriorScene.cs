/*
 * Runs the bar-side part of the tavern: each competitor in the serialized array is set up once in
 * Start, shows its button prompt when a ball person bumps into it, and is sent to the table when
 * the OK button is pressed. Sending one to the table runs a timed sequence that returns the
 * others, raises its level marker and redraws the chalkboard. The chalkboard redraw copies the old
 * sprite to a second renderer, plays the "Scrub" animation, and swaps in the new sprite when that
 * animation calls NotifyScrubAnimationMidPoint. The promptCompetitor property is the shared state
 * for the current prompt and also steers where the white ball looks.
 */
using System.Collections;
using Rugs;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TavernInteriorScene : MonoBehaviour
{
    public static TavernInteriorScene Instance = null;

    /// <summary>
    /// Plain serializable class rather than a component, so its coroutines are started on the
    /// owning scene object or on its collision delegate.
    /// </summary>
    [System.Serializable]
    public class TavernCompetitor
    {
        public TavernInteriorScene tavernInteriorScene;

        public SphereCollider myCollider;
        public ColliderWithDelegates myCollisionDelegate;
        public Animator myAnim;
        internal AudioSource audioSource;
        public LevelMarker myMarker;
        internal bool atTable = false;
        bool markerUp;

        internal bool playerApproached = false;
        internal PoolPanicButtonPrompt buttonPrompt;

        public SpriteRenderer myGalleryImage;
        public Sprite whiteBallGallerySprite;

        public TavernStraw tavernStraw;
        public Transform faceStrawTrackingPoint;
        public GameObject playerDrink;

        /// <summary>
        /// Raised marker position, captured in Setup before any lowering, so the marker can later
        /// be moved back up to it.
        /// </summary>
        Vector3 markerActivePosition;
        Vector3 buttonPromptScale;
        /// <summary>
        /// Holds the running sipping coroutine; non-null means sipping is active, which is how
        /// StartStrawSup and StopStrawSup avoid starting it twice or stopping nothing.
        /// </summary>
        IEnumerator strawCoroutine;

        public string name;

        /// <summary>
        /// Must run before any other member is used, since it wires the collision callback and
        /// caches the prompt, audio source and marker position. The prompt starts at zero scale,
        /// and its authored scale is kept for when it pops in.
        /// </summary>
        public void Setup(TavernInteriorScene _tavernInteriorScene)
        {
            tavernInteriorScene = _tavernInteriorScene;
            myCollisionDelegate.OnCollisionEnterDelegate += OnCollisionEnter;
            buttonPrompt = myAnim.transform.parent.GetComponentInChildren<PoolPanicButtonPrompt>();
            buttonPromptScale = buttonPrompt.transform.localScale;
            buttonPrompt.transform.localScale = Vector3.zero;
            audioSource = myAnim.gameObject.AddComponent<AudioSource>();
            markerActivePosition = myMarker.transform.position;

            // A marker that was not just played drops 3 units out of view; a just-played one stays
            // up and, if not yet complete, the competitor laughs on animator layer 1.
            if (!myMarker.justPlayed())
            {
                myMarker.transform.position += (Vector3.down * 3);
                markerUp = false;
            }
            else
            {
                markerUp = true;
                if (!myMarker.isComplete())
                {
                    myAnim.Play("Laugh", 1);
                }
            }

            // A completed marker means this competitor was beaten: the gallery shows the white
            // ball and the competitor cries instead of sipping.
            if (myMarker.isComplete())
            {
                myGalleryImage.sprite = whiteBallGallerySprite;
                myAnim.SetBool("Sad", true);
                SFXController.Play("ENTER_TAVERN_CRY_" + name, audioSource);
            }
            else
            {
                SFXController.Play("ENTER_TAVERN_LAUGH_TO_LULL_" + name, audioSource);
                playerDrink.SetActive(false);
                StartStrawSup();
            }

            tavernStraw.competitor = this;
            playerApproached = false;
        }

        void StartStrawSup()
        {
            if (strawCoroutine != null || tavernStraw == null)
            {
                return;
            }

            strawCoroutine = supStrawCoroutine();
            tavernInteriorScene.StartCoroutine(strawCoroutine);
        }

        void StopStrawSup()
        {
            if (strawCoroutine == null)
            {
                return;
            }

            tavernInteriorScene.StopCoroutine(strawCoroutine);
            strawCoroutine = null;
            tavernStraw.trackTo = null;
        }

        /// <summary>
        /// Loops forever until stopped, handing the shared straw to this competitor every 5 to 10
        /// random seconds, counted down frame by frame.
        /// </summary>
        IEnumerator supStrawCoroutine()
        {
            float waitSeconds = 0;
            while (true)
            {
                waitSeconds = Random.Range(5f, 10f);

                while (waitSeconds > 0)
                {
                    yield return null;
                    waitSeconds -= Time.deltaTime;
                }

                tavernStraw.SetDrinker(myAnim, faceStrawTrackingPoint, audioSource);
            }
        }

        void OnCollisionEnter(Collision col)
        {
            // Ignored while at the table, while the prompt is already shown, or when the collision
            // is not with a ball person.
            if (atTable || playerApproached || BallPersonHelpers.GetBallPersonFromCollision(col) == null)
            {
                return;
            }

            playerApproached = true;

            iTween.ScaleTo(buttonPrompt.gameObject, buttonPromptScale, 0.35f);
            // Only one prompt is visible at a time, so every other competitor's prompt is hidden
            // first.
            RemoveOtherCompetitorsButtonPrompt();

            tavernInteriorScene.promptCompetitor = this;
        }

        internal void SendToTheTable()
        {
            // player can press button to send this gremlin to the table
            StopStrawSup();
            atTable = true;
            playerApproached = false;

            if (tavernInteriorScene.promptCompetitor == this)
            {
                tavernInteriorScene.promptCompetitor = null;
            }

            iTween.ScaleTo(buttonPrompt.gameObject, Vector3.zero, 0.25f);

            // Runs on the collision delegate's component, not the scene, and sipping is not
            // restarted here; ReturnFromTable restarts it later.
            myCollisionDelegate.StartCoroutine(challengeSequence());
        }

        public void RemoveButtonPrompt()
        {
            if (!playerApproached)
            {
                return; // escape for looping through all competitors
            }

            playerApproached = false;

            if (tavernInteriorScene.promptCompetitor == this)
            {
                tavernInteriorScene.promptCompetitor = null;
            }

            iTween.ScaleTo(buttonPrompt.gameObject, Vector3.zero, 0.5f);

            StartStrawSup();
        }

        /// <summary>
        /// The marker is lowered whenever it is up, even for a competitor that never went to the
        /// table, such as one whose marker stayed up in Setup because it was just played.
        /// </summary>
        void ReturnFromTable()
        {
            if (markerUp)
            {
                iTween.MoveTo(myMarker.gameObject, markerActivePosition + (Vector3.down * 3), 1);
                markerUp = false;
            }

            if (!atTable)
            {
                return;
            }

            SFXController.Play("TAVERN_MOVE_TO_BAR_" + name, audioSource);
            atTable = false;

            myAnim.Play("Return");
            StartStrawSup();
        }

        /// <summary>
        /// Timeline after the button press: talk at 0 s, the others return at 1 s, this one moves
        /// at 2 s, and at 3 s its marker rises and the chalkboard shows its level.
        /// </summary>
        IEnumerator challengeSequence()
        {
            markerUp = true;
            SFXController.Play("TAVERN_CHAT_MOVE_TO_TABLE_" + name, audioSource);
            myAnim.Play("Talk", 1);

            yield return new WaitForSeconds(1);

            ReturnOtherCompetitors();
            yield return new WaitForSeconds(1);

            myAnim.Play("Move");
            yield return new WaitForSeconds(1);

            iTween.MoveTo(myMarker.gameObject, markerActivePosition, 1);
            tavernInteriorScene.DrawBlackBoard(myMarker);
        }

        public void ReturnOtherCompetitors()
        {
            for (int i = 0; i < tavernInteriorScene.competitors.Length; i++)
            {
                if (tavernInteriorScene.competitors[i] != this)
                {
                    tavernInteriorScene.competitors[i].ReturnFromTable();
                }
            }
        }

        public void RemoveOtherCompetitorsButtonPrompt()
        {
            for (int i = 0; i < tavernInteriorScene.competitors.Length; i++)
            {
                if (tavernInteriorScene.competitors[i] != this)
                {
                    tavernInteriorScene.competitors[i].RemoveButtonPrompt();
                }
            }
        }
    }

    public TavernCompetitor[] competitors;
    TavernCompetitor _promptCompetitor;

    internal LevelMarker currentLevelMarker;
    public Sprite boardSpriteWin;
    public Sprite boardSpriteLose;
    public Sprite boardSpriteDefault;

    public Sprite[] levelMarkerInstructionSprites;

    public SpriteRenderer boardSpriteRenderer;
    public SpriteRenderer boardRubbedSpriteRenderer;
    Sprite nextSprite;
    bool buttonDown;

    Animator anim;

    public AudioClip music;



    /// <summary>
    /// Setting this also points the white ball's gaze at the competitor's collider, or clears the
    /// gaze on null, so the two stay in sync.
    /// </summary>
    internal TavernCompetitor promptCompetitor
    {
        get { return _promptCompetitor; }
        set
        {
            _promptCompetitor = value;

            if (_promptCompetitor != null)
            {
                BallPerson.WhiteBall1.lookAtThis = _promptCompetitor.myCollider.transform;
            }
            else
            {
                BallPerson.WhiteBall1.lookAtThis = null;
            }
        }
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    private void Start()
    {
        for (int i = 0; i < competitors.Length; i++)
        {
            competitors[i].Setup(this);
        }
        anim = GetComponent<Animator>();

        // A completed last level takes precedence over being kicked out; with neither flag set the
        // default board is shown.
        if (GameController.Instance.completedLastLevel)
        {
            boardSpriteRenderer.sprite = boardSpriteWin;
        }
        else if (GameController.Instance.kickedOutOfLastLevel)
        {
            boardSpriteRenderer.sprite = boardSpriteLose;
        }
        else
        {
            boardSpriteRenderer.sprite = boardSpriteDefault;
        }

        GameController.Instance.CurrentScene = GameController.SceneTypes.Tavern;
        GameController.Instance.tavernFileName = SceneManager.GetActiveScene().name;
    }

    /// <summary>
    /// The current board sprite is copied to the rubbed renderer first so it stays visible while
    /// the scrub animation plays. A null marker falls back to the default board, otherwise the
    /// instruction sprite at the marker's localIndex is used.
    /// </summary>
    internal void DrawBlackBoard(LevelMarker _marker)
    {
        boardRubbedSpriteRenderer.sprite = boardSpriteRenderer.sprite;
        boardRubbedSpriteRenderer.enabled = true;

        currentLevelMarker = _marker;
        // Setting both fields to the same marker keeps the check in FixedUpdate from redrawing
        // again on the next step.
        LevelMarker.selectedMarker = _marker;

        if (currentLevelMarker != null)
        {
            nextSprite = levelMarkerInstructionSprites[currentLevelMarker.localIndex];
        }
        else
        {
            nextSprite = boardSpriteDefault;

        }

        anim.Play("Scrub", 0, 0);
    }

    private void FixedUpdate()
    {
        // The player's rigidbody is kinematic whenever its walk speed is zero, so collisions and
        // forces do not move it while idle.
        WhiteBallController.P1.ballPerson.rb.isKinematic = WhiteBallController.P1.ballPerson.currentWalkSpeed == 0;

        // Redraws the board when something else changes the selected marker.
        if (currentLevelMarker != LevelMarker.selectedMarker)
        {
            DrawBlackBoard(LevelMarker.selectedMarker);
        }

        // The prompt is withdrawn once the player leaves a 0.75 radius on the XZ plane around the
        // prompted competitor.
        if (promptCompetitor != null && !RugsUtilities.IsWithinRadiusXZ(BallPerson.WhiteBall1.GetPosition(), promptCompetitor.myCollider.transform.position, 0.75f))
        {
            promptCompetitor.RemoveButtonPrompt();
        }

        // Edge detection for the OK button: buttonDown only becomes true when a competitor is
        // sent, so holding the button with nobody prompted still sends the next competitor the
        // player walks up to. Only the first competitor with a prompt is sent per press.
        if (buttonDown && !BallPerson.WhiteBall1.whiteBallController.player.Input.GetOKButton())
        {
            buttonDown = false;
        }
        else if (BallPerson.WhiteBall1.whiteBallController.player.Input.GetOKButton() && !buttonDown)
        {
            for (int i = 0; i < competitors.Length; i++)
            {
                if (competitors[i].playerApproached)
                {
                    // send competitor to table
                    competitors[i].SendToTheTable();
                    buttonDown = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Called mid-scrub so the new board sprite appears while the rubbing hides the change.
    /// </summary>
    public void NotifyScrubAnimationMidPoint()
    {
        boardSpriteRenderer.sprite = nextSprite;
    }
}
