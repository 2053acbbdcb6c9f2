/*
 * Drives a shootable target through Inactive, Active and Dead states. Activate resets health, pose
 * and per-part shot counts, and enables only the full-mesh collider. The first TakeHitInfo call
 * swaps that collider for the body-part colliders and recasts a short ray, so the shot lands on a
 * part. A part is destroyed after enough shots, and its damage comes off health. At zero health
 * points go to PointsManager, the death animation plays and the target deactivates. Sounds go
 * through OneShotSoundManager, plus an optional looping move sound parented to the target.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
	public float startHealth;
	
	public Collider fullMeshCollider;
	public Collider[] bodyParts;
	public bool resetLocalPositionOnActivation = true;
	/// <summary>
	/// bpDamage, bpShotsToDestroy and bpPoints are indexed in parallel with bodyParts and must be
	/// at least as long as bodyParts.
	/// </summary>
	public int[] bpDamage;
	public int[] bpShotsToDestroy;
	public int[] bpPoints;
	
	private int[] bpShotsReceived;
	
	public AudioEvent soundMovePrefab;
	
	private AudioEvent soundTargetShot;
	private AudioEvent soundMove;
	
	private bool shotOnce = false;
	
	enum State
	{
		Inactive,
		Active,
		Dead
	}
	
	private State state = State.Inactive;
	private float health = 0.0f;
	private int bodyPartKillID;
	private float activationTime;
	
	public bool IsDead { get { return state == State.Dead; } }
	
	public float ActivationTime { get { return activationTime; } }
	
	public void Activate(bool activate)
	{
		if(activate)
		{
			state = State.Active;
			gameObject.SetActiveRecursively(true);
			EnableFullCollider(true);
			gameObject.active = true;
			shotOnce = false;
			transform.localRotation = Quaternion.identity;
			if(resetLocalPositionOnActivation)
				transform.localPosition = Vector3.zero;
			health = startHealth;
			activationTime = Time.time;
			
			// A new array each activation sets every part's shot count back to zero. Its length
			// follows bodyParts.
			bpShotsReceived = new int[bodyParts.Length];
		}
		else
		{
			state = State.Inactive;
			// Activate(false) destroys the instantiated sound objects parented to the target
			// before the target is hidden.
			if(soundTargetShot) Destroy(soundTargetShot.gameObject);
			if(soundMove) Destroy(soundMove.gameObject);
			gameObject.SetActiveRecursively(false);
		}
	}
	
	private void EnableFullCollider(bool enable)
	{
		// Passing true includes inactive colliders, so parts switched off earlier are found again
		// and can be reactivated.
		foreach(Collider c in GetComponentsInChildren<Collider>(true))
		{
			if(c == fullMeshCollider)
				c.gameObject.active = enable;
			else
				c.gameObject.active = !enable;
		}
	}
	
	public RaycastHit TakeHitInfo(HitInfo hi)
	{
		RaycastHit relayHit = hi.hit;
		
		if (!shotOnce)
		{
			EnableFullCollider(false);
			shotOnce=true;
			RaycastHit revHit;
			float froward=0.05f;
			// The ray starts 0.05 back along the shot direction and runs 0.1, so it spans the
			// original hit point. The full-mesh collider is already off, so the ray can land on a
			// body part. On a miss the original hit stays in use.
			if (Physics.Raycast(hi.hit.point-hi.dir.normalized*froward, hi.dir, out revHit, froward*2))
			{
				relayHit=revHit;
			}
		}
	
		for(int i = 0; i < bodyParts.Length; i++)
		{
			Collider c = bodyParts[i];
			if(relayHit.collider == c)
			{
				// Pre-increment counts this shot first. With bpShotsToDestroy[i] = 2, the first
				// hit only counts, and the second hides the part and applies its damage.
				if(++bpShotsReceived[i] >= bpShotsToDestroy[i])
				{
					c.gameObject.active = false;
					
					health -= bpDamage[i];
					if(health <= 0.0f)
					{
						if(state != State.Dead)
						{
							// Awards points once, on the hit that kills, with the hit point
							// converted into the target's local space.
							PointsManager.instance.AddPoints(this, this.transform.InverseTransformPoint(hi.hit.point), bpPoints[i], false);
							
							SendMessageUpwards("TargetShot");
							state = State.Dead;
							bodyPartKillID=i;
							if(animation)
							{
								animation.Play();
								PlayTargetShotSound();
								// Deactivation waits for the clip length, so the animation
								// finishes. Without an animation the target deactivates at once.
								Invoke("DelayDeath", animation.clip.length);
							}
							else
								DelayDeath();
						}
						else
						{
							// After death, destroying the other of parts 0 and 1 earns extra
							// points, but only if it pays points and the kill came from part 0 or
							// 1. Example: bpPoints[0]=100, bpPoints[1]=40, killed by part 1, then
							// part 0 destroyed gives max(100-40,0)+25 = 85.
							if ((bpPoints[i]>0) && (bodyPartKillID==0 || bodyPartKillID==1) && (i==0 || i==1) && bodyPartKillID!=i)
							{
								int pts=Mathf.Max(bpPoints[i]-bpPoints[bodyPartKillID],0);
								
								//give a fair amount back for the head
								pts+=(int)(((float)bpPoints[0])*0.25f);
								
								
								PointsManager.instance.AddPoints(this, hi.hit.point, pts, true);
							}
						}
					}
				}
				// Stops at the first collider that matches, hit or not yet destroyed.
				break;
			}
		}
		
		return relayHit;
	}
	
	private void DelayDeath()
	{
		Activate(false);
	}

	private AudioEvent InstantiateAndPlay(AudioEvent prefab)
	{
		AudioEvent result = null;
		if(prefab)
		{
			result = Instantiate(prefab) as AudioEvent;
			if(result)
			{
				// Parenting makes the sound follow the target and lets Activate(false) find and
				// destroy it through soundMove.
				result.transform.parent = transform;
				result.Play();
			}
		}
		return result;
	}
	
	public void PlayPopUpSound()
	{
		if(OneShotSoundManager.instance)
			OneShotSoundManager.instance.PlayPopUpSoundAt(transform.position);
	}

	public void PlayPopDownSound()
	{
		if(soundMove)
		{
			if(OneShotSoundManager.instance)
				OneShotSoundManager.instance.PlayTargetClickSoundAt(transform.position);
			
			soundMove.Stop();
		}
		if(OneShotSoundManager.instance)
			OneShotSoundManager.instance.PlayPopDownSoundAt(transform.position);
	}

	public void PlayMoveSound()
	{
		if(OneShotSoundManager.instance)
			OneShotSoundManager.instance.PlayTargetClickSoundAt(transform.position);
		
		// Replaces the stored move-sound reference with the newly created instance.
		soundMove = InstantiateAndPlay(soundMovePrefab);
	}
	
	public void StopMoveSound()
	{
		if(soundMove)
		{
			if(OneShotSoundManager.instance)
				OneShotSoundManager.instance.PlayTargetClickSoundAt(transform.position);
			
			soundMove.Stop();
		}
	}
	
	private void PlayTargetShotSound()
	{
		if(soundMove)
		{
			if(OneShotSoundManager.instance)
				OneShotSoundManager.instance.PlayTargetClickSoundAt(transform.position);
			
			soundMove.Stop();
		}
		if(OneShotSoundManager.instance)
			OneShotSoundManager.instance.PlayTargetShotSoundAt(transform.position);
	}
}
