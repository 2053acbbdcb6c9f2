/*
 * Draws the hierarchy below this object every frame as debug lines: a white segment per bone,
 * inset 10% from both ends, plus red, green and blue local axes at each joint.
 */
using UnityEngine;

public class BoneDebug: MonoBehaviour {
	
	void drawbone(Transform t){
		foreach(Transform j in t) {
			float bonelength=0.05f;
			Vector3 vx = new Vector3(bonelength,0.0f,0.0f);
			Vector3 vy = new Vector3(0.0f,bonelength,0.0f);
			Vector3 vz = new Vector3(0.0f,0.0f,bonelength);
			vx=j.rotation*vx;
			vy=j.rotation*vy;
			vz=j.rotation*vz;
			Debug.DrawLine(t.position*0.1f + j.position*0.9f,t.position*0.9f + j.position*0.1f,Color.white);
			Debug.DrawLine(j.position,j.position+vx,Color.red);
			Debug.DrawLine(j.position,j.position+vy,Color.green);
			Debug.DrawLine(j.position,j.position+vz,Color.blue);
			drawbone(j);	
		}
	}
	
	void Update () {
		drawbone(transform);
	}
}
