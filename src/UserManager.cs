using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Singleton for server traffic and settings. Every request is coded into a "req" form field and
/// posted to sBaseUrl.
/// </summary>
public class UserManager : MonoBehaviour
{
	public string sBaseUrl;
	public string sSecretKey;
	public bool Debugmode;
	public GameObject console;

	public enum UserRankType
	{
		Anonymous=0,
		Registered=1,
		Frontliner=2,
		Spearhead=3
	}


	public class ChallengeData {
		public string challengeName;
		public int highscore;
	}

	public delegate void Callback(string data);
	public delegate void UserDataHandler();

	private Dictionary<string, ChallengeData> challenges;

	private int userID;
	private int userXP;
	private UserRankType userRank;
	private bool userInitialized;
	private bool userOnline;

	// Audio and input 
	bool mouseInvert;
	Vector2 mouseSensitivity;
	bool audioMuted;
	float audioVolume;

	// Resolution
	private Resolution defaultResolution;

	public event UserDataHandler OnUserData;

	public bool InvertMouse
	{
		get { return mouseInvert; }
		set { mouseInvert = value; }
	}
	public Vector2 MouseSensitivity
	{
		get { return mouseSensitivity; }
		set { mouseSensitivity = value; }
	}
	public bool AudioMuted
	{
		get { return audioMuted; }
		set { audioMuted = value; }
	}
	public float AudioVolume
	{
		get { return audioVolume; }
		set { 
			audioVolume = value;
			// While muted the listener stays at 0, and the stored volume applies on unmute.
			if(!audioMuted) AudioListener.volume = audioVolume;
		}
	}


	public UserRankType UserRank
	{
		get { return userRank; }
	}
	public int XP
	{
		get { return userXP; }
	}
	public Dictionary<string, ChallengeData> Challenges
	{
		get { return challenges; }
	}
	public bool UserInitialized
	{
		get { return userInitialized; }
	}

	private static UserManager s_Instance;

	public static UserManager instance
	{
		get
		{
			// Auto-load the object if we don't have it.
			// This is only called when the class has been accessed directly, e.g. not through inheritance. 
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(UserManager)) as UserManager;

				if (s_Instance == null)
				{
					Debug.Log("Could not locate an UserManager object. You have to have exactly one UserManager in the scene.");
				}
			}

			return s_Instance;
		}
	}

	private void Awake()
	{
		GameObject anob = (GameObject) Instantiate(console);
		anob.transform.parent = transform;

		if (sBaseUrl == "") MonoBehaviour.print("BaseUrl cannot be empty.");
		if (sSecretKey == "") MonoBehaviour.print("sSecretKey cannot be empty.");

		userID = 0;
		userXP = 0;
		userRank = UserRankType.Anonymous;
		userInitialized = false;
		userOnline = false;
		challenges = new Dictionary<string, ChallengeData>();
		mouseSensitivity = new Vector2(50, 50);

		GUIConsole.instance.addEntry("Reporting to : " + sBaseUrl);
	}

	/// <summary>
	/// defaultResolution is read once here and used whenever fullscreen is left.
	/// </summary>
	private void Start()
	{
		// Get the default resolution
		defaultResolution = Screen.currentResolution;

		// On start identify yourself to the CMS
		Request("Who", new Callback(this.WhoCallback));
		
		// Send level beginning to main game
		Request("GameStat,LoadBegin");
	}

	void Update()
	{
		if (Input.GetKeyDown("m"))
		{
			instance.ToggleAudio();
		}

		// Make the game full screen when pressing alt + enter.
		if (Input.GetKey("left alt") && Input.GetKeyDown("return"))
		{
			ToggleFullscreen();
		}
	}

	public void ToggleAudio()
	{
		audioMuted = !audioMuted;
		AudioListener.volume = audioMuted ? 0.0f : audioVolume;
	}

	public void MuteAudio()
	{
		// Leaves audioMuted untouched, so UnmuteAudio restores the user's own choice.
		AudioListener.volume = 0.0f;
	}

	public void UnmuteAudio()
	{
		AudioListener.volume = audioMuted ? 0.0f : audioVolume;
	}

	public void ToggleFullscreen()
	{
		if (Screen.fullScreen)
		{
			Screen.SetResolution(defaultResolution.width, defaultResolution.height, false);
		}
		else
		{
			// The cast truncates the seconds. For example, 12.7 reports 12.
			string request = string.Format("GameStat,FullscreenBefore,{0}", (int)Time.realtimeSinceStartup);
			instance.Request(request);

			Resolution resol = Screen.currentResolution;

			Screen.SetResolution(resol.width, Screen.currentResolution.height, true);
			instance.Request("GameStat,FullscreenAfter");
		}
	}

	public int GetChallengeHighScore(string challengeName)
	{
		ChallengeData test = null;
		// Unknown challenges report a high score of 0.
		if(challenges.TryGetValue(challengeName, out test))
			return test.highscore;
		return 0;
	}

	public void ReportChallenge(string challengeName, int score, int stars, int level, int xp_earned, List<string> unlocks)
	{
		// Nothing is sent until WhoCallback has marked the user online.
		if(userOnline)
		{
			// Build REQ1, see UserManager.as in Flash code
			string request = string.Format("ChalEnded,{0},{1},{2},{3},{4},{5},{6},{7}",
				SkillManager.instance.XP,
				SkillManager.instance.Level,
				challengeName,
				score,
				stars,
				level,
				CheatDetector.instance.getCheatAssessment(),
				xp_earned);

			// Then build REQ2, see ChalComplete.as in Flash code
			if (userInitialized && userRank != UserRankType.Anonymous)
			{
				if (unlocks != null)
				{
					foreach (string unlock in unlocks)
					{
						// Each unlock is appended as one more comma field.
						request += ("," + unlock);                        
					}
				}

				GUIConsole.instance.addEntry(request);
				Request(request);
			}
			else
			{
				// Send as REQ1, see ChalComplete.as in Flash code
				string finalrequest = string.Format("GameStat,{0}", request);
				Request(finalrequest);
			}
		}
	}

	public void ReportChallenge(string challengeName, int score, int stars, int level, int xp_earned)
	{
		ReportChallenge(challengeName, score, stars, level, xp_earned, null);
	}

	private void WhoCallback(string codedData)
	{
		string data = decode(codedData);
		GUIConsole.instance.addEntry(data);

		// Handle response
		// Format: id(num),rank(,string),XP(,num),levelbeaten(,(s)num)
		if (data.Length > 0)
		{
			string[] fields = data.Split(',');

			if (fields.Length >= 3)
			{
				// TryParse leaves userID at 0 on failure, and the user then stays offline.
				if (int.TryParse(fields[0], out userID))
				{
					// User already known
					if (userID > 0)
					{
						int tmpVal = 0;

						if (int.TryParse(fields[1], out tmpVal))
						{
							userRank = (UserRankType)tmpVal;
						}

						if (int.TryParse(fields[2], out tmpVal))
						{
							userXP = tmpVal;
						}

						// Scanning starts at field 2, and only fields holding '|' count, so the
						// plain XP field is skipped. For example, "c1|250" records c1 with 250,
						// and an unparsable score stays 0.
						for (int i = 2; i < fields.Length; i++)
						{
							string[] levelData = fields[i].Split(new char[] { '|' }, 2);

							if (levelData.Length == 2)
							{
								ChallengeData data1 = new ChallengeData();
								data1.challengeName = levelData[0];

								int tmpInt = 0;
								if (int.TryParse(levelData[1], out tmpInt))
								{
									data1.highscore = tmpInt;
								}
								
								// Dictionary.Add throws on a challenge name that is repeated.
								challenges.Add(data1.challengeName, data1);
								GUIConsole.instance.addEntry(data1.challengeName + ": " + data1.highscore);
							}
						}
					}
					else // userID == 0
					{
						userRank = UserRankType.Anonymous;
					}

					userOnline = true;
				}
			}
		}

		if (!userOnline)
		{
			GUIConsole.instance.addEntry("Running offline...");
		}

		GUIConsole.instance.addEntry("User: ID=" + userID + " Rank=" + Enum.GetName(typeof(UserRankType), userRank) + " XP=" + userXP);

		// Set even when offline, so OnUserData listeners run whether or not the server answered.
		userInitialized = true;

		// Call the user data delegate
		if (OnUserData != null) {
			OnUserData();
		}

	}

	public void Request(string req)
	{
		Request(req, null);
	}

	public void Request(WWWForm wForm, string req)
	{
		Request(wForm, req, null);
	}

	public void Request(string req, Callback callback)
	{
		WWWForm wForm = new WWWForm();
		Request(wForm, req, callback);
	}

	private string encode(string input)
	{
		string output = "";
		for (int i = 0; i < input.Length; i++)
		{
			// Each character is XORed with the key character at i mod key length and written as a
			// decimal number. The numbers are comma-separated, so three characters give three
			// numbers.
			output += input[i] ^ sSecretKey[i % sSecretKey.Length];
			if (i < input.Length - 1)
				output += ",";
		}

		return output;
	}
	
	private string decode(string input)
	{
		if (input.Length == 0) return "";

		string[] codedBytes = input.Split(',');

		string output = "";

		for (int i = 0; i < codedBytes.Length; i++)
		{
			// A body that isn't the coded list, such as an error page, decodes to nothing.
			int code;
			// Each number is XORed back with the same key position, which reverses encode.
			if (!int.TryParse(codedBytes[i], out code)) return "";
			output += (char) (code ^ sSecretKey[i % sSecretKey.Length]);
		}

		return output;
	}
	 
	public void Request(WWWForm wForm, string req, Callback callback)
	{
		// Only req is coded, and any other fields already in wForm are sent as they are.
		wForm.AddField("req", encode(req));

		StartCoroutine(Handle(new WWW(sBaseUrl, wForm), callback));
	}

	public IEnumerator Handle(WWW www, Callback callback)
	{
		yield return www;

		if (callback != null)
		{
			string data = "";
			// On error the callback still runs, with an empty string.
			if (www.error == null)
			{
				data = www.data;
			}

			// When a callback is referenced, we must indicate that the data is coming from
			// the server and thus cannot be unsubscribed safely. The server will eventually respond
			// and the callback cannot process the event since it is no longer created on the stage.
			// At this point, we cannot support the unsubscription of events. Coders must know that
			// if they have callbacks, they will be executed BEFORE the scene unloads.
			callback(data);
		}

		// Now destroy the WWW object
		www.Dispose();
	} 
}
