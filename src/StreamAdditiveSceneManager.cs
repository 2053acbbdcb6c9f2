using System.Collections;
using UnityEngine;

public class StreamAdditiveSceneManager : MonoBehaviour
{
	private static StreamAdditiveSceneManager s_Instance;

	public bool downloadActive;

	public static StreamAdditiveSceneManager instance
	{
		get
		{
			// Auto-load the object if we don't have it.
			// This is only called when the class has been accessed directly, e.g. not through inheritance. 
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(StreamAdditiveSceneManager)) as StreamAdditiveSceneManager;
			}

			return s_Instance;
		}
	}

	/// <summary>
	/// Clearing the cached instance makes the next access look it up again.
	/// </summary>
	void OnApplicationQuit()
	{
		// release reference on exit
		s_Instance = null;
	}

	public void Download(StaticSceneBundle.SceneBundle scene)
	{
		StartCoroutine(StartDownload(scene));
	}

	private IEnumerator StartDownload(StaticSceneBundle.SceneBundle scene)
	{
		// Set before the first yield, so loading is already true when Download returns.
		scene.loading = true;

		if (!Application.isEditor)
		{
			// Start a download of the given URL
			if (scene.url.IndexOf("file://") == 0 || scene.url.IndexOf("http://") == 0)
			{
				// A URL with its own scheme is fetched as given, but the platform branches below
				// may replace this download.
				scene.download = new WWW(scene.url);
			}

			// Load file from HTTP
			if (Application.platform == RuntimePlatform.WindowsWebPlayer ||
							Application.platform == RuntimePlatform.OSXWebPlayer)
			{
				GUIConsole.instance.addEntry("Application.srcValue: " + Application.srcValue);
				GUIConsole.instance.addEntry("Application.absoluteURL: " + Application.absoluteURL);
				GUIConsole.instance.addEntry("scene.url: " + scene.url);

				// We need to remove the page part and only leave the base directory
				string baseurl = Application.absoluteURL;
				string request = "bullseye.unity3d";
				int pos = baseurl.IndexOf(request);
				// Hosted under another file name, the base directory ends at the last slash.
				if (pos < 0)
					pos = baseurl.LastIndexOf('/') + 1;
				// Keeps everything before the bundle file name. For example,
				// "a/b/bullseye.unity3d" gives "a/b/".
				baseurl = baseurl.Substring(0, pos);
				GUIConsole.instance.addEntry("baseurl: " + baseurl);
				// no need for slash (/) before scene.url as it is included
				scene.download = new WWW(baseurl + scene.url);
			}
			else
			// Load file from local directory
			if (Application.platform == RuntimePlatform.OSXEditor)
			{
				scene.download = new WWW("file://" + Application.dataPath + "/../" + scene.url);
			}
			else
			if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
			{
				// Standalone players treat scene.url as a file path.
				scene.download = new WWW("file://" + scene.url);
			}
		}
		else
		{
			GUIConsole.instance.addEntry("We are in editor");
		}

		// Send the download started event
		AdditiveSceneStreaming.StreamEventsSingleton.Instance.OnStreamStarted(new AdditiveSceneStreaming.StreamStartedEventArgs(scene));

		// Skip waiting while in editor and use the already loaded instance to save time
		if (!Application.isEditor)
		{
			// Suspends until the download completes, so assetBundle is read only after that.
			yield return scene.download;
			scene.assetBundle = scene.download.assetBundle;
		}
		else
		{
			// Wait for a frame before downloading, this way we can handle first loading screen easily
			yield return new WaitForEndOfFrame();
			// Special hack while running in editor. Loading from HTTP will cause us to lose all tweened object in the scene background.
			// This is due to the fact that we need to reload the level at the end of the download stream. Since the assets are cached when the reload happens
			// we avoid this problem while testing in editor.
		}

		// Downloading events and states
		downloadActive = false;
		// Send the download finished event
		AdditiveSceneStreaming.StreamEventsSingleton.Instance.OnStreamFinished(new AdditiveSceneStreaming.StreamFinishedEventArgs(scene));
		// These flags are set only after the finished event, so its handlers still see loading as
		// true.
		scene.loading = false;
		scene.finishedLoading = true;
	}
}
