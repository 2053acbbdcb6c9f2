/*
 * Holds an axis length setting; Start does nothing.
 */
using UnityEngine;

public class CoordSys : MonoBehaviour {
	
	private Vector3 loxalX;
	private Vector3 loxalY;
	private Vector3 loxalZ;
	
	public float len=0.4f;
	
	void Start () {
	
	}
	
}
