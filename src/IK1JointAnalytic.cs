using UnityEngine;

/// <summary>
/// Solves a chain with one joint in closed form: the joint bends until the root-to-end distance
/// equals the root-to-target distance (clamped to what the chain can reach), then the root turns
/// so that the end points at the target.
/// </summary>
public class IK1JointAnalytic : IKSolver
{
	public override void Solve (Transform[] bones, Vector3 target)
	{
		Transform root = bones[0];
		Transform joint = bones[1];
		Transform end = bones[bones.Length-1];
		
		Vector3 upper = joint.position - root.position;
		Vector3 lower = end.position - joint.position;
		float a = upper.magnitude;
		float b = lower.magnitude;
		
		// Law of cosines: the angle at the joint that puts the end at distance d from the root.
		float d = Mathf.Clamp((target - root.position).magnitude, Mathf.Abs(a - b), a + b);
		float cosWanted = Mathf.Clamp((a*a + b*b - d*d) / (2.0f*a*b), -1.0f, 1.0f);
		float wanted = Mathf.Acos(cosWanted) * Mathf.Rad2Deg;
		float current = Vector3.Angle(-upper, lower);
		
		// A straight arm has no bend plane of its own; bend it toward the target.
		Vector3 axis = Vector3.Cross(upper, lower);
		if(axis.magnitude < 1e-6f)
		{
			axis = Vector3.Cross(upper, target - root.position);
		}
		if(axis.magnitude < 1e-6f)
		{
			axis = Vector3.Cross(upper, Vector3.up);
		}
		if(axis.magnitude < 1e-6f)
		{
			axis = Vector3.Cross(upper, Vector3.right);
		}
		
		// Turning the lower bone about this axis closes the joint angle.
		joint.rotation = Quaternion.AngleAxis(current - wanted, axis) * joint.rotation;
		
		// Swings the root so the end points at the target, as IKSimple ends.
		bones[0].rotation = Quaternion.AngleAxis(Vector3.Angle(end.position - bones[0].position, target - 
				bones[0].position), Vector3.Cross(end.position-bones[0].position, target-bones[0].position)) * bones[0].rotation;
	}
}
