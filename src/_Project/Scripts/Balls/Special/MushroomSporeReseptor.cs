/*
 * Counts down the shapes in shapeContainer, plays a receive animation for each used shape and a
 * finish animation after the last one, and births a mushroom ball at ballShape when NotifyEnded is
 * called.
 */
using UnityEngine;

public class MushroomSporeReseptor : MonoBehaviour {

    private int shapeCount;
    public Transform shapeContainer;
	
    private Animator anim;

    public Transform ballShape;

	// Use this for initialization
	void Start () {
        anim = GetComponent<Animator>();
        // The count is read once here, so NotifyShapeUsed depends on Start having run.
        shapeCount = shapeContainer.childCount;
	}

    public void NotifyEnded()
    {
        anim.Play("Empty");
        BallBehaviourMushroom.CreateMushroom(ballShape.position, BallBehaviourMushroom.MushroomBallStates.Birthing);
    }

    public void NotifyShapeUsed()
    {
        shapeCount--;
        if(shapeCount <= 0)
        {
            anim.Play("Finished");
        }
        else
        {
            anim.Play("Recieve");
        }
    }

	// Update is called once per frame
	void Update () {
		
	}
}
