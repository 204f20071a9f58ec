/*
 * Holds occupants as children: Occupy parents one and shows the parent object, and Update frees
 * the spot and hides the parent once no child remains.
 */
using UnityEngine;

public class LandingSpot : MonoBehaviour {
    bool free = true;
    public bool Free {
        get {
            return free;
        }
    }

    private void Update() {
        this.transform.eulerAngles = Vector3.zero;

        if (this.transform.childCount == 0) {
            free = true;
            this.transform.parent.gameObject.SetActive(false);
        }
    }

    public void Occupy(Transform occupant, Vector2 offset) {
        free = false;
        this.transform.parent.gameObject.SetActive(true);
        this.transform.eulerAngles = Vector3.zero;
        occupant.SetParent(this.transform);
        occupant.localPosition = offset;
    }
}
