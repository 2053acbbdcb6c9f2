using UnityEngine;

public class SMGControl : MonoBehaviour
{
    AnimationState anim;

    private static SMGControl s_Instance;

    public static SMGControl instance
    {
        get
        {
            // Auto-load the object if we don't have it.
            // This is only called when the class has been accessed directly, e.g. not through inheritance. 
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(SMGControl)) as SMGControl;

                if (s_Instance == null)
                {
                    Debug.Log("Could not locate an SMGControl object. You have to have exactly one SMGControl in the scene.");
                }
            }

            return s_Instance;
        }
    }

    void Start()
    {
        // Reload runs on layer 10 and clamps at its last frame. Starting at normalizedTime 1
        // leaves it finished until TriggerReload rewinds it.
        anim = animation["Reload"];
        anim.layer = 10;
        anim.enabled = true;
        anim.wrapMode = WrapMode.ClampForever;
        // Speed scales with the reload skill. For example, a skill factor of 2 gives 0.6757 of
        // normal speed.
        anim.normalizedSpeed = 0.33783785f * SkillManager.instance.GetReloadSpeed();
        anim.normalizedTime = 1;
    }

    public void TriggerReload()
    {
        // The reload skill may have risen since Start.
        anim.normalizedSpeed = 0.33783785f * SkillManager.instance.GetReloadSpeed();
        // Rewinding to 0 replays the clamped clip from the start.
        anim.normalizedTime = 0;
    } 
}
