using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// Plays sound events by spawning child AudioSourceEx objects, one per clip layer, and tracks them
/// for the voice limit, volume updates and pause/resume.
/// </summary>
public class AudioEvent : MonoBehaviour
{
	public AudioClip[] directSoundClips; //all sound clips event uses
	public AudioClip[] reverbSoundClips; //sound clips which get played through an AudioReverbZone

	public bool playOnAwake;
	
	//public to easily change in inspector
	public bool oneShotSound;
	public bool usePublicVolume; //doesn't change volume according to falloff curve, 
	//only uses volume assigned from script, very useful for volume ducking
	public bool loop;
	public bool loopEvent;
	public bool playSequential;
	public bool randomAudioClip; //array of sound clips to pick from and play at random
	
	public float minVolume; 
	//make volume a little more varied
	public bool randomVolume;
	public float randomVolumeSub; // sets range (1.0 - randomVolumeSub)
	public float randomVolumeAdd; //sets range (1.0 + randomVolumeAdd)
	
	public bool ignoreListenerVolume;
	public bool randomPitch;
	public float randomPitchSub; // sets range (1.0 - randomPitchSub)
	public float randomPitchAdd; //sets range (1.0 + randomPitchAdd)
	
	//uses animation curves to change the volume of direct and reverb sounds
	public bool useVolumeCurves;
	public AnimationCurve falloffCurveDirect;
	public AnimationCurve falloffCurveReverb;
	
	public float fadeInTime;
	
	public bool crossfade; //crossfade on loopEvent
	
	public float initialDelay;

	//these keep track of script modification of reverb audio source volume
	//preserving the inspector property "volume" while allowing for easy
	//script modification of volume during a run of the game through
	// "reverbVolume = some_float;"
	public float volume = 1.0f;
	public float reverbVolume = 1.0f;
	public float maxVolume = 1.0f;
	public float rolloffFactor = 0.1f;
	public float pitch = 1.0f;
	//defaults to 100 in inspector, but if useVolumeCurves is checked
	//this job is taken over by the animation curve (falloffCurveDirect, falloffCurveReverb)
	public float maxDistance = 100;

	public float fadeOutTime = 20.0f; 
	public float crossfadeTime = 0.2f;
	public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;

	public int maxNumberOfVoices = 1;

	//for distance calculations of volume curves
	float distancePercent = 1f;
	//for keeping track of changed volume, but not changing value in inspector
	float startVolume = 1.0f;
	float startReverbVolume = 1.0f;
	int randomInt;
	int prevRandomInt = -1;
	
	//for playSequential
	int playNextIndex;
	
	public float volumeModifierDirect = 1.0f;
	public float volumeModifierReverb = 1.0f;
		
	private enum State
	{
		Stopped,
		Playing,
		Paused
	}
	
	//for audio pooling, keeping track of particular AudioSourceEx objects
	List<AudioSourceEx> audioSourceExChild = new List<AudioSourceEx>();
	
	Transform listenerTransform;
	Transform gameObjectTransform;

	AudioListener listener;
	
	string type;
	
	bool wasPlaying; //unused
	
	State state;
	
	List<int> randomPool = new List<int>(); //holds pool for randomAudioClip arrays, helps for no repeats
	/// <summary>
	/// Caches the first AudioListener found, so one must exist before Awake runs or
	/// listener.transform throws.
	/// </summary>
	void Awake()
	{
		listener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
		listenerTransform = listener.transform;
		gameObjectTransform = transform;
		
		// Keeps the inspector values so random volume offsets are always applied to the base and
		// never pile up across plays.
		startVolume = volume;
		startReverbVolume = reverbVolume;
		
		//check if animation curve is modified
		if(falloffCurveDirect.length>0)
		{
			// A non-empty direct curve sets the rolloff to zero, so the curve alone drives the
			// falloff.
			rolloffFactor = 0.0f;
		}
		
		// Fills the no-repeat pool with every direct clip index, for example 0,1,2 for three
		// clips.
		for(int i=0; i<directSoundClips.Length; i++)
		{
			randomPool.Add(i);
		}
		
		if(playOnAwake)
		{
			Play();
		}
	}

	void Start()
	{
		gameObjectTransform.localPosition = Vector3.zero;
	}
	
	// Update is called once per frame
	void Update ()
	{
		//check pause
		if(ChallengeManager.instance)
		{
			// Follows the game's pause flag each frame and only changes state on a transition, so
			// Pause and Resume are not called again every frame.
			if(ChallengeManager.instance.Paused)
			{
				if(state == State.Playing)
				{
					Pause ();
				}
			}
			else
			{
				if(state == State.Paused)
				{
					Resume ();
				}
			}
		}
	}

	void LateUpdate()
	{
		if(useVolumeCurves && !oneShotSound)
		{
			if(state == State.Playing)
			{
				//distanceToAudioListener returns the distance from sender to audio listener
				//then divide that by maxDistance
				//result is a normalized percentage from 0-1.0  (distancePecent)
				
				distancePercent = distanceToAudioListener(gameObjectTransform.position)/maxDistance;
				
				
				volumeModifierDirect = falloffCurveDirect.Evaluate(distancePercent);
				
				//assign the changed values to AudioSourceEx
				foreach(AudioSourceEx s in audioSourceExChild)
				{
					s.SetVolumeDirect(volume*volumeModifierDirect);
					
					// The reverb curve is used only with more than one reverb clip, so a single
					// reverb clip keeps the volume it started with.
					if(reverbSoundClips.Length > 1)
					{
						volumeModifierReverb = falloffCurveReverb.Evaluate(distancePercent);
						s.SetVolumeReverb(reverbVolume*volumeModifierReverb);
					}
				}
			}
		}
		else if(usePublicVolume)
		{
			foreach(AudioSourceEx s in audioSourceExChild)
			{
				s.SetVolumeDirect(volume);
			}
		}
	}
	
	public void Play ()
	{
		// Stops any running sequence first, so a new Play never overlaps the clip chain of a
		// sequential play.
		StopAllCoroutines();
		
		//for randomAudioClip use
		if(randomAudioClip && directSoundClips.Length>1)
		{
			//play random from interval 0 - clip.Array.Length and get the clip from within the random interval
			randomInt = Random.Range(0, randomPool.Count);
			
			//1st time prevRandomInt == -1 so it couldn't have been a repeat
			while(randomInt == prevRandomInt)
			{
				randomInt = Random.Range(0, randomPool.Count);
			}
			
			prevRandomInt = randomPool[randomInt];
			
			//PlayClip() is called with randomPool as the index, and randomPool[] itself is already a random int between the values of 0- directSoundClips.Length
			//so there's no repeats until all directSoundClips have been played
			PlayClip(directSoundClips[randomPool[randomInt]], "Direct", true, gameObjectTransform.position);
			
			//AudioReverbZone
			if(reverbSoundClips.Length > 1)
			{
				// With several reverb clips, the reverb index matches the direct clip, so the
				// reverb array needs at least as many entries.
				PlayClip(reverbSoundClips[randomPool[randomInt]], "Reverb", true, gameObjectTransform.position);
			}
			else if(reverbSoundClips.Length == 1)
			{
				PlayClip(reverbSoundClips[0], "Reverb", true, gameObjectTransform.position);
			}
			
			
			//remove from the pool/list to avoid repeats until all directSoundClips have been played by resetting the randomPool
			randomPool.RemoveAt(randomInt);
				
			//if the random pool/list is empty, re-create/add the ints (randomPool was created in an earlier step)
			if(randomPool.Count == 0)
			{
				randomPool.Clear();
					
				for(int i=0; i<directSoundClips.Length; i++)
				{
					randomPool.Add(i);
				}
			}
			else
			{
				//it is not empty, so re-roll a number so there is no occurence of repeats
				prevRandomInt = -1;
			}
		}
		else if(playSequential && directSoundClips.Length>1)
		{
			//start the sequential coroutine, which waits for each clip before playing the next one
			StartCoroutine(PlaySequential());
		}
		else
		{
			// Needs at least one direct clip; an empty array throws here.
			PlayClip(directSoundClips[0], "Direct", true, gameObjectTransform.position);
			
			//AudioReverbZone
			if(reverbSoundClips.Length >= 1)
			{
				PlayClip(reverbSoundClips[0], "Reverb", true, gameObjectTransform.position);
			}
		}
	}
	
	public void PlayNext()
	{
		//if there is already an audio playing, remove it
		if(audioSourceExChild.Count > 0)
		{
			foreach(AudioSourceEx a in audioSourceExChild)
			{
				// The fresh clip replaces whatever this event is still playing.
				a.DestroyAudioSourceEx();
			}
		}
		
		//play from the start of the array and loop around, separate track for reverb playNextIndex will sync
		PlayClip(directSoundClips[playNextIndex], "Direct", true, gameObjectTransform.position);
		//AudioReverbZone
		if(playNextIndex < reverbSoundClips.Length)
		{
			PlayClip(reverbSoundClips[playNextIndex], "Reverb", true, gameObjectTransform.position);
		}

		
		if(playNextIndex < directSoundClips.Length-1)
		{
			playNextIndex++;
		}
		else
		{
			//start over
			playNextIndex = 0;
		}
	}

	// This is used in Play to start a coroutine to play audio clips one by one in an ordered (not random, but sequential) fashion
  	// this is useful for voice overs or interactive music (leitmotif, suspense) etc
	IEnumerator PlaySequential()
	{
		// Every play starts the array from its first clip, so each wait matches the clip it follows.
		playNextIndex = 0;
		//loopEvent repeats the whole array within this same coroutine
		do
		{
			//iterate through the array of clips inside directSoundClips
			foreach(AudioClip clip in directSoundClips)
			{
				//call PlayNext which will make assignments to some variables before playing an AudioSourceEx
				PlayNext();
					
				if(crossfade)
				{
					// Starts the next clip crossfadeTime early so the two overlap; for example a 3
					// s clip with 0.2 s waits 2.8 s.
					yield return new WaitForSeconds(clip.length - crossfadeTime);
				}
				else
				{
					yield return new WaitForSeconds(clip.length);
				}
			}
		}
		while(loopEvent);
	}
	
	public void Stop()
	{
		// Searches the child objects rather than the tracked list, so sources that have already
		// left the list are reached too.
		AudioSourceEx[] audioChilds = GetComponentsInChildren<AudioSourceEx>();
		
		foreach(AudioSourceEx a in audioChilds)
		{
			a.Stop();
		}
		state = State.Stopped;
		StopAllCoroutines();
	}
	
	public void Pause()
	{
		AudioSourceEx[] audioChilds = GetComponentsInChildren<AudioSourceEx>();
		
		foreach(AudioSourceEx a in audioChilds)
		{
			//dont pause a sound which isn't playing in the first place
			if(a.IsPlaying())
			{
				a.Pause();
			}
		}
		state = State.Paused;
	}
	
	public void Resume()
	{
		AudioSourceEx[] audioSourceExChilds = GetComponentsInChildren<AudioSourceEx>();
		
		foreach(AudioSourceEx a in audioSourceExChilds)
		{
			//dont resume a sound which isn't paused in the first place
			if(!a.IsPlaying())
			{
				a.Resume();
			}
		}
		state = State.Playing;
	}
	
	
	public bool IsPlaying()
	{
		// Reports playing while any tracked source exists, even a paused one.
		if(audioSourceExChild.Count > 0) 
		{
			return true;
		}
		
		return false;
	}

	public void EventFadeOut()
	{
		foreach(AudioSourceEx a in audioSourceExChild)
		{
			a.FadeOut();
		}
	}
	
	public void EventFadeIn()
	{
		foreach(AudioSourceEx a in audioSourceExChild)
		{
			a.FadeIn();
		}
	}
	
	
	float distanceToAudioListener(Vector3 objectPosition)
	{
		float distance = Vector3.Distance(listenerTransform.position, objectPosition);
		return distance;
	}
	
	void PlayClip(AudioClip clip, string type, bool child, Vector3 clipPosition)
	{
		//make temp gameObject with AudioSourceEx attached to it
		GameObject go = new GameObject("AudioSourceEx");
		
		if(child)
		{
		 	//thats why its nice to have the AudioEvent class separate from AudioSourceEx, so audioEvents can have more children AudioSourceExes
		 	go.transform.parent = gameObjectTransform;
			go.transform.localPosition = Vector3.zero;
		}
		else
		{
			go.transform.position = clipPosition;
		}
			
		AudioSourceEx p = go.AddComponent<AudioSourceEx>();
		p.AudioEvent = this;
		p.type = type;
		p.velocityUpdateMode = velocityUpdateMode;

		//assign public variables from this class to public variable in sound source
		p.clip = clip;
		p.loop = loop;
		p.ignoreListenerVolume = ignoreListenerVolume;
		p.maxVolume = maxVolume;
		p.minVolume = minVolume;
		p.fadeInTime = fadeInTime;
		p.fadeOutTime = fadeOutTime;
		p.crossfade = crossfade;
		p.crossfadeTime = crossfadeTime;
			
		if(randomVolume)
		{
			//buffer the volume into temp variables
			//so that when removing these values, there is no slow fallback to the original value
			if(type == "Direct")
			{
				// The offset is drawn around the stored base; for example a base of 1, Sub 0.2 and
				// Add 0.1 gives 0.8 to 1.1.
				volume = Random.Range(-randomVolumeSub, randomVolumeAdd) + startVolume;
			}
			else
			{
				reverbVolume = Random.Range(-randomVolumeSub, randomVolumeAdd) + startReverbVolume;
			}
				
		}
			
		if(useVolumeCurves)
		{

				//gets a percentage for this object distance
				distancePercent = distanceToAudioListener(clipPosition)/maxDistance;
			

			if(type == "Direct")
			{
				volumeModifierDirect = falloffCurveDirect.Evaluate(distancePercent);
				p.volume = volume*volumeModifierDirect;
			}
			else if(type == "Reverb")
			{
				volumeModifierReverb = falloffCurveReverb.Evaluate(distancePercent);
				p.volume = reverbVolume*volumeModifierReverb;
			}
		}
		else if(type == "Direct")
		{
			p.volume = volume;
		}
		else
		{
			 p.volume = reverbVolume;
		}
		
		if(randomPitch)
		{
			p.pitch = Random.Range(-randomPitchSub, randomPitchAdd) + pitch;
		}
		else
		{
			p.pitch = pitch;
		}
		
		
		p.rolloffFactor = rolloffFactor;
		
		p.initialDelay = initialDelay;
		
		// Each source starts itself when created, after its initialDelay.
		p.playOnAwake = true;
			
		// Voice limit: once full, the oldest source is destroyed first; for example with a limit
		// of 1 each new clip cuts off the previous one.
		if(audioSourceExChild.Count!=0 && (audioSourceExChild.Count +1 > maxNumberOfVoices))
		{
			//limiter, destroy the first AudioSourceEx
			audioSourceExChild[0].DestroyAudioSourceEx();
			//then remove it from the list
			audioSourceExChild.RemoveAt(0);
		}
			
		//add AudioSourceEx to the audioSourceExChild list, keeping track of it
		audioSourceExChild.Add(p);

		state = State.Playing;
	}
	
	/// <summary>
	/// Called by a source as it goes away, so the voice count and volume updates skip it.
	/// </summary>
	public void AudioSourceExDestroyed(AudioSourceEx audioEx)
	{
		audioSourceExChild.Remove(audioEx);
	}
	
	
	//for when the audio gameobject is deactivated before the sound is finished playing ie. AudioPlayAudioPrefab
	public void PlayClipAtPosition(Vector3 playPosition)
	{
		if(randomAudioClip && directSoundClips.Length>1)
		{
			//play random from interval 0 - clip.Array.Length and get the clip from within the random interval
			randomInt = Random.Range(0, randomPool.Count);
			
			//1st time prevRandomInt == -1 so it couldn't have been a repeat
			while(randomInt == prevRandomInt)
			{
				randomInt = Random.Range(0, randomPool.Count);
			}
			
			prevRandomInt = randomPool[randomInt];
			
			//PlayClip() is called with randomPool as the index, and randomPool[] itself is already a random int between the values of 0- directSoundClips.Length
			//so there's no repeats until all directSoundClips have been played
			PlayClip(directSoundClips[randomPool[randomInt]], "Direct", false, playPosition);
			
			//AudioReverbZone
			if(reverbSoundClips.Length > 1)
			{
				PlayClip(reverbSoundClips[randomPool[randomInt]], "Reverb", false, playPosition);
			}
			else if(reverbSoundClips.Length == 1)
			{
				PlayClip(reverbSoundClips[0], "Reverb", false, playPosition);
			}
			
			
			//remove from the pool/list to avoid repeats until all directSoundClips have been played by resetting the randomPool
			randomPool.RemoveAt(randomInt);
				
			//if the random pool/list is empty, re-create/add the ints (randomPool was created in an earlier step)
			if(randomPool.Count == 0)
			{
				randomPool.Clear();
					
				for(int i=0; i<directSoundClips.Length; i++)
				{
					randomPool.Add(i);
				}
			}
			else
			{
				//it is not empty, so re-roll a number so there is no occurence of repeats
				prevRandomInt = -1;
			}
		}
		else
		{
			PlayClip(directSoundClips[0], "Direct", false, playPosition);
			
			//AudioReverbZone
			if(reverbSoundClips.Length >= 1)
			{
				PlayClip(reverbSoundClips[0], "Reverb", false, playPosition);
			}
		}
	}
}
