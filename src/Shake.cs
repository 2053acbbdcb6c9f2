/*
 * Moves the object in a damped spring oscillation around its local origin. Kick shifts the
 * previous position randomly, and LateUpdate advances a Verlet-style step in fixed 0.01-second
 * substeps.
 */
using UnityEngine;

public class Shake : MonoBehaviour
{
    public float amplitude = 1f;

    public float damping = 0.8f;

    public float stiffness = 10f;

    float timeAccumulator;

    Vector3 shakePosition;

    Vector3 lastShakePosition;

	public void Kick()
	{
		lastShakePosition += Random.onUnitSphere * amplitude;
	}

	void LateUpdate()
	{
		float dt = 0.01f;

		timeAccumulator += Time.deltaTime;
		// Leftover time under one step carries over to the next frame.
		while (timeAccumulator > dt)
		{
			Vector3 oldPos = shakePosition * stiffness;

			Vector3 momentum = shakePosition;

			shakePosition = (2 - damping) * shakePosition - (1 - damping) * lastShakePosition - oldPos * dt * dt;

			lastShakePosition = momentum;

			timeAccumulator -= dt;
		}

		transform.localPosition = shakePosition;
	} 
}
