using UnityEngine;

public class ChangePosition : MonoBehaviour {

	public Vector3 pos;
    // Use this for initialization
    void Start () {
        // Applied once at start, as an offset from the placed position.
        transform.position += pos;
	}
}
