// The levels the engine would load from its scenes, built in code with blank placeholder art:
// named textures, sound clips with a length, animation clips with the events the scripts name,
// and every object and value the scripts look up.
using System;
using System.Reflection;
using UnityEngine;

public static class Levels
{
	/// <summary>
	/// Read when a level is built rather than when it is registered, so it has to be set before the
	/// first level loads, as Program does.
	/// </summary>
	public static string BaseUrl = "";
	public static string SecretKey = "target-range";

	public static void Register()
	{
		Host.RegisterLevel("PreGame", PreGameLevel);
		Host.RegisterLevel("MainGame", MainGameLevel);
		// The second argument is the stage count: Challenge_Moving gets Stage1 and Stage2, the
		// others only Stage1.
		Host.RegisterLevel("Challenge_Intro", () => ChallengeLevel("Challenge_Intro", 1));
		Host.RegisterLevel("Challenge_Moving", () => ChallengeLevel("Challenge_Moving", 2));
		Host.RegisterLevel("Challenge_Night", () => ChallengeLevel("Challenge_Night", 1));
		Host.RegisterLevel("Challenge_Premium", () => ChallengeLevel("Challenge_Premium", 1));
	}

	// Helpers for the repeated shapes

	static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		// Set after parenting, so x, y and z are relative to the parent; without one they are
		// world coordinates.
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	static Texture2D Tex(string name, int width = 64, int height = 64)
	{
		return new Texture2D(width, height) { name = name };
	}

	/// <summary>
	/// Names run from name0 to name(count-1), so Texs("level_on_", 17) gives level_on_0 to
	/// level_on_16.
	/// </summary>
	static Texture2D[] Texs(string name, int count)
	{
		Texture2D[] textures = new Texture2D[count];
		for (int i = 0; i < count; i++)
			textures[i] = Tex(name + i);
		return textures;
	}

	/// <summary>
	/// Every event sits at time 0, so each named function fires as the clip starts.
	/// </summary>
	static AnimationClip Clip(string name, float length, params string[] eventsAtStart)
	{
		AnimationClip clip = new AnimationClip { name = name, length = length };
		foreach (string function in eventsAtStart)
			clip.AddEvent(new AnimationEvent { time = 0, functionName = function });
		return clip;
	}

	static AudioEvent Sound(string name, GameObject parent, float length = 0.5f)
	{
		// A null parent makes the sound a Host prefab instead of a child object.
		GameObject go = parent == null ? Host.Prefab(name) : Make(name, parent);
		AudioEvent audioEvent = go.AddComponent<AudioEvent>();
		// Two clips picked at random, so PlayClipAtPosition has something to play too.
		audioEvent.directSoundClips = new[] { new AudioClip { name = name + "_a", length = length }, new AudioClip { name = name + "_b", length = length } };
		audioEvent.randomAudioClip = true;
		return audioEvent;
	}

	/// <summary>Sets every AudioEvent field left empty: prefabs where the name says so, else sounds below the object.</summary>
	static void FillSounds(Component component)
	{
		// Only public instance fields are seen; private or static AudioEvent fields stay as they
		// are.
		foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// Fields whose name contains Prefab become Host prefabs; all others become children of
			// the component's object.
			GameObject parent = f.Name.Contains("Prefab") ? null : component.gameObject;
			if (f.FieldType == typeof(AudioEvent) && f.GetValue(component) == null)
				f.SetValue(component, Sound(f.Name, parent));
			if (f.FieldType == typeof(AudioEvent[]))
			{
				AudioEvent[] sounds = (AudioEvent[])f.GetValue(component);
				// An empty array gets four sounds, named field0 to field3. A preset length, such
				// as the 17 given to audioSaraLevelPrefabs, is kept, and only its null slots are
				// filled.
				if (sounds.Length == 0)
					sounds = new AudioEvent[4];
				for (int i = 0; i < sounds.Length; i++)
					sounds[i] = sounds[i] ?? Sound(f.Name + i, parent);
				// Needed when a new array was made; for an existing one it writes back the same
				// array.
				f.SetValue(component, sounds);
			}
		}
	}

	static GameObject Emitter(string name, GameObject parent)
	{
		GameObject go = Make(name, parent);
		// Emit finds the ParticleEmitter below on this same object, because
		// GetComponentsInChildren includes the object itself.
		go.AddComponent<CombinedParticleEmitters>();
		go.AddComponent<ParticleEmitter>();
		return go;
	}

	static BoxCollider Box(string name, GameObject parent, Vector3 center, Vector3 size)
	{
		BoxCollider box = Make(name, parent).AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
		return box;
	}

	/// <summary>A pop-up target: a full-mesh collider and head and body colliders, each on its own child.</summary>
	static Target MakeTarget(GameObject parent)
	{
		// A null parent makes the target a Host prefab rather than part of the scene.
		GameObject go = parent == null ? Host.Prefab("Target") : Make("Target", parent);
		Target target = go.AddComponent<Target>();
		target.startHealth = 100;
		// The full mesh spans y 0 to 2. The body spans 0 to 1.6 and the head 1.6 to 2.0, so
		// together they fill it.
		target.fullMeshCollider = Box("FullMesh", go, new Vector3(0, 1, 0), new Vector3(1, 2, 0.2f));
		// bodyParts, bpDamage, bpShotsToDestroy and bpPoints are parallel: index 0 is Head (100
		// points) and index 1 is Body (50 points).
		target.bodyParts = new Collider[] {
			Box("Head", go, new Vector3(0, 1.8f, 0), new Vector3(0.4f, 0.4f, 0.2f)),
			Box("Body", go, new Vector3(0, 0.8f, 0), new Vector3(1, 1.6f, 0.2f)),
		};
		target.bpDamage = new[] { 100, 100 };
		target.bpShotsToDestroy = new[] { 1, 1 };
		target.bpPoints = new[] { 100, 50 };
		target.soundMovePrefab = Sound("TargetMove", null, 1);
		go.AddComponent<Animation>().clip = Clip("target_fall", 0.5f);
		return target;
	}

	static void MoveTarget(string name, GameObject parent, float x)
	{
		AO_MoveTarget move = Make(name, parent, x, -1, 10).AddComponent<AO_MoveTarget>();
		move.animationSequence = new[] {
			Clip("pop_up", 0.5f, "AnimEventPopUp"),
			Clip("move", 3, "AnimEventMove"),
			Clip("pop_down", 0.5f, "AnimEventMoveStop", "AnimEventPopDown"),
		};
		// The target is a child of the mover, so it follows the mover's transform.
		MakeTarget(move.gameObject);
	}

	// The levels

	static void PreGameLevel()
	{
		GameObject camera = Make("Camera");
		// Tagged MainCamera so that Camera.main finds it.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();

		GameObject go = Make("PreGame");
		PreGame preGame = go.AddComponent<PreGame>();
		preGame.guiSkin = new GUISkin();
		preGame.texBeta = Tex("beta", 256, 64);
		preGame.progressbarForeground = Tex("progress_fg");
		preGame.progressbarBackground = Tex("progress_bg");
		preGame.soundOn = Tex("sound_on");
		preGame.soundOff = Tex("sound_off");
		preGame.fulscreenOn = Tex("fullscreen_on", 128, 128);
		preGame.fulscreenOff = Tex("fullscreen_off", 128, 128);
		preGame.fadeTexture = Tex("fade");
		go.AddComponent<StreamAdditiveSceneManager>();
		go.AddComponent<CheatDetector>();
		UserManagerOn(go);
	}

	/// <summary>
	/// Copies BaseUrl and SecretKey at call time; changing them later does not reach this manager.
	/// </summary>
	static UserManager UserManagerOn(GameObject go)
	{
		UserManager userManager = go.AddComponent<UserManager>();
		userManager.sBaseUrl = BaseUrl;
		userManager.sSecretKey = SecretKey;
		userManager.console = Host.Prefab("Console");
		userManager.console.AddComponent<GUIConsole>();
		return userManager;
	}

	static void MainGameLevel()
	{
		GameObject camera = Make("Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		camera.AddComponent<Shake>();
		camera.AddComponent<ToggleBlurEffect>();

		GameObject lights = Make("MainLights");
		lights.AddComponent<Light>();
		lights.AddComponent<LightControl>();
		GameObject flashlight = Make("Flashlight");
		flashlight.AddComponent<Light>();
		flashlight.AddComponent<LightControl>().Night = true;

		Player();
		ChallengeManagerObject(lights);

		PointsManager points = Make("PointsManager").AddComponent<PointsManager>();
		FillSounds(points);
		points.texTarget = Tex("target_icon", 32, 32);
		points.texChainTarget = Tex("chain_target_icon", 32, 32);
		points.texAfterKill = Tex("after_kill", 32, 32);

		SkillManager skills = Make("SkillManager").AddComponent<SkillManager>();
		// Rank i needs xpLevels[i]. The gaps grow by 100 a step (100, 200, ... 1600), so the 17
		// ranks end at 13600.
		skills.xpLevels = new[] { 0, 100, 300, 600, 1000, 1500, 2100, 2800, 3600, 4500, 5500, 6600, 7800, 9100, 10500, 12000, 13600 };
		// Sized from xpLevels so that every rank has a title and a description.
		skills.xpLevelTitle = new string[skills.xpLevels.Length];
		skills.xpLevelDescription = new string[skills.xpLevels.Length];
		for (int i = 0; i < skills.xpLevels.Length; i++)
		{
			skills.xpLevelTitle[i] = "Rank " + i;
			skills.xpLevelDescription[i] = "Skill step " + i;
		}

		ImpactEffectManager impacts = Make("ImpactEffectManager").AddComponent<ImpactEffectManager>();
		impacts.defaultParticleEmitter = Emitter("Sparks", impacts.gameObject).GetComponent<CombinedParticleEmitters>();
		impacts.defaultAudioEvent = Sound("Impact", impacts.gameObject);
		FillSounds(Make("OneShotSoundManager").AddComponent<OneShotSoundManager>());
		Make("LevelConfigManager").AddComponent<LevelConfigManager>();
		Make("CheatDetector").AddComponent<CheatDetector>();

		GameObject audioObjects = Make("AudioObjects");
		AudioEvent ambience = Sound("Ambience", audioObjects, 10);
		ambience.loop = true;
		ambience.playOnAwake = true;
		ambience.fadeInTime = 2;
		ambience.fadeOutTime = 2;
		AudioPlayDelay birds = Make("Birds", audioObjects).AddComponent<AudioPlayDelay>();
		birds.A_AudioPrefab = Sound("Bird", null);
		birds.loop = true;

		// Elevators 1 and 2. Challenge levels list only ID 1, so elevator 2 goes to their
		// defaultFloor.
		for (int id = 1; id <= 2; id++)
		{
			// x = id * 3 - 6 puts elevator 1 at -3 and elevator 2 at 0.
			LevelConfig_Elevator elevator = Make("Elevator" + id, null, id * 3 - 6, 0, 12).AddComponent<LevelConfig_Elevator>();
			elevator.ElevatorID = id;
			elevator.floorStopPrefab = Sound("FloorStop", null);
		}
	}

	static void Player()
	{
		GameObject player = Make("Player");
		player.tag = "Player";
		Animation animation = player.AddComponent<Animation>();
		// Each clip is registered under its own name, which is the name it is played by.
		foreach (string name in new[] { "look_to_aim", "left_look", "right_look", "up_look", "down_look", "left_aim", "right_aim",
			"up_aim", "down_aim", "left_scope", "right_scope", "up_scope", "down_scope", "hands_down", "hands_down_Idle" })
			animation.AddClip(Clip(name, 1), name);
		animation.AddClip(Clip("equip", 2), "equip");
		foreach (string name in new[] { "reload_full", "reload_empty", "reload_empty_scope", "reload_reuse" })
			animation.AddClip(Clip(name, 2.5f), name);

		PuppetMaster puppet = player.AddComponent<PuppetMaster>();
		FillSounds(puppet);
		// FillSounds has already made A_BreathPrefab (its name contains Prefab), so it is not null
		// here. Keep FillSounds ahead of these lines.
		puppet.A_BreathPrefab.loop = true;
		puppet.A_BreathPrefab.playOnAwake = true;
		puppet.A_BreathPrefab.usePublicVolume = true;
		// Shoulder to Elbow to Hand is two 0.3 bones that reach up to 0.6. The grip is about 0.47
		// from the shoulder, inside that reach.
		GameObject arm = Make("Shoulder", player, 0.2f, -0.2f, 0);
		GameObject elbow = Make("Elbow", arm, 0, 0, 0.3f);
		puppet.from = arm.transform;
		puppet.to = Make("Hand", elbow, 0, 0, 0.3f).transform;
		puppet.target = Make("Grip", player, 0.1f, -0.1f, 0.45f).transform;
		puppet.probe = player.transform;
		puppet.wrist = Make("Wrist", player).transform;
		puppet.hand = puppet.to.gameObject;
		puppet.gun = Make("Gun", player, 0, -0.1f, 0.4f);
		puppet.magazine = Make("Magazine", puppet.gun);
		puppet.physmag = Host.Prefab("PhysMag");
		puppet.physmag.AddComponent<Rigidbody>();
		puppet.physmag.AddComponent<DelayedDestroy>();
		puppet.muzzle = Emitter("Muzzle", puppet.gun);
		Make("Flash", puppet.muzzle).AddComponent<Light>();
		puppet.muzzleSilencer = Emitter("MuzzleSilencer", puppet.gun);
		Make("Flash", puppet.muzzleSilencer).AddComponent<Light>();
		// Each string must name a public PuppetMaster field; otherwise GetField returns null and
		// SetValue throws.
		foreach (string part in new[] { "EffectiveRange", "RedDot", "Silencer", "Buttstock", "IronSightBackUp", "IronSightBackDown", "IronSightFrontUp", "IronSightFrontDown" })
			typeof(PuppetMaster).GetField(part).SetValue(puppet, Make(part, puppet.gun));

		SMG smg = player.AddComponent<SMG>();
		FillSounds(smg);
		smg.HUDColor = Color.white;
		smg.crosshairTextureUp = Tex("crosshair_up", 8, 16);
		smg.crosshairTextureDown = Tex("crosshair_down", 8, 16);
		smg.crosshairTextureLeft = Tex("crosshair_left", 16, 8);
		smg.crosshairTextureRight = Tex("crosshair_right", 16, 8);
		smg.casingParticleEffect = Emitter("CasingEffect", puppet.gun);
		smg.casingBone = Make("CasingBone", puppet.gun);
		smg.casingPrefab = Host.Prefab("Casing");
		smg.casingPrefab.AddComponent<Rigidbody>();
		smg.casingPrefab.AddComponent<DelayedDestroy>();

		GameObject helmet = Make("Helmet", player);
		// HelmetControl plays this clip in Start, and its Ready stays false while the clip runs.
		helmet.AddComponent<Animation>().clip = Clip("helmet_on", 1);
		helmet.AddComponent<HelmetControl>();
	}

	static void ChallengeManagerObject(GameObject lights)
	{
		GameObject go = Make("ChallengeManager");
		ChallengeManager manager = go.AddComponent<ChallengeManager>();
		manager.baseXpPerStar = new[] { 100, 150, 200, 250, 300 };
		manager.starLevels = new[] { 3, 6, 10 };
		manager.guiSkin = new GUISkin();
		manager.guiSettingsSkin = new GUISkin();
		manager.mainGameLights = lights;
		manager.uiTexStarBase = Tex("star_base", 48, 48);
		manager.uiTexStarScore = Tex("star_score", 48, 48);
		manager.uiTexStarBestScore = Tex("star_best", 48, 48);
		manager.uiTexAccumulatedStars = Tex("stars_accumulated", 32, 32);
		// 17 entries, as many as SkillManager.xpLevels has.
		manager.uiTexLevelOn = Texs("level_on_", 17);
		manager.uiTexLevelOff = Texs("level_off_", 17);
		manager.uiTexMiniStars = Texs("mini_stars_", 7);
		manager.uiTexAnonAdvert = Texs("guest_advert_", 2);
		manager.uiTexRegAdvert = Texs("registered_advert_", 2);
		manager.texCursor = Tex("cursor", 16, 16);
		// Given a length before FillSounds, so 17 slots are filled instead of the default 4.
		manager.audioSaraLevelPrefabs = new AudioEvent[17];
		// Must run before the loops below, which read every entry.
		FillSounds(manager);
		// The voice lines the results screen waits on play once instantiated.
		foreach (AudioEvent voice in manager.audioSaraPerformancePrefabs)
			voice.playOnAwake = true;
		foreach (AudioEvent voice in manager.audioSaraLevelPrefabs)
			voice.playOnAwake = true;
		manager.userManagerPrefab = UserManagerOn(Host.Prefab("UserManager"));

		// Each levelName must match a level registered in Register.
		Challenge intro = AddChallenge(go, "Bullseye (Intro)", "Challenge_Intro", 0);
		intro.unlocked = true;
		Challenge moving = AddChallenge(go, "Moving Targets", "Challenge_Moving", 0);
		moving.challengeDependencies = new[] { intro };
		AddChallenge(go, "Night Shift", "Challenge_Night", 0).autoUnlock = true;
		Challenge premium = AddChallenge(go, "Supporter Special", "Challenge_Premium", 0);
		premium.premium = true;
	}

	static Challenge AddChallenge(GameObject parent, string name, string levelName, int starLevelIdx)
	{
		Challenge challenge = Make(name, parent).AddComponent<Challenge>();
		challenge.challengeName = name;
		challenge.description = "Shoot the targets as they pop up: " + name + ".";
		challenge.levelName = levelName;
		challenge.starLevelIdx = starLevelIdx;
		challenge.stars = new[] { 50, 100, 150, 200, 250 };
		// Keyed on the level name, so only the night level turns the flashlight on.
		challenge.flashlightEnabled = levelName == "Challenge_Night";
		return challenge;
	}

	/// <summary>A challenge level: its configuration (a set piece, elevator 1 to floor 2) and a sequence of stages.</summary>
	static void ChallengeLevel(string name, int stages)
	{
		GameObject configObject = Make("LevelConfiguration_" + name);
		LevelConfiguration config = configObject.AddComponent<LevelConfiguration>();
		config.defaultFloor = 0;
		// Parallel to elevatorsMoveToFloor: elevator 1 goes to floor 2, and an unlisted elevator
		// goes to defaultFloor 0.
		config.elevatorIDs = new[] { 1 };
		config.elevatorsMoveToFloor = new[] { 2 };
		LevelConfig_SimpleAnimation setPiece = Make("SetPiece", configObject).AddComponent<LevelConfig_SimpleAnimation>();
		setPiece.activateAnim = Clip("set_piece_in", 0.5f);
		setPiece.deactivateAnim = Clip("set_piece_out", 0.5f);

		GameObject sequence = Make("ChallengeSequence_" + name);
		sequence.AddComponent<ChallengeSequence>();

		GameObject stage = Make("Stage1", sequence);
		stage.AddComponent<AO_Stage>().levelConfiguration = config;
		GameObject targets = Make("Targets", stage);
		targets.AddComponent<AO_Sequence>();
		MoveTarget("MoveTarget1", targets, 0);
		MoveTarget("MoveTarget2", targets, 0);
		GameObject group = Make("Group", stage);
		group.AddComponent<AO_Group>();
		AO_SpawnTarget spawn = Make("SpawnTarget", group, 4, -1, 10).AddComponent<AO_SpawnTarget>();
		spawn.animationSequence = new[] { Clip("rise", 0.5f), Clip("stand", 1.5f), Clip("sink", 0.5f) };
		// With a null parent the target is a Host prefab rather than part of the stage.
		spawn.spawnTargetPrefab = MakeTarget(null);
		AudioEvent voice = Sound("Voice", null, 1);
		voice.playOnAwake = true;
		Make("Voice", group).AddComponent<AO_PlayAudioEvent>().audioEventPrefab = voice;
		GameObject random = Make("Random", stage);
		random.AddComponent<AO_RandomSequence>().numRandomChildren = 1;
		MoveTarget("RandomTarget1", random, 0);
		MoveTarget("RandomTarget2", random, 0);

		// Starts at 2 because Stage1 is built above; with stages = 1 the loop does not run.
		for (int i = 2; i <= stages; i++)
		{
			GameObject next = Make("Stage" + i, sequence);
			next.AddComponent<AO_Stage>().levelConfiguration = config;
			MoveTarget("MoveTarget", next, 0);
		}
	}
}
