/*
 * Runs a random subset of its children one at a time, drawing each without repeats from a fresh
 * copy of the child list on every activation.
 */
using UnityEngine;
using System.Collections.Generic;

public class AO_RandomSequence : AO_Sequence {
	public int numRandomChildren;
	
	List<ActivatableObject> randomList;
	int currentNum = 0;
	
	protected override void Activated ()
	{
		base.Activated ();
		
		// A copy, so removing picks leaves childList whole for the next activation.
		randomList = new List<ActivatableObject>(childList);
		currentNum = 0;
		// Zero means all children, and larger counts are clamped, e.g. 7 with 4 children plays 4.
		if(numRandomChildren == 0)
		{
			numRandomChildren = randomList.Count;
		}
		else
		{
			numRandomChildren = Mathf.Min(numRandomChildren, randomList.Count);
		}
	}

	protected override void ActivateNextGroup ()
	{
		if(currentNum < numRandomChildren)
		{
			int idx = Random.Range(0, randomList.Count);
			currentChild = randomList[idx];
			currentChild.Activate();
			randomList.Remove(currentChild);
			++currentNum;
		}
		else
			Deactivate();
	}
}
