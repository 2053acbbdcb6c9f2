/*
 * Base for objects that switch themselves on and off: each starts deactivated and hidden, collects
 * child activatables on Start, and moves from Activating to Activated after a delay; subclasses
 * drive progress in Update and end by calling Deactivate.
 */
using UnityEngine;

using System.Collections.Generic;

public class ActivatableObject : MonoBehaviour {
	public enum State
	{
		Activating,
		Activated,
		Deactivating,
		Deactivated
	};
	
	public float delayActivation;


	protected State state;
	public State CurrentState{
		get{ return state; }
	}
	protected List<ActivatableObject> childList = new List<ActivatableObject>();

	void Awake () 
	{
		Init();
	}
	
	protected virtual void Init()
	{
		state = State.Deactivated;			// All children should start deactivated
		gameObject.active=false;
	}
	
	void Start()
	{
		foreach(Transform childGamObj in transform)
		{
			ActivatableObject child = childGamObj.GetComponent<ActivatableObject>();
			if(child)
			{
				childList.Add (child);
			}
		}
	}
	
	protected virtual void Deactivate()
	{
		state = State.Deactivated;
		gameObject.active=false;
	}
	
	public void Activate()
	{
		gameObject.active = true;
		
		state = State.Activating;
		
		// A zero delay still waits 0.01 seconds, so Activated never runs inside the Activate call.
		Invoke ("Activated", delayActivation != 0 ? delayActivation : 0.01f);
	}
	
	protected virtual void Activated()
	{
		state = State.Activated;
	}
	
	protected virtual void Update()
	{
	}
}
