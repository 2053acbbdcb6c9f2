using UnityEngine;

/// <summary>
/// Spawns one copy of the prefab under this object each time it is enabled.
/// </summary>
public class AudioPlayAudioPrefab : MonoBehaviour
{
	
	bool soundEnabled;
	public AudioEvent A_AudioPrefab;
	AudioEvent A_Sound;
	// Use this for initialization
	void Start ()
	{
	}
	
	void OnEnable()
	{
		soundEnabled = true;
	}
	
	void OnDisable()
	{
		// Destroys the spawned game object with its child sources, so each enable spawns the only
		// copy.
		if(A_Sound)
			Destroy(A_Sound.gameObject);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(A_AudioPrefab && soundEnabled)
		{
			A_Sound = Instantiate(A_AudioPrefab) as AudioEvent;
			A_Sound.transform.parent = transform;
			
			soundEnabled = false;
		}
	}
}
