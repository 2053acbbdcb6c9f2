/*
 * Bundles one raycast hit with a shot direction, force and damage, and groups eight accuracy
 * tuning values in which each field has a "Hip" counterpart. Both classes are serializable so
 * Unity can store and edit them.
 */
using UnityEngine;

[System.Serializable]
public class HitInfo
{
	public RaycastHit hit;
	public Vector3 dir;
	public float force;
	public float damage;

	/// <summary>
	/// Stores the arguments as given. The RaycastHit is a struct, so the stored hit is a copy.
	/// </summary>
	public HitInfo(RaycastHit _hit, Vector3 _dir, float _force, float _damage)
	{
		hit = _hit;
		dir = _dir;
		force = _force;
		damage = _damage;
	}
}

[System.Serializable]
public class Accuracy
{
	public float contractionSpeed;
	public float perShotInaccuracy;
	public float maxOuterRing;
	public float baseInaccuracy;
	public float contractionSpeedHip;
	public float perShotInaccuracyHip;
	public float maxOuterRingHip;
	public float baseInaccuracyHip;
}
