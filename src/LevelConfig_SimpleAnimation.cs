/*
 * Plays an activate clip each time the object is enabled and a deactivate clip on request.
 * Activated turns true only after the activate clip's length has passed.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class LevelConfig_SimpleAnimation : MonoBehaviour
{
	public AnimationClip activateAnim, deactivateAnim;
	
	private bool activated;
	
	public bool Activated
	{
		get
		{
			return activated;
		}
	}
	
	void Awake()
	{
		// Starts inactive, so the activate clip plays when the object is later enabled.
		gameObject.active = false;
		animation.AddClip(activateAnim, "Activate");
		animation.AddClip(deactivateAnim, "Deactivate");
	}
	
	void OnEnable()
	{
		animation.Play("Activate");
		activated = false;
		Invoke("ActivatedAnimDone", activateAnim.length);
	}
	
	void ActivatedAnimDone()
	{
		activated = true;
	}
	
	public void Deactivate()
	{
		animation.Play("Deactivate");
		Invoke("DeactivatedAnimDone", deactivateAnim.length);
	}
	
	void DeactivatedAnimDone()
	{
		gameObject.active = false;
		activated = false;
	}
}
