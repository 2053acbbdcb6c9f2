/*
 * Scores hits on targets during a challenge and draws the score HUD. AddPoints records each hit as
 * a TargetData and adds a quick-kill bonus. It either adds the points to the totals at once or,
 * after enough recent hits, starts a chain in which hits accumulate and are paid out at double
 * value when the chain ends. Update ends a chain after a pause, prunes old hits and drives the
 * counter sound. OnGUI animates the total toward its new value and draws a marker for each hit
 * until it expires. ChallengeManager's begin and end events, hooked in Start, reset and stop this
 * state.
 */
using UnityEngine;
using System.Collections.Generic;

public class PointsManager : MonoBehaviour
{
    public AudioEvent audioKillChained;
    public AudioEvent audioKillNegative;
    public AudioEvent audioChainStarted;
    public AudioEvent audioTotalPointsCounter;

    public Texture2D texTarget;
    public Texture2D texChainTarget;
    public Texture2D texAfterKill;
    public GUISkin guiSkin;
    public Color HUDColor = Color.white;
    public Color HUDHighlightColor = Color.red;

    /// <summary>
    /// While no chain runs, hits older than this many seconds are pruned from chainData, so only
    /// recent hits count toward starting a chain.
    /// </summary>
    public float chainStartWithinTime = 5.0f;
    /// <summary>
    /// The hit that brings the number of non-after-kill hits in chainData to this value starts the
    /// chain.
    /// </summary>
    public int chainStartsWhenNumTargetsShot = 5;
    /// <summary>
    /// A running chain ends when its last recorded hit is older than this many seconds.
    /// </summary>
    public float chainTimeout = 2.0f;

    /// <summary>
    /// A kill at or under quickKillPerfectTime earns quickKillPerfectBonusPct. Between that and
    /// quickKillBonusTime the bonus falls linearly from quickKillBonusPct to zero. Slower kills get
    /// no bonus.
    /// </summary>
    public float quickKillBonusTime = 1.0f;
    public float quickKillPerfectTime = 0.3f;
    public float quickKillBonusPct = 0.10f;
    public float quickKillPerfectBonusPct = 0.25f;

    class TargetData
    {
        /// <summary>
        /// killTime is taken from the target's ActivationTime here, so the target must not be null
        /// when the hit is recorded.
        /// </summary>
        public TargetData(Target _target, Vector3 _hitlocation, int points, int bonus, float t, bool _afterKill)
        {
            target = _target;
            hitlocation = _hitlocation;
            basePoints = points;
            bonusPoints = bonus;
            time = t;
            killTime = time - target.ActivationTime;
            afterKill = _afterKill;
        }

        public int BasePoints { get { return basePoints; } }
        public int BonusPoints { get { return bonusPoints; } }
        public int TotalPoints { get { return basePoints + bonusPoints; } }
        public float TargetTime { get { return time; } }
        public float KillTime { get { return killTime; } }
        public Target Target { get { return target; } }
        public Vector3 HitLocation { get { return hitlocation; } }
        public bool Chained { get { return chained; } set { chained = value; } }
        public bool AfterKill { get { return afterKill; } }

        private Target target;
        private Vector3 hitlocation;
        private int basePoints;
        private int bonusPoints;
        private float time;
        private float killTime;
        private bool chained = false;
        private bool afterKill;
    };

    private bool running = false;
    /// <summary>
    /// Hits still drawn by OnGUI; an entry is removed once its display time has passed or its
    /// target is gone.
    /// </summary>
    List<TargetData> renderTargetData = new List<TargetData>();

    /// <summary>
    /// Recent hits counted toward starting a chain. While chaining it holds the chained hits whose
    /// points are paid out when the chain ends.
    /// </summary>
    List<TargetData> chainData = new List<TargetData>();

    /// <summary>
    /// Seconds the total counter animates and its sound plays after each payout; it is also how
    /// long a normal hit marker stays on screen.
    /// </summary>
    private const float totalCounterDuration = 0.8f;

    /// <summary>
    /// Base points leave out bonuses and multipliers and ignore negative hits. The total includes
    /// both and is clamped at zero.
    /// </summary>
    private ProtectedVaribles.Encrypted<int> basePoints = 0;
    private ProtectedVaribles.Encrypted<int> totalPoints = 0;

    private int totalPointsAccumulated = 0;
    private float lastPointTime = 0.0f;
    /// <summary>
    /// While Time.time is before this value, the HUD total is animating and the counter sound
    /// plays.
    /// </summary>
    private float endCountTime = 0.0f;

    /// <summary>
    /// visualPoints is the number currently shown, and lastVisualPoints is where the current
    /// animation started.
    /// </summary>
    private int visualPoints = 0;
    private int lastVisualPoints = 0;

    private bool chaining = false;
    /// <summary>
    /// 2 while a chain runs, 0 otherwise.
    /// </summary>
    private int pointsMultiplier = 0;
    /// <summary>
    /// Running sum shown on the chain line; EndChaining pays from chainData instead of this value.
    /// </summary>
    private int accumulatedPoints = 0;

    public static PointsManager instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(PointsManager)) as PointsManager;

                if (s_Instance == null)
                {
                    Debug.Log("Could not locate an PointsManager object. You have to have exactly one PointsManager in the scene.");
                }
            }

            return s_Instance;
        }
    }
    
    public int TotalBasePoints { get { return (int)basePoints; } }
    public int TotalPoints { get { return (int)totalPoints; } }

    /// <summary>
    /// Update and OnGUI do nothing until BeginChallenge sets running.
    /// </summary>
    void Start()
    {
        ChallengeManager.instance.OnBeginChallenge += new ChallengeManager.ChallengeHandler(BeginChallenge);
        ChallengeManager.instance.OnEndChallenge += new ChallengeManager.ChallengeHandler(EndChallenge);
    }
    
    /// <summary>
    /// Resets the totals, the animation and the chain flags; the hit lists are emptied by
    /// EndChallenge.
    /// </summary>
    public void BeginChallenge()
    {
        basePoints = 0;
        totalPoints = 0;
        lastPointTime = 0.0f;
        endCountTime = 0.0f;
        visualPoints = 0;
        lastVisualPoints = 0;
        pointsMultiplier = 0;
        accumulatedPoints = 0;
        chaining = false;

        running = true;
    }

    public void EndChallenge()
    {
        renderTargetData.Clear();
        // Runs before running goes false, so a chain still in progress is paid into the total.
        EndChaining();

        if (audioTotalPointsCounter && audioTotalPointsCounter.IsPlaying())
        {
            audioTotalPointsCounter.Stop();
        }

        running = false;
    }

    /// <summary>
    /// After-kill hits get no bonus and do not count toward starting a chain. They are still
    /// recorded and drawn, and while chaining their points are accumulated.
    /// </summary>
    public void AddPoints(Target target, Vector3 hitlocation, int points, bool afterKill)
    {
        float time = Time.time;
        
        int bonus = 0;

        if ( !afterKill )
        {
            float killTime = time - target.ActivationTime;

            if (points > 0)
            {
                if (killTime < quickKillBonusTime)
                {
                    float bonusPct = 0.0f;

                    if (killTime <= quickKillPerfectTime)
                    {
                        bonusPct = quickKillPerfectBonusPct;
                    }
                    else
                    {
                        // With the defaults, killTime 0.65 gives t = 0.35 / 0.7 = 0.5 and bonusPct
                        // 0.05. Just above the perfect time the bonus drops from 0.25 to 0.10.
                        bonusPct = Mathf.Lerp(quickKillBonusPct, 0.0f, (killTime - quickKillPerfectTime) / (quickKillBonusTime - quickKillPerfectTime));
                    }

                    // The cast truncates, so 10 points at 0.05 gives no bonus, while 100 points at
                    // 0.25 gives 25.
                    bonus = (int)(points * bonusPct);
                }
            }
        }
        
        TargetData data = new TargetData(target, hitlocation, points, bonus, time, afterKill);
        renderTargetData.Add(data);

        // A negative hit pays out and ends any chain and is not added to chainData. Because
        // EndChaining clears the list even when no chain runs, the count toward the next chain
        // also restarts.
        if (points < 0)
        {
            EndChaining();
        }
        else
        {
            if (!chaining && !data.AfterKill)
            {
                // Only non-after-kill hits count toward the start threshold.
                int numTargetsShot = 0;

                foreach (TargetData td in chainData)
                {
                    if (!td.AfterKill)
                        numTargetsShot += 1;
                }

                // The current hit counts too, so with the default of 5 the fifth recent hit starts
                // the chain. Earlier hits were already added to the totals, so chainData is
                // cleared and only hits from here on are paid with the multiplier.
                if (numTargetsShot + 1 >= chainStartsWhenNumTargetsShot)
                {
                    chainData.Clear();
                    chaining = true;
                    pointsMultiplier = 2;
                    accumulatedPoints = 0;

                    audioChainStarted.Play();
                }
            }

            chainData.Add(data);
        }

        // While chaining, this hit's points wait in chainData and accumulatedPoints; otherwise
        // they go straight into the totals.
        if (chaining)
        {
            if ( !afterKill )
            {
                data.Chained = true;
                audioKillChained.Play();
            }

            GUIConsole.instance.addEntry("chaining accumulate: " + data.TotalPoints);
            accumulatedPoints += data.TotalPoints;
        }
        else
        {
            // A negative hit always reaches this branch, because EndChaining has just cleared
            // chaining. The total drops but not below zero.
            AddPoints( data.BasePoints, data.TotalPoints );

            if (points < 0)
            {
                audioKillNegative.Play();
            }
        }
        
        // The chain label's color fades relative to this time.
        lastPointTime = time;
    }

    /// <summary>
    /// Moves points into the totals and restarts the HUD counter, which runs from the value now
    /// shown to the new total over totalCounterDuration.
    /// </summary>
    private void AddPoints( int addBasePts, int addTotalPts )
    {
        GUIConsole.instance.addEntry("adding: " + addTotalPts);

        basePoints += (addBasePts >= 0 ? addBasePts : 0);
        // For example, a total of 30 plus -50 gives 0, not -20.
        totalPoints = Mathf.Max(0, (int)totalPoints + addTotalPts);
        totalPointsAccumulated = totalPoints;

        float time = Time.time;
        lastPointTime = time;
        // The animation starts from the shown value rather than the old total, so a payout that
        // arrives mid-animation carries on without a jump.
        lastVisualPoints = visualPoints;
        endCountTime = time + totalCounterDuration;

        GUIConsole.instance.addEntry("score: " + (int)totalPoints + " base: " + (int)basePoints);
    }

    /// <summary>
    /// Sums the base and total points of every hit in chainData and adds the total times
    /// pointsMultiplier. For example, chained hits worth 100 and 110 add 420 to the total and 210
    /// to base. With no chain running it only resets the chain state.
    /// </summary>
    void EndChaining()
    {
        if (chaining)
        {
            int baseTotal = 0;
            int scoreTotal = 0;

            foreach (TargetData data in chainData)
            {
                baseTotal += data.BasePoints;
                scoreTotal += data.TotalPoints;
            }

            GUIConsole.instance.addEntry("chained score: " + (scoreTotal * pointsMultiplier) + " (" + accumulatedPoints + ") base: " + baseTotal);

            AddPoints(baseTotal, scoreTotal * pointsMultiplier);
        }

        pointsMultiplier = 0;
        chaining = false;
        chainData.Clear();
    }

    /// <summary>
    /// Removes entries older than chainStartWithinTime. Matches are collected first because a List
    /// cannot be changed while foreach enumerates it.
    /// </summary>
    void CleanupTargetData( ref List<TargetData> list )
    {
        List<TargetData> removeData = new List<TargetData>();

        foreach (TargetData data in list)
        {
            if (Time.time - data.TargetTime > chainStartWithinTime)
            {
                removeData.Add(data);
            }
        }


        foreach (TargetData data in removeData)
        {
            list.Remove(data);
        }
    }
    
    void Update()
    {
        if (totalPointsAccumulated != totalPoints)
        {
        }
        if ( running )
        {
            float time = Time.time;

            if (chaining)
            {
                // While chaining, chainData holds at least the hit that started the chain, since
                // it is only cleared together with chaining going false, so the last index is
                // valid.
                TargetData lastTargetData = chainData[chainData.Count - 1];

                // The last entry can be an after-kill hit, and such hits also keep the chain
                // alive.
                if ((time - lastTargetData.TargetTime) > chainTimeout)
                {
                    EndChaining();
                }
            }
            // This runs after the timeout check, so a chain that ends this frame has its list
            // pruned in the same frame.
            if (!chaining)
            {
                CleanupTargetData(ref chainData);
            }

            // The counter sound plays only inside the animation window that each payout opens.
            if (endCountTime > Time.time)
            {
                if (audioTotalPointsCounter && !audioTotalPointsCounter.IsPlaying())
                {
                    audioTotalPointsCounter.Play();
                }
            }
            else
            {
                if (audioTotalPointsCounter && audioTotalPointsCounter.IsPlaying())
                {
                    audioTotalPointsCounter.Stop();
                }
            }
        }
    }

    void OnGUI()
    {
        // When the HUD is hidden, nothing is drawn and renderTargetData is not pruned; expired
        // entries are dropped once drawing resumes.
        if (running && ChallengeManager.instance.CurrentState == ChallengeManager.State.Running && !ChallengeManager.instance.Paused && HelmetControl.instance.Ready())
        {
            if (guiSkin)
                GUI.skin = guiSkin;

            GUI.color = HUDColor;

            Vector2 labelSize = new Vector2(400.0f, 40.0f);

            Rect overallScoreRect = new Rect(Screen.width * 0.5f - labelSize.x * 0.5f, 30, labelSize.x, labelSize.y);
            string overallScoreStyle = "overallScoreLabel_1";
            Color overallScoreColor = HUDColor;

            if (endCountTime > Time.time)
            {
                // For example, with 0.2 s left of 0.8 the factor is 0.75, so going from 100 to 200
                // shows 175 while the color moves from highlight toward the HUD color.
                float lerpFactor = (1.0f - ((endCountTime - Time.time) / totalCounterDuration));
                visualPoints = (int)Mathf.Lerp(lastVisualPoints, totalPoints, lerpFactor);

                overallScoreColor = Color.Lerp(HUDHighlightColor, HUDColor, lerpFactor);
                overallScoreStyle = "overallScoreLabel_2";
            }
            else
            {
                visualPoints = totalPoints;
            }

            GUI.color = overallScoreColor;
            GUI.Label(overallScoreRect, visualPoints.ToString(), overallScoreStyle);

            // chain score in lower line
            if (chaining)
            {
                string labelStyle = "chainScoreLabel_1";
                // The chain line flashes in the highlight color at each new point and fades back
                // to the HUD color over chainTimeout; Color.Lerp clamps past 1.
                GUI.color = Color.Lerp(HUDHighlightColor, HUDColor, (Time.time - lastPointTime) / chainTimeout);

                Rect chainScoreRect = new Rect(Screen.width * 0.5f - labelSize.x * 0.5f, 60, labelSize.x, labelSize.y);

                GUI.Label(chainScoreRect, accumulatedPoints.ToString() + " x" + pointsMultiplier.ToString(), labelStyle);
            }

            GUI.color = HUDColor;

            // Expired entries are removed after the loop, because the list cannot change during
            // enumeration.
            List < TargetData > killList = new List<TargetData>();

            foreach (TargetData td in renderTargetData)
            {
                bool kill = OnGUI_DrawKill(td);

                if (kill)
                {
                    killList.Add(td);
                }
            }

            foreach (TargetData kld in killList)
            {
                renderTargetData.Remove(kld);
            }
        }
    }

    /// <summary>
    /// Returns true when the hit's display time has passed or its target is destroyed, and OnGUI
    /// then drops the entry. Otherwise it draws the marker and returns false. After-kill markers
    /// last 0.5 s, others totalCounterDuration.
    /// </summary>
    bool OnGUI_DrawKill(TargetData td)
    {
        float textDuration = totalCounterDuration;

        if (td.AfterKill)
        {
            textDuration = 0.5f;
        }

        float diff = Time.time - td.TargetTime;

        if (diff < textDuration && td.Target != null)
        {
            Vector3 pos = Vector3.zero;

            // An after-kill location is used as a world position, while other hit locations are
            // local to the target's transform.
            if (td.AfterKill)
            {
                pos = Camera.main.WorldToScreenPoint(td.HitLocation);
            }
            else
            {
                pos = Camera.main.WorldToScreenPoint(td.Target.transform.TransformPoint(td.HitLocation));
            }

            // Screen coordinates have y pointing up and GUI coordinates have y pointing down,
            // hence the flip.
            pos.y = Screen.height - pos.y;

            // z is the depth in front of the camera. Markers behind the camera are not drawn, but
            // they are kept until they expire.
            if (pos.z > 0)
            {
                if (td.AfterKill)
                {
                    // With a 0.5 s duration, the marker flashes from highlight to HUD color over
                    // 0.2 s and fades to transparent over the next 0.2 s. Because of clamping, it
                    // then stays invisible until it expires.
                    float half = textDuration * 0.4f;

                    // color
                    if (diff < half)
                    {
                        GUI.color = Color.Lerp(HUDHighlightColor, HUDColor, diff / half);
                    }
                    else
                    {
                        Color transparentHUDColor = new Color(HUDColor.r, HUDColor.g, HUDColor.b, 0.0f);
                        GUI.color = Color.Lerp(HUDColor, transparentHUDColor, (diff - half) / half);
                    }

                    // scale up texture by 20%
                    float scale = 1.0f + 0.2f * (diff / textDuration);

                    // The rect is centered on the hit point, so the texture grows evenly around
                    // it.
                    Rect rect = new Rect(pos.x - texAfterKill.width * 0.5f * scale, pos.y - texAfterKill.height * 0.5f * scale, texAfterKill.width * scale, texAfterKill.height * scale);

                    GUI.DrawTexture(rect, texAfterKill);
                }
                else
                {
                    // In the first half, about 0.4 s with the defaults, only the base points show.
                    // After that a hit with a bonus shows, for example, "100+25", in scoreLabel_3
                    // for a perfect kill or scoreLabel_2 otherwise.
                    float half = textDuration * 0.5f;

                    int pts = td.BasePoints;
                    string points = pts.ToString();
                    string scoreStyle = "scoreLabel_1";

                    // color
                    if (diff < half)
                    {
                        GUI.color = Color.Lerp(HUDHighlightColor, HUDColor, diff / half);
                    }
                    else if (td.BonusPoints > 0)
                    {
                        // The highlight flash starts again when the bonus text appears.
                        GUI.color = Color.Lerp(HUDHighlightColor, HUDColor, (diff - half) / half);

                        points = td.BasePoints.ToString() + "+" + td.BonusPoints.ToString();

                        if (td.KillTime <= quickKillPerfectTime)
                        {
                            scoreStyle = "scoreLabel_3";
                        }
                        else
                        {
                            scoreStyle = "scoreLabel_2";
                        }
                    }
                    else
                    {
                        GUI.color = HUDColor;
                    }

                    Texture2D texture = texTarget;

                    if (td.Chained)
                    {
                        texture = texChainTarget;
                    }

                    // draw target icon with points next to it
                    Rect rect = new Rect(pos.x - texture.width * 0.5f, pos.y - texture.height * 0.5f, texture.width, texture.height);

                    GUI.DrawTexture(rect, texture);

                    // draw score to the right of the target
                    if ( !td.AfterKill )
                    {
                        Rect scoreRect = new Rect(pos.x + texture.width * 0.5f, pos.y - texture.height * 0.5f, 100, 10);

                        GUI.Label(scoreRect, points, scoreStyle);

                        // draw multiplier below score
                        if (td.Chained)
                        {
                            scoreRect.y += scoreRect.height;

                            // This shows the live pointsMultiplier, not a value stored with the
                            // hit.
                            GUI.Label(scoreRect, "x" + pointsMultiplier.ToString(), scoreStyle);
                        }
                    }
                }
            }

            return false;
        }

        return true;
    }

    private static PointsManager s_Instance = null;
}
