/*
 * Base for solvers that pose a bone array toward a target position.
 */
using UnityEngine;

public abstract class IKSolver
{
	public float positionAccuracy = 0.001f;
		
	abstract public void Solve (Transform[] bones, Vector3 target);
}
