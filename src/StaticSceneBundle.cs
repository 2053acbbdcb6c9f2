/*
 * Describes a downloadable scene bundle: its URL, name, scene names and loading flags. One shared
 * static instance points at the main game bundle.
 */
using UnityEngine;

public class StaticSceneBundle {

	public class SceneBundle
	{
		public string url;
		public string name;
		public string[] sceneNames;
		
		public AssetBundle assetBundle;
		public WWW download;
		
		private bool _loading = false;
		/// <summary>
		/// In the editor this reports Unity's own level-loading flag and ignores the setter. In a
		/// build it returns whatever value was last assigned.
		/// </summary>
		public bool loading {
			get { 
				if(Application.isEditor)
					return Application.isLoadingLevel;
				else
					return _loading;
			}
			set { _loading = value; } 
		}
		
		public bool finishedLoading = false;		
		
		public SceneBundle(string _url, string _name)
		{
			// The URL is stored in lower case whatever case is passed in.
			url = _url.ToLower();
			name = _name;
		}
	}
	
	/// <summary>
	/// Shared descriptor created once by the static initializer and reachable from anywhere.
	/// </summary>
	public static SceneBundle mainScene = new SceneBundle("MainGame.unity3d", "maingame");
}
