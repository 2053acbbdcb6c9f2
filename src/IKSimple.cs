/*
 * Bends a bone chain until its root-to-end distance matches the root-to-target distance by scaling
 * every joint angle with one shared factor found by search, then swings the root so the end points
 * at the target.
 */
using UnityEngine;

public class IKSimple : IKSolver
{
	public int maxIterations = 100;
	
	public override void Solve (Transform[] bones, Vector3 target)
	{
		Transform end = bones[bones.Length-1];
		
		// collect joints
		Vector3[] normals = new Vector3[bones.Length - 2];
		float[] angles = new float[bones.Length - 2];
		Quaternion[] deltaR = new Quaternion[bones.Length - 2];
		// For each inner joint, stores its bend axis in the parent's local space, its current
		// angle and its starting local rotation; every later rotation is applied on top of these.
		for(int idx = 0; idx < bones.Length - 2; ++idx)
		{
			normals[idx] = Vector3.Cross(bones[idx + 1].position-bones[idx].position, bones[idx + 2].position-bones[idx + 1].position);
			normals[idx] = Quaternion.Inverse(bones[idx].rotation)*normals[idx];
			normals[idx] = normals[idx].normalized;
			angles[idx] = Vector3.Angle(bones[idx + 1].position-bones[idx].position, bones[idx + 1].position-bones[idx + 2].position);
			deltaR[idx] = bones[idx + 1].localRotation;
		}
		
		// determine length of joints
		float[] boneLength = new float[bones.Length - 1];
		float length = 0.0f;
		for(int idx = 0; idx < bones.Length - 1; ++idx)
		{
			boneLength[idx] = (bones[idx + 1].position - bones[idx].position).magnitude;
			length += boneLength[idx];
		}
		
		// The tolerance is 0.1% of the chain length, e.g. 0.002 for a 2-unit chain.
		positionAccuracy = length * 0.001f;

		float delta = (end.position - bones[0].position).magnitude;
		float distance = (target - bones[0].position).magnitude;
		
		bool isLengthSmall = false;
		bool isConst = false;
		float floor = 1.0f;
		float u = 0.0f;
		
		if(distance > delta)
		{
			isLengthSmall = true;
			u = 1.0f;
			floor = 0.0f;
		}
		else
		{
			isConst = true;
			u = 1.0f;
			floor = 0.0f;
		}
		int iteration = 0;
		
		while(Mathf.Abs(delta-distance) > positionAccuracy && iteration < maxIterations)
		{
			iteration++;		
			
			float z;
			
			// Once the target lies beyond the end, z bisects between floor and u; before that, z
			// is u itself.
			if(!isLengthSmall)
			{
				z = u;
			}
			else
			{
				z = (floor+u) / 2.0f;
			}
			
			for(int idx = 0; idx < bones.Length - 2; ++idx)
			{
				float newA;
				// Without the constant mode, z of 0 straightens the joint to 180 degrees and z of
				// 1 keeps its original angle; in constant mode, each unit of z bends it 30 degrees
				// further.
				if(!isConst)
				{
					newA = Mathf.Lerp(180, angles[idx], z);
				}
				else
				{
					newA = angles[idx] * (1.0f - z) + (angles[idx] - 30.0f) * z;
				}
				
				float deltaA = angles[idx] - newA;
				
				Quaternion deltaQ = Quaternion.AngleAxis(deltaA, normals[idx]);
				Quaternion resultQ = deltaQ * deltaR[idx];
				
				bones[idx + 1].localRotation = resultQ;
			}
			
			delta = (end.position - bones[0].position).magnitude;
			
			if(distance > delta)
			{
				isLengthSmall = true;
			}

			if(isLengthSmall)
			{
				
				if(distance > delta)
				{
					u = z;
				}
				else
				{
					floor = z;
				}
				
				if(u < 0.01f)
				{
					break;
				}
			}
			else
			{
				// While the end is still beyond the target, the upper bound grows by one each
				// step, e.g. 1, 2, 3, until it overshoots.
				floor = u;
				u = u + 1.0f;
			}
		}
		
		// Rotates the root by the angle between the end and target directions, about their common
		// perpendicular, so the end lines up with the target.
		bones[0].rotation = Quaternion.AngleAxis(Vector3.Angle(end.position - bones[0].position, target - 
				bones[0].position), Vector3.Cross(end.position-bones[0].position, target-bones[0].position)) * bones[0].rotation;		
		
	}
}
