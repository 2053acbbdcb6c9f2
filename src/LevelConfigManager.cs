using UnityEngine;

/// <summary>
/// Switches a stage's level configuration on and off and sends the elevators to its floors.
/// </summary>
public class LevelConfigManager : MonoBehaviour
{
	public enum State
	{
		Activating,
		Activated,
		Deactivating,
		Deactivated
	}
	
	private State state = State.Deactivated;
	private LevelConfiguration config;
	
	public State CurrentState
	{
		get
		{
			return state;
		}
	}
	
	public static LevelConfigManager instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(LevelConfigManager)) as LevelConfigManager;
			}
			
			return s_Instance;
		}
	}
	
	public void Activate(LevelConfiguration configuration)
	{
		config = configuration;
		// Its OnEnable shows the set pieces.
		config.gameObject.active = true;
		
		// Listed elevators go to their floor, every other one to the default floor.
		foreach (LevelConfig_Elevator elevator in FindObjectsOfType(typeof(LevelConfig_Elevator)))
		{
			int floor = config.defaultFloor;
			int idx = System.Array.IndexOf(config.elevatorIDs, elevator.ElevatorID);
			if (idx >= 0 && idx < config.elevatorsMoveToFloor.Length)
			{
				floor = config.elevatorsMoveToFloor[idx];
			}
			elevator.MoveToFloor(floor);
		}
		
		state = State.Activating;
	}
	
	public void Deactivate()
	{
		config.Deactivate();
		state = State.Deactivating;
	}
	
	void Update()
	{
		if (state == State.Activating)
		{
			if (config.CurrentState == LevelConfiguration.State.Activated && !ElevatorsMoving())
			{
				state = State.Activated;
			}
		}
		else if (state == State.Deactivating)
		{
			if (config.CurrentState == LevelConfiguration.State.Deactivated)
			{
				state = State.Deactivated;
			}
		}
	}
	
	bool ElevatorsMoving()
	{
		foreach (LevelConfig_Elevator elevator in FindObjectsOfType(typeof(LevelConfig_Elevator)))
		{
			if (elevator.IsMoving)
			{
				return true;
			}
		}
		return false;
	}
	
	private static LevelConfigManager s_Instance = null;
}
