/*
 * Links a FloorSwitch on the same GameObject to factory machinery. On every toggle, in either
 * direction, it invokes Action and flips each listed belt, cog and hydraulic press. It subscribes
 * in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class FloorSwitchFactoryActions : MonoBehaviour
{
    public UnityEvent Action;
	public FactoryCog[] Cogs;
	public FactoryConveyorBelt[] Belts;
	public FactoryHydrollicPress[] HydroPresses;

    private FloorSwitch mySwitch;

	// Use this for initialization
	void Awake()
	{
	}

	// Use this for initialization
	void Start()
	{
		// Needs a FloorSwitch on the same GameObject.
		mySwitch = GetComponent<FloorSwitch>();
		mySwitch.OnDelegateSwitchToggled += Pressed;
	}

	void OnDestroy()
	{
		mySwitch.OnDelegateSwitchToggled -= Pressed;
	}

	public void Pressed(bool val)
	{
        // The new switch state val is not read; both toggle directions run the same actions.
        Action.Invoke();
		for(int i = 0; i < Belts.Length; i++)
		{
			Belts[i].FlipStopStart();
		}
		for (int i = 0; i < Cogs.Length; i++)
		{
			Cogs[i].FlipStopStart();
		}
		for (int i = 0; i < HydroPresses.Length; i++)
		{
			HydroPresses[i].Toggle();
		}
	}
}
