using UnityEngine;

/// <summary>
/// The player's helmet: its animation plays once at start, and the HUD waits until it is done.
/// </summary>
public class HelmetControl : MonoBehaviour
{
    private bool started;

    // SMGControl already looks the helmet up.
    public static HelmetControl instance
    {
        get
        {
            return SMGControl.instance;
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
