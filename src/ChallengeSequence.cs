/*
 * Runs its child stages one after another, activating the next once the current stage reports
 * Deactivated, and destroys its own game object after the last one; Challenge treats that
 * destruction as finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This component is owned by challenge and can contain a number of level-configurations
/// which play out sequentially.
/// </summary>
public class ChallengeSequence : MonoBehaviour
{
	AO_Stage currentStage;
	
	List<AO_Stage> stages = new List<AO_Stage>();
	int stageIdx = -1;
	
	string levelName;

	public string LevelName {
		get {
			return levelName;
		}
	}

	void Start () {
		levelName = Application.loadedLevelName;
		foreach(Transform childGamObj in transform)
		{
			AO_Stage child = childGamObj.GetComponent<AO_Stage>();
			if(child)
			{
				stages.Add (child);
			}
		}
		
		// With no challenge manager in the scene, the main level is loaded additively so the
		// challenge can run on its own.
		ChallengeManager cmgr = FindObjectOfType(typeof(ChallengeManager)) as ChallengeManager;
		if(cmgr == null)
		{
			print ("playing challenge in debug-mode");
			
			StartCoroutine(LoadMainLevel ());
		}
			
	}
	
	IEnumerator LoadMainLevel()
	{
		Application.LoadLevelAdditive("MainGame");
		// Waits frame by frame until loading finishes before touching the game state.
		while(Application.isLoadingLevel)
		{
			yield return 0;
		}

		// Debugging strategy hud
		GameState.currentState.rounds = 10;
		GameState.currentState.roundTime = 1.0f;
	}
	
	public void StartChallengeSequence()
	{
		ActivateNextStage();
	}

	void ActivateNextStage ()
	{
		if(stageIdx+1 < stages.Count)
		{
			currentStage = stages[++stageIdx];
			currentStage.Activate();
		}
		else
		{
			Destroy (this.gameObject);
		}
	}
	
	void Update()
	{
		if(currentStage != null && currentStage.CurrentState == ActivatableObject.State.Deactivated)
		{
			ActivateNextStage();
		}
	}
}
