using UnityEngine;

public class OnAwakeDestroy : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		// Destroys the whole GameObject, not just this component, as soon as it wakes.
		Destroy(this.gameObject);
	}
}
