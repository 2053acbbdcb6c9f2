/*
 * Tests build an AudioEvent or AudioNumberReader under Host.Build, set its public fields, call
 * Play, Stop or Read, and step time with Host.Frame and Host.Run. The AudioSourceEx children an
 * event creates are read back to see which clips play and how many sources live at once. The
 * number reader is checked through the one-shot clips that Host records.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>AudioEvent and its sources, and the number reader.</summary>
public class AudioTests : EngineTest
{
	static AudioClip[] Clips(string name, int count, float length)
	{
		// Clips are named by prefix and index, so Clips("clip", 2, ..) gives clip0 and clip1. An
		// empty prefix gives the bare indices 0 to 31 used by the number reader.
		return Enumerable.Range(0, count).Select(i => new AudioClip { name = name + i, length = length }).ToArray();
	}

	/// <summary>An AudioEvent with a listener at the origin.</summary>
	static AudioEvent MakeEvent(int clips, float length = 0.5f)
	{
		AudioEvent audioEvent = null;
		Host.Build(() => {
			new GameObject("Listener").AddComponent<AudioListener>();
			audioEvent = new GameObject("Event").AddComponent<AudioEvent>();
			audioEvent.directSoundClips = Clips("clip", clips, length);
		});
		return audioEvent;
	}

	static AudioSourceEx[] Sources(AudioEvent audioEvent)
	{
		return audioEvent.GetComponentsInChildren<AudioSourceEx>();
	}

	[Fact]
	public void TheVoiceLimitCutsTheOldestSourceAndTheEventEndsWithItsClip()
	{
		AudioEvent audioEvent = MakeEvent(1);
		audioEvent.Play();
		Host.Frame(0.02f);
		audioEvent.Play();
		// Both plays use the one 0.5 s clip, and the second starts at 0.02 s, so it ends at 0.52.
		// The checks at 0.32 and 0.82 fall on either side of that end, and a single source at 0.32
		// means the default voice limit cut the first play.
		Host.Run(0.3f);
		Assert.Single(Sources(audioEvent));
		Assert.True(audioEvent.IsPlaying());
		Host.Run(0.5f);
		Assert.False(audioEvent.IsPlaying());
		Assert.Empty(Sources(audioEvent));
	}

	[Fact]
	public void RandomClipsDoNotRepeatUntilAllHavePlayed()
	{
		AudioEvent audioEvent = MakeEvent(3);
		audioEvent.randomAudioClip = true;
		// Three voices let all three plays keep their sources, so three distinct names show that
		// no clip repeated.
		audioEvent.maxNumberOfVoices = 3;
		for (int i = 0; i < 3; i++)
			audioEvent.Play();
		Assert.Equal(3, Sources(audioEvent).Select(s => s.clip.name).Distinct().Count());
	}

	[Fact]
	public void SequentialPlayWaitsForEachClipInTurn()
	{
		AudioEvent audioEvent = MakeEvent(2);
		audioEvent.playSequential = true;
		audioEvent.Play();
		Assert.Equal("clip0", Sources(audioEvent).Single().clip.name);
		// Stopped and played again mid-sequence, it starts over.
		Host.Frame(0.02f);
		audioEvent.Stop();
		audioEvent.Play();
		Assert.Equal("clip0", Sources(audioEvent).Last().clip.name);
		// Run(0.6f) outlasts the 0.5 s clip0, so the sequence has moved on to clip1 by then.
		Host.Run(0.6f);
		Assert.Equal("clip1", Sources(audioEvent).Last().clip.name);
	}

	[Fact]
	public void ASingleClipPlaysAtAPoint()
	{
		AudioEvent audioEvent = MakeEvent(1);
		audioEvent.PlayClipAtPosition(new Vector3(5, 0, 0));
		Assert.True(audioEvent.IsPlaying());
		Assert.Equal(new Vector3(5, 0, 0), ((AudioSourceEx)Object.FindObjectOfType(typeof(AudioSourceEx))).transform.position);
	}

	[Fact]
	public void APrefabPlayerKeepsOneCopyOverItsEnables()
	{
		AudioPlayAudioPrefab player = null;
		Host.Build(() => {
			new GameObject("Listener").AddComponent<AudioListener>();
			AudioEvent prefab = Host.Prefab("Hum").AddComponent<AudioEvent>();
			prefab.directSoundClips = Clips("hum", 1, 1);
			prefab.loop = prefab.playOnAwake = true;
			player = new GameObject("Player").AddComponent<AudioPlayAudioPrefab>();
			player.A_AudioPrefab = prefab;
		});
		// Each pass disables and re-enables the player after 0.1 s. Exactly one playing
		// AudioSource at the end shows that the enables did not stack copies of the looping
		// prefab.
		for (int i = 0; i < 3; i++)
		{
			Host.Run(0.1f);
			player.enabled = false;
			player.enabled = true;
		}
		Host.Run(0.1f);
		Assert.Single(Object.FindObjectsOfType(typeof(AudioSource)), s => ((AudioSource)s).isPlaying);
	}

	[Fact]
	public void VolumeCurvesScaleTheSourceByDistance()
	{
		AudioEvent audioEvent = MakeEvent(1);
		audioEvent.useVolumeCurves = true;
		audioEvent.falloffCurveDirect = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
		// Start puts the event at its parent's origin.
		GameObject speaker = new GameObject("Speaker");
		speaker.transform.position = new Vector3(0, 0, 25);
		audioEvent.transform.parent = speaker.transform;
		audioEvent.maxDistance = 100;
		audioEvent.loop = true;
		audioEvent.Play();
		Host.Run(0.1f);
		// Worked: the listener is at the origin and the event at z 25, so with maxDistance 100 the
		// curve is read at 0.25. A curve falling from 1 to 0 gives 0.75 there, checked to three
		// places.
		Assert.Equal(0.75f, Sources(audioEvent).Single().GetComponent<AudioSource>().volume, 3);
	}

	[Fact]
	public void SoundsPauseWithTheSettingsAndResumeAfter()
	{
		StartBackend(0);
		StartChallenge("Challenge_Intro");
		AudioSource ambience = GameObject.Find("Ambience").GetComponent<AudioEvent>().GetComponentsInChildren<AudioSource>()[0];
		Assert.True(ambience.isPlaying);
		// Tab opens the settings, which pauses AudioListener and with it the ambience; Back
		// resumes both.
		Press("tab");
		Host.Frame(0.02f);
		Assert.False(ambience.isPlaying);
		Assert.True(AudioListener.pause);
		Click("Back");
		Host.Frame(0.02f);
		Assert.True(ambience.isPlaying);
		Assert.False(AudioListener.pause);
		// The results' buttons still come after the voice lines.
		Assert.True(RunUntil(() => Host.Drawn.Any(d => d.kind == "Button" && (d.text == "Unlock New Challenge" || d.text == "Save & Continue")), 80));
	}

	/// <summary>Reads the numbers one after the other on the same reader.</summary>
	[Theory]
	[InlineData("7", "7")]
	[InlineData("47 40", "22 7 22 31")]
	[InlineData("1005 300 213", "1 29 31 31 30 31 5 3 28 31 31 31 2 28 30 31 13")]
	[InlineData("13200 10500", "13 31 29 2 28 31 31 31 10 31 29 5 28 31 31 31")]
	[InlineData("45000", "22 5 29 31 31 31 31 31")]
	public void NumbersAreReadAsTheirWordClips(string numbers, string clips)
	{
		// The first number goes in through tempNumber before the reader starts, and the rest go
		// through Read. Each is followed by a second of play so its 0.1 s clips finish. The
		// expected string lists the one-shot clip names in order.
		int[] read = numbers.Split(' ').Select(int.Parse).ToArray();
		AudioNumberReader reader = null;
		Host.Build(() => {
			GameObject go = new GameObject("Reader");
			go.AddComponent<AudioSource>();
			reader = go.AddComponent<AudioNumberReader>();
			reader.numbers = Clips("", 32, 0.1f);
			reader.tempNumber = read[0];
		});
		Host.Run(1);
		foreach (int number in read.Skip(1))
		{
			reader.Read(number);
			Host.Run(1);
		}
		Assert.Equal(clips, string.Join(" ", Host.OneShots.Select(c => c.name)));
	}
}
