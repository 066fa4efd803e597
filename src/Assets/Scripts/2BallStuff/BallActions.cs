using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// BallActions holds all the action and behaviours which provide autonomy to BallPersons.
/// 
/// BallPersons are passed intructions which are turned into actionable BallActions, which then persist until completion.
/// Actions can be stacked on top of each other.
/// Actions can perform almost anything, and are a high level way of using the BallPerson - which in essence is an NPC customer.
/// 
/// The BallActions class is where all those actions are kept. Intructions are converted into BallActions and there added 
/// to BallActions.ballActionList.
/// 
/// BallActions.cs is the interpretter through which world events influence the behaviour of customers, and tells them what to do and how to do it.
/// </summary>
public class BallActions
{
	// List of active actions.
	// Because we store the list of all of our actions and the actions currently active, as actions are activated or ended we keep them here
	// and remove then when done.
	private List<BallAction> activeActions;

	private BallAction[] ballActionList = new BallAction[ACTION_MAX];

	private const int ACTION_MAX = 50;
	private int currentActionIndex;
	private int actionArrayLength;

	public BallPerson bp;
	public bool active;
	public bool destroyed;

	public BallActions()
	{
		active = false;
		destroyed = false;
		activeActions = new List<BallAction>();
		
		for (int i = 0; i < ACTION_MAX; i++)
		{
			ballActionList[i] = new BallAction();
		}
	}

	public void Update()
	{
		// If there are any actions running update them.
		if (active)
		{
			for (int i = activeActions.Count - 1; i >= 0; i--)
			{
				// Update all active actions, as some take time to complete
				// we have to check in with them regularly.
				BallAction b = activeActions[i];
				if (b.Update())
				{
					// If the action is the one thats currently running activate the next action if there are any available.
					if (b.arrayIndex == currentActionIndex)
					{
						ActivateAction(currentActionIndex + 1);
					}

					// If the action is still active then remove it.
					if (activeActions.Count > i)
					{
						activeActions.RemoveAt(i);
					}
					else
					{
						break;
					}
				}
			}
			
			if (activeActions.Count <= 0)
			{
				active = false;
			}
		}

		// When all BallActions in the ballActionList have finished. Clear out the list in CurrentActions
		if (actionArrayLength > 0 && currentActionIndex >= actionArrayLength)
		{
			actionArrayLength = 0;
			currentActionIndex = -1;
		}
	}


	/// <summary>
	/// Called when a BallPerson is about to be destroyed, to ensure no actions are stored on the
	/// actionsList which reference that BallPerson.
	/// </summary>
	public void RemoveReferencesTo(BallPerson _bp)
	{
		// Clear out all upcoming actions that will use the refernce.
		for (int i = actionArrayLength - 1; i >= 0; i--)
		{
			BallAction action = ballActionList[i];

			if (action.ball == _bp || (action.targetTransform != null && action.targetTransform.IsChildOf(_bp.transform)))
			{
				Clear(false);
				return;
			}
		}

		// Remove any active references in any active actions.
		for (int i = activeActions.Count - 1; i >= 0; i--)
		{
			BallAction action = activeActions[i];

			if (action.ball == _bp || (action.targetTransform != null && action.targetTransform.IsChildOf(_bp.transform)))
			{
				Clear(false);
				return;
			}
		}
	}

	public BallActions Clear(bool nullBalls = false)
	{
		for (int i = 0; i < activeActions.Count; i++)
		{
			if (nullBalls)
			{
				activeActions[i].ball = null;
			}
			activeActions[i].End(false);
		}
		activeActions.Clear();

		// Once the action is finished reset the ballActionList
		for (int i = 0; i < actionArrayLength; i++)
		{
			ballActionList[i].Init();
		}
		actionArrayLength = 0;
		currentActionIndex = -1;

		active = false;

		return this;
	}

	public BallAction[] GetRemaining() 
	{
		var startIndex = currentActionIndex + 1;

		var newArray = new BallAction[Mathf.Max(0, actionArrayLength - startIndex)];

		for (int i = startIndex; i < actionArrayLength; i++)
		{
			newArray[i - startIndex] = ballActionList[i];
		}
		return newArray;
	}

    internal BallActions ClearIfTooFarFrom(BallPerson ball, Vector3 position, float maxDistance)
    {
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = ball;
		act.vector3 = position;
		act.behaviourFloat1 = maxDistance;
		act.actionType = BallActionType.ClearIfTooFar;
		act.maxTime = 0f;
		act.waitForCompletion = false;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
    }

    internal BallActions ClearIfTooFarFrom(BallPerson ball, Transform tran, float maxDistance)
    {
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = ball;
		act.targetTransform = tran;
		act.behaviourFloat1 = maxDistance;
		act.actionType = BallActionType.ClearIfTooFar;
		act.maxTime = 0f;
		act.waitForCompletion = false;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

    public void AddActions(BallAction[] actions)
    {
        for (int i = 0; i < actions.Length; i++)
		{
			if (actionArrayLength >= ballActionList.Length)
			{
				return;
			}

			BallAction src = actions[i];
			BallAction act = ballActionList[actionArrayLength];

			act.Init();
			act.waitForCompletion = src.waitForCompletion;
			act.minTime = src.minTime;
			act.maxTime = src.maxTime;
			act.behaviourFloat1 = src.behaviourFloat1;
			act.behaviourFloat2 = src.behaviourFloat2;
			act.behaviourBool = src.behaviourBool;
			act.behaviourString = src.behaviourString;
			act.targetTransform = src.targetTransform;
			act.ball = src.ball;
			act.actionType = src.actionType;
			act.breakOut = src.breakOut;
			act.requirements = src.requirements;
			act.BehaviourValue = src.BehaviourValue;
			act.function = src.function;
			act.vector3 = src.vector3;
			act.hat = src.hat;
			act.layer = src.layer;

			actionArrayLength++;

			FinaliseNewAction();
		}
	}

	public BallActions WalkTo(BallPerson _bp, Transform targetTransform, float speed = 12f, float minDist = 18f, bool cancelOnCollide = true, bool wait = true)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		act.targetTransform = targetTransform;
		act.actionType = BallActionType.WalkTo;
		act.waitForCompletion = wait;
		act.behaviourFloat1 = speed;
		act.behaviourFloat2 = minDist;
		act.breakOut = cancelOnCollide ? BreakOutTypes.NotifyFail : BreakOutTypes.Continue;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions MoveToLayer(BallPerson ball, int layer)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = ball;
		act.layer = layer;
		act.actionType = BallActionType.MoveToLayer;
		act.maxTime = 0f;
		act.waitForCompletion = false;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions WalkTo(BallPerson _bp, Vector3 targetVector, float speed = 12f, float minDist = 18f, bool cancelOnCollide = true, bool wait = true)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		act.vector3 = targetVector;
		act.waitForCompletion = wait;
		act.targetTransform = null;
		act.actionType = BallActionType.WalkTo;
		act.breakOut = cancelOnCollide ? BreakOutTypes.NotifyFail : BreakOutTypes.Continue;
		act.behaviourFloat1 = speed;
		act.behaviourFloat2 = minDist;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions LookAt(BallPerson _bp, float time = 0f, bool wait = true)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		if (_bp != null)
		{
			LookAt(bp, _bp.rb.transform, time, wait);
		}
		else
		{
			#if UNITY_EDITOR
			Debug.LogWarning("Tried to look at ball but the ball is null? @look at Ballactions");
			#endif
		}
		return this;
	}

	public BallActions LookAt(BallPerson _bp, Transform targetTransform, float time = 0f, bool wait = true)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		act.maxTime = time;
		act.waitForCompletion = wait;
		act.targetTransform = targetTransform;
		act.actionType = BallActionType.LookAt;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	internal BallActions PinTo(BallPerson _bp, Transform targetTransform, Vector3 offset = default, bool autoOffset = false)
	{

		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		act.waitForCompletion = false;
		act.vector3 = offset;
		act.BehaviourValue = autoOffset ? 1 : 0;
		act.targetTransform = targetTransform;
		act.maxTime = 0f;
		act.actionType = BallActionType.PinTo;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	internal BallActions UnPin(BallPerson _bp)
	{

		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		act.waitForCompletion = false;
		act.maxTime = 0f;
		act.actionType = BallActionType.UnPin;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	internal BallActions JumpTo(BallPerson _bp, Vector3 targetPosition, float time = 1f, bool wait = true, bool forceIntoFinalPosition = true)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		if(wait)
			act.maxTime = time;
		act.minTime = time;
		act.waitForCompletion = wait;
		act.BehaviourValue = forceIntoFinalPosition ? 1 : 0;
		act.vector3 = targetPosition;
		act.actionType = BallActionType.JumpTo;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions Wait(float time)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = bp;
		act.actionType = BallActionType.Wait;
		act.maxTime = time;
		act.waitForCompletion = true;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	internal BallActions RollTowards(Vector3 targetPosition, float power, BallPerson _bp = null, float time = 0f)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.maxTime = time;

		if (_bp != null)
		{
			act.ball = _bp;
		}
		else
		{
			act.ball = bp;
		}
		act.waitForCompletion = false;
		act.vector3 = targetPosition;
		act.behaviourFloat1 = power;
		act.actionType = BallActionType.RollTowards;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	internal BallActions RollTowards(Transform targetTransform, float power = 140f, BallPerson _bp = null, float time = 0f)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.maxTime = time;

		if (_bp != null)
		{
			act.ball = _bp;
		}
		else
		{
			act.ball = bp;
		}
		act.waitForCompletion = false;
		act.targetTransform = targetTransform;
		act.behaviourFloat1 = power;
		act.actionType = BallActionType.RollTowards;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions PlayAnimation(int hash, float time = 0f)
	{
		return PlayAnimation(bp, hash, time);
	}

	public BallActions PlayAnimation(BallPerson _bp, int hash, float time = 0f)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		act.BehaviourValue = hash;
		act.actionType = BallActionType.Animation;
		act.maxTime = time;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions PlayFaceAnimation(int hash, float time = 0f)
	{
		PlayFaceAnimation(bp, hash, time);
		return this;
	}

	public BallActions PlayFaceAnimation(BallPerson _bp, int hash, float time = 0f)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		act.BehaviourValue = hash;
		act.actionType = BallActionType.Face;
		act.maxTime = time;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions PlaySFX(BallPerson _bp, string sfxName)
	{

		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();
		act.ball = _bp;
		act.behaviourString = sfxName;
		act.actionType = BallActionType.SFX;
		act.waitForCompletion = false;
		act.maxTime = 0f;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions CallFunction(BallPerson _bp, BallAction.FunctionCall function, float time = 0f, bool _waitForCompletion = true, bool faceForward = false)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		try
		{
			BallAction act = ballActionList[actionArrayLength];

			act.Init();

			act.ball = _bp;
			act.function = function;
			act.actionType = BallActionType.Function;
			act.maxTime = time;
			act.waitForCompletion = _waitForCompletion;
			act.behaviourBool = faceForward;
		}
		catch
		{
		}

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions DropToFloor(BallPerson _bp, float time = 0)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();

		act.ball = _bp;
		act.actionType = BallActionType.DropToFloor;
		act.maxTime = time;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions Freeze(BallPerson _bp, float time = 0)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();

		act.ball = _bp;
		act.actionType = BallActionType.Freeze;
		act.maxTime = time;
		act.waitForCompletion = false;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions UnFreeze(BallPerson _bp, float time = 0)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();

		act.ball = _bp;
		act.actionType = BallActionType.UnFreeze;
		act.maxTime = time;
		act.waitForCompletion = false;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions Move(BallPerson _bp, Vector3 pos, float time = 0)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();

		act.ball = _bp;
		act.actionType = BallActionType.Move;
		act.vector3 = pos;
		act.maxTime = time;
		act.waitForCompletion = false;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	//
	// Hat types 
	//
	public BallActions PutOnHat(BallPerson _bp, BallHat hat, float time = 0f)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();

		act.ball = _bp;
		act.actionType = BallActionType.PutOnHat;
		act.maxTime = time;
		act.hat = hat;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions TakeOffHat(BallPerson _bp, BallHat hat, float time = 0f)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();

		act.ball = _bp;
		act.actionType = BallActionType.TakeOffHat;
		act.maxTime = time;
		act.hat = hat;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	public BallActions ToggleShadow(bool on)
	{
		if (actionArrayLength >= ballActionList.Length)
		{
			return this;
		}

		BallAction act = ballActionList[actionArrayLength];

		act.Init();

		act.ball = bp;
		act.actionType = BallActionType.ToggleShadow;
		act.behaviourBool = on;

		actionArrayLength++;

		FinaliseNewAction();

		return this;
	}

	private void FinaliseNewAction()
	{
		if (destroyed)
		{
			Clear(true);
			return;
		}

		if (currentActionIndex == -1 || currentActionIndex == actionArrayLength - 1)
		{
			ActivateAction(actionArrayLength - 1);
		}
	}
	
	/// <summary>
	/// Activate the action with the index provided from the ballActionList.
	/// 
	/// The Action is activated and then if it finishes immediately the next one is activated until all actions
	/// that can be automatically activated are done.
	/// </summary>
	private void ActivateAction(int index)
	{
		active = true;
		currentActionIndex = index;

		if (index < actionArrayLength)
		{
			BallAction act = ballActionList[currentActionIndex];

			// If the ball is destroyed don't try to load anything.
			if(act.ball != null && act.ball.isDestroyed)
			{
				act.Init();
				currentActionIndex--;
				return;
			}

			act.arrayIndex = currentActionIndex;
			activeActions.Add(act);

			if (act.Start())
			{
				ActivateAction(index + 1);
			}
		}
	}
}

/// <summary>
/// A BallAction is a single high level intruction bound for a BallPerson.
/// 
/// These are passed into a BallPerson functions from BallActions one after the other.
/// </summary>
public class BallAction
{
	public bool waitForCompletion;

	private bool active;

	public float minTime;
	public float maxTime;
	public float currentTime;

	public float behaviourFloat1;
	public float behaviourFloat2;
	public bool behaviourBool;
	public string behaviourString;

	public Transform targetTransform;

	public BallPerson ball;

	public BallActionType actionType;
	public BreakOutTypes breakOut;
	public ActionRequirements requirements;

	public int BehaviourValue;
	public int arrayIndex;

	public FunctionCall function;
	public Vector3 vector3;

	public BallHat hat;
	public int layer;

	public BallAction()
	{
	}

	public void Init()
	{
		active = false;

		BehaviourValue = -1;
		requirements = ActionRequirements.None;
		breakOut = BreakOutTypes.None;

		minTime = -1f;
		maxTime = -1f;
		currentTime = 0f;

		targetTransform = null;

		waitForCompletion = true;

		ball = null;
		function = null;
		vector3 = Vector3.zero;

		hat = null;
	}

	/// <summary>
	/// Runs the code that starts off the desired action.
	/// </summary>
	public bool Start()
	{
		if(ball == null || (ball != null && (ball.gameObject == null || object.ReferenceEquals(ball.gameObject, null))))
		{
			this.End(false);
			return true;
		}

		active = true;

		waitForCompletion = waitForCompletion || maxTime > 0f;

		switch (actionType)
		{
			case BallActionType.Animation:
				{
					ball.playAnimation(BehaviourValue);
					break;
				}
            case BallActionType.Behaviour:
                {
					ball.NotifyBehaviours(BehaviourValue);
					break;
				}
            case BallActionType.Face:
				{
					ball.playAnimation(BehaviourValue, 1);
					break;
				}
            case BallActionType.Function:
				{
					if (behaviourBool)
					{
						ball.facingAngle = 0;// face forward, as a ball falling in a pocket does
						ball.targetFacingAngle = 0;
					}
					if (function != null)
					{
						function(ball);
					}
					break;
				}
            case BallActionType.LookAt:
				{
					ball.lookAtThis = targetTransform;
					break;
				}
            case BallActionType.Wait:
				{
					break;
				}
			case BallActionType.Freeze:
				{
					ball.freeze = true;
					ball.rb.isKinematic = true;
					break;
				}
			case BallActionType.UnFreeze:
				{
					ball.rb.isKinematic = false;
					ball.freeze = false;
					break;
				}
			case BallActionType.Move:
				{
					ball.rb.transform.position = vector3;
					break;
				}
			case BallActionType.WalkTo:
				{
					if (targetTransform != null)
					{
						ball.tempWalkTarget.setTarget(targetTransform.gameObject);
					}
					else
					{
						ball.tempWalkTarget.setTarget(vector3);
					}
					ball.tempWalkTarget.speed = behaviourFloat1;
					ball.tempWalkTarget.minDist = behaviourFloat2;
					ball.tempWalkTarget.notifier = new BallPerson.Notifier(NotifiedArrivedAtWalkTarget);
					ball.tempWalkTarget.cancelIfKnocked = breakOut != BreakOutTypes.None;
					ball.requestChangeToCurrentWalkTarget(ball.tempWalkTarget);
					break;
				}
            case BallActionType.DropToFloor:
				{
					ball.attemptKnockOver(1f, true);
					break;
				}
			case BallActionType.PutOnHat:
				{
					hat.PutHatOnBall(ball, false);
					break;
				}
			case BallActionType.TakeOffHat:
				{
					hat.RemoveHat();
					break;
				}

			case BallActionType.JumpTo:
                {
					Vector3 vect = vector3 - ball.GetPosition();
					Rugs.RugsUtilities.GetForceNeededToArriveAtTarget(ref vect, minTime, vect, Physics.gravity.y);
					ball.rb.angularVelocity = Vector3.zero;
					ball.rb.velocity = vect;
					ball.DisableCollisionControlUntilLand();
					break;
                }
			case BallActionType.MoveToLayer:
				{
					ball.MoveToLayer(layer);
					break;
				}
			case BallActionType.PinTo:
				{
					if(BehaviourValue == 1)
                    {
						vector3 =  ball.GetPosition() - targetTransform.position;
                    }
						ball.SetPinToTransform(targetTransform, vector3);
					break;
				}
			case BallActionType.UnPin:
				{
					ball.RemovePin();
					break;
				}
			case BallActionType.ToggleShadow:
                {
					if (behaviourBool) ball.ShowShadow();
					else ball.HideShadow();
					break;
                }
			case BallActionType.SFX:
				{
					Rugs.SFXController.Play(behaviourString, ball.audioSource);
					break;
				}
			case BallActionType.RollTowards:
				{
					ball.KnockOver();
					if(targetTransform != null)
					{
						var vect = targetTransform.position - ball.GetPosition();
						vect.y = 0;
						vect.Normalize();
						ball.rb.velocity = vect * behaviourFloat1;
					}
					else
                    {
						var vect = vector3 - ball.GetPosition();
						vect.y = 0;
						vect.Normalize();
						ball.rb.velocity = vect * behaviourFloat1;
					}
					break;
				}
			case BallActionType.ClearIfTooFar:
                {
					if (targetTransform != null)
					{
						if (Rugs.RugsUtilities.Vector3SqrDistance(targetTransform.position, ball.positionStore) > behaviourFloat1 * behaviourFloat1)
						{
							ball.ballActions.Clear(true);
							return false;
                        }
					}
					else
                    {
						if(Rugs.RugsUtilities.Vector3SqrDistance(vector3, ball.positionStore) > behaviourFloat1 * behaviourFloat1)
						{
							ball.ballActions.Clear(true);
							return false;
						}
					}
					break;
                }
		}

		return !waitForCompletion;
	}

	/// <summary>
	/// Run the update for this BallAction, if its completed return true.
	/// </summary>
	public bool Update()
	{
		if (!active)
		{
			return true;
		}
		currentTime += Time.deltaTime;

		if (maxTime >= 0f && maxTime <= currentTime)
		{
			End(false);
			return true;
		}

		switch (actionType) 
		{
			case BallActionType.Animation:
				{
					break;
				}
			case BallActionType.Behaviour:
				{
					break;
				}
			case BallActionType.Face:
				{
					break;
				}
			case BallActionType.Function:
				{
					break;
				}
			case BallActionType.LookAt:
				{
					break;
				}
			case BallActionType.Wait:
				{
					break;
				}
			case BallActionType.WalkTo:
				{
					if (!ball.currentWalkTarget.active)
					{
						Start();
					}
					break;
				}
		}
		
		return false;
	}

	/// <summary>
	/// Ends the action
	/// </summary>
	public void End(bool success)
	{
		switch (actionType)
		{
			case BallActionType.Animation:
				{
					break;
				}
			case BallActionType.Behaviour:
				{
					break;
				}
			case BallActionType.Face:
				{
					break;
				}
			case BallActionType.Function:
				{
					break;
				}
			case BallActionType.LookAt:
				{
					if (ball != null)
					{
						ball.lookAtThis = null;
					}
					break;
				}
			case BallActionType.Wait:
				{
					break;
				}
			case BallActionType.WalkTo:
				{
					break;
				}
			case BallActionType.JumpTo:
                {
					if (ball != null)
					{
						ball.ControlPhysics = true;
						if (BehaviourValue == 1)
						{
							ball.rb.transform.position = vector3;
						}
					}
                    break;
                }
		}

		Init();
		active = false;
	}

	/// <summary>
	/// WalkTo callback
	/// </summary>
	public void NotifiedArrivedAtWalkTarget(string name)
	{
		End(true);
	}

	public delegate void FunctionCall(BallPerson ballPerson);
}
