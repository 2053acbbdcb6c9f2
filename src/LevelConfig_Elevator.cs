/*
 * Moves this object vertically between numbered floors and plays a stop sound just before it
 * arrives. AddAnimations sets the floor count and registers each floor's up and down clips on the
 * Animation component; without it there are 11 floors. MoveToFloor checks the request and starts a
 * coroutine that waits a random delay, eases the y position with SmoothStep, then records the new
 * floor and clears the moving flag.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animation))]
public class LevelConfig_Elevator : MonoBehaviour
{
	public int ElevatorID;
	public AudioEvent floorStopPrefab;
	
	private AudioEvent floorStopSound;
	
	private AnimationClip[] upAnimations, downAnimations;
	
	private int currentFloor, numFloors;
	private bool moving;
	
	public bool IsMoving
	{
		get
		{
			return moving;
		}
	}
	
	void Awake()
	{
		if (floorStopPrefab)
		{
			floorStopSound = Instantiate(floorStopPrefab) as AudioEvent;
			floorStopSound.transform.parent = transform;
		}
		
		// Default floor count until AddAnimations replaces it.
		numFloors = 11;
	}
	
	public void AddAnimations(AnimationClip[] upAnims, AnimationClip[] downAnims)
	{
		upAnimations = upAnims;
		downAnimations = downAnims;
		
		if (upAnimations.Length != downAnimations.Length)
		{
			Debug.LogError("Activate/Deactivate animation arrays must be equal length! " + gameObject.name);
			return;
		}
		
		// N clips span N+1 floors; for example, 3 up clips give floors 0 to 3.
		numFloors = upAnimations.Length + 1;
		
		for (int i = 0; i < upAnimations.Length; i++)
		{
			animation.AddClip(upAnimations[i], GetFloorAnimName(i, true));
			animation.AddClip(downAnimations[i], GetFloorAnimName(i, false));
		}
	}
	
	string GetFloorAnimName(int floor, bool up)
	{
		string result = "Floor" + floor.ToString();
		if (up)
			result += "Up";
		else
			result += "Down";
		
		return result;
	}
	
	public bool MoveToFloor(int newFloor)
	{
		// Rejected while moving, for the current floor, or outside 0 to numFloors-1.
		if (!IsMoving && newFloor != currentFloor && newFloor >= 0 && newFloor < numFloors)
		{
			StartCoroutine(StartMoveFloor(newFloor));
			return true;
		}
		else
		{
			return false;
		}
	}
	
	IEnumerator StartMoveFloor(int newFloor)
	{
		// Set before the random delay so calls made during the wait are also rejected.
		moving = true;
		yield return new WaitForSeconds(Random.Range(0f, 2f));
		
		float DistPerFloor = 0.5f;
		float METERS_PER_SEC = 1.1f;
		
		Vector3 dest = transform.position;
		// Target height is absolute, so floor 4 gives y = 2.0.
		dest.y = newFloor * DistPerFloor;
		
		float startY = transform.position.y;
		
		// From floor 1 to 4: 3 * 0.5 / 1.1 ≈ 1.36 seconds.
		float estTime = Mathf.Abs(currentFloor - newFloor) * DistPerFloor / METERS_PER_SEC;
		
		// The sound is scheduled 0.2 s before arrival, or at once for trips shorter than that.
		Invoke("PlayFloorStopSound", Mathf.Max(0, estTime - 0.2f));
		
		float startTime = Time.time;

		while (Time.time - startTime < estTime)
		{
			Vector3 pos = transform.position;
			pos.y = Mathf.SmoothStep(startY, dest.y, (Time.time - startTime) / estTime);
			transform.position = pos;
			yield return 0;
		}
		
		// Snaps to the exact height, since the last frame of the loop can stop short.
		transform.position = dest;
		currentFloor = newFloor;
		
		moving = false;
	}
	
	void PlayFloorStopSound()
	{
		if (floorStopSound)
		{
			floorStopSound.Play();
		}
	}
}
