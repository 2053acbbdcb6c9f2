/*
 * Runs a group of child parts through a four-state cycle. Enabling turns on the whole hierarchy
 * and sets Activating, and Update then polls until every LevelConfig_SimpleAnimation child reports
 * Activated. Deactivate starts each child's deactivate clip, and Update waits until no child
 * object is active before disabling the hierarchy.
 */
using UnityEngine;

public class LevelConfiguration : MonoBehaviour
{
	public enum State
	{
		Activating,
		Activated,
		Deactivating,
		Deactivated,
	}
	
	public int defaultFloor = 5;
	
	public int[] elevatorIDs;
	public int[] elevatorsMoveToFloor;
	
	private State state;
	
	public State CurrentState
	{
		get
		{
			return state;
		}
	}
	
	void Awake()
	{
		state = State.Deactivated;
		
		// The two arrays are meant to pair up index by index; a mismatch is only logged.
		if (elevatorIDs.Length != elevatorsMoveToFloor.Length)
		{
			Debug.LogError("LevelConfiguration: Global level config arrays must be of equal size! " + gameObject.name);
		}
		
		gameObject.SetActiveRecursively(false);
	}
	
	void OnEnable()
	{
		gameObject.SetActiveRecursively(true);
		state = State.Activating;
	}
	
	public void Deactivate()
	{
		foreach (Transform child in transform)
		{
			LevelConfig_SimpleAnimation simpleScript = child.GetComponent<LevelConfig_SimpleAnimation>();
			
			if (simpleScript != null)
			{
				simpleScript.Deactivate();
			}
		}
		
		state = State.Deactivating;
	}
	
	void Update()
	{
		if (state == State.Activating)
		{
			bool activated = true;
			
			foreach (Transform child in transform)
			{
				LevelConfig_SimpleAnimation simpleScript = child.GetComponent<LevelConfig_SimpleAnimation>();
				
				// Children without the script never hold up activation.
				if (simpleScript != null && !simpleScript.Activated)
				{
					activated = false;
					break;
				}
			}
			
			if (activated)
			{
				state = State.Activated;
			}
		}
		else if (state == State.Deactivating)
		{
			bool deactivated = true;
			
			foreach (Transform child in transform)
			{
				// Any active child, with or without the script, keeps the state at Deactivating.
				if (child.gameObject.active)
				{
					deactivated = false;
					break;
				}
			}
			
			if (deactivated)
			{
				state = State.Deactivated;
				gameObject.SetActiveRecursively(false);
			}
		}
	}
}
