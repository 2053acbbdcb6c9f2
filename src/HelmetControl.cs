using UnityEngine;

/// <summary>
/// The player's helmet: its animation plays once at start, and the HUD waits until it is done.
/// </summary>
public class HelmetControl : MonoBehaviour
{
    private bool started;

    private static HelmetControl s_Instance;

    public static HelmetControl instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(HelmetControl)) as HelmetControl;

                if (s_Instance == null)
                {
                    Debug.Log("Could not locate an HelmetControl object. You have to have exactly one HelmetControl in the scene.");
                }
            }

            return s_Instance;
        }
    }

    void Start()
    {
        animation.Play();
        started = true;
    }

    public bool Ready()
    {
        return started && !animation.isPlaying;
    }
}
