/*
 * Tracks the player's XP and level and turns the level into weapon abilities. After UserManager
 * raises its user-data event, its XP arrives through AddXP. AddXP raises the level from the
 * xpLevels thresholds, holds users of rank 0 at maxAnonLevel, and notifies OnLevelUp subscribers
 * when the level changes. Awake builds skill tables of six steps each; the getters pick a step or
 * unlock a feature by fixed level thresholds.
 */
using UnityEngine;
using static PuppetMaster;

public partial class SkillManager : MonoBehaviour
{
    private ProtectedVaribles.Encrypted< int > totalXP = 0;
    private ProtectedVaribles.Encrypted<int> currentXPLevel = 0;
    /// <summary>
    /// xpLevels[i] is the XP needed for level i and must rise from entry to entry; titles and
    /// descriptions are indexed by level as well.
    /// </summary>
    public int[] xpLevels;
    public string[] xpLevelTitle;
    public string[] xpLevelDescription;

    /// <summary>
    /// Users of rank 0 stop progressing at this level.
    /// </summary>
    public int maxAnonLevel = 4;

    //delegate
    public delegate void LevelUpHandler();
    //event
    public event LevelUpHandler OnLevelUp
    {
        add { bc += value; }
        remove { bc -= value; }
    }

    /// <summary>
    /// Handlers added through OnLevelUp are stored here and called by NotifyObservers.
    /// </summary>
    private LevelUpHandler bc;

    public int XP { get { return (int)totalXP; } }
    public int Level { get { return (int)currentXPLevel; } }

    Accuracy[] accuracySkills;

    PuppetSkill[] puppetSkills;

    PerlinSkill[] perlinSkills;

    public static SkillManager instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(SkillManager)) as SkillManager;

                if (s_Instance == null)
                {
                    Debug.Log("Could not locate an SkillManager object. You have to have exactly one SkillManager in the scene.");
                }
            }

            return s_Instance;
        }
    }

    void Awake()
    {
        InitAccuracySkills();
        InitPuppetSkills();
        InitPerlinSkills();
    }
	
    void Update()
    {
    }

    void InitAccuracySkills()
    {
        int numSteps = 6;
        accuracySkills = new Accuracy[numSteps];

        for(int i = 0; i < numSteps; ++i)
        {
            accuracySkills[i] = new Accuracy();

            float lo = 0.55f;
            float hi = 0.9f;
            // Each value goes linearly from lo at step 0 to hi at step 5. For example,
            // contractionSpeed at step 2 is (0.9*2 + 3*0.55) / 5 = 0.69.
            accuracySkills[i].contractionSpeed = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 1.0f;
            hi = 0.1f;
            accuracySkills[i].perShotInaccuracy = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 5.5f;
            hi = 3.0f;
            accuracySkills[i].maxOuterRing = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 0.1f;
            hi = 0.01f;
            accuracySkills[i].baseInaccuracy = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 0.45f;
            hi = 0.9f;
            accuracySkills[i].contractionSpeedHip = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 3.0f;
            hi = 0.5f;
            accuracySkills[i].perShotInaccuracyHip = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 15.0f;
            hi = 5.0f;
            accuracySkills[i].maxOuterRingHip = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);

            lo = 2.0f;
            hi = 0.5f;
            accuracySkills[i].baseInaccuracyHip = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);
        }
    }

    void InitPerlinSkills()
    {
        int numSteps = 6;
        perlinSkills = new PuppetMaster.PerlinSkill[numSteps];

        for (int i = 0; i < numSteps; ++i)
        {
            perlinSkills[i] = new PuppetMaster.PerlinSkill();
        }

        // Same interpolation as the accuracy table: effectReddot goes from 2.4 at step 0 to 0.05
        // at step 5.
        for (int i = 0; i < numSteps; ++i)
        {
            float lo = 2.4f;
            float hi = 0.05f;
            float interp = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);
            perlinSkills[i].effectReddot = interp;

            lo = 2.2f;
            hi = 0.1f;
            interp = (hi * i + (numSteps - i - 1) * lo) / (numSteps - 1);
            perlinSkills[i].effectScope = interp;
        }
    }

    void Start()
    {
        UserManager.instance.OnUserData += new UserManager.UserDataHandler(OnUserData);
    }
    
    void OnUserData()
    {
        if (UserManager.instance)
        {
            // The stored XP is added on top of the current total through the normal level-up path,
            // so subscribers are notified when the level rises.
            AddXP(UserManager.instance.XP);

            GUIConsole.instance.addEntry("SkillManager initialized: XP=" + XP + " Level=" + Level);
        }
        else
        {
            GUIConsole.instance.addEntry("SkillManager could not find the User Manager!");
        }
    }

    public Accuracy GetAccuracy()
    {
        return accuracySkills[GetPuppetAccuracyIndex()];
    }

    public PuppetSkill GetPuppetSkills()
    {
        return puppetSkills[GetPuppetAccuracyIndex()];
    }

    public PerlinSkill GetPerlinSkills()
    {
        return perlinSkills[GetPerlinAccuracyIndex()];
    }

    /// <summary>
    /// Level 0 maps to step 0, levels 1-3 to step 1, 4-6 to step 2, 7-9 to step 3, 10-12 to step 4,
    /// and 13 and above to step 5.
    /// </summary>
    int GetPuppetAccuracyIndex()
    {
        if (Level >= 13)
        {
            return 5;
        }
        else if (Level >= 10)
        {
            return 4;
        }
        else if (Level >= 7)
        {
            return 3;
        }
        else if (Level >= 4)
        {
            return 2;
        }
        else if (Level >= 1)
        {
            return 1;
        }

        return 0;
    }

    public bool GetButtstockEnabled()
    {
        return (Level >= 4);
    }

    public bool CanToggleFlashlight()
    {
        return (Level >= 16);
    }

    public bool CanToggleSilencer()
    {
        return (Level >= 2);
    }

    public bool CanToggleRedDot()
    {
        return (Level >= 6);
    }

    public bool CanToggleScope()
    {
        return (Level >= 12);
    }

    public bool CanReloadInAim()
    {
        return (Level >= 14);
    }

    public float GetReloadSpeed()
    { 
        // The reload speed factor rises in stages from 0.8 below level 3 to 1.0 from level 11.
        if (Level >= 11)
        {
            return 1.0f;
        }
        else if (Level >= 8)
        {
            return 0.95f;
        }
        else if (Level >= 5)
        {
            return 0.9f;
        }
        else if (Level >= 3)
        { 
            return 0.85f;
        }

        return 0.8f;
    }

    public int GetBulletsPerClip()
    { 
        if (Level >= 15)
        {
            return 50;
        }
        else if (Level >= 9)
        {
            return 45;
        }

        return 40;
    }

    /// <summary>
    /// Uses the same level bands as GetPuppetAccuracyIndex.
    /// </summary>
    int GetPerlinAccuracyIndex()
    {
        if (Level >= 13)
        {
            return 5;
        }
        else if (Level >= 10)
        {
            return 4;
        }
        else if (Level >= 7)
        {
            return 3;
        }
        else if (Level >= 4)
        {
            return 2;
        }
        else if (Level >= 1)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Returns true only when the XP changed the level.
    /// </summary>
    public bool AddXP(int xp)
    {
        int gainedLevels = ApplyXP(xp);

        if ( gainedLevels != 0 )
        {
            NotifyObservers();
            return true;
        }
        return false;
    }
    
    private void NotifyObservers()
    {
        GUIConsole.instance.addEntry("Skill Level: " + Level);

        if (bc != null)
       {
          bc();
       }
    }

    private int ApplyXP(int xp)
    {
        // A rank-0 user already at the cap gains no XP at all.
        if (UserManager.instance.UserRank == 0 && currentXPLevel >= maxAnonLevel)
        {
            // not allowed to progress further
        }
        else
        {
            totalXP += xp;

            int level = GetLevelForXP(totalXP);

            // check for level up
            if (level > currentXPLevel)
            {
                int lastLevel = currentXPLevel;
   
                currentXPLevel = level;

                // When a gain crosses the cap, both level and XP are clamped to the cap. For
                // example, going from level 2 with enough XP for level 6 ends at level 4 and
                // reports a gain of 2.
                if (UserManager.instance.UserRank == 0 && currentXPLevel >= maxAnonLevel)
                {
                    totalXP = GetXPGoalForLevel(maxAnonLevel);
                    currentXPLevel = maxAnonLevel;
                }

                return currentXPLevel - lastLevel;
            }
        }

        return 0;
    }

    /// <summary>
    /// Past the end of the table the goal is Int32.MaxValue, so it can never be reached.
    /// </summary>
    public int GetXPGoalForLevel(int level)
    {
        if (level < xpLevels.Length)
        {
            return xpLevels[level];
        }

        return System.Int32.MaxValue;
    }

    /// <summary>
    /// Returns the highest i whose threshold xp meets, stopping at the first threshold above it.
    /// For example, with thresholds 0, 100, 300, an xp of 150 gives level 1.
    /// </summary>
    int GetLevelForXP(int xp)
    {
        int level = 0;

        for (int i = 0; i < xpLevels.Length; ++i)
        {
            if (xp < xpLevels[i])
            {
                break;
            }

            level = i;
        }
        
        return level;
    }

    public float GetNormalizedXPProgress(int xp)
    {
        int curLevel = GetLevelForXP(xp);
        int lo = GetXPGoalForLevel(curLevel);
        int hi = GetXPGoalForLevel(curLevel + 1);

        // For example, thresholds of 100 and 300 with 150 XP give (150 - 100) / 200 = 0.25.
        return (float)(xp - lo) / (float)(hi - lo);
    }

    public string GetXPLevelTitle(int level)
    {
        if (level >= 0 && level < xpLevelTitle.Length)
        {
            return xpLevelTitle[level];
        }

        return "";
    }

    public string GetXPLevelDescription(int level)
    {
        if (level >= 0 && level < xpLevelDescription.Length)
        {
            return xpLevelDescription[level];
        }

        return "";
    }

    private static SkillManager s_Instance = null;
}
