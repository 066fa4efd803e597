/*
 * Swaps a ball person with this sprite and back. In grouped the ball is hidden far away and frozen
 * while the sprite shows; in transforming the sprite flies under physics for two seconds;
 * otherBall then releases the ball at the sprite's spot. Setting state runs that state's side
 * effects and resets timeInState before storing the value, Update drives the timed states and
 * eases the sprite colour, and LevelController ball events mark the sprite dead when its ball is
 * potted or relink it to a ball sharing its saveIndex.
 */
using UnityEngine;

public class EndBossDeadBall : MonoBehaviour {

	[HideInInspector]
	public bool dead = false;
	internal SpriteRenderer spriteRenderer;
	internal Color targetColor;
	/// <summary>
	/// Multiplies Time.deltaTime in the colour blend, so at 60 fps each frame closes about 5%
	/// (3/60) of the gap to targetColor.
	/// </summary>
	float colourLerpTime = 3;
	[HideInInspector]
	public float ballLerpSpeed = 340;

	public enum States{
		awaitingCollection,
		grouped,
		transforming,
		otherBall,
		dead,
		fireToDeath
	}

	public int setIndex = -1;
	/// <summary>
	/// Copied from the linked ball in Start; a later SetLinked event from a ball with the same
	/// index relinks this sprite to it.
	/// </summary>
	internal int saveIndex = -1;

	public bool canChangeColour = true;
	public States startState = States.grouped;

	/// <summary>
	/// Seconds since the last state assignment; the setter resets it and Update accumulates it.
	/// </summary>
	float timeInState = 0;
	public States state {
		// Side effects run before _state is stored, so the grouped case can still read the
		// previous state through _state.
		set {
			timeInState = 0;
			switch (value){
			case States.dead:
				// crowdSeparator is optional; a dead sprite gets no repel force, while
				// awaitingCollection and grouped use 2.
				if(crowdSeparator != null){
					crowdSeparator.crowdSeparatorItem.repelForceMultiplier = 0;
				}
				break;
				case States.awaitingCollection:
				if(crowdSeparator != null){
					crowdSeparator.crowdSeparatorItem.repelForceMultiplier = 2;
				}
				break;
                case States.grouped:
                if(crowdSeparator != null){
					crowdSeparator.crowdSeparatorItem.repelForceMultiplier = 2;
				}
                    rb.isKinematic = true;
                    col.enabled = false;
                    spriteRenderer.enabled = true;
                    // The ball is only parked when returning from otherBall; on the first
                    // assignment from Awake, _state still holds its default, awaitingCollection.
                    if(_state == States.otherBall && ballPerson != null){
                    	ballPerson.CameraFocusEnd(true);
	                    ballPerson.disableAutoFocusControl = true;
						transform.position = ballPerson.GetPosition();
						// Moves the ball's body 1000 units along forward, out of play, while the
						// sprite takes its place.
						ballPerson.rb.transform.position = Vector3.forward * 1000;
						ballPerson.freeze = true;

						// A horse loses its rider, and a rider not under player control is frozen
						// where it is.
						if(ballPerson.ballPersonType == BallPerson.BallPersonType.Horse){
							BallBehaviourHorse horseBehaviour = ballPerson.GetBehaviourByType<BallBehaviourHorse>();
							if(horseBehaviour != null && horseBehaviour.rider != null){
								BallPerson rider = horseBehaviour.rider;
								horseBehaviour.RemoveRider();
                                if (!rider.playerControlled)
                                {
                                    rider.freeze = true;
                                }
                            }
						}
						else if (ballPerson.ballPersonType == BallPerson.BallPersonType.Ballet){
							BallBehaviourBallet ballerBehaviour = ballPerson.GetBehaviourByType<BallBehaviourBallet>();
							if(ballerBehaviour != null){
								// Clears the ballet behaviour's pin target before all the ball's
								// behaviours are disabled.
								ballerBehaviour.pinnedToTarget = null;
							}
						}
						ballPerson.disableBehaviours = true;
	                    targetColor = Color.white;
	                    targetColor.a = 255;
						
						if(ballCrowdSeparator != null){
							ballCrowdSeparator.crowdSeparatorItem.repelForceMultiplier = 0;
						}

                    }
                    break;
				case States.fireToDeath:
					// Physics resumes and the ball link is dropped; Update then shrinks the sprite
					// once half a second has passed.
					rb.isKinematic = false;
					col.enabled = true;
					if(ballPerson != null){
						ballPerson = null;
					}
					break;
				case States.transforming:
					// Takes the floor-only layer while flying; Update restores the default layer
					// once vertical speed falls below 10.
					this.rb.gameObject.layer = KEY.LAYER_FLOOR_ONLY;
                    rb.isKinematic = false;
                    col.enabled = true;
                    if (ballPerson != null){
                    	targetColor = ballPerson.GetBallColour();
                    }
                    break;
				case States.otherBall:
					if(crowdSeparator != null){
						crowdSeparator.crowdSeparatorItem.repelForceMultiplier = 0;
					}
					// Releases the ball at the sprite's position, knocked over and with freeze,
					// focus control and behaviours restored, then makes this body kinematic and
					// collider-less.
					if(ballPerson != null){
						if(!ballPerson.gameObject.activeInHierarchy){
							ballPerson.gameObject.SetActive(true);
						}
						else{
							ballPerson.Show(false);
						}

						if(ballCrowdSeparator != null){
							ballCrowdSeparator.crowdSeparatorItem.repelForceMultiplier = 1;
						}

						spriteRenderer.enabled = false;
						ballPerson.rb.transform.position = this.transform.position;
						ballPerson.KnockOver();
						ballPerson.freeze = false;
						ballPerson.disableAutoFocusControl = false;
						ballPerson.disableBehaviours = false;
						if(ballPerson.ballPersonType == BallPerson.BallPersonType.Horse){
							BallBehaviourHorse horseBehaviour = ballPerson.GetBehaviourByType<BallBehaviourHorse>();
							if(horseBehaviour != null && horseBehaviour.rider != null){
								BallPerson rider = horseBehaviour.rider;
								horseBehaviour.RemoveRider();
								if (!rider.playerControlled)
								{
									rider.freeze = true;
								}
							}
						}
						ballPerson.doNotTrackWithCamera = false;
						targetColor = ballPerson.GetBallColour();
					}
					else {
                        // With no linked ball there is nothing to release: the sprite hides, the
                        // setter recurses into dead and returns early, so _state ends as dead
                        // rather than otherBall.
                        rb.isKinematic = true;
                        col.enabled = false;
                        spriteRenderer.enabled = false;
                        dead = true;
                        state = States.dead;
                        return;
					}
					rb.isKinematic = true;
					col.enabled = false;
					break;
				default:
				
				break;
			}
			_state = value;
		}
		get {
			return _state;
		}
	}
	States _state;
	
	public bool easeToCustomBornScale = false;
	public Vector3 customBornScale;

	public BallPerson ballPerson;

	internal Rigidbody rb;
	CrowdSeparatorAdditionalItem crowdSeparator;
	CrowdSeparatorAdditionalItem ballCrowdSeparator;
	Collider col;

	void Awake(){
		// Components are fetched before state = startState because the setter uses rb, col and
		// spriteRenderer.
		crowdSeparator = GetComponent<CrowdSeparatorAdditionalItem>();
		rb = GetComponent<Rigidbody>();
		col = GetComponent<Collider>();
		spriteRenderer = GetComponent<SpriteRenderer>();
		targetColor = spriteRenderer.color;
		state = startState;
    }

	// Use this for initialization
	void Start () {
		// Only a sprite with a linked ball subscribes to ball events and hides that ball; its
		// collider ignores the ball's sphere collider so the two don't collide.
		if (ballPerson != null){
			LevelController.instance.OnBallEvent += NotifyBallEvent;
			ballPerson.CameraFocusEnd(true);
			ballPerson.disableAutoFocusControl = true;
			ballPerson.doNotTrackWithCamera = true;
			ballPerson.disableBehaviours = true;
			Physics.IgnoreCollision(col, ballPerson.sphere.sphereCollider);

			ballCrowdSeparator = ballPerson.sphere.transform.GetComponent<CrowdSeparatorAdditionalItem>();
			if(ballCrowdSeparator != null){
				ballCrowdSeparator.crowdSeparatorItem.repelForceMultiplier = 0;
			}

			saveIndex = ballPerson.saveIndex;
			ballPerson.Hide(false, true);
		}
		dead = false;
		
	}
	
	// Update is called once per frame
	void Update () {

		timeInState += Time.deltaTime;
		// Only fireToDeath and transforming have per-frame work; the colour blend below runs in
		// every state.
		switch (_state){
			case States.fireToDeath:
				// After half a second, each scale component moves toward 0.2 at 10 units per
				// second, e.g. from 1 to 0.2 in 0.08 s.
				if(timeInState > 0.5f){
					transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one * 0.2f, Time.deltaTime * 10);
				}
				break;
			case States.transforming:
				tv = this.transform.position;
				// Whenever the body is beyond ±86 on x or z, the matching velocity component is
				// pointed back toward the centre, keeping the flying sprite inside that square.
				if(tv.x < -86){
					tv2 = rb.velocity;
					tv2.x = Mathf.Abs(tv2.x);
					rb.velocity = tv2;
				} else if (tv.x > 86){
					tv2 = rb.velocity;
					tv2.x = -Mathf.Abs(tv2.x);
					rb.velocity = tv2;
				}
				if(tv.z < -86){
					tv2 = rb.velocity;
					tv2.z = Mathf.Abs(tv2.z);
					rb.velocity = tv2;
				} else if (tv.z > 86){
					tv2 = rb.velocity;
					tv2.z = -Mathf.Abs(tv2.z);
					rb.velocity = tv2;
				}
				if(this.rb.gameObject.layer != KEY.LAYER_DEFAULT){
					if(rb.velocity.y < 10){
						this.rb.gameObject.layer = KEY.LAYER_DEFAULT;
					}
				}
				if(easeToCustomBornScale){
					this.transform.localScale = Vector3.MoveTowards(this.transform.localScale, customBornScale, Time.deltaTime * 10);
				}
				// After two seconds in flight the sprite hands over to the ball through otherBall.
				if(timeInState > 2){
					state = States.otherBall;
				}
				break;
		}

		if(canChangeColour){
			spriteRenderer.color = Color.Lerp(spriteRenderer.color, targetColor, Time.deltaTime * colourLerpTime);
		}
	}

	void LateUpdate(){
		// Resets rotation every frame after physics and animation so the sprite stays upright.
		transform.rotation = Quaternion.identity;
	}

	Vector3 tv;
	Vector3 tv2;
	/// <summary>
	/// A Pot of the linked ball kills the sprite; a SetLinked from any ball sharing saveIndex makes
	/// that ball the linked one.
	/// </summary>
	public void NotifyBallEvent(BallEventType ballEvent, BallPerson bp){
		if(bp == ballPerson && ballEvent == BallEventType.Pot){
			dead = true;
			state = States.dead;
		}
		else if (ballEvent == BallEventType.SetLinked){
			if(bp.saveIndex == saveIndex){
				ballPerson = bp;
			}
		}
	}
}
