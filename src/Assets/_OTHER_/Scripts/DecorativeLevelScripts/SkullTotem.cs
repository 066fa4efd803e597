/*
 * Drives a totem whose animator LegCount follows how many bones nearby skeletons show, ending in a
 * launch of two balls and a hole in the table. Each Update, until Completed is set, it finds the
 * nearest skeleton per row and passes the largest bone count among those within 30 units to
 * SetActiveCount. That method switches the ring sounds, the row flags and the animator value.
 * Until NotifyFireBlackBall runs, the black ball is pinned to an anchor and kept in camera focus;
 * that call frees both balls and cuts the hole.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkullTotem : MonoBehaviour
{
    public float angleOffset = -90;
    private bool isSinking;
    public GameObject[] ballFaces;
    private bool[] isActive;
    private int[] states;
    private BallBehaviourSkeleton[] closestSkeletonByRow;
    private float[] minDistSqByRow;
    private float[] facingAngle;
    private float[] activatingTimer;
    private int currentActiveSkullCount;

    private Vector3 lookPosition;
    private Vector3 startPosition;
    private int currentActiveSkullRows;
    private bool Completed;
    private bool blackBallFired;
    

    public Transform pinBlackBallToThis;

    public BallPerson blackBall;
    public BallPerson stoneBall;
    public Vector3 blackBallOffset;
    private Animator anim;
    private AudioSource audioSource;
    public Transform glowRingTransform;
    public CaveEntranceManager myCaveEntranceManager;
    private Vector3 tv;
    private int legCountHash;

    void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        anim = GetComponent<Animator>();
        closestSkeletonByRow = new BallBehaviourSkeleton[3];
        minDistSqByRow = new float[3];
        activatingTimer = new float[3];
        facingAngle = new float[3];
        isActive = new bool[3];
        

        startPosition = ballFaces[0].transform.localPosition;
        LevelController.instance.AddCheat("End Totem", CheatEndTotem);
        // The stone ball stays hidden on the floor-only layer until NotifyFireBlackBall shows it.
        stoneBall.Hide(false, true);
        stoneBall.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
        legCountHash = Animator.StringToHash("LegCount");
    }

    public void CheatEndTotem()
    {
        StartCoroutine(cheat());
    }

    IEnumerator cheat()
    {
        // Eight bones gives the full animation state; Completed then stops Update from recomputing
        // the count.
        SetActiveCount(8);
        Completed = true;
        yield return new WaitForSeconds(2.0f);
    }

    void Update()
    {
        glowRingTransform.localEulerAngles += Vector3.forward * Time.deltaTime * Random.Range(40f, 360f);
        if (!Completed)
        {
            
            if (BallBehaviourSkeleton.skeletons == null|| BallBehaviourSkeleton.skeletons.Count == 0)
            {
                // With no skeletons left and the cave's ball store complete, LegCount goes
                // straight to 8, bypassing SetActiveCount, so no sound or row flag changes.
                if (myCaveEntranceManager.ballStoreComplete)
                {
                    anim.SetInteger(legCountHash, 8);
                }
                else
                {
                    
                    UpdateHeadPositions();
                }
            }
            else
            {
                UpdateHeadPositions();
            }
        }

        if (!blackBallFired)
        {

            CameraManager.instance.AddFocusItem(blackBall, 0);
            blackBall.rb.transform.position = pinBlackBallToThis.transform.position + blackBallOffset;

        }
    }

    public void NotifyStartTotemEnd()
    {
        Completed = true;
    }

    public void NotifyFireBlackBall()
    {

        blackBallFired = true;
        blackBall.freeze = false;
        blackBall.attemptKnockOver(0, true);
        blackBall.rb.velocity = Vector3.up * 60f + Vector3.left * 30f;


        //Quick Way to Push the Skeletons
        stoneBall.ballActions.MoveToLayer(stoneBall, KEY.LAYER_FLOOR_ONLY).Wait(1.0f).MoveToLayer(stoneBall, KEY.LAYER_BALL);
        // The stone ball starts 7.5 units below the black ball and stays on the floor-only layer
        // for one second before joining the ball layer. It is thrown up and right while the black
        // ball goes up and left.
        stoneBall.rb.transform.position = blackBall.rb.transform.position + Vector3.down * 7.5f;
        stoneBall.Show(false);
        stoneBall.freeze = false;
        stoneBall.attemptKnockOver(0, true);
        stoneBall.rb.velocity = Vector3.up * 70f + Vector3.right * 20f;

        Vector3 hole = transform.position;
        hole.y = 0;
        hole.z -= 7f;
        hole.x += 12.4f;
        // The hole sits at floor height, 12.4 units right of and 7 units back from the totem, with
        // size 7.
        TableManager.instance.MakeHoleHere(hole, 7f);
        

    }

    public void NotifyTotemEnded()
    {

        anim.speed =0;
    }

    private void UpdateHeadPositions()
    {
        GetClosesetSkeletonDataAndActivations();
        for (int i = 0; i < isActive.Length; i++)
        {
            if (isActive[i] || closestSkeletonByRow[i] == null ||activatingTimer[i] >0)
            {
                // Only positive timers count down; the outer test cannot exclude one, because a
                // positive timer already satisfies it.
                if (activatingTimer[i] > 0) activatingTimer[i] -= Time.deltaTime;
            }
        }

    }

    private void GetClosesetSkeletonDataAndActivations(float lookDistance = 150, float activationDistance = 30)
    {
        

        for (int j = 0; j < 3; j++)
        {
            closestSkeletonByRow[j] = null;
        }
        // Each row's best distance starts at lookDistance squared (22,500 by default), so
        // skeletons more than 150 units away are never picked.
        float[] unbounded = new float[] { lookDistance*lookDistance, lookDistance * lookDistance, lookDistance * lookDistance};
        int boneCountMaxSeen = 0;
        if (BallBehaviourSkeleton.skeletons != null)
        {
            for (int i = BallBehaviourSkeleton.skeletons.Count; --i >= 0;)
            {
                BallBehaviourSkeleton boss = BallBehaviourSkeleton.skeletons[i];
                if (boss.rowCount > 0)
                {
                

                    // Row is rowCount - 2 clamped to 0..2: a rowCount of 1 or 2 maps to row 0, 3
                    // to row 1, and 4 or more to row 2.
                    int rowOfBoss = Mathf.Max(Mathf.Min(2, boss.rowCount-2), 0);
                    int bonesVisible = boss.currentBonesCount;
                    float distSq = Vector3.SqrMagnitude(boss.ballPerson.GetPosition() - transform.position);
                    if (unbounded[rowOfBoss] == -1 || distSq < unbounded[rowOfBoss])
                    {
                        unbounded[rowOfBoss] = distSq;
                        closestSkeletonByRow[rowOfBoss] = boss;
                        
                        // Bones count only from a skeleton that is the nearest so far in its row
                        // and within 30 units (900 squared).
                        if (activationDistance * activationDistance >= distSq)
                        {
                            boneCountMaxSeen = Mathf.Max(boneCountMaxSeen, bonesVisible);
                        }
                    }

                }
            }
        }

        SetActiveCount(boneCountMaxSeen);
    }

    private void SetActiveCount(int bones)
    {
        if (currentActiveSkullCount == bones)
        {
            return;
        }
        // Starting from zero, the loop sound plays even when the new count is 8, because that
        // branch is checked first; takeoff plays only when 8 is reached from a nonzero count.
        if(currentActiveSkullCount == 0)
        {

            Rugs.SFXController.Play("SKELETON_RINGOFLIGHTLOOP1", audioSource, -1, -1, false);
        }else if(bones == 0)
        {
            audioSource.Stop();
        }else if(bones == 8)
        {
            Rugs.SFXController.Play("SKELETON_RINGOFLIGHT_TAKEOFF", audioSource, -1, -1, false);
        }
        // Rows equal ceil(bones / 2) - 2 clamped to 0..2: 4 bones gives 0 rows, 5 or 6 give 1, and
        // 7 or 8 give 2, so the third flag is never set here.
        currentActiveSkullRows = (int)Mathf.Max(Mathf.Min(2, Mathf.Ceil(bones / 2f) - 2), 0);

        for (int i = 0; i < currentActiveSkullRows; i++)
        {
            if (!isActive[i])
            {
                isActive[i] = true;
            }

        }
        for (int i = currentActiveSkullRows; i < 3; i++)
        {
            if (isActive[i])
            {
                isActive[i] = false;
            }
        }

        currentActiveSkullCount = bones;
        anim.SetInteger(legCountHash, bones);

    }

    
}
