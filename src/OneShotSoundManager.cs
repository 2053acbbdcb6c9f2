/*
 * Plays fixed one-shot sounds at a world position for a target popping up, popping down, being
 * clicked and being shot. Callers reach the scene's component through the static instance
 * property, which searches the scene once, caches the result and logs when none is found. Each
 * play method does nothing when its AudioEvent is not assigned.
 */
using UnityEngine;

public class OneShotSoundManager : MonoBehaviour
{
    public AudioEvent popUpSound;
    public AudioEvent popDownSound;
    public AudioEvent targetShotSound;
    public AudioEvent targetClickSound;

    public static OneShotSoundManager instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(OneShotSoundManager)) as OneShotSoundManager;

                if (s_Instance == null)
                {
                    Debug.Log("Could not locate an OneShotSoundManager object. You have to have exactly one OneShotSoundManager in the scene.");
                }
            }

            return s_Instance;
        }
    }

    public void PlayPopUpSoundAt(Vector3 position)
    {
        // Unity's bool check is false for an unassigned or destroyed AudioEvent, so a missing
        // sound is skipped instead of throwing.
        if (popUpSound)
            popUpSound.PlayClipAtPosition(position);
    }

    public void PlayPopDownSoundAt(Vector3 position)
    {
        if (popDownSound)
            popDownSound.PlayClipAtPosition(position);
    }

    public void PlayTargetClickSoundAt(Vector3 position)
    {
        if (targetClickSound)
            targetClickSound.PlayClipAtPosition(position);
    }

    public void PlayTargetShotSoundAt(Vector3 position)
    {
        if (targetShotSound)
            targetShotSound.PlayClipAtPosition(position);
    }
    
    private static OneShotSoundManager s_Instance = null;
}
