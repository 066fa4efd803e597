/*
 * Tracks non-zombie balls around a hiding spot and tells BallBehaviourZombie which of them are
 * inside it. Entering the trigger starts tracking a ball in the outside list and opens the door
 * animation. Each Update then moves balls between the outside and inside lists by testing their
 * position against mainMesh bounds, and registers or deregisters them as they cross. Every
 * instance also adds itself to a static list that GetClosestHidingPlace searches. It also acts as
 * a respawn point that drops a ball straight into the inside list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Rugs;

public class ZombieHidingPlaceController : BallRespawnPoint
{
	public string openSound = "ZOMBIE1_GARAGE_OPEN";
	public string closeSound = "ZOMBIE1_GARAGE_CLOSE";

	Animator anim;
	public MeshRenderer mainMesh;

	/// <summary>
	/// Balls whose position lies within mainMesh bounds. Update, TriggerRespawn and the trigger
	/// handlers keep each ball in at most one of the two lists.
	/// </summary>
	List<BallPerson> ballPeopleInside;
	List<BallPerson> ballPeopleOutside;

	public static List<ZombieHidingPlaceController> ZombieHidingPlaces;

	AudioSource audioSource;

	bool open;

	void Awake()
	{
		clearAfterUse = true;

		if (ZombieHidingPlaces == null)
		{
			ZombieHidingPlaces = new List<ZombieHidingPlaceController> ();
		}
		// Registration happens in Awake, so GetClosestHidingPlace can find this place before its
		// Start has run; OnDestroy removes it again.
		ZombieHidingPlaces.Add (this);

		audioSource = gameObject.AddComponent<AudioSource>();

		open = false;
	}

	void OnDestroy()
	{
		if (ZombieHidingPlaces != null) 
		{
			ZombieHidingPlaces.Remove (this);
		}	
	}

	void Start()
	{
		anim = GetComponent<Animator>();

		ballPeopleInside = new List<BallPerson>();
		ballPeopleOutside = new List<BallPerson>();
	}

	void Update()
	{
		// Iterating backwards lets RemoveAt drop the current entry without skipping the next one.
		for(int i = ballPeopleOutside.Count - 1; i >= 0; i--)
		{
			BallPerson bp = ballPeopleOutside[i];
			if(mainMesh.bounds.Contains(bp.GetPosition()))
			{
				ballPeopleInside.Add(bp);
				ballPeopleOutside.RemoveAt(i);

				BallBehaviourZombie.RegisterBallInHidingPlace(bp);
			}
		}

		for(int i = ballPeopleInside.Count - 1; i >= 0; i--)
		{
			BallPerson bp = ballPeopleInside[i];
			if(!mainMesh.bounds.Contains(bp.GetPosition()))
			{
				ballPeopleOutside.Add(bp);
				ballPeopleInside.RemoveAt(i);
				BallBehaviourZombie.DeregisterBallInHidingPlace(bp);
			}
		}
	}

	void OnTriggerEnter(Collider col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);

		if(bp != null)
		{
			// Zombies are never tracked and never open the door; only other balls count.
			if(bp.GetBehaviourByType(typeof(BallBehaviourZombie)) == null)
			{
				if(!ballPeopleInside.Contains(bp) && !ballPeopleOutside.Contains(bp))
				{
					ballPeopleOutside.Add(bp);
				}

				// The animator flag is set on every entry, but the open flag keeps the sound to
				// one play per closed-to-open change.
				anim.SetBool ("Open", true);
				if (!open) 
				{
					open = true;
					SFXController.Play (openSound, audioSource);
				}
					
				if(bp.playerControlled)
				{
					// When a player-controlled ball arrives, every other ball inside is sent
					// walking 20 units along -Z from its positionStore, and any zombie among them
					// plays its reveal sound.
					for(int i = 0; i < ballPeopleInside.Count; i++)
					{
						BallPerson inside = ballPeopleInside[i];

						if(bp == inside)
						{
							continue;
						}

						inside.SetWalkTowards(inside.positionStore + Vector3.back * 20, 28, 1);

						if(inside.GetBehaviourByType<BallBehaviourZombie>() != null)
						{
							inside.PlaySound("ZOMBIE1_ZOMBIE_REVEAL");
						}
					}
				}
			}
		}
	}

	void OnTriggerExit(Collider col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);

		if(bp != null)
		{
			if(bp.GetBehaviourByType(typeof(BallBehaviourZombie)) == null)
			{
				// Only the outside list is cleared here; a ball counted inside stays there until
				// Update sees it leave the bounds.
				ballPeopleOutside.Remove(bp);

				anim.SetBool ("Open", false);
				if (open) 
				{
					open = false;
					SFXController.Play (closeSound, audioSource);
				}
			}
		}
	}

	public override bool TriggerRespawn(BallPerson ballPerson)
	{
		// Lifting by ballRadius rests the bottom of the ball on the place's origin.
		ballPerson.rb.position = transform.position + Vector3.up * ballPerson.ballRadius;
		// Removing the ball from both lists before adding it leaves it in the inside list exactly
		// once, whatever it was tracked as before.
		ballPeopleOutside.Remove(ballPerson);
		ballPeopleInside.Remove(ballPerson);
		ballPeopleInside.Add(ballPerson);

		BallBehaviourZombie.RegisterBallInHidingPlace(ballPerson);

		ballPerson.HoldRoll = false;
		ballPerson.rb.isKinematic = false;

		return false;
	}

	internal static ZombieHidingPlaceController GetClosestHidingPlace(Vector3 position, float maxDistance)
	{
		if(ZombieHidingPlaces == null || ZombieHidingPlaces.Count == 0)
		{
			return null;
		}

		ZombieHidingPlaceController hidingPlace = null;
		// Starting from maxDistance squared means only places strictly closer than maxDistance can
		// win. For example, maxDistance 5 gives a limit of 25, so a lone place exactly 5 away
		// yields null. Comparing squared distances avoids square roots.
		float closestDist = maxDistance * maxDistance;

		for(int i = ZombieHidingPlaces.Count - 1; i >= 0; i--)
		{
			ZombieHidingPlaceController placeInList = ZombieHidingPlaces[i];
			float currentDist = (placeInList.transform.position - position).sqrMagnitude;
			if(currentDist < closestDist)
			{
				closestDist = currentDist;
				hidingPlace = placeInList;
			}
		}

		return hidingPlace;
	}
}
