/*
 * On start, counter-rotates this object about Y when its parent is turned between 90 and 270
 * degrees, so it keeps facing front.
 */
using UnityEngine;

public class AlwaysFront : MonoBehaviour
{
    private void Start() {
        if(transform.parent.localEulerAngles.y > 90 && transform.parent.localEulerAngles.y < 270)
        {
            transform.localEulerAngles = new Vector3(transform.eulerAngles.x, -transform.parent.localEulerAngles.y, transform.eulerAngles.z);
        }
    }
}
