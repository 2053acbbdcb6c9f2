/*
 * Each test starts the back end with a user id, loads the main game, and then checks what
 * UserManager, SkillManager and the challenges took from the back end's answer, or which request
 * strings the back end recorded. Id 0 plays as a guest: the rank stays Anonymous and nothing is
 * written to the data file. RunUntil is asserted true wherever a value is only expected to arrive
 * after some frames have passed.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The player's account: UserManager talking to the back end stand-in.</summary>
public class AccountTests : EngineTest
{
	[Fact]
	public void AGuestIsAnonymousOnlineAndStartsAtTheIntro()
	{
		StartBackend(0);
		ChallengeManager manager = LoadMainGame();
		Assert.Equal(UserManager.UserRankType.Anonymous, UserManager.instance.UserRank);
		Assert.Equal("Bullseye (Intro)", manager.CurrentChallenge.challengeName);
		Assert.Contains("Who", backend.Requests);
		Assert.Contains("GameStat,LoadBegin", backend.Requests);
		Assert.False(Logged("Running offline..."));
	}

	[Fact]
	public void ARegisteredPlayerGetsXPBestScoresAndUnlocksFromWho()
	{
		// The row is tab separated: id 7, then 350 XP, then name|high score pairs. The 350 XP
		// comes back as level 2, and Night Shift, absent from the row, stays locked.
		File.WriteAllText(dataFile, "7\t350\tMoving Targets|120\tBullseye (Intro)|90\n");
		StartBackend(7);
		LoadMainGame();
		Assert.True(RunUntil(() => SkillManager.instance.XP == 350, 1));
		Assert.Equal(UserManager.UserRankType.Registered, UserManager.instance.UserRank);
		Assert.Equal(2, SkillManager.instance.Level);
		Assert.Equal(120, UserManager.instance.GetChallengeHighScore("Moving Targets"));
		Assert.True(Challenge("Moving Targets").unlocked);
		Assert.Equal(120, Challenge("Moving Targets").HighScore);
		Assert.False(Challenge("Night Shift").unlocked);
	}

	[Fact]
	public void AnUnreachableBackEndLeavesTheGameOffline()
	{
		StartBackend(0);
		// The back end is disposed before the game loads, so no Who is answered and the game logs
		// that it runs offline.
		backend.Dispose();
		backend = null;
		LoadMainGame();
		Assert.True(Logged("Running offline..."));
		Assert.Equal(UserManager.UserRankType.Anonymous, UserManager.instance.UserRank);
	}

	[Fact]
	public void SavedResultsAndUnlocksComeBackWithTheNextWho()
	{
		StartBackend(5);
		LoadMainGame();
		UserManager.instance.ReportChallenge("Bullseye (Intro)", 140, 2, 0, 180, new System.Collections.Generic.List<string> { "Moving Targets" });
		// Waiting for the ChalEnded request means the result reached the back end before it is
		// disposed below.
		Assert.True(RunUntil(() => backend.Requests.Any(r => r.StartsWith("ChalEnded,")), 1));
		backend.Dispose();

		// Host.Reset and Levels.Register rebuild the engine, so the second load can only get the
		// score and the unlock from the saved data.
		Host.Reset();
		Levels.Register();
		StartBackend(5);
		LoadMainGame();
		Assert.Equal(140, Challenge("Bullseye (Intro)").HighScore);
		Assert.True(Challenge("Moving Targets").unlocked);
		// Moving Targets was unlocked but never played, so it comes back unlocked with a high
		// score of 0.
		Assert.Equal(0, Challenge("Moving Targets").HighScore);
	}

	[Fact]
	public void AGuestsResultIsOnlyAGameStat()
	{
		StartBackend(0);
		LoadMainGame();
		UserManager.instance.ReportChallenge("Bullseye (Intro)", 140, 2, 0, 180);
		Assert.True(RunUntil(() => backend.Requests.Any(r => r.StartsWith("GameStat,ChalEnded,")), 1));
		Assert.False(File.Exists(dataFile) && File.ReadAllText(dataFile).Length > 0);
	}

	[Fact]
	public void PaidRanksGetPremiumChallengesUnlocked()
	{
		StartBackend(9);
		// Rank 2 comes back as Frontliner, which is what unlocks the premium challenge.
		backend.SetRank(2);
		LoadMainGame();
		Assert.Equal(UserManager.UserRankType.Frontliner, UserManager.instance.UserRank);
		Assert.True(RunUntil(() => Challenge("Supporter Special").unlocked, 1));
	}

	[Fact]
	public void MMutesAndAltReturnTogglesFullScreen()
	{
		StartBackend(0);
		LoadMainGame();
		Press("m");
		Assert.True(UserManager.instance.AudioMuted);
		Assert.Equal(0, AudioListener.volume);

		Host.SetKey("left alt", true);
		Press("return");
		Host.SetKey("left alt", false);
		Assert.True(Screen.fullScreen);
		Assert.True(RunUntil(() => backend.Requests.Contains("GameStat,FullscreenAfter"), 1));
	}
}
