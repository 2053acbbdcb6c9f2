using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the game's report lines and writes each one to the log.
/// </summary>
public class GUIConsole : MonoBehaviour
{
	private List<string> entries = new List<string>();

	public static GUIConsole instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(GUIConsole)) as GUIConsole;
			}

			return s_Instance;
		}
	}

	public void addEntry(string entry)
	{
		entries.Add(entry);
		Debug.Log(entry);
	}

	private static GUIConsole s_Instance = null;
}
