/*
 * Drives an additive breath animation by hand, setting its normalized time from a sine wave
 * instead of letting it play.
 */
using UnityEngine;

public class Breath : MonoBehaviour {

	private AnimationState breath;
	
	private float breathcycle;
	private float breathamplitude;
	
	public float breathWeight = 1f;
	
	void Start () {
		breath=animation["breath"];
		breath.layer = 10;
		breath.blendMode = AnimationBlendMode.Additive;
		breath.wrapMode = WrapMode.ClampForever;
		breath.enabled = true;
		breath.normalizedSpeed = 0;
		breath.normalizedTime = 0;
	}
	
	
	void Update () {
	}
	
	void LateUpdate(){
		// Amplitude settles at 0.3, which gives a cycle rate of 1 + 0.3 * 8 = 3.4 radians per
		// second.
		if(breathamplitude > 0.3)
			breathamplitude -= 0.1f * Time.deltaTime;
		else
			breathamplitude = 0.3f;
		
		breathcycle += Time.deltaTime*(1+breathamplitude*8);
		float breathtimepos =    0.5f*(Mathf.Sin(breathcycle)+1);
		
		if(!!breath) // check whether the variable is initialised
		{
			// At an amplitude of 0.3, only the first 30% of the clip is used.
			breath.normalizedTime = breathtimepos*breathamplitude;
			breath.weight = breathWeight;
		}
	}
}
