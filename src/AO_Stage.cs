/*
 * A sequence that has the level configuration manager apply its configuration and waits for it to
 * report Activated before starting children, and on deactivation waits for Deactivated; without a
 * configuration it switches off at once.
 */
using UnityEngine;

public class AO_Stage : AO_Sequence {	
	public LevelConfiguration levelConfiguration;

	protected override void Activated ()
	{
		if(!levelConfiguration)
		{
			state = State.Deactivated;
			gameObject.active = false;
		}
		else
		{
			base.Activated ();
			
			// Replaces the Activated state set by the base, so Update keeps waiting instead of
			// starting children.
			state = State.Activating;
			
			LevelConfigManager.instance.Activate(levelConfiguration);
		}
	}
	
	protected override void Deactivate ()
	{
		if(!levelConfiguration)
		{
			base.Deactivate ();
		}
		else
		{
			state = State.Deactivating;
			LevelConfigManager.instance.Deactivate();
		}
		
	}
	
	protected override void Update ()
	{
		base.Update ();
		
		if(state == State.Activating)
		{
			if(LevelConfigManager.instance.CurrentState == LevelConfigManager.State.Activated)
			{
				state = State.Activated;
				ActivateNextGroup ();
			}
		}
		else if(state == State.Deactivating)
		{
			if(LevelConfigManager.instance.CurrentState == LevelConfigManager.State.Deactivated)
			{
				state = State.Deactivated;
				gameObject.active=false;
			}	
		}
	}
}
