/*
 * On activation it queues all its clips back to back and spawns a fresh target as a child, then
 * deactivates when the summed clip length elapses or the target is shot first.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AO_SpawnTarget : ActivatableObject
{
	public AnimationClip[] animationSequence;
	
	public Target spawnTargetPrefab;
	Target target;

	protected override void Init()
	{
		base.Init();
				
		int idx = 0;
		foreach(AnimationClip clip in animationSequence)
		{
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
		
		int idx = 0;
		float totalLength = 0;
		foreach(AnimationClip clip in animationSequence)
		{
			string clipName = GetAnimName(clip, idx);
			// The first clip replaces whatever is playing and the rest are queued, so the sequence
			// ends after the summed length, e.g. 1.5 + 2 = 3.5 seconds.
			if(idx == 0)
			{
				animation.Play (clipName);
			}
			else
				animation.PlayQueued(clipName);
			
			totalLength += clip.length;
			++idx;
		}

		Invoke ("AnimSequenceDone", totalLength);
		
		target = Object.Instantiate(spawnTargetPrefab) as Target;
		if(target)
		{
			target.transform.parent = transform;
			target.Activate (true);
		}
	}
	
	void SetTargetActive(bool active)
	{
		if(target)
		{
			target.Activate(active);
		}		
	}

	void AnimSequenceDone()
	{
		if(target)
			Destroy (target.gameObject);
		Deactivate();
	}

	void TargetShot()
	{
		CancelInvoke("AnimSequenceDone");
		if(animation.isPlaying)
		{
			animation.Stop ();
		}
		
		Deactivate ();
	}

	/// <summary>
	/// Draws a half-transparent red 1 by 3 by 0.3 box, raised 1.5 units so its bottom rests at the
	/// object's position.
	/// </summary>
	void OnDrawGizmos()
	{
		Color col = new Color(1,0,0,0.5f);
		Gizmos.color = col;

		Vector3 from  = transform.position;
		Vector3 mod   = new Vector3(0f,1.5f,0f);
		Vector3 pos   = from + mod;
		
		Vector3 blocker = new Vector3(1f,3f,0.3f);
		
		Gizmos.DrawCube(pos, blocker);
	}
}
