/*
 * Tests play the example's levels through the host. They load PreGame, MainGame or a challenge
 * level, press keys and click drawn buttons by their text. They then read public state, drawn GUI
 * items, the back end's recorded requests, and private fields through Get. Private fields are
 * written with Set to force a state, such as the next ChallengeManager state or an SMG clip count,
 * without playing up to it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The jobs as a player meets them, on the example's levels.</summary>
public class GameFlowTests : EngineTest
{
	[Fact]
	public void LoaderStreamsTheBundleReportsLoadEndAndPlayFadesIntoMainGame()
	{
		StartBackend(0);
		Host.LoadLevel("PreGame");
		// A button 400 wide marks the end of loading. The click below hits the screen's centre,
		// and the test relies on that button covering it.
		Assert.True(RunUntil(() => Host.Drawn.Any(d => d.kind == "Button" && d.rect.width == 400), 5));
		Assert.True(RunUntil(() => backend.Requests.Any(r => r.StartsWith("GameStat,LoadEnd,")), 1));

		Host.Click(Screen.width / 2, Screen.height / 2);
		Assert.True(RunUntil(() => Application.loadedLevelName == "MainGame", 3));
		Assert.Contains(backend.Requests, r => r.StartsWith("GameStat,GameEnter,"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ScreensMoveFromPreChallengeToTheSelectListAndBack()
	{
		StartBackend(0);
		ChallengeManager manager = LoadMainGame();
		Assert.True(Drawn("Bullseye (Intro)") && Drawn("Play"));
		Assert.Contains(Host.Drawn, d => d.kind == "Window");

		Click("Challenges");
		Host.Frame(0.02f);
		Assert.Equal(ChallengeManager.State.SelectChallenge, manager.CurrentState);
		// Unlocked challenges come first in the list.
		Assert.Equal("Bullseye (Intro)", Host.Drawn.First(d => d.kind == "Button").text);

		Click("Select");
		Host.Frame(0.02f);
		Assert.Equal(ChallengeManager.State.PreChallenge, manager.CurrentState);
		Click("Play");
		Host.Frame(0.02f);
		Assert.Equal(ChallengeManager.State.StartChallenge, manager.CurrentState);
	}

	[Fact]
	public void TheFirstAdvertIsAnyOfTheListAndAnEmptyListIsSkipped()
	{
		StartBackend(0);
		ChallengeManager manager = LoadMainGame();
		HashSet<string> firsts = new HashSet<string>();
		for (int i = 0; i < 40; i++)
		{
			// Setting curTexAdIndex to -1 and nextState to Advertisement forces a fresh first
			// advert on each pass. Two distinct names in 40 passes show that the first pick is not
			// fixed.
			Set(manager, "curTexAdIndex", -1);
			Set(manager, "nextState", ChallengeManager.State.Advertisement);
			Host.Frame(0.02f);
			firsts.Add(((Texture2D)Get(manager, "uiTexCurAdvert")).name);
		}
		Assert.Equal(2, firsts.Count);
		// With an empty advert list, the Advertisement state must be passed without any error
		// being logged.
		manager.uiTexAnonAdvert = new Texture2D[0];
		Set(manager, "nextState", ChallengeManager.State.Advertisement);
		Host.Frame(0.02f);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TabOpensTheSettingsOverAPausedGameAndBackCloses()
	{
		StartBackend(0);
		ChallengeManager manager = LoadMainGame();
		Press("tab");
		Assert.True(manager.Paused);
		// Pausing also drops the listener volume to 0, and Back below restores timeScale to 1.
		Assert.Equal(0, AudioListener.volume);
		Assert.True(Drawn("Settings"));

		Click("Back");
		Assert.False(manager.Paused);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void LockedMouseAxesFollowEitherSlider()
	{
		StartBackend(0);
		LoadMainGame();
		Press("tab");
		GUI.Drawn ySlider = Host.Drawn.Where(d => d.kind == "Slider").Last();
		// The last slider is the Y axis. A click a quarter of the way along it must set both axes
		// to the same value, between 20 and 30.
		Host.Click(ySlider.rect.x + ySlider.rect.width / 4, ySlider.rect.y + 5);
		Host.Frame(0.02f);
		Vector2 sensitivity = UserManager.instance.MouseSensitivity;
		Assert.Equal(sensitivity.x, sensitivity.y);
		Assert.InRange(sensitivity.y, 20, 30);

		// The label with an empty box is the toggle's text while it is off.
		Click("[ ] Invert Mouse (Y-axis)");
		Assert.True(UserManager.instance.InvertMouse);
	}

	[Fact]
	public void AChallengeRunsItsStagesPopsUpTargetsAndEndsAfterTheLastStage()
	{
		StartBackend(0);
		ChallengeManager manager = StartChallenge("Challenge_Moving");
		Assert.True(RunUntil(() => Find<Target>() != null && !Find<Target>().IsDead, 10));
		Assert.True(RunUntil(() => manager.CurrentState != ChallengeManager.State.Running, 60));
		Assert.Equal(ChallengeManager.State.PostChallenge, manager.CurrentState);
		Assert.Null(Find<ChallengeSequence>());
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void FireHitsAPoppedUpTargetAndEmptiesTheClip()
	{
		StartBackend(0);
		StartChallenge("Challenge_Intro");
		Assert.True(RunUntil(() => Find<Target>() != null && HelmetControl.instance.Ready(), 10));
		SMG smg = Find<SMG>();
		// A target that is a root object is hit as well.
		Target target = Find<Target>();
		// The parent setter keeps world position and rotation, so the detached target stays where
		// it was.
		target.transform.parent = null;
		Host.SetKey("mouse0", true);
		Assert.True(RunUntil(() => target.IsDead && PointsManager.instance.TotalPoints > 0, 2));
		Host.SetKey("mouse0", false);
		Host.Frame(0.02f);

		// bulletsLeft is held as Encrypted<int> and is cast to int to read it. A full clip holds
		// 40, as the reload test shows, so 0 to 39 means at least one shot was fired.
		Assert.InRange((int)(ProtectedVaribles.Encrypted<int>)Get(smg, "bulletsLeft"), 0, 39);
		Assert.True(smg.casingParticleEffect.GetComponent<ParticleEmitter>().emitted > 0);
		Assert.True(Logged("score: "));
	}

	[Fact]
	public void AnEmptyClipClicksAndReloadsAndRReloadsAPartClip()
	{
		StartBackend(0);
		StartChallenge("Challenge_Intro");
		SMG smg = Find<SMG>();
		// The value must be cast to Encrypted<int> to be stored in the field. An empty clip makes
		// the next trigger press start a reload rather than fire.
		Set(smg, "bulletsLeft", (ProtectedVaribles.Encrypted<int>)0);
		Press("mouse0");
		Assert.True((bool)Get(smg, "reloading"));
		Assert.True(RunUntil(() => (int)(ProtectedVaribles.Encrypted<int>)Get(smg, "bulletsLeft") == 40, 4));

		Set(smg, "bulletsLeft", (ProtectedVaribles.Encrypted<int>)30);
		Press("r");
		Assert.True((bool)Get(smg, "reloading"));
		Assert.True(RunUntil(() => (int)(ProtectedVaribles.Encrypted<int>)Get(smg, "bulletsLeft") == 40, 4));
	}

	[Fact]
	public void ResultsAwardXPFromStarsAndScoreAndRaiseTheLevel()
	{
		StartBackend(0);
		ChallengeManager manager = StartChallenge("Challenge_Intro");
		// Without a level-up sting the rest of the results still play.
		Set(manager, "audioLevelUp", null);
		// 200 points: four stars (250 XP, no progress toward the fifth) plus 2% of the score.
		PointsManager.instance.AddPoints(Find<Target>(), Vector3.zero, 200, true);
		Assert.True(RunUntil(() => manager.CurrentState == ChallengeManager.State.PostChallenge, 60));
		Host.Frame(0.02f);

		// Worked: 2% of 200 is 4, and 250 + 4 = 254, which is still level 1.
		Assert.Equal(254, SkillManager.instance.XP);
		Assert.Equal(1, SkillManager.instance.Level);
		Assert.True(Drawn("XP earned: 254"));
		// The button waits for the voice lines; four stars reach the first star level, so an unlock is offered.
		Assert.True(RunUntil(() => Host.Drawn.Any(d => d.kind == "Button" && d.text == "Unlock New Challenge"), 10));
	}

	[Fact]
	public void AttachmentKeysEquipAndTheRightButtonAimsThroughTheSight()
	{
		StartBackend(0);
		StartChallenge("Challenge_Intro");
		PuppetMaster puppet = Find<PuppetMaster>();
		Camera camera = Find<Camera>();
		Host.Run(1);

		// Holding the right button for two seconds narrows the field of view to about 45; letting
		// go returns it to about 60.
		Host.SetKey("mouse1", true);
		Host.Run(2);
		Assert.InRange(camera.fov, 44, 46);
		Host.SetKey("mouse1", false);
		Host.Run(2);
		Assert.InRange(camera.fov, 59, 61);

		// With no XP earned yet, the first press leaves the silencer off; after 300 XP the same
		// key equips it.
		Press("1");
		Assert.False(puppet.Silencer.active);
		SkillManager.instance.AddXP(300);
		Press("1");
		Host.Run(1);
		Assert.True(puppet.Silencer.active);
		Assert.Equal(PuppetMaster.MuzzleConfiguration.confSilencer, puppet.MuzzleConf);
	}

	[Fact]
	public void AShotKicksTheWristATurnSwaysItAndBothSettleBack()
	{
		StartBackend(0);
		StartChallenge("Challenge_Intro");
		PuppetMaster puppet = Find<PuppetMaster>();
		Assert.True(RunUntil(() => HelmetControl.instance.Ready(), 5));
		Press("mouse0");
		// Both spring offsets must be away from zero straight after the shot's frame.
		Assert.True(((Vector3)Get(puppet, "pNow")).magnitude > 0.001f);
		Assert.True(((Vector3)Get(puppet, "rNow")).magnitude > 0.1f);
		// The animation would write the wrist's pose each frame; the spring's whole offset goes on top of it.
		Vector3 pose = puppet.wrist.localPosition;
		Host.Frame(0.02f);
		Assert.True((puppet.wrist.localPosition - pose - (Vector3)Get(puppet, "pNow")).magnitude < 1e-5f);
		// The look animation would turn the probe with the view; no pose is computed here, so the test turns it.
		puppet.probe.rotation = Quaternion.AngleAxis(10, Vector3.up);
		Host.Frame(0.02f);
		// Only the y part of the sway quaternion is checked, because the turn was about the up
		// axis.
		float sway = ((Quaternion)Get(puppet, "sway")).y;
		Assert.True(sway > 0.05f);

		Host.Run(3);
		Assert.True(((Vector3)Get(puppet, "pNow")).magnitude < 0.0005f);
		Assert.True(((Vector3)Get(puppet, "rNow")).magnitude < 0.05f);
		// After three seconds, both offsets and the sway must have settled, the sway to at most a
		// tenth of its peak and not past zero.
		Assert.InRange(((Quaternion)Get(puppet, "sway")).y, 0, sway / 10);
	}

	[Fact]
	public void TheMouseTurnsTheLookWithoutOpeningTheSettings()
	{
		StartBackend(0);
		StartChallenge("Challenge_Intro");
		Animation look = Find<PuppetMaster>().animation;
		// The look is measured as right_look's normalized time minus left_look's. One frame of
		// Mouse X at 2 must raise it by more than 0.05.
		float before = look["right_look"].normalizedTime - look["left_look"].normalizedTime;
		Host.SetAxis("Mouse X", 2);
		Host.Frame(0.02f);
		Host.SetAxis("Mouse X", 0);
		Assert.True(look["right_look"].normalizedTime - look["left_look"].normalizedTime - before > 0.05f);
	}

	[Fact]
	public void AChallengeLevelOnItsOwnLoadsMainGameAndStartsItsChallenge()
	{
		StartBackend(0);
		Host.LoadLevel("Challenge_Night");
		// ChallengeManager.instance is tested as a bool first, because the manager only exists
		// once MainGame has been loaded.
		Assert.True(RunUntil(() => ChallengeManager.instance && ChallengeManager.instance.CurrentState == ChallengeManager.State.StartChallenge, 5));
		Assert.Equal("Night Shift", ChallengeManager.instance.CurrentChallenge.challengeName);
		Assert.Equal(10, GameState.currentState.rounds);
		Assert.Equal(PuppetMaster.LightConfiguration.Night, Find<PuppetMaster>().LightConf);
	}
}
