using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The engine is global state: every test starts from an empty one with the example's levels registered.</summary>
public abstract class EngineTest : IDisposable
{
	protected Backend.Server backend;
	protected string dataFile = Path.GetTempFileName();

	protected EngineTest()
	{
		Host.Reset();
		Levels.Register();
		Levels.BaseUrl = "";
	}

	public void Dispose()
	{
		if (backend != null)
			backend.Dispose();
		File.Delete(dataFile);
	}

	/// <summary>Starts the back end stand-in for this player (0: a guest) and points the levels at it.</summary>
	protected void StartBackend(int user)
	{
		backend = new Backend.Server(Levels.SecretKey, dataFile, user);
		Levels.BaseUrl = backend.Url;
	}

	/// <summary>MainGame on its own, run until the player is known and the pre-challenge screen is up.</summary>
	protected ChallengeManager LoadMainGame()
	{
		Host.LoadLevel("MainGame");
		Assert.True(RunUntil(() => UserManager.instance.UserInitialized && ChallengeManager.instance.CurrentState == ChallengeManager.State.PreChallenge, 5));
		// InitHighScores copies the back end's scores on the frame after the player is known.
		Host.Run(0.1f);
		return ChallengeManager.instance;
	}

	/// <summary>A challenge level on its own (the debug start), run until the challenge runs.</summary>
	protected ChallengeManager StartChallenge(string level)
	{
		Host.LoadLevel(level);
		Assert.True(RunUntil(() => ChallengeManager.instance && ChallengeManager.instance.CurrentState == ChallengeManager.State.Running, 20));
		return ChallengeManager.instance;
	}

	protected static T Find<T>() where T : UnityEngine.Object
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	protected static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>Runs frames until the condition holds; false if it never does in time.</summary>
	protected static bool RunUntil(Func<bool> condition, float seconds)
	{
		for (float t = 0; t < seconds; t += 0.02f)
		{
			if (condition())
				return true;
			Host.Frame(0.02f);
		}
		return condition();
	}

	protected static bool Logged(string text)
	{
		return Host.Log.Any(l => l.Contains(text));
	}

	protected static bool Drawn(string text)
	{
		return Host.Drawn.Any(d => d.text == text);
	}

	/// <summary>Clicks the button that shows the text and runs the frame that answers it.</summary>
	protected static void Click(string text)
	{
		GUI.Drawn button = Host.Drawn.First(d => d.kind != "Label" && d.text == text);
		Host.Click(button.rect.x + button.rect.width / 2, button.rect.y + button.rect.height / 2);
		Host.Frame(0.02f);
	}

	protected static void Press(string key, float seconds = 0.02f)
	{
		Host.SetKey(key, true);
		Host.Run(seconds);
		Host.SetKey(key, false);
		Host.Frame(0.02f);
	}

	protected static object Get(object target, string field)
	{
		return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	protected static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	protected static object Call(object target, string method, params object[] args)
	{
		return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
	}

	protected static Challenge Challenge(string name)
	{
		return ((Challenge[])UnityEngine.Object.FindObjectsOfType(typeof(Challenge))).First(c => c.challengeName == name);
	}
}
