using UnityEngine;
using System;

/// <summary>
/// Compares the game's clock with the system clock since it woke. A sped-up game clock shows as
/// a play rate above 1.
/// </summary>
public class CheatDetector : MonoBehaviour
{
	// How far the play rate may stray from 1 before the run is assessed as cheated.
	public float tolerance = 0.1f;

	private float gameClockStart;
	private DateTime systemClockStart;

	public static CheatDetector instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(CheatDetector)) as CheatDetector;
			}

			return s_Instance;
		}
	}

	void Awake()
	{
		gameClockStart = Time.realtimeSinceStartup;
		systemClockStart = DateTime.UtcNow;
	}

	public float getPlayRate()
	{
		double systemSeconds = (DateTime.UtcNow - systemClockStart).TotalSeconds;
		// Too short a span to tell anything: an honest rate.
		if (systemSeconds < 0.05)
		{
			return 1.0f;
		}
		return (float)((Time.realtimeSinceStartup - gameClockStart) / systemSeconds);
	}

	// 0 while the play rate stays within the tolerance of 1, else 1.
	public int getCheatAssessment()
	{
		return Mathf.Abs(getPlayRate() - 1.0f) <= tolerance ? 0 : 1;
	}

	private static CheatDetector s_Instance = null;
}
