using UnityEngine;
using System.Collections;

/// <summary>
/// Spawns a sound prefab and plays it after a random first delay, then, with loop set, again after
/// each random gap.
/// </summary>
public class AudioPlayDelay : MonoBehaviour {

	public AudioEvent A_AudioPrefab;
	AudioEvent A_Sound;
	public float initialDelay_min;
	public float initialDelay_max;
	
	public float betweenPlayDelay_min = 1f;
	public float betweenPlayDelay_max = 1f;
	
	public bool loop;
	/// <summary>
	/// Starts paused, so nothing plays until Resume is called, although the delays keep running.
	/// </summary>
	bool paused = true;
	
	float delay = 1f;
	
	// Use this for initialization
	void Start ()
	{
		A_Sound = Instantiate(A_AudioPrefab) as AudioEvent;
		A_Sound.transform.parent = transform;
		A_Sound.transform.localPosition = Vector3.zero;
		StartCoroutine(PlayAudioSourceSequential());
	}
	
	IEnumerator PlayAudioSourceSequential()
	{
		//first delay before the first play
		yield return new WaitForSeconds(Random.Range(initialDelay_min, initialDelay_max));


		do
		{
			//play the Event sound, play clip space between plays
			if(!paused)
			{
				A_Sound.Play();
			}
			
			//get random float between the min and max delay and wait for it
			delay = Random.Range(betweenPlayDelay_min, betweenPlayDelay_max);
			
				//treat negative values and 0 as 0.01f, which is the shortest wait 1 frame at 100Hz
				delay = Mathf.Max(delay, 0.01f);
				
				yield return new WaitForSeconds(delay);
		}
		while(loop);
	}
	
	public void Pause()
	{
		paused = true;
	}
	
	public void Resume()
	{
		paused = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
