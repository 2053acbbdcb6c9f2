using UnityEngine;


/// <summary>
/// Handles fading audio sources in and out.
/// </summary>
[AddComponentMenu ("Audio/Audio Source Extended")]
public class AudioSourceEx : MonoBehaviour
{
	public string type = "Direct";
	public AudioClip clip;
	AudioSource audioSource;

	// AudioSourceSettings
	public bool playOnAwake;
	public bool loop;
	public bool ignoreListenerVolume;
	public float volume = 1.0f;
	public float maxVolume = 1.0f;
	public float minVolume = 0.0f;
	public float pitch = 1.0f;
	public float rolloffFactor = 0.1f;
	public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
	public int childId;

	// Blending sounds
	public float fadeInTime;
	public float fadeOutTime;
	public bool  pendingFadeOut;
	public bool  pendingFadeIn;
	public bool  crossfade = false;
	public float crossfadeTime = 0;
	public bool  volumeStartZero = false;

	// Convenience
	public float initialDelay = 0;
	bool destroyPending = false;
	AudioEvent audioEvent;
	public AudioEvent AudioEvent
	{
		set {audioEvent = value;}
	}


	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake () {
	}


	/// <summary>
	/// Initializes this AudioSourceEx.
	/// </summary>
	public void Initialize()
	{
		audioSource.enabled = true;
		audioSource.velocityUpdateMode = velocityUpdateMode;
		audioSource.clip = clip;
		audioSource.loop = loop;
		audioSource.ignoreListenerVolume = ignoreListenerVolume;
		audioSource.maxVolume = maxVolume;
		audioSource.minVolume = minVolume;
		audioSource.playOnAwake = playOnAwake;
		// With volumeStartZero the source starts silent and needs a FadeIn to reach volume.
		if(volumeStartZero)
		{
			audioSource.volume = 0.0f;
		}
		else
			audioSource.volume = volume;
		audioSource.pitch = pitch;
		audioSource.rolloffFactor = rolloffFactor;
	}
	

	
	/// <summary>
	/// Adds an AudioSource to the GameObject and initializes it with the AudioSourceEx's values.
	/// </summary>
	void Start()
	{
		// audioSource stays null until Start runs, so calling Initialize, Stop, Pause or the
		// volume setters earlier would throw.
		audioSource = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
		Initialize();
		if(playOnAwake)
		{
			if(initialDelay > 0)
			{
				// Play is invoked by name, so renaming it silently breaks the delayed start.
				Invoke("Play", initialDelay);
			}
			else
				Play();
		}
	}

	
	/// <summary>
	/// Called once per frame, handles fading.
	/// </summary>
	void Update()
	{
		// Fades only progress while playing; a paused source keeps its pending fade flags until
		// resumed.
		if(audioSource.isPlaying)
		{
			if(pendingFadeOut)
			{
				// Each frame removes a fraction deltaTime * fadeOutTime of the remaining volume,
				// so a larger fadeOutTime fades faster, e.g. 60 fps with fadeOutTime 3 removes 5%
				// per frame. The 0.05 snap ends the otherwise endless approach.
				audioSource.volume = Mathf.Lerp(audioSource.volume, 0, (Time.deltaTime * fadeOutTime));
				if(audioSource.volume < 0.050f)
				{
					audioSource.volume = 0;
					pendingFadeOut = false;
				}
			}
			if(pendingFadeIn)
			{
				// The lerp heads toward 1, not volume; the check below snaps to volume once within
				// 0.05, e.g. volume 0.6 snaps above 0.55.
				audioSource.volume = Mathf.Lerp(audioSource.volume, 1, (Time.deltaTime * fadeInTime));
				if(audioSource.volume > (volume - 0.050f))
				{
					audioSource.volume = (volume);
					pendingFadeIn = false;
				}
			}
		}
	}

	
	/// <summary>
	/// Finalizes the culling of this AudioSourceEx.
	/// </summary>
	void LateUpdate()
	{
		// Runs whether or not the source is playing, so after Stop the volume still decays here
		// before DoDestroy; with fadeOutTime 0 the volume never drops.
		if(destroyPending)
		{
			audioSource.volume = Mathf.Lerp(audioSource.volume, 0, (Time.deltaTime * fadeOutTime));
			if(audioSource.volume < 0.050f)
			{
				audioSource.volume = 0;
				DoDestroy();
				destroyPending = false;
			}
		}
	}


	/// <summary>
	/// Marks the AudioSourceEx as destroyed with the AudioEvent, and destroys the GameObject.
	/// </summary>
	void DoDestroy()
	{
		// audioEvent must have been set through the AudioEvent property before this runs.
		audioEvent.AudioSourceExDestroyed(this);
		Destroy(gameObject);
	}
	

	/// <summary>
	/// Stops the AudioSourceEx.
	/// </summary>
	public void Stop()
	{
		if(!destroyPending)
		{
			audioSource.Stop();
			destroyPending = true;
		}
	}
	

	/// <summary>
	/// Pauses the AudioSourceEx.
	/// </summary>
	public void Pause()
	{
		if(!destroyPending)
		{
			audioSource.Pause();
		}
	}

	
	/// <summary>
	/// Resume audio playback from a paused state.
	/// </summary>
	public void Resume()
	{
		if(!destroyPending)
		{
			if(!audioSource.isPlaying)
			{
				audioSource.Play();
			}
		}
	}
	

	/// <summary>
	/// Plays the AudioSourceEx.
	/// </summary>
	void Play()
	{
		if(!destroyPending)
		{
			audioSource.Play();
			if(!loop)
			{
				// Non-looping clips destroy the object once the clip length has elapsed,
				// independent of any fade.
				Invoke("DoDestroy", clip.length);
			}
		}
	}
	

	/// <summary>
	/// Fade out this AudioSourceEx.
	/// </summary>
	public void FadeOut()
	{
		if(!destroyPending)
		{
			pendingFadeOut = true;
			pendingFadeIn = false;
		}
	}
	

	/// <summary>
	/// Fade in the AudioSourceEx.
	/// </summary>
	public void FadeIn()
	{
		if(!destroyPending)
		{
			pendingFadeIn = true;
			pendingFadeOut = false;
		}
	}


	/// <summary>
	/// Determines whether this instance is playing.
	/// </summary>
	/// <returns>True when the AudioSourceEx is playing.</returns>
	public bool IsPlaying()
	{
		// Reports false as soon as destruction is pending, even while the fade-out is still
		// audible.
		return (audioSource.isPlaying && !destroyPending);
	}


	/// <summary>
	/// Marks the AudioSourceEx for destruction.
	/// </summary>
	public void DestroyAudioSourceEx()
	{
		destroyPending = true;
	}


	/// <summary>
	/// Directly sets the volume to the specified float value, if the AudioSourceEx type is "Direct".
	/// </summary>
	public void SetVolumeDirect(float setVolume)
	{
		// Exact string match on type; any other value makes this a no-op.
		if(type == "Direct")
		{
			audioSource.volume = setVolume;
		}
	}

	
	/// <summary>
	/// Directly sets the volume to the specified float value, if the AudioSourceEx type is "Reverb".
	/// </summary>
	public void SetVolumeReverb(float setVolume)
	{
		if(type == "Reverb")
		{
			audioSource.volume = setVolume;
		}
	}
}
