using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The engine is global state: every test starts from an empty one with the example's levels registered.</summary>
public abstract class EngineTest
{
	protected EngineTest()
	{
		Host.Reset();
		Levels.Register();
	}

	protected static T Find<T>() where T : Object
	{
		return (T)Object.FindObjectOfType(typeof(T));
	}

	protected static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>Runs frames until the condition holds; false if it never does in time.</summary>
	protected static bool RunUntil(System.Func<bool> condition, float seconds)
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
}
