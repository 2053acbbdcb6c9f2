/*
 * Spawns a copy of the prefab at this object's position and rotation once the key phrase is typed
 * in order; a wrong key restarts matching from the first character.
 */
using UnityEngine;


public class SpawnPrefabOnKeyPresses : MonoBehaviour {

	int keyPhraseIndex;

	public string keyPhrase = "qwe";

	public GameObject originalPrefab;

	void Update () 
	{
		if(Input.anyKeyDown && keyPhrase.Length > 0)
		{
			if(Input.GetKeyDown(keyPhrase.Substring(keyPhraseIndex,1)))
			{
				keyPhraseIndex++;
				
				if(keyPhraseIndex == keyPhrase.Length)
				{
					Debug.Log("Keyphrase pass");
					keyPhraseIndex = 0;
                    if (originalPrefab)
                    {
                        Instantiate(originalPrefab, transform.position, transform.rotation);
                    }
				}
			}
			else
				keyPhraseIndex = 0;
		}
	}
}
