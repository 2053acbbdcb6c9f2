/*
 * After animation each frame, bends the chain from 'from' down to 'to' toward the target's
 * position, then copies the target's rotation onto the end bone.
 */
using UnityEngine;

public class IKController : MonoBehaviour {
	
	public Transform target;
	
	public Transform from;
	public Transform to;
	private IKSolver ikSolver;
	
	
	void Start () {
		ikSolver = new IK1JointAnalytic();
	}
	
	/// <summary>
	/// Counts parents from lower up to upper, then fills the array backwards so upper comes first
	/// and lower comes last.
	/// </summary>
	public Transform[] GetTransformChain(Transform upper, Transform lower) {
		// first count chainlength:
		Transform lowerTmp = lower;
		int numBones = 1;
		while(lowerTmp != upper) {
			lowerTmp = lowerTmp.parent;
			numBones++;
		}
		Transform[] result = new Transform[numBones];
		
		lowerTmp = lower;
		for(int i = 0; i<numBones; i++) {
			result[numBones-1-i] = lowerTmp;
			lowerTmp = lowerTmp.parent;
		}
		return result;
	}
	
	
	void Update () {
	}
	
	void LateUpdate () {

		if(!!to && !!from && !!target) {

			ikSolver.Solve(GetTransformChain(from, to), target.position);
			to.rotation = target.rotation;
		}
	}
}
