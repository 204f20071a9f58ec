/*
 * Waits delayToStop seconds, turns off emission on every child ParticleSystem so live particles
 * can finish, then destroys the object after delayToDestroy more seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParticleStopEmission : MonoBehaviour
{
    public float delayToStop = 1;
    public float delayToDestroy = 1;
    ParticleSystem[] particles;

    void Start()
    {
        particles = GetComponentsInChildren<ParticleSystem>();
        StartCoroutine(StopParticle());
    }

    IEnumerator StopParticle () {
        yield return new WaitForSeconds(delayToStop);
        for (int i = 0; i < particles.Length; i++) {
            // Setting enabled through this local module value changes the particle system itself.
            ParticleSystem.EmissionModule emission = particles[i].emission;
            emission.enabled = false;
        }
        yield return new WaitForSeconds(delayToDestroy);
        Destroy(gameObject);
    }
}
