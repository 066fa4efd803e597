/*
 * Carries a food object on a plate that rides on a BallHat. AddFood parks the food kinematically
 * at the joint's anchor. When the hat is worn, the food becomes a dynamic body held by the hat's
 * ConfigurableJoint. Discard (also triggered from Update when the food is deactivated) and
 * NotifyHatOff detach the food, scatter the plate sprites into the scene and remove or push away
 * the plate.
 */
using UnityEngine;
using System.Collections;

public class BallHatPlate : MonoBehaviour {

	BallHat hat;
	public GameObject Food;
	ConfigurableJoint spring;
	Rigidbody body;
	bool wornYet;
	public SpriteRenderer[] plateBits;
	Rigidbody foodbody;

	public bool isDestroyed;
	public bool DestroyOnDiscard = true;
	public float DiscardForce = 10;

	void Awake () {
		hat = GetComponent<BallHat>();
		// These assignments replace any callback already set on the hat rather than adding to it.
		hat.NotifyHatOn = new BallHat.FunctionCall(NotifyHatOn);
		hat.NotifyHatOff = new BallHat.FunctionCall(NotifyHatOff);
		spring = hat.gameObject.GetComponent<ConfigurableJoint>();
		body = GetComponent<Rigidbody>();
		if(Food != null)
		{
			AddFood(Food);
		}
	}
	void NotifyHatOn(){
		if(Food != null)
		{
			wornYet = true;
			// The food is moved to the anchor's world position and connectedAnchor is zeroed, so
			// the joint starts with no offset between the two bodies.
			Food.transform.position = spring.transform.TransformPoint(spring.anchor);
			spring.connectedAnchor = Vector3.zero;
			foodbody = Food.GetComponent<Rigidbody>();
			spring.connectedBody = foodbody;
			foodbody.isKinematic = false;
			Food.layer = KEY.LAYER_FLOOR_ONLY;
		}
	}
	public void Discard()
	{
		for(int i = 0, l = plateBits.Length;i<l;i++)
		{
			SpriteRenderer plateBit = plateBits[i];
			plateBit.gameObject.SetActive(true);
			plateBit.transform.parent = null;
			
		}
		// Unlike NotifyHatOff, this assumes Food and foodbody are set.
		foodbody.isKinematic = false;
		spring.connectedBody = null;
		Food.layer = KEY.LAYER_SPECIAL_ITEM;
		if(DestroyOnDiscard)
		{
			Destroy(this.gameObject);
		}
		else
		{
			// Dropping y keeps the push horizontal, so its size is at most DiscardForce; for
			// example (0.6, 0.8, 0) becomes (0.6, 0, 0), an impulse of 6 when DiscardForce is 10.
			Vector3 randomDir = Random.onUnitSphere;
			randomDir.y = 0;
			body.AddForce(randomDir*DiscardForce, ForceMode.Impulse);
		}
		// Clearing Food stops Update from calling Discard again on later frames.
		Food = null;
	}
	void NotifyHatOff(){
		spring.connectedBody = null;
		for(int i = 0, l = plateBits.Length;i<l;i++)
		{
			SpriteRenderer plateBit = plateBits[i];
			plateBit.gameObject.SetActive(true);
			plateBit.transform.parent = null;

		}
		if(Food != null)
		{
			foodbody.isKinematic = false;
			Food.layer = KEY.LAYER_SPECIAL_ITEM;

            var animator = Food.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.Play("Idle");
                animator.Update(0f);
                animator.enabled = false;
            }
        }
		Destroy(this.gameObject);

        // Destroy only takes effect at the end of the frame, so this flag is still set on the live
        // component.
        isDestroyed = true;
	}

    void Update()
	{
		if(Food!=null && Food.activeSelf == false)
		{
			Discard();
		}
		// wornYet only becomes true when NotifyHatOn runs with food present; until then the
		// plate's body is forced kinematic every frame.
		if(!wornYet){
			body.isKinematic = true;
		}
		
	}
	public void AddFood(GameObject food){
		Food = food;
		food.SetActive(true);
		Food.transform.position = this.transform.TransformPoint(spring.anchor);
		food.transform.localRotation = Quaternion.identity;
		foodbody = food.GetComponent<Rigidbody>();
		foodbody.isKinematic = true;
		Food.layer = KEY.LAYER_FLOOR_ONLY;
	}
	public GameObject GetFood(){
		return Food;
	}
}
