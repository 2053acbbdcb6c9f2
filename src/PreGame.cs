using UnityEngine;

/// <summary>
/// Pre-game loading screen that streams the main scene and lets the player enter the game
/// </summary>
[ExecuteInEditMode]
public class PreGame : MonoBehaviour
{

    public string title = "Bullseye";
    public string version = "0.0.1"; 

    // Fading after being pressed
    Color alphaColor;

	public GUISkin guiSkin;

    // Loading progress of download (0-1)
    public float progress;

    // Beta text at the moment.
    public Texture2D texBeta;

    public Texture2D progressbarForeground;
    public Texture2D progressbarBackground;

	public Texture2D soundOn;
	public Texture2D soundOff;

	public Texture2D fulscreenOn;
	public Texture2D fulscreenOff;

	public Texture2D fadeTexture;

	// Timer that tells if we should still adjust out of sound, used when pressing the Play button
	float fadeDown = 0.0f;

    // UI positions
    float soundIconEdgeDistance = 5;
    float fullscreenIconEdgeDistance = 79;

	bool downloadFinished = false;

    void Start()
    {
		// Intentially keeping this check so that the main game can still run.
		if (Application.isPlaying)
		{
			// ExecuteInEditMode runs Start in the editor too, so subscribing and downloading
			// happen only in play mode.
			AdditiveSceneStreaming.StreamEventsSingleton.Instance.StreamFinished += new AdditiveSceneStreaming.StreamEvents.StreamFinishedEventHandler(StreamFinished);

			// Start the download
			StreamAdditiveSceneManager.instance.Download(StaticSceneBundle.mainScene);
		}

        // Used for fading - no red, green, blue and the alpha will be changed later on.
        alphaColor = new Color(0, 0, 0, 0);
    }

	void OnDestroy()
	{
		// A new delegate for the same method and target compares equal, so this removes the one
		// added in Start.
		AdditiveSceneStreaming.StreamEventsSingleton.Instance.StreamFinished -= new AdditiveSceneStreaming.StreamEvents.StreamFinishedEventHandler(StreamFinished);
	}

    void StreamFinished(object source, AdditiveSceneStreaming.StreamFinishedEventArgs e)
    {
		// Our level has finished loading, this is the main one:
		if (e.sceneBundle.sceneNames == StaticSceneBundle.mainScene.sceneNames)
		{
			// Program has been loaded, let them decide to proceed yes or no for the anonymous user account
			MessageDispatcher.Instance.PostMessage(new Message(this.gameObject, "OnReadyToLoadCenter"));			
			// This makes OnGUI show the Play button.
			downloadFinished = true;

			// Send level ending to main game
			string request = string.Format("GameStat,LoadEnd,{0}", Time.realtimeSinceStartup / CheatDetector.instance.getPlayRate());
			// The load time is divided by the play rate. For example, 12 s at a rate of 2 reports
			// 6.
			UserManager.instance.Request(request);
		}
    }

    void Update()
    {
		if (Application.isPlaying && StaticSceneBundle.mainScene.download != null)
		{
			float sceneProgress = StaticSceneBundle.mainScene.download.progress;

			// Posting only on change sends one OnResize per progress step rather than one per
			// frame.
			if (progress != sceneProgress)
			{
				// Update progress
				progress = sceneProgress;

				// Display progress in the progressbar texture, the update is done dynamically to the object
				MessageDispatcher.Instance.PostMessage(this.gameObject, "OnResize", new ResizeData(new Vector3(progress, 1, 1)));
			}
		}

		// Fading out
		if (fadeDown > 0)
		{
			// fadeDown counts up from the 0.01 set by the Play click, so the level loads about
			// 0.99 s later at timeScale 1.
			fadeDown += Time.deltaTime;

			// Fading end, load the level
			if (fadeDown >= 1.0f)
			{
				// This is called every frame while fadeDown stays at or above 1, until the new
				// level replaces this scene.
				Application.LoadLevel("MainGame");
			}
		}
    }

	void OnGUI()
	{
		GUI.depth = 0;

		if (texBeta)
		{
			Rect position = new Rect(0, 0, texBeta.width, texBeta.height);
			GUI.DrawTexture(position, texBeta, ScaleMode.StretchToFill, true);
		}

		// Current build
		Rect pos = new Rect(5, Screen.height - 20, 200, 20);
		GUI.Label(pos, "ver. 1.0.1");

		Texture2D soundIcon = UserManager.instance.AudioMuted ? soundOff : soundOn;

		if (soundIcon != null)
		{
			// Anchored to the bottom-right corner with a 5 px margin. For example, a 64 px icon on
			// a 1024x768 screen starts at x 955, y 699.
			Rect posGroup0 = new Rect(Screen.width - (soundIcon.width + soundIconEdgeDistance), Screen.height - (soundIcon.height + soundIconEdgeDistance), soundIcon.width, soundIcon.height + soundIconEdgeDistance);
			GUI.BeginGroup(posGroup0);

			Rect pos02 = new Rect(0, 0, soundIcon.width, soundIcon.height);
			if (GUI.Button(pos02, soundIcon, GUIStyle.none))
			{
				UserManager.instance.ToggleAudio();
			}

			GUI.EndGroup();
		}

		Texture2D fullscreenIcon = !Screen.fullScreen ? fulscreenOff : fulscreenOn;

		if (fullscreenIcon != null)
		{
			// Drawn at half the texture size, 79 px from the right so it sits left of the sound
			// icon. For example, a 64 px texture on a 1024 wide screen starts at x 913.
			Rect posGroup0 = new Rect(Screen.width - ((fullscreenIcon.width * 0.5f) + fullscreenIconEdgeDistance), Screen.height - ((fullscreenIcon.height * 0.5f) + soundIconEdgeDistance), fullscreenIcon.width * 0.5f, (fullscreenIcon.height * 0.5f) + fullscreenIconEdgeDistance);
			GUI.BeginGroup(posGroup0);

			Rect pos02 = new Rect(0, 0, fullscreenIcon.width * 0.5f, fullscreenIcon.height * 0.5f);
			if (GUI.Button(pos02, fullscreenIcon, GUIStyle.none))
			{
				UserManager.instance.ToggleFullscreen();
			}

			GUI.EndGroup();
		}

		float button_size = 400;

		// No play button until we are ready
		if (downloadFinished)
		{
			// An invisible 400 px button centred on screen. For example, 1024x768 gives x 312, y
			// 184.
			Rect posPlay = new Rect(Screen.width / 2 - button_size / 2, Screen.height / 2 - button_size / 2, button_size, button_size);

			// Once the fade has begun, further clicks are ignored.
			if (GUI.Button(posPlay, "", GUIStyle.none) && fadeDown == 0)
			{
				// Any positive value starts the timer in Update and blocks further clicks.
				fadeDown += 0.01f;
				string request = string.Format("GameStat,GameEnter,{0}", Time.realtimeSinceStartup);
				UserManager.instance.Request(request);
			}
		}

		// Custom fade down
		if (fadeDown > 0)
		{
			if (guiSkin)
			{
				GUI.skin = guiSkin;
			}

			// A lower depth draws above other OnGUI scripts, so the fade covers the icons and
			// button.
			GUI.depth = -1;

			// Alpha follows fadeDown, so the black cover goes from clear to opaque as fadeDown
			// reaches 1.
			alphaColor.a = fadeDown;

			// Also adjust the global audio volume as we fade out
			if ((1.0f - fadeDown) < AudioListener.volume)
			{
				// Volume only ever drops here. For example, at volume 0.5 nothing changes until
				// fadeDown passes 0.5, then the volume follows 1 - fadeDown down to 0.
				UserManager.instance.AudioVolume = 1.0f - fadeDown;
			}

			GUI.color = alphaColor;

			Rect posCoverScreen = new Rect(0, 0, Screen.width, Screen.height);
			GUI.DrawTexture(posCoverScreen, fadeTexture, ScaleMode.StretchToFill, true);

			// Load text
			float labelWidth = 300;
			float labelHeight = 100;

			Color originalColor = new Color(1, 0, 0, fadeDown);

			GUI.color = originalColor;
			Rect loadingPos = new Rect((float)Screen.width / 2f - labelWidth / 2f, (float)Screen.height / 2f - labelHeight / 2f, labelWidth, labelHeight);
			GUI.Label(loadingPos, "Initializing Bullseye");
		}
		else
		{
			// Reset so a later fade starts transparent.
			alphaColor.a = 0;
		}
	}
}
