/*
 * Activates every child together once its own delay elapses, then deactivates itself as soon as no
 * child's game object is still active.
 */
using UnityEngine;

public class AO_Group : ActivatableObject {
	protected override void Activated () {
		base.Activated();

		foreach(ActivatableObject child in childList)
		{
			child.Activate();
		}
	}
	
	protected override void Update ()
	{
		if(state == State.Activated)
		{
			bool allDone = true;
			
			foreach(ActivatableObject child in childList)
			{
				if(child.gameObject.active)
				{
					allDone = false;
					break;
				}
			}
			
			if (allDone) 
			{
				Deactivate ();
			}
		}
	}
}
