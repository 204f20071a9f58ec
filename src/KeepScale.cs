/*
 * Each frame, sets the local scale so the object's world scale matches globalScale whatever its
 * parents' scale. Local scale is first reset to one so lossyScale reflects only the parents. A
 * parent scaled by 2 gives a local scale of 0.5.
 */
using UnityEngine;

public class KeepScale : MonoBehaviour {
	public Vector3 globalScale = Vector3.one;

	void Update() {
		transform.localScale = Vector3.one;
		transform.localScale = new Vector3(globalScale.x / transform.lossyScale.x, globalScale.y / transform.lossyScale.y, globalScale.z / transform.lossyScale.z);
	}
}
