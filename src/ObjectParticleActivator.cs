/*
 * Switches a set of GameObjects and Particle components on and off together, and the active flag
 * keeps repeated calls from replaying them. With deactivateOnWater set, Activate also starts a
 * poll every 0.4 seconds that hides them while the object's cell holds water or poison, and shows
 * them again once it does not.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectParticleActivator : MonoBehaviour {
    public bool deactivateOnWater;
    public List<GameObject> gameObjects;
    public List<Particle> particles;

    bool active = false;

    /// <summary>
    /// Activates the object and particles, according to the settings.
    /// </summary>
    public void Activate() {
        StopAllCoroutines();
        // StartCoroutine runs CheckWater up to its first yield at once, so the first liquid check
        // happens before the block below. If the cell is already submerged, this block still
        // switches everything on, and the next poll hides it.
        if (this.deactivateOnWater) {
            StartCoroutine(CheckWater());
        }
        if (!active) {
            active = true;
            for (int i = 0; i < gameObjects.Count; i++) {
                gameObjects[i].SetActive(true);
            }
            for (int i = 0; i < particles.Count; i++) {
                particles[i].Play();
            }
        }
    }

    /// <summary>
    /// Deactivates the object and particles.
    /// </summary>
    public void Deactivate() {
        // This also ends the water poll, so nothing turns back on until Activate is called again.
        StopAllCoroutines();
        if (active) {
            active = false;
            for (int i = 0; i < gameObjects.Count; i++) {
                gameObjects[i].SetActive(false);
            }
            for (int i = 0; i < particles.Count; i++) {
                particles[i].Stop();
            }
        }
    }

    IEnumerator CheckWater() {
        while (true) {
            ChunkBlock c = GameManager.Instance.region.GetChunkBlock((Vector2)transform.position);
            LiquidBlock l = GameManager.Instance.region.GetLiquid(c.chunk, c.x, c.y);
            // Liquid counts only above a mass of 10; at 10 or less the cell is treated as dry.
            if ((l.id == LiquidID.Water || l.id == LiquidID.Poison) && l.mass > 10) {
                if (active) {
                    active = false;
                    for (int i = 0; i < gameObjects.Count; i++) {
                        gameObjects[i].SetActive(false);
                    }
                    for (int i = 0; i < particles.Count; i++) {
                        particles[i].Stop();
                    }
                }
            } else {
                if (!active) {
                    active = true;
                    for (int i = 0; i < gameObjects.Count; i++) {
                        gameObjects[i].SetActive(true);
                    }
                    for (int i = 0; i < particles.Count; i++) {
                        particles[i].Play();
                    }
                }
            }
            yield return new WaitForSeconds(0.4f);
        }
    }
}
