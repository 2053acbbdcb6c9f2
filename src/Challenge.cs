using UnityEngine;

/// <summary>
/// This class represents a challenge which can finally be played in the game. It contains of
/// a sequence of spawns which time and location are currently play space dependent.
/// The challenge can have different star levels, which make it easier or harder to achieve.
/// In addition to the score, the challenge can also contain other goals, which are not yet
/// implemented.
/// </summary>

public class Challenge : MonoBehaviour 
{
	public string challengeName;
	public string description;
	public string levelName;
	public int starLevelIdx = 0;

	public int[] stars = new int[5];
	public float xpModifier = 1.0f;
	
	public bool autoUnlock = false;
	public int requiresPlayerLevel = 0;	// player needs this level to unlock this challenge
	public Challenge[] challengeDependencies;	// when all of these prerequisites are met, the challenge unlocks
	public bool unlocked = false;
	public bool premium = false;
	
	public PuppetMaster.ScopeConfiguration scopeConfiguration;
	public PuppetMaster.MuzzleConfiguration muzzleConfiguration;
	public bool flashlightEnabled;
	
	int highscore = 0;
	
	ChallengeSequence challengeSequence;
	
	public int HighScore
	{
		get { return highscore; }
	}

	public void InitAndUnlockChallenge(int score)
	{
		highscore = score;
		unlocked = true;
		
		GUIConsole.instance.addEntry(challengeName + " highscore: " + highscore);
	}

	/// <summary>
	/// Counts leading thresholds at or below points, so stars must be ascending. E.g. stars
	/// {100,200,300,400,500} with 250 points gives 2; below 100 gives 0.
	/// </summary>
	public int GetNumStarsFromPoints(int points)
	{
		int numStars = -1;
		for(int i = 0; i < stars.Length; ++i)
		{
			if(stars[i] > points)
				break;
			
			numStars = i;
		}
		
		return numStars+1;
	}
	
	/// <summary>
	/// This returns the normalized progress towards the next star level
	/// based on the inputed score.
	/// </summary>
	/// <returns>
	/// The normalized progress towards the next star.
	/// </returns>
	/// <param name='score'>
	/// The highscore to compare against.
	/// </param>
	public float GetNormalizedStarProgressFromScore(int score)
	{
		int starLevel = GetNumStarsFromPoints(score);
		
		// Capped at 5 regardless of stars.Length.
		if(starLevel >= 5)
		{
			return 1.0f;
		}

		// At zero stars the lower bound is 0 points. E.g. one star with thresholds 100 and 200 and
		// score 150 gives (150-100)/(200-100) = 0.5. Adjacent thresholds must differ, or the float
		// division yields infinity or NaN.
		float lastStarPts = GetPointsGoalFromNumStars(starLevel);
		float nextStarPts = GetPointsGoalFromNumStars(starLevel+1);
		
		return ( (score - lastStarPts) / (nextStarPts - lastStarPts) );
	}

	public int GetPointsGoalFromNumStars(int numstars)
	{
		// Star counts are 1-based into stars; 0 or out-of-range counts give 0 points.
		if(numstars >= 1 && numstars - 1 < stars.Length)
		{
			return stars[numstars - 1];
		}
		return 0;
	}

	public int GetHighScoreStars()
	{
		return GetNumStarsFromPoints(highscore);
	}
	
	public void StartChallenge(ChallengeSequence cs)
	{
		challengeSequence = cs;
		challengeSequence.transform.parent = transform;
		
		challengeSequence.StartChallengeSequence();
	}
	
	public void SetHighScore(int score)
	{
		// Keeps the maximum; lower scores are ignored.
		if(score > highscore)
		{
			highscore = score;
		}		
	}

	public void Unlock ()
	{
		unlocked = true;
	}

	public bool Finished()
	{
		// Uses Unity's destroyed-object check: true once the sequence destroyed itself, and also
		// before StartChallenge.
		return !challengeSequence;
	}
}
