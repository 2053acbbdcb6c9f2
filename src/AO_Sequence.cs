/*
 * Activates its children one at a time in list order, starting the next whenever the current one
 * is missing or has switched its game object off, and deactivates after the last one.
 */
using UnityEngine;


public class AO_Sequence : ActivatableObject {

	protected ActivatableObject currentChild;
	protected int currentChildIdx = -1;
	
	protected override void Activated ()
	{
		base.Activated ();
		
		currentChildIdx = -1;
		currentChild = null;
	}
	
	protected virtual void ActivateNextGroup()
	{
		if(currentChildIdx+1 < childList.Count)
		{
			currentChild = childList[++currentChildIdx];
			currentChild.Activate();
		}
		else
		{
			Deactivate();
		}
		
	}
	
	protected override void Update ()
	{
		if(state == State.Activated)
		{
			if(!currentChild || !currentChild.gameObject.active)
			{
				ActivateNextGroup();
				
			}
		}
	}

}
