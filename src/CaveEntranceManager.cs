/*
 * Steers ball people through a cave entrance trigger: balls entering from the low-z side are
 * pushed along +z into the cave, and balls entering from the other side are pushed back along -z.
 * When a ball leaves the trigger on the high-z side it is potted into a secret hole, which throws
 * out a bone, or, if White or Black, placed back at the exit point. Balls leaving on the low-z
 * side are given walk actions away from the cave. Once enough balls are potted, the stored balls
 * are released one at a time, and after the last one leaves the trigger a coroutine closes the
 * cave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class CaveEntranceManager : MonoBehaviour
{
    /// <summary>
    /// One pre-placed ball person in the release queue; its waitBeforeRelease counts down in Update
    /// only while it is the current entry.
    /// </summary>
    [Serializable]
    public struct BallStore
    {
        public BallPerson ballPerson;

        public float waitBeforeRelease;

        public float speed;

        /// <summary>
        /// When true the released ball is knocked over and launched along -z at speed 170 with mass
        /// 10; otherwise it is made to stand.
        /// </summary>
        public bool rolling;

        public Vector3 targetPosition;
    }

    /// <summary>
    /// Balls that entered from the low-z side; Update drives them along +z every frame until they
    /// leave the trigger.
    /// </summary>
    private List<BallPerson> ballPeopleOnWayIn;

    private List<BallPerson> ballPeopleOnWayOut;

    public CaveEntranceManager.BallStore[] ballStore;

    /// <summary>
    /// Index of the next ballStore entry to release; it only ever increases.
    /// </summary>
    private int currentBallStoreBall;

    /// <summary>
    /// Number of ball people inside the trigger; camera focus is added on the change from 0 to 1
    /// and removed on the change back to 0.
    /// </summary>
    private int caveEntranceBallCount;

    /// <summary>
    /// Compared with == after pottedCount is incremented, so the release fires once, on exactly
    /// this count; a value of 0 never matches.
    /// </summary>
    public int potThisManyBeforeReleasingTheStore = 2;

    private int pottedCount;

    private bool releaseBallStore;

    internal bool ballStoreComplete;

    private Vector3 tv;

    private int secretHoleIndex;

    public SphereCollider caveEntranceCameraArea;

    private CapsuleCollider capsuleCollider;

    public Vector3 targetCaveFacePosition;

    /// <summary>
    /// Bones parked kinematic far above the scene in Start and thrown out one per pot until they
    /// run out.
    /// </summary>
    public Rigidbody[] boneStore;

    private int boneStoreCurrentIndex;

    /// <summary>
    /// Floor speed for balls rolling through the cave.
    /// </summary>
    private float minCaveRollSpeed = 15f;

    private AudioSource audioSource;

    public Animator closeAnimation;

    private void Start()
    {
        this.ballPeopleOnWayIn = new List<BallPerson>();
        this.ballPeopleOnWayOut = new List<BallPerson>();
        this.tv = Vector3.zero;
        this.releaseBallStore = (this.ballStoreComplete = false);
        this.capsuleCollider = base.GetComponent<CapsuleCollider>();
        for (int j = 0; j < this.boneStore.Length; j++)
        {
            this.boneStore[j].isKinematic = true;
            // Parks each bone 1000 units up, out of play until PotTheBall throws it.
            this.boneStore[j].transform.position = Vector3.up * 1000f;
        }
        this.boneStoreCurrentIndex = 0;
        // Dedicated source for the bone and cave door sounds.
        this.audioSource = base.gameObject.AddComponent<AudioSource>();
        LevelController.instance.AddCheat("Quick pot the reds", new Rugs.XNet.Unity.UI.DebugMenuItemToggle.Toggle(this.CheatPotAllTheReds));
    }

    private void CheatPotAllTheReds()
    {
        // Pots every Red ball directly, so each one counts toward the release threshold just like
        // a real pot.
        int i = BallManager.GetBallCount();
        while (--i >= 0)
        {
            BallPerson ball = BallManager.GetBall(i);
            if (ball.ballPersonType == BallPerson.BallPersonType.Red)
            {
                this.PotTheBall(ball);
            }
        }
    }

    private void Update()
    {
        // Standing balls walk at angle π/2 and speed 30; rolling balls get velocity along +z at no
        // less than minCaveRollSpeed, so a ball rolling at 8 moves at 15, while one at 20 keeps 20
        // but is turned to +z.
        int i = this.ballPeopleOnWayIn.Count;
        while (--i >= 0)
        {
            BallPerson ballPerson = this.ballPeopleOnWayIn[i];
            if (ballPerson.isStanding())
            {
                float currentWalkAngle = 1.57079637f;
                ballPerson.currentWalkAngle = currentWalkAngle;
                ballPerson.targetWalkAngle = currentWalkAngle;
                ballPerson.currentWalkSpeed = 30f;
            }
            else
            {
                ballPerson.rb.velocity = Vector3.forward * Mathf.Max(this.minCaveRollSpeed, ballPerson.rb.velocity.magnitude);
            }
        }
        // Mirror of the inbound loop: walk angle -π/2 at speed 45, or velocity along -z.
        int j = this.ballPeopleOnWayOut.Count;
        while (--j >= 0)
        {
            BallPerson leavingBall = this.ballPeopleOnWayOut[j];
            if (leavingBall.isStanding())
            {
                float exitWalkAngle = -1.57079637f;
                leavingBall.currentWalkAngle = exitWalkAngle;
                leavingBall.targetWalkAngle = exitWalkAngle;
                leavingBall.currentWalkSpeed = 45f;
            }
            else
            {
                leavingBall.rb.velocity = Vector3.back * Mathf.Max(this.minCaveRollSpeed, leavingBall.rb.velocity.magnitude);
            }
        }
        // Waits run one after another, because only the current entry ticks; with waits of 0.5 and
        // 1 on the second and third entries, they appear 0.5 s and then a further 1 s after the
        // first.
        if (this.releaseBallStore)
        {
            this.ballStore[this.currentBallStoreBall].waitBeforeRelease -= Time.deltaTime;
            if (this.ballStore[this.currentBallStoreBall].waitBeforeRelease <= 0f)
            {
                this.ReleaseCurrentBallStoreBall();
            }
        }
    }

    private void PlaceBallInExitPosition(BallPerson ballPerson)
    {
        ballPerson.MoveToLayer(KEY.LAYER_IGNORE_BALL);
        // Places the ball 4 units below and 6 units along +z from the entrance, on the high-z
        // side, so if it enters the trigger again it is classed as leaving.
        ballPerson.rb.position = base.transform.position + Vector3.down * 4f + Vector3.forward * 6f;
        ballPerson.MakeBallStand(true);
    }

    public void OnTriggerEnter(Collider other)
    {
        BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(other);
        if (ballPersonFromCollider != null)
        {
            if (this.caveEntranceBallCount == 0)
            {
                CameraManager.instance.AddFocusItem(base.gameObject, 2);
            }
            this.caveEntranceBallCount++;
            ballPersonFromCollider.ignoreFocus = true;
            if (ballPersonFromCollider.playerControlled)
            {
                ballPersonFromCollider.whiteBallController.disablePlayerControl = true;
            }
            // The direction is fixed once on entry by comparing z values; player control stays off
            // until NotifyBallArrivedOutsideCave runs.
            if (ballPersonFromCollider.GetZ() < base.transform.position.z)
            {
                this.ballPeopleOnWayIn.Add(ballPersonFromCollider);
                ballPersonFromCollider.MoveToLayer(KEY.LAYER_SPECIAL_ITEM);
            }
            else
            {
                ballPersonFromCollider.MoveToLayer(KEY.LAYER_BALL_IGNORE_SPECIAL_ITEM);
                this.ballPeopleOnWayOut.Add(ballPersonFromCollider);
            }
        }
    }

    /// <summary>
    /// Called at the end of the walk actions queued in OnTriggerExit to give control back to the
    /// player.
    /// </summary>
    public void NotifyBallArrivedOutsideCave(BallPerson ballPerson)
    {
        if (ballPerson.playerControlled)
        {
            ballPerson.whiteBallController.disablePlayerControl = false;
            ballPerson.playFaceAnimation(KEY.Sad, true);
        }
    }

    private void PotTheBall(BallPerson ballPerson)
    {
        ballPerson.CameraFocusEnd(false);
        ballPerson.ignoreFocus = true;
        // Moves the ball to the secret hole position through TableManager.
        ballPerson.rb.transform.position = TableManager.instance.GetHolePosition(this.secretHoleIndex);
        this.pottedCount++;
        if (this.boneStore.Length > this.boneStoreCurrentIndex)
        {
            Rigidbody rigidbody = this.boneStore[this.boneStoreCurrentIndex];
            // The bone appears half the capsule height behind the entrance centre along -z.
            rigidbody.transform.position = base.transform.position + Vector3.back * this.capsuleCollider.height * 0.5f;
            rigidbody.isKinematic = false;
            // Random impulse: 300 to 550 along -z, 300 to 450 up and -140 to 140 sideways.
            rigidbody.AddForce(Vector3.back * UnityEngine.Random.Range(300f, 550f) + Vector3.up * UnityEngine.Random.Range(300f, 450f) + Vector3.left * UnityEngine.Random.Range(-140f, 140f));
            SFXController.Play("SKELETON_BONE_THROWN_OUT", this.audioSource, -1f, -1f, false);
            this.boneStoreCurrentIndex++;
        }
        if (this.potThisManyBeforeReleasingTheStore == this.pottedCount)
        {
            this.ReleaseBallStore();
        }
    }

    private void ReleaseBallStore()
    {
        this.releaseBallStore = true;
        CameraManager.instance.SetSoloTarget(this.caveEntranceCameraArea);
        // The first entry is released at once, and its own wait is ignored.
        this.ReleaseCurrentBallStoreBall();
    }

    private void ReleaseCurrentBallStoreBall()
    {
        CaveEntranceManager.BallStore ballStore = this.ballStore[this.currentBallStoreBall];
        BallPerson ballPerson = ballStore.ballPerson;
        // A null entry still uses up a slot, so the index and the completion check advance anyway.
        if (ballPerson != null)
        {
            ballPerson.gameObject.SetActive(true);
            ballPerson.freeze = false;
            this.PlaceBallInExitPosition(ballPerson);
            if (ballStore.rolling)
            {
                ballPerson.attemptKnockOver(0f, true);
                ballPerson.rb.velocity = Vector3.back * 170f;
                ballPerson.rb.mass = 10f;
            }
            else
            {
                ballPerson.MakeBallStand(true);
            }
            ballPerson.forceIsOnTableTrue = true;
        }
        this.currentBallStoreBall++;
        // After the last entry the countdown stops, the store is marked complete and the camera
        // solo target is cleared.
        if (this.currentBallStoreBall >= this.ballStore.Length)
        {
            this.releaseBallStore = false;
            this.ballStoreComplete = true;
            CameraManager.instance.SetSoloTarget(null);
        }
    }

    private void CloseCave()
    {
        SFXController.Play("SKELETON_CAVEDOOR_SHUT", this.audioSource, -1f, -1f, false);
        // With isTrigger off the capsule becomes solid, and growing its height by 6 and radius by
        // 20 blocks the whole entrance.
        this.capsuleCollider.isTrigger = false;
        this.capsuleCollider.height += 6f;
        this.capsuleCollider.radius += 20f;
        this.closeAnimation.Play("Close");
    }

    private IEnumerator WaitForWhiteBallToBeClearAndCloseCave()
    {
        // Yields each frame until the white ball's z is at most 125, then pots any ball still
        // beyond z 126 before shutting the door.
        while (BallPerson.WhiteBall1.positionStore.z > 125f)
        {
            yield return null;
        }
        for (int i = 0; i < BallManager.GetBallCount(); i++)
        {
            BallPerson ball = BallManager.GetBall(i);
            if (ball.positionStore.z > 126f)
            {
                ball.BallPottedStart(false);
            }
        }
        this.CloseCave();
        yield break;
    }

    public void OnTriggerExit(Collider other)
    {
        BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(other);
        if (ballPersonFromCollider != null)
        {
            // The close coroutine starts only when the trigger empties after the store is
            // complete.
            this.caveEntranceBallCount--;
            if (this.caveEntranceBallCount == 0)
            {
                CameraManager.instance.RemoveFocusItem(base.gameObject, true);
                if (this.ballStoreComplete)
                {
                    base.StartCoroutine(this.WaitForWhiteBallToBeClearAndCloseCave());
                }
            }
            ballPersonFromCollider.currentWalkSpeed = 0f;
            ballPersonFromCollider.MoveToLayer(KEY.LAYER_BALL);
            if (ballPersonFromCollider.playerControlled)
            {
                ballPersonFromCollider.playFaceAnimation(KEY.Sad, true);
            }
            // A ball that ends up on the low-z side is leaving the cave, so it is sent outward;
            // otherwise it has gone in.
            if (ballPersonFromCollider.GetZ() < base.transform.position.z)
            {
                this.tv = base.transform.position;
                if (ballPersonFromCollider.ballPersonType == BallPerson.BallPersonType.Skeleton)
                {
                    // Skeletons queue by how many balls remain inside: with 2 still in, the first
                    // target is 135 + 2 × 6.6 = 148.2 units along -z, then a short step a further
                    // 9 units along -z.
                    this.tv.z -= 135f + (float)this.caveEntranceBallCount * 6.6f;
                    ballPersonFromCollider.ballActions.WalkTo(ballPersonFromCollider, this.tv, 25f, 50f, false, true).WalkTo(ballPersonFromCollider, this.tv - Vector3.forward * 9f, 2f, 50f, true, true).CallFunction(ballPersonFromCollider, new BallAction.FunctionCall(this.NotifyBallArrivedOutsideCave), 0f, true);
                    this.tv.x += (float)this.caveEntranceBallCount * 3f;
                }
                else
                {
                    // Other balls scatter within 30 units either side and 150 to 160 units along
                    // -z.
                    this.tv.x += UnityEngine.Random.Range(-30f, 30f);
                    this.tv.z -= UnityEngine.Random.Range(150f, 160f);
                    ballPersonFromCollider.ballActions.WalkTo(ballPersonFromCollider, this.tv, 25f, 50f, true, true).CallFunction(ballPersonFromCollider, new BallAction.FunctionCall(this.NotifyBallArrivedOutsideCave), 0f, true);
                }
                this.ballPeopleOnWayOut.Remove(ballPersonFromCollider);
                // Undoes the forceIsOnTableTrue that ReleaseCurrentBallStoreBall set.
                ballPersonFromCollider.forceIsOnTableTrue = false;
                ballPersonFromCollider.ignoreFocus = false;
            }
            else
            {
                this.ballPeopleOnWayIn.Remove(ballPersonFromCollider);
                // White and Black balls are never potted here; they are put back at the exit point
                // instead.
                if (ballPersonFromCollider.ballPersonType != BallPerson.BallPersonType.White && ballPersonFromCollider.ballPersonType != BallPerson.BallPersonType.Black)
                {
                    this.PotTheBall(ballPersonFromCollider);
                }
                else
                {
                    this.PlaceBallInExitPosition(ballPersonFromCollider);
                }
            }
        }
    }
}
