using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on: stars, XP levels, points, body parts, star levels and unlocks.</summary>
public class RulesTests : EngineTest
{
	[Fact]
	public void StarsCountTheGoalsReachedAndTheProgressTowardTheNext()
	{
		Challenge challenge = null;
		// The component is created inside Host.Build, and the goals are set afterwards.
		Host.Build(() => challenge = new GameObject("Challenge").AddComponent<Challenge>());
		challenge.stars = new[] { 100, 200, 300, 400, 500 };
		// With goals 100..500, 99 is below the first goal and 900 passes all five.
		Assert.Equal(0, challenge.GetNumStarsFromPoints(99));
		Assert.Equal(1, challenge.GetNumStarsFromPoints(100));
		Assert.Equal(5, challenge.GetNumStarsFromPoints(900));
		// Progress runs between the goals on either side. 150 is halfway from 100 to 200, and 50
		// is halfway from 0 to 100.
		Assert.Equal(0.5f, challenge.GetNormalizedStarProgressFromScore(150));
		Assert.Equal(0.5f, challenge.GetNormalizedStarProgressFromScore(50));
		Assert.Equal(1f, challenge.GetNormalizedStarProgressFromScore(500));
		Assert.Equal(0, challenge.GetPointsGoalFromNumStars(0));
		// A star count past the five goals has no goal and gives 0.
		Assert.Equal(0, challenge.GetPointsGoalFromNumStars(6));

		challenge.SetHighScore(250);
		// A lower score does not replace the high score, so 250 stays and gives 2 stars.
		challenge.SetHighScore(120);
		Assert.Equal(2, challenge.GetHighScoreStars());
	}

	[Fact]
	public void XPLevelsFollowTheGoalsAndLevelUpsChangeTheWeapon()
	{
		// Player 4 is a known player, not a guest, so the guest level cap does not apply.
		StartBackend(4);
		LoadMainGame();
		SkillManager skills = SkillManager.instance;
		SMG smg = Find<SMG>();
		PuppetMaster.PuppetSkill before = skills.GetPuppetSkills();
		Assert.Equal(100, skills.GetXPGoalForLevel(1));
		// A level past the goal table has an unreachable goal.
		Assert.Equal(int.MaxValue, skills.GetXPGoalForLevel(99));
		Assert.Equal(0.5f, skills.GetNormalizedXPProgress(200));

		// AddXP returns true only when the XP crosses a level goal. 150 passes the 100 goal, and
		// the next 10 does not reach another.
		Assert.True(skills.AddXP(150));
		Assert.False(skills.AddXP(10));
		Assert.Equal(1, skills.Level);
		// Levelling up reduces the puppet's kick and keeps the clip at 40 at level 1.
		Assert.True(skills.GetPuppetSkills().linearKick.magnitude < before.linearKick.magnitude);
		Assert.Equal(40, smg.bulletsPerClip);

		// One large grant can jump several levels, here to level 9. That raises the clip to 45 and
		// unlocks the red dot but not the scope.
		Assert.True(skills.AddXP(5000));
		Assert.Equal(9, skills.Level);
		Assert.Equal(45, smg.bulletsPerClip);
		Assert.True(skills.GetReloadSpeed() > 0.9f);
		Assert.True(skills.CanToggleRedDot() && !skills.CanToggleScope());
	}

	[Fact]
	public void ASavedLevelFromWhoReachesTheWeapon()
	{
		// The saved data line starts with player 5, the same player the back end is started for.
		File.WriteAllText(dataFile, "5\t4600\tBullseye (Intro)|10\n");
		StartBackend(5);
		LoadMainGame();
		SMG smg = Find<SMG>();
		Assert.Equal(9, SkillManager.instance.Level);
		Assert.Equal(45, smg.bulletsPerClip);
		// The weapon and puppet hold the same objects the SkillManager hands out.
		Assert.Same(SkillManager.instance.GetAccuracy(), Get(smg, "curAccuracy"));
		Assert.Same(SkillManager.instance.GetPuppetSkills(), Get(Find<PuppetMaster>(), "curPuppetSkill"));
	}

	[Fact]
	public void AGuestIsCappedAtTheMaximumGuestLevel()
	{
		// Player 0 is a guest.
		StartBackend(0);
		LoadMainGame();
		SkillManager skills = SkillManager.instance;
		Assert.True(skills.AddXP(5000));
		Assert.Equal(skills.maxAnonLevel, skills.Level);
		// XP above the guest cap is cut to the goal of the top guest level, and further XP is
		// refused.
		Assert.Equal(skills.GetXPGoalForLevel(skills.maxAnonLevel), skills.XP);
		Assert.False(skills.AddXP(100));
		Assert.Equal(skills.GetXPGoalForLevel(skills.maxAnonLevel), skills.XP);
	}

	/// <summary>A target of the intro level, just popped up, with the challenge running.</summary>
	Target PoppedTarget()
	{
		StartBackend(0);
		ChallengeManager manager = StartChallenge("Challenge_Intro");
		// The challenge's sequence hangs below the challenge once it runs.
		Target target = manager.CurrentChallenge.GetComponentsInChildren<Target>(true)[0];
		// The target is activated so it can be hit.
		target.Activate(true);
		return target;
	}

	static void Shoot(Target target, Vector3 at)
	{
		Vector3 from = Camera.main.transform.position;
		RaycastHit hit;
		// The ray reaches 100 units and must hit the target's collider.
		Assert.True(Physics.Raycast(from, at - from, out hit, 100));
		target.TakeHitInfo(new HitInfo(hit, at - from, 10, 5));
	}

	[Fact]
	public void AQuickKillScoresItsPartWithTheBonusAndTheHUDCountsItUp()
	{
		Target target = PoppedTarget();
		Shoot(target, target.transform.position + new Vector3(0, 1, 0));
		// The body is worth 50; a kill within the perfect time adds 25%.
		Assert.Equal(62, PointsManager.instance.TotalPoints);
		Assert.True(target.IsDead);

		Host.Run(0.2f);
		// The hit icon shows after 0.2 s, and the HUD has counted up to 62 a second later.
		Assert.Contains(Host.Drawn, d => d.text == "target_icon");
		Host.Run(1);
		Assert.Contains(Host.Drawn, d => d.text == "62");
	}

	[Fact]
	public void ABreakAfterTheKillPaysThePointDifferencePlusAQuarterOfTheHead()
	{
		Target target = PoppedTarget();
		Shoot(target, target.transform.position + new Vector3(0, 1, 0));
		int afterKill = PointsManager.instance.TotalPoints;
		Shoot(target, target.transform.position + new Vector3(0, 1.8f, 0));
		// A head hit after the body kill adds the head's 100 minus the 50 already paid, plus 25.
		Assert.Equal(afterKill + 100 - 50 + 25, PointsManager.instance.TotalPoints);
	}

	[Fact]
	public void TheQuickKillBonusFallsToNoneOverTheBonusTime()
	{
		Target target = PoppedTarget();
		PointsManager points = PointsManager.instance;
		// Halfway between the perfect time and the bonus time: half of the 10% bonus.
		Host.Run(0.64f);
		points.AddPoints(target, Vector3.zero, 100, false);
		Assert.InRange(points.TotalPoints, 104, 106);
		// At 1.24 s the bonus is gone and 100 stays 100.
		Host.Run(0.6f);
		int before = points.TotalPoints;
		points.AddPoints(target, Vector3.zero, 100, false);
		Assert.Equal(before + 100, points.TotalPoints);
	}

	[Fact]
	public void FiveQuickHitsStartAChainThatBanksDoubleAndANegativeHitEndsIt()
	{
		Target target = PoppedTarget();
		// Waiting 1.2 s removes the quick-kill bonus, so hits count at face value.
		Host.Run(1.2f);
		PointsManager points = PointsManager.instance;
		for (int i = 0; i < 4; i++)
			points.AddPoints(target, Vector3.zero, 10, false);
		// The first four hits are paid at once.
		Assert.Equal(40, points.TotalPoints);
		points.AddPoints(target, Vector3.zero, 10, false);
		points.AddPoints(target, Vector3.zero, 10, false);
		// The chain holds its points until it ends.
		Assert.Equal(40, points.TotalPoints);
		Host.Run(2.2f);
		// 2.2 s without a hit ends the chain, which pays its two held hits doubled: 40 + 2 × 20 =
		// 80.
		Assert.Equal(80, points.TotalPoints);

		for (int i = 0; i < 6; i++)
			points.AddPoints(target, Vector3.zero, 10, false);
		points.AddPoints(target, Vector3.zero, -30, false);
		// In the new chain, the -30 hit ends it, giving 80 + 40 + 40 - 30 = 130.
		Assert.Equal(80 + 4 * 10 + 2 * 20 - 30, points.TotalPoints);
		points.AddPoints(target, Vector3.zero, -500, false);
		// The total never goes below 0.
		Assert.Equal(0, points.TotalPoints);
	}

	[Fact]
	public void StarLevelsRiseWithTheStarTotalUntilAGuestRunsOutOfUnlocks()
	{
		StartBackend(0);
		ChallengeManager manager = LoadMainGame();
		// AddStars returns true when the star total reaches a new star level. 2 stars do not, the
		// third does.
		Assert.False((bool)Call(manager, "AddStars", 2));
		Assert.True((bool)Call(manager, "AddStars", 1));
		Assert.True((bool)Call(manager, "AddStars", 10));
		// There is no star level at index 3.
		Assert.Equal(-1, (int)Call(manager, "GetStarLevel", 3));

		Set(manager, "curAnonUnlocksLeft", 0);
		// The field holds an Encrypted<int>, so the value is cast before reflection sets it.
		Set(manager, "curStarLevelIdx", (ProtectedVaribles.Encrypted<int>)0);
		// With no guest unlocks left, reaching a star level does not count.
		Assert.False((bool)Call(manager, "AddStars", 3));
	}

	[Fact]
	public void UnlockingNeedsTheStarLevelAndDependenciesAndBringsAutoUnlocksAlong()
	{
		StartBackend(0);
		ChallengeManager manager = LoadMainGame();
		Challenge intro = Challenge("Bullseye (Intro)"), moving = Challenge("Moving Targets");
		// Moving Targets needs 3 stars.
		Assert.False((bool)Call(manager, "CanUnlockChallenge", moving));
		Call(manager, "AddStars", 3);
		Assert.True((bool)Call(manager, "CanUnlockChallenge", moving));
		// These two challenges cannot be unlocked directly.
		Assert.False((bool)Call(manager, "CanUnlockChallenge", Challenge("Night Shift")));
		Assert.False((bool)Call(manager, "CanUnlockChallenge", Challenge("Supporter Special")));
		intro.unlocked = false;
		// Moving Targets also needs the intro to be unlocked.
		Assert.False((bool)Call(manager, "CanUnlockChallenge", moving));
		intro.unlocked = true;

		Set(manager, "prevChallenge", intro);
		Call(manager, "UnlockChallenge", moving);
		Assert.True(moving.unlocked);
		// Unlocking Moving Targets also unlocks Night Shift, but not Supporter Special.
		Assert.True(Challenge("Night Shift").unlocked);
		Assert.False(Challenge("Supporter Special").unlocked);
	}

	[Fact]
	public void TheNextChallengeIsAnUnlockedOneThatWasPlayedLeast()
	{
		StartBackend(0);
		ChallengeManager manager = LoadMainGame();
		foreach (string name in new[] { "Moving Targets", "Night Shift" })
			Challenge(name).unlocked = true;
		Dictionary<Challenge, int> played = (Dictionary<Challenge, int>)Get(manager, "playedChallenges");
		played[Challenge("Bullseye (Intro)")] = 2;
		played[Challenge("Moving Targets")] = 1;
		played[Challenge("Night Shift")] = 1;
		HashSet<string> picked = new HashSet<string>();
		// Twenty draws are expected to reach both least-played challenges. The intro, played
		// twice, is never picked.
		for (int i = 0; i < 20; i++)
			picked.Add(((Challenge)Call(manager, "FindNextChallenge")).challengeName);
		Assert.Equal(new HashSet<string> { "Moving Targets", "Night Shift" }, picked);
	}
}
