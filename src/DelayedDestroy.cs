using UnityEngine;

/// <summary>
/// This component automatically destroys itself after a specified time.
/// </summary>
public class DelayedDestroy : MonoBehaviour {

	public float timeoutSeconds = 1;
	
	void kill () {
		Destroy(this.gameObject);
	}
	
	void Start () {
		// Destroys the whole GameObject, not just this component, timeoutSeconds after Start.
		Invoke("kill", timeoutSeconds);
	}
	
	void Update () {
	}
}
