/*
 * Plays a one-time ending cutscene in which the camera locks onto this object's sphere collider, a
 * sound plays, and after 1.4 seconds the "KingEnding" animation starts. It is triggered either by
 * a registered cheat or when the eight ball becomes magic. ShowHorse and Show8Ball then set the
 * horses running and hand physics back to the three pinned balls.
 */
using UnityEngine;
using System.Collections;
using Rugs.XNet.Unity.UI;
using Rugs;

public class KingsOutroController : MonoBehaviour 
{
	public BallPerson horseBall;
    public BallPerson horseBall2;
    public BallPerson eightBall;
	public Transform horsePin;
	public Transform horsePin2;
	public Transform eightPin;
	SphereCollider sphereCollider;
	bool playedOutro = false;
	Animator anim;
    bool playingOutro = false;
	// Use this for initialization
	void Start () 
	{
		anim = GetComponent<Animator>();
		sphereCollider = GetComponent<SphereCollider>();
		// All three balls start pinned to their transforms with no offset, so the animation drives
		// them until Show8Ball releases them.
		horseBall.SetPinToTransform(horsePin, Vector3.zero);
        horseBall2.SetPinToTransform(horsePin2, Vector3.zero);
        eightBall.SetPinToTransform(eightPin, Vector3.zero);

		LevelController.instance.AddCheat("Play King Outro", StartOutro);
	}
	
    public void StartOutro()
    {
        if (playedOutro) return;
        StartCoroutine(OutroCoRoutine());        
    }
    
    IEnumerator OutroCoRoutine()
    {
        // StartCoroutine runs this body synchronously up to the first yield, so the flag is set
        // before StartOutro returns and repeat calls are ignored.
        playedOutro = true;
        playingOutro = true;
        CameraManager.instance.SetSoloTarget(sphereCollider);
        SFXController.Play("JOUSTING_8BALL_JUMPS_ON_HORSE", LevelController.instance.audioSourceNoneLooping);
        yield return new WaitForSeconds(1.4f);
        anim.Play("KingEnding");
    }
	// Update is called once per frame
	void Update () 
	{
		if (!playedOutro && eightBall.isMagic)
		{
			StartOutro();
		}
        if (playingOutro)
        {
            // The solo camera target is reasserted every frame while the outro plays.
            CameraManager.instance.SetSoloTarget(sphereCollider);
        }	
    }

	public void ShowHorse()
	{
		horseBall.playAnimation("Run");
		horseBall2.playAnimation("Run");
	}

	public void Show8Ball()
	{
        // Stops Update from reasserting the camera lock before the solo target is cleared below.
        playingOutro = false;
		horseBall.RemovePin();
        horseBall2.RemovePin();
        // Chained assignment makes all three bodies non-kinematic so physics moves them again
        // after unpinning.
        eightBall.rb.isKinematic = horseBall2.rb.isKinematic = horseBall.rb.isKinematic = false;
		horseBall.GetBehaviourByType<BallBehaviourHorse>().AddRider(eightBall);
		eightBall.faceManager.forceRoll = false;
		eightBall.ballPersonState = BallPerson.BallPersonState.StateIdle;
        CameraManager.instance.SetSoloTarget(null);
    }
}
