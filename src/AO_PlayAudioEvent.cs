/*
 * Spawns an audio event as a child when activated and deactivates once it stops playing; with no
 * prefab or a failed spawn it switches off at once.
 */
using UnityEngine;

public class AO_PlayAudioEvent : ActivatableObject {

	public AudioEvent audioEventPrefab;
	AudioEvent audioEvent;

	protected override void Activated ()
	{
		if(audioEventPrefab)
		{
			audioEvent = Instantiate (audioEventPrefab) as AudioEvent;
			if(audioEvent)
			{
				audioEvent.transform.parent = transform;
			}
		}
		
		if(audioEvent == null)
		{
			state = State.Deactivated;
			gameObject.active = false;
		}
		else
			base.Activated ();
	}
	
	protected override void Update ()
	{
		if(state == State.Activated && !audioEvent.IsPlaying())
		{
			Deactivate ();
		}
	}

}
