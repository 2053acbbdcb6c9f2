/*
 * Plays its animation clips one after another while its child target is shown, and deactivates
 * when the list runs out or the target is shot; the animation event handlers forward to the
 * target's sounds.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AO_MoveTarget : ActivatableObject
{
	public AnimationClip[] animationSequence;
	private int curAnimIdx;
	private Target target;
	
	protected override void Init()
	{
		base.Init();
		
		target = GetComponentInChildren<Target>();
		if(!target)
		{
			Debug.LogError ("AO_MoveTarget: Need a target on " + name);
		}
		
		SetTargetActive(false);
		
		int idx = 0;
		foreach(AnimationClip clip in animationSequence)
		{
			// Each clip is registered under its name plus its index, so a clip listed twice gets
			// two entries, e.g. Pop at 0 and 2 becomes Pop0 and Pop2.
			animation.AddClip (clip, GetAnimName(clip, idx));
			++idx;
		}
	}

	private string GetAnimName(AnimationClip clip, int i)
	{
		return clip.name + i;
	}

	protected override void Activated ()
	{
		base.Activated();

		SetTargetActive(true);
		
		curAnimIdx = -1;
		PlayNext();
	}
	
	void PlayNext()
	{
		if(curAnimIdx + 1 < animationSequence.Length)
		{
			AnimationClip clip = animationSequence[++curAnimIdx];
			string clipName = GetAnimName(clip, curAnimIdx);
			animation.Play (clipName);
			
			// Schedules itself again after this clip's length; TargetShot cancels this chain
			// before deactivating.
			Invoke ("PlayNext", clip.length);
		}
		else
		{
			SetTargetActive(false);
			Deactivate();
		}
	}
	
	void SetTargetActive(bool active)
	{
		if(target)
		{
			target.Activate(active);
		}		
	}
	
	void TargetShot()
	{
		CancelInvoke("PlayNext");
		if(animation.isPlaying)
		{
			animation.Stop ();
		}
		
		Deactivate ();
	}
	
	void AnimEventPopUp()
	{
		if(target)
		{
			target.PlayPopUpSound();
		}
	}
	
	void AnimEventPopDown()
	{
		if(target)
		{
			target.PlayPopDownSound();
		}
	}
	
	void AnimEventMove()
	{
		if(target)
		{
			target.PlayMoveSound();
		}
	}
	
	void AnimEventMoveStop()
	{
		if(target)
		{
			target.StopMoveSound();
		}
	}
}
