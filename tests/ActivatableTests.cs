/*
 * Tests drive activatable objects in two ways. Some build a small hierarchy with Host.Build and
 * call Activate directly; others start the intro challenge and find its parts with
 * GetComponentsInChildren(true), which includes inactive objects. Each then steps frames and
 * checks which objects are active and the CurrentState they end in.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ActivatableTests : EngineTest
{
	[Fact]
	public void SequenceRunsItsChildrenOneAfterTheOtherThenSwitchesOff()
	{
		AO_Sequence sequence = null;
		GameObject first = null, second = null;
		Host.Build(() => {
			GameObject root = new GameObject("Sequence");
			sequence = root.AddComponent<AO_Sequence>();
			first = Child(root, "First");
			first.AddComponent<AO_Group>();
			second = Child(root, "Second");
			second.AddComponent<AO_Group>();
		});
		sequence.Activate();

		bool firstRan = false, secondAfterFirst = false;
		// Fifty frames of 0.02 s make one second. No frame may show both children active, and the
		// second child only counts once the first has run.
		for (int i = 0; i < 50; i++)
		{
			Host.Frame(0.02f);
			Assert.False(first.active && second.active);
			firstRan |= first.active;
			secondAfterFirst |= second.active && firstRan;
		}
		Assert.True(secondAfterFirst);
		Assert.False(sequence.gameObject.active);
		Assert.Equal(ActivatableObject.State.Deactivated, sequence.CurrentState);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void PlayAudioEventWaitsWhileItsCuePlays()
	{
		StartBackend(0);
		ChallengeManager manager = StartChallenge("Challenge_Intro");
		AO_PlayAudioEvent voice = manager.CurrentChallenge.GetComponentsInChildren<AO_PlayAudioEvent>(true)[0];
		Assert.True(RunUntil(() => voice.CurrentState == ActivatableObject.State.Activated, 20));
		// The example's cue lasts a second.
		Host.Run(0.8f);
		Assert.Equal(ActivatableObject.State.Activated, voice.CurrentState);
		Assert.True(RunUntil(() => voice.CurrentState == ActivatableObject.State.Deactivated, 0.5f));
	}

	[Fact]
	public void RandomSequencePlaysItsChildrenOnEveryActivation()
	{
		AO_RandomSequence random = null;
		GameObject first = null, second = null;
		Host.Build(() => {
			GameObject root = new GameObject("Random");
			random = root.AddComponent<AO_RandomSequence>();
			first = Child(root, "First");
			first.AddComponent<AO_Group>();
			second = Child(root, "Second");
			second.AddComponent<AO_Group>();
		});
		// Zero picks every child, each run.
		for (int run = 0; run < 2; run++)
		{
			random.Activate();
			bool firstRan = false, secondRan = false;
			// The lambda notes each child that was active in any frame, and stops once the random
			// sequence's object switches itself off.
			Assert.True(RunUntil(() => { firstRan |= first.active; secondRan |= second.active; return !random.gameObject.active; }, 2));
			Assert.True(firstRan && secondRan);
		}
	}

	[Fact]
	public void SpawnTargetTakesItsTargetAwayWhenItsAnimationEnds()
	{
		StartBackend(0);
		ChallengeManager manager = StartChallenge("Challenge_Intro");
		AO_SpawnTarget spawn = manager.CurrentChallenge.GetComponentsInChildren<AO_SpawnTarget>(true)[0];
		// Transform enumerates its children, so a spawned target shows up as a child of the spawn
		// object.
		Assert.True(RunUntil(() => spawn.transform.Cast<Transform>().Any(), 20));
		Assert.True(RunUntil(() => !spawn.gameObject.active, 3));
		// A further frame runs before the check, so a removal made at the end of the frame that
		// switched the spawn off is counted.
		Host.Frame(0.02f);
		Assert.Empty(spawn.transform.Cast<Transform>());
	}
}
