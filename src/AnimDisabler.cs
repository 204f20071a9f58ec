/*
 * Turns off the assigned Animator timeToDisable seconds after the object starts.
 */
using System.Collections;
using UnityEngine;

public class AnimDisabler : MonoBehaviour
{
    public Animator anim;
    public float timeToDisable;

    private IEnumerator Start() {
        yield return new WaitForSeconds(timeToDisable);
        anim.enabled = false;
    }
}
