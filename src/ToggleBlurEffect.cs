/*
 * Each frame, turns the required BlurEffect off while the challenge is starting or running and not
 * paused, and turns it on in every other state.
 */
using UnityEngine;

[RequireComponent (typeof (BlurEffect))]
public class ToggleBlurEffect : MonoBehaviour {				
	// Private memeber data
	private BlurEffect blurEffect;
	
	// Use this for initialization
	void Start () {
		blurEffect = GetComponent<BlurEffect>();
	}
	
	void Update()
	{
		ChallengeManager.State state = ChallengeManager.instance.CurrentState;
		if((state == ChallengeManager.State.StartChallenge || state == ChallengeManager.State.Running) && !ChallengeManager.instance.Paused)
			blurEffect.enabled = false;
		else
			blurEffect.enabled = true;
	}
}
