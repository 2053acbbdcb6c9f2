/*
 * Runs the challenge loop: it collects the Challenge components under this object, picks one,
 * loads its level additively, polls it until it finishes, turns the score into stars and XP,
 * unlocks further challenges, and draws every menu screen with immediate-mode GUI. ChangeState
 * only records nextState. Update applies that pending state through UpdateState while time is not
 * frozen, and UpdateState swaps the OnGUI_DrawTop and OnGUI_DrawBottom delegates that OnGUI calls
 * each frame. The Encrypted progress fields are written by CompleteChallenge and AddStars, read by
 * the post-challenge screen, and reported by the Continue button or UnlockChallenge, so a round
 * must pass through them in that order. The Tab settings overlay sets timeScale to zero, which
 * stalls the state machine and replaces the normal screens.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using ProtectedVaribles;


/// <summary>
/// Scene-level manager that the rest of the game reaches through the static instance accessor. Its
/// challenges are the Challenge components found on its children in Awake.
/// </summary>
public class ChallengeManager : MonoBehaviour {
	/// <summary>
	/// OnBeginChallenge is raised at the end of LoadChallenge, after the player has been equipped.
	/// OnEndChallenge is raised when PostChallenge is entered, before the round is scored.
	/// </summary>
	public delegate void ChallengeHandler ();
	public event ChallengeHandler OnBeginChallenge;
	public event ChallengeHandler OnEndChallenge;
	
	/// <summary>
	/// None is both the starting state and the "nothing pending" value of nextState, so
	/// ChangeState(State.None) can never be applied.
	/// </summary>
	public enum State {
		None,
		PreChallenge,
		StartChallenge,
		Running,
		PostChallenge,
		SelectChallenge,
		UnlockChallenge,
		Advertisement
	}
	
	// xp's given per amount of stars
	public int[] baseXpPerStar = new int[5];
	/// <summary>
	/// Total-star thresholds that AddStars scans from left to right, so they must be ascending.
	/// curStarLevelIdx counts how many of them have been reached.
	/// </summary>
	public int[] starLevels;
	public int preChallengeCountdown = 10; // seconds
	/// <summary>
	/// After StartChallenge is entered, Update waits more than startCountdown + 1 seconds (4 with
	/// the default of 3) and also needs the level config to be Activated before switching to
	/// Running.
	/// </summary>
	public int startCountdown = 3; // seconds
	/// <summary>
	/// Window in seconds in which a second click on the same list entry counts as a double-click
	/// that selects or unlocks it.
	/// </summary>
	public float doubleClickTime = 0.35f;
	public UserManager userManagerPrefab;
	public GUISkin guiSkin;
	public GUISkin guiSettingsSkin;
	/// <summary>
	/// Running average of frame time over the first 1000 Running frames. frameCounter is only ever
	/// incremented, so the FPS report goes out once per manager lifetime.
	/// </summary>
	private float frameTime;
	private int frameCounter;
	/// <summary>
	/// Deactivated once a challenge level has loaded and reactivated when PostChallenge is entered.
	/// </summary>
	public GameObject mainGameLights;
	
	// UI textures
	public Texture2D uiTexStarBase;
	public Texture2D uiTexStarScore;
	public Texture2D uiTexStarBestScore;
	public Texture2D uiTexAccumulatedStars;
	/// <summary>
	/// Indexed by skill level in GetXPLevelTexture, with the On set for the reached level and the
	/// Off set for a greyed preview.
	/// </summary>
	public Texture2D[] uiTexLevelOn;
	public Texture2D[] uiTexLevelOff;
	/// <summary>
	/// Indexed by high-score star count. Index 6 is drawn as the lock symbol, so the array needs at
	/// least seven entries for locked rows to show it.
	/// </summary>
	public Texture2D[] uiTexMiniStars;
	/// <summary>
	/// Anonymous users see uiTexAnonAdvert and Registered users see uiTexRegAdvert. uiTexCurAdvert
	/// is picked on each entry into Advertisement.
	/// </summary>
	public Texture2D[] uiTexAnonAdvert;
	public Texture2D[] uiTexRegAdvert;
	private Texture2D uiTexCurAdvert;
	// UI sizes
	public int uiWidth = 968;
	public int uiHeight = 544;
	
	/// <summary>
	/// With these defaults the bottom strip is 54 + 2 * 30 = 114 px tall, which leaves 544 - 114 =
	/// 430 px for the top area.
	/// </summary>
	public int uiBottomBtnWidth = 235;
	public int uiBottomBtnHeight = 54;
	public int uiBottomBtnMargin = 30;
	
	// Advertisement
	private int curTexAdIndex = -1;
	/// <summary>
	/// Seconds an Anonymous user must wait on the advert screen before Continue appears.
	/// </summary>
	public int adAnonCountdown = 5;
	
	// audio
	public AudioEvent audioMenuMusicPrefab;
	/// <summary>
	/// Prefab fields are instantiated once in Start and parented to this object. The private fields
	/// hold those instances, or null when no prefab is assigned.
	/// </summary>
	private AudioEvent audioMenuMusic;
	
	/// <summary>
	/// After a level-up, PlayPostChallengeSounds indexes this array by the new skill level.
	/// </summary>
	public AudioEvent[] audioSaraLevelPrefabs;
	public AudioEvent[] audioSaraLevelDescriptionPrefabs;
	
	/// <summary>
	/// Filled in Start from the scene object named "AudioObjects". The ambience fades out on the
	/// menu screens and fades back in when a challenge starts.
	/// </summary>
	private GameObject ambienceAudioObjects;
	public Component[] ambienceAudioEvents;
	public Component[] ambienceAudioPlayDelays;
	
	public AudioEvent audioLevelUpPrefab;
	private AudioEvent audioLevelUp;
	
	public AudioEvent audioNewChallengeAvailablePrefab;
	private AudioEvent audioNewChallengeAvailable;
	
	public AudioEvent audioMouseClickOKPrefab;
	private AudioEvent audioMouseClickOK;
	
	public AudioEvent audioMouseClickPrefab;
	private AudioEvent audioMouseClick;
	
	// Post-Performance audio
	public AudioEvent[] audioSaraPerformancePrefabs = new AudioEvent[6] {
		null, // FinishedUndetected
		null, // FinishedDetected
		null, // FinishedDetectedKilled
		null, // FinishedAndAlerted
		null, // FinishedAndAlertedKilled
		null, // FailedKilled
	};
	
	// states
	private State state = State.None;
	private State nextState = State.None;
	private float stateChangeTime;
	
	// challenges
	private List<Challenge> allChallenges = new List<Challenge>();
	private Dictionary<Challenge, int> playedChallenges = new Dictionary<Challenge, int>();
	
	/// <summary>
	/// nextChallenge is the selected challenge and stays the played one through the round; it is
	/// exposed as CurrentChallenge. prevChallenge is set in CompleteChallenge and drives the
	/// post-challenge screen and the reports.
	/// </summary>
	private Challenge nextChallenge;
	private Challenge prevChallenge;
	/// <summary>
	/// Set in Start when a debug build already contains the challenge's level. LoadChallenge then
	/// skips loading once and clears the flag.
	/// </summary>
	private bool debugChallenge = false;
	
	// OnGUI drawing
	private delegate void OnGUIDelegate();
	/// <summary>
	/// A null delegate means that area draws nothing. The Running state leaves both null, so no
	/// menu shows during play.
	/// </summary>
	private OnGUIDelegate OnGUI_DrawTop;
	private OnGUIDelegate OnGUI_DrawBottom;
	/// <summary>
	/// uiRect, topRect and bottomRect are rebuilt at the start of every OnGUI call, so the draw
	/// methods always see the current screen size.
	/// </summary>
	private Rect uiRect;
	private Rect topRect;
	private Rect bottomRect;
	private bool showSettingsMenu = false;

	// select / unlock screens	
	private List<Challenge> selectChallengeList = new List<Challenge>();
	private Challenge selectedChallenge;
	private Vector2 scrollViewPosition = Vector2.zero;
	private float selectedChallengeClickTime = 0;

	/// <summary>
	/// Cleared on the first StartChallenge; nothing in this class reads it afterwards.
	/// </summary>
	private bool firstTime = true;

	// user progression
	private Encrypted<int> totalStars = 0;
	/// <summary>
	/// prevStarLevelIdx keeps the index from before the last rise, so the post screen can show the
	/// threshold that was just passed while an unlock is pending.
	/// </summary>
	private Encrypted<int> curStarLevelIdx = 0;
	private Encrypted<int> prevStarLevelIdx = 0;
	private Encrypted<int> challengeXPEarned = 0;
	private Encrypted<int> challengeScore = 0;
	private Encrypted<int> challengeStars = 0;
	/// <summary>
	/// levelOnStartChallenge is captured in LoadChallenge and sent with the challenge report.
	/// </summary>
	private Encrypted<int> levelOnStartChallenge = 0;
	/// <summary>
	/// levelUp and unlockAChallenge are set in CompleteChallenge, read by the post screens, and
	/// reset in LoadChallenge.
	/// </summary>
	private Encrypted<bool> levelUp;
	private Encrypted<bool> unlockAChallenge;
	/// <summary>
	/// Stays false while the post-challenge audio plays, which keeps the post-challenge button
	/// disabled.
	/// </summary>
	private bool audioPostChallengeDone;

	/// <summary>
	/// Starts at maxAnonUnlocks in Awake and is decremented by UnlockChallenge. Every read of it in
	/// this class is paired with an Anonymous rank check.
	/// </summary>
	private int curAnonUnlocksLeft;
	public int maxAnonUnlocks = 4;
	
	/// <summary>
	/// Found on the object tagged Player in Start and equipped for each challenge in LoadChallenge.
	/// </summary>
	private PuppetMaster puppetMaster;
	
	// mouse settings
	private bool lockMouseSensXY = true;
	
	// Screen resolutions
	public Texture2D texCursor;
	/// <summary>
	/// Desktop resolution captured in Awake, which "Exit Fullscreen" restores in windowed mode.
	/// </summary>
	private Resolution defaultResolution;
	/// <summary>
	/// Index into Screen.resolutions for the settings menu. It is resynchronised with the current
	/// resolution when the menu closes.
	/// </summary>
	private int idxScreenRes;
	/// <summary>
	/// Ordered from lowest to highest, so the settings arrows step the quality down and up through
	/// this order.
	/// </summary>
	private QualityLevel[] qualityLevels = new QualityLevel[]{
		QualityLevel.Fastest,
		QualityLevel.Fast,
		QualityLevel.Simple,
		QualityLevel.Good,
		QualityLevel.Beautiful,
		QualityLevel.Fantastic,
	};
	
	public State CurrentState { get{return state;} }	
	/// <summary>
	/// True exactly while timeScale is zero, which ShowSettingsMenu sets while the settings menu is
	/// open.
	/// </summary>
	public bool Paused { get{ return Time.timeScale == 0; } }
	public Challenge CurrentChallenge{ get{ return nextChallenge; } }
	
	// singleton accessor
	public static ChallengeManager instance {
		get {
			if(s_Instance == null) {
				
				s_Instance = FindObjectOfType(typeof (ChallengeManager)) as ChallengeManager;
			}
			return s_Instance;
		}
	}
	private static ChallengeManager s_Instance = null;
		
	/// <summary>
	/// Collects the challenges, gives each a zero play count, creates a UserManager if none exists,
	/// hides the system cursor when a custom cursor is drawn, and starts loading high scores in the
	/// background.
	/// </summary>
	void Awake () {		
		// find all the challenges
		Challenge[] challenges = GetComponentsInChildren<Challenge>();
		if(challenges.Length > 0) {
			allChallenges.AddRange(challenges);
		}
		
		// init play count of all challenges
		foreach(Challenge cl in allChallenges) {
			// The ContainsKey check keeps a duplicated component reference from throwing on Add.
			if(!playedChallenges.ContainsKey(cl)) {
				playedChallenges.Add(cl, 0);
			}
		}
		
		// The prefab is only instantiated when no UserManager exists yet, so a scene never ends up
		// with two.
		if(UserManager.instance == null) {
			if(userManagerPrefab) {
				Instantiate(userManagerPrefab);
			}
		}
		
		// screen resolutions
		defaultResolution = Screen.currentResolution;
		// The system cursor is hidden because OnGUI draws texCursor at the mouse position instead.
		if (texCursor)
        {
            Screen.showCursor = false;
        }
		curAnonUnlocksLeft = maxAnonUnlocks;
		// low score and high score backend data

		StartCoroutine(InitHighScores());
	}

	/// <summary>
	/// Runs after every Awake. Finds the player, handles the debug shortcut, creates the audio
	/// instances and queues the first challenge.
	/// </summary>
	void Start () {
		// find the player
		GameObject player = GameObject.FindWithTag("Player");
		if(player) {
			puppetMaster = player.GetComponent<PuppetMaster>();
			if(!puppetMaster) {
				Debug.LogError("Could not find a puppet master on the player!");
			}
		}
		else{
			Debug.LogError("Could not find gameobject tagged as player!");
		}
		
		ChallengeSequence challengeSequence = FindObjectOfType(typeof (ChallengeSequence)) as ChallengeSequence;
		// In a debug build, a scene that already contains a ChallengeSequence whose LevelName
		// matches a challenge starts straight into that challenge. ChangeState only queues the
		// state, so setting nextChallenge after it is still in time for UpdateState.
		if(challengeSequence && Debug.isDebugBuild) {
			foreach(Challenge cl in allChallenges) {
				if(cl.levelName == challengeSequence.LevelName) {
					ChangeState(State.StartChallenge);
					nextChallenge = cl;
					debugChallenge = true;
					break;
				}
			}
			
		}
		
		audioMenuMusic = InstantiateAudioPrefab(audioMenuMusicPrefab);
		audioLevelUp = InstantiateAudioPrefab(audioLevelUpPrefab);
		audioNewChallengeAvailable = InstantiateAudioPrefab(audioNewChallengeAvailablePrefab);
		
		// The scene must contain an object named "AudioObjects"; the next two lines use it
		// directly.
		ambienceAudioObjects = GameObject.Find("AudioObjects");
		ambienceAudioEvents = ambienceAudioObjects.GetComponentsInChildren(typeof(AudioEvent));
		ambienceAudioPlayDelays = ambienceAudioObjects.GetComponentsInChildren(typeof(AudioPlayDelay));
		
		audioMouseClickOK = InstantiateAudioPrefab(audioMouseClickOKPrefab);
		audioMouseClick = InstantiateAudioPrefab(audioMouseClickPrefab);

		if(!debugChallenge) {
			Challenge nextChl = null;
			// With zero XP the named intro challenge is preferred. FindChallenge only searches
			// unlocked challenges, so a locked intro falls through to the least-played choice.
			if(SkillManager.instance.XP == 0) {
				nextChl= FindChallenge("Bullseye (Intro)");
			}
			
			if(nextChl == null) {
				nextChl = FindNextChallenge();
			}

			nextChallenge = nextChl;
			// In state None, CanSelectChallenge accepts any non-null challenge and PreChallenge is
			// queued. A null challenge is rejected and no state is queued.
			SelectNextChallenge(nextChallenge);
			
		}
		
		UserManager.instance.AudioVolume = 1f;		
	}

	/// <summary>
	/// Coroutine started in Awake. It polls once per frame until the user data has arrived, copies
	/// the high scores, unlocks challenges, and sets the starting star level through AddStars.
	/// </summary>
	private IEnumerator InitHighScores () {
		// wait until the user is initialized with the webbackend
        while (!UserManager.instance.UserInitialized)
        {
            // yield return 0 resumes on the next frame.
            yield return 0;
        }
                
		// copy high scores from back-end and unlock challenges accordingly
		Dictionary<string, UserManager.ChallengeData> userChallenges = UserManager.instance.Challenges;
		int earnedStars = 0;
		foreach(Challenge challenge in allChallenges)
		{	
			UserManager.ChallengeData chlData = null;
			// Back-end records are keyed by challengeName, so a challenge whose name has no entry
			// stays locked and adds no stars.
			if(userChallenges.TryGetValue(challenge.challengeName, out chlData))
			{
				challenge.InitAndUnlockChallenge(chlData.highscore);
				// Premium stars are left out of the total here, matching CompleteChallenge, so
				// premium play never moves the star level.
				if(!challenge.premium)
				{
					earnedStars += challenge.GetHighScoreStars();	
				}
			}
		}	
		
		// unlock premium challenges for supporter users
		UserManager.UserRankType rank = UserManager.instance.UserRank;
		// Only the Frontliner and Spearhead ranks get every premium challenge unlocked.
		if((rank == UserManager.UserRankType.Frontliner) || (rank == UserManager.UserRankType.Spearhead))
		{
			foreach(Challenge challenge in allChallenges)
			{
				if(challenge.premium)
				{
					challenge.Unlock();
				}
			}
		}
		
		// Start player in the highest starlevel
		AddStars(earnedStars);
			
	}
	/// <summary>
	/// Returns null when the prefab is missing or the instance is not an AudioEvent, so callers
	/// must null-check the result.
	/// </summary>
	private AudioEvent InstantiateAudioPrefab(AudioEvent prefab) {
		AudioEvent audio = null;
		if(prefab) {
			audio = Instantiate(prefab) as AudioEvent;
			if(audio) {
				audio.transform.parent = this.transform;
			}
		}
		return audio;
	}
	
	/// <summary>
	/// Always adds to totalStars first. It then returns true only if the star level rose. For an
	/// Anonymous user with no unlocks left it returns false without touching the level, so the
	/// stars still count later.
	/// </summary>
	private bool AddStars (int addStars) {
		// only update star level if we are above or within base level
		totalStars += addStars;
		
		// anonymous only get 4 unlocks in total, until the next star level has been reached
		if (UserManager.instance.UserRank == UserManager.UserRankType.Anonymous &&
			curAnonUnlocksLeft <= 0) {
			return false;
		}
		
		// The scan is skipped when every threshold is already passed or the next one is not
		// reached. Example: with starLevels {5, 12, 20}, curStarLevelIdx 0 and totalStars 13, the
		// loop stops at index 2 because 13 < 20; curStarLevelIdx becomes 2, prevStarLevelIdx
		// becomes 0, and the method returns true.
		if(curStarLevelIdx < starLevels.Length && totalStars >= starLevels[curStarLevelIdx]) {
			int newStarLevelIdx = curStarLevelIdx;
			
			// find the starlevel idx we are in now
			for(; newStarLevelIdx < starLevels.Length; newStarLevelIdx++) {
				if(totalStars < starLevels[newStarLevelIdx]) {
					break;
				}
			}
			
			if(newStarLevelIdx > curStarLevelIdx) {
				prevStarLevelIdx = curStarLevelIdx;
				curStarLevelIdx = newStarLevelIdx;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns -1 for any index outside starLevels. The post screen uses -1 to hide the
	/// "/threshold" suffix.
	/// </summary>
	private int GetStarLevel(int index) {
		if(index < starLevels.Length && index >= 0) {
			return starLevels[index];
		}
		return -1;
	}
	
	/// <summary>
	/// Star counts 1..N map to baseXpPerStar[N-1], so 3 stars reads index 2. Zero, negative or
	/// too-large counts give 0 XP.
	/// </summary>
	private int GetXPForStars(int stars) {
		if(stars <= 0) {
			return 0;
		} else {
			if(stars-1 < baseXpPerStar.Length) {
				return baseXpPerStar[stars-1];
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Coroutine that plays the star-count clip, then on a level-up the level-up sound and the clip
	/// for the new level, each waiting for the last to finish. It sets audioPostChallengeDone at
	/// the end, which enables the post-challenge button.
	/// </summary>
	private IEnumerator PlayPostChallengeSounds (int stars, int level) {
		// let music fade
		if(audioMenuMusic) {
			audioMenuMusic.EventFadeIn();
		}
		
		// try playing performance
		if(stars >= 0 && stars < audioSaraPerformancePrefabs.Length) {
			AudioEvent saraPerformance = InstantiateAudioPrefab(audioSaraPerformancePrefabs[stars]);
			if(saraPerformance) {
				// Polls once per frame until the clip stops, then destroys the temporary instance.
				while(saraPerformance.IsPlaying()) {
					yield return 0;
				}
				Destroy(saraPerformance.gameObject);
			}
		}
		
		// too lazy to add a sound for failed attempts, so lets skip playing audio if we dont have it			
		if(level >= 0) {		
			yield return new WaitForSeconds(0.3f);
			if(audioLevelUp) {
				audioLevelUp.Play();
			}
		
			yield return new WaitForSeconds(1f);
			
			if(level >= 0 && level < audioSaraLevelPrefabs.Length) {
				AudioEvent saraLevelUp = InstantiateAudioPrefab(audioSaraLevelPrefabs[level]);
				if(saraLevelUp) {
					while(saraLevelUp.IsPlaying()) {
						yield return 0;
					}
					Destroy(saraLevelUp.gameObject);
				}
			}
		}
		
		audioPostChallengeDone = true;
	}
	
	/// <summary>
	/// Scores the finished round from PointsManager's total. Example with baseXpPerStar {10, 20,
	/// 30, 40, 50}, 2 stars, star progress 0.5 and 1000 points: baseXP 20, nextXp = Lerp(20, 30,
	/// 0.5) = 25, newXP = (int)Lerp(20, 25, 0.5) = 22, plus 1000 * 0.02 = 20, giving 42, which is
	/// then multiplied by xpModifier.
	/// </summary>
	private void CompleteChallenge() {
		if(nextChallenge) {
			challengeScore = PointsManager.instance.TotalPoints;
			challengeStars = nextChallenge.GetNumStarsFromPoints(challengeScore);
			
			// calculate xp earned from stars
			int baseXP = GetXPForStars(challengeStars); // this is how xp will be given under normal circumstances
			
			int newXP = 0;
			// Zero stars earn no star XP, only the per-point bonus below.
			if(baseXP != 0) {
				if(challengeStars >= 5) {
					// no bonus xp for getting all stars
					newXP = baseXP;
				} else {
					// get bonus xp for more stars => interpolate between this star level and the next
					float normalizedStarProgress = nextChallenge.GetNormalizedStarProgressFromScore(challengeScore);
					// Sets the ceiling at half the gap to the next star's XP, so progress within a
					// star adds at most half that gap.
					float nextXp = Mathf.Lerp(baseXP, GetXPForStars(challengeStars+1), 0.5f);
					newXP = (int)Mathf.Lerp(baseXP, nextXp, normalizedStarProgress);
				}
			}
			
			// bonus xp per point
			newXP += (int)(challengeScore * 0.02f);
			
			challengeXPEarned = (int)(newXP * nextChallenge.xpModifier);
			
			int startXP = SkillManager.instance.XP;
			// startXP must be read before AddXP, because the Anonymous cap below measures from it.
			levelUp = SkillManager.instance.AddXP(challengeXPEarned);
			
			// This runs after AddXP has already applied the XP, so it only changes the amount
			// shown and reported.
			if(UserManager.instance.UserRank == UserManager.UserRankType.Anonymous && 
				SkillManager.instance.Level >= SkillManager.instance.maxAnonLevel) {
				// cap xp awarded if user is anon and level is maxAnonLevel or higher
				challengeXPEarned = SkillManager.instance.GetXPGoalForLevel(SkillManager.instance.maxAnonLevel) - startXP;
			}
								
			// award player stars and check if we should unlock any challenges
			int numAwardedStars = (int)challengeStars - nextChallenge.GetHighScoreStars();
			if( numAwardedStars > 0 && !nextChallenge.premium) {
				bool newUnlocks = AddStars(numAwardedStars);
				// unlockAChallenge needs both a rise in star level and at least one challenge that
				// CanUnlockChallenge accepts.
				if(newUnlocks && UnlocksAvailable()) {
					unlockAChallenge = true;
				}
			}
						
			prevChallenge = nextChallenge;
			
			// save challenge highscore to back-end
			prevChallenge.SetHighScore(challengeScore);
			
			audioPostChallengeDone = false;
			// The coroutine gets the new skill level only when levelUp is set, and -1 otherwise.
			StartCoroutine(PlayPostChallengeSounds(challengeStars, (levelUp)? SkillManager.instance.Level : -1));
			
			// log how many times this challenge has been played
			if(playedChallenges.ContainsKey(prevChallenge)) {
				playedChallenges[prevChallenge] = playedChallenges[prevChallenge] + 1;
			} else {
				playedChallenges.Add(prevChallenge, 1);
			}
		}
	}

	/// <summary>
	/// Tab toggles the settings menu and the cursor lock. While time is not frozen, Update applies
	/// a pending state, samples FPS, polls the running challenge for completion and ends the start
	/// delay. A state queued while paused waits until the menu closes.
	/// </summary>
	private void Update () {
		if (Input.GetKeyDown ("tab")) {
			ShowSettingsMenu(!showSettingsMenu);
			if(showSettingsMenu) {
				Screen.lockCursor = false;
			} else if(PawnIsUserControlled()) {
				Screen.lockCursor = true;
			} else {
				Screen.lockCursor = false;
			}
		}

		if(Paused == false){
			if(nextState != State.None) {
				UpdateState();
			}
			
			if(state == State.Running) {
				// calculate fps and report average after 1000 frames
				int samples = 1000;
				
				if(frameCounter < samples) {
					if(frameCounter == 0) {
						frameTime = Time.deltaTime;
						++frameCounter;
					}
					else {
						// Incremental mean, where new average = (average * n + dt) / (n + 1).
						// Example: an average of 0.02 over 4 frames and a dt of 0.03 give (0.08 +
						// 0.03) / 5 = 0.022.
						frameTime = ((frameTime * frameCounter) + Time.deltaTime) / (frameCounter + 1);
						++frameCounter;
						if(frameCounter == samples) {
							// The reported FPS is 1 / average frame time, scaled by the play rate
							// from CheatDetector. It is sent once, on the 1000th sample.
							string requestString = string.Format("GameStat,GameFPS,{0}", 1.0d/frameTime * CheatDetector.instance.getPlayRate());
							UserManager.instance.Request(requestString);
						}
					}
				}
				
				// poll for challenge done
				if(nextChallenge.Finished()) {
					ChangeState(State.PostChallenge);
				}
			} 
			else if(state == State.StartChallenge) {
				// poll for starting
                if ((Time.time - stateChangeTime) > (startCountdown + 1) &&
					LevelConfigManager.instance.CurrentState == LevelConfigManager.State.Activated)
                {
					// Both conditions must hold, so a level that is slow to activate extends the
					// countdown.
					ChangeState(State.Running);
				}			
			}
			
		}
	}

	/// <summary>
	/// Sets the skin, lays out the panel, and draws either the settings menu or the two state
	/// delegates inside their groups. The custom cursor goes in GUI.Window so it draws above the
	/// groups. Its y is flipped because Input.mousePosition counts from the bottom while GUI counts
	/// from the top.
	/// </summary>
	void OnGUI () {
		if(guiSkin) {
			GUI.skin = guiSkin;
		}
		// The screens are centred; the top area holds the title band and the 348 px content, the
		// bottom strip the buttons.
		uiRect = new Rect(Screen.width * 0.5f - uiWidth * 0.5f, Screen.height * 0.5f - uiHeight * 0.5f, uiWidth, uiHeight);
		// With the defaults, bottomRect starts at y = 544 - 54 - 60 = 430 and topRect is 430 tall.
		bottomRect = new Rect(0, uiHeight - uiBottomBtnHeight - uiBottomBtnMargin * 2, uiWidth, uiBottomBtnHeight + uiBottomBtnMargin * 2);
		topRect = new Rect(0, 0, uiWidth, bottomRect.y);
		GUI.BeginGroup(uiRect);
		if(showSettingsMenu) {
			OnGUI_DrawSettingsMenu();
		} else {
			if(OnGUI_DrawTop != null) {
				GUI.BeginGroup(topRect);
				OnGUI_DrawTop();
				GUI.EndGroup();
			}
			if(OnGUI_DrawBottom != null) {
				GUI.BeginGroup(bottomRect);
				OnGUI_DrawBottom();
				GUI.EndGroup();
			}
		}
		GUI.EndGroup();
		
		if(texCursor) {
			Rect cursorRect = new Rect(Input.mousePosition.x, Screen.height - Input.mousePosition.y, texCursor.width, texCursor.height);
			GUI.Window(0, cursorRect, OnGUI_DrawCursorWindow, "");
		}
	}

	/// <summary>
	/// Keeps AudioListener.pause set on every frame the settings menu is open, not only on the
	/// frame it opens.
	/// </summary>
	void LateUpdate(){
		if(showSettingsMenu) {
			AudioListener.pause = true;
		}
	}

	/// <summary>
	/// Commits the pending state, stamps its time, and rebuilds the draw delegates and audio for
	/// it. Entering Running changes nothing else, so both menu areas go blank during play.
	/// </summary>
	private void UpdateState() {
		state = nextState;
		nextState = State.None;
		stateChangeTime = Time.time;
		
		OnGUI_DrawTop = null;
		OnGUI_DrawBottom = null;
		// PreChallenge fades out the ambience so the menu plays without it.
		if (state == State.PreChallenge) {
			OnGUI_DrawTop = OnGUI_PreChallengeTop;
			OnGUI_DrawBottom = OnGUI_PreChallengeBottom;
			
			foreach (AudioEvent audio in ambienceAudioEvents)
			{
				audio.EventFadeOut();
			}
		}
		else if (state == State.PostChallenge) {
			
			foreach (AudioEvent audio in ambienceAudioEvents)
			{
				audio.EventFadeOut();
			}
			// Delayed ambience players are paused on the results screen and resumed when the next
			// challenge starts.
			foreach(AudioPlayDelay audio in ambienceAudioPlayDelays)
			{
				audio.Pause();
			}

			if(OnEndChallenge != null) {
				OnEndChallenge();
			}
			if(mainGameLights != null) {
				mainGameLights.SetActiveRecursively(true);
			}
            // Runs once on each entry into PostChallenge, after OnEndChallenge has fired and the
            // main lights are back on.
            CompleteChallenge();
			// turn around lights
			LightControl[] lightControllers = (LightControl[]) FindObjectsOfType(typeof (LightControl));
			foreach(LightControl light in lightControllers)
			{
				light.day();	
			}
				
			OnGUI_DrawTop = OnGUI_PostChallengeTop;
			OnGUI_DrawBottom = OnGUI_PostChallengeBottom;
			
		}
		else if (state == State.StartChallenge || state == State.Running) {
			// Only the entry into StartChallenge fades the music out, fades the ambience in, and
			// starts LoadChallenge and TryLock; entering Running does neither.
			if(state == State.StartChallenge) {
				if(audioMenuMusic) {
					audioMenuMusic.EventFadeOut();
				}
				
				foreach (AudioEvent audio in ambienceAudioEvents)
				{
					audio.EventFadeIn();
				}
				foreach(AudioPlayDelay audio in ambienceAudioPlayDelays)
				{
					audio.Resume();
				}
				
				if(firstTime) {
					firstTime = false;
				}
				
				StartCoroutine(LoadChallenge());
				StartCoroutine(TryLock());
				
			}
		}
		else if (state == State.SelectChallenge || state == State.UnlockChallenge) {
			
			selectedChallenge = null;
			selectChallengeList.Clear();
			
			OnGUI_DrawTop = OnGUI_UnlockOrSelectChallengeTop;
			OnGUI_DrawBottom = OnGUI_UnlockOrSelectChallengeBottom;
			
			// The select list shows unlocked challenges first, then locked ones, each group in the
			// order of allChallenges.
			if(state == State.SelectChallenge) {
				
				List<Challenge> unlockedList;
				unlockedList = allChallenges.FindAll(PredIsUnlocked);
				selectChallengeList.AddRange(unlockedList);
				
				unlockedList = allChallenges.FindAll(PredIsLocked);
				selectChallengeList.AddRange(unlockedList);
			}
			else {
				// The unlock list holds locked challenges that are neither auto-unlocking nor
				// premium, with unlockable ones sorted first. List.Sort is not stable, so order
				// inside each group can differ from allChallenges.
				selectChallengeList.AddRange(allChallenges.FindAll(PredIsLockedAndNotAutoUnlock));
				selectChallengeList.Sort(CompareChallengesByUnlockStatus);
				audioNewChallengeAvailable.Play();
			}
			
			// The first entry is preselected, so the detail panel is filled at once.
			if(selectChallengeList.Count > 0) {
				selectedChallenge = selectChallengeList[0];
			}
			
		}
		else if(state == State.Advertisement) {
			
			OnGUI_DrawTop = OnGUI_AdvertisementTop;
			OnGUI_DrawBottom = OnGUI_AdvertisementBottom;
			// Registered users get the registered advert list; every other rank gets the anonymous
			// list. ChangeState only routes Anonymous and Registered users here.
			UserManager.UserRankType userRank = UserManager.instance.UserRank;
			Texture2D[] adList = uiTexAnonAdvert;
			if(userRank == UserManager.UserRankType.Registered){
				adList = uiTexRegAdvert;
			}
			if(adList != null && adList.Length > 0) {
				// The first visit starts at a random index, and later visits cycle. Example with 3
				// adverts and a random start of 2: advert 2 is shown, the index becomes 3 and
				// wraps to 0 for the next visit.
				if(curTexAdIndex == -1 && adList.Length > 0) {
					curTexAdIndex = UnityEngine.Random.Range(0, adList.Length);
				}
				uiTexCurAdvert = adList[curTexAdIndex++];
				if(curTexAdIndex != -1 && curTexAdIndex >= adList.Length) {
					curTexAdIndex = 0;
				}
				
			}
		}
	}
	
	// UI calls this on confirming a choice
	private void PlayMouseClickOK () {
		if(audioMouseClickOK) {
			audioMouseClickOK.Play();
		}
	}
	
	// UI calls this on Clicking a challenge
	private void PlayMouseClick () {
		if(audioMouseClick) {
			audioMouseClick.Play();
		}
	}

	/// <summary>
	/// Opening sets timeScale to 0, which makes Paused true and stops Update from applying states;
	/// it also pauses and mutes audio. Closing reverses this and resynchronises the resolution
	/// index.
	/// </summary>
	private void ShowSettingsMenu (bool show) {
		showSettingsMenu = show;
		Time.timeScale = (show)? 0:1;
		AudioListener.pause = show;
		if(show) {
			UserManager.instance.MuteAudio();
		} else {
			UserManager.instance.UnmuteAudio();
			UpdateScreenResolution();
		}
	}
		
	/// <summary>
	/// Coroutine that lasts through StartChallenge and Running. Each frame it re-locks the cursor
	/// unless the settings menu is open. If the lock is found released after the frame, it opens
	/// the settings menu and so pauses the game. When the state leaves play it unlocks the cursor
	/// and ends.
	/// </summary>
	private IEnumerator TryLock () {
		Screen.lockCursor = true;
		while((state == State.StartChallenge || state == State.Running)) {
			if(!showSettingsMenu) {
				Screen.lockCursor = true;
			}
			
			yield return 0;
			
			if(!showSettingsMenu && !Screen.lockCursor) {
				// the user might have moved mouse out of window - open the settings menu
				ShowSettingsMenu(true);
			}
		}
		
		Screen.lockCursor = false;
	}
	
	/// <summary>
	/// Finds the current resolution in Screen.resolutions and falls back to index 0 when there is
	/// no exact match.
	/// </summary>
	private void UpdateScreenResolution () {
		// update screen resolution index
		Resolution[] supportedResolutions = Screen.resolutions;
		idxScreenRes = 0;
		for (int i = 0; i < supportedResolutions.Length; ++i) {
			if(Screen.currentResolution.Equals(supportedResolutions[i])) {
				idxScreenRes = i;
				break;
			}
		}		
	}

	private void PlayMusic () {
		if(audioMenuMusic && !audioMenuMusic.IsPlaying()) {
			audioMenuMusic.Play();
		}
	}

	/// <summary>
	/// Loads the challenge level additively and waits for it, unless the debug shortcut found it
	/// already loaded. It then hides the main lights, hands the scene's ChallengeSequence to the
	/// challenge, resets the round's values, equips the player and raises OnBeginChallenge.
	/// </summary>
	private IEnumerator LoadChallenge () {
		// Load level
		if(!debugChallenge) {
			Application.LoadLevelAdditive(nextChallenge.levelName);
			// wait for level to load
			do {
				yield return 0;
			} while(Application.isLoadingLevel);
		} else {
			// The flag is cleared so that later rounds load their levels normally.
			debugChallenge = false;
		}


		
		if(mainGameLights != null) {
			mainGameLights.SetActiveRecursively(false);
		}
		
		// Searched after the load, so the ChallengeSequence found is the one from the newly loaded
		// level.
		ChallengeSequence challengeSequence = FindObjectOfType(typeof (ChallengeSequence)) as ChallengeSequence;
		
		nextChallenge.StartChallenge(challengeSequence);
		
		// init points
		challengeScore = 0;
		challengeXPEarned = 0;
		challengeStars = 0;
		levelUp = false;
		unlockAChallenge = false;
		levelOnStartChallenge = SkillManager.instance.Level;
		
		PuppetMaster.ButtstockConfiguration buttstockCfg;
		if(SkillManager.instance.GetButtstockEnabled()) {
			buttstockCfg = PuppetMaster.ButtstockConfiguration.confButtstock;
		} else {
			buttstockCfg = PuppetMaster.ButtstockConfiguration.confNoButtstock;
		}
		
		// Scope and muzzle come from the challenge, the buttstock from the skill unlock, and the
		// Night light configuration is used when the challenge enables the flashlight.
		puppetMaster.equip(nextChallenge.scopeConfiguration, nextChallenge.muzzleConfiguration, buttstockCfg, (nextChallenge.flashlightEnabled) ? PuppetMaster.LightConfiguration.Night : PuppetMaster.LightConfiguration.Day);
		
		if(OnBeginChallenge != null) {
			OnBeginChallenge();
		}
	}
	
	/// <summary>
	/// Only queues the state. A PreChallenge request made from PostChallenge or UnlockChallenge is
	/// redirected to Advertisement for Anonymous and Registered users. The advert's Continue then
	/// requests PreChallenge from Advertisement, which is not redirected. If called twice before
	/// Update runs, the last call wins.
	/// </summary>
	private void ChangeState (State newState) {
		if(newState == State.PreChallenge) {
			if(state == State.PostChallenge || state == State.UnlockChallenge) {
				// post challenge done
				UserManager.UserRankType userRank = UserManager.instance.UserRank;
				if(userRank == UserManager.UserRankType.Anonymous 
					|| userRank == UserManager.UserRankType.Registered
					)
				{
					newState = State.Advertisement;
				}
			}
		}
		nextState = newState;
	}

	/// <summary>
	/// True during the start countdown and during play, and it decides whether the cursor is
	/// re-locked. PawnAllowActions below is true only in Running.
	/// </summary>
	public bool PawnIsUserControlled () {
		return (state == State.Running || state == State.StartChallenge);	
	}
	
	public bool PawnAllowActions () {
		return (state == State.Running);
	}
	
	/// <summary>
	/// Builds a random permutation by repeatedly moving a random element into a new list. The list
	/// passed in is emptied. A new System.Random is seeded on each call.
	/// </summary>
	private List<Challenge> MixList(List<Challenge> inputList)
	{
		List<Challenge> outputList = new List<Challenge>();
		if(inputList.Count == 0)
		{
			return outputList;	
		}
		System.Random random = new System.Random();
		int randomIndex = 0;
		while(inputList.Count > 0)
		{
			randomIndex = random.Next(0, inputList.Count);
			outputList.Add(inputList[randomIndex]);
			inputList.RemoveAt(randomIndex);
		}
		inputList.Clear();
		inputList = null;
		random = null;
		return outputList;
	}
	
	/// <summary>
	/// Picks at random among the unlocked challenges with the lowest play count. Example: with
	/// counts A:2, B:0, C:0, all unlocked, the minimum is 0, the candidates are B and C, and one is
	/// returned. Returns null when nothing is unlocked.
	/// </summary>
	private Challenge FindNextChallenge() {
		// find challenge that has been played the least
		int minPlayedTimes = 9999999;
		Challenge nextChl = null;
		
		List<Challenge> unlockedChallenges = new List<Challenge>(allChallenges.FindAll(	delegate(Challenge c)
													    				{
																			return 
																			(c.unlocked == true);
																		}
															)	
													    );
		
		// mix the list so we dont get bored not getting new challenges
		unlockedChallenges = MixList(unlockedChallenges);
		
		List<Challenge> unlockedChallengesWithMinPlayRate = new List<Challenge>();
		
		// A lower count clears the candidate list, and an equal count adds to it. Only challenges
		// present in playedChallenges, which Awake seeds, can be picked.
		foreach(KeyValuePair<Challenge, int> kvp in playedChallenges) {
			if(kvp.Value <= minPlayedTimes || minPlayedTimes == -1) {
				// include unlocked challenges only
				if(unlockedChallenges.Contains(kvp.Key))
				{
					if(kvp.Value < minPlayedTimes)
					{
						minPlayedTimes = kvp.Value;
						unlockedChallengesWithMinPlayRate.Clear();
					}
					unlockedChallengesWithMinPlayRate.Add(kvp.Key);
				}
			}
		}
		
		if(unlockedChallengesWithMinPlayRate.Count > 0)
		{
			// The integer overload of Random.Range excludes its maximum, so every candidate index
			// is reachable.
			nextChl = unlockedChallengesWithMinPlayRate[UnityEngine.Random.Range(0, unlockedChallengesWithMinPlayRate.Count)];	
		}
		return nextChl;
	}

	/// <summary>
	/// Exact name match among unlocked challenges only. Returns null for a locked or unknown name.
	/// </summary>
	private Challenge FindChallenge (string n) {
		List<Challenge> unlockedChallenges = new List<Challenge>(allChallenges.FindAll(	delegate(Challenge c)
													    				{
																			return 
																			(c.unlocked == true);
																		}
															)	
													    );
		
		foreach(Challenge chl in unlockedChallenges) {
			if(chl.challengeName == n) {
				return chl;
			}
		}
		return null;
	}
	
	/// <summary>
	/// When CanSelectChallenge accepts the challenge, it becomes nextChallenge and PreChallenge is
	/// queued. Otherwise nothing changes and the method returns false.
	/// </summary>
	private bool SelectNextChallenge(Challenge newChallenge) {
		if(CanSelectChallenge(newChallenge)) {
			nextChallenge = newChallenge;
			ChangeState(State.PreChallenge);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Rejects null. The select screen needs an unlocked challenge and the unlock screen needs one
	/// that CanUnlockChallenge accepts. PreChallenge, PostChallenge and None accept any challenge.
	/// StartChallenge, Running and Advertisement reject all.
	/// </summary>
	private bool CanSelectChallenge(Challenge challenge)
	{
		if(!challenge) {
			return false;
		}		
		
		if(state == State.SelectChallenge && challenge.unlocked) {
			return true;
		}
		
		if(state == State.UnlockChallenge && CanUnlockChallenge(challenge)) {
			return true;
		}
		
		if(state == State.PreChallenge || state == State.PostChallenge || state == State.None) {
			return true;
		}
		
		return false;
		
	}
	
	/// <summary>
	/// GUI DRAW FUNCTIONS
	/// </summary>

	private void OnGUI_PreChallengeTop() {
		if(nextChallenge)
		{		
			float topHeight = 348;
			float botHeight = topRect.height - topHeight;
			Rect topHalfRect = new Rect(0, 0, topRect.width, botHeight);
			GUI.BeginGroup(topHalfRect);
			{
				Rect rect = new Rect (0, (topHalfRect.height * 0.5f) - 15, topHalfRect.width, 30);
				GUI.Label(rect, nextChallenge.challengeName, "challengeTitle");
			}
			GUI.EndGroup();
			
			// Moves the rect below the title band; its new height works out to 348.
			topHalfRect.y = topHalfRect.yMax;
			topHalfRect.height = topRect.height - botHeight;
			
			GUI.BeginGroup(topHalfRect);
			int rightWidth = 450;
			Rect rightRect = new Rect( topHalfRect.width * 0.5f - rightWidth * 0.5f, 0, rightWidth, topHeight);			
			GUI.BeginGroup(rightRect);
			{
				Rect descBox = new Rect(0,0, rightWidth, topHeight);
				GUI.BeginGroup(descBox, "", "box"); {
					descBox.x = 0;
					descBox.y = 0;
					descBox.height = 160;
					GUI.Label(descBox, nextChallenge.description.ToString(), "challengeDescription");
					
					descBox.y = descBox.yMax;
					descBox.height = 40;
					GUI.Label(descBox, "Best Score:", "challengeText");
					
					descBox.y = descBox.yMax;
					descBox.height = 30;												
					GUI.Label(descBox, nextChallenge.HighScore.ToString(), "challengeScore");
					
					descBox.y = descBox.yMax;
					descBox.height = 100;
					{
						Rect starBox = new Rect(0, descBox.y, descBox.width, descBox.height);
						GUI.BeginGroup(starBox);
						// Passing the high score lights the stars that the best run earned.
						DrawAllStars(descBox, nextChallenge, nextChallenge.HighScore);
						GUI.EndGroup();
					}				
				}
				GUI.EndGroup();
			}
			GUI.EndGroup();
			
			GUI.EndGroup();
			
		}
	}
	
	/// <summary>
	/// Centres two buttons with one margin between them. With a width of 968, the first x = 484 -
	/// 235 - 15 = 234 and the second starts 265 px further right.
	/// </summary>
	private void OnGUI_PreChallengeBottom() {
		int numHorzBtns = 2;
		Rect rect = new Rect(bottomRect.width * 0.5f - uiBottomBtnWidth * numHorzBtns * 0.5f - uiBottomBtnMargin * (numHorzBtns-1) * 0.5f, 
							 bottomRect.height * 0.5f - uiBottomBtnHeight * 0.5f, 
							 uiBottomBtnWidth, 
							 uiBottomBtnHeight);
		if(GUI.Button(rect, "Challenges", "menubutton_enabled")) {
			PlayMouseClickOK();
			ChangeState(State.SelectChallenge);
		}
		
		rect.x += uiBottomBtnWidth + uiBottomBtnMargin;
		if(GUI.Button(rect, "Play", "menubutton_enabled")) {
			PlayMouseClickOK();
			ChangeState(State.StartChallenge);
		}
	}
	
	/// <summary>
	/// Centres the star texture horizontally at the top of its slot and puts the points label in
	/// the remaining height below it.
	/// </summary>
	private void DrawStar(Rect upperLeftRect, int points, Texture2D starTex) {
		GUI.BeginGroup(upperLeftRect);
		Rect starRect = new Rect(upperLeftRect.width*0.5f-starTex.width*0.5f, upperLeftRect.y, starTex.width, starTex.height);
		GUI.DrawTexture(starRect, starTex);
		
		upperLeftRect.x = 0;
		upperLeftRect.y += starTex.height;
		upperLeftRect.height = upperLeftRect.height - starTex.height;
		GUI.Label(upperLeftRect, points.ToString(), "challengeStarScore");
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Draws five slots, each the star width plus 12 px, centred in screenRect. A star is lit when
	/// the score reaches that star's points goal, and the goal is printed under it.
	/// </summary>
	private void DrawAllStars(Rect screenRect, Challenge challenge, int score) {
		int starHorzMargin = 12;
		int sumW = uiTexStarBase.width * 5 + starHorzMargin * 5;
		int sumH = uiTexStarBase.height+20;
		Rect rect = new Rect(screenRect.width * 0.5f - sumW * 0.5f, 
							 screenRect.height * 0.5f - sumH * 0.5f, 
							 sumW, 
							 sumH);	
		GUI.BeginGroup(rect);
		for(int i = 0; i < 5; i++) {
			int goal = challenge.GetPointsGoalFromNumStars(i+1);
			Texture2D star = uiTexStarBase;
			if(score >= goal) {
				star = uiTexStarScore;
			}
			Rect starPointsRect = new Rect(uiTexStarBase.width*i+starHorzMargin*i, 0, uiTexStarBase.width+starHorzMargin, sumH);
			DrawStar(starPointsRect, goal, star);
		}
		GUI.EndGroup();	
			
	}
	
	/// <summary>
	/// Draws a centred 240 x 14 bar with a 2 px border. The current progress is drawn first, then
	/// the pre-challenge progress over it, so only this round's gain stays in the new style.
	/// Example: progress 0.6 now and 0.4 before on a 236 px fill gives 141.6 px new and 94.4 px
	/// old.
	/// </summary>
	private void DrawXPProgressBar(Rect screenRect) {
		int w =  240;
		int h =  14;
		int borderSize = 2;
		Rect rect = new Rect(	screenRect.width * 0.5f -w * 0.5f, 
								screenRect.height * 0.5f - h * 0.5f, 
								w, 
								h);
		GUI.BeginGroup(rect);
		{
			
			Rect bgRect = new Rect(0, 0, rect.width, rect.height);
			GUI.Label(bgRect, "", "xpProgressBG");
				
			int progressW = (int)(bgRect.width - borderSize*2);
			
			bgRect.x = borderSize;
			bgRect.y = borderSize;
			bgRect.height = bgRect.height -borderSize*2;

			float normalizedProgress = SkillManager.instance.GetNormalizedXPProgress(SkillManager.instance.XP);
			bgRect.width = progressW*normalizedProgress;
			
			GUI.Label(bgRect, "", "xpProgressNew");
			
			float normalizedProgressStart = SkillManager.instance.GetNormalizedXPProgress(SkillManager.instance.XP-challengeXPEarned);
			
			// draw the xp progress from before the challenge
			if(normalizedProgressStart < normalizedProgress && normalizedProgressStart != 0) {
				bgRect.width = progressW*normalizedProgressStart;
				GUI.Label(bgRect, "", "xpProgressOld");
			}
		}
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Returns null for a level outside the chosen array, and the caller then draws no badge.
	/// </summary>
	private Texture2D GetXPLevelTexture (int level, bool offTexture) {
		Texture2D[] texList = uiTexLevelOn;
		if(offTexture) {
			texList = uiTexLevelOff;
		}
		if(level >= 0 && level < texList.Length) {
			return texList[level];
		}
		return null;	
	}
	
	/// <summary>
	/// Results screen for prevChallenge. A 426 px left box holds the score, stars, star total,
	/// unlock hint, XP and guest hint, and a 272 px right box holds the level, XP bar, badge and
	/// level texts; together with the margin they span 718 px.
	/// </summary>
	private void OnGUI_PostChallengeTop() {
				
		float topHeight = 348;
		float botHeight = topRect.height - topHeight;
		Rect topHalfRect = new Rect(0, 0, topRect.width, botHeight);
		GUI.BeginGroup(topHalfRect);
		{
			Rect rect = new Rect (0, (topHalfRect.height * 0.5f) - 15, topHalfRect.width, 30);
			GUI.Label(rect, prevChallenge.challengeName, "challengeTitle");
		}
		GUI.EndGroup();
		
		topHalfRect.y = topHalfRect.yMax;
		topHalfRect.height = topRect.height - botHeight;

		GUI.BeginGroup(topHalfRect);
		
		int leftWidth = 426;
		int rightWidth = 272;
		int margin = 20;
		int sum = leftWidth + rightWidth + margin;
		Rect centerRect = new Rect(	topHalfRect.width * 0.5f - sum * 0.5f, 0, sum, topHeight);
		GUI.BeginGroup(centerRect);
		{
			/// LEFT /////////////////////////////////////////
			Rect leftRect = new Rect(0,0, leftWidth, topHeight);
			GUI.BeginGroup(leftRect, "", "box"); {
				leftRect.x = 0; 
				leftRect.y = 30;
				leftRect.height = 30;
				GUI.Label(leftRect, "Final score:", "challengeText");
				
				leftRect.y += leftRect.height;
				leftRect.height = 42;
				
				// Points for challenge
				GUI.Label(leftRect, ((int)challengeScore).ToString(), "challengeScore");
				
					
				leftRect.y += leftRect.height + 5;
				leftRect.height = 75;
				// Stars
				GUI.BeginGroup(leftRect); {
					DrawAllStars(leftRect, prevChallenge, challengeScore);
				}
				GUI.EndGroup();
				
				leftRect.y += leftRect.height + 5;
				leftRect.height = 32;
					// Level accumulated stars
				GUI.BeginGroup(leftRect); {
					int accumBoxMargin = 50;
					int starsWidth = accumBoxMargin + uiTexAccumulatedStars.width;
					Rect starRect = new Rect( leftRect.width * 0.5f - starsWidth * 0.5f, 0, 
											  accumBoxMargin, 
											  leftRect.height);
					// While an unlock is pending, the total shows the threshold just passed
					// (prevStarLevelIdx). Otherwise it shows the next threshold, hidden when there
					// is none, when it is already exceeded, or when a guest has no unlocks left.
					// Example: thresholds {5, 12} with an unlock from index 0 give "n/5".
					int starLevel = -1;
					
					string starsString = ((int)totalStars).ToString();
					if(unlockAChallenge) {
						starLevel = GetStarLevel(prevStarLevelIdx);
					} else {
						starLevel = GetStarLevel(curStarLevelIdx);
						if(starLevel < totalStars || (UserManager.instance.UserRank == UserManager.UserRankType.Anonymous  && curAnonUnlocksLeft <= 0)) {
							starLevel = -1;
						}
					}
					if(starLevel != -1) {						
						starsString += "/" + starLevel.ToString();
					}
					GUI.Label(starRect, starsString, "challengeStarNumText");
					
					starRect.x = starRect.xMax;
					starRect.width = uiTexAccumulatedStars.width;
					starRect.height = uiTexAccumulatedStars.height;
					GUI.DrawTexture(starRect, uiTexAccumulatedStars);
				}
				GUI.EndGroup();
				
				leftRect.y += leftRect.height + 5;
				leftRect.height = 16;
				
				if(unlockAChallenge) {
					GUI.Label(leftRect, "New Challenges Available", "challengeHint"); 
				}
				
				leftRect.y += leftRect.height + 8;
				leftRect.height = 25;
				// draw xp
				GUI.Label(leftRect, "XP earned: " + ((int)challengeXPEarned).ToString(), "challengeStarNumText");
				
				if(UserManager.instance.UserRank == UserManager.UserRankType.Anonymous)
				{
					leftRect.y += leftRect.height + 15;
					leftRect.height = topHeight - leftRect.yMax;
										
					string anonHintStr = "Playing as Guest: ";
					
					if(SkillManager.instance.Level >= SkillManager.instance.maxAnonLevel)
					{
						anonHintStr = "Maximum Skill Level reached.\n";	
					}
					else
					{
						anonHintStr = "Maximum Skill Level is " + SkillManager.instance.maxAnonLevel + ".\n";
					}
					if(curAnonUnlocksLeft > 0)
					{
						anonHintStr += "You can unlock " + curAnonUnlocksLeft + " more challenge";
						if(curAnonUnlocksLeft > 1) anonHintStr += "s";
						anonHintStr += "!";
					}
					else {
						anonHintStr += "Maximum challenge unlocks reached (" + maxAnonUnlocks + ")!";	
					}
					anonHintStr += "\n\n(Register FREE on game-portal.example for FULL access)";
					
					// Alternates the two styles every half second so the hint blinks.
					if(Mathf.Repeat(Time.time, 1f) < .5f)
					{
						GUI.Label(leftRect, anonHintStr, "challengeHint"); 
					} else {
						GUI.Label(leftRect, anonHintStr, "challengeHintHighlite");
					}
				}

				
			}
			
			GUI.EndGroup();
			/// END - LEFT /////////////////////////////////////////
			
			/// RIGHT /////////////////////////////////////////
			// Skill level
			leftRect.xMin = leftRect.xMax + margin;
			leftRect.width = rightWidth;
			leftRect.y = 0;
			leftRect.height = topHeight;
			GUI.BeginGroup(leftRect, "", "box" ); {
				{
					int numSkillLevels = SkillManager.instance.Level;
					int nextLevel = SkillManager.instance.Level+1;
									
					leftRect.x = 0;
					leftRect.y = 0;
					leftRect.height = 22;
					GUI.Label(leftRect, "Level " + numSkillLevels, "levelText");
				
					leftRect.yMin = leftRect.yMax;
					leftRect.height = 18;
					GUI.BeginGroup(leftRect);
					{
						DrawXPProgressBar(leftRect);
	
					}
					GUI.EndGroup();
					
					leftRect.y  += leftRect.height;
					leftRect.height = 16;
					int levelGoal = SkillManager.instance.GetXPGoalForLevel(nextLevel);
					string levelStr = "XP: " + SkillManager.instance.XP;
					// int.MaxValue means there is no further level, so the "/goal" part is left
					// out.
					if(levelGoal != int.MaxValue) {
						levelStr += "/" + levelGoal;
					}
					GUI.Label(leftRect, levelStr, "xpText");
					
					
					leftRect.y += leftRect.height;
					leftRect.height = 220;
					GUI.BeginGroup(leftRect);
					// After a level-up, the badge of the reached level flashes, shown Off for the
					// second quarter-second of each half-second. Otherwise the next level's Off
					// badge is shown as a preview.
					bool tex_off = false;
					int texIdx = numSkillLevels;
					// if we have leveled up - flash
					if(levelUp) {
						if(Mathf.Repeat(Time.time, 0.5f) > 0.25f) {
							tex_off = true;		
						}
					} else {
						texIdx += 1;
						tex_off = true;
					}
				
					Texture2D skillLevelTex = GetXPLevelTexture(texIdx, tex_off);
					if(skillLevelTex)
					{
						Rect texRect = new Rect(leftRect.width * 0.5f - skillLevelTex.width * 0.5f, 
												leftRect.height * 0.5f - skillLevelTex.height * 0.5f, 
												skillLevelTex.width, 
												skillLevelTex.height);
						GUI.DrawTexture(texRect, skillLevelTex);
					}
					GUI.EndGroup();
					
					leftRect.y += leftRect.height;
					leftRect.height = 32;
					
					if(levelUp) {
						GUI.BeginGroup(leftRect);
						{
							int width = 240;
							Rect descRect = new Rect(	leftRect.width * 0.5f - width * 0.5f, 
														0, 
														width, 
														leftRect.height);
							GUI.Label(descRect, SkillManager.instance.GetXPLevelDescription(numSkillLevels), "challengeHint"); 
						}
						GUI.EndGroup();
						
					}
					leftRect.y += leftRect.height;
					leftRect.height = 16;
					string nextLevelTitle = SkillManager.instance.GetXPLevelTitle(nextLevel);
					// An empty title for the next level hides the whole line.
					if(nextLevelTitle.Length > 0) {
						GUI.Label(leftRect, "Next Level: " + nextLevelTitle, "challengeHint");
					}
					

				}
			}
			GUI.EndGroup();
			/// END - RIGHT /////////////////////////////////////////
			
			
		}
		GUI.EndGroup();
		
			
		GUI.EndGroup();
	}
	
	/// <summary>
	/// One centred button, shown as a disabled label until the post-challenge audio is done. The
	/// unlock path goes to the unlock screen, which reports the round itself. The continue path
	/// reports here and picks the least-played challenge; ChangeState may redirect that choice
	/// through the advert.
	/// </summary>
	private void OnGUI_PostChallengeBottom () {
		Rect rect = new Rect(	bottomRect.width * 0.5f - uiBottomBtnWidth * 0.5f, 
								bottomRect.height * 0.5f - uiBottomBtnHeight * 0.5f, 
								uiBottomBtnWidth, 
								uiBottomBtnHeight);
		if(unlockAChallenge) {
			if(audioPostChallengeDone) {
				if(GUI.Button(rect, "Unlock New Challenge", "menubutton_enabled")) {
					PlayMouseClickOK();
					ChangeState(State.UnlockChallenge);
				}
			} else {
				GUI.Label(rect, "Unlock New Challenge", "menubutton_disabled");
			}
		} else {
			if(audioPostChallengeDone) {
				if(GUI.Button(rect, "Save & Continue", "menubutton_enabled")) {
					PlayMouseClickOK();
					UserManager.instance.ReportChallenge(	prevChallenge.challengeName, 
																(int)challengeScore,
																(int)challengeStars,
																(int)levelOnStartChallenge,
																(int)challengeXPEarned);
					SelectNextChallenge(FindNextChallenge());
				}
			} else {
				GUI.Label(rect, "Save & Continue", "menubutton_disabled");
			}
		}
	}
	
	/// <summary>
	/// -1 maps to index 6, the lock symbol. Any index beyond the array returns null and no mini
	/// star is drawn.
	/// </summary>
	private Texture2D GetMiniStarTexture(int level) {
		if(level < 0) {
			// -1 is used to denote a lock symbol
			level = 6;	
		}
		if(level >= 0 && level < uiTexMiniStars.Length) {
			return uiTexMiniStars[level];
		}
		return null;	
	}
	
	/// <summary>
	/// Shared by the select and unlock screens. The left box is a scroll list of 35 px buttons with
	/// 5 px spacing, so its content height is 40 per entry (320 px for 8). The right box shows the
	/// highlighted challenge and its action button.
	/// </summary>
	private void OnGUI_UnlockOrSelectChallengeTop () {
		float topHeight = 348;
		float botHeight = topRect.height - topHeight;
		Rect topHalfRect = new Rect(0, 0, topRect.width, botHeight);
		GUI.BeginGroup(topHalfRect);
		{
			string selectStr = "Select Challenge";
			if(state == State.UnlockChallenge) {
				selectStr = "Unlock Challenge";
			}
			Rect rect = new Rect (0, (topHalfRect.height * 0.5f) - 15, topHalfRect.width, 30);
			GUI.Label(rect, selectStr, "challengeTitle");
		}
		GUI.EndGroup();
		
		topHalfRect.y = topHalfRect.yMax;
		topHalfRect.height = topRect.height - botHeight;
		GUI.BeginGroup(topHalfRect);
		
		int leftWidth = 426;
		int rightWidth = 272;
		int margin = 20;
		int sum = leftWidth + rightWidth + margin;
		Rect centerRect = new Rect(	topHalfRect.width * 0.5f - sum * 0.5f, 0, sum, topHeight);
		GUI.BeginGroup(centerRect);
		{
			/// LEFT /////////////////////////////////////////
			Rect leftRect = new Rect(0,0, leftWidth, topHeight);
			GUI.BeginGroup(leftRect, "", "box"); {
				
				int borderSize = 5;
				int buttonH = 35;
				int buttonMarginV = 5;
				int buttonH_margin = buttonH + buttonMarginV;
				
				Rect outerRect = new Rect(borderSize, borderSize, 
										  leftRect.width  - borderSize*2, 
										  leftRect.height - borderSize*2);
						
				Rect innerRect = new Rect(0,0, 
										  outerRect.width-40, 
										  buttonH_margin*selectChallengeList.Count);
				
				scrollViewPosition = 
					GUI.BeginScrollView (	outerRect,
											scrollViewPosition, 
											innerRect
											);
				
				for(int i = 0; i < selectChallengeList.Count; i++) {
					Challenge challenge = selectChallengeList[i];
					string textureString = "button_normal";
					if(challenge.premium) {
						textureString = "button_premium";
					}
					
					Texture2D miniStarTextue = null;
					// A row looks locked when it cannot be unlocked on the unlock screen, or is
					// not unlocked on the select screen. Style names are built by appending
					// "selected" to the base name.
					if(		(state == State.UnlockChallenge && !CanUnlockChallenge(challenge)) || 
					   		(state == State.SelectChallenge && challenge.unlocked == false) ){
						textureString = "button_locked";
						if(challenge.premium) {
							textureString = "button_premiumlocked";
						}
						miniStarTextue = GetMiniStarTexture(-1);
					} 
					else if(state == State.SelectChallenge && challenge.unlocked == true)
					{
						miniStarTextue = GetMiniStarTexture(challenge.GetHighScoreStars());
					}
					if(challenge == selectedChallenge) {
						textureString += "selected";
					}
					
					int buttonW = (int)outerRect.width - 20;
					
					Rect buttonRect = new Rect(0, i*buttonH_margin, buttonW, buttonH);
					if(GUI.Button(buttonRect, challenge.challengeName, textureString)) {
						
						Challenge prevSelChl = selectedChallenge;
						selectedChallenge = challenge;
						
						bool playSound = true;
						// A second click on the same row within doubleClickTime acts as the action
						// button. On the unlock screen it unlocks before selecting.
						// CanSelectChallenge is still evaluated in UnlockChallenge state, because
						// the state only changes on the next Update.
						if(selectedChallenge == prevSelChl &&
							// if the last selected button was the same as now
							((Time.time - selectedChallengeClickTime) < doubleClickTime) &&
							// and double click time has not yet elapsed
							(CanSelectChallenge(challenge))
							// and we can select this challenge
							)
						{
							// Play mouse OK sound
							PlayMouseClickOK();
							if(state == State.UnlockChallenge) {
								// unlock challenge
								UnlockChallenge(challenge);
							}
							SelectNextChallenge(challenge);
							playSound = false;

						}
						
						if(playSound) {
							PlayMouseClick();
						}
						// Stamped on every click, so each click opens a new double-click window.
						selectedChallengeClickTime = Time.time;
						
					} // end - button

					// The mini star or lock is drawn over the right end of the button, 5 px from
					// its edge and centred vertically.
					if(miniStarTextue) {
						Rect miniStarRect = new Rect(	buttonRect.xMax-miniStarTextue.width-5, 
														buttonRect.yMin+buttonRect.height*0.5f-miniStarTextue.height*0.5f,
														miniStarTextue.width, 
														miniStarTextue.height);
						GUI.DrawTexture(miniStarRect, miniStarTextue);
					}
					
				} // end - for each challenge 
					
				GUI.EndScrollView();
			}
			GUI.EndGroup();
			/// END - LEFT /////////////////////////////////////////
			
			/// RIGHT /////////////////////////////////////////
			leftRect.xMin = leftRect.xMax + margin;
			leftRect.width = rightWidth;
			leftRect.y = 0;
			leftRect.height = topHeight;
			GUI.BeginGroup(leftRect, "", "box" ); {
				if(selectedChallenge) {
					
					leftRect.x = 0;
					leftRect.y = 0;
					leftRect.height = 30;
					GUI.Label(leftRect, selectedChallenge.challengeName.ToString(), "challengeDescTitle");
					
					leftRect.yMin = leftRect.yMax;
					leftRect.height = 70;
					GUI.Label(leftRect, selectedChallenge.description.ToString(), "challengeDescText");
					
					leftRect.yMin = leftRect.yMax;
					leftRect.height = 60;
					if(selectedChallenge.unlocked) {
						string bestScoreStr = "Best Score:";
						string guiStyle = "challengeDescTextCentered";
						
						
						GUI.Label(leftRect, bestScoreStr, guiStyle);
						
						leftRect.yMin = leftRect.yMax;
						leftRect.height = 40;
						GUI.Label(leftRect, selectedChallenge.HighScore.ToString(), "challengeDescScore");
						
						if(selectedChallenge.premium) {
							leftRect.yMin = leftRect.yMax;
							leftRect.height = 40;
							GUI.Label(leftRect, "NOTE: Premium members only.\nStars does NOT count toward unlocking new challenges.", "challengeDescTextCentered");
						}
						
					} else {
						
						GUI.Label(leftRect, "Available at:", "challengeDescTextCentered");
						
						if(selectedChallenge.premium) {
							leftRect.yMin = leftRect.yMax;
							leftRect.height = 90;
							GUI.Label(leftRect, "Premium members only\n(Spearheads and Frontliners)", "challengeDescTextCentered");
						} else {
							leftRect.yMin = leftRect.yMax;
							leftRect.height = uiTexAccumulatedStars.height;
							GUI.BeginGroup(leftRect);
							{
								int starTextWidth = 55;
								int starsMargin = starTextWidth + uiTexAccumulatedStars.width;
								Rect starMarginRect = new Rect(leftRect.width * 0.5f - starsMargin * 0.5f, 0, 
														 starTextWidth, 
														 uiTexAccumulatedStars.height);
								
								// For a locked non-premium challenge, shows the star total needed,
								// taken from starLevels at the challenge's starLevelIdx.
								int starLevel = GetStarLevel(selectedChallenge.starLevelIdx);
								GUI.Label(starMarginRect, starLevel.ToString() + " x", "challengeDescTextCentered");
								
								starMarginRect.x = starMarginRect.xMax;
								starMarginRect.width = uiTexAccumulatedStars.width;
								starMarginRect.height = uiTexAccumulatedStars.height;
								GUI.DrawTexture(starMarginRect, uiTexAccumulatedStars);
							}
							GUI.EndGroup();
							
							leftRect.yMin = leftRect.yMax;
							leftRect.height = 90;
							GUI.BeginGroup(leftRect);
							{
								Rect dependencyRect = new Rect(0, 0, leftRect.width, 20);
								GUI.Label(dependencyRect, "Challenge Dependencies:", "challengeDescTextCentered");
								
								dependencyRect.y = dependencyRect.yMax;
								dependencyRect.height = leftRect.height - dependencyRect.height;
								
								if(selectedChallenge.autoUnlock) {
									string autoUnlockStr = "Auto Unlocked";
									GUI.Label(dependencyRect, autoUnlockStr, "challengeDescTextCentered");
								} else {
									string depChlString = "None";
									// Only the first dependency's name is shown, even when there
									// are several.
									if(selectedChallenge.challengeDependencies.Length > 0) {
										depChlString = selectedChallenge.challengeDependencies[0].challengeName;
									}
									GUI.Label(dependencyRect, depChlString, "challengeDescTextCentered");
								}
							}
							GUI.EndGroup();
						}
					}
					
					leftRect.yMin = leftRect.yMax;
					leftRect.height = topHeight - leftRect.yMax;
					GUI.BeginGroup(leftRect);
					{
						int buttonW = 170;
						int buttonH = 50;
						// A 170 x 50 button centred 7 px above the bottom of the remaining space.
						Rect btnRect = new Rect(leftRect.width * 0.5f - buttonW * 0.5f, leftRect.height - buttonH - 7, buttonW, buttonH);
						// On the unlock screen, CanSelectChallenge reduces to CanUnlockChallenge,
						// so the button only appears for challenges that can be unlocked.
						if(state == State.UnlockChallenge) {
							if(CanSelectChallenge(selectedChallenge)) {
								if(GUI.Button(btnRect, "Unlock & Save", "menubutton_enabled")) {
									PlayMouseClickOK();
									UnlockChallenge(selectedChallenge);
									SelectNextChallenge(selectedChallenge);
								}	
							} else {
								GUI.Label(btnRect, "Locked", "menubutton_disabled");	
							}
						}
						else if(state == State.SelectChallenge) {
							if(!selectedChallenge || !selectedChallenge.unlocked) {
								GUI.Label(btnRect, "Locked", "menubutton_disabled");
							} else {
								
								if(GUI.Button(btnRect, "Select", "menubutton_enabled")) {
									PlayMouseClickOK();
									SelectNextChallenge(selectedChallenge);
								}
							}
						}
					}
					GUI.EndGroup();
				}
				
			}
			GUI.EndGroup();
			/// END - RIGHT /////////////////////////////////////////
		}
		GUI.EndGroup();
			
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Only Anonymous users get a bottom area, a blinking hint with their remaining unlocks; for
	/// other ranks it stays empty.
	/// </summary>
	private void OnGUI_UnlockOrSelectChallengeBottom () {
		if(UserManager.instance.UserRank == UserManager.UserRankType.Anonymous)
		{
			int w = 450; 
			int h = 50; 
				Rect hintRect = new Rect(	bottomRect.width * 0.5f - w * 0.5f, 
											bottomRect.height * 0.5f - h * 0.5f, 
											w, 
											h);
				
				string anonHintStr = "Playing as Guest: ";
				if(curAnonUnlocksLeft > 0)
				{
					anonHintStr += "You can unlock " + curAnonUnlocksLeft + " more challenge";
					if(curAnonUnlocksLeft > 1) anonHintStr += "s";
					anonHintStr += "!";
				} else {
					anonHintStr += "Maximum challenge unlocks reached (" + maxAnonUnlocks + ")!";	
				}
				anonHintStr += "\n\n(Register FREE on game-portal.example for FULL access)";
				if(Mathf.Repeat(Time.time, 1f) < .5f)
				{
					GUI.Label(hintRect, anonHintStr, "challengeHint"); 
				} else {
					GUI.Label(hintRect, anonHintStr, "challengeHintHighlite");
				}
		} // end - anon rank		

	}
	
	/// <summary>
	/// Unlocks the chosen challenge, plus every locked auto-unlock challenge whose starLevelIdx is
	/// at most curStarLevelIdx - 1; with curStarLevelIdx 2 that is indices 0 and 1. It then reports
	/// the round together with every unlocked name.
	/// </summary>
	private void UnlockChallenge(Challenge challenge) {
		//unlock challenge
		challenge.Unlock();
		
		List<string> auto = new List<string>();
		auto.Add(challenge.challengeName);				
		// unlock challenges that auto-unlocks when reaching starlevel
		List<Challenge> lockedChallenges = allChallenges.FindAll(PredIsLocked);
		foreach(Challenge lockedChl in lockedChallenges)
		{
			if(lockedChl.autoUnlock && lockedChl.starLevelIdx <= curStarLevelIdx-1)
			{
				lockedChl.Unlock();
				auto.Add(lockedChl.challengeName);
			}
		}
		
		// save changes to back-end
		if(UserManager.instance.UserRank == UserManager.UserRankType.Anonymous || curAnonUnlocksLeft > 0)
		{
			curAnonUnlocksLeft--;
		}
		UserManager.instance.ReportChallenge(	prevChallenge.challengeName, 
												(int)challengeScore,
												(int)challengeStars,
												(int)levelOnStartChallenge,
												(int)challengeXPEarned,
												auto);

	}
	
	/// <summary>
	/// Centres the chosen advert in the top area and draws nothing when no advert was available.
	/// </summary>
	private void OnGUI_AdvertisementTop () {
		if(uiTexCurAdvert) {
			Rect adRect = new Rect(	topRect.width * 0.5f - uiTexCurAdvert.width * 0.5f, 
										topRect.height * 0.5f - uiTexCurAdvert.height * 0.5f, 
										uiTexCurAdvert.width, 
										uiTexCurAdvert.height);
			GUI.DrawTexture(adRect, uiTexCurAdvert);
		}
	}
	
	private void OnGUI_AdvertisementBottom () {
		UserManager.UserRankType userRank = UserManager.instance.UserRank;
		Rect nextChallengeRect = new Rect(	bottomRect.width * 0.5f - uiBottomBtnWidth * 0.5f, 
											bottomRect.height * 0.5f - uiBottomBtnHeight * 0.5f, 
											uiBottomBtnWidth, 
											uiBottomBtnHeight);
		
		// Guests see a countdown instead of Continue. Example with 5 seconds and 1.2 s elapsed:
		// CeilToInt(1.2) = 2, so the label shows 1 + 5 - 2 = 4.
		if(userRank == UserManager.UserRankType.Anonymous && (Time.time - stateChangeTime) < adAnonCountdown) {
			int c = 1 + adAnonCountdown - Mathf.CeilToInt(Mathf.Clamp(Time.time - stateChangeTime, 0, adAnonCountdown));
			GUI.Label(nextChallengeRect, c.ToString(), "menubutton_disabled");
		}
		else {

			if(GUI.Button(nextChallengeRect, "Continue", "menubutton_enabled")) {
				PlayMouseClickOK();
				// Requested from Advertisement, so ChangeState does not redirect it and
				// PreChallenge follows.
				ChangeState(State.PreChallenge);
			}
		}
	}
	
	/// <summary>
	/// A 400 x 500 GUILayout area centred horizontally 55 px below the panel top. Each control
	/// reads its value from UserManager or Screen, and writes back when the user changes it.
	/// </summary>
	private void OnGUI_DrawSettingsMenu () {
		if(guiSettingsSkin) {
			GUI.skin = guiSettingsSkin;
		}
		
			int width = 400;
			int height = 500;
			Vector2 size = new Vector2(width, height);
			Rect titleRect = new Rect(	uiRect.width * 0.5f - size.x * 0.5f, 
										55,
										size.x, 
										size.y);
			
			GUILayout.BeginArea(titleRect);
			GUILayout.Label("Settings", "headline");
			GUILayout.BeginVertical();
				GUILayout.Label ("Video Settings:");
				GUILayout.BeginVertical("box");
					GUILayout.Label ("Goto Fullscreen:");
					GUILayout.BeginHorizontal();
							
					Resolution[] supportedResolutions = Screen.resolutions;
					Resolution selectedResolution;
					string resStr;
					if(supportedResolutions.Length > 0) {
						if (GUILayout.Button("<")) {
							if(idxScreenRes - 1 >= 0) {
								idxScreenRes--;
							}
						}
						if (GUILayout.Button(">")) {
							if(idxScreenRes + 1 < supportedResolutions.Length) {
								idxScreenRes++;
							}
						}
						// The clamp keeps the index valid even if the resolution list shrank since
						// the index was last set.
						idxScreenRes = Mathf.Clamp(idxScreenRes, 0, supportedResolutions.Length - 1);
						selectedResolution = supportedResolutions[idxScreenRes];
						resStr = selectedResolution.width + " x " + selectedResolution.height;
						if(selectedResolution.refreshRate != 0) {
							resStr += " @ " + selectedResolution.refreshRate + "hz";
						}
						GUILayout.Label(resStr);
						
						if(GUILayout.Button("Apply")) {
							// Apply always switches to fullscreen at the chosen size. "Exit
							// Fullscreen" returns to the desktop resolution captured in Awake.
							Screen.SetResolution(selectedResolution.width, selectedResolution.height, true);	
						}
					}
					GUILayout.EndHorizontal();
					if(Screen.fullScreen &&  GUILayout.Button("Exit Fullscreen")) {
						Screen.SetResolution(defaultResolution.width, defaultResolution.height, false);
					}
		
					GUILayout.Label("Quality Settings:");
					GUILayout.BeginHorizontal();		
					if(qualityLevels.Length > 0) {
						int currentQualityIdx = 0;
						// Finds the position of the current quality level in qualityLevels. The
						// arrows step from it, and the setting is only written when the index
						// changed.
						foreach(QualityLevel qual in qualityLevels) {
							if(qual == QualitySettings.currentLevel)
							{
								break;
							}
							++currentQualityIdx;			
						}
						int selectedQualityIdx = currentQualityIdx;
						if(GUILayout.Button("<")) {
							if(selectedQualityIdx-1 >= 0) {
								selectedQualityIdx--;
							}
						}
						if(GUILayout.Button(">")) {
							if(selectedQualityIdx+1 < qualityLevels.Length) {
								selectedQualityIdx++;
							}
						}
						
						if(currentQualityIdx != selectedQualityIdx) {
							QualitySettings.currentLevel = qualityLevels[selectedQualityIdx];
						}
						
						GUILayout.Label(QualitySettings.currentLevel.ToString());
					}
					GUILayout.EndHorizontal();
				GUILayout.EndVertical ();
				
				GUILayout.Label ("Audio Settings:");
				GUILayout.BeginVertical("box");
					GUILayout.Label("Volume:" );
					float audioVolume = UserManager.instance.AudioVolume;
					audioVolume = GUILayout.HorizontalSlider(audioVolume, 0.0f, 1.0f);
					// Volume and mute are only written back when they differ from the stored
					// values; mute goes through ToggleAudio.
					if(audioVolume != UserManager.instance.AudioVolume) 
					{
						UserManager.instance.AudioVolume = audioVolume;
					}
					
					bool muted = UserManager.instance.AudioMuted;
                    muted = GUILayout.Toggle(muted, "Toggle Mute (key \"m\")");
					if(muted != UserManager.instance.AudioMuted)
					{
						UserManager.instance.ToggleAudio();
					}
				GUILayout.EndVertical();
				
				GUILayout.Label ("Input Settings:");
				GUILayout.BeginVertical("box");
					GUILayout.BeginHorizontal();
						GUILayout.Label("Mouse Sensitivity:");
						Vector2 mouseSensitivity = UserManager.instance.MouseSensitivity;
						GUILayout.BeginVertical();
							Vector2 prevMouseSens = mouseSensitivity;
							mouseSensitivity.x = GUILayout.HorizontalSlider(mouseSensitivity.x, 1, 100);
							mouseSensitivity.y = GUILayout.HorizontalSlider(mouseSensitivity.y, 1, 100);
							GUILayout.BeginHorizontal();
							lockMouseSensXY = GUILayout.Toggle(lockMouseSensXY, "Lock Axis");
							// With the axes locked, whichever slider moved this frame drives the
							// other. If both moved, x wins.
							if(lockMouseSensXY) {
								if(mouseSensitivity.x !=prevMouseSens.x) {
									mouseSensitivity.y = mouseSensitivity.x;
								}
								else if(mouseSensitivity.y !=prevMouseSens.y) {
									mouseSensitivity.x =  mouseSensitivity.y;
								}
							}
						// Sensitivity and invert are written back every frame the menu is drawn,
						// whether or not they changed.
						UserManager.instance.MouseSensitivity = mouseSensitivity;
						bool invMouse = UserManager.instance.InvertMouse;
						UserManager.instance.InvertMouse = GUILayout.Toggle(invMouse, "Invert Mouse (Y-axis)");
				GUILayout.EndHorizontal();
					GUILayout.EndVertical();
				GUILayout.EndHorizontal();
				GUILayout.EndVertical();
				// Back closes the menu and re-locks the cursor only while the player controls the
				// pawn.
				if (GUILayout.Button ("Back", GUILayout.Height(30)))
				{
					ShowSettingsMenu (false);
					if(PawnIsUserControlled()) {
						Screen.lockCursor = true;
					}
				}
			GUILayout.EndVertical();
			GUILayout.EndArea();
	}
	
	/// <summary>
	/// The window is exactly the cursor texture's size, so the texture fills it from the window's
	/// origin.
	/// </summary>
	private void OnGUI_DrawCursorWindow (int windowID) {
		Rect drawRect = new Rect(0,0,texCursor.width,texCursor.height);
		GUI.DrawTexture(drawRect, texCursor);
	}

	/// <summary>
	/// A challenge can be unlocked when curStarLevelIdx - 1 is at least its starLevelIdx
	/// (starLevelIdx 1 needs two thresholds passed). It must also be neither auto-unlocking nor
	/// premium, and all its dependencies must be unlocked. Whether it is already unlocked is not
	/// checked.
	/// </summary>
	private bool CanUnlockChallenge(Challenge challenge) {
		
		// check if starlevel is high enough
		if(curStarLevelIdx-1 < challenge.starLevelIdx) {
			return false;
		}
		
		// auto unlocked challenges are not unlocked by the player
		if(challenge.autoUnlock) {
			return false;
		}
		
		// if challenge is premium
		if(challenge.premium) {
			return false;
		}
		
		// check if all challenge dependencies have been cleared
		foreach(Challenge depChlg in challenge.challengeDependencies) {
			if(!depChlg.unlocked) {
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// True as soon as any locked challenge passes CanUnlockChallenge.
	/// </summary>
	private bool UnlocksAvailable() {
		//check if any challenges can be unlocked
		List<Challenge> lockedChallenges = allChallenges.FindAll(PredIsLocked);
		foreach(Challenge lockedChl in lockedChallenges) {
			if(CanUnlockChallenge(lockedChl))
			{
				return true;
			}
		}
		return false;
	}
		
	/// <summary>
	/// Puts unlockable challenges before the others and treats two of the same kind as equal.
	/// </summary>
	private int CompareChallengesByUnlockStatus (Challenge c1, Challenge c2) {
		bool c1CanUnlock = CanUnlockChallenge(c1);
		bool c2CanUnlock = CanUnlockChallenge(c2);
		
		if(c1CanUnlock == c2CanUnlock)
			return 0;
		return c1CanUnlock ? -1: 1;		
	}	
	
	static bool PredIsUnlocked(Challenge c) {
		return c.unlocked == true;	
	}
	static bool PredIsLocked(Challenge c) {
		return c.unlocked == false;
	}
	/// <summary>
	/// Matches the challenges eligible for the manual unlock screen: locked, not auto-unlocking and
	/// not premium.
	/// </summary>
	static bool PredIsLockedAndNotAutoUnlock(Challenge c) {
		return (!c.unlocked && !c.autoUnlock && !c.premium);
	}


}
