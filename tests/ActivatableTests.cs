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
}
