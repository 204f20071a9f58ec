/*
 * After initialDelay, emits each Playground particle system in list order, with delay seconds
 * between them, turned to face the given direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ParticlePlayground;

public class ParticlesDelayActivator : MonoBehaviour
{
    public List<PlaygroundParticlesC> particles;
    public float initialDelay;
    public float delay;
    bool active = false;

    public void Activate (int direction) {
        // Calls made while a sequence is running are ignored; active clears only after the last
        // emit and its delay.
        if (!this.active) {
            this.active = true;
            StartCoroutine(DoActivate(direction));
        }
    }

    IEnumerator DoActivate (int direction) {
        yield return new WaitForSeconds(this.initialDelay);
        for (int i = 0; i < particles.Count; i++) {
            PlaygroundParticlesC particle = particles[i];
            // Mirrors x so the particle lies on the side the direction points to: direction -1
            // turns x 0.5 into -0.5, and direction 0 moves nothing.
            if ((direction < 0 && particle.transform.localPosition.x > 0) || (direction > 0 && particle.transform.localPosition.x < 0)) {
                particle.transform.localPosition = new Vector3(particle.transform.localPosition.x * -1, particle.transform.localPosition.y, particle.transform.localPosition.z);
            }
            particle.transform.localEulerAngles = new Vector3(0, direction < 0 ? 180 : 0, 0);
            particle.Emit(true);
            yield return new WaitForSeconds(this.delay);
        }
        this.active = false;
    }
}
