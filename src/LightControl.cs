/*
 * Turns the attached Light on or off; setting Night swaps which call turns it on.
 */
using UnityEngine;

public class LightControl : MonoBehaviour
{
	
	public bool Night;
	public void day(){
		Light s = this.GetComponent<Light>();
		s.enabled = !Night;
	}
	public void night(){
		Light s = this.GetComponent<Light>();
		s.enabled = Night;
	}


}
