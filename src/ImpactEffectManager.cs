/*
 * Maps a PhysicMaterial to an impact particle emitter and an audio event through three parallel
 * arrays: the index of a material in physicMaterials picks the entry at the same index in the
 * other two. Awake checks that the arrays have equal length and records the result in initialized.
 * Lookups fall back to the default emitter and audio event when that check failed or the material
 * is null or not listed. The static instance property finds the scene's component on first use and
 * caches it.
 */
using UnityEngine;

public class ImpactEffectManager : MonoBehaviour
{
    public PhysicMaterial[] physicMaterials;
    public CombinedParticleEmitters[] combinedParticleEmitters;
    public AudioEvent[] audioEvents;
    public CombinedParticleEmitters defaultParticleEmitter;
    public AudioEvent defaultAudioEvent;

    private bool initialized = false;

    public static ImpactEffectManager instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(ImpactEffectManager)) as ImpactEffectManager;

                if (s_Instance == null)
                {
                }
            }

            return s_Instance;
        }
    }

    void Awake()
    {
        if ( (physicMaterials.Length != combinedParticleEmitters.Length) || (physicMaterials.Length != audioEvents.Length) )
        {
            Debug.LogError("ImpactEffectManager: All impact arrays must be of equal size!");
            initialized = false;
        }
        else
        {
            initialized = true;
        }
    }

    /// <summary>
    /// Linear search by reference; a material listed twice always resolves to its first slot. A
    /// null or destroyed material fails Unity's bool check and gets -1.
    /// </summary>
    private int GetPhysicMaterialIndex(PhysicMaterial physicMaterial)
    {
        if (physicMaterial)
        {
            for (int i = 0; i < physicMaterials.Length; ++i)
            {
                if (physicMaterials[i] == physicMaterial)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    public CombinedParticleEmitters GetParticleEmitter(PhysicMaterial physicMaterial)
    {
        int index = GetPhysicMaterialIndex(physicMaterial);

        // When the lengths differ, initialized stays false, so no index from physicMaterials is
        // used to read the other, possibly shorter, arrays.
        if (index >= 0 && initialized)
        {
            return combinedParticleEmitters[index];
        }
        else
        {
            return defaultParticleEmitter;
        }
    }

    public AudioEvent GetAudioEvent(PhysicMaterial physicMaterial)
    {
        int index = GetPhysicMaterialIndex(physicMaterial);

        if (index >= 0 && initialized)
        {
            return audioEvents[index];
        }
        else
        {
            return defaultAudioEvent;
        }
    }
    
    private static ImpactEffectManager s_Instance = null;
}
